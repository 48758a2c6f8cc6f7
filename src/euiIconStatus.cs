/*
 * Shows a row of up to IconMax (three) status-effect icons and cycles any extra entries through
 * the last slot. SetStatus keeps one IconParam per status id, SortParamsByRestTurn orders them by
 * remaining turns, and SetIcons assigns the first three to sprites. With more entries, a coroutine
 * swaps the last slot's sprite about once a second, scaled by battle speed. The icon sprites form
 * one static set shared by every instance, loaded through LoadIcons with cached loaded and
 * no-error flags, and ResetableUtil releases them at scene end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiIconStatus : euiLayout
{
	/// <summary>
	/// Scene hooks for the shared icon set: scene start forgets the list and the cached flags, and
	/// scene end unloads the icons.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public ResetableUtil()
		{
		}

		public override void OnStartScene_Impl()
		{
			euiIconStatus.m_spriteAll = null;
			euiIconStatus.m_isLoadedIcons = false;
			euiIconStatus.m_isNotErrorIcons = false;
		}

		public override void OnEndScene_Impl()
		{
			euiIconStatus.UnloadIcons();
		}
	}

	/// <summary>
	/// One active status: its id, its signed rank and its remaining turns (rest, -1 when unknown).
	/// </summary>
	private class IconParam
	{
		/// <summary>
		/// Creation counter that gives each IconParam a sortIdx in creation order. It wraps to 0 on
		/// reaching int.MaxValue, which keeps sortIdx non-negative so the subtraction used when
		/// sorting cannot overflow.
		/// </summary>
		private static int RuntimeIncrimentIndex;

		public string id;

		public int rank;

		public int rest;

		public int sortIdx
		{
			get;
			private set;
		}

		public string iconName
		{
			get
			{
				return euiIconStatus.GetIconName(id, rank);
			}
		}

		public IconParam()
		{
			sortIdx = RuntimeIncrimentIndex;
			RuntimeIncrimentIndex++;
			if (RuntimeIncrimentIndex >= 2147483647)
			{
				RuntimeIncrimentIndex = 0;
			}
		}
	}

	/// <summary>
	/// Wraps one created sprite together with its blink component, which starts at rate 0.
	/// </summary>
	private class Icon
	{
		public EarthUISprite sprite
		{
			get;
			private set;
		}

		public BattleUISpriteBlink blink
		{
			get;
			private set;
		}

		public GameObject gameObject
		{
			get;
			private set;
		}

		public Transform transform
		{
			get;
			private set;
		}

		public int width
		{
			set
			{
				sprite.width = value;
			}
		}

		public int height
		{
			set
			{
				sprite.height = value;
			}
		}

		public int depth
		{
			set
			{
				sprite.depth = value;
			}
		}

		public Icon(EarthUISprite sprite)
		{
			this.sprite = sprite;
			gameObject = sprite.gameObject;
			transform = sprite.transform;
			blink = NGUITools.AddMissingComponent<BattleUISpriteBlink>(sprite.gameObject);
			blink.SetBlinkSpeedRate(0);
		}

		/// <summary>
		/// Values up to 2 pass straight to the blink component and larger values become -1. Callers
		/// pass the rest turn count, so rest 1 gives 1, while rest 5 and rest -1 both give -1.
		/// </summary>
		public void SetBlinkSpeedRate(int rank)
		{
			blink.SetBlinkSpeedRate((rank <= 2) ? rank : (-1));
		}
	}

	private const float IconSwitchTime = 1f;

	/// <summary>
	/// Rest value used by SetStatus(id, rank); it falls outside the 0 to 2 groups in the sort.
	/// </summary>
	public const int InvalidRestNum = -1;

	public static readonly int IconMax = 3;

	public static string CookIconId = "icon_cook";

	private euiIconStatus.Icon[] m_icons;

	private List<euiIconStatus.IconParam> m_params;

	private int m_iconSize = 64;

	private int m_iconDepth;

	private IEnumerator m_update;

	private float m_time;

	private int m_lastIcon;

	/// <summary>
	/// Shared icon sprite names for all instances; null until LoadIcons runs. The two flags below
	/// cache a positive load result and a clean error check until the next load or unload.
	/// </summary>
	private static List<string> m_spriteAll = null;

	private static bool m_isLoadedIcons;

	private static bool m_isNotErrorIcons;

	/// <summary>
	/// A null status counts as bad.
	/// </summary>
	public static bool IsBad(StatusAddition status)
	{
		return (status == null) ? true : IsBad(status.entity, status.GetRank());
	}

	/// <summary>
	/// For pattern 2, a status is bad only with a negative rank. Otherwise it is good only with a
	/// positive rank and an icon pattern that has an up variant; a null entity counts as bad.
	/// </summary>
	public static bool IsBad(entityStatusChange entity, int rank)
	{
		if (entity != null)
		{
			if (entity.pattern == 2)
			{
				return rank < 0;
			}
			if (rank > 0 && (entity.iconPattern == entityStatusChange.eIconPattern.Up1 || entity.iconPattern == entityStatusChange.eIconPattern.Up2 || entity.iconPattern == entityStatusChange.eIconPattern.Up1Down1 || entity.iconPattern == entityStatusChange.eIconPattern.Up2Down2))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Maps a status and rank to a sprite name. The cook id maps to itself, and rank 0, an unknown
	/// id or an empty icon id give null. The rank's sign is then set from IsBad and the pattern
	/// picks the suffix: for Up2Down2, rank 2 is good and gives "_a2", while rank -2 is bad and
	/// gives "_b2". A pattern with no variant for that sign gives null.
	/// </summary>
	public static string GetIconName(string id, int rank)
	{
		if (id == CookIconId)
		{
			return CookIconId;
		}
		entityStatusChange statusChange;
		if (rank != 0 && SingletonMonoBehaviour<dbStatusChange>.instance.Get(id, out statusChange))
		{
			if (string.IsNullOrEmpty(statusChange.iconId))
			{
				return null;
			}
			rank = ((!IsBad(statusChange, rank)) ? Mathf.Abs(rank) : (-Mathf.Abs(rank)));
			switch (statusChange.iconPattern)
			{
			case entityStatusChange.eIconPattern.Up1:
				return (rank <= 0) ? null : (statusChange.iconId + "_a1");
			case entityStatusChange.eIconPattern.Up2:
				return (rank <= 0) ? null : ((rank != 1) ? (statusChange.iconId + "_a2") : (statusChange.iconId + "_a1"));
			case entityStatusChange.eIconPattern.Down1:
				return (rank >= 0) ? null : (statusChange.iconId + "_b1");
			case entityStatusChange.eIconPattern.Down2:
				return (rank >= 0) ? null : ((rank != -1) ? (statusChange.iconId + "_b2") : (statusChange.iconId + "_b1"));
			case entityStatusChange.eIconPattern.Up1Down1:
				return (rank == 0) ? null : ((0 >= rank) ? (statusChange.iconId + "_b1") : (statusChange.iconId + "_a1"));
			case entityStatusChange.eIconPattern.Up2Down2:
				return (rank == 0) ? null : ((rank != 1) ? ((rank != -1) ? ((0 >= rank) ? (statusChange.iconId + "_b2") : (statusChange.iconId + "_a2")) : (statusChange.iconId + "_b1")) : (statusChange.iconId + "_a1"));
			}
		}
		return null;
	}

	/// <summary>
	/// Fetches the name list only once and adds the cook icon before requesting every sprite at
	/// priority pri. The cached flags are reset on every call so the next checks rescan.
	/// </summary>
	public static void LoadIcons(int pri = 40)
	{
		if (m_spriteAll == null)
		{
			m_spriteAll = SingletonMonoBehaviour<dbStatusChange>.instance.GetIconNameAll();
			if (m_spriteAll != null)
			{
				if (!m_spriteAll.Contains(CookIconId))
				{
					m_spriteAll.Add(CookIconId);
				}
				for (int i = m_spriteAll.Count - 1; i >= 0; i--)
				{
					SingletonMonoBehaviour<nguiSpriteMng>.instance.Load(m_spriteAll[i], pri);
				}
			}
		}
		m_isLoadedIcons = false;
		m_isNotErrorIcons = false;
	}

	/// <summary>
	/// Releases every shared sprite and drops the list, so a later LoadIcons fetches it again.
	/// </summary>
	public static void UnloadIcons()
	{
		if (m_spriteAll != null)
		{
			for (int i = m_spriteAll.Count - 1; i >= 0; i--)
			{
				if (!string.IsNullOrEmpty(m_spriteAll[i]))
				{
					SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload(m_spriteAll[i]);
				}
			}
			m_spriteAll = null;
		}
		m_isLoadedIcons = false;
		m_isNotErrorIcons = false;
	}

	/// <summary>
	/// A missing list counts as loaded. A true result is cached, while a false one is recomputed on
	/// the next call.
	/// </summary>
	public static bool IsLoadedIcons()
	{
		if (m_isLoadedIcons)
		{
			return true;
		}
		if (m_spriteAll != null)
		{
			for (int i = m_spriteAll.Count - 1; i >= 0; i--)
			{
				if (!string.IsNullOrEmpty(m_spriteAll[i]) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(m_spriteAll[i]))
				{
					return false;
				}
			}
		}
		m_isLoadedIcons = true;
		return true;
	}

	/// <summary>
	/// Only the no-error result is cached, so a reported error is checked again on each call.
	/// </summary>
	public static bool IsErrorIcons()
	{
		if (m_isNotErrorIcons)
		{
			return false;
		}
		if (m_spriteAll != null)
		{
			for (int i = m_spriteAll.Count - 1; i >= 0; i--)
			{
				if (!string.IsNullOrEmpty(m_spriteAll[i]) && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError(m_spriteAll[i]))
				{
					return true;
				}
			}
		}
		m_isNotErrorIcons = true;
		return false;
	}

	public static void ChangeIconsLoadPriority(int pri)
	{
		if (m_spriteAll != null)
		{
			for (int i = m_spriteAll.Count - 1; i >= 0; i--)
			{
				if (!string.IsNullOrEmpty(m_spriteAll[i]))
				{
					uiUtil.ChangeSpriteLoadPriority(m_spriteAll[i], pri);
				}
			}
		}
	}

	/// <summary>
	/// Creates the IconMax sprites once, named status1 onward under this object, and lays them out
	/// through iconSize before re-applying visibility.
	/// </summary>
	public void Load()
	{
		if (m_icons == null)
		{
			m_icons = new euiIconStatus.Icon[IconMax];
			for (int i = 0; i < IconMax; i++)
			{
				m_icons[i] = new euiIconStatus.Icon(uiUtil.CreateSpriteObject("status" + (i + 1), base.gameObject, null));
			}
			iconSize = m_iconSize;
		}
		SetVisible(m_visible);
	}

	/// <summary>
	/// Stops the cycling coroutine before the icon objects are destroyed.
	/// </summary>
	public override void Unload()
	{
		StopUpdateIcons();
		if (m_icons != null)
		{
			for (int i = 0; i < IconMax; i++)
			{
				if (m_icons[i] != null)
				{
					uiUtil.Destroy(m_icons[i].transform);
				}
			}
			m_icons = null;
		}
		base.Unload();
	}

	public override bool isLoaded
	{
		get
		{
			return IsLoadedIcons();
		}
	}

	public override bool isError
	{
		get
		{
			return IsErrorIcons();
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		ChangeIconsLoadPriority(pri);
	}

	public void SetStatus(string id, int rank)
	{
		SetStatus(id, rank, -1);
	}

	/// <summary>
	/// An existing id is removed when rank is 0 and updated otherwise. A new id with a nonzero rank
	/// goes to the front of the list, and rank 0 for an unknown id changes nothing. The list is
	/// then re-sorted and the sprites refreshed.
	/// </summary>
	public void SetStatus(string id, int rank, int rest)
	{
		if (m_params == null)
		{
			m_params = new List<euiIconStatus.IconParam>();
		}
		bool found = false;
		for (int i = m_params.Count - 1; i >= 0; i--)
		{
			if (m_params[i].id == id)
			{
				if (rank == 0)
				{
					m_params.RemoveAt(i);
				}
				else
				{
					m_params[i].rank = rank;
					m_params[i].rest = rest;
				}
				found = true;
				break;
			}
		}
		if (!found && rank != 0)
		{
			euiIconStatus.IconParam iconParam = new euiIconStatus.IconParam();
			iconParam.id = id;
			iconParam.rank = rank;
			iconParam.rest = rest;
			m_params.Insert(0, iconParam);
		}
		SortParamsByRestTurn();
		SetIcons();
	}

	/// <summary>
	/// Rebuilds the list as entries with rest 0, then 1, then 2, each group in creation order,
	/// followed by every other entry in its current order. Because new ids are inserted at the
	/// front, the newest comes first among the other rests. For example, A rest -1, B rest 2, C
	/// rest 0 becomes C, B, A.
	/// </summary>
	private void SortParamsByRestTurn()
	{
		SortedDictionary<int, List<euiIconStatus.IconParam>> sortedDictionary = new SortedDictionary<int, List<euiIconStatus.IconParam>>();
		List<euiIconStatus.IconParam> list = new List<euiIconStatus.IconParam>();
		for (int i = 0; i <= 2; i++)
		{
			// Copies the loop index so each predicate sees its own value.
			int rest = i;
			sortedDictionary[i] = m_params.FindAll((euiIconStatus.IconParam item) => item.rest == rest);
		}
		for (int i = 0; i <= 2; i++)
		{
			sortedDictionary[i].Sort(delegate(euiIconStatus.IconParam x, euiIconStatus.IconParam y)
			{
				return x.sortIdx - y.sortIdx;
			});
			list.AddRange(sortedDictionary[i]);
		}
		for (int j = 0; j < m_params.Count; j++)
		{
			if (!list.Contains(m_params[j]))
			{
				list.Add(m_params[j]);
			}
		}
		m_params.Clear();
		m_params.AddRange(list);
	}

	public void ClearStatus()
	{
		ClearStatus(false);
	}

	/// <summary>
	/// Drops every entry. With restCook, the cook icon is added back through SetStatus, which also
	/// refreshes; otherwise SetIcons hides all slots and stops cycling.
	/// </summary>
	public void ClearStatus(bool restCook)
	{
		if (m_params != null)
		{
			m_params.Clear();
			m_params = null;
		}
		if (restCook)
		{
			SetCookStatus();
		}
		else
		{
			SetIcons();
		}
	}

	public void SetCookStatus()
	{
		SetStatus(CookIconId, 1);
	}

	/// <summary>
	/// Shows the first IconMax entries and hides slots that have no entry or no icon name. Up to
	/// IconMax entries stops the coroutine, which also applies blink rates. More entries restart
	/// the timer and set m_lastIcon to the last slot, so the first switch shows index IconMax.
	/// </summary>
	private void SetIcons()
	{
		if (m_icons != null)
		{
			int paramCount = (m_params != null) ? m_params.Count : 0;
			for (int i = 0; i < IconMax; i++)
			{
				string iconName = (i < paramCount) ? m_params[i].iconName : null;
				if (!string.IsNullOrEmpty(iconName))
				{
					uiUtil.SetSprite(m_icons[i].sprite, iconName);
					uiUtil.SetActive(m_icons[i].gameObject, true);
				}
				else
				{
					uiUtil.SetActive(m_icons[i].gameObject, false);
				}
			}
			if (paramCount <= IconMax)
			{
				StopUpdateIcons();
			}
			else
			{
				m_time = 0f;
				m_lastIcon = IconMax - 1;
				StartUpdateIcons();
			}
		}
	}

	public int iconSize
	{
		get
		{
			return m_iconSize;
		}
		// Resizes every icon and lays them out left to right, starting from half a size: size 64
		// puts them at x 32, 96 and 160.
		set
		{
			m_iconSize = value;
			if (m_icons != null)
			{
				Vector3 zero = Vector3.zero;
				zero.x = Mathf.Round((float)((double)m_iconSize / 2.0));
				for (int i = 0; i < IconMax; i++)
				{
					m_icons[i].width = m_iconSize;
					m_icons[i].height = m_iconSize;
					m_icons[i].transform.localPosition = zero;
					zero.x += (float)m_iconSize;
				}
			}
		}
	}

	public int iconDepth
	{
		get
		{
			return m_iconDepth;
		}
		set
		{
			m_iconDepth = value;
			if (m_icons != null)
			{
				for (int i = 0; i < IconMax; i++)
				{
					m_icons[i].depth = m_iconDepth;
				}
			}
		}
	}

	/// <summary>
	/// Every second of battle-scaled time, the last slot shows the next entry after index IconMax -
	/// 1, wrapping back to that index. With five entries it shows indices 3, 4, 2, 3 and so on,
	/// while the first two slots stay fixed. An empty icon name keeps the previous sprite. The loop
	/// ends, clearing m_update, once the icons or entries are gone.
	/// </summary>
	private IEnumerator UpdateIcons()
	{
		while (m_icons != null && m_params != null)
		{
			m_time += Time.deltaTime * SingletonMonoBehaviour<system>.instance.speedBattleTrue;
			if (m_time >= 1f)
			{
				m_time = 0f;
				m_lastIcon++;
				if (m_params.Count <= m_lastIcon)
				{
					m_lastIcon = IconMax - 1;
				}
				string iconName = m_params[m_lastIcon].iconName;
				if (!string.IsNullOrEmpty(iconName))
				{
					int lastSlot = IconMax - 1;
					uiUtil.SetSprite(m_icons[lastSlot].sprite, iconName);
					m_icons[lastSlot].SetBlinkSpeedRate(m_params[m_lastIcon].rest);
				}
			}
			yield return null;
		}
		m_update = null;
		yield break;
	}

	/// <summary>
	/// Starts the coroutine only when none is running.
	/// </summary>
	private void StartUpdateIcons()
	{
		if (m_update == null)
		{
			m_update = UpdateIcons();
			CoroutineMng.Start(m_update);
		}
	}

	/// <summary>
	/// Stops cycling and sets each shown slot's blink rate from its entry's rest.
	/// </summary>
	private void StopUpdateIcons()
	{
		if (m_update != null)
		{
			CoroutineMng.Stop(m_update);
			m_update = null;
		}
		if (m_params != null && m_icons != null)
		{
			for (int i = 0; i < m_params.Count && i < IconMax; i++)
			{
				m_icons[i].SetBlinkSpeedRate(m_params[i].rest);
			}
		}
	}
}
