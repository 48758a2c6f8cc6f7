/*
 * Shows a detail window for one skill: name, description, category, level, experience gauge,
 * recast time, an equipment-category badge and, for an owned orb, the equipment it is set in. A
 * SetInfo overload picks the skill, and SceneMain loads the window, icons and footer, waits for
 * all of them, then wires them up in Init. SetVisible starts the WaitVisible coroutine, which
 * refreshes the icons and then calls Open, which fills the labels through UpdateWindow and plays
 * an open animation. OnEndWinAnim reacts to animation ends by re-enabling input, restarting
 * display in a page direction, or ending the scene. The arrow buttons step through m_euiList
 * (owned orbs) or m_euiListBook (ids by index) and replay the open sequence with a direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiSkillDetail : euiScene
{
	/// <summary>
	/// Id used to build every message key shown (name, "_TEXT", "_INFO"); each SetInfo overload
	/// sets it.
	/// </summary>
	private string m_skillId;

	/// <summary>
	/// Owned-orb record; null when the skill is shown only from its master data, which switches
	/// UpdateWindow to level 1 and the first level's exp values.
	/// </summary>
	private infoSkillOrb m_info;

	private entityTriggerSkill m_entTrigger;

	private entityPassiveSkill m_entPassive;

	/// <summary>
	/// Drives the category label and whether recast time is shown; PASSIVE is the fallback when no
	/// trigger entry is present.
	/// </summary>
	private eSKILL_CATEGORY m_category;

	public euiSkillIconList m_euiList;

	public euiBookListItem m_euiListBook;

	/// <summary>
	/// Zero-based position in the book list; -1 (or any negative) makes the name label show the raw
	/// skill id instead of "No.n  name".
	/// </summary>
	public int m_index = -1;

	/// <summary>
	/// Invoked once when the plain "close" animation ends, then cleared.
	/// </summary>
	public Action m_CloseCallBack;

	public bool m_isDispEquip;

	public bool m_isDispFavorite;

	/// <summary>
	/// Equipment the current orb is set in, resolved in WaitVisible from m_info.equipPart and
	/// m_info.equip; null when there is no orb or no set equipment.
	/// </summary>
	private infoEquipmentUnique m_equipInfo;

	private nguiObject m_win;

	private EarthUIAnimator m_winAnimator;

	private BoxCollider m_winCol;

	private EarthUISprite m_sprWin1;

	private EarthUISprite m_sprWin2;

	private GameObject m_objSetItem;

	private EarthUILabel m_labelSetItem;

	private GameObject m_btnL;

	private GameObject m_btnR;

	private BoxCollider m_btnLBox;

	private BoxCollider m_btnRBox;

	private GameObject m_objChara;

	private EarthUILabel m_labelName;

	private EarthUILabel m_labelInfo;

	private EarthUILabel m_labelCategory;

	private EarthUILabel m_labelLevelHead;

	private EarthUILabel m_labelLevel;

	private GameObject m_objTime;

	private EarthUILabel m_labelTime;

	private EarthUILabel m_labelEffect;

	private euiGaugeAnimator m_expGauge;

	private EarthUILabel m_labelExpGauge;

	private euiIconItem m_euiIcon;

	private euiIconItem m_euiIcon2;

	private euiItemDetailFotter m_euiFotter;

	private EarthUISprite m_objSenyou;

	private EarthUISprite m_sprSenyou;

	private EarthUILabel m_labelSenyou;

	/// <summary>
	/// Number of FadeOut calls made by SetVisible; FinalizeScene calls FadeIn the same number of
	/// times so the screen fade is balanced.
	/// </summary>
	private int fadeCount;

	/// <summary>
	/// Running WaitVisible coroutine, or null; StartVisible and StopVisible keep at most one
	/// running.
	/// </summary>
	private IEnumerator m_WaitVisibleCor;

	/// <summary>
	/// Set by TryVisiblePlay and cleared when an open or close animation ends, so back and arrow
	/// presses are ignored while a transition is in progress.
	/// </summary>
	private bool m_isPlayVisible;

	/// <summary>
	/// Sprites loaded through LoadSpriteAddList, each listed once, so FinalizeScene unloads each
	/// exactly once.
	/// </summary>
	private List<string> m_spriteList = new List<string>();

	private string GetEquipName(eEQUIPMENT_CATEGORY cate)
	{
		return "SYS_EQUIPMENT_CATEGORY_" + ((int)cate).ToString("00");
	}

	public void SetInfo(string skillId)
	{
		// Looks the id up in both the trigger and passive tables; either entry, both or neither
		// may be set, and the trigger entry decides the category when present.
		m_skillId = skillId;
		m_info = null;
		if (SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(skillId))
		{
			m_entTrigger = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
		}
		else
		{
			m_entTrigger = null;
		}
		if (SingletonMonoBehaviour<dbPassiveSkill>.instance.Is(skillId))
		{
			m_entPassive = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(skillId);
		}
		else
		{
			m_entPassive = null;
		}
		if (m_entTrigger != null)
		{
			m_category = m_entTrigger.skillCategory;
		}
		else
		{
			m_category = eSKILL_CATEGORY.PASSIVE;
		}
	}

	public void SetInfo(entityTriggerSkill entTrigger)
	{
		if (entTrigger != null)
		{
			// A null entry keeps the previous m_skillId and makes the category PASSIVE.
			m_skillId = entTrigger.id;
		}
		m_info = null;
		m_entTrigger = entTrigger;
		m_entPassive = null;
		if (m_entTrigger != null)
		{
			m_category = m_entTrigger.skillCategory;
		}
		else
		{
			m_category = eSKILL_CATEGORY.PASSIVE;
		}
	}

	public void SetInfo(entityPassiveSkill entPassive)
	{
		if (entPassive != null)
		{
			m_skillId = entPassive.id;
		}
		m_info = null;
		m_entTrigger = null;
		m_entPassive = entPassive;
		if (m_entTrigger != null)
		{
			m_category = m_entTrigger.skillCategory;
		}
		else
		{
			m_category = eSKILL_CATEGORY.PASSIVE;
		}
	}

	public void SetInfo(infoSkillOrb infoUnique)
	{
		// The orb carries both skill entries; a passive entry forces PASSIVE, otherwise the
		// category comes from the trigger entry.
		m_info = infoUnique;
		if (m_info != null)
		{
			m_skillId = m_info.skillId;
		}
		if (m_info != null)
		{
			m_entTrigger = m_info.mTriggerSkill;
		}
		if (m_info != null)
		{
			m_entPassive = m_info.mPassiveSkill;
		}
		if (m_entPassive != null)
		{
			m_category = eSKILL_CATEGORY.PASSIVE;
		}
		else
		{
			m_category = m_entTrigger.skillCategory;
		}
	}

	public void SetInfo(eSKILL_CATEGORY category, long id)
	{
		// Fetches the owned orb by category and unique id; if none is found the skill fields keep
		// their previous values and only the category changes.
		m_info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, category, id);
		if (m_info != null)
		{
			m_skillId = m_info.skillId;
		}
		if (m_info != null)
		{
			m_entTrigger = m_info.mTriggerSkill;
		}
		if (m_info != null)
		{
			m_entPassive = m_info.mPassiveSkill;
		}
		m_category = category;
	}

	/// <summary>
	/// Loads a sprite only the first time its name is seen; null names are ignored.
	/// </summary>
	private void LoadSpriteAddList(string sprite)
	{
		if (sprite == null)
		{
			return;
		}
		if (!m_spriteList.Contains(sprite))
		{
			LoadSprite(sprite);
			m_spriteList.Add(sprite);
		}
	}

	protected override void FinalizeScene()
	{
		// Stops the visibility coroutine first so it cannot touch parts that are unloaded below.
		StopVisible();
		// Undoes every FadeOut made in SetVisible, e.g. two visible toggles give two FadeIn calls.
		for (int i = 0; i < fadeCount; i++)
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
		}
		fadeCount = 0;
		UnloadObject(ref m_win);
		m_win = null;
		if (m_euiIcon != null)
		{
			m_euiIcon.Unload();
			m_euiIcon = null;
		}
		if (m_euiIcon2 != null)
		{
			m_euiIcon2.Unload();
			m_euiIcon2 = null;
		}
		if (m_expGauge != null)
		{
			m_expGauge.Unload();
			m_expGauge = null;
		}
		if (m_euiFotter != null)
		{
			m_euiFotter.Unload();
			m_euiFotter = null;
		}
		foreach (string sprite in m_spriteList)
		{
			UnloadSprite(sprite);
		}
		// Destroys the scene object after all loaded parts and sprites are released, then forces a
		// full collection.
		UnityEngine.Object.Destroy(base.gameObject);
		SystemUtil.RunFullGC();
	}

	/// <summary>
	/// Passes a load priority to every part created so far; WaitVisible uses 10 once all four parts
	/// exist.
	/// </summary>
	public void ChangeLoadPriority(int pri)
	{
		if (m_win != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_win, pri);
		}
		if (m_euiIcon != null)
		{
			m_euiIcon.ChangeLoadPriority(pri);
		}
		if (m_euiIcon2 != null)
		{
			m_euiIcon2.ChangeLoadPriority(pri);
		}
		if (m_euiFotter != null)
		{
			m_euiFotter.ChangeLoadPriority(pri);
		}
	}

	protected override IEnumerator SceneMain()
	{
		isInit = false;
		// Matches the shared layout scale before anything is loaded under this transform.
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		Load();
		// Waits in a fixed order for the window, both icons and the footer; the footer is checked
		// with isEnable rather than isLoaded.
		if (m_win != null)
		{
			while (!m_win.isLoaded)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_euiIcon != null)
		{
			while (!m_euiIcon.isLoaded)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_euiIcon2 != null)
		{
			while (!m_euiIcon2.isLoaded)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_euiFotter != null)
		{
			while (!m_euiFotter.isEnable)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		// Init needs all parts loaded; isInit is set after it, and UpdateWindow and WaitVisible
		// wait for that flag.
		Init();
		isInit = true;
	}

	/// <summary>
	/// Each part is created only if missing, so calling Load again does not duplicate parts; the
	/// icons start hidden.
	/// </summary>
	private void Load()
	{
		if (m_win == null)
		{
			m_win = LoadObject("Skill_Dtl_UI");
		}
		if (m_euiIcon == null)
		{
			m_euiIcon = AddLayout<euiIconItem>(m_transform);
			m_euiIcon.useSkillPanel = true;
			m_euiIcon.Load();
			m_euiIcon.DispOff();
		}
		if (m_euiIcon2 == null)
		{
			m_euiIcon2 = AddLayout<euiIconItem>(m_transform);
			m_euiIcon2.Load();
			m_euiIcon2.DispOff();
		}
		if (m_euiFotter == null)
		{
			m_euiFotter = AddLayout<euiItemDetailFotter>(m_transform);
			m_euiFotter.Load();
		}
	}

	private void Init()
	{
		// The window is instantiated inactive and only appears once its open animation is played.
		m_win.Instantiate(m_transform);
		uiUtil.SetActive(m_win.gameObject, active: false);
		m_win.gameObject.transform.localPosition = new Vector3(0f, 40f);
		GetObjectParts();
		// Full-window collider; OnFallThroughPress only acts while it is enabled.
		m_winCol = m_win.gameObject.AddComponent<BoxCollider>();
		m_winCol.size = new Vector3(500f, 430f);
		m_winCol.center = new Vector3(0f, 10f);
		// Registers the seven animation names that Open and Close play and OnEndWinAnim receives
		// as tags.
		uiUtil.InitAnim(m_winAnimator.transform, new string[7] { "idle_out", "open", "open2", "open3", "close", "close2", "close3" });
		uiUtil.RegisterAnimCallBack(m_winAnimator.transform, OnEndWinAnim);
		if (m_btnL != null)
		{
			euiButton.AddTouchEvent(m_btnL, EarthUIButton.Trigger.OnClick, OnTouchLeft);
			euiButton.SetSE(m_btnL, null);
			// The arrow colliders are stored so UpdateWindowUnique can resize them; if no collider
			// is found the field stays null.
			BoxCollider leftCollider = euiLayoutBase.FindComponent<BoxCollider>(m_btnL.transform);
			if (leftCollider != null)
			{
				leftCollider.size = new Vector3(100f, 430f);
				leftCollider.center = new Vector3(0f, 0f);
				m_btnLBox = leftCollider;
			}
		}
		if (m_btnR != null)
		{
			euiButton.AddTouchEvent(m_btnR, EarthUIButton.Trigger.OnClick, OnTouchRight);
			euiButton.SetSE(m_btnR, null);
			BoxCollider rightCollider = euiLayoutBase.FindComponent<BoxCollider>(m_btnR.transform);
			if (rightCollider != null)
			{
				rightCollider.size = new Vector3(100f, 430f);
				rightCollider.center = new Vector3(0f, 0f);
				m_btnRBox = rightCollider;
			}
		}
		InitGauge();
		Transform detailObj = m_winAnimator.transform.Find("Skill_Dtl_Obj");
		// The skill icon sits inside the detail object, the second icon inside the set-item row.
		uiUtil.SetParent(m_euiIcon.transform, detailObj);
		m_euiIcon.dispSetting.depth = 10;
		m_euiIcon.dispSetting.touchEnable = false;
		m_euiIcon.dispSetting.dispName = false;
		m_euiIcon.dispSetting.dispSenyou = false;
		m_euiIcon.transform.localPosition = new Vector3(-180f, 80f);
		m_euiIcon.transform.localScale = new Vector3(1f, 1f);
		uiUtil.SetParent(m_euiIcon2.transform, m_objSetItem.transform);
		m_euiIcon2.dispSetting.dispNew = false;
		m_euiIcon2.dispSetting.dispName = false;
		m_euiIcon2.dispSetting.touchEnable = false;
		m_euiIcon2.transform.localPosition = new Vector3(-195f, -195f);
		m_euiIcon2.transform.localScale = new Vector3(0.8f, 0.8f);
		uiUtil.SetParent(m_euiFotter.transform, detailObj);
		m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.Back, OnTouchBack);
		m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.FavOn, OnTouchFavorite);
		m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.FavOff, OnTouchFavorite);
		m_euiFotter.SetBtnLabel(euiItemDetailFotter.BtnType.FavOn, "SYS_ITEM_DETL_0102");
		m_euiFotter.transform.localPosition = new Vector3(0f, 70f);
		m_euiFotter.Disp();
	}

	/// <summary>
	/// Builds the exp gauge once, from the Bar, Frame and Num Label parts under the window's level
	/// row; returns early if it already exists or the window is missing.
	/// </summary>
	private void InitGauge()
	{
		if (m_expGauge != null)
		{
			return;
		}
		if (m_win == null)
		{
			return;
		}
		if (m_win.gameObject == null)
		{
			return;
		}
		m_expGauge = AddLayout<euiGaugeAnimator>(m_transform);
		Transform levelRow = m_win.transform.Find("Skill_Dtl_Offset/Skill_Dtl_Obj/Performance_Info/Head2/Lv");
		EarthUISprite barSprite = euiLayoutBase.FindComponent<EarthUISprite>(levelRow, "Bar");
		EarthUISprite frameSprite = euiLayoutBase.FindComponent<EarthUISprite>(levelRow, "Frame");
		m_labelExpGauge = euiLayoutBase.FindComponent<EarthUILabel>(levelRow, "Num Label");
		m_expGauge.Init(levelRow, barSprite, frameSprite);
		m_expGauge.InitLabel(m_labelExpGauge, true);
	}

	/// <summary>
	/// Caches every window part by path under the animator root; later methods assume these lookups
	/// succeeded.
	/// </summary>
	private void GetObjectParts()
	{
		Transform root = m_win.transform;
		m_winAnimator = euiLayoutBase.FindComponent<EarthUIAnimator>(root, "Skill_Dtl_Offset");
		root = m_winAnimator.transform;
		m_sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(root, "Skill_Dtl_Obj/Item_InsideWin1");
		m_sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(root, "Skill_Dtl_Obj/Item_Win");
		m_objSetItem = euiLayoutBase.FindGameObject(root, "Skill_Dtl_Obj/Setitem_Info");
		// Name label of the equipment the orb is set in, filled by UpdateWindowUnique.
		m_labelSetItem = euiLayoutBase.FindComponent<EarthUILabel>(m_objSetItem.transform, "Equip_Name");
		EarthUILabel equipLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_objSetItem.transform, "Equio_Label");
		if (equipLabel != null)
		{
			uiUtil.SetLabelMsg(equipLabel, "SYS_ITEM_DETL_0113");
			equipLabel.SetDimensions(160, 200);
		}
		m_btnL = euiLayoutBase.FindGameObject(root, "Skill_Dtl_Obj/Arrow_L");
		m_btnR = euiLayoutBase.FindGameObject(root, "Skill_Dtl_Obj/Arrow_R");
		m_objChara = euiLayoutBase.FindGameObject(root, "Skill_Dtl_Obj/Chara_Offset");
		m_objChara.transform.localPosition = new Vector3(240f, -200f);
		m_labelName = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/ItemName_Label");
		m_labelName.SetDimensions(350, 30);
		m_labelInfo = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Window/Num Label");
		m_labelInfo.transform.parent.localPosition = new Vector3(-116f, 68f);
		m_labelInfo.color = Color.yellow;
		m_labelCategory = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Performance_Info/Head1/Head Label/Num Label");
		m_labelLevelHead = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Performance_Info/Head2/Head Label");
		m_labelLevel = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Performance_Info/Head2/Head Label/Num Label");
		m_objTime = euiLayoutBase.FindGameObject(root, "Skill_Dtl_Obj/Performance_Info/Head3");
		m_labelTime = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Performance_Info/Head3/Head Label/Num Label");
		m_labelTime.pivot = UIWidget.Pivot.Top;
		m_labelEffect = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Performance_Info/Head4/Head Label/Num Label");
		m_objSenyou = euiLayoutBase.FindComponent<EarthUISprite>(root, "Skill_Dtl_Obj/Skill_Category_BG");
		m_sprSenyou = euiLayoutBase.FindComponent<EarthUISprite>(root, "Skill_Dtl_Obj/Skill_Category_BG/Skill_Category");
		m_labelSenyou = euiLayoutBase.FindComponent<EarthUILabel>(root, "Skill_Dtl_Obj/Skill_Category_BG/Label");
	}

	/// <summary>
	/// Refreshes all labels from the current skill fields; it does nothing before Init has run.
	/// </summary>
	private void UpdateWindow()
	{
		if (!isInit)
		{
			return;
		}
		bool buttonActive = false;
		// Arrows show only when the active list has a next entry: the orb list is asked when an
		// orb is shown, otherwise the book list by skill id.
		if (m_euiList != null && m_info != null)
		{
			if (m_euiList.GetNextItem(m_info.uniqueCategory, m_info.uniqueId) != null)
			{
				buttonActive = true;
			}
		}
		else if (m_euiListBook != null && m_skillId != null && m_euiListBook.GetNextId(m_skillId) != null)
		{
			buttonActive = true;
		}
		uiUtil.SetActive(m_btnL, buttonActive);
		uiUtil.SetActive(m_btnR, buttonActive);
		// Favorite buttons are offered only while an euiItem scene exists and an orb is shown;
		// FavOff shows when the orb is a favorite, FavOn when it is not.
		m_isDispFavorite = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItem>() != null;
		if (m_isDispFavorite && m_info != null)
		{
			buttonActive = false;
			if (m_info.favorite > 0)
			{
				buttonActive = true;
			}
			m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, buttonActive);
			m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, !buttonActive);
		}
		else
		{
			m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, active: false);
			m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, active: false);
		}
		// True for m_index >= 0; e.g. m_index 4 gives "No.5  " followed by the skill name.
		if (m_index + 1 > 0)
		{
			string skillName = SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetNameMsgId(m_skillId));
			uiUtil.SetLabelMsg(m_labelName, "No." + (m_index + 1) + "  " + skillName);
		}
		else
		{
			uiUtil.SetLabelMsg(m_labelName, m_skillId);
		}
		uiUtil.SetLabelMsg(m_labelInfo, m_skillId + "_TEXT");
		// The category message key uses the enum's integer value; negative values leave the label
		// unchanged.
		if ((int)m_category >= 0)
		{
			string categoryText = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_SKILL_CATE_" + (int)m_category).Replace("\n", string.Empty).Replace("\r", string.Empty);
			uiUtil.SetLabelText(m_labelCategory, categoryText);
		}
		// When there is no owned orb, the level shown is 1. maxLevel stays 0 if neither skill entry
		// exists, and then the orb counts as max level.
		int maxLevel = 0;
		int level = 1;
		if (m_info != null)
		{
			level = m_info.level;
		}
		if (m_entTrigger != null)
		{
			maxLevel = m_entTrigger.maxLv;
		}
		// When both entries exist, the passive entry's maxLv wins.
		if (m_entPassive != null)
		{
			maxLevel = m_entPassive.maxLv;
		}
		// The num and max tags are inserted before the message is set, so SYS_NUM_2 can show level
		// and maximum.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", level);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", maxLevel);
		uiUtil.SetLabelMsg(m_labelLevel, "SYS_NUM_2");
		// Reaching or passing the maximum level turns the level text yellow, otherwise white.
		if (level >= maxLevel)
		{
			m_labelLevel.color = Color.yellow;
			m_labelLevelHead.color = Color.yellow;
		}
		else
		{
			m_labelLevel.color = Color.white;
			m_labelLevelHead.color = Color.white;
		}
		int expNow = 0;
		int expMax = 0;
		if (m_info != null)
		{
			// Exp is shown relative to the current level, e.g. exp 160 with thresholds 100 for
			// level 3 and 250 for level 4 gives 60 of 150.
			expNow = m_info.exp - m_info.mExp.GetExp(m_info.level);
			expMax = m_info.mExp.GetExp(m_info.level + 1) - m_info.mExp.GetExp(m_info.level);
		}
		else
		{
			// Without an orb the gauge is filled from the exp table of the skill's exp type,
			// passive table taking precedence; it stays at 0 of 0 if no table is found.
			entityExp expTable = null;
			if (m_entTrigger != null)
			{
				expTable = SingletonMonoBehaviour<dbExp>.instance.Get(m_entTrigger.expType);
			}
			if (m_entPassive != null)
			{
				expTable = SingletonMonoBehaviour<dbExp>.instance.Get(m_entPassive.expType);
			}
			if (expTable != null)
			{
				expMax = expTable.GetExp(2) - expTable.GetExp(1);
			}
			if (expTable != null)
			{
				expNow = expTable.GetExp(1);
			}
		}
		// At maximum level the gauge is filled with 1 and the label replaced by a green MAX.
		if (level >= maxLevel)
		{
			m_expGauge.SetValue(1, false);
			euiLayoutBase.SetLabelText(m_labelExpGauge, "[00e000]MAX");
		}
		else
		{
			m_expGauge.SetValue(expNow, false, expMax);
		}
		// Sets the level used by the skill's message tags before the "_INFO" text is fetched.
		if (m_entTrigger != null)
		{
			m_entTrigger.SetMessageTag(level);
		}
		if (m_entPassive != null)
		{
			m_entPassive.SetMessageTag(level);
		}
		string effectText = SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_skillId + "_INFO");
		// A result equal to the key is treated as no entry, and a fallback message is shown
		// instead.
		if (effectText != m_skillId + "_INFO")
		{
			uiUtil.SetLabelText(m_labelEffect, effectText);
		}
		else
		{
			uiUtil.SetLabelMsg(m_labelEffect, "SYS_ITEM_DETL_0105");
		}
		eEQUIPMENT_CATEGORY equipCategory = eEQUIPMENT_CATEGORY.NOT_EQUIPMENT;
		if (m_entTrigger != null)
		{
			// The trigger entry's equipment category is an offset from NOT_EQUIPMENT; a passive
			// whose content is 103 is treated as ORNAMENT.
			equipCategory = eEQUIPMENT_CATEGORY.NOT_EQUIPMENT + m_entTrigger.equipmentCategory;
		}
		else if (m_entPassive != null && m_entPassive.content == 103)
		{
			equipCategory = eEQUIPMENT_CATEGORY.ORNAMENT;
		}
		// The badge appears only for categories strictly between NOT_EQUIPMENT and CSM_MAX, the
		// same range GetSpriteEquipIcon accepts.
		if (equipCategory > eEQUIPMENT_CATEGORY.NOT_EQUIPMENT && equipCategory < eEQUIPMENT_CATEGORY.CSM_MAX)
		{
			string spriteEquipIcon = GetSpriteEquipIcon(equipCategory);
			LoadSpriteAddList(spriteEquipIcon);
			SetSprite(m_sprSenyou, spriteEquipIcon);
			// The category name is inserted under the tag msg before SYS_ITEM_DETL_0106 is
			// fetched.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("msg", SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_EQUIPMENT_CATEGORY_" + ((int)equipCategory).ToString("00")));
			euiLayoutBase.SetLabelMsg(m_labelSenyou, SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_ITEM_DETL_0106"));
			uiUtil.SetActive(m_objSenyou.transform, active: true);
		}
		else
		{
			uiUtil.SetActive(m_objSenyou.transform, active: false);
		}
		// ORNAMENT gets its own tint on the badge; every other case resets it to white.
		if (equipCategory == eEQUIPMENT_CATEGORY.ORNAMENT)
		{
			m_objSenyou.color = new Color(0.47058824f, 0.7058824f, 1f);
		}
		else
		{
			m_objSenyou.color = Color.white;
		}
		// Passive skills show a dash for recast time, unless they are ORNAMENT passives, which
		// read the recast from their skillAction trigger entry.
		if (m_category == eSKILL_CATEGORY.PASSIVE && equipCategory != eEQUIPMENT_CATEGORY.ORNAMENT)
		{
			uiUtil.SetActive(m_objTime, active: true);
			uiUtil.SetLabelMsg(m_labelTime, "ー");
		}
		else
		{
			double recastTime = 0.0;
			entityTriggerSkill triggerSkill = m_entTrigger;
			if (triggerSkill == null && m_entPassive != null)
			{
				triggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(m_entPassive.skillAction);
			}
			if (m_info != null)
			{
				// An owned orb uses the level-scaled recast; otherwise the base recast time is
				// shown.
				recastTime = triggerSkill.GetRecastTimeWithLevel(m_info.level);
			}
			else
			{
				recastTime = triggerSkill.recastTime;
			}
			// Drops the fraction before display, e.g. 12.8 becomes 12.
			recastTime = ToRoundDown(recastTime);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", string.Empty + recastTime);
			uiUtil.SetLabelMsg(m_labelTime, "SYS_RETIME_4");
			uiUtil.SetActive(m_objTime, active: true);
		}
		UpdateWindowUnique();
	}

	/// <summary>
	/// Switches between two layouts: a compact one with no equipment row when there is no orb or in
	/// book mode, and a taller one for owned orbs with the equipment row below.
	/// </summary>
	private void UpdateWindowUnique()
	{
		if (m_info == null || m_euiListBook != null)
		{
			m_sprWin1.SetDimensions(1000, 624);
			m_sprWin2.SetDimensions(1040, 667);
			m_btnL.transform.localPosition = new Vector3(-254f, -8f);
			m_btnR.transform.localPosition = new Vector3(254f, -8f);
			m_btnLBox.size = new Vector3(100f, 320f);
			m_btnRBox.size = new Vector3(100f, 320f);
			m_euiFotter.transform.localPosition = new Vector3(0f, 158f);
			m_win.transform.localPosition = new Vector3(0f, 0f);
			uiUtil.SetActive(m_objSetItem, active: false);
			uiUtil.SetActive(m_objChara, active: false);
			if (m_euiIcon2.isEnable)
			{
				m_euiIcon2.DispOff();
			}
		}
		else
		{
			m_sprWin1.SetDimensions(1000, 788);
			m_sprWin2.SetDimensions(1040, 832);
			m_btnL.transform.localPosition = new Vector3(-254f, -48f);
			m_btnR.transform.localPosition = new Vector3(254f, -48f);
			m_btnLBox.size = new Vector3(100f, 430f);
			m_btnRBox.size = new Vector3(100f, 430f);
			m_euiFotter.transform.localPosition = new Vector3(0f, 70f);
			m_win.transform.localPosition = new Vector3(0f, 40f);
			// The set-item row shows only when the orb is set in equipment and m_isDispEquip is
			// true; the equipment name gets "+n" when buildup is above zero, e.g. "+3".
			bool show = m_equipInfo != null && m_isDispEquip;
			uiUtil.SetActive(m_objSetItem, show);
			if (show)
			{
				if (m_euiIcon2.isEnable)
				{
					m_euiIcon2.Disp();
				}
				string equipName = SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_equipInfo.mEquipment.id);
				if (m_equipInfo.buildup > 0)
				{
					uiUtil.SetLabelMsg(m_labelSetItem, equipName + "+" + m_equipInfo.buildup);
				}
				else
				{
					uiUtil.SetLabelMsg(m_labelSetItem, equipName);
				}
			}
			else if (m_euiIcon2.isEnable)
			{
				m_euiIcon2.DispOff();
			}
			entityMember equipCharacter = GetEquipCharacter();
			show = equipCharacter != null && m_isDispEquip;
			uiUtil.SetActive(m_objChara, show);
			uiUtil.SetActive(m_objChara, active: false);
		}
	}

	/// <summary>
	/// Truncates toward zero at iDigits decimals: 3.456 with 1 digit gives 3.4, and -2.7 with 0
	/// digits gives -2.
	/// </summary>
	private static double ToRoundDown(double dValue, int iDigits = 0)
	{
		double scale = Math.Pow(10.0, iDigits);
		return (!(dValue > 0.0)) ? (Math.Ceiling(dValue * scale) / scale) : (Math.Floor(dValue * scale) / scale);
	}

	/// <summary>
	/// Loads the set equipment's icon into the second icon when equipment is present; otherwise the
	/// icon is left unchanged.
	/// </summary>
	private void IconItemLoad()
	{
		if (m_euiIcon2 == null)
		{
			return;
		}
		if (m_equipInfo != null)
		{
			m_euiIcon2.UpdateIconPanel(m_equipInfo.mEquipment.id, true);
		}
	}

	/// <summary>
	/// A unique id of 0 means nothing is set; weapons and protectors are looked up through
	/// different calls on dbUser.
	/// </summary>
	private infoEquipmentUnique GetSetEquip(eEQUIPMENT_PART part, long uniqueId)
	{
		if (uniqueId == 0L)
		{
			return null;
		}
		infoEquipmentUnique result = null;
		if (part == eEQUIPMENT_PART.WEAPON)
		{
			result = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(null, uniqueId);
		}
		else
		{
			result = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null, part, uniqueId);
		}
		return result;
	}

	/// <summary>
	/// Maps the equipment's part to the matching slot, then searches members 1 to 3 for one whose
	/// slot holds m_info.equip.
	/// </summary>
	private entityMember GetEquipCharacter()
	{
		if (m_equipInfo == null)
		{
			return null;
		}
		eEQUIPMENT_SLOT slot = eEQUIPMENT_SLOT.NONE;
		eEQUIPMENT_PART position = m_equipInfo.mEquipment.position;
		if (position == eEQUIPMENT_PART.WEAPON)
		{
			slot = eEQUIPMENT_SLOT.WEAPON;
		}
		if (position == eEQUIPMENT_PART.HEAD)
		{
			slot = eEQUIPMENT_SLOT.HEAD;
		}
		if (position == eEQUIPMENT_PART.BODY)
		{
			slot = eEQUIPMENT_SLOT.BODY;
		}
		if (position == eEQUIPMENT_PART.WRIST)
		{
			slot = eEQUIPMENT_SLOT.WRIST;
		}
		if (position == eEQUIPMENT_PART.LEG)
		{
			slot = eEQUIPMENT_SLOT.LEG;
		}
		if (position == eEQUIPMENT_PART.ACCESSORY)
		{
			slot = eEQUIPMENT_SLOT.ACCESSORY;
		}
		for (int i = 1; i < 4; i++)
		{
			entityMember user = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, i);
			if (user != null)
			{
				if (user.GetEquipmentUniqueId(slot) == m_info.equip)
				{
					return user;
				}
				// For accessories the SANCTUARY slot is also checked.
				if (m_info.equipPart == eEQUIPMENT_PART.ACCESSORY && user.GetEquipmentUniqueId(eEQUIPMENT_SLOT.SANCTUARY) == m_info.equip)
				{
					return user;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Only a real change of state restarts the coroutine; each switch to visible adds one FadeOut,
	/// counted in fadeCount.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
			StartVisible();
			if (visible)
			{
				fadeCount++;
				SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f);
			}
		}
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	/// <summary>
	/// Any running wait is stopped first, so the newest request wins; pageMove is -1, 0 or 1 for
	/// left, none or right.
	/// </summary>
	private void StartVisible(int pageMove = 0)
	{
		StopVisible();
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible(pageMove);
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	private void StopVisible()
	{
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	/// <summary>
	/// Returns true only for the first call until ResetPlayVisible, so just one transition starts
	/// at a time.
	/// </summary>
	private bool TryVisiblePlay()
	{
		if (!m_isPlayVisible)
		{
			m_isPlayVisible = true;
			return true;
		}
		return false;
	}

	private void ResetPlayVisible()
	{
		m_isPlayVisible = false;
	}

	/// <summary>
	/// A page move forces visible so the window reopens with the next entry; otherwise m_visible
	/// decides between Open and Close.
	/// </summary>
	private IEnumerator WaitVisible(int pageMove = 0)
	{
		if (pageMove != 0)
		{
			m_visible = true;
		}
		// Waits until all parts exist, raises their load priority, then waits for Init.
		while (m_win == null || m_euiIcon == null || m_euiIcon2 == null || m_euiFotter == null)
		{
			yield return new WaitForEndOfFrame();
		}
		ChangeLoadPriority(10);
		while (!isInit)
		{
			yield return new WaitForEndOfFrame();
		}
		// Input stays off during the update and open animation; OnEndWinAnim turns it back on.
		SetEnabledColliders(false);
		if (m_euiIcon != null)
		{
			m_euiIcon.DispOff();
		}
		// The icon shows the orb if one is set, otherwise the trigger id, otherwise the passive
		// id, and only when opening.
		if (m_info != null && m_visible)
		{
			m_euiIcon.UpdateIconPanel(m_info);
		}
		else if (m_entTrigger != null && m_visible)
		{
			m_euiIcon.UpdateIconPanel(m_entTrigger.id);
		}
		else if (m_entPassive != null && m_visible)
		{
			m_euiIcon.UpdateIconPanel(m_entPassive.id);
		}
		if (m_info != null)
		{
			m_equipInfo = GetSetEquip(m_info.equipPart, m_info.equip);
		}
		else
		{
			m_equipInfo = null;
		}
		IconItemLoad();
		// Waits for the skill icon, and for the equipment icon only when equipment is set.
		if (m_euiIcon != null)
		{
			while (!m_euiIcon.isEnable)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_euiIcon2 != null && m_equipInfo != null)
		{
			while (!m_euiIcon2.isEnable)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_visible)
		{
			Open(pageMove);
			// The skill icon is shown one frame after the open animation starts.
			yield return new WaitForEndOfFrame();
			m_euiIcon.Disp();
		}
		else
		{
			Close(pageMove);
		}
		m_WaitVisibleCor = null;
	}

	/// <summary>
	/// Fills the labels, then plays "open", or "open2" for a left page move and "open3" for a right
	/// one.
	/// </summary>
	private void Open(int pageMove = 0)
	{
		UpdateWindow();
		string animName = "open";
		if (pageMove < 0)
		{
			animName = "open2";
		}
		if (pageMove > 0)
		{
			animName = "open3";
		}
		uiUtil.PlayAnim(m_winAnimator.transform, animName);
	}

	/// <summary>
	/// Plays "close", or "close2" or "close3" by page direction.
	/// </summary>
	private void Close(int pageMove = 0)
	{
		string animName = "close";
		if (pageMove < 0)
		{
			animName = "close2";
		}
		if (pageMove > 0)
		{
			animName = "close3";
		}
		uiUtil.PlayAnim(m_winAnimator.transform, animName);
	}

	/// <summary>
	/// Any open animation end re-enables input and clears the transition guard; "close2" and
	/// "close3" restart display in their direction; "close" runs the callback once and ends the
	/// scene.
	/// </summary>
	private void OnEndWinAnim(GameObject obj, string tag)
	{
		if (tag == "open" || tag == "open2" || tag == "open3")
		{
			SetEnabledColliders(true);
			ResetPlayVisible();
		}
		if (tag == "close2")
		{
			StartVisible(-1);
		}
		if (tag == "close3")
		{
			StartVisible(1);
		}
		if (tag == "close")
		{
			if (m_CloseCallBack != null)
			{
				m_CloseCallBack();
				m_CloseCallBack = null;
			}
			ResetPlayVisible();
			EndScene();
		}
	}

	/// <summary>
	/// Guarded by TryVisiblePlay so repeated presses during a transition do nothing.
	/// </summary>
	private void OnTouchBack(GameObject obj)
	{
		if (TryVisiblePlay())
		{
			DispOff();
		}
	}

	/// <summary>
	/// A press that falls through to this scene acts as back, with its sound, only while the window
	/// collider is enabled.
	/// </summary>
	public override void OnFallThroughPress(bool isDown)
	{
		if (isDown && m_winCol != null && m_winCol.enabled)
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seBACK_MENU");
			OnTouchBack(null);
		}
	}

	private void OnTouchLeft(GameObject obj)
	{
		infoSkillOrb nextOrb = null;
		string nextId = null;
		// Asks the orb list when present, else the book list, which also moves m_index; false asks
		// for the previous entry.
		if (m_euiList != null)
		{
			nextOrb = m_euiList.GetNextItem(m_info.uniqueCategory, m_info.uniqueId, false);
		}
		else if (m_euiListBook != null)
		{
			nextId = m_euiListBook.GetNextId(ref m_index, false);
		}
		if (nextId != null || nextOrb != null)
		{
			if (TryVisiblePlay())
			{
				if (nextId != null)
				{
					SetInfo(nextId);
				}
				if (nextOrb != null)
				{
					SetInfo(nextOrb);
				}
				// Hides the window, loads the new entry, then reopens it with the left-side
				// animation.
				uiUtil.SetActive(m_win.gameObject, active: false);
				StartVisible(-1);
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("ITEM_DETAIL_SWITCH");
			}
		}
	}

	private void OnTouchRight(GameObject obj)
	{
		infoSkillOrb nextOrb = null;
		string nextId = null;
		// Same as OnTouchLeft but with true, which asks for the following entry.
		if (m_euiList != null)
		{
			nextOrb = m_euiList.GetNextItem(m_info.uniqueCategory, m_info.uniqueId, true);
		}
		else if (m_euiListBook != null)
		{
			nextId = m_euiListBook.GetNextId(ref m_index, true);
		}
		if (nextId != null || nextOrb != null)
		{
			if (TryVisiblePlay())
			{
				if (nextId != null)
				{
					SetInfo(nextId);
				}
				if (nextOrb != null)
				{
					SetInfo(nextOrb);
				}
				// Hides the window and reopens it with the right-side animation.
				uiUtil.SetActive(m_win.gameObject, active: false);
				StartVisible(1);
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("ITEM_DETAIL_SWITCH");
			}
		}
	}

	/// <summary>
	/// Needs an orb, the favorite buttons on and a finished Init before it acts.
	/// </summary>
	private void OnTouchFavorite(GameObject obj)
	{
		if (m_info == null)
		{
			return;
		}
		if (!m_isDispFavorite)
		{
			return;
		}
		if (!isInit)
		{
			return;
		}
		// Any nonzero favorite value turns it off, 0 turns it on.
		switch (m_info.favorite)
		{
		case 0:
			m_info.favorite = 1;
			break;
		default:
			m_info.favorite = 0;
			break;
		}
		m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, m_info.favorite > 0);
		m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, m_info.favorite <= 0);
		// Refreshes the list icons and this icon so the new favorite state shows before the change
		// is sent.
		if (m_euiList != null)
		{
			m_euiList.IconUpdateOnly();
		}
		if (m_euiIcon != null)
		{
			m_euiIcon.UpdateIconPanel(m_info);
		}
		// Sends false for the PASSIVE category and true for all others, with the orb's unique id
		// and new value.
		bool favoritePassiveSkill = true;
		if (m_category == eSKILL_CATEGORY.PASSIVE)
		{
			favoritePassiveSkill = false;
		}
		SingletonMonoBehaviour<SessionMng>.instance.EquipmentChangeSkillFavorite(null, favoritePassiveSkill, m_info.uniqueId, m_info.favorite);
	}

	/// <summary>
	/// Maps a category to its badge sprite; anything outside the badge range gives null, and
	/// unlisted categories in range use the weapon icon numbered by the enum value, e.g. 7 gives
	/// "itemicon_weapon_07".
	/// </summary>
	private string GetSpriteEquipIcon(eEQUIPMENT_CATEGORY cat)
	{
		if (cat <= eEQUIPMENT_CATEGORY.NOT_EQUIPMENT || cat >= eEQUIPMENT_CATEGORY.CSM_MAX)
		{
			return null;
		}
		switch (cat)
		{
		case eEQUIPMENT_CATEGORY.ORNAMENT:
			return "itemicon_blue_shield";
		case eEQUIPMENT_CATEGORY.CSM_HEAD_LIGHT:
		case eEQUIPMENT_CATEGORY.CSM_HEAD_MIDLE:
			return "itemicon_blue_helm";
		case eEQUIPMENT_CATEGORY.CSM_BODY_LIGHT:
		case eEQUIPMENT_CATEGORY.CSM_LEG_LIGHT:
			return "itemicon_blue_armor1";
		case eEQUIPMENT_CATEGORY.CSM_BODY_MIDLE:
		case eEQUIPMENT_CATEGORY.CSM_LEG_MIDLE:
			return "itemicon_blue_armor2";
		case eEQUIPMENT_CATEGORY.CSM_ACCESSORY:
			return "itemicon_blue_accesary";
		default:
			return "itemicon_weapon_" + string.Format("{0:00}", (int)cat);
		}
	}
}
