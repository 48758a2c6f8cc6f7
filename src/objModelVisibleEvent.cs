/*
 * Keeps the given Animator enabled only while a renderer on this object is seen by a camera; it
 * starts disabled.
 */
using UnityEngine;

public class objModelVisibleEvent : MonoBehaviour
{
	[SerializeField]
	public Animator animator;

	public void Initialize(Animator _animator)
	{
		animator = _animator;
		if ((bool)animator)
		{
			animator.enabled = false;
		}
	}

	private void OnBecameInvisible()
	{
		if ((bool)animator)
		{
			animator.enabled = false;
		}
	}

	private void OnBecameVisible()
	{
		if ((bool)animator)
		{
			animator.enabled = true;
		}
	}
}
