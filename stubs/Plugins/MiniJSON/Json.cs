// Replacement of MiniJSON (JSON reader/writer): Json.Deserialize and Json.Serialize, handing the work to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions
		{
			AllowTrailingCommas = true,
			CommentHandling = JsonCommentHandling.Skip
		};

		static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			SkipValidation = true
		};

		// Objects become Dictionary<string, object>, arrays List<object>, whole numbers long,
		// other numbers double; null when the text is not JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				// Nesting deeper than 64 levels throws here and gives null; MiniJSON itself has no
				// depth limit.
				using (JsonDocument doc = JsonDocument.Parse(json, ReadOptions))
				{
					return ToObject(doc.RootElement);
				}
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
					Dictionary<string, object> table = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						table[p.Name] = ToObject(p.Value);
					}
					return table;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long whole;
					if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out whole))
					{
						return whole;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		// Writes dictionaries, lists, strings, numbers, bools and null; anything else as its text.
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, WriteOptions))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null:
					w.WriteNullValue();
					break;
				case string s:
					w.WriteStringValue(s);
					break;
				case bool b:
					w.WriteBooleanValue(b);
					break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						w.WritePropertyName(entry.Key.ToString());
						Write(w, entry.Value);
					}
					w.WriteEndObject();
					break;
				case IList list:
					w.WriteStartArray();
					foreach (object item in list)
					{
						Write(w, item);
					}
					w.WriteEndArray();
					break;
				case char c:
					w.WriteStringValue(c.ToString());
					break;
				case float f:
					w.WriteNumberValue(f);
					break;
				case double d:
					w.WriteNumberValue(d);
					break;
				case decimal m:
					w.WriteNumberValue(m);
					break;
				case ulong ul:
					w.WriteNumberValue(ul);
					break;
				case uint or ushort or byte:
					w.WriteNumberValue(Convert.ToUInt64(value));
					break;
				case long or int or short or sbyte:
					w.WriteNumberValue(Convert.ToInt64(value));
					break;
				default:
					w.WriteStringValue(value.ToString());
					break;
			}
		}
	}
}
