using System.Runtime.Serialization;

namespace DataModels.Models.Reporting.PMTCT_EID
{
    /// <summary>
    /// HIV-exposed infants reaching 2 months in the period and whether their DBS sample was collected by then.
    /// </summary>
    [DataContract]
    public class DBSCollection2Month : BaseSyncModel
    {
        [DataMember] public int HEIAttaining2MoOfAge { get; set; }
        [DataMember] public int CollectedLessThanOrExactly2MonthsOfAge { get; set; }
        [DataMember] public int NotCollectedLessThanOrExactly2MonthsOfAge { get; set; }
        [DataMember] public int DiedPriorToCollection { get; set; }
    }
}
