/*
 * Mapped entity and data contract for one facility. The unique HFR code is how it is looked up.
 * Non-nullable foreign keys tie it to its own organisation unit, type, operation status and
 * ownership. Nullable keys place it at each tree level from zone down to village/street. Members
 * marked DataMember travel through serialisation, and the FullName getter lets the type serve as
 * IFacility.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DataModels.Models.Reporting;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// A health facility from the HFR list, placed in the organisation unit tree (zone down to
    /// village/street) and in its own facility unit.
    /// </summary>
    [DataContract]
    public class Facility : IdentityModelBase, IFacility
    {
        /// <summary>
        /// The HFR code; unique.
        /// </summary>
        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_SMALL), Index(IsUnique = true)]
        public string FacilityNumber { get; set; }

        /// <summary>
        /// Required, so validation rejects a facility with a null or empty name. Its length is
        /// capped by ModelBase.STRING_LENGTH_MODERATE.
        /// </summary>
        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string FacilityName { get; set; }

        /// <summary>
        /// Optional, unlike FacilityName: null is accepted.
        /// </summary>
        [DataMember, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string CommonName { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string RegistrationNumber { get; set; }

        [DataMember, StringLength(ModelBase.STRING_LENGTH_SMALL)]
        public string TELBEZONumber { get; set; }

        /// <summary>
        /// The coordinates are nullable, so null means no position was recorded, which is distinct
        /// from a real 0,0 point.
        /// </summary>
        [DataMember]
        public double? Latitude { get; set; }

        [DataMember]
        public double? Longitude { get; set; }

        /// <summary>
        /// Each flag from here through Other is a separate nullable boolean. Several can be true at
        /// once, and null means not reported rather than false.
        /// </summary>
        [DataMember]
        public bool? NationalGrid { get; set; }

        [DataMember]
        public bool? Generator { get; set; }

        [DataMember]
        public bool? SolorPanels { get; set; }

        [DataMember]
        public bool? NoElectricity { get; set; }

        [DataMember]
        public bool? Other { get; set; }

        [DataMember]
        public DateTime? HFRPortalDateOpened { get; set; }

        [DataMember]
        public DateTime? LastSynchronizationDate { get; set; }

        /// <summary>
        /// The facility's name as reports show it.
        /// </summary>
        [NotMapped]
        public string FullName
        {
            // This property has no column because it is NotMapped, and it is not serialised
            // because it lacks DataMember. It returns FacilityName unchanged: a facility named "X"
            // gives "X".
            get { return FacilityName; }
        }

        /// <summary>
        /// Each tree level pairs a nullable id with a navigation of the same OrganizationUnit type.
        /// ForeignKey names the matching navigation, which lets Entity Framework tell the several
        /// references to one table apart.
        /// </summary>
        [DataMember, ForeignKey("Zone")]
        public int? ZoneId { get; set; }
        /// <summary>
        /// Virtual navigations let Entity Framework proxies load the unit on first access, when
        /// lazy loading is on and the context is still open.
        /// </summary>
        [DataMember]
        public virtual OrganizationUnit Zone { get; set; }

        [DataMember, ForeignKey("Region")]
        public int? RegionId { get; set; }
        [DataMember]
        public virtual OrganizationUnit Region { get; set; }

        [DataMember, ForeignKey("District")]
        public int? DistrictId { get; set; }
        [DataMember]
        public virtual OrganizationUnit District { get; set; }

        [DataMember, ForeignKey("Council")]
        public int? CouncilId { get; set; }
        [DataMember]
        public virtual OrganizationUnit Council { get; set; }

        [DataMember, ForeignKey("Ward")]
        public int? WardId { get; set; }
        [DataMember]
        public virtual OrganizationUnit Ward { get; set; }

        [DataMember, ForeignKey("VillageStreet")]
        public int? VillageStreetId { get; set; }
        [DataMember]
        public virtual OrganizationUnit VillageStreet { get; set; }

        /// <summary>
        /// The facility's own unit, named "Facility name | HFR code".
        /// </summary>
        [DataMember, ForeignKey("OrganizationUnit")]
        public int OrganizationUnitId { get; set; }
        /// <summary>
        /// Non-nullable id, so every facility must point to an existing organisation unit before it
        /// can be saved.
        /// </summary>
        [DataMember]
        public virtual OrganizationUnit OrganizationUnit { get; set; }

        /// <summary>
        /// The type, operation status and ownership ids are non-nullable like OrganizationUnitId,
        /// so all three must be set before saving.
        /// </summary>
        [DataMember, ForeignKey("FacilityType")]
        public int FacilityTypeId { get; set; }
        [DataMember]
        public virtual FacilityType FacilityType { get; set; }

        [DataMember, ForeignKey("OperationStatus")]
        public int OperationStatusId { get; set; }
        [DataMember]
        public virtual OperationStatus OperationStatus { get; set; }

        [DataMember, ForeignKey("Ownership")]
        public int OwnershipId { get; set; }
        [DataMember]
        public virtual Ownership Ownership { get; set; }

        /// <summary>
        /// Nullable, so a facility may be saved with no registration status.
        /// </summary>
        [DataMember, ForeignKey("RegistrationStatus")]
        public int? RegistrationStatusId { get; set; }
        [DataMember]
        public virtual RegistrationStatus RegistrationStatus { get; set; }
    }
}
