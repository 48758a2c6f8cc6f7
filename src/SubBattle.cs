#define EARTH_RESUME

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

public class SubBattle : SubScene
{
	public const float	HITEFFECT_DELAY = 0.5f;
	private const float STATUS_CHANGE_EFFECT_DELAY = 0.25f;
	public const float	MAX_WAIT_ATTACK = 10.0f;
	protected	List<SubChara>				m_stockEnemies = null;
	protected	List<SubChara>				m_enemies = new List<SubChara>();
	protected	List<SubBattleTurn>			m_stockTurns = null;
	protected	List<SubBattleTurn>			m_runningTurns = null;							//	実行中
	protected	int							m_battleState;
	public	int							partyCount;
	private		string						eventID = null;
	private		int							partyMsgKind;					//	0.default 1.same name 2.different name
	private		bool						isFriendAllDead	= false;
	private		SubParty					m_pParty = null;
	public	bool						canEscape;
	public		SubDropBox					m_dropBox = new SubDropBox();					//	ドロップボックス
	public 		bool						isCriticalMagic = false;
	private		SubModel					bossCamera = null;
	private		GameObject					bossCameraObject = null;
	private		GameObject					defaultCameraObject = null;
	private		bool						enemyNameDisp = false;
	private		int							enemyCountMax = 0;
	public		int							missionTurn = 0;
	public		int							missionTurnKind = 0;
	private		bool						drawSpeedClearTargetTurn = false;
	private		svBattleMng.paramRequestBattle	paramRequest = null;
	private		bool						callEndEncounter = false;
	public	float						MultiSuccessGaugeRage = 0.9f;

	private bool m_isTargetting = false;
	private int m_targetOrder = 0;

	public TotalDamage totalDmg = new TotalDamage();
	public float waitAttack = 0f;
	public bool eventWait = false;
	public SubChara directionChara = null;

	private string bgId = null;
	private UnityEngine.Vector3 enemyDPos = UnityEngine.Vector3.zero;
	private bool encountDrect = false;
	private SubChara useOrbChara;

	private readonly UnityEngine.Vector3[] damageOffsets = new UnityEngine.Vector3[] {
		new Vector3(0f, 0f, 0f),
		new Vector3(-0.5f, 0.5f, 0f),
		new Vector3(0.5f, 0.5f, 0f),
		new Vector3(-0.5f, -0.5f, 0f),
		new Vector3(0.5f, -0.5f, 0f),
	};

	private bool isCombo = false;
	private int comboNum = 0;
	private bool doUpdate = true;

	private bool isOverKill = false;
	public bool isFinish = false;
	public int MultiOverKillCt = 0;
	private bool recvMultiOverkillCommand = false;
	private bool waitMultiOverkillCommand = false;

	public bool isSkillFinish = false;

	private float largeHalfSize = 1.5f;

	public bool[] isTargetList = new bool[4];
	public int[] targetOrderList = new int[4];

	public float jinglePlayedTime;
	public float bossDeadEffectTime;
	private float updatedTime;
	private int enemyCount;
	private bool skipGameOverSession;

	private int[] deadList = new int[8];
	public Dictionary<string, int> aiKeyCount = new Dictionary<string, int>();

	private struct UpdateState4Locals
	{
		public int u4Counter;
		public int targetOrder;
		public int actKind;
		public bool createMultiDefAtk;
		public int lockonOrder;
		public TimeSpan deltaSpan;
		public bool isCritical;
		public bool useItem;
		public bool effectSkip;
		public bool lastAttack;
		public bool deadAttack;
		public int lastAttackBegin;
		public int lastAttackEnd;
		public int multiCount;
		public bool overKillBlur;
		public float effectSize;
		public float delay;
		public float skipDelay;
		public bool isBattleEvent;
		public bool eneIsLoad;
	}
	private UpdateState4Locals u4L = new UpdateState4Locals();

	private List<BattleEventArgs> argsList = new List<BattleEventArgs>();

	public SubBattle(TimeSpan _time, TimeSpan _logspan, string _logid)
	: base(SubScene.eKind.Battle, _time, _logspan, _logid)
	{
	}

	public override void Init(entityProgressDetails entity)
	{
		m_dropBox.Init();
		isFinish = false;

		InitEnemies(entity);
	}

	public void InitEnemies(entityProgressDetails entity, string[] forceEnemies=null)
	{
		string progress = "InitEnemies01";
		string[] dorpItemList = new string[5];

		try
		{
			m_stockEnemies = new List<SubChara>();

			string[]	enemyList = new string[4];
			if (forceEnemies != null)
			{
				enemyList[0] = forceEnemies[0];
				enemyList[1] = forceEnemies[1];
				enemyList[2] = forceEnemies[2];
				enemyList[3] = forceEnemies[3];
			}
			else
			{
				enemyList[0] = entity.enemyid1;
				enemyList[1] = entity.enemyid2;
				enemyList[2] = entity.enemyid3;
				enemyList[3] = entity.enemyid4;
			}
			progress = "InitEnemies02";
			SetEnemies(new string[]{ enemyList[0], enemyList[1], enemyList[2] }, new int[] { entity.enemyHp1, entity.enemyHp2, entity.enemyHp3 }, IsBossEvent());
			progress = "InitEnemies03";
			dorpItemList[0] = entity.itemid1;
			dorpItemList[1] = null;
			dorpItemList[2] = null;
			dorpItemList[3] = null;
			dorpItemList[4] = null;
			progress = "InitEnemies04";
			List<infoItem>		itemList = new List<infoItem>();
			List<string>		skillList = new List<string>();
			paramRequest = new svBattleMng.paramRequestBattle(
				entity.logid,
				SingletonMonoBehaviour<SubPartyMng>.instance.Get(1).GetFriendworks(),
				3,
				enemyList,
				itemList,
				skillList,
				dorpItemList,
				entity.eventid
			);

			progress = "InitEnemies05";
			if (string.IsNullOrEmpty(entity.enemyTeamId))
			{
				progress = "InitEnemies06";
				canEscape = false;
			}
			else
			{
				progress = "InitEnemies07";
				entityEncounterEnemy	encEnemy = SingletonMonoBehaviour<dbEncounterEnemy>.instance.Get(entity.enemyTeamId);
				canEscape = (encEnemy.rare == 1);
			}
		}
		catch (Exception ex)
		{
			string message = "progress:"+progress+" dorpItemList:" + dorpItemList + " paramRequest:" + paramRequest + " entity:" + entity;
			Exception newEx = new Exception(message, ex.InnerException);

			Crittercism.LogHandledException(newEx);
			Crittercism.LogHandledException(ex);
		}
	}

	public override void UpdateItem(entityProgressDetails entity)
	{
		List<string>  iconId  = new List<string>();
		List<string>  getItem = new List<string>();

		base.UpdateItem(entity);

		string[] treasureBoxType = new string[11]
		{"", "ITMG1500", "ITMG1501", "ITMG1502", "ITMG1503", "ITMG1504", "ITMG1505", "ITMG1506", "ITMG1507", "ITMG1508", "ITMG1509"};	//	配列index=resultEnemyData.boxType
		if (entity.itemid1 == "ITMG0001")
		{
			m_dropBox.SetBox ("ITMG1509");
			iconId.Add("ITMG1509");
			getItem.Add("ITMG0001");
		}
		else if (!string.IsNullOrEmpty (entity.treasureBoxId))
		{
			m_dropBox.SetBox (entity.treasureBoxId);
			iconId.Add(entity.treasureBoxId);
			getItem.Add(entity.treasureBoxId);
		}

		if (IsBossEvent())
		{
			if (m_pParty.dungeonInfo.clear_count == 0)
			{
				for (int i = 0; i < m_pParty.dungeonInfo.firstBox.Count; i++)
				{
					int boxType = m_pParty.dungeonInfo.firstBox[i];
					if (m_pParty.dungeonInfo.firstItemId[i] == "ITMG0001")
					{
						m_dropBox.SetBox ("ITMG1509");
						iconId.Add("ITMG0001");
					}
					else
					{
						m_dropBox.SetBox(treasureBoxType[boxType]);
						iconId.Add(treasureBoxType[boxType]);
					}
				}
			}
			else
			{
				for (int i = 0; i < m_pParty.dungeonInfo.replayBox.Count; i++)
				{
					int boxType = m_pParty.dungeonInfo.replayBox[i];
					if (m_pParty.dungeonInfo.replayItemId[i] == "ITMG0001")
					{
						m_dropBox.SetBox ("ITMG1509");
						iconId.Add("ITMG0001");
					}
					else
					{
						m_dropBox.SetBox(treasureBoxType[boxType]);
						iconId.Add(treasureBoxType[boxType]);
					}
				}
			}
		}

		m_dropBox.LoadUI(iconId);
	}

	public override void Clear()
	{
		m_dropBox.Clear ();

		if(null != m_enemies)
		{
			foreach( SubChara vChara in m_enemies )
			{
				vChara.Clear();
			}
			m_enemies.Clear();
		}

		if(null != m_stockEnemies)
		{
			foreach( SubChara vChara in m_stockEnemies )
			{
				vChara.Clear();
			}
			m_stockEnemies.Clear();
			m_stockEnemies = null;
		}

		if(null != m_stockTurns)
		{
			foreach( SubBattleTurn vTurn in m_stockTurns )
			{
				vTurn.Clear();
			}
			m_stockTurns.Clear();
			m_stockTurns = null;
		}

		if(null != m_runningTurns)
		{
			foreach( SubBattleTurn vTurn in m_runningTurns )
			{
				vTurn.Clear();
			}
			m_runningTurns.Clear();
			m_runningTurns = null;
		}

		//	ベース.
		base.Clear();
	}

	public override void Load()
	{
		base.Load();
	}

	void LoadEnemyModel(SubChara chara)
	{
		if (!chara.isAvatar)
		{
			chara.Load();
		}
		else
		{
			chara.SetupWithAvatar(true);
		}
	}

	public void CreateEnemys()
	{
		if(null != m_enemies)
		{
			foreach(SubChara vChara in m_enemies){
				if (!vChara.isAvatar)
				{
					vChara.Load();
				}
				else
				{
					vChara.SetupWithAvatar(true);
				}
			}
		}
	}

	public override bool IsLoaded()
	{
		if (!base.IsLoaded())
		{
			return false;
		}

		return true;
	}

	public void SetEvent(string eventid)
	{
		eventID = eventid;
	}

	public bool IsBossEvent()
	{
		return null != eventID;
	}

	SubChara GetEnemy(int pos)
	{
		if (null != m_enemies)
		{
			for (int i1 = 0; i1 < m_enemies.Count; i1++ )
			{
				SubChara	eChara = m_enemies[i1];
				if (eChara.order == pos)
				{
					return eChara;
				}
			}
		}
		return null;
	}

	void SetupEnemy(SubChara chara)
	{
		chara.isEndSetup = true;
		SubChara	eChara = GetEnemy(chara.order);
		if (null != eChara)
		{
			eChara.CopyParam(chara);
			chara.Clear();
		}
		else
		{
			m_enemies.Add(chara);
		}
	}

	void ChangeEnemy(SubChara chara)
	{
		chara.isEndSetup = true;
		SubChara	eChara = GetEnemy(chara.order);
		if (null != eChara)
		{
			m_enemies[chara.order-1] = chara;
			eChara.Clear();
		}
		else
		{
			m_enemies.Add(chara);
		}
	}

	SubChara CreateEnemyChara(string enemyID, eBATTLE_INDEX index)
	{
		SubChara	enemy = null;
		string		fileName;
		string		filePath;
		string		kind = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(enemyID);
		if (GetFileInfo(kind, out fileName, out filePath))
		{
			enemy = new SubChara(SubModel.eType.Enemy, filePath, fileName, index, enemyID, partyCount);
		}
		return enemy;
	}

	void SetEnemies(string[] enemyIDs, int[] enemyGauge, bool isBossBattle)
	{
		partyCount = 0;
		for (int i1 = 1; i1 <= enemyIDs.Length; i1++)
		{
			if (!string.IsNullOrEmpty(enemyIDs[i1 - 1]))
			{
				partyCount++;
			}
		}

		string		fileName;
		string		filePath;
		SubChara	maxGaugeEnemy = null;
		int			maxGauge = -1;

		bool ZeroFlag = false;	//	ゲージ溜まっていない敵がいるか

		//	敵オブジェクト設定.
		foreach (SubChara vChara in m_enemies)
		{
			if (null != vChara)
			{
				vChara.Clear();
			}
		}
		m_enemies.Clear();
		for (int i1 = 1; i1 <= enemyIDs.Length; i1++)
		{
			if (string.IsNullOrEmpty(enemyIDs[i1 - 1]))
			{
				continue;
			}

			string	enemyID = enemyIDs[i1 - 1];
			string	kind = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(enemyID);
			if (GetFileInfo(kind, out fileName, out filePath))
			{
				eBATTLE_INDEX	idx = eBATTLE_INDEX.ENEMY1;
				switch (i1)
				{
					case 1: idx = eBATTLE_INDEX.ENEMY1; break;
					case 2: idx = eBATTLE_INDEX.ENEMY2; break;
					case 3: idx = eBATTLE_INDEX.ENEMY3; break;
					case 4: idx = eBATTLE_INDEX.ENEMY4; break;
				}
				SubChara	eChara = new SubChara(SubModel.eType.Enemy, filePath, fileName, idx, enemyID, partyCount);
				SetupEnemy(eChara);
				eChara.gaugeKind = enemyGauge[i1 - 1];
				if (eChara.gaugeKind > maxGauge)
				{
					maxGauge = eChara.gaugeKind;
					maxGaugeEnemy = eChara;
				}
				if (eChara.gaugeKind <= 0)
				{
					ZeroFlag = true;
				}
			}
			else
			{
#if		DEBUG||DEBUG_LAUNCH
				UnityUtil.LogError("敵が作成出来ませんでした manage_id:" + enemyID);
#endif		//	DEBUG(|DEBUG_LAUNCH)
			}
		}

		//	ゲージ溜まっていなければ敵2を特別扱い(敵2が最もゲージ高いと決め打ちしている).
		if (partyCount >= 3 && maxGauge <= 0)
		{
			maxGaugeEnemy = m_enemies[1];
		}
		//	敵2が特別扱い.
		else if( partyCount >= 3 && !ZeroFlag ) {
			maxGaugeEnemy = m_enemies[1];
		}

		//	ゲージ最大くんが決定.
		if (isBossBattle && null != maxGaugeEnemy)
		{
			maxGaugeEnemy.isBoss = true;
#if		DEBUG||DEBUG_LAUNCH
			UnityUtil.Log( "ゲージ最大くん:" + maxGaugeEnemy.uniqueId );
#endif		//	DEBUG(|DEBUG_LAUNCH)
		}
	}

	void StackEnemy(string id)
	{
		if (!string.IsNullOrEmpty(id))
		{
			SubChara chara = CreateEnemyChara(id, eBATTLE_INDEX.ENEMY1);
			if (null != chara)
			{
				m_stockEnemies.Add(chara);
				LoadEnemyModel(chara);
			}
		}
	}

	public bool CallEnemy_1(string id, eBATTLE_INDEX callPos)
	{
		bool ret = false;
		int stockNo = 0;
		int callPosNo = (int)callPos - (int)eBATTLE_INDEX.ENEMY1;
		for (int i1 = 0; i1 < m_stockEnemies.Count; i1++)
		{
			if (m_stockEnemies[i1].GetMonsterEntity().id == id && null != m_enemies)
			{
				m_stockEnemies[i1].index = eBATTLE_INDEX.ENEMY1 + callPosNo;
				stockNo = i1;
				ret = true;
				break;
			}
		}
		bool isChangedBattlePos = false;
		if (ret)
		{
			ChangeEnemy(m_stockEnemies[stockNo]);
			m_stockEnemies.RemoveAt(stockNo);

			//	enemyCountMax更新キーにする.
			int enemyCount = m_pParty.GetAliveEnemyCount();
			if (enemyCount > enemyCountMax)
			{
				enemyCountMax = enemyCount;
				isChangedBattlePos = true;
			}

		}
		return isChangedBattlePos;
	}

	public bool CallEnemy_2(string id, eBATTLE_INDEX callPos)
	{
		SetBattlePositionEnemy(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum));
		SetupTarget3(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum));
		StackEnemy(id);

		entityMonster	mon = SingletonMonoBehaviour<dbMonster>.instance.Get(id);
		if (null != mon)
		{
			StackEnemy(mon.callId);
			StackEnemy(mon.metamoMonsterId);
		}

		return true;
	}

	public bool MetamoEnemy(eBATTLE_INDEX changeIdx, string id)
	{
		bool ret = false;
		int stockNo = 0;
		for (int i1 = 0; i1 < m_stockEnemies.Count; i1++)
		{
			if ( m_stockEnemies[i1].GetMonsterEntity().id == id )
			{
				m_stockEnemies[i1].index = changeIdx;
				SubChara chara = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum).GetSubCharaFromBattleID(changeIdx);
				m_stockEnemies[i1].gaugeKind = chara.gaugeKind;
				m_stockEnemies[i1].isBoss = chara.isBoss;
				stockNo = i1;
				ret = true;
                m_pParty.CancelSkillOrder(chara);
                break;
			}
		}
		if (ret)
		{
			ChangeEnemy(m_stockEnemies[stockNo]);
			string addStockId = m_stockEnemies[stockNo].GetMonsterEntity().metamoMonsterId;
			m_stockEnemies.RemoveAt(stockNo);

			partyCount = 0;
			for (int i1=0; i1 < m_enemies.Count; i1++)
			{
				if (null != m_enemies[i1] && !m_enemies[i1].IsDead())
				{
					partyCount++;
				}
			}

			SetBattlePositionEnemy(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum));
			SetupTarget2(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum));
			StackEnemy(addStockId);
		}
		return ret;
	}

	protected virtual void RequestTurn()
	{

		m_stockTurns = SingletonMonoBehaviour<svBattleMng>.instance.battleLogRef.GetBattleLog(logid);
		if (null == m_stockTurns)
		{
			m_stockTurns = new List<SubBattleTurn>();
		}
	}

	SubChara GetBattleChara(eBATTLE_INDEX kind, SubParty party=null)
	{
		int slotNo = 1;
		switch (kind)
		{
		case eBATTLE_INDEX.PARTY1:
		case eBATTLE_INDEX.ENEMY1:	slotNo = 1;	break;
		case eBATTLE_INDEX.PARTY2:
		case eBATTLE_INDEX.ENEMY2:	slotNo = 2;	break;
		case eBATTLE_INDEX.PARTY3:
		case eBATTLE_INDEX.ENEMY3:	slotNo = 3;	break;
		case eBATTLE_INDEX.PARTY4:
		case eBATTLE_INDEX.ENEMY4:	slotNo = 4;	break;
		}
		switch(kind)
		{
		case eBATTLE_INDEX.ENEMY1:
		case eBATTLE_INDEX.ENEMY2:
		case eBATTLE_INDEX.ENEMY3:
		case eBATTLE_INDEX.ENEMY4:
			if(null != m_enemies && slotNo <= m_enemies.Count)
			{
				return m_enemies[slotNo - 1];
			}
			break;
		case eBATTLE_INDEX.PARTY1:
		case eBATTLE_INDEX.PARTY2:
		case eBATTLE_INDEX.PARTY3:
		case eBATTLE_INDEX.PARTY4:
			if(party != null)
			{
				return party.GetMember(slotNo);
			}
			break;
		}
		return null;
	}

	bool IsPlayBattleChara(eBATTLE_INDEX index)
	{
		SubChara chara = GetBattleChara(index);
		if (null != chara && null != chara.anim)
		{
			return chara.anim.isPlayAlpha;
		}
		return false;
	}

	void ClearOldTurn(SubBattleTurn turnNew)
	{
		if (null != turnNew)
		{
			for (int i = m_runningTurns.Count -1; 0 <= i; --i)
			{
				SubBattleTurn	turnOld = m_runningTurns[i];
				if (null != turnOld)
				{
					turnOld.RemoveChara(turnNew.chara1);
					turnOld.RemoveChara(turnNew.chara2);
				}
			}
		}
	}

	public void CharaResurrection(SubParty party, eBATTLE_INDEX target)
	{
		SubChara chara = party.GetSubCharaFromBattleID(target);
		if (null != chara)
		{
			if (target <= eBATTLE_INDEX.PARTY4)
			{
				entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, chara.order);
				if (null != member)
				{
					member.SetHP(chara.GetWorkObject().hp);
				}
				chara.SetCasket(false);
				chara.UpdateParam();
			}
			chara.SetDeadFlag(false);
			chara.ResetIdleAnim();
			chara.PlayAnim(SubModelAnimator.eTag.Idle, false);
			chara.PlayAlphaAnim(1f, 1f);
			chara.SetAlpha(1f);
			chara.SetShadowVisible(true);
			chara.isDeadCommand = false;
			SubPartyUI.ReviveCharacter(party.partyNum, target);
			if (target > eBATTLE_INDEX.PARTY4)
			{
				SubPartyUI.SyncEnemyHpFromWork(partyNum, target);
				SubPartyUI.UpdateEnemyStatus(partyNum, chara.index);
				Earth.BattleUI.EnemyStatusUI.ShowHpGauge(1);
				chara.SetVisible(true);
				chara.isFadeOut = false;
			}
		}
	}

	void ResurrectionAll(SubParty party)
	{
		if (null != party)
		{
			SingletonMonoBehaviour<dbMember>.instance.SetMembersHPMax(party.partyNum);
			SingletonMonoBehaviour<svBattleMng>.instance.CreateAllResurrectionCommand(TimeSpan.FromSeconds(GAMEDEFINE.TIME_WAIT_MIN), 1f, paramRequest);
			svBattleMng.eBATTLE_EXCEC_MODE mode = SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode();
			if (mode == svBattleMng.eBATTLE_EXCEC_MODE.WIN && !callEndEncounter)
			{
				CallEndEncounter(party);
			}
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
			{
				SubChara chara = party.GetMember(i);
				if (null != chara)
				{
					CharaResurrection(party, chara.index);
				}
			}
		}
		isFriendAllDead = false;
	}

	public void DrawSpeedClearTargetTurn(int party)
	{
		if (drawSpeedClearTargetTurn && party == 1 && missionTurnKind == 1 && 0 < missionTurn)
		{
			Earth.BattleUI.Effect.SpeedClearTargetTurn(party, missionTurn);
		}
		drawSpeedClearTargetTurn = false;
	}

	public void DrawMessage(string id)
	{
		entityReport entity = new entityReport();
		entity.msgid = id;
		Earth.UI.AddReport(entity);
	}

	void DrawAppearMessage(int partyNum)
	{
		enemyNameDisp = false;

		DrawSpeedClearTargetTurn(1);
		Earth.BattleUI.EnemyStatusUI.ShowDispName(partyNum);
		Earth.BattleUI.EnemyStatusUI.ShowHpGauge(1);

		bool enemyAlive = false;
		for (int i = 0; i < m_enemies.Count; i++)
		{
			if ((null != m_enemies[i]) && (m_enemies[i].GetWorkObject() != null) && (!m_enemies[i].GetWorkObject().IsDead()))
			{
				enemyAlive = true;
				break;
			}
		}

		if (!enemyAlive)
		{
			return;
		}

		entityReport entity = new entityReport();
		switch (partyMsgKind)
		{
		case 0:
			entity.partynum = partyNum;
			entity.msgid = "RPT_BATTLE_START01";
			SubBattleTurn.SetReportCharaNameID(entity, 1, "enemy", partyNum, m_enemies[0]);
			Earth.UI.AddReport(entity);
			break;
		case 1:
			entity.partynum = partyNum;
			entity.msgid = "RPT_BATTLE_START02";
			SubBattleTurn.SetReportCharaNameID(entity, 1, "enemy", partyNum, m_enemies[0]);
			Earth.UI.AddReport(entity);
			break;
		case 2:
			entity.partynum = partyNum;
			entity.msgid = "RPT_BATTLE_START03";
			Earth.UI.AddReport(entity);
			break;
		}
	}

	void SetBattlePositionEnemy(SubParty party)
	{
		float[] offX = new float[3];
		int cnt = enemyCountMax;

		if (cnt == 2)
		{
			if (null != m_enemies[0])
			{
				SubChara ene1 = m_enemies[0];
				if (null != ene1 && ene1.IsLoaded() && (ene1.GetMonsterEntity().cameraSize[1] >= 2))
				{
					offX[0] -= largeHalfSize;
				}
			}
			if (m_enemies.Count > 1 && null != m_enemies[1])
			{
				SubChara ene2 = m_enemies[1];
				if (null != ene2 && ene2.IsLoaded() && (ene2.GetMonsterEntity().cameraSize[1] >= 2))
				{
					offX[1] += largeHalfSize;
				}
			}
		}
		else if (cnt == 3)
		{
			if (m_enemies.Count > 1 && null != m_enemies[1])
			{
				SubChara ene = m_enemies[1];
				if (null != ene && ene.IsLoaded() && (ene.GetMonsterEntity().cameraSize[1] >= 2))
				{
					offX[0] -= largeHalfSize;
					offX[2] += largeHalfSize;
				}
			}
			if (null != m_enemies[0])
			{
				SubChara ene = m_enemies[0];
				if (null != ene && ene.IsLoaded() && (ene.GetMonsterEntity().cameraSize[1] >= 2))
				{
					offX[0] -= largeHalfSize;
				}
			}
			if (m_enemies.Count > 2 && null != m_enemies[2])
			{
				SubChara ene = m_enemies[2];
				if (null != ene && ene.IsLoaded() && (ene.GetMonsterEntity().cameraSize[1] >= 2))
				{
					offX[2] += largeHalfSize;
				}
			}
		}

		float	totalOffX = 0;
		for (int i = 0; i < m_enemies.Count; i++)
		{
			SubChara eChara = m_enemies[i];
			if (null == eChara || !eChara.IsLoaded())
			{
				continue;
			}

			//	回転設定.
			eChara.ChangeDefaultRot(eChara.defaultRot.x, SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().enemyRotY, eChara.defaultRot.z);
			float	rad = (cnt - 1) * (SingletonMonoBehaviour<SubPartyMng>.instance.defaultEnemyWidth / 2f);
            if (cnt == 1)
            {
                eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m1Pos;
                eChara.defaultPos.x = rad;
            }
            else if (cnt == 2)
            {
                switch (i)
                {
                    case 0:
                    {
                        eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m1Pos;
                        eChara.defaultPos.x = rad - 1f * SingletonMonoBehaviour<SubPartyMng>.instance.defaultEnemyWidth;
                    }   break;
                    case 1:
                    {
                        eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m2Pos;
                        eChara.defaultPos.x = rad - 0f * SingletonMonoBehaviour<SubPartyMng>.instance.defaultEnemyWidth;
                    }   break;
                }
            }
            else
            {
                switch (i)
                {
                    case 0:
                    {
                        eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m1Pos;
                        eChara.defaultPos.x = rad - 2f * SingletonMonoBehaviour<SubPartyMng>.instance.defaultEnemyWidth;
                    }   break;
                    case 1:
                    {
                        eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m2Pos;
                        eChara.defaultPos.x = rad - 1f * SingletonMonoBehaviour<SubPartyMng>.instance.defaultEnemyWidth;
                    }   break;
                    case 2:
                    {
                        eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m3Pos;
                        eChara.defaultPos.x = rad - 0f * SingletonMonoBehaviour<SubPartyMng>.instance.defaultEnemyWidth;
                    }   break;
                }
            }
			Vector3		scl = Vector3.one * SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData(1).mScl.x;
			eChara.defaultScale = scl * eChara.GetMonsterEntity().drawSize[1];

			if (IsBossEvent())
			{
				entityBG	entBg = SingletonMonoBehaviour<dbBG>.instance.Get(bgId);
				eChara.defaultPos += entBg.battlePosOffset[i];
			}

			eChara.defaultPos.x += offX[i];
			totalOffX += offX[i];
		}

		for (int i = 0; i < m_enemies.Count; i++)
		{
			SubChara eChara = m_enemies[i];
			if (null == eChara || !eChara.IsLoaded())
			{
				continue;
			}
			//	初期位置設定.
			eChara.defaultPos.x -= totalOffX / 2;
			eChara.GotoTargetPointTime(eChara.defaultPos, 0f);
			eChara.transform.localScale = eChara.defaultScale;
		}
	}

	void SetBattlePosition(SubParty party)
	{
		party.SetBattlePosition(IsBossEvent());

		SetBattlePositionEnemy(party);
	}

	void SetWalkPosition(SubParty party)
	{
		party.SetWalkPosition();

		for(int i = 0 ; i < m_enemies.Count ; i++)
		{
			SubChara eChara = m_enemies[i];
			if (null == eChara || !eChara.IsLoaded())
			{
				continue;
			}

			//	 パーティー毎回転設定.
			eChara.ChangeDefaultRot( eChara.defaultRot.x, SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().enemyRotY, eChara.defaultRot.z );

			switch (i)
			{
			case 0: eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m1Pos; eChara.GotoTargetPointTime( SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m1Pos, 0); break;
			case 1: eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m2Pos; eChara.GotoTargetPointTime( SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m2Pos, 0); break;
			case 2: eChara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m3Pos; eChara.GotoTargetPointTime( SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().m3Pos, 0); break;
			}
		}
	}

	private void  CallEndEncounter(SubParty party)
	{
		if (!callEndEncounter)
		{
			party.RequestSessionOnEndScene(this, false);
			entityProgressDetails entity = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(1, time);
			if (entity != null)
			{
				entity.getListDispOff = true;
			}
			callEndEncounter = true;
		}
	}

	void SubBattleCreateCommand(SubParty party, float dTime, string cuttingSkill="", int cuttingOrder = 0, int cuttingTargetOrder = 0, int cuttingLevel = 1, int lockonOrder = 0)
	{
		SingletonMonoBehaviour<svBattleMng>.instance.MakeCmdPackId();

		svBattleMng.eBATTLE_EXCEC_MODE	bmodeBefore = SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode();
		SingletonMonoBehaviour<svBattleMng>.instance.ExcecBattle(paramRequest, TimeSpan.FromSeconds(dTime),
																cuttingSkill, cuttingOrder - 1, cuttingTargetOrder - 1,
		                                                         1f, cuttingLevel, lockonOrder - 1);
		svBattleMng.eBATTLE_EXCEC_MODE	bmodeAfter = SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode();
		if (bmodeBefore != bmodeAfter)
		{
			if (bmodeAfter == svBattleMng.eBATTLE_EXCEC_MODE.WIN)
			{
				if (!callEndEncounter)
				{
					CallEndEncounter(party);
				}

				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() && !waitMultiOverkillCommand && !recvMultiOverkillCommand)
				{
					waitMultiOverkillCommand = true;
				}
			}
		}

		RequestTurn();
		if (null != m_stockTurns)
		{
			m_stockTurns.Sort(
				(SubBattleTurn x, SubBattleTurn y) =>
				{
					return x.time.CompareTo(y.time);
				}
			);
			DistinctSkillFinish( m_stockTurns );
		}
	}
	
	//	ターゲットをえらぶ.
	void TargettingCB(int partyNum, int partyOrder, bool isSelect)
	{
		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendTarget(isSelect, partyOrder + 1);
		}
		else
		{
			m_isTargetting = isSelect;
			m_targetOrder = partyOrder + 1;
		}
	}

	void MultiTargettingCB(eBATTLE_INDEX idx, bool isTarget, int targetOrder)
	{
		if (idx <= eBATTLE_INDEX.PARTY4)
		{
			//	ターゲットUIのフラグ更新.
			entityMember partyMem = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, (int)idx + 1);
			entityMember eachMem;
			for (int i = 0; i < 4; i++)
			{
				eachMem = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, i + 1);
				if (eachMem.userid == partyMem.userid)
				{
					isTargetList[i] = isTarget;
					targetOrderList[i] = targetOrder;
				}
			}
		}
		if (isTarget)
		{
			Earth.BattleUI.Window.ShowTargetCursor(partyNum, targetOrder, idx);
		}
		else
		{
			Earth.BattleUI.Window.HideTargetCursor(partyNum, idx);
		}
	}

	public void MultiCancelOrbCb(eBATTLE_INDEX idx, string skill)
	{
		var Character = m_pParty.GetSubCharaFromBattleID(idx);
		if (string.IsNullOrEmpty(skill))
		{
			m_pParty.CancelSkillOrder(Character);
		}
		else
		{
			CancelItemUseMulti(idx, skill);
		}
	}

	private bool MultiPermissionCB(SubConnect.ConnectData resData)
	{
		SubChara chara = GetBattleChara(resData.actor, m_pParty);

		//　一部オーブのみが対象(アイテムは除く)
		if (chara != null && string.IsNullOrEmpty(resData.skill))
		{
			if (chara.GetWorkObject().GetSkillGaugeRate() < MultiSuccessGaugeRage)
			{
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOrbCancel(resData.actor, null);
                m_pParty.MultiSendOrbGauge(resData.actor);
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			return true;
		}
	}

	private void MultiSyncHpCB(string hpList)
	{
		var split = hpList.Split(',');
		for(int idx=0; idx<4; ++idx)
		{
			var workObj = m_pParty.GetMemberFromIndex(idx);
			if (workObj == null)
			{
				continue;
			}

			if( idx < split.Length )
			{
				int old = workObj.GetWorkObject().GetParam(eWORK_PARAM.HP);
				int hp = 0;
				int.TryParse(split[idx], out hp);
				workObj.GetWorkObject().SetParam(eWORK_PARAM.HP, hp);
				SingletonMonoBehaviour<dbMember>.instance.SetMemberHP(1, workObj.order, hp);
				if (old > 0 ^ hp > 0)
				{
					workObj.SetCasket(hp <= 0);
				}
			}
		}
	}

	private void MultiTurnChangeCB( int turnFlag, int turnCount, int turnCt, int bossTurnCt )
	{
		if( SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() )
		{
			m_pParty.resultData.turnCt = turnCt;
			m_pParty.resultData.bossTurnCt = bossTurnCt;
		}

		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			SingletonMonoBehaviour<svBattleMng>.instance.TurnChangeCommand(paramRequest, TimeSpan.FromSeconds(0), turnFlag, turnCount);
		}
	}

	private void MultiOrbEnemyCB( int actor, string skillId, float recast )
	{
		Earth.BattleUI.EnemyStatusUI.MultiOrbSkillUse( 1, (eBATTLE_INDEX)actor, skillId, recast );
	}

	private void MultiOverKillCB( int flag )
	{
		if( !SingletonMonoBehaviour<SubPartyMng>.instance.IsMultiParent() )
		{
			if (flag == 1)
			{
				MultiOverKillCt++;
			}
			else
			{
				recvMultiOverkillCommand = true;
				waitMultiOverkillCommand = false;
			}
		}
	}

	void SetupTarget(SubParty party)
	{
		m_isTargetting = false;
		m_targetOrder = 0;

		var builder = new Earth.Battle.SubPartyTargetInfoBuilder();
		var builder1 = new Earth.BattleUI.EnemyStatus.EnemyStatusUIInfoBuilder();
		for (int i=0; i< m_enemies.Count; ++i)
		{
			if (m_enemies[i] != null)
			{
				builder.AddTargetData(m_enemies[i]);
				builder1.AddEnemyData(m_enemies[i]);
			}
		}
		SubPartyUI.InitializeTarget(party.partyNum, builder.GetInfo());
		SubPartyUI.InitializeEnemyStatusInfos(party.partyNum, builder1.GetInfo());

		m_isTargetting = false;
		SubPartyUI.RegisterCallBackOnTouchTarget(party.partyNum, TargettingCB);
	}

	void SetupTarget2(SubParty party)
	{
		m_isTargetting = false;
		m_targetOrder = 0;

		var builder = new Earth.Battle.SubPartyTargetInfoBuilder();
		var builder1 = new Earth.BattleUI.EnemyStatus.EnemyStatusUIInfoBuilder();
		for (int i=0; i< m_enemies.Count; ++i)
		{
			if (m_enemies[i] != null)
			{
				builder.AddTargetData(m_enemies[i]);
				builder1.AddEnemyData(m_enemies[i]);
			}
		}
		SubPartyUI.InitializeTarget(party.partyNum, builder.GetInfo());
		for (int i = 0; i < m_enemies.Count; i++)
		{
			if (m_enemies[i] != null && m_enemies[i].IsDead())
			{
				SubPartyUI.IgnoreTargetCursor(party.partyNum, m_enemies[i].index);
			}
		}
		SubPartyUI.UpdateEnemyStatusInfos(party.partyNum, builder1.GetInfo());
	}

	void SetupTarget3(SubParty party)
	{
		m_isTargetting = false;
		m_targetOrder = 0;

		var builder = new Earth.Battle.SubPartyTargetInfoBuilder();
		var builder1 = new Earth.BattleUI.EnemyStatus.EnemyStatusUIInfoBuilder();
		for (int i=0; i< m_enemies.Count; ++i)
		{
			if (m_enemies[i] != null && !m_enemies[i].IsDead())
			{
				builder.AddTargetData(m_enemies[i]);
				builder1.AddEnemyData(m_enemies[i]);
			}
		}
		SubPartyUI.InitializeTarget(party.partyNum, builder.GetInfo());
		SubPartyUI.UpdateEnemyStatusInfos(party.partyNum, builder1.GetInfo());
	}

	void EndCamDirectionCb()
	{
		DrawAppearMessage(1);
	}

	public void StartEvent(string eventid)
	{
		eventWait = true;
		SubResumeParty.instance.battleEvent = eventid;
		Earth.BattleUI.TargetCursor.Enable(1, false);
	}

	public bool IsEventWait()
	{
		return eventWait;
	}

	public void EndEvent()
	{
		if (enemyNameDisp)
		{
			DrawAppearMessage(1);
		}
		eventWait = false;
		SubResumeParty.instance.battleEvent = null;
		Earth.BattleUI.TargetCursor.Enable(1, true);
	}

	public void StartActionMotion(SubChara chara)
	{
		directionChara = chara;
		waitAttack = MAX_WAIT_ATTACK;
	}

	public void EndActionMotion()
	{
		waitAttack = 0f;
	}

	public void CountActionMotion(float dt)
	{
		if (directionChara != null && directionChara.anim.IsPlayAnim(SubModelAnimator.eTag.Idle) && waitAttack < MAX_WAIT_ATTACK - 1f)
		{
			waitAttack = 0;
		}
		else if (directionChara == null)
		{
			waitAttack = 0;
		}
		else
		{
			waitAttack -= EarthUtil.GetBattleDeltaTime();
		}
	}

	public void MotionEventCallback(object obj)
    {
        SubBattleEvent.PlayEffect(m_pParty, (BattleEventArgs[])obj);
        EndActionMotion();

    }

	private void PlayHitEffect(ref BattleEventArgs tempArgs, SubParty party, SubBattleTurn turnData, entityTriggerSkill skill)
	{
		if (skill == null)
		{
			return;
		}
		string effectName = skill.GetHitEffectName (turnData.value4);

		if (!string.IsNullOrEmpty(effectName))
		{
			Vector3 effectPos = turnData.chara2.GetEffectPosition(effectName);
			entityEffect effect = SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
			tempArgs.delay = effect.delay;

			tempArgs.Effect(
				effectName,
				skill.GetHitSe(turnData.value4),
				effectPos,
				1f
			);
		}
		else
		{
			tempArgs.delay = 0f;
		}
	}

    public void PlayStatusEffect(SubParty party, SubBattleTurn turnData, List<BattleEventArgs> argsList, string statusID, int value2, int value3, float effectSize = 1f, bool lastAttackBegin = false, bool lastAttackEnd = false, bool deadAttack = false, bool overKillBlur = false)
	{
        entityStatusChange status;
        if (!string.IsNullOrEmpty(statusID) && SingletonMonoBehaviour<dbStatusChange>.instance.Get(statusID, out status))
        {
            BattleEventArgs tempArgs = new BattleEventArgs(party, STATUS_CHANGE_EFFECT_DELAY);
            bool changed = false;
            string effectName = status.GetEffect(value3);
            if (!string.IsNullOrEmpty(effectName))
            {
                tempArgs.Effect(
                    effectName,
					status.GetSe(value3),
                    turnData.chara2.GetEffectPosition(effectName),
                    effectSize,
					null,
					statusID,
					status.effectPriority
                );
                changed = true;
            }
            if (turnData.value3 > 0 && status.IsParam(eSTATUS_CHANGE_KIND.DEATH))
            {
                tempArgs.Anim(turnData.chara2, SubModelAnimator.eTag.Dead);
                tempArgs.isDeadAttack = deadAttack;
                if (deadAttack && lastAttackEnd)
                {
                    tempArgs.isDeadAttack = true;
                }
                tempArgs.isBoss = IsBossEvent();
                tempArgs.isOverKill = overKillBlur;
                tempArgs.damageTargetChara = turnData.chara2;
                if (lastAttackBegin)
                {
                    tempArgs.isLastAttackBegin = true;
                }
                if (lastAttackEnd)
                {
                    //delayをクリアしてしまうと即時にダメージの値が変化してしまい違和感の原因となるので、
                    //隠蔽処理を行っている時間だけ時間を確保している。
                    tempArgs.delay = 1.6f;
                    tempArgs.isLastAttackEnd = true;
                }
                changed = true;
            }
            else if (turnData.value3 != 0)
            {
                tempArgs.damageTargetChara = turnData.chara2;
                if (lastAttackBegin)
                {
                    tempArgs.isLastAttackBegin = true;
                }
                if (lastAttackEnd)
                {
                    tempArgs.isDeadAttack = true;
                    //delayをクリアしてしまうと即時にダメージの値が変化してしまい違和感の原因となるので、
                    //隠蔽処理を行っている時間だけ時間を確保している。
                    tempArgs.delay = 1.6f;
                    tempArgs.isLastAttackEnd = true;
                    changed = true;
                }
            }
            if (changed)
            {
                argsList.Add(tempArgs);
            }
            if (!turnData.chara2.effectDict.ContainsKey(statusID))
            {
                effectName = status.GetLoopEffect(value3);
                if (!string.IsNullOrEmpty(effectName))
                {
                    tempArgs = new BattleEventArgs(party, 0f);
                    SubChara.StatusEffect ef = new SubChara.StatusEffect();
                    ef.effect = null;
                    ef.priority = status.effectPriority;
                    ef.rank = value2;
                    turnData.chara2.effectDict.Add(statusID, ef);
                    tempArgs.Effect(
                        effectName,
						null,
                        turnData.chara2.GetEffectPosition(effectName),
                        effectSize,
						turnData.chara2.effectDict,
						statusID,
						status.effectPriority
                    );
                    tempArgs.target = turnData.chara2.transform;
                    entityEffect effect = SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
                    if (effect != null && effect.basePos == 5 && !string.IsNullOrEmpty(effect.nodeName))
                    {
                        tempArgs.target = turnData.chara2.transform.FindChild(effect.nodeName);
                        tempArgs.effectPosition = Vector3.zero;
                        tempArgs.worldPositionStays = false;
                    }
                    argsList.Add(tempArgs);
                }
            }
        }
	}

	//
	// バトル演出関連Start
	//

	public void BattleStartDirectionInit(SubParty party)
	{
		foreach (SubChara ene in m_enemies)
		{
			if(ene.isBoss)
			{
				entityMonster mon = ene.GetMonsterEntity();
				if(mon != null && !string.IsNullOrEmpty(mon.bossCameraId))
				{
					string filepath = "object_system/BattleCamera/" + mon.bossCameraId + ".unity3d";
					bossCamera = new SubModel(SubModel.eType.BG, filepath, mon.bossCameraId);
					bossCamera.SetLoadPriority(10);
					bossCamera.Load();
				}
				break;
			}
		}
	}

	public bool BattleStartDirectionIsLoaded()
	{
		return null == bossCamera || bossCamera.IsLoaded();
	}

	public void BattleStartDirectionStart(SubParty party)
	{
		party.SetEndCameraDirectionCallBack(EndCamDirectionCb);
		enemyNameDisp = true;

		if (null != bossCamera)
		{
			bossCameraObject = UnityEngine.Object.Instantiate(bossCamera.loader.asset) as GameObject;
			EarthUtil.SetGameObjectParent(bossCameraObject.transform, party.transform);
			bossCameraObject.SetActive(false);
			bossCamera.ReleaseAssetBundle();
			defaultCameraObject = SingletonMonoBehaviour<SubPartyMng>.instance.CameraDirectionObj[(int)SubCameraDirection.eCAMERA_KIND.AppearDefault];
			SingletonMonoBehaviour<SubPartyMng>.instance.CameraDirectionObj[(int)SubCameraDirection.eCAMERA_KIND.AppearDefault] = bossCameraObject;

			party.subCamDirect.LoadCameraDirect();
		}

		Vector3 targetPos = m_enemies[0].defaultPos;
		for (int i = 0; i < m_enemies.Count; i++)
		{
			if (null != m_enemies[i] && m_enemies[i].isBoss)
			{
				targetPos = m_enemies[i].defaultPos;
				m_enemies[i].PlayAnim(SubModelAnimator.eTag.Enter);
			}
		}
		party.StartCameraDirection(targetPos, SubCameraDirection.eCAMERA_KIND.AppearBoss);
	}

	public void BattleStartDirectionAppearMsg(SubParty party)
	{
		SubChara eny = m_enemies[0];
		for(int i1 = 0; i1 < m_enemies.Count; i1++)
		{
			if (null != m_enemies[i1] && m_enemies[i1].isBoss)
			{
				eny = m_enemies[i1];
			}
		}
		SubPartyUI.BossAppearEffect(party.partyNum, eny.uniqueId);

		Earth.BattleUI.EnemyStatusUI.DispOff(partyNum);
		enemyNameDisp = true;
	}

	public void BattleStartDirectionStartBattleBGM()
	{
		SingletonMonoBehaviour<SubPartyMng>.instance.StartBattleBGM(IsBossEvent());
	}

	//
	// バトル演出効果関連End
	//

	public IEnumerator UpdateState0(SubParty party)
	{
		yield return party.StartCoroutine( base.CoroutineUpdate( party ) );
		m_battleState++;
	}

	public IEnumerator UpdateState1 (SubParty party)
	{
		if(null == m_enemies)
		{
			yield break;
		}

		while(party.isEncountSession)
		{
			yield return null;
		}

		enemyCount = m_enemies.Count;
		party.isSpecialBoss = false;

		for (int i = 0; i < enemyCount; i++)
		{
			SubChara ene = m_enemies[i];
			if (null != ene)
			{
				while(!ene.IsLoaded())
				{
					yield return null;
				}
				party.CreateModel(ene);

				SetEnemyPosWalk(i);
				ene.SetShadow();
				ene.SetAlpha(0f);
				if (IsBossEvent() && party.dungeonInfo.GetEntityBG().bossHideWalk)
				{
					ene.SetShadowVisible(false);
					ene.SetVisible(false);
				}
				else
				{
					ene.PlayAlphaAnim(1f, 0.75f);
				}
				if (ene.GetMonsterEntity().isSpecial)
				{
					party.isSpecialBoss = true;
				}

				StackEnemy(ene.GetMonsterEntity().callId);
				StackEnemy(ene.GetMonsterEntity().metamoMonsterId);
			}
		}

		partyMsgKind = 0;
		if (null != m_enemies)
		{
			string name = string.Empty;
			SubChara chara = m_enemies[0];
			if(chara != null)
			{
				name = chara.prefabname;
			}

			for (int k = 1; k < m_enemies.Count; k++)
			{
				chara = m_enemies[k];
				if (chara != null)
				{
					if (name == chara.prefabname)
					{
						if (partyMsgKind == 0)
						{
							partyMsgKind = 1;
						}
					}
					else
					{
						partyMsgKind = 2;
					}
				}
			}
		}
		m_battleState++;
	}

	private void SetEnemyPosWalk(int order)
	{
		SubChara subChara = m_enemies[order];
		if (null == subChara)
		{
			return;
		}

		float SMALL = 1f;
		float LARGE = 2.5f;

		if (order >= 1)
		{
			//最初の敵(2人目以降共通)
			if (subChara.IsLoaded())
			{
				if (subChara.GetMonsterEntity().cameraSize[0] == 1 )
				{
					subChara.defaultPos.x += SMALL;
				}
				else if (subChara.GetMonsterEntity().cameraSize[0] >= 2)
				{
					subChara.defaultPos.x += LARGE;
				}
			}

			//基準の敵(2人目以降共通)
			if (null != m_enemies[0])
			{
				SubChara ene = m_enemies[0];
				if (null != ene && ene.IsLoaded())
				{
					if (ene.GetMonsterEntity().cameraSize[0] == 1)
					{
						subChara.defaultPos.x += SMALL;
					}
					else if (ene.GetMonsterEntity().cameraSize[0] >= 2)
					{
						subChara.defaultPos.x += LARGE;
					}
				}
			}
		}

		if (order >= 2)
		{
			//2番目までの敵（3人目以降）
			if (null != m_enemies[1])
			{
				SubChara ene = m_enemies[1];
				if (null != ene && ene.IsLoaded())
				{
					if (ene.GetMonsterEntity().cameraSize[0] == 1)
					{
						subChara.defaultPos.x += SMALL * 2f;
					}
					else if (ene.GetMonsterEntity().cameraSize[0] >= 2)
					{
						subChara.defaultPos.x += LARGE * 2f;
					}
				}
			}
		}
	}

	private bool CheckEncountEffect(SubParty party)
	{
		return (GAMEDEFINE.APPERMESSAGE_DISTANCE + 1.5f) > - GetNowDX(party);
	}

	public void UpdateState2(SubParty party)
	{
		if (CheckEncountEffect(party))
		{
			m_battleState++;
		}

		enemyDPos.x = - GetNowDX(party);
		bool isEndPos = 0f >= enemyDPos.x;
		for (int i = 0; i < enemyCount; i++)
		{
			SubChara ene = m_enemies[i];
			ene.localPosition = isEndPos ? m_enemies[i].defaultPos : m_enemies[i].defaultPos + enemyDPos;
		}
	}

	public IEnumerator UpdateState3(SubParty party)
	{
		SubBattleDirector director = null;

		bgId = party.dungeonInfo.bg;

		if (!encountDrect && GAMEDEFINE.APPERMESSAGE_DISTANCE > - GetNowDX(party))
		{
			encountDrect = true;

			nav.navRouteUser	user = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
			if (null != user)
			{
				if (party.dungeonInfo.IsFieldMission())
				{
					bgId = user.GetBGId();
					party.m_isDungeonSetup = false;
					party.PreLoadChangeBG(bgId, true);
				}
			}

			if (SubResumeParty.instance.IsContinue())
			{
				string bg = SubResumeParty.instance.battleBackground;
				if( !string.IsNullOrEmpty(bg) )
				{
					director = new SubBattleDirector(this, party);
					director.LoadResource(1, bg);
				}
			}

			SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus = eBattleStatus.Battle;

			nav.navRouteUser	navUser = SingletonMonoBehaviour<navMng>.instance.GetUser(1);
			if (navUser.IsTravel())
			{
				navUser.Event.Stop();
			}

			nav.navRouteSearchResult	navResult = SingletonMonoBehaviour<navMng>.instance.GetSelectRoute(navUser.partyNo);
			if (null != navResult)
			{
				navResult.DeleteMonster(logid);
			}

			SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiMapObjMng>();
			SingletonMonoBehaviour<nguiMng>.instance.useOffsetMainCam = false;
			
			if (SubResumeParty.instance.IsContinue())
			{
				string bgm = SubResumeParty.instance.battleBGM;
				if (!string.IsNullOrEmpty(bgm))
				{
					SingletonMonoBehaviour<SoundMng>.instance.SwapBGM(bgm, false, false, 10);
					SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
				}
				else
				{
					BattleStartDirectionStartBattleBGM();
				}
			}
			else if (party.isSpecialBoss)
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleBOSS_APPEAR");
				BattleStartDirectionStartBattleBGM();
			}
			else
			{
				BattleStartDirectionStartBattleBGM();
			}

			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				nav.navRouteUser	userU = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
				if (null != userU)
				{
					userU.PauseEnvironmentSound();
				}
			}

			bool isBattleResume = SubResumeParty.instance.IsContinue() && SubResumeParty.instance.battleTiming == SubResumeParty.Timing.PlayingBattle;
			if (!isBattleResume)
			{
				party.m_fade.Encount();
			}
			yield return new WaitForEndOfFrame();

			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Hidden);
			}

			yield return new WaitForSeconds(isBattleResume ? 0.1f : 1.45f);
		}

		bool isEndPos = 0f >= enemyDPos.x;
		if (!encountDrect)
		{
			enemyDPos.x = - GetNowDX(party);
			isEndPos = false;
		}
		else
		{
			enemyDPos.x = 0f;
			isEndPos = true;
		}

		for (int i = 0; i < enemyCount; i++)
		{
			SubChara ene = m_enemies[i];
			ene.localPosition = isEndPos ? ene.defaultPos : ene.defaultPos + enemyDPos;
		}

		if( isEndPos )
		{
			if (!Earth.BattleUI.Switch.Get().pause || SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				Earth.BattleUI.Switch.Get().ChangeSpeed(Earth.BattleUI.Switch.Get().IsSpeedButtonOn());
			}
			SingletonMonoBehaviour<SubPartyMng>.instance.isBattle = true;

			party.isBossBattle = IsBossEvent ();
			party.m_enemies = m_enemies;

			if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() || !Earth.BattleUI.PauseMenu.IsActive(party.partyNum))
			{
				SubPartyUI.SlideOutProgressBar(party.partyNum);
			}

			enemyCountMax = party.GetAliveEnemyCount();
			SetBattlePosition(party);
            party.ClearSkillOrder();

			party.canEscapeBattle = canEscape;

			SingletonMonoBehaviour<svBattleMng>.instance.StartBattleExcec(
				paramRequest,
				time,
				this
				);
			SingletonMonoBehaviour<svBattleMng>.instance.partyMsgKind = partyMsgKind;

			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				party.ChangeForeAvatar();
			}
			SingletonMonoBehaviour<AvatarMng>.instance.OnBattleStartAll();

			for (int i = 0; i < 4; ++i)
			{
				SubChara unit = party.GetMember(i + 1);
				if (null == unit)
				{
					continue;
				}

				if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
				{
					unit.anim.ResetIdleAnim();
				}
				unit.ChangeIdleMotion();
				unit.PlayAnim(SubModelAnimator.eTag.Idle, true);
				unit.ClearUseOrb();

				entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(party.partyNum, unit.order);
				if (null != member)
				{
					Earth.UI.ChangeMemberStatus(member);
					if (member.hp <= 0)
					{
						unit.SetCasket(true);
					}
				}

				unit.ChangeStatusEffect(false);
				foreach (string key in unit.effectDict.Keys)
				{
					SubChara.StatusEffect ef = unit.effectDict[key];
					entityStatusChange status;
					if (ef.effect == null && SingletonMonoBehaviour<dbStatusChange>.instance.Get(key, out status))
					{
						string effectName = status.GetLoopEffect(ef.rank);
						if (!string.IsNullOrEmpty(effectName))
						{
							entityEffect entEff = SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
							if (entEff != null && entEff.basePos == 5)
							{
								if (!string.IsNullOrEmpty(entEff.nodeName) && unit != null)
								{
									ef.effect = party.PlayEffect(effectName, Vector3.zero, 1f, unit.transform.FindChild(entEff.nodeName));
								}
							}
							else
							{
								ef.effect = party.PlayEffect(effectName, unit.GetOffsetEffectPosition(effectName));
								ef.effect.transform.SetParent(unit.transform, false);
							}
						}
					}
				}
				unit.SetActiveStatusEffect(true);

			}

			if(null == m_runningTurns)
			{
				m_runningTurns = new List<SubBattleTurn>();

			}
			SetupTarget(party);

			for (int i = 0; i < m_enemies.Count; i++)
			{
				if (null != m_enemies[i])
				{
					m_enemies[i].SetAlpha(1);
					m_enemies[i].SetVisible(true);
					m_enemies[i].PlayAlphaAnim(1f, 1f);
					m_enemies[i].SetShadowVisible(true);
				}
			}
			Earth.BattleUI.EnemyStatusUI.HideHpGauge(1);
			SubPartyUI.SetEnableTargetLock(1, false);

			bool Resume = SubResumeParty.instance.IsContinue();
			if( Resume )
			{
				SingletonMonoBehaviour<svBattleMng>.instance.BattleContinue();
				skipGameOverSession = SubResumeParty.instance.isAllDead;

				string bg = SubResumeParty.instance.battleBackground;
				if( !string.IsNullOrEmpty(bg) )
				{
					//	背景用テクスチャ待ち.
					while (!director.ChangeBackground())
					{
						yield return null;
					}
	
				    for (int index = 0; index < m_enemies.Count; index++)
				    {
				        if (m_enemies[index] != null)
				        {
				            director.SetPosition((int) eBATTLE_INDEX.ENEMY1 + index);
				        }
				    }
					director = null;
				}

				if( string.IsNullOrEmpty(SubResumeParty.instance.battleEvent) )
				{
					SubResumeParty.instance.EndContinue(SubResumeParty.Timing.PlayingBattle);
				}
			}

			// マルチ同期.
			if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend = false;
				yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.Clear();
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetSelectTargetCb(MultiTargettingCB);
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetPermissionCb(MultiPermissionCB);
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetCancelOrbCb(MultiCancelOrbCb);
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetSyncHpCb(MultiSyncHpCB);
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetTurnChangeCb(MultiTurnChangeCB);
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetOrbEnemyCb(MultiOrbEnemyCB);
				SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetOverKillStartCb(MultiOverKillCB);

				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
				{
					SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendSpeedFlag(Earth.BattleUI.Switch.Get().IsSpeedButtonOn());
				}
			}

			//　初回のバトルコマンド処理.
			while(svBattleMng.eBATTLE_EXCEC_MODE.EXCEC != SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode())
			{
				SubBattleCreateCommand(party, 0f);
			}
			if (Resume && !string.IsNullOrEmpty(SubResumeParty.instance.battleEvent))
			{
				SingletonMonoBehaviour<svBattleMng>.instance.CreateEventCommand(paramRequest, TimeSpan.Zero, SubResumeParty.instance.battleEvent);
				SubResumeParty.instance.EndContinue(SubResumeParty.Timing.PlayingBattle);
			}
			SubBattleEvent.isPlaying = false;
			//	ダンジョン背景読み込み完了待機.
			while (!party.m_isDungeonSetup)
			{
				yield return new WaitForEndOfFrame();
			}

			var stocKenemyNum = m_stockEnemies.Count;
			for(int i = 0; i < stocKenemyNum; i++)
			{
				SubChara ene = m_stockEnemies[i];
				while(!ene.IsLoaded())
				{
					yield return null;
				}
				if (null == ene.gameObject)
				{
					Vector3 dispOutPos = new Vector3(30f, 0f, 0f);
					party.CreateModel(ene);
					ene.transform.position = dispOutPos;
					ene.SetShadow();
				}
			}

			//	エフェクトロード待ち.
			while (!party.effectManager.IsLoadedAll())
			{
				yield return null;
			}

			// マルチ同期.
			if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());

				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
				{
					string hpList = string.Empty;
					for (int idx = 0; idx < 4; ++idx)
					{
						var workObj = party.GetMemberFromIndex(idx);
						if (idx > 0)
						{
							hpList += ",";
						}
						if(workObj != null)
						{
							hpList += workObj.GetWorkObject().hp.ToString();
						}
						else
						{
							hpList += "0";
						}
					}
					SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendSyncHp(hpList);
				}
				party.updateSkillSet();
			}

			SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Battle);

			if(IsBossEvent() && !SubResumeParty.instance.IsResumeTiming(SubResumeParty.Timing.PlayingBattle))
			{	//	ボスはオープニングへ.
			}
			else
			{
				party.SetEndCameraDirectionCallBack(EndCamDirectionCb);
				party.StartCameraDirection(m_enemies[0].defaultPos, SubCameraDirection.eCAMERA_KIND.AppearDefault);
				enemyNameDisp = true;
			}

			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				party.m_fadeDungeon.SetAlpha(1f);
				party.m_fadeDungeon.FadeIn(1f);
			}
			else if(!IsBossEvent() || Resume)
			{
				party.m_fade.FadeIn(1f);
			}

			//	オーブをため終わったらAIに処理を要求する
			SubPartyUI.RegisterCallBackOnSkillChargeUser(partyNum, chargeUserIndex =>
			{
				if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattleAI)
				{
					SingletonMonoBehaviour<svBattleMng>.instance.doAIWithSkillOrb(chargeUserIndex);
				}
			});

			//　カメラ位置.
			string[] enemyIds = new string[3];
			var callType = ePosType.ForSmall;	//	呼びだす敵の中から、呼び出し側の敵の最大カメラサイズを探す
			for (int i = 0; i < enemyCount; i++)
			{
				enemyIds[i] = m_enemies[i].uniqueId;
				m_enemies[i].ClearUseOrb();

				if (!string.IsNullOrEmpty(m_enemies[i].GetMonsterEntity().callId))
				{
					ePosType tempType = (ePosType)SingletonMonoBehaviour<dbMonster>.instance
						.Get(m_enemies[i].GetMonsterEntity().callId).cameraSize[1];
					if (tempType > callType)
					{
						callType = tempType;
					}
				}
			}

			var type = SubPartyData.GetCameraPosType(enemyIds[0], enemyIds[1], enemyIds[2], 1);
			if (callType > type)
			{
				type = callType;
			}

			party.SetCameraPos(type);
			party.m_camScript.SetPosType(type, 0.5f, 0.5f, 0.5f);

            var turn = 0;
			missionTurnKind = 0;
			missionTurn = 0;
			if (!Resume)
			{
				party.resultData.turnCt++;
				if (IsBossEvent())
				{
					party.resultData.bossTurnCt++;
				}
			}

			if (party.resultData.IsClearTurnMission(eMIT_ClearKind.BOSS_KILL_TURN, out turn) && IsBossEvent())
			{
				missionTurn = turn - 1;
				missionTurnKind = 1;
				drawSpeedClearTargetTurn = !SubResumeParty.instance.IsResumeTiming(SubResumeParty.Timing.PlayingBattle);
			}
			else if (party.resultData.IsClearTurnMission(eMIT_ClearKind.ALL_KILL_TURN, out turn))
			{
				missionTurn = turn - 1;
				missionTurnKind = 2;
			}

			Earth.BattleUI.Window.MasterSkillCastSpeedRate.Set(1, 0f);
			m_battleState++;
		}
	}

	SubChara GetSkillUseChara()
	{
		return useOrbChara;
	}

	public void ComboCheck(SubParty party)
	{
		if (party.skillOrderList.Count >= 1)
		{
			isCombo = true;
		}
		else if (isCombo)
		{
			isCombo = false;
		}
	}

	public bool IsComboSuccess(SubParty party)
	{
		return isCombo;
	}

	//　オーブ発動.
	int DoSkillOrb(SubParty party, float doTime)
	{
		int use_order = party.skillOrderList[0].order;
		int use_targetOrder = party.skillOrderList[0].targetOrder;
		int lockon_targetOrder = 0;
		if (m_isTargetting)
		{
			lockon_targetOrder = m_targetOrder;
		}

		eBATTLE_INDEX userindex = (eBATTLE_INDEX)(use_order - 1);
		SubChara tChara = party.GetSubCharaFromBattleID(userindex);

		if (tChara != null)
		{
			if (party.skillOrderList[0].orbId != null)
			{
				tChara.SetUseOrb(party.skillOrderList[0].orbId);
				Earth.BattleUI.Chara.UseSkillJustTimeCall(partyNum, userindex, party.skillOrderList[0].orbId);
			}
			else
			{
				Earth.BattleUI.EnemyStatusUI.UseSkillJustTimeCall(partyNum, userindex);
			}
		}
		useOrbChara = tChara;

		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			SingletonMonoBehaviour<svBattleMng>.instance.isReceive = true;
			SingletonMonoBehaviour<svBattleMng>.instance.receive = SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData[0];
			SubBattleCreateCommand(
				party,
				doTime,
				party.skillOrderList[0].skill,
				use_order,
				use_targetOrder,
				party.skillOrderList[0].level,
				lockon_targetOrder
			);
			SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
			SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend = false;
            var useItemIdx = use_order == -1 ? eBATTLE_INDEX.NONE : (eBATTLE_INDEX)(use_order - 1);
            ExecItemUseMulti( useItemIdx, party.skillOrderList[0].skill );

            {
                euiBattleChara ui;
                if( Earth.BattleUI.Chara.Get( m_partyNum, useItemIdx, out ui ) )
                {
                    ui.UpdateCenterSkillButtonImage();
                }
            }
		}
		else
		{
			SubBattleCreateCommand(
				party,
				doTime,
				party.skillOrderList[0].skill,
				use_order,
				use_targetOrder,
				party.skillOrderList[0].level,
				lockon_targetOrder
			);
		}

		party.skillOrderList[0].use = true;
		party.UseSkillOrder(0);
		Earth.BattleUI.Window.MasterSkillCastSpeedRate.Set(m_partyNum, 0f);
		comboNum++;

		return use_targetOrder;
	}

	void SyncEnemyHPBar()
	{
        for(var order = (int)eBATTLE_INDEX.PARTY1; order<=(int)eBATTLE_INDEX.PARTY4; ++order)
        {
            var enemy = GetEnemy(order);
            if (enemy != null)
            {
                SubPartyUI.SyncEnemyHpFromWork(partyNum, enemy.index);
            }
        }
	}

    private bool IsPlayerSkillStack()
    {
        for (u4L.u4Counter = 0; u4L.u4Counter < m_pParty.skillOrderList.Count; ++u4L.u4Counter)
        {
            if (m_pParty.skillOrderList[u4L.u4Counter].order - 1 < (int)eBATTLE_INDEX.ENEMY1)
            {
                return true;
            }
        }
        return false;
    }

	public bool IsOverKillSkillOrder(SubParty party)
	{
	    if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
	    {
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
            {
                if (0 < MultiOverKillCt)
                {
                    return true;
                }
            }

		    if (IsPlayerSkillStack())
		    {
                return true;
		    }

		    List<SubConnect.ConnectData>  receives = SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData;
			for(int i = 0 ; i < receives.Count; i++)
			{
				if(receives[i].actKind == 2 || receives[i].actKind == 1)
				{
                    return true;
				}
			}
		} else {
		    return IsPlayerSkillStack();
        }
        return false;
	}

	void FillUp(List<SubBattleTurn> turns, int idx)
	{
		if(turns.Count > idx + 1)
		{
			TimeSpan	beforeTime = turns[idx + 1].time - turns[idx].time;
			for(int i = idx +1 ; i < turns.Count ; i++)
			{
				turns[i].time -= beforeTime;
			}
		}
	}
	public IEnumerator UpdateState4(SubParty party)
	{
		while (true)
		{
			// ボスが沈む用の演出時間を減らす.
			if (bossDeadEffectTime > 0)
			{
				bossDeadEffectTime -= EarthUtil.GetBattleDeltaTime();
			}

			if (null == m_stockTurns)
			{
				m_battleState++;
			}
			else
			{
				u4L.targetOrder = 0;
				ComboCheck(party);
				if (m_stockTurns.Count <= 0 && m_runningTurns.Count <= 0)
				{
					SyncEnemyHPBar();
					updatedTime = 0f;
					if (null != useOrbChara)
					{
						useOrbChara = null;
					}
					if (SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode() == svBattleMng.eBATTLE_EXCEC_MODE.EXCEC && !isFriendAllDead)
					{
						u4L.actKind = -1;
						u4L.createMultiDefAtk = false;
						if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
						{
							if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsBusy())
							{
								var currentTime = Time.realtimeSinceStartup;
								if( currentTime - SingletonMonoBehaviour<SubPartyMng>.instance.connect.GetBusyTime() > 7.5f )
								{
									Debug.LogError( "IsBusy()がタイムオーバーしました!" );
									SingletonMonoBehaviour<SubPartyMng>.instance.connect.ExchangeClear();
								}
							}
							else
							{
								SubConnect.ConnectData receive = null;
								if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.Count > 0)
								{
									var length = SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.Count;
									for (int i = 0; i < length; ++i)
									{
										receive = SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData[0];
										if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() && receive.actKind == 1)
										{
											//　親がスキル実行に失敗している場合コマンドを最後に回します
											SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.Remove(receive);
											SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.Add(receive);
											--i;
											--length;
										}
									}

									receive = SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData[0];

									if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() && receive.actKind == 5)
									{
										//	バトル終了なら、受信バッファを再開基準にポップ.
										SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
										CallEndEncounter(party);
										m_battleState++;
										yield break;
									}
								}
								if (receive != null)
								{
									if(receive.actKind == 1)
									{
										if (string.IsNullOrEmpty(receive.skill))
										{
											infoSkillOrb orb = Earth.BattleUI.Chara.GetInfoSkillOrb( m_partyNum, receive.userCode, receive.orbCate, receive.orbId );
											if( orb != null )
											{
													var chara = party.GetSubCharaFromBattleID((eBATTLE_INDEX)receive.actor);
													if (chara.GetWorkObject().IsDead() || chara.GetWorkObject().GetSkillGaugeRate() < MultiSuccessGaugeRage)
													{
														SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOrbCancel(receive.actor, null);
														party.MultiSendOrbGauge(receive.actor);
													}
													else
													{
														//　コマンドを実行
														SingletonMonoBehaviour<svBattleMng>.instance.isReceive = false;
														SubBattleCreateCommand(
															party,
															updatedTime,
															orb.skillId,
															(int)receive.actor + 1,
															(int)receive.target + 1,
															receive.level,
															0
														);
														SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.level = orb.level;
														SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.orbId = orb.uniqueId;
														SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.orbCate = orb.uniqueCategory;
														SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.userCode = receive.userCode;
														SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOrbCommand(
															SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData
														);
													}
											}
										}
										else
										{
                                            //　実行してよいかリソース側に問い合わせ
                                            var chara = party.GetSubCharaFromBattleID((eBATTLE_INDEX)(receive.actor));
                                            if (chara != null
                                                    && !chara.GetWorkObject().IsDead()
                                                    && chara.GetWorkObject().CanAction(workObject.eDO_ACTION.Action)
                                                    && chara.GetWorkObject().CanAction(workObject.eDO_ACTION.NormalAI)
                                                    && CanItemTarget(party, receive.skill, (eBATTLE_INDEX)receive.target)
                                            )
                                            {
                                                SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendUseSkill(receive.actor,
                                                    receive.skill, receive.level, receive.target);
                                            }
                                            else
                                            {
                                                SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOrbCancel(receive.actor, receive.skill);
                                                party.MultiSendOrbGauge(receive.actor);
                                            }
                                        }
										// キャンセルの有無にかかわらず、ひとつめのデータは廃棄する
										SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
										u4L.actKind = 5;
									}
									else if(receive.actKind == 2)
									{
										infoSkillOrb orb = Earth.BattleUI.Chara.GetInfoSkillOrb( m_partyNum, receive.userCode, receive.orbCate, receive.orbId );
										if( orb != null )
										{
											if (party.AddSkillOrderBase(orb, orb.skillId, orb.level, receive.actor, receive.target, true) >= 0 || receive.actor > eBATTLE_INDEX.PARTY4)
											{
												u4L.actKind = 1;
											}
										}
										else
										{
											SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
										}
									}
									else if (receive.actKind == 3)
									{
										if (party.AddSkillOrderBase(null, receive.skill, receive.level, receive.actor, receive.target, true) >= 0 || receive.actor > eBATTLE_INDEX.PARTY4)
										{
											u4L.actKind = 1;
										}
										else
										{
											SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
										}
									}
									else if(receive.actKind == 0)
									{
										u4L.actKind = 0;
									}
									else if(receive.actKind == 6)
									{
										if( !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() )
										{
											string[] turnDt = receive.str.Split(',');
											int turnFlag = 0;
											int.TryParse(turnDt[0], out turnFlag);
											int turnCount = 0;
											int.TryParse(turnDt[1], out turnCount);
											int turnCt = 0;
											int.TryParse(turnDt[2], out turnCt);
											int bossTurnCt = 0;
											int.TryParse(turnDt[3], out bossTurnCt);
											MultiTurnChangeCB( turnFlag, turnCount, turnCt, bossTurnCt );
										}
										SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
									}
									else
									{
										u4L.actKind = -1;
									}
								}
								else if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
								{
									u4L.createMultiDefAtk = true;
									u4L.actKind = 0;
								}
							}
						}
						else
						{
                            if (party.skillOrderList.Count > 0
                                && (!party.battleWaitCommand || party.skillOrderList[0].instancy)
                                && SingletonMonoBehaviour<svBattleMng>.instance.inputSkillRush)
							{
								if (party.skillOrderList[0].count >= GAMEDEFINE.TIME_CUTTING)
								{
									//	ゲージが溜まっていないオーブは発動せずキャンセル
									SubChara chara = party.GetSubCharaFromBattleID((eBATTLE_INDEX)(party.skillOrderList[0].order - 1));
									if (chara != null && chara.GetWorkObject().GetSkillGaugeRate() < 1f && party.skillOrderList[0].orbId != null)
									{
										m_pParty.CancelSkillOrder(chara);
									}
									else
									{
										u4L.actKind = 1;
									}
								}
							}
							else if (party.addStatusList.Count > 0)
							{
								u4L.actKind = 2;
							}
							else
							{
								u4L.actKind = 0;
							}
						}

						if (u4L.actKind == 1)
						{
							//	アイテムで通常オーブが使用可能であるかを見る

							//	マルチ時に絞る部分はSERVER側で行っているのでスルー
							//	単発時はこの絞りを行う
							bool triggerOK = true;
							if( !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() )
							{
								int itemTargetOrder = party.skillOrderList[0].targetOrder;
								eBATTLE_INDEX targetIndex = ( itemTargetOrder == -1)
                                    ? eBATTLE_INDEX.NONE : (eBATTLE_INDEX)(itemTargetOrder - 1);
                                triggerOK = CanItemTarget( party,
                                    party.skillOrderList[0].skill,
                                    targetIndex );
								if( triggerOK )
								{
									if( party.skillOrderList[0].order == -1 && dbTriggerSkill.isItemSkill( party.skillOrderList[0].skill ) )
									{
										triggerOK = false;
									}
								}
							}
							if( triggerOK )
							{
								DoSkillOrb(party, 0);
							}
							else
							{
								RestoreUIItemUse(partyNum, party.skillOrderList[0].skill);
								int order = party.skillOrderList[0].order;
								var useItemIdx = order == -1 ? eBATTLE_INDEX.NONE : (eBATTLE_INDEX)(order - 1);

								SubChara	chara = party.GetSubCharaFromBattleID( useItemIdx );
								if( chara != null )
								{
									chara.skillOrderEffect.Clear();
								}
								party.UseSkillOrder(0);
							}
						}
						else if(u4L.actKind == 5)
						{
							///	なにも処理しない（何もしないことを待っている）
						}
						else if(u4L.actKind == 0 && !party.IsBattleWait())
						{
							u4L.lockonOrder = 0;
							if (m_isTargetting)
							{
								u4L.lockonOrder = m_targetOrder;
							}
							int damageTargetOrder;
							int tempLockonOrder;
							if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
							{
								damageTargetOrder = u4L.targetOrder;
								tempLockonOrder = u4L.lockonOrder;
								SubBattleCreateCommand(party, updatedTime, string.Empty, 0, damageTargetOrder, 1, tempLockonOrder);
							}
							else if (u4L.createMultiDefAtk && !SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend)
							{
								SingletonMonoBehaviour<svBattleMng>.instance.isReceive = false;
								SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.isTurnChange = false;
								damageTargetOrder = u4L.targetOrder;
								tempLockonOrder = u4L.lockonOrder;
								SubBattleCreateCommand(
												party,
												updatedTime,
												string.Empty,
												0,
												damageTargetOrder,
												1,
												tempLockonOrder
												);

								if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.isTurnChange)
								{
									SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendTurnChange
										(
											0,
											SingletonMonoBehaviour<svBattleMng>.instance.localTurn,
											party.resultData.turnCt,
											party.resultData.bossTurnCt
										);
								}
								else
								{
									SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendDefAct(
													SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData
													);
									SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend = true;
									SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockTime = Time.realtimeSinceStartup;
								}
							}
							else if( SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.Count > 0  )
							{
								SingletonMonoBehaviour<svBattleMng>.instance.isReceive = true;
								SingletonMonoBehaviour<svBattleMng>.instance.receive = SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData[0];
								damageTargetOrder = u4L.targetOrder;
								SubBattleCreateCommand(
												party,
												updatedTime,
												string.Empty,
												0,
												damageTargetOrder,
												1,
												0
												);
								SingletonMonoBehaviour<SubPartyMng>.instance.connect.receiveData.RemoveAt(0);
								SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend = false;

							}
							else
							{
								if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend)
								{
									if (Time.realtimeSinceStartup - SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockTime > 7.5f)
									{
										Debug.LogError("親のコマンド作成ロックが解除されていません！");
										SingletonMonoBehaviour<SubPartyMng>.instance.connect.lockDefAtkSend = false;
									}
								}
							}
						}
					}
					else if(!isFriendAllDead)
					{
						SubBattleCreateCommand(party, updatedTime);
					}
					else if(isFriendAllDead)
					{
						//	なにも処理しない（何もしないことを待っている）
					}

					party.CountupSkillOrder(EarthUtil.GetBattleDeltaTime());
				}

                // 次バトル引数取得まで待つ.
				if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent() && waitMultiOverkillCommand && MultiOverKillCt < 2)
				{
				}
				else
				{
					if (IsOverKillSkillOrder(party))
					{
						if (SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode() == svBattleMng.eBATTLE_EXCEC_MODE.WIN)
						{
							if (SingletonMonoBehaviour<svBattleMng>.instance.inputSkillRush)
							{
								//	相手側にオーバーキルを知らせる
								if (SingletonMonoBehaviour<SubPartyMng>.instance.IsMulti())
								{
									if (SingletonMonoBehaviour<SubPartyMng>.instance.IsMultiParent())
									{
										SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOverKill(1);
									}
									else
									{
										--MultiOverKillCt;
									}
								}

								u4L.u4Counter = m_stockTurns.Count - 1;
								while (u4L.u4Counter >= 0)
								{
									SubBattleTurn turnData = m_stockTurns[u4L.u4Counter] as SubBattleTurn;
									if (turnData.command == SubBattleTurn.eCommand.LastAttack)
									{
										FillUp(m_stockTurns, u4L.u4Counter);
										m_stockTurns.RemoveAt(u4L.u4Counter);
									}
									else if (turnData.command == SubBattleTurn.eCommand.EffectiveHP)
									{
										//	ダメージに耐えた場合に検査
										if (null != turnData.chara2 && turnData.chara2.GetWorkObject().isOverkill)
										{
											if ((turnData.value2 & 2) != 0)
											{
												turnData.value2 = 0;
											}
										}
									}
									else if (turnData.command == SubBattleTurn.eCommand.Dead)
									{
										if (null != turnData.chara2 && turnData.chara2.GetWorkObject().isOverkill)
										{
											FillUp(m_stockTurns, u4L.u4Counter);
											m_stockTurns.RemoveAt(u4L.u4Counter);
										}
									}
									u4L.u4Counter--;
								}
								DistinctDeadCommand(m_stockTurns);

								SetOverKillFlag(true);
								if (IsOverKill())
								{
									SingletonMonoBehaviour<svBattleMng>.instance.SetOverKill();
									SingletonMonoBehaviour<svBattleMng>.instance.ResurrectLastAtkUnit();

									for (u4L.u4Counter = 0; u4L.u4Counter < m_enemies.Count; u4L.u4Counter++)
									{
										if (null != m_enemies[u4L.u4Counter] && m_enemies[u4L.u4Counter].GetWorkObject().isOverkill)
										{
											m_enemies[u4L.u4Counter].isOverKill=true;
										}
									}

									for (u4L.u4Counter = m_stockTurns.Count - 1; u4L.u4Counter >= 0; u4L.u4Counter--)
									{
										SubBattleTurn turnData = m_stockTurns[u4L.u4Counter] as SubBattleTurn;
										m_stockTurns.RemoveAt(u4L.u4Counter);
										if (turnData.command == SubBattleTurn.eCommand.Finish)
										{
											break;
										}
									}
								}
							}
						}
					}
					if (IsOverKill() && IsOverKillSkillOrder(party))
					{
						for (u4L.u4Counter = m_stockTurns.Count - 1; u4L.u4Counter >= 0; u4L.u4Counter--)
						{
							SubBattleTurn turnData = m_stockTurns[u4L.u4Counter] as SubBattleTurn;
							if (turnData.command == SubBattleTurn.eCommand.LastAttack)
							{
								FillUp(m_stockTurns, u4L.u4Counter);
								m_stockTurns.RemoveAt(u4L.u4Counter);
							}
							else if (turnData.command == SubBattleTurn.eCommand.EffectiveHP)
							{
								//	ダメージに耐えた場合に検査
								if (null != turnData.chara2 && turnData.chara2.GetWorkObject().isOverkill)
								{
									if ((turnData.value2 & 2) != 0)
									{
										turnData.value2 = 0;
									}
								}
							}
							else if (turnData.command == SubBattleTurn.eCommand.Dead)
							{
								if (null != turnData.chara2 && turnData.chara2.GetWorkObject().isOverkill)
								{
									FillUp(m_stockTurns, u4L.u4Counter);
									m_stockTurns.RemoveAt(u4L.u4Counter);
								}
							}
						}
					}

					if (SingletonMonoBehaviour<svBattleMng>.instance.IsBattleEndEvent())
					{
						for (u4L.u4Counter = m_stockTurns.Count - 1; u4L.u4Counter >= 0; u4L.u4Counter--)
						{
							SubBattleTurn turnData = m_stockTurns[u4L.u4Counter] as SubBattleTurn;
							if (turnData.command == SubBattleTurn.eCommand.Dead)
							{
								if (null != turnData.chara2 && turnData.chara2.GetWorkObject().isOverkill)
								{
									FillUp(m_stockTurns, u4L.u4Counter);
									m_stockTurns.RemoveAt(u4L.u4Counter);
								}
							}
						}
					}

					DistinctDeadCommand(m_stockTurns);
					bool firstTime = true;
					while (0 < m_stockTurns.Count)
					{
						SubBattleTurn	turn = m_stockTurns[0];		//	取り出したターン

						if (null == turn)
						{
							m_stockTurns.RemoveAt(0);
							continue;
						}

						if (IsEventWait() || SubBattleEvent.isPlaying)
						{
							break;
						}

						if (turn.command == SubBattleTurn.eCommand.BattleEvent)
						{
							if (turn.time > TimeSpan.Zero)
							{
								if (m_stockTurns.Count > 1)
								{
									if (null == m_stockTurns[1] ||
									    m_stockTurns[1].command != SubBattleTurn.eCommand.FriendAllDead)
									{
										m_stockTurns.Remove(turn);

										for (var i = 0; i <= m_stockTurns.Count; ++i)
										{
											if (i == m_stockTurns.Count ||
											    null != m_stockTurns[i] &&
											    m_stockTurns[i].command ==
											    SubBattleTurn.eCommand.FriendAllDead)
											{
												m_stockTurns.Insert(i, turn);
												break;
											}
										}
										continue;
									}
								}
							}
						}

						if (waitAttack > 0f)
						{
							CountActionMotion(EarthUtil.GetBattleDeltaTime());
						}

						if (waitAttack <= 0f)
						{
							float speedRate = 1f;
							if (turn.command == SubBattleTurn.eCommand.CuttingSkillUse)
							{
								isCombo = false;
							}
							else if (turn.command == SubBattleTurn.eCommand.Finish)
							{
								isFinish = true;
							}


							float deltaTime = firstTime ? EarthUtil.GetBattleDeltaTime() : 1f/Application.targetFrameRate;
							if (IsComboSuccess(party) && !isFinish)
							{
								updatedTime += deltaTime * speedRate;
							}
							else
							{
								updatedTime += deltaTime;
							}
							firstTime = false;
						}

						party.CountupSkillOrder(EarthUtil.GetBattleDeltaTime());

						u4L.deltaSpan = TimeSpan.FromSeconds(updatedTime);
						if (turn.time < u4L.deltaSpan)	//	時間になったのなら...
						{

							if (turn.command == SubBattleTurn.eCommand.Finish && SingletonMonoBehaviour<svBattleMng>.instance.IsBattleEndEvent())
							{
								turn = SingletonMonoBehaviour<svBattleMng>.instance.CreateBattleEndEventCommandTurn(turn.time);
								m_stockTurns.Insert(0, turn);
								m_stockTurns[1].time = u4L.deltaSpan;
							}

							turn.party = party;
							turn.chara1 = GetBattleChara(turn.attacker, party);
							turn.chara2 = GetBattleChara(turn.defender, party);

							if (turn.command == SubBattleTurn.eCommand.ACTION_START)
							{
								entityTriggerSkill skill = turn.skillIDToentityTriggerSkill;
								u4L.isCritical = false;

								u4L.effectSize = 1.0f;
								if (null != turn.chara2 && turn.chara2.isEnemy)
								{
									entityMonster mon = SingletonMonoBehaviour<dbMonster>.instance.Get(turn.chara2.uniqueId);
									if ((mon != null) && SubBattleEvent.effectSizeFactor.Length > 0 && mon.size < SubBattleEvent.effectSizeFactor.Length)
									{
										u4L.effectSize = SubBattleEvent.effectSizeFactor[(int)mon.size];
									}
								}

								SubBattleTurn oldMsgTurn = null;
								argsList.Clear();
								u4L.useItem = false;
								u4L.effectSkip = false;
								u4L.lastAttack = false;
								u4L.deadAttack = false;
								u4L.lastAttackBegin = m_stockTurns.Count;
								u4L.lastAttackEnd = 0;
								u4L.multiCount = 0;
								
								SubChara cancelDeadMotion = null;

								u4L.overKillBlur = isOverKill;

								var frameCtMax = party.m_enemies.Count;
								for(u4L.u4Counter = 0; u4L.u4Counter<frameCtMax; ++u4L.u4Counter)
								{
									party.m_enemies[u4L.u4Counter].hitCount = 0;
								}
								frameCtMax = party.m_members.Count;
								for(u4L.u4Counter = 0; u4L.u4Counter<frameCtMax; ++u4L.u4Counter)
								{
									party.m_members[u4L.u4Counter].hitCount = 0;
								}

								for (u4L.u4Counter = 0; u4L.u4Counter < m_stockTurns.Count; u4L.u4Counter++)
								{
									SubBattleTurn turnData = m_stockTurns[u4L.u4Counter] as SubBattleTurn;
									if (turnData.command == SubBattleTurn.eCommand.ACTION_END)
									{
										break;
									}
									if (turnData.command == SubBattleTurn.eCommand.LastAttack)
									{
										SetOverKillFlag(false);

										turnData.skillID = skill.id;

										if ((turnData.value2 & 4) == 4)
										{
											u4L.lastAttack = true;
											u4L.deadAttack = true;
										}
                                        //　オーバーキル発生フラグが立っている場合　オーバーキルの演出をを起動する。
                                        else if((turnData.value2 & 2) > 0)
                                        {
                                            u4L.deadAttack = true;
                                        }
									}

									if (turnData.command == SubBattleTurn.eCommand.EffectiveHP || turnData.command == SubBattleTurn.eCommand.AddStatus)
									{
										if (u4L.lastAttackBegin > u4L.u4Counter && !isOverKill)
										{
											u4L.lastAttackBegin = u4L.u4Counter;
										}
										if (u4L.lastAttackEnd < u4L.u4Counter)
										{
											u4L.lastAttackEnd = u4L.u4Counter;
										}
									}

									if (turnData.command == SubBattleTurn.eCommand.CriticalMagic)
									{
										isCriticalMagic = true;
									}

									if (turnData.command == SubBattleTurn.eCommand.BattleEvent && turnData.value1 == 1)
									{
										cancelDeadMotion = GetBattleChara(turnData.attacker, party);
									}

									if (turnData.command == SubBattleTurn.eCommand.AddStatus)
									{
										if (turnData.value2 == turnData.value1)
										{
											if (oldMsgTurn == null)
											{
												if (turnData.value4 == 0)
												{
													oldMsgTurn = turnData;
												}
											}
										}
										else
										{
											//	解除していたらなんとかする.
											if (oldMsgTurn != null)
											{
												oldMsgTurn.command = SubBattleTurn.eCommand.WAIT_TIME;
											}
										}
									}
								}

								for (u4L.u4Counter = 0; u4L.u4Counter < m_stockTurns.Count; u4L.u4Counter++)
								{
									SubBattleTurn turnData = m_stockTurns[u4L.u4Counter];
									turnData.party = party;
									turnData.chara1 = GetBattleChara(turnData.attacker, party);
									turnData.chara2 = GetBattleChara(turnData.defender, party);
									turnData.isProcessed = true;

									if (turnData.command == SubBattleTurn.eCommand.UseItem)
									{
										u4L.useItem = true;
									}

									if (turnData.command == SubBattleTurn.eCommand.EffectiveHP)
									{
										if (null != turnData.chara2.gameObject && skill != null)
										{
											BattleEventArgs tempArgs = new BattleEventArgs(party, 0.5f);

											string effectName = skill.GetHitEffectName (turnData.value4);

											if (!string.IsNullOrEmpty(turnData.skillID))
											{
												entityTriggerSkill	turnSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(turnData.skillID);
												effectName = turnSkill.GetHitEffectName(turnData.value4);
											}

											Vector3 damagePos = turnData.chara2.m_TransList[2].position;
											Vector3 effectPos = turnData.chara2.GetEffectPosition(effectName);

											if (turnData.value3 >= 0)
											{
												SubChara protectChara = party.GetSubCharaFromBattleID((eBATTLE_INDEX)(turnData.value3));
												if (null != protectChara)
												{
													float offsetZ = protectChara.isEnemy ? -4f : 4f;

													Vector3 protectPos = protectChara.GetTransData(SubChara.eTransList.BASE).position;
													protectPos.z += offsetZ;
													tempArgs.Protect(protectPos);
													effectPos = protectChara.GetEffectPosition(effectName);
													effectPos.z += offsetZ;
													damagePos = protectChara.GetTransData(SubChara.eTransList.DAMAGE).position;
													damagePos.z += offsetZ;
												}
											}

											u4L.delay = 0f;
											u4L.skipDelay = 0f;
											if (!string.IsNullOrEmpty(effectName))
											{
												entityEffect effect = SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
                                                u4L.delay = (effect != null && !u4L.effectSkip) ? effect.delay : 0f;
												if (!u4L.effectSkip)
												{
                                                    if (skill.IsMultiHit())
                                                    {
                                                        effectPos += damageOffsets[u4L.multiCount % damageOffsets.Length] * 1.5f;
                                                    }
													tempArgs.Effect(
														effectName,
														skill.GetHitSe(turnData.value4),
														effectPos,
														u4L.effectSize
													);

													if (effect != null)
													{
														u4L.effectSkip = effect.basePos == 4;
													}
												}
												u4L.skipDelay = effect != null ? effect.centerDelay : 0f;
											}
											tempArgs.delay = u4L.effectSkip ? u4L.skipDelay : HITEFFECT_DELAY;

                                            if (skill.IsMultiHit())
                                            {
                                                damagePos += damageOffsets[u4L.multiCount % damageOffsets.Length];
                                                ++u4L.multiCount;
                                            }

											tempArgs.Damage(
												turnData.value1,
												damagePos,
												turnData.chara2,
												u4L.delay,
                                                (BattleEventArgs.DamageType)turnData.dmgEffect
											);
                                            tempArgs.damageSeId = skill.damageSeId;

                                            if (turnData.chara2.hitCount == 0)
                                            {
                                                tempArgs.Combo(
                                                    turnData.combo,
                                                    turnData.chara2.GetWorkObject().combo.GetComboRate());
                                            }
                                            turnData.chara2.hitCount++;

                                            if (turnData.value1 > 0)
											{
												u4L.isBattleEvent = cancelDeadMotion == turnData.chara2;
												if ((turnData.value2 & 2) == 0 || u4L.isBattleEvent)
												{
                                                    //属性スキルで会心時はふっとばない、ノックバックがあればふっとぶ、ふっとばないも設定されている
                                                    if (!turnData.chara2.IsNoKnockback() || !skill.IsDefaultSkill() || u4L.isCritical)
                                                    {
                                                        tempArgs.Anim(turnData.chara2, SubModelAnimator.eTag.Damage);
                                                    }
												}
												else
												{
													tempArgs.Anim(turnData.chara2, SubModelAnimator.eTag.Dead);
												}
											}
											if (u4L.deadAttack && u4L.lastAttackEnd == u4L.u4Counter)
											{
												tempArgs.isDeadAttack = true;
											}
											tempArgs.isBoss = IsBossEvent();
											tempArgs.isOverKill = u4L.overKillBlur;
											if (u4L.lastAttack && u4L.lastAttackBegin == u4L.u4Counter)
											{
												tempArgs.isLastAttackBegin = true;
											}
											if (u4L.lastAttack && u4L.lastAttackEnd == u4L.u4Counter)
											{
												if (tempArgs.isOverKill)
												{
													//delayをクリアしてしまうと即時にダメージの値が変化してしまい違和感の原因となるので、
													//隠蔽処理を行っている時間だけ時間を確保している。
													tempArgs.delay = 1.6f;
												}
												tempArgs.isLastAttackEnd = true;
											}

											argsList.Add(tempArgs);
                                            
										}
									}
									else if (turnData.command == SubBattleTurn.eCommand.AddStatus ||
											turnData.command == SubBattleTurn.eCommand.EffectiveCT)
									{
										if (turnData.skillIDToentityTriggerSkill != null)
										{
											// 属性表示演出.
											BattleEventArgs battleEventArgs = new BattleEventArgs(party, HITEFFECT_DELAY);
											PlayHitEffect(ref battleEventArgs, party, turnData, turnData.skillIDToentityTriggerSkill);
											argsList.Add(battleEventArgs);

                                            entityTriggerSkillAction skillAction = turnData.skillIDToentityTriggerSkill.GetSkillAction(turnData.value4);
                                            if (skillAction != null)
                                            {
                                                PlayStatusEffect(party, turnData, argsList, turnData.statusChangeID, turnData.value2, turnData.value3, u4L.effectSize,
                                                        (u4L.lastAttack && u4L.lastAttackBegin == u4L.u4Counter), (u4L.lastAttack && u4L.lastAttackEnd == u4L.u4Counter), (u4L.deadAttack && u4L.lastAttackEnd == u4L.u4Counter), u4L.overKillBlur);
                                            }
										}
									}
									else if (turnData.command == SubBattleTurn.eCommand.CriticalAttack)
									{
										if (skill == null)
										{
											skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get("ac001");
										}

										u4L.isCritical = true;

										string effectName = null;
										string effectSEId = null;
										if (!turnData.chara1.isEnemy)
										{
											effectName = "ef_hit_kaishin";
											effectSEId = "seKAISHIN";
										}
										else
										{
											effectName = "ef_hit_tuukon";
											effectSEId = "seKAISHIN";
										}

										BattleEventArgs tempArgs = new BattleEventArgs(party, 0f);
										Vector3 effectPos = turnData.chara2.GetEffectPosition(skill.GetHitEffectName(0));
										Vector3 damagePos = turnData.chara2.m_TransList[2].position;
										if (turnData.value3 >= 0)
										{
											SubChara protectChara = party.GetMemberFromIndex(turnData.value3);
											if (null != protectChara)
											{
												Vector3 protectPos = protectChara.GetTransData(SubChara.eTransList.BASE).position;
												protectPos.z += 4f;
												tempArgs.Protect(protectPos);
												effectPos = protectChara.GetEffectPosition(skill.GetHitEffectName(0));
												effectPos.z += 4f;
												damagePos = protectChara.GetTransData(SubChara.eTransList.DAMAGE).position;
												damagePos.z += 4f;
												tempArgs.damageTargetChara = turnData.chara2;
											}
										}
										effectPos = turnData.chara2.GetEffectPosition(skill.GetHitEffectName(0));
										effectPos.z += 4f;

										tempArgs.Effect(
											effectName,
											effectSEId,
											damagePos,
											u4L.effectSize
										);
										if (turnData.chara1.isAvatar)
										{
											tempArgs.Kaishin(damagePos + SubBattleEvent.CriticalUIEffect_PositionOffset);
										}
										argsList.Add(tempArgs);
									}
									else if (turnData.command == SubBattleTurn.eCommand.MissAttack)
									{
										BattleEventArgs tempArgs = new BattleEventArgs(party, HITEFFECT_DELAY);
										if (turnData.chara2.isAvatar)
										{
											tempArgs.Anim(turnData.chara2, SubModelAnimator.eTag.Evasion);
										}
										string se = turnData.chara1.isEnemy ? "seMONMISS" : "seATTACKMISS";
										tempArgs.Miss(turnData.chara2.m_TransList[2].position, turnData.chara2, se);
										argsList.Add(tempArgs);
									}
									else if (turnData.command == SubBattleTurn.eCommand.MissStatus)
									{
										BattleEventArgs tempArgs = new BattleEventArgs(party, 0.5f);
										PlayHitEffect(ref tempArgs, party, turnData, skill);
										tempArgs.Miss(turnData.chara2.m_TransList[2].position, turnData.chara2, "seATTACKMISS");
										argsList.Add(tempArgs);
									}
									else if (turnData.command == SubBattleTurn.eCommand.ACTION_END)
									{
										if (null != turnData.chara1.gameObject)
										{
											for (int j = 0; j < argsList.Count; j++)
											{
												BattleEventArgs args = argsList[j];
												if (args.damagePlay == 1)
												{
													for (int k = j+1; k < argsList.Count; k++)
													{
														BattleEventArgs n = argsList[k];
														if (n.damagePlay == 1 && args.damageTargetChara == n.damageTargetChara && args.damageDelay == n.damageDelay && args.damageType == n.damageType && args.damagePosition == n.damagePosition)
														{
															args.damageValue += n.damageValue;
															argsList[j] = args;
															n.damagePlay = 0;
															argsList[k] = n;
														}
													}
												}
												if (args.animPlay)
												{
													for (int k = j+1; k < argsList.Count; k++)
													{
														BattleEventArgs n = argsList[k];
														if (n.animPlay && args.damageTargetChara == n.damageTargetChara && args.damageDelay == n.damageDelay && args.animTag == n.animTag)
														{
															n.animPlay = false;
															argsList[k] = n;
														}
													}
												}
											}

											objEvent ev = turnData.chara1.GetObjEvent();
											if (null != ev && !u4L.useItem)
											{

												ev.AddEvent(objEvent.EventKind.Miss, MotionEventCallback, argsList.ToArray());
											}
											else if(u4L.useItem){
												SubBattleEvent.PlayEffect(party, argsList.ToArray());
											}
										}
										break;
									}
								}
							}
							else if (turn.command == SubBattleTurn.eCommand.EffectiveHP)
							{
								if (!turn.isProcessed && null != turn.chara2.gameObject)
								{
									BattleEventArgs tempArgs = new BattleEventArgs(party, 0.5f);
									Vector3 damagePos = turn.chara2.m_TransList[2].position;
									tempArgs.Damage(
										turn.value1,
										damagePos,
										turn.chara2
									);
									if (turn.value1 > 0)
									{
										if ((turn.value2 & 2) == 0)
										{
											tempArgs.Anim(turn.chara2, SubModelAnimator.eTag.Damage);
										}
										else
										{
											tempArgs.Anim(turn.chara2, SubModelAnimator.eTag.Dead);
										}
									}
									BattleEventArgs[] battleEventArgs = new BattleEventArgs[] { tempArgs };
									SubBattleEvent.PlayEffect(party, battleEventArgs);
								}
							}
							else if (turn.command == SubBattleTurn.eCommand.CallEnemy ||
									 turn.command == SubBattleTurn.eCommand.Metamo)
							{
								while (true)
								{
									u4L.eneIsLoad = true;
									for (int i = 0; i < m_stockEnemies.Count; i++)
									{
										SubChara ene = m_stockEnemies[i];
										if (!ene.IsLoaded())
										{
											u4L.eneIsLoad = false;
										}
									}
									if (u4L.eneIsLoad)
									{
										break;
									}
									else
									{
										yield return new WaitForEndOfFrame();
									}
								}

								for (u4L.u4Counter = 0; u4L.u4Counter < m_stockEnemies.Count; u4L.u4Counter++)
								{
									Vector3 dispOutPos = new Vector3(30f, 0f, 0f);
									if (null == m_stockEnemies[u4L.u4Counter].gameObject)
									{
										party.CreateModel(m_stockEnemies[u4L.u4Counter]);
										m_stockEnemies[u4L.u4Counter].transform.position = dispOutPos;
										m_stockEnemies[u4L.u4Counter].SetShadow();
									}

								}
							}

							turn.StartTurn(this);

							if (turn.command == SubBattleTurn.eCommand.FriendAllDead)
							{
								yield return CoroutineMng.Start(StartGameOver(skipGameOverSession));
								Earth.BattleUI.Item.Close(partyNum, true);
								updatedTime = 0f;
							}
							else if (turn.command != SubBattleTurn.eCommand.Finish && turn.command != SubBattleTurn.eCommand.ACTION_START && turn.command != SubBattleTurn.eCommand.ACTION_END)
							{
								//	ターン開始と失敗する可能性のあるオーブ発動では古いターンをクリアしない.
								ClearOldTurn(turn);
							}

							if(turn.command == SubBattleTurn.eCommand.TurnChange)
							{
								if(m_stockTurns.Count > 1 && m_stockTurns[1].command == SubBattleTurn.eCommand.TurnChangeEnd)
								{
									m_stockTurns[1].time +=  u4L.deltaSpan - turn.time;
								}

							}

							m_runningTurns.Add(turn);

							m_stockTurns.RemoveAt(0);
						}
						else
						{
							break;
						}
					}
				}
			}

			//	すでに動いている敵の進行.
			if (0 < m_runningTurns.Count)
			{
				for (int i1 = m_runningTurns.Count-1; 0 <= i1; --i1)
				{
					SubBattleTurn	turn = m_runningTurns[i1] as SubBattleTurn;
					turn.party = party;
					turn.chara1 = GetBattleChara(turn.attacker, party);
					turn.chara2 = GetBattleChara(turn.defender, party);
					if (null == turn)
					{
						m_runningTurns.RemoveAt(i1);
					}
					else if (!turn.UpdateTurn(this))
					{
						turn.Clear();
						m_runningTurns.RemoveAt(i1);
					}
				}
			}
			else
            {
                if (m_stockTurns.Count == 0)
                {
                    if (SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode() == svBattleMng.eBATTLE_EXCEC_MODE.WIN ||
                        SingletonMonoBehaviour<svBattleMng>.instance.GetExcecMode() == svBattleMng.eBATTLE_EXCEC_MODE.LOSE)
                    {
                        if (!IsOverKill())
                        {
							RestoreItemUseMultiOnBattleEnd();
                            m_battleState++;
                        }
                    }
                }
			}

			//	フレーム待ち.
			if (m_battleState != 4 || !doUpdate || null == m_enemies)
			{
				break;
			}
			else
			{
				yield return null;
			}
		}
	}

	public static bool CanItemTarget( SubParty party, string skillId, eBATTLE_INDEX target )
	{
		//　アイテムの場合、復活系アイテムなら死んでいるキャラ、非復活系アイテムなら生きているキャラにしか実行できません。
		if (dbTriggerSkill.isItemSkill(skillId))
		{
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
			if (skill != null)
			{
				if (skill.GetSkillAction(0).range == eSKILL_RANGE.friend)
				{
                    if (target != eBATTLE_INDEX.NONE)
                    {
						SubChara t = party.GetSubCharaFromBattleID(target);
						return skill.IsResurrection() == t.GetWorkObject().IsDead();
                    }
				}
			}
		}
		return true;
	}

	public bool IsOverKill()
	{
		return isOverKill;
	}

	public void SetOverKillFlag(bool flag)
	{
		if( isFinish == false && flag == true )
		{
			isOverKill = flag;
		}
		else if( flag == false )
		{
			isOverKill = flag;
		}
	}

	public IEnumerator UpdateState5( SubParty party )
	{
		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
		{
			SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendSceneFlag( SubConnect.CommandKind.EndBattle );
		}

		for (int i = 0; i < enemyCount; i++)
		{
			var ene = m_enemies[i];
			if (null != ene && null != ene.anim)
			{
				ene.anim.PlayAlphaAnim(0f, 1f);
				ene.SetShadowVisible(false);
			}
		}

		// ２回攻撃されない不具合対応.
		for (eBATTLE_INDEX i = eBATTLE_INDEX.PARTY1; i <= eBATTLE_INDEX.PARTY4; i = (eBATTLE_INDEX)((int)i + 1))
		{
			euiBattleChara charaUI;
			if (Earth.BattleUI.Chara.Get(party.partyNum, i, out charaUI, true))
			{
				charaUI.OnCancelSkill();
				charaUI.UpdateChargeState();
				charaUI.OnSkillRecastLockRelease();
			}

			SubChara chara = party.GetSubCharaFromBattleID(i);
			if (chara != null)
			{
				chara.skillOrderEffect.Clear();
			}
		}

		//　全員分のスキルオーブ発射時間の倍率をfireTimeSpeedMaxに戻す
		Earth.BattleUI.Window.MasterSkillCastSpeedRate.Reset(party.partyNum);

		if (IsBossEvent())
		{
			SingletonMonoBehaviour<SoundMng>.instance.StopBGM();
		}

		SingletonMonoBehaviour<SubPartyMng>.instance.EndBattleBGM();

		SubPartyUI.HideTargetCursor(party.partyNum);

		//　任務情報取得待ち.
		SessionData_Mission sessionData = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;
		if (sessionData.isDungeon)
		{
			while (party.isRequest || !SingletonMonoBehaviour<svProgressMng>.instance.sessionData.isFinishExplorationDungeonEndencounter)
			{
				yield return null;
			}
		}
		else
		{
			while (party.isRequest || !SingletonMonoBehaviour<svProgressMng>.instance.sessionData.isFinishExplorationFieldEndencounter)
			{
				yield return null;
			}
		}

		for (int i = 0; i < party.GetMemberCount(); ++i)
		{
			var chara = party.GetMember(i + 1);
			if (chara != null)
			{
				objEvent ev = chara.GetObjEvent();
				ev.ClearEvent();
			}
		}

		while (true)
		{
			if (m_dropBox.IsLoaded())
			{
				break;
			}

			yield return null;
		}

		while (!m_dropBox.IsLoadedUI())
		{
			yield return null;
		}

		//  ボスが沈む用の演出時間経過を待つ.
		while (bossDeadEffectTime > 0)
		{
			bossDeadEffectTime -= EarthUtil.GetBattleDeltaTime();
			yield return null;
		}

		bool isDrop = m_dropBox.IsDrop();
		if (isDrop)
		{
			m_dropBox.InitBox (party, m_dropPos);
			m_dropBox.LoadEffect ();
			var remainTime = SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("BTL_ITEM_DROP_WAIT", 2.25f) -
			           (Time.realtimeSinceStartup - jinglePlayedTime);
			if( remainTime  > 0 )
			{
				yield return new WaitForSeconds(remainTime);
			}

			//　ボス戦の場合は背景ごとの宝箱位置補正を加える。
			if (IsBossEvent())
			{
				string backGroundId = bgId;
				if (!string.IsNullOrEmpty(SubResumeParty.instance.battleBackground))
				{
					backGroundId = SubResumeParty.instance.battleBackground;
				}
				entityBG entBg = SingletonMonoBehaviour<dbBG>.instance.Get(backGroundId);
				m_dropPos += entBg.battleTreasure;
			}

			for(int i = 0 ; i < m_dropBox.dropNum ; i++)
			{
				if (i > 0)
				{
					float drop = m_dropBox.delay;
					while (drop > 0f)
					{
						m_dropBox.PlayLandSE ();
						drop -= EarthUtil.GetBattleDeltaTime ();
						yield return null;
					}
				}

				if (!IsBossEvent())
				{
					m_dropBox.PlayDropBox(i, m_dropPos, party);
				}
				else
				{
					m_dropBox.PlayDropBox(i, new Vector3(0f, m_dropPos.y, m_dropPos.z), party);
				}
			}

			entityReport entity = new entityReport();
			entity.partynum = partyNum;
			if(m_dropBox.IsGoldOnly())
			{
				entity.msgid = "RPT_BATTLE_DROP_ITEM";
				entity.SetInsertMsg(1, "item", "ITMG0001", eMsgKind.ITEM);
			}
			else
			{
				entity.msgid = "RPT_BATTLE_DROP_BOX";
			}
			Earth.UI.AddReport(entity);

			while (SingletonMonoBehaviour<system>.instance.speedBattleTrue == 0f)
			{
				yield return null;
			}

			while (m_dropBox.PlayLandSE ())
			{
				yield return null;
			}
		}
		else if (!string.IsNullOrEmpty(m_itemId) && 0 < m_itemNum)
		{
			entityReport entity = new entityReport();
			entity.partynum = partyNum;
			entity.msgid = "RPT_BATTLE_DROP_ITEM";
			entity.SetInsertMsg(1, "item", Earth.Item.GetItemId(m_itemId), eMsgKind.ITEM);
			Earth.UI.AddReport(entity);
			PlayDropItem(true);
			while( IsPlayDropItem() )
			{
				yield return null;
			}
		}

		entityProgressDetails resetEntity = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(1, time);
		if (resetEntity != null)
		{
			resetEntity.getListDispOff = false;
		}

		Earth.Battle.LuaEvent.ActionOrderCheck.Clear();

		RequestReleaseUnusedAsset(party);

		while (Earth.Battle.LuaEvent.FlowControl.ScriptIsRunning()) {
			yield return null;
		}
		Earth.BattleUI.Message.EndStaying(party.partyNum);

		if (!IsBossEvent())
		{
			if (!isDrop) {
				float remainTime = 2.25f - (Time.realtimeSinceStartup - jinglePlayedTime);
				if (remainTime > 0f)
				{
					yield return new WaitForSeconds(remainTime);
				}
			}

			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				party.m_fadeDungeon.FadeOut(0.35f, 1f);
			}
			else
			{
				party.m_fade.FadeOut(0.35f, 1f);
			}

			if (null != m_dropBox && m_dropBox.IsDrop ())
			{
				m_dropBox.PlayAlphaAnim (0f);
			}

			PlayDropItem(false);

			while( IsPlayDropItem() )
			{
				yield return null;
			}

			if (!isDrop)
			{
				while (SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true)) {
					yield return null;
				}
			}

			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				while (!party.m_fadeDungeon.IsFade())
				{
					yield return null;
				}
			}
			else
			{
				while (!party.m_fade.IsFade())
				{
					yield return null;
				}
			}

			SingletonMonoBehaviour<SubPartyMng>.instance.isBattle = false;

			if (m_dropBox != null)
			{
				m_dropBox.SetActive (false);
			}

			SubPartyUI.SlideInProgressBar(party.partyNum);

			SetWalkPosition(party);
			yield return new WaitForSeconds(0.1f);

			SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus = eBattleStatus.None;

			if (!Earth.BattleUI.Switch.Get().pause || SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				Earth.BattleUI.Switch.Get().ChangeSpeed(Earth.BattleUI.Switch.Get().IsSpeedButtonOn());
			}

            euiBattleWindow btlWindow;
            if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField && Earth.BattleUI.Window.Get(partyNum, out btlWindow, true) && !btlWindow.switchUI.pause)
            {
				nav.navRouteUser	user = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
				if( null != user )
				{
					user.ResumeEnvironmentSound();
				}
            }

            SingletonMonoBehaviour<Switcher>.instance.Set(SingletonMonoBehaviour<EarthViewSwitch>.instance.GetMissionMode());
			if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
			{
				party.ChangeForeDummy();
			}
			party.isWalking = true;
		}
		else
		{
			if (IsBossEvent()) {
				float drop = 1.5f;
				while (drop > 0f) {
					m_dropBox.PlayLandSE ();
					drop -= EarthUtil.GetBattleDeltaTime();
					yield return null;
				}
			}

			if (m_dropBox != null)
			{
				m_dropBox.SetActive (false);
			}

			if (!isDrop)
			{
				while (SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true)) {
					yield return null;
				}
			}

			if (null != m_dropBox && m_dropBox.IsDrop ())
			{
				m_dropBox.PlayAlphaAnim (0f);
			}

			SingletonMonoBehaviour<SubPartyMng>.instance.isBattle = false;
			SingletonMonoBehaviour<svBattleMng>.instance.EndMission();

			int MemCt = party.GetMemberCount();
			for ( int i = 0; i < MemCt; ++i ) {
				SubChara chara = party.GetMember(i + 1);
				if (chara != null)
				{
					chara.ClearStatusEffect();
					chara.ChangeIdleMotion();
					chara.transform.localRotation = Quaternion.Euler(0f, 180f + (-16.5f + 11f * i), 0f);
				}
			}
			party.StopAllGauge();

			Vector3 camPos = new Vector3(0f, 0f, -12f);
			party.StartCameraDirection(camPos, SubCameraDirection.eCAMERA_KIND.ClearDungeon);

			SingletonMonoBehaviour<earthUI>.instance.setTarget_Self();
			euiMapScaleBar msb = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if(null != msb) {
				msb.SetSnapIndex(0);
			}
		}

		doUpdate=false;
		foreach (string key in SingletonMonoBehaviour<svBattleMng>.instance.battleLogRef.m_BattleLog.Keys)
		{
			List<SubBattleTurn> turnlst = SingletonMonoBehaviour<svBattleMng>.instance.battleLogRef.m_BattleLog[key];
			turnlst.Clear();
		}
		SingletonMonoBehaviour<svBattleMng>.instance.battleLogRef.m_BattleLog.Clear();
	}

	private void RequestReleaseUnusedAsset(SubParty party)
	{
		party.StartCoroutine(CoReleaseUnusedAsset());
	}

	private IEnumerator CoReleaseUnusedAsset()
	{
		while (SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true))
		{
			yield return null;
		}

		Resources.UnloadUnusedAssets();
	}

	// ------------------------------------------------------------------ //
	/*!
	*	@brief	バトル処理.
	**/
	// ------------------------------------------------------------------ //
	public override IEnumerator CoroutineUpdate(SubParty party)
	{
		if (null == party)
		{
			yield break;
		}

		m_pParty = party;

		updatedTime = 0f;
		enemyCount = 0;
		enemyDPos = Vector3.zero;
		skipGameOverSession = false;
		doUpdate = true;

		if (null != m_stockTurns)
		{
			m_stockTurns.Sort(
				(SubBattleTurn x, SubBattleTurn y) =>
				{
					return x.time.CompareTo(y.time);
				}
			);
		}
		while(doUpdate)
		{
			if (null == m_enemies)
			{
				break;
			}

			if (m_battleState == 0) {yield return party.StartCoroutine(UpdateState0(party));}
			if (m_battleState == 1) {yield return party.StartCoroutine(UpdateState1(party));}
			if (m_battleState == 2) {UpdateState2(party);yield return null;}
			if (m_battleState == 3) {yield return party.StartCoroutine(UpdateState3(party));}
			if (m_battleState == 4) {yield return party.StartCoroutine(UpdateState4(party));}
			if (m_battleState == 5) {yield return party.StartCoroutine(UpdateState5(party));}

		}
		SingletonMonoBehaviour<AvatarMng>.instance.OnBattleEndAll();

        // ターン進行中のアクション中断にあわせて後始末.
		if(null != party)
		{
			for(int i = 0 ; i < 4 ; ++i)
			{
				SubChara unit = party.GetMember(i + 1);
				if(null != unit)
				{
					unit.ChangeStatusEffect(false);
					unit.ChangeIdleMotion();
				}
			}
            if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField && IsBossEvent())
			{
				party.m_fadeDungeon.FadeIn(0.5f);
            }
            else
            {
                party.m_fade.FadeIn(0.5f);
            }

            party.ClearSkillOrder();
		    party.m_enemies = null;
        }

		while(true)
		{
			bool	isUpdate = false;
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.PARTY1);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.PARTY2);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.PARTY3);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.PARTY4);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.ENEMY1);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.ENEMY2);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.ENEMY3);
			isUpdate |= IsPlayBattleChara(eBATTLE_INDEX.ENEMY4);
			if (!isUpdate)
			{
				break;
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

        Clear();

		if (null != bossCamera)
		{
			bossCamera.Clear();
			bossCamera = null;
			SingletonMonoBehaviour<SubPartyMng>.instance.CameraDirectionObj[(int)SubCameraDirection.eCAMERA_KIND.AppearDefault] = defaultCameraObject;
			UnityEngine.Object.Destroy(bossCameraObject);
			bossCameraObject = null;
		}

		SingletonMonoBehaviour<svBattleMng>.instance.EndBattle();

		nav.navRouteUser navUser = SingletonMonoBehaviour<navMng>.instance.GetUser(m_pParty.partyNum);
		if (navUser.IsTravel())
		{
			navUser.Event.Start();
		}

		if (null != party)
		{
			party.effectManager.ReleaseAll();
		}
	}

	protected override void OnFinish()
	{
		base.OnFinish();
	}

	public IEnumerator StartGameOver(bool skip)
	{
		SubPartyUI.HideTargetCursor(1);

		SubPartyUI.SetEnableTargetLock(1, false);

		//　ここで全滅敗北待受処理.
		if (!skip)
		{
			SubResumeParty.instance.isAllDead = true;
			string resumeData = SubResumeParty.instance.ToBase64();
			SubResumeParty.instance.isAllDead = false;
			SessionData_Mission sessionData = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;
			if (sessionData.isDungeon)
			{
				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
				{
					PlayerInfo hostPlayer = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
					if (hostPlayer != null && hostPlayer.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode())
					{
						sessionData.API_ExplorationMultiWipeout(resumeData);
					}
					else
					{
						sessionData.API_ExplorationMultiWipeoutChild();
					}
				}
				else
				{
					sessionData.API_ExplorationDungeonWipeout(resumeData);
				}
			}
			else
			{
				sessionData.API_ExplorationFieldWipeout(resumeData);
			}
		}

		isFriendAllDead = true;

		Earth.BattleUI.PauseMenu.DontOpen = true;
		while (Earth.BattleUI.PauseMenu.IsActive(partyNum))
		{
			yield return null;
		}

		// 全滅エフェクト.
		SubPartyUI.GameOverEffect(1);

		//　ウィンドウが残った時用処理（説明とアイテム）
		Earth.BattleUI.Window.CloseSkillDetailPopup();
		Earth.BattleUI.Window.CloseItemDetailPopup();
		Earth.BattleUI.Window.CancelSelectChara(partyNum);

		//　スイッチ関連を見えなくする
		Earth.BattleUI.Window.SwitchClose(1);
		Earth.BattleUI.EnemyStatusUI.Pause(1);


		SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleBATTLELOSE");
		SingletonMonoBehaviour<SoundMng>.instance.StopBGM();

		while (SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true))
		{
			yield return null;
		}

		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			SubPartyUI.EndGameOverEffect(1);
			Earth.BattleUI.Item.Close(partyNum, true);
			Earth.BattleUI.EnemyStatusUI.Resume(1);
			m_pParty.RetireDungeon();
		}
		else
		{
			Earth.BattleUI.GameOver.Open(1, CloseGameOver);
		}
	}

	public void CloseBottomUI()
	{
		Earth.BattleUI.PauseMenu.Close(partyNum);
		Earth.BattleUI.Window.SwitchClose(1);
		Earth.BattleUI.Switch.Enable(partyNum, false, false, false);
	}

	public void CloseGameOver(int kind)
	{
		SubPartyUI.EndGameOverEffect(1);
		Earth.BattleUI.Item.Close(partyNum, true);
		Earth.BattleUI.EnemyStatusUI.Resume(1);
		if (Earth.BattleUI.GameOver.CheckRevive(kind))
		{
			Earth.BattleUI.PauseMenu.DontOpen = false;
			Earth.BattleUI.Window.SwitchOpen(1);
			ResurrectionAll(m_pParty);
			euiBattleChara ui;
			for (int i1 = (int)eBATTLE_INDEX.PARTY1; i1 <= (int)eBATTLE_INDEX.PARTY4; ++i1)
			{
				if (Earth.BattleUI.Chara.Get(partyNum, (eBATTLE_INDEX)i1, out ui, true) && ui.isAlive)
				{
					ui.AllSkillQuickCharge(1f, 0f, null);
				}
			}

			//　復活した場合敵は次スキルに上書きされるので、ゲージ表示をリセット
			euiBattleEnemyStatus ui2;
			Earth.BattleUI.EnemyStatus.Enemy enemyInfo;
			Earth.BattleUI.EnemyStatusUI.Get(1, out ui2);
			if (ui2 != null)
			{
				for (int i1 = 0; i1 < 4; i1++)
				{
					enemyInfo = ui2.GetEnemy((eBATTLE_INDEX)(i1 + (int)eBATTLE_INDEX.ENEMY1));
					if (enemyInfo != null)
					{
						enemyInfo.ForceChangeNextSkill();
					}
				}
			}
			m_pParty.ClearSkillOrder();
			SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
			SubPartyUI.SetEnableTargetLock(1, true);
		}
		else if (Earth.BattleUI.GameOver.CheckGiveup(kind))
		{
			m_pParty.RetireDungeon();
		}
	}

	public void ForceMetamoEnemy(SubParty party, eBATTLE_INDEX changeIdx, string id)
	{
		int enemyIndex = (int)changeIdx - (int)eBATTLE_INDEX.ENEMY1;

		SingletonMonoBehaviour<svBattleMng>.instance.RemakeEnemyWork(enemyIndex, id);

		StackEnemy(id);
		CoroutineMng.Start(coForceMetamoEnemy(party, changeIdx, id));
	}

	public IEnumerator coForceMetamoEnemy(SubParty party, eBATTLE_INDEX changeIdx, string id)
	{
		bool	ret = false;
		int		stockNo = 0;
		while(true)
		{
			bool eneIsLoad = true;
			for (int i = 0; i < m_stockEnemies.Count; i++)
			{
				SubChara ene = m_stockEnemies[i];
				if (!ene.IsLoaded())
				{
					eneIsLoad = false;
				}
			}
			if (eneIsLoad)
			{
				break;
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

		for (int i = 0; i < m_stockEnemies.Count; i++)
		{
			Vector3 dispOutPos = new Vector3(30f, 0f, 0f);
			if (null == m_stockEnemies[i].gameObject)
			{
				party.CreateModel(m_stockEnemies[i]);
				m_stockEnemies[i].transform.position = dispOutPos;
				m_stockEnemies[i].SetShadow();
			}
		}

		for (int i1 = 0; i1 < m_stockEnemies.Count; i1++)
		{
			if (m_stockEnemies[i1].GetMonsterEntity().id == id)
			{
				m_stockEnemies[i1].index = changeIdx;
				stockNo = i1;
				ret = true;
				break;
			}
		}
		if (ret)
		{
			ChangeEnemy(m_stockEnemies[stockNo]);
			string addStockId = m_stockEnemies[stockNo].GetMonsterEntity().metamoMonsterId;
			m_stockEnemies.RemoveAt(stockNo);

			partyCount = 0;
			for (int i1 = 0; i1 < m_enemies.Count; i1++)
			{
				if (null != m_enemies[i1] && !m_enemies[i1].IsDead())
				{
					partyCount++;
				}
			}

			SetBattlePositionEnemy(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum));
			SetupTarget(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum));

			StackEnemy(addStockId);
		}
		yield return null;
	}

	private void DistinctSkillFinish(List<SubBattleTurn> turns)
	{
		int ArrayDeadListSize = deadList.Length;
		for (int i =  0 ; i < ArrayDeadListSize; i++)
		{
			deadList[i] = 0;
		}
		for(int i = 0 ; i < turns.Count ; ++i)
		{
			if(turns[i].command == SubBattleTurn.eCommand.EffectiveHP && (turns[i].value2 & 2) != 0)
			{
				var defenderIndex = (int)turns[i].defender;
				deadList[defenderIndex] = i;
			}
		}
		for(int i = 0 ; i < turns.Count ; ++i)
		{
			if(turns[i].command == SubBattleTurn.eCommand.EffectiveHP && (turns[i].value2 & 2) != 0)
			{
				var defenderIndex = (int)turns[i].defender;
				if (deadList[defenderIndex] != i)
				{
					turns[i].value2 = 0;
				}
			}
		}

	}

	private void DistinctDeadCommand(List<SubBattleTurn> turns)
	{
		int ArrayDeadListSize = deadList.Length;
		for (int i =  0 ; i < ArrayDeadListSize; i++)
		{
			deadList[i] = 0;
		}
		for(int i = turns.Count - 1 ; i >= 0 ; --i)
		{
			if(turns[i].command == SubBattleTurn.eCommand.Dead)
			{
				int defenderIndex = (int)turns[i].defender;
				deadList[defenderIndex] = i;
            }
		}
		for (int i = 0; i < turns.Count - 1; ++i)
		{
			if(turns[i].command == SubBattleTurn.eCommand.Dead)
			{
				var defenderIndex = (int)turns[i].defender;
				if(deadList[defenderIndex] != i)
				{
					var time = turns[i + 1].time - turns[i].time;
					var n = i + 1;
					while(n < turns.Count)
					{
						turns[n].time -= time;
						++n;
					}
				}
			}
		}
		for (int i = turns.Count - 1; i >= 0; --i)
		{
			if (turns[i].command == SubBattleTurn.eCommand.Dead)
			{
				var defenderIndex = (int)turns[i].defender;
				if (deadList[defenderIndex] != i)
				{
					turns.RemoveAt(i);
				}
			}
		}

		SubBattleTurn	beforeTurn = null;
		for (int i = turns.Count - 1; i >= 0; --i)
		{
			if (turns[i].command == SubBattleTurn.eCommand.BattleEvent)
			{
				if( null == beforeTurn )
				{
					beforeTurn = turns[i];
				}
				else
				{
					turns.RemoveAt(i);
				}
			}
		}
	}

    private eBATTLE_INDEX reservedUserIndex = eBATTLE_INDEX.NONE;
	public	class	TotalDamage
	{
		public bool					isTotalMsg = false;
		public bool					isAllRange = false;
		public int					totalDamag = 0;
		public SubChara				totalFirst = null;
		public List<int>			dmgIndex = new List<int>();

		public	TotalDamage()
		{
		}

		public	void	Clear()
		{
			isTotalMsg = false;
			isAllRange = false;
			totalDamag = 0;
			totalFirst = null;
			dmgIndex.Clear();
		}
	}

    public void ReserveItemUseMulti( eBATTLE_INDEX userIndex, string skill )
    {
        reservedUserIndex = userIndex;
        reservedSkill = skill;
    }

    private void ExecItemUseMulti( eBATTLE_INDEX userIndex, string skill )
    {
        if( reservedUserIndex == userIndex && reservedSkill == skill )
        {
            reservedUserIndex = eBATTLE_INDEX.NONE;
            reservedSkill = null;
        }
    }

    private void RestoreItemUseMultiOnBattleEnd()
    {
        if( reservedUserIndex != eBATTLE_INDEX.NONE && reservedSkill != null )
        {
            RestoreUIItemUse( partyNum, reservedSkill );
        }
    }

    private bool CancelItemUseMulti( eBATTLE_INDEX userIndex, string skill )
    {
        if( reservedUserIndex == userIndex && reservedSkill == skill )
        {
            reservedUserIndex = eBATTLE_INDEX.NONE;
            reservedSkill = null;
            RestoreUIItemUse( partyNum, skill );
            return true;
        }
        return false;
    }

    public void CancelItemUseMultiOnExec( eBATTLE_INDEX userIndex, string skill )
    {
        CancelItemUseMulti( userIndex, skill );
    }
	
	private string reservedSkill = null;
    public static void RestoreUIItemUse( int partyNum, string itemId )
    {
        if( !dbTriggerSkill.isItemSkill( itemId ) )
        {
            return;
        }

        euiBattleWindow battleWindow;
        if( Earth.BattleUI.Window.Get( partyNum, out battleWindow, true ) )
        {
            euiBattleItem itemPallet = battleWindow.itemUI;
            if( itemPallet != null )
            {
                infoItem[] itemSettings = itemPallet.GetItemInfo();
                if (itemSettings != null)
                {
                    foreach (infoItem itemSetting in itemSettings)
                    {
                        if (itemSetting != null && itemSetting.mItem.id == itemId)
                        {
                            itemSetting.num++;
                            break;
                        }
                    }
                }
                itemPallet.RestoreItemRecast();
            }
        }
    }
}
