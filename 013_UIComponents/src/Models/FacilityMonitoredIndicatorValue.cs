namespace UIComponents.Models
{
    /// <summary>
    /// Monitored indicator values of a facility, as sent to the server's monthly trend data.
    /// </summary>
    public class FacilityMonitoredIndicatorValue : MonitoredIndicatorKeyValues
    {
    }
}
