/*
 * Builds one CQI report record from an uploaded Excel sheet. The public Create finds the upload's
 * database entry and the file on disk, then GetDataTableFromExcelContents turns the first
 * worksheet into a DataTable. The private Create checks that table against EXPECTED_COLUMN_NAMES
 * and maps its single row into a CQIData through the Read helpers. Back in the public Create, the
 * record is enriched from the latest signed user session for its HFRCode and linked to an existing
 * Period where one matches. Every failed check returns null rather than throwing.
 */
using DataModels.Databases;
using DataModels.Models.Sync;
using OfficeOpenXml;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace DataModels.Models.Reporting
{
    /// <summary>
    /// Each instance holds one facility's indicators for one reporting period; every indicator is
    /// nullable, so a blank or unparsable cell stays null instead of becoming zero.
    /// </summary>
    public class CQIData : AutoExtractedData
    {
        /// <summary>
        /// The sheet's header row must match this list exactly, in this order and with this count
        /// (33 names). The private Create maps values by position in this list, not by header text.
        /// </summary>
        private static readonly string[] EXPECTED_COLUMN_NAMES = new string[] {
            "HFRCode",
            "Date of Report Period Start",
            "Date of Report Period End",
            "Date Report Uploaded",
            "3 month TX CURR",
            "1 month TX CURR",
            "TX NEW",
            "Visit Data Quality Numerator",
            "Visit Data Quality Denominator",
            "TX CURR Data Quality Numerator",
            "TX CURR Data Quality Denominator",
            "Same Day Initiation Numerator",
            "Same Day Initiation Denominator",
            "3 Month Dispensing Numerator",
            "3 Month Dispensing Denominator",
            "6 Month Dispensing Numerator",
            "6 Month Dispensing Denominator",
            "Appointment Adherence Numerator",
            "Appointment Adherence Denominator",
            "Recent Retention Numerator",
            "Recent Retention Denominator",
            "DTG Uptake Numerator",
            "DTG Uptake Denominator",
            "Pediatric ART Numerator",
            "Pediatric ART Denominator",
            "TPT Achievement Numerator",
            "TPT Achievement Denominator",
            "Viral Load Coverage Numerator",
            "Viral Load Coverage Denominator",
            "Viral Load Suppression Numerator",
            "Viral Load Suppression Denominator",
            "Low level Viremia Numerator",
            "Low level Viremia Denominator"
        };
        
        public int? TX_CURR_90 { get; set; }
        public int? TX_CURR_30 { get; set; }
        public int? TX_NEW { get; set; }
        public int? VisitDataQuality_Num { get; set; }
        /// <summary>
        /// Unlike the other indicators, this one is read with ReadDouble, so a fractional cell such
        /// as 12.5 is kept here, where ReadInteger would give null.
        /// </summary>
        public double? VisitDataQuality_Denom { get; set; }
        public int? TX_CURRDataQuality_Num { get; set; }
        public int? TX_CURRDataQuality_Denom { get; set; }
        public int? SDI_Num { get; set; }
        public int? SDI_Denom { get; set; }
        public int? _3MMD_Num { get; set; }
        public int? _3MMD_Denom { get; set; }
        public int? _6MMD_Num { get; set; }
        public int? _6MMD_Denom { get; set; }
        public int? AppointmentAdherence_Num { get; set; }
        public int? AppointmentAdherence_Denom { get; set; }
        public int? RecentRetention_Num { get; set; }
        public int? RecentRetention_Denom { get; set; }
        public int? DTGUptake_Num { get; set; }
        public int? DTGUptake_Denom { get; set; }
        public int? PediatricART_Num { get; set; }
        public int? PediatricART_Denom { get; set; }
        public int? IPTAchievement_Num { get; set; }
        public int? IPTAchievement_Denom { get; set; }
        public int? VLCoverage_Num { get; set; }
        public int? VLCoverage_Denom { get; set; }
        public int? VLSuppression_Num { get; set; }
        public int? VLSuppression_Denom { get; set; }
        public int? VLLessThan50 { get; set; }
        public int? VLUndetected { get; set; }


        /// <summary>
        /// The 250-character limit is a data-annotation constraint on the stored resource id, which
        /// is copied from the argument given to Create.
        /// </summary>
        [StringLength(250)]
        public string AssociatedResourceId { get; set; }

        /// <summary>
        /// Returns null when the upload record, the Excel type, the file on disk, the worksheet or
        /// the sheet layout is missing or wrong. The caller only ever sees a complete record or
        /// null.
        /// </summary>
        public static CQIData Create(string resourceId, string resourceFilesFolder, DACDbContext db)
        {
            // Get the resource file
            UploadedFile file = db.UploadedFiles
                .Include(u => u.FileType)
                .Where(u => u.ResourceId == resourceId)
                .SingleOrDefault();

            // SingleOrDefault gives null when no upload has this resource id, and throws if more
            // than one does.
            if (file == null)
                return null;

            // Ensure it is an Excel file
            if (file.FileType == null || file.FileType.MimeType != FileType.MicrosoftExcelOpenXML.MimeType)
                return null;
            
            // Get the file path
            string filePath = Path.Combine(resourceFilesFolder, file.Filename);

            // If it doesn't exist, try it in the secondary folder
            if (!File.Exists(filePath))
            {
                // The fallback folders are tried in a fixed order: the given folder, then this
                // one, then the next. The first folder that holds the filename wins.
                filePath = Path.Combine("C:\\DAC\\UploadedCQIResources", file.Filename);

                // Try in the third folder
                if (!File.Exists(filePath))
                {
                    filePath = Path.Combine("C:\\DAC\\UploadedResources", file.Filename);

                    if (!File.Exists(filePath))
                        return null;
                }
            }

            // Load the file contents into a DataTable
            DataTable dataTable = GetDataTableFromExcelContents(File.ReadAllBytes(filePath));

            // GetDataTableFromExcelContents returns null only when the workbook has no worksheet.
            if (dataTable == null)
                return null;

            CQIData cqiData = Create(dataTable);

            if (cqiData == null)
                return null;

            // Of the sessions for this facility code that carry a facility signature, the one with
            // the most recent LastActivityDate supplies the version and facility fields. With no
            // such session, those fields keep their defaults.
            var session = db.ActiveUserSessions.Where(s => s.HFRCode == cqiData.HFRCode && s.FacilitySignature != null).OrderByDescending(s => s.LastActivityDate).FirstOrDefault();
            if (session != null)
            {
                cqiData.AnalyticsVersion = session.AnalyticsVersion;
                cqiData.TELBEZO2Version = session.TELBEZO2Version;
                cqiData.DACVersion = session.AppVersion;
                cqiData.FacilityId = session.FacilityId.Value;
            }

            // The private Create always builds a new MONTHLY Period. Here an existing period with
            // the same end date and type name is looked up instead.
            Period period = db.Periods.Include(p => p.PeriodType).Where(p => p.EndDate == cqiData.Period.EndDate && p.PeriodType.Name == cqiData.Period.PeriodType.Name).SingleOrDefault();
            if (period != null)
            {
                // Clearing the navigation and setting PeriodId makes the record refer to the
                // stored period instead of carrying a new, unsaved Period. With no match, the new
                // Period object stays attached.
                cqiData.Period = null;
                cqiData.PeriodId = period.Id;
            }

            cqiData.AssociatedResourceId = resourceId;

            return cqiData;
        }

        /// <summary>
        /// Reads only the first worksheet. Row 1 is taken as headers and each later row as data,
        /// starting at cell A1.
        /// </summary>
        public static DataTable GetDataTableFromExcelContents(byte[] fileContents)
        {
            using (MemoryStream memoryStream = new MemoryStream(fileContents))
            {
                // Create a package from the contents
                using (ExcelPackage package = new ExcelPackage(memoryStream))
                {
                    // Get the first worksheet only
                    ExcelWorksheet worksheet = package.Workbook.Worksheets.FirstOrDefault();

                    if (worksheet == null)
                        return null;

                    // Convert the worksheet contents into a data table, beginning from A1 as the starting cell
                    DataTable dataTable = new DataTable();

                    // Columns
                    int currentRowIndex = 1;
                    int currentColumnIndex = 1;

                    object cellValue;

                    // Headers are read left to right and stop at the first empty cell, so a gap in
                    // row 1 cuts off every column after it. Each header text becomes a column
                    // name; DataTable rejects duplicate names by throwing.
                    while ((cellValue = worksheet.Cells[currentRowIndex, currentColumnIndex].Value) != null)
                    {
                        DataColumn dataColumn = new DataColumn(cellValue.ToString());
                        dataTable.Columns.Add(dataColumn);

                        currentColumnIndex = currentColumnIndex + 1;
                    }

                    // Rows
                    currentRowIndex = 2;
                    currentColumnIndex = 1;

                    // A data row is read only while its first column is non-empty, so a blank
                    // first cell ends the table even if more rows follow.
                    while ((cellValue = worksheet.Cells[currentRowIndex, currentColumnIndex].Value) != null)
                    {
                        DataRow dataRow = dataTable.NewRow();

                        // Each row reads exactly as many cells as there are headers. Cells to the
                        // right of the last header are ignored, and blank cells stay null in the
                        // row.
                        for (int columnIndex = 0; columnIndex < dataTable.Columns.Count; columnIndex++)
                        {
                            cellValue = worksheet.Cells[currentRowIndex, currentColumnIndex].Value;
                            dataRow[columnIndex] = cellValue;
                            currentColumnIndex = currentColumnIndex + 1;
                        }

                        dataTable.Rows.Add(dataRow);

                        currentRowIndex = currentRowIndex + 1;
                        currentColumnIndex = 1;
                    }
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Accepts only a table with exactly the expected columns, in order, and exactly one data
        /// row. Anything else, including an empty sheet with only headers, yields null.
        /// </summary>
        private static CQIData Create(DataTable dataTable)
        {
            // Ensure all columns are available
            if (dataTable.Columns.Count != EXPECTED_COLUMN_NAMES.Length)
                return null;

            // The report must describe a single facility and period, so zero rows or several rows
            // are both rejected.
            if (dataTable.Rows.Count != 1)
                return null;

            // Ensure all expected columns are named at their respective indexes
            for (int columnIndex = 0; columnIndex < EXPECTED_COLUMN_NAMES.Length; columnIndex++)
            {
                string expectedColumnName = EXPECTED_COLUMN_NAMES[columnIndex];

                DataColumn dataColumn = dataTable.Columns[columnIndex];

                // The comparison is exact and case-sensitive, so a renamed, reordered or re-cased
                // header rejects the whole file.
                if (expectedColumnName != dataColumn.ColumnName)
                    return null;
            }

            // Read the values

            DataRow dataRow = dataTable.Rows[0];
            
            // HFRCode
            // Date of Report Period Start
            // Date of Report Period End

            DateTime? dateGenerated = ReadDateTime(dataRow[3]);

            // Column 3 (upload date) is checked before columns 1 and 2 (period start and end). Any
            // one of the three that is missing or not numeric rejects the row.
            if (dateGenerated == null)
                return null;

            DateTime? periodStartDate = ReadDateTime(dataRow[1]);

            if (periodStartDate == null)
                return null;

            DateTime? periodEndDate = ReadDateTime(dataRow[2]);

            if (periodEndDate == null)
                return null;


            // Indicators are read by position, following the order of EXPECTED_COLUMN_NAMES. The
            // last two positions fill VLLessThan50 and VLUndetected. HFRCode uses an "as string"
            // cast, so a cell whose value is not a string gives null.
            return new CQIData
            {
                HFRCode = dataRow[0] as string,
                DateGenerated = dateGenerated.Value,
                Period = new Period
                {
                    StartDate = periodStartDate.Value,
                    EndDate = periodEndDate.Value,
                    PeriodType = new PeriodType
                    {
                        Name = "MONTHLY"
                    }
                },
                TX_CURR_90 = ReadInteger(dataRow[4]),
                TX_CURR_30 = ReadInteger(dataRow[5]),
                TX_NEW = ReadInteger(dataRow[6]),
                VisitDataQuality_Num = ReadInteger(dataRow[7]),
                VisitDataQuality_Denom = ReadDouble(dataRow[8]),
                TX_CURRDataQuality_Num = ReadInteger(dataRow[9]),
                TX_CURRDataQuality_Denom = ReadInteger(dataRow[10]),
                SDI_Num = ReadInteger(dataRow[11]),
                SDI_Denom = ReadInteger(dataRow[12]),
                _3MMD_Num = ReadInteger(dataRow[13]),
                _3MMD_Denom = ReadInteger(dataRow[14]),
                _6MMD_Num = ReadInteger(dataRow[15]),
                _6MMD_Denom = ReadInteger(dataRow[16]),
                AppointmentAdherence_Num = ReadInteger(dataRow[17]),
                AppointmentAdherence_Denom = ReadInteger(dataRow[18]),
                RecentRetention_Num = ReadInteger(dataRow[19]),
                RecentRetention_Denom = ReadInteger(dataRow[20]),
                DTGUptake_Num = ReadInteger(dataRow[21]),
                DTGUptake_Denom = ReadInteger(dataRow[22]),
                PediatricART_Num = ReadInteger(dataRow[23]),
                PediatricART_Denom = ReadInteger(dataRow[24]),
                IPTAchievement_Num = ReadInteger(dataRow[25]),
                IPTAchievement_Denom = ReadInteger(dataRow[26]),
                VLCoverage_Num = ReadInteger(dataRow[27]),
                VLCoverage_Denom = ReadInteger(dataRow[28]),
                VLSuppression_Num = ReadInteger(dataRow[29]),
                VLSuppression_Denom = ReadInteger(dataRow[30]),
                VLLessThan50 = ReadInteger(dataRow[31]),
                VLUndetected = ReadInteger(dataRow[32])
                
            };
        }

        /// <summary>
        /// Goes through the value's text and int.TryParse. A numeric cell holding 12.0 prints as
        /// "12" and parses to 12, while 12.5 or text such as "n/a" returns null.
        /// </summary>
        private static int? ReadInteger(object value)
        {
            if (value == null)
                return null;

            int intValue;

            // TryParse here uses the current culture's number format.
            if (Int32.TryParse(value.ToString(), out intValue))
                return intValue;

            return null;
        }

        /// <summary>
        /// Same text round trip as ReadInteger, but fractions survive: a cell holding 12.5 gives
        /// 12.5, and a blank cell gives null.
        /// </summary>
        private static double? ReadDouble(object value)
        {
            if (value == null)
                return null;

            double doubleValue;

            if (Double.TryParse(value.ToString(), out doubleValue))
                return doubleValue;

            return null;
        }


        /// <summary>
        /// Treats the cell as an OLE Automation date serial number. The whole part counts days and
        /// the fraction is the time of day, so a value ending in .5 is noon on that day.
        /// </summary>
        private static DateTime? ReadDateTime(object value)
        {
            if (value == null)
                return null;

            double doubleValue;

            // A value whose text does not parse as a number returns null here, without any attempt
            // to parse it as date text.
            if (Double.TryParse(value.ToString(), out doubleValue))
            {
                try
                {
                    // FromOADate throws for serial numbers outside its supported range; the catch
                    // turns that into null, so an out-of-range date rejects the file like a
                    // missing one.
                    return DateTime.FromOADate(doubleValue);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }
    }
}
