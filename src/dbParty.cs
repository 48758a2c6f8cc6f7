/*
 * Keeps the party entries of every user in one list and derives from it a numbered lookup of the
 * local user's parties. Entries enter the list in three ways: the sync coroutine started by
 * RequestSync, which rebuilds the local user's entries from a server dictionary or from fixed
 * offline values; AddFromJson, which appends; and LoadCache, which reads a file written by
 * SaveCache. CountUser, GetUser and the Change methods see only what the last iUpdateUser
 * captured, so they reflect a sync or a cache load but not a later AddFromJson.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Party list for all users. userEntity caches the local user's parties keyed 1..userCount and is
/// rebuilt by iUpdateUser.
/// </summary>
public class dbParty : SingletonMonoBehaviour<dbParty> {
	// --------------------------------------------------
	// メンバ変数
	// --------------------------------------------------
	int userCount;
	/// <summary>
	/// Set to true by the sync coroutine or by a LoadCache that finds its file, and never set back
	/// to false in this class.
	/// </summary>
	bool m_bValid;
	/// <summary>
	/// Holds the running sync coroutine and is null otherwise, so RequestSync starts at most one
	/// sync at a time.
	/// </summary>
	Coroutine m_coUpdate;
	/// <summary>
	/// Holds entries for all users in insertion order; nothing here prevents two entries with the
	/// same userid and num.
	/// </summary>
	List<entityParty> list = new List<entityParty>();
	Dictionary<int, entityParty> userEntity = new Dictionary<int, entityParty>();

	// --------------------------------------------------
	// バリッド
	// --------------------------------------------------
	public bool IsValid() {
		return m_bValid;
	}

	// --------------------------------------------------
	// カウント
	// --------------------------------------------------
	public int Count() {
		if (false == m_bValid) {
		}
		// Counts entries of every user, not only the local one; CountUser gives the local count.
		return list.Count;
	}

	// --------------------------------------------------
	// インデックスアクセス
	// --------------------------------------------------
	public entityParty Get(int index) {
		if( !m_bValid ) {
		}
		// No range check here; an index outside 0..Count()-1 throws.
		return list[index];
	}

	// --------------------------------------------------
	// 計算
	// --------------------------------------------------
	int iCountUser(string userid) {
		// Compares user ids with string equality, so with two local entries and one from another
		// user this returns 2 for the local code.
		int cnt = 0;
		foreach (entityParty entity in list) {
			if (entity.userid == userid) {
				++cnt;
			}
		}
		return cnt;
	}
	int iCountUser() {
		return this.iCountUser(dbUser.instance.GetUserCode());
	}

	/// <summary>
	/// Linear search that returns the first entry matching both userid and num, or null if none
	/// does.
	/// </summary>
	entityParty iGetUser(string userid, int num) {
		foreach (entityParty entity in list) {
			if (entity.userid == userid && entity.num == num) {
				return entity;
			}
		}
		return null;
	}

	entityParty iGetUser(int num) {
		return iGetUser(dbUser.instance.GetUserCode(), num);
	}

	/// <summary>
	/// Called after the list changes in the sync coroutine and in LoadCache. After an offline sync,
	/// for example, the local user has parties 1 and 2, so userCount is 2 and userEntity gets keys
	/// 1 and 2.
	/// </summary>
	void iUpdateUser() {
		// --------------------------------------------------
		userCount = iCountUser();

		// --------------------------------------------------
		userEntity.Clear();
		// This assumes the user's parties are numbered 1..N without gaps; a missing number stores
		// null under that key.
		for (int idx = 1; idx <= userCount; ++idx) {
			// Dictionary.Add cannot meet a duplicate key here, because the map was just cleared
			// and each idx is used once.
			userEntity.Add(idx, iGetUser(idx));
		}
	}

	// --------------------------------------------------
	// 数計算
	// --------------------------------------------------
	public int CountUser() {
		// Returns the count cached by the last iUpdateUser, which is 0 before any sync or load.
		return userCount;
	}

	// --------------------------------------------------
	// ユーザ情報を取得
	// --------------------------------------------------
	public entityParty GetUser(int num) {
		// The lookup covers only the local user's parties captured by the last iUpdateUser.
		if (userEntity.ContainsKey(num)) {
			return userEntity[num];
		}
		return null;
	}
	
	// --------------------------------------------------
	// ユーザ情報を変更
	// --------------------------------------------------
	public void ChangeStrategy(int num, ePARTY_STRATEGY eStrategy) {
		// GetUser hands back the same object that sits in list, so the change is also seen through
		// Get(index).
		entityParty entity = this.GetUser(num);
		if (null == entity) {
			return;
		}
		entity.eStrategy = eStrategy;
	}
	public void ChangeEvent(int num, ePARTY_EVENT eEvent) {
		entityParty entity = this.GetUser(num);
		if (null == entity) {
			return;
		}
		entity.eEvent = eEvent;
	}
	public void ChangeFloor(int num, int eFloor) {
		entityParty entity = this.GetUser(num);
		if (null == entity) {
			return;
		}
		entity.eFloor = eFloor;
	}
	
	/// <summary>
	/// A null dictionary selects the offline branch. A call made while a sync is still pending is
	/// ignored, and its dictionary is dropped.
	/// </summary>
	public void RequestSync(System.Collections.IDictionary dicParty = null ) {
		// --------------------------------------------------
		// 同期要求
		// --------------------------------------------------
		if (null == m_coUpdate) {
			m_coUpdate = this.StartCoroutine(CoroutineUpdate( dicParty ));
		}
	}

	// --------------------------------------------------
	// コルーチン（アップデート）
	// --------------------------------------------------
	public IEnumerator CoroutineUpdate( System.Collections.IDictionary dicParty ) {
		// The first yield delays the work by one frame.
		yield return null;

		string syncUserid = dbUser.instance.GetUserCode();
		// The user code is read after the one-frame wait. Every local entry is removed, including
		// those from AddFromJson or LoadCache, while other users' entries stay.
		list.RemoveAll( e => e.userid == syncUserid );

		if( null != dicParty )
		{
			// --------------------------------------------------
			// オンライン
			// --------------------------------------------------
			entityParty entity1 = new entityParty();
			// The online branch builds only party 1 for the local user.
			entity1.userid			= dbUser.instance.GetUserCode();
			entity1.num				= 1;
			entity1.name			= "部隊１";
			entity1.baseObjid		= string.Empty;
			// The map coordinates come from the keys "n", "w" and "h" and default to 0.
			entity1.tx				= dbUtil.GetFloat( dicParty, "n", 0f );
			entity1.ty				= dbUtil.GetFloat( dicParty, "w", 0f );
			entity1.tz				= dbUtil.GetFloat( dicParty, "h", 0f );
			entity1.vehicleDBId		= dbVehicle.walkVehicleId;
			entity1.eStrategy		= ePARTY_STRATEGY.DEFENSE;
			entity1.eEvent			= ePARTY_EVENT.NONE;
			entity1.eFloor			= 1;
			entity1.objectid		= null;
			entity1.progressid		= null;
			// The local user's earlier entries were removed above, so each sync replaces them.
			list.Add( entity1 );
		}
		else
		{
			// --------------------------------------------------
			// オフライン
			// --------------------------------------------------
			entityParty entity1 = new entityParty();
			// The offline branch builds two parties, numbered 1 and 2, at fixed coordinates, with
			// the same defaults as the online party.
			entity1.userid			= dbUser.instance.GetUserCode();
			entity1.num				= 1;
			entity1.name			= "部隊１";
			entity1.baseObjid		= string.Empty;
			entity1.tx				= 5.26f;
			entity1.ty				= -172.49f;
			entity1.tz				= 2.3f;
			entity1.vehicleDBId		= dbVehicle.walkVehicleId;
			entity1.eStrategy		= ePARTY_STRATEGY.DEFENSE;
			entity1.eEvent			= ePARTY_EVENT.NONE;
			entity1.eFloor			= 1;
			entity1.objectid		= null;
			entity1.progressid		= null;
			list.Add( entity1 );
			
			entityParty entity2 = new entityParty();
			entity2.userid			= dbUser.instance.GetUserCode();
			entity2.num				= 2;
			entity2.name			= "部隊２";
			entity2.baseObjid		= string.Empty;
			entity2.tx				= 8.2f;
			entity2.ty				= 188.3f;
			entity2.tz				= 5.24f;
			entity2.vehicleDBId		= dbVehicle.walkVehicleId;
			entity2.eStrategy		= ePARTY_STRATEGY.DEFENSE;
			entity2.eEvent			= ePARTY_EVENT.NONE;
			entity2.eFloor			= 1;
			entity2.objectid		= null;
			entity2.progressid		= null;
			list.Add( entity2 );
		}

		
		// Sets valid before rebuilding userEntity; both happen in the same frame.
		m_bValid = true;
		// 計算
		this.iUpdateUser();

		// Clearing the handle lets the next RequestSync start a new update.
		m_coUpdate = null;
	}
	
	// --------------------------------------------------
	//　システム
	// --------------------------------------------------
	public void AddFromJson(string text) {
		// The text must be a JSON array; anything else leaves jsonList null and Count throws. This
		// method does not refresh userEntity.
		IList jsonList = MiniJSON.Json.Deserialize(text) as IList;
		// Each element is appended as a new entry, so a userid and num already present leaves two
		// entries, and iGetUser returns whichever comes first.
		int list_len = jsonList.Count;
		for (int idx = 0; idx < list_len; ++idx) {
			Dictionary<string, object> json = jsonList[idx] as Dictionary<string, object>;
			entityParty entity = new entityParty();
			entity.userid			= dbUtil.GetString( json, "userid", null);
			entity.num				= dbUtil.GetInt( json, "num", 0);
			entity.name				= dbUtil.GetString( json, "name", null);			// パーティ名無し
			entity.baseObjid = string.Empty;
			entity.tx = dbUtil.GetFloat(json, "tx", 0f);
			entity.ty = dbUtil.GetFloat(json, "ty", 0f);
			entity.tz = dbUtil.GetFloat(json, "tz", 0f);
			entity.vehicleDBId			= dbVehicle.walkVehicleId;
			entity.eStrategy			= ePARTY_STRATEGY.DEFENSE;
			entity.eEvent				= ePARTY_EVENT.NONE;
			entity.eFloor				= 1;
			entity.objectid				= null;
			entity.progressid			= null;
			list.Add(entity);
		}
	}
	public void SaveCache(string filename) {
		// Writes the entries of every user in the list, not only the local user's.
		CacheWriter cw = new CacheWriter();
		cw.Initialize(filename, eLOAD_PATH.CACHE);

		int list_len = list.Count;
		// The field order written here is the order LoadCache reads back.
		cw.Int(list_len);
		for (int i = 0; i < list_len; i++) {
			entityParty entity = list[i];
			cw.String(entity.userid);
			cw.Int(entity.num);
			cw.String(entity.name);
			cw.String(entity.baseObjid);
			cw.Float(entity.tx);
			cw.Float(entity.ty);
			cw.Float(entity.tz);
			cw.String(entity.vehicleDBId);
			cw.Int((int)entity.eStrategy);
			cw.Int((int)entity.eEvent);
			cw.Int(entity.eFloor);
			cw.String(entity.objectid);
			cw.String(entity.progressid);
		}
		cw.Terminate();
	}
	public bool LoadCache(string filename) {
		CacheReader cr = new CacheReader();
		cr.Initialize(filename, eLOAD_PATH.CACHE, true);
		if (cr.Exist()) {
			// Loaded entries are appended without clearing the list, so loading the same file
			// twice doubles the entries.
			int list_len = cr.Int();
			for (int idx = 0; idx < list_len; ++idx) {
				entityParty entity = new entityParty();
				cr.String(ref entity.userid);
				cr.Int(ref entity.num);
				cr.String(ref entity.name);
				cr.String(ref entity.baseObjid);
				cr.Float(ref entity.tx);
				cr.Float(ref entity.ty);
				cr.Float(ref entity.tz);
				cr.String(ref entity.vehicleDBId);
				// Strategy, event, floor, objectid and progressid are still read so that the next
				// entry starts at the right field, and the lines below then overwrite them with
				// fixed values.
				entity.eStrategy = (ePARTY_STRATEGY)cr.Int();
				entity.eEvent = (ePARTY_EVENT)cr.Int();
				cr.Int(ref entity.eFloor);
				cr.String(ref entity.objectid);
				cr.String(ref entity.progressid);
				
				// 変更不可でセットする
				entity.eStrategy			= ePARTY_STRATEGY.DEFENSE;
				entity.eEvent				= ePARTY_EVENT.NONE;
				entity.eFloor				= 1;
				entity.objectid				= null;
				entity.progressid			= null;
				
				list.Add( entity );
			}
			// The flag is raised only when the file exists. On a missing file both the list and
			// the flag stay as they were, and the method returns false.
			m_bValid = true;
			// 計算
			this.iUpdateUser();
			cr.Terminate();
			return true;
		}
		// Terminate is called on both paths, whether or not the file existed.
		cr.Terminate();
		return false;
	}
}
