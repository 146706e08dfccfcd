// Stand-in for the Unity engine's web classes (WWW, WWWForm, UnityWebRequest). Requests are real
// HTTP, but never reach the internet: a host named in the "web" settings ("hosts": {"name":
// "http://127.0.0.1:port"}) is sent to that loopback address, loopback addresses go through as they
// are, and any other host fails as unreachable. Results arrive on the main thread, in a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine
{
    public static class WWW
    {
        public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s ?? string.Empty); }
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> _parts = new List<(string, byte[], string, string)>();
        public void AddField(string fieldName, string value) { _parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? string.Empty), null, null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) { _parts.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream")); }
        public IEnumerable<(string name, byte[] data, string file, string mime)> Parts { get { return _parts; } }
        public byte[] data
        {
            get
            {
                // Always URL-encoded, with binary parts read as UTF-8 text; Unity builds a
                // multipart/form-data body once AddBinaryData is used.
                return Encoding.UTF8.GetBytes(string.Join("&", _parts.Select(p => WWW.EscapeURL(p.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(p.data)))));
            }
        }
    }

    internal static class WebStandIn
    {
        /// <summary>
        /// Every request here fails after 20 seconds; Unity's UnityWebRequest has no timeout unless
        /// its timeout property is set.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>The address a request really goes to, or null when it would need the internet.</summary>
        public static Uri Resolve(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
            var target = (string)StandInSettings.Section("web")["hosts"]?[uri.Host];
            if (target != null)
            {
                var t = new Uri(target);
                return new UriBuilder(uri) { Scheme = t.Scheme, Host = t.Host, Port = t.Port }.Uri;
            }
            if (uri.IsLoopback) return uri;
            return null;
        }

        public static Task<(long code, byte[] body, string error)> Send(string method, string url, byte[] body, string contentType, Dictionary<string, string> headers)
        {
            var target = Resolve(url);
            if (target == null) return Task.FromResult((0L, new byte[0], "Cannot resolve destination host"));
            return Task.Run(async () =>
            {
                try
                {
                    var req = new HttpRequestMessage(new HttpMethod(method), target);
                    if (body != null) { req.Content = new ByteArrayContent(body); req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream"); }
                    foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    var resp = await Client.SendAsync(req);
                    var bytes = await resp.Content.ReadAsByteArrayAsync();
                    return ((long)resp.StatusCode, bytes, (string)null);
                }
                catch (Exception e) { return (0L, new byte[0], e.Message); }
            });
        }
    }
}

namespace UnityEngine.Experimental.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(data); } }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler { public byte[] data { get; protected set; } public string contentType { get; set; } }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        AsyncOperation _op;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return _op != null && _op.isDone; } }
        /// <summary>A failure to reach the server; an HTTP error status is isHttpError.</summary>
        public bool isError { get { return isDone && error != null; } }
        public bool isHttpError { get { return isDone && responseCode >= 400; } }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" } };
        }
        public static UnityWebRequest Post(string uri, string postData)
        {
            // postData is sent as its raw UTF-8 bytes here, whereas Unity URL-encodes it first.
            return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" } };
        }

        public void SetRequestHeader(string name, string value) { _headers[name] = value; }

        public AsyncOperation Send() { return SendWebRequest(); }
        public AsyncOperation SendWebRequest()
        {
            // A second send returns the first operation here; Unity throws
            // InvalidOperationException when a request is sent twice.
            if (_op != null) return _op;
            _op = new AsyncOperation();
            var task = WebStandIn.Send(method, url, uploadHandler?.data, uploadHandler?.contentType, _headers);
            task.ContinueWith(t => EngineLoop.RunOnMainThread(() =>
            {
                var r = t.Result;
                responseCode = r.code;
                error = r.error;
                if (downloadHandler != null) downloadHandler.data = r.body;
                _op.Complete();
            }));
            return _op;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose releases the request's resources.
        /// </summary>
        public void Dispose() { }
    }
}
