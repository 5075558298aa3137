/*
 * Declares three report container states: waiting, running and finished running.
 */
namespace Analytics.Service.HelperClasses
{
    public enum ReportContainerState
    {
        Waiting,
        Running,
        FinishedRunning
    }
}
