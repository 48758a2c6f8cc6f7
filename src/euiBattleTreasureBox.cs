/*
 * Shows one battle-result reward as a treasure box, its item icon and, for silver or gold rewards,
 * a rarity effect. Load reads the Property flags to request the box asset and build the icon and
 * effect as child layouts. Init instantiates the box once its asset is loaded, hides it and hooks
 * its animation events. OpenBox and SetVisible queue coroutines on one shared runner, and those
 * coroutines wait for the instantiated box, so they may be called before Init. The box's "open"
 * animation event is what reveals the icon.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Text;
using Earth;
using Earth.Battle;
using Earth.Util;
using Earth.Util.Extentions;

public class euiBattleTreasureBox : euiLayout
{
	/// <summary>
	/// Flags pick which parts are built: useBoxUI loads the box and possibly the effect, useItemUI
	/// builds the icon, and useBoxInAnim plays the "open2" entry animation on display.
	/// </summary>
	public struct Property
	{
		public infoItem2 info;
		public bool leaderBonus;
		public bool missionReward;

		public bool useBoxUI;
		public bool useItemUI;
		public bool useBoxInAnim;
		public int effectRenderQueue;

		/// <summary>
		/// Load ignores a Property whose info is null.
		/// </summary>
		public bool IsValid() { return info != null; }
		/// <summary>
		/// Enables every part; leaderBonus and missionReward stay false.
		/// </summary>
		public static Property Identity(infoItem2 info, int effectRenderQueue = 0)
		{
			return new Property()
			{
				info = info,
				useBoxUI = true,
				useItemUI = true,
				useBoxInAnim = true,
				effectRenderQueue = effectRenderQueue,
			};
		}
		/// <summary>
		/// With no box there is no "open" event, so DoDisp shows the icon directly instead.
		/// </summary>
		public static Property ItemOnly(infoItem2 info)
		{
			var res = Identity (info);
			res.useBoxUI = false;
			res.useBoxInAnim = false;
			return res;
		}
		/// <summary>
		/// The effect can still be created here, since it depends only on useBoxUI and rarity.
		/// </summary>
		public static Property BoxOnly(infoItem2 info, int effectRenderQueue = 0)
		{
			var res = Identity (info, effectRenderQueue);
			res.useItemUI = false;
			res.useBoxInAnim = false;
			return res;
		}
	}
	
	
	/// <summary>
	/// Used as the icon's depth and as the minimum depth applied to the whole layout when shown.
	/// </summary>
	const int TreasureBoxUIDepth = 50;
	
	nguiObject treasureBoxUI;
	Transform treasureBoxRootTrans;
	Transform treasureBoxAnimTrans;
	euiIconItem itemUI;
	euiBattleTreasureEffect effectUI;
	/// <summary>
	/// Chosen in Load from whether the box is a sack, and played in DoOpenBox.
	/// </summary>
	string openSeId;

	/// <summary>
	/// Shared by the OpenBox and SetVisible coroutines; Unload disposes it and sets it to null.
	/// </summary>
	Earth.Util.CoroutineRunner runner = new Earth.Util.CoroutineRunner ();

	Property property;
	public void Load(Property property)
	{
		if (!property.IsValid ())
			return;

		this.property = property;

		// The null checks mean a repeated Load keeps the parts already built, while the stored
		// property is still replaced.
		if (property.useBoxUI && treasureBoxUI == null)
		{
			// The asset name is "Result_" followed by the box id that TreasureRewards gives for
			// the reward.
			var sb = new StringBuilder("Result_");
			sb.Append(TreasureRewards.GetBoxId(property.info));
			treasureBoxUI = LoadObject(sb.ToString());

			var isSack = Item.IsSack(TreasureRewards.GetBoxId(property.info));
			openSeId = isSack ? "seOPENBOX_CLOTH" : "seOPENBOX";
		}

		// effect
		if (property.useBoxUI && effectUI == null
			&& TreasureRewards.ContainsRarity(property.info, true, "silver", "gold"))
		{
			// Setup only starts an asynchronous load inside the effect, so the effect may not be
			// ready when OpenBox runs.
			effectUI = AddLayout<euiBattleTreasureEffect>(this.m_transform);
			effectUI.Setup(property.info, property.effectRenderQueue);
		}

		// item (non-box)
		if (property.useItemUI && itemUI == null)
		{
			itemUI = AddLayout<euiIconItem>(this.m_transform);
			{
				itemUI.dispSetting.depth = TreasureBoxUIDepth;
				var id = property.info.id;
				// Currency sets only countNum. Other items show a count unless they are unique
				// equipment, or a unique skill that is not food. For example, unique equipment
				// gives dispNum false, while non-unique equipment gives true.
				if (Item.IsCurrency(id))
					itemUI.dispSetting.countNum = property.info.num;
				else
				{
					var dispNum = true;
					if (property.info.isUnique)
					{
						dispNum &= !Item.IsEquipment(id);
						dispNum &= !Item.IsSkill(id) || Item.IsFood(id);
					}
					if (dispNum)
					{
						itemUI.dispSetting.dispCount = true;
						itemUI.dispSetting.countNum = property.info.num;
					}
				}
			}
			// The icon is loaded and then hidden until the "open" event or DoDisp shows it.
			itemUI.Load();
			itemUI.UpdateIconPanel(property.info, false);
			itemUI.DispOff();
		}
	}
	/// <summary>
	/// When checkInfoParam is set and param is non-empty, param replaces the box id in the asset
	/// name. This overload does not store a Property and never builds the effect.
	/// </summary>
	[System.Obsolete("use 'Load (Property)'")]
	public void Load(infoItem2 info, bool checkInfoParam)
	{
		if (treasureBoxUI == null)
		{
			var sb = new StringBuilder("Result_");
			if(checkInfoParam && !string.IsNullOrEmpty(info.param))
				sb.Append(info.param);
			else
				sb.Append(TreasureRewards.GetBoxId(info));
			treasureBoxUI = LoadObject(sb.ToString());
		}

		if(itemUI == null)
		{
			itemUI = AddLayout<euiIconItem>(this.m_transform);
			{
				itemUI.dispSetting.depth = TreasureBoxUIDepth;
				var id = info.id;
				if (Item.IsCurrency(id))
					itemUI.dispSetting.countNum = info.num;
				else
				{
					var dispNum = true;
					if (info.isUnique)
					{
						dispNum &= !Item.IsEquipment(id);
						dispNum &= !Item.IsSkill(id) || Item.IsFood(id);
					}
					if (dispNum)
					{
						itemUI.dispSetting.dispCount = true;
						itemUI.dispSetting.countNum = info.num;
					}
				}
			}
			itemUI.Load();
			itemUI.UpdateIconPanel(info, false);
			itemUI.DispOff();
		}
	}
	
	public void Init()
	{
		// The gameObject null check makes sure the box is instantiated only once. The asset should
		// already be loaded when Init is called.
		if (treasureBoxUI != null && treasureBoxUI.gameObject == null)
		{
			treasureBoxRootTrans = treasureBoxUI.Instantiate(this.m_transform).transform;
			treasureBoxAnimTrans = treasureBoxRootTrans.FindChild("Treasure_Offset");

			uiUtil.InitAnim(treasureBoxAnimTrans, null, "open", "idle", "open2");
			uiUtil.RegisterAnimCallBack(treasureBoxAnimTrans, OnAnimEvent);

			// Hiding the box and clearing m_visible lets the next SetVisible(true) pass the
			// early-return guard.
			uiUtil.SetActive(treasureBoxRootTrans, false);
			m_visible = false;
		}
	}

	public void OpenBox()
	{
		runner.DoExec (DoOpenBox ());
	}
	IEnumerator DoOpenBox()
	{
		// Waits for Init to create the box.
		while (treasureBoxRootTrans == null)
			yield return null;

		uiUtil.PlayAnim (treasureBoxAnimTrans, "open");
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE(openSeId, -1f, -1f);

		if (effectUI != null) {
			effectUI.PlayOpen ();
		}

		yield break;
	}

	protected override void SetVisible(bool visible)
	{
		// The guard keeps repeated calls from queuing the display coroutine again.
		if (m_visible == visible)
			return;
		m_visible = visible;

		if (visible) {
			runner.DoExec (DoDisp ());
		} else {
			DoDispOff ();
		}
	}
	IEnumerator DoDisp()
	{
		while (treasureBoxRootTrans == null)
			yield return null;

		uiUtil.SetDepthMin(this.m_transform, TreasureBoxUIDepth);
		
		if(property.useBoxInAnim)
		{
			uiUtil.PlayAnim(treasureBoxAnimTrans, "open2");
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("RESULT_BOX_NARABI", -1f, -1f);
		}

		// When a box is used, OnAnimEvent shows the icon instead.
		if(property.useItemUI && !property.useBoxUI && itemUI != null)
		{
			itemUI.Disp();
		}

		if (effectUI != null) {
			effectUI.PlayIdle();
		}

		yield break;
	}
	void DoDispOff()
	{
		uiUtil.SetActive(treasureBoxRootTrans, false);

		if(itemUI != null)
		{
			itemUI.DispOff();
		}

		if (effectUI != null) {
			effectUI.DispOff();
		}
	}

	public override void Unload ()
	{
		// The runner is disposed first so pending coroutines stop before the assets they use are
		// released.
		runner.Dispose ();
		runner = null;

		UnloadObject(ref treasureBoxUI);
		if(itemUI != null)
		{
			itemUI.Unload ();
			itemUI = null;
		}
		if (effectUI != null) {
			effectUI.Unload();
			effectUI = null;
		}
		base.Unload ();
	}

	/// <summary>
	/// Only the box asset is counted; the icon and effect report their own state.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			if (treasureBoxUI != null && !treasureBoxUI.isLoaded)
				return false;
			return true;
		}
	}
	public override bool isError
	{
		get
		{
			if(treasureBoxUI != null && treasureBoxUI.isError)
				return true;
			return false;
		}
	}
	public override void ChangeLoadPriority(int pri)
	{
		if (treasureBoxUI != null) treasureBoxUI.ChangeLoadPriority(pri);
		if(itemUI != null) itemUI.ChangeLoadPriority(pri);
		if (effectUI != null) effectUI.ChangeLoadPriority(pri);
	}
	
	/// <summary>
	/// Only the "open" tag does anything; it reveals the icon partway through the box animation.
	/// </summary>
	void OnAnimEvent(GameObject sender, string tag)
	{
		if(tag == "open")
		{
			if(itemUI != null)
				itemUI.Disp();
		}
	}
}
