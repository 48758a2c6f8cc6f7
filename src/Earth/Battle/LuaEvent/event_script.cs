/*
 * Static front ends over the battle check module's shared state: BattleStates reads and writes
 * numbered flags in its bit set, and BattleVariables reads and writes its int and float
 * dictionaries by id. Flag calls outside the valid range do nothing, and reads of flags or
 * variables that were never set return false or 0.
 */
using UnityEngine;

namespace Earth.Battle.LuaEvent
{
	public static class BattleStates
	{
		public const int InBattle = 0;
		public const int InEvent = 1;
		public const int IsFirstTurnEffectEnded = 2;
		public const int LockCookInfoWindow = 3;
		public const int LockCookInfo = 4;
		public const int LockCookInfoForResult = 5;
		/// <summary>
		/// StateMax is an exclusive bound rather than a state, so the valid flags are 0 through 5.
		/// </summary>
		public const int StateMax = 6;

		public static void Set(int flag)
		{
			// Out-of-range flags are ignored, so Set(6) or Set(-1) changes nothing, and Is returns
			// false for them below.
			if (0 > flag || flag >= StateMax) return;
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleStates.Set(flag, true);
		}

		public static void Set(int flag, bool value)
		{
			if (0 > flag || flag >= StateMax) return;
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleStates.Set(flag, value);
		}

		public static void Reset(int flag)
		{
			if (0 > flag || flag >= StateMax) return;
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleStates.Set(flag, false);
		}

		public static bool Is(int flag)
		{
			if (0 > flag || flag >= StateMax) return false;
			return SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleStates[flag];
		}
	}

	public static class BattleVariables
	{
		public const int EffectPlaySpeed = 0;

		public static int GetInt(int id)
		{
			int value;
			// TryGetValue leaves value at 0 when the id is absent, so an unset variable reads as 0
			// instead of throwing.
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleIntVariables.TryGetValue(id, out value);
			return value;
		}

		public static void SetInt(int id, int value)
		{
			// The indexer adds or overwrites, so an id needs no prior registration before it is
			// set.
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleIntVariables[id] = value;
		}

		public static float GetFloat(int id)
		{
			float value;
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleFloatVariables.TryGetValue(id, out value);
			return value;
		}

		public static void SetFloat(int id, float value)
		{
			SingletonMonoBehaviour<BattleLuaEventCheckModule>.instance.battleFloatVariables[id] = value;
		}
	}
}
