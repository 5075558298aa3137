// SQL Server stand-in: plain statements: SELECT (with result sets, SELECT @v = ..., SELECT ... INTO), INSERT, UPDATE ... FROM
// (with CROSS APPLY), DELETE ... FROM, insert bulk, SET options, USE, PRINT/RAISERROR/THROW and transactions.
using System.Globalization;
using Microsoft.Data.Sqlite;
using System.Threading;

namespace SqlServerStandIn;

public sealed partial class Session
{
    void ExecSql(List<Token> t)
    {
        string w = t[0].Upper;
        switch (w)
        {
            case "SELECT": Select(t); return;
            case "WITH":
            {
                int main = 1;
                while (main < t.Count && !(t[main].Kind == TokKind.Word && t[main].Upper is "SELECT" or "INSERT" or "UPDATE" or "DELETE"))
                    main = t[main].IsSym("(") ? Lexer.Close(t, main) + 1 : main + 1;
                var tr = new Translator(this);
                string sql = tr.Range(t);
                if (main < t.Count && t[main].Is("SELECT")) Query(sql, tr); else Dml(sql, tr, t[main].Is("INSERT"));
                return;
            }
            case "INSERT":
                if (t.Count > 1 && t[1].Is("BULK")) { InsertBulk(t); return; }
                { var tr = new Translator(this); Dml(Insert(t, tr), tr, true); }
                return;
            case "UPDATE": { var tr = new Translator(this); Dml(Update(t, tr), tr, false); return; }
            case "DELETE": { var tr = new Translator(this); Dml(Delete(t, tr), tr, false); return; }
            case "CREATE": case "ALTER": case "DROP": case "TRUNCATE": Ddl(t); return;
            case "USE":
            {
                string db = t[1].Text;
                if (tranCount > 0) throw new SqlError(3930, "USE is not allowed inside a transaction on this server.");
                string old = Database;
                if (!Engine.DatabaseExists(db)) throw new SqlError(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
                Connect(db);
                sink.DatabaseChanged(Database, old);
                return;
            }
            case "SET": SetOption(t); return;
            case "BEGIN":
                Transaction("BEGIN", null);
                return;
            case "COMMIT": Transaction("COMMIT", null); return;
            case "ROLLBACK": Transaction("ROLLBACK", t.Count > 2 ? t[2].Text : t.Count > 1 && !t[1].Is("TRAN") && !t[1].Is("TRANSACTION") && !t[1].Is("WORK") ? t[1].Text : null); return;
            case "SAVE": Transaction("SAVE", t[^1].Text); return;
            case "PRINT": sink.Info(Convert.ToString(Eval(t.GetRange(1, t.Count - 1)), CultureInfo.InvariantCulture) ?? ""); return;
            case "RAISERROR": RaiseError(t); return;
            case "THROW":
                if (t.Count == 1) throw lastError ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                {
                    var parts = Lexer.SplitCommas(t, 1, t.Count);
                    // The stub takes the error number as given and fixes the severity at 16. SQL
                    // Server also uses severity 16 for THROW, but it refuses a number below 50000,
                    // which this stub lets through.
                    throw new SqlError((int)Convert.ToInt64(Eval(t.GetRange(parts[0].s, parts[0].e - parts[0].s))),
                        Convert.ToString(Eval(t.GetRange(parts[1].s, parts[1].e - parts[1].s)), CultureInfo.InvariantCulture), 16);
                }
            case "WAITFOR":
            {
                // the engine is free for the other connections while this one waits, as on SQL Server
                var at = TimeSpan.Parse(Convert.ToString(Eval(t.GetRange(2, t.Count - 2)), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                var wait = t[1].Is("TIME") ? (DateTime.Today + at > DateTime.Now ? DateTime.Today + at : DateTime.Today.AddDays(1) + at) - DateTime.Now : at;
                Monitor.Exit(Engine.Lock);
                try { Thread.Sleep(wait); }
                finally { Monitor.Enter(Engine.Lock); }
                return;
            }
            // KILL, DBCC, GRANT, DENY, REVOKE and GOTO are accepted and do nothing in this stub.
            // SQL Server acts on them: it ends a session, runs the DBCC command, changes
            // permissions or jumps to the label.
            case "KILL": case "DBCC": case "GRANT": case "DENY": case "REVOKE": case "GOTO":
                return;
        }
        throw new SqlError(102, $"Incorrect syntax near '{t[0]}'.", 15);
    }

    void SetOption(List<Token> t)
    {
        // Only NOCOUNT and FMTONLY take effect here, and any other SET option is accepted and
        // ignored. SQL Server applies options such as XACT_ABORT, ANSI_NULLS or IDENTITY_INSERT to
        // the session.
        if (t.Count < 3) return;
        bool on = t[^1].Is("ON");
        if (t[1].Is("NOCOUNT")) noCount = on;
        else if (t[1].Is("FMTONLY")) fmtOnly = on;
    }

    void RaiseError(List<Token> t)
    {
        int open = 1;
        int close = Lexer.Close(t, open);
        var parts = Lexer.SplitCommas(t, open + 1, close);
        var values = parts.Select(p => Eval(t.GetRange(p.s, p.e - p.s))).ToList();
        // The first argument is always used as message text. SQL Server treats a numeric first
        // argument as a message id and looks its text up in sys.messages.
        string msg = Convert.ToString(values[0], CultureInfo.InvariantCulture) ?? "";
        int a = 3;
        // Each %s, %d or similar specifier is replaced by the argument's plain invariant-culture
        // string, and any width, precision or flags are dropped. SQL Server formats the argument
        // according to them. The arguments start after msg, severity and state, as they do on SQL
        // Server.
        msg = System.Text.RegularExpressions.Regex.Replace(msg, "%[-+ 0#]*\\d*[sdiuxX]", m => a < values.Count ? Convert.ToString(values[a++], CultureInfo.InvariantCulture) : m.Value);
        int severity = values.Count > 1 ? (int)Convert.ToInt64(values[1]) : 16;
        if (severity <= 10) { sink.Info(msg); return; }
        throw new SqlError(50000, msg, (byte)Math.Min(severity, 25));
    }

    // ---------------------------------------------------------------- SELECT

    void Select(List<Token> t)
    {
        int i = 1;
        if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
        int topStart = -1, topEnd = -1;
        if (i < t.Count && t[i].Is("TOP"))
        {
            topStart = i;
            i = t[i + 1].IsSym("(") ? Lexer.Close(t, i + 1) + 1 : i + 2;
            topEnd = i;
        }
        int from = FindTop(t, i, t.Count, "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "OPTION", "INTO");
        int listEnd = from < 0 ? t.Count : from;
        if (i + 1 < t.Count && t[i].Kind == TokKind.Variable && t[i + 1].IsSym("=")) { AssignSelect(t, i, listEnd, topStart, topEnd); return; }
        if (from >= 0 && t[from].Is("INTO")) { SelectInto(t, from); return; }
        var tr = new Translator(this);
        Query(tr.Range(t), tr);
    }

    /// <summary>SELECT @a = x, @b = y FROM ...: each row assigns in turn (tsql_setvar), as SQL Server does.</summary>
    void AssignSelect(List<Token> t, int listStart, int listEnd, int topStart, int topEnd)
    {
        var tr = new Translator(this) { AssignMode = true };
        var items = new List<string>();
        foreach (var (s, e) in Lexer.SplitCommas(t, listStart, listEnd))
        {
            if (t[s].Kind != TokKind.Variable || !t[s + 1].IsSym("=")) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
            Lookup(t[s].Text);
            items.Add($"tsql_setvar('{t[s].Text}', {tr.Range(t, s + 2, e)})");
        }
        string limit = topStart < 0 ? "" : " LIMIT " + (t[topStart + 1].IsSym("(") ? tr.Range(t, topStart + 2, topEnd - 1) : tr.Range(t, topStart + 1, topEnd));
        string sql = "SELECT " + string.Join(", ", items) + " " + tr.Range(t, listEnd, t.Count) + limit;
        using var cmd = Command(sql, tr);
        using var r = cmd.ExecuteReader();
        long n = 0;
        while (r.Read()) n++;
        rowCount = n;
    }

    /// <summary>SELECT ... INTO T: a table with the types of the query's columns (as SQL Server gives them), then its rows.</summary>
    void SelectInto(List<Token> t, int into)
    {
        int nameEnd = NameEnd(t, into + 1);
        var tr = new Translator(this);
        string table = tr.TableTokens(t, into + 1, nameEnd);
        var rest = t.GetRange(0, into);
        rest.AddRange(t.GetRange(nameEnd, t.Count - nameEnd));
        var (cols, rows) = Read(tr.Range(rest), tr, true);
        if (cols.Any(c => c.Name == "")) throw new SqlError(1038, "An object or column name is missing or empty. For SELECT INTO statements, verify each column has a name.");
        var defs = cols.Select(c => new ColumnDef { Name = c.Name, Type = c.Type, NotNull = !c.Nullable });
        Run($"CREATE TABLE {table} ({string.Join(", ", defs.Select(d => ColumnSql(d, false, false)))})");
        rowCount = InsertRows(table, null, cols.Count, rows, (row, k) => Types.ToStore(row[k]));
        sink.Done(noCount ? -1 : rowCount);
        InvalidateCatalog();
    }

    internal static int FindTop(List<Token> t, int s, int e, params string[] words)
    {
        int depth = 0, cases = 0;
        for (int i = s; i < e; i++)
        {
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")")) depth--;
            else if (depth == 0 && t[i].Kind == TokKind.Word)
            {
                if (t[i].Is("CASE")) cases++;
                else if (t[i].Is("END") && cases > 0) cases--;
                else if (cases == 0 && words.Any(w => t[i].Is(w))) return i;
            }
        }
        return -1;
    }

    /// <summary>The end of a name chain starting at i: a.b.c, a..c, #t, @t.</summary>
    internal static int NameEnd(List<Token> t, int i)
    {
        if (i < t.Count && t[i].Kind == TokKind.Variable) return i + 1;
        if (i < t.Count && t[i].IsSym(".")) { } else i++;
        while (i < t.Count && t[i].IsSym("."))
        {
            i++;
            if (i < t.Count && t[i].IsName) i++;
        }
        return i;
    }

    /// <summary>Runs a query and sends its rows with the T-SQL types of its columns.</summary>
    internal void Query(string sql, Translator tr)
    {
        var (cols, rows) = Read(sql, tr, !fmtOnly);
        // every column goes out nullable (Mono's client reads a column marked otherwise as fixed-length, and bulk copies
        // into one in fixed-length types); the metadata alone (SqlBulkCopy's) tells the identity column
        foreach (var c in cols) { c.Nullable = true; c.Identity &= fmtOnly; }
        sink.BeginResult(cols);
        foreach (var row in rows) sink.Row(row);
        sink.EndResult(rows.Count);
        rowCount = rows.Count;
    }

    /// <summary>
    /// The columns of a query with their T-SQL types (a table's column keeps its declared type, an expression takes
    /// the type of its values) and its rows in the .NET types of those; without rows, the metadata only (FMTONLY).
    /// </summary>
    (List<Column> Columns, List<object[]> Rows) Read(string sql, Translator tr, bool withRows)
    {
        using var cmd = Command(sql, tr);
        using var r = cmd.ExecuteReader();
        int n = r.FieldCount;
        var names = new string[n];
        var decls = new string[n];
        for (int i = 0; i < n; i++)
        {
            string name = r.GetName(i);
            names[i] = name.IndexOfAny(new[] { '(', '\'', '"', ' ' }) >= 0 && !IsAliased(sql, name) || double.TryParse(name, out _) || name.StartsWith("@") ? "" : name;
            try { decls[i] = r.GetDataTypeName(i); } catch (InvalidOperationException) { } catch (SqliteException) { }
        }
        var rows = new List<object[]>();
        var schema = r.GetSchemaTable();
        if (withRows)
        {
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                rows.Add(row);
            }
        }
        var cols = new List<Column>();
        for (int i = 0; i < n; i++)
        {
            int c = i;
            var values = rows.Select(x => x[c]);
            var info = schema.Rows[i];
            string table = info["BaseTableName"] as string, column = info["BaseColumnName"] as string, db = info["BaseSchemaName"] as string ?? "main";
            var declared = table == null ? null
                : Rows("SELECT type, pk, \"notnull\" FROM pragma_table_info(@t, @s) WHERE name = @c", ("@t", table), ("@s", db), ("@c", column)).FirstOrDefault();
            var type = declared != null && Types.FromDecl((string)declared[0]) is SqlType full ? full : ResultType(decls[i], values);
            cols.Add(new Column(names[i], type)
            {
                Identity = declared != null && (string)declared[0] == "INTEGER" && (long)declared[1] == 1,
                Nullable = declared == null || ((long)declared[1] == 0 && (long)declared[2] == 0)
            });
        }
        var wire = rows.Select(_ => new object[n]).ToList();
        for (int c = 0; c < n; c++)
        {
            try
            {
                for (int k = 0; k < rows.Count; k++) wire[k][c] = Types.ToWire(rows[k][c], cols[c].Type);
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or SqlError)
            {
                // In this stub, a column whose values fail to convert to its reported type is
                // resent as nvarchar(max). On SQL Server a result column keeps one type, and a
                // value that doesn't convert raises an error.
                cols[c].Type = new SqlType(SqlKind.NVarChar, -1);
                for (int k = 0; k < rows.Count; k++) wire[k][c] = Types.ToWire(rows[k][c], cols[c].Type);
            }
        }
        return (cols, wire);
    }

    static bool IsAliased(string sql, string name) => sql.Contains("AS " + Translator.Q(name), StringComparison.OrdinalIgnoreCase) || sql.Contains("AS '" + name + "'", StringComparison.OrdinalIgnoreCase);

    static SqlType ResultType(string decl, IEnumerable<object> values)
    {
        string d = decl ?? "";
        switch (d.ToLowerInvariant())
        {
            case "decimal": case "numeric": case "money": case "smallmoney":
                // Decimal, numeric, money and smallmoney expressions are reported as float in this
                // stub. SQL Server reports an expression of these types with its decimal or money
                // type.
                return new SqlType(SqlKind.Float);
            case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "xml": case "sysname": case "text_t":
                // Varchar, char, text and xml expressions are all reported as nvarchar(4000), or
                // nvarchar(max) once a value is longer than 4000 characters. SQL Server reports
                // each with its own type and length.
                return new SqlType(SqlKind.NVarChar, values.Any(v => v is string s && s.Length > 4000) ? -1 : 4000);
            case "varbinary": case "binary": case "image": case "timestamp": case "rowversion":
                return new SqlType(SqlKind.VarBinary, -1);
            case "integer" when d == "INTEGER":
                var inferred = Types.Infer(values);
                return inferred.Kind is SqlKind.Int or SqlKind.BigInt ? inferred : new SqlType(SqlKind.Int);
        }
        return (d == "" || d == d.ToUpperInvariant() ? null : Types.Parse(d)) ?? Types.Infer(values);
    }

    // ---------------------------------------------------------------- INSERT, UPDATE, DELETE

    void Dml(string sql, Translator tr, bool insert)
    {
        using var cmd = Command(sql, tr);
        long n = cmd.ExecuteNonQuery();
        rowCount = n;
        // After any INSERT that adds rows, the stub sets the scope identity to SQLite's last
        // rowid, even for a table without an identity column. SQL Server changes SCOPE_IDENTITY
        // only when a row goes into a table that has an identity column.
        if (insert && n > 0) scopeIdentity = Scalar("SELECT last_insert_rowid()");
        sink.Done(noCount ? -1 : n);
    }

    string Insert(List<Token> t, Translator tr)
    {
        int i = 1;
        if (t[i].Is("INTO")) i++;
        int ts = i;
        i = NameEnd(t, i);
        string table = tr.TableTokens(t, ts, i);
        if (i < t.Count && t[i].Is("WITH") && t[i + 1].IsSym("(")) i = Lexer.Close(t, i + 1) + 1;
        if (i < t.Count && t[i].IsSym("(") && Lexer.Close(t, i) + 1 < t.Count && t[Lexer.Close(t, i) + 1].Is("VALUES"))
            t = DateLiterals(t, ParseName(t, ts, i), i);
        // The stub rejects an INSERT with an OUTPUT clause. SQL Server runs the clause and returns
        // the inserted values as a result set.
        if (FindTop(t, i, t.Count, "OUTPUT") >= 0) throw new SqlError(102, "Incorrect syntax near 'OUTPUT': OUTPUT clauses are not run by this stand-in.", 15);
        return "INSERT INTO " + table + " " + tr.Range(t, i, t.Count);
    }

    /// <summary>INSERT (cols) VALUES (...): literals going into date, uniqueidentifier, decimal and integer columns converted
    /// as SQL Server converts them (dates in the stored form, so that they compare with values from parameters and functions).</summary>
    List<Token> DateLiterals(List<Token> t, TableName n, int open)
    {
        if (t[open + 1].Kind == TokKind.Variable) return t;
        var types = Rows($"SELECT name, type FROM pragma_table_info(@t{(n.Temp ? ", 'temp'" : "")})", ("@t", n.SqliteName))
            .ToDictionary(r => (string)r[0], r => Types.FromDecl((string)r[1]), StringComparer.OrdinalIgnoreCase);
        int close = Lexer.Close(t, open);
        var names = Lexer.SplitCommas(t, open + 1, close).Select(p => t[p.s].Text).ToList();
        t = new List<Token>(t);
        for (int k = close + 2; k < t.Count; k++)
        {
            if (!t[k].IsSym("(")) continue;
            int end = Lexer.Close(t, k);
            var values = Lexer.SplitCommas(t, k + 1, end);
            for (int j = 0; j < values.Count && j < names.Count; j++)
            {
                var (s, e) = values[j];
                if (e - s != 1 || !types.TryGetValue(names[j], out var type) || type == null) continue;
                if (t[s].Kind == TokKind.String && (type.IsDate || type.Kind is SqlKind.Time or SqlKind.UniqueIdentifier))
                    t[s] = new Token { Kind = TokKind.String, Text = (string)Types.Coerce(t[s].Text, type), Pos = t[s].Pos, End = t[s].End };
                else if (t[s].Kind == TokKind.Number && t[s].Text.Contains('.') && type.Kind is SqlKind.Decimal or SqlKind.Int or SqlKind.BigInt or SqlKind.SmallInt or SqlKind.TinyInt)
                    t[s] = new Token { Kind = TokKind.Number, Text = Literal(Types.Coerce(double.Parse(t[s].Text, CultureInfo.InvariantCulture), type)), Pos = t[s].Pos, End = t[s].End };
            }
            k = end;
        }
        return t;
    }

    sealed class Source
    {
        public string Join;          // null for the first, else ",", "INNER JOIN", "LEFT JOIN", "CROSS JOIN", "CROSS APPLY", "OUTER APPLY", ...
        public int S, E;             // the table (name chain, @table) or (subquery)
        public string Alias, Table;
        public int OnS = -1, OnE;
        public bool Sub;
    }

    static bool IsJoinWord(List<Token> t, int i) =>
        t[i].IsSym(",") || t[i].Is("JOIN") || t[i].Is("INNER") || t[i].Is("CROSS") || t[i].Is("FULL")
        || ((t[i].Is("LEFT") || t[i].Is("RIGHT")) && !(i + 1 < t.Count && t[i + 1].IsSym("("))) || (t[i].Is("OUTER") && i + 1 < t.Count && t[i + 1].Is("APPLY"));

    static List<Source> ParseFrom(List<Token> t, int s, int e)
    {
        var list = new List<Source>();
        int pos = s;
        string join = null;
        while (pos < e)
        {
            var src = new Source { Join = join, S = pos };
            if (t[pos].IsSym("(")) { pos = Lexer.Close(t, pos) + 1; src.Sub = true; }
            else { pos = NameEnd(t, pos); src.Table = t[pos - 1].Text; }
            src.E = pos;
            if (pos < e && t[pos].Is("AS")) pos++;
            if (pos < e && t[pos].IsName && !t[pos].Is("ON") && !t[pos].Is("WITH") && !IsJoinWord(t, pos) && !t[pos].Is("WHERE")) src.Alias = t[pos++].Text;
            if (pos < e && t[pos].Is("WITH") && pos + 1 < e && t[pos + 1].IsSym("(")) pos = Lexer.Close(t, pos + 1) + 1;
            if (pos < e && t[pos].Is("ON"))
            {
                src.OnS = ++pos;
                int depth = 0, cases = 0;
                while (pos < e)
                {
                    if (t[pos].IsSym("(")) depth++;
                    else if (t[pos].IsSym(")")) depth--;
                    else if (depth == 0 && t[pos].Is("CASE")) cases++;
                    else if (depth == 0 && t[pos].Is("END")) cases--;
                    else if (depth == 0 && cases == 0 && IsJoinWord(t, pos)) break;
                    pos++;
                }
                src.OnE = pos;
            }
            list.Add(src);
            if (pos >= e) break;
            if (t[pos].IsSym(",")) { join = ","; pos++; continue; }
            var words = new List<string>();
            while (pos < e && !t[pos].Is("JOIN") && !t[pos].Is("APPLY")) words.Add(t[pos++].Upper);
            if (pos >= e) throw new SqlError(102, "Incorrect syntax near the FROM clause.", 15);
            string kind = t[pos++].Upper;
            words.Remove("OUTER");
            if (kind == "APPLY") join = words.Contains("CROSS") ? "CROSS APPLY" : "OUTER APPLY";
            else join = (words.Count == 0 ? "INNER" : words[0] == "OUTER" ? "LEFT" : words[0]) + " JOIN";
        }
        return list;
    }

    string SourceSql(List<Token> t, Source src, Translator tr) =>
        (src.Sub ? tr.Range(t, src.S, src.E) : tr.TableTokens(t, src.S, src.E)) + (src.Alias != null ? " AS " + Translator.Q(src.Alias) : "");

    static Source Find(List<Source> sources, List<Token> t, int s, int e)
    {
        string name = t[e - 1].Text;
        return sources.FirstOrDefault(x => x.Alias != null && x.Alias.Equals(name, StringComparison.OrdinalIgnoreCase))
               ?? sources.FirstOrDefault(x => x.Alias == null && x.Table != null && x.Table.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    string Update(List<Token> t, Translator tr)
    {
        int i = 1;
        if (t[i].Is("TOP")) i = t[i + 1].IsSym("(") ? Lexer.Close(t, i + 1) + 1 : i + 2;
        int set = FindTop(t, i, t.Count, "SET");
        if (set < 0) throw new SqlError(102, "Incorrect syntax near 'UPDATE'.", 15);
        int from = FindTop(t, set, t.Count, "FROM");
        int where = FindTop(t, set, t.Count, "WHERE");
        int option = FindTop(t, set, t.Count, "OPTION");
        int end = option < 0 ? t.Count : option;
        int setEnd = from >= 0 ? from : where >= 0 ? where : end;
        var conds = new List<string>();
        string target, fromSql = "";
        List<Token> toks = t;
        if (from < 0)
        {
            target = tr.TableTokens(t, i, set);
        }
        else
        {
            int fromEnd = where >= 0 ? where : end;
            var sources = ParseFrom(t, from + 1, fromEnd);
            var tgt = Find(sources, t, i, set);
            // CROSS/OUTER APPLY (SELECT TOP n a, b FROM ... ) x: each x.col becomes a correlated scalar subquery
            foreach (var ap in sources.Where(x => x.Join is "CROSS APPLY" or "OUTER APPLY").ToList())
            {
                toks = SubstituteApply(toks, t, ap);
                if (ap.Join == "CROSS APPLY") conds.Add("EXISTS " + tr.Range(t, ap.S, ap.E));
                sources.Remove(ap);
            }
            if (tgt == null) target = tr.TableTokens(t, i, set);
            else
            {
                target = SourceSql(t, tgt, tr);
                if (tgt.OnS >= 0) conds.Add(tr.Range(toks, tgt.OnS, tgt.OnE));
                sources.Remove(tgt);
            }
            for (int k = 0; k < sources.Count; k++)
            {
                var src = sources[k];
                if (k == 0)
                {
                    fromSql = " FROM " + SourceSql(t, src, tr);
                    if (src.OnS >= 0) conds.Add(tr.Range(toks, src.OnS, src.OnE));
                }
                else fromSql += $" {(src.Join == "," ? "," : src.Join)} {SourceSql(t, src, tr)}" + (src.OnS >= 0 ? " ON " + tr.Range(toks, src.OnS, src.OnE) : "");
            }
        }
        var assigns = new List<string>();
        foreach (var (s, e) in Lexer.SplitCommas(toks, set + 1, setEnd + (toks.Count - t.Count)))
        {
            int eq = s;
            while (eq < e && !(toks[eq].Kind == TokKind.Symbol && toks[eq].Text.EndsWith("=") && toks[eq].Text != "<=" && toks[eq].Text != ">=" && toks[eq].Text != "!=")) eq++;
            if (toks[s].Kind == TokKind.Variable) throw new SqlError(102, "Incorrect syntax near '=': UPDATE ... SET @variable is not run by this stand-in.", 15);
            string col = Translator.Q(toks[eq - 1].Text);
            string value = tr.Range(toks, eq + 1, e);
            assigns.Add(toks[eq].Text switch
            {
                "+=" => $"{col} = tsql_add({col}, {value})",
                "-=" => $"{col} = tsql_sub({col}, {value})",
                "=" => $"{col} = {value}",
                var op => $"{col} = {col} {op[0]} ({value})"
            });
        }
        int shift = toks.Count - t.Count;
        if (where >= 0) conds.Add(tr.Range(toks, where + 1 + shift, end + shift));
        return $"UPDATE {target} SET {string.Join(", ", assigns)}{fromSql}" + (conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds.Select(c => "(" + c + ")")) : "");
    }

    /// <summary>Replaces alias.col of an APPLY source by (SELECT TOP n &lt;col's item&gt; FROM ...) in the tokens after the source.</summary>
    static List<Token> SubstituteApply(List<Token> toks, List<Token> t, Source ap)
    {
        int sel = ap.S + 1;
        int i = sel + 1;
        if (t[i].Is("TOP")) i = t[i + 1].IsSym("(") ? Lexer.Close(t, i + 1) + 1 : i + 2;
        int from = FindTop(t, i, ap.E - 1, "FROM");
        var items = Lexer.SplitCommas(t, i, from);
        var result = new List<Token>();
        for (int k = 0; k < toks.Count; k++)
        {
            if (k + 2 < toks.Count && toks[k].IsName && toks[k].Text.Equals(ap.Alias, StringComparison.OrdinalIgnoreCase) && toks[k + 1].IsSym(".") && toks[k + 2].IsName
                && !(k > 0 && toks[k - 1].IsSym(".")))
            {
                string col = toks[k + 2].Text;
                var item = items.FirstOrDefault(it => t[it.e - 1].Text.Equals(col, StringComparison.OrdinalIgnoreCase));
                if (item == default) throw new SqlError(207, $"Invalid column name '{col}'.");
                result.Add(new Token { Kind = TokKind.Symbol, Text = "(" });
                result.AddRange(t.GetRange(sel, i - sel));
                int itemEnd = item.e;
                if (item.e - item.s > 2 && t[item.e - 2].Is("AS")) itemEnd -= 2;
                result.AddRange(t.GetRange(item.s, itemEnd - item.s));
                result.AddRange(t.GetRange(from, ap.E - 1 - from));
                result.Add(new Token { Kind = TokKind.Symbol, Text = ")" });
                k += 2;
                continue;
            }
            result.Add(toks[k]);
        }
        return result;
    }

    string Delete(List<Token> t, Translator tr)
    {
        int i = 1;
        if (t[i].Is("TOP")) i = t[i + 1].IsSym("(") ? Lexer.Close(t, i + 1) + 1 : i + 2;
        if (t[i].Is("FROM")) i++;
        int ts = i;
        i = NameEnd(t, i);
        int from = FindTop(t, i, t.Count, "FROM");
        int where = FindTop(t, i, t.Count, "WHERE");
        int option = FindTop(t, i, t.Count, "OPTION");
        int end = option < 0 ? t.Count : option;
        string whereSql = where >= 0 ? " WHERE " + tr.Range(t, where + 1, end) : "";
        if (from < 0) return $"DELETE FROM {tr.TableTokens(t, ts, i)}{whereSql}";
        var sources = ParseFrom(t, from + 1, where >= 0 ? where : end);
        var tgt = Find(sources, t, ts, i) ?? throw new SqlError(4104, $"The multi-part identifier \"{t[i - 1].Text}\" could not be bound.");
        string key = Translator.Q(tgt.Alias ?? tgt.Table);
        return $"DELETE FROM {tr.TableTokens(t, tgt.S, tgt.E)} WHERE rowid IN (SELECT {key}.rowid FROM {tr.Range(t, from + 1, where >= 0 ? where : end)}{whereSql})";
    }

    // ---------------------------------------------------------------- bulk copy

    /// <summary>insert bulk [T] ([c] type, ...) [with (...)]: remembers where the next BulkLoad goes.</summary>
    void InsertBulk(List<Token> t)
    {
        int i = 2;
        int ts = i;
        i = NameEnd(t, i);
        var tr = new Translator(this);
        string table = tr.TableTokens(t, ts, i);
        var cols = new List<(string, SqlType)>();
        if (i < t.Count && t[i].IsSym("("))
        {
            int close = Lexer.Close(t, i);
            foreach (var (s, e) in Lexer.SplitCommas(t, i + 1, close))
            {
                int te = s + 2;
                if (te < e && t[te].IsSym("(")) te = Lexer.Close(t, te) + 1;
                cols.Add((t[s].Text, Types.FromTokens(t, s + 1, te, false, AliasType)));
            }
        }
        pendingBulk = (table, cols);
        sink.Done(-1);
    }

    /// <summary>INSERT INTO table [(names)] VALUES (...) for each row, the n values bound as SQLite stores them.</summary>
    internal long InsertRows(string table, IReadOnlyList<string> names, int n, IEnumerable<object[]> rows, Func<object[], int, object> value)
    {
        using var cmd = Conn.CreateCommand();
        string into = names == null ? table : $"{table} ({string.Join(", ", names.Select(Translator.Q))})";
        cmd.CommandText = $"INSERT INTO {into} VALUES ({string.Join(", ", Enumerable.Range(0, n).Select(k => "@p" + k))})";
        var ps = Enumerable.Range(0, n).Select(k => cmd.Parameters.Add("@p" + k, SqliteType.Text)).ToList();
        long count = 0;
        foreach (var row in rows)
        {
            for (int k = 0; k < n; k++)
            {
                object v = value(row, k);
                ps[k].SqliteType = v switch { long => SqliteType.Integer, double => SqliteType.Real, byte[] => SqliteType.Blob, _ => SqliteType.Text };
                ps[k].Value = v ?? DBNull.Value;
            }
            cmd.ExecuteNonQuery();
            count++;
        }
        return count;
    }

    public void BulkLoad(IReadOnlyList<Column> columns, IEnumerable<object[]> rows, IResultSink sink)
    {
        lock (Engine.Lock)
        {
            this.sink = sink;
            try
            {
                if (pendingBulk == null) throw new SqlError(4022, "Bulk load data was expected but not sent: no insert bulk came before it.");
                var (table, declared) = pendingBulk.Value;
                pendingBulk = null;
                var names = declared.Count == columns.Count ? declared.Select(d => d.Name).ToList() : columns.Select(c => c.Name).ToList();
                var types = declared.Count == columns.Count ? declared.Select(d => d.Type).ToList() : columns.Select(c => c.Type).ToList();
                long n;
                bool own = tranCount == 0;
                if (own) Run("BEGIN");
                try
                {
                    n = InsertRows(table, names, names.Count, rows, (row, k) => Types.Coerce(k < row.Length ? row[k] : null, types[k]));
                    if (own) Run("COMMIT");
                }
                catch
                {
                    if (own) Run("ROLLBACK");
                    throw;
                }
                rowCount = n;
                sink.Done(n);
            }
            catch (SqliteException e) { Report(Map(e)); }
            catch (SqlError e) { Report(e); }
        }
    }
}
