/*
 * Callbacks a host window implements for database conversion status and completion.
 */
namespace UIComponents.HelperClasses.Analytics
{
    public interface IHostWindow
    {
        void UpdateDataBaseConversionStatus(string message);
        void DataBaseConversionFinishedStatus();
    }
}
