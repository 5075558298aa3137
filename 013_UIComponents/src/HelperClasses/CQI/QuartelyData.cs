/*
 * Holds three numbered slots for each of two report data types. The TaskResultsCQIData properties
 * Data0 to Data2 are marked obsolete, so using them raises compiler warnings, while QuickData0 to
 * QuickData2 are not marked. The class only stores values and performs no checks.
 */
using DataModels.Models.Reporting;
using System;

namespace UIComponents.HelperClasses.CQI
{
    public class QuartelyData
    {
        [Obsolete("This method will be completely removed in the future versions")]
        public TaskResultsCQIData Data0 { get; set; }
        [Obsolete("This method will be completely removed in the future versions")]
        public TaskResultsCQIData Data1 { get; set; }
        [Obsolete("This method will be completely removed in the future versions")]
        public TaskResultsCQIData Data2 { get; set; }
        public QuickCQIData QuickData0 { get; set; }
        public QuickCQIData QuickData1 { get; set; }
        public QuickCQIData QuickData2 { get; set; }
    }
}
