/*
 * Holds one reward icon's object, bounds and load callback; WaitLoadIcon is a coroutine that waits
 * each frame until the icon either fails or becomes enabled, then runs OnLoadEndAction once.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Earth.Battle
{
	public class ItemIconSet
	{
		public Bounds bounds;

		public euiIconItem icon;

		public GameObject button;

		public GameObject gameObject;

		public BattleTreasureItemDetail showItemDetailModule;

		public Action OnLoadEndAction;

		public object extendValue;

		public IEnumerator WaitLoadIcon()
		{
			// If icon is null, as it is for dummies from ItemIcon.CreateDummy, the loop ends at
			// once and OnLoadEndAction never runs.
			while (icon != null)
			{
				// An error also ends the wait through the same callback, so the callback must
				// handle an icon whose panel never loaded.
				if (icon.isError)
				{
					loadEndAction();
					break;
				}
				if (icon.isEnable)
				{
					loadEndAction();
					break;
				}
				yield return null;
			}
		}

		private void loadEndAction()
		{
			if (OnLoadEndAction != null)
			{
				OnLoadEndAction();
			}
		}
	}
}
