/*
 * Turns weapon mesh renderers on or off from integer parameters. Awake finds the renderers among
 * active children by name; the ForceInit methods search again including inactive children.
 * Whenever an avatar is set and is not wholly visible, each toggle hides its renderers whatever
 * the parameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponAnimEvent : MonoBehaviour
{
	private List<Renderer> allRendererList = new List<Renderer>();

	private Renderer renderer_00;

	private Renderer renderer_01;

	private AvatarModel avatar;

	private Renderer renderer_a;

	private void Awake()
	{
		FindWeaponRenderers(false);
	}

	public void SetAvatar(AvatarModel in_avatar)
	{
		avatar = in_avatar;
	}

	public void ArrowVisible(int param)
	{
		if (!(renderer_a == null))
		{
			if (avatar != null && !avatar.IsWholeVisible())
			{
				renderer_a.enabled = false;
			}
			else
			{
				// Only a parameter of 1 shows the arrow; any other value hides it.
				renderer_a.enabled = ((param == 1) ? true : false);
			}
		}
	}

	public void BoomerangVisible(int param)
	{
		if (!(renderer_00 == null))
		{
			if (avatar != null && !avatar.IsWholeVisible())
			{
				renderer_00.enabled = false;
				renderer_01.enabled = false;
			}
			else
			{
				// 0 hides both pieces, 1 shows only the first, and 2 shows both; any other value
				// leaves them unchanged.
				switch (param)
				{
				case 0:
					renderer_00.enabled = false;
					renderer_01.enabled = false;
					break;
				case 1:
					renderer_00.enabled = true;
					renderer_01.enabled = false;
					break;
				case 2:
					renderer_00.enabled = true;
					renderer_01.enabled = true;
					break;
				}
			}
		}
	}

	private void WhipVisible(int param)
	{
		if (!(renderer_00 == null) && !(renderer_01 == null))
		{
			if (avatar != null && !avatar.IsWholeVisible())
			{
				renderer_00.enabled = false;
				renderer_01.enabled = false;
			}
			else
			{
				// Exactly one piece is shown: the first for 0, and the second for any other value.
				renderer_00.enabled = ((param == 0) ? true : false);
				renderer_01.enabled = !renderer_00.enabled;
			}
		}
	}

	public void WhipForceInit()
	{
		FindWeaponRenderers(true);
		WhipVisible(0);
	}

	public void WeaponForceInit()
	{
		FindWeaponRenderers(true);
		for (int i = 0; i < allRendererList.Count; i++)
		{
			allRendererList[i].enabled = false;
		}
	}

	private void FindWeaponRenderers(bool includeInactive)
	{
		// The renderer fields are not reset, so a renderer found by an earlier scan stays assigned
		// when nothing matches now.
		allRendererList.Clear();
		GetComponentsInChildren(includeInactive, allRendererList);
		for (int i = 0; i < allRendererList.Count; i++)
		{
			// When several renderers match the same pattern, the last one in the list wins.
			if (allRendererList[i].name.Contains("bo00") || allRendererList[i].name.Contains("mc00"))
			{
				renderer_00 = allRendererList[i];
			}
			else if (allRendererList[i].name.Contains("bo01") || allRendererList[i].name.Contains("mc01"))
			{
				renderer_01 = allRendererList[i];
			}
			else if (allRendererList[i].name.Contains("_ya"))
			{
				renderer_a = allRendererList[i];
			}
		}
	}
}
