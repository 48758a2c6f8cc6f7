/*
 * Shows a maintenance dialog whose body is HTML shown in a web view, with a back button and an
 * optional official-site button. MaintenanceDialog.Disp starts the scene, writes the body to a
 * temp file through the bodyText setter, and calls Open. Open starts the UpdateDialog coroutine,
 * which loads "Maintenance_UI", waits for any running DispOff coroutine, and runs Init to build
 * buttons, animations and the web view before labelling the buttons. The "open" animation event
 * loads the temp file into the web view and enables touch. The "close" event runs Unload, which
 * destroys the UI and web view and then runs the stored close callback, or soft-resets the app if
 * there is none.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class euiMaintenanceDialog : euiScene
{
	private const string Path_BtnGoWeb		= "Offset/Btn_Info";
	private const string Path_BtnTitleBack	= "Offset/Btn_Titleback";

	public string bodyText {	// Appが認識できるHTML形式でテキストをセットしてください
		set {
			// Has no getter. Each assignment overwrites the same temp file and keeps only its path
			// for the open event.
			Earth.MaintenanceDialog.LocalStorageHtml(value, out bodyTextURL);
		}
	}
	private string bodyTextURL = string.Empty;

	private string	m_backBtnMsgId;

	public string backBtnMsgId {
		get {
			// A null or empty id falls back to the default title-back message.
			return (string.IsNullOrEmpty(m_backBtnMsgId) ? "APP_MAINTENANCE_BTN_TITLE_BACK" : m_backBtnMsgId);
		}
		set {
			m_backBtnMsgId = value;
		}
	}

	public void Load()
	{
		if( maintenanceUI == null )
		{
			maintenanceUI = LoadObjectInApp("Maintenance_UI");
			// Paired with Earth.Dialog.OnEnd in the callback branch of Unload.
			Earth.Dialog.OnStart();
		}
	}

	public void Init()
	{
		if( maintenanceUI != null && maintenanceUI.isEnable )
		{
			if( maintenanceUI.gameObject == null )
			{
				maintenanceUI.Instantiate( m_transform );
				maintenanceUI.transform.localScale = Vector3.one * uiUtil.screenScale;

				rootTrans = maintenanceUI.transform;
				// The web button is wired only when a site URL exists; UpdateDialog hides it
				// otherwise.
				if( SingletonMonoBehaviour<SessionMng>.instance.persistentData.urlOfficialSite != null ) euiButton.AddTouchEvent(rootTrans, Path_BtnGoWeb, OnTapGoWeb );
				euiButton.AddTouchEventOnce( rootTrans, Path_BtnTitleBack, OnTapBackTitle );
				euiButton.SetBackButton( rootTrans, Path_BtnTitleBack );

				uiUtil.InitAnim( rootTrans, new string[]{ "idle_out","open","close" } );
				uiUtil.RegisterAnimCallBack( rootTrans, OnAnimEvent );
			}

			// Called on every Init, but the component is added only once.
			InitWebView(rootTrans);

			// Touch stays off and the object inactive until shown; the open animation event
			// re-enables touch.
			TouchEnabled( false );
			uiUtil.SetActive( maintenanceUI, false );
		}
	}

	private System.Action onCloseUIAction;
	public void Open(){ Open(null); }
	public void Open( System.Action action )
	{
		// Consumed by Unload, which decides between running this callback and a soft reset.
		onCloseUIAction = action;
		StartUpdateDialog();
		Disp();
	}

	public void Unload()
	{
		StopUpdateDialog();
		if( maintenanceUI != null )
		{
			maintenanceUI.Unload();
			maintenanceUI = null;
		}
		if(webViewObject != null)
		{
			StaticComponentMng.instance.RemoveWebView(webViewObject);
			SystemUtil.Destroy(webViewObject.gameObject, true);
			webViewObject = null;
		}

		rootTrans = null;

		if( onCloseUIAction != null )
		{
			// Cleared before invoking, so a later Unload (FinalizeScene, SetActive(false) or the
			// close event) cannot run the same callback again.
			var action = onCloseUIAction;
			onCloseUIAction = null;
			action.Invoke();
			nguiMng.instance.FadeInDialog( this );
			Earth.Dialog.OnEnd();
		}
		else
		{
			EarthUtil.SoftResetImmediate();
		}
	}

	public bool IsLoaded()
	{
		if( maintenanceUI != null && !maintenanceUI.isLoaded )
		{
			return false;
		}
		return true;
	}
	
	public bool IsError()
	{
		if( maintenanceUI != null && maintenanceUI.isError )
		{
			return true;
		}
		return false;
	}

	void UpdateVisible()
	{
		bool visible = m_visible;
		// Animates only when the object's active state differs from the target, so repeated calls
		// do not replay open or close.
		if( maintenanceUI != null && maintenanceUI.gameObject != null && maintenanceUI.gameObject.activeSelf != visible )
		{
			// Touch is off during both animations; only the open event turns it back on.
			TouchEnabled(false);
			uiUtil.PlayAnim( rootTrans, (visible == true)? "open": "close" );
		}
	}

	void TouchEnabled( bool flag )
	{
		uiUtil.SetColliderEnabled( rootTrans, flag );
	}

	// 初期化処理開始.
	protected override IEnumerator SceneMain()
	{
		Load();
		yield break;
	}

	// 終了処理.
	override protected void FinalizeScene()
	{
		Unload();
	}

	// 表示状態の設定.
	protected override void SetVisible( bool visible )
	{
		if( m_visible != visible )
		{
			m_visible = visible;
			if( visible == true )
			{
				// Paired with FadeInDialog in Unload's callback branch.
				nguiMng.instance.FadeOutDialog(this);
			}
			else if(webViewObject != null)
			{
				// Hides the web view at once, before the close animation plays.
				webViewObject.SetVisibility(false);
			}

			UpdateVisible();
		}
	}

	// アクティブ状態の設定.
	protected override void SetActive( bool active )
	{
		if( active )
		{
			uiUtil.SetActive( maintenanceUI, true );
		}
		else
		{
			// Deactivation tears the dialog down completely rather than just hiding it.
			Unload();
		}
	}

	public override bool IsActive()
	{
		return (maintenanceUI != null);
	}

	void OnTapGoWeb( GameObject sender )
	{
		Application.OpenURL(SingletonMonoBehaviour<SessionMng>.instance.persistentData.urlOfficialSite);
	}

	void OnTapBackTitle( GameObject sender )
	{
		// Disabling touch blocks repeated taps while the close runs.
		TouchEnabled(false);
		DispOff();
	}
	
	void OnAnimEvent( GameObject sender, string tag )
	{
		if( tag == "close" )
		{
			Unload();
		}
		else
		{
			if( !string.IsNullOrEmpty(bodyTextURL) && webViewObject != null )
			{
				webViewObject.LoadURL("file://" + bodyTextURL);
				webViewObject.SetVisibility(true);
			}

			TouchEnabled( true );
		}
	}

	void StartUpdateDialog()
	{
		// Keeps at most one UpdateDialog coroutine running.
		if( m_update == null )
		{
			m_update = UpdateDialog();
			CoroutineMng.Start( m_update );
		}
	}
	
	void StopUpdateDialog()
	{
		if( m_update != null )
		{
			CoroutineMng.Stop( m_update );
			m_update = null;
		}
	}

	IEnumerator UpdateDialog()
	{
		Load();
		while( !IsLoaded() )
		{
			yield return null;
		}
		
		if( IsError() )
		{
			// Unload clears maintenanceUI, so setup below is skipped and the callback or soft
			// reset still runs.
			Unload();
		}

		// Waits until StaticComponentMng has no DispOff coroutine running before building the UI.
		while( StaticComponentMng.instance.IsRunningDispOffCoroutine() )
		{
			yield return null;
		}
		
		if( maintenanceUI != null )
		{
			Init();
			// Without an initialised nguiMng the labels keep their prefab font.
			Font font = (nguiMng.instance.isInit)? uiUtil.GetFont(eFontDynamic.Master): null;

			if( rootTrans != null )
			{
				Transform btn = rootTrans.FindChild(Path_BtnGoWeb);
				if( btn != null )
				{
					if( SingletonMonoBehaviour<SessionMng>.instance.persistentData.urlOfficialSite != null )
					{
						EarthUILabel label = EarthUIUtil.FindComponent<EarthUILabel>( btn, "Label" );
						if( label != null )
						{
							if( font != null ) uiUtil.SetLabelFont(label, font);
							uiUtil.SetLabelMsg( label, "APP_MAINTENANCE_BTN_GO_WEB" );
						}
						uiUtil.SetActive(btn, true);
					}
					else
					{
						uiUtil.SetActive(btn, false);
					}
				}
				btn = rootTrans.FindChild(Path_BtnTitleBack);
				if( btn != null )
				{
					EarthUILabel label = EarthUIUtil.FindComponent<EarthUILabel>( btn, "Label" );
					if( label != null )
					{
						if( font != null ) uiUtil.SetLabelFont(label, font);
						uiUtil.SetLabelMsg( label, backBtnMsgId );
					}
				}
			}
			UpdateVisible();
		}
		// Cleared so a later Open can start the coroutine again.
		m_update = null;

		yield break;
	}

	void InitWebView(Transform trans)
	{
		if(webViewObject == null)
		{
			webViewObject = trans.gameObject.AddComponent<WebViewObject>();
			
			webViewObject.Init();
			
			// The web view's margins come from the "Offset/Window_2" sprite with the given inset
			// vector; each component is truncated to int in x, y, z, w order.
			Vector4 size = WebViewUtil.GetSize(euiLayoutBase.FindComponent<EarthUISprite>( trans, "Offset/Window_2" ), new Vector4(7f, -58f, 7f, 70f));
			webViewObject.SetMargins((int)size.x, (int)size.y, (int)size.z, (int)size.w);
		}
	}

	private nguiObject	maintenanceUI;
	private Transform	rootTrans = null;

	private System.Collections.IEnumerator	m_update;
	private WebViewObject	webViewObject;
}

namespace Earth
{
	// メンテナンスUI.
	public static class MaintenanceDialog
	{
		public static void Disp(string bodyText)
		{
			Disp(bodyText, null, null);
		}
		
		public static void Disp(string bodyText, System.Action action)
		{
			Disp(bodyText, null, action);
		}

		public static void Disp(string bodyText, string backBtnMsgId, System.Action action)
		{
			euiMaintenanceDialog dialog = nguiMng.instance.StartMissingScene<euiMaintenanceDialog>();
			if( dialog != null )
			{
				// Set before Open so the HTML file exists by the time the open event loads it.
				dialog.bodyText = bodyText;
				dialog.backBtnMsgId = backBtnMsgId;
				dialog.Open( action );
			}
		}

		public static bool IsDisp()
		{
			// Returns false when nguiMng does not exist yet instead of touching its instance.
			euiMaintenanceDialog dialog = (nguiMng.IsInstance() == true)? nguiMng.instance.GetScene<euiMaintenanceDialog>(): null;
			return ((dialog != null)? dialog.IsActive(): false);
		}

		public static void DispOff()
		{
			euiMaintenanceDialog dialog = (nguiMng.IsInstance() == true)? nguiMng.instance.GetScene<euiMaintenanceDialog>(): null;
			if( dialog != null )
			{
				dialog.DispOff();
			}
		}


		/// <summary>
		/// Filled by DispAndSoftReset in immediate mode in place of showing the dialog.
		/// </summary>
		public static string bodyText = null;	// Appが認識できるHTML形式でテキストをセットしてください

		static public bool LocalStorageHtml(string html, out string path)
		{
			// Fixed file name, so each call replaces the previous body. The result is true
			// whenever the write succeeds; StreamWriter exceptions propagate to the caller.
			path = Path.Combine(Application.temporaryCachePath, "maintenance.html");
			
			using(StreamWriter w = new StreamWriter(path, false)) {
				w.Write(html);
				w.Flush();
				w.Close();
			}
			
			return true;
		}


		public static System.Collections.IEnumerator DispAndSoftReset(string bodyText, bool immediately)
		{
			// TitleSceneをロードしてSoundMngを遅延ロードする.
			if( Scene.IsInstance() )
			{
				// Activates the DB and sound manager objects; the loop below then waits for the
				// SoundMng instance.
				Scene.instance.ASSET_FLOW_OBJ_DB.SetActive( true );
				Scene.instance.ASSET_FLOW_OBJ_SOUNDMNG.SetActive( true );
			}

			while( SoundMng.IsInstance() == false ) yield return null;

			while( Earth.TitleUI.Caution.IsActive() ) yield return null;

			// メンテナンス表示中.
			if( immediately )
			{
				// 即時リセット.
				MaintenanceDialog.bodyText = bodyText;
			}
			else
			{
				bool isEnd = false;
				// Unload runs this callback after the dialog closes, which releases the wait loop.
				Earth.MaintenanceDialog.Disp(bodyText, ()=>{
					isEnd = true;
				});
				while( !isEnd )
				{
					yield return null;
				}
			}

			// Both modes end in a soft reset.
			EarthUtil.SoftResetImmediate();
			yield return null;
		}
	}
}
