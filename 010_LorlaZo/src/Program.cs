/*
 * Runs one job per process. The first argument is Base64 of UTF-8 JSON for an
 * ExecutionContextInformation, and at most one operation runs: GetSchema wins over IsBulkCopy,
 * which wins over CommandText. The Access file is opened through a connection string from
 * AccessConnectionStringBuilder. Results are not returned; they are written as files into
 * ResultDirectory, which is created first, and any exception inside the try becomes an error file
 * there.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using LorlaZo.Models;
using LorlaZo.Services;
using Newtonsoft.Json;

namespace LorlaZo
{
    class Program
    {
        static void Main(string[] args)
        {
            // Decoding happens before the try, so a missing argument, bad Base64 or bad JSON ends
            // the process without an error file, because no ResultDirectory is known yet.
            var executionContextInformation = JsonConvert.DeserializeObject<ExecutionContextInformation>(Encoding.UTF8.GetString(Convert.FromBase64String(args[0])));
            try
            {
                if (!Directory.Exists(executionContextInformation.ResultDirectory)) Directory.CreateDirectory(executionContextInformation.ResultDirectory);
                // If none of the three conditions holds, nothing runs, and the directory is left
                // empty apart from being created.
                if (executionContextInformation.GetSchema)
                    using (var oleDbConnection = new OleDbConnection(
                        AccessConnectionStringBuilder.Build(executionContextInformation.FilePath)))
                    {
                        oleDbConnection.Open();
                        var dataTable = oleDbConnection.GetSchema(executionContextInformation.SchemaName);
                        // One GUID names both the .schema and .data files, so a reader can pair
                        // each schema with its data by file name.
                        var guid = Guid.NewGuid().ToString();
                        dataTable.WriteXmlSchema(Path.Combine(executionContextInformation.ResultDirectory,
                            $"{guid}.schema"));
                        dataTable.WriteXml(Path.Combine(executionContextInformation.ResultDirectory,
                            $"{guid}.data"));
                    }
                else if (executionContextInformation.IsBulkCopy)
                    using (var sqlConnection =
                        new SqlConnection(executionContextInformation.DestinationConnectionString))
                    {
                        sqlConnection.Open();
                        // A timeout of 0 lets the copy run with no time limit, and streaming feeds
                        // rows from the reader instead of buffering them first.
                        using (var sqlBulkCopy = new SqlBulkCopy(sqlConnection)
                        {
                            BulkCopyTimeout = 0,
                            EnableStreaming = true,
                            DestinationTableName = executionContextInformation.BulkCopyTableName
                        })
                        {
                            // Each mapping pairs a column with the same name on both sides; with
                            // no mappings, SqlBulkCopy matches columns by position.
                            foreach (var databaseColumnMapping in executionContextInformation.DatabaseColumnMappings) 
                                sqlBulkCopy.ColumnMappings.Add(databaseColumnMapping.Name, databaseColumnMapping.Name);
                            using (var oleDbConnection = new OleDbConnection(
                                AccessConnectionStringBuilder.Build(executionContextInformation.FilePath)))
                            {
                                oleDbConnection.Open();
                                var oleDbCommand = oleDbConnection.CreateCommand();
                                oleDbCommand.CommandTimeout = 1800;
                                // The Access source table is read under the destination table's
                                // name; doubling any ] keeps the name inside the brackets, so a]b
                                // becomes [a]]b].
                                oleDbCommand.CommandText =
                                    $"select * from [{executionContextInformation.BulkCopyTableName?.Replace("]", "]]")}]";
                                using (var oleDbDataReader = oleDbCommand.ExecuteReader())
                                {
                                    sqlBulkCopy.WriteToServer(oleDbDataReader);
                                }
                            }
                        }
                    }
                else if (!string.IsNullOrWhiteSpace(executionContextInformation.CommandText))
                    using (var oleDbConnection = new OleDbConnection(
                        AccessConnectionStringBuilder.Build(executionContextInformation.FilePath)))
                    {
                        oleDbConnection.Open();
                        using (var oleDbCommand = oleDbConnection.CreateCommand())
                        {
                            using (var dataTable = new DataTable())
                            {
                                // OleDb binds parameters by position to ? markers, so the list
                                // order must match the markers in CommandText; the names serve
                                // only as labels.
                                foreach (var queryParameter in executionContextInformation.CommandParameters)
                                {
                                    var parameter = oleDbCommand.CreateParameter();
                                    parameter.ParameterName = queryParameter.ParameterName;
                                    parameter.Value = queryParameter.Value;
                                    oleDbCommand.Parameters.Add(parameter);
                                }

                                var guid = Guid.NewGuid().ToString();
                                oleDbCommand.CommandText = executionContextInformation.CommandText;
                                // The DataTable needs a name before it can be written as XML, and
                                // the same GUID also names both output files.
                                dataTable.TableName = guid;
                                dataTable.Load(oleDbCommand.ExecuteReader());
                                dataTable.WriteXmlSchema(Path.Combine(executionContextInformation.ResultDirectory,
                                    $"{guid}.schema"));
                                dataTable.WriteXml(Path.Combine(executionContextInformation.ResultDirectory,
                                    $"{guid}.data"));
                            }
                        }
                    }
            }
            catch (Exception exception)
            {
                // The message and the stack trace go into a GUID-prefixed file, so repeated
                // failures in one directory do not overwrite each other.
                File.WriteAllText(Path.Combine($"{executionContextInformation.ResultDirectory}",$"{Guid.NewGuid().ToString()}error.txt"),
                    exception.Message + exception.StackTrace);
            }
        }
    }
}
