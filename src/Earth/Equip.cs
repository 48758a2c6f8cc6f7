/*
 * Maps equipment categories and slots to equipment parts and answers which equipment ids are the
 * built-in normal items. Two parallel tables in the nested PrivateID hold the normal equipment ids
 * and item ids, and both are indexed by the integer value of eEQUIPMENT_PART. The slot-based
 * overloads first reduce a slot to a part through SlotToPart and then index those tables.
 * Initialize must run before GetNoneUnique, because it fills the cached per-part records from the
 * tables. The normal unique id is the single constant 0 for every part.
 */
using System;

namespace Earth 
{
	/// <summary>
	/// 装備に関する処理があります.
	/// </summary>
    public static class Equip
	{
		/// <summary>
		/// Cached normal-item records, one per entry of PrivateID.noneIdArr; this stays null until
		/// InitializeNoneUnique runs, so calling GetNoneUnique before Initialize throws a
		/// NullReferenceException.
		/// </summary>
		private static infoEquipmentUnique[] noneUniqueArr;

		/// <summary>
		/// Indexed by the integer value of eEQUIPMENT_CATEGORY, so the 22 entries must stay in that
		/// enum's order. Categories that CategoryToPart sends to the same part reuse one icon, such
		/// as Helm and Helm2. The first and last entries are empty names.
		/// </summary>
		private static readonly string[]	EquipmentSpriteNames	= new string[]
		{
			""                                 , // None
			"itemicon_weapon_01"               , // Weapon
			"itemicon_weapon_02"               , // Weapon2
			"itemicon_weapon_03"               , // Weapon3
			"itemicon_weapon_04"               , // Weapon4
			"itemicon_weapon_05"               , // Weapon5
			"itemicon_weapon_06"               , // Weapon6
			"itemicon_weapon_07"               , // Weapon7
			"itemicon_weapon_08"               , // Weapon8
			"itemicon_weapon_09"               , // Weapon9
			"itemicon_weapon_10"               , // Weapon10
			"itemicon_weapon_11"               , // Weapon11
			"itemicon_weapon_12"               , // Weapon12
			"itemicon_blue_helm"               , // Helm1
			"itemicon_blue_armor1"             , // Armor1
			"itemicon_blue_armor2"			   , // Armor2
			"itemicon_blue_helm"			   , // Helm2
			"itemicon_blue_armor1"			   , // Armor3
			"itemicon_blue_armor2"			   , // Armor4
			"itemicon_blue_shield"             , // Shield
			"itemicon_blue_accesary"           , // Accesary
			""                                   // Junk
		};

		/// <summary>
		/// 装備品IDを元に、装備がノーマル品かどうか判定します.
		/// </summary>
		/// <param name="part">装備箇所</param>
		/// <param name="uniqueId">判定する装備品のID</param>
		/// <returns>ノーマル品ならばtrue</returns>
		public static bool IsNone(eEQUIPMENT_PART part, long uniqueId)
		{
			// GetNoneUniqueId ignores the part and returns 0, so this is true exactly when
			// uniqueId is 0, whatever part is passed.
			return uniqueId == GetNoneUniqueId(part);
		}

		/// <summary>
		/// 装備品IDを元に、装備がノーマル品かどうか判定します.
		/// </summary>
		/// <param name="equipmentId">判定する装備品のID</param>
		/// <returns>ノーマル品ならばtrue</returns>
		public static bool IsNone(string equipmentId)
		{
			// A null or empty id counts as a normal item, so an unset equipment id reads as
			// unequipped.
			if ( string.IsNullOrEmpty(equipmentId) == true ) return true;

			var noneIdArr = PrivateID.noneIdArr;
			if ( noneIdArr != null )
			{
				for( int i = 0; i < noneIdArr.Length; ++i )
				{
					// string.Equals is an ordinal, case-sensitive match, so "itme9001_01" does not
					// match. The bare item id "ITME9001" does not match either, because only the
					// ids ending in _01 are in this table.
					if ( equipmentId.Equals(noneIdArr[i]) == true ) return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 装備品のノーマル品のIDを取得します.
		/// </summary>
		/// <param name="part">装備箇所</param>
		/// <returns>装備品のノーマル品のID</returns>
		public static long GetNoneUniqueId( eEQUIPMENT_PART part )
		{
			// The part is not used; every part shares the one normal unique id 0.
			return PrivateID.NONE_UNIQUE_ID;
		}

		/// <summary>
		/// 装備品のノーマル品のIDを取得します.
		/// </summary>
		/// <param name="slot">装備スロット</param>
		/// <returns>装備品のノーマル品のID</returns>
		public static long GetNoneUniqueId( eEQUIPMENT_SLOT slot )
		{
			return GetNoneUniqueId( SlotToPart(slot) );
		}

		/// <summary>
		/// 装備状況の警告を出力します(現在は処理なし).
		/// </summary>
		public static void OutputWarning()
		{
		}
		
		/// <summary>
		/// 装備データを初期化します.
		/// </summary>
		public static void Initialize( )
		{
			// ノーマル品の初期化
			InitializeNoneUnique( );
		}

		/// <summary>
		/// ノーマル品の初期化を行います.
		/// </summary>
		private static void InitializeNoneUnique()
		{
			// Sized by the id table, which has 6 entries, so the loop casts each index from 0 to 5
			// to eEQUIPMENT_PART.
			noneUniqueArr = new infoEquipmentUnique[PrivateID.noneIdArr.Length];

			// 初期化
			for ( int i = 0; i < PrivateID.noneIdArr.Length; ++i )
			{
				var noneId = GetNoneId((eEQUIPMENT_PART)i);
				// The first argument is true only for the entry whose index equals the value of
				// eEQUIPMENT_PART.WEAPON. Each entry gets unique id 0 and its own normal id, and
				// the remaining numeric arguments are zero.
				var noneUnique = new infoEquipmentUnique(
					( i == (int)eEQUIPMENT_PART.WEAPON ),
					PrivateID.NONE_UNIQUE_ID,
					noneId,
					eEQUIPMENT_PART.WEAPON,
					0,
					0,
					0, 0, 0, 0,
					0, 0, 0);

				noneUniqueArr[i] = noneUnique;
			}
		}

		public static infoEquipmentUnique GetNoneUnique( eEQUIPMENT_PART part )
		{
			// Indexes directly by the part's integer value. A part outside 0 to 5, or a call made
			// before Initialize, throws instead of returning a default.
			return noneUniqueArr[(int)part];
		}

		/// <summary>
		/// ノーマル品のデータを取得します.
		/// </summary>
		/// <param name="slot">装備スロット</param>
		/// <returns>ノーマル品の装備データ</returns>
		public static infoEquipmentUnique GetNoneUnique( eEQUIPMENT_SLOT slot )
		{
			return GetNoneUnique(SlotToPart(slot));
		}

		/// <summary>
		/// ノーマル品のIDを取得します.
		/// </summary>
		/// <param name="part">装備箇所</param>
		/// <returns>ノーマル品のID</returns>
		public static string GetNoneId( eEQUIPMENT_PART part )
		{
			// Reads the same table that IsNone(string) searches; with the entries shown, a part of
			// value 2 gives "ITME9003_01".
			return PrivateID.noneIdArr[(int)part];
		}
		
		/// <summary>
		/// ノーマル品のIDを取得します.
		/// </summary>
		/// <param name="slot">装備スロット</param>
		/// <returns>ノーマル品のID</returns>
		public static string GetNoneId( eEQUIPMENT_SLOT slot )
		{
			return GetNoneId( SlotToPart(slot) );
		}

		/// <summary>
		/// ノーマル品のアイテムIDを取得します
		/// </summary>
		/// <param name="part">装備箇所</param>
		/// <returns>ノーマル品のアイテムID</returns>
		public static string GetNoneItemId( eEQUIPMENT_PART part )
		{
			// Parallel to noneIdArr: the same index gives the id without its _01 suffix, so a part
			// of value 2 gives "ITME9003".
			return PrivateID.noneItemIdArr[(int)part];
		}
		
		/// <summary>
		/// ノーマル品のアイテムIDを取得します
		/// </summary>
		/// <param name="slot">装備スロット</param>
		/// <returns>ノーマル品のアイテムID</returns>
		public static string GetNoneItemId( eEQUIPMENT_SLOT slot )
		{
			return GetNoneItemId( SlotToPart(slot) );
		}

		/// <summary>
		/// 装備品スプライト名を取得します.
		/// </summary>
		/// <param name="category">装備分類</param>
		/// <returns>装備品スプライト名</returns>
		public static string GetEquipmentSpriteNames(eEQUIPMENT_CATEGORY category)
		{
			// A category value past the 22 entries throws IndexOutOfRangeException; the first and
			// last entries return an empty string.
			return EquipmentSpriteNames[(int)category];
		}
		
		/// <summary>
		/// 装備部位を装備分類を元に取得します.
		/// </summary>
		/// <param name="category">装備分類</param>
		/// <returns>装備部位</returns>
		public static eEQUIPMENT_PART CategoryToPart( eEQUIPMENT_CATEGORY category )
		{
			// Several categories collapse to one part: Weapon through Weapon12 go to WEAPON, Helm
			// and Helm2 to HEAD, Armor1 and Armor3 to BODY, and Armor2 and Armor4 to LEG.
			switch( category )
			{
			case eEQUIPMENT_CATEGORY.Weapon:	return eEQUIPMENT_PART.WEAPON;

			case eEQUIPMENT_CATEGORY.Weapon2:
			case eEQUIPMENT_CATEGORY.Weapon3:
			case eEQUIPMENT_CATEGORY.Weapon4:
			case eEQUIPMENT_CATEGORY.Weapon5:
			case eEQUIPMENT_CATEGORY.Weapon6:
			case eEQUIPMENT_CATEGORY.Weapon7:
			case eEQUIPMENT_CATEGORY.Weapon8:
			case eEQUIPMENT_CATEGORY.Weapon9:
			case eEQUIPMENT_CATEGORY.Weapon10:
			case eEQUIPMENT_CATEGORY.Weapon11:
			case eEQUIPMENT_CATEGORY.Weapon12:	return eEQUIPMENT_PART.WEAPON;

			case eEQUIPMENT_CATEGORY.Helm:
			case eEQUIPMENT_CATEGORY.Helm2:		return eEQUIPMENT_PART.HEAD;

			case eEQUIPMENT_CATEGORY.Armor1:
			case eEQUIPMENT_CATEGORY.Armor3:	return eEQUIPMENT_PART.BODY;

			case eEQUIPMENT_CATEGORY.Armor2:
			case eEQUIPMENT_CATEGORY.Armor4:	return eEQUIPMENT_PART.LEG;

			case eEQUIPMENT_CATEGORY.Shield:	return eEQUIPMENT_PART.SUBWEAPON;

			case eEQUIPMENT_CATEGORY.Accesary:	return eEQUIPMENT_PART.OTHER;

			default:							break;
			}

			// Any category not listed above maps to NONE rather than throwing.
			return eEQUIPMENT_PART.NONE;
		}

		/// <summary>
		/// 装備スロットを装備部位を元に取得します.
		/// </summary>
		/// <param name="slot">装備スロット</param>
		/// <returns>装備部位</returns>
		public static eEQUIPMENT_PART SlotToPart( eEQUIPMENT_SLOT slot )
		{
			// The two accessory slots OTHER1 and OTHER2 both reduce to the single OTHER part, so
			// they share one normal id and one cached normal record.
			switch( slot )
			{
			case eEQUIPMENT_SLOT.WEAPON:	return eEQUIPMENT_PART.WEAPON;
			case eEQUIPMENT_SLOT.HEAD:		return eEQUIPMENT_PART.HEAD;
			case eEQUIPMENT_SLOT.BODY:		return eEQUIPMENT_PART.BODY;
			case eEQUIPMENT_SLOT.LEG:		return eEQUIPMENT_PART.LEG;
			case eEQUIPMENT_SLOT.SUBWEAPON:	return eEQUIPMENT_PART.SUBWEAPON;
			case eEQUIPMENT_SLOT.OTHER1:	return eEQUIPMENT_PART.OTHER;
			case eEQUIPMENT_SLOT.OTHER2:	return eEQUIPMENT_PART.OTHER;
			}

			// Unlisted slot values fall through to NONE, and the slot overloads then index the
			// part tables with NONE's value.
			return eEQUIPMENT_PART.NONE;
        }


		/// <summary>
		/// IDの列挙型に対する文字列表記を構造体でひとまとめにしたものです.
		/// </summary>
		private struct PrivateID
		{
			/// <summary>
			/// ノーマル品のIDです.
			/// </summary>
			public const long NONE_UNIQUE_ID = 0;

			/// <summary>
			/// ノーマル品の装備IDを格納する配列です.
			/// <br/>
			/// eEQUIPMENT_PART列挙型をキーにして参照することが出来ます.
			/// </summary>
			public static readonly string[] noneIdArr = new[]
			{
				"ITME9001_01",
				"ITME9002_01",
				"ITME9003_01",
				"ITME9004_01",
				"ITME9005_01",
				"ITME9006_01",
			};

			/// <summary>
			/// ノーマル品の装備アイテムIDを格納する配列です.
			/// <br/>
			/// eEQUIPMENT_PART列挙型をキーにして参照することが出来ます.
			/// </summary>
			public static readonly string[] noneItemIdArr = new[]
			{
				"ITME9001",
				"ITME9002",
				"ITME9003",
				"ITME9004",
				"ITME9005",
				"ITME9006",
			};
		}
	}
}
