using System.Runtime.Serialization;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// A kind of task the server schedules for connected hubs. The rows come from the server; no
    /// type is built into this version, so seeding adds none.
    /// </summary>
    [DataContract]
    public class ScheduledTaskType : UniqueNameDescriptionBasedModel
    {
        public static ScheduledTaskType[] GetScheduledTaskTypes()
        {
            return new ScheduledTaskType[0];
        }
    }
}
