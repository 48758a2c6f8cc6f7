/*
 * Shows a connection error window from the shared title UI asset, keeping only Seq006 and its
 * single OK button. SceneMain loads and instantiates the asset, destroys the other sequences,
 * wires the button to hide the window and shows it. When the close animation ends, the scene ends,
 * and FinalizeScene calls OnCloseUIAction and then unloads the asset. ConnectError.Open creates
 * and starts the scene only when none exists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Earth;
using Earth.TitleUI;

public class euiTitleConnectError : euiScene
{
	public Action OnCloseUIAction;

	// 共通リソース
	private nguiObject titleUI;
	
	// タイトルUI
	private Transform titleUITrans;

	// 使用するウィンドウID
	private readonly string[] UseSeqUINames = new string[]
	{
		"Seq006",
	};

	protected override System.Collections.IEnumerator SceneMain()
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
		// UseSeqUINames holds only "Seq006", so every other child of Offset is destroyed.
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

		euiButton.AddTouchEvent( titleUITrans, "Offset/Seq006/Btn_OK", OnTapNext );
		
		// The window is left hidden with m_visible false, so a later SetVisible(true) is not
		// skipped by its same-value check.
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
			OnCloseUIAction();
		}
		
		// 破棄
		UnloadObject( ref titleUI );
	}

	private void OnTapNext( GameObject sender )
	{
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
public static class ConnectError
{
	public static euiTitleConnectError Open( Action onCloseAction )
	{
		// 生成済みを探す
		// * 同じインスタンスのシーンがあったら新規作成はしない
		// ** 隠すだけだとエラー時に放置状態になる可能性が高いので作り直す
		euiTitleConnectError scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleConnectError>();
		if ( scene == null ) {
			// シーンを生成
			scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTitleConnectError>();
			// The callback is stored only on creation. If a scene already exists, it is returned
			// and the passed callback is dropped.
			scene.OnCloseUIAction = onCloseAction;
			scene.StartScene();
		}
		return scene;
	}
}
}
