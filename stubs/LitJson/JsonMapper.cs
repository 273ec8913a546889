// Stand-in for LitJson (JSON library): JsonMapper, parsing through System.Text.Json and mapping public fields/properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        /// <summary>Parses JSON text into a JsonData tree (JSON null becomes C# null).</summary>
        public static JsonData ToObject(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            return FromElement(doc.RootElement);
        }

        /// <summary>Parses JSON text and fills the public fields/properties of a new T; missing keys keep their defaults.</summary>
        public static T ToObject<T>(string json) => (T)Convert(ToObject(json), typeof(T));

        /// <summary>Writes compact JSON for a JsonData, a model, a dictionary, a list or a primitive.</summary>
        public static string ToJson(object obj) => (obj as JsonData ?? FromObject(obj))?.ToJson() ?? "null";

        static JsonData FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonData o = New(JsonType.Object);
                    foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = FromElement(p.Value);
                    return o;
                case JsonValueKind.Array:
                    JsonData a = New(JsonType.Array);
                    foreach (JsonElement x in e.EnumerateArray()) a.Add(FromElement(x));
                    return a;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.Number:
                    if (e.TryGetInt32(out int i)) return new JsonData(i);
                    if (e.TryGetInt64(out long l)) return new JsonData(l);
                    return new JsonData(e.GetDouble());
                case JsonValueKind.True: return new JsonData(true);
                case JsonValueKind.False: return new JsonData(false);
                default: return null;
            }
        }

        static JsonData New(JsonType type) { var d = new JsonData(); d.SetJsonType(type); return d; }

        internal static JsonData FromObject(object v)
        {
            switch (v)
            {
                case null: return null;
                case JsonData d: return d;
                case string s: return s;
                case bool b: return b;
                case int or short or byte or sbyte or ushort: return System.Convert.ToInt32(v);
                case long or uint or ulong: return System.Convert.ToInt64(v);
                case float or double or decimal: return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case Enum: return System.Convert.ToInt32(v);
                case IDictionary dict:
                    JsonData o = New(JsonType.Object);
                    foreach (DictionaryEntry kv in dict) o[System.Convert.ToString(kv.Key, CultureInfo.InvariantCulture)] = FromObject(kv.Value);
                    return o;
                case IEnumerable items:
                    JsonData a = New(JsonType.Array);
                    foreach (object x in items) a.Add(FromObject(x));
                    return a;
            }
            JsonData m = New(JsonType.Object);
            foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) m[f.Name] = FromObject(f.GetValue(v));
            foreach (PropertyInfo p in v.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.GetIndexParameters().Length == 0) m[p.Name] = FromObject(p.GetValue(v));
            return m;
        }

        static object Convert(JsonData d, Type t)
        {
            if (t == typeof(JsonData) || t == typeof(object)) return d;
            if (d == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            JsonType jt = d.GetJsonType();
            // This stub turns any JSON value into text for a string member, a number through
            // ToString and an object or array as its JSON. LitJson instead throws when a
            // non-string value meets a string member, and likewise when a JSON string is read into
            // an enum.
            if (u == typeof(string)) return jt == JsonType.Object || jt == JsonType.Array ? d.ToJson() : d.ToString();
            if (u.IsEnum) return jt == JsonType.String ? Enum.Parse(u, (string)d, true) : Enum.ToObject(u, (long)d);
            // Numbers are converted with Convert.ChangeType, so a JSON 1.7 read into an int member
            // becomes 2 in this stub, whereas LitJson has no double-to-int conversion and throws.
            if (u.IsPrimitive || u == typeof(decimal)) return System.Convert.ChangeType(d.Scalar, u, CultureInfo.InvariantCulture);
            if (u.IsArray)
            {
                Array arr = Array.CreateInstance(u.GetElementType(), d.Count);
                for (int i = 0; i < d.Count; i++) arr.SetValue(Convert(d[i], u.GetElementType()), i);
                return arr;
            }
            object obj = Activator.CreateInstance(u);
            if (obj is IDictionary dict)
            {
                Type vt = u.IsGenericType ? u.GetGenericArguments()[1] : typeof(object);
                foreach (string k in d.Keys) dict[k] = Convert(d[k], vt);
                return obj;
            }
            if (obj is IList list)
            {
                Type et = u.IsGenericType ? u.GetGenericArguments()[0] : typeof(object);
                foreach (JsonData x in d) list.Add(Convert(x, et));
                return obj;
            }
            foreach (string k in d.Keys)
            {
                FieldInfo f = u.GetField(k, BindingFlags.Public | BindingFlags.Instance);
                if (f != null) { f.SetValue(obj, Convert(d[k], f.FieldType)); continue; }
                PropertyInfo p = u.GetProperty(k, BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.CanWrite) p.SetValue(obj, Convert(d[k], p.PropertyType));
            }
            return obj;
        }
    }
}
