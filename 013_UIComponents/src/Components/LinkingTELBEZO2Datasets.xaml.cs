using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using DataModels.Security;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.Analytics;
using UIComponents.Models;
using UIComponents.Models.Configurations;
using MessageBox = System.Windows.MessageBox;

namespace UIComponents.Components
{
    /// <summary>
    /// Links the TELBEZO2 data files (*.mdb) of a folder: each file is opened with the configured
    /// connection templates and known by the facility in its config table. Files of a facility
    /// found twice, or of a facility already linked, are settled in DuplicateFilesWindow and
    /// ReplaceExistingFilesWindow. CreateDataSources then queues the chosen files, with the linked
    /// datasets that stay, as one conversion session of AnalyticsLocalDbConverterManager. Files
    /// that Access reports as corrupted are left in CorruptedFiles for the caller to decide on.
    /// </summary>
    public partial class LinkingTELBEZO2Datasets : Window
    {
        /// <summary>
        /// The secured workgroup file that takes the place of {1} in secured connection templates.
        /// </summary>
        public const string SECURED_MDW_FILENAME = "Secured.mdw";

        private const string SINGLE_DATASET_LINKAGE_FILENAME = "single_dataset_linkage";

        private readonly LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig;
        private readonly BackgroundWorker backgroundWorker;

        /// <summary>
        /// Datasets already linked; a chosen file of one of their facilities replaces it, the others
        /// are queued again with the new files.
        /// </summary>
        public IList<Dataset> ExistingDataSets { get; set; }

        public List<string> CorruptedFiles { get; } = new List<string>();

        /// <summary>
        /// The data files chosen for linking, one dataset each.
        /// </summary>
        public List<Dataset> Datasets { get; private set; } = new List<Dataset>();

        public LinkingTELBEZO2Datasets(LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig, Window mainWindow, string remoteServer)
        {
            InitializeComponent();
            this.linkingTELBEZO2DatasetsConfig = linkingTELBEZO2DatasetsConfig;
            if (mainWindow != null && mainWindow.IsVisible)
                Owner = mainWindow;

            backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            statusProgressBars.BackgroundWorker = backgroundWorker;
            statusProgressBars.TaskbarItemInfo = taskbarItemInfo;
            statusProgressBars.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The files of the chosen datasets.
        /// </summary>
        public List<string> GetCleanFiles()
        {
            return Datasets.Select(d => d.Name).ToList();
        }

        /// <summary>
        /// Writes one conversion request per chosen file, and per linked dataset whose facility got
        /// no new file (a session's conversion drops the databases of earlier sessions), into a new
        /// session folder of the request folder, and hands the session to the running converter (a
        /// converter made later picks up the newest session itself). The converter names each
        /// database after the request's FacilityName, so it gets the name that tells sites apart.
        /// </summary>
        public void CreateDataSources()
        {
            var requests = Datasets.Select(d => new FacilityConverterRequest { FileLocation = d.Name, FacilityName = d.QualifiedName }).ToList();
            if (ExistingDataSets != null)
            {
                var hfrCodes = Datasets.Select(d => d.FacilityLocationInfo.HFRCode).ToList();
                foreach (var existing in ExistingDataSets)
                {
                    if (!hfrCodes.Contains(existing.FacilityLocationInfo?.HFRCode) && File.Exists(existing.AlternateFileLocation))
                        requests.Add(new FacilityConverterRequest { FileLocation = existing.AlternateFileLocation, FacilityName = existing.QualifiedName });
                }
            }

            string sessionFolder = Path.Combine(GenericTools.GetAppFacilitiesFileConverterRequestFolder(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sessionFolder);
            foreach (var request in requests)
                File.WriteAllText(Path.Combine(sessionFolder, Guid.NewGuid() + ".req"), JsonConvert.SerializeObject(request));

            AnalyticsLocalDbConverterManager.GetInstance()?.ProcessRequest(sessionFolder);
        }

        /// <summary>
        /// Remembers the one data file linked and the configuration it was linked with.
        /// </summary>
        public static void SaveSingleDatasetLinkageConfigurations(string searchDirectoryOrFile, LinkingTELBEZO2DatasetsConfig config)
        {
            var settings = new Dictionary<string, object> { { "LINKED_FOLDER_OR_FILE", searchDirectoryOrFile }, { "CONFIG", config } };
            string path = Path.Combine(GenericTools.GetAppConfigFolder(), SINGLE_DATASET_LINKAGE_FILENAME);
            File.WriteAllText(path, DataTransformation.Encrypt(JsonConvert.SerializeObject(settings)));
        }

        private void btnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new FolderBrowserDialog { ShowNewFolderButton = false };
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                txtSearchFolder.Text = fbd.SelectedPath;
        }

        private void btnLink_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(txtSearchFolder.Text) && !File.Exists(txtSearchFolder.Text))
            {
                MessageBox.Show(this, "Search folder or file does not exist", "Invalid Argument", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            EnableInputs(false);
            backgroundWorker.RunWorkerAsync(txtSearchFolder.Text);
        }

        private void EnableInputs(bool enabled)
        {
            txtSearchFolder.IsEnabled = enabled;
            btnBrowseFolder.IsEnabled = enabled;
            btnLink.IsEnabled = enabled;
            statusProgressBars.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string searchDirectoryOrFile = (string)e.Argument;
            string[] filenames = Directory.Exists(searchDirectoryOrFile)
                ? Directory.GetFiles(searchDirectoryOrFile, "*.mdb", SearchOption.AllDirectories)
                : new[] { searchDirectoryOrFile };

            var datasets = new List<Dataset>();
            var corruptedFiles = new List<string>();
            var progressInfo = new ProgressInfo { PrimaryTotalWork = filenames.Length, HasPrimaryStatusCount = true };
            foreach (string filename in filenames)
            {
                progressInfo.PrimaryProgress++;
                progressInfo.PrimaryLabel = string.Format("Processing {0}. Please wait...", filename);
                progressInfo.ReportProgress(backgroundWorker);

                Dataset dataset = LinkDataFile(filename, corruptedFiles);
                if (dataset != null)
                    datasets.Add(dataset);
            }

            e.Result = Tuple.Create(datasets, corruptedFiles);
        }

        /// <summary>
        /// The dataset of the first connection template that opens the file and reads its facility;
        /// null when none does. A file that Access calls an unrecognized database format is added
        /// to corruptedFiles.
        /// </summary>
        private Dataset LinkDataFile(string filename, List<string> corruptedFiles)
        {
            string[] connectionStringTemplates = linkingTELBEZO2DatasetsConfig == null ? new string[0] : new[]
            {
                linkingTELBEZO2DatasetsConfig.DATASET_CONNECTION_STRING_TEMPLATE_AFTER_v9,
                linkingTELBEZO2DatasetsConfig.EXPORT_FOR_ANALYSIS_SECURED_CONNECTION_STRING_TEMPLATE,
                linkingTELBEZO2DatasetsConfig.DATASET_CONNECTION_STRING_TEMPLATE_BEFORE_v9,
                linkingTELBEZO2DatasetsConfig.EXPORT_FOR_ANALYSIS_CONNECTION_STRING_TEMPLATE
            };

            foreach (string template in connectionStringTemplates.Where(t => !string.IsNullOrWhiteSpace(t)))
            {
                string connectionString = string.Format(template, filename, SECURED_MDW_FILENAME);
                try
                {
                    using (var connection = new DynamicSQlConnection(connectionString))
                    {
                        connection.Open();
                        Dataset dataset = Dataset.GetDataset(connection, connectionString, filename, DatasetType.NonFacilityMode, out bool failedToPerformEssentialSqlOperations, true);
                        if (dataset == null)
                            continue;

                        dataset.ConnectionStringTemplate = template;
                        dataset.MSAccess_Server_ConnectionString = filename;
                        corruptedFiles.Remove(filename);
                        return dataset;
                    }
                }
                catch (OleDbException ex)
                {
                    bool corrupted = ex.Errors.Cast<OleDbError>().Any(error => error.NativeError == -536544260 && error.SQLState == "3343");
                    if (corrupted && !corruptedFiles.Contains(filename))
                        corruptedFiles.Add(filename);
                }
                catch (Exception)
                {
                    // The next template may open it.
                }
            }

            return null;
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(this, GenericTools.ExceptionDetails(e.Error, false), "Dataset Linkage Error", MessageBoxButton.OK, MessageBoxImage.Error);
                EnableInputs(true);
                return;
            }

            var result = (Tuple<List<Dataset>, List<string>>)e.Result;
            CorruptedFiles.Clear();
            CorruptedFiles.AddRange(result.Item2);
            if (result.Item1.Count == 0 && CorruptedFiles.Count == 0)
            {
                string msg = "Could not link any data files. Target files could be missing, corrupt or invalid credentials";
                MessageBox.Show(this, msg, "Dataset Linkage Error", MessageBoxButton.OK, MessageBoxImage.Error);
                EnableInputs(true);
                return;
            }

            if (!ChooseDataFiles(result.Item1))
            {
                EnableInputs(true);
                return;
            }

            // With corrupted files the caller shows them and decides whether the clean ones go on.
            if (CorruptedFiles.Count == 0)
                CreateDataSources();
            DialogResult = true;
        }

        /// <summary>
        /// Keeps in Datasets the files the user keeps: of a facility found in several files, those
        /// ticked in DuplicateFilesWindow; of a facility already linked, the files confirmed in
        /// ReplaceExistingFilesWindow. False when the duplicates window is closed unconfirmed.
        /// </summary>
        private bool ChooseDataFiles(List<Dataset> linkedDatasets)
        {
            var fileFacilityInfos = linkedDatasets.Select(d => new FileFacilityInfo
            {
                FacilityName = d.FacilityName,
                HFRCode = d.FacilityLocationInfo.HFRCode,
                FileLocation = d.Name,
                IsExisting = ExistingDataSets != null && ExistingDataSets.Any(x => x.FacilityLocationInfo?.HFRCode == d.FacilityLocationInfo.HFRCode),
                DuplicateOption = DuplicateOption.Replace
            }).ToList();

            var duplicates = fileFacilityInfos.GroupBy(f => f.HFRCode).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
            if (duplicates.Count > 0 && new DuplicateFilesWindow(duplicates) { Owner = this }.ShowDialog() != true)
                return false;

            // A facility already linked keeps its dataset unless the new file is confirmed.
            var existing = fileFacilityInfos.Where(f => f.IsExisting && f.DuplicateOption == DuplicateOption.Replace).ToList();
            foreach (var info in existing)
                info.DuplicateOption = DuplicateOption.Skip;
            if (existing.Count > 0)
                new ReplaceExistingFilesWindow(existing) { Owner = this }.ShowDialog();

            var keptFiles = fileFacilityInfos.Where(f => f.DuplicateOption == DuplicateOption.Replace).Select(f => f.FileLocation).ToList();
            Datasets = linkedDatasets.Where(d => keptFiles.Contains(d.Name)).ToList();
            return true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The scan finishes before the window can go, since its result closes the window.
            if (backgroundWorker.IsBusy)
                e.Cancel = true;
        }
    }
}
