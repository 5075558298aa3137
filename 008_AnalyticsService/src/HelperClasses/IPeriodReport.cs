/*
 * Extends IReport for period-driven reports: Run takes a Period and returns a bool, GetReport
 * hands back the result as object, and two ints travel with it.
 */
using DataModels.Models.Reporting;
using UIComponents.Models;
using Analytics.Service.Models;
using DataModels.Databases;

namespace Analytics.Service.HelperClasses
{
    public interface IPeriodReport : IReport
    {

        int MonthFactor { get; set; }
        int RoutineTaskQueryId { get; set; }

        object GetReport();

        RoutineTaskBasedReportGenerator ReportGenerator { get; set; }
        bool Run(Period mostRecentStartingPeriod);
    }
}
