/*
 * Starts ImporterWorker.exe from the test output folder with only four arguments and checks that
 * it exits with code 2 and writes its usage line to standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DAC.Tests.ImporterWorker
{
    public class UsageTests
    {
        // With fewer than the five arguments ImporterWorker prints its usage and exits with 2.
        [Fact]
        public void FewerThanFiveArgumentsPrintUsageAndExitTwo()
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImporterWorker.exe"),
                    Arguments = "facility.mdb 12345_678_ctca_db \"Data Source=localhost\" Microsoft.ACE.OLEDB.12.0",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            process.Start();
            // Standard error is read to its end before WaitForExit so the child cannot block on a
            // full error pipe.
            var error = process.StandardError.ReadToEnd();
            // Waiting at most one minute makes a hung worker fail the test instead of stalling it.
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(2, process.ExitCode);
            Assert.StartsWith("Usage: ImporterWorker <accessFilePath>", error);
        }
    }
}
