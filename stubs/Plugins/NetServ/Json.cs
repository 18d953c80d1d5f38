// Stand-in for the NetServ.Net.Json library (outside library, not on NuGet): JSON objects and arrays
// that write themselves as JSON text. The text is made by the MiniJSON stand-in.
using System.Collections.Generic;
using System.Text;

namespace NetServ.Net.Json
{
    public class JsonArray : List<object>
    {
    }

    public class JsonObject : Dictionary<string, object>
    {
        public void Write(JsonWriter writer)
        {
            writer.text.Append(global::MiniJSON.Json.Serialize(this));
        }
    }

    public class JsonWriter
    {
        internal readonly StringBuilder text = new StringBuilder();

        public override string ToString() { return text.ToString(); }
    }
}
