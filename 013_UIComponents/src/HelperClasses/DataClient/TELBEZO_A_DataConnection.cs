/*
 * Chooses and supplies an IDbConnection for a connection string. Strings that mention mdb get an
 * Access connection, and all others get a DynamicSQlConnection. The static AccessEngineModel, set
 * by CheckAccessEngineModel, decides which Access class is built. Internal wraps an
 * OleDbConnection inside this process. External uses the base class, whose GetSchema passes a
 * Base64 JSON request to a separate executable and reads XML result files back. Because the model
 * is static and starts as Internal, CheckAccessEngineModel has to run before CreateConnection if
 * the choice should reflect the probe. TELBEZO_A_DataParameter is a minimal parameter type in
 * which only four properties hold values.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Net.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Data.SqlClient;
using UIComponents.HelperClasses.DataClient;
using CoreComponents.Logging;
namespace UIComponents.HelperClasses.DataClient
{
    public class TELBEZO_A_DataConnection : IDbConnection
    {
        private static Logger logger = new Logger("DataConnectionEngine") ;
        /// <summary>
        /// Process-wide switch read by CreateConnection, IsExternal and Open. It starts as
        /// Internal, and only CheckAccessEngineModel changes it, only ever to External.
        /// </summary>
        public static AccessEngineModel AccessEngineModel { get; private set; } = AccessEngineModel.Internal;        
        /// <summary>
        /// Single command object created with the connection and returned by every CreateCommand
        /// call. Dispose releases it and sets it to null.
        /// </summary>
        private TELBEZO_A_SqlCommand telbeZo_A_SqlCommand;
        private bool _disposed;

        /// <summary>
        /// Probes for the OLE DB provider and logs which engine is in use. When the probe fails,
        /// the model switches to External, and nothing here switches it back, so a later successful
        /// call cannot restore Internal.
        /// </summary>
        public static void CheckAccessEngineModel()
        {

            if (OleDbHelper.IsOleDb64BitProviderInstalled())
            {
                logger.Info("Access Engine :Microsoft.ACE.OLEDB.12.0");
            }
            else
            {
                logger.Info("Access Engine :Microsoft.Jet.OLEDB.4.0");
                AccessEngineModel = AccessEngineModel.External;
            }
        }
        public bool IsAccess { get; protected set; }

        /// <summary>
        /// Protected, so outside callers go through CreateConnection. Every instance, including the
        /// Internal subclass, reports IsAccess as true.
        /// </summary>
        protected TELBEZO_A_DataConnection(string connectionString)
        {
            IsAccess = true;
            ConnectionString = connectionString;
            telbeZo_A_SqlCommand = new TELBEZO_A_SqlCommand(this);
        }
        public static IDbConnection CreateConnection(string connectionString)
        {
            // Any connection string containing "mdb" in any letter case is treated as Access,
            // anywhere in the string, not only the extension.
            if (connectionString.IndexOf("mdb", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Internal keeps the work in this process over OLE DB. Otherwise the base class is
                // built, which routes schema reads through the external executable.
                if (AccessEngineModel == AccessEngineModel.Internal)
                {
                    return new TELBEZO_A_DataConnection_Internal(connectionString);
                }
                return new TELBEZO_A_DataConnection(connectionString);
            }
            // For example, a string naming only a server and a database, with no mdb anywhere in
            // it, ends up here.
            return new DynamicSQlConnection(connectionString);
        }

        public virtual bool IsExternal => AccessEngineModel == AccessEngineModel.External;

        /// <summary>
        /// Removes the ;legacyAccess marker, e.g. a.mdb;legacyAccess becomes a.mdb.
        /// </summary>
        public virtual string DataSource => ConnectionString.Replace(";legacyAccess",string.Empty);



        /// <summary>
        /// Runs the schema query out of process. The request travels as one command-line argument,
        /// the method blocks until the executable exits, and the answer comes back as files in the
        /// context's ResultDirectory.
        /// </summary>
        public virtual DataTable GetSchema(string schemaName) 
        {
            var source = ConnectionString.Replace(";legacyAccess", string.Empty);
            var currentContext = new LorlaZo.Models.ExecutionContextInformation()
            {
                GetSchema = true,
                FilePath = source,
                SchemaName = schemaName
            };

            var serializedText = Newtonsoft.Json.JsonConvert.SerializeObject(currentContext);
            // Base64 output contains no spaces or quotes, so the whole JSON reaches the executable
            // as a single argument.
            var serializedTextBytes = Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedText));

            var exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CTCA_32_Bit_ApplicationQueryExecutor.exe");

            try
            {
                var process = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = exePath,
                        Arguments = serializedTextBytes,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    },
                    
                    EnableRaisingEvents = true
                };

                process.Start();

                // Blocks with no timeout, so the result files are only read after the executable
                // has finished.
                process.WaitForExit();

                DataTable dataTable = new DataTable();
                //read errors from file if they exists
                if (Directory.GetFiles(currentContext.ResultDirectory, "*error.txt").Any()) throw new Exception(File.ReadAllText(Directory.GetFiles(currentContext.ResultDirectory, "*error.txt")[0]));
                // After the error check, the first file ending in schema and the first ending in
                // data are taken. The [0] index throws if either is absent, and the finally block
                // still runs.
                var schemaString = Directory.GetFiles(currentContext.ResultDirectory, "*schema")[0];
                var dataString = Directory.GetFiles(currentContext.ResultDirectory, "*data")[0];

                // Both files must exist for the table to be filled, otherwise an empty DataTable
                // is returned. The schema is loaded first so ReadXml has column definitions to
                // fill.
                if (File.Exists(schemaString)&& File.Exists(dataString))
                {
                    dataTable.ReadXmlSchema(schemaString);
                    dataTable.ReadXml(dataString);
                }

                return dataTable;
            }
            finally
            {
                // Runs on success and on every exception, removing the result directory together
                // with all files in it.
                if (Directory.Exists(currentContext.ResultDirectory))
                {
                    Directory.Delete(currentContext.ResultDirectory, true);
                }
                
            }
        }

        public virtual string ConnectionString { get; set; }
        public virtual int ConnectionTimeout { get; set; }
        /// <summary>
        /// Reports the stripped connection string, the same value as DataSource.
        /// </summary>
        public virtual string Database => ConnectionString.Replace(";legacyAccess", string.Empty);

        /// <summary>
        /// Always reports Open, whether or not Open was called and even after Dispose.
        /// </summary>
        public virtual ConnectionState State => ConnectionState.Open;

        public virtual IDbTransaction BeginTransaction() => throw new NotImplementedException();
        public virtual IDbTransaction BeginTransaction(IsolationLevel il) => throw new NotImplementedException();

        public virtual void ChangeDatabase(string databaseName) => throw new NotImplementedException();

        public virtual void Close() { }

        /// <summary>
        /// Every call returns the same command instance, so callers share its state. After Dispose
        /// this returns null.
        /// </summary>
        public virtual IDbCommand CreateCommand() => telbeZo_A_SqlCommand;

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (_disposed) return;

            if (disposing)
            {
                telbeZo_A_SqlCommand.Dispose();
                telbeZo_A_SqlCommand = null;
            }

            _disposed = true;
        }

        /// <summary>
        /// Does nothing and succeeds when the model is External, and throws otherwise. The Internal
        /// subclass overrides it to open its OleDbConnection.
        /// </summary>
        public virtual void Open()
        {
            if (AccessEngineModel != AccessEngineModel.External)
            {
                throw new NotImplementedException();
            }
        }
    }


    /// <summary>
    /// In-process Access connection. It forwards open, close, command creation, names and schema
    /// reads to one OleDbConnection, built from the full connection string including any
    /// ;legacyAccess marker.
    /// </summary>
    public class TELBEZO_A_DataConnection_Internal:TELBEZO_A_DataConnection
    {
        private OleDbConnection _oleDbConnection;

        public TELBEZO_A_DataConnection_Internal(string connectionString) : base(connectionString)
        {
            _oleDbConnection = new OleDbConnection(connectionString);
        }
        public override void Open()
        {
            _oleDbConnection.Open();
        }
        public override IDbCommand CreateCommand()
        {
            return _oleDbConnection.CreateCommand();
        }

        /// <summary>
        /// Overrides the static model check, so this class reports false even if the model later
        /// becomes External.
        /// </summary>
        public override bool IsExternal => false;

        public override string DataSource => _oleDbConnection.DataSource;

        public override string Database => _oleDbConnection.Database;
        public override void Close()
        {
            _oleDbConnection.Close();
        }

        public override DataTable GetSchema(string schemaName)
        {
            // Opens on demand, so GetSchema works without a prior Open call, and the connection
            // stays open afterwards.
            if (_oleDbConnection.State !=ConnectionState.Open)
            {
                _oleDbConnection.Open();
            }
            return  _oleDbConnection.GetSchema(schemaName);
        }

        /// <summary>
        /// Disposes the OleDbConnection first, then lets the base release the shared command and
        /// set the disposed flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _oleDbConnection.Dispose();
                // Dispose all managed resource here
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Only DbType, Direction, ParameterName and Value store values. Every other member throws
    /// NotImplementedException, so code that touches Size, Precision, Scale, IsNullable or the
    /// source settings fails at that point.
    /// </summary>
    public class TELBEZO_A_DataParameter : IDbDataParameter
    {
        public byte Precision
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public byte Scale
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public int Size
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; }
        public bool IsNullable => throw new NotImplementedException();
        public string ParameterName { get; set; }
        public string SourceColumn { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public DataRowVersion SourceVersion { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public object Value { get; set; }
    }
}
