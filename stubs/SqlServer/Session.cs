// Stand-in for Microsoft SQL Server (stubs/): speaks enough TDS for Mono's SqlClient on loopback and runs the SQL on SQLite. Not part of the site.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub;

sealed class Session
{
    static readonly string[] WellKnownProcs = { "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
        "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute",
        "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };

    readonly TcpClient client;
    readonly string dataDir;
    Engine engine;
    string loginDb;
    int packetSize = 4096;

    public Session(TcpClient client, string dataDir) { this.client = client; this.dataDir = dataDir; }

    public void Run()
    {
        try
        {
            using (client)
            {
                var s = client.GetStream();
                while (Tds.Read(s) is { } message)
                {
                    var (type, status, data) = message;
                    var w = new TdsWriter();
                    int nextPacketSize = packetSize;
                    bool close = false;
                    try
                    {
                        switch (type)
                        {
                            case 0x12: Prelogin(w); break;
                            case 0x10: close = !Login(data, w, ref nextPacketSize); break;
                            case 0x06:
                                if (Program.Log) Console.Error.WriteLine("attention");
                                w.Done(0xFD, Tds.DoneAttn, 0, 0);
                                break;
                            case 0x01:
                            case 0x03:
                                if (engine == null) throw new SqlError(18456, "Login failed: no LOGIN7 before the first request.", 14);
                                if ((status & 0x18) != 0 && Program.Log) Console.Error.WriteLine("reset connection");
                                // On a reset only the login database is reopened, and only if the
                                // session moved away from it; SQL Server also resets the rest of
                                // the session state.
                                if ((status & 0x18) != 0 && engine.Database != loginDb) engine.Open(loginDb);
                                if (type == 1) engine.Run(Encoding.Unicode.GetString(data, TdsReader.AllHeadersLength(data), data.Length - TdsReader.AllHeadersLength(data)), null, w, false, false);
                                else Rpc(data, w);
                                break;
                            default: throw new SqlError(40000, $"The stub does not support TDS message type {type} (transaction manager requests, bulk load, ...).");
                        }
                    }
                    catch (Exception e)
                    {
                        if (e is not SqlError) Console.Error.WriteLine("SqlServerStub: " + e);
                        w = new TdsWriter();
                        w.Error(e as SqlError ?? new SqlError(50000, e.Message));
                        w.Done(type == 3 ? (byte)0xFE : (byte)0xFD, Tds.DoneError, 0, 0);
                        close |= engine == null;
                    }
                    Tds.Write(s, w.ToArray(), packetSize);
                    packetSize = nextPacketSize;
                    if (close) break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("SqlServerStub: connection failed: " + e); }
        finally { engine?.Dispose(); }
    }

    static void Prelogin(TdsWriter w)
    {
        // Answers that encryption is not supported, so the login packet and all later traffic
        // travel as plain text; SQL Server supports encryption.
        var options = new (byte token, byte[] value)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), // VERSION 15.0.2000
            (1, new byte[] { 2 }),                        // ENCRYPTION = ENCRYPT_NOT_SUP
            (2, new byte[] { 0 }),                        // INSTOPT
            (4, new byte[] { 0 }),                        // MARS off
        };
        int offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            w.B(token); w.B((byte)(offset >> 8)); w.B((byte)offset); w.B(0); w.B((byte)value.Length);
            offset += value.Length;
        }
        w.B(0xFF);
        foreach (var (_, value) in options) w.Bytes(value);
    }

    /// <summary>
    /// The login name and password are never read, so any login succeeds if the database exists;
    /// SQL Server authenticates the login first.
    /// </summary>
    bool Login(byte[] d, TdsWriter w, ref int nextPacketSize)
    {
        int U16(int o) => d[o] | (d[o + 1] << 8);
        string requested = Encoding.Unicode.GetString(d, U16(68), U16(70) * 2);
        string db = string.IsNullOrEmpty(requested) ? "master" : Engine.FindDatabase(dataDir, requested);
        if (db == null)
        {
            w.Message(true, 4060, 11, $"Cannot open database \"{requested}\" requested by the login. The login failed.");
            w.Done(0xFD, Tds.DoneError, 0, 0);
            return false;
        }
        engine = new Engine(dataDir);
        engine.Open(db);
        loginDb = db;
        int size = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        size = size == 0 ? 4096 : Math.Clamp(size, 512, 32767);
        if (Program.Log) Console.Error.WriteLine($"login: TDS 0x{BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(4)):X8}, database '{db}', packet size {size}, feature extension {(d[27] & 0x10) != 0}");

        w.EnvChange(1, db, "master");
        w.Message(false, 5701, 0, $"Changed database context to '{db}'.");
        w.CollationEnvChange();
        const string prog = "Microsoft SQL Server";
        w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4);
        w.B(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(prog); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.EnvChange(4, size.ToString(), "4096");
        if ((d[27] & 0x10) != 0) { w.B(0xAE); w.B(0xFF); } // FEATUREEXTACK: acknowledges no feature
        w.Done(0xFD, 0, 0, 0);
        nextPacketSize = size;
        return true;
    }

    void Rpc(byte[] d, TdsWriter w)
    {
        var r = new TdsReader(d, TdsReader.AllHeadersLength(d));
        while (r.More)
        {
            int nameLength = r.U16();
            string proc = nameLength == 0xFFFF ? (r.U16() is var id && id < WellKnownProcs.Length ? WellKnownProcs[id] : "#" + id) : r.Chars(nameLength);
            r.U16();
            var ps = new List<(string name, byte status, object value)>();
            while (r.More && r.Peek != 0x80 && r.Peek != 0xFE && r.Peek != 0xFF)
            {
                string name = r.Chars(r.B());
                byte status = r.B();
                ps.Add((name, status, r.ReadValue()));
            }
            bool more = r.More;
            if (more) r.B();
            ushort moreFlag = more ? Tds.DoneMore : (ushort)0;

            string bare = proc.Replace("[", "").Replace("]", "").ToLowerInvariant();
            // Only sp_executesql is run; SQL Server would also run sp_prepare, sp_execute and the
            // cursor procedures, which here get error 2812.
            if (bare != "sp_executesql" && bare != "sys.sp_executesql" && bare != "dbo.sp_executesql")
            {
                w.Error(new SqlError(2812, $"Could not find stored procedure '{proc}'."));
                w.Done(0xFE, (ushort)(Tds.DoneError | moreFlag), 0, 0);
                continue;
            }
            string sql = ps.Count > 0 ? ps[0].value as string : null;
            string defs = ps.Count > 1 ? ps[1].value as string ?? "" : "";
            var prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            SqlError error = sql == null ? new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.") : null;
            for (int i = 2; i < ps.Count; i++)
            {
                var (name, status, value) = ps[i];
                if (!name.StartsWith('@')) name = "@" + name;
                if ((status & 2) != 0 && error == null) // fDefaultValue: the client had no value (a C# null)
                {
                    string query = "(" + defs + ")" + sql;
                    error = new SqlError(8178, $"The parameterized query '{(query.Length > 100 ? query.Substring(0, 100) : query)}' expects the parameter '{name}', which was not supplied.");
                }
                prms[name] = value;
            }
            if (error != null)
            {
                w.Error(error);
                w.Done(0xFE, (ushort)(Tds.DoneError | moreFlag), 0, 0);
                continue;
            }
            engine.Run(sql, prms, w, true, more);
        }
    }
}
