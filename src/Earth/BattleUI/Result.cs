/*
 * Opens the battle result screens through static entry points. Each entry point creates or fetches
 * its scene through the UI manager singleton, hands over the caller's data and end callback, and
 * then starts or displays it. Result.Open also pauses sub-party 1's battle shortly afterwards, and
 * StartClearEffect plays the clear jingle along with its visual effect. ResultTarget splits
 * loading from showing: Load must run first, because Open only shows a scene that already exists
 * and does nothing otherwise.
 */
using System;
using System.Collections;
using UnityEngine;

using static Earth.Effect;

namespace Earth.BattleUI
{
    public static class Result
    {
        public static void Open(int partyNum, Action onResultEndAction)
        {
            var sceneResult = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleResult>();
            sceneResult.partyNum = partyNum;
            sceneResult.OnResultEndAction = onResultEndAction;
            sceneResult.StartScene();

            // The pause applies only outside field missions, or when sub-party 1 is in a boss
            // battle. On a non-boss field mission the battle keeps running behind the result
            // screen.
            if (!SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField ||
                SingletonMonoBehaviour<SubPartyMng>.instance.Get(1).isBossBattle)
            {
                CoroutineMng.Start(DoPauseBattle());
            }
        }
        /// <summary>
        /// Applies the pause 0.1 seconds later instead of in the same frame that StartScene ran.
        /// </summary>
        static IEnumerator DoPauseBattle() {
            yield return new WaitForSeconds(0.1f);
            SingletonMonoBehaviour<SubPartyMng>.instance.PauseBattle(1, true);
        }

        public static void StartClearEffect() {
            SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleDUNGEON_CLEAR", true);
            BunchSelfManaged.CreateDungeonClear();
        }

    }


    public static class ResultTarget
    {
        public static void Load(entityDungeon entDungeon, Action onEndAction) {
            var sceneResultTarget = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleResultTarget>();
            sceneResultTarget.m_entDungeon = entDungeon;
            sceneResultTarget.m_closeCallBack = onEndAction;
            sceneResultTarget.StartScene();
        }
        public static void Open() {
            var sceneResultTarget = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResultTarget>();
            if (sceneResultTarget != null) {
                sceneResultTarget.Disp();
            }
        }
    }


    public static class ResultFriend
    {
        public static void Open(Action onRequestEndAction)
        {
            var scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBattleResultFriend>();

            // When no scene is returned, the callback is neither stored nor called here.
            if (scene != null)
            {
                scene.OnRequestEndAction = onRequestEndAction;
                scene.Disp();
            }
        }
    }


    public static class ResultFirstContact
    {
        public static void Open(Action onRequestEndAction)
        {
            var scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBattleResultFirstContact>();

            if (scene != null)
            {
                scene.OnRequestEndAction = onRequestEndAction;
                scene.Disp();
            }
        }
    }
}
