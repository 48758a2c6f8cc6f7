/*
 * Keeps the in-memory table of map objects: a Dictionary keyed by id, plus a parallel id list that
 * fixes the index order used by Count and Get(int). Entries come either from the local cache
 * through Setup and LoadCache, or one at a time through the parameterised Add, which fills runtime
 * defaults in SetupWork. Ids containing the terrain-close marker are handed to ObjCloudMng instead
 * of the cache, and that manager can later pass them back through AddClouds. Del and DelClouds
 * delete the matching unit through objMng as well as removing the entry. A separate per-id lock
 * table lets coroutines take turns on an id through Lock and Unlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// --------------------------------------------------
// オブジェクトマップデータベース
//
// [補足事項]
// ・いままでのデータベース構造と少し違う点:
// パフォーマンスのことを考えたデータベースで、
// 一般的なデータベースの概念とはことなります。
// 実行時には、オブジェクト側で、メモリキャッシュ
// した情報のみをもちます。ランダム列挙では、
// 常にアクセスそうとする嵌りがありましたので、
// 対応として、keyを作り、Dictionaryで対応しました。
// --------------------------------------------------

public class dbObjMap : SingletonMonoBehaviour<dbObjMap> {
	// --------------------------------------------------
	// _member
	// --------------------------------------------------
	bool m_bValid;
	Coroutine m_coUpdate;
	/// <summary>
	/// Per-id lock flags. An id counts as locked only while its key is present, because Unlock
	/// removes the key rather than storing false.
	/// </summary>
	Dictionary<string, bool> m_lock = new Dictionary<string, bool>();
	Dictionary<string, objMap> m_cache = new Dictionary<string, objMap>();
	/// <summary>
	/// Ids in insertion order. Get(int) indexes this list, so removing an id shifts every later
	/// index down by one.
	/// </summary>
	List<string> m_sort = new List<string>();
	/// <summary>
	/// Suffix for AddMonster ids. Clear leaves it as it is, so ids generated after a Clear still
	/// differ from earlier ones.
	/// </summary>
	int ADD_MONSTER_COUNT = 0;

	// --------------------------------------------------
	// クリア
	// --------------------------------------------------
	public void Clear() {
		// Empties all three tables but leaves the valid flag and the monster counter untouched.
		m_lock.Clear();
		m_cache.Clear();
		m_sort.Clear();
	}

	// --------------------------------------------------
	// 起動
	// --------------------------------------------------
	protected override void Awake() {
		base.Awake();
		Clear();
	}

	public bool IsValid() {
		return m_bValid;
	}

	public int Count() {
		return m_sort.Count;
	}

	// --------------------------------------------------
	// [データベースロック]
	// 使用許可が得られるまで帰りません。
	// （待ちコルーチン）
	// Lockされているときは、使用できませんか
	// ら、使用する側では、確認してください。
	// --------------------------------------------------
	public bool IsLock(string id) {
		// Ids that were never locked, or have been unlocked, report false.
		if (m_lock.ContainsKey(id)) {
			return m_lock[id];
		}
		return false;
	}

	public IEnumerator Lock(string id) {
		// [マルチスレッドロック]
		while (null != id && true == this.IsLock(id)) {
			yield return null;
		}
		// Runs right after the last IsLock check with no yield in between. Of two coroutines
		// waiting on the same id, only the first one resumed takes the lock; the other sees it set
		// and keeps waiting.
		m_lock[id] = true;
	}

	// --------------------------------------------------
	// ロック解除
	// ロックは外部から行います。（矛盾してる？）
	// --------------------------------------------------
	public void Unlock(string id) {
		// Removing the key, not writing false, is what makes IsLock report the id as free.
		if (true == m_lock.ContainsKey(id)) {
			m_lock.Remove(id);
		}
	}

	// --------------------------------------------------
	// インデックスアクセス
	// --------------------------------------------------
	public objMap Get(int index) {
		// The index follows m_sort order, so index 0 is the earliest added id still present; an
		// out-of-range index gives null.
		if (0 <= index && index < m_sort.Count) {
			return m_cache[m_sort[index]];
		}
		return null;
	}

	// --------------------------------------------------
	// キーアクセス
	// --------------------------------------------------
	public objMap Get(string id) {
		objMap entity = null;
		// Null ids are rejected before the lookup because Dictionary lookups throw on a null key.
		if (null != id && true == m_cache.TryGetValue(id, out entity)) {
			return entity;
		}
		return null;
	}

	// --------------------------------------------------
	// 全取得
	// オブジェクトの一覧を返します
	// --------------------------------------------------
	public Dictionary<string, objMap>.ValueCollection GetAllItems()
	{
		// Live view of the cache: calling Add or Del while enumerating it makes the enumerator
		// throw.
		return m_cache.Values;
	}

	// --------------------------------------------------
	// アイテム追加
	// --------------------------------------------------
	public void Add(objMap entity) {
		// Duplicate ids are ignored, so the first entity registered under an id stays and the new
		// one is dropped.
		if (!m_cache.ContainsKey(entity.id)) {
			m_cache.Add(entity.id, entity);
			m_sort.Add(entity.id);
			// Only entries with a positive route path id are registered with navRouteMng;
			// AddMonster passes -1, so its entries are not.
			if (0 < entity.routepathid) {
				navRouteMng.instance.AddWaitableScript(entity);
			}
		} else {
		}
	}

	// --------------------------------------------------
	// AddWork
	// --------------------------------------------------
	private void SetupWork(objMap map, bool absolute) {
		// オブジェクトの種類
		map.wObjKind	= dbObjKind.instance.Get(map.kind);
		if (null == map.wObjKind) {
			// Unknown kinds fall back to one fixed kind entry. The null check further down still
			// covers the case where that fallback is also absent.
			map.wObjKind = dbObjKind.instance.Get("mon0203a_c1");
		}

		// 配置
		map.SetupPos();
		// Resets runtime state, so a new entry starts alive, out of battle, without a unit and
		// with every quest marker cleared.
		map.readygo		= true;
		map.unit		= false;
		map.dis			= 0f;
		map.absolute	= absolute;		// 絶対パスかどうか

		// マーカー情報
		map.labelIcon	= 0;
		map.targetIcon	= eTARGETICON.NONE;

		// クエストマーカー情報
		map.missionNew = false;
		map.missionClear = false;
		map.missionComplete = false;
		map.missionLock = 0;

		// ファースト・アニメーション
		map.firstAnim	= false;

		// 更新
		map.update		= false;
		map.isAlive = true;
		map.isBattle = false;
		map.grade = 0;
		map.prodCompDt = 0;

		// 発見ステータス
		if (map.discovery < 6) {
			// ３０％以下はすべて、未発見扱い
			map.eFind = eMAP_FIND.DISCOVERY_NONE;
		}
		else{
			// Below the threshold every entry is undiscovered whatever its kind. At 6 or more,
			// kind "ITM" starts as BORN and every other kind as NONE, before the action id checks
			// may override that.
			switch (map.kind) {
			case "ITM":	// アイテム
				map.eFind = eMAP_FIND.BORN;
				break;
			default:
				map.eFind = eMAP_FIND.NONE;
				break;
			}
			// The three checks run in order and each overwrites the one before it, so an action id
			// containing both "T" and "M" ends as RANGE_OUT with "grass".
			if (null != map.wObjKind && null != map.wObjKind.actionid) {
				// トレジャー
				if (map.wObjKind.actionid.Contains("T")) {
					map.eFind = eMAP_FIND.TRESURE_NONE;
					map.param_str1 = "kirakira";
				}
				// 実のなる木
				if (map.wObjKind.actionid.Contains("B")) {
					map.eFind = eMAP_FIND.FRUIT_NONE;
					map.param_str1 = "tree";
				}
				// 採取物
				if (map.wObjKind.actionid.Contains( "M" )) {
					map.eFind = eMAP_FIND.RANGE_OUT;
					map.param_str1 = "grass";
				}
			}
		}

		// 施設
		if (null != map.kind) {
			// Any kind containing "obj_" counts as a fixture; a null kind counts as not one.
			map.fixture = map.kind.Contains( "obj_" );
		} else {
			map.fixture = false;
		}

		// 採取物
		map.FindID = null;

		//限定オブジェクト
		map.isLimited = dbObjDispMast.instance.Get(map.id) != null;
	}

	// --------------------------------------------------
	// [アイテム追加]
	// --------------------------------------------------
	public objMap Add(string id, string kind, string planetid, string continentid, string areaid, Vector3 pos, Vector3 rot, int labelkind = 0, string labelid = null, int labelmin = 0, int labelmax = 0, int discovery = 0, bool absolute = false, int routenodeid = 0, int routepathid = 0, float speed = 0f, float height = 0f, bool roundtrip = false, bool loop = false, string bgid = null, int camp = 0, bool facility = false) {
		// チュートリアル用ウサギは入れない
		if( string.Equals( id, "tut_Usagi01_001" ) )	return null;

		// Copies the arguments into a new entity. Rotation is stored as both the initial and the
		// current value, rank points start at 20, and the current discovery starts equal to the
		// master value.
		objMap entity = new objMap();
		entity.id = id;
		entity.kind = kind;
		entity.planetid = planetid;
		entity.continentid = continentid;
		entity.areaid = areaid;
		entity.posInitial = pos;
		entity.rotInitial = rot;
		entity.rot = rot;
		entity.labelkind = labelkind;
		entity.labelid = labelid;
		entity.labelmin = labelmin;
		entity.labelmax = labelmax;
		entity.discovery_master = discovery;
		entity.rankpoint = 20;
		entity.routenodeid = routenodeid;
		entity.routepathid = routepathid;
		entity.speed = speed;
		entity.height = height;
		entity.roundtrip = roundtrip;
		entity.loop = loop;
		entity.bgid = bgid;
		entity.camp = camp;
		entity.facility = facility;
		entity.discovery = entity.discovery_master;
		entity.touchCnt = 0;
		entity.objFlag = eOBJ_FLAG.NONE;

		// Decided before SetupWork. Ids containing this marker bypass the cache, so Get(id) does
		// not find them until AddClouds passes them back.
		bool isCloud = entity.id.Contains("TerrainClose_");

		// データベース構築
		this.SetupWork(	entity, absolute);

		// クラウドオブジェクトは別 管理
		if( isCloud )
		{
			ObjCloudMng.instance.AddCloud( entity );
		}
		// それ以外は、そのまま追加
		else{
			// Goes through Add(objMap), so an id already present is not replaced, yet the new
			// entity is still returned to the caller.
			Add(entity);
		}

		// Null comes back only for the skipped tutorial id; cloud entities are returned even
		// though they are not in the cache.
		return entity;
	}

	// --------------------------------------------------
	// アイテム削除
	// --------------------------------------------------
	public void Del(string id) {
		// Missing ids are ignored. The unit is deleted through objMng before the entry leaves the
		// cache, and removing the id from m_sort shifts later indexes down.
		if (m_cache.ContainsKey(id)) {
			objMap map = this.Get(id);
			objMng.instance.DeleteUnit(map);
			m_cache.Remove(id);
			m_sort.Remove(id);
		} else {
		}
	}

	// --------------------------------------------------
	// [読み込み(local cache)]
	// --------------------------------------------------

	// load cache file
	public bool LoadCache(string filename) {
		// One SharedString serves the whole load, so the kind and location ids of every entry pass
		// through the same instance below.
		SharedString sStr = new SharedString();		// 共用string

		CacheReader cr = new CacheReader();
		// Reads the cache file sequentially, one field after another in a fixed order. This
		// sequence must match the order in which the file was written; moving one read misaligns
		// every read after it.
		cr.Initialize(filename, eLOAD_PATH.CACHE, true);
		if (cr.Exist()) {
			// The entry count comes first. A count of zero still succeeds and marks the database
			// valid.
			int db_len = cr.Int();
			for (int idx = 0; idx < db_len; ++ idx) {
				objMap entity = new objMap();
				cr.String(ref entity.id);
				cr.String(ref entity.kind);
				cr.String(ref entity.planetid);
				cr.String(ref entity.continentid);
				cr.String(ref entity.areaid);
				cr.Vec3(ref entity.posInitial);
				cr.Vec3(ref entity.rot);
				cr.Int(ref entity.labelkind);
				cr.String(ref entity.labelid);
				cr.Int(ref entity.labelmin);
				cr.Int(ref entity.labelmax);
				entity.discovery_master = cr.Int();
				entity.rankpoint = cr.Int();
				cr.Int(ref entity.routenodeid);
				cr.Int(ref entity.routepathid);
				cr.Float(ref entity.speed);
				cr.Float(ref entity.height);
				cr.Bool(ref entity.roundtrip);
				cr.Bool(ref entity.loop);
				cr.String(ref entity.bgid);
				cr.Int(ref entity.camp);
				cr.Bool(ref entity.facility);
				entity.discovery = cr.Int();
				cr.Vec3(ref entity.pos);
				// The initial rotation is copied from the saved current rotation.
				entity.rotInitial = entity.rot;
				cr.Bool(ref entity.readygo);
				cr.Bool(ref entity.unit);
				cr.Float(ref entity.dis);
				cr.Bool(ref entity.absolute);
				cr.Int(ref entity.labelIcon);
				entity.targetIcon			= (eTARGETICON)cr.Int();
				cr.Int(ref entity.m_handleInfo);

				cr.Bool(ref entity.update);
				cr.Bool(ref entity.isAlive);
				cr.Float(ref entity.generateTime);
				cr.Bool(ref entity.isBattle);
				entity.eFind				= (eMAP_FIND)cr.Int();
				cr.Int(ref entity.findPartyNum);
				cr.String(ref entity.FindID);
				cr.String(ref entity.param_str1);
				cr.String(ref entity.param_str2);
				cr.Int(ref entity.param_i1);
				cr.Int(ref entity.param_i2);
				cr.Float(ref entity.param_f1);
				cr.Float(ref entity.param_f2);
				// オブジェクトの種類
				entity.wObjKind = dbObjKind.instance.Get(entity.kind);
				// 配置
				entity.unit = false;
				// マーカー情報
				entity.targetIcon = eTARGETICON.NONE;

				// クエストマーカー情報
				entity.missionNew = false;
				// As with the unit flag and target icon just above, saved quest marker state is
				// discarded and starts cleared.
				entity.missionClear = false;
				entity.missionComplete = false;
				entity.missionLock = 0;
				// ファースト・アニメーション
				entity.firstAnim = false;

				// The kind and location strings are replaced by whatever SharedString returns for
				// them.
				entity.kind = sStr.Get(entity.kind);
				entity.planetid = sStr.Get(entity.planetid);
				entity.continentid = sStr.Get(entity.continentid);
				entity.areaid = sStr.Get(entity.areaid);

				// データベースに追加
				if (true == string.Equals(entity.id, "tut_Usagi01_001")) {
					// チュートリアル用ウサギは入れない
					continue;
				}
				else if(entity.id != objMng.instance.GetObjectIDFromParty( 1 ) ) {
					// クラウドオブジェクトは別に管理
					if( entity.id.Contains( GAMEDEFINE.TERRAIN_CLOSE_OBJECT_ID_PREFIX ) )
					{
						// The party 1 entry is skipped entirely. Cloud ids go to ObjCloudMng and
						// the rest go to the cache; nothing is cleared first, so ids that already
						// exist there are ignored.
						ObjCloudMng.instance.AddCloud( entity );
					}
					else{
						this.Add(entity);
					}
				}
				
				// Set for every entry that reaches this point, including those not added to the
				// cache; the tutorial id has already left the loop.
				entity.isLimited = dbObjDispMast.instance.Get(entity.id) != null;
			}
			cr.Terminate();
			// Runs once after all entries are read, so cloud setup sees every cloud entity from
			// the file.
			ObjCloudMng.instance.SetupTerrainCloseCloud();
			m_bValid = true;
			return true;
		}
		// A missing file returns false and leaves the valid flag unchanged.
		cr.Terminate();
		return false;
	}

	// load complete and decode
	public void Setup(string filename) {
		if (this.LoadCache(filename)) {
			// 自パーティの経路をリセット
			objMap ownParty = Get( objMng.instance.GetObjectIDFromParty( 1 ) );
			if(	null != ownParty )
			{
				ownParty.routepathid = 0;
			}
			
			// ゴールは消す
			this.Del(objMng.instance.GetObjectIDFromParty(1) + "_Goal");
		} else {
		}
	}

	// --------------------------------------------------
	// [クラウドオブジェクト]
	// --------------------------------------------------
	public void AddClouds( List<objMap> clouds ) {
		for( int i = 0; i < clouds.Count; i++ ) {
			// Each cloud goes through Add(objMap), so ids already present are skipped and positive
			// route paths are registered.
			this.Add( clouds[i] );
		}
	}
	public void DelClouds( List<objMap> clouds ) {
		for( int i = 0; i < clouds.Count; i++ ) {
			// Del also deletes each cloud's unit through objMng; ids that are not present are
			// ignored.
			this.Del( clouds[i].id );
		}
	}

	// ================================================
	// システム
	// ================================================
	public void SetAbsolute(objMap map, bool enable) {
		if( null != map ) {
			// Disabling only clears the flag. Enabling also recomputes the position and creates a
			// unit when objMng has none for this id; an existing unit is left as it is.
			map.absolute = enable;
			if (true == enable) {
				// Unityオブジェクト
				objUnit unit = objMng.instance.GetUnit(map.id);
				if (null == unit) {
					map.SetupPos();
					objMng.instance.CreateUnit(map.id, map.pos, map.kind, map.absolute);
				}
			}
			else {
			}
		}
	}

	// --------------------------------------------------
	// [モンスターの追加]
	// --------------------------------------------------
	[ContextMenu("CreateMon")]
	void Mon()
	{
		// Editor context-menu entry that spawns one monster at (0,0,10) with absolute placement.
		AddMonster("mon0001a_c100", new Vector3(0,0,10), Vector3.zero, true);
	}

	public objMap AddMonster(string monsterId, Vector3 nwh, Vector3 rot, bool absolute) {
		string _kind = dbMonster.instance.GetKindIdFromMonsterId(monsterId);

		// Ids are built from monsterId, an underscore, the counter and "(script)", e.g.
		// "mon0001a_c100_0(script)" and then "mon0001a_c100_1(script)". A discovery of 6 meets the
		// undiscovered threshold, and route ids of -1 keep the entry away from navRouteMng.
		objMap objMapEntry = dbObjMap.instance.Add (monsterId+"_"+ADD_MONSTER_COUNT+"(script)", "gen_enemy", "gotanda", null, null, nwh, rot, 7, _kind, 0, 0, 6, absolute, -1, -1, -1f, -1f, false, false, null, 0, false);
		if( null != objMapEntry ) {
			// Repeats the absolute flag already set in SetupWork so that a unit is created right
			// away. eFind is then forced to NONE, whatever SetupWork chose.
			this.SetAbsolute(objMapEntry, absolute);
			objMapEntry.eFind = eMAP_FIND.NONE;
			objMapEntry.param_str1 = monsterId;
		}
		ADD_MONSTER_COUNT++;
		return objMapEntry;
	}

	//------------------------------
	// 家畜（生産物）アイテムIDを取得
	//------------------------------
	public string GetProduceItemId(string id, bool rare) {
		string itemId 	= null;
		// Returns null when the id is unknown or the object is not a producer. Otherwise it passes
		// the rare flag to TryGetItemInfo and keeps only the item id, discarding the count.
		objMap objEntity = Get(id);
		if( null != objEntity && objEntity.IsProduce() )
		{
			int 	itemCount;
			objEntity.TryGetItemInfo( rare, out itemId, out itemCount );			
		}
		return itemId;
	}

	//====================
	//オブジェクトの表示・非表示
	//====================
	public void SetDispShipObject( bool enableDisp )
	{
		//全オブジェクトをセット
		foreach( KeyValuePair<string, objMap >  entry in m_cache )
		{
			objMap objectdata = entry.Value;
			
			// Entries with null ids are skipped. The match on "ship" ignores case, so upper-case
			// ids match too.
			if( objectdata.id == null ) continue;
			if( objectdata.id.ToLower().Contains( "ship") == false )	continue;
			
			//船を表示・非表示
			objectdata.SetDisp( enableDisp );
		}
	}
}
