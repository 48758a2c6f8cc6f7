/*
 * Holds in memory, per string id, the SubBattleTurn entries added for it in the order they were
 * added; nothing here reads from or writes to storage, and Awake starts it empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class dbLogBattle : SingletonMonoBehaviour<dbLogBattle> {

	public Dictionary<string,List<SubBattleTurn> >	m_cache = new Dictionary<string,List<SubBattleTurn>>();

	const	int	version = 1;


	//-------------------------------------------------------------------------------
	public void Clear(){
		m_cache.Clear();
	}
	//-------------------------------------------------------------------------------
	protected override void Awake(){
		base.Awake();
		this.Clear();
	}
	//-------------------------------------------------------------------------------
	public bool Is( string id){
		if(m_cache.ContainsKey( id) ){
			return true;
		}
		return false;
	}
	//-------------------------------------------------------------------------------
	public void Add( string id, SubBattleTurn entity){
		if(m_cache.ContainsKey( id) ){
			m_cache[id].Add( entity );
		}else{
			m_cache.Add( id, new List<SubBattleTurn>() );
			m_cache[id].Add( entity );
		}
	}
	//-------------------------------------------------------------------------------
	public List<SubBattleTurn> Get( string id){
		if(m_cache.ContainsKey( id) ){
			return m_cache[id];
		}
		return null;
	}
	//-------------------------------------------------------------------------------
	public void Del( string id ){
		if(m_cache.ContainsKey( id) ){
			m_cache.Remove( id );
		}
	}

}
