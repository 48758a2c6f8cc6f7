/*
 * Shows the terms screen from Title_UI_2 and records whether the player agrees. Legal.Load starts
 * the scene; SceneMain loads the asset, and Init keeps the Seq002 selection panel and the Seq003
 * web-view panel, wires their buttons, and creates a WebViewObject sized to the panel window. The
 * mode property switches between the selection panel and a web page showing the legal text or the
 * privacy policy. UpdateMode applies both the panel visibility and the page load. Agree and
 * disagree taps only set result; nothing in this class closes the scene.
 */
using UnityEngine;
using System.Collections;

namespace Earth.TitleUI {
    public static class Legal {
        // ------------------------------------------------------------------------
        // SystemUtil
        // ------------------------------------------------------------------------
        public static euiTitleLegal Load() {
            euiTitleLegal scene = nguiMng.instance.StartMissingScene<euiTitleLegal>();
            return scene;
        }
    }
}

public class euiTitleLegal : euiScene {
	//-----------------------------------------------------
	//	Parameter
	//-----------------------------------------------------
	private const string SeqSelect = "Seq002";
	private const string SeqWebView = "Seq003";

	/// <summary>
	/// BtnBack names the back button in both panels. On the selection panel that button records
	/// Disagree, and on the web-view panel it returns to Select.
	/// </summary>
	private const string BtnLegal = "Btn_Rule";
	private const string BtnPolicy = "Btn_privacy";
	private const string BtnAgree = "Btn_Agree";
	private const string BtnDisagree = "Btn_Back";
	private const string BtnBack = "Btn_Back";

    public enum eResult {
        None,
        Agree,
        Disagree
    }

	/// <summary>
	/// Starts as None and is changed only by the agree and disagree buttons; this class never
	/// resets it.
	/// </summary>
	public eResult result;

	/// <summary>
	/// Select shows Seq002. Legal and Privacy show Seq003, with the web view loading the matching
	/// page.
	/// </summary>
	private enum eMode {
		Select,
		Legal,
		Privacy
	}
	//-----------------------------------------------------
	//	Field
	//-----------------------------------------------------
	private nguiObject m_ui;
	private Transform m_seqSelect;
	private Transform m_seqWebView;
	private WebViewObject m_webView;
	private eMode m_mode;

	//-----------------------------------------------------
	//	Scene
	//-----------------------------------------------------
	override protected System.Collections.IEnumerator SceneMain()
	{
		// 初期化未了
		isInit = false;

		// 読み込み
		Load();

		// 読み込み待ち
		while (!IsLoaded()) {
			yield return null;
		}

		// 読み込んだら表示
		if(IsError()) {
			EndScene();
			yield break;
		}

		// 初期化
		Init();
	}

	override protected void FinalizeScene()
	{
		Unload();
	}
		
	//-----------------------------------------------------
	//	Load
	//-----------------------------------------------------
	public void Load()
	{
		if(m_ui == null) { m_ui = LoadObject("Title_UI_2"); }
	}

	public void Unload()
	{
		if(m_ui != null) { m_ui.Unload(); m_ui = null; }
		// The web view is a separately created GameObject, so it is destroyed explicitly along
		// with unloading the asset.
		DestroyWebView();
	}

	private void DestroyWebView()
	{
		if(m_webView != null) {
			SystemUtil.Destroy(m_webView.gameObject);
			m_webView = null;
		}
	}

	public bool IsLoaded()
	{
		// A null asset counts as loaded and as not failed.
		if(m_ui != null && !m_ui.isLoaded) { return false; }
		return true;
	}

	public bool IsError()
	{
		if(m_ui != null && m_ui.isError) { return true; }
		return false;
	}

	//-----------------------------------------------------
	//	表示
	//-----------------------------------------------------
	override protected void SetVisible(bool visible)
	{
		if(m_visible != visible) {
			m_visible = visible;
			UpdateVisible();
		}
	}

	public void UpdateVisible()
	{
		if(m_ui != null && m_ui.transform != null) {
			uiUtil.PlayAnim(m_ui.transform, m_visible ? "open" : "close");
		}
		// UpdateMode runs on every visibility change, so the web view follows the scene: it is
		// hidden along with it and reloads its page when shown again in a page mode.
		UpdateMode();
	}

	public override bool IsActive()
	{
		// Active here means the instantiated UI object is active, not that m_visible is set.
		if(uiUtil.IsActive(m_ui)) { return true; }
		return false;
	}

	//-----------------------------------------------------
	//	Init
	//-----------------------------------------------------
	private void Init()
	{
		// 親に追加
		if(m_ui != null) {
			if(m_ui.gameObject == null) {
				m_ui.Instantiate(m_transform);
				m_ui.transform.localScale = Vector3.one * uiUtil.screenScale;
				// アニメーション初期化
				Transform offset = m_ui.transform.FindChild("Offset");
				if(offset != null) {
					Transform seq;
					// Walks the children from the last index down, so destroying one does not
					// shift the indices still to be visited.
					for(int i=offset.childCount-1; 0<=i; --i) {
						seq = offset.GetChild(i);
						if(seq != null) {
							if(seq.name == SeqSelect) {
								m_seqSelect = seq;
								uiUtil.SetActive(seq, true);
							}
							else if(seq.name == SeqWebView) {
								m_seqWebView = seq;
								uiUtil.SetActive(seq, false);
							}
							else {
								// Every child of Offset other than Seq002 and Seq003 is destroyed.
								SystemUtil.Destroy(seq.gameObject);
							}
						}
					}
				}
				uiUtil.InitAnim(m_ui.transform, new string[] {"idle_out", "open", "close"} );
				uiUtil.RegisterAnimCallBack(m_ui.transform, OnAnimEvent);
				// アカウント作成画面
				if(m_seqSelect != null) {
					uiUtil.SetLabelMsg(m_seqSelect, "Win_Rule/Label01", "SYS_TITLE_LEGAL_TEXT");
					Transform btn;
					btn = m_seqSelect.FindChild(BtnLegal);
					if(btn != null) {
						uiUtil.SetLabelMsg(btn, "Label", "SYS_TITLE_LEGAL");
						euiButton.AddTouchEventOnce(btn, OnTouchLegal);
					}
					btn = m_seqSelect.FindChild(BtnPolicy);
					if(btn != null) {
						uiUtil.SetLabelMsg(btn, "Label", "SYS_TITLE_POLICY");
						euiButton.AddTouchEventOnce(btn, OnTouchPolicy);
					}
					btn = m_seqSelect.FindChild(BtnAgree);
					if(btn != null) { 
						uiUtil.SetLabelMsg(btn, "Label", "SYS_TITLE_LEGAL_AGREE");
						euiButton.AddTouchEventOnce(btn, OnTouchAgree);
					}
					btn = m_seqSelect.FindChild(BtnBack);
					if(btn != null) {
						uiUtil.SetLabelMsg(btn, "Label", "SYS_BACK");
						euiButton.AddTouchEventOnce(btn, OnTouchDisagree);
						euiButton.SetBackButton(btn);
					}
				}
				// WebView
				if(m_seqWebView != null) {
					Transform btn;
					btn = m_seqWebView.FindChild(BtnBack);
					if(btn != null) {
						uiUtil.SetLabelMsg(btn, "Label", "SYS_BACK");
						euiButton.AddTouchEventOnce(btn, OnTouchBack);
						euiButton.SetBackButton(btn);
					}
				}
			}
			// The UI is left inactive after Init, including when it had already been instantiated.
			uiUtil.SetActive(m_ui, false);
		}
		// WebViewObject
		InitWebView();
		isInit = true;
	}

	// WebViewを生成して、表示枠に合わせる
	void InitWebView(){
		if(m_webView == null) {
			GameObject webViewGameObject = new GameObject();
			// The web view object is parented under the Seq003 panel, which the loop above must
			// already have found.
			uiUtil.SetParent(webViewGameObject, m_seqWebView.gameObject);
			m_webView = webViewGameObject.AddComponent<WebViewObject>();
			m_webView.Init();
			// Margins come from the Window_2 sprite combined with the fixed padding vector, and
			// the int casts below truncate each component.
			Vector4 margin = WebViewUtil.GetSize(euiLayoutBase.FindComponent<EarthUISprite>(m_seqWebView, "Window_2"), new Vector4(2f, 5f, 2f, 30f), true);
			m_webView.SetMargins((int) margin.x, (int) margin.y, (int) margin.z, (int) margin.w);
		}
	}

	//-----------------------------------------------------
	//	モード
	//-----------------------------------------------------
	private eMode mode {
		get { return m_mode; }
		set {
			// Assigning the current mode is ignored; only a change reruns UpdateMode.
			if(m_mode != value) {
				m_mode = value;
				UpdateMode();
			}
		}
	}

	private void UpdateMode()
	{
		if(m_seqSelect != null) {
			uiUtil.SetActive(m_seqSelect, m_mode == eMode.Select);
		}
		if(m_seqWebView != null) {
			uiUtil.SetActive(m_seqWebView, m_mode != eMode.Select);
			// テキスト替え
			switch(m_mode) {
			case eMode.Legal:
				uiUtil.SetLabelMsg(m_seqWebView, "Img_Title/Label", "SYS_TITLE_LEGAL");
				break;
			case eMode.Privacy:
				uiUtil.SetLabelMsg(m_seqWebView, "Img_Title/Label", "SYS_TITLE_POLICY");
				break;
			}
		}
		// ページ表示
		if(m_webView != null) {
			switch(m_mode) {
			case eMode.Select:
				// Returning to Select destroys and recreates the web view, which discards the
				// loaded page, so the next page opens in a fresh view.
				DestroyWebView();
				InitWebView();
				break;
			case eMode.Legal:
				// The page loads only while the scene is visible. When the scene is hidden the
				// view is just hidden, and the page loads on a later UpdateVisible.
				m_webView.SetVisibility(m_visible);
				if(m_visible) {
					m_webView.LoadURL(Earth.URL.Legal);
				}
				break;
			case eMode.Privacy:
				m_webView.SetVisibility(m_visible);
				if(m_visible) {
					m_webView.LoadURL(Earth.URL.Privacy);
				}
				break;
			}
		}
	}

	// アニメーション終了時にに隠す
	private void OnAnimEvent(GameObject obj, string t)
	{
		if(t == "close") {
			uiUtil.SetActive(obj, false);
		}
	}

	//-----------------------------------------------------
	//	タッチイベント
	//-----------------------------------------------------
	// 利用規約
	private void OnTouchLegal(GameObject obj)
	{
		mode = eMode.Legal;
	}
	// プライバシーポリシー
	private void OnTouchPolicy(GameObject obj)
	{
		mode = eMode.Privacy;
	}
	// 同意
	private void OnTouchAgree(GameObject obj)
	{
        result = eResult.Agree;
	}
	// 同意しない
	private void OnTouchDisagree(GameObject obj)
	{
        // Like Agree, this only records the choice; the panels and the scene stay as they are.
        result = eResult.Disagree;
	}
	// 戻る
	private void OnTouchBack(GameObject obj)
	{
		mode = eMode.Select;
	}
	}
