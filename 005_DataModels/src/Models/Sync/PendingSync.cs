/*
 * Data-contract record for an upload task tied to one extracted data row. It inherits the
 * facility, period and date key and the version fields. It adds task and resource ids, resource
 * location, content type, elapsed time, upload date and an Organized flag.
 */
using DataModels.Models.Reporting;
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace DataModels.Models.Sync
{
    [DataContract]
    public class PendingSync : AutoExtractedData
    {
        [DataMember]
        [StringLength(250)]
        public string TaskId { get; set; }

        [DataMember]
        [StringLength(250)]
        public string ResourceId { get; set; }

        [DataMember]
        [StringLength(250)]
        public string ResourceLocation { get; set; }

        [DataMember]
        [StringLength(250)]
        public string ContentType { get; set; }

        /// <summary>
        /// Non-nullable, so it stays 0 when never set.
        /// </summary>
        [DataMember]
        public int EllapsedMilliseconds { get; set; }

        [DataMember]
        public DateTime? DateUploaded { get; set; }

        /// <summary>
        /// Nullable flag, so null, true and false are three distinct stored states.
        /// </summary>
        [DataMember]
        public bool? Organized { get; set; }
    }
}
