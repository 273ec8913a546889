// Stand-in for LitJson (JSON library): a working replacement of the JsonData/JsonMapper/JsonType members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    /// <summary>A JSON value: object (keys in insertion order), array, string, number or bool. JSON null is a C# null.</summary>
    public class JsonData : IEnumerable<JsonData>
    {
        JsonType _type;
        object _value;
        OrderedDictionary<string, JsonData> _object;
        List<JsonData> _array;

        public JsonData() { }
        public JsonData(bool v) { _type = JsonType.Boolean; _value = v; }
        public JsonData(int v) { _type = JsonType.Int; _value = v; }
        public JsonData(long v) { _type = JsonType.Long; _value = v; }
        public JsonData(double v) { _type = JsonType.Double; _value = v; }
        public JsonData(string v) { _type = JsonType.String; _value = v; }

        public JsonType GetJsonType() => _type;

        /// <summary>Turns this into an empty value of the given type (used for empty objects/arrays).</summary>
        public void SetJsonType(JsonType type)
        {
            _type = type;
            _value = null;
            _object = type == JsonType.Object ? new OrderedDictionary<string, JsonData>() : null;
            _array = type == JsonType.Array ? new List<JsonData>() : null;
        }

        OrderedDictionary<string, JsonData> AsObject()
        {
            if (_type == JsonType.None) { _type = JsonType.Object; _object = new OrderedDictionary<string, JsonData>(); }
            if (_type != JsonType.Object) throw new InvalidOperationException("JsonData is not an object");
            return _object;
        }

        List<JsonData> AsArray()
        {
            if (_type == JsonType.None) { _type = JsonType.Array; _array = new List<JsonData>(); }
            if (_type != JsonType.Array) throw new InvalidOperationException("JsonData is not an array");
            return _array;
        }

        /// <summary>Object member; a missing key throws KeyNotFoundException. Setting on a fresh JsonData makes it an object.</summary>
        public JsonData this[string key]
        {
            get => AsObject()[key];
            set => AsObject()[key] = value;
        }

        /// <summary>Array element, or the n-th value of an object in insertion order.</summary>
        public JsonData this[int index]
        {
            get => _type == JsonType.Object ? _object.GetAt(index).Value : AsArray()[index];
            set { if (_type == JsonType.Object) _object.SetAt(index, value); else AsArray()[index] = value; }
        }

        public ICollection<string> Keys => AsObject().Keys;

        public int Count => _type == JsonType.Object ? _object.Count : AsArray().Count;

        public int Add(object value)
        {
            AsArray().Add(value as JsonData ?? JsonMapper.FromObject(value));
            return _array.Count - 1;
        }

        public IEnumerator<JsonData> GetEnumerator() =>
            (_type == JsonType.Object ? _object.Values : (IEnumerable<JsonData>)AsArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public string ToJson() { var sb = new StringBuilder(); Write(this, sb); return sb.ToString(); }

        /// <summary>
        /// An object, array or unset value gives its JSON text in this stub, unlike LitJson, whose
        /// ToString returns a fixed label instead of the contents.
        /// </summary>
        public override string ToString() => _type switch
        {
            JsonType.Object or JsonType.Array or JsonType.None => ToJson(),
            JsonType.Double => ((double)_value).ToString(CultureInfo.InvariantCulture),
            _ => Convert.ToString(_value, CultureInfo.InvariantCulture),
        };

        public bool Equals(JsonData other)
        {
            if (other == null || other._type != _type) return false;
            switch (_type)
            {
                case JsonType.None: return true;
                case JsonType.Object:
                    if (_object.Count != other._object.Count) return false;
                    foreach (var kv in _object)
                        if (!other._object.TryGetValue(kv.Key, out JsonData o) || !(kv.Value?.Equals(o) ?? o == null)) return false;
                    return true;
                case JsonType.Array:
                    if (_array.Count != other._array.Count) return false;
                    for (int i = 0; i < _array.Count; i++)
                        if (!(_array[i]?.Equals(other._array[i]) ?? other._array[i] == null)) return false;
                    return true;
                default: return Equals(_value, other._value);
            }
        }
        public override bool Equals(object obj) => obj is JsonData d && Equals(d);
        public override int GetHashCode() => _value?.GetHashCode() ?? (int)_type;

        internal static void Write(JsonData d, StringBuilder sb)
        {
            switch (d?._type ?? JsonType.None)
            {
                case JsonType.None: sb.Append("null"); break;
                case JsonType.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (var kv in d._object)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(kv.Key, sb);
                        sb.Append(':');
                        Write(kv.Value, sb);
                    }
                    sb.Append('}');
                    break;
                case JsonType.Array:
                    sb.Append('[');
                    for (int i = 0; i < d._array.Count; i++) { if (i > 0) sb.Append(','); Write(d._array[i], sb); }
                    sb.Append(']');
                    break;
                case JsonType.String: WriteString((string)d._value, sb); break;
                case JsonType.Boolean: sb.Append((bool)d._value ? "true" : "false"); break;
                case JsonType.Double:
                    string s = ((double)d._value).ToString("R", CultureInfo.InvariantCulture);
                    sb.Append(s).Append(s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? ".0" : "");
                    break;
                default: sb.Append(Convert.ToString(d._value, CultureInfo.InvariantCulture)); break;
            }
        }

        static readonly JsonSerializerOptions _relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static void WriteString(string s, StringBuilder sb)
        {
            sb.Append(s == null ? "null" : JsonSerializer.Serialize(s, _relaxed));
        }

        internal object Scalar => _value;

        static object ValueOf(JsonData d, string to) =>
            d?._value ?? throw new InvalidCastException("JsonData (" + (d?._type ?? JsonType.None) + ") can not be cast to " + to);

        public static implicit operator JsonData(bool v) => new JsonData(v);
        public static implicit operator JsonData(int v) => new JsonData(v);
        public static implicit operator JsonData(long v) => new JsonData(v);
        public static implicit operator JsonData(double v) => new JsonData(v);
        public static implicit operator JsonData(string v) => new JsonData(v);

        /// <summary>
        /// This cast and the ones below convert any scalar here, so a string "5" or a double gives
        /// an int; LitJson's (int) cast throws InvalidCastException unless the value holds an int.
        /// </summary>
        public static explicit operator int(JsonData d) => Convert.ToInt32(ValueOf(d, "int"), CultureInfo.InvariantCulture);
        public static explicit operator long(JsonData d) => Convert.ToInt64(ValueOf(d, "long"), CultureInfo.InvariantCulture);
        public static explicit operator double(JsonData d) => Convert.ToDouble(ValueOf(d, "double"), CultureInfo.InvariantCulture);
        public static explicit operator float(JsonData d) => Convert.ToSingle(ValueOf(d, "float"), CultureInfo.InvariantCulture);
        public static explicit operator bool(JsonData d) => Convert.ToBoolean(ValueOf(d, "bool"), CultureInfo.InvariantCulture);
        public static explicit operator string(JsonData d)
        {
            if (d == null) return null;
            if (d._type != JsonType.String) throw new InvalidCastException("JsonData (" + d._type + ") is not a string");
            return (string)d._value;
        }
    }
}
