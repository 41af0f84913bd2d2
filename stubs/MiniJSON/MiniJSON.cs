// Stand-in for the classic global `MiniJSON` class: JSON text to and from Hashtable (objects),
// ArrayList (arrays), double (numbers), string, bool and null; a Vector3 or Quaternion is written
// as the array of its numbers. Hands on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class MiniJSON
{
	/// <summary>Parses JSON text into Hashtable/ArrayList/double/string/bool/null; null when the text is not JSON.</summary>
	public static object JsonDecode(string json)
	{
		if (json == null)
		{
			return null;
		}

		try
		{
			using (JsonDocument pDocument = JsonDocument.Parse(json))
			{
				return ToObject(pDocument.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	/// <summary>Writes a value (dictionaries, lists, strings, numbers, bools, null) as JSON text; null when it cannot.</summary>
	public static string JsonEncode(object json)
	{
		try
		{
			using (MemoryStream pStream = new MemoryStream())
			{
				using (Utf8JsonWriter pWriter = new Utf8JsonWriter(pStream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(pWriter, json);
				}
				return Encoding.UTF8.GetString(pStream.ToArray());
			}
		}
		catch (ArgumentException)
		{
			return null;
		}
		catch (InvalidOperationException)
		{
			return null;
		}
	}

	private static object ToObject(JsonElement pElement)
	{
		switch (pElement.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable pTable = new Hashtable();
				foreach (JsonProperty pProperty in pElement.EnumerateObject())
				{
					pTable[pProperty.Name] = ToObject(pProperty.Value);
				}
				return pTable;
			case JsonValueKind.Array:
				ArrayList pList = new ArrayList();
				foreach (JsonElement pItem in pElement.EnumerateArray())
				{
					pList.Add(ToObject(pItem));
				}
				return pList;
			case JsonValueKind.String:
				return pElement.GetString();
			case JsonValueKind.Number:
				return pElement.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	private static void Write(Utf8JsonWriter pWriter, object pValue)
	{
		if (pValue == null)
		{
			pWriter.WriteNullValue();
		}
		else if (pValue is string || pValue is char)
		{
			pWriter.WriteStringValue(pValue.ToString());
		}
		else if (pValue is bool)
		{
			pWriter.WriteBooleanValue((bool)pValue);
		}
		else if (pValue is IDictionary)
		{
			pWriter.WriteStartObject();
			foreach (DictionaryEntry pEntry in (IDictionary)pValue)
			{
				pWriter.WritePropertyName(Convert.ToString(pEntry.Key, CultureInfo.InvariantCulture));
				Write(pWriter, pEntry.Value);
			}
			pWriter.WriteEndObject();
		}
		else if (pValue is UnityEngine.Vector3)
		{
			// A vector (or a rotation) is an array of its numbers, as the replay's reader takes it.
			UnityEngine.Vector3 v = (UnityEngine.Vector3)pValue;
			Write(pWriter, new float[] { v.x, v.y, v.z });
		}
		else if (pValue is UnityEngine.Quaternion)
		{
			UnityEngine.Quaternion q = (UnityEngine.Quaternion)pValue;
			Write(pWriter, new float[] { q.x, q.y, q.z, q.w });
		}
		else if (pValue is IEnumerable)
		{
			pWriter.WriteStartArray();
			foreach (object pItem in (IEnumerable)pValue)
			{
				Write(pWriter, pItem);
			}
			pWriter.WriteEndArray();
		}
		else if (pValue is float)
		{
			pWriter.WriteNumberValue((float)pValue);
		}
		else if (pValue is double)
		{
			pWriter.WriteNumberValue((double)pValue);
		}
		else if (pValue is decimal)
		{
			pWriter.WriteNumberValue((decimal)pValue);
		}
		else if (pValue is ulong)
		{
			pWriter.WriteNumberValue((ulong)pValue);
		}
		else if (pValue is sbyte || pValue is byte || pValue is short || pValue is ushort || pValue is int || pValue is uint || pValue is long)
		{
			pWriter.WriteNumberValue(Convert.ToInt64(pValue, CultureInfo.InvariantCulture));
		}
		else
		{
			pWriter.WriteStringValue(Convert.ToString(pValue, CultureInfo.InvariantCulture));
		}
	}
}
