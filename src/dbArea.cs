/*
 * Keeps area records in a singleton cache keyed by id, filled from a JSON or MessagePack file,
 * with each entry's discovery state seeded from its initial value. Discovery can then be set for
 * one id or for every entry. RequestSync marks saved areas as discovered one frame later, shows or
 * hides each area's cloud, asks objMng to recalculate event objects, and only then reports the
 * user as valid. A load must come before a sync, because the sync walks the cache.
 * RecalculateAreaCloud decides one area's cloud from the objects placed in it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; //list<T>

public class entityArea
{
    public string id;
    public byte initialDiscovery;   // 0：未探索状態で開始　1:探索状態で開始
    public ushort order;
    public byte discovery  = 0;      // 探索状態(0:未探索(黒表示) / 1:探索済み(カラー表示))

	/// <summary>
	/// Copies id, initial discovery and order from a raw record, narrowing the numbers by cast;
	/// discovery is left as is, so callers seed it afterwards through SetupWork.
	/// </summary>
	public void SetFromRaw(area_mast_raw raw) {
		this.id = raw.id;
		this.initialDiscovery = (byte)raw.initialDiscovery;
		this.order = (ushort)raw.order;
	}

    // 探索済みかどうか
    public bool IsDiscovery() {
        return this.discovery == 1 ? true : false;
    }
};

public class dbArea : SingletonMonoBehaviour<dbArea>
{
	/// <summary>
	/// Starts false and becomes true only at the end of CoroutineUpdate, after discovery and clouds
	/// have been applied.
	/// </summary>
	private					bool						m_validUser;
	/// <summary>
	/// Get() returns this same dictionary, so callers can change the cache directly.
	/// </summary>
	private					Dictionary<string,entityArea>	m_cache   = new Dictionary<string, entityArea>();

	public bool IsValidUser( ){
		return m_validUser;
	}

    void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();

	}

    public Dictionary<string, entityArea> Get()
    {
        return m_cache;
    }

	public entityArea Get(string id)
	{
		// Returns null for a null or empty id as well as for an unknown one.
		if(!string.IsNullOrEmpty(id) && m_cache.ContainsKey(id)) 
			return m_cache[id];

		return null;
	}

    void Add(entityArea entity)
    {
        // Dictionary.Add throws on a duplicate id, so an id listed twice stops the load partway
        // through.
        m_cache.Add(entity.id, entity);
    }

    // 触ったID
    // 探索状態か参照
    public bool IsDiscovery(string id)
    {
        if (m_cache.ContainsKey(id)) 
        {
            return m_cache[id].IsDiscovery();
        }

        return false;
    }

    // 探索状態に変更
    // 引数なければ全エントリー
    public void Discovery(string id, byte discovery = 1)
    {
        // A null or empty id writes the value to every cached entry; an unknown non-empty id is
        // ignored without any error.
        if (string.IsNullOrEmpty(id)) //全検索モード
        {
            foreach (var entity in m_cache.Values)
            {
                entity.discovery = discovery; //discoveryに設定
            }
        }
        else
        {
            if (m_cache.ContainsKey(id)) 
            {
                m_cache[id].discovery = discovery;
            }
        }
    }

    //初期探索状態の設定
    void SetupWork(entityArea area)
    {
        area.discovery = area.initialDiscovery;  //初期は1(discovery)ではセットしない
    }

    //jsonデータからエンティティの作成
    void AddFromJson(string text)
    {
        // Expects a JSON array of objects; each element becomes one entity.
        IList items = MiniJSON.Json.Deserialize(text) as IList;
        int len = items.Count;
        for (int i = 0; i < len; i++)
        {
            Dictionary<string, object> dict = items[i] as Dictionary<string, object>;
            entityArea entity = new entityArea();
    	    entity.id						=	dbUtil.GetString(dict, "id");
    	    entity.initialDiscovery			=	dbUtil.GetByte(dict, "initialDiscovery");   // 0：未探索状態 1：探索済み状態
    	    entity.order					=	dbUtil.GetUShort(dict, "order");
            // 初期探索の状態
            SetupWork(entity);
            Add(entity);
        }
    }

    // json版
    public bool LoadCache(string filename)
    {
        // 外部データベースからゲーム起動時に必ず読み込む 見回り用
        string filepath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.LOCAL);
        TextReader tr = new TextReader(filepath, filename);
        if (tr.Exist())
        {
            // The cache is not cleared first, unlike in LoadMessagePack, so entries are added to
            // any already loaded.
            AddFromJson(tr.text);
            return true;
        }
        return false;
    }

    //messagepackデータからエンティティの作成
    void AddFromMsgPack(byte[] bytes)
    {
        MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
        area_mast_raw[] items = packer.Unpack<area_mast_raw[]>(bytes);
        int len = items.Length;
        for (int i = 0; i < len; i++)
        {
            entityArea entity = new entityArea();
            entity.SetFromRaw(items[i]);
            // 初期探索の状態
            SetupWork(entity);
            Add(entity);
        }
    }


    //msgpack版
    public bool LoadMessagePack(string filename)
    {
        // 外部データベースからゲーム起動時に必ず読み込む 見回り用
        var cr = new CacheReader();
        cr.Initialize(filename, eLOAD_PATH.LOCAL, true);
        if (cr.Exist())
        {
            // Clears only when the file exists, so a missing file keeps the previous cache and
            // returns false.
            Clear();
            AddFromMsgPack(cr.GetAllBytes());
            // Terminate runs on both paths, so the reader is released whether or not data was
            // found.
            cr.Terminate();
            return true;
        }
        cr.Terminate();
        return false;
    }

    //listDiscoveryAreaList : セーブデータのarea情報
    public void RequestSync(IList listDiscoveryAreaList = null) // IList セーブから引っ張ってくる
	{
		StartCoroutine(CoroutineUpdate(listDiscoveryAreaList));
	}


	public IEnumerator CoroutineUpdate(IList listDiscoveryAreaList)
	{
		// Waits one frame, so the changes are applied on the next update and not inside the
		// caller.
		yield return null;

        if (listDiscoveryAreaList !=null)
        {
            //初期状態を設定
            foreach (IDictionary dicDiscoveryArea in listDiscoveryAreaList)
            {
                string areaId = dbUtil.GetString(dicDiscoveryArea, "areaId");
                // Saved areas are only raised to discovered here; areas missing from the list keep
                // their current state, such as their initial discovery.
                this.Discovery(areaId, 1); //探索済みとして設定
			}
        }

        foreach (var entry in m_cache)
        {
            // Each cloud is active exactly when its area is undiscovered: discovery 1 hides it,
            // and 0 shows it.
            entityArea area = entry.Value;

            // areaIdに関連するクラウドを探索中なら消す
            SingletonMonoBehaviour<ObjCloudMng>.instance.SetActiveAreaID(area.id, !area.IsDiscovery());
        }

        //エリアを変更したクラウド状態の変更
        SingletonMonoBehaviour<objMng>.instance.RecalculateEventObject();

        // Set last, so IsValidUser stays false until clouds and event objects match the saved
        // data.
        m_validUser = true;
    }

    // エリアのクラウドを再計算
    public void RecalculateAreaCloud(string areaId)
    {
        // An empty id returns without touching any cloud.
        if (string.IsNullOrEmpty(areaId))
        {
            return;
        }

        var dictionaryKey = SingletonMonoBehaviour<dbObjDispMast>.instance.GetFromAreaId(areaId);  // マップアイテム配置マスタからエリアに対応する配置物のＩＤ群を取得 by 新エリアシステム
        // An area with no placed objects has its cloud hidden.
        if (dictionaryKey == null){
            // どこにも配置されていない
            SingletonMonoBehaviour<ObjCloudMng>.instance.SetActiveAreaID(areaId, false); //クラウドを消す by 新エリアシステム
            return;
        }

        // The first listed object that exists and is within its period hides the cloud and ends
        // the scan; if none qualifies, the cloud is shown. For example, ids [null, A expired, B in
        // period] skip null and A and hide the cloud at B.
        for (int i = 0, len = dictionaryKey.Count; i < len; ++i)
        {
            var id = dictionaryKey[i];
            if (id == null)
            {
                continue;
            }

            var map = SingletonMonoBehaviour<dbObjMap>.instance.Get(id);   // 配置物の情報
            if (map != null && map.isWithinThePeriod) // 配置物が期限内か
            {
                // 期限内ならクラウド表示無効
                SingletonMonoBehaviour<ObjCloudMng>.instance.SetActiveAreaID(areaId, false);
                return;
            }
        }

        // クラウドの表示を有効にする
        SingletonMonoBehaviour<ObjCloudMng>.instance.SetActiveAreaID(areaId, true);
    }
}
