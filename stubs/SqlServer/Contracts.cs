// SQL Server stand-in: the types shared by the TDS front end (Tds*.cs) and the T-SQL engine on SQLite (Engine*.cs).
namespace SqlServerStandIn;

public enum SqlKind
{
    Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, Money,
    NVarChar, VarChar, NChar, Char, NText, Text, VarBinary, Binary, Image,
    DateTime, DateTime2, SmallDateTime, Date, Time, DateTimeOffset, UniqueIdentifier, Xml, Structured
}

/// <summary>A T-SQL type. Length is in characters for the N-types, in bytes otherwise; -1 means (max).</summary>
public sealed class SqlType
{
    public SqlKind Kind;
    public int Length;
    public byte Precision;
    public byte Scale;

    public SqlType(SqlKind kind, int length = 0, byte precision = 0, byte scale = 0)
    {
        Kind = kind; Length = length; Precision = precision; Scale = scale;
    }

    public bool IsString => Kind is SqlKind.NVarChar or SqlKind.VarChar or SqlKind.NChar or SqlKind.Char or SqlKind.NText or SqlKind.Text or SqlKind.Xml;
    public bool IsDate => Kind is SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.SmallDateTime or SqlKind.Date or SqlKind.DateTimeOffset;
    public override string ToString() => Length == 0 ? Kind.ToString().ToLowerInvariant() : $"{Kind.ToString().ToLowerInvariant()}({(Length < 0 ? "max" : Length.ToString())})";
}

public sealed class Column
{
    public string Name;
    public SqlType Type;
    public bool Nullable = true;
    public bool Identity;

    public Column(string name, SqlType type) { Name = name; Type = type; }
}

/// <summary>
/// Where the engine writes what a request gives back, in order. Values in rows are null for NULL, else
/// long, int, short, byte, bool, double, float, decimal, string, byte[], DateTime, DateTimeOffset, TimeSpan or Guid.
/// </summary>
public interface IResultSink
{
    void BeginResult(IReadOnlyList<Column> columns);
    void Row(object[] values);
    /// <summary>Ends a result set (DONE with its row count).</summary>
    void EndResult(long rowCount);
    /// <summary>A statement that returned no rows: DONE, with a count when count >= 0.</summary>
    void Done(long count);
    void Error(int number, byte severity, string message);
    void Info(string message);
    void ReturnStatus(int status);
    void ReturnValue(string name, SqlType type, object value);
    void DatabaseChanged(string newDatabase, string oldDatabase);
    void TransactionBegun(long id);
    void TransactionEnded(long id, bool committed);
}

public sealed class RpcParam
{
    public string Name;           // with its @, or empty when sent by position
    public SqlType Type;
    public object Value;          // null for NULL
    public bool Output;
    public List<Column> TableColumns;   // table-valued parameter: its columns (names may be empty on the wire)
    public List<object[]> TableRows;
}

public interface ISession : IDisposable
{
    string Database { get; }
    void ExecuteBatch(string sql, IResultSink sink);
    /// <summary>An RPC: sp_executesql, sp_prepexec and the like, or a procedure by name.</summary>
    void ExecuteRpc(string procName, IList<RpcParam> parameters, IResultSink sink);
    void BeginTransaction(IResultSink sink);
    void CommitTransaction(IResultSink sink);
    void RollbackTransaction(IResultSink sink);
    /// <summary>The rows of a BulkLoad packet, for the 'insert bulk' statement that came just before.</summary>
    void BulkLoad(IReadOnlyList<Column> columns, IEnumerable<object[]> rows, IResultSink sink);
    void Cancel();
}

public interface IEngine
{
    /// <summary>Opens a session on a database (the login's, or master when empty); throws SqlError when it does not exist.</summary>
    ISession Open(string database, string user, int spid);
}

public sealed class SqlError : Exception
{
    public int Number;
    public byte Severity;
    public SqlError(int number, string message, byte severity = 16) : base(message) { Number = number; Severity = severity; }
}
