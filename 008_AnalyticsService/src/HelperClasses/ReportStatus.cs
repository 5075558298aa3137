/*
 * Result of running one report: whether it succeeded, its record count or error, and the report
 * groups it feeds. ReportOutcome uses the groups to set its per-group data flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Analytics.Service.HelperClasses
{
    public enum ReportGroup { CQI, NonCQI, PMTCT, WeeklyETL }
    public class ReportStatus
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }  // Populated if Success == false
        public int RecordCount { get; set; }      // Populated if Success == true
        public DateTime ExecutedAt { get; set; }
        public List<ReportGroup> Groups { get; set; } = new List<ReportGroup>();


        /// <summary>
        /// Success lines show the groups and record count, while failure lines show only the error
        /// message.
        /// </summary>
        public override string ToString()
        {
            if (Success)
                return $"✓ {Name}: {string.Join(", ", Groups)} ({RecordCount} records)";
            else
                return $"✗ {Name}: {ErrorMessage}";
        }
    }
}
