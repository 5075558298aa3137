using BelvaLix.Models;
using System;
using System.Diagnostics;

namespace BelvaLix.FirewallUtility
{
    /// <summary>
    /// Opens the inbound TCP ports of the database server and the data-use server with the operating
    /// system's firewall tool (netsh advfirewall). A rule that cannot be added is reported and skipped.
    /// </summary>
    public class FirewallManager : IFirewallManager
    {
        public void SetUpFirewallRules()
        {
            AddInboundRule(DeploymentDefaults.SqlServerFirewallRuleName, DeploymentDefaults.SqlServerPort);
            AddInboundRule(DeploymentDefaults.DuftServerFirewallRuleName, DeploymentDefaults.DuftServerPort);
        }

        private static void AddInboundRule(string ruleName, int port)
        {
            try
            {
                // Runs on every start: "show rule" exits with 0 when a rule by that name is already there.
                if (RunNetsh($"advfirewall firewall show rule name=\"{ruleName}\"") == 0)
                {
                    return;
                }

                int exitCode = RunNetsh($"advfirewall firewall add rule name=\"{ruleName}\" dir=in action=allow protocol=TCP localport={port}");
                if (exitCode != 0)
                {
                    Trace.TraceError($"Firewall rule '{ruleName}' was not added: netsh exited with {exitCode}.");
                }
            }
            catch (Exception ex)
            {
                // No firewall tool on this machine, or no right to start it.
                Trace.TraceError($"Firewall rule '{ruleName}' was not added: {ex.Message}");
            }
        }

        private static int RunNetsh(string arguments)
        {
            var startInfo = new ProcessStartInfo("netsh", arguments)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(startInfo))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
