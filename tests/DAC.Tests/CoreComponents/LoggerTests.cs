/*
 * Checks that entries written by Logger come back from Logger.GetLogs with their type, text and
 * time, for both the name-only constructor and the folder-and-name one. Each test deletes its log
 * in a finally block, so a failed assert leaves no file behind.
 */
using System;
using System.IO;
using System.Linq;
using CoreComponents.Logging;
using Xunit;

namespace DAC.Tests.CoreComponents
{
    public class LoggerTests
    {
        [Fact]
        public void InfoEntryIsReadBackFromTheTagsLog()
        {
            // A fresh GUID suffix keeps this log apart from any other test's or earlier run's log,
            // so Assert.Single sees only this one entry.
            var logger = new Logger("LoggerTests-" + Guid.NewGuid().ToString("N"));
            try
            {
                logger.Info("import started");

                var logs = Logger.GetLogs(logger.Location);

                var log = Assert.Single(logs);
                Assert.Equal(LogType.INFO, log.Type);
                Assert.Equal("import started", log.Contents);
                // Five minutes of slack keeps a slow machine from failing the date check.
                Assert.True((DateTime.Now - log.Date).TotalMinutes < 5);
            }
            finally
            {
                Logger.DeleteLogs(logger.Location);
            }
        }

        // 012's logger writes into the folder it is given; a FAILURE entry must not come back as VERBOSE.
        [Fact]
        public void FailureEntryIsReadBackAsFailure()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                var logger = new Logger(folder, "SQLImports", true);
                logger.Error("table skipped");
                logger.Failure("import failed");

                var logs = Logger.GetLogs(Path.Combine(folder, "SQLImports.log"));

                Assert.Equal(new[] { LogType.ERROR, LogType.FAILURE }, logs.Select(l => l.Type).ToArray());
                Assert.Equal("import failed", logs[1].Contents);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
