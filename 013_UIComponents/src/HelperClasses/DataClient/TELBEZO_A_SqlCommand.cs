/*
 * Runs a query by handing it to a separate executable in the application's base directory, then
 * reads the results back from files and exposes them through IDbCommand. ExecuteReader packs the
 * command text, a file path taken from the owning connection and the collected parameters into a
 * JSON object. It encodes that object as Base64 and passes it as the process's only argument.
 * After the process exits, an error file in the result directory becomes an exception. Otherwise a
 * schema file and a data file are loaded into a DataTable and wrapped in a reader, and the result
 * directory is then deleted.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using LorlaZo.Models;

using Newtonsoft.Json;

namespace UIComponents.HelperClasses.DataClient;

public class TELBEZO_A_SqlCommand : IDbCommand
{
    public TELBEZO_A_SqlCommand(TELBEZO_A_DataConnection connection)
    {
        _connection = connection;
    }

    public IDbConnection Connection
    {
        get => _connection;
        // The cast throws if the value is any other IDbConnection type.
        set => _connection = (TELBEZO_A_DataConnection) value;
    }

    public IDbTransaction Transaction
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public string CommandText { get; set; }
    public int CommandTimeout { get; set; }

    public CommandType CommandType
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public IDataParameterCollection Parameters => _dataParameterCollection;

    public UpdateRowSource UpdatedRowSource
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public void Cancel()
    {
        throw new NotImplementedException();
    }

    public IDbDataParameter CreateParameter()
    {
        return new TELBEZO_A_DataParameter();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public int ExecuteNonQuery()
    {
        throw new NotImplementedException();
    }

    public IDataReader ExecuteReader()
    {
        // The connection string, with the ";legacyAccess" marker removed, is used directly as the
        // path of the data file.
        string FilePath = _connection.ConnectionString.Replace(";legacyAccess", string.Empty);

        ExecutionContextInformation executionContextInformation =
            new ExecutionContextInformation {CommandText = CommandText, FilePath = FilePath};

        // Each item is cast to TELBEZO_A_DataParameter, so a parameter of any other type in the
        // collection throws here.
        foreach (TELBEZO_A_DataParameter dataParameter in _dataParameterCollection)
        {
            executionContextInformation.CommandParameters.Add(
                new CommandParameter {ParameterName = dataParameter.ParameterName, Value = dataParameter.Value});
        }

        string Value = JsonConvert.SerializeObject(executionContextInformation);
        // Base64 output contains no quotes or spaces, so the JSON's own quotes and spaces cannot
        // be split or stripped when the string is parsed as a command-line argument.
        string parameterString = Convert.ToBase64String(Encoding.UTF8.GetBytes(Value));

        string executableLocation =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CTCA_32_Bit_ApplicationQueryExecutor.exe");

        try
        {
            System.Diagnostics.Process process = new()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = executableLocation,
                    Arguments = parameterString,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true
            };

            process.Start();
            // This blocks with no time limit until the executable ends, and the result files are
            // read only after that.
            process.WaitForExit();

            // Any file whose name ends in error.txt aborts the read, and the text of the first
            // such file becomes the exception message.
            if (Directory.GetFiles(executionContextInformation.ResultDirectory, "*error.txt").Any())
            {
                throw new Exception(
                    File.ReadAllText(Directory.GetFiles(executionContextInformation.ResultDirectory, "*error.txt")[0]));
            }

            DataTable results = new DataTable();

            // Indexing with [0] throws if no file matches, and the finally block still removes the
            // directory.
            string schemaLocation = Directory.GetFiles(executionContextInformation.ResultDirectory, "*schema")[0];

            string valueLocation = Directory.GetFiles(executionContextInformation.ResultDirectory, "*data")[0];

            if (File.Exists(schemaLocation) && File.Exists(valueLocation))
            {
                results.ReadXmlSchema(schemaLocation);
                results.ReadXml(valueLocation);
            }

            return new TELBEZO_A_IDataReader(results);
        }
        finally
        {
            // This runs after a normal return and after any exception above, so the result files
            // are cleaned up either way.
            Directory.Delete(executionContextInformation.ResultDirectory, true);
        }
    }

    public IDataReader ExecuteReader(CommandBehavior behavior)
    {
        throw new NotImplementedException();
    }

    public object ExecuteScalar()
    {
        throw new NotImplementedException();
    }

    public void Prepare()
    {
        throw new NotImplementedException();
    }

    protected virtual void Dispose(bool disposing)
    {
        // A second call returns here, and the flag is the only state this method changes.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
    }

    #region Private Objects

    /// <summary>
    ///     The _connection.
    /// </summary>
    private TELBEZO_A_DataConnection _connection;

    private bool _disposed;

    private readonly DataParameterCollection _dataParameterCollection = new();

    #endregion
}
