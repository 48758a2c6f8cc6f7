/*
 * Keeps a cache of login-reward card master records keyed by card id, filled from a JSON file or a
 * MessagePack file, and turns that cache into login stamp sheets. Server data reaches it two ways:
 * a list of ApiInfo for building today's login popup, or Sync, which stores SyncInfo entries for
 * later use by TryGetLoginCardSet and the debug text. Both paths go through
 * TryCreateLoginRewardSheet, which pairs a cache entry with the sorted rewards from dbLoginReward
 * and marks stamps up to a given day. The cache must be loaded before any sheet can be built, and
 * Sync must run before TryGetLoginCardSet returns anything.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Earth
{
	namespace Login
	{
		public class ApiInfo
		{
			public string cardId;
			public int totalStampCount;

			/// <summary>
			/// A card built from only an id counts as having one stamp.
			/// </summary>
			public ApiInfo( string cardId )
			{
				this.cardId = cardId;
				totalStampCount = 1;
			}

			/// <summary>
			/// Copies the id and value from the entity; the value is used as the total stamp count.
			/// </summary>
			public ApiInfo( entityIdVal entity )
			{
				this.cardId = entity.id;
				this.totalStampCount = entity.val;
			}
		}

		public class SyncInfo
		{
			public string cardId;
			public int count;
			public SyncInfo( string cardId, int count )
			{
				this.cardId = cardId;
				this.count = count;
			}
		}
	}
}


/// <summary>
/// Clear runs on Awake, and again inside LoadCache and LoadMessagePack, so every load replaces the
/// whole cache.
/// </summary>
public class dbLoginRewardSet : SingletonMonoBehaviour<dbLoginRewardSet>
{
	//--------------------------------------------------
	//	定数宣言
	//--------------------------------------------------

	private const int version = 1;
	//--------------------------------------------------
	//	プライベート変数宣言
	//--------------------------------------------------
    public static string NoneID = "NONE_ID";
	/// <summary>
	/// Stays null until Sync first runs; TryGetLoginCardSet and GetUserLoginStateString treat null
	/// as "no data yet".
	/// </summary>
	private List<Earth.Login.SyncInfo> syncInfoList;
	
	//--------------------------------------------------
	//	メンバー変数宣言
	//--------------------------------------------------
	Dictionary<string, bool> m_lock = new Dictionary<string, bool>();
	//--------------------------------------------------
	//	プロパティ宣言
	//--------------------------------------------------
	Dictionary<string, entityLoginRewardSet> m_cache = new Dictionary<string, entityLoginRewardSet>();
	/// <summary>
	/// Returns the live cache dictionary, so changes made through it change the cache itself.
	/// </summary>
	public Dictionary<string, entityLoginRewardSet> dict { get { return( m_cache ); } }

	//--------------------------------------------------
	//	クリア
	//--------------------------------------------------
	public void	Clear()
	{
		m_lock.Clear();
		m_cache.Clear();
	}

	//--------------------------------------------------
	//	constructor & destructor
	//--------------------------------------------------
	protected override void	Awake()
	{
		base.Awake();

		//------------------------------------------------
		//	初期化
		//------------------------------------------------
		Clear();
	}

	//--------------------------------------------------
	//	存在チェック
	//--------------------------------------------------
	public bool	Is( string id )
	{
		if ( m_cache.ContainsKey( id ) )
		{
			return( true );
		}
		return( false );
	}

	//--------------------------------------------------
	//	追加
	//--------------------------------------------------
	public void	Add( entityLoginRewardSet entity )
	{
		// An entity with an id that is already cached replaces the earlier one.
		m_cache[ entity.id ] = entity;
	}

	//--------------------------------------------------
	//	取得
	//--------------------------------------------------
	public entityLoginRewardSet Get( string id )
	{
		if ( m_cache.ContainsKey( id ) )
		{
			return( m_cache[ id ] );
		}
        // Any unknown id gets the NoneID entry, so that entry must be loaded; if it is missing
        // too, the dictionary indexer throws KeyNotFoundException.
        return (m_cache[NoneID]);
	}

	//--------------------------------------------------
	//	削除
	//--------------------------------------------------
	public void	Del( string id )
	{
		if ( m_cache.ContainsKey( id ) )
		{
			m_cache.Remove( id );
		}
	}

	//--------------------------------------------------
	//	追加：MasterJSON
	//--------------------------------------------------
	private	void	AddFromJson( string text )
	{
		// The text must be a JSON array of objects; missing fields get defaults, and the two time
		// fields default to 1.
		IList	list = MiniJSON.Json.Deserialize( text ) as IList;
		for ( int i = 0; i < list.Count; i++ )
		{
			Dictionary<string, object>	dict = list[i] as Dictionary<string,object>;
			entityLoginRewardSet entity = new entityLoginRewardSet();
			entity.id								= dbUtil.GetString(	dict,	"id",			(string)null );
			entity.valid							= dbUtil.GetInt(	dict,	"valid",		(int)0 );
			entity.totalCnt							= dbUtil.GetInt(	dict,	"totalCnt",		(int)0 );
			entity.initial							= dbUtil.GetInt(	dict,	"initial",		(int)0 );
			entity.imagePath						= dbUtil.GetString(	dict,	"imagePath",	(string)null );
			entity.nextCardId						= dbUtil.GetString(	dict,	"nextCardId",	(string)null );
			entity.sortOrder						= dbUtil.GetInt(	dict,	"sortOrder",	(int)0 );
			entity.beginDt							= dbUtil.GetLong(	dict,	"beginDt",		1 );
			entity.endDt							= dbUtil.GetLong(	dict,	"endDt",		1 );
			Add( entity );
		}
	}

	//--------------------------------------------------
	//	キャッシュ読み込みチェック
	//--------------------------------------------------
	public	bool	LoadCache( string filename )
	{
		// The cache is cleared before the file check, so a false return leaves it empty.
		Clear();
		string fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.eLOAD_PATH_MASTER, false );

		TextReader	reader = new TextReader( fullpath, filename );
		if ( reader.Exist() )
		{
			AddFromJson( reader.text );
			return( true );
		}
		return( false );
	}
	
	//--------------------------------------------------
	//	追加：MessagePack
	//--------------------------------------------------
	private	void	AddFromMsgPack( byte[] bytes )
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		login_bonus_card_mast_raw[] RawEntries = packer.Unpack<login_bonus_card_mast_raw[]>( bytes );
		for ( int i = 0; i < RawEntries.Length; i++ )
		{
			entityLoginRewardSet	entity = new entityLoginRewardSet();
			entity.SetFromRaw( RawEntries[i] );
			Add( entity );
		}
	}

	//--------------------------------------------------
	//	キャッシュ読み込み
	//--------------------------------------------------
	public	bool	LoadMessagePack( string filename )
	{
		CacheReader	reader = new CacheReader();
		reader.Initialize( filename, eLOAD_PATH.eLOAD_PATH_MASTER, true );
		// Unlike LoadCache, the cache is only cleared once the file exists, so a false return
		// keeps the data already loaded.
		if ( reader.Exist() )
		{
			Clear();
			AddFromMsgPack( reader.GetAllBytes() );
			// The reader is terminated on both paths.
			reader.Terminate();
			return( true );
		}
		reader.Terminate();
		return( false );
	}
	
	/// <summary>
	/// API からのデータで、CardId と totalStampCount から MasterData を
	/// 参照して ログインポップアップのデータを構築
	/// </summary>
	public	bool	TryGetTodayLoginEvent( List<Earth.Login.ApiInfo> apiInfoList, out Earth.Login.LoginEvent loginEvent )
	{
		loginEvent = null;

		if ( apiInfoList == null
			 || apiInfoList.Count <= 0 )
		{
			// A null or empty list yields false with a null loginEvent; otherwise the result is
			// true even when no card could be built.
			return( false );
		}

		List<Earth.Login.LoginCard> cardList = new List<Earth.Login.LoginCard>();

		foreach ( Earth.Login.ApiInfo apiData in apiInfoList )
		{
			Earth.Login.LoginRewardSheet sheet;
			Earth.Login.LoginRewardSet todayLoginReward;
			// Entries whose card id is not cached, or whose stamp count has no matching reward
			// day, produce no card.
			if ( TryCreateLoginRewardSheet( apiData.cardId,
											apiData.totalStampCount,
										   out sheet,
										   out todayLoginReward ) )
			{
				cardList.Add( new Earth.Login.LoginCard( sheet, todayLoginReward ) );
			}
		}
		// Cards are ordered by ascending sortOrder from the master data.
		cardList.Sort( (a,b) => ( a.sortOrder - b.sortOrder ) );
		loginEvent = new Earth.Login.LoginEvent( cardList );
	
		return( true );
	}

	public	bool	TryGetLoginCardSet( out List<Earth.Login.LoginCard> cardList )
	{
		cardList = null;
		
		if ( this.syncInfoList == null ){
			return( false );
		}

		
		cardList = new List<Earth.Login.LoginCard>();

		foreach ( Earth.Login.SyncInfo sInfo in this.syncInfoList )
		{
			Earth.Login.LoginRewardSheet sheet;
			Earth.Login.LoginRewardSet todayLoginReward;
			// The stored count holds the stamps up to yesterday, so adding 1 gives today's day: a
			// count of 3 builds the sheet for day 4.
			if ( TryCreateLoginRewardSheet( sInfo.cardId,
											sInfo.count+1,
											out sheet,
											out todayLoginReward ) )
			{
				cardList.Add( new Earth.Login.LoginCard( sheet, todayLoginReward ) );
			}
		}
		return( true );
	}

	/// <summary>
	/// Builds the sheet for setId, with every reward whose day is at or below day stamped, except
	/// today's reward. Example: day 4 stamps days 1–3 and leaves day 4 unstamped as the pending
	/// reward. It returns false, though the sheet is still set, when no reward matches day.
	/// </summary>
	public	bool	TryCreateLoginRewardSheet( string setId, int day, out Earth.Login.LoginRewardSheet sheet, out Earth.Login.LoginRewardSet todayReward )
	{
		sheet = null;
		todayReward = null;
		
		if ( this.m_cache == null )
		{
			return( false );
		}
		
		entityLoginRewardSet setEntry;
		if ( !this.m_cache.TryGetValue( setId, out setEntry ) )
		{
			return( false );
		}

		sheet = new Earth.Login.LoginRewardSheet();
		sheet.sheetId = setId;
		sheet.sortOrder = setEntry.sortOrder;
		sheet.bannerImg = setEntry.imagePath;
		
		// The rewards for this set come from dbLoginReward in sorted order; the last one is used
		// below as the link to the next card.
		List<Earth.Login.LoginRewardSet> setList = SingletonMonoBehaviour<dbLoginReward>.instance.CreateSortedRewardSet( setId );
		int setCount = setList.Count;
		for ( int i = 0; i < setCount; ++ i )
		{
			if ( setList[i].day <= day )
			{
				setList[i].bStamp = true;
			}
		}
		sheet.setList = setList;
		
		//次のSetIdが存在していたら、末端からセットする
		if ( !string.IsNullOrEmpty( setEntry.nextCardId ) )
		{
			List<Earth.Login.LoginRewardSet> nextSetList = SingletonMonoBehaviour<dbLoginReward>.instance.CreateSortedRewardSet( setEntry.nextCardId );
			if ( setCount > 0
				 && nextSetList.Count > 0 )
			{
				// Only the last reward of this sheet is linked, and only to the first reward of
				// the next card's set.
				setList[ setCount - 1 ].nextSet = nextSetList[0];
			}
		}

		todayReward = sheet.findRewardSetData( day );
		if ( todayReward != null )
		{
			// Today's reward was stamped by the loop above, so its stamp is cleared here to show
			// it as still to be received.
			todayReward.bStamp = false;
			return( true );
		}
		
		return( false );
	}

	/// <summary>
	/// Each call appends to the existing list and never clears it, so calling twice with the same
	/// data lists each card twice; a missing totalStampCnt counts as 1.
	/// </summary>
	public	void	Sync( System.Collections.IList loginStampCardInfo )
	{
		if( loginStampCardInfo == null ){
			return;
		}

		if ( this.syncInfoList == null ){
			this.syncInfoList = new List<Earth.Login.SyncInfo>();
		}

		foreach ( System.Collections.IDictionary dict in loginStampCardInfo )
		{
			this.syncInfoList.Add( new Earth.Login.SyncInfo(
				dbUtil.GetString( dict, "cardId", null ),
				dbUtil.GetInt( dict, "totalStampCnt", 1 ) ));
		}
	}

	/// <summary>
	/// Returns debug text: null before any Sync, otherwise a header, one line per synced card with
	/// its count as a day number, or "なし" when the list is empty.
	/// </summary>
	public string GetUserLoginStateString()
	{
		if ( this.syncInfoList == null ){
			return null;
		}
		
		StringBuilder sb = new StringBuilder();
		sb.AppendLine( "■ユーザーの昨日までのログイン実績" );

		bool empty = true;
		
		List<Earth.Login.LoginCard> cardList;
		// TryGetLoginCardSet only serves as a check here; the lines are written from syncInfoList,
		// not from the cards it builds.
		if ( TryGetLoginCardSet( out cardList ) )
		{
			if ( 0 < this.syncInfoList.Count )
			{
				foreach ( Earth.Login.SyncInfo sInfo in this.syncInfoList )
				{
					sb.Append( "CardID= " + sInfo.cardId ).Append( " " + sInfo.count + " 日目" ).AppendLine();
				}
				empty = false;
			}
		}
		
		if ( empty )
		{
			sb.AppendLine("なし");
		}

		return ( sb.ToString() );
	}

	public string GetAccessLog()
	{
		return ( "■ログ機能は無効化されています" );
	}

	public void ClearAccessLog()
	{
	}
}
