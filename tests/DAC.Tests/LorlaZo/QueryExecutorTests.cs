/*
 * Runs the query helper as a separate process with one argument describing an Access query. It
 * then inspects the folder named by the model's ResultDirectory: exactly one error file mentioning
 * OleDb must be there, and no schema file. The finally block removes that folder whether or not
 * the asserts pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LorlaZo.Models;
using Newtonsoft.Json;
using Xunit;

namespace DAC.Tests.LorlaZo
{
    public class QueryExecutorTests
    {
        // Starts the helper the way 013's TELBEZO_A_SqlCommand.ExecuteReader does: the exe from
        // the own folder, one base64 JSON argument, then the result folder is read. OleDb throws
        // under Mono, so the helper must report that through its <guid>error.txt.
        [Fact]
        public void QueryForAnAccessFileLeavesErrorFileInResultDirectory()
        {
            var executionContextInformation = new ExecutionContextInformation
            {
                CommandText = "select * from tblpatients where id = ?",
                FilePath = Path.Combine(Path.GetTempPath(), "facility.mdb")
            };
            executionContextInformation.CommandParameters.Add(new CommandParameter {ParameterName = "id", Value = 1});
            // The model is serialized to JSON, then to UTF-8, then to base64. The base64 alphabet
            // has no spaces or quotes, so the command text and path travel as one command-line
            // argument.
            var parameterString = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(executionContextInformation)));
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CTCA_32_Bit_ApplicationQueryExecutor.exe"),
                    Arguments = parameterString,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
            try
            {
                process.Start();
                // WaitForExit returns false if the helper is still running after 60 seconds, which
                // fails the test instead of hanging it.
                Assert.True(process.WaitForExit(60000));
                var errorFiles = Directory.GetFiles(executionContextInformation.ResultDirectory, "*error.txt");
                Assert.Single(errorFiles);
                Assert.Contains("OleDb", File.ReadAllText(errorFiles[0]));
                // A file ending in "schema" would mean the helper produced a result despite the
                // error.
                Assert.Empty(Directory.GetFiles(executionContextInformation.ResultDirectory, "*schema"));
            }
            finally
            {
                // The helper may have failed before creating the folder; the recursive delete also
                // removes the files inside it.
                if (Directory.Exists(executionContextInformation.ResultDirectory))
                    Directory.Delete(executionContextInformation.ResultDirectory, true);
            }
        }
    }
}
