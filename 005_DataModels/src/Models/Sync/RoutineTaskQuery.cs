using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// One report of a routine task: the report class to run (QueryType), the saved query it reads
    /// (Description) and, for generic reports, the table its rows go to.
    /// </summary>
    [DataContract]
    public class RoutineTaskQuery : IdentityModelBase
    {
        [DataMember]
        public int RoutineTaskId { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string Name { get; set; }

        /// <summary>
        /// Name of the report class in the service's Reports namespace.
        /// </summary>
        [DataMember, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string QueryType { get; set; }

        /// <summary>
        /// Name of the saved query the report runs.
        /// </summary>
        [DataMember, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH)]
        public string Description { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string TableName { get; set; }

        /// <summary>
        /// JSON parameters of the report.
        /// </summary>
        [DataMember]
        public string Param { get; set; }

        /// <summary>
        /// True when earlier rows of the facility are removed from TableName before new ones go in.
        /// </summary>
        [DataMember]
        public bool? DeleteOldData { get; set; }
    }
}
