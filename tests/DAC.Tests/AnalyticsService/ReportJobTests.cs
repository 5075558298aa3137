using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Analytics.Service.HelperClasses;
using CoreComponents.Models;
using DAC.Tests.StandIns;
using DAC.Tests.UIComponents;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using Xunit;

namespace DAC.Tests.AnalyticsService
{
    // The DAC service's main job on the stand-ins: a facility's report request token -> its database copied from
    // the SQL Server -> the query library and the routine task from the DAC server -> the report computed from the
    // facility's rows -> {HFR}.zip uploaded to the DAC server.
    [Collection("SQL Server stand-in")]
    public class ReportJobTests
    {
        private const string HfrCode = "104400-1";

        /// <summary>The facility's database (the user's data): its config row and appointments around the end of the
        /// month reported, which is the last whole month.</summary>
        private static DateTime FacilityDatabase()
        {
            DateTime end = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);
            SqlServerFixture.Execute("master", "IF DB_ID(N'fac_104400_1') IS NULL CREATE DATABASE fac_104400_1");
            SqlServerFixture.Execute("fac_104400_1", @"DROP TABLE IF EXISTS tblConfig DROP TABLE IF EXISTS tblAppointments
                CREATE TABLE tblConfig (HFRCode nvarchar(20) NULL, DBVersion float NULL)
                CREATE TABLE tblAppointments (AppointmentID int NOT NULL PRIMARY KEY, PatientID nvarchar(20) NOT NULL, DateAppointmentGiven datetime NOT NULL, DateOfAppointment datetime NOT NULL)");
            using (var connection = new SqlConnection(SqlServerFixture.ConnectionString("fac_104400_1")))
            using (var command = new SqlCommand(@"INSERT INTO tblConfig (HFRCode, DBVersion) VALUES (@hfr, 2.9)
                INSERT INTO tblAppointments VALUES (1, N'P1', @e40, @e10), (2, N'P2', @e100, @e45), (3, N'P3', @e5, @f20)", connection))
            {
                command.Parameters.AddWithValue("@hfr", HfrCode);
                foreach (var (name, days) in new[] { ("@e40", -40), ("@e10", -10), ("@e100", -100), ("@e45", -45), ("@e5", -5), ("@f20", 20) })
                    command.Parameters.AddWithValue(name, end.AddDays(days));
                connection.Open();
                command.ExecuteNonQuery();
            }
            return end;
        }

        /// <summary>The DAC server's data (the user's too): the facility's export token, a library with the ETL script,
        /// the TB cascade count and the appointments given (Access SQL, as the library holds it), and one monthly routine
        /// task with the non-CQI report and the appointments given as a generic report.</summary>
        private static string ServerData()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dacserver-" + Guid.NewGuid().ToString("N"))).FullName;
            string library = Directory.CreateDirectory(Path.Combine(folder, "Library")).FullName;
            File.WriteAllText(Path.Combine(folder, "Facilities.json"), JsonConvert.SerializeObject(new[] { new { FacilityHFR = HfrCode, Token = "facility-token", Database = "fac_104400_1" } }));
            object Query(int id, string name) => new { Id = id, Name = name, Description = name, Code = "Q" + id, LinkageName = (string)null, HasAssociatedQuery = false, Parameters = new object[0] };
            File.WriteAllText(Path.Combine(library, "QueryCategories.json"), JsonConvert.SerializeObject(new[]
            {
                new { Id = 1, Name = "ETL", Description = "ETL", Queries = new[] { Query(1, "Mamba Script") } },
                new { Id = 2, Name = "TB", Description = "TB", Queries = new[] { Query(2, "TB Monthly Cascade Count"), Query(3, "Appointments Given") } }
            }));
            File.WriteAllText(Path.Combine(library, "1.sql"), "SELECT 1");
            File.WriteAllText(Path.Combine(library, "2.sql"), "PARAMETERS [@StartDate] DateTime, [@EndDate] DateTime, [@FollowUpMonths] Long;\n" +
                "SELECT Count(*) AS CareCurr FROM tblAppointments AS a WHERE a.DateAppointmentGiven <= [@EndDate] AND a.DateOfAppointment >= [@StartDate]");
            File.WriteAllText(Path.Combine(library, "3.sql"), "PARAMETERS [@EndDate] DateTime;\n" +
                "SELECT a.PatientID, a.DateAppointmentGiven FROM tblAppointments AS a WHERE a.DateAppointmentGiven <= [@EndDate]");
            File.WriteAllText(Path.Combine(folder, "RoutineTasks.json"), JsonConvert.SerializeObject(new[] { new { Id = 1, Name = "Monthly CQI", MonthFactor = 1, ReportCount = 1, IsPeriodic = true } }));
            File.WriteAllText(Path.Combine(folder, "RoutineTaskQueries.json"), JsonConvert.SerializeObject(new[] { new { Id = 1, RoutineTaskId = 1, QueryType = "NonCQIPeriodReport", Description = "Non-CQI indicators", TableName = (string)null, Param = (string)null },
                new { Id = 2, RoutineTaskId = 1, QueryType = "GenericReport", Description = "Appointments Given", TableName = "AppointmentsGiven", Param = (string)null } }));
            return folder;
        }

        /// <summary>
        /// The DAC service as the service manager runs it (mono-service, with a display for its message pump), from a
        /// copy of its build with the tests' DefaultConnection (their stand-in) and, as this machine's settings, a
        /// GlobalConfigurations.json pointing at the DAC server stand-in on "port" (the machine's own copy, which
        /// would take its place, is set aside meanwhile). A token for "hfr" is dropped as the desktop drops it, and
        /// the upload it gives (or not) is waited for.
        /// </summary>
        private static (string Uploaded, bool TokenLeft, string Log) RequestReport(int port, string data, string hfr, int seconds)
        {
            string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "002_CompanionService", "bin", "Debug");
            string service = Path.Combine(Path.GetTempPath(), "dacservice-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(service, file.Substring(bin.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string config = File.ReadAllText(Path.Combine(service, "CompanionService.exe.config"));
            File.WriteAllText(Path.Combine(service, "CompanionService.exe.config"),
                System.Text.RegularExpressions.Regex.Replace(config, "(name=\"DefaultConnection\" connectionString=\")[^\"]*", "${1}" + SqlServerFixture.ConnectionString("master").Replace("Initial Catalog=master;", "")));
            string address = "http://127.0.0.1:" + port;
            File.WriteAllText(Path.Combine(service, "Config", "GlobalConfigurations.json"), JsonConvert.SerializeObject(new GlobalConfigurations
            {
                RemoteServerAddress = address, RemoteApplicationName = "dac", HomeAddress = address, TELBEZO2WebApiAddress = "http://{0}/api",
                TELBEZO2WebApiHost = address.Substring("http://".Length), InternetCheckAddress = address + "/", ActiveUserAgent = "DAC", BuildConfigurationVersion = "1.0.0"
            }));
            Directory.CreateDirectory(Path.Combine(service, @"C:\OBLAREX\ExportTELBEZO2"));
            string machineSettings = Path.Combine(GenericTools.GetAppDataFolder(), "..", "Config", "GlobalConfigurations.json");
            if (File.Exists(machineSettings)) File.Move(machineSettings, machineSettings + ".aside");
            // a fresh installation: the query library is fetched (its hash would not tell a library of another server)
            File.Delete(Path.Combine(GenericTools.GetAppAnalyticsFolder(), "queryhash"));
            string uploads = Path.Combine(data, "Uploads"), log = Path.Combine(GenericTools.GetAppLogsFolder(), "ReportDataSource.log");
            File.Delete(log);
            string token = Path.Combine(GenericTools.GetAppFacilityReportRequestFolder(), Guid.NewGuid().ToString("N") + ".json");
            var process = Process.Start(new ProcessStartInfo("xvfb-run", $"-a mono-service --no-daemon -l:\"{Path.Combine(service, "service.lock")}\" -d:\"{service}\" CompanionService.exe")
            { UseShellExecute = false, WorkingDirectory = service });
            try
            {
                for (int i = 0; i < 120 && !File.Exists(Path.Combine(service, "service.lock")); i++) Thread.Sleep(500);
                Thread.Sleep(5000); // its watchers start on the message pump's thread
                string written = Path.GetTempFileName();
                File.WriteAllText(written, JsonConvert.SerializeObject(new { FacilityName = "Mwembeni", FacilityHFR = hfr, AuthKey = "facility-token" }));
                File.Move(written, token);
                for (int i = 0; i < seconds * 2 && !(Directory.Exists(uploads) && Directory.GetFiles(uploads).Any()); i++) Thread.Sleep(500);
                return (Directory.Exists(uploads) ? Directory.GetFiles(uploads).FirstOrDefault() : null, File.Exists(token), File.Exists(log) ? File.ReadAllText(log) : "");
            }
            finally
            {
                if (File.Exists(Path.Combine(service, "service.lock"))) Process.Start("kill", File.ReadAllText(Path.Combine(service, "service.lock")).Trim()).WaitForExit();
                process.WaitForExit(30000);
                File.Delete(token);
                if (File.Exists(machineSettings + ".aside")) File.Move(machineSettings + ".aside", machineSettings);
                Directory.Delete(service, true);
            }
        }

        private static Process DacServer(string data, int port)
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..");
            var server = Process.Start(new ProcessStartInfo(Path.Combine(root, "stubs", "DacServer", "bin", "Debug", "DacServer.exe"), $"--data \"{data}\" --port {port}")
            { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine(); // "Listening on ..."
            return server;
        }

        [Fact]
        public void TokenGivesTheFacilitysReportUploadedToTheServer()
        {
            DateTime end = FacilityDatabase();
            string data = ServerData();
            int port = StandInServer.FreePort();
            var server = DacServer(data, port);
            try
            {
                string zip = RequestReport(port, data, HfrCode, 600).Uploaded;
                Assert.NotNull(zip);

                var report = new DataSet();
                using (var archive = ZipFile.OpenRead(zip))
                    report.ReadXml(archive.GetEntry(HfrCode + ".xml").Open());
                DataRow row = report.Tables["NonCQI"].Rows.Cast<DataRow>().Single();
                // clients in care in the month reported: appointments given by its end for a day in it or later
                Assert.Equal(end, DateTime.Parse((string)row["PeriodEndDate"]).Date);
                Assert.Equal("2", row["CareCurr"]);
                // a generic report's date column goes out as a date
                var generic = new DataTable();
                using (var archive = ZipFile.OpenRead(zip))
                    generic.ReadXmlSchema(archive.GetEntry(HfrCode + "_AppointmentsGiven.xml").Open());
                Assert.Equal(typeof(DateTime), generic.Columns["DateAppointmentGiven"].DataType);
                // the copy of the facility's database is dropped afterwards
                for (int i = 0; i < 60 && SubmissionDatabaseExists(); i++) Thread.Sleep(500);
                Assert.False(SubmissionDatabaseExists());
            }
            finally
            {
                server.Kill();
                Directory.Delete(data, true);
            }
        }

        private static bool SubmissionDatabaseExists()
        {
            using (var connection = new SqlConnection(SqlServerFixture.ConnectionString("master")))
            using (var command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = N'telbezo_a_source'", connection))
            {
                connection.Open();
                return (int)command.ExecuteScalar() > 0;
            }
        }

        // A token naming a facility that the export service does not know gives no upload: the error goes to the
        // data source's log and the token is left.
        [Fact]
        public void UnknownFacilityGivesNoUpload()
        {
            string data = ServerData();
            int port = StandInServer.FreePort();
            var server = DacServer(data, port);
            try
            {
                var (uploaded, tokenLeft, log) = RequestReport(port, data, "999999-9", 20);
                Assert.Null(uploaded);
                Assert.True(tokenLeft);
                Assert.Contains("The export service gave no database for 999999-9", log);
            }
            finally
            {
                server.Kill();
                Directory.Delete(data, true);
            }
        }
    }
}
