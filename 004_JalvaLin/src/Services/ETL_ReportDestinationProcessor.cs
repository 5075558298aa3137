/*
 * Turns a report submission's dataset into XML documents and stores each one through a stored
 * procedure in the exchange database. Process first fills per-row metadata through the base class,
 * then converts the dataset with an EtlXmlConverter built from the original dataset, then saves
 * the documents. The protected overrides supply the base processor with the connection string,
 * period, facility and period-type lookups, all backed by the exchange context. Period, facility
 * and annual IP assignment lookups share the base Cache and Policy, and GetPeriod can insert a new
 * period row when no stored one covers the month.
 */
using CoreComponents.Logging;
using DataModels.Databases;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace JalvaLin.Services
{
    
    public class ETL_ReportDestinationProcessor : ReportDestinationProcessor
    {
        private Logger logger;
        DATIMExchangeDbContext exchangeDbContext;
        /// <summary>
        /// exchangeDbContext is assigned before Initialize runs, so anything Initialize reaches in
        /// this class can already use the context.
        /// </summary>
        public ETL_ReportDestinationProcessor(DataModels.Models.Reporting.ReportSubmission submission,DataModels.Databases.DACDbContext dacDataContext, DATIMExchangeDbContext _exchangeDbContext) : base(submission, dacDataContext)
        {
            logger = new Logger("DatimeExchange_ReportDestinationProcessor");
            exchangeDbContext = _exchangeDbContext;
            Initialize();
        }
        void SetReportMetadata(DataSet dataset)
        {
            foreach (DataTable dt in dataset.Tables)
            {
                // Tables whose name contains "_schema" and the "etl_tables" table are skipped;
                // every other table is cast to DynamicDataTable, so a plain DataTable here throws
                // InvalidCastException.
                if (!dt.TableName.Contains("_schema") && dt.TableName != "etl_tables")
                {
                    SetReportMetadata((DynamicDataTable)dt);
                }
            }
        }
        void SetReportMetadata(DynamicDataTable table)
        {
            for (int i = 0; i < table.Rows.Count; i++)
            {
                var row = table[i];
                SetReportMetadataInfo(row);
            }
        }
        public void Process(DataSet dataset,DataSet originalDataSet)
        {
            EtlXmlConverter converter = new EtlXmlConverter(originalDataSet);
            // Metadata is written into the rows of dataset before conversion, so the converter
            // works on the updated rows; originalDataSet only goes to the converter.
            SetReportMetadata(dataset);
            var documents = converter.ConvertDataSetToXml(dataset);
            SaveRecords(documents);
        }
        protected override string GetConnectionString()
        {
            var connectionString = ConfigurationManager.ConnectionStrings["DATIMExchangeConnection"].ConnectionString;
            return connectionString;
        }
        /// <summary>
        /// Each document gets its own memory stream, connection and command, opened and disposed
        /// per document, so documents are sent one at a time in list order.
        /// </summary>
        void SaveRecords(List<XDocument> documents)
        {
            {
                logger.Info(Submission.Facility + "-" + Submission.HFRCode +" Saving records-" +ReportName);
                foreach (XDocument document in documents)
                {
                    using (MemoryStream mem = new MemoryStream())
                    {
                        using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                        {
                            document.Save(mem);
                            conn.Open();
                            using (SqlCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "spInsertETLXMLPayload";
                                var param1 = new SqlParameter();
                                param1.ParameterName = "@XmlData";
                                param1.SqlDbType = SqlDbType.Xml;
                                var xml = new System.Data.SqlTypes.SqlXml(mem);
                                param1.Value = xml;
                                cmd.Parameters.Add(param1);
                                var param1out = cmd.Parameters.Add("return", SqlDbType.Int);
                                param1out.Direction = ParameterDirection.ReturnValue;
                                // A timeout of 0 lets the stored procedure run with no time limit.
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();
                                int payloadId = (int)param1out.Value;
                            }
                        }
                    }
                }
            }
        }

        List<Datime_Dim_Annual_Facility_Ip_Assignment> GetDatimeAnnualFacilityIpAssignments(DynamicRecordRow dailyClientReport)
        {
            // The cache key is per facility, e.g. FacilityId 42 gives
            // "42_Datime_Annual_Facility_IpAssignment"; an empty list is cached too, so a facility
            // with no assignments is not queried again while the entry lives.
            string cacheKey = dailyClientReport.FacilityId.ToString() + "_Datime_Annual_Facility_IpAssignment";
            var ifpAnnualFacilityAssignment = Cache[cacheKey] as List<Datime_Dim_Annual_Facility_Ip_Assignment>;
            if (ifpAnnualFacilityAssignment != null)
                return ifpAnnualFacilityAssignment;
            ifpAnnualFacilityAssignment = exchangeDbContext.Datime_Dim_Annual_Facility_Ip_Assignments.Where(a => a.facility_id == dailyClientReport.FacilityId).ToList();
            Cache.Add(cacheKey, ifpAnnualFacilityAssignment, Policy);
            return ifpAnnualFacilityAssignment;
        }

        void SetAnnualFacilityIpAssignmentId(DynamicRecordRow dailyClientReport)
        {
            var annualFacilityIpAssignments = GetDatimeAnnualFacilityIpAssignments(dailyClientReport);
            // Takes the first assignment whose StartDate to EndDate range, both ends inclusive,
            // contains report_end_date, or null when none does; report_end_date must already be
            // set, which SetPeriodInformation does first.
            dailyClientReport.annual_facility_ip_assignment_id = annualFacilityIpAssignments.Where(a => a.StartDate <= dailyClientReport.report_end_date && a.EndDate >= dailyClientReport.report_end_date)?.FirstOrDefault()?.annual_facility_ip_assignment_id;
        }

        protected override void SetPeriodInformation(DataModels.Models.Reporting.IQuickData data)
        {
            var dataset = (DynamicRecordRow)data;
            // The first four characters of report_year_month are the year and the rest the month;
            // the period spans that whole month, e.g. month 2 in a leap year ends on day 29.
            if (dataset.Duration=="Monthly")
            {
                var month = Int32.Parse(dataset.report_year_month.Substring(4));
                var year = Int32.Parse(dataset.report_year_month.Substring(0, 4));
                data.PeriodStartDate = new DateTime(year, month, 1);
                data.PeriodEndDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                dataset.report_end_date = data.PeriodEndDate;
               
            }
            else if (dataset.Duration == "Weekly")
            {
                // The period is the calendar month holding the week-end date, while
                // report_end_date keeps the week-end date itself; the cast throws if
                // report_week_end_date is null.
                var date =(DateTime) dataset.report_week_end_date;
                data.PeriodStartDate = new DateTime(date.Year, date.Month, 1);
                data.PeriodEndDate = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
                dataset.report_end_date = date;
            }
            else
            {
                // Any other duration drops the time of day from report_date, and the period start,
                // end and report end all become that single day.
                var date = new DateTime(dataset.report_date.Value.Year, dataset.report_date.Value.Month, dataset.report_date.Value.Day);
                dataset.report_date =date;
                data.PeriodStartDate = date;
                data.PeriodEndDate = date;
                dataset.report_end_date = date;
            }
            if (dataset.DateGenerated == null)
                dataset.DateGenerated = DateTime.Now;
            // The base call comes before the assignment lookup, and the lookup must come after
            // report_end_date was set in each branch above.
            base.SetPeriodInformation(data);
            SetAnnualFacilityIpAssignmentId(dataset);
        }
       
        protected override IPeriod FetchPeriodFromDatabase(DataModels.Models.Reporting.IQuickData data)
        {
            var dataset = (DynamicRecordRow)data;
            return GetPeriod((DateTime)dataset.report_end_date, data.MonthFactor);
        }
        
        /// <summary>
        /// A monthFactor of 0 is treated as 1. The dates are snapped to the first and last day of
        /// endDate's month, so any day in a 30-day month with factor 3 searches for a period of
        /// type GetPeriodType(3) that starts on or before day 1 and ends on or after day 30.
        /// </summary>
        protected override IPeriod GetPeriod(DateTime endDate, int monthFactor)
        {
            if (monthFactor == 0)
                monthFactor = 1;
            var startDate = new DateTime(endDate.Year, endDate.Month, 1);
            var periodTypeName = GetPeriodType(monthFactor);
            endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
            var cacheKey = endDate.ToString() + startDate.ToString() + periodTypeName.ToString()+"etl";
            var period = Cache[cacheKey] as IPeriod;
            if (period != null)
                return period;
            
            // Any stored period of that type covering the whole month matches, so a longer period
            // containing the month is returned as is.
            period = exchangeDbContext.Periods.Include(p => p.PeriodType).Where(p => p.PeriodType.Name == periodTypeName && p.StartDate <= startDate &&p.EndDate>=endDate)
                .FirstOrDefault();
            if (period == null)
            {
                // With no match, a period spanning just this month is inserted and saved at once;
                // Single throws if the type name is missing or not unique.
                period = new DatimePeriod()
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    PeriodTypeId = exchangeDbContext.PeriodTypes.Single(t => t.Name == periodTypeName).Id,
                };
                exchangeDbContext.Periods.Add((DatimePeriod)period);
                exchangeDbContext.SaveChanges();
            }
            Cache.Set(cacheKey, period, Policy);
            return period;
        }
        protected override void FetchFacilityInformationFromDatabase()
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + "  get facility information");
            // Only a found facility is cached, so an unknown HFR code is queried again on every
            // call, and Facility is set to null in that case.
            var cacheKey = Submission.HFRCode + "facility_etl";
            var facility = Cache[cacheKey] as IFacility;
            if (facility == null)
            {
                facility = exchangeDbContext.Facilities.Include(a => a.FacilityType).Where(a => a.FacilityNumber == Submission.HFRCode).FirstOrDefault();
                if (facility != null)
                    Cache.Set(cacheKey, facility, Policy);
            }

            Facility = facility;
            
        }
        protected override void SetFacilityInformation(IQuickData data)
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + " set facility information");
            var report = (DynamicRecordRow)data;
            // Relies on Facility having been loaded; a null Facility throws NullReferenceException
            // here.
            report.FacilityId = Facility.Id;
            report.Facility = Facility.FullName;
            report.HFR_Code = Submission.HFRCode;
        }
    }
}
