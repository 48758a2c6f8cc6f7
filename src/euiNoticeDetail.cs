/*
 * Shows one notice in a popup: it loads three UI prefabs plus the category and banner sprites,
 * gets the notice data either from the caller or by a server request by ID, and writes its HTML
 * body to a temporary file that a web view shows inside the window. SceneMain loads everything and
 * then sets isInit. SetVisible starts DispWait, which waits for isInit, runs UpdateNoticeDetail to
 * fill the header panel, then opens the window and web view. Request progress is kept in
 * m_eStateList and read through isConnect and isSuccess. The display mode decides which buttons
 * appear and what closing does; pickup mode can save a timestamp that hides the notice later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.NoticeUI;
using System.Linq;
using System.IO;

public class euiNoticeDetail : euiScene
{

	private nguiObject m_DetailUi = null;
	/// <summary>
	/// Set by Init to the popup instance; the panel and title instances are parented under it, so
	/// Init must run before InitPanel and InitTitle.
	/// </summary>
	private Transform mTrans = null;
	public Transform cachedTransform { get { return mTrans; } }

	/// <summary>
	/// Set by the caller before the scene starts; Init reads it to pick the visible buttons, the
	/// close handler and which button the back key triggers.
	/// </summary>
	public enum eDispMode
	{
		NORMAL,			// 通常（戻る、×ボタン有）
		PICKUP,			// ピックアップ（チェックボタン、×ボタン有、戻るボタン無し）
		GACYA,          // ガチャ告知の場合（×ボタン有、戻るボタン無し）
	}
	public eDispMode		DispMode { get; set; }

	private nguiObject m_PanelUi = null;
	private nguiObject m_TitleUi = null;

	private List<string>			m_nguiSpriteList = new List<string>();
	private string					DefaultBanner = "Mail_Banner_List_000";
	/// <summary>
	/// Indexed by infoCategoryId - 1, so ids 1 to 10 map to the ten entries, and several ids share
	/// the normal icon.
	/// </summary>
	private string[]				CategorySpr = null;
	private commNoticeInfo			m_NoticeDetail = null;
	/// <summary>
	/// Assigning a detail before the scene runs skips the server request; SceneMain then writes its
	/// HTML directly.
	/// </summary>
	public commNoticeInfo			NoticeDetail
	{
		set
		{
			m_NoticeDetail = value;
		}
	}

	/// <summary>
	/// Used for the request when no detail was assigned, and as the string key in the newNotice and
	/// nondispAttention stores.
	/// </summary>
	public int						NoticeID { get; set; }


	private enum eRequest
	{
		DETAIL,
		MAX,
	};
	private enum eState
	{
		NONE,
		CONNECT,
		FAILED,
	};
	/// <summary>
	/// One entry per request. An empty dictionary reads as not connecting and successful.
	/// </summary>
	private Dictionary<eRequest, eState> m_eStateList = new Dictionary<eRequest, eState>();
	
	private bool isConnect { 
		get { 
			foreach (eState state in m_eStateList.Values)
			{
				if (state == eState.CONNECT)
				{
					return true;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// NONE and CONNECT both count as success; only FAILED makes this false.
	/// </summary>
	private bool isSuccess
	{
		get
		{
			foreach (eState state in m_eStateList.Values)
			{
				if (state == eState.FAILED)
				{
					return false;
				}
			}
			return true;
		}
	}
	
	private string			m_filePath = "";
	private WebViewObject	webViewObject = null;

	/// <summary>
	/// Both coroutines are kept so hiding can stop them, and the null checks stop a second copy
	/// from starting.
	/// </summary>
	private IEnumerator		m_DispWaitCor = null;
	private IEnumerator		m_UpdateCor = null;


	public System.Action OnNoticeEndAction = null;//お知らせシーンを終了し全部閉じて装備空リストまで飛ばす処理


	protected override void FinalizeScene()
	{
		Unload();


		SystemUtil.RunFullGC();
	}

	/// <summary>
	/// The order matters: assets load first, then the detail is fetched or its HTML written, then
	/// the UI is built; isInit releases DispWait only after all of this.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
		isInit = false;
		Load();
		while(!IsLoaded())
		{
			yield return null;
		}

		// If the popup prefab failed to load, the scene ends with nothing built.
		if (m_DetailUi.isError)
		{
			EndScene();
			yield break;
		}

		if (m_NoticeDetail == null)
		{
			RequestNoticeDetail(NoticeID);
			// The request callback moves the state off CONNECT, so this loop yields one frame at a
			// time until the response arrives.
			while (isConnect)
			{
				yield return null;
			}
			// A handled response sets NONE without filling m_NoticeDetail, so the detail is checked
			// for null as well.
			if (!isSuccess || m_NoticeDetail == null)
			{
				EndScene();
				yield break;
			}
		}
		else
		{
			// With a supplied detail no callback runs, so its HTML file is written here instead.
			LocalStorageHtml(m_NoticeDetail.html);
		}

		Init();
		InitPanel();
		InitTitle();

		isInit = true;
	}


	/// <summary>
	/// Showing raises the load priority of the three prefabs and starts DispWait once. Hiding stops
	/// both coroutines and clears them, so the next show starts over from DispWait.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible)
		{
			return;
		}
		m_visible = visible;

		if (visible)
		{
			ChangeLoadPriority(m_DetailUi);
			ChangeLoadPriority(m_PanelUi);
			ChangeLoadPriority(m_TitleUi);

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			if (m_UpdateCor != null)
			{
				CoroutineMng.Stop(m_UpdateCor);
				m_UpdateCor = null;
			}

			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			DispOffWait();
		}
	}
	/// <summary>
	/// Marks the notice as seen in newNotice (added with value true only if the key is absent),
	/// fades the scene, waits for isInit, then fills the panel and opens the window.
	/// </summary>
	private IEnumerator DispWait()
	{
		if(!SingletonMonoBehaviour<SessionMng>.instance.persistentData.newNotice.ContainsKey(this.NoticeID.ToString()))
		{
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.newNotice.Add(this.NoticeID.ToString(), true);
		}
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
		while (!isInit)
		{
			yield return null;
		}

		if (m_UpdateCor == null) {
			m_UpdateCor = UpdateNoticeDetail();
			CoroutineMng.Start(m_UpdateCor);
		}

		uiUtil.PlayAnim(mTrans, "open");
		uiUtil.SetActive(m_PanelUi, true);
		uiUtil.SetActive(m_TitleUi, true);
		
		if (webViewObject != null) 
		{
			// The file was written before isInit became true, so it exists by this point.
			webViewObject.LoadURL("file://"+m_filePath);
			webViewObject.SetVisibility(true);
		}
	}

	/// <summary>
	/// Undoes DispWait: hides the web view, plays the close animation, deactivates the popup and
	/// fades back in.
	/// </summary>
	private void DispOffWait()
	{
		if (webViewObject != null)
			webViewObject.SetVisibility(false);

		uiUtil.PlayAnim(mTrans, "close");
		uiUtil.SetActive(mTrans, false);

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_DetailUi);
	}
	
	/// <summary>
	/// Objects already loaded are kept. Sprites go through LoadSpriteAndAddList, so the ten
	/// category names plus the banner load as nine distinct sprites, because the normal icon
	/// repeats.
	/// </summary>
	private void Load()
	{
		if (m_DetailUi == null)
		{
			m_DetailUi = LoadObject("Notice_Popup_UI_2");
		}
		if (m_PanelUi == null)
		{
			m_PanelUi = LoadObject("Notice_List_Ui_2");
		}
		if (m_TitleUi == null)
		{
			m_TitleUi = LoadObject("Popup_Title_UI");
		}

		CategorySpr = new string[]
		{
			"tt_Notice_icon_important",
			"tt_Notice_icon_updata",
			"tt_Notice_icon_normal",
			"tt_Notice_icon_mainte",
			"tt_Notice_icon_normal",
			"tt_Notice_icon_canpaign",
			"tt_Notice_icon_Failure",
			"tt_Notice_icon_event",
			"tt_Notice_icon_notice",
			"tt_Notice_icon_normal"
		};

		for (int i = 0; i < CategorySpr.Length; i++)
		{
			LoadSpriteAndAddList(CategorySpr[i]);
		}

		LoadSpriteAndAddList(DefaultBanner);
	}

	/// <summary>
	/// The List_Frame texture is destroyed on its own before the panel object is destroyed; then
	/// the prefabs, the tracked sprites and the web view object are released.
	/// </summary>
	private void Unload()
	{
		if(m_PanelUi != null)
		{
			UITexture  listFrame = uiUtil.FindComponent<UITexture>(m_PanelUi.transform, "Offset/Panel_Set/List_Frame");
			if(listFrame != null)
			{
				SystemUtil.Destroy(listFrame.mainTexture, true);
				listFrame.mainTexture = null;
			}
		}
		DestroyObject(ref m_DetailUi);
		DestroyObject(ref m_PanelUi);
		DestroyObject(ref m_TitleUi);

		UnloadSprites(ref m_nguiSpriteList);
		if (m_eStateList != null)
		{
			m_eStateList.Clear();
			m_eStateList = null;
		}

		if (webViewObject != null)
		{
			SystemUtil.Destroy(webViewObject.gameObject, true);
			webViewObject = null;
		}
	}

	/// <summary>
	/// A prefab that was never requested (null) counts as loaded. Every tracked sprite must report
	/// loaded.
	/// </summary>
	private bool IsLoaded()
	{
		if (m_DetailUi != null &&
			!m_DetailUi.isLoaded)
		{
			return false;
		}
		if(m_PanelUi != null &&
			!m_PanelUi.isLoaded)
		{
			return false;
		}
		if(m_TitleUi != null &&
			!m_TitleUi.isLoaded)
		{
			return false;
		}

		if (m_nguiSpriteList != null)
		{
			for (int i = m_nguiSpriteList.Count - 1; i >= 0; i--)
			{
				if (!IsLoadedSprite(m_nguiSpriteList[i]))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Empty names are ignored, and a name already in the list is not loaded again; each sprite
	/// loads with priority 10.
	/// </summary>
	private void LoadSpriteAndAddList(string spritename)
	{
		if (string.IsNullOrEmpty(spritename)) {
			return;
		}

		if (m_nguiSpriteList == null)
			m_nguiSpriteList = new List<string>();
		if (!m_nguiSpriteList.Contains(spritename))
		{
			LoadSprite(spritename, 10);
			m_nguiSpriteList.Add(spritename);
		}
	}

	/// <summary>
	/// Creates the popup under this scene's object and keeps it inactive; DispWait shows it later.
	/// </summary>
	private void Init()
	{
		m_DetailUi.Instantiate(gameObject);
		Transform trans = mTrans = m_DetailUi.transform;

		uiUtil.SetActive(trans, false);

		// PICKUP shows the checkbox and hides Back. Other modes hide the checkbox, and only NORMAL
		// shows Back, so GACYA has Close alone.
		if (DispMode == eDispMode.PICKUP)
		{
			uiUtil.SetActive(trans, "Offset/Close_Button", true);
			uiUtil.SetActive(trans, "Offset/Button_Back", false);
			uiUtil.SetActive(trans, "Offset/Check01", true);
			uiUtil.SetActive(trans, "Offset/Check01/check_box/Mshop_check", false);
		}
		else
		{
			uiUtil.SetActive(trans, "Offset/Close_Button", true);
			uiUtil.SetActive(trans, "Offset/Button_Back", DispMode == eDispMode.NORMAL);
			uiUtil.SetActive(trans, "Offset/Check01", false);
			uiUtil.SetActive(trans, "Offset/Check01/check_box/Mshop_check", false);
		}

		FitWin(trans);
		InitWebView(trans);


		euiButton.AddTouchEvent(trans, "Offset/Button_Back", OnTouchBack);
		euiButton.AddTouchEvent(trans, "Offset/Check01/check_box", OnTouchCheckBox);

		if(DispMode == eDispMode.PICKUP)
		{
			euiButton.AddTouchEvent(trans, "Offset/Close_Button", OnTouchPickupClose);
		}
		else
		{
			euiButton.AddTouchEvent(trans, "Offset/Close_Button", OnTouchClose);
		}

		// The back key maps to Button_Back only in NORMAL mode with a notice list scene open;
		// otherwise it triggers Close.
		if ((DispMode == eDispMode.NORMAL) && (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNotice>() != null))
		{
			//前戻るボタン押した時
			euiButton.SetBackButton(trans, "Offset/Button_Back");
		}
		else
		{
			euiButton.SetBackButton(trans, "Offset/Close_Button");
		}

		euiButton.SetSE(trans, "Offset/Close_Button", "seBACK_MENU");

		uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close" });

		Transform backLabel = trans.FindChild("Offset/Button_Back/Back_Label");
		if (backLabel != null) {
			backLabel.localPosition = new Vector3(6f,20f);
			EarthUILabel label = backLabel.GetComponent<EarthUILabel>();
			if (label != null) {
				label.spacingY = 8;
				uiUtil.SetLabelFontSize(label, 20);
				uiUtil.SetLabelMsg(label, "SYS_NOTICE_BACK");
			}
		}
		uiUtil.SetLabelMsg(trans, "Offset/Close_Button/Close_Label", "SYS_CLOSE");
	}

	/// <summary>
	/// Fixed offsets and window heights for the popup layout.
	/// </summary>
	private void FitWin(Transform trans)
	{
		trans.localPosition   = new Vector3(0f, 40f);
		trans.FindChild("Offset/Button_Back").localPosition = new Vector3(-186f, -450f);
		trans.FindChild("Offset/Close_Button").localPosition = new Vector3(0f, -450f);
		trans.FindChild("Offset/Check01").localPosition = new Vector3(295f, -460f);
		EarthUISprite uiSpr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window/Window_1");
		if (uiSpr != null)
			uiSpr.SetDimensions(uiSpr.width, 1680);
		EarthUISprite uiSpr2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window/Window_2");
		if (uiSpr2 != null)
			uiSpr2.SetDimensions(uiSpr2.width, 1110);
		EarthUISprite uiSpr3 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window/Window_3");
		if (uiSpr3 != null)
			uiSpr3.SetDimensions(uiSpr3.width, 1510);

		trans.FindChild("Offset/Footer_Set").localPosition = new Vector3(0f, -405f);
	}

	/// <summary>
	/// The web view is created once, with margins from the Window_2 sprite bounds plus the padding
	/// vector passed to GetSize.
	/// </summary>
	private void InitWebView(Transform trans)
	{
		if (webViewObject == null)
		{
			webViewObject = trans.gameObject.AddComponent<WebViewObject>();
			webViewObject.Init();

			EarthUISprite window = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window/Window_2");
			Vector4 size = WebViewUtil.GetSize(window, new Vector4(10.0F, 80.0F, 10.0F, -55.0F), true);
			webViewObject.SetMargins((int)size.x, (int)size.y, (int)size.z, (int)size.w);
		}
	}

	/// <summary>
	/// The header panel sits at y 270 under the popup. Its touch, list button and new icon are
	/// turned off, and it stays inactive until its banner is ready.
	/// </summary>
	private void InitPanel()
	{
		m_PanelUi.Instantiate(mTrans.gameObject);
		Transform trans = m_PanelUi.transform;
		uiUtil.SetActive(trans, false);

		trans.localPosition = new Vector3(0f, 270f);

		euiButton.SetTouchEventEnable(trans, "Offset/Panel_Set", false, true);
		uiUtil.SetActive(trans, "Offset/Panel_Set/List_Button", false);
		uiUtil.SetActive(trans, "Offset/Panel_Set/Info_Icon/Icon_New", false);
	}

	private void InitTitle()
	{
		m_TitleUi.Instantiate(mTrans.gameObject);
		Transform trans = m_TitleUi.transform;
		uiUtil.SetActive(trans, false);

		trans.localPosition = new Vector3(0f, 408f);

		uiUtil.SetLabelMsg(trans, "Offset/Label", "SYS_NOTICE_DETAIL");
	}

	private IEnumerator UpdateNoticeDetail()
	{
		// For example, infoCategoryId 3 picks index 2, tt_Notice_icon_normal, and the label key
		// SYS_NOTICE_CATEGORY3.
		uiUtil.SetSprite(m_PanelUi.transform, "Offset/Panel_Set/Info_Icon/Category_ Frame", CategorySpr[m_NoticeDetail.infoCategoryId - 1]);
		uiUtil.SetLabelMsg(m_PanelUi.transform, "Offset/Panel_Set/Info_Icon/Category_Label", "SYS_NOTICE_CATEGORY" + m_NoticeDetail.infoCategoryId.ToString());
		// The text title shows only when there is no image; an image banner replaces it.
		if (string.IsNullOrEmpty(m_NoticeDetail.infoImg))
		{
			uiUtil.SetLabelMsg(m_PanelUi.transform, "Offset/Panel_Set/txt_Label", m_NoticeDetail.infoTitle);
			uiUtil.SetActive(m_PanelUi.transform, "Offset/Panel_Set/txt_Label", true);
		}
		else
		{
			uiUtil.SetActive(m_PanelUi.transform, "Offset/Panel_Set/txt_Label", false);
		}
		uiUtil.SetActive(m_PanelUi.transform, "Offset/Panel_Set/Info_Icon/num_Label", false);

		// startAt is parsed with DateTime.Parse and split into zero-padded tags y, m, d, h, i
		// (month 3 becomes 03) for the SYS_PRESENT_GET_TIME message.
		System.DateTime startDate = System.DateTime.Parse(m_NoticeDetail.startAt);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("y", startDate.Year.ToString("0000"), eMsgKind.DEFAULT);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", startDate.Month.ToString("00"), eMsgKind.DEFAULT);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("d", startDate.Day.ToString("00"), eMsgKind.DEFAULT);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h", startDate.Hour.ToString("00"), eMsgKind.DEFAULT);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("i", startDate.Minute.ToString("00"), eMsgKind.DEFAULT);
		uiUtil.SetLabelMsg(mTrans, "Offset/Day_Back/num_Label", "SYS_PRESENT_GET_TIME");

		Transform listFrame = m_PanelUi.transform.FindChild("Offset/Panel_Set/List_Frame");
		if(listFrame != null)
		{
			UITexture tex = listFrame.GetComponent<UITexture>();
			if(tex != null)
			{
				// With no image, a sprite object with the default banner takes the texture frame's
				// place, copying its transform, depth and size. The old frame is destroyed, and
				// the panel is activated one frame later.
				if(string.IsNullOrEmpty(m_NoticeDetail.infoImg))
				{
					Sprite spr = uiUtil.GetSprite(DefaultBanner);
					EarthUISprite uiSpr = uiUtil.CreateSpriteObject("List_Frame_2", listFrame.parent.gameObject, spr);
					Transform newListFrame = uiSpr.transform;
					newListFrame.localPosition = listFrame.localPosition;
					newListFrame.localRotation = listFrame.localRotation;
					newListFrame.localScale    = listFrame.localScale;
					uiSpr.depth     = tex.depth;
					uiUtil.SetSpriteSize(uiSpr, tex.width, tex.height);
					
					uiUtil.Destroy(listFrame);

					yield return new WaitForEndOfFrame();
					uiUtil.SetActive(m_PanelUi, true);
				}
				else
				{
					// With an image, the frame and its texture go to the download coroutine.
					CoroutineMng.Start(NoticePanel.DownLoadImage(listFrame, m_NoticeDetail, tex));
				}
			}
		}
	}

	/// <summary>
	/// Ignored while a request is running. Ends this scene, then closes the notice scene if one
	/// exists; otherwise runs OnNoticeEndAction.
	/// </summary>
	private void OnTouchClose(GameObject obj)
	{
		if (isConnect)
		{
			return;
		}

		EndScene();
		euiNotice notice = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNotice>();
		if (notice != null)
		{
			notice.EndScene();
		}
		else
		{
			if (OnNoticeEndAction != null)
			{
				OnNoticeEndAction();
			}
		}
	}

	/// <summary>
	/// Without a notice scene, the notice top screen reopens with the same end action. Otherwise
	/// the list, if present, refreshes its new markers.
	/// </summary>
	private void OnTouchBack(GameObject obj)
	{
		if (isConnect)
		{
			return;
		}

		EndScene();

		euiNotice notice = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNotice>();
		if(notice == null)
			NoticeTop.Disp(false, OnNoticeEndAction);
		else
		{
			euiNoticeList sceneList = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeList>();
			if(sceneList != null)
				sceneList.UpdateInfoNew();
		}
	}

	private void OnTouchPickupClose(GameObject obj)
	{
		if (isConnect)
		{
			return;
		}

		// チェックが入っていればピックアップ通知を消すように保存
		if (mTrans != null)
		{
			// The check mark's active state is the checkbox value that OnTouchCheckBox toggles.
			bool check = mTrans.FindChild("Offset/Check01/check_box/Mshop_check").gameObject.activeSelf;
			if (check)
			{
				// The current Unix time is stored under the notice ID, overwriting any earlier
				// entry, and the data is saved right away.
				string key = NoticeID.ToString();
				if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.nondispAttention.ContainsKey(key))
				{
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.nondispAttention[key] = EarthUtil.NowUnixTime();
				}
				else
				{
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.nondispAttention.Add(key, EarthUtil.NowUnixTime());
				}
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
			}
		}

		EndScene();

		if (OnNoticeEndAction != null)
		{
			OnNoticeEndAction();
		}
	}

	private void OnTouchCheckBox(GameObject obj)
	{ 
		// Toggles the check mark child; no other state holds the value.
		bool check = obj.transform.FindChild("Mshop_check").gameObject.activeSelf;
		uiUtil.SetActive(obj.transform, "Mshop_check", !check);
	}


	/// <summary>
	/// The state is set to CONNECT before the call so SceneMain waits. On success it returns to
	/// NONE. A handled response shows a dialog and leaves the detail null; any other success parses
	/// the detail and writes its HTML. Failure records FAILED.
	/// </summary>
	private void RequestNoticeDetail(int noticeId)
	{
		m_eStateList[eRequest.DETAIL] = eState.CONNECT;
		SessionMng.instance.InfoDetail((CommData data) =>
		{
			if (data.IsSuccess())
			{
				m_eStateList[eRequest.DETAIL] = eState.NONE;
				if (data.handling)
				{
					Earth.Dialog.Disp(data.response);
				}
				else
				{
					m_NoticeDetail = SessionUtil.JsonToInfoDetail(data);
					LocalStorageHtml(m_NoticeDetail.html);	
				}
			}
			else
			{
				m_eStateList[eRequest.DETAIL] = eState.FAILED;
			}
		}, noticeId);
	}

	private void LocalStorageHtml(string html)
	{
		// Always the same file name in the temporary cache; each call overwrites it, because
		// append is false.
		m_filePath = Path.Combine(Application.temporaryCachePath, "notice.html");
		using (StreamWriter sw = new StreamWriter(m_filePath, false))
		{
			sw.Write(html);
			sw.Flush();
			sw.Close();
		}
	}
}
