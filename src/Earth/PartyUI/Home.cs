/*
 * Static helpers for the party home screen: a layout anchor for lobby item buttons, feature-unlock
 * checks read from the user database, and showing or hiding the top status and top menu scenes
 * through the UI manager. The extension class applies one operation to every character info entry
 * in an int-keyed dictionary, and a coroutine extension delays activating a UI object until it has
 * loaded. Promotion mode is a flag whose setter only exists in builds that define
 * ENABLE_PROMOTION_MODE.
 */
namespace Earth.PartyUI
{
    using Extentions;
    using Util;
    using Util.Extentions;

    using System.Collections;

    using UnityEngine;

    public static class Home
    {

        public const float TopMenuIconHeight = 64f;

        /// <summary>
        /// ロビー上に出るアイテムボタンの基準座標
        /// </summary>
        public static float DeployY
        {
            get
            {
                // Sits one top-menu icon height, scaled to the screen, above the screen bottom;
                // with screenBottom -320 and screenScale 1.5 this gives -320 + 64 × 1.5 = -224.
                return uiUtil.screenBottom + Home.TopMenuIconHeight * uiUtil.screenScale;
            }
        }

        /// <summary>
        /// 表示するUIのチェック用
        /// </summary>
        public enum TopMenu
        {
            Status,
            MainButton,
        };

        /// <summary>
        /// 初回起動がされているか
        /// </summary>
        public static bool IsInitialBoot = true;

        /// <summary>
        /// JOB開放有無
        /// </summary>
        public static bool IsJobActivated
        {
            // Unlocked once the user holds at least one of the item whose key is read from the
            // variable master under CLASS_CHANGE_MENU.
            get { return SingletonMonoBehaviour<dbUser>.instance.CountItem(SingletonMonoBehaviour <dbVariableMast>.instance.GetString("CLASS_CHANGE_MENU")) > 0; }
        }

        /// <summary>
        /// 着せ替え開放有無
        /// </summary>
        public static bool IsDressupActivated
        {
            // A rank equal to GAMEDEFINE.DRESSUP_ACTIVATE_RANK already counts as unlocked.
            get { return SingletonMonoBehaviour<dbUser>.instance.GetRankNum() >= GAMEDEFINE.DRESSUP_ACTIVATE_RANK; }
        }

        /// <summary>
        /// Modelボタン開放有無
        /// </summary>
        public static bool IsAppendSystemActivated
        {
            // True when either job change or dress-up is unlocked.
            get { return IsJobActivated || IsDressupActivated; }
        }


        /// <summary>
        /// トップメニュー画面を開きます.
        /// </summary>
        /// <param name="menu"></param>
        public static void DispTopUI(params TopMenu[] menu)
        {
            // Entries are handled in order; an empty call shows nothing, and a repeated entry asks
            // the manager to show that scene again.
            for (int i = 0; i < menu.Length; ++i)
            {
                if (menu[i] == TopMenu.Status)
                {
                    SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStatus>();
                }
                else if (menu[i] == TopMenu.MainButton)
                {
                    SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
                }
            }
        }

        /// <summary>
        /// トップメニュー画面を閉じます.
        /// </summary>
        /// <param name="menu"></param>
        public static void DispOffTopUI(params TopMenu[] menu)
        {
            // Same mapping as DispTopUI, hiding each listed scene instead of showing it.
            for (int i = 0; i < menu.Length; ++i)
            {
                if (menu[i] == TopMenu.Status)
                {
                    SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStatus>();
                }
                else if (menu[i] == TopMenu.MainButton)
                {
                    SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();
                }
            }
        }

		/// <summary>
        /// 仮称：ユーザーがMAX未満で遊べるプロモーションモードかどうか
        /// MAX未満＝廉価版モードのようなものですが、ただのJOBを横取りするモードではないので名称も仮称としてます。
        /// 依存処理を置くのを防ぐため、CONDITIONALを設け、無効にした時は、タップしてもFalseの挙動しかしないようにします。
        /// </summary>
        public static bool IsPromotionMode { get; private set; }
        /// <summary>
        /// Without ENABLE_PROMOTION_MODE defined, calls to this method are removed at compile time,
        /// so IsPromotionMode keeps its default of false.
        /// </summary>
        [System.Diagnostics.Conditional("ENABLE_PROMOTION_MODE")]
        public static void SetPromotionMode(bool flag)
        {
            // Setting the value it already has returns early.
            if (IsPromotionMode == flag) { return; }

            IsPromotionMode = flag;

            var home = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();

            if (home == null) { return; }
        }
	}
}

namespace Earth.PartyUI.Extentions
{
    using System.Collections;

    public static class PartyTopCharaInfoTableExtentions
    {
        /// <summary>
        /// Returns true for an empty table and false as soon as any entry is still loading.
        /// </summary>
        public static bool IsLoaded(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table)
        {
            foreach (var pair in table)
            {
                if (!pair.Value.isLoaded)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false for an empty table and true on the first entry that reports an error.
        /// </summary>
        public static bool IsError(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table)
        {
            foreach (var pair in table)
            {
                if (pair.Value.isError)
                {
                    return true;
                }
            }
            return false;
        }

        public static void InitObjects(
            this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table,
            System.Action<int> onTapEquipAction
        )
        {
            foreach (var pair in table)
            {
                pair.Value.Init(onTapEquipAction);
            }
        }

        public static void ChangeLoadPriorityAll(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table, int prio)
        {
            foreach (var pair in table)
            {
                pair.Value.ChangeLoadPriority(prio);
            }
        }

        public static void DispObjects(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table)
        {
            foreach (var pair in table)
            {
                pair.Value.Disp();
            }
        }

        public static void DispOffObjects(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table)
        {
            foreach (var pair in table)
            {
                pair.Value.DispOff();
            }
        }

        public static void UpdateMemberStatus(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table)
        {
            foreach (var pair in table)
            {
                pair.Value.UpdateMemberStatus();
            }
        }

        /// <summary>
        /// Every entry is unloaded before the table is emptied; clearing first would leave nothing
        /// to unload.
        /// </summary>
        public static void Dispose(this System.Collections.Generic.Dictionary<int, euiPartyTopCharaInfo> table)
        {
            foreach (var pair in table)
            {
                pair.Value.Unload();
            }
            table.Clear();
        }
    }

    public static class NguiObjectExtentions
    {
        /// <summary>
        /// Polls once per frame until the object reports loaded, then sets its active state; it has
        /// to be run as a coroutine, and it keeps waiting for as long as loading never finishes.
        /// </summary>
        public static IEnumerator SetActiveDelay(this nguiObject self, bool isActive)
        {
            while (!self.isLoaded)
            {
                yield return null;
            }
            uiUtil.SetActive(self, isActive);
        }
    }
}
