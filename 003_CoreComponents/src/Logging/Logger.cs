/*
 * Writes typed, timestamped text entries to .log files under a shared application-data folder,
 * reads them back as Log records, and drops JSON copies of some entries into per-destination
 * communication folders. Each entry is four lines: a "[__TYPE__]" header, a bracketed timestamp,
 * the contents and a blank line. GetLogs relies on that header prefix, and on the timestamp line
 * coming right after it, to split a file back into entries. Instance writers all append to the
 * file in Location through the static Log. Success, Failure, Notification and Fatal also write a
 * GUID-named JSON file to the ANALYTICS folder through SendMessage.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Newtonsoft.Json;
using CoreComponents.Models;

namespace CoreComponents.Logging
{
    public class Logger
    {
        private const string DEFAULT_APPLICATION_NAME = "DAC";
        private const string DEFAULT_PUBLISHER_NAME = "ZENMELIX";
        private const string DEFAULT_LOGS_FOLDER_NAME = "Logs";
        private const string DEFAULT_COMMUNICATION_FOLDER_NAME = "Communications";

        public string Tag { get; protected set; }

        public string Location { get; protected set; }

        /// <summary>
        /// Location becomes &lt;shared Logs folder&gt;\&lt;tag&gt;, with ".log" added unless the
        /// tag already has that extension; tag "Setup" gives ...\Logs\Setup.log. Resolving the
        /// folder creates it if it is missing.
        /// </summary>
        public Logger(string tag)
        {
            Tag = tag;
            string folderPath = GetAppLogsFolder();
            string filepath = Path.Combine(folderPath, tag);
            FileInfo fileInfo = new FileInfo(filepath);
            // The comparison is ordinal and case-sensitive, so "a.txt" becomes "a.txt.log" and
            // "a.LOG" becomes "a.LOG.log".
            if (fileInfo.Extension != ".log") filepath += ".log";
            Location = filepath;
        }

        /// <summary>
        /// Logs into the folder logPath instead of the shared logs folder; without append, the
        /// tag's file starts empty.
        /// </summary>
        public Logger(string logPath, string tag, bool append)
        {
            Tag = tag;
            string filepath = Path.Combine(logPath, tag);
            if (new FileInfo(filepath).Extension != ".log") filepath += ".log";
            Location = filepath;
            // ClearLogs only empties a file that already exists; a missing file is left for the
            // first write to create.
            if (!append) ClearLogs(Location);
        }


        /// <summary>
        /// With append false, any existing file is removed first, so this entry starts a fresh
        /// file. Every exception is swallowed, so a failed write never reaches the caller. For a
        /// missing directory, the directory is created and the write retried.
        /// </summary>
        public static void Log(string logFilename, string contents, LogType type, bool append)
        {
            try
            {
                if (!append) File.Delete(logFilename);

                StreamWriter sw;
                FileInfo fileInfo = new FileInfo(logFilename);
                if (fileInfo.Exists)
                {
                    sw = File.AppendText(logFilename);
                }
                else
                {
                    sw = File.CreateText(logFilename);
                    // The access change is applied only when the file is first created, and the
                    // exception it reports is not checked.
                    GlobalConfigurations.MakeFileAccessibleToEveryone(logFilename, out Exception exception);
                }

                // The timestamp uses the same pattern that GetLogs passes to TryParseExact, so
                // dates written here parse back exactly.
                string format = string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}]", DateTime.Now);
                // The enum name forms the header, such as "[__ERROR__]". A combined mask such as
                // ERROR|WARNING is written as "[__ERROR, WARNING__]", which GetLogs reads back as
                // ERROR alone.
                string typeTag = string.Format("[__{0}__]", type);
                // The header must come before the timestamp, because GetLogs treats the line after
                // a header as the date.
                sw.WriteLine(typeTag);
                sw.WriteLine(format);
                sw.WriteLine(contents);
                sw.WriteLine();
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch (UnauthorizedAccessException) { } // will not log (keep this here to catch this exception)
            catch (ArgumentNullException) { } // will not log (keep this here to catch this exception)
            catch (ArgumentException) { } // will not log (keep this here to catch this exception)
            catch (PathTooLongException) { } // will not log (keep this here to catch this exception)
            catch (DirectoryNotFoundException)
            {
                // The retry runs only when the directory was missing and now exists; on the
                // retried call it exists, so this branch cannot loop.
                FileInfo fileInfo = new FileInfo(logFilename);
                DirectoryInfo directoryInfo = fileInfo.Directory;
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                    directoryInfo.Refresh();
                    if (directoryInfo.Exists) Log(logFilename, contents, type, append);
                }
            }
            catch (NotSupportedException) { } // will not log (keep this here to catch this exception)
            catch (Exception) { } // will not log (keep this here to catch this exception)
        }

        /// <summary>
        /// Returns null when the file does not exist and an empty list for an empty file. Otherwise
        /// it holds one Log per header line, with the text up to the next header as its contents.
        /// </summary>
        public static List<Log> GetLogs(string logFilename)
        {
            if (!File.Exists(logFilename))
                return null;

            List<Log> logs = new List<Log>();

            using (StreamReader sr = new StreamReader(logFilename))
            {
                Log log = null;
                StringBuilder contents = new StringBuilder();

                while (!sr.EndOfStream)
                {
                    string s = sr.ReadLine();
                    // Any line that starts with "[__" opens a new entry, including a content line
                    // that happens to begin that way.
                    if (s.StartsWith("[__"))
                    {
                        if (log != null)
                        {
                            // Trim drops the blank separator line the writer adds after each
                            // entry.
                            log.Contents = contents.ToString().Trim();
                            contents.Clear();
                            logs.Add(log);
                        }

                        log = new Log();
                        // The type is matched by substring in this order, so any header that
                        // matches none of these is read back as VERBOSE.
                        if (s.Contains("DEBUG")) log.Type = LogType.DEBUG;
                        else if (s.Contains("ERROR")) log.Type = LogType.ERROR;
                        else if (s.Contains("INFO")) log.Type = LogType.INFO;
                        else if (s.Contains("WARNING")) log.Type = LogType.WARNING;
                        else if (s.Contains("SUCCESS")) log.Type = LogType.SUCCESS;
                        else if (s.Contains("FAILURE")) log.Type = LogType.FAILURE;
                        else if (s.Contains("NOTIFICATION")) log.Type = LogType.NOTIFICATION;
                        else if (s.Contains("FATAL")) log.Type = LogType.FATAL;
                        else log.Type = LogType.VERBOSE;

                        // The line after a header is always consumed as the timestamp. If it does
                        // not match the pattern, Date keeps its default value and that line is not
                        // added to the contents.
                        if (!sr.EndOfStream)
                        {
                            s = sr.ReadLine();

                            // A null provider means the current culture's formatting info is used
                            // with the fixed pattern.
                            bool isValue = DateTime.TryParseExact(s,
                                "[yyyy-MM-dd HH:mm:ss.fff]",
                                null,
                                System.Globalization.DateTimeStyles.None,
                                out DateTime value);

                            if (isValue) log.Date = value;
                        }

                    }
                    else
                    {
                        contents.AppendLine(s);
                    }
                }


                // The last entry has no following header to flush it, so it is added here.
                if (log != null)
                {
                    log.Contents = contents.ToString().Trim();
                    contents.Clear();
                    logs.Add(log);
                }
            }

            return logs;
        }

        /// <summary>
        /// Reads the whole file as one JSON Log, the form SendMessage writes. Returns null when the
        /// file is missing.
        /// </summary>
        public static Log GetLogMessage(string logFilename)
        {
            if (!File.Exists(logFilename))
                return null;

            string json = File.ReadAllText(logFilename);
            Log log = JsonConvert.DeserializeObject<Log>(json);
            return log;
        }

        /// <summary>
        /// True only when an existing file was emptied; false when it is missing or the write
        /// throws. The file itself stays in place.
        /// </summary>
        public static bool ClearLogs(string logFilename)
        {
            if (File.Exists(logFilename))
            {
                try
                {
                    File.WriteAllText(logFilename, string.Empty);
                    return true;
                }
                catch
                {
                    return false;
                }                
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True only when an existing file was removed; false when it is missing or the delete
        /// throws.
        /// </summary>
        public static bool DeleteLogs(string logFilename)
        {
            if (File.Exists(logFilename))
            {
                try
                {
                    File.Delete(logFilename);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every instance writer appends; only the static overload can replace a file.
        /// </summary>
        private void Log(string contents, LogType type)
        {
            Log(Location, contents, type, true);
        }

        public void Log(string contents)
        {
            Log(contents, LogType.VERBOSE);
        }

        public void Error(string contents)
        {
            Log(contents, LogType.ERROR);
        }

        public void Warning(string contents)
        {
            Log(contents, LogType.WARNING);
        }

        public void Debug(string contents)
        {
            Log(contents, LogType.DEBUG);
        }

        public void Info(string contents)
        {
            Log(contents, LogType.INFO);
        }

        public void Success(string contents)
        {
            Log(contents, LogType.SUCCESS);
            // The entry is written to the local file first, then a separate JSON copy goes to the
            // ANALYTICS folder.
            SendMessage(contents, LogType.SUCCESS, Destination.ANALYTICS);
        }

        public void Failure(string contents)
        {
            Log(contents, LogType.FAILURE);
            SendMessage(contents, LogType.FAILURE, Destination.ANALYTICS);
        }

        public void Notification(string contents)
        {
            Log(contents, LogType.NOTIFICATION);
            SendMessage(contents, LogType.NOTIFICATION, Destination.ANALYTICS);
        }

        public void Fatal(string contents)
        {
            Log(contents, LogType.FATAL);
            SendMessage(contents, LogType.FATAL, Destination.ANALYTICS);
        }

        public bool Clear()
        {
            return ClearLogs(Location);
        }

        private static string GetAppLogsFolder()
        {
            string path = GetApplicationDirectory(DEFAULT_LOGS_FOLDER_NAME, DEFAULT_APPLICATION_NAME, DEFAULT_PUBLISHER_NAME);
            return path;
        }

        public static string GetCommunicationFolder()
        {
            string path = GetApplicationDirectory(DEFAULT_COMMUNICATION_FOLDER_NAME, DEFAULT_APPLICATION_NAME, DEFAULT_PUBLISHER_NAME);
            return path;
        }

        /// <summary>
        /// Resolves to
        /// &lt;CommonApplicationData&gt;\&lt;publisher&gt;\&lt;application&gt;\&lt;targetFolder&gt;,
        /// creating each missing level on the way.
        /// </summary>
        private static string GetApplicationDirectory(string targetFolder, string applicationName = DEFAULT_APPLICATION_NAME, string publisherName = DEFAULT_PUBLISHER_NAME)
        {
            string folderPath = GetApplicationDataFolder(applicationName, publisherName);
            string filepath = Path.Combine(folderPath, targetFolder);
            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
                // Access is changed only when this call creates the folder; folders that already
                // exist are left as they are.
                GlobalConfigurations.MakeDirectoryAccessibleToEveryone(filepath, out Exception exception);
            }
            return filepath;
        }

        private static string GetApplicationDataFolder(string applicationName = DEFAULT_APPLICATION_NAME, string publisherName = DEFAULT_PUBLISHER_NAME)
        {
            string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string filepath = Path.Combine(localAppDataPath, publisherName, applicationName);
            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
                GlobalConfigurations.MakeDirectoryAccessibleToEveryone(filepath, out Exception exception);
            }
            return filepath;
        }

        /// <summary>
        /// Serializes the whole Log to JSON and writes it to a new GUID-named file, so messages
        /// never overwrite one another. A destination outside the four known values returns false
        /// without writing anything.
        /// </summary>
        bool SendMessage(Log log, Destination destination)
        {
            string contents = JsonConvert.SerializeObject(log);
            if (string.IsNullOrWhiteSpace(contents))
                return false;

            string communicationFolder = GetCommunicationFolder();

            string destinationFolderName;
            if (destination == Destination.ANALYTICS) destinationFolderName = "ANALYTICS";
            else if (destination == Destination.SERVICE) destinationFolderName = "SERVICE";
            else if (destination == Destination.LAUNCHER) destinationFolderName = "LAUNCHER";
            else if (destination == Destination.FACILITY_MODE_CONFIRMATION) destinationFolderName = "FACILITY_MODE_CONFIRMATION";
            else return false;

            string destinationFolder = Path.Combine(communicationFolder, destinationFolderName);

            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
                GlobalConfigurations.MakeDirectoryAccessibleToEveryone(destinationFolder, out Exception exception);
            }

            string filename = Path.Combine(destinationFolder, $"{Guid.NewGuid().ToString()}.log");
            File.WriteAllText(filename, contents);
            GlobalConfigurations.MakeFileAccessibleToEveryone(filename, out Exception ex);
            return true;
        }

        bool SendMessage(string contents, LogType logType, Destination destination)
        {
            // Date is taken at send time, so it can differ slightly from the timestamp written to
            // the log file just before.
            Log log = new Log { Contents = contents, Date = DateTime.Now, Type = logType };
            return SendMessage(log, destination);
        }

    }
}
