// Stand-in for the Unity engine: time, input, logging, the application and device facts,
// PlayerPrefs (kept in a file under Application.persistentDataPath), yield instructions, scene
// loading, layers, renderers, audio, particles and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            // realtimeSinceStartup moves only by each frame's step here, so it follows the
            // simulated clock; Unity reads the real clock, which keeps going between frames.
            realtimeSinceStartup += dt;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f; frameCount = 0; timeScale = 1f; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319 }

    public static class Input
    {
        static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> _up = new HashSet<KeyCode>();
        /// <summary>Stand-in only: a key that goes down and up during the next frame.</summary>
        public static void PressKey(KeyCode key) { _pressed.Add(key); }
        internal static void BeginFrame() { _up = new HashSet<KeyCode>(_pressed); _pressed.Clear(); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
    }

    public static class Debug
    {
        /// <summary>Logs go to standard error, so standard output keeps what the screen shows.</summary>
        public static bool Quiet;
        static void Write(string kind, object message) { if (!Quiet) Console.Error.WriteLine("[" + kind + "] " + message); }
        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// This stub drops the context object; Unity uses it to link the Console entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
    }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum RuntimePlatform { Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class Application
    {
        static string _persistentDataPath;
        /// <summary>The folder PlayerPrefs and saved files go to; the host names it, tests use a temporary one.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null) SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId));
                return _persistentDataPath;
            }
        }
        /// <summary>Stand-in only.</summary>
        public static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            _persistentDataPath = path;
            PlayerPrefs.Load();
        }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool genuine { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.Store; } }
        /// <summary>
        /// This stub always gives "1.0"; Unity gives the version set in the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        /// <summary>Settable in the stand-in: the device's language (at first the machine's) and connectivity.</summary>
        public static SystemLanguage systemLanguage { get; set; } = MachineLanguage();
        static SystemLanguage MachineLanguage()
        {
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            while (!culture.Parent.Equals(System.Globalization.CultureInfo.InvariantCulture) && !culture.Equals(System.Globalization.CultureInfo.InvariantCulture)) culture = culture.Parent;
            return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.English;
        }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Stand-in only: what OpenURL was asked to open, and whether Quit was called.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; set; }
        /// <summary>
        /// This stub only records and prints the URL; Unity hands it to the system to open in a
        /// browser or matching app.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Console.WriteLine("Application.OpenURL: " + url); }
        public static void Quit() { QuitRequested = true; Console.WriteLine("Application.Quit"); EngineLoop.Quit(); PlayerPrefs.Save(); }
    }

    public static class Screen
    {
        /// <summary>
        /// These start at 1280 by 720 and change only when set; Unity reports the real display size
        /// and does not let these be set.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Android device"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return "Android OS (stand-in on " + Environment.OSVersion + ")"; } }
        /// <summary>The same on every run on this machine, as a device's id is.</summary>
        public static string deviceUniqueIdentifier { get { return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 4).ToLowerInvariant(); } }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> _values;
        static bool _dirty;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Dictionary<string, JToken> Values { get { if (_values == null) Load(); return _values; } }

        internal static void Load()
        {
            var path = FilePath;
            _values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) : new Dictionary<string, JToken>();
            _dirty = false;
        }
        internal static void Flush() { if (_dirty) Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); _dirty = false; }

        static void Set(string key, JToken v) { Values[key] = v; _dirty = true; }
        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }
        public static void SetFloat(string key, float value) { Set(key, new JValue((double)value)); }
        public static void SetString(string key, string value) { Set(key, new JValue(value)); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v.Type == JTokenType.Float ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) _dirty = true; }
        public static void DeleteAll() { Values.Clear(); _dirty = true; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime; public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// keepWaiting is always false in this stub, so it never holds a coroutine; Unity keeps it
        /// true until waitTime seconds of unscaled time have passed.
        /// </summary>
        public override bool keepWaiting { get { return false; } }
    }
    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal System.Collections.IEnumerator Root;
        internal readonly Stack<System.Collections.IEnumerator> Stack = new Stack<System.Collections.IEnumerator>();
        internal object Wait;
        internal int Frame;
        internal float WakeTime;
        internal bool Done;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// progress is only 0 or 1 in this stub; Unity reports values in between while the load
        /// runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public event Action<AsyncOperation> completed;
        /// <summary>Stand-in only: marks the operation done and tells its listeners.</summary>
        public void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public static class LayerMask
    {
        static readonly List<string> _layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        /// <summary>Built-in layers keep their numbers; the project's own are numbered from 8 as first named.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = _layers.IndexOf(layerName);
            if (i >= 0) return i;
            // This stub gives an unknown name the next free number and keeps it; Unity returns -1
            // for any name that is not set up as a layer.
            _layers.Add(layerName);
            return _layers.Count - 1;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { mainTexture = source.mainTexture; color = source.color; name = source.name; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        public bool enabled = true;
        /// <summary>
        /// This stub hands back the assigned material itself, so changes reach every renderer that
        /// shares it; Unity copies the shared material for this renderer on first access.
        /// </summary>
        public Material material { get { return m_Material ?? (m_Material = new Material { name = name }); } set { m_Material = value; } }
    }

    public class AudioClip : Object { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// This stub only sets the flag, and isPlaying stays true until Stop; in Unity it also
        /// turns false when a clip that does not loop ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class TextAsset : Object
    {
        readonly string _text;
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { _text = text; }
        public string text { get { return _text; } }
        /// <summary>
        /// This stub encodes the text as UTF-8, so a binary or non-UTF-8 file gives different bytes
        /// than the file holds; Unity gives the file's raw bytes.
        /// </summary>
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(_text); } }
        public override string ToString() { return _text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public struct NetworkPlayer
    {
        /// <summary>The machine's first IPv4 address that is up, else the loopback address.</summary>
        public string ipAddress
        {
            get
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return (address ?? IPAddress.Loopback).ToString();
            }
        }
    }
    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }

    /// <summary>Unity's JsonUtility: public and [SerializeField] fields only, no properties.</summary>
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Cloner.SerializedFields(objectType).Cast<System.Reflection.MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, Settings);
        }
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene { public string name; }

    /// <summary>Scenes are not written: a scene loads the view "Scenes/&lt;name&gt;" when one ships, else nothing.
    /// A single load first destroys every root not kept with DontDestroyOnLoad.</summary>
    public static class SceneManager
    {
        static Scene _active = new Scene { name = "UI" };
        public static Scene GetActiveScene() { return _active; }
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) { EngineLoop.UnloadScene(); _active = new Scene { name = sceneName }; }
            var view = Resources.Load<GameObject>("Scenes/" + sceneName);
            if (view != null) Object.Instantiate(view).name = sceneName;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            EngineLoop.RunOnMainThread(() => { LoadScene(sceneName, mode); op.Complete(); });
            return op;
        }
    }
}
