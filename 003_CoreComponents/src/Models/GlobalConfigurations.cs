using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using CoreComponents.Logging;
using Newtonsoft.Json;

namespace CoreComponents.Models
{
    /// <summary>
    /// The settings every DAC program shares. Default is read once from GlobalConfigurations.json:
    /// the copy in GlobalConfigurationsFolder (this machine's ProgramData Config folder) when there
    /// is one, else the default copy shipped in DefaultGlobalConfigurationsFolder (the Config folder
    /// beside the program). Set both folders before the first read of Default.
    /// </summary>
    public class GlobalConfigurations
    {
        public const string FILENAME = "GlobalConfigurations.json";
        private const string CONFIG_FOLDER = "Config";

        private static GlobalConfigurations _Default;

        public static string DefaultGlobalConfigurationsFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FOLDER);

        public static string GlobalConfigurationsFolder { get; set; }

        /// <summary>
        /// Null when neither folder holds the file.
        /// </summary>
        public static GlobalConfigurations Default
        {
            get
            {
                if (_Default == null)
                    _Default = Load(GlobalConfigurationsFolder) ?? Load(DefaultGlobalConfigurationsFolder);
                return _Default;
            }
        }

        /// <summary>Base address of the remote DAC web server, without a trailing slash.</summary>
        public string RemoteServerAddress { get; set; }

        /// <summary>Name of the DAC web application on the remote server.</summary>
        public string RemoteApplicationName { get; set; }

        /// <summary>Address the queries and updates are fetched from.</summary>
        public string HomeAddress { get; set; }

        /// <summary>Address of the TELBEZO2 web API, with {0} where the host goes.</summary>
        public string TELBEZO2WebApiAddress { get; set; }

        /// <summary>Host of the TELBEZO2 web API when none is given.</summary>
        public string TELBEZO2WebApiHost { get; set; }

        /// <summary>Address asked before report generation: a 2xx answer means this machine is online.</summary>
        public string InternetCheckAddress { get; set; }

        public int ConcurrentConnectionLimit { get; set; } = 2;

        public string ActiveUserAgent { get; set; }

        public string BuildConfigurationVersion { get; set; }

        public string ApplicationInstanceId { get; set; }

        public DateTime? ApplicationInstanceCreationDate { get; set; }

        public string ApplicationInstanceCreationVersion { get; set; }

        public List<FacilityModeConfiguration> FacilityModeConfigurations { get; set; } = new List<FacilityModeConfiguration>();

        public List<NonFacilityModeConfiguration> NonFacilityModeConfigurations { get; set; } = new List<NonFacilityModeConfiguration>();

        public string GetTELBEZO2_Web_Api_Address(string ip)
        {
            return string.Format(TELBEZO2WebApiAddress, string.IsNullOrWhiteSpace(ip) ? TELBEZO2WebApiHost : ip);
        }

        private static GlobalConfigurations Load(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
                return null;

            string filename = Path.Combine(folder, FILENAME);
            if (!File.Exists(filename))
                return null;

            return JsonConvert.DeserializeObject<GlobalConfigurations>(File.ReadAllText(filename));
        }

        public static string ExceptionDetails(Exception ex, bool detailed)
        {
            return ex.ExceptionDetails(detailed);
        }

        public static bool MakeDirectoryAccessibleToEveryone(string directory, out Exception error)
        {
            error = null;
            try
            {
                SecurityIdentifier s = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                DirectorySecurity ds = Directory.GetAccessControl(directory);
                FileSystemAccessRule fsar = new FileSystemAccessRule(s, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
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

        public static bool MakeFileAccessibleToEveryone(string filename, out Exception error)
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
            catch (Exception e)
            {
                error = e;
                return false;
            }
        }
    }
}
