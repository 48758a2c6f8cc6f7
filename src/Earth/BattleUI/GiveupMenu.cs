/*
 * Drives one shared euiBattleGiveup scene per battle, tagged with a party number: openers create
 * it if absent, store the party and close callback, then start giveup or revive mode. Unload and
 * ForceClose act only when the stored party number matches.
 */
using System;

namespace Earth.BattleUI
{
    public static class GiveupMenu
    {
        /// <summary>
        /// Type codes that CheckRevive and CheckGiveup compare against.
        /// </summary>
        public static readonly int TypeRevive = 1;
        public static readonly int TypeGiveup = 2;

        public static void Preload(int partyNum)
        {
            euiBattleGiveup g = nguiMng.instance.AddMissingScene<euiBattleGiveup>(-1);
            g.partyNum = partyNum;
            g.StartScene();
        }

        public static void Unload(int partyNum)
        {
            euiBattleGiveup g = nguiMng.instance.GetScene<euiBattleGiveup>();
            if (g == null)
                return;
            if (g.partyNum != partyNum)
                return;
            g.EndScene();
        }

        public static void OpenGiveup(int partyNum, Action<bool> onGiveupUICloseAction)
        {
            euiBattleGiveup g = nguiMng.instance.AddMissingScene<euiBattleGiveup>(-1);
            g.partyNum = partyNum;
            g.OnGiveupUICloseAction = onGiveupUICloseAction;
            g.InitializeAndOpenGiveup();
        }

        public static void OpenRevive(int partyNum, Action<bool> onReviveUICloseAction)
        {
            euiBattleGiveup g = nguiMng.instance.AddMissingScene<euiBattleGiveup>(-1);
            g.partyNum = partyNum;
            // Revive uses the same callback field as giveup, so one slot carries the close result
            // for both modes.
            g.OnGiveupUICloseAction = onReviveUICloseAction;
            g.InitializeAndOpenRevive();
        }

        public static void ForceClose(int partyNum)
        {
            euiBattleGiveup g = nguiMng.instance.GetScene<euiBattleGiveup>();
            if (g == null)
                return;
            // Unlike Unload, an inactive scene is left alone here.
            if (!g.IsActive())
                return;
            if (g.partyNum != partyNum)
                return;
            // Cleared before DispOff, so the scene no longer holds the earlier caller's callback
            // once it closes.
            g.OnGiveupUICloseAction = null;
            g.DispOff();
        }

        public static bool CheckRevive(int type)
        {
            return (type == TypeRevive);
        }

        public static bool CheckGiveup(int type)
        {
            return (type == TypeGiveup);
        }
    }
}
