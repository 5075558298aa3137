/*
 * Starts the analytics application and decides which datasets to open. It tries stored
 * facility-mode settings first, then non-facility data-source entries, and finally an interactive
 * linking dialog. It shuts down if none of these yields datasets and no conversion is pending.
 * Converted-database descriptions arrive as JSON files in a watched folder; each one is merged,
 * encrypted, into the shared data-source file and then copied into the first non-facility
 * configuration. After startup, every such arrival, and every FilesProcessed event from the
 * converter manager, rebuilds the main window's dataset list. Connection strings and keys are
 * stored encrypted and decrypted only where a dataset is built or entries are compared.
 */
using CoreComponents.Models;
using DataModels.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Data.Common;
using System.Threading;
using UIComponents.Components;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.Analytics;
using UIComponents.Models;
using System.Windows.Forms;

namespace Analytics
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created only once Application_Startup settles on a dataset source; while it is null,
        /// UpdateDataSets pushes nothing.
        /// </summary>
        MainWindow mainWindow;
        /// <summary>
        /// Set after the first ReadDataSources call in startup; until then ReadDataSources only
        /// updates configuration and does not rebuild the window's datasets.
        /// </summary>
        bool _initialDatasetsLoaded = false;
        const string TARGET_SERVICE_NAME = "DAC";
        /// <summary>
        /// Shared configuration object, changed in place by ReadDataSources and by both dataset
        /// dialogs, which clear and refill its mode lists.
        /// </summary>
        private GlobalConfigurations configurations;
        private FileSystemWatcher fileSystemWatcher;
        private System.ComponentModel.BackgroundWorker readDbConversionWorker;
        /// <summary>
        /// Obtained in whichever startup branch creates the main window, from GetInstance with that
        /// window and this application's dispatcher.
        /// </summary>
        private AnalyticsLocalDbConverterManager localDbConverterManager;
        protected CoreComponents.Logging.Logger logger;

        private Thread decisiveThread;
        public App(GlobalConfigurations configurations)
        {
            this.configurations = configurations;
            // Caps concurrent HTTP connections per host for ServicePointManager-based requests,
            // using the configured limit.
            System.Net.ServicePointManager.DefaultConnectionLimit = configurations.ConcurrentConnectionLimit;

            var carConvertedFileFolder = GenericTools.GetAppFacilitiesFileConvertedFolder();
            // Watches only the top level of the converted folder for created files; raising is
            // enabled after the handler is attached so no event arrives without it.
            fileSystemWatcher = new FileSystemWatcher(carConvertedFileFolder);
            fileSystemWatcher.IncludeSubdirectories = false;
            fileSystemWatcher.Created += FileSystemWatcher_Created;
            fileSystemWatcher.EnableRaisingEvents = true;

            // Not started here; Application_Startup runs it only when conversion requests are
            // pending.
            readDbConversionWorker = new BackgroundWorker();
            readDbConversionWorker.DoWork += ReadDbConversionWorker_DoWork;


            logger = new CoreComponents.Logging.Logger("App");
        }

        /// <summary>
        /// Deletes every file in a fixed SQL Server data folder and then the app's data-source
        /// file. Each part has its own try, so a failure in the folder loop stops that loop but the
        /// data-source file deletion is still attempted.
        /// </summary>
        private void TryClearData()
        {
            var oldLocalDBDirectory = @"C:\Program Files\Microsoft SQL Server\MSSQL14.CTCA_DB_SERVER\MSSQL\DATA";

            try
            {
                foreach (var file in Directory.GetFiles(oldLocalDBDirectory))
                {
                    File.Delete(file);
                }
            }
            catch { }

            try
            {
                File.Delete(GenericTools.GetAppDataSourceFilePath());
            }
            catch { }
        }

        /// <summary>
        /// Processes the files already present one after another, so a file held up by
        /// ProcessConvertedFile's retry waits delays the rest.
        /// </summary>
        private void ReadDbConversionWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var convertedFilesPaths = Directory.GetFiles(GenericTools.GetAppFacilitiesFileConvertedFolder());
            foreach (var filepath in convertedFilesPaths)
            {

                ProcessConvertedFile(filepath);
            }
        }

        /// <summary>
        /// Merges one converted-file JSON into the shared data-source file and then removes the
        /// JSON.
        /// </summary>
        private void ProcessConvertedFile(string filepath)
        {
            try
            {
                var json = string.Empty;
                // A read that throws, for example while another process still holds the file, is
                // retried every 5 seconds.
                while (string.IsNullOrEmpty(json))
                {
                    try
                    {
                        json = File.ReadAllText(filepath);

                    }
                    catch
                    {
                        // that means the file is not ready for reading yet
                        Thread.Sleep(5000);
                    }
                }

                var convertedFile = JsonConvert.DeserializeObject<FileConverted>(json);
                // A missing data-source file comes back as null and is replaced by an empty
                // source, so the first converted file creates it.
                var source = SafeDataSourceFileOperator.Instance.ReadDataSource();
                if (source == null)
                {
                    source = new DataSource();
                }

                // Stored connection strings are encrypted (with a fresh IV each time), so they are
                // decrypted for comparing; a duplicate connection string is not added again, but the
                // file is still written and deleted.
                if (!source.Files.Where(c => DataTransformation.Decrypt(c.SQL_Sever_ConnectionString) == convertedFile.SQL_Server_ConnectionString).Any())
                {
                    source.Files.Add(new DataSourceFile
                    {
                        FacilityName = convertedFile.FacilityName,
                        LongExceptionMessage = convertedFile.LongExceptionMessage,
                        ExceptionMessage = convertedFile.ExceptionMessage,
                        AccessFilePath = convertedFile.MSAccessFilePath,
                        SQL_Sever_ConnectionString = DataTransformation.Encrypt(convertedFile.SQL_Server_ConnectionString)
                    });
                }

                SafeDataSourceFileOperator.Instance.WriteDataSource(source);

                // Deleted only after a successful write, so a failed write leaves the JSON on
                // disk.
                File.Delete(filepath);

            }
            catch (IOException)
            {
                // The read has its own catch, so this IOException comes from writing or deleting;
                // after 30 seconds the whole file is processed again from a fresh read, and this
                // repeats as long as IOException recurs.
                Thread.Sleep(30000);
                ProcessConvertedFile(filepath);
            }
            catch (Exception)
            {
                // A converted file that cannot be read as valid data is left in place for the next scan.
            }

        }

        /// <summary>
        /// Copies each data-source entry without an exception message into the first non-facility
        /// configuration, creating that configuration if the list is empty. Connection strings stay
        /// encrypted as stored. An entry is skipped when one with the same access file path is
        /// already listed, so calling this repeatedly adds nothing twice.
        /// </summary>
        private void ReadDataSources()
        {
            var source = SafeDataSourceFileOperator.Instance.ReadDataSource();
            if (source != null)
            {

                var nonCorruptedFiles = source.Files.Where(a => string.IsNullOrEmpty(a.ExceptionMessage));
                foreach (var file in nonCorruptedFiles)
                {
                    var datasource = new DatasourceFileConfiguration
                    {
                        MS_AccessFilePath = file.AccessFilePath,
                        ConnectionString = file.SQL_Sever_ConnectionString,
                        Unlinked = file.UnLinked
                    };
                    if (configurations.NonFacilityModeConfigurations.Count == 0)
                    {
                        configurations.NonFacilityModeConfigurations.Add(new NonFacilityModeConfiguration
                        {
                            DatasourceFileConfigurations = new List<DatasourceFileConfiguration>()
                        });
                    }

                    if (!configurations.NonFacilityModeConfigurations[0].DatasourceFileConfigurations.Where(a => a.MS_AccessFilePath == file.AccessFilePath).Any())
                    {
                        configurations.NonFacilityModeConfigurations[0].DatasourceFileConfigurations.Add(datasource);
                    }

                }


            }
            // Skipped during startup's first call; afterwards each watcher or converter event
            // rebuilds the window's datasets.
            if (_initialDatasetsLoaded)
                UpdateDataSets();
        }

        /// <summary>
        /// Processing comes first so the new entry is already in the data-source file when
        /// ReadDataSources reads it; this handler blocks for the whole of ProcessConvertedFile's
        /// retry waits.
        /// </summary>
        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            ProcessConvertedFile(e.FullPath);
            ReadDataSources();
        }

        private bool HasDbConvertFile()
        {
            // A conversion is pending when a session folder of the request folder holds at least
            // one .req file.
            return new DirectoryInfo(GenericTools.GetAppFacilitiesFileConverterRequestFolder()).GetFiles("*.req", SearchOption.AllDirectories).Count() > 0;
        }

        /// <summary>
        /// Facility-mode datasets take priority; a null or empty facility result falls back to the
        /// non-facility list. Nothing is pushed before the main window exists or when both sources
        /// return null, and the collection is copied before it is handed to the window.
        /// </summary>
        private void UpdateDataSets()
        {
            var defaultDatasets = GetFacilityModeDatasets(configurations);
            if (defaultDatasets == null || defaultDatasets.Count == 0)
            {
                defaultDatasets = GetNonFacilityModeDatasets(configurations);
            }
            if (mainWindow != null)
            {
                if (defaultDatasets != null)
                {
                    mainWindow.UpdateDatasets(new ObservableCollection<Dataset>(defaultDatasets));
                }
            }
        }

        /// <summary>
        /// Runs two sp_configure calls against the master database, limiting the server to 1024 MB.
        /// 'show advanced options' must be enabled first because max server memory is an advanced
        /// option, and each RECONFIGURE applies its change. Any failure, including an unreachable
        /// server, is ignored.
        /// </summary>
        private void ConfigureMaximumSqlServerMemorySettings()
        {
            var configureMemory = @"
            EXEC sp_configure 'show advanced options', 1;
            RECONFIGURE WITH OVERRIDE;

            EXEC sp_configure 'max server memory (MB)', 1024; 
            RECONFIGURE WITH OVERRIDE;
        ";


            try
            {
                using (SqlConnection connection = new SqlConnection(GenericTools.GetMasterConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(configureMemory, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // Explicit shutdown while selection dialogs are shown, so closing a dialog before the
            // main window exists does not end the app; each branch switches to OnLastWindowClose
            // just before creating the main window.
            ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Runs before the flag is set, so it only fills configuration and does not try to
                // update a window that does not exist yet.
                ReadDataSources();
                ObservableCollection<Dataset> datasets = GetFacilityModeDatasets(configurations);
                _initialDatasetsLoaded = true;
                // With conversion requests pending, the worker handles files already in the
                // converted folder; files created later arrive through the watcher.
                if (HasDbConvertFile())
                {
                    readDbConversionWorker.RunWorkerAsync();
                }


                if (datasets != null && datasets.Count > 0)
                {

                    ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose;
                    mainWindow = new MainWindow(new ObservableCollection<Dataset>(datasets), configurations);
                    localDbConverterManager = AnalyticsLocalDbConverterManager.GetInstance(mainWindow, this.Dispatcher);
                    localDbConverterManager.FilesProcessed += LocalDbConverterManager_FilesProcessed;
                    mainWindow.Show();

                }
                else
                {
                    datasets = GetNonFacilityModeDatasets(configurations);
                    if (datasets == null)
                    {
                        datasets = new ObservableCollection<Dataset>();
                    }
                    // Also opens with an empty list when conversions are pending, so converted
                    // databases can appear in the window as they arrive.
                    if (datasets.Count > 0 || HasDbConvertFile())
                    { // we have a non facility dataset from configuration


                        ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose;
                        mainWindow = new MainWindow(new ObservableCollection<Dataset>(datasets), configurations);
                        localDbConverterManager = AnalyticsLocalDbConverterManager.GetInstance(mainWindow, this.Dispatcher);
                        localDbConverterManager.FilesProcessed += LocalDbConverterManager_FilesProcessed;
                        mainWindow.Show();
                    }
                    else
                    {
                        // Last resort: the interactive linking dialog, which also rewrites the
                        // configuration when it succeeds.
                        datasets = ClassicallyGetDatasets(configurations);

                        if (datasets == null && HasDbConvertFile())
                        {// user clicked cancel, but we have subsequent files to convert
                            datasets = new ObservableCollection<Dataset>();
                        }
                        // The app ends only when nothing is pending and the dialog was cancelled
                        // or returned no datasets. Example: cancel with two .req files waiting
                        // gives an empty list, and the window still opens.
                        if (datasets == null || (datasets.Count == 0 && !HasDbConvertFile()))
                        {
                            Shutdown();
                        }
                        else
                        {
                            ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose;
                            mainWindow = new MainWindow(new ObservableCollection<Dataset>(datasets), configurations);
                            localDbConverterManager = AnalyticsLocalDbConverterManager.GetInstance(mainWindow, this.Dispatcher);
                            localDbConverterManager.FilesProcessed += LocalDbConverterManager_FilesProcessed;
                            mainWindow.Show();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any startup failure shows the exception details and ends the app, which would
                // otherwise keep running with no window under explicit shutdown mode.
                System.Windows.MessageBox.Show(GlobalConfigurations.ExceptionDetails(ex, true), ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();


            }


        }

        /// <summary>
        /// Finished conversions trigger the same configuration merge and window refresh as the
        /// folder watcher.
        /// </summary>
        private void LocalDbConverterManager_FilesProcessed(object sender, EventArgs e)
        {
            ReadDataSources();
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted; a missing file and a failed
        /// delete both give false.
        /// </summary>
        private static bool TryDeleteFile(string filename)
        {
            if (File.Exists(filename))
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch { return false; }
            else
                return false;
        }

        /// <summary>
        /// Same contract as TryDeleteFile, for a folder deleted together with all its contents.
        /// </summary>
        private static bool TryDeleteFolder(string path)
        {
            if (Directory.Exists(path))
                try
                {

                    Directory.Delete(path, true);
                    return true;
                }
                catch { return false; }
            else return false;
        }

        /// <summary>
        /// Returns null when the editor is closed or cancelled (ShowDialog gives null or false),
        /// leaving configuration untouched. Otherwise both mode lists are cleared and replaced by a
        /// single entry for the selected mode, and the editor's own dataset list is returned.
        /// </summary>
        public static List<Dataset> GetDatasets(GlobalConfigurations configurations, Window parentWindow = null)
        {

            var dataSourceEditor = new DataSourceEditor(null);
            {
                if (parentWindow == null)
                {
                    dataSourceEditor.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                }
                else
                {
                    dataSourceEditor.Owner = parentWindow;
                }
                var result = dataSourceEditor.ShowDialog();

                if (result == null)
                    return null;

                if (!result.Value)
                    return null;

                configurations.FacilityModeConfigurations.Clear();
                configurations.NonFacilityModeConfigurations.Clear();
                if (dataSourceEditor.FacilityModeSelected)
                {
                    // Only the key is encrypted before storage; the export settings and HFR code
                    // are stored as entered.
                    var modeConfiguration = new FacilityModeConfiguration
                    {
                        AuthenticationKey = DataTransformation.Encrypt(dataSourceEditor.Key),
                        ExportConnectionString = dataSourceEditor.ExportConnectionString,
                        ExportForAnalysisDatabase = dataSourceEditor.ExportForAnalysisDatabase,
                        HFRCode = dataSourceEditor.HFRCode,
                    };

                    configurations.FacilityModeConfigurations.Add(modeConfiguration);
                }
                else
                {
                    var modeConfiguration = new NonFacilityModeConfiguration
                    {
                        Directory = null,
                        DatasourceFileConfigurations = new List<DatasourceFileConfiguration>()
                    };

                    configurations.NonFacilityModeConfigurations.Add(modeConfiguration);

                    foreach (var source in dataSourceEditor.Datasets)
                    {

                        // Both the SQL Server connection string and the Access connection string
                        // are stored encrypted.
                        var EncryptedConnectionString = DataTransformation.Encrypt(source.SQL_Server_ConnectionString);
                        var MsAccessFile = DataTransformation.Encrypt(source.MSAccess_Server_ConnectionString);

                        var datasourceFileConfiguration = new DatasourceFileConfiguration
                        {
                            MS_AccessFilePath = MsAccessFile,
                            ConnectionString = EncryptedConnectionString
                        };

                        modeConfiguration.DatasourceFileConfigurations.Add(datasourceFileConfiguration);
                    }
                }

                return dataSourceEditor.Datasets;

            }
        }

        /// <summary>
        /// Cancelling or closing the linking dialog returns null without touching the
        /// configuration.
        /// </summary>
        public static ObservableCollection<Dataset> ClassicallyGetDatasets(GlobalConfigurations configurations, Window parentWindow = null)
        {
            var linkingDatasets = new LinkingTELBEZO2Datasets(GenericTools.GetExportForAnalysisLocatorConfig(), parentWindow, configurations.RemoteServerAddress);
            if (parentWindow == null)
            {
                linkingDatasets.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            }
            else
            {
                linkingDatasets.Owner = parentWindow;
            }

            var result = linkingDatasets.ShowDialog();
            if (result == null)
                return null;

            if (!result.Value)
                return null;


            if(linkingDatasets.CorruptedFiles.Count > 0)
            {
                var corruptedwindow = new CorruptedDatasetsList(linkingDatasets.CorruptedFiles);
                // Goes on only if the user confirms the list and more than one clean file remains.
                // Example: three files with one corrupted leaves two clean, and data sources are
                // created; two files with one corrupted leaves one, and null is returned.
                if (corruptedwindow.ShowDialog().GetValueOrDefault() && linkingDatasets.GetCleanFiles().Count > 1)
                {
                    linkingDatasets.CreateDataSources();
                }
                else
                {
                    return null;
                }
            }

            // Configuration is cleared only after every dialog has succeeded.
            configurations.FacilityModeConfigurations.Clear();
            configurations.NonFacilityModeConfigurations.Clear();
            var datasetsList = linkingDatasets.Datasets;

            List<DatasourceFileConfiguration> datasourceFileConfigurations = new List<DatasourceFileConfiguration>();
            foreach (var source in datasetsList)
            {
                var datasourceFileConfiguration = new DatasourceFileConfiguration
                {
                    ConnectionString = DataTransformation.Encrypt(source.SQL_Server_ConnectionString),
                    MS_AccessFilePath = DataTransformation.Encrypt(source.MSAccess_Server_ConnectionString)
                };
                datasourceFileConfigurations.Add(datasourceFileConfiguration);
            }

            // Replaces the list object entirely with one configuration holding the newly encrypted
            // entries.
            configurations.NonFacilityModeConfigurations = new List<NonFacilityModeConfiguration>
            {
                new NonFacilityModeConfiguration
                {
                    DatasourceFileConfigurations = datasourceFileConfigurations
                }
            };

            return new ObservableCollection<Dataset>(datasetsList);
        }

        /// <summary>
        /// Returns null at the first missing piece and uses only the first facility configuration.
        /// The decrypted key, the HFR code and the web API address with "/ExportForAnalysis"
        /// appended go to DynamicDataset.Create, and a null result from it also gives null.
        /// </summary>
        private static ObservableCollection<Dataset> GetFacilityModeDatasets(GlobalConfigurations configurations)
        {
            if (configurations == null)
                return null;

            if (configurations.FacilityModeConfigurations == null)
                return null;

            if (configurations.FacilityModeConfigurations.Count == 0)
                return null;

            var facilityMode = configurations.FacilityModeConfigurations.FirstOrDefault();

            if (facilityMode == null)
                return null;


            if (string.IsNullOrWhiteSpace(facilityMode.HFRCode))
                return null;

            if (string.IsNullOrWhiteSpace(facilityMode.AuthenticationKey))
                return null;

            var key = DataTransformation.Decrypt(facilityMode.AuthenticationKey);
            var server = configurations.GetTELBEZO2_Web_Api_Address(String.Empty) + "/ExportForAnalysis";

            var finalDataset = DynamicDataset.Create(key, facilityMode.HFRCode, server, null, facilityMode.ExportForAnalysisDatabase);
            if (finalDataset == null)
                return null;

            return new ObservableCollection<Dataset>(new List<Dataset> { finalDataset });


        }

        /// <summary>
        /// Builds one dataset for each entry of the first non-facility configuration that has a
        /// non-blank connection string. Entries whose dataset cannot be built are skipped, so once
        /// the guards pass the result can be empty but not null.
        /// </summary>
        private static ObservableCollection<Dataset> GetNonFacilityModeDatasets(GlobalConfigurations configurations)
        {
            if (configurations == null)
                return null;

            if (configurations.NonFacilityModeConfigurations == null)
                return null;

            if (configurations.NonFacilityModeConfigurations.Count == 0)
                return null;

            var nonFacilityMode = configurations.NonFacilityModeConfigurations.First();

            if (nonFacilityMode.DatasourceFileConfigurations == null)
                return null;

            if (nonFacilityMode.DatasourceFileConfigurations.Count == 0)
                return null;

            var finalDatasets = new List<Dataset>();

            foreach (var item in nonFacilityMode.DatasourceFileConfigurations)
            {

                if (!string.IsNullOrWhiteSpace(item.ConnectionString))
                {
                    var connectionString = DataTransformation.Decrypt(item.ConnectionString);
                    // The connection is disposed as soon as GetDataset returns.
                    using (DynamicSQlConnection myConnection = new DynamicSQlConnection(connectionString))
                    {
                        var dataset = UIComponents.Models.Dataset.GetDataset(myConnection,
                            connectionString,
                            item.MS_AccessFilePath,
                            DatasetType.NonFacilityMode,
                            out bool failedToPerformEssentialSqlOpertations,
                            true);

                        if (dataset == null)
                            continue;

                        // An unset Unlinked value counts as not unlinked, so UnLoaded is false.
                        dataset.UnLoaded = item.Unlinked == null ? false : item.Unlinked.Value;
                        finalDatasets.Add(dataset);

                    }
                }

            }

            return new ObservableCollection<Dataset>(finalDatasets);

        }

        /// <summary>
        /// The body leaves e.Handled unset, so the exception continues to WPF's default
        /// unhandled-exception handling.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {

        }
    }
}
