/*
 * Resolves avatar appearance data and asset IDs with static methods over the dbMember and
 * dbEquipment singletons. Party positions map to kind strings such as "avatar23", which
 * GetAvatarInfo(string) maps back to a dbMember member. When no member comes back, it uses an
 * entry of AvatarTemplate.debugAvatarModelDescArr instead. CreateAvatarInfo turns a DESC into an
 * AvatarInfo by looking up each slot's item in dbEquipment and building model names from the
 * items' abId values. The weapon helpers form a chain: GetWeaponID builds "wepNN_" or "weps_"
 * names, GetWeaponCategoryFromPath reads a category back out of such a name, and GetWeaponMotionID
 * turns that into a "human_NN" motion ID.
 */
using UnityEngine;



public class AvatarUtil{
	/// <summary>
	/// アバターの見た目の切り替えを行う。
	/// </summary>
	public static string GetAvatarKind( int partyNum, int partyOrder)
	{
		// Only party 1 or 2 with order 1 to 5 yields a kind, and its digits are the two arguments,
		// so (2, 3) gives "avatar23". Any other pair falls through to an empty string.
		switch( partyNum ){
		case 1:
			switch( partyOrder ){
			case 1:
				return "avatar11";
			case 2:
				return "avatar12";
			case 3:
				return "avatar13";
			case 4:
				return "avatar14";
			case 5:
				return "avatar15";
			} 
			break;
		case 2:
			switch( partyOrder ){
			case 1:
				return "avatar21";
			case 2:
				return "avatar22";
			case 3:
				return "avatar23";
			case 4:
				return "avatar24";
			case 5:
				return "avatar25";
			} 
			break;
		}
		return string.Empty;
	}


	/// <summary>
	/// アバターの情報を取得する
	/// </summary>
	public static AvatarBase.AvatarInfo GetAvatarInfo( int partyNum, int partyOrder)
	{
		// Kinds without a member in the lookup below resolve to the template.
		return GetAvatarInfo( GetAvatarKind(partyNum, partyOrder));
	}


	public static AvatarBase.AvatarInfo GetAvatarInfo( string kind_id)
	{
		entityMember member = null; 

		// Inverse of GetAvatarKind: "avatar14" looks up party 1, order 4. An unknown or empty kind
		// leaves member null.
		switch( kind_id ){
		case "avatar11":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1, 1 );
			break;
		case "avatar12":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1, 2 );
			break;
		case "avatar13":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1, 3 );
			break;
		case "avatar14":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1, 4 );
			break;
		case "avatar15":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 1, 5 );
			break;
		case "avatar21":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 2, 1 );
			break;
		case "avatar22":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 2, 2 );
			break;
		case "avatar23":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 2, 3 );
			break;
		case "avatar24":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 2, 4 );
			break;
		case "avatar25":
			member = SingletonMonoBehaviour<dbMember>.instance.GetMember( 2, 5 );
			break;
		}
		
		if( member != null ){
			return CreateAvatarInfo( member.avatarDesc );
		}
		
		// Reached both for kinds not listed above and for positions where GetMember returned null.
		return CreateAvatarInfo( AvatarTemplate.debugAvatarModelDescArr[0,3]);
	}
	
	/// <summary>
	/// アバターの情報を取得する。
	/// </summary>
	/// <param name="number"></param>
	/// <returns></returns>
	public static AvatarBase.AvatarInfo GetAvatarInfo( int number)
	{
		// For non-negative input this folds the number into 0..5, so 7 behaves like 1. Then number
		// / 3 + 1 and number % 3 + 1 become the GetUser arguments: 4 gives (2, 2) and 2 gives (1,
		// 3), so the six values cover two groups of three.
		number %= 6;

        AvatarBase.DESC destDesc;

		// パーティ編成をしているかどうか
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetUser( number / 3 + 1, number % 3 + 1);

		if( member == null ){
			destDesc = AvatarTemplate.debugAvatarModelDescArr[0,0];
		}else{
			destDesc = member.avatarDesc;
		}


		return CreateAvatarInfo( destDesc );
	}
	

	/// <summary>
	/// ふつうの武器ID
	/// </summary>
	public static string GetWeaponID( entityEquipment entity){
		
		// 現時点では、shield_(prim)というデータは存在していないので、
		// ダミーに wep01_0000を返す

		if( entity.category == 21 ){
			// Category 21 is handled before the shield check and always yields "wep01_0000".
			// Because that contains "0000", IsEmptyItemID treats it as empty, and
			// GetWeaponMotionID returns "human_00" for it.
			return "wep01_0000";
		}


		string category_str = null;
		
		// 盾の場合は触れない
		if( entity.category == (int)eEQUIPMENT_CATEGORY.PRI_SHIELD ){
			category_str = "weps_";
		}else{
			// Zero-padded two-digit category, so category 3 with abId "ab" becomes "wep03_ab"; the
			// "wepNN" part is what GetWeaponCategoryFromPath matches on.
			category_str = "wep" + ((int)entity.category).ToString("00") + "_";
		}
		
		// IDを作成する。
		return category_str + entity.abId;
	}

	/// <summary>
	/// 装飾品のID. slot1とslot2共通しているので
	/// 同じものが使える。
	/// 
	/// </summary>
	public static string GetAccessoryID( entityEquipment entity ){
		
		// A null entity gives an empty ID, which IsEmptyItemID reports as empty.
		if( entity == null ){
			return string.Empty;
		}
		
		return "acs01_" + entity.abId;
	}

	/// <summary>
	/// IDが有効なものかどうかを判約する。
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static bool IsEmptyItemID( string str ){
		
		// Any ID containing "0000" anywhere counts as empty, not just a trailing one; "wep01_0000"
		// and "acs01_0000" both match.
		return string.IsNullOrEmpty( str ) || ( str.Contains( "0000" )) ;
	}

	/// <summary>
	/// パスから武器の種類を取得する。
	/// </summary>
	/// <param name="path"></param>
	/// <returns></returns>
	public static eEQUIPMENT_CATEGORY GetWeaponCategoryFromPath( string path )
	{
		// Checks run in order and the first substring match wins, so a path holding both "wep01"
		// and "weps" gives PRIMITIVE_ARMS. A path matching nothing also gives PRIMITIVE_ARMS, so
		// the result never signals an unknown path.
		if( path.Contains( "wep01"  )) {
			return eEQUIPMENT_CATEGORY.PRIMITIVE_ARMS;
		}
		if( path.Contains( "wep02"  )) {
			return eEQUIPMENT_CATEGORY.PRIMITIVE_FACTION;
		}
		if( path.Contains( "wep03"  )) {
			return eEQUIPMENT_CATEGORY.ONE_HANDED_SWORD;
		}
		if( path.Contains( "wep04"  )) {
			return eEQUIPMENT_CATEGORY.TWO_HANDED_SWORD;
		}
		if( path.Contains( "wep05"  )) {
			return eEQUIPMENT_CATEGORY.ONE_HANDED_AX;
		}
		if( path.Contains( "wep06"  )) {
			return eEQUIPMENT_CATEGORY.TWO_HANDED_AX;
		}
		if( path.Contains( "wep07"  )) {
			return eEQUIPMENT_CATEGORY.STAFF;
		}
		if( path.Contains( "wep08"  )) {
			return eEQUIPMENT_CATEGORY.MAGIC_BOOK;
		}
		if( path.Contains( "wep09"  )) {
			return eEQUIPMENT_CATEGORY.BOW_GUN;
		}
		if( path.Contains( "wep10"  )) {
			return eEQUIPMENT_CATEGORY.DAGGER;
		}
		if( path.Contains( "wep11"  )) {
			return eEQUIPMENT_CATEGORY.ONE_HANDED_SPEAR;
		}
		if( path.Contains( "wep12"  )) {
			return eEQUIPMENT_CATEGORY.BACK_PACK;
		}
		
		if( path.Contains( "weps"  )) {
			return eEQUIPMENT_CATEGORY.PRI_SHIELD;
		}

		return eEQUIPMENT_CATEGORY.PRIMITIVE_ARMS;
	}

	/// <summary>
	/// 武器に対応するモーションがあったりなかったり
	/// 
	/// </summary>
	/// <param name="category"></param>
	/// <returns></returns>
	public static bool HasWeaponCharaMotion( eEQUIPMENT_CATEGORY category ){
		
		// すべてにモーションがあることになりました
		return true;
	}



	//---------------------------------------------------------------------------

	/// <summary>
	/// 現時点ではキャラ用のモーションを使っている武器。
	/// </summary>
	/// <param name="category"></param>
	/// <returns></returns>
	public static bool HasWeaponMotion( eEQUIPMENT_CATEGORY category ){
		// CElementItem.Load loads a separate weapon motion bundle only for these five categories.
		// Every other category returns false, and that weapon is instantiated without one.
		switch( category ){
		case eEQUIPMENT_CATEGORY.TWO_HANDED_SWORD:
		case eEQUIPMENT_CATEGORY.STAFF:
		case eEQUIPMENT_CATEGORY.BOW_GUN:
		case eEQUIPMENT_CATEGORY.ONE_HANDED_SPEAR:
		case eEQUIPMENT_CATEGORY.BACK_PACK:
			return true;
		}
		
		
		return false;
	}
	
	/// <summary>
	/// モーション名から、
	/// human_00
	/// human_01
	/// human_02
	/// human_03
	/// human_04
	/// human_05 
	/// 
	/// をかえす。
	/// </summary>
	/// <param name="weapon_type"></param>
	/// <returns></returns>
	public static string GetWeaponMotionID(string weapon_type){
		
		// Empty IDs, including any containing "0000", map to "human_00". HasWeaponCharaMotion
		// returns true for every category, so a non-empty ID yields "human_" plus the two-digit
		// category value; a category whose value is 9 gives "human_09".
		if( !IsEmptyItemID( weapon_type ) ){
			// ふつうの武器.
			
			// カテゴリがそれようのものがあればそれを使う。
			eEQUIPMENT_CATEGORY category = AvatarUtil.GetWeaponCategoryFromPath( weapon_type );
			
			if( HasWeaponCharaMotion( category )){
				return "human_" + ((int)category).ToString("00");
			}
			
			return "human_01";
		}else{
			return "human_00";
		}
	}
	
	
	/// <summary>
	/// アイテムIDから AssetBundle用のIDを作成する。
	/// --------------------------------------------------------------------------
	/// </summary>
	/// <param name="item_id"></param>
	/// <returns></returns>
	public static string GetEquipmentID( string item_id ){
		string equipmentID = string.Empty;
		
		entityEquipment entity = SingletonMonoBehaviour<dbEquipment>.instance.Get( item_id );
		
		// An item unknown to dbEquipment gives null. Decorations and unlisted positions give an
		// empty string, so callers can tell the two cases apart.
		if( entity == null ){
			return null;
		}
		
		switch( entity.position ){
		case eEQUIPMENT_PART.MAIN_HAND:	// MAIN
		case eEQUIPMENT_PART.SUB_HAND:	// SUB
			equipmentID = GetWeaponID( entity );
			break;
		case eEQUIPMENT_PART.HEAD:	//　防具
			// Armour IDs put a part suffix after abId, e.g. abId "ab" on HEAD gives "ab_head".
			equipmentID = entity.abId + "_head";
			break;
		case eEQUIPMENT_PART.UPPER_BODY:	//　防具
			equipmentID = entity.abId + "_upbody";
			break;
		case eEQUIPMENT_PART.LOWER_BODY:	//　防具
			equipmentID = entity.abId + "_lowbody";
			break;
		case eEQUIPMENT_PART.DECORATION:	//　装飾
			// 装飾品は別途処理を行う。
			break;
		}
		
		return equipmentID;
	}

	/// <summary>
	/// 装備アイテムが武器かどうか
	/// </summary>
	/// <param name="item_id"></param>
	/// <returns></returns>
	public static bool IsWeapon( string item_id ){
		
		entityEquipment entity = SingletonMonoBehaviour<dbEquipment>.instance.Get( item_id );
		
		switch( entity.position ){
		case eEQUIPMENT_PART.MAIN_HAND:	// MAIN
		case eEQUIPMENT_PART.SUB_HAND:	// SUB
			return true;
		}
		
		return false;
	}
	
	public static AvatarBase.AvatarInfo CreateAvatarInfo( AvatarBase.DESC desc)
	{

		// The loop index is used as the eEQUIPMENT_SLOT value, so slots are expected to run from 0
		// to equipCount - 1. The indexed reads below reach every slot from HEAD to DECORATION2, so
		// a desc should pass CanCreateAvatarInfo first.
		int len = desc.equipCount;
		
		entityEquipment[] entityArray = new entityEquipment[len];
		

		for( int i = 0; i < len; i++ ){
			
			string itemID = desc.GetEquipmentItemId((eEQUIPMENT_SLOT)i );
			
			entityArray[i] = SingletonMonoBehaviour<dbEquipment>.instance.Get( itemID );
			
		} 
		
		
		// sex から男性か女性かを判断。
		string prefix = (desc.sex == 1) ? "plb_" : "plg_";
		
		// A sex of 1 selects "plb_", and any other value "plg_". When the upper-body item carries
		// a setAbId, the lower model is named from it instead of from the lower-body item: sex 1
		// with setAbId "S" gives "plb_S".
		bool hasSetItem = !string.IsNullOrEmpty(entityArray[(int)eEQUIPMENT_SLOT.UPPER_BODY].setAbId );
		
		string lower_id = prefix + ( hasSetItem ? entityArray[(int)eEQUIPMENT_SLOT.UPPER_BODY].setAbId : entityArray[(int)eEQUIPMENT_SLOT.LOWER_BODY].abId );
		
		// Hair and face come straight from the desc. Head and upper body are prefix plus abId,
		// weapons go through GetWeaponID and decorations through GetAccessoryID.
		return new AvatarBase.AvatarInfo(	
		                                 desc.initialCapture,	
		                                 desc.type, 											// アバターのモデルが飛行船のものか、人間のものかを記載する
		                                 desc.sex, 											// アバターの性別
		                                 desc.skinColor,							// 肌の色
		                                 desc.hairColor,
		                                 desc.eyeColor,
		                                 
		                                 new AvatarBase.AvatarInfo.ModelInfo( desc._hair,0,true),
		                                 new AvatarBase.AvatarInfo.ModelInfo( desc._face,0,true),
		                                 
		                                 new AvatarBase.AvatarInfo.ModelInfo( prefix +  entityArray[(int)eEQUIPMENT_SLOT.HEAD].abId,0,true),		// 頭
		                                 new AvatarBase.AvatarInfo.ModelInfo( prefix +  entityArray[(int)eEQUIPMENT_SLOT.UPPER_BODY].abId,0,true),	// 体
		                                 new AvatarBase.AvatarInfo.ModelInfo( lower_id,0,true),		// 腰(セットは半分腰の名前)
		                                 new AvatarBase.AvatarInfo.ModelInfo( GetWeaponID( entityArray[(int)eEQUIPMENT_SLOT.MAIN_HAND] ),0,true),	// メインウェポン
		                                 new AvatarBase.AvatarInfo.ModelInfo( GetWeaponID( entityArray[(int)eEQUIPMENT_SLOT.SUB_HAND] ),0,true),	// サブウェポン
		                                 new AvatarBase.AvatarInfo.ModelInfo( GetAccessoryID( entityArray[(int)eEQUIPMENT_SLOT.DECORATION1] ),0,true),	// アクセサリ１（装飾）
		                                 new AvatarBase.AvatarInfo.ModelInfo( GetAccessoryID( entityArray[(int)eEQUIPMENT_SLOT.DECORATION2] ),0,true)	// アクセサリ２（装飾）
		                                 );
	}
	
	
	/// <summary>
	/// アバター情報を作れるかどうかのチェック.
	/// </summary>
	/// <param name="desc"></param>
	/// <returns></returns>
	public static bool CanCreateAvatarInfo( AvatarBase.DESC desc)
	{
		
		int len = desc.equipCount;
		
		// The count must equal eEQUIPMENT_SLOT.MAX exactly, so both fewer and more slots fail.
		if( len != (int)eEQUIPMENT_SLOT.MAX ){
			// 必要な装備が足りないのでアバターが作れない
			return false;
		}

		int DECORATION1 = (int)eEQUIPMENT_SLOT.DECORATION1;
		int DECORATION2 = (int)eEQUIPMENT_SLOT.DECORATION2;
		
		// Decoration slots may be empty or unknown. Every other slot needs a non-empty ID that
		// dbEquipment.Is accepts, and the first slot that fails returns false.
		for( int i = 0; i < len; i++ ){
			
			if( i == DECORATION1 ){
				continue;
			}
			if( i == DECORATION2 ){
				continue;
			}
			
			
			string itemID = desc.GetEquipmentItemId((eEQUIPMENT_SLOT)i );
			
			if( string.IsNullOrEmpty ( itemID ) ){
				return false;
			}
			
			if( !SingletonMonoBehaviour<dbEquipment>.instance.Is( itemID ) ){
				return false;
			}			
		} 
		

		return true;
	}
}
