// SQL Server stand-in: splits T-SQL text into tokens (comments dropped) for the parser and the translator to SQLite.
using System.Text;

namespace SqlServerStandIn;

public enum TokKind { Word, Quoted, String, Number, Binary, Variable, Symbol }

public sealed class Token
{
    public TokKind Kind;
    public string Text;     // Word/Symbol/Number as written; Quoted: the name; String: the content; Variable: lower-case with its @
    public int Pos;         // offset in the source text
    public int End;

    public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    public bool IsSym(string s) => Kind == TokKind.Symbol && Text == s;
    public bool IsName => Kind == TokKind.Word || Kind == TokKind.Quoted;
    public string Upper => Text.ToUpperInvariant();
    public override string ToString() => Kind switch
    {
        TokKind.Quoted => "[" + Text + "]",
        TokKind.String => "'" + Text.Replace("'", "''") + "'",
        _ => Text
    };
}

public static class Lexer
{
    static readonly string[] TwoCharSymbols = { "<>", "<=", ">=", "!=", "!<", "!>", "+=", "-=", "*=", "/=", "::", "||" };

    public static List<Token> Tokenize(string sql)
    {
        var list = new List<Token>();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < n);
                continue;
            }
            int start = i;
            // The N prefix is dropped and the token is the same String kind as a plain literal, so
            // the Unicode type that SQL Server gives N'...' literals is not kept.
            if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError(105, $"Unclosed quotation mark after the character string '{sb}'.", 15);
                    if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(sql[i++]);
                }
                list.Add(new Token { Kind = TokKind.String, Text = sb.ToString(), Pos = start, End = i });
                continue;
            }
            // Double quotes always delimit an identifier here, while SQL Server reads them as
            // string delimiters when QUOTED_IDENTIFIER is OFF, a setting this lexer does not
            // consult.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= n) throw new SqlError(105, $"Unclosed quotation mark after the character string '{sb}'.", 15);
                    if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(sql[i++]);
                }
                list.Add(new Token { Kind = TokKind.Quoted, Text = sb.ToString(), Pos = start, End = i });
                continue;
            }
            if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
            {
                i += 2;
                while (i < n && Uri.IsHexDigit(sql[i])) i++;
                list.Add(new Token { Kind = TokKind.Binary, Text = sql.Substring(start + 2, i - start - 2), Pos = start, End = i });
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || ((sql[i + 1] == '+' || sql[i + 1] == '-') && i + 2 < n && char.IsDigit(sql[i + 2]))))
                {
                    i += 2;
                    while (i < n && char.IsDigit(sql[i])) i++;
                }
                list.Add(new Token { Kind = TokKind.Number, Text = sql.Substring(start, i - start), Pos = start, End = i });
                continue;
            }
            if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                string text = sql.Substring(start, i - start);
                if (c == '@') list.Add(new Token { Kind = TokKind.Variable, Text = text.ToLowerInvariant(), Pos = start, End = i });
                else list.Add(new Token { Kind = TokKind.Word, Text = text, Pos = start, End = i });
                continue;
            }
            if (i + 1 < n && Array.IndexOf(TwoCharSymbols, sql.Substring(i, 2)) >= 0)
            {
                list.Add(new Token { Kind = TokKind.Symbol, Text = sql.Substring(i, 2), Pos = start, End = i + 2 });
                i += 2;
                continue;
            }
            list.Add(new Token { Kind = TokKind.Symbol, Text = c.ToString(), Pos = start, End = i + 1 });
            i++;
        }
        return list;
    }

    /// <summary>The index of the parenthesis that closes the one at <paramref name="open"/>.</summary>
    public static int Close(List<Token> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")") && --depth == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax near '('.", 15);
    }

    /// <summary>Splits tokens [s, e) on commas at depth 0.</summary>
    public static List<(int s, int e)> SplitCommas(List<Token> t, int s, int e)
    {
        var parts = new List<(int, int)>();
        int depth = 0, start = s;
        for (int i = s; i < e; i++)
        {
            if (t[i].IsSym("(")) depth++;
            else if (t[i].IsSym(")")) depth--;
            else if (depth == 0 && t[i].IsSym(",")) { parts.Add((start, i)); start = i + 1; }
        }
        if (start < e) parts.Add((start, e));
        return parts;
    }
}
