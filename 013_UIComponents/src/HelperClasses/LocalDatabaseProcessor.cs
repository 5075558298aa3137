/*
 * Imports CQI report records from JSON files ending in ".local" in the app data folder into a
 * local SQL Server database chosen by the file name, which is used as the hfr code. Run first
 * handles files already present, then watches the folder for new ones and blocks its thread for
 * good. For each file, ProcessCqiReportData holds a lock while it finds or makes a database name,
 * migrates that database, saves every record and then deletes the file. The name is passed through
 * the _databaseName field, so SaveRoutineTaskResults relies on ProcessCqiReportData setting it
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CoreComponents.Logging;
using DataModels;
using DataModels.Databases;
using DataModels.Models.Reporting;
using DataSeeding.Migrations;
using Newtonsoft.Json;
using QuickCQIData = DataModels.Models.Reporting.QuickCQIData;

namespace UIComponents.HelperClasses
{
    public class LocalDatabaseProcessor
    {
        protected Logger logger;
        private FileSystemWatcher _filesystemWatcher;
        private string _databaseName;
        private readonly object _processLock = new object();

        public LocalDatabaseProcessor()
        {
            logger = new Logger("LocalDatabaseProcessor");
        }
        
        /// <summary>
        /// Lists the matching databases, then returns the first one whose dbo.QuickCQIDatas table
        /// can be queried. A failing query, such as one on a database without that table, is
        /// swallowed and the next name is tried; string.Empty comes back when none qualifies.
        /// </summary>
        private string TryGetDatabaseName(string hfrCode)
        {
            using (var con = new SqlConnection(GenericTools.GetSqlConnectionStringBuilderDefaultInstance().ToString()))
            {

                // Open the SqlConnection.
                con.Open();
                var cmdSql = con.CreateCommand();
                // The LIKE pattern matches any database whose name ends in "hfr_", the code and
                // "_local"; an "_" inside the code is still a single-character wildcard here.
                cmdSql.CommandText = "select Name from  sys.databases where name like '%hfr[_]' + @hfrCode + '[_]local'";
                // A null code is sent as an empty string, since a null parameter value would not
                // be sent at all.
                cmdSql.Parameters.AddWithValue("@hfrCode", (object)hfrCode ?? string.Empty);
                var dataTable = new DataTable();
                using (var reader = cmdSql.ExecuteReader())
                {
                    dataTable.Load(reader);
                }
                
                foreach (DataRow row in dataTable.Rows)
                {
                    // Doubling "]" keeps a database name that contains "]" as one bracketed
                    // identifier.
                    cmdSql.CommandText = string.Format("select top(1) * from [{0}].[dbo].[QuickCQIDatas]",
                        row[0].ToString().Replace("]", "]]"));
                    try
                    {
                        using (cmdSql.ExecuteReader())
                        {
                            return row[0].ToString();
                        }
                    }
                    catch { }
                   
                }


            }
            return string.Empty;
        }

        private string CreateDatabaseName(string hfrCode)
        {
            // The Guid prefix keeps new names unique, for example "<guid>_hfr_123_local" for code
            // 123, and the name still fits the LIKE pattern used by TryGetDatabaseName.
            return Guid.NewGuid() + "_hfr_" + hfrCode + "_local";
        }

        private string GetOrCreateDatabaseName(string hfrCode)
        {
            var dbName = TryGetDatabaseName(hfrCode);
            if (string.IsNullOrEmpty(dbName))
                dbName = CreateDatabaseName(hfrCode);
            return dbName;
        }

        /// <summary>
        /// Sets the same-named property on a new QuickCQIData for each key. Null values are
        /// skipped, and an unknown key (GetProperty returns null) or an unparsable value is
        /// ignored, so that property keeps its default. Json.NET gives integers as long and
        /// decimals as double, so values go through ToString and Parse: a long 12 for an int
        /// property becomes "12" and then 12. The Int32 branch also covers generic types whose
        /// first argument is Int32, such as int?.
        /// </summary>
        private static QuickCQIData GetCqiDataFromDictionary(Dictionary<string, object> cqidata)
        {
            QuickCQIData qcqi = new QuickCQIData();
            foreach (var kv in cqidata)
            {
                if (kv.Value == null) 
                    continue;
                try
                {
                    
                    PropertyInfo propertyInfo = qcqi.GetType().GetProperty(kv.Key);
                    if (propertyInfo.PropertyType == typeof (Int64))
                        propertyInfo.SetValue(qcqi, Int64.Parse(kv.Value.ToString()), null);
                    else if (propertyInfo.PropertyType == typeof(Int32) || 
                        propertyInfo.PropertyType.GetGenericArguments().Length != 0 &&
                        propertyInfo.PropertyType.GetGenericArguments()[0] == typeof(Int32))
                        propertyInfo.SetValue(qcqi, Int32.Parse(kv.Value.ToString()), null);
                    else if (propertyInfo.PropertyType == typeof(double))
                        propertyInfo.SetValue(qcqi, double.Parse(kv.Value.ToString()), null);
                    else
                        propertyInfo.SetValue(qcqi, kv.Value, null);

                }
                catch { }
            }

            return qcqi;
        }

        private void SaveRoutineTaskResults(string filePath, string hfrCode)
        {
            // The file must hold a JSON array of objects; a null result from an empty file makes
            // the loop below throw.
            var listData = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(File.ReadAllText(filePath));
            
            using (var context = GenericTools.GetLocalDatabase(_databaseName))
            {
                foreach (var dict in listData)
                {
                    var quickCqiData = GetCqiDataFromDictionary(dict);
                    var periodType = GenericTools.GetPeriodType(context, "MONTHLY");
                    var period = GenericTools.GetPeriod(context, quickCqiData.PeriodStartDate, quickCqiData.PeriodEndDate, periodType);
                    // Each record is tied to the monthly period that matches its start and end
                    // dates.
                    quickCqiData.PeriodId = period.Id;
                    quickCqiData.MOH_Uid = hfrCode;
                    QuickCQIData.SetLatestData(quickCqiData, context);
                    context.QuickCQIDatas.Add(quickCqiData);
                    // Saving once per record means records already saved stay in the database even
                    // if a later record throws.
                    context.SaveChanges();
                }

            }
        }

        /// <summary>
        /// Returns true only when pending migrations existed and were applied. It returns false
        /// both when nothing is pending and when Update throws, and the error is logged in that
        /// case.
        /// </summary>
        public bool MigrateDatabase(DACDbContext db)
        {
            var migrationsConfiguration = new Configuration();
            var dbMigrator = new DbMigrator(migrationsConfiguration, db);

            // List pending migrations
            var pendingMigrations = dbMigrator.GetPendingMigrations();
            if (pendingMigrations.Count() > 0)
            {
                var migrationDetailsStr = new StringBuilder();
                migrationDetailsStr.AppendLine("Assembly Migrations");

                var localMigrations = dbMigrator.GetLocalMigrations();
                foreach (var localMigration in localMigrations)
                    migrationDetailsStr.AppendLine(localMigration);

                migrationDetailsStr.AppendLine();
                migrationDetailsStr.AppendLine("Pending Migrations");

                foreach (var pendingMigration in pendingMigrations)
                    migrationDetailsStr.AppendLine(pendingMigration);

                var migrationDetails = migrationDetailsStr.ToString();
                logger.Log(migrationDetails);

                // Apply pending migrations
                try
                {
                    dbMigrator.Update();
                    logger.Info("Pending migrations applied successfully");
                    // Runs only after a successful update, on the DataSource of the context's
                    // connection.
                    GenericTools.MakeFileAccessibleToEveryone(db.Database.Connection.DataSource);
                    return true;
                }
                catch (Exception e)
                {
                    var exceptionDetails = GenericTools.ExceptionDetails(e, true);
                    logger.Error(exceptionDetails);
                    logger.Warning("Failed to apply Pending migrations");
                    return false;
                }
            }
            else
                return false;
        }

        private void ProcessExistingCqiData()
        {
            // Each file name without its extension serves as the hfr code, as it does for watcher
            // events.
            var files = Directory.GetFiles(GenericTools.GetAppDataFolder(), "*.local");
            foreach (var file in files)
                ProcessCqiReportData(file, Path.GetFileNameWithoutExtension(file));
        }

        public void Run()
        {
            ProcessExistingCqiData();
            // Nothing sets this event, so WaitOne keeps the calling thread blocked while the
            // watcher raises Created on other threads.
            var m = new ManualResetEvent(false);
            _filesystemWatcher = new FileSystemWatcher(GenericTools.GetAppDataFolder());
            _filesystemWatcher.Created += _filesystemWatcher_Created;
            _filesystemWatcher.Filter = "*.local";
            _filesystemWatcher.EnableRaisingEvents = true;
            m.WaitOne();
        }

        /// <summary>
        /// Any exception is logged and not rethrown. The lock serialises the startup pass and
        /// watcher callbacks, so _databaseName is not changed while a save is running.
        /// </summary>
        public void ProcessCqiReportData(string filePath, string hfrCode)
        {
            try
            {
                lock (_processLock)
                {
                    // Stored in a field and read by SaveRoutineTaskResults; the lock keeps calls
                    // from watcher threads from overlapping.
                    _databaseName = GetOrCreateDatabaseName(hfrCode);
                    using (var dbContext = GenericTools.GetLocalDatabase(_databaseName))
                    {
                        MigrateDatabase(dbContext);
                    }

                    SaveRoutineTaskResults(filePath, hfrCode);
                    // The file is deleted only after all of its records are saved. Any exception
                    // skips the delete and leaves the file to be processed again on the next Run.
                    System.IO.File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                var exceptionDetails = GenericTools.ExceptionDetails(e, true);
                logger.Error(exceptionDetails);
            }
        }
        private void _filesystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // The 30-second wait lets a file that is still being written be completed before it is
            // read. The wait holds the thread that raised the event.
            Thread.Sleep(30000);
            ProcessCqiReportData(e.FullPath, Path.GetFileNameWithoutExtension(e.FullPath));
        }



    }
}
