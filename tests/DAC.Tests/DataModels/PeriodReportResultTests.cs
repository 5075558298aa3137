/*
 * Checks that a PeriodReportResult survives a write to XML through CreateDataSet and a read back
 * through GetResultFromDataSet, and that CreateDataSet leaves out null records. The round trip
 * fills two monthly CQI records and two non-CQI records, writes them, reads them under a culture
 * that uses a comma as the decimal separator, and compares them field by field.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DataModels.Models.Reporting;
using DataModels.Models.Reporting.PMTCT_EID;
using Xunit;

namespace DAC.Tests.DataModels
{
    public class PeriodReportResultTests
    {
        [Fact]
        public void ReportFileGivesBackTheSameCqiAndNonCqiRecords()
        {
            var result = new PeriodReportResult();
            result.Info.HFRCode = "101234-5";
            result.Info.DACVersion = "3.1.0.0";
            result.Info.TELBEZO2Version = 2.5;
            // Using two months lets the read-back order be checked by index. The month number also
            // shifts TX_CURR_30 (121, 122) and ClientsInTelbezoAndPmd (81, 82), so swapped records
            // would fail.
            foreach (var month in new[] { 1, 2 })
            {
                var start = new DateTime(2024, month, 1);
                // PeriodEndDate is the last day of the month: for January, 1 February minus one
                // day gives 31 January; for February 2024, 1 March minus one day gives 29
                // February.
                result.CQIDatas.Add(new QuickCQIData
                {
                    FacilityId = 7,
                    HFR_Code = "101234-5",
                    Facility = "Mwanza Health Centre",
                    PeriodStartDate = start,
                    PeriodEndDate = start.AddMonths(1).AddDays(-1),
                    DateGenerated = new DateTime(2024, 3, 5, 10, 30, 0),
                    TX_CURR_30 = 120 + month,
                    SDI_Num = 4,
                    VisitDataQuality_Denom = 10.5,
                    LatestData = true
                });
                result.NonCQIDatas.Add(new NonCQIData
                {
                    FacilityId = 7,
                    PeriodStartDate = start,
                    PeriodEndDate = start.AddMonths(1).AddDays(-1),
                    ClientsInTelbezoAndPmd = 80 + month,
                    TBScreened = 60
                });
            }

            // A GUID-named folder under the temp path keeps runs from overwriting each other's
            // report.xml.
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            try
            {
                var path = Path.Combine(directory, "report.xml");
                result.CreateDataSet().WriteXml(path);

                // read where the decimal separator is a comma
                var culture = Thread.CurrentThread.CurrentCulture;
                // Under de-DE, 2.5 and 10.5 would not parse back to the same values if the file's
                // numbers were read with the current culture. The old culture is restored in
                // finally so later code on this thread is unaffected.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                PeriodReportResult read;
                try { read = PeriodReportResult.GetResultFromDataSet(path); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }

                Assert.Equal("101234-5", read.Info.HFRCode);
                Assert.Equal(2.5, read.Info.TELBEZO2Version);
                Assert.Equal(2, read.CQIDatas.Count);
                for (int i = 0; i < 2; i++)
                {
                    var expected = result.CQIDatas[i];
                    var actual = read.CQIDatas[i];
                    Assert.Equal(expected.FacilityId, actual.FacilityId);
                    Assert.Equal(expected.HFR_Code, actual.HFR_Code);
                    Assert.Equal(expected.Facility, actual.Facility);
                    Assert.Equal(expected.PeriodStartDate, actual.PeriodStartDate);
                    Assert.Equal(expected.PeriodEndDate, actual.PeriodEndDate);
                    Assert.Equal(expected.DateGenerated, actual.DateGenerated);
                    Assert.Equal(expected.TX_CURR_30, actual.TX_CURR_30);
                    Assert.Equal(expected.SDI_Num, actual.SDI_Num);
                    // SDI_Denom was never set, so it must come back null and not as zero.
                    Assert.Null(actual.SDI_Denom);
                    Assert.Equal(expected.VisitDataQuality_Denom, actual.VisitDataQuality_Denom);
                    Assert.Equal(expected.LatestData, actual.LatestData);
                }
                Assert.Equal(2, read.NonCQIDatas.Count);
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(result.NonCQIDatas[i].PeriodStartDate, read.NonCQIDatas[i].PeriodStartDate);
                    Assert.Equal(result.NonCQIDatas[i].ClientsInTelbezoAndPmd, read.NonCQIDatas[i].ClientsInTelbezoAndPmd);
                    Assert.Equal(60, read.NonCQIDatas[i].TBScreened);
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void ReportWithAMissingRecordKeepsTheOthers()
        {
            var result = new PeriodReportResult();
            // A PMTCT report that did not run leaves a null record in its list.
            result.DBSCollection2Months.Add(null);
            result.DBSCollection2Months.Add(new DBSCollection2Month { HEIAttaining2MoOfAge = 9, PeriodStartDate = new DateTime(2024, 1, 1), PeriodEndDate = new DateTime(2024, 1, 31) });

            // The null record must produce no row, so the table holds only the one record, with
            // HEIAttaining2MoOfAge 9.
            var table = result.CreateDataSet().Tables["PMTCT_DbsCollection2Months"];

            Assert.Equal(1, table.Rows.Count);
            Assert.Equal(9, table.Rows[0]["HEIAttaining2MoOfAge"]);
        }
    }
}
