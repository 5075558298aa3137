/*
 * Event handler signature for network status changes, taking the sender and a
 * NetworkStatusChangedArgs payload.
 */
namespace UIComponents.Models
{
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
