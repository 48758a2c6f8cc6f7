/*
 * Shows the dungeon room detail window and opens a euiDungeonRoomDetailList scene on top of it for
 * the same room. SceneMain loads "Dungeon_Dtl_Window", and Init instantiates, positions and wires
 * it; isInit marks the end of that. SetVisible(true) starts DispWait, which calls FadeOut, waits
 * for isInit, plays "open" and starts the list scene. SetVisible(false) stops a pending DispWait,
 * ends the list scene, plays "close", hides the window and calls FadeIn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダンジョン部屋詳細
/// </summary>
public class euiDungeonRoomDetail : euiScene
{
	private nguiObject m_DetailUi = null;
	private Transform mTrans = null;

	IEnumerator m_DispWaitCor = null;

	public Transform cachedTransform
	{
		get { return mTrans; }
	}

	public commRoomInfo RoomInfo { get; set; }

	protected override void FinalizeScene()
	{
		Unload();
	}

	protected override IEnumerator SceneMain()
	{

        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		isInit = false;

		Load();

		if (!m_DetailUi.isLoaded) {
			yield return WaitLoadObject(m_DetailUi);
		}

		if (m_DetailUi.isError) {
			EndScene();
			yield break;
		}

		Init();

		isInit = true;
	}

	protected override void SetVisible(bool visible)
	{

		if (m_visible == visible) {
			return;
		}

		m_visible = visible;

		if (visible) {

			ChangeLoadPriority(m_DetailUi);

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

	IEnumerator DispWait()
	{

		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

		while (!isInit) {
			yield return null;
		}

		uiUtil.PlayAnim(mTrans, "open");

		var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiDungeonRoomDetailList>();
		if (scene != null) {
			// RoomInfo is handed over before StartScene because the list scene's Load reads
			// RoomInfo.character.
			scene.RoomInfo = RoomInfo;
			scene.StartScene();

			scene.Disp();
		}

		m_DispWaitCor = null;
	}

	void DispOffWait()
	{

		// The list scene started in DispWait is ended here so it is not left open after this
		// window closes.
		var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonRoomDetailList>();
		if (scene != null) {
			scene.EndScene();
		}

		uiUtil.PlayAnim(mTrans, "close");
		uiUtil.SetActive(m_DetailUi, false);

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_DetailUi);
	}

	#region privates

	/// <summary>
	/// 読み込み
	/// </summary>
	private void Load()
	{

		if (m_DetailUi == null) {
			m_DetailUi = LoadObject("Dungeon_Dtl_Window");
		}

	}

	/// <summary>
	/// 解放
	/// </summary>
	private void Unload()
	{
		DestroyObject(ref m_DetailUi);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		m_DetailUi.Instantiate(gameObject);

		Transform trans = mTrans = m_DetailUi.transform;

		uiUtil.SetActive(trans, false);

		FitWin(trans);

		var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeon>();
		// Without a euiDungeon scene the close button gets no touch handler and is not made the
		// back button.
		if (scene !=  null) {
			euiButton.AddTouchEventOnce(trans, "Offset/Window_out/Close_Button", scene.OnTouchBack);
            euiButton.SetBackButton(trans, "Offset/Window_out/Close_Button");
		}

		uiUtil.SetActive(trans, "Offset/Head_Paper", false);
		uiUtil.SetActive(trans, "Offset/Head_set", true);

		uiUtil.InitAnim(trans, new string[]{ "idle_out", "open", "close" });
	}

	// ボタン配置の都合上、下にそろえるために位置と高さを調整する
	private void FitWin(Transform trans)
	{
		// Anchors the window at y 430 and stretches its frame to a height of 1440 while keeping
		// its width.
		trans.localPosition = new Vector3(0f, 430f);


		EarthUISprite window = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window_out");

		if (window != null) {
			window.SetDimensions(window.width, 1440);
		}
	}

	#endregion
	
}
