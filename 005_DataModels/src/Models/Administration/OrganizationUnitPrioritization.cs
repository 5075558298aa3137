/*
 * Stores one tier for an organisation unit, a period and a partner. A composite unique index over
 * those three foreign keys rejects a second row for the same triple when saving. A row may also
 * point to the facility directly through an optional FacilityId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Reporting;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// The tier an implementing partner gives an organisation unit (a facility's unit) for one
    /// period. One row per unit, period and partner.
    /// </summary>
    [DataContract]
    public class OrganizationUnitPrioritization : IdentityModelBase
    {
        /// <summary>
        /// The three Index attributes share this name, so Entity Framework builds one composite
        /// index ordered unit, period, partner. Renaming it on one property would split it into
        /// separate indexes.
        /// </summary>
        private const string IX_ORGANIZATION_UNIT_PERIOD_PARTNER = "IX_OrganizationUnitId_PeriodId_ImplementingPartnerId";

        [DataMember]
        [Index(IX_ORGANIZATION_UNIT_PERIOD_PARTNER, IsUnique = true, Order = 0)]
        [ForeignKey("OrganizationUnit")]
        public int OrganizationUnitId { get; set; }
        public virtual OrganizationUnit OrganizationUnit { get; set; }

        [DataMember]
        [Index(IX_ORGANIZATION_UNIT_PERIOD_PARTNER, IsUnique = true, Order = 1)]
        [ForeignKey("Period")]
        public int PeriodId { get; set; }
        public virtual Period Period { get; set; }

        [DataMember]
        [Index(IX_ORGANIZATION_UNIT_PERIOD_PARTNER, IsUnique = true, Order = 2)]
        [ForeignKey("ImplementingPartner")]
        public int ImplementingPartnerId { get; set; }
        public virtual ImplementingPartner ImplementingPartner { get; set; }

        /// <summary>
        /// FacilityId is outside the index. Two rows with the same unit, period and partner collide
        /// even when their facilities differ.
        /// </summary>
        [DataMember]
        [ForeignKey("Facility")]
        public int? FacilityId { get; set; }
        public virtual Facility Facility { get; set; }

        /// <summary>
        /// 1 to 4.
        /// </summary>
        [DataMember, Column("Priority")]
        public int? Tier { get; set; }
    }
}
