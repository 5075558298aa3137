namespace UIComponents.HelperClasses
{
    /// <summary>
    /// A facility's monthly indicator values as the CQI tools server takes them
    /// (ServerRequest.SendMonthlyDatas posts it as JSON); nothing reads its members here.
    /// </summary>
    public class FacilityMonitoredIndicatorValue
    {
    }
}
