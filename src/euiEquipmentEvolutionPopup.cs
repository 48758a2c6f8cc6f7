/*
 * Shows a modal popup that confirms or blocks an equipment evolution, drawing its data from a
 * parent euiEquipmentEvolution. SceneMain loads two prefabs, waits for both, then Init
 * instantiates them hidden, caches the parts of the four window variants and the shared title, and
 * registers an animation callback. SetVisible starts a single coroutine that waits for Init and
 * then calls Open or Close. Open picks a variant from m_mode and borrows the parent's material
 * icons into it, and Close hands them back. The end of the "close" animation either reopens in a
 * new mode, using the next and buildupStart flags, or calls m_closeCB.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiEquipmentEvolutionPopup : euiBaseCommon
{
	/// <summary>
	/// Chooses the window that Open builds: LV, MAT, GOLD and EVONOT share the simple window,
	/// EQUIP, BUILDUP and FINAL each have their own, and NEXT is set only by the final window's OK
	/// button and has no case in Open.
	/// </summary>
	public enum MODE
	{
		LV,				// 強化確認
		MAT,			// 強化素材不足
		GOLD,			// 強化費用不足
		EQUIP,			// 装備中装備不足
		BUILDUP,		// 限界突破一つ注意
		FINAL,			// すでにMAX
		NEXT,			// OK後

		EVONOT,		//進化不可あり

	}

	/// <summary>
	/// Must be set before the popup opens; its m_iconMat, m_evoCnt, m_matCnt and m_iconParent and
	/// its equipment queries feed every window.
	/// </summary>
	public euiEquipmentEvolution m_parent;
	public MODE m_mode = MODE.MAT;

	public delegate void closeCB();
	/// <summary>
	/// Called only after a "close" animation that neither reopens for next nor steps back from
	/// FINAL to BUILDUP.
	/// </summary>
	public closeCB m_closeCB = null;

	//-------------------------
	// オブジェクトパーツ類
	//-------------------------
	nguiObject m_nguiWin = null;
	nguiObject m_nguiTitle = null;

	/// <summary>
	/// References for one window variant; variants without a second or third label, sprite or back
	/// button leave those fields null.
	/// </summary>
	class WIN
	{
		public GameObject obj;
		public EarthUILabel labelMsg;
		public EarthUILabel labelMsg2;
		public EarthUILabel labelMsg3;
		public GameObject btn;
		public EarthUILabel labelbtn;
		public EarthUISprite spr;
		public GameObject btnBack;
		public EarthUILabel labelBack;
	}
	WIN m_simple = null;
	WIN m_equip = null;
	WIN m_buildup = null;
	WIN m_final = null;

	class TITLE
	{
		public GameObject obj;
		public EarthUILabel label;
	}
	TITLE m_title = null;

	//-------------------------
	IEnumerator m_WaitVisibleCor = null;
	/// <summary>
	/// True when the popup was shown in BUILDUP mode; while set, Back on the FINAL window returns
	/// to BUILDUP instead of hiding.
	/// </summary>
	bool buildupStart = false;
	/// <summary>
	/// Set when BUILDUP's OK switches to FINAL, so the close animation end reopens at once rather
	/// than finishing.
	/// </summary>
	bool next = false;

	/// <summary>
	/// Releases both loaded prefabs and then destroys this popup's own GameObject.
	/// </summary>
	protected override void FinalizeScene()
	{
		UnloadObject(ref m_nguiWin);
		UnloadObject(ref m_nguiTitle);

		GameObject.Destroy(gameObject);
	}

	public void ChangeLoadPriority(int pri)
	{
		if (m_nguiWin != null) {
			euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
		}
		if (m_nguiTitle != null) {
			m_nguiTitle.ChangeLoadPriority(pri);
		}
	}

	//---------------------------
	protected override IEnumerator SceneMain()
	{
		// WaitVisible spins on this flag, so a show request made during loading is served only
		// after Init.
		isInit = false;

		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		LoadAll();
		// Both prefabs must finish loading, because Init instantiates and searches both.
		while (!m_nguiWin.isLoaded || !m_nguiTitle.isLoaded) {
			yield return new WaitForEndOfFrame();
		}
		Init();

		isInit = true;
		yield break;
	}

	//-------------------------
	private void LoadAll()
	{
		if (m_nguiWin == null) {
			m_nguiWin = LoadObject("Alchemy_Evolve_Popup");
		}
		if (m_nguiTitle == null) {
			m_nguiTitle = LoadObject("Popup_Title_UI");
		}

	}
	private void Init()
	{
		m_nguiWin.Instantiate(transform);
		// Both instances start inactive; Open turns on only the window and title it needs.
		uiUtil.SetActive(m_nguiWin, false);
		m_nguiTitle.Instantiate(transform);
		uiUtil.SetActive(m_nguiTitle, false);

		// Part lookups must follow Instantiate, since they search the instantiated hierarchy under
		// this transform.
		GetObjectPartsTitle();
		GetObjectPartsSimple();
		GetObjectPartsBuildup();
		GetObjectPartsEquip();
		GetObjectPartsFinal();

		uiUtil.InitAnim(m_nguiWin.transform, new string[]{
			"idle_out",
			"open",
			"close",
		});
		// OnEndWinAnim drives the window chaining, so the "close" animation must run to its end
		// for m_closeCB to fire.
		uiUtil.RegisterAnimCallBack(m_nguiWin.transform, new EarthUIAnimator.CallBackAnimEvent(this.OnEndWinAnim));
	}

	//-------------------------
	private void GetObjectPartsTitle()
	{
		m_title = new TITLE();

		m_title.obj = m_nguiTitle.gameObject;

		m_title.label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiTitle.transform, "Offset/Label");

		// The title's own animator is turned off, so the title moves only with whichever window it
		// is parented to.
		m_nguiTitle.transform.GetComponent<EarthUIAnimator>().enabled = false;

		uiUtil.SetDepthMin(m_title.obj, 30);
	}

	private void GetObjectPartsSimple()
	{
		m_simple = new WIN();
		m_simple.obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Alchemy_Popup_Offset/Popup_001");
		m_simple.labelMsg = euiLayoutBase.FindComponent<EarthUILabel>(m_simple.obj.transform, "Popup_Set/label_Txt");
		m_simple.btn = euiLayoutBase.FindGameObject(m_simple.obj.transform, "Popup_Set/Button_Break");
		m_simple.labelbtn = euiLayoutBase.FindComponent<EarthUILabel>(m_simple.obj.transform, "Popup_Set/Button_Break/Ok_Label");

		// The simple window's single OK button just leaves through OnTouchBack.
		euiButton.AddTouchEvent(m_simple.btn, EarthUIButton.Trigger.OnClick, OnTouchBack);

		uiUtil.SetLabelMsg(m_simple.labelbtn, "SYS_OK");

		euiButton.SetBackButton(m_simple.btn);
	}

	private void GetObjectPartsEquip()
	{
		m_equip = new WIN();
		m_equip.obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Alchemy_Popup_Offset/Popup_002");
		m_equip.labelMsg = euiLayoutBase.FindComponent<EarthUILabel>(m_equip.obj.transform, "label_Message");
		m_equip.btn = euiLayoutBase.FindGameObject(m_equip.obj.transform, "Button_Break");
		m_equip.labelbtn = euiLayoutBase.FindComponent<EarthUILabel>(m_equip.obj.transform, "Button_Break/Ok_Label");
		m_equip.spr = euiLayoutBase.FindComponent<EarthUISprite>(m_equip.obj.transform, "Window/Message_Win");

		euiButton.AddTouchEvent(m_equip.btn, EarthUIButton.Trigger.OnClick, OnTouchBack);

		uiUtil.SetLabelMsg(m_equip.labelbtn, "SYS_OK");

		euiButton.SetBackButton(m_equip.btn);

		// Overrides the prefab layout of this message label with a fixed position and a 480 by 140
		// size.
		m_equip.labelMsg.transform.localPosition = new Vector3(0, 180);
		m_equip.labelMsg.SetDimensions(480, 140);
		uiUtil.SetLabelMsg(m_equip.labelMsg, "SYS_EVOLVE_EQUIP_11");
	}

	private void GetObjectPartsBuildup()
	{
		m_buildup = new WIN();
		m_buildup.obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Alchemy_Popup_Offset/Popup_005");
		m_buildup.labelMsg = euiLayoutBase.FindComponent<EarthUILabel>(m_buildup.obj.transform, "Label_01");
		m_buildup.labelMsg2 = euiLayoutBase.FindComponent<EarthUILabel>(m_buildup.obj.transform, "Label_02");
		m_buildup.labelMsg3 = euiLayoutBase.FindComponent<EarthUILabel>(m_buildup.obj.transform, "label_Message");
		m_buildup.btn = euiLayoutBase.FindGameObject(m_buildup.obj.transform, "Button_Break");
		m_buildup.labelbtn = euiLayoutBase.FindComponent<EarthUILabel>(m_buildup.obj.transform, "Button_Break/Ok_Label");
		m_buildup.btnBack = euiLayoutBase.FindGameObject(m_buildup.obj.transform, "Button_Back");
		m_buildup.labelBack = euiLayoutBase.FindComponent<EarthUILabel>(m_buildup.obj.transform, "Button_Back/Back_Label");
		m_buildup.spr = euiLayoutBase.FindComponent<EarthUISprite>(m_buildup.obj.transform, "Window/Message_Win");

		euiButton.AddTouchEvent(m_buildup.btnBack, EarthUIButton.Trigger.OnClick, OnTouchBack);

		uiUtil.SetLabelMsg(m_buildup.labelBack, "SYS_BACK");

		euiButton.SetBackButton(m_buildup.btnBack);

		// On this window OK does not close the popup; OnTouchNext1 switches it on to the FINAL
		// window.
		euiButton.AddTouchEvent(m_buildup.btn, EarthUIButton.Trigger.OnClick, OnTouchNext1);

		uiUtil.SetLabelMsg(m_buildup.labelbtn, "SYS_OK");

		uiUtil.SetLabelMsg(m_buildup.labelMsg, "SYS_EVOLVE_EQUIP_12");
		uiUtil.SetLabelMsg(m_buildup.labelMsg2, "SYS_EVOLVE_EQUIP_13");
		uiUtil.SetLabelMsg(m_buildup.labelMsg3, "SYS_EVOLVE_EQUIP_26");
	}

	private void GetObjectPartsFinal()
	{
		m_final = new WIN();
		m_final.obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Alchemy_Popup_Offset/Popup_004");
		m_final.labelMsg = euiLayoutBase.FindComponent<EarthUILabel>(m_final.obj.transform, "Label_01");
		m_final.labelMsg2 = euiLayoutBase.FindComponent<EarthUILabel>(m_final.obj.transform, "Label_02");
		// Resizes and moves the second label away from its prefab layout before its text is set.
		m_final.labelMsg2.SetDimensions(450, 56);
		m_final.labelMsg2.transform.localPosition = new Vector3(-236, -58);
		m_final.labelMsg3 = euiLayoutBase.FindComponent<EarthUILabel>(m_final.obj.transform, "Label_03");
		m_final.btn = euiLayoutBase.FindGameObject(m_final.obj.transform, "Button_Break");
		m_final.labelbtn = euiLayoutBase.FindComponent<EarthUILabel>(m_final.obj.transform, "Button_Break/Ok_Label");
		m_final.btnBack = euiLayoutBase.FindGameObject(m_final.obj.transform, "Button_Back");
		m_final.labelBack = euiLayoutBase.FindComponent<EarthUILabel>(m_final.obj.transform, "Button_Back/Back_Label");
		m_final.spr = euiLayoutBase.FindComponent<EarthUISprite>(m_final.obj.transform, "Window/Message_Win");

		euiButton.AddTouchEvent(m_final.btnBack, EarthUIButton.Trigger.OnClick, OnTouchBack);

		uiUtil.SetLabelMsg(m_final.labelBack, "SYS_BACK");

		euiButton.SetBackButton(m_final.btnBack);

		// Confirming on the final window goes through OnTouchNext2, which leaves m_mode as NEXT.
		euiButton.AddTouchEvent(m_final.btn, EarthUIButton.Trigger.OnClick, OnTouchNext2);

		uiUtil.SetLabelMsg(m_final.labelbtn, "SYS_EVOLVE_EQUIP_14");

		uiUtil.SetLabelMsg(m_final.labelMsg, "SYS_EVOLVE_EQUIP_20");
		uiUtil.SetLabelMsg(m_final.labelMsg2, "SYS_EVOLVE_EQUIP_21");
		uiUtil.SetLabelMsg(m_final.labelMsg3, "SYS_EVOLVE_EQUIP_22");
	}


	//-------------------------
	protected override void SetVisible(bool visible)
	{
		// Recomputed on every call, even when visibility does not change, so it follows the mode
		// current at each show or hide.
		if (m_mode == MODE.BUILDUP) {
			buildupStart = true;
		} else {
			buildupStart = false;
		}

		// Repeated calls with the same value neither restart the coroutine nor repeat the fade.
		if (m_visible != visible) {
			m_visible = visible;

			StartVisible();

			if (visible) {
				nguiMng.instance.FadeOut(this, 1.0f, 0.375f);
			} else {
				nguiMng.instance.FadeIn(this, 0.375f);
			}
		}
	}

	public override bool IsActive()
	{
		return this.gameObject.activeSelf;
	}

	//-------------------------
	private void StartVisible()
	{
		// At most one WaitVisible runs at a time; a later toggle only changes m_visible, and the
		// running coroutine acts on the latest value.
		if (m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
	/// <summary>
	/// Stops a pending WaitVisible and clears the handle, so the next StartVisible can start a
	/// fresh one.
	/// </summary>
	private void StopVisible()
	{
		if (m_WaitVisibleCor != null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}
	//-------------------------
	IEnumerator WaitVisible()
	{
		ChangeLoadPriority(10);
		while (!isInit) {
			yield return new WaitForEndOfFrame();
		}

		// Reads m_visible only after init, so showing and then hiding before load completes ends
		// in Close.
		if (m_visible) {
			Open();
		} else {
			Close();
		}

		// Clearing the handle lets the next visibility change start a new coroutine.
		m_WaitVisibleCor = null;

		yield break;
	}

	void Open(){

		// Each UpdateWindow call activates one variant and deactivates the other three.
		switch (m_mode) {
		case MODE.LV:
		case MODE.MAT:
		case MODE.GOLD:
		case MODE.EVONOT:
			UpdateWindowSimple();
			break;
		case MODE.EQUIP:
			UpdateWindowEquip();
			break;
		case MODE.BUILDUP:
			UpdateWindowBuildup();
			break;
		case MODE.FINAL:
			UpdateWindowFinal();
			break;
		}

		uiUtil.PlayAnim(m_nguiWin.transform, "open");

	}

	void Close(){

		// Every icon in m_iconMat, not only the first m_evoCnt, is hidden and reparented to
		// m_iconParent, returning the icons that the windows borrowed.
		for (int i = 0; i<m_parent.m_iconMat.Length; i++) {
			m_parent.m_iconMat[i].DispOff();
			uiUtil.SetParent(m_parent.m_iconMat[i].transform, m_parent.m_iconParent);
		}

		uiUtil.PlayAnim(m_nguiWin.transform, "close");
	}

	void OnEndWinAnim(GameObject obj, string tag)
	{
		if(tag == "open"){
		}
		if(tag == "close"){

			// Coming from BUILDUP's OK: m_mode is already FINAL, so this reopens on the final
			// window.
			if (next) {
				next = false;
				Open ();
				return;
			}

			// Back was pressed on FINAL during a buildup flow, so the popup steps back to the
			// buildup window instead of finishing.
			if (buildupStart && m_mode == MODE.FINAL) {
				m_mode = MODE.BUILDUP;
				Open ();
				return;
			}

			if (m_closeCB != null) {
				m_closeCB();
			}
		}
	}

	void UpdateWindowSimple()
	{
		uiUtil.SetActive(m_simple.obj, true);
		uiUtil.SetActive(m_equip.obj, false);
		uiUtil.SetActive(m_buildup.obj, false);
		uiUtil.SetActive(m_final.obj, false);

		uiUtil.SetActive(m_title.obj, true);
		// The one title object moves into the active window, and its local position is set after
		// reparenting because it is relative to that window.
		uiUtil.SetParent(m_title.obj, m_simple.obj);
		uiUtil.SetLabelMsg(m_title.label, "SYS_CONFIRM");
		m_title.obj.transform.localPosition = new Vector3(0, 160);


		if (m_mode == MODE.EVONOT) {
			uiUtil.SetLabelMsg(m_simple.labelMsg, "SYS_EVOLVE_EQUIP_15");

		} else if (m_mode == MODE.LV) {
			uiUtil.SetLabelMsg(m_simple.labelMsg, "SYS_EVOLVE_EQUIP_16");
		} else if (m_mode == MODE.MAT) {

			// Fills "num" with the shortfall before the message is set; for example m_evoCnt 5 and
			// m_matCnt 3 insert 2.
			msgMng.instance.InsertMsg("num",m_parent.m_evoCnt-m_parent.m_matCnt);
			uiUtil.SetLabelMsg(m_simple.labelMsg, "SYS_EVOLVE_EQUIP_17");
		} else {
			uiUtil.SetLabelMsg(m_simple.labelMsg, "SYS_EVOLVE_EQUIP_18");
		}
	}

	void UpdateWindowEquip()
	{
		uiUtil.SetActive(m_simple.obj, false);
		uiUtil.SetActive(m_equip.obj, true);
		uiUtil.SetActive(m_buildup.obj, false);
		uiUtil.SetActive(m_final.obj, false);

		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetParent(m_title.obj, m_equip.obj);
		uiUtil.SetLabelMsg(m_title.label, "SYS_CONFIRM");
		m_title.obj.transform.localPosition = new Vector3(0, 270);

		List<euiIconItem> icons = new List<euiIconItem>();

		// Only the first m_evoCnt icons are checked, so m_evoCnt must not exceed m_iconMat.Length.
		for (int i = 0; i < m_parent.m_evoCnt; i++) {
			// An icon is listed if a character equips it, a character's looks use it, or its
			// favorite value is above zero; the rest are hidden.
			if (m_parent.GetEquipCharacter(m_parent.m_iconMat[i].GetInfoEquip) != null ||
				m_parent.GetEquipCharacterLooks(m_parent.m_iconMat[i].GetInfoEquip) != null ||
				m_parent.m_iconMat[i].GetInfoEquip.favorite > 0) {

				icons.Add(m_parent.m_iconMat[i]);

				m_parent.m_iconMat[i].dispSetting.dispNewForced = false;
				m_parent.m_iconMat[i].UpdateIconPanel(false);

			} else {
				m_parent.m_iconMat[i].DispOff();
			}
		}

		// The y offset of -40 places the icon rows inside this window's layout.
		SetIconPosition(m_equip.obj.transform, icons, -40);
	}

	void UpdateWindowBuildup()
	{
		uiUtil.SetActive(m_simple.obj, false);
		uiUtil.SetActive(m_equip.obj, false);
		uiUtil.SetActive(m_buildup.obj, true);
		uiUtil.SetActive(m_final.obj, false);

		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetParent(m_title.obj, m_buildup.obj);
		uiUtil.SetLabelMsg(m_title.label, "SYS_CONFIRM");
		m_title.obj.transform.localPosition = new Vector3(0, 270);

		List<euiIconItem> icons = new List<euiIconItem>();

		for (int i = 0; i < m_parent.m_evoCnt; i++) {
			// Lists materials with buildup above zero or a nonzero GetEvolveNum and hides the
			// others.
			if (m_parent.m_iconMat[i].GetInfoEquip.buildup > 0 ||
			    m_parent.GetEvolveNum(m_parent.m_iconMat[i].GetInfoEquip) > 0) {

				icons.Add(m_parent.m_iconMat[i]);

				m_parent.m_iconMat[i].dispSetting.dispNewForced = false;
				m_parent.m_iconMat[i].UpdateIconPanel(false);

			} else {
				m_parent.m_iconMat[i].DispOff();
			}
		}

		SetIconPosition(m_buildup.obj.transform, icons, -30);
	}

	void UpdateWindowFinal()
	{
		uiUtil.SetActive(m_simple.obj, false);
		uiUtil.SetActive(m_equip.obj, false);
		uiUtil.SetActive(m_buildup.obj, false);
		uiUtil.SetActive(m_final.obj, true);

		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetParent(m_title.obj, m_final.obj);
		uiUtil.SetLabelMsg(m_title.label, "SYS_EVOLVE_EQUIP_19");
		m_title.obj.transform.localPosition = new Vector3(0, 270);

		List<euiIconItem> icons = new List<euiIconItem>();

		// Lists all m_evoCnt materials without filtering.
		for (int i = 0; i < m_parent.m_evoCnt; i++) {
			icons.Add(m_parent.m_iconMat[i]);

			m_parent.m_iconMat[i].dispSetting.dispNewForced = false;
			m_parent.m_iconMat[i].UpdateIconPanel(false);
		}

		SetIconPosition(m_final.obj.transform, icons, 70);
	}

	/// <summary>
	/// Moves each listed icon under the window, passes null for its tap and long-press handlers and
	/// shows it, then places it by list size around height y.
	/// </summary>
	void SetIconPosition(Transform parent, List<euiIconItem> list, float y)
	{

		//-------------------------
		foreach (euiIconItem icon in list) {
			uiUtil.SetParent(icon.transform, parent);
			icon.SetTouchEvent(null, true);
			icon.SetTouchEventLong(null, true);
			icon.Disp();
		}

		float height = 65;
		float height2 = 60;
		// Up to three icons share one row at y; four to eight use two rows at y+65 and y-60; for
		// example five at y = -30 put three icons at height 35 (x -130, 0, 130) and two at -90 (x
		// -70, 70). Other counts leave positions unchanged.
		if (list.Count == 1) {
			list[0].transform.localPosition = new Vector3(0,y);
		}
		if (list.Count == 2) {
			list[0].transform.localPosition = new Vector3(-70,y);
			list[1].transform.localPosition = new Vector3(70,y);
		}
		if (list.Count == 3) {
			list[0].transform.localPosition = new Vector3(-130,y);
			list[1].transform.localPosition = new Vector3(0,y);
			list[2].transform.localPosition = new Vector3(130,y);
		}
		if (list.Count == 4) {
			list[0].transform.localPosition = new Vector3(-70,y+height);
			list[1].transform.localPosition = new Vector3(70,y+height);
			list[2].transform.localPosition = new Vector3(-70,y-height2);
			list[3].transform.localPosition = new Vector3(70,y-height2);
		}
		if (list.Count == 5) {
			list[0].transform.localPosition = new Vector3(-130,y+height);
			list[1].transform.localPosition = new Vector3(0,y+height);
			list[2].transform.localPosition = new Vector3(130,y+height);
			list[3].transform.localPosition = new Vector3(-70,y-height2);
			list[4].transform.localPosition = new Vector3(70,y-height2);
		}
		if (list.Count == 6) {
			list[0].transform.localPosition = new Vector3(-130,y+height);
			list[1].transform.localPosition = new Vector3(0,y+height);
			list[2].transform.localPosition = new Vector3(130,y+height);
			list[3].transform.localPosition = new Vector3(-130,y-height2);
			list[4].transform.localPosition = new Vector3(0,y-height2);
			list[5].transform.localPosition = new Vector3(130,y-height2);
		}
		if (list.Count == 7) {
			list[0].transform.localPosition = new Vector3(-190,y+height);
			list[1].transform.localPosition = new Vector3(-63,y+height);
			list[2].transform.localPosition = new Vector3(63,y+height);
			list[3].transform.localPosition = new Vector3(190,y+height);
			list[4].transform.localPosition = new Vector3(-130,y-height2);
			list[5].transform.localPosition = new Vector3(0,y-height2);
			list[6].transform.localPosition = new Vector3(130,y-height2);
		}
		if (list.Count == 8) {
			list[0].transform.localPosition = new Vector3(-190,y+height);
			list[1].transform.localPosition = new Vector3(-63,y+height);
			list[2].transform.localPosition = new Vector3(63,y+height);
			list[3].transform.localPosition = new Vector3(190,y+height);
			list[4].transform.localPosition = new Vector3(-190,y-height2);
			list[5].transform.localPosition = new Vector3(-63,y-height2);
			list[6].transform.localPosition = new Vector3(63,y-height2);
			list[7].transform.localPosition = new Vector3(190,y-height2);
		}

	}

	void OnTouchBack(GameObject obj)
	{
		// Within a buildup flow, Back on the final window closes only the window, and the
		// close-end handler then reopens BUILDUP.
		if (buildupStart && m_mode == MODE.FINAL) {
			Close();
		} else {
			DispOff();
		}
	}
	void OnTouchNext1(GameObject obj)
	{
		// The flag must be set before Close, since OnEndWinAnim checks it when the "close"
		// animation ends.
		next = true;
		m_mode = MODE.FINAL;
		Close();
	}
	void OnTouchNext2(GameObject obj)
	{
		// Leaves m_mode as NEXT, so when this popup hides, SetVisible clears buildupStart and the
		// close path reaches m_closeCB.
		m_mode = MODE.NEXT;
		DispOff();
	}

	void OnTouchIcon(euiIconItem icon)
	{

	}
}
