// SQL Server stand-in: one client connection. Runs the statements of batches and RPCs on the SQLite file of its
// current database: control flow, variables, cursors, procedures, sp_executesql, transactions and errors.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class Var
{
    public SqlType Type;
    public object Value;
    public Var(SqlType type, object value) { Type = type; Value = value; }
}

public sealed class Scope
{
    public readonly Dictionary<string, Var> Vars = new();
    public readonly HashSet<string> TableVars = new();
    public readonly Dictionary<string, Cursor> Cursors = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class Cursor
{
    public List<Token> Query;
    public List<object[]> Rows;
    public int Next;
}

sealed class ReturnSignal : Exception { public object Value; public ReturnSignal(object v) { Value = v; } }
sealed class BreakSignal : Exception { public bool Continue; }

public sealed partial class Session : ISession
{
    public readonly SqlEngine Engine;
    public string Database { get; private set; }
    public readonly string User;
    public readonly int Spid;
    internal SqliteConnection Conn;
    IResultSink sink;
    Scope scope = new();
    readonly Dictionary<string, Cursor> globalCursors = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    long rowCount;
    object scopeIdentity;
    long fetchStatus = -1;
    int tranCount;
    long tranId;
    bool noCount, fmtOnly;
    SqlError lastError;
    int depth;
    (string Table, List<(string Name, SqlType Type)> Columns)? pendingBulk;
    readonly Dictionary<int, (string Decl, string Sql)> prepared = new();

    public Session(SqlEngine engine, string database, string user, int spid)
    {
        Engine = engine;
        User = user;
        Spid = spid;
        Connect(database);
    }

    void Connect(string database)
    {
        string name = Engine.CanonicalName(database);
        // Connecting to tempdb is refused here with error 4060, unlike SQL Server, where a login
        // can open tempdb as its database.
        if (name == null || name == "tempdb")
            throw new SqlError(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
        Conn?.Dispose();
        attached.Clear();
        Conn = new SqliteConnection(SqlEngine.ConnectionString(Engine.FilePath(name)));
        Conn.Open();
        Functions.Register(Conn, this);
        Run("PRAGMA busy_timeout=3000; PRAGMA case_sensitive_like=OFF;");
        Database = name;
        schemas = null;
    }

    internal void DatabaseDropped(string name)
    {
        // When the session's own database is dropped, this stub moves the session to master and
        // tells the sink. SQL Server instead refuses to drop a database that a connection is using
        // (error 3702).
        if (Database.Equals(name, StringComparison.OrdinalIgnoreCase)) { Conn.Dispose(); Connect("master"); sink?.DatabaseChanged("master", name); }
        else if (attached.Contains(name)) { try { Run($"DETACH DATABASE {Translator.Q(name)}"); } catch (SqliteException) { } attached.Remove(name); }
    }

    public void Dispose()
    {
        lock (Engine.Lock)
        {
            Conn?.Dispose();
            Engine.Closed(this);
        }
    }

    // ---------------------------------------------------------------- requests

    static readonly bool Trace = Environment.GetEnvironmentVariable("SQL_STANDIN_TRACE") == "1";

    public void ExecuteBatch(string sql, IResultSink sink)
    {
        lock (Engine.Lock)
        {
            if (Trace) Console.Error.WriteLine($"[{Spid} {Database}] batch: {sql}");
            this.sink = sink;
            var saved = scope;
            scope = new Scope();
            try { RunText(sql); }
            catch (SqlError e) { Report(e); }
            finally { EndScope(); scope = saved; }
        }
    }

    public void ExecuteRpc(string procName, IList<RpcParam> parameters, IResultSink sink)
    {
        lock (Engine.Lock)
        {
            if (Trace) Console.Error.WriteLine($"[{Spid} {Database}] rpc {procName}: {string.Join(", ", parameters.Select(p => p.Name + "=" + (p.TableRows != null ? p.TableRows.Count + " rows" : p.Value)))}");
            this.sink = sink;
            var saved = scope;
            scope = new Scope();
            try
            {
                var args = parameters.Select(p => new Arg
                {
                    Name = string.IsNullOrEmpty(p.Name) ? null : p.Name.ToLowerInvariant(),
                    Value = Types.ToStore(p.Value),
                    Type = p.Type,
                    Output = p.Output,
                    TableColumns = p.TableColumns,
                    TableRows = p.TableRows
                }).ToList();
                int status = CallProcedure(procName.Split('.').Select(s => s.Trim('[', ']')).ToList(), args);
                sink.ReturnStatus(status);
                foreach (var a in args.Where(a => a.Output))
                    sink.ReturnValue(a.Name ?? "", a.Type, Types.ToWire(a.Value, a.Type));
            }
            catch (SqlError e) { Report(e); }
            finally { EndScope(); scope = saved; }
        }
    }

    public void BeginTransaction(IResultSink sink) { lock (Engine.Lock) { this.sink = sink; Transaction("BEGIN", null); } }
    public void CommitTransaction(IResultSink sink) { lock (Engine.Lock) { this.sink = sink; Transaction("COMMIT", null); } }
    public void RollbackTransaction(IResultSink sink) { lock (Engine.Lock) { this.sink = sink; Transaction("ROLLBACK", null); } }
    /// <summary>
    /// An attention or cancel does nothing in this stub. In SQL Server it stops the running
    /// request.
    /// </summary>
    public void Cancel() { }

    void Report(SqlError e)
    {
        lastError = e;
        if (Trace) Console.Error.WriteLine($"[{Spid} {Database}] error {e.Number}: {e.Message}");
        sink.Error(e.Number, e.Severity, e.Message);
    }

    void RunText(string sql)
    {
        foreach (var stmt in Parser.Parse(sql)) Exec(stmt);
    }

    void EndScope()
    {
        foreach (var tv in scope.TableVars)
        {
            try { Run($"DROP TABLE IF EXISTS temp.{Translator.Q(tv)}"); } catch (SqliteException) { }
        }
    }

    // ---------------------------------------------------------------- statements

    internal SqlError PendingFunctionError;

    void Exec(Stmt s)
    {
        try { ExecCore(s); }
        catch (SqliteException e)
        {
            var inner = PendingFunctionError;
            PendingFunctionError = null;
            if (Trace && s is not BlockStmt) Console.Error.WriteLine($"  in: {string.Join(" ", s.Src.Select(x => x.ToString()))}\n  as: {lastSql}");
            throw inner ?? Map(e);
        }
    }

    void ExecCore(Stmt s)
    {
        switch (s)
        {
            case BlockStmt b:
                foreach (var x in b.Body) Exec(x);
                break;
            case IfStmt i:
                if (EvalBool(i.Cond)) Exec(i.Then);
                else if (i.Else != null) Exec(i.Else);
                break;
            case WhileStmt w:
                while (EvalBool(w.Cond))
                {
                    try { Exec(w.Body); }
                    catch (BreakSignal b) { if (!b.Continue) break; }
                }
                break;
            case TryStmt tr:
                try { Exec(tr.Try); }
                catch (SqlError e)
                {
                    lastError = e;
                    Exec(tr.Catch);
                }
                break;
            case BreakStmt br: throw new BreakSignal { Continue = br.Continue };
            case ReturnStmt r: throw new ReturnSignal(r.Expr == null ? null : Eval(r.Expr));
            case DeclareStmt d:
                foreach (var (name, type, init) in d.Vars)
                {
                    if (type.Count > 0 && type[0].Is("TABLE")) { DeclareTable(name, type, 1); continue; }
                    var t = Types.FromTokens(type, 0, type.Count, false, AliasType);
                    scope.Vars[name] = new Var(t, null);
                    if (init != null) Assign(name, Eval(init));
                }
                break;
            case DeclareCursorStmt dc:
                // The cursor lives in the current scope, and each batch, procedure call and
                // dynamic SQL run replaces that scope, so the cursor is gone in the next batch. In
                // SQL Server a cursor is GLOBAL by default and lasts for the connection until it
                // is deallocated.
                scope.Cursors[dc.Name] = new Cursor { Query = dc.Query };
                break;
            case SetVarStmt sv:
            {
                object v = Eval(sv.Expr);
                if (sv.Op != "=")
                {
                    var cur = Lookup(sv.Name).Value;
                    // Dividing by zero with /= leaves NULL here. SQL Server raises error 8134
                    // under its default settings. The result is computed as a double, then coerced
                    // to the variable's type by Assign.
                    v = sv.Op switch
                    {
                        "+=" => Functions.Add(cur, v),
                        "-=" => Functions.Sub(cur, v),
                        "*=" => Types.TryNumber(cur, out double a) && Types.TryNumber(v, out double b) ? (object)(a * b) : null,
                        _ => Types.TryNumber(cur, out double c) && Types.TryNumber(v, out double d2) && d2 != 0 ? (object)(c / d2) : null
                    };
                }
                Assign(sv.Name, v);
                break;
            }
            case CursorStmt c: CursorOp(c); break;
            case ExecStmt e: Execute(e); break;
            case RoutineStmt r: CreateRoutine(r); break;
            case SqlStmt q: ExecSql(q.Tokens); break;
        }
    }

    // ---------------------------------------------------------------- variables

    internal Var Lookup(string name)
    {
        if (scope.Vars.TryGetValue(name, out var v)) return v;
        throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
    }

    internal void Assign(string name, object value)
    {
        var v = Lookup(name);
        v.Value = Types.Coerce(value, v.Type);
    }

    internal bool IsTableVariable(string name) => scope.TableVars.Contains(name);

    internal object SystemVariable(string name) => name switch
    {
        "@@rowcount" => rowCount,
        "@@identity" or "@@scope_identity" => scopeIdentity,
        "@@spid" => (long)Spid,
        "@@trancount" => (long)tranCount,
        "@@fetch_status" => fetchStatus,
        "@@error" => (long)(lastError?.Number ?? 0),
        "@@version" => "Microsoft SQL Server 2014 (SQL Server stand-in on SQLite)",
        "@@servername" => Environment.MachineName,
        "@@servicename" => "MSSQLSERVER",
        "@@language" => "us_english",
        "@@datefirst" => 7L,
        "@@procid" => 0L,
        "@@max_connections" => 32767L,
        "@@nestlevel" => (long)depth,
        "@@textsize" => 2147483647L,
        _ => throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15)
    };

    internal object VariableValue(string name) => name.StartsWith("@@") ? SystemVariable(name) : Lookup(name).Value;

    internal SqlError LastError => lastError;

    void DeclareTable(string name, List<Token> t, int open)
    {
        int close = Lexer.Close(t, open);
        string cols = ColumnDefinitions(t, open + 1, close, out _);
        Run($"DROP TABLE IF EXISTS temp.{Translator.Q(name)}; CREATE TABLE temp.{Translator.Q(name)} ({cols})");
        scope.TableVars.Add(name);
    }

    // ---------------------------------------------------------------- evaluation

    internal object Eval(List<Token> expr)
    {
        if (expr.Count == 1)
        {
            var t = expr[0];
            if (t.Kind == TokKind.String) return t.Text;
            if (t.Kind == TokKind.Variable && !IsTableVariable(t.Text)) return VariableValue(t.Text);
            if (t.Kind == TokKind.Number && long.TryParse(t.Text, out long l)) return l;
            if (t.Is("NULL")) return null;
        }
        var tr = new Translator(this);
        string sql = "SELECT " + tr.Range(expr);
        using var cmd = Command(sql, tr);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    bool EvalBool(List<Token> cond)
    {
        var tr = new Translator(this);
        string sql = "SELECT CASE WHEN " + tr.Range(cond) + " THEN 1 ELSE 0 END";
        using var cmd = Command(sql, tr);
        return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
    }

    /// <summary>A command for translated SQL: attaches the databases it names, fills the catalog views, binds the variables.</summary>
    internal SqliteCommand Command(string sql, Translator tr)
    {
        foreach (var db in tr.Attach)
        {
            string canonical = Engine.CanonicalName(db) ?? throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            if (attached.Contains(canonical)) continue;
            // Naming a database not yet attached while a transaction is open fails here with 3930.
            // SQL Server allows queries across databases inside a transaction.
            if (tranCount > 0) throw new SqlError(3930, $"The database '{canonical}' cannot be reached inside this transaction on this server.");
            Run($"ATTACH DATABASE {Translator.Lit(Engine.FilePath(canonical))} AS {Translator.Q(canonical)}");
            attached.Add(canonical);
        }
        if (tr.UsesCatalog || tr.CatalogViews.Count > 0) RefreshCatalog();
        foreach (var view in tr.CatalogViews) Catalog.Fill(this, view);
        var cmd = Conn.CreateCommand();
        cmd.CommandText = lastSql = sql;
        cmd.CommandTimeout = 0;
        foreach (var v in tr.Vars)
            cmd.Parameters.AddWithValue(Translator.ParamName(v), VariableValue(v) ?? DBNull.Value);
        return cmd;
    }

    string lastSql;

    internal void Run(string sql)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = lastSql = sql;
        cmd.ExecuteNonQuery();
    }

    internal object Scalar(string sql, params (string, object)[] args)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        var r = cmd.ExecuteScalar();
        return r is DBNull ? null : r;
    }

    internal List<object[]> Rows(string sql, params (string, object)[] args)
    {
        using var cmd = Conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in args) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        var list = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            list.Add(row);
        }
        return list;
    }

    static SqlError Map(SqliteException e)
    {
        string m = e.Message;
        string arg(string prefix)
        {
            int i = m.IndexOf(prefix, StringComparison.Ordinal);
            return i < 0 ? "" : m.Substring(i + prefix.Length).Trim().TrimEnd('.').Trim('"', '\'');
        }
        if (m.Contains("no such table:")) return new SqlError(208, $"Invalid object name '{arg("no such table:").Replace("main.", "")}'.");
        if (m.Contains("no such column:")) return new SqlError(207, $"Invalid column name '{arg("no such column:")}'.");
        if (m.Contains("no such function:")) return new SqlError(195, $"'{arg("no such function:")}' is not a recognized built-in function name.", 15);
        // The texts only approximate SQL Server's. For example, 2627 here names no constraint,
        // object or key value, and most other SQLite failures become error 50000 with SQLite's own
        // message.
        if (m.Contains("UNIQUE constraint failed")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({arg("UNIQUE constraint failed:")}).", 14);
        if (m.Contains("NOT NULL constraint failed"))
        {
            var col = arg("NOT NULL constraint failed:");
            int dot = col.LastIndexOf('.');
            return new SqlError(515, $"Cannot insert the value NULL into column '{col.Substring(dot + 1)}', table '{(dot > 0 ? col.Substring(0, dot) : "")}'; column does not allow nulls. INSERT fails.");
        }
        if (m.Contains("already exists")) return new SqlError(2714, $"There is already an object named '{m.Split('\'', '"').Skip(1).FirstOrDefault() ?? ""}' in the database.");
        if (m.Contains("syntax error") || m.Contains("incomplete input")) return new SqlError(102, "Incorrect syntax: " + m, 15);
        if (m.Contains("database is locked")) return new SqlError(1222, "Lock request time out period exceeded.");
        return new SqlError(50000, m);
    }

    // ---------------------------------------------------------------- cursors

    void CursorOp(CursorStmt c)
    {
        var cursor = scope.Cursors.TryGetValue(c.Name, out var found) ? found : globalCursors.GetValueOrDefault(c.Name)
            ?? throw new SqlError(16916, $"A cursor with the name '{c.Name}' does not exist.");
        switch (c.Op)
        {
            case "OPEN":
            {
                var tr = new Translator(this);
                string sql = tr.Range(cursor.Query);
                using var cmd = Command(sql, tr);
                using var r = cmd.ExecuteReader();
                cursor.Rows = new List<object[]>();
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                    cursor.Rows.Add(row);
                }
                cursor.Next = 0;
                break;
            }
            case "FETCH":
                if (cursor.Rows == null) throw new SqlError(16917, "Cursor is not open.");
                if (cursor.Next >= cursor.Rows.Count) { fetchStatus = -1; break; }
                var values = cursor.Rows[cursor.Next++];
                // If the INTO list and the cursor's columns differ in count, this stub assigns
                // only the shorter run of them. SQL Server raises error 16924 for the mismatch.
                for (int i = 0; i < c.Into.Count && i < values.Length; i++) Assign(c.Into[i], values[i]);
                fetchStatus = 0;
                break;
            case "CLOSE": cursor.Rows = null; break;
            case "DEALLOCATE": scope.Cursors.Remove(c.Name); globalCursors.Remove(c.Name); break;
        }
    }

    // ---------------------------------------------------------------- EXEC and procedures

    sealed class Arg
    {
        public string Name;
        public object Value;
        public SqlType Type;
        public bool Output;
        public string Variable;    // EXEC ... @x OUTPUT: the caller's variable
        public List<Column> TableColumns;
        public List<object[]> TableRows;
        public string TableVariable;   // EXEC proc @tvp: the caller's table variable
    }

    void Execute(ExecStmt e)
    {
        if (e.Dynamic != null)
        {
            string text = Convert.ToString(Eval(e.Dynamic), CultureInfo.InvariantCulture) ?? "";
            var saved = scope;
            scope = new Scope();
            try { depth++; RunText(text); }
            finally { EndScope(); scope = saved; depth--; }
            return;
        }
        var nameParts = new List<string>();
        foreach (var tok in e.ProcName) if (!tok.IsSym(".")) nameParts.Add(tok.Text);
        var args = new List<Arg>();
        foreach (var (name, value, output) in e.Args)
        {
            var a = new Arg { Name = name, Output = output };
            if (value.Count == 1 && value[0].Kind == TokKind.Variable && IsTableVariable(value[0].Text)) a.TableVariable = value[0].Text;
            else if (value.Count == 1 && value[0].Is("DEFAULT")) a.Value = DBNull.Value;
            else if (value.Count == 1 && value[0].Kind == TokKind.Word) a.Value = value[0].Text;   // EXEC p abc: a bare word is a string
            else a.Value = Eval(value);
            if (output && value.Count == 1 && value[0].Kind == TokKind.Variable) { a.Variable = value[0].Text; a.Type = Lookup(a.Variable).Type; }
            args.Add(a);
        }
        int status = CallProcedure(nameParts, args);
        foreach (var a in args.Where(a => a.Variable != null)) Assign(a.Variable, a.Value);
        if (e.ReturnVar != null) Assign(e.ReturnVar, (long)status);
    }

    int CallProcedure(List<string> nameParts, List<Arg> args)
    {
        string name = nameParts[^1];
        string schema = nameParts.Count > 1 && nameParts[^2] != "" ? nameParts[^2] : "dbo";
        string db = nameParts.Count > 2 ? nameParts[^3] : null;
        // A procedure qualified with another database, other than master, is not run here and
        // gives 2812. SQL Server runs procedures of any database the login can reach.
        if (db != null && !db.Equals(Database, StringComparison.OrdinalIgnoreCase) && !db.Equals("master", StringComparison.OrdinalIgnoreCase))
            throw new SqlError(2812, $"Could not find stored procedure '{string.Join(".", nameParts)}' (procedures of another database are not run by this stand-in).");
        foreach (var a in args) if (a.Value is DBNull) a.Value = null;
        var system = SystemProcedure(name, args);
        if (system.HasValue) return system.Value;
        var def = Objects("P", schema, name) ?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        return RunProcedure(name, def, args);
    }

    int RunProcedure(string name, string text, List<Arg> args)
    {
        var t = Lexer.Tokenize(text);
        int i = NameEnd(t, t.FindIndex(x => x.Is("PROC") || x.Is("PROCEDURE")) + 1);
        if (i < t.Count && t[i].IsSym(";")) i += 2;
        bool paren = i < t.Count && t[i].IsSym("(");
        if (paren) i++;
        var declared = new List<(string Name, SqlType Type, string TableType, List<Token> Default, bool Output)>();
        while (i < t.Count && t[i].Kind == TokKind.Variable)
        {
            string pname = t[i++].Text;
            if (t[i].Is("AS")) i++;
            int ts = i;
            i++;
            while (i < t.Count && t[i].IsSym(".")) i += 2;
            if (i < t.Count && t[i].IsSym("(")) i = Lexer.Close(t, i) + 1;
            string typeName = t[i - 1].IsSym(")") ? null : t[i - 1].Text;
            var type = typeName != null && Objects("TT", "dbo", typeName) != null ? null : Types.FromTokens(t, ts, i, false, AliasType);
            List<Token> dflt = null;
            bool output = false;
            while (i < t.Count && !t[i].IsSym(",") && !t[i].Is("AS") && !t[i].IsSym(")") && !t[i].Is("WITH"))
            {
                if (t[i].IsSym("=")) { int ds = ++i; while (i < t.Count && !t[i].IsSym(",") && !t[i].Is("AS") && !t[i].Is("OUTPUT") && !t[i].Is("OUT") && !t[i].Is("READONLY") && !t[i].IsSym(")")) i++; dflt = t.GetRange(ds, i - ds); continue; }
                if (t[i].Is("OUTPUT") || t[i].Is("OUT")) output = true;
                i++;
            }
            declared.Add((pname, type, type == null ? typeName : null, dflt, output));
            if (i < t.Count && t[i].IsSym(",")) i++;
        }
        if (paren && i < t.Count && t[i].IsSym(")")) i++;
        while (i < t.Count && !t[i].Is("AS")) i++;
        if (i >= t.Count) throw new SqlError(102, "Incorrect syntax near the procedure definition.", 15);
        string body = text.Substring(t[i].End);
        if (declared.Count == 0 && args.Count > 0) throw new SqlError(8146, $"Procedure {name} has no parameters and arguments were supplied.");
        if (args.Count > declared.Count) throw new SqlError(8144, $"Procedure or function {name} has too many arguments specified.");
        var unknown = args.FirstOrDefault(a => a.Name != null && !declared.Any(d => d.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase)));
        if (unknown != null) throw new SqlError(8145, $"{unknown.Name} is not a parameter for procedure {name}.");

        var saved = scope;
        var callScope = new Scope();
        try
        {
            // bind: by name, else by position
            for (int p = 0; p < declared.Count; p++)
            {
                var d = declared[p];
                var arg = args.FirstOrDefault(a => a.Name != null && a.Name.Equals(d.Name, StringComparison.OrdinalIgnoreCase))
                          ?? (p < args.Count && args[p].Name == null ? args[p] : null);
                if (d.TableType != null)
                {
                    scope = callScope;
                    CreateTableParameter(d.Name, d.TableType, arg);
                    continue;
                }
                object value = arg != null ? arg.Value : d.Default != null ? EvalIn(saved, d.Default) : throw new SqlError(201, $"Procedure or function expects parameter '{d.Name}', which was not supplied.");
                callScope.Vars[d.Name] = new Var(d.Type, Types.Coerce(value, d.Type));
            }
            scope = callScope;
            depth++;
            object status = 0L;
            try { RunText(body); }
            catch (ReturnSignal r) { status = r.Value ?? 0L; }
            foreach (var d in declared.Where(d => d.Output))
            {
                var arg = args.FirstOrDefault(a => a.Name != null && a.Name.Equals(d.Name, StringComparison.OrdinalIgnoreCase))
                          ?? args.ElementAtOrDefault(declared.IndexOf(d));
                if (arg != null && arg.Output) arg.Value = callScope.Vars[d.Name].Value;
            }
            return (int)Convert.ToInt64(Types.Coerce(status, new SqlType(SqlKind.Int)));
        }
        finally
        {
            EndScope();
            scope = saved;
            depth--;
        }
    }

    object EvalIn(Scope s, List<Token> expr)
    {
        var saved = scope;
        scope = s;
        try { return Eval(expr); } finally { scope = saved; }
    }

    void CreateTableParameter(string name, string typeName, Arg arg)
    {
        string def = Objects("TT", "dbo", typeName);
        var t = Lexer.Tokenize(def);
        string cols = ColumnDefinitions(t, 0, t.Count, out var columns);
        Run($"DROP TABLE IF EXISTS temp.{Translator.Q(name)}; CREATE TABLE temp.{Translator.Q(name)} ({cols})");
        scope.TableVars.Add(name);
        if (arg?.TableVariable != null)
        {
            Run($"INSERT INTO temp.{Translator.Q(name)} SELECT * FROM temp.{Translator.Q(arg.TableVariable)}");
            return;
        }
        if (arg?.TableRows == null || arg.TableRows.Count == 0) return;
        using var tx = Conn.CreateCommand();
        tx.CommandText = $"INSERT INTO temp.{Translator.Q(name)} ({string.Join(", ", columns.Select(c => Translator.Q(c.Name)))}) VALUES ({string.Join(", ", columns.Select((c, k) => "@p" + k))})";
        var ps = columns.Select((c, k) => tx.Parameters.Add("@p" + k, SqliteType.Text)).ToList();
        foreach (var row in arg.TableRows)
        {
            for (int k = 0; k < columns.Count; k++)
            {
                object v = k < row.Length ? Types.ToStore(row[k]) : null;
                ps[k].SqliteType = v switch { long => SqliteType.Integer, double => SqliteType.Real, byte[] => SqliteType.Blob, _ => SqliteType.Text };
                ps[k].Value = v == null ? DBNull.Value : Types.Coerce(v, columns[k].Type);
            }
            tx.ExecuteNonQuery();
        }
    }

    /// <summary>sp_executesql and the procedures of the server itself; null when the name is none of them.</summary>
    int? SystemProcedure(string name, List<Arg> args)
    {
        switch (name.ToLowerInvariant())
        {
            case "sp_executesql":
            {
                string text = args.Count > 0 ? Convert.ToString(args[0].Value, CultureInfo.InvariantCulture) : "";
                string decl = args.Count > 1 && args[1].Name is null or "@params" ? Convert.ToString(args[1].Value, CultureInfo.InvariantCulture) : null;
                RunWithParameters(text, decl, args.Skip(decl == null ? 1 : 2).ToList());
                return 0;
            }
            case "sp_prepexec":
            {
                int handle = prepared.Count + 1;
                string decl = Convert.ToString(args[1].Value, CultureInfo.InvariantCulture), text = Convert.ToString(args[2].Value, CultureInfo.InvariantCulture);
                prepared[handle] = (decl, text);
                args[0].Value = (long)handle;
                RunWithParameters(text, decl, args.Skip(3).ToList());
                return 0;
            }
            case "sp_prepare":
            {
                int handle = prepared.Count + 1;
                prepared[handle] = (Convert.ToString(args[1].Value, CultureInfo.InvariantCulture), Convert.ToString(args[2].Value, CultureInfo.InvariantCulture));
                args[0].Value = (long)handle;
                return 0;
            }
            case "sp_execute":
            {
                var (decl, text) = prepared[(int)Convert.ToInt64(args[0].Value)];
                RunWithParameters(text, decl, args.Skip(1).ToList());
                return 0;
            }
            // These return 0 and do nothing in this stub. In SQL Server, sp_reset_connection
            // resets the session's state, and the extended-property procedures store properties
            // that sys.extended_properties then lists.
            case "sp_unprepare": case "sp_reset_connection": case "sp_addextendedproperty": case "sp_updateextendedproperty":
                return 0;
            case "sp_rename":
                Rename(args.Select(a => a.Name).ToList(), args.Select(a => Convert.ToString(a.Value, CultureInfo.InvariantCulture)).ToList());
                return 0;
            case "xp_fileexist":
            {
                string path = Convert.ToString(args[0].Value, CultureInfo.InvariantCulture) ?? "";
                bool exists = File.Exists(path);
                if (args.Count > 1 && args[1].Output) { args[1].Value = exists ? 1L : 0L; return 0; }
                Result(new[] { ("File Exists", SqlKind.Int), ("File is a Directory", SqlKind.Int), ("Parent Directory Exists", SqlKind.Int) },
                    new List<object[]> { new object[] { exists ? 1L : 0L, Directory.Exists(path) ? 1L : 0L, Directory.Exists(Path.GetDirectoryName(path) ?? "") ? 1L : 0L } });
                return 0;
            }
            case "sp_columns_managed":
                Catalog.ColumnsManaged(this, args.Select(a => a.Value as string).ToList());
                return 0;
            case "sp_tablecollations_100": case "sp_tablecollations_90": case "sp_tablecollations":
                Catalog.TableCollations(this, Convert.ToString(args[0].Value, CultureInfo.InvariantCulture));
                return 0;
            case "sp_who": case "sp_who2":
                // Only the spid and dbname columns are returned here. SQL Server's sp_who returns
                // more, such as status, loginame, hostname, blk and cmd.
                Result(new[] { ("spid", SqlKind.Int), ("dbname", SqlKind.NVarChar) }, Engine.Sessions.Select(s => new object[] { (long)s.Spid, s.Database }).ToList());
                return 0;
        }
        return null;
    }

    void RunWithParameters(string text, string decl, List<Arg> values)
    {
        var saved = scope;
        var s = new Scope();
        var outputs = new List<(Arg Arg, string Name)>();
        if (!string.IsNullOrWhiteSpace(decl))
        {
            var t = Lexer.Tokenize(decl);
            int position = 0;
            foreach (var (ps, pe) in Lexer.SplitCommas(t, 0, t.Count))
            {
                string pname = t[ps].Text;
                int te = pe;
                bool output = false;
                if (t[pe - 1].Is("OUTPUT") || t[pe - 1].Is("OUT")) { output = true; te--; }
                if (t[te - 1].Is("READONLY")) te--;
                var type = Types.FromTokens(t, ps + 1, te, false, AliasType);
                var arg = values.FirstOrDefault(a => a.Name != null && a.Name.Equals(pname, StringComparison.OrdinalIgnoreCase))
                          ?? (position < values.Count && values[position].Name == null ? values[position] : null);
                if (type.Kind == SqlKind.Structured || (arg?.TableRows != null))
                {
                    scope = s;
                    CreateTableParameter(pname, t[te - 1].Text, arg);
                    scope = saved;
                }
                else s.Vars[pname] = new Var(type, Types.Coerce(arg?.Value, type));
                if (output && arg != null) outputs.Add((arg, pname));
                position++;
            }
        }
        scope = s;
        depth++;
        try { RunText(text); }
        catch (ReturnSignal) { }
        finally
        {
            foreach (var (arg, pname) in outputs) arg.Value = s.Vars[pname].Value;
            EndScope();
            scope = saved;
            depth--;
        }
    }

    // ---------------------------------------------------------------- transactions

    void Transaction(string op, string name)
    {
        switch (op)
        {
            case "BEGIN":
                if (tranCount++ == 0)
                {
                    Run("BEGIN");
                    tranId++;
                    sink.TransactionBegun(tranId);
                }
                break;
            case "COMMIT":
                if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (--tranCount == 0)
                {
                    Run("COMMIT");
                    sink.TransactionEnded(tranId, true);
                }
                break;
            case "ROLLBACK":
                if (tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                if (name != null && Savepoints.Contains(name)) { Run($"ROLLBACK TO {Translator.Q(name)}"); break; }
                tranCount = 0;
                Run("ROLLBACK");
                sink.TransactionEnded(tranId, false);
                break;
            case "SAVE":
                Run($"SAVEPOINT {Translator.Q(name)}");
                Savepoints.Add(name);
                break;
        }
    }

    readonly HashSet<string> Savepoints = new(StringComparer.OrdinalIgnoreCase);

    // ---------------------------------------------------------------- results

    /// <summary>Sends a result set computed by the server itself (system procedures).</summary>
    internal void Result((string Name, SqlKind Kind)[] columns, List<object[]> rows) =>
        Result(columns.Select(c => new Column(c.Name, new SqlType(c.Kind, c.Kind is SqlKind.NVarChar ? 4000 : 0))).ToList(), rows);

    internal void Result(List<Column> cols, List<object[]> rows)
    {
        sink.BeginResult(cols);
        foreach (var r in rows) sink.Row(r.Select((v, i) => Types.ToWire(v, cols[i].Type)).ToArray());
        sink.EndResult(rows.Count);
        rowCount = rows.Count;
    }
}
