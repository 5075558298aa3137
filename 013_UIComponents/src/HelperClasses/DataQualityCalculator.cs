/*
 * Builds data-quality denominator figures from SQL templates in Resource1, run through the Entity
 * Framework context held in db. The public GetTxCurrDataQualityDenomFor* methods pick a query
 * variant from the region and partner arguments, run one query per parsed period id and
 * concatenate the rows. The Get*PeriodicData methods each run two queries. One covers the target
 * periods. The other covers the extended periods, with the ExceptionalColumns text swapped for a
 * single summed TX_CURR_30 column. GetPeriodicTxCurrDenom then stamps each target row with the
 * largest positive TX_CURR_30 seen in the twelve months before it.
 */
using DataModels.Databases;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using UIComponents.HelperClasses.CQI;
using UIComponents.Properties;
using System.Data.Entity;
using static UIComponents.Properties.Resource1;

namespace UIComponents.HelperClasses
{
    public class DataQualityCalculator
    {
        /// <summary>
        /// One context per calculator instance, shared by every query this class runs, so a
        /// CommandTimeout set by one method stays in force for later calls on the same instance.
        /// </summary>
        private protected DACDbContext db = new DACDbContext();
        /// <summary>
        /// Exact text that the periodic methods search for in a query template and replace with
        /// TxCurrColumn; if the template does not contain it verbatim, Replace changes nothing and
        /// the extended query keeps its normal column list.
        /// </summary>
        private string ExceptionalColumns = ExceptionalTxCurrDQDenomColumns;
        private const string TxCurrColumn = "SUM(TX_CURR_30) as TX_CURR_30";

        public List<TxCurrDataQualityDenominator> GetTxCurrDataQualityDenomForRegions(string tiers, string periodIds, string partner = "")
        {
            List<TxCurrDataQualityDenominator> regionsTxCurrDenom = new List<TxCurrDataQualityDenominator>();
            if (string.IsNullOrEmpty(partner))
                regionsTxCurrDenom = GetRegionsTxCurrDenom(tiers, periodIds, CQIReportQueryType.ALL_IPS);
            else
                regionsTxCurrDenom = GetRegionsTxCurrDenom(tiers, periodIds, CQIReportQueryType.SPECIFIC_IP, partner);
            return regionsTxCurrDenom;
        }

        /// <summary>
        /// Region is checked first: with no region, partner is ignored and the all-councils query
        /// runs; with a region, a non-empty partner narrows it further to that partner.
        /// </summary>
        public List<TxCurrDataQualityDenominator> GetTxCurrDataQualityDenomForCouncils(string tiers, string periodIds, string region = "", string partner = "")
        {
            List<TxCurrDataQualityDenominator> councilsTxCurrDenom = new List<TxCurrDataQualityDenominator>();

            if (string.IsNullOrEmpty(region))
                councilsTxCurrDenom = GetCouncilsTxCurrDenom(tiers, periodIds, CQIReportQueryType.ALL_IPS);
            else
            {
                if(string.IsNullOrEmpty(partner))
                    councilsTxCurrDenom = GetCouncilsTxCurrDenom(tiers, periodIds, CQIReportQueryType.ALL_IPS, region);
                else
                    councilsTxCurrDenom = GetCouncilsTxCurrDenom(tiers, periodIds, CQIReportQueryType.SPECIFIC_IP, region, partner);
            }                

            return councilsTxCurrDenom;
        }

        /// <summary>
        /// Same selection as the regions variant: an empty partner means all partners, otherwise
        /// only the named one.
        /// </summary>
        public List<TxCurrDataQualityDenominator> GetTxCurrDataQualityDenomForPartners(string tiers, string periodIds, string partner = "")
        {
            List<TxCurrDataQualityDenominator> partnersTxCurrDenom = new List<TxCurrDataQualityDenominator>();

            if (string.IsNullOrEmpty(partner))
                partnersTxCurrDenom = GetPartnersTxCurrDenom(tiers, periodIds, CQIReportQueryType.ALL_IPS);
            else
                partnersTxCurrDenom = GetPartnersTxCurrDenom(tiers, periodIds, CQIReportQueryType.SPECIFIC_IP, partner);
            return partnersTxCurrDenom;
        }

        /// <summary>
        /// targetPeriods fills the rows that are returned, and extendedPeriods only supplies
        /// history for the twelve-month maximum, so extendedPeriods should reach back far enough
        /// before the earliest target period.
        /// </summary>
        public List<CQIDataSummarizedOutput> GetNationalPeriodicData(List<Period> targetPeriods, List<Period> extendedPeriods, string tiers)
        {
            // Entity Framework reads this value in seconds, so each query may run for up to 14
            // minutes before it times out.
            db.Database.CommandTimeout = 840;
            string query = NationalMonthlyAggregateData;

            //query for regular dataset
            string periodIds = GetStringfiedPeriodIds(targetPeriods);
            // The template expects {0} for tiers and {1} for the comma-separated period id list,
            // e.g. tiers "1,2" with periods 7 and 8 gives "1,2" and "7,8".
            query = string.Format(query, tiers, periodIds);
            List<CQIQueryResult> regularData = db.Database.SqlQuery<CQIQueryResult>(query).ToList();

            //query for a data set that has Peds and Adult TX_CURR_30 summed together and at all 12months
            string extendedPeriodsIds = GetStringfiedPeriodIds(extendedPeriods);
            query = NationalMonthlyAggregateData;
            // The template is reloaded before Replace because the previous query string has
            // already been formatted, and its placeholders are gone.
            query = query.Replace(ExceptionalColumns, TxCurrColumn);
            query = string.Format(query, tiers, extendedPeriodsIds);
            List<CQIQueryResult> dataSet = db.Database.SqlQuery<CQIQueryResult>(query).ToList();
            // The target rows are added to the history set so that target-period values can also
            // count toward the maximum for later target months.
            dataSet.AddRange(regularData);

            // Passing regularData as the second list means only target-period rows come back; the
            // extended rows are only consulted.
            List<CQIDataSummarizedOutput> data = GetPeriodicTxCurrDenom(dataSet, regularData, ReportLevels.National);
            return data;
        }

        public List<CQIDataSummarizedOutput> GetPartnerPeriodicData(List<Period> targetPeriods, List<Period> extendedPeriods, string tiers)
        {
            db.Database.CommandTimeout = 840;
            string query = PartnerMonthlyAggregateData;
            string periodIds = GetStringfiedPeriodIds(targetPeriods);
            query = string.Format(query, tiers, periodIds);
            List<CQIQueryResult> regularData = db.Database.SqlQuery<CQIQueryResult>(query).ToList();

            //query for a data set that has Peds and Adult TX_CURR_30 summed together and at all 12months
            query = PartnerMonthlyAggregateData;
            query = query.Replace(ExceptionalColumns, TxCurrColumn);
            string extendedPeriodsIds = GetStringfiedPeriodIds(extendedPeriods);
            query = string.Format(query, tiers, extendedPeriodsIds);
            List<CQIQueryResult> dataSet = db.Database.SqlQuery<CQIQueryResult>(query).ToList();
            dataSet.AddRange(regularData);

            List<CQIDataSummarizedOutput> data = GetPeriodicTxCurrDenom(dataSet, regularData, ReportLevels.Partner);
            return data;
        }

        public List<CQIDataSummarizedOutput> GetRegionalPeriodicData(List<Period> targetPeriods, List<Period> extendedPeriods, string partner, string tiers)
        {
            db.Database.CommandTimeout = 840;
            string query = RegionalMonthlyAggregateData;
            string periodIds = GetStringfiedPeriodIds(targetPeriods);
            query = string.Format(query, tiers, periodIds);
            // A null partner is sent as an empty string so the parameter always carries a value
            // the query can read.
            List<CQIQueryResult> regularData = db.Database.SqlQuery<CQIQueryResult>(query, new SqlParameter("@Partner", partner ?? string.Empty)).ToList();

            //query for a data set that has Peds and Adult TX_CURR_30 summed together and at all 12months
            query = RegionalMonthlyAggregateData;
            query = query.Replace(ExceptionalColumns, TxCurrColumn);
            string extendedPeriodsIds = GetStringfiedPeriodIds(extendedPeriods);
            query = string.Format(query, tiers, extendedPeriodsIds);
            // A fresh SqlParameter is built for the second query because one parameter object
            // cannot belong to two commands' parameter collections at once.
            List<CQIQueryResult> dataSet = db.Database.SqlQuery<CQIQueryResult>(query, new SqlParameter("@Partner", partner ?? string.Empty)).ToList();
            dataSet.AddRange(regularData);

            List<CQIDataSummarizedOutput> data = GetPeriodicTxCurrDenom(dataSet, regularData, ReportLevels.Region);
            return data;
        }

        public List<CQIDataSummarizedOutput> GetCouncilPeriodicData(List<Period> targetPeriods, List<Period> extendedPeriods, string region, string partner, string tiers)
        {
            db.Database.CommandTimeout = 840;
            string query = CouncilMonthlyAggregateData;
            string periodIds = GetStringfiedPeriodIds(targetPeriods);
            query = string.Format(query, tiers, periodIds);
            // Null region or partner become empty strings here; how an empty value filters rows is
            // decided inside the template.
            List<CQIQueryResult> regularData = db.Database.SqlQuery<CQIQueryResult>(query, new SqlParameter("@Region", region ?? string.Empty), new SqlParameter("@Partner", partner ?? string.Empty)).ToList();

            //query for a data set that has Peds and Adult TX_CURR_30 summed together and at all 12months
            query = CouncilMonthlyAggregateData;
            query = query.Replace(ExceptionalColumns, TxCurrColumn);
            string extendedPeriodsIds = GetStringfiedPeriodIds(extendedPeriods);
            query = string.Format(query, tiers, extendedPeriodsIds);
            List<CQIQueryResult> dataSet = db.Database.SqlQuery<CQIQueryResult>(query, new SqlParameter("@Region", region ?? string.Empty), new SqlParameter("@Partner", partner ?? string.Empty)).ToList();
            dataSet.AddRange(regularData);

            List<CQIDataSummarizedOutput> data = GetPeriodicTxCurrDenom(dataSet, regularData, ReportLevels.Council);
            return data;
        }

        /// <summary>
        /// Returns an empty list when periodId contains no parseable integers. For example, "" or
        /// "a,b" yields no period ids, so no query is run.
        /// </summary>
        private List<TxCurrDataQualityDenominator> GetCouncilsTxCurrDenom(string tiers, string periodId, CQIReportQueryType queryType, string region = "", string partner = "")
        {
            List<TxCurrDataQualityDenominator> denominatorData = new List<TxCurrDataQualityDenominator>();
            List<int> periodIds = GetPeriods(periodId);
            if (periodIds.Count > 0)
            {
                // Without a region, both queryType and partner are ignored, and the
                // unparameterised all-councils template runs once per period through
                // RunTxCurrDenomQuery.
                if (string.IsNullOrEmpty(region))
                {
                    foreach (int pid in periodIds)
                    {
                        string query = Resource1.CouncilMaxTxCurrDataQualityInLast12MonthAll_Councils;
                        List<TxCurrDataQualityDenominator> data = RunTxCurrDenomQuery(query, tiers, pid);
                        if (data != null)
                            denominatorData.AddRange(data);
                    }
                }
                else
                {
                    db.Database.CommandTimeout = 840;
                    // A SPECIFIC_IP request with an empty partner matches neither branch, so it
                    // returns an empty list rather than falling back to all partners.
                    if (queryType == CQIReportQueryType.SPECIFIC_IP && !string.IsNullOrEmpty(partner))
                    {
                        foreach (int pid in periodIds)
                        {
                            string query = Resource1.CouncilMaxTxCurrDataQualityInLast12MonthSpecific_IP;
                            query = String.Format(query, tiers, pid);
                            // ToList never yields null, so the null check below always passes and
                            // an empty result simply adds nothing.
                            List<TxCurrDataQualityDenominator> data = db.Database.SqlQuery<TxCurrDataQualityDenominator>(query, new SqlParameter("@Region", region), new SqlParameter("@Partner", partner)).ToList();
                            if (data != null)
                                denominatorData.AddRange(data);
                        }
                    }
                    // The region is still bound here, so ALL_IPS with a region means all partners
                    // within that one region.
                    if (queryType == CQIReportQueryType.ALL_IPS)
                    {
                        foreach (int pid in periodIds)
                        {
                            string query = Resource1.CouncilMaxTxCurrDataQualityInLast12MonthAll_IPS;
                            query = String.Format(query, tiers, pid);
                            List<TxCurrDataQualityDenominator> data = db.Database.SqlQuery<TxCurrDataQualityDenominator>(query, new SqlParameter("@Region", region)).ToList();
                            if (data != null)
                                denominatorData.AddRange(data);
                        }
                    }

                }

            }
            return denominatorData;
        }


        /// <summary>
        /// One query runs per period id, and the rows for all periods are appended in the order the
        /// ids appear in the string.
        /// </summary>
        private List<TxCurrDataQualityDenominator> GetRegionsTxCurrDenom(string tiers, string periodId, CQIReportQueryType queryType, string partner = "")
        {
            List<TxCurrDataQualityDenominator> denominatorData = new List<TxCurrDataQualityDenominator>();
            List<int> periodIds = GetPeriods(periodId);
            if (periodIds.Count > 0)
            {
                // As with councils, SPECIFIC_IP needs a non-empty partner or no rows are produced.
                if (queryType == CQIReportQueryType.SPECIFIC_IP && !string.IsNullOrEmpty(partner))
                {
                    foreach (int pid in periodIds)
                    {
                        string query = Resource1.RegionMaxTxCurrDataQualityInLast12MonthSpecificIP;
                        query = string.Format(query, tiers, pid);
                        // The timeout is set again on each pass; the value is the same each time,
                        // so only the first assignment changes anything.
                        db.Database.CommandTimeout = 840;
                        List<TxCurrDataQualityDenominator> data = db.Database.SqlQuery<TxCurrDataQualityDenominator>(query, new SqlParameter("@Partner", partner)).ToList();
                        if (data != null)
                            denominatorData.AddRange(data);
                    }
                }
                if (queryType == CQIReportQueryType.ALL_IPS)
                {
                    foreach (int pid in periodIds)
                    {
                        string query = Resource1.RegionMaxTxCurrDataQualityInLast12MonthAll_IPS;
                        // RunTxCurrDenomQuery returns null when the query returns no rows, which
                        // is why the result is null-checked before AddRange.
                        List<TxCurrDataQualityDenominator> data = RunTxCurrDenomQuery(query, tiers, pid);
                        if (data != null)
                            denominatorData.AddRange(data);
                    }
                }
            }
            return denominatorData;
        }


        private List<TxCurrDataQualityDenominator> GetPartnersTxCurrDenom(string tiers, string periodId, CQIReportQueryType queryType, string partner = "")
        {
            List<TxCurrDataQualityDenominator> denominatorData = new List<TxCurrDataQualityDenominator>();
            List<int> periodIds = GetPeriods(periodId);
            if (periodIds.Count > 0)
            {
                if (queryType == CQIReportQueryType.SPECIFIC_IP && !string.IsNullOrEmpty(partner))
                {
                    foreach (int pid in periodIds)
                    {
                        string query = Resource1.PartnerMaxTxCurrDataQualityInLast12Month_Specific_IP;
                        query = string.Format(query, tiers, pid);
                        db.Database.CommandTimeout = 840;
                        List<TxCurrDataQualityDenominator> data = db.Database.SqlQuery<TxCurrDataQualityDenominator>(query, new SqlParameter("@Partner", partner)).ToList();
                        if (data != null)
                            denominatorData.AddRange(data);
                    }
                }
                if (queryType == CQIReportQueryType.ALL_IPS)
                {
                    foreach (int pid in periodIds)
                    {
                        string query = Resource1.PartnerMaxTxCurrDataQualityInLast12Month_All_IPs;
                        List<TxCurrDataQualityDenominator> data = RunTxCurrDenomQuery(query, tiers, pid);
                        if (data != null)
                            denominatorData.AddRange(data);
                    }
                }
            }

            return denominatorData;
        }

        /// <summary>
        /// Copies a query row field by field into the output type, so later changes to the source
        /// row do not reach the returned object; TX_CURR_DataQuality_Denom carries whatever
        /// GetPeriodicTxCurrDenom assigned just before.
        /// </summary>
        private CQIDataSummarizedOutput Create(CQIQueryResult data)
        {
            return new CQIDataSummarizedOutput()
            {
                Agency = data.Agency,
                Partner = data.Partner,
                Region = data.Region,
                Council = data.Council,
                PeriodEndDate = data.PeriodEndDate,
                PeriodId = data.PeriodId,
                Contributing_Sites = data.Contributing_Sites,
                TX_CURR_30 = data.TX_CURR_30,
                TX_CURR_30_Peds = data.TX_CURR_30_Peds,
                TX_CURR_90 = data.TX_CURR_90,
                TX_CURR_90_Peds = data.TX_CURR_90_Peds,
                TX_NEW = data.TX_NEW,
                TX_NEW_MaleAdults = data.TX_NEW_MaleAdults,
                TX_NEW_FemaleAdults = data.TX_NEW_FemaleAdults,
                TX_NEW_Peds = data.TX_NEW_Peds,
                VisitDataQuality_Num = data.VisitDataQuality_Num,
                VisitDataQuality_Denom = data.VisitDataQuality_Denom,
                TX_CURR_DataQuality_Num = data.TX_Curr_DataQuality_Num,
                TX_CURR_DataQuality_Denom = data.TX_CURR_DataQuality_Denom,
                SDI_Num = data.SDI_Num,
                SDI_Denom = data.SDI_Denom,
                SDI_Num_Peds = data.SDI_Num_Peds,
                SDI_Denom_Peds = data.SDI_Denom_Peds,
                _3MMD_Num = data._3MMD_Num,
                _3MMD_Denom = data._3MMD_Denom,
                _3MMD_Num_Peds = data._3MMD_Num_Peds,
                _3MMD_Denom_Peds = data._3MMD_Denom_Peds,
                _6MMD_Num = data._6MMD_Num,
                _6MMD_Denom = data._6MMD_Denom,
                _6MMD_Num_Peds = data._6MMD_Num_Peds,
                _6MMD_Denom_Peds = data._6MMD_Denom_Peds,
                AppointmentAdherence_Num = data.AppointmentAdherence_Num,
                AppointmentAdherence_Denom = data.AppointmentAdherence_Denom,
                AppointmentAdherence_Num_Peds = data.AppointmentAdherence_Num_Peds,
                AppointmentAdherence_Denom_Peds = data.AppointmentAdherence_Denom_Peds,
                RecentRetention_Num = data.RecentRetention_Num,
                RecentRetention_Denom = data.RecentRetention_Denom,
                RecentRetention_Num_Peds = data.RecentRetention_Num_Peds,
                RecentRetention_Denom_Peds = data.RecentRetention_Denom_Peds,
                DTGUptake_Num = data.DTGUptake_Num,
                DTGUptake_Denom = data.DTGUptake_Denom,
                DTGUptake_Num_Peds = data.DTGUptake_Num_Peds,
                DTGUptake_Denom_Peds = data.DTGUptake_Denom_Peds,
                PediatricART_Num = data.PediatricART_Num,
                PediatricART_Denom = data.PediatricART_Denom,
                IPT_Num = data.IPT_Num,
                IPT_Denom = data.IPT_Denom,
                IPT_Num_Peds = data.IPT_Num_Peds,
                IPT_Denom_Peds = data.IPT_Denom_Peds,
                VLCoverage_Num = data.VLCoverage_Num,
                VLCoverage_Denom = data.VLCoverage_Denom,
                VLCoverage_Num_Peds = data.VLCoverage_Num_Peds,
                VLCoverage_Denom_Peds = data.VLCoverage_Denom_Peds,
                VLSuppression_Num = data.VLSuppression_Num,
                VLSuppression_Denom = data.VLSuppression_Denom,
                VLSuppression_Num_Peds = data.VLSuppression_Num_Peds,
                VLSuppression_Denom_Peds = data.VLSuppression_Denom_Peds,
                VLLessThan50 = data.VLLessThan50,
                VLUndetected = data.VLUndetected,
                EarlyRetention_Denom = data.EarlyRetention_Denom,
                EarlyRetention_Num = data.EarlyRetention_Num,
                EarlyRetention_Denom_Peds = data.EarlyRetention_Denom_Peds,
                EarlyRetention_Num_Peds = data.EarlyRetention_Num_Peds,
                TransferRate_Denom = data.TransferRate_Denom,
                TransferRate_Num = data.TransferRate_Num,
                TransferRate_Denom_Peds = data.TransferRate_Denom_Peds,
                TransferRate_Num_Peds = data.TransferRate_Num_Peds,
                DeathRate_Denom = data.DeathRate_Denom,
                DeathRate_Denom_Peds = data.DeathRate_Denom_Peds,
                DeathRate_Num = data.DeathRate_Num,
                DeathRate_Num_Peds = data.DeathRate_Num_Peds,
                _12moRet_Denom = data._12moRet_Denom,
                _12moRet_Num = data._12moRet_Num,
                _12moRet_Denom_Peds = data._12moRet_Denom_Peds,
                _12moRet_Num_Peds = data._12moRet_Num_Peds,
                EID12Months_Denom = data.EID12Months_Denom,
                EID12Months_Num = data.EID12Months_Num,
                EID2Months_Denom = data.EID2Months_Denom,
                EID2Months_Num = data.EID2Months_Num
            };
        }

        /// <summary>
        /// Formats the template with tiers and one period id, runs it with no parameters, and turns
        /// an empty result into null rather than an empty list.
        /// </summary>
        private List<TxCurrDataQualityDenominator> RunTxCurrDenomQuery(string query, string tiers, int periodId)
        {
            List<TxCurrDataQualityDenominator> denominatorData = null;

            query = string.Format(query, tiers, periodId);
            db.Database.CommandTimeout = 840;
            List<TxCurrDataQualityDenominator> data = db.Database.SqlQuery<TxCurrDataQualityDenominator>(query).ToList();
            // A null return tells callers that the period contributed nothing, and each caller
            // skips it.
            if (data.Count > 0)
                denominatorData = data;
            return denominatorData;
        }

        /// <summary>
        /// For each target row, sets TX_CURR_DataQuality_Denom on that row itself to the highest
        /// positive TX_CURR_30 found in the year before it at the same level, then adds a copy to
        /// the output. Rows with no qualifying history keep the denominator their query returned.
        /// </summary>
        private List<CQIDataSummarizedOutput> GetPeriodicTxCurrDenom(List<CQIQueryResult> dataSet, List<CQIQueryResult> targetPeriodData, ReportLevels level)
        {
            List<CQIDataSummarizedOutput> retData = new List<CQIDataSummarizedOutput>();
            foreach (CQIQueryResult datum in targetPeriodData)
            {
                // The window covers the twelve months before the row's end date: it includes the
                // start, which is exactly twelve months earlier, and excludes the row's own end
                // date.
                DateTime earliestMonthEndDate = datum.PeriodEndDate.AddMonths(-12);
                // Only rows with a positive TX_CURR_30 count, so zero or null months can never
                // become the maximum. The level filter is applied later, so this set covers every
                // partner, region and council.
                List<CQIQueryResult> year_data = dataSet.Where(d => d.PeriodEndDate < datum.PeriodEndDate && d.PeriodEndDate >= earliestMonthEndDate && d.TX_CURR_30.HasValue && (d.TX_CURR_30.Value > 0)).ToList();
                // When no earlier month qualifies, for example for the first month of data, the
                // fallback uses rows from the same period instead, which may include the row
                // itself.
                if (year_data.Count == 0)
                {
                    year_data = dataSet.Where(d => d.PeriodId == datum.PeriodId && d.TX_CURR_30.HasValue && (d.TX_CURR_30.Value > 0)).ToList();
                }

                List<CQIQueryResult> curr_level_data = new List<CQIQueryResult>();
                if (level == ReportLevels.National)
                {
                    curr_level_data = year_data;
                }
                else if (level == ReportLevels.Partner)
                {
                    // Equals is called on each candidate's Partner, so every row in the window
                    // needs a non-null Partner; Region and Council below follow the same rule.
                    curr_level_data = year_data.Where(d => d.Partner.Equals(datum.Partner) && d.TX_CURR_30.HasValue).ToList();
                }
                else if (level == ReportLevels.Region)
                {
                    curr_level_data = year_data.Where(d => d.Region.Equals(datum.Region) && d.TX_CURR_30.HasValue).ToList();
                }
                else if (level == ReportLevels.Council)
                {
                    curr_level_data = year_data.Where(d => d.Council.Equals(datum.Council) && d.TX_CURR_30.HasValue).ToList();
                }

                // Any level value other than the four handled leaves curr_level_data empty, so the
                // denominator is left unchanged.
                if (curr_level_data.Count > 0)
                {
                    int max = curr_level_data.Max(m => m.TX_CURR_30.Value);
                    // For example, window values of 120, 95 and 150 give max 150, which overwrites
                    // the denominator. Because of the filter above, max is always positive when
                    // this point is reached.
                    if (max > 0)
                        datum.TX_CURR_DataQuality_Denom = max;
                }
                // retData keeps the order and count of targetPeriodData, with one output per input
                // row.
                retData.Add(Create(datum));
            }
            return retData;
        }

        /// <summary>
        /// For each target period, applies the same twelve-month window and same-period fallback as
        /// GetPeriodicTxCurrDenom, then groups the qualifying rows by Region and takes the largest
        /// TX_CURR_30 in each group.
        /// </summary>
        private List<TxCurrDataQualityDenominator> GetRegionalPeriodicTxCurrDenom(List<CQIQueryResult> dataSet, List<Period> targetPeriods)
        {
            List<TxCurrDataQualityDenominator> denominatorData = new List<TxCurrDataQualityDenominator>();
            foreach (Period p in targetPeriods)
            {
                DateTime earliestMonthEndDate = p.EndDate.AddMonths(-12);
                List<CQIQueryResult> year_data = dataSet.Where(d => d.PeriodEndDate < p.EndDate && d.PeriodEndDate >= earliestMonthEndDate && d.TX_CURR_30.HasValue && (d.TX_CURR_30.Value > 0)).ToList();
                if (year_data.Count == 0)
                {
                    year_data = dataSet.Where(d => d.PeriodId == p.Id && d.TX_CURR_30.HasValue && (d.TX_CURR_30.Value > 0)).ToList();
                }
                var group = from d in year_data
                            group d by d.Region into rd
                            select rd;
                TxCurrDataQualityDenominator curr = new TxCurrDataQualityDenominator
                {
                    PeriodId = p.Id,
                    TX_CURR_DataQuality_Denom = 0,
                    Region = string.Empty
                };
                // Periods with no qualifying rows produce no groups, so they add nothing to the
                // result.
                foreach (var r in group)
                {
                    int max = r.Max(m => m.TX_CURR_30.Value);
                    curr.TX_CURR_DataQuality_Denom = max;
                    curr.Region = r.Key;
                    denominatorData.Add(curr);
                }
            }
            return denominatorData;
        }

        /// <summary>
        /// Joins the period ids with commas and no spaces, e.g. ids 4, 5 and 9 give "4,5,9". A
        /// single period gives just "4", and an empty list gives an empty string.
        /// </summary>
        private string GetStringfiedPeriodIds(List<Period> periods)
        {
            string retVal = string.Empty;
            
            List<int> periodids = periods.Select(p => p.Id).ToList();
            int count = periodids.Count;
            for (int i=0; i < count; i++)
            {
                // The comma is left off the last id so the list can be placed directly inside a
                // SQL IN clause in the template.
                if (i == (count - 1))
                    retVal += periodids[i].ToString();
                else
                    retVal += periodids[i].ToString() + ",";
            }
            return retVal;
        }

        /// <summary>
        /// Parses a comma-separated id string, trimming each piece and silently skipping any piece
        /// that is not an integer. For example, " 3, x,5" gives [3, 5]. A null argument throws at
        /// Split.
        /// </summary>
        private List<int> GetPeriods(string ids)
        {
            List<int> periodIds = new List<int>();
            foreach (string sId in ids.Split(','))
            {
                int n;
                // Duplicate ids are kept, so "3,3" makes the callers run the period-3 query twice
                // and return its rows twice.
                if (int.TryParse(sId.Trim(), out n))
                    periodIds.Add(n);
            }
            return periodIds;
        }

    }
}
