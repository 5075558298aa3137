/*
 * Base for uniquely named, described entities that also record who created and last updated them,
 * and when, through user foreign keys and timestamp columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DataModels.Models.Users.AspNetMembership;

namespace DataModels
{
    public abstract class AuditableUniqueNameDescriptionBasedModel : UniqueNameDescriptionBasedModel
    {
        #region relationships

        /// <summary>
        /// Holds the user key. The ForeignKey attribute ties it to the CreatedByUser navigation so
        /// both refer to one column, which is limited to 128 characters.
        /// </summary>
        [ForeignKey("CreatedByUser")]
        [StringLength(128)]
        [DataMember]
        [ScaffoldColumn(false)]
        public string CreatedByUserId { get; set; }
        [XmlIgnore]
        [IgnoreDataMember]
        [ScaffoldColumn(false)]
        [DataMember]
        public User CreatedByUser { get; set; }

        [ForeignKey("UpdatedByUser")]
        [StringLength(128)]
        [DataMember]
        [ScaffoldColumn(false)]
        public string UpdatedByUserId { get; set; }
        [XmlIgnore]
        [IgnoreDataMember]
        [ScaffoldColumn(false)]
        public User UpdatedByUser { get; set; }

        #endregion

        #region properties

        [DataMember]
        [ScaffoldColumn(false)]
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Nullable, unlike DateCreated, so a record can exist with no update time.
        /// </summary>
        [DataMember]
        [ScaffoldColumn(false)]
        public DateTime? DateUpdated { get; set; }

        #endregion
    }
}
