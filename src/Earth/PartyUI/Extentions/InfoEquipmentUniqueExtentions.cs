/*
 * Extension helpers on a unique equipment item for display and slot handling: emptiness and
 * category checks, accessory slot rules, icon and label text built through the message manager,
 * the ranked strongest stat for a summary, and writing the item's unique id into a slot-indexed id
 * array. IsEmpty is the shared null-safe guard, while several other members read mEquipment or id
 * directly and expect a non-null item.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Earth.PartyUI.Extentions {

	static public class InfoEquipmentUniqueExtentions {

		/// <summary>
		/// A null item, missing master data and the NONE and MAX sentinel categories all count as
		/// empty.
		/// </summary>
		static public bool IsEmpty(this infoEquipmentUnique self) {
			if (self == null) {
				return true;
			}
			if (self.mEquipment == null) {
				return true;
			}
			if (self.mEquipment.category == (int)eEQUIPMENT_CATEGORY.NONE) {
				return true;
			}
			if (self.mEquipment.category == (int)eEQUIPMENT_CATEGORY.MAX) {
				return true;
			}

			return false;
		}

		static public bool IsSameCategory(this infoEquipmentUnique self, infoEquipmentUnique target) {
			if (self.IsEmpty() || target.IsEmpty()) {
				return false;
			}
			return self.mEquipment.category == target.mEquipment.category;
		}

		/// <summary>
		/// Counts detail-position bits 0 through MOUTH, and any set bit makes this a two-slot
		/// accessory. For example, detailPosition 0b101 counts 2 and returns true, while 0 returns
		/// false.
		/// </summary>
		static public bool Use2SlotAccessory(this infoEquipmentUnique self) {
			if (self.IsEmpty()) {
				return false;
			}
			if (self.mEquipment.category != (int)eEQUIPMENT_CATEGORY.ACCESSORY) {
				return false;
			}
			// モデルが存在するアクセサリの場合は常に ACC_1 に入れるよ
			if (self.HasModel()) {
				return false;
			}

			int allowedDetailPositionCount = 0;
			for (int i = 0; i <= (int)eEQUIPMENT_DETAIL_POSITION.MOUTH; i++) {
				if ((self.mEquipment.detailPosition & (1 << i)) != 0) {
					allowedDetailPositionCount++;
				}
			}
			return allowedDetailPositionCount > 0;
		}

		static public bool HasModel(this infoEquipmentUnique self) {
			if (self.mEquipment == null) {
				return false;
			}
			return self.mEquipment.NeedAssetBundle();
		}

		/// <summary>
		/// The category number is zero-padded to two digits, so category 3 becomes
		/// itemicon_weapon_03. The caller supplies how the sprite is applied.
		/// </summary>
		static public void SetupCategoryIconSprite(this infoEquipmentUnique info, Transform iconTrans, System.Action<Transform, string> setupSpriteAction) {
			if (info.mEquipment == null) {
				return;
			}
			setupSpriteAction(iconTrans, string.Format("itemicon_weapon_{0:00}",info.mEquipment.category));
		}

		static public void SetItemNameLabelWithBuildup(this infoEquipmentUnique info, Transform labelTrans) {
			uiUtil.SetLabelText(labelTrans, info.CreateItemNameWithBuildUpText());
		}

		/// <summary>
		/// For a built-up item, the name message id and the buildup count are inserted into msgMng
		/// before the combined SYS_EQUIP_BUILDUP_NAME message is resolved, so the inserts must come
		/// first.
		/// </summary>
		static public string CreateItemNameWithBuildUpText(this infoEquipmentUnique info) {
			string msgId = Item.GetNameMsgId(info.id);
			// ビルドアップ済み
			if (info.buildup > 0) {
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", msgId);
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("buildup", info.buildup);
				msgId = "SYS_EQUIP_BUILDUP_NAME";
			}
			string strLabel;
			int charCount;
			uiUtil.GetLabelMsg(msgId, Color.white, false, out strLabel, out charCount);
			return strLabel;
		}

		static public void SetItemInfoMsg(this infoEquipmentUnique info, Transform labelTrans) {
			info.SetItemInfoMsg(labelTrans, Color.white);
		}

		static public void SetItemInfoMsg(this infoEquipmentUnique info, Transform labelTrans, Color defaultColor) {
			string strLabel = info.CreateItemInfoMsg(defaultColor);
			uiUtil.SetLabelText(labelTrans, strLabel);
		}

		/// <summary>
		/// Prefixes the text with a bracketed hex color tag built from defaultColor, in the form
		/// [hex]text.
		/// </summary>
		static public string CreateItemInfoMsg(this infoEquipmentUnique info, Color defaultColor) {
			string msgId = Item.GetInfoMsgId(info.id);
			// 有効な説明文がない場合はEMPTYメッセージを表示するよ
			// 空文字だとベースラインがずれて表示されちゃう
			if (!SingletonMonoBehaviour<msgMng>.instance.ExistsId(msgId)) {
				msgId = msgMng.EmptyMsgId;
			}
			string strLabel;
			int charCount;
			uiUtil.GetLabelMsg(msgId, defaultColor, false, out strLabel, out charCount);
			var sb = new StringBuilder("[").Append(uiUtil.ColorToHex(defaultColor)).Append("]").Append(strLabel);
			return sb.ToString();
		}

		/// <summary>
		/// The short overloads discard the outputs they don't expose and forward to the full
		/// version.
		/// </summary>
		static public bool TryGetGreaterParameter(this infoEquipmentUnique info, out byte type, int rank = 1) {
			string _;
			int __;
			return TryGetGreaterParameter(info, out _, out __, out type, rank);
		}

		static public bool TryGetGreaterParameter(this infoEquipmentUnique info, out string paramMsgId, out int point, int rank = 1) {
			byte _;
			return TryGetGreaterParameter(info, out paramMsgId, out point, out _, rank);
		}

		/// <summary>
		/// Collects every positive stat as a value and message id pair, adding defense for
		/// non-weapons and attack for weapons, then sorts them and returns the entry at rank. The
		/// type codes match ParamType. type ends as the code of the last stat added in this fixed
		/// order, and it stays 255 when nothing is added.
		/// </summary>
		static public bool TryGetGreaterParameter(this infoEquipmentUnique info, out string paramMsgId, out int point, out byte type, int rank = 1) {
			point = 0;
			paramMsgId = null;
			type = 255;

			entityEquipment mast = info.mEquipment;
			if (mast == null) {
				return false;
			}

			// 武器かどうか
			bool isWeapon = info.isWeapon;

			List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
			// 能力パラメータはとりあえず全部放り込む
			if (mast.str > 0) {
				list.Add(new KeyValuePair<int, string>(mast.str, "SYS_SKILL_PARAM_T_05"));
				type = 0;
			}
			if (mast.agi > 0) {
				list.Add(new KeyValuePair<int, string>(mast.agi, "SYS_EQUIP_LABEL_AGI"));
				type = 1;
			}
			if (mast.vit > 0) {
				list.Add(new KeyValuePair<int, string>(mast.vit, "SYS_SKILL_PARAM_T_06"));
				type = 2;
			}
			if (mast.dex > 0) {
				list.Add(new KeyValuePair<int, string>(mast.dex, "SYS_EQUIP_LABEL_DEX"));
				type = 3;
			}
			if (mast.maxHp > 0) {
				list.Add(new KeyValuePair<int, string>(mast.maxHp, "SYS_EQUIP_LABEL_MAXHP"));
				type = 4;
			}
			if (mast.maxMp > 0) {
				list.Add(new KeyValuePair<int, string>(mast.maxMp, "SYS_EQUIP_LABEL_MAXMP"));
				type = 5;
			}
			if (mast.mAtk > 0) {
				list.Add(new KeyValuePair<int, string>(mast.mAtk, "SYS_EQUIP_LABEL_MATK"));
				type = 6;
			}
			if (mast.mHeal > 0) {
				list.Add(new KeyValuePair<int, string>(mast.mHeal, "SYS_EQUIP_LABEL_MHEAL"));
				type = 7;
			}
			
			// 武器かどうかで物攻または物防のどっちかを表示する
			if (!isWeapon) {
				if (info.CalcLevelDef() > 0) {
					list.Add(new KeyValuePair<int, string>(info.CalcLevelDef(), "SYS_EQUIP_LABEL_DEF"));
					type = 9;
				}
			}
			else {
				if (info.CalcLevelAtk() > 0) {
					list.Add(new KeyValuePair<int, string>(info.CalcLevelAtk(), "SYS_EQUIP_LABEL_ATK"));
					type = 8;
				}
			}

			if (list.Count == 0) {
				// パラメータが空だったら諦める
				return false;
			}

			// The sort is descending, so rank 1 picks the greatest value; rank is clamped, so 0 or
			// too large picks the first or last entry.
			list.Sort((KeyValuePair<int, string> x, KeyValuePair<int, string> y) => {
				return y.Key - x.Key;
			});

			// Example: values 12, 30 and 7 sort to 30, 12, 7. Rank 2 gives 12, and rank 5 clamps
			// to 3, which gives 7.
			rank = Mathf.Clamp(rank, 1, list.Count);
			rank--; // 0オリジン
			point = list[rank].Key;
			paramMsgId = list[rank].Value;
			return true;
		}

		/// <summary>
		/// Weapons go to the WEAPON slot and other items to their master position. Nothing is
		/// written when the array is null, the index falls outside it, or the unique id already
		/// appears in any slot.
		/// </summary>
		static public void MergeIdToEquipSlotArray(this infoEquipmentUnique self, ref long[] equipIds) {
			if (equipIds == null) {
				return;
			}
			int index = -1;
			if (self.isWeapon) {
				index = (int)eEQUIPMENT_SLOT.WEAPON;
			}
			else if (self.mEquipment != null) {
				index = (int)self.mEquipment.position;
			}

			if (index < 0) {
				return;
			}

			if (index >= equipIds.Length) {
				return;
			}

			foreach (long id in equipIds) {
				if (id == self.uniqueId) {
					return;
				}
			}
			equipIds[index] = self.uniqueId;
		}
	}
}
