// Stand-in for the Unity engine: Resources.Load from the Resources folder beside the program,
// views (prefabs) read from small text files, blank textures.
//
// A view file (.prefab) holds one object a line, children indented by two spaces:
//   Name: Component, Component {"field": value, "reference": "ChildName"}
// A name that starts with '-' is inactive. Values are JSON; a field that holds an engine object takes
// the name of an object in the view, or a resource path for assets. A public reference field of a
// game script that the view leaves unset gets a blank placeholder of its type: the object of that
// name below the script's object, else a new child named after the field; an empty array or list; a
// blank asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Where resources are read from: the Resources folder beside the program.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            if (_cache.TryGetValue((path, type), out var cached) && cached != null) return cached;
            var file = FindFile(path, type);
            if (file == null) return null;
            var obj = LoadFile(file, type);
            if (obj != null) { obj.name = Path.GetFileNameWithoutExtension(file); _cache[(path, type)] = obj; }
            return obj;
        }

        static string FindFile(string path, Type type)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var candidates = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
            return candidates.FirstOrDefault(f => Fits(Path.GetExtension(f), type));
        }

        static bool Fits(string ext, Type type)
        {
            switch (ext)
            {
                case ".prefab": return type.IsAssignableFrom(typeof(GameObject));
                case ".png": case ".jpg": return type.IsAssignableFrom(typeof(Texture2D));
                case ".asset": return type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type);
                default: return type.IsAssignableFrom(typeof(TextAsset));
            }
        }

        /// <summary>Stand-in only: loads a resource file by its path on disk.</summary>
        public static Object LoadFile(string file, Type type = null)
        {
            switch (Path.GetExtension(file))
            {
                case ".prefab": return ViewReader.Read(File.ReadAllLines(file));
                case ".png": case ".jpg": return Texture2D.FromFile(file);
                case ".asset": return ReadAsset(File.ReadAllText(file));
                default: return new TextAsset(File.ReadAllText(file));
            }
        }

        /// <summary>An asset file: the ScriptableObject's type name, then its fields as JSON.</summary>
        static Object ReadAsset(string text)
        {
            int brace = text.IndexOf('{');
            var type = ViewReader.FindType(text.Substring(0, brace).Trim());
            var asset = ScriptableObject.CreateInstance(type);
            ViewReader.Populate(asset, JObject.Parse(text.Substring(brace)), null);
            return asset;
        }
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4, RGBAHalf = 17 }

    /// <summary>A blank texture: art is not shipped, so every pixel stays transparent black.</summary>
    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The mipmap argument is ignored here; Unity builds mip levels for the texture when it is
        /// true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; this.format = format; }

        internal static Texture2D FromFile(string file)
        {
            var b = File.ReadAllBytes(file);
            int w = 1, h = 1;
            if (b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
            }
            return new Texture2D(w, h);
        }

        /// <summary>
        /// This stub's ReadPixels does nothing, so the texture stays blank; Unity copies the given
        /// screen rectangle into the texture at the destination point.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// This stub's Apply does nothing; in Unity it uploads pixel changes made on the CPU to the
        /// GPU copy of the texture.
        /// </summary>
        public void Apply() { }

        /// <summary>A real PNG of the texture's size, every pixel blank.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, width); BigEndian(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; BigEndian(len, 0, data.Length); s.Write(len, 0, 4);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4]; BigEndian(c, 0, (int)~crc); s.Write(c, 0, 4);
        }
    }

    /// <summary>Reads view files into template objects (not in the scene) that Instantiate copies.</summary>
    internal static class ViewReader
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out var t)) return t;
            t = TypeIndex.All.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Object).IsAssignableFrom(x));
            if (t == null) throw new InvalidDataException("Unknown script in view: " + name);
            return _types[name] = t;
        }

        public static GameObject Read(string[] lines)
        {
            var stack = new List<GameObject>();
            var pending = new List<(Component, JObject)>();
            GameObject root = null;
            foreach (var raw in lines)
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                int depth = (raw.Length - raw.TrimStart().Length) / 2;
                var line = raw.Trim();
                int colon = line.IndexOf(':');
                var name = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                bool inactive = name.StartsWith("-");
                var go = new GameObject(name.TrimStart('-'), false);
                if (inactive) go._activeSelf = false;
                if (depth == 0) root = go;
                else go.transform.AttachQuietly(stack[depth - 1].transform);
                if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                if (colon >= 0)
                    foreach (var (typeName, json) in Components(line.Substring(colon + 1)))
                    {
                        var c = go.GetComponent(FindType(typeName)) ?? go.AddComponent(FindType(typeName));
                        if (json != null) pending.Add((c, json));
                    }
            }
            foreach (var (c, json) in pending) Populate(c, json, root);
            foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true)) AddPlaceholders(c, root, 0);
            return root;
        }

        static IEnumerable<(string, JObject)> Components(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && (text[i] == ' ' || text[i] == ',')) i++;
                int start = i;
                while (i < text.Length && text[i] != ' ' && text[i] != ',' && text[i] != '{') i++;
                var typeName = text.Substring(start, i - start);
                while (i < text.Length && text[i] == ' ') i++;
                JObject json = null;
                if (i < text.Length && text[i] == '{')
                {
                    int open = i, level = 0; bool quoted = false;
                    for (; i < text.Length; i++)
                    {
                        char ch = text[i];
                        if (ch == '"' && text[i - 1] != '\\') quoted = !quoted;
                        else if (!quoted && ch == '{') level++;
                        else if (!quoted && ch == '}' && --level == 0) { i++; break; }
                    }
                    json = JObject.Parse(text.Substring(open, i - open));
                }
                if (typeName.Length > 0) yield return (typeName, json);
            }
        }

        /// <summary>Sets fields and properties from JSON; engine-object values name objects in the view or resources.</summary>
        public static void Populate(object target, JObject json, GameObject root)
        {
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new ObjectReference(root) } });
            foreach (var prop in json.Properties())
            {
                var type = target.GetType();
                var field = type.GetField(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var property = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
                if (field != null) field.SetValue(target, prop.Value.ToObject(field.FieldType, serializer));
                else if (property != null) property.SetValue(target, prop.Value.ToObject(property.PropertyType, serializer));
                else throw new InvalidDataException(type.Name + " has no field " + prop.Name);
            }
        }

        class ObjectReference : JsonConverter
        {
            readonly GameObject _root;
            public ObjectReference(GameObject root) { _root = root; }
            public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(JsonWriter w, object v, JsonSerializer s) { }
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer s)
            {
                var name = reader.Value as string;
                if (name == null) return null;
                if (typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t))
                {
                    var go = _root.name == name ? _root : _root.GetComponentsInChildren<Transform>(true).Select(x => x.gameObject).FirstOrDefault(g => g.name == name);
                    if (go == null) throw new InvalidDataException("No object named " + name + " in view " + _root.name);
                    return t == typeof(GameObject) ? (object)go : go.GetComponent(t) ?? go.AddComponent(t);
                }
                return Resources.Load(name, t);
            }
        }

        static void AddPlaceholders(MonoBehaviour script, GameObject root, int depth)
        {
            if (script.GetType().Assembly == typeof(Object).Assembly || depth > 3) return;
            foreach (var f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(script) != null || f.IsDefined(typeof(HideInInspector), false)) continue;
                var t = f.FieldType;
                if (t.IsArray && (typeof(Object).IsAssignableFrom(t.GetElementType()))) f.SetValue(script, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(script, Activator.CreateInstance(t));
                else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    var holder = script.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == f.Name && x != script.transform);
                    GameObject go;
                    if (holder != null) go = holder.gameObject;
                    else { go = new GameObject(f.Name, false); go.transform.AttachQuietly(script.transform); }
                    if (t == typeof(GameObject)) { f.SetValue(script, go); continue; }
                    var existing = go.GetComponent(t);
                    var c = existing ?? go.AddComponent(t);
                    f.SetValue(script, c);
                    if (existing == null && c is MonoBehaviour mb) AddPlaceholders(mb, root, depth + 1);
                }
                else if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    var blank = t == typeof(Texture2D) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(t, true);
                    blank.name = f.Name;
                    f.SetValue(script, blank);
                }
            }
        }
    }
}
