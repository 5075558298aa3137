/*
 * Copies every table and view of an OLE DB source file into a freshly created SQL Server database,
 * then writes a JSON record describing the result. Main drops and recreates the target database
 * through master and reads each source table through one shared OleDbConnection. For each table it
 * builds a matching SQL table with GetSqlType and streams the rows in with SqlBulkCopy. The
 * base-class objects creator then runs against the new database through the SystemDataCompatible
 * wrappers. A FileConverted record is saved as a GUID-named file, and the exit code is 2 for bad
 * arguments, 1 for a fatal failure and 0 for success.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Microsoft.Data.SqlClient;
using CoreComponents.Logging;
using Newtonsoft.Json;
using UIComponents.HelperClasses;
using UIComponents.HelperClasses.Migration;
using UIComponents.Models;
using System.Text;
using System.Linq;
using System.Threading;

class Program
{
  static void Main(string[] args)
  {
    // All five positional arguments are required, and exit code 2 reports a usage error before any
    // logging or database work starts.
    if (args.Length < 5)
    {
      Console.Error.WriteLine("Usage: ImporterWorker <accessFilePath> <targetDbName> <serverConnString> <oleDbProvider> <logPath>");
      Environment.ExitCode = 2;
      return;
    }

    string accessFilePath = args[0];
    string targetDbName = args[1];
    string serverConnString = args[2];
    string oleDbProvider = args[3];
    string logPath = args[4];
    // Thirty minutes in seconds (1800), used for the DDL commands here and also passed to the
    // objects creator.
    int commandTimeOut = (int)TimeSpan.FromMinutes(30).TotalSeconds;

    var logger = new CoreComponents.Logging.Logger(logPath, "SQLImports", true);

    // Routes messages to the logger's Error or Info level, and is passed as the Action argument to
    // CreateTableSchema.
    void log(string msg, bool isError = false)
    {
      if (isError) logger.Error(msg); else logger.Info(msg);

    }

    // Builds one CREATE TABLE statement from the reader's schema table, with one column per schema
    // row, mapping type and size through GetSqlType and AllowDBNull to NULL or NOT NULL. Closing
    // brackets are doubled, so a name like a]b becomes [a]]b]. Failures are logged and rethrown so
    // the caller's retry loop sees them.
    void CreateTableSchema(string targetConnString, string tableName, DataTable schema, Action<string, bool> log)
    {
      string sql = "CREATE TABLE [" + tableName.Replace("]", "]]") + "] (";
      // On a retry the table left by the failed attempt is dropped first, so CREATE TABLE runs again.
      sql = "IF OBJECT_ID(@tableName) IS NOT NULL DROP TABLE [" + tableName.Replace("]", "]]") + "]; " + sql;
      bool first = true;
      foreach (DataRow col in schema.Rows)
      {
        if (!first) sql += ", ";
        first = false;
        string colName = col["ColumnName"]?.ToString();
        Type colType = col["DataType"] as Type;
        // A missing or non-int ColumnSize becomes -1, which GetSqlType treats as unbounded, and a
        // missing AllowDBNull defaults to nullable.
        int colSize = (col["ColumnSize"] as int?) ?? -1;
        bool allowNull = (col["AllowDBNull"] as bool?) ?? true;
        string sqlType = GetSqlType(colType, colSize);
        sql += $"[{colName?.Replace("]", "]]")}] {sqlType} {(allowNull ? "NULL" : "NOT NULL")}";
      }
      sql += ")";

      try
      {
        using (var conn = new SqlConnection(targetConnString))
        {
          conn.Open();
          using (var cmd = conn.CreateCommand())
          {
            cmd.CommandText = sql;
            cmd.CommandTimeout = commandTimeOut;
            // OBJECT_ID receives the same bracketed, escaped name that the DROP uses, so the
            // existence check matches the table that would be dropped.
            cmd.Parameters.AddWithValue("@tableName", "[" + tableName.Replace("]", "]]") + "]");
            cmd.ExecuteNonQuery();
            log("Table schema created: " + tableName, false);
          }
        }
      }
      catch (Exception ex)
      {
        log("Failed to create table schema for " + tableName + ": " + ex.Message, true);
        throw;
      }
    }

    // Start time for the total-duration line logged at the end.
    DateTime start = DateTime.Now;
    log($"ImporterWorker started for {accessFilePath} -> {targetDbName}");
    try
    {
      // create target database with retries
      string masterConnStr = new SqlConnectionStringBuilder(serverConnString) { InitialCatalog = "master" }.ConnectionString;
      // Up to three attempts to drop and recreate the database: failure n waits n seconds (1s,
      // then 2s), and the third failure propagates to the fatal handler.
      int createAttempt = 0;
      while (true)
      {
        try
        {
          using (var masterConn = new SqlConnection(masterConnStr))
          {
            masterConn.Open();
            using (var cmd = masterConn.CreateCommand())
            {
              cmd.CommandTimeout = commandTimeOut;
              cmd.CommandText = "SELECT DB_ID(@name)";
              cmd.Parameters.AddWithValue("@name", targetDbName);
              var res = cmd.ExecuteScalar();
              // DB_ID yields NULL for an unknown name, so a null or DBNull result means the
              // database does not exist yet.
              bool exists = (res != null && res != DBNull.Value);
              var safeDb = targetDbName.Replace("]", "]]");
              if (exists)
              {
                cmd.Parameters.Clear();
                // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions and rolls back
                // their work, so open connections cannot block the DROP.
                cmd.CommandText = $"ALTER DATABASE [{safeDb}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE [{safeDb}]";
                cmd.ExecuteNonQuery();
                log($"Database {targetDbName} dropped");
              }

              // The command is reused, so the @name parameter from the DB_ID query is cleared
              // before the DDL runs.
              cmd.Parameters.Clear();
              cmd.CommandText = "CREATE DATABASE [" + safeDb + "]";
              cmd.ExecuteNonQuery();
              if (exists)
              {
                log($"Database {targetDbName} recreated");
              }
              else
              {
                log($"Database {targetDbName} created");
              }
            }
          }
          break; // success
        }
        catch (Exception ex)
        {
          createAttempt++;
          log($"Recreate database attempt {createAttempt} failed: {ex.Message}", true);
          if (createAttempt >= 3) throw;
          Thread.Sleep(1000 * createAttempt);
        }
      }

      // Connection string for the new database, reused for schema creation, bulk copy, the objects
      // creator and the JSON record.
      var builder = new SqlConnectionStringBuilder(serverConnString) { InitialCatalog = targetDbName };
      try
      {
        // The retry keys are set inside a try, so if the builder rejects them the string is kept
        // without them instead of aborting the run.
        builder["ConnectRetryCount"] = 3;
        builder["ConnectRetryInterval"] = 10;
      }
      catch { }
      string targetConnString = builder.ConnectionString;

      string accessConnString = $"Provider={oleDbProvider};Data Source={accessFilePath};Persist Security Info=False;";

      using (var con = new OleDbConnection(accessConnString))
      {
        con.Open();

        DataTable tables = con.GetSchema("Tables");
        foreach (DataRow row in tables.Rows)
        {
          var tableType = row["TABLE_TYPE"]?.ToString();
          // Only rows whose TABLE_TYPE is TABLE or VIEW, compared case-insensitively, are
          // imported, and every other type is skipped.
          if (tableType == null || !(tableType.Equals("TABLE", StringComparison.OrdinalIgnoreCase) || tableType.Equals("VIEW", StringComparison.OrdinalIgnoreCase))) continue;
          var tableName = row["TABLE_NAME"]?.ToString();
          if (string.IsNullOrEmpty(tableName)) continue;

          log($"Importing table {tableName}..");
          int importAttempt = 0;
          bool finished = false;
          // Each table gets up to three attempts with the same 1s and 2s back-off. A retry
          // re-reads the source from the start, and CreateTableSchema drops the partial target
          // table first, so rows from the failed attempt are not kept.
          while (!finished && importAttempt < 3)
          {
            importAttempt++;
            try
            {
              // SequentialAccess lets the bulk copy read columns in order as it streams them.
              using (var cmd = new OleDbCommand($"SELECT * FROM [{tableName}]", con))
              using (var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult))
              {
                var schema = reader.GetSchemaTable();
                if (schema == null)
                {
                  log($"Unable to get schema for table {tableName}", true);
                  throw new InvalidOperationException("Schema missing");
                }

                CreateTableSchema(targetConnString, tableName, schema, log);

                using (var targetConn = new SqlConnection(targetConnString))
                {
                  targetConn.Open();
                  // TableLock takes a bulk-update lock for the whole load, BulkCopyTimeout 0
                  // removes the time limit, and rows are sent in batches of 5000.
                  using (var bulkCopy = new SqlBulkCopy(targetConn, SqlBulkCopyOptions.TableLock, null)
                  {
                    DestinationTableName = $"[{tableName.Replace("]", "]]")}]",
                    BatchSize = 5000,
                    BulkCopyTimeout = 0
                  })
                  {
                    // map columns
                    if (schema != null)
                    {
                      // Columns are mapped by name because the target table was built from this
                      // same schema, and any mapping that fails to add is skipped.
                      foreach (DataRow col in schema.Rows)
                      {
                        string colName = col["ColumnName"]?.ToString();
                        if (string.IsNullOrEmpty(colName)) continue;
                        try { bulkCopy.ColumnMappings.Add(colName, colName); }
                        catch { }
                      }
                    }

                    // The open reader feeds the server directly, so rows go from source to target
                    // without an intermediate DataTable.
                    bulkCopy.WriteToServer(reader);
                    log($"Finished table {tableName}");
                    finished = true;
                  }
                }
              }
            }
            catch (Exception ex)
            {
              log($"Import attempt {importAttempt} for table {tableName} failed: {ex.Message}", true);
              if (importAttempt >= 3) throw;
              Thread.Sleep(1000 * importAttempt);
            }
          }
        }

        // Runs only after the table loop finishes, against the new database, with SqlClient-based
        // connections supplied by the derived creator.
        var creator = new ImporterWorker.CompatibleMsAccesObjectsCreator(builder.ConnectionString, commandTimeOut);
        creator.CreateDatabaseObjects();

        // Spaced keywords such as Trust Server Certificate are rewritten to their one-word forms
        // before the string goes into the JSON record.
        string sqlConnectionString = FixConnectionStringKeyWrods(targetConnString);
        string facilityName = GetFacilityName(targetDbName);

        var fileConverted = new FileConverted()
        {
          LongExceptionMessage = string.Empty,
          ExceptionMessage = string.Empty,
          MSAccessFilePath = accessFilePath,
          SQL_Server_ConnectionString = sqlConnectionString,
          FacilityName = facilityName
        };

        string jsonContent = JsonConvert.SerializeObject(fileConverted);
        var appFolder = GenericTools.GetAppFacilitiesFileConvertedFolder();
        // A new GUID for each run gives the output file a unique name in the facilities folder.
        string fileName = Guid.NewGuid().ToString() + ".json";
        File.WriteAllText(Path.Combine(appFolder, fileName), jsonContent);

        // Total seconds are rounded first and then split, so 125.6s rounds to 126 and is logged as
        // 2m 6s.
        TimeSpan span = DateTime.Now - start;
        double seconds = Math.Round(span.TotalSeconds);
        int minutes = (int)(seconds / 60);
        int remainingSeconds = (int)(seconds % 60);
        log($"Import complete. Total time taken: {minutes}m {remainingSeconds}s");
        Environment.ExitCode = 0;
      }
    }
    catch (Exception ex)
    {
      // Any failure, including a third failed database or table attempt, ends here with the full
      // exception and exit code 1, and no JSON file is written.
      log("Fatal error: " + ex.ToString(), true);
      Environment.ExitCode = 1;
    }
  }

  /// <summary>
  /// Maps a CLR type from the reader's schema to a SQL Server column type, and a null or unlisted
  /// type falls back to NVARCHAR(MAX).
  /// </summary>
  static string GetSqlType(Type type, int columnSize)
  {
    if (type == null) return "NVARCHAR(MAX)";
    if (type == typeof(string))
    {
      // Strings of up to 4000 characters keep their length, so size 255 gives NVARCHAR(255), while
      // 0, -1 or anything above 4000 becomes NVARCHAR(MAX).
      if (columnSize <= 0 || columnSize > 4000) return "NVARCHAR(MAX)";
      return $"NVARCHAR({Math.Min(columnSize, 4000)})";
    }
    if (type == typeof(Int16) || type == typeof(short)) return "SMALLINT";
    if (type == typeof(Int32) || type == typeof(int)) return "INT";
    if (type == typeof(Int64) || type == typeof(long)) return "BIGINT";
    if (type == typeof(Guid)) return "UNIQUEIDENTIFIER";
    if (type == typeof(byte[])) return "VARBINARY(MAX)";
    // Every decimal becomes DECIMAL(18,4), whatever its source precision and scale.
    if (type == typeof(decimal)) return "DECIMAL(18,4)";
    if (type == typeof(double) || type == typeof(float)) return "FLOAT";
    if (type == typeof(bool)) return "BIT";
    if (type == typeof(DateTime)) return "DATETIME2";
    return "NVARCHAR(MAX)";
  }

  /// <summary>
  /// Each replacement is a plain, case-sensitive substring swap, and null or blank input is
  /// returned unchanged.
  /// </summary>
  static string FixConnectionStringKeyWrods(string connectionString)
  {
    if (string.IsNullOrWhiteSpace(connectionString)) return connectionString;
    var sb = new StringBuilder(connectionString);
    sb.Replace("Multiple Active Result Sets", "MultipleActiveResultSets");
    sb.Replace("Trust Server Certificate", "TrustServerCertificate");
    sb.Replace("Connect Retry Count", "ConnectRetryCount");
    sb.Replace("Connect Retry Interval", "ConnectRetryInterval");
    return sb.ToString();
  }

  /// <summary>
  /// Removes _ctca_db and turns underscores into hyphens, so ab_12_ctca_db gives hfrCode ab-12,
  /// which is then looked up by FacilityNumber. With no match, an empty code or an empty list, the
  /// result is a random 32-character GUID string.
  /// </summary>
  static string GetFacilityName(string dbName)
  {
    var hfrCode = dbName.Replace("_ctca_db", "");
    hfrCode = hfrCode.Replace("_", "-");
    string facilityName = Guid.NewGuid().ToString("N");
    if (!string.IsNullOrEmpty(hfrCode))
    {
      var hfrFacilities = new HFRFacilityInfo().UpdatedFacilityList;
      if (hfrFacilities != null && hfrFacilities.Count > 0)
      {
        // SingleOrDefault throws if two facilities share the number, and that exception reaches
        // Main's fatal handler.
        var hfrFacility = hfrFacilities.SingleOrDefault(f => f.FacilityNumber == hfrCode);
        facilityName = hfrFacility == null ? facilityName : hfrFacility.FacilityFullName;
      }
    }
    return facilityName;
  }
}

namespace ImporterWorker
{
  /// <summary>
  /// Overrides only the connection factory of the shared creator, so it returns the wrapper below,
  /// which is built on Microsoft.Data.SqlClient.
  /// </summary>
  public class CompatibleMsAccesObjectsCreator : UIComponents.HelperClasses.Migration.CompatibleMsAccesObjectsCreator
  {
    public CompatibleMsAccesObjectsCreator(string destinationConnectionString, int commandTimeout) : base(destinationConnectionString, commandTimeout)
    {
    }
    protected override ISystemDataCompatibleConnection CreateSystemDataCompatibleConnection()
    {
      return new SystemDataCompatibleConnection(DestinationConnectionString);
    }
  }
  /// <summary>
  /// Adapts a SqlConnection to ISystemDataCompatibleConnection, and after Dispose both Open and
  /// CreateCommand throw ObjectDisposedException.
  /// </summary>
  class SystemDataCompatibleConnection : ISystemDataCompatibleConnection, IDisposable
  {
    private SqlConnection _sqlConnection;
    private bool _disposed = false;
    public SystemDataCompatibleConnection(string connectionString)
    {
      _sqlConnection = new SqlConnection(connectionString);
    }
    public void Open()
    {
      if (_disposed) throw new ObjectDisposedException(nameof(SystemDataCompatibleConnection));
      _sqlConnection.Open();
    }
    public ISystemDataCompatibleCommand CreateCommand()
    {
      if (_disposed) throw new ObjectDisposedException(nameof(SystemDataCompatibleConnection));
      // Each call wraps a new SqlCommand bound to this connection.
      return new SystemDataCompatibleCommand(_sqlConnection.CreateCommand());
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
      if (_disposed) return;
      _disposed = true;
    }
    ~SystemDataCompatibleConnection()
    {
      Dispose(false);
    }
  }



  /// <summary>
  /// Passes the wrapped SqlCommand's text, timeout and ExecuteScalar through to the base creator.
  /// </summary>
  class SystemDataCompatibleCommand : ISystemDataCompatibleCommand, IDisposable
  {
    private SqlCommand _sqlCommand;
    private bool _disposed = false;
    public SystemDataCompatibleCommand(SqlCommand sqlCommand)
    {
      _sqlCommand = sqlCommand;
    }
    public string CommandText
    {
      get { return _sqlCommand.CommandText; }
      set { _sqlCommand.CommandText = value; }
    }
    public int CommandTimeout
    {
      get { return _sqlCommand.CommandTimeout; }
      set { _sqlCommand.CommandTimeout = value; }
    }
    public object ExecuteScalar()
    {
      return _sqlCommand.ExecuteScalar();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
      if (_disposed) return;
      _disposed = true;
    }
    ~SystemDataCompatibleCommand()
    {
      Dispose(false);
    }
  }
}
