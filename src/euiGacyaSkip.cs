/*
 * Shows a single skip button. SceneMain loads the Skip_Button prefab, ends the scene if loading
 * fails, and otherwise builds the button hidden at (270, 480) before setting isInit.
 * SetVisible(true) starts DispWait, which reveals the button once isInit is set. Touching it
 * invokes OnGacyaSkipAction and ends the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiGacyaSkip : euiScene {
	#region important objects
	nguiObject		m_SkipUi;

	Transform		mTrans;

	public System.Action	OnGacyaSkipAction;

	IEnumerator		m_DispWaitCor = null;
	#endregion

	// 使用 public プロパティ
	public Transform cachedTransform { get { return mTrans; } }
	// 使用 public プロパティ

	#region override scene methods
	protected override void FinalizeScene() {
		Unload();
	}

	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		isInit = false;
		Load();
		if (!m_SkipUi.isLoaded) {
			yield return WaitLoadObject( m_SkipUi );
		}

		if (m_SkipUi.isError) {
			EndScene();
			yield break;
		}
		Init();

		isInit = true;
	}

	protected override void SetVisible(bool visible ) {
		// Same-state calls return here, so DispWait is never started twice.
		if( m_visible == visible )
		{
			return;
		}
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority(m_SkipUi);
			if (m_DispWaitCor == null) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		} else {
			if (m_DispWaitCor != null) {
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			DispOffWait();
		}
	}

	IEnumerator DispWait() {
		while( !isInit ){
			yield return null;
		}

		uiUtil.SetActive(mTrans, true);

		// Clearing this lets a later SetVisible(true) start a fresh DispWait.
		m_DispWaitCor = null;
	}

	void DispOffWait() {
		uiUtil.SetActive(mTrans, false);
	}

	/// <summary>
	/// Activity follows the loaded skip object instead of the base scene's own check.
	/// </summary>
	public override bool IsActive() {
		return uiUtil.IsActive(m_SkipUi);
	}
	#endregion override scene methods

	#region Load
	void Load() {
		if (m_SkipUi == null) {
			m_SkipUi = LoadObject( "Skip_Button" );
		}
	}

	void Unload() {
		DestroyObject(ref m_SkipUi);
	}
	#endregion

	#region Skip
	void Init() {
		m_SkipUi.Instantiate(gameObject);
		Transform trans = mTrans = m_SkipUi.transform;

		uiUtil.SetActive(trans, false);
		trans.localPosition = new Vector3(270, 480);

		// Touch is registered through AddTouchEventOnce, and the button is styled green with its
		// label set below.
		euiButton.AddTouchEventOnce(trans, "Offset/Btn", new EarthUIButton.TouchAction(OnTouchSkip));
		euiButton.Set(trans, "Offset/Btn", euiButton.eType.Green, true);

		uiUtil.SetLabelMsg(trans, "Offset/Btn/Label", "SYS_EVOLVE_EQUIP_07");
	}
	#endregion

	#region Delegate
	void OnTouchSkip(GameObject obj) {
		if( OnGacyaSkipAction != null ) {
			OnGacyaSkipAction();
		}
		// The callback runs before EndScene, so it executes while this scene is still alive.
		EndScene();
	}
	#endregion
}
