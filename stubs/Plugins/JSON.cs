// Stand-in for the one-class JSON library the save uses: a JSON object of named fields, written and parsed with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// A JSON object kept as a field dictionary: serialized writes it through Utf8JsonWriter, and
/// parsing rebuilds nested objects as JSON, arrays as List&lt;object&gt;, numbers as long or else
/// double, plus strings and bools; the To... readers convert with the invariant culture and give 0,
/// false or "" for an absent field.
/// </summary>
public class JSON
{
	// Values: int, long, float, double, bool, string, enums (written by name), JSON, lists; parsed arrays come back as List<object>.
	private Dictionary<string, object> m_Fields = new Dictionary<string, object>();

	public object this[string fieldName]
	{
		get
		{
			object value;
			return m_Fields.TryGetValue(fieldName, out value) ? value : null;
		}
		set { m_Fields[fieldName] = value; }
	}

	// The compact JSON text. Setting it parses the text (an object) and replaces the fields; text that is not a JSON object changes nothing.
	public string serialized
	{
		get
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
			{
				Write(writer, this);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
		set
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(value))
				{
					if (doc.RootElement.ValueKind == JsonValueKind.Object)
					{
						m_Fields = ((JSON)Read(doc.RootElement)).m_Fields;
					}
				}
			}
			catch (JsonException)
			{
			}
		}
	}

	public int ToInt(string fieldName)
	{
		object value = this[fieldName];
		return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	public float ToFloat(string fieldName)
	{
		object value = this[fieldName];
		return value == null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	public bool ToBoolean(string fieldName)
	{
		object value = this[fieldName];
		return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
	}

	public string ToString(string fieldName)
	{
		object value = this[fieldName];
		return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	// The nested object; a missing one is added empty.
	public JSON ToJSON(string fieldName)
	{
		JSON json = this[fieldName] as JSON;
		if (json == null)
		{
			json = new JSON();
			m_Fields[fieldName] = json;
		}
		return json;
	}

	public T[] ToArray<T>(string fieldName)
	{
		IList list = this[fieldName] as IList;
		T[] result = new T[list == null ? 0 : list.Count];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = (T)list[i];
		}
		return result;
	}

	public bool ContainsJSON(string fieldName)
	{
		return this[fieldName] != null;
	}

	public static explicit operator JSON(Vector3 value)
	{
		JSON json = new JSON();
		json["x"] = value.x;
		json["y"] = value.y;
		json["z"] = value.z;
		return json;
	}

	public static explicit operator Vector3(JSON value)
	{
		return new Vector3(value.ToFloat("x"), value.ToFloat("y"), value.ToFloat("z"));
	}

	private static void Write(Utf8JsonWriter writer, object value)
	{
		switch (value)
		{
			case null:
				writer.WriteNullValue();
				break;
			case JSON json:
				writer.WriteStartObject();
				foreach (KeyValuePair<string, object> field in json.m_Fields)
				{
					writer.WritePropertyName(field.Key);
					Write(writer, field.Value);
				}
				writer.WriteEndObject();
				break;
			case string text:
				writer.WriteStringValue(text);
				break;
			case bool b:
				writer.WriteBooleanValue(b);
				break;
			case Enum e:
				writer.WriteStringValue(e.ToString());
				break;
			case float f:
				writer.WriteNumberValue(f);
				break;
			case double d:
				writer.WriteNumberValue(d);
				break;
			case IList list:
				writer.WriteStartArray();
				foreach (object item in list)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
				break;
			default:
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
				break;
		}
	}

	private static object Read(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				JSON json = new JSON();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					json.m_Fields[property.Name] = Read(property.Value);
				}
				return json;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(Read(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long whole;
				return element.TryGetInt64(out whole) ? whole : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}
}
