/*
 * Builds the aggregate figures for HIV-positive women delivered through to HEI registration for
 * one period. Run first creates a new report model holding the period, its bounds and the
 * generation time. It then opens the dataset and calls Update, which runs the titled query with
 * the period's dates and copies nine counts from the first result row. Run returns true when
 * everything succeeds. It logs any exception as fatal and returns false, and the finally block
 * closes the dataset's connections.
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
    public class WomenDeliveredToHEIRegistrationPeriodicReport : PeriodReport<DataModels.Models.Reporting.PMTCT_EID.WomenDeliveredToHEIRegistration>
    {
        #region Globals...
        protected Logger logger;
        #endregion


        #region Constructors...
        public WomenDeliveredToHEIRegistrationPeriodicReport()
        {
            logger = new Logger("WomenDeliveredToHEIRegistrationPeriodicReport");
        }
        #endregion

        #region Sql query params Globals...
        private const int DEFAULT_DAYS_BEFORE_LTFU = 30;
        private const string PARAM_END_DATE = "@EndDate";
        private const string PARAM_START_DATE = "@StartDate";

        /// <summary>
        /// Key into the queries map, kept with the SQL parameter names. A mismatch with the stored
        /// title makes Update throw KeyNotFoundException.
        /// </summary>
        private const string PMTCT_Cascade_1_Aggr = "Cascade 1: POS Women Delivered To HEI Registration [Aggregate]";
        #endregion

        public override bool Run(Period mostRecentStartingPeriod)
        {
            try
            {
                // The model is built before the dataset is opened. Update runs only after both are
                // set, since it reads each of them.
                Report = new DataModels.Models.Reporting.PMTCT_EID.WomenDeliveredToHEIRegistration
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
                // Only reached when the model and dataset were assigned without exception.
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
            // Report.Period, set by Run, supplies the start and end dates passed to the query.
            var query = queries[PMTCT_Cascade_1_Aggr];
            var parms = new Dictionary<string, dynamic>
            {
                    { PARAM_END_DATE, Report.Period.EndDate},
                    { PARAM_START_DATE, Report.Period.StartDate}
            };

            logger.Info(dataset.FacilityName + ": Generating POS Women Delivered To HEI Registration data for " + Report.Period.ShortDescription);
            // An empty result set makes Rows[0] throw, which Run logs and reports as false.
            var dataRow = dataset.RunQuery(query, parameters: parms).Rows[0];

            // Reads column 01 and then columns 04 to 11. Any other columns in the row are ignored.
            // Each value is parsed from its text, so a NULL cell throws FormatException. Example:
            // a cell of 20 sets HIVPosWomenDelivered to 20.
            Report.HIVPosWomenDelivered = int.Parse(dataRow["01_POSWomenDelivered"].ToString());
            Report.HEIRegistered = int.Parse(dataRow["04_HEIRegistered"].ToString());
            Report.NotRegistered = int.Parse(dataRow["05_HEINotRegistered"].ToString());
            Report.RegisteredLessThanOrExactly2MonthsOfAge = int.Parse(dataRow["06_HEIRegisteredLessThanOrEqual2MoOfAge"].ToString());
            Report.RegisteredGreaterThan2MonthsOfAge= int.Parse(dataRow["07_HEIRegisteredGreaterThan2MoOfAge"].ToString());
            Report.NotRegistered_LTF = int.Parse(dataRow["08_HEINotRegistered_LTF"].ToString());
            Report.NotRegistered_Other = int.Parse(dataRow["09_HEINotRegistered_Other"].ToString());
            // This column name contains "<", and the query's alias must match it exactly for the
            // lookup to succeed.
            Report.RegisteredLessThan7DaysOfAge = int.Parse(dataRow["10_HEIRegistered<7DaysOfAge"].ToString());
            Report.Registered7DaysTo2MonthsOfAge= int.Parse(dataRow["11_HEIRegistered7DaysTo2MoOfAge"].ToString());
        }

    }
}
