/*
 * Runs one named query from the generator's query dictionary and appends the result, as a
 * DynamicDataTable named after TableName, to the generator's Result.GenericDynamicReports. With no
 * Param the query runs once, with @EndDate set to the period end or to the current time. With
 * Param, the JSON gives a SQL statement whose rows supply StartDate/EndDate pairs; the query runs
 * once per pair and the results are merged into one table.
 */
using Analytics.Service.Models;
using CoreComponents.Logging;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses.Reports
{
    public class GenericReport : PeriodReport<DynamicRecordRow>
    {
        private const string PARAM_END_DATE = "@EndDate";

        public Logger logger;

        public string ReportName { get; set; }
        public string TableName { get; set; }
        public string Param { get; set; }

        public GenericReport() : base() { }

        /// <summary>
        /// Only DateTime columns get an SqlDataType, "datetime"; every other column gets null,
        /// which the caller treats as untyped.
        /// </summary>
        private List<TableColumnInfo> GetDynamicTableColumns(DataTable dataTable)
        {
            List<TableColumnInfo> tableColumnInfoList = new List<TableColumnInfo>();

            foreach (DataColumn column in dataTable.Columns)
            {

                tableColumnInfoList.Add(new TableColumnInfo() { Name = column.ColumnName, SqlDataType = column.DataType == typeof(DateTime) ? "datetime" : null, IsNullable = column.AllowDBNull });
            }

            return tableColumnInfoList;
        }

        private DynamicDataTable GetDynamicDataInADataTable(DataTable dataTable)
        {
            DynamicDataTable dynamicDataTable = new DynamicDataTable(TableName);

            List<TableColumnInfo> tableColumnInfoList = GetDynamicTableColumns(dataTable);

            foreach (var col in tableColumnInfoList)
            {
                // Since the only type ever set is "datetime", just DateTime source columns become
                // typed DateTime columns here; the other three names never match.
                if (col.SqlDataType == "date" || col.SqlDataType == "datetime" || col.SqlDataType == "smalldatetime" || col.SqlDataType == "datetime2")
                {
                    DataColumn newDataColumn = new DataColumn()
                    {
                        ColumnName = col.Name,
                        DataType = typeof(DateTime),
                        AllowDBNull = col.IsNullable
                    };

                    dynamicDataTable.Columns.Add(newDataColumn);
                }
                else
                {
                    try
                    {
                        // Columns whose name is already present are skipped, and any exception
                        // while adding is swallowed, so the table may have fewer columns than the
                        // source.
                        if (!dynamicDataTable.Columns.Contains(col.Name)) { dynamicDataTable.Columns.Add(col.Name); }
                    }

                    catch (Exception) { }

                }
            }

            foreach (DataRow row in dataTable.Rows)
            {
                DynamicRecordRow dynamicRow = dynamicDataTable.GetNewRow();
                // Every row is stamped with the moment it was copied, not with the period it
                // covers.
                dynamicRow.DateGenerated = DateTime.Now;
                foreach (var col in tableColumnInfoList)
                {
                    // Values are copied by column name, so every name in tableColumnInfoList must
                    // exist in both tables.
                    dynamicRow[col.Name] = row[col.Name];
                }

                dynamicDataTable.Rows.Add(dynamicRow);
            }

            return dynamicDataTable;
        }

        private void RunQueryWithoutParameter(Period period, Query query)
        {
            Dictionary<string, object> parameters = null;

            if (period != null)
            {
                parameters = new Dictionary<string, object>()
                {
                    { PARAM_END_DATE, period.EndDate }
                };
            }
            else
            {
                parameters = new Dictionary<string, object>()
                {
                    { PARAM_END_DATE, DateTime.Now }
                };
            }

            if (period != null)
            {
                logger.Info($"{dataset.FacilityName}: Generating {ReportName} for {period.ShortDescription}");
            }
            else
            {
                logger.Info($"{dataset.FacilityName}: Generating {ReportName}");
            }
            DataTable dataTable = GenericTools.RunQuery(dataset, query, parameters);
            DynamicDataTable dynamicTable = GetDynamicDataInADataTable(dataTable);
            ReportGenerator.Result.GenericDynamicReports.Tables.Add(dynamicTable);
        }
        private void RunQueryWithParameter(Period period, Query query)
        {
            Dictionary<string, object> parameters = null;
            DataTable dataTable= new DataTable();

            // Param is expected to be JSON for GenericParam; malformed JSON throws here before any
            // query runs.
            GenericParam param = JsonConvert.DeserializeObject<GenericParam>(Param);

            // With an empty SqlStatement no query runs, and an empty table with no columns is
            // still added to the results.
            if (!string.IsNullOrEmpty(param.SqlStatement))
            {
                // Each row from this statement must have StartDate and EndDate columns, which
                // become the query's parameters.
                foreach (DataRow dateRow in
                    GenericTools.RunQuery(param.SqlStatement, new Dictionary<string, object> { }, dataset, string.Empty).Rows)
                {
                    logger.Info($"{dataset.FacilityName}: Generating {ReportName} for {dateRow["EndDate"]}");

                    parameters = new Dictionary<string, object>()
                            {
                                { "@StartDate", dateRow["StartDate"] },
                                { PARAM_END_DATE, dateRow["EndDate"] }
                     };

                    DataTable runQueryOutput = GenericTools.RunQuery(dataset, query, parameters);

                    // Merge appends each run's rows into one table, adding any columns that
                    // earlier results lacked.
                    dataTable.Merge(runQueryOutput);
                }
            }

            DynamicDataTable dynamicTable = GetDynamicDataInADataTable(dataTable);

            ReportGenerator.Result.GenericDynamicReports.Tables.Add(dynamicTable);
        }

        /// <summary>
        /// The period argument is used only when Param is empty. A ReportName missing from queries
        /// throws KeyNotFoundException. True is returned whenever no exception escapes.
        /// </summary>
        public override bool Run(Period mostRecentStartingPeriod)
        {
            this.logger = new Logger(TableName);
            // The dataset and db are reloaded on every run from ConnectionString and the
            // connection's HFR code, replacing any values set earlier.
            dataset = Dataset.GetDatasetFromLocalDb(ConnectionString.ToString());
            db = GenericTools.GetLocalDatabase(TELBEZO2Connection.HFRCode);

            Period period = mostRecentStartingPeriod;

            Query query = queries[ReportName];

            if (string.IsNullOrEmpty(Param))
            {
                RunQueryWithoutParameter(period, query);
            }
            else
            {
                RunQueryWithParameter(period, query);
            }
            return true; ;
        }
    }
}
