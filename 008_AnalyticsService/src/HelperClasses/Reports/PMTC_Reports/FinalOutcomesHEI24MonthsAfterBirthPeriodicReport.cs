/*
 * Builds the aggregate figures for the final outcomes of HEI 24 months after birth for one period.
 * Run opens the dataset and creates a new report model carrying the period, its bounds and the
 * generation time. It then calls Update, which runs the titled query with the period's dates and
 * parses ten counts from the first row. Unlike a try/catch, Run here has only try/finally. It
 * returns true on success. Any exception, such as a missing query key, an empty result or an
 * unparsable count, propagates to the caller after the dataset's connections are closed.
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
    public class FinalOutcomesHEI24MonthsAfterBirthPeriodicReport : PeriodReport<DataModels.Models.Reporting.PMTCT_EID.FinalOutcomesHEI24MonthsAfterBirth>
    {
        #region Globals...
        /// <summary>
        /// Key into the queries map; it must equal the stored title exactly.
        /// </summary>
        private const string PMTCT_Cascade_4_Aggr = "Cascade 4 : Final outcomes of HEI 24 months after birth [Aggregate]";
        protected Logger logger;
        #endregion


        #region Constructors...
        public FinalOutcomesHEI24MonthsAfterBirthPeriodicReport()
        {
            logger = new Logger("FinalOutcomesHEI24MonthsAfterBirthPeriodicReport");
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
            // Depends on Run having assigned dataset and Report, whose Period supplies both query
            // dates.
            var query = queries[PMTCT_Cascade_4_Aggr];
            var parms = new Dictionary<string, dynamic>
            {
                { PARAM_END_DATE, Report.Period.EndDate},
                { PARAM_START_DATE, Report.Period.StartDate}
            };

            logger.Info(dataset.FacilityName + ": Generating Final outcomes of HEI 24 months after birth data for " + Report.Period.ShortDescription);
            // Only the first row is used, and a query with no rows throws here.
            DataRow dataRow = dataset.RunQuery(query, parameters: parms).Rows[0];
            // Reads column 01 and then columns 04 to 12. Any other columns in the row are ignored.
            // A NULL cell throws FormatException on parsing. Example: a cell of 30 sets
            // Reached24MonthsOfAge to 30.
            Report.Reached24MonthsOfAge = int.Parse(dataRow["01_HEIReached24MonthsOfAge"].ToString());
            Report.DocumentedFO= int.Parse(dataRow["04_DocumentedFO"].ToString());
            Report.UndocumentedFO= int.Parse(dataRow["05_UndocumentedFO"].ToString());
            Report.DocumentedFO_Pos = int.Parse( dataRow["06_DocumentedFO_POS"].ToString());
            Report.DocumentedFO_Neg= int.Parse(dataRow["07_DocumentedFO_NEG"].ToString());
            Report.DocumentedFO_Die =int.Parse(dataRow["08_DocumentedFO_DIE"].ToString());
            Report.UndocumentedFO_LTF = int.Parse(dataRow["09_UndocumentedFO_LTF"].ToString());
            Report.UndocumentedFO_Unknown_Stat = int.Parse(dataRow["10_UndocumentedFO_UnknownStat"].ToString());
            Report.DocumentedFO_POS_OnART = int.Parse(dataRow["11_DocumentedFO_POS_OnART"].ToString());
            Report.DocumentedFO_POS_NotOnART = int.Parse(dataRow["12_DocumentedFO_POS_NotOnART"].ToString());
        }

        /// <summary>
        /// Without a catch, this method never returns false. Every failure reaches the caller as an
        /// exception.
        /// </summary>
        public override bool Run(Period mostRecentStartingPeriod)
        {
            try
            {
                dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
                db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);
                Report = new DataModels.Models.Reporting.PMTCT_EID.FinalOutcomesHEI24MonthsAfterBirth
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
            finally
            {
                // Runs before any exception leaves the method, so connections are closed even on
                // failure.
                dataset.TryCloseConnections();
            }
        }

    }
}
