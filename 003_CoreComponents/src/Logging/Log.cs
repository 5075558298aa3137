using System;

namespace CoreComponents.Logging
{
    /// <summary>
    /// One log entry: read back from a .log file by Logger.GetLogs, or written whole as JSON by
    /// Logger.SendMessage.
    /// </summary>
    public class Log
    {
        public string Contents { get; set; }

        public DateTime Date { get; set; }

        public LogType Type { get; set; }
    }
}
