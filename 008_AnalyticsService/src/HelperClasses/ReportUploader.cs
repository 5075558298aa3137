/*
 * Uploads a zipped report archive and its JSON header file to the remote quick-upload endpoint.
 * After a failed attempt it retries every five seconds through a timer. UploadReports starts the
 * first attempt, because the constructors do not start the timer. On success both files are
 * deleted, a progress file records completion and ReportUploaded is raised.
 */
using CoreComponents.Logging;
using CoreComponents.Models;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Timers;
using UIComponents.HelperClasses;
using static DataModels.FileType;
using Newtonsoft.Json;
using Analytics.Service.Models;

namespace Analytics.Service.HelperClasses
{
    public class ReportUploader
    {
        protected Logger logger;

        private GlobalConfigurations _globalConfigurations;
        private const string RESOURCE_QUICK_UPLOAD = "/Resources/QuickUploadGateWay";
        private string baseServiceUrl;
        public event EventHandler ReportUploaded;
        private Timer _timer;
        private string _reportPath;
        private string _hfrCode;
        private void OnReportUploaded()
        {
            ReportUploaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The archive path is the app data folder plus the HFR code and ".zip", for example a code
        /// of 123 gives "&lt;data folder&gt;/123.zip".
        /// </summary>
        public ReportUploader(string hfrCode, GlobalConfigurations globalConfigurations)
        {
            _hfrCode = hfrCode;
            string filePath = Path.Combine(GenericTools.GetAppOptimizedDataFolder(), hfrCode + ".zip");
            InitializeUploader(filePath, globalConfigurations);
        }
        private void InitializeUploader(string reportPath, GlobalConfigurations globalConfigurations)
        {
            _reportPath = reportPath;
            _timer = new Timer();
            _timer.Elapsed += _timer_Elapsed;
            // The interval is in milliseconds. UploadReports stops the timer on entry, so attempts
            // never overlap even though the timer repeats.
            _timer.Interval = 5000; //5 seconds
            logger = new Logger(nameof(ReportUploader));
            _globalConfigurations = globalConfigurations;
            this.baseServiceUrl = $"{globalConfigurations.RemoteServerAddress}/{globalConfigurations.RemoteApplicationName}";
        }

        /// <summary>
        /// Takes the archive path directly; the HFR code used in log messages is the file name
        /// without extension.
        /// </summary>
        public ReportUploader(string reportPath, GlobalConfigurations globalConfigurations, bool existingReport)
        {
                _hfrCode = Path.GetFileNameWithoutExtension(reportPath);
                InitializeUploader(reportPath, globalConfigurations);
        }
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UploadReports();
        }

        public void UploadReports()
        {
            // Stopping first keeps the timer from firing again while this attempt is still
            // running.
            _timer.Stop();
            // True means the upload succeeded and the files are gone, so the timer stays stopped.
            // False restarts it, and the next attempt comes five seconds later.
            if (TryUploadReportsOrRestart())
            {                
                OnReportUploaded();
            }
            else
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// An exception is logged and the timer restarted before it is rethrown, so retries
        /// continue even though the else branch in UploadReports never runs; a direct caller still
        /// receives the exception.
        /// </summary>
        private bool TryUploadReportsOrRestart()
        {
            try
            {
                return TryUploadReports();
            }
            catch (Exception ex)
            {
                logger.Warning($"{_hfrCode}: Failed to submit reports: {ex.Message}");
                _timer.Start();
                throw;
            }
        }

        private bool TryUploadReports()
        {
            // Writes step 1 of 2 to the session progress file before the archive is read, so the
            // message appears even if reading then fails.
            String ProgressFile = Path.Combine(GenericTools.GetSessionFolder(), "progress");
            AutomaticReportManager.ReportGenerationProgress progress = new AutomaticReportManager.ReportGenerationProgress { taskIndex = 1, totalTasks = 2, progressMessage = "Submitting reports. Please wait..." };
            ProgressFileReader.WriteFile(ProgressFile, JsonConvert.SerializeObject(progress));
            // The archive must exist; a missing file throws here and the attempt is retried.
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(_reportPath)))
            {
                byte[] archiveBytes = stream.ToArray();
                string serviceUrl = baseServiceUrl + RESOURCE_QUICK_UPLOAD;
                //upload header
                String th = _reportPath.Replace(".zip", ".json");
                UploadHeader Header = JsonConvert.DeserializeObject<UploadHeader>(File.ReadAllText(th));

                // The interpolation inserts the literal 0, giving for example
                // "...QuickUploadGateWay?routineTaskId=0&hfrCode=123".
                serviceUrl = $"{serviceUrl}?routineTaskId={0}&hfrCode={Header.HFRCode}";
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("TELBEZO2-Version", Header.TELBEZO2Version.ToString());
                headers.Add("DAC-Version", Header.DACVersion);
                headers.Add("HFRCode", Header.HFRCode);

                String contentType = JSONFormat.MimeType;
                var result = ServerRequest.Post(serviceUrl, archiveBytes, ZipArchive.MimeType, contentType, false, headers);
                // Both files are deleted only on success, so a later attempt cannot resend an
                // archive that has already been accepted.
                if (result.Status == WebExceptionStatus.Success)
                {
                    if (File.Exists(_reportPath))
                        File.Delete(_reportPath);
                    if (File.Exists(th))
                        File.Delete(th);
                    logger.Success($"{Header.HFRCode}: Submitted reports successfully");
                    progress.taskIndex = 2;
                    progress.totalTasks = 2;
                    progress.progressMessage = "Submitted reports successfully";
                    ProgressFileReader.WriteFile(ProgressFile, JsonConvert.SerializeObject(progress));
                    return true;
                }
                else if (result.StatusCode != null)
                {
                    if (result.StatusCode.Value == HttpStatusCode.NotImplemented)
                    {
                        logger.Warning($"{Header.HFRCode}: Failed to submit  reports");
                    }
                }
            }

            return false;
        }
    }
}
