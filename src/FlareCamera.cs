/*
 * Before each cull, this camera renders into CustomEffectMng's main render texture when post
 * effects are on and that texture exists and is created. Otherwise it renders straight to the main
 * display's color and depth buffers.
 */
using UnityEngine;

public class FlareCamera : MonoBehaviour
{
	//-------------------------------------------------------------
	// UnityMethod
	//-------------------------------------------------------------
	void OnPreCull ()
	{
		if(GraphicsUtil.enablePostEffects &&
		   CustomEffectMng.instance.m_mainTargetTexture != null &&
		   CustomEffectMng.instance.m_mainTargetTexture.IsCreated() == true) {
			camera.SetTargetBuffers( CustomEffectMng.instance.m_mainTargetTexture.colorBuffer, CustomEffectMng.instance.m_mainTargetTexture.depthBuffer );
		}
		else
		{
			camera.SetTargetBuffers( Display.main.colorBuffer, Display.main.depthBuffer );
		}
	}
}
