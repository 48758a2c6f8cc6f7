/*
 * Serializable pair of a joint Transform and its float effect, editable in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class NonAffectedJoints {
	public Transform joint;
	public float effect;
}
