// A small HTTP server on a loopback port, the base of the stand-in servers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandIn
{
    public abstract class LoopbackHttpServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public string Address { get; }

        /// <summary>Listens on 127.0.0.1 at the port, or at a free one when it is 0.</summary>
        protected LoopbackHttpServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Address + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The status and JSON body that answer the request.</summary>
        protected abstract (int status, string body) Answer(HttpListenerRequest request);

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { return; }
                var (status, body) = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() { _listener.Close(); }
    }
}
