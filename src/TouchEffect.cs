/*
 * Manages touch feedback effects keyed by finger id: a hold particle effect that follows the
 * finger, a trail, and one-off tap effects. Finished effects are not destroyed at once. They are
 * stopped and queued in destroyList or destroyTrailList, and MyUpdate, called each frame, destroys
 * them once their particles have died out or the trail's time has passed. Every public method
 * except ScreenToEffectCamera does nothing while isEnable is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TouchEffect
{
	private class FingerEffect
	{
		public class CacheEffect
		{
			public GameObject gameObject;

			public ParticleSystem[] ptclSystemArr;

			/// <summary>
			/// Reparents the instance under the object found at UI/Root (2D) and collects its
			/// particle systems, inactive ones included.
			/// </summary>
			public CacheEffect(GameObject go)
			{
				this.gameObject = go;
				this.gameObject.transform.parent = GameObject.Find("UI/Root (2D)").gameObject.transform;
				this.ptclSystemArr = go.GetComponentsInChildren<ParticleSystem>(true);
			}

			public void Stop()
			{
				int i = 0;
				int count = this.ptclSystemArr.Length;
				while (i < count)
				{
					// Stop(false) affects only that system; its children are already in the array.
					this.ptclSystemArr[i].Stop(false);
					i++;
				}
			}

			/// <summary>
			/// True while any system still has live particles. An effect with no systems reports
			/// dead and is destroyed at the next MyUpdate.
			/// </summary>
			public bool IsAlive()
			{
				bool result = false;
				int i = 0;
				int count = this.ptclSystemArr.Length;
				while (i < count)
				{
					if (this.ptclSystemArr[i].IsAlive(false))
					{
						result = true;
						break;
					}
					i++;
				}
				return result;
			}
		}

		public TrailRenderer trailEffect;

		public TouchEffect.FingerEffect.CacheEffect holdEffect;
	}

	/// <summary>
	/// Records when a trail was released, so it can be destroyed once the trail's time setting has
	/// passed since then.
	/// </summary>
	private class TrailUnit
	{
		public TrailRenderer trailEffect;

		public float deleteTime;

		public TrailUnit(TrailRenderer trail)
		{
			this.trailEffect = trail;
			if (this.trailEffect != null)
			{
				this.deleteTime = Time.realtimeSinceStartup;
			}
		}

		public void MyDestroy()
		{
			if (this.trailEffect != null)
			{
				UnityEngine.Object.Destroy(this.trailEffect.gameObject);
				this.trailEffect = null;
			}
		}

		/// <summary>
		/// Also true when the trail is already gone, so the unit is dropped.
		/// </summary>
		public bool IsDelete()
		{
			return this.trailEffect == null || Time.realtimeSinceStartup - this.deleteTime >= this.trailEffect.time;
		}
	}

	public GameObject trailPrefab;

	public GameObject holdPrefab;

	public GameObject tapPrefab;

	/// <summary>
	/// One entry per finger id, created on first use and kept afterwards.
	/// </summary>
	private Dictionary<int, TouchEffect.FingerEffect> dictEffect = new Dictionary<int, TouchEffect.FingerEffect>();

	private List<TouchEffect.FingerEffect.CacheEffect> destroyList = new List<TouchEffect.FingerEffect.CacheEffect>();

	private List<TouchEffect.TrailUnit> destroyTrailList = new List<TouchEffect.TrailUnit>();

	private bool isEnable;

	private Camera effectCamera;

	public void Begin(int fingerId, Vector3 position)
	{
		if (!this.isEnable)
		{
			return;
		}
		this.GetEffect(fingerId);
	}

	public void BeginHold(int fingerId, Vector3 position)
	{
		if (!this.isEnable)
		{
			return;
		}
		// An existing hold effect for the finger is destroyed at once rather than faded, and then
		// the new one is spawned at the touch point.
		TouchEffect.FingerEffect effect = this.GetEffect(fingerId);
		if (effect != null && this.holdPrefab != null)
		{
			if (effect.holdEffect != null)
			{
				UnityEngine.Object.Destroy(effect.holdEffect.gameObject);
				effect.holdEffect = null;
			}
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(this.holdPrefab, position, Quaternion.identity);
			effect.holdEffect = new TouchEffect.FingerEffect.CacheEffect(go);
		}
	}

	public void Move(int fingerId, Vector3 position)
	{
		if (!this.isEnable)
		{
			return;
		}
		TouchEffect.FingerEffect effect = this.GetEffect(fingerId);
		if (effect != null)
		{
			if (effect.trailEffect != null)
			{
				effect.trailEffect.transform.position = position;
			}
			if (effect.holdEffect != null)
			{
				effect.holdEffect.gameObject.transform.position = position;
			}
		}
	}

	public void EndHold(int fingerId)
	{
		if (!this.isEnable)
		{
			return;
		}
		TouchEffect.FingerEffect effect = this.GetEffect(fingerId);
		if (effect != null && effect.holdEffect != null)
		{
			// Emission stops and the effect is queued, so its remaining particles can finish
			// before MyUpdate destroys it.
			effect.holdEffect.Stop();
			this.destroyList.Add(effect.holdEffect);
			effect.holdEffect = null;
		}
	}

	public void End(int fingerId)
	{
		if (!this.isEnable)
		{
			return;
		}
		TouchEffect.FingerEffect effect = this.GetEffect(fingerId);
		if (effect != null && effect.trailEffect != null)
		{
			// The trail is marked to destroy itself and is also queued; MyUpdate destroys its
			// object after the trail time passes. EndHold then releases any hold effect.
			effect.trailEffect.autodestruct = true;
			this.destroyTrailList.Add(new TouchEffect.TrailUnit(effect.trailEffect));
			effect.trailEffect = null;
		}
		this.EndHold(fingerId);
	}

	public void Tap(int fingerId, Vector3 position)
	{
		if (!this.isEnable)
		{
			return;
		}
		if (SingletonMonoBehaviour<system>.instance.EDIT)
		{
			return;
		}
		if (this.tapPrefab != null)
		{
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(this.tapPrefab, position, Quaternion.identity);
			TouchEffect.FingerEffect.CacheEffect item = new TouchEffect.FingerEffect.CacheEffect(go);
			this.destroyList.Add(item);
		}
	}

	public void MyUpdate()
	{
		if (!this.isEnable)
		{
			return;
		}
		// Walks backwards so that removing an entry does not skip the next one.
		for (int i = this.destroyList.Count - 1; i >= 0; i--)
		{
			if (!this.destroyList[i].IsAlive())
			{
				UnityEngine.Object.Destroy(this.destroyList[i].gameObject);
				this.destroyList.Remove(this.destroyList[i]);
			}
		}
		for (int j = this.destroyTrailList.Count - 1; j >= 0; j--)
		{
			if (this.destroyTrailList[j].IsDelete())
			{
				this.destroyTrailList[j].MyDestroy();
				this.destroyTrailList.Remove(this.destroyTrailList[j]);
			}
		}
	}

	/// <summary>
	/// Lazily caches the camera on the parent of the NGUI panel parent and maps the screen point to
	/// 0.4 units in front of it. Returns zero when no camera is found.
	/// </summary>
	public Vector3 ScreenToEffectCamera(Vector2 screenPos)
	{
		if (this.effectCamera == null)
		{
			this.effectCamera = SingletonMonoBehaviour<nguiMng>.instance.panelParent.parent.GetComponent<Camera>();
		}
		if (this.effectCamera != null)
		{
			return this.effectCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 0.4f));
		}
		return Vector3.zero;
	}

	private TouchEffect.FingerEffect GetEffect(int fingerId)
	{
		// Returns null in EDIT mode, so the per-finger methods skip their work then.
		if (SingletonMonoBehaviour<system>.instance.EDIT)
		{
			return null;
		}
		if (!this.dictEffect.ContainsKey(fingerId))
		{
			this.dictEffect.Add(fingerId, new TouchEffect.FingerEffect());
		}
		return this.dictEffect[fingerId];
	}
}
