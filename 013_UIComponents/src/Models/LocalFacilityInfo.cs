/*
 * Holds a facility's full name and its HFRCode, both as strings.
 */
using DataModels;

namespace UIComponents.Models
{
    public class LocalFacilityInfo
    {
        public string FacilityFullName { get; set; }
        public string HFRCode { get; set; }
    }
}
