/*
 * Displays the skill-orb detail panel for one skill, using either an armor-style panel (index 0)
 * or a weapon-style panel (index 1). Both panels are held in parallel two-element arrays indexed
 * the same way. Load picks and requests the panel prefab plus the category and rank sprites, and
 * the load-state properties report whether those assets are ready. UpdateIconPanel first calls
 * Init, which instantiates each requested panel once its asset is ready and caches its child
 * widgets, then fills the matching panel from the current infoSkillOrb. SetVisible and the display
 * setters call UpdateIconPanel again, so the panel is refreshed when it is shown or a setting
 * changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class euiIconSkillSimpleDetail : euiLayout
{
	/// <summary>
	/// Skill currently shown; null makes SetVisible hide the icon and makes the parameterless
	/// UpdateIconPanel do nothing.
	/// </summary>
	protected infoSkillOrb m_infoSkill;
	/// <summary>
	/// True once every requested panel has been instantiated; Load clears it so Init runs again on
	/// the next update.
	/// </summary>
	private bool isInit;
	/// <summary>
	/// Loaded panel assets: index 0 is the armor panel and index 1 the weapon panel. Every other
	/// two-element array below uses the same index.
	/// </summary>
	private nguiObject[] m_skillPanel = new nguiObject[2];

	/// <summary>
	/// Instances created from m_skillPanel by InitWeapon and InitProtector, parented to this
	/// layout.
	/// </summary>
	private GameObject[] m_objSkillPanel = new GameObject[2];

	/// <summary>
	/// Per-category icon sprite names used when a skill is filled in, built by Load as
	/// "button_skill0" followed by the category's integer value.
	/// </summary>
	private Dictionary<eSKILL_CATEGORY, string> m_skillIconSprite1 = new Dictionary<eSKILL_CATEGORY, string>();

	/// <summary>
	/// The same names with a "_slot" suffix; these, not the plain icons, are the ones checked by
	/// the load-state properties.
	/// </summary>
	private Dictionary<eSKILL_CATEGORY, string> m_skillIconSprite2 = new Dictionary<eSKILL_CATEGORY, string>();

	/// <summary>
	/// Rank text sprite names keyed by rank 0 through 4; UpdateSkill looks up the orb's skill rank
	/// here.
	/// </summary>
	private Dictionary<int, string> m_skillRankSprite = new Dictionary<int, string>();

	private GameObject[] m_objSkillBack = new GameObject[2];

	private GameObject[] m_objSkillEmpty = new GameObject[2];

	private GameObject[] m_objSkillMain = new GameObject[2];

	private EarthUISprite[] m_sprSkillOrb = new EarthUISprite[2];

	private EarthUISprite[] m_sprSkillRank = new EarthUISprite[2];

	private EarthUILabel[] m_labelSkillName = new EarthUILabel[2];

	private EarthUILabel[] m_labelSkillEffect = new EarthUILabel[2];

	private GameObject[] m_objSkillCT = new GameObject[2];

	private EarthUILabel[] m_labelSkillCT = new EarthUILabel[2];

	protected int m_depth = 200;

	protected euiIconSkillSimpleDetail.eDispFlag m_dispFlag = euiIconSkillSimpleDetail.eDispFlag.Default;

	protected bool m_dispPanel = true;

	protected bool m_isCollider = true;

	/// <summary>
	/// Bit flags for which parts to display. Default 0x6f is Category|Name|Level|Rank|Set|Favorite
	/// (0x1+0x2+0x4+0x8+0x20+0x40), which leaves out New and ErrorRank; All 0xff sets all eight
	/// bits.
	/// </summary>
	[FlagsAttribute]
	public enum eDispFlag
	{
		None = 0x0,
		Category = 0x1,
		Name = 0x2,
		Level = 0x4,
		Rank = 0x8,
		New = 0x10,
		Set = 0x20,
		Favorite = 0x40,
		ErrorRank = 0x80,
		Default = 0x6f,
		All = 0xff
	}

	public euiIconSkillSimpleDetail()
	{
	}

	public infoSkillOrb GetInfo()
	{
		return m_infoSkill;
	}

	/// <summary>
	/// Releases both panel assets and every icon, slot and rank sprite name that Load requested,
	/// before the base layout unloads.
	/// </summary>
	public override void Unload()
	{
		UnloadObject(ref m_skillPanel[0]);
		UnloadObject(ref m_skillPanel[1]);
		m_skillPanel[0] = null;
		m_skillPanel[1] = null;
		Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator iconEnumerator = m_skillIconSprite1.Values.GetEnumerator();
		while (iconEnumerator.MoveNext())
		{
			string iconSprite = iconEnumerator.Current;
			UnloadSprite(iconSprite);
		}
		Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator slotEnumerator = m_skillIconSprite2.Values.GetEnumerator();
		while (slotEnumerator.MoveNext())
		{
			string slotSprite = slotEnumerator.Current;
			UnloadSprite(slotSprite);
		}
		Dictionary<int, string>.ValueCollection.Enumerator rankEnumerator = m_skillRankSprite.Values.GetEnumerator();
		while (rankEnumerator.MoveNext())
		{
			string rankSprite = rankEnumerator.Current;
			UnloadSprite(rankSprite);
		}
		base.Unload();
	}

	/// <summary>
	/// Records the skill and requests the panel that matches its weapon flag, falling back to
	/// _isWeapon when no skill is given. A panel that was already requested is not requested again.
	/// Each category icon, its slot variant and the five rank sprites are then requested and
	/// recorded for Unload and the load checks.
	/// </summary>
	public void Load(infoSkillOrb infoSkill = null, bool _isWeapon = true)
	{
		m_infoSkill = infoSkill;
		bool isWeapon = ((m_infoSkill == null) ? _isWeapon : m_infoSkill.isWeapon);
		if (!isWeapon)
		{
			if (m_skillPanel[0] == null)
			{
				m_skillPanel[0] = LoadObject("Armor_Dtl_Skill_2");
			}
		}
		else if (m_skillPanel[1] == null)
		{
			m_skillPanel[1] = LoadObject("Weapon_Dtl_Skill_2");
		}
		for (eSKILL_CATEGORY category = eSKILL_CATEGORY.COMMON; category < eSKILL_CATEGORY.CATEGORYMAX; category++)
		{
			string iconSprite = "button_skill0" + (int)category;
			LoadSprite(iconSprite);
			m_skillIconSprite1.Add(category, iconSprite);
			LoadSprite(iconSprite + "_slot");
			m_skillIconSprite2.Add(category, iconSprite + "_slot");
		}
		for (int i = 0; i <= 4; i++)
		{
			string rankSprite = "yk_skill_rank_text_" + i;
			LoadSprite(rankSprite);
			m_skillRankSprite.Add(i, rankSprite);
		}
		// Makes Init build panels on the next UpdateIconPanel, including a panel just requested
		// here.
		isInit = false;
	}

	/// <summary>
	/// Builds every requested panel whose asset is loaded, enabled and free of error, weapon first
	/// and then armor. A requested panel that is not ready leaves isInit false, so later updates
	/// call this again. When neither panel was requested, isInit becomes true at once.
	/// </summary>
	private void Init()
	{
		if (!isInit)
		{
			bool allReady = true;
			int panelId = 1;
			if (m_skillPanel[panelId] != null)
			{
				if (m_skillPanel[panelId].isLoaded && m_skillPanel[panelId].isEnable && !m_skillPanel[panelId].isError)
				{
					InitWeapon();
				}
				else
				{
					allReady = false;
				}
			}
			panelId = 0;
			if (m_skillPanel[panelId] != null)
			{
				if (m_skillPanel[panelId].isLoaded && m_skillPanel[panelId].isEnable && !m_skillPanel[panelId].isError)
				{
					InitProtector();
				}
				else
				{
					allReady = false;
				}
			}
			isInit = allReady;
		}
	}

	/// <summary>
	/// Instantiates the weapon panel under this layout at (162, -59), caches its widgets and adds a
	/// 450 by 54 box collider centred on the panel.
	/// </summary>
	private void InitWeapon()
	{
		int panelId = 1;
		Transform parent = base.transform;
		if (m_skillPanel[panelId] != null)
		{
			m_objSkillPanel[panelId] = m_skillPanel[panelId].Instantiate(parent);
			m_objSkillPanel[panelId].transform.localPosition = new Vector3(162f, -59f);
			GetObjectPartsSkillPanelWeapon();
			BoxCollider boxCollider = m_objSkillPanel[panelId].AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(450f, 54f);
			boxCollider.center = new Vector3(0f, 0f);
		}
	}

	/// <summary>
	/// Caches the weapon panel widgets by path under its offset node. This includes the rank
	/// sprite, the main-skill marker and the recast-time icon and label, which only the weapon
	/// panel has.
	/// </summary>
	private void GetObjectPartsSkillPanelWeapon()
	{
		int panelId = 1;
		Transform offset = m_objSkillPanel[panelId].transform.Find("Weapon_Dtl_Skill_Offset");
		m_objSkillEmpty[panelId] = euiLayoutBase.FindGameObject(offset, "Skill_Empty");
		m_objSkillBack[panelId] = euiLayoutBase.FindGameObject(offset, "Skill_Set/Background_Default");
		m_sprSkillOrb[panelId] = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Skill_Set/Skill_Icon_Set/Skill_Icon");
		m_sprSkillRank[panelId] = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Skill_Set/Skill_Icon_Set/Skill_Rank");
		m_labelSkillName[panelId] = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Skill_Set/Skill_Name");
		m_labelSkillEffect[panelId] = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Skill_Set/Skill_Info");
		m_objSkillMain[panelId] = euiLayoutBase.FindGameObject(offset, "Mainskill");
		m_objSkillCT[panelId] = euiLayoutBase.FindGameObject(offset, "Skill_Set/CT_Icon");
		m_labelSkillCT[panelId] = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Skill_Set/CT_Icon/CT_Info_Label");
	}

	/// <summary>
	/// Same as InitWeapon for the armor panel, placed at (162, 59), mirrored vertically from the
	/// weapon panel.
	/// </summary>
	private void InitProtector()
	{
		int panelId = 0;
		Transform parent = base.transform;
		if (m_skillPanel[panelId] != null)
		{
			m_objSkillPanel[panelId] = m_skillPanel[panelId].Instantiate(parent);
			m_objSkillPanel[panelId].transform.localPosition = new Vector3(162f, 59f);
			GetObjectPartsSkillPanelProtector();
			BoxCollider boxCollider = m_objSkillPanel[panelId].AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(450f, 54f);
			boxCollider.center = new Vector3(0f, 0f);
		}
	}

	/// <summary>
	/// Caches the armor panel widgets. The armor prefab is searched under a node with the same name
	/// as the weapon prefab's offset, and Skill_Set itself serves as its background object.
	/// </summary>
	private void GetObjectPartsSkillPanelProtector()
	{
		int panelId = 0;
		Transform offset = m_objSkillPanel[panelId].transform.Find("Weapon_Dtl_Skill_Offset");
		m_objSkillEmpty[panelId] = euiLayoutBase.FindGameObject(offset, "Skill_Empty");
		m_objSkillBack[panelId] = euiLayoutBase.FindGameObject(offset, "Skill_Set");
		m_sprSkillOrb[panelId] = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Skill_Set/Skill_Icon");
		m_labelSkillName[panelId] = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Skill_Set/Skill_Name");
		m_labelSkillEffect[panelId] = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Skill_Set/Skill_Info");
	}

	/// <summary>
	/// True only when each requested panel has loaded and the sprite manager reports every slot and
	/// rank sprite as loaded; empty sprite names are ignored.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			if (m_skillPanel[0] != null && !m_skillPanel[0].isLoaded)
			{
				return false;
			}
			if (m_skillPanel[1] != null && !m_skillPanel[1].isLoaded)
			{
				return false;
			}
			Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator slotEnumerator = m_skillIconSprite2.Values.GetEnumerator();
			while (slotEnumerator.MoveNext())
			{
				string slotSprite = slotEnumerator.Current;
				if (!string.IsNullOrEmpty(slotSprite) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(slotSprite))
				{
					return false;
				}
			}
			Dictionary<int, string>.ValueCollection.Enumerator rankEnumerator = m_skillRankSprite.Values.GetEnumerator();
			while (rankEnumerator.MoveNext())
			{
				string rankSprite = rankEnumerator.Current;
				if (!string.IsNullOrEmpty(rankSprite) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(rankSprite))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Same checks as isLoaded, but using each panel's own isEnable in place of isLoaded.
	/// </summary>
	public override bool isEnable
	{
		get
		{
			if (m_skillPanel[0] != null && !m_skillPanel[0].isEnable)
			{
				return false;
			}
			if (m_skillPanel[1] != null && !m_skillPanel[1].isEnable)
			{
				return false;
			}
			Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator slotEnumerator = m_skillIconSprite2.Values.GetEnumerator();
			while (slotEnumerator.MoveNext())
			{
				string slotSprite = slotEnumerator.Current;
				if (!string.IsNullOrEmpty(slotSprite) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(slotSprite))
				{
					return false;
				}
			}
			Dictionary<int, string>.ValueCollection.Enumerator rankEnumerator = m_skillRankSprite.Values.GetEnumerator();
			while (rankEnumerator.MoveNext())
			{
				string rankSprite = rankEnumerator.Current;
				if (!string.IsNullOrEmpty(rankSprite) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(rankSprite))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// True as soon as either requested panel, or any slot or rank sprite, reports an error.
	/// </summary>
	public override bool isError
	{
		get
		{
			if (m_skillPanel[0] != null && m_skillPanel[0].isError)
			{
				return true;
			}
			if (m_skillPanel[1] != null && m_skillPanel[1].isError)
			{
				return true;
			}
			Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator slotEnumerator = m_skillIconSprite2.Values.GetEnumerator();
			while (slotEnumerator.MoveNext())
			{
				string slotSprite = slotEnumerator.Current;
				if (!string.IsNullOrEmpty(slotSprite) && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError(slotSprite))
				{
					return true;
				}
			}
			Dictionary<int, string>.ValueCollection.Enumerator rankEnumerator = m_skillRankSprite.Values.GetEnumerator();
			while (rankEnumerator.MoveNext())
			{
				string rankSprite = rankEnumerator.Current;
				if (!string.IsNullOrEmpty(rankSprite) && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError(rankSprite))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Forwards the new load priority to each requested panel and to every slot and rank sprite
	/// request.
	/// </summary>
	public override void ChangeLoadPriority(int pri)
	{
		if (m_skillPanel[0] != null)
		{
			m_skillPanel[0].ChangeLoadPriority(pri);
		}
		if (m_skillPanel[1] != null)
		{
			m_skillPanel[1].ChangeLoadPriority(pri);
		}
		Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator slotEnumerator = m_skillIconSprite2.Values.GetEnumerator();
		while (slotEnumerator.MoveNext())
		{
			string slotSprite = slotEnumerator.Current;
			if (!string.IsNullOrEmpty(slotSprite))
			{
				SingletonMonoBehaviour<nguiSpriteMng>.instance.ChangePriority(slotSprite, pri);
			}
		}
		Dictionary<int, string>.ValueCollection.Enumerator rankEnumerator = m_skillRankSprite.Values.GetEnumerator();
		while (rankEnumerator.MoveNext())
		{
			string rankSprite = rankEnumerator.Current;
			if (!string.IsNullOrEmpty(rankSprite))
			{
				SingletonMonoBehaviour<nguiSpriteMng>.instance.ChangePriority(rankSprite, pri);
			}
		}
	}

	/// <summary>
	/// True only when the UI manager is initialised, the message manager is enabled and the user
	/// database is valid.
	/// </summary>
	public static bool isInitDB
	{
		get
		{
			if (!SingletonMonoBehaviour<nguiMng>.instance.isInit)
			{
				return false;
			}
			if (!SingletonMonoBehaviour<msgMng>.instance.isEnable)
			{
				return false;
			}
			if (!SingletonMonoBehaviour<dbUser>.instance.IsValid())
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A missing skill always hides the icon. Once assets are loaded, showing is applied and the
	/// panel refreshed on every call, while hiding is applied only when the state actually changes.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_infoSkill == null)
		{
			visible = false;
		}
		bool shouldApply = false;
		if (visible)
		{
			if (isLoaded)
			{
				shouldApply = true;
			}
		}
		else
		{
			shouldApply = m_visible != visible;
		}
		if (shouldApply)
		{
			m_visible = visible;
			uiUtil.SetActive(m_transform, m_visible);
			if (m_visible)
			{
				UpdateIconPanel();
			}
		}
	}

	/// <summary>
	/// Each setter below stores the new value and refreshes the panel only when the value differs.
	/// </summary>
	public int depth
	{
		get
		{
			return m_depth;
		}
		set
		{
			if (m_depth != value)
			{
				m_depth = value;
				UpdateIconPanel();
			}
		}
	}

	public euiIconSkillSimpleDetail.eDispFlag dispFlag
	{
		get
		{
			return m_dispFlag;
		}
		set
		{
			if (m_dispFlag != value)
			{
				m_dispFlag = value;
				UpdateIconPanel();
			}
		}
	}

	public bool dispPanel
	{
		get
		{
			return m_dispPanel;
		}
		set
		{
			if (m_dispPanel != value)
			{
				m_dispPanel = value;
				UpdateIconPanel();
			}
		}
	}

	public bool isCollider
	{
		get
		{
			return m_isCollider;
		}
		set
		{
			if (m_isCollider != value)
			{
				m_isCollider = value;
				UpdateIconPanel();
			}
		}
	}

	/// <summary>
	/// Fetches the equipment item from the user database, using the weapon lookup for WEAPON and
	/// the protector lookup, keyed by category, for every other part. It then shows the orb in the
	/// given slot.
	/// </summary>
	public void UpdateIconPanel(string userCode, eEQUIPMENT_PART category, long id, int slot)
	{
		infoEquipmentUnique equipment;
		if (category == eEQUIPMENT_PART.WEAPON)
		{
			equipment = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(userCode, id);
			UpdateIconPanel(userCode, equipment, slot);
		}
		else
		{
			equipment = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(userCode, category, id);
			UpdateIconPanel(userCode, equipment, slot);
		}
	}

	/// <summary>
	/// Shows the orb set in one slot of the equipment. A slot outside the category array, or one
	/// holding NONE, leaves the panel unchanged; for example, slot 2 on an item with two categories
	/// resolves to NONE. The orb id is taken from skillOrbIds at the same slot.
	/// </summary>
	public void UpdateIconPanel(string userCode, infoEquipmentUnique info, int slot)
	{
		if (info == null)
		{
			return;
		}
		eSKILL_CATEGORY category = (slot >= 0 && info.skillOrbCategorys.Length > slot) ? info.skillOrbCategorys[slot] : eSKILL_CATEGORY.NONE;
		if (slot >= 0 && info.skillOrbCategorys.Length > slot && category > eSKILL_CATEGORY.NONE)
		{
			m_infoSkill = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(userCode, category, info.skillOrbIds[slot]);
			UpdateIconPanel(m_infoSkill);
		}
	}

	public void UpdateIconPanel()
	{
		if (m_infoSkill == null)
		{
			return;
		}
		UpdateIconPanel(m_infoSkill);
	}

	/// <summary>
	/// Init runs first so the panels exist before they are filled. A DEFENCE unique category is
	/// drawn on the armor panel (index 0), and every other category on the weapon panel (index 1).
	/// </summary>
	public void UpdateIconPanel(infoSkillOrb _infoSkillOrb)
	{
		Init();
		m_infoSkill = _infoSkillOrb;
		if (_infoSkillOrb.uniqueCategory != eSKILL_CATEGORY.DEFENCE)
		{
			UpdatePanelWeapon();
		}
		else
		{
			UpdatePanelProtector();
		}
	}

	private void UpdatePanelWeapon()
	{
		int panelId = 1;
		int updatedCount = 0;
		if (UpdateSkill(panelId))
		{
			updatedCount++;
		}
		UpdateSkill(panelId);
	}

	private void UpdatePanelProtector()
	{
		int iPanelID = 0;
		UpdateSkill(iPanelID);
	}

	/// <summary>
	/// Fills panel wpn from m_infoSkill and returns true when it was drawn. It returns false
	/// without changes when that panel's widgets have not been cached yet, for example before Init
	/// has instantiated the panel.
	/// </summary>
	private bool UpdateSkill(int wpn)
	{
		bool result = false;
		if (m_objSkillBack[wpn] == null)
		{
			return result;
		}
		infoSkillOrb skillOrb = m_infoSkill;
		if (skillOrb == null)
		{
			return result;
		}
		eSKILL_CATEGORY category = skillOrb.uniqueCategory;
		if (m_infoSkill != null)
		{
			uiUtil.SetActive(m_objSkillPanel[wpn], true);
			uiUtil.SetActive(m_objSkillBack[wpn], true);
			uiUtil.SetActive(m_objSkillEmpty[wpn], false);
			// The name and effect labels come from message keys: the skill id, and the skill id
			// with "_TEXT" appended.
			SetSprite(m_sprSkillOrb[wpn], m_skillIconSprite1[category]);
			euiLayoutBase.SetLabelMsg(m_labelSkillName[wpn], skillOrb.skillId);
			euiLayoutBase.SetLabelMsg(m_labelSkillEffect[wpn], skillOrb.skillId + "_TEXT");
			// Only the weapon panel has rank and recast widgets.
			if (wpn == 1)
			{
				// Rank defaults to 1 and comes from the passive skill for DEFENCE orbs and from
				// the trigger skill otherwise. It selects one of the rank sprites that Load
				// registered for ranks 0 through 4.
				int skill_rank = 1;
				uiUtil.SetActive(m_sprSkillRank[wpn].gameObject, true);
				if (skillOrb.uniqueCategory == eSKILL_CATEGORY.DEFENCE)
				{
					if (skillOrb.mPassiveSkill != null)
					{
						skill_rank = skillOrb.mPassiveSkill.skillRank;
					}
				}
				else if (skillOrb.mTriggerSkill != null)
				{
					skill_rank = skillOrb.mTriggerSkill.skillRank;
				}
				SetSprite(m_sprSkillRank[wpn], m_skillRankSprite[skill_rank]);
				uiUtil.SetActive(m_objSkillMain[wpn], false);
				uiUtil.SetActive(m_objSkillCT[wpn], true);
				// Recast time is cut to one decimal (12.75 becomes 12.7) and stays 0 without a
				// trigger skill. It is registered as the "s" message value right before the recast
				// label is set from its message key.
				double recastTime = 0.0;
				if (skillOrb.mTriggerSkill != null)
				{
					recastTime = (double)skillOrb.mTriggerSkill.recastTime;
					recastTime = euiIconSkillSimpleDetail.ToRoundDown(recastTime, 1);
				}
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", string.Empty + recastTime, eMsgKind.SYSTEM);
				uiUtil.SetLabelMsg(m_labelSkillCT[wpn], "SYS_RETIME_4");
			}
			result = true;
		}
		else if (category != eSKILL_CATEGORY.NONE && category != eSKILL_CATEGORY.CATEGORYMAX)
		{
			uiUtil.SetActive(m_objSkillPanel[wpn], true);
			uiUtil.SetActive(m_objSkillEmpty[wpn], true);
			SetSprite(m_sprSkillOrb[wpn], m_skillIconSprite2[category]);
			uiUtil.SetActive(m_objSkillBack[wpn], false);
			euiLayoutBase.SetLabelMsg(m_labelSkillName[wpn], string.Empty);
			euiLayoutBase.SetLabelMsg(m_labelSkillEffect[wpn], string.Empty);
			if (wpn == 1)
			{
				uiUtil.SetActive(m_sprSkillRank[wpn].gameObject, false);
				uiUtil.SetActive(m_objSkillMain[wpn], false);
				uiUtil.SetActive(m_objSkillCT[wpn], false);
			}
			result = true;
		}
		else
		{
			uiUtil.SetActive(m_objSkillPanel[wpn], false);
		}
		return result;
	}

	/// <summary>
	/// Truncates toward zero at iDigits decimals. With iDigits 1 the scale is 10, so 2.37 gives
	/// Floor(23.7)/10 = 2.3 and -2.37 gives Ceiling(-23.7)/10 = -2.3.
	/// </summary>
	private static double ToRoundDown(double dValue, int iDigits)
	{
		double scale = Math.Pow(10.0, (double)iDigits);
		return (dValue <= 0.0) ? (Math.Ceiling(dValue * scale) / scale) : (Math.Floor(dValue * scale) / scale);
	}
}
