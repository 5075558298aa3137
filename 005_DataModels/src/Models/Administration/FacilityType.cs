using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// The kind of a facility (hospital, dispensary...), as the HFR list names it.
    /// </summary>
    [DataContract]
    public class FacilityType : UniqueNameBasedModel
    {
    }
}
