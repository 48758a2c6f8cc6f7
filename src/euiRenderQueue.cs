/*
 * Picks the UI layer from a render queue, using the UI layer below After3D_Bottom and the after-3D
 * layer from 15000 up. Set writes startingRenderQueue, depth and the layer only when the queue or
 * depth differs.
 */
using UnityEngine;

public static class euiRenderQueue
{
	public const int Bottom				=  1000;
	public const int Top				=  5000;
	public const int After3D_Bottom		= 15000;
	public const int After3D_Top		= 20000;

	public static int ToLayer( int renderQueue )
	{
		return (renderQueue < After3D_Bottom) ? SingletonMonoBehaviour<nguiMng>.instance.layerUI : SingletonMonoBehaviour<nguiMng>.instance.layerUIAfter3D;
	}

	public static void Set( UIPanel panel, int renderQueue )
	{
		if( panel != null ){
			if( panel.startingRenderQueue != renderQueue || panel.depth != renderQueue ){
				panel.startingRenderQueue = renderQueue;
				panel.depth = renderQueue;
				uiUtil.SetLayer( panel.cachedTransform, ToLayer( renderQueue ) );
			}
		}
	}
}
