/*
 * Builds a site performance report as bytes for one facility (looked up by `hfrCode`) over three
 * consecutive monthly periods: the chosen one and the two before it. Each period's data is fetched
 * by `GenerateSitePerformanceReport`. That method first resolves the shifted period with
 * `GetTargetPeriod`, then loads the latest record for the site, then fills in its DATIM uid,
 * agency, partner and tier. Every lookup opens and disposes its own `DACDbContext`, so the
 * instance holds only the connection string.
 */
namespace UIComponents.HelperClasses.CQI
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using DataModels.Databases;
    using DataModels.Models.Reporting;

    [Obsolete("This method will be completely removed in the future versions")]
    public class FixedSiteReportGenerator
    {
        /// <summary>
        /// The fallback used when the constructor gets no usable connection string. It is also the
        /// only connection the static `GetMonthlyPeriods` uses, whatever an instance was given.
        /// </summary>
        const string CONNECTION_STRING 
			= "Data Source=.;Initial Catalog=DAC;Integrated Security=True";

        string connectionString;

        /// <summary>
        /// A null, empty or whitespace-only argument all fall back to `CONNECTION_STRING`.
        /// </summary>
        public FixedSiteReportGenerator(string connectionString = null)
        {
            if (String.IsNullOrWhiteSpace(connectionString))
                connectionString = CONNECTION_STRING;

            this.connectionString = connectionString;
        }

        public byte[] CreateSitePerformanceReport(Period period, string hfrCode)
        {
            // Offsets 0, -1 and -2 ask for the given month and the two months before it. Any of
            // the three results can be null when the site has no record for that month.
            var currentResult = GenerateSitePerformanceReport(period.Id, hfrCode, 0);
            var previousResult = GenerateSitePerformanceReport(period.Id, hfrCode, -1);
            var prePreviousResult = GenerateSitePerformanceReport(period.Id, hfrCode, -2);

            var report = new SitePerformanceReport(
                itemsPerPage: 1, currentPeriodData: currentResult, previousPeriodData: previousResult,
                previousPeriodData2: prePreviousResult, maxPages: 2
            );

            var contents = report.CreateSitePerformanceContents();

            return contents;
        }

        /// <summary>
        /// A one-shot helper that makes a throwaway generator and delegates to the instance method.
        /// </summary>
        public static byte[] CreateSitePerformanceReport(Period period, string hfrCode, string connectionString = null)
        {
            var generator = new FixedSiteReportGenerator(connectionString);
            return generator.CreateSitePerformanceReport(period, hfrCode);
        }

        /// <summary>
        /// Returns up to `count` monthly periods whose end date is before the current local time,
        /// newest start date first. With the default of 24 you get the 24 most recent finished
        /// months, or fewer if the table holds fewer.
        /// </summary>
        public static List<Period> GetMonthlyPeriods(int count = 24)
        {
            using (var db = new DACDbContext(CONNECTION_STRING))
            {
                var now = DateTime.Now;

                var result = db.Periods.Include(p => p.PeriodType)
                    .Where(p => p.PeriodType.Name == "MONTHLY" && p.EndDate < now)
                    .OrderByDescending(p => p.StartDate).Take(count).ToList();

                return result;
            }
        }

        /// <summary>
        /// Returns null when the facility has no record for the resolved period. The DATIM and
        /// partner lookups run only when a record exists.
        /// </summary>
        TaskResultsCQIData GenerateSitePerformanceReport(int periodId, string hfrCode, int periodOffset = 0)
        {
            using (var db = new DACDbContext(connectionString))
            {
                var period = GetTargetPeriod(periodId, periodOffset, db);

                // Find site's data for the period
                var data = db.TaskResultsCQIDatas
                    .Include(d => d.Period).Include(d => d.Period.PeriodType)
                    .Include(d => d.Facility).Include(d => d.Facility.FacilityType)
                    .Include(d => d.Facility.Region).Include(d => d.Facility.Council)
                    .Include(d => d.RoutineTask)
                    .Include(d => d.TaskResultsMetadata)
                    .Where(d => d.Facility.FacilityNumber == hfrCode && d.PeriodId == period.Id)
                    .OrderByDescending(d => d.DateReceived)
                    .FirstOrDefault();

                // Set the sites datim iud if found
                if (data != null)
                {
                    // `SingleOrDefault` throws if more than one DATIM mapping exists for the
                    // facility's organisation unit.
                    var datimRecord = db.ExternalSystemOrganizationUnits
                        .Where(m => m.ExternalSystem.Name == "DATIM"
                            && m.OrganizationUnitId == data.Facility.OrganizationUnitId)
                        .SingleOrDefault();

                    if (datimRecord != null) data.DatimUid = datimRecord.UId;

                    // Set site's agency and partner

                    var sitePartner = db.OrganizationUnitPrioritizations
                        .Include(p => p.ImplementingPartner)
                        .Include(p => p.ImplementingPartner.FundingAgency)
                        .Where(p => p.OrganizationUnitId == data.Facility.OrganizationUnitId
                            && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate)
                        .SingleOrDefault();

                    // `sitePartner` is the single prioritisation whose period fully covers the
                    // target period. Two overlapping matches make `SingleOrDefault` throw, and
                    // none leaves agency, partner and tier unset.
                    if (sitePartner != null)
                    {
                        // These navigations rely on the `Include` calls on the query above to have
                        // loaded the partner and its funding agency.
                        data.Agency = sitePartner.ImplementingPartner.FundingAgency.Name;
                        data.Partner = sitePartner.ImplementingPartner.Name;
                        data.Tier = sitePartner.Tier;

                        // Tier-specific organisation runs only when a tier is actually recorded.
                        if (sitePartner.Tier.HasValue)
                            data.OrganizeTierData(tier: sitePartner.Tier.Value);
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Walks one month per step from `periodId`: back via the day before `StartDate`, forward
        /// via the day after `EndDate`. For example, with a period of 1–31 March and offset -1,
        /// `endDate` becomes the last day of February and the monthly period ending that day is
        /// returned. Offset 0 returns the starting period unchanged. `Single` throws if a step
        /// finds no matching monthly period or more than one.
        /// </summary>
        static Period GetTargetPeriod(int periodId, int periodOffset, DACDbContext db)
        {
            // Get the period and step through monthly periods by the offset
            var period = db.Periods.Single(p => p.Id == periodId);
            // The loop runs `|periodOffset|` times, and the sign picks the direction on each pass.
            var absOffset = Math.Abs(periodOffset);

            for (int i = 0; i < absOffset; i++)
            {
                if (periodOffset > 0)
                {
                    var startDate = period.EndDate.AddDays(1);
                    period = db.Periods.Single(p => p.StartDate == startDate && p.PeriodType.Name == "MONTHLY");
                }
                else
                {
                    var endDate = period.StartDate.AddDays(-1);
                    period = db.Periods.Single(p => p.EndDate == endDate && p.PeriodType.Name == "MONTHLY");
                }
            }

            return period;
        }
    }
}
