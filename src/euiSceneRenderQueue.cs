/*
 * Lazily builds one static table that gives each scene type its default render queue, which
 * callers such as euiMoveIcon read through GetDefault. Values rise in steps of 100 from 1100 to
 * 2700, then restart at After3D_Bottom and climb to 18900, so ToLayer puts the second band on the
 * after-3D layer. A higher value is drawn later, over lower ones, and types that share a value
 * share a slot. Every read calls Init first, and ResetableUtil drops the table at scene start and
 * end so the next read rebuilds it.
 */
using UnityEngine;
using System.Collections.Generic;

public static class euiSceneRenderQueue
{
	/// <summary>
	/// Reads go through Init because this value is only assigned while the table is built.
	/// </summary>
	static public int titleFadeRQ {
		get
		{
			Init();
			return m_titleFadeRQ;
		}
	}
	
	/// <summary>
	/// Null until first use and again after a reset; Init treats null as the signal to rebuild.
	/// </summary>
	static private Dictionary<System.Type, int> m_dict = null;

	/// <summary>
	/// A queue slot that no type is mapped to; it stays 0 until Init has run once.
	/// </summary>
	static private int m_titleFadeRQ = 0;
	
	static public void Init()
	{
		// Dictionary.Add throws on a duplicate key, so each type may appear only once below.
		// Because m_dict is assigned before the Adds, an exception here would leave a partly
		// filled table that later calls keep, and types after the duplicate would fall back to
		// Bottom.
		if( m_dict == null ){
			m_dict = new Dictionary<System.Type, int>();
		
			int start = 0;

			start = euiRenderQueue.Bottom; // 1000

			// The first 100 above Bottom gets no type, so the lowest scene sits at 1100 and an
			// unmapped type's 1000 stays under all of them.
			start += 100; // 1100
			{
				// euiMapObjMng is alone in the lowest slot, under every other entry.
				m_dict.Add( typeof( euiMapObjMng ), start );
				start += 100; // 1200
				m_dict.Add( typeof( euiMapScaleBar ), start );
				m_dict.Add( typeof( euiObjInfo ), start );
				m_dict.Add( typeof( euiTopPreLocation ), start );
				start += 100; // 1300
				m_dict.Add( typeof( euiTopCamera ), start );
				m_dict.Add( typeof( euiNavFieldMission ), start );
				// BaseMng sits among the scene types; the key is any System.Type, and only
				// GetDefault<T> limits T to euiScene.
				m_dict.Add( typeof( BaseMng ), start );
				start += 100; // 1400
				m_dict.Add( typeof( euiQuest ), start );
				m_dict.Add( typeof( euiPartyTopBack3D ), start );
				start += 100; // 1500
				m_dict.Add( typeof( euiQuestChapterList ), start );
				m_dict.Add( typeof( euiQuestStoryList ), start );
				m_dict.Add( typeof( euiQuestSubTopList ), start );
				m_dict.Add( typeof( euiQuestSubList ), start );
				m_dict.Add( typeof( euiQuestEventTopList ), start );
				m_dict.Add( typeof( euiQuestEventList ), start );
				start += 100; // 1600
				m_dict.Add( typeof( euiFriend ), start );
				m_dict.Add( typeof( euiItem ), start );
				start += 100; // 1700
				m_dict.Add( typeof( euiDungeonList ), start );
				m_dict.Add( typeof( euiDungeonDetail ), start );
				m_dict.Add( typeof( euiDungeonRoomDetail ), start );
				m_dict.Add( typeof( euiDungeonFriend ), start );
				m_dict.Add( typeof( euiDungeonParty ), start );
				m_dict.Add( typeof( euiFriendList ), start );
				start += 100; // 1800
				m_dict.Add( typeof( euiMapGuide ), start );
				m_dict.Add( typeof( euiDungeonItemSelect ), start );
				m_dict.Add( typeof( euiDungeonStarting ), start );
				m_dict.Add( typeof( euiDungeonDetailList ), start );
				m_dict.Add( typeof( euiDungeonRoomDetailList ), start );
				m_dict.Add( typeof( euiFriendPopup ), start );
				start += 100; // 1900
				m_dict.Add( typeof( euiDungeon ), start );
				start += 100; // 2000
				m_dict.Add( typeof( euiItemIconList ), start );
				m_dict.Add( typeof( euiSkillIconList ), start );
				m_dict.Add( typeof( euiEquipIconList ), start );
				m_dict.Add( typeof( euiDungeonItem ), start );
				start += 100; // 2100
				m_dict.Add( typeof( euiBaseMenu ), start );
				m_dict.Add( typeof( euiBase ), start );
				m_dict.Add( typeof( euiEquipmentBuildup ), start );
				m_dict.Add( typeof( euiEquipmentEvolution ), start );
				m_dict.Add( typeof( euiEquipmentBreak ), start );
				m_dict.Add( typeof( euiSkillBuildup ), start );
				m_dict.Add( typeof( euiItemSell ), start );
				m_dict.Add( typeof( euiTradePoint ), start );
				m_dict.Add( typeof( euiGacya ), start );
				start += 100; // 2200
				m_dict.Add( typeof( euiDungeonItemTake ), start );
				m_dict.Add( typeof( euiGacyaTop ), start );
				start += 100; // 2300
				m_dict.Add( typeof( euiMemberView ), start );
				m_dict.Add( typeof( euiBaseListItemShort ), start );
				m_dict.Add( typeof( euiDungeonUseItem ), start );
				m_dict.Add( typeof( euiDungeonReturn ), start );
				start += 100; // 2400
				m_dict.Add( typeof( euiBaseConfirmPopup ), start );
				m_dict.Add( typeof( euiEquipmentBuildupPopup ), start );
				m_dict.Add( typeof( euiSkillBuildupPopup ), start );
				m_dict.Add( typeof( euiGacyaFeature ), start );
				m_dict.Add( typeof( euiBook ), start );
				start += 100; // 2500
				m_dict.Add( typeof( euiEquipmentEvolutionPopup ), start );
				m_dict.Add( typeof( euiGacyaDetailInfo ), start );
				start += 100; // 2600
				m_dict.Add( typeof( euiBattleWindowBack ), start );
				m_dict.Add( typeof( euiCharaMakeBack ), start );
				start += 100; // 2700
				m_dict.Add( typeof( euiCharaMakeAvatarBack ), start );
				// 2700 is the highest value in the lower band; nothing is mapped between it and
				// 15000.
				m_dict.Add( typeof( euiLvUp ), start );
				// Jumps straight to After3D_Bottom so the types below land on layerUIAfter3D;
				// 15000 is the first value ToLayer sends there.
				start = euiRenderQueue.After3D_Bottom; // 15000
				m_dict.Add( typeof( euiBattleEnemyStatus ), start );
				start += 100; // 15100
				m_dict.Add( typeof( euiBattleWindowClip ), start );
				m_dict.Add( typeof( euiBattleEffect ), start );
				m_dict.Add( typeof( euiGacyaResultEffect ), start );
				m_dict.Add( typeof( euiGacyaTouchNext ), start );
				m_dict.Add( typeof( euiGacyaSkip ), start );
				start += 100; // 15200
				m_dict.Add( typeof( euiBattleWindow ), start );
				m_dict.Add( typeof( euiPartyTop ), start );
				m_dict.Add( typeof( euiGacyaResult ), start );
				m_dict.Add( typeof( euiGacyaResultMultiple ), start );
				start += 100; // 15300
				m_dict.Add( typeof( euiBattleResult ), start );
				m_dict.Add( typeof( euiPartyTopFade ), start );
				m_dict.Add( typeof( euiFriendPointGetPopup ), start );
				m_dict.Add( typeof( euiGacyaResultBonus ), start );
				m_dict.Add( typeof( euiClassChange ), start );
				start += 100; // 15400
				m_dict.Add( typeof( euiBattleWindowChara ), start );
				m_dict.Add( typeof( euiClassChangeList ), start );
				start += 100; // 15500
				m_dict.Add( typeof( euiBattleWindowFront ), start );
				m_dict.Add( typeof( euiBattleItem ), start );
				m_dict.Add( typeof( euiBattleSwitch ), start );
				m_dict.Add( typeof( euiGacyaPopup ), start );
				m_dict.Add( typeof( euiClassChangeEffect ), start );
				start += 100; // 15600
				m_dict.Add( typeof( euiBattleResultTarget ), start );
				m_dict.Add( typeof( euiBattlePauseMenu ), start );
				m_dict.Add( typeof( euiBattleGameOver ), start );
				m_dict.Add( typeof( euiBattleResultFriend ), start );
				m_dict.Add( typeof( euiBattleResultLuckBonus ), start );
				m_dict.Add( typeof( euiMemberViewCharaInfo ), start );
				m_dict.Add( typeof( euiMapObjGradeUp ), start );
				start += 100; // 15700
				m_dict.Add( typeof( euiBattleCookInfoWindow ), start );
				start += 100; // 15800
				m_dict.Add( typeof( euiBattleGiveup ), start );
				m_dict.Add( typeof( euiCharaMake ), start );
				start += 100; // 15900
				m_dict.Add( typeof( euiPartyEquipAvaterMode ), start );
				// A step of 200 leaves 16000 with no type.
				start += 200; // 16100
				m_dict.Add( typeof( euiMultiTop ), start );
				m_dict.Add( typeof( euiMultiLobby ), start );
				start += 100; // 16200
				m_dict.Add( typeof( euiMultiPlay ), start );
				m_dict.Add( typeof( euiMultiStampSetting ), start );
				m_dict.Add( typeof( euiMultiFoodResetting ), start );
				start += 100; // 16300
				m_dict.Add( typeof( euiMultiSetting ), start );
				start += 100; // 16400
				m_dict.Add( typeof( euiTopStatus ), start );
				m_dict.Add( typeof( euiTopStamina ), start );
				m_dict.Add( typeof( euiTopMenu ), start );
				start += 100; // 16500
				m_dict.Add( typeof( euiTopInfomationMsg ), start );
				m_dict.Add( typeof( euiDungeonLimitOver ), start );
				m_dict.Add( typeof( euiGacyaRatioList ), start );
				m_dict.Add( typeof( euiGacyaConfirm ), start );
				start += 100; // 16600
				m_dict.Add( typeof( euiBattleSkillDetailPopup ), start );
				m_dict.Add( typeof( euiEquipmentBreakPopup ), start );
				m_dict.Add( typeof( euiItemSellPopup ), start );
				m_dict.Add( typeof( euiTradePointPopup ), start );
				m_dict.Add( typeof( euiMenu ), start );
				start += 100; // 16700
				m_dict.Add( typeof( euiAchievement ), start );
				m_dict.Add( typeof( euiPlayerInfo ), start );
				m_dict.Add( typeof( euiItemSort ), start );
				m_dict.Add( typeof( euiPresent ), start );
				m_dict.Add( typeof( euiLoginBonus ), start );
				m_dict.Add( typeof( euiMapObjGradeUpPopup ), start );
				start += 100; // 16800
				m_dict.Add( typeof( euiPresentList ), start );
				m_dict.Add( typeof( euiPresentHistoryList ), start );
				start += 100; // 16900
				m_dict.Add( typeof( euiPresentConfirm ), start );
				m_dict.Add( typeof( euiPresentConfirmBunch ), start );
				start += 100; // 17000
				m_dict.Add( typeof( euiItemDetail ), start );
				m_dict.Add( typeof( euiEquipDetail ), start );
				m_dict.Add( typeof( euiTopKirakiraFindItem ), start );
				start += 100; // 17100
				m_dict.Add( typeof( euiSkillDetail ), start );
				start += 100; // 17200
				m_dict.Add( typeof( euiGemShop ), start );
				start += 100; // 17300
				m_dict.Add( typeof( euiRankUp ), start );
				m_dict.Add( typeof( euiRankUpUnlock ), start );
				m_dict.Add( typeof( euiPresentConfirmList ), start );
				m_dict.Add( typeof( euiFoundMark ), start );
				start += 100; // 17400
				m_dict.Add( typeof( euiMsg ), start );
				start += 100; // 17500
				// Two steps in a row leave 17500 with no type.
				start += 100; // 17600
				m_dict.Add( typeof( euiEffectBunch ), start );
				m_dict.Add( typeof( euiScatterEffectItem ), start );
				start += 100; // 17700
				m_dict.Add( typeof( euiScatterEffect ), start );
				m_dict.Add( typeof( euiTutorial ), start );
				m_dict.Add( typeof( euiTutorialFinger ), start );
				m_dict.Add( typeof( euiTutorialArrow ), start );
				m_dict.Add( typeof( euiTutorialEarth ), start );
				m_dict.Add( typeof( euiBattleResultFirstContact ), start );
				start += 100; // 17800
				m_dict.Add( typeof( euiTitleSky ), start );
				start += 100; // 17900
				m_dict.Add( typeof( euiTitleBG ), start );
				start += 100; // 18000
				m_dict.Add( typeof( euiTitleTop ), start );
				m_dict.Add( typeof( euiTitleTopFirst ), start );
				m_dict.Add( typeof( euiTitleCaution ), start );
				m_dict.Add( typeof( euiTitleProgress ), start );
				m_dict.Add( typeof( euiTitleConfirmDownload ), start );
				m_dict.Add( typeof( euiTitleLegal ), start );
				m_dict.Add( typeof( euiTitleConfirmRestore ), start );
				m_dict.Add( typeof( euiTitleConnectError ), start );
				m_dict.Add( typeof( euiTitleLoginFailed ), start );
				m_dict.Add( typeof( euiTitleDownloading ), start );
				m_dict.Add( typeof( euiCommonDownload ), start );
				start += 100; // 18100
				m_dict.Add( typeof( euiTitleDataError ), start );
				start += 100; // 18200
				m_dict.Add( typeof( euiNotice ), start );
				start += 100; // 18300
				m_dict.Add( typeof( euiNoticeList ), start );
				start += 100; // 18400
				m_dict.Add( typeof( euiNoticeDetail ), start );
				start += 100; // 18500
				// The 18500 slot is given to no type and is exposed only as titleFadeRQ, above
				// euiNoticeDetail at 18400 and below euiFullScreenWebView at 18600.
				m_titleFadeRQ = start;
				start += 100; // 18600
				m_dict.Add( typeof( euiFullScreenWebView ), start );
				start += 100; // 18700
				m_dict.Add( typeof( euiDialogLabel ), start );
				start += 100; // 18800
				m_dict.Add( typeof( euiDialog ), start );
				m_dict.Add( typeof( euiMaintenanceDialog ), start );
				start += 100; // 18900
				// 18900 is the highest value in the table, so these types draw over every other
				// mapped type; After3D_Top at 20000 is not reached.
				m_dict.Add( typeof( euiLoadingView ), start );
				m_dict.Add( typeof( euiKeyboard ), start );
			}
		}
	}
	
	static public int GetDefault<T>() where T : euiScene
	{
		// Same lookup, keyed by the type argument.
		return GetDefault( typeof( T ) ); 
	}
	
	static public int GetDefault( System.Type type )
	{
		Init();
		// Lookup is by exact type, so unmapped types, including subclasses of a mapped type, get
		// Bottom (1000), below every mapped entry; SetRenderQueueUnder<T> in euiMoveIcon then
		// gives 999.
		return m_dict.ContainsKey( type ) ? m_dict[ type ] : euiRenderQueue.Bottom;
	}
	
	/// <summary>
	/// Hooks into Resetable so the table does not outlive a scene; the next GetDefault or
	/// titleFadeRQ read rebuilds it with the same values.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public ResetableUtil(){}
		
		public override void OnStartScene_Impl()
		{
			// Only drops the reference, so the next read rebuilds from scratch.
			m_dict = null;
		}
		
		public override void OnEndScene_Impl()
		{
			if( m_dict != null ){
				// Empties the old entries before dropping the reference.
				m_dict.Clear();
			}
			m_dict = null;
		}
	}
}
