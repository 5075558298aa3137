/*
 * Groups a named council with its list of HFRFacilityInfo entries for FacilityRegion.
 */
using System.Collections.Generic;
using UIComponents.Models;

namespace UIComponents.Components
{
    class FacilityCouncil
    {
        public string Name { get; set; }
        public List<HFRFacilityInfo> Facilities { get; set; }
    }
}
