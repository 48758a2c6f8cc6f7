/*
 * Disposes every HomeChara held in an int-keyed table, then empties the table so no disposed
 * entries remain in it.
 */
using System.Collections.Generic;

namespace Earth.PartyUI
{
	namespace Extentions
	{
		public static class HomeCharaTableExtentions
		{
			/// <summary>
			/// HomeCharaを全てDisposeする
			/// </summary>
			/// <param name="table"> table </param>
			public static void Dispose(this Dictionary<int, HomeChara> table)
			{
				foreach (var kv in table)
				{
					kv.Value.Dispose();
				}
				table.Clear();
			}
		}

	}

}
