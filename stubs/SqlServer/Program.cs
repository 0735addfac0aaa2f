// Stand-in for SQL Server, which can't be had where EMSLog is built and tested here: a small
// server that speaks TDS 7.4 to System.Data.SqlClient on 127.0.0.1:1433 and keeps each database
// in a SQLite file DATA_DIR/NAME.db. It first runs each script named on its command line (batches
// split at go lines), then serves until stopped.
// Usage: dotnet SqlServer.dll DATA_DIR [SCRIPT.sql ...]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer;

static class Program
{
    static int Main(string[] args)
    {
        string dataDir = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(dataDir);
        foreach (string script in args.Skip(1))
        {
            using var session = new Session(dataDir);
            foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*go\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                try
                {
                    session.Run(batch, []);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"{script}: {e.Message}");
                    return 1;
                }
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433, data in " + dataDir);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Connection(client, dataDir).Serve()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client's TDS connection.</summary>
sealed class Connection(TcpClient client, string dataDir)
{
    readonly NetworkStream net = client.GetStream();
    Session? session;
    string loginDatabase = "";
    int packetSize = 4096;

    public void Serve()
    {
        try
        {
            while (true)
            {
                byte[] header = new byte[8];
                net.ReadExactly(header);
                byte type = header[0];
                bool reset = (header[1] & 0x08) != 0;
                var payload = new MemoryStream();
                while (true)
                {
                    byte[] part = new byte[(header[2] << 8 | header[3]) - 8];
                    net.ReadExactly(part);
                    payload.Write(part);
                    if ((header[1] & 0x01) != 0)
                        break;
                    net.ReadExactly(header);
                }
                // SQL Server's reset of a pooled connection also clears session options and
                // temporary objects; this stub only ends an open transaction without committing it
                // and returns to the login database.
                if (reset && session != null)
                {
                    // A pooled connection handed out again: back to the state of a new login.
                    if (session.TransactionId != 0)
                        session.End(false);
                    session.Use(loginDatabase);
                }
                var reply = new Tds();
                if (!Answer(type, payload.ToArray(), reply))
                    return;
                Send(reply.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException) { }
        finally
        {
            session?.Dispose();
            client.Dispose();
        }
    }

    /// <summary>Writes the reply to one client message; false to close the connection.</summary>
    bool Answer(byte type, byte[] data, Tds reply)
    {
        switch (type)
        {
            case 0x12: // PRELOGIN: version, no encryption, no instance, no thread id, no MARS
                reply.Bytes(0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF);
                reply.Bytes(15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0);
                return true;
            case 0x10: // LOGIN7
                packetSize = Math.Clamp(BitConverter.ToInt32(data, 8), 512, 32767);
                // Only the packet size and database are read from the login; the user name and
                // password are never checked, whereas SQL Server refuses a login with wrong
                // credentials.
                loginDatabase = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
                session = new Session(dataDir);
                try
                {
                    session.Use(loginDatabase);
                }
                catch (Exception e)
                {
                    reply.Error(4060, $"Cannot open database \"{loginDatabase}\" requested by the login. The login failed. {e.Message}");
                    Send(reply.ToArray());
                    return false;
                }
                string program = "SQL Server stand-in";
                reply.Bytes(0xAD).UInt16(10 + program.Length * 2).Bytes(1, 0x74, 0, 0, 4).BVarChar(program).Bytes(15, 0, 0x07, 0xD0);
                reply.Done(0, 0, 0);
                return true;
            case 0x01: // SQL batch, after ALL_HEADERS
                if (session == null)
                    return false;
                int headers = BitConverter.ToInt32(data, 0);
                var results = new List<Result>();
                string? error = null;
                try
                {
                    session.Run(Encoding.Unicode.GetString(data, headers, data.Length - headers), results);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                for (int i = 0; i < results.Count; i++)
                    reply.Result(results[i], more: error != null || i < results.Count - 1);
                if (error != null)
                    reply.Error(50000, error);
                else if (results.Count == 0)
                    reply.Done(0, 0, 0);
                return true;
            case 0x0E: // transaction manager request: 5 begin, 7 commit, 8 rollback
                if (session == null)
                    return false;
                int request = BitConverter.ToUInt16(data, BitConverter.ToInt32(data, 0));
                try
                {
                    if (request == 5)
                        reply.EnvChange(8, BitConverter.GetBytes(session.Begin()), []);
                    else if (request is 7 or 8)
                        reply.EnvChange((byte)(request == 7 ? 9 : 10), [], BitConverter.GetBytes(session.End(request == 7)));
                    else
                        throw new Exception($"Transaction request {request} is not supported.");
                    reply.Done(0, 0, 0);
                }
                catch (Exception e)
                {
                    reply.Error(50000, e.Message);
                }
                return true;
            // Other packet types, such as the RPC requests SqlClient sends for parameterized
            // commands or an attention to cancel, close the connection here, while SQL Server
            // serves them.
            default:
                return false;
        }
    }

    /// <summary>Sends a reply in packets of the size that the login asked for.</summary>
    void Send(byte[] data)
    {
        int chunk = packetSize - 8, offset = 0;
        byte id = 1;
        do
        {
            int length = Math.Min(chunk, data.Length - offset);
            bool last = offset + length == data.Length;
            net.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0]);
            net.Write(data, offset, length);
            offset += length;
        } while (offset < data.Length);
    }
}

/// <summary>TDS tokens, written little-endian.</summary>
sealed class Tds
{
    readonly MemoryStream stream = new();

    public byte[] ToArray() => stream.ToArray();

    public Tds Bytes(params byte[] bytes) { stream.Write(bytes); return this; }
    public Tds UInt16(int value) => Bytes(BitConverter.GetBytes((ushort)value));
    public Tds Int32(int value) => Bytes(BitConverter.GetBytes(value));
    public Tds BVarChar(string text) => Bytes((byte)text.Length).Bytes(Encoding.Unicode.GetBytes(text));

    public Tds Done(int status, int command, long rows) =>
        Bytes(0xFD).UInt16(status).UInt16(command).Bytes(BitConverter.GetBytes(rows));

    public Tds Error(int number, string message)
    {
        string server = "127.0.0.1";
        Bytes(0xAA).UInt16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        Int32(number).Bytes(1, 16).UInt16(message.Length).Bytes(Encoding.Unicode.GetBytes(message));
        BVarChar(server).BVarChar("").Int32(1);
        return Done(0x0002, 0, 0);
    }

    public Tds EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Bytes(0xE3).UInt16(3 + newValue.Length + oldValue.Length).Bytes(type)
            .Bytes((byte)newValue.Length).Bytes(newValue).Bytes((byte)oldValue.Length).Bytes(oldValue);

    public void Result(Result result, bool more)
    {
        int status = more ? 0x0001 : 0;
        if (result.Names == null)
        {
            if (result.Affected >= 0)
                Done(status | 0x0010, 0, result.Affected);
            else
                Done(status, 0, 0);
            return;
        }
        Bytes(0x81).UInt16(result.Names.Length);
        for (int i = 0; i < result.Names.Length; i++)
        {
            // Every column is described as nullable and text as nvarchar(4000) with one fixed
            // collation, whatever the data; SQL Server reports each column's declared type and
            // nullability.
            Int32(0).UInt16(0x0001); // user type; flags: nullable
            switch (result.Types[i])
            {
                case 'i': Bytes(0x26, 4); break;
                case 'l': Bytes(0x26, 8); break;
                case 'f': Bytes(0x6D, 8); break;
                case 'd': Bytes(0x6F, 8); break;
                default: Bytes(0xE7).UInt16(8000).Bytes(0x09, 0x04, 0xD0, 0x00, 0x34); break;
            }
            BVarChar(result.Names[i]);
        }
        foreach (var row in result.Rows)
        {
            Bytes(0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                switch (row[i])
                {
                    case null: Bytes(result.Types[i] == 's' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 }); break;
                    case int v: Bytes(4).Int32(v); break;
                    case long v: Bytes(8).Bytes(BitConverter.GetBytes(v)); break;
                    case double v: Bytes(8).Bytes(BitConverter.GetBytes(v)); break;
                    case DateTime v:
                        Bytes(8).Int32((v.Date - new DateTime(1900, 1, 1)).Days);
                        Bytes(BitConverter.GetBytes((uint)Math.Round(v.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    default:
                        byte[] text = Encoding.Unicode.GetBytes((string)row[i]!);
                        UInt16(text.Length).Bytes(text);
                        break;
                }
            }
        }
        Done(status | 0x0010, 0xC1, result.Rows.Count);
    }
}
