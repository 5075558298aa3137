// SQL Server stand-in: the T-SQL functions SQLite lacks, registered on each connection as tsql_* (see Translator):
// '+' that joins strings, dates as text, DATEADD/DATEDIFF/DATEPART, CAST/CONVERT, string functions and the catalog ones.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static object N(object v) => v is DBNull ? null : v;
    static object Out(object v) => v ?? DBNull.Value;
    static string S(object v) => N(v) == null ? null : v is double d ? d.ToString("0.##############", Inv) : Convert.ToString(v, Inv);
    static long L(object v) => v is long l ? l : (long)Math.Truncate(Convert.ToDouble(Types.Coerce(v, new SqlType(SqlKind.Float)), Inv));

    static DateTime D(object v)
    {
        if (Types.TryDate(N(v), out var d)) return d;
        throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
    }

    [ThreadStatic] static Session current;

    /// <summary>A T-SQL error raised inside a function (SQLite only passes its text on) is kept for the statement to throw.</summary>
    static void F(SqliteConnection c, string name, Func<object[], object> f, bool deterministic = true)
    {
        var session = current;
        c.CreateFunction(name, (object[] args) =>
        {
            try { return Out(f(args.Select(N).ToArray())); }
            catch (SqlError e) { session.PendingFunctionError = e; throw; }
        }, deterministic);
    }

    public static object Add(object a, object b)
    {
        a = N(a); b = N(b);
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb) return sa + sb;
        if (a is byte[] ba && b is byte[] bb) return ba.Concat(bb).ToArray();
        if (a is string da && !Types.TryNumber(da, out _) && Types.TryDate(da, out var d1) && Types.TryNumber(b, out double days)) return Types.FormatDate(d1.AddDays(days));
        if (b is string db2 && !Types.TryNumber(db2, out _) && Types.TryDate(db2, out var d2) && Types.TryNumber(a, out double days2)) return Types.FormatDate(d2.AddDays(days2));
        if (a is long la && b is long lb) return la + lb;
        if (Types.TryNumber(a, out double x) && Types.TryNumber(b, out double y))
            return a is string && b is long && x == Math.Floor(x) ? (object)((long)x + (long)b) : b is string && a is long && y == Math.Floor(y) ? (long)a + (long)y : x + y;
        throw new SqlError(245, $"Conversion failed when converting the varchar value '{(a is string ? a : b)}' to data type int.");
    }

    public static object Sub(object a, object b)
    {
        a = N(a); b = N(b);
        if (a == null || b == null) return null;
        if (a is string da && !Types.TryNumber(da, out _) && Types.TryDate(da, out var d1))
        {
            if (Types.TryNumber(b, out double days)) return Types.FormatDate(d1.AddDays(-days));
            if (Types.TryDate(b, out var d2)) return Types.FormatDate(Types.Base + (d1 - d2));
        }
        if (a is long la && b is long lb) return la - lb;
        if (Types.TryNumber(a, out double x) && Types.TryNumber(b, out double y)) return x - y;
        throw new SqlError(245, $"Conversion failed when converting the varchar value '{(a is string ? a : b)}' to data type int.");
    }

    static string Part(object p) => (S(p) ?? "").ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year", "quarter" or "qq" or "q" => "quarter", "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" => "dayofyear", "day" or "dd" or "d" => "day", "week" or "wk" or "ww" => "week",
        "weekday" or "dw" or "w" => "weekday", "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute",
        "second" or "ss" or "s" => "second", "millisecond" or "ms" => "millisecond",
        var x => throw new SqlError(155, $"'{x}' is not a recognized datepart option.", 15)
    };

    static DateTime DateAdd(string part, long n, DateTime d) => part switch
    {
        "year" => d.AddYears((int)n), "quarter" => d.AddMonths((int)n * 3), "month" => d.AddMonths((int)n),
        "dayofyear" or "day" or "weekday" => d.AddDays(n), "week" => d.AddDays(7 * n), "hour" => d.AddHours(n),
        "minute" => d.AddMinutes(n), "second" => d.AddSeconds(n), _ => d.AddMilliseconds(n)
    };

    static long DateDiff(string part, DateTime a, DateTime b) => part switch
    {
        "year" => b.Year - a.Year,
        "quarter" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "dayofyear" or "day" or "weekday" => (long)(b.Date - a.Date).TotalDays,
        "week" => (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7),
        "hour" => (long)((new DateTime(b.Year, b.Month, b.Day, b.Hour, 0, 0) - new DateTime(a.Year, a.Month, a.Day, a.Hour, 0, 0)).TotalHours),
        "minute" => (long)((b.AddSeconds(-b.Second).AddMilliseconds(-b.Millisecond) - a.AddSeconds(-a.Second).AddMilliseconds(-a.Millisecond)).TotalMinutes),
        "second" => (long)((b.AddMilliseconds(-b.Millisecond) - a.AddMilliseconds(-a.Millisecond)).TotalSeconds),
        _ => (long)(b - a).TotalMilliseconds
    };

    static long DatePart(string part, DateTime d) => part switch
    {
        "year" => d.Year, "quarter" => (d.Month - 1) / 3 + 1, "month" => d.Month, "dayofyear" => d.DayOfYear, "day" => d.Day,
        "week" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
        "weekday" => (int)d.DayOfWeek + 1, "hour" => d.Hour, "minute" => d.Minute, "second" => d.Second, _ => d.Millisecond
    };

    static object Cast(object v, string type, object style, bool tryOnly)
    {
        try
        {
            var t = Lexer.Tokenize(type);
            var target = Types.FromTokens(t, 0, t.Count, true, null);
            if (target.IsString && style != null && Types.TryDate(N(v), out var d) && N(v) is not (long or double))
                return Types.Coerce(FormatStyle(d, L(style)), target);
            return Types.Coerce(N(v), target);
        }
        catch (SqlError) when (tryOnly) { return null; }
    }

    /// <summary>
    /// A style that is not listed falls back to the default style-0 form in this stub, unlike SQL
    /// Server, which raises an error for a style it does not recognize.
    /// </summary>
    static string FormatStyle(DateTime d, long style) => style switch
    {
        1 => d.ToString("MM/dd/yy", Inv), 101 => d.ToString("MM/dd/yyyy", Inv), 3 => d.ToString("dd/MM/yy", Inv), 103 => d.ToString("dd/MM/yyyy", Inv),
        104 => d.ToString("dd.MM.yyyy", Inv), 105 => d.ToString("dd-MM-yyyy", Inv), 106 => d.ToString("dd MMM yyyy", Inv), 107 => d.ToString("MMM dd, yyyy", Inv),
        108 => d.ToString("HH:mm:ss", Inv), 110 => d.ToString("MM-dd-yyyy", Inv), 111 => d.ToString("yyyy/MM/dd", Inv), 112 => d.ToString("yyyyMMdd", Inv),
        23 => d.ToString("yyyy-MM-dd", Inv), 20 or 120 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv), 21 or 121 => Types.FormatDate(d),
        126 or 127 => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", Inv), _ => d.ToString("MMM d yyyy h:mmtt", Inv)
    };

    /// <summary>Date columns compare as dates, so that '2024-01-01' meets the stored '2024-01-01 00:00:00.000' as on SQL Server.</summary>
    static int CompareDates(string x, string y)
    {
        if (x.Length == 23 && y.Length == 23) return string.CompareOrdinal(x, y);
        return Types.TryDate(x, out var a) && Types.TryDate(y, out var b) ? DateTime.Compare(a, b) : string.CompareOrdinal(x, y);
    }

    public static void Register(SqliteConnection c, Session s)
    {
        current = s;
        c.CreateCollation("TSQLDATE", CompareDates);
        F(c, "tsql_add", a => Add(a[0], a[1]));
        F(c, "tsql_sub", a => Sub(a[0], a[1]));
        F(c, "tsql_len", a => a[0] == null ? null : (object)(long)S(a[0]).TrimEnd(' ').Length);
        // Every string counts two bytes per character here, as an nvarchar value does; on SQL
        // Server a varchar value counts one byte per character. Every number that is not a double
        // gives 4 here, even a value SQL Server would hold as bigint and report as 8.
        F(c, "tsql_datalength", a => a[0] switch { null => null, string x => (long)x.Length * 2, byte[] b => (long)b.Length, double => 8L, _ => 4L });
        F(c, "tsql_getdate", a => Types.FormatDate(DateTime.Now), false);
        F(c, "tsql_getutcdate", a => Types.FormatDate(DateTime.UtcNow), false);
        F(c, "tsql_newid", a => Guid.NewGuid().ToString("D"), false);
        F(c, "tsql_dateadd", a => a[1] == null || a[2] == null ? null : Types.FormatDate(DateAdd(Part(a[0]), L(a[1]), D(a[2]))));
        F(c, "tsql_datediff", a => a[1] == null || a[2] == null ? null : (object)DateDiff(Part(a[0]), D(a[1]), D(a[2])));
        F(c, "tsql_datepart", a => a[1] == null ? null : (object)DatePart(Part(a[0]), D(a[1])));
        F(c, "tsql_datename", a => a[1] == null ? null : Part(a[0]) switch
        {
            "month" => D(a[1]).ToString("MMMM", Inv), "weekday" => D(a[1]).ToString("dddd", Inv),
            var p => DatePart(p, D(a[1])).ToString(Inv)
        });
        F(c, "tsql_eomonth", a =>
        {
            if (a[0] == null) return null;
            var d = D(a[0]).Date;
            if (a.Length > 1 && a[1] != null) d = d.AddMonths((int)L(a[1]));
            return Types.FormatDate(new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month)));
        });
        F(c, "tsql_datefromparts", a => a.Any(x => x == null) ? null : Types.FormatDate(new DateTime((int)L(a[0]), (int)L(a[1]), (int)L(a[2]))));
        F(c, "tsql_cast", a => Cast(a[0], S(a[1]), null, false));
        F(c, "tsql_try_cast", a => Cast(a[0], S(a[1]), null, true));
        F(c, "tsql_convert", a => Cast(a[1], S(a[0]), a.Length > 2 ? a[2] : null, false));
        F(c, "tsql_try_convert", a => Cast(a[1], S(a[0]), a.Length > 2 ? a[2] : null, true));
        F(c, "tsql_charindex", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            int start = a.Length > 2 && a[2] != null ? Math.Max(0, (int)L(a[2]) - 1) : 0;
            string hay = S(a[1]);
            return start > hay.Length ? 0L : (long)(hay.IndexOf(S(a[0]), start, StringComparison.OrdinalIgnoreCase) + 1);
        });
        // A negative length gives an empty string in this stub, unlike SQL Server, which raises an
        // invalid-length error.
        F(c, "tsql_substring", a =>
        {
            if (a[0] == null || a[1] == null || a[2] == null) return null;
            string x = S(a[0]);
            long start = L(a[1]), len = L(a[2]);
            long from = Math.Max(1, start), to = Math.Min(x.Length + 1, start + len);
            return to <= from ? "" : x.Substring((int)from - 1, (int)(to - from));
        });
        // A negative length is treated as 0 in this stub, unlike SQL Server, whose LEFT and RIGHT
        // raise an invalid-length error.
        F(c, "tsql_left", a => a[0] == null || a[1] == null ? null : S(a[0]).Substring(0, (int)Math.Min(S(a[0]).Length, Math.Max(0, L(a[1])))));
        F(c, "tsql_right", a => a[0] == null || a[1] == null ? null : S(a[0]).Substring(S(a[0]).Length - (int)Math.Min(S(a[0]).Length, Math.Max(0, L(a[1])))));
        F(c, "tsql_replace", a => a.Take(3).Any(x => x == null) ? null : Regex.Replace(S(a[0]), Regex.Escape(S(a[1])), S(a[2]).Replace("$", "$$"), RegexOptions.IgnoreCase));
        F(c, "tsql_ceiling", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Ceiling(Convert.ToDouble(Types.Coerce(a[0], new SqlType(SqlKind.Float)))));
        F(c, "tsql_floor", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Floor(Convert.ToDouble(Types.Coerce(a[0], new SqlType(SqlKind.Float)))));
        F(c, "tsql_power", a => a[0] == null || a[1] == null ? null : a[0] is long b && a[1] is long e && e >= 0 ? (object)(long)Math.Pow(b, e) : Math.Pow(Convert.ToDouble(a[0]), Convert.ToDouble(a[1])));
        F(c, "tsql_sqrt", a => a[0] == null ? null : Math.Sqrt(Convert.ToDouble(a[0])));
        F(c, "tsql_sign", a => a[0] == null ? null : (object)(long)Math.Sign(Convert.ToDouble(a[0])));
        F(c, "tsql_round", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            int digits = (int)L(a[1]);
            bool truncate = a.Length > 2 && a[2] != null && L(a[2]) != 0;
            double x = Convert.ToDouble(Types.Coerce(a[0], new SqlType(SqlKind.Float)));
            double scale = Math.Pow(10, digits);
            double r = truncate ? Math.Truncate(x * scale) / scale : digits >= 0 ? Math.Round(x, Math.Min(digits, 15), MidpointRounding.AwayFromZero) : Math.Round(x * scale, MidpointRounding.AwayFromZero) / scale;
            return a[0] is long ? (object)(long)r : r;
        });
        F(c, "tsql_concat", a => string.Concat(a.Select(x => S(x) ?? "")));
        // A quote character that is not recognized falls back to brackets in this stub, unlike SQL
        // Server, which returns NULL for it. An input longer than 128 characters is also quoted
        // here, where SQL Server returns NULL.
        F(c, "tsql_quotename", a =>
        {
            if (a[0] == null) return null;
            string q = a.Length > 1 && a[1] != null ? S(a[1]) : "[";
            return q switch { "'" => "'" + S(a[0]).Replace("'", "''") + "'", "\"" => "\"" + S(a[0]).Replace("\"", "\"\"") + "\"", _ => "[" + S(a[0]).Replace("]", "]]") + "]" };
        });
        // A negative count gives an empty string in this stub, unlike SQL Server, which returns
        // NULL.
        F(c, "tsql_space", a => a[0] == null ? null : new string(' ', (int)Math.Max(0, L(a[0]))));
        // A negative count gives an empty string in this stub, unlike SQL Server, which returns
        // NULL.
        F(c, "tsql_replicate", a => a[0] == null || a[1] == null ? null : string.Concat(Enumerable.Repeat(S(a[0]), (int)Math.Max(0, L(a[1])))));
        F(c, "tsql_reverse", a => a[0] == null ? null : new string(S(a[0]).Reverse().ToArray()));
        F(c, "tsql_stuff", a =>
        {
            if (a.Take(3).Any(x => x == null)) return null;
            string x = S(a[0]);
            int start = (int)L(a[1]) - 1, len = (int)L(a[2]);
            if (start < 0 || start > x.Length || len < 0) return null;
            return x.Substring(0, start) + (S(a[3]) ?? "") + x.Substring(Math.Min(x.Length, start + len));
        });
        F(c, "tsql_isnumeric", a => a[0] is long or double || (a[0] is string x && double.TryParse(x.Trim(), NumberStyles.Any, Inv, out _)) ? 1L : 0L);
        F(c, "tsql_isdate", a => a[0] is string x && Types.TryDate(x, out _) ? 1L : 0L);
        F(c, "tsql_format", a =>
        {
            if (a[0] == null || a[1] == null) return null;
            var culture = a.Length > 2 && a[2] != null ? CultureInfo.GetCultureInfo(S(a[2])) : Inv;
            if (a[0] is long l) return l.ToString(S(a[1]), culture);
            if (a[0] is double d) return d.ToString(S(a[1]), culture);
            return D(a[0]).ToString(S(a[1]), culture);
        });
        // A number too wide for the requested length is returned whole, with no padding, unlike
        // SQL Server, which returns asterisks filling that length.
        F(c, "tsql_str", a => a[0] == null ? null : Convert.ToDouble(a[0]).ToString("F" + (a.Length > 2 ? L(a[2]) : 0), Inv).PadLeft(a.Length > 1 ? (int)L(a[1]) : 10));
        F(c, "tsql_ascii", a => string.IsNullOrEmpty(S(a[0])) ? null : (object)(long)S(a[0])[0]);

        // variables, for SELECT @v = ... (each row assigns in turn)
        F(c, "tsql_getvar", a => s.VariableValue((string)a[0]), false);
        F(c, "tsql_setvar", a => { s.Assign((string)a[0], a[1]); return 1L; }, false);

        // the server and its catalog
        F(c, "tsql_db_id", a => (a.Length == 0 || a[0] == null ? (long?)s.Engine.DatabaseId(s.Database) : s.Engine.DatabaseId(S(a[0])) is var id && id > 0 ? id : null) is long v ? v : null, false);
        F(c, "tsql_db_name", a => a.Length == 0 || a[0] == null ? s.Database : s.Engine.DatabaseName(L(a[0])), false);
        F(c, "tsql_object_id", a => a[0] == null ? null : Catalog.ObjectIdOf(s, S(a[0]), a.Length > 1 ? S(a[1]) : null) is long v ? v : null, false);
        F(c, "tsql_object_name", a => a[0] == null ? null : Catalog.ObjectName(s, L(a[0])), false);
        F(c, "tsql_col_length", a => a[0] == null || a[1] == null ? null : Catalog.ColLength(s, S(a[0]), S(a[1])) is long v ? v : null, false);
        F(c, "tsql_col_name", a => a[0] == null || a[1] == null ? null : Catalog.ColName(s, L(a[0]), L(a[1])), false);
        F(c, "tsql_schema_id", a => a.Length == 0 || a[0] == null ? 1L : s.IsSchema(S(a[0])) ? Catalog.SchemaId(S(a[0])) : null, false);
        F(c, "tsql_schema_name", a => a.Length == 0 || a[0] == null ? "dbo" : new[] { "dbo", "guest", "INFORMATION_SCHEMA", "sys" }.Concat(s.UserSchemas()).FirstOrDefault(n => Catalog.SchemaId(n) == L(a[0])), false);
        F(c, "tsql_ident_current", a => a[0] == null ? null : s.Scalar("SELECT seq FROM sqlite_sequence WHERE name = @n", ("@n", S(a[0]).Trim('[', ']'))), false);
        // Only the last argument is read, and each property gets a fixed answer rather than a
        // value describing a running server.
        F(c, "tsql_serverproperty", a => (S(a[a.Length - 1]) ?? "").ToLowerInvariant() switch
        {
            "engineedition" => 3L, "edition" => "Developer Edition (64-bit)", "productversion" => "12.0.2000.8", "productlevel" => "RTM",
            "servername" or "machinename" => Environment.MachineName, "collation" => Catalog.Collation, "isintegratedsecurityonly" => 0L,
            "instancename" => null, "status" => "ONLINE", "updateability" => "READ_WRITE", "recovery" => "FULL", _ => null
        }, false);
        F(c, "tsql_user_name", a => s.User, false);
        F(c, "tsql_host_name", a => Environment.MachineName, false);
        F(c, "tsql_error_message", a => s.LastError?.Message, false);
        F(c, "tsql_error_number", a => s.LastError == null ? null : (object)(long)s.LastError.Number, false);
        F(c, "tsql_error_severity", a => s.LastError == null ? null : (object)(long)s.LastError.Severity, false);
        // Always 1 in this stub, unlike SQL Server, which reports the state the error was raised
        // with.
        F(c, "tsql_error_state", a => s.LastError == null ? null : (object)1L, false);
        // Always NULL in this stub, unlike SQL Server, which gives the name of the procedure or
        // trigger where the error occurred.
        F(c, "tsql_error_procedure", a => null, false);
    }
}
