/*
 * Lets the user pick a folder or a single .mdb file and, on a BackgroundWorker, tries to open
 * every matching file so it can build a list of Dataset objects for later analysis. The Link
 * button checks the path, locks the browse and link controls, shows the progress bars and starts
 * the worker. DoWork calls GetLinkedDatasets, which tries stored connection strings first and then
 * a fixed list of config templates, checking each connection through ValidateConnectionString. It
 * also writes the outcome into the LinkageSettings dictionary in place. RunWorkerCompleted either
 * closes the window with DialogResult true and Datasets set, or shows the error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using CoreComponents;
using CoreComponents.Support;
using DataModels;
using UIComponents.HelperClasses;
using UIComponents.Models;
using UIComponents.Models.Configurations;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for ExportForAnalysisDataSourceEditor.xaml
    /// </summary>
    public partial class ExportForAnalysisDataSourceEditor : Window
    {
        /// <summary>
        /// Message of the exception thrown when a directory search finds no .mdb files, or when the
        /// path is neither a directory nor a file.
        /// </summary>
        private const string SEARCH_DIRECTORY_CONTAINS_NO_DATASETS = "Search directory or file contains no datasets";

        /// <summary>
        /// Single worker reused for every link attempt, and shared with statusProgressBars so that
        /// ReportProgress calls drive the bars.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker;
        /// <summary>
        /// Supplies the connection-string templates and is passed on to the save and pharmacy-check
        /// helpers; it is only set by the two-argument constructor.
        /// </summary>
        private LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig;

        /// <summary>
        /// Dictionary owned by the caller; a successful linkage overwrites its remote, SQL Server,
        /// folder and connection-string keys.
        /// </summary>
        public Dictionary<string, object> LinkageSettings { get; private set; }
        /// <summary>
        /// Stays null until a run succeeds; it is then set to the facility-sorted result just
        /// before the dialog closes.
        /// </summary>
        public List<Dataset> Datasets { get; private set; }

        public ExportForAnalysisDataSourceEditor()
        {
            this.InitializeComponent();

            // Progress reporting must be enabled, or the ReportProgress calls made inside
            // GetLinkedDatasets would throw.
            this.backgroundWorker = new BackgroundWorker() { WorkerReportsProgress = true };
            this.backgroundWorker.DoWork += this.BackgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;

            this.statusProgressBars.BackgroundWorker = this.backgroundWorker;
            // The bars stay hidden and the Link button disabled until the user has chosen a path.
            this.statusProgressBars.Visibility = Visibility.Collapsed;
            this.btnLinkDatasource.IsEnabled = false;
        }

        /// <summary>
        /// Both arguments should be non-null before Link is pressed, because the linking code reads
        /// template properties from the config and assigns keys on the settings dictionary.
        /// </summary>
        public ExportForAnalysisDataSourceEditor(LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig, Dictionary<string, object> linkageSettings)
            : this()
        {
            this.linkingTELBEZO2DatasetsConfig = linkingTELBEZO2DatasetsConfig;
            this.LinkageSettings = linkageSettings;
        }

        /// <summary>
        /// Runs after DoWork finishes; any exception thrown during linking, including
        /// duplicate-site and no-file errors, reaches this handler as e.Error rather than crashing.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                List<Dataset> datasets = e.Result as List<Dataset>;
                // Result is null only when DoWork got an argument that was not a Tuple of two
                // strings, so no list was produced.
                if (datasets != null)
                {
                    this.Datasets = datasets;
                    // Setting DialogResult to true lets a ShowDialog caller tell success apart
                    // from a user cancel before it reads Datasets.
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    string msg = "No dataset could be identified";
                    MessageBox.Show(this, msg, "Dataset Linkage Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                string errMsg = GenericTools.ExceptionDetails(e.Error, false);
                // The stack trace is appended after the detail text so the error box holds enough
                // to diagnose linkage failures.
                errMsg = string.Format("{0}\nStack Trace\n{1}", errMsg, e.Error.StackTrace);
                MessageBox.Show(this, errMsg, "Dataset Linkage Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The tuple comes from btnLinkDatasource_Click; Item2 is passed as the XML file for
            // GetFileConnectionStrings.
            var arg = e.Argument as Tuple<string, string>; //search directory/file, serverConnections
            if (arg != null)
            {
                string searchDirectoryOrFile = arg.Item1;
                string xmlFile = arg.Item2;

                // Connection strings found here are tried before the templates, and
                // GetLinkedDatasets removes each one from this list once it is used.
                List<ConnectionString> knownConnectionStrings = GenericTools.GetFileConnectionStrings(xmlFile);
                List<Dataset> result = GetLinkedDatasets(this.linkingTELBEZO2DatasetsConfig, searchDirectoryOrFile, knownConnectionStrings, this.LinkageSettings, null, backgroundWorker: this.backgroundWorker);

                // Sorting by FacilityName means Datasets comes back in facility order and not in
                // file-discovery order.
                result = result.OrderBy(d => d.FacilityName).ToList();

                e.Result = result;
            }
        }

        private void btnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            // The chosen folder is searched recursively later on, so picking a high-level folder
            // can take in many .mdb files.
            var fbd = new FolderBrowserDialog() { ShowNewFolderButton = true };
            DialogResult result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.txtSearchFolder.Text = fbd.SelectedPath;

                // Enables Link only for a non-blank path; cancelling the dialog leaves both the
                // text and the button state as they were.
                if (!string.IsNullOrWhiteSpace(this.txtSearchFolder.Text)) this.btnLinkDatasource.IsEnabled = true;
            }
        }

        private void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            // Multiselect is off, so one .mdb path goes into the same text box the folder browser
            // uses.
            var dialog = new System.Windows.Forms.OpenFileDialog() { Title = "Select TELBEZO2 Export For Analysis Data Files", Filter = "TELBEZO2 Dataset files (*.mdb)|*.mdb", Multiselect = false, CheckFileExists = true, AutoUpgradeEnabled = true };
            DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.txtSearchFolder.Text = dialog.FileName;

                if (!string.IsNullOrWhiteSpace(this.txtSearchFolder.Text)) this.btnLinkDatasource.IsEnabled = true;
            }
        }

        private void btnLinkDatasource_Click(object sender, RoutedEventArgs e)
        {
            // Checking on the UI thread first means an empty or missing path gets a message box
            // and never starts the worker.
            bool isValid = this.PreliminaryChecks();
            if (!isValid) return;

            // Locking the browse and link buttons stops a second RunWorkerAsync call while the
            // worker is busy, which would throw.
            this.btnBrowseFolder.IsEnabled = false;
            this.btnBrowseFile.IsEnabled = false;
            this.btnLinkDatasource.IsEnabled = false;
            this.statusProgressBars.Visibility = Visibility.Visible;

            // Item2 is null here, so the XML file given to GetFileConnectionStrings is null on
            // this path.
            var args = new Tuple<string, string>(this.txtSearchFolder.Text, null);
            this.backgroundWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Returns true only when the text is non-blank and names an existing file or directory;
        /// each failure shows its own message.
        /// </summary>
        private bool PreliminaryChecks()
        {
            if (string.IsNullOrWhiteSpace(this.txtSearchFolder.Text))
            {
                string msg = "Search folder or file is required";
                MessageBox.Show(this, msg, "Invalid Argument", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            bool is_file = File.Exists(this.txtSearchFolder.Text);
            bool is_directory = Directory.Exists(this.txtSearchFolder.Text);
            if (is_file == false && is_directory == false)
            {
                string msg = "Search folder or file does not exist";
                MessageBox.Show(this, msg, "Invalid Argument", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one Dataset per file that opened and had facility location info, or throws when
        /// none could be linked or when two files resolve to the same qualified facility name.
        /// </summary>
        private static List<Dataset> GetLinkedDatasets(LinkingTELBEZO2DatasetsConfig config, string searchDirectoryOrFile, List<ConnectionString> knownConnectionStrings, Dictionary<string, object> linkageSettings, Type mainWindowType, BackgroundWorker backgroundWorker = null)
        {
            string[] filenames = null;
            if (Directory.Exists(searchDirectoryOrFile))
            {
                // Example: a folder with three .mdb files in nested subfolders gives
                // filenames.Length 3, so PrimaryTotalWork is 3 and PrimaryProgress climbs 1, 2, 3.
                filenames = Directory.GetFiles(searchDirectoryOrFile, "*.mdb", SearchOption.AllDirectories);
            }
            else if (File.Exists(searchDirectoryOrFile))
            {
                filenames = new string[] { searchDirectoryOrFile };
            }

            // Covers an empty folder, and also a path deleted after PreliminaryChecks passed.
            if (filenames == null || filenames.Length == 0)
            {
                string msg = SEARCH_DIRECTORY_CONTAINS_NO_DATASETS;
                throw new Exception(msg);
            }

            var result = new List<Dataset>();
            var qualified_facility_names = new List<string>();
            var progressInfo = new ProgressInfo { PrimaryTotalWork = filenames.Length, HasPrimaryStatusCount = true };
            // Holds files whose OleDb errors carry the specific native error and SQL state checked
            // below; a file is dropped from it as soon as any later attempt opens it.
            var corruptedFiles = new List<string>();

            //Files already linked
            foreach (var filename in filenames)
            {
                if (backgroundWorker != null)
                {
                    progressInfo.PrimaryProgress++;
                    progressInfo.PrimaryLabel = string.Format("Processing {0}. Please wait...", filename);
                    // A progress percentage of -1 is passed; the count and label go through the
                    // ProgressInfo object.
                    backgroundWorker.ReportProgress(-1, progressInfo);
                }

                if (knownConnectionStrings != null && knownConnectionStrings.Count > 0)
                {
                    // Two stored entries with the same Filename would make SingleOrDefault throw
                    // outside the try block, which ends the whole run.
                    ConnectionString connectionString = knownConnectionStrings.Where(c => c.Filename == filename).SingleOrDefault();
                    if (connectionString != null)
                    {
                        try
                        {
                            ValidateConnectionString(connectionString, filename, result, qualified_facility_names);
                            // Once a stored entry has been used it is removed, so the remaining
                            // list holds only entries with no matching file.
                            knownConnectionStrings.Remove(connectionString);
                            if (corruptedFiles.Contains(filename))
                                corruptedFiles.Remove(filename);
                            // Skips the template loop, since this file is already linked through
                            // its stored connection string.
                            continue;
                        }
                        catch (DuplicateNameException)
                        {
                            // Duplicate sites must stop the whole linkage, so this exception alone
                            // escapes the catch-all handlers below.
                            throw;
                        }
                        catch (OleDbException ex)
                        {
                            foreach (OleDbError error in ex.Errors)
                            {
                                if (error.NativeError == -536544260 && error.SQLState == "3343")
                                {
                                    if (!corruptedFiles.Contains(filename))
                                    {
                                        corruptedFiles.Add(filename);
                                    }
                                }
                            }

                            //Ignore and continue processing as if the file was not connected
                        }
                        catch (Exception)
                        {
                            //Ignore and continue processing as if the file was not connected
                        }
                    }
                }

                //Check whether the file is one of the corrupted ones. In such a case, some files are sometimes flagged corrupted but actually accessible
                string[] connectionStringTemplates = new string[]
                {
                    config.DATASET_CONNECTION_STRING_TEMPLATE_AFTER_v9,
                    config.EXPORT_FOR_ANALYSIS_SECURED_CONNECTION_STRING_TEMPLATE,
                    config.DATASET_CONNECTION_STRING_TEMPLATE_BEFORE_v9,
                    config.EXPORT_FOR_ANALYSIS_CONNECTION_STRING_TEMPLATE,
					config.PHARMACY_DATASET_CONNECTION_STRING_TEMPLATE,
					config.PHARMACY_DATASET_SECURED_CONNECTION_STRING_TEMPLATE
				};

				// Templates are tried in the array's order, and the first one that opens the file
				// wins; if every one fails, the file is skipped without a message unless it was
				// flagged as corrupted.
				foreach (string connectionTemplate in connectionStringTemplates)
				{
                    try
                    {
                        // Placeholder {0} takes the .mdb path and {1} the secured workgroup file
                        // name; templates that lack {1} simply ignore it.
                        string connection = string.Format(connectionTemplate, filename, LinkingTELBEZO2Datasets.SECURED_MDW_FILENAME);

                        //Test the connection
                        var connection_string = new ConnectionString { Filename = filename, Template = connectionTemplate, Connection = connection };
                        ValidateConnectionString(connection_string, filename, result, qualified_facility_names);
                        // A template that works clears a corrupted flag set by an earlier template
                        // for the same file.
                        if (corruptedFiles.Contains(filename))
                            corruptedFiles.Remove(filename);

                        break;
                    }
                    catch (DuplicateNameException)
                    {
                        throw;
                    }
                    catch (OleDbException ex)
                    {
                        foreach (OleDbError error in ex.Errors)
                        {
                            if (error.NativeError == -536544260 && error.SQLState == "3343")
                            {
                                if (!corruptedFiles.Contains(filename))
                                {
                                    corruptedFiles.Add(filename);
                                }
                            }
                        }

                        // Moves on to the next template; only the error codes decide whether the
                        // file counts as corrupted.
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }

            if (corruptedFiles.Count > 0)
            {
                var builder = new StringBuilder();
                // Example: two flagged files give a header of "[2 data files are corrupted]"
                // followed by one "Unrecognized database format" line per file.
                builder.AppendLine(string.Format("[{0} data files are corrupted]", corruptedFiles.Count));
                builder.AppendLine("Please verify this information by trying to link those files in the TELBEZO2 Database");
                foreach (var corruptedFile in corruptedFiles)
                {
                    string msg = "Unrecognized database format '" + corruptedFile;
                    builder.AppendLine(msg);
                }
                string combinedMsg = builder.ToString();
                NotepadHelper.ShowMessage(combinedMsg, "Corrupted data files");
            }

            // Corrupted files are reported first, so the user still sees them even when this
            // exception then aborts the run.
            if (result.Count == 0)
            {
                string msg = "Could not link any data files. Target files could be missing, corrupt or invalid credentials";
                throw new Exception(msg);
            }

            // The combined connection string is built only from the datasets that were linked, not
            // from every file scanned.
            string DATASET_CONNECTION_STRINGS = GenericTools.BuildConnectionStrings(result);

            // Marks the linkage as a local file-based one, clearing the remote and SQL Server
            // entries so they cannot mix with the new file list.
            linkageSettings["USING_REMOTE_DATASETS"] = false;
            linkageSettings["LINKED_REMOTE_DATASETS"] = null;
            linkageSettings["USING_SQL_SERVER_DATASETS"] = false;
            linkageSettings["LINKED_FOLDER_OR_FILE"] = searchDirectoryOrFile;
            linkageSettings["CONNECTION_STRINGS"] = DATASET_CONNECTION_STRINGS;
            linkageSettings["SQL_SERVER_CONNECTION_STRINGS"] = null;
            linkageSettings["LINKED_REMOTE_DATASETS"] = null;

            // Settings are saved through the given window type only when one is passed; otherwise
            // the dictionary is just updated in memory.
            if (mainWindowType != null)
            {
                GenericTools.SaveLinkageSettings(linkageSettings, mainWindowType, "SaveSettings");
            }

            // A separate single-dataset configuration is saved only when exactly one file was
            // linked.
            if (result.Count == 1) LinkingTELBEZO2Datasets.SaveSingleDatasetLinkageConfigurations(searchDirectoryOrFile, config);

            LinkingPharmacyDataset.CheckExistingLinkedPharmacyModuleDatasets(config, result, linkageSettings, null);

            return result;
        }

        /// <summary>
        /// Opens the connection, which throws on failure, then adds a Dataset only when
        /// FacilityLocationInfo is non-null; a file can therefore open yet add nothing.
        /// </summary>
        private static void ValidateConnectionString(ConnectionString connectionString, string filename, List<Dataset> datasets, List<string> qualifiedFacilityNames)
        {
            using (var sqlConnection = new DynamicSQlConnection(connectionString.Connection))
            {
                sqlConnection.Open();

                var dataset = new Dataset { ConnectionStringTemplate = connectionString.Template, SQL_Server_ConnectionString = connectionString.Connection, Name = filename, LinkageType = LinkageType.QUICK_LINKAGE };
                if (dataset.FacilityLocationInfo != null)
                {
                    if (qualifiedFacilityNames.Contains(dataset.QualifiedName))
                    {
                        // Single relies on datasets and qualifiedFacilityNames always being added
                        // to together below, so exactly one earlier dataset matches.
                        Dataset existingDataset = datasets.Where(d => d.QualifiedName == dataset.QualifiedName).Single();
                        string msg = "Data File:\n'" + filename + "'\n\nidentified as '" + dataset.QualifiedName
                            + "'\n\ncontains the same site as the data file:\n'" + existingDataset.Name
                            + "'\n\nwhich is also identified as '" + existingDataset.QualifiedName
                            + ".\n\nDuplicate data files are not allowed, so one must be removed in the search directory before continuing";
                        throw new DuplicateNameException(msg);
                    }

                    // The list and the name set are updated one after the other so they stay in
                    // step for the duplicate check above.
                    datasets.Add(dataset);
                    qualifiedFacilityNames.Add(dataset.QualifiedName);
                }

                sqlConnection.Close();
            }
        }
    }
}
