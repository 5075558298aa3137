/*
 * Groups a row header, its array of PerformanceScore objects and a flag marking a summarized
 * score.
 */
namespace UIComponents.HelperClasses.CQI
{
    public class PerformanceDataRow
    {
        public string RowHeader { get; set; }
        public PerformanceScore[] PerformanceScorings { get; set; }

        public bool HasSummarizedScore { get; set; }
    }
}
