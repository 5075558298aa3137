/*
 * Builds an update package from two build folders. GenerateDifferential lists every file under the
 * latest build's Release folder and keeps the files that are missing from, or differ in, the
 * previous build's Release folder. It copies them into a folder named after the previous build's
 * last path segment, zips that folder and deletes it, then removes zip files left in the previous
 * build folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DataModels.Security;

namespace UIComponents.HelperClasses
{
    public class UpdateConfigurationGenerator
    {
        string _latestPath;
        string _previousVersionPath;
        public UpdateConfigurationGenerator(string latestPath, string previousVersionPath)
        {
            _latestPath = latestPath;
            _previousVersionPath = previousVersionPath;
        }

        /// <summary>
        /// Recurses into every subfolder and returns full paths, listing each folder's files before
        /// those of its subfolders.
        /// </summary>
        List<string> GetAllFileNamesInADirectory(string directoryName)
        {
            List<string> fileNames = new List<string>();
            foreach (string fileName in Directory.GetFiles(directoryName))
                fileNames.Add(fileName);

            foreach (string subDir in Directory.GetDirectories(directoryName))
                fileNames.AddRange(GetAllFileNamesInADirectory(subDir));
            return fileNames;
        }

        bool IsFileNewOrChanged(string fileNameInLatestPath, string fileNameInPreviousPath)
        {
            // A file that is absent on either side counts as new.
            if (!File.Exists(fileNameInLatestPath) || !File.Exists(fileNameInPreviousPath))
                return true;

            byte[] fileNameInLatestPathContent = File.ReadAllBytes(fileNameInLatestPath);
            byte[] fileNameInPreviousPathContent = File.ReadAllBytes(fileNameInPreviousPath);

            // Two files count as equal only when the hex strings of their
            // DataTransformation.SHA256 results match.
            if (!File.Exists(fileNameInLatestPath) || BitConverter.ToString(DataTransformation.SHA256(fileNameInLatestPathContent)) != BitConverter.ToString(DataTransformation.SHA256(fileNameInPreviousPathContent)))
                return true;
            return false;
        }

        List<string> GetChangedFiles()
        {
            string lastPath = Path.Combine(_latestPath, "Release\\");
            List<string> fileNames = GetAllFileNamesInADirectory(lastPath);
            List<string> changedFiles = new List<string>();
            foreach(string fileName in fileNames)
            {
                // Example: with latest "builds\v2" and previous "builds\v1",
                // "builds\v2\Release\bin\a.dll" becomes "bin\a.dll" and is compared with
                // "builds\v1\Release\bin\a.dll".
                string fileNameWithoutPath = fileName.Replace(lastPath, string.Empty);
                string previousVersionPath = Path.Combine(_previousVersionPath, "Release", fileNameWithoutPath);
                // Any file whose path contains CTCA_Updator is packaged even when it is unchanged.
                if (IsFileNewOrChanged(fileName, previousVersionPath) || fileName.Contains("CTCA_Updator"))
                {
                    changedFiles.Add(fileName);
                }
            }
            return changedFiles;
        }

        string CopyChangedFilesIntoIncrementalFolder(List<string> changedFiles)
        {
            // With previous path "builds\v1", the package folder is "builds\v2\v1", which holds
            // the changed files under their Release-relative paths.
            string lastFolderName = _previousVersionPath.Substring(_previousVersionPath.LastIndexOf(@"\") + 1);
            string latestUpdateIncrementFolder = Path.Combine(_latestPath, lastFolderName);
            if (!Directory.Exists(latestUpdateIncrementFolder))
                Directory.CreateDirectory(latestUpdateIncrementFolder);

            foreach(string fileName in changedFiles)
            {
                string shortFileName = fileName.Replace(Path.Combine(_latestPath, "Release\\"), string.Empty);
                string destinationPath = Path.Combine(latestUpdateIncrementFolder, shortFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                // Creating each target's parent folder keeps nested paths intact; existing copies
                // are overwritten.
                File.Copy(fileName, destinationPath, true);
            }

            return latestUpdateIncrementFolder;
        }

        void CompressIncrementalFolder(string newUpdateIncrementFolder)
        {
            // ZipFile.CreateFromDirectory throws if the .zip already exists, so a rerun needs the
            // earlier "builds\v2\v1.zip" removed first.
            System.IO.Compression.ZipFile.CreateFromDirectory(newUpdateIncrementFolder, newUpdateIncrementFolder + ".zip");
            Directory.Delete(newUpdateIncrementFolder, true);
        }

        void DeleteIncrementalFilesInTheOldBuildVersionFolder()
        {
            // Deletes only the zip files directly inside the previous build folder; the new
            // package sits under the latest path.
            List<string> zipFiles = Directory.GetFiles(_previousVersionPath).Where(a => a.EndsWith(".zip")).ToList();
            foreach (string fileName in zipFiles)
                File.Delete(fileName);
        }

        public void GenerateDifferential()
        {
            List<string> changedFiles = GetChangedFiles();
            string newUpdateIncrementFolder = CopyChangedFilesIntoIncrementalFolder(changedFiles);
            CompressIncrementalFolder(newUpdateIncrementFolder);
            DeleteIncrementalFilesInTheOldBuildVersionFolder();

        }
        
    }
}
