using BelvaLix;
using Xunit;

namespace DAC.Tests.BelvaLix
{
    public class InstanceCheckerTests
    {
        // MibeNia's Program.Main shows the setup form when the check is false. No SQL Server instance
        // listens on this machine, so the check must say false.
        [Fact]
        public void InstanceThatDoesNotAnswerIsReportedMissing()
        {
            bool answers = new InstanceChecker().CheckCTCA_Instance();

            Assert.False(answers);
        }
    }
}
