// Stand-in for the Plunder League event server: an HTTP server on a loopback port, reached through
// the web stand-in ("web" settings: "hosts": {"e.meedmobile.com": "http://127.0.0.1:port"}). It keeps
// each event's query (type, client_app, ip_address, ...) and answers {}.
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace StandIn
{
    public sealed class PlunderLeagueServer : LoopbackHttpServer
    {
        /// <summary>The events received, as their query's names and values, in order.</summary>
        public readonly List<Dictionary<string, string>> Events = new List<Dictionary<string, string>>();

        public PlunderLeagueServer(int port = 0) : base(port) { }

        protected override (int, string) Answer(HttpListenerRequest request)
        {
            var query = request.QueryString;
            var values = query.AllKeys.Where(key => key != null).ToDictionary(key => key, key => query[key]);
            lock (Events) Events.Add(values);
            UnityEngine.Debug.Log("Plunder League event: " + string.Join(", ", values.Select(e => e.Key + "=" + e.Value)));
            return (200, "{}");
        }
    }
}
