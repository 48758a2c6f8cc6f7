/// <summary>
/// entityTemplate.cs
/// </summary>
using MiniJSON;
using MsgPack;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base row type for dbTemplate tables: the id that keys the cache and the name of the sort list
/// that holds the row.
/// </summary>
public class entityTemplate
{
	public string id;
	/// <summary>
	/// Set by AddIDList. Del uses it to find which sort list to remove the entity from.
	/// </summary>
	protected string m_sort_id;
	public string SortID
	{
		get { return m_sort_id; }
		set { m_sort_id = value; }
	}
}
/// <summary>
///  dbTemplate.cs
/// </summary>
public class dbTemplate<T, ENTITY, ENTITY_RAW> : SingletonMonoBehaviour<T>
where T : SingletonMonoBehaviour<T>
where ENTITY : entityTemplate, new()
{
	//--------------------------------------------------------------
	//	constArea

	protected const int version = 1;

	//--------------------------------------------------------------
	//	memberArea

	protected Dictionary<string, ENTITY> m_cache = null;

	/// <summary>
	/// Set true once a load succeeds or CoroutineSync finishes. IsValid also requires that no sync
	/// is pending. Clear does not reset it.
	/// </summary>
	protected bool m_bValid = false;
	/// <summary>
	/// Named entity lists built by AddIDList and reordered by AfterProc overrides. They hold the
	/// same objects as m_cache.
	/// </summary>
	protected Dictionary<string, List<ENTITY>> m_id_list = null;
	public string cacheFileName;

	/// <summary>
	/// Non-null from RequestSync until CoroutineSync clears it.
	/// </summary>
	protected Coroutine m_coroutineSync = null;

	//--------------------------------------------------------------
	//	functionArea

	public dbTemplate()
	{
	}

	/// <summary>
	/// キャッシュクリア
	/// </summary>
	public virtual void Clear()
	{
		// Creates new dictionaries rather than emptying the old ones, so references taken earlier
		// through GetCache, GetIDList or GetIDListArry keep their old contents.
		m_cache = new Dictionary<string, ENTITY>();
		m_id_list = new Dictionary<string, List<ENTITY>>();

		m_cache.Clear();
		m_id_list.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		// Runs Clear so that m_cache and m_id_list exist before any lookup or load.
		Clear();
	}

	public virtual bool Is(string id) { return m_cache.ContainsKey(id); }

	/// <summary>
	///  カウント取得
	/// </summary>
	/// <returns></returns>
	public virtual int GetCount()
	{
		return m_cache.Count;
	}

	public virtual ENTITY Add(ENTITY entity)
	{
		ENTITY entity_org = entity;
		// The indexer overwrites, so the last entity with a given id wins. The standalone db
		// classes keep the first instead.
		m_cache[entity.id] = entity_org;
		return entity_org;
	}
	public void AddIDList(ENTITY entity, string sort_id)
	{
		// Appends with no duplicate check. The list keeps call order until an AfterProc override
		// sorts it.
		entity.SortID = sort_id;
		if (!m_id_list.ContainsKey(sort_id))
		{
			m_id_list[sort_id] = new List<ENTITY>();
		}
		m_id_list[sort_id].Add(entity);
	}
	public List<ENTITY> GetIDList(string sort_id)
	{
		List<ENTITY> entityList = null;

		// Returns null when nothing has been added under that name.
		m_id_list.TryGetValue(sort_id, out entityList);
		return entityList;
	}

	public Dictionary<string, ENTITY> GetCache()
	{
		return m_cache;
	}
	public Dictionary<string, List<ENTITY>> GetIDListArry()
	{
		return m_id_list;
	}
	
	/// <summary>
	///  ゲット
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public virtual ENTITY Get(string id)
	{
		ENTITY ret = null;
		if (m_cache.TryGetValue(id, out ret))
		{
			return ret;
		}
		return null;
	}
	public virtual ENTITY Get(int idx)
	{
		// Walks the values in the dictionary's enumeration order, which Dictionary does not
		// promise to keep stable. Index 2 returns the third value enumerated. A negative index
		// passes this check but never matches, so it returns null.
		if (m_cache.Count > idx) {
			int count = 0;
			foreach (var value in m_cache.Values) {
				if (count == idx) {
					return value;
				}
				count++;
			}
		}
		return null;
	}
	public virtual ENTITY Get(List<ENTITY> list, string id )
	{
		// Linear search by id in the given list. A null list throws.
		var elem = list.Find((find) => { return find.id == id; });
		if (elem != null) {
			return elem;
		}
		return null;
	}

	/// <summary>
	///  削除
	/// </summary>
	/// <param name="id"></param>
	public virtual void Del(string id)
	{
		// An unknown id does nothing. An entity with no SortID is removed only from the cache.
		ENTITY entity = null;
		List<ENTITY> entityList = null;
        // Removes the entity from its sort list, then from the cache.
        if (m_cache.TryGetValue(id, out entity) && entity.SortID != null && m_id_list.TryGetValue(entity.SortID, out entityList))
        {
            entityList.Remove(entity);
        }
        m_cache.Remove(id);
	}
	/// <summary>
	///  Is Valid
	/// </summary>
	/// <returns></returns>
	public bool IsValid()
	{
		// False while a sync coroutine is pending or before any successful load or sync.
		if (m_coroutineSync == null && m_bValid)
		{
			return true;
		}
		return false;
	}
	public void RequestSync(IDictionary res = null)
	{
		// A second call overwrites the stored handle without stopping the first coroutine. res is
		// handed on to CoroutineSync for overrides to use.
		m_coroutineSync = StartCoroutine(CoroutineSync(res));
	}
	public virtual IEnumerator CoroutineSync(IDictionary res)
	{
		yield return null;

		// Overrides must clear the handle and set m_bValid like this, or IsValid never becomes
		// true.
		m_coroutineSync = null;
		m_bValid = true;
	}

	//////////////////////////////////////////////////////
	//キャッシュからエンティティ情報の取り出し
	public virtual bool LoadCache(string filename)
	{
		// Clears before checking the file. On a missing file the cache is empty, the method
		// returns false, and m_bValid keeps its previous value.
		Clear();

		string filepath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

		TextReader file = new TextReader(filepath, filename);

		if (file.Exist())
		{
			AddFromJson(file.text);
			m_bValid = true;
			return true;
		}

		return false;
	}

    /// <summary>
    /// データ(json)をAddする
    /// </summary>
    /// <param name="text"></param>
    protected void AddFromJson(string text)
	{
		// For each row, SetEntity fills a new entity and Add stores it. AfterProc then runs once
		// after all rows.
		IList json = (IList)Json.Deserialize(text);
		int count = json.Count;
		for (int i = 0; i < count; i++)
		{
			Dictionary<string, object> dict = json[i] as Dictionary<string, object>;

			ENTITY entity = new ENTITY();

			SetEntity(entity, dict);

			Add(entity);

			// Each row dictionary is emptied after use, so a SetEntity override must copy values
			// out and not keep the dictionary.
			dict.Clear(); dict = null;
		}
		// 最後に後作業があれば.
		AfterProc();

		json.Clear(); json = null;
	}

	/// <summary>
	///  セットエンティティ
	/// </summary>
	/// <param name="entity"></param>
	/// <param name="dict"></param>
	protected virtual void SetEntity(ENTITY entity, Dictionary<string, object> dict)
	{
		// The base version reads only id. Subclasses override it to fill their own fields.
		entity.id = dbUtil.GetString(dict, "id");
	}

	////////////////////////////////////////////////////////
	///
	public bool LoadMessagePack(string filename)
	{
		CacheReader file = new CacheReader();
		file.Initialize(filename, eLOAD_PATH.COMMON, true);

		if (file.Exist())
		{
			//既存データを削除
			Clear();

			// Clears only once the file exists, so a missing file keeps the current data and
			// returns false.
			AddFromMsgPack(file.GetAllBytes());

			file.Terminate();
			m_bValid = true;
			return true;
		}
		file.Terminate();

		return false;
	}

	protected void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
			
		// The base SetEntityFromRaw sets nothing. Tables using this path must override it to set
		// id at least, because Add keys the cache on id and a null key throws.
		ENTITY_RAW[] items = packer.Unpack<ENTITY_RAW[]>(bytes);

		int count = items.Length;

		for (int i = 0; i < count; i++)
		{
			ENTITY entity = new ENTITY();
			
			SetEntityFromRaw(entity, items[i]);

			Add(entity);
		}
		// 最後に後作業があれば.
		AfterProc();
	}

	protected virtual void SetEntityFromRaw(ENTITY entity, ENTITY_RAW raw)
	{
	}

	/// <summary>
	/// Hook that runs after every row of a load is added, used for example to sort the id lists.
	/// </summary>
	protected virtual void AfterProc()
	{
	}
}
/// <summary>
/// entityListData.cs
/// </summary>
public class entityListData
{
	//--------------------------------------------------------------
	//	functionArea

	protected virtual void SetListData(CacheReader file) {}
	/// <summary>
	/// Subclass hooks that read or write one record's fields. GetList and SetList wrap them with a
	/// leading count.
	/// </summary>
	protected virtual void WriteListData(CacheWriter file) {}

	//リストで取得する場合
	public static List<LIST_T> GetList<LIST_T>(CacheReader file) where LIST_T : entityListData, new()
	{
		List<LIST_T> list = new List<LIST_T>();
		list.Clear();

		// The stream format is an int count followed by that many records, matching SetList. A
		// count of 0 yields an empty list.
		int count = file.Int();

		for (int i=0; i<count; i++)
		{
			LIST_T data = new LIST_T();

			data.SetListData(file);
			list.Add(data);
		}
		return list;
	}

	//リストで取得する場合
	public static void SetList<LIST_T>(List<LIST_T> list, CacheWriter file) where LIST_T : entityListData
    {
		// Writes the count first, then each record in list order. WriteListData must write fields
		// in the same order that SetListData reads them.
		file.Int((int)list.Count);

		foreach (LIST_T data in list)
		{
			data.WriteListData(file);
		}
	}
}
/// <summary>
/// entityTerrain.cs
/// </summary>
public class entityTerrain {
	public string id;
	public byte priority;

	public void SetFromRaw(terrain_mast_raw raw)
	{
		this.id = raw.id;
		// priority is narrowed to a byte, so only values from 0 to 255 survive the cast unchanged.
		this.priority = (byte)raw.priority;
	}
}
