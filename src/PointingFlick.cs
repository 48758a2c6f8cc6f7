/*
 * Detects horizontal flicks from the PointingMng on the same object and reports them through
 * OnFlickAction as FlickLeft or FlickRight. OnPress and OnRelease set flags that Update reads. The
 * component disables itself in Awake and whenever it has no handler, so it only runs while
 * something else enables it.
 */
using UnityEngine;

[RequireComponent(typeof(PointingMng))]
public class PointingFlick : MonoBehaviour {

	public delegate void FlickAction(int dir);
	public const int FlickLeft = 1;
	public const int FlickRight = 2;

	public FlickAction OnFlickAction;

	[SerializeField]
	private float flickDotThreshhold = 20f;

	private PointingMng pointingMng;

	private bool  pointingPress = false;
	private bool  pointingRelease = false;
	private Vector2 pointingPressPos;

	public void OnPress() {
		pointingPress = true;
	}

	public void OnRelease() {
		pointingPress = false;
		pointingRelease = true;
	}

	void Start () {
		pointingMng = GetComponent<PointingMng>();
	}

	/// <summary>
	/// Each enable starts from a clean state, so a stale press or release does not fire a flick.
	/// </summary>
	void OnEnable() {
		pointingPress = false;
		pointingRelease = false;
	}

	void Awake() {
		enabled = false;
	}

	void Update () {
		if (pointingMng == null) {
			return;
		}

		if (pointingPress == false && pointingRelease == false) {
			return;
		}

		if (OnFlickAction == null) {
			enabled = false;
			return;
		}

		PointingMng.InputData inputDat;
		inputDat = pointingMng.Get();
		if (inputDat != null && inputDat.fingers.Length > 0) {

			// Once the first finger drags, pressing stops, so the start position stays at the last
			// point sampled before the drag.
			if (inputDat.fingers[0].moveState == PointingMng.MoveStatus.Drag) {	
				pointingPress = false;
			}

			if (pointingPress == true) {
				pointingPressPos = inputDat.fingers[0].beforePos;
			}
			if (pointingRelease == true) {
				// Example with the default threshold of 20: a press at x 100 and a release at x
				// 130 gives 30, which is a right flick, while a move of 20 or less in either
				// direction reports nothing.
				Vector2 releaseDot;
				releaseDot = inputDat.fingers[0].pos - pointingPressPos;

				if (releaseDot.x > flickDotThreshhold && OnFlickAction != null) {
					OnFlickAction(FlickRight);
				}

				if (releaseDot.x < -flickDotThreshhold && OnFlickAction != null) {
					OnFlickAction(FlickLeft);
				}
				pointingPress = false;
				pointingRelease = false;
			}
		}
	}

	//====================================
	#region public method
	//====================================
	static public bool IsLeftFlick(int dir) {
		return dir == FlickLeft;
	}

	static public bool IsRightFlick(int dir) {
		return dir == FlickRight;
	}
	#endregion
}
