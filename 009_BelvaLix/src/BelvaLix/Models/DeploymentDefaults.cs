/*
 * Fixed names and port numbers for a database server instance, a second server and the firewall
 * rules for each.
 */
namespace BelvaLix.Models
{
    internal static class DeploymentDefaults
    {
        public const string SqlServerInstanceName = "CTCA_DB_SERVER";
        public const int SqlServerPort = 1453;
        public const string SqlServerFirewallRuleName = "CTCA SQL Server Port";

        public const int DuftServerPort = 8000;
        public const string DuftServerFirewallRuleName = "DUFT Server Port";
    }
}
