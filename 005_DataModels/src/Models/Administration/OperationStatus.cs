using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// Whether a facility operates, as the HFR list names it.
    /// </summary>
    [DataContract]
    public class OperationStatus : UniqueNameBasedModel
    {
    }
}
