/*
 * Describes a stored report, known by a unique name, that may point to an optional Query, and
 * marks six built-in report names as read-only. The constants hold those built-in names so that
 * IsReadOnly can compare Name against them.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace DataModels.Models.Reporting
{
    public class Report : UniqueNameDescriptionBasedModel
    {
        public const string COMMUNITY_SERVICE_DELIVERY = "Community Service Delivery";
        public const string LABORATORY_SERVICES = "Laboratory Services";
        public const string MKAPA_FELLOW = "Mkapa Fellow";
        public const string SERVICE_DELIVERY = "Service Delivery";
        public const string HEALTH_CARE_WORKER = "Health Care Worker";
        public const string HEALTH_CARE_WORKERS_AND_POST_STATUS = "Overall Health Care Worker and Post Status";

        [ForeignKey("Query")]
        public int? QueryId { get; set; }
        public virtual Query Query { get; set; }

        /// <summary>
        /// Worked out from Name on each read. It is not stored in the database and is skipped by
        /// XML serialization. The match is exact and case-sensitive, so "service delivery" gives
        /// false while "Service Delivery" gives true.
        /// </summary>
        [NotMapped]
        [XmlIgnore]
        public bool IsReadOnly
        {
            get
            {
                switch (Name)
                {
                    case COMMUNITY_SERVICE_DELIVERY:
                    case LABORATORY_SERVICES:
                    case MKAPA_FELLOW:
                    case SERVICE_DELIVERY:
                    case HEALTH_CARE_WORKER:
                    case HEALTH_CARE_WORKERS_AND_POST_STATUS:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }
}
