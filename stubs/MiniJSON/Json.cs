// Stand-in for MiniJSON (Calvin Rien's JSON helper for Unity): Json.Deserialize and Json.Serialize
// over System.Text.Json. Objects come back as Dictionary<string,object>, arrays as List<object>,
// whole numbers as long, other numbers as double, and null for text that is not JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses a JSON text; null when json is null or not valid JSON. A repeated key keeps its
		/// last value.
		/// </summary>
		public static object Deserialize(string json)
		{
			if(json == null)
			{
				return null;
			}
			try
			{
				using(JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch(JsonException)
			{
				return null;
			}
		}

		private static object ToObject(JsonElement e)
		{
			switch(e.ValueKind)
			{
			case JsonValueKind.Object:
			{
				var dic = new Dictionary<string, object>();
				foreach(JsonProperty p in e.EnumerateObject())
				{
					dic[p.Name] = ToObject(p.Value);
				}
				return dic;
			}
			case JsonValueKind.Array:
			{
				var list = new List<object>();
				foreach(JsonElement item in e.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			}
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
			{
				string raw = e.GetRawText();
				long l;
				if(raw.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && long.TryParse(raw, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
				{
					return l;
				}
				return double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>
		/// Writes dictionaries as objects, lists and arrays as arrays, strings, bools, numbers
		/// (floating point in round-trip form) and null; anything else as the string of its
		/// ToString().
		/// </summary>
		public static string Serialize(object obj)
		{
			var sb = new StringBuilder();
			SerializeValue(sb, obj);
			return sb.ToString();
		}

		private static void SerializeValue(StringBuilder sb, object value)
		{
			if(value == null)
			{
				sb.Append("null");
			}
			else if(value is string)
			{
				SerializeString(sb, (string)value);
			}
			else if(value is bool)
			{
				sb.Append((bool)value ? "true" : "false");
			}
			else if(value is IDictionary)
			{
				var dic = (IDictionary)value;
				bool first = true;
				sb.Append('{');
				foreach(object key in dic.Keys)
				{
					if(!first) sb.Append(',');
					SerializeString(sb, key.ToString());
					sb.Append(':');
					SerializeValue(sb, dic[key]);
					first = false;
				}
				sb.Append('}');
			}
			else if(value is IList)
			{
				bool first = true;
				sb.Append('[');
				foreach(object item in (IList)value)
				{
					if(!first) sb.Append(',');
					SerializeValue(sb, item);
					first = false;
				}
				sb.Append(']');
			}
			else if(value is char)
			{
				SerializeString(sb, new string((char)value, 1));
			}
			else if(value is float)
			{
				sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if(value is double || value is decimal)
			{
				sb.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			}
			else if(value is int || value is uint || value is long || value is ulong
				|| value is short || value is ushort || value is byte || value is sbyte)
			{
				sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				SerializeString(sb, value.ToString());
			}
		}

		private static void SerializeString(StringBuilder sb, string str)
		{
			sb.Append('"');
			foreach(char c in str)
			{
				switch(c)
				{
				case '"':	sb.Append("\\\""); break;
				case '\\':	sb.Append("\\\\"); break;
				case '\b':	sb.Append("\\b"); break;
				case '\f':	sb.Append("\\f"); break;
				case '\n':	sb.Append("\\n"); break;
				case '\r':	sb.Append("\\r"); break;
				case '\t':	sb.Append("\\t"); break;
				default:
					if(c >= 32 && c <= 126)
					{
						sb.Append(c);
					}
					else
					{
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					}
					break;
				}
			}
			sb.Append('"');
		}
	}
}
