// Stand-in for System.Json (part of Xamarin's base library, not served here): the members the app calls, handing on
// to System.Text.Json.Nodes.
using System.Text.Json.Nodes;

namespace System.Json
{
	public class JsonValue
	{
		internal JsonNode Node;

		public static JsonValue Parse(string jsonString) => new JsonValue { Node = JsonNode.Parse(jsonString) };

		public JsonValue this[string key] => new JsonValue { Node = Node[key] };

		public static implicit operator int(JsonValue value) => value.Node.GetValue<int>();
		public static implicit operator string(JsonValue value) => value.Node.GetValue<string>();

		public override string ToString() => Node.ToJsonString();
	}

	public class JsonObject : JsonValue
	{
		public JsonObject() { Node = new System.Text.Json.Nodes.JsonObject(); }

		public void Add(string key, string value) => Node.AsObject().Add(key, value);
	}
}
