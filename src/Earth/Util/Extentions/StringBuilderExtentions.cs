/*
 * Appends arrays, lists and dictionaries to a StringBuilder as a count followed by bracketed
 * items, and each call returns the same builder so calls can be chained. A null collection appends
 * "is null" instead of the count and items.
 */
using UnityEngine;
using System.Collections;
using System.Text;

// .Net StringBuilderの拡張メソッド
namespace Earth.Util.Extentions
{
	public static class StringBuilderExtentions
	{
		/// <summary>
		/// Objrctの配列を文字列化
		/// </summary>
		public static StringBuilder AppendArray<T>(this StringBuilder self, T[] array)
		{
			if (array != null) {
				// Every element is followed by ", ", the last one included, so {1, 2} yields " 2
				// [1, 2, ]".
				self.Append(" ").Append(array.Length).Append(" [");
				for (int i = 0; i < array.Length; ++i) {
					self.Append(array[i]).Append(", ");
				}
				self.Append("]");
			} else {
				self.Append("is null");
			}
			return self;
		}

		public static StringBuilder AppendArray<T>(this StringBuilder self, T[,] array)
		{
			if (array != null) {
				// Length is the total element count, so a 2×3 array reports 6. Each row, first
				// index outermost, is then wrapped in its own " [ ... ], " group.
				self.Append(" ").Append(array.Length).Append(" [");
				for (int j = 0; j < array.GetLength(0); ++j) {
					self.Append(" [");
					for(int i = 0; i < array.GetLength(1); ++i) {
						self.Append(array[j,i]).Append(", ");
					}
					self.Append(" ], ");
				}
				self.Append("]");
			} else {
				self.Append("is null");
			}
			return self;
		}

		/// <summary>
		/// Objrctのリストを文字列化
		/// </summary>
		public static StringBuilder AppendList(this StringBuilder self, IList list)
		{
			if (list != null) {
				self.Append(" ").Append(list.Count).Append(" [");
				foreach (var value in list) {
					self.Append(value).Append(", ");
				}
				self.Append("]");
			} else {
				self.Append("is null");
			}
			return self;
		}

		/// <summary>
		/// Objrctのテーブルを文字列化
		/// </summary>
		public static StringBuilder AppendTable(this StringBuilder self, IDictionary table)
		{
			if (table != null) {
				self.Append(" ").Append(table.Count).Append(" [");
				// Each entry is written as "{key:value}, " in the order the dictionary enumerates
				// its keys.
				foreach (var key in table.Keys) {
					self.Append("{").Append(key).Append(":").Append(table[key]).Append("}, ");
				}
				self.Append("]");
			} else {
				self.Append("is null");
			}
			return self;
		}

	}
}
