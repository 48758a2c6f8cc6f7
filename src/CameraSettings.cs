/*
 * Applies the inspector-set field of view to the mission camera at startup.
 */
using UnityEngine;

public class CameraSettings : MonoBehaviour
{
	public float fov = 30.0f;

    void Start ()
    {
		var cam = SingletonMonoBehaviour<uiCameraMng>.instance.GetMissionCamera();
		cam.fieldOfView = fov;
	}
    
}
