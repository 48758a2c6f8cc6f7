/*
 * Starts Lua event scripts through the LuaMng singleton when a scene is displayed and at each
 * battle or mission stage. For a scene event, a coroutine polls the created LuaInfo every frame
 * until it reports finished, then runs the optional callback. When no script is created, the
 * callback runs at once and null is returned instead of a coroutine.
 */
using System;
using System.Collections;

namespace Earth.LuaEvent 
{
	public static class Scene {
		public static UnityEngine.YieldInstruction StartDispEvent(euiScene scene, Action onEndEvent = null) {
			LuaMng.LuaInfo info;
			if (SendDispEvent(scene, out info)) {
				return Handle.WaitEndOfEvent(info, onEndEvent);
			}
			if (onEndEvent != null) {
				onEndEvent();
			}
			return null;
		}

		public static bool SendDispEvent(euiScene scene, out LuaMng.LuaInfo info) {
			info = null;
			if (scene != null) {
				// The lookup key is the scene's runtime type name, so a subclass resolves by its
				// own name rather than the declared type.
				info = SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(scene.GetType().ToString(), LuaMng.eReservedFunction.Scene_AfterDisplay);
				return (info != null);
			}
			return false;
		}
	}

	public static class Battle {
		public static void SendMissionPreStart(entityDungeon mission, bool fromQuest) {
			// Both globals are assigned before the null check, so a null mission still resets
			// missionEntity.
			SingletonMonoBehaviour<nguiMng>.instance.missionEntity = mission;
			SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen = fromQuest;
			if (mission == null) {
				return;
			}
			if (mission.IsFieldMission()) {
				SubPartyUI.DownloadMission();
			}
		}

		public static LuaMng.LuaInfo SendMissionStart(int missionType) {
			return SingletonMonoBehaviour<LuaMng>.instance.CreateFromBattle(LuaMng.eReservedFunction.Mission_Start, missionType);
		}

		public static void SendBattleStart(bool isBossBattle) {
			SingletonMonoBehaviour<LuaMng>.instance.CreateFromBattle(LuaMng.eReservedFunction.Battle_Start, isBossBattle);
		}

		public static void SendBattleEnd() {
			SingletonMonoBehaviour<LuaMng>.instance.CreateFromBattle(LuaMng.eReservedFunction.Battle_End);
		}

		public static void SendMissionEnd() {
			SingletonMonoBehaviour<LuaMng>.instance.CreateFromBattle(LuaMng.eReservedFunction.Mission_End);
		}
	}

	public static class Handle {
		public static UnityEngine.YieldInstruction WaitEndOfEvent(LuaMng.LuaInfo info, Action onEndEvent = null) {
			return CoroutineMng.Start(DoWaitEventEnd(info, onEndEvent));
		}

		private static IEnumerator DoWaitEventEnd(LuaMng.LuaInfo info, Action onEndEvent = null) {
			// The callback runs only once isFinish becomes true.
			while (!info.isFinish) {
				yield return 0;
			}

			if (onEndEvent != null) {
				onEndEvent();
			}
		}
	}
}
