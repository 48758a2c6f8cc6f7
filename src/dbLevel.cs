/*
 * Builds per-class level tables from a level master list, read as JSON or MessagePack, and answers
 * lookups by experience or by level number. Rows are appended to one list per eCLASS in file
 * order. While loading, each row's next is set to the point of the row read right after it
 * anywhere in the file, and the last row keeps next 0. Lookups for a class with no rows fall back
 * to BEGINNER.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using MsgPack;

/// <summary>
/// next holds the point value of the following row in the source file, or 0 for the last row.
/// </summary>
public class entityLevel : ObjectBase
{
	public eCLASS classid;
	public int rebirth = 0;
	public int level = 0;
	public int point = 0;
	public int str = 0;
	public int agi = 0;
	public int vit = 0;
	public int dex = 0;
	public int maxhp = 0;
	public int maxmp = 0;
    public int matk = 0;
    public int mheal = 0;
    public int luck = 0;
	public int next = 0;

	public entityLevel()
	{
	}

	/// <summary>
	/// rebirth and maxmp are not read here and stay 0; next is filled in by the loader.
	/// </summary>
	public void SetFromRaw( level_mast_raw raw )
	{
		this.classid = (eCLASS)(int)raw.classId;
		this.level = (int)raw.level;
		this.point = (int)raw.point;
		this.str = (int)raw.str;
		this.agi = (int)raw.agi;
		this.vit = (int)raw.vit;
		this.dex = (int)raw.dex;
		this.maxhp = (int)raw.maxHp;
        this.matk = (int)raw.mAtk;
        this.mheal = (int)raw.mHeal;
        this.luck = (int)raw.luck;
        this.next = 0;
	}
}

public class dbLevel : SingletonMonoBehaviour<dbLevel>
{
	private Dictionary< eCLASS, List<entityLevel> > m_cache = new Dictionary< eCLASS, List<entityLevel> >();

	public dbLevel()
	{
	}

	public void Clear ()
	{
		m_cache.Clear();
	}
	
	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	/// <summary>
	/// Creates the class list on that class's first row and keeps rows in arrival order without
	/// checking for duplicates.
	/// </summary>
	public void Add( entityLevel entity )
	{
		if( m_cache.ContainsKey( entity.classid ) ) {
            m_cache[entity.classid].Add(entity);
		} else {
            m_cache.Add( entity.classid, new List<entityLevel>() );
            m_cache[entity.classid].Add( entity );
		}
	}

	/// <summary>
	/// prev runs across all classes, so the last row of one class takes the point of the first row
	/// of the next class. Example: rows with points 0 and 100 give the first row next 100. A
	/// missing level defaults to 1.
	/// </summary>
	private void AddFromJson( string text )
	{
		entityLevel prev = null;
		IList infoList = Json.Deserialize( text ) as IList;

		int i;
		int max = infoList.Count;
		for( i=0; i<max; ++i )
		{
			Dictionary<string, object> unit = infoList[i] as Dictionary<string, object>;

			entityLevel entity = new entityLevel();
			entity.classid = (eCLASS)dbUtil.GetInt( unit, "classId", 0 );
			entity.rebirth = dbUtil.GetInt( unit, "rebirth", 0 );
			entity.level = dbUtil.GetInt( unit, "level", 1 );
			entity.point = dbUtil.GetInt( unit, "point", 0 );
			entity.str = dbUtil.GetInt( unit, "str", 0 );
			entity.agi = dbUtil.GetInt( unit, "agi", 0 );
			entity.vit = dbUtil.GetInt( unit, "vit", 0 );
			entity.dex = dbUtil.GetInt( unit, "dex", 0 );
			entity.maxhp = dbUtil.GetInt( unit, "maxHp", 0 );
			entity.maxmp = dbUtil.GetInt( unit, "maxMp", 0 );
            entity.matk = dbUtil.GetInt(unit, "mAtk", 0);
            entity.mheal = dbUtil.GetInt(unit, "mHeal", 0);
            entity.luck = dbUtil.GetInt(unit, "luck", 0);
            entity.next = 0;

			if( prev != null ) {
				prev.next = entity.point;
			}
			prev = entity;

			Add( entity );
		}
	}

	/** JSON版 */
	public bool LoadCache( string filename )
	{
		// Clears before checking the file, so a missing file leaves the table empty, unlike
		// LoadMessagePack, which clears only when the file is found.
		Clear();

        string fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.COMMON, false );
		TextReader reader = new TextReader( fullpath, filename );
		if( reader.Exist() ) {
			AddFromJson( reader.text );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the same next chaining as AddFromJson, in array order.
	/// </summary>
	private void AddFromMsgPack( byte[] bytes )
	{
		ObjectPacker packer = new ObjectPacker();
		level_mast_raw[] infos = packer.Unpack<level_mast_raw[]>( bytes );

		int i;
		int max = infos.Length;
		entityLevel prev = null;
		
		for( i=0; i<max; ++i )
		{
			entityLevel entity = new entityLevel();
			entity.SetFromRaw( infos[i] );
			if( prev != null ) {
				prev.next = entity.point;
			}
			prev = entity;
			Add( entity );
		}
	}

	/** MsgPack版 */
	public bool LoadMessagePack( string filename )
	{
		CacheReader reader = new CacheReader();
		reader.Initialize( filename, eLOAD_PATH.COMMON, true );
		if( reader.Exist() )
		{
			Clear();
			AddFromMsgPack( reader.GetAllBytes() );
			reader.Terminate();
			return true;
		}
		reader.Terminate();
		return false;
	}
	

	/// <summary>
	/// Returns the first row whose next is above exp, or whose next is 0. Example: points 0, 100
	/// and 250 give next 100, 250 and 0. For exp 150, the first row fails (150 &lt; 100 is false)
	/// and the second passes (150 &lt; 250). For exp 300, the last row is returned. Returns null
	/// when neither the class nor BEGINNER is loaded.
	/// </summary>
	public entityLevel GetLevel( eCLASS classid, int exp )
	{
		List< entityLevel > list = null;
		if( m_cache.ContainsKey( classid ) ) {
			list = m_cache[ classid ];
		} else if( m_cache.ContainsKey( eCLASS.BEGINNER ) ) {
			list = m_cache[ eCLASS.BEGINNER ];
		}
		if ( list != null )
		{
			foreach( entityLevel entity in list )
			{
				if( exp < entity.next || 
					entity.next == 0  ) {
					return entity;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Linear search for the first row with that level number, with the same BEGINNER fallback as
	/// GetLevel; returns null when nothing matches.
	/// </summary>
	public entityLevel GetEntityFromLevel( eCLASS classid, int level ) 
	{
		List< entityLevel > list = null;
		if( m_cache.ContainsKey( classid ) ) {
			list = m_cache[ classid ];
		} else if( m_cache.ContainsKey( eCLASS.BEGINNER ) ) {
			list = m_cache[ eCLASS.BEGINNER ];
		}
		if( list == null ) {
			return null;
		}

		foreach( entityLevel entity in list )
		{
			if( entity.level == level ) {
				return entity;
			}
		}
		return null;
	}

	/// <summary>
	/// No BEGINNER fallback here; returns the live list, so changes made by the caller alter the
	/// table.
	/// </summary>
	public List<entityLevel> GetEntitiesFromClassId( eCLASS classId )
	{
		if( m_cache.ContainsKey( classId ) == false ) {
			return null;
		}
		return m_cache[ classId ];
	}
}
