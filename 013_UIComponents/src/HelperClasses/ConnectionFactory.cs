/*
 * Picks an OLE DB (Access) or SQL Server connection for a dataset or a raw connection string. Each
 * overload returns a new connection that has not been opened.
 */
using System.Data.Common;
using System.IO;
using UIComponents.Models;

namespace UIComponents.HelperClasses
{
    public class ConnectionFactory
    {
        /// <summary>
        /// Only QueryCompatibility.MSAccess selects the Access connection string, and every other
        /// value uses the SQL Server one.
        /// </summary>
        public static DbConnection CreateConnection(Dataset dataset, QueryCompatibility queryCompatibility)
        {
            if (queryCompatibility == QueryCompatibility.MSAccess)
            {
                return (new System.Data.OleDb.OleDbConnection(dataset.MSAccess_Server_ConnectionString));
            }
            else
                return (new System.Data.SqlClient.SqlConnection(dataset.SQL_Server_ConnectionString));
        }

        /// <summary>
        /// A non-blank SQL Server string takes priority. Otherwise the Access string is used, even
        /// if it is blank.
        /// </summary>
        public static DbConnection CreateConnection(Dataset dataset)
        {
            if (!string.IsNullOrWhiteSpace(dataset.SQL_Server_ConnectionString))
                return (new System.Data.SqlClient.SqlConnection(dataset.SQL_Server_ConnectionString));
            else
                return (new System.Data.OleDb.OleDbConnection(dataset.MSAccess_Server_ConnectionString));
        }

        public static DbConnection CreateConnection(string connectionString)
        {
            // The string counts as Access only when its Data Source names a file that exists on
            // disk; anything else, such as a server name, gives a SQL Server connection.
            System.Data.OleDb.OleDbConnectionStringBuilder oleDb = new System.Data.OleDb.OleDbConnectionStringBuilder(connectionString);
            if (File.Exists(oleDb.DataSource))
                return new System.Data.OleDb.OleDbConnection(connectionString);
            else
                return new System.Data.SqlClient.SqlConnection(connectionString);
        }

    }
}
