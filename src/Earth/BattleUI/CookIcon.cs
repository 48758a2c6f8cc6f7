/*
 * Shows a cook icon effect in a party's battle window. It returns quietly when the window or its
 * effect UI is missing; otherwise it adds an euiBattleCookIcon layout under the effect UI and runs
 * that layout's StartEffect coroutine on the effect UI, at the screen position of the given
 * Transform.
 */
using System;
using UnityEngine;
using Earth;

namespace Earth.BattleUI
{
    public static class CookIcon
    {
        /// <param name="partyNum">パーティ番号</param>
        /// <param name="iconId">指定する料理アイコンのID</param>
        /// <param name="trans">アイコン表示位置に指定するTransform</param>
        /// <param name="onDispEndAction">エフェクト表示終了時に実行する処理</param>
        public static void Create(int partyNum, string iconId, Transform trans, Action onDispEndAction)
        {
            euiBattleWindow uiSystem;
            if (!Window.Get(partyNum, out uiSystem)) return;

            euiBattleEffect epUI = uiSystem.effectUI;
            if (epUI == null) return;
            var cookIcon = epUI.AddLayout<euiBattleCookIcon>(uiSystem.effectUI.trans);
            epUI.StartCoroutine(cookIcon.StartEffect(iconId, uiSystem.BattlePosToScreenPos(trans.position), epUI.windowScale, 0, onDispEndAction));
        }
    }
}
