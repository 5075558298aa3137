// SQL Server stand-in (a stand-in for a server this machine lacks): reads incoming TDS messages: TYPE_INFO, values, RPC parameters, TVPs, bulk rows.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A TYPE_INFO as sent by the client: the TDS type byte, its max length, precision and scale.</summary>
public sealed class TdsType
{
    public byte Id;
    public int Len;
    public byte Prec, Scale;
    public bool Plp => Len == 0xFFFF && Id is 0xA5 or 0xA7 or 0xAD or 0xAF or 0xE7 or 0xEF || Id == 0xF1;
}

public sealed class TdsReader
{
    static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] data) { b = data; }

    public bool More => Pos < b.Length;
    public byte U8() => b[Pos++];
    public byte Peek() => b[Pos];
    public int U16() { int v = b[Pos] | b[Pos + 1] << 8; Pos += 2; return v; }
    public int I32() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(U8());
    public string UsVarChar() => Ucs2(U16());
    public void SkipAllHeaders() { if (b.Length - Pos >= 4) Pos += BitConverter.ToInt32(b, Pos); }
    long UInt(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)b[Pos + i] << (8 * i); Pos += n; return v; }

    public TdsType TypeInfo()
    {
        var t = new TdsType { Id = U8() };
        switch (t.Id)
        {
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                t.Len = U8(); break;
            case 0x6A: case 0x6C: t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = U8(); break;
            case 0xA5: case 0xAD: t.Len = U16(); break;
            // The five collation bytes are skipped, so char, varchar and text values are decoded
            // with TdsWriter.Ansi whatever the collation says, while SQL Server uses the
            // collation's code page.
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = U16(); Pos += 5; break;
            case 0x22: case 0x23: case 0x63: t.Len = I32(); if (t.Id != 0x22) Pos += 5; break;
            // The XML schema collection names are read and dropped, so typed XML is taken as
            // untyped here, while SQL Server validates against the collection.
            case 0xF1: if (U8() != 0) { BVarChar(); BVarChar(); UsVarChar(); } break;
            case 0xF3: BVarChar(); BVarChar(); BVarChar(); break;    // table type: db, schema, type name (often empty)
        }
        return t;
    }

    /// <summary>
    /// Type 0x6E maps to money even at length 4, where SQL Server means smallmoney. Type ids not
    /// listed, sql_variant among them, raise error 8016 here, though SQL Server accepts them.
    /// </summary>
    public static SqlType ToSqlType(TdsType t) => t.Id switch
    {
        0x26 => new SqlType(t.Len switch { 1 => SqlKind.TinyInt, 2 => SqlKind.SmallInt, 4 => SqlKind.Int, _ => SqlKind.BigInt }),
        0x68 => new SqlType(SqlKind.Bit),
        0x6D => new SqlType(t.Len == 4 ? SqlKind.Real : SqlKind.Float),
        0x6A or 0x6C => new SqlType(SqlKind.Decimal, 0, t.Prec, t.Scale),
        0x6E => new SqlType(SqlKind.Money),
        0x6F => new SqlType(t.Len == 4 ? SqlKind.SmallDateTime : SqlKind.DateTime),
        0x28 => new SqlType(SqlKind.Date), 0x29 => new SqlType(SqlKind.Time, 0, 0, t.Scale),
        0x2A => new SqlType(SqlKind.DateTime2, 0, 0, t.Scale), 0x2B => new SqlType(SqlKind.DateTimeOffset, 0, 0, t.Scale),
        0x24 => new SqlType(SqlKind.UniqueIdentifier),
        0xE7 => new SqlType(SqlKind.NVarChar, t.Plp ? -1 : t.Len / 2), 0xEF => new SqlType(SqlKind.NChar, t.Plp ? -1 : t.Len / 2),
        0xA7 => new SqlType(SqlKind.VarChar, t.Plp ? -1 : t.Len), 0xAF => new SqlType(SqlKind.Char, t.Plp ? -1 : t.Len),
        0xA5 => new SqlType(SqlKind.VarBinary, t.Plp ? -1 : t.Len), 0xAD => new SqlType(SqlKind.Binary, t.Plp ? -1 : t.Len),
        0x23 => new SqlType(SqlKind.Text, -1), 0x63 => new SqlType(SqlKind.NText, -1), 0x22 => new SqlType(SqlKind.Image, -1),
        0xF1 => new SqlType(SqlKind.Xml, -1), 0xF3 => new SqlType(SqlKind.Structured),
        _ => throw new SqlError(8016, $"The incoming tabular data stream (TDS) protocol stream is incorrect: type 0x{t.Id:X2} is not supported.")
    };

    /// <summary>A value in the client's format for that TYPE_INFO, as a contract value (null for NULL).</summary>
    public object Value(TdsType t)
    {
        switch (t.Id)
        {
            case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF: case 0xF1:
                {
                    byte[] data;
                    if (t.Plp) data = Plp();
                    else { int n = U16(); if (n == 0xFFFF) return null; data = Bytes(n); }
                    return data == null ? null : Decode(t.Id, data);
                }
            case 0x22: case 0x23: case 0x63:
                {
                    int n = I32(); if (n == -1) return null;
                    return Decode(t.Id, Bytes(n));
                }
            case 0xF3: return null;   // table-valued parameters: see Table()
            default:
                {
                    int n = U8(); if (n == 0) return null;
                    return Fixed(t.Id, n, t.Scale);
                }
        }
    }

    object Decode(byte id, byte[] data) => id switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(data),
        0xF1 => Encoding.Unicode.GetString(data).TrimStart('\uFEFF'),
        0xA7 or 0xAF or 0x23 => TdsWriter.Ansi.GetString(data),
        _ => data
    };

    byte[] Plp()
    {
        long total = I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int n = I32(); n != 0; n = I32()) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    object Fixed(byte id, int n, int scale = 0)
    {
        switch (id)
        {
            case 0x26: return n switch { 1 => U8(), 2 => (short)U16(), 4 => I32(), _ => (object)I64() };
            case 0x68: return U8() != 0;
            case 0x6D: return n == 4 ? (object)BitConverter.Int32BitsToSingle(I32()) : BitConverter.Int64BitsToDouble(I64());
            case 0x6E: return n == 4 ? I32() / 10000m : (((long)I32() << 32) | (uint)I32()) / 10000m;
            case 0x6F:
                if (n == 4) { int days = U16(); return Epoch1900.AddDays(days).AddMinutes(U16()); }
                { int days = I32(); long t300 = (uint)I32(); return Epoch1900.AddDays(days).AddTicks((long)Math.Round(t300 * 100000 / 3.0)); }
            case 0x24: return new Guid(Bytes(16));
            case 0x28: return DateTime.MinValue.AddDays(UInt(3));
            case 0x29: return new TimeSpan(Ticks(n, scale));
            case 0x2A: { long tk = Ticks(n - 3, scale); return DateTime.MinValue.AddDays(UInt(3)).AddTicks(tk); }
            case 0x2B:
                {
                    long tk = Ticks(n - 5, scale); var utc = DateTime.MinValue.AddDays(UInt(3)).AddTicks(tk);
                    var off = TimeSpan.FromMinutes((short)U16());
                    return new DateTimeOffset(utc + off, off);
                }
            case 0x6A: case 0x6C:
                {
                    bool pos = U8() == 1;
                    var m = new BigInteger(Bytes(n - 1), isUnsigned: true).ToString(CultureInfo.InvariantCulture).PadLeft(scale + 1, '0');
                    string s = (pos ? "" : "-") + m[..^scale] + (scale > 0 ? "." + m[^scale..] : "");
                    return decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
            default: return Bytes(n);
        }
    }
    long Ticks(int n, int scale) { long v = UInt(n); for (int i = scale; i < 7; i++) v *= 10; return v; }

    /// <summary>An RPC parameter: name, status, TYPE_INFO, value (a table for TVPs).</summary>
    public RpcParam Param()
    {
        var p = new RpcParam { Name = BVarChar() };
        p.Output = (U8() & 1) != 0;
        var t = TypeInfo();
        p.Type = ToSqlType(t);
        if (t.Id == 0xF3) Table(p); else p.Value = Value(t);
        return p;
    }

    void Table(RpcParam p)
    {
        p.TableColumns = new List<Column>(); p.TableRows = new List<object[]>();
        var types = new List<TdsType>(); var defaults = new List<bool>();
        int count = U16();
        if (count != 0xFFFF)
            for (int i = 0; i < count; i++)
            {
                I32(); int flags = U16(); var t = TypeInfo(); string name = BVarChar();
                types.Add(t); defaults.Add((flags & 0x200) != 0);
                p.TableColumns.Add(new Column(name, ToSqlType(t)) { Nullable = (flags & 1) != 0 });
            }
        for (byte tok = U8(); tok != 0; tok = U8())                  // optional metadata tokens, then 0x00
            if (tok == 0x10) Pos += U16() * 3;                         // TVP_ORDER_UNIQUE
            else if (tok == 0x11) Pos += U16() * 2;                    // TVP_COLUMN_ORDERING
            else throw new SqlError(8016, $"The incoming TDS stream is incorrect: TVP token 0x{tok:X2}.");
        for (byte tok = U8(); tok == 0x01; tok = U8())                 // TVP_ROW tokens, then 0x00
        {
            var row = new object[types.Count];
            for (int i = 0; i < types.Count; i++) if (!defaults[i]) row[i] = Value(types[i]);
            p.TableRows.Add(row);
        }
    }
}
