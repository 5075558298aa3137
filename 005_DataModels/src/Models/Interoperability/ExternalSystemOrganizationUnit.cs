using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Administration;

namespace DataModels.Models.Interoperability
{
    /// <summary>
    /// The identifier an external system gives one organisation unit, e.g. the DATIM uid of a
    /// facility.
    /// </summary>
    [DataContract]
    public class ExternalSystemOrganizationUnit : ModelBase
    {
        [Key, Column(Order = 0), DataMember]
        [ForeignKey("OrganizationUnit")]
        public int OrganizationUnitId { get; set; }
        public virtual OrganizationUnit OrganizationUnit { get; set; }

        [Key, Column(Order = 1), DataMember]
        [ForeignKey("ExternalSystem")]
        public int ExternalSystemId { get; set; }
        public virtual ExternalSystem ExternalSystem { get; set; }

        /// <summary>
        /// The unit's identifier in the external system.
        /// </summary>
        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_SMALL), Column("ExternalId")]
        public string UId { get; set; }
    }
}
