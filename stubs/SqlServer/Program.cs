// SQL Server stand-in (a stand-in for a server this machine lacks): the command line: serve TDS on 127.0.0.1, or run a T-SQL script split on GO lines.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = null, script = null, database = "master";
        int port = 1433;
        for (int i = 0; i < args.Length; i += 2)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (value == null ? "" : args[i])
            {
                case "--data": data = value; break;
                case "--port": port = int.Parse(value); break;
                case "--script": script = value; break;
                case "--database": database = value; break;
                default: data = null; i = args.Length; break;
            }
        }
        if (data == null)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn --data <folder> [--port <n>] [--script <file> [--database <db>]]");
            return 2;
        }
        var engine = new SqlEngine(data);
        if (script == null) { TdsServer.Run(engine, port); return 0; }

        var sink = new ConsoleSink();
        try
        {
            using var session = engine.Open(database, "script", 0);
            // Only a bare GO line splits batches. A count such as GO 5, which sqlcmd takes as
            // running the batch five times, does not match this pattern, so it stays inside the
            // batch text.
            foreach (var batch in Regex.Split(File.ReadAllText(script), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                try { session.ExecuteBatch(batch, sink); }
                catch (Exception ex) { sink.Fail(ex); }
            }
        }
        catch (Exception ex) { sink.Fail(ex); }
        return sink.Failed ? 1 : 0;
    }

    /// <summary>Prints what a script's batches give back: errors, messages, and the first rows of each result.</summary>
    sealed class ConsoleSink : IResultSink
    {
        public bool Failed;
        int rows;

        public void Fail(Exception ex) => Error(ex is SqlError e ? e.Number : 50000, ex is SqlError e2 ? e2.Severity : (byte)16, ex.Message);
        public void BeginResult(IReadOnlyList<Column> columns) { rows = 0; Console.WriteLine(string.Join(" | ", columns.Select(c => c.Name))); }
        public void Row(object[] values)
        {
            if (rows++ < 20) Console.WriteLine(string.Join(" | ", values.Select(v => v == null ? "NULL" : TdsWriter.ToStr(v))));
        }
        public void EndResult(long rowCount) => Console.WriteLine($"({rowCount} rows)");
        public void Done(long count) { }
        public void Error(int number, byte severity, string message)
        {
            if (severity > 10) Failed = true;
            Console.Error.WriteLine($"Msg {number}, Level {severity}: {message}");
        }
        public void Info(string message) => Console.WriteLine(message);
        public void ReturnStatus(int status) { }
        public void ReturnValue(string name, SqlType type, object value) { }
        public void DatabaseChanged(string newDatabase, string oldDatabase) { }
        public void TransactionBegun(long id) { }
        public void TransactionEnded(long id, bool committed) { }
    }
}
