/*
 * Shows a detail window for one item, with extra panels for equipment stats, food effects, recipe
 * materials and derivations, and arrows that page to the neighbouring item of an owning list.
 * SceneMain loads every part, waits until each reports ready, builds the window in Init and sets
 * isInit; WaitVisible then waits for isLoadStart and isInit before running Open or Close. Open
 * fills the labels (UpdateWindow), lays out the panels (UpdateWindowPostion) and plays an open
 * animation. OnEndWinAnim or NonAnim finishes each transition, and a finished close runs
 * m_CloseCallBack and ends the scene. FinalizeScene releases fades, child scenes, layouts and
 * every sprite loaded through LoadSpriteAddList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiItemDetail : euiScene {
	/// <summary>
	/// Position of the item in a book list; values of 0 or more make UpdateWindow prefix the name
	/// with "No." and the number m_index + 1.
	/// </summary>
	public int m_index = -1;
	private infoItem m_info;
	public string m_itemId;
	public string m_id;
	/// <summary>
	/// When false, SetCountLabel and SetCountName hide the owned-count row instead of filling it.
	/// </summary>
	public bool m_isDispCount = true;
	public euiItemIconList m_euiList;
	public euiBookListItem m_euiListBook;
	/// <summary>
	/// Count shown in place of the user's stock when it is 0 or more; -1 lets GetNowCount fall back
	/// to m_info or the user database.
	/// </summary>
	public int m_countNum = -1;
	public Action m_CloseCallBack;
	public string m_countName;
	/// <summary>
	/// Sprites loaded through LoadSpriteAddList, each held once, so FinalizeScene can unload
	/// exactly those.
	/// </summary>
	private List<string> m_spriteList = new List<string>();
	/// <summary>
	/// Display mode in which the material and derivation panels are not created, animations are
	/// skipped, the footer and arrows stay hidden, and colliders are not re-enabled on open.
	/// </summary>
	public bool m_isDispImplant;
	public bool m_BattleMode;
	public int m_BattleDeployIndex;
	public float m_BattleDeployPosY;
	public bool m_TradeMode;
	/// <summary>
	/// Set at the end of Load; WaitVisible waits for it before it raises the load priority.
	/// </summary>
	bool isLoadStart;
	public List<entityRecipe> m_recipeList;

	euiIconItem m_euiIcon;
	nguiObject m_nguiWin;
	nguiObject m_nguiWin2;
	/// <summary>
	/// References into the two instantiated layouts, filled by GetObjectParts and GetObjectParts2
	/// and read by every later update.
	/// </summary>
	class WIN {
		public GameObject obj;
		public Animator anim;
		public Transform offset;

		public Transform offsetEq;

		public EarthUISprite sprWin1;
		public EarthUISprite sprWin2;
		public EarthUISprite sprWinEq;
		public BoxCollider colWin;
		public GameObject btnL;
		public GameObject btnR;
		public EarthUILabel labelName;
		public EarthUISprite sprName;
		public EarthUILabel labelInfo;

		public GameObject objInfo2;
		public EarthUILabel labelInfo2Title;
		public EarthUILabel labelInfo2;
		public GameObject objCount;
		public EarthUILabel labelCount;
		public EarthUILabel labelCountName;
		public EarthUILabel labelBuildUp;
		public GameObject objStatus1;
		public EarthUILabel labelStatus1;
		public EarthUILabel numStatus1;
		public GameObject objStatus2;
		public EarthUILabel labelStatus2;
		public EarthUILabel numStatus2;
		public GameObject objStatus3;
		public EarthUILabel labelStatus3;
		public EarthUILabel numStatus3;
		public GameObject objStatus4;
		public EarthUILabel labelStatus4;

	}

	WIN m_win;
	euiItemDetailMaterial m_euiMat;
	euiItemDetailDerivation m_euiDer;
	euiItemDetailFotter m_euiFotter;

	euiBattleBaloonArrow m_baloonArrowUI;

	/// <summary>
	/// Takes the id from the item record itself; a null info clears m_info but keeps the previous
	/// ids.
	/// </summary>
	public void SetInfo(infoItem info) {
		m_info = info;
		if(info != null) {
			m_itemId = info.mItem.id;
			m_id = info.mItem.id;
		}
	}
	/// <summary>
	/// Resolves the item id from the given id and looks up the user's record, which GetNowCount
	/// prefers over a database count.
	/// </summary>
	public void SetInfo(string id) {
		m_id = id;
		m_itemId = Earth.Item.GetItemId(id);
		m_info = dbUser.instance.GetItem(m_itemId);
	}

	/// <summary>
	/// Loads a sprite only on its first request and records it for FinalizeScene, so repeated
	/// updates do not load it again.
	/// </summary>
	void LoadSpriteAddList(string sprite) {
		if(!m_spriteList.Contains(sprite)) {
			LoadSprite(sprite);
			m_spriteList.Add(sprite);
		}
	}

	protected override void FinalizeScene() {
		// The visibility coroutine is stopped first so it cannot touch the parts that are unloaded
		// below.
		StopVisible();

		m_recipeList = null;

		// Each fade-out started by SetVisible raised fadeCount, so the same number of fade-ins
		// here balances them before the counter is cleared.
		for(int i=0; i<fadeCount; i++)
			nguiMng.instance.FadeIn(this, 0.375f);
		fadeCount = 0;

		if(m_euiMat != null) {
			m_euiMat.EndScene();
		}
		if(m_euiDer != null) {
			m_euiDer.EndScene();
		}

		UnloadObject(ref m_nguiWin);
		UnloadObject(ref m_nguiWin2);
		if(m_euiIcon != null) {
			m_euiIcon.Unload();
			m_euiIcon = null;
		}
		if(m_euiFotter != null) {
			m_euiFotter.Unload();
			m_euiFotter = null;
		}
		if(m_baloonArrowUI != null) {
			m_baloonArrowUI.Unload();
			m_baloonArrowUI = null;
		}
		// Releases every sprite recorded by LoadSpriteAddList; the list itself is not cleared.
		foreach(string spr in m_spriteList)
			UnloadSprite(spr);

		UnityEngine.Object.Destroy(gameObject);
		SystemUtil.RunFullGC();
	}

	/// <summary>
	/// Forwards a loading priority to each part that exists; WaitVisible calls it with 10 once
	/// loading has started.
	/// </summary>
	public void ChangeLoadPriority(int pri) {
		if(m_nguiWin != null)
			euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
		if(m_nguiWin2 != null)
			euiLayoutBase.ChangeLoadPriority(m_nguiWin2, pri);
		if(m_euiIcon != null)
			m_euiIcon.ChangeLoadPriority(pri);
		if(m_euiFotter != null)
			m_euiFotter.ChangeLoadPriority(pri);
		if(m_euiMat != null)
			m_euiMat.ChangeLoadPriority(pri);
		if(m_euiDer != null)
			m_euiDer.ChangeLoadPriority(pri);

		if(m_baloonArrowUI != null)
			m_baloonArrowUI.ChangeLoadPriority(pri);
	}

	protected override IEnumerator SceneMain() {
		// Held false while parts load so WaitVisible, SetCountLabel, SetCountName and UpdateWindow
		// do nothing until Init has built m_win.
		isInit = false;

		// UIのスケールと晒得
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		Load();

		// Waits until both layouts are loaded and the icon is enabled before the footer and child
		// scenes are checked.
		if(m_nguiWin != null || m_euiIcon != null || m_nguiWin2 != null) {
			while(!m_nguiWin.isLoaded || !m_euiIcon.isEnable || !m_nguiWin2.isLoaded) {
				yield return new WaitForEndOfFrame();
			}
		}

		if(m_euiFotter != null) {
			while(!m_euiFotter.isEnable) {
				yield return new WaitForEndOfFrame();
			}
		}

		if(m_euiMat != null) {
			while(!m_euiMat.isInit) {
				yield return new WaitForEndOfFrame();
			}
		}

		if(m_euiDer != null) {
			while(!m_euiDer.isInit) {
				yield return new WaitForEndOfFrame();
			}
		}

		if(m_baloonArrowUI != null) {
			while(!m_baloonArrowUI.isLoaded) {
				yield return new WaitForEndOfFrame();
			}
		}

		// Init runs only after every part above is ready, because it instantiates the layouts and
		// reparents the child scenes.
		Init();

		if(!m_BattleMode && !m_isDispImplant) {
			// Learned recipes are fetched only when the material and derivation panels exist,
			// matching the condition in Load.
			m_recipeList = dbRecipe.instance.GetLearnedRecipe();
		}

		isInit = true;
	}

	/// <summary>
	/// Each part is created only if missing, so a second call adds nothing new.
	/// </summary>
	void Load() {
		if(m_nguiWin == null)
			m_nguiWin = LoadObject("Item_Dtl_UI_2");
		if(m_nguiWin2 == null)
			m_nguiWin2 = LoadObject("Alchemy_Equip_BG_UI");
		// Material and derivation panels are separate scenes with this window as parent, created
		// only outside battle and implant modes.
		if(m_euiMat == null && !m_BattleMode && !m_isDispImplant) {
			m_euiMat = nguiMng.instance.AddMissingScene<euiItemDetailMaterial>(-1);
			m_euiMat.m_parent = this;
			m_euiMat.StartScene();
		}
		if(m_euiDer == null && !m_BattleMode && !m_isDispImplant) {
			m_euiDer = nguiMng.instance.AddMissingScene<euiItemDetailDerivation>(-1);
			m_euiDer.m_parent = this;
			m_euiDer.StartScene();
		}

		if(m_euiIcon == null) {
			m_euiIcon = AddLayout<euiIconItem>(m_transform);
			m_euiIcon.Load();
		}
		if(m_euiFotter == null) {
			m_euiFotter = AddLayout<euiItemDetailFotter>(m_transform);
			m_euiFotter.Load();
		}

		isLoadStart = true;
	}

	void Init() {
		// GetObjectParts must run first because it creates m_win, which GetObjectParts2 fills
		// further.
		GetObjectParts();
		GetObjectParts2();
		// This collider covers the window; OnFallThroughPress reads its enabled flag, and
		// UpdateWindowPostion sizes it to the final layout.
		m_win.colWin = m_nguiWin.gameObject.AddComponent<BoxCollider>();
		// Registers the clip names that Open and Close play, with OnEndWinAnim told when each
		// ends.
		uiUtil.InitAnim(m_win.obj.transform, new string[] { "idle_out", "open", "open2", "open3", "close", "close2", "close3" });

		uiUtil.RegisterAnimCallBack(m_win.obj.transform, OnEndWinAnim);

		if(m_win.btnL != null) {
			euiButton.AddTouchEvent(m_win.btnL, EarthUIButton.Trigger.OnPress, OnTouchLeft);
			euiButton.SetSE(m_win.btnL, null);
			BoxCollider col = euiLayoutBase.FindComponent<BoxCollider>(m_win.btnL.transform, null);
			if(col != null) {
				// Enlarges each arrow's touch area to 100 by 220, centred on the arrow.
				col.size = new Vector3(100f, 220f);
				col.center = new Vector3(0f, 0f);
			}
		}
		if(m_win.btnR != null) {
			euiButton.AddTouchEvent(m_win.btnR, EarthUIButton.Trigger.OnPress, OnTouchRight);
			euiButton.SetSE(m_win.btnR, null);
			BoxCollider col = euiLayoutBase.FindComponent<BoxCollider>(m_win.btnR.transform, null);
			if(col != null) {
				col.size = new Vector3(100f, 220f);
				col.center = new Vector3(0f, 0f);
			}
		}

		// All sub-parts are parented under this object so they move together with the window
		// animation.
		Transform offty = m_win.obj.transform.Find("Item_Win_Offset/Item_Dtl_Obj");

		// アイコン
		uiUtil.SetParent(m_euiIcon.transform, offty);
		m_euiIcon.transform.localPosition = new Vector3(-185f, 30f);
		m_euiIcon.transform.localScale = new Vector3(1f, 1f);
		m_euiIcon.dispSetting.dispRare = true;
		m_euiIcon.dispSetting.dispFavorite = true;
		m_euiIcon.dispSetting.dispName = false;
		m_euiIcon.dispSetting.dispCount = false;
		m_euiIcon.dispSetting.dispNew = false;
		m_euiIcon.dispSetting.touchEnable = false;
		// The icon stays hidden until WaitVisible shows it and loads the item into it.
		m_euiIcon.DispOff();

		// Both favourite buttons are hidden, so Back is the only footer action wired here.
		m_euiFotter.SetBtnEvent(euiItemDetailFotter.BtnType.Back, OnTouchBack);
		m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOn, false);
		m_euiFotter.SetBtnActive(euiItemDetailFotter.BtnType.FavOff, false);
		uiUtil.SetParent(m_euiFotter.transform, offty);
		// In battle mode the footer is left hidden.
		if(!m_BattleMode)
			m_euiFotter.Disp();

		if(m_euiMat != null) {
			uiUtil.SetParent(m_euiMat.transform, offty);
			m_euiMat.Disp();
		}

		if(m_euiDer != null) {
			uiUtil.SetParent(m_euiDer.transform, offty);
			m_euiDer.Disp();
		}

		// The equipment panel from the second layout is moved into the first window, 200 units
		// below the offset object.
		uiUtil.SetParent(m_win.offsetEq, offty);
		m_win.offsetEq.localPosition = new Vector3(0f, -200f);

	}

	/// <summary>
	/// Instantiates the main layout and caches its labels, sprites and arrows by child path.
	/// </summary>
	void GetObjectParts() {
		m_win = new WIN();
		m_win.obj = m_nguiWin.Instantiate(m_transform);
		uiUtil.SetActive(m_nguiWin.gameObject, false);
		m_win.anim = m_nguiWin.transform.GetComponent<Animator>();
		// In implant mode the Animator is switched off, and Open and Close toggle the window
		// through NonAnim instead.
		if(m_isDispImplant) {
			m_win.anim.enabled = false;
		}

		Transform offty = m_win.obj.transform.Find("Item_Win_Offset/Item_Dtl_Obj");
		m_win.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(offty, "Item_InsideWin");
		m_win.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(offty, "Item_Win");
		m_win.btnL = euiLayoutBase.FindGameObject(offty, "Arrow_L");
		m_win.btnR = euiLayoutBase.FindGameObject(offty, "Arrow_R");
		m_win.labelName = euiLayoutBase.FindComponent<EarthUILabel>(offty, "ItemName_Label");
		m_win.sprName = euiLayoutBase.FindComponent<EarthUISprite>(offty, "ItemName_Label/ItemCategory");
		m_win.offset = offty.Find("Dtl_Info");
		m_win.labelInfo = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Dtl_Info/Text Label");

		m_win.objInfo2 = euiLayoutBase.FindGameObject(offty, "Dtl_Info2");
		// Moves the second info block to a fixed place, gives it a title message and deletes its
		// unused third label.
		m_win.objInfo2.transform.localPosition = new Vector3(40f, -92f);
		m_win.labelInfo2Title = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Dtl_Info2/Text03_Label");
		uiUtil.SetLabelMsg(m_win.labelInfo2Title, "SYS_PRODUCT_COMF_LABEL_03");
		m_win.labelInfo2 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Dtl_Info2/Text01_Label");
		GameObject delObj = euiLayoutBase.FindGameObject(offty, "Dtl_Info2/Text02_Label");
		if(delObj != null)
			GameObject.Destroy(delObj);

		m_win.labelCount = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Have_Info/Num Label");
		m_win.labelCountName = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Have_Info/Have_Label");
		m_win.objCount = euiLayoutBase.FindGameObject(offty, "Have_Info");
		m_win.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(offty, "Item_InsideWin");
		m_win.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(offty, "Item_Win");
	}

	/// <summary>
	/// Instantiates the equipment layout and caches its four status rows, then deletes the children
	/// this window does not show.
	/// </summary>
	void GetObjectParts2() {
		m_nguiWin2.Instantiate(m_transform);
		Transform offty = m_nguiWin2.transform.Find("Weapon_Dtl_Offset/Weapon_Dtl_Obj");

		m_win.offsetEq = offty;
		m_win.sprWinEq = euiLayoutBase.FindComponent<EarthUISprite>(offty, "Item_InsideWin1");

		m_win.labelBuildUp = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Main_Label");
		m_win.labelBuildUp.transform.localPosition = new Vector3(-190f, 183f);
		// Clears the heading label, which is moved to a fixed place above the rows.
		uiUtil.SetLabelMsg(m_win.labelBuildUp, string.Empty);

		m_win.objStatus1 = euiLayoutBase.FindGameObject(offty, "Performance_Info/Head1");
		m_win.labelStatus1 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head1/Head Label");
		m_win.numStatus1 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head1/Head Label/Num Label");
		m_win.objStatus2 = euiLayoutBase.FindGameObject(offty, "Performance_Info/Head2");
		m_win.labelStatus2 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head2/Head Label");
		m_win.numStatus2 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head2/Head Label/Num Label");
		m_win.objStatus3 = euiLayoutBase.FindGameObject(offty, "Performance_Info/Head3");
		m_win.labelStatus3 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head3/Head Label");
		m_win.numStatus3 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head3/Head Label/Num Label");
		m_win.objStatus4 = euiLayoutBase.FindGameObject(offty, "Performance_Info/Head4");
		m_win.labelStatus4 = euiLayoutBase.FindComponent<EarthUILabel>(offty, "Performance_Info/Head4/Num Label");
		// Row 4 is switched on here; UpdateWindowInfo moves it according to whether the item is a
		// weapon or a protector.
		uiUtil.SetActive(m_win.objStatus4, true);

		GameObject delObj = euiLayoutBase.FindGameObject(offty, "ItemName_Label");
		if(delObj != null)
			UnityEngine.Object.Destroy(delObj);

		delObj = euiLayoutBase.FindGameObject(offty, "Sub_Label_info");
		if(delObj != null)
			UnityEngine.Object.Destroy(delObj);

		delObj = euiLayoutBase.FindGameObject(offty, "Chara_Offset");
		if(delObj != null)
			UnityEngine.Object.Destroy(delObj);

		delObj = euiLayoutBase.FindGameObject(offty, "ItemName_Label/ItemCategory/E_Mark");
		if(delObj != null)
			UnityEngine.Object.Destroy(delObj);

		delObj = euiLayoutBase.FindGameObject(offty, "Item_Win");
		if(delObj != null)
			UnityEngine.Object.Destroy(delObj);

		delObj = euiLayoutBase.FindGameObject(offty, "Item_InsideWin2");
		if(delObj != null)
			UnityEngine.Object.Destroy(delObj);
	}

	int fadeCount;
	/// <summary>
	/// Acts only when visibility changes; every change restarts WaitVisible, which opens or closes
	/// the window once loading is done.
	/// </summary>
	protected override void SetVisible(bool visible) {
		if(m_visible != visible) {
			// Each fade-out here is matched by a fade-in in FinalizeScene through fadeCount.
			if(visible && !m_isDispImplant && !m_BattleMode) {
				fadeCount++;
				// なぞらずにフォーカスした場合無限に時間がかかるので
				// 短い時間で強制的に設定する
				nguiMng.instance.FadeOut(this, 1f, 0.375f);
			}

			m_visible = visible;
			StartVisible();
		}
	}

	/// <summary>
	/// Reports inactive until the main layout exists, then follows the active flag of its game
	/// object.
	/// </summary>
	public override bool IsActive() {
		if(m_nguiWin == null)
			return false;
		if(m_nguiWin.gameObject == null)
			return false;
		return m_nguiWin.gameObject.activeSelf;
	}

	/// <summary>
	/// A new request replaces any running visibility coroutine, so only the latest open or close
	/// takes effect; pageMove picks the animation variant.
	/// </summary>
	public void StartVisible(int pageMove = 0) {
		StopVisible();
		if(m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible(pageMove);
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	void StopVisible() {
		if(m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	bool m_isPlayVisible;
	/// <summary>
	/// Guards Back and the page arrows against repeat input: the first call claims the flag and
	/// later calls fail until ResetPlayVisible runs after an open or close completes.
	/// </summary>
	bool TryVisiblePlay() {
		if(!m_isPlayVisible) {
			m_isPlayVisible = true;
			return true;
		}
		return false;
	}
	void ResetPlayVisible() {
		m_isPlayVisible = false;
	}

	IEnumerator m_WaitVisibleCor;
	IEnumerator WaitVisible(int pageMove = 0) {
		// A page move always ends in an open, so a non-zero pageMove forces visible even if a
		// close was pending.
		if(pageMove != 0) {
			m_visible = true;
		}

		while(!isLoadStart) {
			yield return new WaitForEndOfFrame();
		}
		ChangeLoadPriority(10);
		while(!isInit) {
			yield return new WaitForEndOfFrame();
		}
		// Colliders stay off during the transition and are turned back on when the open animation
		// ends or NonAnim opens.
		SetEnabledColliders(false);

		if(m_visible) {
			if(m_euiIcon != null) {
				m_euiIcon.Disp();
			}
			// The icon is shown and loaded only when opening, and the coroutine then waits for it
			// to enable.
			IconItemLoad();
		}
		if(m_euiIcon != null) {
			while(!m_euiIcon.isEnable) {
				yield return new WaitForEndOfFrame();
			}
		}

		if(m_visible) {
			Open(pageMove);
		}
		else {
			Close(pageMove);
		}

		// Cleared so StartVisible can start a new coroutine.
		m_WaitVisibleCor = null;
		yield break;
	}

	/// <summary>
	/// Fills the content before laying it out, because UpdateWindowPostion sizes the window from
	/// which rows UpdateWindow activated.
	/// </summary>
	void Open(int pageMove = 0) {
		UpdateWindow();
		UpdateWindowPostion();

		if(m_isDispImplant)
			m_euiFotter.DispOff();
		else if(!m_BattleMode)
			m_euiFotter.Disp();

		// In battle mode the window is placed at the given height and the balloon arrow is set up
		// for the deploy index, drawn at least 5 depth below.
		if(m_BattleMode) {
			Vector3 pos = m_transform.localPosition;
			pos.y = m_BattleDeployPosY;
			m_transform.localPosition = pos;
			if(m_baloonArrowUI != null) {
				m_baloonArrowUI.Setup(m_BattleDeployIndex);

				uiUtil.SetDepthMin(m_baloonArrowUI.trans, -5);

				m_baloonArrowUI.Disp();
			}
		}

		// Animation by direction: 0 gives "open", a negative page move "open2", a positive one
		// "open3"; Close picks its clip the same way.
		string anim = "open";
		if(pageMove < 0)
			anim = "open2";
		if(pageMove > 0)
			anim = "open3";

		if(m_isDispImplant) {
			uiUtil.SetActive(m_win.obj, true);
			NonAnim(true);
		}
		else {
			uiUtil.PlayAnim(m_win.obj.transform, anim);
		}
		if(m_euiIcon != null) {
			m_euiIcon.Disp(); // 戻ってくる場合があるため
		}
	}

	/// <summary>
	/// In implant mode the window is hidden at once and NonAnim finishes the close; otherwise the
	/// close animation's end is handled in OnEndWinAnim.
	/// </summary>
	void Close(int pageMove = 0) {
		if(m_BattleMode && m_baloonArrowUI != null) {
			m_baloonArrowUI.DispOff();
		}

		string anim = "close";
		if(pageMove < 0) {
			anim = "close2";
		}
		if(pageMove > 0) {
			anim = "close3";
		}

		if(m_isDispImplant) {
			uiUtil.SetActive(m_win.obj, false);
			NonAnim(false);
		}
		else {
			uiUtil.PlayAnim(m_win.obj.transform, anim);
		}
	}

	/// <summary>
	/// Does the work OnEndWinAnim does at the end of an open or close clip, for the mode in which
	/// animations are skipped.
	/// </summary>
	void NonAnim(bool open) {
		if(open) {
			if(!m_isDispImplant) {
				SetEnabledColliders(true);
			}
			ResetPlayVisible();
		}
		else {
			if(m_CloseCallBack != null) {
				m_CloseCallBack();
			}

			ResetPlayVisible();
			// The close callback runs before EndScene.
			EndScene();
		}
	}

	/// <summary>
	/// Open clips re-enable input; "close2" and "close3" reopen the window in the same direction; a
	/// plain "close" hides the icon, runs the callback and ends the scene.
	/// </summary>
	void OnEndWinAnim(GameObject obj, string tag) {

		if(tag == "open" || tag == "open2" || tag == "open3") {
			if(!m_isDispImplant) {
				SetEnabledColliders(true);
			}
			ResetPlayVisible();
		}
		if(tag == "close2") {
			StartVisible(-1);
		}
		if(tag == "close3") {
			StartVisible(1);
		}
		if(tag == "close") {
			m_euiIcon.DispOff();

			if(m_CloseCallBack != null) {
				m_CloseCallBack();
			}
			ResetPlayVisible();
			EndScene();
		}

	}

	/// <summary>
	/// Back is ignored while a transition holds the guard flag.
	/// </summary>
	void OnTouchBack(GameObject obj) {
		if(!TryVisiblePlay())
			return;
		DispOff();
	}

	public override void OnFallThroughPress(bool isDown) {
		if(isDown) {
			// fallThroughによって誤タップ防止。
			if(m_win != null && m_win.colWin != null && m_win.colWin.enabled) {
				SoundMng.instance.PlaySE("seBACK_MENU", -1f, -1f);
				OnTouchBack(null);
			}
		}
	}

	/// <summary>
	/// Moves to the previous item, from the icon list when one is set, otherwise from the book
	/// list, which also moves m_index through its ref argument.
	/// </summary>
	void OnTouchLeft(GameObject obj) {
		if(m_itemId == null) return;

		string id = null;
		infoItem info = null;
		if(m_euiList != null)
			info = m_euiList.GetNextItem(m_itemId, false);
		else {
			if(m_euiListBook != null)
				id = m_euiListBook.GetNextId(ref m_index, false);
		}
		// Nothing happens when there is no neighbour.
		if(id == null && info == null) return;


		if(!TryVisiblePlay())
			return;
		m_euiDer.Close();
		// The window is hidden and the new item is loaded before StartVisible(-1) opens it with
		// "open2".
		uiUtil.SetActive(m_win.obj, false);
		if(id != null)
			SetInfo(id);
		if(info != null)
			SetInfo(info);
		StartVisible(-1);
		SoundMng.instance.PlaySE("ITEM_DETAIL_SWITCH", -1f, -1f);
	}

	/// <summary>
	/// Moves to the next item the same way, opening with "open3" through StartVisible(1).
	/// </summary>
	void OnTouchRight(GameObject obj) {
		if(m_itemId == null) return;

		string id = null;
		infoItem info = null;
		if(m_euiList != null)
			info = m_euiList.GetNextItem(m_itemId, true);
		else {
			if(m_euiListBook != null)
				id = m_euiListBook.GetNextId(ref m_index, true);
		}
		if(id == null && info == null) return;

		if(!TryVisiblePlay())
			return;
		m_euiDer.Close();
		uiUtil.SetActive(m_win.obj, false);
		if(id != null)
			SetInfo(id);
		if(info != null)
			SetInfo(info);
		StartVisible(1);
		SoundMng.instance.PlaySE("ITEM_DETAIL_SWITCH", -1f, -1f);
	}

	/// <summary>
	/// Picks a sprite suffix from the raw category: 5 gives suffix 1, 2 gives 2 and 4 gives 3; an
	/// unknown id, a missing record or another category gives the plain name.
	/// </summary>
	string GetIconSprite(string itemId) {
		if(itemId == null)
			return "itemicon_yellow_item";
		entityItem ent = dbItem.instance.Get(itemId);
		if(ent == null)
			return "itemicon_yellow_item";
		switch(ent.category) {
			case 5: return "itemicon_yellow_item" + 1;
			case 2: return "itemicon_yellow_item" + 2;
			case 4: return "itemicon_yellow_item" + 3;
		}
		return "itemicon_yellow_item";
	}
	/// <summary>
	/// Equipment with an equipment record takes a per-kind sprite, built by adding the record's
	/// category number to NONE; disks, sales goods and exchange items take the three suffixed
	/// names, and the rest the plain name.
	/// </summary>
	string GetIconSprite(entityItem ent) {
		if(ent == null)
			return "itemicon_yellow_item";

		switch(ent.category) {
			case (int)eITEMCATEGORY.EQUIPMENT:
				if(dbEquipment.instance.Is(ent.id)) {
					// 種別に応じてアイコンの変更
					return GetSpriteEquipIcon(eEQUIPMENT_CATEGORY.NONE + dbEquipment.instance.Get(ent.id).category);
				}
				return "itemicon_yellow_item";
			case (int)eITEMCATEGORY.DISK: return "itemicon_yellow_item1";
			case (int)eITEMCATEGORY.SALES_GOODS: return "itemicon_yellow_item2";
			case (int)eITEMCATEGORY.EXCHANGE: return "itemicon_yellow_item3";
		}
		return "itemicon_yellow_item";
	}

	/// <summary>
	/// Returns null outside the NONE..MAX range; shields, helms, armour, robes and accessories
	/// share a few fixed names, and any other kind formats its number as two digits, so value 7
	/// gives "itemicon_weapon_07".
	/// </summary>
	string GetSpriteEquipIcon(eEQUIPMENT_CATEGORY cat) {
		if(cat <= eEQUIPMENT_CATEGORY.NONE || eEQUIPMENT_CATEGORY.MAX <= cat)
			return null;

		switch(cat) {
			case eEQUIPMENT_CATEGORY.EQUIP_SHIELD: return "itemicon_blue_shield";

			case eEQUIPMENT_CATEGORY.EQUIP_HELM: return "itemicon_blue_helm";
			case eEQUIPMENT_CATEGORY.EQUIP_MASK: return "itemicon_blue_helm";

			case eEQUIPMENT_CATEGORY.EQUIP_ARMOR: return "itemicon_blue_armor1";
			case eEQUIPMENT_CATEGORY.EQUIP_SHIRT: return "itemicon_blue_armor1";

			case eEQUIPMENT_CATEGORY.EQUIP_ROBE: return "itemicon_blue_armor2";
			case eEQUIPMENT_CATEGORY.EQUIP_WEAR: return "itemicon_blue_armor2";

			case eEQUIPMENT_CATEGORY.EQUIP_ACCESSORY: return "itemicon_blue_accesary";
		}

		return "itemicon_weapon_" + string.Format("{0:00}", (int)cat);
	}

	void IconItemLoad() {
		if(m_euiIcon == null)
			return;
		if(m_itemId != null) {
			m_euiIcon.UpdateIconPanel(m_itemId, false);
		}
	}

	// ウインドウ設定関係
	void UpdateWindow() {
		if(!isInit)
			return;

		// For m_index 2 the label reads "No.3" followed by two spaces and the item name.
		if(m_index + 1 > 0) {
			string name = msgMng.instance.GetMsg(Earth.Item.GetNameMsgId(m_itemId));
			uiUtil.SetLabelMsg(m_win.labelName, "No." + (m_index + 1) + "  " + name);
		}
		else
			uiUtil.SetLabelMsg(m_win.labelName, Earth.Item.GetNameMsgId(m_itemId));

		if(dbItem.instance.Is(m_itemId)) {
			entityItem ent = dbItem.instance.Get(m_itemId);

			if(ent.category == (int)eITEMCATEGORY.SKILL) {
				// スキル本の場合、名称の左のアイコンはスキルのものにする
				if(dbTriggerSkill.instance.Is(m_itemId)) {
					uiUtil.SetSkillIconMini(m_win.sprName.transform, dbTriggerSkill.instance.Get(m_itemId).skillCategory);
				}
				else {
					uiUtil.SetSkillIconMini(m_win.sprName.transform, eSKILL_CATEGORY.ATLAS);
				}
				// Skill book icons are scaled to 0.78; other icons are reset to full size below.
				m_win.sprName.transform.localScale = Vector3.one * 0.78f;
			}
			else {
				if(ent.category == (int)eITEMCATEGORY.FREE) {
					uiUtil.SetActive(m_win.sprName.gameObject, false);

				}
				else {
					string sprName = GetIconSprite(ent);
					LoadSpriteAddList(sprName);
					uiUtil.SetSprite(m_win.sprName, sprName);
				}
				m_win.sprName.transform.localScale = Vector3.one;
			}

			UpdateWindowInfo(ent);
		}


		// ページめくり禁止
		bool nextEnable = false;
		if(m_itemId != null) {
			if(m_euiList != null) {
				if(m_euiList.GetNextItem(m_itemId, true) != null)
					nextEnable = true;
			}
			else {
				if(m_euiListBook != null) {
					// 本を取得
					if(m_euiListBook.GetNextId(m_itemId, true) != null)
						nextEnable = true;
				}
			}
		}
		// Arrows stay hidden in implant mode.
		uiUtil.SetActive(m_win.btnL, nextEnable && !m_isDispImplant);
		uiUtil.SetActive(m_win.btnR, nextEnable && !m_isDispImplant);
	}

	/// <summary>
	/// Equipment, unless in trade mode, uses the status panel; every other item uses the text panel
	/// with the owned count and, for food, an effect block.
	/// </summary>
	void UpdateWindowInfo(entityItem ent) {
		if(ent.category == (int)eITEMCATEGORY.EQUIPMENT && ! m_TradeMode) {
			// 装備
			uiUtil.SetActive(m_win.offsetEq, true);
			uiUtil.SetActive(m_win.offset, false);
			uiUtil.SetActive(m_win.objCount, false);
			m_win.sprWin1.enabled = false;

			entityEquipment entEq = null;
			// Weapon and protector records share the key formed by appending "_01" to the item id.
			string entPtId = m_itemId + "_01";
			if(dbEquipment.instance.Is(m_itemId))
				entEq = dbEquipment.instance.Get(m_itemId);

			// Without an equipment record the status panel is left as it was.
			if(entEq == null)
				return;

			// 防具であるかどうか判定
			entityEquipmentProtectors entPt = dbEquipmentProtectors.instance.Get(
				entPtId, dbEquipmentProtectors.instance.GetPart(entPtId));

			// 武器であるかどうか判定
			entityEquipmentWeapon entWpn = dbEquipmentWeapon.instance.Get(entPtId);

			// A weapon record decides the layout: weapons show attack as the base value and a
			// third row; other equipment shows defence.
			bool disp = entWpn != null;

			bool add = true;

			int point = 0;
			if(disp) {
				point = entEq.atk;
			}
			else {
				point = entEq.def;
			}
			if(disp) {
				uiUtil.SetLabelMsg(m_win.labelStatus1, "SYS_EQUIP_LABEL_ATK");
				LoadSpriteAddList("yk_dtl_option_background3");
				uiUtil.SetSprite(m_win.objStatus1.GetComponent<EarthUISprite>(), "yk_dtl_option_background3");
			}
			else {
				uiUtil.SetLabelMsg(m_win.labelStatus1, "SYS_EQUIP_LABEL_DEF");
				LoadSpriteAddList("yk_dtl_option_background4");
				uiUtil.SetSprite(m_win.objStatus1.GetComponent<EarthUISprite>(), "yk_dtl_option_background4");
			}
			msgMng.instance.InsertMsg("num", point);
			uiUtil.SetLabelMsg(m_win.numStatus1, "SYS_EQUIP_BASE_PARAM");
			uiUtil.SetActive(m_win.objStatus1, add);
		
			int point2 = 0;
			string type = string.Empty;
			// The strongest remaining stat goes in row 2, and the row is hidden when that stat is
			// 0.
			GetTopParameter(entEq, disp, ref type, ref point2);
			if(point2 == 0)
				add = false;
			else
				add = true;
			if(add) {
				uiUtil.SetLabelMsg(m_win.labelStatus2, type);
				msgMng.instance.InsertMsg("num", point2);
				uiUtil.SetLabelMsg(m_win.numStatus2, "SYS_EQUIP_BASE_PARAM");
			}
			uiUtil.SetActive(m_win.objStatus2, add);

			if(entWpn != null) {
				string phenoName = null;
				if(entEq != null) {
					int[] pheno = entWpn.phenoAtk;
					for(int i=0; i<pheno.Length; i++) {
						// Lists each phenotype whose value is above 100; for example values {80,
						// 120, 150} give the messages for indices 01 and 02, joined by a space.
						if(100 < pheno[i]) {
							if(phenoName != null)
								phenoName += " ";
							phenoName += msgMng.instance.GetMsg("SYS_PHENOTYPE_" + string.Format("{0:00}", i));
							add = true;
						}
					}
				}
				uiUtil.SetLabelMsg(m_win.labelStatus3, "SYS_PHENOTYPE_GOOD");
				uiUtil.SetLabelMsg(m_win.numStatus3, phenoName);
			}
			uiUtil.SetActive(m_win.objStatus3, disp);

			if(entWpn != null) {
				uiUtil.SetLabelMsg(m_win.labelStatus4, Earth.Item.GetTextMsgId(entWpn.equipmentId));
				m_win.objStatus4.transform.localPosition = new Vector3(-235f, 4f);
			}
			else if(entPt != null) {
				uiUtil.SetLabelMsg(m_win.labelStatus4, Earth.Item.GetTextMsgId(entPt.equipmentId));
				m_win.objStatus4.transform.localPosition = new Vector3(-235f, 32f);
			}

			// The weapon background is taller, 314 against 266, to hold the extra phenotype row.
			if(disp) {
				m_win.sprWinEq.SetDimensions(1000, 314);
			}
			else
				m_win.sprWinEq.SetDimensions(1000, 266);
			
			uiUtil.SetActive(m_win.objInfo2, false);
		}
		else {
			uiUtil.SetActive(m_win.offsetEq, false);
			uiUtil.SetActive(m_win.objStatus3, false);
			uiUtil.SetActive(m_win.offset, true);
			m_win.sprWin1.enabled = true;
			uiUtil.SetLabelMsg(m_win.labelInfo, Earth.Item.GetTextMsgId(m_itemId));

			SetCountLabel(GetNowCount());
			SetCountName(GetCountName());

			if(dbFoodMaster.instance.Is(m_itemId)) {
				entityFoodMaster food = dbFoodMaster.instance.Get(m_itemId);
				string effectMsg = msgMng.instance.GetMsg(food.invokeMsgId);
				// Both half-width and full-width spaces become line breaks, so each word of the
				// effect text gets its own line.
				effectMsg = effectMsg.Replace(" ", "\n").Replace("　", "\n");
				uiUtil.SetLabelText(m_win.labelInfo2, effectMsg);

				uiUtil.SetActive(m_win.objInfo2, true);
				// With the effect block shown, the count row moves down to -130 from -46.
				m_win.objCount.transform.localPosition = new Vector3(5f, -130f);
			}
			else {
				uiUtil.SetActive(m_win.objInfo2, false);
				m_win.objCount.transform.localPosition = new Vector3(5f, -46f);
			}
		}
	}

	/// <summary>
	/// Priority: an explicit count of 0 or more, then the user's item record, then a count from the
	/// user database by m_id.
	/// </summary>
	public int GetNowCount() {
		if(m_countNum > -1)
			return m_countNum;
		else if(m_info != null)
			return m_info.num;
		return dbUser.instance.CountItem(m_id);
	}
	/// <summary>
	/// Does nothing before Init, since m_win does not exist yet.
	/// </summary>
	public void SetCountLabel(int num) {
		if(!isInit)
			return;
		if(m_isDispCount) {
			uiUtil.SetLabelMsg(m_win.labelCount, "" + num);
		}
		uiUtil.SetActive(m_win.objCount, m_isDispCount);
	}
	/// <summary>
	/// An unset or empty name falls back to the standard owned-count message id.
	/// </summary>
	public string GetCountName() {
		if(string.IsNullOrEmpty(m_countName))
			return "SYS_HAVE_COUNT";
		return m_countName;
	}
	public void SetCountName(string name) {
		if(!isInit)
			return;
		if(m_isDispCount) {
			uiUtil.SetLabelMsg(m_win.labelCountName, name);
		}
		uiUtil.SetActive(m_win.objCount, m_isDispCount);
	}

	/// <summary>
	/// Sizes the window sprites and shifts the window, footer, arrows and collider by how much
	/// content is shown: extend moves the window, extend2 grows the collider and pushes the footer
	/// down, pos lifts the whole scene.
	/// </summary>
	void UpdateWindowPostion() {
		float extend = 0f;
		float extend2 = 0f;
		float pos = 0f;

		if(m_win.objCount.activeSelf) {
			// Have表示

			if(m_win.objInfo2.activeSelf) {
				// +Info2
				m_win.sprWin1.SetDimensions(1000, 508);
				m_win.sprWin2.SetDimensions(1040, 548);
				// Example: count row plus effect block gives extend 36, extend2 78 and pos 36, so
				// with no other panels the window sits at 76, the footer at 162 and the arrows at
				// 5 - 39 - 18 = -52.
				extend += 36f;
				extend2 += 78f;
				pos += 36f;
			}
			else {
				// 通常表示
				m_win.sprWin1.SetDimensions(1000, 346);
				m_win.sprWin2.SetDimensions(1040, 390);
			}

		}
		else if(m_win.objStatus3.activeSelf) {
			// Performance表示
			extend -= 25f;
			extend2 -= 25f;
			m_win.sprWin2.SetDimensions(1040, 346);

		}
		else {

			if(m_win.objInfo2.activeSelf) {
				// +Info2
				m_win.sprWin1.SetDimensions(1000, 418);
				m_win.sprWin2.SetDimensions(1040, 460);
				extend += 36f;
				extend2 += 80f;
				pos += 36f;
			}
			else {
				// 通常表示
				m_win.sprWin1.SetDimensions(1000, 258);
				m_win.sprWin2.SetDimensions(1040, 300);
			}
			extend -= 46f;
			extend2 -= 46f;
		}

		// Battle and implant modes only nudge the window vertically and skip the material and
		// derivation panels; a count row without the effect block gives 34 - 38 = -4.
		if(m_isDispImplant || m_BattleMode) {
			int mv = 0;
			if(m_win.objCount.activeSelf)
				mv += 34;
			else if(m_win.objStatus3.activeSelf)
				mv += 23;
			if(m_win.objInfo2.activeSelf)
				mv -= 24;
			else
				mv -= 38;
			m_nguiWin.transform.localPosition = new Vector3(0f, mv);
			return;
		}

		if(m_euiMat != null) {
			m_euiMat.UpdateWindow();
			if(m_euiMat.m_entRecipe != null) {
				m_euiMat.Open();
				// Each panel is placed below the space used so far, so the derivation panel lands
				// under the material panel when both open.
				m_euiMat.transform.localPosition = new Vector3(0f, -(90f + extend2));
				extend += 63f;
				extend2 += 197f;
				pos += 30f;
			}
			else {
				m_euiMat.Close();
			}
		}
		if(m_euiDer != null) {
			m_euiDer.UpdateWindow();
			if(m_euiDer.m_dispIdList.Count > 0) {
				m_euiDer.Open();
				m_euiDer.transform.localPosition = new Vector3(0f, -(91f + extend2));
				extend += 91f;
				extend2 += 300f;
				pos += 40f;
			}
			else {
				m_euiDer.Close();
			}
		}

		m_transform.localPosition = new Vector3(0f, pos);
		m_nguiWin.transform.localPosition = new Vector3(0f, 40f + extend);
		if(m_euiFotter != null) {
			m_euiFotter.transform.localPosition = new Vector3(0f, 240f - extend2);
		}
		m_win.btnL.transform.localPosition = new Vector3(- 260f, 5f - extend2 / 2f - pos / 2f);
		m_win.btnR.transform.localPosition = new Vector3(260f, 5f - extend2 / 2f - pos / 2f);
		// The collider grows with extend2 and its centre moves down by half the growth, keeping
		// its top edge fixed; with extend2 0 it is 200 tall and centred at 0.
		m_win.colWin.size = new Vector3(530f, 200f + extend2);
		m_win.colWin.center = new Vector3(0f, -(extend2/ 2f));
	}


	/// <summary>
	/// Finds the largest stat with strict comparisons, so a tie keeps the stat checked first; str 5
	/// and agi 8 give 8 with the agility label, and all zeros leave 0 with the default label.
	/// </summary>
	void GetTopParameter(entityEquipment entEq, bool isWpn, ref string type, ref int point) {
		point = 0;
		type = "SYS_SKILL_PARAM_T_00";
		if(entEq == null)
			return;

		if(point < entEq.str) {
			point = entEq.str;
			type = "SYS_SKILL_PARAM_T_05";
		}
		if(point < entEq.agi) {
			point = entEq.agi;
			type = "SYS_EQUIP_LABEL_AGI";
		}
		if(point < entEq.vit) {
			point = entEq.vit;
			type = "SYS_SKILL_PARAM_T_06";
		}
		if(point < entEq.dex) {
			point = entEq.dex;
			type = "SYS_EQUIP_LABEL_DEX";
		}
		if(point < entEq.maxHp) {
			point = entEq.maxHp;
			type = "SYS_EQUIP_LABEL_MAXHP";
		}
		if(point < entEq.maxMp) {
			point = entEq.maxMp;
			type = "SYS_EQUIP_LABEL_MAXMP";
		}
		if(point < entEq.mAtk) {
			point = entEq.mAtk;
			type = "SYS_EQUIP_LABEL_MATK";
		}
		if(point < entEq.mHeal) {
			point = entEq.mHeal;
			type = "SYS_EQUIP_LABEL_MHEAL";
		}
		// Attack competes only for non-weapons and defence only for weapons, because the other one
		// is already shown as the base value in row 1.
		if(point < entEq.atk && !isWpn) {
			point = entEq.atk;
			type = "SYS_EQUIP_LABEL_ATK";
		}
		if(point < entEq.def && isWpn) {
			point = entEq.def;
			type = "SYS_EQUIP_LABEL_DEF";
		}
	}

	/// <summary>
	/// Truncates toward zero at iDigits decimal places: 1.239 with 2 digits gives floor(123.9) /
	/// 100 = 1.23, and -1.239 gives ceil(-123.9) / 100 = -1.23.
	/// </summary>
	static double ToRoundDown(double dValue, int iDigits) {
		double dCoef = System.Math.Pow(10, iDigits);

		return dValue > 0 ? System.Math.Floor(dValue * dCoef) / dCoef :
							System.Math.Ceiling(dValue * dCoef) / dCoef;
	}
}
