/*
 * Serves report requests dropped as JSON files into the app's weekly report folder. Run clears the
 * folder, starts a FileSystemWatcher on it, then blocks its thread. Each created .json file is
 * handled under a lock. A facility name request produces a name file; anything else is read as a
 * WeeklyReport whose queries fill a DataSet, saved as .schema and .xml files beside the request.
 * The request file is deleted afterwards in every case.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using CoreComponents.Logging;
using UIComponents.HelperClasses.UI_DACService_Interaction.Models;
using UIComponents.HelperClasses.UI_DACService_Interaction.Reports;

namespace UIComponents.HelperClasses.UI_DACService_Interaction
{
    public class ServiceQueryProcessor
    {
        /// <summary>
        /// The single instance, created lazily by Instance.
        /// </summary>
        static ServiceQueryProcessor _instance = null;
        Logger logger = null;
        FileSystemWatcher _reportRequestFileSystemWatcher = null;
        /// <summary>
        /// Lock object that makes Created events, which can arrive on several threads, run one at a
        /// time.
        /// </summary>
        object _obj = new object();
        private void InitializeFileListeners()
        {
            _reportRequestFileSystemWatcher = new FileSystemWatcher(GenericTools.GetAppWeeklyReportFolder());
            _reportRequestFileSystemWatcher.Created += _reportRequestFileSystemWatcher_Created;
            // Only .json creations raise the handler, so the .schema and .xml outputs written to
            // this folder do not trigger it again; subfolders are not watched.
            _reportRequestFileSystemWatcher.Filter = "*.json";

            _reportRequestFileSystemWatcher.EnableRaisingEvents = true;
        }
        
        ServiceQueryProcessor()
        {
            logger = new Logger("ServiceQueryProcessor");
        }

        private void _reportRequestFileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            lock(_obj)
            {
                // The file may already be gone by the time the lock is taken.
                if (!File.Exists(e.FullPath))
                    return;
                GenericTools.WaitForFileToBeUnlocked(e.FullPath);
                try
                {
                    // A path containing facilityName.json is a facility name request; the return
                    // still runs the finally below, so that file is deleted too.
                    if (e.FullPath.Contains("facilityName.json"))
                    {
                        GetFacilityName();
                        return;
                    }
                    string json = File.ReadAllText(e.FullPath);
                    WeeklyReport weeklyReport = Newtonsoft.Json.JsonConvert.DeserializeObject<WeeklyReport>(json);
                    DataSet dataSet = new DataSet(weeklyReport.QueryName);

                    foreach (QueryRequest qr in weeklyReport.Requests)
                    {
                        using (SqlConnection conn = new SqlConnection(qr.ConnectionString))
                        {
                            conn.Open();
                            SqlCommand command = conn.CreateCommand();

                            foreach (QueryParameter p in qr.Parameters)
                                command.Parameters.AddWithValue(p.ParameterName, p.Value);


                            command.CommandText = qr.CommandText;
                            // Each result table is named by CommandName. Two requests with the
                            // same name make Tables.Add throw, and the whole report is lost,
                            // because output is written only after every query has run.
                            DataTable table = new DataTable(qr.CommandName);
                            table.Load(command.ExecuteReader());
                            dataSet.Tables.Add(table);
                        }
                    }
                    dataSet.WriteXmlSchema(Path.Combine(GenericTools.GetAppWeeklyReportFolder(), weeklyReport.QueryName + ".schema"));
                    dataSet.WriteXml(Path.Combine(GenericTools.GetAppWeeklyReportFolder(), weeklyReport.QueryName + ".xml"));

                }
                catch (Exception exc)
                {
                    string exceptionDetails = GenericTools.ExceptionDetails(exc, true);
                    logger.Error(exceptionDetails);
                }
                finally
                {
                    // Runs on success, on failure and for the facility name case alike, so no
                    // request file is handled twice.
                    File.Delete(e.FullPath);
                }
            }
        }

        private void GetFacilityName()
        {
            using(SqlConnection conn = new SqlConnection(GenericTools.GetTELBEZO14SourceConnectionString()))
            {
                conn.Open();
                bool isNumberOfRowsToPreload = false;
                bool isDatasetValid = false;
                var set = UIComponents.Models.Dataset.GetDataset(conn, GenericTools.GetTELBEZO14SourceConnectionString(), string.Empty,
                    UIComponents.Models.DatasetType.FACILITY_RAW_LINKED_DATASET_FROM_SQL_SERVER, out isNumberOfRowsToPreload, isDatasetValid);
                // Writes the facility name as plain text, even though the extension is .xml.
                File.WriteAllText(Path.Combine(GenericTools.GetAppWeeklyReportFolder(), "facilityName.xml"), set.FacilityName);
            }
        }

        public static ServiceQueryProcessor Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ServiceQueryProcessor();
                return _instance;
            }
        }

        public void Run()
        {
            ManualResetEvent exitEvent = new ManualResetEvent(false);
            // Deletes every file already in the folder, whether request or output, before watching
            // starts; a file that cannot be removed is logged and skipped.
            foreach (string file in Directory.GetFiles(GenericTools.GetAppWeeklyReportFolder()))
            {

                try
                {
                    GenericTools.WaitForFileToBeUnlocked(file);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    string exceptionDetails = GenericTools.ExceptionDetails(ex, true);
                    logger.Error(exceptionDetails);
                }
            }
            InitializeFileListeners();
            // The event is local and never set, so Run does not return; the watcher keeps handling
            // requests on other threads.
            exitEvent.WaitOne();
        }

    }
}
