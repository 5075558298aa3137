using CoreComponents.Models;
using DAC.Resources.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using UIComponents.HelperClasses;

namespace CompanionApp
{
    public class Program
    {
        #region Constants

        private const string INITIALIZATION_FILENAME = "Initialization.ini";
        private const string CONFIG_FOLDER = "Config";
        private const string DATA_FOLDER = "Data";
        private const string LOGS_FOLDER = "Logs";

        private const string DEFAULT_APPLICATION_NAME = "DAC";
        private const string DEFAULT_PUBLISHER_NAME = "ZENMELIX";

        private const string VERBOSE = "-verbose";
        private const string DEBUG = "-debug";

        private const string DATA_TRANSFORMATION_LIBRARY = "DataModels.Security";
        private const string TEMP_FILES_INFO_FILENAME = "CompanionAppTempFiles.ini";

        private const int CORE_ASSEMBLY_MAGIC_NUMBER = 14091992;

        #endregion

        #region Variables

        private static string defaultGlobalConfigurationsFolder;
        private static string globalConfigurationsFolder;
        private static string logsFolder;
        private static string dataFolder;

        private static List<string> tmpFiles;
        private static string initializationFilename;
        private static string resetFilename;

        private static bool debuggingMode;
        private static Process process;

        #endregion

        #region Main Windows Functions

        /// <summary>
        /// Main Function
        /// </summary>
        /// <param name="args">Command Line Parameters</param>
        [STAThread]
        public static void Main(string[] args)
        {
            debuggingMode = IsDebuggingMode(args);
            // The handler is attached before the folders are resolved, so a failure there can
            // reach it while logsFolder is still null. tmpFiles is also still null at that point,
            // so SaveTempFiles does nothing.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Later lines resolve paths from Environment.CurrentDirectory, so this has to run
            // first. It makes the Config folder sit beside the executable rather than under
            // whatever folder the program was launched from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            defaultGlobalConfigurationsFolder = Path.Combine(Environment.CurrentDirectory, CONFIG_FOLDER);
            globalConfigurationsFolder = GetApplicationDirectory(CONFIG_FOLDER, DEFAULT_APPLICATION_NAME, DEFAULT_PUBLISHER_NAME);
            logsFolder = GetApplicationDirectory(LOGS_FOLDER, DEFAULT_APPLICATION_NAME, DEFAULT_PUBLISHER_NAME);
            dataFolder = GetApplicationDirectory(DATA_FOLDER, DEFAULT_APPLICATION_NAME, DEFAULT_PUBLISHER_NAME);
            initializationFilename = Path.Combine(logsFolder, INITIALIZATION_FILENAME);

            // This reads the listing kept in dataFolder, so it must come after dataFolder is set.
            // Only the listed files are removed. The listing itself stays until SaveTempFiles
            // writes a non-empty list over it.
            DeletePreviousTempFiles();
            tmpFiles = new List<string>();

            RunApplication();
        }

        #endregion
        #region Private Functions

        /// <summary>
        /// Returns whether or not the application has debugging options on
        /// </summary>
        /// <param name="args">Command Line Params</param>
        /// <returns>B* - Returns whether in debug mode or not</returns>
        private static bool IsDebuggingMode(IEnumerable<String> args)
        {
            if (args == null) return false;
            foreach (String arg in args)
            {
                // Either flag, in any letter case, turns on debugging, and the first match
                // returns.
                if (arg.Equals(DEBUG, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                else if (arg.Equals(VERBOSE, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called when an uknown error occurs
        /// </summary>
        /// <param name="sender">Sender - ignored</param>
        /// <param name="e">Unhandled Exception Arguments</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not derive from Exception. In that case nothing is shown or
            // logged, and only the temp-file list is saved.
            var ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                var details = GlobalConfigurations.ExceptionDetails(ex, true);
                var title = "An uhandled error occured";
                if (e.IsTerminating)
                {
                    title = "Program is shutting down: Unhandled fatal error has occured";
                }

                // The dialog blocks until it is dismissed, and the log entry is written only after
                // that.
                MessageBox.Show(details, title, MessageBoxButton.OK, MessageBoxImage.Error);

                var sb = new StringBuilder();
                sb.AppendLine(title); sb.AppendLine(details);
                GenericTools.Log(sb.ToString(), logsFolder, false);
            }

            // This runs whether or not a message was shown, so the files created so far are still
            // cleaned up on the next start.
            SaveTempFiles();
        }

        /// <summary>
        /// Saves the list of temporary files generated while the application was used. 
        /// </summary>
        private static void SaveTempFiles()
        {
            if (tmpFiles == null) return;
            // An empty list writes nothing, which leaves any earlier listing file in place.
            if (tmpFiles.Count == 0) return;

            var sb = new StringBuilder();
            foreach (var f in tmpFiles)
            {
                sb.AppendLine(f);
            }

            var fullPath = Path.Combine(dataFolder, TEMP_FILES_INFO_FILENAME);
            File.WriteAllText(fullPath, sb.ToString());
            Exception ex;
            // Granting Everyone access lets a later session under another account read and clean
            // up the listing. The result is ignored.
            MakeFileAccessibleToEveryone(fullPath, out ex);
        }

        /// <summary>
        /// Deletes filenames saved as temporary
        /// </summary>
        private static void DeletePreviousTempFiles()
        {
            var fullPath = Path.Combine(dataFolder, TEMP_FILES_INFO_FILENAME);
            if (File.Exists(fullPath))
            {
                // Each line is taken as a full path, and a blank line fails File.Exists. Errors
                // are swallowed one file at a time, so a locked or protected file does not stop
                // the rest from being deleted.
                foreach (var line in File.ReadLines(fullPath))
                {
                    try
                    {
                        if (File.Exists(line))
                        {
                            File.Delete(line);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Shows and instanciates the splash screen
        /// </summary>
        private static void ShowSplashScreen()
        {
            LogInitialization("Showing Splash Screen");

            // The image is loaded as a resource from the assembly that holds Resources. Passing
            // true lets it close itself once the application has loaded.
            var splash = new SplashScreen(System.Reflection.Assembly.GetAssembly(typeof(Resources)), "splashscreen.png");
            splash.Show(true);
        }

        /// <summary>
        /// Calculates sha1 hash
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns>S* - Hashed version of Tetext</returns>
        private static string SHA1(string text)
        {
            var buffer = Encoding.UTF8.GetBytes(text);
            var cryptoTransformSHA1 = new SHA1Managed();
            // This gives uppercase hex without separators. SHA-1's 20 bytes become "AB-CD-…" (59
            // chars) from BitConverter, then 40 chars once the dashes are removed.
            return BitConverter.ToString(Hash(buffer, cryptoTransformSHA1)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Calculates hash based on a hash algorithm
        /// </summary>
        /// <param name="contents">Contents of text</param>
        /// <param name="hashAlgorithm">Hash Algorithm (ex: SHA1, MD5, SHA256, etc.)</param>
        /// <returns>B[] - Returns the hashed bytes</returns>
        private static byte[] Hash(byte[] contents, HashAlgorithm hashAlgorithm)
        {
            return hashAlgorithm.ComputeHash(contents);
        }

        /// <summary>
        /// Gets the application data folder shared by all users
        /// ex: C:\ProgramData\<publisherName>\<appName>
        /// </summary>
        /// <param name="applicationName">Name of the Application</param>
        /// <param name="publisherName">Name of the Publisher</param>
        /// <returns>S* - Directory (not file path) on the common application data folder</returns>
        private static string GetApplicationDataFolder(string applicationName = DEFAULT_APPLICATION_NAME, string publisherName = DEFAULT_PUBLISHER_NAME)
        {
            // This resolves to the machine-wide application data folder, for example
            // C:\ProgramData\<publisher>\<application>.
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), publisherName, applicationName);
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
                // Permissions are only granted when the folder is first created. A folder that
                // already exists keeps whatever access it has.
                MakeDirectoryAccessibleToEveryone(dataFolder);
            }
            return dataFolder;
        }


        /// <summary>
        /// Gets a child directory of the application data folder shared by all users
        /// ex: C:\ProgramData\<publisherName>\<appName>\<targetFolder>
        /// </summary>
        /// <param name="targetFolder">Child Folder of the application data folder</param>
        /// <param name="applicationName">Name of the Application</param>
        /// <param name="publisherName">Name of the Publisher</param>
        /// <returns>S* - Directory (not file path) on the common application data folder</returns>
        private static string GetApplicationDirectory(string targetFolder, string applicationName = DEFAULT_APPLICATION_NAME, string publisherName = DEFAULT_PUBLISHER_NAME)
        {
            var folder = Path.Combine(GetApplicationDataFolder(applicationName, publisherName), targetFolder);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
                MakeDirectoryAccessibleToEveryone(folder);
            }
            return folder;
        }


        /// <summary>
        /// Makes a directory Accessible to EveryOne
        /// </summary>
        /// <param name="directory">Directory to modify Permissions</param>
        /// <returns>B* - Returns Success</returns>
        private static bool MakeDirectoryAccessibleToEveryone(string directory)
        {
            Exception ex;
            return MakeDirectoryAccessibleToEveryone(directory, out ex);
        }
        /// <summary>
        /// Makes a directory Accessible to EveryOne
        /// </summary>
        /// <param name="directory">Directory to modify Permissions</param>
        /// <param name="error">Error code, if any</param>
        /// <returns>B* - Returns Success</returns>
        private static bool MakeDirectoryAccessibleToEveryone(string directory, out Exception error)
        {
            error = null;
            try
            {
                var everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var dSecurity = Directory.GetAccessControl(directory);
                // InheritanceFlags.None limits the rule to this directory itself. Files created
                // inside it do not inherit it, which is why new files get their own rule through
                // MakeFileAccessibleToEveryone.
                var dAccessRule = new FileSystemAccessRule(everyoneSID, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
                dSecurity.AddAccessRule(dAccessRule);
                Directory.SetAccessControl(directory, dSecurity);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are returned, never thrown. Every caller in this class discards the
                // result, so a denied ACL change never stops startup.
                error = ex;
                return false;
            }
        }

        /// <summary>
        /// Makes a file Accessible to EveryOne
        /// </summary>
        /// <param name="filename">File to modify Permissions</param>
        /// <param name="error">Error code, if any</param>
        /// <returns>B* - Returns Success</returns>
        private static bool MakeFileAccessibleToEveryone(string filename, out Exception error)
        {
            error = null;
            try
            {
                var everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var dSecurity = File.GetAccessControl(filename);
                var dAccessRule = new FileSystemAccessRule(everyoneSID, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
                dSecurity.AddAccessRule(dAccessRule);
                File.SetAccessControl(filename, dSecurity);
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }
        }



        /// <summary>
        /// Log Operations to file, but does not throw an error if something bad happens (not critical)
        /// </summary>
        /// <param name="log">Log Text</param>
        /// <param name="logFilename">The Filename to save to</param>
        /// <param name="append">If true, the contents of the file will be appended otherwise the file will be replaced</param>
        private static void Log(string log, string logFilename, bool append)
        {
            try
            {
                // With append false, any existing file is deleted so that it holds only this
                // entry.
                if (!append && File.Exists(logFilename))
                {
                    File.Delete(logFilename);
                }

                StreamWriter w;
                var fileInfo = new FileInfo(logFilename);
                if (fileInfo.Exists)
                {
                    w = File.AppendText(logFilename);
                }
                else
                {
                    w = File.CreateText(logFilename);
                    Exception ex;
                    MakeFileAccessibleToEveryone(logFilename, out ex);
                }

                // The timestamp is in local time with milliseconds and goes on its own line above
                // the entry.
                var timeStamp = string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}]", DateTime.Now);
                w.WriteLine(timeStamp);
                w.WriteLine(log);
                w.Flush();
                w.Close();
                w.Dispose();
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (DirectoryNotFoundException)
            {
                //This means the directory does not exist!
                var file = new FileInfo(logFilename);
                // The parent folder is created and the write retried once, and only when the
                // folder now reports that it exists. A second failure finds the folder present, so
                // the recursion cannot repeat. An exception thrown by Create inside this handler
                // is not caught and reaches the caller.
                System.IO.DirectoryInfo directoryInfo = file.Directory;
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                    if (directoryInfo.Exists)
                    {
                        Log(log, logFilename, append);
                    }
                }
            }
            catch (NotSupportedException)
            {
            }
            catch (Exception)
            {
                //I won't report the error, for I don't want the application to be dependent on that simple operation.
            }
        }


        private static void ClearDatabasesFromOldDatabasources()
        {
            // When the data source file is missing, every file directly inside the SQL data folder
            // is deleted. Subfolders are not touched, and files that cannot be deleted are
            // skipped.
            var filename = GenericTools.GetAppDataSourceFilePath();
            if (!File.Exists(filename))
            {
                //remove all previous databases!
                var folder = GenericTools.GetAppSqlDataFolder();
                var files = Directory.GetFiles(folder);
                foreach (var f in files)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Wrap call to RunApplication()
        /// </summary>
        private static void RunApplication()
        {
            // The order matters here. The folders are set before GlobalConfigurations.Default is
            // read, the databases are cleared before the app starts, and SaveTempFiles runs only
            // after app.Run returns.
            LogInitialization("Running Application");

            // Both folders are assigned before GlobalConfigurations.Default is read inside
            // GetApplicationConfiguration. Keep this order if either call moves.
            GlobalConfigurations.DefaultGlobalConfigurationsFolder = defaultGlobalConfigurationsFolder;
            GlobalConfigurations.GlobalConfigurationsFolder = globalConfigurationsFolder;
            var appConfig = GetApplicationConfiguration();
            ShowSplashScreen();
            ClearDatabasesFromOldDatabasources();
            RunApplication(appConfig);
            SaveTempFiles();
        }

        /// <summary>
        /// Starts the Application according to the configurations given
        /// </summary>
        /// <param name="globalConfigurations">Global Abstract DAC Configurations</param>
        private static void RunApplication(GlobalConfigurations globalConfigurations)
        {
            LogInitialization("Running main application");

            // A null configuration is only logged. It is still passed to the app.
            if (globalConfigurations == null)
            {
                LogInitialization("Global Configurations are null");
            }

            var app = new Analytics.App(globalConfigurations);
            app.InitializeComponent();
            // Run blocks until the application shuts down, and only then does control return for
            // SaveTempFiles.
            app.Run();
        }

        /// <summary>
        /// Gets the configuration of the application
        /// </summary>
        /// <returns>G - Global Dac Configurations</returns>
        private static GlobalConfigurations GetApplicationConfiguration()
        {
            LogInitialization("Getting Application Configurations");

            return GlobalConfigurations.Default;
        }

        /// <summary>
        /// Logs initialization information
        /// </summary>
        /// <param name="log">Text to save</param>
        private static void LogInitialization(string log)
        {
            try
            {
                // The "s" format is sortable local time without an offset.
                var details = DateTime.Now.ToString("s") + ": " + log + Environment.NewLine;
                var fileInfo = new FileInfo(initializationFilename);
                // The folder is recreated if it was removed while the program ran. If
                // initializationFilename is still null, FileInfo throws and the catch below
                // swallows it, so logging never interrupts startup.
                if (!Directory.Exists(fileInfo.Directory.FullName))
                {
                    Directory.CreateDirectory(fileInfo.Directory.FullName);
                    MakeDirectoryAccessibleToEveryone(fileInfo.Directory.FullName);
                }

                if (File.Exists(initializationFilename))
                {
                    File.AppendAllText(initializationFilename, details);
                }
                else
                {
                    // Access is granted only when the file is first created. Appends keep the
                    // file's existing permissions.
                    File.WriteAllText(initializationFilename, details);
                    Exception ex;
                    MakeFileAccessibleToEveryone(initializationFilename, out ex);
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
