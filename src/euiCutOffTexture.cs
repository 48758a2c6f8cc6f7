/// <summary>
/// Shows a texture through a material built from a cutoff gauge shader, and value drives the
/// shader's _Cutoff. Load creates the UITexture child once. LoadTex requests the asset, and when it
/// arrives the material is built from either a Texture or a Sprite's texture, then given the
/// current value. UnloadTex destroys the material and unloads the loader, and Unload runs it before
/// the base unload.
/// </summary>
public class euiCutOffTexture : euiLayout
{
	UITexture m_texUI = null;
	string m_texName = null;
	nguiLoaderBase m_texLoader = null;
	eUIResType m_texType = eUIResType.Texture;
	float m_value = 0.0f;

	public void Load()
	{
		if (m_texUI == null)
		{
			var obj = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("tex", -1);
			uiUtil.SetParent(obj.transform, m_transform);
			m_texUI = obj.AddComponent<UITexture>();
			uiUtil.SetActive(m_texUI.gameObject, m_visible);
		}
	}

	public void LoadTex(string texName, eUIResType texType)
	{
		// The previous material and loader are released first, so only one texture request is held
		// at a time.
		UnloadTex();

		m_texName = texName;
		m_texType = texType;
		m_texLoader = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(m_texName, m_texType, loadPriority);
		m_texLoader.RegisterCallBackOnLoaded(OnLoadedTex);
	}

	void OnLoadedTex(nguiLoaderBase loader)
	{
		if (loader != null)
		{
			// The loader is released as soon as it loads, and the asset is then fetched by name
			// through GetAsset.
			SingletonMonoBehaviour<nguiResourceMng>.instance.Release(loader as nguiLoader);
		}

		// If Load has not created m_texUI yet, no material is built, and a later Load does not
		// retry.
		if (m_texUI != null && !string.IsNullOrEmpty(m_texName))
		{
			// If the shader is not found, nothing is applied and the texture stays without a
			// material.
			UnityEngine.Shader sh = UnityEngine.Shader.Find("Custom/UISpriteCircleGauge");
			if (sh != null)
			{
				var mat = new UnityEngine.Material(sh);
				mat.hideFlags = UnityEngine.HideFlags.DontSave;
				UnityEngine.Texture tex = null;
				// Any other resource type leaves tex null, so the material gets no main texture.
				switch (m_texType)
				{
				case eUIResType.Texture: tex = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(m_texName, m_texType) as UnityEngine.Texture2D; break;
				case eUIResType.Sprite:
					{
						UnityEngine.Sprite spr = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(m_texName, m_texType) as UnityEngine.Sprite;
						tex = spr != null ? spr.texture : null;
					}
					break;
				}

				mat.SetTexture("_MainTex", tex);
				m_texUI.material = mat;

				// This applies a value that was set before the texture finished loading.
				UpdateValue();
			}
		}
	}

	public override void Unload()
	{
		UnloadTex();
		base.Unload();
	}

	public void UnloadTex()
	{
		if (m_texUI != null)
		{
			SystemUtil.Destroy(m_texUI.material);
			m_texUI.material = null;
		}
		if (m_texLoader != null)
		{
			SingletonMonoBehaviour<nguiResourceMng>.instance.Unload(m_texLoader);
			m_texLoader = null;
		}
	}

	public override bool isLoaded
	{
		get
		{
			if (m_texLoader != null && !m_texLoader.isLoaded)
			{
				return false;
			}
			return true;
		}
	}

	public override bool isError
	{
		get
		{
			if (m_texLoader != null)
			{
				if (m_texLoader.isError)
				{
					return true;
				}
			}
			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		if (m_texLoader != null)
		{
			SingletonMonoBehaviour<nguiResourceMng>.instance.ChangePriority(m_texLoader as nguiLoader, pri);
		}
	}

	/// <summary>
	/// The state is saved even before Load, and Load applies it when it creates the child.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
			if (m_texUI != null)
			{
				uiUtil.SetActive(m_texUI.gameObject, m_visible);
			}
		}
	}

	public UITexture texUI
	{
		get
		{
			return m_texUI;
		}
	}

	public float value
	{
		get
		{
			return m_value;
		}
		set
		{
			// Unchanged values skip the material writes.
			if (m_value != value)
			{
				m_value = value;
				UpdateValue();
			}
		}
	}

	void UpdateValue()
	{
		if (m_texUI != null && m_texUI.material != null)
		{
			m_texUI.material.SetFloat("_Cutoff", m_value);
			// The value is written to the UITexture material and, when present, to its draw call's
			// dynamic material.
			if (m_texUI.drawCall != null && m_texUI.drawCall.dynamicMaterial != null)
			{
				m_texUI.drawCall.dynamicMaterial.SetFloat("_Cutoff", m_value);
			}
		}
	}
}
