/*
 * Fills one NonCQIData record for a reporting period from two optional named queries. Run loads
 * the dataset and the local database and creates the record with the period and task details. It
 * then calls the TX_CURR comparison and the TB cascade updates, each of which does nothing if its
 * query name is absent from queries. Any exception is logged as fatal and makes Run return false,
 * and the dataset's connections are closed in either case.
 */
namespace Analytics.Service.HelperClasses.Reports
{
    using CoreComponents.Logging;
    using DataModels.Databases;
    using DataModels.Models.Reporting;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using UIComponents.HelperClasses;
    using UIComponents.Models;

    /// <summary>
    /// Period report that fills a NonCQIData record with the PMD and TELBEZO2 TX_CURR comparison and
    /// the monthly TB cascade counts.
    /// </summary>
    public class NonCQIPeriodReport : PeriodReport<NonCQIData>
    {
        #region Private Members

        // Used to modify fields of the Report

        #region PMD_TX_CURR

        /// <summary>
        /// Name of the query used to retrieve data for the TX_CURR comparison between PMD and TELBEZO2.
        /// </summary>
        private const string PMD_TX_CURR_COMPARISON = "TX_CURR comparison between PMD and TELBEZO2";

        #endregion

        #region TB_CASCADE
        /// <summary>
        /// Variables for the queries to calculate the tb cascade report
        /// </summary>
        private const string TB_MONTHLY_CASCADE_COUNT = "TB Monthly Cascade Count";
        #endregion

        // Used to pass input arguments to the queries
        private const int DEFAULT_DAYS_BEFORE_LTFU = 30;	// Number of days after Appointment date to consider a client LTFU

        /// <summary>
        /// Keys of the parameter dictionaries passed to GenericTools.RunQuery.
        /// </summary>
        private const string PARAM_END_DATE = "@EndDate";
        private const string PARAM_START_DATE = "@StartDate";
        private const string PARAM_DAYS_BEFORE_LTFU = "@DaysBeforeLTFU";
        private const string PARAM_FOLLOWUP_MONTHS = "@FollowUpMonths";

        #endregion Private Members

        protected Logger logger;

        // Class Implementation

        #region Constructor

        public NonCQIPeriodReport()
            : base()
        {
            logger = new Logger("NonCQIPeriodReport");
        }

        #endregion Constructor

        #region PMD_TX_CURR

        /// <summary>
        /// Runs the comparison query for the period end date and counts, for each flag column, the
        /// rows whose value is the text YES. DBNull and any other value are not counted. For
        /// example, with three rows whose CTCPMD_Num is YES, NO and NULL, ClientsInTelbezoAndPmd
        /// becomes 1.
        /// </summary>
        private void Update_PMD_TX_CURR_Comparison()
        {
            if (!queries.ContainsKey(PMD_TX_CURR_COMPARISON))
            {
                return;
            }

            Query query = queries[PMD_TX_CURR_COMPARISON];

            Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>()
            {
                {PARAM_END_DATE, Report.Period.EndDate}
            };

            logger.Info($"{dataset.FacilityName}: Generating TX_CURR Comparison between TELBEZO2 and PMD  data for {Report.Period.ShortDescription}");
            DataTable results = GenericTools.RunQuery(dataset, query, parameters); ;


            int telbezoPmdClientsInTELBEZO = 0, TX_CURRs = 0, clientsInTelbezoOnly = 0, clientsInPmdOnly = 0;

            foreach (DataRow row in results.Rows)
            {
                // Each column is read in its own try block. A missing column or a failed read
                // leaves only that counter unchanged, and the row's other flags are still counted.
                try
                {
                    object obj = row["CTCPMD_Num"];
                    if (obj != System.DBNull.Value)
                    {
                        if (obj.ToString() == "YES")
                            telbezoPmdClientsInTELBEZO++;
                    }
                }
                catch { }

                try
                {
                    object obj = row["CTCPMD_Denom"];
                    if (obj != System.DBNull.Value)
                    {
                        if (obj.ToString() == "YES")
                            TX_CURRs++;
                    }
                }
                catch { }

                try
                {
                    object obj = row["ClientsInTelbezoOnly"];
                    if (obj != System.DBNull.Value)
                    {
                        if (obj.ToString() == "YES")
                            clientsInTelbezoOnly++;
                    }
                }
                catch { }


                try
                {
                    object obj = row["ClientsInPmdOnly"];
                    if (obj != System.DBNull.Value)
                    {
                        if (obj.ToString() == "YES")
                            clientsInPmdOnly++;
                    }
                }
                catch { }
            }

            // Set Fields for Report
            Report.ClientsInTelbezoAndPmd = telbezoPmdClientsInTELBEZO;
            // The CTCPMD_Denom count is stored as ClientsInTelbezoOrPmd.
            Report.ClientsInTelbezoOrPmd = TX_CURRs;
            Report.ClientsInPmdOnly = clientsInPmdOnly;
            Report.ClientsInTelbezoOnly = clientsInTelbezoOnly;
        }
        
        /// <summary>
        /// Runs the cascade query with the period start and end dates and a fixed six-month
        /// follow-up. It then copies the first result row's counts onto the Report properties with
        /// the same names.
        /// </summary>
        private void UpdateTBCascade()
        {
            if (!queries.ContainsKey(TB_MONTHLY_CASCADE_COUNT))
            {
                return;
            }

            Query query = queries[TB_MONTHLY_CASCADE_COUNT];

            Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>()
            {
                {PARAM_START_DATE, Report.Period.StartDate},
                {PARAM_END_DATE, Report.Period.EndDate},
                {PARAM_FOLLOWUP_MONTHS, 6}
            };

            logger.Info($"{dataset.FacilityName}: Generating TB Monthly Cascade data for {Report.Period.ShortDescription}");
            DataTable results = GenericTools.RunQuery(dataset, query, parameters);

            // An empty result makes Rows[0] throw. Run catches the exception and returns false.
            DataRow row = results.Rows[0];

            #region TB_CASCADE
            // Each key is both a result column name and a NonCQIData property name. A key missing
            // from the result throws, and so does a key with no matching property, because
            // GetProperty then returns null.
            List<string> keys = new List<string>() {"CareCurr", "TBScreened", "ScreenedTBNegative", 
                "PresumptiveTB", "InitiatedIPT", "TestedTB", "EverCompletedTPT", "TBPositive", "InitiatedTBTreatment"};

            foreach (string key in keys)
            {
                var rowValue = row[key];

                // A NULL count leaves the property at its current value rather than setting it to
                // zero. Otherwise the value's text is parsed, so 12 gives 12, while a text such as
                // 12.0 makes int.Parse throw.
                if (rowValue != System.DBNull.Value)
                {
                    int? tbCount = int.Parse(rowValue.ToString());
                    Report.GetType().GetProperty(key).SetValue(Report, tbCount);
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Generates the report for the given period.
        /// </summary>
        /// <param name="mostRecentStartingPeriod">most recent period whose start date is today</param>
        public override bool Run(Period mostRecentStartingPeriod)
        {
            try
            {
                dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
                db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);

                // The new record takes its month factor and task id from the values stored by
                // PeriodReport's Run overload. The two updates below fill in its counts.
                NonCQIData report = new NonCQIData()
                {
                    MonthFactor = MonthFactor,
                    RoutineTaskQueryId = RoutineTaskQueryId,
                    PeriodId = mostRecentStartingPeriod.Id,
                    Period = mostRecentStartingPeriod,
                    PeriodEndDate = mostRecentStartingPeriod.EndDate,
                    PeriodStartDate = mostRecentStartingPeriod.StartDate,
                    DateGenerated = DateTime.Now,
                };

                // Report must be assigned before the updates run, because they write their counts
                // into it.
                Report = report;

                Update_PMD_TX_CURR_Comparison();

                UpdateTBCascade();

                return true;
            }
            catch (System.Exception ex)
            {
                string error = GenericTools.ExceptionDetails(ex, true);
                logger.Fatal(error);
            }
            finally
            {
                // Connections are closed whether or not the run succeeded.
                dataset.TryCloseConnections();
            }

            return false;
        }

        #endregion
    }
}
