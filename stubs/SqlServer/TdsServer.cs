// Part of the SQL Server stand-in (see Program.cs): the TDS protocol, one thread a connection.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServer;

public class TdsServer(TodoDatabase database)
{
    const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
    const int PacketSize = 4096;
    // Latin1_General_CI_AS, the collation sent to the client and given to the Name column.
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private TcpListener? _listener;

    public int Port => ((IPEndPoint)_listener!.LocalEndpoint).Port;

    /// <summary>Listens on 127.0.0.1 at the port (0 takes a free one) and serves each connection on its own thread.</summary>
    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { } // stopped
        }) { IsBackground = true }.Start();
    }

    public void Stop() => _listener?.Stop();

    private void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            try
            {
                while (ReadMessage(stream) is var (type, payload))
                {
                    // Every message type not listed here gets an error, so SQL batches are
                    // refused, while SQL Server runs them.
                    byte[] reply = type switch
                    {
                        PreLogin => PreLoginReply(),
                        Login7 => LoginReply(),
                        Rpc => RpcReply(payload),
                        Attention => Done(0xFD, 0x0020, 0, 0),
                        _ => ErrorReply(0xFD, 40000, "This SQL Server stand-in runs stored procedures only."),
                    };
                    WriteMessage(stream, reply);
                }
            }
            catch (IOException) { } // the client went away
        }
    }

    /// <summary>A whole message from its packets, or null when the client has closed the connection.</summary>
    private static (byte Type, byte[] Payload)? ReadMessage(Stream stream)
    {
        var payload = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadFully(stream, header)) return null;
            int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[length - 8];
            if (!ReadFully(stream, body)) return null;
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return (header[0], payload.ToArray());
        }
    }

    private static bool ReadFully(Stream stream, byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    private static void WriteMessage(Stream stream, byte[] payload)
    {
        byte packetId = 1;
        int offset = 0;
        do
        {
            int chunk = Math.Min(PacketSize - 8, payload.Length - offset);
            bool last = offset + chunk == payload.Length;
            var packet = new byte[chunk + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = packetId++;
            payload.AsSpan(offset, chunk).CopyTo(packet.AsSpan(8));
            stream.Write(packet);
            offset += chunk;
        } while (offset < payload.Length);
        stream.Flush();
    }

    /// <summary>
    /// The reply is the same whatever the client's PRELOGIN asks for, so encryption is never
    /// negotiated, whereas SQL Server can set up TLS when the client requests it.
    /// </summary>
    private static byte[] PreLoginReply()
    {
        // Options VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID and MARS, then 0xFF.
        byte[][] values = [[0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00], [0x02], [0x00], [0, 0, 0, 0], [0x00]];
        var w = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            w.WriteByte((byte)i);
            WriteUInt16BigEndian(w, offset);
            WriteUInt16BigEndian(w, values[i].Length);
            offset += values[i].Length;
        }
        w.WriteByte(0xFF);
        foreach (var value in values) w.Write(value);
        return w.ToArray();
    }

    /// <summary>
    /// The LOGIN7 payload is never read, so any user name and password are accepted, unlike SQL
    /// Server, which checks them.
    /// </summary>
    private static byte[] LoginReply()
    {
        var w = new MemoryStream();
        EnvChange(w, 1, BVarChar("db_ToDoList"), BVarChar("master"));
        EnvChange(w, 7, [(byte)Collation.Length, .. Collation], [0]);
        EnvChange(w, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
        byte[] loginAck = [0x01, 0x74, 0x00, 0x00, 0x04, .. BVarChar("SqlServer stand-in"), 0x0F, 0x00, 0x07, 0xD0];
        w.WriteByte(0xAD);
        WriteUInt16(w, loginAck.Length);
        w.Write(loginAck);
        w.Write(Done(0xFD, 0, 0, 0));
        return w.ToArray();
    }

    private static void EnvChange(MemoryStream w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.WriteByte(0xE3);
        WriteUInt16(w, 1 + newValue.Length + oldValue.Length);
        w.WriteByte(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    private byte[] RpcReply(byte[] payload)
    {
        var r = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
        r.BaseStream.Position = r.ReadUInt32(); // ALL_HEADERS
        int nameLength = r.ReadUInt16();
        // SQL Server also accepts a well-known procedure id in place of a name, such as the one
        // for sp_executesql; here every id ends the call with an error.
        if (nameLength == 0xFFFF)
            return ErrorReply(0xFE, 40000, $"Procedure id {r.ReadUInt16()} is not known to this SQL Server stand-in.");
        string procedure = Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
        r.ReadUInt16(); // option flags
        var parameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)).TrimStart('@');
            r.ReadByte(); // status flags
            // Only INTN and NVARCHAR parameters are read, and any other type ends the call with an
            // error, where SQL Server accepts all its data types.
            byte type = r.ReadByte();
            if (type == 0x26) // INTN
            {
                r.ReadByte();
                int length = r.ReadByte();
                parameters[name] = length == 0 ? null : length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
            }
            else if (type == 0xE7) // NVARCHAR
            {
                bool plp = r.ReadUInt16() == 0xFFFF;
                r.ReadBytes(5); // collation
                parameters[name] = plp ? ReadPlpString(r) : ReadUShortString(r);
            }
            else
                return ErrorReply(0xFE, 40000, $"Parameter @{name} has type 0x{type:X2}, which this SQL Server stand-in does not read.");
        }

        (List<(int Id, string? Name)>? Rows, int Affected) result;
        try
        {
            result = database.Execute(procedure, parameters);
        }
        catch (SqlError e)
        {
            return ErrorReply(0xFE, e.Number, e.Message, procedure);
        }

        var w = new MemoryStream();
        if (result.Rows != null) WriteRows(w, result.Rows);
        w.Write(Done(0xFF, 0x0010, (ushort)(result.Rows != null ? 0xC1 : 0xC3), result.Affected));
        // The return status is always 0, whereas SQL Server sends the value the procedure
        // returned.
        w.WriteByte(0x79); // RETURNSTATUS
        w.Write(BitConverter.GetBytes(0));
        w.Write(Done(0xFE, 0, 0xE0, 0));
        return w.ToArray();
    }

    private static string? ReadUShortString(BinaryReader r)
    {
        int length = r.ReadUInt16();
        return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
    }

    private static string? ReadPlpString(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var bytes = new MemoryStream();
        for (int chunk; (chunk = r.ReadInt32()) != 0;) bytes.Write(r.ReadBytes(chunk));
        return Encoding.Unicode.GetString(bytes.ToArray());
    }

    private static void WriteRows(MemoryStream w, List<(int Id, string? Name)> rows)
    {
        w.WriteByte(0x81); // COLMETADATA
        WriteUInt16(w, 2);
        w.Write(new byte[4]); // user type
        WriteUInt16(w, 0x0010); // identity
        w.WriteByte(0x38); // INT4
        w.Write(BVarChar("Id"));
        w.Write(new byte[4]);
        WriteUInt16(w, 0x0009); // nullable, updatable
        w.WriteByte(0xE7); // NVARCHAR
        WriteUInt16(w, TodoDatabase.NameLength * 2);
        w.Write(Collation);
        w.Write(BVarChar("Name"));
        foreach (var (id, name) in rows)
        {
            w.WriteByte(0xD1); // ROW
            w.Write(BitConverter.GetBytes(id));
            if (name == null)
                WriteUInt16(w, 0xFFFF);
            else
            {
                WriteUInt16(w, name.Length * 2);
                w.Write(Encoding.Unicode.GetBytes(name));
            }
        }
    }

    /// <summary>An ERROR token, then a DONE or DONEPROC token with the error bit.</summary>
    private static byte[] ErrorReply(byte doneToken, int number, string message, string procedure = "")
    {
        var e = new MemoryStream();
        e.Write(BitConverter.GetBytes(number));
        e.WriteByte(1); // state
        e.WriteByte(16); // class
        WriteUInt16(e, message.Length);
        e.Write(Encoding.Unicode.GetBytes(message));
        e.Write(BVarChar("127.0.0.1"));
        e.Write(BVarChar(procedure));
        e.Write(BitConverter.GetBytes(1)); // line
        var w = new MemoryStream();
        w.WriteByte(0xAA);
        WriteUInt16(w, (int)e.Length);
        w.Write(e.ToArray());
        w.Write(Done(doneToken, 0x0002, 0, 0));
        return w.ToArray();
    }

    private static byte[] Done(byte token, ushort status, ushort command, long rowCount)
    {
        var done = new byte[13];
        done[0] = token;
        BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(1), status);
        BinaryPrimitives.WriteUInt16LittleEndian(done.AsSpan(3), command);
        BinaryPrimitives.WriteInt64LittleEndian(done.AsSpan(5), rowCount);
        return done;
    }

    private static byte[] BVarChar(string value) => [(byte)value.Length, .. Encoding.Unicode.GetBytes(value)];

    private static void WriteUInt16(Stream w, int value) => w.Write(BitConverter.GetBytes((ushort)value));

    private static void WriteUInt16BigEndian(Stream w, int value) => w.Write([(byte)(value >> 8), (byte)value]);
}
