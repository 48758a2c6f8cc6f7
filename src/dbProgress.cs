/*
 * Tracks per-party dungeon progress, holding one entityProgress per party number from 1 to
 * GAMEDEFINE.PARTYMAX in array slot number minus one. SaveCache writes the id counter, the array
 * length, then a presence flag and six fields per slot. LoadCache must read them back in exactly
 * that order. Baggage items and cooking are not written.
 */
using System.Collections.Generic;
using UnityEngine;

public class entityProgress
{
	public string 					id;
	public int 						partynum;
	public string     				dungeonid;
	public int						dungeonindex;
	public System.TimeSpan	 		nowtime;
	public System.TimeSpan			timetotal;
	public Dictionary<string,infoItem>	baggageItems;
	public List<string>			baggageCooking;

	public entityProgress()
	{
		baggageItems		= new Dictionary<string,infoItem>();
	}
};
public class dbProgress : SingletonMonoBehaviour<dbProgress> 
{
	public int				countID			= 0;
	private entityProgress[ ]	m_party;

	private void Clear()	
	{
		m_party = new entityProgress[ GAMEDEFINE.PARTYMAX ];
		for( int i = 0 ; i < GAMEDEFINE.PARTYMAX ; i++ )
		{
			m_party[ i ] = null;	
		}
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	public string CreateID()
	{
		// The counter rises before formatting, so the first id is PRG1. Because it is saved, ids
		// continue after a reload.
		countID++;
		return "PRG" + countID;
	}
	
	public void Add( int partynum, entityProgress entity )		{
		// Numbers outside 1 to PARTYMAX are ignored without error; the same check guards Is, Get
		// and Del.
		if((partynum <= 0)||(GAMEDEFINE.PARTYMAX < partynum))	{	//	範囲オーバー
			return ;
		}
		m_party[partynum-1] = entity;
	}

//	指定したパーティ番号にエンティティ情報が登録されているかチェック
	public bool Is( int partynum ) {
		if((partynum <= 0)||(GAMEDEFINE.PARTYMAX < partynum))	{	//	範囲オーバー
			return false;
		}
		else if(m_party[partynum-1]!=null)
		{
			return true;
		}
		return false;
	}
//----------------------------------------------

//	登録したエンティティをパーティ番号で参照する
	public entityProgress Get( int partynum ) {
		if((partynum <= 0)||(GAMEDEFINE.PARTYMAX < partynum))	{	//	範囲オーバー
			return null ;
		}
		return m_party[partynum-1];
	}
//----------------------------------------------
//	登録したエンティティをパーティ番号で参照（そしてデリート
	public void Del( int partynum ) {
		if((partynum <= 0)||(GAMEDEFINE.PARTYMAX < partynum))	{	//	範囲オーバー
			return ;	
		}
		m_party[partynum-1] = null;
	}

	//----------------------------------------------
//	セーブ
	public void SaveCache( string filename )
	{
		CacheWriter io = new CacheWriter();
		io.	Initialize( filename, eLOAD_PATH.eCACHE_PATH );

		io.Int( countID );
		io.Int(m_party.Length);
//		データを記録		
		for(int i = 0 ; i < m_party.Length ; i++ )
		{
			entityProgress	par = m_party[i];
			if( par !=null ){
				io.Bool(true);
				io.String( par.id );
				io.Int( par.partynum );
				io.String( par.dungeonid );
				io.Int( par.dungeonindex );
				io.TimeSpan( par.nowtime );
				io.TimeSpan( par.timetotal );
			}
			else
			{
				io.Bool(false);	
			}
		}
		
		io.Terminate();
	}		

	//	------------------------------------
	//	クラスのデータを復帰する
	//	falseの場合、読めなかったので、
	
	public bool LoadCache( string filename )
	{

		// Parties are emptied first, so a missing file leaves every party empty while countID
		// keeps its value.
		Clear();
		CacheReader io = new CacheReader();
		io.	Initialize( filename, eLOAD_PATH.eCACHE_PATH,true  );
		if( io.Exist() )
		{
			io.Int( ref countID );
			int pcount = io.Int();
			for( int i = 0 ; i < pcount ; i++ )
			{
				bool in_agreet = io.Bool();
				if (in_agreet)
				{
					entityProgress	par = new entityProgress ();	
					io.String( ref par.id );
            		io.Int( ref par.partynum  );
					io.String( ref par.dungeonid );
					io.Int( ref par.dungeonindex );
					io.TimeSpan( ref par.nowtime );
					io.TimeSpan( ref par.timetotal );
					// Saved slot i goes to party i+1, so entries beyond PARTYMAX are dropped by
					// Add's range check.
					Add( i+1, par );
					
				}
			}
			io.Terminate();
			return true;
		}
		io.Terminate();
		return false;
	}
}
