// Stand-in for the MiniJSON library: JSON to and from Hashtable (objects), ArrayList (arrays), double (numbers),
// string, bool and null, through System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class MiniJSON
{
	static readonly JsonWriterOptions writerOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public static string jsonEncode(object json)
	{
		using (MemoryStream stream = new MemoryStream()) {
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writerOptions)) {
				WriteValue(writer, json);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	// Null when the text is not valid JSON.
	public static object jsonDecode(string json)
	{
		if (json == null) {
			return null;
		}
		try {
			using (JsonDocument document = JsonDocument.Parse(json)) {
				return ReadValue(document.RootElement);
			}
		} catch (Exception e) when (e is JsonException || e is FormatException) {
			return null;
		}
	}

	static void WriteValue(Utf8JsonWriter writer, object value)
	{
		switch (value) {
		case null:
			writer.WriteNullValue();
			break;
		case string s:
			writer.WriteStringValue(s);
			break;
		case bool b:
			writer.WriteBooleanValue(b);
			break;
		case double d:
			writer.WriteNumberValue(d);
			break;
		case float f:
			writer.WriteNumberValue(f);
			break;
		case decimal m:
			writer.WriteNumberValue(m);
			break;
		case IDictionary dictionary:
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in dictionary) {
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				WriteValue(writer, entry.Value);
			}
			writer.WriteEndObject();
			break;
		case IEnumerable list:
			writer.WriteStartArray();
			foreach (object item in list) {
				WriteValue(writer, item);
			}
			writer.WriteEndArray();
			break;
		default:
			if (value is int || value is long || value is short || value is byte || value is sbyte
				|| value is uint || value is ulong || value is ushort) {
				writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			} else {
				// Anything else (enums, chars...) as its text.
				writer.WriteStringValue(value.ToString());
			}
			break;
		}
	}

	static object ReadValue(JsonElement element)
	{
		switch (element.ValueKind) {
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			foreach (JsonProperty property in element.EnumerateObject()) {
				table[property.Name] = ReadValue(property.Value);
			}
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach (JsonElement item in element.EnumerateArray()) {
				list.Add(ReadValue(item));
			}
			return list;
		case JsonValueKind.String:
			return element.GetString();
		case JsonValueKind.Number:
			return element.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}
}
