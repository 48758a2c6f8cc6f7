/*
 * Scales the start size of particle systems found on this object and its children by the world X
 * scale, once at Start.
 */
using UnityEngine;

public class BaseShurikenEffectScale : MonoBehaviour {
	void Start () {
		// Only the X axis counts; Y and Z scale are ignored.
		float scale = transform.lossyScale.x;
		ParticleSystem[] childrenPS = gameObject.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < childrenPS.Length; i++) {
			childrenPS[i].startSize *= scale;
		}
	}
}
