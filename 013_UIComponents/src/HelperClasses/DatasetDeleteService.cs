/*
 * Drops the SQL Server databases named by entry files in the app's deleted-dataset folder,
 * checking that folder every 30 seconds in an endless loop. Each entry is a JSON DataSourceFile
 * whose encrypted connection string is decrypted to find the database name. The database is forced
 * to single-user and dropped, and only then is the entry file deleted, so any entry that fails
 * stays on disk and is tried again on the next pass.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;

namespace UIComponents.HelperClasses
{
    using DataModels.Security;
    using Newtonsoft.Json;
    using UIComponents.Models;

    public class DatasetDeleteService
    {
        /// <summary>
        /// Blocks forever and is meant for its own thread; an exception in an entry or a pass is
        /// ignored and the loop carries on.
        /// </summary>
        public void Execute()
        {
            while (true)
            {
                try
                {
                    string[] filesToBeDeleted = Directory.GetFiles(GenericTools.GetAppDatasetDeletedFolder());
                    // Fetch the datasources
                    foreach (var entryFilePath in filesToBeDeleted)
                    {
                        try
                        {
                            // A fresh connection to master is opened for each entry, because SQL
                            // Server cannot drop the database a connection is currently using.
                            var sqlConnectionStringBuilder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
                            sqlConnectionStringBuilder.InitialCatalog = "master";
                            using (var connection = new DynamicSQlConnection(sqlConnectionStringBuilder.ToString()))
                            {
                                connection.Open();

                                var src = JsonConvert.DeserializeObject<DataSourceFile>(File.ReadAllText(entryFilePath));
                                // An entry that deserializes to null is skipped but not deleted,
                                // so it is read again on each pass.
                                if (src == null) continue;
                                var decrypted = DataTransformation.Decrypt(src.SQL_Sever_ConnectionString);
                                var ssSource = new SqlConnectionStringBuilder(decrypted);

                                #region DROP CURRENT DS

                                IDbCommand command = connection.CreateCommand();
                                // Allows five minutes per statement, since forcing a rollback and
                                // dropping a large database can be slow.
                                command.CommandTimeout = 300;

                                // Doubling each closing bracket keeps the name valid inside the
                                // square-bracket identifier below; for example, a]b becomes
                                // [a]]b].
                                string DatabaseName = ssSource.InitialCatalog.Replace("]", "]]");

                                try
                                {
                                    #region Stop Connections

                                    // ROLLBACK IMMEDIATE disconnects other sessions and rolls back
                                    // their open transactions so they cannot block the drop.
                                    command.CommandText = $"ALTER DATABASE [{DatabaseName}] "
                                        + "SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
                                    command.ExecuteNonQuery();

                                    #endregion

                                    #region Drop Database

                                    command.CommandText = $"DROP DATABASE [{DatabaseName}]"; ;
                                    command.ExecuteNonQuery();

                                    #endregion
                                
                                    #region Delete Entry File

                                    File.Delete(entryFilePath);

                                    #endregion
                                }
                                catch
                                {
                                    // Leaves the entry file on disk; the using block still
                                    // disposes the connection.
                                    continue; 
                                }

                                #endregion
                            }
                        }
                        catch
                        {
                        }

                    }
                }
                catch
                {
                }
                Thread.Sleep(TimeSpan.FromSeconds(30));
            }
        }
    }
}
