/*
 * Holds trade entries (id, sort order, reward item, required item and count) in a string-keyed
 * cache in dbTradeMast. Entries are loaded either from a JSON file through LoadCache or from a
 * MessagePack array of trade_mast_raw through LoadMessagePack. isInitialized reports the outcome
 * of the loads, and Get looks entries up by id.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using MsgPack; 
using MsgPack.Serialization;

//====================================================================================================
//====================================================================================================
public class entityTradeMast : ObjectBase
{
    //交換ID
    public string id;

    //交換表示順
    public int sort;

    //報酬ID
    public string itemId;

    //条件アイテムID
    public string needItemId;

    //条件アイテム個数
    public int needItemNum;
    /// <summary>
    /// Copies one raw record, casting the numeric fields to int.
    /// </summary>
    public void SetFromRaw(trade_mast_raw raw)
    {
        id = raw.id;                                   // 交換ID
        sort = (int)raw.sort;                     // 交換表示順
        itemId = raw.itemId;                        // 報酬ID
        needItemId = raw.needItemId;					// 条件アイテムID
        needItemNum = (int)raw.needItemNum;               // 条件アイテム個数
    }

}

//------------------------------------------------------------------------------
//
//------------------------------------------------------------------------------
public class dbTradeMast : SingletonMonoBehaviour<dbTradeMast>
{
    //====================================================================================================
    //====================================================================================================
    Dictionary<string, entityTradeMast> m_cache = new Dictionary<string, entityTradeMast>();
    /// <summary>
    /// Exposes the live cache dictionary; changes made through it affect Get.
    /// </summary>
    public Dictionary<string, entityTradeMast> m_dict {
        get {
            return m_cache;
        }
    }

    public void Clear()
    {
        m_cache.Clear();
    }

    /// <summary>
    /// Set by a successful load; a LoadCache that finds no file empties the table and resets it.
    /// </summary>
    public bool isInitialized { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        this.Clear();
    }

    /// <summary>
    /// The first entry for an id wins; later duplicates are dropped silently. A null id makes the
    /// dictionary throw ArgumentNullException.
    /// </summary>
    public void Add(entityTradeMast entity)
    {
        if (!m_cache.ContainsKey(entity.id))
        {
            m_cache.Add(entity.id, entity);
        }
        else
        {
			// 重複登録
        }
    }
    
    /// <summary>
    /// Expects a JSON array of objects. Missing keys give null ids or 0 counts, and the cache is
    /// not cleared here.
    /// </summary>
    void AddFromJson(string text)
    {
        var list = MiniJSON.Json.Deserialize(text) as IList;
        var cache_num = list.Count;
        for (int ii = 0; ii < cache_num; ii++)
        {
            var dict = list[ii] as Dictionary<string, object>;
            var entity = new entityTradeMast();
            entity.id = dbUtil.GetString(dict, "id", null);                       //交換ID
            entity.sort = dbUtil.GetInt(dict, "sort", 0);                         //交換表示順
            entity.itemId = dbUtil.GetString(dict, "itemId", null);               //  報酬ID
            entity.needItemId = dbUtil.GetString(dict, "needItemId", null);         //条件アイテムID
            entity.needItemNum = dbUtil.GetInt(dict, "needItemNum", 0);           // 条件アイテム個数
            this.Add(entity);
        }
    }
    
    /// <summary>
    /// CSVデータベースをキャッシュから読み出す.
    /// </summary>
    /// <returns><c>true</c>, if cache was loaded, <c>false</c> otherwise.</returns>
    /// <param name="filename">Filename.</param>
    public bool LoadCache(string filename)
    {
		// Cleared before the existence check; a missing file empties the table and leaves it
		// not initialized.
		this.Clear();
		isInitialized = false;
        string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.APPLICATION, false);
        TextReader r = new TextReader(fullpath, filename);
        if (r.Exist() == true)
        {
            this.AddFromJson(r.text);
            isInitialized = true;
            return true;
        }
        return false;
    }

    void AddFromMsgPack(byte[] bytes)
    {
        var ctx = new MsgPack.ObjectPacker();
        var csvs = ctx.Unpack<trade_mast_raw[]>(bytes);
        for (int ii = 0; ii < csvs.Length; ii++)
        {
            var entity = new entityTradeMast();
            entity.SetFromRaw(csvs[ii]);
            this.Add(entity);
        }
    }

    /// <summary>
    /// Unlike LoadCache, this clears only after confirming the file exists. A missing file keeps
    /// the earlier entries and leaves isInitialized unchanged.
    /// </summary>
    public bool LoadMessagePack(string filename)
    {
        CacheReader reader = new CacheReader();
        reader.Initialize(filename, eLOAD_PATH.APPLICATION, true);
        if (reader.Exist() == true)
        {
            this.Clear();
            this.AddFromMsgPack(reader.GetAllBytes());
            reader.Terminate();
            // Set only after the unpack and the additions have finished, so an exception during
            // unpacking leaves it unchanged.
            isInitialized = true;
            return true;
        }
        reader.Terminate();
        return false;
    }
    
    /// <summary>
    /// Unknown ids return null. A null id makes TryGetValue throw ArgumentNullException.
    /// </summary>
    public entityTradeMast Get(string id)
    {
        entityTradeMast data;
        if (!m_cache.TryGetValue(id, out data))
            data = null;
        return data;
    }
}
