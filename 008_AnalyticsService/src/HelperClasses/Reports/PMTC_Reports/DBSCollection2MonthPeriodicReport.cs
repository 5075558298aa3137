/*
 * Builds the aggregate figures for DBS collection 2 months after birth for one period. Run first
 * creates a new report model holding the period, its bounds and the generation time. It then opens
 * the dataset and calls Update, which runs the titled query with the period's dates and copies
 * four counts from the first result row. On success Run returns true. An exception at any step is
 * logged as fatal and gives false, and the finally block closes the dataset's connections.
 */
using CoreComponents.Logging;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using UIComponents;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses.Reports.PMTC_Reports
{
    public class DBSCollection2MonthPeriodicReport : PeriodReport<DataModels.Models.Reporting.PMTCT_EID.DBSCollection2Month>
    {
        #region Globals...
        /// <summary>
        /// Key into the queries map; a title that differs in any character makes the lookup in
        /// Update throw.
        /// </summary>
        private const string PMTCT_Cascade_2a_Aggr = "Cascade 2a : Analyses for DBS Collection 2 Months after birth [Aggregate]";
        protected Logger logger;
        #endregion


        #region Constructors...
        public DBSCollection2MonthPeriodicReport()
        {
            logger = new Logger("DBSCollection2MonthPeriodicReport");
        }
        #endregion

        #region Sql query params Globals...
        private const int DEFAULT_DAYS_BEFORE_LTFU = 30;
        private const string PARAM_END_DATE = "@EndDate";
        private const string PARAM_START_DATE = "@StartDate";
        #endregion

        public override bool Run(Period mostRecentStartingPeriod)
        {
            try
            {
                // In this class the model is built before the dataset is opened. Update needs
                // both, so it runs only after both assignments.
                Report = new DataModels.Models.Reporting.PMTCT_EID.DBSCollection2Month
                {
                    MonthFactor = MonthFactor,
                    RoutineTaskQueryId = RoutineTaskQueryId,
                    Period = mostRecentStartingPeriod,
                    PeriodId = mostRecentStartingPeriod.Id,
                    PeriodEndDate = mostRecentStartingPeriod.EndDate,
                    PeriodStartDate = mostRecentStartingPeriod.StartDate,
                    DateGenerated = DateTime.Now
                };
                dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
                db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);

                // Reached only when the model and dataset were set without exception.
                Update();
                return true;
            }
            catch (Exception e)
            {
                string errorMessage = GenericTools.ExceptionDetails(e, true);
                logger.Fatal(errorMessage);
            }
            finally
            {
                dataset.TryCloseConnections();

            }

            return false;
        }

        /// <summary>
        /// Fills the report with the aggregate figures for its period.
        /// </summary>
        private void Update()
        {
            var query = queries[PMTCT_Cascade_2a_Aggr];
            var parms = new Dictionary<string, dynamic>
            {
                    { PARAM_END_DATE, Report.Period.EndDate},
                    { PARAM_START_DATE, Report.Period.StartDate}
            };

            logger.Info(dataset.FacilityName + ": Generating Analyses for DBS Collection 2 Months after birth for " + Report.Period.ShortDescription);
            // Only the first row is read, and a query that returns no rows throws here.
            var dataRow = dataset.RunQuery(query, parameters: parms).Rows[0];

            // Copies the period bounds again from Report.Period, so they stay equal to the dates
            // the query just ran with.
            Report.PeriodStartDate = Report.Period.StartDate;
            Report.PeriodEndDate = Report.Period.EndDate;
            // Parsing goes through the cell's text, so a NULL cell throws FormatException.
            // Example: a cell of 25 sets HEIAttaining2MoOfAge to 25.
            Report.HEIAttaining2MoOfAge = int.Parse(dataRow["01_HEI_Attaining2MoOfAge"].ToString());
            Report.CollectedLessThanOrExactly2MonthsOfAge = int.Parse(dataRow["02_DBSCollectedLessThaOrEqual2MoOfAge"].ToString());
            Report.NotCollectedLessThanOrExactly2MonthsOfAge = int.Parse(dataRow["03_DBSNotCollectedLessThaOrEqual2MoOfAge"].ToString());
            Report.DiedPriorToCollection = int.Parse(dataRow["04_HEIdiedPriorToDBScollection"].ToString());


        }

    }
}
