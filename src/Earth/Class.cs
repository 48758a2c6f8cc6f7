/*
 * Static helpers that turn an eCLASS value into class master data, message IDs and icon sprite
 * names, and push those strings into UI labels and sprites. Master lookups go through dbClassMast.
 * Message IDs are built as CLS_ plus the enum's integer zero-padded to four digits plus a suffix,
 * and eCLASS.NONE maps to fixed UNKNOWN IDs instead. Each Set* method has an overload taking a
 * root Transform and a child path: an empty path treats the root itself as the target, otherwise
 * the child is found with FindChild, and a null root with a non-empty path does nothing. The
 * rate-up equipment helpers append to a list the caller supplies, so the caller owns it and
 * decides whether to clear it first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Earth
{
	/// <summary>
	/// Class用便利メソッドを含むクラス.
	/// </summary>
	public static class Class
	{
		/// <summary>
		/// Returned by GetClassItemID when the class has no master entry.
		/// </summary>
		public const string DummyClassItemId = "ITMI0201";

		public static entityClassMast GetEntity(entityMember member)
		{
			// The member is dereferenced here, so callers must pass a non-null member; the lookup
			// is by its classid.
			return GetEntity(member.classid);
		}

		public static entityClassMast GetEntity(eCLASS classValue)
		{
			// Callers in this class treat a null result as no master entry for the class.
			return dbClassMast.instance.Get(classValue);
		}

		public static string GetId(eCLASS value)
		{
			// Plain decimal text of the enum's integer with no padding, so an enum whose integer
			// is 7 gives "7", unlike the zero-padded message IDs below.
			return ((int)value).ToString();
		}

		public static string GetClassItemID(eCLASS value)
		{
			// Falls back to DummyClassItemId when there is no master entry, so the result is
			// non-null unless the master stores a null requiredItemId.
			entityClassMast entity = GetEntity(value);
			if (entity != null)
			{
				return entity.requiredItemId;
			}
			return DummyClassItemId;
		}

		/// <summary>
		/// クラス名のメッセージIDを取得
		/// </summary>
		/// <returns>メッセージID</returns>
		public static string GetNameMsgId(eCLASS value)
		{
			switch (value)
			{
				default:
					// Pads to four digits, so an enum whose integer is 12 yields CLS_0012;
					// integers above 9999 are printed in full.
					return string.Format("CLS_{0:0000}", (int)value);
				case eCLASS.NONE:
					return "CLS_UNKNOWN";
			}
		}

		/// <summary>
		/// クラス名の省略形のメッセージIDを取得
		/// </summary>
		/// <returns>メッセージID</returns>
		public static string GetShortNameMsgId(eCLASS value)
		{
			switch (value)
			{
				default:
					return string.Format("CLS_{0:0000}_SHORT", (int)value);
				case eCLASS.NONE:
					return "CLS_UNKNOWN_SHORT";
			}
		}

		/// <summary>
		/// クラスの説明文のメッセージIDを取得
		/// </summary>
		/// <returns>メッセージID</returns>
		public static string GetTextMsgId(eCLASS value)
		{
			switch (value)
			{
				default:
					return string.Format("CLS_{0:0000}_TEXT", (int)value);
				case eCLASS.NONE:
					return "CLS_UNKNOWN_TEXT";
			}
		}

		/// <summary>
		/// クラスのよきものメッセージIDを取得
		/// </summary>
		/// <returns>メッセージID</returns>
		public static string GetFavMsgId(eCLASS value)
		{
			switch (value)
			{
				default:
					// For NONE this returns the same ID that GetTextMsgId returns for NONE.
					return string.Format("CLS_{0:0000}_FAV", (int)value);
				case eCLASS.NONE:
					return "CLS_UNKNOWN_TEXT";
			}
		}
		
		
		/// <summary>
		/// クラスに属する装備のメッセージIDを生成
		/// </summary>
		public static void GetRateUpEquipCategoryNames(eCLASS classValue, List<string> list)
		{
			// A null output list makes this a no-op; IDs are appended after whatever the list
			// already holds.
			if(list == null){return;}

			// Collecting categories first keeps the message IDs in the same enum order that
			// GetRateUpEquipCategories produces.
			List<eEQUIPMENT_CATEGORY> category_list = new List<eEQUIPMENT_CATEGORY>();
			GetRateUpEquipCategories(classValue, category_list);

			for(int i = 0; i < category_list.Count; i++)
			{
				// Two-digit zero padding: a category whose integer is 3 becomes
				// SYS_EQUIPMENT_CATEGORY_03.
				list.Add( string.Format("SYS_EQUIPMENT_CATEGORY_{0:00}",(int)category_list[i]));
			}
		}

		public static void GetRateUpEquipCategories(entityClassMast ent, List<eEQUIPMENT_CATEGORY> list)
		{
			if(ent == null){return;}
			if(list == null){return;}

			// Checks every category from WEAPON_SWORD up to but not including MAX, so the enum's
			// declared order decides both which categories are checked and the output order;
			// values below WEAPON_SWORD are never checked.
			for(eEQUIPMENT_CATEGORY i = eEQUIPMENT_CATEGORY.WEAPON_SWORD; i < eEQUIPMENT_CATEGORY.MAX; ++i)
			{
				if(ent.IsRateUpEquip(i))
				{
					list.Add(i);
				}
			}
		}
		
		public static void GetRateUpEquipCategories(eCLASS classValue, List<eEQUIPMENT_CATEGORY> list)
		{
			if(list == null){return;}
			entityClassMast ent = GetEntity(classValue);
			if(ent == null)
			{
				return;
			}

			GetRateUpEquipCategories(ent, list);
		}


		public static void GetRateUpEquipCategories(entityMember member, List<eEQUIPMENT_CATEGORY> list)
		{
			// Null member and null list are rejected before GetEntity dereferences the member; a
			// null class entity is then handled by the entity overload.
			if(member == null){return;}
			if(list == null){return;}
			entityClassMast entity = GetEntity(member);

			GetRateUpEquipCategories(entity, list);
		}

		
		/// <summary>
		/// クラスのアイコン画像名を取得
		/// </summary>
		/// <returns>クラスのアイコン画像名</returns>
		public static string GetIconName(eCLASS classValue)
		{
			// NONE and UNKNOWN have no icon; the null return makes both SetIcon overloads skip
			// setting a sprite.
			if (classValue == eCLASS.NONE) { return null; }
			if (classValue == eCLASS.UNKNOWN) { return null; }
			// An enum whose integer is 5 gives job_icon05.
			return string.Format("job_icon{0:00}", (int)classValue);
		}

		/// <summary>
		/// クラス名のラベルを設定する.
		/// </summary>
		public static void SetName(Transform labelTrans, eCLASS value)
		{
			uiUtil.SetLabelMsg(labelTrans, Class.GetNameMsgId(value));
		}

		/// <summary>
		/// クラス名のラベルを設定する.
		/// </summary>
		public static void SetName(Transform rootTrans, string path, eCLASS value)
		{
			// An empty path means rootTrans is the label itself; with a path, a null root is
			// skipped, while whatever FindChild returns is passed on unchecked.
			if (string.IsNullOrEmpty(path))
			{
				SetName(rootTrans, value);
			}
			else if (rootTrans != null)
			{
				Transform labelTrans = rootTrans.FindChild(path);
				SetName(labelTrans, value);
			}
		}

		/// <summary>
		/// クラス名の省略形のラベルを設定する.
		/// </summary>
		public static void SetShortName(Transform labelTrans, eCLASS value)
		{
			uiUtil.SetLabelMsg(labelTrans, Class.GetShortNameMsgId(value));
		}

		/// <summary>
		/// クラス名の省略形のラベルを設定する.
		/// </summary>
		public static void SetShortName(Transform rootTrans, string path, eCLASS value)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetShortName(rootTrans, value);
			}
			else if (rootTrans != null)
			{
				Transform labelTrans = rootTrans.FindChild(path);
				SetShortName(labelTrans, value);
			}
		}

		/// <summary>
		/// クラスアイコンのスプライトを設定する.
		/// </summary>
		public static void SetIcon(Transform iconTrans, int loadPriority, SpriteUtil.SpriteUseHelper helper, eCLASS value)
		{
			// Unlike the overload without a helper, this one loads the sprite through the helper
			// at the given load priority rather than calling uiUtil.SetSprite.
			if (iconTrans == null) { return; }
			string iconSpriteName = GetIconName(value);
			if (string.IsNullOrEmpty(iconSpriteName)) { return; }
			helper.LoadAndSetup(iconTrans, iconSpriteName, loadPriority);
		}

		/// <summary>
		/// クラスアイコンのスプライトを設定する.
		/// </summary>
		public static void SetIcon(Transform iconTrans, string path, int loadPriority, SpriteUtil.SpriteUseHelper helper, eCLASS value)
		{
			// Here iconTrans plays the role of the root: an empty path targets it directly,
			// otherwise its child at path is used.
			if (string.IsNullOrEmpty(path))
			{
				SetIcon(iconTrans, loadPriority, helper, value);
				return;
			}

			if (iconTrans != null)
			{
				SetIcon(iconTrans.FindChild(path), loadPriority, helper, value);
			}
		}

		public static void SetIcon(Transform rootTrans, string path, eCLASS value)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetIcon(rootTrans, value);
			}
			else if (rootTrans != null)
			{
				Transform iconTrans = rootTrans.FindChild(path);
				SetIcon(iconTrans, value);
			}
		}

		/// <summary>
		/// Skips NONE and UNKNOWN; otherwise sets the sprite by name through uiUtil, without the
		/// loading helper.
		/// </summary>
		public static void SetIcon(Transform iconTrans, eCLASS value)
		{
			string iconSpriteName = GetIconName(value);
			if (string.IsNullOrEmpty(iconSpriteName)) { return; }

			uiUtil.SetSprite(iconTrans, iconSpriteName);
		}

		/// <summary>
		/// クラスの説明文のラベルを設定する.
		/// </summary>
		public static void SetText(Transform labelTrans, eCLASS value)
		{
			uiUtil.SetLabelMsg(labelTrans, Class.GetTextMsgId(value));
		}

		/// <summary>
		/// クラスの説明文のラベルを設定する.
		/// </summary>
		public static void SetText(Transform rootTrans, string path, eCLASS value)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetText(rootTrans, value);
			}
			else if (rootTrans != null)
			{
				Transform labelTrans = rootTrans.FindChild(path);
				SetText(labelTrans, value);
			}
		}

		/// <summary>
		/// クラスの「信託の書」のラベルを設定する.
		/// </summary>
		public static void SetFavText(Transform labelTrans, eCLASS value)
		{
			uiUtil.SetLabelMsg(labelTrans, Class.GetFavMsgId(value));
		}

		/// <summary>
		/// クラスの「信託の書」のラベルを設定する.
		/// </summary>
		public static void SetFavText(Transform rootTrans, string path, eCLASS value)
		{
			// Same path rules as SetName: an empty path targets rootTrans itself, and a null root
			// with a path does nothing.
			if (string.IsNullOrEmpty(path))
			{
				SetFavText(rootTrans, value);
			}
			else if (rootTrans != null)
			{
				Transform labelTrans = rootTrans.FindChild(path);
				SetFavText(labelTrans, value);
			}
		}
	}
}
