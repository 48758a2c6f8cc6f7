/*
 * Formats byte counts as readable size strings, and provides a storage check that returns true.
 */
using System.Text;
using UnityEngine;

namespace Earth
{
public static class StorageCapacity
	{
		public static bool Check()
		{
			return true;		// 不足してなければ true
		}
		
		public static string ToSizeString(long sizeByte)
		{
			int unitCount = 0;
			float val = sizeByte;

			// Divides by 1024 while the whole part exceeds 1024: 1536 becomes 1.5 with unitCount
			// 1, giving "1.5 KB", while exactly 1024 stays "1024 byte".
			while (Mathf.Floor(val) > 1024)
			{
				val /= 1024.0f;
				unitCount++;
			}

			string[] unit = new string[]
			{
				" KB",
				" MB",
				" GB",
			};

			StringBuilder builder = new StringBuilder();

			if (unitCount > 0)
			{
				builder.Append(val.ToString("N1")).Append(unit[unitCount - 1]);
			}
			else
			{
				builder.Append(sizeByte).Append(" byte");
			}

			return builder.ToString();
		}
}
}
