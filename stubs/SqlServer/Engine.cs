// SQL Server stand-in: the server's databases, one SQLite file each (<name>.db) in the data folder; master is always there.
// One request runs at a time (a lock over the whole engine), which keeps SQLite, the catalog and the files consistent.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class SqlEngine : IEngine
{
    public readonly string DataFolder;
    public readonly object Lock = new();
    readonly List<Session> sessions = new();

    public SqlEngine(string dataFolder)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(DataFolder);
        if (!DatabaseExists("master")) CreateDatabase("master");
    }

    public ISession Open(string database, string user, int spid)
    {
        lock (Lock)
        {
            var s = new Session(this, string.IsNullOrEmpty(database) ? "master" : database, user, spid);
            sessions.Add(s);
            return s;
        }
    }

    internal void Closed(Session s) { lock (Lock) sessions.Remove(s); }

    internal IReadOnlyList<Session> Sessions => sessions;

    public IEnumerable<string> Databases() =>
        Directory.GetFiles(DataFolder, "*.db").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only master and tempdb stand for system databases here; model and msdb, which SQL Server
    /// always has, exist only when their files do.
    /// </summary>
    public bool DatabaseExists(string name) => name != null && (name.Equals("tempdb", StringComparison.OrdinalIgnoreCase) || CanonicalName(name) != null);

    /// <summary>The database's name as its file spells it, or null when there is none.</summary>
    public string CanonicalName(string name) =>
        name.Equals("tempdb", StringComparison.OrdinalIgnoreCase) ? "tempdb" : Databases().FirstOrDefault(d => d.Equals(name, StringComparison.OrdinalIgnoreCase));

    public string FilePath(string name) => Path.Combine(DataFolder, (CanonicalName(name) ?? name) + ".db");

    public int DatabaseId(string name)
    {
        name = CanonicalName(name);
        if (name == null) return 0;
        if (name.Equals("master", StringComparison.OrdinalIgnoreCase)) return 1;
        if (name == "tempdb") return 2;
        // stable for a name: 5 and up, as user databases are on SQL Server
        uint h = 2166136261;
        // User database ids come from a hash of the lower-cased name, so a database that is
        // dropped and made again keeps its id; SQL Server gives ids as databases are created.
        foreach (char c in name.ToLowerInvariant()) h = (h ^ c) * 16777619;
        return 5 + (int)(h % 30000);
    }

    public string DatabaseName(long id) =>
        id == 1 ? "master" : id == 2 ? "tempdb" : Databases().FirstOrDefault(d => DatabaseId(d) == id);

    public void CreateDatabase(string name)
    {
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Length == 0 || name.Length > 128)
            throw new SqlError(1038, $"The database name '{name}' is not valid.");
        if (DatabaseExists(name)) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
        using var c = new SqliteConnection(ConnectionString(Path.Combine(DataFolder, name + ".db")));
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode=WAL; CREATE TABLE IF NOT EXISTS __tsql_objects (type TEXT NOT NULL, schema_name TEXT NOT NULL COLLATE NOCASE, name TEXT NOT NULL COLLATE NOCASE, definition TEXT, PRIMARY KEY (type, schema_name, name));";
        cmd.ExecuteNonQuery();
    }

    public void DropDatabase(string name)
    {
        string canonical = CanonicalName(name) ?? throw new SqlError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission.");
        if (canonical.Equals("master", StringComparison.OrdinalIgnoreCase) || canonical == "tempdb")
            throw new SqlError(3708, $"Cannot drop the database '{canonical}' because it is a system database.");
        foreach (var s in sessions) s.DatabaseDropped(canonical);
        foreach (var suffix in new[] { "", "-wal", "-shm", "-journal" })
            File.Delete(Path.Combine(DataFolder, canonical + ".db" + suffix));
    }

    public static string ConnectionString(string file) => new SqliteConnectionStringBuilder { DataSource = file, Pooling = false, DefaultTimeout = 5 }.ToString();
}
