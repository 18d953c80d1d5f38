// Stand-in for MiniJSON (outside plug-in): JSON text to and from the shapes the game reads
// (Dictionary<string, object>, List<object>, long, double, bool, string, null).
// Parsing is handed to .NET's System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Text that is not JSON (or null) gives null.
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                // JsonDocument rejects nesting deeper than 64 levels by default, which lands in
                // the catch and gives null, where MiniJSON parses any depth.
                using (JsonDocument doc = JsonDocument.Parse(json))
                    return ToObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        dic[p.Name] = ToObject(p.Value);
                    return dic;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l))
                        return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        // Maps and lists are written member by member; numbers as numbers; anything else as its text.
        public static string Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(writer, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            if (value == null) { w.WriteNullValue(); return; }
            if (value is string) { w.WriteStringValue((string)value); return; }
            if (value is bool) { w.WriteBooleanValue((bool)value); return; }
            if (value is char) { w.WriteStringValue(value.ToString()); return; }
            if (value is float) { w.WriteNumberValue((float)value); return; }
            if (value is double) { w.WriteNumberValue((double)value); return; }
            if (value is decimal) { w.WriteNumberValue((decimal)value); return; }
            if (value is ulong) { w.WriteNumberValue((ulong)value); return; }
            if (value is int || value is long || value is short || value is sbyte || value is byte || value is ushort || value is uint)
            {
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            IDictionary dic = value as IDictionary;
            if (dic != null)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in dic)
                {
                    w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
                return;
            }
            IEnumerable list = value as IEnumerable;
            if (list != null)
            {
                w.WriteStartArray();
                foreach (object item in list)
                    Write(w, item);
                w.WriteEndArray();
                return;
            }
            w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
