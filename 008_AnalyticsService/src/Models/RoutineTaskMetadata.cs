/*
 * Holds metadata about one routine report-generation run and flattens it into string key/value
 * pairs. Create fills in the versions, user agent, application instance and facility fields from
 * the configuration and the facility. Callers assign the remaining values, such as task id, report
 * count, timings, data source and export-file dates. CreateEachReportGenerationTime builds the
 * per-period timing string stored in EachReportGenerationTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreComponents;
using CoreComponents.Models;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.Models
{

    public class RoutineTaskMetadata
    {
        public string AnalyticsVersion { get; set; }

        public string DACVersion { get; set; }

        public string TELBEZO2Version { get; set; }

        public string UserAgent { get; set; }

        public string TaskId { get; set; }

        public int GeneratedReports { get; set; }

        public DateTime DateGenerated { get; set; }

        public double ReportsGenerationTime { get; set; }

        public string EachReportGenerationTime { get; set; }

        public int FacilityId { get; set; }

        public string HFRCode { get; set; }

        public string Facility { get; set; }

        public string ApplicationInstanceId { get; set; }

        public DateTime? ApplicationInstanceCreationDate { get; set; }

        public string ApplicationInstanceCreationVersion { get; set; }

        public string DataSource { get; set; }

        public DateTime? DataSourceLastVisitDate { get; set; }

        public DateTime? ExportFileCreationDate { get; set; }

        public DateTime? ExportFileModificationDate { get; set; }

        /// <summary>
        /// FacilityId, Facility and DateGenerated are not included. Nullable dates stay null rather
        /// than becoming empty strings, and non-null dates use the round-trip "o" format.
        /// ReportsGenerationTime is formatted with the current culture, so 12.5 becomes "12,5"
        /// under a culture that uses a decimal comma.
        /// </summary>
        public Dictionary<string, string> GetKeyValuePairs()
        {
            return new Dictionary<string, string>{
                { "TELBEZO2-Version", TELBEZO2Version },
                { "DAC-Version", DACVersion },
                { "Analytics-Version" , AnalyticsVersion },
                { "User-Agent", UserAgent },
                { "HFRCode" , HFRCode },
                { "Application-Instance-Guid", ApplicationInstanceId },
                { "Application-Instance-Creation-Date", ApplicationInstanceCreationDate?.ToString("o") },
                { "Application-Instance-Creation-Version", ApplicationInstanceCreationVersion },
                { "Data-Source", DataSource },
                { "Data-Source-Last-Visit-Date", DataSourceLastVisitDate?.ToString("o") },
                { "Export-File-Creation-Date", ExportFileCreationDate?.ToString("o") },
                { "Export-File-Modification-Date", ExportFileModificationDate?.ToString("o") },
                { "Task-Id" , TaskId},
                { "Report-Generated", GeneratedReports.ToString() },
                { "Reports-Generation-Time-Seconds" , ReportsGenerationTime.ToString() },
                { "Each-Report-Generation-Time-Seconds" , EachReportGenerationTime },
            };
        }

        /// <summary>
        /// Neither argument is checked for null, so a null facility or configuration throws.
        /// DACVersion is built by interpolation, which turns a null version into an empty string,
        /// and the creation version is coalesced to an empty string, so neither value is ever null.
        /// </summary>
        public static RoutineTaskMetadata Create(GlobalConfigurations globalConfigurations, Facility facility)
        {
            return new RoutineTaskMetadata
            {
                AnalyticsVersion = AnalyticsFileManager.GetVersion(),
                UserAgent = globalConfigurations.ActiveUserAgent,
                DACVersion = $"{globalConfigurations.BuildConfigurationVersion}",

                ApplicationInstanceId = globalConfigurations.ApplicationInstanceId,
                ApplicationInstanceCreationDate = globalConfigurations.ApplicationInstanceCreationDate,
                ApplicationInstanceCreationVersion = globalConfigurations.ApplicationInstanceCreationVersion ?? "",

                FacilityId = facility.Id,
                Facility = facility.FullName,
                HFRCode = facility.FacilityNumber,
            };
        }

        /// <summary>
        /// Returns null only for a null dictionary. An empty dictionary yields an empty string.
        /// </summary>
        public static string CreateEachReportGenerationTime(Dictionary<Period, TimeSpan> periodTimeSpans)
        {
            if (periodTimeSpans == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            // Entries appear in the dictionary's enumeration order. Two periods that took 3.5 s
            // and 1.25 s give "E1,3.5|E2,1.25", where E1 and E2 are the periods' end dates in
            // round-trip format.
            for (int i = 0; i < periodTimeSpans.Count; i++)
            {
                var item = periodTimeSpans.ElementAt(i);
                DateTime collectionDate = item.Key.EndDate;
                double reportsGenerationTime = item.Value.TotalSeconds;
                sb.AppendFormat("{0:o},{1}", collectionDate, reportsGenerationTime);
                // The pipe separator goes only between entries, so the string never ends with a
                // pipe.
                if (i + 1 != periodTimeSpans.Count)
                {
                    sb.Append("|");
                }
            }
            return sb.ToString();
        }
    }
}
