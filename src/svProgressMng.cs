/*
 * Builds the timed event schedule for a party's mission, starts that mission on the session
 * server, and removes the schedule once the run is over. CoroutineProgressDone turns a dungeon
 * record into entityProgressDetails entries on a running clock: start, an optional movie,
 * encounters, a boss, and then an arrival or a finish. It then stores an entityProgress header and
 * starts the mission through sessionData, adding sync and wait steps in multiplayer. The other
 * request methods run as coroutines that wait one frame and then report the stored state through
 * the caller's callbacks. Update calls JudgeDelete every frame, which deletes a party's progress
 * once its window is closed and applies the clear or revert results. AddTime, GetTime and SetTime
 * move party 1's clock, which JudgeDelete reads.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Earth.Multi;

/// <summary>
/// Requests run as coroutines started on this component, so they need the object to be active.
/// </summary>
public class svProgressMng : SingletonMonoBehaviour<svProgressMng>
{
	/// <summary>
	/// Replaced on each new start in CoroutineProgressDone. The wait loops there read this field
	/// rather than a local, so they follow whichever session object it holds at the time.
	/// </summary>
	public SessionData_Mission sessionData = null;

	public enum eProgressType
	{
		IS_MISSION_PROGRESS,
	}

	/// <summary>
	/// Arguments for RequestIsProgress. The same object is handed back to both callbacks, so the
	/// caller can tell its requests apart.
	/// </summary>
	public class paramRequestIsProgress
	{
		public int partynum;
		public callbackIsProgress cb;
		public callbackFinishProgress cbFinish;

		public paramRequestIsProgress(int partynum, callbackIsProgress cb, callbackFinishProgress cbFinish = null)
		{
			this.partynum = partynum;
			this.cb = cb;
			this.cbFinish = cbFinish;
		}
	}
	public delegate void callbackFinishProgress (paramRequestIsProgress request);

	/// <summary>
	/// The shown code always passes comm as true. done tells whether a progress record exists for
	/// partynum at the moment of the call.
	/// </summary>
	public delegate void callbackIsProgress (paramRequestIsProgress request,  bool comm,  bool done);

	public void RequestIsProgress(paramRequestIsProgress request)
	{
		StartCoroutine(CoroutineIsProgress(request));
	}

	/// <summary>
	/// Waits one frame and then reports whether the party has progress. If cbFinish is set, it
	/// polls every frame until the record is gone or a forced end is flagged. It calls cbFinish in
	/// both cases, so cbFinish alone does not mean the run ended normally.
	/// </summary>
	public IEnumerator CoroutineIsProgress(paramRequestIsProgress request)
	{
		yield return null;
		if (request.cb != null) {
			// 進行中か判定が終わったかどうかのコールバック.
			request.cb (request, true,  dbProgress.instance.Is (request.partynum));
		}
		if (request.cbFinish != null) {
			while( dbProgress.instance.Is( request.partynum ) ){
				if (SubPartyMng.instance.m_isForceEnd) {
					break;
				}	
				yield return null;
			}
			request.cbFinish (request);
		}
	}
	/// <summary>
	/// Arguments for starting a mission. baggageItems and baggageCooking may be null; the matching
	/// copy steps are then skipped.
	/// </summary>
	public class paramRequestProgressDone
	{
		public int partynum;
		public string dungeonid;
		public int dungeonindex;
		public List<infoItem> baggageItems;
		public List<string> baggageCooking;
		public string	myselfCooking;

		public bool isFriend;
		public string friendId;

		public callbackRequestProgressDone cb;

		public paramRequestProgressDone(int partynum, string dungeonid, int dungeonindex, List<infoItem> baggageItems, List<string> pBaggageCooking, string pMySelfCooking, bool p_isFriend,string p_friendId, callbackRequestProgressDone cb)
		{
			this.partynum = partynum;
			this.dungeonid = dungeonid;
			this.dungeonindex = dungeonindex;
			this.baggageItems = baggageItems;
			this.baggageCooking = pBaggageCooking;
			this.myselfCooking = pMySelfCooking;

			this.isFriend = p_isFriend;
			this.friendId = p_friendId;

			this.cb = cb;
		}
	}
	public delegate void callbackRequestProgressDone (paramRequestProgressDone request,  bool comm,  bool done);

	public void RequestProgressDone(paramRequestProgressDone request)
	{
		StartCoroutine(CoroutineProgressDone(request));
	}

	/// <summary>
	/// Acts only when the party has no progress yet and the dungeon record exists; otherwise it
	/// ends without calling cb. It first lays all events on a clock that starts at zero and
	/// registers the progress. It then waits for member data and, unless a saved run is being
	/// continued, starts the mission on the server.
	/// </summary>
	public IEnumerator CoroutineProgressDone(paramRequestProgressDone request)
	{
		nav.navRouteSearchResult searchResult = null;

		if (dbProgress.instance.Is (request.partynum) == false) {
			entityDungeon dungeon = dbDungeon.instance.Get (request.dungeonid, request.dungeonindex);
			if (dungeon != null) {
				if (dungeon.IsFieldMission ()) {
					// Field missions get a dungeon record adjusted for this party, and every later
					// step uses the adjusted record.
					dungeon = navMng.instance.ModForFieldMission (request.partynum, dungeon);
				}

				// Fresh infoItem copies of the baggage are built here and sent to the server start
				// calls. The caller's own objects go into progress.baggageItems further down.
				List<infoItem> baggageItems = new List<infoItem> ();
				if (request.baggageItems != null) {
					foreach (infoItem info in request.baggageItems) {
						baggageItems.Add (new infoItem (info.mItem.id, info.num, info.param));
					}
				}

				sessionData = new SessionData_Mission (1, dungeon.IsFieldMission () ? 0 : 1); // フィールドミッションならイベントID0を使う.

				// A route is searched only for a new field run. On continue or in a dungeon,
				// searchResult stays null, so the movie uses the 2-second default and the vehicle
				// check is skipped.
				if (!SubResumeParty.instance.IsContinue () && !sessionData.isDungeon) {
					searchResult = navMng.instance.SearchFieldMission (dungeon);
				}
				
				string progressid = dbProgress.instance.CreateID ();
				entityProgressDetails progress_details = null;

				bool isRideVehicle = false;
				TimeSpan timespanCurrent = TimeSpan.Zero;

				// A copy is needed because SubGuarantees lowers the counts in place, and the
				// dungeon's own enemy entries must keep their values.
				List<entityIdVal> guarantees = DuplicateList (dungeon.enemy);
	
				// The start event sits at time zero and is added before any other event.
				progress_details = new entityProgressDetails ();
				progress_details.timespan = TimeSpan.Zero;
				progress_details.type = 1;
				if (dungeon.type == eMISSION_TYPE.DUNGEON) {
					progress_details.eventid = "START_FIELD";
				} else {
					progress_details.eventid = "START_DUNGEON";
				}
				progress_details.logspan = TimeSpan.Zero;
				dbProgressDetails.instance.Add (request.partynum, progress_details, true);

				// An opening mission not yet cleared forces its start map object on and raises its
				// load priority. It also adds a movie event at 2 seconds, or at the route's
				// vehicle change time when a route was found.
				if( dungeon.IsOpeningMission() && dungeon.isCleared == false ){
					objMap map = dbObjMap.instance.Get( dungeon.routeObjectIdS );
					if( map != null ){
						dbObjMap.instance.SetAbsolute( map, true );
						objUnit unit = objMng.instance.GetUnit( map.id );
						if( unit != null ){
							unit.ChangeLoadPriority( (int)eLOAD_PRIORITY.VHI );
						}
					}
					float time = 2.0f;
					if( searchResult != null ){
						time = navMng.instance.GetRouteChangeVehicleTimeFromTime( searchResult, dungeon, 0.0f );
					}
					progress_details = new entityProgressDetails ();
					progress_details.timespan = TimeSpan.FromSeconds (time);
					progress_details.type = 1;
					progress_details.eventid = "MOVIE";
					progress_details.logspan = TimeSpan.Zero;
					dbProgressDetails.instance.Add (request.partynum, progress_details, true);
				}

				// グループの数だけ敵を設定.
				for (int i = 0; i < dungeon.encounters.Count; ++i) {
					string groupId = dungeon.encounters [i];
					if (dbEncounterEnemy.instance.IsGroup (groupId)) {
						// グループ.
						guarantees = CheckGuarantees (guarantees);
						entityEncounterEnemy enemy = dbEncounterEnemy.instance.RandomGroupArea (groupId, null, guarantees);

						string treasureBoxId = null;
						string dropId = null;
						int dropNum = 0;
						timespanCurrent += TimeSpan.FromSeconds (dungeon.GetInterval (i));
						progress_details = new entityProgressDetails ();
						progress_details.timespan = timespanCurrent;
						progress_details.type = 2;
						progress_details.enemyTeamId = enemy.teamId;
						// In a dungeon session only the first enemy of the rolled team is kept.
						if (sessionData.isDungeon) {
							progress_details.enemyid1 = enemy.enemy1;
							progress_details.enemyid2 = null;
							progress_details.enemyid3 = null;
						} else {
							progress_details.enemyid1 = enemy.enemy1;
							progress_details.enemyid2 = enemy.enemy2;
							progress_details.enemyid3 = enemy.enemy3;
						}
						progress_details.treasureBoxId = treasureBoxId;
						progress_details.itemid1 = dropId;
						progress_details.itemnum1 = dropNum;
						dbProgressDetails.instance.Add (request.partynum, progress_details, true);

						// Each slot that matches a guaranteed id uses up one of its count. A null
						// or unmatched slot changes nothing.
						SubGuarantees (guarantees, enemy.enemy1);
						SubGuarantees (guarantees, enemy.enemy2);
						SubGuarantees (guarantees, enemy.enemy3);
					} else {
						// 宝箱.
						string treasureBoxId = null;
						string dropId = null;
						int dropNum = 0;
						timespanCurrent += TimeSpan.FromSeconds (dungeon.GetInterval (i));
						progress_details = new entityProgressDetails ();
						progress_details.timespan = timespanCurrent;
						// Type 3 marks a non-group encounter, and its logspan reserves the pickup
						// time after it.
						progress_details.type = 3;
						progress_details.enemyTeamId = null;
						progress_details.enemyid1 = treasureBoxId;
						progress_details.treasureBoxId = treasureBoxId;
						progress_details.itemid1 = dropId;
						progress_details.itemnum1 = dropNum;
						progress_details.logspan = TimeSpan.FromSeconds (GAMEDEFINE.TIME_GET_TREASURE);
						dbProgressDetails.instance.Add (request.partynum, progress_details, true);
					}
					yield return null;
				}

				// ボスの出現.
				if (!string.IsNullOrEmpty (dungeon.boss1) || !string.IsNullOrEmpty (dungeon.boss2) || !string.IsNullOrEmpty (dungeon.boss3)) {
					string treasureBoxId = null;
					string dropId = null;
					int dropNum = 0;
					// The boss comes one last interval after the final encounter and carries the
					// boss HP values. It is type 2 like the battles, so it also receives a log id
					// below.
					timespanCurrent += TimeSpan.FromSeconds (dungeon.GetLastInterval ());
					progress_details = new entityProgressDetails ();
					progress_details.timespan = timespanCurrent;
					progress_details.type = 2;
					progress_details.eventid = "b";
					progress_details.enemyid1 = dungeon.boss1;
					progress_details.enemyid2 = dungeon.boss2;
					progress_details.enemyid3 = dungeon.boss3;
					progress_details.enemyHp1 = dungeon.bossHp1;
					progress_details.enemyHp2 = dungeon.bossHp2;
					progress_details.enemyHp3 = dungeon.bossHp3;
					progress_details.treasureBoxId = treasureBoxId;
					progress_details.itemid1 = dropId;
					progress_details.itemnum1 = dropNum;
					dbProgressDetails.instance.Add (request.partynum, progress_details, true);
					yield return null;
				}

				// ロケーションの到着イベント.
				if (dungeon.type == eMISSION_TYPE.DUNGEON) {
					// A DUNGEON-type record ends one more last interval later at routeObjectIdE.
					// It gets a DISCOVERY event when the map object exists and is neither known
					// nor cleared; otherwise it gets ARRIVAL, including when the object is
					// missing.
					objMap map = dbObjMap.instance.Get (dungeon.routeObjectIdE);
					timespanCurrent += TimeSpan.FromSeconds (dungeon.GetLastInterval ());
					sessionData.isDiscovery = false;
					if (map != null) {
						sessionData.isDiscovery = ((map.discovery == (int)eDISCOVERY.KNOWN || map.discovery == (int)eDISCOVERY.CLEARED) == false);
						if (sessionData.isDiscovery) {
							progress_details = new entityProgressDetails ();
							progress_details.timespan = timespanCurrent;
							progress_details.type = 1;
							progress_details.eventid = "DISCOVERY";
							progress_details.enemyid1 = dungeon.routeObjectIdE;
							dbProgressDetails.instance.Add (request.partynum, progress_details, true);
						} else {
							progress_details = new entityProgressDetails ();
							progress_details.timespan = timespanCurrent;
							progress_details.type = 1;
							progress_details.eventid = "ARRIVAL";
							progress_details.enemyid1 = dungeon.routeObjectIdE;
							dbProgressDetails.instance.Add (request.partynum, progress_details, true);
						}
					} else {
						progress_details = new entityProgressDetails ();
						progress_details.timespan = timespanCurrent;
						progress_details.type = 1;
						progress_details.eventid = "ARRIVAL";
						progress_details.enemyid1 = dungeon.routeObjectIdE;
						dbProgressDetails.instance.Add (request.partynum, progress_details, true);
					}
				} else {
					// 終了予定.
					timespanCurrent += TimeSpan.FromSeconds (1);
					// Other types end one second after the last event, and the logspan leaves time
					// for the end effect.
					progress_details = new entityProgressDetails ();
					progress_details.timespan = timespanCurrent;
					progress_details.type = 1;
					progress_details.eventid = "FINISH";
					progress_details.logspan = TimeSpan.FromSeconds (GAMEDEFINE.TIME_DUNGEON_END); // 最後に演出.
					dbProgressDetails.instance.Add (request.partynum, progress_details, true);
				}

				// Events are sorted by time so that the log ids below follow play order.
				List<entityProgressDetails> listTmp = dbProgressDetails.instance.Get (request.partynum);
				listTmp.Sort( delegate( entityProgressDetails a, entityProgressDetails b ) {
						return (int)(a.timespan.TotalSeconds - b.timespan.TotalSeconds);
					});

				entityProgress progress = new entityProgress();
				progress.id = progressid;
				progress.partynum = request.partynum;
				progress.dungeonid = request.dungeonid;
				progress.dungeonindex = request.dungeonindex;
				progress.nowtime = TimeSpan.Zero;
				// The final clock value is the run's total length, which JudgeDelete compares
				// against nowtime.
				progress.timetotal = timespanCurrent;
				if (request.baggageItems != null) {
					foreach (infoItem info in request.baggageItems) {
						progress.baggageItems.Add (info.mItem.id, info);
					}
				}

				// The cooking list is emptied or created and then refilled from the request, so
				// only the requested ids remain.
				if (request.baggageCooking != null) {
					if (progress.baggageCooking == null) {
						progress.baggageCooking = new List<string> ();
					} else {
						progress.baggageCooking.Clear ();
					}

					foreach (string id in request.baggageCooking) {
						progress.baggageCooking.Add (id);
					}
				}

				// The header is added only after every detail exists, so a poll of dbProgress.Is
				// during the yields above still returns false.
				dbProgress.instance.Add (request.partynum, progress);

				// Type 2 events (battles and boss) get log ids numbered from 1 in time order, and
				// their logspan is reset to zero. With progress id P and three battles, the ids
				// become P_1, P_2 and P_3.
				int progEnemy = 1;
				for (int i = 0; i < listTmp.Count; ++i) {
					entityProgressDetails detailTmp = listTmp [i];
					if (detailTmp.type == 2) {
						// 敵エンカウント.
						string logid = progressid + "_" + progEnemy;
						detailTmp.logid = logid;
						detailTmp.logspan = TimeSpan.Zero;
						progEnemy++;
					}
				}

				// 進行状況が変更した。
				ResumeProgressDetail( request.partynum );
				// On continue, the schedule has just been swapped for the saved details, so cb
				// reports the resumed run. done is true once the header exists.
				if (request.cb != null) {
					request.cb (request, true,  dbProgress.instance.Is (request.partynum));
				}
				// DBが読み込めるまで待つ.
				while( dbMember.instance.IsValid() == false ){
					yield return null;
				}
				// Only a new run is announced to the server, and only after the loop above finds
				// member data loaded.
				if (SubResumeParty.instance.IsContinue () == false) { // 継続時は送信しない.
					if (sessionData.isDungeon) {
						QuestMng.instance.ReceivePreMission (dungeon.objectId, dungeon.index);
						SessionMng.instance.QuestAccept ();

						// Resume data for party 1 is saved at Start timing and encoded. The
						// single-player dungeon start sends it, and the multiplayer path saves it
						// too.
						SubParty party = SubPartyMng.instance.Get (1);
						party.SaveResumeData (1, SubResumeParty.Timing.Start, false);
					
						string resumeData = SubResumeParty.instance.ToBase64 ();

						// In multiplayer, all players sync first. The host then sends the room's
						// players to the server, while every other client only calls
						// ExplorationInit.
						if (SubPartyMng.instance.connect.IsMulti ()) {
							//同期を合わせる
							yield return CoroutineMng.Start (SubPartyMng.instance.connect.SyncWait ());

							//入室時、全員のデータを呼び出したので、stoerylinder情報は最新の情報になっています
							PlayerInfo host = MultiPlayMng.instance.GetHostPlayer ();

							//ストーリーリーダー側がStoryLeaderIDリストを送信する
							if (host != null && host.userCode == dbUser.instance.GetUserCode (null)) {
								// A host missing from the story leader list leaves the room
								// through dialog 2, and the start stops here.
								if (!SubPartyMng.instance.connect.IsStoryLeader ()) { //リストに入っていなかったらしゅうりょう
									Earth.Multi.Scene.OnMultiLeaveDialog (2);
									yield break;
								}
								//通信

								List<commMultiSyncUser> syncmember = new List<commMultiSyncUser> ();
								// Only players flagged enable are sent, and both lists hold the
								// same players in the same order.
								List<commMultiInfo> MultiInfo = new List<commMultiInfo> ();
								Dictionary<PlayListKey, PlayerInfo> infoList = MultiPlayMng.instance.GetPlayerList ();
								foreach (KeyValuePair<PlayListKey, PlayerInfo> info in infoList) {
									if (info.Value.enable) {
										commMultiInfo Multi = new commMultiInfo ();
										Multi.userCode = info.Value.userCode;
										Multi.food = info.Value.food;
										Multi.items = info.Value.items;
										MultiInfo.Add (Multi);
										commMultiSyncUser syncmem = new commMultiSyncUser ();
										syncmem.userCode = info.Value.userCode;
										syncmem.characterId = (int)info.Value.characterId;
										syncmem.foodId = info.Value.food;
										syncmember.Add (syncmem);
									}
								}
								// bsync is a local captured by the callback lambda, so the wait
								// loop below sees it flip when the room sync reply arrives. If the
								// connection is already gone or a forced end is set, no request is
								// sent and the loop exits through the dialog.
								bool bsync = false;
								if (SubPartyMng.instance.connect.IsMulti () && !SubPartyMng.instance.m_isForceEnd) {
									// 同期のため再度ルームに入室する
									SessionMng.instance.RoomSyncUser (new CBCommData ((CommData data) => {
										// The reply's token list is forwarded to the other players
										// in an HC_MULTI_TOKEN message, together with a LogOff
										// flag.
										System.Collections.IList TokenList = SessionUtil.JsonToExplorationMultiSyncUser (data);
										MultiPlayMng.instance.CreateProtocol ("HC_MULTI_TOKEN", (string ParentKey) => {
											MultiPlayMng.instance.AddParam (ParentKey, "TokenList", TokenList);
											MultiPlayMng.instance.AddParam (ParentKey, "LogOff", true);
											MultiPlayMng.instance.SendMsg(false);
											MultiPlayMng.instance.CompleteMsg (ParentKey);
										});
										bsync = true;
									}), MultiPlayMng.instance.sRoomName, syncmember);
								}
								while (!bsync) {
									if (!SubPartyMng.instance.connect.IsMulti () || SubPartyMng.instance.m_isForceEnd) {
										Earth.Multi.Scene.OnMultiLeaveDialog (2);
										yield break;
									}
									yield return null;
								}
								//一回目だけ
								//TimeStampになってしまう可能性が大きい
								sessionData.API_ExplorationMultiStart (dungeon.objectId, dungeon.index, MultiInfo, MultiPlayMng.instance.sRoomName);

							} else {
								SessionMng.instance.ExplorationInit (null, 0);
							}
							// Host and guests both wait here for the dungeon start to finish. They
							// leave through dialog 2 if the connection drops or a forced end is
							// set.
							while (!sessionData.isFinishExplorationDungeonStart) {		//ロック解除
								if (!SubPartyMng.instance.connect.IsMulti () || SubPartyMng.instance.m_isForceEnd) {
									Earth.Multi.Scene.OnMultiLeaveDialog (2);
									yield break;
								}
								yield return null;
							}
							//マルチ状態カット時必須
							sessionData.API_ExplorationMultiMissionStart (MultiPlayMng.instance.sRoomName, baggageItems, request.myselfCooking);

							while (!sessionData.isFinishExplorationMultiMissionStart) {
								if (!SubPartyMng.instance.connect.IsMulti () || SubPartyMng.instance.m_isForceEnd) {
									Earth.Multi.Scene.OnMultiLeaveDialog (2);
									yield break;
								}
								yield return null;
							}
							// Food is used only after the multi mission start has finished.
							SubPartyMng.instance.UseFood (request);

							//入室時、全員のデータを呼び出したので、stoerylinder情報は最新の情報になっています
							yield return CoroutineMng.Start (SubPartyMng.instance.connect.SyncWait ());
							// After a second sync, the run is abandoned if the host is no longer a
							// story leader.
							if (!SubPartyMng.instance.connect.IsHostStoryLeader ()) { //リストに入っていなかったらしゅうりょう
								Earth.Multi.Scene.OnMultiLeaveDialog (2);
								yield break;
							}
							//復帰データ更新
							if (host != null && host.userCode == dbUser.instance.GetUserCode (null)) {
								// The host sends the user codes of the players still enabled, so
								// the battle's member list matches the room.
								List<string> onlineId = new List<string> ();
								Dictionary<PlayListKey, PlayerInfo> OnlineList = MultiPlayMng.instance.GetPlayerList ();
								foreach (KeyValuePair<PlayListKey, PlayerInfo> info in OnlineList) {
									if (info.Value.enable) {
										onlineId.Add (info.Value.userCode);
									}
								}
								sessionData.API_ExplorationMultibattleUpdateUser (onlineId);

							}

						} else {
							// The single-player dungeon start sends the encoded resume data along
							// with the baggage copies and the friend choice.
							sessionData.API_ExplorationDungeonStart (dungeon.objectId, dungeon.index, request.friendId, baggageItems, request.myselfCooking, resumeData, request.isFriend);
						
						}
					} else {
						// 車を所有中.
						if (searchResult != null) {
							// The vehicle flag is set only when the searched route rides from its
							// first step; without a route it stays false.
							if (searchResult.IsRideFromBeginning (dungeon)) {
								isRideVehicle = true;
							}
						}
						// Field runs accept the destination object as the mission, at index 0.
						QuestMng.instance.ReceivePreMission (dungeon.routeObjectIdE, 0);
						SessionMng.instance.QuestAccept ();

						SubParty party = SubPartyMng.instance.Get(1);
						party.SaveResumeData(1, SubResumeParty.Timing.Start, false);
					
						string resumeData = SubResumeParty.instance.ToBase64();

						sessionData.API_ExplorationFieldStart (dungeon.objectId, dungeon.index, request.friendId, baggageItems, request.myselfCooking, resumeData, request.isFriend, isRideVehicle);
						objMng.instance.ChangeDiscovery (dungeon.routeObjectIdE, eDISCOVERY.KNOWN); // 「訪れた」に変更しておく.
					}
				} else {
					// On continue nothing is sent to the server. A field destination is marked
					// visited again, and the encounter position is restored from the resume data.
					if (sessionData.isDungeon == false) {
						objMng.instance.ChangeDiscovery (dungeon.routeObjectIdE, eDISCOVERY.KNOWN); // 「訪れた」に変更しておく
					}
					sessionData.encounterStatus = SubResumeParty.instance.encounterStatus;
					sessionData.encounterNo = SubResumeParty.instance.encounterNo;
				}
			}
		}
	}

	/// <summary>
	/// 継続時は進捗詳細を復帰データで置き換える.
	/// </summary>
	private void ResumeProgressDetail( int partynum )
	{
		// The list is cleared before copying, so none of the newly built schedule is kept
		// alongside the resumed entries. On a new run nothing changes.
		if (SubResumeParty.instance.IsContinue ()) {
			dbProgressDetails.instance.Get( partynum ).Clear();
			foreach( entityProgressDetails details in SubResumeParty.instance.progressDetail ){
				dbProgressDetails.instance.Get( partynum ).Add( details );
			}
		}
	}

	/// <summary>
	/// Arguments for RequestBattleDone.
	/// </summary>
	public class paramRequestBattleDone
	{
		public int partynum;
		public string continent;
		public int material;
		public string enemyTeamId;

		public callbackRequestBattleDone cb;

		public paramRequestBattleDone(int partynum, string continent, int material, string enemyTeamId, callbackRequestBattleDone cb)
		{
			this.partynum = partynum;
			this.continent = continent;
			this.material = material;
			this.enemyTeamId = enemyTeamId;
			this.cb = cb;
		}
	}
	public delegate void callbackRequestBattleDone (paramRequestBattleDone request,  bool comm,  bool done);

	public void RequestBattleDone(paramRequestBattleDone request)
	{
		StartCoroutine(CoroutineBattleDone(request));
	}

	/// <summary>
	/// Waits one frame and reports whether progress still exists for the party.
	/// </summary>
	public IEnumerator CoroutineBattleDone(paramRequestBattleDone request)
	{
		yield return null;
		if (request.cb != null) {
			// 戦闘が終わったかどうかのコールバック.
			request.cb (request, true, dbProgress.instance.Is (request.partynum));
		}
	}

	/// <summary>
	/// Arguments for RequestProgressData. progress is filled in by RequestProgressData before the
	/// coroutine starts.
	/// </summary>
	public class paramRequestProgressData
	{
		public int partynum;
		public callbackRequestProgressDataAddHeader cbHeader;
		public callbackRequestProgressDataAddDetails cbDetails;
		public callbackRequestProgressDataEnd cbEnd;
		public entityProgress progress;

		public paramRequestProgressData(int partynum, callbackRequestProgressDataAddHeader cbHeader, callbackRequestProgressDataAddDetails cbDetails, callbackRequestProgressDataEnd cbEnd)
		{
			this.partynum = partynum;
			this.cbHeader = cbHeader;
			this.cbDetails = cbDetails;
			this.cbEnd = cbEnd;
			this.progress = null;
		}
	}
	public delegate void callbackRequestProgressDataAddHeader(paramRequestProgressData request, bool comm, entityProgress entity);

	public delegate void callbackRequestProgressDataAddDetails(paramRequestProgressData request, bool comm, entityProgressDetails entity);

	public delegate void callbackRequestProgressDataEnd(paramRequestProgressData request, bool comm);

	public void RequestProgressData(paramRequestProgressData request)
	{
		// All three callbacks are required. If any is missing, or the party has no progress, the
		// request is dropped and no callback runs.
		if (request.cbHeader == null || request.cbDetails == null || request.cbEnd == null) {
			return;
		}

		request.progress = dbProgress.instance.Get (request.partynum);
		if (request.progress == null) {
			return;
		}
		StartCoroutine(CoroutineProgressData(request));
	}

	/// <summary>
	/// One frame after the request, it delivers the header, then each detail by index, then the end
	/// call. The detail count is read once, before the loop.
	/// </summary>
	public IEnumerator CoroutineProgressData(paramRequestProgressData request)
	{
		yield return null;
		if (request.cbHeader != null) {
			request.cbHeader (request, true, request.progress);
		}
		if (request.cbDetails != null) {
			int detailCount = dbProgressDetails.instance.Count (request.partynum);
			for (int i = 0; i < detailCount; ++i) {
				request.cbDetails (request, true, dbProgressDetails.instance.Get (request.partynum, i));
			}
		}
		if (request.cbEnd != null) {
			request.cbEnd (request, true);
		}
	}

	/// <summary>
	/// アイテムをリストに追加.
	/// </summary>
	private void AddItemToList(ref List<infoItem2> items, ref int gold, ref int gem, string id, int num, int ticket = 0 )
	{
		// A null list, an empty id or a count of zero or less adds nothing. Two ids are summed
		// into gold and gem; any other id is listed once per unit, so num 3 adds three entries of
		// count 1 with the same ticket.
		if (items != null && !string.IsNullOrEmpty (id) && num > 0) {

			switch (id) {
			case "ITMG0001":
				gold += num;
				break;
			case "ITMG0002":
				gem += num;
				break;
			default:
				for (int i = 0; i < num; ++i) {
					items.Add (new infoItem2 (id, 1, ticket));
				}
				break;
			}
		}
	}

	/// <summary>
	/// Advances party 1's clock by the battle time step and returns the new value. With no progress
	/// it returns zero and changes nothing.
	/// </summary>
	public TimeSpan AddTime()
	{
		entityProgress progress = dbProgress.instance.Get (1);
		if( progress != null ){
			progress.nowtime += system.instance.dtBattleTS;
			return progress.nowtime;
		}
		return TimeSpan.Zero;
	}

	public TimeSpan GetTime()
	{
		entityProgress progress = dbProgress.instance.Get (1);
		if( progress != null ){
			return progress.nowtime;
		}
		return TimeSpan.Zero;
	}

	/// <summary>
	/// Sets party 1's clock; without progress the value is dropped.
	/// </summary>
	public void SetTime( TimeSpan time )
	{
		entityProgress progress = dbProgress.instance.Get (1);
		if( progress != null ){
			progress.nowtime = time;
		}
	}

	/// <summary>
	/// 進捗削除条件判定.
	/// </summary>
	private void JudgeDelete()
	{
		// Runs every frame for parties 1 through PARTYMAX, but acts only on parties that have
		// progress.
		for (int i = 1; i <= GAMEDEFINE.PARTYMAX; ++i) {
			entityProgress progress = dbProgress.instance.Get (i);
			if (progress != null) {
				// A forced end with the party window closed discards the run. Battle logs and the
				// party's progress are deleted and the member HP and MP caps are restored. A
				// destination never cleared has its discovery state reverted.
				if( SubPartyMng.instance.m_isForceEndMission &&  !SubPartyUI.IsActiveWindow( i ) ){
					// 途中退出.
					foreach (string key in dbLogBattle.instance.m_cache.Keys) {
						List<SubBattleTurn> logs = dbLogBattle.instance.m_cache [key];
						for (int j = 0; j < logs.Count; ++j) {
							logs [j].Clear ();
						}
						logs.Clear ();
					}
					dbLogBattle.instance.Clear ();

					dbProgress.instance.Del (i);
					dbProgressDetails.instance.Del (i);

					// メンバーの最大HP/MPを元に戻す.
					dbMember.instance.ResetMembersHPMaxAdd( 1 );
					dbMember.instance.SetMembersHPMax( 1 );
					dbMember.instance.SetMembersMPMax( 1 );

					entityDungeon dungeon = dbDungeon.instance.Get (progress.dungeonid, progress.dungeonindex);

					if( dungeon != null ){
						if( dungeon.clear_count == 0 ){
							// クリアしていないかったら元に戻す.
							objMng.instance.RevertDiscovery( dungeon.routeObjectIdE );
						}
					}
				} else {
					// Without a forced end, a clock past zero and a closed window count as a
					// finished run. Logs are cleared, the reference book is registered, the
					// progress is deleted and the dungeon's clear data is updated.
					if (TimeSpan.Zero < progress.nowtime && !SubPartyUI.IsActiveWindow( i )) {
						// 戦闘のログを削除する.
						foreach (string key in dbLogBattle.instance.m_cache.Keys) {
							List<SubBattleTurn> logs = dbLogBattle.instance.m_cache [key];
							for (int j = 0; j < logs.Count; ++j) {
								logs [j].Clear ();
							}
							logs.Clear ();
						}
						dbLogBattle.instance.Clear ();

						// A progress with an empty dungeon id leaves dungeon null, which skips the
						// clear update below.
						entityDungeon dungeon = null;
						if (string.IsNullOrEmpty (progress.dungeonid) == false) {
							dungeon = dbDungeon.instance.Get (progress.dungeonid, progress.dungeonindex);
						}
						SessionMng.instance.RegisterReferenceBook ();

						dbProgress.instance.Del (i);
						dbProgressDetails.instance.Del (i);
						bool isStoryLeader = false;
						if( dbUser.instance.GetUserCode(null) == Earth.Multi.Scene.GetStoryLeaderId() ){
							isStoryLeader = true;
						}
						// Clear times and clear count change on every client. The clear index, map
						// discovery and route refresh change only in single play or for the story
						// leader.
						if (dungeon != null) {
							dungeon.bossBattleDt = EarthUtil.NowUnixTime ();
							dungeon.lastClearedDt = EarthUtil.NowUnixTime ();
							dungeon.clear_count++;
							//ストーリーリーダーだったらクリア情報更新
							if (!MultiPlayMng.instance.isMulti || isStoryLeader ) {
								dbDungeon.instance.SetClearIndex (dungeon.objectId, dungeon.index);

								if (dungeon.type == eMISSION_TYPE.DUNGEON) {
									objMap map = dbObjMap.instance.Get (progress.dungeonid); // ロケーションなら、オブジェクトマップを変更する。
									if (map != null) {
										map.discovery = (int)eDISCOVERY.CLEARED;
										map.firstAnim = true;	//初回のアイコンアニメを再生します
									}
								} else {
									objMng.instance.ChangeDiscovery (dungeon.routeObjectIdE, eDISCOVERY.CLEARED); // クリア済みに設定する.
								}

								navRouteMng.instance.RefreshRoute ();
							}
						}

						// メンバーの最大HP/MPを元に戻す.
						dbMember.instance.ResetMembersHPMaxAdd( 1 );
						dbMember.instance.SetMembersHPMax( 1 );
						dbMember.instance.SetMembersMPMax( 1 );
					}

					// From three seconds before the run's total, for example at 97 s of 100 s,
					// party 1's goal flag is removed. This check repeats every frame while the
					// progress exists.
					if (progress.nowtime >= progress.timetotal - TimeSpan.FromSeconds (3)) {
						// 目的地のアイコンを削除するならこのタイミング.
						navMng.instance.DestroyGoalFlag (1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds new entityIdVal objects with the same id and val, so lowering counts on the copy
	/// leaves the source entries unchanged.
	/// </summary>
	private List<entityIdVal> DuplicateList(List<entityIdVal> list)
	{
		List<entityIdVal> ret = new List<entityIdVal> ();
		foreach (entityIdVal idval in list) {
			ret.Add (new entityIdVal(idval.id, idval.val));
		}
		return ret;
	}

	/// <summary>
	/// Returns the list while at least one entry has a non-empty id and a positive count; otherwise
	/// it returns null. A null list stays null.
	/// </summary>
	private List<entityIdVal> CheckGuarantees(List<entityIdVal> guarantees)
	{
		if (guarantees != null) {
			bool isEmpty = true;
			foreach (entityIdVal idval in guarantees) {
				if (!string.IsNullOrEmpty (idval.id) && 0 < idval.val) {
					isEmpty = false;
				}
			}
			if (!isEmpty) {
				return guarantees;
			}
		}
		return null;
	}

	/// <summary>
	/// Lowers by one every entry whose id matches and whose count is still positive, so counts
	/// never go below zero.
	/// </summary>
	private void SubGuarantees(List<entityIdVal> guarantees, string id)
	{
		if (guarantees != null) {
			foreach (entityIdVal idval in guarantees) {
				if (idval.id == id && 0 < idval.val) {
					idval.val -= 1;
				}
			}
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		// 削除判定.
		JudgeDelete();
	}
}
