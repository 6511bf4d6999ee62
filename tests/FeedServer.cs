/*
 * Runs a loopback HTTP server for one test. The constructor picks a free port, writes that port
 * into the body's BASE/ placeholders and starts a loop on the thread pool. The loop answers every
 * request with the current Body and counts each one. Tests change Body between requests to alter
 * what the app reads on its next refresh, and Dispose closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MeldeVio.Tests
{
    /// <summary>
    /// Serves one test's feed on 127.0.0.1 and counts the requests for it.
    /// </summary>
    public sealed class FeedServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private int requests;

        public FeedServer(string body)
        {
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}/feed.json";
            Body = body.Replace("BASE/", $"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }
        public string Body { get; set; }
        public int Requests => requests;

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                // The count rises before the answer is written, so Requests counts every request
                // that arrived, whatever the body holds.
                Interlocked.Increment(ref requests);
                var bytes = Encoding.UTF8.GetBytes(Body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
