/*
 * Lets the user link each TELBEZO2 dataset in the list to a pharmacy module .mdb file, either by
 * picking one file per dataset or by scanning a folder tree on a BackgroundWorker. Both paths fill
 * the configured connection string template for a candidate file, read its facility details from
 * the config table, and match its HFR code to a dataset. The outcome is exposed through
 * LinkageSettings as an encrypted connection-strings block plus the folder used, which is empty
 * for per-file linking. Window_Loaded replays a stored block to mark datasets already linked, and
 * the static CheckExistingLinkedPharmacyModuleDatasets does the same without a window.
 */
using DataModels.Security;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using UIComponents.HelperClasses;
using UIComponents.Models;
using UIComponents.Models.Configurations;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for LinkingPharmacyDataset.xaml
    /// </summary>
    public partial class LinkingPharmacyDataset : Window
    {
        private const string DEBUGGING_FOLDER = @"C:\Users\jdoe\Desktop\tmp\Datasets\Geita\bwanga";

        /// <summary>
        /// Table name passed to FacilityLocationInfo.GetFacilityLocationDetails by both validators
        /// to read a file's facility details.
        /// </summary>
        private const string PHARMACY_MODULE_CONFIG_TABLE = "tblConfig";
        private const string TITLE = "Linking Pharmacy Datasets";
        /// <summary>
        /// Shown while a close request waits for the worker to stop; RunWorkerCompleted puts TITLE
        /// back.
        /// </summary>
        private const string TITLE_OPERATION_PENDING = TITLE + " - Please wait...";

        #region "ClassWide Variables"
        
        /// <summary>
        /// The same list is the ItemsSource of lstDatasets, and the validators and Button_Click set
        /// its pharmacy module fields in place.
        /// </summary>
        private IList<Dataset> datasets;

        /// <summary>
        /// Holds two keys, the encrypted block from BuildConnectionStrings and the search folder or
        /// an empty string. The constructor seeds both from the stored values, so the settings are
        /// readable even if nothing new is linked.
        /// </summary>
        public Dictionary<string, object> LinkageSettings { get; private set; }
        public const string PHARMACY_MODULE_CONNECTION_STRINGS = "PHARMACY_MODULE_CONNECTION_STRINGS";
        public const string PHARMACY_MODULE_LINKED_FOLDER_OF_FILE = "PHARMACY_MODULE_LINKED_FOLDER_OF_FILE";

        /// <summary>
        /// Maps HFR code to the file already matched in the current pass, so a second file of the
        /// same facility can be reported. Only auto-match mode adds to it, and each folder scan
        /// clears it first.
        /// </summary>
        private Dictionary<string, string> alreadyLinkedFiles = new Dictionary<string, string>();

        #endregion

        #region "Controlling Methods"
        /// <summary>
        /// Cancellation is enabled so Window_Closing can stop a scan in progress.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        private LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig;

        /// <summary>
        /// connectionStrings and linkedFileOrFolder are the previously stored settings;
        /// Window_Loaded reads them back out of LinkageSettings rather than from these parameters.
        /// </summary>
        public LinkingPharmacyDataset(LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig, IList<Dataset> datasets,
            string connectionStrings, string linkedFileOrFolder)
        {
            InitializeComponent();
            
            this.linkingTELBEZO2DatasetsConfig = linkingTELBEZO2DatasetsConfig;
            this.LinkageSettings = new Dictionary<string, object>
            {
                { PHARMACY_MODULE_CONNECTION_STRINGS, connectionStrings },
                { PHARMACY_MODULE_LINKED_FOLDER_OF_FILE, linkedFileOrFolder }
            };
            
            backgroundWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            
            // The progress area stays hidden until BtnOk_Click starts a folder scan.
            gridProgress.Visibility = Visibility.Hidden;
            
            this.datasets = datasets;
            lstDatasets.ItemsSource = this.datasets;
        }

        /// <summary>
        /// Runs on the UI thread once DoWork ends. A cancelled run re-enables the controls and
        /// stays open, a clean run closes the dialog with true, and a failed run re-enables the
        /// controls and shows the exception, such as the no-datasets or duplicate-facility message
        /// thrown by DoWork.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Title = TITLE;
            // Cancelled is tested first because a cancelled run also has a null Error and would
            // otherwise close the dialog as if it had succeeded.
            if (e.Cancelled)
            {
                string message = "Operation was cancelled by user";
                MessageBox.Show(this, message, "Cancellation", MessageBoxButton.OK, MessageBoxImage.Warning);
                
                gridProgress.Visibility = Visibility.Hidden;
                gridSelection.IsEnabled = true;
                btnOk.IsEnabled = true;
                btnCancel.IsEnabled = true;
            }
            else if (e.Error == null)
            {
                // By this point DoWork has already written the new settings, so the opener
                // receives them with the true result.
                DialogResult = true;
                Close();
            }
            else
            {
                gridProgress.Visibility = Visibility.Hidden;
                gridSelection.IsEnabled = true;
                btnOk.IsEnabled = true;
                btnCancel.IsEnabled = true;

                string message = DataModels.UtilityMethods.ExceptionDetails(e.Error, false);
                MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread and copies a ProgressInfo into the labels and bars; any other user
        /// state is ignored.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is ProgressInfo progressInfo)
            {
                ProgressInfo.UpdateWorkProgress(progressInfo,
                    lblPrimaryStatus, lblPrimaryCount, primaryProgressBar,
                    lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar, null);
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the raw text of the search box. The scan finds every .mdb below it,
            // resets all links, auto-matches each file, requires at least one match, and then
            // rebuilds the encrypted block.
            if (e.Argument is string searchDirectory)
            {
                string[] filesToLink = null;
                // A folder that does not exist leaves filesToLink null, so it ends in the same
                // error as a folder with no .mdb files.
                if (Directory.Exists(searchDirectory)) filesToLink = Directory.GetFiles(searchDirectory, "*.mdb", SearchOption.AllDirectories);

                if (filesToLink == null || filesToLink.Length == 0) {
                    string message = "Search directory or file contains no datasets";
                    throw new Exception(message);
                }

                // The total is the file count; with 5 files the counter moves 1 to 5 as each file
                // starts.
                ProgressInfo pInfo = new ProgressInfo
                {
                    PrimaryTotalWork = filesToLink.Length,
                    HasPrimaryStatusCount = true
                };

                // Both resets are needed: the validator only matches datasets whose location is
                // blank, and a map left from an earlier scan would report files it had already
                // linked as duplicates.
                this.alreadyLinkedFiles.Clear();
                foreach (Dataset item in this.datasets)
                    item.PharmacyModuleFileLocation = string.Empty;

                foreach (string filename in filesToLink)
                {
                    if (backgroundWorker != null) {
                        // The count goes up before the file is opened, so the label names the file
                        // being processed; the percentage is -1 because ProgressInfo carries its
                        // own counts.
                        pInfo.PrimaryProgress++;
                        pInfo.PrimaryLabel = string.Format("Processing {0}. Please wait...", filename);
                        backgroundWorker.ReportProgress(-1, pInfo);
                    }
                    
                    // A null target selects auto-match mode. A file whose facility is already in
                    // alreadyLinkedFiles throws DuplicateNameException, which leaves DoWork and
                    // ends the scan as an error.
                    this.IsValidPharmacyDataset(filename, null);
                    // Cancellation is only seen between files, so a close waits for the current
                    // file to finish.
                    if (backgroundWorker.CancellationPending){
                        e.Cancel = true;
                        return;
                    }

                    Thread.Sleep(2000);
                }

                // The map holds one entry per matched file; zero entries means no file belonged to
                // any dataset in the list.
                if (this.alreadyLinkedFiles.Count == 0)
                {
                    string message = $"Potential files: {filesToLink.Length}" + Environment.NewLine 
                        + "None of the files searched contained pharmacy module datasets for the linked datasets";
                    throw new Exception(message);
                }

                // Now build connections
                var fileLocations = new List<string>();
                // One location per dataset in list order, including any dataset that still has the
                // empty location set above.
                foreach (var item in datasets)
                {
                    string filename = item.PharmacyModuleFileLocation;
                    fileLocations.Add(filename);
                }
                var connectionString = BuildConnectionStrings(linkingTELBEZO2DatasetsConfig, fileLocations);

                // The settings change only after a successful scan, so any exception above leaves
                // the previous values in place.
                this.LinkageSettings[PHARMACY_MODULE_CONNECTION_STRINGS] = connectionString;
                this.LinkageSettings[PHARMACY_MODULE_LINKED_FOLDER_OF_FILE] = searchDirectory;
            }
        }
        #endregion

        #region "Events Handling"
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its dataset in Tag. The chosen file is checked against
            // that dataset's HFR code, and on a match the dataset is filled directly and the block
            // is rebuilt from every linked dataset.
            if (sender is Button btnWhatTapped && btnWhatTapped.Tag is Dataset dataset)
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = "Link pharmacy dataset for: " + dataset.FacilityName,
                    Filter = "Pharmacy Module Datasets|*.mdb",
                    Multiselect = false
                };

                if (dlg.ShowDialog() ?? false){

                    string targetHFRCode = dataset.FacilityLocationInfo.HFRCode;
                    // Passing the HFR code selects compare-only mode: alreadyLinkedFiles and the
                    // other datasets are untouched, and the result is true only when the file's
                    // code equals this one.
                    bool valid = IsValidPharmacyDataset(dlg.FileName, targetHFRCode);
                    if (valid){
                        string filename = dlg.FileName;
                        string connectionString = String.Format(linkingTELBEZO2DatasetsConfig.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE, filename);

                        dataset.PharmacyModuleFileLocation = filename;
                        dataset.PharmacyModuleConnectionString = connectionString;
                        dataset.PharmacyModuleConnectionStringTemplate = linkingTELBEZO2DatasetsConfig.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE;
                        dataset.PharmacyModuleConnectionType = typeof(OleDbConnection);

                        // Only datasets with a non-blank location are included; with three
                        // datasets of which two are linked, the block has six lines.
                        var connStrings = BuildConnectionStrings(linkingTELBEZO2DatasetsConfig, this.datasets
                            .Where(p => !string.IsNullOrWhiteSpace(p.PharmacyModuleFileLocation))
                            .Select(p => p.PharmacyModuleFileLocation).ToList());
                        this.LinkageSettings[PHARMACY_MODULE_CONNECTION_STRINGS] = connStrings;
                        // An empty folder setting marks per-file linking, which Window_Loaded uses
                        // to choose the radio button on the next open. Every dataset's linked file
                        // is written into the connection strings, replacing whatever was stored
                        // before.
                        this.LinkageSettings[PHARMACY_MODULE_LINKED_FOLDER_OF_FILE] = string.Empty;
                    }
                    else
                    {
                        string message = "Selected pharmacy dataset is not associated with linked TELBEZO2 dataset";
                        MessageBox.Show(this, message, "Datasets don't match", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the file with the configured template and reads its facility details from the
        /// config table. A duplicate facility is thrown to the caller; any other exception while
        /// opening or reading ends in false.
        /// </summary>
        private bool IsValidPharmacyDataset(string filename, string targetHFRCode)
        {
            // This is the same template BuildConnectionStrings fills, so the stored connection
            // string matches the one that was validated.
            var connectionString = String.Format(this.linkingTELBEZO2DatasetsConfig.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE, filename);
            using (var oleDbConnection = new DynamicSQlConnection(connectionString))
            {
                try
                {
                    oleDbConnection.Open();
                    bool isDatasetComplete = IsDatasetComplete(oleDbConnection);

                    if (isDatasetComplete) {
                        FacilityLocationInfo facilityInfo = FacilityLocationInfo.GetFacilityLocationDetails(oleDbConnection, PHARMACY_MODULE_CONFIG_TABLE);
                        if (facilityInfo == null){
                            string message = $"Dataset could not be identified. The underlying information could be invalid";
                            MessageBox.Show(this, message, "Failed to identify dataset", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }

                        // A null or empty target selects auto-match mode; any other value selects
                        // compare-only mode below.
                        if (string.IsNullOrEmpty(targetHFRCode)){
                            if (this.alreadyLinkedFiles.ContainsKey(facilityInfo.HFRCode)) {
                                string existingFilename = this.alreadyLinkedFiles[facilityInfo.HFRCode];
                                string message = filename + " and " + existingFilename + " contains datasets of the same facility." + 
                                                 Environment.NewLine + "Linking the same facility using multiple datasets is not allowed." +
                                                 Environment.NewLine + "Remove one from the search folder in order to continue.";
                                throw new DuplicateNameException(message);
                            }

                            // Only datasets without a linked file are candidates. SingleOrDefault
                            // gives null when none has the code and throws when two do, and that
                            // exception is caught below and turns into false.
                            var targetItem = this.datasets.Where(p =>
                                   string.IsNullOrWhiteSpace(p.PharmacyModuleFileLocation)
                                && p.FacilityLocationInfo.HFRCode == facilityInfo.HFRCode).SingleOrDefault();
                            if (targetItem == null) return false;
                            
                            // The file is recorded on the calling thread at once, so the next file
                            // in the same scan is caught as a duplicate before the queued dataset
                            // update has run.
                            this.alreadyLinkedFiles[facilityInfo.HFRCode] = filename;
                            // The dataset changes are queued to the UI thread because this method
                            // also runs on the worker thread and the datasets are the list's
                            // items.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                                targetItem.PharmacyModuleFileLocation = filename;
                                targetItem.PharmacyModuleConnectionString = connectionString;
                                targetItem.PharmacyModuleConnectionStringTemplate = this.linkingTELBEZO2DatasetsConfig.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE;
                                targetItem.PharmacyModuleConnectionType = oleDbConnection.GetType();
                            }));
                            return true;
                        }
                        else{
                            // Compare-only mode changes no state and just reports whether the
                            // codes are equal.
                            return facilityInfo.HFRCode == targetHFRCode ? true : false;
                        }
                    }
                    else{
                        string message = "Dataset is missing some of the necessary information. Verify your dataset contents";
                        MessageBox.Show(this, message, "Failed to identify dataset", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                catch(DuplicateNameException) {
                    // Rethrown so the duplicate message reaches the caller; this catch comes
                    // before the general one, which would otherwise absorb it.
                    throw;
                }
                catch(Exception) {
                    // Any other failure, such as a file that cannot be opened or read, counts as
                    // not matching.
                    return false;
                }
            }
        }

        private static readonly string[] TARGET_TABLES = new string[] {
              "tblConfig"
            , "tblRequests"
            , "tblBatches"
            , "tblDispense"
            , "tblDispenseRegimen"
            , "tblInventory"
            , "tblLedger"
            , "tblNOS"
            , "tblNOSRegimens"
            , "tblOtherSourcesOfMedication"
            , "tblRequestDates"
        };

        /// <summary>
        /// Reports every connection as complete, so both validators go straight on to reading
        /// facility details.
        /// </summary>
        private static bool IsDatasetComplete(IDbConnection oleDbConnection)
        {
            return true;
        }


        /// <summary>
        /// In per-file mode the links made by Button_Click are already in LinkageSettings, so the
        /// dialog closes at once. Folder mode locks the selection and OK, leaving Cancel enabled so
        /// a close can request cancellation, and starts the worker.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (this.rdoSpecificFile.IsChecked ?? false)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                gridSelection.IsEnabled = false;
                btnOk.IsEnabled = false;
                gridProgress.Visibility = Visibility.Visible;

                string searchDirectory = this.txtSearchDirectory.Text;
                // BackgroundWorker throws if started while busy; disabling OK above keeps a second
                // scan from starting.
                backgroundWorker.RunWorkerAsync(searchDirectory);
            }
        }

        /// <summary>
        /// Uses the WinForms folder browser, and the search box changes only when the user confirms
        /// with OK.
        /// </summary>
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select location which contains target pharmacy module datasets",
                ShowNewFolderButton = false
            };

            dlg.SelectedPath = DEBUGGING_FOLDER;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK){
                this.txtSearchDirectory.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// While a scan runs, the close is refused and cancellation is requested.
        /// RunWorkerCompleted then reports the cancellation and re-enables the controls, and the
        /// user closes again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (backgroundWorker.IsBusy)
            {
                backgroundWorker.CancelAsync();
                btnCancel.IsEnabled = false;
                Title = TITLE_OPERATION_PENDING;

                // Keeping the window open lets the worker stop before the window and its controls
                // go away.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each file adds three lines in order: the file name, the raw template, and the filled-in
        /// connection string. For two files that gives six lines. The end of the result is trimmed so there is
        /// no trailing newline, then encrypted, so the stored setting is never plain text.
        /// </summary>
        private static string BuildConnectionStrings(LinkingTELBEZO2DatasetsConfig config, List<string> filenames){
            StringBuilder textLines = new StringBuilder();
            foreach (string filename in filenames)
            {
                // Each file name is placed into the template through String.Format, so the
                // template's first placeholder receives the path.
                string conn = String.Format(config.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE, filename);
                textLines.AppendLine(filename);
                textLines.AppendLine(config.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE);
                textLines.AppendLine(conn);
            }

            string resultPlain = textLines.ToString().TrimEnd();
            string resultEncoded = DataTransformation.Encrypt(resultPlain);
            return resultEncoded;
        }

        /// <summary>
        /// Restores the mode from the stored folder, where empty means per-file linking, then
        /// re-runs auto-match for each stored file so that previously linked datasets show their
        /// files again.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string connectionStrings = LinkageSettings[PHARMACY_MODULE_CONNECTION_STRINGS] as string;
            string linkedFileOrFolder = LinkageSettings[PHARMACY_MODULE_LINKED_FOLDER_OF_FILE] as string;
            if (string.IsNullOrWhiteSpace(linkedFileOrFolder))
            {
                rdoSpecificFile.IsChecked = true;
            }
            else
            {
                rdoSingleFolderAutodetect.IsChecked = true;
                txtSearchDirectory.Text = linkedFileOrFolder;
            }

            // display already linked files
            var list = GenericTools.GetFileConnectionStrings(connectionStrings);
            // The entries come from parsing the stored block, and each one supplies a Filename.
            if(list != null && list.Count > 0)
            {
                foreach (var conn in list)
                {
                    // Files that no longer exist are skipped, and their datasets stay unlinked.
                    if (File.Exists(conn.Filename))
                    {
                        // This runs on the UI thread, so the queued dataset update runs after this
                        // handler. It also fills alreadyLinkedFiles, which the next folder scan
                        // clears.
                        IsValidPharmacyDataset(conn.Filename, null);
                    }
                }
            }
        }

        /// <summary>
        /// Static form used by CheckExistingLinkedPharmacyModuleDatasets. It has no window or
        /// dispatcher, so the matched dataset is updated directly on the calling thread. A duplicate
        /// facility is thrown to the caller; an incomplete dataset is reported by throwing, and the
        /// catch below turns that into false.
        /// </summary>
        private static bool IsValidPharmacyDataset(LinkingTELBEZO2DatasetsConfig config, string filename,
            string targetHFRCode, List<Dataset> datasets, Dictionary<string, string> alreadyLinkedFiles)
        {
            // The template is filled the same way as in the instance validator, so stored strings
            // agree across both paths.
            var connectionString = String.Format(config.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE, filename);
            using (var oleDbConnection = new DynamicSQlConnection(connectionString))
            {
                try
                {
                    oleDbConnection.Open();
                    bool isDatasetComplete = IsDatasetComplete(oleDbConnection);
                    if (isDatasetComplete) {
                        FacilityLocationInfo facilityInfo = FacilityLocationInfo.GetFacilityLocationDetails(oleDbConnection, PHARMACY_MODULE_CONFIG_TABLE);
                        if (facilityInfo == null){
                            return false;
                        }

                        if (string.IsNullOrEmpty(targetHFRCode)){
                            if (alreadyLinkedFiles.ContainsKey(facilityInfo.HFRCode)) {
                                string existingFilename = alreadyLinkedFiles[facilityInfo.HFRCode];
                                string message = filename + " and " + existingFilename + " contains datasets of the same facility." + 
                                                 Environment.NewLine + "Linking the same facility using multiple datasets is not allowed." +
                                                 Environment.NewLine + "Remove one from the search folder in order to continue.";
                                throw new DuplicateNameException(message);
                            }

                            var targetItem = datasets.Where(p =>
                                   string.IsNullOrWhiteSpace(p.PharmacyModuleFileLocation)
                                && p.FacilityLocationInfo.HFRCode == facilityInfo.HFRCode).SingleOrDefault();
                            if (targetItem == null) return false;
                            
                            alreadyLinkedFiles[facilityInfo.HFRCode] = filename;
                            // With no dispatcher here, the matched dataset is changed directly on
                            // the calling thread.
                            targetItem.PharmacyModuleFileLocation = filename;
                            targetItem.PharmacyModuleConnectionStringTemplate = config.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE;
                            targetItem.PharmacyModuleConnectionString = connectionString;
                            targetItem.PharmacyModuleConnectionType = oleDbConnection.GetType();
                            return true;
                        }
                        else{
                            return facilityInfo.HFRCode == targetHFRCode ? true : false;
                        }
                    }
                    else{
                        string message = "Dataset is missing some of the necessary information. Verify your dataset contents";
                        // This exception exists only to reach the general catch below, which turns
                        // it into false.
                        throw new Exception(message);
                    }
                }
                catch(DuplicateNameException) {
                    throw;
                }
                catch(Exception) {
                    return false;
                }
            }
        }

        /// <summary>
        /// Revalidates stored links against a dataset list outside this window. It does nothing
        /// when the settings lack the connection-strings key, and otherwise auto-matches each
        /// stored file that still exists.
        /// </summary>
        public static void CheckExistingLinkedPharmacyModuleDatasets(LinkingTELBEZO2DatasetsConfig config, List<Dataset> datasets,
            Dictionary<string, object> linkageSettings, Window window = null)
        {
            if (!linkageSettings.ContainsKey(PHARMACY_MODULE_CONNECTION_STRINGS)) return;

            string connectionStrings = linkageSettings[PHARMACY_MODULE_CONNECTION_STRINGS] as string;
            var list = GenericTools.GetFileConnectionStrings(connectionStrings);
            if (list != null && list.Count > 0)
            {
                // A new map per call means duplicates are only detected among the files in this
                // stored block.
                var alreadyLinkedFiles = new Dictionary<string, string>();

                foreach (var conn in list)
                {
                    if (File.Exists(conn.Filename))
                    {
                        try
                        {
                            // A failure for one file, duplicates included, is caught here so the
                            // loop carries on with the next file.
                            IsValidPharmacyDataset(config, conn.Filename, null, datasets, alreadyLinkedFiles);
                        }
                        catch (Exception ex)
                        {
                            // Without a window the error is dropped silently, and that file's
                            // dataset simply stays unlinked.
                            if (window != null)
                            {
                                string message = DataModels.UtilityMethods.ExceptionDetails(ex, false);
                                MessageBox.Show(window, message, "Linkage Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
}
