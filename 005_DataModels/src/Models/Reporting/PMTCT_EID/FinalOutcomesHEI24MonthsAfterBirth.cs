/*
 * Carries the 24-month final outcome counts for HIV-exposed infants as data-contract members.
 */
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting.PMTCT_EID
{
    /// <summary>
    /// Final outcomes of HIV-exposed infants 24 months after birth.
    /// </summary>
    [DataContract]
    public class FinalOutcomesHEI24MonthsAfterBirth : BaseSyncModel
    {
        /// <summary>
        /// Plain ints default to 0, so an unset count goes out as 0; the documented and
        /// undocumented breakdowns are separate fields that no code here ties to their totals.
        /// </summary>
        [DataMember] public int Reached24MonthsOfAge { get; set; }
        [DataMember] public int DocumentedFO { get; set; }
        [DataMember] public int UndocumentedFO { get; set; }
        [DataMember] public int DocumentedFO_Pos { get; set; }
        [DataMember] public int DocumentedFO_Neg { get; set; }
        [DataMember] public int DocumentedFO_Die { get; set; }
        [DataMember] public int UndocumentedFO_LTF { get; set; }
        [DataMember] public int UndocumentedFO_Unknown_Stat { get; set; }
        [DataMember] public int DocumentedFO_POS_OnART { get; set; }
        [DataMember] public int DocumentedFO_POS_NotOnART { get; set; }
    }
}
