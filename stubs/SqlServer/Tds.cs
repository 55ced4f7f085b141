// Stand-in for Microsoft SQL Server (stubs/): speaks enough TDS for Mono's SqlClient on loopback and runs the SQL on SQLite. Not part of the site.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SqlServerStub;

sealed class SqlError : Exception
{
    public readonly int Number;
    public readonly byte Class;
    public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

static class Tds
{
    public const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    public static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

    public static (byte type, byte status, byte[] data)? Read(Stream s)
    {
        var body = new MemoryStream();
        var h = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadExact(s, h, 8)) return null;
            int len = (h[2] << 8) | h[3];
            if (len < 8) throw new IOException("bad TDS packet length");
            var buf = new byte[len - 8];
            if (!ReadExact(s, buf, buf.Length)) return null;
            if (first) { type = h[0]; status = h[1]; }
            body.Write(buf);
            if ((h[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    static bool ReadExact(Stream s, byte[] b, int n)
    {
        for (int off = 0; off < n;)
        {
            int r = s.Read(b, off, n - off);
            if (r <= 0) return false;
            off += r;
        }
        return true;
    }

    public static void Write(Stream s, byte[] data, int packetSize)
    {
        var o = new MemoryStream();
        int max = packetSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            // Every packet carries the fixed SPID 0x33, whatever the session; SQL Server sends
            // each session's own SPID.
            o.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, id++, 0 });
            o.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        o.WriteTo(s);
        s.Flush();
    }

    public static string FormatDate(DateTime d) => d.ToString(DateFormat, CultureInfo.InvariantCulture);

    public static DateTime FromSqlDateTime(int days, uint ticks) =>
        Base1900.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));

    public static (int days, uint ticks) ToSqlDateTime(DateTime d)
    {
        int days = (int)(d.Date - Base1900).TotalDays;
        uint ticks = (uint)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
        if (ticks >= 25920000) { days++; ticks -= 25920000; }
        return (days, ticks);
    }
}

sealed class TdsWriter
{
    readonly MemoryStream ms = new MemoryStream();
    public byte[] ToArray() => ms.ToArray();
    public void Append(TdsWriter other) => other.ms.WriteTo(ms);
    public void B(byte b) => ms.WriteByte(b);
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void U16(int v) { B((byte)v); B((byte)(v >> 8)); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Bytes(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Bytes(b); }
    public void BVarChar(string s) { B((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        B(0xE3); U16(3 + 2 * (newValue.Length + oldValue.Length)); B(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void CollationEnvChange()
    {
        B(0xE3); U16(3 + Tds.Collation.Length); B(7); B((byte)Tds.Collation.Length); Bytes(Tds.Collation); B(0);
    }

    public void Message(bool error, int number, byte cls, string text)
    {
        const string server = "SqlServerStub";
        if (text.Length > 4000) text = text.Substring(0, 4000);
        B(error ? (byte)0xAA : (byte)0xAB);
        U16(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        I32(number); B(1); B(cls); UsVarChar(text); BVarChar(server); BVarChar(""); I32(1);
    }

    public void Error(SqlError e) => Message(true, e.Number, e.Class, e.Message);

    public void Done(byte token, ushort status, ushort curCmd, long count) { B(token); U16(status); U16(curCmd); I64(count); }

    public void Plp(byte[] data)
    {
        if (data == null) { I64(-1); return; }
        I64(data.Length);
        if (data.Length > 0) { I32(data.Length); Bytes(data); }
        I32(0);
    }
}

sealed class TdsReader
{
    readonly byte[] d;
    int p;
    public TdsReader(byte[] data, int offset) { d = data; p = offset; }
    public bool More => p < d.Length;
    public byte Peek => d[p];
    public byte B() => d[p++];
    public int U16() { int v = d[p] | (d[p + 1] << 8); p += 2; return v; }
    public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(p)); p += 4; return v; }
    public long I64() { long v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(p)); p += 8; return v; }
    public byte[] Bytes(int n) { var r = d.AsSpan(p, n).ToArray(); p += n; return r; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

    public static int AllHeadersLength(byte[] data)
    {
        if (data.Length < 4) return 0;
        int n = BinaryPrimitives.ReadInt32LittleEndian(data);
        return n >= 4 && n <= data.Length ? n : 0;
    }

    byte[] ReadPlp()
    {
        ulong total = (ulong)I64();
        if (total == ulong.MaxValue) return null;
        var o = new MemoryStream();
        for (int chunk; (chunk = I32()) != 0;) o.Write(Bytes(chunk));
        return o.ToArray();
    }

    // One RPC parameter value (TYPE_INFO + value) of the types that the site's DbTypes send (Int32, Int64, Boolean, DateTime, String), as a value SQLite can bind: long, string or null.
    public object ReadValue()
    {
        byte type = B();
        switch (type)
        {
            case 0x26: // INTN
            {
                B(); int len = B();
                if (len == 0) return null;
                var v = Bytes(len);
                return len switch { 1 => (long)v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) };
            }
            case 0x68: { B(); int len = B(); return len == 0 ? null : (object)(Bytes(len)[0] != 0 ? 1L : 0L); } // BITN
            case 0x6F: // DATETIMEN
            {
                B(); int len = B();
                if (len == 0) return null;
                var v = Bytes(len);
                return Tds.FormatDate(Tds.FromSqlDateTime(BitConverter.ToInt32(v), BitConverter.ToUInt32(v, 4)));
            }
            case 0xE7: // NVARCHAR
            {
                int max = U16();
                Bytes(5);
                if (max == 0xFFFF) { var plp = ReadPlp(); return plp == null ? null : Encoding.Unicode.GetString(plp); }
                int len = U16();
                return len == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(len));
            }
            default:
                throw new SqlError(8009, $"The incoming TDS RPC protocol stream uses a parameter type (0x{type:X2}) that the stub does not support.");
        }
    }
}
