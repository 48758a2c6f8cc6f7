/*
 * A singleton that owns the navigation node, edge and path tables and the pool of navPathScripts
 * that move map objects along paths. Startup runs a coroutine that waits for the needed databases,
 * loads nodes, links and paths (yielding every 50000 items unless SetInitImmediate was called),
 * marks setup as done, and starts two endless coroutines. One turns queued objects into scripts
 * once their path exists; the other executes every pooled script each frame. RefreshRoute and
 * JumpParty move party 1 to a base and rebuild FieldMissionData, which IsCanMarch reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using nav;
using nav.db;

// navigation用追加メソッド
public class navRouteMng : SingletonMonoBehaviour<navRouteMng> {
	
	/// <summary>
	/// Clears the static setup flag at scene start and end, so isSetup stays false until
	/// CoInitializeUpdate finishes again.
	/// </summary>
	public	class ResetableUtil : Resetable {
		public override void OnStartScene_Impl() { setup = false; }
		public override void OnEndScene_Impl() { setup = false; }
	};

	public string baseID = null;
	public readonly float DirectConnectDistance = 1.0f;

	nav.db.navNodeList __node = new nav.db.navNodeList();
	nav.db.navEdgeList __edge = new nav.db.navEdgeList();
	nav.db.navPathList __path = new nav.db.navPathList();
	/// <summary>
	/// Running scripts keyed by map object id.
	/// </summary>
	Dictionary<string, nav.navPathScript> scriptPool = new Dictionary<string, nav.navPathScript>();
	/// <summary>
	/// Objects waiting for their path to be registered before a script is created for them.
	/// </summary>
	List<objMap> waitableScript = new List<objMap>();

	/// <summary>
	/// Stored by SetCurrentUserPosition and consumed by ReadyGo.
	/// </summary>
	private	string	currentUserPosition = null;
	private	string	currentUserVehicle = null;
	private	bool	initImmidiate = false;

	/// <summary>
	/// Missions indexed in two levels: first by base object id, then by the route object id at
	/// either end of the mission.
	/// </summary>
	public	class FieldMissionData {
		private Dictionary<string, MissionList>			missionMap = new Dictionary<string, MissionList>();

		public FieldMissionData() {
		}

		public	Dictionary<string, MissionList>	Missions { get { return missionMap; } }

		private bool IsRegist(string baseObjectId) {
			return (baseObjectId != null && missionMap.ContainsKey(baseObjectId));
		}

		private bool IsRegist(string baseObjectId, string targetObjectId) {
			MissionList missionList = Get(baseObjectId);
			if( missionList != null ) {
				return missionList.IsRegist(targetObjectId);
			}
			return false;
		}

		public MissionList Get(string baseObjectId) {
			return ( IsRegist(baseObjectId) ) ? missionMap[baseObjectId] : null;
		}

		public entityDungeon Get(string baseObjectId, string targetObjectId) {
			MissionList missionList = Get(baseObjectId);
			if( missionList != null ) {
				return missionList.Get(targetObjectId);
			}
			return null;
		}

		/// <summary>
		/// Creates the base's list on first use and registers the dungeon under both its start and
		/// end route object ids. The first dungeon registered for an id is kept.
		/// </summary>
		public void Add(string baseObjectId, entityDungeon dungeon) {
			if( !IsRegist(baseObjectId) ) {
				missionMap.Add(baseObjectId, new MissionList());
			}

			MissionList missionList = Get(baseObjectId);
			if( missionList != null ) {
				missionList.Add(dungeon.routeObjectIdS, dungeon);
				missionList.Add(dungeon.routeObjectIdE, dungeon);
			}
		}

		public void Clear() {
			foreach(var list in missionMap.Values) {
				list.Clear();
			}
			missionMap.Clear();
		}

		public class MissionList {
			private	Dictionary<string/*JMPOBJID*/, entityDungeon>		dungeons = new Dictionary<string, entityDungeon>();

			public	MissionList() {
			}

			public Dictionary<string, entityDungeon>	Dungeons { get { return dungeons; } }

			public void Clear() {
				dungeons.Clear();
			}

			public bool IsRegist(string targetObjectId) {
				return (targetObjectId != null && dungeons.ContainsKey(targetObjectId));
			}

			public entityDungeon Get(string targetObjectId) {
				return ( IsRegist(targetObjectId) ) ? dungeons[targetObjectId] : null;
			}

			public void Add(string targetObjectId, entityDungeon dungeon) {
				if( !IsRegist(targetObjectId) ) {
					dungeons.Add(targetObjectId, dungeon);
				}
			}
		};
	};

	FieldMissionData	fieldMission = new FieldMissionData();

	public void		SetCurrentUserPosition(string objectId, string vehicleId) {
		currentUserPosition = objectId;
		currentUserVehicle = vehicleId;
	}

	public nav.db.navNodeList Node { get {
		return __node;
	} }

	public nav.db.navEdgeList Edge { get {
		return __edge;
	} }

	public nav.db.navPathList Path { get {
		return __path;
	} }

	static bool setup = false;
	public static bool isSetup { get {
		return setup;
	} }

	public void Start() {
	}

	// フィールドに直配置された敵を生成対象に加える
	public void AddWaitableScript(objMap obj) {
		if(!waitableScript.Contains(obj)) {
			// 生成されたゲームオブジェクトがあるものは、
			// navPath不要で、生成はobjUnit_enemyがやってくれる
			nav.navPath navpath = Path.Get(obj.routepathid);
			// An object whose path already has a script is not queued.
			if(navpath != null && navpath.script != null) {
				return;
			}

			waitableScript.Add(obj);
		}
	}

	public IEnumerator CreateScriptUpdate() {
		List<objMap> removeList = new List<objMap>();
		while(true) {
			// Finished objects are collected and removed after the loop, because removing from a
			// list while iterating it with foreach throws.
			foreach(var obj in waitableScript) {
				nav.navPath path = Path.Get(obj.routepathid);
				if(path != null) {
					AddCreateScript(obj);
					removeList.Add(obj);
				}
			}
			if(removeList.Count > 0) {
				foreach(var obj in removeList) {
					waitableScript.Remove(obj);
				}
				removeList.Clear();
			}

			yield return 0;
		}
	}

	/// <summary>
	/// Creates, runs and pools a script only when none exists for the object and its path is
	/// registered. The path is linked back to the script. An object already in the pool gets its
	/// existing script back.
	/// </summary>
	public nav.navPathScript AddCreateScript(objMap obj) {
		if(!scriptPool.ContainsKey(obj.id)) {
			nav.navPath path = Path.Get(obj.routepathid);
			if(path != null) {
				nav.navPathScript script = new nav.navPathScript();
				script.Create(obj);
				script.Run();

				path.script = script;

				scriptPool.Add(obj.id, script);
			}
		}
		return scriptPool[obj.id];
	}

	public nav.navPathScript GetScript(string objectId) {
		nav.navPathScript script = null;
		scriptPool.TryGetValue(objectId, out script);
		return script;
	}

	public IEnumerator ScriptExecute() {
		List<objMap> removeList = new List<objMap>();
		while(true) {
			foreach(var pair in scriptPool) {
				var script = pair.Value;
				// Scripts to drop are collected first and removed after the dictionary loop, for
				// the same reason as in CreateScriptUpdate.
				if(script.targetObject.routepathid == 0) {
					// 関連パス消されて移動中止
					removeList.Add(script.targetObject);
				} else {
					script.ExecuteScript();
				}
			}
			if(removeList.Count > 0) {
				foreach(var obj in removeList) {
					scriptPool.Remove(obj.id);
				}
				removeList.Clear();
			}

			yield return 0;
		}
	}

	public void Startup() {
		StartCoroutine(CoInitializeUpdate());
	}

	private	IEnumerator CoInitializeUpdate() {
		// wait for dbObjKind
		while(!SingletonMonoBehaviour<dbObjKind>.instance.IsValid()) {
			yield return 0;
		}
		// wait for dbObjMap
		while(!SingletonMonoBehaviour<dbObjMap>.instance.IsValid()) {
			yield return 0;
		}
		// wait for dbRoute
		while(!SingletonMonoBehaviour<dbRoute>.instance.IsValid()) {
			yield return 0;
		}
		while(!SingletonMonoBehaviour<TerrainUpdater>.instance.IsParamLoaded()) {
			yield return 0;
		}
		while(!SingletonMonoBehaviour<QuestMng>.instance.IsValid()) {
			yield return 0;
		}

		// Number of items loaded before yielding for a frame, which spreads large tables over
		// several frames.
		int waitItemCount = 50000;

		// regist navigation node
		var nodeValues = SingletonMonoBehaviour<dbRoute>.instance.GetNodeAllItems();
		int nowCount = 0;
		foreach(var entity in nodeValues) {
			if(Node.Add(entity)) {
			}
			if(!initImmidiate) {
				nowCount ++;
				if(nowCount >= waitItemCount) {
					nowCount = 0;
					yield return 0;
				}
			}
		}

		// regist navigation link
		var linkValues = SingletonMonoBehaviour<dbRoute>.instance.GetLinkAllItems();
		nowCount = 0;
		foreach(var entity in linkValues) {
			if(Edge.Add(entity)) {
			}
			if(!initImmidiate) {
				nowCount ++;
				if(nowCount >= waitItemCount) {
					nowCount = 0;
					yield return 0;
				}
			}
		}

		// regist navigation path
		var pathValues = SingletonMonoBehaviour<dbRoute>.instance.GetPathAllItems();
		nowCount = 0;
		foreach(var entity in pathValues) {
			if(Path.Add(entity)) {
			}
			if(!initImmidiate) {
				nowCount ++;
				if(nowCount >= waitItemCount) {
					nowCount = 0;
					yield return 0;
				}
			}
		}

		// setup is marked true before the script coroutines start, so isSetup reports true once
		// every table has been loaded.
		setup = true;

		StartCoroutine(CreateScriptUpdate());
		StartCoroutine(ScriptExecute());
	}


	public void		SetInitImmediate() {
		initImmidiate = true;
	}

	public void ReadyGo() {
		// Rebuilds routes at the stored position and then boards the stored vehicle, if one was
		// set.
		RefreshRoute(currentUserPosition);
		if(currentUserVehicle != null) {
			navUtil.RideVehicle(currentUserVehicle);
		}
	}

	public FieldMissionData FieldMission { get { return fieldMission; } }

	public void SetupRouteBase() {
		// Routes are refreshed only when the dungeon cache loads.
		bool ret = SingletonMonoBehaviour<dbDungeon> .instance.LoadCache("dbm/dungeon_mast");
		if( ret ) {
			RefreshRoute();
		}
	}
	public void RefreshRoute() {
		RefreshRoute(baseID);
	}

	public void RefreshRoute(string nowBaseObjID) {
		// Drawn routes are destroyed before the base is checked, so an unknown base id still
		// leaves the map without routes.
		var meshParty = SingletonMonoBehaviour<navMng>.instance.GetMeshParty();
		if(meshParty != null) {
			meshParty.DestroyAllRoute();
		}

		// 変更前ルート削除

		var baseObj = SingletonMonoBehaviour<dbObjMap>.instance.Get(nowBaseObjID);
		if(baseObj == null) {
			return;
		}

		fieldMission.Clear();

		// Moves party 1 to the base and gets user 1 off both the vehicle and the avatar before the
		// missions are rebuilt.
		JumpParty(baseObj.id);
		navRouteUser user = SingletonMonoBehaviour<navMng>.instance.GetUser(1);
		navUtil.UnrideVehicle(user.vehicleObjectId, true);
		navUtil.UnrideAvatar();

		// 拠点番号から拠点依頼情報を取得
		foreach(var groupDungeon in SingletonMonoBehaviour<dbDungeon> .instance.GetAllItems()) {
			foreach(var dungeon in groupDungeon) {
				// Skips missions that are already cleared, exploration missions, and missions that
				// QuestMng does not route from their object.
				if(dungeon.clear_count > 0) {
					continue;
				}
				if(dungeon.type == eMISSION_TYPE.EXPLORATION) {
					continue;
				}

				// 経由依頼は次のポイントにジャンプさせないようにする
				if(!SingletonMonoBehaviour<QuestMng>.instance.IsRouteFromMission(dungeon.objectId, dungeon.index)) {
					continue;
				}

				fieldMission.Add(dungeon.routeObjectIdS, dungeon);
				fieldMission.Add(dungeon.routeObjectIdE, dungeon);
			}
		}

		navRouteMng.FieldMissionData.MissionList missionList = fieldMission.Get(baseObj.id);
		if(missionList == null) {
			return;
		}
	}

	public void JumpParty(string baseObjectID) {
		objMap obj = SingletonMonoBehaviour<dbObjMap>.instance.Get(baseObjectID);
		if(obj != null) {
			entityParty party = SingletonMonoBehaviour<dbParty>.instance.GetUser(1);
			if(party != null) {
				// 位置移動
				nav.navNode node = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(obj.routenodeid);
				if(node != null) {
					SingletonMonoBehaviour<objMng>.instance.SetPartyNwh(1, node.nwh);
				}
				party.baseObjid = baseObjectID;
				baseID = baseObjectID;
			}
		}
	}

	public bool IsCanMarch(objMap obj) {
		// Quest points can be marched to while any mission registered for the object is still
		// uncleared. Control units always can, and every other discovery type cannot.
		switch((eDISCOVERY)obj.discovery) {
		// 依頼
		case eDISCOVERY.ArrivalQuest:
		case eDISCOVERY.DepartureQuest:
		{
			FieldMissionData.MissionList missionList = fieldMission.Get(obj.id);
			if(missionList != null) {
				foreach(var dungeon in missionList.Dungeons) {
					if(dungeon.Value.clear_count <= 0) {
						return true;
					}
				}
			}
		}
		break;
		// 拠点
		case eDISCOVERY.ControlUnit:
			return true;
		}

		return false;
	}
}
