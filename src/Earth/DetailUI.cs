/*
 * Opens the item, equipment and skill detail screens and returns the screen object. Most methods
 * fetch the existing scene from nguiMng.instance and create one only when none exists. They fill
 * it only when it is not already displayed and the input is present, and they return the scene
 * either way. Setup runs in a fixed order: an optional render queue override, clearing m_euiList,
 * SetInfo, the display flags and close callback, and Disp last. The id-based overloads first look
 * data up in dbUser.instance, and Property bundles the options for the generic Open path.
 */
using Earth;

using System;
using UnityEngine;

namespace Earth
{
	public static class DetailUI
	{
		#region インスタンスの取得
		//! アイテム詳細UI取得.
		public static euiItemDetail OpenItem(string itemId, bool dispCount, Action callBack = null, int renderQueue = -1)
		{
			// Reuses whatever scene GetScene returns; a new one is started only when it returns
			// null.
			euiItemDetail euiItemDetail = nguiMng.instance.GetScene<euiItemDetail>();
	        if (euiItemDetail == null)
			{
	            euiItemDetail = nguiMng.instance.StartScene<euiItemDetail>();
	        }
	        // If the scene is already displayed or itemId is null, nothing is changed but the
	        // scene is still returned, so a non-null result does not mean the request was applied.
	        if (euiItemDetail != null && !euiItemDetail.IsDisp() && itemId != null)
			{
				// The default of -1 keeps the scene's current render queue; any value of zero or
				// more, for example 3000, replaces it.
				if (renderQueue >= 0)
				{
					euiItemDetail.renderQueue = renderQueue;
				}
	            // Clears the list link left from an earlier opening before the new info is set.
	            euiItemDetail.m_euiList = null;
	            euiItemDetail.SetInfo(itemId);
	            euiItemDetail.m_isDispCount = dispCount;
	            euiItemDetail.m_isDispImplant = false;
	            euiItemDetail.m_CloseCallBack = callBack;
	            // Disp is called only after every field for this opening has been assigned.
	            euiItemDetail.Disp();
	        }
	        return euiItemDetail;
		}

		//! アイテム詳細UI取得.
		public static euiItemDetail OpenItem(infoItem InfoItem, bool dispCount, Action callBack = null, int renderQueue = -1)
		{
			euiItemDetail euiItemDetail = nguiMng.instance.GetScene<euiItemDetail>();
			if (euiItemDetail == null)
			{
				// Unlike the string overload, this path adds the scene and sets m_isDispImplant
				// before StartScene, so the flag is already false when the scene starts.
				euiItemDetail = nguiMng.instance.AddScene<euiItemDetail>();
				euiItemDetail.m_isDispImplant = false;
				euiItemDetail.StartScene();
			}
			// InfoItem itself must be non-null, because only its mItem is tested; a null mItem
			// skips the setup and returns the scene unchanged.
			if (euiItemDetail != null && !euiItemDetail.IsDisp() && InfoItem.mItem != null)
			{
				if (renderQueue >= 0)
				{
					euiItemDetail.renderQueue = renderQueue;
				}
				euiItemDetail.m_euiList = null;
				euiItemDetail.SetInfo(InfoItem);
				euiItemDetail.m_isDispCount = dispCount;
				euiItemDetail.m_isDispImplant = false;
				euiItemDetail.m_CloseCallBack = callBack;
				euiItemDetail.Disp();
			}
			return euiItemDetail;
		}
		
		//! 防具詳細UI取得.
		public static euiEquipDetail OpenEquip(string equipmentId, Action callBack = null, int renderQueue = -1)
		{
			euiEquipDetail euiEquipDetail = nguiMng.instance.GetScene<euiEquipDetail>();
	        if (euiEquipDetail == null)
			{
	            euiEquipDetail = nguiMng.instance.StartScene<euiEquipDetail>();
	        }
	        if (euiEquipDetail != null && !euiEquipDetail.IsDisp() && equipmentId != null)
			{
				if (renderQueue >= 0)
				{
					euiEquipDetail.renderQueue = renderQueue;
				}
	            euiEquipDetail.m_euiList = null;
	            euiEquipDetail.SetInfo(equipmentId);
	            // Opening by identifier hides both the equip and the favorite display, whereas the
	            // infoEquipmentUnique overload turns m_isDispEquip on.
	            euiEquipDetail.m_isDispEquip = false;
	            euiEquipDetail.m_isDispFavorite = false;
	            euiEquipDetail.m_CloseCallBack = callBack;
	            euiEquipDetail.Disp();
	        }
	        return euiEquipDetail;
		}

		//! 防具詳細UI取得.
		public static euiEquipDetail OpenEquip(entityEquipmentProtectors entProtector, Action callBack = null, int renderQueue = -1)
		{
			euiEquipDetail euiEquipDetail = nguiMng.instance.GetScene<euiEquipDetail>();
	        if (euiEquipDetail == null)
			{
	            euiEquipDetail = nguiMng.instance.StartScene<euiEquipDetail>();
	        }
	        if (euiEquipDetail != null && !euiEquipDetail.IsDisp() && entProtector != null)
			{
				if (renderQueue >= 0)
				{
					euiEquipDetail.renderQueue = renderQueue;
				}
	            euiEquipDetail.m_euiList = null;
	            // Same flow as the id overload, but the protector entity is passed to SetInfo
	            // directly.
	            euiEquipDetail.SetInfo(entProtector);
	            euiEquipDetail.m_isDispEquip = false;
	            euiEquipDetail.m_isDispFavorite = false;
	            euiEquipDetail.m_CloseCallBack = callBack;
	            euiEquipDetail.Disp();
	        }
	        return euiEquipDetail;
		}

		//! 武器詳細UI取得.
		public static euiEquipDetail OpenEquip(entityEquipmentWeapon entWeapon, Action callBack = null, int renderQueue = -1)
		{
			euiEquipDetail euiEquipDetail = nguiMng.instance.GetScene<euiEquipDetail>();
	        if (euiEquipDetail == null)
			{
	            euiEquipDetail = nguiMng.instance.StartScene<euiEquipDetail>();
	        }
	        if (euiEquipDetail != null && !euiEquipDetail.IsDisp() && entWeapon != null)
			{
				if (renderQueue >= 0)
				{
					euiEquipDetail.renderQueue = renderQueue;
				}
	            euiEquipDetail.m_euiList = null;
	            // Weapons share the equipment detail scene and its flags with protectors.
	            euiEquipDetail.SetInfo(entWeapon);
	            euiEquipDetail.m_isDispEquip = false;
	            euiEquipDetail.m_isDispFavorite = false;
	            euiEquipDetail.m_CloseCallBack = callBack;
	            euiEquipDetail.Disp();
	        }
	        return euiEquipDetail;
		}

		//! 防具詳細UI取得.
        public static euiEquipDetail OpenEquip(long uniqueId, eEQUIPMENT_PART part, bool dispFavorite, Action callBack = null, int renderQueue = -1)
        {
			//ユニークIDから防具の情報を取得する
			infoEquipmentUnique mInfoProtector = null;
			// The part value picks the lookup: WEAPON reads the weapon store, and every other part
			// reads the protector store for that part.
			if (part == eEQUIPMENT_PART.WEAPON)
			{
				mInfoProtector = dbUser.instance.GetEquipmentWeapon(null, uniqueId);
			}
			else
			{
				mInfoProtector = dbUser.instance.GetEquipmentProtector(null, part, uniqueId);
			}
			// If the lookup finds nothing, the null passes on and the overload below returns the
			// scene without filling it.
			return OpenEquip(mInfoProtector, dispFavorite, callBack, renderQueue);
		}

		//! 防具詳細UI取得.
        public static euiEquipDetail OpenEquip(infoEquipmentUnique InfoEquipmentUnique, bool dispFavorite, Action callBack = null, int renderQueue = -1)
        {
			euiEquipDetail euiEquipDetail = nguiMng.instance.GetScene<euiEquipDetail>();
			if (euiEquipDetail == null)
			{
				euiEquipDetail = nguiMng.instance.StartScene<euiEquipDetail>();
			}
			// A null InfoEquipmentUnique, for example from a failed uniqueId lookup, skips the
			// setup.
			if (euiEquipDetail != null && !euiEquipDetail.IsDisp() && InfoEquipmentUnique != null)
			{
				if (renderQueue >= 0)
				{
					euiEquipDetail.renderQueue = renderQueue;
				}
				euiEquipDetail.m_euiList = null;
				euiEquipDetail.SetInfo(InfoEquipmentUnique);
				// Only this owned-equipment path shows the equip display and lets the caller
				// choose the favorite flag.
				euiEquipDetail.m_isDispEquip = true;
				euiEquipDetail.m_isDispFavorite = dispFavorite;
				euiEquipDetail.m_CloseCallBack = callBack;
				euiEquipDetail.Disp();
			}
			return euiEquipDetail;
		}
	
		//! スキル詳細UI取得.
		public static euiSkillDetail OpenSkill(string skillId, Action callBack = null, int renderQueue = -1)
		{
			euiSkillDetail euiSkillDetail = nguiMng.instance.GetScene<euiSkillDetail>();
	        if (euiSkillDetail == null)
			{
	            euiSkillDetail = nguiMng.instance.StartScene<euiSkillDetail>();
	        }
	        // The null check on skillId comes before IsDisp, but the scene is fetched or started
	        // before either test.
	        if (euiSkillDetail != null && skillId != null && !euiSkillDetail.IsDisp())
			{
				if (renderQueue >= 0)
				{
					euiSkillDetail.renderQueue = renderQueue;
				}
	            euiSkillDetail.m_euiList = null;
	            euiSkillDetail.SetInfo(skillId);
	            // Every skill overload sets m_isDispEquip to true; only the orb-based ones also
	            // set m_isDispFavorite.
	            euiSkillDetail.m_isDispEquip = true;
	            euiSkillDetail.m_CloseCallBack = callBack;
	            euiSkillDetail.Disp();
	        }
	        return euiSkillDetail;
		}

		//! スキル詳細UI取得.
		public static euiSkillDetail OpenSkill(entityTriggerSkill entTrigger, Action callBack = null, int renderQueue = -1)
		{
			euiSkillDetail euiSkillDetail = nguiMng.instance.GetScene<euiSkillDetail>();
	        if (euiSkillDetail == null)
			{
	            euiSkillDetail = nguiMng.instance.StartScene<euiSkillDetail>();
	        }
	        if (euiSkillDetail != null && entTrigger != null && !euiSkillDetail.IsDisp())
			{
				if (renderQueue >= 0)
				{
					euiSkillDetail.renderQueue = renderQueue;
				}
	            euiSkillDetail.m_euiList = null;
	            // Trigger and passive skill entities go through the same SetInfo name with their
	            // own argument types.
	            euiSkillDetail.SetInfo(entTrigger);
	            euiSkillDetail.m_isDispEquip = true;
	            euiSkillDetail.m_CloseCallBack = callBack;
	            euiSkillDetail.Disp();
	        }
	        return euiSkillDetail;
		}

		//! スキル詳細UI取得.
		public static euiSkillDetail OpenSkill(entityPassiveSkill entPassive, Action callBack = null, int renderQueue = -1)
		{
			euiSkillDetail euiSkillDetail = nguiMng.instance.GetScene<euiSkillDetail>();
	        if (euiSkillDetail == null)
			{
	            euiSkillDetail = nguiMng.instance.StartScene<euiSkillDetail>();
	        }
	        if (euiSkillDetail != null && entPassive != null && !euiSkillDetail.IsDisp())
			{
				if (renderQueue >= 0)
				{
					euiSkillDetail.renderQueue = renderQueue;
				}
	            euiSkillDetail.m_euiList = null;
	            euiSkillDetail.SetInfo(entPassive);
	            euiSkillDetail.m_isDispEquip = true;
	            euiSkillDetail.m_CloseCallBack = callBack;
	            euiSkillDetail.Disp();
	        }
	        return euiSkillDetail;
		}

		//! スキル詳細UI取得.
		public static euiSkillDetail OpenSkill(eSKILL_CATEGORY category, long id, bool dispFavorite, Action callBack = null, int renderQueue = -1)
		{
			// The orb is looked up before the scene is fetched, so the scene is still created or
			// fetched when no orb matches.
			infoSkillOrb mInfoSkillOrb = dbUser.instance.GetSkillOrb((string)null, category, id);

			euiSkillDetail euiSkillDetail = nguiMng.instance.GetScene<euiSkillDetail>();
			if (euiSkillDetail == null)
			{
				euiSkillDetail = nguiMng.instance.StartScene<euiSkillDetail>();
			}
			// A missing orb leaves the scene as it was, and the caller receives it undisplayed.
			if (euiSkillDetail != null && mInfoSkillOrb != null && !euiSkillDetail.IsDisp())
			{
				if (renderQueue >= 0)
				{
					euiSkillDetail.renderQueue = renderQueue;
				}
				euiSkillDetail.m_euiList = null;
				euiSkillDetail.SetInfo(mInfoSkillOrb);
				euiSkillDetail.m_isDispEquip = true;
				euiSkillDetail.m_isDispFavorite = dispFavorite;
				euiSkillDetail.m_CloseCallBack = callBack;
				euiSkillDetail.Disp();
			}
			return euiSkillDetail;
		}

		//! スキル詳細UI取得.
		public static euiSkillDetail OpenSkill(infoSkillOrb InfoSkillOrb, bool dispFavorite, Action callBack = null, int renderQueue = -1)
		{
			euiSkillDetail euiSkillDetail = nguiMng.instance.GetScene<euiSkillDetail>();
			if (euiSkillDetail == null)
			{
				euiSkillDetail = nguiMng.instance.StartScene<euiSkillDetail>();
			}
			// This overload skips the lookup and takes an orb the caller already holds.
			if (euiSkillDetail != null && InfoSkillOrb != null && !euiSkillDetail.IsDisp())
			{
				if (renderQueue >= 0)
				{
					euiSkillDetail.renderQueue = renderQueue;
				}
				euiSkillDetail.m_euiList = null;
				euiSkillDetail.SetInfo(InfoSkillOrb);
				euiSkillDetail.m_isDispEquip = true;
				euiSkillDetail.m_isDispFavorite = dispFavorite;
				euiSkillDetail.m_CloseCallBack = callBack;
				euiSkillDetail.Disp();
			}
			return euiSkillDetail;
		}
		#endregion

		#region プロパティ特化型UI
		//! 詳細プロパティ.
		public struct Property
		{
			/// <summary>
			/// Fields keep their defaults except renderQueue, which is -1 so Open keeps the scene's
			/// queue; IsValid stays false, so Open(Identity) returns null.
			/// </summary>
			static public Property Identity
			{
				get
				{
					Property property = new Property();
					property.renderQueue = -1;
					return property;
				}
			}
			
			/// <summary>
			/// Chaining to this() zeroes every field and auto-property first. The defaults are then
			/// set before the null check, so an invalid Property still carries them.
			/// </summary>
			public Property(infoItem2 info) : this()
			{
				this.renderQueue = -1;
				this.dispCount = true;
				this.implantMode = true;
				this.countNameLabel = "SYS_GET_COUNT";

				// IsValid is false only for a null info; the other properties then stay false and
				// Info stays null.
				this.IsValid = !(info == null);
				if (!this.IsValid) return;
				this.Info = info;

				// Skill and equipment status are derived from info.id; IsItem is true for any
				// valid info.
				this.IsSkill = Item.IsSkill(info.id);
				this.IsEquip = Item.IsEquipment(info.id);
				this.IsItem = true;
			}

			//データ系.
			public infoItem2 Info 	{ get; private set; }
			public bool IsValid 	{ get; private set; }
			public bool IsSkill		{ get; private set; }
			public bool IsItem		{ get; private set; }
			public bool IsEquip		{ get; private set; }

			//フラグ系.
			public int renderQueue;
			/// <summary>
			/// Handed to the scene as its close callback.
			/// </summary>
			public Action onCloseUIAction;
			public bool dispCount;			//所持数の表示非表示.
			public bool implantMode;		//移植プレート着せ替え表示を切る場合はfalse.
			public string countNameLabel;	//カウントの表示Labelをデフォルトから変えたい場合に.
		};

		/// <summary>
		/// Returns null only when property.IsValid is false; otherwise it returns the scene, left
		/// unchanged if it was already displayed.
		/// </summary>
		public static euiLayoutBase Open(Property property)
		{
			if (!property.IsValid)
			{
				return null;
			}
			
			euiItemDetail euiItemDetail = nguiMng.instance.GetScene<euiItemDetail>();
			if (euiItemDetail == null)
			{
				euiItemDetail = nguiMng.instance.AddScene<euiItemDetail>();
				// On creation the implant mode is applied before StartScene, and it is applied
				// again below for each opening.
				euiItemDetail.m_isDispImplant = property.implantMode;
				euiItemDetail.StartScene();
			}
			if (euiItemDetail != null && !euiItemDetail.IsDisp())
			{
				if (property.renderQueue >= 0)
				{
					euiItemDetail.renderQueue = property.renderQueue;
				}
				euiItemDetail.m_euiList = null;
				// Info is cast to infoItem for SetInfo, so SetInfo receives an infoItem object.
				euiItemDetail.SetInfo((infoItem)property.Info);
				euiItemDetail.m_isDispCount = property.dispCount;
				// Unlike OpenItem, this path also passes the held count from Info.num and a label
				// key, "SYS_GET_COUNT" unless the caller changed it.
				euiItemDetail.m_countNum = property.Info.num;
				euiItemDetail.m_countName = property.countNameLabel;
				euiItemDetail.m_isDispImplant = property.implantMode;
				euiItemDetail.m_CloseCallBack = property.onCloseUIAction;
				euiItemDetail.Disp();
			}
			return euiItemDetail;
		}
		#endregion
	}
}
