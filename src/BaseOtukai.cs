using UnityEngine;

public class BaseOtukai : MonoBehaviour {
	/// <summary>
	/// Holds an animator reference only; this component has no behaviour of its own.
	/// </summary>
	public RuntimeAnimatorController m_testAnim;

	// Use this for initialization
	void Awake () {
	}
}
