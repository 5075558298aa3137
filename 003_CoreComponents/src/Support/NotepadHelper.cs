using System.Diagnostics;
using System.IO;

namespace CoreComponents.Support
{
    public static class NotepadHelper
    {
        /// <summary>
        /// Writes the message to a text file named after the title in the temp folder and opens it
        /// in Notepad.
        /// </summary>
        public static void ShowMessage(string message, string title)
        {
            string filename = Path.Combine(Path.GetTempPath(), title + ".txt");
            File.WriteAllText(filename, message);
            Process.Start("notepad.exe", "\"" + filename + "\"");
        }
    }
}
