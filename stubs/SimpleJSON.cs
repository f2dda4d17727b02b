// Stand-in for SimpleJSON, which no registry serves: parsing over System.Text.Json with the
// members the game's scripts call. A key or index that is not there gives a node that converts
// to null and can still be indexed; numbers convert to their text.
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		static readonly JSONNode missing = new JSONNode(default(JsonElement));
		readonly JsonElement element;

		JSONNode(JsonElement element) { this.element = element; }

		public static JSONNode Parse(string aJSON)
		{
			using (JsonDocument document = JsonDocument.Parse(aJSON))
			{
				return new JSONNode(document.RootElement.Clone());
			}
		}

		public JSONNode this[string aKey]
		{
			get
			{
				return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out JsonElement e) ? new JSONNode(e) : missing;
			}
		}

		public JSONNode this[int aIndex]
		{
			get
			{
				return element.ValueKind == JsonValueKind.Array && aIndex >= 0 && aIndex < element.GetArrayLength() ? new JSONNode(element[aIndex]) : missing;
			}
		}

		public string Value
		{
			get
			{
				switch (element.ValueKind)
				{
					case JsonValueKind.Undefined:
					case JsonValueKind.Null: return null;
					case JsonValueKind.String: return element.GetString();
					default: return element.GetRawText();
				}
			}
		}

		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		public override string ToString() { return element.ValueKind == JsonValueKind.Undefined ? "null" : element.GetRawText(); }
	}
}
