/*
 * Shows a re-download confirmation window from the shared title UI asset, keeping only Seq011
 * under Offset. SceneMain loads the asset, wires the download and back buttons, fills three labels
 * from the public message ids and shows the window. Either button records the choice in confirmYes
 * and hides the window. When the close animation ends, the scene ends, and FinalizeScene passes
 * confirmYes to OnCloseUIAction before unloading the asset. ConfirmRestore.Open returns an
 * existing scene rather than creating another.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Earth;
using Earth.TitleUI;

public class euiTitleConfirmRestore : euiScene
{
	// 共通リソース
	private nguiObject titleUI;
	
	// タイトルUI
	private Transform titleUITrans;

	// ウィンドウに入れるラベル
	[System.NonSerialized]
	public string	contentMsgId = "SYS_TITLE_REDL_TEXT";
	/// <summary>
	/// These ids are read once in SceneMain, and ConfirmRestore.Open sets none of them. The
	/// defaults apply unless the ids are changed before that runs.
	/// </summary>
	[System.NonSerialized]
	public string	btnYesMsgId = "SYS_DOWNLOAD";
	[System.NonSerialized]
	public string	btnNoMsgId = "SYS_BACK";

	// 使用するウィンドウID
	private readonly string[] UseSeqUINames = new string[]
	{
		"Seq011",
	};

	public Action<bool> OnCloseUIAction;

	/// <summary>
	/// This stays false unless the download button is tapped, so any other way of closing reports
	/// false.
	/// </summary>
	private bool	confirmYes;

	protected override IEnumerator SceneMain()
	{
		// Once initialised, a later run returns at once, so the UI is not instantiated twice.
		if ( isInit ) {
			yield break;
		}
		
		// 画面に合わせてスケール変更
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;		

		// 共通リソース		
		titleUI = LoadObject( "Title_UI_2" );
		if( titleUI.isLoaded == false ) {
			yield return WaitLoadObject( titleUI );
		}
		
		// On a load error the scene ends without being shown, and confirmYes is still false at
		// this point.
		if ( titleUI.isError ) {
			// コールバック
			EndScene();
			yield break;
		}
		
		// タイトルUIの作成		
		titleUITrans = titleUI.Instantiate( m_transform ).transform;
		
		// 一部のSeqだけ残して他は削除する
		
		// 子供をすべて取得
		// * existや、使用するものだけtrueにしておく
		Transform offsetRoot = titleUITrans.FindChild( "Offset" );
		foreach ( Transform offset in offsetRoot ) {
			if ( offset == null ) {
				continue;
			}
			
			// 使用するUIを探す
			bool isContinue = false;
			for ( int i = 0; i < UseSeqUINames.Length; ++i ) {
				if ( offset.name != UseSeqUINames[ i ] ) {
					continue;
				}
				
				isContinue = true;
				uiUtil.SetActive( offset, true );
				break;
			}
			
			// 使用している場合は削除しない
			if ( isContinue ) {
				continue;
			}
			
			// 使用しないUIを削除
			uiUtil.Destroy( offset );
		}
		
		// アニメーションの初期化
		uiUtil.InitAnim( titleUITrans, null, new string[]{ "idle_out", "open", "close" } );		
		
		// コールバック
		uiUtil.RegisterAnimCallBack( titleUITrans, OnTitleUIAnimEndAction );

		// The paths are fixed to Seq011, so they depend on that child surviving the filter loop
		// above.
		euiButton.AddTouchEvent( titleUITrans, "Offset/Seq011/Btn_Download", OnTapDownload );
		euiButton.AddTouchEvent( titleUITrans, "Offset/Seq011/Btn_Titleback", OnTapBack );
		euiButton.SetBackButton( titleUITrans, "Offset/Seq011/Btn_Titleback" );

		// 表示テキストの差し込み
		uiUtil.SetLabelMsg( titleUITrans, "Offset/Seq011/Win_Attention/Label", contentMsgId );
		uiUtil.SetLabelMsg( titleUITrans, "Offset/Seq011/Btn_Titleback/Label", btnNoMsgId );
		uiUtil.SetLabelMsg( titleUITrans, "Offset/Seq011/Btn_Download/Label", btnYesMsgId );
		
		uiUtil.SetActive( titleUITrans, false );
		m_visible = false;

		isInit = true;

		// 開始
		Disp();
	}
	// ================================
	// ビジュアル
	// ================================

	protected override void SetVisible(bool visible)
	{
		// 同じなら何もしない
		if (m_visible == visible)
		{
			return;
		}

		// データ変更
		m_visible = visible;

		// 表示更新
		// 非表示時に当たり判定を無効化して透過させる
		uiUtil.PlayAnim( titleUITrans, visible ? "open" : "close" );
		if ( !visible ) {
			uiUtil.SetColliderEnabled( m_transform, false );
		}
	}
	
	/// <summary>
	/// シーン終了時の処理
	/// </summary>
	protected override void FinalizeScene()
	{
		// 閉じたときに動作するコールバック
		if ( OnCloseUIAction != null ) {
			// The callback runs before the asset is released.
			OnCloseUIAction( confirmYes );
		}

		// 破棄
		UnloadObject( ref titleUI );
	}
	/// <summary>
	/// ボタンをタップした瞬間
	/// </summary>
	private void OnTapDownload( GameObject sender )
	{
		confirmYes = true;
		// 初回リソースDL開始、FA表示
		DispOff();
	}

	/// <summary>
	/// ボタンをタップした瞬間
	/// </summary>
	private void OnTapBack( GameObject sender )
	{
		confirmYes = false;
		// FA停止、メッセージ再表示
		DispOff();
	}

	/// <summary>
	/// タイトルUIアニメ終了
	/// </summary>
	private void OnTitleUIAnimEndAction( GameObject sender, string tag )
	{
		// 閉じるアニメのみ処理を通す
		if ( tag != "close" ) {
			return;
		}
		
		// 自身を削除
		EndScene();
	}
}

namespace Earth.TitleUI
{
public static class ConfirmRestore
{
	public static euiTitleConfirmRestore Open( Action<bool> onCloseAction )
	{
		// 生成済みを探す
		// * 同じインスタンスのシーンがあったら新規作成はしない
		// ** 隠すだけだとエラー時に放置状態になる可能性が高いので作り直す
		euiTitleConfirmRestore scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleConfirmRestore>();
		if ( scene == null ) {
			// シーンを生成
			scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTitleConfirmRestore>();
			// The callback is stored only when a scene is created. A call while one exists returns
			// that scene and drops the new callback.
			scene.OnCloseUIAction = onCloseAction;
			scene.StartScene();
		}
		return scene;
	}
}
}
