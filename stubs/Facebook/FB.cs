// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, read-permission login, the Graph
// API requests the game makes (profile, friends, photo upload), app requests and app events. No
// network: the "facebook" settings hold the account signed in on the device and its friends, and
// how the dialogs end:
//   {"user": {"id": "1001", "first_name": "Ann", "picture": {"data": {"url": "..."}}, "age_range": {"min": 21}, ...},
//    "friends": [{"id": "1002", "name": "Bob Hill"}], "login": "accept" | "cancel" | "error", "request": "send" | "cancel"}
// A login happens only when asked; its session is kept in PlayerPrefs and restored by Init while it
// is the settings' user's. Dialogs and Graph requests answer on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
        string Error { get; }
        bool Cancelled { get; }
    }
    public interface IGraphResult : IResult { }
    public interface ILoginResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : IGraphResult, ILoginResult, IAppRequestResult
    {
        public IDictionary<string, object> ResultDictionary { get; set; }
        public string Error { get; set; }
        public bool Cancelled { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; }
        public string TokenString { get; }
        /// <summary>
        /// Only the user id and token string are kept; the SDK's AccessToken also carries
        /// permissions and an expiry time.
        /// </summary>
        internal AccessToken(string userId, string tokenString) { UserId = userId; TokenString = tokenString; }
    }

    public static class FBUtil
    {
        public static void LogError(string message) { Debug.LogError("[Facebook] " + message); }
        public static void LogInfo(string message) { Debug.Log("[Facebook] " + message); }
    }

    public static class FB
    {
        const string SessionKey = "Facebook.Session";
        static HideUnityDelegate _onHideUnity;

        /// <summary>Stand-in only: the app events logged, the photos posted and the app requests sent.</summary>
        public static readonly List<(string name, float? valueToSum, Dictionary<string, object> parameters)> LoggedEvents = new List<(string, float?, Dictionary<string, object>)>();
        public static readonly List<(string message, byte[] image)> PostedPhotos = new List<(string, byte[])>();
        public static readonly List<(string message, string title, List<string> to)> SentRequests = new List<(string, string, List<string>)>();

        static FB()
        {
            EngineLoop.Resetting += () =>
            {
                IsInitialized = false;
                AccessToken.CurrentAccessToken = null;
                _onHideUnity = null;
                LoggedEvents.Clear(); PostedPhotos.Clear(); SentRequests.Clear();
            };
        }

        static JObject Settings { get { return StandInSettings.Section("facebook"); } }
        static string DeviceUserId { get { return (string)Settings["user"]?["id"]; } }

        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Any token counts as logged in here, since tokens have no expiry; the SDK also needs the
        /// token to be unexpired.
        /// </summary>
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            _onHideUnity = onHideUnity;
            EngineLoop.RunOnMainThread(() =>
            {
                IsInitialized = true;
                var session = PlayerPrefs.GetString(SessionKey).Split('\n');
                if (session.Length == 2 && session[0] == DeviceUserId) AccessToken.CurrentAccessToken = new AccessToken(session[0], session[1]);
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Dialog(() =>
            {
                var outcome = (string)Settings["login"];
                if (outcome == "cancel") return new Result { Cancelled = true };
                if (outcome == "error" || DeviceUserId == null) return new Result { Error = DeviceUserId == null ? "No Facebook account on this device" : "Login failed" };
                var token = new AccessToken(DeviceUserId, Guid.NewGuid().ToString("N"));
                AccessToken.CurrentAccessToken = token;
                PlayerPrefs.SetString(SessionKey, token.UserId + "\n" + token.TokenString);
                // Every permission asked for is reported as granted, where Facebook reports only
                // those the player accepted.
                return new Result { ResultDictionary = new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", permissions?.ToList() ?? new List<string>() } } };
            }, callback);
        }

        public static void LogOut()
        {
            Check();
            AccessToken.CurrentAccessToken = null;
            PlayerPrefs.DeleteKey(SessionKey);
        }

        /// <summary>Graph requests: GET me (?fields=a,b), GET me/friends, POST me/photos with an image in the form.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
        {
            Check();
            EngineLoop.RunOnMainThread(() => callback?.Invoke(Graph(query, method, formData)));
        }

        static Result Graph(string query, HttpMethod method, WWWForm form)
        {
            if (!IsLoggedIn) return new Result { Error = "An active access token must be used to query information about the current user." };
            var parts = query.Split(new[] { '?' }, 2);
            var path = parts[0].Trim('/');
            if (path == "me" && method == HttpMethod.GET)
            {
                var fields = System.Web.HttpUtility.ParseQueryString(parts.Length > 1 ? parts[1] : string.Empty)["fields"] ?? "id,name";
                var user = (Dictionary<string, object>)StandInSettings.Plain(Settings["user"]);
                return new Result { ResultDictionary = fields.Split(',').Where(user.ContainsKey).ToDictionary(f => f, f => user[f]) };
            }
            if (path == "me/friends" && method == HttpMethod.GET)
            {
                var friends = StandInSettings.Plain(Settings["friends"]) as List<object> ?? new List<object>();
                // All friends come back in one page with no paging block, unlike the Graph API,
                // which pages its lists.
                return new Result { ResultDictionary = new Dictionary<string, object> { { "data", friends }, { "summary", new Dictionary<string, object> { { "total_count", (long)friends.Count } } } } };
            }
            if (path == "me/photos" && method == HttpMethod.POST)
            {
                var image = form?.Parts.FirstOrDefault(p => p.file != null).data;
                if (image == null) return new Result { Error = "(#324) Requires upload file" };
                var message = form.Parts.Where(p => p.name == "message" && p.file == null).Select(p => System.Text.Encoding.UTF8.GetString(p.data)).FirstOrDefault();
                PostedPhotos.Add((message, image));
                Debug.Log("[Facebook] photo posted: " + message);
                // Ids count the photos posted since the last reset, so they start again at 1.
                var id = PostedPhotos.Count.ToString();
                return new Result { ResultDictionary = new Dictionary<string, object> { { "id", id }, { "post_id", AccessToken.CurrentAccessToken.UserId + "_" + id } } };
            }
            // Any other path or method fails here, where the Graph API would serve it.
            return new Result { Error = "Unsupported request: " + method + " " + path };
        }

        /// <summary>The request dialog; with no recipients named the player picks from the friends, here all of them.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // The filters and data arguments are ignored; the SDK passes them on to the request
            // dialog.
            Dialog(() =>
            {
                if (!IsLoggedIn) return new Result { Error = "Not logged in" };
                if ((string)Settings["request"] == "cancel") return new Result { Cancelled = true };
                var friends = (Settings["friends"] as JArray ?? new JArray()).Select(f => (string)f["id"]);
                var picked = (to ?? friends).Except(excludeIds ?? new string[0]).Take(maxRecipients ?? int.MaxValue).ToList();
                if (picked.Count == 0) return new Result { Cancelled = true };
                SentRequests.Add((message, title, picked));
                return new Result { ResultDictionary = new Dictionary<string, object> { { "request", SentRequests.Count.ToString() }, { "to", picked.Cast<object>().ToList() } } };
            }, callback);
        }

        public static void ActivateApp() { LogAppEvent("fb_mobile_activate_app"); }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Check();
            LoggedEvents.Add((logEvent, valueToSum, parameters ?? new Dictionary<string, object>()));
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            var p = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
            p["fb_currency"] = currency ?? "USD";
            LogAppEvent("fb_mobile_purchase", logPurchase, p);
        }

        /// <summary>A dialog covers the game until it ends on a later frame.</summary>
        static void Dialog<T>(Func<Result> answer, FacebookDelegate<T> callback) where T : IResult
        {
            Check();
            _onHideUnity?.Invoke(false);
            EngineLoop.RunOnMainThread(() =>
            {
                var result = answer();
                _onHideUnity?.Invoke(true);
                callback?.Invoke((T)(IResult)result);
            });
        }

        static void Check()
        {
            if (!IsInitialized) throw new InvalidOperationException("FB.Init() has not finished; call it first");
        }
    }
}
