/*
 * Each LateUpdate turns this object toward the main camera's position, whose transform is cached
 * once in Awake.
 */
using UnityEngine;

public class BillboardParts : MonoBehaviour
{
	private Transform _camera;
	private Transform _transform;

	private void Awake() {
		_camera = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.transform;
		_transform = transform;
	}

	private void LateUpdate() {
		_transform.LookAt(_camera.position);
	}
}
