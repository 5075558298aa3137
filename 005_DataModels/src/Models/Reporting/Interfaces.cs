/*
 * Declares the contracts that report records, periods and facilities expose. IQuickData holds the
 * facility, period and version fields shared by report records, and DynamicRecordRow implements it
 * over row columns. IPeriod and IFacility give read-only access to a period's id and date range
 * and to a facility's identity.
 */
using System;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// The facility, period and version fields every report record carries, whatever its
    /// indicators are.
    /// </summary>
    public interface IQuickData
    {
        int? FacilityId { get; set; }
        int? PeriodId { get; set; }
        string Region { get; set; }
        string Council { get; set; }
        string Facility { get; set; }
        DateTime PeriodStartDate { get; set; }
        DateTime PeriodEndDate { get; set; }
        string DATIM_Uid { get; set; }
        string Agency { get; set; }
        string Partner { get; set; }
        int? Tier { get; set; }
        string TELBEZO2Version { get; set; }
        string HFR_Code { get; set; }
        string TELBEZOAnalyticsVersion { get; set; }
        DateTime? DateReceived { get; set; }
        DateTime? DateGenerated { get; set; }
        /// <summary>
        /// Non-nullable, so an implementation must supply a number even when none is stored;
        /// DynamicRecordRow gives 0.
        /// </summary>
        int MonthFactor { get; set; }
        int RoutineTaskQueryId { get; set; }
    }

    public interface IPeriod
    {
        int Id { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
    }

    public interface IFacility
    {
        int Id { get; }
        string FullName { get; }
        string FacilityNumber { get; }
        int OrganizationUnitId { get; }
    }
}
