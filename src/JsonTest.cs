/*
 * Turns JSON text into plain collections by parsing it with System.Text.Json and walking the
 * element tree recursively, so callers index results without typed models.
 */
using System.Collections;
using System.Text.Json;

public class JsonTest {
	// Hashtable for objects, ArrayList for arrays, string, double, bool, null; null for text that is not JSON.
	public static object jsonDecode(string json)
	{
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Decode(doc.RootElement);
			}
		}catch(JsonException)
		{
			return null;
		}
	}

	static object Decode(JsonElement e)
	{
		switch(e.ValueKind)
		{
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			// A repeated key keeps its last value, because the Hashtable indexer overwrites the
			// earlier one.
			foreach(JsonProperty p in e.EnumerateObject()) table[p.Name] = Decode(p.Value);
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach(JsonElement i in e.EnumerateArray()) list.Add(Decode(i));
			return list;
		case JsonValueKind.String: return e.GetString();
		// Every number comes back as a double, so 3 decodes as 3.0 and callers must cast.
		case JsonValueKind.Number: return e.GetDouble();
		case JsonValueKind.True: return true;
		case JsonValueKind.False: return false;
		default: return null;
		}
	}
}
