/*
 * Routes cook-info requests to the cook info UI of a battle window, found through Window.Get by
 * party number, and returns quietly when the window is absent or has no cookInfoUI. Lock and
 * ResultLock are write-only flags that act only in multiplayer battles. They record lock states in
 * BattleStates and turn touch on the cook button off while locked. ResultLock writes both states
 * at once. While the result lock is on, Lock changes nothing, so ResultLock must be cleared before
 * Lock can take effect again.
 */
using UnityEngine;

namespace Earth
{
	namespace BattleUI
	{
		/// <summary>
		/// CookInfo関連 
		/// </summary>
		public static class CookInfo
		{
			// 状態を元に、動かしていいか
			public static bool Lock {
				set {
					if(!Battle.Multi.Enable) {
						return;
					}
					if(Battle.LuaEvent.BattleStates.Is(Battle.LuaEvent.BattleStates.LockCookInfoForResult)) {
						// いかなる状態でもリザルトが優先
						return;
					}
					// Setting the value it already holds returns early, so repeated sets neither
					// rewrite the state nor touch the UI again.
					if(Battle.LuaEvent.BattleStates.Is(Battle.LuaEvent.BattleStates.LockCookInfo) == value) {
						return;
					}
					Battle.LuaEvent.BattleStates.Set(Battle.LuaEvent.BattleStates.LockCookInfo, value);

					euiBattleWindow partyWindow;
					// Both lock setters always use window 1 rather than a party number.
					if(Window.Get(1, out partyWindow, false)) {
						if(partyWindow.cookInfoUI == null) {
							return;
						}
						// Touch is the inverse of the lock: locking sets SetEnableTouch(false).
						partyWindow.cookInfoUI.SetEnableTouch(!value);
					}
				}
			}

			// 状態を元に、動かしていいか
			public static bool ResultLock {
				set {
					if(!Battle.Multi.Enable) {
						return;
					}
					// いかなる状態でもリザルトが優先
					if(Battle.LuaEvent.BattleStates.Is(Battle.LuaEvent.BattleStates.LockCookInfoForResult) == value) {
						return;
					}
					Battle.LuaEvent.BattleStates.Set(Battle.LuaEvent.BattleStates.LockCookInfoForResult, value);
					// LockCookInfo is written along with the result state, so clearing ResultLock
					// also leaves the ordinary lock off and the button touchable.
					Battle.LuaEvent.BattleStates.Set(Battle.LuaEvent.BattleStates.LockCookInfo, value);

					euiBattleWindow partyWindow;
					if(Window.Get(1, out partyWindow, false)) {
						if(partyWindow.cookInfoUI == null) {
							return;
						}
						partyWindow.cookInfoUI.SetEnableTouch(!value);
					}
				}
			}

	        /// <summary>
	        /// クックインフォ追加
	        /// </summary>
	        public static void AddCookInfo(int partyNum, string cookInfoId)
	        {
				euiBattleWindow partyWindow;
				if(Window.Get(partyNum, out partyWindow, false)) {
					if(partyWindow.cookInfoUI == null) {
						return;
					}
	                partyWindow.cookInfoUI.AddCookInfo(cookInfoId);
	            }
			}

			public static void AddCookInfo(int partyNum, msgInfo info, bool isSet)
			{
				euiBattleWindow partyWindow;
				if(Window.Get(partyNum, out partyWindow, false)) {
					if(partyWindow.cookInfoUI == null) {
						return;
					}
					partyWindow.cookInfoUI.AddCookInfo(info, isSet);
				}
			}

			public static void SetCookSetInfo(int partyNum, string cookInfoId)
			{
				euiBattleWindow partyWindow;
				if(Window.Get(partyNum, out partyWindow, false)) {
					if(partyWindow.cookInfoUI == null) {
						return;
					}
					partyWindow.cookInfoUI.SetCookSetInfo(cookInfoId);
				}
			}

			public static void SetActiveCookSetInfoUI(int partyNum, bool active)
			{
				euiBattleWindow partyWindow;
				if(Window.Get(partyNum, out partyWindow, false)) {
					if(partyWindow.cookInfoUI == null) {
						return;
					}
					partyWindow.cookInfoUI.SetActiveCookSetInfoUI(active);
				}
			}

			public static void Disp(int partyNum)
			{
				euiBattleWindow partyWindow;
				if(Window.Get(partyNum, out partyWindow, false)) {
					if(partyWindow.cookInfoUI == null) {
						return;
					}
					partyWindow.cookInfoUI.Disp();
				}
			}

		}
	}
}
