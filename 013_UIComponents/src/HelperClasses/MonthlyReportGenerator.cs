/*
 * Fills a copy of an embedded Excel template with monthly counts for each facility dataset, one
 * worksheet row per dataset, and saves the result to a file. Generate chooses the row for each
 * dataset. When facility identification is selected, rows are handed out in sequence. Otherwise
 * each dataset is matched to the row whose DATIM ID column already holds its Uid. For each chosen
 * row, FillMonthlyData runs every selected section. A section takes a named query from the
 * supplied dictionary, runs it against the dataset through GenericTools, totals the returned rows
 * and writes them to fixed columns. Progress goes to an optional BackgroundWorker through one
 * shared ProgressInfo object per dataset.
 */
using DAC.Resources.Properties;
using DataModels.Models.Reporting;
using OfficeOpenXml;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using UIComponents.Models;
using System.ComponentModel;

namespace UIComponents.HelperClasses
{
    /// <summary>
    /// Holds one report's settings, passed once to the constructor; Generate then reads them for
    /// every dataset. The section methods look queries up by exact name, so IdentifyMissingQueries
    /// can be run first to find the names the dictionary lacks.
    /// </summary>
    public class MonthlyReportGenerator
    {
        /// <summary>
        /// These strings are compared with QueryParameter.InternalName and used as keys in the
        /// parameter dictionaries passed to GenericTools, so they must match the parameter names
        /// stored with each query exactly.
        /// </summary>
        private const string START_DATE_PARAMETER_NAME = "@StartDate";
        private const string END_DATE_PARAMETER_NAME = "@EndDate";
        private const string DAYS_BEFORE_LOST_PARAMETER_NAME = "@DaysBeforeLTFU";
        private const string MAXIMUM_INFANT_AGE_IN_MONTHS = "@MaximumInfantAgeInMonths";
        private const string MAXIMUM_IPT_FOLLOW_UP_MONTHS = "@FollowUpMonths";

        /// <summary>
        /// Column numbers (1-based, the second index of Cells) where each section starts writing; a
        /// section fills consecutive columns from here, e.g. ART initiation writes 26, 27 and 28,
        /// active clients 29 and 30, and viral load 40, 41 and 42.
        /// </summary>
        private const int TREATMENT_INITIATION_SECTION_INDEX = 49;
        private const int ART_INITIATION_SECTION_INDEX = 26;
        private const int ACTIVE_ART_CLIENTS_SECTION_INDEX = 29;
        private const int MOVEMENT_AND_EXIT_STATUS_SECTION_INDEX = 31;
        private const int PRESCRIPTION_STRATEGY_SECTION_INDEX = 34;
        private const int TB_IPT_SECTION_INDEX = 37;
        private const int VIRAL_LOAD_SECTION_INDEX = 40;
        private const int LINKAGE_CASE_MANAGEMENT_SECTION_INDEX = 25;
        
        /// <summary>
        /// Query names are the keys of the queries dictionary and are matched character for
        /// character, including punctuation such as the trailing period on the
        /// eligible-for-viral-load name.
        /// </summary>
        private const string ART_INIATION_QUERY_NAME = "Number of clients who started ART in given timeframe disaggregate by male, female and children";
        private const string ACTIVE_ART_CLIENTS_QUERY_NAME = "Number of clients who are on ART at a given cut-off point with number of days before considered lost";
        private const string EXIT_STATUS_QUERY_NAME = "Number of clients with different status in a given timeframe";
        private const string TRANSFER_IN_QUERY_NAME = "Number of clients on ART who transferred into this facility in a given timeframe";
        private const string PRESCRIPTION_STRATEGY_QUERY_NAME = "Number of clients with different prescriptions in a given timeframe";
        private const string RETENTION_QUERY_NAME = "Number of clients who started ART in particular cohort disaggregated by their status at a given date of analysis";
        
        private const string TURN_AROUND_TIME_QUERY_NAME = "Number of clients with viral load sample taken in a given timeframe with results";
        private const string TB_IPT_SIMPLIFIED_QUERY_NAME = "Number of clients with different IPT status";
        private const string TB_IPT_USING_COHORT_QUERY_NAME = "Number of clients who were initiated IPT during a given timeframe and have completed IPT after specified months of follow-up";
        private const string TB_IPT_STARTED_IPT_QUERY_NAME = "Number of clients who are initiated on IPT in the given timeframe";
        private const string ACTIVE_CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME = "Improved viral load test samples collected from active clients in a given timeframe";
        private const string CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME = "Improved viral load test samples collected in a given timeframe";
        private const string ACTIVE_ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME = "Number of active eligible clients for viral load testing during the most recent 12 months";
        private const string ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME = "Number of Eligible clients for viral load testing during the most recent 12 months.";
        private const string LINKAGE_CASE_MANAGEMENT_QUERY_NAME = "Number of TX_NEW clients from prior month who have had at least one ART refill after initial fill";
        private const string PMTCT_EID_QUERY_NAME = "EID Samples taken within a given timeframe [Adjusted]";

        /// <summary>
        /// Optional; every progress report checks it for null first, so generation also runs
        /// without a worker.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        private readonly string outputFilename;
        private readonly int daysBeforeLost;
        /// <summary>
        /// When true, the viral load section uses the two "active" query variants instead of the
        /// general ones.
        /// </summary>
        private readonly bool limitViralLoadOutputToTX_CURR;
        /// <summary>
        /// A value switches the TB IPT section to the cohort queries with this many months of
        /// follow-up; null uses the single simplified query.
        /// </summary>
        private readonly int? maximumIPTFollowUpMonths;
        /// <summary>
        /// Its flags choose which sections FillMonthlyData runs, and FacilityIdentification also
        /// chooses how Generate assigns rows.
        /// </summary>
        private MonthlyReportingAutomationSection automationSection;
        /// <summary>
        /// Looked up with the indexer, so a missing name throws KeyNotFoundException from inside
        /// the section that needs it.
        /// </summary>
        private readonly Dictionary<string, Query> queries;
        /// <summary>
        /// Generate reads Count and enumerates this list, so a list must be supplied before
        /// Generate is called even though the constructor defaults it to null.
        /// </summary>
        private IList<Dataset> datasets;

        /// <summary>
        /// Only stores its arguments; no query runs and no file is touched until Generate is
        /// called.
        /// </summary>
        public MonthlyReportGenerator(string outputFilename, Period period, int daysBeforeLost, int? maximumIPTFollowUpMonths, bool limitViralLoadOutputToTX_CURR, MonthlyReportingAutomationSection automationSection, Dictionary<string, Query> queries, IList<Dataset> datasets = null, BackgroundWorker backgroundWorker = null, int maximuInfantAge = 0)
        {
            this.outputFilename = outputFilename;
            this.Period = period;
            this.daysBeforeLost = daysBeforeLost;
            this.maximumIPTFollowUpMonths = maximumIPTFollowUpMonths;
            this.limitViralLoadOutputToTX_CURR = limitViralLoadOutputToTX_CURR;
            this.automationSection = automationSection;
            this.queries = queries;
            this.datasets = datasets;
            this.backgroundWorker = backgroundWorker;
        }
        /// <summary>
        /// Every name IdentifyMissingQueries checks for; it includes each name the section methods
        /// look up, plus a few more.
        /// </summary>
        private static readonly string[] targetMonthlyQueries = new string[]
        {
            ART_INIATION_QUERY_NAME,
            ACTIVE_ART_CLIENTS_QUERY_NAME,
            TRANSFER_IN_QUERY_NAME,
            EXIT_STATUS_QUERY_NAME,
            PRESCRIPTION_STRATEGY_QUERY_NAME,
            RETENTION_QUERY_NAME,
            ACTIVE_CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME,
            CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME,
            ACTIVE_ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME,
            ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME,
            TURN_AROUND_TIME_QUERY_NAME,
            TB_IPT_SIMPLIFIED_QUERY_NAME,
            TB_IPT_STARTED_IPT_QUERY_NAME,
            TB_IPT_USING_COHORT_QUERY_NAME,
            PMTCT_EID_QUERY_NAME,
            LINKAGE_CASE_MANAGEMENT_QUERY_NAME,
        };

        /// <summary>
        /// Builds the whole report and returns outputFilename once the workbook has been saved
        /// there. The template bytes are wrapped in a MemoryStream, so the embedded resource stays
        /// unchanged and each call starts from a fresh copy.
        /// </summary>
        public string Generate()
        {
            // Load template file
            byte[] monthlyReportingTemplate = Resources.MonthlyReportingTemplate;
            using (MemoryStream memoryStream = new MemoryStream(monthlyReportingTemplate))
            {
                using (ExcelPackage excelPackage = new ExcelPackage(memoryStream))
                {
                    // Get facility data sheet
                    var excelSheet = excelPackage.Workbook.Worksheets[TARGET_FACILITY_DATA_SHEET];
                    // A template without the facility sheet ends generation before any query runs.
                    if (excelSheet == null)
                    {
                        var message = string.Format("Target '{0}' sheet is missing in the template file", TARGET_FACILITY_DATA_SHEET);
                        throw new ArgumentException(message);
                    }

                    // rowIndex is only used by the sequential branch; counter feeds
                    // PrimaryProgress in all three loops.
                    int rowIndex = FIRST_DATA_ROW, counter = 0;
                    // With identification selected, the sheet's existing rows are ignored and each
                    // dataset writes its own region, council, facility and DATIM columns. Without
                    // it, FillMonthlyData also skips identification, so rows must already carry a
                    // DATIM ID in column 8 for the matching below.
                    if(automationSection.FacilityIdentification)
                    {
                        foreach (var dataset in datasets)
                        {
                            // A new ProgressInfo per dataset; FillMonthlyData adds the secondary
                            // fields to this same object.
                            var primaryProgressInfo = new ProgressInfo
                            {
                                PrimaryTotalWork = datasets.Count,
                                PrimaryProgress = counter,
                                PrimaryLabel = "Processing " + dataset.FacilityName + ". Please wait...",
                                HasPrimaryStatusCount = true,
                            };

                            bool closeConnection = false;
                            DATIMMappingFacilityInfo datimMappingInfo = null;
                            // Mapping here is by facility number; a dataset without location or
                            // HFR info is still filled, just without a DATIM Uid in column 8.
                            if (dataset.FacilityLocationInfo != null && dataset.FacilityLocationInfo.HFRFacilityInfo != null)
                            {
                                var hfrInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                                datimMappingInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfoByNumber(hfrInfo.FacilityNumber);
                            }

                            // Reported before the fill so the label naming this facility shows
                            // while its queries run.
                            if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                            FillMonthlyData(excelSheet, dataset, Period, daysBeforeLost, rowIndex, primaryProgressInfo, automationSection, datimMappingInfo, closeConnection);
                            // Every dataset takes the next row regardless of content, e.g. with
                            // FIRST_DATA_ROW 5 the third dataset lands on row 7.
                            rowIndex++;
                            counter++;
                            dataset.TryCloseConnections();
                        }
                    }
                    else
                    {
                        /*
                         * Here we check how the datasets relate to the entries already listed in the worksheet.
                         * 
                         * 1. Read the file (Get the entries included in the worksheet with their DATIM ids)
                         * 2. If there are no more datasets than entries, each dataset is put in the row
                            of its DATIM id.
                         * 3. Otherwise each entry of the worksheet is filled with the dataset matching its DATIM id.
                         */
                        var entryCount = DetermineIncludedEntryCount(excelSheet);

                        // Picks which side drives the loop. E.g. 3 datasets and 5 sheet entries
                        // iterate the datasets; 8 datasets and 5 entries iterate the entries.
                        // Equal counts take the dataset path.
                        bool fillCompletely = true;//This will be set to false when otherwise
                        //Check if the datasets outnumber the entries stored in the file
                        if (datasets.Count > entryCount.Count)
                            fillCompletely = false;

                        // Each dataset is skipped when it has no HFR info, has no DATIM mapping,
                        // or its Uid is not in the sheet. Skips still report progress and advance
                        // counter, so the bar reaches datasets.Count.
                        if (fillCompletely)
                        {
                            //START: The number of datasets does not exceed the number of included datimIds.
                            foreach (var dataset in datasets)
                            {
                                bool closeConnection = false;
                                var primaryProgressInfo = new ProgressInfo
                                {
                                    PrimaryTotalWork = datasets.Count,
                                    PrimaryProgress = counter,
                                    PrimaryLabel = "Processing " + dataset.FacilityName + ". Please wait...",
                                    HasPrimaryStatusCount = true,
                                };


                                //START: Get the Datim ID of the given dataset
                                if (dataset.FacilityLocationInfo == null || dataset.FacilityLocationInfo.HFRFacilityInfo == null)
                                {
                                    if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                    counter++;
                                    continue;
                                }

                                var hfrInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                                // This branch maps by region, council and full facility name,
                                // while the other branches use the facility number.
                                DATIMMappingFacilityInfo datimFacilityInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfo(hfrInfo.Region, hfrInfo.Council, hfrInfo.FacilityFullName);

                                //No Datim ID for the dataset, continue to the next dataset
                                if(datimFacilityInfo == null)
                                {
                                    if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                    counter++;
                                    continue;
                                }

                                //Datim ID doesn't exsit in the file, continue to the next dataset
                                if (!entryCount.ContainsKey(datimFacilityInfo.Uid))
                                {
                                    // A dataset whose DATIM Uid has no row in the template writes
                                    // nothing.
                                    if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                    counter++;
                                    continue;
                                }

                                // Item1 is the sheet row recorded for this Uid by
                                // DetermineIncludedEntryCount.
                                int rowIndexToUse = entryCount[datimFacilityInfo.Uid].Item1;
                                //END: Get the Datim ID of the given dataset

                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                // FacilityIdentification is false on this path, so the
                                // identification columns already in the template row are left as
                                // they are.
                                FillMonthlyData(excelSheet, dataset, Period, daysBeforeLost, rowIndexToUse,
                                primaryProgressInfo, automationSection, datimFacilityInfo, closeConnection);

                                //go to the next dataset
                                counter++;
                                //Close datbase connection if needed.
                                dataset.TryCloseConnections();                            
                            }
                            //END: The number of datasets does not exceed the number of included datimIds.
                        }
                        else
                        {
                            //START: The given datasets are more than the entries in the target worksheet.
                            foreach (var kvp in entryCount)
                            {
                                // Progress here counts sheet entries, and the label uses the
                                // organisation unit name read from column 7, because no dataset
                                // has been chosen yet.
                                var primaryProgressInfo = new ProgressInfo
                                {
                                    PrimaryTotalWork = entryCount.Count,
                                    PrimaryProgress = counter,
                                    PrimaryLabel = "Processing " + kvp.Value.Item2 + ". Please wait...",
                                    HasPrimaryStatusCount = true,
                                };


                                //START: Identify the Dataset from a given Datim ID
                                DATIMMappingFacilityInfo datimInfo = HFRFacilityInfo.GetDATIMMappingFacilityInfo(kvp.Key);
                                // A sheet DATIM ID that cannot be mapped back leaves its row as it
                                // is in the template.
                                if(datimInfo == null)
                                {
                                    if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                    counter++;
                                    continue;
                                }

                                // Linear search per entry; the first dataset whose HFR facility
                                // number equals the mapped number wins, and datasets without HFR
                                // info can never match.
                                Dataset datasetToUse = null;
                                foreach (var dataset in datasets)
                                {
                                    if (dataset.FacilityLocationInfo == null || dataset.FacilityLocationInfo.HFRFacilityInfo == null)
                                        continue;

                                    var hfrInfo = dataset.FacilityLocationInfo.HFRFacilityInfo;
                                    if(hfrInfo.FacilityNumber == datimInfo.FacilityNumber)
                                    {
                                        datasetToUse = dataset;
                                        break;
                                    }
                                }

                                //Dataset unfound, continue to the next Datim Info
                                if (datasetToUse == null)
                                {
                                    if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                    counter++;
                                    continue;
                                }
                                //END :  Identify the Dataset from a given Datim ID

                                //Get the row to use in filling the data
                                int rowIndexToUse = kvp.Value.Item1;                                
                                // The row comes from the sheet entry, not from dataset order.
                                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, primaryProgressInfo);
                                // As in the other branches, TryCloseConnections is called after
                                // the fill.
                                FillMonthlyData(excelSheet, datasetToUse, Period, daysBeforeLost, rowIndexToUse,
                                primaryProgressInfo, automationSection, datimInfo, true); // |close connection| is set to true

                                //go to the next entry
                                counter++;
                                //Close datbase connection if needed.
                                datasetToUse.TryCloseConnections();
                            }
                            //END: The given datasets are more than the entries in the target worksheet.
                        }
                    }

                    // Fill in metadata
                    var metadataSheet = excelPackage.Workbook.Worksheets[TARGET_METADATA_SHEET];
                    // Without the sheet, a new empty one is added under the same name so
                    // WriteMetadata always has a target.
                    if(metadataSheet == null)
                    {
                        //Atleast add the worksheet for metadata, but in a way that fails validation
                        metadataSheet = excelPackage.Workbook.Worksheets.Add(TARGET_METADATA_SHEET);
                    }
                    // Metadata is written after all facility rows.
                    WriteMetadata(metadataSheet);

                    // Save changes
                    FileInfo outputFile = new FileInfo(outputFilename);
                    // The package is saved to the output path; the template stream is left as it
                    // was.
                    excelPackage.SaveAs(outputFile);

                    return outputFilename;
                }
            }
        }

        /// <summary>
        /// Writes labels in column 1 and values in column 2 of rows 1 to 4. The date is
        /// DateTime.Now in local time. GetEntryAssembly gives the startup assembly of the process,
        /// while GetExecutingAssembly gives the assembly containing this class.
        /// </summary>
        private void WriteMetadata(ExcelWorksheet excelWorksheet)
        {
            excelWorksheet.Cells[1, 1].Value = "Date Generated";
            excelWorksheet.Cells[1, 2].Value = DateTime.Now;

            Assembly analyticsStudio = Assembly.GetEntryAssembly();
            excelWorksheet.Cells[2, 1].Value = "TELBEZO Analytics Version";
            excelWorksheet.Cells[2, 2].Value = analyticsStudio.FullName;

            Assembly reportGenerator = Assembly.GetExecutingAssembly();
            excelWorksheet.Cells[3, 1].Value = "Report Generator Library Version";
            excelWorksheet.Cells[3, 2].Value = reportGenerator.FullName;

            excelWorksheet.Cells[4, 1].Value = "Analytics Version";
            excelWorksheet.Cells[4, 2].Value = reportGenerator.FullName;
        }
        /// <summary>
        /// Set only by the constructor; Generate passes it to every FillMonthlyData call.
        /// </summary>
        public Period Period { get; private set; }

        /// <summary>
        /// Runs the selected sections for one row in a fixed order, each with its own progress
        /// label. SecondaryTotalWork comes from SelectedSectionCount, and the counter rises by one
        /// per section run.
        /// </summary>
        private void FillMonthlyData(ExcelWorksheet excelSheet, Dataset dataset, Period period,
            int daysBeforeLTFU, int rowIndex, ProgressInfo progressInfo, 
            MonthlyReportingAutomationSection automationSection, DATIMMappingFacilityInfo datimMappingInfo, 
            bool closeConnection)
        {
            // These fields go on the ProgressInfo created by Generate, so the next dataset's
            // object starts without them until this method sets them again.
            progressInfo.HasSecondaryStatus = true;
            progressInfo.HasSecondaryStatusCount = true;
            progressInfo.SecondaryTotalWork = automationSection.SelectedSectionCount;
            progressInfo.SecondaryProgress = 0;

            // Only true on Generate's sequential path, because the DATIM-matching branches run
            // only when this flag is false.
            if (automationSection.FacilityIdentification)
            {
                progressInfo.SecondaryLabel = "Getting Facility Identification Information";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetFacilityIdentificationInformation(excelSheet, dataset, rowIndex, datimMappingInfo);
                progressInfo.SecondaryProgress += 1;
            }            
            if(automationSection.TreatmentInitiation)
            {
                progressInfo.SecondaryLabel = "Getting Treatment Initiated Clients";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetARTInitiation(excelSheet, dataset, period, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }
            if(automationSection.ActiveARTClients)
            {
                progressInfo.SecondaryLabel = "Getting Active Clients on ART";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetActiveARTClients(excelSheet, dataset, period, daysBeforeLTFU, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }
            if(automationSection.ClientMovementAndExit)
            {
                progressInfo.SecondaryLabel = "Getting Movement and Exit Status of ART Clients";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetMovementAndExitStatus(excelSheet, dataset, period, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }
            if(automationSection.PrescriptionStrategy)
            {
                progressInfo.SecondaryLabel = "Getting Prescriptions of ART Clients";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetPrescriptionStrategy(excelSheet, dataset, period, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }
            if(automationSection.LinkageCaseManagementInformation)
            {
                progressInfo.SecondaryLabel = "Getting Linkage Case Management Information";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetLinkageCaseManagementInformation(excelSheet, dataset, period, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }            
            if(automationSection.ViralLoadInformation)
            {
                progressInfo.SecondaryLabel = "Getting viral load information";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetViralLoadInformation(excelSheet, dataset, period, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }            
            if(automationSection.TBIPTInformation)
            {
                progressInfo.SecondaryLabel = "Getting TB Isoniazid Preventive Therapy";
                if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);
                GetTBIPTInformation(excelSheet, dataset, period, rowIndex);
                progressInfo.SecondaryProgress += 1;
            }

            // Forced to the total so the secondary bar ends full even if SelectedSectionCount
            // differs from the number of sections actually run.
            progressInfo.SecondaryProgress = progressInfo.SecondaryTotalWork;
            if (backgroundWorker != null) backgroundWorker.ReportProgress(-1, progressInfo);   
        }

        /// <summary>
        /// Writes region, district, council, ward and facility name to columns 3 to 7 and the DATIM
        /// Uid to column 8.
        /// </summary>
        private void GetFacilityIdentificationInformation(ExcelWorksheet excelSheet, Dataset dataset, int rowIndex, 
            DATIMMappingFacilityInfo datimMappingInfo)
        {
            // No location or HFR info means the row's identification columns are left untouched.
            if (dataset.FacilityLocationInfo == null) return;
            if (dataset.FacilityLocationInfo.HFRFacilityInfo == null) return;

            var hfrFacilityItem = dataset.FacilityLocationInfo.HFRFacilityInfo;
            excelSheet.Cells[rowIndex, 3].Value = hfrFacilityItem.Region;
            excelSheet.Cells[rowIndex, 4].Value = hfrFacilityItem.District;
            excelSheet.Cells[rowIndex, 5].Value = hfrFacilityItem.Council;
            excelSheet.Cells[rowIndex, 6].Value = hfrFacilityItem.Ward;
            excelSheet.Cells[rowIndex, 7].Value = hfrFacilityItem.FacilityFullName;
            // Without a mapping, column 8 keeps whatever the template already held.
            if(datimMappingInfo != null) excelSheet.Cells[rowIndex, 8].Value = datimMappingInfo.Uid;            
        }

        /// <summary>
        /// -Read the sheet of the file, extract the included entries and return them
        /// </summary>
        /// <param name="excelSheet"></param>
        /// <returns></returns>
        private Dictionary<string, Tuple<int, string>> DetermineIncludedEntryCount(ExcelWorksheet excelSheet)
        {
            // Scans down from FIRST_DATA_ROW and stops at the first row whose column 8 is empty or
            // blank. A gap ends the scan, e.g. IDs in rows 5 and 6, a blank in row 7 and an ID in
            // row 8 yield two entries.
            int rowIndex = FIRST_DATA_ROW;
            //Dictionary<String(DATIM ID), Tuple<int (The row_index in the file, String(Orgunit Name))> >
            Dictionary<string, Tuple<int, string>> result = new Dictionary<string, Tuple<int, string>>();
            while (true)
            {
                var datimIdValue = excelSheet.Cells[rowIndex, 8].Value;

                //Stop if the DATIM ID is null or empty
                if (datimIdValue == null) break;
                // Trimmed, so IDs with stray spaces still match mapped Uids, and a cell of only
                // spaces ends the scan like an empty one.
                String datimId = datimIdValue.ToString().Trim();
                // The returned key is the DATIM ID, and the value holds the row number and the
                // organisation unit name.
                if (string.IsNullOrWhiteSpace(datimId)) break;

                //Let's get the Orgunit name for proper checking against the HFR names in given dataset
                var orgUnit = string.Empty;
                // Column 7 holds the organisation unit name; an empty cell gives an empty string,
                // used only in progress labels.
                datimIdValue = excelSheet.Cells[rowIndex, 7].Value;
                if (datimIdValue != null) orgUnit = datimIdValue.ToString().Trim();

                //if the result already contains the given DATIM ID, this means we have a duplicate which 
                //Stops us in our tracks! (Let's throw an exception).
                if (result.ContainsKey(datimId))
                    throw new ArgumentException("There is more than one entry with DATIM ID: '" + datimId + "'. Duplicates are not allowed!");

                // A repeated ID has already thrown above, aborting Generate before any row is
                // filled.
                result[datimId] = new Tuple<int, string>(rowIndex, orgUnit);
                rowIndex++;
            }
            return result;
        }

        /// <summary>
        /// Each result row carries both a Disaggregate and an "ART Initiation" value, so one count
        /// adds to a sex/age total and to a timing total. Values other than those listed are
        /// ignored. E.g. rows (Male, Within 7 days, 4) and (Female, 8-14 days, 3) write 4, 3, 0 to
        /// columns 49 to 51 and 4, 3, 0 to columns 26 to 28.
        /// </summary>
        private void GetARTInitiation(ExcelWorksheet excelSheet, Dataset dataset, Period period, int rowIndex)
        {
            //Remember: period - Detection Time Frame [Jan 2016]
            var query = queries[ART_INIATION_QUERY_NAME];
            // Every declared parameter gets an entry; any other than start or end date is passed
            // as null. Dates go as yyyy-MM-dd strings.
            var queryParameters = new Dictionary<string, object>();
            foreach (QueryParameter queryParameter in query.Parameters)
            {
                object parameterValue = null;
                if (queryParameter.InternalName == START_DATE_PARAMETER_NAME) parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (queryParameter.InternalName == END_DATE_PARAMETER_NAME) parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                queryParameters[queryParameter.InternalName] = parameterValue;
            }

            // Run the query (facility treatment Initiation)
            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);

            // Get B5.2. Number of patient initiated on ART Female, Male, Children
            var maleTreatmentInitiation = 0;
            var femaleTreatmentInitiation = 0;
            var childrenTreatmentInitiation = 0;
            var within7Days = 0;
            var within8_14Days = 0;
            var more15Days = 0;
            foreach (DataRow row in queryResult.Rows)
            {
                string disaggregate = row[DISAGGREGATE].ToString(), type = row["ART Initiation"].ToString();
                // The count column must hold integer text in every row; int.Parse throws on
                // anything else, which ends Generate.
                var recordCount = int.Parse(row[COUNT].ToString());
                if (disaggregate == "Male") maleTreatmentInitiation += recordCount;
                else if (disaggregate == "Female") femaleTreatmentInitiation += recordCount;
                else if (disaggregate == "Children") childrenTreatmentInitiation += recordCount;
                if (type == "Within 7 days") within7Days += recordCount;
                else if (type == "8-14 days") within8_14Days += recordCount;
                else if (type == "More than 15 days") more15Days += recordCount;
            }

            // B5.2. Number of patient initiated on ART Female, Male, Children
            var currentRowIndex = TREATMENT_INITIATION_SECTION_INDEX;
            // Despite its name, currentRowIndex is a column number; the post-increment writes
            // consecutive cells along the same row.
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = maleTreatmentInitiation;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = femaleTreatmentInitiation;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = childrenTreatmentInitiation;

            // Write to Excel (ART Initiation)
            currentRowIndex = ART_INITIATION_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = within7Days;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = within8_14Days;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = more15Days;
        }

        /// <summary>
        /// Runs one query twice with two cut-offs: the day before the period starts and the
        /// period's end date. E.g. a period of 2016-01-01 to 2016-01-31 queries at 2015-12-31 and
        /// at 2016-01-31. Each run reads only the count in its first result row, so each run must
        /// return at least one row.
        /// </summary>
        private void GetActiveARTClients(ExcelWorksheet excelSheet, Dataset dataset, Period period, int daysBeforeLTFU, int rowIndex)
        {
            // Get the number of clients active on ART at a cutoff period (Start Date - 1)
            var query = queries[ACTIVE_ART_CLIENTS_QUERY_NAME];
            // Unlike the other sections, the parameters here are fixed and not taken from
            // query.Parameters.
            var queryParameters = new Dictionary<string, object> { 
                { END_DATE_PARAMETER_NAME, period.StartDate.AddDays(-1).ToString("yyyy-MM-dd") },
                { DAYS_BEFORE_LOST_PARAMETER_NAME, daysBeforeLTFU },
            };
            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            DataRow clientDataRow = queryResult.Rows[0];
            int activeClientsBeforePeriodStart = int.Parse(clientDataRow[COUNT].ToString());

            // Get the number of clients active on ART at a cutoff period (End Date)
            queryParameters = new Dictionary<string, object> { 
                { END_DATE_PARAMETER_NAME, period.EndDate.ToString("yyyy-MM-dd") },
                { DAYS_BEFORE_LOST_PARAMETER_NAME, daysBeforeLTFU },
            };
            queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            clientDataRow = queryResult.Rows[0];
            int activeClientsAtPeriodEnd = int.Parse(clientDataRow[COUNT].ToString());

            // Write back to Excel
            var currentRowIndex = ACTIVE_ART_CLIENTS_SECTION_INDEX;
            // Writes the opening count to column 29 and the closing count to column 30.
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = activeClientsBeforePeriodStart;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = activeClientsAtPeriodEnd;
        }

        /// <summary>
        /// Takes status totals from one query and the transfer-in count from a second, then writes
        /// transferred in, transferred out and died to columns 31 to 33.
        /// </summary>
        private void GetMovementAndExitStatus(ExcelWorksheet excelSheet, Dataset dataset, Period period, int rowIndex)
        {
            // Get the number of clients with different status & transfer in
            var query = queries[EXIT_STATUS_QUERY_NAME];
            var queryParameters = new Dictionary<string, object>();
            foreach (QueryParameter queryParameter in query.Parameters)
            {
                object parameterValue = null;
                if (queryParameter.InternalName == START_DATE_PARAMETER_NAME) parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (queryParameter.InternalName == END_DATE_PARAMETER_NAME) parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                queryParameters[queryParameter.InternalName] = parameterValue;
            }
            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            var died = 0;
            var optedOut = 0;
            var transferredOut = 0;
            // Status values are matched exactly; rows with any other status add to nothing.
            foreach (DataRow row in queryResult.Rows)
            {
                var disaggregate = row["Status"].ToString();
                var recordCount = int.Parse(row[COUNT].ToString());
                if (disaggregate == "Died") died += recordCount;
                if (disaggregate == "Opted out") optedOut += recordCount;
                if (disaggregate == "Transferred to another clinic") transferredOut += recordCount;
            }

            // Get the number of clients who transfer to this facility
            query = queries[TRANSFER_IN_QUERY_NAME];
            queryParameters = new Dictionary<string, object>();
            foreach (QueryParameter queryParameter in query.Parameters)
            {
                object parameterValue = null;
                if (queryParameter.InternalName == START_DATE_PARAMETER_NAME) parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (queryParameter.InternalName == END_DATE_PARAMETER_NAME) parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                queryParameters[queryParameter.InternalName] = parameterValue;
            }
            queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            // The transfer-in query is read from its first row only.
            var transferredIn = int.Parse(queryResult.Rows[0][COUNT].ToString());

            // Write back to Excel (start at B5.6)
            var currentRowIndex = MOVEMENT_AND_EXIT_STATUS_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = transferredIn;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = transferredOut;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = died;
        }

        /// <summary>
        /// Totals prescriptions by duration label and writes them shortest first to columns 34 to
        /// 36, an order that differs from the order the counters are declared in.
        /// </summary>
        private void GetPrescriptionStrategy(ExcelWorksheet excelSheet, Dataset dataset, Period period, int rowIndex)
        {
            // Get Number of clients with different prescriptions
            var query = queries[PRESCRIPTION_STRATEGY_QUERY_NAME];
            var queryParameters = new Dictionary<string, object>();
            foreach (QueryParameter queryParameter in query.Parameters)
            {
                object parameterValue = null;
                if (queryParameter.InternalName == START_DATE_PARAMETER_NAME) parameterValue = period.StartDate.ToString("yyyy-MM-dd");
                if (queryParameter.InternalName == END_DATE_PARAMETER_NAME) parameterValue = period.EndDate.ToString("yyyy-MM-dd");
                queryParameters[queryParameter.InternalName] = parameterValue;
            }

            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            var moreThan2Months = 0;
            var lessThan1Month = 0;
            var between1and2Months = 0;
            foreach (DataRow row in queryResult.Rows)
            {
                string disaggregate = row[DISAGGREGATE].ToString();
                var recordCount = int.Parse(row[COUNT].ToString());
                if (disaggregate == "More than 2 months") moreThan2Months += recordCount;
                if (disaggregate == "1-2 months") between1and2Months += recordCount;
                if (disaggregate == "1 month or less") lessThan1Month += recordCount;
            }

            // Write back to Excel
            var currentRowIndex = PRESCRIPTION_STRATEGY_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = lessThan1Month;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = between1and2Months;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = moreThan2Months;
        }

        /// <summary>
        /// Writes the eligible count, the number of samples with a numeric result, and how many of
        /// those are below 1000, to columns 40 to 42.
        /// </summary>
        private void GetViralLoadInformation(ExcelWorksheet excelSheet, Dataset dataset, Period period, int rowIndex)
        {
            var viralLoadSampleQueryName = CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME;
            var viralLoadDenominatorQueryName = ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME;

            // The flag swaps both the denominator query and the sample query.
            if (limitViralLoadOutputToTX_CURR)
            {
                viralLoadSampleQueryName = ACTIVE_CLIENTS_VIRAL_LOAD_TEST_SAMPLE_COLLECTION_QUERY_NAME;
                viralLoadDenominatorQueryName = ACTIVE_ELIGIBLE_FOR_VIRAL_LOAD_TEST_IN_RECENT_12_MONTHS_QUERY_NAME;
            }

            // Viral Load denominator query
            var query = queries[viralLoadDenominatorQueryName];
            // The window runs from twelve months before the period end to the period end, passed
            // as DateTime values. AddMonths clamps the day, e.g. an end of 2016-02-29 gives a
            // start of 2015-02-28.
            Dictionary<String, object> queryParameters = new Dictionary<String, object>
            {
                { START_DATE_PARAMETER_NAME, period.EndDate.AddMonths(-12) },
                {  END_DATE_PARAMETER_NAME, period.EndDate}
            };

            //The active clients for viral load testing does not need the "DaysBeforeLTFU" parameter
            if (query.Parameters.Count > 1) queryParameters[DAYS_BEFORE_LOST_PARAMETER_NAME] = daysBeforeLost;

            // Field<int> reads the count column as an int value.
            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            // With no result rows the denominator stays null and column 40 is written as an empty
            // cell rather than 0.
            int? viralLoadDenominator = null;
            if (queryResult.Rows.Count > 0)
                viralLoadDenominator = queryResult.Rows[0].Field<int>(COUNT);

            // Viral Load sample test collection query
            query = queries[viralLoadSampleQueryName];
            // Fewer than three entries means the denominator query did not need @DaysBeforeLTFU,
            // so it is added now; the sample query therefore always receives it.
            if (queryParameters.Count < 3) queryParameters[DAYS_BEFORE_LOST_PARAMETER_NAME] = daysBeforeLost;
            queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            int viralLoadSampleCollection = 0, clientsWithViralLoadTestResultsLessThan1000 = 0;
            foreach (DataRow row in queryResult.Rows)
            {
                // Each row is one sample; only results that parse as a number are counted. A
                // DBNull result turns into an empty string and fails the parse.
                var result = row["ResultNumeric"];
                if (result != null)
                {
                    var parsed = Double.TryParse(result.ToString(), out double value);
                    if (parsed)
                    {
                        viralLoadSampleCollection++;
                        // E.g. results "850", "12000" and DBNull give 2 samples, 1 of them below
                        // 1000.
                        if (value < 1000) clientsWithViralLoadTestResultsLessThan1000++;
                    }
                }
            }

            // Write back to Excel
            var currentRowIndex = VIRAL_LOAD_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = viralLoadDenominator;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = viralLoadSampleCollection;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = clientsWithViralLoadTestResultsLessThan1000;
        }

        /// <summary>
        /// Picks between the two TB IPT methods. Both write the same three columns, so the sheet
        /// layout does not depend on which one runs.
        /// </summary>
        private void GetTBIPTInformation(ExcelWorksheet excelWorksheet, Dataset dataset, Period period, int rowIndex)
        {
            if (maximumIPTFollowUpMonths.HasValue)
            {
                // The cohort is the whole calendar month that lies the follow-up months before the
                // period end. E.g. an end of 2016-06-30 with 6 months gives 2015-12-30, so the
                // cohort runs 2015-12-01 to 2015-12-31.
                var cohortEndDate = period.EndDate.AddMonths(-maximumIPTFollowUpMonths.Value);
                var cohortPeriod = new Period
                {
                    PeriodType = period.PeriodType,
                    PeriodTypeId = period.PeriodTypeId,
                    StartDate = DateTime.Parse(string.Format("{0}-{1}-01", cohortEndDate.Year, cohortEndDate.Month)),
                    EndDate = DateTime.Parse(string.Format("{0}-{1}-{2}", cohortEndDate.Year, cohortEndDate.Month, DateTime.DaysInMonth(cohortEndDate.Year, cohortEndDate.Month))),
                };
                GetTBIPTInformationUsingCohort(excelWorksheet, dataset, period, cohortPeriod, rowIndex);
            }
            else
            {
                GetSimpleTBIPTInformation(excelWorksheet, dataset, period, rowIndex);
            }
        }

        /// <summary>
        /// Dates go as DateTime values here, not as strings. Disaggregate labels are matched
        /// exactly, and the totals are written prior, completed, initiated to columns 37 to 39.
        /// </summary>
        private void GetSimpleTBIPTInformation(ExcelWorksheet excelSheet, Dataset dataset, Period period, int rowIndex)
        {
            var query = queries[TB_IPT_SIMPLIFIED_QUERY_NAME];
            var queryParameters = new Dictionary<string, object>();
            foreach (QueryParameter queryParameter in query.Parameters)
            {
                object parameterValue = null;
                if (queryParameter.InternalName == START_DATE_PARAMETER_NAME) parameterValue = period.StartDate;
                else if (queryParameter.InternalName == END_DATE_PARAMETER_NAME) parameterValue = period.EndDate;
                queryParameters[queryParameter.InternalName] = parameterValue;
            }
            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            var completedIPT = 0;
            var initiatedIPT = 0;
            var startingIPTPrior = 0;
            foreach (DataRow row in queryResult.Rows)
            {
                var disaggregate = row[DISAGGREGATE].ToString();
                var recordCount = int.Parse(row[COUNT].ToString());
                if (disaggregate == "CPLT IPT") completedIPT += recordCount;
                else if (disaggregate == "START IPT") initiatedIPT += recordCount;
                else if (disaggregate == "START IPT PRIOR") startingIPTPrior += recordCount;
            }

            // Write back to Excel
            var currentRowIndex = TB_IPT_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = startingIPTPrior;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = completedIPT;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = initiatedIPT;
        }

        /// <summary>
        /// Cohort results are read by position: column 0 of the first row is the prior-start count
        /// and column 1 is the completed count. The started query then uses the report period
        /// itself, not the cohort month. Only reached when maximumIPTFollowUpMonths has a value, so
        /// .Value is set.
        /// </summary>
        private void GetTBIPTInformationUsingCohort(ExcelWorksheet excelSheet, Dataset dataset, Period period, Period cohortPeriod, int rowIndex)
        {
            // Get Number of clients who were initiated on INH in given timeframe and have completed IPT after specified months of follow-  up
            var query = queries[TB_IPT_USING_COHORT_QUERY_NAME];
            var queryParameters = new Dictionary<string, object>
            {
                { START_DATE_PARAMETER_NAME, cohortPeriod.StartDate },
                { END_DATE_PARAMETER_NAME, cohortPeriod.EndDate },
                { MAXIMUM_IPT_FOLLOW_UP_MONTHS, maximumIPTFollowUpMonths.Value }
            };
            DataTable queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            var startingIPTPrior = int.Parse(queryResult.Rows[0][0].ToString());
            var completedIPT = int.Parse(queryResult.Rows[0][1].ToString());

            // Get Number of clients who are initiated on INH in given timeframe
            query = queries[TB_IPT_STARTED_IPT_QUERY_NAME];
            queryParameters = new Dictionary<string, object>{
                { START_DATE_PARAMETER_NAME, period.StartDate },
                { END_DATE_PARAMETER_NAME, period.EndDate }
            };
            queryResult = GenericTools.RunQuery(dataset, query, queryParameters, supportedArvDrugs: true, queryCompatibility: QueryCompatibility.SqlServer);
            // The started-IPT query must return at least one row with the count in its first
            // column.
            var initiatedIPT = int.Parse(queryResult.Rows[0][0].ToString());

            // Write back to Excel
            var currentRowIndex = TB_IPT_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = startingIPTPrior;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = completedIPT;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = initiatedIPT;
        }

        /// <summary>
        /// Writes a single count to column 25 from a scalar query over the report period.
        /// </summary>
        private void GetLinkageCaseManagementInformation(ExcelWorksheet excelSheet, Dataset dataset, Period period, int rowIndex)
        {
            // Get number of TX_NEW clients from prior month who has at least one ART refill after initial fill
            var query = queries[LINKAGE_CASE_MANAGEMENT_QUERY_NAME];
            var queryParameters = new Dictionary<string, object>
            {
                { START_DATE_PARAMETER_NAME, period.StartDate },
                { END_DATE_PARAMETER_NAME, period.EndDate },
            };
            var recordResult = GenericTools.RunScalarQuery(dataset, query, queryParameters);
            // The cast unboxes the scalar, so the query must return a boxed int; other numeric
            // types or DBNull throw InvalidCastException.
            var locationOfCareClients = (int)recordResult;

            // Write back to Excel
            var currentRowIndex = LINKAGE_CASE_MANAGEMENT_SECTION_INDEX;
            excelSheet.Cells[rowIndex, currentRowIndex++].Value = locationOfCareClients;
        }

        /// <summary>
        /// Lists every name from targetMonthlyQueries that the dictionary lacks, in array order,
        /// using the dictionary's own key comparison. An empty list means all are present; extra
        /// keys are ignored.
        /// </summary>
        public static List<String> IdentifyMissingQueries(Dictionary<String, Query> queries)
        {
            var missingQueries = new List<string>();
            foreach (var target in targetMonthlyQueries)
            {
                if (!queries.ContainsKey(target))
                    missingQueries.Add(target);
            }

            return missingQueries;
        }

        /// <summary>
        /// Names of the template worksheets; the facility sheet must exist, and the metadata sheet
        /// is created when it is absent.
        /// </summary>
        private const string TARGET_FACILITY_DATA_SHEET = "Facility Data";
        private const string TARGET_METADATA_SHEET = "Metadata";
        /// <summary>
        /// Shared by the sequential branch and by the DATIM ID scan, so both start at the same row.
        /// </summary>
        private const int FIRST_DATA_ROW = 5;
        /// <summary>
        /// Column names that the section methods read from query results.
        /// </summary>
        private const string COUNT = "Number of Clients";
        private const string DISAGGREGATE = "Disaggregate";
    }
}
