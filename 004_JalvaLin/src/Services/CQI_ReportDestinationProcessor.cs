/*
 * Supplies the reporting pipeline with a connection string, a reporting period and a facility for
 * one submission, using the DAC context passed to the base class. GetPeriod turns an end date and
 * month count into a whole-month span, then checks the cache, then the Periods table, and creates
 * and saves a row if none matches. The facility is found by HFR code the same cache-first way and
 * kept in Facility. SetFacilityInformation reads Facility, so the fetch must run first.
 */
using System;
using System.Configuration;
using System.Linq;
using CoreComponents.Logging;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using DataModels.Databases;
using System.Data.Entity;

namespace JalvaLin.Services
{
    public class CQI_ReportDestinationProcessor : ReportDestinationProcessor
    {
        Logger logger;

        public CQI_ReportDestinationProcessor(ReportSubmission submission, DACDbContext dacDataContext)
            : base(submission, dacDataContext)
        {
            logger = new Logger("CQI_ReportDestinationProcessor");
            Initialize();
        }

        protected override string GetConnectionString()
        {
            // A missing DefaultConnection entry makes the indexer return null, so reading
            // ConnectionString throws.
            return ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
        }

        protected override IPeriod GetPeriod(DateTime endDate, int monthFactor)
        {
            // A monthFactor of zero is treated as a single month.
            if (monthFactor == 0) monthFactor = 1;
            // Moves the end date to the last day of its month and drops the time of day.
            endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
            // An end date in month 5 with monthFactor 3 steps back 2 months, then to day 1, giving
            // day 1 of month 3 to the last day of month 5.
            DateTime startDate = endDate.AddMonths((monthFactor - 1) * -1);
            startDate = new DateTime(startDate.Year, startDate.Month, 1);

            //try to get the period from cache
            string periodTypeName = GetPeriodType(monthFactor);
            // The suffix keeps these keys apart from keys built from the same text with another
            // suffix.
            string periodKey = endDate.ToString() + startDate.ToString() + periodTypeName.ToString()+ "cqi";
            IPeriod period = Cache[periodKey] as IPeriod;
            if (period != null)
                return period;

            //Try to get the period from the Periods table
             period = DacDataContext.Periods.Include(p => p.PeriodType).Where(p => p.PeriodType.Name == periodTypeName && p.StartDate == startDate && p.EndDate == endDate).FirstOrDefault();

            //not found? then add
            if (period == null)
            {
                //get the periodType
                Period periodAdded = new Period();
                periodAdded.StartDate = startDate;
                periodAdded.EndDate = endDate;
                // Single throws unless exactly one period type has this name.
                periodAdded.PeriodTypeId = DacDataContext.PeriodTypes.Single(t => t.Name == periodTypeName).Id;

                period = periodAdded;
                DacDataContext.Periods.Add(periodAdded);
                DacDataContext.SaveChanges();
            }

            //add to cache
            Cache.Set(periodKey, period, Policy);
            return period;
        }


        protected override void FetchFacilityInformationFromDatabase()
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + "  get facility information");

            string federalIDKey = Submission.HFRCode + "facility_cqi";
            IFacility facility = Cache[federalIDKey] as IFacility;
            if (facility == null)
            {
                facility = DacDataContext.Facilities.Include(a => a.FacilityType).Where(a => a.FacilityNumber == Submission.HFRCode).FirstOrDefault();

                // A null facility can't be stored in a MemoryCache, so an unknown HFR code is not
                // cached.
                if (facility != null)
                    Cache.Set(federalIDKey, facility, Policy);
            }

            // Stays null when no facility matches the HFR code.
            Facility = facility;
        }

        protected override void SetFacilityInformation(IQuickData data)
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + " set facility information");
            // The cast throws InvalidCastException if data is not a QuickCQIData.
            QuickCQIData cqiData = (QuickCQIData)data;
            cqiData.DACVersion = Submission.DACVersion;
            cqiData.FacilityId = Facility.Id;
            cqiData.Facility = Facility.FullName;
            // Taken from the submission, not from the facility row.
            cqiData.HFR_Code = Submission.HFRCode;
        }

    }

}
