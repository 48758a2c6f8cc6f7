/*
 * Loads mission target rows from a JSON text file or a MessagePack cache into a singleton
 * dictionary keyed by id, and answers lookups from it. Each loader builds one entityMissionTarget
 * per row and passes it to Add. The JSON loader reads each column with a default. The MessagePack
 * loader copies a raw record through SetFromRaw. Get relies on a load having run, because on a
 * miss it reads the NoneID entry.
 */
using MsgPack.Serialization;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//========================================================
public class entityMissionTarget
{
    public string				id;
    public string                message; //管理テキスト（エンティティとは関係のないデータ)
    public eMIT_Category        category;
    public eMIT_TargetKind      btlTargetKind;
    public string               btlEnemyId;
    public eMIT_AttackKind      btlActionKind;
    public string               btlSkillId;
    public eMIT_Scene           btlScene;
    public eMIT_Success         btlSuccess;
    public eMIT_Equipment       equItemKind;
    public string               equItemId;
    public eMIT_Team            equNum;
    public eMIT_Success         equSuccess;
    public eMIT_Team            temNum;
    public eMIT_Success         temSuccess;
    public eMIT_Item            itmKind;
    public string               itmItemId;
    public eMIT_ClearKind       clrKind;
    public int                  clrNum;
    public eMIT_Success         clrSuccess;

    /// <summary>
    /// Copies each raw column and casts numeric columns through int into their enum types. The cast
    /// does not check that the number is a defined enum member, so an unknown value is kept as it
    /// is.
    /// </summary>
    public void SetFromRaw(mission_mast_raw raw)
    {
        this.id = raw.id;
        this.category = (eMIT_Category)(int)raw.category;
        this.btlTargetKind = (eMIT_TargetKind)(int)raw.btlTargetKind;
        this.btlEnemyId = raw.btlEnemyId;
        this.btlActionKind = (eMIT_AttackKind)(int)raw.btlActionKind;
        this.btlSkillId = raw.btlSkillId;
        this.btlScene = (eMIT_Scene)(int)raw.btlScene;
        this.btlSuccess = (eMIT_Success)(int)raw.btlSuccess;
        this.equItemKind = (eMIT_Equipment)(int)raw.equItemKind;
        this.equItemId = raw.equItemId;
        this.equNum = (eMIT_Team)(int)raw.equNum;
        this.equSuccess = (eMIT_Success)(int)raw.equSuccess;
        this.temNum = (eMIT_Team)(int)raw.temNum;
        this.temSuccess = (eMIT_Success)(int)raw.temSuccess;
        this.itmKind = (eMIT_Item)(int)raw.itmKind;
        this.itmItemId = raw.itmItemId;
        this.clrKind = (eMIT_ClearKind)(int)raw.clrKind;
        this.clrNum = (int)raw.clrNum;
        this.clrSuccess = (eMIT_Success)(int)raw.clrSuccess;

        // message gets the id, just as dbMissionTarget.AddFromJson does, so both load paths give
        // the same text.
        this.message = raw.id;
    }
}

//========================================================
public class dbMissionTarget : SingletonMonoBehaviour<dbMissionTarget>
{
    const int version = 1;
    
    /// <summary>
    /// Id of the entry that Get returns when the requested id is empty or absent. It has to be
    /// loaded like any other row, or that fallback lookup throws KeyNotFoundException.
    /// </summary>
    public static readonly string NoneID = "mit000";

    Dictionary<string, bool> m_lock = new Dictionary<string,bool>();
    Dictionary<string, entityMissionTarget> m_cache = new Dictionary<string, entityMissionTarget>();
    
    /// <summary>
    /// Exposes the live cache itself, so changes made through it bypass Add and are seen by Get, Is
    /// and Del.
    /// </summary>
    public Dictionary<string, entityMissionTarget> dict
    {
        get { return m_cache; }
    }

    //---------------------------------------------------
    // clear
    public void Clear()
    {
        m_lock.Clear();
        m_cache.Clear();
    }
    
    //=================================================
    protected override void Awake()
    {
        base.Awake();

        // Clearing on wake means a freshly created instance holds no entries until one of the
        // loaders runs.
        this.Clear();
    }
    
    //======
    // flag
    public bool Is(string id)
    {
        // Null or empty ids count as absent and never reach the dictionary, which would throw on a
        // null key.
        if (string.IsNullOrEmpty(id))
            return false;

        if (m_cache.ContainsKey(id))
            return true;

        return false;
    }

    //======
    // add
    public void Add(entityMissionTarget entity)
    {
        // Indexer assignment replaces an entry with the same id, so a later row wins. A null id
        // makes the dictionary throw ArgumentNullException.
        m_cache[entity.id] = entity;
    }

    //======
    // get
    public entityMissionTarget Get(string id)
    {
        // Example: Get("x") with no "x" loaded returns the NoneID entry. Get(null) does the same,
        // because the null check runs before the lookup.
        if (!string.IsNullOrEmpty(id) && m_cache.ContainsKey(id))
            return m_cache[id];

        return m_cache[NoneID];
    }

    //======
    // del
    public void Del(string id)
    {
        // Removing an id that is not present does nothing.
        if (m_cache.ContainsKey(id))
        {
            m_cache.Remove(id);
        }
    }

    //======
    // json
    void AddFromJson(string text)
    {
        // The text must be a JSON array of objects. Each element is read as a string-keyed
        // dictionary, and each missing column takes the enum or value default written beside it.
        IList list = MiniJSON.Json.Deserialize(text) as IList;

        int count = list.Count;
        
        for (int i = 0; i < count; ++i)
        {
            Dictionary<string,object> row  = list[i] as Dictionary<string,object>;

            entityMissionTarget entity = new entityMissionTarget();

            entity.id           = dbUtil.GetString(row, "id", null);
            entity.message      = entity.id;
            entity.category     = (eMIT_Category)dbUtil.GetInt(row, "category", (int)eMIT_Category.Always);

            entity.btlTargetKind= (eMIT_TargetKind)dbUtil.GetInt(row, "btlTargetKind", (int)eMIT_TargetKind.Target);
            entity.btlEnemyId   = dbUtil.GetString(row, "btlEnemyId", null);
            entity.btlActionKind= (eMIT_AttackKind)dbUtil.GetInt(row, "btlActionKind", (int)eMIT_AttackKind.Attack);
            entity.btlSkillId   = dbUtil.GetString(row, "btlSkillId", null);
            entity.btlScene     = (eMIT_Scene)dbUtil.GetInt(row, "btlScene", (int)eMIT_Scene.Field);
            entity.btlSuccess   = (eMIT_Success)dbUtil.GetInt(row, "btlSuccess", (int)eMIT_Success.Kill);

            entity.equItemKind  = (eMIT_Equipment)dbUtil.GetInt(row, "equItemKind", (int)eMIT_Equipment.Book);
            entity.equItemId    = dbUtil.GetString(row, "equItemId", null);
            entity.equNum       = (eMIT_Team)dbUtil.GetInt(row, "equNum", (int)eMIT_Team.Leader);
            entity.equSuccess   = (eMIT_Success)dbUtil.GetInt(row, "equSuccess", (int)eMIT_Success.Kill);

            entity.temNum       = (eMIT_Team)dbUtil.GetInt(row, "temNum", (int)eMIT_Team.Leader);
            entity.temSuccess   = (eMIT_Success)dbUtil.GetInt(row, "temSuccess", (int)eMIT_Success.Kill);

            entity.itmKind      = (eMIT_Item)dbUtil.GetInt(row, "itmKind", (int)eMIT_Item.Item);
            entity.itmItemId    = dbUtil.GetString(row, "itmItemId", null);

            entity.clrKind      = (eMIT_ClearKind)dbUtil.GetInt(row, "clrKind", (int)eMIT_ClearKind.Quest);
            entity.clrNum       = dbUtil.GetInt(row, "clrNum", 0);
            entity.clrSuccess   = (eMIT_Success)dbUtil.GetInt(row, "clrSuccess", (int)eMIT_Success.Kill);

            this.Add(entity);
        }
    }

    public bool LoadCache(string filename)
    {
        // The cache is emptied before the file check, so a missing file leaves it empty and
        // returns false. LoadMessagePack instead keeps the old entries when its file is absent.
        this.Clear();

        string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

        TextReader reader = new TextReader(fullpath, filename);

        if (reader.Exist())
        {
            this.AddFromJson(reader.text);

            return true;
        }

        return false;
    }

    //===================================================
    // msgpack
    void AddFromMsgPack(byte[] bytes)
    {
        MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
        
        mission_mast_raw[] raws = packer.Unpack<mission_mast_raw[]>(bytes);
        
        int rawNum = raws.Length;
        
        for (int rawIdx = 0; rawIdx < rawNum; ++rawIdx)
        {
            entityMissionTarget entity = new entityMissionTarget();
            
            entity.SetFromRaw(raws[rawIdx]);
            
            this.Add(entity);
        }
    }
    
    public bool LoadMessagePack(string filename)
    {
        CacheReader cacheReader = new CacheReader();
        cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);

        if (cacheReader.Exist())
        {
            // Clearing happens only once the cache file is known to exist.
            this.Clear();

            this.AddFromMsgPack(cacheReader.GetAllBytes());
            
            cacheReader.Terminate();
            
            return true;
        }

        // Terminate runs on both paths, so the reader is closed whether or not data was read.
        cacheReader.Terminate();

        return false;
    }
}
