// SQL Server stand-in (a stand-in for a server this machine lacks): builds outgoing TDS tokens, TYPE_INFO and values.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsWriter
{
    /// <summary>
    /// Every string column and return value carries this one collation, whatever its own; SQL
    /// Server sends each column's real collation.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General_CI_AS
    public static readonly Encoding Ansi;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

    static TdsWriter() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); Ansi = Encoding.GetEncoding(1252); }

    public byte[] Buf = new byte[8192];
    public int Len;

    void Room(int n) { if (Len + n > Buf.Length) Array.Resize(ref Buf, Math.Max(Buf.Length * 2, Len + n)); }
    public void U8(int v) { Room(1); Buf[Len++] = (byte)v; }
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] b) { Room(b.Length); b.CopyTo(Buf, Len); Len += b.Length; }
    public void Ucs2(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8(s.Length); Ucs2(s); }
    public void UsVarChar(string s) { s ??= ""; U16(s.Length); Ucs2(s); }
    public void Patch16(int at, int v) { Buf[at] = (byte)v; Buf[at + 1] = (byte)(v >> 8); }

    // ---- tokens ----
    public void EnvChange(int type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length); U8(type);
        U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
    }
    public void EnvChange(int type, string newValue, string oldValue)
    {
        U8(0xE3); int at = Len; U16(0); U8(type); BVarChar(newValue); BVarChar(oldValue); Patch16(at, Len - at - 2);
    }
    public void Done(int token, int status, int curCmd, long count) { U8(token); U16(status); U16(curCmd); I64(count); }
    public void Message(bool error, int number, byte severity, string text)
    {
        U8(error ? 0xAA : 0xAB); int at = Len; U16(0);
        // State, line number and procedure name are fixed and the server name is a literal; SQL
        // Server reports the real ones.
        I32(number); U8(1); U8(severity); UsVarChar(text); BVarChar("STANDIN"); BVarChar(""); I32(1);
        Patch16(at, Len - at - 2);
    }
    public void ColMetaData(IReadOnlyList<Column> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            I32(0); U16((c.Nullable ? 1 : 0) | 0x08 | (c.Identity ? 0x10 : 0));
            TypeInfo(c.Type); BVarChar(c.Name);
        }
    }
    public void Row(IReadOnlyList<Column> cols, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, i < values.Length ? values[i] : null);
    }
    public void ReturnValue(int ordinal, string name, SqlType t, object v)
    {
        U8(0xAC); U16(ordinal); BVarChar(name.Length == 0 || name.StartsWith('@') ? name : "@" + name); U8(1); I32(0); U16(1);
        TypeInfo(t); Value(t, v);
    }

    // ---- TYPE_INFO and values by SqlKind ----
    static bool IsPlp(SqlType t) => t.Kind switch
    {
        SqlKind.NText or SqlKind.Text or SqlKind.Image or SqlKind.Xml => true,
        SqlKind.NVarChar or SqlKind.NChar => t.Length <= 0 || t.Length > 4000,
        SqlKind.VarChar or SqlKind.Char or SqlKind.VarBinary or SqlKind.Binary => t.Length <= 0 || t.Length > 8000,
        _ => false
    };
    static int FixedSize(SqlType t) => t.Kind switch
    {
        SqlKind.TinyInt or SqlKind.Bit => 1, SqlKind.SmallInt => 2, SqlKind.Int or SqlKind.Real or SqlKind.SmallDateTime => 4,
        SqlKind.UniqueIdentifier => 16, _ => 8
    };
    static byte Prec(SqlType t) => t.Precision == 0 ? (byte)38 : t.Precision;
    static int TimeScale(SqlType t) => t.Scale == 0 || t.Scale > 7 ? 7 : t.Scale;   // 0 means the default, 7
    static int DecimalSize(int p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;
    static int TimeSize(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    public void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case SqlKind.Int: case SqlKind.BigInt: case SqlKind.SmallInt: case SqlKind.TinyInt: U8(0x26); U8(FixedSize(t)); break;
            case SqlKind.Bit: U8(0x68); U8(1); break;
            case SqlKind.Float: case SqlKind.Real: U8(0x6D); U8(FixedSize(t)); break;
            case SqlKind.Money: U8(0x6E); U8(8); break;
            case SqlKind.DateTime: case SqlKind.SmallDateTime: U8(0x6F); U8(FixedSize(t)); break;
            case SqlKind.UniqueIdentifier: U8(0x24); U8(16); break;
            case SqlKind.Decimal: U8(0x6A); U8(17); U8(Prec(t)); U8(Math.Min(t.Scale, Prec(t))); break;   // 17, as SQL Server: Mono's bulk copy sends values that long
            case SqlKind.Date: U8(0x28); break;
            case SqlKind.Time: U8(0x29); U8(TimeScale(t)); break;
            case SqlKind.DateTime2: U8(0x2A); U8(TimeScale(t)); break;
            case SqlKind.DateTimeOffset: U8(0x2B); U8(TimeScale(t)); break;
            case SqlKind.Xml: U8(0xF1); U8(0); break;
            // ntext, text and image go out as their max types here, unlike SQL Server, which keeps
            // the legacy type tokens for them.
            case SqlKind.NVarChar: case SqlKind.NText: case SqlKind.NChar:
                U8(t.Kind == SqlKind.NChar && !IsPlp(t) ? 0xEF : 0xE7); U16(IsPlp(t) ? 0xFFFF : t.Length * 2); Bytes(Collation); break;
            case SqlKind.VarChar: case SqlKind.Text: case SqlKind.Char:
                U8(t.Kind == SqlKind.Char && !IsPlp(t) ? 0xAF : 0xA7); U16(IsPlp(t) ? 0xFFFF : t.Length); Bytes(Collation); break;
            default: // VarBinary, Binary, Image
                U8(t.Kind == SqlKind.Binary && !IsPlp(t) ? 0xAD : 0xA5); U16(IsPlp(t) ? 0xFFFF : t.Length); break;
        }
    }

    public void Value(SqlType t, object v)
    {
        bool plp = IsPlp(t);
        if (v == null || v is DBNull)
        {
            if (plp) I64(-1);
            else if (t.IsString || t.Kind is SqlKind.VarBinary or SqlKind.Binary) U16(0xFFFF);
            else U8(0);
            return;
        }
        byte[] data = null;
        switch (t.Kind)
        {
            case SqlKind.TinyInt: U8(1); U8((byte)ToLong(v)); return;
            case SqlKind.SmallInt: U8(2); U16((short)ToLong(v)); return;
            case SqlKind.Int: U8(4); I32((int)ToLong(v)); return;
            case SqlKind.BigInt: U8(8); I64(ToLong(v)); return;
            case SqlKind.Bit: U8(1); U8(ToBool(v) ? 1 : 0); return;
            case SqlKind.Float: U8(8); I64(BitConverter.DoubleToInt64Bits(ToDouble(v))); return;
            case SqlKind.Real: U8(4); I32(BitConverter.SingleToInt32Bits((float)ToDouble(v))); return;
            case SqlKind.Money: { long m = (long)decimal.Round(ToDecimal(v) * 10000m, MidpointRounding.AwayFromZero); U8(8); I32((int)(m >> 32)); I32((int)m); return; }
            case SqlKind.Decimal: DecimalValue(ToDecimal(v), Prec(t), Math.Min(t.Scale, Prec(t))); return;
            case SqlKind.UniqueIdentifier: U8(16); Bytes(ToGuid(v).ToByteArray()); return;
            case SqlKind.DateTime:
                {
                    var d = ToDateTime(v); int days = (d.Date - Epoch1900).Days; long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0);
                    if (ticks >= 300L * 86400) { days++; ticks = 0; }
                    U8(8); I32(days); I32((int)ticks); return;
                }
            case SqlKind.SmallDateTime:
                {
                    var d = ToDateTime(v).AddSeconds(30); U8(4); U16((d.Date - Epoch1900).Days); U16((int)d.TimeOfDay.TotalMinutes); return;
                }
            case SqlKind.Date: U8(3); Date3(ToDateTime(v)); return;
            case SqlKind.Time: U8(TimeSize(TimeScale(t))); Time(ToTime(v), TimeScale(t)); return;
            case SqlKind.DateTime2:
                {
                    var d = ToDateTime(v); U8(TimeSize(TimeScale(t)) + 3); Time(d.TimeOfDay, TimeScale(t)); Date3(d); return;
                }
            case SqlKind.DateTimeOffset:
                {
                    var o = ToDateTimeOffset(v); var u = o.UtcDateTime;
                    U8(TimeSize(TimeScale(t)) + 5); Time(u.TimeOfDay, TimeScale(t)); Date3(u); U16((int)o.Offset.TotalMinutes); return;
                }
            case SqlKind.NVarChar: case SqlKind.NChar: case SqlKind.NText: case SqlKind.Xml:
                data = Encoding.Unicode.GetBytes(Pad(t, ToStr(v))); break;
            case SqlKind.VarChar: case SqlKind.Char: case SqlKind.Text:
                data = Ansi.GetBytes(Pad(t, ToStr(v))); break;
            default:
                data = ToBytes(v);
                if (t.Kind == SqlKind.Binary && t.Length > data.Length) Array.Resize(ref data, t.Length);
                break;
        }
        if (!plp) { U16(data.Length); Bytes(data); return; }
        I64(data.Length);
        if (data.Length > 0) { I32(data.Length); Bytes(data); }
        I32(0);
    }

    static string Pad(SqlType t, string s) => t.Kind is SqlKind.Char or SqlKind.NChar && t.Length > s.Length ? s.PadRight(t.Length) : s;

    void DecimalValue(decimal d, int prec, int scale)
    {
        string s = decimal.Round(d, Math.Min(scale, 28), MidpointRounding.AwayFromZero).ToString(Inv);
        bool neg = s.StartsWith('-'); if (neg) s = s[1..];
        int dot = s.IndexOf('.');
        string ip = dot < 0 ? s : s[..dot], fp = dot < 0 ? "" : s[(dot + 1)..];
        var m = BigInteger.Parse(ip + fp.PadRight(scale, '0')[..scale], Inv);
        int size = DecimalSize(prec);
        var b = m.ToByteArray(isUnsigned: true);
        U8(size); U8(neg ? 0 : 1);
        for (int i = 0; i < size - 1; i++) U8(i < b.Length ? b[i] : 0);
    }
    void Date3(DateTime d) { int days = (d.Date - DateTime.MinValue).Days; U8(days); U8(days >> 8); U8(days >> 16); }
    void Time(TimeSpan t, int scale)
    {
        long v = t.Ticks; for (int i = scale; i < 7; i++) v /= 10;
        for (int i = 0; i < TimeSize(scale); i++) U8((int)(v >> (8 * i)));
    }

    // ---- engine values (any of the contract's types, not always the column's own) -> the column's type ----
    public static long ToLong(object v) => v switch
    {
        double d => (long)d, float f => (long)f, bool b => b ? 1 : 0,
        string s => (long)decimal.Parse(s.Trim(), NumberStyles.Float, Inv), _ => Convert.ToInt64(v, Inv)
    };
    /// <summary>
    /// Any string other than 1 or true gives false; SQL Server instead fails to convert non-numeric
    /// text to bit.
    /// </summary>
    public static bool ToBool(object v) => v switch
    {
        bool b => b, string s => s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase), _ => Convert.ToDouble(v, Inv) != 0
    };
    public static double ToDouble(object v) => v is string s ? double.Parse(s.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);
    public static decimal ToDecimal(object v) => v switch
    {
        double d => (decimal)d, float f => (decimal)f, string s => decimal.Parse(s.Trim(), NumberStyles.Float, Inv), _ => Convert.ToDecimal(v, Inv)
    };
    public static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d, DateTimeOffset o => o.DateTime, string s => DateTime.Parse(s, Inv, DateTimeStyles.None),
        TimeSpan t => Epoch1900 + t, _ => Convert.ToDateTime(v, Inv)
    };
    public static DateTimeOffset ToDateTimeOffset(object v) => v switch
    {
        DateTimeOffset o => o, string s => DateTimeOffset.Parse(s, Inv, DateTimeStyles.AssumeUniversal),
        _ => new DateTimeOffset(DateTime.SpecifyKind(ToDateTime(v), DateTimeKind.Unspecified), TimeSpan.Zero)
    };
    public static TimeSpan ToTime(object v) => v switch
    {
        TimeSpan t => t, string s when TimeSpan.TryParse(s, Inv, out var t) => t, _ => ToDateTime(v).TimeOfDay
    };
    public static Guid ToGuid(object v) => v switch { Guid g => g, byte[] b => new Guid(b), _ => Guid.Parse(v.ToString()) };
    /// <summary>
    /// A DateTime is formatted as yyyy-MM-dd HH:mm:ss.fff, not in SQL Server's default month-name
    /// style for datetime to string.
    /// </summary>
    public static string ToStr(object v) => v switch
    {
        string s => s, bool b => b ? "1" : "0", DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
        byte[] b => "0x" + Convert.ToHexString(b), IFormattable f => f.ToString(null, Inv), _ => v.ToString()
    };
    /// <summary>
    /// Strings become UTF-8 bytes; SQL Server converts nvarchar to varbinary as UTF-16 and varchar
    /// as its code-page bytes.
    /// </summary>
    public static byte[] ToBytes(object v) => v switch
    {
        byte[] b => b, Guid g => g.ToByteArray(), string s => Encoding.UTF8.GetBytes(s), _ => Encoding.UTF8.GetBytes(ToStr(v))
    };
}
