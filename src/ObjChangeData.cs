/*
 * Maps object ids to a replacement object kind, loaded from JSON or a MessagePack cache, and
 * resolves which kind id an object should use. Loaders turn each row into an entityObjChange and
 * hand it to Add, which keeps the first entry per id and skips rows with a null id. GetObjKind
 * returns the stored objKind when one exists and is non-empty, and otherwise the kind id the
 * caller passed in.
 */
using MsgPack.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class entityObjChange
{
    public string                   id;            //コードID

    /// <summary>
    /// Replacement kind id. Null or empty means no replacement, and GetObjKind then falls back to
    /// the caller's kind.
    /// </summary>
    public string                   objKind;

    public void SetFromRaw(obj_change_mast_raw raw)
    {
        this.id     = raw.id;
        this.objKind = raw.objKind;
    }
}

//================================================
public class dbObjChange : SingletonMonoBehaviour<dbObjChange>
{
    Dictionary<string, entityObjChange> m_cache = new Dictionary<string, entityObjChange>();

    public Dictionary<string, entityObjChange> dict { get { return m_cache; } }

    public void Clear()
    {
        m_cache.Clear();
    }

    //======
    // load cache
    public bool LoadCache(string filename)
    {
        // Clears before the file check, so a missing file leaves the table empty.
        m_cache.Clear();

        string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

        TextReader reader = new TextReader(fullpath, filename);
        if (reader.Exist())
        {
            this.AddFromJson(reader.text);
            
            return true;
        }

        return false;
    }

    //======
    // json
    void AddFromJson(string text)
    {
        IList list = MiniJSON.Json.Deserialize(text) as IList;

        int count = list.Count;

        for (int i = 0; i < count; ++i)
        {
            Dictionary<string,object> row  = list[i] as Dictionary<string,object>;

            entityObjChange entity              = new entityObjChange();

            entity.id                           = dbUtil.GetString(row, "id", null);
            entity.objKind                          = dbUtil.GetString(row, "objKind", null);
            
            Add(entity);
        }
    }

    //===================================================
    // msgpack
    void AddFromMsgPack(byte[] bytes)
    {
        MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
        
        obj_change_mast_raw[] raws = packer.Unpack<obj_change_mast_raw[]>(bytes);
        
        int rawNum = raws.Length;
        
        for (int rawIdx = 0; rawIdx < rawNum; ++rawIdx)
        {
            entityObjChange entity = new entityObjChange();
            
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
            // Unlike LoadCache, this clears only when the cache file exists.
            this.Clear();

            this.AddFromMsgPack(cacheReader.GetAllBytes());
            
            cacheReader.Terminate();
            
            return true;
        }

        cacheReader.Terminate();

        return false;
    }

    //======
    // is
    bool Is(string id)
    {
        // A null id reports true, so Add treats it like a duplicate and skips it instead of
        // passing a null key to the dictionary.
        if (id == null) return true;

        if (m_cache.ContainsKey(id)) return true;

        return false;
    }

    //======
    // add
    public void Add(entityObjChange entity)
    {
        // Skips null ids and ids already present, so the first row for an id wins.
        if (Is(entity.id)) return;

        m_cache.Add(entity.id, entity);
    }

    //======
    // get
    public entityObjChange Get(string id)
    {
        
        entityObjChange entity;

        // TryGetValue returns false for a missing id. A null id makes it throw
        // ArgumentNullException.
        if (m_cache.TryGetValue(id, out entity))
        {
            return entity;
        }
        
        return null;
    }

    //======
    // chenge objKind
    public string GetObjKind(string objectId, string kindId)
    {
        // Example: objectId "a" stored with objKind "k2" returns "k2". If "a" is absent or its
        // objKind is empty, kindId is returned unchanged.
        entityObjChange chEntity = Get(objectId);

        if (chEntity != null)
        {
            if (!string.IsNullOrEmpty(chEntity.objKind))
            {
                return chEntity.objKind;
            }
        }

        return kindId;
    }
}
