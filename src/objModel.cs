/*
 * Forwards animator commands to every Animator on this object and its children. Each public method
 * first calls Setup2 to collect the child animators again, so animators added or removed since the
 * last call are picked up. It then applies the same parameter, trigger or speed to each animator
 * that has a controller. The bool results report only whether the array was set, not whether any
 * animator had a controller.
 */
using UnityEngine;

public class objModel : MonoBehaviour
{
	private Animator[] animators;

	public void Setup2()
	{
		animators = GetComponentsInChildren<Animator>();
	}

	public void ResetAnimation()
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				// Restarts the Idle state on layer 0 from its start; Update(0f) applies that pose
				// now rather than on the next frame.
				animator.Play("Idle", 0, 0f);
				animator.Update(0f);
			}
		}
	}

	public bool AnimationInteger(string name, int value)
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
					animator.SetInteger(name, value);
				}
			}
			return true;
		}
		return false;
	}

	public bool AnimationFloat(string name, float value)
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
					animator.SetFloat(name, value);
				}
			}
			return true;
		}
		return false;
	}

	public bool AnimationBool(string name, bool enable)
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
					animator.SetBool(name, enable);
				}
			}
			return true;
		}
		return false;
	}

	public bool AnimationTrigger(string name)
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
					animator.SetTrigger(name);
				}
			}
			return true;
		}
		return false;
	}

	public bool AnimationIsState(int nameHash)
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
					// Only the first animator with a controller is checked, and only on layer 0;
					// any later animators are ignored.
					return animator.GetCurrentAnimatorStateInfo(0).nameHash == nameHash;
				}
			}
		}
		return false;
	}

	public bool AnimationIsState(string name)
	{
		return AnimationIsState(Animator.StringToHash(name));
	}

	public bool AnimationSpeed(float speed)
	{
		Setup2();
		if (animators != null)
		{
			foreach (Animator animator in animators)
			{
				if (animator.runtimeAnimatorController != null)
				{
					animator.speed = speed;
				}
			}
			return true;
		}
		return false;
	}
}
