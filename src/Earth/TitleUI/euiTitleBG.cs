/*
 * Loads a background asset and a cloud effect asset, waits until both report loaded, and ends the
 * scene if either reports an error. Init then instantiates each one under this scene's transform,
 * scales it to the full screen and leaves it inactive, so only SetVisible makes them appear.
 * FinalizeScene calls Unload, which releases both assets and nulls the fields, so a later Load
 * starts from scratch. BG.Load starts the scene through nguiMng.StartMissingScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.TitleUI;

/// <summary>
/// タイトルのUIマスター
/// </summary>
public class euiTitleBG : euiScene
{
	// 手動処理用BG
	private nguiObject m_objBG;
	private nguiObject m_efCloud;

	protected override IEnumerator SceneMain()
	{
		isInit = false;

		// 読み込み開始
		Load();

		// 読み込み待ち
		while (!IsLoaded())
		{
			yield return null;
		}

		// エラー時は終了
		if (IsError())
		{
			EndScene();
			yield break;
		}

		// 初期化
		Init();
	}
	
	/// <summary>
	/// シーン終了時の処理
	/// </summary>
	protected override void FinalizeScene()
	{
		// 読み込みを解除しておく
		Unload();
	}

	private void Load()
	{
		// The null checks let Load be called more than once: a field that already holds an asset
		// is not loaded again.
		if ( m_objBG == null )
		{
			m_objBG = LoadObject( "Title_Bg" );
		}
		if ( m_efCloud == null )
		{
			m_efCloud = LoadObject( "ef_Title_Cloud" );
		}
	}

	private void Unload()
	{
		if ( m_objBG != null )
		{
			m_objBG.Unload();
			m_objBG = null;
		}	
		if ( m_efCloud != null )
		{
			m_efCloud.Unload();
			m_efCloud = null;
		}
	}

	/// <summary>
	/// A null field counts as loaded, so the wait loop in SceneMain cannot stall on an asset that
	/// was never requested.
	/// </summary>
	private bool IsLoaded()
	{
		// 未完了
		if ( m_objBG != null && !m_objBG.isLoaded )
		{
			return false;
		}
		if ( m_efCloud != null && !m_efCloud.isLoaded )
		{
			return false;
		}
		return true;
	}

	private bool IsError()
	{
		// エラー判定
		if ( m_objBG != null && m_objBG.isError )
		{
			return true;
		}
		if ( m_efCloud != null && m_efCloud.isError )
		{
			return true;
		}
		return false;
	}

	// ================================
	// ビジュアル
	// ================================

	protected override void SetVisible(bool visible)
	{
		// 同じなら何もしない
		if (m_visible == visible)
		{
			// Returning early skips redundant SetActive calls when the state does not change.
			return;
		}

		// データ変更
		m_visible = visible;

		// 表示更新
		uiUtil.SetActive( m_objBG, m_visible );
		uiUtil.SetActive( m_efCloud, m_visible );
	}
	
	public override bool IsActive()
	{
		return true;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		// 背景の作成
		// 画面に合わせて横に伸ばす
		Vector3 objScale = Vector3.one * uiUtil.GetFullScreenScaleAir();

		// 背景は読めているが実体が生成されて無いとき
		if (m_objBG != null && m_objBG.gameObject == null)
		{
			// The gameObject null check means each instance is created only once, even if Init
			// runs again. Each one starts inactive until SetVisible shows it.
			m_objBG.Instantiate(m_transform);
			m_objBG.transform.localScale = objScale;
			uiUtil.SetActive( m_objBG, false );
		}
		if ( m_efCloud != null && m_efCloud.gameObject == null)
		{
			m_efCloud.Instantiate(m_transform);
			// The cloud gets a render queue 50 above this scene's, so it is drawn after the
			// background.
			EffectUtil.SetRenderQueue( m_efCloud.transform, renderQueue + 50 );			
			EffectUtil.SetScale( m_efCloud.transform, objScale.x );
			uiUtil.SetActive( m_efCloud, false );
		}

		isInit = true;
	}
}

namespace Earth.TitleUI
{
public static class BG
{
	public static euiTitleBG Load()
	{
		return SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTitleBG>();
	}
}
}
