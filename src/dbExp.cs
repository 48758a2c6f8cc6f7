/*
 * Loads experience curves from a JSON list or a MessagePack array into a per-id cache held by a
 * singleton component, and answers level and experience lookups on each curve. LoadCache reads
 * text and AddFromJson builds one entityExp per row from its "exp<n>" columns, while
 * LoadMessagePack unpacks exp_mast_raw rows and copies them through SetFromRaw. Both paths store
 * results through Add, keyed by expId. LoadMessagePack clears the cache first, but LoadCache does
 * not, so JSON loads merge into whatever is already cached.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using MsgPack;

/// <summary>
/// Experience table for one curve: exps[level] is the total needed to reach that level, with level
/// 0 fixed at 0.
/// </summary>
public class entityExp
{
	public string expId;
	public int[] exps;

	public entityExp()
	{
		expId = null;
		// The array is sized EXP_NUM_MAX and every entry starts at 0. Slots a curve does not fill
		// stay 0, and GetLevel reads that drop as the end of the curve.
		exps = new int[GAMEDEFINE.EXP_NUM_MAX];
		for( int i=0; i<GAMEDEFINE.EXP_NUM_MAX; ++i ) {
			exps[i] = 0;
		}
	}

	/// <summary>
	/// Copies exp1..exp99, so this assumes EXP_NUM_MAX is at least 100, or the writes past the
	/// array throw.
	/// </summary>
	public void SetFromRaw( exp_mast_raw raw )
	{
		this.expId = raw.expId;
		// Level 0 is pinned to 0 so that GetLevel's first comparison, exps[1] against exps[0],
		// starts from zero.
		this.exps[ 0 ] = 0;
		this.exps[ 1 ] = (int)raw.exp1;
		this.exps[ 2 ] = (int)raw.exp2;
		this.exps[ 3 ] = (int)raw.exp3;
		this.exps[ 4 ] = (int)raw.exp4;
		this.exps[ 5 ] = (int)raw.exp5;
		this.exps[ 6 ] = (int)raw.exp6;
		this.exps[ 7 ] = (int)raw.exp7;
		this.exps[ 8 ] = (int)raw.exp8;
		this.exps[ 9 ] = (int)raw.exp9;
		this.exps[ 10 ] = (int)raw.exp10;
		this.exps[ 11 ] = (int)raw.exp11;
		this.exps[ 12 ] = (int)raw.exp12;
		this.exps[ 13 ] = (int)raw.exp13;
		this.exps[ 14 ] = (int)raw.exp14;
		this.exps[ 15 ] = (int)raw.exp15;
		this.exps[ 16 ] = (int)raw.exp16;
		this.exps[ 17 ] = (int)raw.exp17;
		this.exps[ 18 ] = (int)raw.exp18;
		this.exps[ 19 ] = (int)raw.exp19;
		this.exps[ 20 ] = (int)raw.exp20;
		this.exps[ 21 ] = (int)raw.exp21;
		this.exps[ 22 ] = (int)raw.exp22;
		this.exps[ 23 ] = (int)raw.exp23;
		this.exps[ 24 ] = (int)raw.exp24;
		this.exps[ 25 ] = (int)raw.exp25;
		this.exps[ 26 ] = (int)raw.exp26;
		this.exps[ 27 ] = (int)raw.exp27;
		this.exps[ 28 ] = (int)raw.exp28;
		this.exps[ 29 ] = (int)raw.exp29;
		this.exps[ 30 ] = (int)raw.exp30;
		this.exps[ 31 ] = (int)raw.exp31;
		this.exps[ 32 ] = (int)raw.exp32;
		this.exps[ 33 ] = (int)raw.exp33;
		this.exps[ 34 ] = (int)raw.exp34;
		this.exps[ 35 ] = (int)raw.exp35;
		this.exps[ 36 ] = (int)raw.exp36;
		this.exps[ 37 ] = (int)raw.exp37;
		this.exps[ 38 ] = (int)raw.exp38;
		this.exps[ 39 ] = (int)raw.exp39;
		this.exps[ 40 ] = (int)raw.exp40;
		this.exps[ 41 ] = (int)raw.exp41;
		this.exps[ 42 ] = (int)raw.exp42;
		this.exps[ 43 ] = (int)raw.exp43;
		this.exps[ 44 ] = (int)raw.exp44;
		this.exps[ 45 ] = (int)raw.exp45;
		this.exps[ 46 ] = (int)raw.exp46;
		this.exps[ 47 ] = (int)raw.exp47;
		this.exps[ 48 ] = (int)raw.exp48;
		this.exps[ 49 ] = (int)raw.exp49;
		this.exps[ 50 ] = (int)raw.exp50;
		this.exps[ 51 ] = (int)raw.exp51;
		this.exps[ 52 ] = (int)raw.exp52;
		this.exps[ 53 ] = (int)raw.exp53;
		this.exps[ 54 ] = (int)raw.exp54;
		this.exps[ 55 ] = (int)raw.exp55;
		this.exps[ 56 ] = (int)raw.exp56;
		this.exps[ 57 ] = (int)raw.exp57;
		this.exps[ 58 ] = (int)raw.exp58;
		this.exps[ 59 ] = (int)raw.exp59;
		this.exps[ 60 ] = (int)raw.exp60;
		this.exps[ 61 ] = (int)raw.exp61;
		this.exps[ 62 ] = (int)raw.exp62;
		this.exps[ 63 ] = (int)raw.exp63;
		this.exps[ 64 ] = (int)raw.exp64;
		this.exps[ 65 ] = (int)raw.exp65;
		this.exps[ 66 ] = (int)raw.exp66;
		this.exps[ 67 ] = (int)raw.exp67;
		this.exps[ 68 ] = (int)raw.exp68;
		this.exps[ 69 ] = (int)raw.exp69;
		this.exps[ 70 ] = (int)raw.exp70;
		this.exps[ 71 ] = (int)raw.exp71;
		this.exps[ 72 ] = (int)raw.exp72;
		this.exps[ 73 ] = (int)raw.exp73;
		this.exps[ 74 ] = (int)raw.exp74;
		this.exps[ 75 ] = (int)raw.exp75;
		this.exps[ 76 ] = (int)raw.exp76;
		this.exps[ 77 ] = (int)raw.exp77;
		this.exps[ 78 ] = (int)raw.exp78;
		this.exps[ 79 ] = (int)raw.exp79;
		this.exps[ 80 ] = (int)raw.exp80;
		this.exps[ 81 ] = (int)raw.exp81;
		this.exps[ 82 ] = (int)raw.exp82;
		this.exps[ 83 ] = (int)raw.exp83;
		this.exps[ 84 ] = (int)raw.exp84;
		this.exps[ 85 ] = (int)raw.exp85;
		this.exps[ 86 ] = (int)raw.exp86;
		this.exps[ 87 ] = (int)raw.exp87;
		this.exps[ 88 ] = (int)raw.exp88;
		this.exps[ 89 ] = (int)raw.exp89;
		this.exps[ 90 ] = (int)raw.exp90;
		this.exps[ 91 ] = (int)raw.exp91;
		this.exps[ 92 ] = (int)raw.exp92;
		this.exps[ 93 ] = (int)raw.exp93;
		this.exps[ 94 ] = (int)raw.exp94;
		this.exps[ 95 ] = (int)raw.exp95;
		this.exps[ 96 ] = (int)raw.exp96;
		this.exps[ 97 ] = (int)raw.exp97;
		this.exps[ 98 ] = (int)raw.exp98;
		this.exps[ 99 ] = (int)raw.exp99;
	}

	/// <summary>
	/// Returns the level just below the first threshold above exp, e.g. with exps {0,10,30}, exp 15
	/// gives 1. An exp at or above the highest threshold gives the top level; a threshold lower than
	/// the one before it (the zero padding past a curve's end) ends the table.
	/// </summary>
	public int GetLevel( int exp )
	{
		int cnt = this.exps.Length;
		for( int i=1; i<cnt; ++i ) {
			// For exps {0,10,30,0,...} and exp 50, i=1 and i=2 pass both tests. At i=3, 50<0 is
			// false but 0<30 is true, so the result is 2, the last real level. A negative exp
			// against a positive exps[1] stops at i=1 and gives 0.
			if( exp < this.exps[i] || this.exps[i] < this.exps[i-1] ) {
				return (i - 1);
			}
		}
		// This is reached only when no threshold exceeds exp and the table never decreases. It
		// yields the last index, EXP_NUM_MAX-1.
		return (cnt - 1);
	}

	/// <summary>
	/// Levels outside 0..EXP_NUM_MAX-1 read as 0.
	/// </summary>
	public int GetExp( int level )
	{
		if( 0 <= level && level < GAMEDEFINE.EXP_NUM_MAX ) {
			return exps[level];
		}
		return 0;
	}
}

public class dbExp : SingletonMonoBehaviour<dbExp>
{
	/// <summary>
	/// The cache maps expId to its curve and is shared by Add, Is, Get and Clear. A second load
	/// through LoadCache overwrites matching ids and keeps the others.
	/// </summary>
	private Dictionary<string, entityExp> m_cache = new Dictionary<string, entityExp>();

	public dbExp()
	{

	}

	protected override void Awake()
	{
		base.Awake();
	}

	public void Clear ()
	{
		m_cache.Clear();
	}
	
	/// <summary>
	/// Later entries with the same expId replace earlier ones; a null expId throws.
	/// </summary>
	public void Add(entityExp entity)
	{
		m_cache[ entity.expId ] = entity;
	}
	
	public bool Is( string expId )
	{
		// A null expId makes ContainsKey throw ArgumentNullException rather than return false.
		return m_cache.ContainsKey( expId );
	}

	public entityExp Get( string expId )
	{
		// An unknown id returns null, so callers must check before calling GetLevel or GetExp.
		if( m_cache.ContainsKey( expId ) ) {
			return m_cache[ expId ];
		}
		return null;
	}

	/// <summary>
	/// The JSON reader reads columns "exp1" up to "exp&lt;EXP_NUM_MAX-1&gt;", while the MessagePack
	/// reader always copies 99 columns.
	/// </summary>
	private void AddFromJson( string text )
	{
		// If the top-level JSON value is not an array, the cast yields null, and the Count read
		// below throws.
		IList infoList = Json.Deserialize( text ) as IList;

		int i, j;
		int max = infoList.Count;
		for( i=0; i<max; ++i )
		{
			Dictionary<string, object> unit = infoList[i] as Dictionary<string, object>;

			entityExp entity = new entityExp();
			entity.expId = dbUtil.GetString( unit, "expId", null );
			entity.exps[ 0 ] = 0;
			for( j=1; j<GAMEDEFINE.EXP_NUM_MAX; ++j ) {
				// A row missing a column gets 0 here. This truncates the curve at that level, as
				// far as GetLevel is concerned.
				entity.exps[ j ] = dbUtil.GetInt( unit, "exp" + j, 0 );
			}

			Add( entity );
		}
	}

	/** JSON版 */
    public bool LoadCache( string filename )
	{
        // The file is resolved under the COMMON load path before it is read.
        string fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.COMMON, false );
		TextReader reader = new TextReader( fullpath, filename );
		// When the file is absent, the method returns false and the cache is left untouched.
		if( reader.Exist() ) {
			AddFromJson( reader.text );
			return true;
		}
		return false;
	}

	private void AddFromMsgPack( byte[] bytes )
	{
		ObjectPacker packer = new ObjectPacker();
		// The whole file is unpacked at once into an array of raw rows, one per curve.
		exp_mast_raw[] infos = packer.Unpack<exp_mast_raw[]>( bytes );
		entityExp entity;

		int i;
		int max = infos.Length;
		for( i=0; i<max; ++i )
		{
			entity = new entityExp();
			entity.SetFromRaw( infos[i] );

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
			// The cache is cleared only after the file is known to exist, so a missing file keeps
			// the previous data. After a successful load, the cache holds only this file's curves.
			Clear();
			AddFromMsgPack( reader.GetAllBytes() );
			reader.Terminate();
			return true;
		}
		// The reader is terminated on both paths, once it has been initialized.
		reader.Terminate();
		return false;
	}
}
