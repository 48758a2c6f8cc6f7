// Stand-in for the NGUI widget kit: TweenAlpha, a tween of the alpha of a widget or panel.
using UnityEngine;

public class TweenAlpha : UITweener
{
	[Range(0f, 1f)]
	public float from = 1f;

	[Range(0f, 1f)]
	public float to = 1f;

	bool mCached = false;
	UIRect mRect;

	void Cache()
	{
		mCached = true;
		mRect = GetComponent<UIRect>();
		if (mRect == null)
		{
			mRect = GetComponentInChildren<UIRect>();
		}
	}

	/// <summary>The alpha of the widget or panel on this object (1 without one).</summary>
	public float value
	{
		get
		{
			if (!mCached)
			{
				Cache();
			}
			return (mRect != null) ? mRect.alpha : 1f;
		}
		set
		{
			if (!mCached)
			{
				Cache();
			}
			if (mRect != null)
			{
				mRect.alpha = value;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	/// <summary>Fades go from its alpha now to alpha over duration.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	public override void SetStartToCurrentValue()
	{
		from = value;
	}

	public override void SetEndToCurrentValue()
	{
		to = value;
	}
}
