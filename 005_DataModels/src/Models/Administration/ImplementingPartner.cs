using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// An implementing partner, funded by one agency and supporting organisation units.
    /// </summary>
    [DataContract]
    public class ImplementingPartner : UniqueNameDescriptionBasedModel
    {
        /// <summary>
        /// True for the partner that keeps the system.
        /// </summary>
        [DataMember]
        public bool IsSystemCustodian { get; set; }

        /// <summary>
        /// True when the partner's sites report the CQI indicators.
        /// </summary>
        [DataMember]
        public bool? ReportsCqiIndicators { get; set; }

        public virtual FundingAgency FundingAgency { get; set; }

        /// <summary>
        /// The other side of OrganizationUnit.SupportingImplementingPartners.
        /// </summary>
        public virtual List<OrganizationUnit> OrganizationUnits { get; set; }
    }
}
