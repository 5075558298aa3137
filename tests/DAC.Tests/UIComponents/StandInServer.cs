/*
 * A loopback HTTP server for tests. The constructor claims a free port, starts an HttpListener on
 * it and runs a background loop. The loop hands each request and its UTF-8 body text to the
 * caller's handler, then writes back the returned status code and body as JSON. Dispose stops the
 * listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DAC.Tests.UIComponents
{
    /// <summary>
    /// Stands in for the DAC web server on 127.0.0.1: each request is answered by the handler
    /// with a status code and a JSON body.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Address { get; }

        public StandInServer(Func<HttpListenerRequest, string, Tuple<int, string>> handler)
        {
            Address = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            new Thread(() => Serve(handler)) { IsBackground = true }.Start();
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        internal static int FreePort()
        {
            // Port 0 lets the OS pick an unused port, which is read back and released for the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve(Func<HttpListenerRequest, string, Tuple<int, string>> handler)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // After Dispose stops the listener, the waiting GetContext throws, and returning
                // ends the background thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string requestBody;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    requestBody = reader.ReadToEnd();
                var answer = handler(context.Request, requestBody);
                // A null body from the handler is sent as an empty response.
                byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2 ?? string.Empty);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Close completes the response so the client stops waiting.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
