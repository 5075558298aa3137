/*
 * Describes one database connection entry and runs report queries against it. Entries are read
 * from a pipe-delimited connections file, one entry per line, and chosen by unit code, or they are
 * built directly from a connection string. A query goes from the public RunQuery, which keeps only
 * values for parameters the query declares and orders them by their position in the SQL. It then
 * passes a restricted-command check and a SQL Server rewrite and runs on a lazily created
 * connection that loads the rows into a DataTable. The static LastRunningTELBEZO2Connection names
 * the entry whose query is in progress, and Dispose closes and disposes the underlying connection.
 */
using DataModels.Security;
using DataModels.Models.Reporting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Data.OleDb;
using UIComponents;
using UIComponents.Models;
using UIComponents.HelperClasses;
using System.Globalization;
using UIComponents.Models.Configurations;

namespace Analytics.Service.Models
{
    public class TELBEZO2Connection : IDisposable
    {
        #region Attributes
        
        /// <summary>
        /// Zero means no time limit for an ADO.NET command, so a long report query waits until the
        /// server finishes instead of timing out.
        /// </summary>
        private const int COMMAND_TIMEOUT = 0;
        /// <summary>
        /// Field prefixes used in each line of the connections file. A prefix is matched
        /// case-insensitively at the start of a field, and the rest of the field is the value.
        /// </summary>
        private const string PREFIX_ID = "Id:";
        private const string PREFIX_HOST = "Host:";
        private const string PREFIX_UNIT = "Unit:";
        private const string PREFIX_STATUS = "Status:";
        private const string PREFIX_LAST_CONNECT = "LastConnect:";
        private const string PREFIX_DESCRIPTION = "Desc:";
        private const string PREFIX_TARGET_DATABASE = "TELBEZO2data";
        //To extract the name of the facility
        private const string SUFFIX_DATA_LINKAGE = "Data Linkage";
        /// <summary>
        /// Status value that GetTELBEZO2Connection prefers when several entries share a unit code.
        /// It is compared exactly and case-sensitively.
        /// </summary>
        public const string ACTIVE = "Active";
        public const string NOT_ACTIVE = "Not Active";
        private DbConnection _Connection;
        private TELBEZO2DatasetConfig _Config;
        private string _TargetDatabase;
        /// <summary>
        /// Accepted LastConnect layouts, tried in turn. Parsing uses the current culture, so the
        /// month abbreviations matched by MMM depend on the machine's culture settings.
        /// </summary>
        private static string[] LAST_CONNECT_DATE_FORMATS = new string[] { "dd-MMM-yyyy HH:mm:ss", "d-MMM-yyyy HH:mm:ss", "yyyy-MMM-dd HH:mm:ss", "yyyy-MMM-d HH:mm:ss", "yyyy-MM-dd HH:mm:ss" };

        #endregion

        #region Properties
        
        public int Id { get; private set; }
        public string Host { get; private set; }
        /// <summary>
        /// GetTELBEZO2Connection matches entries on this value exactly and case-sensitively.
        /// </summary>
        public string HFRCode { get; private set; }    //UNIT on the CONNECTIONS LIST
        public string Status { get; private set; }     //IN THE CONNECTION LIST
        public DateTime? LastConnect { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Label used as the name of result tables. It is the description with every "Data Linkage"
        /// occurrence removed and the text trimmed, followed by " - " and the unit code. Desc
        /// "North Clinic Data Linkage" with Unit "12345" gives "North Clinic - 12345". It is null
        /// when either part is blank or when the description is only the suffix.
        /// </summary>
        public string QualifiedName
        {
            get
            {
                string desc = this.Description;

                if (string.IsNullOrWhiteSpace(this.HFRCode))
                {
                    return null;
                }

                if(string.IsNullOrWhiteSpace(desc))
                {
                    return null;
                }

                // Replace is case-sensitive, so a lower-case "data linkage" stays in the label.
                desc = desc.Replace(SUFFIX_DATA_LINKAGE, string.Empty);
                desc = desc.Trim();

                if (string.IsNullOrWhiteSpace(desc))
                {
                    return null;
                }

                return string.Format("{0} - {1}", desc, this.HFRCode);
            }
        }
        /// <summary>
        /// Set only by GetTELBEZO2ConnectionTokenBased. Entries read from the connections file
        /// leave it null, and GetDbConnection then creates no connection for them.
        /// </summary>
        public string ConnectionString { get; private set; }
        [Browsable(false)]
        public TELBEZO2DatasetConfig Config
        {
            // Connection creation runs only when neither a config nor a connection exists yet. The
            // getter then returns _Config as it stands, which may be null.
            get
            {
                if (this._Config == null && this._Connection == null)
                {
                        this.GetDbConnection();
                }

                return this._Config;
            }
        }
        [Browsable(false)]
        private DbConnection Connection
        {
            // Created on first use. While it stays null, each access tries again, so callers such
            // as RunQueryLocally must handle a null result.
            get
            {
                if (this._Connection == null)
                {
                    this.GetDbConnection();
                }
                return this._Connection;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the connection from ConnectionString. A blank string, or any exception from the
        /// constructor, leaves both the connection and the config null instead of throwing.
        /// </summary>
        private void GetDbConnection(bool useExportForAnalysisFile = false)
        {

            try
            {
                if (!string.IsNullOrWhiteSpace(this.ConnectionString))
                {
                    _Connection = new DynamicSQlConnection(this.ConnectionString);
                }
                else
                {
                    _Connection = null;
                    _Config = null;
                }
            }
            catch
            {
                _Connection = null;
                _Config = null;
            }
        }

        /// <summary>
        /// Reads the connections file from the fixed folder. It returns null, not an empty list,
        /// when the folder is missing or when the search finds anything other than exactly one
        /// matching file.
        /// </summary>
        public static List<TELBEZO2Connection> GetTELBEZO2Connections()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo("C:\\OBLAREX");
            if (!directoryInfo.Exists)
            {
                return null;
            }
            var files = directoryInfo.GetFiles("MyConnsInfo.txt");
            if (files.Length == 0)
            {
                return null;
            }
            if (files.Length != 1)
            {
                return null;
            }
            return GetTELBEZO2Connections(files[0].FullName);
        }

        /// <summary>
        /// Parses one entry per line. A line is split on '|' with empty pieces dropped, and it
        /// needs at least two pieces. Each piece is matched against the prefixes; unknown pieces
        /// are ignored, and a later piece with the same prefix overwrites an earlier one. The entry
        /// is kept when at least one piece gave a usable value, so "Id:7|Foo:x" is kept with only
        /// Id set, while "Foo:x|Bar:y" is dropped. An empty file returns null, and a file with no
        /// usable line returns an empty list. A missing file throws from File.ReadAllLines.
        /// </summary>
        public static List<TELBEZO2Connection> GetTELBEZO2Connections(string targetFilename)
        {
            string[] lines = File.ReadAllLines(targetFilename);
            if (lines.Length == 0)
            {
                return null;
            }

            List<TELBEZO2Connection> connections = new List<TELBEZO2Connection>();

            foreach (var currentLine in lines)
            {
                string[] fields = currentLine.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                if (fields.Length >= 2)
                {
                    TELBEZO2Connection connection = new TELBEZO2Connection();
                    bool IsValid = false;
                    foreach (string field in fields)
                    {

                        if (field.StartsWith(PREFIX_ID, StringComparison.InvariantCultureIgnoreCase))
                        {
                            int id;
                            // The Id text is not trimmed first, but int.TryParse with its default
                            // styles accepts surrounding white space, so "Id: 7" still gives 7. An
                            // Id that does not parse does not by itself make the line valid.
                            if (int.TryParse(field.Substring(PREFIX_ID.Length), out id))
                            {
                                connection.Id = id;
                                IsValid = true;
                            }
                        }
                        else if (field.StartsWith(PREFIX_HOST, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string host = field.Substring(PREFIX_HOST.Length);
                            host = host?.Trim();
                            if (!string.IsNullOrWhiteSpace(host))
                            {
                                connection.Host = host;
                                IsValid = true;
                            }
                        }
                        else if (field.StartsWith(PREFIX_UNIT, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string hfrCode = field.Substring(PREFIX_UNIT.Length);
                            hfrCode = hfrCode?.Trim();
                            if (!string.IsNullOrWhiteSpace(hfrCode))
                            {
                                connection.HFRCode = hfrCode;
                                IsValid = true;
                            }
                        }
                        else if (field.StartsWith(PREFIX_STATUS, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string status = field.Substring(PREFIX_STATUS.Length);
                            status = status?.Trim();
                            if (!string.IsNullOrWhiteSpace(status))
                            {
                                connection.Status = status;
                                IsValid = true;
                            }
                        }
                        else if (field.StartsWith(PREFIX_LAST_CONNECT, StringComparison.InvariantCultureIgnoreCase))
                        {
                            DateTime lastUpdate;
                            // A value in none of the accepted layouts leaves LastConnect null
                            // without rejecting the line.
                            if (DateTime.TryParseExact(field.Substring(PREFIX_LAST_CONNECT.Length)?.Trim(), LAST_CONNECT_DATE_FORMATS, CultureInfo.CurrentCulture, DateTimeStyles.None, out lastUpdate))
                            {
                                connection.LastConnect = lastUpdate;
                                IsValid = true;
                            }
                        }
                        else if (field.StartsWith(PREFIX_DESCRIPTION, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string desc = field.Substring(PREFIX_DESCRIPTION.Length);
                            desc = desc?.Trim();
                            if (!string.IsNullOrWhiteSpace(desc))
                            {
                                connection.Description = desc;
                                IsValid = true;
                            }
                        }
                    }
                    if (IsValid)
                    {
                        connections.Add(connection);
                    }
                }
            }

            return connections;
        }

        /// <summary>
        /// Chooses among the entries that carry the given unit code. No match gives null and a
        /// single match is returned. With several matches, the single Active one wins; if none or
        /// more than one is Active, the first match in list order is returned. For example, matches
        /// with statuses Not Active, Active, Active return the Not Active entry, because two are
        /// Active. A null target matches entries that have no Unit.
        /// </summary>
        public static TELBEZO2Connection GetTELBEZO2Connection(IEnumerable<TELBEZO2Connection> connections, string targetHFRCode)
        {
            if (connections == null)
            {
                return null;
            }

            List<TELBEZO2Connection> matchingConnections = connections.Where(c => ( c.HFRCode == targetHFRCode)).ToList();
            if (matchingConnections.Count == 0)
            {
                return null;
            }
            else if (matchingConnections.Count == 1)
            {
                return matchingConnections.First();
            }

            List<TELBEZO2Connection> activeConnections = matchingConnections.Where(c => c.Status == ACTIVE).ToList();
            if (activeConnections.Count == 0)
            {
                return matchingConnections.First();
            }
            else if (activeConnections.Count == 1)
            {
                return activeConnections.First();
            }
            else
            {
                return matchingConnections.First();
            }
        }

        /// <summary>
        /// Builds an entry without reading the connections file. Only ConnectionString and the unit
        /// code are set, so Description, and with it QualifiedName, stay null.
        /// </summary>
        public static TELBEZO2Connection GetTELBEZO2ConnectionTokenBased(string connectionstring, string hfrcode)
        {
           return new TELBEZO2Connection
            {
                ConnectionString = connectionstring,
                HFRCode = hfrcode
            };
        }

        /// <summary>
        /// Throws if the file is missing, because the reading overload does not catch that case.
        /// </summary>
        public static TELBEZO2Connection GetTELBEZO2Connection(string targetFilename, string targetHFRCode)
        {
            return GetTELBEZO2Connection(GetTELBEZO2Connections(targetFilename), targetHFRCode);
        }

        /// <summary>
        /// Without a description it falls back to object.ToString, which gives the type name.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Description))
            {
                return base.ToString();
            }

            return this.Description;
        }

        #region For running Queries to the Database

        /// <summary>
        /// Runs a report query against the given entry. Without parameter values, the SQL runs as
        /// is and the ARV and MSD interpretation is skipped. Otherwise, values whose keys match no
        /// declared parameter are dropped, the rest are ordered by their position in the SQL, and
        /// the result is post-processed. Passing removeExtraColumns false keeps every column, as
        /// config loading does. With closeConnection false, the connection stays open for later
        /// queries.
        /// </summary>
        public static DataTable RunQuery(TELBEZO2Connection telbezo2Connection, Query query, Dictionary<string, object> param, Dictionary<int, ARV> arvCodes = null, Dictionary<int, MSDSupply> msdSupplies = null, bool removeExtraColumns = true, bool closeConnection = false)
        {
            #region no parameters provided
            if (param == null || param.Count == 0)
            {
                DataTable data = TELBEZO2Connection.RunQuery(query.Sql, null, telbezo2Connection, closeConnection);
                if (removeExtraColumns && data != null)
                {
                    GenericTools.RemoveExtraColumns(data);
                }
                return data;
            }
            #endregion

            #region compute paramValues preserving QueryParameter instances

            Dictionary<QueryParameter, object> paramValues = new Dictionary<QueryParameter, object>();

            foreach (KeyValuePair<string, object> kvp in param)
            {
                // SingleOrDefault throws if the query declares two parameters with the same
                // internal name.
                QueryParameter qparam = query.Parameters.Where(p => p.InternalName == kvp.Key).SingleOrDefault();
                if (qparam != null)
                {
                    paramValues[qparam] = kvp.Value;
                }
            }

            #endregion

            #region order parameter values in the order they appear in the sql text

            Dictionary<string, object> orderedParamValues = TELBEZO2Connection.GetOrderedParameterValues(query, paramValues);

            #endregion

            DataTable table = TELBEZO2Connection.RunQuery(query.Sql, orderedParamValues, telbezo2Connection, closeConnection);
            if (removeExtraColumns)
            {
                GenericTools.RemoveExtraColumns(table);
            }
            // ARV interpretation runs before MSD interpretation, and each runs only when its
            // dictionary is non-empty.
            if (arvCodes != null && arvCodes.Count > 0)
            {
                GenericTools.InterpretARVCode(table, arvCodes);
            }

            if (msdSupplies != null && msdSupplies.Count > 0)
            {
                GenericTools.InterpretMSDCode(table, msdSupplies, arvCodes);
            }
            return table;
        }

        private static int IndexOfParameterName(string sql, string name)
        {
            int index = sql.IndexOf(name);
            while (index >= 0)
            {
                int end = index + name.Length;
                if (name.Length == 0 || end >= sql.Length || !(char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
                {
                    return index;
                }
                index = sql.IndexOf(name, index + 1);
            }
            return -1;
        }

        private static Dictionary<string, object> GetOrderedParameterValues(Query query, Dictionary<QueryParameter, object> values)
        {
            Dictionary<int, QueryParameter> indexesOfQParams = new Dictionary<int, QueryParameter>();

            string querysql = query.Sql;

            foreach (KeyValuePair<QueryParameter, object> kvp in values)
            {
                // Position is the first occurrence of the name as a whole name, so "@id" is not
                // matched inside "@idx".
                int indexInSql = IndexOfParameterName(querysql, kvp.Key.InternalName);
                if (indexInSql < 0)
                {
                    // A supplied parameter that is missing from the SQL text aborts the whole
                    // query with a general Exception.
                    throw new Exception("Query parameter: " + kvp.Key.InternalName + " is invalid");
                }
                indexesOfQParams[indexInSql] = kvp.Key;
            }

            List<int> qParamIndexes = indexesOfQParams.Keys.OrderBy(i => i).ToList();

            Dictionary<string, object> paramValues = new Dictionary<string, object>();

            foreach (int paramIndex in qParamIndexes)
            {
                QueryParameter qParam = indexesOfQParams[paramIndex];
                paramValues[qParam.InternalName] = values[qParam];
            }

            return paramValues;
        }

        /// <summary>
        /// SECURITY NOTE : Only queries from TRUSTED SOURCES should call this method since only restricted commands are checked at this level.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        private static DataTable RunQuery(string sql, Dictionary<string, object> parameters, TELBEZO2Connection telbezo2Connection, bool closeConnection)
        {
            //First check for restricted sql commands
            if (DataModels.Models.Reporting.Query.IsRestrictedQueryCommand(sql))
            {
                // The query is rejected before any rewriting or connection use, so a restricted
                // query never opens a connection.
                throw new NotSupportedException("Command contains prohibited instructions");
            }

            // The rewritten SQL, not the caller's text, is what runs. Parameter order was already
            // computed on the caller's text.
            sql = DataModels.Models.Reporting.Query.GetCompatibleSqlServerQuery(sql);

            return TELBEZO2Connection.RunQueryLocally(sql, parameters, telbezo2Connection, closeConnection);
        }

        private static DataTable RunQueryLocally(string sql, Dictionary<string, object> parameters, TELBEZO2Connection telbezo2Connection, bool closeConnection)
        {
            // Set before the run and cleared only after a successful one, so if the query throws
            // it still names the entry whose query failed.
            TELBEZO2Connection.LastRunningTELBEZO2Connection = telbezo2Connection;

            // A blank connection string yields no connection, and the caller then receives null
            // instead of a table.
            if (telbezo2Connection.Connection == null)
            {
                return null;
            }

            DataTable queryResult = TELBEZO2Connection.RunQuery(sql, parameters, telbezo2Connection.Connection, telbezo2Connection._TargetDatabase, closeConnection);
            // Result tables are named with the entry's QualifiedName label.
            queryResult.TableName = telbezo2Connection.QualifiedName;
            TELBEZO2Connection.LastRunningTELBEZO2Connection = null;
            return queryResult;
        }

        /// <summary>
        /// Runs one command on an open or newly opened connection and loads every row into a new
        /// DataTable. The reader is disposed by the using block on every path, and the connection
        /// is closed only when closeConnection is true.
        /// </summary>
        private static DataTable RunQuery(string sql, Dictionary<string, object> parameters, DbConnection dbConnection, string targetDatabase, bool closeConnection)
        {
            #region connection state manipulation

            // The database is switched only when this call opens the connection and a target is
            // set; an already-open connection stays on its current database.
            if (dbConnection.State != ConnectionState.Open)
            {
                dbConnection.Open();
                if (!string.IsNullOrEmpty(targetDatabase))
                {
                    dbConnection.ChangeDatabase(targetDatabase);
                }
            }

            #endregion

            #region command manipulation

            DbCommand dbCommand = dbConnection.CreateCommand();
            dbCommand.CommandText = sql;
            dbCommand.CommandTimeout = TELBEZO2Connection.COMMAND_TIMEOUT;
            TELBEZO2Connection.SetQueryParameters(dbCommand, parameters);

            #endregion

            #region data reader manipulation

            using (DbDataReader dataReader = dbCommand.ExecuteReader())
            {
                #region load data into a data table

                DataTable table = new DataTable();
                // FillErrorHandler is passed so that a row that fails to load is added from its
                // raw values and loading carries on instead of throwing.
                table.Load(dataReader, LoadOption.PreserveChanges, new FillErrorEventHandler(TELBEZO2Connection.FillErrorHandler));
                #endregion

                dataReader.Close();

                if (closeConnection)
                {
                    dbConnection.Close();
                }

                return table;
            }

            #endregion
        }

        /// <summary>
        /// Parameters with a null value are skipped, so no parameter is added for them. Boxed
        /// DateTime values are typed Date. Any other value whose text parses as an integer is typed
        /// Int32 but keeps its original value, so the string "42" is sent as Int32, while "3.5"
        /// keeps the type the provider infers.
        /// </summary>
        private static void SetQueryParameters(DbCommand dbCommand, Dictionary<string, object> parameters)
        {
            if (parameters != null && parameters.Count > 0)
            {
                foreach (KeyValuePair<string, object> kvpParameter in parameters)
                {
                    if (kvpParameter.Value != null)
                    {
                        DbParameter parameter = dbCommand.CreateParameter();
                        parameter.ParameterName = kvpParameter.Key;
                        parameter.Value = kvpParameter.Value;

                        // This test is also true for a plain boxed DateTime, since a nullable
                        // value never boxes as a nullable.
                        if (kvpParameter.Value is DateTime?)
                        {
                            parameter.DbType = System.Data.DbType.Date;
                        }
                        else
                        {
                            int integer;
                            if (int.TryParse(kvpParameter.Value.ToString(), out integer))
                            {
                                parameter.DbType = DbType.Int32;
                            }
                        }
                        dbCommand.Parameters.Add(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Called by DataTable.Load for a row it cannot load. It copies the raw values into a new
        /// row, turning null into DBNull, adds that row and sets Continue, so the rest of the
        /// result still loads.
        /// </summary>
        private static void FillErrorHandler(object sender, FillErrorEventArgs e)
        {
            DataRow newRow = e.DataTable.NewRow();
            for (int i = 0; i < e.Values.Length; i++)
            {
                object val = e.Values[i];
                if (val == null)
                {
                    newRow[i] = DBNull.Value;
                }
                else
                {
                    newRow[i] = val;
                }
            }

            e.DataTable.Rows.Add(newRow);
            e.Continue = true;
        }

        #endregion

        #region For running Queries to Access Files

        /// <summary>
        /// Static, so every entry and every thread shares it. RunQueryLocally sets it while a query
        /// runs.
        /// </summary>
        public static TELBEZO2Connection LastRunningTELBEZO2Connection { get; private set; }

        #endregion

        #region Disposable pattern

        private bool disposedValue;

        /// <summary>
        /// With disposing true, the connection is closed and disposed and the target database is
        /// cleared. From the finalizer, only the flag changes. Every call after the first does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_Connection != null)
                    {
                        this._Connection.Close();
                        this._Connection.Dispose();
                        this._TargetDatabase = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Once Dispose has run, the finalizer has no work left, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        ~TELBEZO2Connection()
        {
            Dispose(disposing: false);
        }

        #endregion

        /// <summary>
        /// Returns the dataset's connection only when it is an OleDbConnection. A missing dataset,
        /// another connection type or any exception all give null.
        /// </summary>
        private static OleDbConnection GetDbConnection(LinkingTELBEZO2DatasetsConfig config, string exportForAnalysisFile)
        {
            try
            {
                Dataset dataset = Dataset.GetDataset(exportForAnalysisFile, config);

                if (dataset == null)
                {
                    return null;
                }

                OleDbConnection oleDbConnection = dataset.DbConnection as OleDbConnection;
                if (oleDbConnection != null)
                {
                    return oleDbConnection;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                //Return null instead of error or exception thrown
                return null;
            }
        }

        #endregion
    }
}
