/*
 * Builds a site performance report for one facility code from QuickCQIData for a monthly period
 * and the two months before it. The public method looks up data for offsets 0, -1 and -2, each
 * through GetTargetPeriod. GetTargetPeriod first finds the monthly period matching the given dates
 * exactly, then steps from month to month by adjacent dates. The three results, any of which may
 * be null, go to SitePerformanceReportGenerator. Static helpers wrap construction around a
 * supplied DACDbContext and list recent monthly periods.
 */
using DataModels.Databases;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace UIComponents.HelperClasses.CQI
{
    public class SiteReportGenerator
    {


        /// <summary>
        /// Context used for every query; it is supplied by the caller and not disposed here.
        /// </summary>
        private DACDbContext db;
        public SiteReportGenerator(DACDbContext db)
        {
            this.db = db;
        }

        /// <summary>
        /// This function outputs the pdf report and return the pdf as a byte array
        /// </summary>
        public byte[] CreateSitePerformanceReport(Period period, string hfrCode)
        {
            //Service level functions
            QuickCQIData thisMonthData = GenerateSitePerformanceReport(period.StartDate, period.EndDate, 
                hfrCode, 0);

            QuickCQIData prevMonthData = GenerateSitePerformanceReport(period.StartDate, period.EndDate,
                hfrCode, -1);

            QuickCQIData twoMonthsAgo = GenerateSitePerformanceReport(period.StartDate, period.EndDate,
                        hfrCode, -2);

            // Each of the three data sets is null when its month or a flagged row is missing.
            SitePerformanceReportGenerator gen = new SitePerformanceReportGenerator(ReportType.SITES_REPORT, thisMonthData, prevMonthData, twoMonthsAgo, 2, 10f);
            var pdfContent = gen.CreateSitePerformanceContents(null, null);
            return pdfContent;
        }



        private QuickCQIData GenerateSitePerformanceReport(DateTime periodStartDate, DateTime periodEndDate,  string hfrCode,  int periodOffset = 0)
        {
            // Find the latest available quick CQI data at facility level. The preferred ones are ones with the latest data
            Period period = GetTargetPeriod(periodStartDate, periodEndDate, periodOffset, db);
            if (period == null)
                return null;

                // Only rows flagged LatestData for this facility code and period count; among them
                // the most recently received wins, and null is returned if there are none.
                QuickCQIData quickCQIData = db.QuickCQIDatas.Where(d => d.MOH_Uid == hfrCode && d.PeriodId == period.Id && d.LatestData.HasValue && d.LatestData.Value)
                .OrderByDescending(d => d.DateReceived).
                FirstOrDefault();

            return quickCQIData;
        }

        private static Period GetTargetPeriod(DateTime periodStartDate, DateTime periodEndDate, int periodOffset, 
                                    DACDbContext db)
        {
            // SingleOrDefault returns null when no monthly period has exactly these dates and
            // throws if more than one does.
            Period period = db.Periods.Include(p => p.PeriodType).Where(p => p.StartDate == periodStartDate && p.EndDate == periodEndDate && p.PeriodType.Name == "MONTHLY")
                .SingleOrDefault();


            if(period != null) {

                // Each step moves one month. Example with offset -2 from a period starting on day
                // 1: the first step looks for a monthly period ending the day before it, the
                // second for one ending the day before that; a missing month at any step returns
                // null.
                int intervals = Math.Abs(periodOffset);
                for (int i = 0; i < intervals; i++) {
                    if (periodOffset > 0) {
                        DateTime startDate = period.EndDate.AddDays(1);
                        period = db.Periods.Include(p => p.PeriodType).Where(p => p.StartDate == startDate && p.PeriodType.Name == "MONTHLY")
                            .SingleOrDefault();
                        if (period == null) {
                            return null;
                        }
                        
                    } else {
                        DateTime endDate = period.StartDate.AddDays(-1);
                        period = db.Periods.Include(p => p.PeriodType).Where(p => p.EndDate == endDate && p.PeriodType.Name == "MONTHLY")
                            .SingleOrDefault();
                        if (period == null) {
                            return null;
                        }
                    }
                }
            }
            // With offset 0, or when no period matched the given dates, the first lookup is
            // returned as it is.
            return period;
        }

        /// <summary>
        /// Builds a generator around the given context for a single call.
        /// </summary>
        public static byte[] CreateSitePerformanceReport(Period period, string hfrCode, DACDbContext db)
        {
            SiteReportGenerator reportGenerator = new SiteReportGenerator(db);
            return reportGenerator.CreateSitePerformanceReport(period, hfrCode);
        }

        /// <summary>
        /// Only periods whose EndDate is before now are listed, newest start first, at most count
        /// of them.
        /// </summary>
        public static List<Period> GetMonthlyPeriods(DACDbContext db, int count = 24)
        {
            DateTime myDate = DateTime.Now;
            var periods = db.Periods.Include(p => p.PeriodType).Where(p => p.PeriodType.Name == "MONTHLY" && 
                                                    p.EndDate < myDate).OrderByDescending(p => p.StartDate).Take(count).ToList();

            return periods;
        }
    }
}
