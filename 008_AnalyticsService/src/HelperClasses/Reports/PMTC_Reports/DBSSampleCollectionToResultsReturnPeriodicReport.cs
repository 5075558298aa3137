/*
 * Builds the aggregate figures for DBS sample collection through to the return of results to
 * caregivers for one period. Run opens the dataset from the connection string and creates a new
 * report model with the period, its bounds and the generation time. It then calls Update, which
 * runs the titled query with the period's start and end dates. Update copies thirteen counts,
 * numbered 01 to 13 in their column names, from the first result row. Run returns true when all of
 * this succeeds. Otherwise it logs the exception as fatal and returns false, and the dataset's
 * connections are closed either way.
 */
using CoreComponents.Logging;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data;
using UIComponents;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses.Reports.PMTC_Reports
{
    public class DBSSampleCollectionToResultsReturnPeriodicReport : PeriodReport<DataModels.Models.Reporting.PMTCT_EID.DBSSampleCollectionToResultsReturn>
    {
        #region Globals...
        /// <summary>
        /// Looked up in the queries map by this exact title; a missing entry throws
        /// KeyNotFoundException.
        /// </summary>
        private const string PMTCT_Cascade_3_Aggr = "Cascade 3 : DBS Sample Collection through to return of results to caregivers [Aggregate]";
        protected Logger logger;
        #endregion


        #region Constructors...
        public DBSSampleCollectionToResultsReturnPeriodicReport()
        {
            logger = new Logger("DBSSampleCollectionToResultsReturnPeriodicReport");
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
            // Requires Run to have set dataset and Report first; the query dates come from
            // Report.Period.
            var query = queries[PMTCT_Cascade_3_Aggr];
            var parms = new Dictionary<string, dynamic>
            {
                    { PARAM_END_DATE, Report.Period.EndDate},
                    { PARAM_START_DATE, Report.Period.StartDate}
            };

            logger.Info(dataset.FacilityName + ": Generating Final outcomes of HEI 24 months after birth data for " + Report.Period.ShortDescription);
            // An empty result set makes Rows[0] throw, and Run turns that into a false result.
            DataRow dataRow = dataset.RunQuery(query, parameters: parms).Rows[0];
            // Every count is read by column name as text and parsed with int.Parse. A NULL or
            // non-numeric cell throws FormatException. Example: a cell of 48 sets SamplesCollected
            // to 48.
            Report.SamplesCollected = int.Parse(dataRow["01_SamplesCollected"].ToString());
            Report.ResultsReceived = int.Parse(dataRow["02_ResultsReceived"].ToString());
            Report.ResultsNotReceived= int.Parse(dataRow["03_ResultsNotReceived"].ToString());
            // These column names contain "<=" and ">". Each lookup only works if the query's
            // column aliases match them character for character.
            Report.ResultsReceivedLessThanOrExactly2Weeks = int.Parse(dataRow["04_ResultsReceived<=2weeks"].ToString());
            Report.ResultsReceivedMoreThan2Weeks= int.Parse(dataRow["05_ResultsReceived>2weeks"].ToString());
            Report.ResultsReceivedMoreThan1Month= int.Parse(dataRow["06_ResultsReceived>1Month"].ToString());
            Report.ResultsReceivedLessThanOrExactly1Month = int.Parse(dataRow["07_ResultsReceived<=1Month"].ToString());
            Report.ResultsGivenToCaregiver = int.Parse(dataRow["08_ResultsGivenToCaregiver"].ToString());
            Report.ResultsNotGivenToCaregiver=int.Parse( dataRow["09_ResultsNotGivenToCaregiver"].ToString());
            Report.ResultsGivenToCaregiverPOS = int.Parse(dataRow["10_ResultsGivenToCaregiverPOS"].ToString());
            Report.ResultsGivenToCaregiverNEG=int.Parse( dataRow["11_ResultsGivenToCaregiverNEG"].ToString());
            Report.ResultsNotGivenToCaregiverPos= int.Parse(dataRow["12_ResultsNotGivenToCaregiverPOS"].ToString());
            Report.ResultsNotGivenToCaregiverNeg= int.Parse(dataRow["13_ResultsNotGivenToCaregiverNEG"].ToString());
        }

        public override bool Run(Period mostRecentStartingPeriod)
        {
            try
            {
                // The dataset is opened before the model is built, so the finally block has a
                // dataset to close even if building the model throws.
                dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
                db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);
                Report = new DataModels.Models.Reporting.PMTCT_EID.DBSSampleCollectionToResultsReturn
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
                // Closes the dataset's connections whether Update succeeded or threw.
                dataset.TryCloseConnections();
            }

            return false;
        }

    }
}
