/*
 * The base for screen filters. Start decides m_is_supported from image-effect support and from the
 * shader, and caches the offset property IDs. IsProc needs the component enabled, supported and
 * switched on through ProcSwitch. The two-argument EffectProcess passes the default offsets
 * (1,1,0,0) to the four-argument form, which sets them and copies through CustomEffectMng.
 */
using UnityEngine;

/// <summary>
/// フィルタをかけるクラスの親仕様書
/// </summary>
public class CustomEffectBase : MonoBehaviour {
	//shaderファイル指定
	public Shader	m_shader;
	protected Material m_material;

	public bool	m_is_proc;
	public bool	m_is_supported;

	//Shaderのパラメーター名指定用
	protected int	m_posOffsetId;
	protected int	m_uvOffsetId;

	protected readonly Vector4 m_defaultOffset = new Vector4(1,1,0,0);

	public virtual void ProcSwitch(bool flag) {
		m_is_proc	= flag;
	}

	public virtual bool IsProc() {
		return	enabled && m_is_supported && m_is_proc;
	}

	protected virtual void Start () {
		m_is_supported = true;		
		if (!SystemInfo.supportsImageEffects) {
			m_is_supported = false;
		}
		if (!m_shader || !m_shader.isSupported) {
			m_is_supported	= false;
		}
		
		//パラメーター名からIDを取得してインナーに保存、以下でその保存したIDを使用してShader指定、操作を行う。
		m_posOffsetId	= Shader.PropertyToID("_PosOfs");
		m_uvOffsetId	= Shader.PropertyToID("_UVOfs");
	}

	public virtual void MyUpdate() {
	}

	/// <summary>
	/// Material情報。自動でインスタンス生成。
	/// </summary>
	protected Material	material {
		get {
			if (m_material == null) {
				// Created lazily on first read, hidden and never saved with the scene.
				m_material = new Material (m_shader);
				m_material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_material;
		}
	}

	public virtual void EffectProcess(RenderTexture source, RenderTexture destination) {
		EffectProcess(source, destination,m_defaultOffset,m_defaultOffset);
	}

	public virtual	void EffectProcess(RenderTexture source, RenderTexture destination,Vector4 posOffset,Vector4 uvOffset) {
		// This uses the field, not the property, so m_material must already have been created
		// through the material property.
		m_material.SetVector(m_posOffsetId,posOffset);
		m_material.SetVector(m_uvOffsetId,uvOffset);
	    SingletonMonoBehaviour<CustomEffectMng>.instance.Copy (source,destination);
	}
}
