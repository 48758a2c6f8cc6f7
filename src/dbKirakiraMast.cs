/*
 * Keeps a table that maps object ids to group ids, loaded from a JSON or MessagePack cache file,
 * and decides which of those objects currently show the sparkle marker. Choose fills free slots
 * first from the reserve queue and then, while enabled, by a random pick from groups that are not
 * yet shown. Take frees a slot, and ReserveObjectId queues an id and refills at once. Enable
 * switches the feature on or off, restoring or clearing the shown list. The shown list is mirrored
 * into SessionMng's persistent data only while the user flag DISTRIBUTE_KIRAKIRA is set.
 */
using MsgPack;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class dbKirakiraMast : SingletonMonoBehaviour<dbKirakiraMast> {
	/// <summary>
	/// Both loaders set this once a load has been attempted, even when the file was missing, so it
	/// tells that loading is done rather than that data is present.
	/// </summary>
	private bool						m_valid = false;			//データベースは取得済みか

	private bool						m_enable = false;	//キラキラ配置が有効か(このイベントにこのデータベースが必要かどうか)

	/// <summary>
	/// Maps objectId to group id; a later Add for the same objectId overwrites its group here.
	/// </summary>
	private Dictionary<string,string>	m_cache;

	/// <summary>
	/// Maps group id to its object ids in load order; ids are appended, so loading the same row
	/// twice lists it twice.
	/// </summary>
	private Dictionary<string,List<string>>	m_group;

	/// <summary>
	/// Choose takes ids from index 0, so queued ids are placed in the order they were added.
	/// </summary>
	public	List<string>				m_reserveObjectId;		//優先配置を指定。MAPを開けたときに優先的に配置される
	/// <summary>
	/// Ids currently showing the marker; Choose subtracts its length from the allowed maximum to
	/// get the free slots.
	/// </summary>
	private List<string>				m_dispObjectId;

	protected override void Awake(){
		base.Awake();
		m_valid = false;
		m_enable = false;

		m_cache = new Dictionary<string,string>();
		m_group = new Dictionary<string,List<string>>();

		m_reserveObjectId = new List<string>();
		m_dispObjectId = new List<string>();
	}

	public Dictionary<string,string> dict{ get{ return m_cache;}}

	public bool IsValid(){ return m_valid;}

	/// <summary>
	/// Adds to the existing tables without clearing them, so calling it after LoadMessagePack
	/// merges both sources; returns false when the file does not exist.
	/// </summary>
	public bool LoadCache( string filename){
		string fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.PATH_DOCUMENTS );
		TextReader textReader = new TextReader(fullpath,filename);
		if( textReader.Exist() ){
			AddFromJson(textReader.text);
			m_valid = true;
			return true;
		}
		m_valid = true;
		return false;
	}

	private void AddFromJson(string text){
		IList arr = (IList)MiniJSON.Json.Deserialize(text);
		string oid,gid;
		foreach(IDictionary d in arr){
			oid = dbUtil.GetString( d, "objectId", null);
			gid = dbUtil.GetString( d, "kirakiraGroupId", null);
			Add( oid, gid);
		}
	}

	void AddFromMsgPack(byte[] bytes){
		var packer = new ObjectPacker();
        var db_raws = packer.Unpack<kirakira_mast_raw[]>(bytes);
		for(int i=0,n=db_raws.Length;i<n;i++){
			Add( db_raws[i].objectId, db_raws[i].kirakiraGroupId);
		}
	}

	/// <summary>
	/// Merges into the tables the same way LoadCache does, and Terminate runs whether or not the
	/// file exists.
	/// </summary>
	public bool LoadMessagePack(string filename){
		CacheReader reader = new CacheReader();
		reader.Initialize( filename, eLOAD_PATH.PATH_DOCUMENTS, true);
		if( reader.Exist() ){
			AddFromMsgPack(reader.GetAllBytes() );
			reader.Terminate();
			m_valid = true;
			return true;
		}
		reader.Terminate();
		m_valid = true;
		return false;
	}



	void Add( string objectId, string kirakiraGroupId){
		m_cache[objectId] = kirakiraGroupId;
		List<string> gp;
		if( ! m_group.TryGetValue( kirakiraGroupId, out gp) ){
			gp = new List<string>();
			m_group.Add( kirakiraGroupId, gp );
		}
		gp.Add( objectId );
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the shown list through it.
	/// </summary>
	public string[] GetDispObjectIdArr(){
		return m_dispObjectId.ToArray();
	}

	public void Choose(int kirakiraMax){// kirakiraMaxは 可能な出現数。持っているアイテム数
		{// 指定した数のキラキラを配置
			// Free slots are the allowed count minus the ids already shown; for example, 5 owned
			// and 3 shown gives 2 passes, and a zero or negative result skips the loop.
			int placeCount = kirakiraMax - m_dispObjectId.Count;	//	出現数が持っている数を超えないように
			string objectId = null;
			bool bDistributeAfter = false;// 再配置したかどうか
			for(int i=0;i<placeCount;i++){
				objectId = null;
				if( m_reserveObjectId.Count > 0 ) {
					objectId = m_reserveObjectId[0];
					m_reserveObjectId.RemoveAt(0);
				}
				// The retry does not use up a slot, and it always ends because each retry has
				// already removed one entry from the reserve queue.
				if( objectId != null && m_dispObjectId.Contains(objectId) ) {// 配置済みなら次の予約を取り直す
					i--;
					continue;
				}

				// While disabled, only reserved ids are placed; a pass with an empty reserve queue
				// places nothing.
				if( m_enable && string.IsNullOrEmpty(objectId) ) {	//キラキラ配置有効時	//	予約分がなかったら、激レアグループ以外から選ぶ
					objectId = iGroupRandom();
				}

				if( ! string.IsNullOrEmpty(objectId) ) {	//	キラキラが配置できた
					m_dispObjectId.Add( objectId);
					objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit( objectId );
					// The component check stops an object that is placed again from getting a
					// second objUnit_kirakiraRandom.
					if( unit != null && unit.gameObject.GetComponent<objUnit_kirakiraRandom>() == null){
						objUnit_kirakiraRandom extention = unit.gameObject.AddComponent<objUnit_kirakiraRandom>();
						unit.objExtension.Add( extention );
						extention.Initialize( unit, unit.GetKind(), unit.GetMap());
					}
					bDistributeAfter = true;
				}
			}
			// Persistent data is written only when at least one id was added in this call.
			if(bDistributeAfter) {
				SavePersistentData();
			}
		}
	}

	/// <summary>
	/// Candidate groups are all groups minus the groups of shown objects. One group is picked
	/// uniformly (Unity's int Random.Range excludes the upper bound), then one object uniformly
	/// within it. For example, with groups A, B, C and a shown object from A, either B or C is
	/// picked, then one of its members. If every group is in use, any unshown cached id can be
	/// picked, and null means nothing is left.
	/// </summary>
	string iGroupRandom(){
	//	激レアでない場所に配置するかしないか。全てのグループをリストアップして、使われているグループを除外して、後ろからランダムでグループを選ぶ
		List<string> group_list_all = new List<string>();
		List<string> group_list_for_objectId = new List<string>();// 対象
		group_list_all.Clear();
		group_list_for_objectId.Clear();

		foreach(string gid in m_group.Keys) {
			group_list_all.Add(gid);
		}
		foreach(string oid in m_dispObjectId){
			if( group_list_all.Contains(m_cache[oid]) ){
				group_list_all.Remove(m_cache[oid]);
			}
		}

	//	対象リストから候補群をランダムに選ぶ

		if( group_list_all.Count > 0 ) {
			int groupCount = group_list_all.Count;
			int groupIndex = Random.Range( 0, groupCount );

			string kirakiraGroupId = group_list_all[ groupIndex];
			foreach(var oid in m_group[kirakiraGroupId] ) {
				group_list_for_objectId.Add( oid );
			}
		}

	//	所属グループが見つからない場合は、選択肢はすべての対象オブジェクト
		if(group_list_for_objectId.Count <= 0){
			foreach(string oid in m_cache.Keys){// すべて抽出。所属グループが見つからない場合
				if ( ! m_dispObjectId.Contains(oid) ) {
					group_list_for_objectId.Add(oid);
				}
			}
		}
	
		int candidateCount = group_list_for_objectId.Count;
		if(candidateCount <= 0){// 配置できる対象がない
			return null;
		}
		int candidateIndex = Random.Range( 0, candidateCount);

		string retObjectId = group_list_for_objectId[candidateIndex];//	最終的に選んだ対象
		return retObjectId;

	}

	public bool IsDisp(string objectId){// 配置しているか判定
		return m_dispObjectId.Contains( objectId);
	}

	/// <summary>
	/// Freeing a slot here lets the next Choose place a new marker.
	/// </summary>
	public void Take(string objectId){ //取得
		m_dispObjectId.Remove( objectId );// 配置リストから回収
		SavePersistentData();
	}
	
	/// <summary>
	/// The id joins the end of the queue, and Choose runs with the user's count of item ITMG0008;
	/// if no slot is free, the id stays queued for a later Choose.
	/// </summary>
	public void ReserveObjectId( string objectId ){
		m_reserveObjectId.Add( objectId );// 強制表示リストに追加

		int ownedCount = SingletonMonoBehaviour<dbUser>.instance.CountItem( "ITMG0008" );//所持アイテム数 
		SingletonMonoBehaviour<dbKirakiraMast>.instance.Choose(ownedCount);// 予約リストで入れ替え
	}
	
	/// <summary>
	/// Only a change of state has an effect: ON to OFF empties the shown and reserve lists, and OFF
	/// to ON restores the saved list first, so Choose counts those ids as used before placing more.
	/// </summary>
	public void Enable(bool enable){ // このイベントで使う時ON。ロビーとか他の場所ではOFF。一旦OFFしたら配置済みのデータはクリア
		if (m_enable){//ON
			if( ! enable ) {
				m_enable = false;
				ClearPersistentData();
			}
		}
		else {		//OFF
			if( enable ) {		//有効化して所持数分のキラキラを配置
				m_enable = true;
				LoadPersistentData();
				Choose(  SingletonMonoBehaviour<dbUser>.instance.CountItem( "ITMG0008" ) );
			}
		}
	}


	/// <summary>
	/// Empties the list held by SessionMng without calling Save on it.
	/// </summary>
	void ClearPersistentData() {
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.kirakiraObjects.Clear();

		m_reserveObjectId.Clear();
		m_dispObjectId.Clear();
	}

	/// <summary>
	/// Without the flag, the shown list is left as it was.
	/// </summary>
	void LoadPersistentData() {
		if(SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.DISTRIBUTE_KIRAKIRA)) {
			List<string> baseList = SingletonMonoBehaviour<SessionMng>.instance.persistentData.kirakiraObjects;
			m_dispObjectId.Clear();
			for( int i = 0, max = baseList.Count; i < max; ++i ) {
				m_dispObjectId.Add(baseList[i]);
			}
		}
	}

	/// <summary>
	/// The whole saved list is rewritten in the current shown order and then saved.
	/// </summary>
	void SavePersistentData() {
		if(SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.DISTRIBUTE_KIRAKIRA)) {
			List<string> kirakiraList = SingletonMonoBehaviour<SessionMng>.instance.persistentData.kirakiraObjects;
			kirakiraList.Clear();
			for( int i = 0; i < m_dispObjectId.Count; ++i ) {
				kirakiraList.Add( m_dispObjectId[i]);
			}
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
		}
	}

}
