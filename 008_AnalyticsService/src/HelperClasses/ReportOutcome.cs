/*
 * Gathers the per-report results and the optional upload result of one generation run. It derives
 * per-group data flags, counts and a success rate from them and builds text summaries for display
 * or logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analytics.Service.HelperClasses
{
    public class ReportOutcome
    {

        public string GeneratorType { get; set; }
        public List<ReportStatus> Reports { get; set; } = new List<ReportStatus>();
        public UploadStatus Upload { get; set; }     // null if no upload was attempted


        /// <summary>
        /// A group counts as having data only when a successful report tagged with it returned at
        /// least one record. A report with several groups counts toward each of them.
        /// </summary>
        public bool HasCQIData => Reports.Any(r => r.Success && r.Groups.Contains(ReportGroup.CQI) && r.RecordCount > 0);
        public bool HasNonCQIData => Reports.Any(r => r.Success && r.Groups.Contains(ReportGroup.NonCQI) && r.RecordCount > 0);
        public bool HasPMTCTData => Reports.Any(r => r.Success && r.Groups.Contains(ReportGroup.PMTCT) && r.RecordCount > 0);
        public bool HasWeeklyETLData => Reports.Any(r => r.Success && r.Groups.Contains(ReportGroup.WeeklyETL) && r.RecordCount > 0);

        public int TotalAttempted => Reports.Count;
        public int TotalSucceeded => Reports.Count(r => r.Success);
        public int TotalFailed => Reports.Count(r => !r.Success);
        /// <summary>
        /// Returns 0 for an empty list to avoid dividing by zero; 3 successes out of 4 give 0.75.
        /// </summary>
        public double SuccessRate => TotalAttempted > 0 ? (double)TotalSucceeded / TotalAttempted : 0;

        public bool UploadSuccess => Upload != null && Upload.Success;

        /// <summary>
        /// Groups are listed in a fixed order, for example "Groups: CQI, PMTCT | Success: 3/4". If
        /// reports ran but none returned records, it reports "No data generated.".
        /// </summary>
        public string GetSummary()
        {
            var groups = new List<string>();
            if (HasCQIData) groups.Add(ReportGroup.CQI.ToString());
            if (HasNonCQIData) groups.Add(ReportGroup.NonCQI.ToString());
            if (HasPMTCTData) groups.Add(ReportGroup.PMTCT.ToString());
            if (HasWeeklyETLData) groups.Add(ReportGroup.WeeklyETL.ToString());

            if (!groups.Any())
                return "No data generated.";

            return $"Groups: {string.Join(", ", groups)} | Success: {TotalSucceeded}/{TotalAttempted}";
        }

        /// <summary>
        /// Separates three cases: no upload attempted (null), a failed upload with its error, and a
        /// success with its timestamp.
        /// </summary>
        public string GetUploadSummary()
        {
            if (Upload == null)
                return "Upload: Not initiated";
            if (!Upload.Success)
                return $"Upload: {Upload.HFRCode} failed - {Upload.ErrorMessage}";
            return $"Upload: {Upload.HFRCode} submitted successfully at {Upload.SubmittedAt:yyyy-MM-dd HH:mm:ss}";
        }


        // Get a combined summary with all outcomes
        public string GetFullSummary()
        {
            return $"{GetSummary()} | {GetUploadSummary()}";
        }

    }
}
