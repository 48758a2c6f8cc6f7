/*
 * Holds chapter master data in a two-level lookup, first by category and then by chapterId, filled
 * from either a JSON text file or a MessagePack cache. Both loaders build entityChapterMast
 * objects, keep up to three item rewards per row and pass each entity to Add. They set m_valid
 * only after the whole input has been processed. Get returns null until a load has completed, and
 * also for any unknown category or chapterId.
 */
using System.Collections;
using System.Collections.Generic;


// ==============================
//! entity
// ==============================
public class entityChapterMast{
	public int category = 0;
	public int chapterId = 0;
	public int subCategory = 0;
	public int order = 0;
	public string imageFilename = null;
	public string msgidInfo = null;
	public string msgidName = null;
	public string msgidText = null;
	/// <summary>
	/// Reward list that holds only slots whose id is non-empty and whose count is above zero, so it
	/// can have zero to three entries.
	/// </summary>
	public List<entityIdVal> items = null;
	public string lookObjectId = null;

	public entityChapterMast(){}

	// MsgPackの生データからのセット
	public void SetFromRaw(chapter_mast_raw raw){
		this.category = (int)raw.category;
		this.chapterId = (int)raw.chapterId;
		this.subCategory = (int)raw.subCategory;
		this.order = (int)raw.order;
		this.imageFilename = raw.imageFilename;
		this.msgidInfo = raw.msgidInfo;
		this.msgidName = raw.msgidName;
		this.msgidText = raw.msgidText;
		this.lookObjectId = raw.lookObjectId;
		
		this.items = new List<entityIdVal>();
		AddItem( raw.itemId1, (int)raw.itemCnt1 );
		AddItem( raw.itemId2, (int)raw.itemCnt2 );
		AddItem( raw.itemId3, (int)raw.itemCnt3 );
	}
	
	/// <summary>
	/// Skips a slot with an empty id or a count of zero or less; for example, an empty itemId2 and
	/// an itemCnt3 of 0 leave only slot 1 in items.
	/// </summary>
	void AddItem( string id, int cnt )
	{
		if( !string.IsNullOrEmpty( id ) && cnt > 0 ){
			this.items.Add( new entityIdVal( id, cnt ) );
		}
	}
}

// ==============================
//! dbManager
// ==============================
public class dbChapterMast : SingletonMonoBehaviour<dbChapterMast>{

	const int ITEMS_MAX = 3;

	private bool m_valid = false;
	Dictionary<int,Dictionary<int, entityChapterMast>> m_cache = null;
	
	protected override void Awake(){
		base.Awake();
		m_valid = false;

		m_cache = new Dictionary<int, Dictionary<int, entityChapterMast>>();
	}

	public bool IsValid(){
		return m_valid;
	}
		
	// Json読み込み.
	public bool LoadCache(string filename)
	{
		// Resets validity and empties the cache before reading, so when the file is missing Get
		// returns null for everything.
		m_valid = false;
		m_cache.Clear();
		string path = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);
		TextReader reader = new TextReader(path, filename);
		if (reader.Exist()) {
			AddFromJson(reader.text);
			return true;
		}
		return false;
	}
	
	void AddFromJson(string text)
	{
		System.Collections.IList rawList = (System.Collections.IList)MiniJSON.Json.Deserialize(text);
		
		foreach (System.Collections.IDictionary list in rawList) {
			entityChapterMast entity = new entityChapterMast();
			
			entity.category = dbUtil.GetInt(list, "category");
			entity.chapterId = dbUtil.GetInt(list, "chapterId");
			entity.subCategory = dbUtil.GetInt(list, "subCategory");
			entity.order = dbUtil.GetInt(list, "order");
			entity.imageFilename = dbUtil.GetString(list, "imageFilename");
			entity.msgidInfo = dbUtil.GetString(list, "msgidInfo");
			entity.msgidName = dbUtil.GetString(list, "msgidName");
			entity.msgidText = dbUtil.GetString(list, "msgidText");

			entity.items = new List<entityIdVal>();
			// Reads keys itemId1/itemCnt1 through itemId3/itemCnt3, matching the three fixed slots
			// that SetFromRaw fills.
			for( int i = 0; i < ITEMS_MAX; i++ )
			{
				string id = dbUtil.GetString(list, "itemId" + (i + 1) );
				int cnt = dbUtil.GetInt(list, "itemCnt" + (i + 1) );
				if( !string.IsNullOrEmpty( id ) && cnt > 0 ){
					entity.items.Add( new entityIdVal( id, cnt ) );
				}
			}

			entity.lookObjectId = dbUtil.GetString(list, "lookObjectId");

			Add(entity);
		}
		
		m_valid = true;
	}
	
	private void AddFromMsgPack(byte[] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		chapter_mast_raw[] rawArray = packer.Unpack<chapter_mast_raw[]>(bytes);
		
		for(int i = 0, iMax = rawArray.Length; i < iMax; i++){
			entityChapterMast entity = new entityChapterMast();
			entity.SetFromRaw(rawArray[i]);
			Add(entity );
		}
		
		m_valid = true;
	}
	
	public bool LoadMessagePack(string filename){
		
		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);
		
		if(cacheReader.Exist()){
			// Unlike LoadCache, nothing is cleared first, so these rows join any already loaded,
			// and Add keeps the earlier entry when a pair repeats.
			AddFromMsgPack(cacheReader.GetAllBytes());
			cacheReader.Terminate();
			return true;
		}
		cacheReader.Terminate();
		return false;
	}

	private void Add(entityChapterMast entity)
	{
		Dictionary<int, entityChapterMast> list = null;
		if (!m_cache.TryGetValue(entity.category, out list)) {
			list = new Dictionary<int, entityChapterMast>();
			m_cache.Add(entity.category, list);
		}

		// The first entry for a category and chapterId pair wins, and later duplicates are dropped
		// without any warning.
		if (list.ContainsKey(entity.chapterId)) {
			return;
		}

		list.Add(entity.chapterId, entity);
	}
	
	/// <summary>
	/// Uses two TryGetValue steps; entity stays null if the cache is not valid or if either key is
	/// absent.
	/// </summary>
	public entityChapterMast Get(int category, int chapterId)
	{
		Dictionary<int, entityChapterMast> list = null;
		entityChapterMast entity = null;
		if (m_valid) {
			if (m_cache.TryGetValue(category, out list)) {
				list.TryGetValue(chapterId, out entity);
			}
		}
		return entity;
		
	}
}
