/*
 * Declares the contract for setting up the firewall rules used at startup.
 */
namespace BelvaLix.FirewallUtility
{
    public interface IFirewallManager
    {
        void SetUpFirewallRules();
    }
}
