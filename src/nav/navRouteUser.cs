/*
 * Holds one party's travel state: the mission, its path script and event player, ride and sea
 * flags, vehicle id and an environment sound handle. IsTravel is true only while mission, script
 * and Event are all set. Clear drops all three together with the sound. GetVehicle prefers the
 * mission's vehicle while riding. Otherwise it falls back to the vehicleDBId entry in the vehicle
 * table.
 */
using UnityEngine;

namespace nav
{
	/// <summary>
	/// ルート移動するパーティ一組の状態
	/// 0:システム管理 1~:パーティ管理 (navRouteSearchMapと同じ番号)
	/// </summary>
	public class navRouteUser {
		public	int					partyNo;
		public	entityDungeon		mission;
		public	navPathScript		script;
		public	navRouteEventPlayer	Event;

		public	bool				isRide;
		public	bool				moveSea;
		public	eMATERIAL			material;
		public	string				continentid;
		/// <summary>移動開始からの経過（tick）</summary>
		public	long				travelNowTime;
		/// <summary>乗り物の切替が決まった移動時間（秒）</summary>
		public	float				changeVehicleTime;

		/// <summary>
		/// This starts as walking, and ChangeTransportAvatar also maps a null or empty id back to
		/// walking.
		/// </summary>
		public	string				vehicleDBId = dbVehicle.walkVehicleId;
		public	string				vehicleObjectId;

		public	bool				canPlayEnvironmentSound;
		/// <summary>
		/// A value of -1 means no sound handle, and the pause, resume and stop methods all check
		/// for it.
		/// </summary>
		private	int					environmentSoundId = -1;
		private	float				moveMotionSpeed;

		public navRouteUser(int partyNo) {
			this.partyNo = partyNo;
		}

		/// <summary>
		/// パーティのオブジェクトID
		/// </summary>
		public string objectId { get {
			return SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(partyNo);
		} }

		/// <summary>
		/// 歩きモーションの再生速度
		/// </summary>
		public float MoveMotionSpeed {
			get { return moveMotionSpeed; }
			set {
				moveMotionSpeed = value;
				// The speed is stored even when the party unit or its Animator is missing. Only
				// the first Animator found under the unit is changed.
				objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objectId);
				if(unit != null) {
					Animator anim = unit.GetComponentInChildren<Animator>();
					if(anim != null) {
						anim.speed = value;
					}
				}
			}
		}

		public bool IsTravel() {
			return (mission != null && script != null && Event != null);
		}

		public bool IsMove { get {
			// The party is moving only while travelling with a script that has not reached its
			// goal.
			return IsTravel() && !script.IsGoal;
		} }

		/// <summary>
		/// 乗り物を使わずアバター自身が乗り物になるミッションか
		/// </summary>
		public bool IsAvatarVehicle() {
			return (mission != null && mission.IsVehicle() && string.IsNullOrEmpty(mission.vehicleId));
		}

		public entityVehicle GetVehicle() {
			if(isRide && mission != null) {
				entityVehicle vehicle = mission.GetEntityVehicle();
				if(vehicle != null) {
					return vehicle;
				}
			}
			// Not riding, no mission, or no mission vehicle all fall back to the vehicleDBId
			// entry.
			return SingletonMonoBehaviour<dbVehicle>.instance.Get(vehicleDBId);
		}

		/// <summary>
		/// 戦闘背景：乗車中は乗り物の背景、それ以外はミッションの背景
		/// </summary>
		public string GetBGId() {
			if(isRide) {
				entityVehicle vehicle = GetVehicle();
				if(vehicle != null && !string.IsNullOrEmpty(vehicle.bgId)) {
					return vehicle.bgId;
				}
			}
			// A riding party whose vehicle has no background id uses the mission's background
			// instead. With no mission, the result is null.
			return (mission != null) ? mission.bg : null;
		}

		/// <summary>
		/// パーティメンバーの乗り物を替える
		/// </summary>
		public void ChangeTransportAvatar(string vehicleDBId) {
			if(string.IsNullOrEmpty(vehicleDBId)) {
				vehicleDBId = dbVehicle.walkVehicleId;
			}
			this.vehicleDBId = vehicleDBId;
			SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNo);
			if(party != null && party.m_members != null) {
				foreach(SubChara chara in party.m_members) {
					chara.SetTransporter(vehicleDBId);
				}
			}
		}

		/// <summary>
		/// 移動手段に合った環境音を鳴らす（isDisp=falseなら一時停止で用意だけする）
		/// </summary>
		public void PlayEnvironmentSound(eTRANSPORT transport, bool isDisp) {
			// Any earlier sound is stopped first, so at most one handle is kept. When sounds are
			// not allowed, the call only stops.
			StopEnvironmentSound();
			if(!canPlayEnvironmentSound) {
				return;
			}
			string label;
			switch(transport) {
			case eTRANSPORT.SHIP:
			case eTRANSPORT.OUTSIDE_SHIP_MOVE:
				label = eSE.MISSION_STEP_SHIP;
				break;
			case eTRANSPORT.NONE:
			case eTRANSPORT.WALK:
				label = eSE.MISSION_STEP_WALK;
				break;
			default:
				label = eSE.MISSION_STEP_HORSE;
				break;
			}
			environmentSoundId = SingletonMonoBehaviour<SoundMng>.instance.PlaySE(label);
			// With isDisp false, the sound is started and paused at once, ready for
			// ResumeEnvironmentSound.
			if(!isDisp) {
				PauseEnvironmentSound();
			}
		}

		public void PauseEnvironmentSound() {
			if(environmentSoundId >= 0) {
				SingletonMonoBehaviour<SoundMng>.instance.Pause(environmentSoundId);
			}
		}

		public void ResumeEnvironmentSound() {
			// Resume also requires canPlayEnvironmentSound, so a paused sound stays paused once
			// sounds are turned off.
			if(environmentSoundId >= 0 && canPlayEnvironmentSound) {
				SingletonMonoBehaviour<SoundMng>.instance.Resume(environmentSoundId);
			}
		}

		public void StopEnvironmentSound() {
			if(environmentSoundId >= 0) {
				SingletonMonoBehaviour<SoundMng>.instance.Stop(environmentSoundId);
				environmentSoundId = -1;
			}
		}

		/// <summary>
		/// 移動終了時の片付け
		/// </summary>
		public void Clear() {
			// vehicleDBId, vehicleObjectId, material, continentid and the motion speed are left as
			// they are.
			StopEnvironmentSound();
			mission = null;
			script = null;
			Event = null;
			isRide = false;
			moveSea = false;
			travelNowTime = 0L;
			changeVehicleTime = 0.0f;
			canPlayEnvironmentSound = false;
		}
	}
}
