/*
 * Supplies the reporting pipeline with a connection string, a period and a facility, all read from
 * the DATIM exchange context, while the DAC context only goes to the base class. GetPeriod builds
 * a whole-month span from the end date and month count. It checks the cache, then the exchange
 * Periods table, and inserts a DatimePeriod when nothing matches. The facility is looked up by HFR
 * code cache-first and kept in Facility, which SetFacilityInformation copies onto any IQuickData
 * without a cast, so the fetch must come first.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using CoreComponents.Logging;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;

namespace JalvaLin.Services
{
    /// <summary>
    /// This Implementation sends data to the DATIMExchange database.
    /// </summary>
    public class DatimeExchange_ReportDestinationProcessor : ReportDestinationProcessor
    {
        Logger logger;
        /// <summary>
        /// Every period and facility lookup in this class goes through this context.
        /// </summary>
        DATIMExchangeDbContext exchangeDbContext;
        public DatimeExchange_ReportDestinationProcessor(ReportSubmission submission, DACDbContext dacDataContext, DATIMExchangeDbContext _exchangeDbContext)
            : base(submission, dacDataContext)
        {
            logger = new Logger("DatimeExchange_ReportDestinationProcessor");
            // Set before Initialize runs, so it is in place if that call reaches the overrides
            // below that read it.
            exchangeDbContext = _exchangeDbContext;
            Initialize();

        }

        protected override string GetConnectionString()
        {
            // A missing DATIMExchangeConnection entry makes the ConnectionString access throw.
            return ConfigurationManager.ConnectionStrings["DATIMExchangeConnection"].ConnectionString;
        }

        protected override IPeriod GetPeriod(DateTime endDate, int monthFactor)
        {
            if (monthFactor == 0) monthFactor = 1;

            // With monthFactor 12 and an end date in month 6, the start becomes day 1 of month 7
            // of the prior year.
            endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
            DateTime startDate = endDate.AddMonths((monthFactor - 1) * -1);
            startDate = new DateTime(startDate.Year, startDate.Month, 1);

      

            //try to get the period from cache. 
            string periodTypeName = GetPeriodType(monthFactor);
            // The datime suffix keeps these entries apart from period keys built with another
            // suffix.
            string periodKey = endDate.ToString() + startDate.ToString() + periodTypeName.ToString() + "datime";
            IPeriod period = Cache[periodKey] as IPeriod;
            if (period != null)
                return period;

            //Try to get the period from the exchange Periods table
            period = exchangeDbContext.Periods.Include(p=>p.PeriodType).Where(p => p.PeriodType.Name == periodTypeName && p.StartDate == startDate && p.EndDate == endDate).SingleOrDefault();

            //not found? then add
            if (period == null)
            {
                //get the periodType

                DatimePeriod periodAdded = new DatimePeriod();
                periodAdded.StartDate = startDate;
                periodAdded.EndDate = endDate;
                // Single throws unless exactly one period type has this name.
                periodAdded.PeriodTypeId = exchangeDbContext.PeriodTypes.Single(t => t.Name == periodTypeName).Id;

                period = periodAdded;
                exchangeDbContext.Periods.Add(periodAdded);
                exchangeDbContext.SaveChanges();

            }

            //add to cache
            Cache.Set(periodKey, period, Policy);
            return period;
        }

        /// <summary>
        /// Get the facility
        /// </summary>
        protected override void FetchFacilityInformationFromDatabase()
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + " get facility information");

            string federalIDKey = Submission.HFRCode+ "facility_datime";
            IFacility facility = Cache[federalIDKey] as IFacility;
            if (facility == null)
            {
                // If several facilities match the HFR code, the first one returned is used.
                facility = exchangeDbContext.Facilities.Include(a=>a.FacilityType).Where(a => a.FacilityNumber == Submission.HFRCode).FirstOrDefault();

                // A miss is not cached, so a later call queries the database again.
                if (facility != null)
                    Cache.Set(federalIDKey, facility, Policy);
            }

            Facility = facility;

           
        }

        protected override void SetFacilityInformation(IQuickData data)
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + " set facility information");
            data.FacilityId = Facility.Id;
            data.Facility = Facility.FullName;
            // Read from the facility row, which the lookup matched on the submission's HFR code.
            data.HFR_Code = Facility.FacilityNumber;
        }
       


    }
}
