/*
 * Base class for report generators. It holds the dataset, the local database context and the
 * Result object that reports fill in, supplies the query dictionary, and in CloseConnections
 * releases the context and dataset connections, skipping whichever is still null.
 */
using DataModels.Databases;
using DataModels.Models.Reporting;
using System.Collections.Generic;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses
{
    public abstract class ReportGenerator
    {
        public Dataset dataset;
        public PeriodReportResult Result { get; } = new PeriodReportResult();
        protected DACDbContext db;

        protected Dictionary<string, Query> GetQueries()
        {
            return AnalyticsFileManager.GetQueries();
        }

        /// <summary>
        /// The default does nothing, so a subclass that does not override this produces no reports.
        /// </summary>
        public virtual void GenerateReports()
        {
        }

        public virtual void CloseConnections()
        {
            if (db != null)
            {
                db.Dispose();
            }

            if (dataset != null)
            {
                dataset.TryCloseConnections();
            }
        }
    }
}
