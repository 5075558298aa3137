/*
 * Holds one period report's results as typed lists plus two sets of dynamic tables, and converts
 * them to and from a DataSet that is saved as XML. CreateDataSet turns each list into a table by
 * reflecting over its item type's public properties, then copies the dynamic tables in.
 * GetResultFromDataSet reads the XML back and rebuilds typed items by matching column names to
 * property names. It fills each item's period dates from a PeriodName column or from the table
 * name. On load, an item whose start and end dates match an earlier item in the same table is
 * dropped, and generic tables need a per-table schema file next to the dataset file.
 */
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using DataModels.Models.Reporting.PMTCT_EID;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DataModels.Models.Reporting
{
    public class PeriodReportResult
    {
        /// <summary>
        /// Replaced as a whole on load when an Info table exists; otherwise it keeps this empty
        /// default instance.
        /// </summary>
        public PeriodReportResultInfo Info { get; set; } = new PeriodReportResultInfo();
        /// <summary>
        /// The typed lists are get-only, so loading appends to them with AddRange rather than
        /// assigning new lists.
        /// </summary>
        public List<QuickCQIData> CQIDatas { get; } = new List<QuickCQIData>();
        public List<NonCQIData> NonCQIDatas { get; } = new List<NonCQIData>();
        public List<DBSCollection12Month> DBSCollection12Months { get; } = new List<DBSCollection12Month>();
        public List<DBSCollection24Month> DBSCollection24Months { get; } = new List<DBSCollection24Month>();
        public List<DBSCollection2Month> DBSCollection2Months { get; } = new List<DBSCollection2Month>();
        public List<DBSSampleCollectionToResultsReturn> DBSSampleCollectionToResultsReturns { get; } = new List<DBSSampleCollectionToResultsReturn>();
        public List<FinalOutcomesHEI24MonthsAfterBirth> FinalOutcomesHEI24MonthsAfterBirths { get; } = new List<FinalOutcomesHEI24MonthsAfterBirth>();
        public List<WomenDeliveredToHEIRegistration> WomenDeliveredToHEIRegistrations { get; } = new List<WomenDeliveredToHEIRegistration>();
        /// <summary>
        /// Filled on load from the tables listed in etl_tables; CreateDataSet copies every table
        /// here into its output.
        /// </summary>
        public DataSet ETLDynamicReports { get; set; } = new DataSet();
        public DataSet GenericDynamicReports { get; set; } = new DataSet();
        /// <summary>
        /// The raw set read by GetResultFromDataSet; it stays null on instances built any other
        /// way.
        /// </summary>
        public DataSet OriginalDataSet { get; set; }
        /// <summary>
        /// Adds one column per public property except Period. A generic property type is reduced to
        /// its first type argument, so an int? property yields an int column, because DataColumn
        /// does not accept Nullable types.
        /// </summary>
        private void CreateTableColumnsBasedOnObjectProperts(DataTable dataTable, object obj)
        {
            var props = obj.GetType().GetProperties().Where(a => a.Name != nameof(QuickCQIData.Period));
            foreach (var col in props)
            {
                var type = col.PropertyType;
                if (col.PropertyType.IsGenericType)
                    type = col.PropertyType.GenericTypeArguments[0];
                dataTable.Columns.Add(col.Name, type);
            }
        }
        /// <summary>
        /// Builds a table either from a list, with one row per non-null item, or, when the list is
        /// null, from a single object as one row. The else branches pair with the datas null
        /// checks, so _obj is ignored whenever a list is given, even an empty one; an empty list
        /// yields a table with no columns and no rows.
        /// </summary>
        private DataTable CreateDataTable(string tableName, List<IQuickData> datas, object _obj = null)
        {
            var dataTable = new DataTable();
            dataTable.TableName = tableName;

            if (datas != null)
                foreach (var data in datas)
                {
                    // Columns come from the first non-null item only, so every later item must
                    // expose the same property names or the row assignment throws.
                    if (data == null)
                    {
                        continue;
                    }
                    CreateTableColumnsBasedOnObjectProperts(dataTable, data);
                    break;
                }
            else if (_obj != null)
                CreateTableColumnsBasedOnObjectProperts(dataTable, _obj);

            if (datas != null)
                foreach (var data in datas)
                {
                    if (data == null)
                        continue;
                    var row = dataTable.NewRow();
                    foreach (var prop in data.GetType().GetProperties().Where(a => a.Name != nameof(QuickCQIData.Period)))
                    {
                        var value = prop.GetValue(data);
                        // Null values are skipped, which leaves the cell as DBNull.
                        if (value != null)
                            row[prop.Name] = value;
                    }
                    dataTable.Rows.Add(row);
                }
            else if (_obj != null)
            {
                var row = dataTable.NewRow();
                foreach (var prop in _obj.GetType().GetProperties().Where(a => a.Name != nameof(QuickCQIData.Period)))
                {
                    var value = prop.GetValue(_obj);
                    if (value != null)
                        row[prop.Name] = value;
                }
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }
        /// <summary>
        /// These fixed table names must match the names GetResultFromDataSet looks up, including
        /// the mixed casing of PMTCT_DbsCollection2Months.
        /// </summary>
        public DataSet CreateDataSet()
        {
            var ds = new DataSet();
            ds.DataSetName = "CQIReports";
            ds.Tables.Add(CreateDataTable("Info", null, Info));
            ds.Tables.Add(CreateDataTable("CQI", CQIDatas.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("NonCQI", NonCQIDatas.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("PMTCT_DbsCollection2Months", DBSCollection2Months.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("PMTCT_DBSCollection12Months", DBSCollection12Months.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("PMTCT_DBSCollection24Months", DBSCollection24Months.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("PMTCT_FinalOutcomesHEI24MonthsAfterBirth", FinalOutcomesHEI24MonthsAfterBirths.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("PMTCT_WomenDeliveredToHEIRegistration", WomenDeliveredToHEIRegistrations.Select(a => (IQuickData)a).ToList()));
            ds.Tables.Add(CreateDataTable("PMTCT_DBSSampleCollectionToResultsReturn", DBSSampleCollectionToResultsReturns.Select(a => (IQuickData)a).ToList()));

            // A DataTable can belong to only one DataSet, so each dynamic table is copied with
            // Clone (schema only) and a row-by-row copy instead of being added directly.
            foreach (DataTable dataTable in ETLDynamicReports.Tables)
            {
                var newDataTable = dataTable.Clone();
                foreach (DataRow row in dataTable.Rows)
                {
                    var newRow = newDataTable.NewRow();
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        newRow[column.ColumnName] = row[column.ColumnName];
                    }
                    newDataTable.Rows.Add(newRow);
                }
                ds.Tables.Add(newDataTable);
            }

            foreach (DataTable dataTable in GenericDynamicReports.Tables)
            {
                var newDataTable = dataTable.Clone();
                foreach (DataRow row in dataTable.Rows)
                {
                    var newRow = newDataTable.NewRow();
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        newRow[column.ColumnName] = row[column.ColumnName];
                    }
                    newDataTable.Rows.Add(newRow);
                }
                ds.Tables.Add(newDataTable);
            }

            return ds;
        }
        /// <summary>
        /// Expects XML shaped like the output of CreateDataSet. The directory and the base file
        /// name are passed on so that generic tables can find their schema files.
        /// </summary>
        public static PeriodReportResult GetResultFromDataSet(string datasetPath)
        {
            var directoryPath = System.IO.Path.GetDirectoryName(datasetPath);
            var reportDs = new DataSet();
            reportDs.ReadXml(datasetPath);
            var result = new PeriodReportResult();

            result.OriginalDataSet = reportDs;
            // Only the first Info row is used, so an Info table with no rows makes the [0] index
            // throw.
            if (reportDs.Tables["Info"] != null)
                result.Info = (PeriodReportResultInfo)GetObjectFromTable(reportDs.Tables["Info"], typeof(PeriodReportResultInfo))[0];
            result.CQIDatas.AddRange(GetObjectsFromTable(reportDs, "CQI", typeof(QuickCQIData)).Select(a => (QuickCQIData)a));
            result.NonCQIDatas.AddRange(GetObjectsFromTable(reportDs, "NonCQI", typeof(NonCQIData)).Select(a => (NonCQIData)a));
            result.DBSCollection2Months.AddRange(GetObjectsFromTable(reportDs, "PMTCT_DbsCollection2Months", typeof(DBSCollection2Month)).Select(a => (DBSCollection2Month)a));
            result.DBSCollection12Months.AddRange(GetObjectsFromTable(reportDs, "PMTCT_DBSCollection12Months", typeof(DBSCollection12Month)).Select(a => (DBSCollection12Month)a));
            result.DBSCollection24Months.AddRange(GetObjectsFromTable(reportDs, "PMTCT_DBSCollection24Months", typeof(DBSCollection24Month)).Select(a => (DBSCollection24Month)a));
            result.FinalOutcomesHEI24MonthsAfterBirths.AddRange(GetObjectsFromTable(reportDs, "PMTCT_FinalOutcomesHEI24MonthsAfterBirth", typeof(FinalOutcomesHEI24MonthsAfterBirth)).Select(a => (FinalOutcomesHEI24MonthsAfterBirth)a));
            result.WomenDeliveredToHEIRegistrations.AddRange(GetObjectsFromTable(reportDs, "PMTCT_WomenDeliveredToHEIRegistration", typeof(WomenDeliveredToHEIRegistration)).Select(a => (WomenDeliveredToHEIRegistration)a));
            result.DBSSampleCollectionToResultsReturns.AddRange(GetObjectsFromTable(reportDs, "PMTCT_DBSSampleCollectionToResultsReturn", typeof(DBSSampleCollectionToResultsReturn)).Select(a => (DBSSampleCollectionToResultsReturn)a));
            // ETL and generic tables are rebuilt from the same loaded set, so a table can appear
            // both in OriginalDataSet and in one of these sets.
            result.ETLDynamicReports = GetETLDataSetFromDataSet(reportDs);
            result.GenericDynamicReports = GetGenericDataSetFromDataSet(reportDs, directoryPath, System.IO.Path.GetFileNameWithoutExtension(datasetPath));

            return result;
        }

        /// <summary>
        /// Matches three-letter English month abbreviations, ignoring case. Anything else returns
        /// 0, which makes DateTime.DaysInMonth throw later; the caller's catch then leaves the
        /// dates unset.
        /// </summary>
        static int GetMonthNumberFromMonthShortName(string shortname)
        {
            var monthNumber = 0;
            if (shortname.Equals("Jan", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 1;
            else if (shortname.Equals("Feb", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 2;
            else if (shortname.Equals("Mar", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 3;
            else if (shortname.Equals("Apr", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 4;
            else if (shortname.Equals("May", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 5;
            else if (shortname.Equals("Jun", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 6;
            else if (shortname.Equals("Jul", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 7;
            else if (shortname.Equals("Aug", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 8;
            else if (shortname.Equals("Sep", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 9;
            else if (shortname.Equals("Oct", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 10;
            else if (shortname.Equals("Nov", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 11;
            else if (shortname.Equals("Dec", StringComparison.InvariantCultureIgnoreCase))
                monthNumber = 12;

            return monthNumber;
        }
        /// <summary>
        /// Start is day 1 and end is the month's last day at midnight: month 2 in a leap year ends
        /// on day 29, and month 4 ends on day 30.
        /// </summary>
        static void SetStartAndEndDate(int year, int month, IQuickData data)
        {
            data.PeriodStartDate = DateTime.Parse(string.Format("{0}-{1}-01", year, month));
            var days = DateTime.DaysInMonth(year, month);
            data.PeriodEndDate = DateTime.Parse(string.Format("{0}-{1}-{2}", year, month, days));
        }
        /// <summary>
        /// Reads the month from characters 0-2 and a four-digit year from characters 4-7, so text
        /// made of "Apr", one separator and the year sets April days 1 to 30. Text shorter than
        /// eight characters, an unknown month or any other exception is swallowed and leaves the
        /// dates as they were; a non-numeric year is skipped without throwing.
        /// </summary>
        static void SetStartAndEndDateFromReportName(string monthShortDescription, IQuickData data)
        {
            try
            {
                var monthShortName = monthShortDescription.Substring(0, 3);
                var yearText = monthShortDescription.Substring(4, 4);
                var month = GetMonthNumberFromMonthShortName(monthShortName);
                if (int.TryParse(yearText, out int year))
                    SetStartAndEndDate(year, month, data);
            }
            catch { }

        }

        /// <summary>
        /// True for reference types other than string, so class, array and list properties are not
        /// read from columns. Nullable&lt;T&gt; is a struct and is still read.
        /// </summary>
        static bool IsColumnObjectProperty(Type type)
        {
            if (type.IsClass && !type.IsPrimitive && type != typeof(string))
                return true;
            return false;
        }
        static List<object> GetObjectFromTable(DataTable dataTable, Type type)
        {
            var objs = new List<object>();
            foreach (DataRow row in dataTable.Rows)
            {
                // The type needs a public parameterless constructor; CreateInstance looks the type
                // up by its full name in the type's own assembly.
                var obj = type.Assembly.CreateInstance(type.FullName);

                foreach (var prop in type.GetProperties())
                {
                    if (dataTable.Columns.Contains(prop.Name)
                        && !IsColumnObjectProperty(prop.PropertyType))
                    {
                        var value = row[prop.Name];
                        if (value != null && value != DBNull.Value)
                        {
                            var propType = prop.PropertyType;
                            if (prop.PropertyType.IsGenericType)
                                propType = prop.PropertyType.GenericTypeArguments[0];
                            // Values go through their text form, so conversion works whether the
                            // column holds strings or typed values. Only double parsing is fixed
                            // to the invariant culture and the rest use the current culture; a
                            // value that does not parse throws out of the whole load.
                            if (propType == typeof(DateTime))
                                prop.SetValue(obj, DateTime.Parse(value.ToString()));
                            else if (propType == typeof(int))
                                prop.SetValue(obj, int.Parse(value.ToString()));
                            else if (propType == typeof(double))
                                prop.SetValue(obj, double.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture));
                            else if (propType == typeof(bool))
                                prop.SetValue(obj, bool.Parse(value.ToString()));
                            else if (propType == typeof(Guid))
                                prop.SetValue(obj, Guid.Parse(value.ToString()));
                            else prop.SetValue(obj, value);
                        }
                    }
                }
                if (obj is IQuickData quickdata)
                {
                    // A PeriodName value that parses overrides any dates just read from columns.
                    // If both dates are still DateTime.MinValue afterwards, the table's own name
                    // is tried as the period text.
                    if (dataTable.Columns.Contains("PeriodName"))
                        SetStartAndEndDateFromReportName(row["PeriodName"].ToString(), quickdata);
                    if (quickdata.PeriodStartDate == DateTime.MinValue && quickdata.PeriodEndDate == DateTime.MinValue)
                        SetStartAndEndDateFromReportName(dataTable.TableName, quickdata);
                }
                objs.Add(obj);
            }
            return objs;
        }
        /// <summary>
        /// Keeps the first item for each distinct start/end pair and drops later ones, so items
        /// whose dates were never set all collapse into one. Every item must implement IQuickData
        /// or the cast throws, and because each item is checked against the whole kept list, cost
        /// grows with the square of the row count.
        /// </summary>
        static List<IQuickData> GetObjectsFromTable(DataTable dataTable, Type type)
        {
            var objs = new List<IQuickData>();

            foreach (var obj in GetObjectFromTable(dataTable, type))
            {
                if (!objs.Where(a => a.PeriodStartDate == ((IQuickData)obj).PeriodStartDate
                && a.PeriodEndDate == ((IQuickData)obj).PeriodEndDate).Any())
                    objs.Add((IQuickData)obj);

            }
            return objs;
        }
        /// <summary>
        /// Takes each table name from the first column of the etl_tables rows; if there is no such
        /// table, the list is empty.
        /// </summary>
        static List<string> GetListOfEtlTables(DataSet dataSet)
        {
            const string etl_tables = "etl_tables";
            var tables = new List<string>();
            if (dataSet.Tables[etl_tables] != null)
            {
                foreach (DataRow row in dataSet.Tables[etl_tables].Rows)
                {
                    tables.Add(row[0].ToString());
                }
            }
            return tables;
        }
        /// <summary>
        /// Returns a detached copy of the schema and rows that can be added to another DataSet.
        /// </summary>
        static DataTable CloneTableSchemaAndContent(DataTable dataTable)
        {
            var newDataTable = dataTable.Clone();
            foreach (DataRow row in dataTable.Rows)
            {
                var newRow = newDataTable.NewRow();
                foreach (DataColumn column in dataTable.Columns)
                {
                    newRow[column.ColumnName] = row[column.ColumnName];
                }
                newDataTable.Rows.Add(newRow);
            }
            return newDataTable;
        }
        /// <summary>
        /// The destination must already have a column for every source column name, which is why
        /// both callers add missing columns before filling.
        /// </summary>
        static void FillDataOnDataTable(DataTable sourceTable, DynamicDataTable destinationTable)
        {
            foreach (DataRow row in sourceTable.Rows)
            {
                var newRow = destinationTable.GetNewRow();
                foreach (DataColumn column in sourceTable.Columns)
                {
                    newRow[column.ColumnName] = row[column.ColumnName];
                }
                destinationTable.Rows.Add(newRow);
            }
        }
        /// <summary>
        /// Only tables that are both listed and present are copied; missing ones are skipped.
        /// Columns are added by name only, so they are string-typed, and each table joins the
        /// result before its rows are filled.
        /// </summary>
        public static DataSet GetETLDataSetFromDataSet(DataSet dataSet)
        {
            var result = new DataSet();
            var tables = GetListOfEtlTables(dataSet);

            foreach (var table in tables)
            {
                var sourceTable = dataSet.Tables[table];
                if (sourceTable != null)
                {
                    var destinationTable = new DynamicDataTable(table);
                    foreach (DataColumn column in sourceTable.Columns)
                    {
                        if (!destinationTable.Columns.Contains(column.ColumnName))
                            destinationTable.Columns.Add(column.ColumnName);
                    }
                    result.Tables.Add(destinationTable);
                    FillDataOnDataTable(sourceTable, destinationTable);
                }
            }

            return result;
        }
        public static DataSet GetGenericDataSetFromDataSet(DataSet dataSet, string schemaDirectory, string baseFileName)
        {
            var result = new DataSet();
            const string generic_tables = "GenericTables";
            if (dataSet.Tables.Contains(generic_tables))
            {
                foreach (DataRow row in dataSet.Tables[generic_tables].Rows)
                {
                    var table = row[0].ToString();
                    var sourceTable = dataSet.Tables[table];
                    if (sourceTable != null)
                    {
                        // The schema path is the base name, an underscore, the table name and .xml
                        // in the given directory; for example, base "report" and table "T1" give
                        // "report_T1.xml".
                        var fileName = baseFileName + "_" + table + ".xml";
                        var schemaPath = System.IO.Path.Combine(schemaDirectory, fileName);
                        var destinationTable = new DynamicDataTable(sourceTable.TableName, true);
                        destinationTable.ReadXmlSchema(schemaPath);
                        // SessionId is always added, so the schema file must not already define
                        // it, while LatestData is added as int only when it is absent. Source
                        // columns outside the schema are then appended as string columns.
                        destinationTable.Columns.Add("SessionId");
                        if (!destinationTable.Columns.Contains("LatestData"))
                            destinationTable.Columns.Add("LatestData", typeof(int));
                        foreach (DataColumn column in sourceTable.Columns)
                        {
                            if (!destinationTable.Columns.Contains(column.ColumnName))
                                destinationTable.Columns.Add(column.ColumnName);
                        }
                        result.Tables.Add(destinationTable);
                        FillDataOnDataTable(sourceTable, destinationTable);
                    }
                }

            }

            return result;
        }
        /// <summary>
        /// A table that is present is read directly. When it is absent, every table in the set is
        /// read as the requested type, but only for the name CQI in a set named NewDataSet that
        /// holds exactly 24 or 16 tables. Each item then takes its period from its table's name
        /// unless a PeriodName column gives one, and duplicates are removed per table, not across
        /// tables.
        /// </summary>
        static List<IQuickData> GetObjectsFromTable(DataSet dataSet, string tableName, Type type)
        {
            var result = new List<IQuickData>();
            var dataTable = dataSet.Tables[tableName];
            if (dataTable != null)
            {
                result.AddRange(GetObjectsFromTable(dataTable, type));
            }
            else
            {
                // The ETL_DailyFacilitySummary name never takes the fallback, even when the other
                // conditions hold.
                if (tableName != "ETL_DailyFacilitySummary")
                {
                    if (dataSet.Tables.Count == 24 || dataSet.Tables.Count == 16)
                    {
                        if (tableName == "CQI" && dataSet.DataSetName == "NewDataSet")
                        {
                            foreach (DataTable table in dataSet.Tables)
                            {
                                result.AddRange(GetObjectsFromTable(table, type));
                            }
                        }
                    }
                }
            }
            return result;
        }

    }
}
