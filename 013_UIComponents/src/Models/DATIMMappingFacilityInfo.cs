/*
 * Holds one facility's location chain from region down to ward, its identifying numbers and
 * partner, and its DATIM mapping fields, all as plain settable text.
 */
namespace UIComponents.Models
{
    /// <summary>
    /// One row of the DATIM_Ids sheet of the facility master list.
    /// </summary>
    public class DATIMMappingFacilityInfo
    {
        /// <summary>
        /// Every field is a string, so number-like values such as FacilityNumber stay as text and
        /// are not parsed here.
        /// </summary>
        public string Region { get; set; }
        public string District { get; set; }
        public string Council { get; set; }
        public string Ward { get; set; }
        public string Facility { get; set; }
        public string FacilityNumber { get; set; }
        public string CommonName { get; set; }
        public string RegistrationNumber { get; set; }
        public string TELBEZONumber { get; set; }
        public string ImplementingPartner { get; set; }
        public string Uid { get; set; }
        public string UnitName { get; set; }
        public string OtherMappingInfo { get; set; }
    }
}
