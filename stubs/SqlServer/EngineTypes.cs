// SQL Server stand-in: T-SQL types and values. SQLite keeps long, double, text and blobs; dates are stored as text
// "yyyy-MM-dd HH:mm:ss.fff", bits as 0/1 and uniqueidentifiers as lower-case text, and go back to their types on the wire.
using System.Globalization;

namespace SqlServerStandIn;

public static class Types
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static readonly DateTime Base = new(1900, 1, 1);

    public static SqlType Parse(string name, string a1 = null, string a2 = null, bool inCast = false)
    {
        name = name.ToLowerInvariant();
        if (name.EndsWith("_t")) name = name.Substring(0, name.Length - 2);
        int len(int dflt) => a1 == null ? dflt : a1.Equals("max", StringComparison.OrdinalIgnoreCase) || a1 == "-1" ? -1 : int.Parse(a1, Inv);
        switch (name)
        {
            case "int": case "integer": return new SqlType(SqlKind.Int);
            case "bigint": return new SqlType(SqlKind.BigInt);
            case "smallint": return new SqlType(SqlKind.SmallInt);
            case "tinyint": return new SqlType(SqlKind.TinyInt);
            case "bit": return new SqlType(SqlKind.Bit);
            case "float": return a1 != null && int.Parse(a1, Inv) <= 24 ? new SqlType(SqlKind.Real) : new SqlType(SqlKind.Float);
            case "real": return new SqlType(SqlKind.Real);
            case "decimal": case "numeric": case "dec":
                return new SqlType(SqlKind.Decimal, 0, (byte)(a1 == null ? 18 : int.Parse(a1, Inv)), (byte)(a2 == null ? 0 : int.Parse(a2, Inv)));
            // Both money and smallmoney get precision 19 and scale 4. In SQL Server, smallmoney
            // has precision 10.
            case "money": case "smallmoney": return new SqlType(SqlKind.Money, 0, 19, 4);
            case "nvarchar": return new SqlType(SqlKind.NVarChar, len(inCast ? 30 : 1));
            case "varchar": return new SqlType(SqlKind.VarChar, len(inCast ? 30 : 1));
            case "nchar": return new SqlType(SqlKind.NChar, len(inCast ? 30 : 1));
            case "char": return new SqlType(SqlKind.Char, len(inCast ? 30 : 1));
            case "sysname": return new SqlType(SqlKind.NVarChar, 128);
            case "ntext": return new SqlType(SqlKind.NText, -1);
            case "text": return new SqlType(SqlKind.Text, -1);
            case "varbinary": return new SqlType(SqlKind.VarBinary, len(inCast ? 30 : 1));
            case "binary": return new SqlType(SqlKind.Binary, len(1));
            case "image": return new SqlType(SqlKind.Image, -1);
            case "timestamp": case "rowversion": return new SqlType(SqlKind.Binary, 8);
            case "datetime": return new SqlType(SqlKind.DateTime);
            case "datetime2": return new SqlType(SqlKind.DateTime2, 0, 0, (byte)(a1 == null ? 7 : int.Parse(a1, Inv)));
            case "smalldatetime": return new SqlType(SqlKind.SmallDateTime);
            case "date": return new SqlType(SqlKind.Date);
            case "time": return new SqlType(SqlKind.Time, 0, 0, (byte)(a1 == null ? 7 : int.Parse(a1, Inv)));
            case "datetimeoffset": return new SqlType(SqlKind.DateTimeOffset, 0, 0, (byte)(a1 == null ? 7 : int.Parse(a1, Inv)));
            case "uniqueidentifier": return new SqlType(SqlKind.UniqueIdentifier);
            case "xml": return new SqlType(SqlKind.Xml, -1);
            // sql_variant is treated as nvarchar(4000), so values lose the base type that SQL
            // Server keeps with each sql_variant value.
            case "sql_variant": return new SqlType(SqlKind.NVarChar, 4000);
            default: return null;
        }
    }

    /// <summary>Reads a type written as tokens [s, e): name, [dbo.]name, [name](n), name(max), decimal(p, s).</summary>
    public static SqlType FromTokens(List<Token> t, int s, int e, bool inCast, Func<string, SqlType> alias)
    {
        int i = s;
        string name = t[i].Text;
        while (i + 2 < e && t[i + 1].IsSym(".")) { i += 2; name = t[i].Text; }
        i++;
        string a1 = null, a2 = null;
        if (i < e && t[i].IsSym("("))
        {
            a1 = t[i + 1].Text;
            if (t[i + 2].IsSym(",")) a2 = t[i + 3].Text;
        }
        var type = Parse(name, a1, a2, inCast) ?? alias?.Invoke(name);
        if (type == null) throw new SqlError(2715, $"Column, parameter, or variable: Cannot find data type {name}.");
        return type;
    }

    /// <summary>The declared type that SQLite keeps for a column of this type (the T-SQL name, (max) as -1).</summary>
    public static string Decl(SqlType t)
    {
        // int, real and text would be taken by SQLite for its own type names (and reported in capitals)
        string name = t.Kind switch
        {
            SqlKind.Money => "money",
            SqlKind.UniqueIdentifier => "uniqueidentifier",
            SqlKind.Int or SqlKind.Real or SqlKind.Text => t.Kind.ToString().ToLowerInvariant() + "_t",
            _ => t.Kind.ToString().ToLowerInvariant()
        };
        return t.Kind switch
        {
            SqlKind.NVarChar or SqlKind.VarChar or SqlKind.NChar or SqlKind.Char or SqlKind.VarBinary or SqlKind.Binary => $"{name}({t.Length})",
            SqlKind.Decimal => $"decimal({t.Precision},{t.Scale})",
            _ => name
        };
    }

    /// <summary>A type back from a declared type: ours, or SQLite's own names; null when nothing is declared.</summary>
    public static SqlType FromDecl(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return null;
        string name = decl, a1 = null, a2 = null;
        int p = decl.IndexOf('(');
        if (p > 0)
        {
            name = decl.Substring(0, p).Trim();
            var args = decl.Substring(p + 1).TrimEnd(')').Split(',');
            a1 = args[0].Trim();
            if (args.Length > 1) a2 = args[1].Trim();
        }
        if (name == "INTEGER" && a1 == null) return new SqlType(SqlKind.Int);
        if (name == "TEXT" || name == "REAL" || name == "BLOB" || name == "NUMERIC" || name == "INT" || name == "NUM" || name == "") return null;
        try { return Parse(name, a1, a2); } catch { return null; }
    }

    public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

    static readonly string[] DateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-dd HH:mm", "yyyyMMdd HH:mm:ss",
        "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "HH:mm:ss.FFFFFFF", "HH:mm"
    };

    public static bool TryDate(object v, out DateTime d)
    {
        d = default;
        switch (v)
        {
            case null: return false;
            case DateTime dt: d = dt; return true;
            case long l: d = Base.AddDays(l); return true;
            case double x: d = Base.AddDays(x); return true;
            case string s:
                s = s.Trim();
                if (s.Length < 4) return false;
                // Strings are parsed with the invariant culture and these fixed formats. The SET
                // DATEFORMAT and language settings that SQL Server applies to ambiguous date
                // strings are not consulted.
                if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d))
                {
                    if (d.Year == 1 && d.Month == 1 && d.Day == 1) d = Base + d.TimeOfDay;
                    return true;
                }
                return char.IsLetterOrDigit(s[0]) && !double.TryParse(s, NumberStyles.Float, Inv, out _) && DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }
        return false;
    }

    public static bool TryNumber(object v, out double x)
    {
        x = 0;
        switch (v)
        {
            case long l: x = l; return true;
            case double d: x = d; return true;
            case string s: return double.TryParse(s.Trim(), NumberStyles.Float, Inv, out x);
        }
        return false;
    }

    /// <summary>A .NET value (from the wire) as SQLite keeps it.</summary>
    public static object ToStore(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        byte or sbyte or short or ushort or int or uint or long => Convert.ToInt64(v, Inv),
        float f => (double)f,
        decimal m => (double)m,
        DateTime d => FormatDate(d),
        DateTimeOffset o => FormatDate(o.DateTime),
        TimeSpan ts => FormatDate(Base + ts),
        Guid g => g.ToString("D"),
        char c => c.ToString(),
        _ => v
    };

    static Exception ConversionFailed(object v, SqlType t) =>
        new SqlError(245, $"Conversion failed when converting the {(v is string ? "nvarchar" : "numeric")} value '{v}' to data type {Decl(t)}.");

    /// <summary>A stored value converted to a T-SQL type, still in its stored form (assignment, CAST, CONVERT).</summary>
    public static object Coerce(object v, SqlType t)
    {
        v = ToStore(v);
        if (v == null) return null;
        switch (t.Kind)
        {
            case SqlKind.Int: case SqlKind.BigInt: case SqlKind.SmallInt: case SqlKind.TinyInt:
                if (v is long) return v;
                if (v is double dd) return (long)Math.Truncate(dd);
                if (v is string si && long.TryParse(si.Trim(), NumberStyles.Integer, Inv, out long li)) return li;
                throw ConversionFailed(v, t);
            case SqlKind.Bit:
                if (v is string sb)
                {
                    if (sb.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                    if (sb.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                }
                if (TryNumber(v, out double xb)) return xb != 0 ? 1L : 0L;
                throw ConversionFailed(v, t);
            // money is kept as a double and is not rounded to four decimal places. SQL Server
            // money is an exact fixed-point value.
            case SqlKind.Float: case SqlKind.Real: case SqlKind.Money:
                if (TryNumber(v, out double xf)) return xf;
                throw ConversionFailed(v, t);
            case SqlKind.Decimal:
                // decimal values are held as doubles, so digits past double precision are lost.
                // Precision is never checked, so the overflow error that SQL Server raises when a
                // value exceeds decimal(p, s) does not occur. For example, 12.345 coerced to
                // decimal(5,2) becomes 12.35, and with scale 0 it becomes the long 12.
                if (TryNumber(v, out double xd)) return t.Scale == 0 && Math.Abs(xd) < 9e18 ? (object)(long)Math.Round(xd, MidpointRounding.AwayFromZero) : Math.Round(xd, t.Scale, MidpointRounding.AwayFromZero);
                throw ConversionFailed(v, t);
            // Every date kind is stored with millisecond precision. datetime2 loses digits below a
            // millisecond, and datetime is not rounded to SQL Server's 1/300-second steps.
            // smalldatetime is not rounded to the minute. A datetimeoffset loses its offset,
            // because ToStore keeps only the clock time and ToWire gives it back with offset zero.
            case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.SmallDateTime: case SqlKind.DateTimeOffset:
                if (TryDate(v, out DateTime d)) return FormatDate(d);
                throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            case SqlKind.Date:
                if (TryDate(v, out DateTime dd2)) return FormatDate(dd2.Date);
                throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            case SqlKind.Time:
                if (TryDate(v, out DateTime dt)) return FormatDate(Base + dt.TimeOfDay);
                throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            case SqlKind.UniqueIdentifier:
                if (v is string sg && Guid.TryParse(sg, out Guid g)) return g.ToString("D");
                if (v is byte[] bg && bg.Length == 16) return new Guid(bg).ToString("D");
                throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
            case SqlKind.VarBinary: case SqlKind.Binary: case SqlKind.Image:
                // A string always becomes UTF-16 bytes, as SQL Server does for nvarchar. SQL
                // Server converts varchar to single-byte code-page bytes instead.
                if (v is string sbin) return System.Text.Encoding.Unicode.GetBytes(sbin);
                // Any integer becomes four big-endian bytes of its low 32 bits. SQL Server gives
                // eight bytes for a bigint.
                if (v is long lb) { var b = BitConverter.GetBytes((int)lb); Array.Reverse(b); return b; }
                return v;
            default:
                string s = v switch
                {
                    double x => x.ToString("0.##############", Inv),
                    byte[] bytes => System.Text.Encoding.Unicode.GetString(bytes),
                    _ => Convert.ToString(v, Inv)
                };
                // Strings are only cut to the declared length. char(n) and nchar(n) values shorter
                // than n are not padded with spaces as SQL Server pads them.
                if (t.Length > 0 && s.Length > t.Length) s = s.Substring(0, t.Length);
                return s;
        }
    }

    /// <summary>A stored value as the .NET type the wire carries for a column of type t; throws when it does not fit.</summary>
    public static object ToWire(object v, SqlType t)
    {
        if (v == null || v is DBNull) return null;
        switch (t.Kind)
        {
            case SqlKind.Int: return checked((int)(long)Coerce(v, t));
            case SqlKind.BigInt: return (long)Coerce(v, t);
            case SqlKind.SmallInt: return checked((short)(long)Coerce(v, t));
            case SqlKind.TinyInt: return checked((byte)(long)Coerce(v, t));
            case SqlKind.Bit: return (long)Coerce(v, t) != 0;
            case SqlKind.Float: return Convert.ToDouble(Coerce(v, t), Inv);
            case SqlKind.Real: return (float)Convert.ToDouble(Coerce(v, t), Inv);
            case SqlKind.Decimal: case SqlKind.Money: return Convert.ToDecimal(Coerce(v, t), Inv);
            case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.SmallDateTime: case SqlKind.Date:
                if (TryDate(v, out DateTime d)) return t.Kind == SqlKind.Date ? d.Date : d;
                throw new FormatException();
            case SqlKind.DateTimeOffset:
                if (TryDate(v, out DateTime o)) return new DateTimeOffset(DateTime.SpecifyKind(o, DateTimeKind.Unspecified), TimeSpan.Zero);
                throw new FormatException();
            case SqlKind.Time:
                if (TryDate(v, out DateTime tt)) return tt.TimeOfDay;
                throw new FormatException();
            case SqlKind.UniqueIdentifier: return Guid.Parse((string)Coerce(v, t));
            case SqlKind.VarBinary: case SqlKind.Binary: case SqlKind.Image: return v as byte[] ?? (byte[])Coerce(v, t);
            default: return v is string s ? s : (string)Coerce(v, new SqlType(SqlKind.NVarChar, -1));
        }
    }

    /// <summary>The type of a result column from its values, when SQLite knows no declared type.</summary>
    public static SqlType Infer(IEnumerable<object> values)
    {
        bool anyInt = false, anyReal = false, anyText = false, anyBlob = false, allDates = true, big = false;
        int maxLen = 0;
        foreach (var v in values)
        {
            switch (v)
            {
                case null: continue;
                case long l: anyInt = true; if (l > int.MaxValue || l < int.MinValue) big = true; allDates = false; break;
                case double: anyReal = true; allDates = false; break;
                case byte[]: anyBlob = true; allDates = false; break;
                case string s:
                    anyText = true;
                    maxLen = Math.Max(maxLen, s.Length);
                    if (allDates && !(s.Length == 23 && s[4] == '-' && s[7] == '-' && s[10] == ' ' && s[13] == ':' && s[19] == '.' && TryDate(s, out _))) allDates = false;
                    break;
            }
        }
        if (anyBlob && !anyText && !anyInt && !anyReal) return new SqlType(SqlKind.VarBinary, -1);
        if (anyText) return allDates && !anyInt && !anyReal ? new SqlType(SqlKind.DateTime) : new SqlType(SqlKind.NVarChar, maxLen > 4000 ? -1 : 4000);
        if (anyReal) return new SqlType(SqlKind.Float);
        if (anyInt) return new SqlType(big ? SqlKind.BigInt : SqlKind.Int);
        return new SqlType(SqlKind.Int);
    }
}
