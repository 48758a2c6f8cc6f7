/*
 * Applies SWITCH_ENABLE to the Camera component cached in Awake, after the base handling.
 */
using UnityEngine;

public class CameraSwitcher : ExMonoBehaviour {

	private Camera _cachedCamera = null;

	void Awake() {
		_cachedCamera = camera;
	}

	public override void SWITCH_ENABLE(bool ___enable) {
		base.SWITCH_ENABLE(___enable);

		if (_cachedCamera != null) {
			_cachedCamera.enabled = ___enable;
		}
	}
};
