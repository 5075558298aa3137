/*
 * Runs a weekly report by trading files with an outside process: requests are written as JSON into
 * the weekly report folder, and a FileSystemWatcher reacts to XML results that appear there. The
 * chain starts in the constructor, which writes a database-exists request. A positive answer leads
 * to a facility-name request. That result builds the ReportViewer from the "etl_weekly_report"
 * definition and asks for the week list. The week list fills the combo box, and choosing a week
 * writes one query per report DataSet. Each result is handled on the WPF dispatcher under a shared
 * lock, picked by a substring of its path, and then deleted.
 */
using CoreComponents.Logging;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.UI_DACService_Interaction.Models;
using UIComponents.HelperClasses.UI_DACService_Interaction.Reports;
using UIComponents.Models;

namespace UIComponents.Components
{
    /// <summary>
    /// Event data for ReportProcessingError, built by OnReportProcessingError with the message to
    /// show.
    /// </summary>
    public class ReportProcessingError : EventArgs
    {
        public string Text { get; set; }
    }

    public partial class WeeklyReportViewer : System.Windows.Forms.UserControl
    {
        private Logger logger = null;
        private string _facilityname = string.Empty;
        /// <summary>
        /// Lock object that makes the watcher's result handlers run one at a time.
        /// </summary>
        private object _obj = new object();
        /// <summary>
        /// Set by ProcessDatabaseExists. LoadData and ShowDataBaseMissingMessage read it to decide
        /// whether a report can be requested.
        /// </summary>
        private bool _databaseExists = false;
        private FileSystemWatcher _reportRequestResultfileSystemWatcher;
        private ctrlReportViewer _ctrlReportViewer;
        /// <summary>
        /// Stays null until InitializeReportViewer runs after the facility name result arrives; a
        /// new viewer is created on each such call.
        /// </summary>
        private ReportViewer reportViewer = null;
        /// <summary>
        /// Filled from the week-list result in ProcessHeaderResults and bound to the combo box as
        /// its DataSource.
        /// </summary>
        List<WeeklyReportParameter> weeklyReportParameters = new List<WeeklyReportParameter>();
        /// <summary>
        /// Parsed copy of the report definition, used to list its DataSet elements by local name,
        /// ignoring the namespace.
        /// </summary>
        System.Xml.Linq.XDocument xmlDocument = null;

        /// <summary>
        /// Reads a result into a DataSet from two sibling files. The schema path replaces every
        /// "xml" in the whole path, so "C:\r\weekly.xml" becomes "C:\r\weekly.schema". The schema
        /// is loaded first so columns get their declared types; without it ReadXml would infer
        /// string columns and the DateTime casts in ProcessHeaderResults would fail.
        /// </summary>
        private System.Data.DataSet GetDataSet(string filePath)
        {
            GenericTools.WaitForFileToBeUnlocked(filePath);
            string xmlSchemafilePath = filePath.Replace("xml", "schema");
            System.Data.DataSet data = new System.Data.DataSet();
            data.ReadXmlSchema(xmlSchemafilePath);
            data.ReadXml(filePath);
            return data;
        }

        /// <summary>
        /// Cancels any page change that did not come from a bookmark or the four toolbar paging
        /// buttons, using the captured fromToolbar flag. Each allowed navigation sets the flag, and
        /// the PageNavigation handler clears it for the next event.
        /// </summary>
        public void DisableWheelNavigation(ReportViewer reportViewer)
        {
            bool fromToolbar = false;
            reportViewer.BookmarkNavigation += (a, e) =>
            {
                fromToolbar = true;
            };
            reportViewer.PageNavigation += (obj, ea) =>
            {
                if (fromToolbar)
                    fromToolbar = false;
                else
                    ea.Cancel = true;
            };

            // Matched against ToolStripButton.Name inside the viewer's own toolbar.
            string[] buttons = { "firstPage", "previousPage", "nextPage", "lastPage" };
            // First() throws if the viewer holds no ToolStrip named "toolStrip1".
            var toolstrip = reportViewer.Controls.Find("toolStrip1", true).OfType<ToolStrip>().First();
            toolstrip.Items
              .OfType<ToolStripButton>()
              .Where(button => buttons.Contains(button.Name))
              .ToList().ForEach((ToolStripButton item) =>
              {
                  // remove built-in handler
                  var evt = item.GetType().GetEvent("Click");
                  var remove = evt.GetRemoveMethod();
                  // Removing an event handler needs an equal delegate, meaning the same target and
                  // method, so this builds one bound to the toolbar's parent and its
                  // "OnPageNavButtonClick" method.
                  var del = Delegate.CreateDelegate(evt.EventHandlerType, toolstrip.Parent, "OnPageNavButtonClick");
                  remove.Invoke(item, new object[] { del });

                  // my own click handler!
                  item.Click += (obj, ev) =>
                  {
                      // Looks up the viewer's non-public OnPageNavigation instance method by
                      // reflection, because the replacement handler has no public call for it.
                      var onPageNavigation = toolstrip.Parent.GetType().GetMethod("OnPageNavigation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                      Action<int> trigger = i =>
                      {
                          fromToolbar = true;
                          onPageNavigation.Invoke(toolstrip.Parent, new object[] { i });
                      };
                      // Page targets are worked out from CurrentPage. On page 4, previous asks for
                      // 3 and next asks for 5.
                      if (item.Name == "firstPage")
                          // first page
                          trigger(1);
                      else if (item.Name == "previousPage")
                          // previous page
                          trigger(reportViewer.CurrentPage - 1);
                      else if (item.Name == "nextPage")
                          // next page
                          trigger(reportViewer.CurrentPage + 1);
                      else if (item.Name == "lastPage")
                      {
                          // last page
                          var totalpages = reportViewer.GetTotalPages(out PageCountMode mode);
                          // When the page count is only an estimate, int.MaxValue is passed
                          // instead of the estimated total.
                          if (mode != PageCountMode.Actual)
                              trigger(int.MaxValue);
                          else
                              trigger(totalpages);
                      }
                  };
              });
        }

        /// <summary>
        /// Only sends the database-exists request; the answer comes back later through the watcher
        /// and ProcessDatabaseExists.
        /// </summary>
        public void ValidateReport()
        {
            CheckIfDatabaseExists();
        }

        /// <summary>
        /// Shows the error in the host WPF control and collapses the weekly report area. Does
        /// nothing once the database has been found.
        /// </summary>
        private void ShowDataBaseMissingMessage()
        {
            if (!_databaseExists)
            {
                _ctrlReportViewer.lblError.Content = "There is no report database, please submit cqi reports then come to view weekly reports";
                _ctrlReportViewer.pnlError.Visibility = System.Windows.Visibility.Visible;
                _ctrlReportViewer.weeklyReportingControl.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True only when the loaded queries contain the "etl_weekly_report" key that
        /// InitializeReportViewer needs.
        /// </summary>
        public bool HasWeeklyReportQuery()
        {
            if (AnalyticsFileManager.GetQueries().ContainsKey("etl_weekly_report"))
                return true;
            return false;
        }

        /// <summary>
        /// Counts databases whose names match the LIKE pattern, and writes the request as
        /// databaseExist.json. The watcher filters on *.xml, so writing this .json file does not
        /// trigger the handler itself.
        /// </summary>
        private void CheckIfDatabaseExists()
        {
            QueryRequest queryRequest = new QueryRequest()
            {
                ConnectionString = GenericTools.GetSqlConnectionStringBuilderDefaultInstance().ToString(),
                CommandText = $"SELECT count(*) FROM [master].[sys].[databases]  where name like '%ctca_etl_analytics%'",
                CommandName = "databaseExist",
            };

            WeeklyReport weeklyReport = new WeeklyReport()
            {
                QueryName = "databaseExist",
                Requests = new List<QueryRequest>()
                {
                    queryRequest
                }
            };

            var json = System.IO.Path.Combine(GenericTools.GetAppWeeklyReportFolder(), "databaseExist.json");
            File.WriteAllText(json, Newtonsoft.Json.JsonConvert.SerializeObject(weeklyReport));
        }

        public event EventHandler<EventArgs> ReportProcessing;
        /// <summary>
        /// The handler is copied to a local first so that an unsubscribe between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        public void OnReportProcessing()
        {
            var handler = ReportProcessing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> ReportProcessingCompleted;
        public void OnReportProcessingCompleted()
        {
            var handler = ReportProcessingCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ReportProcessingError> ReportProcessingError;
        /// <summary>
        /// Wraps the text in ReportProcessingError event data. LoadData raises it when no database
        /// exists.
        /// </summary>
        public void OnReportProcessingError(string errorText)
        {
            var handler = this.ReportProcessingError;
            if (handler != null)
            {
                handler(this, new ReportProcessingError() { Text = errorText });
            }
        }

        /// <summary>
        /// Called only after ProcessDatabaseExists has found the database. The reply is routed by
        /// the "facilityName" substring.
        /// </summary>
        private void GetFacilityName()
        {
            QueryRequest queryRequest = new QueryRequest()
            {
                ConnectionString = GenericTools.GetSqlConnectionStringBuilderDefaultInstance().ToString(),
                CommandText = $"",
                CommandName = "facilityName",
            };
            string file = System.IO.Path.Combine(GenericTools.GetAppWeeklyReportFolder(), "facilityName.json");

            WeeklyReport weeklyReport = new WeeklyReport()
            {
                QueryName = "facilityName",
                Requests = new List<QueryRequest>()
                {
                    queryRequest
                }
            };

            File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(weeklyReport));
        }

        /// <summary>
        /// The Created handler is attached before EnableRaisingEvents, so the first result cannot
        /// arrive unhandled.
        /// </summary>
        private void InitializeFileListeners()
        {
            _reportRequestResultfileSystemWatcher = new FileSystemWatcher(GenericTools.GetAppWeeklyReportFolder());
            _reportRequestResultfileSystemWatcher.Created += _reportRequestResultfileSystemWatcher_Created;
            _reportRequestResultfileSystemWatcher.Filter = "*.xml";
            _reportRequestResultfileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Binds each result table as a report data source named after its table, after clearing
        /// the previous week's sources. Any DataSet in the definition with no matching table gets
        /// an empty DataTable. For example, if the definition has A, B and weekly_periods and the
        /// result holds only A, then B and weekly_periods are bound empty. Needs xmlDocument, which
        /// InitializeReportViewer sets.
        /// </summary>
        private void ProcessBodyResults(string path)
        {
            if (!File.Exists(path)) return;
            var data = GetDataSet(path);
            reportViewer.LocalReport.DataSources.Clear();
            var names = new List<string>();
            foreach (System.Data.DataTable table in data.Tables)
            {
                names.Add(table.TableName);
                reportViewer.LocalReport.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource(table.TableName, table));
            }
            // Takes each DataSet's name from its first attribute.
            var datas = xmlDocument.Descendants().Where(a => a.Name.LocalName == "DataSet").ToList();
            foreach (var item in datas.Where(a => a.Name.LocalName == "DataSet").ToList())
                if (!names.Contains(item.FirstAttribute.Value))
                    reportViewer.LocalReport.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource(item.FirstAttribute.Value,new System.Data.DataTable()));

            reportViewer.LocalReport.Refresh();
            reportViewer.RefreshReport();
            // Ends the processing cycle that RefreshReport started with OnReportProcessing.
            OnReportProcessingCompleted();
        }

        /// <summary>
        /// Runs on a watcher thread. It polls every second until the WPF Application exists, then
        /// runs the work on its dispatcher with a blocking Invoke, because the handlers touch UI
        /// controls.
        /// </summary>
        private void _reportRequestResultfileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            while (System.Windows.Application.Current == null)
            {
                Thread.Sleep(1000);
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                lock (_obj)
                {
                    try
                    {
                        GenericTools.WaitForFileToBeUnlocked(e.FullPath);
                        // Routing checks substrings of the full path in this order. Any file that
                        // matches none of the three names is treated as report body data.
                        if (e.FullPath.Contains("header"))
                            ProcessHeaderResults(e.FullPath);
                        else if (e.FullPath.Contains("facilityName"))
                            ProcessFacilityNameResult(e.FullPath);
                        else if (e.FullPath.Contains("databaseExist"))
                            ProcessDatabaseExists(e.FullPath);
                        else
                            ProcessBodyResults(e.FullPath);
                    }
                    catch (Exception eee)
                    {
                        // Errors are logged rather than rethrown, so one bad result does not stop
                        // the watcher.
                        var msg = GenericTools.ExceptionDetails(eee, true);
                        logger.Error(msg);
                    }
                    finally
                    {
                        // The result file is deleted whether processing worked or failed, so a
                        // failed result is not handled again.
                        if (File.Exists(e.FullPath))
                            File.Delete(e.FullPath);
                    }
                }
            }));
        }

        private void ProcessFacilityNameResult(string path)
        {
            if (!File.Exists(path)) return;
            GenericTools.WaitForFileToBeUnlocked(path);
            try
            {
                // The whole file text becomes the facility name, later passed to the report as the
                // FacilityName parameter.
                _facilityname = File.ReadAllText(path);
                InitializeReportViewer();
            }
            catch (Exception ex)
            {
                var msg = GenericTools.ExceptionDetails(ex, true);
                logger.Error(msg);
            }
        }

        /// <summary>
        /// Builds a new viewer and loads the definition from the "Sql" text of the
        /// "etl_weekly_report" query. If that query is missing, it returns before the viewer is
        /// added to the panel. It then asks for the week list using the CommandText of the DataSet
        /// named "weekly_periods".
        /// </summary>
        private void InitializeReportViewer()
        {
            try
            {
                reportViewer = new Microsoft.Reporting.WinForms.ReportViewer();
                DisableWheelNavigation(reportViewer);
                reportViewer.LocalReport.SubreportProcessing += LocalReport_SubreportProcessing;
                if (!AnalyticsFileManager.GetQueries().ContainsKey("etl_weekly_report"))
                    return;
                string xmlFile = AnalyticsFileManager.GetQueries()["etl_weekly_report"].Sql;
                using (var stream = new System.IO.MemoryStream(UTF8Encoding.UTF8.GetBytes(xmlFile)))
                {
                    reportViewer.LocalReport.LoadReportDefinition(stream);
                }
                reportViewer.Dock = DockStyle.Fill;
                pnlWeeklyPanel.Controls.Add(reportViewer);
                // The definition string is parsed again from a fresh stream, because the stream
                // above was used up by LoadReportDefinition.
                xmlDocument = System.Xml.Linq.XDocument.Load(new MemoryStream(UTF8Encoding.UTF8.GetBytes(xmlFile)));

                var datas = xmlDocument.Descendants().Where(a => a.Name.LocalName == "DataSet").ToList();
                var weekly_period = datas.Where(a => a.FirstAttribute.Value == "weekly_periods").FirstOrDefault();
                // If there is no "weekly_periods" DataSet, weekly_period is null here. The
                // exception that follows is caught below and logged, and no week list is
                // requested.
                var commandText = weekly_period.Descendants().Where(a => a.Name.LocalName == "CommandText").FirstOrDefault();
                var query = commandText.Value;

                QueryRequest queryRequest = new QueryRequest()
                {
                    ConnectionString = GenericTools.GetNonPeriodDatabaseConnectionString(),
                    CommandText = query,
                    CommandName = "weekly_periods" ,
                };
                string file = System.IO.Path.Combine(GenericTools.GetAppWeeklyReportFolder(), "weekly_periods.json");
                // Named "header" so its result goes to ProcessHeaderResults.
                WeeklyReport header_weeklyReport = new WeeklyReport()
                {
                    QueryName = "header",
                    Requests = new List<QueryRequest>()
                    {
                        queryRequest
                    }
                };
                File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(header_weeklyReport));
            }
            catch (Exception ex)
            {
                var msg = GenericTools.ExceptionDetails(ex, true);
                logger.Error(msg);
            }
        }

        /// <summary>
        /// Reads the schema and data directly, since the watcher handler has already waited for the
        /// file to unlock.
        /// </summary>
        private void ProcessDatabaseExists(string path)
        {
            if (!File.Exists(path)) return;

            var xmlSchemafilePath = path.Replace("xml", "schema");
            System.Data.DataSet data = new System.Data.DataSet();
            data.ReadXmlSchema(xmlSchemafilePath);
            data.ReadXml(path);
            // Each row overwrites the flag, so the last row decides: a count of "1" gives true and
            // "0" gives false. With no rows the flag keeps its old value. A value that is not a
            // number makes int.Parse throw, and the caller logs it.
            foreach (System.Data.DataRow item in data.Tables[0].Rows)
                _databaseExists = int.Parse(item[0].ToString()) > 0;
            ShowDataBaseMissingMessage();
            if (_databaseExists)
                GetFacilityName();
        }

        /// <summary>
        /// Expects columns in this order: 0 is the display text, 1 is the Monday dates string, 2 is
        /// the start DateTime and 3 is the end DateTime. DisplayMember "week_display" is set in the
        /// designer.
        /// </summary>
        private void ProcessHeaderResults(string path)
        {
            if (!File.Exists(path)) return;
            var data = GetDataSet(path);

            foreach (System.Data.DataRow item in data.Tables[0].Rows)
                weeklyReportParameters.Add(new WeeklyReportParameter() { StartDate = (DateTime)item[2], EndDate = (DateTime)item[3],week_display = item[0].ToString(),weekly_start_monday_day_dates = item[1].ToString() });
            cboWeeklyRangeComboBox.DataSource = weeklyReportParameters;
        }

        /// <summary>
        /// Deletes every file in the weekly report folder. A file that cannot be deleted is logged
        /// and skipped, and the rest are still removed.
        /// </summary>
        private void CleanExistingRequests()
        {
            foreach (var file in System.IO.Directory.GetFiles(GenericTools.GetAppWeeklyReportFolder()))
            {
                try
                {
                    GenericTools.WaitForFileToBeUnlocked(file);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    var msg = GenericTools.ExceptionDetails(ex, true);
                    logger.Error(msg);
                }
            }
        }

        /// <summary>
        /// Order matters here. The logger must exist before CleanExistingRequests can log. The
        /// watcher must run before ValidateReport writes its request so the result is not missed.
        /// _ctrlReportViewer must be set before a database-missing result can use it.
        /// </summary>
        public WeeklyReportViewer(ctrlReportViewer ctrlReportViewer)
        {
            InitializeComponent();
            logger = new Logger("WeeklyReportViewer");
            CleanExistingRequests();
            InitializeFileListeners();
            _ctrlReportViewer = ctrlReportViewer;
            ValidateReport();
        }

        private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
        {
        }

        private void WeeklyReportViewer_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raises ReportProcessing, sets the four report parameters and then requests data. The
        /// parameter names must match those in the report definition, and the dates use
        /// DateTime.ToString in the current culture. Completion is signalled later by
        /// ProcessBodyResults.
        /// </summary>
        private void RefreshReport(WeeklyReportParameter weeklyReportParameter)
        {
            OnReportProcessing();
            List<Microsoft.Reporting.WinForms.ReportParameter> reportParameters = new List<Microsoft.Reporting.WinForms.ReportParameter>();
            reportParameters.Add(new Microsoft.Reporting.WinForms.ReportParameter() { Name = "selected_week_start_date", Values = new System.Collections.Specialized.StringCollection() { weeklyReportParameter.StartDate.ToString() } });
            reportParameters.Add(new Microsoft.Reporting.WinForms.ReportParameter() { Name = "reporting_week", Values = new System.Collections.Specialized.StringCollection() { weeklyReportParameter.weekly_start_monday_day_dates } });
            reportParameters.Add(new Microsoft.Reporting.WinForms.ReportParameter() { Name = "selected_week_end_date", Values = new System.Collections.Specialized.StringCollection() { weeklyReportParameter.EndDate.ToString() } });
            reportParameters.Add(new Microsoft.Reporting.WinForms.ReportParameter() { Name = "FacilityName", Values = new System.Collections.Specialized.StringCollection() { _facilityname } });
            reportViewer.LocalReport.SetParameters(reportParameters);
            LoadData(weeklyReportParameter);
        }

        /// <summary>
        /// Uses the first listed week, and does nothing while the week list is empty.
        /// </summary>
        public void RefreshReport()
        {
            if (weeklyReportParameters.Count > 0)
                RefreshReport(weeklyReportParameters[0]);
        }

        private void LoadData(WeeklyReportParameter weeklyReportParameter)
        {
            if (!_databaseExists)
            {
                OnReportProcessingError("There is no report database, please submit cqi reports then come to view weekly reports");
            }
            else
            {
                WeeklyReport weeklyReport = new WeeklyReport() { QueryName = "request" };
                var datas = xmlDocument.Descendants().Where(a => a.Name.LocalName == "DataSet").ToList();
                foreach (var item in datas)
                {
                    string commandText = item.Descendants().Where(a => a.Name.LocalName == "CommandText").FirstOrDefault().Value;
                    QueryRequest queryRequest = new QueryRequest() { CommandText = commandText, ConnectionString = GenericTools.GetNonPeriodDatabaseConnectionString(), CommandName = item.FirstAttribute.Value };
                    queryRequest.Parameters.Add(new QueryParameter() { ParameterName = "@reporting_week", Value = weeklyReportParameter.weekly_start_monday_day_dates });
                    weeklyReport.Requests.Add(queryRequest);
                }
                var result = System.IO.Path.Combine(GenericTools.GetAppWeeklyReportFolder(), "weekly_report.json");
                File.WriteAllText(result, Newtonsoft.Json.JsonConvert.SerializeObject(weeklyReport));
            }
        }

        private void cboWeeklyRangeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores a null selection or any item that is not a WeeklyReportParameter.
            if (cboWeeklyRangeComboBox.SelectedItem is WeeklyReportParameter item)
            {
                RefreshReport(item);
            }
        }
    }
}
