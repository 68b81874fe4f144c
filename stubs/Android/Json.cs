// Stand-in for Org.Json's JSONObject and JSONArray, over Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JObject json;

        public JSONObject(string json)
        {
            try { this.json = JObject.Parse(json); }
            catch (JsonException e) { throw new JSONException(e.Message); }
        }

        JSONObject(JObject json) { this.json = json; }

        JToken Get(string name) => json[name] ?? throw new JSONException("No value for " + name);

        public bool Has(string name) => json.ContainsKey(name);
        public int GetInt(string name) => Get(name).Value<int>();
        public string GetString(string name) => Get(name).Type == JTokenType.String ? Get(name).Value<string>() : Get(name).ToString(Formatting.None);
        public JSONArray GetJSONArray(string name) => Get(name) is JArray a ? new JSONArray(a) : throw new JSONException(name + " is not an array");

        internal static JSONObject Of(JToken token) => token is JObject o ? new JSONObject(o) : throw new JSONException("not an object");
    }

    public class JSONArray : Java.Lang.Object
    {
        readonly JArray json;

        internal JSONArray(JArray json) { this.json = json; }

        public int Length() => json.Count;
        /// <summary>
        /// An index out of range throws Newtonsoft's ArgumentOutOfRangeException, not a
        /// JSONException as in org.json.
        /// </summary>
        public JSONObject GetJSONObject(int index) => JSONObject.Of(json[index]);
    }
}
