using UnityEngine;

/// <summary>
/// EarthUI用スクロールバー
/// </summary>
/// <remarks>
/// A slider whose foreground is a bar barSize long (0 to 1, the part of the list in view) that
/// moves along the background with value: at value 0 it sits at the start of the fill direction,
/// at 1 at the end. The list panels add it to the loaded "Scroll_Bar" prefab and link its widgets;
/// miniScrollView sets barSize and value from its content bounds and reads value back through
/// onChange.
/// </remarks>
public class EarthUIScrollBar : UISlider
{
	[SerializeField]
	protected float m_barSize = 1f;

	/// <summary>
	/// バーの大きさ（0～1）
	/// </summary>
	public float barSize
	{
		get { return m_barSize; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (m_barSize != v)
			{
				m_barSize = v;
				ForceUpdate();
			}
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="direction">バーの進む向き</param>
	/// <param name="value">初期値</param>
	public void Init(UIProgressBar.FillDirection direction, float value)
	{
		fillDirection = direction;
		this.value = value;
		ForceUpdate();
	}

	/// <summary>
	/// バーの表示位置を更新
	/// </summary>
	public override void ForceUpdate()
	{
		mIsDirty = false;
		if (mFG != null)
		{
			float v = value;
			float start = (1f - m_barSize) * (isInverted ? 1f - v : v);
			float end = start + m_barSize;
			if (isHorizontal)
			{
				mFG.drawRegion = new Vector4(start, 0f, end, 1f);
			}
			else
			{
				mFG.drawRegion = new Vector4(0f, start, 1f, end);
			}
		}
	}
}
