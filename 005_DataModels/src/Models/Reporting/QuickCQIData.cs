/*
 * Holds one facility's quick CQI indicator counts for one reporting period as an Entity Framework
 * entity, and lets such rows be summed into aggregates. The + operator adds each numerator and
 * denominator pair. It then checks whether both sides agree on facility, period, tier, agency,
 * partner, region and council, sets the unmapped Is...Aggregate flags and keeps a single label.
 * The unmapped Tier1 to Tier4 properties count how many facilities of each tier a row stands for,
 * so repeated addition yields per-tier facility counts. SetLatestData uses a database context to
 * decide which row for a facility and period carries LatestData.
 */
using DataModels.Databases;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using DataModels.Models.Administration;
using System.Data.Entity;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// Mapped properties are stored as columns. Every property marked NotMapped exists only in
    /// memory and is filled by the + operator, by OrganizeTierData or by the caller.
    /// </summary>
    public class QuickCQIData : IdentityModelBase, IQuickData
    {
        private const int TIER_1 = 1;
        private const int TIER_2 = 2;
        private const int TIER_3 = 3;
        private const int TIER_4 = 4;

        #region Properties

        /// <summary>
        /// StringLength(250) sets the column size, and Entity Framework also checks it as a
        /// validation rule when saving.
        /// </summary>
        [StringLength(250)]
        public string Agency { get; set; }

        [StringLength(250)]
        public string Partner { get; set; }

        /// <summary>
        /// Tier is the tier of the facility this row belongs to. Only the values 1 to 4 feed the
        /// Tier1 to Tier4 counters; any other value, or null, counts in none of them.
        /// </summary>
        public int? Tier { get; set; }

        [StringLength(250)]
        public string Region { get; set; }

        [StringLength(250)]
        public string Council { get; set; }

        [StringLength(250)]
        public string Facility { get; set; }
        [StringLength(50)]
        public string MOH_Uid { get; set; } //identifier used as a Health facility id (alphanumeric)
        [StringLength(50)]
        public string DATIM_Uid { get; set; } //identifier used by DATIM

        /// <summary>
        /// Also exposed as TELBEZOAnalyticsVersion.
        /// </summary>
        [StringLength(50)]
        public string AnalyticsVersion { get; set; } //version of the analytics file used for data import

        [StringLength(50)]
        public string DACVersion { get; set; }

        [StringLength(50)]
        public string TELBEZO2Version { get; set; }

        /// <summary>
        /// DateGenerated is what SetLatestData uses to order competing rows for the same facility
        /// and period, and + keeps the later of two values.
        /// </summary>
        public DateTime? DateGenerated { get; set; }

        public DateTime? DateReceived { get; set; }

        /// <summary>
        /// PeriodStartDate and PeriodEndDate are non-nullable and + does not set them, so a summed
        /// row holds DateTime.MinValue in both.
        /// </summary>
        public DateTime PeriodStartDate { get; set; }

        public DateTime PeriodEndDate { get; set; }

        public int? TX_CURR_90 { get; set; }

        public int? TX_CURR_90_Peds { get; set; }

        public int? TX_CURR_30 { get; set; }

        public int? TX_CURR_30_Peds { get; set; }

        public int? TX_NEW { get; set; }

        public int? TX_NEW_Peds { get; set; }

        public int? VisitDataQuality_Num { get; set; } //Visit Completeness numerator
        /// <summary>
        /// Unlike the other counts this is a double?, so + passes it to an Add overload that
        /// accepts double? values.
        /// </summary>
        public double? VisitDataQuality_Denom { get; set; } //Visit Completeness denominator

        public int? TX_CURR_DataQuality_Num { get; set; } // Visit-Pharmacy Matching numerator
        public int? TX_CURR_DataQuality_Denom { get; set; } //Visit-Pharmacy Matching denominator

        //CQI fields
        public int? SDI_Num { get; set; }

        public int? SDI_Num_Peds { get; set; }

        public int? SDI_Denom { get; set; }

        public int? SDI_Denom_Peds { get; set; }


        /// <summary>
        /// The leading underscore lets the name start with a digit, which a C# identifier cannot
        /// do.
        /// </summary>
        public int? _3MMD_Num { get; set; }

        public int? _3MMD_Num_Peds { get; set; }

        public int? _3MMD_Denom { get; set; }

        public int? _3MMD_Denom_Peds { get; set; }


        public int? _6MMD_Num { get; set; }

        public int? _6MMD_Num_Peds { get; set; }

        public int? _6MMD_Denom { get; set; }

        public int? _6MMD_Denom_Peds { get; set; }


        public int? AppointmentAdherence_Num { get; set; }

        public int? AppointmentAdherence_Num_Peds { get; set; }

        public int? AppointmentAdherence_Denom { get; set; }

        public int? AppointmentAdherence_Denom_Peds { get; set; }


        public int? RecentRetention_Num { get; set; }

        public int? RecentRetention_Num_Peds { get; set; }

        public int? RecentRetention_Denom { get; set; }

        public int? RecentRetention_Denom_Peds { get; set; }


        public int? DTGUptake_Num { get; set; }

        public int? DTGUptake_Num_Peds { get; set; }

        public int? DTGUptake_Denom { get; set; }

        public int? DTGUptake_Denom_Peds { get; set; }

        public int? PediatricART_Num { get; set; }

        public int? PediatricART_Denom { get; set; }


        public int? IPT_Num { get; set; }

        public int? IPT_Num_Peds { get; set; }

        public int? IPT_Denom { get; set; }

        public int? IPT_Denom_Peds { get; set; }


        public int? VLCoverage_Num { get; set; }

        public int? VLCoverage_Num_Peds { get; set; }

        public int? VLCoverage_Denom { get; set; }

        public int? VLCoverage_Denom_Peds { get; set; }


        public int? VLSuppression_Num { get; set; }

        public int? VLSuppression_Num_Peds { get; set; }

        public int? VLSuppression_Denom { get; set; }

        public int? VLSuppression_Denom_Peds { get; set; }
        public int? VLLessThan50 {get;set;}
        public int? VLUndetected {get;set;}
        public int? EAC_Initiation_Rate_Num { get; set; }
        public int? EAC_Initiation_Rate_Denom_50 { get; set; }
        public int? EAC_Initiation_Rate_Denom_1000 { get; set; }

        public int? EarlyRetention_Num { get; set; }

        public int? EarlyRetention_Num_Peds { get; set; }

        public int? EarlyRetention_Denom { get; set; }

        public int? EarlyRetention_Denom_Peds { get; set; }

        public int? TX_NEW_FemaleAdults { get; set; }

        public int? TX_NEW_MaleAdults { get; set; }
        public int? Crude_Resupression_Rate_Num_50 { get; set; }
        public int? Crude_Resupression_Rate_Den_50 { get; set; }
        public int? Crude_Resupression_Rate_Num_1000 { get; set; }
        public int? Crude_Resupression_Rate_Den_1000 { get; set; }

        /// <summary>
        /// _Tier1 holds an explicit count once OrganizeTierData or + has set it. While it is null,
        /// the getter derives the count from Tier instead.
        /// </summary>
        private int? _Tier1;
        [NotMapped]
        public int? Tier1
        {
            // Example: a single row with Tier 1 reads Tier1 = 1 and Tier2 = null. Once + has
            // stored 2 in _Tier1, the getter returns 2 whatever Tier holds.
            get { return _Tier1 == null ? (Tier == 1 ? 1 : default(int?)) : _Tier1; }
            // The private setter means only this class, through + and OrganizeTierData, can write
            // the counter.
            private set { _Tier1 = value; }
        }

        private int? _Tier2;
        [NotMapped]
        public int? Tier2
        {
            // Same rule as Tier1, applied to tier 2.
            get { return _Tier2 == null ? (Tier == 2 ? 1 : default(int?)) : _Tier2; }
            private set { _Tier2 = value; }
        }

        private int? _Tier3;
        [NotMapped]
        public int? Tier3
        {
            // Same rule as Tier1, applied to tier 3.
            get { return _Tier3 == null ? (Tier == 3 ? 1 : default(int?)) : _Tier3; }
            private set { _Tier3 = value; }
        }

        private int? _Tier4;
        [NotMapped]
        public int? Tier4
        {
            // Same rule as Tier1, applied to tier 4.
            get { return _Tier4 == null ? (Tier == 4 ? 1 : default(int?)) : _Tier4; }
            private set { _Tier4 = value; }
        }

        /// <summary>
        /// IsCouncilAggregate and IsRegionAggregate have no default, so they are null on a loaded
        /// row. Only results of + set them, to true when both sides named the same council or
        /// region.
        /// </summary>
        [NotMapped]
        public bool? IsCouncilAggregate { get; private set; }

        [NotMapped]
        public bool? IsRegionAggregate { get; private set; }


        /// <summary>
        /// HFR_Code has no column of its own: reads and writes go straight to MOH_Uid, so both
        /// names always hold the same value.
        /// </summary>
        [NotMapped]
        public string HFR_Code
        {
            get
            {
                return MOH_Uid;
            }
            set
            {
                MOH_Uid = value;
            }
        }

        /// <summary>
        /// TELBEZOAnalyticsVersion is another name for AnalyticsVersion and is stored only through that
        /// column.
        /// </summary>
        [NotMapped]
        public string TELBEZOAnalyticsVersion
        {
            get
            {
                return AnalyticsVersion;
            }
            set
            {
                AnalyticsVersion = value;
            }
        }


        /// <summary>
        /// MonthFactor and RoutineTaskQueryId are not stored and not copied by +, so a summed row
        /// has 0 in both.
        /// </summary>
        [NotMapped]
        public int MonthFactor { get; set; }

        [NotMapped]
        public int RoutineTaskQueryId { get; set; }

        public int? TransferRate_Num { get; set; }

        public int? TransferRate_Num_Peds { get; set; }

        public int? TransferRate_Denom { get; set; }

        public int? TransferRate_Denom_Peds { get; set; }
        public int? DeathRate_Num { get; set; }
        public int? DeathRate_Num_Peds { get; set; }
        public int? DeathRate_Denom { get; set; }
        public int? DeathRate_Denom_Peds { get; set; }

        public int? _12moRet_Num { get; set; }

        public int? _12moRet_Num_Peds { get; set; }

        public int? _12moRet_Denom { get; set; }

        public int? _12moRet_Denom_Peds { get; set; }

        public int? EID2Months_Num { get; set; }
        public int? EID2Months_Denom { get; set; }

        /// <summary>
        /// Defaults to false. + sets it to true only when the two inputs have different FacilityId
        /// values.
        /// </summary>
        [NotMapped]
        public bool? IsAggregateFacilities { get; private set; } = false;


        /// <summary>
        /// Defaults to false. + sets it to true only when the two inputs have different PeriodId
        /// values.
        /// </summary>
        [NotMapped]
        public bool? IsAggregatedPeriods { get; private set; } = false;

        /// <summary>
        /// True only after + found two nonblank agency names that are equal ignoring case.
        /// </summary>
        [NotMapped]
        public bool? IsAgencyAggregate { get; private set; } = false;

        [NotMapped]
        public bool? IsPartnerAggregate { get; private set; } = false;

        /// <summary>
        /// + sets this to true when both inputs carry the same non-null Tier, and to false
        /// otherwise.
        /// </summary>
        [NotMapped]
        public bool? IsTierAggregate { get; private set; } = false;


        public int? EID12Months_Num { get; set; }
        public int? EID12Months_Denom { get; set; }

        /// <summary>
        /// FacilityId and PeriodId, together with LatestData, select the rows that SetLatestData
        /// compares.
        /// </summary>
        [ForeignKey("FacilityInfo")]
        public int? FacilityId { get; set; }
        /// <summary>
        /// Being virtual lets Entity Framework lazy-load the related facility. + reads its Region
        /// and Council names when a row's own labels are blank.
        /// </summary>
        public virtual Facility FacilityInfo { get; set; }

        [ForeignKey("Period")]
        public int? PeriodId { get; set; }
        public virtual Period Period { get; set; }

        /// <summary>
        /// LatestData is true on the current row for a facility and period, and null rather than
        /// false on superseded rows. SetLatestData looks up only rows where it is true.
        /// </summary>
        public bool? LatestData { get; set; }
        #endregion

        #region Operators

        /// <summary>
        /// Returns one operand unchanged only when the other is null. So a running total that
        /// starts from null first holds the row object itself, and each later addition creates a
        /// fresh object. Fields not assigned below keep their defaults in the result: MOH_Uid, the
        /// version strings, the period dates, FacilityInfo and LatestData.
        /// </summary>
        public static QuickCQIData operator +(QuickCQIData d1, QuickCQIData d2)
        {
            //When one of the values is null, return the other
            if (d1 == null ) { return d2; }
            if ( d2 == null) { return d1; }

            // Each count is combined pairwise through Add, so how Add treats a null operand
            // decides whether a count missing on one side blanks the total or passes the other
            // value through.
            QuickCQIData result = new QuickCQIData()
            {
                //Add the integer properties
                TX_CURR_30 = Add(d1.TX_CURR_30, d2.TX_CURR_30),
                TX_CURR_90 = Add(d1.TX_CURR_90, d2.TX_CURR_90),
                TX_CURR_90_Peds = Add(d1.TX_CURR_90_Peds, d2.TX_CURR_90_Peds),
                TX_CURR_30_Peds = Add(d1.TX_CURR_30_Peds, d2.TX_CURR_30_Peds),
                TX_NEW = Add(d1.TX_NEW, d2.TX_NEW),
                TX_NEW_Peds = Add(d1.TX_NEW_Peds, d2.TX_NEW_Peds),
                TX_NEW_FemaleAdults = Add(d1.TX_NEW_FemaleAdults, d2.TX_NEW_FemaleAdults),
                TX_NEW_MaleAdults = Add(d1.TX_NEW_MaleAdults, d2.TX_NEW_MaleAdults),
                VisitDataQuality_Num = Add(d1.VisitDataQuality_Num, d2.VisitDataQuality_Num),
                VisitDataQuality_Denom = Add(d1.VisitDataQuality_Denom, d2.VisitDataQuality_Denom),
                TX_CURR_DataQuality_Num = Add(d1.TX_CURR_DataQuality_Num, d2.TX_CURR_DataQuality_Num),
                TX_CURR_DataQuality_Denom = Add(d1.TX_CURR_DataQuality_Denom, d2.TX_CURR_DataQuality_Denom),
                SDI_Num = Add(d1.SDI_Num, d2.SDI_Num),
                SDI_Num_Peds = Add(d1.SDI_Num_Peds, d2.SDI_Num_Peds),
                SDI_Denom = Add(d1.SDI_Denom, d2.SDI_Denom),
                SDI_Denom_Peds = Add(d1.SDI_Denom_Peds, d2.SDI_Denom_Peds),
                _3MMD_Num = Add(d1._3MMD_Num, d2._3MMD_Num),
                _3MMD_Num_Peds = Add(d1._3MMD_Num_Peds, d2._3MMD_Num_Peds),
                _3MMD_Denom = Add(d1._3MMD_Denom, d2._3MMD_Denom),
                _3MMD_Denom_Peds = Add(d1._3MMD_Denom_Peds, d2._3MMD_Denom_Peds),
                _6MMD_Num = Add(d1._6MMD_Num, d2._6MMD_Num),
                _6MMD_Num_Peds = Add(d1._6MMD_Num_Peds, d2._6MMD_Num_Peds),
                _6MMD_Denom = Add(d1._6MMD_Denom, d2._6MMD_Denom),
                _6MMD_Denom_Peds = Add(d1._6MMD_Denom_Peds, d2._6MMD_Denom_Peds),
                AppointmentAdherence_Num = Add(d1.AppointmentAdherence_Num, d2.AppointmentAdherence_Num),
                AppointmentAdherence_Num_Peds = Add(d1.AppointmentAdherence_Num_Peds, d2.AppointmentAdherence_Num_Peds),
                AppointmentAdherence_Denom = Add(d1.AppointmentAdherence_Denom, d2.AppointmentAdherence_Denom),
                AppointmentAdherence_Denom_Peds = Add(d1.AppointmentAdherence_Denom_Peds, d2.AppointmentAdherence_Denom_Peds),
                RecentRetention_Num = Add(d1.RecentRetention_Num, d2.RecentRetention_Num),
                RecentRetention_Num_Peds = Add(d1.RecentRetention_Num_Peds, d2.RecentRetention_Num_Peds),
                RecentRetention_Denom = Add(d1.RecentRetention_Denom, d2.RecentRetention_Denom),
                RecentRetention_Denom_Peds = Add(d1.RecentRetention_Denom_Peds, d2.RecentRetention_Denom_Peds),
                DTGUptake_Num = Add(d1.DTGUptake_Num, d2.DTGUptake_Num),
                DTGUptake_Num_Peds = Add(d1.DTGUptake_Num_Peds, d2.DTGUptake_Num_Peds),
                DTGUptake_Denom = Add(d1.DTGUptake_Denom, d2.DTGUptake_Denom),
                DTGUptake_Denom_Peds = Add(d1.DTGUptake_Denom_Peds, d2.DTGUptake_Denom_Peds),
                PediatricART_Num = Add(d1.PediatricART_Num, d2.PediatricART_Num),
                PediatricART_Denom = Add(d1.PediatricART_Denom, d2.PediatricART_Denom),
                IPT_Num = Add(d1.IPT_Num, d2.IPT_Num),
                IPT_Num_Peds = Add(d1.IPT_Num_Peds, d2.IPT_Num_Peds),
                IPT_Denom = Add(d1.IPT_Denom, d2.IPT_Denom),
                IPT_Denom_Peds = Add(d1.IPT_Denom_Peds, d2.IPT_Denom_Peds),
                VLCoverage_Num = Add(d1.VLCoverage_Num, d2.VLCoverage_Num),
                VLCoverage_Num_Peds = Add(d1.VLCoverage_Num_Peds, d2.VLCoverage_Num_Peds),
                VLCoverage_Denom = Add(d1.VLCoverage_Denom, d2.VLCoverage_Denom),
                VLCoverage_Denom_Peds = Add(d1.VLCoverage_Denom_Peds, d2.VLCoverage_Denom_Peds),
                VLSuppression_Num = Add(d1.VLSuppression_Num, d2.VLSuppression_Num),
                VLSuppression_Num_Peds = Add(d1.VLSuppression_Num_Peds, d2.VLSuppression_Num_Peds),
                VLSuppression_Denom = Add(d1.VLSuppression_Denom, d2.VLSuppression_Denom),
                VLSuppression_Denom_Peds = Add(d1.VLSuppression_Denom_Peds, d2.VLSuppression_Denom_Peds),
                VLLessThan50 = Add(d1.VLLessThan50, d2.VLLessThan50),
                VLUndetected = Add(d1.VLUndetected, d2.VLUndetected),
                EAC_Initiation_Rate_Num = Add(d1.EAC_Initiation_Rate_Num, d2.EAC_Initiation_Rate_Num),
                EAC_Initiation_Rate_Denom_50 = Add(d1.EAC_Initiation_Rate_Denom_50, d2.EAC_Initiation_Rate_Denom_50),
                EAC_Initiation_Rate_Denom_1000 = Add(d1.EAC_Initiation_Rate_Denom_1000, d2.EAC_Initiation_Rate_Denom_1000),
                Crude_Resupression_Rate_Den_1000 = Add(d1.Crude_Resupression_Rate_Den_1000, d2.Crude_Resupression_Rate_Den_1000),
                Crude_Resupression_Rate_Den_50 = Add(d1.Crude_Resupression_Rate_Den_50, d2.Crude_Resupression_Rate_Den_50),
                Crude_Resupression_Rate_Num_1000 = Add(d1.Crude_Resupression_Rate_Num_1000, d2.Crude_Resupression_Rate_Num_1000),
                Crude_Resupression_Rate_Num_50 = Add(d1.Crude_Resupression_Rate_Num_50, d2.Crude_Resupression_Rate_Num_50),
                DeathRate_Num = Add(d1.DeathRate_Num, d2.DeathRate_Num),
                DeathRate_Num_Peds = Add(d1.DeathRate_Num_Peds, d2.DeathRate_Num_Peds),
                DeathRate_Denom = Add(d1.DeathRate_Denom, d2.DeathRate_Denom),
                DeathRate_Denom_Peds = Add(d1.DeathRate_Denom_Peds, d2.DeathRate_Denom_Peds),
                TransferRate_Num = Add(d1.TransferRate_Num, d2.TransferRate_Num),
                TransferRate_Num_Peds = Add(d1.TransferRate_Num_Peds, d2.TransferRate_Num_Peds),
                TransferRate_Denom = Add(d1.TransferRate_Denom, d2.TransferRate_Denom),
                TransferRate_Denom_Peds = Add(d1.TransferRate_Denom_Peds, d2.TransferRate_Denom_Peds),
                EarlyRetention_Num = Add(d1.EarlyRetention_Num, d2.EarlyRetention_Num),
                EarlyRetention_Num_Peds = Add(d1.EarlyRetention_Num_Peds, d2.EarlyRetention_Num_Peds),
                EarlyRetention_Denom = Add(d1.EarlyRetention_Denom, d2.EarlyRetention_Denom),
                EarlyRetention_Denom_Peds = Add(d1.EarlyRetention_Denom_Peds, d2.EarlyRetention_Denom_Peds),
                _12moRet_Num = Add(d1._12moRet_Num, d2._12moRet_Num),
                _12moRet_Num_Peds = Add(d1._12moRet_Num_Peds, d2._12moRet_Num_Peds),
                _12moRet_Denom = Add(d1._12moRet_Denom, d2._12moRet_Denom),
                _12moRet_Denom_Peds = Add(d1._12moRet_Denom_Peds, d2._12moRet_Denom_Peds),
                EID2Months_Num = Add(d1.EID2Months_Num, d2.EID2Months_Num),
                EID2Months_Denom = Add(d1.EID2Months_Denom, d2.EID2Months_Denom),
                EID12Months_Num = Add(d1.EID12Months_Num, d2.EID12Months_Num),
                EID12Months_Denom = Add(d1.EID12Months_Denom, d2.EID12Months_Denom)
            };

            //use the region and council names to help with comparison or aggregation
            if (d1.FacilityInfo != null)
            {
                // Fills a blank Region and Council on the input objects themselves from their
                // facility's navigation data. This must run before the comparisons further down
                // read d1.Region and d1.Council, and the inputs stay changed after the call.
                if (String.IsNullOrWhiteSpace(d1.Region)) { d1.Region = d1.FacilityInfo.Region?.Name; }
                if (String.IsNullOrWhiteSpace(d1.Council)) { d1.Council = d1.FacilityInfo.Council?.Name; }
            }

            if (d2.FacilityInfo != null)
            {
                // Same fill for the second operand, which is likewise changed in place.
                if (String.IsNullOrWhiteSpace(d2.Region)) { d2.Region = d2.FacilityInfo.Region?.Name; }
                if (String.IsNullOrWhiteSpace(d2.Council)) { d2.Council = d2.FacilityInfo.Council?.Name; }
            }

            //Handle the management of partially populated properties
            if (d1.FacilityId == d2.FacilityId)
            {
                // Lifted nullable equality treats two null FacilityIds as the same facility, so
                // two rows without facility ids are not flagged as a facility aggregate.
                result.IsAggregateFacilities = false;
                result.FacilityId = d1.FacilityId;
                // The first non-null facility name wins. DATIM_Uid takes the first nonblank value
                // instead.
                result.Facility = d1.Facility ?? d2.Facility;
				result.DATIM_Uid = string.IsNullOrWhiteSpace(d1.DATIM_Uid) ? d2.DATIM_Uid : d1.DATIM_Uid;
                if (result.Facility != null)
                {
                    result.Region = result.Region;
                    result.Council = result.Council;
                }
            }
            else
            {
                // Different facilities leave FacilityId, Facility and DATIM_Uid null in the
                // result.
                result.IsAggregateFacilities = true;
            }

            if (d1.PeriodId == d2.PeriodId)
            {
                // The same rules as for facilities, applied to PeriodId and the Period navigation.
                // Two null PeriodIds also count as the same period.
                result.IsAggregatedPeriods = false;
                result.PeriodId = d1.PeriodId;
                result.Period = d1.Period ?? d2.Period;
            }
            else
            {
                result.IsAggregatedPeriods = true;
            }

            // The lifted > yields false when either date is null, so in that case d2's
            // DateReceived is taken even if it is the null one.
            result.DateReceived = (d1.DateReceived > d2.DateReceived) ? d1.DateReceived : d2.DateReceived;
            //Select the latest DateGenerated, if both values are non-null
            if (d1.DateGenerated != null)
            {
                if (d2.DateGenerated != null)
                {
                    result.DateGenerated = (d1.DateGenerated > d2.DateGenerated) ? d1.DateGenerated : d2.DateGenerated;
                }
                else
                { result.DateGenerated = d1.DateGenerated; }
            }
            else
            {
                // When d1 has no DateGenerated, d2's value is used, even if it is also null.
                result.DateGenerated = d2.DateGenerated;
            }

            // The result carries a Tier only when both inputs have the same non-null tier;
            // otherwise its Tier stays null.
            if (d1.Tier != null && d2.Tier != null && (d1.Tier == d2.Tier))
            {
                result.Tier = d1.Tier;
                result.IsTierAggregate = true;
            }
            else
            {
                result.IsTierAggregate = false;
            }


            // The counters are read through their getters, so a plain row contributes 1 to its own
            // tier. Example: adding rows with Tier 1 and Tier 3 gives Tier1 = 1 and Tier3 = 1,
            // while Tier2 and Tier4 stay null because neither side has a value.
            if (d1.Tier1 != null || d2.Tier1 != null)
            {
                result.Tier1 = d1.Tier1.GetValueOrDefault() + d2.Tier1.GetValueOrDefault();
            }
            if (d1.Tier2 != null || d2.Tier2 != null)
            {
                result.Tier2 = d1.Tier2.GetValueOrDefault() + d2.Tier2.GetValueOrDefault();
            }
            if (d1.Tier3 != null || d2.Tier3 != null)
            {
                result.Tier3 = d1.Tier3.GetValueOrDefault() + d2.Tier3.GetValueOrDefault();
            }
            if (d1.Tier4 != null || d2.Tier4 != null)
            {
                result.Tier4 = d1.Tier4.GetValueOrDefault() + d2.Tier4.GetValueOrDefault();
            }

            // If one side is blank, the other side's value is used. Two values equal ignoring case
            // keep d1's spelling and set the flag. Two different values also keep d1's value but
            // leave the flag false, so the label then names only the first agency.
            if (String.IsNullOrWhiteSpace(d1.Agency))
            {
                result.Agency = d2.Agency;
                result.IsAgencyAggregate = false;
            }
            else if (String.IsNullOrWhiteSpace(d2.Agency))
            {
                result.Agency = d1.Agency;
                result.IsAgencyAggregate = false;
            }
            else if (d1.Agency.Equals(d2.Agency, StringComparison.OrdinalIgnoreCase))
            {
                result.Agency = d1.Agency;
                result.IsAgencyAggregate = true;
            }
            else
            {
                result.IsAgencyAggregate = false;
                result.Agency = d1.Agency;
            }

            // Partner follows the same four-way rule as Agency.
            if (String.IsNullOrWhiteSpace(d1.Partner))
            {
                result.Partner = d2.Partner;
                result.IsPartnerAggregate = false;
            }
            else if (String.IsNullOrWhiteSpace(d2.Partner))
            {
                result.Partner = d1.Partner;
                result.IsPartnerAggregate = false;
            }
            else if (d1.Partner.Equals(d2.Partner, StringComparison.OrdinalIgnoreCase))
            {
                result.Partner = d1.Partner;
                result.IsPartnerAggregate = true;
            }
            else
            {
                result.IsPartnerAggregate = false;
                result.Partner = d1.Partner;
            }


            // Reads the Region values, which may have been filled from FacilityInfo above, then
            // applies the same rule as Agency.
            string region1 = d1.Region;
            string region2 = d2.Region;
            if (String.IsNullOrWhiteSpace(region1))
            {
                result.Region = region2;
                result.IsRegionAggregate = false;
            }
            else if (String.IsNullOrWhiteSpace(region2))
            {
                result.Region = region1;
                result.IsRegionAggregate = false;
            }
            else if (region1.Equals(region2, StringComparison.OrdinalIgnoreCase))
            {
                result.Region = region1;
                result.IsRegionAggregate = true;
            }
            else
            {
                result.IsRegionAggregate = false;
                result.Region = region1;
            }

            // Council follows the same rule, on values that may have been filled from FacilityInfo
            // above.
            string council1 = d1.Council;
            string council2 = d2.Council;
            if (String.IsNullOrWhiteSpace(council1))
            {
                result.Council = council2;
                result.IsCouncilAggregate = false;
            }
            else if (String.IsNullOrWhiteSpace(council2))
            {
                result.Council = council1;
                result.IsCouncilAggregate = false;
            }
            else if (council1.Equals(council2, StringComparison.OrdinalIgnoreCase))
            {
                result.Council = council1;
                result.IsCouncilAggregate = true;
            }
            else
            {
                result.IsCouncilAggregate = false;
                result.Council = council1;
            }


            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds one facility to the counter for the given tier, reading the current value through
        /// the getter. Example: on a row with Tier null, OrganizeTierData(3) stores 1. On a row
        /// with Tier 2 and _Tier2 null, OrganizeTierData(2) reads 1 from the getter and stores 2.
        /// </summary>
        public void OrganizeTierData(int tier)
        {
            switch (tier)
            {
                case 1:
                    Tier1 = (Tier1 ?? 0) + 1;
                    break;
                case 2:
                    Tier2 = (Tier2 ?? 0) + 1;
                    break;
                case 3:
                    Tier3 = (Tier3 ?? 0) + 1;
                    break;
                case 4:
                    Tier4 = (Tier4 ?? 0) + 1;
                    break;
                // Any value outside 1 to 4 leaves every counter unchanged.
                default:
                    break;
            }

        }

        /// <summary>
        /// Decides whether incomingCqiData becomes the latest row for its facility and period by
        /// comparing it with the stored row currently flagged true. It changes only the LatestData
        /// properties of the two objects and does not save, so persisting both changes is left to
        /// the caller's context. SingleOrDefault throws if more than one stored row for the pair is
        /// already flagged true.
        /// </summary>
        public static void SetLatestData(QuickCQIData incomingCqiData, DataModels.Databases.DACDbContext db)
        {
            //Get existing latest data
            QuickCQIData exstData = db.QuickCQIDatas.Where(d => d.FacilityId == incomingCqiData.FacilityId && d.PeriodId == incomingCqiData.PeriodId && d.LatestData == true).SingleOrDefault();
            //Compare the incoming data with the existing data
            if (exstData == null)
            {
                // With no current latest row, the incoming row becomes the latest.
                incomingCqiData.LatestData = true;
                return;
            }
            // When both dates are known and the stored one is older, the stored row is demoted to
            // null and the incoming row is promoted.
            if (exstData.DateGenerated != null && incomingCqiData.DateGenerated != null && exstData.DateGenerated < incomingCqiData.DateGenerated)
            {
                exstData.LatestData = null;
                incomingCqiData.LatestData = true;
                return;
            }
            // When both dates are known and the stored one is equal or newer, the stored row keeps
            // the flag and incomingCqiData.LatestData is left as it was.
            if (exstData.DateGenerated != null && incomingCqiData.DateGenerated != null)
            {
                return;
            }
            // Reached when at least one DateGenerated is null. In that case the incoming row
            // always replaces the stored one as the latest.
            exstData.LatestData = null;
            incomingCqiData.LatestData = true;

        }
        #endregion

    }
}
