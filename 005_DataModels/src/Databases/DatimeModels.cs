using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Models.Reporting;

namespace DataModels.Databases
{
    /// <summary>
    /// A reporting period of the exchange database.
    /// </summary>
    [Table("Periods")]
    public class DatimePeriod : IPeriod
    {
        public int Id { get; set; }

        [ForeignKey("PeriodType")]
        public int PeriodTypeId { get; set; }

        public virtual DatimePeriodType PeriodType { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }

    [Table("PeriodTypes")]
    public class DatimePeriodType
    {
        public int Id { get; set; }

        [Required, StringLength(250)]
        public string Name { get; set; }
    }

    /// <summary>
    /// A facility of the exchange database, found by its HFR code (FacilityNumber).
    /// </summary>
    [Table("Facilities")]
    public class DatimeFacility : IFacility
    {
        public int Id { get; set; }

        [StringLength(50)]
        public string FacilityNumber { get; set; }

        [StringLength(500)]
        public string FullName { get; set; }

        public int OrganizationUnitId { get; set; }

        [ForeignKey("FacilityType")]
        public int? FacilityTypeId { get; set; }

        public virtual DatimeFacilityType FacilityType { get; set; }
    }

    [Table("FacilityTypes")]
    public class DatimeFacilityType
    {
        public int Id { get; set; }

        [StringLength(250)]
        public string Name { get; set; }
    }

    /// <summary>
    /// The implementing partner a facility is assigned to over one date range.
    /// </summary>
    public class Datime_Dim_Annual_Facility_Ip_Assignment
    {
        [Key]
        public int annual_facility_ip_assignment_id { get; set; }

        public int facility_id { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
