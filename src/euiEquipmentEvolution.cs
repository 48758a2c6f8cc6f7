/*
 * Runs the equipment evolution screen as a step machine: step 0 lists owned gear to pick a base,
 * step 1 shows before and after icons with up to eight material slots and the gold cost, step 2
 * opens a list to fill those slots, step 3 sends the evolve request behind an animation, and step
 * 4 shows the result. SceneMain loads prefabs in five groups and raises a ready flag per group,
 * and WaitChangeStep waits on the matching flag before opening a step. Most steps read and write
 * the shared base, evolve target, material count and material slot fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hooks into the base screen through SceneMain (load and staged init), SetVisible (opening once
/// loaded) and FinalizeScene (teardown). Navigation between steps always goes through
/// StartChangeStep, never by calling the Open methods directly.
/// </summary>
public class euiEquipmentEvolution : euiBaseCommon
{
	////////////////////////////////////////////////

	public const int matNumMax = 8;

	////////////////////////////////////////////////
	// public
	////////////////////////////////////////////////

	public infoEquipmentUnique	m_infoEquip = null;
	/// <summary>
	/// Result of the server evolve call, filled by EvolveEquipmentDoneCB; it stays null until the
	/// response arrives, and the completion step reads it freely, so step 4 must only start after
	/// it is set.
	/// </summary>
	public infoEquipmentUnique	m_infoEquipAf = null;
	/// <summary>
	/// Target master id, required material count, gold cost and exp, copied from the base's weapon
	/// or protector master data in SetEvolveInfo; the count is clamped to matNumMax.
	/// </summary>
	public string				m_evoId = null;
	public byte					m_evoCnt = 0;
	public int					m_evoGold = 0;
	public int					m_evoExp = 0;
	/// <summary>
	/// Number of matching owned pieces minus one, shown next to the required count and drawn red
	/// when below it.
	/// </summary>
	public int					m_matCnt = 0;

	////////////////////////////////////////////////
	// private
	////////////////////////////////////////////////
	private bool[]			isInitStep = new bool[5];	

	private nguiObject		m_nguiBack = null;
	private nguiObject		m_nguiTabWin = null;
	private nguiObject		m_nguiHeader = null;
	private nguiObject		m_nguiMaterial = null;
	private nguiObject		m_nguiEvolve = null;
	private nguiObject		m_nguiSelect = null;
	private nguiObject		m_nguiSkill = null;
	private nguiObject		m_nguiEvoBtn = null;
	private nguiObject		m_nguiMaxUp = null;
	private nguiObject		m_nguiLvUp = null;
	private nguiObject		m_nguiGoldFail = null;

	/// <summary>
	/// Sprites loaded by this screen, one entry per name, so FinalizeScene can unload each exactly
	/// once.
	/// </summary>
	private List<string>	m_spriteList = new List<string>();
	private euiBuildupUtil.EquipTabList m_list = null;
	private euiItemListFotter	m_footer = null;
	private nguiObject			m_nguiMsg = null;
	private nguiObject			m_nguiEffect = null;

	/// <summary>
	/// Material slot icons; each icon's GameObject name is its slot index as text, which
	/// OnTouchIconCheckMaterial parses back into nowSelect.
	/// </summary>
	public euiIconItem[]		m_iconMat = new euiIconItem[matNumMax];
	public euiIconItem			m_iconBe = null;
	public euiIconItem			m_iconAf = null;
	private euiEquipIconList	m_listSelect = null;
	
	private euiEquipmentEvolutionPopup		m_popup = null;
	private euiSkillBuildupPopup			m_skillPopup = null;

	private class BACK {
		public GameObject	obj;
		public EarthUILabel	labelTitle;
		public EarthUILabel	labelMsg;
		public EarthUISprite spr;
	}
	private BACK m_back = null;

	private class TAB {
		public GameObject	obj;
		public GameObject	objNone;
		public GameObject	objEquip;
	}
	private TAB m_tab = null;

	private class MATERIAL {
		public GameObject	obj;
		public EarthUISprite	sprWinBe;
		public EarthUISprite	sprWinAf;
		public EarthUILabel		labelMaxBe;
		public EarthUILabel		labelMaxAf;
		public  GameObject	btn;
		public EarthUILabel		labelBtn;
		public GameObject	arrow;

		public EarthUISprite	sprWinBeW;
		public EarthUISprite	sprWinBeA;
		public EarthUISprite	sprWinAfW;
		public EarthUISprite	sprWinAfA;

		public GameObject		offsetPram;
		public EarthUILabel		labelParam;
		public EarthUILabel		labelParam1;
		public EarthUILabel		labelParam1Name;
		public EarthUILabel		labelParam1Num;
		public EarthUILabel		labelParam2;
		public EarthUILabel		labelParam2Num;

		public GameObject		offsetSlot;
		public GameObject[]		objSlot = new GameObject[matNumMax];
	}
	private MATERIAL m_material = null;

	private class EVOLVE {
		public GameObject	obj;

		public GameObject	btnSkip;
		public EarthUILabel		labelSkip;
		public GameObject	btnSkip2;
		public EarthUILabel		labelSkip2;
		public GameObject	btnEnd;
		public EarthUILabel		labelEnd;
		public GameObject	btnNext1;
		public EarthUILabel		labelNext1;
		public GameObject	btnNext2;
		public EarthUILabel		labelNext2;

		public GameObject	objUsagi;
		public EarthUILabel		labelUsagi;

		public EarthUILabel		labelTitle;
		public EarthUILabel	labelMax;
		public EarthUISprite	sprWinW;
		public EarthUISprite	sprWinP;
	}
	private EVOLVE m_evolve = null;

	private class HEADER {
		public GameObject	obj;
		public EarthUISprite	btn;
		public EarthUILabel		label;
	}
	private HEADER m_header = null;

	private class SKILL {
		public GameObject	obj;
		public EarthUISprite	sprMsg;
		public EarthUISprite	sprBack;
		public EarthUISprite	sprIcon;
		public EarthUISprite	sprRank;
		public EarthUILabel	labelName;
	};
	private SKILL[] m_skill = new SKILL[6];


	private class HUKIDASHI {
		public GameObject	obj;
		public EarthUILabel		label;
	}

	private HUKIDASHI m_hukidashi = null;

	private class EVOBTN {
		public 	GameObject	obj;
		public EarthUILabel		label;
		public EarthUISprite	sprBtn;
		public EarthUISprite	sprEffect;
		public EarthUISprite	sprSord;

		public EarthUISprite	sprParent;
		public EarthUILabel		labelParent;
	}
	private EVOBTN m_evoBtn = null;

	/// <summary>
	/// Slot being filled in step 2: -1 means the multi-select mode opened by the reselect button,
	/// otherwise the index of the single slot the user touched.
	/// </summary>
	private int nowSelect = -1;
	/// <summary>
	/// Snapshot of the slot contents taken when step 2 opens, used by OnTouchBackSelectMaterial to
	/// undo changes made in the list.
	/// </summary>
	private infoEquipmentUnique[] oldMat = new infoEquipmentUnique[matNumMax];
	public Transform		m_iconParent = null;
	private GameObject m_selectCopy = null;
	private EarthUILabel m_selectLabel = null;

	private IEnumerator	m_WaitVisibleCor = null;
	private IEnumerator	m_WaitStep = null;

	/// <summary>
	/// Full-screen collider created during the evolve animation so any tap advances it; destroyed
	/// when the animation finishes or before a new one is made.
	/// </summary>
	private GameObject	m_touchobj = null;

	private euiBuildupUtil.UsagiAnim m_usaAnim = null;
	private IEnumerator m_usaCor = null;

	/// <summary>
	/// Set while a skill slot or max-up animation plays; AnimEndCB clears it on an open, open2 or
	/// open3 end tag, and CompleteAnimCor spins until it is false.
	/// </summary>
	private bool animWait = false;
	private IEnumerator	m_compAnimCor = null;
	private infoSkillOrb[]		m_skillListBe = null;
	private Earth.BaseUI.SkillBuildupPopup.Info m_popupInfo = null;

	/// <summary>
	/// Per-slot preview of the evolved item's skills: update marks a slot that changes with
	/// evolution, and animType is true for a newly appearing slot and false for a rank increase.
	/// </summary>
	private class SLOT_DATA {
		public eSKILL_CATEGORY	category = eSKILL_CATEGORY.PASSIVE_SIDE;
		public string		id = null;
		public int			rank = 0;
		public bool			update = false;
		public GameObject	obj = null;
		public bool			animType = false;
	}
	private List<SLOT_DATA>	m_slotData = new List<SLOT_DATA>();
	/// <summary>
	/// Index of the skill slot whose level-up popup is shown next; -1 before the first one,
	/// advanced by IsNextBtn.
	/// </summary>
	private int	m_skillPopupNum		= -1;

	//////////////////////////////
	// private
	//////////////////////////////
	
	private void LoadSpriteAddList(string sprite) {
		if (sprite == null) {
			return;
		}
		// Names already in the list are skipped, so a sprite used by several icons is loaded once
		// and unloaded once.
		if (m_spriteList.Contains(sprite)) {
			return;
		}
		LoadSprite(sprite);
		m_spriteList.Add(sprite);
	}
	private void UnloadSpriteRemoveList(string sprite) {
		if (sprite == null) {
			return;
		}
		if (!m_spriteList.Contains(sprite)) {
			return;
		}
		UnloadSprite(sprite);
		m_spriteList.Remove(sprite);
	}
	/// <summary>
	/// Runs only from FinalizeScene; the list is left null afterwards, so no sprite helper may be
	/// called after teardown.
	/// </summary>
	private void ResetSpriteLoad() {
		foreach (string sprite in m_spriteList) {
			UnloadSprite(sprite);
		}
		m_spriteList.Clear();
		m_spriteList = null;
	}
	


	/// <summary>
	/// Coroutines and the skill popup are stopped first so none of them touch objects that the
	/// following unloads free; the scene object is destroyed before the top UI is restored and a
	/// full garbage collection runs.
	/// </summary>
	protected override void FinalizeScene()
	{
		CompleteAnimEnd();
		UsagiCorEnd();
		if (m_skillPopup != null) {
			m_skillPopup.EndScene();
		}

		UnloadObject(ref m_nguiBack);
		UnloadObject(ref m_nguiTabWin);
		UnloadObject(ref m_nguiMaterial);
		UnloadObject(ref m_nguiEvolve);
		UnloadObject(ref m_nguiHeader);
		UnloadObject(ref m_nguiSelect);
		UnloadObject(ref m_nguiMsg);
		UnloadObject(ref m_nguiEffect);
		UnloadObject(ref m_nguiSkill);
		UnloadObject(ref m_nguiMaxUp);
		UnloadObject(ref m_nguiLvUp);
		UnloadObject(ref m_nguiEvoBtn);
		UnloadObject(ref m_nguiGoldFail);
		
		if (m_footer != null) {
			m_footer.Unload();
			m_footer = null;
		}
		if (m_list != null) {
			m_list.Unload();
			m_list = null;
		}
		if (m_iconBe != null) {
			m_iconBe.Unload();
			m_iconBe = null;
		}
		if (m_iconAf != null) {
			m_iconAf.Unload();
			m_iconAf = null;
		}
		if (m_popup != null) {
			m_popup.EndScene();
			m_popup = null;
		}
		for (int i=0; i<m_iconMat.Length; i++) {
			if (m_iconMat[i] != null) {
				m_iconMat[i].Unload();
				m_iconMat[i] = null;
			}
		}

		UnloadListSelectMaterial();
		ResetSpriteLoad();

		Destroy(gameObject);

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
		DispTopUIComplete();
		Earth.TopUI.Status.DispLeft();
		Earth.TopUI.Menu.Disp();
		m_isPlay = false;
		Earth.TopUI.Status.canOpenGemShop = true;

		SystemUtil.RunFullGC();
	}

	/// <summary>
	/// Reopens the base menu without animation before ending this scene, so the user lands back on
	/// the menu.
	/// </summary>
	void OnTouchEnd(GameObject obj)
	{
		euiBaseMenu menu = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>();
		if (menu != null) {
			menu.SetAnim(false);
			menu.UIOpenStart(false);
		}
		EndScene();
	}

	/// <summary>
	/// Gives load priority 10 to the group needed by the given step and 40 to the rest; the back,
	/// tab and footer group always gets 10. Groups: 1 material, skill, button, gold-fail and icons;
	/// 2 selector and header; 3 message, effect, max-up and level-up; 4 result window and popup.
	/// Step 0 or -1 leaves every step group at 40.
	/// </summary>
	public void ChangeLoadPriority(int step=0) {

		if (m_nguiBack != null) {
			m_nguiBack.ChangeLoadPriority(10);
		}
		if (m_nguiTabWin != null) {
			m_nguiTabWin.ChangeLoadPriority(10);
		}
		if (m_footer != null) {
			m_footer.ChangeLoadPriority(10);
		}
		int pri = 40;
		if (step==1) {
			pri = 10;
		} else {
			pri = 40;
		}
		if (m_nguiMaterial != null) {
			m_nguiMaterial.ChangeLoadPriority(pri);
		}
		if (m_nguiSkill != null) {
			m_nguiSkill.ChangeLoadPriority(pri);
		}
		if (m_nguiEvoBtn != null) {
			m_nguiEvoBtn.ChangeLoadPriority(pri);
		}
		if (m_nguiGoldFail != null) {
			m_nguiGoldFail.ChangeLoadPriority(pri);
		}
		// Every material icon is expected to exist here, since LoadAll fills all matNumMax entries
		// before the first call.
		if (m_iconMat != null) {
			for (int i=0; i<m_iconMat.Length; i++) {
				m_iconMat[i].ChangeLoadPriority(pri);
			}
		}
		if (m_iconBe != null) {
			m_iconBe.ChangeLoadPriority(pri);
		}
		if (m_iconAf != null) {
			m_iconAf.ChangeLoadPriority(pri);
		}

		if (step==2) {
			pri = 10;
		} else {
			pri = 40;
		}
		if (m_nguiSelect != null) {
			m_nguiSelect.ChangeLoadPriority(pri);
		}
		if (m_nguiHeader != null) {
			m_nguiHeader.ChangeLoadPriority(pri);
		}
		
		if (step==3) {
			pri = 10;
		} else {
			pri = 40;
		}
		if (m_nguiMsg != null) {
			m_nguiMsg.ChangeLoadPriority(pri);
		}
		if (m_nguiEffect != null) {
			m_nguiEffect.ChangeLoadPriority(pri);
		}
		if (m_nguiMaxUp != null) {
			m_nguiMaxUp.ChangeLoadPriority(pri);
		}
		if (m_nguiLvUp != null) {
			m_nguiLvUp.ChangeLoadPriority(pri);
		}

		if (step==4) {
			pri = 10;
		} else {
			pri = 40;
		}
		if (m_nguiEvolve != null) {
			m_nguiEvolve.ChangeLoadPriority(pri);
		}

		if (m_popup != null) {
			m_popup.ChangeLoadPriority(pri);
		}
	}

	/// <summary>
	/// Each wait loop blocks until one prefab group is loaded, then the matching Init method wires
	/// it up and sets the ready flag for that step index (0 to 4). isInit is raised after Init0,
	/// which lets WaitVisible open step 0 while later groups still load.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		m_isPlay = true;
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f);

		isInit = false;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		SetFullScreenSize();

		LoadAll();

		ChangeLoadPriority();
		while ((
			!m_nguiBack.isLoaded) ||(
			!m_nguiTabWin.isLoaded) ||(
			!m_footer.isLoaded	)
			) {
			yield return new WaitForEndOfFrame();
		}

		Init0();
		
		isInit = true;
		isInitStep[0] = true;

		Disp();

		Earth.TopUI.Status.DispOffLeft();
		Earth.TopUI.Status.canOpenGemShop = false;


		ChangeLoadPriority(1);
		while ((
			!m_nguiMaterial.isLoaded)	 ||(
			!m_nguiSkill.isLoaded)		 ||(
			!m_nguiGoldFail.isLoaded)		 ||(
			!m_nguiEvoBtn.isLoaded)		 ||(
			!m_iconBe.isEnable)			 ||(
			!m_iconAf.isEnable)			
			) {
			yield return new WaitForEndOfFrame();
		}
		// Material icons are polled one at a time; the loop ends only when all matNumMax icons
		// report enabled, regardless of how many slots the current item needs.
		for (int i=0; i<m_iconMat.Length; i++) {
			while (!m_iconMat[i].isEnable) {
				yield return new WaitForEndOfFrame();
			}
		}

		Init1();

		isInitStep[1] = true;

		ChangeLoadPriority(2);
		while ((
			!m_nguiSelect.isLoaded)		 ||(
			!m_nguiHeader.isLoaded)		
			) {
			yield return new WaitForEndOfFrame();
		}
		Init2();

		isInitStep[2] = true;

		ChangeLoadPriority(3);
		while ((
			!m_nguiMsg.isLoaded)		 ||(
			!m_nguiEffect.isLoaded)		 ||(
			!m_nguiMaxUp.isLoaded)		 ||(
			!m_nguiLvUp.isLoaded)		
			) {
			yield return new WaitForEndOfFrame();
		}
		Init3();

		isInitStep[3] = true;

		ChangeLoadPriority(4);
		while (!m_nguiEvolve.isLoaded) {
			yield return new WaitForEndOfFrame();
		}
		Init4();

		isInitStep[4] = true;

		yield break;
	}

	/////////////////////////////////////////////////////////

	private void LoadAll() {
		// Starts all loads at once; nothing is instantiated here, since the Init methods do that
		// after each group reports loaded.
		m_nguiBack = LoadObject("Alchemy_UI");
		m_nguiHeader = LoadObject("Alchemy_Btn_Reset");
		m_nguiTabWin = LoadObject("Alchemy_Itemlist");
		m_nguiMaterial = LoadObject("Alchemy_Weapon_Evolve_3");
		m_nguiEvolve = LoadObject("Alchemy_SkillUp_direction_UI3");
		m_nguiSelect = LoadObject("Alchemy_Selected_Label");
		m_nguiMsg = LoadObject("Alchemy_Success_Evolve");
		m_nguiEffect = LoadObject("ef_Alchemy_Success_U");
		m_nguiSkill = LoadObject("Weapon_Panel_Skill_2");
		m_nguiMaxUp = LoadObject("Plus_MaxUP");
		m_nguiLvUp = LoadObject("SkillLvUP");
		m_nguiEvoBtn = LoadObject("Alchemy_Evolve_Btn_UI");
		m_nguiGoldFail = LoadObject("Alchemy_Gold_Fail");

		m_footer = this.AddLayout<euiItemListFotter>(m_transform);
		m_footer.FooterPrefabName = "Alchemy_Footer9_UI";
		m_footer.Load();
		m_footer.ChangeLoadPriority(10);

		// The before and after icons use the large detail layout with touch disabled; material
		// icons use the normal panel and always show the new-badge sprite, which DispIconMaterial
		// reuses as the slot overlay.
		m_iconBe = LoadIcon(true);
		m_iconAf = LoadIcon(true);
		for (int i=0; i<m_iconMat.Length; i++) {
			m_iconMat[i] = LoadIcon();
			m_iconMat[i].name = "" + i;
			m_iconMat[i].dispSetting.dispNewForced = true;
		}

		// The confirmation popup is created hidden and calls PopupCallBack when closed.
		m_popup = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiEquipmentEvolutionPopup>();
		m_popup.m_parent = this;
		m_popup.m_closeCB = PopupCallBack;
		m_popup.DispOff();
	}

	/// <summary>
	/// With detail true the icon is set to a long detail panel without background or touch, for the
	/// before and after display; otherwise it keeps default panel settings.
	/// </summary>
	private euiIconItem LoadIcon(bool detail=false) {
		euiIconItem icon = this.AddLayout<euiIconItem>(m_transform);
		if (detail) {
			icon.useDetailModeEquip = true;
			icon.dispSetting.detailLongForced = true;
			icon.dispSetting.detailMode = true;
			icon.dispSetting.dispDetailBack = false;
			icon.dispSetting.touchEnable = false;
		}
		icon.Load();
		return icon;
	}
	private void Init0() {
		GetObjectPartsBack();
		GetObjectPartsTabWin();

		m_list = new euiBuildupUtil.EquipTabList();
	}
	private void Init1() {
		GetObjectPartsMaterial();
		GetObjectPartsSkill();
		GetObjectPartsEvoBtn();
	}
	private void Init2() {
		GetObjectPartsSelecter();
		GetObjectPartsHeader();
	}
	/// <summary>
	/// The message and effect prefabs are instantiated hidden; they are handed to the evolve
	/// animation in OpenUsagiAnim.
	/// </summary>
	private void Init3() {
		m_nguiMsg.Instantiate(transform);
		uiUtil.SetActive(m_nguiMsg, false);

		m_nguiEffect.Instantiate(transform);
		uiUtil.SetActive(m_nguiEffect, false);
		
		m_usaAnim = new euiBuildupUtil.UsagiAnim();
	}
	/// <summary>
	/// The max-up and level-up prefabs get an open animation that reports through AnimEndCB, which
	/// is how CompleteAnimCor learns when they finish.
	/// </summary>
	private void Init4() {
		GetObjectPartsEvolve();

		m_nguiMaxUp.Instantiate(transform);
		uiUtil.SetActive(m_nguiMaxUp, false);
		m_nguiMaxUp.transform.localPosition = new Vector3(-110f, -360f);
		uiUtil.InitAnim(m_nguiMaxUp.transform, new string[] {"open"} );
		uiUtil.RegisterAnimCallBack(m_nguiMaxUp.transform, AnimEndCB);
		uiUtil.SetDepthMin(m_nguiMaxUp.gameObject, 300);

		m_nguiLvUp.Instantiate(transform);
		uiUtil.SetActive(m_nguiLvUp, false);
		uiUtil.InitAnim(m_nguiLvUp.transform, new string[] {"open"} );
		uiUtil.RegisterAnimCallBack(m_nguiLvUp.transform, AnimEndCB);
		uiUtil.SetDepthMin(m_nguiLvUp.gameObject, 300);

		m_skillPopup = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiSkillBuildupPopup>();
	}

	/// <summary>
	/// Places the screen at half the base height, using at least euiLayoutBase.screenHeight. For
	/// example a base height of 1280 gives y 640, and with a scale of 0.8 the position becomes 512;
	/// scales above 1 keep the unscaled value.
	/// </summary>
	private void SetFullScreenSize() {
		Vector2 vs = new Vector2(uiUtil.screenBaseWidth, uiUtil.screenBaseHeight);
		if (vs.y < euiLayoutBase.screenHeight) {
			vs.y = euiLayoutBase.screenHeight;
		}
		vs.y = vs.y / 2;

		if (euiLayoutBase.screenScale > 1)
		{
			transform.localPosition = new Vector3(0, vs.y);
		}
		else
		{
			transform.localPosition = new Vector3(0, vs.y * euiLayoutBase.screenScale);
		}
	}

	/// <summary>
	/// Instantiates the background window; its sprite width is later used to size the before and
	/// after windows, so this must run before GetObjectPartsMaterial.
	/// </summary>
	private void GetObjectPartsBack() {
		m_back = new BACK();
		m_back.obj = m_nguiBack.Instantiate(transform);
		uiUtil.SetActive(m_nguiBack, false);
	
		m_back.labelTitle = FindComponent<EarthUILabel>(m_back.obj.transform, "Alchemy_UI_Offset/Title_Obj/Title_Label");
		m_back.labelMsg = FindComponent<EarthUILabel>(m_back.obj.transform, "Alchemy_UI_Offset/Info_Label");
		m_back.spr = FindComponent<EarthUISprite>(m_back.obj.transform, "Alchemy_UI_Offset/Background");

		uiUtil.SetLabelMsg(m_back.labelTitle, "SYS_EVOLVE_EQUIP_01");
	}
	private void GetObjectPartsTabWin() {
		m_tab = new TAB();
		m_tab.obj = m_nguiTabWin.Instantiate(transform);
		uiUtil.SetActive(m_nguiTabWin, false);

		m_tab.objNone = uiUtil.FindGameObject(m_nguiTabWin.transform, "Nonetab_Offset");
		m_tab.objEquip = uiUtil.FindGameObject(m_nguiTabWin.transform, "Tab_Offset");

		uiUtil.SetActive(m_nguiTabWin.transform.Find("Tab_Offset/Weapon_Obj"), true);
	}

	/// <summary>
	/// Builds the confirmation window; its y position cancels the screen offset from
	/// SetFullScreenSize (divided by the scale) and adds 30.
	/// </summary>
	private void GetObjectPartsMaterial() {
		m_material = new MATERIAL();
		m_material.obj = m_nguiMaterial.Instantiate(transform);
		uiUtil.SetActive(m_nguiMaterial, false);

		m_material.obj.transform.localPosition = new Vector3(0f, -(transform.localPosition.y / euiLayoutBase.screenScale) + 30);

		Transform offset = m_material.obj.transform.Find("Offset");

		m_material.sprWinBe = FindComponent<EarthUISprite>(offset, "Weapon_Train_Offset/InsideWin");
		m_material.sprWinBeA = FindComponent<EarthUISprite>(offset, "Weapon_Train_Offset/Weapon_Obj/Background_Arm");
		m_material.sprWinBeW = FindComponent<EarthUISprite>(offset, "Weapon_Train_Offset/Weapon_Obj/Background_Wep");

		m_material.sprWinAf = FindComponent<EarthUISprite>(offset, "Weapon_Train_Offset/InsideWin2");
		m_material.sprWinAfA = FindComponent<EarthUISprite>(offset, "Weapon_Train_Offset/Weapon_Obj2/Background_Arm2");
		m_material.sprWinAfW = FindComponent<EarthUISprite>(offset, "Weapon_Train_Offset/Weapon_Obj2/Background_Wep2");

		m_material.labelMaxBe = FindComponent<EarthUILabel>(offset, "Weapon_Train_Offset/Weapon_Obj/Max_Obj/Max_Label");
		m_material.labelMaxAf = FindComponent<EarthUILabel>(offset, "Weapon_Train_Offset/Weapon_Obj2/Max_Obj2/Max_Label");

		m_material.labelMaxBe.transform.localPosition = new Vector3(35f, 8f);
		m_material.labelMaxAf.transform.localPosition = new Vector3(35f, 8f);

		m_material.offsetPram = FindGameObject(offset, "Param_Offset");
		m_material.labelParam = FindComponent<EarthUILabel>(offset, "Param_Offset/Head Label");
		uiUtil.SetLabelMsg(m_material.labelParam, "SYS_EVOLVE_EQUIP_03");
		m_material.labelParam1 = FindComponent<EarthUILabel>(offset, "Param_Offset/LineBack1/Head Label");
		m_material.labelParam1Name = FindComponent<EarthUILabel>(offset, "Param_Offset/LineBack1/Name Label");
		m_material.labelParam1Num = FindComponent<EarthUILabel>(offset, "Param_Offset/LineBack1/Num Label1");
		m_material.labelParam2 = FindComponent<EarthUILabel>(offset, "Param_Offset/LineBack2/Head Label");
		m_material.labelParam2Num = FindComponent<EarthUILabel>(offset, "Param_Offset/LineBack2/Num Label2");

		m_material.offsetSlot = FindGameObject(offset, "Empty_Set");
		m_iconParent = m_material.offsetSlot.transform;
		for (int i=0; i<m_iconMat.Length; i++) {

			// Missing slot boxes for index 1 and above are cloned from box 0; their colliders are
			// disabled so touches reach the material icons on top.
			GameObject slotBox = FindGameObject(offset, "Empty_Set/Empty_Box" + (i+1));
			if (slotBox == null && i>0) {
				slotBox = Instantiate(m_material.objSlot[0]);
				uiUtil.SetParent(slotBox.transform, m_iconParent);
			}
			m_material.objSlot[i] = slotBox;
			m_material.objSlot[i].GetComponent<BoxCollider>().enabled = false;
			// Slots form a grid of four columns 112 apart and rows 104 apart: slot 5 has column 1
			// and row 1, so it sits at x = -172 + 112 = -60, y = 128 - 104 = 24.
			m_material.objSlot[i].transform.localPosition = new Vector3(-172 + (112 * (i%4)), 128 - (104 * (i/4)));
			uiUtil.SetParent(m_iconMat[i].transform, m_iconParent);
			m_iconMat[i].transform.localScale = Vector3.one * 0.86f;
		}

		m_material.btn = FindGameObject(offset, "Param_Offset/Button_Reselect");
		m_material.labelBtn = FindComponent<EarthUILabel>(offset, "Param_Offset/Button_Reselect/Button_Label");
		euiButton.AddTouchEvent(m_material.btn, EarthUIButton.Trigger.OnClick, OnTouchIconAllCheckMaterial);
		uiUtil.SetLabelMsg(m_material.labelBtn, "SYS_EVOLVE_EQUIP_04");

		m_material.arrow = FindGameObject(offset, "Weapon_Train_Offset/Weapon_Obj2/Arrow");

		// ゴミ削除
		GameObject strengtheningObj = FindGameObject(offset, "Weapon_Train_Offset/Weapon_Obj/Strengthening_Obj");
		if (strengtheningObj != null) {
			Destroy(strengtheningObj);
		}
		GameObject strengtheningObj2 = FindGameObject(offset, "Weapon_Train_Offset/Weapon_Obj2/Strengthening_Obj2");
		if (strengtheningObj2 != null) {
			Destroy(strengtheningObj2);
		}
		// The before and after item groups are moved into their window sprites and doubled in
		// size, so they follow those windows when they are resized or moved below.
		Transform tran = offset.Find("Weapon_Train_Offset/Weapon_Obj");
		if (tran != null) {
			uiUtil.SetParent(tran, m_material.sprWinBe.transform);
			tran.localScale = Vector3.one * 2f;
			tran.localPosition = new Vector3(0f, -80f);
		}
		Transform tran2 = offset.Find("Weapon_Train_Offset/Weapon_Obj2");
		if (tran2 != null) {
			uiUtil.SetParent(tran2, m_material.sprWinAf.transform);
			tran2.localScale = Vector3.one * 2f;
			tran2.localPosition = new Vector3(0f, -70f);
		}

		m_material.sprWinBe.SetDimensions(m_back.spr.width, 290);
		m_material.sprWinAf.SetDimensions(m_back.spr.width, 320);
		m_material.sprWinAf.transform.localPosition = new Vector3(0f, -506f);

		m_material.offsetPram.transform.localPosition = new Vector3(-140f, 200f);
		m_material.offsetSlot.transform.localPosition = new Vector3(0f, -28f);
		uiUtil.InitAnim(m_material.labelMaxAf.transform.parent, new string[] {"idle", "idle2"} );

		// The gold-shortage prefab is instantiated under the screen root hidden; OpenCheckMaterial
		// hands it to the footer gold label.
		if (m_nguiGoldFail != null) {
			m_nguiGoldFail.Instantiate(m_transform);
			uiUtil.SetActive(m_nguiGoldFail, false);
		}
	}
	/// <summary>
	/// Builds the result window and removes parts this screen does not use; it wires the skip,
	/// next, finish, evolve-again and change-equipment buttons to their handlers.
	/// </summary>
	private void GetObjectPartsEvolve() {
		m_evolve = new EVOLVE();
		m_evolve.obj = m_nguiEvolve.Instantiate(transform);
		uiUtil.SetActive(m_nguiEvolve, false);
		m_evolve.obj.transform.localPosition = new Vector3(0f, -456f);

		GameObject pointInfo = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Point_Info");
		if (pointInfo != null) {
			Destroy(pointInfo);
		}
		GameObject skillUpOffset = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Skill_Up_Offset");
		if (skillUpOffset != null) {
			Destroy(skillUpOffset);
		}
		GameObject attackObj = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Weapon_Obj/Attack_Obj");
		if (attackObj != null) {
			Destroy(attackObj);
		}
		GameObject expObj = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Weapon_Obj/Exp_Obj");
		if (expObj != null) {
			Destroy(expObj);
		}
		GameObject strengtheningObj = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Weapon_Obj/Strengthening_Obj");
		if (strengtheningObj != null) {
			Destroy(strengtheningObj);
		}
		GameObject weaponIcon = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Weapon_Obj/Weapon_Icon");
		if (weaponIcon != null) {
			Destroy(weaponIcon);
		}

		m_evolve.objUsagi = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Info_Set");
		m_evolve.objUsagi.transform.localPosition = new Vector3(0f, -20f);
		m_evolve.labelUsagi = FindComponent<EarthUILabel>(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Info_Set/label_Message");
		m_evolve.labelMax = FindComponent<EarthUILabel>(m_evolve.obj.transform, "Offset/Weapon_Obj/Max_Obj/Max_Label");
		uiUtil.InitAnim(m_evolve.labelMax.transform.parent, new string[] {"idle", "idle2"} );

		m_evolve.labelTitle = FindComponent<EarthUILabel>(m_evolve.obj.transform, "Offset/Title_Back/Title_Label");
		uiUtil.SetLabelMsg(m_evolve.labelTitle, "SYS_EVOLVE_EQUIP_06");
		m_evolve.sprWinW = FindComponent<EarthUISprite>(m_evolve.obj.transform, "Offset/Weapon_Obj/Background_Wep");
		m_evolve.sprWinP = FindComponent<EarthUISprite>(m_evolve.obj.transform, "Offset/Weapon_Obj/Background_Arm");

		m_evolve.btnSkip = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Btn_Skip");
		m_evolve.labelSkip = FindComponent<EarthUILabel>(m_evolve.btnSkip.transform, "Label_Skip");
		euiButton.AddTouchEvent(m_evolve.btnSkip, EarthUIButton.Trigger.OnClick, OnTouchSkip);
		uiUtil.SetLabelMsg(m_evolve.labelSkip, "SYS_EVOLVE_EQUIP_07");

		m_evolve.btnSkip2 = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Btn_Next");
		m_evolve.labelSkip2 = FindComponent<EarthUILabel>(m_evolve.btnSkip2.transform, "Label_Next");
		euiButton.AddTouchEvent(m_evolve.btnSkip2, EarthUIButton.Trigger.OnClick, OnTouchNext);
		uiUtil.SetLabelMsg(m_evolve.labelSkip2, "SYS_NEXT");

		m_evolve.btnEnd = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Button_Back");
		m_evolve.labelEnd = FindComponent<EarthUILabel>(m_evolve.btnEnd.transform, "Ok_Label");
		euiButton.AddTouchEvent(m_evolve.btnEnd, EarthUIButton.Trigger.OnClick, OnTouchEnd);
		uiUtil.SetLabelMsg(m_evolve.labelEnd, "SYS_BTN_FINISH");

		m_evolve.btnNext1 = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Button_ChangeSkill");
		m_evolve.labelNext1 = FindComponent<EarthUILabel>(m_evolve.btnNext1.transform, "Ok_Label");
		euiButton.AddTouchEvent(m_evolve.btnNext1, EarthUIButton.Trigger.OnClick, OnTouchNext1);
		uiUtil.SetLabelMsg(m_evolve.labelNext1, "SYS_EVOLVE_EQUIP_08");

		m_evolve.btnNext2 = uiUtil.FindGameObject(m_evolve.obj.transform, "Offset/Popup_TrainFinish/Button_ChangeWeapon");
		m_evolve.labelNext2 = FindComponent<EarthUILabel>(m_evolve.btnNext2.transform, "Ok_Label");
		euiButton.AddTouchEvent(m_evolve.btnNext2, EarthUIButton.Trigger.OnClick, OnTouchNext2);
		uiUtil.SetLabelMsg(m_evolve.labelNext2, "SYS_EVOLVE_EQUIP_09");
	}
	/// <summary>
	/// The header button resets every material slot; UpdateSelectNumLabel later shows the filled
	/// count on it and disables it when zero.
	/// </summary>
	private void GetObjectPartsHeader() {
		m_header = new HEADER();
		m_header.obj = m_nguiHeader.Instantiate(transform);
		uiUtil.SetActive(m_nguiHeader, false);

		m_header.btn = FindComponent<EarthUISprite>(m_header.obj.transform, "Offset/Btn_Sort");
		m_header.label = FindComponent<EarthUILabel>(m_header.obj.transform, "Offset/Btn_Sort/Sort_Label");

		GameObject pointObj = uiUtil.FindGameObject(m_header.obj.transform, "Offset/Point_Obj");
		if (pointObj != null) {
			Destroy(pointObj);
		}
		euiButton.AddTouchEvent(m_header.btn.gameObject,
			EarthUIButton.Trigger.OnClick, OnTouchReseSelectMaterial);
	}

	// 新生えたスキル枠とってくる
	private void GetObjectPartsSkill() {
		
		// Builds six skill slot overlays on the after icon's detail collider. The first pass
		// instantiates the prefab through its loader; later passes clone that instance, so they
		// inherit its depth setting.
		for (int i=0; i<6; i++) {
			m_skill[i] = new SKILL();

			if (m_nguiSkill.gameObject == null) {
				m_skill[i].obj = m_nguiSkill.Instantiate(m_iconAf.m_detail.collider.transform);
				uiUtil.SetDepthMin(m_skill[i].obj, 250);
				uiUtil.SetActive(m_nguiSkill, false);
			} else {
				m_skill[i].obj = Instantiate(m_nguiSkill.gameObject);
				uiUtil.SetParent(m_skill[i].obj.transform, m_iconAf.m_detail.collider.transform);
			}
			m_skill[i].obj.name = "skillEffect" + i;
			m_skill[i].sprMsg = FindComponent<EarthUISprite>(m_skill[i].obj.transform, "Offset/Selected/Img_Evolve");
			m_skill[i].sprBack = FindComponent<EarthUISprite>(m_skill[i].obj.transform, "Offset/Skill_Background");
			m_skill[i].sprIcon = FindComponent<EarthUISprite>(m_skill[i].obj.transform, "Offset/Skill_Icon");
			m_skill[i].sprRank = FindComponent<EarthUISprite>(m_skill[i].obj.transform, "Offset/Skill_Rank");
			m_skill[i].labelName = FindComponent<EarthUILabel>(m_skill[i].obj.transform, "Offset/Skill_Name");

			uiUtil.InitAnim(m_skill[i].obj.transform, new string[] {"idle", "idle2", "idle3", "open", "open2", "open3", "close" } );
			uiUtil.RegisterAnimCallBack(m_skill[i].obj.transform, AnimEndCB);
		}
	}

	private void GetObjectPartsHukidashi() {
		m_hukidashi = new HUKIDASHI();

		m_hukidashi.label = FindComponent<EarthUILabel>(m_hukidashi.obj.transform, "Offset/Comment_Label");
		uiUtil.SetDepthMin(m_hukidashi.obj, 230);
		m_hukidashi.obj.transform.localPosition = new Vector3(-78f, -190f);
		m_hukidashi.obj.transform.localScale = Vector3.one * 2f;

		EarthUISprite spr = FindComponent<EarthUISprite>(m_hukidashi.obj.transform, "Offset/Comment_Frame");
		if (spr != null) {
		}
		uiUtil.SetActive(m_hukidashi.obj.transform, "Offset/Comment_Label2", true);
		uiUtil.SetActive(m_hukidashi.obj.transform, "Offset/Comment_Label3", true);
		uiUtil.InitAnim(m_hukidashi.obj.transform, new string[] {"idle", "idle2"}  );

		m_hukidashi.label.gradientBottom = Color.red;
		m_hukidashi.label.effectColor = new Color(0.3137255f, 0f, 0f);

		GameObject successImg = uiUtil.FindGameObject(m_hukidashi.obj.transform, "Offset/Success_Img");
		if (successImg != null) {
			Destroy(successImg);
		}
		GameObject commentLabel = uiUtil.FindGameObject(m_hukidashi.obj.transform, "Offset/Comment_Label");
		if (commentLabel != null) {
			Destroy(commentLabel);
		}
	}

	/// <summary>
	/// The selected label marks the base item inside the material list; ActiveSlecterCopy clones
	/// this instance.
	/// </summary>
	private void GetObjectPartsSelecter() {
		m_nguiSelect.Instantiate(transform);
		uiUtil.SetActive(m_nguiSelect, false);
		m_nguiSelect.transform.localPosition = Vector3.zero;

		m_selectLabel = FindComponent<EarthUILabel>(m_nguiSelect.transform, "Label");
		m_selectLabel.SetDimensions(200, 20);
		uiUtil.SetLabelMsg(m_selectLabel, "進化させるそうび");
		uiUtil.SetDepthMin(m_selectLabel.transform, 300);
	}
	/// <summary>
	/// Places the evolve button prefab inside the footer's strength button, so UpdateCheckMaterial
	/// can swap between the footer's own sprite and this button.
	/// </summary>
	private void GetObjectPartsEvoBtn() {
		m_evoBtn = new EVOBTN();

		m_evoBtn.sprParent = FindComponent<EarthUISprite>(m_footer.transform, "Alchemy_Footer9_UI/Alchemy_Footer_Offset/Button_strength");
		m_evoBtn.labelParent = FindComponent<EarthUILabel>(m_evoBtn.sprParent.transform, "strength_Label");

		m_evoBtn.obj = m_nguiEvoBtn.Instantiate(m_evoBtn.sprParent.transform);
		m_evoBtn.obj.transform.localScale = Vector3.one * 2f;

		m_evoBtn.label = FindComponent<EarthUILabel>(m_evoBtn.obj.transform, "Offset/Button_Start/Btn_Yellow/Start_Label");
		m_evoBtn.sprBtn = FindComponent<EarthUISprite>(m_evoBtn.obj.transform, "Offset/Button_Start/Btn_Yellow");
		m_evoBtn.sprEffect = FindComponent<EarthUISprite>(m_evoBtn.obj.transform, "Offset/Button_Start/Btn_Yellow/Btn_Yellow_Add");
		m_evoBtn.sprSord = FindComponent<EarthUISprite>(m_evoBtn.obj.transform, "Offset/Button_Start/Btn_Yellow/Cursol");
	}

	/////////////////////////////////////////////////////////
	// セレクトラベル表示
	private void ActiveSlecterCopy(bool active) {
		// A single shared copy is kept; turning it off destroys the copy, and the next activation
		// makes a new one.
		if (active) {
			if (m_selectCopy == null) {
				m_selectCopy = Instantiate(m_nguiSelect.gameObject);
			}
			uiUtil.SetActive(m_selectCopy, true);
		} else if (m_selectCopy != null) {
				Destroy(m_selectCopy);
				m_selectCopy = null;
		}
	}
	
	/// <summary>
	/// Only a real change of visibility starts WaitVisible, so repeated calls with the same value
	/// are ignored.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible) {
			m_visible = visible;

			StartVisible();
		}
	}
	public override bool IsActive() {
		return (gameObject.activeSelf);
	}


	/// <summary>
	/// At most one WaitVisible runs; a call while it is pending does nothing.
	/// </summary>
	private void StartVisible()
	{
		if (m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	private void StopVisible()
	{
		if (m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	/// <summary>
	/// Opening is delayed until Init0 has run and every listed sprite is loaded, so the first
	/// window appears only when its graphics exist.
	/// </summary>
	private IEnumerator WaitVisible()
	{
		// 初期化完了まで待ち
		while (!isInit) {
			yield return new WaitForEndOfFrame();
		}

		//読み込み完了待ち
		foreach (string sprite in m_spriteList) {
			if (!string.IsNullOrEmpty(sprite)) {
				while (!SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(sprite))
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		if (m_visible) {
			Open();
		} else {
			Close();
		}

		m_WaitVisibleCor = null;
		yield break;
	}

	private void Open()
	{
		StartChangeStep();
	}
	private void Close()
	{
	}

	/// <summary>
	/// Colliders are turned on only when the open animation ends, which keeps input off while
	/// windows animate in.
	/// </summary>
	private void OnEndWinAnim(GameObject obj, string tag) {
		
		if (tag == "open") {
			SetEnabledColliders(true);
		}
	}

	/// <summary>
	/// A request made while another step is still waiting is dropped, not queued.
	/// </summary>
	private void StartChangeStep(int step=0) {
		if (m_WaitStep == null) {
			m_WaitStep = WaitChangeStep(step);
			CoroutineMng.Start(m_WaitStep);
		}
	}
	private void StopChangeStep() {
		if (m_WaitStep != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitStep = null;
		}
	}
	/// <summary>
	/// Step -1 reopens the confirmation window without rebuilding it, and since an array index
	/// cannot be negative it waits on the step 1 flag; steps 0 to 4 wait on their own flag. Any
	/// other value only updates priorities and finishes.
	/// </summary>
	private IEnumerator WaitChangeStep(int step=0) {
		ChangeLoadPriority(step);

		switch(step) {
		case 0:
			while (!isInitStep[step]) {
				yield return new WaitForEndOfFrame();
			}
			OpenSelectBase();
			break;
		case 1:
			while (!isInitStep[1]) {
				yield return new WaitForEndOfFrame();
			}
			OpenCheckMaterial();
			break;
		case -1:
			while (!isInitStep[1]) {
				yield return new WaitForEndOfFrame();
			}
			OpenCheckMaterialBack();
			break;
		case 2:
			while (!isInitStep[step]) {
				yield return new WaitForEndOfFrame();
			}
			OpenSelectMaterial();
			break;
		case 3:
			while (!isInitStep[step]) {
				yield return new WaitForEndOfFrame();
			}
			EvolveEquipmentDone();
			break;
		case 4:
			while (!isInitStep[step]) {
				yield return new WaitForEndOfFrame();
			}
			OpenComplete();
			break;
		default:
			break;
		}

		m_WaitStep = null;
		yield break;
	}
	////////////////////////////////////////////////
	// 装備品選択
	private void OpenSelectBase() {

		// The previous evolve result is cleared so nothing from an earlier run shows while a new
		// base is chosen.
		m_infoEquipAf = null;
		UpdateWindowSelectBase();

	}
	/// <summary>
	/// Shows the base list: every owned item is listed, DispInSelectBase fades those with no evolve
	/// id, and DispInPanelMsg labels them as unable to evolve.
	/// </summary>
	private void UpdateWindowSelectBase() {

		uiUtil.SetActive(m_nguiBack, true);
		uiUtil.SetActive(m_nguiTabWin, true);
		uiUtil.SetActive(m_nguiHeader, false);
		uiUtil.SetActive(m_nguiMaterial, false);
		uiUtil.SetActive(m_nguiEvolve, false);
		uiUtil.SetActive(m_nguiMsg, false);

		m_footer.Disp();
		euiBuildupUtil.SetupObjDisp(m_footer.Trans, m_nguiHeader.transform, m_nguiBack.transform,
			euiBuildupUtil.eSCENE_MODE.EVO_LIST, false);

		uiUtil.SetActive(m_tab.objEquip, true);
		uiUtil.SetActive(m_tab.objNone, false);

		euiBuildupUtil.SetupWinListSize(
			euiBuildupUtil.eSCENE_MODE.EVO_LIST,
			m_nguiTabWin.transform);
		m_list.SetupList(euiBuildupUtil.eSCENE_MODE.EVO_LIST, m_nguiTabWin.gameObject, m_footer,
			renderQueue+100,
			OnTouchIconSelectBase, null, null, DispInPanelMsg);
		m_list.UpdateListDark(DispInSelectBase);
		m_list.SetupInitialPage(euiBuildupUtil.eSCENE_MODE.EVO_LIST);

		uiUtil.SetLabelMsg(m_back.labelMsg, "SYS_EVOLVE_EQUIP_02");

		m_footer.m_cbBack = OnTouchEnd;
	}
	/// <summary>
	/// Faded icons are ignored, so only items with an evolve id can become the base.
	/// </summary>
	private void OnTouchIconSelectBase(euiIconItem icon) {
		if (icon == null) {
			return;
		}
		if (icon.dispSetting.fadeForced) {
			return;
		}

		SetEvolveInfo(icon.GetInfoEquip);
		if (m_infoEquip == null) {
			return;
		}

		StartChangeStep(1);
	}

	/// <summary>
	/// Protector data is read after weapon data, so it wins if both carry an evolve id. When
	/// neither does, the evolve fields keep earlier values; callers only pass items with an evolve
	/// id. A count above matNumMax is cut to matNumMax, e.g. 10 becomes 8.
	/// </summary>
	private void SetEvolveInfo(infoEquipmentUnique info) {

		m_infoEquip = info;
		m_infoEquipAf = null;

		if (m_infoEquip == null) {
			return;
		}

		if (m_infoEquip.mCommon.mEquipmentWeapon != null &&
			m_infoEquip.mCommon.mEquipmentWeapon.evolutionId != null) {
			m_evoId = m_infoEquip.mCommon.mEquipmentWeapon.evolutionId;
			m_evoCnt = m_infoEquip.mCommon.mEquipmentWeapon.evolutionCnt;
			m_evoGold = m_infoEquip.mCommon.mEquipmentWeapon.evolutionGold;
			m_evoExp = m_infoEquip.mCommon.mEquipmentWeapon.evolutionExp;
		}

		if (m_infoEquip.mCommon.mEquipmentProtector != null &&
				m_infoEquip.mCommon.mEquipmentProtector.evolutionId != null) {
			m_evoId = m_infoEquip.mCommon.mEquipmentProtector.evolutionId;
			m_evoCnt = m_infoEquip.mCommon.mEquipmentProtector.evolutionCnt;
			m_evoGold = m_infoEquip.mCommon.mEquipmentProtector.evolutionGold;
			m_evoExp = m_infoEquip.mCommon.mEquipmentProtector.evolutionExp;
		}

		if (m_evoCnt > matNumMax) {
			m_evoCnt = matNumMax;
		}

		SetEnableSkillSlot();
	}

	/// <summary>
	/// An item stays bright only when it has an evolve id; the panel is redrawn only when the fade
	/// flag changes.
	/// </summary>
	private void DispInSelectBase(euiIconItem icon, int index) {

		bool	fadeForced = true;

		if (icon == null) {
			//  何も設定しないのも本当はやばいんですが
			return;
		}

		if (GetEvolveId(icon.GetInfoEquip) != null) {
			fadeForced = false;
		}

		if (icon.dispSetting.fadeForced != fadeForced) {
			icon.dispSetting.fadeForced = fadeForced;
			icon.UpdateIconPanel();
		}
	}
	/// <summary>
	/// Evolvable items hide the message; others get the long or short text, sized and placed by
	/// whether the icon is in detail mode.
	/// </summary>
	private void DispInPanelMsg(euiIconItem icon, int index) {

		if (icon.m_msg == null) {
			return;
		}
		if (icon.m_msg.label == null || icon.m_msg.obj == null) {
			return;
		}

		if (GetEvolveId(icon.GetInfoEquip) != null) {
			uiUtil.SetActive(icon.m_msg.obj, false);
		} else {
			if (icon.dispSetting.detailMode || 
				icon.dispSetting.detailLongForced == true) {
				uiUtil.SetLabelMsg(icon.m_msg.label, "SYS_CANT_EVOLVE");
				icon.m_msg.label.fontSize = 46;
				icon.m_msg.label.transform.localPosition = new Vector3(480, 6);
			} else {
				uiUtil.SetLabelMsg(icon.m_msg.label, "SYS_CANT_EVOLVE2");
				icon.m_msg.label.fontSize = 36;
				icon.m_msg.label.transform.localPosition = new Vector3(0, 20);
			}
			uiUtil.SetActive(icon.m_msg.obj, true);
		}
	}

	/// <summary>
	/// Checks the weapon master first and the protector master second, returning null when neither
	/// has an evolve id.
	/// </summary>
	private string GetEvolveId(infoEquipmentUnique info) {
		if (info == null) {
			return null;
		}

		if (info.mCommon.mEquipmentWeapon != null &&
			info.mCommon.mEquipmentWeapon.evolutionId != null) {
			return info.mCommon.mEquipmentWeapon.evolutionId;
		}

		if (info.mCommon.mEquipmentProtector != null &&
				info.mCommon.mEquipmentProtector.evolutionId != null) {
			return info.mCommon.mEquipmentProtector.evolutionId;
		}

		return null;
	}

	////////////////////////////////////////////////
	// 確認
	private void OpenCheckMaterial() {

		// Fills the confirmation window. The after-evolve limit comes from the weapon table, or
		// from the protector table when the weapon table has no entry, and stays -1 if neither
		// does.
		uiUtil.SetParent(m_iconBe.transform, m_material.sprWinBe.transform);
		uiUtil.SetParent(m_iconAf.transform, m_material.sprWinAf.transform);

		m_iconBe.UpdateIconPanel(m_infoEquip, false);
		m_iconAf.dispSetting.dispEvolved = true;
		m_iconAf.UpdateIconPanel(m_infoEquip, false);

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_infoEquip.mCommon.buildupLimit);
		uiUtil.SetLabelMsg(m_material.labelMaxBe, "SYS_ITEM_DETL_0110");
		int maxAf = -1;
		if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(m_evoId)) {
			maxAf = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(m_evoId).buildupLimit;
		}
		if (maxAf == -1 &&
			SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(m_evoId)) {
			maxAf = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(m_evoId, m_infoEquip.uniquePart).buildupLimit;
		}
		
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", maxAf);
		uiUtil.SetLabelMsg(m_material.labelMaxAf, "SYS_ITEM_DETL_0110");

		uiUtil.SetLabelMsg(m_material.labelParam1Name, Earth.Item.GetItemId(m_evoId));
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_evoCnt);
		uiUtil.SetLabelMsg(m_material.labelParam1Num, "SYS_NUM_1");

		// The count is reduced by one when positive, so one matching piece is left out of the
		// number shown.
		m_matCnt = CountMaterial();
		if (m_matCnt > 0) {
			m_matCnt--;
		}
		uiUtil.SetLabelText(m_material.labelParam2Num, "" + m_matCnt);

		if (m_matCnt < m_evoCnt) {
			m_material.labelParam2Num.color = Color.red;
		}else{
			m_material.labelParam2Num.color = Color.white;
		}

		// Auto-fills each slot with the best candidate; slots filled earlier in the loop are
		// excluded from later ones.
		for (int i=0; i<m_iconMat.Length; i++) {
			SetUpIconMaterial(i);
		}

		// Gold held is 0 when the user has no entry for the gold item id; the footer label
		// compares it with the cost and shows the gold-fail prefab when short.
		int gold = 0;
		if (SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0001") != null) {
			gold = SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0001").num;
		}
		euiBuildupUtil.SetGoldLabel(m_footer.Trans, m_evoGold, gold, m_nguiGoldFail.gameObject, "SYS_FOOTER_INFO_0");

		m_footer.InitSelectInfo(m_evoCnt);

		UpdateCheckMaterial();
		CreateListSelectMaterial();

	}
	private void OpenCheckMaterialBack() {

		UpdateCheckMaterial();
	}
	/// <summary>
	/// Shared by the first open and by returning from the list (step -1); it redraws icons and
	/// re-registers the evolve button each time.
	/// </summary>
	private void UpdateCheckMaterial() {

		uiUtil.SetActive(m_nguiBack, true);
		uiUtil.SetActive(m_nguiTabWin, false);
		uiUtil.SetActive(m_nguiHeader, false);
		uiUtil.SetActive(m_nguiMaterial, true);
		uiUtil.SetActive(m_nguiEvolve, false);
		uiUtil.SetActive(m_nguiMsg, false);

		m_footer.Disp();
		m_list.ListDispOff();
		uiUtil.PlayAnim(m_material.labelMaxAf.transform.parent, "idle2");

		for (int i=0; i<6; i++) {
			AnimStartSkill(i, true);
		}

		euiBuildupUtil.SetupObjDisp(m_footer.Trans, m_nguiHeader.transform, m_nguiBack.transform,
			euiBuildupUtil.eSCENE_MODE.EVO_CONF, false);

		uiUtil.SetLabelText(m_back.labelMsg, string.Empty);
		
		DispIconMaterial();
		DispIconEvolve();
		
		m_footer.m_cbBack = OnTouchBackCheckMaterial;
		m_footer.m_cbDecision = OnTouchDecisionCheckMaterial;
		euiButton.AddTouchEvent(m_evoBtn.sprBtn.transform, EarthUIButton.Trigger.OnClick, OnTouchDecisionCheckMaterial);

		// With evolution possible, the footer's own button is hidden and the evolve button prefab
		// shown; otherwise the footer button is greyed but its collider stays on, so a tap still
		// reaches the popup checks.
		if (EvolutionEnable()) {
			//excute	
			m_evoBtn.sprParent.enabled = false;
			m_evoBtn.labelParent.enabled = false;
			uiUtil.SetActive(m_evoBtn.obj, true);
		} else {
			// not
			euiBuildupUtil.SetFooterButtonState(m_footer.Trans, euiBuildupUtil.eBTN_TYPE.EXEC,false, true);
			FindComponent<BoxCollider>(m_footer.Trans, "Alchemy_Footer_Offset/Button_strength").enabled = true;

			m_evoBtn.sprParent.enabled = true;
			m_evoBtn.labelParent.enabled = true;
			uiUtil.SetActive(m_evoBtn.obj, false);
		}
	}

	////////////////////////////////////////////////
	// 素材一致確認

	private int CheckUniqueIdMaterial(long id, bool setCheck=false) {
		// Returns matNumMax+1 when the id is the base item, the slot index when a slot below
		// m_evoCnt holds it, or -1. With setCheck, the first empty slot found before a match is
		// returned.
		if (m_iconBe.GetInfoEquip != null) {
			if (m_iconBe.GetInfoEquip.uniqueId == id) {
				return (matNumMax+1);
			}
		}

		for (int i=0; i<m_evoCnt; i++) {
			if (m_iconMat[i].GetInfoEquip != null) {
				if (m_iconMat[i].GetInfoEquip.uniqueId == id) {
					return i;
				}
			} else if (setCheck) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Requires an evolve id, enough owned matching pieces and enough gold; it does not look at the
	/// slot contents.
	/// </summary>
	private bool EvolutionEnable(infoEquipmentUnique info=null) {
		if (info == null) {
			info = m_infoEquip;
		}
		if (info == null) {
			return false;
		}

		if (GetEvolveId(info) == null) {
			return false;
		}
		if (!EvolutionEnableMaterial(false, info)) {
			return false;
		}
		if (!EvolutionEnableGold(info)) {
			return false;
		}
		return true;
	}

	private bool EvolutionEnableMaterial(bool numOnly, infoEquipmentUnique info=null) {
		if (info != null) {
			int minMat = -1;
			if (info.mCommon.mEquipmentWeapon != null &&
				info.mCommon.mEquipmentWeapon.evolutionId != null) {
				minMat = info.mCommon.mEquipmentWeapon.evolutionCnt;
			}
			if (info.mCommon.mEquipmentProtector != null &&
				info.mCommon.mEquipmentProtector.evolutionId != null) {
				minMat = info.mCommon.mEquipmentProtector.evolutionCnt;
			}
			// With an item passed, only ownership is counted: strictly more matching pieces than
			// the required count are needed, e.g. a count of 3 needs at least 4, matching the
			// minus one shown in OpenCheckMaterial.
			if (minMat > -1 && minMat < CountMaterial(info)) {
				return true;
			}
			return false;
		}

		// Without an item, every slot below m_evoCnt must be filled; unless numOnly, each piece
		// must also be unequipped, not worn as looks, and not a favorite. A count of 0 passes.
		for (int i=0; i<m_evoCnt; i++) {
			if (m_iconMat[i].GetInfoEquip == null) {
				return false;
			}
			if (!numOnly) {
				if (GetEquipCharacter(m_iconMat[i].GetInfoEquip) != null ||
					GetEquipCharacterLooks(m_iconMat[i].GetInfoEquip) != null ||
					m_iconMat[i].GetInfoEquip.favorite > 0) {
					return false;
				}
			}
		}
		return true;
	}
	private bool EvolutionEnableGold(infoEquipmentUnique info=null) {
		if (info == null) {
			info = m_infoEquip;
		}
		if (info == null) {
			return false;
		}

		// A stored cost above 0 takes precedence; otherwise the cost comes from the item's master
		// data, protector over weapon. The check fails if the gold item is missing or its number
		// is below the cost.
		int goldAf = 0;
		if (m_evoGold > 0) {
			goldAf = m_evoGold;
		} else {
			if (info.mCommon.mEquipmentWeapon != null &&
				info.mCommon.mEquipmentWeapon.evolutionId != null) {
				goldAf = info.mCommon.mEquipmentWeapon.evolutionGold;
			}
			if (info.mCommon.mEquipmentProtector != null &&
				info.mCommon.mEquipmentProtector.evolutionId != null) {
				goldAf = info.mCommon.mEquipmentProtector.evolutionGold;
			}
		}
		if (SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0001") == null) {
			return false;
		}
		if (SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0001").num < goldAf) {
			return false;
		}

		return true;
	}
	/// <summary>
	/// True once the item's buildup has reached the buildup limit of its weapon or protector
	/// master.
	/// </summary>
	private bool EvolutionEnableLv(infoEquipmentUnique info=null) {
		if (info == null) {
			info = m_infoEquip;
		}
		if (info == null) {
			return false;
		}

		if (info.isWeapon) {
			if (info.buildup >= info.mEquipmentWeapon.buildupLimit) {
				return true;
			}
		} else {
			if (info.buildup >= info.mEquipmentProtector.buildupLimit) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks the three members returned by GetUser(1, i) for i = 1 to 3. Side arms match either
	/// the left or right slot; other parts map straight to the slot enum.
	/// </summary>
	public entityMember GetEquipCharacter(infoEquipmentUnique info) {
		if (info == null) {
			return null;
		}
		for (int i=1; i<4; i++) {
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, i);
			if (member != null) {
				if (info.uniquePart == eEQUIPMENT_PART.SIDE_ARM) {
					if (info.uniqueId == member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.SIDE_ARM_L)) {
						return member;
					}
					if (info.uniqueId == member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.SIDE_ARM_R)) {
						return member;
					}
				} else {
					if (info.uniqueId == member.GetEquipmentUniqueId((eEQUIPMENT_SLOT)(0 + (int)m_infoEquip.uniquePart))) {
						return member;
					}
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Same search as GetEquipCharacter, but against each member's dress-up slots.
	/// </summary>
	public entityMember GetEquipCharacterLooks(infoEquipmentUnique info) {
		if (info == null) {
			return null;
		}
		for (int i=1; i<4; i++) {
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, i);
			if (member != null) {
				if (info.uniquePart == eEQUIPMENT_PART.SIDE_ARM) {
					if (info.uniqueId == member.GetDressupUniqueId(eEQUIPMENT_SLOT.SIDE_ARM_L)) {
						return member;
					}
					if (info.uniqueId == member.GetDressupUniqueId(eEQUIPMENT_SLOT.SIDE_ARM_R)) {
						return member;
					}
				} else {
					if (info.uniqueId == member.GetDressupUniqueId((eEQUIPMENT_SLOT)(0 + (int)info.uniquePart))) {
						return member;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The stage is read from the last character of the id: 'A' gives 1, 'C' gives 3, 'Z' gives 26,
	/// and any other last character gives 0.
	/// </summary>
	public int GetEvolveNum(infoEquipmentUnique info) {
		int evolveNum = 0;
		int idLength = info.id.Length;
		char stageChar = info.id[idLength-1];
		if (stageChar >= 'A' && stageChar <= 'Z') {
			evolveNum = 1;
			for (int i=0; i<26; i++) {
				if (stageChar == ('A' + i)) {
					evolveNum += i;
					break;
				}
			}
		}
		return evolveNum;
	}

	////////////////////////////////////////////////
	// 素材UI表示
	private void SetUpIconMaterial(int i) {
		
		// Slots beyond the required count are hidden, and SetMaterialInfo ignores them, so only
		// the needed slots are filled.
		if (i >= m_evoCnt) {
			m_iconMat[i].DispOff();
			// 激化不可だけど、既にセットされている素材を消したくないのでここで終わっちゃ駄目です
		}

		// 素材となる何か
		List<infoEquipmentUnique> listM = null;
		if (m_infoEquip.uniquePart == eEQUIPMENT_PART.WEAPON) {
			listM = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapons(null);
		} else {
			listM = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtectors(null, m_infoEquip.uniquePart);
		}

		infoEquipmentUnique	infoM = null;
		bool	checkM = false;
		int		evolveM = -1;
		// Candidates are owned pieces of the same part whose master id is the evolve target's item
		// id, minus those already in a slot or used as the base.
		foreach (infoEquipmentUnique info in listM) {
			if (info.mCommon.mEquipment.id != Earth.Item.GetItemId(m_evoId)) {
				continue;
			}
			if (CheckUniqueIdMaterial(info.uniqueId) > -1) {
				continue;
			}
			int evolve = GetEvolveNum(info);

			// Ranking: a piece that is equipped, worn or a favorite loses to any later candidate.
			// Among free pieces the lower evolve stage wins, then the lower level; at equal level
			// a piece with the base's id wins, and between two such pieces the one with less exp.
			if (infoM != null) {
				bool cng = true;

				if (GetEquipCharacter(info)!=null ||
					GetEquipCharacterLooks(info)!=null ||
					info.favorite >= 1) {
					// 素材を装備された
					if (checkM) {	// 今回のinfoは装備品だ
						cng = false;
					}
				}

				if (cng && !checkM) { //今回のinfoは通常品だ
					infoM = info;
					checkM = GetEquipCharacter(infoM)==null &&
						GetEquipCharacterLooks(infoM)==null && 
						infoM.favorite < 1;
					cng = false;
				}

				if (cng && evolve > evolveM) {	// 進化が進んでいる
					cng = false;
				}else if (cng && evolve == evolveM) {	
					// 進化がおなじ
					if (cng && infoM.mExp.GetLevel(infoM.exp) < info.mExp.GetLevel(info.exp)) {
						// lvが高い
						cng = false;
					}else if (cng && infoM.mExp.GetLevel(infoM.exp) == info.mExp.GetLevel(info.exp)) {
						// lv一緒
						if (infoM.id == m_infoEquip.id) {
							// 前検討あり
							if (info.id == m_infoEquip.id) {
								// 比較対象も前検討だ
								if (cng && infoM.exp < info.exp) {
									// こっちの方が強い
									cng = false;
								}
							} else {
								cng = false;
							}
						} else {
							if (info.id != m_infoEquip.id) {
								// 前検討強化じゃない
								cng = false;
							}
						}
					}
				}
				if (cng) {
					infoM = info;
					evolveM = evolve;
					checkM = GetEquipCharacter(infoM)==null &&
						GetEquipCharacterLooks(infoM)==null && 
						infoM.favorite < 1;
				}
			} else {
				infoM = info;
				evolveM = evolve;
				checkM = GetEquipCharacter(infoM)==null &&
						GetEquipCharacterLooks(infoM)==null && 
						infoM.favorite < 1;
			}

			// A free, unevolved piece with the base's id and no exp cannot be beaten, so the
			// search stops early.
			if (infoM.exp < 1 && infoM.id == m_infoEquip.id && checkM
				&& evolveM == 0) {
				break;
			}
		}

		SetMaterialInfo(i, infoM);
	}
	private void ResetMaterialInfo() {
		for (int i=0; i<m_iconMat.Length; i++) {
			SetMaterialInfo(i, null);
		}
	}
	/// <summary>
	/// A piece is placed only when it is in no other slot and is not the base; otherwise, or for
	/// null, the slot shows a faded placeholder of the base's master id, with a dummy long touch.
	/// </summary>
	private void SetMaterialInfo(int i, infoEquipmentUnique info) {
		if (m_infoEquip == null ||
			i >= m_iconMat.Length) {
			return;
		}
		if (i >= m_evoCnt) {
			return;
		}

		bool set = false;
		if (info != null) {
			
			if (CheckUniqueIdMaterial(info.uniqueId) < 0) {
				m_iconMat[i].SetTouchEvent(OnTouchIconCheckMaterial);
				m_iconMat[i].SetTouchEventLong(null);
				m_iconMat[i].dispSetting.fadeForced = false;
				m_iconMat[i].UpdateIconPanel(info);
				set = true;
			}
		}

		// Both branches keep the short touch on OnTouchIconCheckMaterial, so tapping any slot,
		// filled or empty, opens the list for it.
		if (!set) {
			m_iconMat[i].SetTouchEvent(OnTouchIconCheckMaterial);
			m_iconMat[i].SetTouchEventLong(TouchDummy);
			m_iconMat[i].dispSetting.fadeForced = true;
			m_iconMat[i].UpdateIconPanel(m_infoEquip.mEquipment.id);
		}
	}
	/// <summary>
	/// Counts the user's pieces of the same part whose master id equals the item id derived from
	/// the item's own master id; returns 0 when there is no item.
	/// </summary>
	private int CountMaterial(infoEquipmentUnique infoE=null) {
		if (infoE == null) {
			infoE = m_infoEquip;
		}

		if (infoE == null) {
			return 0;
		}

		int count = 0;

		// 素材となる何か
		List<infoEquipmentUnique> listM = null;
		if (infoE.uniquePart == eEQUIPMENT_PART.WEAPON) {
			listM = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapons(null);
		} else {
			listM = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtectors(null, infoE.uniquePart);
		}
		foreach (infoEquipmentUnique info in listM) {
			if (info.mCommon.mEquipment.id != Earth.Item.GetItemId(infoE.mCommon.mEquipment.id)) {
				continue;
			}
			count++;
		}
		return count;
	}
	/// <summary>
	/// The weapon or armor window background is chosen by part, and the before icon is faded when
	/// evolution is not possible.
	/// </summary>
	private void DispIconEvolve() {

		if (m_infoEquip.uniquePart == eEQUIPMENT_PART.WEAPON) {
			m_material.sprWinBeW.enabled = true;
			m_material.sprWinBeA.enabled = false;
			m_material.sprWinAfW.enabled = true;
			m_material.sprWinAfA.enabled = false;
		} else {
			m_material.sprWinBeW.enabled = false;
			m_material.sprWinBeA.enabled = true;
			m_material.sprWinAfW.enabled = false;
			m_material.sprWinAfA.enabled = true;
		}

		uiUtil.SetParent(m_iconBe.transform, m_material.sprWinBe.transform);
		uiUtil.SetParent(m_iconAf.transform, m_material.sprWinAf.transform);

		m_iconBe.transform.localScale = Vector3.one * 2f;
		m_iconBe.transform.localPosition = new Vector3(0f, -125f);
		m_iconBe.dispSetting.fadeForced = !EvolutionEnable();
		m_iconBe.Disp();
		m_iconBe.UpdateIconPanel();

		m_iconAf.transform.localScale = Vector3.one * 2f;
		m_iconAf.transform.localPosition = new Vector3(0f, -121f);
		m_iconAf.Disp();

		SetUpEvoPanel();
	}
	/// <summary>
	/// Filled slots show the set overlay and empty slots show the none overlay; both sprites go
	/// through LoadSpriteAddList so teardown unloads them.
	/// </summary>
	private void DispIconMaterial() {
		for (int i=0; i<m_iconMat.Length; i++) {
			if (i >= m_evoCnt) {
				m_iconMat[i].DispOff();
				continue;
			}
			m_iconMat[i].dispSetting.dispNewForced = true;
			m_iconMat[i].Disp();

			if (m_iconMat[i].GetInfoEquip == null) {
				m_iconMat[i].SetTouchEvent(OnTouchIconCheckMaterial);
				m_iconMat[i].SetTouchEventLong(TouchDummy);

				LoadSpriteAddList("Pro_none_Img");
				uiUtil.SetSprite(m_iconMat[i].m_panel.sprNew, "Pro_none_Img");
				m_iconMat[i].m_panel.sprNew.transform.localScale = Vector3.one * 1.8f;
				m_iconMat[i].m_panel.sprNew.transform.localPosition = new Vector3(0, -8);
				m_iconMat[i].m_panel.sprNew.color = Color.white;
			} else {
				m_iconMat[i].SetTouchEvent(OnTouchIconCheckMaterial);
				m_iconMat[i].SetTouchEventLong(null);

				LoadSpriteAddList("Evolve_Set_Font");
				uiUtil.SetSprite(m_iconMat[i].m_panel.sprNew, "Evolve_Set_Font");
				m_iconMat[i].m_panel.sprNew.transform.localScale = Vector3.one * 1.6f;
				m_iconMat[i].m_panel.sprNew.transform.localPosition = new Vector3(0, -8);
			}
			// Uses the same grid as the slot boxes in GetObjectPartsMaterial, so each icon covers
			// its box.
			m_iconMat[i].transform.localPosition = new Vector3(-172 + (112 * (i%4)), 128 - (104 * (i/4)));
			m_iconMat[i].m_panel.sprNew.blinkAnim = false;
		}
	}
	/// <summary>
	/// Lays out 1 to 4 icons in one row, and 5 to 8 in two rows placed 50 above and 75 below the
	/// base height; for 5, three sit on top and two below. Any other count moves nothing.
	/// </summary>
	private void SetPositionIconMaterial() {

		float one = -(transform.localPosition.y / euiLayoutBase.screenScale) + 85;
		float plus1 = 50;
		float plus2 = 75;

		if (m_evoCnt == 1) {
			m_iconMat[0].transform.localPosition = new Vector3(0, one);
		}
		if (m_evoCnt == 2) {
			m_iconMat[0].transform.localPosition = new Vector3(-70, one);
			m_iconMat[1].transform.localPosition = new Vector3(70, one);
		}
		if (m_evoCnt == 3) {
			m_iconMat[0].transform.localPosition = new Vector3(-130, one);
			m_iconMat[1].transform.localPosition = new Vector3(0, one);
			m_iconMat[2].transform.localPosition = new Vector3(130, one);
		}
		if (m_evoCnt == 4) {
			m_iconMat[0].transform.localPosition = new Vector3(-190, one);
			m_iconMat[1].transform.localPosition = new Vector3(-63, one);
			m_iconMat[2].transform.localPosition = new Vector3(63, one);
			m_iconMat[3].transform.localPosition = new Vector3(190, one);
		}
		if (m_evoCnt == 5) {
			m_iconMat[0].transform.localPosition = new Vector3(-130, one + plus1);
			m_iconMat[1].transform.localPosition = new Vector3(0, one + plus1);
			m_iconMat[2].transform.localPosition = new Vector3(130, one + plus1);
			m_iconMat[3].transform.localPosition = new Vector3(-70, one - plus2);
			m_iconMat[4].transform.localPosition = new Vector3(70, one - plus2);
		}
		if (m_evoCnt == 6) {
			m_iconMat[0].transform.localPosition = new Vector3(-130, one + plus1);
			m_iconMat[1].transform.localPosition = new Vector3(0, one + plus1);
			m_iconMat[2].transform.localPosition = new Vector3(130, one + plus1);
			m_iconMat[3].transform.localPosition = new Vector3(-130, one - plus2);
			m_iconMat[4].transform.localPosition = new Vector3(0, one - plus2);
			m_iconMat[5].transform.localPosition = new Vector3(130, one - plus2);
		}
		if (m_evoCnt == 7) {
			m_iconMat[0].transform.localPosition = new Vector3(-190, one + plus1);
			m_iconMat[1].transform.localPosition = new Vector3(-63, one + plus1);
			m_iconMat[2].transform.localPosition = new Vector3(63, one + plus1);
			m_iconMat[3].transform.localPosition = new Vector3(190, one + plus1);
			m_iconMat[4].transform.localPosition = new Vector3(-130, one - plus2);
			m_iconMat[5].transform.localPosition = new Vector3(0, one - plus2);
			m_iconMat[6].transform.localPosition = new Vector3(130, one - plus2);
		}
		if (m_evoCnt == 8) {
			m_iconMat[0].transform.localPosition = new Vector3(-190, one + plus1);
			m_iconMat[1].transform.localPosition = new Vector3(-63, one + plus1);
			m_iconMat[2].transform.localPosition = new Vector3(63, one + plus1);
			m_iconMat[3].transform.localPosition = new Vector3(190, one + plus1);
			m_iconMat[4].transform.localPosition = new Vector3(-190, one - plus2);
			m_iconMat[5].transform.localPosition = new Vector3(-63, one - plus2);
			m_iconMat[6].transform.localPosition = new Vector3(63, one - plus2);
			m_iconMat[7].transform.localPosition = new Vector3(190, one - plus2);
		}
	}
	private void DispOffIconMaterial() {
		for (int i=0; i<m_iconMat.Length; i++) {
			m_iconMat[i].DispOff();
		}
	}

	/// <summary>
	/// After-icon skill rows are hidden where the preview overlay marks a change, so the overlay
	/// replaces them; rows beyond the preview data stay visible.
	/// </summary>
	private void SetUpEvoPanel() {
		if (m_infoEquip == null) {
			return;
		}

		if (m_iconAf.m_skill != null && m_slotData != null) {
			int i = 0;
			foreach (euiIconItem.SKILL skill in m_iconAf.m_skill) {
				if (m_slotData.Count > i) {
					uiUtil.SetActive(skill.obj, !m_slotData[i].update);
				} else {
					uiUtil.SetActive(skill.obj, true);
				}
				i++;
			}
		}
	}
	/// <summary>
	/// Going back to the base list clears every slot and drops the material list, since it is built
	/// for this base.
	/// </summary>
	private void OnTouchBackCheckMaterial(GameObject obj) {

		ResetMaterialInfo();
		DispOffIconMaterial();

		UnloadListSelectMaterial();
		StartChangeStep(0);
	}
	private void OnTouchIconCheckMaterial(euiIconItem icon) {
		if (icon == null) {
			return;
		}

		DispOffIconMaterial();

		int slotIndex = -1;
		// TryParse leaves 0 when the name is not a number, so an unparsable name selects slot 0.
		Int32.TryParse(icon.name, out slotIndex);
		nowSelect = slotIndex;

		StartChangeStep(2);
	}
	/// <summary>
	/// -1 switches the list to multi-select mode, where taps fill the first empty slot.
	/// </summary>
	private void OnTouchIconAllCheckMaterial(GameObject obj) {

		DispOffIconMaterial();
		nowSelect = -1;

		StartChangeStep(2);
	}
	/// <summary>
	/// Checks run in a fixed order and the first failure picks the popup: slots not full, then gold
	/// short, then a piece in use or a favorite, then a piece already built up or evolved. Only
	/// when all pass is the final confirmation shown.
	/// </summary>
	private void OnTouchDecisionCheckMaterial(GameObject obj) {
		if (!EvolutionEnableMaterial(true)) {
			// 足りない
			m_popup.m_mode = euiEquipmentEvolutionPopup.MODE.MAT;
			m_popup.Disp();
			return;
		}
		if (!EvolutionEnableGold()) {
			// お金ない
			m_popup.m_mode = euiEquipmentEvolutionPopup.MODE.GOLD;
			m_popup.Disp();
			return;
		}
		if (!EvolutionEnableMaterial(false)) {
			// 装備品だった
			m_popup.m_mode = euiEquipmentEvolutionPopup.MODE.EQUIP;
			m_popup.Disp();
			return;
		}

		for (int i=0; i<m_evoCnt; i++) {
			if (m_iconMat[i].GetInfoEquip.buildup > 0 ||
				GetEvolveNum(m_iconMat[i].GetInfoEquip) > 0) {
				// 素材の強化をとめろ
				m_popup.m_mode = euiEquipmentEvolutionPopup.MODE.BUILDUP;
				m_popup.Disp();
				return;
			}
		}
		m_popup.m_mode = euiEquipmentEvolutionPopup.MODE.FINAL;
		m_popup.Disp();
	}
	/// <summary>
	/// The cannot-evolve popup needs no follow-up; any other close redraws the slots, and only the
	/// next mode with evolution still possible goes on to step 3.
	/// </summary>
	private void PopupCallBack() {

		if (m_popup.m_mode == euiEquipmentEvolutionPopup.MODE.EVONOT) {
			return;
		}

		DispIconMaterial();
		if (m_popup.m_mode == euiEquipmentEvolutionPopup.MODE.NEXT) {
			if (EvolutionEnable()) {
				StartChangeStep(3);
			}
		}
	}
	////////////////////////////////////////////////
	// 材料選択
	private void OpenSelectMaterial() {

		// Single-slot mode (a slot index set) and multi-select mode use different scene layouts
		// and touch handlers. The execute button is greyed until every slot is filled in
		// multi-select, and is hidden in single mode.
		uiUtil.SetActive(m_nguiBack, true);
		uiUtil.SetActive(m_nguiTabWin, true);
		uiUtil.SetActive(m_nguiHeader, true);
		uiUtil.SetActive(m_nguiMaterial, false);
		uiUtil.SetActive(m_nguiEvolve, false);
		uiUtil.SetActive(m_nguiMsg, false);

		m_footer.Disp();
		m_list.ListDispOff();

		if (nowSelect > -1) {
			euiBuildupUtil.SetupObjDisp(m_footer.Trans, m_nguiHeader.transform, m_nguiBack.transform,
				euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST_SINGLE, false);
		} else {
			euiBuildupUtil.SetupObjDisp(m_footer.Trans, m_nguiHeader.transform, m_nguiBack.transform,
				euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST, false);
		}

		uiUtil.SetActive(m_tab.objEquip, false);
		uiUtil.SetActive(m_tab.objNone, true);

		euiBuildupUtil.SetupWinListSize(
			euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST,
			m_nguiTabWin.transform);

		// Cursors are rebuilt from the current slots, and a snapshot is taken for undo.
		m_listSelect.dispSelectCount = 1;
		SelectCursorSetAll(true);

		if (nowSelect == -1) {
			m_listSelect.SetTouchEventInfo(OnTouchIconSelectMaterial2);
		} else {
			m_listSelect.SetTouchEventInfo(OnTouchIconSelectMaterial1);
		}
		m_listSelect.Disp();

		uiUtil.SetLabelMsg(m_back.labelMsg, "SYS_EVOLVE_EQUIP_05");

		m_footer.m_cbBack = OnTouchBackSelectMaterial;
		m_footer.m_cbDecision = OnTouchDecisionSelectMaterial;

		m_evoBtn.sprParent.enabled = true;
		m_evoBtn.labelParent.enabled = true;
		m_footer.ResetSortList();
		m_footer.AddSortList(m_listSelect);

		if (nowSelect > -1) {
			m_evoBtn.sprParent.enabled = false;
			m_evoBtn.labelParent.enabled = false;
			uiUtil.SetActive(m_evoBtn.obj, false);
		} else {
			bool set = EvolutionEnableMaterial(true);
			euiBuildupUtil.SetFooterButtonState(m_footer.Trans, euiBuildupUtil.eBTN_TYPE.EXEC,set, true);
			if (set) {
				m_footer.m_cbDecision = OnTouchDecisionSelectMaterial;
			} else {
				m_footer.m_cbDecision = null;
			}
			m_evoBtn.sprParent.enabled = true;
			m_evoBtn.labelParent.enabled = true;
			uiUtil.SetActive(m_evoBtn.obj, false);
		}
	}
	/// <summary>
	/// Each slot is cleared before the snapshot is restored, because SetMaterialInfo rejects a
	/// piece that is still found in a slot.
	/// </summary>
	private void OnTouchBackSelectMaterial(GameObject obj) {
		for (int i=0; i<m_iconMat.Length; i++) {
			SetMaterialInfo(i, null);
			SetMaterialInfo(i, oldMat[i]);
		}

		OnTouchDecisionSelectMaterial(null);
	}
	/// <summary>
	/// Returns to the confirmation window through step -1, which redraws it without auto-filling
	/// slots.
	/// </summary>
	private void OnTouchDecisionSelectMaterial(GameObject obj) {
		ActiveSlecterCopy(false);

		StartChangeStep(-1);
		m_listSelect.DispOff();
	}
	private void OnTouchIconSelectMaterial1(euiIconItem icon) {
		
		if (icon == null) {
			return;
		}
		if (icon.GetInfoEquip == null) {
			return;
		}
		// Touching the piece that already sits in this slot (cursor numbers are slot index plus
		// one) just returns, leaving the slot as it is.
		if (icon.dispSetting.cursorSelect == nowSelect +1 && nowSelect > -1 && nowSelect < m_iconMat.Length) {
			//何も操作してない、戻る処理に
			OnTouchDecisionSelectMaterial(null);
			return;
		}
		if (CheckUniqueIdMaterial(icon.GetInfoEquip.uniqueId) != -1) {
			return;
		}
		if (icon.dispSetting.fadeForced) {
			return;
		}

		// The list cursor and icon number are updated before the slot, then the list closes at
		// once, since single mode fills only one slot.
		if (nowSelect > -1 && nowSelect < m_evoCnt) {

			m_listSelect.OnTouchIconCursorSelect(icon.GetInfoEquip);
			icon.UpdateCursorOnly((sbyte)(nowSelect+1));

			SetMaterialInfo(nowSelect, icon.GetInfoEquip);

			OnTouchDecisionSelectMaterial(null);
		}
	}
	private void OnTouchIconSelectMaterial2(euiIconItem icon) {
		if (icon == null) {
			return;
		}

		if (icon.GetInfoEquip == null) {
			return;
		}

		// Touching a marked piece removes it from its slot (the cursor number minus one) and
		// clears its mark; the execute button is greyed, since a slot is now empty.
		if (icon.dispSetting.cursorSelect > -1) {
			SetMaterialInfo(icon.dispSetting.cursorSelect-1, null);
			m_listSelect.OnTouchIconCursorSelect(icon.GetInfoEquip);
			m_listSelect.ActionToAllDispIcon(DispInSelectMaterial);

			euiBuildupUtil.SetFooterButtonState(m_footer.Trans, euiBuildupUtil.eBTN_TYPE.EXEC, false, true);
			UpdateSelectNumLabel();
			return;
		}

		if (icon.dispSetting.fadeForced) {
			return;
		}

		// -99999 is used as an id no piece is expected to have, so the call returns the first
		// empty slot; -1 means all slots are full and the tap is ignored.
		int i = CheckUniqueIdMaterial(-99999, true);
		if (i > -1 && i < matNumMax) {
			SetMaterialInfo(i, icon.GetInfoEquip);
			SelectCursorSetAll(false);
			m_listSelect.ActionToAllDispIcon(DispInSelectMaterial);
			bool set = EvolutionEnableMaterial(true);
			euiBuildupUtil.SetFooterButtonState(m_footer.Trans, euiBuildupUtil.eBTN_TYPE.EXEC, set, true);
			if (set) {
				m_footer.m_cbDecision = OnTouchDecisionSelectMaterial;
			} else {
				m_footer.m_cbDecision = null;
			}
		}
	}
	/// <summary>
	/// Cursors are re-marked from slot 0 upward, so a slot's cursor number matches its index plus
	/// one.
	/// </summary>
	private void SelectCursorSetAll(bool oldRecord=true) {
		m_listSelect.ResetCursorSelect();
		for (int i=0; i<m_iconMat.Length; i++) {
			if (oldRecord) {
				oldMat[i] = null;
			}
			if (m_iconMat[i].GetInfoEquip != null) {
				if (oldRecord)
					{oldMat[i] = m_iconMat[i].GetInfoEquip;}

				m_listSelect.OnTouchIconCursorSelect(m_iconMat[i].GetInfoEquip);
			}
		}
		UpdateSelectNumLabel();
	}
	/// <summary>
	/// Slots are cleared even when no list exists; list cursors and the header count are updated
	/// only when it does.
	/// </summary>
	private void OnTouchReseSelectMaterial(GameObject obj) {
		for (int i=0; i<m_iconMat.Length; i++) {
			SetMaterialInfo(i, null);
		}

		if (m_listSelect == null) {
			return;
		}

		m_listSelect.ResetCursorSelect();
		m_listSelect.ActionToAllDispIcon(DispInSelectMaterial);
		euiBuildupUtil.SetFooterButtonState(m_footer.Trans, euiBuildupUtil.eBTN_TYPE.EXEC,false, true);
		UpdateSelectNumLabel();
	}

	/// <summary>
	/// Counts filled slots among the required ones for the header text; with none filled the reset
	/// button turns grey and stops taking touches.
	/// </summary>
	private void UpdateSelectNumLabel() {
		int i = 0;
		for (int j=0; j<m_evoCnt; j++) {
			if (m_iconMat[j].GetInfoEquip != null) {
				i++;
			}
		}
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", i);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", (int)m_evoCnt);
		uiUtil.SetLabelMsg(m_header.label, "SYS_BTN_RESET_NUM");

		if (i == 0) {
			euiButton.SetSprite(m_header.btn, euiButton.eType.Gray, true);
			m_header.btn.GetComponent<BoxCollider>().enabled = false;

		} else {
			euiButton.SetSprite(m_header.btn, euiButton.eType.Red, true);
			m_header.btn.GetComponent<BoxCollider>().enabled = true;
		}
	}

	private void UnloadListSelectMaterial() {
		if (m_listSelect != null) {
			m_listSelect.EndScene();
			m_listSelect = null;
		}
	}

	/// <summary>
	/// Rebuilds the material list for the current base: its size comes from the part type, it lists
	/// only pieces of the evolve target's item id, and it starts hidden until step 2 shows it.
	/// </summary>
	private void CreateListSelectMaterial() {

		if (m_listSelect != null) {
			UnloadListSelectMaterial();
		}

		float row = 0;
		float col = 0;
		bool isWeapon = (m_infoEquip.uniquePart == eEQUIPMENT_PART.WEAPON);

		euiBuildupUtil.SetupListSize(
			euiBuildupUtil.eSCENE_MODE.EVO_MAT_LIST,
			euiBuildupUtil.ListTypeEquip(isWeapon),
			out row, out col);

		m_listSelect = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(
			renderQueue+100);

		if (isWeapon) {
			m_listSelect.SetWeaponListRectInfo(530f, row, col);
		} else {
			m_listSelect.SetProtectorListRectInfo(530f, row, col);
		}
		m_listSelect.SetLongPressEventInfo(null);

		m_listSelect.m_category = m_infoEquip.uniquePart;
		if (isWeapon) {
			m_listSelect.SetSortScene(eSORTSCENE.EQUIP_EVOLUTION_META_WEAPON);
		} else {
			m_listSelect.SetSortScene(eSORTSCENE.EQUIP_EVOLUTION_META_PROTECTOR);
		}
		m_listSelect.m_cbAddCheck = SelectListAddCheck;
		m_listSelect.m_msgNothing = "素材にできるそうびがありません";
		m_listSelect.SetDsipInCB(DispInSelectMaterial);
		m_listSelect.SetUpdateCompleteCB(UpdateCompleteCBSelectMaterial);

		m_listSelect.StartScene();
		m_listSelect.DispOff();
	}
	/// <summary>
	/// After the list refreshes, slots whose piece is no longer in it are cleared, then the count
	/// and execute button are updated.
	/// </summary>
	private void UpdateCompleteCBSelectMaterial() {
		UpdateIconMateSelected();
		UpdateSelectNumLabel();
		bool set = EvolutionEnableMaterial(true);
		euiBuildupUtil.SetFooterButtonState(m_footer.Trans,euiBuildupUtil.eBTN_TYPE.EXEC, set, true);
		if (set) {
			m_footer.m_cbDecision = OnTouchDecisionSelectMaterial;
		} else {
			m_footer.m_cbDecision = null;
		}
	}
	private bool SelectListAddCheck(infoEquipmentUnique info) {
		if (info.mCommon.mEquipment.id == Earth.Item.GetItemId(m_evoId)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Marks each piece with its slot number and fades pieces that cannot be chosen now. The base
	/// item always carries the shared selected label and is faded.
	/// </summary>
	private void DispInSelectMaterial(euiIconItem icon, int index) {

		if (icon == null) {
			return;
		}

		if (icon.GetInfoEquip == null) {
			return;
		}

		bool fadeForced = false;
		int slotNum = CheckUniqueIdMaterial(icon.GetInfoEquip.uniqueId);

		if (slotNum > -1 && slotNum < m_iconMat.Length) {
			icon.UpdateCursorOnly((sbyte)(slotNum+1));
		}		
		// In single-slot mode a piece already placed in another slot is faded, so it cannot be
		// moved by accident.
		if (icon.dispSetting.cursorSelect > -1 && nowSelect > -1 && nowSelect < m_iconMat.Length &&
			slotNum != nowSelect) {
			fadeForced = true;
		}
		// In multi-select mode, once every slot is filled, unmarked pieces are faded so no more
		// can be added.
		if (icon.dispSetting.cursorSelect < 0 && nowSelect == -1 && EvolutionEnableMaterial(true)) {
			fadeForced = true;
		}

		// Uniqueness is checked on both unique id and part, since ids are only compared within a
		// part here.
		if (icon.GetInfoEquip.uniqueId == m_infoEquip.uniqueId && icon.GetInfoEquip.uniquePart == m_infoEquip.uniquePart) {
			// 親のアイコン
			ActiveSlecterCopy(true);
			if (m_selectCopy != null) {
				if (icon.dispSetting.detailMode) {
					uiUtil.SetParent(m_selectCopy.transform, icon.m_detail.collider.transform);
					m_selectCopy.transform.localScale = Vector3.one * 1.2f;
				} else {
					uiUtil.SetParent(m_selectCopy.transform, icon.m_panel.collider.transform);
					m_selectCopy.transform.localScale = Vector3.one * 2f;
				}
			}
			fadeForced = true;
		} else {
			// 過去の親のアイコン撤去
			if (icon.dispSetting.detailMode) {
				if (icon.m_detail.collider.transform.Find("Alchemy_Selected_Label") != null ||
					icon.m_detail.collider.transform.Find("Alchemy_Selected_Label(Clone)") != null) {
					ActiveSlecterCopy(false);
				}
			} else {
				if (icon.m_panel.collider.transform.Find("Alchemy_Selected_Label") != null ||
					icon.m_panel.collider.transform.Find("Alchemy_Selected_Label(Clone)") != null) {
					ActiveSlecterCopy(false);
				}
			}
		}

		if (icon.dispSetting.fadeForced != fadeForced) {
			icon.dispSetting.fadeForced = fadeForced;
			icon.UpdateIconPanel();
		}
	}

	/// <summary>
	/// Comparison is by object reference, so a slot piece counts as selected only if the list
	/// returns that same instance.
	/// </summary>
	private void UpdateIconMateSelected() {
		for (int j = 0; j < m_evoCnt; j++) {
			if (m_iconMat[j].GetInfoEquip != null) {
				bool check = false;
				foreach (infoEquipmentUnique info in m_listSelect.GetSelectInfoList())
				{
					if ((object)m_iconMat[j].GetInfoEquip == (object)info)
					{
						check = true;
						break;
					}
				}
				if (!check) {
					SetMaterialInfo(j, null);
				}
			}
		}
	}

	////////////////////////////////////////////////
	// 武器進化処理

	private void EvolveEquipmentDone() {
		// The skill orbs of the base are stored before the request, so the result screen can
		// compare them with the evolved item's skills.
		Earth.TopUI.Status.DispOff();
		Earth.TopUI.Menu.DispOff();

		m_skillListBe = new infoSkillOrb[m_infoEquip.skillOrbIds.Length];
		for (int i=0; i<m_infoEquip.skillOrbIds.Length; i++) {
			infoSkillOrb info = EquipmentEvolveGetSkillOrb(m_infoEquip, i);
			if (info != null) {
				m_skillListBe[i] = info;
			} else {
				m_skillListBe[i] = null;
			}
		}

		m_infoEquipAf = null;
		commPositionId	pos = new commPositionId((int)m_infoEquip.uniquePart, m_infoEquip.uniqueId);
		List<long> listId = new List<long>();
		// Sends the unique id of each required slot in order; step 3 is reached only after
		// EvolutionEnable and the popup checks, so every slot below m_evoCnt is filled.
		for (int i=0; i<m_evoCnt; i++) {
			listId.Add(m_iconMat[i].GetInfoEquip.uniqueId);
		}
		SessionAPI.Regular.EquipmentEvolve(EvolveEquipmentDoneCB, pos, listId);

		OpenUsagiAnim();
	}
	/// <summary>
	/// Only stores the result; the animation checks it before letting taps advance.
	/// </summary>
	private void EvolveEquipmentDoneCB(infoEquipmentUnique info) {
		m_infoEquipAf = info;
	}

	////////////////////////////////////////////////
	// 武器進化アニメ
	private void OpenUsagiAnim() {

		// Hides every window while the animation runs; the animation drives the message and effect
		// prefabs and calls UsagiFinish when done.
		uiUtil.SetActive(m_nguiBack, false);
		uiUtil.SetActive(m_nguiTabWin, false);
		uiUtil.SetActive(m_nguiHeader, false);
		uiUtil.SetActive(m_nguiMaterial, false);
		uiUtil.SetActive(m_nguiEvolve, false);
		uiUtil.SetActive(m_nguiMsg, false);

		m_footer.DispOff();
		m_list.ListDispOff();

		for (int i=0; i<6; i++) {
			uiUtil.SetActive(m_skill[i].obj, false);
		}
		DispOffIconMaterial();

		if (m_usaCor == null) {
			m_usaCor = m_usaAnim.StartWork( this, m_nguiMsg.gameObject, m_nguiEffect.gameObject, null, "HOME_EQUIP_LVUP", OnTouchUsagi2, UsagiFinish );
			CoroutineMng.Start(m_usaCor);
		}

		if (m_touchobj != null) {
			Destroy(m_touchobj);
			m_touchobj = null;
		}
		// A fresh collider covering the whole base screen size catches taps anywhere, with no
		// button sound.
		m_touchobj = new GameObject();
		uiUtil.SetParent(m_touchobj, gameObject);
		m_touchobj.transform.localPosition = new Vector3(0f, -480f);
		m_touchobj.AddComponent<BoxCollider>().size = new Vector3(uiUtil.screenBaseWidth, uiUtil.screenBaseHeight);
		euiButton.AddTouchEvent(m_touchobj, EarthUIButton.Trigger.OnClick, OnTouchUsagi);
		euiButton.SetSE(m_touchobj, null);

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
	}
	private void UsagiCorEnd() {
		if (m_usaCor != null) {
			CoroutineMng.Stop(m_usaCor);
			m_usaCor = null;
		}
	}
	/// <summary>
	/// Taps before the server response are ignored, so the animation cannot finish without the
	/// result.
	/// </summary>
	private void OnTouchUsagi(GameObject obj) {
		if (m_infoEquipAf == null) {
			return;
		}

		if (Earth.GacyaUI.GacyaTouchNext.Is()) {
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND");
		}
		m_usaAnim.TouchAnimNext();
	}
	private bool OnTouchUsagi2() {
		return false;
	}
	/// <summary>
	/// Moves on to step 4, then stops the animation coroutine and removes the touch collider.
	/// </summary>
	private void UsagiFinish() {

		StartChangeStep(4);
		UsagiCorEnd();

		if (m_touchobj != null) {
			Destroy(m_touchobj);
			m_touchobj = null;
		}
	}
	////////////////////////////////////////////////
	// 終了画面
	private void OpenComplete() {

		// Shows the result window with the after icon and the old buildup limit; CompleteAnimCor
		// then reveals the changes.
		uiUtil.SetActive(m_nguiBack, false);
		uiUtil.SetActive(m_nguiTabWin, false);
		uiUtil.SetActive(m_nguiHeader, false);
		uiUtil.SetActive(m_nguiMaterial, false);
		uiUtil.SetActive(m_nguiEvolve, true);
		uiUtil.SetActive(m_nguiMsg, false);

		m_footer.DispOff();
		m_list.ListDispOff();

		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f);
		uiUtil.SetActive(m_evolve.objUsagi, false);
		uiUtil.SetActive(m_evolve.btnSkip, false);
		uiUtil.SetActive(m_evolve.btnSkip2, false);
		uiUtil.SetActive(m_evolve.btnEnd, false);
		uiUtil.SetActive(m_evolve.btnNext1, false);
		uiUtil.SetActive(m_evolve.btnNext2, false);

		if (m_infoEquip.isWeapon) {
			uiUtil.SetParent(m_iconAf.transform, m_evolve.sprWinW.transform);
			m_evolve.sprWinW.enabled = true;
			m_evolve.sprWinP.enabled = false;
		} else {
			uiUtil.SetParent(m_iconAf.transform, m_evolve.sprWinP.transform);
			m_evolve.sprWinW.enabled = false;
			m_evolve.sprWinP.enabled = true;
		}

		m_iconAf.transform.localScale = Vector3.one * 2f;
		m_iconAf.transform.localPosition = new Vector3(0f, 30f);
		m_iconAf.Disp();

		// Rows for newly appearing slots are hidden, so the open animation reveals them; rank
		// changes stay visible.
		if (m_iconAf.m_skill != null && m_slotData != null) {
			int i = 0;
			foreach (euiIconItem.SKILL skill in m_iconAf.m_skill) {
				if (m_slotData.Count > i) {
					uiUtil.SetActive(skill.obj,  !(m_slotData[i].update && m_slotData[i].animType));
				} else {
					uiUtil.SetActive(skill.obj, true);
				}
				i++;
			}
		}

		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_infoEquip.mCommon.buildupLimit);
		uiUtil.SetLabelMsg(m_evolve.labelMax, "SYS_ITEM_DETL_0110");

		CompleteAnimStart();
	}
	private void CompleteAnimStart() {
		if (m_compAnimCor == null) {
			m_compAnimCor = CompleteAnimCor();
			CoroutineMng.Start(m_compAnimCor);
		}
	}
	private void CompleteAnimEnd() {
		if (m_compAnimCor != null) {
			CoroutineMng.Stop(m_compAnimCor);
			m_compAnimCor = null;
		}
	}
	/// <summary>
	/// Order: jingle, a short wait, the max-up display when the limit rose, then each changed skill
	/// slot in turn, waiting for its open animation. After that the skip button gives way to the
	/// next button and the message, and OpenCompleteAfterAnim runs. OnTouchSkip can stop it at any
	/// wait.
	/// </summary>
	private IEnumerator CompleteAnimCor() {
		m_skillPopupNum		= -1;

		uiUtil.SetActive(m_evolve.btnSkip, true);
		uiUtil.SetActive(m_evolve.btnSkip2, false);

		Earth.TopUI.Status.Disp();
		Earth.TopUI.Status.DispOffLeft();

		if (!SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true)) {
			SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleLEVELUP");
		}
		yield return new WaitForSeconds(0.3f);
		// The max-up prefab's open animation and the 3 second wait cover the limit increase;
		// animWait is set again for each slot below.
		if (m_infoEquip.mCommon.buildupLimit < m_infoEquipAf.mCommon.buildupLimit) {
			animWait = true;
			uiUtil.SetActive(m_nguiMaxUp, true);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_infoEquipAf.mCommon.buildupLimit);
			uiUtil.SetLabelMsg(m_evolve.labelMax, "SYS_ITEM_DETL_0110");
			uiUtil.PlayAnim(m_evolve.labelMax.transform.parent, "idle2");

			yield return new WaitForSeconds(3.0f);
		}

		for (int i=0; i<m_slotData.Count; i++) {
			animWait = AnimStartSkill(i, false);
			if (animWait) {
				if (m_slotData[i].animType) {
					if (m_iconAf.m_skill != null && m_iconAf.m_skill.Count > i) {
						uiUtil.SetActive(m_iconAf.m_skill[i].obj, false);
					}
				} else {
					if (m_iconAf.m_skill != null && m_iconAf.m_skill.Count > i) {
						m_iconAf.m_skill[i].labelName.enabled = false;
					}
				}
				yield return new WaitForSeconds(0.6f);
			}
			// AnimEndCB clears the flag; a slot that started no animation returns false, so this
			// loop does not wait for it.
			while (animWait)
			{
				yield return null;
			}

			if (m_slotData[i].update) {
				if (m_iconAf.m_skill != null && m_iconAf.m_skill.Count > i) {
					uiUtil.SetActive(m_iconAf.m_skill[i].obj, false);
				}
			}
		}

		yield return new WaitForSeconds(0.7f);
		uiUtil.SetActive(m_evolve.btnSkip, false);
		uiUtil.SetActive(m_evolve.btnSkip2, IsNextBtn());
		m_evolve.labelUsagi.isTyping = true;

		DispUsagiMsg();
		m_evolve.labelUsagi.isTyping = true;

		yield return new WaitForSeconds(1.1f);
		OpenCompleteAfterAnim();

		m_compAnimCor = null;
		yield break;
	}
	/// <summary>
	/// Stops the reveal and jumps to the final state; OpenCompleteAfterAnim still shows the skill
	/// popup button if one is pending.
	/// </summary>
	private void OnTouchSkip(GameObject obj) {
		uiUtil.SetActive(m_evolve.btnSkip, false);
		uiUtil.SetActive(m_evolve.btnSkip2, false);

		CompleteAnimEnd();
		OpenCompleteAfterAnim();
		m_evolve.labelUsagi.isTyping = true;
	}
	/// <summary>
	/// Builds the popup info once. Without moreNext the search restarts from -1; it then advances
	/// to the next slot whose skill can still level up. For example, with three slots where only
	/// slot 1 qualifies, the cursor stops at 1 and the result is true.
	/// </summary>
	private bool IsNextBtn(bool moreNext=false) {
		if (m_popupInfo == null) {
			m_popupInfo = new Earth.BaseUI.SkillBuildupPopup.Info(
				euiSkillBuildup.buildupSkillInfo.BUILDUP_MODE.EVOLUTION,
				this, null, null, null, null,
				OnTouchNext2,
				OnTouchNext1,
				OnTouchEnd,
				null, null,
				OnTouchNextPopup
				);
		}
		if (!moreNext) {
			m_skillPopupNum		= -1;
		}

		if (m_skillListBe == null) {
			return false;
		}
		// The cursor always moves at least one step, so a call with moreNext continues after the
		// current popup.
		while(m_skillListBe.Length > m_skillPopupNum)
		{
			m_skillPopupNum++;
			if (m_skillListBe == null) {
				return false;
			}
			if (m_skillListBe.Length <= m_skillPopupNum) {
				// スキルポップアップ終わり
				return false;
			}
			if (GetEvolveSkillName(m_skillPopupNum) != null) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Shows the popup for the current slot; next is true when no later slot qualifies, so the
	/// popup knows it is the last.
	/// </summary>
	private void OnTouchNext(GameObject obj) {
		if (m_popupInfo == null) {
			OpenCompleteAfterAnim(true);
			return;
		}
		Earth.BaseUI.SkillBuildupPopup.DispOff(m_popupInfo);

		uiUtil.SetActive(m_evolve.btnSkip, false);
		uiUtil.SetActive(m_evolve.btnSkip2, false);

		CompleteAnimEnd();
		bool next = true;
		for (int i=m_skillPopupNum+1; i<m_skillListBe.Length; i++) {
			if (GetEvolveSkillName(i) != null) {
				next = false;
				break;
			}
		}

		m_evolve.labelUsagi.isTyping = false;
		uiUtil.SetActive(m_nguiEvolve, false);

		Earth.BaseUI.SkillBuildupPopup.Disp(m_popupInfo,
			m_skillListBe[m_skillPopupNum],
			m_infoEquipAf,
			m_infoEquipAf.GetSkill(null, m_skillPopupNum),
			next,
			eBUILD_RESULT.LEVEL,
			true
		);
	}
	/// <summary>
	/// Moves to the next qualifying slot, or finishes the result screen when none is left.
	/// </summary>
	private void OnTouchNextPopup(GameObject obj) {

		if (!IsNextBtn(true)) {
			OpenCompleteAfterAnim(true);
			return;
		}

		OnTouchNext(null);
	}
	private void DispTopUIComplete() {
		Earth.TopUI.Status.Disp();
		Earth.TopUI.Menu.Disp();
		Earth.TopUI.Status.DispLeft();

	}

	/// <summary>
	/// Unless end is set, a pending skill popup takes the result screen first; otherwise the
	/// finish, evolve-again and change-equipment buttons are shown, with the after icon and limit
	/// taken from the evolved item.
	/// </summary>
	private void OpenCompleteAfterAnim(bool end=false) {
		
		if (!end && OpenCompleteAfterAnimNext()) {
			return;	
		}
		if (m_popupInfo != null) {
			Earth.BaseUI.SkillBuildupPopup.DispOff(m_popupInfo);
		}
		DispTopUIComplete();
		uiUtil.SetActive(m_evolve.btnSkip, false);
		uiUtil.SetActive(m_evolve.btnSkip2, false);
		uiUtil.SetActive(m_evolve.btnEnd, true);
		uiUtil.SetActive(m_evolve.btnNext1, true);
		uiUtil.SetActive(m_evolve.btnNext2, true);
		uiUtil.SetActive(m_nguiMaxUp, false);

		for (int i=0; i<6; i++) {
			AnimStartSkill(i, true);
		}
		m_iconAf.dispSetting.dispEvolved = false;
		m_iconAf.UpdateIconPanel(m_infoEquipAf);
		
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_infoEquipAf.mCommon.buildupLimit);
		uiUtil.SetLabelMsg(m_evolve.labelMax, "SYS_ITEM_DETL_0110");
		uiUtil.PlayAnim(m_evolve.labelMax.transform.parent, "idle2");

		if (!m_evolve.objUsagi.activeSelf) {
			DispUsagiMsg();
		}

		// The evolve-again button is greyed when the new item has no further evolve id;
		// OnTouchNext1 then shows the cannot-evolve popup.
		if (GetEvolveId(m_infoEquipAf) == null) {
			euiButton.SetSprite(m_evolve.btnNext1.transform, euiButton.eType.Gray, false);
		} else {
			euiButton.SetSprite(m_evolve.btnNext1.transform, euiButton.eType.Yellow, true);
		}
	}
	/// <summary>
	/// Returns false when no skill popup is pending; otherwise it shows only the next button and
	/// returns true.
	/// </summary>
	private bool OpenCompleteAfterAnimNext() {
		if (!IsNextBtn()) {
			return false;
		}

		uiUtil.SetActive(m_evolve.btnSkip, false);
		uiUtil.SetActive(m_evolve.btnSkip2, true);
		uiUtil.SetActive(m_evolve.btnEnd, false);
		uiUtil.SetActive(m_evolve.btnNext1, false);
		uiUtil.SetActive(m_evolve.btnNext2, false);
		uiUtil.SetActive(m_nguiMaxUp, false);

		for (int i=0; i<6; i++) {
			AnimStartSkill(i, true);
		}
		m_iconAf.dispSetting.dispEvolved = false;
		m_iconAf.UpdateIconPanel(m_infoEquipAf);
		
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_infoEquipAf.mCommon.buildupLimit);
		uiUtil.SetLabelMsg(m_evolve.labelMax, "SYS_ITEM_DETL_0110");
		uiUtil.PlayAnim(m_evolve.labelMax.transform.parent, "idle2");

		if (!m_evolve.objUsagi.activeSelf) {
			DispUsagiMsg();
		}

		return true;
	}
	/// <summary>
	/// Chains a new evolution on the result item by making it the base and going straight to the
	/// confirmation step.
	/// </summary>
	private void OnTouchNext1(GameObject obj) {
		if (GetEvolveId(m_infoEquipAf) == null) {
			m_popup.m_mode = euiEquipmentEvolutionPopup.MODE.EVONOT;
			m_popup.Disp();
			return;
		}
		if (m_popupInfo != null) {
			Earth.BaseUI.SkillBuildupPopup.DispOff(m_popupInfo);
		}
		Earth.TopUI.Status.DispOffLeft();

		SetEvolveInfo(m_infoEquipAf); 
		StartChangeStep(1);
	}
	private void OnTouchNext2(GameObject obj) {
		if (m_popupInfo != null) {
			Earth.BaseUI.SkillBuildupPopup.DispOff(m_popupInfo);
		}
		Earth.TopUI.Status.DispOffLeft();

		StartChangeStep(0);
	}

	/// <summary>
	/// The result message takes the evolved item's name, with +buildup added when above 0, as its
	/// name parameter.
	/// </summary>
	private void DispUsagiMsg() {
		string name = GetEvolveName2();
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", name, eMsgKind.NEW_LINE);

		uiUtil.SetLabelMsg(m_evolve.labelUsagi, "SYS_EVOLVE_EQUIP_23");
		uiUtil.SetLocalPositionY(m_evolve.labelUsagi.transform, -24f);

		uiUtil.SetActive(m_evolve.objUsagi, true);
	}

	/// <summary>
	/// Builds the base item's display name, adding +buildup when above 0, e.g. a buildup of 3 gives
	/// name+3.
	/// </summary>
	private string GetEvolveName1() {
		string name = null;
		if (m_infoEquip.isWeapon) {
			name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetNameMsgId(m_infoEquip.mCommon.mEquipmentWeapon.equipmentId));
		} else {
			name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetNameMsgId(m_infoEquip.mCommon.mEquipmentProtector.equipmentId));
		}
		if (m_infoEquip.buildup > 0) {
			name += "+" + m_infoEquip.buildup;
		}
		return name;
	}
	private string GetEvolveName2() {
		string name = null;
		if (m_infoEquipAf.isWeapon) {
			name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetNameMsgId(m_infoEquipAf.mCommon.mEquipmentWeapon.equipmentId));
		} else {
			name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetNameMsgId(m_infoEquipAf.mCommon.mEquipmentProtector.equipmentId));
		}
		if (m_infoEquipAf.buildup > 0) {
			name += "+" + m_infoEquipAf.buildup;
		}
		return name;
	}
	/// <summary>
	/// Weapons only check slot 0. A slot qualifies when it holds an orb whose stored exp is below
	/// the exp needed for its max level; the skill id is returned as the popup key.
	/// </summary>
	private string GetEvolveSkillName(int i) {
		if (m_infoEquip.isWeapon && i > 0) {
			return null;
		}
		if (m_infoEquip.skillOrbIds.Length < 1) {
			return null;
		}
		if (m_infoEquip.skillOrbIds[i] > 0) {
			infoSkillOrb info = m_skillListBe[i];
			if (info != null && info.exp < info.mExp.GetExp(info.GetLevelMax())) {
				return info.skillId;
			}
		}
		return null;
	}
	////////////////////////////////////////////////
	// 新生え可能なスキル枠

	private void SetEnableSkillSlot() {
		// Previews the skills of the evolve target. A protector gets up to two ACTIVE entries, one
		// for each nonzero initial skill level. A weapon gets an empty entry for index 0, then one
		// entry for each later category that is not 0 or 6.
		m_slotData.Clear();

		if (m_infoEquip == null) {
			return;
		}

		if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(m_evoId) && m_infoEquip.uniquePart != eEQUIPMENT_PART.WEAPON) {
			entityEquipmentProtectors info = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(m_evoId, m_infoEquip.uniquePart);

			if (info.initialSkillLevel != 0) {
				SLOT_DATA pData = new SLOT_DATA();
				pData.id = info.initialSkillId;
				pData.category = eSKILL_CATEGORY.ACTIVE;
				pData.rank = info.initialSkillLevel;
				m_slotData.Add(pData);
			}
			if (info.initialSkillLevel2 != 0) {
				SLOT_DATA pData = new SLOT_DATA();
				pData.id = info.initialSkillId2;
				pData.category = eSKILL_CATEGORY.ACTIVE;
				pData.rank = info.initialSkillLevel2;
				m_slotData.Add(pData);
			}
		} else if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(m_evoId)) {
			entityEquipmentWeapon info = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(m_evoId);
			for(int i=0; i<info.skillCategory.Length; i++) {
				if (i == 0) {
					SLOT_DATA pData = new SLOT_DATA();
					m_slotData.Add(pData);
				} else if (info.skillCategory[i] == 0 || info.skillCategory[i] == 6) {
					// None入れない
					// TRIGGER入れない
				} else {
					SLOT_DATA pData = new SLOT_DATA();
					pData.id = info.initialSkillId[i];
					pData.category = (eSKILL_CATEGORY)(0 + info.skillCategory[i]);
					pData.rank = info.skillRank[i];
					m_slotData.Add(pData);
				}
			}
		}

		UpdateSkillEvolve();
	}

	/// <summary>
	/// Compares the preview with the base: a weapon slot is new when the base's category there is 0
	/// and a rank-up when the base rank is lower; slot 0 never changes. A protector slot is new
	/// when the base has no initial skill there.
	/// </summary>
	private void UpdateSkillEvolve() {
		for (int i=0; i<6; i++) {
			uiUtil.SetActive(m_skill[i].obj, false);
			if (m_slotData.Count <= i) {
				continue;
			}

			if (m_infoEquip.uniquePart == eEQUIPMENT_PART.WEAPON) {
				if (i == 0) {
					m_slotData[i].update = false;
					
				} else if (m_infoEquip.mEquipmentWeapon.skillCategory[i] == 0) {
					// 0 TRIGGERなし
					// 新枠出現
					m_slotData[i].animType = true;
					m_slotData[i].update = true;
				} else if (m_infoEquip.mEquipmentWeapon.skillRank[i] < m_slotData[i].rank) {
					// スキルランク立った！
					m_slotData[i].animType = false;
					m_slotData[i].update = true;
				}
				if (!m_slotData[i].update) {
					continue;
				}

				// Weapon overlays sit in rows of three, 125 apart: slot 4 has column 1 and lands
				// at x = -80 + 125 = 45, y = -50.
				if (i < 3) {
					m_skill[i].obj.transform.localPosition = new Vector3( -80 + (125 * (i%3)),  -11);
				} else {
					m_skill[i].obj.transform.localPosition = new Vector3( -80 + (125 * (i%3)),  -50);
				}
				m_skill[i].labelName.transform.localPosition = new Vector3( -28, 5);
				m_skill[i].labelName.SetDimensions(80, 20);
				m_skill[i].sprBack.SetDimensions(256, 64);
			} else {
				if (i == 0 && m_infoEquip.mEquipmentProtector.initialSkillId == null) {
					m_slotData[i].animType = true;
					m_slotData[i].update = true;
				}
				if (i == 1 && m_infoEquip.mEquipmentProtector.initialSkillId2 == null) {
					m_slotData[i].animType = true;
					m_slotData[i].update = true;
				}
				if (!m_slotData[i].update) {
					continue;
				}

				if (i == 0) {
					m_skill[i].obj.transform.localPosition = new Vector3( -80, -11);
				}
				if (i == 1) {
					m_skill[i].obj.transform.localPosition = new Vector3( 58, -11);
				}
				m_skill[i].labelName.transform.localPosition = new Vector3( -46, 5);
				m_skill[i].labelName.SetDimensions(106, 20);
				m_skill[i].sprBack.SetDimensions(276, 64);
			}

			// New slots hide the name until the open animation; rank-ups show the base orb's skill
			// name when the base has an orb in that slot.
			if (m_slotData[i].animType) {
				if (m_slotData[i].id != null) {
					uiUtil.SetLabelMsg(m_skill[i].labelName, m_slotData[i].id);
					m_skill[i].labelName.enabled = false;
				} else {
					uiUtil.SetLabelText(m_skill[i].labelName, string.Empty);
					m_skill[i].labelName.enabled = false;
				}
			} else {
				if (m_infoEquip.skillOrbIds[i] > 0) {
					infoSkillOrb info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, m_infoEquip.skillOrbCategorys[i], m_infoEquip.skillOrbIds[i]);
					uiUtil.SetLabelMsg(m_skill[i].labelName, info.skillId);
					m_skill[i].labelName.enabled = true;
				} else {
					uiUtil.SetLabelText(m_skill[i].labelName, string.Empty);
					m_skill[i].labelName.enabled = false;
				}
			}
			m_skill[i].sprMsg.enabled = true;

			uiUtil.SetSkillIconRank(m_skill[i].sprRank.transform, m_slotData[i].rank, false);
			if (m_infoEquip.uniquePart == eEQUIPMENT_PART.WEAPON) {
				uiUtil.SetSkillIconMini(m_skill[i].sprIcon.transform, m_slotData[i].category, false);
				m_skill[i].sprIcon.enabled = true;
			} else {
				m_skill[i].sprIcon.enabled = false;
			}

			// A protector skill found in the trigger skill table uses the trigger background.
			eBATTLE_SKILL_CATEGORY cat = (eBATTLE_SKILL_CATEGORY)(0 + m_slotData[i].category);
			if (m_infoEquip.uniquePart != eEQUIPMENT_PART.WEAPON &&
				SingletonMonoBehaviour<dbTriggerSkill>.instance.Is(m_slotData[i].id)) {
				cat = eBATTLE_SKILL_CATEGORY.TRIGGER_SKILL;
			}

			// The background is grey whenever the name label is hidden.
			string sprName = GetSpriteEquipSkill(cat, !m_skill[i].labelName.enabled);
			LoadSpriteAddList(sprName);
			uiUtil.SetSprite(m_skill[i].sprBack, sprName);
			m_skill[i].sprBack.enabled = true;
		}
	}

	/// <summary>
	/// Gray, or a category without an entry here, gives the background5 sprite.
	/// </summary>
	string GetSpriteEquipSkill(eBATTLE_SKILL_CATEGORY cat, bool gray) {
		if (!gray) {
			switch (cat) {
			case eBATTLE_SKILL_CATEGORY.PASSIVE_SIDE:
				return "yk_weapon_list_skill_background1";
			case eBATTLE_SKILL_CATEGORY.PASSIVE_BASIS:
				return "yk_weapon_list_skill_background2";
			case eBATTLE_SKILL_CATEGORY.PASSIVE:
				return "yk_weapon_list_skill_background3";
			case eBATTLE_SKILL_CATEGORY.NORMAL_SKILL:
				return "yk_weapon_list_skill_background4";
			case eBATTLE_SKILL_CATEGORY.ACTIVE:
				return "yk_weapon_list_skill_background6";
			case eBATTLE_SKILL_CATEGORY.TRIGGER_SKILL:
				return "yk_weapon_list_skill_background7";
			}
		}
		return "yk_weapon_list_skill_background5";
	}
	/// <summary>
	/// With idle the slot is set to its resting pose (idle2 for new, idle3 for rank-up); otherwise
	/// the open2 or open3 animation plays and true is returned, so the caller waits for AnimEndCB.
	/// Slots without data or without a change are hidden.
	/// </summary>
	private bool AnimStartSkill(int i, bool idle) {
		if (m_slotData.Count <= i) {
			uiUtil.SetActive(m_skill[i].obj, false);
			return false;
		}
		if (!m_slotData[i].update) {
			uiUtil.SetActive(m_skill[i].obj, false);
			return false;
		}
		// アニメ表示
		bool wait = false;
		if (m_slotData[i].animType) {
			if (idle) {
				uiUtil.PlayAnim(m_skill[i].obj, "idle2");
			} else {
				uiUtil.PlayAnim(m_skill[i].obj, "open2");
				wait = true;
			}
			if (m_iconAf.m_skill != null && m_iconAf.m_skill.Count > i && idle) {
				uiUtil.SetActive(m_iconAf.m_skill[i].obj, false);
			}
		} else {
			if (idle) {
				uiUtil.PlayAnim(m_skill[i].obj, "idle3");
			} else {
				uiUtil.PlayAnim(m_skill[i].obj, "open3");
				wait = true;
			}
		}
		return wait;
	}

	/// <summary>
	/// Shared by the skill overlays and the max-up and level-up prefabs; any open-type end releases
	/// the wait.
	/// </summary>
	private void AnimEndCB(GameObject obj, string tag) {
		if (tag == "open" ||
			tag == "open2" ||
			tag == "open3") {
			animWait = false;
		}
	}

	/// <summary>
	/// True when the orb in slot i rose in level: the stored level must be above 0 and below the
	/// level of the evolved item's orb in that slot.
	/// </summary>
	private bool isChangeSkillLv(int i) {
		if (m_infoEquip == null || m_skillListBe == null) {
			return false;
		}
		if (m_skillListBe.Length <= i || m_infoEquipAf.skillOrbIds.Length <= i) {
			return false;
		}

		int levelBe = m_skillListBe[i].level;
		if (levelBe <= 0) {
			return false;
		}

		// 後
		int levelAf = 0;
		if (m_infoEquipAf.skillOrbIds[i] > 0) {
			infoSkillOrb info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, m_infoEquipAf.skillOrbCategorys[i], m_infoEquipAf.skillOrbIds[i]);
			if (info != null) {
				levelAf = info.level;
			}
		}
		return (levelBe < levelAf);
	}

	/// <summary>
	/// Returns null for an out-of-range slot, an empty orb id, a NONE or TRIGGER category, or an
	/// orb the user data cannot find.
	/// </summary>
	private static infoSkillOrb EquipmentEvolveGetSkillOrb(infoEquipmentUnique infoEquip, int slotNum) {
		if (infoEquip.skillOrbIds.Length <= slotNum) {
			return null;
		}
		if (infoEquip.skillOrbIds[slotNum] == 0) {
			return null;
		}
		if (infoEquip.skillOrbCategorys.Length <= slotNum) {
			return null;
		}
		if (infoEquip.skillOrbCategorys[slotNum] == eSKILL_CATEGORY.NONE || infoEquip.skillOrbCategorys[slotNum] == eSKILL_CATEGORY.TRIGGER) {
			return null;
		}
		infoSkillOrb info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, infoEquip.skillOrbCategorys[slotNum], infoEquip.skillOrbIds[slotNum]);
		if (info == null) {
			return null;
		}
		return info;
	}

	/// <summary>
	/// Used as the long-touch handler of empty slots so a long press does nothing.
	/// </summary>
	private void TouchDummy(euiIconItem icon) {
	}

	////////////////////////////////////////////////

	public override void OnFallThroughPress(bool isDown) {}

	/// <summary>
	/// Items with an evolve id sort before those without; two of the same kind compare equal, so
	/// their relative order is left to the sort.
	/// </summary>
	public int cbSortBase(infoEquipmentUnique a, infoEquipmentUnique b)
	{
		bool aEnable = cbCheckBase(a);
		bool bEnable = cbCheckBase(b);

		if (aEnable && !bEnable) {
			return -1;
		} else if (!aEnable && bEnable) {
			return 1;
		} else {
			return 0;
		}
	}
	private bool cbCheckBase(infoEquipmentUnique info) {
		if (info == null) {
			return false;
		}
		if (GetEvolveId(info) == null) {
			return false;
		}
		return true;
	}
}
