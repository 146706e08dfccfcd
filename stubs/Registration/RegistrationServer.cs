// Stand-in for the SDK's device registration service: an HTTP server on a loopback port, reached
// through the web stand-in ("web" settings: "hosts": {"registration.dravario.example":
// "http://127.0.0.1:port"}). A request carries an API key (x-api-key) and a body {"data": base64
// of the registration JSON}; the answer is encoded the same way. Each device (its advertising and
// Android ids) keeps one tpdid; a request that names a tpdid keeps it. Devices whose Android id is
// listed in the "registration" setting "test_devices" are test devices. Receipts posted to
// .../receipt are kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public sealed class RegistrationServer : LoopbackHttpServer
    {
        readonly Dictionary<string, string> _tpdids = new Dictionary<string, string>();
        /// <summary>The registrations received (decoded) and the receipts posted, in order.</summary>
        public readonly List<JObject> Registrations = new List<JObject>(), Receipts = new List<JObject>();

        public RegistrationServer(int port = 0) : base(port) { }

        protected override (int, string) Answer(HttpListenerRequest request)
        {
            if (string.IsNullOrEmpty(request.Headers["x-api-key"])) return (403, "{\"message\":\"Forbidden\"}");
            try
            {
                var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
                if (request.Url.AbsolutePath.EndsWith("/receipt"))
                {
                    lock (Receipts) Receipts.Add(body);
                    return (200, "{}");
                }
                var registration = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)body["data"])));
                var device = registration["primary_id"] + "/" + registration["secondary_id"];
                var tpdid = (string)registration["tpdid"];
                lock (_tpdids)
                {
                    Registrations.Add(registration);
                    if (string.IsNullOrEmpty(tpdid) && !_tpdids.TryGetValue(device, out tpdid)) tpdid = Guid.NewGuid().ToString("N");
                    _tpdids[device] = tpdid;
                }
                var testDevices = StandInSettings.Section("registration")["test_devices"]?.Values<string>() ?? Enumerable.Empty<string>();
                var answer = new JObject { ["tpdid"] = tpdid, ["test_device"] = testDevices.Contains((string)registration["secondary_id"]), ["message"] = "Device registered" };
                return (200, new JObject { ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(answer.ToString(Formatting.None))) }.ToString(Formatting.None));
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is ArgumentNullException)
            {
                return (400, "{\"message\":\"Bad request\"}");
            }
        }
    }
}
