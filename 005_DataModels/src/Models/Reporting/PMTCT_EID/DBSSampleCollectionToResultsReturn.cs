/*
 * Carries the period's DBS sample and result turnaround counts as data-contract members.
 */
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting.PMTCT_EID
{
    /// <summary>
    /// DBS samples collected in the period, how fast results came back and whether they reached the caregiver.
    /// </summary>
    [DataContract]
    public class DBSSampleCollectionToResultsReturn : BaseSyncModel
    {
        /// <summary>
        /// The counts are non-nullable ints, so a field never set serializes as 0 rather than being
        /// absent.
        /// </summary>
        [DataMember] public int SamplesCollected { get; set; }
        [DataMember] public int ResultsReceived { get; set; }
        [DataMember] public int ResultsNotReceived { get; set; }
        /// <summary>
        /// The turnaround splits and caregiver splits are independent properties; nothing here
        /// checks that they add up to ResultsReceived.
        /// </summary>
        [DataMember] public int ResultsReceivedLessThanOrExactly2Weeks { get; set; }
        [DataMember] public int ResultsReceivedMoreThan2Weeks { get; set; }
        [DataMember] public int ResultsReceivedMoreThan1Month { get; set; }
        [DataMember] public int ResultsReceivedLessThanOrExactly1Month { get; set; }
        [DataMember] public int ResultsGivenToCaregiver { get; set; }
        [DataMember] public int ResultsNotGivenToCaregiver { get; set; }
        [DataMember] public int ResultsGivenToCaregiverPOS { get; set; }
        [DataMember] public int ResultsGivenToCaregiverNEG { get; set; }
        [DataMember] public int ResultsNotGivenToCaregiverPos { get; set; }
        [DataMember] public int ResultsNotGivenToCaregiverNeg { get; set; }
    }
}
