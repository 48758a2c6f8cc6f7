/*
 * Stores colour-ramp textures and the chosen filter type. IsProc always returns false and both
 * EffectProcess overloads are empty, so it never draws anything itself. GetTexture maps the filter
 * type to a ramp index.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 色補正フィルター関係.
/// </summary>
public class ColorCorrectionCustom : CustomEffectBase {
	public Texture				textureRamp;				//!< 色補正用カラーランプのテクスチャ
	public List<Texture>		m_rampTextures;
	public float				m_ratio = 1.0f;			//!< フィルタの濃度

	public enum FilterType
	{
		None = 0,
		Night,
		Sepia,
		SP,

		Count
	};

	public FilterType			m_filterType;			//!< フィルターの種類.

	protected override void Start () {
		base.Start();

		if(!m_is_supported) {
			return;
		}

		// Reset to None only when the effect is supported.
		m_filterType		= FilterType.None;
	}

	public override bool IsProc() {
		return	false;
	}

	public override void ProcSwitch(bool flag) {
		base.ProcSwitch(flag);
	}

	public override void MyUpdate() {
		base.MyUpdate();
	}

	/// <summary>
	/// テクスチャを取得
	/// </summary>
	/// <returns></returns>
	public Texture GetTexture() {
		// Shifts by one and clamps to 0..2: None and Night give 0, Sepia 1, SP 2, and Count also
		// gives 2.
		int id = (int)m_filterType - 1;
		if (id < 0) {
			id = 0;
		}

		if (id >= (int)FilterType.Count - 1) {
			id = (int)FilterType.Count - 2;
		}

		return m_rampTextures[id];
	}
	/// <summary>
	/// フィルタをかける処理.
	/// </summary>
	public override void EffectProcess(RenderTexture source, RenderTexture destination,Vector4 posOffset,Vector4 uvOffset) {
	}


	/// <summary>
	/// フィルタをかける処理.
	/// </summary>
	public override void EffectProcess(RenderTexture source, RenderTexture destination) {
	}
}
