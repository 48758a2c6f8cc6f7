/*
 * Holds terrain entries keyed by id, filled from a JSON text cache or a MessagePack cache file;
 * both loaders build entityTerrain objects and route them through Add. isInitialized becomes true
 * only after a load finds its file. Get and IsLod query the filled dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using MsgPack;

public class dbTerrain : SingletonMonoBehaviour<dbTerrain>
{
	private Dictionary<string, entityTerrain> m_cache = new Dictionary<string, entityTerrain>();

	#region property
	public bool isInitialized { get; private set; }
	#endregion

	public void Clear()
	{
		this.m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();

		this.Clear();
		this.isInitialized = false;
	}

	/// <summary>
	/// A later entity whose id is already present is dropped, so the first one read wins.
	/// </summary>
	public void Add(entityTerrain entity)
	{
		if (this.m_cache.ContainsKey(entity.id) == false)
		{
			this.m_cache.Add(entity.id, entity);
		}
	}

	private void AddFromJson(string text)
	{
		var array = Json.Deserialize(text) as IList;

		for (int i = 0, i_max = array.Count; i < i_max; ++i)
		{
			var dict = array[i] as Dictionary<string, System.Object>;

			entityTerrain entity = new entityTerrain();

			// A missing or empty id becomes string.Empty, and priority falls back to 0 when it is
			// absent or not a number in 0..255.
			entity.id = dbUtil.GetString(dict, "id", string.Empty);
			entity.priority = dbUtil.GetByte(dict, "priority", 0);

			Add(entity);
		}
	}

	public bool LoadCache(string filename)
	{
		this.Clear();

		// キャッシュFullPath.
		var cacheFullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);
		// キャッシュロード.
		TextReader fr = new TextReader(cacheFullpath, filename);

		if (fr.Exist() == true)
		{
			AddFromJson(fr.text);

			// データがセットされたのでやっと初期化完了.
			this.isInitialized = true;

			return true;
		}

		// データセットできなかった.
		return false;
	}

	private void AddFromMsgPack(byte[] bytes)
	{
		var packer = new ObjectPacker();

		terrain_mast_raw[] array = packer.Unpack<terrain_mast_raw[]>(bytes);

		for (int i = 0, i_max = array.Length; i < i_max; ++i)
		{
			entityTerrain entity = new entityTerrain();

			entity.SetFromRaw(array[i]);

			Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.COMMON, true);
		if (reader.Exist() == true)
		{
			// Clearing only once the file exists keeps the previous data when the MessagePack file
			// is missing.
			this.Clear();

			AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();

			// データがセットされたのでやっと初期化完了.
			this.isInitialized = true;

			return true;
		}

		// データセットできなかった.
		reader.Terminate();

		return false;
	}

	public entityTerrain Get(string id)
	{
		return id != null && m_cache.ContainsKey( id ) ? m_cache[ id ] : null ;
	}

	public bool IsLod( string terrainName )
	{
		return IsLod( Get( terrainName ) );
	}

	/// <summary>
	/// True whenever an entry exists; for example, an unknown terrain name makes Get return null
	/// and so gives false.
	/// </summary>
	public bool IsLod( entityTerrain entity )
	{
		return ( entity != null ) ? true : false ;
	}
}
