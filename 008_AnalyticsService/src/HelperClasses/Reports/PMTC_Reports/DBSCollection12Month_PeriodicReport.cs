/*
 * Builds the aggregate figures for DBS collection 12 months after birth for one period. Run opens
 * a dataset from the connection string and builds a new report model stamped with the period and
 * the generation time. It then calls Update, which runs the titled aggregate query with the
 * period's dates and copies five counts from the first result row. Run returns true on success.
 * Any exception is logged as fatal and yields false, and the dataset's connections are closed
 * either way.
 */
using CoreComponents.Logging;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.PMTCT_EID;
using System;
using System.Collections.Generic;
using System.Data;
using UIComponents;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses.Reports.PMTC_Reports
{
    public class DBSCollection12Month_PeriodicReport : PeriodReport<DataModels.Models.Reporting.PMTCT_EID.DBSCollection12Month>
    {
        #region Globals...
        /// <summary>
        /// Must match the key of the query in the queries map exactly. Otherwise the lookup in
        /// Update throws KeyNotFoundException, which Run logs and turns into false.
        /// </summary>
        private const string PMTCT_Cascade_2b_Aggr = "Cascade 2b : Analyses for DBS Collection 12 Months after birth [Aggregate]";
        protected Logger logger;
        #endregion


        #region Constructors...
        public DBSCollection12Month_PeriodicReport()
        {
            logger = new Logger("DBSCollection12Month_PeriodicReport");
        }
        #endregion

        #region Sql query params Globals...
        private const int DEFAULT_DAYS_BEFORE_LTFU = 30;
        private const string PARAM_END_DATE = "@EndDate";
        private const string PARAM_START_DATE = "@StartDate";
        #endregion

        /// <summary>
        /// Fills the report with the aggregate figures for its period.
        /// </summary>
        private void Update()
        {
            // Depends on Run having assigned dataset and Report beforehand; Report.Period supplies
            // both query dates.
            var query = queries[PMTCT_Cascade_2b_Aggr];
            var parms = new Dictionary<string, dynamic>
            {
                    { PARAM_END_DATE, Report.Period.EndDate},
                    { PARAM_START_DATE, Report.Period.StartDate}
            };

            logger.Info(dataset.FacilityName + ": Generating aggregate number of DBS collection 12 months after birth for " + Report.Period.ShortDescription);
            // Only the first row is read, and an empty result makes Rows[0] throw.
            DataRow dataRow = dataset.RunQuery(query, parameters: parms).Rows[0];
            // Each count is fetched by column name, turned into text and parsed. A NULL cell gives
            // empty text, and int.Parse then throws FormatException. Example: a cell holding 37
            // sets HEIReached12Months to 37.
            Report.HEIReached12Months = int.Parse(dataRow["01_HEIReached12Months"].ToString());
            Report.CollectedLessThanOrExactly2MonthsOfAge = int.Parse(dataRow["02_DBSCollectedLessThanOrEqual2MoOfAge"].ToString());
            Report.Collected2To12MonthsOfAge = int.Parse(dataRow["03_DBSCollected2To12MoOfAge"].ToString());
            Report.NotCollected = int.Parse(dataRow["04_DBSNotCollected"].ToString());
            Report.DiedPriorToCollection =int.Parse( dataRow["05_HEIdiedPriorToDBScollection"].ToString());


        }

        public override bool Run(Period mostRecentStartingPeriod)
        {
            try
            {

                dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
                db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);
                // A fresh model is built on every run, so no counts from an earlier period carry
                // over.
                Report = new DataModels.Models.Reporting.PMTCT_EID.DBSCollection12Month
                {
                    MonthFactor = MonthFactor,
                    RoutineTaskQueryId = RoutineTaskQueryId,
                    Period = mostRecentStartingPeriod,
                    PeriodId = mostRecentStartingPeriod.Id,
                    PeriodEndDate = mostRecentStartingPeriod.EndDate,
                    PeriodStartDate = mostRecentStartingPeriod.StartDate,
                    DateGenerated = DateTime.Now
                };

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
                // Runs on both the success and the failure path, after the return value is already
                // decided.
                dataset.TryCloseConnections();
            }

            return false;
        }

    }
}
