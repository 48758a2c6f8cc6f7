/*
 * Holds a table of named settings, each row carrying an int, a float and a string, loaded from a
 * JSON text cache or a MessagePack cache file. Either loader fills the dictionary, marks the table
 * valid and then refreshes the three public timeout fields from their named rows, keeping Awake's
 * defaults for rows that are absent. GetInt, GetFloat and GetString return the matching column of
 * a row or a fallback, and return the fallback for every id until a load has run.
 */
using System.Collections.Generic;
using System.Collections;
using MiniJSON;
using MsgPack;

/// <summary>
/// VariableMast エンティティ.
/// </summary>
public class entityVariableMast
{
	public int i;
	public float f;
	public string s;

	public entityVariableMast()
	{
	}

	public void SetFromRaw(variable_mast_raw raw)
	{
		this.i = (int)raw.i;
		this.f = raw.f;
		this.s = raw.s;
	}
}

/// <summary>
/// VariableMast データベース.
/// </summary>
public class dbVariableMast : SingletonMonoBehaviour<dbVariableMast>
{
	// VariableMast　id,val キャッシュ
	private Dictionary<string, entityVariableMast> m_cache;
	// 正常データか.
	private bool m_valid;

	/// <summary>
	/// Defaults are set in Awake; each load replaces them from the rows COMM_TIMEOUT_SECONDS,
	/// COMM_TIMEOUT_RETRY and MAINTENANCE_SYNC_INTERVAL when those rows are present.
	/// </summary>
	public float comm_timeout_seconds;
	public int comm_timeout_retry;
	public int maintenance_sync_interval;

	public void Clear()
	{
		this.m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();

		this.m_cache = new Dictionary<string, entityVariableMast>();
		this.m_valid = false;

		this.comm_timeout_seconds = 30.0f;
		this.comm_timeout_retry = 1;
		this.maintenance_sync_interval = 600;
	}

	private void Add(string id, entityVariableMast entity)
	{
		// Ids must be unique, because Dictionary.Add throws on a repeat, unlike the Add of the
		// other tables, which skips duplicates.
		this.m_cache.Add(id, entity);
	}

	public bool IsValid()
	{
		return this.m_valid;
	}

	/// <summary>
	/// キャッシュにロードされているデータから生成するバージョン.
	/// </summary>
	public bool LoadCache(string filename)
	{
		// Reset first so that lookups return fallbacks if the file turns out to be missing.
		this.m_valid = false;

		this.Clear();

		// キャッシュFullPath.
		var cacheFullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);
		// キャッシュロード.
		TextReader fr = new TextReader(cacheFullpath, filename);

		if (fr.Exist() == true)
		{
			AddFromJson(fr.text);

			return true;
		}

		// データセットできなかった.
		return false;
	}

	private void AddFromJson(string text)
	{
		string id;

		IList rows = (IList)Json.Deserialize(text);

		foreach (IDictionary dict in rows)
		{
			entityVariableMast entity = new entityVariableMast();

			id			= dbUtil.GetString(dict, "id", null);
			entity.i	= dbUtil.GetInt(dict, "i", 0);
			entity.f	= dbUtil.GetFloat(dict, "f", 0.0f);
			entity.s	= dbUtil.GetString(dict, "s", null);

			Add(id, entity);
		}

		m_valid = true;
		// Each current value is its own fallback; for example, with no COMM_TIMEOUT_SECONDS row it
		// stays 30.
		this.comm_timeout_seconds = GetFloat("COMM_TIMEOUT_SECONDS", this.comm_timeout_seconds);
		this.comm_timeout_retry = GetInt("COMM_TIMEOUT_RETRY", this.comm_timeout_retry);
		this.maintenance_sync_interval = GetInt("MAINTENANCE_SYNC_INTERVAL", this.maintenance_sync_interval);
	}

	private void AddFromMsgPack(byte[] bytes)
	{
		var packer = new ObjectPacker();

		variable_mast_raw[] raws = packer.Unpack<variable_mast_raw[]>(bytes);

		for (int i = 0, i_max = raws.Length; i < i_max; ++i)
		{
			entityVariableMast entity = new entityVariableMast();

			entity.SetFromRaw(raws[i]);

			Add(raws[i].id, entity);
		}

		m_valid = true;
		this.comm_timeout_seconds = GetFloat("COMM_TIMEOUT_SECONDS", this.comm_timeout_seconds);
		this.comm_timeout_retry = GetInt("COMM_TIMEOUT_RETRY", this.comm_timeout_retry);
		this.maintenance_sync_interval = GetInt("MAINTENANCE_SYNC_INTERVAL", this.maintenance_sync_interval);
	}

	/// <summary>
	/// MessagePackキャッシュファイルからロードして設定.
	/// </summary>
	public bool LoadMessagePack(string filename)
	{
		CacheReader reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.COMMON, true);
		if (reader.Exist() == true)
		{
			this.Clear();

			AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();

			return true;
		}

		reader.Terminate();

		return false;
	}

	private entityVariableMast Get(string id)
	{
		entityVariableMast ret = null;
		// An empty, null or unknown id and an invalid table all leave ret null, which the typed
		// getters turn into their fallback.
		if (m_valid == true)
		{
			if (string.IsNullOrEmpty(id))
			{
			}
			else if (m_cache.TryGetValue(id, out ret) == false)
			{
			}
		}
		return ret;
	}

	public int GetInt(string id, int initial = 0)
	{
		int ret = initial;
		entityVariableMast entity = Get(id);
		if (entity != null)
		{
			// An existing row wins even if its i column is 0; initial applies only when the row is
			// missing.
			ret = entity.i;
		}
		return ret;
	}
	public float GetFloat(string id, float initial = 0)
	{
		float ret = initial;
		entityVariableMast entity = Get(id);
		if (entity != null)
		{
			ret = entity.f;
		}
		return ret;
	}
	public string GetString(string id)
	{
		string ret = null;
		entityVariableMast entity = Get(id);
		if (entity != null)
		{
			ret = entity.s;
		}
		return ret;
	}
}
