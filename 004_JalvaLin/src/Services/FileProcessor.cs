/*
 * Polls the database for report submissions with status Pending, handles each file in order of
 * receipt, and records the outcome on the submission row. ProcessFiles sets the shared submission
 * field before calling Process. Process loads the file into reportResult, extracting it first when
 * it is zipped, passes the parsed sections to a series of ReportDestinationProcessor subclasses,
 * and then runs a synchronisation stored procedure. On success the source file is deleted and the
 * row is marked Processed. On any failure, including a row-count mismatch signalled by
 * PartialRecordsUpdatedException, the file is moved to the failure folder and the row is marked
 * Failed, and the caller's SaveChanges persists these changes.
 */
using CoreComponents.Logging;
using JalvaLin.Properties;
using DataModels.Databases;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.ETL;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using UIComponents.HelperClasses;

namespace JalvaLin.Services
{
    /// <summary>
    /// Signals that a table-valued insert procedure reported a different number of rows than were
    /// sent. ProcessFiles catches it to mark the submission Failed and logs it at Info level, not
    /// as an error.
    /// </summary>
    public class PartialRecordsUpdatedException : Exception
    {
    }

    public class FileProcessor
    {
        private Logger logger;

        /// <summary>
        /// Both fields hold per-submission state shared by ProcessFiles, Process and the
        /// finalizers. They are overwritten for each record, so one instance handles one submission
        /// at a time.
        /// </summary>
        private PeriodReportResult reportResult = null;
        private ReportSubmission submission = null;

        public FileProcessor()
        {
            logger = new Logger("FileProcessor");
        }

        /// <summary>
        /// Runs forever: it polls pending submissions oldest first, processes each, then sleeps.
        /// Any exception that escapes the loop is logged and the loop starts again after the
        /// configured gap between runs.
        /// </summary>
        public void ProcessFiles()
        {
            // The outer loop restarts polling after any exception that escapes the inner loop,
            // such as a database failure during the query or an unparsable sleep setting.
            while (true)
            {
                try
                {
                    while (true)
                    {
                        // A fresh context is created for each polling pass. The records it loads
                        // stay tracked, so status changes made on them are written by the
                        // SaveChanges calls below, including changes the finalizers make through
                        // the submission field.
                        using (var dbContext = new DACDbContext())
                        {
                            var reportSubmissions = dbContext.ReportSubmissions
                                                                          .Where(a => a.FileStatus == "Pending")
                                                                          .OrderBy(a => a.DateReceived)
                                                                          .ToList();

                            foreach (var record in reportSubmissions)
                            {
                                logger.Info(record.Facility + "-" + record.HFRCode + " found for processing");

                                // A row whose file is gone is marked File Not Found and is not
                                // picked up again, because only Pending rows are queried.
                                if (File.Exists(record.FilePath))
                                {
                                    try
                                    {
                                        // The Processing status and start time are saved before
                                        // the work begins, so the row is no longer Pending while
                                        // the work runs. TimeStartedProcessing is also the value
                                        // the success finalizer subtracts from.
                                        record.FileStatus = "Processing";
                                        record.TimeStartedProcessing = DateTime.Now;
                                        record.ErrorMessage = string.Empty;

                                        dbContext.SaveChanges();

                                        submission = record;
                                        try
                                        {
                                            logger.Info(submission.Facility + "-" + submission.HFRCode + "  processing started");

                                            Process();

                                            FinalizeFileProcessingSucess();
                                            logger.Info(submission.Facility + "-" + submission.HFRCode + "  processing Ended");
                                        }
                                        catch (PartialRecordsUpdatedException)
                                        {
                                            logger.Info(submission.Facility + "-" + submission.HFRCode + "  partial processing detected , processing halted");
                                            FinalizeFileProcessingFailure();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string error = GenericTools.ExceptionDetails(ex, true);
                                        logger.Error(error);
                                        record.ErrorMessage = error;
                                        submission = record;
                                        FinalizeFileProcessingFailure();
                                    }

                                    // Persists whichever final status, end time, error text and
                                    // moved file path the finalizers set on the record.
                                    dbContext.SaveChanges();
                                }
                                else
                                {
                                    record.FileStatus = "File Not Found";
                                    dbContext.SaveChanges();
                                }

                                // The pause follows every record, including ones whose file was
                                // missing. The setting is in seconds, so a value of 5 gives
                                // Thread.Sleep(5000).
                                int gapForProcessBetWeenFiles = int.Parse(ConfigurationManager.AppSettings["BetweenFileProcessingBreak"]);
                                Thread.Sleep(gapForProcessBetWeenFiles * 1000 /*in seconds*/);
                            }
                        }
                        int gapForProcessBetWeenRuns = int.Parse(ConfigurationManager.AppSettings["BetweenRunningProcessingBreak"]);
                        Thread.Sleep(gapForProcessBetWeenRuns * 1000 /*in seconds*/);
                    }
                }
                catch (Exception ex)
                {
                    string error = GenericTools.ExceptionDetails(ex, true);
                    logger.Fatal(error);

                    // If the setting is absent or not an integer, the loop restarts with no delay.
                    int retryDelay;
                    if (int.TryParse(ConfigurationManager.AppSettings["BetweenRunningProcessingBreak"], out retryDelay))
                        Thread.Sleep(retryDelay * 1000 /*in seconds*/);
                }
            }
        }

        /// <summary>
        /// Marks the tracked submission Processed, clears earlier remarks and errors, and deletes
        /// the source file. The elapsed time is measured from the start time set in ProcessFiles: a
        /// start at 10:00:00 and an end at 10:00:42.5 logs 42.5 seconds.
        /// </summary>
        private void FinalizeFileProcessingSucess()
        {
            submission.TimeEndedProcessing = DateTime.Now;
            submission.FileStatus = "Processed";
            submission.Remarks = string.Empty;
            submission.ErrorMessage = string.Empty;
            if (File.Exists(submission.FilePath)) File.Delete(submission.FilePath);

            var secondsUsed = (submission.TimeEndedProcessing.Value - submission.TimeStartedProcessing.Value).TotalSeconds;

            logger.Info(String.Format("{0}-{1} processing success , timeused {2} Seconds", submission.Facility, submission.HFRCode, secondsUsed));
        }

        /// <summary>
        /// Picks a path in destinationDirectory that no existing file uses. If report.zip is
        /// already there, it tries report_1.zip and then report_2.zip, each time appending the
        /// counter to the original base name rather than stacking suffixes.
        /// </summary>
        private string GetDestinationFilePath(string sourceFileName, string destinationDirectory)
        {
            // Extract the file name from the source file path
            string fileName = Path.GetFileName(sourceFileName);

            // Create the destination file path
            string destinationFilePath = Path.Combine(destinationDirectory, fileName);

            // Check if the file already exists in the destination directory
            int counter = 1;
            while (File.Exists(destinationFilePath))
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                destinationFilePath = Path.Combine(destinationDirectory, fileNameWithoutExtension + "_" + counter.ToString() + Path.GetExtension(fileName));
                counter++;
            }

            return destinationFilePath;
        }

        /// <summary>
        /// Status and end time are set first, so they are kept even if the move below throws. Any
        /// exception here, including a missing reportFailureProcessingFolder setting, is logged as
        /// fatal and not rethrown, and FilePath then stays unchanged.
        /// </summary>
        private void FinalizeFileProcessingFailure()
        {
            try
            {
                submission.TimeEndedProcessing = DateTime.Now;
                submission.FileStatus = "Failed";

                string destinationDirectory = ConfigurationManager.AppSettings["reportFailureProcessingFolder"].ToString();
                string fileName = Path.GetFileName(submission.FilePath);
                string destinationFilePath = GetDestinationFilePath(fileName, destinationDirectory);

                File.Move(submission.FilePath, destinationFilePath);
                // Points the row at the moved file, so the saved record shows where the failed
                // file now is.
                submission.FilePath = destinationFilePath;

                logger.Info(submission.Facility + "-" + submission.HFRCode + " processing failure");
            }
            catch (Exception ex)
            {
                string error = GenericTools.ExceptionDetails(ex, true);
                logger.Fatal(error);
            }
        }

        /// <summary>
        /// Unlike the other sections, the CQI processor receives only the DAC context. The records
        /// are cast to IQuickData so that the shared table-valued insert path can build its columns
        /// from them.
        /// </summary>
        private void ProcessCQI(DACDbContext db)
        {
            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing cqi");
            var processor = new CQI_ReportDestinationProcessor(submission, db);
            processor.Process(reportResult.CQIDatas.Select(a => (IQuickData)a).ToList(), "InsertQuickCQIData", "xtypeQuickCQIDatas");
        }

        private void ProcessETL(DACDbContext db, DATIMExchangeDbContext exchangeDbContext)
        {
            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing ETL");
            var processor = new ETL_ReportDestinationProcessor(submission, db, exchangeDbContext);
            processor.Process(reportResult.ETLDynamicReports, reportResult.OriginalDataSet);
        }

        private void ProcessNonCQI(DACDbContext db, DATIMExchangeDbContext exchangeDbContext)
        {
            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing non cqi");
            var processor = new DatimeExchange_ReportDestinationProcessor(submission, db, exchangeDbContext);
            processor.Process(reportResult.NonCQIDatas.Select(a => (IQuickData)a).ToList(), "InsertNonCQIDatas", "xTypeNonCQIDatas");
        }

        /// <summary>
        /// Runs six PMTCT datasets through one processor instance. Each Process call resets the
        /// procedure name, the parameter name and the data table, and an exception from one dataset
        /// stops all the datasets after it.
        /// </summary>
        private void ProcessPMTC(DACDbContext db, DATIMExchangeDbContext exchangeDbContext)
        {
            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct reports");
            var processor = new DatimeExchange_ReportDestinationProcessor(submission, db, exchangeDbContext);

            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct FinalOutcomesHEI24MonthsAfterBirth");
            processor.Process(reportResult.FinalOutcomesHEI24MonthsAfterBirths.Select(a => (IQuickData)a).ToList(), "InsertFinalOutcomesHEI24MonthsAfterBirths", "xTypeFinalOutcomesHEI24MonthsAfterBirths");

            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct WomenDeliveredToHEIRegistrations");
            processor.Process(reportResult.WomenDeliveredToHEIRegistrations.Select(a => (IQuickData)a).ToList(), "InsertWomenDeliveredToHEIRegistrations", "xTypeWomenDeliveredToHEIRegistrations");

            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct DBSCollection12Months");
            processor.Process(reportResult.DBSCollection12Months.Select(a => (IQuickData)a).ToList(), "InsertDBSCollection12Months", "xTypeDBSCollection12Months");

            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct DBSCollection24Months");
            processor.Process(reportResult.DBSCollection24Months.Select(a => (IQuickData)a).ToList(), "InsertDBSCollection24Months", "xTypeDBSCollection24Months");

            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct DBSCollection2Months");
            processor.Process(reportResult.DBSCollection2Months.Select(a => (IQuickData)a).ToList(), "InsertDBSCollection2Months", "xTypeDBSCollection2Months");

            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing pmtct DBSSampleCollectionToResultsReturns");
            processor.Process(reportResult.DBSSampleCollectionToResultsReturns.Select(a => (IQuickData)a).ToList(), "InsertDBSSampleCollectionToResultsReturns", "xtypeDBSSampleCollectionToResultsReturns");

            logger.Info(submission.Facility + "-" + submission.HFRCode + " finished processing pmtct reports");
        }

        protected string GetConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
        }

        /// <summary>
        /// Calls sp_SynchronizeData for the facility's HFR code with a command timeout of 0,
        /// meaning no time limit. Errors are logged and swallowed, so a failure here does not mark
        /// the submission Failed.
        /// </summary>
        private void RunPostProcessingStoredProcedure(string hfr_Code)
        {
            try
            {
                using (var connection = new SqlConnection(this.GetConnectionString()))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "[dbo].[sp_SynchronizeData]";

                        var queryParameter1 = new SqlParameter();
                        queryParameter1.ParameterName = "@Facility_Hfr_Code";
                        queryParameter1.SqlDbType = SqlDbType.NVarChar;
                        queryParameter1.Value = hfr_Code;

                        command.Parameters.Add(queryParameter1);
                        SqlParameter parameter = command.Parameters.Add("return", SqlDbType.Int);
                        parameter.Direction = ParameterDirection.ReturnValue;

                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                        int returnCode = (int)parameter.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error in running post processing stored procedure " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Extracts the whole archive into a new, uniquely named folder under the system temp path.
        /// It expects the result file inside that folder to be named after the submission's HFR
        /// code; an HFR code of 12345 gives 12345.xml in that folder.
        /// </summary>
        private string ExtractAndGetResultFilePath(string zippedfilePath, ReportSubmission reportSubmission)
        {
            //create temporary folder
            string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            //extract to it
            ZipFile.ExtractToDirectory(zippedfilePath, tempFolder);

            return Path.Combine(tempFolder, reportSubmission.HFRCode + ".xml");
        }

        /// <summary>
        /// Each table in the generic dynamic report set goes through the processor's
        /// DynamicDataTable overload, which saves once per table.
        /// </summary>
        private void ProcessGenericData(DACDbContext db, DATIMExchangeDbContext exchangeDbContext)
        {
            logger.Info(submission.Facility + "-" + submission.HFRCode + " processing generic data");
            var processor = new Generic_ReportDestinationProcessor(submission, db, exchangeDbContext);

            foreach (DynamicDataTable dataTable in reportResult.GenericDynamicReports.Tables)
                processor.Process(dataTable);
        }

        /// <summary>
        /// Both contexts are opened once and shared by every destination processor for this
        /// submission. The sections run in a fixed order and any exception stops the rest, so a
        /// failure in CQI leaves the later sections and the synchronisation procedure unrun for
        /// that file.
        /// </summary>
        private void Process()
        {
            using (var db = new DACDbContext())
            {
                using (var exchangeDbContext = new DATIMExchangeDbContext())
                {
                    var resultFilePath = submission.FilePath;
                    // The check is case-sensitive, so only a lowercase .zip suffix triggers
                    // extraction; any other path is read directly.
                    if (resultFilePath.EndsWith(".zip"))
                        resultFilePath = ExtractAndGetResultFilePath(resultFilePath, submission);

                    // reportResult is stored in the field because every Process helper below reads
                    // its sections from it.
                    reportResult = PeriodReportResult.GetResultFromDataSet(resultFilePath);

                    ProcessGenericData(db, exchangeDbContext);
                    ProcessCQI(db);
                    ProcessNonCQI(db, exchangeDbContext);
                    ProcessPMTC(db, exchangeDbContext);
                    ProcessETL(db, exchangeDbContext);
                    RunPostProcessingStoredProcedure(submission.HFRCode);
                }
            }
        }
    }
}
