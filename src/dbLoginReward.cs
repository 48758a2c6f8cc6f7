/*
 * Loads login bonus stamp rows from a JSON or MessagePack cache file and groups them by cardId, so
 * each card holds one row per day. CreateSortedRewardSet turns one card's rows into LoginRewardSet
 * objects ordered by day and linked through nextSet. entityLoginRewardSet carries the card rows
 * themselves, filled from login_bonus_card_mast_raw.
 */
using MsgPack;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One day of a card: up to five item id and count pairs plus the message ids for getting the
/// reward and for the next one.
/// </summary>
public class entityLoginReward {
	public	string				cardId;
	public	int					day;
	public	int					valid;
	public	string				getMsgId;
	public	string				nextMsgId;
	public	string				itemId1;
	public	int					itemCnt1;
	public	string				itemId2;
	public	int					itemCnt2;
	public	string				itemId3;
	public	int					itemCnt3;
	public	string				itemId4;
	public	int					itemCnt4;
	public	string				itemId5;
	public	int					itemCnt5;

	public entityLoginReward() {
	}

	/// <summary>
	/// Numeric raw fields are cast to int; string fields are copied as they are.
	/// </summary>
	public void SetFromRaw( login_bonus_stamp_mast_raw raw ) {
		cardId			= raw.cardId;
		day				= (int)raw.day;
		valid			= (int)raw.valid;
		getMsgId		= raw.getMsgId;
		nextMsgId		= raw.nextMsgId;
		itemId1			= raw.itemId1;
		itemCnt1		= (int)raw.itemCnt1;
		itemId2			= raw.itemId2;
		itemCnt2		= (int)raw.itemCnt2;
		itemId3			= raw.itemId3;
		itemCnt3		= (int)raw.itemCnt3;
		itemId4			= raw.itemId4;
		itemCnt4		= (int)raw.itemCnt4;
		itemId5			= raw.itemId5;
		itemCnt5		= (int)raw.itemCnt5;
	}

	/// <summary>
	/// cardId is the grouping key, so every day of one card shares it.
	/// </summary>
	public string primaryKey { get{return cardId; } }

	/// <summary>
	/// Only slots with a non-empty item id become rewards. For example, itemId1 and itemId3 set
	/// with itemId2 empty gives two rewards in that order, and the count of a skipped slot is
	/// ignored.
	/// </summary>
	public Earth.Login.LoginRewardSet CreateRewardSet(){
		List<Earth.Login.LoginReward> rewardArray = new List<Earth.Login.LoginReward>();
		if(!string.IsNullOrEmpty(itemId1)) {rewardArray.Add( new Earth.Login.LoginReward(itemId1, itemCnt1));}
		if(!string.IsNullOrEmpty(itemId2)) {rewardArray.Add( new Earth.Login.LoginReward(itemId2, itemCnt2));}
		if(!string.IsNullOrEmpty(itemId3)) {rewardArray.Add( new Earth.Login.LoginReward(itemId3, itemCnt3));}
		if(!string.IsNullOrEmpty(itemId4)) {rewardArray.Add( new Earth.Login.LoginReward(itemId4, itemCnt4));}
		if(!string.IsNullOrEmpty(itemId5)) {rewardArray.Add( new Earth.Login.LoginReward(itemId5, itemCnt5));}
		return new Earth.Login.LoginRewardSet( rewardArray , day ){ getMsgId = getMsgId,  nextMsgId = nextMsgId};
	}
}



public class dbLoginReward : SingletonMonoBehaviour<dbLoginReward> {

	private Dictionary<string,bool>							m_lock = new Dictionary<string,bool>();
	/// <summary>
	/// Maps cardId to its rows in load order until CreateSortedRewardSet sorts them.
	/// </summary>
	private Dictionary<string,List<entityLoginReward> >		m_cache = new Dictionary<string,List<entityLoginReward>>();

	const	int	version = 1;


	public Dictionary<string,List<entityLoginReward>> dict{ get{ return m_cache;} }

	//-------------------------------------------------------------------------------
	public void Clear(){
		m_lock.Clear();
		m_cache.Clear();
	}
	//-------------------------------------------------------------------------------
	protected override void Awake(){
		base.Awake();
		this.Clear();
	}
	//-------------------------------------------------------------------------------
	public void Add( entityLoginReward entity){
		if(m_cache.ContainsKey( entity.primaryKey) ){
			m_cache[entity.primaryKey].Add( entity );
		}else{
			m_cache.Add( entity.primaryKey, new List<entityLoginReward>() );
			m_cache[entity.primaryKey].Add( entity );
		}
	}
	//-------------------------------------------------------------------------------
	private void AddFromJson( string text ){
		var jsonRoot = MiniJSON.Json.Deserialize(text) as IList;
		for(int j=0,m=jsonRoot.Count;j<m;j++){
			var child = jsonRoot[j] as Dictionary<string,object>;
			var entity = new entityLoginReward();
			entity.cardId			= dbUtil.GetString( child, "cardId", null);
			entity.day				= dbUtil.GetInt( child, "day", 0);
			entity.valid			= dbUtil.GetInt( child, "valid", 0);
			entity.getMsgId			= dbUtil.GetString( child, "getMsgId", null);
			entity.nextMsgId		= dbUtil.GetString( child, "nextMsgId", null);
			entity.itemId1			= dbUtil.GetString( child, "itemId1", null);
			entity.itemCnt1			= dbUtil.GetInt( child, "itemCnt1", 0);
			entity.itemId2			= dbUtil.GetString( child, "itemId2", null);
			entity.itemCnt2			= dbUtil.GetInt( child, "itemCnt2", 0);
			entity.itemId3			= dbUtil.GetString( child, "itemId3", null);
			entity.itemCnt3			= dbUtil.GetInt( child, "itemCnt3", 0);
			entity.itemId4			= dbUtil.GetString( child, "itemId4", null);
			entity.itemCnt4			= dbUtil.GetInt( child, "itemCnt4", 0);
			entity.itemId5			= dbUtil.GetString( child, "itemId5", null);
			entity.itemCnt5			= dbUtil.GetInt( child, "itemCnt5", 0);
			Add( entity );
		}
	}
	/// <summary>
	/// Clears first, so the cache is left empty when the file is missing.
	/// </summary>
	public bool LoadCache( string filename){
		Clear();
		string fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.PATH_DOCUMENTS);
		TextReader textReader = new TextReader( fullpath, filename);
		if( textReader.Exist()){
		 	AddFromJson(textReader.text);
			return true;
		}
		return false;
	}

	void AddFromMsgPack(byte[] bytes){
		var packer = new ObjectPacker();
        var db_raws = packer.Unpack<login_bonus_stamp_mast_raw[]>(bytes);
		for(int i=0,n=db_raws.Length;i<n;i++){
			var entity = new entityLoginReward();
			entity.SetFromRaw( db_raws[i] );
			Add( entity );
		}
	}

	/// <summary>
	/// Unlike LoadCache, this clears only when the file exists, so a missing file leaves earlier
	/// data in place; Terminate runs on both paths.
	/// </summary>
	public bool LoadMessagePack(string filename){
		CacheReader reader = new CacheReader();
		reader.Initialize( filename, eLOAD_PATH.PATH_DOCUMENTS, true);
		if( reader.Exist() ){
			Clear();
			AddFromMsgPack(reader.GetAllBytes() );
			reader.Terminate();
   			return true;
		}
		reader.Terminate();
		return false;
	}

	//-------------------------------------------------------------------------------
	public List<Earth.Login.LoginRewardSet> CreateSortedRewardSet( string setId){
		var ret = new List<Earth.Login.LoginRewardSet>();

		if(m_cache == null){
			return ret;
		}
		List<entityLoginReward> list;
		// キーで取得してみる
		if (m_cache.TryGetValue(setId, out list)) {
			//	dayでソートしておく
			list.Sort((a,b)=> a.day - b.day);

			Earth.Login.LoginRewardSet prevSet = null;

			foreach( entityLoginReward val in list){
   				var set = val.CreateRewardSet();
				ret.Add( set );
				//	次のセットを紐付ける
				if(prevSet != null) {
					prevSet.nextSet = set;
				}
				prevSet = set;
   			}
		}
		return ret;
	}

};

/// <summary>
/// One card row: validity, total count, initial flag, image path, next card id, sort order and
/// begin and end timestamps.
/// </summary>
public class entityLoginRewardSet {
	public	string				id;
	public	int					valid;
	public	int					totalCnt;
	public	int					initial;
	public	string				imagePath;
	public	string				nextCardId;
	public	int					sortOrder;
	public	long				beginDt;
	public	long				endDt;
	public entityLoginRewardSet() {
	}
	/// <summary>
	/// Int fields are cast from the raw row in the same way as entityLoginReward.SetFromRaw.
	/// </summary>
	public void SetFromRaw( login_bonus_card_mast_raw raw ) {
		id			= raw.id;
		valid		= (int)raw.valid;
		totalCnt	= (int)raw.totalCnt;
		initial		= (int)raw.initial;
		imagePath	= raw.imagePath;
		nextCardId	= raw.nextCardId;
		sortOrder	= (int)raw.sortOrder;
		// Timestamps are cast to long so values that do not fit in 32 bits are kept whole.
		beginDt		= (long)raw.beginDt;
		endDt		= (long)raw.endDt;
	}
}
