/*
 * Hands a table copy from a file source to a destination connection over to an external
 * executable. It uses the same Base64 JSON handoff as the connection class's out-of-process schema
 * read. The request carries the source file, select statement, destination table and column names.
 * The call blocks until the executable exits and raises any error file it left as an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using UIComponents.HelperClasses.Migration;

namespace UIComponents.HelperClasses.UI_DACService_Interaction.Extensions
{
    public static class DbConnectionExtensions
    {

        /// <summary>
        /// Schema collection name that ADO.NET GetSchema accepts for listing tables.
        /// </summary>
        public const string SCHEMA_TYPE_TABLES = "Tables";
        /// <summary>
        /// Perform Bulk Insert OLeDB
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="sourceSelectStatement"></param>
        /// <param name="databaseTable"></param>
        /// <param name="_connectionstring"></param>
        /// <param name="destinationConnectionString"></param>
        internal static void ExecuteSqlBulkCopy(this SqlBulkCopy connection, string sourceSelectStatement, DatabaseTable databaseTable, string _connectionstring, string destinationConnectionString)
        {
            // The executable receives the connection string without the ;legacyAccess marker, as
            // its file path.
            var source = _connectionstring.Replace(";legacyAccess", string.Empty);
            var currentContext = new LorlaZo.Models.ExecutionContextInformation()
            {

                BulkCopyTableName = databaseTable.TableName,
                DestinationConnectionString = destinationConnectionString,
                CommandText = sourceSelectStatement,
                FilePath = source,
                IsBulkCopy = true
            };

            // Only column names are sent, one mapping per column, in the order of
            // databaseTable.Columns.
            foreach (var item in databaseTable.Columns)
            {
                currentContext.DatabaseColumnMappings.Add(new LorlaZo.Models.DatabaseColumnMapping() { Name = item.Name });
            }


            var serializedText = Newtonsoft.Json.JsonConvert.SerializeObject(currentContext);
            var serializedTextBytes = Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedText));

            var exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CTCA_32_Bit_ApplicationQueryExecutor.exe");

            try
            {
                var process = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = exePath,
                        Arguments = serializedTextBytes,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    },

                    EnableRaisingEvents = true
                };

                process.Start();

                // Blocks with no timeout. The exit code is not read, so success is judged only by
                // the absence of a file ending in error.txt, and that file's text becomes the
                // exception message.
                process.WaitForExit();

                //read errors from file if they exists
                if (Directory.GetFiles(currentContext.ResultDirectory, "*error.txt").Any()) throw new Exception(File.ReadAllText(Directory.GetFiles(currentContext.ResultDirectory, "*error.txt")[0]));

            }
            catch
            {
                throw;
            }

        }

    }
}
