/*
 * Runs the non-period ETL for one facility and gathers its output tables into the report
 * generator's result. Run first lets the base class prepare the ETL database. It then executes the
 * sp_data_processing stored procedure while a background thread polls the etl_tracking table and
 * logs each procedure as it starts and completes. After the procedure returns, PopulateReports
 * loads each configured table that exists in the final schema, along with a schema table, a hash
 * table and a list of names, into ETLDynamicReports. The polling thread shares the tracker
 * connection and the two id lists, and it stops when Run's finally block sets IsETLComplete.
 */
namespace Analytics.Service.HelperClasses.Reports
{
    using CoreComponents.Logging;
    using DataModels.Databases;
    using DataModels.Models.Reporting;
    using DataModels.Models.Reporting.ETL;
    using DataModels.Security;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Threading;
    using UIComponents.HelperClasses;
    using UIComponents.Models;

    public class ETLNonPeriodReport : NonPeriodReport<DynamicRecordRow>
    {
        /// <summary>
        /// Ids of etl_tracking rows already logged as running. CheckETLProgress joins them into a
        /// NOT IN list so that each start is logged once. Run seeds the list with 0 so it is never
        /// empty.
        /// </summary>
        private List<int> etlStoreProcedures = new List<int>();
        /// <summary>
        /// Ids of etl_tracking rows already logged as completed. The list is kept the same way as
        /// etlStoreProcedures, so each completion is logged once.
        /// </summary>
        private List<int> etlFinishedStoreProcedures = new List<int>();
        private TimeSpan elapsedTimeSpan;
        /// <summary>
        /// Run opens this connection and the polling thread uses it through CheckETLProgress. Run's
        /// finally block closes it and sets it to null.
        /// </summary>
        private SqlConnection trackerConnection;

        /// <summary>
        /// Set to false before the polling thread starts, and to true when Run ends whether or not
        /// the ETL succeeded. The polling loop exits once it reads true.
        /// </summary>
        public bool IsETLComplete { get; private set; }

        public ETLNonPeriodReport()
        {
            logger = new Logger("ETLNonPeriodReport");
        }

        /// <summary>
        /// Reads the ETL_FINAL_TABLES query text as semicolon-separated name:duration entries and
        /// keeps the part before the first colon, so visits:Daily;tx_curr:Monthly gives visits and
        /// tx_curr. If an entry has no colon, including an empty entry, IndexOf returns -1 and
        /// Substring throws.
        /// </summary>
        private List<string> GetTablesToBeUploaded()
        {
            string[] allTablesAndValues = queries["ETL_FINAL_TABLES"].Sql.Split(";".ToCharArray());
            List<string> tableToUpload = new List<string>();
            foreach (string table in allTablesAndValues)
            {
                tableToUpload.Add(table.Substring(0, table.IndexOf(":")));
            }
            return tableToUpload;
        }

        /// <summary>
        /// Keys the result by each final-schema table whose name also appears in ETL_FINAL_TABLES,
        /// each with an empty column list for GetDynamicTableColumns to fill. Matching is exact and
        /// case-sensitive. A configured name with no such table is silently left out.
        /// </summary>
        private Dictionary<string, List<TableColumnInfo>> GetTablesInFinalSchema()
        {
            var tablesToUpload = this.GetTablesToBeUploaded();
            var tablesInFinalSchema = new Dictionary<string, List<TableColumnInfo>>();
            using (var timeoutChecker = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString()))
            {
                timeoutChecker.Open();

                SqlCommand com = timeoutChecker.CreateCommand();
                com.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE " +
                    "Table_schema = 'final'";

                using (SqlDataReader r = com.ExecuteReader())
                {
                    while (r.Read())
                    {
                        if (tablesToUpload.Contains(r[0].ToString()))
                        {
                            tablesInFinalSchema.Add(r[0].ToString(), new List<TableColumnInfo>());
                        }
                    }
                }
            }
            return tablesInFinalSchema;
        }

        private void GetDynamicTableColumns(Dictionary<string, List<TableColumnInfo>> final_tables)
        {
            using (var timeoutChecker = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString()))
            {
                timeoutChecker.Open();

                SqlCommand com = timeoutChecker.CreateCommand();

                foreach (KeyValuePair<string, List<TableColumnInfo>> entry in final_tables)
                {
                    com.CommandText = "SELECT COLUMN_NAME, DATA_TYPE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE " +
                    "Table_Name = @TableName and Table_schema = 'final'";
                    com.Parameters.Clear();
                    com.Parameters.AddWithValue("@TableName", entry.Key);

                    using (SqlDataReader r = com.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            bool isNullable = false;
                            // INFORMATION_SCHEMA reports nullability as the text YES or NO. Any
                            // value other than YES is treated as not nullable.
                            if (r[2].ToString() == "YES")
                            {
                                isNullable = true;
                            }
                            entry.Value.Add(new TableColumnInfo() { Name = r[0].ToString(), SqlDataType = r[1].ToString(), IsNullable = isNullable });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one table per input, named after it with _hash appended, with a single row
        /// holding the hash of that table's WriteXml output. PopulateReports passes in the schema
        /// tables, so visits_schema_table yields visits_schema_table_hash, a hash of that table's
        /// column names and types.
        /// </summary>
        private List<DataTable> GetFinalTablesHashes(List<DataTable> final_tables)
        {
            List<DataTable> finalDataTables = new List<DataTable>();
            foreach (DataTable dt in final_tables)
            {
                DataTable hashTable = new DataTable(dt.TableName + "_hash");
                hashTable.Columns.Add("HashValue");
                finalDataTables.Add(hashTable);

                using (var stream = new MemoryStream())
                {
                    DataRow hashTableRow = hashTable.NewRow();
                    dt.WriteXml(stream);
                    hashTableRow[0] = DataTransformation.Hash(stream.ToArray());
                    hashTable.Rows.Add(hashTableRow);
                }
            }
            return finalDataTables;
        }

        /// <summary>
        /// Builds the etl_tables table, with one TableName row per dictionary key in the
        /// dictionary's enumeration order.
        /// </summary>
        private DataTable GetListOfFinalTables(Dictionary<string, List<TableColumnInfo>> final_tables)
        {
            DataTable listTable = new DataTable("etl_tables");
            listTable.Columns.Add("TableName");

            foreach (KeyValuePair<string, List<TableColumnInfo>> entry in final_tables)
            {
                DataRow listTableRow = listTable.NewRow();
                listTableRow[0] = entry.Key;
                listTable.Rows.Add(listTableRow);
            }
            return listTable;
        }

        /// <summary>
        /// For each table, builds &lt;name&gt;_schema_table with one ColumnName and DataType row
        /// per column, in the order GetDynamicTableColumns read them. Nullability is not included.
        /// </summary>
        private List<DataTable> GetFinalTablesSchemas(Dictionary<string, List<TableColumnInfo>> final_tables)
        {
            List<DataTable> finalDataTables = new List<DataTable>();
            foreach (KeyValuePair<string, List<TableColumnInfo>> entry in final_tables)
            {
                DataTable schemaTable = new DataTable(entry.Key + "_schema_table");
                finalDataTables.Add(schemaTable);
                
                schemaTable.Columns.Add("ColumnName");
                schemaTable.Columns.Add("DataType");

                foreach (TableColumnInfo c in entry.Value)
                {
                    DataRow schemaTableRow = schemaTable.NewRow();
                    schemaTableRow[0] = c.Name;
                    schemaTableRow[1] = c.SqlDataType;
                    schemaTable.Rows.Add(schemaTableRow);
                }
            }
            return finalDataTables;
        }

        /// <summary>
        /// Loads every row of final.&lt;tableName&gt; into a DynamicDataTable. The given column
        /// list defines which columns are created and copied, and each row is tagged with the
        /// table's duration and the current time.
        /// </summary>
        private DataTable GetDynamicDataInADataTable(string tableName, List<TableColumnInfo> columns)
        {
            var dynamicTable = new DynamicDataTable(tableName);

            string[] tablesAndDurations = queries["ETL_FINAL_TABLES"].Sql.Split(";".ToCharArray());

            // Duration stays Daily when no ETL_FINAL_TABLES entry contains the table name.
            // Otherwise it is the text after the colon of the last entry that contains the name.
            string duration = "Daily";
            foreach (string table in tablesAndDurations)
            {
                if (table.Contains(tableName)) {
                    duration = table.Substring(table.IndexOf(":") + 1);
                }
            }

            using (var timeoutChecker = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString()))
            {
                var tablesInFinalSchema = GetTablesInFinalSchema();
                GetDynamicTableColumns(tablesInFinalSchema);

                timeoutChecker.Open();

                SqlCommand com = timeoutChecker.CreateCommand();

                foreach (TableColumnInfo column in columns)
                {

                    // Columns already present in the DynamicDataTable are kept as they are.
                    // Otherwise, the four SQL date types become DateTime columns whose AllowDBNull
                    // follows the source nullability, and every other type becomes a string
                    // column.
                    if (!dynamicTable.Columns.Contains(column.Name))
                    {
                        if (column.SqlDataType == "date" || column.SqlDataType == "datetime" || column.SqlDataType == "smalldatetime" || column.SqlDataType == "datetime2")
                        {
                            dynamicTable.Columns.Add(new DataColumn() { ColumnName = column.Name, DataType = typeof(DateTime), AllowDBNull = column.IsNullable });
                        }
                        else
                        {
                            dynamicTable.Columns.Add(column.Name);
                        }
                    }
                }

                // Any ] in the name is doubled so it stays inside the bracketed identifier; for
                // example, a]b becomes final.[a]]b].
                com.CommandText = "SELECT * FROM final.[" + tableName.Replace("]", "]]") + "]";
                using (SqlDataReader r = com.ExecuteReader())
                {
                    while (r.Read())
                    {
                        DynamicRecordRow row = dynamicTable.GetNewRow();
                        row.Duration = duration;
                        row.DateGenerated = DateTime.Now;
                        foreach (TableColumnInfo column in columns)
                        {
                            // Values are copied by column name, so every listed column must be
                            // present in the SELECT * result.
                            row[column.Name] = r[column.Name];
                        }
                        dynamicTable.Rows.Add(row);
                    }
                }
            }
            return dynamicTable;
        }

        /// <summary>
        /// Runs on the background thread that Run starts. Every 500 ms it calls CheckETLProgress
        /// until IsETLComplete is true. An exception from a single poll is discarded and polling
        /// continues.
        /// </summary>
        public void CheckProgressUntilEnd()
        {
            while (!IsETLComplete)
            {
                Thread.Sleep(500);
                try
                {
                    CheckETLProgress();
                } catch 
                {
                }
            }
        }

        /// <summary>
        /// Logs, once each, the etl_tracking rows that have appeared since the last poll and the
        /// rows that have newly reached COMPLETED status. It records their ids so later polls skip
        /// them.
        /// </summary>
        public void CheckETLProgress()
        {
            if (IsETLComplete)
            {
                return;
            }

            using (SqlCommand c = trackerConnection.CreateCommand())
            {
                // The recorded ids are joined into the SQL text, which is why the list is never
                // left empty: NOT IN () would not parse. With ids 0, 4 and 7 recorded, the
                // condition reads id NOT IN (0,4,7).
                c.CommandText = "SELECT id, sp_name FROM etl_tracking WHERE id NOT IN (" + string.Join<int>(",", etlStoreProcedures) + ")";

                using (SqlDataReader r = c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        etlStoreProcedures.Add(r.GetInt32(0));
                        logger.Info(dataset.FacilityName + ": " + r.GetString(1) + " Stored Procedure is running");
                    }
                }

                c.CommandText = "SELECT id, sp_name, start_time, end_time FROM etl_tracking WHERE id NOT IN (" + string.Join<int>(",", etlFinishedStoreProcedures) + ") AND status = 'COMPLETED'";

                using (SqlDataReader r = c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        etlFinishedStoreProcedures.Add(r.GetInt32(0));
                        // Running time is end_time minus start_time. A row that started at
                        // 10:00:00 and ended at 10:02:30 is logged as 00:02:30.
                        TimeSpan runningTime = r.GetDateTime(3) - r.GetDateTime(2);
                        logger.Info(string.Format("{0}: {1} Stored Procedure completed running Time taken {2}", dataset.FacilityName, r.GetString(1), runningTime));
                    }
                }
            }

            // The seeded 0 is removed only once a real id has been recorded, so the list still
            // stays non-empty.
            if (etlStoreProcedures.Count > 1 && etlStoreProcedures.Contains(0))
            {
                etlStoreProcedures.Remove(0);
            }

            if (etlFinishedStoreProcedures.Count > 1 && etlFinishedStoreProcedures.Contains(0))
            {
                etlFinishedStoreProcedures.Remove(0);
            }
        }

        /// <summary>
        /// base.Run runs outside the try block. A failure there ends Run before the tracker
        /// connection is opened or the polling thread is started.
        /// </summary>
        public override void Run()
        {
            base.Run();

            var startTime = DateTime.Now;
            
            logger.Log(dataset.FacilityName + ": Running ETL Scripts");

            trackerConnection = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString());
            trackerConnection.Open();

            etlFinishedStoreProcedures.Clear();
            etlStoreProcedures.Clear();
            etlStoreProcedures.Add(0);
            etlFinishedStoreProcedures.Add(0);

            IsETLComplete = false;
            // Marking the thread as background means it does not keep the process alive on its
            // own.
            new Thread(new ThreadStart(CheckProgressUntilEnd)) { IsBackground = true }.Start();

            try
            {
                using (var constion = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString())) {
                    constion.Open();
                    var com = constion.CreateCommand();
                    com.CommandText = "sp_data_processing";
                    // A timeout of 0 lets the stored procedure run for as long as it needs, rather
                    // than being cancelled by the default command timeout.
                    com.CommandTimeout = 0;
                    com.CommandType = CommandType.StoredProcedure;
                    com.ExecuteNonQuery();
                }

                PopulateReports();
            }
            catch (Exception e)
            {
                var exceptionInfo = GenericTools.ExceptionDetails(e, true);
                logger.Error(exceptionInfo);
                logger.Warning("There was an error to run ETL");
            } finally
            {
                trackerConnection.Close();
                trackerConnection = null;
                // This runs on both success and failure, so the polling thread is always told to
                // stop.
                IsETLComplete = true;
                TimeSpan timeTaken = DateTime.Now - startTime;
                logger.Log(string.Format("{0}: Finished running ETL Scripts, Time taken {1}", dataset.FacilityName, timeTaken));
            }
        }

        /// <summary>
        /// Adds tables to ETLDynamicReports in this order: one data table per final table, then one
        /// schema table for each, then one hash table per schema table, and last the etl_tables
        /// list.
        /// </summary>
        private void PopulateReports()
        {
            using (var timeoutChecker = new SqlConnection(GenericTools.GetNonPeriodDatabaseConnectionString()))
            {
                var tables_in_final_schema = GetTablesInFinalSchema();
                GetDynamicTableColumns(tables_in_final_schema);

                timeoutChecker.Open();

                SqlCommand com = timeoutChecker.CreateCommand();

                foreach (KeyValuePair<string, List<TableColumnInfo>> entry in tables_in_final_schema)
                {
                    DataTable table = GetDynamicDataInADataTable(entry.Key, entry.Value);
                    ReportGenerator.Result.ETLDynamicReports.Tables.Add(table);
                }

                var finalTableSchemas = GetFinalTablesSchemas(tables_in_final_schema);
                foreach (DataTable dt in finalTableSchemas)
                {
                    ReportGenerator.Result.ETLDynamicReports.Tables.Add(dt);
                }

                foreach (DataTable dt in GetFinalTablesHashes(finalTableSchemas))
                {
                    ReportGenerator.Result.ETLDynamicReports.Tables.Add(dt);
                }

                ReportGenerator.Result.ETLDynamicReports.Tables.Add(GetListOfFinalTables(tables_in_final_schema));

            }
        }
    }
}
