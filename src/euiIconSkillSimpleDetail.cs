using System;
using System.Collections.Generic;
using UnityEngine;

public class euiIconSkillSimpleDetail : euiLayout
{
	protected infoSkillOrb m_infoSkill;
	private bool isInit;
	private nguiObject[] m_skillPanel = new nguiObject[2];

	private GameObject[] m_objSkillPanel = new GameObject[2];

	private Dictionary<eSKILL_CATEGORY, string> m_skillIconSprite1 = new Dictionary<eSKILL_CATEGORY, string>();

	private Dictionary<eSKILL_CATEGORY, string> m_skillIconSprite2 = new Dictionary<eSKILL_CATEGORY, string>();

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

	public override void Unload()
	{
		UnloadObject(ref m_skillPanel[0]);
		UnloadObject(ref m_skillPanel[1]);
		m_skillPanel[0] = null;
		m_skillPanel[1] = null;
		Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator enumerator = m_skillIconSprite1.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			string current = enumerator.Current;
			UnloadSprite(current);
		}
		Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator enumerator2 = m_skillIconSprite2.Values.GetEnumerator();
		while (enumerator2.MoveNext())
		{
			string current2 = enumerator2.Current;
			UnloadSprite(current2);
		}
		Dictionary<int, string>.ValueCollection.Enumerator enumerator3 = m_skillRankSprite.Values.GetEnumerator();
		while (enumerator3.MoveNext())
		{
			string current3 = enumerator3.Current;
			UnloadSprite(current3);
		}
		base.Unload();
	}

	public void Load(infoSkillOrb infoSkill = null, bool _isWeapon = true)
	{
		m_infoSkill = infoSkill;
		bool flag = true;
		flag = ((m_infoSkill == null) ? _isWeapon : m_infoSkill.isWeapon);
		if (!flag)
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
		// Load adds to these dictionaries without clearing them, so calling Load a second time
		// throws on the duplicate keys.
		for (eSKILL_CATEGORY eSKILL_CATEGORY = eSKILL_CATEGORY.COMMON; eSKILL_CATEGORY < eSKILL_CATEGORY.CATEGORYMAX; eSKILL_CATEGORY++)
		{
			// Index 1 is the weapon layout and index 0 is the armour layout; the category and rank
			// sprites are shared by both.
			string text = "button_skill0" + (int)eSKILL_CATEGORY;
			LoadSprite(text);
			m_skillIconSprite1.Add(eSKILL_CATEGORY, text);
			LoadSprite(text + "_slot");
			m_skillIconSprite2.Add(eSKILL_CATEGORY, text + "_slot");
		}
		for (int i = 0; i <= 4; i++)
		{
			string text2 = "yk_skill_rank_text_" + i;
			LoadSprite(text2);
			m_skillRankSprite.Add(i, text2);
		}
		// Clearing this flag makes the next UpdateIconPanel instantiate any panel that has
		// finished loading.
		isInit = false;
	}

	/// <summary>
	/// A panel is instantiated once its prefab is loaded, enabled and free of errors. isInit stays
	/// false while a loaded prefab is still pending, so Init runs again on a later update.
	/// </summary>
	private void Init()
	{
		if (!isInit)
		{
			bool flag = true;
			int num = 1;
			if (m_skillPanel[num] != null)
			{
				if (m_skillPanel[num].isLoaded && m_skillPanel[num].isEnable && !m_skillPanel[num].isError)
				{
					InitWeapon();
				}
				else
				{
					flag = false;
				}
			}
			num = 0;
			if (m_skillPanel[num] != null)
			{
				if (m_skillPanel[num].isLoaded && m_skillPanel[num].isEnable && !m_skillPanel[num].isError)
				{
					InitProtector();
				}
				else
				{
					flag = false;
				}
			}
			// A panel that was already instantiated is instantiated again on a retry, because Init
			// is not reentrancy-guarded per panel.
			isInit = flag;
		}
	}

	private void InitWeapon()
	{
		int num = 1;
		Transform transform = base.transform;
		if (m_skillPanel[num] != null)
		{
			m_objSkillPanel[num] = m_skillPanel[num].Instantiate(transform);
			// The weapon panel sits 59 units below the origin and the armour panel 59 units above
			// it. Each collider is 450x54 and centred on its panel.
			m_objSkillPanel[num].transform.localPosition = new Vector3(162f, -59f);
			GetObjectPartsSkillPanelWeapon();
			BoxCollider boxCollider = m_objSkillPanel[num].AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(450f, 54f);
			boxCollider.center = new Vector3(0f, 0f);
		}
	}

	private void GetObjectPartsSkillPanelWeapon()
	{
		int num = 1;
		Transform transform = m_objSkillPanel[num].transform.Find("Weapon_Dtl_Skill_Offset");
		m_objSkillEmpty[num] = euiLayoutBase.FindGameObject(transform, "Skill_Empty");
		m_objSkillBack[num] = euiLayoutBase.FindGameObject(transform, "Skill_Set/Background_Default");
		m_sprSkillOrb[num] = euiLayoutBase.FindComponent<EarthUISprite>(transform, "Skill_Set/Skill_Icon_Set/Skill_Icon");
		m_sprSkillRank[num] = euiLayoutBase.FindComponent<EarthUISprite>(transform, "Skill_Set/Skill_Icon_Set/Skill_Rank");
		m_labelSkillName[num] = euiLayoutBase.FindComponent<EarthUILabel>(transform, "Skill_Set/Skill_Name");
		m_labelSkillEffect[num] = euiLayoutBase.FindComponent<EarthUILabel>(transform, "Skill_Set/Skill_Info");
		m_objSkillMain[num] = euiLayoutBase.FindGameObject(transform, "Mainskill");
		m_objSkillCT[num] = euiLayoutBase.FindGameObject(transform, "Skill_Set/CT_Icon");
		m_labelSkillCT[num] = euiLayoutBase.FindComponent<EarthUILabel>(transform, "Skill_Set/CT_Icon/CT_Info_Label");
	}

	private void InitProtector()
	{
		int num = 0;
		Transform transform = base.transform;
		if (m_skillPanel[num] != null)
		{
			m_objSkillPanel[num] = m_skillPanel[num].Instantiate(transform);
			m_objSkillPanel[num].transform.localPosition = new Vector3(162f, 59f);
			GetObjectPartsSkillPanelProtector();
			BoxCollider boxCollider = m_objSkillPanel[num].AddComponent<BoxCollider>();
			boxCollider.size = new Vector3(450f, 54f);
			boxCollider.center = new Vector3(0f, 0f);
		}
	}

	private void GetObjectPartsSkillPanelProtector()
	{
		int num = 0;
		// The armour prefab uses the same offset node name as the weapon prefab. It has no rank,
		// main or CT parts, so those entries stay null at index 0.
		Transform transform = m_objSkillPanel[num].transform.Find("Weapon_Dtl_Skill_Offset");
		m_objSkillEmpty[num] = euiLayoutBase.FindGameObject(transform, "Skill_Empty");
		m_objSkillBack[num] = euiLayoutBase.FindGameObject(transform, "Skill_Set");
		m_sprSkillOrb[num] = euiLayoutBase.FindComponent<EarthUISprite>(transform, "Skill_Set/Skill_Icon");
		m_labelSkillName[num] = euiLayoutBase.FindComponent<EarthUILabel>(transform, "Skill_Set/Skill_Name");
		m_labelSkillEffect[num] = euiLayoutBase.FindComponent<EarthUILabel>(transform, "Skill_Set/Skill_Info");
	}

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
			// Only the slot-variant icon sprites are checked; the plain icon sprites in
			// m_skillIconSprite1 are not part of the load, enable or error state.
			Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator enumerator = m_skillIconSprite2.Values.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string current = enumerator.Current;
				if (!string.IsNullOrEmpty(current) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(current))
				{
					return false;
				}
			}
			Dictionary<int, string>.ValueCollection.Enumerator enumerator2 = m_skillRankSprite.Values.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				string current2 = enumerator2.Current;
				if (!string.IsNullOrEmpty(current2) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(current2))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// The sprite checks here are the same load checks that isLoaded makes.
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
			Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator enumerator = m_skillIconSprite2.Values.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string current = enumerator.Current;
				if (!string.IsNullOrEmpty(current) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(current))
				{
					return false;
				}
			}
			Dictionary<int, string>.ValueCollection.Enumerator enumerator2 = m_skillRankSprite.Values.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				string current2 = enumerator2.Current;
				if (!string.IsNullOrEmpty(current2) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(current2))
				{
					return false;
				}
			}
			return true;
		}
	}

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
			Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator enumerator = m_skillIconSprite2.Values.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string current = enumerator.Current;
				if (!string.IsNullOrEmpty(current) && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError(current))
				{
					return true;
				}
			}
			Dictionary<int, string>.ValueCollection.Enumerator enumerator2 = m_skillRankSprite.Values.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				string current2 = enumerator2.Current;
				if (!string.IsNullOrEmpty(current2) && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError(current2))
				{
					return true;
				}
			}
			return false;
		}
	}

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
		Dictionary<eSKILL_CATEGORY, string>.ValueCollection.Enumerator enumerator = m_skillIconSprite2.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			string current = enumerator.Current;
			if (!string.IsNullOrEmpty(current))
			{
				SingletonMonoBehaviour<nguiSpriteMng>.instance.ChangePriority(current, pri);
			}
		}
		Dictionary<int, string>.ValueCollection.Enumerator enumerator2 = m_skillRankSprite.Values.GetEnumerator();
		while (enumerator2.MoveNext())
		{
			string current2 = enumerator2.Current;
			if (!string.IsNullOrEmpty(current2))
			{
				SingletonMonoBehaviour<nguiSpriteMng>.instance.ChangePriority(current2, pri);
			}
		}
	}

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

	protected override void SetVisible(bool visible)
	{
		// Without an orb there is nothing to show, so the widget is forced hidden.
		if (m_infoSkill == null)
		{
			visible = false;
		}
		bool flag = false;
		if (visible)
		{
			if (isLoaded)
			{
				flag = true;
			}
		}
		else
		{
			// Hiding is applied only when the state actually changes, while showing waits until
			// every asset is loaded.
			flag = m_visible != visible;
		}
		if (flag)
		{
			m_visible = visible;
			uiUtil.SetActive(m_transform, m_visible);
			if (m_visible)
			{
				UpdateIconPanel();
			}
		}
	}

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

	public void UpdateIconPanel(string userCode, eEQUIPMENT_PART category, long id, int slot)
	{
		infoEquipmentUnique infoEquipmentUnique;
		if (category == eEQUIPMENT_PART.WEAPON)
		{
			infoEquipmentUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(userCode, id);
			UpdateIconPanel(userCode, infoEquipmentUnique, slot);
		}
		else
		{
			infoEquipmentUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(userCode, category, id);
			UpdateIconPanel(userCode, infoEquipmentUnique, slot);
		}
	}

	public void UpdateIconPanel(string userCode, infoEquipmentUnique info, int slot)
	{
		if (info == null)
		{
			return;
		}
		// An out-of-range slot or an empty category leaves the current orb and panel unchanged.
		eSKILL_CATEGORY eSKILL_CATEGORY = (slot >= 0 && info.skillOrbCategorys.Length > slot) ? info.skillOrbCategorys[slot] : eSKILL_CATEGORY.NONE;
		if (slot >= 0 && info.skillOrbCategorys.Length > slot && eSKILL_CATEGORY > eSKILL_CATEGORY.NONE)
		{
			m_infoSkill = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(userCode, eSKILL_CATEGORY, info.skillOrbIds[slot]);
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

	public void UpdateIconPanel(infoSkillOrb _infoSkillOrb)
	{
		Init();
		m_infoSkill = _infoSkillOrb;
		// Only DEFENCE orbs use the armour layout; every other category, NONE included, goes to
		// the weapon panel at index 1.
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
		int num = 1;
		int num2 = 0;
		if (UpdateSkill(num))
		{
			num2++;
		}
		// The result of the first call is counted but never read, so the weapon panel is refreshed
		// twice with the same data.
		UpdateSkill(num);
	}

	private void UpdatePanelProtector()
	{
		int iPanelID = 0;
		UpdateSkill(iPanelID);
	}

	private bool UpdateSkill(int wpn)
	{
		bool result = false;
		if (m_objSkillBack[wpn] == null)
		{
			return result;
		}
		infoSkillOrb infoSkillOrb = m_infoSkill;
		if (infoSkillOrb == null)
		{
			return result;
		}
		eSKILL_CATEGORY eSKILL_CATEGORY = eSKILL_CATEGORY.NONE;
		eSKILL_CATEGORY = infoSkillOrb.uniqueCategory;
		// This condition is always true because of the null check above, so the empty-slot branch
		// below is never reached.
		if (m_infoSkill != null)
		{
			uiUtil.SetActive(m_objSkillPanel[wpn], true);
			uiUtil.SetActive(m_objSkillBack[wpn], true);
			uiUtil.SetActive(m_objSkillEmpty[wpn], false);
			SetSprite(m_sprSkillOrb[wpn], m_skillIconSprite1[eSKILL_CATEGORY]);
			euiLayoutBase.SetLabelMsg(m_labelSkillName[wpn], infoSkillOrb.skillId);
			euiLayoutBase.SetLabelMsg(m_labelSkillEffect[wpn], infoSkillOrb.skillId + "_TEXT");
			if (wpn == 1)
			{
				int skill_rank = 1;
				uiUtil.SetActive(m_sprSkillRank[wpn].gameObject, true);
				// The rank comes from the passive skill for DEFENCE and from the trigger skill
				// otherwise; when that skill is missing, the rank defaults to 1.
				if (infoSkillOrb.uniqueCategory == eSKILL_CATEGORY.DEFENCE)
				{
					if (infoSkillOrb.mPassiveSkill != null)
					{
						skill_rank = infoSkillOrb.mPassiveSkill.skillRank;
					}
				}
				else if (infoSkillOrb.mTriggerSkill != null)
				{
					skill_rank = infoSkillOrb.mTriggerSkill.skillRank;
				}
				// The rank sprite table only holds keys 0 to 4, so a rank outside that range
				// throws KeyNotFoundException here.
				SetSprite(m_sprSkillRank[wpn], m_skillRankSprite[skill_rank]);
				uiUtil.SetActive(m_objSkillMain[wpn], false);
				uiUtil.SetActive(m_objSkillCT[wpn], true);
				double value = 0.0;
				if (infoSkillOrb.mTriggerSkill != null)
				{
					value = (double)infoSkillOrb.mTriggerSkill.recastTime;
					value = euiIconSkillSimpleDetail.ToRoundDown(value, 1);
				}
				// The rounded recast time is inserted as the "s" message parameter before the
				// label text is resolved, so this call must come before SetLabelMsg.
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", string.Empty + value, eMsgKind.SYSTEM);
				uiUtil.SetLabelMsg(m_labelSkillCT[wpn], "SYS_RETIME_4");
			}
			result = true;
		}
		else if (eSKILL_CATEGORY != eSKILL_CATEGORY.NONE && eSKILL_CATEGORY != eSKILL_CATEGORY.CATEGORYMAX)
		{
			uiUtil.SetActive(m_objSkillPanel[wpn], true);
			uiUtil.SetActive(m_objSkillEmpty[wpn], true);
			SetSprite(m_sprSkillOrb[wpn], m_skillIconSprite2[eSKILL_CATEGORY]);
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

	private static double ToRoundDown(double dValue, int iDigits)
	{
		double num = Math.Pow(10.0, (double)iDigits);
		// This truncates toward zero at the given number of digits: 2.57 with one digit gives 2.5,
		// and -2.57 gives -2.5.
		return (dValue <= 0.0) ? (Math.Ceiling(dValue * num) / num) : (Math.Floor(dValue * num) / num);
	}
}
