/*
 * Shows a popup for taking one selected item, with an item detail panel and a count line whose
 * text depends on the item category. SceneMain loads the window and text prefabs and starts an
 * euiItemDetail scene, waits for them, then builds the window and moves the detail panel and text
 * into it. Becoming visible starts DispWait, which waits until both scenes are initialised and
 * then fills in and shows the UI. Becoming hidden hides it and fades back in. SelectItem and
 * Categoty must be set before the scene becomes visible, because DispWait reads both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiDungeonItemTake : euiScene
{
	private nguiObject m_ItemTakeUi;
	private Transform  mTrans;
	private nguiObject m_TextUi;
	private Transform  transText;
	private euiItemDetail       m_euiDetail;
	private string              m_TakeItemID;
	/// <summary>
	/// Only this initializer sets the count, so ItemNum reports 1.
	/// </summary>
	private int                 m_TakeItemNum = 1;

	public System.Action<infoItem> OnEndAction;

	/// <summary>
	/// Handle of a pending DispWait; a non-null value means one is already running, so a second
	/// show does not start another.
	/// </summary>
	private IEnumerator m_DispWaitCor;

	public Transform cachedTransform
	{
		get{return mTrans;}
	}

	public string ItemID
	{
		get{return m_TakeItemID;}
	}
	public int ItemNum
	{
		get{return m_TakeItemNum;}
	}
	public infoItem SelectItem{get;set;}
	public eITEMCATEGORY Categoty{get;set;}


	// 終了通知.
	protected override void FinalizeScene()
	{
		Unload();
	}


	// メインコルーチン
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		// Cleared first so DispWait keeps waiting until Init and InitText have both run.
		isInit = false;

		// ロード.
		Load();
		// ロード待ち.
		if (!m_ItemTakeUi.isLoaded) yield return WaitLoadObject(m_ItemTakeUi);
		if (!m_TextUi.isLoaded) yield return WaitLoadObject(m_TextUi);
		// Any load error, or a missing detail scene, ends the scene before Init touches the
		// prefabs.
		if (m_ItemTakeUi.isError) {EndScene(); yield break;}
		if (m_TextUi.isError) {EndScene(); yield break;}
		if (m_euiDetail == null) {EndScene(); yield break;}

		// Init must run before InitText, because InitText parents the text under mTrans, which
		// Init assigns.
		Init();
		InitText();

		isInit = true;

		yield break;
	}



	//--------------------------------------------------------------

	//=========================================
	//【Load&Unload】

	private void Load()
	{
		// The null checks mean a repeated call does not load anything twice.
		if (m_ItemTakeUi == null) m_ItemTakeUi = LoadObject("Starting_Item_Take_UI");
		if (m_TextUi == null) m_TextUi = LoadObject("Starting_Txt_Item_Num");
		if (m_euiDetail == null)
		{
			// The detail scene is a separate scene that this one owns; its display flags are set
			// before it starts.
			m_euiDetail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemDetail>();
			m_euiDetail.m_isDispCount = true;
			m_euiDetail.m_isDispImplant = true;
			m_euiDetail.StartScene();
		}
	}

	private void Unload()
	{
		// Ending the owned detail scene here keeps it from outliving this popup.
		if (m_euiDetail != null)
		{
			m_euiDetail.EndScene();
			m_euiDetail = null;
		}
		if (m_ItemTakeUi != null)
		{
			m_ItemTakeUi.Unload();
			m_ItemTakeUi = null;
		}
		if (m_TextUi != null)
		{
			m_TextUi.Unload();
			m_TextUi = null;
		}
	}

	protected override void SetVisible(bool visible)
	{
		// Repeated calls with the same state do nothing, so no second coroutine or fade is
		// triggered.
		if (m_visible == visible) return;
		m_visible = visible;

		if (visible)
		{
			// 詳細を先にロードする.
			this.ChangeLoadPriority(m_ItemTakeUi);
			m_euiDetail.ChangeLoadPriority(10);
			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// Hiding cancels a pending DispWait, so it cannot switch the UI back on after the
			// hide.
			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			DispOffWait();
		}
	}

	private IEnumerator DispWait()
	{
		// This fade out is paired with the FadeIn in DispOffWait.
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this);

		while (!isInit) yield return null;
		while (!m_euiDetail.isInit) yield return null;

		// SelectItem must be non-null here, or this line throws.
		m_TakeItemID = SelectItem.mItem.id;
		m_euiDetail.SetInfo(m_TakeItemID);
		m_euiDetail.StartVisible();

		// The category chooses the detail panel's offset and the three labels; any other category
		// leaves the labels as they were but still shows the UI.
		if (Categoty == eITEMCATEGORY.DEKA_BAGGAGE)
		{
			m_euiDetail.transform.localPosition = new Vector3(0, 39);
			euiLayoutBase.SetLabelMsg(m_TextUi.transform, "Offset/txt_Set/Label01", "SYS_DUNGEON_TAKE_ITEM_LABEL_01");
			// The middle label shows the item's baggageMax as a number, while the food case shows
			// a fixed 1.
			euiLayoutBase.SetLabelMsg(m_TextUi.transform, "Offset/txt_Set/Label02", SelectItem.mItem.baggageMax.ToString());
			euiLayoutBase.SetLabelMsg(m_TextUi.transform, "Offset/txt_Set/Label03", "SYS_DUNGEON_TAKE_ITEM_LABEL_03");
		}
		else
		if (Categoty == eITEMCATEGORY.FOOD)
		{
			m_euiDetail.transform.localPosition = new Vector3(0, 104);
			euiLayoutBase.SetLabelMsg(m_TextUi.transform, "Offset/txt_Set/Label01", "SYS_DUNGEON_TAKE_FOOD_LABEL_01");
			euiLayoutBase.SetLabelMsg(m_TextUi.transform, "Offset/txt_Set/Label02", "1");
			euiLayoutBase.SetLabelMsg(m_TextUi.transform, "Offset/txt_Set/Label03", "SYS_DUNGEON_TAKE_FOOD_LABEL_03");
		}

		uiUtil.SetActive(mTrans, true);
		uiUtil.SetActive(m_TextUi.transform, true);

		// Clearing the handle lets a later show start a new DispWait.
		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		uiUtil.SetActive(mTrans, false);
		uiUtil.SetActive(m_TextUi.transform, false);

		uiUtil.SetActive(mTrans, false);
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
	}

	public override bool IsActive()
	{
		return(uiUtil.IsActive(m_ItemTakeUi));
	}

	//=========================================
	//【初期化】

	private void Init()
	{
		m_ItemTakeUi.Instantiate(this.gameObject);
		Transform    transTop = mTrans = m_ItemTakeUi.transform;
		// The window starts inactive; DispWait activates it once its contents are filled in.
		uiUtil.SetActive(transTop, false);

		// These parts of the prefab are hidden so the euiItemDetail panel can stand in their
		// place.
		uiUtil.SetActive(transTop, "Item_Win_Offset/Take_Item_Obj/Head Label", false);
		uiUtil.SetActive(transTop, "Item_Win_Offset/Take_Item_Obj/Item_InsideWin", false);
		uiUtil.SetActive(transTop, "Item_Win_Offset/Take_Item_Obj/Item_Win", false);
		uiUtil.SetActive(transTop, "Item_Win_Offset/Take_Item_Obj/Num_Info", false);
		transTop.localPosition = new Vector3(0, -100);

		transTop.FindChild("Item_Win_Offset/Take_Item_Obj").localPosition = new Vector3(0, -75);

		euiButton.AddTouchEvent(transTop, "Item_Win_Offset/Take_Item_Obj/Btn_Decide", new EarthUIButton.TouchAction(OnTouchDecide));
		euiButton.AddTouchEvent(transTop, "Item_Win_Offset/Take_Item_Obj/Button_Back", new EarthUIButton.TouchAction(OnTouchBack));
		euiButton.SetBackButton(transTop, "Item_Win_Offset/Take_Item_Obj/Button_Back");

		// アニメーション初期化.
		uiUtil.InitAnim(transTop, "idle_out", "open", "close");

		// The placeholder detail object in the prefab is destroyed so that only the detail scene's
		// panel is left under Item_Win_Offset.
		GameObject detailParent = euiLayoutBase.FindGameObject(transTop, "Item_Win_Offset/Item_Dtl_Obj");
		if (detailParent != null)
		{
			GameObject.Destroy(detailParent);
		}

		uiUtil.SetParent(m_euiDetail.transform, transTop.Find("Item_Win_Offset"));
		m_euiDetail.Disp();
		m_euiDetail.transform.localScale = Vector3.one;
	}

	private void InitText()
	{
		m_TextUi.Instantiate(this.gameObject);
		Transform    transTop = m_TextUi.transform;
		// The text is hidden until DispWait has set its labels.
		uiUtil.SetActive(transTop, false);

		transTop.localPosition = new Vector3(0, -20);

		// アニメーション初期化.
		uiUtil.InitAnim(transTop, "idle", "open", "close");

		uiUtil.SetParent(transTop, mTrans.Find("Item_Win_Offset/Take_Item_Obj"));
	}

	private void OnTouchDecide(GameObject obj)
	{
		// Decide only reports the item to the listener; it does not end the scene itself.
		if (OnEndAction != null)
			OnEndAction(SelectItem);
	}

	private void OnTouchBack(GameObject obj)
	{
		EndScene();
	}
}
