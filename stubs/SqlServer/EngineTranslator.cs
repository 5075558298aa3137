// SQL Server stand-in: turns T-SQL expressions and queries into SQLite SQL: names ([db].[schema].[t], #temp, @table),
// TOP/OFFSET, string '+', T-SQL functions (as tsql_* functions of EngineFunctions.cs), CAST/CONVERT, dates, user functions.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public sealed class Translator
{
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "IS", "LIKE", "BETWEEN", "EXISTS", "AS", "ON", "JOIN", "INNER",
        "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "GROUP", "ORDER", "BY", "HAVING", "UNION", "ALL", "DISTINCT", "EXCEPT",
        "INTERSECT", "CASE", "WHEN", "THEN", "ELSE", "END", "INTO", "VALUES", "SET", "INSERT", "UPDATE", "DELETE", "TOP",
        "PERCENT", "ASC", "DESC", "OVER", "PARTITION", "ROWS", "ROW", "RANGE", "UNBOUNDED", "PRECEDING", "FOLLOWING", "CURRENT",
        "ESCAPE", "COLLATE", "WITH", "OFFSET", "FETCH", "NEXT", "ONLY", "FIRST", "DEFAULT", "ANY", "SOME", "TABLE", "APPLY",
        "OUTPUT", "OPTION", "RECURSIVE", "NULLS", "LAST", "TIES", "PRIMARY", "KEY", "REFERENCES", "CONSTRAINT", "UNIQUE",
        "CHECK", "FOREIGN", "CREATE", "DROP", "ALTER", "ADD", "COLUMN", "INDEX", "IF"
    };

    static readonly HashSet<string> TableHints = new(StringComparer.OrdinalIgnoreCase)
    {
        "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "NOWAIT", "READPAST",
        "PAGLOCK", "XLOCK", "INDEX", "FORCESEEK", "SERIALIZABLE", "REPEATABLEREAD", "READCOMMITTED", "NOEXPAND"
    };

    /// <summary>
    /// Most entries map to a same-named tsql_* function, but a few do not match SQL Server.
    /// ERROR_LINE maps to the same function as ERROR_STATE, where SQL Server gives the line number
    /// of the error. APP_NAME maps to the user-name function, where SQL Server gives the client
    /// application name. TYPE_ID maps to OBJECT_ID's function, and DATABASEPROPERTYEX maps to
    /// SERVERPROPERTY's. ISNULL becomes SQLite ifnull, which keeps the type of whichever argument
    /// is returned; SQL Server converts the result to the type of the first argument.
    /// </summary>
    static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "ifnull", ["LEN"] = "tsql_len", ["DATALENGTH"] = "tsql_datalength", ["GETDATE"] = "tsql_getdate",
        ["SYSDATETIME"] = "tsql_getdate", ["GETUTCDATE"] = "tsql_getutcdate", ["SYSUTCDATETIME"] = "tsql_getutcdate",
        ["NEWID"] = "tsql_newid", ["CHARINDEX"] = "tsql_charindex", ["SUBSTRING"] = "tsql_substring", ["LEFT"] = "tsql_left",
        ["RIGHT"] = "tsql_right", ["CEILING"] = "tsql_ceiling", ["FLOOR"] = "tsql_floor", ["POWER"] = "tsql_power",
        ["SQRT"] = "tsql_sqrt", ["SIGN"] = "tsql_sign", ["ROUND"] = "tsql_round", ["CONCAT"] = "tsql_concat",
        ["QUOTENAME"] = "tsql_quotename", ["SPACE"] = "tsql_space", ["REPLICATE"] = "tsql_replicate", ["REVERSE"] = "tsql_reverse",
        ["STUFF"] = "tsql_stuff", ["ISNUMERIC"] = "tsql_isnumeric", ["ISDATE"] = "tsql_isdate", ["EOMONTH"] = "tsql_eomonth",
        ["DATEFROMPARTS"] = "tsql_datefromparts", ["FORMAT"] = "tsql_format", ["STR"] = "tsql_str", ["ASCII"] = "tsql_ascii",
        ["NCHAR"] = "char", ["COUNT_BIG"] = "count", ["STRING_AGG"] = "group_concat", ["REPLACE"] = "tsql_replace",
        ["DB_ID"] = "tsql_db_id", ["DB_NAME"] = "tsql_db_name", ["OBJECT_ID"] = "tsql_object_id", ["OBJECT_NAME"] = "tsql_object_name",
        ["COL_LENGTH"] = "tsql_col_length", ["COL_NAME"] = "tsql_col_name", ["SCHEMA_ID"] = "tsql_schema_id",
        ["SCHEMA_NAME"] = "tsql_schema_name", ["SERVERPROPERTY"] = "tsql_serverproperty", ["DATABASEPROPERTYEX"] = "tsql_serverproperty",
        ["ERROR_MESSAGE"] = "tsql_error_message", ["ERROR_NUMBER"] = "tsql_error_number", ["ERROR_SEVERITY"] = "tsql_error_severity",
        ["ERROR_STATE"] = "tsql_error_state", ["ERROR_LINE"] = "tsql_error_state", ["ERROR_PROCEDURE"] = "tsql_error_procedure",
        ["SUSER_SNAME"] = "tsql_user_name", ["SUSER_NAME"] = "tsql_user_name", ["USER_NAME"] = "tsql_user_name",
        ["HOST_NAME"] = "tsql_host_name", ["APP_NAME"] = "tsql_user_name", ["IDENT_CURRENT"] = "tsql_ident_current",
        ["TYPE_ID"] = "tsql_object_id"
    };

    static readonly HashSet<string> CatalogFunctions = new(StringComparer.OrdinalIgnoreCase)
    { "OBJECT_ID", "OBJECT_NAME", "COL_LENGTH", "COL_NAME", "SCHEMA_ID", "SCHEMA_NAME", "IDENT_CURRENT", "TYPE_ID" };

    readonly Session S;
    public readonly HashSet<string> Vars = new();           // variables read as parameters
    public readonly HashSet<string> CatalogViews = new();   // sys.* / INFORMATION_SCHEMA.* views to fill before running
    public readonly HashSet<string> Attach = new(StringComparer.OrdinalIgnoreCase);
    public bool UsesCatalog;
    public bool AssignMode;                                 // variables read through tsql_getvar (SELECT @v = ... per row)
    Dictionary<string, string> subst;                       // parameters of an inlined user function
    int inlineDepth;

    public Translator(Session s) { S = s; }

    sealed class Item
    {
        public string Sql;
        public bool Operand;
        public string Op;
        public Item(string sql, bool operand, string op = null) { Sql = sql; Operand = operand; Op = op; }
    }

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    public static string ParamName(string variable) => variable.StartsWith("@@")
        ? "@__" + variable.Substring(2).ToLowerInvariant()
        : "@v_" + Regex.Replace(variable.Substring(1), "[^A-Za-z0-9_]", "_");

    public string Range(List<Token> t) => Range(t, 0, t.Count);

    /// <summary>Translates the tokens [s, e): an expression, a query or a part of a statement.</summary>
    public string Range(List<Token> t, int s, int e)
    {
        var items = new List<Item>();
        string limit = null;
        int k = s;
        while (k < e)
        {
            var tok = t[k];
            switch (tok.Kind)
            {
                case TokKind.Symbol:
                    if (tok.Text == "(")
                    {
                        int close = Lexer.Close(t, k);
                        if (close == k + 2 && t[k + 1].Kind == TokKind.Word && TableHints.Contains(t[k + 1].Text) && items.Count > 0) { k = close + 1; continue; }
                        items.Add(new Item("(" + Range(t, k + 1, close) + ")", true));
                        k = close + 1;
                        continue;
                    }
                    if (tok.Text is "+" or "-" or "*" or "/" or "%") items.Add(new Item(tok.Text, false, tok.Text));
                    else items.Add(new Item(tok.Text == "!=" ? "<>" : tok.Text, false));
                    k++;
                    continue;
                case TokKind.String: items.Add(new Item(Lit(tok.Text), true)); k++; continue;
                case TokKind.Number: items.Add(new Item(tok.Text, true)); k++; continue;
                case TokKind.Binary: items.Add(new Item("X'" + (tok.Text.Length % 2 == 1 ? "0" : "") + tok.Text + "'", true)); k++; continue;
                case TokKind.Variable: items.Add(new Item(Variable(tok.Text), true)); k++; continue;
            }
            // words and quoted names
            if (tok.Kind == TokKind.Word && Keywords.Contains(tok.Text) && !(k + 1 < e && t[k + 1].IsSym("(") && (tok.Is("LEFT") || tok.Is("RIGHT"))))
            {
                string w = tok.Upper;
                if (w == "CASE")
                {
                    int end = MatchEnd(t, k, e);
                    items.Add(new Item("CASE " + Range(t, k + 1, end) + " END", true));
                    k = end + 1;
                    continue;
                }
                if (w == "SELECT")
                {
                    items.Add(new Item("SELECT", false));
                    k++;
                    if (k < e && (t[k].Is("DISTINCT") || t[k].Is("ALL"))) { items.Add(new Item(t[k].Upper, false)); k++; }
                    if (k < e && t[k].Is("TOP"))
                    {
                        k++;
                        if (t[k].IsSym("(")) { int close = Lexer.Close(t, k); limit = Range(t, k + 1, close); k = close + 1; }
                        else { limit = Range(t, k, k + 1); k++; }
                        // TOP n PERCENT becomes LIMIT n, so it caps the result at n rows rather
                        // than n percent of the rows. WITH TIES is also dropped, so rows tied with
                        // the last one on the ORDER BY value are not added as SQL Server adds
                        // them.
                        if (k < e && t[k].Is("PERCENT")) k++;
                        if (k + 1 < e && t[k].Is("WITH") && t[k + 1].Is("TIES")) k += 2;
                    }
                    continue;
                }
                if (w is "UNION" or "EXCEPT" or "INTERSECT")
                {
                    if (limit != null) { items.Add(new Item("LIMIT " + limit, false)); limit = null; }
                    items.Add(new Item(w, false));
                    k++;
                    continue;
                }
                if (w == "OFFSET")
                {
                    // OFFSET n ROWS [FETCH NEXT m ROWS ONLY]
                    int j = k + 1;
                    while (j < e && !t[j].Is("ROWS") && !t[j].Is("ROW")) j++;
                    string offset = Range(t, k + 1, j);
                    string count = "-1";
                    k = j + 1;
                    if (k < e && t[k].Is("FETCH"))
                    {
                        int m = k + 2;
                        int r = m;
                        while (r < e && !t[r].Is("ROWS") && !t[r].Is("ROW")) r++;
                        count = Range(t, m, r);
                        k = r + 2;
                    }
                    items.Add(new Item($"LIMIT {count} OFFSET {offset}", false));
                    continue;
                }
                if (w == "COLLATE")
                {
                    // Only case sensitivity is carried over. Collations containing _CS or ending
                    // in _BIN compare as BINARY, and all others compare as NOCASE. The accent,
                    // kana and width rules that SQL Server collations also set are ignored.
                    items.Add(new Item(t[k + 1].Text.Contains("_CS", StringComparison.OrdinalIgnoreCase) || t[k + 1].Text.EndsWith("_BIN", StringComparison.OrdinalIgnoreCase) ? "COLLATE BINARY" : "COLLATE NOCASE", false));
                    k += 2;
                    continue;
                }
                // Table hints in WITH (...) are dropped here, as are bare parenthesized hints
                // earlier and OPTION (...) query hints just below. So the locking and plan choices
                // that SQL Server takes from them have no effect.
                if (w == "WITH" && k + 1 < e && t[k + 1].IsSym("(") && t[k + 2].Kind == TokKind.Word && TableHints.Contains(t[k + 2].Text))
                {
                    k = Lexer.Close(t, k + 1) + 1;
                    continue;
                }
                if (w == "OPTION" && k + 1 < e && t[k + 1].IsSym("(")) { k = Lexer.Close(t, k + 1) + 1; continue; }
                // SQL Server accepts CROSS APPLY and OUTER APPLY in any FROM clause. This
                // translator rejects APPLY everywhere except in UPDATE ... FROM.
                if (w == "APPLY") throw new SqlError(102, "Incorrect syntax near 'APPLY': APPLY is handled only in UPDATE ... FROM.", 15);
                items.Add(new Item(w, false));
                k++;
                continue;
            }
            if (tok.Is("NULL")) { items.Add(new Item("NULL", true)); k++; continue; }
            if (tok.Is("CURRENT_TIMESTAMP")) { items.Add(new Item("tsql_getdate()", true)); k++; continue; }
            // a name chain: a[.b[.c[.d]]], maybe a function call
            var parts = new List<Token> { tok };
            int q = k + 1;
            while (q < e && t[q].IsSym("."))
            {
                if (q + 1 < e && t[q + 1].IsName) { parts.Add(t[q + 1]); q += 2; }
                else if (q + 1 < e && t[q + 1].IsSym("*")) { parts.Add(t[q + 1]); q += 2; break; }
                else if (q + 1 < e && t[q + 1].IsSym(".")) { parts.Add(new Token { Kind = TokKind.Quoted, Text = "" }); q++; }
                else break;
            }
            if (q < e && t[q].IsSym("(") && parts[^1].IsName)
            {
                int close = Lexer.Close(t, q);
                string call = Function(parts, t, q, close);
                k = close + 1;
                if (k < e && t[k].Is("OVER") && k + 1 < e && t[k + 1].IsSym("("))
                {
                    int oc = Lexer.Close(t, k + 1);
                    call += " OVER (" + Range(t, k + 2, oc) + ")";
                    k = oc + 1;
                }
                items.Add(new Item(call, true));
                continue;
            }
            items.Add(new Item(Name(parts), true));
            k = q;
        }
        if (limit != null) items.Add(new Item("LIMIT " + limit, false));
        return Combine(items);
    }

    static int MatchEnd(List<Token> t, int k, int e)
    {
        int depth = 0;
        for (int i = k; i < e; i++)
        {
            if (t[i].Is("CASE")) depth++;
            else if (t[i].Is("END") && --depth == 0) return i;
        }
        throw new SqlError(156, "Incorrect syntax near the keyword 'CASE'.", 15);
    }

    /// <summary>Unary signs, then * / %, then + and - as tsql_add/tsql_sub (strings join, dates move by days).</summary>
    static string Combine(List<Item> items)
    {
        for (int i = 0; i < items.Count - 1; i++)
        {
            if (items[i].Op is "-" or "+" && (i == 0 || !items[i - 1].Operand) && items[i + 1].Operand)
            {
                items[i] = new Item((items[i].Op == "-" ? "-" : "") + items[i + 1].Sql, true);
                items.RemoveAt(i + 1);
            }
        }
        for (int i = 1; i < items.Count - 1; i++)
        {
            if (items[i].Op is "*" or "/" or "%" && items[i - 1].Operand && items[i + 1].Operand)
            {
                items[i - 1] = new Item(items[i - 1].Sql + " " + items[i].Op + " " + items[i + 1].Sql, true);
                items.RemoveRange(i, 2);
                i--;
            }
        }
        for (int i = 1; i < items.Count - 1; i++)
        {
            if (items[i].Op is "+" or "-" && items[i - 1].Operand && items[i + 1].Operand)
            {
                items[i - 1] = new Item($"{(items[i].Op == "+" ? "tsql_add" : "tsql_sub")}({items[i - 1].Sql}, {items[i + 1].Sql})", true);
                items.RemoveRange(i, 2);
                i--;
            }
        }
        var sb = new StringBuilder();
        foreach (var item in items)
        {
            if (sb.Length > 0 && item.Sql != "," && item.Sql != ")") sb.Append(' ');
            sb.Append(item.Sql);
        }
        return sb.ToString();
    }

    string Variable(string name)
    {
        if (subst != null && subst.TryGetValue(name, out var arg)) return "(" + arg + ")";
        if (name.StartsWith("@@"))
        {
            Vars.Add(name);
            return ParamName(name);
        }
        if (S.IsTableVariable(name)) return "temp." + Q(name);
        Vars.Add(name);
        return AssignMode ? $"tsql_getvar('{name}')" : ParamName(name);
    }

    /// <summary>A name that is not a function call: a column, alias.column, or a table reference.</summary>
    public string Name(List<Token> parts)
    {
        int n = parts.Count;
        if (parts[^1].IsSym("*")) return (n > 1 ? Name(parts.GetRange(0, n - 1)) + "." : "") + "*";
        if (n == 1)
        {
            var p = parts[0];
            if (p.Text.StartsWith("#")) return "temp." + Q(p.Text);
            return p.Kind == TokKind.Quoted ? Q(p.Text) : p.Text;
        }
        // In a four-part name the first part, a linked-server name in SQL Server, is discarded.
        // The remaining database.schema.object is resolved locally instead of on another server.
        if (n == 4) parts = parts.GetRange(1, 3);
        if (parts.Count == 3)
        {
            string a = parts[0].Text, b = parts[1].Text, c = parts[2].Text;
            if (S.Engine.DatabaseExists(a) && (b == "" || S.IsSchema(b))) return Table(a, b == "" ? "dbo" : b, c);
            if (S.IsSchema(a)) return Table(null, a, b) + "." + Q(c);
            return Q(a) + "." + Q(b) + "." + Q(c);
        }
        if (S.IsSchema(parts[0].Text)) return Table(null, parts[0].Text, parts[1].Text);
        return Q(parts[0].Text) + "." + Q(parts[1].Text);
    }

    /// <summary>A table reference: [db.][schema.]name.</summary>
    public string Table(string db, string schema, string name)
    {
        schema ??= "dbo";
        if (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
        {
            string key = schema.ToLowerInvariant() + "." + name.ToLowerInvariant();
            if (schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) key = "information_schema." + name.ToLowerInvariant();
            CatalogViews.Add(key);
            return "temp." + Q(key);
        }
        if (name.StartsWith("#") || (db != null && db.Equals("tempdb", StringComparison.OrdinalIgnoreCase))) return "temp." + Q(name);
        string table = schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? name : schema + "." + name;
        if (db != null && !db.Equals(S.Database, StringComparison.OrdinalIgnoreCase))
        {
            Attach.Add(db);
            return Q(S.Engine.CanonicalName(db)) + "." + Q(table);
        }
        return Q(table);
    }

    /// <summary>A table reference from tokens [s, e) (a name chain, #temp or @table).</summary>
    public string TableTokens(List<Token> t, int s, int e)
    {
        if (t[s].Kind == TokKind.Variable) return Variable(t[s].Text);
        var parts = new List<Token>();
        for (int i = s; i < e; i++)
        {
            if (t[i].IsSym(".")) { if (i + 1 < e && t[i + 1].IsSym(".")) parts.Add(new Token { Kind = TokKind.Quoted, Text = "" }); continue; }
            parts.Add(t[i]);
        }
        if (parts.Count == 1) return parts[0].Text.StartsWith("#") ? "temp." + Q(parts[0].Text) : Q(parts[0].Text);
        if (parts.Count == 4) parts.RemoveAt(0);
        if (parts.Count == 3) return Table(parts[0].Text, parts[1].Text == "" ? "dbo" : parts[1].Text, parts[2].Text);
        return Table(null, parts[0].Text, parts[1].Text);
    }

    string Function(List<Token> parts, List<Token> t, int open, int close)
    {
        string name = parts[^1].Text;
        var args = Lexer.SplitCommas(t, open + 1, close);
        string U = name.ToUpperInvariant();
        if (parts.Count == 1)
        {
            switch (U)
            {
                case "CAST": case "TRY_CAST":
                {
                    int asAt = -1, depth = 0;
                    for (int i = open + 1; i < close; i++)
                    {
                        if (t[i].IsSym("(")) depth++;
                        else if (t[i].IsSym(")")) depth--;
                        else if (depth == 0 && t[i].Is("AS")) asAt = i;
                    }
                    if (asAt < 0) throw new SqlError(102, "Incorrect syntax near 'CAST'.", 15);
                    return $"{(U == "CAST" ? "tsql_cast" : "tsql_try_cast")}({Range(t, open + 1, asAt)}, {Lit(TypeText(t, asAt + 1, close))})";
                }
                case "CONVERT": case "TRY_CONVERT":
                {
                    string type = TypeText(t, args[0].s, args[0].e);
                    string style = args.Count > 2 ? Range(t, args[2].s, args[2].e) : "NULL";
                    return $"{(U == "CONVERT" ? "tsql_convert" : "tsql_try_convert")}({Lit(type)}, {Range(t, args[1].s, args[1].e)}, {style})";
                }
                case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME": case "DATEDIFF_BIG":
                {
                    var sb = new StringBuilder("tsql_" + (U == "DATEDIFF_BIG" ? "datediff" : U.ToLowerInvariant()) + "(" + Lit(t[args[0].s].Text.ToLowerInvariant()));
                    for (int a = 1; a < args.Count; a++) sb.Append(", ").Append(Range(t, args[a].s, args[a].e));
                    return sb.Append(')').ToString();
                }
                case "YEAR": case "MONTH": case "DAY":
                    return $"tsql_datepart('{U.ToLowerInvariant()}', {Range(t, open + 1, close)})";
                case "SCOPE_IDENTITY":
                    Vars.Add("@@scope_identity");
                    return ParamName("@@scope_identity");
                case "IIF":
                    return $"CASE WHEN {Range(t, args[0].s, args[0].e)} THEN {Range(t, args[1].s, args[1].e)} ELSE {Range(t, args[2].s, args[2].e)} END";
            }
        }
        var fn = S.FindFunction(parts.Count > 1 ? parts[^2].Text : null, name);
        if (fn != null) return Inline(fn, args.Select(a => Range(t, a.s, a.e)).ToList());
        if (CatalogFunctions.Contains(U)) UsesCatalog = true;
        string mapped = Renames.TryGetValue(name, out var r) ? r : (parts.Count > 1 ? throw new SqlError(4121, $"Cannot find either column \"{parts[^2].Text}\" or the user-defined function or aggregate \"{string.Join(".", parts.Select(p => p.Text))}\", or the name is ambiguous.") : name);
        if (args.Count == 0) return mapped + "()";
        return mapped + "(" + Range(t, open + 1, close) + ")";
    }

    /// <summary>The text of a type in a CAST/CONVERT: "nvarchar(50)", "int", "varchar(max)".</summary>
    static string TypeText(List<Token> t, int s, int e)
    {
        var sb = new StringBuilder();
        for (int i = s; i < e; i++)
        {
            if (t[i].IsSym(".")) { sb.Clear(); continue; }
            sb.Append(t[i].Text);
        }
        return sb.ToString();
    }

    string Inline(UserFunction fn, List<string> args)
    {
        // Inlining stops after 16 nested user functions, while the message, like SQL Server, names
        // a limit of 32 nesting levels.
        if (++inlineDepth > 16) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
        var saved = subst;
        subst = new Dictionary<string, string>();
        for (int i = 0; i < fn.Params.Count; i++)
            subst[fn.Params[i].Name] = i < args.Count ? args[i] : (fn.Params[i].Default ?? "NULL");
        try { return "(" + Range(fn.Body) + ")"; }
        finally { subst = saved; inlineDepth--; }
    }
}

public sealed class UserFunction
{
    public List<(string Name, SqlType Type, string Default)> Params = new();
    public SqlType Returns;
    public List<Token> Body;       // the expression after RETURN
}
