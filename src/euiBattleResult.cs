/*
 * Runs the end-of-mission result screen for one party. It fetches that party's rewards and loads
 * two result layouts. It fills a four-column scrolling reward list, then plays a chain of
 * coroutine steps in order: show, wait for the jingle, EXP and level up, reveal and open treasure,
 * scatter the items, show the lucky bonus and close. SceneMain does the setup, and CheckWorkFlow
 * links the steps as Flow objects, each of which starts the next when it ends. Steps wait on
 * buttons and close animations through one shared waitEvent flag, which StartWaitEvent sets and
 * EndWaitEvent clears. FinalizeScene disposes the flows, the layouts and the list items, then
 * fires OnResultEndAction once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Earth;
using Earth.Util;
using Earth.Util.Extentions;
using Earth.BattleUI;
using Earth.BattleUI.View;
using Earth.BattleUI.ResultInternal;
using Earth.Battle;
using static Earth.Effect;
using Earth.LuaEvent;

public class euiBattleResult : euiScene {
	          /// <summary>
	          /// Selects whose rewards are fetched and whose members are shown, given EXP and have
	          /// their level-up tracked.
	          /// </summary>
	          public int partyNum;
	          /// <summary>
	          /// Invoked once at the end of FinalizeScene and then cleared.
	          /// </summary>
	          public Action OnResultEndAction;

	/// <summary>
	/// Delay in seconds between treasure reveals and between scattered items.
	/// </summary>
	readonly float TREASURE_OPEN_INTERVAL = 0.3f;
	readonly float BUTTON_VISIBLE_WAIT_INTERVAL = 0.2f;
	readonly float TREASURE_IN_START_WAIT = 0.8f;	// 登場開始するまでの待機時間
	readonly float ExpBarHeight = 25.0f;
	readonly string UI_ResultQuestReward = "Result_Reward_UI_2";
	readonly string UI_ResultTreasureReward = "Result_Item_UI";
	readonly string PATH_QuestRewardsOK = "Offset/Btn_Ok";
	readonly string PATH_QuestRewardsNext = "Offset/Btn_Next";
	readonly string PATH_QuestTreasureOK = "Offset/Btn_Ok";
	readonly string PATH_QuestTreasureOpen = "Offset/Btn_Open";
	ResultUI questRewardUI = null;
	ResultUI treasureRewardUI = null;
	nguiListPanel treasureRewardListUI = null;
	/// <summary>
	/// One entry per reward shown in the list. Treasure box entries are appended only after their
	/// layout has loaded, so they can land after entries that were created later.
	/// </summary>
	List<ListItem> treasureRewardListItemList = new List<ListItem>();
	/// <summary>
	/// Boxes in the first row are moved under this root before they open, so the list no longer
	/// controls their depth.
	/// </summary>
	Transform treasureBoxRoot = null;

	MissionResultData resultData;
	CoroutineRunner runner = new CoroutineRunner();
	BattleResultExpCounter expCounter = null;
	ResultMessageWindow messageWindow = null;
	/// <summary>
	/// Runner index of the running skill-message coroutine, or -1 when none is running. DoLevelup
	/// uses it to stop the coroutine.
	/// </summary>
	int levelupGetJobSkillActionIndex = -1;

	/// <summary>
	/// Goes up when an EXP gauge animation starts and down when a gauge breaks. LevelupSyncFunc
	/// reports whether it is above zero.
	/// </summary>
	int charaExpAnimBreakCheckCount;

	/// <summary>
	/// These flags back the Lua wait queries. Each one stays false until its step has finished.
	/// </summary>
	bool endLevelupFlow;
	bool endQuestRewardGetFlow;
	bool endTreasureRewardGetFlow;

	/// <summary>
	/// Head of the linked step chain. StartFlow starts it, and each step then starts its next.
	/// </summary>
	Flow firstExecuteFlow = null;
	Flow lastAddedFlow = null;
	/// <summary>
	/// Keeps every step so that FinalizeResultFlow can dispose of steps that never ran.
	/// </summary>
	List<Flow> addedFlowList = new List<Flow>();

	public override int loadPriority {
		get { return 10; }
	}

	/**
	 * アトラス登録は行わず、Result_***_UIが保持する画像のみを用いる。
	 */
	protected override IEnumerator SceneMain() {
		// isInit stays false until every layout and the list are ready.
		isInit = false;
		PauseMenu.DontOpen = true;

		resultData = new MissionResultData();
		// If the rewards cannot be fetched, the scene ends before anything is loaded.
		if ( !getMissionResultData(ref resultData) ) {
			EndScene();
			yield break;
		}

		// 実績用データを追加
		TreasureCountInfoBuilder treasureInfoBuilder = new TreasureCountInfoBuilder();
		// The count takes in quest, treasure and luck bonus items, but not leader bonus items.
		// Only a "silver" total raises the achievement.
		treasureInfoBuilder.addInfoItemList(resultData.questItemList);
		treasureInfoBuilder.addInfoItemList(resultData.treasureItemList);
		treasureInfoBuilder.addInfoItemList(resultData.luckBonusItemList);
		Dictionary<string, int> countInfo = treasureInfoBuilder.Get();
		int count;
		if (countInfo.TryGetValue("silver", out count)) {
			SingletonMonoBehaviour<dbAchievementUser>.instance.AddCount(eACHIEVEMENT_TYPE.ITEM_6, count);
			SingletonMonoBehaviour<dbAchievementUser>.instance.StartSyncSorcialAchievement();
		}

		// スケール設定
		m_transform.localScale = Vector3.one * euiBattleWindow.WindowScale;

		// Both layouts load at the same time. The two loops below only wait until both have
		// finished.
		questRewardUI = new ResultUI(this, UI_ResultQuestReward, null, "Offset", null, OnAnimEndUIEvent);
		treasureRewardUI = new ResultUI(this, UI_ResultTreasureReward, null, "Offset", null, OnAnimEndUIEvent);
		while ( !questRewardUI.isLoaded ) {
			yield return null;
		}
		while ( !treasureRewardUI.isLoaded ) {
			yield return null;
		}

		if ( questRewardUI.isError ) {
			// リザルト画面の演出に使う画像がなくなったので強制終了
			EndScene();
			yield break;
		}
		if ( treasureRewardUI.isError ) {
			// リザルト画面の演出に使う画像がなくなったので強制終了
			EndScene();
			yield break;
		}

		// The message window is parented to the quest layout's root, so it shows and hides with
		// that layout.
		messageWindow = new ResultMessageWindow(this, questRewardUI.rootTrans);

		// 画面下に合わせる
		float y = euiBattleWindow.WindowBottom - (ExpBarHeight * m_transform.localScale.y);
		m_transform.localPosition = new Vector3(0.0f, y, 0.0f);

		// The buttons are wired now but stay hidden until DoLevelup and DoTreasureOpen show them.
		questRewardUI.AddButtonEvent(OnClickQuestRewardsOk, PATH_QuestRewardsOK);
		questRewardUI.AddButtonEvent(OnClickQuestRewardsNext, PATH_QuestRewardsNext);
		questRewardUI.SetActive(false, PATH_QuestRewardsOK);
		questRewardUI.SetActive(false, PATH_QuestRewardsNext);

		treasureRewardUI.AddButtonEvent(OnClickQuestTreasureOk, PATH_QuestTreasureOK);
		treasureRewardUI.AddButtonEvent(OnClickQuestTreasureOpen, PATH_QuestTreasureOpen);
		treasureRewardUI.SetActive(false, PATH_QuestTreasureOK);
		treasureRewardUI.SetActive(false, PATH_QuestTreasureOpen);
		treasureRewardUI.SetLabelMsg("SYS_BTL_TREASURE_LISTTITLE", "Offset/info_Treasure/Label");

		// 獲得EXP表示と初期化
		Transform expTrans = questRewardUI.FindTransform("Offset/EXP_window/EXP_Label01");
		if ( expTrans != null ) {
			// The label first shows the final EXP. The counter is then set to run from 0 up to
			// that value once DoLevelup calls StartCount.
			expTrans.SetLabelNum(resultData.exp);
			EarthUILabel label = expTrans.GetComponent<EarthUILabel>();
			if ( label != null ) {
				expCounter = expTrans.gameObject.AddMissingComponent<BattleResultExpCounter>();
				expCounter.SetupCounter(label, 0, resultData.exp, 1.0f);
			}
		}

		// ミッション報酬リスト生成
		treasureRewardListUI = createMissionTreasureItemList();

		if ( runner == null ) runner = new CoroutineRunner();
		// Blocks until every reward icon has been requested and the icon effects have stopped.
		yield return runner.DoExec(AddToListUIMissionTreasureRewards());

		// 並び替え
		yield return null;
		treasureRewardListUI.Reposition();

		yield return null;

		// 宝箱が入っているゲームオブジェクト
		treasureBoxRoot = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("TreasureBoxRoot", -1).transform;
		uiUtil.SetParent(treasureBoxRoot, m_transform);

		isInit = true;

		// The scene is marked hidden, so the SetVisible(true) call in DoResultStart gets past its
		// early return and opens the quest layout.
		m_visible = false;

		CheckWorkFlow();
		// Setup is done. From here, the step chain drives the rest of the scene.
		if ( !StartFlow() ) {
			// リザルトの表示に最低限必要なものがなかったので強制的にシーンを終了
			EndScene();
			yield break;
		}
	}

	/**
	 * 手動解放
	 */
	protected override void FinalizeScene() {
		// Steps are disposed first so that no running step goes on to touch layouts that are freed
		// below.
		FinalizeResultFlow();

		runner.DoFinalize();
		// The runner is left null. Every later use checks for null and creates a new runner.
		runner = null;

		if ( questRewardUI != null ) {
			questRewardUI.Dispose();
			questRewardUI = null;
		}

		if (treasureRewardUI != null) {
			treasureRewardUI.Dispose();
			treasureRewardUI = null;
		}

		if (treasureRewardListItemList != null) {
			foreach (ListItem item in treasureRewardListItemList) {
				// Each item unloads its box layout and its sparkle effect through this scene.
				item.Dispose();
			}
			treasureRewardListItemList = null;
		}
		if (treasureRewardListUI != null) {
			treasureRewardListUI.Unload();
			treasureRewardListUI = null;
		}

		PauseMenu.DontOpen = false;

		// Fired only after every resource has been released.
		if ( OnResultEndAction != null ) OnResultEndAction();
		OnResultEndAction = null;
	}

	IEnumerator AddToListUIMissionTreasureRewards() {
		// Quest items use the face icon, and treasure items use the plain icon.
		foreach(infoItem2 info in resultData.questItemList) { // クエストで獲得
			addItemToListWithFace(treasureRewardListUI, treasureRewardListItemList, info);
		}
		foreach(infoItem2 info in resultData.treasureItemList) { // アイテムで獲得
			addItemToListNoFace(treasureRewardListUI, treasureRewardListItemList, info);
		}
		// Bonus boxes are built through the plain path with isTreasureBox set, so they get a box
		// layout. Other bonus items get the bonus-marked icon.
		foreach(infoItem2 info in resultData.leaderBonusItemList) { // リーダー補正で獲得
			bool isTreasureBox = Earth.Item.IsBox(info.param);
			if ( isTreasureBox ) {
				// 宝箱はContainerIconによって用意されるので、CAT付きの画像はダミーとして扱う
				addItemToListNoFace(treasureRewardListUI, treasureRewardListItemList, info, true);
			}
			else {
				addItemToListWithLeaderBonus(treasureRewardListUI, treasureRewardListItemList, info);
			}
		}
		foreach(infoItem2 info in resultData.luckBonusItemList) { // マルチボーナスで獲得
			bool isTreasureBox = Earth.Item.IsBox( info.param );
			if ( isTreasureBox ) {
				// 宝箱はContainerIconによって用意されるので、CAT付きの画像はダミーとして扱う
				addItemToListNoFace(treasureRewardListUI, treasureRewardListItemList, info, true);
			} else {
				addItemToListWithMissionBonus(treasureRewardListUI, treasureRewardListItemList, info);
			}
		}
		// エフェクトを再生終了するまで待つ
		// 表示する物がなかったら終了
		while (Earth.Effect.ContainerIcon.IsContener > 0) {
			if ( Earth.Effect.BunchSelfManaged.IsPlaying() == false ) {
				break;
			}
			yield return null;
		}
	}
	/// <summary>
	/// Carries the list context through ItemIcon.Create to the onCreateItemIcon callback, using
	/// extendValue.
	/// </summary>
	class ItemExtendInfo {
		public bool isTreasureBox;
		public string boxId;
		public nguiListPanel viewList;
		public infoItem2 info;
		public List<ListItem> manageList;
	}

	// 目付きのアイテム
	Earth.Battle.ItemIconSet addItemToListWithFace(nguiListPanel list, List<ListItem> listItemList, infoItem2 info, bool isTreasureBox = false) {
		return addItemToList(list, listItemList, new Earth.Battle.ItemIcon.Property(this, info, true, false, false), isTreasureBox);
	}

	// リーダー補正で貰えるアイテム
	Earth.Battle.ItemIconSet addItemToListWithLeaderBonus(nguiListPanel list, List<ListItem> listItemList, infoItem2 info, bool isTreasureBox = false) {
		return addItemToList(list, listItemList, new Earth.Battle.ItemIcon.Property(this, info, false, true, false), isTreasureBox);
	}

	// マルチボーナスで貰えるアイテム
	Earth.Battle.ItemIconSet addItemToListWithMissionBonus(nguiListPanel list, List<ListItem> listItemList, infoItem2 info, bool isTreasureBox = false) {
		return addItemToList(list, listItemList, new Earth.Battle.ItemIcon.Property(this, info, false, false, true), isTreasureBox);
	}

	// 目なしのアイテム
	Earth.Battle.ItemIconSet addItemToListNoFace(nguiListPanel list, List<ListItem> listItemList, infoItem2 info, bool isTreasureBox = false) {
		return addItemToList(list, listItemList, new Earth.Battle.ItemIcon.Property(this, info, false, false, false), isTreasureBox);
	}

	/// <summary>
	/// The box id is taken from info.param. The context is attached so that the creation callback
	/// knows which list to fill.
	/// </summary>
	Earth.Battle.ItemIconSet addItemToList(nguiListPanel list, List<ListItem> listItemList, Earth.Battle.ItemIcon.Property property, bool isTreasureBox = false) {
		string boxId = property.info.param;
		var itemIconSet = Earth.Battle.ItemIcon.Create(property, onCreateItemIcon);
		var ext = new ItemExtendInfo();
		ext.isTreasureBox = isTreasureBox;
		ext.viewList = list;
		ext.manageList = listItemList;
		ext.info = property.info;
		ext.boxId = boxId;
		itemIconSet.extendValue = ext;
		return itemIconSet;
	}

	/// <summary>
	/// Runs once an icon exists. Boxes go through an asynchronous layout load, and plain items are
	/// added to the list at once.
	/// </summary>
	void onCreateItemIcon(Earth.Battle.ItemIconSet set) {
		var itemIcon = set.icon;
		var bounds = set.bounds;
		var ext = set.extendValue as ItemExtendInfo;
		var isTreasureBox = ext.isTreasureBox;
		var list = ext.viewList;
		var listItemList = ext.manageList;
		var info = ext.info;

		itemIcon.UpdateIconPanel(false);

		ListItem listItem = new ListItem(this);
		// Box icons enter the list only from DoCreateTreasureBoxUI, after their layout has loaded.
		if (isTreasureBox) {
			if ( runner == null ) runner = new CoroutineRunner();
			runner.DoExec(DoCreateTreasureBoxUI(listItem, set));
		}
		else {
			// Keeps the icon above the list's collider. With a colliderDepth of 50, the icon depth
			// starts at 51.
			itemIcon.transform.SetDepthMin(list.colliderDepth + 1);
			list.Add(itemIcon.gameObject, bounds, 0);

			listItem.itemIcon = itemIcon;
			listItem.info = info;
			listItemList.Add(listItem);

			// Plain icons start hidden, and DoTreasureIn reveals them in order.
			itemIcon.DispOff();
		}
	}

	/// <summary>
	/// Loads the box layout named after the box id, puts it in place of the icon and then adds the
	/// entry to the list.
	/// </summary>
	IEnumerator DoCreateTreasureBoxUI(ListItem listItem, Earth.Battle.ItemIconSet set) {
		var itemIcon = set.icon;
		var bounds = set.bounds;
		var ext = set.extendValue as ItemExtendInfo;
		var boxId = ext.boxId;
		var list = ext.viewList;
		var listItemList = ext.manageList;
		var info = ext.info;

		// With no icon, or with a layout that fails to load below, the entry is never added to the
		// list.
		if (itemIcon == null) {
			yield break;
		}
		if ( !string.IsNullOrEmpty(boxId) ) {
			// 宝箱
			string boxFileName = new StringBuilder("Result_").Append(boxId).ToString();
			var boxUI = LoadObject(boxFileName);
			while (!boxUI.isLoaded) {
				yield return null;
			}
			if (boxUI.isError) {
				yield break;
			}

			// The box is parented under the icon, so it follows the icon's place in the list.
			var boxTrans = boxUI.Instantiate(itemIcon.trans).transform;

			// 金銀なら枠キラキラ装飾を付ける
			var rarity = TreasureRewards.GetRarity(info, true);
			// Only gold and silver boxes get the frame effect. The effect is drawn 50 queues above
			// the list.
			if ( rarity == "gold" || rarity == "silver" ) {
				listItem.effectUI = AddLayout<euiBattleTreasureEffect>(boxTrans);
				listItem.effectUI.Setup(info, list.renderQueue + 50);
			}

			bool isSack = Earth.Item.IsSack( boxId );

			// Sacks use the cloth opening sound, and every other box uses the normal one.
			listItem.openSeId = ( isSack ) ? "seOPENBOX_CLOTH" : "seOPENBOX";

			// 「GO」が有効になった瞬間にAnimator.SetTrigger("close") などは外部から呼べないので、ここでDispオンしておく
			if (itemIcon.transform != null) {
				uiUtil.SetActive(itemIcon.transform, false);
				uiUtil.SetActive(boxUI, true);
				Animator animator = boxUI.transform.GetComponentInChildren<Animator>();
				if (animator != null) {
					animator.enabled = true;
				}
			}
			listItem.treasureBoxUI = boxUI;
			listItem.treasureBox = boxUI.gameObject;
		}
		else {	// 宝箱以外 or 入手IDが空の宝箱系アイテム
			// An empty box id still gives a list entry, but with no box. DoTreasureIn and
			// DoTreasureOpen then treat it as a plain item.
			listItem.treasureBoxUI = null;
			listItem.treasureBox = null;
		}
		itemIcon.transform.SetDepthMin(list.colliderDepth + 1);
		list.Add(itemIcon.gameObject, bounds, 0);

		listItem.itemIcon = itemIcon;
		listItem.info = info;
		listItemList.Add(listItem);
	}

	/// <summary>
	/// On failure, the result is reset to empty lists and zeros, so later code never meets null
	/// lists.
	/// </summary>
	bool getMissionResultData(ref MissionResultData result) {
		Dictionary<string, object> data = null;
		if ( !CurrentMission.TryGetRewards(partyNum, out data, true, true) ) {
			result.SetIdentity();
			return false;
		}
		// The dictionary must hold every key that the constructor reads, and exp, gold and gem
		// must be boxed ints. Otherwise the indexer or the unboxing throws.
		result = new MissionResultData(data);
		return true;
	}

	/// <summary>
	/// First step: it opens the quest layout through SetVisible, shows the party and starts the Lua
	/// display event.
	/// </summary>
	IEnumerator DoResultStart() {
		SetVisible(true);
		Chara.Disp(partyNum);
		PauseMenu.DontOpen = true;

		Earth.LuaEvent.Scene.StartDispEvent(this, null);
		yield break;
	}

	IEnumerator DoWaitJingle() {
		while(SoundMng.instance.IsJingle(true)) {
			yield return null;
		}
	}

	/// <summary>
	/// The level-up callbacks are registered before any EXP is added, so that Chara can report
	/// gauge animations and new levels.
	/// </summary>
	IEnumerator DoLevelup() {
		endLevelupFlow = false;
		charaExpAnimBreakCheckCount = 0;
		Chara.SetLevelupAnimActions(
			partyNum,
			LevelupSyncFunc,
			OnMemberLevelup,
			OnStartExpAnim,
			OnExpGaugeBreak
		);
		// 経験値加算カウントアップ
		if ( expCounter != null ) {
			// The count-up sound loops, and is stopped by its id once the counter is no longer
			// active.
			int soundId = SoundMng.instance.PlaySE("RESULT_EXP_COUNTUP", -1.0f, -1.0f);
			expCounter.StartCount();
			while( expCounter.isActive() ) {
				yield return 0;
			}
			// カウントアップのSEを止める
			SoundMng.instance.Stop(soundId, -1, false);
			yield return new WaitForSeconds(BUTTON_VISIBLE_WAIT_INTERVAL);
		}
		int addExp = resultData.exp;
		// Each member order, from 1 to PARTY_MEMBER_MAX, gets the full EXP. The EXP is not split.
		for (int order = 1; order <= GAMEDEFINE.PARTY_MEMBER_MAX; ++order) {
			SingletonMonoBehaviour<dbMember>.instance.AddMemberEXP(partyNum, order, addExp);
		}
		// エフェクト終了待ち
		while( waitLevelupEffect() ) {
			yield return 0;
		}
		yield return new WaitForSeconds(BUTTON_VISIBLE_WAIT_INTERVAL);
		SubParty pt = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
		if (pt != null) {
			pt.onFinishLevelup();
		}
		// Level-up counts as done before the Next button appears, so Lua waiters are released
		// first.
		endLevelupFlow = true;
		// トップステータス表示
		SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStatus>();
		// 次へボタン表示
		questRewardUI.SetActive(true, PATH_QuestRewardsNext);
		// OnClickQuestRewardsNext clears the wait.
		StartWaitEvent();
		while(IsWaitEvent()) {
			yield return null;
		}
		questRewardUI.SetActive(false, PATH_QuestRewardsNext);
		// A skill message that is still showing is cut off, and its coroutine is stopped by its
		// saved index.
		if ( messageWindow.IsShowMessage() ) {
			messageWindow.active = false;
			if ( runner == null ) runner = new CoroutineRunner();
			runner.DoRequestStop(levelupGetJobSkillActionIndex);
			levelupGetJobSkillActionIndex = -1;
		}
		Chara.DispOff(partyNum);
		questRewardUI.Close();
		// This flag is set only here. Lua waiters on quest rewards stay blocked through the whole
		// level-up step.
		endQuestRewardGetFlow = true;
	}

	/// <summary>
	/// True while any member's EXP gauge is still updating or the level-up effect is still playing.
	/// </summary>
	bool waitLevelupEffect() {
		if ( Chara.IsUpdatingExp(partyNum) ) {
			return true;
		}
		if ( nguiMng.instance.IsPlayLvUP() ) {
			return true;
		}
		return false;
	}

	bool LevelupSyncFunc() {
		return charaExpAnimBreakCheckCount > 0;
	}

	void OnExpGaugeBreak(int partyOrder) {
		charaExpAnimBreakCheckCount--;
	}

	void OnStartExpAnim() {
		charaExpAnimBreakCheckCount++;
	}

	/// <summary>
	/// Looks up what the new class, rebirth and level unlocks. The tSkill message uses tLevel, and
	/// the pSkill message uses level 0.
	/// </summary>
	void OnMemberLevelup(entityMember member, entityLevel level) {
		entityClassSkillMast skillLevelEntity = SingletonMonoBehaviour<dbClassSkillMast>.instance.GetEntityFromClassLevel(
			level.classid,
			level.rebirth,
			level.level
		);
		if (skillLevelEntity != null && !string.IsNullOrEmpty(skillLevelEntity.tSkill)) {
			messageWindow.AddShowMessage(member.name, skillLevelEntity.tSkill, skillLevelEntity.tLevel);
		}
		if (skillLevelEntity != null && !string.IsNullOrEmpty(skillLevelEntity.pSkill)) {
			messageWindow.AddShowMessage(member.name, skillLevelEntity.pSkill, 0);
		}
		// Starts the display coroutine only when no message is on screen, at least one message is
		// queued and no coroutine index is held.
		if ( !messageWindow.IsShowMessage() && messageWindow.HasMessage() && levelupGetJobSkillActionIndex < 0 ) {
			if ( runner == null ) runner = new CoroutineRunner();
			runner.DoExec(DoMemberLevelup(), out levelupGetJobSkillActionIndex);
		}
	}

	/// <summary>
	/// Waits for the jingle, plays the queued messages and keeps the window up for one more second.
	/// Resetting the index lets a later level-up start the coroutine again.
	/// </summary>
	IEnumerator DoMemberLevelup() {
		while(SoundMng.instance.IsJingle(true)) {
			yield return null;
		}
		messageWindow.active = true;
		messageWindow.StartShowMessage();
		while( messageWindow.IsShowMessage() ) {
			yield return null;
		}
		yield return new WaitForSeconds(1.0f);
		messageWindow.active = false;
		levelupGetJobSkillActionIndex = -1;
	}

	void OnClickQuestRewardsOk(GameObject obj) {
		EndWaitEvent();
	}

	void OnClickQuestRewardsNext(GameObject obj) {
		EndWaitEvent();
	}

	/// <summary>
	/// Opens the treasure layout and reveals the entries one by one. Touch stays off so that icons
	/// cannot be tapped during the reveal.
	/// </summary>
	IEnumerator DoTreasureIn() {
		endTreasureRewardGetFlow = false;
		treasureRewardUI.SetActive(true);
		treasureRewardUI.Open();
		treasureRewardListUI.Reposition();
		treasureRewardListUI.Disp(false);
		TreasureItemListIconTouchDisable();

		yield return new WaitForSeconds(TREASURE_IN_START_WAIT);

		List<ListItem> targetList = treasureRewardListItemList;
		for (int i = 0; i < targetList.Count; ++i) {
			var listItem = targetList[i];
			// Scrolls each entry into view before its reveal, so entries below the visible area
			// are seen.
			treasureRewardListUI.ScrollItemTo(listItem.itemIcon.gameObject, UIWidget.Pivot.Bottom, true);
			// A box plays its appear animation and sound, then starts its idle sparkle after 0.3
			// seconds. A plain icon appears at once, with no delay.
			if (listItem.treasureBox != null) {	// 宝箱なのでEffect付きで出現させる
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("RESULT_BOX_NARABI", -1.0f, -1.0f);
				listItem.treasureBox.transform.PlayAnim("Treasure_Offset", "open2");
				yield return new WaitForSeconds(TREASURE_OPEN_INTERVAL);
				listItem.PlayIdleEffect();
			}
			else {	// 宝箱以外はそのまま表示
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("RESULT_ITEM_NARABI", -1.0f, -1.0f);
				listItem.itemIcon.Disp();
			}
		}
	}
	IEnumerator DoTreasureOpen() {
		TreasureItemListIconTouchDisable();
		List<ListItem> targetList = treasureRewardListItemList;

		// 宝箱があるかどうか
		bool hasTreasureBox = false;
		// Only checks whether any box exists, so the scan order does not matter.
		for (int i = targetList.Count - 1; 0 <= i; --i) {
			var listItem = targetList[i];
			if (listItem.treasureBox != null) {
				hasTreasureBox = true;
				break;
			}
		}

		// 宝箱があるときだけ、開封演出とかが付いているから
		if (hasTreasureBox) {
			yield return new WaitForSeconds(0.3f);
			for (int i = 0; i < targetList.Count; ++i) {
				var listItem = targetList[i];
				if (listItem.treasureBox != null) {	// 宝箱
					if (listItem.itemIcon != null && listItem.itemIcon.gameObject != null) {
						treasureRewardListUI.ScrollItemTo(listItem.itemIcon.gameObject, UIWidget.Pivot.Bottom, true);
					}

					// 深さ固定のために外へ出してから演出開始
					if (i < 4) {
						var treasureTrans = targetList[i].treasureBox.transform;
						uiUtil.SetParent(treasureTrans, treasureBoxRoot);
						treasureTrans.localScale = targetList[i].itemIcon.trans.localScale;
						treasureTrans.position = targetList[i].itemIcon.trans.position;
						targetList[i].treasureBox.SetActive(false);
					}

					listItem.treasureBox.transform.PlayAnim("Treasure_Offset", "open");
					listItem.PlayOpenEffect();

					SingletonMonoBehaviour<SoundMng>.instance.PlaySE(listItem.openSeId, -1.0f, -1.0f);
					// Each box takes 0.6 seconds. For example, three boxes take 0.3 + 3 × 0.6 +
					// 0.2 = 2.3 seconds before touch comes back.
					yield return new WaitForSeconds(0.3f);
					if (listItem.itemIcon != null) {
						listItem.itemIcon.Disp();
					}
					yield return new WaitForSeconds(TREASURE_OPEN_INTERVAL);
				}
			}
			yield return new WaitForSeconds(BUTTON_VISIBLE_WAIT_INTERVAL);
		}

		// タッチできるようにする
		TreasureItemListIconTouchEnable();
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

		// Treasure counts as done before the OK button appears, so Lua waiters go on while the
		// player can still browse the list.
		endTreasureRewardGetFlow = true;

		// 次へボタン表示
		treasureRewardUI.SetActive(true, PATH_QuestTreasureOK);
		// OnClickQuestTreasureOk clears this wait.
		StartWaitEvent();
		while(IsWaitEvent()) {
			yield return null;
		}

		TreasureItemListIconTouchDisable();
		treasureRewardUI.SetActive(false, PATH_QuestTreasureOK);
	}

	/// <summary>
	/// Flies every list item toward its destination. It then reports any items that went over the
	/// limit and hides the list.
	/// </summary>
	IEnumerator DoOnClickQuestTreasureOk() {
		List<ScatterItem> workList = new List<ScatterItem>(resultData.questItemList.Count +
															resultData.treasureItemList.Count);
		// ダイヤと金貨
		if (treasureRewardListItemList != null && 0 < treasureRewardListItemList.Count) {
			for (int i = 0; i < treasureRewardListItemList.Count; ++i) {
				// Scrolls each entry into view so that the scatter starts from where the icon is
				// seen. Its sparkle effect is also turned off.
				treasureRewardListUI.ScrollItemTo(treasureRewardListItemList[i].itemIcon.gameObject, UIWidget.Pivot.Bottom, true);
				var item = new ScatterItem.Builder(
					treasureRewardListItemList[i].itemIcon.transform,
					treasureRewardListItemList[i].info,
					treasureRewardListItemList[i].itemIcon.gameObject)
				.activeChangeAction(treasureRewardListItemList[i].itemIcon.transform, ScatterLayoutDispChangeAction)
				.Build();
				if (item.IsValid()) {
					workList.Add(item);
				}
				treasureRewardListItemList[i].DispOffEffect();
			}
		}

		if (0 < workList.Count) {
			if (runner == null) runner = new CoroutineRunner();
			// Blocks until every item has been launched and the scatter has finished, then pauses
			// for one second.
			yield return runner.DoExec(DoScatterEffect(workList));
			yield return new WaitForSeconds(1.0f);
		}

		// 手に入ったアイテムの容量の問題が起きた時
		var itemIdList = new List<string>();
		if (0 < resultData.questLimitOverItemList.Count) {
			foreach (var item in resultData.questLimitOverItemList) {
				if (!itemIdList.Contains(item)) {
					itemIdList.Add(item);
				}
			}
		}
		if (0 < resultData.treasureLimitOverItemList.Count) {
			foreach(var item in resultData.treasureLimitOverItemList) {
				if (!itemIdList.Contains(item)) {
					itemIdList.Add(item);
				}
			}
		}
		if (0 < itemIdList.Count) {
			yield return 0;
			bool waiting = true;
			// Waits for the dialog callback whatever the answer is.
			ResultItemLimitOverDialog.Open(
				ResultItemLimitOverDialog.Builder
					.Add(itemIdList)
					.Build(),
				delegate(bool isYes) { waiting = false; }
			);
			while(waiting) {
				yield return 0;
			}
		}

		if (treasureRewardListUI != null) {
			treasureRewardListUI.DispOff();
		}
	}

	IEnumerator DoScatterEffect(List<ScatterItem> workList) {
		// ScatterEffect
		euiScatterEffect scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
		// Reuses the scatter scene if it exists, and otherwise starts one.
		if (scatterEffect == null) { // シーンを作成する
			scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiScatterEffect>(-1);
		}

		// Gold items are launched first, then gem items. Each one with a positive amount is
		// followed by a 0.3-second pause.
		var currencies = workList.FindAll(ScatterItem.HasGold);
		currencies.AddRange(workList.FindAll(ScatterItem.HasGem));

		if (currencies != null && currencies.Count > 0) {
			for (int i = 0; i < currencies.Count; ++i) {
				currencies[i].SetActive(false);
				if (currencies[i].IsValid() && currencies[i].itemNum > 0) {
					var desc = euiScatterEffect.GenerateDesc.Item.Generate(
						currencies[i].itemType, currencies[i].from, null, 
						currencies[i].itemId, currencies[i].itemNum, null, null, 
						null, null, null );
					desc.behaviourType = BulletGenerator.BehaviourType.ItemHispeed;
					scatterEffect.CreateFromUI(desc);
					yield return new WaitForSeconds(TREASURE_OPEN_INTERVAL);
				}
			}
		}
		// Removes the currency entries, so the loop below launches only the other items.
		workList.RemoveAll(ScatterItem.HasGold);
		workList.RemoveAll(ScatterItem.HasGem);

		if (workList.Count > 0) {
			for (int i = 0; i < workList.Count; ++i) {
				workList[i].SetActive(false);
				// Invalid entries are still hidden, but they launch nothing.
				if (!workList[i].IsValid()) { continue; }
				if (workList[i].panelObjct != null) {
					treasureRewardListUI.ScrollItemTo(workList[i].panelObjct, UIWidget.Pivot.Bottom, true);
				}
				var desc = euiScatterEffect.GenerateDesc.Item.Generate(
						workList[i].itemType, workList[i].from, null, 
						workList[i].itemId, workList[i].itemNum, null, null, 
						null, null, null );
				desc.behaviourType = BulletGenerator.BehaviourType.ItemHispeed;
				if (workList[i].IsUnique) {
					desc.SetUnique(workList[i].UniqueItem);
				}
				scatterEffect.CreateFromUI(desc);
				yield return new WaitForSeconds(TREASURE_OPEN_INTERVAL);
			}
		}

		// The scatter wait is capped at 30 seconds of real time, which does not depend on
		// timeScale. The wait for the get animation has no cap.
		var effectStartTime = UnityEngine.Time.realtimeSinceStartup;
		while(ScatterEffect.IsPlaying()) {
			if ( UnityEngine.Time.realtimeSinceStartup - effectStartTime >= 30.0f ) break;
			yield return null;
		}

		while(ScatterEffectItem.IsPlayAnimGet()) {
			yield return null;
		}
	}

	void ScatterTransActiveChangeAction(Transform targetTrans, bool active) {
		targetTrans.SetActive(active);
	}

	/// <summary>
	/// Used as the ScatterItem display toggle. It shows or hides the layout found on the transform,
	/// and does nothing when no layout is found.
	/// </summary>
	void ScatterLayoutDispChangeAction(Transform targetTrans, bool active) {
		euiLayoutBase component = uiUtil.FindComponent<euiLayoutBase>(targetTrans, null);
		if (component == null) { return; }
		if (active == true) { component.Disp(); } else { component.DispOff(); }
	}

	void OnClickQuestTreasureOk(GameObject obj) {
		EndWaitEvent();
	}
	void OnClickQuestTreasureOpen(GameObject obj) {
		EndWaitEvent();
	}

	/// <summary>
	/// Opens the lucky bonus view and waits for its close callback.
	/// </summary>
	IEnumerator DoLuckeyBonus() {
		StartWaitEvent();
		ResultLuckBonus.Open(partyNum, resultData.luckBonusItemList, delegate() {
			EndWaitEvent();
		});
		while( IsWaitEvent() ) {
			yield return null;
		}
	}

	/// <summary>
	/// Clears any leftover wait. Each layout whose Close starts a close animation sets the wait,
	/// which OnAnimEndUIEvent then clears on "close".
	/// </summary>
	IEnumerator DoEndOfResult() {
		EndWaitEvent();
		if (questRewardUI.Close()) {	// 終了メッセージを再生開始できたら、ちゃんと終了や移動まで演出を完了させる
			StartWaitEvent();
		}
		if (treasureRewardUI.Close()) {	// 終了メッセージを再生開始できたら、ちゃんと終了や移動まで演出を完了させる
			StartWaitEvent();
		}
		while(IsWaitEvent()) {
			yield return null;
		}
	}

	/// <summary>
	/// Returns early when the state does not change. Showing opens the quest layout, and hiding
	/// asks the effect bunch to close.
	/// </summary>
	protected override void SetVisible(bool visible) {
		if(m_visible == visible) return;
		m_visible = visible;
		if ( visible ) { // 表示切替対象ではないのでここで表示する
			questRewardUI.SetActive(true);
			questRewardUI.Open();
		}
		else { // 強制終了
			BunchSelfManaged.RequestClose();
		}
	}

	nguiListPanel createMissionTreasureItemList() {
		Vector4 range = new Vector4(0.0f, -165.0f, 476.0f, 318.0f);
		// Builds a vertical list of four columns clipped to the given range.
		return createList("TreasureList", m_transform, range, eNguiListMovement.Vertical, 4);
	}

	/// <summary>
	/// Only vertical lists get a scroll bar. The list draws 50 queues above this scene, and its
	/// collider depth of 50 sets the minimum icon depth of 51.
	/// </summary>
	nguiListPanel createList(string listName, Transform parent, Vector4 range, eNguiListMovement movement, int column = 0) {
		nguiListInfo info = new nguiListInfo();
		info.clipRange = range;
		info.xNum = column;
		info.softness = Vector2.zero;
		info.movement = movement;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.sortByIndex = true;
		info.fitItem = false;
		if ( movement == eNguiListMovement.Vertical ) {
			info.scrollBar = true;
			info.scrollBarScale = 1.0f;
		}

		var listUI = ListUI.Create(listName, parent, info, renderQueue + 50);
		listUI.colliderDepth = 50;
		return listUI;
	}

	/// <summary>
	/// Only the "close" animation end matters. It deactivates the sender and ends the current wait.
	/// </summary>
	void OnAnimEndUIEvent(GameObject sender, string action) {
		if (action == "close") {
			uiUtil.SetActive(sender, false);
			EndWaitEvent();
		}
	}

	/// <summary>
	/// Switches touch on for every icon and for the list itself. It does nothing after
	/// FinalizeScene has cleared the item list.
	/// </summary>
	void TreasureItemListIconTouchEnable() {
		if (treasureRewardListItemList == null) { return; }
		foreach (ListItem item in treasureRewardListItemList) {
			item.SetEnableIconTouch(true);
		}
		treasureRewardListUI.SetTouchEnable(true);
	}

	void TreasureItemListIconTouchDisable() {
		if (treasureRewardListItemList == null) { return; }
		foreach (ListItem item in treasureRewardListItemList) {
			item.SetEnableIconTouch(false);
		}
		treasureRewardListUI.SetTouchEnable(false);
	}


	/// <summary>
	/// One entry in the reward list. treasureBox and treasureBoxUI are set only for boxes whose
	/// layout has loaded, and effectUI only for gold or silver boxes.
	/// </summary>
	class ListItem : IDisposable {
		public GameObject		treasureBox;
		public euiIconItem		itemIcon;
		public infoItem2		info;
		public euiBattleTreasureEffect	effectUI;
		public string openSeId;

		euiBattleResult scene;
		public nguiObject treasureBoxUI;
		/// <summary>
		/// The private constructor forces every entry to hold the scene that owns its loaded
		/// layout.
		/// </summary>
		private ListItem() {}

		public ListItem(euiBattleResult scene) {
			this.scene = scene;
		}

		public void SetEnableIconTouch(bool isEnable) {
			if (itemIcon == null) { return; }
			// Sprite switching on touch is turned off, and the detail popup is drawn 100 queues
			// above the effect bunch.
			itemIcon.dispSetting.touchEnableChangeSprite = false;	// 宝箱獲得リストの時はタッチ有効時に持ってるものを表示してしまうので
			itemIcon.dispSetting.touchEnable = isEnable;
			itemIcon.detailRenderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiEffectBunch>() + 100;
			itemIcon.UpdateIconPanel(false);
		}

		public void PlayIdleEffect() {
			if (effectUI == null) { return; }
			effectUI.PlayIdle();
		}
		public void PlayOpenEffect() {
			if (effectUI == null) { return; }
			effectUI.PlayOpen();
		}
		public void DispOffEffect() {
			if (effectUI == null) { return; }
			effectUI.DispOff();
		}

		/// <summary>
		/// The references are dropped, and then the box layout and the effect are released. The
		/// scene reference is cleared last because the unload goes through the scene.
		/// </summary>
		public void Dispose() {
			itemIcon = null;
			treasureBox = null;
			info = null;

			if (treasureBoxUI != null) {
				scene.UnloadObject(ref treasureBoxUI);
			}
			if (effectUI != null) {
				effectUI.Unload();
				effectUI = null;
			}

			scene = null;
		}
	}


	/// <summary>
	/// Holds the reward data for one party. SetIdentity gives empty, non-null lists and zero
	/// totals.
	/// </summary>
	class MissionResultData {
		public List<infoItem2> questItemList;
		public List<infoItem2> treasureItemList;
		public List<infoItem2> leaderBonusItemList;
		public List<infoItem2> luckBonusItemList;
		public List<string> questLimitOverItemList;
		public List<string> treasureLimitOverItemList;
		public int gold;
		public int exp;
		public int gem;
		public string missionId;
		public string dungeonCaption;
		public MissionResultData() {
			SetIdentity();
		}
		/// <summary>
		/// Keys are read as named. The list casts give null when the stored type does not match.
		/// </summary>
		public MissionResultData(Dictionary<string, object> obj) {
			questItemList					= obj["questItems"] as List<infoItem2>;
			treasureItemList				= obj["treasureItems"] as List<infoItem2>;
			leaderBonusItemList				= obj["leaderItems"] as List<infoItem2>;
			luckBonusItemList				= obj["luckItems"] as List<infoItem2>;
			questLimitOverItemList			= obj["questLimitOverItems"] as List<string>;
			treasureLimitOverItemList		= obj["treasureLimitOverItems"] as List<string>;
			exp								= (int)obj["exp"];
			gold							= (int)obj["gold"];
			gem								= (int)obj["gem"];
			missionId						= obj["missionNameLabelId"] as string;
			dungeonCaption					= obj["dungeonCaptionId"] as string;
		}
		public static MissionResultData Identity {
			get {
				MissionResultData result = new MissionResultData();
				result.SetIdentity();
				return result;
			}
		}
		public void SetIdentity() {
			questItemList = new List<infoItem2>();
			treasureItemList = new List<infoItem2>();
			leaderBonusItemList = new List<infoItem2>();
			luckBonusItemList = new List<infoItem2>();
			questLimitOverItemList = new List<string>();
			treasureLimitOverItemList = new List<string>();
			exp = gold = gem = 0;
			missionId = string.Empty;
			dungeonCaption = string.Empty;
		}
	}

#region LuaEvent
	/// <summary>
	/// Lua polls these queries. Each one stays true until its flag has been set.
	/// </summary>
	public bool IsLevelupWait() {
		return !endLevelupFlow;
	}

	public bool IsQuestRewardGetWait() {
		return !endQuestRewardGetFlow;
	}

	public bool IsTreasureRewardGetWait() {
		return !endTreasureRewardGetFlow;
	}
#endregion

#region WorkFlow
	/// <summary>
	/// Returns false only when no step was ever added.
	/// </summary>
	bool StartFlow() {
		if (firstExecuteFlow == null) {
			return false;
		}
		firstExecuteFlow.Start();
		return true;
	}

	/// <summary>
	/// The steps are linked in the order they are added. Iterator bodies do not run until they are
	/// first advanced, so each step reads the scene state at its own turn. The last step ends the
	/// scene.
	/// </summary>
	void CheckWorkFlow() {
		AddFlow(DoResultStart(), "ResultStart");
		AddFlow(DoWaitJingle(), "WaitJingle");
		AddFlow(DoLevelup(), "Levelup");

		if (HasTreasureFlow()) { // 獲得したアイテムの表示がある
			AddFlow(DoTreasureIn(), "TreasureIn");
			AddFlow(DoTreasureOpen(), "TreasureOpen");
			AddFlow(DoOnClickQuestTreasureOk(), "OnClickQuestTreasureOk");
		} else { // 獲得したアイテムの表示がない
			endTreasureRewardGetFlow = true;
		}
		if (HasLuckyBonusFlow()) { // マルチボーナスが表示される
			AddFlow(DoLuckeyBonus(), "LuckeyBonus");
		}
		AddFlow(DoEndOfResult(), "EndOfResult", delegate() {
			EndScene();
		});
	}

	/// <summary>
	/// Appends the step to the chain. For example, after three adds, first is ResultStart, and
	/// ResultStart links to WaitJingle, which links to Levelup.
	/// </summary>
	void AddFlow(IEnumerator action, string tag, Action onEndAction = null) {
		Flow workAdded = new Flow(this, action);
		workAdded.tag = tag;
		workAdded.onEndAction = onEndAction;
		addedFlowList.Add(workAdded);
		if (firstExecuteFlow == null) {
			firstExecuteFlow = workAdded;
		}
		if (lastAddedFlow != null) {
			lastAddedFlow.next = workAdded;
		}
		lastAddedFlow = workAdded;
	}

	/// <summary>
	/// Disposes every step that was added, whether or not it ran, and calls DoFinalize on each
	/// step's runner.
	/// </summary>
	void FinalizeResultFlow() {
		if (firstExecuteFlow == null) {
			return;
		}
		lastAddedFlow = null;
		foreach (var flow in addedFlowList) {
			flow.Dispose();
		}
		addedFlowList.Clear();
	}

	// 獲得したアイテム
	public bool HasQuestRewardFlow() {
		return false;
	}
	// ドロップで獲得したアイテム
	public bool HasDropRewardFlow() {
		return HasTreasureFlow();
	}
	/// <summary>
	/// False if any of the three lists is null. Otherwise true when there is gold or any quest,
	/// treasure or leader bonus item. Luck bonus items alone do not count.
	/// </summary>
	public bool HasTreasureFlow() {
		if (resultData.questItemList == null) {
			return false;
		}
		if (resultData.treasureItemList == null) {
			return false;
		}
		if (resultData.leaderBonusItemList == null) {
			return false;
		}
		return resultData.gold > 0
			|| resultData.questItemList.Count > 0
			|| resultData.treasureItemList.Count > 0
			|| resultData.leaderBonusItemList.Count > 0
		;
	}
	/// <summary>
	/// Sums the four rarity counts over the quest and treasure items. For example, a single bronze
	/// gives true.
	/// </summary>
	public bool HasTreasureOpenFlow() {
		if (resultData.questItemList == null) {
			return false;
		}
		if (resultData.treasureItemList == null) {
			return false;
		}
		var builder = new TreasureCountInfoBuilder(true);
		builder.addInfoItemList(resultData.questItemList);
		builder.addInfoItemList(resultData.treasureItemList);
		var countInfo = builder.Get();
		int bronze = 0, silver = 0, gold = 0, platinum = 0;
		countInfo.TryGetValue("bronze", out bronze);
		countInfo.TryGetValue("silver", out silver);
		countInfo.TryGetValue("gold", out gold);
		countInfo.TryGetValue("platinum", out platinum);
		return bronze + silver + gold + platinum > 0;
	}
	/// <summary>
	/// With a non-null list, only Multi.Enable decides the result, so an empty list still shows the
	/// bonus step when multi is enabled.
	/// </summary>
	public bool HasLuckyBonusFlow() {
		if (resultData.luckBonusItemList == null) {
			return false;
		}
		return Multi.Enable;
	}
	public bool HasLuckyBonusTreasureOpenFlow() {
		if (resultData.luckBonusItemList == null) {
			return false;
		}
		return resultData.luckBonusItemList.Count > 0;
	}
#endregion // WorkFlow

#region ForceScene
	/// <summary>
	/// A single flag shared by every step, so only one wait can be pending at a time.
	/// </summary>
	bool waitEvent = false;
	Action waitEventEndAction = null;

	bool IsWaitEvent() {
		return waitEvent;
	}

	/// <summary>
	/// Each call replaces any end action that was stored before.
	/// </summary>
	void StartWaitEvent(Action waitEventEndAction_ = null) {
		waitEvent = true;
		waitEventEndAction = waitEventEndAction_;
	}

	/// <summary>
	/// The flag is cleared before the action runs. The action is also cleared before it is invoked,
	/// so a StartWaitEvent made inside the action is not wiped.
	/// </summary>
	void EndWaitEvent() {
		waitEvent = false;
		if (waitEventEndAction != null) {
			var action_ = waitEventEndAction;
			waitEventEndAction = null;
			action_.Invoke();
		}
	}
#endregion // ForceScene

#region class
	/// <summary>
	/// Each step owns its own runner, so disposing one step stops only that step's coroutine.
	/// </summary>
	class Flow : IDisposable {
		public Flow next;
		public string tag;
		public Action onEndAction;
		CoroutineRunner runner;
		IEnumerator action;

		public Flow(euiBattleResult scene, IEnumerator action) {
			this.action = action;
			runner = new CoroutineRunner();
		}
		public void Start() {
			runner.DoExec(DoAction());
		}
		public void Dispose() {
			runner.DoFinalize();
			runner = null;
			next = null;
			action = null;
			onEndAction = null;
			tag = null;
		}
		/// <summary>
		/// Runs the wrapped coroutine to its end, starts the next step and only then runs the end
		/// action. On the last step, this means EndScene runs after the chain is done.
		/// </summary>
		IEnumerator DoAction() {
			yield return runner.DoExec(action);
			if (next != null) {
				next.Start();
			}
			if (onEndAction != null) {
				var workCallBack = onEndAction;		// Disposeで実行が中断されないために保持
				onEndAction = null;	// Dispose時にも実行しないように
				workCallBack();
			}
			// Each step disposes itself once it ends, which clears next. FinalizeResultFlow disposes
			// every added step from its own list, and a second Dispose does nothing harmful.
			Dispose();
		}
	}
#endregion
}
