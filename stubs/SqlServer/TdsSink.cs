// SQL Server stand-in (a stand-in for a server this machine lacks): turns the engine's IResultSink calls into TDS response tokens.
namespace SqlServerStandIn;

public sealed class TdsSink : IResultSink
{
    const int More = 0x01, Error_ = 0x02, Count = 0x10;
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;

    readonly TdsConnection conn;
    readonly TdsWriter w;
    IReadOnlyList<Column> cols;
    bool pending, error;                       // a DONE waits until we know whether more follows
    int pendToken, pendStatus, pendCmd; long pendCount;
    int? returnStatus;
    readonly List<(string Name, SqlType Type, object Value)> returnValues = new();
    public bool InRpc, HadError;
    public IList<RpcParam> RpcParams;

    public TdsSink(TdsConnection conn) { this.conn = conn; w = conn.Out; }

    void SendPendingDone()
    {
        if (pending) { w.Done(pendToken, pendStatus | More, pendCmd, pendCount); pending = false; }
    }
    void SetDone(int token, int status, int cmd, long count)
    {
        SendPendingDone();
        if (error) status |= Error_;
        error = false;
        pending = true; pendToken = token; pendStatus = status; pendCmd = cmd; pendCount = count;
    }
    int StatementDone => InRpc ? DONEINPROC : DONE;

    public void BeginResult(IReadOnlyList<Column> columns) { SendPendingDone(); cols = columns; w.ColMetaData(columns); }
    public void Row(object[] values)
    {
        if (conn.Attention) return;
        SendPendingDone();
        int at = w.Len;
        try { w.Row(cols, values); } catch { w.Len = at; throw; }
        conn.FlushPackets(false);
    }
    public void EndResult(long rowCount) => SetDone(StatementDone, rowCount >= 0 ? Count : 0, 0xC1, Math.Max(rowCount, 0));
    public void Done(long count) => SetDone(StatementDone, count >= 0 ? Count : 0, count >= 0 ? 0xC3 : 0, Math.Max(count, 0));
    public void Error(int number, byte severity, string message) { SendPendingDone(); w.Message(true, number, severity, message); error = HadError = true; }
    public void Info(string message) { SendPendingDone(); w.Message(false, 0, 0, message); }
    public void ReturnStatus(int status)
    {
        if (InRpc) { returnStatus = status; return; }
        SendPendingDone(); w.U8(0x79); w.I32(status);
    }
    public void ReturnValue(string name, SqlType type, object value) => returnValues.Add((name, type, value));
    public void DatabaseChanged(string newDatabase, string oldDatabase) { SendPendingDone(); w.EnvChange(1, newDatabase, oldDatabase); }
    public void TransactionBegun(long id) { SendPendingDone(); w.EnvChange(8, BitConverter.GetBytes(id), Array.Empty<byte>()); }
    public void TransactionEnded(long id, bool committed) { SendPendingDone(); w.EnvChange(committed ? 9 : 10, Array.Empty<byte>(), BitConverter.GetBytes(id)); }

    /// <summary>An exception out of the engine: an ERROR token, the connection carries on.</summary>
    public void Fail(Exception ex)
    {
        if (ex is SqlError e) Error(e.Number, e.Severity, e.Message);
        else Error(50000, 16, ex.Message);
    }

    /// <summary>Ends one RPC: RETURNSTATUS, RETURNVALUEs, DONEPROC.</summary>
    public void EndRpc()
    {
        SendPendingDone();
        if (returnStatus != null) { w.U8(0x79); w.I32(returnStatus.Value); }
        foreach (var (name, type, value) in returnValues)
        {
            int ord = 0;
            while (RpcParams != null && ord < RpcParams.Count - 1 && !SameName(RpcParams[ord].Name, name)) ord++;
            w.ReturnValue(ord, name ?? "", type, value);
        }
        returnStatus = null; returnValues.Clear();
        SetDone(DONEPROC, 0, 0xE0, 0);
    }

    static bool SameName(string a, string b) => string.Equals(a?.TrimStart('@'), b?.TrimStart('@'), StringComparison.OrdinalIgnoreCase);

    /// <summary>Ends the response: the last DONE goes out without MORE (plus ATTN when asked), then the packets.</summary>
    public void Finish(int extraStatus = 0, long count = -1)
    {
        if (!pending || error || count >= 0) SetDone(DONE, count >= 0 ? Count : 0, 0, Math.Max(count, 0));
        w.Done(pendToken, pendStatus | extraStatus, pendCmd, pendCount);
        pending = false;
        conn.FlushPackets(true);
    }
}
