// Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
// SQL Server can't be had. This file: the TDS wire format - packets, tokens, TYPE_INFO and value encoding.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>An error handed to the client as a TDS ERROR token.</summary>
sealed class SqlError(int number, string message, byte severity = 16) : Exception(message)
{
    public int Number { get; } = number;
    public byte Severity { get; } = severity;
}

/// <summary>The column types the stand-in sends in result sets.</summary>
enum ColType { Int, BigInt, Bit, DateTime, SmallDateTime, Float, NVarChar, VarBinary }

sealed record Column(string Name, TypeInfo Type);
sealed class ResultSet { public List<Column> Columns = []; public List<object?[]> Rows = []; }
sealed record RpcParam(string Name, bool Output, TypeInfo Type, object? Value);
sealed record Tvp(List<(string Name, TypeInfo Type)> Columns, List<object?[]> Rows);

/// <summary>A TDS TYPE_INFO; Raw holds its bytes so it can be echoed (RETURNVALUE) as the client declared it.</summary>
sealed class TypeInfo
{
    public byte Type, Prec, Scale;
    public int Len;
    public byte[] Raw = [];
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];   // SQL_Latin1_General_CP1_CI_AS
    public static readonly Dictionary<byte, int> Fixed = new()
    {
        [0x1F] = 0, [0x30] = 1, [0x32] = 1, [0x34] = 2, [0x38] = 4, [0x7F] = 8, [0x3A] = 4,
        [0x3B] = 4, [0x3C] = 8, [0x3D] = 8, [0x3E] = 8, [0x7A] = 4,
    };
    public bool UShortLen => Type is 0xA5 or 0xA7 or 0xAD or 0xAF or 0xE7 or 0xEF;
    public bool IsPlp => Type == 0xF1 || (UShortLen && Len == 0xFFFF);

    public static TypeInfo Of(ColType t) => new Reader(t switch
    {
        ColType.Int => [0x26, 4],
        ColType.BigInt => [0x26, 8],
        ColType.Bit => [0x68, 1],
        ColType.DateTime => [0x6F, 8],
        ColType.SmallDateTime => [0x6F, 4],
        ColType.Float => [0x6D, 8],
        ColType.NVarChar => [0xE7, 0xFF, 0xFF, .. Collation],
        _ => [0xA5, 0xFF, 0xFF],
    }).TypeInfo();

    /// <summary>SQL type name for a TVP column's temp table (so result typing works on it).</summary>
    public string SqlName => Type switch
    {
        0x30 or 0x34 or 0x38 or 0x26 when Len <= 4 => "INT",
        0x7F or 0x26 => "BIGINT",
        0x32 or 0x68 => "BIT",
        0x3A or 0x3D or 0x6F or 0x28 or 0x2A or 0x2B => "DATETIME",
        0x3B or 0x3C or 0x3E or 0x7A or 0x6D or 0x6E or 0x6A or 0x6C => "FLOAT",
        0xA5 or 0xAD or 0x22 => "VARBINARY",
        _ => "NVARCHAR",
    };
}

static class Conv
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Single-byte text is always read and written as Latin-1, and the collation bytes a client
    /// declares are skipped; SQL Server uses the code page of the declared collation instead.
    /// </summary>
    public static readonly Encoding Ansi = Encoding.Latin1;
    public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

    public static long? ToLong(object v) => v switch
    {
        long l => l,
        double d => (long)Math.Round(d),
        string s when long.TryParse(s, NumberStyles.Integer, Inv, out var l) => l,
        string s when double.TryParse(s, NumberStyles.Float, Inv, out var d) => (long)Math.Round(d),
        string s when bool.TryParse(s, out var b) => b ? 1 : 0,
        _ => null,
    };
    public static double? ToDouble(object v) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s, NumberStyles.Float, Inv, out var d) => d,
        _ => null,
    };
    public static DateTime? ToDate(object v) =>
        v is string s && DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out var d) ? d : null;
    public static string ToStr(object v) => v switch
    {
        string s => s,
        long l => l.ToString(Inv),
        double d => d.ToString("R", Inv),
        byte[] b => Encoding.UTF8.GetString(b),
        _ => Convert.ToString(v, Inv) ?? "",
    };
}

/// <summary>Reads a client message payload.</summary>
sealed class Reader(byte[] buf)
{
    public int Pos;
    public bool End => Pos >= buf.Length;
    public byte Byte() => buf[Pos++];
    public byte Peek() => buf[Pos];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(Pos)); Pos += 2; return v; }
    public int Int() { var v = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(Pos)); Pos += 4; return v; }
    public long Long() { var v = BinaryPrimitives.ReadInt64LittleEndian(buf.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = buf.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(2 * n));
    public string BVarChar() => Chars(Byte());
    public string USVarChar() => Chars(UShort());
    public string Rest() => Chars((buf.Length - Pos) / 2);
    /// <summary>
    /// The ALL_HEADERS block, including any transaction descriptor, is skipped unread, unlike SQL
    /// Server, which uses that descriptor to tie the request to a transaction.
    /// </summary>
    public void SkipAllHeaders() { int start = Pos; Pos = start + Int(); }

    public TypeInfo TypeInfo()
    {
        int start = Pos;
        var t = new TypeInfo { Type = Byte() };
        if (SqlServerStandIn.TypeInfo.Fixed.TryGetValue(t.Type, out var len)) t.Len = len;
        else switch (t.Type)
        {
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: t.Len = Byte(); break;
            case 0x6A: case 0x6C: t.Len = Byte(); t.Prec = Byte(); t.Scale = Byte(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = Byte(); break;
            case 0xA5: case 0xAD: t.Len = UShort(); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: t.Len = UShort(); Pos += 5; break;
            case 0x22: t.Len = Int(); break;
            case 0x23: case 0x63: t.Len = Int(); Pos += 5; break;
            case 0xF1: if (Byte() != 0) { BVarChar(); BVarChar(); USVarChar(); } break;
            case 0xF3: BVarChar(); BVarChar(); BVarChar(); break;
            default: throw new SqlError(8009, $"The stand-in does not support parameters of TDS type 0x{t.Type:X2}.");
        }
        t.Raw = buf.AsSpan(start, Pos - start).ToArray();
        return t;
    }

    byte[]? Plp()
    {
        ulong total = (ulong)Long();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = Int()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    /// <summary>A parameter value, as SQLite takes it: null, long, double, string or byte[].</summary>
    public object? Value(TypeInfo t)
    {
        int len;
        if (SqlServerStandIn.TypeInfo.Fixed.TryGetValue(t.Type, out len)) { }
        else if (t.IsPlp) { var p = Plp(); return p == null ? null : Decode(t, p); }
        else if (t.UShortLen) { len = UShort(); if (len == 0xFFFF) return null; }
        else if (t.Type is 0x22 or 0x23 or 0x63) { len = Int(); if (len < 0) return null; }
        else { len = Byte(); if (len == 0) return null; }
        return Decode(t, Bytes(len));
    }

    static object? Decode(TypeInfo t, byte[] b)
    {
        var s = b.AsSpan();
        switch (t.Type)
        {
            case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x26: case 0x68:
                return b.Length switch { 1 => (long)b[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(s),
                    4 => BinaryPrimitives.ReadInt32LittleEndian(s), _ => BinaryPrimitives.ReadInt64LittleEndian(s) };
            case 0x3B: case 0x3E: case 0x6D:
                return b.Length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(s) : BinaryPrimitives.ReadDoubleLittleEndian(s);
            case 0x3C: case 0x7A: case 0x6E:
                return (double)(b.Length == 4 ? BinaryPrimitives.ReadInt32LittleEndian(s)
                    : ((long)BinaryPrimitives.ReadInt32LittleEndian(s) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(s[4..])) / 10000.0;
            case 0x3A: case 0x3D: case 0x6F:
                var day0 = new DateTime(1900, 1, 1);
                return Conv.DateText(b.Length == 4
                    ? day0.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(s)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(s[2..]))
                    : day0.AddDays(BinaryPrimitives.ReadInt32LittleEndian(s)).AddMilliseconds(Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(s[4..]) / 0.3)));
            case 0x28: return Conv.DateText(DateOf(s));
            case 0x29: return TimeOf(s, t.Scale).ToString(@"hh\:mm\:ss\.fff");
            case 0x2A: return Conv.DateText(DateOf(s[^3..]).Add(TimeOf(s[..^3], t.Scale)));
            case 0x2B:
                var utc = DateOf(s[^5..^2]).Add(TimeOf(s[..^5], t.Scale));
                return Conv.DateText(utc.AddMinutes(BinaryPrimitives.ReadInt16LittleEndian(s[^2..])));
            case 0x6A: case 0x6C:
                var mag = new BigInteger(s[1..], isUnsigned: true);
                // Decimal and numeric values become doubles, so digits beyond double precision are
                // lost, where SQL Server keeps them exact; money and smallmoney are likewise
                // turned into doubles above.
                return (double)mag / Math.Pow(10, t.Scale) * (b[0] == 0 ? -1 : 1);
            case 0x24: return new Guid(b).ToString().ToUpperInvariant();
            case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(b).TrimStart('\uFEFF');
            case 0xA7: case 0xAF: case 0x23: return Conv.Ansi.GetString(b);
            default: return b;
        }
    }
    static DateTime DateOf(ReadOnlySpan<byte> s) => DateTime.MinValue.AddDays(s[0] | s[1] << 8 | s[2] << 16);
    static TimeSpan TimeOf(ReadOnlySpan<byte> s, int scale)
    {
        long v = 0;
        for (int i = s.Length - 1; i >= 0; i--) v = v << 8 | s[i];
        return TimeSpan.FromTicks(v * (long)Math.Pow(10, 7 - scale));
    }

    /// <summary>A table-valued parameter's value (after its TYPE_INFO).</summary>
    public Tvp TvpValue()
    {
        var cols = new List<(string, TypeInfo)>();
        var defaults = new List<bool>();
        int count = UShort();
        if (count != 0xFFFF)
            for (int i = 0; i < count; i++)
            {
                Int(); int flags = UShort(); var t = TypeInfo(); var name = BVarChar();
                cols.Add((name.Length > 0 ? name : i == 0 ? "ID" : "Col" + (i + 1), t));
                defaults.Add((flags & 0x0200) != 0);
            }
        for (byte tok; (tok = Byte()) != 0;)   // optional TVP_ORDER_UNIQUE (0x10) / TVP_COLUMN_ORDERING (0x11)
            Pos += UShort() * (tok == 0x10 ? 3 : 2);
        var rows = new List<object?[]>();
        while (Byte() == 0x01)
            rows.Add(cols.Select((c, i) => defaults[i] ? null : Value(c.Item2)).ToArray());
        return new Tvp(cols, rows);
    }
}

/// <summary>Builds a server response: tokens and values.</summary>
sealed class Writer
{
    readonly MemoryStream ms = new();
    public byte[] ToArray() => ms.ToArray();
    public int Length => (int)ms.Length;
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void UShort(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); ms.Write(s); }
    public void Int(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); ms.Write(s); }
    public void Long(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); ms.Write(s); }
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    // ---- tokens ----
    public const ushort More = 0x01, Failed = 0x02, Count = 0x10, Attn = 0x20;
    public const byte DoneToken = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    public void Done(byte token, int status, long count = 0, int curCmd = 0)
    { Byte(token); UShort(status); UShort(curCmd); Long(count); }

    public void Message(bool error, int number, string text, byte severity, string proc = "")
    {
        var b = new Writer();
        // Every message carries the same fixed server name, state 1 and line number 1, where SQL
        // Server reports its own instance name and the real state and line of the failing
        // statement.
        b.Int(number); b.Byte(1); b.Byte(severity); b.USVarChar(text); b.BVarChar("RALTAZO"); b.BVarChar(proc); b.Int(1);
        Byte(error ? (byte)0xAA : (byte)0xAB); UShort(b.Length); Bytes(b.ToArray());
    }
    public void Error(SqlError e) => Message(true, e.Number, e.Message, e.Severity);

    public void EnvString(byte type, string newValue, string oldValue)
    {
        var b = new Writer(); b.Byte(type); b.BVarChar(newValue); b.BVarChar(oldValue);
        Byte(0xE3); UShort(b.Length); Bytes(b.ToArray());
    }
    public void EnvBytes(byte type, byte[] newValue, byte[] oldValue)
    {
        var b = new Writer(); b.Byte(type);
        b.Byte((byte)newValue.Length); b.Bytes(newValue); b.Byte((byte)oldValue.Length); b.Bytes(oldValue);
        Byte(0xE3); UShort(b.Length); Bytes(b.ToArray());
    }
    public void LoginAck()
    {
        // The acknowledgement always sends the same fixed TDS version, program name and version
        // bytes, whatever the client asked for in its login, unlike SQL Server, which answers with
        // the version it agrees on with that client.
        var b = new Writer(); b.Byte(1); b.Bytes([0x74, 0x00, 0x00, 0x04]); b.BVarChar("Microsoft SQL Server"); b.Bytes([15, 0, 0x07, 0xD0]);
        Byte(0xAD); UShort(b.Length); Bytes(b.ToArray());
    }
    public void ReturnStatus(int status) { Byte(0x79); Int(status); }
    public void ReturnValue(int ordinal, string name, TypeInfo t, object? v)
    {
        Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(0x01); Int(0); UShort(0x0001); Bytes(t.Raw); Value(t, v);
    }

    /// <summary>COLMETADATA + ROWs + a DONE/DONEINPROC with the row count.</summary>
    public void Result(ResultSet rs, byte doneToken)
    {
        Byte(0x81); UShort(rs.Columns.Count);
        foreach (var c in rs.Columns) { Int(0); UShort(0x0009); Bytes(c.Type.Raw); BVarChar(c.Name); }
        foreach (var row in rs.Rows)
        {
            Byte(0xD1);
            for (int i = 0; i < row.Length; i++) Value(rs.Columns[i].Type, row[i]);
        }
        Done(doneToken, More | Count, rs.Rows.Count, 0xC1);
    }

    // ---- values ----
    public void Value(TypeInfo t, object? v)
    {
        var b = v == null ? null : Encode(t, v);
        // A null, or a value that does not convert, goes out as all-zero bytes for a fixed-length
        // type, since these types carry no null marker; SQL Server uses such types only for values
        // that cannot be null.
        if (TypeInfo.Fixed.ContainsKey(t.Type)) Bytes(b ?? new byte[t.Len]);
        else if (t.IsPlp)
        {
            if (b == null) { Long(-1); return; }
            Long(b.Length);
            if (b.Length > 0) { Int(b.Length); Bytes(b); }
            Int(0);
        }
        else if (t.UShortLen)
        {
            if (b == null) { UShort(0xFFFF); return; }
            if (b.Length > t.Len) b = b[..t.Len];
            UShort(b.Length); Bytes(b);
        }
        else if (b == null) Byte(0);
        else { Byte((byte)b.Length); Bytes(b); }
    }

    static byte[] LittleEndian(long v, int size) { var b = new byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); return b[..size]; }
    static byte[] TimeBytes(TimeSpan time, int scale) =>
        LittleEndian(time.Ticks / (long)Math.Pow(10, 7 - scale), scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
    static byte[] DateBytes(DateTime d) => LittleEndian((d.Date - DateTime.MinValue).Days, 3);

    /// <summary>Encodes v as type t; null when v does not convert.</summary>
    static byte[]? Encode(TypeInfo t, object v)
    {
        int size = TypeInfo.Fixed.TryGetValue(t.Type, out var f) ? f : t.Len;
        switch (t.Type)
        {
            case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                return Conv.ToLong(v) is long l ? LittleEndian(l, size) : null;
            case 0x32: case 0x68:
                return Conv.ToLong(v) is long bit ? [(byte)(bit != 0 ? 1 : 0)] : null;
            case 0x3B: case 0x3E: case 0x6D:
                if (Conv.ToDouble(v) is not double d) return null;
                return size == 4 ? BitConverter.GetBytes((float)d) : BitConverter.GetBytes(d);
            case 0x3C: case 0x7A: case 0x6E:
                if (Conv.ToDouble(v) is not double m) return null;
                long units = (long)Math.Round((decimal)m * 10000m);
                return size == 4 ? LittleEndian(units, 4) : [.. LittleEndian(units >> 32, 4), .. LittleEndian(units & 0xFFFFFFFF, 4)];
            case 0x3A: case 0x3D: case 0x6F:
                if (Conv.ToDate(v) is not DateTime dt) return null;
                int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                if (size == 4) return [.. LittleEndian(days, 2), .. LittleEndian((long)Math.Round(dt.TimeOfDay.TotalMinutes), 2)];
                long ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                return [.. LittleEndian(days, 4), .. LittleEndian(ticks, 4)];
            case 0x28: return Conv.ToDate(v) is DateTime date ? DateBytes(date) : null;
            case 0x29: return Conv.ToDate(v) is DateTime tm ? TimeBytes(tm.TimeOfDay, t.Scale) : null;
            case 0x2A: return Conv.ToDate(v) is DateTime d2 ? [.. TimeBytes(d2.TimeOfDay, t.Scale), .. DateBytes(d2)] : null;
            // The offset of a datetimeoffset is always written as zero, so the parsed time is sent
            // as if it had no offset, while SQL Server sends the stored offset.
            case 0x2B: return Conv.ToDate(v) is DateTime d3 ? [.. TimeBytes(d3.TimeOfDay, t.Scale), .. DateBytes(d3), 0, 0] : null;
            case 0x6A: case 0x6C:
                if (Conv.ToDouble(v) is not double dec) return null;
                var mag = new BigInteger(Math.Round((decimal)Math.Abs(dec) * (decimal)Math.Pow(10, t.Scale)));
                var digits = new byte[t.Len - 1];
                mag.TryWriteBytes(digits, out _, isUnsigned: true);
                return [(byte)(dec < 0 ? 0 : 1), .. digits];
            case 0x24: return Guid.TryParse(Conv.ToStr(v), out var g) ? g.ToByteArray() : v is byte[] { Length: 16 } gb ? gb : null;
            case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetBytes(Conv.ToStr(v));
            case 0xA7: case 0xAF: case 0x23: return Conv.Ansi.GetBytes(Conv.ToStr(v));
            default: return v as byte[] ?? Encoding.UTF8.GetBytes(Conv.ToStr(v));
        }
    }
}

/// <summary>TDS packets over a stream: whole messages in, whole messages out.</summary>
sealed class Packets(Stream s)
{
    public int Size = 4096;

    /// <summary>Next client message (type, status of its first packet, payload); null at end of stream.</summary>
    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var data = new MemoryStream();
        var head = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(head)) return null;
            if (first) { type = head[0]; status = head[1]; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (!Fill(body)) return null;
            data.Write(body);
            if ((head[1] & 0x01) != 0) return (type, status, data.ToArray());
        }
    }
    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = s.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    public void Send(byte[] data, byte type = 4)
    {
        int max = Size - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            // Every packet carries the same fixed SPID in its header bytes, where SQL Server sends
            // the session's own process id.
            var head = new byte[] { type, (byte)(off + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0 };
            s.Write(head); s.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }
}
