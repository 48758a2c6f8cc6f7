/*
 * Runs field mission travel for numbered parties. Search builds a route from a mission's start
 * node to its end node, puts it in slot 0 of the party's search map and selects it. A route's time
 * is the sum over its edges of distance over speed. An edge uses vehicle speed only where its
 * material matches the mission's vehicle. StartTravel_for_FieldDungeon points the party's map
 * object at the route, attaches a path script and an event player, and marks the goal. GoalTravel
 * undoes all of this and jumps the party to the end or start object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using nav;

/// <summary>
/// フィールドミッションの移動管理
/// Route search for a mission, the party's travel along the found route and the end of that
/// travel. Users and search maps are numbered by party: 0 is the system, 1~ the parties.
/// </summary>
public class navMng : SingletonMonoBehaviour<navMng> {

	public enum FinishType {
		Goal,
		UserCancel,
	}

	/// <summary>
	/// 時間からのルート位置情報
	/// </summary>
	public class RouteNodeInfo {
		public navNode	now;
		/// <summary>指定された経過秒（ルート全体の時間で頭打ち）</summary>
		public float	targetSeconds;
		/// <summary>nowからの区間の移動速度</summary>
		public float	speed;
		/// <summary>nowから次ノードまでの所要秒</summary>
		public float	nowToNextTime;
		/// <summary>nowに着いた時の経過秒</summary>
		public float	nowReachingTime;
	}

	/// <summary>
	/// 乗り物データからの移動速度
	/// </summary>
	public class TransportCalculator {
		public float GetSpeed(string vehicleDBId) {
			entityVehicle vehicle = SingletonMonoBehaviour<dbVehicle>.instance.Get(vehicleDBId);
			// A missing vehicle or a non-positive speed gives 1, so a speed from here is always
			// positive.
			if(vehicle != null && vehicle.speed > 0.0f) {
				return vehicle.speed;
			}
			return 1.0f;
		}

		public float GetWalkSpeed() {
			return GetSpeed(dbVehicle.walkVehicleId);
		}
	}

	/// <summary>
	/// 検索したルートの表示物
	/// </summary>
	public class RouteMeshParty {
		private Dictionary<int, GameObject>	routes = new Dictionary<int, GameObject>();
		private bool visible = true;

		public void CreateRoute(int partyNo, navRouteSearchResult result) {
			// The old route object is destroyed first, so a failed search leaves no route shown
			// for that party.
			DestroyRoute(partyNo);
			if(result == null || !result.isSearchSuccess) {
				return;
			}
			// Each node becomes an empty child object named by its node id at its position. The
			// root takes the current visible flag.
			GameObject root = new GameObject("route_party_" + partyNo);
			foreach(navNode node in result.nodeList) {
				GameObject point = new GameObject(node.id);
				point.transform.parent = root.transform;
				point.transform.localPosition = node.xyz;
			}
			root.SetActive(visible);
			routes[partyNo] = root;
		}

		public void DestroyRoute(int partyNo) {
			GameObject root;
			if(routes.TryGetValue(partyNo, out root)) {
				UnityEngine.Object.Destroy(root);
				routes.Remove(partyNo);
			}
		}

		public void DestroyAllRoute() {
			foreach(GameObject root in routes.Values) {
				UnityEngine.Object.Destroy(root);
			}
			routes.Clear();
		}

		public void SetVisible(bool visible) {
			// The flag is stored so that routes created later start in the same state.
			this.visible = visible;
			foreach(GameObject root in routes.Values) {
				root.SetActive(visible);
			}
		}
	}

	/// <summary>地表タッチでのルート検索を許すか</summary>
	public bool useSearch = true;
	/// <summary>到着演出の待ち時間</summary>
	public float directionWaitSeconds = 1.0f;

	public TransportCalculator transportCalculator = new TransportCalculator();

	private Dictionary<int, navRouteUser>	users = new Dictionary<int, navRouteUser>();
	private navRouteSearchMapParty			searchMaps = new navRouteSearchMapParty();
	private RouteMeshParty					meshParty = new RouteMeshParty();
	/// <summary>ゴール目印を付けたオブジェクト（パーティ番号毎）</summary>
	private Dictionary<int, string>			goalFlags = new Dictionary<int, string>();

	public bool visible {
		get { return _visible; }
		set {
			_visible = value;
			meshParty.SetVisible(value);
		}
	}
	private bool _visible = true;

	public navRouteUser GetUser(int partyNo) {
		navRouteUser user;
		// Users are created on first request, so this never returns null.
		if(!users.TryGetValue(partyNo, out user)) {
			user = new navRouteUser(partyNo);
			users.Add(partyNo, user);
		}
		return user;
	}

	/// <summary>
	/// ミッションを持っているユーザー（パーティ番号の若い順）
	/// </summary>
	public navRouteUser GetActiveUser() {
		navRouteUser active = null;
		// Party 0, the system, is skipped. Among parties with a mission the lowest number wins, so
		// if parties 2 and 1 are both travelling, party 1 is returned.
		foreach(var pair in users) {
			if(pair.Key > 0 && pair.Value.mission != null) {
				if(active == null || pair.Key < active.partyNo) {
					active = pair.Value;
				}
			}
		}
		return active;
	}

	public navRouteSearchMap GetSearchMap(int partyNo) {
		return searchMaps.Get(partyNo);
	}

	public navRouteSearchResult GetSelectRoute(int partyNo) {
		navRouteSearchMap map = GetSearchMap(partyNo);
		return (map != null) ? map.GetSelectRoute() : null;
	}

	public RouteMeshParty GetMeshParty() {
		return meshParty;
	}

	/// <summary>
	/// パーティのオブジェクトを登録する
	/// </summary>
	public void SetupParty() {
		int partyNo = 1;
		SingletonMonoBehaviour<objMng>.instance.SetupParty(partyNo, eTRANSPORT.FOOT);
		GetUser(partyNo);
	}

	/// <summary>
	/// ミッションの開始地点から終了地点までを検索し、パーティの検索結果0番に入れて選ぶ
	/// 見つからなければnull
	/// </summary>
	public navRouteSearchResult Search(int partyNo, entityDungeon dungeon) {
		if(dungeon == null) {
			return null;
		}
		navNode start = dungeon.GetRouteNodeS();
		navNode goal = dungeon.GetRouteNodeE();
		navRouteSearchMap map = GetSearchMap(partyNo);
		const int index = 0;
		// On success the callback computes the nodes' parameters and stores them in slot 0. If
		// nothing is found, slot 0 is filled with a failed entry instead, so an older route there
		// is not selected again.
		bool found = NavRoutePath.SearchFast(partyNo, start, goal, delegate(List<navNode> nodes) {
			NavRoutePath.CalcParamater(nodes, false, false);
			map.AddRoute(index, nodes, true);
		});
		if(!found) {
			map.AddRoute(index, null, false);
		}
		// Slot 0 is selected either way, and a failed selection makes Search return null.
		map.ChangeRoute(index);
		navRouteSearchResult result = map.GetSelectRoute();
		if(result == null || !result.isSearchSuccess) {
			return null;
		}
		return result;
	}

	public navRouteSearchResult SearchFieldMission(entityDungeon dungeon) {
		return Search(1, dungeon);
	}

	/// <summary>
	/// 中断データのルートが引けなければ無効
	/// </summary>
	public bool IsInvalidContinueData(entityDungeon dungeon) {
		if(dungeon == null || !dungeon.IsFieldMission()) {
			return false;
		}
		// Only field missions can be invalid; one is invalid when no route is found for party 1.
		return (SearchFieldMission(dungeon) == null);
	}

	/// <summary>
	/// フィールドミッション用に、ルートの移動時間を所要時間にした複製を返す
	/// </summary>
	public entityDungeon ModForFieldMission(int partyNo, entityDungeon dungeon) {
		navRouteSearchResult result = Search(partyNo, dungeon);
		if(result == null) {
			// Without a route, the original mission is returned unchanged. Otherwise a clone gets
			// the route time rounded up, so 12.2 seconds gives 13.
			return dungeon;
		}
		entityDungeon mod = dungeon.Clone();
		mod.necessary_time = Mathf.CeilToInt(GetRouteTotalTime(result, dungeon));
		return mod;
	}

	/// <summary>
	/// 区間の移動速度：ミッションの乗り物の素材なら乗り物、他は徒歩
	/// </summary>
	public float GetEdgeSpeed(navEdge edge, entityDungeon dungeon) {
		// An edge counts as ridden only when the mission has a vehicle and the edge's material
		// equals the vehicle's material.
		if(dungeon != null && dungeon.IsVehicle() && edge.GetEntity().material == dungeon.vehicleMaterial) {
			return transportCalculator.GetSpeed(dungeon.vehicleDBId);
		}
		return transportCalculator.GetWalkSpeed();
	}

	public float GetRouteTotalTime(navRouteSearchResult result, entityDungeon dungeon) {
		float total = 0.0f;
		// Edges are taken between neighbouring nodes, and a missing edge adds no time. A distance
		// of 100 at speed 4 plus 30 at speed 1 totals 55 seconds.
		for(int i = 0; i + 1 < result.nodeList.Count; i++) {
			navEdge edge = result.nodeList[i].GetEdge(result.nodeList[i + 1]);
			if(edge == null) {
				continue;
			}
			float speed = GetEdgeSpeed(edge, dungeon);
			total += (speed > 0.0f) ? edge.distance / speed : 0.0f;
		}
		return total;
	}

	/// <summary>
	/// 経過秒がどのノード区間にあたるか
	/// </summary>
	public RouteNodeInfo GetRouteNodeInfoFromTime(navRouteSearchResult result, entityDungeon dungeon, float seconds) {
		if(result == null) {
			return null;
		}
		float reaching = 0.0f;
		// last is the start node of the final edge. A route of fewer than two nodes skips the loop
		// and returns null.
		int last = result.nodeList.Count - 2;
		for(int i = 0; i <= last; i++) {
			navEdge edge = result.nodeList[i].GetEdge(result.nodeList[i + 1]);
			if(edge == null) {
				continue;
			}
			float speed = GetEdgeSpeed(edge, dungeon);
			float edgeTime = (speed > 0.0f) ? edge.distance / speed : 0.0f;
			// The first edge whose end time is past seconds is chosen, and past the end the last
			// edge is used, capped at the total. With edges of 10 and 20 seconds, 15 gives the
			// second edge with reaching 10 and targetSeconds 15. A value of 40 also gives it, with
			// targetSeconds 30.
			if(seconds < reaching + edgeTime || i == last) {
				RouteNodeInfo info = new RouteNodeInfo();
				info.now = result.nodeList[i];
				info.targetSeconds = Mathf.Min(seconds, reaching + edgeTime);
				info.speed = speed;
				info.nowToNextTime = edgeTime;
				info.nowReachingTime = reaching;
				return info;
			}
			reaching += edgeTime;
		}
		return null;
	}

	/// <summary>
	/// 指定秒以降で、乗り物と徒歩が切り替わる時間（無ければ到着時間）
	/// </summary>
	public float GetRouteChangeVehicleTimeFromTime(navRouteSearchResult result, entityDungeon dungeon, float seconds) {
		float reaching = 0.0f;
		bool first = true;
		bool preRide = false;
		for(int i = 0; i + 1 < result.nodeList.Count; i++) {
			navEdge edge = result.nodeList[i].GetEdge(result.nodeList[i + 1]);
			if(edge == null) {
				continue;
			}
			bool ride = (dungeon != null && dungeon.IsVehicle() && edge.GetEntity().material == dungeon.vehicleMaterial);
			// A change counts only at a node reached at or after seconds, where riding differs
			// from the previous edge. With walk 10 s, ride 20 s and walk 5 s, seconds 12 returns
			// 30 and seconds 5 returns 10.
			if(!first && ride != preRide && reaching >= seconds) {
				return reaching;
			}
			first = false;
			preRide = ride;
			float speed = GetEdgeSpeed(edge, dungeon);
			reaching += (speed > 0.0f) ? edge.distance / speed : 0.0f;
		}
		// With no later change, the total route time is returned.
		return reaching;
	}

	public void UpdateTravelChangeVehicleTime(navRouteUser user, float time) {
		user.changeVehicleTime = time;
	}

	/// <summary>
	/// 移動前の準備：ルートが読めるまで待ち、ルートを検索して表示する
	/// </summary>
	public IEnumerator StartTravel_for_FieldDungeon_LoadSetup(int partyNo, entityDungeon dungeon) {
		// This waits frame by frame until the route manager reports it is set up, then searches
		// and draws the route. Nothing is drawn if the search fails.
		while(!navRouteMng.isSetup) {
			yield return 0;
		}
		navRouteSearchResult result = Search(partyNo, dungeon);
		meshParty.CreateRoute(partyNo, result);
		yield break;
	}

	/// <summary>
	/// パーティをミッションのルートに乗せて移動を始める
	/// </summary>
	public void StartTravel_for_FieldDungeon(int partyNo, entityDungeon dungeon) {
		navRouteUser user = GetUser(partyNo);
		navRouteSearchResult result = GetSelectRoute(partyNo);
		// An existing successful selected route is reused, and a new search is made only
		// otherwise.
		if(result == null || !result.isSearchSuccess) {
			result = Search(partyNo, dungeon);
		}
		if(result == null) {
			return;
		}
		objMap obj = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.objectId);
		// Without the party's map object, the user is left unchanged.
		if(obj == null) {
			return;
		}

		user.mission = dungeon;
		// material comes from the route's first edge and continentid from its first node, so both
		// describe where travel starts.
		user.material = (eMATERIAL)result.GetFirstEdge().GetEntity().material;
		user.continentid = result.nodeList[0].GetEntity().continentid;

		// The map object is given the route's path id as a number, walking speed, and neither loop
		// nor round trip. A path script is then created from it.
		obj.routepathid = int.Parse(result.routepathid);
		obj.speed = transportCalculator.GetWalkSpeed();
		obj.loop = false;
		obj.roundtrip = false;

		navPathScript script = SingletonMonoBehaviour<navRouteMng>.instance.AddCreateScript(obj);
		// The event player is added to the script before Run is called.
		user.Event = new navRouteEventPlayer(user);
		user.script = script;
		script.AddEvent(user.Event);
		script.Run();

		SetGoalFlag(partyNo, dungeon.routeObjectIdE);
	}

	/// <summary>
	/// 移動スクリプトを外す（ユーザーのミッションは残る）
	/// </summary>
	public void CutScript(navRouteUser user) {
		if(user.script != null) {
			if(user.Event != null) {
				user.script.RemoveEvent(user.Event);
			}
			// The script is switched to Finish here rather than destroyed.
			user.script.ChangeState(PathScriptState.Finish);
		}
		objMap obj = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.objectId);
		if(obj != null) {
			// パス0でスクリプトはプールから外れる
			obj.routepathid = 0;
		}
		user.script = null;
		user.Event = null;
	}

	/// <summary>
	/// 移動を終える。到着なら終点、中止なら始点の拠点へパーティを置く
	/// </summary>
	public void GoalTravel(int partyNo, FinishType type, Action cb, bool isBossBattle) {
		navRouteUser user = GetUser(partyNo);
		entityDungeon mission = user.mission;
		// The mission is read before CutScript and user.Clear, because Clear nulls it and the jump
		// target depends on it.
		CutScript(user);

		navRouteSearchResult result = GetSelectRoute(partyNo);
		if(result != null) {
			// Monsters on the selected route are removed before the search map is cleared.
			result.DeleteMonsterAll();
		}
		GetSearchMap(partyNo).Clear();
		meshParty.DestroyRoute(partyNo);
		DestroyGoalFlag(partyNo);

		if(user.vehicleObjectId != null) {
			navUtil.UnrideVehicle(user.vehicleObjectId, true);
		}
		if(user.isRide) {
			navUtil.UnrideAvatar();
		}

		if(mission != null) {
			// Goal sends the party to the mission's end object, and UserCancel sends it back to
			// the start object.
			string baseObjectId = (type == FinishType.Goal) ? mission.routeObjectIdE : mission.routeObjectIdS;
			SingletonMonoBehaviour<navRouteMng>.instance.JumpParty(baseObjectId);
		}
		// Clear runs before the callback, so the callback sees the user with no mission.
		user.Clear();

		if(cb != null) {
			cb();
		}
	}

	/// <summary>
	/// ゴール地点に目印を付ける
	/// </summary>
	private void SetGoalFlag(int partyNo, string objectId) {
		DestroyGoalFlag(partyNo);
		objMap goal = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		if(goal != null) {
			goal.targetIcon = eTARGETICON.GOAL;
			goal.update = true;
			// The flag is recorded only when the goal object exists, so otherwise DestroyGoalFlag
			// has nothing to undo.
			goalFlags[partyNo] = objectId;
		}
	}

	public void DestroyGoalFlag(int partyNo) {
		string objectId;
		if(goalFlags.TryGetValue(partyNo, out objectId)) {
			objMap goal = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			// The icon is reset only if it is still GOAL, so an icon that other code set
			// afterwards is kept. The record is removed either way.
			if(goal != null && goal.targetIcon == eTARGETICON.GOAL) {
				goal.targetIcon = eTARGETICON.NONE;
				goal.update = true;
			}
			goalFlags.Remove(partyNo);
		}
	}

	/// <summary>
	/// 目的地到着の演出：パーティにカメラを向け、待ってから通知
	/// </summary>
	public void GoalDirection(int partyNo, Action cb, bool isBossBattle) {
		DestroyGoalFlag(partyNo);
		// The goal flag is removed before the camera wait. ArrivalDirection runs the same wait
		// without touching any flag.
		StartCoroutine(CoDirection(partyNo, cb));
	}

	/// <summary>
	/// 出発地点の演出
	/// </summary>
	public void ArrivalDirection(int partyNo, Action cb, bool isBossBattle) {
		StartCoroutine(CoDirection(partyNo, cb));
	}

	private IEnumerator CoDirection(int partyNo, Action cb) {
		navUtil.SetCameraTargetParty(partyNo);
		float wait = directionWaitSeconds;
		// This counts directionWaitSeconds down by frame time. A value of 0 or below calls back
		// without waiting a frame.
		while(wait > 0.0f) {
			wait -= Time.deltaTime;
			yield return 0;
		}
		if(cb != null) {
			cb();
		}
	}

	/// <summary>
	/// 乗り物の表示を今の状態に合わせ直す
	/// </summary>
	public void UpdatePlayerVehicle() {
		navRouteUser user = GetActiveUser();
		if(user == null || user.mission == null) {
			return;
		}
		// A mission with a vehicle id rides that vehicle, and one without rides the avatar itself.
		// When not riding, an existing vehicle object is only unridden, with false as the second
		// argument where GoalTravel passes true.
		if(user.isRide) {
			if(!string.IsNullOrEmpty(user.mission.vehicleId)) {
				navUtil.RideVehicle(user.mission.vehicleId);
			} else {
				navUtil.RideAvatar();
			}
		} else if(user.vehicleObjectId != null) {
			navUtil.UnrideVehicle(user.vehicleObjectId, false);
		}
	}
}
