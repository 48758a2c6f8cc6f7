/*
 * Keeps food master records keyed by id, loaded from a JSON text file or a MessagePack file into
 * entityFoodMaster objects through Add, where a duplicate id overwrites. LoadCache clears the
 * cache before it checks for the file. LoadMessagePack clears it only once the file is found. Get
 * falls back to the NoneID record for ids it does not know.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using MsgPack;


public class entityFoodMaster
{
	public string id;         //食材ID
	/// <summary>
	/// Two slots, filled from effective1 and effective2.
	/// </summary>
	public string[] effective = new string[2];  //効力
	public string triggerMsgId; //発動条件メッセージID
	public string invokeMsgId;  //発動メッセージID

	public entityFoodMaster()
	{

	}

	public void SetFromRaw(food_mast_raw raw)
	{
		id = raw.id;
		effective[0] = raw.effective1;
		effective[1] = raw.effective2;
		this.triggerMsgId = raw.triggerMsgId;
		this.invokeMsgId  = raw.invokeMsgId;
	}
}

public class dbFoodMaster : SingletonMonoBehaviour<dbFoodMaster>
{
	const int version = 1;
	public static string NoneID = "ITMF0000";
	private Dictionary<string, bool> m_lock = new Dictionary<string, bool>();
	private Dictionary<string, entityFoodMaster> m_cache = new Dictionary<string, entityFoodMaster>();
	public Dictionary<string, entityFoodMaster> dict { get { return m_cache; } }

	public void Clear()
	{
		m_lock.Clear();
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	public bool Is(string id)
	{
		if (m_cache.ContainsKey(id))
			return true;
		return false;
	}

	public void Add(entityFoodMaster entity)
	{
		m_cache[entity.id] = entity;
	}

	public entityFoodMaster Get(string id)
	{
		// An unknown id returns the NoneID placeholder, so that record must be loaded; otherwise
		// the indexer throws KeyNotFoundException.
		if (this.m_cache.ContainsKey(id))
			return this.m_cache[id];
		return this.m_cache[NoneID];
	}
	public bool IsExists(string id)
	{
		return m_cache.ContainsKey(id);
	}

	public void Del(string id)
	{
		if (m_cache.ContainsKey(id))
		{
			m_cache.Remove(id);
		}
	}

	private void AddFromJson(string text)
	{
		//ルートをリスト型にキャストする
		IList rootList = Json.Deserialize(text) as IList;

		//リストのカウント分ループ
		int count = rootList.Count;
		for (int i = 0; i < count; ++i)
		{
			//Jsonから任意のクラスへの変換
			Dictionary<string, object> item = rootList[i] as Dictionary<string, object>;
			entityFoodMaster entity = new entityFoodMaster();

			entity.id = dbUtil.GetString(item, "id");
			entity.effective[0] = dbUtil.GetString(item, "effective1");
			entity.effective[1] = dbUtil.GetString(item, "effective2");
			// When the message ids are absent they are stored as empty strings, not null.
			entity.triggerMsgId = dbUtil.GetString(item, "triggerMsgId", string.Empty);
			entity.invokeMsgId = dbUtil.GetString(item, "invokeMsgId",  string.Empty);

			this.Add(entity);
		}
	}

	public bool LoadCache(string filename)
	{
		// Clearing happens before the existence check, so a false return leaves the cache empty,
		// unlike LoadMessagePack.
		this.Clear();
		string loadpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.PERMANENT, false);
		var cache = new TextReader(loadpath, filename);
		if (cache.Exist())
		{
			AddFromJson(cache.text);
			return true;
		}
		return false;
	}

	private void AddFromMsgPack(byte[] bytes)
	{
		var msgpack = new ObjectPacker();
		var unpacked = msgpack.Unpack<food_mast_raw[]>(bytes);

		for(int i = 0, imax = unpacked.Length; i < imax; i++)
		{
			var entity = new entityFoodMaster();
			entity.SetFromRaw(unpacked[i]);
			this.Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		var cache = new CacheReader();
		cache.Initialize(filename, eLOAD_PATH.PERMANENT, true);
		if(cache.Exist())
		{
			// Here a missing file keeps the previous entries, because Clear runs only after Exist
			// succeeds.
			this.Clear();
			AddFromMsgPack(cache.GetAllBytes());
			cache.Terminate();
			return true;
		}
		cache.Terminate();
		return false;
	}
}
