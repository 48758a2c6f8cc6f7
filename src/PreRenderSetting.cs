/*
 * Each frame, before culling, refreshes the scene's main lighting parameters.
 */
using UnityEngine;

// スクリーンエフェクト用カメラに設置して使うスクリプト
public class PreRenderSetting : MonoBehaviour {

	public void OnPreCull()
  {
    SingletonMonoBehaviour<Scene>.instance.UpdateMainLightingParameter(); 
	}
	
}
