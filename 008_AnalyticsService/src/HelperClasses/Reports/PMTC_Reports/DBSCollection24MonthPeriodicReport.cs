/*
 * Builds the aggregate figures for DBS collection 24 months after birth for one period. Run opens
 * the dataset from the connection string and creates a new report model carrying the period, its
 * bounds and the generation time. It then calls Update, which runs the titled query with the
 * period's start and end dates and parses five counts out of the first row. On success Run returns
 * true. Any exception is logged as fatal and Run returns false, and the dataset's connections are
 * closed in every case.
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
    public class DBSCollection24MonthPeriodicReport : PeriodReport<DataModels.Models.Reporting.PMTCT_EID.DBSCollection24Month>
    {
        #region Globals...
        /// <summary>
        /// Used as the key into the queries map, so it must equal that entry's title character for
        /// character.
        /// </summary>
        private const string PMTCT_Cascade_5_Aggr = "Cascade 2c: Analyses for DBS Collection 24 months after birth [Aggregate]";
        protected Logger logger;
        #endregion


        #region Constructors...
        public DBSCollection24MonthPeriodicReport()
        {
            logger = new Logger("DBSCollection24MonthPeriodicReport");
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
                dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
                db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);

                Report = new DataModels.Models.Reporting.PMTCT_EID.DBSCollection24Month
                {
                    MonthFactor = MonthFactor,
                    RoutineTaskQueryId = RoutineTaskQueryId,
                    Period = mostRecentStartingPeriod,
                    PeriodId = mostRecentStartingPeriod.Id,
                    PeriodEndDate = mostRecentStartingPeriod.EndDate,
                    PeriodStartDate = mostRecentStartingPeriod.StartDate,
                    DateGenerated = DateTime.Now
                };

                // Must follow the two assignments above, since Update reads both dataset and
                // Report.Period.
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
            var query = queries[PMTCT_Cascade_5_Aggr];
            var parms = new Dictionary<string, dynamic>
            {
                    { PARAM_END_DATE, Report.Period.EndDate},
                    { PARAM_START_DATE, Report.Period.StartDate}
            };

            logger.Info(dataset.FacilityName + ": Generating POS Women Delivered To HEI Registration data for " + Report.Period.ShortDescription);
            // An empty result set makes Rows[0] throw, and Run reports that as failure.
            var dataRow = dataset.RunQuery(query, parameters: parms).Rows[0];

            Report.Reached24MonthsOfAge = int.Parse(dataRow["01_HEIReached24MonthsOfAge"].ToString());
            // Column names such as this one contain "<=" and must match the query's column aliases
            // exactly. A missing column throws. A NULL value parses as empty text and throws
            // FormatException. A value of 12 simply becomes 12.
            Report.CollectedLessThanOrExactly2MonthsOfAge = int.Parse(dataRow["02_DBSCollected<=2MoOfAge"].ToString());
            Report.Collected2To12MonthsOfAge = int.Parse(dataRow["03_DBSCollected2To12MoOfAge"].ToString());
            Report.NotCollected = int.Parse(dataRow["04_DBSNotCollected"].ToString());
            Report.DiedPriorToCollecting = int.Parse(dataRow["05_DiedPriorCollectingDBS"].ToString());
        }
    }
}
