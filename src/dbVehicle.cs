/*
 * Holds vehicle entries keyed by id, loaded from a JSON text cache or a MessagePack cache file,
 * and exposes the live dictionary through m_dict. Both loaders build entityVehicle objects and
 * route them through Add, which keeps the first entry per id. isInitialized turns true only after
 * a load finds its file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using MsgPack;
using UnityEngine;

public class dbVehicle : SingletonMonoBehaviour<dbVehicle>
{
	public static readonly string defaultVehicleId = "none";
	public static readonly string walkVehicleId = "VC000000";

	/// <summary>
	/// This is a case-sensitive exact match against walkVehicleId, so null or defaultVehicleId
	/// gives false.
	/// </summary>
	public bool IsWalk(string id)
	{
		return string.Equals(dbVehicle.walkVehicleId, id);
	}

	private Dictionary<string, entityVehicle> m_cache = new Dictionary<string, entityVehicle>();
    /// <summary>
    /// Returns the cache itself, not a copy, so callers see later loads and Clear.
    /// </summary>
    public Dictionary<string, entityVehicle> m_dict { get { return m_cache; } }

    #region property
    public bool isInitialized { get; private set; }
    #endregion


	public void Clear() {
		this.m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();

		this.Clear();
		this.isInitialized = false;
	}

	public void Add(entityVehicle entity)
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

			entityVehicle entity = new entityVehicle();

			entity.id				= dbUtil.GetString( dict, "id",				null );
			entity.transport		= (eTRANSPORT)dbUtil.GetInt(dict,"transport",0);
			entity.labelMsgId		= dbUtil.GetString( dict, "labelMsgId",		null );
			entity.vehicleImage		= dbUtil.GetString(dict,"vehicleImage", null);
			// Missing fields take these fallbacks: speed 1, accelTime 0 and a rotation of 360
			// degrees per second.
			entity.speed			= dbUtil.GetFloat( dict, "speed", 			1.0f );
			entity.accelTime		= dbUtil.GetFloat( dict, "accelTime",		0f );
			entity.rotDegPerSec		= dbUtil.GetFloat( dict, "rotDegPerSec",	360f );

			float valF;
			// Each camera offset axis defaults to 1 separately, so a row with only cameraOffsetY
			// of 2 gives (1, 2, 1).
			valF = dbUtil.GetFloat(dict, "cameraOffsetX", 1f);
			entity.cameraOffset.x = valF;

			valF = dbUtil.GetFloat(dict, "cameraOffsetY", 1f);
			entity.cameraOffset.y = valF;

			valF = dbUtil.GetFloat(dict, "cameraOffsetZ", 1f);
			entity.cameraOffset.z = valF;

			entity.encountOffset =	dbUtil.GetFloat( dict, "encountOffset",	1f );
			// The JSON key is bg, and its value is stored as bgId.
			entity.bgId =			dbUtil.GetString( dict, "bg",				null );
			entity.bgmSoundId =		dbUtil.GetString(dict,"bgmSoundId",			null);

			Add(entity);
		}
	}

	public bool LoadCache(string filename)
	{
		// The cache is cleared before the file check, so a missing JSON file empties it while
		// isInitialized keeps its prior value.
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

		cacheVehicle_raw[] array = packer.Unpack<cacheVehicle_raw[]>(bytes);

		for (int i = 0, i_max = array.Length; i < i_max; ++i)
		{
			entityVehicle entity = new entityVehicle();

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
			// Clearing only once the file exists keeps the previous entries when the MessagePack
			// file is missing.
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

	public entityVehicle Get(string id)
	{
		return id != null && m_cache.ContainsKey(id) ? m_cache[id] : null;
	}
}
