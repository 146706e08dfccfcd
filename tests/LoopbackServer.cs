using System.Collections.Concurrent;
using System.Net;
using StandIn;

/// <summary>Serves fixed bodies by path on a free loopback port, and keeps the requests' paths.</summary>
public sealed class LoopbackServer : LoopbackHttpServer
{
	public readonly ConcurrentDictionary<string, string> Bodies = new ConcurrentDictionary<string, string>();
	public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

	protected override (int, string) Answer(HttpListenerRequest request)
	{
		Requests.Enqueue(request.RawUrl);
		string body;
		return Bodies.TryGetValue(request.Url.AbsolutePath, out body) ? (200, body) : (404, string.Empty);
	}
}
