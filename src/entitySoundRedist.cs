/// <summary>
/// entitySoundRedist.cs
/// </summary>
using MiniJSON;
using MsgPack;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One preload entry: a sound id grouped under an eSOUND_PRELOAD_KIND.
/// </summary>
public class entitySoundRedist : ObjectBase {
	public eSOUND_PRELOAD_KIND id;
	public string soundId;		// soundsのファイル名を指定
	public float volume;

	public void SetFromRaw(cacheSoundRegist_raw raw)
	{
		// The raw id is text. int.Parse throws FormatException on non-numeric text, and the number
		// is cast to the enum without a range check.
		id = (eSOUND_PRELOAD_KIND)(int.Parse(raw.id));
		soundId = raw.soundId;
		volume = 1.0f;	// 仕様にはないが使ってもらう.
	}
}
/// <summary>
///  dbSoundRegist.cs
/// </summary>
public class dbSoundRegist : SingletonMonoBehaviour<dbSoundRegist> {
	//////////////////////////////////////////////////////////
	//
	// キャッシュされた全アイテム一覧
	//
	//////////////////////////////////////////////////////////
	private Dictionary<eSOUND_PRELOAD_KIND, List<entitySoundRedist>> m_cache = new Dictionary<eSOUND_PRELOAD_KIND, List<entitySoundRedist>>();

	// 初期化が行われたか?
	public bool isInitialized	{ get; private set; }

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	/// <summary>
	/// Groups entries by kind, creating the list the first time a kind appears. Duplicates are kept
	/// in insertion order.
	/// </summary>
	public void Add(entitySoundRedist entity)
	{
		if (!m_cache.ContainsKey(entity.id))
		{
			List<entitySoundRedist> list = new List<entitySoundRedist>();
			m_cache.Add(entity.id, list);
		}
		m_cache[entity.id].Add(entity);
	}

	//データ(json)をAddする
	private void AddFromJson(string text)
	{
		IList json = (IList)MiniJSON.Json.Deserialize(text);

		int count = json.Count;

		for (int i = 0; i < count; i++)
		{
			Dictionary<string, object> dict = json[i] as Dictionary<string, object>;

			entitySoundRedist entity = new entitySoundRedist();
			
			// JSON stores the id as a number, so a missing id puts the entry under kind 0.
			entity.id		= (eSOUND_PRELOAD_KIND)dbUtil.GetInt(dict, "id", 0);
			entity.soundId	= dbUtil.GetString(dict, "soundId", string.Empty);
			entity.volume	= dbUtil.GetFloat(dict, "volume", 1f);

			Add(entity);
		}
	}

	//////////////////////////////////////////////////////
	//キャッシュからエンティティ情報の取り出し
	public bool LoadCache(string filename)
	{
		// Clears before checking the file, so a missing file empties the table and returns false.
		Clear();

		string filepath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

		TextReader file = new TextReader(filepath, filename);

		if (file.Exist())
		{
			AddFromJson(file.text);

			isInitialized	= true;
			return true;
		}

		return false;
	}

	////////////////////////////////////////////////////////
	private void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
			
		cacheSoundRegist_raw[] items = packer.Unpack<cacheSoundRegist_raw[]>(bytes);

		int count = items.Length;

		for (int i = 0; i < count; i++)
		{
			entitySoundRedist entity= new entitySoundRedist();
			
			entity.SetFromRaw(items[i]);

			Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader file = new CacheReader();
		file.Initialize(filename, eLOAD_PATH.COMMON, true);

		if (file.Exist())
		{
			//既存データを削除
			Clear();

			// Clears only once the file is found, so a missing file keeps the previous groups.
			AddFromMsgPack(file.GetAllBytes());

			file.Terminate();

			isInitialized	= true;
			return true;
		}
		file.Terminate();

		return false;
	}
	//--------------------------------------------------------------
	//	getArea

	//////////////////////////////////////////////////
	//idからエンティティの取得
	public List<entitySoundRedist> Get(eSOUND_PRELOAD_KIND id)
	{
		List<entitySoundRedist> entity;
		// Returns the live list, so changes made by callers change the cache. Returns null when no
		// entry has that kind.
		if (m_cache.ContainsKey(id)) {
			entity = m_cache[id];
		}
		else {
			entity = null;
		}
		return entity;
	}
}
