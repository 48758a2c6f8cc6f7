/// <summary>
///  entityObjScale.cs
/// </summary>
using MsgPack;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Holds entityObjScale records in memory, keyed by their id, as a scene singleton. They can be
/// filled from JSON cache text through LoadCache or from MessagePack bytes through LoadMessagePack,
/// and are read back through Get.
/// </summary>
public class dbObjScale : SingletonMonoBehaviour<dbObjScale> {
	//--------------------------------------------------------------
	//	memberArea

	//////////////////////////////////////////////////////////
	//
	// キャッシュされた全アイテム一覧
	//
	//////////////////////////////////////////////////////////
	private Dictionary<string, entityObjScale> m_cache = new Dictionary<string, entityObjScale>();

	//--------------------------------------------------------------
	//	functionArea

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	public void Add(entityObjScale entity)
	{
		// The first entity stored for an id wins, and later entities with the same id are dropped
		// without notice. A null id makes the Dictionary lookup throw ArgumentNullException.
		if (!m_cache.ContainsKey(entity.id)) {
			m_cache.Add(entity.id, entity);
		}
	}

	public entityObjScale Get(string id)
	{
		// Returns null for an unknown id, so callers must check the result before using it.
		if (m_cache.ContainsKey(id)) {
			return m_cache[id];
		}
		else {
			return null;
		}
	}

	//データ(json)をAddする
	private void AddFromJson(string text)
	{
		// Expects the text to be a top-level JSON array of objects. Any other root makes this cast
		// throw.
		IList json = (IList)MiniJSON.Json.Deserialize(text);

		int count = json.Count;

		for (int i = 0; i < count; i++)
		{
			Dictionary<string, object> dict = json[i] as Dictionary<string, object>;

			entityObjScale entity = new entityObjScale();

			entity.id = dbUtil.GetString(dict, "id" );
			entity.type = (int)dbUtil.GetInt(dict, "type" );
			entity.disCutin = (float)dbUtil.GetFloat(dict, "disCutin" );
			// Only the two cutoff distances get 1000 as the third (fallback) argument. Every other
			// distance is read with no fallback given.
			entity.disCutoff = (float)dbUtil.GetFloat(dict, "disCutoff", 1000.0f );
			entity.disCutinH = (float)dbUtil.GetFloat(dict, "disCutinH" );
			entity.disCutoffH = (float)dbUtil.GetFloat(dict, "disCutoffH", 1000.0f );
			entity.disMin = (float)dbUtil.GetFloat(dict, "disMin" );
			entity.disMax = (float)dbUtil.GetFloat(dict, "disMax" );
			entity.disMinH = (float)dbUtil.GetFloat(dict, "disMinH" );
			entity.disMaxH = (float)dbUtil.GetFloat(dict, "disMaxH" );
			entity.anglePitch = (float)dbUtil.GetFloat(dict, "anglePitch" );
			entity.angleDisMin = (float)dbUtil.GetFloat(dict, "angleDisMin" );
			entity.angleDisMax = (float)dbUtil.GetFloat(dict, "angleDisMax" );
			entity.zoffsetMin = (float)dbUtil.GetFloat(dict, "zoffsetMin" );
			entity.zoffsetMax = (float)dbUtil.GetFloat(dict, "zoffsetMax" );

			Add(entity);
		}
	}

	//////////////////////////////////////////////////////
	//キャッシュからエンティティ情報の取り出し
	public bool LoadCache(string filename)
	{
		// Unlike LoadMessagePack, this path never calls Clear, so entries from earlier loads stay.
		// Because Add keeps the first entity per id, ids that were already loaded keep their old
		// values.
		string filepath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

		TextReader file = new TextReader(filepath, filename);

		if (file.Exist())
		{
			AddFromJson(file.text);

			return true;
		}

		return false;
	}

	////////////////////////////////////////////////////////
	private void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
			
		// Each unpacked row is turned into an entity by entityObjScale.SetFromRaw and then goes
		// through the same keep-first Add as the JSON path.
		obj_scale_mast_raw[] items = packer.Unpack<obj_scale_mast_raw[]>(bytes);

		int count = items.Length;

		for (int i = 0; i < count; i++)
		{
			entityObjScale entity= new entityObjScale();
			
			entity.SetFromRaw(items[i]);

			Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader file = new CacheReader();
		// The old data is cleared only after the file is found, so a missing file leaves the
		// previous contents in place and returns false. Terminate is called on both branches.
		file.Initialize(filename, eLOAD_PATH.COMMON, true);

		if (file.Exist())
		{
			//既存データを削除
			Clear();

			AddFromMsgPack(file.GetAllBytes());

			file.Terminate();
			return true;
		}
		file.Terminate();

		return false;
	}
}
