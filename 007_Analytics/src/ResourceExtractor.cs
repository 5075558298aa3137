/*
 * Unpacks bundled resources into the user's profile folder. ExtractResources first writes the
 * embedded 7za.exe beside the application and the duft_resources.7z archive into the profile
 * folder, skipping any file already present. It then runs 7za to extract that archive and, if the
 * first pass produced a nested portable-venv.7z, extracts that too. Each archive is deleted once
 * it has been unpacked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DAC.Resources.Properties;

namespace Analytics
{
    public class ResourceExtractor : IResourceExtractor
    {
        private static readonly string SevenZipExecutablePath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7zip", "7za.exe");

        /// <summary>
        /// Path.Combine with one argument returns it unchanged, so this is just the user profile
        /// folder.
        /// </summary>
        private static readonly string ExtractionDirectoryPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

        public async Task ExtractResources()
        {
            await EnsureFilesExistFromResources();
            await PrepareDUFTResources();
        }

        private async Task EnsureFilesExistFromResources()
        {
            string directory = Path.GetDirectoryName(SevenZipExecutablePath);
            // WriteAllBytes does not create missing directories, so the 7zip folder must be
            // created before the executable is written.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            await ExtractFileFromResource(Resources._7za, SevenZipExecutablePath, "7za.exe");

            await ExtractFileFromResource(Resources.duft_resources,
                Path.Combine(ExtractionDirectoryPath, "duft_resources.7z"), "duft_resources.7z");
        }

        private async Task ExtractFileFromResource(byte[] resourceBytes, string filePath, string fileName)
        {
            // An existing file is left as it is and is never replaced; errors while writing the
            // file or setting its attributes are caught and ignored.
            if (File.Exists(filePath)) return;

            try
            {
                File.WriteAllBytes(filePath, resourceBytes);
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
            catch (Exception)
            {
            }
        }

        private async Task PrepareDUFTResources()
        {
            // Create the full path for the archive
            string archivePath = Path.Combine(ExtractionDirectoryPath, "duft_resources.7z");

            // Call ExtractResource with both the archive path and the destination directory
            await ExtractAndProcessResource(archivePath, ExtractionDirectoryPath);
        }

        public async Task ExtractAndProcessResource(string archivePath, string destinationPath)
        {
            // Check if the archive exists
            if (!File.Exists(archivePath))
            {
                return; // Exit if the file does not exist
            }

            // Combine archive extraction and portable environment extraction
            await ExtractArchive(archivePath, destinationPath);
            // The nested archive is looked up only after the outer extraction, because that step
            // is what puts it on disk.
            await ExtractPortableEnvironment(destinationPath);

            // Delete the original archive after extraction
            DeleteFileIfExists(archivePath);
        }

        private async Task ExtractArchive(string archivePath, string destinationPath)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = SevenZipExecutablePath,
                    Arguments = $"x \"{archivePath}\" -o\"{destinationPath}\" -y",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            try
            {
                process.Start();
                Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
                Task<string> errorTask = process.StandardError.ReadToEndAsync();
                // Both streams are already being read before the wait starts, so a full pipe
                // cannot stall 7za while WaitForExit blocks.
                await Task.Run(() => process.WaitForExit());
                await outputTask;
                string error = await errorTask;
            }
            finally
            {
                process.Dispose();
            }
        }

        private async Task ExtractPortableEnvironment(string destinationPath)
        {
            // Example: with destinationPath C:\Users\x this resolves to
            // C:\Users\x\duft_resources\duft-server\portable-venv.7z, and its contents are
            // extracted back into C:\Users\x.
            string portableVenvArchivePath = Path.Combine(destinationPath, "duft_resources", "duft-server",
                "portable-venv.7z");

            if (File.Exists(portableVenvArchivePath))
            {
                await ExtractArchive(portableVenvArchivePath, destinationPath);
                DeleteFileIfExists(portableVenvArchivePath);
            }
        }

        private void DeleteFileIfExists(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
