// Stand-in for Prime31's JSON helpers (`Prime31.Json.encode`, the `toJson`/`toDictionary` extensions):
// JSON text to and from Dictionary<string, object> (objects) and List<object> (arrays).
// Hands on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Prime31
{
	public class Json
	{
		/// <summary>Writes a value (dictionaries, lists, strings, numbers, bools, null) as JSON text; null when it cannot.</summary>
		public static string encode(object obj)
		{
			try
			{
				using (MemoryStream pStream = new MemoryStream())
				{
					using (Utf8JsonWriter pWriter = new Utf8JsonWriter(pStream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					{
						Write(pWriter, obj);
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

		/// <summary>Parses JSON text into Dictionary&lt;string, object&gt;/List&lt;object&gt;/double/string/bool/null; null when it is not JSON.</summary>
		public static object decode(string json)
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

		private static object ToObject(JsonElement pElement)
		{
			switch (pElement.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dObject = new Dictionary<string, object>();
					foreach (JsonProperty pProperty in pElement.EnumerateObject())
					{
						dObject[pProperty.Name] = ToObject(pProperty.Value);
					}
					return dObject;
				case JsonValueKind.Array:
					List<object> lArray = new List<object>();
					foreach (JsonElement pItem in pElement.EnumerateArray())
					{
						lArray.Add(ToObject(pItem));
					}
					return lArray;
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

	public static class JsonExtensions
	{
		/// <summary>The list as JSON text.</summary>
		public static string toJson(this IList obj)
		{
			return Json.encode(obj);
		}

		/// <summary>
		/// A dictionary of the value: a copy of a dictionary, or the parsed object of a JSON text;
		/// null for anything else.
		/// </summary>
		public static Dictionary<string, object> toDictionary(this object obj)
		{
			IDictionary pDictionary = obj as IDictionary;
			if (pDictionary == null && obj is string)
			{
				return Json.decode((string)obj) as Dictionary<string, object>;
			}
			if (pDictionary == null)
			{
				return null;
			}

			Dictionary<string, object> dResult = new Dictionary<string, object>();
			foreach (DictionaryEntry pEntry in pDictionary)
			{
				dResult[Convert.ToString(pEntry.Key, CultureInfo.InvariantCulture)] = pEntry.Value;
			}
			return dResult;
		}
	}
}
