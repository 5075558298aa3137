// SQL Server stand-in: groups the tokens of a T-SQL batch into statements and control flow (IF, WHILE, BEGIN..END,
// DECLARE, SET, EXEC, cursors); plain statements stay token lists that the translator turns into SQLite.
namespace SqlServerStandIn;

public abstract class Stmt { public List<Token> Src; }
public sealed class BlockStmt : Stmt { public List<Stmt> Body = new(); }
public sealed class IfStmt : Stmt { public List<Token> Cond; public Stmt Then, Else; }
public sealed class WhileStmt : Stmt { public List<Token> Cond; public Stmt Body; }
public sealed class TryStmt : Stmt { public Stmt Try, Catch; }
public sealed class DeclareStmt : Stmt { public List<(string Name, List<Token> Type, List<Token> Init)> Vars = new(); }
public sealed class DeclareCursorStmt : Stmt { public string Name; public List<Token> Query; }
public sealed class SetVarStmt : Stmt { public string Name; public string Op; public List<Token> Expr; }
public sealed class ReturnStmt : Stmt { public List<Token> Expr; }
public sealed class BreakStmt : Stmt { public bool Continue; }
public sealed class CursorStmt : Stmt { public string Op, Name; public List<string> Into = new(); }
public sealed class ExecStmt : Stmt
{
    public List<Token> Dynamic;                  // EXEC (expr)
    public List<Token> ProcName;                 // EXEC [db.][schema.]proc
    public string ReturnVar;                     // EXEC @rc = proc
    public List<(string Name, List<Token> Value, bool Output)> Args = new();
}
public sealed class SqlStmt : Stmt { public List<Token> Tokens; }
/// <summary>CREATE/ALTER PROCEDURE or FUNCTION (or VIEW/TRIGGER): the rest of the batch belongs to it.</summary>
public sealed class RoutineStmt : Stmt { public List<Token> Tokens; public string Text; }

public sealed class Parser
{
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "EXEC", "EXECUTE", "BEGIN", "IF", "WHILE", "RETURN",
        "PRINT", "CREATE", "ALTER", "DROP", "RAISERROR", "THROW", "TRUNCATE", "OPEN", "FETCH", "CLOSE", "DEALLOCATE",
        "BREAK", "CONTINUE", "USE", "MERGE", "WAITFOR", "KILL", "COMMIT", "ROLLBACK", "SAVE", "GRANT", "DENY", "REVOKE", "DBCC", "GOTO"
    };

    readonly List<Token> t;
    readonly string text;
    int i;

    Parser(string text, List<Token> tokens) { this.text = text; t = tokens; }

    public static List<Stmt> Parse(string sql)
    {
        var p = new Parser(sql, Lexer.Tokenize(sql));
        var list = new List<Stmt>();
        while (true)
        {
            p.SkipSemicolons();
            if (p.i >= p.t.Count) break;
            list.Add(p.Statement());
        }
        return list;
    }

    Token Peek(int k = 0) => i + k < t.Count ? t[i + k] : null;
    bool At(string word, int k = 0) => Peek(k)?.Is(word) == true;
    void SkipSemicolons() { while (i < t.Count && t[i].IsSym(";")) i++; }

    Exception Syntax() => new SqlError(102, $"Incorrect syntax near '{(i < t.Count ? t[i].ToString() : "end of batch")}'.", 15);

    void Expect(string word)
    {
        if (!At(word)) throw Syntax();
        i++;
    }

    Stmt Statement()
    {
        int start = i;
        var s = StatementCore();
        s.Src = t.GetRange(start, i - start);
        return s;
    }

    Stmt StatementCore()
    {
        var tok = t[i];
        if (tok.Kind == TokKind.Word && i + 1 < t.Count && t[i + 1].IsSym(":") && !Starters.Contains(tok.Text)) { i += 2; return new BlockStmt(); } // label
        if (tok.Kind != TokKind.Word) throw Syntax();
        switch (tok.Upper)
        {
            case "BEGIN":
                if (At("TRAN", 1) || At("TRANSACTION", 1) || At("DISTRIBUTED", 1)) return Plain();
                if (At("TRY", 1))
                {
                    i += 2;
                    var tryBlock = BlockUntil("TRY");
                    Expect("BEGIN"); Expect("CATCH");
                    var catchBlock = BlockUntil("CATCH");
                    return new TryStmt { Try = tryBlock, Catch = catchBlock };
                }
                i++;
                return BlockUntil(null);
            case "IF":
            {
                i++;
                var cond = Condition();
                var s = new IfStmt { Cond = cond, Then = Statement() };
                SkipSemicolons();
                if (At("ELSE")) { i++; s.Else = Statement(); }
                return s;
            }
            case "WHILE":
            {
                i++;
                var cond = Condition();
                return new WhileStmt { Cond = cond, Body = Statement() };
            }
            case "DECLARE": return Declare();
            case "SET":
                if (Peek(1)?.Kind == TokKind.Variable && Peek(2)?.Kind == TokKind.Symbol && (Peek(2).Text == "=" || Peek(2).Text.Length == 2 && Peek(2).Text[1] == '='))
                {
                    var s = new SetVarStmt { Name = t[i + 1].Text, Op = t[i + 2].Text };
                    i += 3;
                    s.Expr = Expression();
                    return s;
                }
                return Plain();
            case "RETURN":
            {
                i++;
                var s = new ReturnStmt();
                if (i < t.Count && !EndsStatement(t[i])) s.Expr = Expression();
                return s;
            }
            case "BREAK": i++; return new BreakStmt();
            case "CONTINUE": i++; return new BreakStmt { Continue = true };
            case "OPEN": case "CLOSE": case "DEALLOCATE":
            {
                var s = new CursorStmt { Op = tok.Upper };
                i++;
                if (At("GLOBAL")) i++;
                s.Name = t[i++].Text;
                return s;
            }
            case "FETCH":
            {
                var s = new CursorStmt { Op = "FETCH" };
                i++;
                // ABSOLUTE n and RELATIVE n, which SQL Server accepts in FETCH, are not skipped
                // here, so their keyword would be read as the cursor name.
                if (At("NEXT") || At("PRIOR") || At("FIRST") || At("LAST")) i++;
                if (At("FROM")) i++;
                if (At("GLOBAL")) i++;
                s.Name = t[i++].Text;
                if (At("INTO"))
                {
                    i++;
                    do { s.Into.Add(t[i++].Text); } while (i < t.Count && t[i].IsSym(",") && ++i > 0);
                }
                return s;
            }
            case "EXEC": case "EXECUTE": return Exec();
            case "CREATE": case "ALTER":
                if (At("PROCEDURE", 1) || At("PROC", 1) || At("FUNCTION", 1) || At("TRIGGER", 1) || At("VIEW", 1)
                    || (At("OR", 1) && At("ALTER", 2)))
                {
                    // This parser takes the routine even after other statements of the batch,
                    // whereas SQL Server raises an error when CREATE PROCEDURE, FUNCTION, VIEW or
                    // TRIGGER is not the first statement of its batch.
                    var s = new RoutineStmt { Tokens = t.GetRange(i, t.Count - i), Text = text.Substring(t[i].Pos) };
                    i = t.Count;
                    return s;
                }
                return Plain();
            default:
                // A statement starting with a word outside Starters, other than WITH, gets error
                // 102 here, even where SQL Server accepts it as a statement, such as BACKUP,
                // RESTORE or CHECKPOINT.
                if (!Starters.Contains(tok.Text) && !tok.Is("WITH")) throw Syntax();
                return Plain();
        }
    }

    BlockStmt BlockUntil(string suffix)
    {
        var b = new BlockStmt();
        while (true)
        {
            SkipSemicolons();
            if (i >= t.Count) throw new SqlError(102, "Incorrect syntax near the end of the batch: END expected.", 15);
            if (At("END") && (suffix == null || At(suffix, 1)))
            {
                i += suffix == null ? 1 : 2;
                return b;
            }
            b.Body.Add(Statement());
        }
    }

    bool EndsStatement(Token tok) => tok.IsSym(";") || tok.Is("END") || tok.Is("ELSE") || (tok.Kind == TokKind.Word && Starters.Contains(tok.Text));

    /// <summary>An IF/WHILE condition: tokens up to the statement that follows it at depth 0.</summary>
    List<Token> Condition()
    {
        int start = i, depth = 0, cases = 0;
        for (; i < t.Count; i++)
        {
            var tok = t[i];
            if (tok.IsSym("(")) depth++;
            else if (tok.IsSym(")")) depth--;
            else if (depth == 0)
            {
                if (tok.Is("CASE")) cases++;
                else if (tok.Is("END") && cases > 0) cases--;
                else if (cases == 0 && tok.Kind == TokKind.Word && Starters.Contains(tok.Text)) break;
            }
        }
        return t.GetRange(start, i - start);
    }

    /// <summary>An expression (SET, RETURN, DECLARE's initial value): up to a statement start, ';', or a comma at depth 0 when asked.</summary>
    List<Token> Expression(bool stopAtComma = false)
    {
        int start = i, depth = 0, cases = 0;
        for (; i < t.Count; i++)
        {
            var tok = t[i];
            if (tok.IsSym("(")) depth++;
            else if (tok.IsSym(")")) { if (depth == 0) break; depth--; }
            else if (depth == 0)
            {
                if (tok.IsSym(";") || (stopAtComma && tok.IsSym(","))) break;
                if (tok.Is("CASE")) cases++;
                else if (tok.Is("END")) { if (cases == 0) break; cases--; }
                else if (cases == 0 && (tok.Is("ELSE") || (tok.Kind == TokKind.Word && Starters.Contains(tok.Text)))) break;
            }
        }
        return t.GetRange(start, i - start);
    }

    Stmt Declare()
    {
        i++;
        // Only the form with its options after CURSOR is recognized; the ISO form DECLARE name
        // INSENSITIVE SCROLL CURSOR FOR, which SQL Server accepts, falls through to variable
        // declaration and fails with a syntax error.
        if (Peek()?.Kind == TokKind.Word && At("CURSOR", 1))
        {
            var c = new DeclareCursorStmt { Name = t[i].Text };
            i += 2;
            while (!At("FOR")) { if (i >= t.Count) throw Syntax(); i++; }
            i++;
            int start = i;
            Plain();
            c.Query = t.GetRange(start, i - start);
            return c;
        }
        var d = new DeclareStmt();
        while (true)
        {
            if (Peek()?.Kind != TokKind.Variable) throw Syntax();
            string name = t[i++].Text;
            if (At("AS")) i++;
            int ts = i;
            if (At("TABLE"))
            {
                i++;
                int close = Lexer.Close(t, i);
                i = close + 1;
                d.Vars.Add((name, t.GetRange(ts, i - ts), null));
            }
            else
            {
                i++;
                while (i < t.Count && t[i].IsSym(".")) i += 2;
                if (i < t.Count && t[i].IsSym("(")) i = Lexer.Close(t, i) + 1;
                var type = t.GetRange(ts, i - ts);
                List<Token> init = null;
                if (i < t.Count && t[i].IsSym("=")) { i++; init = Expression(true); }
                d.Vars.Add((name, type, init));
            }
            if (i < t.Count && t[i].IsSym(",")) { i++; continue; }
            return d;
        }
    }

    Stmt Exec()
    {
        i++;
        var s = new ExecStmt();
        if (i < t.Count && t[i].IsSym("("))
        {
            int close = Lexer.Close(t, i);
            s.Dynamic = t.GetRange(i + 1, close - i - 1);
            i = close + 1;
            // The AS and AT clauses of EXEC (...) are skipped and not stored in the statement,
            // while SQL Server uses them to run the string under the named login or user, or on
            // the linked server.
            if (At("AS") || At("AT")) { while (i < t.Count && !EndsStatement(t[i])) i++; }
            return s;
        }
        if (Peek()?.Kind == TokKind.Variable && Peek(1)?.IsSym("=") == true) { s.ReturnVar = t[i].Text; i += 2; }
        int ns = i;
        if (i >= t.Count || !(t[i].IsName || t[i].IsSym("."))) throw Syntax();
        if (t[i].IsName) i++;
        while (i < t.Count && t[i].IsSym("."))
        {
            i++;
            if (i < t.Count && t[i].IsName) i++;
        }
        s.ProcName = t.GetRange(ns, i - ns);
        while (i < t.Count && !EndsStatement(t[i]))
        {
            string name = null;
            if (t[i].Kind == TokKind.Variable && i + 1 < t.Count && t[i + 1].IsSym("=")) { name = t[i].Text; i += 2; }
            int vs = i, depth = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].IsSym("(")) depth++;
                else if (t[i].IsSym(")")) depth--;
                else if (depth == 0 && (t[i].IsSym(",") || t[i].Is("OUTPUT") || t[i].Is("OUT") || EndsStatement(t[i]))) break;
            }
            var value = t.GetRange(vs, i - vs);
            bool output = false;
            if (At("OUTPUT") || At("OUT")) { output = true; i++; }
            s.Args.Add((name, value, output));
            if (i < t.Count && t[i].IsSym(",")) i++;
            else break;
        }
        return s;
    }

    /// <summary>A plain statement: its tokens up to where the next statement starts.</summary>
    Stmt Plain()
    {
        int start = i;
        string kind = t[i].Upper;
        string second = i + 1 < t.Count && t[i + 1].Kind == TokKind.Word ? t[i + 1].Upper : "";
        i++;
        int depth = 0, cases = 0;
        bool seenValues = false, seenSelect = kind == "SELECT", seenSet = false, seenMain = false;
        for (; i < t.Count; i++)
        {
            var tok = t[i];
            if (tok.IsSym("(")) { depth++; continue; }
            if (tok.IsSym(")")) { depth--; continue; }
            if (depth > 0) continue;
            if (tok.IsSym(";")) break;
            if (tok.Kind != TokKind.Word) continue;
            string w = tok.Upper;
            var prev = t[i - 1];
            if (w == "CASE") { cases++; continue; }
            if (w == "END") { if (cases == 0) break; cases--; continue; }
            if (cases > 0) continue;
            if (w == "ELSE") break;
            if (w == "VALUES") seenValues = true;
            if (!Starters.Contains(w)) continue;
            if (((prev.Is("ON") || prev.Is("FOR")) && w is "DELETE" or "UPDATE") || (prev.Is("DELETE") && w == "SET") || (prev.Is("UPDATE") && w == "SET" && kind != "UPDATE")) continue;
            if ((w == "FETCH" && (prev.Is("ROWS") || prev.Is("ROW"))) || (w == "ROLLBACK" && prev.Is("WITH"))) continue;
            if (w == "IF" && kind == "DROP") continue;                 // DROP TABLE IF EXISTS ...
            switch (w)
            {
                case "SELECT":
                    if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) continue;
                    if (kind == "INSERT" && !seenValues && !seenSelect) { seenSelect = true; continue; }
                    if (kind == "WITH" && !seenMain) { seenMain = true; continue; }
                    if ((kind == "CREATE" || kind == "ALTER") && prev.Is("AS")) continue;
                    break;
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    if (kind == "WITH" && !seenMain) { seenMain = true; continue; }
                    break;
                case "SET":
                    if (kind == "UPDATE" && !seenSet) { seenSet = true; continue; }
                    if (kind == "ALTER" && second == "DATABASE") continue;
                    break;
                case "DROP": case "ALTER":
                    if (kind == "ALTER") continue;
                    break;
                case "EXEC": case "EXECUTE":
                    if (kind == "INSERT" && !seenValues && !seenSelect) { seenSelect = true; continue; }
                    break;
            }
            break;
        }
        return new SqlStmt { Tokens = t.GetRange(start, i - start) };
    }
}
