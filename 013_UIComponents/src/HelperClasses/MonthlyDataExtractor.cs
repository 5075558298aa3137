/*
 * Builds one MonthlyExtractedData record for a reporting period by running named report queries
 * against a dataset and folding their result rows into the record's indicator fields. Callers use
 * the public static Extract, which fills in default queries and section settings, creates a
 * private instance and calls the instance Extract. That method runs one Get method for each
 * section switched on in the automation settings, in a fixed order, and each Get method writes its
 * own fields of the shared data object. Queries are looked up by display name and receive date,
 * lost-to-follow-up and follow-up-month values built from the period and the options. A second
 * static overload reads records already stored for a facility and period from the database
 * context.
 */
using DataModels;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using UIComponents.Models;
using Dataset = UIComponents.Models.Dataset;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// Instances are created only inside the static Extract, which builds one, runs it once and
    /// returns its data.
    /// </summary>
    public class MonthlyDataExtractor
    {
        #region Constants

        /// <summary>
        /// Parameter names are compared with each QueryParameter.InternalName by exact string
        /// equality, so they must match the names the stored queries declare. Several methods also
        /// use them directly as dictionary keys without consulting the query's declared parameters.
        /// </summary>
        private const string START_DATE_PARAMETER_NAME = "@StartDate";
        private const string END_DATE_PARAMETER_NAME = "@EndDate";
        private const string DAYS_BEFORE_LOST_PARAMETER_NAME = "@DaysBeforeLTFU";
        private const string MAXIMUM_INFANT_AGE_IN_MONTHS_PARAMETER_NAME = "@MaximumInfantAgeInMonths";
        private const string MAXIMUM_IPT_FOLLOW_UP_MONTHS_PARAMETER_NAME = "@FollowUpMonths";
        /// <summary>
        /// The query-name constants are keys into the queries dictionary. A name missing there
        /// makes the indexer throw KeyNotFoundException, and no Get method catches it, so the whole
        /// extraction stops.
        /// </summary>
        private const string ART_INIATION_QUERY_NAME = "Number of clients who started ART in given timeframe disaggregate by male, female and children";
        private const string ACTIVE_ART_CLIENTS_QUERY_NAME = "Number of clients who are on ART at a given cut-off point with number of days before considered lost";
        private const string EXIT_STATUS_QUERY_NAME = "Number of clients with different status in a given timeframe";
        private const string TRANSFER_IN_QUERY_NAME = "Number of clients on ART who transferred into this facility in a given timeframe";
        private const string PRESCRIPTION_STRATEGY_QUERY_NAME = "Number of clients with different prescriptions in a given timeframe";
        private const string RETENTION_QUERY_NAME = "Number of clients who started ART in particular cohort disaggregated by their status at a given date of analysis";
        private const string TURN_AROUND_TIME_QUERY_NAME = "Number of clients with viral load sample taken in a given timeframe with results";
        private const string TB_IPT_SIMPLIFIED_QUERY_NAME = "Number of clients with different IPT status";
        private const string TB_IPT_USING_COHORT_QUERY_NAME = "Number of clients who were initiated IPT during a given timeframe and have completed IPT after specified months of follow-up";
        private const string TB_IPT_STARTED_IPT_QUERY_NAME = "Number of clients who are initiated on IPT in the given timeframe";
        private const string ACTIVE_CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME = "Improved viral load test samples collected from active clients in a given timeframe";
        private const string CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME = "Improved viral load test samples collected in a given timeframe";
        private const string ACTIVE_ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME = "Number of active eligible clients for viral load testing during the most recent 12 months";
        private const string ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME = "Number of Eligible clients for viral load testing during the most recent 12 months.";
        private const string REFILL_QUERY_NAME = "Number of TX_NEW clients from prior month who have had at least one ART refill after initial fill";
        private const string PMTCT_EID_QUERY_NAME = "EID Samples taken within a given timeframe [Adjusted]";
        /// <summary>
        /// These are result column names. Each count value goes through ToString and int.Parse, so
        /// a value that is not an integer string makes parsing throw.
        /// </summary>
        private const string COUNT = "Number of Clients";
        private const string DISAGGREGATE = "Disaggregate";

        #region Default Parameters

        /// <summary>
        /// Defaults applied by the static Extract when the caller omits them. The 7-month IPT
        /// default makes GetTBIPTInformation take the cohort method.
        /// </summary>
        private const int DAYS_BEFORE_LOST = 30;
        private const bool LIMIT_VIRAL_LOAD_OUTPUT_TO_TX_CURR = true;
        private const int MAXIMUM_IPT_FOLLOW_UP_MONTHS = 7;

        #endregion 

        #endregion

        #region Dependencies

        private Dataset dataset;
        private Period period;
        private int daysBeforeLTFU;
        /// <summary>
        /// When true, GetViralLoadInformation uses the active-client numerator and denominator
        /// queries instead of the all-client ones.
        /// </summary>
        private bool limitViralLoadOutputToTX_CURR;
        /// <summary>
        /// A value selects the cohort TB IPT method and sets how many months before the period end
        /// the cohort month lies. Null selects the simplified method.
        /// </summary>
        private int? maximumIPTFollowUpMonths;
        private Dictionary<string, Query> queries;

        #region Optional

        /// <summary>
        /// Both are optional. Every progress update first checks progressInfo for null, and
        /// backgroundWorker is only handed on to ReportProgress.
        /// </summary>
        private ProgressInfo progressInfo;
        private BackgroundWorker backgroundWorker;

        #endregion 

        #endregion

        #region State

        /// <summary>
        /// Section switches that decide which Get methods run. Its SelectedSectionCount sets the
        /// progress total.
        /// </summary>
        MonthlyReportingAutomationSection automationSection;
        /// <summary>
        /// Created fresh at the start of the instance Extract and filled field by field by the Get
        /// methods. Fields of unselected sections keep MonthlyExtractedData's defaults.
        /// </summary>
        MonthlyExtractedData data;

        #endregion

        #region Methods

        #region Constructors

        /// <summary>
        /// Prevents instantiation of the <see cref="MonthlyDataExtractor"/>.
        /// </summary>
        private MonthlyDataExtractor(Dataset dataset, Period period, int daysBeforeLTFU, ProgressInfo progressInfo,
            MonthlyReportingAutomationSection automationSection, Dictionary<string, Query> queries, bool limitViralLoadOutputToTX_CURR, int? maximumIPTFollowUpMonths,
            BackgroundWorker backgroundWorker = null)
        {
            this.dataset = dataset;
            this.period = period;
            this.daysBeforeLTFU = daysBeforeLTFU;
            this.limitViralLoadOutputToTX_CURR = limitViralLoadOutputToTX_CURR;
            this.maximumIPTFollowUpMonths = maximumIPTFollowUpMonths;
            this.progressInfo = progressInfo;
            this.queries = queries;
            this.backgroundWorker = backgroundWorker;
            this.automationSection = automationSection;
        }

        #endregion
        
        #region Extract Methods
            /// <summary>
            /// Runs the selected sections in a fixed order: facility identification, ART
            /// initiation, active clients, movement and exit, prescriptions, linkage, viral load,
            /// then TB IPT. Each Get method writes distinct fields, so the order passes no data
            /// between sections; it only fixes the sequence of progress labels. Each selected
            /// section reports its label before its work and increments the count after it, so with
            /// three selected sections the count goes 0, 1, 2, 3.
            /// </summary>
            private void Extract()
        {
            if(progressInfo != null)
            {
                // Set the secondary progress to show the number of sections done out of the total sections
                progressInfo.HasSecondaryStatus = true;
                progressInfo.HasSecondaryStatusCount = true;
                progressInfo.SecondaryProgress = 0;
                progressInfo.SecondaryTotalWork = automationSection.SelectedSectionCount;
            }

            // Initialize the data with basic properties
            data = new MonthlyExtractedData();

            // First, fill in the facility id
            if(automationSection.FacilityIdentification)
            {
                // Update progress info
                if(progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting Facility Identification Information";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                // Update the progress
                if(progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }

            // Then, do treatment initiation
            if(automationSection.TreatmentInitiation)
            {
                // Update progress info
                if(progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting Treatment Initiated Clients";
                    progressInfo.ReportProgress(backgroundWorker);
                }
                GetARTInitiation();

                // Update the progress
                if(progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }
            
            // Then, do the active art clients
            if(automationSection.ActiveARTClients)
            {
                // Update progress info
                if(progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting Active Clients on ART";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                // Get the details
                GetActiveARTClients();

                // Update the progress
                if(progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }

            // Then, do the movement and exit status
            if(automationSection.ClientMovementAndExit)
            {
                // Update progress info
                if(progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting Movement and Exit Status of ART Clients";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                // Get the details
                GetMovementAndExitStatus();

                // Update the progress
                if(progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }

            // Then, do the ART prescription strategy
            if(automationSection.PrescriptionStrategy)
            {
                // Update progress info
                if(progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting Prescriptions of ART Clients";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                // Get the details
                GetPrescriptionStrategy();

                // Update the progress
                if(progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }

            // Then, get linkage to case management
            if(automationSection.LinkageCaseManagementInformation)
            {
                // Update progress info
                if(progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting Linkage Case Management Information";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                // Get the details
                GetLinkageCaseManagementInformation();

                // Update the progress
                if(progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }

            // Add in the viral load information
            if (automationSection.ViralLoadInformation)
            {
                // Update progress info
                if (progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting viral load information";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                GetViralLoadInformation();
                
                // Update the progress
                if (progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }
            // Add in the TB preventive therapy information
            if (automationSection.TBIPTInformation)
            {
                // Update progress info
                if (progressInfo != null)
                {
                    progressInfo.SecondaryLabel = "Getting TB Isoniazid Preventive Therapy";
                    progressInfo.ReportProgress(backgroundWorker);
                }

                GetTBIPTInformation();

                // Update the progress
                if (progressInfo != null)
                    progressInfo.SecondaryProgress++;
            }

            // Say finished
            if (progressInfo != null)
            {
                // Setting progress to the total after all sections makes the bar end full,
                // whatever count the sections reached.
                progressInfo.SecondaryProgress = progressInfo.SecondaryTotalWork;
                progressInfo.ReportProgress(backgroundWorker);
            }
        }
        /// <summary>
        /// Fills the TX_NEW and SDI fields from one run of the ART initiation query over the
        /// period. Each row has a Disaggregate label, an ART Initiation interval label and a count.
        /// The same count is added once to a group total and once to an interval total, and labels
        /// not matched here are ignored.
        /// </summary>
        private void GetARTInitiation()
        {
            Query query = queries[ART_INIATION_QUERY_NAME];

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // Every parameter the query declares gets an entry. Start and end receive the period
            // dates as yyyy-MM-dd strings, and any other parameter is passed as null.
            foreach (QueryParameter parameter in query.Parameters)
            {
                object parameterValue = null;
                if (parameter.InternalName == START_DATE_PARAMETER_NAME)
                    parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if(parameter.InternalName == END_DATE_PARAMETER_NAME)
                    parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                parameters[parameter.InternalName] = parameterValue;
            }

            DataTable result = GenericTools.RunQuery(dataset, query, parameters);

            int clientsMale = 0, clientsFemale = 0, clientsChildren = 0;
            int sdi_0_7 = 0, sdi_8_14 = 0, sdi_15 = 0;

            // For example, the rows (Male, Within 7 days, 4) and (Male, 8-14 days, 2) give
            // TX_NEW_M = 6, SDI_0_7 = 4 and SDI_8_14 = 2.
            foreach (DataRow i in result.Rows)
            {
                string fullname = i[DISAGGREGATE].ToString();
                string adherenceLevel = i["ART Initiation"].ToString();
                int count = int.Parse(i[COUNT].ToString());

                if (fullname == "Male") clientsMale += count;
                else if (fullname == "Female") clientsFemale += count;
                else if (fullname == "Children") clientsChildren += count;

                if (adherenceLevel == "Within 7 days") sdi_0_7 += count;
                else if (adherenceLevel == "8-14 days") sdi_8_14 += count;
                else if (adherenceLevel == "More than 15 days") sdi_15 += count;
            }

            data.TX_NEW_M = clientsMale;
            data.TX_NEW_F = clientsFemale;
            data.TX_NEW_PEDS = clientsChildren;
            data.SDI_0_7 = sdi_0_7;
            data.SDI_8_14 = sdi_8_14;
            data.SDI_15 = sdi_15;
        }
        /// <summary>
        /// Runs the same active-client query twice, reading the count from the first row each time.
        /// The first cut-off is the day before the period starts and gives TX_PREV. The second is
        /// the period end and gives TX_CURR. For a period starting on the first of a month, the
        /// first cut-off is the last day of the month before.
        /// </summary>
        private void GetActiveARTClients()
        {
            Query query = queries[ACTIVE_ART_CLIENTS_QUERY_NAME];
            // The dictionary is built by hand rather than from query.Parameters, so only these two
            // names are supplied and no start date is sent.
            Dictionary<string, object> parameters = new Dictionary<string, object>() { { END_DATE_PARAMETER_NAME, period.StartDate.AddDays(-1).ToString("yyyy-MM-dd") }, { DAYS_BEFORE_LOST_PARAMETER_NAME, daysBeforeLTFU } };
            DataTable result = GenericTools.RunQuery(dataset, query, parameters);

            DataRow first = result.Rows[0];
            int prev = int.Parse(first[COUNT].ToString());

            parameters = new Dictionary<string, object>() { { END_DATE_PARAMETER_NAME, period.EndDate.ToString("yyyy-MM-dd") }, { DAYS_BEFORE_LOST_PARAMETER_NAME, daysBeforeLTFU } };
            result = GenericTools.RunQuery(dataset, query, parameters);

            first = result.Rows[0];
            int curr = int.Parse(first[COUNT].ToString());

            data.TX_PREV = prev;
            data.TX_CURR = curr;
        }
        /// <summary>
        /// Sets XFER_DEATH and XFER_OUT from per-status counts of the exit status query. XFER_IN
        /// comes from the first row of the transfer-in query. Both queries run over the period with
        /// yyyy-MM-dd date strings.
        /// </summary>
        private void GetMovementAndExitStatus()
        {
            Query query = queries[EXIT_STATUS_QUERY_NAME];

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            foreach (QueryParameter parameter in query.Parameters)
            {
                object parameterValue = null;
                if (parameter.InternalName == START_DATE_PARAMETER_NAME)
                    parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (parameter.InternalName == END_DATE_PARAMETER_NAME)
                    parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                parameters[parameter.InternalName] = parameterValue;
            }

            DataTable result = GenericTools.RunQuery(dataset, query, parameters);

            int xfer_death = 0, xfer_out_opted = 0, xfer_out_transferred = 0, xfer_in = 0;

            // Counts with the same status label are summed across rows, and a count whose label
            // matches none of the checks is dropped.
            foreach (DataRow i in result.Rows)
            {
                string adherenceLevel = i["Status"].ToString();
                int count = int.Parse(i[COUNT].ToString());

                if (adherenceLevel == "Died") xfer_death += count;
                if (adherenceLevel == "Opted out") xfer_out_opted += count;
                if (adherenceLevel == "Transferred to another clinic") xfer_out_transferred += count;
            }

            query = queries[TRANSFER_IN_QUERY_NAME];
            parameters = new Dictionary<string, object>();

            foreach (QueryParameter parameter in query.Parameters)
            {
                object parameterValue = null;
                if (parameter.InternalName == START_DATE_PARAMETER_NAME)
                    parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (parameter.InternalName == END_DATE_PARAMETER_NAME)
                    parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                parameters[parameter.InternalName] = parameterValue;
            }

            result = GenericTools.RunQuery(dataset, query, parameters);

            // Only the first row of the transfer-in result is read, so the query is expected to
            // return one total.
            xfer_in = int.Parse(result.Rows[0][COUNT].ToString());

            data.XFER_IN = xfer_in;
            data.XFER_OUT = xfer_out_transferred;
            data.XFER_DEATH = xfer_death;
        }
        /// <summary>
        /// Counts labelled 1 month or less go to MMS_1, 1-2 months to MMS_2, and More than 2 months
        /// to MMS_3. Rows with other labels add nothing, and parameters are built the same way as
        /// for ART initiation.
        /// </summary>
        private void GetPrescriptionStrategy()
        {
            Query query = queries[PRESCRIPTION_STRATEGY_QUERY_NAME];

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            foreach (QueryParameter parameter in query.Parameters)
            {
                object parameterValue = null;
                if (parameter.InternalName == START_DATE_PARAMETER_NAME)
                    parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (parameter.InternalName == END_DATE_PARAMETER_NAME)
                    parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                parameters[parameter.InternalName] = parameterValue;
            }

            DataTable result = GenericTools.RunQuery(dataset, query, parameters);

            int clientsThreeMonths = 0, clientsOneMonth = 0, clientsTwoMonths = 0;

            foreach (DataRow i in result.Rows)
            {
                string fullname = i[DISAGGREGATE].ToString();
                int count = int.Parse(i[COUNT].ToString());

                if (fullname == "More than 2 months") clientsThreeMonths += count;
                if (fullname == "1-2 months") clientsTwoMonths += count;
                if (fullname == "1 month or less") clientsOneMonth += count;
            }

            data.MMS_1 = clientsOneMonth;
            data.MMS_2 = clientsTwoMonths;
            data.MMS_3 = clientsThreeMonths;
        }
        /// <summary>
        /// The denominator query runs first over the twelve months ending at the period end. Its
        /// first-row count becomes VL_ELIG, or null if it returns no rows. The same parameter
        /// dictionary is then reused for the sample query, where each row is one result. Every row
        /// whose ResultNumeric parses as a number adds to VL_D, and results below 1000 also add to
        /// VL_N.
        /// </summary>
        private void GetViralLoadInformation()
        {
            string query = CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME;
            string denominatorQuery = ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME;

            if (limitViralLoadOutputToTX_CURR)
            {
                query = ACTIVE_CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME;
                denominatorQuery = ACTIVE_ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME;
            }

            var denominatorQueryParam = queries[denominatorQuery];
            // Dates here are DateTime values rather than strings. The start is twelve calendar
            // months before the end date, not the period start.
            Dictionary<string, object> denominatorQueryParams = new Dictionary<string, object>() { { START_DATE_PARAMETER_NAME, period.EndDate.AddMonths(-12)},  { END_DATE_PARAMETER_NAME, period.EndDate}};
            // The lost-to-follow-up value is added only when the denominator query declares more
            // than one parameter.
            if (denominatorQueryParam.Parameters.Count > 1)
                denominatorQueryParams[DAYS_BEFORE_LOST_PARAMETER_NAME] = daysBeforeLTFU;
            
            DataTable r = GenericTools.RunQuery(dataset, denominatorQueryParam, denominatorQueryParams);

            int? VL_Elig = null;
            // Field<int> reads the value without parsing, so the count column must hold an int
            // rather than a string or another numeric type.
            if (r.Rows.Count > 0)
                VL_Elig = r.Rows[0].Field<int>(COUNT);

            var queryParam = queries[query];
            // If the step above already added the lost-to-follow-up value, the dictionary holds
            // three entries. Either way, the numerator query receives start, end and
            // days-before-lost.
            if(denominatorQueryParams.Count < 3)
                denominatorQueryParams[DAYS_BEFORE_LOST_PARAMETER_NAME] = daysBeforeLTFU;
            DataTable result = GenericTools.RunQuery(dataset, queryParam, denominatorQueryParams);


            int d = 0;
            int n = 0;


            // For example, the results 350, 1200 and a database null give VL_D = 2 and VL_N = 1.
            // The null fails the parse, and 1200 is not below 1000.
            foreach(DataRow dr in result.Rows)
            {
                var success = dr["ResultNumeric"];
                // A database null is a DBNull object, not null, so it passes this check. Its
                // string form then fails double.TryParse and the row is skipped.
                if (success != null)
                {
                     if (double.TryParse(success.ToString(), out double v))
                    {
                        d++;

                        if (v < 1000)
                        {
                            n++;
                        }
                    }
                }
            }

            data.VL_ELIG = VL_Elig;
            data.VL_D = d;
            data.VL_N = n;
        }
        /// <summary>
        /// With a follow-up month count, the cohort is the whole calendar month that many months
        /// before the period end. With 7 months and a period ending in month 6, AddMonths lands in
        /// month 11 of the previous year. The cohort then runs from that month's first day to its
        /// last, found with DaysInMonth.
        /// </summary>
        private void GetTBIPTInformation()
        {
            if(maximumIPTFollowUpMonths.HasValue)
            {
                DateTime aMonthEnd = period.EndDate.AddMonths(-maximumIPTFollowUpMonths.Value);
                Period cohortPeriod = new Period
                {
                    PeriodType = period.PeriodType,
                    PeriodTypeId = period.PeriodTypeId,
                    StartDate = DateTime.Parse(string.Format("{0}-{1}-01", aMonthEnd.Year, aMonthEnd.Month)),
                    EndDate = DateTime.Parse(string.Format("{0}-{1}-{2}", aMonthEnd.Year, aMonthEnd.Month, DateTime.DaysInMonth(aMonthEnd.Year, aMonthEnd.Month)))
                };
                GetTBIPTInformationUsingCohort(cohortPeriod);
            }
            else
            {
                GetSimpleTBIPTInformation();
            }

            
        }
        /// <summary>
        /// One run of the simplified IPT query with DateTime dates fills three fields. START IPT
        /// PRIOR counts go to TB_PREV_D, CPLT IPT to TB_PREV_N, and START IPT to TB_PREV_NEW.
        /// </summary>
        private void GetSimpleTBIPTInformation()
        {
            Query query = queries[TB_IPT_SIMPLIFIED_QUERY_NAME];

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            foreach (QueryParameter parameter in query.Parameters)
            {
                object parameterValue = null;
                if (parameter.InternalName == START_DATE_PARAMETER_NAME)
                    parameterValue = period.StartDate;
                else if (parameter.InternalName == END_DATE_PARAMETER_NAME)
                    parameterValue = period.EndDate;
                parameters[parameter.InternalName] = parameterValue;
            }

            DataTable result = GenericTools.RunQuery(dataset, query, parameters);

            int clientsComplete = 0, clientsInitiated = 0, clientsPrior = 0;

            foreach (DataRow i in result.Rows)
            {
                string fullname = i[DISAGGREGATE].ToString();
                int count = int.Parse(i[COUNT].ToString());

                if (fullname == "CPLT IPT") clientsComplete += count;
                else if (fullname == "START IPT") clientsInitiated += count;
                else if (fullname == "START IPT PRIOR") clientsPrior += count;
            }

            data.TB_PREV_D = clientsPrior;
            data.TB_PREV_N = clientsComplete;
            data.TB_PREV_NEW = clientsInitiated;
        }
        /// <summary>
        /// Runs the cohort query for the earlier month together with the follow-up months.
        /// Completed clients come from column 0 and initiated clients from column 1 of the first
        /// row. The started-IPT query then runs over the current period for TB_PREV_NEW. Columns
        /// are read by position, so the query's column order decides which number lands in which
        /// field.
        /// </summary>
        private void GetTBIPTInformationUsingCohort(Period cohortPeriod)
        {
            Query query = queries[TB_IPT_USING_COHORT_QUERY_NAME];
            
            // maximumIPTFollowUpMonths.Value is read without a check. This method is reached only
            // from the branch of GetTBIPTInformation where it has a value.
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { START_DATE_PARAMETER_NAME, cohortPeriod.StartDate },
                { END_DATE_PARAMETER_NAME, cohortPeriod.EndDate },
                { MAXIMUM_IPT_FOLLOW_UP_MONTHS_PARAMETER_NAME, maximumIPTFollowUpMonths.Value }
            };

            DataTable resultCohort = GenericTools.RunQuery(dataset, query, parameters);

            int clientsComplete = int.Parse(resultCohort.Rows[0][0].ToString());
            int clientsInitiated = int.Parse(resultCohort.Rows[0][1].ToString());
            
            // Get clients in the current period as starts of IPT
            query = queries[TB_IPT_STARTED_IPT_QUERY_NAME];
            parameters = new Dictionary<string, object>()
            {
                { START_DATE_PARAMETER_NAME, period.StartDate },
                { END_DATE_PARAMETER_NAME, period.EndDate }
            };
            resultCohort = GenericTools.RunQuery(dataset, query, parameters);
            int clientsStarted = int.Parse(resultCohort.Rows[0][0].ToString());

            // In this cohort method the initiated count is stored in TB_PREV_D and the completed
            // count in TB_PREV_N, matching the numerator mapping in the simplified method.
            data.TB_PREV_D = (clientsInitiated);
            data.TB_PREV_N = (clientsComplete);
            data.TB_PREV_NEW = (clientsStarted);
        }
        /// <summary>
        /// Sets REFILL from a single scalar query over the period, with dates passed as DateTime
        /// values.
        /// </summary>
        private void GetLinkageCaseManagementInformation()
        {
            var query = queries[REFILL_QUERY_NAME];

            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                { START_DATE_PARAMETER_NAME, period.StartDate },
                { END_DATE_PARAMETER_NAME, period.EndDate}
            };

            var result = GenericTools.RunScalarQuery(dataset, query, parameters);

            // The scalar is unboxed straight to int, so a null, a DBNull or any other numeric type
            // makes the cast throw.
            int refill = (int)result;


            data.REFILL = refill;
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Replaces a null queries dictionary with AnalyticsFileManager.GetQueries and a null
        /// section set with the defaults, then runs a new extractor. Passing null for
        /// maximumIPTFollowUpMonths explicitly switches TB IPT to the simplified method.
        /// </summary>
        public static MonthlyExtractedData Extract(Dataset dataset, Period period, Dictionary<string, Query> queries = null, ProgressInfo progressInfo = null, BackgroundWorker backgroundWorker = null,
             MonthlyReportingAutomationSection automationSection = null, int daysBeforeLTFU = DAYS_BEFORE_LOST, bool limitViralLoadOutputToTX_CURR = LIMIT_VIRAL_LOAD_OUTPUT_TO_TX_CURR, int? maximumIPTFollowUpMonths = MAXIMUM_IPT_FOLLOW_UP_MONTHS)
        {
            // Queries are optional, so when null, use the default set of queries
            if (queries == null)
            {
                queries = AnalyticsFileManager.GetQueries();
            }
            
            // Automation Sections are optional, so when null, use the default settings
            if(automationSection == null)
            {
                automationSection = MonthlyReportingAutomationSection.GetDefaultSections();
            }

            MonthlyDataExtractor extractor = new MonthlyDataExtractor(dataset, period, daysBeforeLTFU, progressInfo,
                automationSection, queries, limitViralLoadOutputToTX_CURR, maximumIPTFollowUpMonths, backgroundWorker);

            extractor.Extract();
            
            return extractor.data;
        }

        /// <summary>
        /// Runs no queries and reads stored records matching the facility and period ids. The list
        /// is empty when none match and may hold several records.
        /// </summary>
        public static IList<MonthlyExtractedData> Extract(DACDbContext db, Facility facility, Period period)
        {
            List<MonthlyExtractedData> monthlyData =
                db.MonthlyExtractedDatas.Where(d => d.FacilityId == facility.Id && d.PeriodId == period.Id)
                .ToList();


            return monthlyData;
        }
        #endregion

        #endregion
    }
}
