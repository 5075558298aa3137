/*
 * Loads a submitted dynamic data table into the DATIM exchange database, and looks up periods and
 * facilities in that database along the way. Process stores the table in a field and then hands it
 * to the base processor. SaveRecords, the schema sync and SetSession all read that field, so
 * Process has to run first. SaveRecords stamps every row with a new session id, creates or widens
 * the destination table, bulk-copies the rows, and then runs follow-up scripts chosen by the
 * table's RoutineTaskQueries entry. GetPeriod and FetchFacilityInformationFromDatabase share the
 * base class Cache; missing periods are created, while facility lookups only read.
 */
using CoreComponents.Logging;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using DataModels.Models.Sync;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using UIComponents.HelperClasses.Migration;

namespace JalvaLin.Services
{
    public class Generic_ReportDestinationProcessor : ReportDestinationProcessor
    {
        private Logger logger;
        /// <summary>
        /// Set by Process and read by every save step; it stays null until Process runs.
        /// </summary>
        DataModels.Models.Reporting.ETL.DynamicDataTable _dynamicDataTable = null;

        /// <summary>
        /// Exchange database context supplied by the caller, used for period and facility lookups
        /// and for inserting new periods.
        /// </summary>
        DATIMExchangeDbContext exchangeDbContext;

        public Generic_ReportDestinationProcessor(ReportSubmission submission, DACDbContext dacDataContext, DATIMExchangeDbContext _exchangeDbContext) : base(submission, dacDataContext)
        {
            logger = new Logger("Generic_ReportDestinationProcessor");
            exchangeDbContext = _exchangeDbContext;
            Initialize();
        }

        public override void Process(DynamicDataTable dynamicDataTable)
        {
            _dynamicDataTable = dynamicDataTable;
            // The table is stored before delegating because the overridden steps read it from the
            // field, not from a parameter.
            base.Process(dynamicDataTable);
        }

        protected override string GetConnectionString()
        {
            // Throws NullReferenceException if the DATIMExchangeConnection entry is missing from
            // the configuration.
            return ConfigurationManager.ConnectionStrings["DATIMExchangeConnection"].ConnectionString;
        }

        protected override IPeriod GetPeriod(DateTime endDate, int monthFactor)
        {
            // A factor of 0 is treated as one month.
            if (monthFactor == 0) monthFactor = 1;

            // Set startDate and EndDate
            endDate = new DateTime(endDate.Year, endDate.Month, DateTime.DaysInMonth(endDate.Year, endDate.Month));
            // Steps back factor minus one months and then snaps to day 1, so an end date in month
            // 3 with factor 3 gives a period from day 1 of month 1 to the last day of month 3.
            var startDate = endDate.AddMonths((monthFactor - 1) * -1);
            startDate = new DateTime(startDate.Year, startDate.Month, 1);

            // Determine PeriodTypeName
            string periodTypeName = GetPeriodType(monthFactor);

            // Check Cache for a period first
            var cacheKey = endDate.ToString() + startDate.ToString() + periodTypeName.ToString() + "generic";
            // The key joins both dates, the period type name and a fixed suffix, so it only
            // matches this exact range and type.
            var periodInfo = Cache[cacheKey] as IPeriod;
            if (periodInfo is IPeriod) return periodInfo;

            // SingleOrDefault throws if more than one period matches the type and both dates.
            periodInfo = exchangeDbContext.Periods.Include(p => p.PeriodType).Where(p => p.PeriodType.Name == periodTypeName && p.StartDate == startDate && p.EndDate == endDate).SingleOrDefault();

            if (periodInfo == null)
            {
                // A missing period is created and saved at once; PeriodTypes.Single throws unless
                // exactly one type has this name.
                periodInfo = new DatimePeriod()
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    PeriodTypeId = exchangeDbContext.PeriodTypes.Single(t => t.Name == periodTypeName).Id
                };

                exchangeDbContext.Periods.Add((DatimePeriod)periodInfo);
                exchangeDbContext.SaveChanges();
            }

            // Found periods and newly created periods are both cached under the same policy.
            Cache.Set(cacheKey, periodInfo, Policy);

            return periodInfo;
        }

        private void BuildAndSynchronizeSchema(SqlConnection connection)
        {
            /**SCHEMA**/
            var sqlCommands = new List<string>().ToArray();
            // An empty column list is taken to mean that the table does not exist yet.
            var columnNamesList = TableScripter.GetAllColumnNamesOfATable(_dynamicDataTable.TableName, connection);

            if (columnNamesList.Count == 0)
            {
                /** Does not exist **/
                sqlCommands = TableScripter.BuildCreateTableScript(_dynamicDataTable);
            }
            else
            {
                /** Table exists so just compare and synchronize **/
                /** COMPARISON OF TABLE COLUMNS **/
                var columnNamesNotFound = new List<DataColumn>();
                foreach (DataColumn column in _dynamicDataTable.Columns)
                {
                    // Column names are compared without regard to case; columns that exist in the
                    // database but not in the data are left as they are.
                    if (!columnNamesList.Where(a => a.ToLower() == column.ColumnName.ToLower()).Any())
                        columnNamesNotFound.Add(column);
                }

                sqlCommands = TableScripter.AddsColumnsToATable(columnNamesNotFound);
            }

            // Scripts run in order on one command, each replacing the previous command text.
            if (sqlCommands.Count() > 0)
            {
                using (var command = connection.CreateCommand())
                {
                    foreach (var sqlCommandString in sqlCommands)
                    {
                        command.CommandText = sqlCommandString;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private Guid SetSession()
        {
            //set sessionid for current submitted data
            Guid sessionId = Guid.NewGuid();
            // Every row gets the same new id, which SaveRecords later uses to flag this batch; the
            // table must contain a SessionId column or the indexer throws.
            foreach (DataRow row in _dynamicDataTable.Rows)
                row["SessionId"] = sessionId;

            return sessionId;
        }

        protected override void SaveRecords()
        {
            // Rows are stamped before the bulk copy so the session id is written along with them.
            var sessionId = SetSession();

            // First throws when no routine task entry exists for this table name; the entry's
            // DeleteOldData flag picks the follow-up script.
            var routineQuery = DacDataContext.RoutineTaskQueries.Where(a => a.TableName == _dynamicDataTable.TableName).First();

            using (SqlConnection connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();

                // Runs before the bulk copy so every mapped column exists at the destination.
                BuildAndSynchronizeSchema(connection);

                SqlBulkCopy bulkInsert = new SqlBulkCopy(connection);
                // The timeout is in seconds, which makes it 30 minutes.
                bulkInsert.BulkCopyTimeout = 1800;
                bulkInsert.DestinationTableName = _dynamicDataTable.TableName;
                // Mapping by name makes the copy independent of the destination's column order.
                foreach (DataColumn column in _dynamicDataTable.Columns)
                    bulkInsert.ColumnMappings.Add(column.ColumnName, column.ColumnName);

                bulkInsert.WriteToServer(_dynamicDataTable);

                /** EXTRA PROCESSING **/
                using (var command = connection.CreateCommand())
                {
                    /** Delete existing and Update to latest **/
                    //Update AgencyId, PartnerId and TierId to latest 
                    command.CommandText = Properties.Resources.UpdateRecordAgencyTierAndPartner.Replace("table_name", _dynamicDataTable.TableName);
                    // Resource scripts use the literal text table_name as a placeholder for the
                    // destination table.
                    command.ExecuteNonQuery();

                    // Either branch leaves one script in CommandText, and that script runs at the
                    // end of this block.
                    if (routineQuery.DeleteOldData == true)
                    {
                        command.CommandText = Properties.Resources.DeleteOldRecords.Replace("table_name", _dynamicDataTable.TableName);
                    }
                    else
                    {
                        //reset all latest table
                        command.CommandText = string.Format("update [{0}] set LatestData =1 where SessionId = @SessionId", _dynamicDataTable.TableName.Replace("]", "]]"));
                        // Closing brackets in the table name are doubled so it stays one bracketed
                        // identifier; the session id is bound as a parameter and then cleared so
                        // it is not carried into the next script.
                        command.Parameters.AddWithValue("@SessionId", sessionId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();

                        // This script uses TEPI_BaseLine as its table placeholder, and its
                        // @SessionId token is replaced with the id's text instead of being bound.
                        command.CommandText = Properties.Resources.UpdateLastData.Replace("TEPI_BaseLine", _dynamicDataTable.TableName).Replace("@SessionId", sessionId.ToString());
                    }

                    command.ExecuteNonQuery();
                }
            }
        }

        protected override void FetchFacilityInformationFromDatabase()
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode +" get facility information");
            /** FETCH FACILITY INFORMATION **/
            var cacheKey = Submission.HFRCode + "facility_generic";

            // A cache hit sets Facility and skips the query.
            var facilityInfo = Cache[cacheKey] as IFacility;
            if (facilityInfo is IFacility) { Facility = facilityInfo; return; }

            facilityInfo = exchangeDbContext.Facilities
                .Include(a => a.FacilityType)
                .Where(a => a.FacilityNumber == Submission.HFRCode)
                .FirstOrDefault();

            // Only facilities that are found get cached, so an unknown HFR code is queried again
            // next time and leaves Facility null.
            if (facilityInfo != null) Cache.Set(cacheKey, facilityInfo, Policy);
            Facility = facilityInfo;
        }

        protected override void SetFacilityInformation(IQuickData data)
        {
            logger.Info(Submission.Facility + "-" + Submission.HFRCode + " set facility information");
            // Requires Facility from FetchFacilityInformationFromDatabase to be non-null; it
            // copies the facility's id, full name and facility number onto the record.
            data.FacilityId = Facility.Id;
            data.Facility = Facility.FullName;
            data.HFR_Code = Facility.FacilityNumber;
        }
    }
}
