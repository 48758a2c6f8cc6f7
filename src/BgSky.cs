/*
 * Draws the far background with pass 0 of this object's material, only while the SkyBoxCam camera
 * renders. The target is CustomEffectMng's main target when post effects are on and that target
 * exists, otherwise the active target.
 */
using UnityEngine;

/// <summary>
/// 遠景を描画するスクリプト
/// </summary>
public class BgSky : MonoBehaviour {

	public BgSky() {}

	private Material	m_material;
	private Camera		m_Camera;

	void Start () {
		m_material = gameObject.GetComponent< MeshRenderer >().material ;
		m_Camera = GameObject.Find( "SkyBoxCam" ).camera ;
	}
	
	void OnRenderObject() {
		// Every camera raises OnRenderObject, so the other cameras are filtered out here.
		if( Camera.current != m_Camera ) {
			return ;
		}

        if (GraphicsUtil.enablePostEffects) {
            if (SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture != null && SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture.IsCreated()) {
                Graphics.Blit(null, SingletonMonoBehaviour<CustomEffectMng>.instance.m_mainTargetTexture, m_material, 0);
            }
        }
        else {
			Graphics.Blit(null, (RenderTexture)null, m_material, 0);			
		}
	}
}
