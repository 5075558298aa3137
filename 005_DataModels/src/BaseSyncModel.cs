/*
 * Abstract base for synchronized records, carrying an identity key plus facility, period,
 * organisation and version metadata. Subclasses inherit these columns; two unmapped properties
 * carry values that are never stored.
 */
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace DataModels
{
    public abstract class BaseSyncModel : IdentityModelBase, DataModels.Models.Reporting.IQuickData
    {
        #region metadata

        /// <summary>
        /// The nullable key lets a record exist without a facility; FacilityInfo is the matching
        /// navigation property.
        /// </summary>
        [ForeignKey("FacilityInfo")]
        public int? FacilityId { get; set; }
        public virtual Facility FacilityInfo { get; set; }
        [ForeignKey("Period")]
        public int? PeriodId { get; set; }
        public virtual Period Period { get; set; }
        public bool? LatestData { get; set; }

        #region
        /// <summary>
        /// Location and organisation names are also kept as plain text, each column capped by its
        /// StringLength.
        /// </summary>
        [StringLength(250)]
        public string Agency { get; set; }
        [StringLength(250)]
        public string Partner { get; set; }
        public int? Tier { get; set; }
        [StringLength(250)]
        public string Region { get; set; }
        [StringLength(250)]
        public string Council { get; set; }
        [StringLength(250)]
        public string Facility { get; set; }
        [StringLength(50)]
        public string HFR_Code { get; set; }
        [StringLength(50)]
        public string DATIM_Uid { get; set; }
        #endregion
        [StringLength(50)]
        public string TELBEZOAnalyticsVersion { get; set; }
        [StringLength(50)]
        public string TELBEZO2Version { get; set; }
        public DateTime? DateGenerated { get; set; }
        public DateTime? DateReceived { get; set; }
        /// <summary>
        /// Non-nullable, so every row carries period start and end values, unlike the optional
        /// generated and received dates.
        /// </summary>
        public DateTime PeriodStartDate { get; set; }
        public DateTime PeriodEndDate { get; set; }

        /// <summary>
        /// NotMapped means the value lives only in memory and is never read from or written to the
        /// database.
        /// </summary>
        [NotMapped]
        public int MonthFactor { get; set; }

        [NotMapped]
        public int RoutineTaskQueryId { get; set; }
        #endregion
    }
}
