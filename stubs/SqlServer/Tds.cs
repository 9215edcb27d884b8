// The TDS protocol of SQL Server, as far as Mono's SqlClient uses it: PRELOGIN (no encryption), LOGIN7 (SQL login),
// SQL batches, RPC calls with their parameters (table-valued ones too), bulk load, and the tokens of the answers.
using System.Data;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// One parameter of an RPC call, or one column of a table-valued parameter or a bulk load.
/// </summary>
public class TdsParameter
{
    public string Name = "";
    public bool Output;
    public byte Type;
    public int MaxLength;
    public byte Precision;
    public byte Scale;
    public object Value;
    public string TypeName;
}

public static class TdsType
{
    public const byte Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTime4 = 0x3A, Float4 = 0x3B, Money = 0x3C, DateTime = 0x3D,
        Float8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F, Guid = 0x24, IntN = 0x26, Decimal = 0x37, Numeric = 0x3F, BitN = 0x68,
        DecimalN = 0x6A, NumericN = 0x6C, FloatN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, Date = 0x28, Time = 0x29, DateTime2 = 0x2A,
        DateTimeOffset = 0x2B, VarBinary = 0xA5, VarChar = 0xA7, Binary = 0xAD, Char = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
        Xml = 0xF1, Udt = 0xF0, Table = 0xF3, Text = 0x23, Image = 0x22, NText = 0x63;
}

/// <summary>
/// Reads the payload of one client message.
/// </summary>
public class TdsReader
{
    private readonly byte[] _data;
    public int Position;

    public TdsReader(byte[] data, int position = 0)
    {
        _data = data;
        Position = position;
    }

    public bool AtEnd => Position >= _data.Length;
    public byte Byte() => _data[Position++];
    public byte Peek() => _data[Position];
    public ushort UShort() { var v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(_data, Position); Position += 4; return v; }
    public long Long() { var v = BitConverter.ToInt64(_data, Position); Position += 8; return v; }
    public byte[] Bytes(int count) { var v = new byte[count]; Array.Copy(_data, Position, v, 0, count); Position += count; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UShort());

    /// <summary>
    /// ALL_HEADERS, which batches and RPC calls begin with.
    /// </summary>
    public void SkipAllHeaders()
    {
        var total = BitConverter.ToInt32(_data, Position);
        // The headers are only skipped, so a transaction descriptor the client sends has no
        // effect.
        if (total >= 4 && total <= _data.Length - Position) Position += total;
    }

    /// <summary>
    /// TYPE_INFO of a parameter or column.
    /// </summary>
    public void TypeInfo(TdsParameter p)
    {
        p.Type = Byte();
        switch (p.Type)
        {
            case TdsType.IntN: case TdsType.BitN: case TdsType.FloatN: case TdsType.MoneyN: case TdsType.DateTimeN: case TdsType.Guid:
                p.MaxLength = Byte();
                break;
            case TdsType.DecimalN: case TdsType.NumericN: case TdsType.Decimal: case TdsType.Numeric:
                p.MaxLength = Byte();
                p.Precision = Byte();
                p.Scale = Byte();
                break;
            case TdsType.Time: case TdsType.DateTime2: case TdsType.DateTimeOffset:
                p.Scale = Byte();
                break;
            case TdsType.Date:
                break;
            case TdsType.VarBinary: case TdsType.Binary:
                p.MaxLength = UShort();
                break;
            case TdsType.VarChar: case TdsType.Char: case TdsType.NVarChar: case TdsType.NChar:
                p.MaxLength = UShort();
                Bytes(5);
                break;
            case TdsType.Text: case TdsType.NText: case TdsType.Image:
                p.MaxLength = Int();
                if (p.Type != TdsType.Image) Bytes(5);
                var parts = Byte();
                for (var i = 0; i < parts; i++) UsVarChar();
                break;
            case TdsType.Xml:
                if (Byte() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                break;
            case TdsType.Table:
                BVarChar();
                var schema = BVarChar();
                var name = BVarChar();
                p.TypeName = schema == "" ? name : schema + "." + name;
                break;
            case TdsType.Int1: p.MaxLength = 1; break;
            case TdsType.Bit: p.MaxLength = 1; break;
            case TdsType.Int2: p.MaxLength = 2; break;
            case TdsType.Int4: case TdsType.DateTime4: case TdsType.Float4: case TdsType.Money4: p.MaxLength = 4; break;
            case TdsType.Int8: case TdsType.DateTime: case TdsType.Float8: case TdsType.Money: p.MaxLength = 8; break;
            default:
                // Types not listed here, such as UDT or sql_variant, end the whole message with
                // this exception, where SQL Server accepts them.
                throw new NotSupportedException("TDS type 0x" + p.Type.ToString("X2") + " is not supported.");
        }
    }

    /// <summary>
    /// One column of a COLMETADATA or TVP_COLMETADATA: user type and flags (skipped), TYPE_INFO and the name.
    /// </summary>
    public TdsParameter Column()
    {
        Int();
        UShort();
        var column = new TdsParameter();
        TypeInfo(column);
        column.Name = BVarChar();
        return column;
    }

    private static bool IsFixed(byte type) =>
        type is TdsType.Int1 or TdsType.Bit or TdsType.Int2 or TdsType.Int4 or TdsType.DateTime4 or TdsType.Float4 or TdsType.Money4
            or TdsType.Int8 or TdsType.DateTime or TdsType.Float8 or TdsType.Money;

    /// <summary>
    /// Reads the bytes of a value: null, or the bytes (a partially length-prefixed value joined).
    /// </summary>
    private byte[] RawValue(TdsParameter p)
    {
        if (IsFixed(p.Type)) return Bytes(p.MaxLength);
        switch (p.Type)
        {
            case TdsType.VarBinary: case TdsType.Binary: case TdsType.VarChar: case TdsType.Char: case TdsType.NVarChar: case TdsType.NChar:
                if (p.MaxLength == 0xFFFF) return Plp();
                var length = UShort();
                return length == 0xFFFF ? null : Bytes(length);
            case TdsType.Xml:
                return Plp();
            case TdsType.Text: case TdsType.NText: case TdsType.Image:
                var pointer = Byte();
                if (pointer == 0) return null;
                Bytes(pointer + 8);
                return Bytes(Int());
            default:
                var count = Byte();
                return count == 0 ? null : Bytes(count);
        }
    }

    private byte[] Plp()
    {
        var total = (ulong)Long();
        if (total == ulong.MaxValue) return null;
        using var buffer = new MemoryStream();
        for (var chunk = Int(); chunk != 0; chunk = Int()) buffer.Write(Bytes(chunk), 0, chunk);
        return buffer.ToArray();
    }

    public object Value(TdsParameter p)
    {
        if (p.Type == TdsType.Table) return TableValue();
        var raw = RawValue(p);
        if (raw == null) return null;
        switch (p.Type)
        {
            case TdsType.Int1: return (int)raw[0];
            case TdsType.Bit: case TdsType.BitN: return raw[0] != 0;
            case TdsType.Int2: return (int)BitConverter.ToInt16(raw, 0);
            case TdsType.Int4: return BitConverter.ToInt32(raw, 0);
            case TdsType.Int8: return BitConverter.ToInt64(raw, 0);
            case TdsType.IntN:
                return raw.Length switch { 1 => raw[0], 2 => BitConverter.ToInt16(raw, 0), 4 => BitConverter.ToInt32(raw, 0), _ => (object)BitConverter.ToInt64(raw, 0) };
            case TdsType.Float4: return (double)BitConverter.ToSingle(raw, 0);
            case TdsType.Float8: return BitConverter.ToDouble(raw, 0);
            case TdsType.FloatN: return raw.Length == 4 ? BitConverter.ToSingle(raw, 0) : BitConverter.ToDouble(raw, 0);
            case TdsType.Money: case TdsType.Money4: case TdsType.MoneyN:
                return raw.Length == 4 ? BitConverter.ToInt32(raw, 0) / 10000m : (((long)BitConverter.ToInt32(raw, 0) << 32) | BitConverter.ToUInt32(raw, 4)) / 10000m;
            case TdsType.DateTime: case TdsType.DateTime4: case TdsType.DateTimeN:
                return raw.Length == 4
                    ? new System.DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(raw, 0)).AddMinutes(BitConverter.ToUInt16(raw, 2))
                    : new System.DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(raw, 0)).AddMilliseconds(BitConverter.ToUInt32(raw, 4) * 10.0 / 3.0);
            case TdsType.Date: return new System.DateTime(1, 1, 1).AddDays(raw[0] | raw[1] << 8 | raw[2] << 16);
            case TdsType.DateTime2:
                var timeLength = raw.Length - 3;
                long ticks = 0;
                for (var i = timeLength - 1; i >= 0; i--) ticks = ticks << 8 | raw[i];
                for (var i = p.Scale; i < 7; i++) ticks *= 10;
                return new System.DateTime(1, 1, 1).AddDays(raw[timeLength] | raw[timeLength + 1] << 8 | raw[timeLength + 2] << 16).AddTicks(ticks);
            case TdsType.DecimalN: case TdsType.NumericN: case TdsType.Decimal: case TdsType.Numeric:
                var magnitude = new System.Numerics.BigInteger(raw.Skip(1).Concat(new byte[] { 0 }).ToArray());
                var value = (decimal)magnitude / (decimal)Math.Pow(10, p.Scale);
                return raw[0] == 1 ? value : -value;
            case TdsType.Guid: return new Guid(raw);
            case TdsType.VarChar: case TdsType.Char: case TdsType.Text: return Encoding.Latin1.GetString(raw);
            case TdsType.NVarChar: case TdsType.NChar: case TdsType.NText: case TdsType.Xml: return Encoding.Unicode.GetString(raw);
            // Time and DateTimeOffset values fall through to here and are passed on as raw bytes
            // rather than as times.
            default: return raw;
        }
    }

    /// <summary>
    /// TVP_COLMETADATA, optional metadata and the rows, as a DataTable.
    /// </summary>
    private DataTable TableValue()
    {
        var table = new DataTable();
        var columns = new List<TdsParameter>();
        var count = UShort();
        if (count != 0xFFFF)
        {
            for (var i = 0; i < count; i++)
            {
                var column = Column();
                columns.Add(column);
                table.Columns.Add(column.Name == "" ? "Column" + (i + 1) : column.Name, TdsWriter.ClrType(column.Type));
            }
        }
        for (var token = Byte(); token != 0; token = Byte())
        {
            // The optional metadata tokens are skipped and have no effect on the rows.
            if (token == 0x10) { var n = UShort(); Bytes(n * 2); }
            else if (token == 0x11) { var n = UShort(); Bytes(n * 3); }
        }
        for (var token = Byte(); token == 0x01; token = Byte())
        {
            table.Rows.Add(columns.Select(c => Value(c) ?? DBNull.Value).ToArray());
        }
        return table;
    }
}

/// <summary>
/// Writes the tokens of one answer, then sends it in packets.
/// </summary>
public class TdsWriter
{
    private readonly MemoryStream _buffer = new();
    private readonly BinaryWriter _out;

    public TdsWriter()
    {
        _out = new BinaryWriter(_buffer, Encoding.Unicode);
    }

    public void Byte(byte v) => _out.Write(v);
    public void UShort(int v) => _out.Write((ushort)v);
    public void Int(int v) => _out.Write(v);
    public void Long(long v) => _out.Write(v);
    public void Bytes(byte[] v) => _out.Write(v);
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3);
        UShort(3 + 2 * newValue.Length + 2 * oldValue.Length);
        Byte(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void EnvChangeCollation()
    {
        Byte(0xE3);
        UShort(3 + Collation.Length);
        Byte(7);
        Byte((byte)Collation.Length);
        Bytes(Collation);
        Byte(0);
    }

    public void LoginAck(string serverName)
    {
        Byte(0xAD);
        // The interface, TDS version and server version bytes are fixed, whatever version the
        // client asked for in LOGIN7. SQL Server answers with the version it agrees to.
        UShort(1 + 4 + 1 + 2 * serverName.Length + 4);
        Byte(1);
        Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(serverName);
        Bytes(new byte[] { 16, 0, 0x10, 0x00 });
    }

    public void Error(int number, string message, string serverName, byte severity = 16)
    {
        Byte(0xAA);
        UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * serverName.Length + 1 + 4);
        Int(number);
        // The state is always 1, the procedure name empty and the line number 1, where SQL Server
        // reports where the error arose.
        Byte(1);
        Byte(severity);
        UsVarChar(message);
        BVarChar(serverName);
        BVarChar("");
        Int(1);
    }

    public const ushort DoneFinal = 0, DoneMore = 1, DoneError = 2, DoneCount = 0x10;

    public void Done(byte token, ushort status, long rows)
    {
        Byte(token);
        UShort(status);
        // The current-command field has the same fixed value in every DONE, where SQL Server
        // reports each statement's own command.
        UShort(0xC1);
        Long(rows);
    }

    public void ReturnStatus(int value)
    {
        Byte(0x79);
        Int(value);
    }

    /// <summary>
    /// A result set: COLMETADATA and a ROW per row.
    /// </summary>
    public void Table(DataTable table)
    {
        Byte(0x81);
        UShort(table.Columns.Count);
        foreach (DataColumn column in table.Columns)
        {
            Int(0);
            // Every column gets the same fixed flags and user type 0, whatever its nullability,
            // unlike SQL Server's per-column metadata.
            UShort(0x0009);
            TypeInfo(column.DataType, ScaleOf(table, column));
            BVarChar(column.ColumnName);
        }
        foreach (DataRow row in table.Rows)
        {
            Byte(0xD1);
            foreach (DataColumn column in table.Columns) Value(column.DataType, row[column], ScaleOf(table, column));
        }
    }

    private static byte ScaleOf(DataTable table, DataColumn column)
    {
        // The scale is the largest scale among the column's values, not a declared one. Values 1.5
        // and 2.25 give scale 2, so 1.5 is sent as 150.
        if (column.DataType != typeof(decimal)) return 0;
        var scale = 0;
        foreach (DataRow row in table.Rows)
            if (row[column] is decimal d) scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
        return (byte)scale;
    }

    public void TypeInfo(Type type, byte scale)
    {
        // Columns are described by their CLR type, not a declared SQL type. Integers narrower than
        // long go as 4-byte IntN, floats as 8 bytes, decimals with precision 38, DateTime as
        // 8-byte DateTimeN, and everything else as nvarchar(max).
        if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) { Byte(TdsType.IntN); Byte(4); }
        else if (type == typeof(long)) { Byte(TdsType.IntN); Byte(8); }
        else if (type == typeof(bool)) { Byte(TdsType.BitN); Byte(1); }
        else if (type == typeof(double) || type == typeof(float)) { Byte(TdsType.FloatN); Byte(8); }
        else if (type == typeof(decimal)) { Byte(TdsType.DecimalN); Byte(17); Byte(38); Byte(scale); }
        else if (type == typeof(System.DateTime)) { Byte(TdsType.DateTimeN); Byte(8); }
        else if (type == typeof(byte[])) { Byte(TdsType.VarBinary); UShort(0xFFFF); }
        else { Byte(TdsType.NVarChar); UShort(0xFFFF); Bytes(Collation); }
    }

    public void Value(Type type, object value, byte scale)
    {
        var isNull = value == null || value is DBNull;
        if (type == typeof(int) || type == typeof(short) || type == typeof(byte))
        {
            if (isNull) Byte(0); else { Byte(4); Int(Convert.ToInt32(value)); }
        }
        else if (type == typeof(long))
        {
            if (isNull) Byte(0); else { Byte(8); Long(Convert.ToInt64(value)); }
        }
        else if (type == typeof(bool))
        {
            if (isNull) Byte(0); else { Byte(1); Byte((byte)((bool)value ? 1 : 0)); }
        }
        else if (type == typeof(double) || type == typeof(float))
        {
            if (isNull) Byte(0); else { Byte(8); _out.Write(Convert.ToDouble(value)); }
        }
        else if (type == typeof(decimal))
        {
            if (isNull) { Byte(0); return; }
            var d = (decimal)value;
            var unscaled = new System.Numerics.BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, scale));
            var bytes = unscaled.ToByteArray();
            Byte(17);
            Byte((byte)(d < 0 ? 0 : 1));
            Bytes(bytes.Concat(new byte[16]).Take(16).ToArray());
        }
        else if (type == typeof(System.DateTime))
        {
            if (isNull) { Byte(0); return; }
            var t = (System.DateTime)value;
            Byte(8);
            Int((t.Date - new System.DateTime(1900, 1, 1)).Days);
            Int((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
        }
        else
        {
            if (isNull) { Long(-1); return; }
            var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(value is System.DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString());
            Long(bytes.Length);
            if (bytes.Length > 0) { Int(bytes.Length); Bytes(bytes); }
            Int(0);
        }
    }

    /// <summary>
    /// The value of an output parameter.
    /// </summary>
    public void ReturnValue(int ordinal, TdsParameter p)
    {
        var type = p.Value?.GetType() ?? ClrType(p.Type);
        Byte(0xAC);
        UShort(ordinal);
        BVarChar(p.Name);
        Byte(1);
        Int(0);
        UShort(0);
        // The type comes from the value, or from the TDS type sent when the value is null, and the
        // scale is always 4. SQL Server returns the parameter's declared type.
        TypeInfo(type, 4);
        Value(type, p.Value, 4);
    }

    public static Type ClrType(byte tdsType) => tdsType switch
    {
        TdsType.IntN or TdsType.Int4 or TdsType.Int2 or TdsType.Int1 => typeof(int),
        TdsType.Int8 => typeof(long),
        TdsType.BitN or TdsType.Bit => typeof(bool),
        TdsType.DecimalN or TdsType.NumericN => typeof(decimal),
        TdsType.DateTimeN or TdsType.DateTime or TdsType.Date or TdsType.DateTime2 => typeof(System.DateTime),
        TdsType.FloatN or TdsType.Float8 => typeof(double),
        TdsType.VarBinary or TdsType.Binary => typeof(byte[]),
        _ => typeof(string)
    };

    /// <summary>
    /// Sends the tokens as one tabular result, split into packets.
    /// </summary>
    public void Send(NetworkStream stream, int packetSize)
    {
        var data = _buffer.ToArray();
        var offset = 0;
        byte packetId = 1;
        do
        {
            var length = Math.Min(packetSize - 8, data.Length - offset);
            // The SPID and window bytes are always 0, where SQL Server puts the session's SPID.
            var header = new byte[] { 0x04, (byte)(offset + length >= data.Length ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
            stream.Write(header, 0, 8);
            stream.Write(data, offset, length);
            offset += length;
        } while (offset < data.Length);
        _buffer.SetLength(0);
    }
}
