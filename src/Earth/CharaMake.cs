/*
 * Static entry points that open the character-creation scene through the nguiMng singleton and
 * keep the party members it produces in nguiMng.charaMakeInfo. Load creates the scene and
 * registers SetInfo as its finish callback, so the finished names and appearance descriptions are
 * copied into that shared info object. Apply on that object starts at once only when UI.SceneMode
 * is nonzero. Otherwise a caller checks IsValidInfo, then calls ApplyInfo and polls IsUpdateInfo.
 * ClearInfo drops the shared object.
 */
using UnityEngine;
using Earth;
using Earth.Util;

namespace Earth
{
	public static class CharaMake
	{
		private const int DefaultPartyOrder = 0;

		public static void Start(bool saloon, int partyOrder = 0)
		{
			euiCharaMake ui = Load(saloon, partyOrder);
			if (ui != null)
			{
				ui.Disp();
			}
		}

		/// <summary>
		/// Returns null and creates nothing when partyOrder exceeds PARTY_PLAYER_MEMBER_MAX or when
		/// a scene of this type already exists, so a second call never opens a duplicate.
		/// </summary>
		public static euiCharaMake Load(bool saloon, int partyOrder = 0)
		{
			if (GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX < partyOrder)
			{
				return null;
			}
			if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiCharaMake>() != null)
			{
				return null;
			}
			// Party order is one-based here and is turned into a zero-based slot: order 2 gives 1,
			// while the default 0 or any negative order gives -1.
			sbyte onlyCharaNum = (sbyte)((0 < partyOrder) ? (partyOrder - 1) : (-1));
			euiCharaMake ui = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMake>(-1);
			ui.onlyCharaNum = onlyCharaNum;
			ui.saloonMode = saloon;
			// SetInfo receives the scene's result when it finishes.
			ui.SetCallbackFinish(SetInfo);
			ui.StartScene();
			return ui;
		}

		public static bool Exists()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiCharaMake>() != null;
		}

		public static bool IsLoaded()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.IsInitScene<euiCharaMake>();
		}

		public static void Disp()
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiCharaMake>();
		}

		/// <summary>
		/// Each array must hold at least PARTY_PLAYER_MEMBER_MAX entries, because element i is read
		/// for every slot with no length check. Entry i is stored under party order i + 1. If
		/// either array is null, nothing is stored.
		/// </summary>
		public static void SetInfo(string[] name, AvatarBase.DESC[] desc)
		{
			if (name == null || desc == null)
			{
				return;
			}
			euiCharaMakeInfo info = SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo;
			if (info == null)
			{
				info = (SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo = new euiCharaMakeInfo());
			}
			for (int i = 0; i < GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
			{
				info.SetInfo(i + 1, name[i], desc[i]);
			}
			// In any scene mode other than 0, the stored members are pushed out immediately rather
			// than waiting for a later ApplyInfo.
			if (UI.SceneMode != 0)
			{
				ApplyInfo();
			}
		}

		public static bool IsMaking()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiCharaMake>();
		}

		public static bool IsValidInfo()
		{
			euiCharaMakeInfo info = SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo;
			if (info == null)
			{
				return false;
			}
			// Orders run from 1 to the maximum, matching the i + 1 used by SetInfo. A single empty
			// slot makes the whole set invalid.
			for (int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
			{
				if (info.GetInfo(i) == null)
				{
					return false;
				}
			}
			return true;
		}

		public static euiCharaMakeInfo GetInfo()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo;
		}

		/// <summary>
		/// info.Clear also stops a running apply coroutine before the shared reference is dropped.
		/// </summary>
		public static void ClearInfo()
		{
			euiCharaMakeInfo info = SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo;
			if (info != null)
			{
				info.Clear();
				SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo = null;
			}
		}

		public static void ApplyInfo()
		{
			euiCharaMakeInfo info = SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo;
			if (info != null)
			{
				info.Apply();
			}
		}

		public static bool IsUpdateInfo()
		{
			euiCharaMakeInfo info = SingletonMonoBehaviour<nguiMng>.instance.charaMakeInfo;
			return (info != null) ? info.IsUpdate() : false;
		}
	}
}
