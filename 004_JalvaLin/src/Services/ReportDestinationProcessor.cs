/*
 * Base for destination processors that turn parsed report records into rows and pass them to a SQL
 * Server stored procedure as one table-valued parameter. The list overload of Process builds the
 * column layout from the first record, fills in each record's location, DATIM mapping, period and
 * version metadata, and adds one row per record. SaveRecords then calls the procedure and requires
 * its return value to equal the row count. Subclasses supply the connection string, facility
 * lookup, period lookup and facility fields, whose base versions throw NotImplementedException.
 * Initialize loads Facility before Mapping because the mapping query reads
 * Facility.OrganizationUnitId.
 */
using CoreComponents.Logging;
using JalvaLin.Properties;
using DataModels.Databases;
using DataModels.Models.Interoperability;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;

namespace JalvaLin.Services
{
    public abstract class ReportDestinationProcessor
    {
        private Logger logger;

        /// <summary>
        /// Properties with these names are left out of the table, along with any property marked
        /// NotMapped, so they are never sent to the procedure.
        /// </summary>
        private List<string> ignoredColumns = new List<string>() { "FacilityInfo", "Period", "Id" };

        /// <summary>
        /// Maps a month count to a period type name. Zero is treated as 1, so both give MONTHLY,
        /// and 3 gives QUARTERLY; any value other than 1, 3, 6 and 9 throws ArgumentException.
        /// </summary>
        protected string GetPeriodType(int monthFactor)
        {
            if (monthFactor == 0)
                monthFactor = 1;

            switch (monthFactor)
            {
                case 1: return "MONTHLY";
                case 3: return "QUARTERLY";
                case 6: return "SIXMONTHLY";
                case 9: return "NINEMONTHLY";
                default: throw new ArgumentException("Invalid month factor");
            }
        }

        public string ReportName { get; private set; }
        protected DACDbContext DacDataContext { get; }
        public ReportSubmission Submission { get; }
        public IFacility Facility { get; set; }
        public ExternalSystemOrganizationUnit Mapping { get; set; }

        /// <summary>
        /// MemoryCache.Default is process-wide, so entries stored by one processor are visible to
        /// others. Items added with Policy expire only after 24 hours without being read.
        /// </summary>
        protected ObjectCache Cache = MemoryCache.Default;
        protected CacheItemPolicy Policy { get; } = new CacheItemPolicy();

        /// <summary>
        /// Set by the list overload of Process and read by SaveRecords, so SaveRecords uses the
        /// procedure, parameter and table left by the most recent list call.
        /// </summary>
        private string _procedureName = string.Empty;
        private string _parameterName = string.Empty;

        private DataTable dataTable = null;

        public ReportDestinationProcessor(ReportSubmission submission, DACDbContext dacDataContext)
        {
            Policy.SlidingExpiration = TimeSpan.FromHours(24);
            DacDataContext = dacDataContext;
            Submission = submission;
            logger = new Logger("ReportDestinationProcessor");
        }

        protected virtual string GetConnectionString()
        {
            throw new NotImplementedException();
        }

        protected void Initialize()
        {
            FetchFacilityInformationFromDatabase();
            GetMappingInformation();
        }

        protected virtual void FetchFacilityInformationFromDatabase()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// fetch period from database 
        /// </summary>
        /// <param name="endDate"></param>
        /// <param name="monthFactor"></param>
        /// <returns></returns>
        protected virtual IPeriod GetPeriod(DateTime endDate, int monthFactor)
        {
            throw new NotImplementedException();
        }

        protected virtual IPeriod FetchPeriodFromDatabase(IQuickData data)
        {
            return GetPeriod(data.PeriodEndDate, data.MonthFactor);
        }

        protected void GetMappingInformation()
        {
            // FirstOrDefault leaves Mapping null when no DATIM unit matches the facility's
            // organization unit; SetPepFarInfomation then leaves DATIM_Uid untouched.
            Mapping = DacDataContext.ExternalSystemOrganizationUnits.Where(m => m.ExternalSystem.Name == "DATIM" && m.OrganizationUnitId == Facility.OrganizationUnitId).FirstOrDefault();
        }

        protected virtual void SaveRecords()
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + " Saving records-" + ReportName);

            // An empty table skips the database call and only logs a message. This is also the
            // outcome when every record was filtered out.
            if (dataTable.Rows.Count > 0)
            {
                using (var connection = new SqlConnection(GetConnectionString()))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = _procedureName;

                        var queryParameter1 = new SqlParameter();
                        queryParameter1.ParameterName = _parameterName;
                        queryParameter1.SqlDbType = SqlDbType.Structured;
                        queryParameter1.Value = dataTable;

                        command.Parameters.Add(queryParameter1);
                        SqlParameter parameter = command.Parameters.Add("return", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.ReturnValue;

                        // A timeout of 0 lets the procedure run without a time limit.
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                        int returnCode = (int)parameter.Value;

                        // The procedure's return value must equal the number of rows sent. For
                        // example, 50 rows with a return of 48 throws
                        // PartialRecordsUpdatedException, which FileProcessor turns into a Failed
                        // submission.
                        if (returnCode != dataTable.Rows.Count)
                        {
                            logger.Error(string.Format("{0}-{1} expected {2} but {3} found -{4}", Submission.Facility, Submission.HFRCode, dataTable.Rows.Count, returnCode, ReportName));
                            throw new PartialRecordsUpdatedException();
                        }
                    }
                }
                logger.Info(string.Format("{0}-{1} Save records success -{2} records -{3}", Submission.Facility, Submission.HFRCode, dataTable.Rows.Count, ReportName));
            }
            else
                logger.Info(Submission.Facility + "-" + Submission.HFRCode + " could not be saved there are  no records -" + ReportName);
        }

        /// <summary>
        /// Builds the columns from the first record's runtime type only, since the loop breaks
        /// after one item; an empty list yields a table with no columns. Nullable properties are
        /// unwrapped to their underlying type because a DataColumn cannot be declared as
        /// Nullable&lt;T&gt;.
        /// </summary>
        private void CreateDataTable(List<IQuickData> datas)
        {
            dataTable = new DataTable();

            foreach (IQuickData cqi in datas)
            {
                foreach (System.Reflection.PropertyInfo prop in cqi.GetType().GetProperties())
                {
                    var notMappedAttribute = prop.GetCustomAttribute(typeof(NotMappedAttribute));

                    if (notMappedAttribute == null && !ignoredColumns.Contains(prop.Name))
                    {
                        Type type = prop.PropertyType;

                        if (prop.PropertyType.IsGenericType)
                            type = prop.PropertyType.GenericTypeArguments[0];

                        dataTable.Columns.Add(prop.Name, type);
                    }
                }

                break;
            }
        }

        /// <summary>
        /// Fills only the properties that have a matching column, writing DBNull.Value for nulls;
        /// properties without a column are skipped.
        /// </summary>
        private void InsertDataToDataTable(IQuickData data)
        {
            DataRow dataRow = dataTable.NewRow();

            foreach (System.Reflection.PropertyInfo prop in data.GetType().GetProperties())
            {
                var value = prop.GetValue(data, null);

                if (dataTable.Columns.Contains(prop.Name))
                    if (value != null)
                        dataRow[prop.Name] = value;
                    else
                        dataRow[prop.Name] = DBNull.Value;
            }

            dataTable.Rows.Add(dataRow);
        }

        /// <summary>
        /// Facility and location are set before the DATIM mapping and period, and the version
        /// fields are set last.
        /// </summary>
        protected void SetReportMetadataInfo(IQuickData reportData)
        {
            this.SetFacilityInformation(reportData);
            SetLocationData(reportData);
            SetPepFarInfomation(reportData);
            this.SetPeriodInformation(reportData);
            SetApplicationInformation(reportData);
        }

        protected virtual void SetFacilityInformation(IQuickData data)
        {
            throw new NotImplementedException();
        }

        protected virtual void SetPeriodInformation(IQuickData data)
        {
            IPeriod iPeriod = FetchPeriodFromDatabase(data);
            data.PeriodId = iPeriod.Id;
            data.PeriodStartDate = iPeriod.StartDate;
            data.PeriodEndDate = iPeriod.EndDate;
        }

        private void SetLocationData(IQuickData data)
        {
            data.Region = Submission.Region;
            data.Council = Submission.Council;
        }

        /// <summary>
        /// DynamicRecordRow records get their metadata set but are not added to the shared table.
        /// </summary>
        private void ProcessRecord(IQuickData record)
        {
            record.DateReceived = Submission.DateReceived;

            SetReportMetadataInfo(record);

            if (record.GetType() != typeof(DynamicRecordRow))
                InsertDataToDataTable(record);
        }

        public virtual void Process(List<IQuickData> datas, string procedureName, string parameterName)
        {
            _procedureName = procedureName;
            _parameterName = parameterName;
            ReportName = procedureName;

            CreateDataTable(datas);

            // Both strings use the same format, so the comparison works by calendar month. A
            // record whose period starts in the current month is skipped and never saved, while
            // records from earlier months go through.
            string currentMonth = (DateTime.Now).ToString("yyy-MM") + "-01";

            foreach (var data in datas)
            {
                string periodMonth = data.PeriodStartDate.ToString("yyy-MM") + "-01"; ;

                if (!periodMonth.Equals(currentMonth))
                    ProcessRecord(data);
            }

            SaveRecords();
        }

        /// <summary>
        /// Sets metadata on every row with no current-month filter, then calls SaveRecords with the
        /// table and procedure names the instance already holds.
        /// </summary>
        public virtual void Process(DynamicDataTable dynamicDataTable)
        {
            foreach (DynamicRecordRow dynamicRecordRow in dynamicDataTable.Rows)
            {
                ProcessRecord(dynamicRecordRow);
            }

            SaveRecords();
        }

        private void SetPepFarInfomation(IQuickData data)
        {
            if (data != null && Mapping != null)
                data.DATIM_Uid = this.Mapping.UId;
        }

        /// <summary>
        /// Copies both version fields from the submission and stamps DateReceived with the current
        /// time.
        /// </summary>
        private void SetApplicationInformation(IQuickData data)
        {
            data.TELBEZO2Version = Submission.TELBEZO2Version;
            data.TELBEZOAnalyticsVersion = Submission.DACVersion;
            data.DateReceived = DateTime.Now;
        }
    }
}
