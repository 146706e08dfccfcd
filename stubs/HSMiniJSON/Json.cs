// Stand-in for HSMiniJSON, the small JSON reader and writer shipped with the customer-support
// plug-in: objects read as Dictionary<string, object>, arrays as List<object>, numbers as long or
// double; text that is not JSON reads as null.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HSMiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { return Plain(JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })); }
            catch (JsonReaderException) { return null; }
        }

        static object Plain(JToken t)
        {
            if (t is JObject o) return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
            if (t is JArray a) return a.Select(Plain).ToList();
            return ((JValue)t).Value;
        }

        public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
    }
}
