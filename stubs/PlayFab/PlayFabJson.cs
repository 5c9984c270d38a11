// Stand-in for the PlayFab SDK's PlayFab.Json (SimpleJson wrapper); not the vendor's code. Hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
    // A JSON object as SimpleJson hands it out: values are JsonObject, JsonArray, string, long, double, bool or null.
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() { return JsonWrapper.SerializeObject(this); }
    }

    public class JsonArray : List<object>
    {
        public override string ToString() { return JsonWrapper.SerializeObject(this); }
    }

    public static class JsonWrapper
    {
        // SimpleJson rules: public properties and fields, dictionaries, anonymous objects; date strings stay strings.
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new SimpleJsonConverter() }
        };

        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json, Settings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        // JToken -> JsonObject / JsonArray / primitive.
        internal static object FromToken(JToken token)
        {
            if (token is JObject o)
            {
                var result = new JsonObject();
                foreach (var p in o.Properties()) result[p.Name] = FromToken(p.Value);
                return result;
            }
            if (token is JArray a)
            {
                var result = new JsonArray();
                result.AddRange(a.Select(FromToken));
                return result;
            }
            return token is JValue v ? v.Value : null;
        }

        // Reads `object`, JsonObject and JsonArray members as SimpleJson does.
        private class SimpleJsonConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }
            public override bool CanConvert(Type t) { return t == typeof(object) || t == typeof(JsonObject) || t == typeof(JsonArray); }
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer) { return FromToken(JToken.Load(reader)); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
        }
    }
}
