/*
 * Header values for a report, saved as the single-row Info table and restored from its first row.
 */
namespace DataModels.Models.Reporting
{
    public class PeriodReportResultInfo
    {
        public string ETLSchemaHash { get; set; }
        public string HFRCode { get; set; }
        public double? TELBEZO2Version { get; set; }
        public string DACVersion { get; set; }
    }
}
