/*
 * Property bag that links a facility and its HFR code to an organisation unit in a named external
 * system, with an optional tier and an optional priority date window.
 */
using System;
using UIComponents.Models;

namespace Analytics.Service.Models
{
    public class ExternalSystemMapping
    {
        public string Agency { get; set; }
        public string Partner { get; set; }
        public string Facility { get; set; }
        public string HFRCode { get; set; }
        public string ExternalSystemName { get; set; }
        public string UId { get; set; }
        public string ExternalSystemOrganizationUnitName { get; set; }
        public string OtherMappingDetails { get; set; }
        public int? Tier { get; set; }
        public string TierExtension { get; set; }

        public DateTime? PriorityStartDate { get; set; }
        public DateTime? PriorityEndDate { get; set; }
    }
}
