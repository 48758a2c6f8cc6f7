/*
 * Moves the player party along its selected route as an event state machine built on
 * navRouteEvent. Setup binds the party entity and the script's move module, registers
 * cbGetTransport so the module asks the selected route which transport each edge uses, and applies
 * vehicle speed and turn rate. AfterSetup then puts the module at the point on the route that
 * matches the time already travelled. The protected Event overrides handle the Wait, Stop, Battle
 * and Travel states that NextEvent selects. EventTravel handles land/sea material changes, copies
 * progress into the user, and hands off to Battle or ends the script at the goal.
 */
using UnityEngine;
using nav;

namespace nav
{
	public class navRouteEventPlayer : navRouteEvent {
		/// <summary>
		/// Map object for user.objectId. It is loaded only in EventTravel, so it is still null when
		/// Setup calls UpdateVehicleParam, and the speed assignment there is skipped.
		/// </summary>
		private objMap			obj;
		private navRouteUser	user;
		private entityParty		party;

		private pathMoveModule	module;

		/// <summary>
		/// Seconds left in the Wait state. Wait sets it and EventWait counts it down.
		/// </summary>
		private float			waitableTimer;
		/// <summary>
		/// Set by Stop and cleared by Start. EventStop keeps the Stop state only while this is
		/// true.
		/// </summary>
		private bool			eventStop;

		public navRouteEventPlayer(navRouteUser user) {
			this.user = user;
		}

		/// <summary>
		/// Values written to user.MoveMotionSpeed: 0.11 for walking, 1.0 for running and 0 for
		/// standing still.
		/// </summary>
		public float	MotionWalk { get { return 0.11f; } }
		public float	MotionRun { get { return 1.0f; } }
		public float	MotionStop { get { return 0.00f; } }

		public override void Setup(navPathScript script) {
			base.Setup(script);

			user.MoveMotionSpeed = MotionRun;
			party = SingletonMonoBehaviour<dbParty>.instance.GetUser(user.partyNo);
			module = script.GetMoveModule();

			module.RegistTransport(cbGetTransport);
			// The module runs BattleUpdate as its per-frame update for this event.
			module.FrameUpdateDelegate = module.BattleUpdate;

			user.isRide = false;
			// The party starts riding only if the mission uses a vehicle, the user already stands
			// on the vehicle's material, and the avatar counts as a vehicle.
			if(user.mission.IsVehicle() && (int)user.material == user.mission.vehicleMaterial) {
				if(user.IsAvatarVehicle()) {
					navUtil.RideAvatar();
					user.isRide = true;
				}
			}
			// isRide must be settled before this call, because it selects the mission vehicle or
			// the walking vehicle.
			UpdateVehicleParam(user.isRide);	// 速度の取得方法が変わる場合は、先にsetupする。

			// Records the current elapsed time as the moment the vehicle state changed.
			SingletonMonoBehaviour<navMng>.instance.UpdateTravelChangeVehicleTime(user, module.ElapsedTime);
		}

		public override void AfterSetup() {
			// Reads the search map under key 1. If that map, its selected route or the route's
			// path id is missing, the module keeps its current state.
			const int skey = 1;
			navRouteSearchMap searchMap = SingletonMonoBehaviour<navMng>.instance.GetSearchMap(skey);
			if(searchMap == null) {
				return;
			}

			navRouteSearchResult routeResult = searchMap.GetSelectRoute();
			if(routeResult == null || routeResult.routepathid == null) {
				return;
			}

			// The elapsed time is saved before Startup(0) moves the module back to the start of
			// the path. The saved value is then used to find where on the route the party should
			// be.
			float now = module.ElapsedTime;
			module.Startup(0.0f);		// パス開始位置へ

			navMng.RouteNodeInfo info = SingletonMonoBehaviour<navMng>.instance.GetRouteNodeInfoFromTime(routeResult, user.mission, now);
			if(info == null) {
				return;
			}

			// Restores the current node, elapsed time, speed, time to the next node and time
			// already spent on this segment.
			module.NowNode = info.now;
			module.ElapsedTime = info.targetSeconds;
			module.Speed = info.speed;
			module.GoalTime = info.nowToNextTime;
			module.ExecTime = info.targetSeconds - info.nowReachingTime;

			script.backupSpeed = info.speed;
			script.targetObject.speed = info.speed;

			// Fraction of the current segment already covered. Example: node reached at 40 s,
			// target time 46 s and a 20 s segment give (46-40)/20 = 0.3.
			float pct = (info.targetSeconds - info.nowReachingTime) / info.nowToNextTime;
			module.UpdateFromTimerate(pct);

			// Points the module from the current node toward the next one.
			module.Rotation = navUtil.Direction(module.NowNode.pos, module.NextNode.pos);
		}

		/// <summary>
		/// Picks the mission vehicle when riding, or the walking vehicle otherwise. Speed comes
		/// from transportCalculator and is set only when obj is loaded. The turn rate comes from
		/// the vehicle entity and is set only when that entity exists.
		/// </summary>
		private void UpdateVehicleParam(bool isRide) {
			string vehicleId;
			if(isRide) {
				vehicleId = user.mission.vehicleDBId;
			} else {
				vehicleId = dbVehicle.walkVehicleId;
			}
			entityVehicle vehicleEntity = SingletonMonoBehaviour<dbVehicle>.instance.Get(vehicleId);

			if(obj != null) {
				if(isRide) {
					obj.speed = SingletonMonoBehaviour<navMng>.instance.transportCalculator.GetSpeed(user.mission.vehicleDBId);
				} else {
					obj.speed = SingletonMonoBehaviour<navMng>.instance.transportCalculator.GetWalkSpeed();
				}
			}
			if(vehicleEntity != null) {
				script.GetMoveModule().RotationDegPerSec = vehicleEntity.rotDegPerSec;
			}
		}

		/// <summary>
		/// Transport callback for the move module. It returns FOOT when party user.partyNo has no
		/// selected route or the edge belongs to no section. Otherwise it returns the transport of
		/// the first section containing the edge.
		/// </summary>
		public eTRANSPORT cbGetTransport(navEdge edge) {
			navRouteSearchResult routeResult = SingletonMonoBehaviour<navMng>.instance.GetSelectRoute(user.partyNo);
			if(routeResult == null) {
				return eTRANSPORT.FOOT;
			}

			navRouteSearchSection section = routeResult.GetSection(edge);
			if(section == null) {
				return eTRANSPORT.FOOT;
			}

			return section.transport;
		}

		public void Wait(float waitSeconds) {
			NextEvent(State.Wait);
			waitableTimer = waitSeconds;
		}
		public void Stop() {
			NextEvent(State.Stop);
			eventStop = true;
		}
		/// <summary>
		/// Clears the stop flag and lets monster updates resume on user 1's selected route,
		/// reversing the flag set by navRouteMonster.Appear.
		/// </summary>
		public void Start() {
			eventStop = false;

			navRouteUser user = SingletonMonoBehaviour<navMng>.instance.GetUser(1);
			navRouteSearchResult routeResult = SingletonMonoBehaviour<navMng>.instance.GetSelectRoute(user.partyNo);
			if(routeResult != null) {
				routeResult.isStopMonsterUpdate = false;
			}
		}
		/// <summary>
		/// Restores the transport avatar and, when a mission exists, gets off both the vehicle and
		/// the avatar.
		/// </summary>
		public void Cancel() {
			user.ChangeTransportAvatar(user.vehicleDBId);

			if(user.mission != null) {
				navUtil.UnrideVehicle(user.mission.vehicleId, true);
				navUtil.UnrideAvatar();
			}
		}

		protected override void EventWait() {
			// Subtracts the frame time. Once the timer reaches zero it is clamped to 0 and the
			// event ends.
			waitableTimer -= Time.deltaTime;

			if(waitableTimer <= 0.0f) {
				waitableTimer = 0.0f;
				EndEvent();
			}
		}

		protected override void EventStop() {
			// Ends the event once Start has cleared eventStop. On every call, a moving user is set
			// to the stop motion, including the call that ends the event.
			if(!eventStop) {
				EndEvent();
			}
			if(user.IsMove) {
				user.MoveMotionSpeed = MotionStop;
			}
		}

		protected override void EventBattle() {
			// バトル中の戦闘予約確定など
			if(party.eEvent != ePARTY_EVENT.START_BATTLE) {
				EndEvent();
			}
		}

		protected override void EventTravel() {
			int moveid = user.partyNo;

			// Reloaded every frame, so the position sent to PartyMoveTo below is current.
			obj = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.objectId);

			// Runs only when the path material differs from the user's material. Because the
			// material is copied back at the end of this method, this happens once per transition.
			// Entering the vehicle material boards the vehicle; any other material leaves it.
			if(user.material != script.Material) {
				var oldtrans = user.material;
				var newtrans = script.Material;

				var start_sea = false;
				var end_sea = false;
				if(newtrans == (eMATERIAL)user.mission.vehicleMaterial) {
					if(user.mission != null) {
						navUtil.RideVehicle(user.mission.vehicleId);
					}
					user.moveSea = true;

					start_sea = true;
					user.isRide = true;
				} else {
					if(user.mission != null) {
						navUtil.UnrideVehicle(user.mission.vehicleId, false);
					}
					user.moveSea = false;

					end_sea = true;
					user.isRide = false;
				}

				// 時間切替と、パス変更時の遷移ミス防止。
				SingletonMonoBehaviour<navMng>.instance.UpdateTravelChangeVehicleTime(user, module.ElapsedTime);

				// Only NONE is handled: the dungeon BGM of sub party 1 is swapped in unless it is
				// already playing. A change that counts as boarding is excluded.
				switch(newtrans) {
				case eMATERIAL.NONE:
					if(!start_sea) {
						if(!SingletonMonoBehaviour<SoundMng>.instance.CheckPlayingBGMTag(SingletonMonoBehaviour<SubPartyMng>.instance.Get(1).GetDungeonBGM())) {
							SingletonMonoBehaviour<SoundMng>.instance.SwapBGM(SingletonMonoBehaviour<SubPartyMng>.instance.Get(1).GetDungeonBGM(), false, true, 1100);
						}
					}
					break;
				}

				euiBattlePauseMenu comp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
				// isDisp is true when there is no pause menu scene, or when that scene is
				// displayed.
				bool isDisp = comp == null || comp != null && comp.IsDisp();

				if(start_sea) {
					// 陸から海へ
					user.PlayEnvironmentSound(user.mission.GetVehicleTransport(), isDisp);
				} else if(end_sea) {
					// 海から陸へ
					user.PlayEnvironmentSound(GAMEDEFINE_EXT.DefaultEnvironmentTransport, isDisp);
				}

				// The previous object is kept because riding or unriding may change which object
				// user.objectId resolves to. The path id, speed, loop and roundtrip are copied
				// onto the reloaded object so the script keeps following the same path.
				objMap keep = obj;
				// The avatar itself boards or leaves only when the mission has no vehicle id.
				if(string.IsNullOrEmpty(user.mission.vehicleId)) {
					if(start_sea) {
						// 陸から海へ(AV)
						navUtil.RideAvatar();
					}
					else if(end_sea) {
						// 海から陸へ(AV)
						navUtil.UnrideAvatar();
					}
				}

				obj = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.objectId);
				if(obj != null) {
				 	if(keep != null) {
						obj.routepathid	= keep.routepathid;
						obj.speed		= keep.speed;
						obj.loop		= keep.loop;
						obj.roundtrip	= keep.roundtrip;
						script.targetObject = obj;
					}

					UpdateVehicleParam(user.isRide);
				}

				// The terrain tween and camera retarget are skipped while the BaseMng scene is
				// displayed.
				bool bTween = true;
				BaseMng comp2 = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if(comp2 != null && comp2.IsDisp()) {
					bTween = false;
				}
				if(bTween) {
					// 地形修整用のパラメータ変更
					if(newtrans == eMATERIAL.OCEAN) {
						// 陸から海へ
						SingletonMonoBehaviour<earthUI>.instance.setTargetParam(
							200.0f,
							30.0f,
							true
						);
					}else {
						if(oldtrans == eMATERIAL.OCEAN) {
							// 海から陸へ
							SingletonMonoBehaviour<earthUI>.instance.setDefaultTargetParam();
						}
					}
					// カメラ追尾対象の変更
					navUtil.SetCameraTargetParty(moveid);
				}

				// After boarding, the module turns to face along the current edge.
				if(start_sea) {
					// 現在のエッジによって、車両状態変更
					module.Rotation = navUtil.Direction(module.NowNode.pos, module.NextNode.pos);
				}
			}

			if(obj != null) {
				navUtil.PartyMoveTo(moveid, obj.pos);
			}

			// Order of priority: a battle starting, then reaching the goal, then normal progress.
			if(party.eEvent == ePARTY_EVENT.START_BATTLE) {
				NextEvent(State.Battle);
			} else if(script.IsGoal) {
				if(user.IsMove) {
					user.MoveMotionSpeed = MotionStop;
				}
				// At the goal the user stops and its script is cut.
				SingletonMonoBehaviour<navMng>.instance.CutScript(user);
			} else {
				if(user.moveSea && user.mission != null) {
					navUtil.RideVehicle(user.mission.vehicleId);
				}
				// Copies the module's continent, material and elapsed time into the user,
				// converting the time to ticks.
				user.continentid			= module.ContinentId;
				user.material				= (eMATERIAL)module.Material;
				user.MoveMotionSpeed	= MotionRun;

				user.travelNowTime = navUtil.ConvertSecondToTick(module.ElapsedTime);
			}
		}

		// 戦闘場面で即戦闘発生できるようにする
		public void ForceOffWaitExecute() {
			if(script != null) {
				script.ForceOffWaitExecute();
			}
		}
		// 即戦闘したとき、これをしないと再計算後の時間に戻ってしまう
		public void ForceUpdateTime() {
			if(module != null) {
				module.ForceUpdateTime();
			}
		}
		/// <summary>
		/// Returns Vector3.zero before Setup has bound a module.
		/// </summary>
		public Vector3 GetNextRot() {
			if(module != null) {
				return module.GetNextRot();
			} else {
				return Vector3.zero;
			}
		}
	}
}
