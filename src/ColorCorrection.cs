/*
 * Applies pass 3 of CustomEffectMng's copy material to every image this camera renders.
 */
using UnityEngine;

/// <summary>
/// 受け取ったシーンに色補正をかける
/// </summary>
public class ColorCorrection : MonoBehaviour {

	void OnRenderImage (RenderTexture src, RenderTexture dst) {
		Graphics.Blit (src, dst, SingletonMonoBehaviour<CustomEffectMng>.instance.m_copy_material, 3);
	}	
}
