/*
 * Calls Unload on the SubUnit passed to Init when this component is destroyed.
 */
using UnityEngine;

public class SubAutoUnloader : MonoBehaviour {

	SubUnit unit;

	public void Init( SubUnit un ) {
		unit = un;
	}

	private void OnDestroy() {
		if( unit != null ) {
			unit.Unload();
		}
		unit = null;
	}
}
