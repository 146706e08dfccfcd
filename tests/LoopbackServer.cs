using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>Serves fixed bodies by path on a free loopback port, and counts the requests.</summary>
public sealed class LoopbackServer : IDisposable
{
	readonly HttpListener _listener = new HttpListener();
	public readonly ConcurrentDictionary<string, string> Bodies = new ConcurrentDictionary<string, string>();
	public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
	public readonly string Address;

	public LoopbackServer()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Address = "http://127.0.0.1:" + port;
		_listener.Prefixes.Add(Address + "/");
		_listener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (_listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = await _listener.GetContextAsync(); } catch (Exception) { return; }
			Requests.Enqueue(ctx.Request.RawUrl);
			string body;
			bool found = Bodies.TryGetValue(ctx.Request.Url.AbsolutePath, out body);
			ctx.Response.StatusCode = found ? 200 : 404;
			var bytes = Encoding.UTF8.GetBytes(body ?? "");
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}
	}

	public void Dispose() { _listener.Close(); }
}
