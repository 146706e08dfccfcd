// Settings of the stand-ins (what a stand-in service answers, which named hosts point at loopback).
// Read from standins.json beside the program, or from the file STANDINS_SETTINGS names; tests set
// sections directly.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class StandInSettings
    {
        static JObject _root;

        public static JObject Root
        {
            get
            {
                if (_root != null) return _root;
                var path = Environment.GetEnvironmentVariable("STANDINS_SETTINGS");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "standins.json");
                _root = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                return _root;
            }
            set { _root = value; }
        }

        /// <summary>A section of the settings, created empty when missing.</summary>
        public static JObject Section(string name)
        {
            if (!(Root[name] is JObject section)) Root[name] = section = new JObject();
            return section;
        }

        /// <summary>A settings value as plain objects: Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null.</summary>
        public static object Plain(JToken token)
        {
            if (token is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (token is JArray a) return a.Select(Plain).ToList();
            return (token as JValue)?.Value;
        }
    }
}
