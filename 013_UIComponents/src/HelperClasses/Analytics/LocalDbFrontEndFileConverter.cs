/*
 * Converts one Access file named by a request and records the outcome. The manager's conversion
 * worker creates one converter per request and calls ProcessFiles. ProcessFiles checks that the
 * file opens through the Jet OLE DB provider, runs AccessToLocalDBSqlServerDataBaseConverter on it
 * and writes a FileConverted JSON record under a new GUID name into the converted folder. It then
 * deletes the request file.
 */
using CoreComponents.Logging;
using Newtonsoft.Json;
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using UIComponents.HelperClasses.Migration;

namespace UIComponents.HelperClasses.Analytics
{
    public class LocalDbFrontEndFileConverter
    {
        private Logger logger;

        public LocalDbFrontEndFileConverter()
        {
            logger = new Logger("LocalDbFrontEndFileConverter");
        }

        public string GetConnectionString(string filePath)
        {
            OleDbConnectionStringBuilder oleDbConnectionStringBuilder = new OleDbConnectionStringBuilder();
            oleDbConnectionStringBuilder.DataSource = filePath;
            oleDbConnectionStringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
            using (OleDbConnection connection = new OleDbConnection(oleDbConnectionStringBuilder.ToString()))
            {
                // Opening and closing a connection proves the file can be read before conversion
                // starts; if it cannot, the exception reaches the catch in ProcessFiles.
                connection.Open();
            }
            return oleDbConnectionStringBuilder.ToString();
        }

        public void ProcessFiles(FacilityConverterRequest request)
        {
            try
            {
                string connectString = GetConnectionString(request.FileLocation);
                AccessToLocalDBSqlServerDataBaseConverter accessToLocalDBSqlServerDataBaseConverter
                    = new AccessToLocalDBSqlServerDataBaseConverter(connectString, request.FacilityName);
                accessToLocalDBSqlServerDataBaseConverter.RunConversion();

                FileConverted fileConverted = new FileConverted
                {
                    MSAccessFilePath = request.FileLocation,
                    FacilityName = request.FacilityName,
                    SQL_Server_ConnectionString = accessToLocalDBSqlServerDataBaseConverter.DestinationConnectionString
                };
                var responses = JsonConvert.SerializeObject(fileConverted);
                string fileConvertedLocation = GenericTools.GetAppFacilitiesFileConvertedFolder();
                fileConvertedLocation = Path.Combine(fileConvertedLocation, Guid.NewGuid().ToString() + ".json");
                File.WriteAllText(fileConvertedLocation, responses);
                // The request file is deleted only after the record is written, so a failure
                // before this point leaves the request on disk.
                File.Delete(request.PhysicalFilePath);
                System.Threading.Thread.Sleep(5000);
            }
            catch (Exception e)
            {
                string errorMessage = GenericTools.ExceptionDetails(e, true);
                logger.Error(errorMessage);
                logger.Warning("Error occured during converting to localDb database");
            }
        }
    }
}
