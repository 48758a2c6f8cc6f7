/*
 * Keeps an in-memory table of time-limited records keyed by string id, where one id can own
 * several records, each with a kind, a display rate and a start/end Unix time window. LoadCache
 * (JSON text) or LoadMessagePack (MessagePack bytes) fills the table through Add, and the query
 * methods then read it. The period checks compare each record's window with the current Unix time
 * from EarthUtil. IsLimited only asks whether an id has records at all, while IsWithinThePeriod
 * and GetWithinThePeriodId also require the current time to fall inside a record's window.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// データベース BuildupMast
/// </summary>
public class dbBuildupMast : SingletonMonoBehaviour<dbBuildupMast>
{
	/// <summary>
	/// Becomes true only when a load finds its file; on a miss, LoadMessagePack leaves it as it
	/// was.
	/// </summary>
	public bool isInitialized{ get; private set; }

	public dbBuildupMast()
	{
		m_cache = new Dictionary<string, List<entityBuildupMast>>();
	}

	Dictionary<string, List< entityBuildupMast >>	m_cache;

	/// <summary>
	/// 現在時刻を取得
	/// </summary>
	private long GetNowTime()
	{
		return EarthUtil.NowUnixTime();
	}

	/// <summary>
	/// キャッシュをクリア
	/// </summary>
	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	public void Add(entityBuildupMast entity)
	{
		// Records sharing an id are appended to one list in load order, so the second record
		// loaded with a given id becomes the second entry that Get returns for it.
		if( entity.id != null && m_cache.ContainsKey( entity.id ) == false ) {
			List< entityBuildupMast > member = new List<entityBuildupMast>();
			m_cache.Add( entity.id, member );
		}
		m_cache[entity.id].Add(entity);
	}

	void AddFromJson(string text)
	{
    	IList ary = Json.Deserialize( text ) as IList;
        int count = ary.Count;
        for ( int i = 0; i < count; ++i ) {
        	Dictionary<string, object> dict = ary[ i ] as Dictionary<string, object>;
			// Rows whose valid field is 0 are skipped; a row without that field counts as valid
			// through the default of 1.
			if( dbUtil.GetInt( dict, "valid",  1 ) == 0 ) {
				continue;
			}
        	entityBuildupMast entity = new entityBuildupMast();
			entity.id = dbUtil.GetString( dict, "id", null );
			entity.kind = dbUtil.GetString( dict, "kind", string.Empty );
			entity.dispRate = dbUtil.GetFloat( dict, "dispRate", 1f );
			// A row missing both dates gets startDt = endDt = 1, a window the period checks accept
			// only when the current time is exactly 1.
			entity.startDt = dbUtil.GetLong( dict, "startDt", 1L );
			entity.endDt = dbUtil.GetLong( dict, "endDt", 1L );
			Add(entity);
		}
	}

	/// <summary>
	/// JSONをキャッシュから読み込む
	/// </summary>
	public bool LoadCache(string filename)
	{
		// The cache is cleared, and isInitialized reset, even when the file turns out not to
		// exist, unlike LoadMessagePack, which keeps old data on a miss.
		Clear();
		isInitialized = false;

		string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_PATH_CACHE);
		TextReader tr = new TextReader(fullpath, filename);

		if (tr.Exist())
		{
			AddFromJson(tr.text);
			isInitialized = true;
			return true;
		}
		return false;
	}

	void AddFromMsgPack( byte[] bytes )
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		// Unlike the JSON path, there is no valid filter here: every unpacked record is added.
		buildup_mast_raw[] entities = packer.Unpack< buildup_mast_raw[] >( bytes );
        int count = entities.Length;
        for ( int i = 0; i < count; ++i ) {
			entityBuildupMast entity = new entityBuildupMast();
			entity.SetFromRaw( entities[ i ] );
     		Add(entity);
	    }
	}

	/// <summary>
	/// MessagePackをキャッシュから読み込む
	/// </summary>
	public bool LoadMessagePack(string filename)
	{
		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.eLOAD_PATH_CACHE, true);

		if (cacheReader.Exist())
		{
			// Clearing happens only after the file is found, so a missing file leaves the earlier
			// data in place.
			Clear();
			AddFromMsgPack( cacheReader.GetAllBytes() );
			cacheReader.Terminate();
			isInitialized = true;
			return true;
		}

		cacheReader.Terminate();

		return false;
	}

	/// <summary>
	/// 該当建造物のデータを取得
	/// </summary>
	public List<entityBuildupMast> Get(string id)
	{
		List<entityBuildupMast> member;

		// Returns the cached list itself, so changes a caller makes to it alter the cache; an
		// unknown id gives null.
		if ( m_cache.ContainsKey(id) ) {
			member = m_cache[id];
		}
		else {
			member = null;
		}

		return member;
	}

	/// <summary>
	/// 該当建造物期間があるかどうかを取得
	/// </summary>
	public bool IsLimited(string id)
	{
		// True whenever the id has any record, whether or not that record's window has started or
		// ended.
		return (Get(id) != null);
	}

	/// <summary>
	/// 該当建造物が期間内かどうかを取得
	/// </summary>
	public bool IsWithinThePeriod(string id)
	{
		long nowUnixTime = GetNowTime();
		return IsWithinThePeriod( id, nowUnixTime );
	}

	/// <summary>
	/// True as soon as one record of the id covers nowUnixTime; the order of the records does not
	/// matter.
	/// </summary>
	bool IsWithinThePeriod(string id, long nowUnixTime)
	{
		List<entityBuildupMast> data = Get(id);
		if (data == null)
		{
			return false;
		}

       int count = data.Count;
       for ( int i = 0; i < count; ++i ) {
			entityBuildupMast _data = data[i];
			if (_data != null)
			{
				if ( IsWithinThePeriod(nowUnixTime, _data) )
				{
					return true;
				}
			}
       }
       return false;
	}

	/// <summary>
	/// 期間内のIDが存在するかをチェック処理。
	/// </summary>
	public bool CheckWithinThePeriod()
	{
		// Searches every id and every kind for at least one record that is inside its window.
		return ( GetWithinThePeriodId() != null );
	}
	/// <summary>
	/// 期間内のIDを抽出処理。
	/// </summary>
	public List<entityBuildupMast> GetWithinThePeriodId( string id = null, eBUILDUP_KIND kind = eBUILDUP_KIND.ALL )
	{
		long nowUnixTime = GetNowTime();
		return GetWithinThePeriodId( id, kind, nowUnixTime );
	}
	List<entityBuildupMast> GetWithinThePeriodId(string id, eBUILDUP_KIND kind, long nowUnixTime )
	{
		List<entityBuildupMast>	dataRtn = null;
		// With kind ALL the kind comparison is skipped; otherwise a record's kind string must
		// equal GAMEDEFINE.BUILDUP_KIND at the enum's integer value.
		bool					bAll = ( kind == eBUILDUP_KIND.ALL );
		List<entityBuildupMast>	data = new List<entityBuildupMast>();
		List<string>			targetId = new List<string>();

		// A null id widens the search to every id in the cache; a given id limits it to that id's
		// list.
		if( id == null ) {
		    foreach( KeyValuePair< string, List< entityBuildupMast > > kvpCache in m_cache ) {
				if( targetId.Contains( kvpCache.Key ) == false ) {
					targetId.Add( kvpCache.Key );
				}
			}
		}
		else {
			targetId.Add( id );
		}
		foreach( string _id in targetId ) {
			List<entityBuildupMast> list = Get(_id);
			if( list != null ) {
			    data.AddRange( list );
			}
		}
		
		if( data == null || data.Count <= 0 ) {
			return null;
		}

        int	iTbl = data.Count;
        for( int i = 0; i < iTbl; ++i ) {
			entityBuildupMast _data = data[i];
			if( _data != null ) {
				if( bAll || _data.kind == GAMEDEFINE.BUILDUP_KIND[(int)kind]) {
					if( IsWithinThePeriod(nowUnixTime, _data) ) {
						// The result list is created lazily, so the method returns null rather
						// than an empty list when nothing matches.
						if( dataRtn == null ) {
							dataRtn = new List<entityBuildupMast>();
						}
						dataRtn.Add(_data);
					}
				}
			}
		}
		return dataRtn;
	}

	bool IsWithinThePeriod(long nowUnixTime, entityBuildupMast data)
	{
		long _nowUnixTime	= nowUnixTime;

		// Both ends are inclusive: with startDt 100 and endDt 200, a now of 100 or 200 passes,
		// while 99 and 201 fail.
		if (_nowUnixTime < data.startDt || data.endDt < _nowUnixTime)
		{
			return false;
		}

		return true;
	}
}
