/*
 * Keeps a singleton table of message background entries keyed by id, filled from a JSON file or a
 * MessagePack cache. Both loaders build entityMsgBG objects and pass them to Add, which keeps the
 * first entry for each id. Get returns null when an id is not present.
 */
using System.Collections;
using System.Collections.Generic;
using MsgPack.Serialization;

public class dbMsgBG : SingletonMonoBehaviour<dbMsgBG>
{
    Dictionary<string, entityMsgBG> m_cache = new Dictionary<string, entityMsgBG>();

    public Dictionary<string, entityMsgBG> m_dict { get { return m_cache; } }

    /// <summary>
    /// Set to true only at the end of AddFromJson; the MessagePack path and Clear leave it
    /// unchanged.
    /// </summary>
    public bool isInitialized { get; private set; }

    public void Clear()
    {
        m_cache.Clear();
    }

    //=================================================
    protected override void Awake()
    {
        base.Awake();

        Clear();
    }


    public void Add(entityMsgBG entity)
    {
        // Duplicate ids are ignored, so the first row read for an id stays.
        if (!m_cache.ContainsKey(entity.id))
        {
            m_cache.Add(entity.id, entity);
        }
    }

    //======
    // json
    void AddFromJson(string text)
    {
        IList list = MiniJSON.Json.Deserialize(text) as IList;

        int count = list.Count;

        for (int i = 0; i < count; ++i)
        {
            Dictionary<string, object> row = list[i] as Dictionary<string, object>;

            entityMsgBG entity = new entityMsgBG();

            // A row without an id gets an empty-string key, so all such rows collapse into the
            // first one.
            entity.id = dbUtil.GetString(row, "id", string.Empty);
            entity.bgId = dbUtil.GetString(row, "bgId", null);
            entity.outsideFilename = dbUtil.GetString(row, "outsideFilename", string.Empty);

            Add(entity);
        }

        isInitialized = true;
    }
    
    public bool LoadCache(string filename)
    {
        // Cleared before the existence check, so a missing file empties the table and returns
        // false.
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

        cacheMsgBG_raw[] raws = packer.Unpack<cacheMsgBG_raw[]>(bytes);

        int rawNum = raws.Length;

        for (int rawIdx = 0; rawIdx < rawNum; ++rawIdx)
        {
            entityMsgBG entity = new entityMsgBG();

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
            // Clears only when the cache file exists, so a failed load keeps the current entries.
            this.Clear();

            this.AddFromMsgPack(cacheReader.GetAllBytes());

            cacheReader.Terminate();

            return true;
        }

        cacheReader.Terminate();

        return false;
    }

    public entityMsgBG Get(string id)
    {
        entityMsgBG entity;
        // A null id makes ContainsKey throw ArgumentNullException instead of returning null.
        if (m_cache.ContainsKey(id))
            entity = m_cache[id];
        else
            entity = null;

        return entity;
    }
}
