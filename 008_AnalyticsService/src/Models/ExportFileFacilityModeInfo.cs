/*
 * Finds an installation folder by checking for two named .mde files and a single connections text
 * file, parses that file into a connection list, and wraps the result in a model that raises
 * property-change notifications. Assigning the connection list also picks out the connection whose
 * Status is "Active". The string overload can create an export subfolder under the searched folder
 * and change its permissions as a side effect. The Dataset overload always searches the fixed root
 * folder, and when a dataset is passed it also requires an active connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UIComponents.Models;

namespace Analytics.Service.Models
{
    public class ExportFileFacilityModeInfo : DataModels.ModelBase
    {
        public string TargetFolder { get; set; }

        public string TELBEZO2InstallationFolder { get; set; }

        List<TELBEZO2Connection> _TELBEZO2Connections;

        /// <summary>
        /// Setting the list also recomputes ActiveTELBEZO2Connection. SingleOrDefault throws when more
        /// than one connection has Status "Active", and a null list throws as well.
        /// </summary>
        public List<TELBEZO2Connection> TELBEZO2Connections {
            get { return _TELBEZO2Connections; }
            set {
                _TELBEZO2Connections = value;
                OnPropertyChanged("TELBEZO2Connections");
                // The notification for the list fires before the active connection is recomputed,
                // so a handler of the list change still sees the previous active connection.
                ActiveTELBEZO2Connection = _TELBEZO2Connections.SingleOrDefault(c => c.Status == "Active");
            }
        }

        TELBEZO2Connection _ActiveTELBEZO2Connection;

        public TELBEZO2Connection ActiveTELBEZO2Connection {
            get { return _ActiveTELBEZO2Connection; }
            // Private, so the active connection only changes through the list setter and stays in
            // step with the current list.
            private set {
                _ActiveTELBEZO2Connection = value;
                OnPropertyChanged("ActiveTELBEZO2Connection");
            }
        }

        const string TELBEZO_APP_FILENAME = "telbezoApp.mde";
        const string TELBEZO2_FILENAME = "telbezo2.mde";

        /// <summary>
        /// Returns null unless the folder exists, holds both telbezoApp.mde and telbezo2.mde (names
        /// compared case-insensitively) and exactly one MyConnsInfo.txt, and that file yields a
        /// non-null connection list.
        /// </summary>
        public static ExportFileFacilityModeInfo GetInfo(string searchFolder)
        {
            DirectoryInfo di = new DirectoryInfo(searchFolder);
            if (!di.Exists) {
                return null;
            }
            var mdeFiles = di.GetFiles("*.mde");
            // Fewer than two .mde files cannot contain both required names, so this returns early
            // before any name matching.
            if (mdeFiles.Length < 2) {
                return null;
            }
            var isTELBEZOApp = false;
            var isTELBEZO2 = false;
            // Other .mde files are ignored. The continue statements only skip the second
            // comparison once a name has matched.
            foreach (var mdeFile in mdeFiles) {
                if (mdeFile.Name.Equals(TELBEZO_APP_FILENAME, StringComparison.InvariantCultureIgnoreCase)) {
                    isTELBEZOApp = true;
                    continue;
                }
                if (mdeFile.Name.Equals(TELBEZO2_FILENAME, StringComparison.InvariantCultureIgnoreCase)) {
                    isTELBEZO2 = true;
                    continue;
                }
            }
            if (!isTELBEZOApp) {
                return null;
            }
            if (!isTELBEZO2) {
                return null;
            }
            var myConnsInfoFileName = "MyConnsInfo.txt";
            // Reuses the array variable to search for the connections text file. Both zero matches
            // and several matches are rejected.
            mdeFiles = di.GetFiles(myConnsInfoFileName);
            if (mdeFiles.Length != 1) {
                return null;
            }
            var myConnsInfoFile = mdeFiles[0];
            var TELBEZO2Connections = TELBEZO2Connection.GetTELBEZO2Connections(myConnsInfoFile.FullName);
            if (TELBEZO2Connections != null) {
                var exportDi = new DirectoryInfo("C:\\OBLAREX\\ExportTELBEZO2");
                var parentDirectoryOfExportDi = exportDi.Parent;
                // The export folder is created only when its parent is the searched folder,
                // compared by full path ignoring case, and only when it does not yet exist.
                // Searching any other folder never creates it.
                if (parentDirectoryOfExportDi != null && parentDirectoryOfExportDi.FullName.Equals(di.FullName, StringComparison.InvariantCultureIgnoreCase) && !exportDi.Exists) {
                    try {
                        exportDi.Create();
                        UIComponents.HelperClasses.GenericTools.MakeDirectoryAccessibleToEveryone(exportDi.FullName);
                    } catch {
                        //ignored
                    }
                }
                // TargetFolder keeps the argument exactly as passed, while the installation folder
                // holds the resolved full path.
                return new ExportFileFacilityModeInfo { TargetFolder = searchFolder, TELBEZO2InstallationFolder = di.FullName, TELBEZO2Connections = TELBEZO2Connections };
            }
            return null;
        }

        /// <summary>
        /// The dataset's contents are never read. It only decides whether a missing active
        /// connection turns the result into null. For example, with no "Active" connection, passing
        /// a dataset returns null, while passing null returns the info object.
        /// </summary>
        public static ExportFileFacilityModeInfo GetInfo(Dataset dataset = null)
        {
            var searchFolder = "C:\\OBLAREX";
            if (dataset == null) {
                return GetInfo(searchFolder);
            }
            var efmi = GetInfo(searchFolder);
            if (efmi == null) {
                return null;
            }
            if (efmi.ActiveTELBEZO2Connection == null) {
                return null;
            }
            return efmi;
        }
    }
}
