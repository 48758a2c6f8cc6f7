/*
 * Helpers that reach into the game's singleton managers to place parties and their vehicles,
 * switch the player's avatar between walking and vehicle forms, steer the camera's tracking state,
 * pause or resume a route script, and pick and load a location's dungeon route. The player-side
 * helpers resolve their user through GetPlayerUser, which takes the active user and falls back to
 * party 1. Each vehicle helper writes the map record's position and rotation and then sets its
 * update flag. No state is kept here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using nav;

/// <summary>
/// ナビゲーション関係の便利関数
/// </summary>
public static class navUtil {

	/// <summary>
	/// ノード検索の条件
	/// </summary>
	public enum OperationType {
		Normal,
		WalkOnly,
	}

	/// <summary>注視ノードを使わない（ノードの既定値）</summary>
	public static int IgnoreLookNodeId { get { return -1; } }
	/// <summary>注視を無効にする</summary>
	public static int InvalidLookNodeId { get { return -2; } }
	/// <summary>注視位置を固定する</summary>
	public static int FixedPosLookNodeId { get { return -3; } }

	/// <summary>
	/// from→toの向き（y:北から時計回りの角度）
	/// </summary>
	public static Vector3 Direction(Vector3 fromNWH, Vector3 toNWH) {
		// DeltaAngle gives the shortest signed difference in -180..180, so going from x=350 to
		// x=10 yields dn=20 rather than -340.
		float dn = Mathf.DeltaAngle(fromNWH.x, toNWH.x);
		float dw = Mathf.DeltaAngle(fromNWH.y, toNWH.y);
		// Identical points have no heading, so a zero vector is returned instead of evaluating
		// Atan2(0, 0).
		if(dn == 0.0f && dw == 0.0f) {
			return Vector3.zero;
		}
		// The N difference is Atan2's second argument, so heading 0 points north and grows toward
		// W; for example dn=1, dw=1 gives y=45.
		return new Vector3(0.0f, Mathf.Atan2(dw, dn) * Mathf.Rad2Deg, 0.0f);
	}

	public static long ConvertSecondToTick(float seconds) {
		// The cast truncates toward zero; 1.5 seconds becomes 15,000,000 ticks.
		return (long)(seconds * TimeSpan.TicksPerSecond);
	}

	private static navRouteUser GetPlayerUser() {
		navRouteUser user = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
		if(user == null) {
			// Used when no user is active, so the player helpers still act on party 1.
			user = SingletonMonoBehaviour<navMng>.instance.GetUser(1);
		}
		return user;
	}

	/// <summary>
	/// 移動中のプレイヤーの移動計算（移動していなければnull）
	/// </summary>
	public static pathMoveModule GetPlayerScriptModule() {
		// Unlike GetPlayerUser there is no party-1 fallback: with no active user or no script the
		// result is null.
		navRouteUser user = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
		if(user == null || user.script == null) {
			return null;
		}
		return user.script.GetMoveModule();
	}

	/// <summary>
	/// パーティを移動させる（乗車中の乗り物も一緒に）
	/// </summary>
	public static void PartyMoveTo(int partyNo, Vector3 nwh) {
		// The party is placed first; a vehicle it rides is then moved to the same point and given
		// the party's rotation when the party record exists.
		SingletonMonoBehaviour<objMng>.instance.SetPartyNwh(partyNo, nwh);
		navRouteUser user = SingletonMonoBehaviour<navMng>.instance.GetUser(partyNo);
		if(user.vehicleObjectId != null) {
			objMap vehicle = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.vehicleObjectId);
			objMap party = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.objectId);
			if(vehicle != null) {
				vehicle.pos = nwh;
				if(party != null) {
					vehicle.rot = party.rot;
				}
				vehicle.update = true;
			}
		}
	}

	/// <summary>
	/// 乗り物オブジェクトに乗る
	/// </summary>
	public static void RideVehicle(string vehicleId) {
		if(string.IsNullOrEmpty(vehicleId)) {
			return;
		}
		navRouteUser user = GetPlayerUser();
		objMap vehicle = SingletonMonoBehaviour<dbObjMap>.instance.Get(vehicleId);
		if(vehicle == null) {
			return;
		}
		// The ride is recorded only after the vehicle record is found, and the vehicle is then
		// snapped to the party's position and rotation.
		user.vehicleObjectId = vehicleId;
		objMap party = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.objectId);
		if(party != null) {
			vehicle.pos = party.pos;
			vehicle.rot = party.rot;
			vehicle.update = true;
		}
	}

	/// <summary>
	/// 乗り物から降りる。returnVehicleなら乗り物を元の場所へ戻す
	/// </summary>
	public static void UnrideVehicle(string vehicleId, bool returnVehicle) {
		navRouteUser user = GetPlayerUser();
		// The ride is cleared only when it matches the given id, but the given vehicle is still
		// returned when returnVehicle is set.
		if(user.vehicleObjectId == vehicleId) {
			user.vehicleObjectId = null;
		}
		if(returnVehicle) {
			ReturnVehicle(vehicleId);
		}
	}

	public static void ReturnVehicle(string vehicleId) {
		if(string.IsNullOrEmpty(vehicleId)) {
			return;
		}
		objMap vehicle = SingletonMonoBehaviour<dbObjMap>.instance.Get(vehicleId);
		if(vehicle != null) {
			// Only the position goes back to posInitial; the rotation stays as it was.
			vehicle.pos = vehicle.posInitial;
			vehicle.update = true;
		}
	}

	/// <summary>
	/// アバターを乗り物姿にする
	/// </summary>
	public static void RideAvatar() {
		navRouteUser user = GetPlayerUser();
		// Without a mission the avatar is left unchanged.
		if(user.mission != null) {
			user.ChangeTransportAvatar(user.mission.vehicleDBId);
		}
	}

	public static void UnrideAvatar() {
		navRouteUser user = GetPlayerUser();
		user.ChangeTransportAvatar(dbVehicle.walkVehicleId);
	}

	public static void AvatarVisible(bool visible) {
		objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(GAMEDEFINE.AVATAR_OBJECT_ID);
		if(unit != null) {
			unit.gameObject.SetActive(visible);
		}
	}

	/// <summary>
	/// カメラでパーティを追う
	/// </summary>
	public static void SetCameraTargetParty(int partyNo) {
		SingletonMonoBehaviour<earthUI>.instance.trackingState.SetPlayerFollowMode(partyNo);
	}

	/// <summary>
	/// カメラが追っているパーティ（追っていなければ-1）
	/// </summary>
	public static int GetCameraTargetParty() {
		earthUI.CameraTrackingState state = SingletonMonoBehaviour<earthUI>.instance.trackingState;
		// -1 means the camera is not following any party.
		return state.IsParty() ? state.GetPartyNum() : -1;
	}

	public static void UnsetCameraTargetParty(int partyNo) {
		earthUI.CameraTrackingState state = SingletonMonoBehaviour<earthUI>.instance.trackingState;
		// The mode is cleared only while this very party is followed, so another party's tracking
		// is left alone.
		if(state.IsParty(partyNo)) {
			state.SetNoneMode();
		}
	}

	/// <summary>
	/// 複数オブジェクトの中心をカメラで見る
	/// </summary>
	public static void SetCameraTargetObjects(List<string> objectIds, float elevation, float distance) {
		if(objectIds == null) {
			return;
		}
		// Positions are summed after NWH2XYZ and the mean is converted back, rather than averaging
		// the angles themselves.
		Vector3 sum = Vector3.zero;
		int count = 0;
		foreach(string id in objectIds) {
			objMap obj = SingletonMonoBehaviour<dbObjMap>.instance.Get(id);
			if(obj != null) {
				sum += EarthUtil.NWH2XYZ(obj.pos);
				count++;
			}
		}
		// Ids with no map record are skipped and not counted; if none are found the camera is left
		// as it was.
		if(count == 0) {
			return;
		}
		Vector3 nwh = EarthUtil.XYZ2NWH(sum / count);
		// The H component of the mean is set to 0 before the target is set.
		nwh.z = 0.0f;
		SingletonMonoBehaviour<earthUI>.instance.setTarget(nwh, distance, elevation);
	}

	/// <summary>
	/// オブジェクトのルート移動を止める／再開する。スクリプトが無ければfalse
	/// </summary>
	public static bool SetPathScriptPause(string objectId, bool pause) {
		navPathScript script = SingletonMonoBehaviour<navRouteMng>.instance.GetScript(objectId);
		if(script == null) {
			return false;
		}
		// Pausing puts the script in Standby and resuming puts it in ExecutePath; true is returned
		// whenever a script exists.
		script.ChangeState(pause ? PathScriptState.Standby : PathScriptState.ExecutePath);
		return true;
	}

	/// <summary>
	/// 地点の未クリアの依頼で最初のもの
	/// </summary>
	public static entityDungeon GetNewDungeon(string objectId) {
		List<entityDungeon> dungeons = SingletonMonoBehaviour<dbDungeon>.instance.Get(objectId, false);
		if(dungeons == null) {
			return null;
		}
		foreach(entityDungeon dungeon in dungeons) {
			// The first dungeon in list order whose clear_count is zero or less is returned.
			if(dungeon.clear_count <= 0) {
				return dungeon;
			}
		}
		return null;
	}

	/// <summary>
	/// ダウンロード済みのフィールドミッションのルートを引いて表示する
	/// </summary>
	public static void LoadFieldMission(entityDungeon dungeon) {
		// The route is always searched and drawn for party 1.
		int partyNo = 1;
		navRouteSearchResult result = SingletonMonoBehaviour<navMng>.instance.Search(partyNo, dungeon);
		SingletonMonoBehaviour<navMng>.instance.GetMeshParty().CreateRoute(partyNo, result);
	}
}
