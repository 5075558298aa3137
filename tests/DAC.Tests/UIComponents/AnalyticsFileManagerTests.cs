using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataModels.Models.Reporting;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using Xunit;

namespace DAC.Tests.UIComponents
{
    /// <summary>
    /// The query library workbook that AnalyticsFileManager keeps per server and platform in the
    /// Analytics folder.
    /// </summary>
    public class AnalyticsFileManagerTests
    {
        private static string LibraryFile(string server)
        {
            // The manager names the file after the server (cleaned of URL punctuation) and this
            // library's version.
            string cleaned = server.Replace(":", string.Empty).Replace("/", string.Empty);
            return Path.Combine(GenericTools.GetAppAnalyticsFolder(), $"{cleaned}-TELBEZO2-Analytics-{GenericTools.GetVersion()}.xlsx");
        }

        [Fact]
        public void RefreshFromTheServerRewritesTheLibraryWithEachParameterOnce()
        {
            const string sql = "SELECT Count(*) AS Total FROM tblVisits WHERE VisitDate <= [@EndDate]";
            var category = new QueryCategory
            {
                Id = 7,
                Name = "Retention",
                Description = "Retention queries",
                Queries = new List<Query>
                {
                    new Query
                    {
                        Id = 41,
                        Name = "active_clients",
                        Description = "Active clients",
                        Code = "AC",
                        Definition_SHA512 = Query.SecuredSql(sql),
                        Parameters = new List<QueryParameter>
                        {
                            new QueryParameter { Id = 5, Name = "End date", Description = "Last day", InternalName = "@EndDate", DataType = "DateTime", QueryId = 41, QueryParameterDisplayOptionId = 1 }
                        }
                    }
                }
            };

            var responses = new Dictionary<string, string>
            {
                { "/dac/api/queryCategories", JsonConvert.SerializeObject(new List<QueryCategory> { category }) },
                { "/dac/Resources/GetLatestAnalyticsVersion", "{\"Name\":\"SETTING_ANALYTICS_VERSION\",\"Value\":\"3.1.0\"}" }
            };
            var standIn = new StandInServer((request, body) => responses.TryGetValue(request.Url.AbsolutePath, out string json)
                ? Tuple.Create(200, json) : Tuple.Create(404, string.Empty));
            string server = standIn.Address;
            try
            {
                using (var manager = new AnalyticsFileManager(server, "TELBEZO2", deleteExisting: true))
                {
                    manager.Update(new Version(1, 0, 0, 0));

                    var query = Assert.Single(manager.Queries);
                    Assert.Equal("active_clients", query.Name);
                    Assert.Single(query.Parameters);
                    Assert.Equal(sql, query.Sql);
                    var readCategory = Assert.Single(manager.QueryCategories);
                    Assert.Same(query, Assert.Single(readCategory.Queries));
                    Assert.Equal("3.1.0", manager.Settings.Single(s => s.Name == "ANALYTICS_VERSION").Value);
                }

                // A later reader of the same server's library sees the refreshed queries.
                var queries = AnalyticsFileManager.GetQueries("TELBEZO2", server);
                var stored = queries["active_clients"];
                Assert.Equal("@EndDate", Assert.Single(stored.Parameters).InternalName);
                Assert.Equal(sql, stored.Sql);
            }
            finally
            {
                standIn.Dispose();
                File.Delete(LibraryFile(server));
            }
        }
    }
}
