/*
 * Opens an item's detail popup when its icon is tapped or long-pressed. The touch is ignored while
 * an item, equip or skill detail scene is already active. OnTouchItemBegin is raised before the
 * popup opens, and OnTouchItemEnd is raised from its close callback.
 */
using System;
using UnityEngine;

public class BattleTreasureItemDetail : MonoBehaviour
{
	public System.Action OnTouchItemBegin;
	public System.Action OnTouchItemEnd;

	void Start()
	{
		var icon = this.GetComponent<euiIconItem>();
		icon.SetTouchEvent(OnTouchItem, true);
		icon.SetTouchEventLong(OnTouchItem, true);
	}

	void OnTouchItemDummy(euiIconItem icon)
	{
	}

	void OnTouchItem(euiIconItem icon)
	{
		if (this.IsActiveDetail()) return;
		if (icon == null) return;

		if (OnTouchItemBegin != null)
		{
			OnTouchItemBegin();
		}

		// Sets the detail's render queue 100 above the euiEffectBunch queue, so the popup draws
		// over the battle effects.
		icon.detailRenderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiEffectBunch>() + 100;
		icon.OpenDetail(null, false, () =>
		{
			if (OnTouchItemEnd != null)
			{
				OnTouchItemEnd();
			}
		}, null);
	}

	private bool IsActiveDetail()
	{
		if (SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiItemDetail>())
		{
			return true;
		}
		if (SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiEquipDetail>())
		{
			return true;
		}
		if (SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiSkillDetail>())
		{
			return true;
		}

		return false;
	}
}
