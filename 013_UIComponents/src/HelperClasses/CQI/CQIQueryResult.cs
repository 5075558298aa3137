/*
 * A flat data record holding one location's quality metrics for a single reporting period. It
 * carries who and where (agency, partner, region, council), which period, and many nullable
 * counts. Most metrics come as `_Num`/`_Denom` pairs, many with a `_Peds` twin, so a rate can be
 * worked out as numerator over denominator. No calculation happens here.
 */
namespace UIComponents.HelperClasses.CQI
{
    using System;

    /// <summary>
    /// Has only auto-properties and no constructor logic, so every value is whatever the code
    /// filling it assigns. Unset nullable metrics stay null, not zero.
    /// </summary>
    public class CQIQueryResult
    {
        public string Agency { get; set; }

        public string Partner { get; set; }

        public string Region { get; set; }

        public string Council { get; set; }

        /// <summary>
        /// `PeriodEndDate` and `PeriodId` describe the same period in two forms. Nothing here
        /// checks that they agree.
        /// </summary>
        public DateTime PeriodEndDate { get; set; }

        public int PeriodId { get; set; }

        /// <summary>
        /// This is a plain `int`, not nullable, so a record with no value reads as 0 rather than
        /// null.
        /// </summary>
        public int Contributing_Sites { get; set; }

        /// <summary>
        /// From here on, metrics are `int?`, so null ("not reported") can be told apart from a
        /// reported zero.
        /// </summary>
        public int? TX_CURR_30 { get; set; }

        public int? TX_CURR_30_Peds { get; set; }

        public int? TX_CURR_90 { get; set; }

        public int? TX_CURR_90_Peds { get; set; }

        public int? TX_NEW { get; set; }

        public int? TX_NEW_MaleAdults { get; set; }

        public int? TX_NEW_FemaleAdults { get; set; }

        public int? TX_NEW_Peds { get; set; }

        public int? VisitDataQuality_Num { get; set; }

        /// <summary>
        /// This denominator is `double?` while its numerator and every other metric are `int?`.
        /// Code that pairs them must allow for the mixed types.
        /// </summary>
        public double? VisitDataQuality_Denom { get; set; }

        public int? TX_Curr_DataQuality_Num { get; set; }

        public int? TX_CURR_DataQuality_Denom { get; set; }

        public int? SDI_Num { get; set; }

        public int? SDI_Denom { get; set; }

        public int? SDI_Num_Peds { get; set; }

        public int? SDI_Denom_Peds { get; set; }

        /// <summary>
        /// The leading underscore is there because a C# identifier cannot begin with a digit. It is
        /// not part of the metric's name.
        /// </summary>
        public int? _3MMD_Num { get; set; }

        public int? _3MMD_Denom { get; set; }

        public int? _3MMD_Num_Peds { get; set; }

        public int? _3MMD_Denom_Peds { get; set; }

        public int? _6MMD_Num { get; set; }

        public int? _6MMD_Denom { get; set; }

        public int? _6MMD_Num_Peds { get; set; }

        public int? _6MMD_Denom_Peds { get; set; }

        public int? AppointmentAdherence_Num { get; set; }

        public int? AppointmentAdherence_Denom { get; set; }

        public int? AppointmentAdherence_Num_Peds { get; set; }

        public int? AppointmentAdherence_Denom_Peds { get; set; }

        public int? RecentRetention_Num { get; set; }

        public int? RecentRetention_Denom { get; set; }

        public int? RecentRetention_Num_Peds { get; set; }

        public int? RecentRetention_Denom_Peds { get; set; }

        public int? DTGUptake_Num { get; set; }

        public int? DTGUptake_Denom { get; set; }

        public int? DTGUptake_Num_Peds { get; set; }

        public int? DTGUptake_Denom_Peds { get; set; }

        /// <summary>
        /// This pair has no `_Peds` twin, unlike most pairs above and below it.
        /// </summary>
        public int? PediatricART_Num { get; set; }

        public int? PediatricART_Denom { get; set; }

        public int? IPT_Num { get; set; }

        public int? IPT_Denom { get; set; }

        public int? IPT_Num_Peds { get; set; }

        public int? IPT_Denom_Peds { get; set; }

        public int? VLCoverage_Num { get; set; }

        public int? VLCoverage_Denom { get; set; }

        public int? VLCoverage_Num_Peds { get; set; }

        public int? VLCoverage_Denom_Peds { get; set; }

        public int? VLSuppression_Num { get; set; }

        public int? VLSuppression_Denom { get; set; }

        public int? VLSuppression_Num_Peds { get; set; }

        public int? VLSuppression_Denom_Peds { get; set; }

        public int? EarlyRetention_Num { get; set; }

        public int? EarlyRetention_Denom { get; set; }

        public int? EarlyRetention_Num_Peds { get; set; }

        public int? EarlyRetention_Denom_Peds { get; set; }

        public int? TransferRate_Num { get; set; }

        public int? TransferRate_Denom { get; set; }

        public int? TransferRate_Num_Peds { get; set; }

        public int? TransferRate_Denom_Peds { get; set; }

        public int? DeathRate_Num { get; set; }

        public int? DeathRate_Denom { get; set; }

        public int? DeathRate_Num_Peds { get; set; }

        public int? DeathRate_Denom_Peds { get; set; }

        public int? _12moRet_Num { get; set; }

        public int? _12moRet_Denom { get; set; }

        public int? _12moRet_Num_Peds { get; set; }

        public int? _12moRet_Denom_Peds { get; set; }

        /// <summary>
        /// These two pairs have no `_Peds` variants.
        /// </summary>
        public int? EID2Months_Num { get; set; }

        public int? EID2Months_Denom { get; set; }

        public int? EID12Months_Num { get; set; }

        public int? EID12Months_Denom { get; set; }

        /// <summary>
        /// These two are single counts, with no numerator/denominator pair.
        /// </summary>
        public int? VLLessThan50 { get; set; }

        public int? VLUndetected { get; set; }
    }
}
