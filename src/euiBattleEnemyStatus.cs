/*
 * Manages the enemy status layer of the battle screen through four holders (HP gauges, status
 * icons, skill gauge, display names) and a pool of view widgets, and builds one Enemy object per
 * battle index from info dictionaries. Enemies sit in a living list or a dead list, and most
 * public methods find their enemy in one of these lists by battle index. SceneMain must finish
 * loading every holder, which sets isInit, before InitializeScene, SetupEnemyInfos,
 * UpdateEnemyStatusInfos or AddEnemyInfos do anything. Skill orders go out through
 * OnUseEnemySkill, and a per-user callback table runs the caller's action when that skill's recast
 * lock is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Earth.Battle;
using Earth.BattleUI.EnemyStatus;
using UnityEngine;

public class euiBattleEnemyStatus : euiScene
{
	/// <summary>
	/// How many UI elements each holder is built with in SceneMain.
	/// </summary>
	private const int CREATE_COUNT_HPGAUGE_UI = 3;
	private const int CREATE_COUNT_ICONSTATUS_UI = 3;
	private const int CREATE_COUNT_SKILLGAUGE_UI = 1;
	private const int CREATE_COUNT_DISPNAME_UI = 3;

	public int partyNum;

	public SubPartyUI.CallBackOnUseEnemySpecialSkill OnUseEnemySkill;

	public Vector3 windowScale { get; private set; }

	public EarthUIWidget windowWidget { get; private set; }

	public BattleWindowTapTarget tapTarget { get; private set; }

	private HpGaugeHolder hpGaugeHolder;

	private IconStatusHolder iconStatusHolder;

	private SkillGaugeHolder skillGaugeHolder;

	private DispNameHolder dispNameHolder;

	private List<EarthUIWidget> useViewWidgetList;

	private List<EarthUIWidget> unUseViewWidgetList;

	private int widgetCount;

	private List<Enemy> enemyList = new List<Enemy>();

	private List<Enemy> deadEnemyList = new List<Enemy>();

	/// <summary>
	/// Number of enemies with gaugeKind above zero found by the last SetupEnemyInfos; HideDispName
	/// has a special case for exactly 3.
	/// </summary>
	private int isMultiGaugeCount;

	/// <summary>
	/// Lowest battle index among those gauge enemies, or -1 cast to eBATTLE_INDEX when there are
	/// none.
	/// </summary>
	private eBATTLE_INDEX firstBoss = (eBATTLE_INDEX)(-1);

	/// <summary>
	/// Messages fetched by unique id for each gauge enemy, in the order the info dictionary
	/// enumerates; HideDispName compares neighbouring entries.
	/// </summary>
	private List<string> bossNameList = new List<string>();

	/// <summary>
	/// Passed to each new Enemy through the parameters dictionary; SetupEnemyInfos clears it at its
	/// end, so later rebuilds pass null unless it is set again.
	/// </summary>
	private EnemyUIContinueData continueData;

	/// <summary>
	/// Keyed by the user's battle index; a newer order from the same user overwrites the older
	/// entry, so only one callback per user waits for release.
	/// </summary>
	private Dictionary<eBATTLE_INDEX, SkillCallBack> useSkillUserCallbackTable = new Dictionary<eBATTLE_INDEX, SkillCallBack>();

	public float EnemyDeadWaitGaugeDispOff = 0.4f;

	/// <summary>
	/// Only the reference is kept; the next SetupEnemyInfos uses it and then clears it.
	/// </summary>
	public void SetContinueData(ref EnemyUIContinueData tmpData)
	{
		continueData = tmpData;
	}

	public void UnSetContinueData()
	{
		continueData = null;
	}

	public override int loadPriority
	{
		get
		{
			return 10;
		}
	}

	/// <summary>
	/// Pairs a skill id with the action to run when that skill's recast lock is released for its
	/// user.
	/// </summary>
	private struct SkillCallBack
	{
		public string skillId;

		public Action callback;

		public SkillCallBack(string skillId_, Action callback_)
		{
			skillId = skillId_;
			callback = callback_;
		}
	}

	/// <summary>
	/// Each holder's WaitInitialLoading is polled once per frame until it returns false, one holder
	/// after another. isInit stays false the whole time, so the setup methods ignore calls until
	/// every holder is loaded.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		InitializeViewWidgets();
		hpGaugeHolder = new HpGaugeHolder(this, CREATE_COUNT_HPGAUGE_UI);
		iconStatusHolder = new IconStatusHolder(this, CREATE_COUNT_ICONSTATUS_UI);
		skillGaugeHolder = new SkillGaugeHolder(this, CREATE_COUNT_SKILLGAUGE_UI);
		dispNameHolder = new DispNameHolder(this, CREATE_COUNT_DISPNAME_UI);
		while (hpGaugeHolder.WaitInitialLoading()) yield return 0;
		while (iconStatusHolder.WaitInitialLoading()) yield return 0;
		while (skillGaugeHolder.WaitInitialLoading()) yield return 0;
		while (dispNameHolder.WaitInitialLoading()) yield return 0;
		isInit = true;
		m_visible = true;
		// The scene ends loading hidden; with no enemies built yet, the hide loop in SetVisible
		// has nothing to visit.
		SetVisible(false);
	}

	/// <summary>
	/// Enemies are disposed through initializeEnemyList before the lists are nulled, because that
	/// method skips null lists. The holders the enemies use are disposed only after that.
	/// </summary>
	protected override void FinalizeScene()
	{
		FinalizeViewWidgets();
		windowWidget = null;
		initializeEnemyList();
		enemyList = null;
		deadEnemyList = null;
		useSkillUserCallbackTable = null;
		OnUseEnemySkill = null;
		if (hpGaugeHolder != null)
		{
			hpGaugeHolder.Dispose();
			hpGaugeHolder = null;
		}
		if (iconStatusHolder != null)
		{
			iconStatusHolder.Dispose();
			iconStatusHolder = null;
		}
		if (skillGaugeHolder != null)
		{
			skillGaugeHolder.Dispose();
			skillGaugeHolder = null;
		}
		if (dispNameHolder != null)
		{
			dispNameHolder.Dispose();
			dispNameHolder = null;
		}
		if (tapTarget != null)
		{
			tapTarget = null;
		}
	}

	/// <summary>
	/// Showing calls ShowUI(false) on each living enemy and then opens the HP gauges; hiding calls
	/// HideUI(false) on living enemies only. Dead enemies are left as they are either way.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		m_visible = visible;
		if (visible)
		{
			for (int i = 0; i < enemyList.Count; i++)
			{
				enemyList[i].ShowUI(false);
			}
			hpGaugeHolder.RequestGaugeOpen();
		}
		else
		{
			for (int j = 0; j < enemyList.Count; j++)
			{
				enemyList[j].HideUI(false);
			}
		}
	}

	public void UpdateOffset()
	{
		for (int i = 0; i < enemyList.Count; i++)
		{
			enemyList[i].UpdateOffset();
		}
	}

	public Enemy GetEnemy(eBATTLE_INDEX index)
	{
		Enemy enemy = findEnemyFromIndex(index);
		if (enemy == null)
		{
			return null;
		}
		return enemy;
	}

	/// <summary>
	/// Shows the given living enemy's UI, then calls ShowUI(true) on every living enemy, including
	/// that one again. Does nothing when no living enemy has the index.
	/// </summary>
	public void ShowUI(eBATTLE_INDEX index)
	{
		Enemy enemy = findEnemyFromIndex(index);
		if (enemy != null)
		{
			enemy.ShowUI(false);
			for (int i = 0; i < enemyList.Count; i++)
			{
				enemyList[i].ShowUI(true);
			}
		}
	}

	/// <summary>
	/// Hides the given living enemy's UI and then the boss UI of every living enemy; does nothing
	/// when the index has no living enemy.
	/// </summary>
	public void HideUI(eBATTLE_INDEX index)
	{
		Enemy enemy = findEnemyFromIndex(index);
		if (enemy != null)
		{
			enemy.HideUI(false);
			for (int i = 0; i < enemyList.Count; i++)
			{
				enemyList[i].HideBossUI();
			}
		}
	}

	/// <summary>
	/// Ignored until SceneMain has finished; stores the root scale and the widget and tap target
	/// that the enemy UIs read from this scene.
	/// </summary>
	public void InitializeScene(Vector2 panelOffset, Vector2 panelSize, Transform windowRootTransform, EarthUIWidget windowWidget, BattleWindowTapTarget tapTarget)
	{
		if (isInit)
		{
			setupScenePanel(panelOffset, panelSize);
			windowScale = windowRootTransform.localScale;
			this.windowWidget = windowWidget;
			this.tapTarget = tapTarget;
		}
	}

	private void setupScenePanel(Vector2 offset, Vector2 size)
	{
		// Soft clipping with zero softness clips hard to the given rect.
		m_panel.clipping = UIDrawCall.Clipping.SoftClip;
		m_panel.clipSoftness = Vector2.zero;
		m_panel.SetRect(offset.x, offset.y, size.x, size.y);
	}

	/// <summary>
	/// Rebuilds every enemy: disables the existing updaters by broadcast, disposes the old enemies,
	/// then reads the infos twice, first to count gauge enemies and find the first boss, then to
	/// create Enemy objects sorted by dead state.
	/// </summary>
	public void SetupEnemyInfos(Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos)
	{
		if (!isInit)
		{
			return;
		}
		// DontRequireReceiver lets the broadcast pass without error when no child handles the
		// message.
		m_transform.BroadcastMessage("EnemyStatusViewUpdaterSetDisable", SendMessageOptions.DontRequireReceiver);
		initializeEnemyList();
		Dictionary<string, object> parameters = new Dictionary<string, object>
		{
			{ "hpGaugeHolder", hpGaugeHolder },
			{ "iconStatusHolder", iconStatusHolder },
			{ "skillGaugeHolder", skillGaugeHolder },
			{ "dispNameHolder", dispNameHolder },
			{ "continueData", continueData }
		};
		// MAX is a starting value that any real index is below, so the loop keeps the lowest index
		// value among gauge enemies.
		firstBoss = eBATTLE_INDEX.MAX;
		isMultiGaugeCount = 0;
		bossNameList.Clear();
		foreach (KeyValuePair<eBATTLE_INDEX, Dictionary<string, object>> info in infos)
		{
			// Each info is expected to carry a SubChara under the "subChara" key.
			SubChara subChara = info.Value["subChara"] as SubChara;
			if (subChara.gaugeKind > 0)
			{
				isMultiGaugeCount++;
				if (firstBoss > subChara.index)
				{
					firstBoss = subChara.index;
				}
				bossNameList.Add(SingletonMonoBehaviour<msgMng>.instance.GetMsg(subChara.uniqueId));
			}
		}
		// With no gauge enemy, firstBoss goes back to -1, the same as the field's initial value.
		if (firstBoss == eBATTLE_INDEX.MAX)
		{
			firstBoss = (eBATTLE_INDEX)(-1);
		}
		foreach (KeyValuePair<eBATTLE_INDEX, Dictionary<string, object>> info in infos)
		{
			Enemy enemy = new Enemy(info.Value, parameters, this);
			if (enemy.IsDead())
			{
				deadEnemyList.Add(enemy);
			}
			else
			{
				enemyList.Add(enemy);
			}
		}
		UnSetContinueData();
	}

	/// <summary>
	/// Keeps infos that no living enemy accepts through CompareData. Each such info replaces any
	/// enemy, living or dead, at the same battle index, and the new Enemy goes into the list that
	/// matches its SubChara's dead state. Dead enemies are never compared, so an info for one
	/// always counts as unmatched. Returns early when every info matches.
	/// </summary>
	public void UpdateEnemyStatusInfos(Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos)
	{
		if (!isInit)
		{
			return;
		}
		List<Dictionary<string, object>> unmatchedInfos = new List<Dictionary<string, object>>();
		foreach (KeyValuePair<eBATTLE_INDEX, Dictionary<string, object>> info in infos)
		{
			Dictionary<string, object> enemyInfo = info.Value;
			bool isUnmatched = true;
			foreach (Enemy enemy in enemyList)
			{
				if (enemy.CompareData(enemyInfo))
				{
					isUnmatched = false;
					break;
				}
			}
			if (isUnmatched)
			{
				unmatchedInfos.Add(enemyInfo);
			}
		}
		if (unmatchedInfos.Count == 0)
		{
			return;
		}
		Dictionary<string, object> parameters = new Dictionary<string, object>
		{
			{ "hpGaugeHolder", hpGaugeHolder },
			{ "iconStatusHolder", iconStatusHolder },
			{ "skillGaugeHolder", skillGaugeHolder },
			{ "dispNameHolder", dispNameHolder },
			{ "continueData", continueData }
		};
		SubChara subChara;
		foreach (Dictionary<string, object> item in unmatchedInfos)
		{
			// Infos without a SubChara are skipped.
			if (TryGetSubChara(item, out subChara))
			{
				removeManageListFromBattleIndex(subChara.index);
				List<Enemy> targetList = (subChara.IsDead() ? deadEnemyList : enemyList);
				targetList.Add(new Enemy(item, parameters, this));
			}
		}
	}

	/// <summary>
	/// Removes and disposes at most one enemy for the index. The living list is searched first and
	/// the method returns at the first hit; the dead list is searched only when no living enemy
	/// matches. The loops walk copies, so removing from the real lists does not disturb the
	/// enumeration.
	/// </summary>
	private void removeManageListFromBattleIndex(eBATTLE_INDEX index)
	{
		List<Enemy> listCopy = new List<Enemy>(enemyList);
		foreach (Enemy enemy in listCopy)
		{
			if (enemy.battleIndex == index)
			{
				enemyList.Remove(enemy);
				enemy.Dispose();
				return;
			}
		}
		listCopy = new List<Enemy>(deadEnemyList);
		foreach (Enemy enemy in listCopy)
		{
			if (enemy.battleIndex == index)
			{
				deadEnemyList.Remove(enemy);
				enemy.Dispose();
				break;
			}
		}
	}

	/// <summary>
	/// Appends an Enemy for every info straight to the living list, with no dead-state check and no
	/// check for an existing enemy at the same index.
	/// </summary>
	public void AddEnemyInfos(Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos)
	{
		if (!isInit)
		{
			return;
		}
		Dictionary<string, object> parameters = new Dictionary<string, object>
		{
			{ "hpGaugeHolder", hpGaugeHolder },
			{ "iconStatusHolder", iconStatusHolder },
			{ "skillGaugeHolder", skillGaugeHolder },
			{ "dispNameHolder", dispNameHolder },
			{ "continueData", continueData }
		};
		foreach (KeyValuePair<eBATTLE_INDEX, Dictionary<string, object>> info in infos)
		{
			enemyList.Add(new Enemy(info.Value, parameters, this));
		}
	}

	/// <summary>
	/// Also clears the skill callback table, so pending callbacks of the old enemies are dropped
	/// without being run.
	/// </summary>
	private void initializeEnemyList()
	{
		if (enemyList != null)
		{
			foreach (Enemy enemy in enemyList)
			{
				enemy.Dispose();
			}
			enemyList.Clear();
		}
		if (deadEnemyList != null)
		{
			foreach (Enemy enemy in deadEnemyList)
			{
				enemy.Dispose();
			}
			deadEnemyList.Clear();
		}
		if (useSkillUserCallbackTable != null)
		{
			useSkillUserCallbackTable.Clear();
		}
	}

	public void ShowStatusView(bool isEnable)
	{
		SetVisible(isEnable);
	}

	/// <summary>
	/// Only the first living enemy whose CheckUpdate accepts the index is updated.
	/// SyncTargetHpFromWork and AddTargetHp use the same pattern, so dead enemies are never
	/// reached.
	/// </summary>
	public void UpdateStatus(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.CheckUpdate(index))
			{
				enemy.UpdateStatus(true);
				break;
			}
		}
	}

	public void SyncTargetHpFromWork(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.CheckUpdate(index))
			{
				enemy.SyncHpFromWork(false);
				break;
			}
		}
	}

	public void AddTargetHp(eBATTLE_INDEX index, int value)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.CheckUpdate(index))
			{
				enemy.AddHp(value);
				break;
			}
		}
	}

	/// <summary>
	/// Finds the living enemy bound to the given work object and passes the status change to it.
	/// </summary>
	public void OnChangeStatus(workObject work, StatusAddition addState)
	{
		Enemy enemy = enemyList.Find((Enemy match) => match.IsWork(work));
		if (enemy != null)
		{
			enemy.ChangeStatus(addState);
		}
	}

	/// <summary>
	/// Does nothing, and records no callback, when OnUseEnemySkill has no handler. A target of -1
	/// means none was chosen, so SubPartyMng picks one from party, skill, user and AI id.
	/// </summary>
	public void AddSkillOrder(string skillId, string aiId, eBATTLE_INDEX user, eBATTLE_INDEX target, Action onUseSkillCallback)
	{
		if (OnUseEnemySkill != null)
		{
			if (target == (eBATTLE_INDEX)(-1))
			{
				target = SingletonMonoBehaviour<SubPartyMng>.instance.GetSkillTarget(partyNum, skillId, user, aiId);
			}
			OnUseEnemySkill(skillId, user, target);
			SkillCallBack skillCallBack = new SkillCallBack(skillId, onUseSkillCallback);
			useSkillUserCallbackTable[user] = skillCallBack;
		}
	}

	/// <summary>
	/// Passes -1 as the target, so the fuller overload asks SubPartyMng for one.
	/// </summary>
	public void AddSkillOrder(string skillId, string aiId, eBATTLE_INDEX user, Action onUseSkillCallback)
	{
		if (OnUseEnemySkill != null)
		{
			eBATTLE_INDEX target = (eBATTLE_INDEX)(-1);
			AddSkillOrder(skillId, aiId, user, target, onUseSkillCallback);
		}
	}

	/// <summary>
	/// Orders a skill with an empty AI id and no chosen target.
	/// </summary>
	public void AddSkillOrder(string skillId, eBATTLE_INDEX user, Action onUseSkillCallback)
	{
		AddSkillOrder(skillId, string.Empty, user, onUseSkillCallback);
	}

	/// <summary>
	/// Drops the pending callback without running it; the enemy's skill-use state does not change.
	/// </summary>
	public void CancelUseSkill(eBATTLE_INDEX user)
	{
		if (useSkillUserCallbackTable.ContainsKey(user))
		{
			useSkillUserCallbackTable.Remove(user);
		}
	}

	/// <summary>
	/// Marks the living enemy as having just used a skill and blocks further use until
	/// OnSkillRecastLockRelease re-enables it.
	/// </summary>
	public void OnUseSkill(eBATTLE_INDEX user)
	{
		Enemy enemy = findEnemyFromIndex(user);
		if (enemy != null)
		{
			enemy.OnJustUseSkill();
			enemy.CanUseSkill(false);
		}
	}

	/// <summary>
	/// Returns at once for a null or empty id. The callback runs only when the released id equals
	/// the pending id for that user. The entry is removed before the call, so a new order placed by
	/// the callback for the same user stays in the table. Skill use is re-enabled on the living
	/// enemy whether or not the ids matched.
	/// </summary>
	public void OnSkillRecastLockRelease(eBATTLE_INDEX user, string skillId)
	{
		if (string.IsNullOrEmpty(skillId))
		{
			return;
		}
		SkillCallBack skillCallBack;
		if (useSkillUserCallbackTable.TryGetValue(user, out skillCallBack) && skillCallBack.skillId == skillId)
		{
			useSkillUserCallbackTable.Remove(user);
			skillCallBack.callback();
		}
		Enemy enemy = findEnemyFromIndex(user);
		if (enemy != null)
		{
			enemy.CanUseSkill(true);
		}
	}

	public void CanUseSkill(bool use)
	{
		foreach (Enemy enemy in enemyList)
		{
			enemy.CanUseSkill(use);
		}
	}

	private Enemy findEnemyFromIndex(eBATTLE_INDEX index)
	{
		return enemyList.Find((Enemy target) => target.battleIndex == index);
	}

	public void Pause()
	{
		if (skillGaugeHolder != null)
		{
			skillGaugeHolder.Pause();
		}
	}

	public void Resume()
	{
		if (skillGaugeHolder != null)
		{
			skillGaugeHolder.Resume();
		}
	}

	/// <summary>
	/// Kill searches only the living list and Revive only the dead list.
	/// </summary>
	public void Kill(eBATTLE_INDEX index)
	{
		Enemy enemy = enemyList.Find((Enemy match) => match.battleIndex == index);
		if (enemy != null)
		{
			KillEnemy(enemy);
		}
	}

	public void Revive(eBATTLE_INDEX index)
	{
		Enemy enemy = deadEnemyList.Find((Enemy match) => match.battleIndex == index);
		if (enemy != null)
		{
			ReviveEnemy(enemy);
		}
	}

	/// <summary>
	/// Moves a living enemy to the dead list; when isSelfCall is true, only the lists change and
	/// OnDead is not called. Enemies in neither list are ignored.
	/// </summary>
	public void KillEnemy(Enemy enemy, bool isSelfCall = false)
	{
		if (enemyList.Contains(enemy))
		{
			enemyList.Remove(enemy);
			deadEnemyList.Add(enemy);
			if (!isSelfCall)
			{
				enemy.OnDead();
			}
		}
	}

	/// <summary>
	/// Moves a dead enemy back to the living list and calls OnRevive; enemies not in the dead list
	/// are ignored.
	/// </summary>
	public void ReviveEnemy(Enemy enemy)
	{
		if (deadEnemyList.Contains(enemy))
		{
			deadEnemyList.Remove(enemy);
			enemyList.Add(enemy);
			enemy.OnRevive();
		}
	}

	/// <summary>
	/// Shows the holder's names and turns off the tap target's name; HideDispName reverses both.
	/// </summary>
	public void ShowDispName()
	{
		if (dispNameHolder != null)
		{
			dispNameHolder.Show();
		}
		if (tapTarget != null)
		{
			tapTarget.VisibleName(false);
		}
	}

	public void HideDispName()
	{
		if (dispNameHolder != null)
		{
			dispNameHolder.Hide();
		}
		// With exactly three gauge enemies, the names at ENEMY1 and ENEMY3 are hidden and the
		// middle one is kept. If the first and second or the second and third boss names are
		// equal, every living enemy's name is hidden. Example: A, A, B hides all three; A, B, C
		// hides only ENEMY1 and ENEMY3.
		if (isMultiGaugeCount == 3)
		{
			bool hideAllNames = false;
			if (bossNameList.Count == 3 && (bossNameList[0] == bossNameList[1] || bossNameList[1] == bossNameList[2]))
			{
				hideAllNames = true;
			}
			for (int i = 0; i < enemyList.Count; i++)
			{
				if (enemyList[i].battleIndex == eBATTLE_INDEX.ENEMY1 || enemyList[i].battleIndex == eBATTLE_INDEX.ENEMY3 || hideAllNames)
				{
					enemyList[i].HideDispName();
				}
			}
		}
		if (tapTarget != null)
		{
			tapTarget.VisibleName(true);
		}
	}

	/// <summary>
	/// Shows just the HP gauge of living enemies and hides every UI part of dead ones.
	/// </summary>
	public void ShowHpGauge()
	{
		for (int i = 0; i < enemyList.Count; i++)
		{
			enemyList[i].ShowUI(false, Enemy.UIVisibility.HpGauge);
		}
		for (int j = 0; j < deadEnemyList.Count; j++)
		{
			deadEnemyList[j].HideUI(false);
		}
	}

	public void HideHpGauge()
	{
		if (hpGaugeHolder != null)
		{
			hpGaugeHolder.Hide();
		}
	}

	/// <summary>
	/// Returns an empty container before init. Only living enemies are stored, keyed by battle
	/// index.
	/// </summary>
	public EnemyUIContinueData StoreEnemyUIContinueData()
	{
		EnemyUIContinueData enemyUIContinueData = new EnemyUIContinueData();
		if (!isInit)
		{
			return enemyUIContinueData;
		}
		foreach (Enemy enemy in enemyList)
		{
			enemyUIContinueData.enemies.Add(enemy.battleIndex, enemy.StoreContinueData());
		}
		return enemyUIContinueData;
	}

	/// <summary>
	/// Returns the value from the first living enemy with the index, or null when no living enemy
	/// has it.
	/// </summary>
	public string GetUseSkillId(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				return enemy.GetUseSkillId();
			}
		}
		return null;
	}

	/// <summary>
	/// Like the other getters, returns 0 when no living enemy has the index.
	/// </summary>
	public float GetSkillGaugeChargedTime(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				return enemy.GetSkillGaugeChargedTime();
			}
		}
		return 0f;
	}

	public float GetSkillGaugeRecastTime(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				return enemy.GetSkillGaugeRecastTime();
			}
		}
		return 0f;
	}

	/// <summary>
	/// Unlike the getters, this applies to every living enemy with the index instead of stopping at
	/// the first.
	/// </summary>
	public void SetSkillGaugeChargedTime(eBATTLE_INDEX index, float time)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				enemy.SetSkillGaugeChargedTime(time);
			}
		}
	}

	public void SetSkillGaugeRealTime(eBATTLE_INDEX index, float time)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				enemy.SetSkillGaugeRealTime(time);
			}
		}
	}

	public void CanChargeSkillGauge(eBATTLE_INDEX index, bool enable)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				enemy.SetSkillGaugeCanCharge(enable);
			}
		}
	}

	public float GetSkillIntervalTime(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				return enemy.GetSkillIntervalTime();
			}
		}
		return 0f;
	}

	/// <summary>
	/// Returns false when the key is missing or its value is not a SubChara.
	/// </summary>
	private bool TryGetSubChara(Dictionary<string, object> data, out SubChara subChara)
	{
		object value;
		data.TryGetValue("subChara", out value);
		subChara = value as SubChara;
		return subChara != null;
	}

	public void UseSkillJustTimeCall(eBATTLE_INDEX index)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				enemy.OnUseSkillJustTimeCall();
			}
		}
	}

	public void MultiOrbSkillUse(eBATTLE_INDEX index, string skillId, float recast)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				enemy.MultiOrbSkillUse(skillId, recast);
			}
		}
	}

	public void FlashGauge(eBATTLE_INDEX index, bool start)
	{
		foreach (Enemy enemy in enemyList)
		{
			if (enemy.battleIndex == index)
			{
				enemy.FlashGauge(start);
			}
		}
	}

	public int GetMultiGaugeCount()
	{
		return isMultiGaugeCount;
	}

	public eBATTLE_INDEX GetFirstBoss()
	{
		return firstBoss;
	}

	/// <summary>
	/// Creates three disabled widgets in advance for UseViewWidget to hand out.
	/// </summary>
	private void InitializeViewWidgets()
	{
		useViewWidgetList = new List<EarthUIWidget>();
		unUseViewWidgetList = new List<EarthUIWidget>();
		for (int i = 0; i < 3; i++)
		{
			unUseViewWidgetList.Add(CreateViewWidget());
		}
	}

	/// <summary>
	/// widgetCount only grows, so names stay distinct: the third widget is "enemy03". Each widget
	/// sits under the scene at zero offset and unit scale, disabled until handed out.
	/// </summary>
	private EarthUIWidget CreateViewWidget()
	{
		widgetCount++;
		GameObject widgetObject = new GameObject(string.Format("enemy{0:00}", widgetCount));
		uiUtil.SetParent(widgetObject.transform, m_transform);
		widgetObject.transform.localPosition = Vector3.zero;
		widgetObject.transform.localScale = Vector3.one;
		EarthUIWidget widget = NGUITools.AddMissingComponent<EarthUIWidget>(widgetObject);
		widget.enabled = false;
		widget.alpha = 1f;
		return widget;
	}

	/// <summary>
	/// Only the lists are released; the widget GameObjects stay under the scene transform.
	/// </summary>
	private void FinalizeViewWidgets()
	{
		useViewWidgetList.Clear();
		unUseViewWidgetList.Clear();
		useViewWidgetList = null;
		unUseViewWidgetList = null;
	}

	/// <summary>
	/// Takes the first idle widget, or creates one when the pool is empty; a fourth widget in use
	/// at once becomes "enemy04".
	/// </summary>
	public EarthUIWidget UseViewWidget()
	{
		EarthUIWidget widget = null;
		if (unUseViewWidgetList.Count > 0)
		{
			widget = unUseViewWidgetList[0];
			unUseViewWidgetList.Remove(widget);
		}
		else
		{
			widget = CreateViewWidget();
		}
		useViewWidgetList.Add(widget);
		widget.enabled = true;
		widget.alpha = 1f;
		return widget;
	}

	/// <summary>
	/// Ignored for widgets that were not handed out. Moving a child to the scene root removes it
	/// from the widget, so GetChild(0) reaches the next child until none are left. The widget is
	/// then disabled and goes back into the idle pool.
	/// </summary>
	public void UnUseViewWidget(EarthUIWidget widget)
	{
		if (useViewWidgetList != null && useViewWidgetList.Contains(widget))
		{
			Transform widgetTrans = widget.transform;
			while (widgetTrans.childCount > 0)
			{
				uiUtil.SetParent(widgetTrans.GetChild(0), m_transform);
			}
			widget.enabled = false;
			useViewWidgetList.Remove(widget);
			unUseViewWidgetList.Add(widget);
		}
	}
}
