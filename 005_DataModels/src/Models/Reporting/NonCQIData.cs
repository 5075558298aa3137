/*
 * Every count here is nullable, so an absent figure stays distinct from zero, and each is a data
 * member, so all of them take part in serialization.
 */
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// The non-CQI monthly counts of a facility: TELBEZO/PMD client matching and the TB cascade.
    /// </summary>
    [DataContract]
    public class NonCQIData : BaseSyncModel
    {
        /// <summary>
        /// Four views of how the two client lists overlap: in both, in either, and in each one
        /// alone.
        /// </summary>
        [DataMember] public int? ClientsInTelbezoAndPmd { get; set; }
        [DataMember] public int? ClientsInTelbezoOrPmd { get; set; }
        [DataMember] public int? ClientsInPmdOnly { get; set; }
        [DataMember] public int? ClientsInTelbezoOnly { get; set; }

        [DataMember] public int? CareCurr { get; set; }
        [DataMember] public int? TBScreened { get; set; }
        [DataMember] public int? ScreenedTBNegative { get; set; }
        [DataMember] public int? PresumptiveTB { get; set; }
        [DataMember] public int? InitiatedIPT { get; set; }
        [DataMember] public int? TestedTB { get; set; }
        [DataMember] public int? EverCompletedTPT { get; set; }
        [DataMember] public int? TBPositive { get; set; }
        [DataMember] public int? InitiatedTBTreatment { get; set; }
    }
}
