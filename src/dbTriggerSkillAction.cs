/*
 * Keeps an in-memory table of trigger skill actions keyed by id, filled either from a JSON text
 * cache file or from a MessagePack cache file in the CACHE load path. Both loaders build
 * entityTriggerSkillAction objects and store them through Add, so a later row with the same id
 * replaces an earlier one. Lookups go through Get, which returns the NoneID entry for unknown ids,
 * so that entry has to be loaded before Get is called with an id that is not in the cache.
 */
using System.Collections.Generic;

//--------------------------------------------------

public class dbTriggerSkillAction : SingletonMonoBehaviour<dbTriggerSkillAction>
{
	/// <summary>
	/// Id of the placeholder action that Get returns for unknown ids;
	/// entityTriggerSkillAction.IsDamage also treats it as never dealing damage.
	/// </summary>
	public static readonly string			NoneID		= "SA0000";
	private const			int				version		= 1;
	private					Dictionary<string, bool>						m_lock	= new Dictionary<string, bool>();
	private					Dictionary<string, entityTriggerSkillAction>	m_cache	= new Dictionary<string, entityTriggerSkillAction>();

	// キャッシュ参照
	public Dictionary<string, entityTriggerSkillAction> dict
	{
		// Returns the live dictionary rather than a copy, so any caller that changes it changes
		// the cache itself.
		get { return m_cache; }
	}

	// キャッシュクリア
	public void Clear()
	{
		m_lock.Clear();
		m_cache.Clear();
	}

	// インスタンス生成チェック
	protected override void Awake()
	{
		base.Awake();

		Clear();
	}

	// キャッシュ検索
	public bool Is(string id)
	{
		if( m_cache.ContainsKey(id) ) {
			return true;
		} else {
			return false;
		}
	}

	// キャッシュにエンティティの追加
	public void Add(entityTriggerSkillAction entity)
	{
		m_cache[entity.id] = entity;
	}

	// キャッシュからエンティティの取得
	public entityTriggerSkillAction Get(string id)
	{
		// A null or empty id gives null rather than the placeholder, while any other unknown id
		// gives the NoneID entry: Get("") returns null, and Get on an id that was never loaded
		// returns the SA0000 entry.
		if( string.IsNullOrEmpty(id) ) {
			return null;
		}
		if( m_cache.ContainsKey(id) ) {
			return m_cache[id];
		} else {
			// なかったら常に初期化
			return m_cache[NoneID];
		}
	}

	// キャッシュから要素削除
	public void Del(string id)
	{
		if( m_cache.ContainsKey(id) ) {
			m_cache.Remove(id);
		}
	}

	//--------------------------------------------------
	// personal
	//--------------------------------------------------

	// jsonファイルから読み込み
	private void AddFromJson(string text)
	{
		float rate;

		var list = MiniJSON.Json.Deserialize(text) as List<object>;
		for( int i=0; i<list.Count; ++i ) {
			var row = list[i] as Dictionary<string, object>;

			var entity = new entityTriggerSkillAction();

			entity.id				= dbUtil.GetString(row, "id", null);
			var range = (eSKILL_RANGE)dbUtil.GetInt(row, "range", 0);
			entity.skillKind		= (eSKILL_KIND)dbUtil.GetInt(row, "skillKind", 0);
			// Percent values from the file are stored as fractions. A hitRate of 80 becomes 0.8,
			// and when maxLvHitRate is absent it defaults to the same raw 80, so both fields end
			// at 0.8.
			rate					= dbUtil.GetFloat(row, "hitRate", 0.0f);
			entity.hitRate			= rate / 100.0f;
			entity.maxLvHitRate		= dbUtil.GetFloat(row, "maxLvHitRate", rate) / 100.0f;
			entity.target			= (ePHENOTYPE)dbUtil.GetInt(row, "target", 0);
			entity.content			= (eSKILL_CONTENT)dbUtil.GetInt(row, "content", 0);
			entity.statusId			= dbUtil.GetString(row, "statusId", null);
			rate					= dbUtil.GetFloat(row, "valueRate", 0.0f);
			entity.valueRate		= rate / 100.0f;
			entity.maxLvValueRate	= dbUtil.GetFloat(row, "maxLvValueRate", rate) / 100.0f;
			// The additive values are kept as given, not divided by 100, and each max-level
			// variant falls back to its base value.
			entity.valueAdd			= dbUtil.GetFloat(row, "valueAdd", 0.0f);
			entity.maxLvValueAdd	= dbUtil.GetFloat(row, "maxLvValueAdd", entity.valueAdd);
			// normalValueRate defaults to 100 percent, which is stored as 1.0, when the row has no
			// such field.
			rate					= dbUtil.GetFloat(row, "normalValueRate", 100.0f);
			entity.normalValueRate	= rate / 100.0f;
			entity.normalMaxLvValueRate	= dbUtil.GetFloat(row, "normalMaxLvValueRate", rate) / 100.0f;
			entity.normalValueAdd	= dbUtil.GetFloat(row, "normalValueAdd", 0.0f);
			entity.normalMaxLvValueAdd	= dbUtil.GetFloat(row, "normalMaxLvValueAdd", entity.normalValueAdd);
			entity.element			= (eTOLERANCE)dbUtil.GetInt(row, "element", 0);
			entity.Widt				= dbUtil.GetFloat(row, "Widt", 0.0f);
			entity.minValue			= dbUtil.GetInt(row, "minValue", 0);
			entity.maxValue			= dbUtil.GetInt(row, "maxValue", 0);
			entity.drawMiss			= dbUtil.GetInt(row, "drawMiss", 1);

			// バトル全体はtimingが違う
			if( range == eSKILL_RANGE.afterMyself ) {
				entity.range = eSKILL_RANGE.myself;
				entity.timing = 1;
			} else if( range == eSKILL_RANGE.afterAllFriend ) {
				entity.range = eSKILL_RANGE.allFriend;
				entity.timing = 1;
			} else if( range == eSKILL_RANGE.afterAllEnemy ) {
				entity.range = eSKILL_RANGE.allEnemy;
				entity.timing = 1;
			} else {
				entity.range = range;
				entity.timing = 0;
			}

			Add(entity);
		}
	}

	// キャッシュファイルから
	public bool LoadCache(string filename)
	{
		// Clears before checking for the file, so a missing file leaves the cache empty and
		// returns false.
		Clear();

		var fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.CACHE, false);
		// ファイルがあるかcache
		var textReader = new TextReader(fullpath, filename);
		
		if( textReader.Exist() ) {
			AddFromJson(textReader.text);
			return true;
		}

		return false;
	}

	//--------------------------------------------------
	// MessagePack
	//--------------------------------------------------

	// MessagePackから読み込み
	private void AddFromMsgPack(byte[] bytes)
	{
		var pack = new MsgPack.ObjectPacker();
		var rawList = pack.Unpack<cacheTriggerSkillAction_raw[]>(bytes);

		for( int i=0; i<rawList.Length; i++ ) {
			var entity = new entityTriggerSkillAction();
			// SetFromRaw applies the same percent scaling and range folding as AddFromJson, but
			// without the JSON defaults for missing fields.
			entity.SetFromRaw(rawList[i]);
			
			Add(entity);
		}
	}

	// キャッシュファイルから
	public bool LoadMessagePack(string filename)
	{
		var cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.CACHE, true);

		// Unlike LoadCache, this clears only when the file exists, so a failed load keeps the
		// previous contents. Terminate runs on both paths.
		if( cacheReader.Exist() ) {
			Clear();
			AddFromMsgPack( cacheReader.GetAllBytes() );
			cacheReader.Terminate();

			return true;
		}
		cacheReader.Terminate();

		return false;
	}
}
