/*
 * Holds quest master data and loads it into a singleton table keyed by quest ID. entityQuest is
 * filled either from a MessagePack raw record through SetFromRaw or field by field from JSON in
 * dbQuest.AddFromJson. Both paths build parallel lists of display, clear and reward IDs with their
 * counts. dbQuest keeps entities in a dictionary, marks itself valid only after a load finishes,
 * and serves lookups by ID or by clear target object ID. The limited field packs two flags that
 * dbQuestDispMast sets through isLimited and isWithinThePeriod.
 */
using System.Collections.Generic;
using System.Collections;
using MsgPack;
using MsgPack.Serialization;


//====================================================================================================
/*!
 * @brief 討伐・調達クエスト依頼
 */
//====================================================================================================
public class entityQuest
{
	public string   id;				///< 依頼ID
    public int		category;		///< 種類(eQUEST_CATEGORY)
	public int		chapter;		///< チェプター
	public int		kind;			///< 種別(questkind)
	public string	image;			///< 画像(object:画像)
	public string	client;			///< アカウント(Acount:アカウント)
	public int		disp;			///< 依頼人画像(character:みんな)

	/// <summary>
	/// disp_id and dispNum are parallel: the count at index i belongs to the ID at index i.
	/// </summary>
	public List<string> disp_id;	///< 依頼A(object:画像)
	public List<int>    dispNum;	///< 数

	public string	objectid;		///< オブジェクトID
	public int		clear;			///< クリア条件(クリア目標数)

    /// <summary>
    /// Parallel lists like the display lists, but entries stop at the first missing ID.
    /// </summary>
    public List<string> clear_id;	///< 条件A(object:画像)
    public List<int> clear_num;		///< 数

    public List<string> reward_id;	///< 報酬A(object:画像)
    public List<int> reward_num;	///< 数

	/// <summary>
	/// 0 means no period limit, 1 means limited and outside its period, and 2 means limited and
	/// inside it, as read and written by the accessors below.
	/// </summary>
	public int limited;				///< 期間限定

	public entityQuest() {}

	public void SetFromRaw(quest_mast_raw raw)
	{
		id			= raw.id;
		category	= (int) raw.category;
		chapter		= (int) raw.chapter;
		kind		= (int) raw.kind;
		image		= raw.image;
		client		= raw.client;
		disp		= (int) raw.disp;

        disp_id = new List<string>(3);
        dispNum = new List<int>(3);

        // Empty or null display IDs are skipped but later ones are still read, so filled slots 1
        // and 3 yield two entries.
        SetDispId(raw.dispId1, (int) raw.dispNum1);
        SetDispId(raw.dispId2, (int) raw.dispNum2);
        SetDispId(raw.dispId3, (int) raw.dispNum3);

		clear		= (int) raw.clear;
		objectid	= raw.objectId;
		clear_id = new List<string>(GAMEDEFINE.QUEST_CLEAR_NUM);
		clear_num = new List<int>(GAMEDEFINE.QUEST_CLEAR_NUM);
		SetClearId(raw);

        reward_id = new List<string>();
        reward_num = new List<int>();
		// This path reads three raw reward slots; the JSON path reads up to QUEST_REWARD_NUM.
		SetRewardId(raw);
	}

	private bool SetDispId(string dispId, int num)
	{
		if(! string.IsNullOrEmpty(dispId)) {
			disp_id.Add(dispId);
			dispNum.Add(num);
            return true;
		}
        return false;
	}

	private void SetClearId(quest_mast_raw raw)
	{
		// Unlike the display IDs, clear and reward IDs stop at the first null, so a null clearId1
		// leaves clear_id empty even when clearId2 is set; an empty string is kept as an entry.
		if(! SetClearIdSimple(raw.clearId1, (int) raw.clearNum1)) {
			return;
		}
		if(! SetClearIdSimple(raw.clearId2, (int) raw.clearNum2)) {
			return;
		}
		if(! SetClearIdSimple(raw.clearId3, (int) raw.clearNum3)) {
			return;
		}
	}

	private bool SetClearIdSimple(string id, int num)
	{
		if(id != null) {
			clear_id.Add(id);
			clear_num.Add(num);
            return true;
		}
        return false;
	}

	private void SetRewardId(quest_mast_raw raw)
	{
		if(! SetRewardIdSimple(raw.rewardId1, (int) raw.rewardNum1)) {
			return;
		}
		if(! SetRewardIdSimple(raw.rewardId2, (int) raw.rewardNum2)) {
			return;
		}
		if(! SetRewardIdSimple(raw.rewardId3, (int) raw.rewardNum3)) {
			return;
		}
	}

	private bool SetRewardIdSimple(string id, int num)
	{
		if(id != null) {
			reward_id.Add(id);
			reward_num.Add(num);
			return true;
		}
		return false;
	}


    #region アクセサ

    /// <summary>
    /// 有効時間指定があるのか取得・設定
    /// </summary>
    public bool isLimited
    {
        get { return (limited > 0); }
        // Setting false drops both flags by writing 0; setting true writes 1, which also replaces
        // an in-period value of 2.
        set { limited = (value) ? 1 : 0; }
    }

    /// <summary>
    /// 有効時間内か取得・設定
    /// </summary>
    public bool isWithinThePeriod
    {
        get { return (limited == 2); }
        // Ignored while limited is 0, so isLimited must be set first for this to take effect.
        set{ if(limited != 0) { limited = (value) ? 2 : 1; } }
    }

    #endregion
}


//====================================================================================================
/*!
 * @brief 依頼ﾃｰﾌﾞﾙ
 */
//====================================================================================================
public class dbQuest : SingletonMonoBehaviour<dbQuest>
{
	private bool m_valid = false;
	private Dictionary<string, entityQuest> m_cache = null;

	public dbQuest()
	{
	}

	public void Clear()
	{
		// Relies on Awake having created the dictionary.
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();

		m_valid = false;
		m_cache = new Dictionary<string, entityQuest>();
	}

	public bool IsValid()
	{
		return m_valid;
	}

	public bool LoadCache(string filename)
	{
		// m_valid stays false until AddFromJson finishes; a missing file returns false with the
		// cache already emptied.
		m_valid = false;

		Clear();

		var path = ExternalUtil.CreateFullpath(filename);
        var F = new TextReader(path, filename);
		if (F.Exist()) {
			this.AddFromJson(F.text);
            return true;
		}
        return false;
	}

	private void AddFromJson(string text)
	{
		SharedString str = new SharedString();

		// Expects a JSON array of objects; each object becomes one entity, with missing keys
		// falling back to null or 0 through dbUtil.
		IList	jsonArray = (IList) MiniJSON.Json.Deserialize(text);

		foreach(IDictionary jsonItem in jsonArray) {
			var entity = new entityQuest();
			entity.id			= dbUtil.GetString(jsonItem, "id", null);
			entity.category		= dbUtil.GetInt(jsonItem, "category", 0);
			entity.chapter		= dbUtil.GetInt(jsonItem, "chapter", 0);
            entity.kind			= dbUtil.GetInt(jsonItem, "kind", 0);
            entity.image		= dbUtil.GetString(jsonItem, "image", null);
            entity.client		= str.Get(dbUtil.GetString(jsonItem, "client", null));
            entity.disp			= dbUtil.GetInt(jsonItem, "disp", 0);

            entity.disp_id = new List<string>(3);
            entity.dispNum = new List<int>(3);

            for (int i = 0; i < 3; i++){
                string  _dispId  = dbUtil.GetString(jsonItem, "dispId" + (1 + i), null);
                int     _dispNum  = dbUtil.GetInt(jsonItem,  "dispNum" + (1 + i), 0);

                // Same rule as SetDispId: empty IDs are skipped and scanning continues.
                if(!string.IsNullOrEmpty(_dispId))
                {
                    entity.disp_id.Add(_dispId);
                    entity.dispNum.Add(_dispNum);
                }
            }

            entity.objectid		= dbUtil.GetString(jsonItem, "objectId", null);
            entity.clear		= dbUtil.GetInt(jsonItem, "clear", 0);

            entity.clear_id = new List<string>(GAMEDEFINE.QUEST_CLEAR_NUM);
            entity.clear_num = new List<int>(GAMEDEFINE.QUEST_CLEAR_NUM);

            for(int i = 1; i <= GAMEDEFINE.QUEST_CLEAR_NUM; i++){
                string _clearId = dbUtil.GetString(jsonItem, "clearId" + i, null);
				int _clearNum = dbUtil.GetInt(jsonItem, "clearNum" + i, 0);
				// The first absent clearIdN ends the scan, so later numbered keys are not read.
				if(_clearId != null) {
					entity.clear_id.Add(_clearId);
					entity.clear_num.Add(_clearNum);
				} else {
					break;
				}
            }

			entity.reward_id = new List<string>();
			entity.reward_num = new List<int>();

            for(int i = 1; i <= GAMEDEFINE.QUEST_REWARD_NUM; i++){
				// Reward IDs pass through the same SharedString as client.
				string _rewardId = str.Get(dbUtil.GetString(jsonItem, "rewardId" + i, null));
				int _rewardNum = dbUtil.GetInt(jsonItem, "rewardNum" + i, 0);
				if(_rewardId != null) {
					entity.reward_id.Add(_rewardId);
					entity.reward_num.Add(_rewardNum);
				} else {
					break;
				}
            }

			this.Add(entity);
		}

		m_valid = true;
	}

	private void AddFromMsgPack(byte [] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		quest_mast_raw [] raws = packer.Unpack<quest_mast_raw[]>(bytes);

        for (int i = 0; i < raws.Length; i++)
        {
            var entity = new entityQuest();
            entity.SetFromRaw(raws[i]);
            this.Add(entity);
		}

		m_valid = true;
	}

	public bool LoadMessagePack(string filename)
	{
		// On a missing file the existing cache is kept but m_valid stays false, so Get returns
		// null until a later load succeeds.
		m_valid = false;

		CacheReader F = new CacheReader();
		F.Initialize(
			filename,						//< キャッシュ名
			eLOAD_PATH.eLOAD_PATH_Cache,	//< キャッシュ先はCacheフォルダ
			true							//< 必須
		);
		
		if (F.Exist())
		{
			this.Clear();
			var bytes = F.GetAllBytes();
			this.AddFromMsgPack(bytes);
			// Terminate is called on both paths after Initialize.
			F.Terminate();
			return true;
		}
		F.Terminate();
		return false;
	}

	private void Add(entityQuest entity)
	{
		// A duplicate ID is ignored rather than replacing the stored entity, so the first record
		// for an ID wins.
		if(m_cache.ContainsKey(entity.id)) {
			return;
		}
		m_cache.Add(entity.id, entity);
	}

    //ID有無の判定
    public bool Is(string id)

    {   bool _idbl = false;
        if (m_cache.ContainsKey(id))
        {
            _idbl = true;
        }

	return _idbl;
    
    }



	public entityQuest Get(string id)
	{
		entityQuest	entity = null;

		// Returns null while the table is not valid, or for a null or empty ID, even if entries
		// are present.
		if (m_valid && !string.IsNullOrEmpty(id)) {
			m_cache.TryGetValue(id, out entity);
		}
		return entity;
	}

	public Dictionary<string, entityQuest> Get()
	{
		// Returns the live dictionary without checking m_valid.
		return m_cache;
	}

	//----------------------------------------------------------------
	public entityQuest GetFromObjectId(string objId)
	{
		entityQuest rc = null;
		if( ! string.IsNullOrEmpty(objId)) {
			var quests = this.Get();
			foreach(var quest in quests.Values) {
				// Only quests whose kind equals the KILL value are searched, and the first whose
				// clear_id contains objId is returned; with several matches the result depends on
				// dictionary enumeration order.
				if(quest.kind != (int)eQUEST_CATEGORY.KILL) {
					continue;
				}
				for(int i = 0; i < quest.clear_id.Count; i++) {
					var id = quest.clear_id[i];
					if(id != objId) {
						continue;
					}
					rc = quest;
					break;
				}
				if(rc != null) {
					break;
				}
			}
		}
		return rc;
	}
}
