// SQL Server stand-in: CREATE/ALTER/DROP of databases, schemas, tables, indexes, types, views, procedures and functions,
// and sp_rename. Tables keep their T-SQL column types as SQLite's declared types; what SQLite has no state for
// (constraint names, foreign keys added later, database options) changes nothing and succeeds.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

public sealed partial class Session
{
    static readonly HashSet<string> ColumnOptions = new(StringComparer.OrdinalIgnoreCase)
    {
        "IDENTITY", "NULL", "NOT", "DEFAULT", "CONSTRAINT", "PRIMARY", "UNIQUE", "REFERENCES", "COLLATE", "CHECK",
        "ROWGUIDCOL", "SPARSE", "FOREIGN", "FILESTREAM", "MASKED", "GENERATED", "CLUSTERED", "NONCLUSTERED"
    };

    HashSet<string> schemas;
    readonly Dictionary<string, UserFunction> functions = new(StringComparer.OrdinalIgnoreCase);

    sealed record TableName(string Db, string Schema, string Name, bool Temp)
    {
        public string SqliteName => Schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? Name : Schema + "." + Name;
        public string Prefix(string current) => Temp ? "temp." : Db != null && !Db.Equals(current, StringComparison.OrdinalIgnoreCase) ? Translator.Q(Db) + "." : "";
    }

    static TableName ParseName(List<Token> t, int s, int e)
    {
        var parts = new List<string>();
        for (int i = s; i < e; i++)
        {
            if (t[i].IsSym(".")) { if (i + 1 < e && t[i + 1].IsSym(".")) parts.Add(""); continue; }
            parts.Add(t[i].Text);
        }
        if (parts.Count == 4) parts.RemoveAt(0);
        string db = parts.Count == 3 ? parts[0] : null;
        string schema = parts.Count >= 2 && parts[^2] != "" ? parts[^2] : "dbo";
        string name = parts[^1];
        bool temp = name.StartsWith("#") || (db != null && db.Equals("tempdb", StringComparison.OrdinalIgnoreCase));
        return new TableName(temp ? null : db, schema, name, temp);
    }

    string Ref(TableName n)
    {
        if (n.Db != null && !n.Db.Equals(Database, StringComparison.OrdinalIgnoreCase))
        {
            var tr = new Translator(this);
            tr.Attach.Add(n.Db);
            Command("SELECT 1", tr).Dispose();
        }
        return n.Prefix(Database) + Translator.Q(n.SqliteName);
    }

    internal void InvalidateCatalog()
    {
        schemas = null;
        functions.Clear();
    }

    void Ddl(List<Token> t)
    {
        string verb = t[0].Upper;
        int i = 1;
        if (verb == "TRUNCATE")
        {
            var n = ParseName(t, 2, NameEnd(t, 2));
            Run($"DELETE FROM {Ref(n)}");
            return;
        }
        bool unique = false;
        // CLUSTERED and NONCLUSTERED are read and dropped, so every index is a plain SQLite index.
        while (i < t.Count && (t[i].Is("UNIQUE") || t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED"))) { unique |= t[i].Is("UNIQUE"); i++; }
        string what = t[i].Upper;
        i++;
        bool ifExists = false;
        if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) { ifExists = true; i += 2; }
        InvalidateCatalog();
        switch (verb + " " + what)
        {
            case "CREATE TABLE": CreateTable(t, i); return;
            case "ALTER TABLE": AlterTable(t, i); return;
            case "DROP TABLE":
                foreach (var (s, e) in Lexer.SplitCommas(t, i, t.Count))
                    Run($"DROP TABLE {(ifExists ? "IF EXISTS " : "")}{Ref(ParseName(t, s, e))}");
                return;
            case "CREATE INDEX": CreateIndex(t, i, unique); return;
            case "DROP INDEX":
                foreach (var (s, e) in Lexer.SplitCommas(t, i, t.Count))
                {
                    int on = FindTop(t, s, e, "ON");
                    string index;
                    TableName table;
                    if (on >= 0) { index = t[s].Text; table = ParseName(t, on + 1, NameEnd(t, on + 1)); }
                    else { table = ParseName(t, s, e - 2); index = t[e - 1].Text; }
                    Run($"DROP INDEX {(ifExists ? "IF EXISTS " : "")}{(table.Temp ? "temp." : "")}{Translator.Q(table.SqliteName + "." + index)}");
                }
                return;
            // These statements succeed and change nothing: there are no logins, users, roles,
            // statistics or schema transfers here.
            case "ALTER INDEX": case "CREATE STATISTICS": case "DROP STATISTICS": case "UPDATE STATISTICS":
            case "CREATE LOGIN": case "CREATE USER": case "CREATE ROLE": case "ALTER LOGIN": case "ALTER USER": case "ALTER ROLE":
            case "DROP LOGIN": case "DROP USER": case "ALTER AUTHORIZATION": case "ALTER SCHEMA":
                return;
            case "CREATE SCHEMA":
            {
                string name = t[i].Text;
                if (IsSchema(name)) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
                SaveObject("SCHEMA", name, name, null);
                return;
            }
            case "DROP SCHEMA":
                // Only the schema's row goes; SQL Server refuses to drop a schema that still holds
                // objects, while here its tables stay under the schema name.
                DropObject("SCHEMA", t[i].Text, t[i].Text, ifExists);
                return;
            case "CREATE TYPE":
            {
                var n = ParseName(t, i, NameEnd(t, i));
                int k = NameEnd(t, i);
                if (t[k].Is("AS") && t[k + 1].Is("TABLE"))
                {
                    int open = k + 2, close = Lexer.Close(t, open);
                    SaveObject("TT", n.Schema, n.Name, Slice(t, open + 1, close));
                }
                else if (t[k].Is("FROM")) SaveObject("AT", n.Schema, n.Name, Slice(t, k + 1, t.Count));
                return;
            }
            case "DROP TYPE":
            {
                var n = ParseName(t, i, NameEnd(t, i));
                if (Objects("TT", n.Schema, n.Name) != null) DropObject("TT", n.Schema, n.Name, ifExists);
                else DropObject("AT", n.Schema, n.Name, ifExists);
                return;
            }
            case "DROP PROCEDURE": case "DROP PROC": case "DROP FUNCTION":
                foreach (var (s, e) in Lexer.SplitCommas(t, i, t.Count))
                {
                    var n = ParseName(t, s, e);
                    DropObject(what == "FUNCTION" ? "FN" : "P", n.Schema, n.Name, ifExists);
                }
                return;
            case "DROP VIEW":
                foreach (var (s, e) in Lexer.SplitCommas(t, i, t.Count))
                    Run($"DROP VIEW {(ifExists ? "IF EXISTS " : "")}{Ref(ParseName(t, s, e))}");
                return;
            // Triggers are accepted and dropped without effect.
            case "DROP TRIGGER": return;
            case "CREATE DATABASE":
                Engine.CreateDatabase(t[i].Text);
                return;
            case "DROP DATABASE":
                foreach (var (s, e) in Lexer.SplitCommas(t, i, t.Count))
                {
                    string name = t[s].Text;
                    if (!Engine.DatabaseExists(name)) { if (ifExists) continue; throw new SqlError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission."); }
                    // SQL Server refuses the drop while any connection uses the database; here
                    // only this session's database is checked.
                    if (name.Equals(Database, StringComparison.OrdinalIgnoreCase)) throw new SqlError(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
                    Engine.DropDatabase(name);
                }
                return;
            case "ALTER DATABASE":
                if (!t[i].Is("CURRENT") && !Engine.DatabaseExists(t[i].Text))
                    throw new SqlError(5011, $"User does not have permission to alter database '{t[i].Text}', the database does not exist, or the database is not in a state that allows access checks.", 14);
                // Database options are not kept, so any ALTER DATABASE on an existing database
                // succeeds without effect.
                return;
        }
        throw new SqlError(102, $"Incorrect syntax near '{what}': {verb} {what} is not run by this stand-in.", 15);
    }

    static string Slice(List<Token> t, int s, int e) => string.Join(" ", t.Skip(s).Take(e - s).Select(x => x.ToString()));

    // ---------------------------------------------------------------- tables

    void CreateTable(List<Token> t, int i)
    {
        int nameEnd = NameEnd(t, i);
        var n = ParseName(t, i, nameEnd);
        if (!t[nameEnd].IsSym("(")) throw new SqlError(102, $"Incorrect syntax near '{t[nameEnd]}'.", 15);
        int close = Lexer.Close(t, nameEnd);
        string cols = ColumnDefinitions(t, nameEnd + 1, close, out _);
        Run($"CREATE TABLE {Ref(n)} ({cols})");
    }

    sealed class ColumnDef
    {
        public string Name;
        public SqlType Type;
        public bool NotNull, Identity, PrimaryKey, Unique;
        public List<Token> Default;
        public int DefaultStart;
    }

    /// <summary>SQLite column definitions for T-SQL ones: types kept as declared, IDENTITY keys as INTEGER PRIMARY KEY
    /// AUTOINCREMENT, text compared without case; foreign keys and checks are left out.</summary>
    string ColumnDefinitions(List<Token> t, int s, int e, out List<(string Name, SqlType Type)> columns)
    {
        var defs = new List<ColumnDef>();
        List<string> primaryKey = null;
        var uniques = new List<List<string>>();
        foreach (var (ps, pe) in Lexer.SplitCommas(t, s, e))
        {
            int k = ps;
            // Constraint names are skipped and not kept, so a later DROP CONSTRAINT has nothing to
            // act on.
            if (t[k].Is("CONSTRAINT")) k += 2;
            if (t[k].Is("PRIMARY") || t[k].Is("UNIQUE"))
            {
                int open = k;
                while (!t[open].IsSym("(")) open++;
                var keys = KeyColumns(t, open);
                if (t[k].Is("PRIMARY")) primaryKey = keys; else uniques.Add(keys);
                continue;
            }
            // Foreign keys and checks are not created, so the errors SQL Server gives for rows
            // that break them never come.
            if (t[k].Is("FOREIGN") || t[k].Is("CHECK") || t[k].Is("INDEX") || t[k].Is("PERIOD")) continue;
            defs.Add(ParseColumn(t, ps, pe));
        }
        columns = defs.Select(d => (d.Name, d.Type)).ToList();
        // When more than one column says PRIMARY KEY inline, no key is made here, where SQL Server
        // rejects the table.
        if (primaryKey == null && defs.Count(d => d.PrimaryKey) == 1) primaryKey = new List<string> { defs.First(d => d.PrimaryKey).Name };
        var sb = new StringBuilder();
        foreach (var d in defs)
        {
            if (sb.Length > 0) sb.Append(", ");
            bool rowid = d.Identity && primaryKey != null && primaryKey.Count == 1 && primaryKey[0].Equals(d.Name, StringComparison.OrdinalIgnoreCase);
            sb.Append(ColumnSql(d, rowid, false));
        }
        bool identityKey = primaryKey != null && primaryKey.Count == 1 && defs.Any(d => d.Identity && d.Name.Equals(primaryKey[0], StringComparison.OrdinalIgnoreCase));
        if (primaryKey != null && !identityKey) sb.Append(", PRIMARY KEY (").Append(string.Join(", ", primaryKey.Select(Translator.Q))).Append(')');
        foreach (var u in uniques) sb.Append(", UNIQUE (").Append(string.Join(", ", u.Select(Translator.Q))).Append(')');
        return sb.ToString();
    }

    static List<string> KeyColumns(List<Token> t, int open)
    {
        int close = Lexer.Close(t, open);
        return Lexer.SplitCommas(t, open + 1, close).Select(p => t[p.s].Text).ToList();
    }

    ColumnDef ParseColumn(List<Token> t, int s, int e)
    {
        var d = new ColumnDef { Name = t[s].Text };
        int k = s + 1;
        // A computed column becomes an ordinary nvarchar(max) column that holds whatever is
        // inserted, not a value SQL Server would compute.
        if (k < e && t[k].Is("AS")) { d.Type = new SqlType(SqlKind.NVarChar, -1); return d; }   // a computed column keeps no formula here
        int ts = k;
        while (k < e && !(t[k].Kind == TokKind.Word && ColumnOptions.Contains(t[k].Text)))
            k = t[k].IsSym("(") ? Lexer.Close(t, k) + 1 : k + 1;
        d.Type = Types.FromTokens(t, ts, k, false, AliasType);
        while (k < e)
        {
            var w = t[k].Upper;
            switch (w)
            {
                // IDENTITY's seed and increment are skipped, so numbering follows SQLite's
                // AUTOINCREMENT: IDENTITY(100, 10) on an empty table still gives 1 first.
                case "IDENTITY": d.Identity = true; k++; if (k < e && t[k].IsSym("(")) k = Lexer.Close(t, k) + 1; break;
                case "NOT": if (t[k + 1].Is("NULL")) d.NotNull = true; k += 2; break;
                case "NULL": k++; break;
                case "CONSTRAINT": k += 2; break;
                case "PRIMARY": d.PrimaryKey = true; k += 2; break;
                case "UNIQUE": d.Unique = true; k++; break;
                // A declared collation is skipped; Collation gives every text column NOCASE, so a
                // case-sensitive collation compares without case here.
                case "COLLATE": k += 2; break;
                case "DEFAULT":
                {
                    int ds = ++k;
                    while (k < e && !(t[k].Kind == TokKind.Word && ColumnOptions.Contains(t[k].Text) && !t[k].Is("NULL")))
                        k = t[k].IsSym("(") ? Lexer.Close(t, k) + 1 : k + 1;
                    d.Default = t.GetRange(ds, k - ds);
                    break;
                }
                case "REFERENCES":
                    k += 1;
                    k = NameEnd(t, k);
                    if (k < e && t[k].IsSym("(")) k = Lexer.Close(t, k) + 1;
                    while (k < e && t[k].Is("ON")) k += t[k + 2].Is("NO") || t[k + 2].Is("SET") ? 4 : 3;
                    break;
                case "CHECK": k = Lexer.Close(t, k + 1) + 1; break;
                default: k++; break;
            }
        }
        return d;
    }

    string ColumnSql(ColumnDef d, bool rowid, bool adding)
    {
        if (rowid) return Translator.Q(d.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT";
        var sb = new StringBuilder(Translator.Q(d.Name)).Append(' ').Append(Types.Decl(d.Type));
        string dflt = d.Default == null ? null : DefaultSql(d, adding);
        // SQLite cannot add a NOT NULL column without a default, so the constraint is dropped and
        // the column comes in nullable; SQL Server would refuse it on a table with rows.
        if (d.NotNull && (!adding || dflt != null)) sb.Append(" NOT NULL");
        if (dflt != null) sb.Append(" DEFAULT ").Append(dflt);
        sb.Append(Collation(d.Type));
        if (d.Unique) sb.Append(" UNIQUE");
        return sb.ToString();
    }

    /// <summary>Text (and uniqueidentifiers) compared without case, dates as dates.</summary>
    static string Collation(SqlType type) =>
        type == null ? "" : type.IsString || type.Kind == SqlKind.UniqueIdentifier ? " COLLATE NOCASE" : type.IsDate ? " COLLATE TSQLDATE" : "";

    /// <summary>A default: a constant (dates in the stored form), or an expression such as GETDATE() kept as one
    /// (added columns get the value it has now, as SQLite takes only constants there).</summary>
    string DefaultSql(ColumnDef d, bool adding)
    {
        bool call = d.Default.Any(x => x.Kind == TokKind.Word && !x.Is("NULL"));
        if (call && !adding)
        {
            var tr = new Translator(this);
            return "(" + tr.Range(d.Default) + ")";
        }
        // When adding a column, an expression default such as GETDATE() is worked out once and
        // stored as a constant, so later rows get that same value, unlike in SQL Server.
        return Literal(Types.Coerce(Eval(d.Default), d.Type));
    }

    internal static string Literal(object v) => v switch
    {
        null => "NULL",
        long l => l.ToString(CultureInfo.InvariantCulture),
        double x => x.ToString("R", CultureInfo.InvariantCulture),
        byte[] b => "X'" + Convert.ToHexString(b) + "'",
        _ => Translator.Lit(Convert.ToString(v, CultureInfo.InvariantCulture))
    };

    void AlterTable(List<Token> t, int i)
    {
        int nameEnd = NameEnd(t, i);
        var n = ParseName(t, i, nameEnd);
        string table = Ref(n);
        int k = nameEnd;
        if (t[k].Is("WITH")) k += 2;                          // WITH CHECK / NOCHECK ADD CONSTRAINT ...
        string action = t[k].Upper;
        if (action == "ADD")
        {
            foreach (var (s, e) in Lexer.SplitCommas(t, k + 1, t.Count))
            {
                // Constraints added by ALTER TABLE ADD (keys, defaults, foreign keys, checks)
                // succeed without effect.
                if (t[s].Kind == TokKind.Word && t[s].Upper is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK" or "INDEX" or "DEFAULT") continue;
                var d = ParseColumn(t, s, e);
                Run($"ALTER TABLE {table} ADD COLUMN {ColumnSql(d, false, true)}");
            }
            return;
        }
        if (action == "ALTER" && t[k + 1].Is("COLUMN"))
        {
            var d = ParseColumn(t, k + 2, t.Count);
            Rebuild(n, cols =>
            {
                var c = cols.FirstOrDefault(x => x.Name.Equals(d.Name, StringComparison.OrdinalIgnoreCase))
                        ?? throw new SqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{d.Name}' does not exist in table '{n.Name}'.");
                // Existing values are copied into the new type with no check that they fit its
                // length or range, which SQL Server makes.
                if (c.Type != "INTEGER") c.Type = Types.Decl(d.Type);
                c.NotNull = d.NotNull || c.Pk > 0;
            });
            return;
        }
        if (action == "DROP")
        {
            var drop = new List<string>();
            bool column = false;
            k++;
            while (k < t.Count)
            {
                if (t[k].Is("COLUMN")) { column = true; k++; continue; }
                // DROP CONSTRAINT does nothing, as constraint names are not kept.
                if (t[k].Is("CONSTRAINT")) { column = false; k++; continue; }
                if (t[k].Is("IF") && t[k + 1].Is("EXISTS")) { k += 2; continue; }
                if (column) drop.Add(t[k].Text);
                k++;
                if (k < t.Count && t[k].IsSym(",")) k++;
            }
            if (drop.Count > 0)
                Rebuild(n, cols =>
                {
                    foreach (var name in drop)
                        if (cols.RemoveAll(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) == 0)
                            throw new SqlError(4924, $"ALTER TABLE DROP COLUMN failed because column '{name}' does not exist in table '{n.Name}'.");
                });
            return;
        }
        // CHECK/NOCHECK CONSTRAINT, SET (...), REBUILD, ENABLE/DISABLE TRIGGER: nothing to keep here
    }

    sealed class ColInfo
    {
        public string Name, Type, Default;
        public bool NotNull;
        public int Pk;
    }

    /// <summary>Makes a table again with changed columns (SQLite cannot alter a column): rows and indexes are kept.</summary>
    void Rebuild(TableName n, Action<List<ColInfo>> change)
    {
        string prefix = n.Prefix(Database);
        string name = n.SqliteName;
        string master = (n.Temp ? "temp." : "") + "sqlite_master";
        var cols = Rows($"SELECT name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(@t{(n.Temp ? ", 'temp'" : "")})", ("@t", name))
            .Select(r => new ColInfo { Name = (string)r[0], Type = (string)r[1], NotNull = (long)r[2] != 0, Default = r[3] as string, Pk = (int)(long)r[4] }).ToList();
        if (cols.Count == 0) throw new SqlError(4902, $"Cannot find the object \"{n.Name}\" because it does not exist or you do not have permissions.");
        bool autoincrement = (Scalar($"SELECT sql FROM {master} WHERE type = 'table' AND name = @t", ("@t", name)) as string ?? "").Contains("AUTOINCREMENT");
        var indexes = Rows($"SELECT sql FROM {master} WHERE type = 'index' AND tbl_name = @t AND sql IS NOT NULL", ("@t", name)).Select(r => (string)r[0]).ToList();
        var before = cols.Select(c => c.Name).ToList();
        change(cols);
        var keys = cols.Where(c => c.Pk > 0).OrderBy(c => c.Pk).ToList();
        var sb = new StringBuilder();
        foreach (var c in cols)
        {
            if (sb.Length > 0) sb.Append(", ");
            if (keys.Count == 1 && keys[0] == c && c.Type == "INTEGER") { sb.Append(Translator.Q(c.Name)).Append(" INTEGER PRIMARY KEY").Append(autoincrement ? " AUTOINCREMENT" : ""); continue; }
            sb.Append(Translator.Q(c.Name)).Append(' ').Append(c.Type);
            if (c.NotNull) sb.Append(" NOT NULL");
            if (c.Default != null) sb.Append(" DEFAULT (").Append(c.Default).Append(')');
            sb.Append(Collation(Types.FromDecl(c.Type)));
        }
        if (keys.Count > 1 || (keys.Count == 1 && keys[0].Type != "INTEGER")) sb.Append(", PRIMARY KEY (").Append(string.Join(", ", keys.Select(c => Translator.Q(c.Name)))).Append(')');
        string common = string.Join(", ", cols.Where(c => before.Contains(c.Name, StringComparer.OrdinalIgnoreCase)).Select(c => Translator.Q(c.Name)));
        string temp = Translator.Q("__rebuild_" + name);
        Run($"DROP TABLE IF EXISTS {prefix}{temp}; CREATE TABLE {prefix}{temp} ({sb}); INSERT INTO {prefix}{temp} ({common}) SELECT {common} FROM {prefix}{Translator.Q(name)}; " +
            $"DROP TABLE {prefix}{Translator.Q(name)}; ALTER TABLE {prefix}{temp} RENAME TO {Translator.Q(name)};");
        foreach (var sql in indexes)
        {
            int open = sql.LastIndexOf('(');
            var used = System.Text.RegularExpressions.Regex.Matches(sql.Substring(open), "\"((?:[^\"]|\"\")*)\"").Select(m => m.Groups[1].Value.Replace("\"\"", "\""));
            // An index on a dropped column is quietly left out, where SQL Server refuses to drop a
            // column that an index uses.
            if (used.All(u => cols.Any(c => c.Name.Equals(u, StringComparison.OrdinalIgnoreCase)))) Run(sql);
        }
    }

    void CreateIndex(List<Token> t, int i, bool unique)
    {
        string index = t[i].Text;
        int on = i + 1;
        if (!t[on].Is("ON")) throw new SqlError(102, $"Incorrect syntax near '{t[on]}'.", 15);
        int nameEnd = NameEnd(t, on + 1);
        var n = ParseName(t, on + 1, nameEnd);
        int close = Lexer.Close(t, nameEnd);
        var cols = Lexer.SplitCommas(t, nameEnd + 1, close).Select(p => Translator.Q(t[p.s].Text) + (p.e - p.s > 1 ? " " + t[p.e - 1].Upper : ""));
        int where = FindTop(t, close, t.Count, "WHERE");
        string filter = "";
        if (where >= 0)
        {
            int end = FindTop(t, where, t.Count, "WITH", "ON");
            filter = " WHERE " + new Translator(this).Range(t, where + 1, end < 0 ? t.Count : end);
        }
        // SQLite's index names are database-wide while SQL Server's are per table, so the index is
        // stored under table.index.
        Run($"CREATE {(unique ? "UNIQUE " : "")}INDEX {n.Prefix(Database)}{Translator.Q(n.SqliteName + "." + index)} ON {Translator.Q(n.SqliteName)} ({string.Join(", ", cols)}){filter}");
    }

    // ---------------------------------------------------------------- procedures, functions, views

    void CreateRoutine(RoutineStmt r)
    {
        var t = r.Tokens;
        bool alter = t[0].Is("ALTER") || t[1].Is("OR");
        int k = t[1].Is("OR") ? 3 : 1;
        string what = t[k].Upper;
        int nameEnd = NameEnd(t, k + 1);
        var n = ParseName(t, k + 1, nameEnd);
        InvalidateCatalog();
        switch (what)
        {
            case "PROC": case "PROCEDURE": case "FUNCTION":
            {
                string type = what == "FUNCTION" ? "FN" : "P";
                if (Objects(type, n.Schema, n.Name) != null && !alter) throw new SqlError(2714, $"There is already an object named '{n.Name}' in the database.");
                if (alter) DropObject(type, n.Schema, n.Name, true);
                SaveObject(type, n.Schema, n.Name, r.Text);
                return;
            }
            case "VIEW":
            {
                int asAt = FindTop(t, nameEnd, t.Count, "AS");
                string sql = new Translator(this).Range(t, asAt + 1, t.Count);
                if (alter) Run($"DROP VIEW IF EXISTS {Ref(n)}");
                Run($"CREATE VIEW {Ref(n)} AS {sql}");
                return;
            }
            // CREATE TRIGGER succeeds and stores nothing, so no trigger ever fires.
            case "TRIGGER": return;
        }
        throw new SqlError(102, $"Incorrect syntax near '{what}'.", 15);
    }

    internal string Objects(string type, string schema, string name) =>
        Scalar("SELECT definition FROM __tsql_objects WHERE type = @t AND schema_name = @s AND name = @n", ("@t", type), ("@s", schema ?? "dbo"), ("@n", name)) as string
        ?? (type == "SCHEMA" && Scalar("SELECT 1 FROM __tsql_objects WHERE type = @t AND name = @n", ("@t", type), ("@n", name)) != null ? "" : null);

    void SaveObject(string type, string schema, string name, string definition)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = "INSERT OR REPLACE INTO __tsql_objects (type, schema_name, name, definition) VALUES (@t, @s, @n, @d)";
        cmd.Parameters.AddWithValue("@t", type);
        cmd.Parameters.AddWithValue("@s", schema);
        cmd.Parameters.AddWithValue("@n", name);
        cmd.Parameters.AddWithValue("@d", (object)definition ?? DBNull.Value);
        cmd.ExecuteNonQuery();
        InvalidateCatalog();
    }

    void DropObject(string type, string schema, string name, bool ifExists)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = "DELETE FROM __tsql_objects WHERE type = @t AND schema_name = @s AND name = @n";
        cmd.Parameters.AddWithValue("@t", type);
        cmd.Parameters.AddWithValue("@s", schema);
        cmd.Parameters.AddWithValue("@n", name);
        if (cmd.ExecuteNonQuery() == 0 && !ifExists)
            throw new SqlError(3701, $"Cannot drop the {(type == "P" ? "procedure" : type == "FN" ? "function" : type == "SCHEMA" ? "schema" : "type")} '{name}', because it does not exist or you do not have permission.", 11);
        InvalidateCatalog();
    }

    internal bool IsSchema(string name)
    {
        if (name is null) return false;
        if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || name.Equals("sys", StringComparison.OrdinalIgnoreCase)
            || name.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) || name.Equals("guest", StringComparison.OrdinalIgnoreCase)) return true;
        return UserSchemas().Contains(name);
    }

    internal HashSet<string> UserSchemas() =>
        schemas ??= new HashSet<string>(Rows("SELECT name FROM __tsql_objects WHERE type = 'SCHEMA'").Select(r => (string)r[0]), StringComparer.OrdinalIgnoreCase);

    SqlType AliasType(string name)
    {
        string def = Objects("AT", "dbo", name);
        // Alias and table types are looked up only in dbo, so a type in another schema is not
        // found.
        if (def == null) return Objects("TT", "dbo", name) != null ? new SqlType(SqlKind.Structured) : null;
        var t = Lexer.Tokenize(def);
        int e = 1;
        if (e < t.Count && t[e].IsSym("(")) e = Lexer.Close(t, e) + 1;
        return Types.FromTokens(t, 0, e, false, null);
    }

    /// <summary>A scalar user function whose body is RETURN expression (inlined where it is called).</summary>
    internal UserFunction FindFunction(string schema, string name)
    {
        if (schema != null && !IsSchema(schema)) return null;
        if (functions.TryGetValue((schema ?? "dbo") + "." + name, out var fn)) return fn;
        string text = Objects("FN", schema ?? "dbo", name);
        if (text == null) return null;
        var t = Lexer.Tokenize(text);
        int k = t.FindIndex(x => x.Is("FUNCTION")) + 1;
        k = NameEnd(t, k);
        fn = new UserFunction();
        int close = Lexer.Close(t, k);
        foreach (var (s, e) in Lexer.SplitCommas(t, k + 1, close))
        {
            int eq = s + 1;
            while (eq < e && !t[eq].IsSym("=")) eq++;
            int te = eq;
            if (t[te - 1].Is("READONLY")) te--;
            int ts = t[s + 1].Is("AS") ? s + 2 : s + 1;
            fn.Params.Add((t[s].Text, Types.FromTokens(t, ts, te, false, AliasType), eq < e ? new Translator(this).Range(t, eq + 1, e) : null));
        }
        int ret = FindTop(t, close + 1, t.Count, "RETURN");
        // Table-valued and multi-statement functions fail here when called, though SQL Server runs
        // them.
        if (ret < 0 || t[close + 2].Is("TABLE")) throw new SqlError(4121, $"The function '{name}' is not a scalar function of the form RETURN expression, which this stand-in runs.");
        int end = ret + 1, depth = 0, cases = 0;
        for (; end < t.Count; end++)
        {
            if (t[end].IsSym("(")) depth++;
            else if (t[end].IsSym(")")) depth--;
            else if (depth == 0 && t[end].IsSym(";")) break;
            else if (depth == 0 && t[end].Is("CASE")) cases++;
            else if (depth == 0 && t[end].Is("END")) { if (cases == 0) break; cases--; }
        }
        fn.Body = t.GetRange(ret + 1, end - ret - 1);
        functions[(schema ?? "dbo") + "." + name] = fn;
        return fn;
    }

    // ---------------------------------------------------------------- sp_rename

    void Rename(List<string> argNames, List<string> values)
    {
        string value(string name, int position)
        {
            int i = argNames.FindIndex(a => a != null && a.Equals(name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? values[i] : position < values.Count && argNames[position] == null ? values[position] : null;
        }
        string objName = value("@objname", 0) ?? throw new SqlError(201, "Procedure or function 'sp_rename' expects parameter '@objname', which was not supplied.");
        string newName = value("@newname", 1);
        string objType = (value("@objtype", 2) ?? "OBJECT").ToUpperInvariant();
        var t = Lexer.Tokenize(objName);
        var parts = t.Where(x => !x.IsSym(".")).Select(x => x.Text).ToList();
        InvalidateCatalog();
        switch (objType)
        {
            case "COLUMN":
            {
                var table = new TableName(null, parts.Count > 2 ? parts[^3] : "dbo", parts[^2], parts[^2].StartsWith("#"));
                Run($"ALTER TABLE {Ref(table)} RENAME COLUMN {Translator.Q(parts[^1])} TO {Translator.Q(newName)}");
                return;
            }
            case "INDEX":
            {
                var table = new TableName(null, parts.Count > 2 ? parts[^3] : "dbo", parts[^2], parts[^2].StartsWith("#"));
                string old = table.SqliteName + "." + parts[^1];
                string sql = Scalar("SELECT sql FROM sqlite_master WHERE type = 'index' AND name = @n", ("@n", old)) as string
                             ?? throw new SqlError(15248, $"Either the parameter @objname is ambiguous or the claimed @objtype (INDEX) is wrong.", 11);
                Run($"DROP INDEX {Translator.Q(old)}");
                Run(sql.Replace(Translator.Q(old), Translator.Q(table.SqliteName + "." + newName)));
                return;
            }
            default:
            {
                var table = new TableName(null, parts.Count > 1 ? parts[^2] : "dbo", parts[^1], false);
                // Only tables are renamed through SQLite; a view matches none of these branches
                // and gets error 15248, where SQL Server renames it.
                if (Scalar("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @n", ("@n", table.SqliteName)) != null)
                {
                    var renamed = table with { Name = newName };
                    var indexes = Rows("SELECT name, sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @n AND sql IS NOT NULL", ("@n", table.SqliteName));
                    Run($"ALTER TABLE {Translator.Q(table.SqliteName)} RENAME TO {Translator.Q(renamed.SqliteName)}");
                    foreach (var row in indexes)
                    {
                        string index = (string)row[0];
                        if (!index.StartsWith(table.SqliteName + ".")) continue;
                        string newIndex = renamed.SqliteName + index.Substring(table.SqliteName.Length);
                        Run($"DROP INDEX {Translator.Q(index)}");
                        Run(((string)row[1]).Replace(Translator.Q(index), Translator.Q(newIndex)).Replace("ON " + Translator.Q(table.SqliteName), "ON " + Translator.Q(renamed.SqliteName)));
                    }
                    return;
                }
                foreach (var type in new[] { "P", "FN", "TT" })
                {
                    string def = Objects(type, table.Schema, table.Name);
                    if (def == null) continue;
                    DropObject(type, table.Schema, table.Name, true);
                    SaveObject(type, table.Schema, newName, def);
                    return;
                }
                throw new SqlError(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (OBJECT) is wrong.", 11);
            }
        }
    }
}
