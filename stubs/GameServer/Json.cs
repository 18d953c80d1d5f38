// Stand-in for the game's server (a game server is not rebuilt): JSON to plain values and back.
// Objects are Dictionary<string, object>, arrays List<object>, numbers long or double, and strings, bools and null as they are.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace GameServer
{
    public static class Json
    {
        public static object Parse(string text)
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                return Value(doc.RootElement);
            }
        }

        static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> o = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = Value(p.Value);
                    return o;
                case JsonValueKind.Array:
                    List<object> a = new List<object>();
                    foreach (JsonElement x in e.EnumerateArray()) a.Add(Value(x));
                    return a;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Write(object value)
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object value)
        {
            if (value == null) sb.Append("null");
            else if (value is string) sb.Append(JsonSerializer.Serialize((string)value));
            else if (value is bool) sb.Append((bool)value ? "true" : "false");
            else if (value is IDictionary)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append(JsonSerializer.Serialize(entry.Key.ToString())).Append(':');
                    Write(sb, entry.Value);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (object x in (IEnumerable)value)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, x);
                }
                sb.Append(']');
            }
            else if (value is double || value is float) sb.Append(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            else if (value is System.Enum) sb.Append(System.Convert.ToInt64(value));
            else sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
