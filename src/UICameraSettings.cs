/*
 * Asset holding touch thresholds; Range limits their Inspector values to 5–60.
 */
using UnityEngine;

public class UICameraSettings : ScriptableObject
{
	// タッチがドラッグになるしきい値
	[Range(5, 60)]
	public float touchDragThreshold = 40;

	[Range(5, 60)]
	public float touchClickThreshold = 30;
}
