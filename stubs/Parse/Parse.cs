// Stand-in for the Parse SDK (namespace Parse): objects, saving and equality queries, as Tasks. No
// server: objects live in a store seeded from the "parse" settings, class name to rows:
// {"UserStables": [{"objectId": "s1", "fb_id": "1002", "horse1": "name=Star~attr1=120", ...}]};
// saved objects are also kept in parse.json under Application.persistentDataPath, as a server keeps
// them across restarts of the game. Queries hand out copies; a save stores a copy. Tasks complete at
// once, their continuations run on worker threads as with a real request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;

namespace Parse
{
    public class ParseObject
    {
        readonly Dictionary<string, object> _fields;

        public string ClassName { get; }
        public string ObjectId { get; private set; }

        public ParseObject(string className) : this(className, null, new Dictionary<string, object>()) { }
        internal ParseObject(string className, string objectId, Dictionary<string, object> fields)
        {
            ClassName = className;
            ObjectId = objectId;
            _fields = new Dictionary<string, object>(fields);
        }

        public object this[string key]
        {
            get
            {
                if (!_fields.TryGetValue(key, out var value)) throw new KeyNotFoundException("Key " + key + " not found on " + ClassName);
                return value;
            }
            set { _fields[key] = value; }
        }

        public T Get<T>(string key)
        {
            var value = this[key];
            return value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>Stores a copy of the fields; the first save gives the object its id.</summary>
        public Task SaveAsync()
        {
            lock (ParseStore.Lock)
            {
                if (ObjectId == null) ObjectId = ParseStore.NewId();
                ParseStore.Rows(ClassName)[ObjectId] = new Dictionary<string, object>(_fields);
                ParseStore.Keep(ClassName, ObjectId, _fields);
            }
            return Task.CompletedTask;
        }

        public static ParseQuery GetQuery(string className) { return new ParseQuery(className, new List<(string, object)>()); }
    }

    public class ParseQuery
    {
        readonly string _className;
        readonly List<(string key, object value)> _equal;

        internal ParseQuery(string className, List<(string, object)> equal) { _className = className; _equal = equal; }

        /// <summary>A new query that also asks the field to equal the value.</summary>
        public ParseQuery WhereEqualTo(string key, object value)
        {
            return new ParseQuery(_className, new List<(string, object)>(_equal) { (key, value) });
        }

        public Task<IEnumerable<ParseObject>> FindAsync()
        {
            return Task.FromResult<IEnumerable<ParseObject>>(Matches().ToList());
        }

        public Task<ParseObject> GetAsync(string objectId)
        {
            var found = Matches().FirstOrDefault(o => o.ObjectId == objectId);
            return found != null ? Task.FromResult(found) : Task.FromException<ParseObject>(new InvalidOperationException("No " + _className + " object with id " + objectId));
        }

        IEnumerable<ParseObject> Matches()
        {
            lock (ParseStore.Lock)
                return ParseStore.Rows(_className)
                    .Where(row => _equal.All(c => row.Value.TryGetValue(c.key, out var v) && Same(v, c.value)))
                    .Select(row => new ParseObject(_className, row.Key, row.Value)).ToList();
        }

        static bool Same(object a, object b)
        {
            return Equals(a, b) || (IsNumber(a) && IsNumber(b) && Convert.ToDecimal(a) == Convert.ToDecimal(b));
        }
        static bool IsNumber(object o)
        {
            var code = Convert.GetTypeCode(o);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }

    static class ParseStore
    {
        public static readonly object Lock = new object();
        static Dictionary<string, Dictionary<string, Dictionary<string, object>>> _classes;
        static readonly System.Random _random = new System.Random();

        static ParseStore()
        {
            EngineLoop.Resetting += () => { lock (Lock) _classes = null; };
        }

        /// <summary>The rows of a class by object id, the store seeded from the settings on first use.</summary>
        public static Dictionary<string, Dictionary<string, object>> Rows(string className)
        {
            if (_classes == null)
            {
                _classes = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
                foreach (var seeded in StandInSettings.Section("parse").Properties())
                    foreach (var row in (seeded.Value as JArray ?? new JArray()).OfType<JObject>())
                    {
                        var fields = (Dictionary<string, object>)StandInSettings.Plain(row);
                        var id = fields.TryGetValue("objectId", out var given) ? given.ToString() : NewId();
                        fields.Remove("objectId");
                        Rows(seeded.Name)[id] = fields;
                    }
                foreach (var saved in Saved().Properties())
                    foreach (var row in ((JObject)saved.Value).Properties())
                        Rows(saved.Name)[row.Name] = (Dictionary<string, object>)StandInSettings.Plain(row.Value);
            }
            if (!_classes.TryGetValue(className, out var rows)) _classes[className] = rows = new Dictionary<string, Dictionary<string, object>>();
            return rows;
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "parse.json"); } }
        static JObject Saved() { return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject(); }

        /// <summary>Writes the saved row to the file, over the seed and earlier saves of that id.</summary>
        public static void Keep(string className, string id, Dictionary<string, object> fields)
        {
            var saved = Saved();
            if (!(saved[className] is JObject rows)) saved[className] = rows = new JObject();
            rows[id] = JObject.FromObject(fields);
            File.WriteAllText(FilePath, saved.ToString());
        }

        /// <summary>A new object id: ten letters and digits.</summary>
        public static string NewId()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, 10).Select(_ => chars[_random.Next(chars.Length)]).ToArray());
        }
    }
}
