/*
 * Starts a Windows service that runs the analytics service with the default global configurations.
 * Main first builds a per-machine folder tree of the form common application
 * data\publisher\application with Config, Logs and Data subfolders. Each folder it creates is
 * opened to the Everyone group. It then deletes temp files recorded by an earlier run and calls
 * ServiceBase.Run, which blocks until the service stops, and finally records the current temp-file
 * list. The static folder paths set in Main must be set before any logging or temp-file handling,
 * because those methods read them.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Security;
using System.ServiceProcess;
using UIComponents.HelperClasses;
using CoreComponents;
using CoreComponents.Models;
using Analytics.Service;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace CompanionService
{
    static class Program
    {
        /// <summary>
        /// Subfolder names placed under the publisher/application folder in common application
        /// data.
        /// </summary>
        private const string CONFIG_FOLDER = "Config";
        private const string DATA_FOLDER = "Data";
        private const string LOGS_FOLDER = "Logs";
        const string DEFAULT_APPLICATION_NAME = "DAC";
        const string DEFAULT_PUBLISHER_NAME = "ZENMELIX";

        private const string VERBOSE = "-verbose";
        private const string DEBUG = "-debug";
        internal const string SERVICE_NAME = "Data Analysis Companion";

        /// <summary>
        /// Config folder beside the executable, as opposed to globalConfigurationsFolder under
        /// common application data; both are handed to GlobalConfigurations.
        /// </summary>
        static string defaultGlobalConfigurationsFolder;
        static string globalConfigurationsFolder;
        static string logsFolder;
        static string dataFolder;

        static List<string> coreLibraries;

        /// <summary>
        /// Stays null until Main has finished cleaning up the previous run; SaveTempFiles checks
        /// for null.
        /// </summary>
        static List<string> tmpFiles;

        static bool debuggingMode = true;

        /// <summary>
        /// Lives in the Logs folder. Until Main sets it, FileInfo throws on null inside
        /// LogInitialization, the catch swallows it, and nothing is logged.
        /// </summary>
        static string initializationFilename;
        static string resetFilename;

        /// <summary>
        /// Holds temp file paths, one per line, kept in the Data folder from one run to the next.
        /// </summary>
        private const string TEMP_FILES_INFO_FILENAME = "CompanionAppTempFiles.ini";
        private const string INITIALIZATION_FILENAME = "Initialization.ini";

        const int CORE_ASSEMBLY_MAGIC_NUMBER = 14091992;

        private static void Main()
        {
            // A Windows service does not start with the executable's folder as its working
            // directory, so it is set here. Without this, the Environment.CurrentDirectory on the
            // next line would not point beside the executable.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            defaultGlobalConfigurationsFolder = Path.Combine(Environment.CurrentDirectory, CONFIG_FOLDER);

            // Order matters: logsFolder must exist before initializationFilename is built from it,
            // and dataFolder must be set before DeletePreviousTempFiles reads the list from it.
            globalConfigurationsFolder = GetApplicationDirectory(CONFIG_FOLDER);
            logsFolder = GetApplicationDirectory(LOGS_FOLDER);
            initializationFilename = Path.Combine(logsFolder, INITIALIZATION_FILENAME);
            dataFolder = GetApplicationDirectory(DATA_FOLDER);

            // The list file is only read here, not removed. It stays until SaveTempFiles
            // overwrites it, and paths already gone are skipped by the File.Exists check.
            DeletePreviousTempFiles();
            tmpFiles = new List<string>();

            RunApplication();
        }

        /// <summary>
        /// Writes one path per line and replaces any earlier list. A null or empty list returns
        /// early, so the previous file is left as it is.
        /// </summary>
        private static void SaveTempFiles()
        {
            if (tmpFiles == null) return;
            if (tmpFiles.Count == 0) return;

            StringBuilder sb = new StringBuilder();
            foreach (var f in tmpFiles)
            {
                sb.AppendLine(f);
            }

            string filename = Path.Combine(dataFolder, TEMP_FILES_INFO_FILENAME);
            if (File.Exists(filename)) File.Delete(filename);
            File.WriteAllText(filename, sb.ToString());
        }

        /// <summary>
        /// Compares the file owner's SID with the process user and with the identity's default
        /// owner SID for new objects. Any failure, such as a missing file or denied access, returns
        /// false, which makes the caller skip cleanup.
        /// </summary>
        private static bool IsOwnedByServiceAccount(string filename)
        {
            try
            {
                FileSecurity fs = File.GetAccessControl(filename);
                SecurityIdentifier owner = fs.GetOwner(typeof(SecurityIdentifier)) as SecurityIdentifier;
                if (owner == null) return false;

                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return owner.Equals(identity.User) || owner.Equals(identity.Owner);
                }
            }
            catch
            {
                return false;
            }
        }

        private static void DeletePreviousTempFiles()
        {
            string filename = Path.Combine(dataFolder, TEMP_FILES_INFO_FILENAME);
            // The Data folder grants Everyone full control, so the list is acted on only when the
            // current account owns it.
            if (File.Exists(filename) && IsOwnedByServiceAccount(filename))
            {
                foreach(string line in File.ReadLines(filename))
                {
                    // Each deletion is isolated, so a locked or malformed path does not stop the
                    // remaining entries.
                    try
                    {
                        if (File.Exists(line)) File.Delete(line);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the path from CommonApplicationData, then publisher, then application name. The
        /// Everyone rule is added only when this call creates the folder; an existing folder keeps
        /// its ACL.
        /// </summary>
        private static string GetApplicationDataFolder(string applicationName = DEFAULT_APPLICATION_NAME, string publisherName = DEFAULT_PUBLISHER_NAME)
        {
            string programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            string defaultPath = Path.Combine(programDataFolder, publisherName, applicationName);
            if (!Directory.Exists(defaultPath))
            {
                Directory.CreateDirectory(defaultPath);
                MakeDirectoryAccessibleToEveryone(defaultPath);
            }

            return defaultPath;
        }

        /// <summary>
        /// Ensures the parent application folder first, then the named subfolder; for example
        /// "Logs" gives ...\publisher\application\Logs.
        /// </summary>
        private static string GetApplicationDirectory(string targetFolder, string applicationName = DEFAULT_APPLICATION_NAME, string publisherName = DEFAULT_PUBLISHER_NAME)
        {
            string appFolder = GetApplicationDataFolder(applicationName, publisherName);
            
            string defaultPath = Path.Combine(appFolder, targetFolder);
            if (!Directory.Exists(defaultPath))
            {
                Directory.CreateDirectory(defaultPath);
                MakeDirectoryAccessibleToEveryone(defaultPath);
            }

            return defaultPath;
        }

        /// <summary>
        /// Discards the error; none of the shown callers check the result.
        /// </summary>
        private static bool MakeDirectoryAccessibleToEveryone(string directory)
        {
            return MakeDirectoryAccessibleToEveryone(directory, out Exception error);
        }

        private static bool MakeDirectoryAccessibleToEveryone(string directory, out Exception error)
        {
            error = null;
            try
            {
                // WorldSid is the Everyone group.
                SecurityIdentifier s = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                DirectorySecurity ds = Directory.GetAccessControl(directory);
                // InheritanceFlags.None limits the rule to this directory, so files and subfolders
                // created inside do not receive it. That is why subfolders and new log files each
                // get their own rule.
                FileSystemAccessRule fsar = new FileSystemAccessRule(s, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
                // AddAccessRule merges with the existing rules instead of replacing them.
                ds.AddAccessRule(fsar);
                Directory.SetAccessControl(directory, ds);

                return true;
            }
            catch (Exception e)
            {
                error = e;
                return false;
            }
        }

        /// <summary>
        /// File counterpart of the directory method, applied once to log files when they are first
        /// created.
        /// </summary>
        private static bool MakeFileAccessibleToEveryone(string filename, out Exception error)
        {
            error = null;
            try
            {
                SecurityIdentifier s = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                FileSecurity fs = File.GetAccessControl(filename);
                FileSystemAccessRule fsar = new FileSystemAccessRule(s, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
                fs.AddAccessRule(fsar);
                File.SetAccessControl(filename, fs);

                return true;
            }
            catch(Exception e)
            {
                error = e;
                return false;
            }
        }

        /// <summary>
        /// Writes the input data to the selected log.
        /// It verifies the file exists, and creates it if needed.
        /// After writing the data, closes the file. 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="logFilename"></param>
        /// <param name="append"></param>
        private static void Log(string log, string logFilename, bool append)
        {
            try
            {
                // When not appending, the old file is removed so the entry starts a fresh file.
                if (!append && File.Exists(logFilename))
                {
                    File.Delete(logFilename);
                }

                StreamWriter writer;
                FileInfo f = new FileInfo(logFilename);
                // An existing file is appended to and keeps its ACL. A new file gets the Everyone
                // rule while the writer is still open.
                if (f.Exists)
                {
                    writer = File.AppendText(logFilename);
                }
                else
                {
                    writer = File.CreateText(logFilename);
                    MakeFileAccessibleToEveryone(logFilename, out Exception error);
                }

                // Each entry is a millisecond timestamp line followed by the log text.
                string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}]";
                writer.WriteLine(line);
                writer.WriteLine(log);

                writer.Flush();
                writer.Close();
                writer.Dispose();

            }
            catch (UnauthorizedAccessException ex)
            {
            }
            catch (ArgumentNullException ex)
            {
            }
            catch (ArgumentException ex)
            {
            }
            catch (System.IO.PathTooLongException ex)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing directory is created and the write retried once through recursion. If
                // the directory still does not exist, the entry is dropped, which prevents endless
                // recursion.
                FileInfo fileInfo = new FileInfo(logFilename);
                DirectoryInfo directoryInfo = fileInfo.Directory;
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                    if (directoryInfo.Exists)
                    {
                        Log(log, logFilename, append);
                    }
                }
            }
            catch (System.NotSupportedException)
            {
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The configuration folders are assigned to GlobalConfigurations before
        /// GetApplicationConfiguration reads GlobalConfigurations.Default.
        /// </summary>
        private static void RunApplication()
        {
            LogInitialization("Running Application");
            GlobalConfigurations.DefaultGlobalConfigurationsFolder = defaultGlobalConfigurationsFolder;
            GlobalConfigurations.GlobalConfigurationsFolder = globalConfigurationsFolder;
            RunApplication(GetApplicationConfiguration());
            // Runs only after ServiceBase.Run returns, that is, after the service has stopped.
            SaveTempFiles();
        }

        private static void RunApplication(GlobalConfigurations globalConfigurations)
        {
            LogInitialization("Running main application");

            // A null configuration is only logged; the service is still constructed with it.
            if (globalConfigurations == null) { LogInitialization("Global Configurations are null"); }
            try
            {
                
                ServiceBase.Run(new ServiceBase[] { new global::Analytics.Service.Service(globalConfigurations) });
            }
            catch (Exception e)
            {
                // Exceptions thrown while constructing or running the service end up in the
                // initialization log, without the exception type.
                LogInitialization(GenericTools.ExceptionDetails(e, includeExceptionType: false));
            }
        }

        private static GlobalConfigurations GetApplicationConfiguration()
        {
            return GlobalConfigurations.Default;
        }

        /// <summary>
        /// Appends one line per call in the sortable "s" format: date, T, time to the second, then
        /// ": " and the text. All failures are swallowed so that startup logging never throws.
        /// </summary>
        private static void LogInitialization(string log)
        {
            try
            {
                string message = DateTime.Now.ToString("s") + ": " + log + Environment.NewLine;

                FileInfo f = new FileInfo(initializationFilename);
                // Recreates the Logs folder if it was removed after startup.
                if (Directory.Exists(f.Directory.FullName) == false)
                {
                    Directory.CreateDirectory(f.Directory.FullName);
                    MakeDirectoryAccessibleToEveryone(f.Directory.FullName);
                }

                if (File.Exists(initializationFilename))
                {
                    File.AppendAllText(initializationFilename, message);
                }
                else
                {
                    File.WriteAllText(initializationFilename, message);
                    // Only a newly created file gets the Everyone rule; later appends leave its
                    // ACL unchanged.
                    MakeFileAccessibleToEveryone(initializationFilename, out Exception error);
                }
            }
            catch
            {
            }
        }
    }
}
