using System.IO;

namespace Analytics.Service.HelperClasses
{
    /// <summary>
    /// The session progress file: each write replaces what the file held.
    /// </summary>
    public static class ProgressFileReader
    {
        public static void WriteFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }
    }
}
