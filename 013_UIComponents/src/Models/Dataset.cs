using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using DataModels.Models.Reporting;
using DataModels.Security;
using Newtonsoft.Json;
using UIComponents.Components;
using UIComponents.HelperClasses;
using UIComponents.Models.Configurations;

namespace UIComponents.Models
{
    /// <summary>
    /// A facility's data: an Access file or a SQL Server database, with the facility it belongs to
    /// read from its config table. The connection is opened on first use and kept until
    /// TryCloseConnections.
    /// </summary>
    public class Dataset : DataModels.ModelBase, IDataset
    {
        private const string CONFIG_TABLE_NAME = "tblConfig";

        private string _Name;
        private string _FacilityName;
        private string _QualifiedName;
        private string _ConnectionStringTemplate;
        private string _SQL_Server_ConnectionString;
        private string _MSAccess_Server_ConnectionString;
        private LinkageType _LinkageType;
        private string _AlternateFileLocation;
        private string _PharmacyModuleFileLocation;
        private string _PharmacyModuleConnectionString;
        private string _PharmacyModuleConnectionStringTemplate;
        private Type _PharmacyModuleConnectionType;
        private bool _Selected;
        private bool _UnLoaded;
        private FacilityLocationInfo _FacilityLocationInfo;
        private bool _FacilityLocationInfoRead;
        private DbConnection _DbConnection;

        public string Name { get { return _Name; } set { _Name = value; OnPropertyChanged(nameof(Name)); } }

        /// <summary>
        /// The facility's full name from the master list, else its HFR code, else the dataset name.
        /// </summary>
        public string FacilityName
        {
            get
            {
                if (_FacilityName != null) return _FacilityName;
                var info = FacilityLocationInfo;
                if (info != null) return info.HFRFacilityInfo != null ? info.HFRFacilityInfo.FacilityFullName : info.HFRCode;
                return Name;
            }
            set { _FacilityName = value; OnPropertyChanged(nameof(FacilityName)); }
        }

        /// <summary>
        /// Name that tells one site from another: the facility name and its HFR code.
        /// </summary>
        public string QualifiedName
        {
            get
            {
                if (_QualifiedName != null) return _QualifiedName;
                var info = FacilityLocationInfo;
                return info == null ? FacilityName : FacilityName + " - " + info.HFRCode;
            }
            set { _QualifiedName = value; OnPropertyChanged(nameof(QualifiedName)); }
        }

        public string ConnectionStringTemplate { get { return _ConnectionStringTemplate; } set { _ConnectionStringTemplate = value; OnPropertyChanged(nameof(ConnectionStringTemplate)); } }
        public string SQL_Server_ConnectionString { get { return _SQL_Server_ConnectionString; } set { _SQL_Server_ConnectionString = value; OnPropertyChanged(nameof(SQL_Server_ConnectionString)); } }
        public string MSAccess_Server_ConnectionString { get { return _MSAccess_Server_ConnectionString; } set { _MSAccess_Server_ConnectionString = value; OnPropertyChanged(nameof(MSAccess_Server_ConnectionString)); } }
        public LinkageType LinkageType { get { return _LinkageType; } set { _LinkageType = value; OnPropertyChanged(nameof(LinkageType)); } }
        public string AlternateFileLocation { get { return _AlternateFileLocation; } set { _AlternateFileLocation = value; OnPropertyChanged(nameof(AlternateFileLocation)); } }
        public string PharmacyModuleFileLocation { get { return _PharmacyModuleFileLocation; } set { _PharmacyModuleFileLocation = value; OnPropertyChanged(nameof(PharmacyModuleFileLocation)); } }
        public string PharmacyModuleConnectionString { get { return _PharmacyModuleConnectionString; } set { _PharmacyModuleConnectionString = value; OnPropertyChanged(nameof(PharmacyModuleConnectionString)); } }
        public string PharmacyModuleConnectionStringTemplate { get { return _PharmacyModuleConnectionStringTemplate; } set { _PharmacyModuleConnectionStringTemplate = value; OnPropertyChanged(nameof(PharmacyModuleConnectionStringTemplate)); } }
        public Type PharmacyModuleConnectionType { get { return _PharmacyModuleConnectionType; } set { _PharmacyModuleConnectionType = value; OnPropertyChanged(nameof(PharmacyModuleConnectionType)); } }
        public bool Selected { get { return _Selected; } set { _Selected = value; OnPropertyChanged(nameof(Selected)); } }

        /// <summary>
        /// True for a dataset that is unlinked: kept in the list, left out of the analyses.
        /// </summary>
        public bool UnLoaded { get { return _UnLoaded; } set { _UnLoaded = value; OnPropertyChanged(nameof(UnLoaded)); } }

        /// <summary>
        /// Read from the config table on first use; null when the dataset cannot be read or does not
        /// name its facility.
        /// </summary>
        public FacilityLocationInfo FacilityLocationInfo
        {
            get
            {
                if (!_FacilityLocationInfoRead)
                {
                    _FacilityLocationInfoRead = true;
                    try
                    {
                        _FacilityLocationInfo = FacilityLocationInfo.GetFacilityLocationDetails(DbConnection, CONFIG_TABLE_NAME);
                    }
                    catch
                    {
                        _FacilityLocationInfo = null;
                    }
                }
                return _FacilityLocationInfo;
            }
        }

        /// <summary>
        /// The dataset's connection: OLE DB for an Access file, SQL Server otherwise.
        /// </summary>
        public DbConnection DbConnection
        {
            get
            {
                if (_DbConnection == null)
                {
                    // Access connection strings name their OLE DB provider; the rest are SQL Server's.
                    string connectionString = GetConnectionString();
                    if (connectionString.IndexOf("Provider", StringComparison.OrdinalIgnoreCase) >= 0)
                        _DbConnection = new OleDbConnection(connectionString);
                    else
                        _DbConnection = new SqlConnection(connectionString);
                }
                return _DbConnection;
            }
        }

        /// <summary>
        /// The tables of the dataset (GetSchema("Tables"): TABLE_NAME, ...).
        /// </summary>
        public DataTable Schema
        {
            get
            {
                if (DbConnection.State != ConnectionState.Open)
                    DbConnection.Open();
                return DbConnection.GetSchema("Tables");
            }
        }

        private string GetConnectionString()
        {
            return string.IsNullOrWhiteSpace(SQL_Server_ConnectionString) ? MSAccess_Server_ConnectionString : SQL_Server_ConnectionString;
        }

        public DataTable RunQuery(Query query, Dictionary<string, dynamic> parameters)
        {
            return GenericTools.RunQuery(this, query, parameters);
        }

        public void TryCloseConnections()
        {
            try
            {
                if (_DbConnection != null && _DbConnection.State != ConnectionState.Closed)
                    _DbConnection.Close();
            }
            catch
            {
                // The connection may already be broken; there is nothing more to release.
            }
        }

        /// <summary>
        /// Removes the dataset from the data source file and queues its database for dropping.
        /// </summary>
        public void Delete()
        {
            TryCloseConnections();
            DataSource dataSource = SafeDataSourceFileOperator.Instance.ReadDataSource();
            DataSourceFile file = FindDataSourceFile(dataSource);
            if (file != null)
            {
                dataSource.Files.Remove(file);
                SafeDataSourceFileOperator.Instance.WriteDataSource(dataSource);
            }

            if (!string.IsNullOrWhiteSpace(SQL_Server_ConnectionString))
            {
                var entry = file ?? new DataSourceFile { FacilityName = FacilityName, SQL_Sever_ConnectionString = DataTransformation.Encrypt(SQL_Server_ConnectionString) };
                string entryFilePath = Path.Combine(GenericTools.GetAppDatasetDeletedFolder(), Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(entryFilePath, JsonConvert.SerializeObject(entry));
            }
        }

        public void UnLink()
        {
            SetUnLinked(true);
        }

        public void ReLink()
        {
            SetUnLinked(false);
        }

        private void SetUnLinked(bool unLinked)
        {
            DataSource dataSource = SafeDataSourceFileOperator.Instance.ReadDataSource();
            DataSourceFile file = FindDataSourceFile(dataSource);
            if (file != null)
            {
                file.UnLinked = unLinked;
                SafeDataSourceFileOperator.Instance.WriteDataSource(dataSource);
            }
        }

        /// <summary>
        /// The data source file entry of this dataset; entries keep the connection string encrypted
        /// (with a fresh IV each time, so they are compared decrypted).
        /// </summary>
        private DataSourceFile FindDataSourceFile(DataSource dataSource)
        {
            if (dataSource == null || string.IsNullOrWhiteSpace(SQL_Server_ConnectionString))
                return null;
            return dataSource.Files.FirstOrDefault(f => f.SQL_Sever_ConnectionString != null && DataTransformation.Decrypt(f.SQL_Sever_ConnectionString) == SQL_Server_ConnectionString);
        }

        public override string ToString()
        {
            return FacilityName;
        }

        /// <summary>
        /// A dataset on a connection the caller holds. failedToPerformEssentialSqlOperations tells
        /// whether the config table could not be read; with validate, such a dataset, or one that
        /// does not name its facility, gives null.
        /// </summary>
        public static Dataset GetDataset(IDbConnection connection, string connectionString, string msAccessFilePath, DatasetType datasetType, out bool failedToPerformEssentialSqlOperations, bool validate)
        {
            FacilityLocationInfo facilityLocationInfo = null;
            failedToPerformEssentialSqlOperations = false;
            try
            {
                facilityLocationInfo = FacilityLocationInfo.GetFacilityLocationDetails(connection, CONFIG_TABLE_NAME);
            }
            catch
            {
                failedToPerformEssentialSqlOperations = true;
            }

            if (validate && facilityLocationInfo == null)
                return null;

            return new Dataset
            {
                Name = string.IsNullOrWhiteSpace(msAccessFilePath) ? connection.Database : msAccessFilePath,
                SQL_Server_ConnectionString = connectionString,
                AlternateFileLocation = msAccessFilePath,
                LinkageType = datasetType == DatasetType.NonFacilityMode ? LinkageType.INDEPENDENT_COPY : LinkageType.QUICK_LINKAGE,
                _FacilityLocationInfo = facilityLocationInfo,
                _FacilityLocationInfoRead = true
            };
        }

        /// <summary>
        /// An Access data file opened with the first connection template of the configuration that
        /// reads its facility; null when none does.
        /// </summary>
        public static Dataset GetDataset(string fileLocation, LinkingTELBEZO2DatasetsConfig config)
        {
            string[] connectionStringTemplates = new string[]
            {
                config.DATASET_CONNECTION_STRING_TEMPLATE_AFTER_v9,
                config.EXPORT_FOR_ANALYSIS_SECURED_CONNECTION_STRING_TEMPLATE,
                config.DATASET_CONNECTION_STRING_TEMPLATE_BEFORE_v9,
                config.EXPORT_FOR_ANALYSIS_CONNECTION_STRING_TEMPLATE
            };

            foreach (string template in connectionStringTemplates.Where(t => !string.IsNullOrWhiteSpace(t)))
            {
                var dataset = new Dataset
                {
                    Name = fileLocation,
                    ConnectionStringTemplate = template,
                    MSAccess_Server_ConnectionString = string.Format(template, fileLocation, LinkingTELBEZO2Datasets.SECURED_MDW_FILENAME),
                    LinkageType = LinkageType.QUICK_LINKAGE
                };
                if (dataset.FacilityLocationInfo != null)
                    return dataset;
                dataset.TryCloseConnections();
            }

            return null;
        }

        /// <summary>
        /// A SQL Server database made from a facility's data (the local copy the service reports on).
        /// </summary>
        public static Dataset GetDatasetFromLocalDb(string connectionString)
        {
            return new Dataset
            {
                Name = new SqlConnectionStringBuilder(connectionString).InitialCatalog,
                SQL_Server_ConnectionString = connectionString,
                LinkageType = LinkageType.INDEPENDENT_COPY
            };
        }

        /// <summary>
        /// The facility database named by a report request token ({FacilityName, FacilityHFR,
        /// AuthKey}): the facility's export service, asked with the token's key, names the SQL
        /// Server database that holds the facility's data on the local instance.
        /// </summary>
        public static Dataset GetDatasetUsingToken(string filePath)
        {
            var token = JsonConvert.DeserializeObject<FacilityTELBEZO2Token>(File.ReadAllText(filePath));
            RequestResponse response = ServerRequest.GetExportForAnalysisDatabase(token.AuthKey, token.FacilityHFR, ServerRequest.GetExportForAnalysisUrl(string.Empty), null, null);
            if (response == null || response.Status != WebExceptionStatus.Success || string.IsNullOrWhiteSpace(response.Body))
                throw new WebException("The export service gave no database for " + token.FacilityHFR + ": " + response?.StatusMessage);

            SqlConnectionStringBuilder builder = GenericTools.GetSqlConnectionStringBuilderDefaultInstance();
            builder.InitialCatalog = response.Body.Trim();
            return new Dataset
            {
                Name = builder.InitialCatalog,
                FacilityName = token.FacilityName,
                SQL_Server_ConnectionString = builder.ToString(),
                LinkageType = LinkageType.TOKEN_ACCESS
            };
        }
    }
}
