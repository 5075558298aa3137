/*
 * Describes one parameter of a reporting query as an entity and a data contract: a required
 * internal name, a free-text data type and metadata, and two foreign keys that tie the parameter
 * to its owning query and to the display-option lookup row that decides how it is rendered.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class QueryParameter : DescriptionBasedModel
    {
        /// <summary>
        /// Route strings under /Reports that name lookups such as monthly periods or regions;
        /// nothing in this class compares them with DataTypeMetadata.
        /// </summary>
        public const string DATA_TYPE_METADATA_MONTHLY_PERIODS = "/Reports/GetMonthlyPeriods";
        public const string DATA_TYPE_METADATA_REGIONS = "/Reports/GetRegions";
        public const string DATA_TYPE_METADATA_DISTRICTS = "/Reports/GetDistricts";
        public const string DATA_TYPE_METADATA_COUNCILS = "/Reports/GetCouncils";
        public const string DATA_TYPE_METADATA_FACILITY_PARTNERS = "/Reports/GetFacilitySupportImplementingPartners";
        public const string DATA_TYPE_METADATA_COMMUNITY_PARTNERS = "/Reports/GetCommunitySupportImplementingPartners";

        /// <summary>
        /// Required rejects a null or empty name, and StringLength rejects one longer than 250
        /// characters.
        /// </summary>
        [StringLength(250), Required, Display(Name = "Internal Name"), DataMember]
        public string InternalName { get; set; }

        [StringLength(2000), Display(Name = "Data Type"), DataMember]
        public string DataType { get; set; }

        [StringLength(2000), Display(Name = "Metadata"), DataMember]
        public string DataTypeMetadata { get; set; }

        /// <summary>
        /// As a non-nullable int tied to the Query navigation property, every parameter must point
        /// at a query.
        /// </summary>
        [ForeignKey("Query"), Display(Name = "Query"), DataMember]
        public int QueryId { get; set; }

        [ForeignKey("QueryParameterDisplayOption"), Display(Name = "Display Option"), DataMember]
        public int QueryParameterDisplayOptionId { get; set; }

        /// <summary>
        /// These navigation properties carry no DataMember, so the data contract leaves them out.
        /// </summary>
        public virtual Query Query { get; set; }

        public virtual QueryParameterDisplayOption QueryParameterDisplayOption { get; set; }
    }
}
