/*
 * Creates, finds and destroys SubParty components by party number under a "SubRoot" scene object,
 * and holds walk and battle camera data chosen by the current battle mode. A dungeon run starts in
 * one of two ways. With no dungeon entity the party is set up at once. With an entity a server
 * progress request is sent first, and its callback sets up the party and deducts carried items.
 * The shared speedBattle value serves as both the pause marker and the current speed. isRequest
 * blocks a second start while a request is in flight. A small builder packs per-index target data
 * into dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;
using UnityEngine;

namespace Earth.Battle {
	/// <summary>
	/// Collects target descriptions keyed by battle index. AddTargetData returns the builder so
	/// calls can be chained, and GetInfo hands back the same dictionary the builder keeps filling.
	/// </summary>
	public class SubPartyTargetInfoBuilder {
		Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos;

		public SubPartyTargetInfoBuilder() {
			infos = new Dictionary<eBATTLE_INDEX, Dictionary<string, object>>();
		}

		public SubPartyTargetInfoBuilder(SubChara subChara) : this() {
			AddTargetData(subChara);
		}

		/// <summary>
		/// Builds a new empty map on every read, so a caller can fill it without affecting anyone
		/// else.
		/// </summary>
		public static Dictionary<eBATTLE_INDEX, Dictionary<string, object>> None {
			get { return new Dictionary<eBATTLE_INDEX, Dictionary<string, object>>(); }
		}

		public SubPartyTargetInfoBuilder AddTargetData(SubChara subChara) {
			entityMonster monster = subChara.GetMonsterEntity();
			// A character without a monster entity is skipped silently. A repeated index replaces
			// the earlier entry rather than adding a second one.
			if (monster != null) {
				// "trans" is read from the second slot of m_TransList, so that list must hold at
				// least two transforms.
				infos[subChara.index] = new Dictionary<string, object>() {
					{ "subChara", subChara },
					{ "index", subChara.index },
					{ "trans", subChara.m_TransList[1] },
					{ "size", (int)monster.size },
					{ "id", subChara.kindId },
					{ "name", subChara.GetMonsterName() }
				};
			}

			return this;
		}

		public Dictionary<eBATTLE_INDEX, Dictionary<string, object>> GetInfo() {
			return infos;
		}
	}
}

public class SubPartyMng : SingletonMonoBehaviour<SubPartyMng> {
	public delegate void StartCallback();
	public delegate void EndCallback();

	private List<SubParty> m_subPartyList = new List<SubParty>();
	public SubConnect connect = new SubConnect();
	public bool m_HALF_BGTEX;
	public bool m_isForceEndMission = false;
	public bool m_isForceEndMulti = false;
	public bool m_isErrorOnStart = false;
	/// <summary>
	/// A non-null value means an error dialog coroutine is running; ErrorOnStart ignores further
	/// calls until it finishes or StopErrorOnStart clears it.
	/// </summary>
	IEnumerator				m_corErrorOnStart = null;

	/// <summary>
	/// True when either the mission or the multiplayer force-end flag is set.
	/// </summary>
	public bool m_isForceEnd { get { return m_isForceEndMission || m_isForceEndMulti; } }

	public GameObject[] CameraDirectionObj;
	/// <summary>
	/// Index into PosData; Start labels index 0 as WALK_MODE and index 1 as BATTLE_MODE.
	/// </summary>
	private int battleMode = 0;

	public bool RECREATE_BGPLANE = false;

	public void SetBattleMode(eBattleMode mode)
	{
		// A mode at or past the end of PosData is ignored and the previous mode stays in effect.
		if((int)mode < this.PosData.Length)
			battleMode = (int)mode;
	}

	[SerializeField]
	public bool m_isEnableSuspendPause = true;

	public float SpeedXPS = 1.5f;
	public float TreasureLeft = -7.0f;
	public PositionData[] PosData = new PositionData[2];
	public float defaultEnemyWidth = 5.0f;

	public Vector3 BGPlaneSize = new Vector3(15f,9.0f,23f);
	public Vector3 BGPlaneSizeMF = new Vector3(15f,9.0f,23f);
	public float BGGroundUV = 0.275f;
	public float BGScrSpeed = 0.075f;
	public float BGScrScaleMid = 0.7f;
	public float BGScrScaleFar = 0.4f;

	public float fixedTime = 12.0f;

	public float lightScale = 0.75f;

	public eBattleStatus m_battleStatus { get; set; }		// 終了状況.

	public StartCallback startCallback;
	public EndCallback endCallback;

	public PositionData GetPosData() {
		return PosData[battleMode];
	}

	/// <summary>
	/// Falls back to the walk data at index 0 when mode is out of range; for example, mode 5 with
	/// two entries returns PosData[0].
	/// </summary>
	public PositionData GetPosData(int mode) {
		if(mode < this.PosData.Length)
			return PosData[mode];
		return PosData[0];
	}

	public Vector3 GetPosition(int order) {
		// Orders 1 to 4 map to p1Pos through p4Pos of the current mode's data, read through the
		// singleton instance; any other order gives Vector3.zero.
		switch(order) {
			case 1: return SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().p1Pos;
			case 2: return SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().p2Pos;
			case 3: return SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().p3Pos;
			case 4: return SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().p4Pos;
			default: return Vector3.zero;
		}
	}

	public int GetBattleMode()
	{
		return battleMode;
	}

	public bool isBattleBgm = false;

	public bool isBattle = false;

	public bool m_isDungeon = false;
	public bool isDungeon {
		get { return m_isDungeon; }
		set {
			// Callbacks fire only on a real change: startCallback on false to true, endCallback on
			// true to false. Setting the same value again fires nothing.
			if (m_isDungeon != value) {
				if (value) {
					if (this.startCallback != null) {
						this.startCallback();
					}
				} else {
					if (this.endCallback != null) {
						this.endCallback();
					}
				}
			}
			m_isDungeon = value;
		}
	}

	private entityDungeon m_dungeonInfo;
	private string m_dungeonName;

	public bool isBattleAI;

	private Transform m_root;
	public Transform root {
		get {
			// Looks up "SubRoot" lazily and caches it. While no such object exists this returns
			// null and tries again on the next read.
			if (m_root == null) {
				GameObject go = GameObject.Find("SubRoot");
				if (go != null) {
					m_root = go.transform;
				}
			}
			return m_root;
		}
	}

	/// <summary>
	/// Set while a progress request is outstanding. StartSubParty returns early while it is set,
	/// and cbStartSubParty clears it whatever the outcome.
	/// </summary>
	public bool isRequest { get; private set; }

	void SetupBattlePositionData() {
		//SubBattle用
		var posData = GetPosData(1);

		// The arrays are replaced with six fresh entries on each call, so earlier camera values in
		// the battle data are discarded.
		posData.CamPos = new Vector3[6];
		posData.CamPitch = new float[6];
		posData.Fov = new float[6];

		posData.CamPos[0].Set(0.0f,15.6f,-50.8f);
		posData.CamPos[1].Set(0.0f,13.9f,-45.0f);
		posData.CamPos[2].Set(0.0f,12.3f,-40.0f);
		posData.CamPos[3].Set(0.0f,18.0f,-55.6f);
		posData.CamPos[4].Set(0.0f,23.0f,-57.2f);
		posData.CamPos[5].Set(0.0f,15.5f,-49.0f);
		posData.CamPitch[0] = 14.7f;
		posData.CamPitch[1] = 13.7f;
		posData.CamPitch[2] = 13.0f;
		posData.CamPitch[3] = 13.0f;
		posData.CamPitch[4] = 17.5f;
		posData.CamPitch[5] = 13.0f;
		posData.Fov[0] = 11.2f;
		posData.Fov[1] = 13.0f;
		posData.Fov[2] = 15.0f;
		posData.Fov[3] = 15.0f;
		posData.Fov[4] = 15.0f;
		posData.Fov[5] = 15.0f;
	}

	void SetupWalkPositionData() {
		//SubParty用
		var posData = GetPosData(0);

		// Same six-entry layout as the battle table, filled with walk-mode values into PosData[0].
		posData.CamPos = new Vector3[6];
		posData.CamPitch = new float[6];
		posData.Fov = new float[6];

		posData.CamPos[0].Set(0.0f,9.0f,-40f);
		posData.CamPos[1].Set(0.0f,15.0f,-50.0f);
		posData.CamPos[2].Set(0.0f,21.25f,-59.0f);
		posData.CamPos[3].Set(0.0f,21.25f,-59.0f);
		posData.CamPos[4].Set(0.0f,21.25f,-59.0f);
		posData.CamPos[5].Set(0.0f,21.25f,-59.0f);
		posData.CamPitch[0] = 9.0f;
		posData.CamPitch[1] = 13.0f;
		posData.CamPitch[2] = 17.0f;
		posData.CamPitch[3] = 17.0f;
		posData.CamPitch[4] = 17.0f;
		posData.CamPitch[5] = 17.0f;
		posData.Fov[0] = 14f;
		posData.Fov[1] = 14.0f;
		posData.Fov[2] = 14.0f;
		posData.Fov[3] = 14.0f;
		posData.Fov[4] = 14.0f;
		posData.Fov[5] = 14.0f;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	void Start () {
		// Both camera tables are filled here, so GetPosData callers see the camera arrays only
		// after Start has run.
		SetupWalkPositionData();
		SetupBattlePositionData();

		//プレイング
		if (root != null) {
		}

		// Reading root in the empty check above still runs the lazy SubRoot lookup and caches it.
		// Until these assignments, isDungeon changes invoke no callback.
		startCallback = cbStartDungeon;
		endCallback = cbEndDungeon;

		PosData[0].TYPE = "WALK_MODE";
		PosData[1].TYPE = "BATTLE_MODE";
	}

	public void cbStartDungeon() {
	}

	public void cbEndDungeon() {
	}

	/// <summary>
	/// 初期化処理(ダンジョン開始時にkeepからコピーされたとき呼び出される.)
	/// </summary>
	private void Setup(int partyNum) {
		// Create reuses an existing party with this number. The force-end flag and script flags
		// are reset before party.Setup reads the dungeon info stored by StartSubParty.
		SubParty party = Create<SubParty>(partyNum);
		if (party != null) {
            this.m_isForceEndMission = false;
			SingletonMonoBehaviour<svBattleMng>.instance.ClearScriptFlag();
			
			party.Setup(partyNum, m_dungeonInfo, m_dungeonName);
		}
	}

	/// <summary>
	/// ウィンドウ生成.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	private SubParty Create<T>(int partyNum) where T : SubParty {
		// The type parameter only matters when a new component is added; an existing party is
		// returned whatever its type. A new object goes under root, which may still be null.
		SubParty parts = Get(partyNum);
		if (parts == null) {
			GameObject go = new GameObject("SubParty" + partyNum);
			go.transform.parent =  this.root;
			parts = go.AddComponent<T>();
			
			m_subPartyList.Add(parts);
			return parts;
		}
		return parts;
	}

	/// <summary>
	/// パーツ情報取得.
	/// </summary>
	public SubParty Get(int partyNum = 1) {
		// Linear search that returns the first party with a matching partyNum, or null when none
		// matches.
		if(m_subPartyList != null) {
			foreach(SubParty search in m_subPartyList) {
				if(search.partyNum == partyNum) {
					return search;
				}
			}
		}
		return null;
	}

    public void Clear()
    {
        if (m_subPartyList != null) {
            // Walks backwards because Delete removes entries from the same list; a forward loop
            // would skip every other party.
            for (int i = m_subPartyList.Count - 1; 0 <= i; i--) {
                Delete(m_subPartyList[i].partyNum);
            }
        }
		// Also covers an empty list, where no Delete call would have reset the flag.
		isDungeon = false;
    }

	public void ErrorOnStart(string msgId)
	{
		// Only one error dialog runs at a time.
		if(m_corErrorOnStart == null)
		{
			m_corErrorOnStart = UpdateErrorOnStart(msgId);
			CoroutineMng.Start(m_corErrorOnStart);
		}
	}

	public void StopErrorOnStart()
	{
		if(m_corErrorOnStart != null)
		{
			CoroutineMng.Stop(m_corErrorOnStart);
			m_corErrorOnStart = null;
		}

		m_isErrorOnStart = false;
	}

	IEnumerator	UpdateErrorOnStart(string msgId)
	{
		// Waits until a dialog can be shown, then waits for the player to close it. Only after
		// that are the force-end flags set. Clearing the field last lets a later ErrorOnStart
		// start again.
		while (Earth.Dialog.CanDisp() == false){
			yield return null;
		}

		bool open = true;
		Earth.Dialog.Disp(msgId, eMsgKind.MSG_KIND_0_DECIDE, (bool yes) => {
			open = false;
		});

		while(open == true)
			yield return null;

		m_isForceEndMission = true;
		m_isErrorOnStart    = true;

		m_corErrorOnStart = null;
	}

	/// <summary>
	/// WINDOWチェック.
	/// </summary>
	public bool IsWindow(int partyNum) {
		return (Get(partyNum) != null);
	}

	/// <summary>
	/// ウィンドウ削除.
	/// </summary>
	public void Delete(int partyNum) {
		SubParty search = Get(partyNum);
		if(search != null) {
			// The party is cleared before its object is destroyed.
			search.Clear();
			{
                // アバターオリジナルのモデルが使い捨てなので、
				// Gameの子から外部に移動させる.
				Transform cobj = EarthUtil.FindChild(search.gameObject.transform, "avatar11");
                if (cobj != null)
                {
                    GameObject copyObj = GameObject.Find("Avatar");
                    if (copyObj)
                    {
                        cobj.parent = copyObj.transform;
                    }
                }
            }
			GameObject.Destroy(search.gameObject);
			m_subPartyList.Remove(search);
		}
		// Runs even when no party was found, so endCallback fires whenever isDungeon was true.
		isDungeon = false;
	}

	public void StartPreLoadSubParty(int partyNum) {
		// Creates the party if needed, so StartPreLoadBG must come after this call; for an unknown
		// party number StartPreLoadBG does nothing.
		SubParty party = Create<SubParty>(partyNum);
		if (party != null) {
			party.PreLoadSubParty(partyNum);
		}
	}
	public void StartPreLoadBG(int partyNum, entityDungeon entity, bool isMission)
	{
		SubParty party = Get(partyNum);
		if (party != null) {
			party.PreLoadBG(entity,isMission);
		}
	}
	/// <summary>
	/// Unlike Delete, this does not move the avatar model out and leaves isDungeon unchanged.
	/// </summary>
	public void UnloadPreLoadedSubParty(int partyNum) {
		SubParty search = Get(partyNum);
		if(search != null) {
			search.Clear();
			GameObject.Destroy(search.gameObject);
			m_subPartyList.Remove(search);
		}
	}

	public void StartSubParty(int partyNum, string objid, entityDungeon entity, string dungeonName, 
		List<infoItem>		items 		= null,
		List<string>		cooking 	= null,
		string myselfCooking 			= null,
		bool isFriend = false,
		string friendId = null,
		bool isDebug = false) {

		// A party that already exists and has started is not restarted; the dungeon scene dialog
		// is shown instead.
		if (IsWindow(partyNum) && Get(partyNum).HasStarted()) {
			euiDungeon dialog = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeon>();
			if (dialog != null) {
				dialog.Disp();
			}
			return;
		}

		if (isRequest) {
			return;
		}

		// With no entity the party is set up locally at once with no server request and no item
		// deductions.
		if (entity == null) {
			isDungeon = false;
			m_dungeonInfo = null;
			m_dungeonName = null;

			isRequest = false;
			Setup(partyNum);
		} else {
			// isDungeon is set before the request, so the start callback runs even if the request
			// later fails.
			isDungeon = true;
			isRequest = true;
			m_dungeonInfo = entity;
			m_dungeonName = dungeonName;

			//歩くモードのリクエストフラグを立ててから問い合わせを開始する.
			svProgressMng.paramRequestProgressDone request = new svProgressMng.paramRequestProgressDone(
				partyNum,
				objid,
				entity.index,
				items,
				cooking,
				myselfCooking,
				isFriend,
				friendId,
				cbStartSubParty
			);
			SingletonMonoBehaviour<svProgressMng>.instance.RequestProgressDone(request);
		}
	}

	/// <summary>
	/// A successful request sets up the party. Unless the run is resuming, it then removes carried
	/// items, the player's own cooking item (solo only) and the dungeon's item. A failed request
	/// brings back the dungeon dialog and the BGM.
	/// </summary>
	private void cbStartSubParty(svProgressMng.paramRequestProgressDone request, bool comm, bool done) {
		this.isRequest = false;

		if (done) {
			Setup(request.partynum);
            if (SubResumeParty.instance.IsContinue() == false) {
                if (request.baggageItems != null) {
                    foreach (infoItem info in request.baggageItems) {
                        // A negative count removes items; for example, a baggage entry with num 3
                        // subtracts 3 of that item.
                        dbUser.instance.AddItem(info.mItem.id, -info.num, 0);
                    }
                }
                if (!SingletonMonoBehaviour<MultiPlayMng>.instance.isMulti) {
                    UseFood(request);
                }
                // さ・らに、ダンジョンに持っていった消耗アイテムを消す
                if (m_dungeonInfo.itemId != null)
                {
                    // The condition amounts to "solo, or the story leader in multiplayer", so the
                    // dungeon item is deducted once per group.
                    if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == false
                    || (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()
                        && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsStoryLeader()))
                    {
                        dbUser.instance.AddItem(m_dungeonInfo.itemId, -m_dungeonInfo.itemCnt, 0);
                    }
                }
            }
		} else {
			euiDungeon dialog = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeon>();
			if (dialog != null) {
				dialog.DispMode = euiDungeon.eDispMode.Dungeon;
				dialog.Disp();

				// bgmを元に戻す
				SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
			}
		}
	}

    // 調理アイテムのため
    // energy取得
    public void UseFood(svProgressMng.paramRequestProgressDone request)
    {
        // Removes one of the player's own cooking item when one was chosen; other players' cooking
        // is left alone.
        if (request.myselfCooking != null)
        {
            dbUser.instance.AddItem(request.myselfCooking, -1, 0);
        }
    }

	public bool IsDispOn() {
		return isDispOn;
	}

	/// <summary>
	/// Within this class it only gates the BGM changes below; the flags and speeds still update
	/// while it is off.
	/// </summary>
	private bool isDispOn = true;	// サブパーティ一切の表示が不要な場合はこちらを操作する

	public void DispOn() {
		this.isDispOn = true;
	}

	public void DispOff() {
		this.isDispOn = false;
	}

	public void StartBattleBGM(bool isBoss=false) {
		this.isBattleBgm = true;

		// Reads m_dungeonInfo, so a dungeon must have been started with an entity; isBattleBgm is
		// set even when display is off.
		if (isDispOn) {
			if (isBoss == true) {
				SingletonMonoBehaviour<SoundMng>.instance.SwapBGM(m_dungeonInfo.bgmBattleBoss, false, true, 10);
			} else {
				SingletonMonoBehaviour<SoundMng>.instance.SwapBGM(m_dungeonInfo.bgmBattleEnemy, false, true, 10);
			}
		}
	}
	public void EndBattleBGM() {
		this.isBattleBgm = false;

		if (isDispOn) {
			SingletonMonoBehaviour<SoundMng>.instance.UndoSwapBGM(true);	// bgmをダンジョンに戻す
		}
	}

	public void PauseBattle(int partyNum, bool pauseAnim = true) {
		SubParty party	= Get(partyNum);
		if(party != null) {
			// With pauseAnim, SubRoot animations are paused and speedBattle is set to 0 only if it
			// is not 0 already, so a repeated pause does nothing. Without pauseAnim only the
			// party's command wait flag is set.
			if(pauseAnim) {
				if(SingletonMonoBehaviour<system>.instance.speedBattle != 0.0f) {
					GameObject subRoot = GameObject.Find("SubRoot");
					AnimationUtil.Pause(subRoot);
					SingletonMonoBehaviour<system>.instance.speedBattle = 0.0f;
				}
			} else {
				if(party != null) {
					party.battleWaitCommand = true;
				}
			}
		}
	}

	public void ResumeBattle(int partyNum, bool pauseAnim = true) {
		SubParty party	= Get(partyNum);
		if(party != null) {
			if(pauseAnim) {
				GameObject subRoot = GameObject.Find("SubRoot");
				// The resume speed is computed anew from the speed button and the battle status
				// rather than restored. battleWaitCommand is cleared whichever pause mode was
				// used.
				AnimationUtil.globalSpeed = Earth.Battle.CurrentMission.GetMissionSpeed( Earth.BattleUI.Switch.Get().IsSpeedButtonOn(), SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus );
				AnimationUtil.Play(subRoot);
				SingletonMonoBehaviour<system>.instance.speedBattle = AnimationUtil.globalSpeed;
			}
			party.battleWaitCommand = false;
		}
	}

	public bool IsPause() {
		return (SingletonMonoBehaviour<system>.instance.speedBattle == 0.0f);
	}

	/// <summary>
	/// Passing 0 here also makes IsPause report true.
	/// </summary>
	public void SetBattleSpeed(float speed) {
		GameObject subRoot = GameObject.Find("SubRoot");
		AnimationUtil.SetSpeed(subRoot, speed);
		SingletonMonoBehaviour<system>.instance.speedBattle = speed;
	}

	public void SetBattleAIFlag(int party, bool flag) {
		isBattleAI = flag;
	}

	/// カメラのタイプ切替：UnityRay用
	public void ChangeCameraType() {
		// Always works on party 1. When that party is missing, GetCameraType falls back to
		// ePosType.ForSmall.
		SubParty party	= Get(1);
		if(party != null) {
			party.ChangeCameraType();
		}
	}

	/// カメラのタイプ切替：UnityRay用
	public ePosType GetCameraType() {
		SubParty party	= Get(1);
		if (party != null) {
			return party.GetCameraType();
		}
		return ePosType.ForSmall;
	}

	private bool IsControllableMember(eBATTLE_INDEX index) {
		// Solo: every index is controllable. Multi parent: its own index and slots at or past the
		// player count. For example, with 2 players and parent index 0, index 1 is not
		// controllable but 2 and 3 are. Multi child: only its own index.
		if (this.connect.IsMulti()) {
			if (this.connect.IsParent()) {
				if (index != this.connect.GetMyBattleIndex() && 
					index < (eBATTLE_INDEX)SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNum()) {
					return false;
				}
			} else {
				if (index != this.connect.GetMyBattleIndex()) {
					return false;
				}
			}
		}
		return true;
	}

	// 攻撃優先：通常攻撃AI
	public eBATTLE_INDEX GetSkillUser(int partyNum, string skillId, int side) {
		// Returns -1 when the party is missing or no member qualifies.
		SubParty party	= Get(partyNum);
		if(party == null) {
			return (eBATTLE_INDEX)(-1);
		}

		// 味方：攻撃优先用
		if(side == 0) {
			// First pass: the first controllable member able to act, use normal AI and default
			// attack, without status param 40, and targetable.
			for (int i = 0; i < 4; i++) {
				if (!IsControllableMember((eBATTLE_INDEX)System.Enum.ToObject(typeof(eBATTLE_INDEX), i))) {
					continue;
				}
				if (party.GetMemberFromIndex(i) != null &&
					party.GetMemberFromIndex(i).GetWorkObject().CanAction(workObject.eDO_ACTION.Action) &&
					party.GetMemberFromIndex(i).GetWorkObject().CanAction(workObject.eDO_ACTION.NormalAI) &&
					party.GetMemberFromIndex(i).GetWorkObject().CanAction(workObject.eDO_ACTION.DefaultAttack) &&
					!party.GetMemberFromIndex(i).GetWorkObject().statusMng.IsStatusParam(40) &&
					party.GetMemberFromIndex(i).GetWorkObject().CanTarget()) {
					return party.GetMemberFromIndex(i).index;
				}
			}
			// Second pass relaxes the rules to acting and targetable only. In multiplayer the
			// player's own index is returned even if none qualifies.
			for (int i = 0; i < 4; i++) {
				if (!IsControllableMember((eBATTLE_INDEX)System.Enum.ToObject(typeof(eBATTLE_INDEX), i))) {
					continue;
				}
				if (party.GetMemberFromIndex(i) != null &&
					party.GetMemberFromIndex(i).GetWorkObject().CanAction(workObject.eDO_ACTION.Action) &&
					party.GetMemberFromIndex(i).GetWorkObject().CanTarget()) {
					return party.GetMemberFromIndex(i).index;
				}
			}
            if (this.connect.IsMulti() == true)
            {
                return this.connect.GetMyBattleIndex();
            }
		} else {
			// 逆：攻撃優先用
			for (int i = 0; i < 4; i++) {
				if (party.GetEnemyFromIndex(i) != null &&
					party.GetEnemyFromIndex(i).GetWorkObject().CanAction(workObject.eDO_ACTION.Action) &&
					party.GetEnemyFromIndex(i).GetWorkObject().CanTarget()) {
					return party.GetEnemyFromIndex(i).index;
				}
			}
		}
		return (eBATTLE_INDEX)(-1);
	}

	public eBATTLE_INDEX GetSkillTarget(int partyNum, string skillId, eBATTLE_INDEX user, string aiId = "") {
		entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
		
		SubParty party	= Get(partyNum);
		// Returns -1 for an unknown skill or missing party.
		if (skill == null || party == null) {
			return (eBATTLE_INDEX)(-1);
		}

		// スキルのターゲットにAIのターゲットが優先される.
		// ただし、敵味方の違いは判定できないので.
		// get用スキルか攻撃用スキルかも自動判定できるようにここで実装しておく.
		if (!string.IsNullOrEmpty(aiId)) {
			int aiTarget = SingletonMonoBehaviour<svBattleMng>.instance.GetTargetWithAi(aiId, user);
			// In multiplayer, for an item skill whose AI target is an enemy (4 or more), a
			// controllable user is treated as the local player. Their chosen target order, minus
			// one, replaces the AI target when it is also an enemy. For example, an order of 6
			// gives target 5.
			if (dbTriggerSkill.isItemSkill(skillId) && 4 <= aiTarget && this.connect.IsMulti()) {
				eBATTLE_INDEX useId = user;
				if (this.IsControllableMember(user)) {
					useId = this.connect.GetMyBattleIndex();
				}
				// プレイヤーは十分操作できるので対象キャラを完全に指定してあげる.
				if (SingletonMonoBehaviour<svBattleMng>.instance.battle != null && 
					(byte)0 <= useId && useId <= (eBATTLE_INDEX)3 && SingletonMonoBehaviour<svBattleMng>.instance.battle.isTargetList[(byte)useId]) {
					var userTargetId = SingletonMonoBehaviour<svBattleMng>.instance.battle.targetOrderList[(byte)useId] - 1;
					if (userTargetId >= 4) aiTarget = userTargetId;
				}
			}
			// A non-negative AI target wins outright; otherwise the skill's own target side is
			// used.
			if (0 <= aiTarget) {
				return (eBATTLE_INDEX)aiTarget;
			}
		}

		// Indices 0 to 3 are the player side. A member-target skill picks a random living ally of
		// the user; otherwise it picks a random living opponent.
		if (user <= (eBATTLE_INDEX)3) {
			// 味方
			if (skill.IsTargetMember()) {
				// The list is copied so the shuffle does not reorder the party's own member list.
				var members = new List<SubChara>(party.m_members);
				uiUtil.Shuffle(members);
				for(var i = 0; i < members.Count; ++i) {
					if (members[i] != null && !members[i].IsDead()) {
						return members[i].index;
					}
				}
			} else {
				var enemies = new List<SubChara>(party.m_enemies);
				uiUtil.Shuffle(enemies);
				for(var i = 0; i < enemies.Count; ++i) {
					if (enemies[i] != null && !enemies[i].IsDead()) {
						return enemies[i].index;
					}
				}
			}
		} else {
			// 敵
			if (skill.IsTargetMember()) {
				var members = new List<SubChara>(party.m_enemies);
				uiUtil.Shuffle(members);
				for(var i = 0; i < members.Count; ++i) {
					if (members[i] != null && !members[i].IsDead()) {
						return members[i].index;
					}
				}
			} else {
				var enemies = new List<SubChara>(party.m_members);
				uiUtil.Shuffle(enemies);
				for(var i = 0; i < enemies.Count; ++i) {
					if (enemies[i] != null && !enemies[i].IsDead()) {
						return enemies[i].index;
					}
				}
			}
		}
		// No living candidate on the chosen side gives -1.
		return (eBATTLE_INDEX)(-1);
	}

	public bool IsUseChara(int partyNum, string skillId, eBATTLE_INDEX idx) {
		entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
		euiBattleChara cd = null;
		Earth.BattleUI.Chara.Get(partyNum, idx, out cd);
		// A resurrection skill needs a dead character; any other skill needs a living one. A
		// missing UI character gives false.
		if (skill.IsResurrection()) {
			if (cd != null && !cd.isAlive) {
				return true;
			}
		} else {
			if (cd != null && cd.isAlive) {
				return true;
			}
		}

		return false;
	}

	public bool IsMulti() {
		return this.connect.IsMulti();
	}

	public bool IsMultiParent() {
		// Reports false outside multiplayer without asking the connection about the parent role.
		if (IsMulti()) {
			return this.connect.IsParent();
		}
		return false;
	}
}
