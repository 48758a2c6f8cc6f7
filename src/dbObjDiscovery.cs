/*
 * Keeps a table of object discovery rows keyed by id, filled from either a JSON text file or a
 * MessagePack cache file. Both loaders build entities and pass each one through Add, which keeps
 * the first row for an id. The singleton empties the table on Awake, and each loader clears it
 * only after its file is found, so a failed load keeps the earlier rows. Callers read it through
 * Get, GetAllItems or the live dict.
 */
using System.Collections;
using System.Collections.Generic;
using MsgPack.Serialization;

public class dbObjDiscovery : SingletonMonoBehaviour<dbObjDiscovery>
{
    Dictionary<string, entityObjDiscovery> m_cache = new Dictionary<string, entityObjDiscovery>();

    /// <summary>
    /// The live dictionary is returned, so changes made by callers alter the table itself.
    /// </summary>
    public Dictionary<string, entityObjDiscovery> dict { get { return m_cache; } }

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

    public void Add(entityObjDiscovery entity)
    {
        // Null entities and duplicate ids are dropped; the first row for an id is kept.
        if (entity == null)
            return;

        // A non-null entity with a null id throws ArgumentNullException here from ContainsKey.
        if (m_cache.ContainsKey(entity.id))
            return;

        m_cache.Add(entity.id, entity);
    }

    public entityObjDiscovery Get(string id)
    {
        // Null ids return null instead of throwing.
        if (id != null && m_cache.ContainsKey(id))
            return m_cache[id];

        return null;
    }

    public Dictionary<string, entityObjDiscovery>.ValueCollection GetAllItems()
    {
        // m_cache is assigned at construction and never reset, so null is not returned in
        // practice.
        if (m_cache != null)
        {
            // Values is a view of the dictionary, so later Add or Clear calls show through it.
            return m_cache.Values;
        }

        return null;
    }

    // json
    void AddFromJson(string text)
    {
        // The text must be a JSON array; any other top-level value leaves list null and Count
        // throws.
        IList list = MiniJSON.Json.Deserialize(text) as IList;

        int rowCount = list.Count;

        for (int i = 0; i < rowCount; ++i)
        {
            Dictionary<string, object> row = list[i] as Dictionary<string, object>;
            entityObjDiscovery entity = new entityObjDiscovery();

            // A row with no "id" key gets a null id, which makes Add throw.
            entity.id = dbUtil.GetString(row, "id", null);
            // Each of relId1 to relId8 is null when its key is absent.
            entity.relId1 = dbUtil.GetString(row, "relId1", null);
            entity.relId2 = dbUtil.GetString(row, "relId2", null);
            entity.relId3 = dbUtil.GetString(row, "relId3", null);
            entity.relId4 = dbUtil.GetString(row, "relId4", null);
            entity.relId5 = dbUtil.GetString(row, "relId5", null);
            entity.relId6 = dbUtil.GetString(row, "relId6", null);
            entity.relId7 = dbUtil.GetString(row, "relId7", null);
            entity.relId8 = dbUtil.GetString(row, "relId8", null);

            Add(entity);
        }
    }

    /// <summary>
    /// Clears only once the file is found, so a missing file keeps the old rows.
    /// </summary>
    public bool LoadCache(string filename)
    {
        string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

        TextReader reader = new TextReader(fullpath, filename);

        if (reader.Exist())
        {
            this.Clear();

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

        cacheObjDiscovery_raw[] raws = packer.Unpack<cacheObjDiscovery_raw[]>(bytes);

        int rawNum = raws.Length;

        for (int rawIdx = 0; rawIdx < rawNum; ++rawIdx)
        {
            entityObjDiscovery entity = new entityObjDiscovery();

            entity.SetFromRaw(raws[rawIdx]);

            this.Add(entity);
        }
    }

    /// <summary>
    /// Like LoadCache, this clears only once the file exists, so a missing cache keeps the old
    /// rows.
    /// </summary>
    public bool LoadMessagePack(string filename)
    {
        CacheReader cacheReader = new CacheReader();
        cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);

        if (cacheReader.Exist())
        {
            this.Clear();

            this.AddFromMsgPack(cacheReader.GetAllBytes());

            cacheReader.Terminate();

            return true;
        }

        // Terminate is also called when the file is absent, before false is returned.
        cacheReader.Terminate();

        return false;
    }
}
