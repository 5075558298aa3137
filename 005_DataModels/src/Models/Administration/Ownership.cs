using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// Who owns a facility, as the HFR list names it.
    /// </summary>
    [DataContract]
    public class Ownership : UniqueNameBasedModel
    {
    }
}
