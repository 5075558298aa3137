/*
 * Shows one client's records in a window. On load, a BackgroundWorker queries every supported
 * clinical table that is present in the dataset schema, filtering each by this client. Each result
 * is added as a read-only DataGrid tab as it arrives, and the window is tinted by the client's sex
 * and latest status. The two Boolean flags choose which job DoWork runs and which branch
 * ProgressChanged and RunWorkerCompleted take; both are cleared when the worker completes. The
 * weight and HVL chart is built the first time its tab is shown, from the System.Data.DataSet that
 * the raw fetch filled, through WeightData and HVLData, so it relies on that fetch having run
 * first. Closing the window asks the worker to cancel, and it stops between tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DataModels.Models.Reporting;
using UIComponents.HelperClasses;
using UIComponents.Models;
using System.Windows.Threading;
using LiveCharts;
using LiveCharts.Wpf;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Models;
using Microsoft.Win32;

namespace UIComponents.Components
{
    /// <summary>
    /// Interaction logic for ClientProfile.xaml
    /// </summary>
    public partial class ClientProfile : Window
    {
        /// <summary>
        /// Fixed name and description given to the one-off Query that DoWork builds for each table.
        /// </summary>
        const String INSTANT_QUERY_NAME = "INSTANT_QUERY_NAME";
        const String INSTANT_QUERY_DESCRIPTION = "INSTANT_QUERY_DESCRIPTION";
        /// <summary>
        /// Filled in the constructor with the patient ID first and the dataset's qualified name in
        /// brackets, e.g. P001 and X give "Client Profile: P001 [X]".
        /// </summary>
        const String TITLE_TEMPLATE = "Client Profile: {0} [{1}]";

        /// <summary>
        /// Header of the tab selected when raw data loading finishes; that match is case-sensitive
        /// against the schema's spelling of the table name.
        /// </summary>
        const String DEFAULT_RAW_DATA_TABLE = "tblVisits";

        /// <summary>
        /// Compared, case-insensitively and after trimming, with the Sex value in the first row of
        /// the patients table; the long form and the one-letter form pick the same colour.
        /// </summary>
        const String MALE = "MALE";
        const String FEMALE = "FEMALE";

        /// <summary>
        /// One-letter forms accepted alongside MALE and FEMALE; the status check in ProgressChanged
        /// also compares against these two.
        /// </summary>
        const String M = "M";
        const String F = "F";
        const String SEX_DATA_COLUMN_NAME = "Sex";

        /// <summary>
        /// Matched against the Status value in the last row of tblStatus to choose the red or
        /// yellow background.
        /// </summary>
        const String DIED = "Died";
        const String TRANSFER_OUT = "Transferred to another clinic";
        const String STATUS_DATA_COLUMN_NAME = "Status";

        /// <summary>
        /// String.Format fills {0} with the target table name and {1} with the quote-escaped client
        /// ID.
        /// </summary>
        const String DEFAULT_QUERY_TEMPLATE = "SELECT * FROM {0} WHERE PatientID='{1}'";
        /// <summary>
        /// For tblExposedInfants the client is matched as the mother rather than by PatientID.
        /// </summary>
        const String EXPOSED_INFANT_QUERY_TEMPLATE = "SELECT * FROM {0} WHERE MotherPatientID='{1}'";
        /// <summary>
        /// Visit rows are reached through tblExposedInfants, joining on ExposedInfantID and
        /// filtering by the mother's patient ID.
        /// </summary>
        const String EXPOSED_INFANT_VISITS_QUERY_TEMPLATE = "SELECT {0}.* FROM {0} INNER JOIN tblExposedInfants ON {0}.ExposedInfantID = tblExposedInfants.ExposedInfantID WHERE (tblExposedInfants.MotherPatientID = '{1}')";
        const String EXPOSED_INFANT_TESTS_QUERY_TEMPLATE = "select e.MotherPatientID, et.* from tblExposedInfantTests et inner join tblExposedInfants e on e.ChildPatientID = et.ExposedInfantID where MotherPatientID ='{0}'";
        const String EXPOSED_INFANT_MEDICATION_QUERY_TEMPLATE = "select e.MotherPatientID, et.* from tblExposedInfantMedication et inner join tblExposedInfants e on e.ChildPatientID = et.ExposedInfantID where MotherPatientID ='{0}'";

        /// <summary>
        /// Validation results are keyed on ClientID instead of PatientID.
        /// </summary>
        const String VALIDATION_CHECK_RESULTS_QUERY_TEMPLATE = "SELECT * FROM {0} WHERE ClientID='{1}'";

        /// <summary>
        /// Table names that get special handling: a dedicated query template, background colouring,
        /// or the default tab.
        /// </summary>
        const String TBL_PATIENTS = "tblPatients";
        const String TBL_EXPORT_PATIENTS = "tblExportPatients";
        const String TBL_EXPOSED_INFANTS = "tblExposedInfants";
        const String TBL_EXPOSED_INFANT_VISITS = "tblExposedInfantVisits";
        const String TBL_EXPOSED_INFANT_TESTS = "tblExposedInfantTests";
        const String TBL_EXPOSED_INFANT_MEDICATION = "tblExposedInfantMedication";
        const String TBL_VISITS = "tblVisits";
        const String TBL_VALIDATION_CHECK_RESULTS = "tblValidationCheckResults";
        const String TBL_STATUS = "tblStatus";

        // Distinctly supported clinical tables
        public static string[] TargetTables { get; }

        /// <summary>
        /// Runs once, before the class is first used, so TargetTables is filled before any DoWork
        /// reads it. The array only whitelists tables; load order follows the schema's row order,
        /// not this order.
        /// </summary>
        static ClientProfile() 
        {
            TargetTables = new String[]
            {
                TBL_PATIENTS,
                TBL_VISITS,
                "tblAppointments",
                TBL_STATUS,
                "tblStartARTanotherClinic",
                "tblTests",
                "tblAIDSdefiningEvents",
                "tblARVAdherenceReasons",
                "tblARVReasons",
                "tblEducation",
                "tblEligibility",
                "tblFamilyInfo",
                "tblOtherMedication",
                "tblPatientClassifications",
                "tblPregnancies",
                "tblProblems",
                "tblTreatmentBaselineValues",
                "tblReturningclients",
                "tblRecencyRegistration",
                "tblOthermedicationTI",
                "tblIndexElicitation",
                "tblIndexElicitationclients",
                TBL_EXPOSED_INFANT_TESTS,
                TBL_EXPOSED_INFANT_MEDICATION,
                "tblExposedInfantsProblems",
                "tblclientVisitBiometricScans",
                "tblReferralsTo",
                "tblDataCheckNotes",
                TBL_EXPORT_PATIENTS,
                "tblDispenseRecords",
                "tblDispenseRegimen",
                TBL_EXPOSED_INFANTS,
                "tblIndexElicitations",
                TBL_VALIDATION_CHECK_RESULTS,
                TBL_EXPOSED_INFANT_VISITS
            };
        }

        /// <summary>
        /// Window background tints. The sex colours come from tblPatients or tblExportPatients and
        /// the red and yellow ones from tblStatus, so whichever of these tables is loaded later
        /// sets the final colour.
        /// </summary>
        static readonly Brush FeminineColor = Brushes.LightPink;
        static readonly Brush MasculineColor = Brushes.LightBlue;
        static readonly Brush DeadColor = Brushes.Red;
        static readonly Brush TransferOutColor = Brushes.Yellow;

        /// <summary>
        /// Cached for the per-column type check in DataGrid_AutoGeneratingColumn.
        /// </summary>
        readonly Type dateType = typeof(DateTime);
        
        /// <summary>
        /// One worker is reused for both jobs. BackgroundWorker refuses RunWorkerAsync while it is
        /// busy, so the chart job is started only when the worker is idle.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        private String patientId;
        /// <summary>
        /// Supplies the schema that lists the available tables, and is passed to
        /// GenericTools.RunQuery for every table query.
        /// </summary>
        private Dataset dataset;

        /// <summary>
        /// Holds the query results, one DataTable per loaded table, named after it; built by the
        /// raw data job and later read by WeightData and HVLData.
        /// </summary>
        private DataSet dataSet;

        private String remoteServer;

        /// <summary>
        /// Job selectors read by DoWork, ProgressChanged and RunWorkerCompleted. The UI thread sets
        /// one before RunWorkerAsync, and both are reset to false on completion, whether cancelled
        /// or not.
        /// </summary>
        private Boolean fetchingRawData = false;
        private Boolean loadingWeightAndHVLData = false;
        
        /// <summary>
        /// Constructor for Viral Load Client Profile window
        /// </summary>
        /// <param name="patientId">Client ID</param>
        /// <param name="dataset">Dataset</param>
        public ClientProfile(String patientId, Dataset dataset, String remoteServer)
        {
            InitializeComponent();

            this.patientId = patientId;
            this.dataset = dataset;
            this.remoteServer = remoteServer;
            this.Title = String.Format(TITLE_TEMPLATE, patientId, dataset.QualifiedName);

            // Progress reports carry each loaded DataTable back to the UI thread, and cancellation
            // lets Window_Closing stop the table loop.
            backgroundWorker = new BackgroundWorker
            {
                WorkerReportsProgress = true
                ,
                WorkerSupportsCancellation = true
            };
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += BackgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            // The chart stays collapsed until its data has been built; TabControl_SelectionChanged
            // reads Collapsed as meaning not yet loaded.
            chart.Visibility = Visibility.Collapsed;

            statusProgressBars.Visibility = Visibility.Collapsed;
            // Hands the worker to the progress bar control, which is shown only while a job runs.
            statusProgressBars.BackgroundWorker = backgroundWorker;
        }

        /// <summary>
        /// Functionality to process intermediate updates of the background worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Only the raw data job sends tables here; any user state that is not a DataTable,
            // including the null sent after a failed query, is dropped by the as-cast and null
            // check.
            if (fetchingRawData)
            {
                DataTable dt = e.UserState as DataTable;

                if (dt != null)
                {
                    // This handler runs on the UI thread, so the tab is added directly. An empty
                    // table still gets its tab before the early return below.
                    SetRawData(dt);

                    // Colouring reads row values, so tables without rows stop here.
                    if (dt.Rows.Count == 0) return;

                    // If tblPatients, set a different background color depending on Sex filed value.
                    if (dt.TableName.Equals(TBL_PATIENTS, StringComparison.InvariantCultureIgnoreCase) ||
                        dt.TableName.Equals(TBL_EXPORT_PATIENTS, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Finds the Sex column by case-insensitive name and reads only the first
                        // row; any value other than the four sex codes leaves the background
                        // unchanged.
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (dc.ColumnName.Equals(SEX_DATA_COLUMN_NAME, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Object o = dt.Rows[0][dc];
                                if (o != null && o != DBNull.Value)
                                {
                                    String s = o.ToString().Trim();
                                    if (s.Equals(FEMALE, StringComparison.InvariantCultureIgnoreCase) ||
                                        s.Equals(F, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this.Background = FeminineColor;
                                    }
                                    else if (s.Equals(MALE, StringComparison.InvariantCultureIgnoreCase) ||
                                        s.Equals(M, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this.Background = MasculineColor;
                                    }
                                }
                                // Stops after the first matching column, whether or not a colour
                                // was set.
                                break;
                            }
                        }
                    }

                    if (dt.TableName.Equals(TBL_STATUS, StringComparison.InvariantCultureIgnoreCase) ||
                        dt.TableName.Equals(TBL_STATUS, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (dc.ColumnName.Equals(STATUS_DATA_COLUMN_NAME, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Takes the last row in the order the query returned rows; the
                                // SELECT has no ORDER BY. A table whose last Status is Died turns
                                // the window red whatever the earlier rows hold.
                                Object o = dt.Rows[dt.Rows.Count - 1][dc];
                                if (o != null && o != DBNull.Value)
                                {
                                    String s = o.ToString().Trim();
                                    if (s.Equals(DIED, StringComparison.InvariantCultureIgnoreCase) ||
                                        s.Equals(F, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this.Background = DeadColor;
                                    }
                                    else if (s.Equals(TRANSFER_OUT, StringComparison.InvariantCultureIgnoreCase) ||
                                        s.Equals(M, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this.Background = TransferOutColor;
                                    }
                                }
                                break;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Functionality to run once backend task is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled runs skip both result handling and error display, but the flag reset and
            // progress bar hiding below still happen.
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    // Selects the tblVisits tab among those added during loading; the header
                    // comparison is exact, so a differently cased schema name selects nothing.
                    if (fetchingRawData)
                    {
                        foreach (TabItem ti in tabControlRawData.Items)
                        {
                            String tiHeader = ti.Header.ToString();

                            if (tiHeader == DEFAULT_RAW_DATA_TABLE)
                            {
                                tabControlRawData.SelectedItem = ti;
                                break; // Do not proceed any further
                            }
                        }
                    }

                    // e.Result is set only by the weight and HVL branch of DoWork.
                    // BuildChartContents runs here, on the UI thread, before the chart's series
                    // and axes are assigned.
                    if (loadingWeightAndHVLData)
                    {
                        WeightHVLChartData chartDataResult = e.Result as WeightHVLChartData;

                        if (chartDataResult != null)
                        {
                            chartDataResult.BuildChartContents();

                            chart.Series = chartDataResult.SeriesCollection;
                            chart.AxisX = chartDataResult.XAxes;
                            chart.AxisY = chartDataResult.YAxes;

                            // Making the chart visible also marks it as loaded, so selecting the
                            // tab again does not rerun the job.
                            chart.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Any exception thrown in DoWork outside its per-table try block lands here,
                    // for example a date cell that is not a DateTime in WeightData or HVLData.
                    Exception ex = e.Error;
                    String exMsg = GenericTools.ExceptionDetails(ex, false);
                    MessageBox.Show(this, exMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Set all other status to false
            fetchingRawData = false;
            loadingWeightAndHVLData = false;

            // Regardless, hide progress bar
            statusProgressBars.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Background worker functionality
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread, so UI objects are reached only through ReportProgress or
            // Dispatcher.Invoke.
            if (fetchingRawData)
            {
                ProgressInfo.ReportProgress("Searching target tables. Please wait...", sender);

                // Builds the list of tables to load: each schema row whose TABLE_NAME matches a
                // TargetTables entry case-insensitively. The schema's own spelling is kept and
                // becomes both the tab header and the DataSet table name.
                List<string> targetTables = new List<string>();
                DataTable schema = dataset.Schema;


                foreach (DataRow dr in schema.Rows)
                {
                    // A TABLE_NAME that is not a string becomes null and matches nothing.
                    string schemaTableName = dr["TABLE_NAME"] as string;

                    foreach (string supportedTable in TargetTables)
                    {
                        if (supportedTable.Equals(schemaTableName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            targetTables.Add(schemaTableName);
                            break;
                        }
                    }
                }

                // A fresh DataSet for each raw run; a table is added only when its query succeeds.
                dataSet = new DataSet();

                //Track primary progress
                var progress = new ProgressInfo
                {
                    PrimaryTotalWork = targetTables.Count(),
                    PrimaryProgress = 0,

                    HasPrimaryStatusCount = true
                };

                // For each table, the loop picks a template, builds a one-off Query and runs it,
                // then reports the progress count and the resulting table, which is null if the
                // query failed.
                foreach (String targetTable in targetTables)
                {
                    progress.PrimaryLabel = "Loading data: " + targetTable;
                    progress.ReportProgress(backgroundWorker);

                    // Get correct query template depending on the target table.
                    String queryTemplate = DEFAULT_QUERY_TEMPLATE;
                    // These tables are not keyed on PatientID, so they need their own templates;
                    // every other table uses DEFAULT_QUERY_TEMPLATE.
                    if (targetTable.Equals(TBL_EXPOSED_INFANTS, StringComparison.InvariantCultureIgnoreCase))
                        queryTemplate = EXPOSED_INFANT_QUERY_TEMPLATE;
                    else if (targetTable.Equals(TBL_VALIDATION_CHECK_RESULTS, StringComparison.InvariantCultureIgnoreCase))
                        queryTemplate = VALIDATION_CHECK_RESULTS_QUERY_TEMPLATE;
                    else if (targetTable.Equals(TBL_EXPOSED_INFANT_VISITS, StringComparison.InvariantCultureIgnoreCase))
                        queryTemplate = EXPOSED_INFANT_VISITS_QUERY_TEMPLATE;
                    else if (targetTable.Equals(TBL_EXPOSED_INFANT_TESTS, StringComparison.InvariantCultureIgnoreCase))
                        queryTemplate = EXPOSED_INFANT_TESTS_QUERY_TEMPLATE;
                    else if (targetTable.Equals(TBL_EXPOSED_INFANT_MEDICATION, StringComparison.InvariantCultureIgnoreCase))
                        queryTemplate = EXPOSED_INFANT_MEDICATION_QUERY_TEMPLATE;

                    // Escape quotes so the client ID stays a plain SQL literal.
                    string safePatientId = (patientId ?? String.Empty).Replace("'", "''");
                    // Example: an ID of A'1 becomes A''1, giving SELECT * FROM tblVisits WHERE
                    // PatientID='A''1'; a null ID becomes an empty literal.
                    string query = String.Format(queryTemplate, targetTable, safePatientId);

                    // Wraps the SQL in a throwaway Query with no parameters and an INSTANT group,
                    // so it can go through GenericTools.RunQuery.
                    var instantQuery = new Query
                    {
                        Name = INSTANT_QUERY_NAME,
                        Description = INSTANT_QUERY_DESCRIPTION,
                        Definition = DataModels.Models.Reporting.Query.SecuredSql(query),
                        Parameters = new List<QueryParameter>(),
                        QueryGroup = new QueryGroup { Name = "INSTANT", Description = "INSTANT" }
                    };

                    // Execute instant query
                    DataTable dataTable = null;
                    try
                    {
                        dataTable = GenericTools.RunQuery(this.dataset, instantQuery, null, this.remoteServer, null, null, true, QueryCompatibility.SqlServer);
                        // Renames the result after its source table so that tabs, colouring,
                        // WeightData and HVLData can find it by name.
                        dataTable.TableName = targetTable;
                        dataSet.Tables.Add(dataTable);
                    }
                    catch (Exception ex)
                    {
                        // A failing table is reported and skipped, and the loop carries on with
                        // the next table.
                        String exceptionMessage = GenericTools.ExceptionDetails(ex, true);

                        // MessageBox needs the UI thread, so it is shown through the dispatcher.
                        // Invoke blocks this worker until the dialog is closed, which pauses the
                        // load.
                        Application.Current.Dispatcher.Invoke(
                            () =>
                            {
                                String title = targetTable + ": " + ex.Message;
                                MessageBox.Show(this, exceptionMessage, title, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            , DispatcherPriority.Normal
                            );

                    }
                    finally
                    {
                        // Update progress 
                        progress.PrimaryProgress = progress.PrimaryProgress + 1;
                        progress.ReportProgress(backgroundWorker);

                        //Update the UI
                        backgroundWorker.ReportProgress(-1, dataTable);
                    }

                    // Cancel the process if backend worker was cancelled.
                    if (backgroundWorker.CancellationPending)
                    {
                        // Checked only after a table finishes, so a running query completes before
                        // the loop stops. Setting e.Cancel makes RunWorkerCompleted see Cancelled.
                        e.Cancel = true;
                        return;
                    }
                }
            }
            else if (loadingWeightAndHVLData)
            {
                // Aggregate weight & HVL data for chart data
                List<WeightData> weightList = WeightData.GetData(this.dataSet);
                // Both lists come from the DataSet filled by the raw fetch; either may be null if
                // its table or a required column is absent.
                List<HVLData> hvlList = HVLData.GetData(this.dataSet);

                // Passed to RunWorkerCompleted through e.Result, where the chart contents are
                // built.
                e.Result = new WeightHVLChartData(weightList, hvlList);
            }

        }

        #region "Form event handlers"
        /// <summary>
        /// Starts fetching raw data once window is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before RunWorkerAsync so that DoWork, reading it on the worker
            // thread, takes the raw data branch.
            fetchingRawData = true;
            statusProgressBars.Visibility = Visibility.Visible;

            // Starts from an empty tab list; tabs are then added one per table as results arrive.
            tabControlRawData.Items.Clear();

            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Display all raw data
        /// </summary>
        /// <param name="dataSet"></param>
        private void SetRawData(DataSet dataSet)
        {
            // Rebuilds every tab from a whole DataSet and selects tblVisits if present; each grid
            // is set up the same way as in the single-table overload.
            tabControlRawData.Items.Clear();

            TabItem defaultTab = null;

            foreach (DataTable dataTable in dataSet.Tables)
            {
                DataGrid dataGrid = new DataGrid();
                dataGrid.CanUserDeleteRows = false;
                dataGrid.CanUserAddRows = false;
                dataGrid.IsReadOnly = true;
                dataGrid.AlternatingRowBackground = Brushes.LightGray;
                dataGrid.AlternationCount = 2;

                dataGrid.AutoGeneratingColumn += DataGrid_AutoGeneratingColumn;
                dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;

                dataGrid.ItemsSource = dataTable.DefaultView;

                TabItem ti = new TabItem();
                ti.Content = dataGrid;
                ti.Header = dataTable.TableName;

                tabControlRawData.Items.Add(ti);

                // Set default query table tab
                if (dataTable.TableName == DEFAULT_RAW_DATA_TABLE) defaultTab = ti;
            }

            if (defaultTab != null) tabControlRawData.SelectedItem = defaultTab;
        }

        /// <summary>
        /// Adds a new table tab on the raw data tab control with the given table content
        /// </summary>
        /// <param name="dataTable"></param>
        private void SetRawData(DataTable dataTable)
        {
            // A read-only grid with striped rows. Binding DefaultView makes the grid generate one
            // column per DataTable column, which raises the two handlers attached below.
            DataGrid dataGrid = new DataGrid();
            dataGrid.CanUserDeleteRows = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.IsReadOnly = true;
            dataGrid.AlternatingRowBackground = Brushes.LightGray;
            dataGrid.AlternationCount = 2;

            dataGrid.AutoGeneratingColumn += DataGrid_AutoGeneratingColumn;
            dataGrid.AutoGeneratedColumns += DataGrid_AutoGeneratedColumns;

            dataGrid.ItemsSource = dataTable.DefaultView;

            TabItem ti = new TabItem();
            ti.Content = dataGrid;
            ti.Header = dataTable.TableName;

            tabControlRawData.Items.Add(ti);
        }

        /// <summary>
        /// Formatting tasks
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // DateTime columns are shown as day, abbreviated month name and four-digit year,
            // joined by hyphens; other types keep their default formatting.
            if (e.PropertyType == dateType)
            {
                var columnBinding = e.Column as DataGridTextColumn;
                if (columnBinding != null)
                {
                    columnBinding.Binding.StringFormat = "dd-MMM-yyyy";
                }
            }
        }

        /// <summary>
        /// Freezes the primary column, if any.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_AutoGeneratedColumns(object sender, EventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Runs once all columns have been generated, so the helper sees the full column
                // set.
                GenericTools.FreezePrimaryColumn(dataGrid);
            }
        }

        /// <summary>
        /// Cancel background process, if any, when window closes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // CancelAsync only sets a flag. DoWork notices it after the current table, and the
            // window closes without waiting.
            if (backgroundWorker.IsBusy) backgroundWorker.CancelAsync();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Load chart data the first time the weight & HVL tab is selected
            var selectedTab = tabControl.SelectedItem as TabItem;
            if (selectedTab != null)
            {
                if (selectedTab == tabItemWeightAndHVL)
                {
                    // If the raw fetch is still running, the request is dropped rather than
                    // queued; selecting the tab again after loading finishes starts the job.
                    if (chart.Visibility == Visibility.Collapsed && 
                        !backgroundWorker.IsBusy)
                    {
                        statusProgressBars.Visibility = Visibility.Visible;
                        loadingWeightAndHVLData = true;
                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// A data class for processing weight information for a given client.
    /// </summary>
    class WeightData
    {
        /// <summary>
        /// Weight points come from tblVisits in the DataSet that ClientProfile filled.
        /// </summary>
        const String TARGET_TABLE = "tblVisits";
        const String WEIGHT_COLUMN_NAME = "Weight";
        const String VISIT_DATE_COLUMN_NAME = "VisitDate";

        public Double Weight { get; set; }
        public DateTime VisitDate { get; set; }

        /// <summary>
        /// Returns null when tblVisits is absent or lacks Weight or VisitDate; otherwise returns a
        /// list in row order, which may be empty. A row counts only if Weight parses as a Double
        /// under the current culture and VisitDate is set, e.g. 62.5 is kept while a blank or text
        /// value is skipped.
        /// </summary>
        public static List<WeightData> GetData(DataSet dataSet)
        {
            foreach (DataTable dataTable in dataSet.Tables)
            {
                // Only the first table with a matching name is used, because the return inside
                // ends the search.
                if (dataTable.TableName.Equals(TARGET_TABLE, StringComparison.InvariantCultureIgnoreCase))
                {

                    if (!dataTable.Columns.Contains(WEIGHT_COLUMN_NAME)) return null;
                    if (!dataTable.Columns.Contains(VISIT_DATE_COLUMN_NAME)) return null;

                    List<WeightData> dataList = new List<WeightData>();
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        Object o = dataRow[WEIGHT_COLUMN_NAME];

                        if (o != null && o != DBNull.Value)
                        {
                            Boolean success;
                            Double d;

                            success = Double.TryParse(o.ToString(), out d);

                            if (success)
                            {
                                o = dataRow[VISIT_DATE_COLUMN_NAME];
                                if (o != null && o != DBNull.Value)
                                {
                                    // VisitDate must hold DateTime values; any other type throws
                                    // here, and the error reaches RunWorkerCompleted.
                                    DateTime dt = (DateTime)o;

                                    // We have valid data. Add to list.
                                    var newData = new WeightData
                                    {
                                        VisitDate = dt,
                                        Weight = d
                                    };

                                    dataList.Add(newData);
                                }
                            }
                        }
                    }

                    return dataList;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A data class for processing HVL information for a given client.
    /// </summary>
    class HVLData
    {
        /// <summary>
        /// Points come from tblTests rows whose TestTypeID is VRL.
        /// </summary>
        const String TARGET_TABLE = "tblTests";
        const String TEST_DATE_COLUMN_NAME = "TestDate";
        const String TEST_TYPE_ID_COLUMN_NAME = "TestTypeID";
        const String RESULT_NUMERIC_COLUMN_NAME = "ResultNumeric";

        const String VRL = "VRL";

        public DateTime TestDate { get; set; }
        public Double Result { get; set; }

        /// <summary>
        /// Returns null when tblTests is absent or lacks any of the three columns; otherwise
        /// returns a list, possibly empty, of rows with a parseable numeric result and a test date.
        /// </summary>
        public static List<HVLData> GetData(DataSet dataSet)
        {
            foreach (DataTable dataTable in dataSet.Tables)
            {
                if (dataTable.TableName.Equals(TARGET_TABLE, StringComparison.InvariantCultureIgnoreCase))
                {

                    if (!dataTable.Columns.Contains(TEST_DATE_COLUMN_NAME)) return null;
                    if (!dataTable.Columns.Contains(TEST_TYPE_ID_COLUMN_NAME)) return null;
                    if (!dataTable.Columns.Contains(RESULT_NUMERIC_COLUMN_NAME)) return null;

                    List<HVLData> dataList = new List<HVLData>();
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        Object o = dataRow[TEST_TYPE_ID_COLUMN_NAME];
                        if (o != null && o != DBNull.Value)
                        {
                            String s = o.ToString();
                            // An exact, case-sensitive match with no trimming, so vrl, or VRL
                            // followed by a space, is skipped.
                            if (s == VRL)
                            {
                                o = dataRow[RESULT_NUMERIC_COLUMN_NAME];
                                if (o != null && o != DBNull.Value)
                                {
                                    Boolean success;
                                    Double d;

                                    // Parsed under the current culture, e.g. 1500 is kept while a
                                    // blank or text result drops the row.
                                    success = Double.TryParse(o.ToString(), out d);

                                    if (success)
                                    {
                                        o = dataRow[TEST_DATE_COLUMN_NAME];
                                        if (o != null && o != DBNull.Value)
                                        {
                                            // TestDate must hold DateTime values; any other type
                                            // throws here, and the error reaches
                                            // RunWorkerCompleted.
                                            DateTime dt = (DateTime)o;

                                            // We have valid data. Add to list.
                                            var newData = new HVLData
                                            {
                                                TestDate = dt,
                                                Result = d
                                            };

                                            dataList.Add(newData);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return dataList;
                }
            }

            return null;
        }
    }
}
