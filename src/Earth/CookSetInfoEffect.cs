/**
 *	バトルクックインフォセットエフェクト
 */
using Earth;
using Earth.Primitive;
using System;
using UnityEngine;

namespace Earth
{
	namespace BattleUI
	{
		/// <summary>
		/// CookInfoセットエフェクトの生成
		/// </summary>
		public static class CookSetInfoEffect
		{
			public static void Create(
				int partyNum,
				string iconId,
				string msgId,
				Transform trans,
				Action onDispEndAction
			)
			{
				Create(partyNum, iconId, msgId, trans.position, onDispEndAction);
			}

			/// <summary>
			/// Adds a fresh euiBattleCookSetInfoEffect under the window's effect UI and runs its
			/// StartEffect coroutine on that effect UI. The world position is converted to screen
			/// space with BattlePosToScreenPos, and depth is always 0.
			/// </summary>
			public static void Create(
				int partyNum,
				string iconId,
				string msgId,
				Vector3 worldPosition,
				Action onDispEndAction
			)
			{
				euiBattleWindow partyWindow;
				if(Window.Get(partyNum, out partyWindow, false)) {
					euiBattleEffect effectUi = partyWindow.effectUI;
					if(effectUi == null) {
						return;
					}
					var instance = effectUi.AddLayout<euiBattleCookSetInfoEffect>(partyWindow.effectUI.trans);

					// Assigned before the coroutine starts because StartCoroutine runs StartEffect
					// up to its first yield at once, and a load error there already calls destroy,
					// which invokes this callback.
					instance.onDispEndAction = onDispEndAction;
					effectUi.StartCoroutine(
						instance.StartEffect(
							iconId,
							msgId,
							partyWindow.BattlePosToScreenPos(worldPosition),
							effectUi.windowScale,
							0
						)
					);
				}
			}
		}
	}
}
