/*
 * Abstract base that adds audit columns to an entity: the ids of the creating and last updating
 * users, each a 128-character foreign key to a User navigation, and the creation and update dates.
 * The creator and creation date are required. The update pair is nullable.
 */
using DataModels.Models.Users.AspNetMembership;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    public abstract class AuditableRecord : IdentityModelBase
    {

        /// <summary>
        /// Required plus a length of 128 means every row must name a creator. ForeignKey binds this
        /// column to the CreatedByUser navigation below.
        /// </summary>
        [Required]
        [StringLength(128)]
        [ForeignKey("CreatedByUser")]
        [DataMember]
        [ScaffoldColumn(false)]
        public string CreatedByUserId { get; set; }
        [XmlIgnore]
        [IgnoreDataMember]
        [ScaffoldColumn(false)]
        [DataMember]
        public User CreatedByUser { get; set; }


        /// <summary>
        /// Unlike the creator id, this has no Required, so it can hold null, as DateUpdated can.
        /// </summary>
        [StringLength(128)]
        [ForeignKey("UpdatedByUser")]
        [DataMember]
        [ScaffoldColumn(false)]
        public string UpdatedByUserId { get; set; }
        [XmlIgnore]
        [IgnoreDataMember]
        [ScaffoldColumn(false)]
        public User UpdatedByUser { get; set; }



        [DataMember]
        [ScaffoldColumn(false)]
        public DateTime DateCreated { get; set; }
        [DataMember]
        [ScaffoldColumn(false)]
        public DateTime? DateUpdated { get; set; }
    }

}
