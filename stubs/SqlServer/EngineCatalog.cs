// SQL Server stand-in: the catalog computed from SQLite's own (sqlite_master, table_info) and the stand-in's object
// table: object ids, sys.* and INFORMATION_SCHEMA views (filled into temp tables before a statement reads them),
// sp_columns_managed and sp_tablecollations_100.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class ObjInfo
{
    public long Id;
    public string Schema, Name, Type, SqliteName;
    public bool Temp;
}

sealed class ColumnInfo
{
    public string Name, Decl, Default;
    public bool NotNull, Identity;
    public int Ordinal;
    /// <summary>
    /// A column made the rowid key is declared INTEGER whatever its T-SQL type, so a bigint
    /// IDENTITY key reads back as int, where SQL Server keeps bigint.
    /// </summary>
    public SqlType Type => Types.FromDecl(Decl) ?? new SqlType(Decl == "INTEGER" ? SqlKind.Int : SqlKind.NVarChar, Decl == "INTEGER" ? 0 : -1);
}

sealed class CatalogSnapshot
{
    public string Version;
    public string Database;
    public List<ObjInfo> Objects = new();
    public Dictionary<ObjInfo, List<ColumnInfo>> Columns = new();
    public List<(ObjInfo Table, string Name, bool Unique, int Id)> Indexes = new();
    public List<string> Schemas = new();
}

public sealed partial class Session
{
    CatalogSnapshot catalog;
    internal CatalogSnapshot CurrentCatalog => catalog;

    internal void RefreshCatalog()
    {
        // SQLite's schema versions (of the file and of temp) and the object table tell when the catalog changed,
        // also when another process (the script option) changed the file.
        string version = Convert.ToString(Scalar("SELECT (SELECT schema_version FROM pragma_schema_version) || '.' || (SELECT schema_version FROM temp.pragma_schema_version)"
            + " || '.' || (SELECT count(*) || '.' || ifnull(max(rowid), 0) FROM __tsql_objects)"));
        if (catalog != null && catalog.Version == version && catalog.Database == Database) return;
        catalog = Catalog.Build(this, Conn, Database, true);
        catalog.Version = version;
    }
}

static class Catalog
{
    public const string Collation = "Latin1_General_CI_AS";

    public static long ObjectId(string schema, string name, bool temp = false)
    {
        uint h = 2166136261;
        foreach (char c in ((temp ? "tempdb:" : "") + schema + "." + name).ToLowerInvariant()) h = (h ^ c) * 16777619;
        // Object ids are a hash of schema and name, so an object that is dropped and created again
        // gets its old id back; SQL Server gives each new object a new id.
        return 1000 + h % 2000000000;
    }

    public static long SchemaId(string name) => name.ToLowerInvariant() switch
    {
        "dbo" => 1, "guest" => 2, "information_schema" => 3, "sys" => 4, _ => 5 + ObjectId("", name) % 60000
    };

    public static CatalogSnapshot Build(Session s, SqliteConnection conn, string database, bool withTemp)
    {
        var cat = new CatalogSnapshot { Database = database };
        List<object[]> rows(string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            using var r = cmd.ExecuteReader();
            var list = new List<object[]>();
            while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); list.Add(row.Select(v => v is DBNull ? null : v).ToArray()); }
            return list;
        }
        cat.Schemas = rows("SELECT name FROM __tsql_objects WHERE type = 'SCHEMA'").Select(r => (string)r[0]).ToList();
        foreach (var r in rows("SELECT type, name FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name NOT LIKE '\\_\\_%' ESCAPE '\\'"))
        {
            string name = (string)r[1], schema = "dbo";
            int dot = name.IndexOf('.');
            if (dot > 0 && cat.Schemas.Contains(name.Substring(0, dot), StringComparer.OrdinalIgnoreCase)) { schema = name.Substring(0, dot); name = name.Substring(dot + 1); }
            cat.Objects.Add(new ObjInfo { Schema = schema, Name = name, SqliteName = (string)r[1], Type = (string)r[0] == "table" ? "U" : "V", Id = ObjectId(schema, name) });
        }
        if (withTemp)
            foreach (var r in rows("SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name LIKE '#%'"))
                cat.Objects.Add(new ObjInfo { Schema = "dbo", Name = (string)r[0], SqliteName = (string)r[0], Type = "U", Temp = true, Id = ObjectId("dbo", (string)r[0], true) });
        foreach (var r in rows("SELECT type, schema_name, name FROM __tsql_objects WHERE type IN ('P', 'FN', 'TT')"))
            cat.Objects.Add(new ObjInfo { Type = (string)r[0], Schema = (string)r[1], Name = (string)r[2], Id = ObjectId((string)r[1], (string)r[2]) });
        foreach (var o in cat.Objects.Where(o => o.Type is "U" or "V"))
        {
            var cols = new List<ColumnInfo>();
            bool autoincrement = false;
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = $"SELECT sql FROM {(o.Temp ? "temp." : "")}sqlite_master WHERE name = @n";
                cmd.Parameters.AddWithValue("@n", o.SqliteName);
                autoincrement = (cmd.ExecuteScalar() as string ?? "").Contains("AUTOINCREMENT");
            }
            foreach (var c in rows($"SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info({Translator.Lit(o.SqliteName)}{(o.Temp ? ", 'temp'" : "")})"))
                cols.Add(new ColumnInfo
                {
                    Ordinal = (int)(long)c[0] + 1, Name = (string)c[1], Decl = (string)c[2], NotNull = (long)c[3] != 0 || (long)c[5] != 0,
                    Default = c[4] as string, Identity = autoincrement && (long)c[5] == 1 && (string)c[2] == "INTEGER"
                });
            cat.Columns[o] = cols;
        }
        // Index ids count up across the whole database from 2, and the indexes SQLite makes for
        // PRIMARY KEY and UNIQUE have no sql and are left out; SQL Server numbers indexes per
        // table and lists its key indexes.
        int indexId = 2;
        foreach (var r in rows("SELECT name, tbl_name, sql FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL"))
        {
            var table = cat.Objects.FirstOrDefault(o => !o.Temp && o.SqliteName == (string)r[1]);
            string name = (string)r[0];
            if (table == null) continue;
            if (name.StartsWith(table.SqliteName + ".")) name = name.Substring(table.SqliteName.Length + 1);
            cat.Indexes.Add((table, name, ((string)r[2]).StartsWith("CREATE UNIQUE", StringComparison.OrdinalIgnoreCase), indexId++));
        }
        return cat;
    }

    static ObjInfo Find(CatalogSnapshot cat, string schema, string name, bool temp) =>
        cat.Objects.FirstOrDefault(o => o.Temp == temp && o.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && o.Schema.Equals(schema, StringComparison.OrdinalIgnoreCase));

    /// <summary>OBJECT_ID('[db.][schema.]name', type): null when there is no such object.</summary>
    public static long? ObjectIdOf(Session s, string text, string type)
    {
        var parts = new List<string>();
        var t = Lexer.Tokenize(text);
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].IsSym(".")) { if (i + 1 < t.Count && t[i + 1].IsSym(".")) parts.Add(""); continue; }
            parts.Add(t[i].Text);
        }
        if (parts.Count == 0) return null;
        string name = parts[^1];
        string schema = parts.Count > 1 && parts[^2] != "" ? parts[^2] : "dbo";
        string db = parts.Count > 2 ? parts[^3] : null;
        bool temp = name.StartsWith("#") || (db != null && db.Equals("tempdb", StringComparison.OrdinalIgnoreCase));
        CatalogSnapshot cat;
        if (db != null && !temp && !db.Equals(s.Database, StringComparison.OrdinalIgnoreCase))
        {
            if (!s.Engine.DatabaseExists(db)) return null;
            using var conn = new SqliteConnection(SqlEngine.ConnectionString(s.Engine.FilePath(db)));
            conn.Open();
            cat = Build(s, conn, db, false);
        }
        else
        {
            s.RefreshCatalog();
            cat = s.CurrentCatalog;
        }
        var o = Find(cat, schema, name, temp);
        if (o == null) return null;
        type = type?.Trim().ToUpperInvariant();
        // Every function is stored as FN, so asking for IF or TF finds any function, where SQL
        // Server matches only an inline or a multi-statement table-valued one.
        if (string.IsNullOrEmpty(type) || type == o.Type || (type is "IF" or "TF" && o.Type == "FN")) return o.Id;
        return null;
    }

    static List<ColumnInfo> ColumnsOf(Session s, string table)
    {
        s.RefreshCatalog();
        var t = Lexer.Tokenize(table);
        var parts = t.Where(x => !x.IsSym(".")).Select(x => x.Text).ToList();
        if (parts.Count == 0) return null;
        var o = Find(s.CurrentCatalog, parts.Count > 1 ? parts[^2] : "dbo", parts[^1], parts[^1].StartsWith("#"));
        return o != null && s.CurrentCatalog.Columns.TryGetValue(o, out var cols) ? cols : null;
    }

    public static long? ColLength(Session s, string table, string column)
    {
        var c = ColumnsOf(s, table)?.FirstOrDefault(x => x.Name.Equals(column, StringComparison.OrdinalIgnoreCase));
        return c == null ? null : MaxLength(c);
    }

    /// <summary>A column's length in bytes, as COL_LENGTH and sys.columns give it (-1 for max).</summary>
    static long MaxLength(ColumnInfo c)
    {
        var type = c.Type;
        // Xml gives 16 here, and datetime2, time and datetimeoffset fall to 8, where SQL Server
        // gives -1 for xml, and 5 and 10 for time(7) and datetimeoffset(7).
        return type.Kind switch
        {
            SqlKind.NVarChar or SqlKind.NChar => type.Length < 0 ? -1 : type.Length * 2,
            SqlKind.VarChar or SqlKind.Char or SqlKind.VarBinary or SqlKind.Binary => type.Length,
            SqlKind.NText or SqlKind.Text or SqlKind.Image or SqlKind.Xml => 16,
            SqlKind.BigInt or SqlKind.Float or SqlKind.DateTime or SqlKind.Money => 8,
            SqlKind.Int or SqlKind.Real or SqlKind.SmallDateTime => 4,
            SqlKind.SmallInt => 2,
            SqlKind.TinyInt or SqlKind.Bit => 1,
            SqlKind.Date => 3,
            SqlKind.UniqueIdentifier => 16,
            SqlKind.Decimal => type.Precision <= 9 ? 5 : type.Precision <= 19 ? 9 : type.Precision <= 28 ? 13 : 17,
            _ => 8
        };
    }

    public static string ColName(Session s, long objectId, long columnId)
    {
        s.RefreshCatalog();
        var o = s.CurrentCatalog.Objects.FirstOrDefault(x => x.Id == objectId);
        return o != null && s.CurrentCatalog.Columns.TryGetValue(o, out var cols) ? cols.FirstOrDefault(c => c.Ordinal == columnId)?.Name : null;
    }

    public static string ObjectName(Session s, long objectId)
    {
        s.RefreshCatalog();
        return s.CurrentCatalog.Objects.FirstOrDefault(x => x.Id == objectId)?.Name;
    }

    static string DataType(SqlType t, string decl) => decl == "INTEGER" ? "int" : t.Kind switch
    {
        SqlKind.Money => "money",
        _ => Types.Decl(t).Split('(')[0].Replace("_t", "")
    };

    static object MaxLength(SqlType t) => t.Kind is SqlKind.NVarChar or SqlKind.VarChar or SqlKind.NChar or SqlKind.Char or SqlKind.VarBinary or SqlKind.Binary
        ? (long)t.Length : t.Kind is SqlKind.NText or SqlKind.Text or SqlKind.Image or SqlKind.Xml ? (object)(long)(t.Kind == SqlKind.NText ? 1073741823 : 2147483647) : null;

    static object Precision(SqlType t) => t.Kind switch
    {
        SqlKind.Int => 10L, SqlKind.BigInt => 19L, SqlKind.SmallInt => 5L, SqlKind.TinyInt => 3L, SqlKind.Float => 53L, SqlKind.Real => 24L,
        SqlKind.Decimal => (long)t.Precision, SqlKind.Money => 19L, _ => null
    };

    /// <summary>One row of INFORMATION_SCHEMA.COLUMNS for a column.</summary>
    static object[] ColumnRow(string db, ObjInfo o, ColumnInfo c)
    {
        // DATETIME_PRECISION comes out 7 for every datetime2, time and datetimeoffset column,
        // whatever scale it was declared with; SQL Server reports the declared scale.
        var t = c.Type;
        object max = MaxLength(t);
        return new object[]
        {
            db, o.Schema, o.Name, c.Name, (long)c.Ordinal, c.Default == null ? null : "(" + c.Default + ")", c.NotNull ? "NO" : "YES",
            DataType(t, c.Decl), max, max is long m && m > 0 && t.Kind is SqlKind.NVarChar or SqlKind.NChar ? m * 2 : max,
            Precision(t), Precision(t) == null ? null : (object)(t.Kind is SqlKind.Float or SqlKind.Real ? 2L : 10L),
            t.Kind is SqlKind.Decimal or SqlKind.Money ? (long)t.Scale : t.Kind is SqlKind.Int or SqlKind.BigInt or SqlKind.SmallInt or SqlKind.TinyInt ? 0L : null,
            t.Kind switch { SqlKind.DateTime => 3L, SqlKind.Date or SqlKind.SmallDateTime => 0L, SqlKind.DateTime2 or SqlKind.Time or SqlKind.DateTimeOffset => 7L, _ => null },
            t.IsString ? (t.Kind is SqlKind.NVarChar or SqlKind.NChar or SqlKind.NText ? "UNICODE" : "iso_1") : null,
            t.IsString && t.Kind != SqlKind.Xml ? Collation : null
        };
    }

    const string ColumnsDef = "TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, " +
        "COLUMN_NAME nvarchar(128) COLLATE NOCASE, ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), " +
        "CHARACTER_MAXIMUM_LENGTH int, CHARACTER_OCTET_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_PRECISION_RADIX smallint, NUMERIC_SCALE int, " +
        "DATETIME_PRECISION smallint, CHARACTER_SET_NAME nvarchar(128), COLLATION_NAME nvarchar(128)";

    static readonly Dictionary<string, string> Views = new()
    {
        ["sys.databases"] = "name nvarchar(128) COLLATE NOCASE, database_id int, create_date datetime, compatibility_level tinyint, collation_name nvarchar(128), " +
            "user_access int, user_access_desc nvarchar(60), is_read_only bit, state tinyint, state_desc nvarchar(60), recovery_model_desc nvarchar(60), is_read_committed_snapshot_on bit",
        ["sys.master_files"] = "database_id int, file_id int, type tinyint, type_desc nvarchar(60), name nvarchar(128) COLLATE NOCASE, physical_name nvarchar(260), state_desc nvarchar(60), size int",
        ["sys.objects"] = "name nvarchar(128) COLLATE NOCASE, object_id int, schema_id int, parent_object_id int, type char(2) COLLATE NOCASE, type_desc nvarchar(60), create_date datetime, modify_date datetime, is_ms_shipped bit",
        ["sys.tables"] = "name nvarchar(128) COLLATE NOCASE, object_id int, schema_id int, type char(2), type_desc nvarchar(60), create_date datetime",
        ["sys.views"] = "name nvarchar(128) COLLATE NOCASE, object_id int, schema_id int, type char(2), type_desc nvarchar(60)",
        ["sys.procedures"] = "name nvarchar(128) COLLATE NOCASE, object_id int, schema_id int, type char(2), type_desc nvarchar(60)",
        ["sys.columns"] = "object_id int, name nvarchar(128) COLLATE NOCASE, column_id int, max_length smallint, precision tinyint, scale tinyint, is_nullable bit, is_identity bit",
        ["sys.indexes"] = "object_id int, name nvarchar(128) COLLATE NOCASE, index_id int, type tinyint, type_desc nvarchar(60), is_unique bit, is_primary_key bit",
        ["sys.schemas"] = "name nvarchar(128) COLLATE NOCASE, schema_id int, principal_id int",
        ["sys.default_constraints"] = "name nvarchar(128) COLLATE NOCASE, object_id int, parent_object_id int, parent_column_id int, type char(2), definition nvarchar(4000)",
        ["sys.foreign_keys"] = "name nvarchar(128) COLLATE NOCASE, object_id int, parent_object_id int, referenced_object_id int",
        ["sys.table_types"] = "name nvarchar(128) COLLATE NOCASE, type_table_object_id int, user_type_id int, schema_id int",
        ["sys.dm_exec_sessions"] = "session_id smallint, database_id smallint, login_name nvarchar(128), status nvarchar(30), host_name nvarchar(128), program_name nvarchar(128), is_user_process bit",
        ["sys.sysprocesses"] = "spid smallint, dbid smallint, loginame nchar(128), status nchar(30)",
        ["information_schema.tables"] = "TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, TABLE_TYPE varchar(10)",
        ["information_schema.columns"] = ColumnsDef,
        ["information_schema.schemata"] = "CATALOG_NAME nvarchar(128) COLLATE NOCASE, SCHEMA_NAME nvarchar(128) COLLATE NOCASE, SCHEMA_OWNER nvarchar(128)",
        ["information_schema.routines"] = "ROUTINE_CATALOG nvarchar(128) COLLATE NOCASE, ROUTINE_SCHEMA nvarchar(128) COLLATE NOCASE, ROUTINE_NAME nvarchar(128) COLLATE NOCASE, ROUTINE_TYPE nvarchar(20), SPECIFIC_NAME nvarchar(128)",
    };

    /// <summary>Fills the temp table that stands for a catalog view, as the server is now.</summary>
    public static void Fill(Session s, string view)
    {
        if (!Views.TryGetValue(view, out string def))
            throw new SqlError(208, $"Invalid object name '{view}'.");
        var cat = s.CurrentCatalog;
        var e = s.Engine;
        string db = s.Database;
        DateTime created = new(2020, 1, 1);
        // These views hold less than SQL Server's: sys.objects has no constraints or system
        // objects, sys.foreign_keys is always empty, create and modify dates are one fixed value,
        // every database reports compatibility level 120, and model and msdb are not listed.
        IEnumerable<object[]> rows = view switch
        {
            "sys.databases" => e.Databases().Select(d => new object[] { d, (long)e.DatabaseId(d), File.GetCreationTime(e.FilePath(d)), 120L, Collation, 0L, "MULTI_USER", 0L, 0L, "ONLINE", "FULL", 0L })
                .Prepend(new object[] { "tempdb", 2L, created, 120L, Collation, 0L, "MULTI_USER", 0L, 0L, "ONLINE", "SIMPLE", 0L }),
            "sys.master_files" => e.Databases().Select(d => new object[] { (long)e.DatabaseId(d), 1L, 0L, "ROWS", d, e.FilePath(d), "ONLINE", 1024L }),
            "sys.objects" => cat.Objects.Where(o => !o.Temp).Select(o => new object[] { o.Name, o.Id, SchemaId(o.Schema), 0L, o.Type, TypeDesc(o.Type), created, created, 0L }),
            "sys.tables" => cat.Objects.Where(o => !o.Temp && o.Type == "U").Select(o => new object[] { o.Name, o.Id, SchemaId(o.Schema), "U", "USER_TABLE", created }),
            "sys.views" => cat.Objects.Where(o => o.Type == "V").Select(o => new object[] { o.Name, o.Id, SchemaId(o.Schema), "V", "VIEW" }),
            "sys.procedures" => cat.Objects.Where(o => o.Type == "P").Select(o => new object[] { o.Name, o.Id, SchemaId(o.Schema), "P", "SQL_STORED_PROCEDURE" }),
            "sys.columns" => cat.Columns.Where(kv => !kv.Key.Temp).SelectMany(kv => kv.Value.Select(c => new object[] { kv.Key.Id, c.Name, (long)c.Ordinal, MaxLength(c), Precision(c.Type) ?? 0L, (long)c.Type.Scale, c.NotNull ? 0L : 1L, c.Identity ? 1L : 0L })),
            "sys.indexes" => cat.Indexes.Select(i => new object[] { i.Table.Id, i.Name, (long)i.Id, 2L, "NONCLUSTERED", i.Unique ? 1L : 0L, 0L }),
            "sys.schemas" => new[] { "dbo", "guest", "INFORMATION_SCHEMA", "sys" }.Concat(cat.Schemas).Select(n => new object[] { n, SchemaId(n), 1L }),
            "sys.default_constraints" => cat.Columns.Where(kv => !kv.Key.Temp).SelectMany(kv => kv.Value.Where(c => c.Default != null)
                .Select(c => new object[] { $"DF__{kv.Key.Name}__{c.Name}", ObjectId(kv.Key.Schema, $"DF__{kv.Key.Name}__{c.Name}"), kv.Key.Id, (long)c.Ordinal, "D", "(" + c.Default + ")" })),
            "sys.foreign_keys" => Enumerable.Empty<object[]>(),
            "sys.table_types" => cat.Objects.Where(o => o.Type == "TT").Select(o => new object[] { o.Name, o.Id, o.Id, SchemaId(o.Schema) }),
            "sys.dm_exec_sessions" => e.Sessions.Select(x => new object[] { (long)x.Spid, (long)e.DatabaseId(x.Database), x.User, "running", Environment.MachineName, "", 1L }),
            "sys.sysprocesses" => e.Sessions.Select(x => new object[] { (long)x.Spid, (long)e.DatabaseId(x.Database), x.User, "runnable" }),
            "information_schema.tables" => cat.Objects.Where(o => !o.Temp && o.Type is "U" or "V").Select(o => new object[] { db, o.Schema, o.Name, o.Type == "U" ? "BASE TABLE" : "VIEW" }),
            "information_schema.columns" => cat.Columns.Where(kv => !kv.Key.Temp).SelectMany(kv => kv.Value.Select(c => ColumnRow(db, kv.Key, c))),
            "information_schema.schemata" => new[] { "dbo", "guest", "INFORMATION_SCHEMA", "sys" }.Concat(cat.Schemas).Select(n => new object[] { db, n, "dbo" }),
            "information_schema.routines" => cat.Objects.Where(o => o.Type is "P" or "FN").Select(o => new object[] { db, o.Schema, o.Name, o.Type == "P" ? "PROCEDURE" : "FUNCTION", o.Name }),
            _ => Enumerable.Empty<object[]>()
        };
        string table = "temp." + Translator.Q(view);
        s.Run($"CREATE TABLE IF NOT EXISTS {table} ({def}); DELETE FROM {table};");
        s.InsertRows(table, null, def.Split(',').Length, rows, (row, i) => Types.ToStore(row[i]));
    }

    static string TypeDesc(string type) => type switch
    {
        "U" => "USER_TABLE", "V" => "VIEW", "P" => "SQL_STORED_PROCEDURE", "FN" => "SQL_SCALAR_FUNCTION", "TT" => "TYPE_TABLE", _ => ""
    };

    /// <summary>sys.sp_columns_managed @Catalog, @Owner, @Table, @Column, @SchemaType: what GetSchema("Columns") reads.</summary>
    public static void ColumnsManaged(Session s, List<string> args)
    {
        s.RefreshCatalog();
        bool match(string value, int i) => i >= args.Count || args[i] == null || value.Equals(args[i], StringComparison.OrdinalIgnoreCase);
        var rows = s.CurrentCatalog.Columns.Where(kv => !kv.Key.Temp && kv.Key.Type == "U" && match(s.Database, 0) && match(kv.Key.Schema, 1) && match(kv.Key.Name, 2))
            .SelectMany(kv => kv.Value.Where(c => match(c.Name, 3)).Select(c => ColumnRow(s.Database, kv.Key, c).Concat(new object[] { 0L, 0L, 0L }).ToArray()))
            .ToList();
        var names = ColumnsDef.Split(',').Select(x => x.Trim().Split(' ')).ToList();
        var cols = names.Select(x => new Column(x[0], Types.Parse(x[1].Split('(')[0], x[1].Contains('(') ? x[1].Split('(', ')')[1] : null)))
            .Concat(new[] { "IS_SPARSE", "IS_COLUMN_SET", "IS_FILESTREAM" }.Select(n => new Column(n, new SqlType(SqlKind.Bit)))).ToList();
        s.Result(cols, rows);
    }

    /// <summary>sp_tablecollations_100 N'[schema].[table]': a row per column, with the collation of the string ones
    /// (SqlBulkCopy reads the collation by column position).</summary>
    public static void TableCollations(Session s, string table)
    {
        var cols = ColumnsOf(s, table) ?? new List<ColumnInfo>();
        var result = new List<Column>
        {
            new("colid", new SqlType(SqlKind.Int)), new("name", new SqlType(SqlKind.NVarChar, 128)),
            new("tds_collation_100", new SqlType(SqlKind.Binary, 5)), new("collation_name", new SqlType(SqlKind.NVarChar, 128))
        };
        // Every string column reports the same collation, as a declared COLLATE is not kept; in
        // SQL Server each column can carry its own.
        var collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        s.Result(result, cols.Select(c => new object[] { (long)c.Ordinal, c.Name, c.Type.IsString ? collation : null, c.Type.IsString ? Collation : null }).ToList());
    }
}
