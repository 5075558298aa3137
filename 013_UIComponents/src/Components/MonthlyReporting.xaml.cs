/*
 * A WPF user control that generates a monthly report workbook on a background thread and lists
 * earlier monthly extracts for a chosen dataset. A host first calls Update to hand over the
 * datasets and the named queries. The user then picks one of six recent months, sets the
 * validation inputs and chooses an .xlsx destination. The generate click validates everything,
 * disables the inputs, builds the generators and starts the worker with the destination path. The
 * worker writes the generated bytes to that path and reports progress to the progress labels. On
 * completion the inputs are re-enabled and the user is offered to open the file.
 */
using DataModels;
using DataModels.Databases;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for MonthlyReporting.xaml
    /// </summary>
    public partial class MonthlyReporting : UserControl
    {
        /// <summary>
        /// Number of month choices in the period combo box, counted back from the previous calendar
        /// month.
        /// </summary>
        private const int NUMBER_OF_OPTION_MONTHS = 6;
        /// <summary>
        /// Upper limit on archived monthly records loaded for one dataset in
        /// lstDatasets_SelectionChanged.
        /// </summary>
        private const int MAXIMUM_MONTHS_FOR_DISPLAYING = 200;
        /// <summary>
        /// Set by Update and passed to both generators; generation reads it, so Update has to run
        /// first.
        /// </summary>
        private IList<Dataset> _Datasets;
        private IList<Dataset> _ActiveDatasets;
        /// <summary>
        /// Named queries from Update, checked for completeness by CheckRequiredQueries before any
        /// generation starts.
        /// </summary>
        private Dictionary<string, Query> _Queries;
        /// <summary>
        /// Owner for the message boxes; it is resolved on each generate click, so it stays null
        /// until the first click.
        /// </summary>
        private Window? window;
        private BackgroundWorker? monthlyBackgroundWorker;

        /// <summary>
        /// Flags for which report sections to produce, bound to lstAutomationSections; generation
        /// runs only when at least one flag is selected.
        /// </summary>
        private MonthlyReportingAutomationSection? automationSection;

        private MonthlyReportGenerator? monthlyReportGenerator;
        /// <summary>
        /// Its GenerateMonthlyReport output is the byte array that DoWork writes to the destination
        /// file.
        /// </summary>
        private MonthlyReportGeneratorEx? monthlyReportGeneratorEx;
        private string? appDataFolder;
        private string? appLogsFolder;

        public MonthlyReporting()
        {
            InitializeComponent();
            InitializeMonthlyReportingItems();

            // The upload button stays hidden because its click handler does nothing.
            btnUpload.Visibility = Visibility.Collapsed;
        }

        private void InitializeMonthlyReportingItems()
        {
            appDataFolder = GenericTools.GetAppDataFolder();
            appLogsFolder = GenericTools.GetAppLogsFolder();

            // Default section choice: retention, turnaround time and PMTCT/EID are off, and the
            // other eight sections are on.
            automationSection = new MonthlyReportingAutomationSection
            {
                FacilityIdentification = true,
                TreatmentInitiation = true,
                ActiveARTClients = true,
                ClientMovementAndExit = true,
                PrescriptionStrategy = true,
                RetentionInformation = false,
                ViralLoadInformation = true,
                TurnaroundTimeInformation = false,
                PMTCT_EIDInformation = false,
                TBIPTInformation = true,
                LinkageCaseManagementInformation = true
            };

            // Options start at the previous month, so a run in March offers February, January,
            // December, November, October and September. Only the year and month are read later,
            // so a day clamped by AddMonths (for example 31 March becoming 28 or 29 February) has
            // no effect.
            DateTime currentMonthStartDate = DateTime.Now.AddMonths(-1);
            List<Period> options = new();

            DateTime currentMonthEndDate = currentMonthStartDate;
            for (int i = 0; i < NUMBER_OF_OPTION_MONTHS; i++)
            {
                int year = currentMonthEndDate.Year;
                int month = currentMonthEndDate.Month;

                // Each period covers a whole calendar month: day 1 up to DaysInMonth, so a
                // leap-year February ends on the 29th. Both dates are parsed from text and carry a
                // midnight time.
                Period period = new Period
                {
                    StartDate = DateTime.Parse(string.Format("{0}-{1}-01", year, month)),
                    EndDate = DateTime.Parse(string.Format("{0}-{1}-{2}", year, month, DateTime.DaysInMonth(year, month))),
                    PeriodType = new PeriodType { Name = "MONTHLY" }
                };
                options.Add(period);
                // Step back one month for the next, older option.
                currentMonthEndDate = currentMonthEndDate.AddMonths(-1);
            }

            cboMonthlyReporting.ItemsSource = options;
            gridProgressMonthlyTemplate.Visibility = Visibility.Collapsed;
            // Generation stays disabled until the user has chosen an output file with the browse
            // button.
            btnGenerateMonthlyReportingTemplate.IsEnabled = false;

            lstAutomationSections.DataContext = automationSection;

            // The worker is created and its handlers are attached once here. Progress reporting is
            // enabled because the same worker instance is handed to the generators.
            monthlyBackgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true,
            };
            monthlyBackgroundWorker.DoWork += MonthlyBackgroundWorker_DoWork;
            monthlyBackgroundWorker.ProgressChanged += MonthlyBackgroundWorker_ProgressChanged;
            monthlyBackgroundWorker.RunWorkerCompleted += MonthlyBackgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Update all dataset overview for a list of datasets
        /// </summary>
        /// <param name="datasets"></param> List of given datasets
        /// <param name="queries"></param>
        public void Update(IList<Dataset> datasets, Dictionary<string, Query> queries)
        {
            // The stored lists feed validation and generation later, and the list view shows the
            // same datasets for browsing archives.
            _Datasets = datasets;
            _Queries = queries;
            lstDatasets.ItemsSource = datasets;
        }

        /// <summary>
        /// Update all dataset overview  for a single dataset
        /// </summary>
        /// <param name="dataset"></param>
        /// <param name="queries"></param>
        public void Update(Dataset dataset, Dictionary<string, Query> queries)
        {
            // Wraps the single dataset in a one-item list so both overloads share one code path.
            var datasets = new List<Dataset>() { dataset };
            Update(datasets, queries);
        }

        /// <summary>
        /// Runs on a worker thread and so touches no controls. The argument is the destination
        /// path. Its result travels back to RunWorkerCompleted, and any exception from generating
        /// or writing arrives there as e.Error. If the argument is not a string, no file is written
        /// and the result stays null.
        /// </summary>
        private void MonthlyBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string? targetFileName = e.Argument as string;
            if (targetFileName != null)
            {
                byte[] data = monthlyReportGeneratorEx.GenerateMonthlyReport();
                System.IO.File.WriteAllBytes(targetFileName, data);
                e.Result = targetFileName;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a Stop message
        /// box and returns false. The order is missing queries, then days-before-lost, then IPT
        /// follow-up months when the IPT cohort box is ticked. Text that fails a check is focused
        /// and selected so the user can retype it.
        /// </summary>
        private bool CheckRequiredQueries()
        {
            string? msg = string.Empty;
            string? caption = string.Empty;

            var missingQueryFiles = MonthlyReportGenerator.IdentifyMissingQueries(_Queries);
            // Any file names reported as missing are listed one per line in a single message.
            if (missingQueryFiles != null && missingQueryFiles.Count > 0)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendLine("Required missing queries:");
                foreach (var queryFile in missingQueryFiles)
                    builder.AppendLine(queryFile);
                msg = builder.ToString();
                caption = "Missing Component";

                MessageBox.Show(this.window, msg, caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            // Empty text and non-integer text share this message. Any value int.TryParse accepts
            // passes, including zero and negative numbers.
            msg = "Please provide valid number of days before clients are considered lost";
            caption = "Missing Number of days before being lost";
            if (string.IsNullOrWhiteSpace(this.txtDaysBeforeLost.Text))
            {
                MessageBox.Show(this.window, msg, caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                this.txtDaysBeforeLost.Focus();
                this.txtDaysBeforeLost.SelectAll();
                return false;
            }

            bool isValidInt = int.TryParse(this.txtDaysBeforeLost.Text, out int result);
            if (isValidInt == false)
            {
                MessageBox.Show(this.window, msg, caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                this.txtDaysBeforeLost.Focus();
                this.txtDaysBeforeLost.SelectAll();
                return false;
            }

            // IsChecked is a nullable tri-state value, so only an explicit true requires the IPT
            // follow-up field.
            if (this.cbhBoxIPTCohort.IsChecked != null && this.cbhBoxIPTCohort.IsChecked.Value)
            {
                msg = "Please provide valid number for the maximum IPT follow-up months";
                caption = "Missing Maximum IPT follow-up months";
                if (string.IsNullOrWhiteSpace(this.txtMaximumIPTFollowUp.Text))
                {
                    MessageBox.Show(this.window, msg, caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                    this.txtMaximumIPTFollowUp.Focus();
                    this.txtMaximumIPTFollowUp.SelectAll();
                    return false;
                }

                isValidInt = int.TryParse(this.txtMaximumIPTFollowUp.Text, out result);
                if (isValidInt == false)
                {
                    MessageBox.Show(this.window, msg, caption, MessageBoxButton.OK, MessageBoxImage.Stop);
                    this.txtMaximumIPTFollowUp.Focus();
                    this.txtMaximumIPTFollowUp.SelectAll();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork, whether DoWork finished or threw.
        /// </summary>
        private void MonthlyBackgroundWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                var targetFile = e.Result as string;
                if (targetFile != null)
                {
                    if (!string.IsNullOrWhiteSpace(targetFile))
                    {
                        gridProgressMonthlyTemplate.Visibility = Visibility.Collapsed;
                        var msg = string.Format("File Export is complete.\nFile is located in {0}.\nDo you want to open it?", targetFile);
                        // Offers to open the written workbook. Any exception from starting the
                        // process is shown as text, and the control stays usable.
                        var result = MessageBox.Show(this.window, msg, "Operation completed", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes)
                        {
                            try
                            {
                                System.Diagnostics.Process.Start(targetFile);
                            }
                            catch (Exception ex)
                            {
                                msg = UtilityMethods.ExceptionDetails(ex, false);
                                MessageBox.Show(msg);
                            }
                        }
                    }
                }
            }
            else
            {
                string? msg = UtilityMethods.ExceptionDetails(e.Error, false);
                MessageBox.Show(this.window, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }

            // Re-enabled on every outcome, success or error, because the generate click disabled
            // these controls before starting the worker.
            cboMonthlyReporting.IsEnabled = true;
            btnBrowseOutputFileLocation.IsEnabled = true;
            btnGenerateMonthlyReportingTemplate.IsEnabled = true;
            gridProgressMonthlyTemplate.Visibility = Visibility.Collapsed;
        }

        private void MonthlyBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only ProgressInfo states are shown. They are routed to the primary and secondary
            // label and progress bar pairs, and other user states are ignored.
            if (e.UserState is ProgressInfo progressInfoX)
            {
                ProgressInfo.UpdateWorkProgress(progressInfoX, lblMonthlyPrimaryStatus, lblMonthlyPrimaryCount, primaryMonthlyProgressBar, lblMonthlySecondaryStatus, lblMonthlySecondaryCount, secondaryMonthlyProgressBar, null);
            }
        }

        private void btnBrowseOutputFileLocation_Click(object sender, RoutedEventArgs e)
        {
            var title = "Output template Filename";
            string? defaultDirectory = null;

            // False selects the save dialog, which asks before overwriting an existing file.
            var result = BrowseExcelFileLocation(txtOutputFileLocation, title, defaultDirectory, false);
            if (result) btnGenerateMonthlyReportingTemplate.IsEnabled = true;
        }

        /// <summary>
        /// openFile chooses between an open and a save dialog, both limited to .xlsx. Only OK
        /// writes the chosen path into the TextBlock and returns true. Cancel leaves the text
        /// unchanged and returns false.
        /// </summary>
        private bool BrowseExcelFileLocation(TextBlock targetTextBlock, string title, string? defaultDirectory, bool openFile)
        {
            if (openFile)
            {
                System.Windows.Forms.OpenFileDialog fileBrowser = new System.Windows.Forms.OpenFileDialog
                {
                    AddExtension = true,
                    Filter = "Microsoft Excel File 2007 or later (*.xlsx)|*.xlsx",
                    Title = title,
                    RestoreDirectory = true,
                    DefaultExt = "xlsx",
                    CheckPathExists = true,
                    AutoUpgradeEnabled = true,
                    InitialDirectory = defaultDirectory,
                };

                if (fileBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    targetTextBlock.Text = fileBrowser.FileName;
                    return true;
                }
            }
            else
            {
                System.Windows.Forms.SaveFileDialog fileBrowser = new System.Windows.Forms.SaveFileDialog
                {
                    OverwritePrompt = true,
                    AddExtension = true,
                    Filter = "Microsoft Excel File 2007 or later (*.xlsx)|*.xlsx",
                    Title = title,
                    RestoreDirectory = true,
                    DefaultExt = "xlsx",
                    CheckPathExists = true,
                    AutoUpgradeEnabled = true,
                    InitialDirectory = defaultDirectory,
                };

                if (fileBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    targetTextBlock.Text = fileBrowser.FileName;
                    return true;
                }
            }

            return false;
        }

        private void btnGenerateMonthlyReportingTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Resolved here so that the validation and result message boxes are owned by the
            // window hosting this control.
            this.window = Window.GetWindow(this);
            var result = this.CheckRequiredQueries();
            if (result == false) return;

            var destinationFile = this.txtOutputFileLocation.Text;
            // An empty destination ends the click silently, with no message.
            if (string.IsNullOrWhiteSpace(destinationFile)) return;

            // With no selected section or no selected period, the click does nothing.
            if (automationSection!.SelectedSectionCount > 0)
            {
                if (cboMonthlyReporting.SelectedItem is Period selectedPeriod)
                {
                    // The inputs are locked while the worker runs; RunWorkerCompleted unlocks
                    // them. This also keeps RunWorkerAsync from being called again while the
                    // worker is busy.
                    cboMonthlyReporting.IsEnabled = false;
                    btnBrowseOutputFileLocation.IsEnabled = false;
                    btnGenerateMonthlyReportingTemplate.IsEnabled = false;
                    gridProgressMonthlyTemplate.Visibility = Visibility.Visible;

                    _ActiveDatasets = _Datasets;

                    // CheckRequiredQueries has already confirmed this text parses as an int, so
                    // Parse succeeds here.
                    var valueDaysBeforeLost = int.Parse(this.txtDaysBeforeLost.Text);
                    // An indeterminate (null) checkbox counts as false.
                    var limitViralLoadResultsToTX_CURR = this.cbhBoxLimitViralLoadResultsToTX_CURR.IsChecked.GetValueOrDefault();
                    // Null means no IPT follow-up limit is passed to the generators; it gets a
                    // value only when the IPT cohort box is ticked.
                    int? maxIPTFollowUpMonths = null;
                    if (this.cbhBoxIPTCohort.IsChecked != null && this.cbhBoxIPTCohort.IsChecked.Value)
                    {
                        maxIPTFollowUpMonths = int.Parse(this.txtMaximumIPTFollowUp.Text);
                    }

                    // Both generators receive the same period, thresholds, sections, queries,
                    // datasets and the shared worker.
                    monthlyReportGenerator = new MonthlyReportGenerator(destinationFile, selectedPeriod, valueDaysBeforeLost, maxIPTFollowUpMonths, limitViralLoadResultsToTX_CURR, automationSection, _Queries, _Datasets, monthlyBackgroundWorker, 0);
                    monthlyReportGeneratorEx = new MonthlyReportGeneratorEx(destinationFile, selectedPeriod, valueDaysBeforeLost, maxIPTFollowUpMonths, limitViralLoadResultsToTX_CURR, automationSection, _Queries, _Datasets, monthlyBackgroundWorker, 0);
                    // The path is passed as the worker argument, and DoWork writes its file there.
                    monthlyBackgroundWorker!.RunWorkerAsync(destinationFile);
                }
            }
        }

        private void lblViewMonthlyOutput_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lstArchievedReports.SelectedItem is MonthlyExtractedData monthlyExtractedData)
            {
            }
        }

        private void lblViewSitePerformance_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lstArchievedReports.SelectedItem is MonthlyExtractedData monthlyExtractedData)
            {
                if (lstDatasets.SelectedItem is Dataset targetDataset)
                {
                }
            }
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnRefreshList_Click(object? sender, RoutedEventArgs? e)
        {
            // Reloads the archive list by rerunning the selection handler for the dataset already
            // selected.
            this.lstDatasets_SelectionChanged(null, null);
        }

        private void lstDatasets_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
        {
            // If no dataset is selected, the archive list keeps whatever it showed before.
            if (lstDatasets.SelectedItem is Dataset targetDataset)
            {
                IList<Period> periods = new List<Period>();

                var connectionString = GenericTools.GetLocalDatabaseConnectionString(targetDataset);
                // Opens that dataset's local database. ToList loads all records before the context
                // is disposed, and the Include calls load each Period and its PeriodType along
                // with the records.
                using (var context = new DACDbContext(connectionString))
                {
                    // Keeps only MONTHLY periods, newest end date first, and caps the list at
                    // MAXIMUM_MONTHS_FOR_DISPLAYING rows.
                    var records = context.MonthlyExtractedDatas.Include(d => d.Period)
                    .Include(d => d.Period.PeriodType)
                    .Where(d => d.Period.PeriodType.Name == "MONTHLY")
                    .OrderByDescending(d => d.Period.EndDate)
                    .Take(MAXIMUM_MONTHS_FOR_DISPLAYING)
                    .ToList();

                    lstArchievedReports.ItemsSource = records;
                }
            }
        }
    }
}
