using CoreComponents.Logging;
using CoreComponents.Models;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using DataModels.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Shell;
using UIComponents.Models;
using UIComponents.Models.Configurations;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// Shared helpers of every DAC program: the machine-wide folders under
    /// CommonApplicationData\ZENMELIX\DAC (the same root as CoreComponents' Logger), the connection
    /// strings of the local SQL Server instance, and the query, period and file chores the
    /// screens, the service and the workers have in common.
    /// </summary>
    public static class GenericTools
    {
        private const string PUBLISHER_NAME = "ZENMELIX";
        private const string APPLICATION_NAME = "DAC";
        /// <summary>
        /// The local SQL Server instance is the server of the DefaultConnection connection string of
        /// the running program's configuration file (the one DACDbContext uses).
        /// </summary>
        private const string DEFAULT_CONNECTION_NAME = "DefaultConnection";
        private const string MASTER_DATABASE = "master";
        private const string NON_PERIOD_DATABASE = "ctca_etl_analytics";
        private const string SOURCE_DATABASE = "telbezo_a_source";
        private const string LOCAL_DATABASE_SUFFIX = "_local";
        private const string DATA_SOURCE_FILENAME = "datasource_shared_sql_instance_2_6_4.json";

        #region Folders and files

        private static string GetApplicationDirectory(string targetFolder)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PUBLISHER_NAME, APPLICATION_NAME, targetFolder);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
                MakeDirectoryAccessibleToEveryone(folder);
            }
            return folder;
        }

        public static string GetAppLogsFolder() => GetApplicationDirectory("Logs");
        public static string GetCommunicationFolder() => Logger.GetCommunicationFolder();
        public static string GetAppDataFolder() => GetApplicationDirectory("Data");
        public static string GetAppConfigFolder() => GetApplicationDirectory("Config");
        public static string GetAppAnalyticsFolder() => GetApplicationDirectory("Analytics");
        public static string GetAppDatasetDeletedFolder() => GetApplicationDirectory("DeletedDatasets");
        public static string GetAppFacilitiesFileConverterRequestFolder() => GetApplicationDirectory("FileConverterRequests");
        public static string GetAppFacilitiesFileConvertedFolder() => GetApplicationDirectory("FilesConverted");
        public static string GetConversionEventsFolder() => GetApplicationDirectory("ConversionEvents");
        public static string GetAppOptimizedDataFolder() => GetApplicationDirectory("OptimizedData");
        public static string GetAppWeeklyReportFolder() => GetApplicationDirectory("WeeklyReports");
        public static string GetAppSqlDataFolder() => GetApplicationDirectory("SqlData");
        /// <summary>
        /// The folder the TELBEZO2Connection control writes its report-request tokens to.
        /// </summary>
        public static string GetAppFacilityReportRequestFolder() => GetApplicationDirectory("CqiReportRequests");
        public static string GetSessionFolder() => GetApplicationDirectory("Session");

        /// <summary>
        /// The data source file shared by the analytics app and the converter manager.
        /// </summary>
        public static string GetAppDataSourceFilePath() => Path.Combine(GetAppConfigFolder(), DATA_SOURCE_FILENAME);

        public static string GetDefaultAttachedFrontEndFacilityNamePath() => Path.Combine(GetAppConfigFolder(), "defaultFrontEndDb.txt");

        /// <summary>
        /// The list of facilities reported from this machine; created empty on first use because
        /// its readers open it straight away.
        /// </summary>
        public static string GetLocalFacilityInformationFilePath()
        {
            string filePath = Path.Combine(GetAppDataFolder(), "localFacilities.json");
            if (!File.Exists(filePath))
            {
                File.WriteAllText(filePath, "[]");
                MakeFileAccessibleToEveryone(filePath);
            }
            return filePath;
        }

        public static bool MakeFileAccessibleToEveryone(string filename)
        {
            return GlobalConfigurations.MakeFileAccessibleToEveryone(filename, out Exception exception);
        }

        public static bool MakeDirectoryAccessibleToEveryone(string directory)
        {
            return GlobalConfigurations.MakeDirectoryAccessibleToEveryone(directory, out Exception exception);
        }

        /// <summary>
        /// Returns once the file can be opened exclusively (its writer has finished), or once it is
        /// gone.
        /// </summary>
        public static void WaitForFileToBeUnlocked(string filePath)
        {
            while (File.Exists(filePath))
            {
                try
                {
                    using (File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        return;
                }
                catch (IOException)
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Adds a time-stamped entry to the log file; given a logs folder, to the running program's
        /// log file in it (CompanionApp.log for CompanionApp.exe).
        /// </summary>
        public static void Log(string message, string logFile, bool append = true)
        {
            if (Directory.Exists(logFile)) logFile = Path.Combine(logFile, Path.ChangeExtension(AppDomain.CurrentDomain.FriendlyName, ".log"));
            string entry = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}", DateTime.Now, message, Environment.NewLine);
            if (append)
                File.AppendAllText(logFile, entry);
            else
                File.WriteAllText(logFile, entry);
        }

        public static string ExceptionDetails(Exception ex, bool includeExceptionType = false)
        {
            return ex.ExceptionDetails(includeExceptionType);
        }

        /// <summary>
        /// The version of this library, the one the analytics workbook is named after.
        /// </summary>
        public static Version GetVersion()
        {
            return typeof(GenericTools).Assembly.GetName().Version;
        }

        #endregion

        #region SQL Server databases

        /// <summary>
        /// A new builder on the local SQL Server instance, with no database chosen.
        /// </summary>
        public static SqlConnectionStringBuilder GetSqlConnectionStringBuilderDefaultInstance()
        {
            var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[DEFAULT_CONNECTION_NAME].ConnectionString);
            builder.Remove("Initial Catalog");
            return builder;
        }

        private static string GetDatabaseConnectionString(string databaseName)
        {
            var builder = GetSqlConnectionStringBuilderDefaultInstance();
            builder.InitialCatalog = databaseName;
            return builder.ToString();
        }

        public static string GetMasterConnectionString() => GetDatabaseConnectionString(MASTER_DATABASE);

        /// <summary>
        /// The ETL database that the non-period reports build.
        /// </summary>
        public static string GetNonPeriodDatabaseConnectionString() => GetDatabaseConnectionString(NON_PERIOD_DATABASE);

        /// <summary>
        /// The local copy of a facility's source data made by the database converters.
        /// </summary>
        public static string GetTELBEZO14SourceConnectionString() => GetDatabaseConnectionString(SOURCE_DATABASE);

        /// <summary>
        /// The per-facility reporting database; takes either its full name (ending in "_local") or
        /// the facility's HFR code.
        /// </summary>
        private static string GetLocalDatabaseName(string hfrCodeOrDatabaseName)
        {
            if (hfrCodeOrDatabaseName.EndsWith(LOCAL_DATABASE_SUFFIX))
                return hfrCodeOrDatabaseName;
            return "hfr_" + hfrCodeOrDatabaseName + LOCAL_DATABASE_SUFFIX;
        }

        public static string GetLocalDatabaseConnectionString(Dataset dataset)
        {
            return GetDatabaseConnectionString(GetLocalDatabaseName(dataset.FacilityLocationInfo.HFRCode));
        }

        public static DACDbContext GetLocalDatabase(string hfrCodeOrDatabaseName)
        {
            return new DACDbContext(GetDatabaseConnectionString(GetLocalDatabaseName(hfrCodeOrDatabaseName)));
        }

        /// <summary>
        /// Creates the database on the server of connectionString; throws when it cannot, e.g.
        /// when it exists already.
        /// </summary>
        public static void CreateDatabase(string databaseName, string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = MASTER_DATABASE };
            using (var connection = new SqlConnection(builder.ToString()))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC(@sql);";
                    command.Parameters.AddWithValue("@name", databaseName);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates the database when it does not exist; never throws.
        /// </summary>
        public static bool TryCreateDatabase(string databaseName, string connectionString)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = MASTER_DATABASE };
                using (var connection = new SqlConnection(builder.ToString()))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT COUNT(*) FROM sys.databases WHERE name = @name";
                        command.Parameters.AddWithValue("@name", databaseName);
                        if ((int)command.ExecuteScalar() > 0)
                            return true;
                    }
                }
                CreateDatabase(databaseName, connectionString);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops the source copy that the converters make for one report run.
        /// </summary>
        public static void ClearTemporaryDatabases()
        {
            using (var connection = new SqlConnection(GetMasterConnectionString()))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "IF DB_ID(@name) IS NOT NULL BEGIN "
                        + "DECLARE @sql nvarchar(max) = N'ALTER DATABASE ' + QUOTENAME(@name) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE ' + QUOTENAME(@name); "
                        + "EXEC(@sql); END";
                    command.Parameters.AddWithValue("@name", SOURCE_DATABASE);
                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Periods and facilities

        public static PeriodType GetPeriodType(DACDbContext db, string name)
        {
            return db.PeriodTypes.SingleOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Finds the period of that type and exact dates, or creates and saves it.
        /// </summary>
        public static Period GetPeriod(DACDbContext db, DateTime startDate, DateTime endDate, PeriodType periodType)
        {
            Period period = db.Periods
                .Where(p => p.StartDate == startDate && p.EndDate == endDate && p.PeriodTypeId == periodType.Id)
                .SingleOrDefault();
            if (period == null)
            {
                period = new Period
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    PeriodTypeId = periodType.Id
                };
                db.Periods.Add(period);
                db.SaveChanges();
            }
            return period;
        }

        /// <summary>
        /// The period of that type starting at startDate, with the end Period.Create gives it.
        /// </summary>
        public static Period GetPeriod(DACDbContext db, DateTime startDate, PeriodType periodType)
        {
            var bounds = Period.Create(startDate, periodType);
            return GetPeriod(db, bounds.StartDate, bounds.EndDate, periodType);
        }

        public static Facility GetFacility(DACDbContext db, Dataset dataset)
        {
            string hfrCode = dataset.FacilityLocationInfo.HFRCode;
            return db.Facilities.SingleOrDefault(f => f.FacilityNumber == hfrCode);
        }

        #endregion

        #region Queries

        /// <summary>
        /// Runs a library query on the dataset's connection: the parameters are bound in the order
        /// their names appear in the SQL (OLE DB binds by position), then the helper columns are
        /// dropped and the ARV and MSD codes are given their names.
        /// </summary>
        public static DataTable RunQuery(Dataset dataset, Query query, Dictionary<string, object> parameters, string remoteServer = null, Dictionary<int, ARV> arvCodes = null, Dictionary<int, MSDSupply> msdSupplies = null, bool supportedArvDrugs = true, QueryCompatibility queryCompatibility = QueryCompatibility.SqlServer)
        {
            string sql = queryCompatibility == QueryCompatibility.SqlServer ? Query.GetCompatibleSqlServerQuery(query.Sql) : query.Sql;
            DataTable table = RunQuery(sql, parameters, ConnectionFactory.CreateConnection(dataset, queryCompatibility));

            RemoveExtraColumns(table);
            if (supportedArvDrugs && arvCodes != null && arvCodes.Count > 0)
                InterpretARVCode(table, arvCodes);
            if (msdSupplies != null && msdSupplies.Count > 0)
                InterpretMSDCode(table, msdSupplies, arvCodes);
            return table;
        }

        /// <summary>
        /// Runs plain SQL Server SQL on the dataset's connection.
        /// </summary>
        public static DataTable RunQuery(string sql, Dictionary<string, object> parameters, Dataset dataset, string remoteServer)
        {
            return RunQuery(sql, parameters, ConnectionFactory.CreateConnection(dataset));
        }

        public static object RunScalarQuery(Dataset dataset, Query query, Dictionary<string, object> parameters)
        {
            using (DbConnection connection = ConnectionFactory.CreateConnection(dataset, QueryCompatibility.SqlServer))
            {
                connection.Open();
                using (DbCommand command = CreateCommand(connection, Query.GetCompatibleSqlServerQuery(query.Sql), parameters))
                {
                    return command.ExecuteScalar();
                }
            }
        }

        private static DataTable RunQuery(string sql, Dictionary<string, object> parameters, DbConnection dbConnection)
        {
            using (DbConnection connection = dbConnection)
            {
                connection.Open();
                using (DbCommand command = CreateCommand(connection, sql, parameters))
                using (DbDataReader reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, Dictionary<string, object> parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = 0;
            if (parameters != null)
            {
                foreach (var parameter in parameters.Where(p => sql.IndexOf(p.Key) >= 0).OrderBy(p => sql.IndexOf(p.Key)))
                {
                    DbParameter dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = parameter.Key;
                    dbParameter.Value = parameter.Value ?? DBNull.Value;
                    command.Parameters.Add(dbParameter);
                }
            }
            return command;
        }

        /// <summary>
        /// Drops the helper columns (names starting with "__") that queries use for joins and
        /// sorting only.
        /// </summary>
        public static void RemoveExtraColumns(DataTable table)
        {
            foreach (var column in table.Columns.Cast<DataColumn>().Where(c => c.ColumnName.StartsWith("__")).ToList())
                table.Columns.Remove(column);
        }

        /// <summary>
        /// Writes the ARV regimen name in place of its code in every ARV code column; unknown codes
        /// stay as they are.
        /// </summary>
        public static void InterpretARVCode(DataTable table, Dictionary<int, ARV> arvCodes)
        {
            ReplaceCodes(table, "ARVCode", code => arvCodes.TryGetValue(code, out ARV arv) ? arv.Name : null);
        }

        /// <summary>
        /// Writes the supply description in place of its code in every MSD code column; a code that
        /// is also an ARV regimen code is named after the regimen when no supply has it.
        /// </summary>
        public static void InterpretMSDCode(DataTable table, Dictionary<int, MSDSupply> msdSupplies, Dictionary<int, ARV> arvCodes)
        {
            ReplaceCodes(table, "MSDCode", code =>
            {
                if (msdSupplies.TryGetValue(code, out MSDSupply supply)) return supply.SupplyDescription;
                if (arvCodes != null && arvCodes.TryGetValue(code, out ARV arv)) return arv.Name;
                return null;
            });
        }

        private static void ReplaceCodes(DataTable table, string columnKeyword, Func<int, string> interpret)
        {
            var codeColumns = table.Columns.Cast<DataColumn>()
                .Where(c => c.ColumnName.IndexOf(columnKeyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            foreach (DataColumn codeColumn in codeColumns)
            {
                var textColumn = new DataColumn(codeColumn.ColumnName + "__text", typeof(string));
                table.Columns.Add(textColumn);
                foreach (DataRow row in table.Rows)
                {
                    object value = row[codeColumn];
                    string text = null;
                    if (value != DBNull.Value && int.TryParse(value.ToString(), out int code))
                        text = interpret(code);
                    row[textColumn] = text ?? (value == DBNull.Value ? null : value.ToString());
                }
                int ordinal = codeColumn.Ordinal;
                string name = codeColumn.ColumnName;
                table.Columns.Remove(codeColumn);
                textColumn.ColumnName = name;
                textColumn.SetOrdinal(ordinal);
            }
        }

        /// <summary>
        /// Adds the attribute table's columns to the base table, matching rows on primaryColumn.
        /// </summary>
        public static DataTable MergeTables(DataTable baseTable, DataTable attributeTable, string primaryColumn)
        {
            DataTable merged = baseTable.Copy();
            foreach (DataColumn column in attributeTable.Columns)
                if (!merged.Columns.Contains(column.ColumnName))
                    merged.Columns.Add(column.ColumnName, column.DataType);

            var attributeRows = attributeTable.Rows.Cast<DataRow>()
                .GroupBy(r => r[primaryColumn].ToString())
                .ToDictionary(g => g.Key, g => g.First());
            foreach (DataRow row in merged.Rows)
            {
                if (!attributeRows.TryGetValue(row[primaryColumn].ToString(), out DataRow attributeRow))
                    continue;
                foreach (DataColumn column in attributeTable.Columns)
                    if (column.ColumnName != primaryColumn)
                        row[column.ColumnName] = attributeRow[column];
            }
            return merged;
        }

        #endregion

        #region Linkage settings

        /// <summary>
        /// Reads the stored (encrypted) list of linked files: three lines per file, its name, the
        /// connection string template and the connection string.
        /// </summary>
        public static List<ConnectionString> GetFileConnectionStrings(string connectionStrings)
        {
            var list = new List<ConnectionString>();
            if (string.IsNullOrWhiteSpace(connectionStrings))
                return list;

            string[] lines = DataTransformation.Decrypt(connectionStrings).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i + 2 < lines.Length; i += 3)
                list.Add(new ConnectionString { Filename = lines[i], Template = lines[i + 1], Connection = lines[i + 2] });
            return list;
        }

        /// <summary>
        /// The stored form GetFileConnectionStrings reads back.
        /// </summary>
        public static string BuildConnectionStrings(List<Dataset> datasets)
        {
            var textLines = new StringBuilder();
            foreach (Dataset dataset in datasets)
            {
                textLines.AppendLine(dataset.Name);
                textLines.AppendLine(dataset.ConnectionStringTemplate);
                textLines.AppendLine(dataset.SQL_Server_ConnectionString);
            }
            return DataTransformation.Encrypt(textLines.ToString().Trim());
        }

        /// <summary>
        /// Hands the settings to the main window's static save method.
        /// </summary>
        public static void SaveLinkageSettings(Dictionary<string, object> linkageSettings, Type mainWindowType, string methodName)
        {
            MethodInfo method = mainWindowType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            method.Invoke(null, new object[] { linkageSettings });
        }

        /// <summary>
        /// The linking configuration stored (encrypted) in the "config" file of the data folder, else
        /// the default shipped in the Config folder beside the program (where the default
        /// GlobalConfigurations is); null when there is none.
        /// </summary>
        public static LinkingTELBEZO2DatasetsConfig GetExportForAnalysisLocatorConfig()
        {
            string configFile = Path.Combine(GetAppDataFolder(), "config");
            if (!File.Exists(configFile))
                configFile = Path.Combine(GlobalConfigurations.DefaultGlobalConfigurationsFolder, "config");
            if (!File.Exists(configFile))
                return null;
            string decryptedConfig = DataTransformation.Decrypt(File.ReadAllText(configFile)).Trim();
            if (string.IsNullOrWhiteSpace(decryptedConfig))
                return null;
            return JsonConvert.DeserializeObject<LinkingTELBEZO2DatasetsConfig>(decryptedConfig);
        }

        #endregion

        #region Screens

        public static void UpdateWorkProgress(ProgressInfo progressInfo, TextBlock primaryStatus, TextBlock primaryCount, ProgressBar primaryProgressBar,
            TextBlock secondaryStatus, TextBlock secondaryCount, ProgressBar secondaryProgressBar, TaskbarItemInfo taskbarItemInfo)
        {
            ProgressInfo.UpdateWorkProgress(progressInfo, primaryStatus, primaryCount, primaryProgressBar, secondaryStatus, secondaryCount, secondaryProgressBar, taskbarItemInfo);
        }

        /// <summary>
        /// Keeps the first column in view while the grid scrolls sideways.
        /// </summary>
        public static void FreezePrimaryColumn(DataGrid dataGrid)
        {
            dataGrid.FrozenColumnCount = 1;
        }

        #endregion
    }
}
