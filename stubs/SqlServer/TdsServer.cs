// SQL Server stand-in (a stand-in for a server this machine lacks): the TCP listener on 127.0.0.1, one thread per client connection.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class TdsServer
{
    public static void Run(IEngine engine, int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
        int spid = 50;
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var connection = new TdsConnection(client, engine, Interlocked.Increment(ref spid));
            new Thread(connection.Run) { IsBackground = true }.Start();
        }
    }
}
