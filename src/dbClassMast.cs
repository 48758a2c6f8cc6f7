/*
 * Holds class master records in a dictionary keyed by their byte id, filled from a JSON or
 * MessagePack cache file and read through Is, Get and the dict property. Neither loader clears the
 * table. Add overwrites by id, so loading a second file replaces matching ids and keeps the rest.
 * Get never returns null: it falls back to the NONE record and then to a freshly built default.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// データベース ClassMast
/// </summary>
public class dbClassMast : SingletonMonoBehaviour<dbClassMast>
{
	const int version = 1;
	
	/// <summary>
	/// キャッシュ
	/// </summary>
	Dictionary<byte, entityClassMast> m_cache;

	public static eCLASS NoneID {
		get {
			return eCLASS.NONE;
		}
	}
	
	public Dictionary<byte, entityClassMast> dict {
		get {
			// Exposes the live dictionary, so callers can add or remove entries directly.
			return m_cache;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The table exists only after Awake has run, so loads and Add must come after it.
		m_cache = new Dictionary<byte, entityClassMast>();
	}
	
	public bool LoadCache(string filename)
	{
		string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_PATH_CACHE);
		TextReader tr	= new TextReader(fullpath, filename);
		if (tr.Exist())
		{
			AddFromJson(tr.text);
			return true;
		}
		return false;
	}
	
	void AddFromJson(string text)
	{
    	IList ary = Json.Deserialize( text ) as IList;
        int count = ary.Count;
        for ( int i = 0; i < count; ++i ) {
        	Dictionary<string, object> dict = ary[ i ] as Dictionary<string, object>;
        	entityClassMast entity	= new entityClassMast();
			// Missing fields default to id 0, rebirthCap 0, levelCap 1 and equipKind 0; when two
			// rows share an id, only the later one is kept.
			entity.id				= dbUtil.GetByte( dict, "id", (byte)0 );
			entity.requiredItemId	= dbUtil.GetString( dict, "requiredItemId", null );
			entity.rebirthCap		= dbUtil.GetByte( dict, "rebirthCap", (byte)0 );
			entity.levelCap			= dbUtil.GetByte( dict, "levelCap", (byte)1 );
			entity.equipKind		= dbUtil.GetInt( dict, "equipKind", 0 );
     		Add(entity);
		}
	}

	void AddFromMsgPack( byte[] bytes )
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		class_mast_raw[] entities = packer.Unpack< class_mast_raw[] >( bytes );
      	int count = entities.Length;
      	for ( int i = 0; i < count; ++i ) {
			entityClassMast entity	= new entityClassMast();
			entity.SetFromRaw( entities[ i ] );
     		Add(entity);
   		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.eLOAD_PATH_CACHE, true);

		if (cacheReader.Exist())
		{
			AddFromMsgPack( cacheReader.GetAllBytes() );
			cacheReader.Terminate();
			return true;
		}

		cacheReader.Terminate();

		return false;
	}
	
	/// <summary>
	/// データを追加します。
	/// </summary>
	public void Add( entityClassMast entity ) {
		m_cache[entity.id] = entity;
	}

	/// <summary>
	/// 該当データが存在するかを取得
	/// </summary>
	public bool Is(byte id)
	{
		if ( m_cache.ContainsKey( id ) ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// 該当データを取得
	/// </summary>
	public entityClassMast Get( eCLASS id )
	{
		entityClassMast entity;
		// If the requested class is absent but NONE is present, the NONE record is returned; if
		// both are absent, Identity builds a new default object on every call.
		if ( m_cache.TryGetValue( (byte)id, out entity )) {
			return entity;
		}
		if ( m_cache.TryGetValue( (byte)NoneID, out entity )) {
			return entity;
		}
		return entityClassMast.Identity;
	}
}
