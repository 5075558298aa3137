using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DataModels.Models.Reporting;
using UIComponents.Models;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// Runs the named reports for each facility and caches each result table per facility and per
    /// Period object, so a report is never run twice for the same facility and period.
    /// </summary>
    public class DashboardDataExtractor
    {
        public string RemoteServerAddress { get; set; }

        public const string TAB_TB = "TAB_TB";
        public const string TAB_ART = "TAB_ART";
        public const string TAB_IPT = "TAB_IPT";
        public const string TAB_CTX = "TAB_CTX";
        public const string TAB_INDEX = "TAB_INDEX";

        private const string QUERY_TB_SCREENING_CASCADE = "TB Screening Cascade";
        private const string QUERY_IPT_STATUS = "Number of clients with different IPT status";
        private const string QUERY_ART_MONTH_SCRIPTING = "Multi-month Scripting in a given timeframe";
        private const string QUERY_ART_SAME_DAY_INITIATION = "Number of clients who started ART in given timeframe disaggregate by male, female and children";
        private const string QUERY_ART_VIRAL_LOAD_OUTCOME = "Viral load suppression outcome in a given timeframe";
        private const string QUERY_ART_VIRAL_LOAD_OUTCOME_SIMPLIFIED = "Viral load suppression outcome in a given timeframe [Simplified version]";
        private const string QUERY_ART_ELIGIBLE_HVL = "Active eligible clients for Viral Load testing (include those who have passed more than 1 year and newly initiated on ART who are more than 6 months on ART) filtered by appointments";

        /// <summary>
        /// The value is the period type a report runs for. A report runs only when it equals the
        /// PeriodType.Name of the period being processed.
        /// </summary>
        private readonly Dictionary<string, string> QUERIES_TB = new Dictionary<string, string>{
            {QUERY_TB_SCREENING_CASCADE, "QUARTERLY"}
        };

        private readonly Dictionary<string, string> QUERIES_IPT = new Dictionary<string, string>{
            {QUERY_IPT_STATUS, "MONTHLY"}
        };

        private readonly Dictionary<string, string> QUERIES_ART = new Dictionary<string, string>{
            {QUERY_ART_MONTH_SCRIPTING, "MONTHLY"},
            {QUERY_ART_SAME_DAY_INITIATION, "MONTHLY"},
            {QUERY_ART_VIRAL_LOAD_OUTCOME, "QUARTERLY"},
            {QUERY_ART_VIRAL_LOAD_OUTCOME_SIMPLIFIED, "MONTHLY"},
            {QUERY_ART_ELIGIBLE_HVL, "MONTHLY"}
        };

        private IEnumerable<Dataset> datasets;
        private IEnumerable<Query> queries;
        private Dictionary<string, Period> timeframes;
        private Dictionary<string, Query> targetQueries;
        private Dictionary<int, ARV> arvCodes;
        private Dictionary<int, MSDSupply> msdSupplies;
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// This is static, so all instances share it. Each constructor clears it, and the month
        /// breakdown reuses its entries.
        /// </summary>
        private static List<Period> knownUniquePeriods;
        private static Dictionary<Period, string> months;
        private Dictionary<Dataset, Dictionary<Period, DataSet>> datasetResults;
        private Dataset failedDataset;

        public DashboardDataExtractor(IEnumerable<Dataset> datasets, IEnumerable<Query> queries, Dictionary<string, Period> timeframes, string remoteServerAddress, Dictionary<int, ARV> arvCodes, Dictionary<int, MSDSupply> msdSupplies, BackgroundWorker backgroundWorker)
        {
            this.datasets = datasets;
            this.queries = queries;
            this.timeframes = timeframes;
            this.arvCodes = arvCodes;
            this.msdSupplies = msdSupplies;
            this.backgroundWorker = backgroundWorker;
            RemoteServerAddress = remoteServerAddress;

            knownUniquePeriods = new List<Period>();

            // The loop goes by index instead of foreach because it writes back into timeframes.
            // Changing a value during a foreach over a Dictionary throws
            // InvalidOperationException.
            List<Period> tuples = timeframes.Values.ToList();
            for(int i=0;i<timeframes.Count; i ++)
            {
                KeyValuePair<string, Period> timeframeItem = timeframes.ElementAt(i);
                Period timeframe = timeframeItem.Value;

                //prevent running the same period twice
                Period checkerTimeframe = knownUniquePeriods.Where(p => p.StartDate == timeframe.StartDate && p.EndDate == timeframe.EndDate).SingleOrDefault();
                // A timeframe with the same start and end as an earlier one is given that earlier
                // Period object. Tabs with equal dates then share one cache key and one set of
                // results. The list holds only distinct date pairs, so SingleOrDefault finds at
                // most one match.
                if (checkerTimeframe == null)
                    knownUniquePeriods.Add(timeframe);
                else timeframes[timeframeItem.Key] = checkerTimeframe;
            }

            // Every facility needs an entry here, because UpdateDataTables indexes this dictionary
            // by facility without checking.
            datasetResults = new Dictionary<Dataset, Dictionary<Period, DataSet>>();
            foreach (Dataset ds in datasets) //initialize results structure
                datasetResults[ds] = new Dictionary<Period, DataSet>();

            OrganizeTargetQueries();
        }

        /// <summary>
        /// Maps each report name to its Query by matching Query.Name. A name with no matching query
        /// gets no entry, and running that report would then throw KeyNotFoundException.
        /// </summary>
        private void OrganizeTargetQueries()
        {
            if (targetQueries == null) targetQueries = new Dictionary<string, Query>();

            foreach (KeyValuePair<string, string> item in QUERIES_TB)
            {
                string queryName = item.Key;
                if (targetQueries.ContainsKey(queryName)) continue; //already processed

                //other wise find the query in the queries structure
                foreach (Query target in queries)
                {
                    if(queryName == target.Name) //now query found, save it for later use
                    {
                        targetQueries[queryName] = target;
                        break; //go to next
                    }
                }
            }

            foreach (KeyValuePair<string, string> item in QUERIES_IPT)
            {
                string queryName = item.Key;
                if (targetQueries.ContainsKey(queryName)) continue; //already processed

                //other wise find the query in the queries structure
                foreach (Query target in queries)
                {
                    if (queryName == target.Name) //now query found, save it for later use
                    {
                        targetQueries[queryName] = target;
                        break; //go to next
                    }
                }
            }

            foreach (KeyValuePair<string, string> item in QUERIES_ART)
            {
                string queryName = item.Key;
                if (targetQueries.ContainsKey(queryName)) continue; //already processed

                //other wise find the query in the queries structure
                foreach (Query target in queries)
                {
                    if (queryName == target.Name) //now query found, save it for later use
                    {
                        targetQueries[queryName] = target;
                        break; //go to next
                    }
                }
            }
        }

        public Dataset FailedDataset { get { return failedDataset; } }

        /*
        * Gets ART data from the selected sites and date ranges.
        * Saves the in the datasetResults data structure
        */
        private void GetARTData(ProgressInfo progressInfo)
        {
            // The ART reports run once over the whole timeframe, then again for each month in it.
            // Quarterly reports only match the whole timeframe, when its type is QUARTERLY.
            // Monthly reports match each month.
            Period timeframe = timeframes[TAB_ART];

            //determine months between the timeframes, rections of 31 days and above will be clipped at the end of the month
            DetermineTargetMonths(timeframe);

            //multi months dispensing
            //update tables for each table
            UpdateDataTables(timeframe, QUERIES_ART, progressInfo);

            //business rules for current queries
            foreach (KeyValuePair<Period, string> dateTuple in months)
            {
                //update tables for each table
                UpdateDataTables(dateTuple.Key, QUERIES_ART, progressInfo);
            }
        }

        private void GetIndexData()
        {

        }

        /*
         * Gets Tb Screening Cascade data from the selected sites and date ranges.
         * Saves the in the datasetResults data structure
         */
        private void GetTBScreeningCascadeData(ProgressInfo progressInfo)
        {
            Period timeframe = timeframes[TAB_TB];

            //update tables for each table
            UpdateDataTables(timeframe, QUERIES_TB, progressInfo);
        }

        private void GetCTXData()
        {

        }

        /*
         * Gets IPT data from the selected sites and date ranges.
         * Saves the in the datasetResults data structure
         */
        private void GetIPTData(ProgressInfo progressInfo)
        {
            Period timeframe = timeframes[TAB_IPT];

            //determine months between the timeframes, rections of 31 days and above will be clipped at the end of the month
            DetermineTargetMonths(timeframe);

            //update tables for each table
            foreach (KeyValuePair<Period, string> dateTuple in months)
            {
                //update tables for each table
                UpdateDataTables(dateTuple.Key, QUERIES_IPT, progressInfo);
            }
        }

        /*
         * Encapsulates the steps for updating the rawdata structures.
         * Saves progress as the rawdata structures are updated
         */
        private void UpdateDataTables(Period period, Dictionary<string, string> queryNames, ProgressInfo progressInfo)
        {
            // With several facilities, progress counts facilities. With one facility, it counts
            // reports, and every skipped report still adds one so the count reaches the total.
            bool isSeveralSites = datasets.Count() > 1;
            progressInfo.HasSecondaryStatus = true;
            progressInfo.HasSecondaryStatusCount = true;
            progressInfo.SecondaryTotalWork = isSeveralSites ? datasets.Count() : queryNames.Count();
            progressInfo.SecondaryProgress = 0;

            //process each dataset
            foreach (Dataset dataset in datasets)
            {
                if (isSeveralSites)
                {
                    progressInfo.SecondaryLabel = "Processing " + dataset.FacilityName + ". Please wait...";
                    if (backgroundWorker != null && backgroundWorker.IsBusy) backgroundWorker.ReportProgress(-1, progressInfo);
                }

                //process datasets at the smallest time resolution(monthly)
                Dictionary<Period, DataSet> timeResolutionResults = datasetResults[dataset];
                // Tables already in the DataSet for this facility and period are reused from
                // earlier calls. This is how different tabs with the same dates avoid running a
                // report again.
                if (!timeResolutionResults.ContainsKey(period)) timeResolutionResults[period] = new DataSet();
                DataSet resultsDataset = timeResolutionResults[period];

                //build a dataset for a given day or month
                foreach (KeyValuePair<string, string> queryNameTuple in queryNames)
                {
                    string queryName = queryNameTuple.Key;
                    if (resultsDataset.Tables.Contains(queryName))
                    {
                        if (!isSeveralSites) progressInfo.SecondaryProgress++;
                        continue;
                    }

                    // A report of another period type is skipped. A QUARTERLY report is never run
                    // against a monthly slice.
                    if (queryNameTuple.Value != period.PeriodType.Name) //skip if querry is not of the right period type
                    {
                        if (!isSeveralSites) progressInfo.SecondaryProgress++;
                        continue;
                    }

                        if (!isSeveralSites)
                    {
                        progressInfo.SecondaryLabel = "Processing " + queryName + " - " + period.Description + ". Please wait...";
                        if (backgroundWorker != null && backgroundWorker.IsBusy) backgroundWorker.ReportProgress(-1, progressInfo);
                    }

                    //prepare sql parameters for the query, usually this for dispensing date ranges
                    Query target = targetQueries[queryName];
                    // Every report gets the same two parameters, the start and end of the period
                    // being processed.
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        { "@StartDate", period.StartDate},
                        { "@EndDate", period.EndDate},
                    };

                    try
                    {
                        DataTable results = GenericTools.RunQuery(dataset, target, parameters, RemoteServerAddress, arvCodes, msdSupplies, true, QueryCompatibility.SqlServer);
                        // The table is named after the report so that the Contains check above
                        // finds it on later calls.
                        results.TableName = queryName;
                        resultsDataset.Tables.Add(results);
                    }
                    catch (DataException)
                    {
                        //mark cuurent site as failed
                        failedDataset = dataset;
                        // The facility is recorded before the exception is passed on, so
                        // FailedDataset shows which site stopped the run.
                        throw;
                    }

                    if (!isSeveralSites) progressInfo.SecondaryProgress++;
                }

                if (isSeveralSites) progressInfo.SecondaryProgress++;
                
                //close connections
                dataset.TryCloseConnections();
            }
        }

        /*
        * Breakup period into months.
        * Save the results in the months structure
        */
        private static void DetermineTargetMonths(Period timeframe)
        {
            //determine the day, month, year
            months = new Dictionary<Period, string>();
            // Splits the timeframe into whole calendar months. Each month runs from its 1st to its
            // last day, even past the timeframe's own start or end. For example, the 15th of one
            // month to the 10th two months later gives three whole months. The check comes after
            // the first month is added, so at least one month is always produced, even if the end
            // date is earlier than the start.
            DateTime date = timeframe.StartDate;
            while(true)
            {
                int year = date.Year;
                int month = date.Month;
                int daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);

                //start or end date depends on the month rotation
                Period period = new Period
                {
                    StartDate = DateTime.Parse(String.Format("{0}-{1}-01", year, month)),
                    EndDate = DateTime.Parse(String.Format("{0}-{1}-{2}", year, month, daysInMonth)),
                    PeriodType = new PeriodType { Name = "MONTHLY" }
                };

                //prevent running the same period twice
                Period checkerPeriod = knownUniquePeriods.Where(p => p.StartDate == period.StartDate && p.EndDate == period.EndDate).SingleOrDefault();
                // A month whose dates match a timeframe or an earlier month reuses that Period
                // object. Its cached results are found again, not run twice.
                if (checkerPeriod == null)
                    knownUniquePeriods.Add(period);
                else period = checkerPeriod;

                //add the month to our period structure
                //Note: dictionary is used to to prevent re-running queries for the same start, end dates
                string description = String.Format("{0:MMM-yy}", period.StartDate);
                // Keys are Period objects made unique above, so each month appears once. The
                // stored value is the month's label in MMM-yy form.
                months[period] = description;

                //increment date by 1 day
                date = period.EndDate.AddDays(1);

                //check if date is out of bounds
                if (date > timeframe.EndDate) break;
            }
        }

        /// <summary>
        /// Results are keyed by facility, then by Period object. The Period objects are those in
        /// timeframes or made by the month breakdown.
        /// </summary>
        public Dictionary<Dataset, Dictionary<Period, DataSet>> DatasetResults { get { return datasetResults; } }
    }
}
