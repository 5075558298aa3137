/*
 * Plain data model implementing IQuickData. It holds facility, region and council names, agency
 * and partner details, tier, period bounds, version strings, and the times the data was received
 * and generated.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Analytics.Service.HelperClasses.Reports
{
    class PMTCT_EIdModel : DataModels.Models.Reporting.IQuickData
    {
        public int? FacilityId { get; set; }

        public int? PeriodId { get; set; }

        public string Region { get; set;}

        public string Council { get; set;}

        public string Facility { get; set;}

        public DateTime PeriodStartDate { get; set; }

        public DateTime PeriodEndDate { get; set; }

        public string DATIM_Uid { get; set;}

        public string Agency { get; set;}

        public string Partner { get; set;}

        public int? Tier { get; set;}

        public string TELBEZO2Version { get; set;}

        public string HFR_Code { get; set;}

        public string TELBEZOAnalyticsVersion { get; set;}

        public DateTime? DateReceived { get; set;}

        public DateTime? DateGenerated { get; set;}

        /// <summary>
        /// NotMapped keeps MonthFactor out of the Entity Framework mapping, so it is not stored
        /// with the other properties.
        /// </summary>
        [NotMapped]
        public int MonthFactor { get; set; }

        public int RoutineTaskQueryId { get; set; }
    }
}
