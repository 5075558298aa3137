// SQL Server stand-in (a stand-in for a server this machine lacks): one client connection: packets, PRELOGIN, LOGIN7, batches, RPCs, transactions, attention, bulk load.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsConnection
{
    static readonly string[] ProcNames = { null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
        "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute",
        "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly IEngine engine;
    readonly int spid;
    public readonly TdsWriter Out = new();
    int packetSize = 4096;
    byte packetId;
    volatile ISession session;
    string user, loginDatabase;
    public volatile bool Attention;

    public TdsConnection(TcpClient client, IEngine engine, int spid)
    {
        this.client = client; this.engine = engine; this.spid = spid;
        client.NoDelay = true; net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            var m = ReadMessage();
            if (m.Type != 0x12) return;
            PreLogin();
            m = ReadMessage();
            if (m.Type != 0x10 || !Login(m.Data)) return;
            var queue = new BlockingCollection<(int Type, int Status, byte[] Data)>();
            var worker = new Thread(() => Work(queue)) { IsBackground = true };
            worker.Start();
            // This thread only reads, so that an attention can cancel a request that is still running.
            for (m = ReadMessage(); m.Type >= 0; m = ReadMessage())
            {
                if (m.Type == 0x06) { Attention = true; try { session?.Cancel(); } catch { } }
                queue.Add(m);
            }
            queue.CompleteAdding();
            try { session?.Cancel(); } catch { }    // the client went away: stop what still runs for it
            worker.Join();
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException or InvalidOperationException) { }
        finally
        {
            try { session?.Dispose(); } catch { }
            client.Close();
        }
    }

    void Work(BlockingCollection<(int Type, int Status, byte[] Data)> queue)
    {
        try
        {
            foreach (var (type, status, data) in queue.GetConsumingEnumerable())
            {
                if (type == 0x06) { Attention = false; new TdsSink(this).Finish(0x20); continue; }
                if (Attention) continue;            // cancelled before it started
                var sink = new TdsSink(this);
                long count = -1;
                try
                {
                    if ((status & 0x08) != 0) Reset();   // RESETCONNECTION: a pooled connection taken again
                    count = Handle(type, data, sink);
                }
                catch (Exception ex) when (ex is not IOException and not SocketException) { sink.Fail(ex); }
                sink.Finish(0, sink.HadError ? -1 : count);
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException) { }
        finally { client.Close(); }
    }

    // ---- packets ----
    (int Type, int Status, byte[] Data) ReadMessage()
    {
        var h = new byte[8];
        var body = new MemoryStream();
        int type = -1, status = 0;
        while (true)
        {
            if (!ReadFull(h)) return (-1, 0, null);
            if (type < 0) { type = h[0]; status = h[1]; }
            var part = new byte[(h[2] << 8 | h[3]) - 8];
            if (!ReadFull(part)) return (-1, 0, null);
            body.Write(part);
            if ((h[1] & 0x01) != 0) return (type, status, body.ToArray());
        }
    }

    bool ReadFull(byte[] b)
    {
        for (int got = 0, n; got < b.Length; got += n)
            if ((n = net.Read(b, got, b.Length - got)) <= 0) return false;
        return true;
    }

    /// <summary>Sends what Out holds in packets of the negotiated size; the last one gets EOM when final.</summary>
    public void FlushPackets(bool final)
    {
        int max = packetSize - 8, off = 0;
        while (Out.Len - off > max || final && off < Out.Len)
        {
            int n = Math.Min(max, Out.Len - off);
            bool last = final && off + n == Out.Len;
            var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
            p[4] = (byte)(spid >> 8); p[5] = (byte)spid; p[6] = ++packetId;
            Array.Copy(Out.Buf, off, p, 8, n);
            net.Write(p);
            off += n;
        }
        Array.Copy(Out.Buf, off, Out.Buf, 0, Out.Len - off);
        Out.Len -= off;
    }

    // ---- handshake ----
    void PreLogin()
    {
        // options VERSION, ENCRYPTION, INSTOPT, THREADID, MARS: token, offset and length (big-endian), then 0xFF and the data
        byte[][] values = { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, BitConverter.GetBytes(spid), new byte[] { 0 } };
        // The ENCRYPTION byte 2 says encryption is not supported, and MARS 0 says it is off,
        // whatever the client sent. SQL Server can encrypt, so a client that requires encryption
        // gives up after this answer.
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            Out.U8(i); Out.U8(offset >> 8); Out.U8(offset); Out.U8(0); Out.U8(values[i].Length);
            offset += values[i].Length;
        }
        Out.U8(0xFF);
        foreach (var v in values) Out.Bytes(v);
        FlushPackets(true);
    }

    bool Login(byte[] d)
    {
        string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        int requested = BitConverter.ToInt32(d, 8);
        // Only the user name and database are read from LOGIN7. No password is read or passed on,
        // so none is checked, unlike SQL Server, which authenticates the login.
        user = Str(40); loginDatabase = Str(68);
        try { session = engine.Open(loginDatabase, user, spid); }
        catch (Exception ex)
        {
            var sink = new TdsSink(this);
            if (ex is SqlError e) sink.Error(e.Number, e.Severity, e.Message);
            else sink.Error(18456, 14, $"Login failed for user '{user}'. {ex.Message}");
            sink.Finish();
            return false;
        }
        int size = requested == 0 ? 4096 : Math.Clamp(requested, 512, 32767);
        Out.EnvChange(1, session.Database, "master");
        Out.EnvChange(7, TdsWriter.Collation, Array.Empty<byte>());
        Out.EnvChange(2, "us_english", "");
        Out.U8(0xAD); int at = Out.Len; Out.U16(0);
        // LOGINACK always names TDS 7.4, whatever version the client's LOGIN7 asked for, while SQL
        // Server answers with the version it agreed to.
        Out.U8(1); Out.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); Out.BVarChar("Microsoft SQL Server"); Out.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
        Out.Patch16(at, Out.Len - at - 2);
        Out.EnvChange(4, size.ToString(), "4096");
        Out.Done(TdsSink.DONE, 0, 0, 0);
        FlushPackets(true);
        packetSize = size;
        return true;
    }

    /// <summary>sp_reset_connection: a fresh session on the login's database (as SQL Server resets state, with no ENVCHANGE).</summary>
    void Reset()
    {
        try { session?.Dispose(); } catch { }
        session = null;
        try { session = engine.Open(loginDatabase, user, spid); }
        catch (SqlError) { session = engine.Open("master", user, spid); }
    }

    // ---- requests ----
    long Handle(int type, byte[] data, TdsSink sink)
    {
        var r = new TdsReader(data);
        switch (type)
        {
            case 0x01:  // SQL batch
                r.SkipAllHeaders();
                Guard(() => session.ExecuteBatch(r.Ucs2((data.Length - r.Pos) / 2), sink), sink);
                return -1;
            case 0x03: Rpc(r, sink); return -1;
            case 0x0E: Transaction(r, sink); return -1;
            case 0x07: return BulkLoad(r, sink);
            default: throw new SqlError(8016, $"The SQL Server stand-in does not handle TDS message type 0x{type:X2}.");
        }
    }

    static void Guard(Action a, TdsSink sink)
    {
        try { a(); }
        catch (Exception ex) when (ex is not IOException and not SocketException) { sink.Fail(ex); }
    }

    void Rpc(TdsReader r, TdsSink sink)
    {
        r.SkipAllHeaders();
        while (r.More)
        {
            int n = r.U16();
            string name = n != 0xFFFF ? r.Ucs2(n) : r.U16() is var id && id < ProcNames.Length && ProcNames[id] != null ? ProcNames[id] : $"proc#{id}";
            // These flags, such as the one asking to leave out metadata, are read and ignored
            // here, while SQL Server honours them.
            r.U16();    // option flags
            var ps = new List<RpcParam>();
            bool sep = false;
            while (r.More && !sep)
            {
                if (r.Peek() is 0xFF or 0xFE) { r.U8(); sep = true; }   // batch flag: another RPC follows
                else ps.Add(r.Param());
            }
            sink.InRpc = true; sink.RpcParams = ps;
            if (name.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase)) Reset();
            else Guard(() => session.ExecuteRpc(name, ps, sink), sink);
            sink.EndRpc();
        }
    }

    void Transaction(TdsReader r, TdsSink sink)
    {
        r.SkipAllHeaders();
        int kind = r.U16();
        string name = "";
        string Name() => r.More ? r.Ucs2(r.U8() / 2) : "";    // transaction names go by byte count here
        switch (kind)
        {
            // The isolation-level byte is skipped and the transaction name is read but not used,
            // while SQL Server begins the transaction at the requested isolation level.
            case 5: r.U8(); name = Name(); Guard(() => session.BeginTransaction(sink), sink); break;
            case 7:
            case 8:
                name = Name();
                bool begin = r.More && (r.U8() & 1) != 0;
                if (kind == 7) Guard(() => session.CommitTransaction(sink), sink);
                else if (name.Length > 0) Guard(() => session.ExecuteBatch($"ROLLBACK TRANSACTION [{name}]", sink), sink);
                else Guard(() => session.RollbackTransaction(sink), sink);
                if (begin) Guard(() => session.BeginTransaction(sink), sink);
                break;
            case 9: name = Name(); Guard(() => session.ExecuteBatch($"SAVE TRANSACTION [{name}]", sink), sink); break;
            default: sink.Error(8501, 16, "Distributed transactions are not supported by the SQL Server stand-in."); break;
        }
    }

    long BulkLoad(TdsReader r, TdsSink sink)
    {
        var cols = new List<Column>(); var types = new List<TdsType>(); var rows = new List<object[]>();
        while (r.More)
        {
            int token = r.U8();
            if (token == 0x81)
            {
                int n = r.U16();
                for (int i = 0; i < n; i++)
                {
                    r.I32(); int flags = r.U16(); var t = r.TypeInfo();
                    types.Add(t); cols.Add(new Column(r.BVarChar(), TdsReader.ToSqlType(t)) { Nullable = (flags & 1) != 0 });
                }
            }
            else if (token == 0xD1)
            {
                var row = new object[types.Count];
                for (int i = 0; i < row.Length; i++) row[i] = r.Value(types[i]);
                rows.Add(row);
            }
            else if (token == 0xFD) break;
            else throw new SqlError(4804, $"The bulk load stream holds token 0x{token:X2}, which the SQL Server stand-in does not read.");
        }
        Guard(() => session.BulkLoad(cols, rows, sink), sink);
        return rows.Count;
    }
}
