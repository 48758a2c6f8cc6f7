/*
 * Picks the graphics settings row for the current device model from a hardware master table. The
 * table is read as JSON through LoadCache, matched against a model name the caller passes, or as
 * MessagePack through LoadMessagePack, matched against SystemUtil.getHardwareString(). The chosen
 * values sit in one entityHardWare struct. When no row matches, every setting becomes -1 except
 * hangupTime, which falls back to DEFAULT_HANGUP_TIME.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using MsgPack;

/// <summary>
/// A value type, so Get hands out a copy; changes to that copy do not reach the cache.
/// </summary>
public struct entityHardWare
{
	public int initGraphicsLevel;
	public int SSAO;
	public int shadow;
	public int objShadow;
	public int charaShadow;
	public int seaBump;
	public int seaShoal;
	public int seaRim;
	public int cloudCount;
	public int terrainObjDensity;
	public float shadowBias;
	public int hangupTime;
	

	/// <summary>
	/// Copies every field, storing the raw graphicsLevel in initGraphicsLevel.
	/// </summary>
	public void SetFromRaw( hardware_mast_raw raw )
	{
		this.SSAO = (int)raw.SSAO;
		this.shadow = (int)raw.shadow;
		this.objShadow = (int)raw.objShadow;
		this.charaShadow = (int)raw.charaShadow;
		this.seaBump = (int)raw.seaBump;
		this.seaShoal = (int)raw.seaShoal;
		this.seaRim = (int)raw.seaRim;
		this.cloudCount = (int)raw.cloudCount;
		this.terrainObjDensity = (int)raw.terrainObjDensity;
		this.shadowBias = (float)raw.shadowBias;
		this.initGraphicsLevel = (int)raw.graphicsLevel;
		this.hangupTime = (int)raw.hangupTime;
	}
}

public class dbHardWare : SingletonMonoBehaviour<dbHardWare>
{
	/// <summary>
	/// Used when a JSON row has no hangupTime, and when no row matches the device.
	/// </summary>
	public const int DEFAULT_HANGUP_TIME = 90;
	
	/// <summary>
	/// Holds all zeros until a load runs.
	/// </summary>
	private entityHardWare m_dataCache;

	public dbHardWare()
	{
	}
	
	protected override void Awake()
	{
		base.Awake();
	}

	public entityHardWare Get()
	{
		return m_dataCache;
	}

	/// <summary>
	/// The first row whose deviceName equals the model name wins. Missing keys take per-field
	/// defaults, for example seaBump 2, terrainObjDensity 10 and shadowBias 0.5.
	/// </summary>
	private void ScanFromJson( string text, string myDeviceModelName )
	{
		IList infoList = Json.Deserialize( text ) as IList;

		int i;
		int max = infoList.Count;
		for( i=0; i<max; ++i )
		{
			Dictionary<string, object> unit = infoList[i] as Dictionary<string, object>;

			string deviceName = dbUtil.GetString( unit, "deviceName", null );
			if( deviceName == myDeviceModelName ) {
				m_dataCache.initGraphicsLevel = dbUtil.GetInt( unit, "graphicsLevel", 0 );
				m_dataCache.SSAO = dbUtil.GetInt( unit, "SSAO", 1 );
				m_dataCache.shadow = dbUtil.GetInt( unit, "shadow", 1 );
				m_dataCache.objShadow = dbUtil.GetInt( unit, "objShadow", 0 );
				m_dataCache.charaShadow = dbUtil.GetInt( unit, "charaShadow", 0 );
				m_dataCache.seaBump = dbUtil.GetInt( unit, "seaBump", 2 );
				m_dataCache.seaShoal = dbUtil.GetInt( unit, "seaShoal", 1 );
				m_dataCache.seaRim = dbUtil.GetInt( unit, "seaRim", 1 );
				m_dataCache.cloudCount = dbUtil.GetInt( unit, "cloudCount", 2 );
				m_dataCache.terrainObjDensity = dbUtil.GetInt( unit, "terrainObjDensity", 10 );
				m_dataCache.shadowBias = dbUtil.GetFloat( unit, "shadowBias", 0.5f );
				m_dataCache.hangupTime = dbUtil.GetInt( unit, "hangupTime", dbHardWare.DEFAULT_HANGUP_TIME );
				return;
			}
		}

		// No row matched, so -1 marks each setting as unset.
		m_dataCache.initGraphicsLevel = -1;
		m_dataCache.SSAO = -1;
		m_dataCache.shadow = -1;
		m_dataCache.objShadow = -1;
		m_dataCache.charaShadow = -1;
		m_dataCache.seaBump = -1;
		m_dataCache.seaShoal = -1;
		m_dataCache.seaRim = -1;
		m_dataCache.cloudCount = -1;
		m_dataCache.terrainObjDensity = -1;
		m_dataCache.shadowBias = -1f;
		m_dataCache.hangupTime = dbHardWare.DEFAULT_HANGUP_TIME;
	}

	/** JSON版 */
	public bool LoadCache( string filename, string myDeviceModelName )
	{
		// Returns true whenever the file exists, even if no row matched; callers must check for
		// the -1 values.
		string fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.COMMON, false );
		TextReader reader = new TextReader( fullpath, filename );
		if( reader.Exist() ) {
			ScanFromJson( reader.text, myDeviceModelName );
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Each row is copied into the cache before its deviceName is compared, so on a match the cache
	/// already holds that row. Rows that do not match overwrite one another. With no match or an
	/// empty array, the -1 reset below runs.
	/// </summary>
	private void AddFromMsgPack( byte[] bytes )
	{
		string deviceModelName = SystemUtil.getHardwareString();
		ObjectPacker packer = new ObjectPacker();
		hardware_mast_raw[] infos = packer.Unpack<hardware_mast_raw[]>( bytes );

		int i;
		int max = infos.Length;
		for( i=0; i<max; ++i )
		{
			m_dataCache.SetFromRaw( infos[i] );

			if( infos[i].deviceName == deviceModelName ) {
				return;
			}
		}

		// 検索できなかった場合
		m_dataCache.initGraphicsLevel = -1;
		m_dataCache.SSAO = -1;
		m_dataCache.shadow = -1;
		m_dataCache.objShadow = -1;
		m_dataCache.charaShadow = -1;
		m_dataCache.seaBump = -1;
		m_dataCache.seaShoal = -1;
		m_dataCache.seaRim = -1;
		m_dataCache.cloudCount = -1;
		m_dataCache.terrainObjDensity = -1;
		m_dataCache.shadowBias = -1f;
		m_dataCache.hangupTime = dbHardWare.DEFAULT_HANGUP_TIME;
	}

	/** MsgPack版 */
	public bool LoadMessagePack( string filename )
	{
		// Terminate runs on both paths; a missing file leaves the cache unchanged.
		CacheReader reader = new CacheReader();
		reader.Initialize( filename, eLOAD_PATH.COMMON, true );
		if( reader.Exist() )
		{
			AddFromMsgPack( reader.GetAllBytes() );
			reader.Terminate();
			return true;
		}
		reader.Terminate();
		return false;
	}
}
