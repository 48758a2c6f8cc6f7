/*
 * Static helpers that look up a party's battle window through Window.Get and pass each request to
 * its item UI. When the window or its itemUI is missing they do nothing, IsOpen returns false and
 * GetItemUIContinueData falls back to ItemUIContinueData.Identity. Touch state and item recast
 * move together: turning touch off pauses the recast, and turning it on resumes it.
 */
using Earth;
using Earth.Battle;

namespace Earth.BattleUI
{
	public static class Item
	{
		public static void Enable(int partyNum, bool enable)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					// Both the external button flag and the touch flag take the same value, and
					// the recast timer is left as it is, unlike EnableTouch and DisableTouch.
					item.extCanButtonTouch = enable;
					item.canTouch = enable;
				}
			}
		}

		public static void Disp(int partyNum)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				if (win.itemUI != null)
				{
					win.itemUI.Disp();
				}
			}
		}

		public static void DispOff(int partyNum)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				if (win.itemUI != null)
				{
					win.itemUI.DispOff();
				}
			}
		}

		public static void Close(int partyNum, bool enable)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					// The panel is closed first, then touch and recast follow the flag: false
					// pauses the recast, true resumes it.
					item.OnTouchClose(null);
					item.canTouch = enable;
					if (!enable)
					{
						item.PauseItemRecast();
					}
					else
					{
						item.ResumeItemRecast();
					}
				}
			}
		}

		public static bool IsOpen(int partyNum)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					return item.isOpen;
				}
			}
			return false;
		}

		public static void EnableTouch(int partyNum)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					item.canTouch = true;
					item.ResumeItemRecast();
				}
			}
		}

		public static void DisableTouch(int partyNum)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					item.canTouch = false;
					item.PauseItemRecast();
					// Here the panel closes only after touch is off and the recast is paused, the
					// reverse of the order in Close.
					item.OnTouchClose(null);
				}
			}
		}

		public static ItemUIContinueData GetItemUIContinueData(int partyNum)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					return item.StoreItemUIContinueData();
				}
			}
			// With no window or no item UI the caller still gets a usable value, which can be
			// handed back to SetContinueData unchanged.
			return ItemUIContinueData.Identity;
		}

		public static void SetContinueData(int partyNum, ItemUIContinueData continueData)
		{
			euiBattleWindow win;
			if (Window.Get(partyNum, out win))
			{
				euiBattleItem item = win.itemUI;
				if (item != null)
				{
					item.SetContinueData(continueData);
				}
			}
		}
	}
}
