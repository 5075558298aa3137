using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using DataModels.Models.Reporting;
using JalvaLin.Services;
using Xunit;

namespace DAC.Tests.JalvaLin
{
    public class FileProcessorTests
    {
        // A submission that fails is closed by FileProcessor's failure step: its file goes to the
        // folder named by reportFailureProcessingFolder, a name already taken there gets _1, _2,
        // ... and the submission then points at the moved file.
        [Fact]
        public void FailedFileIsMovedToFailureFolderUnderFreeName()
        {
            string failureFolder = ConfigurationManager.AppSettings["reportFailureProcessingFolder"];
            if (failureFolder == null) throw new Exception("DIAG cfg=" + AppDomain.CurrentDomain.SetupInformation.ConfigurationFile + " entry=" + System.Reflection.Assembly.GetEntryAssembly() + " cwd=" + Environment.CurrentDirectory + " keys=" + ConfigurationManager.AppSettings.Count + " domain=" + AppDomain.CurrentDomain.FriendlyName);
            string uploadFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string baseName = Guid.NewGuid().ToString();
            Directory.CreateDirectory(failureFolder);
            Directory.CreateDirectory(uploadFolder);
            File.WriteAllText(Path.Combine(failureFolder, baseName + ".zip"), "earlier");
            File.WriteAllText(Path.Combine(failureFolder, baseName + "_1.zip"), "earlier");
            string uploadedFile = Path.Combine(uploadFolder, baseName + ".zip");
            File.WriteAllText(uploadedFile, "current");
            var submission = new ReportSubmission { Facility = "Test facility", HFRCode = "100000-1", FilePath = uploadedFile, FileStatus = "Processing" };
            try
            {
                var processor = new FileProcessor();
                typeof(FileProcessor).GetField("submission", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(processor, submission);
                typeof(FileProcessor).GetMethod("FinalizeFileProcessingFailure", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(processor, null);

                string expectedPath = Path.Combine(failureFolder, baseName + "_2.zip");
                Assert.Equal("Failed", submission.FileStatus);
                Assert.Equal(expectedPath, submission.FilePath);
                Assert.Equal("current", File.ReadAllText(expectedPath));
                Assert.False(File.Exists(uploadedFile));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(failureFolder, baseName + "*"))
                    File.Delete(file);
                Directory.Delete(uploadFolder, true);
            }
        }
    }
}
