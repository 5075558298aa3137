using System.Runtime.Serialization;

namespace DataModels.Models.Configurations
{
    /// <summary>
    /// A facility-mode installation's registration as the server keeps it; the client sends it as
    /// JSON and receives it back.
    /// </summary>
    [DataContract]
    public class FacilityModeConfiguration : IdentityModelBase
    {
    }
}
