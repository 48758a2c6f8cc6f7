/*
 * Unity component whose Serializable nested class lets an array of name and float length pairs be
 * edited in the inspector.
 */
using UnityEngine;
using System;

public class AnimationClipList : MonoBehaviour {
	public AnimationLength[] animationLengthList;

	[Serializable]
	public class AnimationLength {
		public String name;
		public float length;
	}
}
