// Stand-in for the NGUI widget kit: UITweener, the base of the tweens. A tween moves a value from
// "from" to "to" over its duration, frame by frame, then (played once) turns itself off and runs
// onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	/// <summary>The tween whose onFinished is running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;

	/// <summary>Maps the eased time (0..1) to the share of the way from "from" to "to".</summary>
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));

	/// <summary>Runs on real time, so a paused game (time scale 0) does not stop it.</summary>
	public bool ignoreTimeScale = true;

	public float delay = 0f;
	public float duration = 1f;
	public bool steeperCurves = false;

	/// <summary>Tweens of one group are played together by tween players.</summary>
	public int tweenGroup = 0;

	public List<EventDelegate> onFinished = new List<EventDelegate>();

	/// <summary>An object that gets callWhenFinished as a message at the end.</summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	protected bool mStarted = false;
	protected float mStartTime = 0f;
	protected float mDuration = 0f;
	protected float mAmountPerDelta = 1000f;
	protected float mFactor = 0f;

	/// <summary>How far the factor moves per second, signed by the direction of play.</summary>
	public float amountPerDelta
	{
		get
		{
			if (duration == 0f)
			{
				return (mAmountPerDelta < 0f) ? -1000f : 1000f;
			}
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	/// <summary>Where the tween is, 0 (from) to 1 (to), before easing.</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	/// <summary>1 when playing forward, -1 in reverse.</summary>
	public int direction
	{
		get { return (amountPerDelta < 0f) ? -1 : 1; }
	}

	protected virtual void Reset()
	{
		if (!mStarted)
		{
			SetStartToCurrentValue();
			SetEndToCurrentValue();
		}
	}

	protected virtual void Start()
	{
		Update();
	}

	protected void Update()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? RealTime.time : Time.time;

		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime)
		{
			return;
		}

		if (duration == 0f)
		{
			mFactor = (amountPerDelta < 0f) ? 0f : 1f;
		}
		else
		{
			mFactor += amountPerDelta * delta;
		}

		if (style == Style.Loop)
		{
			if (mFactor > 1f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
			else if (mFactor < 0f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		bool finished = (style == Style.Once) && (duration == 0f || (mAmountPerDelta > 0f && mFactor >= 1f) || (mAmountPerDelta < 0f && mFactor <= 0f));
		if (finished)
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finish();
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	/// <summary>Runs onFinished (current is this tween) and sends callWhenFinished.</summary>
	void Finish()
	{
		UITweener before = current;
		current = this;
		try
		{
			if (onFinished != null && onFinished.Count > 0)
			{
				List<EventDelegate> list = new List<EventDelegate>(onFinished);
				for (int i = 0; i < list.Count; ++i)
				{
					EventDelegate ed = list[i];
					if (ed != null && !ed.oneShot)
					{
						ed.Execute();
					}
					else if (ed != null)
					{
						onFinished.Remove(ed);
						ed.Execute();
					}
				}
			}
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		finally
		{
			current = before;
		}
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void SetOnFinished(EventDelegate del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void AddOnFinished(EventDelegate del)
	{
		EventDelegate.Add(onFinished, del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		if (onFinished != null)
		{
			onFinished.Remove(del);
		}
	}

	protected virtual void OnDisable()
	{
		mStarted = false;
	}

	/// <summary>Puts the value at a point of the tween (factor 0..1) through the easing.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
		case Method.EaseIn:
			val = steeperCurves ? val * val * val : val * val;
			break;
		case Method.EaseOut:
			{
				float inv = 1f - val;
				val = 1f - (steeperCurves ? inv * inv * inv : inv * inv);
			}
			break;
		case Method.EaseInOut:
			val = steeperCurves ? val * val * val * (val * (val * 6f - 15f) + 10f) : val * val * (3f - 2f * val);
			break;
		case Method.BounceIn:
			val = 1f - Bounce(1f - val);
			break;
		case Method.BounceOut:
			val = Bounce(val);
			break;
		}
		OnUpdate((animationCurve != null) ? animationCurve.Evaluate(val) : val, isFinished);
	}

	/// <summary>A ball dropped on the target: it lands at 1 and hops three times, lower each time.</summary>
	static float Bounce(float val)
	{
		if (val < 0.3636f)
		{
			return 7.5625f * val * val;
		}
		if (val < 0.7273f)
		{
			val -= 0.5454f;
			return 7.5625f * val * val + 0.75f;
		}
		if (val < 0.9091f)
		{
			val -= 0.8182f;
			return 7.5625f * val * val + 0.9375f;
		}
		val -= 0.9545f;
		return 7.5625f * val * val + 0.984375f;
	}

	/// <summary>Plays forward, or in reverse, from where the tween is.</summary>
	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward)
		{
			mAmountPerDelta = -mAmountPerDelta;
		}
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		Update();
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Back to the start of the direction it plays in, the value put there.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = (amountPerDelta < 0f) ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>Turns the direction around and plays.</summary>
	public void Toggle()
	{
		if (mFactor > 0f)
		{
			mAmountPerDelta = -amountPerDelta;
		}
		else
		{
			mAmountPerDelta = Mathf.Abs(amountPerDelta);
		}
		enabled = true;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>The tween of that type on go (added when missing), reset to play over duration.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp != null && comp.tweenGroup != 0)
		{
			comp = null;
			T[] comps = go.GetComponents<T>();
			for (int i = 0; i < comps.Length; ++i)
			{
				if (comps[i] != null && comps[i].tweenGroup == 0)
				{
					comp = comps[i];
					break;
				}
			}
		}
		if (comp == null)
		{
			comp = go.AddComponent<T>();
			if (comp == null)
			{
				Debug.LogError("Unable to add " + typeof(T) + " to " + NGUITools.GetHierarchy(go), go);
				return null;
			}
		}
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.enabled = true;
		return comp;
	}

	public virtual void SetStartToCurrentValue()
	{
	}

	public virtual void SetEndToCurrentValue()
	{
	}
}
