/*
 * A ReportDataSource that takes *.json token files from the facility report request folder and
 * resolves each token to a SQL Server connection string through Dataset.GetDatasetUsingToken. It
 * leaves each file where it is and converts the source SQL Server database to LocalDB, returning
 * the converted database's connection string.
 */
using CoreComponents.Logging;
using Newtonsoft.Json;
using System.IO;
using UIComponents.HelperClasses;
using UIComponents.Models;

namespace Analytics.Service.HelperClasses
{
    public class TokenBasedDataSource : ReportDataSource
    {
        private Logger logger;
        public TokenBasedDataSource()
        {
            logger = new Logger(nameof(TokenBasedDataSource));
        }

        public override string Extension
        {
            get
            {
                return "*.json";
            }
        }
        public override string Directory
        {
            get
            {
                return GenericTools.GetAppFacilityReportRequestFolder();
            }
        }

        public override string GetConnectionString(string filePath)
        {
            return Dataset.GetDatasetUsingToken(filePath).SQL_Server_ConnectionString;
        }

        /// <summary>
        /// The path is returned unchanged, so token files stay in the request folder instead of
        /// being moved.
        /// </summary>
        protected override string MoveFileToAppDataFolder(string filepath)
        {
            return filepath;
        }

        protected override string ConvertSourceDataSourceToLocalDb(string sourceDbConnectionString)
        {
            // The converter is stored in the inherited dataBaseConverter field. RunConversion must
            // finish before DestinationConnectionString is read.
            dataBaseConverter = new UIComponents.HelperClasses.Migration.SqlServerToLocalDBSqlServerDatabaseConverter(sourceDbConnectionString);
            dataBaseConverter.RunConversion();
            return dataBaseConverter.DestinationConnectionString;
        }
    }
}
