/*
 * Base class for reports computed per period. It holds the inputs a run needs and the resulting
 * record of type T, and subclasses supply the abstract Run.
 */
namespace Analytics.Service.HelperClasses.Reports
{
    using DataModels.Databases;
    using DataModels.Models.Reporting;
    using System.Collections.Generic;
    using UIComponents.Models;

    public abstract class PeriodReport<T> : IPeriodReport where T : IQuickData
    {
        #region Functions

        public T Report { get; protected set; }

        public Dataset dataset { get; set; }

        public DACDbContext db { get; set; }

        public RoutineTaskBasedReportGenerator ReportGenerator { get; set; }

        public string ConnectionString { get; set; }

        public Models.TELBEZO2Connection TELBEZO2Connection { get; set; }

        public Dictionary<string, Query> queries { get; set; }

        public int RoutineTaskQueryId { get; set; }

        public int MonthFactor { get; set; }

        /// <summary>
        /// Returns Report as an object. It stays at its default value until a subclass's Run
        /// assigns it.
        /// </summary>
        public object GetReport()
        {
            return Report;
        }

        public abstract bool Run(Period mostRecentStartingPeriod);

        /// <summary>
        /// Copies every input onto the properties before calling the abstract Run, so a subclass's
        /// Run reads queries, dataset, ConnectionString and the rest from those properties.
        /// </summary>
        public bool Run(Period mostRecentStartingPeriod, Dictionary<string, Query> queries, Dataset dataset, Models.TELBEZO2Connection connection, string connectionString, int monthFactor, int TaskQueryId)
        {
            this.MonthFactor = monthFactor;
            this.RoutineTaskQueryId = TaskQueryId;
            ConnectionString = connectionString;
            this.queries = queries;
            this.dataset = dataset;
            TELBEZO2Connection = connection;
            return Run(mostRecentStartingPeriod);
        }

        #endregion Functions
    }
}
