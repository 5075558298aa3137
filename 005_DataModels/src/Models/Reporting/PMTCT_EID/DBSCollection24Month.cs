using System.Runtime.Serialization;

namespace DataModels.Models.Reporting.PMTCT_EID
{
    /// <summary>
    /// HIV-exposed infants reaching 24 months in the period and when their DBS sample was collected.
    /// </summary>
    [DataContract]
    public class DBSCollection24Month : BaseSyncModel
    {
        [DataMember] public int Reached24MonthsOfAge { get; set; }
        [DataMember] public int CollectedLessThanOrExactly2MonthsOfAge { get; set; }
        [DataMember] public int Collected2To12MonthsOfAge { get; set; }
        [DataMember] public int NotCollected { get; set; }
        [DataMember] public int DiedPriorToCollecting { get; set; }
    }
}
