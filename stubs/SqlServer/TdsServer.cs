// Part of the SQL Server stand-in (a stub): the TDS 7.4 messages that SqlClient sends and expects
// for a login without encryption, SQL batches and RPC calls of stored procedures and of sp_executesql.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServer;

public class TdsServer
{
    private const int PacketSize = 4096;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly DateTime Epoch = new(1900, 1, 1);
    private readonly SqliteEngine _engine;
    private TcpListener? _listener;

    public TdsServer(string schema)
    {
        _engine = new SqliteEngine(schema);
    }

    public int Port => ((IPEndPoint)_listener!.LocalEndpoint).Port;

    /// <summary>Listens on localhost; port 0 takes a free one.</summary>
    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    private void Serve(TcpClient client)
    {
        using var stream = client.GetStream();
        try
        {
            while (ReadMessage(stream) is var (type, message))
            {
                var reply = new BinaryWriter(new MemoryStream());
                switch (type)
                {
                    case 0x12: WritePreLogin(reply); break;
                    case 0x10: WriteLoginAck(reply); break;
                    case 0x01: WriteResults(reply, false, () => _engine.Run(Encoding.Unicode.GetString(SkipHeaders(message)), new())); break;
                    case 0x03: WriteResults(reply, true, () => CallProcedure(message)); break;
                    default: WriteDone(reply, 0xFD, 0, 0); break;
                }
                WriteMessage(stream, ((MemoryStream)reply.BaseStream).ToArray());
            }
        }
        catch (IOException) { }
        client.Dispose();
    }

    private static (byte Type, byte[] Message)? ReadMessage(Stream stream)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        byte type;
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8)
                return null;
            type = header[0];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (type, message.ToArray());
    }

    private static void WriteMessage(Stream stream, byte[] message)
    {
        byte packetId = 1;
        for (var offset = 0; offset == 0 || offset < message.Length; offset += PacketSize - 8)
        {
            var length = Math.Min(PacketSize - 8, message.Length - offset);
            var header = new byte[8];
            header[0] = 0x04;
            header[1] = (byte)(offset + length >= message.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(length + 8));
            header[6] = packetId++;
            stream.Write(header);
            stream.Write(message, offset, length);
        }
    }

    private static byte[] SkipHeaders(byte[] message) => message[BitConverter.ToInt32(message, 0)..];

    private static void WritePreLogin(BinaryWriter w)
    {
        // Options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off).
        byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var offset = values.Length * 5 + 1;
        for (byte i = 0; i < values.Length; i++)
        {
            w.Write(i);
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)offset));
            w.Write(BinaryPrimitives.ReverseEndianness((ushort)values[i].Length));
            offset += values[i].Length;
        }
        w.Write((byte)0xFF);
        foreach (var value in values)
            w.Write(value);
    }

    private static void WriteLoginAck(BinaryWriter w)
    {
        var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
        w.Write((byte)1);
        w.Write(BinaryPrimitives.ReverseEndianness(0x74000004));
        w.Write((byte)(name.Length / 2));
        w.Write(name);
        w.Write(new byte[] { 16, 0, 0, 0 });

        w.Write((byte)0xE3);
        w.Write((ushort)(3 + Collation.Length));
        w.Write((byte)7);
        w.Write((byte)Collation.Length);
        w.Write(Collation);
        w.Write((byte)0);

        var size = Encoding.Unicode.GetBytes(PacketSize.ToString());
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + 2 * size.Length));
        w.Write((byte)4);
        foreach (var _ in new[] { "new", "old" })
        {
            w.Write((byte)(size.Length / 2));
            w.Write(size);
        }
        WriteDone(w, 0xFD, 0, 0);
    }

    private List<ResultSet> CallProcedure(byte[] message)
    {
        var r = new BinaryReader(new MemoryStream(SkipHeaders(message)));
        var nameLength = r.ReadUInt16();
        var name = nameLength == 0xFFFF ? r.ReadUInt16().ToString() : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16();
        var parameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        string? statement = null;
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var parameter = ReadBVarChar(r).TrimStart('@');
            r.ReadByte();
            parameters[parameter] = ReadValue(r, ReadTypeInfo(r));
            statement ??= parameters[parameter] as string;
        }
        // Procedure 10 is sp_executesql: a query with parameters, its text the first parameter.
        return name == "10" ? _engine.Run(statement!, parameters) : _engine.CallProcedure(name, parameters);
    }

    private record TypeInfo(byte Type, int Length, byte Scale, List<TypeInfo>? Columns = null);

    private static string ReadBVarChar(BinaryReader r) => Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));

    private static TypeInfo ReadTypeInfo(BinaryReader r)
    {
        var type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMN
                return new TypeInfo(type, r.ReadByte(), 0);
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                var length = r.ReadByte();
                r.ReadByte();
                return new TypeInfo(type, length, r.ReadByte());
            case 0xE7: case 0xA7: // NVARCHAR, VARCHAR
                var maxLength = r.ReadUInt16();
                r.ReadBytes(5);
                return new TypeInfo(type, maxLength, 0);
            case 0xF3: // table-valued parameter
                ReadBVarChar(r); ReadBVarChar(r); ReadBVarChar(r);
                var count = r.ReadUInt16();
                var columns = new List<TypeInfo>();
                for (var i = 0; i < count && count != 0xFFFF; i++)
                {
                    r.ReadUInt32();
                    r.ReadUInt16();
                    columns.Add(ReadTypeInfo(r));
                    ReadBVarChar(r);
                }
                while (r.ReadByte() is var token && token != 0x00)
                    r.ReadBytes(r.ReadUInt16() * 3); // ORDER metadata, not needed
                return new TypeInfo(type, 0, 0, columns);
            default:
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    private static object? ReadValue(BinaryReader r, TypeInfo info)
    {
        if (info.Type == 0xF3)
        {
            var rows = new List<object?[]>();
            while (r.ReadByte() == 0x01)
                rows.Add(info.Columns!.Select(c => ReadValue(r, c)).ToArray());
            return new TableValue(rows);
        }
        if (info.Type is 0xE7 or 0xA7)
        {
            var bytes = info.Length == 0xFFFF ? ReadPlp(r) : r.ReadUInt16() is var n && n == 0xFFFF ? null : r.ReadBytes(n);
            return bytes is null ? null : info.Type == 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
        }
        var length = r.ReadByte();
        if (length == 0)
            return null;
        switch (info.Type)
        {
            case 0x26:
                return length switch { 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            case 0x68:
                return r.ReadByte() != 0;
            case 0x6D:
                return length == 4 ? r.ReadSingle() : r.ReadDouble();
            case 0x6F:
                return length == 4
                    ? Epoch.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                    : Epoch.AddDays(r.ReadInt32()).AddTicks((long)Math.Round(r.ReadUInt32() * TimeSpan.TicksPerSecond / 300.0));
            default:
                var positive = r.ReadByte() == 1;
                var magnitude = r.ReadBytes(length - 1);
                Array.Resize(ref magnitude, 16);
                return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, info.Scale);
        }
    }

    private static byte[]? ReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
            return null;
        var bytes = new MemoryStream();
        while (r.ReadUInt32() is var chunk && chunk > 0)
            bytes.Write(r.ReadBytes((int)chunk));
        return bytes.ToArray();
    }

    private void WriteResults(BinaryWriter w, bool procedure, Func<List<ResultSet>> run)
    {
        List<ResultSet> results;
        try
        {
            lock (_engine)
                results = run();
        }
        catch (Exception ex)
        {
            WriteError(w, ex.Message);
            WriteDone(w, procedure ? (byte)0xFE : (byte)0xFD, 0x02, 0);
            return;
        }
        foreach (var result in results)
        {
            var scales = Enumerable.Range(0, result.Names.Length).Select(i => Scale(result, i)).ToArray();
            WriteColumns(w, result, scales);
            foreach (var row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (var i = 0; i < row.Length; i++)
                    WriteValue(w, result.Types[i], row[i], scales[i]);
            }
            WriteDone(w, procedure ? (byte)0xFF : (byte)0xFD, 0x11, result.Rows.Count);
        }
        if (procedure)
        {
            w.Write((byte)0x79);
            w.Write(0);
        }
        WriteDone(w, procedure ? (byte)0xFE : (byte)0xFD, 0, 0);
    }

    private static void WriteError(BinaryWriter w, string text)
    {
        var message = Encoding.Unicode.GetBytes(text);
        var server = Encoding.Unicode.GetBytes("stand-in");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)(message.Length / 2));
        w.Write(message);
        w.Write((byte)(server.Length / 2));
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
    }

    private static void WriteDone(BinaryWriter w, byte token, ushort status, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(rows);
    }

    private static byte Scale(ResultSet result, int column) => result.Types[column] != "DECIMAL" ? (byte)0
        : result.Rows.Where(r => r[column] is not null).Select(r => (byte)((decimal.GetBits(Convert.ToDecimal(r[column], CultureInfo.InvariantCulture))[3] >> 16) & 0xFF)).DefaultIfEmpty().Max();

    private static void WriteColumns(BinaryWriter w, ResultSet result, byte[] scales)
    {
        w.Write((byte)0x81);
        w.Write((ushort)result.Names.Length);
        for (var i = 0; i < result.Names.Length; i++)
        {
            w.Write(0);
            w.Write((ushort)0x0001); // nullable: every column is announced with a nullable type
            switch (result.Types[i])
            {
                case "INT": w.Write(new byte[] { 0x26, 4 }); break;
                case "BIGINT": w.Write(new byte[] { 0x26, 8 }); break;
                case "BIT": w.Write(new byte[] { 0x68, 1 }); break;
                case "FLOAT": w.Write(new byte[] { 0x6D, 8 }); break;
                case "DATETIME": w.Write(new byte[] { 0x6F, 8 }); break;
                case "DECIMAL": w.Write(new byte[] { 0x6A, 17, 38, scales[i] }); break;
                default:
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(Collation);
                    break;
            }
            w.Write((byte)result.Names[i].Length);
            w.Write(Encoding.Unicode.GetBytes(result.Names[i]));
        }
    }

    private static void WriteValue(BinaryWriter w, string type, object? value, byte scale)
    {
        if (value is null)
        {
            if (type == "NVARCHAR")
                w.Write((ushort)0xFFFF);
            else
                w.Write((byte)0);
            return;
        }
        switch (type)
        {
            case "INT": w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
            case "BIGINT": w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
            case "BIT": w.Write((byte)1); w.Write((byte)(Convert.ToInt64(value) != 0 ? 1 : 0)); break;
            case "FLOAT": w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
            case "DATETIME":
                var date = DateTime.ParseExact((string)value, SqliteEngine.DateFormat, CultureInfo.InvariantCulture);
                var ticks = (uint)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                var days = (date.Date - Epoch).Days;
                if (ticks >= 300u * 86400)
                    (days, ticks) = (days + 1, 0);
                w.Write((byte)8);
                w.Write(days);
                w.Write(ticks);
                break;
            case "DECIMAL":
                var number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                var scaled = decimal.Truncate(Math.Abs(number) * (decimal)Math.Pow(10, scale));
                var bits = decimal.GetBits(scaled);
                w.Write((byte)17);
                w.Write((byte)(number < 0 ? 0 : 1));
                w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                break;
            default:
                var text = Convert.ToString(value, CultureInfo.InvariantCulture)!;
                var bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text[..4000] : text);
                w.Write((ushort)bytes.Length);
                w.Write(bytes);
                break;
        }
    }
}
