/// <summary>
/// euiCharaMakeZoom
/// </summary>
using System.Collections;
using UnityEngine;

/// <summary>
/// Drives the zoom bar and touch rotation of the character model: SceneMain loads "Zoom_Bar", adds
/// a large box collider and a PointingMng for finger input, and places the bar on the right edge.
/// While the bar is shown, two per-frame coroutines run: ZoomUpdate keeps the slider and the stored
/// ratio in step, and AvatarZoomUpdate applies held plus/minus buttons and finger drags to
/// AvatarMng. Separate ratios are kept for the parts steps (PARTS_HAIR to PARTS_ONEPOINT) and for
/// the other steps, and UpdateZoomRatio clamps both to 0..1.
/// </summary>
public class euiCharaMakeZoom : euiScene
{
	public euiCharaMake                        m_parent;                                // 親クラス取得用.
	public int                                 m_pri = 60;                              // 優先度.

	/// <summary>
	/// Zoom ratio used outside the parts steps; SwitchZoomNomal and SwitchZoomName read it.
	/// </summary>
	public float                               m_zoomRatio;                             // カメラ倍率記録用.
	/// <summary>
	/// Zoom ratio used during the parts steps; SwitchZoomParts sets it to 0.7.
	/// </summary>
	private float m_zoomRatio_Parts = 1.0f;

	// コンポーネント辺り.
	private nguiObject                         m_win;
	private BoxCollider                        m_col;
	private UISlider                           m_slider;
	private bool                               m_isCharaOn = false; // キャラの回転時のタッチ判定フラグ.
	/// <summary>
	/// Set on release so that AvatarZoomUpdate applies m_lastMove once more on the next frame.
	/// </summary>
	bool m_isCharaRelease = false;

	// 入力系.
	private bool                               m_isPlusOn = false;
	private bool                               m_isMinusOn = false;

	// マルチタッチ用.
	private PointingMng                        m_pointingMng;
	private PointingMng.InputData              m_input;

	// コルーチン用.
	IEnumerator                                WaitVisibleCol;
	IEnumerator                                ZoomUpdateCol;
	IEnumerator                                AvatarZoomUpdateCol;

	/// <summary>
	/// Rotation saved by SwitchZoomParts and restored by SwitchZoomNomal.
	/// </summary>
	private float                              OldRotation;
	Vector2                                    m_lastMove = Vector2.zero;


	protected override void FinalizeScene()
	{
		UnloadObject(ref m_win);
		m_win = null;

		StopVisible();
		StopZoomUpdate(); // マルチパートに影響するので呼び出し.
		StopAvatarZoomUpdate(); // マルチパートに影響するので呼び出し.

		Destroy(gameObject);
	}

	protected override IEnumerator SceneMain()
	{
		isInit = false;

		// プライオリティを予約.
		int pri = m_pri;

		uiUtil.SetParent(gameObject, m_parent.gameObject);

		if (m_win == null)
		{
			m_win = LoadObject("Zoom_Bar");
		}

		// 非同期ロード待ち.
		while (!m_win.isLoaded)
		{
			// プライオリティが更新されていれば再設定.
			if (pri != m_pri && m_win != null)
			{
				pri = m_pri;
				euiLayoutBase.ChangeLoadPriority(m_win, pri);
			}

			yield return null;
		}

		// 初期化.
		Init();

		InitAvatarCollider();

		SetFullScreenSize();

		isInit = true;
	}

	private void Init()
	{
		// オブジェクト生成.
		m_win.Instantiate(m_transform);

		uiUtil.SetActive(m_win.gameObject, false);

		// コンポーネント取得.
		m_slider = euiLayoutBase.FindComponent<UISlider>(m_win.transform);

		m_slider.value = 0.0f;
	}

	/// <summary>
	/// アバターをいじる用の当たり判定.
	/// </summary>
	private void InitAvatarCollider()
	{
		// 当たり判定を付けてイベントを設定しているが別の方法も絶賛考慮中.
		// 画面サイズを大きくとりたいので…
		m_col = gameObject.AddComponent<BoxCollider>();
		// Stays disabled until the bar is shown; SetVisible and WaitVisible toggle it.
		m_col.enabled = false;
		// Covers 500 by 470 units, centred 130 units up, which gives a wide area for dragging the
		// model.
		m_col.size = new Vector3(500.0f, 470.0f);
		m_col.center = new Vector3(0f, 130.0f);
		euiButton.AddTouchEvent(gameObject, EarthUIButton.Trigger.OnPress, OnPressCharaCollision);
		euiButton.AddTouchEvent(gameObject, EarthUIButton.Trigger.OnRelease, OnReleaseCharaCollision);
		m_pointingMng = gameObject.AddComponent<PointingMng>();
	}

	/// <summary>
	/// 画面全体に設定.
	/// </summary>
	private void SetFullScreenSize()
	{
		// With ScreenNow.x 1280, ScaleMin 1 and ScaleDiff.x 1, the bar sits at x = 640 - 5 - 35 =
		// 600, y 100.
		float winPosX = m_parent.ScreenNow.x / 2.0f / m_parent.ScaleMin;    // 拡大縮小補正.
		float space = 5.0f * m_parent.ScaleDiff.x;                          // 隙間の幅.
		float spaceSide = 35.0f;                                             // 画面端への隙間.

		// 画面の右端になるように調整.
		m_win.transform.localPosition = new Vector3(winPosX - space - spaceSide, 100.0f); // 100 は謎の数値(謎原点 ダイアログの参考借用).
	}

	protected override void SetVisible(bool visible)
	{
		// ChacraMakeZoomは他で使う予定もないのでいじることに意義を感じない.
		// それよりもBG表示させて,遊べやコラ感を優先.
		if (isInit)
		{
			// Runs on every call after init, even when visibility is unchanged; a zero size
			// removes the drag area while the bar is hidden.
			if (visible)
			{
				m_col.size = new Vector3(500.0f, 470.0f);
			}
			else// かなり苦しい
			{
				m_col.size = Vector3.zero;
			}
		}

		if (visible == m_visible)
		{
			return;
		}

		m_visible = visible;

		// Before init m_col does not exist yet; WaitVisible sets enabled once it does.
		if (isInit)
		{
			m_col.enabled = visible;
		}

		StartVisible();
	}

	private void StartVisible()
	{
		StopVisible();

		if (WaitVisibleCol == null)
		{
			WaitVisibleCol = WaitVisible();
			CoroutineMng.Start(WaitVisibleCol);
		}
	}

	private void StopVisible()
	{
		if (WaitVisibleCol != null)
		{
			CoroutineMng.Stop(WaitVisibleCol);
			WaitVisibleCol = null;
		}
	}

	private IEnumerator WaitVisible()
	{
		// 構築が終わるまで数値を保持.
		m_pri = 10;
		while (!isInit)
		{
			yield return null;
		}

		// アニメーションの更新.
		uiUtil.SetActive(m_win, m_visible);
		m_col.enabled = m_visible;

		// ズームバースタートとストップ.
		if (m_visible)
		{
			// StartZoomUpdate also starts the avatar loop, so the next call finds it already
			// running.
			StartZoomUpdate();
			StartAvatarZoomUpdate();
		}
		else
		{
			StopZoomUpdate();
			StopAvatarZoomUpdate();
		}

		// カラになるのを回避 しないとstopできなくなる.
		WaitVisibleCol = null;
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	#region Input

	public void OnPressPlus()
	{
		m_isPlusOn = true;
	}

	public void OnReleasePlus()
	{
		m_isPlusOn = false;
	}

	public void OnPressMinus()
	{
		m_isMinusOn = true;
	}

	public void OnReleaseMinus()
	{
		m_isMinusOn = false;
	}

	public void OnPressCharaCollision(GameObject obj)
	{
		m_isCharaOn = true;
	}

	public void OnReleaseCharaCollision(GameObject obj)
	{
		m_isCharaOn = false;
		m_isCharaRelease = true;
		m_lastMove = GetMove();
	}
	#endregion // Input

	#region 更新系

	private void StartZoomUpdate()
	{
		if (ZoomUpdateCol == null)
		{
			ZoomUpdateCol = ZoomUpdate();
			CoroutineMng.Start(ZoomUpdateCol);
		}
		StartAvatarZoomUpdate();
	}

	private void StopZoomUpdate()
	{
		if (ZoomUpdateCol != null)
		{
			CoroutineMng.Stop(ZoomUpdateCol);
			ZoomUpdateCol = null;
		}
		StopAvatarZoomUpdate();
	}

	private IEnumerator ZoomUpdate()
	{
		// The wait ends as soon as either isInit or m_visible is true.
		while (!isInit && !m_visible)
		{
			yield return null;
		}

		while (true)
		{
			if ((int)m_parent.m_step >= (int)euiCharaMake.STEP.PARTS_HAIR &&
				(int)m_parent.m_step <= (int)euiCharaMake.STEP.PARTS_ONEPOINT)
			{
				// While plus or minus is held, the buttons own the ratio and the slider is pulled
				// back to it; otherwise a slider drag is taken as the new ratio.
				if (m_zoomRatio_Parts != m_slider.value)
				{
					if (m_isPlusOn || m_isMinusOn)
					{
						m_slider.value = m_zoomRatio_Parts;
					}
					else
					{
						UpdateZoomRatio(m_slider.value);
					}
				}
			}
			else
			{
				if (m_zoomRatio != m_slider.value)
				{
					if (m_isPlusOn || m_isMinusOn)
					{
						m_slider.value = m_zoomRatio;
					}
					else
					{
						UpdateZoomRatio(m_slider.value);
					}
				}
			}
			// Yielding 0 waits one frame.
			yield return 0;
		}
	}

	private void StartAvatarZoomUpdate()
	{
		if (AvatarZoomUpdateCol == null)
		{
			AvatarZoomUpdateCol = AvatarZoomUpdate();
			CoroutineMng.Start(AvatarZoomUpdateCol);
		}
	}

	private void StopAvatarZoomUpdate()
	{
		if (AvatarZoomUpdateCol != null)
		{
			CoroutineMng.Stop(AvatarZoomUpdateCol);
			AvatarZoomUpdateCol = null;
		}
	}

	private IEnumerator AvatarZoomUpdate()
	{
		while (true)
		{
			m_input = m_pointingMng.Get();
			// Plus or minus changes the ratio by 1.0 per second, about 0.0167 per frame at 60 fps,
			// before clamping.
			float zoomDelta = 1.0f * Time.deltaTime;
			var move = GetMove();

			if (m_isPlusOn)
			{
				if ((int)m_parent.m_step >= (int)euiCharaMake.STEP.PARTS_HAIR
					&& (int)m_parent.m_step <= (int)euiCharaMake.STEP.PARTS_ONEPOINT)
				{
					UpdateZoomRatio(m_zoomRatio_Parts + zoomDelta);
				}
				else
				{
					UpdateZoomRatio(m_zoomRatio + zoomDelta);
				}
			}

			if (m_isMinusOn)
			{
				if ((int)m_parent.m_step >= (int)euiCharaMake.STEP.PARTS_HAIR
					&& (int)m_parent.m_step <= (int)euiCharaMake.STEP.PARTS_ONEPOINT)
				{
					UpdateZoomRatio(m_zoomRatio_Parts - zoomDelta);
				}
				else
				{
					UpdateZoomRatio(m_zoomRatio - zoomDelta);
				}
			}

			if (m_isCharaOn)
			{
				// A 20-unit drag to the right turns the model by -15; vertical drags change the
				// look height by 0.0075 per unit.
				SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarRotation(-move.x * 0.75f);
				SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarLookHeight(-move.y * 0.0075f);
			}
			else if (m_isCharaRelease)
			{
				// After release, the last drag delta is applied once more with the extra flag set,
				// and then the flag is cleared.
				move = m_lastMove;
				m_isCharaRelease = false;
				SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarRotation(-move.x * 0.75f, true);
				SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarLookHeight(-move.y * 0.0075f, true);
			}

			yield return 0;
		}
	}
	#endregion // 更新系

	#region Other

	private Vector2 GetMove()
	{
		Vector2 move = Vector2.zero;
		// Uses only the first finger; with no input or no fingers, the move is zero.
		if (m_input != null && m_input.fingers.Length > 0)
		{
			move = m_input.fingers[0].pos - m_input.fingers[0].beforePos;
		}
		return move;
	}

	private void UpdateZoomRatio(float new_ratio)
	{
		// Outside the parts steps, the normal ratio changes only when the step is not NAME and
		// stepOld is also outside the parts range; while stepOld is still a parts step, such as
		// just after leaving PARTS_HAIR, the change is dropped.
		if ((int)m_parent.m_step >= (int)euiCharaMake.STEP.PARTS_HAIR
			&& (int)m_parent.m_step <= (int)euiCharaMake.STEP.PARTS_ONEPOINT)
		{
			m_zoomRatio_Parts = Mathf.Clamp01(new_ratio);
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(m_zoomRatio_Parts);
		}
		else if (
	   m_parent.m_step != euiCharaMake.STEP.NAME
	   &&
	   (
		   (int)m_parent.m_stepOld < (int)euiCharaMake.STEP.PARTS_HAIR
		   ||
		   (int)m_parent.m_stepOld > (int)euiCharaMake.STEP.PARTS_ONEPOINT
		   )
	   )
		{
			m_zoomRatio = Mathf.Clamp01(new_ratio);
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(m_zoomRatio);
		}
	}

	/// <summary>
	/// 通常のズームに戻す.
	/// </summary>
	public void SwitchZoomNomal(bool zoom = true, bool height = true, bool rotation = true)
	{
		if (!isInit)
		{
			return;
		}

		if (zoom)
		{
			// Setting the slider to the stored ratio keeps ZoomUpdate from seeing a difference and
			// changing it back.
			m_slider.value = m_zoomRatio;
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(m_slider.value);
		}

		if (height)
		{
			// Applies only the current vertical delta of the first finger, so with no touch this
			// adds nothing.
			Vector2 move = GetMove();
			SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarLookHeight(-move.y * 0.0075f);
		}

		if (rotation)
		{
			// OldRotation holds whatever SwitchZoomParts last saved.
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarRotation(OldRotation);
		}
	}

	/// <summary>
	/// パーツメインカメラズずずいっ.
	/// </summary>
	public void SwitchZoomParts()
	{
		if (!isInit)
		{
			return;
		}

		OldRotation = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatarRotation();

		// The slider is set to the same 0.7, so ZoomUpdate finds nothing to change.
		m_zoomRatio_Parts = 0.7f;
		m_slider.value = m_zoomRatio_Parts;
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(m_slider.value);
		/// NOTE:パーツの広い方から引いていってるので、加算したaddにしたほうが視点が変わらなくていいので変更
		SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarLookHeight(500f);
	}

	/// <summary>
	/// 名前入力用カメラ移動.
	/// </summary>
	public void SwitchZoomName()
	{
		if (!isInit)
		{
			return;
		}

		// Zooms to 1.3 times the normal ratio, so 0.5 becomes 0.65, without changing m_zoomRatio
		// or the slider.
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(m_zoomRatio * 1.3f);
	}

	public void ResetZoom()
	{
		if (!isInit)
		{
			return;
		}

		// ZoomUpdate picks up the 0 on its next frame and passes it through UpdateZoomRatio,
		// unless plus or minus is held.
		m_slider.value = 0.0f;
	}
	#endregion // Other
}
