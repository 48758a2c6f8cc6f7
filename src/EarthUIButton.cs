/*
 * Turns touch events raised through UICamera (press, drag, click) into per-trigger callbacks, or
 * hands them all to the static callbackAlways when it is set. A click first plays a short
 * shrink-and-restore of the transform in a coroutine and only then sends OnClick. Holding a press
 * starts a timer coroutine that sends OnLongPress. Both coroutines use one static slot shared by
 * every button, so only one button at a time can run either. IsTouchable gates all input through
 * the enabled flag, the static isValid veto and the onceClick latch.
 */
#define USE_ON_CLICK_INTERACTION

using UnityEngine;

using System.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;

public class EarthUIButton : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
		OnLongPress,
	};

	/// <summary>
	/// Pairs a trigger with its action; Send does nothing when no action is set.
	/// </summary>
	public class CallBack
	{
		public Trigger trigger;
		public TouchAction action;

		public CallBack()
		{
		}

		public void Send(GameObject from)
		{
			if (action != null)
			{
				action(from);
			}
		}
	}

	//! 押された状態での拡大率
	public static readonly float TouchScaleFactor = 0.85f;

	//! それ以外のトリガーも含めた共通処理
	public delegate void CallBackAlways(EarthUIButton btn, Trigger trigger);
	/// <summary>
	/// When set, Send hands every trigger of every button to this delegate instead of the button's
	/// own callbacks.
	/// </summary>
	public static CallBackAlways callbackAlways = null;

	public delegate bool IsValid(EarthUIButton btn);
	/// <summary>
	/// Global veto consulted by IsTouchable; when null, every enabled button accepts input.
	/// </summary>
	public static IsValid isValid = null;

	/// <summary>
	/// Reported through longPressDuration; UpdateLongPress waits the same 0.5 seconds.
	/// </summary>
	private const float LongPressDuration = 0.5f;
	//! 拡大・縮小時間
	private const float ChangeScaleDuration = 0.1f;

	private Transform m_trans;

	private bool m_changed;

	/// <summary>
	/// Scale and collider values saved at the start of a press and restored on release.
	/// </summary>
	private Vector3 m_scalePrev = Vector3.one;
	private Vector3 m_colCenter = Vector3.zero;
	private Vector3 m_colSize = Vector3.zero;

	private List<CallBack> m_listCB;

	//! 現在押されているかどうか
	private bool m_touch = false;

	private BoxCollider m_col;

	private bool m_longPressEnable;
	//! ロングプレス成功直後のフレームはクリックを無視する
	private bool m_longPressCheckValidation;

	public bool onceClick
	{
		set
		{
			m_onceClick = value;
		}
		get
		{
			return m_onceClick;
		}
	}
	private bool m_onceClick;

	/// <summary>
	/// A static slot shared by all buttons. While one button runs its click animation or long-press
	/// timer, StartUpdate on any other button is ignored.
	/// </summary>
	private static IEnumerator m_update = null;
	//! 更新主
	//! 自分以外から Update が始まってたら更新を受けない
	private static EarthUIButton m_updateButton = null;

	//! 長押し
	private static EarthUIButton longPressButton = null;
	//! クリック扱いさせない為に、処理成功時に判別する値
	private static int m_longPressReleaseFrame = 0;

	/// <summary>
	/// Captures UICamera.currentTouch once per event: UpdateInfo ignores repeated calls until
	/// EventSended marks the event as delivered.
	/// </summary>
	private struct TouchEventInfo
	{
		public UICamera.MouseOrTouch touchInfo
		{
			get;
			private set;
		}

		private bool eventSend;

		public void UpdateInfo()
		{
			if( eventSend )
			{
				return;
			}

			eventSend = true;
			touchInfo = UICamera.currentTouch;
		}

		public void EventSended()
		{
			eventSend = false;
		}
	}
	private static TouchEventInfo touchEventInfo = new TouchEventInfo();

	public static UICamera.MouseOrTouch currentTouch
	{
		get
		{
			return touchEventInfo.touchInfo;
		}
	}

	/** コールバックの登録 */
	public void AddCallBack(Trigger trigger, TouchAction action)
	{
		// A null action is ignored, so a callback cannot be removed this way. For an existing
		// trigger, only the action is replaced. The first OnLongPress registration turns on
		// long-press detection for this button.
		if (action == null)
		{
			return;
		}

		CallBack c = GetCallBack(trigger);
		if (c == null)
		{
			c = new CallBack();

			if (m_listCB == null)
			{
				m_listCB = new List<CallBack>();
			}
			m_listCB.Add(c);

			c.trigger = trigger;
			
			if (trigger == Trigger.OnLongPress)
			{
				m_longPressEnable = true;
				InitLongPress();
			}
		}

		c.action = action;
	}

	public CallBack GetCallBack(Trigger trigger)
	{
		if (m_listCB != null)
		{
			int count = m_listCB.Count;
			for (int i = 0; i < count; i++)
			{
				CallBack cb = m_listCB[i];
				if (cb.trigger == trigger)
				{
					return cb;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// With onceClick set, this is cleared after the first click or long press, so IsTouchable
	/// rejects later input until OnEnable sets it again.
	/// </summary>
	private bool m_first = true;

	/** Unity callback */

	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	void OnPress(bool isPressed)
	{
		if (!IsTouchable())
		{
			return;
		}
		// A press sends OnPress and starts the long-press timer; a release sends OnRelease and
		// cancels it.
		touchEventInfo.UpdateInfo();
		Send( isPressed ? Trigger.OnPress : Trigger.OnRelease );
		OnLongPress(isPressed);
	}

	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	void OnDrag(Vector2 delta)
	{
		// ドラッグ中はスケール変更しない
		if (IsTouchable() && !IsLongPress())
		{
			// Once the drag moves off this collider, the pressed scale is undone; any drag also
			// cancels the long-press timer.
			if (UICamera.lastHit.collider != m_col)
			{
				ChangeScale(false);
			}
			OnLongPress(false);
		}
		// Runs even when the button is not touchable, so the next event captures a fresh touch.
		touchEventInfo.EventSended();
	}

	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	void OnClick()
	{
		touchEventInfo.UpdateInfo();
		if (IsTouchable())
		{
			// ロングプレス成功フレームにクリックを無視する
			if (IsLongPressSuccssFrame())
			{
				return;
			}
			// The OnClick callback runs only when the scale coroutine finishes, so if any button
			// already holds the shared slot, this click sends nothing.
			StartChangeScale( ()=>
				{
				Send(Trigger.OnClick);
				if (m_onceClick)
				{
					m_first = false;
				}
				}
			);

		}
		// Cleared so that a stale release frame cannot suppress a later click.
		m_longPressReleaseFrame = 0;
	}

	void OnEnable()
	{
		if (m_onceClick)
		{
			m_first = true;
		}
		ChangeScale(false);
	}

	void OnDisable()
	{
		// Frees the shared slot only if this button owns it, cancelling a running click animation
		// or long-press timer.
		StopUpdate();
		if (m_onceClick)
		{
			m_first = false;
		}

		InitLongPress();
	}

	private void StartUpdate(IEnumerator update)
	{
		// Silently ignored when any button already holds the slot.
		if (m_update == null && m_updateButton == null)
		{
			m_update = update;
			m_updateButton = this;
			StartCoroutine(m_update);
		}
	}
	private void StopUpdate()
	{
		if (m_update != null && m_updateButton == this)
		{
			StopCoroutine(m_update);
			m_update = null;
			m_updateButton = null;
		}
	}

	public static bool IsUpdate()
	{
		return m_update != null || m_updateButton != null;
	}

	private void OnLongPress(bool isPressed)
	{
		if (!m_longPressEnable)
		{
			return;
		}

		if (isPressed)
		{
			touchEventInfo.UpdateInfo();
			InitLongPress();
			// If another button holds the slot, this press gets no long-press timer.
			if (!IsUpdate())
			{
				StartUpdate(UpdateLongPress());
			}
		}
		else
		{
			// The release frame is recorded only when this button completed a long press, which
			// lets OnClick ignore a click on that same frame.
			if (longPressButton == this)
			{
				m_longPressReleaseFrame = Time.frameCount;
			}
			InitLongPress();
			StopUpdate();
		}
	}

	private void InitLongPress()
	{
		if (longPressButton == this)
		{
			longPressButton = null;
		}
	}

	private IEnumerator UpdateLongPress()
	{
		// A release before this wait ends stops the coroutine through StopUpdate, so OnLongPress
		// is never sent.
		yield return new WaitForSeconds(0.5f); // 0.5秒待機
		if (m_longPressEnable)
		{
			Send(Trigger.OnLongPress);
			longPressButton = this;
		}

		if (m_onceClick)
		{
			m_first = false;
		}
		ChangeScale(false);
		StopUpdate();
	}

	public static bool IsLongPress()
	{
		return longPressButton != null;
	}

	public float longPressDuration
	{
		get
		{
			return LongPressDuration;
		}
	}

	public bool longPressCheckValidation
	{
		get
		{
			return m_longPressCheckValidation;
		}
		set
		{
			m_longPressCheckValidation = value;
		}
	}

	private bool IsLongPressSuccssFrame()
	{
		if (!m_longPressEnable || !m_longPressCheckValidation)
		{
			return false;
		}
		// For example, a long press released during frame 120 stores 120, and an OnClick arriving
		// in frame 120 returns early. This check applies only when long-press detection and
		// longPressCheckValidation are both on.
		return m_longPressReleaseFrame != 0 && m_longPressReleaseFrame == Time.frameCount;
	}

	/** Update scale */
	public float touchScale = TouchScaleFactor;

	public void ChangeScale(bool isPress)
	{
		// A factor of exactly 1 turns the press effect off. On press, the transform shrinks by
		// touchScale and the BoxCollider center and size are divided by it, which keeps the hit
		// area's world size: with 0.85, a local size of 100 becomes about 117.6, which is 100
		// after scaling. m_changed keeps repeated presses from compounding.
		if (touchScale != 1.0f)
		{
			if (isPress)
			{
				m_touch = true;
				if (m_trans == null)
				{
					m_trans = transform;
				}
				if (m_col == null)
				{
					m_col = m_trans.GetComponent<BoxCollider>();
				}

				if (!m_changed)
				{
					m_scalePrev = m_trans.localScale;
					m_trans.localScale = m_scalePrev * touchScale;
					if (m_col != null && touchScale != 0.0f)
					{
						m_colCenter = m_col.center;
						m_col.center = m_colCenter / touchScale;
						m_colSize = m_col.size;
						m_col.size = m_colSize / touchScale;
					}
					m_changed = true;
				}
			}
			else if (m_touch)
			{
				// Restores only the values saved by a press on this button.
				if (m_trans != null && m_changed)
				{
					m_trans.localScale = m_scalePrev;
					if (m_col != null && touchScale != 0.0f)
					{
						m_col.center = m_colCenter;
						m_col.size = m_colSize;
					}
					m_changed = false;
				}
				m_touch = false;
			}
		}
	}

	/// <summary>
	/// Calls to this method are dropped entirely when USE_ON_CLICK_INTERACTION is not defined, and
	/// the click callback goes with them.
	/// </summary>
	[Conditional("USE_ON_CLICK_INTERACTION")]
	void StartChangeScale(System.Action action)
	{
		if (IsUpdate())
		{
			return;
		}
		StartUpdate(UpdateChangeScale(action));
	}

	IEnumerator UpdateChangeScale(System.Action action)
	{
		if (touchScale != 1.0f)
		{
			ChangeScale(true);
			yield return new WaitForSeconds(ChangeScaleDuration);
			ChangeScale(false);
			yield return null;
		}
		// IsTouchable is checked again after the delay, because the button may have been disabled
		// or vetoed in the meantime.
		if (IsTouchable())
		{
			if (action != null)
			{
				action();
			}
		}
		// Frees the slot whether or not the action ran.
		StopUpdate();
	}

	public delegate void TouchAction(GameObject obj);

	/** Callback Invocation */

	public void Send(Trigger trigger)
	{
		if (callbackAlways != null)
		{
			callbackAlways(this, trigger);
		}
		else
		{
			Send(GetCallBack(trigger));
		}
		// Marks the event as delivered so the next UpdateInfo records a new touch.
		touchEventInfo.EventSended();
	}

	public void Send(CallBack callback)
	{
		if (callback != null)
		{
			callback.Send(gameObject);
		}
		touchEventInfo.EventSended();
	}

	private bool IsTouchable()
	{
		bool valid = (enabled == true);
		if(valid == true)
		{
			valid = (EarthUIButton.isValid == null) ? true : EarthUIButton.isValid(this);
		}
		// Input is accepted only when the component is enabled, isValid passes and m_first is
		// still set.
		return valid && m_first;
	}
}
