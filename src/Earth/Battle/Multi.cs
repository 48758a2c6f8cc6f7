/*
 * Answers multiplayer questions for battle code: whether the session is multiplayer, which slot
 * and player belong to this client, and who leads. Each member checks Enable first and returns a
 * fixed single-player answer (UNKNOWN, true or 0), so callers can use the same code in both modes
 * without checking the mode themselves.
 */
namespace Earth.Battle
{
	public static class Multi
	{
		/// <summary>
		/// Every other member reads this first, so it is evaluated again on each call.
		/// </summary>
		public static bool Enable => SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti();

		public static eBATTLE_INDEX MyIndex
		{
			get
			{
				if (!Enable)
				{
					return eBATTLE_INDEX.UNKNOWN;
				}
				return SingletonMonoBehaviour<SubPartyMng>.instance.connect.GetMyBattleIndex();
			}
		}

		public static bool IsParent
		{
			get
			{
				if (!Enable)
				{
					return true;
				}
				return SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent();
			}
		}

		public static bool IsStoryLeader
		{
			get
			{
				if (!Enable)
				{
					return true;
				}
				// The story leader is the player whose user code equals the scene's story leader
				// id.
				return SingletonMonoBehaviour<dbUser>.instance.GetUserCode(null) == Earth.Multi.Scene.GetStoryLeaderId();
			}
		}

		public static int GetPlayerNumber(string userCode)
		{
			if (!Enable)
			{
				return 0;
			}
			// A player who is known but not enabled reports -1 instead of a number; a player who
			// is not found still goes to the manager's own lookup.
			PlayerInfo player = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayer(userCode);
			if (player != null && !player.enable)
			{
				return -1;
			}
			return SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(userCode);
		}

		/// <summary>
		/// Unlike GetPlayerNumber, this skips the enabled check.
		/// </summary>
		public static int GetRawPlayerNumber(string userCode)
		{
			if (!Enable)
			{
				return 0;
			}
			return SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNumber(userCode);
		}

		public static bool GetPlayerOnline(int index)
		{
			if (!Enable)
			{
				return true;
			}
			return SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerOnline(index);
		}

		public static bool GetPlayerOnlineForLuckyBonus(int index)
		{
			if (!Enable)
			{
				return true;
			}
			// Same as GetPlayerOnline except for the extra true argument given to the manager.
			return SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerOnline(index, true);
		}

		public static bool IsMyChara(int partyOrder)
		{
			// The order is always treated as a player slot; an order outside 1 to 4 becomes
			// UNKNOWN before the connection is asked.
			return IsMyChara(Index.GetIndex(partyOrder, isEnemy: false));
		}

		public static bool IsMyChara(eBATTLE_INDEX index)
		{
			if (!Enable)
			{
				return true;
			}
			return SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara(index);
		}
	}
}
