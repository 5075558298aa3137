using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// The registration status of a facility, as the HFR list names it.
    /// </summary>
    [DataContract]
    public class RegistrationStatus : UniqueNameBasedModel
    {
        /// <summary>
        /// The statuses seeded into every database. None is built into this version: each status is
        /// added as the HFR list brings it.
        /// </summary>
        public static RegistrationStatus[] GetKnownRegistrationStatuses()
        {
            return new RegistrationStatus[0];
        }
    }
}
