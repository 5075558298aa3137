/*
 * Entity for one connected installation, keyed by the hub connection id string rather than by a
 * generated number, so each live connection is one row. The facility link is optional, and the
 * code code, signature and three version strings are all optional and capped in length.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Administration;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// A facility installation connected to the server, with the versions it runs and its signature.
    /// </summary>
    [DataContract]
    public class ActiveUserSession : ModelBase
    {
        /// <summary>
        /// The id of the installation's hub connection.
        /// </summary>
        [Key, DataMember, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string ConnectionId { get; set; }

        /// <summary>
        /// Nullable, so a session can be stored before or without a facility. ForeignKey ties this
        /// column to the Facility navigation property below.
        /// </summary>
        [DataMember, ForeignKey("Facility")]
        public int? FacilityId { get; set; }
        /// <summary>
        /// It has no DataMember, so only FacilityId goes out with the data contract.
        /// </summary>
        public virtual Facility Facility { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string HFRCode { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_LONG)]
        public string FacilitySignature { get; set; }

        /// <summary>
        /// Mapped to the LastActiveDateTime column, so renaming the property keeps the stored
        /// column name.
        /// </summary>
        [DataMember, Column("LastActiveDateTime")]
        public DateTime? LastActivityDate { get; set; }

        /// <summary>
        /// None of the version strings is Required, so an installation can report only some of
        /// them.
        /// </summary>
        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string AnalyticsVersion { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string TELBEZO2Version { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string AppVersion { get; set; }
    }
}
