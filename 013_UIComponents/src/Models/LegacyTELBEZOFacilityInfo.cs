/*
 * Plain data holder for one facility record: numeric region, district, facility and health-centre
 * codes, the matching names, and a text old code.
 */
namespace UIComponents.Models
{
    public class LegacyTELBEZOFacilityInfo
    {
        public int RegionCode { get; set; }
        public string Region { get; set; }
        public int DistrictCode { get; set; }
        public string District { get; set; }
        public int FacilityCode { get; set; }
        public int HealthCentreCode { get; set; }
        public string FacilityName { get; set; }
        public string OldCode { get; set; }
    }
}
