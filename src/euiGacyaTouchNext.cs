/*
 * Shows the "touch next" prompt. SceneMain loads the prefab and Init builds it hidden at height
 * m_PosY, sets its label and turns the label's collider on or off. When the scene becomes visible,
 * DispWait shows the prompt once init has finished; hiding the scene stops that wait and
 * deactivates the prompt.
 */
using System.Collections;
using UnityEngine;

public class euiGacyaTouchNext : euiScene {
	private nguiObject m_TouchUi;
	private Transform  mTrans;

	private IEnumerator m_DispWaitCor = null;

	/// <summary>
	/// These are read only in Init, so they must be set before SceneMain finishes to have any
	/// effect.
	/// </summary>
	public float m_PosY = -400f;
	public bool m_ColEnable = true;

	public Transform cachedTransform { get { return mTrans; } }

		
//========================================================================
//
//共通処理系
//
//========================================================================
	protected override void FinalizeScene() {

		Unload();
	}

	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		isInit = false;

		Load();
		if( !m_TouchUi.isLoaded ) { yield return WaitLoadObject( m_TouchUi ); }
		if( m_TouchUi.isError ) {
			EndScene();
			yield break;
		}

		Init();

		isInit = true;
	}

	protected override void SetVisible( bool visible ) {
		if( m_visible == visible ) { return; }
		m_visible = visible;

		if( visible ) {
			this.ChangeLoadPriority( m_TouchUi );
			if( m_DispWaitCor == null ) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			// A pending show is stopped first, so it cannot reactivate the prompt after it has
			// been hidden.
			if( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			DispOffWait();
		}
	}

	private IEnumerator DispWait() {
		while( !isInit ) { yield return null; }

		uiUtil.SetActive( mTrans, true );

		m_DispWaitCor = null;
	}
	private void DispOffWait() {
		uiUtil.SetActive( mTrans, false );
	}

	public override bool IsActive() {
		return uiUtil.IsActive( m_TouchUi );
	}

	private void Load() {
		if( m_TouchUi == null ) {
			m_TouchUi = LoadObject( "Shop_Chest_Touch" );
		}
	}
	private void Unload() {
		DestroyObject( ref m_TouchUi );
	}

	private void Init() {
		m_TouchUi.Instantiate( gameObject );

		Transform tr = mTrans = m_TouchUi.transform;

		uiUtil.SetActive( tr, false );

		tr.localPosition = new Vector3( 0f, m_PosY );
		uiUtil.SetLabelMsg( tr, "Offset/Scale_Offset/Label", "SYS_GACHA_TOUCH_NEXT" );
		uiUtil.SetColliderEnabled( tr, "Offset/Scale_Offset/Label", m_ColEnable );
	}
}
