/*
 * Holds one party member's state: class points and the derived level, HP and MP, two seven-slot
 * arrays of equipment unique ids (worn items and dress-up items), and an avatar description used
 * for drawing. Setting an equipment or dress-up id resolves it through dbUser to an item id and
 * writes that into avatarDesc; the dress-up id takes priority, so a worn item only updates the
 * avatar when both ids are the same. Experience setters clamp to the level cap from dbClassMast
 * and dbLevel, recompute mLevel, and notify Earth.UI. SetFromAvatarDefault fills everything from a
 * default avatar record in a fixed order: appearance, equipment, dress-up refresh, class, level,
 * then full HP. Face sprites are loaded and released through euiAvatarSpriteMng.
 */
using Earth;
using System;
using UnityEngine;

//--------------------------------------------------
//
//	entityMember
//
//--------------------------------------------------
public class entityMember : ObjectBase
{
//--------------------------------------------------
//	メンバー変数定義
//--------------------------------------------------
	public	string					userid;					// ユーザーＩＤ（セッションに依存する値じゃないもの）
	//
	public long characterId;    //  パーティキャラクタId
	//
	public	string					name;					// ユーザー名
	/// <summary>
	/// The value 1 here together with partyorder equal to PARTY_MEMBER_MAX marks a support member;
	/// see IsSupport.
	/// </summary>
	public	int							partynum;				// 特別な値が入っています
	public	int							partyorder;				// パーティ順
	//
	public	int							hp;						// 現在のＨＰ
	public	int							mp;						// 現在のＭＰ
	/// <summary>
	/// Added to the level's max HP in GetHpMax.
	/// </summary>
	public	int							addMaxHp;				// 装備による最大ＨＰの増加数
	//
	public	int[]						classpoint;				// 各クラスのポイント
	public	eCLASS						classid;				// 現在のクラスＩＤ
	//
	public	bool						friendReq = false;		// 友達申請中
	public	bool						isNpc = false;			// マネージャー？

	/// <summary>
	/// Both arrays have seven entries, one per equipment slot; every accessor below checks that the
	/// slot index is 0–6.
	/// </summary>
	public	long[]						equipUniqueIdList = new long[7];	// 装備品ユニークIDリスト
	public	long[]						dressupUniqueIdList = new long[7];	// 装備品ドレスアップ用のユニークIDリスト

	public	AvatarBase.DESC				avatarDesc;				// アバター再生に必要なデータ
	public	entityLevel					mLevel;

	//--------------------------------------------------
	//	constructor & destructor
	//--------------------------------------------------
	public	entityMember()
	{
		this.isNpc			= false;
		this.classpoint		= new int[ 9 ];
	}

	//--------------------------------------------------
	//	ＮＰＣ判定
	//--------------------------------------------------
	public	bool IsNpc()
	{
		bool ret = isNpc;
		if(!this.userid.Contains("other"))ret = false;
		return( ret );
	}



	//--------------------------------------------------
	
	// クラスを変更するのに使う
	public	void	ClassChange( eCLASS cl )
	{
		// クラスＩＤをセット
		this.classid	= cl;

		// その時点での経験値
		int exp	   = this.classpoint[ (int)this.classid ];

		// SetExp(int) reads classid, so the class has to be assigned first; the stored points are
		// clamped again and mLevel is recomputed for the new class.
		this.SetExp( exp );		// クラスＩＤが変更されているため
	}

	//--------------------------------------------------
	
	// 装備品ユニークＩＤをセットします。
	public	void	SetEquipmentUniqueId( eEQUIPMENT_SLOT slot, long uniqueId )
	{
		int len = (int)slot;
		if ( len >= 0 && len < 7 )
		{
			this.equipUniqueIdList[ len ] = uniqueId;

			// While a different dress-up item covers this slot, the avatar keeps showing the
			// dress-up item; it only switches when both ids match.
			if( this.equipUniqueIdList[ len ] == this.dressupUniqueIdList[ len ] )
			{
				this.RequestUpdateAvatarInfo( slot, uniqueId );
			}
		}
	}

	//--------------------------------------------------
	
	// 装備品ドレスアップユニークＩＤをセットします。
	public	void	SetDressupUniqueId( eEQUIPMENT_SLOT slot, long uniqueId )
	{
		int len = (int)slot;
		if ( len >= 0 && len < 7 )
		{
			this.dressupUniqueIdList[ len ] = uniqueId;

			// Dress-up ids always update the avatar, since they decide how it looks.
			this.RequestUpdateAvatarInfo( slot, uniqueId );
		}
	}

	//--------------------------------------------------
	//	アバター情報更新要求
	//--------------------------------------------------
	public	void	RequestUpdateAvatarInfo( eEQUIPMENT_SLOT slot, long uniqueId )
	{
		string id = null;
		if ( uniqueId == 0 )
		{
			infoEquipmentUnique orig_info = Equip.GetNoneUnique( slot );
			if( orig_info != null && orig_info.mEquipment != null )
				id = orig_info.mEquipment.id;
		}
		else
		{
			switch ( slot )
			{
				case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON:			// 武器
				{
					infoEquipmentUnique getinfo = dbUser.instance.GetEquipmentWeapon( this.userid, uniqueId );
					if( getinfo != null && getinfo.mEquipmentWeapon != null)
                    	id = getinfo.mEquipmentWeapon.itemId;
				}	break;
				default:												// それ以外
				{
					infoEquipmentUnique getinfo = dbUser.instance.GetEquipmentProtector( this.userid, Equip.SlotToPart(slot), uniqueId );
					if( getinfo != null && getinfo.mEquipmentProtector != null)
                    	id = getinfo.mEquipmentProtector.itemId;
				}	break;
			}
		}

		if ( !string.IsNullOrEmpty ( id ) )
		{
			this.avatarDesc.SetEquipmentItemId( slot, id );
		}
	}

	/// <summary>
	/// True only when all seven worn slots resolve to equipment whose ids match the default record;
	/// the first missing or different slot returns false.
	/// </summary>
	public	bool	IsMatchEquipment( entityAvatarDefault ead )
	{
		int partCount = 7;
		for ( int slot = 0; slot < partCount; ++ slot )
		{
			eEQUIPMENT_SLOT	eSlot = (eEQUIPMENT_SLOT)slot;
			infoEquipmentUnique	info = dbUser.instance.GetEquipment( null, Earth.Equip.SlotToPart( eSlot ), GetEquipmentUniqueId( eSlot ) );
			if ( info == null )
			{
				return ( false );
			}
			if ( info.id != ead.GetEquipmentId( eSlot ) )
			{
				return ( false );
			}
		}
		
		return ( true );
	}

	//--------------------------------------------------
	
	// 装備品ユニークＩＤを取得します。
	public	long	GetEquipmentUniqueId( eEQUIPMENT_SLOT slot )
	{
		int len = (int)slot;
		if ( len >= 0 && len < 7 )
		{
			return( this.equipUniqueIdList[ len ] );
		}
		// An index outside 0–6 gives -1 instead of throwing.
		return( -1 );
	}

	//--------------------------------------------------
	
	// 装備品ドレスアップユニークＩＤを取得します。
	public	long	GetDressupUniqueId( eEQUIPMENT_SLOT slot )
	{
		int len = (int)slot;
		if ( len >= 0 && len < 7 )
		{
			return( this.dressupUniqueIdList[ len ] );
		}
		return( -1 );
	}

	//--------------------------------------------------
	
	// 指定されたユニークＩＤで装備している場合は true
	public	bool	IsEquip( string itemid )
	{
		// Checks the item ids in avatarDesc, so it matches what is shown, which may be a dress-up
		// item rather than what is worn.
		int cnt = avatarDesc.equipCount;
		for ( int i = 0;i < cnt;i++ )
		{
			string equipId = avatarDesc.GetEquipmentItemId( (eEQUIPMENT_SLOT)i );
			if ( itemid == equipId )
			{
				return ( true );
			}
		}
		return ( false );
	}
	
	//--------------------------------------------------
	
	// 持っている武器を返します。
	public	entityEquipment GetWeapon()
	{
		int cnt = avatarDesc.equipCount;
		entityEquipment equipment = null;
		for ( int i = 0;i < cnt; ++i )
		{
			// Returns the first shown item whose category maps to the weapon part, or null if none
			// does.
			equipment = dbEquipment.instance.Get( avatarDesc.GetEquipmentItemId( (eEQUIPMENT_SLOT)i ) );
			if ( equipment != null )
			{
				if ( Equip.CategoryToPart( (eEQUIPMENT_CATEGORY)equipment.category ) == eEQUIPMENT_PART.eEQUIPMENT_PART_WEAPON )
				{
					return ( equipment );
				}
			}
		}
		return ( null );
	}
	
	//--------------------------------------------------

	public	int GetHpMax()
	{
		if ( this.mLevel == null )
		{
			return ( 0 );
		}
		// With no level loaded, max HP is 0, and so is GetHpRatio.
		return ( this.mLevel.maxhp + this.addMaxHp );
	}
	
	public	int GetMpMax()
	{
		if ( this.mLevel == null )
		{
			return ( 0 );
		}
		return ( this.mLevel.maxmp );
	}
	
	public	float GetHpRatio()
	{
		int hpMax = this.GetHpMax();
		if ( hpMax == 0 )
		{
			return ( 0.0f );
		}
		return ( (float)this.hp / (float)hpMax );
	}


	public	int GetLevel()
	{
		if ( this.mLevel == null )
		{
			return ( 0 );
		}
		return ( this.mLevel.level );
	}

	/// <summary>
	/// Total points for the current class, unlike GetExp, which counts only the progress within the
	/// current level.
	/// </summary>
	public int GetExpPoint(){
		return ( this.classpoint[ (int)this.classid ] );
	}

	public	int GetExp()
	{
		if ( this.mLevel == null )
		{
			return ( 0 );
		}
		// Example: level point 100, next 250, classpoint 160 gives GetExp 60, GetExpMax 150, ratio
		// 0.4 and GetNextLvExp 90.
		return ( this.classpoint[ (int)this.classid ] - this.mLevel.point );
	}

	public	int GetExpMax()
	{
		if ( this.mLevel == null )
		{
			return ( 0 );
		}
		return ( this.mLevel.next - this.mLevel.point );
	}

	public	float GetExpRatio()
	{
		float expMax = (float)this.GetExpMax();
		if ( expMax == 0 )
		{
			return ( 0.0f );
		}
		return ( (float)this.GetExp() / expMax );
	}

	public	int GetNextLvExp()
	{
		return ( this.GetExpMax() - this.GetExp() );
	}

	public	bool	IsAddExp()
	{
		return( this.hp > 0 );
	}

	/// <summary>
	/// A support member sits in the last party position (PARTY_MEMBER_MAX) with partynum 1.
	/// </summary>
	public	bool	IsSupport()
	{
		if ( this.partyorder == GAMEDEFINE.PARTY_MEMBER_MAX )
		{
			if ( this.partynum == 1 )
			{
				return ( true );
			}
		}
		return ( false );
	}

	//--------------------------------------------------
	//	クラスポイント設定
	//--------------------------------------------------
	public	void	SetExp( eCLASS classId, int exp )
	{
		if ( 0 <= exp )
		{
			entityMember entity = this;
			if ( entity != null )
			{
				entityClassMast	entityClassMast = dbClassMast.instance.Get( classId );
				if ( entityClassMast != null )
				{
					entityLevel	entityLevel = dbLevel.instance.GetEntityFromLevel( classId, (int)entityClassMast.levelCap );
					if ( entityLevel != null )
					{
						exp = Mathf.Min( exp, entityLevel.point );
					}
				}
		
				entity.classpoint[ (int)classId ] = exp;
				entity.mLevel  = dbLevel.instance.GetLevel( classId, entity.classpoint[ (int)classId ] );
				
				Earth.UI.ChangeMemberStatus( entity );
			}
		}
	}

	public	void	SetExp(	int exp )
	{
		entityMember entity = this;
		this.SetExp( entity.classid, exp );
	}

	//--------------------------------------------------
	//	経験値加算
	//--------------------------------------------------

	public	void	AddExp(	int exp )
	{
		if ( 0 <= exp )
		{
			entityMember entity = this;
			if ( entity != null )
			{
				// The clamp is applied to the sum, so adding to a member already at the cap leaves
				// the points unchanged.
				int newExp = entity.classpoint[ (int)entity.classid ] + exp;
		
				// 各クラスのマスターデータ
				eCLASS					classId			= entity.classid;
				entityClassMast	entityClassMast = dbClassMast.instance.Get( classId );
				if ( entityClassMast != null )
				{
					entityLevel	entityLevel = dbLevel.instance.GetEntityFromLevel( classId, (int)entityClassMast.levelCap );
					if ( entityLevel != null )
					{
						newExp = Mathf.Min( newExp, entityLevel.point );
					}
				}
		
				entity.classpoint[ (int)entity.classid ] = newExp;
				entity.mLevel  = dbLevel.instance.GetLevel( entity.classid, entity.classpoint[ (int)entity.classid ] );
		
				Earth.UI.ChangeMemberStatus( entity );
			}
		}
	}

	//--------------------------------------------------
	//	ＨＰ設定
	//--------------------------------------------------
	
	// Ｈｐを最大値にする
	public	void	SetHPMax()
	{
		entityMember entity = this;
		if ( entity != null && entity.hp != entity.GetHpMax() )
		{
			entity.hp = entity.GetHpMax();

			Earth.UI.ChangeMemberStatus( entity );
		}
	}

	/// <summary>
	/// The argument is added to the current HP as a change, not stored as the new value, and the
	/// result is capped at GetHpMax.
	/// </summary>
	public	void	SetHP( int hp )
	{
		entityMember entity = this;
		if ( entity != null )
		{
			entity.hp += hp;
			if ( entity.hp >= entity.GetHpMax() )
			{
				entity.hp = entity.GetHpMax();
			}

			Earth.UI.ChangeMemberStatus( entity );
		}
	}

	//--------------------------------------------------
	//	アバターのデフォルトデータ設定
	//--------------------------------------------------
	public	void	SetFromAvatarDefault( entityAvatarDefault ead, bool overwriteAppearance = true, bool andForceLoad = false )
	{
		int slot;
		entityMember entity = this;
		if ( ead == null ){
			return;
		}

		// 顔データ群
		if ( overwriteAppearance )
		{
			bool isPlayerAvatar = ( ead.sex == 1 );
			// Sex 1 picks the first base model and any other value the second.
			entity.avatarDesc.type		= isPlayerAvatar ? "plb_0000" : "plg_0000";
			entity.avatarDesc.sex		= ead.sex;
			entity.avatarDesc.skinColor	= ead.skinColorType;
			entity.avatarDesc.hairColor	= ead.hairColorType;
			entity.avatarDesc.eyeColor	= ead.decalColorType;
			entity.avatarDesc.hair		= ead.hair;
			entity.avatarDesc.face		= ead.face;
		}

		// 装備データ群
		{
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON;
				infoEquipmentUnique	info = ead.weapon.infoUnique;
				// A slot with no unique item is given the slot's "none" unique id.
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_SHIELD;
				infoEquipmentUnique	info = ead.shield.infoUnique;
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_HEAD;
				infoEquipmentUnique	info = ead.head.infoUnique;
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_UPPER;
				infoEquipmentUnique	info = ead.upper.infoUnique;
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_LOWER;
				infoEquipmentUnique	info = ead.lower.infoUnique;
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_1;
				infoEquipmentUnique	info = ead.accessory1.infoUnique;
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			{
				slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_2;
				infoEquipmentUnique	info = ead.accessory2.infoUnique;
				if ( info != null )
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, info.uniqueId );
				}
				else
				{
					entity.SetEquipmentUniqueId( (eEQUIPMENT_SLOT)slot, Earth.Equip.GetNoneUniqueId( (eEQUIPMENT_SLOT)slot ) );
				}
			}
			// Writes each slot's existing dress-up id back into the array; this calls
			// RequestUpdateAvatarInfo again, so the dress-up items replace the items just set
			// above.
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_SHIELD;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_HEAD;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_UPPER;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_LOWER;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_1;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
			slot = (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_2;
			entity.SetDressupUniqueId( (eEQUIPMENT_SLOT)slot, entity.dressupUniqueIdList[ slot ] );
		}

		// 名前群
		if ( overwriteAppearance && ead.name != null )
		{
			entity.name = ead.name;
		}

		// The class has to be set before SetExp, since SetExp(int) writes the points of the
		// current class.
		entity.classid = (eCLASS)ead.job;

		// The member starts at the first point of the record's level; if that level is missing,
		// the existing points and mLevel stay as they were.
		entityLevel entityLevel = dbLevel.instance.GetEntityFromLevel( entity.classid, ead.level );
		if ( entityLevel != null ){
			entity.SetExp( entityLevel.point );
			entity.mLevel = entityLevel;
		}

		// Runs after the level is set, so HP is filled to the new level's maximum.
		this.SetHPMax();

		if ( andForceLoad )
		{
			int partyMax = 4;
			for ( int index = 0; index < partyMax; ++ index )
			{
				AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar( index );
				if ( avatar != null )
				{
					avatar.StartCreate();
				}
			}
		}
	}
	
	/// <summary>
	/// For each of the seven entries, an empty id falls back to the record's own item. A matching
	/// id reuses that item's instance; any other id creates a new default instance, registered for
	/// this userid. The resulting unique ids, or the slot's "none" id, go into dressupUniqueIdList.
	/// ids is changed in place and must have at least seven entries.
	/// </summary>
	public	void	SetDressupIdtoUnique( string[] ids, entityAvatarDefault ead )
	{
		string[] originalIds ={
			ead.weapon.id,
			ead.shield.id,
			ead.head.id,
			ead.upper.id,
			ead.lower.id,
			ead.accessory1.id,
			ead.accessory2.id
		};
		
		eEQUIPMENT_SLOT[] slots ={
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON,
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_HEAD,
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_UPPER,
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_LOWER,
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_SHIELD,
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_1,
			eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_2
		};
		
		EquipmentInstance[] instances = new EquipmentInstance[ 7 ];
		for ( int i = 0; i < 7; ++ i )
		{
			if( string.IsNullOrEmpty ( ids [ i ] ) ){
				ids[i] = originalIds[i];
			}

			if( ids[ i ] == originalIds[ i ] ){
				switch(i){
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON	:	instances[ i ] = ead.weapon;	break;
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_SHIELD	:	instances[ i ] = ead.shield;	break;
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_HEAD	:	instances[ i ] = ead.head;		break;
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_UPPER	:	instances[ i ] = ead.upper;		break;
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_LOWER	:	instances[ i ] = ead.lower;		break;
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_1	:	instances[ i ] = ead.accessory1;	break;
					case (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_2	:	instances[ i ] = ead.accessory2;	break;
				}
			}else{
				instances[ i ] = new EquipmentInstance();
				instances[i].InitDefaultData( ids[i], ( i == (int)eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON ) );
				instances[i].AddToUniqueNoSession( userid, false );				
			}
			
			
			if ( instances[ i ].infoUnique != null )
			{
				dressupUniqueIdList[ i ] = instances[ i ].infoUnique.uniqueId;
			}
			else
			{
				dressupUniqueIdList[ i ] = Earth.Equip.GetNoneUniqueId( slots[ i ] );
			}
		}
	}

	/// <summary>
	/// Sprite owned by this member; UpdateFaceImage and UnloadFaceImage manage its loading and
	/// release.
	/// </summary>
	Sprite	m_faceImage = null;
	public Sprite	faceImage{
		get{
			return( m_faceImage );
		}
	}
	
	//	顔画像更新
	public	void	UpdateFaceImage()
	{
		// The UI is notified after the sprite reference has been replaced.
		UpdateFaceImage( this.avatarDesc, ref m_faceImage );
		
		Earth.UI.ChangeMemberFaceImage( this );
	}
	public	void	UnloadFaceImage()
	{
		UnloadFaceImage( ref m_faceImage );
	}
	
	/// <summary>
	/// Swaps spr for the sprite of desc. A managed sprite is only looked up when spr already holds
	/// one; otherwise, or if the lookup fails, it is loaded. The old sprite is unloaded when it
	/// differs from the new one, then the reference is replaced.
	/// </summary>
	public	static	void	UpdateFaceImage( AvatarBase.DESC desc, ref Sprite spr )
	{
		Sprite	newSpr = null;
		if ( spr != null )
		{
			newSpr = euiAvatarSpriteMng.instance.Get( desc );
		}
		if ( newSpr == null )
		{
			newSpr = euiAvatarSpriteMng.instance.Load( desc );
		}
		if ( newSpr != spr )
		{
			euiAvatarSpriteMng.instance.Unload( spr );
		}
		spr = newSpr;
	}

	public	static	void	UnloadFaceImage( ref Sprite spr )
	{
		if ( spr != null )
		{
			euiAvatarSpriteMng.instance.Unload( spr );
			spr = null;
		}
	}

	/// <summary>
	/// True only for the head, upper and first accessory slots; every other slot returns false.
	/// </summary>
	public	static	bool IsCaptureEquipment( eEQUIPMENT_SLOT slot )
	{
		switch ( slot )
		{
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_WEAPON			:	return false;		// 武器
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_SHIELD			:	return false;		// 盾
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_HEAD			:	return true;		// 頭
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_UPPER			:	return true;		// 上
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_LOWER			:	return false;		// 下
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_1		:	return true;		// アクセサリ
			case eEQUIPMENT_SLOT.eEQUIPMENT_SLOT_ACCESSORY_2		:	return false;		// アクセサリ２
		}
		return false;
	}
}
