/*
 * Flat result row with no mapping attributes or logic: one row per period and grouping. Most
 * indicators come as _Num and _Denom count pairs, often with _Peds variants. A few are single
 * counts, such as TX_NEW and TX_CURR_30. Properties are listed alphabetically.
 */
using System;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// CQI indicator totals summarised for one period at national, partner, region or council level.
    /// </summary>
    public class CQIDataSummarizedOutput
    {
        /// <summary>
        /// Agency, Council, Partner and Region are plain strings naming the group a row sums, not
        /// foreign keys.
        /// </summary>
        public string Agency { get; set; }
        /// <summary>
        /// A ratio is carried as separate numerator and denominator counts, and a reader divides
        /// them itself. Num 45 and Denom 50 give 0.9, but only after a cast, because int 45 / int
        /// 50 is 0. Null means no value, which is distinct from 0.
        /// </summary>
        public int? AppointmentAdherence_Denom { get; set; }
        public int? AppointmentAdherence_Denom_Peds { get; set; }
        public int? AppointmentAdherence_Num { get; set; }
        public int? AppointmentAdherence_Num_Peds { get; set; }
        /// <summary>
        /// Non-nullable, unlike the indicator counts, so every row carries a site count.
        /// </summary>
        public int Contributing_Sites { get; set; }
        public string Council { get; set; }
        public int? DTGUptake_Denom { get; set; }
        public int? DTGUptake_Denom_Peds { get; set; }
        public int? DTGUptake_Num { get; set; }
        public int? DTGUptake_Num_Peds { get; set; }
        public int? DeathRate_Denom { get; set; }
        public int? DeathRate_Denom_Peds { get; set; }
        public int? DeathRate_Num { get; set; }
        public int? DeathRate_Num_Peds { get; set; }
        public int? EID12Months_Denom { get; set; }
        public int? EID12Months_Num { get; set; }
        public int? EID2Months_Denom { get; set; }
        public int? EID2Months_Num { get; set; }
        public int? EarlyRetention_Denom { get; set; }
        public int? EarlyRetention_Denom_Peds { get; set; }
        public int? EarlyRetention_Num { get; set; }
        public int? EarlyRetention_Num_Peds { get; set; }
        public int? IPT_Denom { get; set; }
        public int? IPT_Denom_Peds { get; set; }
        public int? IPT_Num { get; set; }
        public int? IPT_Num_Peds { get; set; }
        public string Partner { get; set; }
        public int? PediatricART_Denom { get; set; }
        public int? PediatricART_Num { get; set; }
        /// <summary>
        /// PeriodEndDate and PeriodId are non-nullable, so every row belongs to exactly one period.
        /// </summary>
        public DateTime PeriodEndDate { get; set; }
        public int PeriodId { get; set; }
        public int? RecentRetention_Denom { get; set; }
        public int? RecentRetention_Denom_Peds { get; set; }
        public int? RecentRetention_Num { get; set; }
        public int? RecentRetention_Num_Peds { get; set; }
        public string Region { get; set; }
        public int? SDI_Denom { get; set; }
        public int? SDI_Denom_Peds { get; set; }
        public int? SDI_Num { get; set; }
        public int? SDI_Num_Peds { get; set; }
        /// <summary>
        /// TX_CURR_30 and TX_CURR_90 are single counts, each with a Peds variant, rather than
        /// numerator and denominator pairs.
        /// </summary>
        public int? TX_CURR_30 { get; set; }
        public int? TX_CURR_30_Peds { get; set; }
        public int? TX_CURR_90 { get; set; }
        public int? TX_CURR_90_Peds { get; set; }
        public int? TX_CURR_DataQuality_Denom { get; set; }
        public int? TX_CURR_DataQuality_Num { get; set; }
        /// <summary>
        /// TX_NEW comes with female-adult, male-adult and Peds breakdowns in their own columns;
        /// nothing here adds them up or checks them against the total.
        /// </summary>
        public int? TX_NEW { get; set; }
        public int? TX_NEW_FemaleAdults { get; set; }
        public int? TX_NEW_MaleAdults { get; set; }
        public int? TX_NEW_Peds { get; set; }
        public int? TransferRate_Denom { get; set; }
        public int? TransferRate_Denom_Peds { get; set; }
        public int? TransferRate_Num { get; set; }
        public int? TransferRate_Num_Peds { get; set; }
        public int? VLCoverage_Denom { get; set; }
        public int? VLCoverage_Denom_Peds { get; set; }
        public int? VLCoverage_Num { get; set; }
        public int? VLCoverage_Num_Peds { get; set; }
        public int? VLLessThan50 { get; set; }
        public int? VLSuppression_Denom { get; set; }
        public int? VLSuppression_Denom_Peds { get; set; }
        public int? VLSuppression_Num { get; set; }
        public int? VLSuppression_Num_Peds { get; set; }
        public int? VLUndetected { get; set; }
        /// <summary>
        /// This denominator is double? while its numerator and every other count is int?. Num 45
        /// divided by this 50.0 gives 0.9 with no cast.
        /// </summary>
        public double? VisitDataQuality_Denom { get; set; }
        public int? VisitDataQuality_Num { get; set; }
        /// <summary>
        /// The leading underscore is there because a C# identifier cannot begin with a digit. The
        /// same applies to _3MMD and _6MMD.
        /// </summary>
        public int? _12moRet_Denom { get; set; }
        public int? _12moRet_Denom_Peds { get; set; }
        public int? _12moRet_Num { get; set; }
        public int? _12moRet_Num_Peds { get; set; }
        public int? _3MMD_Denom { get; set; }
        public int? _3MMD_Denom_Peds { get; set; }
        public int? _3MMD_Num { get; set; }
        public int? _3MMD_Num_Peds { get; set; }
        public int? _6MMD_Denom { get; set; }
        public int? _6MMD_Denom_Peds { get; set; }
        public int? _6MMD_Num { get; set; }
        public int? _6MMD_Num_Peds { get; set; }
    }
}
