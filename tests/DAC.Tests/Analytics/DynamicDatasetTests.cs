using System;
using System.Data.SqlClient;
using Analytics;
using CoreComponents.Models;
using DAC.Tests.UIComponents;
using Xunit;

namespace DAC.Tests.Analytics
{
    public class DynamicDatasetTests
    {
        // Facility mode: App asks the facility's export service (the TELBEZO2 Web API address of
        // GlobalConfigurations + "/ExportForAnalysis") with the decrypted key for the facility's database.
        [Fact]
        public void FacilityModeDatasetIsTheDatabaseTheExportServiceNames()
        {
            string query = null;
            using (var server = new StandInServer((request, body) =>
            {
                query = request.Url.AbsolutePath + request.Url.Query;
                return Tuple.Create(200, "hfr_105213_local");
            }))
            {
                // A domain of its own: on Mono, System.Web's HttpUtility (ServerRequest, tested elsewhere)
                // swaps the test domain's configuration, where DefaultConnection is read, for an empty one.
                var domain = AppDomain.CreateDomain("DynamicDataset", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    domain.SetData("host", new Uri(server.Address).Authority);
                    domain.DoCallBack(CreateFacilityModeDataset);

                    Assert.StartsWith("/api/ExportForAnalysis?", query);
                    Assert.Contains("Token=facility-key&FacilityId=105213&CurrentConnectedDatabase=hfr_105213_local", query);
                    Assert.Equal("hfr_105213_local", new SqlConnectionStringBuilder((string)domain.GetData("connectionString")).InitialCatalog);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }

        private static void CreateFacilityModeDataset()
        {
            var domain = AppDomain.CurrentDomain;
            var configurations = new GlobalConfigurations { TELBEZO2WebApiAddress = "http://{0}/api", TELBEZO2WebApiHost = (string)domain.GetData("host") };
            var dataset = DynamicDataset.Create("facility-key", "105213", configurations.GetTELBEZO2_Web_Api_Address(String.Empty) + "/ExportForAnalysis", null, "hfr_105213_local");
            domain.SetData("connectionString", dataset.SQL_Server_ConnectionString);
        }

        // A key the service refuses gives no dataset, and App goes on with the non-facility datasets.
        [Fact]
        public void RefusedKeyGivesNoDataset()
        {
            using (var server = new StandInServer((request, body) => Tuple.Create(401, "{\"ExceptionMessage\":\"Invalid token\"}")))
            {
                Assert.Null(DynamicDataset.Create("wrong-key", "105213", server.Address + "/api/ExportForAnalysis", null, null));
            }
        }
    }
}
