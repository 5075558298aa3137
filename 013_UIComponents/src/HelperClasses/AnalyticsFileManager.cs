/*
 * Keeps one password-protected Excel workbook per server and target platform in the app's
 * analytics folder and exposes its sheets as lazily loaded lists: queries with their parameters,
 * query categories, groups, ARV codes, MSD supplies and settings. The workbook is seeded from an
 * embedded resource when no file is present. Each list getter opens a single shared ExcelPackage
 * on first use. It then parses its sheet by finding column captions in row 1 and reading data rows
 * until a key cell is empty or not an integer. Update fetches fresh query categories from the
 * remote server, rebuilds the whole workbook with WriteToFile (carrying over the cached ARV codes,
 * settings and supplies), and rereads it through Refresh. Static helpers wrap a one-off read into
 * a name-keyed dictionary of queries and pick out surge, user and PEPFAR categories.
 */
using CoreComponents.Models;
using DAC.Resources.Properties;
using DataModels.Models.Reporting;
using DataModels.Security;
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UIComponents.Models;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// Holds at most one open ExcelPackage at a time, in excelPackage, and caches every parsed
    /// sheet in its own list field. A null list means "not read yet", and the public getters test
    /// for exactly that. Dispose releases the package; the cached lists stay usable afterwards.
    /// </summary>
    public class AnalyticsFileManager : IDisposable
    {
        /// <summary>
        /// Used both to open the workbook in InitializeExcelPackage and to save it in WriteToFile.
        /// A file written by WriteToFile can therefore be reopened by the readers only while both
        /// places use this same value.
        /// </summary>
        private const string ANALYTICS_FILE_PASSWORD = "<ANALYTICS_FILE_PASSWORD>";
        /// <summary>
        /// Worksheet names shared by the writer and the readers. WriteToFile creates a sheet under
        /// each name, and each reader looks its sheet up by the same name. Changing a name on only
        /// one side makes the lookup come back empty.
        /// </summary>
        private const string QUERIES_TAB = "Queries";
        private const string QUERY_CATEGORIES_TAB = "QueryCategories";
        private const string QUERY_CATEGORY_QUERIES_TAB = "QueryCategoryQueries";
        private const string QUERY_PARAMETERS_TAB = "QueryParameters";
        private const string QUERY_PARAMETER_DISPLAY_OPTIONS_TAB = "QueryParameterDisplayOptions";
        private const string ARV_CODES_TAB = "ARVCodes";
        private const string SETTINGS_TAB = "Settings";
        private const string MSD_SUPPLIES_TAB = "MSDSupplies";
        private const string ARV_MSD_COMPONENTS_TAB = "ARVMSDComponents";
        private const string QUERY_GROUPS_TAB = "QueryGroups";
        private const string QUERY_CATEGORY_GROUPS_TAB = "QueryCategoryGroups";
        /// <summary>
        /// Serves two roles: it is the "Name" column caption the readers match in row 1, and it is
        /// the sort criterion that ArrangeQueryCategoriesBasedOnGlobalConfiguration compares
        /// against.
        /// </summary>
        private const string NAME_SORTING = "Name";
        /// <summary>
        /// Likewise doubles as the "Code" caption of the Queries sheet and as the sort-by-code
        /// criterion value.
        /// </summary>
        private const string CODE_SORTING = "Code";
        public const string TELBEZO2_ANALYTICS_FILENAME_TEMPLATE = "{0}-TELBEZO2-Analytics-{1}.xlsx";
        public const string TELBEZO3_ANALYTICS_FILENAME_TEMPLATE = "{0}-TELBEZO3-Analytics-{1}.xlsx";
        public const string PHARMACY_MODULE_ANALYTICS_FILENAME_TEMPLATE = "{0}-Pharmacy-Module-Analytics-{1}.xlsx";
        /// <summary>
        /// Starting value for every column index found by a header scan. A column whose caption
        /// never appears in row 1 keeps this value, so each reader expects all the captions it
        /// reads to be present.
        /// </summary>
        private const int INVALID_INDEX = -1;
        /// <summary>
        /// Assigned once by the static constructor. Used by the static helpers whenever no server
        /// address is supplied.
        /// </summary>
        private static readonly string SERVER_ADDRESS;
        /// <summary>
        /// Returned by GetVersion when the TELBEZO2 workbook has no ANALYTICS_VERSION setting with
        /// a non-blank value.
        /// </summary>
        private const string DEFAULT_ANALTYICS_VERSION = "1.0.0";
        /// <summary>
        /// Matched as a substring, ignoring case, against category names in GetSurgeQueryCategory.
        /// </summary>
        private const string SURGE_QUERY_CATEGORY_KEYWORD = "Surge";
        private const string __SYSTEM_REUSABLE = "__SYSTEM_REUSABLE";
        private const string __UNDER_DEVELOPMENT = "__UNDER_DEVELOPMENT";
        private const string __DEPRICATED = "__DEPRICATED";
        private const string __BACKWARD_COMPATIBILITY = "__BACKWARD_COMPATIBILITY";
        private const string __TELBEZO2 = "__TELBEZO2";
        private const string __TELBEZO3 = "__TELBEZO3";
        private const string __PHARMACY_MODULE = "__PHARMACY_MODULE";
        private const string __PEPFAR = "__PEPFAR";
        /// <summary>
        /// GetUserQueryCategories drops any category whose Name equals one of these strings
        /// exactly, with a case-sensitive comparison.
        /// </summary>
        private static readonly List<string> SYSTEM_RESERVED_QUERY_CATEGORIES = new List<string>
        {
            __SYSTEM_REUSABLE, __UNDER_DEVELOPMENT, __DEPRICATED, __BACKWARD_COMPATIBILITY, __TELBEZO2, __TELBEZO3, __PHARMACY_MODULE, __PEPFAR
        };
        /// <summary>
        /// Static, so it is shared by every instance in the process. While one parameterless Update
        /// is running, another one returns immediately unless its instance was built with useForce.
        /// </summary>
        private static bool _isUpdating = false;
        /// <summary>
        /// Reopened on demand by the readers through InitializeExcelPackage. Refresh and the
        /// failure path of Update dispose and null it, so the next read loads the file from disk
        /// again.
        /// </summary>
        private OfficeOpenXml.ExcelPackage excelPackage;
        private List<Query> _Queries;
        private List<QueryCategory> _QueryCategories;
        private List<QueryParameter> _QueryParameters;
        private List<QueryParameterDisplayOption> _QueryParameterDisplayOptions;
        private List<ARV> _ARVCodes;
        private List<Setting> _Settings;
        private List<MSDSupply> _MSDSupplies;
        private List<ARVMSDComponent> _ARVMSDComponents;
        private List<DataModels.Models.Reporting.QueryCategoryGroup> _QueryCategoryGroups;
        private List<DataModels.Models.Reporting.QueryGroup> _QueryGroups;
        /// <summary>
        /// Stays default(DateTime) unless a DATE_LAST_UPDATED setting parses as a date.
        /// </summary>
        private DateTime _LastUpdated;
        private string _AnalyticsVersionName;
        /// <summary>
        /// Set at the very start of ReadGeneralSettingsFromFile. This stops AnalyticsVersionName
        /// and LastUpdated from triggering the read again, even if that read returned early.
        /// </summary>
        private bool generalSettingsLoaded = false;
        private string targetPlatform;
        private string remoteServer;
        /// <summary>
        /// Full path of the workbook, assigned by PrepareTargetFilename. Every later open, write
        /// and delete uses it.
        /// </summary>
        private string filename;
        /// <summary>
        /// Together with criteria, decides how ArrangeQueryCategoriesBasedOnGlobalConfiguration
        /// orders categories and their queries once they have been read.
        /// </summary>
        private bool ascendingOrder;
        private string criteria;
        /// <summary>
        /// Read only by the parameterless Update: the first decides whether a failure deletes the
        /// local workbook, the second lets the update bypass the _isUpdating guard.
        /// </summary>
        private bool clearLocalQueriesOnFailure;
        private bool useForce;

        /// <summary>
        /// Runs once per process, before the first use of the type, so SERVER_ADDRESS is set before
        /// any static helper reads it.
        /// </summary>
        static AnalyticsFileManager()
        {
            SERVER_ADDRESS = GlobalConfigurations.Default.HomeAddress;
        }

        /// <summary>
        /// Resolves the workbook path right away, and seeds the file from the embedded resource if
        /// it is missing. An unknown targetPlatform therefore throws here. No sheet is parsed until
        /// one of the list properties is read.
        /// </summary>
        public AnalyticsFileManager(string remoteServer, string targetPlatform, bool deleteExisting = false, bool ascendingOrder = true, string criteria = NAME_SORTING)
        {
            this.targetPlatform = targetPlatform;
            this.remoteServer = remoteServer;
            this.ascendingOrder = ascendingOrder;
            this.criteria = criteria;
            this.PrepareTargetFilename(deleteExisting);
        }

        /// <summary>
        /// For Update(): with clearLocalQueriesOnFailure a failed refresh removes the local
        /// workbook (the next read starts again from the embedded one); with useForeCe the refresh
        /// runs even while another instance is refreshing.
        /// </summary>
        public AnalyticsFileManager(string remoteServer, string targetPlatform, bool clearLocalQueriesOnFailure, bool useForeCe) : this(remoteServer, targetPlatform)
        {
            this.clearLocalQueriesOnFailure = clearLocalQueriesOnFailure;
            this.useForce = useForeCe;
        }

        /// <summary>
        /// Builds the workbook path from the cleaned server address, the platform's filename
        /// template and this assembly's version. It copies the embedded workbook there when no file
        /// exists yet. It is also called again as a recovery step when opening the package fails.
        /// </summary>
        private void PrepareTargetFilename(bool deleteExisting = false)
        {
            // Uses the executing assembly, so the file name follows this library's version. After
            // a version change the new name does not exist yet, and a fresh embedded copy gets
            // written.
            var assembly = Assembly.GetExecutingAssembly();
            var AssemblyName = assembly.GetName();
            var AppVersion = AssemblyName.Version;

            var pattern = " *[\\~#%&*{}/:<>?|\"-] *";
            var replacement = string.Empty;
            Regex rgx = new Regex(pattern);
            var cleanRemoteServer = rgx.Replace(remoteServer, replacement);

            string ANALYTICS_FILENAME_TEMPLATE;
            // The platform string must be exactly "TELBEZO2", "TELBEZO3" or "PHARMACY_MODULE",
            // compared case-sensitively. Any other value throws before any file is touched.
            if (targetPlatform == "TELBEZO2") ANALYTICS_FILENAME_TEMPLATE = TELBEZO2_ANALYTICS_FILENAME_TEMPLATE;
            else if (targetPlatform == "TELBEZO3") ANALYTICS_FILENAME_TEMPLATE = TELBEZO3_ANALYTICS_FILENAME_TEMPLATE;
            else if (targetPlatform == "PHARMACY_MODULE") ANALYTICS_FILENAME_TEMPLATE = PHARMACY_MODULE_ANALYTICS_FILENAME_TEMPLATE;
            else throw new Exception("Target platform: '" + targetPlatform + "' is not known");

            var filenameOnly = string.Format(ANALYTICS_FILENAME_TEMPLATE, cleanRemoteServer, AppVersion);
            var path = GenericTools.GetAppAnalyticsFolder();
            filename = Path.Combine(path, filenameOnly);

            // With deleteExisting the current copy is removed, so the check below always reseeds
            // from the embedded bytes. File.Delete does not throw when the file is already absent.
            if (deleteExisting)
                File.Delete(filename);

            // check if the file already exists
            if (!File.Exists(filename))
            {
                // if not copy from embedded resources
                byte[] resources;

                // Picks the embedded workbook bytes for the same three platform names. This check
                // mirrors the template selection above.
                if (targetPlatform == "TELBEZO2") resources = Resources.Analytics_TELBEZO2;
                else if (targetPlatform == "TELBEZO3") resources = Resources.Analytics_TELBEZO3;
                else if (targetPlatform == "PHARMACY_MODULE") resources = Resources.Analytics_PharmacyModule;
                else throw new Exception("Target platform: '" + targetPlatform + "' is not known");

                // Written to disk and then passed to GenericTools.MakeFileAccessibleToEveryone.
                // The later open and save calls all work on this same file.
                File.WriteAllBytes(filename, resources);
                GenericTools.MakeFileAccessibleToEveryone(filename);
            }
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any code that references this property fails
        /// to compile.
        /// </summary>
        [Obsolete("This method will be completely removed in the future versions", true)]
        public FileInfo FileInfo { get; private set; }

        /// <summary>
        /// Update for an explicit app version. Unlike the parameterless overload it has no
        /// _isUpdating guard and no catch, so any failure from the server calls or the file write
        /// reaches the caller. GetQueries(targetPlatform, server, version, out success) catches it
        /// and reports it through success.
        /// </summary>
        public void Update(Version currentAppVersion)
        {
            var _ticks = DateTime.Now.Ticks;
            var pattern = string.Format("{0}|{1}|{2}", currentAppVersion, AnalyticsVersion, _ticks);
            var encrypted = DataTransformation.Encrypt(pattern);

            var queryCategories = ServerRequest.GetQueryCategories(remoteServer, encrypted, targetPlatform);
            // When the server reports a latest analytics version, it is stored in the in-memory
            // ANALYTICS_VERSION setting before the file is rewritten, so it becomes part of the
            // new Settings sheet.
            var analyticsVersion = ServerRequest.GetLatestAnalyticsVersion(remoteServer);
            if (analyticsVersion != null)
                UpdateSetting("ANALYTICS_VERSION", analyticsVersion.Value, true);

            // The "s" format gives yyyy-MM-ddTHH:mm:ss, which DateTime.TryParse in
            // ReadGeneralSettingsFromFile reads back into LastUpdated.
            var now = DateTime.Now.ToString("s");
            UpdateSetting("DATE_LAST_UPDATED", now, true);

            // ARVCodes, Settings, MSDSupplies and ARVMSDComponents go through the lazy getters.
            // They therefore come from the current workbook, which is opened if needed, and are
            // copied into the new file. Only the query side comes from the server. Settings
            // already holds the values changed just above.
            WriteToFile(queryCategories, ARVCodes, Settings, MSDSupplies, ARVMSDComponents, filename);
            // Has to follow WriteToFile, because Refresh disposes the old package and rereads the
            // rewritten file.
            Refresh();
        }

        /// <summary>
        /// Guarded update that uses GenericTools.GetVersion as the app version and also stores the
        /// server's query hash. All failures are handled internally.
        /// </summary>
        public void Update()
        {
            // Returns without doing anything while another update is running, unless this instance
            // was created with useForce.
            if (_isUpdating && !useForce) return;
            try
            {
                _isUpdating = true;
                // The flag is raised inside the try so the finally block always lowers it again,
                // whatever happens below.
                var currentAppVersion = GenericTools.GetVersion();
                var _ticks = DateTime.Now.Ticks;
                var pattern = string.Format("{0}|{1}|{2}", currentAppVersion, AnalyticsVersion, _ticks);
                var encrypted = DataTransformation.Encrypt(pattern);

                var queryCategories = ServerRequest.GetQueryCategories(remoteServer, encrypted, targetPlatform);

                var now = DateTime.Now.ToString("s");
                UpdateSetting("DATE_LAST_UPDATED", now, true);

                WriteToFile(queryCategories, ARVCodes, Settings, MSDSupplies, ARVMSDComponents, filename);

                // Fetched and saved only after the workbook has been rewritten. If this step
                // throws, the new workbook stays in place and the catch block runs anyway.
                var queryhash = ServerRequest.GetQueryHash(remoteServer);
                // Saved as a file named "queryhash" in the analytics folder, next to the
                // workbooks.
                var filenameOnly = Path.Combine(GenericTools.GetAppAnalyticsFolder(), "queryhash");
                File.WriteAllText(filenameOnly, queryhash);

                Refresh();
            }
            catch
            {
                // On failure with clearLocalQueriesOnFailure set, the open package is disposed and
                // nulled before the file is deleted, so no reader keeps working with the workbook
                // of the deleted file.
                if (clearLocalQueriesOnFailure)
                {
                    excelPackage?.Dispose();
                    excelPackage = null;
                    File.Delete(filename);
                }
            }
            finally
            {
                // Always cleared, on success and failure alike, so a later Update call can run.
                _isUpdating = false;
            }
        }


        /// <summary>
        /// Drops the open package and rereads queries, categories, display options, settings, MSD
        /// supplies and ARV-MSD components from disk. ARV codes, query groups and query category
        /// groups are not reread here; they keep whatever lists were already cached.
        /// </summary>
        private void Refresh()
        {
            if (excelPackage != null)
            {
                excelPackage.Dispose();
                excelPackage = null;
            }

            // Queries are read before categories. The category-to-query links built in
            // ReadQueryCategoriesFromFile look queries up by Id through the Queries getter.
            ReadQueriesFromFile();
            ReadQueryCategoriesFromFile();
            ReadQueryParameterDisplayOptionsFromFile();
            ReadGeneralSettingsFromFile();
            ReadMSDSuppliesFromFile();
            ReadARVMSDComponentsFromFile();
        }

        /// <summary>
        /// Returns the cached list, parsing the Queries sheet, and with it the QueryParameters
        /// sheet, the first time it is read.
        /// </summary>
        public List<Query> Queries
        {
            get
            {
                if (_Queries == null) ReadQueriesFromFile();
                return _Queries;
            }
        }

        public string AnalyticsVersion
        {
            get
            {
                var version = Assembly.GetEntryAssembly().GetName().Version;
                var _version = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
                return _version;
            }
        }
        /// <summary>
        /// "1.0" unless the Settings sheet has an ANALYTICS_VERSION_NAME row.
        /// </summary>
        public string AnalyticsVersionName
        {
            get
            {
                if (!generalSettingsLoaded) ReadGeneralSettingsFromFile();
                return _AnalyticsVersionName;
            }
        }
        /// <summary>
        /// default(DateTime) unless a DATE_LAST_UPDATED row holds a parseable date.
        /// </summary>
        public DateTime LastUpdated
        {
            get
            {
                if (!generalSettingsLoaded) ReadGeneralSettingsFromFile();
                return _LastUpdated;
            }
        }
        /// <summary>
        /// The first read parses categories, links each category to its queries, and sorts them
        /// according to the criteria and ascendingOrder given to the constructor.
        /// </summary>
        public List<QueryCategory> QueryCategories
        {
            get
            {
                if (_QueryCategories == null)
                    ReadQueryCategoriesFromFile();
                return _QueryCategories;
            }
        }

        /// <summary>
        /// Parsed on first access. ReadQueriesFromFile also reads it to attach a QueryGroup to each
        /// query.
        /// </summary>
        public List<QueryGroup> QueryGroups
        {
            get
            {
                if (_QueryGroups == null)
                    ReadQueryGroupsFromFile();
                return _QueryGroups;
            }
        }

        public List<QueryCategoryGroup> QueryCategoryGroups
        {
            get
            {
                if (_QueryCategoryGroups == null)
                    ReadQueryCategoryGroupsFromFile();
                return _QueryCategoryGroups;
            }
        }

        /// <summary>
        /// Parsed on first access. It can remain null when the workbook or the ARVCodes sheet is
        /// not available.
        /// </summary>
        public List<ARV> ARVCodes
        {
            get
            {
                if (_ARVCodes == null)
                    ReadARVCodesFromFile();
                return _ARVCodes;
            }
        }

        /// <summary>
        /// Always an empty list for platforms other than PHARMACY_MODULE.
        /// </summary>
        public List<MSDSupply> MSDSupplies
        {
            get
            {
                if (_MSDSupplies == null)
                    ReadMSDSuppliesFromFile();
                return _MSDSupplies;
            }
        }
        public List<ARVMSDComponent> ARVMSDComponents
        {
            get
            {
                if (_ARVMSDComponents == null)
                    ReadARVMSDComponentsFromFile();
                return _ARVMSDComponents;
            }
        }

        /// <summary>
        /// UpdateSetting and GetSetting go through this getter, so the Settings sheet is parsed
        /// before any change is made.
        /// </summary>
        public List<Setting> Settings
        {
            get
            {
                if (_Settings == null) ReadGeneralSettingsFromFile();
                return _Settings;
            }
        }

        /// <summary>
        /// Parses the Settings sheet into _Settings and picks out two named settings for the
        /// version-name and last-updated properties. Defaults are assigned first so both properties
        /// have a value even when the sheet lacks those rows.
        /// </summary>
        private void ReadGeneralSettingsFromFile()
        {
            // defaults
            this._AnalyticsVersionName = "1.0";
            this.generalSettingsLoaded = true;

            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[SETTINGS_TAB];
            int idRow, nameRow, descriptionRow, valueRow;
            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;
            valueRow = INVALID_INDEX;


            // Scans row 1 from column 1 to the right until it reaches an empty cell. It records
            // the column number of each known caption. For the layout WriteToFile produces (Id,
            // Name, Value, Description), the result is Id→1, Name→2, Value→3, Description→4.
            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                // A caption that is present but blank ends the whole method, leaving _Settings
                // exactly as it was before, possibly null.
                if (string.IsNullOrWhiteSpace(caption)) return;

                // Captions must match exactly, including case. Unknown captions are skipped, and
                // their columns are simply not read.
                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;
                else if (caption == "Value") valueRow = _col;

                _col++;
            }

            // The existing list is cleared rather than replaced, so any caller still holding the
            // list sees the reloaded content.
            if (_Settings == null)
                _Settings = new List<Setting>();
            _Settings.Clear();


            // Data starts on row 2. Reading stops at the first row whose Id cell is empty or does
            // not parse as an integer. A cell holding the number 12 parses as 12, while "12.5" or
            // text ends the read.
            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, idRow].Value;
                if (_cellValue == null)
                    break;

                var cellValue = _cellValue.ToString();
                int id = 0;
                if (int.TryParse(cellValue, out id))
                {
                    var _Value = string.Empty;
                    // An empty Value cell becomes an empty string. Name and Description use "as
                    // string", so a cell holding a number or date becomes null.
                    _cellValue = worksheet.Cells[_row, valueRow].Value;
                    if (_cellValue != null)
                        _Value = _cellValue.ToString();

                    var setting = new Setting
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                        Value = _Value
                    };

                    _Settings.Add(setting);

                    if (setting.Name == "ANALYTICS_VERSION_NAME")
                    {
                        this._AnalyticsVersionName = setting.Value;
                    }
                    else if (setting.Name == "DATE_LAST_UPDATED")
                    {
                        DateTime date;
                        // Parsed with the current culture. If the value does not parse,
                        // _LastUpdated keeps its previous value.
                        var parsed = DateTime.TryParse(setting.Value, out date);
                        if (parsed)
                            this._LastUpdated = date;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same header-then-rows parsing as the other readers, for the ARV code sheet. A missing
        /// package or sheet returns early and leaves _ARVCodes unset.
        /// </summary>
        private void ReadARVCodesFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            // Checked again after the initialization attempt, so a package that could not be
            // created leads to a plain return.
            if (excelPackage == null) return;

            var worksheet = excelPackage.Workbook.Worksheets[ARV_CODES_TAB];
            if (worksheet == null) return;

            int idRow, nameRow, descriptionRow, combinationRow, categoryRow;
            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;
            combinationRow = INVALID_INDEX;
            categoryRow = INVALID_INDEX;


            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;
                else if (caption == "Combination") combinationRow = _col;
                else if (caption == "Category") categoryRow = _col;

                _col++;
            }

            if (_ARVCodes == null)
                _ARVCodes = new List<ARV>();

            _ARVCodes.Clear();

            // Rows start at 2 and stop at the first empty or non-integer Id cell. The remaining
            // fields are read as strings, and a cell of any other type becomes null.
            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, idRow].Value;
                if (_cellValue == null)
                    break;

                var cellValue = _cellValue.ToString();
                int id = 0;
                if (int.TryParse(cellValue, out id))
                {
                    var ARV = new ARV
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                        Combination = worksheet.Cells[_row, combinationRow].Value as string,
                        Category = worksheet.Cells[_row, categoryRow].Value as string
                    };

                    _ARVCodes.Add(ARV);
                }
                else
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Only PHARMACY_MODULE workbooks are parsed. Any other platform gets an empty list without
        /// the workbook being opened.
        /// </summary>
        private void ReadMSDSuppliesFromFile()
        {
            if (targetPlatform != "PHARMACY_MODULE") { _MSDSupplies = new List<MSDSupply>(); }
            else
            {
                if (excelPackage == null)
                    InitializeExcelPackage();

                var worksheet = excelPackage.Workbook.Worksheets[MSD_SUPPLIES_TAB];

                int theOrderRow, theOrderOldRow, msdCodeRow, msdCodeNewRow, supplyDescriptionRow, theFormRow, unitOfDispensingRow;
                int unitOfIssueRow, dispenseUnitsPerUnitOfIssueRow, noLongerInUseRow, arvRow, cotrimoxazoleRow, longFormRow;

                theOrderRow = INVALID_INDEX;
                theOrderOldRow = INVALID_INDEX;
                msdCodeRow = INVALID_INDEX;
                msdCodeNewRow = INVALID_INDEX;
                supplyDescriptionRow = INVALID_INDEX;
                theFormRow = INVALID_INDEX;
                unitOfDispensingRow = INVALID_INDEX;
                unitOfIssueRow = INVALID_INDEX;
                dispenseUnitsPerUnitOfIssueRow = INVALID_INDEX;
                noLongerInUseRow = INVALID_INDEX;
                arvRow = INVALID_INDEX;
                cotrimoxazoleRow = INVALID_INDEX;
                longFormRow = INVALID_INDEX;

                int _row = 1;
                int _col = 1;
                while (true)
                {
                    var cellValue = worksheet.Cells[_row, _col].Value;
                    if (cellValue == null)
                        break;

                    var caption = cellValue.ToString();
                    if (string.IsNullOrWhiteSpace(caption)) return;

                    // The caption "MSDcode" is matched with a lowercase "c", the same spelling
                    // WriteToFile writes. "MSDCodeNew" is a separate column.
                    if (caption == "TheOrder") theOrderRow = _col;
                    else if (caption == "TheOrderOld") theOrderOldRow = _col;
                    else if (caption == "MSDcode") msdCodeRow = _col;
                    else if (caption == "MSDCodeNew") msdCodeNewRow = _col;
                    else if (caption == "SupplyDescription") supplyDescriptionRow = _col;
                    else if (caption == "TheForm") theFormRow = _col;
                    else if (caption == "UnitOfDispensing") unitOfDispensingRow = _col;
                    else if (caption == "UnitOfIssue") unitOfIssueRow = _col;
                    else if (caption == "DispenseUnitsPerUnitOfIssue") dispenseUnitsPerUnitOfIssueRow = _col;
                    else if (caption == "NoLongerInUse") noLongerInUseRow = _col;
                    else if (caption == "ARV") arvRow = _col;
                    else if (caption == "Cotrimoxazole") cotrimoxazoleRow = _col;
                    else if (caption == "LongForm") longFormRow = _col;

                    _col++;
                }

                if (_MSDSupplies == null)
                    _MSDSupplies = new List<MSDSupply>();

                _MSDSupplies.Clear();

                while (true)
                {
                    _row++;

                    // Rows are keyed on the MSDcode column, not on an Id column. The first empty
                    // or non-integer MSD code ends the read.
                    var _cellValue = worksheet.Cells[_row, msdCodeRow].Value;
                    if (_cellValue == null)
                        break;

                    var cellValue = _cellValue.ToString();
                    int msdCode;
                    if (int.TryParse(cellValue, out msdCode))
                    {
                        // TheOrder, TheOrderOld and MSDCodeNew get a value when the cell's text
                        // parses as an integer, so a whole double also counts; anything else gives
                        // null. The four flags are unboxed with (bool), so every row needs a
                        // boolean in each of those cells.
                        var msdSupply = new MSDSupply
                        {
                            TheOrder = ToNullableInt(worksheet.Cells[_row, theOrderRow].Value),
                            TheOrderOld = ToNullableInt(worksheet.Cells[_row, theOrderOldRow].Value),
                            MSDcode = msdCode,
                            MSDCodeNew = ToNullableInt(worksheet.Cells[_row, msdCodeNewRow].Value),
                            SupplyDescription = worksheet.Cells[_row, supplyDescriptionRow].Value as string,
                            TheForm = worksheet.Cells[_row, theFormRow].Value as string,
                            UnitOfDispensing = worksheet.Cells[_row, unitOfDispensingRow].Value as string,
                            UnitOfIssue = worksheet.Cells[_row, unitOfIssueRow].Value as string,
                            DispenseUnitsPerUnitOfIssue = worksheet.Cells[_row, dispenseUnitsPerUnitOfIssueRow].Value as string,
                            NoLongerInUse = (bool)worksheet.Cells[_row, noLongerInUseRow].Value,
                            ARV = (bool)worksheet.Cells[_row, arvRow].Value,
                            Cotrimoxazole = (bool)worksheet.Cells[_row, cotrimoxazoleRow].Value,
                            LongForm = (bool)worksheet.Cells[_row, longFormRow].Value
                        };

                        _MSDSupplies.Add(msdSupply);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Turns a cell value into an int by parsing its text. For example, 5 gives 5, "5" gives 5,
        /// 5.5 gives null, and an empty cell gives null.
        /// </summary>
        private static int? ToNullableInt(object value)
        {
            if (value == null) return null;
            int result;
            if (int.TryParse(value.ToString(), out result)) return result;
            return null;
        }

        /// <summary>
        /// Parses the ARV-to-MSD component links for PHARMACY_MODULE workbooks. Every other
        /// platform gets an empty list.
        /// </summary>
        private void ReadARVMSDComponentsFromFile()
        {
            if (targetPlatform != "PHARMACY_MODULE") { _ARVMSDComponents = new List<ARVMSDComponent>(); }
            else
            {
                if (excelPackage == null)
                    InitializeExcelPackage();

                var worksheet = excelPackage.Workbook.Worksheets[ARV_MSD_COMPONENTS_TAB];

                int arvCodeRow, setNumberRow, msdCodeRow;

                arvCodeRow = INVALID_INDEX;
                setNumberRow = INVALID_INDEX;
                msdCodeRow = INVALID_INDEX;

                int _row = 1;
                int _col = 1;
                while (true)
                {
                    var cellValue = worksheet.Cells[_row, _col].Value;
                    if (cellValue == null)
                        break;

                    var caption = cellValue.ToString();
                    if (string.IsNullOrWhiteSpace(caption)) return;

                    if (caption == "ARVCode") arvCodeRow = _col;
                    else if (caption == "SetNumber") setNumberRow = _col;
                    else if (caption == "MSDCode") msdCodeRow = _col;

                    _col++;
                }

                if (_ARVMSDComponents == null)
                    _ARVMSDComponents = new List<ARVMSDComponent>();

                _ARVMSDComponents.Clear();

                while (true)
                {
                    _row++;

                    // The loop is driven by the MSDCode column. A non-integer MSDCode ends the
                    // read. A row whose ARVCode or SetNumber does not parse is skipped, and the
                    // loop moves on to the next row.
                    var _cellValue = worksheet.Cells[_row, msdCodeRow].Value;
                    if (_cellValue == null)
                        break;

                    int msdCode;
                    bool success = int.TryParse(_cellValue.ToString(), out msdCode);
                    if (success)
                    {
                        _cellValue = worksheet.Cells[_row, arvCodeRow].Value;
                        int arvCode;
                        // ToString is called on the ARVCode and SetNumber cells directly, so every
                        // row with an integer MSDCode needs both cells filled.
                        success = int.TryParse(_cellValue.ToString(), out arvCode);
                        if (success)
                        {
                            _cellValue = worksheet.Cells[_row, setNumberRow].Value;
                            int setNumber;
                            success = int.TryParse(_cellValue.ToString(), out setNumber);
                            if (success)
                            {
                                var arvMSDComponent = new ARVMSDComponent
                                {
                                    ARVCode = arvCode,
                                    SetNumber = setNumber,
                                    MSDCode = msdCode
                                };
                                _ARVMSDComponents.Add(arvMSDComponent);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the Queries sheet and then the QueryParameters sheet, which attaches each
        /// parameter to its query. The Definition column is stored into Definition_SHA512 as plain
        /// cell text.
        /// </summary>
        private void ReadQueriesFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[QUERIES_TAB];


            int idRow, nameRow, descriptionRow, definitionRow, linkageRow, hasAssociatedQueryRow, queryGroupIdRow, targetPlatformIdRow, codeRow;
            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;
            definitionRow = INVALID_INDEX;
            linkageRow = INVALID_INDEX;
            hasAssociatedQueryRow = INVALID_INDEX;
            queryGroupIdRow = INVALID_INDEX;
            targetPlatformIdRow = INVALID_INDEX;
            codeRow = INVALID_INDEX;

            int _row, _col;
            _row = 1;
            _col = 1;

            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;
                else if (caption == "Definition") definitionRow = _col;
                else if (caption == "LinkageName") linkageRow = _col;
                else if (caption == "HasAssociatedQuery") hasAssociatedQueryRow = _col;
                else if (caption == "QueryGroupId") queryGroupIdRow = _col;
                else if (caption == "TargetPlatformId") targetPlatformIdRow = _col;
                else if (caption == CODE_SORTING) codeRow = _col;

                _col++;
            }

            if (_Queries == null)
                _Queries = new List<Query>();
            _Queries.Clear();

            // A single TargetPlatform object is built from this instance's platform name, with no
            // Id assigned, and is shared by every query read in this pass.
            var t = new TargetPlatform
            {
                Name = this.targetPlatform,
                Description = this.targetPlatform,
            };

            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, idRow].Value;

                if (_cellValue == null)
                    break;

                var cellValue = _cellValue.ToString();
                int id = 0;
                if (int.TryParse(cellValue, out id))
                {
                    // HasAssociatedQuery is false for an empty cell and otherwise goes through
                    // bool.Parse, which accepts "True" or "False" in any case. QueryGroupId and
                    // TargetPlatformId are null for an empty cell and otherwise go through
                    // int.Parse.
                    var query = new Query
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                        Definition_SHA512 = worksheet.Cells[_row, definitionRow].Value as string,
                        LinkageName = worksheet.Cells[_row, linkageRow].Value as string,
                        HasAssociatedQuery = worksheet.Cells[_row, hasAssociatedQueryRow].Value != null && bool.Parse(worksheet.Cells[_row, hasAssociatedQueryRow].Value.ToString()),
                        QueryGroupId = worksheet.Cells[_row, queryGroupIdRow].Value == null ? (Nullable<int>)null : int.Parse(worksheet.Cells[_row, queryGroupIdRow].Value.ToString()),
                        TargetPlatformId = worksheet.Cells[_row, targetPlatformIdRow].Value == null ? (Nullable<int>)null : int.Parse(worksheet.Cells[_row, targetPlatformIdRow].Value.ToString()),
                        Code = worksheet.Cells[_row, codeRow].Value as string,
                        Parameters = new List<QueryParameter>(),  // to be filled up with ->ReadQueryParametersFromFile 
                        TargetPlatform = t,
                    };
                    // Reading QueryGroups here parses the QueryGroups sheet on first use.
                    // SingleOrDefault gives null when no group has the Id, and throws when two
                    // groups share it.
                    if (query.QueryGroupId != null) query.QueryGroup = QueryGroups.SingleOrDefault(g => g.Id == query.QueryGroupId.Value);
                    _Queries.Add(query);
                }
                else
                {
                    break;
                }
            }

            // Runs after every row has been read, so associations can point at any query.
            // Parameters come last because each one is attached to an already-loaded query.
            Query.SetAssociatedQueries(_Queries, this.targetPlatform);
            ReadQueryParametersFromFile();
        }

        /// <summary>
        /// Parses the QueryParameters sheet into _QueryParameters and appends each parameter to the
        /// Parameters list of its query.
        /// </summary>
        private void ReadQueryParametersFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[QUERY_PARAMETERS_TAB];

            int idRow, nameRow, descriptionRow, internalNameRow, dataTypeRow, dataTypeMetadataRow, queryIdRow, queryParameterDisplayOptionIdRow;

            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;
            internalNameRow = INVALID_INDEX;
            dataTypeRow = INVALID_INDEX;
            dataTypeMetadataRow = INVALID_INDEX;
            queryIdRow = INVALID_INDEX;
            queryParameterDisplayOptionIdRow = INVALID_INDEX;

            int _row, _col;
            _row = 1;
            _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == "InternalName") internalNameRow = _col;
                else if (caption == "DataType") dataTypeRow = _col;
                else if (caption == "DataTypeMetadata") dataTypeMetadataRow = _col;
                else if (caption == "QueryId") queryIdRow = _col;
                else if (caption == "QueryParameterDisplayOptionId") queryParameterDisplayOptionIdRow = _col;
                else if (caption == "Description") descriptionRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;

                _col++;
            }

            if (_QueryParameters == null)
                _QueryParameters = new List<QueryParameter>();
            _QueryParameters.Clear();

            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, idRow].Value;

                if (_cellValue == null)
                    break;

                var cellValue = _cellValue.ToString();
                int id = 0;
                if (int.TryParse(cellValue, out id))
                {
                    var queryParameter = new QueryParameter
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                        InternalName = worksheet.Cells[_row, internalNameRow].Value as string,
                        DataType = worksheet.Cells[_row, dataTypeRow].Value as string,
                        DataTypeMetadata = worksheet.Cells[_row, dataTypeMetadataRow].Value as string,
                        QueryId = int.Parse(worksheet.Cells[_row, queryIdRow].Value.ToString()),
                        QueryParameterDisplayOptionId = int.Parse(worksheet.Cells[_row, queryParameterDisplayOptionIdRow].Value.ToString())
                    };
                    _QueryParameters.Add(queryParameter);

                    // _Queries is already filled when this runs from ReadQueriesFromFile, so the
                    // getter does not parse again. Single requires exactly one query with this Id.
                    var query = Queries.Single(q => q.Id == queryParameter.QueryId);
                    query.Parameters.Add(queryParameter);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Parses the QueryCategories sheet, resolves each category's group, links the categories
        /// to their queries and then applies the configured sort.
        /// </summary>
        private void ReadQueryCategoriesFromFile()
        {
            if (excelPackage == null)
            {
                Log("Initializing ExcelPackage");
                InitializeExcelPackage();
            }

            var worksheet = excelPackage.Workbook.Worksheets[QUERY_CATEGORIES_TAB];

            // A missing sheet is only written to the log, and the method carries on.
            if (worksheet == null)
            {
                var msg = "Excel Sheet 'QueryCategories' is not found or inaccessible";
                Log(msg);
            }

            int idRow, nameRow, descriptionRow, queryCategoryGroupIdRow, targetPlatformIdRow;

            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;
            queryCategoryGroupIdRow = INVALID_INDEX;
            targetPlatformIdRow = INVALID_INDEX;

            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;
                else if (caption == "QueryCategoryGroupId") queryCategoryGroupIdRow = _col;
                else if (caption == "TargetPlatformId") targetPlatformIdRow = _col;

                _col++;
            }

            if (_QueryCategories == null)
                _QueryCategories = new List<QueryCategory>();
            _QueryCategories.Clear();

            // As with queries, one shared TargetPlatform named after this instance's platform is
            // assigned to every category.
            var t = new TargetPlatform
            {
                Name = this.targetPlatform,
                Description = this.targetPlatform,
            };

            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, idRow].Value;

                if (_cellValue == null)
                    break;

                var cellValue = _cellValue.ToString();
                int id = 0;
                if (int.TryParse(cellValue, out id))
                {
                    var queryCategory = new QueryCategory
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                        QueryCategoryGroupId = worksheet.Cells[_row, queryCategoryGroupIdRow].Value == null ? (Nullable<int>)null : int.Parse(worksheet.Cells[_row, queryCategoryGroupIdRow].Value.ToString()),
                        TargetPlatformId = worksheet.Cells[_row, targetPlatformIdRow].Value == null ? (Nullable<int>)null : int.Parse(worksheet.Cells[_row, targetPlatformIdRow].Value.ToString()),
                        Queries = new List<Query>(),    // to be filled up with ->ReadQueryCategoryQueriesFromFile
                        TargetPlatform = t
                    };
                    // Reading QueryCategoryGroups here parses that sheet on first use.
                    // SingleOrDefault gives null when no group matches and throws when two groups
                    // share the Id.
                    if (queryCategory.QueryCategoryGroupId != null) queryCategory.QueryCategoryGroup = this.QueryCategoryGroups.SingleOrDefault(g => g.Id == queryCategory.QueryCategoryGroupId.Value);
                    _QueryCategories.Add(queryCategory);
                }
                else
                {
                    break;
                }
            }

            // Linking has to come before sorting, because the sort reorders each category's
            // Queries list, which is empty until the links are read.
            ReadQueryCategoryQueriesFromFile();
            ArrangeQueryCategoriesBasedOnGlobalConfiguration();
        }

        /// <summary>
        /// Parses the QueryGroups sheet. When the sheet is absent, a sheet holding only the header
        /// row is added to the in-memory package and an empty list is cached. The file on disk is
        /// not changed here.
        /// </summary>
        private void ReadQueryGroupsFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[QUERY_GROUPS_TAB];

            if (worksheet == null)
            {
                // Add Query Groups tab 
                worksheet = excelPackage.Workbook.Worksheets.Add(QUERY_GROUPS_TAB);

                // Update header info for the newly added tab
                worksheet.Cells[1, 1].Value = "Id";
                worksheet.Cells[1, 2].Value = "Name";
                worksheet.Cells[1, 3].Value = "Description";

                _QueryGroups = new List<QueryGroup>();

                return;
            }

            int idRow, nameRow, descriptionRow;

            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;

            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;

                _col++;
            }

            if (_QueryGroups == null)
                _QueryGroups = new List<QueryGroup>();
            _QueryGroups.Clear();

            while (true)
            {
                _row++;
                // Rows stop at the first empty or non-integer Id cell. Name and Description become
                // null when the cell is not text.
                if (worksheet.Cells[_row, idRow].Value == null) { break; }

                var _cellValue = worksheet.Cells[_row, idRow].Value.ToString();
                int id = 0;
                if (int.TryParse(_cellValue, out id))
                {
                    var queryGroup = new QueryGroup
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                    };
                    _QueryGroups.Add(queryGroup);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same logic as ReadQueryGroupsFromFile, applied to the QueryCategoryGroups sheet. A
        /// missing sheet is added in memory with its header, and an empty list is cached.
        /// </summary>
        private void ReadQueryCategoryGroupsFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[QUERY_CATEGORY_GROUPS_TAB];

            if (worksheet == null)
            {
                // Add Query Category Groups tab 
                worksheet = excelPackage.Workbook.Worksheets.Add(QUERY_CATEGORY_GROUPS_TAB);

                // Update header info for the newly added tab
                worksheet.Cells[1, 1].Value = "Id";
                worksheet.Cells[1, 2].Value = "Name";
                worksheet.Cells[1, 3].Value = "Description";

                _QueryCategoryGroups = new List<QueryCategoryGroup>();

                return;
            }

            int idRow, nameRow, descriptionRow;

            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;

            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;

                _col++;
            }

            if (_QueryCategoryGroups == null)
                _QueryCategoryGroups = new List<QueryCategoryGroup>();
            _QueryCategoryGroups.Clear();

            while (true)
            {
                _row++;
                if (worksheet.Cells[_row, idRow].Value == null) { break; }

                var _cellValue = worksheet.Cells[_row, idRow].Value.ToString();
                int id = 0;
                if (int.TryParse(_cellValue, out id))
                {
                    var queryCategoryGroup = new QueryCategoryGroup
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string,
                    };
                    _QueryCategoryGroups.Add(queryCategoryGroup);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// With the Name criterion, both categories and their queries are sorted by Name. With
        /// Code, only the queries inside each category are sorted, by Code, and the categories keep
        /// sheet order. Any other criterion leaves everything as read. For example, Code ascending
        /// turns queries coded "B2", "A1" into "A1", "B2".
        /// </summary>
        private void ArrangeQueryCategoriesBasedOnGlobalConfiguration()
        {
            if (criteria == NAME_SORTING)
            {
                if (ascendingOrder)
                    _QueryCategories = _QueryCategories.OrderBy(c => c.Name).ToList();
                else
                    _QueryCategories = _QueryCategories.OrderByDescending(c => c.Name).ToList();
            }

            // Each sort builds a new list and assigns it back to the category, so Queries lists
            // captured before sorting keep their old order.
            for (int i = 0; i < _QueryCategories.Count; i++)
            {
                var cc = _QueryCategories[i];
                if (criteria == NAME_SORTING)
                {
                    if (ascendingOrder)
                        cc.Queries = cc.Queries.OrderBy(q => q.Name).ToList();
                    else
                        cc.Queries = cc.Queries.OrderByDescending(q => q.Name).ToList();
                }
                else if (criteria == CODE_SORTING)
                {
                    if (ascendingOrder)
                        cc.Queries = cc.Queries.OrderBy(q => q.Code).ToList();
                    else
                        cc.Queries = cc.Queries.OrderByDescending(q => q.Code).ToList();
                }
            }
        }

        /// <summary>
        /// Reads QueryCategory_Id/Query_Id pairs and adds each referenced query to its category's
        /// Queries list. A query listed under several categories is the same Query object in each
        /// of them.
        /// </summary>
        private void ReadQueryCategoryQueriesFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[QUERY_CATEGORY_QUERIES_TAB];

            int queryCategoryIdRow, queryIdRow;
            queryCategoryIdRow = INVALID_INDEX;
            queryIdRow = INVALID_INDEX;

            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "QueryCategory_Id") queryCategoryIdRow = _col;
                else if (caption == "Query_Id") queryIdRow = _col;

                _col++;
            }


            // Pairs start on row 2. A non-integer category id or query id ends the loop.
            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, queryCategoryIdRow].Value;

                if (_cellValue == null)
                    break;
                var cellValue = _cellValue.ToString();

                int queryCategoryId = 0;
                bool success = int.TryParse(cellValue, out queryCategoryId);
                if (success)
                {
                    _cellValue = worksheet.Cells[_row, queryIdRow].Value;
                    // An empty Query_Id cell ends the whole method. Since nothing follows the
                    // loop, this stops linking in the same way as a break would.
                    if (_cellValue == null) return;
                    cellValue = _cellValue.ToString();

                    int queryId = 0;
                    success = int.TryParse(cellValue, out queryId);
                    if (success)
                    {
                        // _QueryCategories is already set by the caller, so this getter does not
                        // parse again, while Queries parses on first use. Both lookups need
                        // exactly one match for the given id.
                        var category = QueryCategories.Single(c => c.Id == queryCategoryId);
                        var query = Queries.Single(q => q.Id == queryId);
                        category.Queries.Add(query);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Parses the display-option sheet into its list. When the sheet is absent, the method
        /// returns and the list keeps its previous content.
        /// </summary>
        private void ReadQueryParameterDisplayOptionsFromFile()
        {
            if (excelPackage == null)
                InitializeExcelPackage();

            var worksheet = excelPackage.Workbook.Worksheets[QUERY_PARAMETER_DISPLAY_OPTIONS_TAB];

            if (worksheet == null)
                return;

            int idRow, nameRow, descriptionRow;

            idRow = INVALID_INDEX;
            nameRow = INVALID_INDEX;
            descriptionRow = INVALID_INDEX;

            int _row = 1;
            int _col = 1;
            while (true)
            {
                var cellValue = worksheet.Cells[_row, _col].Value;
                if (cellValue == null)
                    break;

                var caption = cellValue.ToString();
                if (string.IsNullOrWhiteSpace(caption)) return;

                if (caption == "Id") idRow = _col;
                else if (caption == NAME_SORTING) nameRow = _col;
                else if (caption == "Description") descriptionRow = _col;

                _col++;
            }

            if (_QueryParameterDisplayOptions == null)
                _QueryParameterDisplayOptions = new List<QueryParameterDisplayOption>();
            _QueryParameterDisplayOptions.Clear();

            while (true)
            {
                _row++;

                var _cellValue = worksheet.Cells[_row, idRow].Value;

                if (_cellValue == null)
                    break;

                var cellValue = _cellValue.ToString();
                int id = 0;
                if (int.TryParse(cellValue, out id))
                {
                    var qpdo = new QueryParameterDisplayOption
                    {
                        Id = id,
                        Name = worksheet.Cells[_row, nameRow].Value as string,
                        Description = worksheet.Cells[_row, descriptionRow].Value as string
                    };
                    _QueryParameterDisplayOptions.Add(qpdo);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the workbook at filename with the password. If that fails, the exception details
        /// are logged, PrepareTargetFilename is rerun (which reseeds the file only when it is
        /// missing), and the open is tried once more. A second failure reaches the caller.
        /// </summary>
        private void InitializeExcelPackage()
        {
            try
            {
                var fi = new FileInfo(filename);
                excelPackage = new ExcelPackage(fi, ANALYTICS_FILE_PASSWORD);
            }
            catch (Exception ex)
            {
                var detained = GenericTools.ExceptionDetails(ex, true);
                Log(detained);

                this.PrepareTargetFilename();
                var fi = new FileInfo(filename);
                excelPackage = new ExcelPackage(fi, ANALYTICS_FILE_PASSWORD);
            }
        }

        /// <summary>
        /// Like InitializeExcelPackage, but it seeds the file from the embedded resource before the
        /// first open attempt whenever no file exists.
        /// </summary>
        private void InitializeEmbeddedExcelPackage()
        {
            try
            {
                if (!File.Exists(filename))
                    PrepareTargetFilename();

                var fi = new FileInfo(filename);
                excelPackage = new ExcelPackage(fi, ANALYTICS_FILE_PASSWORD);
            }
            catch (Exception ex)
            {
                var detained = GenericTools.ExceptionDetails(ex, true);
                Log(detained);

                this.PrepareTargetFilename();
                var fi = new FileInfo(filename);
                excelPackage = new ExcelPackage(fi, ANALYTICS_FILE_PASSWORD);
            }
        }

        /// <summary>
        /// Changes only the in-memory Settings list, and the change reaches disk only when
        /// WriteToFile runs. The first setting with a matching name is updated. Otherwise, if
        /// allowed, a new setting is appended with Id 0 and no Description. Both cases return true,
        /// and false comes back only when the name is missing and creation is off.
        /// </summary>
        public bool UpdateSetting(string settingName, string value, bool createIfNotExisting = true)
        {
            foreach (var setting in this.Settings)
            {
                if (setting.Name == settingName)
                {
                    setting.Value = value;
                    return true;
                }
            }

            if (createIfNotExisting)
            {
                var setting = new Setting
                {
                    Name = settingName,
                    Value = value
                };
                this.Settings.Add(setting);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// SingleOrDefault returns null when no setting has the name and throws when two settings
        /// share it.
        /// </summary>
        private Setting GetSetting(string settingName)
        {
            var setting = this.Settings.Where(s => s.Name == settingName).SingleOrDefault();
            return setting;
        }

        /// <summary>
        /// Builds a new workbook in memory from the given lists and saves it to filename with the
        /// password, replacing any earlier content. It reads only its arguments, and the instance
        /// caches are not touched.
        /// </summary>
        private static void WriteToFile(List<DataModels.Models.Reporting.QueryCategory> queryCategories, List<ARV> arvCodes, List<Setting> settings, List<UIComponents.Models.MSDSupply> msdSupplies, List<ARVMSDComponent> arvMsdComponents, string filename)
        {
            using (var excelPackage = new ExcelPackage())
            {
                var queryCategoryWorksheet = excelPackage.Workbook.Worksheets.Add(QUERY_CATEGORIES_TAB);
                // Queries are deduplicated by Id across categories, while every category/query
                // pair is kept. If categories 1 and 2 both hold query 7, the Queries sheet gets
                // one row for 7 and QueryCategoryQueries gets the rows 1|7 and 2|7.
                var queries = new List<DataModels.Models.Reporting.Query>();  // used to keep track of the queries to be included in the excel sheet
                var queryCategoryQueries = new List<Tuple<int, int>>();
                var queryGroups = new List<QueryGroup>();
                var queryCategoryGroups = new List<QueryCategoryGroup>();

                // add header
                queryCategoryWorksheet.Cells[1, 1].Value = "Id";
                queryCategoryWorksheet.Cells[1, 2].Value = "Name";
                queryCategoryWorksheet.Cells[1, 3].Value = "Description";
                queryCategoryWorksheet.Cells[1, 4].Value = "QueryCategoryGroupId";
                queryCategoryWorksheet.Cells[1, 5].Value = "TargetPlatformId";


                for (int i = 0; i < queryCategories.Count; i++)
                {
                    var queryCategory = queryCategories[i];
                    // Data goes to row i + 2 because row 1 holds the header. The same offset is
                    // used for every sheet written below.
                    queryCategoryWorksheet.Cells[i + 2, 1].Value = queryCategory.Id;
                    queryCategoryWorksheet.Cells[i + 2, 2].Value = queryCategory.Name;
                    queryCategoryWorksheet.Cells[i + 2, 3].Value = queryCategory.Description;
                    queryCategoryWorksheet.Cells[i + 2, 4].Value = queryCategory.QueryCategoryGroupId;
                    queryCategoryWorksheet.Cells[i + 2, 5].Value = queryCategory.TargetPlatformId;


                    foreach (var query in queryCategory.Queries)
                    {
                        bool notFound = queries.Where(q => q.Id == query.Id).Count() == 0;
                        if (notFound)
                            queries.Add(query);

                        var queryCategoryQuery = new Tuple<int, int>(queryCategory.Id, query.Id);
                        queryCategoryQueries.Add(queryCategoryQuery);
                    }

                    // Category groups are gathered only from categories that reference one, and
                    // each group Id is written once.
                    if (queryCategory.QueryCategoryGroup != null)
                    {
                        bool notFound = queryCategoryGroups.Where(queryCategoryGroup => queryCategoryGroup.Id == queryCategory.QueryCategoryGroup.Id).Count() == 0;
                        if (notFound)
                            queryCategoryGroups.Add(queryCategory.QueryCategoryGroup);
                    }
                }

                // add header
                var queryWorksheet = excelPackage.Workbook.Worksheets.Add(QUERIES_TAB);
                queryWorksheet.Cells[1, 1].Value = "Id";
                queryWorksheet.Cells[1, 2].Value = "Name";
                queryWorksheet.Cells[1, 3].Value = "Description";
                queryWorksheet.Cells[1, 4].Value = "Definition";
                queryWorksheet.Cells[1, 5].Value = "LinkageName";
                queryWorksheet.Cells[1, 6].Value = "HasAssociatedQuery";
                queryWorksheet.Cells[1, 7].Value = "QueryGroupId";
                queryWorksheet.Cells[1, 8].Value = "TargetPlatformId";
                queryWorksheet.Cells[1, 9].Value = "Code";

                // A single row counter runs across all queries, because every query's parameters
                // share one sheet. Query A with 2 parameters followed by query B with 1 fills rows
                // 2, 3 and 4.
                int queryParameterRow = 1;
                var queryParameterWorksheet = excelPackage.Workbook.Worksheets.Add(QUERY_PARAMETERS_TAB);
                queryParameterWorksheet.Cells[queryParameterRow, 1].Value = "Id";
                queryParameterWorksheet.Cells[queryParameterRow, 2].Value = "Name";
                queryParameterWorksheet.Cells[queryParameterRow, 3].Value = "Description";
                queryParameterWorksheet.Cells[queryParameterRow, 4].Value = "InternalName";
                queryParameterWorksheet.Cells[queryParameterRow, 5].Value = "DataType";
                queryParameterWorksheet.Cells[queryParameterRow, 6].Value = "DataTypeMetadata";
                queryParameterWorksheet.Cells[queryParameterRow, 7].Value = "QueryId";
                queryParameterWorksheet.Cells[queryParameterRow, 8].Value = "QueryParameterDisplayOptionId";
                queryParameterRow++;

                for (int i = 0; i < queries.Count; i++)
                {
                    var query = queries[i];
                    queryWorksheet.Cells[i + 2, 1].Value = query.Id;
                    queryWorksheet.Cells[i + 2, 2].Value = query.Name;
                    queryWorksheet.Cells[i + 2, 3].Value = query.Description;
                    queryWorksheet.Cells[i + 2, 4].Value = query.Definition_SHA512;
                    queryWorksheet.Cells[i + 2, 5].Value = query.LinkageName;
                    queryWorksheet.Cells[i + 2, 6].Value = query.HasAssociatedQuery;
                    queryWorksheet.Cells[i + 2, 7].Value = query.QueryGroupId;
                    queryWorksheet.Cells[i + 2, 8].Value = query.TargetPlatformId;
                    queryWorksheet.Cells[i + 2, 9].Value = query.Code;


                    for (int j = 0; j < query.Parameters.Count; j++)
                    {
                        var queryParameter = query.Parameters[j];
                        queryParameterWorksheet.Cells[queryParameterRow, 1].Value = queryParameter.Id;
                        queryParameterWorksheet.Cells[queryParameterRow, 2].Value = queryParameter.Name;
                        queryParameterWorksheet.Cells[queryParameterRow, 3].Value = queryParameter.Description;
                        queryParameterWorksheet.Cells[queryParameterRow, 4].Value = queryParameter.InternalName;
                        queryParameterWorksheet.Cells[queryParameterRow, 5].Value = queryParameter.DataType;
                        queryParameterWorksheet.Cells[queryParameterRow, 6].Value = queryParameter.DataTypeMetadata;
                        queryParameterWorksheet.Cells[queryParameterRow, 7].Value = queryParameter.QueryId;
                        queryParameterWorksheet.Cells[queryParameterRow, 8].Value = queryParameter.QueryParameterDisplayOptionId;
                        queryParameterRow++;
                    }

                    // Query groups are gathered from the deduplicated queries, and each group Id
                    // is written once.
                    if (query.QueryGroup != null)
                    {
                        bool notFound = queryGroups.Where(group => group.Id == query.QueryGroup.Id).Count() == 0;
                        if (notFound) queryGroups.Add(query.QueryGroup);
                    }
                }

                var queryCategoryQueriesWorksheet = excelPackage.Workbook.Worksheets.Add(QUERY_CATEGORY_QUERIES_TAB);
                queryCategoryQueriesWorksheet.Cells[1, 1].Value = "QueryCategory_Id";
                queryCategoryQueriesWorksheet.Cells[1, 2].Value = "Query_Id";
                for (int i = 0; i < queryCategoryQueries.Count; i++)
                {
                    var queryCategoryQuery = queryCategoryQueries[i];
                    queryCategoryQueriesWorksheet.Cells[i + 2, 1].Value = queryCategoryQuery.Item1;
                    queryCategoryQueriesWorksheet.Cells[i + 2, 2].Value = queryCategoryQuery.Item2;
                }

                // Let's create the ARV Codes
                var ARVWorksheet = excelPackage.Workbook.Worksheets.Add(ARV_CODES_TAB);
                ARVWorksheet.Cells[1, 1].Value = "Id";
                ARVWorksheet.Cells[1, 2].Value = "Name";
                ARVWorksheet.Cells[1, 3].Value = "Description";
                ARVWorksheet.Cells[1, 4].Value = "Combination";
                ARVWorksheet.Cells[1, 5].Value = "Category";
                for (int i = 0; i < arvCodes.Count; i++)
                {
                    var arvCode = arvCodes[i];
                    ARVWorksheet.Cells[i + 2, 1].Value = arvCode.Id;
                    ARVWorksheet.Cells[i + 2, 2].Value = arvCode.Name;
                    ARVWorksheet.Cells[i + 2, 3].Value = arvCode.Description;
                    ARVWorksheet.Cells[i + 2, 4].Value = arvCode.Combination;
                    ARVWorksheet.Cells[i + 2, 5].Value = arvCode.Category;
                }

                // Let's create the MSD Supplies
                var MSDSuppliesWorksheet = excelPackage.Workbook.Worksheets.Add(MSD_SUPPLIES_TAB);
                // The caption "MSDcode" with a lowercase "c" is the spelling
                // ReadMSDSuppliesFromFile matches.
                MSDSuppliesWorksheet.Cells[1, 1].Value = "TheOrder";
                MSDSuppliesWorksheet.Cells[1, 2].Value = "TheOrderOld";
                MSDSuppliesWorksheet.Cells[1, 3].Value = "MSDcode";
                MSDSuppliesWorksheet.Cells[1, 4].Value = "MSDCodeNew";
                MSDSuppliesWorksheet.Cells[1, 5].Value = "SupplyDescription";
                MSDSuppliesWorksheet.Cells[1, 6].Value = "TheForm";
                MSDSuppliesWorksheet.Cells[1, 7].Value = "UnitOfDispensing";
                MSDSuppliesWorksheet.Cells[1, 8].Value = "UnitOfIssue";
                MSDSuppliesWorksheet.Cells[1, 9].Value = "DispenseUnitsPerUnitOfIssue";
                MSDSuppliesWorksheet.Cells[1, 10].Value = "NoLongerInUse";
                MSDSuppliesWorksheet.Cells[1, 11].Value = "ARV";
                MSDSuppliesWorksheet.Cells[1, 12].Value = "Cotrimoxazole";
                MSDSuppliesWorksheet.Cells[1, 13].Value = "LongForm";
                for (int i = 0; i < msdSupplies.Count; i++)
                {
                    var msdSupply = msdSupplies[i];
                    MSDSuppliesWorksheet.Cells[i + 2, 1].Value = msdSupply.TheOrder;
                    MSDSuppliesWorksheet.Cells[i + 2, 2].Value = msdSupply.TheOrderOld;
                    MSDSuppliesWorksheet.Cells[i + 2, 3].Value = msdSupply.MSDcode;
                    MSDSuppliesWorksheet.Cells[i + 2, 4].Value = msdSupply.MSDCodeNew;
                    MSDSuppliesWorksheet.Cells[i + 2, 5].Value = msdSupply.SupplyDescription;
                    MSDSuppliesWorksheet.Cells[i + 2, 6].Value = msdSupply.TheForm;
                    MSDSuppliesWorksheet.Cells[i + 2, 7].Value = msdSupply.UnitOfDispensing;
                    MSDSuppliesWorksheet.Cells[i + 2, 8].Value = msdSupply.UnitOfIssue;
                    MSDSuppliesWorksheet.Cells[i + 2, 9].Value = msdSupply.DispenseUnitsPerUnitOfIssue;
                    // The four flags are stored as booleans, the type the reader later unboxes
                    // with a (bool) cast.
                    MSDSuppliesWorksheet.Cells[i + 2, 10].Value = msdSupply.NoLongerInUse;
                    MSDSuppliesWorksheet.Cells[i + 2, 11].Value = msdSupply.ARV;
                    MSDSuppliesWorksheet.Cells[i + 2, 12].Value = msdSupply.Cotrimoxazole;
                    MSDSuppliesWorksheet.Cells[i + 2, 13].Value = msdSupply.LongForm;
                }

                // Let's create the ARV MSD Components
                var ARVMSDComponentsWorksheet = excelPackage.Workbook.Worksheets.Add(ARV_MSD_COMPONENTS_TAB);
                ARVMSDComponentsWorksheet.Cells[1, 1].Value = "ARVCode";
                ARVMSDComponentsWorksheet.Cells[1, 2].Value = "SetNumber";
                ARVMSDComponentsWorksheet.Cells[1, 3].Value = "MSDCode";
                for (int i = 0; i < arvMsdComponents.Count; i++)
                {
                    var arvMsdComponent = arvMsdComponents[i];
                    ARVMSDComponentsWorksheet.Cells[i + 2, 1].Value = arvMsdComponent.ARVCode;
                    ARVMSDComponentsWorksheet.Cells[i + 2, 2].Value = arvMsdComponent.SetNumber;
                    ARVMSDComponentsWorksheet.Cells[i + 2, 3].Value = arvMsdComponent.MSDCode;
                }

                // Let's create settings sheet
                var SettingsWorksheet = excelPackage.Workbook.Worksheets.Add(SETTINGS_TAB);
                // Here Value comes before Description. The reader locates columns by caption, so
                // this order does not affect parsing.
                SettingsWorksheet.Cells[1, 1].Value = "Id";
                SettingsWorksheet.Cells[1, 2].Value = "Name";
                SettingsWorksheet.Cells[1, 3].Value = "Value";
                SettingsWorksheet.Cells[1, 4].Value = "Description";
                for (int i = 0; i < settings.Count; i++)
                {
                    var setting = settings[i];
                    // Settings added through UpdateSetting have Id 0 and are written as 0, an
                    // integer that the reader accepts.
                    SettingsWorksheet.Cells[i + 2, 1].Value = setting.Id;
                    SettingsWorksheet.Cells[i + 2, 2].Value = setting.Name;
                    SettingsWorksheet.Cells[i + 2, 3].Value = setting.Value;
                    SettingsWorksheet.Cells[i + 2, 4].Value = setting.Description;
                }

                // Let's create query group table
                var QueryGroupsWorksheet = excelPackage.Workbook.Worksheets.Add(QUERY_GROUPS_TAB);
                QueryGroupsWorksheet.Cells[1, 1].Value = "Id";
                QueryGroupsWorksheet.Cells[1, 2].Value = "Name";
                QueryGroupsWorksheet.Cells[1, 3].Value = "Description";
                for (int i = 0; i < queryGroups.Count; i++)
                {
                    var queryGroup = queryGroups[i];
                    QueryGroupsWorksheet.Cells[i + 2, 1].Value = queryGroup.Id;
                    QueryGroupsWorksheet.Cells[i + 2, 2].Value = queryGroup.Name;
                    QueryGroupsWorksheet.Cells[i + 2, 3].Value = queryGroup.Description;
                }

                // Let's create query category group table
                var QueryCategoryGroupsWorksheet = excelPackage.Workbook.Worksheets.Add(QUERY_CATEGORY_GROUPS_TAB);
                QueryCategoryGroupsWorksheet.Cells[1, 1].Value = "Id";
                QueryCategoryGroupsWorksheet.Cells[1, 2].Value = "Name";
                QueryCategoryGroupsWorksheet.Cells[1, 3].Value = "Description";
                for (int i = 0; i < queryCategoryGroups.Count; i++)
                {
                    var queryCategoryGroup = queryCategoryGroups[i];
                    QueryCategoryGroupsWorksheet.Cells[i + 2, 1].Value = queryCategoryGroup.Id;
                    QueryCategoryGroupsWorksheet.Cells[i + 2, 2].Value = queryCategoryGroup.Name;
                    QueryCategoryGroupsWorksheet.Cells[i + 2, 3].Value = queryCategoryGroup.Description;
                }

                // save the file
                var fileInfo = new FileInfo(filename);
                // Saves with the same password used for opening, so the Refresh that follows in
                // Update can read the file.
                excelPackage.SaveAs(fileInfo, ANALYTICS_FILE_PASSWORD);
                GenericTools.MakeFileAccessibleToEveryone(fileInfo.FullName);
            }
        }
        /// <summary>
        /// Passes an empty server, which the two-argument overload replaces with SERVER_ADDRESS.
        /// </summary>
        public static Dictionary<string, Query> GetQueries()
        {
            // Always reads the TELBEZO2 workbook for the configured server, without refreshing it.
            string targetPlatform = "TELBEZO2";
            return GetQueries(targetPlatform, "");
        }

        /// <summary>
        /// Tries to refresh the TELBEZO2 workbook from SERVER_ADDRESS and then reads it again with
        /// a fresh instance, whatever happened during the refresh. refreshed is set to true once
        /// Update returns without throwing.
        /// </summary>
        public static Dictionary<string, Query> TryGetQueries(out bool refreshed)
        {
            refreshed = false;

            string targetPlatform = "TELBEZO2";

            try
            {
                var analyticsFileManager = new AnalyticsFileManager(SERVER_ADDRESS, targetPlatform, deleteExisting: false, ascendingOrder: true, criteria: NAME_SORTING);
                analyticsFileManager.Update();
                // The updating instance is disposed before the second read, so its package is
                // released before GetQueries opens the file again.
                analyticsFileManager.Dispose();

                refreshed = true;
            }
            catch (Exception ex)
            {
                var detained = GenericTools.ExceptionDetails(ex, true);
                Log(detained);
            }
            // Runs whether or not the update succeeded. A failed update leaves whatever workbook
            // is on disk, or a freshly seeded one.
            var queries = GetQueries(targetPlatform, "");

            // Removes the AnalyticsFileManager log after the read, including any entries logged by
            // the steps above.
            TryDeleteLogFile();

            return queries;
        }

        /// <summary>
        /// Refreshes through Update(AppVersion) and reports failure through success instead of
        /// throwing. The categories are read afterwards in either case. The dictionary is keyed by
        /// query Name, and the first query met in the sorted category order wins.
        /// </summary>
        public static Dictionary<string, DataModels.Models.Reporting.Query> GetQueries(string targetPlatform, string remoteServerAddress, Version AppVersion, out bool success)
        {
            var analyticsFileManager = new AnalyticsFileManager(remoteServerAddress, targetPlatform, false, true, NAME_SORTING);
            try
            {
                analyticsFileManager.Update(AppVersion);
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                var detained = GenericTools.ExceptionDetails(ex, true);
                var logsFolder = GenericTools.GetAppLogsFolder();
                var logFile = string.Format("{0}.log", "AnalyticsFileManager");
                logFile = System.IO.Path.Combine(logsFolder, logFile);
                GenericTools.Log(detained, logFile, true);
            }

            var data = analyticsFileManager.QueryCategories;
            var queries = new Dictionary<string, Query>();
            foreach (var queryCategory in data)
                foreach (var q in queryCategory.Queries)
                    if (!queries.ContainsKey(q.Name))
                        queries[q.Name] = q;
            return queries;
        }
        /// <summary>
        /// Reads without refreshing. A null or empty address falls back to SERVER_ADDRESS. Queries
        /// are taken from all categories and deduplicated by Name, keeping the first one met.
        /// </summary>
        public static Dictionary<string, Query> GetQueries(string targetPlatform, string remoteServerAddress = "")
        {
            remoteServerAddress = string.IsNullOrEmpty(remoteServerAddress) ? SERVER_ADDRESS : remoteServerAddress;

            var analyticsFileManager = new AnalyticsFileManager(remoteServerAddress, targetPlatform, deleteExisting: false, ascendingOrder: true, criteria: NAME_SORTING);

            var queryCategories = analyticsFileManager.QueryCategories;
            var _Queries = GetQueries(queryCategories);

            var queries = new Dictionary<string, DataModels.Models.Reporting.Query>();
            foreach (var q in _Queries)
                queries[q.Name] = q;

            return queries;
        }

        /// <summary>
        /// Returns null when no category name contains "surge" in any case, the only match when
        /// there is one, and otherwise the first match that GetUserQueryCategories keeps. If that
        /// filter keeps none, the first match overall is returned. For example, "Surge Weekly" and
        /// "SURGE Monthly" both match.
        /// </summary>
        public static QueryCategory GetSurgeQueryCategory(IEnumerable<QueryCategory> queryCategories)
        {
            if (queryCategories == null)
                return null;

            // find all query categories that have the SURGE keyword in their Name
            var queryCategoryList = new List<QueryCategory>();
            // Both the keyword and each name are lowercased, so "Surge", "SURGE" and "surge" all
            // count.
            var surgeKeyword = SURGE_QUERY_CATEGORY_KEYWORD.ToLower();
            foreach (var t in queryCategories)
            {
                if (!string.IsNullOrWhiteSpace(t.Name))
                {
                    var name = t.Name.ToLower();
                    if (name.Contains(surgeKeyword))
                        queryCategoryList.Add(t);
                }
            }

            // is there zero, then return null
            if (queryCategoryList.Count == 0)
                return null;

            // if there is only one return that one
            else if (queryCategoryList.Count == 1)
                return queryCategoryList.First();

            // if there are more than one
            // check if it is in the UserQueryCategories
            var UserQueryCategoryList = GetUserQueryCategories(queryCategoryList);

            // if it is in the user query categories return the first one
            if (UserQueryCategoryList != null && UserQueryCategoryList.Count > 0)
            {
                return UserQueryCategoryList.First();
            }
            // otherwise return the first one in all query categories
            else
            {
                return queryCategoryList.First();
            }
        }

        /// <summary>
        /// A null input gives an empty list. Categories with a null Name are kept, because the
        /// reserved list never contains null.
        /// </summary>
        public static List<QueryCategory> GetUserQueryCategories(IEnumerable<QueryCategory> queryCategories)
        {
            if (queryCategories == null)
                return new List<QueryCategory>();

            var userQueryCategories = queryCategories.Where(c => !SYSTEM_RESERVED_QUERY_CATEGORIES.Contains(c.Name)).ToList<QueryCategory>();
            return userQueryCategories;
        }

        /// <summary>
        /// Flattens the categories' queries in order and keeps only the first query for each Name.
        /// Later queries with the same Name but a different Id are skipped.
        /// </summary>
        public static List<Query> GetQueries(IEnumerable<QueryCategory> queryCategories)
        {
            var list = new List<Query>();
            foreach (var c in queryCategories)
            {
                foreach (var q in c.Queries)
                {
                    var notFound = list.Where(x => x.Name == q.Name).Count() == 0;
                    if (notFound)
                        list.Add(q);
                }
            }
            var result = list;
            return result;
        }

        /// <summary>
        /// Returns the Queries list of the category named exactly "__PEPFAR", as the category's own
        /// list rather than a copy. No such category gives an empty list, and two categories with
        /// that name make SingleOrDefault throw.
        /// </summary>
        public static List<Query> GetPepfarQueries(IEnumerable<QueryCategory> queryCategories)
        {
            if (queryCategories == null)
                return new List<Query>();

            var _list = queryCategories.Where(c => c.Name == __PEPFAR).Select(c => c.Queries);
            var list = _list.SingleOrDefault();

            if (list == null) return new List<Query>();

            return list;
        }

        /// <summary>
        /// Reads the first ANALYTICS_VERSION setting with a non-blank value from the local TELBEZO2
        /// workbook of SERVER_ADDRESS, without refreshing it. Otherwise it falls back to the
        /// default version.
        /// </summary>
        public static string GetVersion()
        {
            string targetPlatform = "TELBEZO2";
            var analyticsFileManager = new AnalyticsFileManager(SERVER_ADDRESS, targetPlatform, deleteExisting: false, ascendingOrder: true, criteria: NAME_SORTING);
            if (analyticsFileManager != null)
            {
                var settings = analyticsFileManager.Settings;
                if (settings != null)
                {
                    foreach (var setting in settings)
                    {
                        if (setting.Name == "ANALYTICS_VERSION")
                        {
                            if (!string.IsNullOrWhiteSpace(setting.Value))
                            {
                                return setting.Value;
                            }
                        }
                    }
                }
            }

            return DEFAULT_ANALTYICS_VERSION;
        }

        /// <summary>
        /// Every message from this class goes to AnalyticsFileManager.log in the app's logs folder.
        /// </summary>
        private static void Log(string msg)
        {
            var logsFolder = GenericTools.GetAppLogsFolder();
            var logFile = string.Format("{0}.log", "AnalyticsFileManager");
            logFile = System.IO.Path.Combine(logsFolder, logFile);

            GenericTools.Log(msg, logFile, true);
        }
        /// <summary>
        /// Returns true only when the log file existed and was deleted. If deletion fails, the
        /// error is logged to that same file and false is returned.
        /// </summary>
        private static bool TryDeleteLogFile()
        {
            var logsFolder = GenericTools.GetAppLogsFolder();
            var logFile = string.Format("{0}.log", "AnalyticsFileManager");
            logFile = System.IO.Path.Combine(logsFolder, logFile);

            if (System.IO.File.Exists(logFile))
            {
                try
                {
                    System.IO.File.Delete(logFile);
                    return true;
                }
                catch (Exception ex)
                {
                    var detained = GenericTools.ExceptionDetails(ex, true);
                    Log(detained);
                    Log("Failed to delete: '" + logFile + "'");
                    return false;
                }
            }
            else
                return false;
        }
        /// <summary>
        /// Runs only when Dispose was never called. It passes false, so the ExcelPackage is left
        /// alone here.
        /// </summary>
        ~AnalyticsFileManager()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Ensures the package is disposed at most once, however many times Dispose is called.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Public entry point. It disposes the package and then removes the object from
        /// finalization, since nothing is left for the finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (this.excelPackage != null)
                        this.excelPackage.Dispose();
                }

                // Note disposing has been done.
                disposed = true;
            }
        }
    }
}
