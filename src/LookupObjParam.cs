/*
 * Inspector-set timings and curves; LookupObj loads them from a prefab and reads lookObjTime and
 * missionCameraCurve.
 */
using UnityEngine;

public class LookupObjParam : MonoBehaviour
{
	public float zoomInTime = 1f;

	public float lookObjTime = 1f;

	public AnimationCurve zoomInCurve = new AnimationCurve();

	public AnimationCurve missionCameraCurve = new AnimationCurve();
}
