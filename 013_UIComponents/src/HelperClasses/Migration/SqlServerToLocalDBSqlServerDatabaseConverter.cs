using System.Data.SqlClient;

namespace UIComponents.HelperClasses.Migration
{
    public class SqlServerToLocalDBSqlServerDatabaseConverter : DataBaseConverter
    {
        /// <summary>
        /// "telbezo_a_source" is handed to the base converter along with the source connection string.
        /// </summary>
        public SqlServerToLocalDBSqlServerDatabaseConverter(string sourceConnectionString) : base(sourceConnectionString, "telbezo_a_source")
        {
        }

        public override void RunConversion()
        {
            // The SQL Server connection is disposed once the local copy is made, before the base
            // conversion runs.
            using (var sqlConnection = new SqlConnection(SourceConnectionString))
            {
                CopyDataBaseToLocal(sqlConnection);
            }
            base.RunConversion();
        }
    }
}
