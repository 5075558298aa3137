/*
 * Reads facility rows from an Excel workbook into static caches, appends new facilities to a
 * working copy of that workbook, and synchronises the database's facilities and organisation-unit
 * tree from those rows. The working copy sits in the application analytics folder and is seeded
 * from the embedded Facility_List bytes the first time it is needed; SerializableFacilities reads
 * the embedded workbook instead, and a separate embedded workbook supplies legacy TELBEZO codes.
 * Each lookup loads its sheet on first use. UpdateFacilityMasterList writes columns in the order
 * ExtractFacilityData reads them, saves the file, and reloads the cache. UpdateDatabaseHRFList
 * runs PrepareOrganizationUnitsData before any per-row helper, because those helpers read the
 * nation unit and the lookup lists it fills.
 */
namespace UIComponents.Models
{
    using OfficeOpenXml;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using DataModels;
    using DataModels.Databases;
    using DataModels.Models.Administration;
    using UIComponents.HelperClasses;
    using DAC.Resources.Properties;
    using DataModels.Models.Reporting;

    /// <summary>
    /// Contains full information about facility extracted from HFR excel file
    /// </summary>
    public class HFRFacilityInfo : ModelBase
    {
        /// <summary>
        /// Sheet and file names of the facility workbook. The file name is combined with the
        /// analytics folder to give the working copy's path, and the sheet holds one facility per
        /// row.
        /// </summary>
        private const string TARGET_MASTER_FACILITY_LIST_SHEET_NAME = "Facility_List";
        private const string TARGET_MASTER_FACILITY_LIST_FILENAME = "FacilityMasterList.xlsx";

        /// <summary>
        /// EPPlus cells are 1-based. Facility rows start at row 4 of Facility_List and mapping rows
        /// at row 2 of DATIM_Ids, and both start in column 1.
        /// </summary>
        private const int FIRST_DATA_COLUMN_INDEX = 1;
        private const int FIRST_FACILITY_DATA_ROW_INDEX = 4;
        private const int FIRST_DATIM_IDS_DATA_ROW_INDEX = 2;
        private const string TARGET_DATIM_IDS_SHEET_NAME = "DATIM_Ids";

        /// <summary>
        /// Layout of the embedded legacy TELBEZO workbook: its sheet name, its first data row and
        /// its first column.
        /// </summary>
        private const int FIRST_FACILITY_DATA_ROW_INDEX_IN_TELBEZO_LEGACY = 2;
        private const string TARGET_SHEET_NAME_IN_TELBEZO_LEGACY = "TELBEZO_Facility_List";
        private const int FIRST_DATA_COLUMN_INDEX_IN_TELBEZO_LEGACY = 1;

        /// <summary>
        /// Row caches filled lazily: _Facilities from the working copy, _SerializableFacilities
        /// from the embedded workbook, the DATIM mappings from the working copy's DATIM_Ids sheet,
        /// and the legacy list from its own embedded workbook. Because they are static, every
        /// instance and caller shares them.
        /// </summary>
        private static List<HFRFacilityInfo> _Facilities;
        private static List<HFRFacilityInfo> _SerializableFacilities;
        private static List<DATIMMappingFacilityInfo> _DATIMFacilityMappings;
        private static List<LegacyTELBEZOFacilityInfo> _LegacyTELBEZOFacilityInfo;

        // OrganizationUnits
        private static OrganizationUnit nation;
        /// <summary>
        /// Organisation units grouped by level, plus the lookup tables.
        /// PrepareOrganizationUnitsData reloads them from the database at the start of each sync,
        /// and the four lookup-table lists also gain any rows created during that sync.
        /// </summary>
        private static List<OrganizationUnit> zones = new List<OrganizationUnit>();
        private static List<OrganizationUnit> regions = new List<OrganizationUnit>();
        private static List<OrganizationUnit> districts = new List<OrganizationUnit>();
        private static List<OrganizationUnit> councils = new List<OrganizationUnit>();
        private static List<OrganizationUnit> wards = new List<OrganizationUnit>();
        private static List<OrganizationUnit> villages = new List<OrganizationUnit>();
        private static List<OrganizationUnit> facilities = new List<OrganizationUnit>();
        private static List<FacilityType> facilityTypes = new List<FacilityType>();
        private static List<OperationStatus> operationStatuses = new List<OperationStatus>();
        private static List<Ownership> ownerships = new List<Ownership>();
        private static List<RegistrationStatus> registrationStatuses = new List<RegistrationStatus>();

        /// <summary>
        /// Set only inside this class, by the initializer in ExtractFacilityData, and holds trimmed
        /// cell text.
        /// </summary>
        public string FacilityNumber { get; private set; }

        public string FacilityName { get; private set; }

        public string CommonName { get; private set; }

        public string Zone { get; private set; }

        public string Region { get; private set; }

        public string District { get; private set; }

        public string Council { get; private set; }

        public string Ward { get; private set; }

        public string VillageStreet { get; private set; }

        public string FacilityType { get; private set; }

        public string OperationStatus { get; private set; }

        public string Ownership { get; private set; }

        public string RegistrationNumber { get; private set; }

        public string TELBEZONumber { get; private set; }

        /// <summary>
        /// Null when the cell is empty or its text does not parse as a double.
        /// </summary>
        public double? Latitude { get; private set; }

        public double? Longitude { get; private set; }

        /// <summary>
        /// Null unless the cell text matches the d/M/yyyy pattern exactly.
        /// </summary>
        public DateTime? DateOpened { get; set; }

        /// <summary>
        /// These flags come from 0/1 cells: 0 gives false, any other integer gives true, and empty
        /// or non-integer text gives null.
        /// </summary>
        public bool? NationalGrid { get; set; }

        public bool? Generator { get; set; }

        public bool? SolorPanels { get; set; }

        public bool? NoElectricity { get; set; }

        public bool? Other { get; set; }

        /// <summary>
        /// Null when its cell is empty, and the database sync then stores no registration status
        /// for the facility.
        /// </summary>
        public string RegistrationStatus { get; set; }

        /// <summary>
        /// Parsed with DateTime.TryParse under the current culture and null when the cell is empty
        /// or unparsable. Rows appended by UpdateFacilityMasterList leave both of these columns
        /// blank.
        /// </summary>
        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Joins name and type with one space, so name "X" and type "Y" give "X Y"; a null type
        /// leaves a trailing space.
        /// </summary>
        public string FacilityFullName { get { return this.FacilityName + " " + this.FacilityType; } }

        /// <summary>
        /// Loads the working copy on first access. An empty list counts as not loaded, so a sheet
        /// with no data rows is read again on every access.
        /// </summary>
        public static List<HFRFacilityInfo> Facilities
        {
            get
            {
                if (_Facilities == null || _Facilities.Count == 0)
                {
                    ExtractFacilityInfoFromMasterFacilityList();
                }

                return _Facilities;
            }
        }

        /// <summary>
        /// The facility list in use, including the facilities added to the working copy.
        /// </summary>
        public List<HFRFacilityInfo> UpdatedFacilityList { get { return Facilities; } }

        /// <summary>
        /// Follows the same pattern as Facilities but reads the embedded workbook, so the working
        /// copy on disk plays no part.
        /// </summary>
        public static List<HFRFacilityInfo> SerializableFacilities
        {
            get
            {
                if (_SerializableFacilities == null || _SerializableFacilities.Count == 0)
                {
                    ExtractFacilityInfoFromMasterFacilityList(true);
                }

                return _SerializableFacilities;
            }
        }

        /// <summary>
        /// Extract facility information from Master Facility file, which is actually a master facility file
        /// </summary>
        private static void ExtractFacilityInfoFromMasterFacilityList(bool useEmbeddedFile = false)
        {
            // With useEmbeddedFile false this goes through the working copy, creating it from the
            // embedded bytes first if it does not yet exist.
            byte[] fileContents = GetFacilityMasterListFileContents(useEmbeddedFile);

            using (MemoryStream ms = new MemoryStream(fileContents))
            {
                // The target list is replaced before reading starts. A reference taken earlier
                // from the property keeps pointing at the old rows while the new list fills.
                if (useEmbeddedFile) _SerializableFacilities = new List<HFRFacilityInfo>();
                else _Facilities = new List<HFRFacilityInfo>();

                using (ExcelPackage excelPackage = new ExcelPackage(ms))
                {
                    // Reads rows downward from row 4 until ExtractFacilityData returns null, which
                    // happens at the first row whose column 1 is empty or whitespace. Rows below
                    // such a gap are never read.
                    int dataRowIndex = FIRST_FACILITY_DATA_ROW_INDEX;
                    var workSheet = excelPackage.Workbook.Worksheets[TARGET_MASTER_FACILITY_LIST_SHEET_NAME];
                    while (true)
                    {
                        HFRFacilityInfo facilityData = ExtractFacilityData(workSheet, dataRowIndex);
                        if (facilityData == null)
                        {
                            break;
                        }

                        // save facility data and proceed to the next row
                        if (useEmbeddedFile) _SerializableFacilities.Add(facilityData);
                        else _Facilities.Add(facilityData);

                        dataRowIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw bytes of either the embedded workbook or the working copy in the
        /// analytics folder, which the callers open with EPPlus from memory.
        /// </summary>
        private static byte[] GetFacilityMasterListFileContents(bool useEmbeddedFile = false)
        {
            byte[] fileContents;

            if (useEmbeddedFile)
            {
                // SerializableFacilities reaches this branch, so it never touches the analytics
                // folder.
                fileContents = Resources.Facility_List;
            }
            else
            {
                string targetFolderPath = GenericTools.GetAppAnalyticsFolder();
                string targetMasterFacilityListFilePath = Path.Combine(targetFolderPath, TARGET_MASTER_FACILITY_LIST_FILENAME);

                // On first use the working copy is seeded from the embedded Facility_List bytes
                // and MakeFileAccessibleToEveryone is called on it. From then on the file on disk
                // is read, including any rows UpdateFacilityMasterList has appended.
                if (!File.Exists(targetMasterFacilityListFilePath))
                {
                    byte[] masterFacilits = DAC.Resources.Properties.Resources.Facility_List;
                    File.WriteAllBytes(targetMasterFacilityListFilePath, masterFacilits);
                    GenericTools.MakeFileAccessibleToEveryone(targetMasterFacilityListFilePath);
                }
                // Read the file used by the program
                fileContents = File.ReadAllBytes(targetMasterFacilityListFilePath);
            }

            return fileContents;
        }

        /// <summary>
        /// Turns database facilities into MinifiedHFRFacility records, keeping only those whose
        /// FacilityNumber does not appear in the embedded workbook, and returns them in input
        /// order.
        /// </summary>
        public static List<MinifiedHFRFacility> SetSerializableFacility(List<Facility> facilities)
        {
            List<MinifiedHFRFacility> returnFacilities = new List<MinifiedHFRFacility>();

            // Numbers from the embedded list are trimmed and deduplicated. Rows with a null number
            // are dropped first so that Trim cannot throw.
            List<string> existingFacilityNUmbers = SerializableFacilities.Where(hf => hf.FacilityNumber != null).Select(hf => hf.FacilityNumber.Trim()).Distinct().ToList();
            MinifiedHFRFacility newFacility;
            foreach (Facility item in facilities)
            {
                if (!existingFacilityNUmbers.Contains(item.FacilityNumber))
                {
                    // Zone through Ownership are dereferenced without null checks, so each of
                    // these navigation properties must be loaded on every facility passed in, or a
                    // NullReferenceException ends the call.
                    newFacility = new MinifiedHFRFacility()
                    {
                        FacilityName = item.FacilityName,
                        FacilityNumber = item.FacilityNumber,
                        CommonName = item.CommonName,
                        Zone = item.Zone.Name,
                        Region = item.Region.Name,
                        District = item.District.Name,
                        Council = item.Council.Name,
                        Ward = item.Ward.Name,
                        VillageStreet = item.VillageStreet.Name,
                        FacilityType = item.FacilityType.Name,
                        OperationStatus = item.OperationStatus.Name,
                        Ownership = item.Ownership.Name,
                        RegistrationNumber = item.RegistrationNumber,
                        TELBEZONumber = item.TELBEZONumber
                    };
                    // Nullable values are copied only when present, so a missing one leaves the
                    // MinifiedHFRFacility default. RegistrationStatus is the only navigation
                    // property allowed to be null here.
                    if (item.Latitude.HasValue) newFacility.Latitude = item.Latitude.Value;
                    if (item.Longitude.HasValue) newFacility.Longitude = item.Longitude.Value;
                    if (item.HFRPortalDateOpened.HasValue) newFacility.DateOpened = item.HFRPortalDateOpened.Value;
                    if (item.NationalGrid.HasValue) newFacility.NationalGrid = item.NationalGrid.Value;
                    if (item.Generator.HasValue) newFacility.Generator = item.Generator.Value;
                    if (item.SolorPanels.HasValue) newFacility.SolorPanels = item.SolorPanels.Value;
                    if (item.NoElectricity.HasValue) newFacility.NoElectricity = item.NoElectricity.Value;
                    if (item.Other.HasValue) newFacility.Other = item.Other.Value;
                    if (item.RegistrationStatus != null) newFacility.RegistrationStatus = item.RegistrationStatus.Name;

                    returnFacilities.Add(newFacility);
                }
            }

            return returnFacilities;
        }

        /// <summary>
        /// Update master facility list to include new facilities from HMIS datasets
        /// </summary>
        /// <param name="facilities"></param>
        /// <returns> Returns  number of new facilities added into master list</returns>
        public static int UpdateFacilityMasterList(List<MinifiedHFRFacility> facilities)
        {
            // Appends to the working copy the facilities whose number is not already in the sheet,
            // and returns how many rows it wrote.
            int newFacilitiesAdded = 0;

            string targetFolderPath = GenericTools.GetAppAnalyticsFolder();
            string targetMasterFacilityListFilePath = Path.Combine(targetFolderPath, TARGET_MASTER_FACILITY_LIST_FILENAME);

            // Extract the file used by the program if there is no one in AppData folder
            if (!File.Exists(targetMasterFacilityListFilePath))
                ExtractFacilityInfoFromMasterFacilityList(false);


            // The package is opened on the file itself, so Save writes back to the same path that
            // GetFacilityMasterListFileContents reads.
            FileInfo existingFacilityFile = new FileInfo(targetMasterFacilityListFilePath);
            ExcelPackage excelPackage = new ExcelPackage(existingFacilityFile);
            var workSheet = excelPackage.Workbook.Worksheets[TARGET_MASTER_FACILITY_LIST_SHEET_NAME];
            // If the Facility_List sheet is missing, nothing is written and 0 is returned.
            if (workSheet != null)
            {
                // Data starts at row 4, and the facility number is in column 1.
                int salesTargetStartRowIndex = FIRST_FACILITY_DATA_ROW_INDEX;
                int hfrColumnIndex = FIRST_DATA_COLUMN_INDEX;
                // Facilities is read from this same file, so its count is the number of rows
                // before the first blank number. For example, 100 facilities fill rows 4 to 103,
                // which gives 104: the last row scanned for existing numbers and the first row
                // written.
                int numberOfDataRows = Facilities.Count + salesTargetStartRowIndex;
                int currentTopRowIndex = numberOfDataRows;

                // Get hfr Ids of facilities already present in master facility excel file
                var availableHFRIds = GetAvailableHFR(workSheet, salesTargetStartRowIndex, hfrColumnIndex, numberOfDataRows);

                foreach (var newFacility in facilities)
                {
                    // Each new facility takes the next free row. Column offsets 0 to 22 fill
                    // columns 1 to 23 in the order ExtractFacilityData reads them, so a change to
                    // either order must be made in both places.
                    if (!availableHFRIds.Contains(newFacility.FacilityNumber))
                    {
                        //insert data
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex].Value = newFacility.FacilityNumber;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 1].Value = newFacility.FacilityName;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 2].Value = newFacility.CommonName;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 3].Value = newFacility.Zone;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 4].Value = newFacility.Region;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 5].Value = newFacility.District;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 6].Value = newFacility.Council;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 7].Value = newFacility.Ward;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 8].Value = newFacility.VillageStreet;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 9].Value = newFacility.FacilityType;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 10].Value = newFacility.OperationStatus;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 11].Value = newFacility.Ownership;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 12].Value = newFacility.RegistrationNumber;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 13].Value = newFacility.TELBEZONumber;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 14].Value = newFacility.Latitude;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 15].Value = newFacility.Longitude;
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 16].Value = newFacility.DateOpened;
                        // Booleans are written as 1, 0 or an empty cell, which ExtractFacilityData
                        // reads back as true, false or null.
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 17].Value = ToCellFlag(newFacility.NationalGrid);
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 18].Value = ToCellFlag(newFacility.Generator);
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 19].Value = ToCellFlag(newFacility.SolorPanels);
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 20].Value = ToCellFlag(newFacility.NoElectricity);
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 21].Value = ToCellFlag(newFacility.Other);
                        workSheet.Cells[currentTopRowIndex, hfrColumnIndex + 22].Value = newFacility.RegistrationStatus;

                        // The row index and the count advance together, so the return value equals
                        // the number of rows written below the original data.
                        currentTopRowIndex++;
                        newFacilitiesAdded++;
                    }
                }

                // The file is saved and the cache rebuilt only when at least one row was added, so
                // a call that adds nothing leaves both the file and _Facilities as they were.
                if (newFacilitiesAdded > 0)
                {
                    excelPackage.Save();
                    // Extract the file used by the program
                    ExtractFacilityInfoFromMasterFacilityList(false);
                }
            }

            return newFacilitiesAdded;
        }

        /// <summary>
        /// Maps true to 1, false to 0 and null to an empty cell; for example, NationalGrid false
        /// writes 0.
        /// </summary>
        private static int? ToCellFlag(bool? value)
        {
            return value.HasValue ? (value.Value ? 1 : 0) : (int?)null;
        }

        /// <summary>
        /// Collects the trimmed, non-empty values of one column from startRowIndex through
        /// numberOfDataRows inclusive.
        /// </summary>
        private static List<string> GetAvailableHFR(ExcelWorksheet facilitySheet, int startRowIndex, int hfrColumnIndex, int numberOfDataRows)
        {
            var returnValue = new List<string>();
            int dataRowIndex = startRowIndex;

            // Because this is a do-while loop, the start row is read even when numberOfDataRows is
            // below it, so at least one cell is always checked.
            do
            {
                // An empty cell becomes an empty string and is skipped rather than stored.
                string hfrValue = facilitySheet.Cells[dataRowIndex, hfrColumnIndex].Value == null ? string.Empty : facilitySheet.Cells[dataRowIndex, hfrColumnIndex].Value.ToString().Trim();
                if (!string.IsNullOrEmpty(hfrValue))
                    returnValue.Add(hfrValue);

                dataRowIndex++;
            } while (dataRowIndex <= numberOfDataRows);

            return returnValue;
        }

        /// <summary>
        /// Builds the mapping cache from the DATIM_Ids sheet of the working copy, which
        /// GetFacilityMasterListFileContents creates from the embedded workbook if it is missing.
        /// </summary>
        private static void ExtractDATIMMappingFacilityInfo()
        {
            byte[] fileContents = GetFacilityMasterListFileContents();


            using (MemoryStream ms = new MemoryStream(fileContents))
            {
                _DATIMFacilityMappings = new List<DATIMMappingFacilityInfo>();

                using (ExcelPackage excelPackage = new ExcelPackage(ms))
                {
                    // Reading starts at row 2 and stops at the first row whose column 1 is empty
                    // or whitespace.
                    int dataRowIndex = FIRST_DATIM_IDS_DATA_ROW_INDEX;
                    var workSheet = excelPackage.Workbook.Worksheets[TARGET_DATIM_IDS_SHEET_NAME];
                    while (true)
                    {
                        DATIMMappingFacilityInfo facilityData = ExtractDATIMMappingFacilityData(workSheet, dataRowIndex);
                        if (facilityData == null)
                        {
                            break;
                        }

                        // save facility data and proceed to the next row
                        _DATIMFacilityMappings.Add(facilityData);

                        dataRowIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one DATIM_Ids row from 13 consecutive columns starting at column 1, or returns
        /// null when column 1 is empty, which ends the caller's loop.
        /// </summary>
        private static DATIMMappingFacilityInfo ExtractDATIMMappingFacilityData(ExcelWorksheet workSheet, int rowIndex)
        {
            int columnIndex = FIRST_DATA_COLUMN_INDEX;

            // Each columnIndex++ moves to the next column after a read, so the order of the reads
            // below fixes which sheet column feeds which field.
            object cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;

            if (cellValue == null)
                return null;

            if (string.IsNullOrWhiteSpace(cellValue.ToString().Trim()))
                return null;

            // !!!ВАЖНО: Последовательность считывания заголовков таблицы на листе DATIM_Ids в файле FacilityMasterList должна быть такой, как указанную ниже!!!
            // !!!В противном случае информация в результирующем словаре не будет совпадать с ответственной ячейкой в DATIM_Ids листе!!!

            string region = cellValue.ToString();
            // Columns 2 to 6 (district, council, ward, facility and facility number) are read
            // without a null check. An empty cell in any of them throws NullReferenceException on
            // a row whose column 1 is filled.
            string district = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string council = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string ward = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string facility = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string facilityNumber = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            // Columns 7 to 13 are optional and become null when empty.
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string commonName = cellValue != null ? cellValue.ToString().Trim() : null;
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string registrationNumber = cellValue != null ? cellValue.ToString().Trim() : null;
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string telbezoNumber = cellValue != null ? cellValue.ToString().Trim() : null;
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string implementingPartner = cellValue != null ? cellValue.ToString().Trim() : null;
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string uid = cellValue != null ? cellValue.ToString().Trim() : null;
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string unitName = cellValue != null ? cellValue.ToString().Trim() : null;
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;
            string otherMappingInfo = cellValue != null ? cellValue.ToString().Trim() : null;

            DATIMMappingFacilityInfo datimMappingFacilityInfo = new DATIMMappingFacilityInfo
            {
                Region = region,
                District = district,
                Council = council,
                Ward = ward,
                Facility = facility,
                FacilityNumber = facilityNumber,
                CommonName = commonName,
                RegistrationNumber = registrationNumber,
                TELBEZONumber = telbezoNumber,
                ImplementingPartner = implementingPartner,
                Uid = uid,
                UnitName = unitName,
                OtherMappingInfo = otherMappingInfo
            };

            return datimMappingFacilityInfo;
        }

        /// <summary>
        /// Loads the mappings on the first call. Only null triggers a load, so a sheet with no
        /// mapping rows is read once and stays cached as an empty list.
        /// </summary>
        public static DATIMMappingFacilityInfo GetDATIMMappingFacilityInfoByNumber(string facilityNumber)
        {
            if (_DATIMFacilityMappings == null)
                ExtractDATIMMappingFacilityInfo();

            // Uses an exact, case-sensitive match. Returns null when no row matches and throws
            // InvalidOperationException when two rows share the number.
            return _DATIMFacilityMappings.SingleOrDefault(f => f.FacilityNumber == facilityNumber);
        }

        public static DATIMMappingFacilityInfo GetDATIMMappingFacilityInfo(string datimUid)
        {
            if (_DATIMFacilityMappings == null)
                ExtractDATIMMappingFacilityInfo();

            // Same rules, keyed on the Uid column.
            return _DATIMFacilityMappings.SingleOrDefault(f => f.Uid == datimUid);
        }

        /// <summary>
        /// Matches a mapping by region and council, plus a facility name that may equal either the
        /// Facility column or the UnitName column.
        /// </summary>
        public static DATIMMappingFacilityInfo GetDATIMMappingFacilityInfo(string region, string council, string facility)
        {
            if (_DATIMFacilityMappings == null)
                ExtractDATIMMappingFacilityInfo();

            // SingleOrDefault throws InvalidOperationException when more than one row matches, for
            // example when one row's Facility and another row's UnitName both equal the given name
            // under the same council.
            var DATIMMapping = _DATIMFacilityMappings.Where(m => (m.Facility == facility || m.UnitName == facility) && m.Council == council && m.Region == region).SingleOrDefault();
            return DATIMMapping;
        }

        /// <summary>
        /// Fills the legacy cache from the embedded TELBEZO_Facilities workbook; no file on disk is
        /// involved.
        /// </summary>
        private static void ExtractLegacyTELBEZOFacilityInfo()
        {
            using (MemoryStream ms = new MemoryStream(Resources.TELBEZO_Facilities))
            {
                _LegacyTELBEZOFacilityInfo = new List<LegacyTELBEZOFacilityInfo>();

                using (ExcelPackage excelPackage = new ExcelPackage(ms))
                {
                    // Rows start at 2 and end at the first row whose column 1 is empty.
                    int dataRowIndex = FIRST_FACILITY_DATA_ROW_INDEX_IN_TELBEZO_LEGACY;
                    var workSheet = excelPackage.Workbook.Worksheets[TARGET_SHEET_NAME_IN_TELBEZO_LEGACY];
                    while (true)
                    {
                        LegacyTELBEZOFacilityInfo facilityData = ExtractLegacyFacilityData(workSheet, dataRowIndex);
                        if (facilityData == null)
                        {
                            break;
                        }

                        // save facility data and proceed to the next row
                        _LegacyTELBEZOFacilityInfo.Add(facilityData);

                        dataRowIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Finds a facility by number in the working copy, loading the cache first if it is null or
        /// empty.
        /// </summary>
        public static HFRFacilityInfo GetFacilityInfo(string facilityNumber)
        {
            if (_Facilities == null || _Facilities.Count == 0)
                ExtractFacilityInfoFromMasterFacilityList();

            // Cached numbers are trimmed, so the argument must be trimmed too for a match.
            // Duplicate numbers make SingleOrDefault throw InvalidOperationException.
            return _Facilities.SingleOrDefault(f => f.FacilityNumber == facilityNumber);
        }

        /// <summary>
        /// All four codes must match a single legacy row. Returns null if none matches and throws
        /// if several do.
        /// </summary>
        public static LegacyTELBEZOFacilityInfo GetFacilityInfo(int regionCode, int districtCode, int healthCentre, int facilityCode)
        {
            if (_LegacyTELBEZOFacilityInfo == null)
                ExtractLegacyTELBEZOFacilityInfo();

            return _LegacyTELBEZOFacilityInfo.Where(f =>
                f.HealthCentreCode == healthCentre && f.RegionCode == regionCode && f.FacilityCode == facilityCode && f.DistrictCode == districtCode).SingleOrDefault();

        }

        /// <summary>
        /// Turns one Facility_List row into an HFRFacilityInfo by reading columns 1 to 25 in order,
        /// or returns null when column 1 is blank.
        /// </summary>
        private static HFRFacilityInfo ExtractFacilityData(ExcelWorksheet workSheet, int rowIndex)
        {
            int columnIndex = FIRST_DATA_COLUMN_INDEX;

            // A blank facility number marks the end of the data for the caller's loop.
            string facilityNumber = workSheet.Cells[rowIndex, columnIndex].Value == null ? null : workSheet.Cells[rowIndex, columnIndex].Value.ToString().Trim();

            if (string.IsNullOrWhiteSpace(facilityNumber))
                return null;

            columnIndex++;

            // Name, zone, region, district, council, ward and village (columns 2 and 4 to 9) are
            // read without a null check, so an empty cell there throws NullReferenceException. The
            // common name in column 3 may be empty.
            string facilityName = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string commonName = workSheet.Cells[rowIndex, columnIndex].Value == null ? null : workSheet.Cells[rowIndex, columnIndex].Value.ToString().Trim();
            columnIndex++;
            string zone = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string region = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string district = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string council = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string ward = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string villageStreet = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            // From column 10 onward every cell is optional and yields null when empty.
            object cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string facilityType = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string operationStatus = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string ownership = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string registrationNumber = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string telbezoNumber = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string latitude = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string longitude = cellValue != null ? cellValue.ToString().Trim() : null;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string dateOpenedString = cellValue != null ? cellValue.ToString().Trim() : null;
            DateTime? dateOpened = null;
            DateTime dateOpenedValue;
            // Only text in d/M/yyyy form parses; for example, "7/3/2015" gives 7 March 2015, and
            // any other text leaves DateOpened null.
            if (DateTime.TryParseExact(dateOpenedString, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateOpenedValue)) dateOpened = dateOpenedValue;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string nationalGridString = cellValue != null ? cellValue.ToString().Trim() : null;
            bool? nationalGrid = null;
            int tmpValue;
            // Any integer other than 0 counts as true, so "2" gives true, while "yes" or an empty
            // cell gives null. The same rule holds for the four flags below.
            if (int.TryParse(nationalGridString, out tmpValue)) nationalGrid = tmpValue == 0 ? false : true;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string generatorString = cellValue != null ? cellValue.ToString().Trim() : null;
            bool? generator = null;
            if (int.TryParse(generatorString, out tmpValue)) generator = tmpValue == 0 ? false : true;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string solorPanelsString = cellValue != null ? cellValue.ToString().Trim() : null;
            bool? solorPanels = null;
            if (int.TryParse(solorPanelsString, out tmpValue)) solorPanels = tmpValue == 0 ? false : true;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string noElectricityString = cellValue != null ? cellValue.ToString().Trim() : null;
            bool? noElectricity = null;
            if (int.TryParse(noElectricityString, out tmpValue)) noElectricity = tmpValue == 0 ? false : true;
            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string otherString = cellValue != null ? cellValue.ToString().Trim() : null;
            bool? other = null;
            if (int.TryParse(otherString, out tmpValue)) other = tmpValue == 0 ? false : true;

            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string registrationStatus = cellValue != null ? cellValue.ToString().Trim() : null;

            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string createdAtString = cellValue != null ? cellValue.ToString().Trim() : null;
            DateTime? CreatedAt = null;
            DateTime createdAtValue;
            // Unlike DateOpened, these two dates use DateTime.TryParse with the current culture,
            // so any date text that culture accepts is taken.
            if (DateTime.TryParse(createdAtString, out createdAtValue)) CreatedAt = createdAtValue;

            columnIndex++;
            cellValue = workSheet.Cells[rowIndex, columnIndex].Value;
            string updatedAtString = cellValue != null ? cellValue.ToString().Trim() : null;
            DateTime? updatedAt = null;
            DateTime updatedAtValue;
            if (DateTime.TryParse(updatedAtString, out updatedAtValue)) updatedAt = updatedAtValue;
            columnIndex++;

            double? datimLatitude = null;
            double? datimLongitude = null;
            double doubleValue;
            // The coordinates stay as text until this point. Text that does not parse as a double
            // under the current culture leaves them null.
            if (double.TryParse(latitude, out doubleValue)) datimLatitude = doubleValue;
            if (double.TryParse(longitude, out doubleValue)) datimLongitude = doubleValue;

            // Within this class, this initializer is the only place where the private setters are
            // assigned.
            HFRFacilityInfo facility = new HFRFacilityInfo
            {
                FacilityNumber = facilityNumber,
                FacilityName = facilityName,
                CommonName = commonName,
                Zone = zone,
                Region = region,
                District = district,
                Council = council,
                Ward = ward,
                VillageStreet = villageStreet,
                FacilityType = facilityType,
                OperationStatus = operationStatus,
                Ownership = ownership,
                RegistrationNumber = registrationNumber,
                TELBEZONumber = telbezoNumber,
                Latitude = datimLatitude,
                Longitude = datimLongitude,
                DateOpened = dateOpened,
                NationalGrid = nationalGrid,
                Generator = generator,
                SolorPanels = solorPanels,
                NoElectricity = noElectricity,
                Other = other,
                RegistrationStatus = registrationStatus,
                CreatedAt = CreatedAt,
                UpdatedAt = updatedAt
            };

            return facility;
        }

        /// <summary>
        /// Reads one legacy row in this column order: region code, region, district code, district,
        /// health centre code, facility code, facility name, and an optional old code.
        /// </summary>
        private static LegacyTELBEZOFacilityInfo ExtractLegacyFacilityData(ExcelWorksheet workSheet, int rowIndex)
        {
            int columnIndex = FIRST_DATA_COLUMN_INDEX_IN_TELBEZO_LEGACY;

            // An empty column 1 returns null and ends the caller's loop.
            object cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;

            if (cellValue == null)
                return null;

            string regionCodeAsString = cellValue.ToString();

            if (string.IsNullOrWhiteSpace(regionCodeAsString))
                return null;

            // Columns 2 to 7 must be filled; an empty one throws NullReferenceException.
            string region = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string districtCodeAsString = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string district = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            // The health-centre code is in column 5 and the facility code in column 6, although
            // the initializer lists them the other way round.
            string healthCentreCodeAsString = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string facilityCodeAsString = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            string facilityName = workSheet.Cells[rowIndex, columnIndex++].Value.ToString().Trim();
            cellValue = workSheet.Cells[rowIndex, columnIndex++].Value;

            // int.Parse throws FormatException when a code cell is not an integer, and that
            // exception stops the whole legacy load.
            LegacyTELBEZOFacilityInfo facility = new LegacyTELBEZOFacilityInfo()
            {
                RegionCode = int.Parse(regionCodeAsString),
                Region = region,
                DistrictCode = int.Parse(districtCodeAsString),
                District = district,
                FacilityCode = int.Parse(facilityCodeAsString),
                HealthCentreCode = int.Parse(healthCentreCodeAsString),
                FacilityName = facilityName,
                OldCode = cellValue == null ? null : cellValue.ToString().Trim()
            };

            return facility;
        }

        /// <summary>
        /// Return quantity of facilites updated
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static int UpdateDatabaseHRFList(DACDbContext db)
        {
            // Copies every facility of the working copy into the database, adding new ones and
            // overwriting those that match by FacilityNumber. The cache is loaded here only when
            // it is null.
            if (_Facilities == null)
                ExtractFacilityInfoFromMasterFacilityList();

            // All database facilities are loaded into memory once, so the matching below runs in
            // memory instead of one query per row.
            var databaseFacilities = db.Facilities.Select(f => f).ToList();

            // Must run before the loop, because it sets the nation unit and the lookup lists that
            // UpdateRelatedEntities and the Get helpers read.
            PrepareOrganizationUnitsData(db);

            // Every facility added or updated in this run gets the same synchronisation timestamp.
            DateTime currentDt = DateTime.Now;

            for (int i = 0; i < _Facilities.Count; i++)
            {
                HFRFacilityInfo facilityInfo = _Facilities[i];

                // SingleOrDefault throws InvalidOperationException if the database holds two
                // facilities with the same number.
                Facility databaseFacility = databaseFacilities.SingleOrDefault(f => f.FacilityNumber == facilityInfo.FacilityNumber);
                if (databaseFacility == null)
                {
                    // create new facility
                    databaseFacility = GetFacilityFromHFRInfo(facilityInfo, db);
                    databaseFacility.LastSynchronizationDate = currentDt;
                    db.Facilities.Add(databaseFacility);
                }
                else
                {
                    // update existing facility
                    UpdateFacilityFromHFRInfo(databaseFacility, facilityInfo, db);
                    databaseFacility.LastSynchronizationDate = currentDt;
                    // Removing the matched entity from the local list only shortens later
                    // searches; nothing is deleted from the database.
                    databaseFacilities.Remove(databaseFacility);
                }
            }

            // The helper lookups call SaveChanges whenever they create a unit or lookup row, and
            // each such call also writes any facility changes pending at that moment. The returned
            // count therefore covers only the entries still unsaved when this line runs.
            int nOfUpdatedRecords = db.SaveChanges();

            return nOfUpdatedRecords;
        }

        /// <summary>
        /// Loads all organisation units grouped by their level entity and stores each group in the
        /// static field for that level's name. Groups whose level has any other name are ignored.
        /// </summary>
        private static void PrepareOrganizationUnitsData(DACDbContext db)
        {
            var organizationUnits = db.OrganizationUnits.GroupBy(u => u.OrganizationUnitLevel).Select(gu => gu).ToList();

            foreach (var organizationUnitLevel in organizationUnits)
            {
                switch (organizationUnitLevel.Key.Name)
                {
                    case "NATION":
                        // Single throws unless exactly one unit has the NATION level. If no such
                        // group exists, nation keeps its earlier value, which is null before the
                        // first run, and UpdateRelatedEntities then fails with
                        // NullReferenceException.
                        nation = organizationUnitLevel.ToList().Single();
                        break;
                    case "Zone":
                        zones = organizationUnitLevel.ToList();
                        break;
                    case "Region":
                        regions = organizationUnitLevel.ToList();
                        break;
                    case "District":
                        districts = organizationUnitLevel.ToList();
                        break;
                    case "Council":
                        councils = organizationUnitLevel.ToList();
                        break;
                    case "Ward":
                        wards = organizationUnitLevel.ToList();
                        break;
                    case "Village/Street":
                        villages = organizationUnitLevel.ToList();
                        break;
                    case "Facility":
                        facilities = organizationUnitLevel.ToList();
                        break;
                    default:
                        break;
                }
            }

            // These four lists are what GetFacilityType and its siblings search, so those names
            // are matched in memory rather than by querying the database.
            facilityTypes = db.FacilityTypes.ToList();
            operationStatuses = db.OperationStatus.ToList();
            ownerships = db.Ownerships.ToList();
            registrationStatuses = db.RegistrationStatus.ToList();
        }

        /// <summary>
        /// Builds an unsaved Facility from a row. UpdateRelatedEntities may save other entities,
        /// but the facility itself enters the context only when the caller adds it.
        /// </summary>
        private static Facility GetFacilityFromHFRInfo(HFRFacilityInfo facilityInfo, DACDbContext db)
        {
            Facility dbFacility = new Facility
            {
                FacilityNumber = facilityInfo.FacilityNumber,
                FacilityName = facilityInfo.FacilityName,
                CommonName = facilityInfo.CommonName,
                RegistrationNumber = facilityInfo.RegistrationNumber,
                TELBEZONumber = facilityInfo.TELBEZONumber,
                Latitude = facilityInfo.Latitude,
                Longitude = facilityInfo.Longitude,
                NationalGrid = facilityInfo.NationalGrid,
                NoElectricity = facilityInfo.NoElectricity,
                Other = facilityInfo.Other,
                Generator = facilityInfo.Generator,
                SolorPanels = facilityInfo.SolorPanels
            };

            UpdateRelatedEntities(dbFacility, facilityInfo, db);

            return dbFacility;
        }

        /// <summary>
        /// Overwrites the scalar fields with the row's values, nulls included; for example, a blank
        /// latitude cell clears a stored latitude.
        /// </summary>
        private static void UpdateFacilityFromHFRInfo(Facility facility, HFRFacilityInfo facilityInfo, DACDbContext db)
        {
            facility.FacilityNumber = facilityInfo.FacilityNumber;
            facility.FacilityName = facilityInfo.FacilityName;
            facility.CommonName = facilityInfo.CommonName;
            facility.RegistrationNumber = facilityInfo.RegistrationNumber;
            facility.Latitude = facilityInfo.Latitude;
            facility.Longitude = facilityInfo.Longitude;
            facility.TELBEZONumber = facilityInfo.TELBEZONumber;
            facility.NationalGrid = facilityInfo.NationalGrid;
            facility.NoElectricity = facilityInfo.NoElectricity;
            facility.Other = facilityInfo.Other;
            facility.Generator = facilityInfo.Generator;
            facility.SolorPanels = facilityInfo.SolorPanels;

            UpdateRelatedEntities(facility, facilityInfo, db);
        }

        /// <summary>
        /// Resolves the location chain top-down, with each level's id serving as the parent of the
        /// next, so the calls must stay in this order. The same name under two different parents
        /// yields two separate units, such as a ward named A under council 1 and another under
        /// council 2.
        /// </summary>
        private static void UpdateRelatedEntities(Facility facility, HFRFacilityInfo facilityInfo, DACDbContext db)
        {
            // create or update related items
            facility.ZoneId = GetZone(facilityInfo.Zone, nation.Id, db).Id;
            facility.RegionId = GetRegion(facilityInfo.Region, facility.ZoneId.Value, db).Id;
            facility.DistrictId = GetDistrict(facilityInfo.District, facility.RegionId.Value, db).Id;
            facility.CouncilId = GetCouncil(facilityInfo.Council, facility.DistrictId.Value, db).Id;
            facility.WardId = GetWard(facilityInfo.Ward, facility.CouncilId.Value, db).Id;
            facility.VillageStreetId = GetVillage(facilityInfo.VillageStreet, facility.WardId.Value, db).Id;

            // The facility's own unit is looked up by a name built from its number and name,
            // placed under the village unit.
            string facilityQualifiedName = OrganizationUnit.GetQualifiedNameForFacility(facilityInfo.FacilityNumber, facilityInfo.FacilityName);
            facility.OrganizationUnitId = GetFacility(facilityQualifiedName, facility.VillageStreetId.Value, db).Id;

            facility.FacilityTypeId = GetFacilityType(facilityInfo.FacilityType, db).Id;
            facility.OperationStatusId = GetOperationStatus(facilityInfo.OperationStatus, db).Id;
            facility.OwnershipId = GetOwnership(facilityInfo.Ownership, db).Id;
            // A blank registration status gives a null id rather than a placeholder row.
            facility.RegistrationStatusId = GetRegistrationStatus(facilityInfo.RegistrationStatus, db)?.Id;
        }

        private static OrganizationUnit GetOrganizationUnit(string organizationUnitName, int parentOrganizationUnitId, string organizationUnitLevelName,
            List<OrganizationUnit> organizationUnits, DACDbContext db)
        {
            return GetOrganizationUnit(organizationUnitName, parentOrganizationUnitId, organizationUnitLevelName, db);
            
        }
        /// <summary>
        /// Finds a unit by its trimmed name under the given parent, creating it under the named
        /// level if absent. A blank name becomes the "Not set" placeholder, so a missing location
        /// still forms an unbroken chain down to the facility.
        /// </summary>
        private static OrganizationUnit GetOrganizationUnit(string organizationUnitName, int parentOrganizationUnitId, string organizationUnitLevelName,
            DACDbContext db)
        {
            if (string.IsNullOrWhiteSpace(organizationUnitName))
                organizationUnitName = "Not set";

            organizationUnitName = organizationUnitName.Trim();

            // Queries the database directly, so units created earlier in the same run are found.
            // SingleOrDefault throws if two units share a name and parent.
            OrganizationUnit currentOrganizationUnit = db.OrganizationUnits.Where(u => u.Name == organizationUnitName && u.ParentOrganizationUnitId == parentOrganizationUnitId).SingleOrDefault();
            if (currentOrganizationUnit == null)
            {
                currentOrganizationUnit = new OrganizationUnit
                {
                    Name = organizationUnitName,
                    OrganizationUnitLevelId = db.OrganizationUnitLevels.Single(l => l.Name == organizationUnitLevelName).Id,
                    ParentOrganizationUnitId = parentOrganizationUnitId
                };

                // Saving at once gives the new unit its Id, which the caller passes down as the
                // next level's parent. The Single lookup above throws if no level has the given
                // name.
                db.OrganizationUnits.Add(currentOrganizationUnit);
                db.SaveChanges();
                return currentOrganizationUnit;
            }
            else
            {
                return currentOrganizationUnit;
            }  
        }

        /// <summary>
        /// Each level helper passes its level name and the parent id to GetOrganizationUnit, which
        /// does the lookup or creation.
        /// </summary>
        private static OrganizationUnit GetZone(string zoneName, int nationId, DACDbContext db)
        {
            return GetOrganizationUnit(zoneName, nationId, "Zone", zones, db);
        }

        private static OrganizationUnit GetRegion(string regionName, int zoneId, DACDbContext db)
        {
            return GetOrganizationUnit(regionName, zoneId, "Region", regions, db);
        }

        private static OrganizationUnit GetDistrict(string districtName, int regionId, DACDbContext db)
        {
            return GetOrganizationUnit(districtName, regionId, "District", districts, db);
        }

        private static OrganizationUnit GetCouncil(string councilName, int districtId, DACDbContext db)
        {
            return GetOrganizationUnit(councilName, districtId, "Council", councils, db);
        }

        private static OrganizationUnit GetWard(string wardName, int councilId, DACDbContext db)
        {
            return GetOrganizationUnit(wardName, councilId, "Ward", wards, db);
        }

        private static OrganizationUnit GetVillage(string villageName, int wardId, DACDbContext db)
        {
            return GetOrganizationUnit(villageName, wardId, "Village/Street", villages, db);
        }

        private static OrganizationUnit GetFacility(string facilityName, int villageId, DACDbContext db)
        {
            return GetOrganizationUnit(facilityName, villageId, "Facility", facilities, db);
        }

        /// <summary>
        /// Matches the trimmed name exactly against the cached list, substituting a placeholder for
        /// a blank name.
        /// </summary>
        private static FacilityType GetFacilityType(string type, DACDbContext db)
        {
            if (string.IsNullOrWhiteSpace(type))
                type = "Unknown Facility Type";

            type = type.Trim();

            FacilityType facilityType = facilityTypes.Where(t => t.Name == type).SingleOrDefault();
            if (facilityType == null)
            {
                // A new type is saved at once so it gets an Id, and added to the cached list so
                // later rows in the same run reuse it instead of creating a duplicate.
                facilityType = new FacilityType() { Name = type };
                db.FacilityTypes.Add(facilityType);
                db.SaveChanges();
                facilityTypes.Add(facilityType);
                return facilityType;
            }
            else
            {
                return facilityType;
            }
            
        }

        /// <summary>
        /// Same pattern as GetFacilityType, for operation statuses, with its own placeholder for a
        /// blank name.
        /// </summary>
        private static OperationStatus GetOperationStatus(string operationStatusName, DACDbContext db)
        {
            if (string.IsNullOrWhiteSpace(operationStatusName))
                operationStatusName = "Unknown Operation Status";

            operationStatusName = operationStatusName.Trim();

            OperationStatus operationStatus = operationStatuses.Where(t => t.Name == operationStatusName).SingleOrDefault();
            if (operationStatus == null)
            {
                operationStatus = new OperationStatus() { Name = operationStatusName };
                db.OperationStatus.Add(operationStatus);
                db.SaveChanges();
                operationStatuses.Add(operationStatus);
                return operationStatus;
            }
            else
            {
                return operationStatus;
            }
            
        }

        /// <summary>
        /// Same pattern again, for ownerships.
        /// </summary>
        private static Ownership GetOwnership(string ownershipName, DACDbContext db)
        {
            if (string.IsNullOrWhiteSpace(ownershipName))
                ownershipName = "Unknown Ownership";

            ownershipName = ownershipName.Trim();

            Ownership ownership = ownerships.Where(t => t.Name == ownershipName).SingleOrDefault();
            if (ownership == null)
            {
                ownership = new Ownership() { Name = ownershipName };
                db.Ownerships.Add(ownership);
                db.SaveChanges();
                ownerships.Add(ownership);
                return ownership;
            }
            else
            {
                return ownership;
            }
            
        }

        /// <summary>
        /// Same pattern, except a blank name returns null instead of a placeholder, so no row is
        /// created for it.
        /// </summary>
        private static RegistrationStatus GetRegistrationStatus(string registrationStatusName, DACDbContext db)
        {
            if (string.IsNullOrWhiteSpace(registrationStatusName))
                // registrationStatuses are not compulsory
                return null;

            registrationStatusName = registrationStatusName.Trim();

            RegistrationStatus registrationStatus = registrationStatuses.Where(t => t.Name == registrationStatusName).SingleOrDefault();
            if (registrationStatus == null)
            {
                registrationStatus = new RegistrationStatus() { Name = registrationStatusName };
                db.RegistrationStatus.Add(registrationStatus);
                db.SaveChanges();
                registrationStatuses.Add(registrationStatus);
                return registrationStatus;
            }
            else
            {
                return registrationStatus;
            }
            
        }
    }
}
