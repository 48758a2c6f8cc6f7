/*
 * NGUI widget whose render type is kept in step with the float fRenderType. UpdateRenderType maps
 * a positive float to Add and anything else to Normal. When the enum was changed instead, it
 * writes 1 for Add or 0 otherwise back into the float. ResetPanel removes and re-adds the widget
 * on its panel, rebuilding draw calls outside play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EarthUIWidget : UIWidget
{
	public enum eRenderType
	{
		Normal,
		Add,
		ZOffset,
		Scaling
	}

	[UnityEngine.SerializeField]
	protected EarthUIWidget.eRenderType m_renderType;

	[UnityEngine.HideInInspector]
	public float fRenderType;

	protected float m_renderTypeLog;

	public virtual EarthUIWidget.eRenderType renderType
	{
		get
		{
			return this.m_renderType;
		}
		set
		{
			if (this.m_renderType != value)
			{
				this.m_renderType = value;
			}
		}
	}

	protected bool UpdateRenderType()
	{
		EarthUIWidget.eRenderType eRenderType = (this.fRenderType == 0f) ? EarthUIWidget.eRenderType.Normal : ((0f < this.fRenderType) ? EarthUIWidget.eRenderType.Add : EarthUIWidget.eRenderType.Normal);
		// A change of the float wins over the enum and is reported by returning true. The
		// write-back path below marks the widget changed but returns false.
		if (this.fRenderType != this.m_renderTypeLog)
		{
			this.m_renderTypeLog = this.fRenderType;
			this.m_renderType = eRenderType;
			this.mChanged = true;
			return true;
		}
		if (eRenderType != this.m_renderType)
		{
			switch (this.m_renderType)
			{
			case EarthUIWidget.eRenderType.Normal:
				this.fRenderType = 0f;
				break;
			case EarthUIWidget.eRenderType.Add:
				this.fRenderType = 1f;
				break;
			default:
				this.fRenderType = 0f;
				break;
			}
			this.m_renderTypeLog = this.fRenderType;
			this.mChanged = true;
		}
		return false;
	}

	public void ResetPanel()
	{
		if (this.panel != null)
		{
			this.panel.RemoveWidget(this);
			this.panel.AddWidget(this);
			if (!Application.isPlaying)
			{
				this.panel.SortWidgets();
				this.panel.RebuildAllDrawCalls();
			}
		}
	}
}
