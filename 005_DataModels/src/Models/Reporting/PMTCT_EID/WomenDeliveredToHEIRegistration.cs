/*
 * Carries the counts of delivering HIV-positive women and their infants' registration as
 * data-contract members.
 */
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting.PMTCT_EID
{
    /// <summary>
    /// HIV-positive women who delivered in the period and the registration of their infants.
    /// </summary>
    [DataContract]
    public class WomenDeliveredToHEIRegistration : BaseSyncModel
    {
        /// <summary>
        /// Plain ints default to 0, so an unset count goes out as 0; the registration breakdowns
        /// are separate fields that no code here ties to their totals.
        /// </summary>
        [DataMember] public int HIVPosWomenDelivered { get; set; }
        [DataMember] public int HEIRegistered { get; set; }
        [DataMember] public int NotRegistered { get; set; }
        [DataMember] public int RegisteredLessThanOrExactly2MonthsOfAge { get; set; }
        [DataMember] public int RegisteredGreaterThan2MonthsOfAge { get; set; }
        [DataMember] public int NotRegistered_LTF { get; set; }
        [DataMember] public int NotRegistered_Other { get; set; }
        [DataMember] public int RegisteredLessThan7DaysOfAge { get; set; }
        [DataMember] public int Registered7DaysTo2MonthsOfAge { get; set; }
    }
}
