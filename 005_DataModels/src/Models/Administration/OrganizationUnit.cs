/*
 * OrganizationUnit is a serializable entity for a tree of units, each with a name, an optional
 * parent and a level, plus navigation properties to those related rows. Every scalar and
 * navigation setter stores the value and then raises OnPropertyChanged with the property name.
 * Name and parent id together form a unique database index, so two units under the same parent
 * cannot share a name. Equality compares Id, level, parent id and name, while CompareTo sorts by
 * Name alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    [DataContract]
    public class OrganizationUnit : IdentityModelBase, IComparable
    {       
        /// <summary>
        /// Shared by Name (Order 0) and ParentOrganizationUnitId (Order 1) to build one composite
        /// unique index.
        /// </summary>
        private const string IX_NAME_PARENT_ORGANIZATION_UNIT = "IX_Name_ParentOrganizationUnitId";

        /// <summary>
        /// Fixed unit name strings that callers can use in place of literals.
        /// </summary>
        public const string TANZANIA = "United Republic of Tanzania";
        public const string NOT_SET = "Not set";
        public const string DSM = "Dar es Salaam";
        public const string NJOMBE = "Njombe";
        public const string IRINGA = "Iringa";
        public const string TABORA = "Tabora";
        public const string MWANZA = "Mwanza";
        public const string ARUSHA = "Arusha";
        public const string GEITA = "Geita";
        public const string KILIMANJARO = "Kilimanjaro";
        public const string PWANI = "Pwani";
        public const string MJINI_MAGHARIBI = "Mjini Magharibi";
        public const string MARA = "Mara";
        public const string SIMIYU = "Simiyu";
        public const string SHINYANGA = "Shinyanga";
        public const string DODOMA = "Dodoma";
        public const string SINGIDA = "Singida";
        public const string MANYARA = "Manyara";
        public const string KAGERA = "Kagera";
        public const string MBEYA = "Mbeya";
        public const string TANGA = "Tanga";
        public const string MTWARA = "Mtwara";
        public const string SONGWE = "Songwe";
        public const string RUVUMA = "Ruvuma";
        public const string MOROGORO = "Morogoro";
        public const string LINDI = "Lindi";
        public const string KIGOMA = "Kigoma";
        public const string KATAVI = "Katavi";
        public const string RUKWA = "Rukwa";

        #region Fields
        private string _Name;
        /// <summary>
        /// Null means the unit has no parent, so it sits at the top of the tree.
        /// </summary>
        private int? _ParentOrganizationUnitId;
        private int _OrganizationUnitLevelId;
        private OrganizationUnit _ParentOrganizationUnit;
        private OrganizationUnitLevel _OrganizationUnitLevel;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Required, at most 500 characters, and the first column of the composite unique index.
        /// </summary>
        [DataMember]
        [Required]
        [StringLength(500)]
        [Index(IX_NAME_PARENT_ORGANIZATION_UNIT, IsUnique = true, Order = 0)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Second column of the unique index, and the key behind the ParentOrganizationUnit
        /// navigation property.
        /// </summary>
        [DataMember]
        [Index(IX_NAME_PARENT_ORGANIZATION_UNIT, IsUnique = true, Order = 1)]
        [ForeignKey("ParentOrganizationUnit")]
        public int? ParentOrganizationUnitId
        {
            get
            {
                return _ParentOrganizationUnitId;
            }
            set
            {
                _ParentOrganizationUnitId = value;
                OnPropertyChanged("ParentOrganizationUnitId");
            }
        }

        [DataMember]
        [ForeignKey("OrganizationUnitLevel")]
        public int OrganizationUnitLevelId
        {
            get
            {
                return _OrganizationUnitLevelId;
            }
            set
            {
                _OrganizationUnitLevelId = value;
                OnPropertyChanged("OrganizationUnitLevelId");
            }
        }

        /// <summary>
        /// This class does not sync the navigation property with ParentOrganizationUnitId, so
        /// setting one leaves the other unchanged.
        /// </summary>
        public virtual OrganizationUnit ParentOrganizationUnit
        {
            get
            {
                return _ParentOrganizationUnit;
            }
            set
            {
                _ParentOrganizationUnit = value;
                OnPropertyChanged("ParentOrganizationUnit");
            }
        }

        public virtual OrganizationUnitLevel OrganizationUnitLevel
        {
            get
            {
                return _OrganizationUnitLevel;
            }
            set
            {
                _OrganizationUnitLevel = value;
                OnPropertyChanged("OrganizationUnitLevel");
            }
        }

        /// <summary>
        /// Orders units by Name only, using culture-sensitive string comparison; for example
        /// "Arusha" against "Dodoma" gives a negative result.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // A null argument sorts before any unit.
                return 1;
            }

            OrganizationUnit otherOrganizationUnit = obj as OrganizationUnit;
            if (otherOrganizationUnit != null)
            {
                // Throws NullReferenceException if this unit's Name is null.
                return this.Name.CompareTo(otherOrganizationUnit.Name);
            }
            else
            {
                throw new ArgumentException("Object is not an Organisation Unit");
            }
        }

        /// <summary>
        /// Unlike the other properties, this auto-property raises no change notification.
        /// </summary>
        public virtual List<ImplementingPartner> SupportingImplementingPartners { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// This methods creates a unique name for a facility organisation unit based on the HFR code and the facility name
        /// The HFR Code is appended after the facility name
        /// </summary>
        public static string GetQualifiedNameForFacility(string hfrCode, string facilityName)
        {
            // Trim throws on a null argument; for example (" 123 ", "Clinic ") returns "Clinic |
            // 123".
            hfrCode = hfrCode.Trim();
            facilityName = facilityName.Trim();
            return String.Format("{0} | {1}", facilityName, hfrCode);
        }
        #endregion Methods

        #region Operators
        /// <summary>
        /// Value equality over all four key fields, so two instances with the same Id but different
        /// Names compare unequal.
        /// </summary>
        public static bool operator ==(OrganizationUnit unit1, OrganizationUnit unit2)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(unit1, unit2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)unit1 == null) || ((object)unit2 == null))
            {
                return false;
            }

            return unit1.Id == unit2.Id
                && unit1.OrganizationUnitLevelId == unit2.OrganizationUnitLevelId
                && unit1.ParentOrganizationUnitId == unit2.ParentOrganizationUnitId
                && String.Equals(unit1.Name, unit2.Name);
        }

        public static bool operator !=(OrganizationUnit unit1, OrganizationUnit unit2)
        {
            return !(unit1 == unit2);
        }

        public override bool Equals(object obj)
        {
            // The as-cast check returns false for null and for non-OrganizationUnit objects before
            // delegating to operator ==.
            return (obj as OrganizationUnit) != null && this == (obj as OrganizationUnit);
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that operator == compares, so equal units get equal hash
            // codes.
            int H0 = this.Id.GetHashCode();
            // Throws NullReferenceException if Name is null.
            int H1 = this.Name.GetHashCode();
            int H2 = this.OrganizationUnitLevelId.GetHashCode();
            // A null parent contributes 0, matching the equality rule that treats two null parents
            // as equal.
            int H3 = this.ParentOrganizationUnitId.HasValue ? this.ParentOrganizationUnitId.Value.GetHashCode() : 0;
            // Because the hash depends on settable properties, changing a unit after adding it to
            // a hashed collection makes it unfindable there.
            return H0 ^ H1 ^ H2 ^ H3;
        }
        #endregion Operators

    }
}
