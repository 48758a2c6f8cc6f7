/*
 * Static helpers that read one field from a deserialized JSON row held as an IDictionary and
 * convert it to a typed value. Each numeric and bool getter turns the value into text and parses
 * it, returning the given fallback when the key is missing, the value is null or empty, or parsing
 * fails.
 */
using System;
using System.Collections;

/// <summary>
/// データベースユーティリティ.
/// </summary>
public class dbUtil : SingletonMonoBehaviour<dbUtil>
{
	// -------------------------------------------
	// public methods.

	public static string GetString(IDictionary dict, string name, string initial = null)
	{
		// A non-string value makes the as-cast null, so a number stored under this key also gives
		// the fallback.
		var val = dict[name] as string;
		return ( val == null || val == String.Empty ) ? initial : String.Copy(val);
	}

	public static byte GetByte(IDictionary dict, string name, byte initial = 0)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			byte valInt;

			// Out-of-range or fractional text fails here; for example, 300 or 1.5 returns initial.
			if (byte.TryParse(valStr, out valInt))
			{
				return valInt;
			}
		}
		return initial;
	}

	public static ushort GetUShort(IDictionary dict, string name, ushort initial = 0)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			ushort valInt;

			if (ushort.TryParse(valStr, out valInt))
			{
				return valInt;
			}
		}
		return initial;
	}

	public static int GetInt(IDictionary dict, string name, int initial = 0)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			int valInt;

			if (int.TryParse(valStr, out valInt))
			{
				return valInt;
			}
		}
		return initial;
	}

	public static uint GetUint(IDictionary dict, string name, uint initial)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			uint valInt;

			if (uint.TryParse(valStr, out valInt))
			{
				return valInt;
			}
		}
		return initial;
	}

	public static long GetLong(IDictionary dict, string name, long initial = 0)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			long valInt;

			if (long.TryParse(valStr, out valInt))
			{
				return valInt;
			}
		}
		return initial;
	}

	public static float GetFloat(IDictionary dict, string name, float initial = 0)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			float valFloat;

			if (float.TryParse(valStr, out valFloat))
			{
				return valFloat;
			}
		}
		return initial;
	}

	public static bool GetBool(IDictionary dict, string name, bool initial = false)
	{
		if (dict[name] != null && dict[name].ToString() != string.Empty)
		{
			var valStr = dict[name].ToString();
			bool valBool;

			// Accepts true or false in any letter case, which covers the text True produced by a
			// boxed bool.
			if (bool.TryParse(valStr, out valBool))
			{
				return valBool;
			}
		}
		return initial;
	}

	/// <summary>
	/// 秒指定のTimeSpanを取得します.
	/// </summary>
	public static TimeSpan GetTimeSpan(IDictionary dict, string name, int initial)
	{
		// The field holds whole seconds; for example, 90 becomes a span of 1 minute 30 seconds.
		int val = GetInt(dict, name, initial);
		TimeSpan ts = new TimeSpan(0, 0, val);	// hours, minutes, seconds.
		return ts;
	}

	public static T TryGet<T>(ref T val, T failedVal, T initial)
	{
		// For example, TryGet(ref x, -1, 0) maps a -1 sentinel to 0 and passes other values
		// through.
		return ( val.Equals(failedVal) ) ? initial : val;
	}
}
