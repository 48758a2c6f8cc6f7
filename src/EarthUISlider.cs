using UnityEngine;

/// <summary>
/// EarthUI用スライダー
/// </summary>
/// <remarks>
/// CanSlide is asked before a press or drag moves the slider, so a slider stays put while the
/// buttons are locked or a long press runs (nguiMng sets it to nguiMng.CanSlide). Null lets every
/// slide through. Letting go is always passed on, so onDragFinished still runs.
/// </remarks>
public class EarthUISlider : UISlider
{
	public delegate bool CanSlideCallBack();

	/// <summary>スライドできるかの問い合わせ</summary>
	public static CanSlideCallBack CanSlide = null;

	/// <summary>
	/// スライドできるか
	/// </summary>
	static bool IsSlidable()
	{
		return (CanSlide == null) || CanSlide();
	}

	protected new void OnPress(bool isPressed)
	{
		if (!isPressed || IsSlidable())
		{
			base.OnPress(isPressed);
		}
	}

	protected new void OnDrag(Vector2 delta)
	{
		if (IsSlidable())
		{
			base.OnDrag(delta);
		}
	}
}
