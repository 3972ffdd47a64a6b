// Stand-in for the SimpleJSON library (only its JSONBinaryTag file is in src/): JSON.Parse and nodes
// read by key and by index, with Value and as a string. Own code, written from the callers; the
// parsing is handed on to System.Text.Json. A key or index that isn't there gives an empty node
// whose Value is "".
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonElement element;
        readonly bool exists;

        internal JSONNode(JsonElement element, bool exists) { this.element = element; this.exists = exists; }

        static readonly JSONNode Empty = new JSONNode(default(JsonElement), false);

        public JSONNode this[string key]
        {
            get
            {
                return exists && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement child)
                    ? new JSONNode(child, true) : Empty;
            }
        }

        public JSONNode this[int index]
        {
            get
            {
                return exists && element.ValueKind == JsonValueKind.Array && index >= 0 && index < element.GetArrayLength()
                    ? new JSONNode(element[index], true) : Empty;
            }
        }

        public string Value
        {
            get
            {
                if (!exists) return "";
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Number: return element.GetRawText();
                    case JsonValueKind.True: return "true";
                    case JsonValueKind.False: return "false";
                    default: return "";
                }
            }
        }

        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument doc = JsonDocument.Parse(aJSON))
                return new JSONNode(doc.RootElement.Clone(), true);
        }
    }
}
