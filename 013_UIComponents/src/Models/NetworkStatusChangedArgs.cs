using System;

namespace UIComponents.Models
{
    /// <summary>
    /// Event data of NetworkStatusChangedHandler.
    /// </summary>
    public class NetworkStatusChangedArgs : EventArgs
    {
    }
}
