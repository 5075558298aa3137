namespace UIComponents.Models
{
    using System;
    using UIComponents.Models;

    /// <summary>
    /// Represents the minified HFR Facility
    /// </summary>
    public class MinifiedHFRFacility
    {
        #region Members

        /// <summary>
        /// Gets or sets the facility number.
        /// </summary>
        /// <value>
        /// The facility number.
        /// </value>
        public string FacilityNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the facility.
        /// </summary>
        /// <value>
        /// The name of the facility.
        /// </value>
        public string FacilityName { get; set; }

        /// <summary>
        /// Gets or sets the name of the common.
        /// </summary>
        /// <value>
        /// The name of the common.
        /// </value>
        public string CommonName { get; set; }

        /// <summary>
        /// Gets or sets the zone.
        /// </summary>
        /// <value>
        /// The zone.
        /// </value>
        public string Zone { get; set; }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>
        /// The region.
        /// </value>
        public string Region { get; set; }

        /// <summary>
        /// Gets or sets the district.
        /// </summary>
        /// <value>
        /// The district.
        /// </value>
        public string District { get; set; }

        /// <summary>
        /// Gets or sets the council.
        /// </summary>
        /// <value>
        /// The council.
        /// </value>
        public string Council { get; set; }

        /// <summary>
        /// Gets or sets the ward.
        /// </summary>
        /// <value>
        /// The ward.
        /// </value>
        public string Ward { get; set; }

        /// <summary>
        /// Gets or sets the village street.
        /// </summary>
        /// <value>
        /// The village street.
        /// </value>
        public string VillageStreet { get; set; }

        /// <summary>
        /// Gets or sets the type of the facility.
        /// </summary>
        /// <value>
        /// The type of the facility.
        /// </value>
        public string FacilityType { get; set; }

        /// <summary>
        /// Gets or sets the operation status.
        /// </summary>
        /// <value>
        /// The operation status.
        /// </value>
        public string OperationStatus { get; set; }

        /// <summary>
        /// Gets or sets the ownership.
        /// </summary>
        /// <value>
        /// The ownership.
        /// </value>
        public string Ownership { get; set; }

        /// <summary>
        /// Gets or sets the registration number.
        /// </summary>
        /// <value>
        /// The registration number.
        /// </value>
        public string RegistrationNumber { get; set; }

        /// <summary>
        /// Gets or sets the TELBEZO number.
        /// </summary>
        /// <value>
        /// The TELBEZO number.
        /// </value>
        public string TELBEZONumber { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        public double? Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        public double? Longitude { get; set; }

        /// <summary>
        /// Gets or sets the date opened.
        /// </summary>
        /// <value>
        /// The date opened.
        /// </value>
        public DateTime? DateOpened { get; set; }

        /// <summary>
        /// Gets or sets the national grid.
        /// </summary>
        /// <value>
        /// The national grid.
        /// </value>
        public bool? NationalGrid { get; set; }

        /// <summary>
        /// Gets or sets the generator.
        /// </summary>
        /// <value>
        /// The generator.
        /// </value>
        public bool? Generator { get; set; }

        /// <summary>
        /// Gets or sets the solor panels.
        /// </summary>
        /// <value>
        /// The solor panels.
        /// </value>
        public bool? SolorPanels { get; set; }

        /// <summary>
        /// Gets or sets the no electricity.
        /// </summary>
        /// <value>
        /// The no electricity.
        /// </value>
        public bool? NoElectricity { get; set; }

        /// <summary>
        /// Gets or sets the other.
        /// </summary>
        /// <value>
        /// The other.
        /// </value>
        public bool? Other { get; set; }

        /// <summary>
        /// Gets or sets the registration status.
        /// </summary>
        /// <value>
        /// The registration status.
        /// </value>
        public string RegistrationStatus { get; set; }

        #endregion Members
    }
}
