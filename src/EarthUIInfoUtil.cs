/*
 * Reads and writes values as UTF-16 little-endian text lines, each ended by a newline. Chunk
 * names, strings, numbers and booleans all share this one line form. Writers append a line per
 * value and SetBOM puts the two-byte marker in front. Readers advance a shared position i past
 * each line. Parsing failures fall back to defaults instead of throwing.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class EarthUIInfoUtil
{
	/// <summary>
	/// A single newline encoded as two bytes, the terminator of every value line.
	/// </summary>
	public static readonly byte[] LF = Encoding.Unicode.GetBytes("\n");

	public static readonly byte[] BOM = new byte[]
	{
		255,
		254
	};

	public static void SetBOM(List<byte> data)
	{
		data.InsertRange(0, EarthUIInfoUtil.BOM);
	}

	public static void SkipBOM(byte[] data, ref int i)
	{
		// Data shorter than the marker is left unread instead of being indexed past its end.
		if (i + EarthUIInfoUtil.BOM.Length > data.Length)
		{
			return;
		}
		bool hasBOM = true;
		for (int j = 0; j < EarthUIInfoUtil.BOM.Length; j++)
		{
			if (data[i + j] != EarthUIInfoUtil.BOM[j])
			{
				hasBOM = false;
				break;
			}
		}
		if (hasBOM)
		{
			i += EarthUIInfoUtil.BOM.Length;
		}
	}

	public static void SetChunk(List<byte> data, string c)
	{
		if (!string.IsNullOrEmpty(c))
		{
			EarthUIInfoUtil.SetValue(data, c);
		}
	}

	public static int GetChunk(byte[] data, ref int i, string[] names)
	{
		int result = 0;
		if (names != null)
		{
			int nameCount = names.Length;
			string chunkName = EarthUIInfoUtil.GetText(data, ref i);
			for (int j = 0; j < nameCount; j++)
			{
				if (names[j] == chunkName)
				{
					return j;
				}
			}
			// An unmatched tag returns names.Length, one past the last valid position. With null
			// names nothing is read and 0 is returned.
			result = nameCount;
		}
		return result;
	}

	public static void SetValue(List<byte> data, string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			data.AddRange(Encoding.Unicode.GetBytes(text));
		}
		// The terminator is always written, so null or empty text reads back as an empty line.
		data.AddRange(EarthUIInfoUtil.LF);
	}

	public static string GetText(byte[] data, ref int i)
	{
		int start = i;
		int length = data.Length;
		// Reads two bytes per step, so i must sit on a character boundary, which the marker skip
		// keeps even. For example, "12" plus the terminator returns "12" with i just past the
		// terminator. An empty line or a missing terminator yields an empty string.
		while (i <= length - 2)
		{
			i += 2;
			if (data[i - 2] == EarthUIInfoUtil.LF[0] && data[i - 1] == EarthUIInfoUtil.LF[1])
			{
				if (start < i - 2)
				{
					return Encoding.Unicode.GetString(data, start, i - 2 - start);
				}
				break;
			}
		}
		return string.Empty;
	}

	public static void SetValue(List<byte> data, int val)
	{
		EarthUIInfoUtil.SetValue(data, val.ToString());
	}

	public static void SetValue(List<byte> data, float val)
	{
		EarthUIInfoUtil.SetValue(data, val.ToString());
	}

	public static void SetValue(List<byte> data, long val)
	{
		EarthUIInfoUtil.SetValue(data, val.ToString());
	}

	public static void SetValue(List<byte> data, bool val)
	{
		EarthUIInfoUtil.SetValue(data, val ? "T" : "F");
	}

	public static int GetInt(byte[] data, ref int i)
	{
		var textValue = EarthUIInfoUtil.GetText(data, ref i);
		int result;
		// Empty or unparseable text gives 0.
		return int.TryParse(textValue, out result) ? result : 0;
	}

	public static float GetFloat(byte[] data, ref int i)
	{
		var textValue = EarthUIInfoUtil.GetText(data,ref i);
		float result;
		return float.TryParse(textValue, out result) ? result : 0f;
	}

	public static long GetLong(byte[] data, ref int i)
	{
		var textValue = EarthUIInfoUtil.GetText(data, ref i);
		long result;
		return long.TryParse(textValue, out result) ? result : 0L;
	}

	public static bool GetBool(byte[] data, ref int i)
	{
		return EarthUIInfoUtil.GetText(data, ref i) == "T";
	}
}
