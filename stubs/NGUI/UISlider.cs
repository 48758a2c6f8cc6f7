// Stand-in for the NGUI widget kit: UISlider, a progress bar the player can drag. Pressing or
// dragging on its collider moves the value to the pointer; letting go calls onDragFinished.
using UnityEngine;

public class UISlider : UIProgressBar
{
	/// <summary>
	/// Whether a touch may move the slider now. In the game, EarthUISlider.CanSlide is asked first
	/// (built into the game's assembly with NGUI_EARTH_WIDGET).
	/// </summary>
	protected bool CanSlideNow()
	{
		if (!enabled)
		{
			return false;
		}
#if NGUI_EARTH_WIDGET
		if (this is EarthUISlider && EarthUISlider.CanSlide != null && !EarthUISlider.CanSlide())
		{
			return false;
		}
#endif
		return true;
	}

	protected void OnPress(bool isPressed)
	{
		if (!enabled)
		{
			return;
		}
		if (isPressed && UICamera.currentTouch != null && CanSlideNow())
		{
			value = ScreenToValue(UICamera.currentTouch.pos);
		}
		else if (!isPressed && onDragFinished != null)
		{
			onDragFinished();
		}
	}

	protected void OnDrag(Vector2 delta)
	{
		if (UICamera.currentTouch == null || !CanSlideNow())
		{
			return;
		}
		value = ScreenToValue(UICamera.currentTouch.pos);
	}
}
