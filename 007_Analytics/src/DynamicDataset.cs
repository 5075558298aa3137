using System.Data.SqlClient;
using System.Net;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics
{
    /// <summary>
    /// The dataset of facility mode: the facility's TELBEZO2 export service, asked with the
    /// facility's authentication key, names the SQL Server database on this machine's instance that
    /// holds the facility's data.
    /// </summary>
    public static class DynamicDataset
    {
        /// <summary>
        /// Null when the export service gives no database.
        /// </summary>
        public static Dataset Create(string key, string hfrCode, string server, string applicationKey, string existingDatabase)
        {
            RequestResponse response = ServerRequest.GetExportForAnalysisDatabase(key, hfrCode, server, applicationKey, existingDatabase);
            if (response == null || response.Status != WebExceptionStatus.Success || string.IsNullOrWhiteSpace(response.Body))
                return null;

            SqlConnectionStringBuilder builder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
            builder.InitialCatalog = response.Body.Trim();
            return new Dataset
            {
                Name = builder.InitialCatalog,
                SQL_Server_ConnectionString = builder.ToString(),
                LinkageType = LinkageType.TOKEN_ACCESS
            };
        }
    }
}
