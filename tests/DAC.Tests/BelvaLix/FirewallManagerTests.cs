using BelvaLix.FirewallUtility;
using Xunit;

namespace DAC.Tests.BelvaLix
{
    public class FirewallManagerTests
    {
        // MibeNia's Program.Main calls this before any window. This machine has no netsh, so each
        // rule must fail through the manager's own error path and let the program go on.
        [Fact]
        public void MissingFirewallToolDoesNotStopTheSetup()
        {
            var exception = Record.Exception(() => new FirewallManager().SetUpFirewallRules());

            Assert.Null(exception);
        }
    }
}
