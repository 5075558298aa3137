/*
 * Extends IReport with a NonPeriodBasedReportGenerator property and a Run that takes no arguments
 * and returns nothing.
 */
using DataModels.Models.Reporting;
using Analytics.Service.Models;
using UIComponents.Models;
using DataModels.Databases;

namespace Analytics.Service.HelperClasses
{
    public interface INonPeriodReport<T> : IReport where T : IQuickData
    {
        NonPeriodBasedReportGenerator ReportGenerator { get; set; }

        void Run();
    }
}
