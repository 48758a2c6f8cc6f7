using UnityEngine;

public class BaseObjBillboard : MonoBehaviour {
	/// <summary>
	/// The target camera.
	/// </summary>
	public Transform targetCamera;


	/// <summary>
	/// The offset target.
	/// </summary>
	public Vector3 offsetTarget = Vector3.zero;

	private bool offset_use;
	private Transform offset;

	/// <summary>
	/// The offset rotation.
	/// </summary>
	private Vector3 offsetRotation = Vector3.zero;

	private bool offset_rotation_use;
	
	void Start () {
		if (targetCamera == null) {
			GameObject cameraObject = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.gameObject;
			if (cameraObject != null) {
				targetCamera = cameraObject.transform;
			}
			if (targetCamera == null) {
				cameraObject = GameObject.Find ("DBG_camera");
				targetCamera = cameraObject.transform.FindChild ("camera/cam_model");
			}
		}
	}
	
	/// <summary>
	/// Runs after Update so the facing uses the camera's final pose for this frame.
	/// </summary>
	void LateUpdate () {
		if (targetCamera != null) {

			Vector3 pos = targetCamera.position;
			Vector3 up = targetCamera.up;
			if(offset_use){
				// The helper is aimed and its local rotation copied here, matching world facing
				// only when both parents share rotation.
				offset.LookAt(pos, up);
				gameObject.transform.localRotation = offset.localRotation;
			}else{
				transform.LookAt (pos, up);
			}
			
			// Applied after LookAt in local axes, so the extra turn is reset each frame rather
			// than accumulating.
			if(offset_rotation_use){
				transform.Rotate(offsetRotation);
			}
		}
	}

	/// <summary>
	/// Sets the offset target.
	/// </summary>
	/// <param name="offsetObject">Offset object.</param>
	public void SetOffsetTarget(GameObject offsetObject){
		offset = offsetObject.transform;
		offset_use = true;
	}

	/// <summary>
	/// Sets the offset rotation.
	/// </summary>
	/// <param name="ofsRot">Offset rotation.</param>
	public void SetOffsetRotation(Vector3 ofsRot){
		offsetRotation = ofsRot;
		offset_rotation_use = true;
	}
}
