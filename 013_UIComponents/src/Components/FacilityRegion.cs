/*
 * A named region holding its FacilityCouncil entries, the top of this grouping.
 */
using System.Collections.Generic;

namespace UIComponents.Components
{
    class FacilityRegion
    {
        public string Name { get; set; }
        public List<FacilityCouncil> Councils { get; set; }
    }
}
