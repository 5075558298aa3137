using DataModels.Models.Reporting;
using System.Collections.Generic;

namespace UIComponents.Models
{
    /// <summary>
    /// The monthly figures extracted from one dataset, by period.
    /// </summary>
    public class DatasetMonthlyData
    {
        public Dataset Dataset { get; set; }
        public Dictionary<Period, MonthlyExtractedData> Data { get; set; }
    }
}
