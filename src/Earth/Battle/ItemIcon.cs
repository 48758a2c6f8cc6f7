/*
 * Builds the euiIconItem layouts used to show battle rewards and wraps them in ItemIconSet values
 * with fixed bounds and scale. Create configures the icon before loading it: the owning player's
 * face and a leader-bonus message only in multiplayer, and a mission-clear message in any mode.
 * Count display and the detail component cannot be set until the icon has loaded, so Create puts
 * that work in ItemIconSet.OnLoadEndAction, and the caller has to run ItemIconSet.WaitLoadIcon for
 * it to happen. CreateDummy makes an empty object with the same scale and bounds, named using a
 * counter that ResetableUtil sets back to zero at the start and end of each scene.
 */
using System;
using UnityEngine;
using UnityEngine.Extentions;

namespace Earth.Battle
{
	public static class ItemIcon
	{
		public class ResetableUtil : Resetable
		{
			public override void OnStartScene_Impl()
			{
				// Resetting the counter at both scene boundaries restarts dummy names at
				// DummyItem000 in each scene.
				RuntimeUniqueDummyCount = 0u;
			}

			public override void OnEndScene_Impl()
			{
				RuntimeUniqueDummyCount = 0u;
			}
		}

		/// <summary>
		/// Inputs for Create; the two bonus flags default to false.
		/// </summary>
		public struct Property
		{
			public euiScene scene;

			public infoItem2 info;

			public bool showFace;

			public bool leaderBonus;

			public bool missionBonus;

			public Property(euiScene scene_, infoItem2 info_, bool showFace_, bool leaderBonus_ = false, bool missionBonus_ = false)
			{
				scene = scene_;
				info = info_;
				showFace = showFace_;
				leaderBonus = leaderBonus_;
				missionBonus = missionBonus_;
			}
		}

		private const float ItemIconScale = 0.9f;

		/// <summary>
		/// Used only to give each dummy object a distinct name; see CreateDummy.
		/// </summary>
		private static uint RuntimeUniqueDummyCount = 0u;

		public static ItemIconSet Create(euiScene scene, infoItem2 info, bool showFace, Action<ItemIconSet> onLoadEndAction = null)
		{
			return Create(new Property(scene_: scene, info_: info, showFace_: showFace), onLoadEndAction);
		}

		public static ItemIconSet Create(Property property, Action<ItemIconSet> onLoadEndAction = null)
		{
			euiIconItem itemIcon = property.scene.AddLayout<euiIconItem>();
			string itemId = string.Empty;
			// A null info.id becomes an empty string, so the layout name and the Item lookups
			// below are never passed null.
			if (property.info.id != null)
			{
				itemId = property.info.id;
			}
			itemIcon.name = itemId;
			if (Item.IsSkill(itemId))
			{
				itemIcon.useSkillPanel = true;
			}
			if (Multi.Enable)
			{
				if (property.showFace)
				{
					// Party slots are checked from 1 to PARTY_MEMBER_MAX, and the first member
					// whose userid matches the item's userCode supplies the face and name; if none
					// matches, no face is shown.
					for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
					{
						entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, i);
						if (!(member == null) && !(member.userid != property.info.userCode))
						{
							itemIcon.dispSetting.dispFace = true;
							itemIcon.dispSetting.MultiPlayerFace = member.faceImage;
							itemIcon.dispSetting.MultiPlayerFaceName = member.name;
							break;
						}
					}
				}
				if (property.leaderBonus)
				{
					itemIcon.usePanelMsg = true;
					itemIcon.panelMsgProperty = new euiIconItem.MSG.Property();
					itemIcon.panelMsgProperty.forceActive = true;
					itemIcon.panelMsgProperty.msgId = "SYS_BTL_LEADERBONUS";
				}
			}
			// This is checked after the leader bonus and outside the multiplayer check, so when
			// both flags are set the clear-reward message replaces the leader-bonus one.
			if (property.missionBonus)
			{
				itemIcon.usePanelMsg = true;
				itemIcon.panelMsgProperty = new euiIconItem.MSG.Property();
				itemIcon.panelMsgProperty.forceActive = true;
				itemIcon.panelMsgProperty.msgId = "SYS_BTL_CLEARREWARD";
			}
			itemIcon.Load();
			itemIcon.UpdateIconPanel(itemId);
			// Scale and bounds are shared with CreateDummy so that real and dummy icons take up
			// the same space in a layout.
			itemIcon.trans.localScale = Vector3.one * ItemIconScale;
			ItemIconSet itemIconSet = new ItemIconSet();
			itemIconSet.bounds = new Bounds(Vector3.zero, new Vector3(117f, 108f));
			itemIconSet.icon = itemIcon;
			itemIconSet.gameObject = itemIcon.gameObject;
			// Runs once the icon has loaded (see ItemIconSet.WaitLoadIcon). m_panel may be
			// absent if loading failed, in which case the button is left unset.
			itemIconSet.OnLoadEndAction = delegate
			{
				if (itemIcon.m_panel != null)
				{
					itemIcon.m_panel.labelCharaNum.SafeSetEnable(false);
				}
				// For currency the count value is set, but dispCount is not switched on in this
				// branch.
				if (Item.IsCurrency(itemId))
				{
					itemIcon.dispSetting.countNum = property.info.rewardNum;
				}
				else
				{
					// The count is hidden for unique items, equipment, and skills that are not
					// food; for example, a skill that is also food still shows its count.
					bool hideCount = property.info.isUnique;
					if (!hideCount)
					{
						hideCount = Item.IsEquipment(itemId);
						hideCount = (hideCount || (Item.IsSkill(itemId) && !Item.IsFood(itemId)));
					}
					if (!hideCount)
					{
						itemIcon.dispSetting.dispCount = true;
						itemIcon.dispSetting.countNum = property.info.rewardNum;
					}
				}
				itemIconSet.showItemDetailModule = NGUITools.AddMissingComponent<BattleTreasureItemDetail>(itemIcon.gameObject);
				if (itemIcon.m_panel != null)
				{
					itemIconSet.button = itemIcon.m_panel.collider.gameObject;
				}
				// The caller's callback runs last, after button and showItemDetailModule are set.
				if (onLoadEndAction != null)
				{
					onLoadEndAction(itemIconSet);
				}
			};
			return itemIconSet;
		}

		public static ItemIconSet CreateDummy(euiScene scene)
		{
			// Example: a counter value of 7 gives the name DummyItem007.
			GameObject dummyObject = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject($"DummyItem{RuntimeUniqueDummyCount:000}");
			uiUtil.SetParent(dummyObject.transform, scene.trans);
			dummyObject.transform.localScale = Vector3.one * ItemIconScale;
			RuntimeUniqueDummyCount++;
			return new ItemIconSet
			{
				gameObject = dummyObject,
				bounds = new Bounds(Vector3.zero, new Vector3(117f, 108f))
			};
		}
	}
}
