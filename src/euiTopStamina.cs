/*
 * Shows the top-left stamina gauge with its count and recovery timer, plus two one-shot effects,
 * recover and max-up. SceneMain loads the three prefabs, waits for them and for the user database,
 * and Init instantiates and places them. SyncValue reads the stamina item count and the maximum,
 * and SetValue updates the gauge, labels and colors and starts UpdateStamina. That coroutine
 * refreshes the countdown while stamina is below max, and once the gauge animation ends it plays
 * the max-up effect. Showing or hiding slides the whole scene between y 0 and euiTopStatus.HideY
 * through eui.Move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiTopStamina : euiScene
{
	// ===============================================================
	// 定数

	private static readonly Color ColorMax = new Color32(255, 164, 0, 255);
	private static readonly Color ColorMaxOver = new Color32(255, 235, 4, 255);

	// オブジェクトパス
	private const string PathOffset = "Offset";
	private const string PathGauge = "Offset/Gauge_Offset/Gauge";
	private const string PathFrame = "Offset/Gauge_Offset/Gauge_Frame";
	private const string PathBack = "Offset/Gauge_Offset/Gauge_Back";
	private const string PathGlow = "Offset/Gauge_Offset/Gauge_Glow";
	private const string PathNumLabel = "Offset/Num_Label";
	private const string PathTimeLabel = "Offset/Time_Label";
	private const string PathMaxAnim = "Offset/Max_Offset";
	private const string PathMaxLabel = "Offset/Max_Offset/Num_Label2";
	private const string PathMaxGlow = "Offset/Max_Offset/Glow";

	private const string MsgNow = "SYS_NUM_4";
	private const float CountTime = 1f;		// ゲージアニメの時間（euiTopStatusと同じ）

	// ===============================================================
	// 変数

	private nguiObject m_objStamina;
	private nguiObject m_objRecover;
	private nguiObject m_objMaxUp;

	private EarthUILabel m_timeLabel;

	/// <summary>
	/// Raw stamina, which can exceed m_max; the gauge only ever receives the clamped value.
	/// </summary>
	private int m_now;
	private int m_max;

	private IEnumerator m_update;

	private eui.Move.Param m_moveParam;
	private IEnumerator m_moveUpdate;

	private euiGaugeAnimator m_gaugeAnim;

	/// <summary>
	/// m_anim is true while the recover or max-up effect is showing. m_animMax marks an animated
	/// max change whose max-up effect is still pending.
	/// </summary>
	private bool m_anim;
	private bool m_animMax;

	// ===============================================================
	// override 関数

	public override int loadPriority { get { return 10; } }

	protected override void FinalizeScene()
	{
		Unload();
	}

	// ===============================================================
	// function

	protected override IEnumerator SceneMain()
	{
		isInit = false;
		Load();

		while(!IsLoaded()) { yield return null; }
		// Init calls SyncValue, which reads user items, so the user database must be valid first.
		while(!SingletonMonoBehaviour<dbUser>.instance.IsValid()) { yield return null; }
		Init();
		UpdateVisible();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Load()
	{
		if(m_objStamina == null)
		{
			m_objStamina = LoadObject("Top_Stamina_UI2");
		}
		if(m_objRecover == null)
		{
			m_objRecover = LoadObject("StaminaRecover");
		}
		if(m_objMaxUp == null)
		{
			m_objMaxUp = LoadObject("StaminaMaxUP");
		}
	}

	/// <summary>
	/// 開放
	/// </summary>
	public void Unload()
	{
		StopMove();
		StopUpdateStamina();
		if(m_objStamina != null)
		{
			m_objStamina.Unload();
			m_objStamina = null;
		}
		if(m_objRecover != null)
		{
			m_objRecover.Unload();
			m_objRecover = null;
		}
		if(m_objMaxUp != null)
		{
			m_objMaxUp.Unload();
			m_objMaxUp = null;
		}
	}

	/// <summary>
	/// 読み込み完了
	/// </summary>
	/// <returns></returns>
	public bool IsLoaded()
	{
		if(m_objStamina != null && !m_objStamina.isLoaded) { return false; }
		if(m_objRecover != null && !m_objRecover.isLoaded) { return false; }
		if(m_objMaxUp != null && !m_objMaxUp.isLoaded) { return false; }
		return true;
	}

	/// <summary>
	/// Objectの優先順位を切り替え
	/// </summary>
	/// <param name="pri"></param>
	public void ChangeLoadPriority(int pri)
	{
		if(m_objStamina != null)
		{
			uiUtil.ChangeLoadPriority(m_objStamina, pri);
		}
		if(m_objRecover != null)
		{
			uiUtil.ChangeLoadPriority(m_objRecover, pri);
		}
		if(m_objMaxUp != null)
		{
			uiUtil.ChangeLoadPriority(m_objMaxUp, pri);
		}
	}

	// ===============================================================
	// 内部関数群

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		if(m_objStamina != null)
		{
			// Effects are placed relative to the top-left corner. At scale 1, recover sits at
			// (screenLeft+145, screenTop-118) and max-up 130 units further right, at
			// screenLeft+275.
			Vector3 pos = new Vector3(uiUtil.screenLeft, uiUtil.screenTop);
			Vector3 scl = Vector3.one * uiUtil.screenScale;

			if(m_objStamina.gameObject == null)
			{
				m_objStamina.Instantiate(m_transform);
				m_objStamina.transform.localPosition = pos;
				m_objStamina.transform.localScale = scl;

				m_gaugeAnim = AddLayout<euiGaugeAnimator>(null);
				m_gaugeAnim.Init(m_objStamina.transform, PathOffset, PathGauge, PathFrame, PathBack, null);
				m_gaugeAnim.InitLabel(m_objStamina.transform, PathNumLabel, MsgNow);
				// The gauge starts at zero. SyncValue then sets real values without animation.
				m_gaugeAnim.SetValue(0, false, 0);

				m_timeLabel = uiUtil.FindComponent<EarthUILabel>(m_objStamina.transform, PathTimeLabel);

				uiUtil.InitAnim(m_objStamina.transform, PathMaxAnim, new string[]{"idle", "idle2"});
			}
			pos.x += 145f * scl.x;
			pos.y += -118f * scl.y;
			if(m_objRecover != null && m_objRecover.gameObject == null)
			{
				m_objRecover.Instantiate(m_transform);
				m_objRecover.transform.localPosition = pos;
				m_objRecover.transform.localScale = scl;
				uiUtil.SetDepthMin(m_objRecover.transform, 20);
				uiUtil.RegisterAnimCallBack(m_objRecover.transform, OnAnimEvent);
				uiUtil.SetActive(m_objRecover, false);
			}
			pos.x += 130f * scl.x;
			if(m_objMaxUp != null && m_objMaxUp.gameObject == null)
			{
				m_objMaxUp.Instantiate(m_transform);
				m_objMaxUp.transform.localPosition = pos;
				m_objMaxUp.transform.localScale = scl;
				uiUtil.SetDepthMin(m_objMaxUp.transform, 20);
				uiUtil.RegisterAnimCallBack(m_objMaxUp.transform, OnAnimEvent);
				uiUtil.SetActive(m_objMaxUp, false);
			}

			// Created once at the origin. Only posNext.y changes afterwards, and that drives the
			// slide in and out.
			if(m_moveParam == null)
			{
				m_moveParam = new eui.Move.Param();
				m_moveParam.posNow = Vector3.zero;
				m_moveParam.posNext = m_moveParam.posNow;
				m_moveParam.time = 0f;
				m_moveParam.timeMax = euiTopMenu.MoveTimeMax;
				m_moveParam.onUpdate = OnMoveUpdate;
				m_moveParam.onEnd = OnMoveEnd;
			}

			// Set before SyncValue, which does nothing while isInit is false.
			isInit = true;

			SyncValue(false);
			UpdateVisible();

			StopMaxAnim();
		}
	}

	/// <summary>
	/// 表示切替
	/// </summary>
	/// <param name="visible"></param>
	protected override void SetVisible(bool visible)
	{
		if(m_visible != visible)
		{
			m_visible = visible;
			UpdateVisible();
		}
	}

	private void UpdateVisible()
	{
		// When the target y changes, the move restarts with the object kept active for the slide.
		// When it arrives, OnMoveEnd calls back here, the target matches, and the active state
		// settles to m_visible, so hiding takes effect only after the slide-out.
		float toY = m_visible ? 0f : euiTopStatus.HideY;
		if(m_moveParam != null)
		{
			if(m_moveParam.posNext.y != toY)
			{
				m_moveParam.posNext.y = toY;
				m_moveParam.time = 0f;
				uiUtil.SetActive(m_objStamina, true);

				// 移動
				StartMove();
			} else {
				uiUtil.SetActive(m_objStamina, m_visible);
			}
		} else {
			uiUtil.SetActive(m_objStamina, m_visible);
		}
		// Hiding also drops both effects and clears m_anim, so IsPlayAnim then depends only on the
		// gauge.
		if(!m_visible)
		{
			uiUtil.SetActive(m_objRecover, false);
			uiUtil.SetActive(m_objMaxUp, false);
			m_anim = false;
		}
	}

	/// <summary>
	/// 表示されている
	/// </summary>
	/// <returns></returns>
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_objStamina);
	}

	public void PlayMaxAnim()
	{
		if(m_objStamina != null && m_objStamina.gameObject.activeSelf)
		{
			uiUtil.PlayAnim(m_objStamina.transform, PathMaxAnim, "idle2");
			uiUtil.SetActive(m_objStamina.transform, PathMaxGlow, true);
		}
	}
	public void StopMaxAnim()
	{
		if(m_objStamina != null && m_objStamina.gameObject.activeSelf)
		{
			uiUtil.PlayAnim(m_objStamina.transform, PathMaxAnim, "idle");
			uiUtil.SetActive(m_objStamina.transform, PathMaxGlow, false);
		}
	}

	/// <summary>
	/// 演出再生終了
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="param"></param>
	private void OnAnimEvent(GameObject obj, string param)
	{
		if(obj != null)
		{
			uiUtil.SetActive(obj, false);
			m_anim = false;
		}
	}

	public bool IsPlayAnim()
	{
		// True while an effect shows or the gauge is still animating.
		return m_anim ? true : m_gaugeAnim == null ? false : m_gaugeAnim.IsAnimation();
	}

	// ===============================================================
	// Moveコルーチン

	private void OnMoveUpdate(int i)
	{
		if(m_moveParam != null)
		{
			// Moves the whole scene transform, not just the gauge object.
			m_transform.localPosition = m_moveParam.posNow;
		}
	}

	private void OnMoveEnd(int i)
	{
		OnMoveUpdate(i);
		m_moveUpdate = null;

		UpdateVisible();
	}

	private void StartMove()
	{
		if(m_moveUpdate == null && m_moveParam != null)
		{
			m_moveUpdate = eui.Move.Update(m_moveParam);
			CoroutineMng.Start(m_moveUpdate);
		}
	}

	private void StopMove()
	{
		if(m_moveUpdate != null)
		{
			CoroutineMng.Stop(m_moveUpdate);
			m_moveUpdate = null;
		}
		if(m_moveParam != null)
		{
			// Snaps to the target and runs OnMoveEnd so the active state matches the final
			// position.
			m_moveParam.posNow = m_moveParam.posNext;
			OnMoveEnd(0);
		}
	}

	// ===============================================================
	// ステータス同期

	public void SyncValue(bool playAnim)
	{
		if(isInit)
		{
			infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0006");
			int stamina = item != null ? item.num : 0;
			int max = SingletonMonoBehaviour<Scene>.instance.GetStaminaMax();
			SetValue(stamina, max, playAnim);
		}
	}

	private void SetValue(int now, int max, bool playAnim)
	{
		// Example: now 120 and max 100 give a full gauge at 100, a label reading 120, and the
		// over-max colors with the glow.
		int nNow = Mathf.Min(now, max);
		if(m_max != max)
		{
			// On a max change the gauge is first reset to the old count under the new max.
			// m_animMax records whether the max-up effect should follow.
			m_gaugeAnim.SetValue(m_now, false, max);
			uiUtil.SetLabelNum(m_objStamina.transform, PathMaxLabel, max);
			m_animMax = playAnim;
		}
		if(m_now != now)
		{
			if(!playAnim)
			{
				m_gaugeAnim.SetValue(nNow, false, max);
				// The label text comes from MsgNow with "num" inserted as the raw count, not the
				// clamped one.
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", now);
				uiUtil.SetLabelMsg(m_objStamina.transform, PathNumLabel, MsgNow);
			} else {
				if(Earth.UI.buyStamina)
				{
					// The recover effect plays only after a stamina purchase that crosses from
					// below max to at or above it, with max unchanged, no pending max-up, and the
					// scene visible. The purchase flag is cleared whether or not the effect plays.
					if(m_now < max && max <= now && m_max == max && !m_animMax && m_visible)
					{
						SingletonMonoBehaviour<SoundMng>.instance.PlaySE("BUILD_UPGRADE");
						uiUtil.SetActive(m_objRecover, true);
						m_anim = true;
					}
					Earth.UI.buyStamina = false;
				}
				m_gaugeAnim.SetValue(nNow, true, max);
				m_gaugeAnim.StartAnimationTime(CountTime);
				StartUpdateStamina();
			}
		}
		m_now = now;
		m_max = max;
		if(m_timeLabel != null)
		{
			uiUtil.SetActive(m_timeLabel.gameObject, m_now < m_max);
		}

		// While below max the coroutine keeps running to drive the recovery countdown.
		if(m_now < m_max) { StartUpdateStamina(); }

		if(m_max < m_now)
		{
			uiUtil.SetLabelGradient(m_objStamina.transform, PathNumLabel, ColorMaxOver, ColorMaxOver);
			uiUtil.SetActive(m_objStamina.transform, PathGlow, true);
		} else {
			uiUtil.SetLabelGradient(m_objStamina.transform, PathNumLabel, Color.white, ColorMax);
			uiUtil.SetActive(m_objStamina.transform, PathGlow, false);
		}
	}

	private void StartUpdateStamina()
	{
		if(m_update == null)
		{
			m_update = UpdateStamina();
			CoroutineMng.Start(m_update);
		}
	}

	private void StopUpdateStamina()
	{
		if(m_update != null)
		{
			CoroutineMng.Stop(m_update);
			m_update = null;
		}
	}

	private IEnumerator UpdateStamina()
	{
		// The label is rewritten only when the seconds component changes. For example, 65.4 s and
		// then 65.1 s both have Seconds 5, so the second update is skipped.
		System.TimeSpan old = System.TimeSpan.Zero;
		bool update = true;
		while(update)
		{
			update = false;
			if(m_now < m_max)
			{
				update = true;

				if(IsActive() && m_timeLabel != null)
				{
					float retime = SingletonMonoBehaviour<Scene>.instance.GetStaminaSeconds();
					TimeSpan ts = TimeSpan.FromSeconds(retime);
					if(ts.Seconds != old.Seconds)
					{
						uiUtil.SetUILabelTimeSpan(m_timeLabel, ts, 2);
					}
					old = ts;
				}
			}
			if(m_gaugeAnim != null && m_gaugeAnim.IsAnimation())
			{
				update = true;
			}
			// Waits until the gauge animation finishes, then plays the max animation and the
			// max-up effect once; m_animMax is false from then on.
			if(m_animMax && m_max <= m_now)
			{
				update = true;
				m_animMax = m_gaugeAnim == null ? false : m_gaugeAnim.IsAnimation();
				if(!m_animMax && m_visible)
				{
					PlayMaxAnim();
					uiUtil.SetActive(m_objMaxUp, true);
					m_anim = true;
				}
			}
			yield return null;
		}
		// Once nothing needs updating, the label is set to the final m_now and the handle is
		// cleared so StartUpdateStamina can restart it.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_now);
		uiUtil.SetLabelMsg(m_objStamina.transform, PathNumLabel, MsgNow);
		m_update = null;
	}
}
