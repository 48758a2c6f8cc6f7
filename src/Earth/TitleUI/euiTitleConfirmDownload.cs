/*
 * Shows a download confirmation dialog from the shared title UI asset. It uses Seq012 with a
 * cancel button when cancelMsg is set, and Seq004 with a single button otherwise. SceneMain loads
 * the asset; Init keeps the chosen sequence, fills the labels and sizes the window to the main
 * label's height before placing the buttons and the file size block. The buttons store true or
 * false in euiSceneMng.dialogResult and hide the dialog. When the close animation ends, the scene
 * ends, and FinalizeScene passes dialogResult to onClose and clears the messages and info. Load
 * and Unload pair Earth.Dialog.OnStart with OnEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.TitleUI;

/// <summary>
/// 追加ダウンロード確認UI
/// </summary>
public class euiTitleConfirmDownload : euiScene
{
	/// <summary>
	/// These are set by ConfirmDownload.Open before StartScene. A null cancelMsg selects the
	/// single-button layout.
	/// </summary>
	public msgInfo mainMsg;
	public msgInfo okMsg;
	public msgInfo cancelMsg;
	public DownloadInfo info;
	public Action<bool> onClose;

	private nguiObject m_titleUI;

	private const string SeqNameOnlyNext = "Seq004";
	private const string SeqNameCancelable = "Seq012";

	/// <summary>
	/// Layout values in UI units: the window is WindowHeightMin plus the main label's height, and
	/// the label, buttons and info block are placed at these offsets from its top or bottom edge.
	/// </summary>
	private const float WindowHeightMin = 240f;
	private const float MainLabelOffsetY = -90;
	private const float ButtonOffsetY = 60;
	private const float InfoLabelOffsetY = 150;
	private const float InfoBackOffsetY = -10;

	protected override IEnumerator SceneMain()
	{
		isInit = false;

		m_transform.localScale = Vector3.one * uiUtil.screenScale;

		Load();

		// IsLoading is false when m_titleUI is null, so this loop exits at once and Init skips
		// instantiation.
		while( IsLoading() )
		{
			yield return null;
		}

		if( IsError() )
		{
			// On load error the scene ends at once and reports a negative result to the callback.
			SingletonMonoBehaviour<euiSceneMng>.instance.dialogResult = false;
			EndScene();
			yield break;
		}

		Init();
	}

	/// <summary>
	/// シーン終了時の処理
	/// </summary>
	protected override void FinalizeScene()
	{
		// onClose is nulled after the call, so this code runs it at most once. It receives
		// whatever dialogResult holds at this point, normally written by OnTouchOK, OnTouchCancel
		// or the load-error path.
		if ( onClose != null )
		{
			onClose( SingletonMonoBehaviour<euiSceneMng>.instance.dialogResult );
			onClose = null;
		}

		if(mainMsg != null)
		{
			mainMsg.Clear();
			mainMsg = null;
		}
		if(okMsg != null)
		{
			okMsg.Clear();
			okMsg = null;
		}
		if(cancelMsg != null)
		{
			cancelMsg.Clear();
			cancelMsg = null;
		}
		if(info != null)
		{
			info.Clear();
			info = null;
		}

		Unload();
	}

	private void Load()
	{
		// OnStart is called only when a load actually begins, and Unload calls OnEnd only for a
		// non-null m_titleUI, so the two calls stay paired.
		if (m_titleUI == null) {
			m_titleUI = LoadObject( "Title_UI_2" );

			Earth.Dialog.OnStart();
		}
	}

	private void Unload()
	{
		if (m_titleUI != null) {
			m_titleUI.Unload();
			m_titleUI = null;

			Earth.Dialog.OnEnd();
		}
	}

	private bool IsLoading()
	{
		return m_titleUI != null ? !m_titleUI.isLoaded : false;
	}

	private bool IsError()
	{
		return m_titleUI != null ? m_titleUI.isError : false;
	}

	private void Init()
	{
		// The transform null check keeps Init from instantiating twice; isInit and Disp at the end
		// still run either way.
		if ( m_titleUI != null && m_titleUI.transform == null ) {
			m_titleUI.Instantiate( m_transform );

			// キャンセルボタンの有無
			var isCancelable = cancelMsg != null;

			// シーケンス
			Transform mySeq = null;
			var offset = m_titleUI.transform.FindChild("Offset");
			if(offset != null)
			{
				var seqName = isCancelable ? SeqNameCancelable : SeqNameOnlyNext;
				// Every child other than the chosen sequence is destroyed. If no child matches,
				// mySeq stays null and all layout is skipped, but Init still reaches Disp.
				foreach ( Transform found in offset ) {
					if( found.name == seqName ) {
						uiUtil.SetActive( found, true );
						mySeq = found;
					}
					else
					{
						uiUtil.Destroy(found);
					}
				}
			}
			
			if(mySeq != null)
			{
				Vector3 pos = Vector3.zero;

				uiUtil.InitAnim( m_titleUI.transform, new string[]{ "open", "close", "idle_out" } );
				uiUtil.RegisterAnimCallBack( m_titleUI.transform, OnAnimEvent );

				// ラベル
				var labelName = isCancelable ? "Win_Attention/Label" : "Win_Attention/Label01";
				var mainLabel = mySeq.FindChild(labelName);
				float mainLabelWidth   = 0f;
				float mainLabelHeight  = 0f;
				if(mainLabel != null)
				{
					uiUtil.SetLabel( mainLabel, mainMsg );
					uiUtil.GetLabelSize( mainLabel, out mainLabelWidth, out mainLabelHeight );
				}
				else
				{
					mainLabelWidth  = 0;
					mainLabelHeight = 0;
				}

				// ウィンドウサイズ調整用
				float windowHeight = WindowHeightMin + mainLabelHeight;

				// Yesボタン
				var buttonName = isCancelable ? "Btn_Download" : "Btn_OK";
				var itemOkBtn = mySeq.FindChild(buttonName);
				if(itemOkBtn != null)
				{
					euiButton.AddTouchEventOnce( itemOkBtn, OnTouchOK );
					uiUtil.SetLabel(itemOkBtn, "Label", okMsg);
					pos = itemOkBtn.localPosition;
					// Buttons sit ButtonOffsetY above the window's bottom edge. Example: a main
					// label 120 high gives windowHeight 240 + 120 = 360, so y = -180 + 60 = -120.
					pos.y = -windowHeight/2 + ButtonOffsetY;
					itemOkBtn.localPosition = pos;
				}

				// Noボタン
				var itemCancelBtn = isCancelable ? mySeq.FindChild("Btn_Titleback") : null;
				if(itemCancelBtn != null)
				{
					euiButton.AddTouchEventOnce( itemCancelBtn, OnTouchCancel );
					euiButton.SetBackButton( itemCancelBtn );
					uiUtil.SetLabel(itemCancelBtn, "Label", cancelMsg);
					pos = itemCancelBtn.localPosition;
					pos.y = -windowHeight/2 + ButtonOffsetY;
					itemCancelBtn.localPosition = pos;
				}

				// ウィンドウ
				var win = mySeq.FindChild("Win_Attention");
				if(win != null)
				{
					win.localPosition = Vector3.zero;

					var winLocalScale = win.localScale;
					// A zero y scale would divide by zero, so all sizing below is skipped in that
					// case.
					if(winLocalScale.y != 0)
					{
						// The sprite height is in the window's local units, so the height is
						// divided by the window's y scale. Example: 360 at scale 0.5 becomes 720.
						windowHeight = windowHeight / winLocalScale.y;

						var winSprite = win.GetComponent<EarthUISprite>();
						if(winSprite != null )
						{
							winSprite.height = Mathf.RoundToInt(windowHeight);
						}

						if(mainLabel != null)
						{
							pos = mainLabel.localPosition;
							// Example at scale 1: windowHeight 360 puts the label at 180 - 90 =
							// 90, which is MainLabelOffsetY below the top edge.
							pos.y = windowHeight/2 + MainLabelOffsetY; // ラベルはウィンドウの別画像
							mainLabel.localPosition = pos;
						}

						// 情報表示
						var dlInfoParent = isCancelable ? mySeq : mySeq.FindChild("Win_Attention");
						// In the cancelable layout, the info block is a child of the sequence, not
						// of the window. windowHeight is therefore scaled back to sequence units
						// and the offsets are used unchanged. Otherwise the block sits under the
						// window and the offsets are divided by its y scale.
						if(dlInfoParent != null) 
						{
							if(isCancelable)
							{
								windowHeight = windowHeight * winLocalScale.y;
							}

							var labelOffsetY = isCancelable ? InfoLabelOffsetY : InfoLabelOffsetY / winLocalScale.y;
							var backOffsetY  = isCancelable ? InfoBackOffsetY :  InfoBackOffsetY / winLocalScale.y;

							// Example, cancelable with windowHeight 360: baseY = -180 + 150 = -30,
							// and Info_Back goes to -30 - 10 = -40.
							var baseY = -windowHeight/2 + labelOffsetY;

							var titleLabel = dlInfoParent.FindChild("Label06");
							if(titleLabel != null)
							{
								uiUtil.SetLabelMsg(titleLabel, "SYS_TITLE_FILESIZE");

								pos = titleLabel.localPosition;
								pos.y = baseY;
								titleLabel.localPosition = pos;
							}

							var valueLabel = dlInfoParent.FindChild("Label05");
							if(valueLabel != null)
							{
								pos = valueLabel.localPosition;
								pos.y = baseY;
								valueLabel.localPosition = pos;
							}

							var dataBack   = dlInfoParent.FindChild("Info_Back");
							if(dataBack != null)
							{
								pos = dataBack.localPosition;
								pos.y = baseY + backOffsetY;
								dataBack.localPosition = pos;
							}

							if(info != null)
							{
								// The size text goes into Label06/Label06_size1, and only when
								// both info and fileSize are non-null; otherwise that label keeps
								// the asset's text.
								if(info.fileSize != null)
								{
									uiUtil.SetLabel(dlInfoParent, "Label06/Label06_size1", info.fileSize);
								}
							}
						}
					}
				}
			}

			// The dialog is left hidden with m_visible false, so a later SetVisible(true) is not
			// skipped by its same-value check.
			uiUtil.SetActive( m_titleUI, false );
			m_visible = false;
		}

		isInit = true;
		Disp();
	}

	protected override void SetVisible(bool visible)
	{
		if ( m_visible != visible )
		{
			m_visible = visible;

			//フェードを指定し描画キューよりも下にある場合、黒フェードする
			int fade_renderqueue;
			float fade_alpha;
			// When showing over a partly opaque black fade whose render queue is at or above this
			// dialog's, the fade is moved to m_renderQueue - 1 with its alpha kept. Example:
			// dialog 3000, fade 3100 gives a fade at 2999, drawn before the dialog.
			if( m_visible
			&&	SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack()
			&&	SingletonMonoBehaviour<nguiMng>.instance.GetFadeRenderQueue( false, out fade_renderqueue )
			&&	SingletonMonoBehaviour<nguiMng>.instance.GetFadeAlpha( false, out fade_alpha )
			&&	m_renderQueue <= fade_renderqueue
			&&	0.0f < fade_alpha )
			{
				SingletonMonoBehaviour<nguiMng>.instance.FadeTo( false, m_renderQueue - 1, fade_alpha, 0.375f );
			}

			UpdateVisible();
		}
	}

	public override bool IsActive()
	{
		return m_titleUI != null;
	}

	/// <summary>
	/// 表示状態
	/// </summary>
	private void UpdateVisible()
	{
		// Open/Closeアニメに応じて切り替える
		// Update側で判定しているが、Disp/DispOffが適したタイミングで呼ばれない場合のことも考えて実施
		if ( isInit && m_titleUI != null && m_titleUI.transform != null ) {
			// A new animation plays only when the last one disagrees with m_visible, so repeated
			// calls do not restart a running animation. With no animation yet, the default case
			// plays one based on m_visible. Touch is then switched to match m_visible, so buttons
			// stop taking taps as soon as hiding starts.
			string anim = uiUtil.GetLastAnim( m_titleUI.transform );
			switch( anim )
			{
			case "open" :
				// 開く場合かつ開けるアニメ中であれば、パラメータの伝達のみ行う
				if ( !m_visible ) {
					uiUtil.PlayAnim( m_titleUI.transform, "close" );
				}
				break;
			case "close" :
			case "idle_out" :
				// 閉まりかつ閉じるアニメの終了後であれば、パラメータの伝達のみ行う
				if ( m_visible ) {
					uiUtil.PlayAnim( m_titleUI.transform, "open" );
				}
				break;
			default :
				// 初回起動時、現在のアニメを確認する前に呼ばれる場合がある
				uiUtil.PlayAnim( m_titleUI.transform, m_visible ? "open" : "close" );
				break;
			}
		
			// この時点でボタンの押下を制御しておく
			SetTouchable( m_visible );
		}
	}

	private void OnAnimEvent( GameObject obj, string t )
	{
		// Only the end of the close animation ends the scene, which leads to FinalizeScene and
		// onClose.
		if( t == "close" )
		{
			EndScene();
		}
	}

	/// <summary>
	/// 「次へ」押下コールバック
	/// </summary>
	private void OnTouchOK( GameObject obj )
	{
		SingletonMonoBehaviour<euiSceneMng>.instance.dialogResult = true;
		// 初回リソースDL開始、FA表示
		DispOff();
	}

	/// <summary>
	/// 「戻る」押下コールバック
	/// </summary>
	private void OnTouchCancel( GameObject obj )
	{
		SingletonMonoBehaviour<euiSceneMng>.instance.dialogResult = false;
		// FA停止、メッセージ再表示
		DispOff();
	}
	
	/// <summary>
	/// タッチイベント可否を切り替える
	/// </summary>
	public void SetTouchable( bool flag )
	{
		if( m_titleUI != null && m_titleUI.transform != null )
		{
			euiButton.SetTouchEventEnable( m_titleUI.transform, flag, true );
		}
	}
}

namespace Earth.TitleUI
{
public static class ConfirmDownload
{
	/// <summary>
	/// ダウンロード選択ダイアログ
	/// </summary>
	public static euiTitleConfirmDownload Open ( msgInfo mainMsg, msgInfo okMsg, msgInfo cancelMsg, DownloadInfo info, Action<bool> onClose )
	{
		// When Earth.Dialog.CheckTiming(false) fails, no scene is created and the caller gets
		// null; this code then never invokes onClose.
		if (Earth.Dialog.CheckTiming(false))
		{
			euiTitleConfirmDownload scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTitleConfirmDownload>();
			scene.mainMsg = mainMsg;
			scene.okMsg = okMsg;
			scene.cancelMsg = cancelMsg;
			scene.info = info;
			scene.onClose = onClose;
			scene.StartScene();
			return scene;
		}

		return null;
	}

	/// <summary>
	/// ダウンロード選択ダイアログ
	/// </summary>
	public static euiTitleConfirmDownload Open ( string msgId, bool cancelable, DownloadInfo info, Action<bool> onClose )
	{
		var mainMsg = new msgInfo( msgId );
		// cancelable chooses the button text and, through a non-null cancel message, the Seq012
		// layout.
		var btnOkMsg = new msgInfo( cancelable ? "SYS_DOWNLOAD" : "SYS_NEXT" );
		var btnCancelMsg = cancelable ? new msgInfo( "SYS_CANCEL" ) : null;

		return Open( mainMsg, btnOkMsg, btnCancelMsg, info, onClose );
	}

	public enum eKind
	{
		FullDL,
		CharaMake,
		Resume,
		NewData,
		Bridge,
	}

	/// <summary>
	/// ダウンロード選択ダイアログ
	/// </summary>
	public static euiTitleConfirmDownload Open ( eKind kind, Action<bool> onClose = null )
	{
		// Only FullDL uses the full download info and the cancelable dialog. Every other kind uses
		// update info and a single button.
		DownloadInfo info = (kind == eKind.FullDL) ? DownloadInfo.GetFullDownloadInfo() : DownloadInfo.GetUpdateInfo();
		switch( kind )
		{
		case eKind.FullDL:			return Open( "SYS_TITLE_CP_FULLDL", true, info, onClose );
		case eKind.CharaMake:		return Open( "SYS_TITLE_CP_CHARAMAME", false, info, onClose );
		case eKind.Resume:			return Open( "SYS_TITLE_CP_RESUME", false, info, onClose );
		case eKind.NewData:			return Open( "SYS_TITLE_CP_NEW_DATA", false, info, onClose );
		case eKind.Bridge:			return Open( "SYS_TITLE_CP_BRIDGE", false, info, onClose );
		default:
			return null;
		}
	}

	public static bool IsDisp()
	{
		euiTitleConfirmDownload scene = null;
		// IsInstance is checked first, so this returns false instead of touching nguiMng when no
		// instance exists.
		if (SingletonMonoBehaviour<nguiMng>.IsInstance())
		{
			scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleConfirmDownload>();
		}
		return (scene != null && scene.IsActive());
	}
}
}
