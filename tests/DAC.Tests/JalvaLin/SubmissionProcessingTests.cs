/*
 * Runs JalvaLin as a service process on the test databases and checks what it does with submitted
 * report files. JalvaLinService starts it once for the test class from a copy of the test
 * binaries, and kills it when disposed. Process inserts Pending rows into ReportSubmissions and
 * polls until they leave Pending and Processing. Rows then reads the DAC and DATIMExchange tables,
 * and Zip builds the report files as an archive holding one XML data set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using DAC.Tests.StandIns;
using Xunit;

namespace DAC.Tests.JalvaLin
{
    /// <summary>
    /// JalvaLin as the service manager runs it (mono-service), with the tests' settings (their stand-in's DAC and
    /// DATIM exchange databases, 1 s between runs). Its first start makes the DAC database; a first submission,
    /// of a facility that neither database knows, ends Failed and makes the exchange database; then 004's scripts
    /// are run on both and facility 100000-1 is registered in both, with the MONTHLY period type.
    /// </summary>
    public sealed class JalvaLinService : IDisposable
    {
        private readonly Process service;
        /// <summary>
        /// Each fixture gets its own folder under the temp path, so the binaries and lock file of
        /// two runs do not clash.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jalvalin-" + Guid.NewGuid().ToString("N"));
        public readonly string UnknownFacilityStatus;

        public JalvaLinService()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(folder, "JalvaLinFailedReports"));
            // The service runs from the copy, so every DLL beside the test assembly is copied
            // along with JalvaLin.exe. The test configuration becomes JalvaLin.exe.config, so the
            // service reads the tests' settings.
            foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(new[] { Path.Combine(bin, "JalvaLin.exe") }))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(folder, "JalvaLin.exe.config"));
            // --no-daemon keeps mono-service in the foreground, so the Process handle Dispose
            // kills is the service itself. -l names the lock file and -d the working folder.
            service = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{Path.Combine(folder, "JalvaLin.lock")}\" -d:\"{folder}\" JalvaLin.exe") { UseShellExecute = false });

            // This submission has to come first: Process waits until ReportSubmissions can be
            // read, which happens only once the service has made the DAC database. Its status is
            // kept for the test to check.
            UnknownFacilityStatus = SubmissionProcessingTests.Process(new[] { "999999-9", SubmissionProcessingTests.Zip("999999-9", "<CQI><PeriodName>Jan 2024</PeriodName><TX_CURR_30>1</TX_CURR_30></CQI>") })[0];
            SqlServerFixture.ExecuteScript("DAC", Path.Combine(bin, "Sql", "DAC.sql"));
            SqlServerFixture.ExecuteScript("DATIMExchange", Path.Combine(bin, "Sql", "DATIMExchange.sql"));
            SqlServerFixture.Execute("DAC", @"INSERT INTO FacilityTypes (Name) VALUES (N'Dispensary') INSERT INTO PeriodTypes (Name) VALUES (N'MONTHLY')
                INSERT INTO Facilities (FacilityNumber, FacilityName, OrganizationUnitId, FacilityTypeId, OperationStatusId, OwnershipId) VALUES (N'100000-1', N'Mwembeni', 0, 1, 0, 0)");
            SqlServerFixture.Execute("DATIMExchange", @"INSERT INTO FacilityTypes (Name) VALUES (N'Dispensary') INSERT INTO PeriodTypes (Name) VALUES (N'MONTHLY')
                INSERT INTO Facilities (FacilityNumber, FullName, OrganizationUnitId, FacilityTypeId) VALUES (N'100000-1', N'Mwembeni', 0, 1)");
        }

        public void Dispose()
        {
            service.Kill();
            service.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    // JalvaLin's job on the SQL Server stand-in: it takes the pending submissions oldest first and saves each
    // report file into the DAC and DATIM exchange databases, or marks the submission Failed and goes on.
    [Collection("SQL Server stand-in")]
    public class SubmissionProcessingTests : IClassFixture<JalvaLinService>
    {
        private readonly JalvaLinService jalvaLin;

        public SubmissionProcessingTests(JalvaLinService jalvaLin) { this.jalvaLin = jalvaLin; }

        /// <summary>The report file 008 uploads: &lt;HFR&gt;.zip holding &lt;HFR&gt;.xml, a CQIReports data set.</summary>
        internal static string Zip(string hfrCode, string tables)
        {
            // Each zip goes into a fresh GUID folder, so two files for the same HFR code never
            // collide.
            string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), hfrCode + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            // The writer and the archive are closed before the path is returned, so the entry is
            // complete on disk when JalvaLin reads it.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(hfrCode + ".xml").Open()))
                writer.Write("<?xml version=\"1.0\" standalone=\"yes\"?><CQIReports>" + tables + "</CQIReports>");
            return zip;
        }

        /// <summary>
        /// Returns every row as an array of values, or null when a SqlException comes before any
        /// row is read. Process takes null to mean the database or table is not made yet.
        /// </summary>
        internal static List<object[]> Rows(string database, string sql)
        {
            var rows = new List<object[]>();
            try
            {
                using (var connection = new SqlConnection(SqlServerFixture.ConnectionString(database)))
                using (var command = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read()) { var row = new object[reader.FieldCount]; reader.GetValues(row); rows.Add(row); }
                }
            }
            catch (SqlException) when (rows.Count == 0) { return null; }   // not made yet
            return rows;
        }

        /// <summary>Makes submissions (HFR code, file) Pending, oldest first, waits until JalvaLin is done with them,
        /// and gives back their "status|error message".</summary>
        internal static string[] Process(params string[][] submissions)
        {
            // Waits up to 600 × 500 ms, five minutes, for ReportSubmissions to become readable.
            for (int i = 0; i < 600 && Rows("DAC", "SELECT Id FROM ReportSubmissions") == null; i++) Thread.Sleep(500);
            var ids = new List<long>();
            foreach (var s in submissions)
            {
                using (var connection = new SqlConnection(SqlServerFixture.ConnectionString("DAC")))
                using (var command = new SqlCommand(@"INSERT INTO ReportSubmissions (FacilityId, Facility, HFRCode, LastUploadDate, DateReceived, FileStatus, FilePath)
                    VALUES (0, @hfr, @hfr, @received, @received, N'Pending', @file) SELECT SCOPE_IDENTITY()", connection))
                {
                    command.Parameters.AddWithValue("@hfr", s[0]);
                    // Each submission is received one second after the one before it, so a service
                    // that takes pending submissions oldest first handles them in the order given.
                    command.Parameters.AddWithValue("@received", DateTime.Now.AddSeconds(ids.Count));
                    command.Parameters.AddWithValue("@file", s[1]);
                    connection.Open();
                    // SCOPE_IDENTITY returns a numeric value, which arrives as a decimal, hence
                    // Convert.ToInt64.
                    ids.Add(Convert.ToInt64(command.ExecuteScalar()));
                }
            }
            string list = string.Join(",", ids);
            // Polls again, for up to five minutes, until none of these Ids is still Pending or
            // Processing.
            for (int i = 0; i < 600 && Rows("DAC", $"SELECT Id FROM ReportSubmissions WHERE Id IN ({list}) AND FileStatus IN (N'Pending', N'Processing')").Count > 0; i++)
                Thread.Sleep(500);
            // Ordering by Id keeps the statuses in the order the submissions were passed. A null
            // error message prints as empty, giving "Processed|".
            return Rows("DAC", $"SELECT FileStatus, ErrorMessage FROM ReportSubmissions WHERE Id IN ({list}) ORDER BY Id").Select(r => r[0] + "|" + r[1]).ToArray();
        }

        /// <summary>
        /// Returns the saved CQI rows of facility 100000-1 for the period starting on the given
        /// day, as "TX_CURR_30 VisitDataQuality_Denom start end".
        /// </summary>
        private static string[] Cqi(string month) => Rows("DAC", $@"SELECT q.TX_CURR_30, q.VisitDataQuality_Denom, p.StartDate, p.EndDate FROM QuickCQIDatas q
            INNER JOIN Periods p ON p.Id = q.PeriodId WHERE q.MOH_Uid = N'100000-1' AND p.StartDate = '{month}' ORDER BY q.Id").Select(r => $"{r[0]} {r[1]} {r[2]:yyyy-MM-dd} {r[3]:yyyy-MM-dd}").ToArray();

        [Fact]
        public void ReportsOfAKnownFacilityAreSavedAndAnUnknownFacilityFails()
        {
            // The current month is written in the file's "MMM yyyy" form with English month
            // abbreviations, and its row must not be saved.
            string currentMonth = DateTime.Now.ToString("MMM yyyy", CultureInfo.InvariantCulture);
            var status = Process(new[] { "100000-1", Zip("100000-1",
                "<CQI><PeriodName>Jan 2024</PeriodName><TX_CURR_30>120</TX_CURR_30><VisitDataQuality_Denom>40.5</VisitDataQuality_Denom></CQI>" +
                "<CQI><PeriodName>Feb 2024</PeriodName><TX_CURR_30>125</TX_CURR_30><VisitDataQuality_Denom>41</VisitDataQuality_Denom></CQI>" +
                $"<CQI><PeriodName>{currentMonth}</PeriodName><TX_CURR_30>130</TX_CURR_30></CQI>" +
                "<PMTCT_DbsCollection2Months><PeriodName>Jan 2024</PeriodName><HEIAttaining2MoOfAge>5</HEIAttaining2MoOfAge></PMTCT_DbsCollection2Months>") });

            Assert.StartsWith("Failed|", jalvaLin.UnknownFacilityStatus);
            Assert.True(jalvaLin.UnknownFacilityStatus.Length > "Failed|".Length, "the failure keeps its error message");
            Assert.Equal(new[] { "Processed|" }, status);
            // both months saved with the file's values, in the periods made for them
            Assert.Equal(new[] { "120 40.5 2024-01-01 2024-01-31" }, Cqi("2024-01-01"));
            // February 2024 ends on the 29th because 2024 is a leap year.
            Assert.Equal(new[] { "125 41 2024-02-01 2024-02-29" }, Cqi("2024-02-01"));
            // the current month is not over: its row is left out
            Assert.Empty(Rows("DAC", "SELECT q.Id FROM QuickCQIDatas q WHERE q.TX_CURR_30 = 130"));
            // The DBS collection record is expected in the DATIMExchange database, with the
            // facility's HFR code.
            Assert.Equal(new[] { "2024-01-01 5 100000-1" }, Rows("DATIMExchange", "SELECT PeriodStartDate, HEIAttaining2MoOfAge, HFR_Code FROM DBSCollection2Months")
                .Select(r => $"{r[0]:yyyy-MM-dd} {r[1]} {r[2]}"));
        }

        [Fact]
        public void ProcedureThatSavesFewerRowsThanSentFailsTheSubmission()
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql", "DAC.sql"));
            // The script is split into batches at GO, and the batch that defines
            // InsertQuickCQIData is kept so the procedure can be restored afterwards.
            string insert = script.Split(new[] { "\nGO" }, StringSplitOptions.None).Select(b => b.Trim()).First(b => b.Contains("PROCEDURE dbo.InsertQuickCQIData"));
            try
            {
                // The replacement procedure saves nothing, so the one row sent is lost and the
                // submission must be marked Failed.
                SqlServerFixture.Execute("DAC", "ALTER PROCEDURE dbo.InsertQuickCQIData @xtypeQuickCQIDatas dbo.xtypeQuickCQIDatas READONLY AS BEGIN RETURN 0 END");
                var status = Process(new[] { "100000-1", Zip("100000-1", "<CQI><PeriodName>Mar 2024</PeriodName><TX_CURR_30>99</TX_CURR_30></CQI>") });

                Assert.StartsWith("Failed|", status[0]);
                Assert.Empty(Cqi("2024-03-01"));
            }
            finally
            {
                // Turns the kept batch into an ALTER by cutting it up to the end of its first
                // "CREATE". This restores the procedure for later tests even when an assert has
                // failed.
                SqlServerFixture.Execute("DAC", "ALTER" + insert.Substring(insert.IndexOf("CREATE", StringComparison.Ordinal) + "CREATE".Length));
            }
        }
    }
}
