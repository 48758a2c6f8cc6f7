/*
 * Scene that shows a web page between an optional title bar and a back button. SceneMain pauses
 * the title BGM, fades out, loads the page prefab and the title prefab if one is needed, and
 * scales and places both using the screen scale. It then adds a hidden WebViewObject whose margins
 * leave room for the two bars. Showing plays the "open" animation, whose event makes the web view
 * visible and loads the URL. Hiding plays "close", whose event ends the scene. FinalizeScene
 * resumes the BGM, calls onCloseUIAction and destroys the web view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Full screen web view.
/// フルスクリーンWEBVIEW表示UI
/// </summary>
public class euiFullScreenWebView : euiScene
{
	// タイトル高さ
	private const float TitleHeight = 92f;
	// back ボタン幅
	private const float ButtonWidth = 144f;
	// back ボタン高さ
	private const float ButtonHeight = 72f;

	// 描画制御用プロパティ
	public Earth.WebViewUI.FullScreen.Property property;

	private nguiObject pageUI;
	private nguiObject titleUI;

	// URLを描画する対象のオブジェクト
	private WebViewObject webView;

	private Transform pageUIRootTrans;
	private Transform titleUIRootTrans;

	private BoxCollider backBtnCollider;

	protected override IEnumerator SceneMain()
	{
		// Guards against running setup twice on an already initialised scene.
		if( isInit == true ){ yield break; }

		// タイトルBGMストップ
		SingletonMonoBehaviour<SoundMng>.instance.PauseTitleBGM();
		nguiMng.instance.FadeOut( this, 1f, 0.375f );

		// データロード
		pageUI = LoadObjectInApp("Page_UI");
		if (property.HasTitle())
		{
			// 指定されている場合ロード
			titleUI = LoadObjectInApp("Popup_Title_UI");
		}

		if (pageUI.isLoaded == false)
		{
			yield return WaitLoadObject(pageUI);
		}
		if (titleUI != null && titleUI.isLoaded == false)
		{
			yield return WaitLoadObject(titleUI);
		}
		// If either prefab fails to load, the scene ends before anything is instantiated.
		if (pageUI.isError == true)
		{
			// ロードエラーの場合シーンを終わる
			EndScene();
			yield break;
		}
		if (titleUI != null && titleUI.isError == true)
		{
			// ロードエラーの場合シーンを終わる
			EndScene();
			yield break;
		}

		pageUIRootTrans = pageUI.Instantiate(m_transform).transform;

		// Layout : left bottom
		float scale = euiLayoutBase.screenScale;

		// WEB画面の閉じるボタン
		Transform btn = pageUIRootTrans.FindChild("Offset/Window/Btn_Back");
		// トランスフォーム更新 
		btn.localScale = Vector3.one * scale;
		// The button's centre sits ButtonHeight (72) in from the left edge and half that up from
		// the bottom, scaled. With scale 1 that is (72, 36) from the bottom-left, so the left half
		// of the 144-wide button touches the screen edge.
		btn.localPosition = new Vector3(ButtonHeight, ButtonHeight / 2f ) * scale + new Vector3(uiUtil.screenLeft, uiUtil.screenBottom);

		// label 設定
		property.SetBackButtonLabel(btn, "Label");

		// イベントトラッキング
		euiButton.AddTouchEventOnce(btn, OnTouchBackButton);
		// 戻るボタン設定
		euiButton.SetBackButton(btn);
		// コライダー取得
		backBtnCollider = euiLayoutBase.FindComponent<BoxCollider>(btn, null);
		
		// ワールド枠を画面あわせサイズに
		var window = uiUtil.FindComponent<EarthUIWidget>(pageUIRootTrans, "Offset/Window/Window_1");
		// The window widget is sized to twice the screen's pixel width and height.
		window.width = Screen.width * 2;
		window.height = Screen.height * 2;
		
		if (titleUI != null)
		{
			titleUIRootTrans = titleUI.Instantiate(m_transform).transform;
			// トランスフォーム更新
			titleUIRootTrans.localScale = Vector3.one * scale;
			// With scale 1, the title centre sits 46 units below the top of the screen, half of
			// TitleHeight.
			titleUIRootTrans.localPosition = new Vector3(0, uiUtil.screenTop) + new Vector3(0, -TitleHeight / 2f) * scale;
			// 初期化
			uiUtil.InitAnim(titleUIRootTrans, null, new string[] { "open", "close", "idle_out" });

			// タイトルメッセージを指定
			uiUtil.SetLabelMsg(titleUIRootTrans, "Offset/Label", property.titleMsgId);
		}

		// WEBVIEW
		webView = NGUITools.AddMissingComponent<WebViewObject>(gameObject);
		webView.Init(null, ErrorCB);

		// The margins are truncated to whole pixels. With scale 1.5, top is 138 when a title is
		// shown (otherwise 0) and bottom is 108, so page content stays clear of the bars.
		int top = property.HasTitle() ? (int)(TitleHeight * scale) : 0;
		int bottom = (int)(ButtonHeight * scale);
		webView.SetMargins(
			0
			, top
			, 0
			, bottom);
		// The web view stays hidden until the "open" animation event.
		webView.SetVisibility(false);

		// 初期化
		uiUtil.InitAnim(pageUIRootTrans, null, new string[] { "open", "close", "idle_out" });
		// タイミング設定
		uiUtil.RegisterAnimCallBack(pageUIRootTrans, OnAnimEvent);


		// The page starts inactive; Disp is left to bring it in.
		uiUtil.SetActive(pageUIRootTrans, false);

		isInit = true;

		Disp();
	}


	protected override void SetVisible(bool visible)
	{
		// Repeated calls with the same state do nothing, so each animation plays once per change.
		if (m_visible == visible) { return; }
		m_visible = visible;
		
		string animName = visible ? "open" : "close";
		uiUtil.PlayAnim(pageUIRootTrans, animName);
		if (titleUIRootTrans != null)
		{
			uiUtil.PlayAnim(titleUIRootTrans, animName);
		}

		if( !visible )
		{
			nguiMng.instance.FadeIn( this, 0.375f );

			// The web view is hidden at once rather than waiting for the "close" event that ends
			// the scene.
			if (webView != null) webView.SetVisibility(false);
		}
	}


	protected override void FinalizeScene()
	{
		// タイトルBGM開始
		SingletonMonoBehaviour<SoundMng>.instance.ResumeTitleBGM();
		// 閉じられたイベント通知
		if (property.onCloseUIAction != null)
		{
			// The close callback runs before the web view is destroyed and the page resource is
			// unloaded.
			property.onCloseUIAction();
		}

		if (webView != null)
		{
			webView.SetVisibility(false);
			Destroy(webView);
			webView = null;
		}
		
		// リソースも削除
		UnloadObject(ref pageUI);
	}



	private void OnAnimEvent(GameObject sender, string tag)
	{
		if (tag == "open")
		{
			if (webView != null)
			{
				webView.SetVisibility(true);
				
				// Posts the form data when any is given, otherwise does a plain load.
				if (property.postData != null)
				{
					webView.LoadURL(property.url, property.postData); 
				}
				else
				{
					webView.LoadURL(property.url); 
				}
				
			}
		}
		if (tag == "close")
		{
			// The scene therefore ends only after the close animation reaches its event.
			EndScene();
		}
	}


	/// <summary>
	/// WEBVIEW Backボタンの有効無効
	/// </summary>
	public void SetBackBtnEnable(bool enable)
	{
		// The collider is null until SceneMain has located the button.
		if (backBtnCollider != null) { backBtnCollider.enabled = enable; }
	}


	private void OnTouchBackButton(GameObject sender)
	{
		DispOff();
	}
	
	
	private void ErrorCB(object obj)
	{
		// Errors that arrive after FinalizeScene has destroyed the web view are ignored.
		if (webView!= null)
		{
			OnTouchBackButton(null);
		}
	}



	private void Update()
	{
		// Checked every frame: on the title screen, an empty session id is passed to the web
		// view's error callback.
		if( SingletonMonoBehaviour<euiSceneMng>.instance.isTitle == true )
		{
			if( string.IsNullOrEmpty( SingletonMonoBehaviour<SessionMng>.instance.persistentData.sessionId ) == true )
			{
				if (webView!= null)
				{
					webView.ErrorCallBack();
				}
			}
		}
	}
}
