/*
 * Shows the detail panel for one equipment item: its name and build-up limit, attack or defence,
 * top parameter, phenotypes, item text, and up to six skill slot panels. In detail mode these sit
 * inside a back frame with left/right paging arrows and a favorite footer. A SetInfo overload
 * picks the data source. SceneMain then loads the layouts and sprites, waits for them, and calls
 * Init, which builds the window, the icon and six slot panels once. Each show or hide request goes
 * through StartVisible; its WaitVisible coroutine waits for isInit, refreshes the window with
 * UpdateWindow, then starts the open or close animation, and OnEndWinAnim handles what follows
 * each animation end. Slot equip and unequip animations run as per-slot coroutines; UpdateSetSkill
 * stays blocked until the next UpdateWindow call runs m_updateWindowCB.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;

/// <summary>
/// Scene for one equipment item. When m_info is set, an owned item drives the display; otherwise
/// only master rows do, and that changes levels, skill-orb lookup, paging and favorites throughout.
/// </summary>
public class euiEquipDetail : euiScene {

	/// <summary>
	/// Owned item instance. It is null when the panel was set from an id or a master entity, and
	/// then left/right paging, favorites and skill-orb lookup all do nothing.
	/// </summary>
	private infoEquipmentUnique m_info = null;
	/// <summary>
	/// Common equipment master row. When it is null, UpdateWindow stops after the layout step, so
	/// no name, status or skill slots are drawn.
	/// </summary>
	private entityEquipment m_entEquip = null;
	private entityEquipmentProtectors m_entProtector = null;
	/// <summary>
	/// A non-null value switches the whole panel into weapon mode through m_isWpn. The entity
	/// overloads of SetInfo set only one of this and m_entProtector, while the id and unique
	/// overloads take whatever their lookups return.
	/// </summary>
	private entityEquipmentWeapon m_entWeapon = null;

	public bool m_isDispEquip = true;
	/// <summary>
	/// True gives the back frame with arrows, footer and fade. False shows only the bare window,
	/// which Open and Close activate and deactivate directly.
	/// </summary>
	public bool m_isDetailMode = true;
	/// <summary>
	/// Recomputed in UpdateBack from whether an euiItem scene is running; OnTouchFavorite ignores
	/// taps while it is false.
	/// </summary>
	public bool m_isDispFavorite;
	/// <summary>
	/// When set, Load creates no footer, SetVisible does no fade-out on show, and OnTouchBack
	/// ignores the back action.
	/// </summary>
	public bool m_isDispImplant;
	/// <summary>
	/// Called once at the end of SceneMain with the main window sprite, after Init has sized it.
	/// </summary>
	public windowSizeCB m_winSizeCB = null;
	/// <summary>
	/// Called at most once per close, because both Close and OnEndWinAnim clear it right after
	/// calling it.
	/// </summary>
	public System.Action m_CloseCallBack = null;
	/// <summary>
	/// Replaces the skill detail popup on tap. It receives the slot index, the category and rank
	/// from SetEnableSkillSlot, and the slot's skill orb, which is null when there is none.
	/// </summary>
	public skillBtnCB m_skillBtnCB = null;
	/// <summary>
	/// Long-press counterpart of m_skillBtnCB; it is only consulted for owned items (m_info set).
	/// </summary>
	public skillBtnCB m_skillBtnLongCB = null;
	/// <summary>
	/// Icon list this panel pages through. It is also refreshed after a favorite toggle so its
	/// icons match the new state.
	/// </summary>
	public euiEquipIconList m_euiList;
	/// <summary>
	/// Assigned by both slot animation coroutines so that the next UpdateWindow releases
	/// UpdateSetSkill's wait. Nothing in this class resets it, so later UpdateWindow calls keep
	/// clearing waitSetSkillAnim.
	/// </summary>
	private updateWindowCB m_updateWindowCB = null;

	/// <summary>
	/// Called each time an open, open2 or open3 animation ends; unlike m_CloseCallBack it is not
	/// cleared after use.
	/// </summary>
	public System.Action m_OpenCallBack = null;

	/// <summary>
	/// Signature shared by the tap and long-press slot callbacks.
	/// </summary>
	public delegate void skillBtnCB(int slotNum, eSKILL_CATEGORY slotCategory, int slotRank, infoSkillOrb infoSkill);
	public delegate void windowSizeCB(EarthUISprite sprWin);

	#region Private Class

	/// <summary>
	/// Weapon mode flag, derived by every SetInfo overload from m_entWeapon being non-null.
	/// </summary>
	private bool m_isWpn = false;
	/// <summary>
	/// Count of usable slots from SetEnableSkillSlot. Slot 1 with a count below 2 is drawn as the
	/// fixed empty-message panel instead of a skill.
	/// </summary>
	private int m_slotCount = 0;

	/// <summary>
	/// Per-slot category, sized six to match the six panels built in Init; NON hides that panel in
	/// UpdateSkill.
	/// </summary>
	private eSKILL_CATEGORY[] m_slotCategory = new eSKILL_CATEGORY[6];
	/// <summary>
	/// Per-slot rank, shown as SYS_SKILL_RANK_&lt;n&gt; and reset to 0 on each refresh.
	/// </summary>
	private int[] m_slotRank = new int[6];

	/// <summary>
	/// References into the instanced Alchemy_Equip_BG_UI layout, resolved once by InitWin. The four
	/// status rows are filled by UpdateWinStatus.
	/// </summary>
	private class WIN {
		public GameObject				obj = null;
		public Transform				parent = null;
		public EarthUISprite			sprWin = null;
		public EarthUISprite			sprWinIn1 = null;
		public EarthUISprite			sprWinIn2 = null;
		// 突破表示
		public EarthUILabel				labelBuildUp = null;
		// スキルウィンドウ
		public GameObject				objSkill = null;
		public EarthUILabel				labelSkill = null;
		// キャラパネル
		public GameObject				objChara = null;
		public EarthUISprite			sprChara = null;
		// アイテム名
		public EarthUILabel				labelName = null;
		public EarthUISprite			sprName = null;

		// 能力枠１
		public GameObject				objStatus1 = null;
		public EarthUILabel				labelStatus1 = null;
		public EarthUILabel				numStatus1 = null;
		// 能力枠２
		public GameObject				objStatus2 = null;
		public EarthUILabel				labelStatus2 = null;
		public EarthUILabel				numStatus2 = null;
		// 能力枠３
		public GameObject				objStatus3 = null;
		public EarthUILabel				labelStatus3 = null;
		public EarthUILabel				numStatus3 = null;
		// 能力枠４
		public GameObject				objStatus4 = null;
		public EarthUILabel				labelStatus4 = null;
	}

	/// <summary>
	/// Detail-mode frame built from Weapon_Dtl_UI_3. Its colider is added at runtime on the root,
	/// and OnFallThroughPress only acts while that collider is enabled.
	/// </summary>
	private class BACK {
		public GameObject				obj = null;
		public GameObject				anim = null;
		public BoxCollider				colider = null;
		public EarthUISprite			sprWin = null;

		// 矢印左
		public GameObject				btnL = null;
		public BoxCollider 				coliderL = null;
		// 矢印右
		public GameObject				btnR = null;
		public BoxCollider 				coliderR = null;
	}

	/// <summary>
	/// One skill slot panel. AddSkill names the grandparent of btn by slot index so that GetBtnNum
	/// can recover the slot from a touched collider.
	/// </summary>
	private class SKILL {
		public GameObject				obj = null;
		public GameObject				cursor = null;

		// ボタンcollider
		public BoxCollider 				btn = null;
		// 枠
		public EarthUISprite 			sprWin = null;
		// アイコン
		public EarthUISprite 			sprIcon = null;
		public EarthUISprite 			sprIconRank = null;
		// スキル登録パネル
		public GameObject				objSet = null;
		// 名前
		public EarthUILabel				labelName = null;
		// クールタイム用パネル
		public GameObject				objCT = null;
		// クールタイム
		public EarthUILabel				numCT = null;
		
		// レベル
		public EarthUILabel				numLV = null;
		public EarthUILabel				labelMax = null;
		
		// スロットパネル
		public GameObject				objSlot = null;
		// スロットアイコン
		public EarthUISprite			sprSlotIcon = null;
		// スロットテキスト
		public EarthUILabel				labelSlot = null;
		public EarthUILabel				labelSlotRank = null;
		/// <summary>
		/// Background of the equipment-category badge. UpdateSkill shows it only when a trigger
		/// skill names an equipment category in range.
		/// </summary>
		public EarthUISprite			objSenyou = null;
		// 装備専用表記
		public EarthUISprite			sprSenyou = null;
		public EarthUILabel				labelSenyou = null;
		// 空表記
		public EarthUILabel				labelEmpty = null;
		// 上限値表記
		public EarthUILabel				labelSlotLimit = null;
	}

	#endregion

	#region SetInfo

	public void SetInfo(string equipmentId) {
		// Looks up all three master rows from the same id; the protector lookup needs the part
		// resolved from that id first. m_info stays null, so paging and orb lookups are off.
		m_info = null;
		m_entEquip = dbEquipment.instance.Get(Item.GetItemId(equipmentId));
		m_entProtector = dbEquipmentProtectors.instance.Get(equipmentId, dbEquipmentProtectors.instance.GetPart(equipmentId));
		m_entWeapon = dbEquipmentWeapon.instance.Get(equipmentId);

		// Whether the weapon lookup succeeded alone decides weapon mode, even if a protector row
		// was also found.
		m_isWpn = (m_entWeapon != null);
	}

	public void SetInfo(entityEquipmentWeapon entWeapon) {
		// The master-weapon path clears any owned item, so later refreshes use initial skill ids
		// at level 1.
		m_info = null;
		if (entWeapon != null) m_entEquip = dbEquipment.instance.Get(entWeapon.itemId);
		else m_entEquip = null;
		m_entProtector = null;
		m_entWeapon = entWeapon;

		m_isWpn = (m_entWeapon != null);
	}

	public void SetInfo(entityEquipmentProtectors entProtector) {
		m_info = null;
		if (entProtector != null) m_entEquip = dbEquipment.instance.Get(entProtector.itemId);
		else m_entEquip = null;
		m_entProtector = entProtector;
		m_entWeapon = null;

		m_isWpn = (m_entWeapon != null);
	}

	/// <summary>
	/// Takes every source from the owned item. Passing null clears them all, after which
	/// UpdateWindow draws only the layout and returns.
	/// </summary>
	public void SetInfo(infoEquipmentUnique infoUnique) {
		m_info = infoUnique;
		if (m_info != null) m_entEquip = m_info.mEquipment;
		else m_entEquip = null;
		if (m_info != null) m_entProtector = m_info.mEquipmentProtector;
		else m_entProtector = null;
		if (m_info != null) m_entWeapon = m_info.mEquipmentWeapon;
		else m_entWeapon = null;

		m_isWpn = (m_entWeapon != null);
	}

	#endregion

	#region Close

	/// <summary>
	/// Teardown order: cancel any pending show/hide pass, undo each counted fade, end a child skill
	/// popup, unload layouts, sprites and parts, then destroy the object and force a full GC.
	/// </summary>
	protected override void FinalizeScene() {
		isInit = false;
		StopVisible();

		// fadeCount counts FadeOut calls made by SetVisible, so one FadeIn per count undoes them;
		// for example, two shows without a hide give two FadeIn calls.
		for (int i = 0; i < this.fadeCount; ++i) {
			nguiMng.instance.FadeIn(this,0.375f);
		}
		this.fadeCount = 0;

		// スキル

		euiSkillDetail euiSkill = nguiMng.instance.GetScene<euiSkillDetail>();
		// OpenSkillDetail may have opened this popup above the panel, so it is ended together with
		// this scene.
		if (euiSkill != null) euiSkill.EndScene();

		// UI

		UnloadObject(ref m_winNgui);
		UnloadObject(ref m_backNgui);
		UnloadObject(ref m_skillNgui);
		// m_spriteList holds each name once, so each sprite loaded through LoadSpriteAddList is
		// unloaded exactly once.
		foreach (string sprite in m_spriteList) UnloadSprite(sprite);
		if (m_euiIcon != null) {
			m_euiIcon.Unload();
			m_euiIcon = null;
		}
		if (m_euiFotter != null) {
			m_euiFotter.Unload();
			m_euiFotter = null;
		}

		Destroy(gameObject);

		// Runs only after Destroy, so the released layouts and sprites can be collected in the
		// same pass.
		SystemUtil.RunFullGC();
	}

	#endregion

	#region ChangeLoadPriority

	/// <summary>
	/// Applies the priority to each layout, part and listed sprite that exists. Null parts are
	/// skipped, so it can be called before everything is loaded.
	/// </summary>
	public void ChangeLoadPriority(int pri) {
		if (m_winNgui != null) euiLayoutBase.ChangeLoadPriority(m_winNgui, pri);
		if (m_backNgui != null) euiLayoutBase.ChangeLoadPriority(m_backNgui, pri);
		if (m_skillNgui != null) euiLayoutBase.ChangeLoadPriority(m_skillNgui, pri);
		if (m_euiIcon != null) m_euiIcon.ChangeLoadPriority(pri);
		if (m_euiFotter != null) m_euiFotter.ChangeLoadPriority(pri);

		foreach (string sprite in m_spriteList) {
			euiLayoutBase.ChangeSpriteLoadPriority(sprite, pri);
		}
	}

	#endregion

	#region SceneMain

	protected override IEnumerator SceneMain() {
		isInit = false;

		// Scales the root to euiLayoutBase.screenScale before any child layout is instantiated
		// under it.
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		// Load

		Load();
		// Called right after Load so every request Load just made, including the listed sprites,
		// gets priority 10.
		ChangeLoadPriority(10);
		// Init dereferences both of these layouts, so it must not run until both have loaded.
		while (!m_winNgui.isLoaded || !m_skillNgui.isLoaded) {
			yield return new WaitForEndOfFrame();
		}
		
		// The icon part must be enabled before Init calls DispOff on it and InitPanel reparents
		// it.
		while (!m_euiIcon.isEnable){
			yield return new WaitForEndOfFrame();
		}

		// The back layout and the footer exist only in detail mode. The footer wait is skipped
		// when m_isDispImplant kept Load from creating it.
		if (m_isDetailMode) {
			while (!m_backNgui.isLoaded) {
				yield return new WaitForEndOfFrame();
			}
			if (m_euiFotter != null){
				while (!m_euiFotter.isEnable){
					yield return new WaitForEndOfFrame();
				}
			}
		}

		// Init runs exactly once per scene and builds all panels; later refreshes reuse them.
		Init();

		// The size callback gets the window sprite after InitWin has set it to 1154x1420.
		if (m_winSizeCB != null) m_winSizeCB(m_win.sprWin);

		// isInit gates UpdateWindow, OnTouchFavorite and WaitVisible; show requests made earlier
		// wait in WaitVisible until this point.
		isInit = true;
	}

	#endregion

	#region Load

	private nguiObject m_winNgui = null;
	private nguiObject m_backNgui = null;
	private nguiObject m_skillNgui = null;

	//スプライト追加リスト
	private List<string> m_spriteList = new List<string>();

	/// <summary>
	/// Loads each sprite name once and records it for FinalizeScene and ChangeLoadPriority. Null
	/// names, which GetSpriteNameIcon returns for out-of-range categories, are ignored.
	/// </summary>
	private void LoadSpriteAddList(string sprite) {
		if (sprite == null) return;
		// Repeated names are skipped, so the second Alchemy_SlotSub06 request in Load adds
		// nothing.
		if (!m_spriteList.Contains(sprite)) {
			LoadSprite(sprite);
			m_spriteList.Add(sprite);
		}
	}

	private void Load() {
		// Each part is created only if it does not exist yet, so calling Load again does not
		// duplicate layouts.
		if (m_winNgui == null) m_winNgui = LoadObject("Alchemy_Equip_BG_UI");
		if (m_skillNgui == null) m_skillNgui = LoadObject("Alchemy_Equip_Slot_UI");
		if (m_euiIcon == null) {
			m_euiIcon = AddLayout<euiIconItem>(m_transform);
			m_euiIcon.Load();
		}
		
		// Preloads the category icon for every equipment category strictly between START and END,
		// which covers every name GetSpriteNameIcon can return.
		for (eEQUIPMENT_CATEGORY i = eEQUIPMENT_CATEGORY.START+1; i < eEQUIPMENT_CATEGORY.END; i++) LoadSpriteAddList(GetSpriteNameIcon(i));	
		// For each category after NON up to and including SENYOU, preloads the frame, main-window
		// and sub-window sprites that GetSpriteSkillSlot and GetSpriteSkillWin build with the same
		// name pattern.
		for (eSKILL_CATEGORY i = eSKILL_CATEGORY.NON+1; i <= eSKILL_CATEGORY.SENYOU; i++) {
			LoadSpriteAddList("skill_frame0" + ((int)i).ToString());
			LoadSpriteAddList("Alchemy_SlotMain0" + ((int)i).ToString());
			LoadSpriteAddList("Alchemy_SlotSub0" + ((int)i).ToString());
		}
		// The NON variants are outside the loop. The trailing "b" sub window is the detail-mode
		// empty sub slot chosen by GetSpriteSkillWin.
		LoadSpriteAddList("Alchemy_SlotSub00b");
		LoadSpriteAddList("Alchemy_SlotMain00");
		LoadSpriteAddList("Alchemy_SlotSub00");
		LoadSpriteAddList("Alchemy_SlotSub06");
		LoadSpriteAddList("Alchemy_SlotSub06");
		

		// Only detail mode needs the back frame layout and the footer part.
		if (m_isDetailMode) {
			if (m_backNgui == null) m_backNgui = LoadObject("Weapon_Dtl_UI_3");
			
			// The footer is skipped for implants, which also leaves OnTouchFavorite and the footer
			// button events unused.
			if (m_euiFotter == null && !m_isDispImplant) { 
				m_euiFotter = AddLayout<euiItemDetailFotter>(m_transform); 
				m_euiFotter.Load();
			}
		}
	}

	#endregion

	#region Init

	private void Init() {
		// Hides the icon until WaitVisible fills and shows it for the current item.
		m_euiIcon.DispOff();

		InitWin();
		InitPanel();
		// Exactly six panels are made, matching the six-entry arrays m_slotCategory, m_slotRank
		// and m_co_updateSetSkill; slot indices 0 to 5 are assumed throughout.
		for (int i = 0; i < 6; ++i) AddSkill();

		// InitBack must come after InitWin because it reparents m_win.obj into the frame.
		if (m_isDetailMode) {
			InitBack();
			uiUtil.SetActive(m_back.obj, false);
		}
		else {
			// Outside detail mode the bare window starts hidden, and Open activates it later.
			uiUtil.SetActive(m_win.obj, false);
		}
	}

	/// <summary>
	/// Resolves every window child under the Weapon_Dtl_Offset/Weapon_Dtl_Obj path. That parent
	/// later hosts the icon and all slot panels.
	/// </summary>
	private void InitWin() {
		m_win.obj = m_winNgui.Instantiate(m_transform);
		Transform parent = m_win.obj.transform.Find("Weapon_Dtl_Offset/Weapon_Dtl_Obj");
		m_win.parent = parent;

		m_win.sprWin = euiLayoutBase.FindComponent<EarthUISprite>(parent, "Item_Win");
		// Starting sizes only: ResetDefaultPosition and UpdateBack resize the inner windows per
		// mode on every refresh.
		m_win.sprWin.SetDimensions(1154, 1420);
		m_win.sprWinIn1 = euiLayoutBase.FindComponent<EarthUISprite>(parent, "Item_InsideWin1");
		m_win.sprWinIn2 = euiLayoutBase.FindComponent<EarthUISprite>(parent, "Item_InsideWin2");
		m_win.sprWinIn1.SetDimensions(1000, 430);

		// 突破表示
		m_win.labelBuildUp = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Main_Label");
		m_win.labelBuildUp.transform.localPosition = new Vector3(-190f, 183f);
		// Cleared here and filled by UpdateCommon once the build-up limit is known.
		uiUtil.SetLabelMsg(m_win.labelBuildUp, "");

		// スキルウィンドウ
		m_win.objSkill = euiLayoutBase.FindGameObject(parent, "Sub_Label_info");
		m_win.labelSkill = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Sub_Label_info/Sub_Label");
		uiUtil.SetLabelMsg(m_win.labelSkill, "SYS_SUB_SKILL");
		uiUtil.SetActive(m_win.objSkill, true);

		// キャラパネル
		m_win.objChara = euiLayoutBase.FindGameObject(parent, "Chara_Offset");

		// アイテム名
		m_win.labelName = euiLayoutBase.FindComponent<EarthUILabel>(parent, "ItemName_Label");
		m_win.sprName = euiLayoutBase.FindComponent<EarthUISprite>(parent, "ItemName_Label/ItemCategory");
		GameObject mark = euiLayoutBase.FindGameObject(parent, "ItemName_Label/ItemCategory/E_Mark");
		// The E mark is destroyed rather than hidden, so nothing later can show it again.
		if (mark != null) Destroy(mark);

		// 能力枠
		m_win.objStatus1 = euiLayoutBase.FindGameObject(parent, "Performance_Info/Head1");
		m_win.labelStatus1 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head1/Head Label");
		m_win.numStatus1 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head1/Head Label/Num Label");
		m_win.objStatus2 = euiLayoutBase.FindGameObject(parent, "Performance_Info/Head2");
		m_win.labelStatus2 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head2/Head Label");
		m_win.numStatus2 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head2/Head Label/Num Label");
		m_win.objStatus3 = euiLayoutBase.FindGameObject(parent, "Performance_Info/Head3");
		m_win.labelStatus3 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head3/Head Label");
		m_win.numStatus3 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head3/Head Label/Num Label");
		m_win.objStatus4 = euiLayoutBase.FindGameObject(parent, "Performance_Info/Head4");
		// Head4 has no separate heading; its single Num Label carries the item text set in
		// UpdateWinStatus.
		m_win.labelStatus4 = euiLayoutBase.FindComponent<EarthUILabel>(parent, "Performance_Info/Head4/Num Label");
		uiUtil.SetActive(m_win.objStatus4, true);
	}

	private void InitPanel() {
		m_euiIcon.transform.localPosition = new Vector3(-187f, 230f);
		// Parenting the icon under the window's parent makes it follow the window when UpdateBack
		// and ResetDefaultPosition move it.
		uiUtil.SetParent(m_euiIcon.transform, m_win.parent);
		m_euiIcon.dispSetting.dispName = false;
		m_euiIcon.dispSetting.dispNew = false;
		m_euiIcon.dispSetting.touchEnable = false;
	}

	private void AddSkill() {
		SKILL skill = CreateSkill();
		// The container is named after the index the panel is about to get; for example, the third
		// panel becomes "2", which GetBtnNum parses back.
		skill.btn.transform.parent.parent.name = "" + m_skill.Count;
		m_skill.Add(skill);
	}

	/// <summary>
	/// Builds a slot panel from one of three sources: an existing object to wrap, the layout for
	/// the very first panel, or a copy of panel srcSlotNo. A copy starts with whatever that panel
	/// currently shows.
	/// </summary>
	private SKILL CreateSkill(int srcSlotNo = 0, GameObject obj = null) {
		SKILL skill = new SKILL();
		Transform btnRoot = null;

		// This wrap path is used by UpdateSkill to draw into objects made by CreateSkillSlot.
		if (obj != null) {
			skill.obj = obj;
			btnRoot = skill.obj.transform.Find("Offset/Btn_Offset");
		}
		else if (m_skill.Count == 0) {
			skill.obj = m_skillNgui.Instantiate(m_win.parent);
			btnRoot = skill.obj.transform.Find("Offset/Btn_Offset");
		}
		else {
			// Cloned objects are reparented under the window parent so they share the real panels'
			// coordinate space.
			skill.obj = Instantiate(m_skill[srcSlotNo].obj) as GameObject;
			uiUtil.SetParent(skill.obj.transform, m_win.parent);
			btnRoot = skill.obj.transform.Find("Offset/Btn_Offset");
		}

		skill.btn = euiLayoutBase.FindComponent<BoxCollider>(btnRoot, null);
		skill.cursor = euiLayoutBase.FindGameObject(btnRoot, "Select");
		skill.sprWin = euiLayoutBase.FindComponent<EarthUISprite>(btnRoot, "Window");
		skill.objSet = euiLayoutBase.FindGameObject(btnRoot, "Skill_Info_Offset");
		skill.labelName = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Skill_Info_Offset/Name_Label");
		skill.objCT = euiLayoutBase.FindGameObject(btnRoot, "Skill_Info_Offset/Ct_Info");
		skill.numCT = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Skill_Info_Offset/Lv_Ct_Offset/Ct_Info/Head Label/Num Label");
		skill.numCT.pivot = UIWidget.Pivot.Top;
		skill.numLV = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Skill_Info_Offset/Lv_Ct_Offset/Lv_Label");
		skill.labelMax = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Skill_Info_Offset/Lv_Ct_Offset/Max Label");
		skill.sprIcon = euiLayoutBase.FindComponent<EarthUISprite>(btnRoot, "Skill_Info_Offset/Skill_Icon");
		skill.sprIconRank = euiLayoutBase.FindComponent<EarthUISprite>(btnRoot, "Skill_Info_Offset/Skill_Icon/Rank_Icon");
		skill.objSlot = euiLayoutBase.FindGameObject(btnRoot, "Slot_Rank");
		skill.sprSlotIcon = euiLayoutBase.FindComponent<EarthUISprite>(btnRoot, "Slot_Rank/IconMark");
		skill.labelSlot = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Slot_Rank/Label");
		skill.labelSlotRank = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Slot_Rank/Rank_Label");
		skill.objSenyou = euiLayoutBase.FindComponent<EarthUISprite>(btnRoot, "Skill_Category_BG");
		skill.sprSenyou = euiLayoutBase.FindComponent<EarthUISprite>(btnRoot, "Skill_Category_BG/Skill_Category");
		skill.labelSenyou = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Skill_Category_BG/Label");
		// labelEmpty and labelSlot resolve to the same Slot_Rank/Label node, so the empty text and
		// slot text share one label.
		skill.labelEmpty = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Slot_Rank/Label");
		uiUtil.SetActive(skill.labelEmpty.transform, true);
		skill.labelEmpty.spacingY = 10;
		skill.labelSlotLimit = euiLayoutBase.FindComponent<EarthUILabel>(btnRoot, "Slot_Rank/Ex_Label");

		// Every panel, clones included, gets both tap and long-press handlers; GetBtnNum tells
		// them apart by the container name.
		euiButton.AddTouchEvent(skill.btn.gameObject, EarthUIButton.Trigger.OnClick, OnTouchSkill);
		euiButton.AddTouchEvent(skill.btn.gameObject, EarthUIButton.Trigger.OnLongPress, OnTouchSkillLong);

		// Minimum depths keep the cursor, labels, badge and limit label stacked above the panel
		// frame.
		uiUtil.SetDepthMin(skill.obj, 10);
		uiUtil.SetDepthMin(skill.objSenyou.transform, 50);
		uiUtil.SetDepthMin(skill.cursor, 18);
		uiUtil.SetDepthMin(skill.labelName.gameObject, 15);
		uiUtil.SetDepthMin(skill.labelSlot.gameObject, 15);
		uiUtil.SetDepthMin(skill.objSlot.transform, "Ex_Label", 20);

		// Panels start inactive; UpdateSkill decides per slot whether each one is shown.
		uiUtil.SetActive(skill.obj, false);
		// Registers the animation tags that the slot coroutines play: slotin, slotout and idle.
		uiUtil.InitAnim(skill.obj.transform, new string[] { "idle", "open", "close", "slotin", "slotout" });
		return skill;
	}

	/// <summary>
	/// Builds the detail frame, wires its arrows, root collider and footer, then moves the main
	/// window inside it.
	/// </summary>
	private void InitBack() {
		m_back.obj = m_backNgui.Instantiate(m_transform);
		Transform parent = m_back.obj.transform.Find("Weapon_Dtl_Offset/Weapon_Dtl_Obj");
		m_back.anim = euiLayoutBase.FindGameObject(m_back.obj.transform, "Weapon_Dtl_Offset");
		m_back.sprWin = euiLayoutBase.FindComponent<EarthUISprite>(parent, "Item_Win");

		// 矢印
		m_back.btnL = euiLayoutBase.FindGameObject(parent, "Arrow_L");
		m_back.btnR = euiLayoutBase.FindGameObject(parent, "Arrow_R");
		// Arrow positions are fixed here; UpdateBack only toggles their visibility and resizes
		// their colliders.
		m_back.btnL.transform.localPosition = new Vector3(-262f, -72f);
		m_back.btnR.transform.localPosition = new Vector3(262f, -72f);

		uiUtil.InitAnim(m_back.anim.transform, new string[] { "idle_out", "open", "open2", "open3", "close", "close2", "close3" });
		// OnEndWinAnim receives each animation end on this node, and that drives collider
		// re-enabling, paging and scene end.
		uiUtil.RegisterAnimCallBack(m_back.anim.transform, OnEndWinAnim);

		if (m_back.btnL != null) {
			euiButton.AddTouchEvent(m_back.btnL, EarthUIButton.Trigger.OnClick, OnTouchLeft);
			// The arrows have no click sound of their own; OnTouchLeft and OnTouchRight play the
			// switch sound only when a page turn actually starts.
			euiButton.SetSE(m_back.btnL, null);
			m_back.coliderL = euiLayoutBase.FindComponent<BoxCollider>(m_back.btnL.transform, null);
		}
		if (m_back.btnR != null) {
			euiButton.AddTouchEvent(m_back.btnR, EarthUIButton.Trigger.OnClick, OnTouchRight);
			euiButton.SetSE(m_back.btnR, null);
			m_back.coliderR = euiLayoutBase.FindComponent<BoxCollider>(m_back.btnR.transform, null);
		}

		// Added to the root so taps on the frame count. UpdateBack sizes it per mode, and
		// OnFallThroughPress only acts while it is enabled.
		m_back.colider = m_back.obj.AddComponent<BoxCollider>();

		// フッター
		if (m_euiFotter != null) {
			uiUtil.SetParent(m_euiFotter.transform, parent);
			m_euiFotter.Disp();
			m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.Back, OnTouchBack);
			m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.FavOn, OnTouchFavorite);
			m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.FavOff, OnTouchFavorite);
		}

		// Reparenting makes the frame's open and close animations move the window too. The
		// window's own background is turned off because the frame draws one.
		uiUtil.SetParent(m_win.obj.transform, parent);
		m_win.sprWin.enabled = false;
		m_back.obj.transform.localPosition = new Vector3(0f, 40f);
	}

	#endregion

	#region Panel

	/// <summary>
	/// Single panel set created in Init and reused for every item shown.
	/// </summary>
	private WIN m_win = new WIN();
	private BACK m_back = new BACK();
	/// <summary>
	/// The six slot panels in slot order; index i is also the number AddSkill wrote into the
	/// container name.
	/// </summary>
	private List<SKILL> m_skill = new List<SKILL>();

	#endregion

	#region Parts

	/// <summary>
	/// Item icon part, created in Load and reparented onto the window in InitPanel.
	/// </summary>
	private euiIconItem m_euiIcon = null;
	
	/// <summary>
	/// Detail-mode footer with back and favorite buttons; it stays null outside detail mode and for
	/// implants.
	/// </summary>
	private euiItemDetailFotter m_euiFotter = null;

	#endregion
	
	#region Layout

	/// <summary>
	/// One running coroutine per slot. A non-null entry means that slot is animating, and further
	/// Start calls for it are ignored until the entry is cleared at the end.
	/// </summary>
	private IEnumerator[] m_co_updateSetSkill = new IEnumerator[6];
	/// <summary>
	/// Shared by all slots. It is set by each starting coroutine and cleared only by
	/// updateWindowCBFunc during UpdateWindow.
	/// </summary>
	private bool waitSetSkillAnim = true;
	
	/// <summary>
	/// True while any slot's equip or unequip animation is still running.
	/// </summary>
	public bool IsExecSetSkill(){
		for (int i = 0; i < 6; i++){
			if (m_co_updateSetSkill[i] != null) return true;	
		}

		return false;
	}


	/// <summary>
	/// UpdateSetSkill stays blocked until some UpdateWindow call runs m_updateWindowCB, so the
	/// caller must refresh the window after starting it.
	/// </summary>
	public void StartSetSkill(int slotNo) {
		if (m_co_updateSetSkill[slotNo] == null) {
			m_co_updateSetSkill[slotNo] = UpdateSetSkill(slotNo);
			StartCoroutine(m_co_updateSetSkill[slotNo]);
		}
	}
	/// <summary>
	/// wait adds a 0.5 s pause showing the old panel before the slot is redrawn from infoEquip.
	/// </summary>
	public void StartTakeOffSkill(int slotNo,infoEquipmentUnique infoEquip, bool wait) {
		if (m_co_updateSetSkill[slotNo] == null) {
			m_co_updateSetSkill[slotNo] = UpdateTakeOffSkill(slotNo,infoEquip,wait);
			StartCoroutine(m_co_updateSetSkill[slotNo]);
		}
	}
	
	/// <summary>
	/// Equip animation: waits for the refresh that draws the new skill, covers the real panel with
	/// an empty copy, then plays slotin on the real panel.
	/// </summary>
	private IEnumerator UpdateSetSkill(int slotNo) {
		waitSetSkillAnim = true;

		m_updateWindowCB = updateWindowCBFunc;
		// The slot's button stays disabled for the whole animation and is re-enabled at the end.
		m_skill[slotNo].btn.enabled = false;


		// Polled each frame until UpdateWindow, through m_updateWindowCB, clears the flag.
		while (waitSetSkillAnim) {
			yield return new WaitForEndOfFrame();
		}

		// The copy is cloned from panel 0 and drawn for slotNo with no skill, so it shows that
		// slot's empty state at the same position.
		SKILL skill = CreateEmptySkill(slotNo);
		uiUtil.SetActive(skill.objSlot, false);
		
		// Swaps visibility so only the empty copy is seen while the real panel waits for slotin.
		uiUtil.SetActive(skill.obj, true);
		uiUtil.SetActive(m_skill[slotNo].obj, false);


		yield return new WaitForSeconds(0.2f);


		// The real panel plays slotin with the new skill already drawn into it by the refresh.
		uiUtil.PlayAnim(m_skill[slotNo].obj, "slotin");
		SoundMng.instance.PlaySE("HOME_SKILL_EQUIP");

		yield return new WaitForSeconds(0.5f);


		EarthUIAnimator slotAnim = null;
		// Sets the animator's tag back to open so the panel rests in its open state once slotin
		// has had its 0.5 s.
		slotAnim = m_skill[slotNo].obj.transform.GetComponent<EarthUIAnimator>();
		if(slotAnim != null){
			slotAnim.tagNow = "open";
		}


		// The empty copy is destroyed once the real panel has finished animating in.
		Destroy(skill.obj);
		m_skill[slotNo].btn.enabled = true;
		// Clearing the entry lets IsExecSetSkill report false and allows a new animation on this
		// slot.
		m_co_updateSetSkill[slotNo] = null;
	}	
	
	/// <summary>
	/// Unequip animation: a copy of the panel still showing the old skill plays slotout over the
	/// real panel, which is redrawn from infoEquip underneath.
	/// </summary>
	private IEnumerator UpdateTakeOffSkill(int slotNo,infoEquipmentUnique infoEquip, bool wait) {
		waitSetSkillAnim = true;

		m_updateWindowCB = updateWindowCBFunc;
		m_skill[slotNo].btn.enabled = false;
		// Cursors are hidden on every slot, not just this one.
		ResetCursurActive();

		// Cloned from panel slotNo itself, so the copy shows exactly the skill being removed.
		SKILL skill = CreateSkill(slotNo);
		skill.obj.transform.localPosition = m_skill[slotNo].obj.transform.localPosition;
		
		// Raises the copy's depth by 10 so it draws above the real panel it overlaps.
		uiUtil.AddDepth(skill.obj, 10);
		uiUtil.PlayAnim(skill.obj, "idle");
		
		// With wait, only the copy is shown in idle for 0.5 s before the real panel is redrawn.
		if(wait){
			EarthUIAnimator slotAnim = m_skill[slotNo].obj.transform.GetComponent<EarthUIAnimator>();
			if(slotAnim != null){
				slotAnim.tagNow = "idle";
			}

			uiUtil.SetActive(m_skill[slotNo].obj, false);

			uiUtil.SetActive(skill.obj, true);
			yield return new WaitForSeconds(0.5f);
		}

		// Switches the whole scene to infoEquip, but only this slot is redrawn here; the rest
		// updates on the next UpdateWindow.
		SetInfo(infoEquip);
		UpdateSkillPanel(m_skill[slotNo].obj, slotNo,false);
		// The slot-rank row is hidden during slotout and shown again 0.7 s later, partway through
		// the animation.
		uiUtil.SetActive(m_skill[slotNo].obj.transform, "Offset/Btn_Offset/Slot_Rank", false);
		
		uiUtil.SetActive(skill.obj, true);
		uiUtil.SetActive(m_skill[slotNo].obj, true);

		uiUtil.PlayAnim(skill.obj, "slotout");
		SoundMng.instance.PlaySE("HOME_SKILL_EQUIP");

		// The copy lives 1.0 s in total after slotout starts: 0.7 s, then 0.3 s.
		yield return new WaitForSeconds(0.7f);

		uiUtil.SetActive(m_skill[slotNo].obj.transform, "Offset/Btn_Offset/Slot_Rank", true);
		yield return new WaitForSeconds(0.3f);

		Destroy(skill.obj);
		m_skill[slotNo].btn.enabled = true;
		m_co_updateSetSkill[slotNo] = null;
	}

	/// <summary>
	/// Releases UpdateSetSkill's wait loop; it is reached through m_updateWindowCB.
	/// </summary>
	private void updateWindowCBFunc() {
		waitSetSkillAnim = false;
	}

	/// <summary>
	/// Public entry point for a full refresh; it also releases a pending UpdateSetSkill.
	/// </summary>
	public void UpdateWindow2() {
		UpdateWindow();
	}

	/// <summary>
	/// Makes a panel cloned from panel 0, drawn for slotNo and placed at that slot's position. With
	/// empty set to true, UpdateSkill draws it with no skill.
	/// </summary>
	SKILL CreateEmptySkill(int slotNo, bool empty = true) {
		SKILL skill = CreateSkill();
		// Depth minimum 5 lets the copy sit below panels raised to depth 10.
		uiUtil.SetDepthMin(skill.obj, 5);
		UpdateSkillPanel(skill.obj, slotNo, empty);

		skill.obj.transform.localPosition = this.m_skill[slotNo].obj.transform.localPosition;
		return skill;
	}

	/// <summary>
	/// Returns a copy of the slot's current content with its button disabled; this class keeps no
	/// reference to it.
	/// </summary>
	public GameObject CreateSkillSlot(int slotNo) {
		GameObject newObj = null;
		SKILL skill = CreateEmptySkill(slotNo,false);
		if(skill!=null){
			newObj = skill.obj;
			skill.btn.enabled = false;
		}
		
		return newObj;
	}

	/// <summary>
	/// Position anchor for callers that animate over a slot.
	/// </summary>
	public Transform GetTransformSkill(int slotNo) {
		return this.m_skill[slotNo].obj.transform;
	}


	/// <summary>
	/// Only a real change restarts the show/hide pass. Every call with false also hides the window
	/// and frame at once.
	/// </summary>
	protected override void SetVisible(bool visible) {
		if(m_visible!=visible){
			m_visible=visible;
			StartVisible();
			
			// Each detail-mode show counts one FadeOut, which FinalizeScene later undoes with a
			// FadeIn.
			if (m_isDetailMode && !m_isDispImplant && m_visible) {
				++fadeCount;
				nguiMng.instance.FadeOut(this, 1f, 0.375f);
			}
		}

		if(!visible){
			uiUtil.SetActive(m_win.obj, false);
			if (m_isDetailMode) uiUtil.SetActive(m_back.obj, false);
		}
	}

	/// <summary>
	/// Reports the active state of the window layout.
	/// </summary>
	public override bool IsActive() {
		return uiUtil.IsActive(m_winNgui);
	}
	//EquipWindow表示
	private void StartVisible(int pageMove = 0) {
		// Cancels any pending pass first, so only the latest request runs; the sign of pageMove
		// picks the paging animation variant.
		StopVisible();
		if (m_WaitVisibleCor == null)	{
			m_WaitVisibleCor = WaitVisible(pageMove);
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	//EquipWindow表示とめる
	private void StopVisible() {
		// Stops the pending show/hide coroutine started by StartVisible and clears its handle.
		if (m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	//タッチガードのために２回呼ばない
	private IEnumerator m_WaitVisibleCor = null;
	/// <summary>
	/// Touch guard set by TryVisiblePlay. It is cleared when an open animation or the final close
	/// animation ends.
	/// </summary>
	private bool m_isPlayVisible = false;

	/// <summary>
	/// Number of FadeOut calls still to be undone in FinalizeScene.
	/// </summary>
	private int fadeCount = 0;
	
	/// <summary>
	/// Returns true only for the first caller until ResetPlayVisible runs, so back and arrow taps
	/// made during a transition are dropped.
	/// </summary>
	private bool TryVisiblePlay() {
		if (!m_isPlayVisible) {
			m_isPlayVisible = true;
			return true;
		}
		
		return false;
	}
	/// <summary>
	/// Called from OnEndWinAnim when an open animation or the final close animation ends.
	/// </summary>
	private void ResetPlayVisible() {
		m_isPlayVisible = false;
	}

	

	/// <summary>
	/// One show or hide pass: it waits for init, blocks touches, refreshes the icon and window,
	/// waits for the icon, then opens or closes.
	/// </summary>
	private IEnumerator WaitVisible(int pageMove = 0) {
		// A nonzero pageMove comes from paging, which always reopens, so visibility is forced on.
		if (pageMove != 0) {
			m_visible = true;
		}

		// Show requests made before SceneMain finishes wait here.
		while (!isInit) {
			yield return new WaitForEndOfFrame();
		}

		// Colliders stay off until OnEndWinAnim sees an open animation end.
		SetEnabledColliders(false);

		// アイコンセット

		if (m_entEquip != null && m_visible) {
			// The owned-item overload shows the instance's state; otherwise the icon is drawn from
			// the master id.
			m_euiIcon.Disp();
			if (m_info != null) m_euiIcon.UpdateIconPanel(m_info,false);
			else m_euiIcon.UpdateIconPanel(m_entEquip.id, false);
		}

		// ウィンドウセット

		if (m_visible) UpdateWindow();

		// スプライトロード待ち

		while (!m_euiIcon.isLoaded) {
			// Opening waits until the icon has loaded, even when nothing was refreshed because the
			// panel is hidden.
			yield return new WaitForEndOfFrame();
		}

		while (!m_euiIcon.isEnable) {
			yield return new WaitForEndOfFrame();
		}

		// 開閉

		if (m_visible) {
			// The open or close direction follows pageMove, chosen inside Open and Close.
			Open(pageMove);
		}
		else {
			Close(pageMove);
		}

		// Clearing the handle lets the next StartVisible run.
		m_WaitVisibleCor = null;
	}

	/// <summary>
	/// Outside detail mode the window is simply activated; in detail mode the frame plays an open
	/// animation.
	/// </summary>
	private void Open(int pageMove = 0) {
		if (!m_isDetailMode) {
			uiUtil.SetActive(m_win.obj, true);
			return;
		}

		string note = "open";
		// A negative pageMove (left) uses open2 and a positive one uses open3; for example,
		// StartVisible(1) opens with open3.
		if (pageMove < 0) note = "open2";
		if (pageMove > 0) note = "open3";

		uiUtil.PlayAnim(m_back.anim, note);
	}


	/// <summary>
	/// Mirrors Open. In detail mode with pageMove 0 it also ends the scene right away, without
	/// waiting for the close animation's end event.
	/// </summary>
	private void Close(int pageMove = 0) {
		if (!m_isDetailMode) {
			uiUtil.SetActive(m_win.obj, false);
			return;
		}

		string note = "close";
		if (pageMove < 0) note = "close2";
		if (pageMove > 0) note = "close3";

		uiUtil.PlayAnim(m_back.anim, note);
		// The callback is cleared after the call, so OnEndWinAnim's close branch will not call it
		// a second time.
		if (pageMove == 0) {
			if(m_CloseCallBack!=null){
				m_CloseCallBack();
				m_CloseCallBack = null;
			}
			EndScene();
		}
	}

	/// <summary>
	/// Drives everything that follows an animation end on the frame. Any open variant re-enables
	/// touches and calls m_OpenCallBack; close2 and close3 start the next page's show pass.
	/// </summary>
	private void OnEndWinAnim(GameObject obj, string tag) {
		if (tag == "open" || tag == "open2" || tag == "open3") {
			SetEnabledColliders(true);
			ResetPlayVisible();

			if(m_OpenCallBack!=null){
				m_OpenCallBack();
			}
		}
		// The page-turn direction is kept, so the new item opens with open2 or open3.
		if (tag == "close2") {
			StartVisible(-1);
		}
		if (tag == "close3") {
			StartVisible(1);
		}
		
		// The final close clears the icon, fires the close callback at most once, releases the
		// touch guard and ends the scene.
		if(tag=="close"){
			m_euiIcon.DispOff();
			
			if(m_CloseCallBack!=null){
				m_CloseCallBack();
				m_CloseCallBack = null;
			}
			
			ResetPlayVisible();

			EndScene();
		}
	}

	#region Touch

	private void OnTouchBack(GameObject obj) {
		euiSkillDetail euiSkill = nguiMng.instance.GetScene<euiSkillDetail>();
		// Ignored while a skill popup is open, outside detail mode, for implants, or if the frame
		// was never built.
		if (euiSkill != null || !m_isDetailMode || m_back == null || m_isDispImplant) return;
		// Also ignored while another transition holds the touch guard.
		if (!TryVisiblePlay()) return;

		// Hiding is handed off to DispOff.
		DispOff();
	}

	/// <summary>
	/// True while a skill detail popup opened from this panel is showing; it blocks
	/// OnFallThroughPress.
	/// </summary>
	private bool detailOpen = false;
	public override void OnFallThroughPress(bool isDown) {
		// While the popup is up, presses that fall through belong to the popup, not to this panel.
		if(detailOpen)return;
		
		// Acts only while the frame's collider is enabled, so presses during open or close
		// transitions do nothing.
		if (isDown && m_isDetailMode && m_back != null && m_back.colider != null && m_back.colider.enabled) { 
			SoundMng.instance.PlaySE("seBACK_MENU");
			OnTouchBack(null); 
		}
	}

	/// <summary>
	/// Paging needs an owned item and a list. The list is asked for the neighbour with false here
	/// and with the default value in OnTouchRight.
	/// </summary>
	private void OnTouchLeft(GameObject obj) {
		if (!m_isDetailMode || m_euiList == null || m_info == null) return;
		// If there is no neighbour, nothing happens and the touch guard is not taken.
		infoEquipmentUnique wpn = m_euiList.GetNextItem(m_info, false);
		if (wpn == null) return;
		if (!TryVisiblePlay()) return;

		SetInfo(wpn);
		// The frame is hidden at once, then StartVisible(-1) reopens it for the new item with
		// open2.
		uiUtil.SetActive(m_back.obj, false);

		StartVisible(-1);
		SoundMng.instance.PlaySE("ITEM_DETAIL_SWITCH");
	}

	private void OnTouchRight(GameObject obj) {
		if (!m_isDetailMode || m_euiList == null || m_info == null) return;
		infoEquipmentUnique wpn = m_euiList.GetNextItem(m_info);
		if (wpn == null) return;
		if (!TryVisiblePlay()) return;

		SetInfo(wpn);
		uiUtil.SetActive(m_back.obj, false);

		StartVisible(1);
		SoundMng.instance.PlaySE("ITEM_DETAIL_SWITCH");
	}
	
	/// <summary>
	/// Flips the owned item's favorite flag: 0 becomes 1 and any other value becomes 0. The footer,
	/// list, icon and session are then updated to match.
	/// </summary>
	private void OnTouchFavorite(GameObject obj){
		if(!isInit || !m_isDetailMode || m_info == null || !m_isDispFavorite)return;
		// Checks require init, detail mode, an owned item and favorites enabled by UpdateBack.
		int favo = m_info.favorite;
		
		if(favo == 0) m_info.favorite = 1;
		else m_info.favorite = 0;

		if (m_euiFotter != null) {
			m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, (m_info.favorite > 0));
			m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, (m_info.favorite <= 0));
		}
		if(m_euiList != null)m_euiList.IconUpdateOnly();	
		if(m_euiIcon != null)m_euiIcon.UpdateIconPanel(false);
		
		// Sends the new flag for this unique item to the session.
		SessionMng.instance.EquipmentChangeFavorite(null, m_info.uniquePart, m_info.uniqueId, m_info.favorite);
		
	}

	#endregion

	#endregion

	#region UpdateWindow

	/// <summary>
	/// No-argument hook stored in m_updateWindowCB.
	/// </summary>
	private delegate void updateWindowCB();

	/// <summary>
	/// Returns null for categories at or outside START and END. Unlisted categories use a numbered
	/// weapon icon; for example, a category with value 7 gives itemicon_weapon_07.
	/// </summary>
	private string GetSpriteNameIcon(eEQUIPMENT_CATEGORY cat) {
		if (cat <= eEQUIPMENT_CATEGORY.START || cat >= eEQUIPMENT_CATEGORY.END) return null;
		if (cat == eEQUIPMENT_CATEGORY.SHIELD)   	return "itemicon_blue_shield";
		if (cat == eEQUIPMENT_CATEGORY.CAP)      	return "itemicon_blue_helm";
		if (cat == eEQUIPMENT_CATEGORY.MAGIC_HAT)	return "itemicon_blue_helm";
		if (cat == eEQUIPMENT_CATEGORY.ARMOR)    	return "itemicon_blue_armor1";
		if (cat == eEQUIPMENT_CATEGORY.HAND)     	return "itemicon_blue_armor1";
		if (cat == eEQUIPMENT_CATEGORY.CLOTH)    	return "itemicon_blue_armor2";
		if (cat == eEQUIPMENT_CATEGORY.FOOT)     	return "itemicon_blue_armor2";
		if (cat == eEQUIPMENT_CATEGORY.ACCESARY) 	return "itemicon_blue_accesary";
		// The {0:00} format pads to two digits, so single-digit values match the preloaded names.
		return "itemicon_weapon_" + string.Format("{0:00}", (int)cat);
	}

	/// <summary>
	/// Categories strictly between NON and SHIELD use their own number; everything else uses frame
	/// 5. For example, SHIELD gives skill_frame05.
	/// </summary>
	private string GetSpriteSkillSlot(eSKILL_CATEGORY cat) {
		int frameNo = 5;

		if (cat > eSKILL_CATEGORY.NON && cat < eSKILL_CATEGORY.SHIELD) frameNo = (int)cat;
		return "skill_frame0" + frameNo.ToString();
	}

	/// <summary>
	/// Main windows are chosen purely by category number. For sub windows, the NON category in
	/// detail mode uses the "b" variant.
	/// </summary>
	private string GetSpriteSkillWin(eSKILL_CATEGORY cat, bool main) {
		if(main)return "Alchemy_SlotMain0" + ((int)cat).ToString();
		if(cat==eSKILL_CATEGORY.NON && m_isDetailMode)return "Alchemy_SlotSub0" + ((int)cat).ToString()+"b";
		return "Alchemy_SlotSub0" + ((int)cat).ToString();
	}

	/// <summary>
	/// Full refresh of the current item. The order matters: default positions first, then the
	/// detail layout, then slot categories, which must exist before the skills are drawn.
	/// </summary>
	private void UpdateWindow() {
		if (!isInit) return;
		
		// Resets every slot panel so that moves from a previous item, such as the empty-message
		// placement, do not carry over.
		ResetDefaultPosition();

		// The first status row's background differs between weapons and protectors; the sprite is
		// loaded through the list before it is set.
		if(m_isWpn){
			LoadSpriteAddList("yk_dtl_option_background3");
			uiUtil.SetSprite(m_win.objStatus1.GetComponent<EarthUISprite>(),"yk_dtl_option_background3");
		}else{
			LoadSpriteAddList("yk_dtl_option_background4");
			uiUtil.SetSprite(m_win.objStatus1.GetComponent<EarthUISprite>(),"yk_dtl_option_background4");
		}

		// Runs before the m_entEquip check, so the frame and arrows update even when there is no
		// equipment row.
		if (m_isDetailMode) UpdateBack();
		// An early return here skips m_updateWindowCB, so a waiting UpdateSetSkill stays blocked.
		if (m_entEquip == null) return;

		// Fills m_slotCount, m_slotCategory and m_slotRank, which UpdateSkill reads for every
		// slot.
		SetEnableSkillSlot();
		UpdateCommon();
		UpdateWinSkill();

		// Runs after the skills are drawn, so UpdateSetSkill only continues once the new state is
		// on screen.
		if (m_updateWindowCB != null) m_updateWindowCB();
	}

	private void UpdateBack() {
		// LR
		bool active = false;
		
		// Both arrows share one flag and are shown only when the list has a neighbour for the
		// owned item (asked with true).
		if(m_euiList != null && m_info != null && m_euiList.GetNextItem(m_info, true) != null) active = true;
		uiUtil.SetActive(m_back.btnL, active);
		uiUtil.SetActive(m_back.btnR, active);

		// お気に入り
		if (m_euiFotter != null) {
			// Favorites are offered only while an euiItem scene exists. Without them, both footer
			// favorite buttons are hidden.
			m_isDispFavorite = (nguiMng.instance.GetScene<euiItem>() != null);
			if (m_isDispFavorite && m_info != null) {
				active = false;
				if (m_info.favorite > 0) active = true;
				m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, active);
				m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, !active);
			}
			else {
				m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, false);
				m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, false);
			}
		}

		// ウィンドウ調整

		if (m_isWpn) {
			// Weapons get a taller frame (1040x1420) and larger touch areas. The protector branch
			// uses a 1040x768 frame with the window moved down to y=-230.
			if (m_euiFotter != null) m_euiFotter.transform.localPosition = new Vector3(0f, -73f);
			m_back.obj.transform.localPosition = new Vector3(0f, 40f);
			m_win.obj.transform.localPosition = new Vector3(0f, -80f);
			m_back.sprWin.SetDimensions(1040, 1420);
			m_back.sprWin.transform.localPosition = new Vector3(0f, 306f);
			m_win.sprWinIn1.SetDimensions(1000, 460);
			m_win.sprWinIn2.SetDimensions(1000, 886);
			m_win.sprWinIn2.transform.localPosition = new Vector3(0f, 50f);
			m_win.objSkill.transform.localPosition = new Vector3(-196f, 50f);
			m_skill[0].obj.transform.localPosition = new Vector3(0f, 108f);
			m_skill[1].obj.transform.localPosition = new Vector3(0f, -8f);
			m_back.colider.size = new Vector3(510f, 730f);
			m_back.colider.center = new Vector3(0f, 20f);
			m_back.coliderL.size = new Vector3(100f, 700f);
			m_back.coliderR.size = new Vector3(100f, 700f);
			m_back.coliderL.center = new Vector3(-20f, 15f);
			m_back.coliderR.center = new Vector3(20f, 15f);
			m_back.coliderL.size = new Vector3(100f, 700f);
			m_back.coliderR.size = new Vector3(100f, 700f);
			m_back.coliderL.center = new Vector3(-20f, 15f);
			m_back.coliderR.center = new Vector3(20f, 15f);
		}
		else {
			if (m_euiFotter != null) m_euiFotter.transform.localPosition = new Vector3(0f, 100f);
			m_back.obj.transform.localPosition = new Vector3(0f, 30f);
			m_win.obj.transform.localPosition = new Vector3(0f, -230f);
			m_back.sprWin.SetDimensions(1040, 768);
			m_back.sprWin.transform.localPosition = new Vector3(0f, 154f);
			m_win.sprWinIn1.SetDimensions(1000, 286);
			m_win.sprWinIn2.SetDimensions(1000, 400);
			m_win.sprWinIn2.transform.localPosition = new Vector3(0f, 132f);
			m_win.objSkill.transform.localPosition = new Vector3(-196f, 128f);
			m_skill[0].obj.transform.localPosition = new Vector3(0f, 68f);
			m_skill[1].obj.transform.localPosition = new Vector3(0f, -20f);
			m_back.colider.size = new Vector3(510f, 360f);
			m_back.colider.center = new Vector3(0f, 30f);
			m_back.coliderL.size = new Vector3(100f, 380f);
			m_back.coliderR.size = new Vector3(100f, 380f);
			m_back.coliderL.center = new Vector3(-20f, 25f);
			m_back.coliderR.center = new Vector3(20f, 25f);
		
		}

	}

	//共通ウインドウセットアップ
	private void UpdateCommon() {
		// The master category is an offset from START; for example, a category of 2 becomes
		// START+2, which then picks the name icon.
		eEQUIPMENT_CATEGORY cat =(eEQUIPMENT_CATEGORY)(eEQUIPMENT_CATEGORY.START + (int)m_entEquip.category);
		// アイテム名

		string name = msgMng.instance.GetMsg(m_entEquip.id);//アイテム名
		if (m_entWeapon != null) {
			name = msgMng.instance.GetMsg(Earth.Item.GetNameMsgId(m_entWeapon.equipmentId));
		}
		if (m_entProtector != null) {
			name = msgMng.instance.GetMsg(Earth.Item.GetNameMsgId(m_entProtector.equipmentId));
		}

		if (m_info != null) {
			// The build-up count is appended to the name only when it is above 0. At or over the
			// limit, the suffix gets a color tag; for example, build-up 5 with limit 5 shows a
			// tinted " +5".
			if (m_info.buildup > 0) {
				string sNum = " +" + m_info.buildup;
				if (m_info.buildup >= m_info.mCommon.buildupLimit) sNum = "[00e000]" + sNum;
				uiUtil.SetLabelMsg(m_win.labelName, name + sNum);
			} else {
				uiUtil.SetLabelMsg(m_win.labelName, name);
			}
		} else {
			uiUtil.SetLabelMsg(m_win.labelName, name);
		}

		// 限界
		int limit = 0;
		// The limit comes from the owned item first, then the weapon row, then the protector row.
		// With no limit above 0, the label is blank.
		if (m_info != null) {
			limit = m_info.mCommon.buildupLimit;
		}
		else if (m_entWeapon != null) {
			limit = m_entWeapon.buildupLimit;
		}
		else if (m_entProtector != null) {
			limit = m_entProtector.buildupLimit;
		}
		if (limit > 0) {
			// InsertMsg supplies the num value used when the next message is rendered, so it must
			// come before SetLabelMsg.
			msgMng.instance.InsertMsg("num", limit); 
			uiUtil.SetLabelMsg(m_win.labelBuildUp, "SYS_ITEM_DETL_0110");
		}
		else {
			uiUtil.SetLabelText(m_win.labelBuildUp, "");
		}

		// アイコン情報

		uiUtil.SetSprite(m_win.sprName, GetSpriteNameIcon(cat));

		// Both run after the name and limit, which they do not depend on.
		UpdateWinChara();
		UpdateWinStatus();
	}
	//キャラ表示
	private void UpdateWinChara(){
		// The character check calls GetEquipCharacter only for owned items.
		bool disp = false;
		
		if (m_info != null) {
			entityMember entMem = GetEquipCharacter();
			
			disp = (entMem != null && m_isDispEquip);
		}
		
		uiUtil.SetActive(m_win.objChara, disp);
		uiUtil.SetActive(m_win.objChara, false);
	}
	//ウィンドウ下説明
	private void UpdateWinStatus() {
		// Row 1 shows attack for weapons and defence for protectors; owned items use the
		// level-adjusted value.
		bool dispCenter = true;

		// 攻

		int point = 0;
		if (m_info != null) {
			if (m_isWpn) point = m_info.CalcLevelAtk();
			else point = m_info.CalcLevelDef();
		}
		else {
			if (m_isWpn) point = m_entEquip.atk;
			else point = m_entEquip.def;

		}
		if (m_isWpn) uiUtil.SetLabelMsg(m_win.labelStatus1, "SYS_EQUIP_LABEL_ATK");
		else uiUtil.SetLabelMsg(m_win.labelStatus1, "SYS_EQUIP_LABEL_DEF");
		msgMng.instance.InsertMsg("num", point); 
		uiUtil.SetLabelMsg(m_win.numStatus1, "SYS_EQUIP_BASE_PARAM");
		
		uiUtil.SetActive(m_win.objStatus1, dispCenter);

		// 高値表示


		point = 0;
		string str = "";
		GetTopParameter(ref str, ref point);
		if (point == 0) dispCenter = false;
		else dispCenter = true;

		if (dispCenter) {
			uiUtil.SetLabelMsg(m_win.labelStatus2, str);
			msgMng.instance.InsertMsg("num", point); 
			uiUtil.SetLabelMsg(m_win.numStatus2, "SYS_EQUIP_BASE_PARAM");
		}

		uiUtil.SetActive(m_win.objStatus2, dispCenter);

		//属性クラス（Weaponのみ）

		if (m_entWeapon != null) {
			// Each phenoAtk entry above 100 adds SYS_PHENOTYPE_<two-digit index>. For example, the
			// values {100,150,120} add 01 and 02, separated by a space.
			string addStr =  null;
			if (m_entEquip != null) {
				for (int i = 0; i < m_entWeapon.phenoAtk.Length; i++) {
					if (100 < m_entWeapon.phenoAtk[i]) {
						if (addStr != null) addStr += " ";
						addStr += msgMng.instance.GetMsg("SYS_PHENOTYPE_" + string.Format("{0:00}", (int)i));
						dispCenter = true;
					}
				}
			}
			uiUtil.SetLabelMsg(m_win.labelStatus3, "SYS_PHENOTYPE_GOOD");
			uiUtil.SetLabelMsg(m_win.numStatus3, addStr);
		}
		
		// Row 3 is shown only in weapon mode.
		uiUtil.SetActive(m_win.objStatus3, m_isWpn);

		//出現エリア

		if (m_entWeapon != null) {
			// Row 4 shows the item's text message, placed slightly higher for weapons (y=4) than
			// for protectors (y=32).
			uiUtil.SetLabelMsg(m_win.labelStatus4, Item.GetTextMsgId(m_entWeapon.equipmentId));
			m_win.objStatus4.transform.localPosition = new Vector3(-235f, 4f);
		}
		else if (m_entProtector != null) {
			uiUtil.SetLabelMsg(m_win.labelStatus4, Item.GetTextMsgId(m_entProtector.equipmentId));
			m_win.objStatus4.transform.localPosition = new Vector3(-235f, 32f);
		}
	}

	private void ResetDefaultPosition() {
		// The slot section heading reads sub skill for weapons and main skill for protectors.
		if (m_isWpn) uiUtil.SetLabelMsg(m_win.labelSkill, "SYS_SUB_SKILL");
		else uiUtil.SetLabelMsg(m_win.labelSkill, "SYS_MAIN_SKILL");

		for (int i = 0; i < 6; ++i) ResetDefaultPositionSkill(m_skill[i], i);

		// In detail mode UpdateBack sets the sizes instead, so the rest applies only to the bare
		// window.
		if (m_isDetailMode) return;
		
		if (m_isWpn) {
			m_win.sprWinIn1.SetDimensions(1000, 458);
			m_win.sprWinIn2.SetDimensions(1000, 890);
			m_win.sprWinIn2.transform.localPosition = new Vector3(0f, 50f);
			m_win.objSkill.transform.localPosition = new Vector3(-196f, 50f);
			m_skill[0].obj.transform.localPosition = new Vector3(0f, 108f);
			m_skill[1].obj.transform.localPosition = new Vector3(0f, -8f);
		} else {
			m_win.sprWinIn1.SetDimensions(1000, 280);
			m_win.sprWinIn2.SetDimensions(1000, 1050);
			m_win.sprWinIn2.transform.localPosition = new Vector3(0f, 138f);
			m_win.objSkill.transform.localPosition = new Vector3(-196f, 134f);
			m_skill[0].obj.transform.localPosition = new Vector3(0f, 70f);
			m_skill[1].obj.transform.localPosition = new Vector3(0f, -20f);
		}
		// The first two slots get a smaller empty label; UpdateSkill may enlarge it again for the
		// empty-message cases.
		m_skill[0].labelEmpty.SetDimensions(130, 20);
		m_skill[0].labelEmpty.fontSize = 18;
		m_skill[1].labelEmpty.SetDimensions(130, 20);
		m_skill[1].labelEmpty.fontSize = 18;
		m_skill[0].labelEmpty.transform.localPosition = new Vector3(100f, 6f);
		m_skill[1].labelEmpty.transform.localPosition = new Vector3(100f, 6f);
	}
	
	/// <summary>
	/// Restores one slot panel's defaults before UpdateSkill customises it: position, visible
	/// parts, cleared texts, and an enabled 470x78 button.
	/// </summary>
	private void ResetDefaultPositionSkill(SKILL skillPanel, int i) {
		if (i == 0) {
			skillPanel.obj.transform.localPosition = new Vector3(0f, 108f);
		}
		else {
			// Slot 0 sits at y=108 and slot i≥1 at y=-8-84(i-1); for example, slot 1 is at -8,
			// slot 2 at -92 and slot 5 at -344.
			skillPanel.obj.transform.localPosition = new Vector3(0f, -8f - 84f * (i-1));
		}

		skillPanel.sprWin.enabled = true;
		// The slot-rank row is shown only on weapon sub slots, meaning every slot but 0.
		uiUtil.SetActive(skillPanel.objSlot, m_isWpn && i > 0);
		skillPanel.sprSlotIcon.color = Color.white;
		if (m_isWpn && i > 0) {
			uiUtil.SetActive(skillPanel.sprSlotIcon.transform, true);
			uiUtil.SetActive(skillPanel.labelSlotRank.transform, true);
		}

		skillPanel.labelEmpty.transform.localPosition = new Vector3(200f, 6f);
		uiUtil.SetLabelMsg(skillPanel.labelEmpty, "");
		uiUtil.SetLabelMsg(skillPanel.labelSlotLimit, "");
		skillPanel.btn.enabled = true;
		skillPanel.btn.size = new Vector3(470f, 78f);
		uiUtil.SetActive(skillPanel.objSet, true);
		uiUtil.SetActive(skillPanel.labelName.transform, true);
		uiUtil.SetActive(skillPanel.sprIcon.transform, true);
		uiUtil.SetActive(skillPanel.numLV.transform, true);
	}
	
	//スキルパネル設定
	private void UpdateWinSkill() {

		// Owned items read skills from their orbs; master rows read initial skill ids at level 1.
		for (int i = 0; i < 6; i++) {
			if (m_info != null) UpdateSkillUnique(i);
			else UpdateSkillNormal(i);
		}
	}

	/// <summary>
	/// Weapons take initialSkillId[i]. Protectors only have ids for slots 0 and 1; other slots get
	/// a null id and draw as empty.
	/// </summary>
	private void UpdateSkillNormal(int i, GameObject obj = null) {
		string skillId = null;
		if (m_entWeapon != null) {
			skillId = m_entWeapon.initialSkillId[i];
		}
		else if (m_entProtector != null) {
			if (i == 0) skillId = m_entProtector.initialSkillId;
			else if (i == 1) skillId = m_entProtector.initialSkillId2;
		}
		
		entityTriggerSkill entTrigger = null;
		entityPassiveSkill entPassive = null;
		// The id is looked up in both tables because it may name a trigger or a passive skill.
		if (dbTriggerSkill.instance.Is(skillId)) entTrigger = dbTriggerSkill.instance.Get(skillId);
		if (dbPassiveSkill.instance.Is(skillId))entPassive = dbPassiveSkill.instance.Get(skillId);

		UpdateSkill(i, skillId, entTrigger, entPassive, 1, null, obj);
	}

	/// <summary>
	/// Uses the orb at slot i for the id, the skill entities and the current level. With no orb,
	/// the slot draws empty at level 1.
	/// </summary>
	private void UpdateSkillUnique(int i, GameObject obj = null) {

		if (m_info == null) return;

		string skillId = null;
		entityTriggerSkill entTrigger = null;
		entityPassiveSkill entPassive = null;
		int nowLv = 1;

		infoSkillOrb infoSkill = GetBtnSkillInfo(i);
		if (infoSkill != null) {
			skillId = infoSkill.skillId;
			entTrigger = infoSkill.mTriggerSkill;
			entPassive = infoSkill.mPassiveSkill;
			nowLv = infoSkill.level;
		}

		UpdateSkill(i, skillId, entTrigger, entPassive, nowLv, infoSkill, obj);
	}
	
	//UI表示したスキル情報は上書きされる
	private void UpdateSkill(int i, string skillId, entityTriggerSkill entTrigger, entityPassiveSkill entPassive, int nowLv = 1, infoSkillOrb info = null, GameObject obj = null) {

		// Draws into the real panel, or into a wrapped external object that is first reset to this
		// slot's defaults.
		SKILL skillPanel = m_skill[i];
		if (obj != null) {
			skillPanel = CreateSkill(i, obj);
			ResetDefaultPositionSkill(skillPanel, i);
		}

		// Slots whose category is NON are hidden first; later branches may show them again.
		if(m_slotCategory[i] == eSKILL_CATEGORY.NON) uiUtil.SetActive(skillPanel.obj, false);

		// The id ps000 is treated as having no passive skill.
		if (skillId == "ps000") entPassive = null;

		// アイコン情報

		eSKILL_CATEGORY cat2 = m_slotCategory[i];
		// The category starts as the slot's own. A trigger skill overrides it, and a passive
		// forces SHIELD, or SENYOU when its content is 103.
		if (entTrigger != null) cat2 = entTrigger.skillCategory;

		if (entPassive != null) {
			cat2 = eSKILL_CATEGORY.SHIELD;
			if (entPassive.content == 103) {
				cat2 = eSKILL_CATEGORY.SENYOU;
			}
		}

		SetSprite(skillPanel.sprSlotIcon, GetSpriteSkillSlot(cat2));

		// The rank label is rewritten for every slot with a non-negative rank; reset ranks are 0.
		if (m_slotRank[i] >= 0) {
			// スロットランク
			uiUtil.SetLabelMsg(skillPanel.labelSlotRank, "SYS_SKILL_RANK_" + m_slotRank[i].ToString());
		}

		uiUtil.SetLabelMsg(skillPanel.labelSlotLimit, "");
		// Protectors use main windows on every slot, weapons only on slot 0.
		if (!m_isWpn || i == 0) SetSprite(skillPanel.sprWin, GetSpriteSkillWin(cat2, true));
		else SetSprite(skillPanel.sprWin, GetSpriteSkillWin(cat2, false));

		bool isEmpty = false;
		// A weapon with fewer than two usable slots turns slot 1 into a grey, unclickable message
		// panel at y=-160, with its frame hidden.
		if (i == 1 && m_slotCount < 2) {
			if (m_isWpn) {
				isEmpty = true;
				uiUtil.SetActive(skillPanel.objSlot, true);
				uiUtil.SetActive(skillPanel.sprSlotIcon.transform, false);
				uiUtil.SetActive(skillPanel.labelSlotRank.transform, false);
				uiUtil.SetLabelMsg(skillPanel.labelEmpty, "SYS_ITEM_DETL_0109");
				skillPanel.labelEmpty.fontSize = 24;
				skillPanel.labelEmpty.SetDimensions(400, 100);
				skillPanel.labelEmpty.color = Color.white;
				skillPanel.labelEmpty.transform.localPosition = new Vector3(200f, 26f);
				skillPanel.obj.transform.localPosition = new Vector3(0f, -160f);
				skillPanel.sprWin.enabled = false;
				skillPanel.labelEmpty.color = Color.gray;
				skillPanel.btn.enabled = false;
				skillPanel.btn.size = Vector3.zero;
				uiUtil.SetActive(skillPanel.obj, true);
			}
		}
		else if (i < m_slotCount || (!m_isWpn && i == 0)) {
			// Otherwise, a counted slot, or protector slot 0, that holds no skill is drawn as
			// empty with a NON-style window and a light-grey slot icon.
			if (entTrigger == null && entPassive == null) {
				isEmpty = true;
				// Empty weapon slots stay visible. For protectors, only slot 0 stays visible.
				uiUtil.SetActive(skillPanel.obj, (m_isWpn || i == 0));

				// The empty slot's button is disabled for protectors and in detail mode, so only
				// non-detail weapon slots stay tappable.
				if (!m_isWpn || m_isDetailMode) {
					skillPanel.btn.enabled = false;
					skillPanel.btn.size = Vector3.zero;
				}
				if (!m_isWpn || i == 0) SetSprite(skillPanel.sprWin, GetSpriteSkillWin(eSKILL_CATEGORY.NON, true));
				else SetSprite(skillPanel.sprWin, GetSpriteSkillWin(eSKILL_CATEGORY.NON, false));
				skillPanel.sprSlotIcon.color = new Color(0.88235294117f, 0.88235294117f, 0.88235294117f);

				// An empty protector slot 0 becomes a grey message panel. Its y position differs:
				// 20 in detail mode, -80 otherwise.
				if (!m_isWpn && i == 0) {
					uiUtil.SetActive(skillPanel.objSlot, true);
					uiUtil.SetActive(skillPanel.sprSlotIcon.transform, false);
					uiUtil.SetActive(skillPanel.labelSlotRank.transform, false);
					uiUtil.SetLabelMsg(skillPanel.labelEmpty, "SYS_ITEM_DETL_0108");
					skillPanel.labelEmpty.fontSize = 24;
					skillPanel.labelEmpty.SetDimensions(400, 100);
					skillPanel.labelEmpty.transform.localPosition = new Vector3(200f, 36f);
					skillPanel.sprWin.enabled = false;
					skillPanel.labelEmpty.color = Color.gray;
					skillPanel.btn.enabled = false;
					skillPanel.btn.size = Vector3.zero;

					if (m_isDetailMode) skillPanel.obj.transform.localPosition = new Vector3(0f, 20f);
					else skillPanel.obj.transform.localPosition = new Vector3(0f, -80f);
				}
				else if (m_isWpn) {
					// An empty weapon slot shows its category name, plus the limit message
					// rendered with a null rank value.
					uiUtil.SetLabelMsg(skillPanel.labelEmpty, "SYS_SKILL_CATE_" + ((int)cat2).ToString());
					skillPanel.labelEmpty.color = Color.white;
					skillPanel.labelEmpty.fontSize = 18;
					skillPanel.labelEmpty.transform.localPosition = new Vector3(200f, 6f);
					msgMng.instance.InsertMsg("rank", (string)null, eMsgKind.NORMAL);
					uiUtil.SetLabelMsg(skillPanel.labelSlotLimit, "SYS_ITEM_DETL_0111");
				}
			}
		}

		// Filled slots are drawn unless this is slot 1 of an item with fewer than two usable
		// slots, which keeps its message panel.
		if ((entTrigger != null || entPassive != null) && (i != 1 || m_slotCount >= 2)) {
			//　アイコン
			uiUtil.SetActive(skillPanel.obj, true);
			// The skill id doubles as the message key for the skill name.
			euiLayoutBase.SetLabelMsg(skillPanel.labelName, msgMng.instance.GetMsg(skillId));
			if(cat2 == eSKILL_CATEGORY.SENYOU)uiUtil.SetSkillIconMini(skillPanel.sprIcon.transform, (eBATTLE_SKILL_CATEGORY)eSKILL_CATEGORY.SENYOU, false);
			else uiUtil.SetSkillIconMini(skillPanel.sprIcon.transform, cat2, false);
			int skillRank = 0;
			if (entTrigger != null) skillRank = entTrigger.skillRank;
			else if (entPassive != null) skillRank = entPassive.skillRank;
			uiUtil.SetSkillIconRank(skillPanel.sprIconRank.transform, skillRank, false);
			// Lv

			int maxLv = 1;
			// A passive's maxLv wins over a trigger's; values below 1 are raised to 1.
			if (entTrigger != null) maxLv = entTrigger.maxLv;
			if (entPassive != null) maxLv = entPassive.maxLv;
			if (maxLv < 1) maxLv = 1;

			msgMng.instance.InsertMsg("level", nowLv);
			// The level message is rendered with the inserted level, then "/max" is appended; for
			// example, level 3 of 5 reads like "Lv3/5".
			euiLayoutBase.SetLabelMsg(skillPanel.numLV, msgMng.instance.GetMsg("SYS_NUM_LV") + "/" + maxLv);
			skillPanel.numLV.color = Color.white;

			euiLayoutBase.SetLabelMsg(skillPanel.labelMax, "");
			if (info != null && info.IsLevelMax()) {
				skillPanel.numLV.color = Color.yellow;
				euiLayoutBase.SetLabelMsg(skillPanel.labelMax, "MAX");
			}

			// Cool time and badge rows apply to non-SHIELD skills only; the badge stays hidden
			// unless a category below switches it on.
			uiUtil.SetActive(skillPanel.objCT, (cat2 != eSKILL_CATEGORY.SHIELD));
			uiUtil.SetActive(skillPanel.objSenyou.transform, false);
			if (cat2 != eSKILL_CATEGORY.SHIELD) {
				
				double dummyRecast = 0;
				
				entityTriggerSkill useTrigger = entTrigger;
				// A passive skill that is not SHIELD-type, such as SENYOU, borrows the recast time
				// of the trigger skill named by its skillAction.
				if(useTrigger == null)useTrigger = dbTriggerSkill.instance.Get(entPassive.skillAction);
				
				if(info != null){
					// Owned items use the recast time at the orb's level; master rows use the base
					// recast time.
					dummyRecast = useTrigger.GetRecastTimeWithLevel(info.level);
				}else{
					dummyRecast = useTrigger.recastTime;
				}
				// Truncated toward zero with 0 decimals; for example, 12.8 shows as 12.
				dummyRecast = ToRoundDown(dummyRecast,0);
				
				msgMng.instance.InsertMsg("s", "" + dummyRecast, eMsgKind.NORMAL); 
				uiUtil.SetLabelMsg(skillPanel.numCT, "SYS_RETIME_4");
				
				if(useTrigger!=null){
					// A trigger's equipment category is an offset from START. Only values in range
					// show the equipment badge, and then the name and icon shift to make room.
					eEQUIPMENT_CATEGORY equipCategory = (eEQUIPMENT_CATEGORY)(eEQUIPMENT_CATEGORY.START + useTrigger.equipmentCategory);
					if (equipCategory > eEQUIPMENT_CATEGORY.START && equipCategory < eEQUIPMENT_CATEGORY.END) {
						uiUtil.SetActive(skillPanel.objSenyou.transform, true);
						SetSprite(skillPanel.sprSenyou, GetSpriteNameIcon(equipCategory));

						msgMng.instance.InsertMsg("msg", msgMng.instance.GetMsg("SYS_EQUIPMENT_CATEGORY_" + ((int)equipCategory).ToString("00")), eMsgKind.NORMAL); 
						euiLayoutBase.SetLabelMsg(skillPanel.labelSenyou, msgMng.instance.GetMsg("SYS_ITEM_DETL_0106"));
						skillPanel.labelName.transform.localPosition = new Vector3(-116, -5);
						skillPanel.sprIcon.transform.localPosition = new Vector3(-140f, -15f);
					}
					else {
						skillPanel.labelName.transform.localPosition = new Vector3(-116, 0);
						skillPanel.sprIcon.transform.localPosition = new Vector3(-140f, -8f);
					}				
				}

			}
			else {
				// SHIELD-type skills show a dash instead of a cool time.
				uiUtil.SetLabelText(skillPanel.numCT, "ー");
				skillPanel.labelName.transform.localPosition = new Vector3(-116, 0);
				skillPanel.sprIcon.transform.localPosition = new Vector3(-140f, -8f);
			}
		}
		
		// Empty slots hide every skill detail, even if an earlier branch showed some.
		if (isEmpty) {
			uiUtil.SetActive(skillPanel.objSet, false);
			uiUtil.SetActive(skillPanel.labelName.transform, false);
			uiUtil.SetActive(skillPanel.sprIcon.transform, false);
			uiUtil.SetActive(skillPanel.numLV.transform, false);
			uiUtil.SetActive(skillPanel.objCT, false);
			uiUtil.SetActive(skillPanel.objSenyou.transform, false);
		}
	}

	public void UpdateSkillPanel(GameObject obj, int slotNum, bool empty) {
		// Draws slotNum into an external object: forced empty, from the owned item's orb, or from
		// master initial ids.
		if (empty) UpdateSkill(slotNum, null, null, null, 1, null, obj);
		else if (m_info != null) UpdateSkillUnique(slotNum, obj);
		else UpdateSkillNormal(slotNum, obj);
	}

	//スキルスロット設定
	private void SetEnableSkillSlot() {
		// Rebuilds slot data from scratch on each refresh; all six entries are reset before
		// filling.
		m_slotCount = 0;
		for (int i = 0; i < m_slotCategory.Length; i++) m_slotCategory[i] = eSKILL_CATEGORY.NON;
		for (int i = 0; i < m_slotRank.Length; i++) m_slotRank[i] = 0;

		if (m_entWeapon != null) {
			for (int i = 0; i < m_entWeapon.skillCategory.Length; i++) {
				// For weapons, slot 0 always counts; other slots count only if their category is
				// not NON or SENYOU. For example, {A, NON, B, SENYOU} gives count 2, with slots 0
				// and 2 set.
				if (i == 0 || (m_entWeapon.skillCategory[i] != (int)eSKILL_CATEGORY.NON && m_entWeapon.skillCategory[i] != (int)eSKILL_CATEGORY.SENYOU)) {
					m_slotCount++;
					m_slotCategory[i] = (eSKILL_CATEGORY)m_entWeapon.skillCategory[i];
					m_slotRank[i] = m_entWeapon.skillRank[i];
				}
			}
		}
		else if (m_entProtector != null) {
			// Protectors always count slot 0, but only mark it SHIELD when initialSkillLevel is
			// nonzero. A nonzero level2 adds slot 1.
			m_slotCount++;
			if (m_entProtector.initialSkillLevel != 0) {
				m_slotCategory[0] = eSKILL_CATEGORY.SHIELD;
				m_slotRank[0] = m_entProtector.initialSkillLevel;
			}
			if (m_entProtector.initialSkillLevel2 != 0) {
				m_slotCount++;
				m_slotCategory[1] = eSKILL_CATEGORY.SHIELD;
				m_slotRank[1] = m_entProtector.initialSkillLevel2;
			}
		}
	}

	//一番高い能力値
	private void GetTopParameter(ref string type, ref int point) {
		// Finds the highest stat. Only a strictly greater value replaces the current best, so
		// earlier stats win ties; for example, str 10 and vit 10 shows the str label.
		point = 0;
		type = "SYS_SKILL_PARAM_T_00";
		if (m_entEquip == null) return;

		if (point < m_entEquip.str) {
			point = m_entEquip.str;
			type = "SYS_SKILL_PARAM_T_05";
		}
		if (point < m_entEquip.agi) {
			point = m_entEquip.agi;
			type = "SYS_EQUIP_LABEL_AGI";
		}
		if (point < m_entEquip.vit) {
			point = m_entEquip.vit;
			type = "SYS_SKILL_PARAM_T_06";
		}
		if (point < m_entEquip.dex) {
			point = m_entEquip.dex;
			type = "SYS_EQUIP_LABEL_DEX";
		}
		if (point < m_entEquip.maxHp) {
			point = m_entEquip.maxHp;
			type = "SYS_EQUIP_LABEL_MAXHP";
		}
		if (point < m_entEquip.maxMp) {
			point = m_entEquip.maxMp;
			type = "SYS_EQUIP_LABEL_MAXMP";
		}
		if (point < m_entEquip.mAtk) {
			point = m_entEquip.mAtk;
			type = "SYS_EQUIP_LABEL_MATK";
		}
		if (point < m_entEquip.mHeal) {
			point = m_entEquip.mHeal;
			type = "SYS_EQUIP_LABEL_MHEAL";
		}
		// Attack competes only for protectors and defence only for weapons, the stat not already
		// shown in row 1. Owned items show the level-adjusted value.
		if (point < m_entEquip.atk && !m_isWpn) {
			if (m_info != null) point = m_info.CalcLevelAtk();
			else point = m_entEquip.atk;
			type = "SYS_EQUIP_LABEL_ATK";
		}
		if (point < m_entEquip.def && m_isWpn) {
			if (m_info != null) point = m_info.CalcLevelDef();
			else point = m_entEquip.def;
			type = "SYS_EQUIP_LABEL_DEF";
		}
	}

	/// <summary>
	/// Truncates toward zero at iDigits decimals: 3.789 with 2 gives 3.78, and -3.789 gives -3.78.
	/// </summary>
	private static double ToRoundDown(double dValue, int iDigits) {
		double dCoef = System.Math.Pow(10, iDigits);
		return dValue > 0 ? System.Math.Floor(dValue * dCoef) / dCoef
		                  : System.Math.Ceiling(dValue * dCoef) / dCoef;
	}

	/// <summary>
	/// 装備できる場合の、装備しているキャラを返す(装備した時に利用時します)
	/// </summary>
	private entityMember GetEquipCharacter() {

		// Maps the equipment position to the slot with the same underlying value; unmatched
		// positions leave NON. It needs m_info, whose unique id is compared.
		eEQUIPMENT_SLOT equipPart = eEQUIPMENT_SLOT.NON;

		switch( (eEQUIPMENT_PART)m_entEquip.position )
		{

		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.WEAPON):
			equipPart = eEQUIPMENT_SLOT.WEAPON;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.HEAD):
			equipPart = eEQUIPMENT_SLOT.HEAD;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.BODY):
			equipPart = eEQUIPMENT_SLOT.BODY;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.FOOT):
			equipPart = eEQUIPMENT_SLOT.FOOT;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.ACCESORY_1):
			equipPart = eEQUIPMENT_SLOT.ACCESORY_1;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.SUB_WEAPON):
			equipPart = eEQUIPMENT_SLOT.SUB_WEAPON;
			break;
		}

		// Checks members 1 to 3 from GetUser(1, i) and returns the first one wearing this unique
		// item.
		for (int i = 1; i < 4; i++) {
			entityMember mem = dbMember.instance.GetUser( 1, i );
			if (mem != null) {
				if (mem.GetEquipmentUniqueId(equipPart) == m_info.uniqueId) {
					return mem;
				}
				// A sub weapon also counts when it sits in a member's change-sub-weapon slot.
				if (m_entEquip.position == (eEQUIPMENT_PART)eEQUIPMENT_SLOT.SUB_WEAPON){
					if(mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.CHANGE_SUB_WEAPON) == m_info.uniqueId) {
						return mem;
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Same search, but for any owned item given by part and unique id; it returns null if the item
	/// is not found.
	/// </summary>
	private entityMember GetEquipCharacter(eEQUIPMENT_PART part, long uniqueId) {
		
		infoEquipmentUnique infoEquip = null;
		
		// Weapons and protectors are looked up in separate tables; protectors also need the part.
		if(part == eEQUIPMENT_PART.WEAPON){
			infoEquip = dbUser.instance.GetEquipmentWeapon(null,uniqueId);			
		}else{
			infoEquip = dbUser.instance.GetEquipmentProtector(null,part,uniqueId);
		}
		if(infoEquip == null)return null;

		eEQUIPMENT_SLOT equipPart = eEQUIPMENT_SLOT.NON;
		
		switch( (eEQUIPMENT_PART)infoEquip.mEquipment.position )
		{
			
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.WEAPON):
			equipPart = eEQUIPMENT_SLOT.WEAPON;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.HEAD):
			equipPart = eEQUIPMENT_SLOT.HEAD;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.BODY):
			equipPart = eEQUIPMENT_SLOT.BODY;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.FOOT):
			equipPart = eEQUIPMENT_SLOT.FOOT;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.ACCESORY_1):
			equipPart = eEQUIPMENT_SLOT.ACCESORY_1;
			break;
		case (eEQUIPMENT_PART)(eEQUIPMENT_SLOT.SUB_WEAPON):
			equipPart = eEQUIPMENT_SLOT.SUB_WEAPON;
			break;
		}
		
		for (int i = 1; i < 4; i++) {
			entityMember mem = dbMember.instance.GetUser( 1, i );
			if (mem != null) {
				if (mem.GetEquipmentUniqueId(equipPart) == uniqueId) {
					return mem;
				}
				if (part == eEQUIPMENT_PART.SUB_WEAPON){
					if(mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.CHANGE_SUB_WEAPON) == uniqueId) {
						return mem;
					}
				}
			}
		}
		
		return null;
	}

	#endregion

	#region Touch

	private void OnTouchSkillDetail(GameObject obj) {
		
		// Opens the popup only when the slot holds an orb.
		int slotNo = GetBtnNum(obj);
		infoSkillOrb info = GetBtnSkillInfo(slotNo);
		
		if (info != null) {
			OpenSkillDetail(slotNo, info);
		}
	}
	
	private void OnTouchSkill(GameObject obj) {
		int slotNo = GetBtnNum(obj);
		infoSkillOrb info = GetBtnSkillInfo(slotNo);

		// The caller's callback takes priority over the built-in popup, and it also gets slot data
		// when there is no orb.
		if (m_skillBtnCB != null) {
			m_skillBtnCB(slotNo, m_slotCategory[slotNo], m_slotRank[slotNo], info);
		}
		else {
			OpenSkillDetail(slotNo, info);
		}

	}


	private void OnTouchSkillLong(GameObject obj){
		int slotNo = GetBtnNum(obj);

		// Master-only items skip the callback and open the popup from the initial skill ids.
		if (m_info != null) {
			// The guard returns only when slotNo exceeds the length. GetBtnSkillInfo checks the
			// bounds again.
			if (m_info.skillOrbIds.Length < slotNo){
				return;
			}

			infoSkillOrb info = GetBtnSkillInfo(slotNo);
			if (m_skillBtnLongCB != null) {
				m_skillBtnLongCB(slotNo, m_slotCategory[slotNo], m_slotRank[slotNo], info);
			}
			else {
				OpenSkillDetail(slotNo, info);
			}
		}else{
			OpenSkillDetail(slotNo, null);
		}
	}

	/// <summary>
	/// Recovers the slot index from the container name written by AddSkill.
	/// </summary>
	int GetBtnNum(GameObject obj){
		int slotNo = 0;
		// If the name cannot be parsed, TryParse leaves slotNo at 0, so an unexpected hierarchy is
		// treated as slot 0.
		int.TryParse(obj.transform.parent.parent.name, out slotNo);
		return slotNo;
	}

	infoSkillOrb GetBtnSkillInfo(int num){
		infoSkillOrb info = null;
		// Returns null for master rows or indices past the orb list; the category and id arrays
		// are read at the same index.
		if (m_info != null) {
			if (m_info.skillOrbIds.Length > num) {
				info = dbUser.instance.GetSkillOrb(null, m_info.skillOrbCategorys[num], m_info.skillOrbIds[num]);
			}
		}
		return info;
	}

	void OpenSkillDetail(int num, infoSkillOrb info){
		// Reuses a running popup or starts one, then draws it 100 render-queue steps above this
		// scene.
		euiSkillDetail euiSkill = nguiMng.instance.GetScene<euiSkillDetail>();
		if (euiSkill == null) euiSkill = nguiMng.instance.StartScene<euiSkillDetail>();
		
		if (euiSkill != null) {
			euiSkill.renderQueue = renderQueue + 100;
			
			string skillId = null;
			if (info != null) {
				euiSkill.SetInfo(info);
				skillId = info.skillId;
			} else {
				
				// With no orb, protectors use the first initial id for slot 0 and the second id
				// for any other slot; weapons index initialSkillId.
				if (m_entProtector != null) {
					if (num == 0) skillId = m_entProtector.initialSkillId;
					else skillId = m_entProtector.initialSkillId2;
				}
				else if (m_entWeapon != null) {
					skillId = m_entWeapon.initialSkillId[num];
				}
				
				euiSkill.SetInfo(skillId);
				
			}

			// Without a skill id, the popup is not displayed and detailOpen stays false.
			if (skillId == null) return;
			euiSkill.m_isDispEquip = true;
			euiSkill.m_isDispFavorite = m_isDispFavorite;

			// The close callback clears detailOpen so that this panel's back action works again.
			euiSkill.m_CloseCallBack = SkillDetailCloseCB;

			euiSkill.Disp();
			
			// Blocks OnFallThroughPress while the popup is up.
			detailOpen = true;
		}
	}

	private void SkillDetailCloseCB(){
		StartCoroutine(SkillDetailCloseCBCor());
	}

	
	/// <summary>
	/// Clears detailOpen one frame later, so a fall-through press handled in the frame the popup
	/// closes is still ignored.
	/// </summary>
	private IEnumerator SkillDetailCloseCBCor(){
		
		yield return null;
		
		detailOpen = false;
	}

	#endregion

	#region スキルカーソル
	
	/// <summary>
	/// Hides the selection cursor on every slot panel.
	/// </summary>
	public void ResetCursurActive() {
		foreach (SKILL skill in m_skill) uiUtil.SetActive(skill.cursor, false);
	}
	/// <summary>
	/// Out-of-range slot numbers are ignored.
	/// </summary>
	public void SetCursorActive(int num, bool active) {
		if (m_skill.Count <= num) return;
		uiUtil.SetActive(m_skill[num].cursor, active);
	}
	
	#endregion
}
