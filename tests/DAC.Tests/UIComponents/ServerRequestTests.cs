using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UIComponents.HelperClasses;
using Xunit;

namespace DAC.Tests.UIComponents
{
    /// <summary>
    /// ServerRequest, the client of the DAC web server, against a stand-in on this machine.
    /// </summary>
    public class ServerRequestTests
    {
        // The service uploads a report archive with its facility headers (ReportUploader).
        [Fact]
        public void PostSendsTheArchiveWithItsHeadersAndReturnsTheAnswer()
        {
            string receivedBody = null, receivedHfrCode = null;
            using (var server = new StandInServer((request, body) =>
            {
                receivedBody = body;
                receivedHfrCode = request.Headers["HFRCode"];
                return Tuple.Create(200, "{\"Accepted\":true}");
            }))
            {
                var result = ServerRequest.Post(server.Address + "/dac/Resources/QuickUploadGateWay?routineTaskId=0&hfrCode=12345",
                    Encoding.UTF8.GetBytes("archive"), "application/zip", "application/json", false,
                    new Dictionary<string, string> { { "HFRCode", "12345" } });

                Assert.Equal(WebExceptionStatus.Success, result.Status);
                Assert.Equal(HttpStatusCode.OK, result.StatusCode);
                Assert.Equal("{\"Accepted\":true}", result.Body);
                Assert.Equal("archive", receivedBody);
                Assert.Equal("12345", receivedHfrCode);
            }
        }

        // A server error is reported, not thrown, with the server's own message kept in Body.
        [Fact]
        public void ServerErrorComesBackAsProtocolErrorWithTheServersBody()
        {
            using (var server = new StandInServer((request, body) => Tuple.Create(500, "{\"ExceptionMessage\":\"disk full\"}")))
            {
                var result = ServerRequest.Post(server.Address + "/dac/api/MonthlyExtractedDatas", "{}");

                Assert.Equal(WebExceptionStatus.ProtocolError, result.Status);
                Assert.Equal(HttpStatusCode.InternalServerError, result.StatusCode);
                Assert.Equal("{\"ExceptionMessage\":\"disk full\"}", result.Body);
                Assert.NotNull(result.Error);
            }
        }
    }
}
