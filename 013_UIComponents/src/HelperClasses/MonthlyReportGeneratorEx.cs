/*
 * Builds monthly facility reports by filling the "Facility Data" sheet of an embedded Excel
 * template with indicator values extracted per dataset, and can also run unattended to archive and
 * upload those values. In the automated path a one-shot timer fires Timer_Elapsed, which for each
 * dataset first posts pending MonthlyExtractedData rows to the remote server, then works out which
 * monthly periods still lack a row, creates a child generator per period, generates that period's
 * report, copies the extracted figures into a new row, saves it and uploads again. The timer is
 * restarted only when a pass ends, so passes run one after another. Interactive callers construct
 * with a period and call GenerateMonthlyReport to get workbook bytes. Every path writes through
 * FillMonthlyData, which also leaves the extracted figures in the targetData field for the caller
 * to read.
 */
using CoreComponents.Models;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using DataModels.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Timers;
using UIComponents.Models;
using UIComponents.Models.Configurations;

namespace UIComponents.HelperClasses
{
    public class MonthlyReportGeneratorEx : IDisposable
    {
        #region Indexes
        /// <summary>
        /// 1-based worksheet column where each section's first value goes; the section's later
        /// values fill the next columns, e.g. treatment initiation writes TX_NEW_M to 43, TX_NEW_F
        /// to 44 and TX_NEW_PEDS to 45.
        /// </summary>
        private const int TREATMENT_INITIATION_SECTION_INDEX = 43;
        private const int ART_INITIATION_SECTION_INDEX = 20;
        private const int ACTIVE_ART_CLIENTS_SECTION_INDEX = 23;
        private const int MOVEMENT_AND_EXIT_STATUS_SECTION_INDEX = 25;
        private const int PRESCRIPTION_STRATEGY_SECTION_INDEX = 28;
        private const int TB_IPT_SECTION_INDEX = 31;
        private const int VIRAL_LOAD_SECTION_INDEX = 34;
        private const int PMTCT_EID_SECTION_INDEX = 85;
        /// <summary>
        /// Linkage uses column 19 only, and the sections after it are packed into adjoining ranges
        /// (20-22, 23-24, 25-27, 28-30, 31-33, 34-36), so giving a section another value means
        /// moving the start of the next one.
        /// </summary>
        private const int LINKAGE_CASE_MANAGEMENT_SECTION_INDEX = 19;
        #endregion
        private const string TARGET_FACILITY_DATA_SHEET = "Facility Data";
        private const string TARGET_METADATA_SHEET = "Metadata";
        /// <summary>
        /// Row where facility rows start, both when rows are written in dataset order and when the
        /// template's DATIM ids are scanned in column 8.
        /// </summary>
        private const int FIRST_DATA_ROW = 5;
        private const string MISSING_TARGET_DATASET = "Missing Target Datasets";
        private const string LOG_FILENAME = "MonthlyReportGeneratorEx";
        /// <summary>
        /// Day of the month before which the previous month is held back from automated reporting
        /// by the first GetFacilityTargetReportingPeriods overload.
        /// </summary>
        private const int DEADLINE = 9;
        /// <summary>
        /// Upper bound on how many of the most recent pending periods are generated in one pass,
        /// despite the name.
        /// </summary>
        private const int MINIMUM_HISTORIC_DATA = 12;
        /// <summary>
        /// Timer delay in milliseconds, counted from the end of one automated pass to the start of
        /// the next.
        /// </summary>
        private const int INTERVAL = 1000;// one second;
        /// <summary>
        /// Defaults used only by the automated constructors; the interactive constructor takes
        /// these values as arguments.
        /// </summary>
        private const int DAYS_BEFORE_LOST = 30;
        private const bool LIMIT_VIRAL_LOAD_OUTPUT_TO_TX_CURR = true;
        private const int MAXIMUM_IPT_FOLLOW_UP_MONTHS = 7;

        /// <summary>
        /// Static readonly, so the server address and application name are read once when the type
        /// is first used; later configuration changes are not seen.
        /// </summary>
        private static readonly string SERVER_ADDRESS = GlobalConfigurations.Default.RemoteServerAddress;
        /// <summary>
        /// Joined to SERVER_ADDRESS at upload time, so the full URL is the server address, then the
        /// application name, then this API path.
        /// </summary>
        private static readonly string UPLOAD_MONTHLY_REPORT_URL = GlobalConfigurations.Default.RemoteApplicationName + "/api/MonthlyExtractedDatas";

        /// <summary>
        /// Null in the automated and per-period generators; every progress report is guarded
        /// against that.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        private readonly string outputFilename;
        private readonly int daysBeforeLost;
        private readonly bool limitViralLoadOutputToTX_CURR;
        private readonly int? maximumIPTFollowUpMonths;
        private MonthlyReportingAutomationSection automationSection;
        private Dictionary<string, DataModels.Models.Reporting.Query> queries;
        private IList<Dataset> datasets;
        /// <summary>
        /// Filled only by the interactive constructor, with one empty per-period dictionary for
        /// each dataset.
        /// </summary>
        private Dictionary<Dataset, DatasetMonthlyData> data;
        /// <summary>
        /// Set by FillMonthlyData to the figures it just extracted; CreateAndArchieveNextReport
        /// reads it from the child generator after GenerateMonthlyReport returns.
        /// </summary>
        private MonthlyExtractedData targetData;
        /// <summary>
        /// Reassigned for every dataset in each pass, since each dataset has its own facility.
        /// </summary>
        private Facility targetFacility;
        /// <summary>
        /// Looked up once as the "MONTHLY" type and then kept for later passes.
        /// </summary>
        private PeriodType targetPeriodType;

        /// <summary>
        /// Timer and the two folders exist only when one of the timer constructors ran; the others
        /// leave them null.
        /// </summary>
        private Timer timer;
        private string appDataFolder;
        private string appLogsFolder;

        /// <summary>
        /// Interactive constructor: it stores the period and options and creates no timer, so no
        /// automated passes run. Every entry in the datasets list gets its own empty
        /// DatasetMonthlyData, keyed by the dataset.
        /// </summary>
        public MonthlyReportGeneratorEx(
            string outputFilename,
            Period period,
            int daysBeforeLost,
            int? maximumIPTFollowUpMonths,
            bool limitViralLoadOutputToTX_CURR,
            MonthlyReportingAutomationSection automationSection,
            Dictionary<string, DataModels.Models.Reporting.Query> queries,
            IList<Dataset> datasets = null,
            BackgroundWorker backgroundWorker = null,
            int maximuInfantAge = 0)
        {
            this.outputFilename = outputFilename;
            Period = period;
            this.daysBeforeLost = daysBeforeLost;
            this.maximumIPTFollowUpMonths = maximumIPTFollowUpMonths;
            this.limitViralLoadOutputToTX_CURR = limitViralLoadOutputToTX_CURR;
            this.automationSection = automationSection;
            this.queries = queries;
            this.datasets = datasets;
            this.backgroundWorker = backgroundWorker;
            data = new Dictionary<Dataset, DatasetMonthlyData>();
            foreach (var d in datasets)
            {
                var dmd = new DatasetMonthlyData() { Data = new Dictionary<Period, MonthlyExtractedData>(), Dataset = d };
                data[d] = dmd;
            }
        }
        /// <summary>
        /// Per-period generator built by CreateAndArchieveNextReport for one dataset. It has no
        /// timer, background worker or data dictionary, so GenerateMonthlyReport on it reports no
        /// progress and only its targetData is read afterwards.
        /// </summary>
        private MonthlyReportGeneratorEx(Period period, int daysBeforeLost, int? maximumIPTFollowUpMonths, bool limitViralLoadOutputToTX_CURR, MonthlyReportingAutomationSection automationSection,
            Dictionary<string, DataModels.Models.Reporting.Query> queries,
            Dataset targetDataset)
        {
            this.datasets = new List<Dataset>() { targetDataset };
            this.daysBeforeLost = daysBeforeLost;
            this.maximumIPTFollowUpMonths = maximumIPTFollowUpMonths;
            this.limitViralLoadOutputToTX_CURR = limitViralLoadOutputToTX_CURR;
            this.automationSection = automationSection;
            this.queries = queries;
            Period = period;
            this.datasets = new List<Dataset>() { targetDataset };
        }
        /// <summary>
        /// Marked obsolete as an error, so any code compiled against this class cannot call it.
        /// When run, it starts the timer at once without assigning any datasets.
        /// </summary>
        [Obsolete("", true)]
        public MonthlyReportGeneratorEx()
        {
            daysBeforeLost = DAYS_BEFORE_LOST;
            maximumIPTFollowUpMonths = MAXIMUM_IPT_FOLLOW_UP_MONTHS;
            limitViralLoadOutputToTX_CURR = LIMIT_VIRAL_LOAD_OUTPUT_TO_TX_CURR;
            automationSection = MonthlyReportingAutomationSection.GetEverySection();
            timer = new System.Timers.Timer(INTERVAL);
            timer.Elapsed += Timer_Elapsed;
            timer.AutoReset = false;
            appDataFolder = GenericTools.GetAppDataFolder();
            appLogsFolder = GenericTools.GetAppLogsFolder();
            timer.Start();
        }
        /// <summary>
        /// Automated constructor: applies the default options, makes a one-shot timer and finds the
        /// app data and log folders. With automated set to false the timer is created but never
        /// started, so no pass runs until something starts it.
        /// </summary>
        public MonthlyReportGeneratorEx(IList<Dataset> datasets, bool automated = true)
        {
            daysBeforeLost = DAYS_BEFORE_LOST;
            maximumIPTFollowUpMonths = MAXIMUM_IPT_FOLLOW_UP_MONTHS;
            limitViralLoadOutputToTX_CURR = LIMIT_VIRAL_LOAD_OUTPUT_TO_TX_CURR;
            automationSection = MonthlyReportingAutomationSection.GetEverySection();
            timer = new System.Timers.Timer(INTERVAL);
            timer.Elapsed += Timer_Elapsed;
            timer.AutoReset = false;
            appDataFolder = GenericTools.GetAppDataFolder();
            appLogsFolder = GenericTools.GetAppLogsFolder();
            this.datasets = datasets;
            if (automated)
                timer.Start();
        }
        /// <summary>
        /// Replaces the list that the next timer pass walks; a pass already under way keeps
        /// enumerating the list it started with.
        /// </summary>
        public void UpdateDataset(IList<Dataset> datasets)
        {
            this.datasets = datasets;
        }
        
        /// <summary>
        /// One automated pass. For each dataset, uploading and creating reports sit in separate try
        /// blocks, so a failed upload still lets that dataset's new reports be created, and one
        /// dataset's failure does not stop the others. Each failure is logged to the logs folder
        /// with its exception details.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                foreach (var dataset in datasets)
                {
                    try
                    {
                        GetAndSendPendingReports(dataset);
                    }
                    catch (Exception ex)
                    {
                        var details = GenericTools.ExceptionDetails(ex, true);
                        var sb = new StringBuilder();
                        sb.AppendLine("Failed to Get and Send Pending Reports");
                        sb.AppendLine(details);
                        var message = sb.ToString();
                        GenericTools.Log(message, appLogsFolder);
                    }
                    try
                    {
                        CreateAndArchieveNextReport(dataset);
                    }
                    catch (Exception ex)
                    {
                        var details = GenericTools.ExceptionDetails(ex, true);
                        var sb = new StringBuilder();
                        sb.AppendLine("Failed to Create and Archieve Next Report");
                        sb.AppendLine(details);
                        var message = sb.ToString();
                        GenericTools.Log(message, appLogsFolder);
                    }
                }
            }
            catch(Exception ex)
            {
                var details = GenericTools.ExceptionDetails(ex, true);
                GenericTools.Log(details, appLogsFolder);
            }
            // AutoReset is false, so without this restart the timer would fire only once;
            // restarting here means the next pass begins INTERVAL milliseconds after this one
            // ends.
            timer.Start();
        }
        /// <summary>
        /// Returns the path stored encrypted in a "linkedFile" entry under the common application
        /// data folder, creating the folder if it is missing. Returns null when the entry does not
        /// exist or when the decrypted, trimmed path does not name an existing file.
        /// </summary>
        private static string GetLinkedFile()
        {
            string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string dataFolder = Path.Combine(commonFolder, "ZENMELIX", "DAC", "Data");
            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);
            string configFile = Path.Combine(dataFolder, "linkedFile");
            if (!File.Exists(configFile))
                return null;
            string content = File.ReadAllText(configFile);
            string decryptedPath = DataTransformation.Decrypt(content);
            decryptedPath = decryptedPath.Trim();
            if (!File.Exists(decryptedPath))
                return null;
            return decryptedPath;
        }
        /// <summary>
        /// Reads the encrypted "config" file in the app data folder, decrypts and trims it,
        /// deserializes it as JSON into the linking configuration and builds a Dataset from the
        /// given file location. Returns null if the file is missing or the decrypted text is blank.
        /// </summary>
        private static Dataset GetTargetDataset(string fileLocation, string appDataFolder)
        {
            string configFile = Path.Combine(appDataFolder, "config");
            if (!File.Exists(configFile))
                return null;
            string content = File.ReadAllText(configFile);
            string decryptedConfig = DataTransformation.Decrypt(content);
            decryptedConfig = decryptedConfig.Trim();
            if (string.IsNullOrWhiteSpace(decryptedConfig))
                return null;
            LinkingTELBEZO2DatasetsConfig configuration = Newtonsoft.Json.JsonConvert.DeserializeObject<LinkingTELBEZO2DatasetsConfig>(decryptedConfig);
            Dataset dataset = Dataset.GetDataset(fileLocation, configuration);
            return dataset;
        }
        /// <summary>
        /// Posts every not-yet-uploaded row for this dataset's facility, newest period first, one
        /// request per row. Only rows answered with 200 or 201 are marked uploaded; anything else
        /// stays pending for a later pass. The flags are saved once at the end, so if anything
        /// throws partway, rows already accepted by the server stay unflagged and are sent again
        /// next pass.
        /// </summary>
        private void GetAndSendPendingReports(Dataset dataset)
        {
            var dbConnection = GetLocalDatabaseConnectionString(dataset);
            using (var db = new DACDbContext(dbConnection))
            {
                // Looked up for each dataset: every dataset has its own facility.
                targetFacility = GenericTools.GetFacility(db, dataset);
                var pendingDatas = db.MonthlyExtractedDatas
                    .Where(r => r.Uploaded == false && r.HFRCode == targetFacility.FacilityNumber)
                    .OrderByDescending(r => r.Period.EndDate)
                    .ToList();
                bool anyUpdateToDB = false;
                for (int i = 0; i < pendingDatas.Count; i++)
                {
                    var pendingData = pendingDatas[i];
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(pendingData);
                    byte[] postBody = System.Text.Encoding.UTF8.GetBytes(json);
                    var url = SERVER_ADDRESS + UPLOAD_MONTHLY_REPORT_URL;
                    string contentType = "application/json";
                    var requestResponse = ServerRequest.Post(url, postBody, contentType);
                    var response = Tuple.Create(requestResponse.StatusCode, requestResponse.Body);
                    // A response with no status code counts as a failure, the same as any status
                    // other than OK or Created.
                    if (response.Item1.HasValue && (response.Item1.Value == HttpStatusCode.OK || response.Item1.Value == HttpStatusCode.Created))
                    {
                        pendingData.Uploaded = true;
                        pendingData.DateUploaded = DateTime.Now;
                        anyUpdateToDB = true;
                    }
                }
                if (anyUpdateToDB)
                {
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Finds the period with exactly these bounds and type, defaulting the type to "MONTHLY".
        /// If none exists it creates and saves one at once, so the returned period always has a
        /// database Id. SingleOrDefault throws if more than one period matches.
        /// </summary>
        private static Period GetPeriod(DateTime startDate, DateTime endDate, PeriodType periodType, DACDbContext db)
        {
            if (periodType == null)
            {
                periodType = GenericTools.GetPeriodType(db, "MONTHLY");
            }
            Period period = db.Periods
                            .Include(p => p.PeriodType)
                            .Where(p => p.StartDate == startDate && p.EndDate == endDate && p.PeriodTypeId == periodType.Id)
                            .SingleOrDefault<Period>();
            if (period == null)
            {
                period = new Period()
                {
                    StartDate = startDate,
                    EndDate = endDate,
                    PeriodTypeId = periodType.Id
                };
                db.Periods.Add(period);
                db.SaveChanges();
            }
            return period;
        }
        private string GetLocalDatabaseConnectionString(Dataset dataset)
        {
            return GenericTools.GetLocalDatabaseConnectionString(dataset);
        }
        /// <summary>
        /// Generates and stores a row for each monthly period this facility has not reported yet.
        /// Periods run oldest first and each row is saved on its own. Because the next pass starts
        /// from the latest saved period, a failure partway leaves only later periods pending; going
        /// newest first would let older months be skipped for good.
        /// </summary>
        private void CreateAndArchieveNextReport(Dataset dataset)
        {
            string dbConnection = GetLocalDatabaseConnectionString(dataset);
            using (var db = new DACDbContext(dbConnection))
            {
                targetFacility = GenericTools.GetFacility(db, dataset);
                if (targetPeriodType == null)
                {
                    targetPeriodType = GenericTools.GetPeriodType(db, "MONTHLY");
                }
                IList<Period> targetReportingPeriods = GetFacilityTargetReportingPeriods(db, targetPeriodType, targetFacility.FacilityNumber);
                // No pending period means nothing is generated and no upload is attempted from
                // here.
                if (targetReportingPeriods.Count == 0)//there is no new data...
                    return;
                // Queries are reloaded from the analytics file on every pass and handed to each
                // child generator.
                this.queries = AnalyticsFileManager.GetQueries();
                bool isChanged = false;
                targetReportingPeriods = targetReportingPeriods
                    .OrderBy(p => p.StartDate)
                    .ToList();
                foreach (var targetReportingPeriod in targetReportingPeriods)
                {

                    // A separate generator per period, because the report period is fixed at
                    // construction and GenerateMonthlyReport reads it from the Period property.
                    var generator = new MonthlyReportGeneratorEx(targetReportingPeriod, daysBeforeLost, maximumIPTFollowUpMonths, limitViralLoadOutputToTX_CURR, automationSection, queries, dataset);
                    byte[] reportContent = generator.GenerateMonthlyReport(dataset);
                    var currentDate = DateTime.Now;
                    // Uploaded starts false so the upload at the end of this method, or a later
                    // pass, picks the row up.
                    MonthlyExtractedData toInsert = new MonthlyExtractedData()
                    {
                        Uploaded = false,
                        TELBEZO2Version = dataset.FacilityLocationInfo.DBVersion?.ToString(),
                        DACVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                        HFRCode = targetFacility.FacilityNumber,
                        DateGenerated = currentDate,
                        PeriodId = targetReportingPeriod.Id,
                        FacilityId = targetFacility.Id
                    };
                    // Reads the figures the child generator's FillMonthlyData left in targetData.
                    FillFacilityMonthlyData(toInsert, generator.targetData);
                    db.MonthlyExtractedDatas.Add(toInsert);
                    db.SaveChanges();
                    isChanged = true;
                }
                // Uploads the new rows straight away instead of waiting for the next timer pass.
                if (isChanged)
                {
                    GetAndSendPendingReports(dataset);
                }
            }
        }
        /// <summary>
        /// Set only by constructors and used as the report period by GenerateMonthlyReport and
        /// FillMonthlyData.
        /// </summary>
        public Period Period { get; private set; }
        /// <summary>
        /// Copies the twenty archived indicator values from the extracted data onto the row being
        /// stored; the row's identity and version fields are set by the caller.
        /// </summary>
        private void FillFacilityMonthlyData(MonthlyExtractedData report, MonthlyExtractedData facilityMonthlyData)
        {
            report.SDI_0_7 = facilityMonthlyData.SDI_0_7;
            report.SDI_8_14 = facilityMonthlyData.SDI_8_14;
            report.SDI_15 = facilityMonthlyData.SDI_15;
            report.TX_PREV = facilityMonthlyData.TX_PREV;
            report.TX_CURR = facilityMonthlyData.TX_CURR;
            report.XFER_IN = facilityMonthlyData.XFER_IN;
            report.XFER_DEATH = facilityMonthlyData.XFER_DEATH;
            report.XFER_OUT = facilityMonthlyData.XFER_OUT;
            report.MMS_1 = facilityMonthlyData.MMS_1;
            report.MMS_2 = facilityMonthlyData.MMS_2;
            report.MMS_3 = facilityMonthlyData.MMS_3;
            report.TB_PREV_D = facilityMonthlyData.TB_PREV_D;
            report.TB_PREV_N = facilityMonthlyData.TB_PREV_N;
            report.TB_PREV_NEW = facilityMonthlyData.TB_PREV_NEW;
            report.VL_D = facilityMonthlyData.VL_D;
            report.VL_ELIG = facilityMonthlyData.VL_ELIG;
            report.VL_N = facilityMonthlyData.VL_N;
            report.TX_NEW_M = facilityMonthlyData.TX_NEW_M;
            report.TX_NEW_F = facilityMonthlyData.TX_NEW_F;
            report.TX_NEW_PEDS = facilityMonthlyData.TX_NEW_PEDS;
        }
        /// <summary>
        /// Builds a workbook for every dataset from the embedded template, in one of three ways.
        /// With facility identification on, rows are written in dataset order from row 5. Otherwise
        /// the template's own rows, identified by DATIM id, decide where each facility goes. Throws
        /// ArgumentException if the template lacks the facility data sheet, and returns the
        /// finished workbook as bytes.
        /// </summary>
        public byte[] GenerateMonthlyReport()
        {
            var resourceTemplate = DAC.Resources.Properties.Resources.MonthlyReportingTemplate;
            using (var ms = new MemoryStream(resourceTemplate))
            using (var package = new OfficeOpenXml.ExcelPackage(ms))
            {
                var excelSheet = package.Workbook.Worksheets[TARGET_FACILITY_DATA_SHEET];
                if (excelSheet == null)
                {
                    var message = string.Format("Target '{0}' sheet is missing in the template file", TARGET_FACILITY_DATA_SHEET);
                    throw new ArgumentException(message);
                }
                int rowIndex = FIRST_DATA_ROW;
                int progressValue = 0;
                // Identification mode writes one row per dataset in list order, including location
                // columns, whether or not a DATIM mapping is found.
                if (automationSection.FacilityIdentification)
                {
                    foreach (var dataset in datasets)
                    {
                        var progressInfo = new ProgressInfo()
                        {
                            PrimaryTotalWork = datasets.Count,
                            PrimaryProgress = progressValue,
                            PrimaryLabel = "Processing " + dataset.FacilityName + ". Please wait...",
                            HasPrimaryStatusCount = true
                        };
                        var closeConnection = false;
                        UIComponents.Models.DATIMMappingFacilityInfo datimMappingInfo = null;
                        if (dataset.FacilityLocationInfo != null && dataset.FacilityLocationInfo.HFRFacilityInfo != null)
                        {
                            var hFRFacilityInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                            // Mapped by facility number; when no mapping is found the DATIM id
                            // column is left empty but the row is still written.
                            datimMappingInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfoByNumber(hFRFacilityInfo.FacilityNumber);
                        }
                        if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                        FillMonthlyData(excelSheet, dataset, Period, daysBeforeLost, rowIndex, progressInfo, automationSection, datimMappingInfo, closeConnection);
                        rowIndex++;
                        progressValue++;
                        // Connections are closed after each dataset so they are not all held open
                        // for the whole run.
                        dataset.TryCloseConnections();
                    }
                }
                else
                {
                    // Without identification the template must already list facilities, mapped
                    // here from DATIM id to row number and facility name.
                    var includedDataEntries = DetermineIncludedEntryCount(excelSheet);
                    var isOneForOne = true;
                    // Chooses which side to loop over. For example, 3 datasets and 10 template
                    // rows loop over the datasets, while 12 datasets and 10 rows loop over the
                    // template rows and find a dataset for each one.
                    if (datasets.Count > includedDataEntries.Count)
                        isOneForOne = false;
                    if (isOneForOne)
                    {
                        foreach (var dataset in datasets)
                        {
                            var closeConnection = false;
                            var progressInfo = new ProgressInfo()
                            {
                                PrimaryTotalWork = datasets.Count,
                                PrimaryProgress = progressValue,
                                PrimaryLabel = "Processing " + dataset.FacilityName + ". Please wait...",
                                HasPrimaryStatusCount = true
                            };
                            // Datasets without location data are skipped, but progress still
                            // advances so the bar reaches its total.
                            if (dataset.FacilityLocationInfo == null || dataset.FacilityLocationInfo.HFRFacilityInfo == null)
                            {
                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                                progressValue++;
                                continue;
                            }
                            var hFRFacilityInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                            // Mapped by region, council and full facility name here, unlike the
                            // facility-number lookups used elsewhere.
                            var datimMappingInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfo(hFRFacilityInfo.Region, hFRFacilityInfo.Council, hFRFacilityInfo.FacilityFullName);
                            if (datimMappingInfo == null)
                            {
                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                                progressValue++;
                                continue;
                            }
                            // A dataset whose DATIM id is not in the template gets no row.
                            if (!includedDataEntries.ContainsKey(datimMappingInfo.Uid))
                            {
                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                                progressValue++;
                                continue;
                            }
                            int rowArgs = includedDataEntries[datimMappingInfo.Uid].Item1;
                            if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                            FillMonthlyData(excelSheet, dataset, Period, daysBeforeLost, rowArgs, progressInfo, automationSection, datimMappingInfo, closeConnection);
                            progressValue++;
                            dataset.TryCloseConnections();
                        }
                    }
                    else
                    {
                        // Progress is counted over template rows here, not over datasets.
                        foreach (var pair in includedDataEntries)
                        {
                            var progressInfo = new ProgressInfo()
                            {
                                PrimaryTotalWork = includedDataEntries.Count,
                                PrimaryProgress = progressValue,
                                PrimaryLabel = "Processing " + pair.Value.Item2 + ". Please wait...",
                                HasPrimaryStatusCount = true
                            };
                            var datimMappingInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfo(pair.Key);
                            if (datimMappingInfo == null)
                            {
                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                                progressValue++;
                                continue;
                            }
                            Dataset dataset = null;
                            // Linear search; the first dataset whose facility number matches the
                            // mapping is used and any later match is ignored.
                            foreach (var d in datasets)
                            {
                                if (d.FacilityLocationInfo != null && d.FacilityLocationInfo.HFRFacilityInfo != null)
                                {
                                    var hFRFacilityInfo = d.FacilityLocationInfo.HFRFacilityInfo;
                                    if (hFRFacilityInfo.FacilityNumber == datimMappingInfo.FacilityNumber)
                                    {
                                        dataset = d;
                                        break;
                                    }
                                }
                            }
                            if (dataset == null)
                            {
                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                                progressValue++;
                                continue;
                            }
                            int rowArgs = pair.Value.Item1;
                            if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                            FillMonthlyData(excelSheet, dataset, Period, daysBeforeLost, rowArgs, progressInfo, automationSection, datimMappingInfo, true);
                            progressValue++;
                        }
                    }
                }
                // Metadata goes to the template's metadata sheet if it has one, otherwise to a
                // newly added sheet.
                var metadataSheet = package.Workbook.Worksheets[TARGET_METADATA_SHEET];
                if (metadataSheet == null)
                {
                    metadataSheet = package.Workbook.Worksheets.Add(TARGET_METADATA_SHEET);
                }
                WriteMetadata(metadataSheet);
                var reportContent = package.GetAsByteArray();
                return reportContent;
            }
        }
        /// <summary>
        /// Builds a workbook for a single dataset, always writing it to row 5 no matter which DATIM
        /// ids the template lists, with the mapping looked up by facility number. The automated
        /// path calls this once per pending period on a child generator.
        /// </summary>
        public byte[] GenerateMonthlyReport(Dataset dataset)
        {
            var resourceTemplate = DAC.Resources.Properties.Resources.MonthlyReportingTemplate;
            using (var ms = new MemoryStream(resourceTemplate))
            using (var package = new OfficeOpenXml.ExcelPackage(ms))
            {
                var excelSheet = package.Workbook.Worksheets[TARGET_FACILITY_DATA_SHEET];
                if (excelSheet == null)
                {
                    var message = string.Format("Target '{0}' sheet is missing in the template file", TARGET_FACILITY_DATA_SHEET);
                    throw new ArgumentException(message);
                }
                int rowIndex = FIRST_DATA_ROW;
                int progressValue = 0;
                var progressInfo = new ProgressInfo()
                {
                    PrimaryTotalWork = datasets.Count,
                    PrimaryProgress = progressValue,
                    PrimaryLabel = "Processing " + dataset.FacilityName + ". Please wait...",
                    HasPrimaryStatusCount = true
                };
                var closeConnection = false;
                UIComponents.Models.DATIMMappingFacilityInfo datimMappingInfo = null;
                if (dataset.FacilityLocationInfo != null && dataset.FacilityLocationInfo.HFRFacilityInfo != null)
                {
                    var hFRFacilityInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                    datimMappingInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfoByNumber(hFRFacilityInfo.FacilityNumber);
                }
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                FillMonthlyData(excelSheet, dataset, Period, daysBeforeLost, rowIndex, progressInfo, automationSection, datimMappingInfo, closeConnection);
                dataset.TryCloseConnections();
                var metadataSheet = package.Workbook.Worksheets[TARGET_METADATA_SHEET];
                if (metadataSheet == null)
                {
                    metadataSheet = package.Workbook.Worksheets.Add(TARGET_METADATA_SHEET);
                }
                WriteMetadata(metadataSheet);
                var reportContent = package.GetAsByteArray();
                return reportContent;
            }
        }
        /// <summary>
        /// Steps back two days from the current period's start, which lands in the previous month,
        /// then builds that month's first and last day. For a period starting on day 1 after a
        /// 31-day month, the step back lands on day 30 of that month, giving days 1 to 31. Returns
        /// null if no such "MONTHLY" period is stored.
        /// </summary>
        private static Period GetPreviousMonth(DACDbContext db, Dataset dataset, Period currentPeriod)
        {
            DateTime midMonthOfCurrentPeriod = currentPeriod.StartDate.AddDays(-2);
            DateTime startDate = DateTime.Parse(string.Format("{0:yyyy-MM}-01", midMonthOfCurrentPeriod));
            DateTime endDate = DateTime.Parse(string.Format("{0:yyyy-MM}-{1}", midMonthOfCurrentPeriod, DateTime.DaysInMonth(midMonthOfCurrentPeriod.Year, midMonthOfCurrentPeriod.Month)));
            Period period = db.Periods.Where(p => p.PeriodType.Name == "MONTHLY" && p.StartDate == startDate && p.EndDate == endDate).SingleOrDefault();
            return period;
        }
        private static MonthlyExtractedData GetPreviousMonthData(DACDbContext db, Dataset dataset, Period currentPeriod)
        {
            var period = GetPreviousMonth(db, dataset, currentPeriod);
            return GetData(db, dataset, period);
        }
        /// <summary>
        /// Returns the most recently generated row for the period and the dataset's facility code,
        /// or null when the period is null or nothing was stored.
        /// </summary>
        private static MonthlyExtractedData GetData(DACDbContext db, Dataset dataset, Period period)
        {
            if (period == null)
                return null;
            var monthlyExtractedData = db.MonthlyExtractedDatas
                .Where(d => d.PeriodId == period.Id && d.HFRCode == dataset.FacilityLocationInfo.HFRCode)
                .OrderByDescending(d => d.DateGenerated)
                .FirstOrDefault();
            return monthlyExtractedData;
        }
        /// <summary>
        /// Scans the template from row 5 down, reading the DATIM id in column 8 and the facility
        /// name in column 7. It stops at the first empty or blank id, so rows after a gap are
        /// ignored. A repeated id throws ArgumentException, because each id must map to exactly one
        /// row.
        /// </summary>
        private Dictionary<string, Tuple<int, string>> DetermineIncludedEntryCount(OfficeOpenXml.ExcelWorksheet excelSheet)
        {
            int rowIndex = FIRST_DATA_ROW;
            var dictionary = new Dictionary<string, Tuple<int, string>>();
            while (true)
            {
                object obj = excelSheet.Cells[rowIndex, 8].Value;
                if (obj == null)
                {
                    break;
                }
                var uid = obj.ToString().Trim();
                if (string.IsNullOrWhiteSpace(uid))
                {
                    break;
                }
                string facilityName = string.Empty;
                obj = excelSheet.Cells[rowIndex, 7].Value;
                if (obj != null) facilityName = obj.ToString().Trim();
                if (dictionary.ContainsKey(uid))
                {
                    throw new ArgumentException("There is more than one entry with DATIM ID: '" + uid + "'. Duplicates are not allowed!");
                }
                dictionary[uid] = new Tuple<int, string>(rowIndex, facilityName);
                rowIndex++;
            }
            return dictionary;
        }
        /// <summary>
        /// Extracts one dataset's figures for the period and writes them into the given row, one
        /// block of columns per enabled section. The extracted data is also kept in targetData,
        /// which is how the automated path gets values to archive.
        /// </summary>
        private void FillMonthlyData(OfficeOpenXml.ExcelWorksheet excelSheet, Dataset dataset, Period period, int daysBeforeLTFU, int rowIndex, ProgressInfo progressInfo,
            MonthlyReportingAutomationSection automationSection, UIComponents.Models.DATIMMappingFacilityInfo datimMappingInfo, bool closeConnection)
        {
            // The secondary counter starts at zero with the number of selected sections as its
            // total before the extractor receives it.
            progressInfo.HasSecondaryStatus = true;
            progressInfo.HasSecondaryStatusCount = true;
            progressInfo.SecondaryTotalWork = automationSection.SelectedSectionCount;
            progressInfo.SecondaryProgress = 0;
            var facilityMonthlyData = MonthlyDataExtractor.Extract(dataset, period, queries, progressInfo, backgroundWorker, automationSection, daysBeforeLTFU, limitViralLoadOutputToTX_CURR, maximumIPTFollowUpMonths);
            var datasetMonthlyData = new DatasetMonthlyData() { Dataset = dataset, Data = new Dictionary<Period, MonthlyExtractedData>() };
            datasetMonthlyData.Data[period] = facilityMonthlyData;
            // Looked up by the Period property; every caller in this class passes Period as the
            // period argument, so this is the value just extracted.
            targetData = datasetMonthlyData.Data[Period];
            // With identification on, a dataset lacking location data returns here, before any
            // indicator column is written, so its row stays empty while targetData is still set.
            if (automationSection.FacilityIdentification)
            {
                if (dataset.FacilityLocationInfo == null)
                    return;
                if (dataset.FacilityLocationInfo.HFRFacilityInfo == null)
                    return;
                var hfrInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                excelSheet.Cells[rowIndex, 3].Value = hfrInfo.Region;
                excelSheet.Cells[rowIndex, 4].Value = hfrInfo.District;
                excelSheet.Cells[rowIndex, 5].Value = hfrInfo.Council;
                excelSheet.Cells[rowIndex, 6].Value = hfrInfo.Ward;
                excelSheet.Cells[rowIndex, 7].Value = hfrInfo.FacilityFullName;
                if (datimMappingInfo != null)
                    excelSheet.Cells[rowIndex, 8].Value = datimMappingInfo.Uid;
            }
            if (automationSection.TreatmentInitiation)
            {
                int currentIndex = TREATMENT_INITIATION_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TX_NEW_M;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TX_NEW_F;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TX_NEW_PEDS;
                // Treatment initiation writes two blocks: new-client counts at columns 43-45 and
                // the SDI values at 20-22.
                currentIndex = ART_INITIATION_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.SDI_0_7;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.SDI_8_14;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.SDI_15;
            }
            if (automationSection.ActiveARTClients)
            {
                int currentIndex = ACTIVE_ART_CLIENTS_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TX_PREV;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TX_CURR;
            }
            if (automationSection.ClientMovementAndExit)
            {
                int currentIndex = MOVEMENT_AND_EXIT_STATUS_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.XFER_IN;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.XFER_OUT;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.XFER_DEATH;
            }
            if (automationSection.PrescriptionStrategy)
            {
                int currentIndex = PRESCRIPTION_STRATEGY_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.MMS_1;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.MMS_2;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.MMS_3;
            }
            if (automationSection.LinkageCaseManagementInformation)
            {
                int currentIndex = LINKAGE_CASE_MANAGEMENT_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.LCM_A;
            }
            if (automationSection.ViralLoadInformation)
            {
                int currentIndex = VIRAL_LOAD_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.VL_ELIG;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.VL_D;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.VL_N;
            }
            if (automationSection.TBIPTInformation)
            {
                int currentIndex = TB_IPT_SECTION_INDEX;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TB_PREV_D;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TB_PREV_N;
                excelSheet.Cells[rowIndex, currentIndex++].Value = targetData.TB_PREV_NEW;
            }
        }
        /// <summary>
        /// Writes four label/value pairs into columns 1 and 2 of rows 1-4: the local generation
        /// time and assembly full names as version information.
        /// </summary>
        private void WriteMetadata(OfficeOpenXml.ExcelWorksheet excelWorksheet)
        {
            excelWorksheet.Cells[1, 1].Value = "Date Generated";
            excelWorksheet.Cells[1, 2].Value = DateTime.Now;
            var telbezoVersion = Assembly.GetEntryAssembly();
            excelWorksheet.Cells[2, 1].Value = "TELBEZO Analytics Version";
            excelWorksheet.Cells[2, 2].Value = telbezoVersion.FullName;
            var executingAssembly = Assembly.GetExecutingAssembly();
            excelWorksheet.Cells[3, 1].Value = "Report Generator Library Version";
            excelWorksheet.Cells[3, 2].Value = executingAssembly.FullName;
            excelWorksheet.Cells[4, 1].Value = "Analytics Version";
            excelWorksheet.Cells[4, 2].Value = executingAssembly.FullName;
        }
        /// <summary>
        /// Lists the monthly periods still to be reported for a facility, newest first. It starts
        /// the day after the last stored report's period or, with none stored, 18 months back, and
        /// walks period by period up to the one for the first day of last month. It keeps at most
        /// 12 and, before DEADLINE, drops the newest. For example, on day 5 with no reports, months
        /// 18 back through last month give 18 periods, the newest 12 are kept, and last month is
        /// dropped, leaving 11.
        /// </summary>
        public static IList<Period> GetFacilityTargetReportingPeriods(DACDbContext db, PeriodType targetPeriodType, string hfrCode)
        {
            if (targetPeriodType == null)
            {
                targetPeriodType = GenericTools.GetPeriodType(db, "MONTHLY");
            }
            DateTime now = DateTime.Now;
            DateTime toCheckTo = now.AddMonths(-1);
            DateTime toCheckFrom = DateTime.Parse(string.Format("{0:yyyy}-{0:MM}-01", toCheckTo));
            Period currentPeriod = GenericTools.GetPeriod(db, toCheckFrom, targetPeriodType);
            MonthlyExtractedData lastExportedReport = db.MonthlyExtractedDatas
                .Where(r => r.HFRCode == hfrCode)
                .OrderByDescending(r => r.Period.EndDate)
                .FirstOrDefault();
            List<Period> newReportingPeriods;
            if (lastExportedReport == null)
            {
                //start eighteen months ago
                int monthsBack = 18;
                monthsBack = monthsBack * -1;
                toCheckFrom = now.AddMonths(monthsBack);
            }
            else
            {
                // Continues from the day after the latest period already stored for this facility,
                // whenever it was generated.
                toCheckFrom = lastExportedReport.Period.EndDate.AddDays(1);
            }
            newReportingPeriods = new List<Period>();
            while (toCheckFrom <= currentPeriod.StartDate)
            {
                // Moves a start date that is not a month's first day, such as the 18-months-back
                // date, to the 1st of its month before the period lookup.
                if (toCheckFrom.Day != 1) // This should not happen unless all data is corrupted
                {
                    toCheckFrom = DateTime.Parse(string.Format("{0:yyyy-MM}-01", toCheckFrom));
                }
                var checkingPeriod = GenericTools.GetPeriod(db, toCheckFrom, targetPeriodType);
                newReportingPeriods.Add(checkingPeriod);
                // Advances to the day after the period just added, so consecutive periods follow
                // one another without gaps.
                toCheckFrom = checkingPeriod.EndDate.AddDays(1);
            }
            //select top twelve
            newReportingPeriods = newReportingPeriods
                .OrderByDescending(p => p.EndDate)
                .Take(MINIMUM_HISTORIC_DATA)
                .ToList();
            // Holds back the newest period before the deadline day, so the previous month is
            // reported only from day 9 onward.
            if (now > currentPeriod.EndDate && now.Day < DEADLINE)
            {
                if(newReportingPeriods.Count > 0)
                {
                    var mostRecentPeriod = newReportingPeriods.First();
                    newReportingPeriods.Remove(mostRecentPeriod);
                }
            }
            return newReportingPeriods;
        }
        /// <summary>
        /// Lists the targetPeriodCount most recent monthly periods, starting with last month and
        /// going back, newest first. It returns nothing on or before the deadline day, or when the
        /// facility's latest row was generated less than interval ago. For example, a count of 3 on
        /// day 15 gives last month and the two months before it.
        /// </summary>
        public static IList<Period> GetFacilityTargetReportingPeriods(DACDbContext db, PeriodType targetPeriodType, string hfrCode, int targetPeriodCount, int deadline, TimeSpan interval)
        {
            if (targetPeriodType == null)
            {
                targetPeriodType = GenericTools.GetPeriodType(db, "MONTHLY");
            }
            var reportingPeriods = new List<Period>();
            DateTime now = DateTime.Now;
            if (now.Day <= deadline)
                return reportingPeriods;
            DateTime? mostRecentExport = db.MonthlyExtractedDatas
                .Where(e => e.HFRCode == hfrCode)
                .OrderByDescending(e => e.DateGenerated)
                .Select(e => e.DateGenerated)
                .FirstOrDefault();
            if (mostRecentExport != null)
            {
                TimeSpan elapsedPeriod = now - mostRecentExport.Value;
                if (elapsedPeriod < interval)
                    return reportingPeriods;
            }
            DateTime toCheckTo = now.AddMonths(-1);
            DateTime toCheckFrom = DateTime.Parse(string.Format("{0:yyyy-MM}-01", toCheckTo));
            for (int t = 0; t < targetPeriodCount; t++)
            {
                if (toCheckFrom.Day != 1) // This should not happen unless all data is corrupted
                {
                    toCheckFrom = DateTime.Parse(string.Format("{0:yyyy-MM}-01", toCheckFrom));
                }
                var checkingPeriod = GenericTools.GetPeriod(db, toCheckFrom, targetPeriodType);
                reportingPeriods.Add(checkingPeriod);
                // Stepping 20 days before a period's start lands inside the previous month, so the
                // first-of-month adjustment above is the normal route on every later iteration.
                toCheckFrom = checkingPeriod.StartDate.AddDays(-20);
            }
            return reportingPeriods;
        }
        /// <summary>
        /// Repeat calls do nothing once disposed. The timer exists only for the automated
        /// constructors and is stopped and released only on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Dispose();
                }
            }

            disposed = true;
        }

        /// <summary>
        /// Releases the timer and stops finalization, since everything is already cleaned up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Set after the first Dispose so later calls return at once.
        /// </summary>
        private bool disposed = false;
    }
}
