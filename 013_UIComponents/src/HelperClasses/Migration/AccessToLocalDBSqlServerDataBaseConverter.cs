/*
 * Converts an OLE DB source into a new SQL Server database: the base constructor creates the
 * destination, and RunConversion passes an unopened OleDbConnection to CopyDataBaseToLocal, which
 * opens it as needed, then disposes it before calling the empty base step.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using CoreComponents.Logging;
using UIComponents.Properties;

namespace UIComponents.HelperClasses.Migration
{
    /*
 * Converts an access databse to an equivalent localdb sqlserver database on your PC
 * */

    public class AccessToLocalDBSqlServerDataBaseConverter : DataBaseConverter
    {
        private Logger logger;

        public AccessToLocalDBSqlServerDataBaseConverter(string sourceConnectionString, string databaseName = "telbezo_a_source") : base(sourceConnectionString, databaseName)
        {
            logger = new Logger("AccessToLocalDBSqlServerDataBaseConverter");
        }

        public override void RunConversion()
        {
            using (OleDbConnection oleDbConnection = new OleDbConnection(SourceConnectionString))
            {
                CopyDataBaseToLocal(oleDbConnection);
            }
            base.RunConversion();
        }
    }
}
