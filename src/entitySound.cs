/// <summary>
/// entitySound.cs
/// </summary>
using MsgPack;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One sound file's settings. dbSound stores it under its filename.
/// </summary>
public class entitySound : ObjectBase {
	// id: sounds/の後を指定
	public string filename;
	public eSOUNDKIND kind;
	public eSOUNDLOADTYPE loadType;
	public float volume;
	/// <summary>
	/// Non-zero means true. IsIncludeApp turns this into a bool.
	/// </summary>
	public int includeApp;

	public void SetFromRaw(cacheSound_raw raw)
	{
		filename = raw.filename;
		// The raw numbers are cast to the enums without a range check, so undefined values pass
		// through as they are.
		kind = (eSOUNDKIND)raw.kind;
		loadType = (eSOUNDLOADTYPE)raw.loadType;
		volume = raw.volume;
		includeApp = (int)raw.includeApp;
	}

	public bool IsIncludeApp()
	{
		return (includeApp == 0) ? false : true;
	}
}
/// <summary>
///  dbSound.cs
/// </summary>
public class dbSound : SingletonMonoBehaviour<dbSound> {
	//////////////////////////////////////////////////////////
	//
	// キャッシュされた全アイテム一覧
	//
	//////////////////////////////////////////////////////////
	private Dictionary<string, entitySound> m_cache = new Dictionary<string, entitySound>();
	/// <summary>
	/// Exposes the live dictionary, so changes made by callers go straight into the cache.
	/// </summary>
	public Dictionary<string, entitySound> m_dict { get { return m_cache; } }
	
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
		// Stays false until a load finds its file. A later load that fails does not set it back to
		// false.
		isInitialized	= false;
	}

	public void Add(entitySound entity)
	{
		// Keyed by filename, and the first entry for a name wins. JSON rows with no filename all
		// share the key "", so only the first of them is kept.
		if (!m_cache.ContainsKey(entity.filename)) {
			m_cache.Add(entity.filename, entity);
		}
	}

	//データ(json)をAddする
	private void AddFromJson(string text)
	{
		IList json = (IList)MiniJSON.Json.Deserialize(text);

		int count = json.Count;

		for (int i = 0; i < count; i++)
		{
			Dictionary<string, object> dict = json[i] as Dictionary<string, object>;

			entitySound entity = new entitySound();
			
			// Fallbacks: filename "", kind 0, loadType 0, volume 1 and includeApp 0.
			entity.filename	= dbUtil.GetString(dict, "filename", string.Empty);
			entity.kind		= (eSOUNDKIND)dbUtil.GetInt(dict, "kind", 0);
			entity.loadType	= (eSOUNDLOADTYPE)dbUtil.GetInt(dict, "loadType", 0);
			entity.volume	= dbUtil.GetFloat(dict, "volume", 1f);
			entity.includeApp	= dbUtil.GetInt(dict, "includeApp", 0);

			Add(entity);
		}
	}

	//////////////////////////////////////////////////////
	//キャッシュからエンティティ情報の取り出し
	public bool LoadCache(string filename)
	{
		// Clears before checking the file, so a missing file empties the table while isInitialized
		// keeps any earlier true value.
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
	private void AddFromMsgPack( byte[] bytes )
	{
		ObjectPacker packer = new ObjectPacker();
			
		cacheSound_raw[] items = packer.Unpack<cacheSound_raw[]>(bytes);

		int count = items.Length;

		for (int i = 0; i < count; i++)
		{
			entitySound entity= new entitySound();
			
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

			// This path clears only once the file is found, so a missing file keeps the previous
			// entries.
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
	public entitySound Get(string filename)
	{
		entitySound entity;
		// Returns null for an unknown filename.
		if (m_cache.ContainsKey(filename)) {
			entity = m_cache[filename];
		}
		else {
			entity = null;
		}
		return entity;
	}
}
