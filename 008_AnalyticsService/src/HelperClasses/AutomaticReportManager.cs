/*
 * Produces facility reports without user interaction and sends them to the remote server. The
 * constructor registers two data sources and subscribes to their LocalDbCreated event. It also
 * starts uploads for any zip archives still sitting in the optimized-data folder. When a data
 * source raises LocalDbCreated, the handler checks connectivity, refreshes the queries if the
 * server reports a changed hash, builds the generators over the new connection string, reads the
 * server time and calls GenerateReports. GenerateReports runs each generator while writing JSON
 * progress to a session file, then merges all results into the first one. It saves the merged
 * result as XML plus schemas and a JSON header, zips it and starts an upload.
 */
using Analytics.Service.Models;
using CoreComponents.Logging;
using CoreComponents.Models;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.PMTCT_EID;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UIComponents.HelperClasses;
using UIComponents.Models;
using HelperClass = UIComponents.HelperClasses;

namespace Analytics.Service.HelperClasses
{
    public class AutomaticReportManager
    {
        protected Logger logger;
        /// <summary>
        /// Built in the constructor as RemoteServerAddress + "/" + RemoteApplicationName; in this
        /// class it is read only to request the server time.
        /// </summary>
        private string baseServiceUrl;

        private List<ReportDataSource> _reportDataSources;
        /// <summary>
        /// Stays null until the first LocalDbCreated event, so GenerateReports and
        /// CloseAllConnections can only run after that handler has filled it.
        /// </summary>
        private List<ReportGenerator> _reportGenerators;
        /// <summary>
        /// Keeps each uploader referenced until it raises ReportUploaded, when
        /// ReportUploader_ReportUploaded removes it again.
        /// </summary>
        private List<ReportUploader> _reportUploaders;
        private GlobalConfigurations _globalConfigurations;
        public Action<int> ProgressPercentage;

        private const string SERVER_CURRENT_TIME = "/Resources/CurrentTime";
        /// <summary>
        /// Refreshed in the LocalDbCreated handler just before GenerateReports, so it holds the
        /// time of the latest generation run.
        /// </summary>
        public DateTime CurrentTime { get; private set; }

        /// <summary>
        /// Prefers the server clock, but falls back to the local DateTime.Now in three cases: the
        /// request returns null, the status is not Success, or the body does not parse as a date.
        /// </summary>
        private void UpdateCurrentTime()
        {
            var result = UIComponents.HelperClasses.ServerRequest.Get(baseServiceUrl + SERVER_CURRENT_TIME, false);
            if (result == null)
            {
                CurrentTime = DateTime.Now;
                return;
            }

            if (result.Status == System.Net.WebExceptionStatus.Success)
            {
                DateTime serverTime;
                if (DateTime.TryParse(result.Body, out serverTime))
                {
                    CurrentTime = serverTime;
                }
                else
                {
                    CurrentTime = DateTime.Now;
                }
            }
            else
            {
                CurrentTime = DateTime.Now;
            }
        }

        private System.ComponentModel.BackgroundWorker backgroundWorker = null;

        /// <summary>
        /// Data sources must be subscribed here, before they create a local database, or their
        /// LocalDbCreated event would reach no handler.
        /// </summary>
        public AutomaticReportManager(GlobalConfigurations globalConfigurations)
        {
            logger = new Logger("AutomaticReportManager");
            this._globalConfigurations = globalConfigurations;

            baseServiceUrl = globalConfigurations.RemoteServerAddress + "/" + globalConfigurations.RemoteApplicationName;

            _reportDataSources = new List<ReportDataSource>();
            _reportDataSources.Add(new TokenBasedDataSource());
            _reportDataSources.Add(new ExportForAnalysisDataSource(true));

            _reportUploaders = new List<ReportUploader>();

            foreach (var dataSource in _reportDataSources)
            {
                dataSource.LocalDbCreated += ReportDataSource_LocalDbCreated;
            }

            //check report left behind
            var directories = Directory.GetFiles(HelperClass.GenericTools.GetAppOptimizedDataFolder(), "*.zip");
            // Although the variable is named directories, it holds zip file paths. Each file gets
            // its own uploader, which starts at once and is tracked until it reports completion.
            foreach (var directory in directories)
            {
                var uploader = new ReportUploader(directory, _globalConfigurations, true);
                uploader.UploadReports();
                uploader.ReportUploaded += ReportUploader_ReportUploaded;
                _reportUploaders.Add(uploader);
            }
        }

        /// <summary>
        /// Sends a synchronous GET to InternetCheckAddress with a 30 second timeout and returns
        /// true only for a success status code. Any exception returns false, whether it is a
        /// timeout, a request failure or the AggregateException that .Result wraps around a failed
        /// task.
        /// </summary>
        public bool IsInternetAvailable()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30); // Set a timeout for the request

                    var response = client.GetAsync(_globalConfigurations.InternetCheckAddress).Result;

                    return response.IsSuccessStatusCode;
                }
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (TaskCanceledException)
            {
                return false; 
            }
            catch (Exception)
            {
                return false; 
            }
        }


        /// <summary>
        /// A missing local queryhash file counts as a change, which forces a download. Otherwise
        /// the stored hash is sent to the server for comparison.
        /// </summary>
        private bool CheckQueryChanged()
        {
            logger.Info($"Checking if there are query updates");
            var hashFilePath = Path.Combine(GenericTools.GetAppAnalyticsFolder(), "queryhash");
            if (!File.Exists(hashFilePath))
            {
                return true;
            }
            string hash = File.ReadAllText(hashFilePath);
            return ServerRequest.CheckHashChanged(_globalConfigurations.RemoteServerAddress, hash);
        }

        /// <summary>
        /// A failure is logged and rethrown, so the LocalDbCreated handler stops before it builds
        /// any generator.
        /// </summary>
        private void RefreshQueries()
        {
            try
            {
                if (CheckQueryChanged())
                {
                    logger.Info($"Query updates have been detected, downloading the new version");
                    // Because of the named argument clearLocalQueriesOnFailure: false, the
                    // existing local queries are kept if this update fails.
                    var fileManager = new AnalyticsFileManager(_globalConfigurations.RemoteServerAddress, "TELBEZO2", clearLocalQueriesOnFailure: false, useForeCe: true);
                    fileManager.Update();
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Could not check queries , report generation will halt now");
                throw ex;
            }
        }


        /// <summary>
        /// The order of steps is connectivity, queries, generators, server time, then generation.
        /// Every exception is caught and logged here, so a failed run never propagates back to the
        /// data source that raised the event.
        /// </summary>
        private void ReportDataSource_LocalDbCreated(object sender, LocalDbCreatedEventArgs e)
        {
            try
            {
                

                //check internet connection first 
                if (!IsInternetAvailable())
                {
                    logger.Error($"Can not generate report, Internet connection is not detected, Please connect and generate report");
                    return;
                }

                RefreshQueries();

                // A new list replaces the generators of any earlier run. Index 0 is the
                // NonPeriodBasedReportGenerator, which later code reads for the HFR code and the
                // facility name.
                _reportGenerators = new List<ReportGenerator>();
                _reportGenerators.Add(new NonPeriodBasedReportGenerator(e.ConnectionString, _globalConfigurations,this));
                _reportGenerators.Add(new RoutineTaskBasedReportGeneratorManager(e.ConnectionString, _globalConfigurations, this));

                logger.Info(_reportGenerators[0].dataset.FacilityLocationInfo.HFRCode + " Local DB Generated");
                UpdateCurrentTime();
                GenerateReports();
            }
            catch (Exception ex)
            {
                logger.Error("Could not generate report " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Exceptions are swallowed one generator at a time, so a failure to close one generator
        /// does not stop the others from being closed.
        /// </summary>
        private void CloseAllConnections()
        {
            foreach (var reportGenerator in _reportGenerators)
            {
                try
                {
                    reportGenerator.CloseConnections();
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// Serialized with Newtonsoft defaults into the session progress file, so the JSON keys
        /// match these property names exactly.
        /// </summary>
        public class ReportGenerationProgress
        {
            public int taskIndex { get; set; }
            public int totalTasks { get; set; }  
            public string progressMessage { get; set; }
        }
        public void GenerateReports()
        {
            var numberOfLogs = 0;

            // Removes old log files first; numberOfLogs receives how many were deleted.
            Utility.DeleteLogFiles(out numberOfLogs);

            logger.Info($"{_reportGenerators[0].dataset.FacilityLocationInfo.HFRCode} Local DB Report Generation started");
            GlobalConfigurations globalConfigurations = HelperClass.Cache.InitilizeCache();

            var allResults = new List<PeriodReportResult>();


            ReportGenerationProgress progress = null;

            // A leftover progress file is deleted so a reader never sees state from a previous
            // run.
            string progressFilePath = Path.Combine(GenericTools.GetSessionFolder(), "progress");
            if (File.Exists(progressFilePath))
            {
                File.Delete(progressFilePath);
            }

            progress = new ReportGenerationProgress();

            foreach (var reportGenerator in _reportGenerators)
            {
                string message = "Generating Weekly, CQI and NonCQI reports. Please wait...";
                progress.taskIndex = 1;
                // Every generator starts at a fixed 1 of 5, giving the progress display an initial
                // step.
                progress.totalTasks = 5;  // so that we may increment to show some progress 
                progress.progressMessage = message;

                ProgressFileReader.WriteFile(progressFilePath, JsonConvert.SerializeObject(progress));

                if (reportGenerator is RoutineTaskBasedReportGeneratorManager reportTaskManager)
                {
                    

                    // Maps task progress to the file. For example, with 3 tasks, index 0 writes
                    // 1/5 and index 2 writes 3/5, so the ratio stays below full until the run
                    // ends.
                    reportTaskManager.TaskProcessed += (sender, e) =>
                    {

                        progress.taskIndex = e.TaskIndex + 1;
                        progress.totalTasks = e.TotalTasks + 2; // so that we may increment to show some progress 
                        progress.progressMessage = message;

                        ProgressFileReader.WriteFile(progressFilePath, JsonConvert.SerializeObject(progress));
                    };

                    reportTaskManager.GenerateReports();


                    // Only routine generators that produced a non-null Result contribute to the
                    // merged report.
                    foreach (var routineTaskGenerator in reportTaskManager.RoutineTaskBasedReportGenerators)
                    {
                        if (routineTaskGenerator.Result != null)
                        {
                            allResults.Add(routineTaskGenerator.Result);
                        }
                    }

                }
                if (reportGenerator is NonPeriodBasedReportGenerator nonPeriodReportGenerator)
                {
                    

                    nonPeriodReportGenerator.GenerateReports();
                    // The non-period result is kept only when it holds at least one ETL dynamic
                    // table.
                    if (nonPeriodReportGenerator.Result != null && nonPeriodReportGenerator.Result.ETLDynamicReports.Tables.Count > 0)
                    {
                        allResults.Add(nonPeriodReportGenerator.Result);
                    }


                }
                
            }

            logger.Info("All reports CQI, NonCQI and PMTC are generated sucessfully");
            CloseAllConnections();
            // When no generator produced a result, nothing is saved or uploaded, and the temporary
            // databases and local facility list are left untouched.
            if (allResults.Count > 0)
            {
                // Every later result is folded into allResults[0]. Tables are cloned because a
                // DataTable can belong to only one DataSet, and Tables.Add throws for a table that
                // is already owned by another.
                for (int i = 1; i < allResults.Count; i++)
                {
                    var result1 = allResults[i];
                    allResults[0].CQIDatas.AddRange(result1.CQIDatas);
                    allResults[0].NonCQIDatas.AddRange(result1.NonCQIDatas);
                    allResults[0].DBSCollection2Months.AddRange(result1.DBSCollection2Months);
                    allResults[0].DBSCollection12Months.AddRange(result1.DBSCollection12Months);
                    allResults[0].DBSCollection24Months.AddRange(result1.DBSCollection24Months);
                    allResults[0].FinalOutcomesHEI24MonthsAfterBirths.AddRange(result1.FinalOutcomesHEI24MonthsAfterBirths);
                    allResults[0].DBSSampleCollectionToResultsReturns.AddRange(result1.DBSSampleCollectionToResultsReturns);
                    allResults[0].WomenDeliveredToHEIRegistrations.AddRange(result1.WomenDeliveredToHEIRegistrations);
                    foreach (DataTable table in result1.ETLDynamicReports.Tables)
                    {
                        allResults[0].ETLDynamicReports.Tables.Add(CloneDataTable(table));
                    }
                    foreach (DataTable table in result1.GenericDynamicReports.Tables)
                    {
                        allResults[0].GenericDynamicReports.Tables.Add(CloneDataTable(table));
                    }
                }

                var result = allResults[0];
                // The index table is built after merging, so it lists every generic table,
                // including the merged ones, but not itself.
                result.GenericDynamicReports.Tables.Add(AddGenericTablesList(result.GenericDynamicReports));
                SaveGeneratedReport(result);
                InitiatedUploadOfSavedReport(result);
                GenericTools.ClearTemporaryDatabases();
                // The HFR code comes from the merged result, while the facility name comes from
                // the first generator's dataset.
                SaveFacilityLocally(result.Info.HFRCode, _reportGenerators[0].dataset.FacilityLocationInfo.HFRFacilityInfo.FacilityFullName);
            }
        }

        /// <summary>
        /// Reads the JSON list, appends an entry only if the HFR code is not already present, then
        /// rewrites the file. Reading assumes the file already exists.
        /// </summary>
        private void SaveFacilityLocally(string hfrCode, string facilitName)
        {
            string filePath = GenericTools.GetLocalFacilityInformationFilePath();

            List<LocalFacilityInfo> localFacilties = JsonConvert.DeserializeObject<List<LocalFacilityInfo>>(File.ReadAllText(filePath));

            if (!localFacilties.Any(a => a.HFRCode == hfrCode))
            {
                localFacilties.Add(new LocalFacilityInfo() { HFRCode = hfrCode, FacilityFullName = facilitName });
                string json = JsonConvert.SerializeObject(localFacilties);
                File.WriteAllText(filePath, json);
            }
        }
        /// <summary>
        /// Round-trips the schema through a temporary XML schema file to get a table with the same
        /// name and columns that belongs to no DataSet. It then copies each row value by column
        /// name. The finally block deletes the temporary file even when copying fails.
        /// </summary>
        private DataTable CloneDataTable(DataTable dt)
        {
            string filename = Path.GetTempFileName();
            try
            {
                // Write the schema of the DataTable to the file
                dt.WriteXmlSchema(filename);

                // Read the schema from the file and create a new DataTable
                DataTable clonedDt = new DataTable();
                clonedDt.ReadXmlSchema(filename);

                // Copy the data from the original DataTable to the new DataTable
                foreach (DataRow row in dt.Rows)
                {
                    DataRow newRow = clonedDt.NewRow();
                    foreach (DataColumn column in dt.Columns)
                    {
                        newRow[column.ColumnName] = row[column.ColumnName];
                    }
                    clonedDt.Rows.Add(newRow);
                }

                return clonedDt;
            }
            finally
            {
                // Clean up the temporary file
                File.Delete(filename);
            }
        }
        /// <summary>
        /// Builds a one-column table named GenericTables with one row per table, in DataSet order.
        /// For example, tables A and B give the rows "A" and "B".
        /// </summary>
        private DataTable AddGenericTablesList(DataSet dataSet)
        {
            DataTable genericTables = new DataTable("GenericTables");
            genericTables.Columns.Add("TableName");
            foreach (DataTable x in dataSet.Tables)
            {
                DataRow newRow = genericTables.NewRow();
                newRow[0] = x.TableName;
                genericTables.Rows.Add(newRow);
            }
            return genericTables;
        }
        /// <summary>
        /// Zips the HFR folder inside the GUID subdirectory to {HFR}.zip in the optimized-data
        /// root, replacing any older zip. After a 5 second wait it deletes the whole subdirectory.
        /// </summary>
        private void CompressResults(string subdirectory, PeriodReportResult result)
        {
            //compress 
            var zipFilePath = Path.Combine(HelperClass.GenericTools.GetAppOptimizedDataFolder(), $"{result.Info.HFRCode}.zip");
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }
            System.IO.Compression.ZipFile.CreateFromDirectory(Path.Combine(HelperClass.GenericTools.GetAppOptimizedDataFolder(), subdirectory, result.Info.HFRCode), zipFilePath);
            Thread.Sleep((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
            Directory.Delete(Path.Combine(HelperClass.GenericTools.GetAppOptimizedDataFolder(), subdirectory), true);
        }

        /// <summary>
        /// Creates the folder if needed; the resulting layout is
        /// optimized-data/{guid}/{HFR}/{HFR}.xml.
        /// </summary>
        private string GetReportFilePath(PeriodReportResult result, string subdirectory)
        {
            String folder = Path.Combine(HelperClass.GenericTools.GetAppOptimizedDataFolder(), subdirectory, result.Info.HFRCode);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, result.Info.HFRCode + ".xml");
        }

        /// <summary>
        /// The header is placed directly in the optimized-data folder, outside the GUID subtree. As
        /// a result it sits beside the zip, is not inside the archive, and survives the
        /// subdirectory deletion.
        /// </summary>
        private string GetReportHeadersFilePath(PeriodReportResult result, string subdirectory)
        {
            String folder = Path.Combine(HelperClass.GenericTools.GetAppOptimizedDataFolder()); ;

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, result.Info.HFRCode + ".json");
        }

        /// <summary>
        /// Does not create the folder; it relies on GetReportFilePath having created it earlier in
        /// SaveGeneratedReport.
        /// </summary>
        private string GetReportSchemaFilePath(PeriodReportResult result, string tableName, string subdirectory)
        {
            String folder = Path.Combine(HelperClass.GenericTools.GetAppOptimizedDataFolder(), subdirectory, result.Info.HFRCode);

            return Path.Combine(folder, result.Info.HFRCode + "_" + tableName + ".xml");
        }

        /// <summary>
        /// DataSet.WriteXml(string) writes data without an inline schema by default, which is why
        /// the generic table schemas are written as separate files.
        /// </summary>
        private void WriteReportXmlToDisk(string fileName, DataSet dataSet)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            dataSet.WriteXml(fileName);
        }

        private void WriteReportSchemaXmlToDisk(string fileName, DataTable dataTable)
        {

            dataTable.WriteXmlSchema(fileName);
        }
        /// <summary>
        /// Each save uses a fresh GUID subdirectory so separate runs never share a working folder.
        /// Compression must come last because it deletes that subdirectory.
        /// </summary>
        private void SaveGeneratedReport(PeriodReportResult result)
        {
            String subdirectory = Guid.NewGuid().ToString();
            System.Diagnostics.Debug.WriteLine("Report Generation Completed in secs, Saving report for HFR " + result.Info.HFRCode);
            var filePath = GetReportFilePath(result, subdirectory);

            var ds = result.CreateDataSet();

            WriteReportXmlToDisk(filePath, ds);

            foreach (DataTable dt in result.GenericDynamicReports.Tables)
            {
                filePath = GetReportSchemaFilePath(result, dt.TableName, subdirectory);
                WriteReportSchemaXmlToDisk(filePath, dt);
            }
            var headerFile = GetReportHeadersFilePath(result, subdirectory);

            var json = JsonConvert.SerializeObject(new UploadHeader
            {
                TELBEZO2Version = result.Info.TELBEZO2Version.ToString(),
                DACVersion = result.Info.DACVersion,
                HFRCode = result.Info.HFRCode
            });
            File.WriteAllText(headerFile, json);

            CompressResults(subdirectory, result);
        }

        /// <summary>
        /// The uploader is found by HFR code, matching the {HFR}.zip name produced by
        /// CompressResults.
        /// </summary>
        private void InitiatedUploadOfSavedReport(PeriodReportResult result)
        {
            var uploader = new ReportUploader(result.Info.HFRCode, _globalConfigurations);
            uploader.ReportUploaded += ReportUploader_ReportUploaded;
            uploader.UploadReports();
            _reportUploaders.Add(uploader);
        }

        /// <summary>
        /// Detaches the handler before dropping the uploader from the list, so the manager no
        /// longer keeps the finished uploader referenced.
        /// </summary>
        private void ReportUploader_ReportUploaded(object sender, EventArgs e)
        {
            var uploader = sender as ReportUploader;
            uploader.ReportUploaded -= ReportUploader_ReportUploaded;

            _reportUploaders.Remove(uploader);
        }
    }


}
