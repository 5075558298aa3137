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
        /// <summary>
        /// FileProcessor's failure step for a submission whose file is at "uploadedFile"; runs in
        /// the domain made below and hands back the submission's status and file path.
        /// </summary>
        private static void FinalizeFailedSubmission()
        {
            var domain = AppDomain.CurrentDomain;
            var submission = new ReportSubmission { Facility = "Test facility", HFRCode = "100000-1", FilePath = (string)domain.GetData("uploadedFile"), FileStatus = "Processing" };
            var processor = new FileProcessor();
            typeof(FileProcessor).GetField("submission", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(processor, submission);
            typeof(FileProcessor).GetMethod("FinalizeFileProcessingFailure", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(processor, null);
            domain.SetData("fileStatus", submission.FileStatus);
            domain.SetData("filePath", submission.FilePath);
        }

        // A submission that fails is closed by FileProcessor's failure step: its file goes to the
        // folder named by reportFailureProcessingFolder, a name already taken there gets _1, _2,
        // ... and the submission then points at the moved file. The step runs in a domain of its
        // own: on Mono, System.Web's HttpUtility (013's ServerRequest, tested elsewhere) swaps the
        // test domain's configuration for an empty web one.
        [Fact]
        public void FailedFileIsMovedToFailureFolderUnderFreeName()
        {
            var domain = AppDomain.CreateDomain("JalvaLin", null, AppDomain.CurrentDomain.SetupInformation);
            string failureFolder = null;
            string uploadFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string baseName = Guid.NewGuid().ToString();
            try
            {
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("failureFolder", ConfigurationManager.AppSettings["reportFailureProcessingFolder"]));
                failureFolder = (string)domain.GetData("failureFolder");
                Directory.CreateDirectory(failureFolder);
                Directory.CreateDirectory(uploadFolder);
                File.WriteAllText(Path.Combine(failureFolder, baseName + ".zip"), "earlier");
                File.WriteAllText(Path.Combine(failureFolder, baseName + "_1.zip"), "earlier");
                string uploadedFile = Path.Combine(uploadFolder, baseName + ".zip");
                File.WriteAllText(uploadedFile, "current");

                domain.SetData("uploadedFile", uploadedFile);
                domain.DoCallBack(FinalizeFailedSubmission);

                string expectedPath = Path.Combine(failureFolder, baseName + "_2.zip");
                Assert.Equal("Failed", domain.GetData("fileStatus"));
                Assert.Equal(expectedPath, domain.GetData("filePath"));
                Assert.Equal("current", File.ReadAllText(expectedPath));
                Assert.False(File.Exists(uploadedFile));
            }
            finally
            {
                AppDomain.Unload(domain);
                if (failureFolder != null)
                    foreach (string file in Directory.GetFiles(failureFolder, baseName + "*"))
                        File.Delete(file);
                if (Directory.Exists(uploadFolder))
                    Directory.Delete(uploadFolder, true);
            }
        }
    }
}
