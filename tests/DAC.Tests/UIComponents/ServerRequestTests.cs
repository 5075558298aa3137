using System;
using System.Net;
using UIComponents.HelperClasses;
using Xunit;

namespace DAC.Tests.UIComponents
{
    /// <summary>
    /// ServerRequest, the client of the DAC web server, against a stand-in on this machine.
    /// </summary>
    public class ServerRequestTests
    {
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
