/*
 * A WPF dialog that works in one of two modes, chosen through LinkingRemoteDatasets: picking
 * datasets held on a remote server to link or download, or selecting local datasets in an upload
 * view. A single BackgroundWorker runs every long job. The flags loadingAvailableRemoteDatasets
 * and downloadingDatasets are set before the worker starts, and DoWork and RunWorkerCompleted read
 * them to decide which job is running. Remote datasets are fetched when the window is activated
 * and are shown as a region, council and site tree of checkboxes. Linking stores an encrypted JSON
 * list in LinkageSettings and closes with an ActionCode. Downloading writes each dataset as an
 * .mdb file and can then open a linking window and pass its results to the owner window through
 * reflection.
 */
using CoreComponents.Models;
using DataModels.Models.Reporting;
using DataModels.Models.Users.AspNetMembership;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UIComponents.HelperClasses;
using UIComponents.Models;
using UIComponents.Models.Configurations;
using UIComponents.ViewModels;

namespace UIComponents.Components
{
    [Obsolete("This method will be completely removed in the future versions", true)]
    public partial class LinkingRemoteTELBEZO2Datasets : Window
    {
        #region Constants
        private const string DEMO_USER_ID = "230e7f61-813f-49b6-bcd6-84d55f1d78e3";
        /// <summary>
        /// The {0} placeholder is filled with the user name by the User setter, and only while in
        /// linking mode.
        /// </summary>
        private const string LINKING_REMOTE_DATASET_TITLE_TEMPLATE = "Linking Remote Datasets [{0}]";
        private const string UPLOADING_DATASETS_TITLE = "Uploading Linked datasets to remote server";
        /// <summary>
        /// The constructor shows the download button for any role whose name contains this
        /// substring, or for a role named exactly ADMINISTRATOR.
        /// </summary>
        private const string DOWNLOADING_ROLE_KEYWORD = "DOWNLOAD";
        /// <summary>
        /// Name of the public instance method, taking (List&lt;Dataset&gt;, bool), that is looked
        /// up by reflection on the owner window after automatic linking.
        /// </summary>
        private const string TARGET_MAIN_WINDOW_UPDATE_DATASETS_METHODS = "UpdateDatasets";

        /// <summary>
        /// Keys written into LinkageSettings by BtnLinkRemoteDatasets_Click; they are public so
        /// callers can read the entries back after the dialog closes.
        /// </summary>
        public const string LINKED_REMOTE_DATASETS = "LINKED_REMOTE_DATASETS";
        public const string USING_REMOTE_DATASETS = "USING_REMOTE_DATASETS";
        public const string LINKED_FOLDER_OR_FILE = "LINKED_FOLDER_OR_FILE";
        public const string CONNECTION_STRINGS = "CONNECTION_STRINGS";
        #endregion

        #region ActionCodes
        /// <summary>
        /// One of these is stored in ActionCode when the dialog closes with DialogResult true.
        /// LINKED_REMOTE_DATASET is also compared with the ActionCode of the linking window opened
        /// after a download.
        /// </summary>
        public const int DATASET_UPLOADED = 19870319;
        public const int DATASET_DOWNLOADED = 20190516;
        public const int LINKED_REMOTE_DATASET = 20190317;
        #endregion

        #region Properties
        /// <summary>
        /// Set from the folder browser in BtnDownloadDatasets_Click. Downloaded .mdb files end up
        /// here, and a scratch "tmp" subfolder is created under it for each dataset.
        /// </summary>
        public string DownloadedDatasetFolder { get; private set; }
        /// <summary>
        /// Holds the Yes/No answer given before a download starts; RunWorkerCompleted reads it to
        /// decide whether to show the summary and open the linking window.
        /// </summary>
        public bool LinkDownloadedDatasetsAutomatically { get; private set; }
        /// <summary>
        /// Rebuilt from scratch on each link click, so it holds only the sites checked at the last
        /// click.
        /// </summary>
        public IList<UploadedDataset> RemoteDatasets { get; private set; }
        /// <summary>
        /// Setting true enables the link and download buttons, shows the remote tree and flags that
        /// the remote list must be fetched, which happens on the next Window_Activated. Setting
        /// false shows the upload grid instead.
        /// </summary>
        public bool LinkingRemoteDatasets
        {
            get => _LinkingRemoteDatasets;
            set
            {
                _LinkingRemoteDatasets = value;
                btnLinkRemoteDatasets.IsEnabled = value;
                btnDownloadDatasets.IsEnabled = _LinkingRemoteDatasets;

                if (value)
                {
                    availableRemoteDatasetRequired = true;
                    gridRemoteDatasets.Visibility = Visibility.Visible;
                    gridUploadDatasets.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gridRemoteDatasets.Visibility = Visibility.Collapsed;
                    gridUploadDatasets.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// The title depends on LinkingRemoteDatasets at the moment of assignment, so the mode must
        /// be set before User for the linking title to appear. The constructor writes _User
        /// directly, so no title is set there.
        /// </summary>
        public User User
        {
            get => _User;
            set
            {
                _User = value;

                if (LinkingRemoteDatasets)
                    Title = string.Format(LINKING_REMOTE_DATASET_TITLE_TEMPLATE, User?.UserName);
                else
                    Title = UPLOADING_DATASETS_TITLE;
            }
        }
        /// <summary>
        /// Assigning also binds the list as ItemsSource of lstActiveDatasets, which the upload view
        /// selects from.
        /// </summary>
        public IList<Dataset> Datasets
        {
            get => _Datasets;
            set
            {
                _Datasets = value;
                lstActiveDatasets.ItemsSource = _Datasets;
            }
        }
        /// <summary>
        /// Stays zero unless linking or a fully successful download closes the dialog.
        /// </summary>
        public int ActionCode { get; private set; }
        public bool StartUpWindow { get; set; }
        public IList<Dataset> LinkedRemoteDatasets { get; private set; }
        /// <summary>
        /// Created empty in the constructor, so it is never null; only a link click fills it.
        /// </summary>
        public Dictionary<string, object> LinkageSettings { get; private set; }
        #endregion

        private User _User;
        private Window mainWindow;
        private IList<Dataset> _Datasets;
        /// <summary>
        /// Receives the list's live SelectedItems collection when upload is clicked.
        /// </summary>
        private IList activeDatasets;
        private BackgroundWorker backgroundWorker;
        private RemoteDatasetSelections remoteDatasetSelections;
        /// <summary>
        /// Gate for LoadAvailableRemoteDatasets. The LinkingRemoteDatasets setter turns it on, and
        /// it is cleared once a load completes, successfully or not. This keeps every Activated
        /// event from refetching.
        /// </summary>
        private bool availableRemoteDatasetRequired = false;
        /// <summary>
        /// Job selectors for the shared worker; each is set before RunWorkerAsync and read on both
        /// the worker thread and the UI thread.
        /// </summary>
        private bool loadingAvailableRemoteDatasets;
        private bool downloadingDatasets;
        private bool _LinkingRemoteDatasets;
        private string remoteServer;
        private LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig;

        /// <summary>
        /// Stores the arguments, wires the worker's three events and decides whether the download
        /// button is visible. The user must not be null, because its Roles are read here. For
        /// example, roles {"VIEWER", "DATA_DOWNLOADER"} show the button, while null or empty roles
        /// hide it.
        /// </summary>
        public LinkingRemoteTELBEZO2Datasets(LinkingTELBEZO2DatasetsConfig linkingTELBEZO2DatasetsConfig, User user, string remoteServer, Window mainWindow)
        {
            InitializeComponent();

            LinkageSettings = new Dictionary<string, object>();

            _User = user;
            this.remoteServer = remoteServer;
            this.linkingTELBEZO2DatasetsConfig = linkingTELBEZO2DatasetsConfig;
            this.mainWindow = mainWindow;

            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, and DoWork relies on it for status text.
            backgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            if (Owner == null)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else
                WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The progress panel stays hidden until UpdateGridLayouts(false) starts a job.
            gridProgress.Visibility = Visibility.Collapsed;

            if (_User.Roles == null || _User.Roles.Count == 0)
                btnDownloadDatasets.Visibility = Visibility.Collapsed;
            else
            {
                // The match is case-sensitive: "ADMINISTRATOR" must match exactly, and DOWNLOAD
                // may appear anywhere in the role name.
                var canDownload = _User.Roles.Where(r => r.Name == "ADMINISTRATOR" || r.Name.Contains(DOWNLOADING_ROLE_KEYWORD)).Count() > 0;
                if (canDownload)
                    btnDownloadDatasets.Visibility = Visibility.Visible;
                else
                    btnDownloadDatasets.Visibility = Visibility.Collapsed;
            }
        }
        #region Methods
        /// <summary>
        /// Only runs when flagged, and the IsBusy check avoids calling RunWorkerAsync on a running
        /// worker, which throws InvalidOperationException.
        /// </summary>
        private void LoadAvailableRemoteDatasets()
        {
            if (availableRemoteDatasetRequired)
            {
                loadingAvailableRemoteDatasets = true;
                UpdateGridLayouts(false);
                if (!backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Passing false hides the dataset and button grids behind the progress panel; passing true
        /// does the reverse. The initial Hidden value is always overwritten.
        /// </summary>
        private void UpdateGridLayouts(bool isEnabled)
        {
            Visibility visibility = Visibility.Hidden;
            if (isEnabled)
            {
                gridProgress.Visibility = Visibility.Collapsed;
                visibility = Visibility.Visible;
            }
            else
            {
                gridProgress.Visibility = Visibility.Visible;
                visibility = Visibility.Collapsed;
            }

            gridDatasets.Visibility = visibility;
            gridButtons.Visibility = visibility;
        }
        /// <summary>
        /// Runs on the UI thread after DoWork and branches on the same flags. On an error it shows
        /// the exception details instead. In every case it then clears the load flags and restores
        /// the layout.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (loadingAvailableRemoteDatasets)
                {
                    // If DoWork produced no RemoteDatasetSelections, the tree keeps whatever
                    // DataContext it had.
                    if (e.Result is RemoteDatasetSelections results)
                    {
                        remoteDatasetSelections = results;
                        gridRemoteDatasets.DataContext = remoteDatasetSelections;
                    }
                }
                else if (downloadingDatasets)
                {
                    // Item1 holds the datasets written to disk and Item2 those whose download
                    // returned no content.
                    if (e.Result is Tuple<List<RemoteDataset>, List<RemoteDataset>> results)
                    {
                        var downloadedDatasets = results.Item1;
                        var failedDatasets = results.Item2;

                        // Lists the facility name of each failed dataset in one error box.
                        if (failedDatasets != null && failedDatasets.Count > 0)
                        {
                            StringBuilder msg = new StringBuilder();
                            msg.AppendLine($"Failed Dataset count: {failedDatasets.Count}");
                            foreach (var ds in failedDatasets)
                            {
                                msg.AppendLine(ds.FacilityName);
                            }
                            var message = msg.ToString();
                            _ = MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        if (downloadedDatasets != null && downloadedDatasets.Count > 0)
                        {
                            // The success summary is skipped only when automatic linking will
                            // follow and nothing failed. For example, auto-link with 3 downloaded
                            // and 0 failed goes straight to the linking window, while 2 downloaded
                            // and 1 failed shows both boxes.
                            if (!LinkDownloadedDatasetsAutomatically || failedDatasets.Count > 0)
                            {
                                StringBuilder msg = new StringBuilder();
                                msg.AppendLine($"Downloaded Dataset count: {downloadedDatasets.Count}");
                                foreach (var ds in downloadedDatasets)
                                {
                                    msg.AppendLine(ds.FacilityName);
                                }
                                var message = msg.ToString();
                                _ = MessageBox.Show(this, message, "Operation Completed", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }

                        // The dialog closes only when every dataset downloaded. If some failed,
                        // the messages above are shown and the window stays open for another try.
                        if (failedDatasets.Count == 0 && downloadedDatasets.Count > 0)
                        {
                            DialogResult = true;
                            ActionCode = DATASET_DOWNLOADED;
                            // Execution continues after Close; the follow-up linking window takes
                            // this window's Owner as its own.
                            Close();

                            if (LinkDownloadedDatasetsAutomatically)
                            {
                                var linkingDb = new LinkingTELBEZO2Datasets(linkingTELBEZO2DatasetsConfig, null, null, remoteServer)
                                {
                                    Owner = Owner,
                                    ShowRemoteIdentifiersButton = false,
                                };
                                // Points the linking window at the folder that now holds the
                                // downloaded .mdb files.
                                linkingDb.PrepareForDirectLinking(DownloadedDatasetFolder);
                                if (linkingDb.ShowDialog() == true)
                                {
                                    // Only LINKED_REMOTE_DATASET is acted on; any other action
                                    // code from the linking window is ignored.
                                    switch (linkingDb.ActionCode)
                                    {
                                        case LINKED_REMOTE_DATASET:
                                            {
                                                var linkedDatasets = linkingDb.Datasets;

                                                bool callMainWindow = false;
                                                if (Owner is Window ownerWindow)
                                                {
                                                    var mainWindowType = ownerWindow.GetType();
                                                    // Looks for a public static SaveSettings on the
                                                    // owner's runtime type and passes it the linking
                                                    // window's LinkageSettings. If the method is absent,
                                                    // the settings are simply not saved and the flow
                                                    // goes on.
                                                    var saveSettingsMethod = mainWindowType.GetMethod("SaveSettings", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                                                    if (saveSettingsMethod != null)
                                                    {
                                                        var parameters = new object[] { linkingDb.LinkageSettings, };
                                                        _ = saveSettingsMethod.Invoke(null, parameters);
                                                    }

                                                    var types = new Type[]
                                                    {
                                                        typeof(List<Dataset>),
                                                        typeof(bool),
                                                    };
                                                    // GetMethod with a type array finds only a public
                                                    // method whose parameters are exactly
                                                    // (List<Dataset>, bool). It is invoked on the owner
                                                    // with the linked datasets and true, and only this
                                                    // call marks the owner as updated.
                                                    var updateDatasetsMethod = mainWindowType.GetMethod(TARGET_MAIN_WINDOW_UPDATE_DATASETS_METHODS, types);
                                                    if (updateDatasetsMethod != null)
                                                    {
                                                        var methodParameters = new object[]
                                                        {
                                                            linkedDatasets,
                                                            true,
                                                        };
                                                        _ = updateDatasetsMethod.Invoke(ownerWindow, methodParameters);
                                                        callMainWindow = true;
                                                    }
                                                }

                                                // Reached when the owner is not a Window or has no
                                                // matching UpdateDatasets.
                                                if (!callMainWindow)
                                                {
                                                    var message = "Main application window is not set properly and method 'UpdateDatasets' could not called";
                                                    _ = MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                var message = GenericTools.ExceptionDetails(e.Error, false);
                _ = MessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Clearing both flags, even after a failed load, means the list is not fetched again
            // until the mode is switched back to linking.
            if (loadingAvailableRemoteDatasets)
            {
                loadingAvailableRemoteDatasets = false;
                availableRemoteDatasetRequired = false;
            }
            UpdateGridLayouts(true);
        }
        /// <summary>
        /// Runs on the UI thread for each ReportProgress call. It handles three payload types:
        /// general ProgressInfo, upload byte progress, and a WebException, which is turned into an
        /// error box.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is ProgressInfo progress)
            {
                GenericTools.UpdateWorkProgress(
                    progress,
                    lblPrimaryStatus, lblPrimaryCount, primaryProgressBar,
                    lblSecondaryStatus, lblSecondaryCount, secondaryProgressBar,
                    taskbarItemInfo);
            }
            else if (e.UserState is UploadProgressInfo uploadProgress)
            {
                // Shows "progress of total" text and fills the secondary bar from the 0–100
                // percentage.
                lblSecondaryCount.Visibility = Visibility.Visible;
                lblSecondaryCount.Text = $"{uploadProgress.Progress} of {uploadProgress.TotalWork}";
                secondaryProgressBar.Maximum = 100;
                secondaryProgressBar.Value = uploadProgress.ProgressPercentage;
                secondaryProgressBar.IsIndeterminate = false;
            }
            else if (e.UserState is WebException web)
            {
                // Only WebExceptions that carry an HTTP response are reported; others are ignored
                // here.
                if (web.Response is HttpWebResponse response)
                {
                    var requestResponse = new RequestResponse
                    {
                        Status = web.Status,
                        StatusMessage = web.Message,
                        Error = web,
                        StatusCode = response.StatusCode,
                        StatusCodeDescription = response.StatusDescription,
                    };
                    // A 204 response has no body to read, so Contents stays unset in that case.
                    if (response.StatusCode != HttpStatusCode.NoContent)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            using (var responseMemoryStream = new MemoryStream())
                            {
                                responseStream.CopyTo(responseMemoryStream);
                                requestResponse.Contents = responseMemoryStream.ToArray();
                                requestResponse.ContentType = response.ContentType;
                            }
                        }
                    }

                    // The body has already been copied into memory, so the response can be
                    // released before the message is built.
                    response.Close();
                    response.Dispose();

                    StringBuilder msg = new StringBuilder();
                    msg.AppendLine($"Status: {requestResponse.Status}");
                    msg.AppendLine($"Status Code: {requestResponse.StatusCode}");
                    msg.AppendLine($"Status Message: {requestResponse.StatusMessage}");
                    msg.AppendLine($"Status Description: {requestResponse.StatusCodeDescription}");
                    msg.AppendLine();
                    msg.AppendLine("More Information:");

                    // Declared dynamic so Message, ExceptionMessage and ExceptionType can be read
                    // by name from the parsed JSON. A body that is not valid JSON falls back to
                    // raw text.
                    dynamic result = null;
                    try
                    {
                        result = JsonConvert.DeserializeObject(requestResponse.Body);
                    }
                    catch (JsonException)
                    {
                        result = null;
                    }
                    if (result == null)
                        msg.AppendLine(requestResponse.Body);
                    else
                    {
                        string message = result.Message;
                        string exceptionMessage = result.ExceptionMessage;
                        string exceptionType = result.ExceptionType;

                        // If the parsed body has none of the three fields filled, the raw body is
                        // shown instead of three empty lines.
                        if (string.IsNullOrWhiteSpace(message) && string.IsNullOrWhiteSpace(exceptionMessage) && string.IsNullOrWhiteSpace(exceptionType))
                        {
                            msg.AppendLine(requestResponse.Body);
                        }
                        else
                        {
                            msg.AppendLine($"Message: {message}");
                            msg.AppendLine($"Exception Message: {exceptionMessage}");
                            msg.AppendLine($"Exception Type: {exceptionType}");
                        }
                    }

                    var messageText = msg.ToString();
                    _ = MessageBox.Show(this, messageText, "Error during uploading dataset", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Runs on a worker thread, so it touches no controls. It talks to the UI only through
        /// ReportProgress and returns its output through e.Result, which RunWorkerCompleted
        /// type-checks.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (loadingAvailableRemoteDatasets)
            {
                var progressInfo = new ProgressInfo
                {
                    PrimaryLabel = "Loading available remote datasets. Please wait...",
                    HasPrimaryStatusCount = false
                };
                // A percentage of -1 is passed because ProgressInfo carries the label and no count
                // is shown while loading.
                backgroundWorker.ReportProgress(-1, progressInfo);

                var remoteDatasets = ServerRequest.GetRemoteDatasets(remoteServer, _User.Identifier);

                // Builds the tree by grouping on facility region name, then council name, and
                // sorting sites by facility name. For example, datasets in region A with councils
                // X, X, Y give region A containing council X with 2 sites and council Y with 1
                // site.
                var regions = remoteDatasets.GroupBy(f => f.Facility.Region.Name).Select(r => r);
                var rds = new RemoteDatasetSelections
                {
                    Items = new System.Collections.ObjectModel.ObservableCollection<SelectableView>()
                };
                foreach (var rg in regions)
                {
                    var regionItem = new ViewModels.Region
                    {
                        Name = rg.Key,
                        Parent = rds,
                        Items = new System.Collections.ObjectModel.ObservableCollection<SelectableView>(),
                    };
                    var councils = rg.GroupBy(f => f.Facility.Council.Name).Select(c => c);
                    foreach (var ctyGroup in councils)
                    {
                        var sites = ctyGroup.OrderBy(f => f.Facility.FacilityName).Select(f => new Site { Data = f });
                        var councilItem = new Council
                        {
                            Name = ctyGroup.Key,
                            Parent = regionItem,
                            Items = new System.Collections.ObjectModel.ObservableCollection<SelectableView>(sites),
                        };
                        // Sites are created inside the LINQ projection before their council
                        // exists, so their Parent is assigned afterwards.
                        foreach (var s in councilItem.Items)
                            s.Parent = councilItem;
                        regionItem.Items.Add(councilItem);
                    }
                    rds.Items.Add(regionItem);
                }
                // The root starts unselected, so the tree opens with nothing checked.
                rds.IsSelected = false;

                e.Result = rds;
            }
            else if (downloadingDatasets)
            {
                // The argument is the List<RemoteDataset> passed by BtnDownloadDatasets_Click; any
                // other argument leaves e.Result unset.
                if (e.Argument is List<RemoteDataset> datasets)
                {
                    var downloadedDatasets = new List<RemoteDataset>();
                    var failedDatasets = new List<RemoteDataset>();
                    var progressInfo = new ProgressInfo
                    {
                        HasPrimaryStatusCount = true,
                        PrimaryTotalWork = datasets.Count,
                        PrimaryProgress = 0,
                        HasSecondaryStatus = true,
                        HasSecondaryStatusCount = false
                    };
                    // One scratch folder is reused for each dataset: it is created if needed,
                    // filled by extraction, emptied and then deleted within the same iteration.
                    var path = Path.Combine(DownloadedDatasetFolder, "tmp");
                    foreach (var dataset in datasets)
                    {
                        progressInfo.PrimaryLabel = $"Downloading: {dataset.QualifiedName}. Please wait...";
                        progressInfo.SecondaryLabel = "Checking dataset status at the remote server. Please wait...";
                        // The counter is incremented before the download, so the count shows the
                        // number of the item in progress, e.g. "2 of 5" during the second dataset.
                        progressInfo.PrimaryProgress++;
                        backgroundWorker.ReportProgress(-1, progressInfo);

                        progressInfo.SecondaryLabel = "Downloading dataset. Please wait...";
                        backgroundWorker.ReportProgress(-1, progressInfo);
                        // The worker is passed in, presumably so the request can report its own
                        // progress. A null or empty result marks the dataset as failed, and the
                        // loop moves on to the next one.
                        var contents = ServerRequest.DownloadDataset(remoteServer, dataset, _User.Identifier, backgroundWorker);
                        if (contents == null || contents.Length == 0)
                            failedDatasets.Add(dataset);
                        else
                        {
                            // A GUID-named zip in the system temp folder avoids clashes between
                            // iterations and runs; it is deleted right after extraction.
                            var tmpFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.zip");
                            using (var fs = File.Create(tmpFile))
                            {
                                fs.Write(contents, 0, contents.Length);
                                fs.Flush();
                                fs.Close();
                            }

                            if (!Directory.Exists(path))
                                _ = Directory.CreateDirectory(path);

                            GenericTools.ExtractZipFile(tmpFile, path);

                            File.Delete(tmpFile);

                            var files = Directory.GetFiles(path);
                            // When the archive yields exactly one top-level file, that file
                            // becomes QualifiedName.mdb in the chosen folder, replacing any
                            // existing file with that name.
                            if (files.Length == 1)
                            {
                                var file = Path.Combine(DownloadedDatasetFolder, dataset.QualifiedName + ".mdb");
                                if (File.Exists(file))
                                    File.Delete(file);
                                File.Move(files[0], file);
                            }
                            // After the move, files[0] no longer exists and the Exists check skips
                            // it. Every other file is deleted so the non-recursive
                            // Directory.Delete finds the folder empty.
                            for (int i = 0; i < files.Length; i++)
                                if (File.Exists(files[i]))
                                    File.Delete(files[i]);
                            Directory.Delete(path);

                            downloadedDatasets.Add(dataset);
                        }
                    }
                    // Packs both lists into the tuple that RunWorkerCompleted unpacks.
                    e.Result = new Tuple<List<RemoteDataset>, List<RemoteDataset>>(downloadedDatasets, failedDatasets);
                }
            }
        }
        /// <summary>
        /// A null (indeterminate) state is set only by the selection handler. After any click,
        /// IsThreeState is turned off so user clicks toggle only between checked and unchecked.
        /// </summary>
        private void ChbSelectAllDatasets_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = chbSelectAllDatasets.IsChecked;
            if (isChecked.HasValue)
            {
                if (isChecked.Value)
                    lstActiveDatasets.SelectAll();
                else
                    lstActiveDatasets.UnselectAll();
            }
            chbSelectAllDatasets.IsThreeState = false;
        }
        /// <summary>
        /// Keeps the select-all box in step with the list: all selected gives checked, none gives
        /// unchecked, some gives indeterminate. For example, 5 items with 2 selected gives null. An
        /// empty list takes the first branch, because 0 equals 0.
        /// </summary>
        private void LstActiveDatasets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var itemsCount = lstActiveDatasets.Items.Count;
            var selectedItemsCount = lstActiveDatasets.SelectedItems.Count;

            if (itemsCount == selectedItemsCount)
                chbSelectAllDatasets.IsChecked = true;
            else if (selectedItemsCount == 0)
                chbSelectAllDatasets.IsChecked = false;
            else
            {
                chbSelectAllDatasets.IsThreeState = false;
                chbSelectAllDatasets.IsChecked = null;
            }
        }
        /// <summary>
        /// Finds the ListBox through the context menu's PlacementTarget, then selects or clears all
        /// items according to the menu item's checked state.
        /// </summary>
        private void menuItemCheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem item)
            {
                if (item.Parent is ContextMenu menu)
                {
                    if (menu.PlacementTarget is ListBox list)
                    {
                        var isChecked = item.IsChecked;
                        if (isChecked)
                            list.SelectAll();
                        else
                            list.UnselectAll();
                    }
                }
            }
        }
        /// <summary>
        /// Starts the worker with no argument and with neither job flag set by this handler.
        /// </summary>
        private void BtnUploadDatasets_Click(object sender, RoutedEventArgs e)
        {
            activeDatasets = lstActiveDatasets.SelectedItems;
            if (activeDatasets != null && activeDatasets.Count > 0)
            {
                UpdateGridLayouts(false);
                backgroundWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Handles Checked and Unchecked events bubbling up from the tree's checkboxes, whose Tag
        /// holds the view model. A region cascades its state to its councils, and a council to its
        /// sites. A site adjusts the selected count by one in either direction.
        /// </summary>
        private void HandleCheckBoxStates(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is CheckBox cb)
            {
                var isChecked = cb.IsChecked ?? false;
                if (cb.Tag is ViewModels.Region region)
                {
                    foreach (var ctyItem in region.Items)
                        ctyItem.IsSelected = isChecked;

                    // After a region changes, the select-all box is set from the root:
                    // indeterminate if mixed, otherwise checked only when every region is counted
                    // as selected.
                    if (remoteDatasetSelections.IsThreeState)
                        chbSelectAllRemoteDatasets.IsChecked = null;
                    else
                    {
                        if (remoteDatasetSelections.SelectedItemsCount == remoteDatasetSelections.Items.Count)
                        {
                            chbSelectAllRemoteDatasets.IsChecked = true;
                        }
                        else
                            chbSelectAllRemoteDatasets.IsChecked = false;
                    }
                }
                else if (cb.Tag is Council council)
                {
                    foreach (var siteItem in council.Items)
                        siteItem.IsSelected = isChecked;
                }
                else if (cb.Tag is Site site)
                {
                    if (remoteDatasetSelections != null)
                    {
                        if (isChecked)
                            remoteDatasetSelections.SelectedRemoteDatasetCount++;
                        else
                            remoteDatasetSelections.SelectedRemoteDatasetCount--;
                    }
                }
            }
        }

        #endregion

        #region Event Handlers
        private void TreeViewRemoteDatasets_Checked(object sender, RoutedEventArgs e)
        {
            HandleCheckBoxStates(sender, e);
        }

        private void TreeViewRemoteDatasets_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCheckBoxStates(sender, e);
        }
        /// <summary>
        /// Shows the details of whatever view model the hovered checkbox carries in its Tag.
        /// </summary>
        private void CheckBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is CheckBox cb)
            {
                lblDetails.DataContext = cb.Tag;
            }
        }
        /// <summary>
        /// Walks the tree three levels deep. The explicit foreach casts require the items to be
        /// Region, Council and Site in that order; any other type throws InvalidCastException.
        /// </summary>
        private void BtnLinkRemoteDatasets_Click(object sender, RoutedEventArgs e)
        {
            RemoteDatasets = new List<UploadedDataset>();

            var items = treeViewRemoteDatasets.ItemsSource;
            foreach (ViewModels.Region r in items)
            {
                foreach (Council c in r.Items)
                {
                    foreach (Site site in c.Items)
                    {
                        // The comparison with true also treats a null IsSelected as not selected.
                        if (site.IsSelected == true)
                        {
                            RemoteDatasets.Add(site.Data);
                        }
                    }
                }
            }

            // With nothing checked, the window stays open and no settings are changed.
            if (RemoteDatasets.Count == 0)
            {
                var message = "You need to select at least one dataset for linking";
                _ = MessageBox.Show(this, message, "Select at least one dataset", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                var datasets = new List<Dataset>();
                foreach (var ds in RemoteDatasets)
                {
                    var dataset = RemoteDataset.Create(ds);
                    datasets.Add(dataset);
                }

                // The selection is stored as encrypted JSON and marked as remote. The folder and
                // connection-string keys are set to null so local-linking values are cleared.
                var value = JsonConvert.SerializeObject(RemoteDatasets);
                var encryptedValue = DataModels.Security.DataTransformation.Encrypt(value);
                LinkageSettings[LINKED_REMOTE_DATASETS] = encryptedValue;
                LinkageSettings[USING_REMOTE_DATASETS] = true;
                LinkageSettings[LINKED_FOLDER_OR_FILE] = null;
                LinkageSettings[CONNECTION_STRINGS] = null;

                LinkedRemoteDatasets = datasets;

                // Setting DialogResult requires the window to have been opened with ShowDialog;
                // otherwise WPF throws InvalidOperationException.
                DialogResult = true;
                ActionCode = LINKED_REMOTE_DATASET;
                Close();
            }
        }
        /// <summary>
        /// Opens the local-linking window. Without a main window it is shown modeless before this
        /// one closes; otherwise this one closes first and the new one is shown modally.
        /// </summary>
        private void BtnSwitchToLocalDatasets_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new LinkingTELBEZO2Datasets(linkingTELBEZO2DatasetsConfig, false, null, null, mainWindow, remoteServer)
            {
                Owner = mainWindow
            };

            if (mainWindow == null)
            {
                wnd.Show();
                Close();
            }
            else
            {
                Close();
                wnd.ShowDialog();
            }
        }

        #endregion

        /// <summary>
        /// Activated fires each time the window gains focus; the availableRemoteDatasetRequired
        /// flag limits fetching to once per switch into linking mode.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (LinkingRemoteDatasets)
                LoadAvailableRemoteDatasets();
        }

        /// <summary>
        /// The indeterminate state is ignored; checked or unchecked is applied to the whole tree
        /// through SetItemSelection.
        /// </summary>
        private void ChbSelectAllRemoteDatasets_Click(object sender, RoutedEventArgs e)
        {
            if (remoteDatasetSelections != null)
            {
                var isChecked = chbSelectAllRemoteDatasets.IsChecked;
                if (isChecked != null)
                    _ = remoteDatasetSelections.SetItemSelection((bool)isChecked);
            }
        }

        /// <summary>
        /// Collects the checked sites with the same tree walk as linking, asks for a target folder
        /// and whether to auto-link, then starts the worker with the dataset list. Cancelling the
        /// folder dialog does nothing.
        /// </summary>
        private void BtnDownloadDatasets_Click(object sender, RoutedEventArgs e)
        {
            var selectedDatasets = new List<UploadedDataset>();
            var items = treeViewRemoteDatasets.ItemsSource;
            foreach (ViewModels.Region r in items)
            {
                foreach (Council c in r.Items)
                {
                    foreach (Site site in c.Items)
                    {
                        if (site.IsSelected == true)
                        {
                            selectedDatasets.Add(site.Data);
                        }
                    }
                }
            }

            if (selectedDatasets.Count == 0)
            {
                var message = "You need to select at least one dataset for downloading";
                _ = MessageBox.Show(this, message, "Select at least one dataset", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                var datasets = new List<RemoteDataset>();
                foreach (var dataset in selectedDatasets)
                {
                    var uploadedDataset = RemoteDataset.Create(dataset);
                    datasets.Add(uploadedDataset);
                }

                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
                {
                    ShowNewFolderButton = true,
                };
                var result = folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    DownloadedDatasetFolder = folderBrowserDialog.SelectedPath;
                    var query = "Once the download is completed successfully, do you want to link the downloaded datasets automatically?";
                    // The question box is shown without an owner, unlike the other message boxes
                    // here.
                    var answer = MessageBox.Show(query, "Link Downloaded Datasets Automatically", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (answer == MessageBoxResult.Yes)
                        LinkDownloadedDatasetsAutomatically = true;
                    else
                        LinkDownloadedDatasetsAutomatically = false;
                    // The flag must be set before RunWorkerAsync, because DoWork reads it on the
                    // worker thread to choose the download branch.
                    downloadingDatasets = true;
                    UpdateGridLayouts(false);
                    backgroundWorker.RunWorkerAsync(datasets);
                }
            }
        }
    }
}
