// Stand-in for Prime31's JSON helpers (`Prime31.Json.encode`, the `toJson`/`toDictionary` extensions):
// JSON text to and from Dictionary<string, object> (objects) and List<object> (arrays).
// Reads with System.Text.Json; writes through MiniJSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Prime31
{
	public class Json
	{
		/// <summary>Writes a value (dictionaries, lists, strings, numbers, bools, null) as JSON text; null when it cannot.</summary>
		public static string encode(object obj)
		{
			return MiniJSON.JsonEncode(obj);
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
