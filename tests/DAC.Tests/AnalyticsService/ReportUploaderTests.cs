using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Analytics.Service.HelperClasses;
using CoreComponents.Models;
using Newtonsoft.Json;
using Xunit;

namespace DAC.Tests.AnalyticsService
{
    [Collection("SQL Server stand-in")]
    public class ReportUploaderTests
    {
        // A zipped report and its header go to the DAC server stand-in (stubs/DacServer), which keeps
        // the zip among its uploads; the uploader then removes both and reports the upload done.
        [Fact]
        public void ReportIsStoredByTheDacServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Outside OptimizedData, where another test's report manager would take it for its own.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string zip = Path.Combine(folder, "100000-1.zip");
            string header = Path.ChangeExtension(zip, ".json");
            byte[] archive = { 0x50, 0x4B, 0x05, 0x06, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            File.WriteAllBytes(zip, archive);
            File.WriteAllText(header, JsonConvert.SerializeObject(new { HFRCode = "100000-1", TELBEZO2Version = "2.5", DACVersion = "1.0.0" }));

            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..");
            var server = Process.Start(new ProcessStartInfo(Path.Combine(root, "stubs", "DacServer", "bin", "Debug", "DacServer.exe"),
                $"--data \"{Path.Combine(folder, "server")}\" --port {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                server.StandardOutput.ReadLine(); // "Listening on ..."
                var uploader = new ReportUploader(zip, new GlobalConfigurations { RemoteServerAddress = "http://127.0.0.1:" + port, RemoteApplicationName = "dac" }, true);
                var uploaded = new ManualResetEventSlim();
                uploader.ReportUploaded += (sender, e) => uploaded.Set();
                uploader.UploadReports();

                Assert.True(uploaded.Wait(30000));
                string stored = Assert.Single(Directory.GetFiles(Path.Combine(folder, "server", "Uploads")));
                Assert.StartsWith("100000-1_", Path.GetFileName(stored));
                Assert.Equal(archive, File.ReadAllBytes(stored));
                Assert.False(File.Exists(zip));
                Assert.False(File.Exists(header));
            }
            finally
            {
                server.Kill();
                Directory.Delete(folder, true);
            }
        }
    }
}
