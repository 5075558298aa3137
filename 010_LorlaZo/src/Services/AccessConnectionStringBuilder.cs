/*
 * Builds an OLE DB connection string for an Access file and picks the provider by trial. It uses
 * Jet if a test connection opens and ACE otherwise, so each call opens the file once.
 */
using System.Data.OleDb;

namespace LorlaZo.Services
{
    public class AccessConnectionStringBuilder
    {
        public static string Build(string fileName)
        {
            // Blank input returns an empty string without probing.
            if (string.IsNullOrWhiteSpace(fileName)) return string.Empty;
            var oleDbConnectionStringBuilder = new OleDbConnectionStringBuilder
            {
                DataSource = fileName.Replace(";legacyAccess", string.Empty),
                Provider = "Microsoft.Jet.OLEDB.4.0"
            };
            try
            {
                using (var oleDbConnection = new OleDbConnection(oleDbConnectionStringBuilder.ToString()))
                {
                    oleDbConnection.Open();
                }
            }
            catch
            {
                // Any failure of the test open, not only a missing Jet provider, switches to ACE.
                oleDbConnectionStringBuilder.Provider = "Microsoft.ACE.OLEDB.12.0";
            }

            return oleDbConnectionStringBuilder.ToString();
        }
    }
}
