// Stand-in for the host ERP platform: JSON objects and conversion, on Newtonsoft.Json. Not the real platform code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.JSON
{
    /// <summary>Object to JSON text and back. Property names match ignoring case.</summary>
    public static class KDObjectConverter
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            // Date-like strings stay strings in untyped values (typed DateTime members still parse).
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }

    /// <summary>A JSON object: nested objects are JSONObject, arrays JSONArray.</summary>
    [JsonConverter(typeof(JsonTreeConverter))]
    public class JSONObject : Dictionary<string, object>
    {
        /// <summary>The value, or null for a missing key.</summary>
        public new object this[string key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        /// <summary>
        /// Finds the key; its value is converted to T (a JSON value to text, if T is string).
        /// A missing key or a value that does not convert gives the default.
        /// </summary>
        public bool TryGetValue<T>(string key, T defaultValue, out T value)
        {
            value = defaultValue;
            object raw;
            if (!TryGetValue(key, out raw))
            {
                return false;
            }
            if (raw is T)
            {
                value = (T)raw;
            }
            else if (raw != null)
            {
                try
                {
                    value = typeof(T) == typeof(string) ? (T)(object)raw.ToString() : (T)Convert.ChangeType(raw, typeof(T));
                }
                catch (Exception)
                {
                    value = defaultValue;
                }
            }
            return true;
        }

        public static JSONObject Parse(string json)
        {
            return (JSONObject)JsonTree.ToValue(JsonTree.Read(json, true));
        }

        public string ToJSONString()
        {
            return KDObjectConverter.SerializeObject(this);
        }

        public override string ToString()
        {
            return ToJSONString();
        }
    }

    /// <summary>A JSON array: object elements are JSONObject, arrays JSONArray.</summary>
    [JsonConverter(typeof(JsonTreeConverter))]
    public class JSONArray : List<object>
    {
        public static JSONArray Parse(string json)
        {
            return (JSONArray)JsonTree.ToValue(JsonTree.Read(json, false));
        }

        public string ToJSONString()
        {
            return KDObjectConverter.SerializeObject(this);
        }

        public override string ToString()
        {
            return ToJSONString();
        }
    }

    /// <summary>Reads JSON into JSONObject/JSONArray; writing uses the default dictionary/list form.</summary>
    internal class JsonTreeConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(JSONObject) || objectType == typeof(JSONArray);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            return JsonTree.ToValue(JToken.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    internal static class JsonTree
    {
        public static JToken Read(string json, bool isObject)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return isObject ? (JToken)JObject.Load(reader) : JArray.Load(reader);
            }
        }

        public static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = ToValue(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    JSONArray array = new JSONArray();
                    array.AddRange(token.Children().Select(ToValue));
                    return array;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
