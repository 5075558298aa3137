using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using iTextSharp.text.pdf;
using OfficeOpenXml;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.CQI;
using Xunit;

namespace DAC.Tests.UIComponents.Reports
{
    /// <summary>
    /// The site performance report (PDF) and scorecard (workbook) built from three months of one
    /// facility's CQI records.
    /// </summary>
    public class SitePerformanceReportTests
    {
        private static readonly PeriodType Monthly = new PeriodType { Id = 1, Name = "MONTHLY" };

        /// <summary>
        /// One facility-month meeting every target but viral load suppression (90 of 100, below
        /// 97%); its same day initiation has no new clients (0 of 0).
        /// </summary>
        private static QuickCQIData Month(int periodId, int year, int month)
        {
            var start = new DateTime(year, month, 1);
            var period = new Period { Id = periodId, PeriodTypeId = Monthly.Id, PeriodType = Monthly, StartDate = start, EndDate = start.AddMonths(1).AddDays(-1) };
            return new QuickCQIData
            {
                FacilityId = 7, Facility = "Kilima Health Centre", MOH_Uid = "100123", DATIM_Uid = "dAtIm123",
                Region = "Pwani", Council = "Kibaha", Partner = "Partner A", Agency = "Agency A", Tier = 1,
                PeriodId = periodId, Period = period, PeriodStartDate = period.StartDate, PeriodEndDate = period.EndDate,
                TX_NEW = 12, TX_CURR_30 = 400,
                VisitDataQuality_Num = 95, VisitDataQuality_Denom = 100,
                TX_CURR_DataQuality_Num = 400, TX_CURR_DataQuality_Denom = 400,
                SDI_Num = 0, SDI_Denom = 0,
                EarlyRetention_Num = 100, EarlyRetention_Denom = 100,
                AppointmentAdherence_Num = 99, AppointmentAdherence_Denom = 100,
                RecentRetention_Num = 99, RecentRetention_Denom = 100,
                _12moRet_Num = 97, _12moRet_Denom = 100,
                DTGUptake_Num = 99, DTGUptake_Denom = 100,
                PediatricART_Num = 99, PediatricART_Denom = 100,
                _3MMD_Num = 97, _3MMD_Denom = 100,
                _6MMD_Num = 97, _6MMD_Denom = 100,
                EID2Months_Num = 98, EID2Months_Denom = 100,
                EID12Months_Num = 98, EID12Months_Denom = 100,
                IPT_Num = 99, IPT_Denom = 100,
                VLCoverage_Num = 96, VLCoverage_Denom = 100,
                VLSuppression_Num = 90, VLSuppression_Denom = 100
            };
        }

        /// <summary>
        /// The text the PDF shows, one entry per text-showing operator, in page order.
        /// </summary>
        private static List<string> PdfTexts(byte[] pdf)
        {
            var texts = new List<string>();
            var reader = new PdfReader(pdf);
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                string content = Encoding.GetEncoding("ISO-8859-1").GetString(reader.GetPageContent(page));
                foreach (Match m in Regex.Matches(content, @"\(((?:\\.|[^\\)])*)\)\s*Tj"))
                    texts.Add(Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1"));
            }
            reader.Close();
            return texts;
        }

        /// <summary>
        /// The score (max) cell of an indicator row: the row header, three month cells, then the score.
        /// </summary>
        private static string ScoreCell(List<string> texts, string rowHeader)
        {
            int i = texts.IndexOf(rowHeader);
            Assert.True(i >= 0, rowHeader + " missing in " + string.Join(" | ", texts));
            return texts.Skip(i + 1).First(t => Regex.IsMatch(t, @"^(\d+|N/A) \(\d+\)$"));
        }

        [Fact]
        public void SiteReportScoresTheFacilityRecordsOfThreeMonths()
        {
            var generator = new SitePerformanceReportGenerator(ReportType.SITES_REPORT, Month(3, 2024, 3), Month(2, 2024, 2), Month(1, 2024, 1));

            byte[] pdf = generator.CreateSitePerformanceContents();

            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            var texts = PdfTexts(pdf);
            Assert.Contains("Kilima Health Centre", texts);
            Assert.Contains("Mar 2024", texts);
            // Viral load coverage 96% meets its 95% target: all 8 points.
            Assert.Equal("8 (8)", ScoreCell(texts, "1. Viral load coverage"));
            // Viral load suppression 90% is below its 97% target: none of its 8 points.
            Assert.Equal("0 (8)", ScoreCell(texts, "2. Viral load suppression"));
            Assert.Equal("4 (4)", ScoreCell(texts, "1. Visit Data Quality"));
            // No new clients this month: same day initiation does not apply.
            Assert.Equal("N/A (4)", ScoreCell(texts, "1. Same Day Initiation"));
        }
        [Fact]
        public void ScorecardLeavesANotApplicableMeasureOutOfTheSiteScore()
        {
            var generator = new SitePerformanceReportGenerator(ReportType.SITES_REPORT, Month(3, 2024, 3), Month(2, 2024, 2), Month(1, 2024, 1));

            byte[] workbook = generator.CreateSiteScorecardContents();

            using (var package = new ExcelPackage(new System.IO.MemoryStream(workbook)))
            {
                var sheet = package.Workbook.Worksheets["Indicators Scorecard by Scores"];
                Func<string, object> cell = header => sheet.Cells[2, Enumerable.Range(1, sheet.Dimension.End.Column)
                    .Single(c => (string)sheet.Cells[1, c].Value == header)].Value;
                Assert.Equal(8d, Convert.ToDouble(cell("Viral Load Coverage Score")));
                Assert.Equal(0d, Convert.ToDouble(cell("Viral Load Suppression Score")));
                // 88 points of the 96 that apply (100 less same day initiation's 4): 92%.
                Assert.Equal(0.92d, Convert.ToDouble(cell("Site Performance Score")), 3);
            }
        }

        /// <summary>
        /// A council report of a facility that reported only in the latest month has empty
        /// earlier months; one whose council has no latest month gives no report.
        /// </summary>
        [Fact]
        public void CouncilReportOfAUnitMissingAMonthLeavesThatMonthEmpty()
        {
            var monthly = Month(3, 2024, 3);
            var facility = new Facility
            {
                Id = 7, FacilityNumber = "100123", FacilityName = "Kilima Health Centre",
                Region = new OrganizationUnit { Name = "Pwani" },
                Council = new OrganizationUnit { Name = "Kibaha" }
            };
            Func<QuickCQIData, TaskResultsCQIData> result = m => new TaskResultsCQIData
            {
                FacilityId = 7, Facility = facility, PeriodId = m.PeriodId.Value, Period = m.Period, Tier = 1, Council = "Kibaha", Region = "Pwani",
                TX_CURR_30 = m.TX_CURR_30, VLCoverage_Num = m.VLCoverage_Num, VLCoverage_Denom = m.VLCoverage_Denom
            };
            var report = new SitePerformanceReport(SitePerformanceReport.TYPE_COUNCIL_REPORT,
                new List<TaskResultsCQIData> { result(monthly) }, new List<TaskResultsCQIData>(), new List<TaskResultsCQIData>());

            var texts = PdfTexts(report.CreateSitePerformanceContents(new List<OrganizationUnitTier> { new OrganizationUnitTier { Tier = 1, Count = 1 } }));

            Assert.Contains("Mar 2024", texts);
            Assert.Contains("G. Facility Overall Score", texts);
            var noLatestMonth = new SitePerformanceReport(SitePerformanceReport.TYPE_COUNCIL_REPORT,
                new List<TaskResultsCQIData>(), new List<TaskResultsCQIData> { result(Month(2, 2024, 2)) }, null);
            Assert.Null(noLatestMonth.CreateSitePerformanceContents());
        }
    }
}
