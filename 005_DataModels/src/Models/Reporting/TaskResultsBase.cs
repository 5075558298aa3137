using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Administration;
using DataModels.Models.Sync;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// Results of a task for one facility, keyed to the facility and optionally to a routine task.
    /// </summary>
    [DataContract]
    public class TaskResultsBase : IdentityModelBase
    {
        [DataMember]
        [ForeignKey("Facility")]
        public int FacilityId { get; set; }

        public virtual Facility Facility { get; set; }

        [DataMember]
        [ForeignKey("RoutineTask")]
        public int? TaskId { get; set; }

        public virtual RoutineTask RoutineTask { get; set; }

        [DataMember]
        [DisplayName("Date Generated")]
        public DateTime? DateGenerated { get; set; }
        
        [DataMember]
        [DisplayName("Date Received")]
        public DateTime DateReceived { get; set; }

        /// <summary>
        /// Unique index: at most one result row may point at a given sync record. The migrated
        /// column (OrganizeRoutineTasks) takes no null, and the report loaders read its value.
        /// </summary>
        [DataMember]
        [Index(IsUnique=true)]
        [ForeignKey("TaskResultsMetadata")]
        public int? TaskResultsMetadataId { get; set; }

        public virtual PendingSync TaskResultsMetadata { get; set; }
    }
}
