namespace UIComponents.HelperClasses
{
    /// <summary>
    /// The server's answer to an analytics update check (ServerRequest.GetAnalyticsUpdates).
    /// </summary>
    public class UpdateStatus
    {
        public string Message { get; set; }
    }
}
