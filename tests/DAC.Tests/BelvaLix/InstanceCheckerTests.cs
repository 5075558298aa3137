using System.Diagnostics;
using BelvaLix;
using Xunit;

namespace DAC.Tests.BelvaLix
{
    public class InstanceCheckerTests
    {
        // MibeNia's Program.Main shows the setup form when the check is false. No SQL Server instance
        // listens on this machine, so the check must say false, and within its short connect timeout.
        [Fact]
        public void InstanceThatDoesNotAnswerIsReportedMissing()
        {
            var stopwatch = Stopwatch.StartNew();

            bool answers = new InstanceChecker().CheckCTCA_Instance();

            Assert.False(answers);
            Assert.True(stopwatch.Elapsed.TotalSeconds < 10, $"The check took {stopwatch.Elapsed.TotalSeconds:F1} s.");
        }
    }
}
