/*
 * Shows a caution window built from the shared title UI asset, keeping only the Seq010 child under
 * Offset and destroying the others. SceneMain loads the asset and fills the heading and body
 * labels. It opens the window, waits while the open animation runs, holds the window for TimeMax
 * seconds of real time, then closes it. When the close animation ends, the scene ends;
 * FinalizeScene then unloads the asset and invokes onEnd. Caution.Open returns an existing scene
 * instead of creating a second one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.TitleUI;

public class euiTitleCaution : euiScene
{
	public Action onEnd;

	// 共通リソース
	private nguiObject titleUI;

	// タイトルUI
	private Transform titleUITrans;

	// 表示情報
	private bool isAnim;

	/// <summary>
	/// Seconds the window stays up after its open animation, counted with RealTime.deltaTime.
	/// </summary>
	private const float TimeMax = 3;

	// 使用するウィンドウID
	private readonly string[] UseSeqUINames = new string[]
	{
		"Seq010",
	};

	protected override IEnumerator SceneMain()
	{
		// Once initialised, a later run of SceneMain returns at once, so the UI is not
		// instantiated twice.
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
		// A child of Offset is activated and kept when its name is in UseSeqUINames; otherwise it
		// is destroyed. With one entry, only Seq010 survives.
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

		// 表示テキストの差し込み
		// 見出し
		uiUtil.SetLabelMsg( titleUITrans, "Offset/Seq010/Win/Label01", "APP_TITLE_CAUTION" );
		// 本文
		uiUtil.SetLabelMsg( titleUITrans, "Offset/Seq010/Win/Label02", "APP_TITLE_CAUTION_TEXT" );

		// The UI starts hidden with m_visible false, so a later SetVisible(true) is not skipped by
		// its same-value check.
		uiUtil.SetActive( titleUITrans, false );
		m_visible = false;

		isInit = true;
	
		// 開始
		Disp();
		
		// SetVisible sets isAnim and OnTitleUIAnimEndAction clears it. This loop waits for as long
		// as it is set.
		while ( isAnim ) {
			yield return null;
		}

		yield return null;

		float time = 0;
		// Example: at 60 frames per second, about 180 frames pass before DispOff is called.
		while ( time < TimeMax ) {
			yield return null;
			time += RealTime.deltaTime;
		}

		DispOff();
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
		isAnim = true;
		uiUtil.PlayAnim( titleUITrans, visible ? "open" : "close" );
		if ( !visible ) {
			uiUtil.SetColliderEnabled( m_transform, false );
		}
	}

	public override bool IsActive()
	{
		return true;
	}
	
	/// <summary>
	/// シーン終了時の処理
	/// </summary>
	protected override void FinalizeScene()
	{
		// 破棄
		UnloadObject( ref titleUI );
		
		// 終了時コールバック
		if ( onEnd != null ) {
			onEnd();
		}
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
		isAnim = false;

		// 閉じるアニメのみ処理を通す
		if ( tag != "close" ) {
			// Any animation end clears isAnim, but only the close animation ends the scene, which
			// leads to FinalizeScene and onEnd.
			return;
		}

		EndScene();
	}
}

namespace Earth.TitleUI
{
public static class Caution
{
	public static euiTitleCaution Open()
	{
		return Open( onEnd: null );
	}
	
	public static euiTitleCaution Open( Action onEnd )
	{
		// 生成済みを探す
		// * 同じインスタンスのシーンがあったら新規作成はしない
		// ** 隠すだけだとエラー時に放置状態になる可能性が高いので作り直す
		euiTitleCaution scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleCaution>();
		// onEnd is assigned only when a new scene is created. If one already exists, it is
		// returned and the passed callback is not stored.
		if ( scene == null ) {
			// シーンを生成
			scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTitleCaution>();
			scene.onEnd = onEnd;
			scene.StartScene();
		}
		return scene;
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	public static void Close()
	{
		// シーン取得
		var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitleCaution>();
		// Close does nothing when there is no scene or it is not displayed. Otherwise it only
		// hides the scene, which ends once its close animation finishes.
		if ( scene == null ) {
			return;
		}
		
		// 表示状態でないなら消さない
		if ( ! scene.IsDisp() ) {
			return;
		}
		
		// 隠すための処理
		scene.DispOff();
	}
	
	/// <summary>
	/// 起動中か
	/// </summary>
	public static bool IsActive()
	{
		return SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiTitleCaution>();
	}
}
}
