/*
 * Holds a routine task's CQI indicator counts for a facility and period and lets results be summed
 * with +. A static reflection scan picks the indicator properties once. The operator adds those
 * properties in pairs through Add, keeps identity fields only where both sides agree, and counts
 * facilities per tier in Tier1 to Tier4. Each tier counter is derived from Tier until a sum or
 * OrganizeTierData stores a value, which then takes over; the counters are not mapped to the
 * database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// The CQI indicators a routine task produced for one facility and period: those of QuickCQIData
    /// that its table holds or the site performance reports read.
    /// </summary>
    [DataContract]
    public class TaskResultsCQIData : PeriodicTaskResults
    {
        /// <summary>
        /// The indicator counts, which the + operator sums.
        /// </summary>
        private static readonly PropertyInfo[] IndicatorProperties = typeof(TaskResultsCQIData)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(p => p.GetSetMethod() != null && !p.Name.StartsWith(nameof(Tier))
                && (p.PropertyType == typeof(int?) || p.PropertyType == typeof(double?)))
            .ToArray();

        /// <summary>
        /// Strings, so the indicator scan skips them; + takes each from d1 unless it is null or
        /// whitespace, else from d2.
        /// </summary>
        [DataMember, StringLength(250)]
        public string Agency { get; set; }

        [DataMember, StringLength(250)]
        public string Partner { get; set; }

        [DataMember, StringLength(250)]
        public string Region { get; set; }

        [DataMember, StringLength(250)]
        public string Council { get; set; }

        [DataMember, StringLength(50)]
        public string DatimUid { get; set; }

        /// <summary>
        /// Its name starts with the excluded prefix, so it is not summed; + keeps it only when both
        /// sides hold the same non-null tier.
        /// </summary>
        [DataMember]
        public int? Tier { get; set; }

        /// <summary>
        /// These are what the static scan collects: public, declared here, with a public setter,
        /// typed int? or double?, and not named Tier-something. A new count of either type joins
        /// the sum automatically; a string or plain int would not.
        /// </summary>
        [DataMember] public int? TX_CURR_30 { get; set; }
        [DataMember] public int? TX_NEW { get; set; }
        [DataMember] public int? VisitDataQuality_Num { get; set; }
        /// <summary>
        /// The one double? indicator; + combines it through the double? overload of Add.
        /// </summary>
        [DataMember] public double? VisitDataQuality_Denom { get; set; }
        [DataMember] public int? TX_CURR_DataQuality_Num { get; set; }
        [DataMember] public int? TX_CURR_DataQuality_Denom { get; set; }
        [DataMember] public int? SDI_Num { get; set; }
        [DataMember] public int? SDI_Denom { get; set; }
        [DataMember] public int? _3MMD_Num { get; set; }
        [DataMember] public int? _3MMD_Denom { get; set; }
        [DataMember] public int? _6MMD_Num { get; set; }
        [DataMember] public int? _6MMD_Denom { get; set; }
        [DataMember] public int? AppointmentAdherence_Num { get; set; }
        [DataMember] public int? AppointmentAdherence_Denom { get; set; }
        [DataMember] public int? RecentRetention_Num { get; set; }
        [DataMember] public int? RecentRetention_Denom { get; set; }
        [DataMember] public int? DTGUptake_Num { get; set; }
        [DataMember] public int? DTGUptake_Denom { get; set; }
        [DataMember] public int? PediatricART_Num { get; set; }
        [DataMember] public int? PediatricART_Denom { get; set; }
        [DataMember] public int? IPT_Num { get; set; }
        [DataMember] public int? IPT_Denom { get; set; }
        [DataMember] public int? VLCoverage_Num { get; set; }
        [DataMember] public int? VLCoverage_Denom { get; set; }
        [DataMember] public int? VLSuppression_Num { get; set; }
        [DataMember] public int? VLSuppression_Denom { get; set; }
        [DataMember] public int? VLLessThan50 { get; set; }
        [DataMember] public int? VLUndetected { get; set; }
        [DataMember] public int? EAC_Initiation_Rate_Denom_50 { get; set; }
        [DataMember] public int? EAC_Initiation_Rate_Denom_1000 { get; set; }
        [DataMember] public int? EarlyRetention_Num { get; set; }
        [DataMember] public int? EarlyRetention_Num_Peds { get; set; }
        [DataMember] public int? EarlyRetention_Denom { get; set; }
        [DataMember] public int? EarlyRetention_Denom_Peds { get; set; }
        [DataMember] public int? TX_NEW_FemaleAdults { get; set; }
        [DataMember] public int? TX_NEW_MaleAdults { get; set; }
        [DataMember] public int? Crude_Resupression_Rate_Num_50 { get; set; }
        [DataMember] public int? Crude_Resupression_Rate_Den_50 { get; set; }
        [DataMember] public int? Crude_Resupression_Rate_Num_1000 { get; set; }
        [DataMember] public int? Crude_Resupression_Rate_Den_1000 { get; set; }
        [DataMember] public int? TransferRate_Num { get; set; }
        [DataMember] public int? TransferRate_Num_Peds { get; set; }
        [DataMember] public int? TransferRate_Denom { get; set; }
        [DataMember] public int? TransferRate_Denom_Peds { get; set; }
        [DataMember] public int? DeathRate_Num { get; set; }
        [DataMember] public int? DeathRate_Num_Peds { get; set; }
        [DataMember] public int? DeathRate_Denom { get; set; }
        [DataMember] public int? DeathRate_Denom_Peds { get; set; }
        [DataMember] public int? _12moRet_Num { get; set; }
        [DataMember] public int? _12moRet_Num_Peds { get; set; }
        [DataMember] public int? _12moRet_Denom { get; set; }
        [DataMember] public int? _12moRet_Denom_Peds { get; set; }
        [DataMember] public int? EID2Months_Num { get; set; }
        [DataMember] public int? EID2Months_Denom { get; set; }
        [DataMember] public int? EID12Months_Num { get; set; }
        [DataMember] public int? EID12Months_Denom { get; set; }

        /// <summary>
        /// Tier1..Tier4 count the facilities per tier in a summed record; a single record counts
        /// itself in its own tier.
        /// </summary>
        private int? _Tier1;
        [NotMapped]
        public int? Tier1
        {
            // While _Tier1 is unset the count is derived: 1 when Tier is 1, null otherwise; once a
            // value is stored it wins even if Tier differs, and only the operator and
            // OrganizeTierData can store one.
            get { return _Tier1 == null ? (Tier == 1 ? 1 : default(int?)) : _Tier1; }
            private set { _Tier1 = value; }
        }

        private int? _Tier2;
        [NotMapped]
        public int? Tier2
        {
            // Same rule as Tier1, for tier 2; Tier3 and Tier4 follow it too.
            get { return _Tier2 == null ? (Tier == 2 ? 1 : default(int?)) : _Tier2; }
            private set { _Tier2 = value; }
        }

        private int? _Tier3;
        [NotMapped]
        public int? Tier3
        {
            get { return _Tier3 == null ? (Tier == 3 ? 1 : default(int?)) : _Tier3; }
            private set { _Tier3 = value; }
        }

        private int? _Tier4;
        [NotMapped]
        public int? Tier4
        {
            get { return _Tier4 == null ? (Tier == 4 ? 1 : default(int?)) : _Tier4; }
            private set { _Tier4 = value; }
        }

        /// <summary>
        /// Sums two results indicator by indicator, like QuickCQIData's operator. A null operand
        /// gives the other one itself. Facility, period and tier are kept when both sides share them;
        /// Agency, Partner, Region and Council come from d1 unless blank.
        /// </summary>
        public static TaskResultsCQIData operator +(TaskResultsCQIData d1, TaskResultsCQIData d2)
        {
            // A null side returns the other object itself, not a copy, so changing the result
            // changes that operand; two nulls give null.
            if (d1 == null) { return d2; }
            if (d2 == null) { return d1; }

            // The sum is a new instance; anything not copied below, such as the facility when the
            // two sides differ, keeps its default.
            TaskResultsCQIData result = new TaskResultsCQIData();
            foreach (PropertyInfo property in IndicatorProperties)
            {
                // Each indicator is read from both sides and combined through the Add overload for
                // its type; the casts hold because the scan admits only int? and double?.
                if (property.PropertyType == typeof(int?))
                    property.SetValue(result, Add((int?)property.GetValue(d1), (int?)property.GetValue(d2)));
                else
                    property.SetValue(result, Add((double?)property.GetValue(d1), (double?)property.GetValue(d2)));
            }

            // Identity fields carry over only when both sides share the facility; a sum across
            // facilities leaves FacilityId, Facility and DatimUid unset.
            if (d1.FacilityId == d2.FacilityId)
            {
                result.FacilityId = d1.FacilityId;
                result.Facility = d1.Facility ?? d2.Facility;
                // DatimUid falls back to d2's when d1's is blank, not only when it is null.
                result.DatimUid = string.IsNullOrWhiteSpace(d1.DatimUid) ? d2.DatimUid : d1.DatimUid;
            }
            // The same holds for the period: summing across periods leaves PeriodId and Period at
            // their defaults.
            if (d1.PeriodId == d2.PeriodId)
            {
                result.PeriodId = d1.PeriodId;
                result.Period = d1.Period ?? d2.Period;
            }
            // The later DateReceived wins; on a tie, or whenever the comparison is not true, d2's
            // is taken.
            result.DateReceived = (d1.DateReceived > d2.DateReceived) ? d1.DateReceived : d2.DateReceived;
            // d2's value is used when d1's is null or d2's is later, otherwise d1's, so a tie
            // keeps d1's.
            result.DateGenerated = (d1.DateGenerated == null || d2.DateGenerated > d1.DateGenerated) ? d2.DateGenerated : d1.DateGenerated;

            if (d1.Tier != null && d1.Tier == d2.Tier)
            {
                result.Tier = d1.Tier;
            }
            // A tier counter is summed when either side has one, with a missing side counting as
            // 0. Adding two Tier 1 records gives Tier1 = 2 and Tier = 1; adding a Tier 2 record to
            // that gives Tier1 = 2, Tier2 = 1 and Tier null.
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

            result.Agency = string.IsNullOrWhiteSpace(d1.Agency) ? d2.Agency : d1.Agency;
            result.Partner = string.IsNullOrWhiteSpace(d1.Partner) ? d2.Partner : d1.Partner;
            result.Region = string.IsNullOrWhiteSpace(d1.Region) ? d2.Region : d1.Region;
            result.Council = string.IsNullOrWhiteSpace(d1.Council) ? d2.Council : d1.Council;

            return result;
        }

        /// <summary>
        /// Adds one to the counter for tier, starting from what its getter returns now, or 0 when
        /// that is null; a tier outside 1 to 4 changes nothing.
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
                default:
                    break;
            }
        }
    }
}
