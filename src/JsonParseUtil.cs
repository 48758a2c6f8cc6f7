/*
 * Static helpers that read typed values from a loosely typed IDictionary and return null when the
 * value is missing, empty or does not parse, plus overloads that pass a Vector3 through
 * EarthUtil.NWH2XYZ.
 */
using System.Collections;
using UnityEngine;
using System.Reflection;

[Obfuscation(Exclude = true)]
public class JsonParseUtil
{
	public static Vector3 Nwh2Xyz(Vector3 nwh)
	{
		return EarthUtil.NWH2XYZ(nwh);
	}

	public static Vector3 Nwh2Xyz(float n, float w, float h)
	{
		return Nwh2Xyz(new Vector3(n, w, h));
	}

	public static string GetString(IDictionary dict, string name)
	{
		// `as string` gives null for non-string values, and empty strings are folded into null
		// too, so callers need only one null check.
		string value = dict[name] as string;
		if (string.IsNullOrEmpty(value))
		{
			return null;
		}
		return value;
	}

	public static int? GetInt(IDictionary dict, string name)
	{
		object obj = dict[name];//IDictionaryのキーはstring型
		if (obj != null)
		{
			// The value goes through ToString first, so boxed numbers of any width and numeric
			// strings both parse; e.g. a boxed long 42 becomes "42" and returns 42, while "4.5"
			// fails int.TryParse and yields null.
			string tmp = obj.ToString();
			int result;
			if (tmp != string.Empty && int.TryParse(tmp, out result))
			{
				return result;
			}
		}
		return null;
	}
	
	public static float? GetFloat(IDictionary dict, string name)
	{
		object obj = dict[name];//IDictionaryのキーはstring型
		if (obj != null)
		{
			string tmp = obj.ToString();
			float result;
			if (tmp != string.Empty && float.TryParse(tmp, out result))
			{
				return result;
			}
		}
		return null;
	}
	
	public static bool? GetBool(IDictionary dict, string name)
	{
		object obj = dict[name];//IDictionaryのキーはstring型
		if (obj != null)
		{
			string tmp = obj.ToString();
			bool result;
			// bool.TryParse accepts only "true"/"false" in any letter case, so a stored 1 or 0
			// yields null.
			if (tmp != string.Empty && bool.TryParse(tmp, out result))
			{
				return result;
			}
		}
		return null;
	}
}
