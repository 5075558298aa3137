/*
 * Converts a folder of facility request files into databases in the background and reports
 * progress to a host window. One shared instance chains three BackgroundWorkers. The first takes
 * the newest request folder and waits while the second runs the drop-all-databases stored
 * procedure and clears the saved data-source list. The second's completion then reads each JSON
 * request in that folder into a pending list and starts the third. The third converts one request
 * at a time and restarts itself from its own completion while requests remain pending. The pending
 * list, the converted list and the expected total are shared by these handlers and by
 * cancellation, and FilesProcessed is raised when the converted count reaches that total.
 */
using CoreComponents.Logging;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using UIComponents.HelperClasses.Migration;
using UIComponents.Models;
using UIComponents.Properties;

namespace UIComponents.HelperClasses.Analytics
{
    /// <summary>
    /// Only one instance is kept per process, created by the first GetInstance call that passes a
    /// host window; its constructor starts any request already on disk.
    /// </summary>
    public class AnalyticsLocalDbConverterManager
    {
        protected Logger logger;

        
        /// <summary>
        /// Set when the first worker finishes without error, which is after databases are cleared
        /// and before any conversion ends, or at once when no request folder with files exists.
        /// </summary>
        public bool Initialized { get; private set; }
        private BackgroundWorker backgroundWorker;

        public event EventHandler FilesProcessed;


        private BackgroundWorker dropDatabaseBackgroundWorker = null;
        private BackgroundWorker _databaseConverterBackGroundWorker = null;
        private bool _databasesDropped = false;
        /// <summary>
        /// Expected total for the current batch: set from the pending count when the batch is read,
        /// lowered by one per failed conversion and recomputed on cancellation; the batch ends when
        /// the converted count equals it.
        /// </summary>
        private int _noOfFilesToConvert;
        private IHostWindow _hostWindow = null;
        private Dispatcher _dispatcher = null;
        private static AnalyticsLocalDbConverterManager converterManager;
        /// <summary>
        /// Requests in the order their files were listed; the head is the one the converter worker
        /// is working on.
        /// </summary>
        private List<FacilityConverterRequest> _filesToConvert = new List<FacilityConverterRequest>();
        /// <summary>
        /// Requests finished in the current batch, cleared when a new batch is read.
        /// </summary>
        private List<FacilityConverterRequest> _filesConverted = new List<FacilityConverterRequest>();

        /// <summary>
        /// The requests still waiting for conversion, shown by the conversion progress list.
        /// </summary>
        public List<FacilityConverterRequest> FilesToConvertStatic => _filesToConvert;

        public DataSetConversionModel DataSetConversionModel { get; } = new DataSetConversionModel();

        private void OnFilesProcessed()
        {
            FilesProcessed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each worker is wired to its handlers before ProcessExistingRequests, because that call
        /// may start the first worker at once.
        /// </summary>
        private AnalyticsLocalDbConverterManager(IHostWindow hostWindow, Dispatcher dispatcher = null)
        {
            logger = new Logger("AnalyticsLocalDbConverterManager");
            _hostWindow = hostWindow;
            _dispatcher = dispatcher;
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            dropDatabaseBackgroundWorker = new BackgroundWorker();
            dropDatabaseBackgroundWorker.DoWork += DropDatabaseBackgroundWorke_DoWork;
            dropDatabaseBackgroundWorker.RunWorkerCompleted += DropDatabaseBackgroundWorke_RunWorkerCompleted;
            _databaseConverterBackGroundWorker = new BackgroundWorker();
            _databaseConverterBackGroundWorker.DoWork += _databaseConverterBackGroundWorker_DoWork;
            _databaseConverterBackGroundWorker.RunWorkerCompleted += _databaseConverterBackGroundWorker_RunWorkerCompleted;
            ProcessExistingRequests();
        }

        private void _databaseConverterBackGroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Lowering the total on failure lets the batch still reach its end condition below.
            if (e.Error != null) {                
                string errorMessage = GenericTools.ExceptionDetails(e.Error, true);
                logger.Error(errorMessage);
                // The failed request is always the first pending one; drop it and carry on.
                _filesToConvert.RemoveAt(0);
                _noOfFilesToConvert--;
            } else {
                FacilityConverterRequest fileCovnerted = e.Result as FacilityConverterRequest;
                // The result is the same request object that was passed in, found again in the
                // pending list by FileLocation.
                FacilityConverterRequest facilityrequest = _filesToConvert.Where(a => a.FileLocation == fileCovnerted.FileLocation).First();
                _filesToConvert.Remove(facilityrequest);
                _filesConverted.Add(facilityrequest);
                OnHostWindow(() => _hostWindow.UpdateDataBaseConversionStatus($"Converting Dataset.... {_filesConverted.Count} of {_noOfFilesToConvert} Converted"));                
            }
            // Example with 3 files where the second fails: the total drops to 2, the third still
            // runs, and after it succeeds 2 of 2 ends the batch.
            if (_filesConverted.Count == _noOfFilesToConvert)
            {
                // Waits 30 seconds on the completing thread before reporting the end and raising
                // FilesProcessed.
                Thread.Sleep(30000);
                OnHostWindow(() => _hostWindow.DataBaseConversionFinishedStatus());
                OnFilesProcessed();
            }
            else if(_filesToConvert.Count > 0)  //Do the next in the list
                _databaseConverterBackGroundWorker.RunWorkerAsync(_filesToConvert[0]);              
        }

        private void _databaseConverterBackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LocalDbFrontEndFileConverter converter = new LocalDbFrontEndFileConverter();
            converter.ProcessFiles(e.Argument as FacilityConverterRequest);            
            // The request is handed back as the result so the completion handler can match it; the
            // converter logs its own failures instead of throwing, so those arrive there as
            // successes.
            e.Result = e.Argument;
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Initialized stays false if clearing or waiting threw.
            if(e.Error != null)
            {                
                string errorMessage = GenericTools.ExceptionDetails(e.Error, true);
                logger.Error(errorMessage);
            }
            else
            {                
                 Initialized = true;
            }

        }

        private void DropDatabaseBackgroundWorke_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Setting the flag releases the polling loop in ProcessFiles; the batch is read using
            // the folder name passed through as the result.
            _databasesDropped = true;
            ProcessAfterDatabaseCleared(e.Result.ToString());
        }

        private void DropDatabaseBackgroundWorke_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Both steps take the request folder's name; a failure is logged and the result is
                // still set, so reading the batch goes ahead after a failed drop.
                DropAllDatabases(e.Argument.ToString());
                DeleteAllDataSources(e.Argument.ToString());
            }
            catch (Exception ex)
            {
                logger.Error(GenericTools.ExceptionDetails(ex, true));
            }
            e.Result = e.Argument.ToString();
        }

        public static AnalyticsLocalDbConverterManager GetInstance(IHostWindow hostWindow)
        {
            // Only the first call creates the instance; later calls return it and the window
            // passed is not used.
            if (converterManager == null)
                converterManager = new AnalyticsLocalDbConverterManager(hostWindow);
            return converterManager;
        }

        public static AnalyticsLocalDbConverterManager GetInstance()
        {            
            // Returns null until an overload taking a host window has run.
            return converterManager;
        }

        /// <summary>
        /// As GetInstance(hostWindow); the window is then updated through its dispatcher, since
        /// the conversion reports from worker threads.
        /// </summary>
        public static AnalyticsLocalDbConverterManager GetInstance(IHostWindow hostWindow, Dispatcher dispatcher)
        {
            if (converterManager == null)
            {
                converterManager = new AnalyticsLocalDbConverterManager(hostWindow, dispatcher);
            }
            return converterManager;
        }

        private void OnHostWindow(Action action)
        {
            // Dispatcher.Invoke runs the action on the dispatcher's thread and blocks until it
            // returns; with no dispatcher the action runs on the calling thread.
            if (_dispatcher != null)
                _dispatcher.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Drops every request still waiting: their request files are deleted, so they are not
        /// picked up again. The conversion under way finishes.
        /// </summary>
        public void CancelFileConversionOperation()
        {
            // Skip(1) leaves the head, which the converter worker is using; ToList copies the rest
            // so the list can be changed inside the loop.
            foreach (var request in _filesToConvert.Skip(1).ToList())
            {
                File.Delete(request.PhysicalFilePath);
                _filesToConvert.Remove(request);
            }
            // Example: 2 converted and 5 pending leaves 1 pending and a total of 3, so the batch
            // ends after the running conversion.
            _noOfFilesToConvert = _filesConverted.Count + _filesToConvert.Count;
        }

        public void ProcessExistingRequests()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(GenericTools.GetAppFacilitiesFileConverterRequestFolder());
            // Only the most recently created subfolder is used; older request folders are not read
            // here.
            var directory = directoryInfo.GetDirectories().ToList().OrderByDescending(a => a.CreationTime).FirstOrDefault();
            if (directory != null && Directory.GetFiles(directory.FullName).Count() > 0)
            {
                ProcessRequest(directory.FullName);
            }
            else
                Initialized = true;
        }

        public void ProcessRequest(string path)
        {            
            // A call while the first worker is busy is ignored, not queued.
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync(path);
        }        

        private string GetMasterDatabaseConnectionString()
        {
            var connectionString = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
            // The stored procedure is created and called in master, so both use the default
            // instance's connection with that catalog.
            connectionString.InitialCatalog = "master";
            return connectionString.ToString();
        }

        private void TryCreateDeleteAllDatabasesStoredProcedure()
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(GetMasterDatabaseConnectionString()))
                {
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    // Dropping first lets the create script from resources run again for every
                    // batch; any exception in either step is ignored and the execute step is still
                    // tried.
                    command.CommandText = "DROP PROCEDURE IF EXISTS spDropAllAnalysisDatabase";
                    command.ExecuteNonQuery();
                    command.CommandText = Resource1.CreateDeleteAllDatabaseProcedure;
                    command.ExecuteNonQuery();
                }
            }
            catch {

            }
        }

        private void ExecuteDropAllDatabasesStoredProcedure(string databaseName)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(GetMasterDatabaseConnectionString()))
                {
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "spDropAllAnalysisDatabase";
                    command.Parameters.AddWithValue("@IstanceName", databaseName);
                    // A timeout of 0 means no ADO.NET command timeout, so a long drop is not cut
                    // off.
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch {

            }
        }

        private void DeleteAllDataSources(string sessionId)
        {
            // The data-source file is emptied only when its SessionId differs from the request
            // folder name, so a folder already recorded keeps its file list.
            var dataSourcePath = Path.Combine(GenericTools.GetAppConfigFolder(), "datasource_shared_sql_instance_2_6_4.json");
            if (File.Exists(dataSourcePath))
            {
                DataSource dataSource = JsonConvert.DeserializeObject<DataSource>(File.ReadAllText(dataSourcePath));
                if (dataSource.SessionId != sessionId)
                {
                    dataSource.Files.Clear();
                    File.WriteAllText(dataSourcePath, JsonConvert.SerializeObject(dataSource));
                }
            }
        }

        private void DropAllDatabases(string databaseName)
        {
            // The procedure is recreated before each run, then called with the request folder
            // name.
            TryCreateDeleteAllDatabasesStoredProcedure();
            ExecuteDropAllDatabasesStoredProcedure(databaseName);
        }

        private void ProcessFiles(string path)
        {
            _databasesDropped = false;
            dropDatabaseBackgroundWorker.RunWorkerAsync(new DirectoryInfo(path).Name);
            // Blocks the first worker's thread, repeating the status every five seconds, until the
            // drop worker's completion sets the flag; the first worker stays busy meanwhile, so
            // ProcessRequest ignores new requests.
            while (!_databasesDropped)
            {
                OnHostWindow(() => _hostWindow.UpdateDataBaseConversionStatus("Clearing databases"));
                Thread.Sleep(5000);
            }
        }

        private void ProcessAfterDatabaseCleared(string path)
        {
            // The argument is only the folder name, so it is joined back onto the request folder.
            path = Path.Combine(GenericTools.GetAppFacilitiesFileConverterRequestFolder(), path);
            try
            {
                foreach (var item in Directory.GetFiles(path))
                {
                    var file = File.ReadAllText(item);
                    FacilityConverterRequest facilityConverter = JsonConvert.DeserializeObject<FacilityConverterRequest>(file);
                    // PhysicalFilePath records where the request came from so the converter or
                    // cancellation can delete that file.
                    facilityConverter.PhysicalFilePath = item;
                    _filesToConvert.Add(facilityConverter);
                }
                _filesConverted.Clear();
                _noOfFilesToConvert = _filesToConvert.Count;
                OnHostWindow(() => _hostWindow.UpdateDataBaseConversionStatus($"Converting {_noOfFilesToConvert} files"));
                // With an empty folder no conversion starts and FilesProcessed is not raised.
                if (_filesToConvert.Count > 0) //Do the next in the list
                    _databaseConverterBackGroundWorker.RunWorkerAsync(_filesToConvert[0]);
            }
            catch (Exception ex)
            {
                string errorMessage = GenericTools.ExceptionDetails(ex, true);
                logger.Error(errorMessage);
                logger.Warning("Error occured during converting to localDb database");                
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ProcessFiles(e.Argument.ToString());
        }

        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {

            // Starts the same pipeline for the created path when the first worker is idle;
            // otherwise the event is dropped.
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync(e.FullPath);            
        }
    }
}
