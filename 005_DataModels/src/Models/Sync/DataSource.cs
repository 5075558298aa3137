using System.Runtime.Serialization;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// The source a synchronised CQI record was extracted from.
    /// </summary>
    [DataContract]
    public class DataSource : UniqueNameDescriptionBasedModel
    {
    }
}
