/*
 * Clears nguiMng's loading operations, then starts eight scenes in a fixed order. Five go through
 * StartSceneOP; euiTopPreLocation, euiScatterEffect and euiEffectBunch go through StartScene.
 */
using UnityEngine;
using Earth;

/// <summary>
/// 起動時に常駐シーンを開始する制御
/// </summary>
public static class euiSceneStart
{
	public static void Start()
	{
		// Common

		SingletonMonoBehaviour<nguiMng>.instance.ClearLoadingOP();

		SingletonMonoBehaviour<nguiMng>.instance.StartSceneOP<euiTopMenu>();
		SingletonMonoBehaviour<nguiMng>.instance.StartSceneOP<euiTopStatus>();
		SingletonMonoBehaviour<nguiMng>.instance.StartSceneOP<euiTopStamina>();
		SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiTopPreLocation>();
		SingletonMonoBehaviour<nguiMng>.instance.StartSceneOP<euiMapScaleBar>();
		SingletonMonoBehaviour<nguiMng>.instance.StartSceneOP<euiMapObjMng>();
		SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiScatterEffect>();

		SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiEffectBunch>();
	}
}
