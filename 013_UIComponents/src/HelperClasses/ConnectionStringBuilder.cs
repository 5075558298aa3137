/*
 * Builds an OLE DB connection string for an Access file, choosing the provider by trying a test
 * connection.
 */
using System.Data.OleDb;

namespace UIComponents.HelperClasses
{
    public class ConnectionStringBuilder
    {
        /// <summary>
        /// A blank file name returns an empty string. Otherwise Jet is tried by opening and
        /// disposing a connection, and any exception switches the provider to ACE without testing
        /// that provider.
        /// </summary>
        public static string Build(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return string.Empty;
            var conbuilder = new OleDbConnectionStringBuilder();
            conbuilder.DataSource = fileName;
            conbuilder.Provider = "Microsoft.Jet.OLEDB.4.0";//for lower version of access
            try
            {
                using (var cn = new OleDbConnection(conbuilder.ToString()))
                {
                    cn.Open();
                }
            }
            catch 
            {
                conbuilder.Provider = "Microsoft.ACE.OLEDB.12.0";// for higher version of access
            }
            return conbuilder.ToString();
        }
    }
}
