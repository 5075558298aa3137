/*
 * Builds one clinical quality report (a QuickCQIData record) for a single period by running named
 * queries against a facility dataset and copying the resulting counts onto the report. Run creates
 * the dataset, the report object and a per-period logger, then calls UpDateCQIData. UpDateCQIData
 * invokes one private update method per indicator, and each reads Report.Period, runs its query
 * with @EndDate (and usually @DaysBeforeLTFU) and writes numerator and denominator properties.
 * Single-row queries are read as ready-made integers, while multi-row queries are tallied by
 * counting cells equal to "YES". TX_CURR and visit counts are cached per period, so the
 * twelve-month history loops reuse results already fetched for the current period.
 */
using CoreComponents.Logging;
using DataModels;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses.Reports
{
    /// <summary>
    /// Relies on members inherited from PeriodReport (queries, dataset, db, Report,
    /// ConnectionString, MonthFactor, RoutineTaskQueryId). Each instance keeps its own caches and
    /// logger, and the update methods only work after Run has assigned Report and dataset.
    /// </summary>
    public class CQIPeriodReport : PeriodReport<QuickCQIData>
    {
        private const int DEFAULT_DAYS_BEFORE_LTFU = 28;

        /// <summary>
        /// Parameter names handed to GenericTools.RunQuery and RunScalarQuery. They have to match
        /// the placeholders used inside the stored query texts.
        /// </summary>
        private const string PARAM_END_DATE = "@EndDate";
        private const string PARAM_DAYS_BEFORE_LTFU = "@DaysBeforeLTFU";

        /// <summary>
        /// Each of these strings is a key into the inherited queries lookup. Every method except
        /// UpdateLLVData indexes queries directly, so a key missing from that lookup throws and
        /// aborts the whole report through Run's catch block.
        /// </summary>
        private const string TX_CURR = "CQI: TX_CURR - Number of clients currently receiving ART";
        private const string TX_CURR_PEDS = "CQI: TX_CURR - Number of pediatric clients currently receiving ART";
        private const string DTG_UPDATE = "DTG uptake: Number of clients";
        private const string EARLY_RETENTION = "Early Retention: Number of clients";
        private const string TPT_ACHIEVEMENT = "TPT achievement: Number of clients";
        private const string PEDIATRIC_ART = "Pediatric ART: Number of clients";
        private const string SDI = "Same Day Initiation: Number of clients";
        private const string TX_NEW = "TX NEW: Number of clients";
        private const string VISIT_QUALITY = "CQI: Visit Data Quality - Count";
        private const string VIRAL_LOAD_COVERAGE = "Viral load coverage: Number of clients";
        private const string VIRAL_LOAD_SUPPRESSION = "Viral load suppression: Number of clients";
        private const string _3MMD = "3+month dispensing";
        private const string _6MMD = "6-month dispensing";
        private const string LLV = "CQI_LLV_Count";
        private const string TRANSFER_RATE = "Transfer Rate";
        private const string DEATH_RATE = "Death Rate";
        private const string _12_MONTH_RETENTION = "12-month Retention";
        private const string EID = "Early Infant Diagnosis";
        private const string EAC_50 = "EAC initiation rate_50";
        private const string EAC_1000 = "EAC initiation rate_1000";
        private const string CRUDE_RESUPRESSION_RATE_1000 = "Crude Resupression Rate_1000";
        private const string CRUDE_RESUPRESSION_RATE_50 = "Crude Resupression Rate_50";

        private const int DEFAULT_MAX_ALLOWED_THREADS = 1;

        /// <summary>
        /// Cache of TX_CURR results keyed first by period and then by the days-before-LTFU value. A
        /// hit needs a Period that compares equal under Period's own equality. The cache is never
        /// cleared, so it lives for as long as this instance does.
        /// </summary>
        private Dictionary<Period, Dictionary<int, int>> txCurrDatas;
        /// <summary>
        /// Same two-level cache as txCurrDatas, but for the pediatric TX_CURR query.
        /// </summary>
        private Dictionary<Period, Dictionary<int, int>> txCurrPedsDatas;
        /// <summary>
        /// Cache of visit-quality counts per period. UpdateVisitDataQuality asks for the current
        /// period after its twelve-month loop, and that request can be answered from here.
        /// </summary>
        private Dictionary<Period, int> visitDatas;

        /// <summary>
        /// Run replaces this logger with one named after the period being generated, so the
        /// constructor's instance only serves calls made before Run.
        /// </summary>
        protected Logger logger;

        public CQIPeriodReport()
        {
            logger = new Logger("CQIPeriodReport");
        }

        /// <summary>
        /// Fills the EAC initiation numerator and both denominators. All three methods only write
        /// Report fields, so their relative order does not matter.
        /// </summary>
        private void UpdateEACData()
        {
            UpdateEAC_NumeratorData();
            UpdateEAC_1000_DenominatorData();
            UpdateEAC_50_DenominatorData();
        }

        /// <summary>
        /// Counts rows of the EAC_50 query's result whose "03_InitiatedEACWithin7Days" column is
        /// "YES". The numerator therefore comes from the same query that
        /// UpdateEAC_50_DenominatorData runs separately.
        /// </summary>
        private void UpdateEAC_NumeratorData()
        {
            Period period = Report.Period;
            var q = queries[EAC_50];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
            };

            logger.Info($"{dataset.FacilityName}: Generating EAC Numerator data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int numPeds = 0;

            // A row counts only when the cell is neither DBNull nor null and its text is exactly
            // "YES". The comparison is case-sensitive, so "Yes" or "yes" are not counted.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                var EACEligibility = dataRow["03_InitiatedEACWithin7Days"];
                if (EACEligibility != DBNull.Value && EACEligibility != null && EACEligibility.ToString() == "YES")
                {
                    numPeds++;
                }
            }

            // An empty result table leaves the numerator at 0 instead of failing.
            Report.EAC_Initiation_Rate_Num = numPeds;
        }

        /// <summary>
        /// Runs the EAC_50 query again and counts its "02_EligibleForEAC" rows through
        /// GetElligibleForEac. That count becomes the denominator for the 50 threshold.
        /// </summary>
        private void UpdateEAC_50_DenominatorData()
        {
            Period period = Report.Period;
            var q = queries[EAC_50];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
            };

            logger.Info($"{dataset.FacilityName}: Generating EAC_50 denominator data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int count = GetElligibleForEac(dataTable);

            Report.EAC_Initiation_Rate_Denom_50 = count;
        }

        /// <summary>
        /// Derives both numerator and denominator from one run of the CRUDE_RESUPRESSION_RATE_1000
        /// query. The denominator counts rows eligible for EAC, and the numerator counts rows with
        /// "06_SuppressedAfterCpltEAC" equal to "YES".
        /// </summary>
        private void UpdateCrude_Resupression_Rate_1000Data()
        {
            Period period = Report.Period;
            var q = queries[CRUDE_RESUPRESSION_RATE_1000];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
            };

            logger.Info($"{dataset.FacilityName}: Generating Crude Resupression Rate 1000 data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int countForNummerator = 0;
            // The denominator is counted first over the same table, which is then walked a second
            // time for the numerator. Example: three rows with eligibility YES, YES, NO and
            // suppression YES, NO, NO give a denominator of 2 and a numerator of 1.
            int countForDenominator = GetElligibleForEac(dataTable);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var EacCompleteLogResupression = dataRow["06_SuppressedAfterCpltEAC"];
                if (EacCompleteLogResupression != DBNull.Value && EacCompleteLogResupression != null && EacCompleteLogResupression.ToString() == "YES")
                {
                    countForNummerator++;
                }
            }

            Report.Crude_Resupression_Rate_Den_1000 = countForDenominator;
            Report.Crude_Resupression_Rate_Num_1000 = countForNummerator;
        }

        /// <summary>
        /// Same procedure as the 1000 variant, but run on the CRUDE_RESUPRESSION_RATE_50 query and
        /// written to the _50 report fields.
        /// </summary>
        private void UpdateCrude_Resupression_Rate_50Data()
        {
            Period period = Report.Period;
            var q = queries[CRUDE_RESUPRESSION_RATE_50];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
            };

            logger.Info($"{dataset.FacilityName}: Generating Crude Resupression Rate 50 data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int countForNummerator = 0;
            int countForDenominator = GetElligibleForEac(dataTable);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var EacCompleteLogResupression = dataRow["06_SuppressedAfterCpltEAC"];
                if (EacCompleteLogResupression != DBNull.Value && EacCompleteLogResupression != null && EacCompleteLogResupression.ToString() == "YES")
                {
                    countForNummerator++;
                }

            }

            Report.Crude_Resupression_Rate_Den_50 = countForDenominator;
            Report.Crude_Resupression_Rate_Num_50 = countForNummerator;
        }
       
        /// <summary>
        /// Runs the 1000 and the 50 variants one after the other. They share no state besides
        /// Report, so either one can run first.
        /// </summary>
        private void UpdateCrude_Resupression_RateData()
        {
            UpdateCrude_Resupression_Rate_1000Data();
            UpdateCrude_Resupression_Rate_50Data();
        }

        /// <summary>
        /// Runs the EAC_1000 query and stores its count of EAC-eligible rows as the 1000
        /// denominator.
        /// </summary>
        private void UpdateEAC_1000_DenominatorData()
        {
            Period period = Report.Period;
            var q = queries[EAC_1000];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
            };

            logger.Info($"{dataset.FacilityName}: Generating EAC_100 denominator data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int count = GetElligibleForEac(dataTable);

            Report.EAC_Initiation_Rate_Denom_1000 = count;
        }

        /// <summary>
        /// Shared counter for the "02_EligibleForEAC" column, used by every EAC and
        /// crude-resuppression denominator. If the column is missing from a query's result,
        /// DataRow's indexer throws.
        /// </summary>
        private int GetElligibleForEac(DataTable dataTable)
        {
            int count = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var EACEligibility = dataRow["02_EligibleForEAC"];
                if (EACEligibility != DBNull.Value && EACEligibility != null && EACEligibility.ToString() == "YES")
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Reads a query that returns one summary row with four integer columns. Adult and
        /// pediatric numerators and denominators come straight from the query, with no counting
        /// done here.
        /// </summary>
        private void UpdateDTGUpdateData()
        {
            Period period = Report.Period;
            var q = queries[DTG_UPDATE];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating DTG Uptake for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            // Rows[0] needs at least one row. An empty result throws, which aborts the remaining
            // indicators and makes Run return false.
            var row = dataTable.Rows[0];
            // int.Parse receives the cell's text. A DBNull cell becomes an empty string and fails
            // to parse, so the query must return a number in every column.
            Report.DTGUptake_Num = int.Parse(row["DTGNum"].ToString());
            Report.DTGUptake_Denom = int.Parse(row["DTGDenom"].ToString());
            Report.DTGUptake_Num_Peds = int.Parse(row["DTGNumPeds"].ToString());
            Report.DTGUptake_Denom_Peds = int.Parse(row["DTGDenomPeds"].ToString());
        }

        /// <summary>
        /// Same single-row pattern as UpdateDTGUpdateData, reading the four EarlyRetention columns
        /// into the matching report fields.
        /// </summary>
        private void UpdateEarlyRetentionData()
        {
            Period period = Report.Period;
            var q = queries[EARLY_RETENTION];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Early Retention data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            Report.EarlyRetention_Num = int.Parse(row["EarlyRetentionNum"].ToString());
            Report.EarlyRetention_Denom = int.Parse(row["EarlyRetentionDenom"].ToString());
            Report.EarlyRetention_Num_Peds = int.Parse(row["EarlyRetentionNumPeds"].ToString());
            Report.EarlyRetention_Denom_Peds = int.Parse(row["EarlyRetentionDenomPeds"].ToString());
        }

        /// <summary>
        /// Single-row pattern for the TPT_ACHIEVEMENT query. The values are written to the IPT_*
        /// report fields.
        /// </summary>
        private void UpdateIPTData()
        {
            Period period = Report.Period;
            var q = queries[TPT_ACHIEVEMENT];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating TPT Achievement data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            Report.IPT_Num = int.Parse(row["IPTNum"].ToString());
            Report.IPT_Denom = int.Parse(row["IPTDenom"].ToString());
            Report.IPT_Num_Peds = int.Parse(row["IPTNumPeds"].ToString());
            Report.IPT_Denom_Peds = int.Parse(row["IPTDenomPeds"].ToString());
        }

        /// <summary>
        /// Single-row pattern with only an overall numerator and denominator, so the pediatric
        /// split has no separate columns here.
        /// </summary>
        private void UpdatePediatricARTData()
        {
            Period period = Report.Period;
            var q = queries[PEDIATRIC_ART];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Pediatric ART data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            Report.PediatricART_Num = int.Parse(row["PedsARTNum"].ToString());
            Report.PediatricART_Denom = int.Parse(row["PedsARTDenom"].ToString());
        }

        /// <summary>
        /// Single-row pattern for the SDI query, reading adult and pediatric numerators and
        /// denominators.
        /// </summary>
        private void UpdateSDIData()
        {
            Period period = Report.Period;
            var q = queries[SDI];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating SDI data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            Report.SDI_Num = int.Parse(row["SDINum"].ToString());
            Report.SDI_Denom = int.Parse(row["SDIDenom"].ToString());
            Report.SDI_Num_Peds = int.Parse(row["SDINumPeds"].ToString());
            Report.SDI_Denom_Peds = int.Parse(row["SDIDenomPeds"].ToString());
        }

        /// <summary>
        /// The query returns one row per sex, holding a total count and the pediatric part of that
        /// count. Adults are found by subtracting the pediatric count from the total.
        /// </summary>
        private void UpdateTX_NEWData()
        {
            Period period = Report.Period;
            var q = queries[TX_NEW];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating TX_NEW data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int female = 0;
            int male = 0;
            int numPeds = 0;
            int total = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                // Only rows whose Sex is "Female" or "Male", ignoring case, are used. Rows with
                // any other value contribute nothing, not even to the total.
                string sex = dataRow["Sex"].ToString();
                if (sex.Equals("Female", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example: a Female row with Count 10 and CountPeds 3 adds 7 to female, 3 to
                    // numPeds and 10 to total. Count and CountPeds must both be parseable
                    // integers.
                    int totalPerGender = int.Parse(dataRow["Count"].ToString());
                    int totalPeds = int.Parse(dataRow["CountPeds"].ToString());
                    female += (totalPerGender - totalPeds);
                    numPeds += totalPeds;
                    total += totalPerGender;
                }
                else if (sex.Equals("Male", StringComparison.InvariantCultureIgnoreCase))
                {
                    int totalPerGender = int.Parse(dataRow["Count"].ToString());
                    int totalPeds = int.Parse(dataRow["CountPeds"].ToString());
                    male += (totalPerGender - totalPeds);
                    numPeds += totalPeds;
                    total += totalPerGender;
                }
            }

            // With rows Female 10/3 and Male 8/2, this gives TX_NEW = 18, female adults = 7, male
            // adults = 6 and peds = 5. That equals total minus both adult counts.
            Report.TX_NEW = total;
            Report.TX_NEW_FemaleAdults = female;
            Report.TX_NEW_MaleAdults = male;
            Report.TX_NEW_Peds = numPeds;
        }

        /// <summary>
        /// Returns the scalar visit-quality count for one period, running the query only once per
        /// period per instance. The cache is created lazily on first use.
        /// </summary>
        private int GetVisitCount(Period period)
        {
            if (visitDatas == null)
            {
                visitDatas = new Dictionary<Period, int>();
            }
            // A repeated request for the same period returns the stored value without querying
            // again.
            if (visitDatas.ContainsKey(period))
            {
                return visitDatas[period];
            }

            var q = queries[VISIT_QUALITY];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Visit data for {period.ShortDescription}");

            // The scalar result is parsed from its text form. A null result would throw here,
            // before anything is cached.
            int result = int.Parse(GenericTools.RunScalarQuery(dataset, q, parameters).ToString());
            visitDatas[period] = result;

            return result;
        }

        /// <summary>
        /// Sets the numerator to the current period's visit count and the denominator to the mean
        /// visit count of the twelve preceding months.
        /// </summary>
        private void UpdateVisitDataQuality()
        {
            Period period = Report.Period;
            // Holds one visit count per month for the twelve months before the current period.
            // Average returns a double, so the denominator can be fractional.
            int[] datas = new int[12];

            // Stepping back ten days from a start date on the first of a month lands inside the
            // previous month. That month's first and last day then form the next window, so each
            // pass moves back exactly one calendar month.
            var nextPeriodDate = period.StartDate.AddDays(-10);

            for (int i = 0; i < datas.Length; i++)
            {
                int datesInMonth = DateTime.DaysInMonth(nextPeriodDate.Year, nextPeriodDate.Month);

                // The window spans day 1 through DaysInMonth of the month that nextPeriodDate
                // falls in. Example: a date in a 30-day month yields days 1 to 30 of that month.
                var nextPeriod = new Period
                {
                    StartDate = DateTime.Parse($"{nextPeriodDate:yyyy-MM}-01"),
                    EndDate = DateTime.Parse($"{nextPeriodDate:yyyy-MM}-{datesInMonth}"),
                    PeriodType = period.PeriodType,
                };

                // ReportGenerator.GetPeriod may return a different Period instance. Both the cache
                // lookup and the next step back use whatever it returns.
                nextPeriod = ReportGenerator.GetPeriod(nextPeriod);

                datas[i] = GetVisitCount(nextPeriod);

                // Stepping back from the returned window's StartDate keeps the walk moving one
                // month per iteration.
                nextPeriodDate = nextPeriod.StartDate.AddDays(-10);
            }

            // Requested after the loop. If the current period equals one of the twelve historical
            // windows, the value comes from the cache.
            Report.VisitDataQuality_Num = GetVisitCount(period);
            // Example: twelve monthly counts that sum to 600 give a denominator of 50.0.
            Report.VisitDataQuality_Denom = datas.Average();
        }

        /// <summary>
        /// Single-row pattern that reads adult and pediatric viral load coverage columns.
        /// </summary>
        private void UpdateVLCoverageData()
        {
            Period period = Report.Period;
            var q = queries[VIRAL_LOAD_COVERAGE];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Viral Load Coverage data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            Report.VLCoverage_Num = int.Parse(row["VLCovNum"].ToString());
            Report.VLCoverage_Denom = int.Parse(row["VLCovDenom"].ToString());
            Report.VLCoverage_Num_Peds = int.Parse(row["VLCovNumPeds"].ToString());
            Report.VLCoverage_Denom_Peds = int.Parse(row["VLCovDenomPeds"].ToString());
        }

        /// <summary>
        /// Single-row pattern that reads adult and pediatric viral load suppression columns.
        /// </summary>
        private void UpdateVLSuppressionData()
        {
            Period period = Report.Period;
            var q = queries[VIRAL_LOAD_SUPPRESSION];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Viral Load Suppression data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            Report.VLSuppression_Num = int.Parse(row["VLSupNum"].ToString());
            Report.VLSuppression_Denom = int.Parse(row["VLSupDenom"].ToString());
            Report.VLSuppression_Num_Peds = int.Parse(row["VLSupNumPeds"].ToString());
            Report.VLSuppression_Denom_Peds = int.Parse(row["VLSupDenomPeds"].ToString());
        }

        /// <summary>
        /// This is the only indicator whose query is optional. When the LLV key is absent, the
        /// method returns and VLLessThan50 and VLUndetected keep whatever values the new report
        /// object started with.
        /// </summary>
        private void UpdateLLVData()
        {
            Period period = Report.Period;

            if (!queries.ContainsKey(LLV))
            {
                return;
            }

            var q = queries[LLV];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Low level Viremia data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            var row = dataTable.Rows[0];
            // Unlike the other single-row readers, a DBNull or empty cell here is stored as 0
            // instead of making int.Parse throw. The result must still contain at least one row.
            if (row["VLLessThan50"] != DBNull.Value && !string.IsNullOrEmpty(row["VLLessThan50"].ToString()))
            {
                Report.VLLessThan50 = int.Parse(row["VLLessThan50"].ToString());
            }
            else
            {
                Report.VLLessThan50 = 0;
            }

            if (row["VLUndetected"] != DBNull.Value && !string.IsNullOrEmpty(row["VLUndetected"].ToString()))
            {
                Report.VLUndetected = int.Parse(row["VLUndetected"].ToString());
            }
            else
            {
                Report.VLUndetected = 0;
            }
        }

        /// <summary>
        /// Runs every indicator update in a fixed order against the same Report. The first
        /// exception stops all later steps, so the report is left partly filled and Run returns
        /// false.
        /// </summary>
        protected void UpDateCQIData()
        {
            // Runs first and fills the TX_CURR cache for the current period.
            // GetTX_CURR_DataQuality_RelatedData then reuses that cache for its current-period
            // value.
            UpdateTX_CURR_RelatedData();
            UpdateDTGUpdateData();
            UpdateEarlyRetentionData();
            UpdateIPTData();
            UpdatePediatricARTData();
            UpdateSDIData();
            UpdateTX_NEWData();
            UpdateVisitDataQuality();
            UpdateVLCoverageData();
            UpdateVLSuppressionData();
            Update3MMDData();
            Update6MMDData();
            UpdateTransferRateData();
            UpdateDeathRateData();
            Update12MonthRetentionData();
            UpdateEIDData();
            UpdateLLVData();
            // The EAC and resuppression steps only pass @EndDate, not @DaysBeforeLTFU.
            UpdateCrude_Resupression_RateData();
            UpdateEACData();
        }

        /// <summary>
        /// Tallies four independent YES flags per row. A row can add to any combination of adult
        /// and pediatric numerators and denominators.
        /// </summary>
        private void Update3MMDData()
        {
            Period period = Report.Period;
            var q = queries[_3MMD];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating 3MMD data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int num = 0;
            int denom = 0;
            int numPeds = 0;
            int denomPeds = 0;

            // Each of the four columns is checked separately on every row. Only DBNull is
            // excluded, and the text must be exactly "YES".
            foreach (DataRow dataRow in dataTable.Rows)
            {
                var _3mmdNum = dataRow["3MMDNum"];
                if (_3mmdNum != DBNull.Value && _3mmdNum.ToString() == "YES")
                {
                    num++;
                }
                _3mmdNum = dataRow["3MMDDenom"];
                if (_3mmdNum != DBNull.Value && _3mmdNum.ToString() == "YES")
                {
                    denom++;
                }

                _3mmdNum = dataRow["3MMDNumPeds"];
                if (_3mmdNum != DBNull.Value && _3mmdNum.ToString() == "YES")
                {
                    numPeds++;
                }
                _3mmdNum = dataRow["3MMDDenomPeds"];
                if (_3mmdNum != DBNull.Value && _3mmdNum.ToString() == "YES")
                {
                    denomPeds++;
                }
            }

            // Example: rows flagged (Num YES, Denom YES) and (Num NO, Denom YES) give a numerator
            // of 1 and a denominator of 2.
            Report._3MMD_Num = num;
            Report._3MMD_Denom = denom;
            Report._3MMD_Num_Peds = numPeds;
            Report._3MMD_Denom_Peds = denomPeds;
        }

        /// <summary>
        /// Same four-flag tally as Update3MMDData, applied to the 6MMD columns.
        /// </summary>
        private void Update6MMDData()
        {
            Period period = Report.Period;
            var q = queries[_6MMD];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating 6MMD data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int num = 0;
            int denom = 0;
            int numPeds = 0;
            int denomPeds = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var _6mmdNum = dataRow["6MMDNum"];
                if (_6mmdNum != DBNull.Value && _6mmdNum.ToString() == "YES")
                {
                    num++;
                }
                _6mmdNum = dataRow["6MMDDenom"];
                if (_6mmdNum != DBNull.Value && _6mmdNum.ToString() == "YES")
                {
                    denom++;
                }

                _6mmdNum = dataRow["6MMDNumPeds"];
                if (_6mmdNum != DBNull.Value && _6mmdNum.ToString() == "YES")
                {
                    numPeds++;
                }
                _6mmdNum = dataRow["6MMDDenomPeds"];
                if (_6mmdNum != DBNull.Value && _6mmdNum.ToString() == "YES")
                {
                    denomPeds++;
                }
            }

            Report._6MMD_Num = num;
            Report._6MMD_Denom = denom;
            Report._6MMD_Num_Peds = numPeds;
            Report._6MMD_Denom_Peds = denomPeds;
        }

        /// <summary>
        /// Four-flag tally over the TransferRate columns, written to the adult and pediatric
        /// transfer rate fields.
        /// </summary>
        private void UpdateTransferRateData()
        {
            Period period = Report.Period;
            var q = queries[TRANSFER_RATE];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Transfer Rate data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int num = 0;
            int denom = 0;
            int numPeds = 0;
            int denomPeds = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var crudeTransferRateNum = dataRow["TransferRateNum"];
                if (crudeTransferRateNum != DBNull.Value && crudeTransferRateNum.ToString() == "YES")
                {
                    num++;
                }
                crudeTransferRateNum = dataRow["TransferRateDenom"];
                if (crudeTransferRateNum != DBNull.Value && crudeTransferRateNum.ToString() == "YES")
                {
                    denom++;
                }

                crudeTransferRateNum = dataRow["TransferRateNumPeds"];
                if (crudeTransferRateNum != DBNull.Value && crudeTransferRateNum.ToString() == "YES")
                {
                    numPeds++;
                }
                crudeTransferRateNum = dataRow["TransferRateDenomPeds"];
                if (crudeTransferRateNum != DBNull.Value && crudeTransferRateNum.ToString() == "YES")
                {
                    denomPeds++;
                }
            }

            Report.TransferRate_Num = num;
            Report.TransferRate_Denom = denom;
            Report.TransferRate_Num_Peds = numPeds;
            Report.TransferRate_Denom_Peds = denomPeds;
        }

        /// <summary>
        /// Four-flag tally over the DeathRate columns, written to the adult and pediatric death
        /// rate fields.
        /// </summary>
        private void UpdateDeathRateData()
        {
            Period period = Report.Period;
            var q = queries[DEATH_RATE];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating Death Rate data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int num = 0;
            int denom = 0;
            int numPeds = 0;
            int denomPeds = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var crudeDeathRateNum = dataRow["DeathRateNum"];
                if (crudeDeathRateNum != DBNull.Value && crudeDeathRateNum.ToString() == "YES")
                {
                    num++;
                }
                crudeDeathRateNum = dataRow["DeathRateDenom"];
                if (crudeDeathRateNum != DBNull.Value && crudeDeathRateNum.ToString() == "YES")
                {
                    denom++;
                }

                crudeDeathRateNum = dataRow["DeathRateNumPeds"];
                if (crudeDeathRateNum != DBNull.Value && crudeDeathRateNum.ToString() == "YES")
                {
                    numPeds++;
                }
                crudeDeathRateNum = dataRow["DeathRateDenomPeds"];
                if (crudeDeathRateNum != DBNull.Value && crudeDeathRateNum.ToString() == "YES")
                {
                    denomPeds++;
                }
            }

            Report.DeathRate_Num = num;
            Report.DeathRate_Denom = denom;
            Report.DeathRate_Num_Peds = numPeds;
            Report.DeathRate_Denom_Peds = denomPeds;
        }

        /// <summary>
        /// Four-flag tally over the 12moRet columns for the twelve-month retention fields.
        /// </summary>
        private void Update12MonthRetentionData()
        {
            Period period = Report.Period;
            var q = queries[_12_MONTH_RETENTION];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating 12-month retention data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int num = 0;
            int denom = 0;
            int numPeds = 0;
            int denomPeds = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var _12mRet = dataRow["12moRetNum"];
                if (_12mRet != DBNull.Value && _12mRet.ToString() == "YES")
                {
                    num++;
                }
                _12mRet = dataRow["12moRetDenom"];
                if (_12mRet != DBNull.Value && _12mRet.ToString() == "YES")
                {
                    denom++;
                }

                _12mRet = dataRow["12moRetNumPeds"];
                if (_12mRet != DBNull.Value && _12mRet.ToString() == "YES")
                {
                    numPeds++;
                }
                _12mRet = dataRow["12moRetDenomPeds"];
                if (_12mRet != DBNull.Value && _12mRet.ToString() == "YES")
                {
                    denomPeds++;
                }
            }

            Report._12moRet_Num = num;
            Report._12moRet_Denom = denom;
            Report._12moRet_Num_Peds = numPeds;
            Report._12moRet_Denom_Peds = denomPeds;
        }

        /// <summary>
        /// Four-flag tally where the first pair of counters reads the EID2Month columns and the
        /// second pair reads the EID12Month columns.
        /// </summary>
        private void UpdateEIDData()
        {
            Period period = Report.Period;
            var q = queries[EID];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, DEFAULT_DAYS_BEFORE_LTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating EID data for {period.ShortDescription}");

            DataTable dataTable = GenericTools.RunQuery(dataset, q, parameters);

            int num = 0;
            int denom = 0;
            int numPeds = 0;
            int denomPeds = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var eid2 = dataRow["EID2MonthNum"];
                if (eid2 != DBNull.Value && eid2.ToString() == "YES")
                {
                    num++;
                }
                eid2 = dataRow["EID2MonthDenom"];
                if (eid2 != DBNull.Value && eid2.ToString() == "YES")
                {
                    denom++;
                }

                // Despite their names, numPeds and denomPeds collect the EID12Month flags. They
                // are written to the EID12Months fields below.
                eid2 = dataRow["EID12MonthNum"];
                if (eid2 != DBNull.Value && eid2.ToString() == "YES")
                {
                    numPeds++;
                }
                eid2 = dataRow["EID12MonthDenom"];
                if (eid2 != DBNull.Value && eid2.ToString() == "YES")
                {
                    denomPeds++;
                }
            }

            Report.EID2Months_Num = num;
            Report.EID2Months_Denom = denom;
            Report.EID12Months_Num = numPeds;
            Report.EID12Months_Denom = denomPeds;
        }

        /// <summary>
        /// Fetches TX_CURR at 0, 30 and 90 days before LTFU, for all clients and for pediatric
        /// clients, and reuses those six numbers for several ratios. Each value is queried at most
        /// once per period because of the caches.
        /// </summary>
        private void UpdateTX_CURR_RelatedData()
        {
            Period period = Report.Period;

            var tx_curr_30 = GetTX_CURR_30(period);
            // The 0-day TX_CURR value serves as the appointment adherence numerator, and the
            // 30-day value serves as its denominator.
            var appointmentAdherence = GetTX_CURR_0(period);
            var tx_curr_90 = GetTX_CURR_90(period);

            var tx_curr_peds_0 = GetTX_CURR_Peds_0(period);
            var tx_curr_peds_30 = GetTX_CURR_Peds_30(period);
            var tx_curr_peds_90 = GetTX_CURR_Peds_90(period);

            Report.TX_CURR_30 = tx_curr_30;
            Report.TX_CURR_90 = tx_curr_90;
            Report.TX_CURR_30_Peds = tx_curr_peds_30;
            Report.TX_CURR_90_Peds = tx_curr_peds_90;

            // Example: TX_CURR_0 = 80 and TX_CURR_30 = 100 give appointment adherence of 80 out of
            // 100.
            Report.AppointmentAdherence_Num = appointmentAdherence;
            Report.AppointmentAdherence_Denom = tx_curr_30;

            Report.AppointmentAdherence_Num_Peds = tx_curr_peds_0;
            Report.AppointmentAdherence_Denom_Peds = tx_curr_peds_30;

            // Recent retention reuses the 30-day count as its numerator and the 90-day count as
            // its denominator, so it needs no extra query.
            Report.RecentRetention_Num = tx_curr_30;
            Report.RecentRetention_Denom = tx_curr_90;

            Report.RecentRetention_Num_Peds = tx_curr_peds_30;
            Report.RecentRetention_Denom_Peds = tx_curr_peds_90;

            // Must run after tx_curr_30 has been fetched above, so that the data quality numerator
            // for the current period comes from the cache.
            logger.Info($"{dataset.FacilityName}: Generating TX_CURR_DataQuality for {period.ShortDescription}");
            GetTX_CURR_DataQuality_RelatedData();
        }

        /// <summary>
        /// Compares the current TX_CURR_30 with the highest monthly TX_CURR_30 over the previous
        /// twelve months. It walks back month by month in the same way as UpdateVisitDataQuality.
        /// </summary>
        private void GetTX_CURR_DataQuality_RelatedData()
        {
            Period period = Report.Period;
            int[] datas = new int[12];

            // Each pass moves back one calendar month, because stepping ten days before the first
            // of a month always lands in the previous month.
            var nextPeriodDate = period.StartDate.AddDays(-10);

            for (int i = 0; i < datas.Length; i++)
            {
                int datesInMonth = DateTime.DaysInMonth(nextPeriodDate.Year, nextPeriodDate.Month);

                var nextPeriod = new Period
                {
                    StartDate = DateTime.Parse($"{nextPeriodDate:yyyy-MM}-01"),
                    EndDate = DateTime.Parse($"{nextPeriodDate:yyyy-MM}-{datesInMonth}"),
                    PeriodType = period.PeriodType,
                };

                nextPeriod = ReportGenerator.GetPeriod(nextPeriod);

                datas[i] = GetTX_CURR_30(nextPeriod);

                nextPeriodDate = nextPeriod.StartDate.AddDays(-10);
            }

            Report.TX_CURR_DataQuality_Num = GetTX_CURR_30(period);
            // Uses Max rather than the Average used for visit quality. Example: monthly values 90,
            // 95 and 100 among the twelve make the denominator 100.
            Report.TX_CURR_DataQuality_Denom = datas.Max();
        }

        /// <summary>
        /// Returns the TX_CURR scalar for one period and one days-before-LTFU value, creating the
        /// outer and inner cache levels as needed. The inner dictionary is created and stored
        /// before the query runs, so a failed query leaves an empty entry for that period.
        /// </summary>
        private int GetTX_CURR(Period period, int daysBeforeLTFU)
        {
            if (txCurrDatas == null)
            {
                txCurrDatas = new Dictionary<Period, Dictionary<int, int>>();
            }
            Dictionary<int, int> dict;
            if (txCurrDatas.ContainsKey(period))
            {
                dict = txCurrDatas[period];
            }
            else
            {
                dict = new Dictionary<int, int>();
                txCurrDatas[period] = dict;
            }
            // A cached value for this exact combination of period and days skips the database
            // call.
            if (dict.ContainsKey(daysBeforeLTFU))
            {
                return dict[daysBeforeLTFU];
            }

            var q = queries[TX_CURR];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, daysBeforeLTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating TX_CURR_{daysBeforeLTFU} for {period.ShortDescription}");

            // The parsed result is cached only after the query succeeds, so a failure is retried
            // on the next request.
            int result = int.Parse(GenericTools.RunScalarQuery(dataset, q, parameters).ToString());
            dict[daysBeforeLTFU] = result;
            return result;
        }

        /// <summary>
        /// Pediatric counterpart of GetTX_CURR, with the same two-level caching, run against the
        /// TX_CURR_PEDS query.
        /// </summary>
        private int GetTX_CURR_Peds(Period period, int daysBeforeLTFU)
        {
            if (txCurrPedsDatas == null)
            {
                txCurrPedsDatas = new Dictionary<Period, Dictionary<int, int>>();
            }
            Dictionary<int, int> dict;
            if (txCurrPedsDatas.ContainsKey(period))
            {
                dict = txCurrPedsDatas[period];
            }
            else
            {
                dict = new Dictionary<int, int>();
                txCurrPedsDatas[period] = dict;
            }
            if (dict.ContainsKey(daysBeforeLTFU))
            {
                return dict[daysBeforeLTFU];
            }

            var q = queries[TX_CURR_PEDS];

            var parameters = new Dictionary<string, object>
            {
                { PARAM_END_DATE, period.EndDate },
                { PARAM_DAYS_BEFORE_LTFU, daysBeforeLTFU },
            };

            logger.Info($"{dataset.FacilityName}: Generating TX_CURR_Peds_{daysBeforeLTFU} for {period.ShortDescription}");

            int result = int.Parse(GenericTools.RunScalarQuery(dataset, q, parameters).ToString());
            dict[daysBeforeLTFU] = result;
            return result;
        }

        /// <summary>
        /// Fixed-argument wrappers that pin daysBeforeLTFU to 0, 30 or 90. They share the cache
        /// entries for each period.
        /// </summary>
        private int GetTX_CURR_0(Period period)
        {
            return GetTX_CURR(period, 0);
        }

        private int GetTX_CURR_30(Period period)
        {
            return GetTX_CURR(period, 30);
        }

        private int GetTX_CURR_90(Period period)
        {
            return GetTX_CURR(period, 90);
        }

        private int GetTX_CURR_Peds_0(Period period)
        {
            return GetTX_CURR_Peds(period, 0);
        }

        private int GetTX_CURR_Peds_30(Period period)
        {
            return GetTX_CURR_Peds(period, 30);
        }

        private int GetTX_CURR_Peds_90(Period period)
        {
            return GetTX_CURR_Peds(period, 90);
        }

        /// <summary>
        /// Generates the report for the given period. It returns true once every indicator has been
        /// filled, and false if any step throws, after logging the exception details.
        /// </summary>
        public override bool Run(Period mostRecentStartingPeriod)
        {
            // A new dataset and local database are obtained on every call. The finally block below
            // closes the dataset's connections whether or not generation succeeds.
            dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
            db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);

            // Replaces the constructor's logger so that all messages from this run are tied to the
            // period's short description.
            logger = new Logger($"CQIPeriodReport_{mostRecentStartingPeriod.ShortDescription}");

            try
            {
                // Report must be assigned before UpDateCQIData runs, because every update method
                // reads Report.Period. HFR_Code and MOH_Uid are both filled from the same HFRCode
                // value.
                Report = new QuickCQIData
                {
                    MonthFactor = MonthFactor,
                    RoutineTaskQueryId = RoutineTaskQueryId,
                    Period = mostRecentStartingPeriod,
                    PeriodId = mostRecentStartingPeriod.Id,
                    PeriodEndDate = mostRecentStartingPeriod.EndDate,
                    PeriodStartDate = mostRecentStartingPeriod.StartDate,
                    DateGenerated = DateTime.Now,
                    HFR_Code = TELBEZO2Connection.HFRCode,
                    MOH_Uid = TELBEZO2Connection.HFRCode,
                };

                logger.Info($"{dataset.FacilityName}: Generating report for {mostRecentStartingPeriod.ShortDescription}");

                var _startTime = DateTime.Now;

                // Timing uses DateTime.Now before and after this call, so the logged duration
                // covers only the indicator updates.
                UpDateCQIData();

                var timeTaken = DateTime.Now - _startTime;
                logger.Notification($"{dataset.FacilityName}: Completed generating for report for {mostRecentStartingPeriod.ShortDescription}. Time taken: {timeTaken}");

                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers only see a false return value.
                var error = GenericTools.ExceptionDetails(e, true);
                logger.Error(error);
            }
            finally
            {
                dataset.TryCloseConnections();
            }
            // Reached only when the catch block ran, because a successful run has already returned
            // true inside the try block.
            return false;
        }
    }
}
