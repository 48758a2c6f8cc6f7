using UnityEngine;

/// <summary>
///   Base class for image effects.
/// </summary>
[AddComponentMenu("")]
[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour {
	/// <summary>
	///   Provides a shader property that is set in the inspector
	//    and a material instantiated from the shader
	/// </summary>
	public Shader shader;
	/// <summary>
	/// Made on first use by the material property and destroyed on disable or destroy.
	/// </summary>
	Material
		m_Material;
	
	/// <summary>
	/// Runs once; if support is missing the component switches itself off so no rendering code
	/// runs.
	/// </summary>
	protected virtual void Start() {
		// Disable if we don't support image effects
		if (!SystemInfo.supportsImageEffects) {
			// Return at once, since the shader check below adds nothing once the effect is off.
			enabled = false;
			return;
		}
		
		// Disable the image effect if the shader can't
		// run on the users graphics card
		if (!shader || !shader.isSupported) {
			enabled = false;
		}
	}

	protected Material material {
		get
		{
			if (m_Material == null)
			{
				// Built lazily so an effect disabled in Start never creates a material; a later
				// call after OnDisable builds a fresh one.
				m_Material = new Material(shader);
				// Kept out of the scene and out of saving, so it must be destroyed by hand below
				// or it leaks.
				m_Material.hideFlags = HideFlags.HideAndDontSave;

				
			}
			return m_Material;
		}
	}
	
	/// <summary>
	/// Destroying on disable means re-enabling rebuilds the material on the next read of material.
	/// </summary>
	protected virtual void OnDisable() {
		if (m_Material) {
			DestroyImmediate(m_Material);
		}
	}
	
	// When the script is destroyed, destroy the material
	protected virtual void OnDestroy()
	{
		if (m_Material)
		{
			DestroyImmediate(m_Material);
		}
	}
}
