/*
 * Holds the singleton table of objKind entries keyed by id, plus an id list in insertion order, a
 * lock flag per id and a flag set when a load has finished. Both loaders build each objKind, run
 * SetupWork to derive its draw distance from dbObjScale, and then Add it, so dbObjScale must be
 * loaded first for the distances to be set. Lock and Unlock let coroutines wait their turn on one
 * id. Get and GetAllItems read the loaded table.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MsgPack.Serialization;

public class dbObjKind : SingletonMonoBehaviour<dbObjKind>
{

    #region header
    // util
    
    bool m_bValid = false;

    Dictionary<string, bool> m_lock = new Dictionary<string,bool>();
    Dictionary<string, objKind> m_cache = new Dictionary<string, objKind>();

    /// <summary>
    /// Ids in the order Add accepted them. Count reports its length, and Del removes from it
    /// together with the cache.
    /// </summary>
    List<string> m_sort = new List<string>();

    //======
    // clear
    public void Clear()
    {
        m_lock.Clear();
        m_cache.Clear();

        m_sort.Clear();
    }

    //======
    // is valid
    public bool IsValid()
    {
        return m_bValid;
    }
	//---------------------------------------------------
	// count
	public int Count()
	{
		int n = m_sort.Count;
		
		return n;
	}

    //======
    // lock
    public bool IsLock(string id)
    {
        if(m_lock.ContainsKey(id))
        {
            return m_lock[id];
        }

        return false;
    }

    /// <summary>
    /// Coroutine that yields one frame at a time while the id is locked, then takes the lock. The
    /// final check and the assignment run in the same step, so no other coroutine on the main
    /// thread can take the lock in between.
    /// </summary>
    public IEnumerator Lock(string id)
    {
        while(IsLock(id))
        {
            yield return null;
        }

        m_lock[id] = true;
    }

    /// <summary>
    /// Removing the entry, rather than setting it false, makes IsLock report false for the id
    /// again.
    /// </summary>
    public void Unlock(string id)
    {
        if (m_lock.ContainsKey(id))
        {
            m_lock.Remove(id);
        }
    }

    //======
    // get
    public objKind Get(string id)
    {
        objKind entity;

        return m_cache.TryGetValue(id, out entity) ? entity : null;
    }

    //======
    // get all
    public Dictionary<string, objKind>.ValueCollection GetAllItems()
    {
        // Returns the dictionary's live value view, so later adds and deletes show through it.
        // Changing the cache while enumerating the view throws InvalidOperationException.
        return m_cache.Values;
    }

    //======
    // add
    public void Add(objKind entity)
    {
        // The first row wins for each id. A null id is dropped, although both loaders already turn
        // a missing id into "null".
        if (entity.id == null) return;

        if (m_cache.ContainsKey(entity.id)) return;

        m_cache.Add(entity.id, entity);

        m_sort.Add(entity.id);
    }

    //======
    // del
    public void Del(string id)
    {
        if(m_cache.ContainsKey(id))
        {
            m_cache.Remove(id);

            m_sort.Remove(id);
        }
    }

    /// <summary>
    /// Sets disDraw to the largest disCutoff or disCutoffH among the scales of LOD levels that have
    /// a file name. A scale id not found in dbObjScale falls back to "default", and if that is
    /// missing too, the level adds nothing. Example: a hi scale of 200/150, a lo scale of 300/100
    /// and an empty base file give disDraw 300.
    /// </summary>
    void SetupWork(objKind kind)
    {
        // Starting from zero means an object with no usable level keeps disDraw at 0.
        kind.disDraw = 0.0f;
        
        int lodCount = kind.lodFile.Length;

        for (int i = 0; i < lodCount; ++i)
        {
            if (!string.IsNullOrEmpty(kind.lodFile[i]))
            {
                entityObjScale scale = dbObjScale.instance.Get(kind.lodScale[i]);
                if (scale == null)
                {
                    scale = dbObjScale.instance.Get("default");
                }
                
                if (scale != null)
                {
                    if (scale.disCutoff > kind.disDraw)
                    {
                        kind.disDraw = scale.disCutoff;
                    }
                    
                    if (scale.disCutoffH > kind.disDraw)
                    {
                        kind.disDraw = scale.disCutoffH;
                    }
                }
            }
        }
    }

    //======
    // json
    void AddFromJson(string text)
    {
        IList list = MiniJSON.Json.Deserialize(text) as IList;

        int rowCount = list.Count;

        for (int i = 0; i < rowCount; ++i)
        {
            Dictionary<string, object> row = list[i] as Dictionary<string, object>;
            
            objKind entity          = new objKind();

            // Each column takes the default shown when it is absent. A missing id becomes the text
            // "null", so all such rows share one key.
            entity.id               = dbUtil.GetString(row,"id", "null");
            entity.path             = dbUtil.GetString(row,"path", null);
            entity.actionid         = dbUtil.GetString(row,"actionId", null);

            entity.shadowsize       = dbUtil.GetFloat(row, "shadowSize", 0);
            entity.dropRadius       = dbUtil.GetFloat(row, "dropRadius", 0.5f);
            entity.bookScale        = dbUtil.GetFloat(row, "bookScale", 1.0f);
            entity.bookOffsetY      = dbUtil.GetFloat(row, "bookOffsetY", 0.0f);
            entity.labeloffset      = dbUtil.GetFloat(row,"labelOffset", 0);
            entity.hitOffsetX       = dbUtil.GetFloat(row, "hitOffsetX", 0);
            entity.hitOffsetY       = dbUtil.GetFloat(row, "hitOffsetY", 0);
            entity.damageLabelOffsetX     = dbUtil.GetFloat(row, "damageLabelOffsetX", 0);
            entity.damageLabelOffsetY     = dbUtil.GetFloat(row, "damageLabelOffsetY", 0);
            entity.hpBarOffsetX     = dbUtil.GetFloat(row, "hpBarOffsetX", 0);
            entity.hpBarOffsetY     = dbUtil.GetFloat(row, "hpBarOffsetY", 0);
            entity.unknownIcon      = dbUtil.GetInt(row, "unknownIcon", 0);
            entity.image            = dbUtil.GetString(row, "image", null);

			//LOD関連=======
			entity.lodNum = 3;
			entity.lodFile = new string[entity.lodNum];
			entity.lodPrefab = new string[entity.lodNum];
			entity.lodScale = new string[entity.lodNum];

			entity.lodFile[0] = dbUtil.GetString(row, "hiFile", null);
			entity.lodPrefab[0] = dbUtil.GetString(row, "hiPrefab", null);
			entity.lodScale[0] = dbUtil.GetString(row, "hiScale", "default");

			entity.lodFile[1] = dbUtil.GetString(row, "loFile", null);
			entity.lodPrefab[1] = dbUtil.GetString(row, "loPrefab", null);
			entity.lodScale[1] = dbUtil.GetString(row, "loScale", "default");

			entity.lodFile[2] = dbUtil.GetString(row, "baseFile", null);
			entity.lodPrefab[2] = dbUtil.GetString(row, "basePrefab", null);
			entity.lodScale[2] = dbUtil.GetString(row, "baseScale", "default");
            //LOD関連＝＝＝＝＝
            SetupWork(entity);
            Add(entity);
        }

        m_bValid = true;
    }

    public bool LoadCache(string filename)
    {
        // Unlike LoadMessagePack, this does not clear first. Loading adds to the existing entries,
        // and Add drops rows whose id is already present.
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

        obj_kind_mast_raw[] raws = packer.Unpack<obj_kind_mast_raw[]>(bytes);

        int rawNum = raws.Length;

        for (int rawIdx = 0; rawIdx < rawNum; ++rawIdx)
        {
            objKind entity = new objKind();

            entity.SetFromRaw(raws[rawIdx]);
            SetupWork(entity);
            Add(entity);
        }

        m_bValid = true;
    }
    
    public bool LoadMessagePack(string filename)
    {
        CacheReader cacheReader = new CacheReader();
        cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);

        if (cacheReader.Exist())
        {
            // Clears only when the cache file exists; a missing file keeps the current entries and
            // returns false.
            this.Clear();

            this.AddFromMsgPack(cacheReader.GetAllBytes());
            
            cacheReader.Terminate();
            
            return true;
        }

        cacheReader.Terminate();

        return false;
    }
    #endregion // header
}
