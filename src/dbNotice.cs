/*
 * Keeps notice banner rows in memory, keyed by integer ID, and returns the ones whose start and
 * end Unix times bracket the current time. Both loaders clear the table, fill it through Add, and
 * set isInitialized only when the cache file was found. Add keeps the first entity for any
 * repeated ID.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MsgPack;

/** ライフボードバナー情報マスタのEntityクラス */
public class entityNoticeBanner : ObjectBase
{
	public int id;              //!< ID
	public string imagePath;    //!< 画像パス
	public long startDt;        //!< 開始UnixTime
	public long endDt;          //!< 終了UnixTime
	/** 
	 * コンストラクタ 
	 */
	public entityNoticeBanner()
	{
	}

    /**
     * FromRaw.
     */
    public void SetFromRaw(notice_banner_mast_raw raw)
	{
		this.id = (int)raw.id;
		this.imagePath = raw.imagePath;
		this.startDt = raw.beginDt;
		this.endDt = raw.endDt;
	}
}

/* ライフボードバナー情報DBのクラス */
public class dbNoticeBanner : SingletonMonoBehaviour<dbNoticeBanner>
{
	private Dictionary<int, entityNoticeBanner> m_cache = new Dictionary<int, entityNoticeBanner>();

	/**
	 * 公開用.
	 */
	public Dictionary<int, entityNoticeBanner> m_dict { get { return m_cache; } }
	/// <summary>
	/// Stays false until a load succeeds; Clear does not reset it.
	/// </summary>
	public bool isInitialized { get; private set; }

	/**
	 * クリア.
	 */
	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	/** 登録 */
	public void Add(entityNoticeBanner entity)
	{
		// A repeated ID is ignored, so the first row with that ID is the one kept.
		if (!m_cache.ContainsKey(entity.id))
		{
			m_cache.Add(entity.id, entity);
		}
	}

	/** JsonデータからEntity追加 */
	private void AddFromJson(string text)
	{
		IList jsonData = MiniJSON.Json.Deserialize(text) as IList;
		int count = jsonData.Count;
		for (int i = 0; i < count; ++i)
		{
			var table = jsonData[i] as Dictionary<string, object>;
			var entity = new entityNoticeBanner();
			entity.id                          = dbUtil.GetInt(table, "id");                                        //!< ID
			entity.imagePath                   = dbUtil.GetString(table, "imagePath");                              //!< 画像パス
			entity.startDt                     = dbUtil.GetLong(table, "beginDt", 1);                               //!< not null : 開始UnixTime
			entity.endDt                       = dbUtil.GetLong(table, "endDt", 2145884399);                        //!< not null : 終了UnixTime (初期値：2037年12月31日 23時59分59秒)
			this.Add(entity);
		}
	}

	/** JSONファイルの読み込み */
	public bool LoadCache(string filename)
	{
		// Clearing happens before the existence check, so a missing JSON file leaves the table
		// empty and returns false.
		Clear();
		var fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.CACHE);
		var reader = new TextReader(fullpath, filename);
		if (reader.Exist())
		{
			this.AddFromJson(reader.text);
			isInitialized = true;
			return true;
		}
		return false;
	}

	/** MessagePackから登録処理 */
	private void AddFromMsgPack(byte[] bytes)
	{
		var m_packer = new MsgPack.ObjectPacker();
		var list = m_packer.Unpack<notice_banner_mast_raw[]>(bytes);
		foreach (var raw in list)
		{
			var entity = new entityNoticeBanner();
			entity.SetFromRaw(raw);
			this.Add(entity);
		}
	}

	/** MessagePackの読み込み */
	public bool LoadMessagePack(string filename)
	{
		var reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.CACHE, true);
		if (reader.Exist())
		{
			this.Clear();
			this.AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();
			isInitialized = true;
			return true;
		}
		reader.Terminate();
		return false;
	}

	public List<entityNoticeBanner> Get()
	{
		List<entityNoticeBanner> resultList = new List<entityNoticeBanner>();
		foreach (var banner in this.m_cache)
		{
			long now = EarthUtil.NowUnixTime();

			// Both bounds are inclusive. With startDt 100 and endDt 200, a now of 100 or 200
			// includes the banner and 201 does not. The clock is read once per entry, and results
			// follow dictionary enumeration order.
			if (now >= banner.Value.startDt && now <= banner.Value.endDt)
			{
				resultList.Add(banner.Value);
			}
		}
		return resultList;
	}
}
