/*
 * Deletes every .log file in the application logs folder and counts the ones removed. A file that
 * cannot be deleted is skipped and makes the method return false, while deletedCount still reports
 * how many were deleted.
 */
using System.IO;
using UIComponents.HelperClasses;

namespace Analytics.Service.HelperClasses
{
    public class Utility
    {

        public static bool DeleteLogFiles(out int deletedCount)
        {
            // Without a SearchOption only the top folder is searched, so logs in subfolders are
            // left alone.
            var files = Directory.GetFiles(GenericTools.GetAppLogsFolder(), "*.log");
            deletedCount = 0;
            bool hasFailure = false;
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                    deletedCount++;
                }
                catch
                {
                    hasFailure = true;
                }
            }
            return !hasFailure;
        }
    }
}
