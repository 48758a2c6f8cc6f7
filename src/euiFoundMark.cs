/*
 * Loads the "Found_Mark" UI prefab, places it under this scene's object at m_position, shows it,
 * and ends the scene when the mark's animation callback fires. SceneMain scales the transform to
 * the screen scale, loads, waits for the load to finish, ends early on error, then runs Init and
 * sets isInit. Showing starts a coroutine that polls until isInit is true. Hiding stops that
 * coroutine and deactivates the mark. FinalizeScene unloads the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiFoundMark : euiScene
{
	private nguiObject m_foundMarkUi;
	private Transform mTrans;

	// 表示ウエイト用コルーチン
	private IEnumerator m_DispWaitCor = null;

	// 表示座標(ローカル座標)
	public Vector3 m_position = new Vector3( 0, 0 );

	public Transform cachedTransform { get { return mTrans; }}

	// 終了
	protected override void FinalizeScene() {
		Unload();
	}

	// メイン
	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );

		// Cleared before loading so that DispWait keeps polling until Init has finished.
		isInit = false;
		Load();

		if( !m_foundMarkUi.isLoaded ) {
			yield return WaitLoadObject( m_foundMarkUi );
		}

		// A failed load ends the scene before Init, so isInit stays false.
		if( m_foundMarkUi.isError ) {
			EndScene();
			yield break;
		}

		Init();
		isInit = true;
	}

	protected override void SetVisible( bool visible ) {
		if( m_visible == visible ) {
			return;
		}
		m_visible = visible;

		if ( visible ) {
			// ロードプライオリティ変更
			ChangeLoadPriority( m_foundMarkUi );

			// 表示待ち
			if( m_DispWaitCor == null ) {
				// Stored so that hiding can stop it. DispWait clears it itself once isInit is
				// true, which lets a later show start a new one.
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		}
		else {
			// 表示待ち終了
			if( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}

			// 表示無効化
			DispOffWait();
		}
	}

	/// <summary>表示待ち</summary>
	private IEnumerator DispWait()
	{
		while( !isInit )
		{
			yield return null;
		}

		// 処理終了
		m_DispWaitCor = null;
	}

	/// <summary>表示無効化</summary>
	private void DispOffWait()
	{
		// mTrans is only assigned in Init.
		uiUtil.SetActive( mTrans, false );
	}

	/// <summary>Uiが有効かどうか</summary>
	public override bool IsActive() {
		return uiUtil.IsActive( m_foundMarkUi );
	}

	/// <summary>ロード</summary>
	private void Load()
	{
		// The null check keeps an existing load instead of requesting a second one.
		if( m_foundMarkUi == null ) {
			m_foundMarkUi = LoadObject( "Found_Mark" );
		}
	}

	/// <summary>破棄</summary>
	private void Unload()
	{
		DestroyObject( ref m_foundMarkUi );
	}

	/// <summary>初期化</summary>
	private void Init()
	{
		m_foundMarkUi.Instantiate( gameObject );
		Transform tranSrc = mTrans = m_foundMarkUi.transform;

		// 表示座標(ローカル座標)
		tranSrc.localPosition = m_position;

		uiUtil.SetActive( tranSrc, true );
		// アニメーションコールバック登録
		uiUtil.RegisterAnimCallBack( tranSrc, AnimCallBack );
	}

	/// <summary>アニメーションのコールバック</summary>
	void AnimCallBack( GameObject obj, string anim )
	{
		// Any animation callback ends the scene, whatever the animation name.
		EndScene();
	}

}
