/*
 * Applies one call to every BattleTreasureListItem in a list, so a whole list can be shown,
 * hidden, made touchable or released at once; Dispose also empties the list afterwards.
 */
using System.Collections.Generic;

namespace Earth.Battle.Extentions
{
	public static class BattleTreasureListItemListExtentions
	{
		public static void Disp(this List<BattleTreasureListItem> list)
		{
			foreach (BattleTreasureListItem item in list)
			{
				item.Disp();
			}
		}

		public static void DispOff(this List<BattleTreasureListItem> list)
		{
			foreach (BattleTreasureListItem item in list)
			{
				item.DispOff();
			}
		}

		public static void TouchEnable(this List<BattleTreasureListItem> self, bool enable)
		{
			foreach (BattleTreasureListItem item in self)
			{
				item.SetEnableIconTouch(enable);
			}
		}

		public static void Dispose(this List<BattleTreasureListItem> list)
		{
			foreach (BattleTreasureListItem item in list)
			{
				item.Dispose();
			}
			// Items are disposed before the list is cleared, so the list never keeps references to
			// released items.
			list.Clear();
		}
	}
}
