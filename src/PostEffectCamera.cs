/*
 * After this camera renders, runs the manager's effect chain, or does nothing when no manager
 * exists.
 */
using UnityEngine;

public class PostEffectCamera : MonoBehaviour
{
	[ImageEffectOpaque]
	void OnPostRender () 
	{
		if (SingletonMonoBehaviour< CustomEffectMng >.instance == null) {
			return;
		}
	    SingletonMonoBehaviour< CustomEffectMng >.instance.EffectProcess ();
	}
}
