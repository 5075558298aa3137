using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using DAC.Tests.StandIns;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.UI_DACService_Interaction;
using Xunit;

namespace DAC.Tests.UIComponents
{
    // The service's query bridge: a request file in the weekly reports folder is run on the SQL Server
    // (here the stand-in) and answered by <QueryName>.xml; the request file is gone afterwards.
    [Collection("SQL Server stand-in")]
    public class ServiceQueryProcessorTests
    {
        private static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            new Thread(() => ServiceQueryProcessor.Instance.Run()) { IsBackground = true }.Start();
            Thread.Sleep(1000);
            return true;
        });

        private readonly SqlServerFixture sql;

        public ServiceQueryProcessorTests(SqlServerFixture sql)
        {
            this.sql = sql;
            if (!File.Exists(Path.Combine(sql.DataFolder, "telbezo_a_source.db")))
            {
                sql.Execute("master", "CREATE DATABASE telbezo_a_source");
                sql.Execute("telbezo_a_source", @"CREATE TABLE tblConfig (HFRCode nvarchar(50), DBVersion int)
                    INSERT INTO tblConfig (HFRCode, DBVersion) VALUES (N'100000-1', 9)
                    CREATE TABLE tblVisits (VisitId int IDENTITY(1,1) PRIMARY KEY, PatientId int NOT NULL, VisitDate datetime NOT NULL, VisitType nvarchar(20))
                    INSERT INTO tblVisits (PatientId, VisitDate, VisitType) VALUES (1, '2024-01-05', 'Refill'), (2, '2024-01-09', 'New'), (3, '2024-01-22', 'Refill'), (1, '2024-02-03', 'Refill')");
            }
            _ = started.Value;
        }

        /// <summary>Drops a request as the desktop does (the whole file at once) and waits for the request to be gone.</summary>
        private static string Request(string name, object request)
        {
            string folder = GenericTools.GetAppWeeklyReportFolder();
            string file = Path.Combine(folder, name + ".json");
            string written = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(written, JsonConvert.SerializeObject(request));
            File.Move(written, file);
            for (int i = 0; i < 100 && File.Exists(file); i++) Thread.Sleep(200);
            Assert.False(File.Exists(file));
            return Path.Combine(folder, name + ".xml");
        }

        private static object VisitsRequest(string queryName, string table) => new
        {
            QueryName = queryName,
            Requests = new[]
            {
                new
                {
                    ConnectionString = SqlServerFixture.ConnectionString("telbezo_a_source"),
                    CommandText = $"SELECT VisitType, COUNT(*) AS Total, COUNT(DISTINCT PatientId) AS Patients FROM {table} WHERE VisitDate >= @start AND VisitDate < @end GROUP BY VisitType ORDER BY VisitType",
                    CommandName = "Visits",
                    Parameters = new[] { new { ParameterName = "@start", Value = new DateTime(2024, 1, 1) }, new { ParameterName = "@end", Value = new DateTime(2024, 2, 1) } }
                }
            }
        };

        [Fact]
        public void ParameterizedQueryIsAnsweredWithTheRowsOfTheFacilityDatabase()
        {
            string result = Request("VisitsByType", VisitsRequest("VisitsByType", "tblVisits"));

            var answer = new DataSet();
            answer.ReadXml(result);
            var rows = answer.Tables["Visits"].Rows.Cast<DataRow>().Select(r => $"{r["VisitType"]}:{r["Total"]}:{r["Patients"]}");
            Assert.Equal(new[] { "New:1:1", "Refill:2:2" }, rows);

            // the facility's name from tblConfig of the converted source database (the HFR code when the master list has no row)
            Assert.Equal("100000-1", File.ReadAllText(Request("facilityName", new { })));
        }

        [Fact]
        public void RequestOnAMissingTableLeavesNoAnswer()
        {
            string result = Request("MissingTable", VisitsRequest("MissingTable", "tblNoSuchVisits"));

            Assert.False(File.Exists(result));
        }
    }
}
