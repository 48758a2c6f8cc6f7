/*
 * Loads, plays and releases two particle effects for a warp. Load requests both assets from
 * ExternalMng and skips any slot that already holds a request. WaitLoading is a coroutine that
 * yields each frame until every requested asset reports loaded. Start plays the first effect with
 * the seRURA sound and waits 1.4 seconds; Arrival plays the second and waits 1 second. Unload
 * releases both requests and clears the slots so Load can request them again. If a slot is empty,
 * Start and Arrival end at once without playing anything.
 */
using System.Collections;
using UnityEngine;

public class WarpEffect
{
	/// <summary>
	/// Slot 0 holds the effect played by Start, and slot 1 holds the one played by Arrival.
	/// </summary>
	private ExternalRequest[] warpRequest = new ExternalRequest[2];

	public void Load()
	{
		if (warpRequest[0] == null)
		{
			warpRequest[0] = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_map/MapEffect01/ef_rura01.unity3d", "ef_rura01", typeof(GameObject), 40);
		}
		if (warpRequest[1] == null)
		{
			warpRequest[1] = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_map/MapEffect01/ef_rura02.unity3d", "ef_rura02", typeof(GameObject), 40);
		}
	}

	public IEnumerator WaitLoading()
	{
		if (warpRequest[0] != null)
		{
			while (!warpRequest[0].IsLoaded())
			{
				yield return null;
			}
		}
		if (warpRequest[1] != null)
		{
			while (!warpRequest[1].IsLoaded())
			{
				yield return null;
			}
		}
	}

	public void Unload()
	{
		if (warpRequest[0] != null)
		{
			SingletonMonoBehaviour<ExternalMng>.instance.Unload(warpRequest[0]);
			warpRequest[0] = null;
		}
		if (warpRequest[1] != null)
		{
			SingletonMonoBehaviour<ExternalMng>.instance.Unload(warpRequest[1]);
			warpRequest[1] = null;
		}
	}

	public IEnumerator Start(Transform parent)
	{
		if (warpRequest[0] != null)
		{
			ParticleController particleController = ParticleController.Create((GameObject)warpRequest[0].asset, parent, 6f, ParticleController.Type.WorldScaleY);
			if (particleController != null)
			{
				particleController.Init(9);
				particleController.size = 1f;
				particleController.Play();
			}
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seRURA");
			yield return new WaitForSeconds(1.4f);
		}
	}

	public IEnumerator Arrival(Transform parent)
	{
		if (warpRequest[1] != null)
		{
			ParticleController particleController = ParticleController.Create((GameObject)warpRequest[1].asset, parent, 6f, ParticleController.Type.WorldScaleY);
			if (particleController != null)
			{
				particleController.Init(9);
				particleController.size = 1f;
				particleController.Play();
			}
			yield return new WaitForSeconds(1f);
		}
	}
}
