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
        public ServiceQueryProcessorTests(SqlServerFixture sql)
        {
            if (File.Exists(Path.Combine(sql.DataFolder, "telbezo_a_source.db"))) return;
            SqlServerFixture.Execute("master", "CREATE DATABASE telbezo_a_source");
            SqlServerFixture.Execute("telbezo_a_source", @"CREATE TABLE tblConfig (HFRCode nvarchar(50), DBVersion int)
                INSERT INTO tblConfig (HFRCode, DBVersion) VALUES (N'104321-7', 9)
                CREATE TABLE tblVisits (VisitId int IDENTITY(1,1) PRIMARY KEY, PatientId int NOT NULL, VisitDate datetime NOT NULL, VisitType nvarchar(20))
                INSERT INTO tblVisits (PatientId, VisitDate, VisitType) VALUES (1, '2024-01-05', 'Refill'), (2, '2024-01-09', 'New'), (3, '2024-01-22', 'Refill'), (1, '2024-02-03', 'Refill')");
        }

        /// <summary>Starts the bridge as the service does, then drops each request of "requests" (name, JSON) as the
        /// desktop does, whole, and keeps the answer file's text (or null) and whether the request was taken away.</summary>
        private static void Bridge()
        {
            var domain = AppDomain.CurrentDomain;
            new Thread(() => ServiceQueryProcessor.Instance.Run()) { IsBackground = true }.Start();
            Thread.Sleep(1000);
            foreach (var request in (string[][])domain.GetData("requests"))
            {
                string folder = GenericTools.GetAppWeeklyReportFolder();
                string file = Path.Combine(folder, request[0] + ".json"), written = Path.GetTempFileName();
                File.WriteAllText(written, request[1]);
                File.Move(written, file);
                for (int i = 0; i < 100 && File.Exists(file); i++) Thread.Sleep(200);
                string answer = Path.Combine(folder, request[0] + ".xml");
                domain.SetData(request[0] + ".taken", !File.Exists(file));
                domain.SetData(request[0], File.Exists(answer) ? File.ReadAllText(answer) : null);
            }
        }

        private static string[] VisitsRequest(string queryName, string table) => new[]
        {
            queryName,
            JsonConvert.SerializeObject(new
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
            })
        };

        [Fact]
        public void RequestsAreAnsweredFromTheFacilityDatabaseAndAFailedOneLeavesNoAnswer()
        {
            string[][] requests = { VisitsRequest("VisitsByType", "tblVisits"), VisitsRequest("MissingTable", "tblNoSuchVisits"), new[] { "facilityName", "{}" } };
            AppDomain domain = null;
            try
            {
                domain = AppDomain.CreateDomain("QueryBridge", null, AppDomain.CurrentDomain.SetupInformation);
                domain.SetData("requests", requests);
                domain.DoCallBack(Bridge);

                var answer = new DataSet();
                answer.ReadXml(new StringReader((string)domain.GetData("VisitsByType")));
                var rows = answer.Tables["Visits"].Rows.Cast<DataRow>().Select(r => $"{r["VisitType"]}:{r["Total"]}:{r["Patients"]}");
                Assert.Equal(new[] { "New:1:1", "Refill:2:2" }, rows);

                // a table the database lacks: the error goes to the log, and no answer is written
                Assert.Null(domain.GetData("MissingTable"));

                // the facility's name from tblConfig of the converted source database (its HFR code when the master list has no row)
                Assert.Equal("104321-7", domain.GetData("facilityName"));
                Assert.All(requests, r => Assert.True((bool)domain.GetData(r[0] + ".taken")));
            }
            finally
            {
                if (domain != null) AppDomain.Unload(domain);
            }
        }
    }
}
