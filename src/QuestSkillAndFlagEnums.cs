/*
 * Declares shared enums, integer-constant structs and two delegates used across quests, battle
 * skills, status changes, stored flags, UI and map objects. The types hold no logic, so their
 * numeric values are the contract. Several enums pin explicit numbers, chain a value from an
 * earlier member, or end with a Num or NUM member equal to the count of the members before it.
 * Alias members reuse an existing value, so a switch cannot list both an alias and its target. The
 * [Flags] enums give each member its own bit so that values combine with |, while the const-holder
 * structs expose plain int values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using UnityEngine;

/// <summary>
/// Each member is its own bit, so one value can carry several at once; for example, FACILITY |
/// EVENT001 is 0x05.
/// </summary>
[Flags]
public enum eOBJ_FLAG {
	NONE = 0x00,
	FACILITY = 0x01,
	CHANGE = 0x02,
	EVENT001 = 0x04,
	EVENT002 = 0x08
}

public enum eQUEST_CATEGORY {
	SCENARIO,
	SUB,
	EVENT,
	MULTI_BASIC,
	MULTI_EVENT,
	KILL,

	/// <summary>
	/// Aliases: STORY equals SCENARIO (0) and SIDE equals SUB (1), so a stored 0 or 1 cannot tell
	/// the paired names apart.
	/// </summary>
	STORY = SCENARIO,
	SIDE = SUB
}

public struct ApplyTerrainDesc {
	public Mesh mesh;
	public RawData rawData;
	public float terrainWidth;
	public float terrainDepth;
	public float terrainMaxHeight;
}

public enum eUnlock {
	MonsterGenerator = 0,
	GasaTree,
	GasaGrass,
	KiraItem,
	KiraBuild,
	/// <summary>
	/// MAX is 5, the count of unlock kinds from 0 to 4; MIN equals MonsterGenerator at 0.
	/// </summary>
	MAX,
	MIN = 0
}

public enum eSKILL_KIND {
	physics = 0,
	magic,
	heal,
	support,
	healItem,
	supportItem,
	breath,
	dance,
	etcSkill1,
	fixDamage,

	/// <summary>
	/// attack shares physics's value 0.
	/// </summary>
	attack = physics
}

public enum eSKILL_RANGE {
	myself = 0,
	friend,
	allFriend,
	randFriend,
	enemy,
	allEnemy,
	randEnemy,
	all,
	randAll,
	afterMyself,
	afterAllFriend,
	afterAllEnemy
}

/// <summary>
/// Every member carries an explicit number from 0 to 53, so each name keeps its number even if
/// members are reordered in the source.
/// </summary>
public enum eSKILL_CONTENT {
	none = 0,
	revise = 1,
	hitRate = 2,
	hp = 3,
	mp = 4,
	str = 5,
	guard = 6,
	speed = 7,
	dex = 8,
	attackMag = 9,
	healMag = 10,
	critical = 11,
	death = 12,
	poison = 13,
	poisonSP = 14,
	sleep = 15,
	paralyze = 16,
	same1 = 17,
	same2 = 18,
	same3 = 19,
	same4 = 20,
	same5 = 21,
	same6 = 22,
	same7 = 23,
	same8 = 24,
	same9 = 25,
	same10 = 26,
	same11 = 27,
	same12 = 28,
	same13 = 29,
	same14 = 30,
	same15 = 31,
	same16 = 32,
	same17 = 33,
	same18 = 34,
	same19 = 35,
	same20 = 36,
	maxHp = 37,
	maxMp = 38,
	status = 39,
	tgStatus = 40,
	tgStatusU = 41,
	tgStatusD = 42,
	delStatus0 = 43,
	delStatus1 = 44,
	delStatus2 = 45,
	delStatus3 = 46,
	delStatus4 = 47,
	actValue = 48,
	maxHpRate = 49,
	Resurrect = 50,
	ChargedTime = 51,
	actValueSum = 52,
	PLUS_SENYOU = 53
}

public enum eSTATUS_CHANGE_KIND {
	/// <summary>
	/// Numbering starts at 40 and runs one by one to NOUSE at 60. TOL_START (61) and TOL_END (100)
	/// mark the ends of a range with no named members in between, and eSTATUS_PARAM_NUM sits one
	/// past it at 101.
	/// </summary>
	DISABLE_ACTION = 40,
	DISABLE_SKILL = 41,
	DISABLE_MGC = 42,
	DISABLE_BREATH = 43,
	DISABLE_DANCE = 44,
	HP_DAMAGE = 45,
	SLEEP = 46,
	DEATH = 47,
	CONFUSION = 48,
	GUTS = 49,
	STATUS_CHANGE = 50,
	ALL_COVER = 51,
	CRITICAL_GUARD = 52,
	COVER = 53,
	USEITEM_POW = 54,
	ATK_COUNT = 55,
	EFFECTIVE = 56,
	TargetRate = 57,
	Counter = 58,
	PARRY = 59,
	NOUSE = 60,
	TOL_START = 61,
	TOL_END = 100,
	eSTATUS_PARAM_NUM = 101
}

public enum ePassiveContent {
	StatusContent = 100,
	AtkUpDefDown = 101,
	DefUpAtkDown = 102,
	AddTriggerSkill = 103
}

public enum ePosType {
	ForSmall = 0,
	ForMiddle = 1,
	ForLarge = 2,
	ForLLarge = 3,
	ForManyLarge = 4,
	ForLargeInTrio = 5,
	/// <summary>
	/// Num is 6, the count of position types; length aliases Num, and eRight aliases ForSmall at 0.
	/// </summary>
	Num = 6,

	eRight = ForSmall,
	length = Num
}

public enum eStatusChangeTiming {
	None = 0,
	AfterAction,
	Just,
	Dead,
	Dying,
	EndBattle,
	UseItem,
	AtkCount,
	UseSkill,
	Allway,
	UseHealSkill,
	TargetMe,
	TargetFriend,
	BeforeAction,
	CantSkill,
	BeforeAI,
	Stop,
	/// <summary>
	/// Num is 17, one past Stop (16), and Max_Num has the same value.
	/// </summary>
	Num,

	Max_Num = Num
}

/// <summary>
/// Callback type that receives a single CommData argument.
/// </summary>
public delegate void CBCommData(CommData data);

public enum eCOMMTYPE {
	NONE = 0,
	LOBBY,
	API,
	MULTI
}

public enum eParamEnc {
	Encode,
	MultiEncode,
	None
}

public enum ROUTE_TYPE {
	KOUBOU = 0,
	BLOWNIE,
	SHOPKEEPER
}

public enum eACHIEVEMENT_PROGRESS {
	DISABLE = 0,
	DISP,
	RECEIVE,
	COMPLETE,

	NONE = DISABLE
}

public enum eACT_TYPE {
	IDLE = 0,
	MOVE
}

public enum eAVATARDEFAULT_SCENE {
	CHARA_MAKE = 0,
	DEBUG,
	INIT,
	SUPPORT
}

public enum eBattleMode {
	Walk = 0,
	Battle,

	Num
}

public enum eBattleStatus {
	None = 0,
	Battle
}

public enum eCLEAR_CONDITION {
	CLEAR_QUEST = 0,
	BUILDUP_WEAPON,
	BUILDUP_PROTECTOR,
	BUILDUP_SKILL,
	GET_GOLD,
	GET_TREASURE_BOX_SILVER,
	GET_TREASURE_BOX_GOLD
}

public enum eDISP_CONDITION {
	DISABLE = 0,
	NONE,
	COMP,
	RANK,
	DISCOVERY
}

/// <summary>
/// 通常攻撃の種類
/// <para>通常：モンスターの種類による通常攻撃</para>
/// <para>全体：通常攻撃全体（攻撃対象がPT：PT全体、攻撃対象がモンスター：モンスター扇攻撃）</para>
/// </summary>
public enum eDefaultAttackKind {
	Normal, //通常
	All //全体
}

public enum eENEMY_APPEAR_TYPE {
	Dash = 0, //クエスト
	Jump, // クエスト
	DashAndJump, // クエスト
	Idle, // クエスト
	Disp_Dash, // とりま総合
	Disp_Jump, // とりま総合
	Disp_DashAndJump, // とりま総合
	Disp_Idle, // とりま総合
	Sea_Dash,
	Sea_Jump
}

public struct eEQUIP_NOTICE {
	/// <summary>
	/// Plain int constants rather than an enum, so they compare directly with int fields without a
	/// cast.
	/// </summary>
	public const int NONE = 0x0;
	public const int NEW = 0x1;
}

public enum eEXTENSION_STATE {
	NONE = 0,
	DEAD
}

public enum eFLAGID {
	TUTORIAL = 0, // 初期チュートリアル
	TUTORIAL_GACYA, // ガチャチュートリアル
	BUY_GEM, // ジェム購入
	CONFIG_GOOGLEPLAY, // GooglePlay通知
	CONFIG_PUSH_STAMINA, // スタミナ通知
	CONFIG_PUSH_PRODUCT, // スタジオ通知
	CONFIG_PUSH_EVENT, // 祭り通知
	CONFIG_PUSH_KIRAKIRA, // キラキラ通知

	/// <summary>
	/// TOP_HOME is 10 and TOP_EARTH jumps to 12, leaving 11 unnamed; the members after it count up
	/// from 12, so TOP_KIRAKIRA is 18.
	/// </summary>
	TOP_HOME = 10,
	TOP_EARTH = 12,
	TOP_QUEST,
	TOP_TOOLS,
	TOP_RABBIT,
	TOP_MULTI,
	TOP_GACYA,
	TOP_KIRAKIRA,

	HOME_LOGINBONUS = 20,
	HOME_NOTIFICATION,
	HOME_PRESENT,
	HOME_BANNER,

	RABBIT_GROWTREE = 30, // 生長の樹
	SELL_TOOL, // 道具販売
	DISTRIBUTE_KIRAKIRA, // キラ振り分け

	MISSION_MENU = 40, // トップメニュー

	// PT集め周辺
	PT_EVENT_TUTORIAL_START = 41,
	/// <summary>
	/// PT_EVENT_TUTORIAL_START (41) through PT_EVENT_INVITE (47) follow ePT_EVENT_NAME in order, so
	/// tutorial_start (0) pairs with 41 and invite (6) pairs with 47.
	/// </summary>
	PT_EVENT_TUTORIAL_END = 42,
	PT_EVENT_LEVEL05 = 43,
	PT_EVENT_LEVEL10 = 44,
	PT_EVENT_LEVEL15 = 45,
	PT_EVENT_LEVEL20 = 46,
	PT_EVENT_INVITE = 47,

	/// <summary>
	/// Each sort-scene id is 7 above the one before it, giving 50, 57, 64 and so on up to
	/// SORTSCENE_MISSION_FOOD at 239, with the six values after each one left unnamed. Inserting or
	/// removing a member in this chain shifts every later value, including the tutorial ids derived
	/// from it below.
	/// </summary>
	SORTSCENE_HOME_EQUIP_WEAPON = 50, // 装備:武器
	SORTSCENE_HOME_EQUIP_PROTECTOR = SORTSCENE_HOME_EQUIP_WEAPON + 7, // 装備:プロテクター
	SORTSCENE_TOOL_WEAPON = SORTSCENE_HOME_EQUIP_PROTECTOR + 7, // 道具:基本武器（スキル）
	SORTSCENE_TOOL_PROTECTOR = SORTSCENE_TOOL_WEAPON + 7, // 道具:基本プロテクター（スキル）
	SORTSCENE_TOOL_SKILL = SORTSCENE_TOOL_PROTECTOR + 7, // 道具:基本スキル
	SORTSCENE_TOOL_TOOL = SORTSCENE_TOOL_SKILL + 7, // 道具:基本サポートアイテム

	SORTSCENE_BUILDUP_WEAPON_BASE = SORTSCENE_TOOL_TOOL + 7, // 合成:強化（武器）
	SORTSCENE_BUILDUP_WEAPON_MATERIAL = SORTSCENE_BUILDUP_WEAPON_BASE + 7, // 合成:強化素材（武器）
	SORTSCENE_BUILDUP_PROTECTOR_BASE = SORTSCENE_BUILDUP_WEAPON_MATERIAL + 7, // 合成:強化（プロテクター）
	SORTSCENE_BUILDUP_PROTECTOR_MATERIAL = SORTSCENE_BUILDUP_PROTECTOR_BASE + 7, // 合成:強化素材（プロテクター）
	SORTSCENE_BREAKUP_WEAPON = SORTSCENE_BUILDUP_PROTECTOR_MATERIAL + 7, // 合成:分解（武器）
	SORTSCENE_BREAKUP_PROTECTOR = SORTSCENE_BREAKUP_WEAPON + 7, // 合成:分解（プロテクター）

	SORTSCENE_SKILL_BASE_WEAPON = SORTSCENE_BREAKUP_PROTECTOR + 7, // スキルセット:メインスキル（武器）
	SORTSCENE_SKILL_BASE_PROTECTOR = SORTSCENE_SKILL_BASE_WEAPON + 7, // スキルセット:メインスキル（プロテクター）
	SORTSCENE_SKILL_BASE_SKILL = SORTSCENE_SKILL_BASE_PROTECTOR + 7, // スキルセット:メインスキル（スキル）
	SORTSCENE_SKILL_SET = SORTSCENE_SKILL_BASE_SKILL + 7, // スキルセット:ラックセットアイテム
	SORTSCENE_SKILL_SET_WEAPON = SORTSCENE_SKILL_SET + 7, // スキルセット:装備スキル
	SORTSCENE_SKILL_MATERIAL = SORTSCENE_SKILL_SET_WEAPON + 7, // スキルセット:吸収素材

	SORTSCENE_EVOLVE_BASE_WEAPON = SORTSCENE_SKILL_MATERIAL + 7, // 進化:強化（武器）
	SORTSCENE_EVOLVE_BASE_PROTECTOR = SORTSCENE_EVOLVE_BASE_WEAPON + 7, // 進化:強化（プロテクター）
	SORTSCENE_EVOLVE_MATERIAL_WEAPON = SORTSCENE_EVOLVE_BASE_PROTECTOR + 7, // 進化:素材（武器）
	SORTSCENE_EVOLVE_MATERIAL_PROTECTOR = SORTSCENE_EVOLVE_MATERIAL_WEAPON + 7, // 進化:素材（プロテクター）

	SORTSCENE_SELL_WEAPON = SORTSCENE_EVOLVE_MATERIAL_PROTECTOR + 7, // 出品:武器
	SORTSCENE_SELL_PROTECTOR = SORTSCENE_SELL_WEAPON + 7, // 出品:プロテクター
	SORTSCENE_SELL_SKILL = SORTSCENE_SELL_PROTECTOR + 7, // 出品:スキル
	SORTSCENE_SELL_TOOL = SORTSCENE_SELL_SKILL + 7, // 出品:道具

	SORTSCENE_MISSION_TOOL = SORTSCENE_SELL_TOOL + 7, // 作戦:道具（基本スキル・基本サポートアイテム）
	SORTSCENE_MISSION_FOOD = SORTSCENE_MISSION_TOOL + 7, // 作戦:食材（食材）
	/// <summary>
	/// Derived from SORTSCENE_MISSION_FOOD: 239 + 104 = 343, so TUT_ItemBuild_001 is 344 and the
	/// members after it run from 345 to 348.
	/// </summary>
	TUT_WeaponBuild_001 = SORTSCENE_MISSION_FOOD + 104,
	TUT_ItemBuild_001 = SORTSCENE_MISSION_FOOD + 105,
	HELP_DEF_MISSION,
	HALT_CARD_REFLESH,
	SPED_TEXT_SKIP,
	CATMERCENARY,

	/// <summary>
	/// Aliases: FlagInformation0 is 50, FlagTutorialGacha is 1 and OPEN_KIRAKIRA is 18.
	/// </summary>
	FlagInformation0 = SORTSCENE_HOME_EQUIP_WEAPON,
	FlagTutorialGacha = TUTORIAL_GACYA,
	OPEN_KIRAKIRA = TOP_KIRAKIRA
}

public enum eMAP_FIND {
	/// <summary>
	/// One value set covers several groups of state: 0 to 3 for life, 4 to 6 for discovery, 7 to 10
	/// for range, 11 to 14 for fruit and 15 to 17 for treasure. The groups share one numbering, so
	/// their values never collide.
	/// </summary>
	NONE = 0,
	BORN = 1,
	ALIVE = 2,
	DIE = 3,

	DISCOVERY_NONE = 4,
	DISCOVERY_EFFECT = 5,
	DISCOVERY_FINALIZE = 6,

	RANGE_OUT = 7,
	RANGE_IN = 8,
	RANGE_ACTION = 9,
	RANGE_WAIT = 10,

	FRUIT_NONE = 11,
	FRUIT_READY = 12,
	FRUIT_WAITDEAD = 13,
	FRUIT_WAITOUTRANGE = 14,

	TRESURE_NONE = 15,
	TRESURE_READY = 16,
	TRESURE_WAITDEAD = 17
}

public enum ePT_EVENT_NAME {
	tutorial_start = 0, // イベント開始
	tutorial_finish, // イベント終了
	level05, // レベル5達成
	level10, // レベル10達成
	level15, // レベル15達成
	level20, // レベル20達成
	invite, // フレンド招待成功
	/// <summary>
	/// NUM is 7, the count of party events.
	/// </summary>
	NUM
}

public struct eMISSION_NOTICE {
	public const int NONE = 0;
	public const int NEW = 1;
	public const int CLEAR = 2;
}

public struct eMISSION_TARGET {
	public const int NONE = 0x0;
	public const int ACHIEVE = 0x1;
	public const int COMPLETE = 0x2;
}

public enum eWORKID {
	TUTORIAL = 0,
	CONFIG_VOLUME_BGM,
	CONFIG_VOLUME_SE,
	CONFIG_GRAPHICS_LEVEL,
	/// <summary>
	/// Unlike in eFLAGID, the 28 sort-scene ids here are consecutive, running from 4 to 31 with no
	/// gaps.
	/// </summary>
	SORTSCENE_HOME_EQUIP_WEAPON,
	SORTSCENE_HOME_EQUIP_PROTECTOR,
	SORTSCENE_TOOL_WEAPON,
	SORTSCENE_TOOL_PROTECTOR,
	SORTSCENE_TOOL_SKILL,
	SORTSCENE_TOOL_TOOL,

	SORTSCENE_BUILDUP_WEAPON_BASE,
	SORTSCENE_BUILDUP_WEAPON_MATERIAL,
	SORTSCENE_BUILDUP_PROTECTOR_BASE,
	SORTSCENE_BUILDUP_PROTECTOR_MATERIAL,
	SORTSCENE_BREAKUP_WEAPON,
	SORTSCENE_BREAKUP_PROTECTOR,

	SORTSCENE_SKILL_BASE_WEAPON,
	SORTSCENE_SKILL_BASE_PROTECTOR,
	SORTSCENE_SKILL_BASE_SKILL,
	SORTSCENE_SKILL_SET,
	SORTSCENE_SKILL_SET_WEAPON,
	SORTSCENE_SKILL_MATERIAL,

	SORTSCENE_EVOLVE_BASE_WEAPON,
	SORTSCENE_EVOLVE_BASE_PROTECTOR,
	SORTSCENE_EVOLVE_MATERIAL_WEAPON,
	SORTSCENE_EVOLVE_MATERIAL_PROTECTOR,

	SORTSCENE_SELL_WEAPON,
	SORTSCENE_SELL_PROTECTOR,
	SORTSCENE_SELL_SKILL,
	SORTSCENE_SELL_TOOL,

	SORTSCENE_MISSION_TOOL,
	SORTSCENE_MISSION_FOOD,

	/// <summary>
	/// UserInfoSort0 is 4, and the USERSET aliases equal the matching CONFIG members 3, 1 and 2.
	/// </summary>
	UserInfoSort0 = SORTSCENE_HOME_EQUIP_WEAPON,
	USERSET_GRAPHICLEVEL = CONFIG_GRAPHICS_LEVEL,
	USERSET_SOUND_BGM = CONFIG_VOLUME_BGM,
	USERSET_SOUND_SE = CONFIG_VOLUME_SE,
}

/// <summary>
/// RECEIVE and ACHIEVE are separate bits, so the value is 3 when both apply.
/// </summary>
[Flags]
public enum eQUEST_NOTICE {
	NONE = 0,
	RECEIVE = 1,
	ACHIEVE = 2
}

public enum eQUEST_DISP {
	NONE = 0, // 非表示
	UNCONDITIONAL, // 無条件で表示
	MOVED_OBJECT, // 移動した障害物による解放
	QUEST_ACHIEVE, // チャレンジ
	QUEST_COMPLETE, // クリア
	RANK // ランクチェック
}

public enum eQUEST_KIND {
	NONE = 0, // 不使用
	DESTINATION, // 指定地点を目指せ
	TOUCH, // 障害物タッチ（削除）
	DISCOVERY_TREASURE, // 宝箱を集めよう
	DISCOVERY_FACILITY, // 建造物を集めよう
	DEFEAT_DUNGEONBOSS, // ダンジョンボスを討伐
	DEFEAT_MONSTERS, // モンスターを狩ろう
	SEND_GOODS, // アイテムを納品
	DELIVERY, // 荷物を運ぼう
	TUTORIAL, // チュートリアル
	/// <summary>
	/// NUM is 10, the count of quest kinds from 0 to 9.
	/// </summary>
	NUM
}

public enum eQUEST_SUBCATEGORY {
	NONE,
	LIMIT, // 期間限定
	DAY, // デイリー
	GUERRILLA
}

public enum eQUEST_CLEAR {
	IMPOSSIBLE = 0, // クリア条件が無いか不正
	MOVED_OBJECT, // 移動した障害物を数える
	TOUCHED_OBJECT, // 接触した障害物を数える
	DISCOVERY_ITEM, // 探索したアイテムを数える
	DISCOVERY_OBJECT, // 探索したオブジェクトを数える
	DEFEAT_DUNGEONBOSS, // ダンジョンボスの討伐確認
	DEFEAT_MONSTERS, // モンスターの討伐を数える
	COLLECTION_ITEM, // アイテム採集を数える
	DELIVERY_ITEM, // アイテム納品を数える
	CLEAR_MISSION, // ミッションのクリア確認
	READ_STORY, // ストーリーを最後まで見た

	/// <summary>
	/// DUNGEON shares DEFEAT_DUNGEONBOSS's value 5.
	/// </summary>
	DUNGEON = DEFEAT_DUNGEONBOSS
}

public enum eQUEST_PROGRESS {
	DISABLE = 0,
	ENABLE,
	DISP,
	RECEIVE,
	ACHIEVE,
	COMPLETE,

	/// <summary>
	/// NONE aliases DISABLE at 0.
	/// </summary>
	NONE = DISABLE
}

public enum eSTATUS_MESSAGE {
	successUpMsg = 0,
	successDownMsg = 1,
	invokeMsg = 2,
	expireMsg = 3,
	addUpMsg = 4,
	addDownMsg = 5,
	limitAddUpMsg = 6,
	limitAddDownMsg = 7,
	successUpMsgOwn = 8,
	successDownMsgOwn = 9,
	/// <summary>
	/// NUM is 10, the count of message kinds from 0 to 9.
	/// </summary>
	NUM = 10
}

public enum eStatusChangeGroup {
	Group0 = 0,
	Group1,
	Group2,
	Group3,
	Group4
}

public enum eUIDragEffect {
	None,
	Momentum,
	MomentumAndSpring
}

public enum eUIDragState {
	Start,
	Move,
	End,

	Scroll
}

public enum eUIScrollMovement {
	Horizontal,
	Vertical,
	Unrestricted,
	Custom
}

public enum eUIShowCondition {
	Always,
	OnlyIfNeeded,
	WhenDragging
}

/// <summary>
/// The members are bits 1, 2 and 4, so SINGLE | USEAUTO gives 5.
/// </summary>
[Flags]
public enum eUSE_BATTLE {
	NONE = 0,
	SINGLE = (1 << 0),
	MULTI = (1 << 1),
	USEAUTO = (1 << 2)
}

public struct eVIEWER {
	public const int ROTATE = 0;
	public const int DOLLY1 = 1;
	public const int DOLLY2 = 2;
	public const int ROLL = 3;
	public const int PITCH = 4;
	/// <summary>
	/// NUM is 5, one past the last viewer constant PITCH (4).
	/// </summary>
	public const int NUM = 5;
}

public enum eUISceneMode {
	Title = 0,
	Map,
	Party,
	Item,
	Quest,
	Base,
	Mission,
	Multi,
	QuestMulti,
	Gacya,
	CharMake,
	Book,
	/// <summary>
	/// Null is -1, below Title at 0, and None aliases it.
	/// </summary>
	Null = -1,

	None = Null
}

public enum eUITitleMode {
	Null = 0,
	ConfirmRestore,
	ConfirmDownload,
	WaitDownload,
	WaitFileVerifyAndDownload,
	LoadTitle,
	Caution,
	TopFirst,
	TopContinue,
	Charamake,
	MovieOP,
	End
}

public enum eOBJ_LOD_STATE {
	NONE = 0,
	LOADING,
	READY,
	IDLE,
	DELETTING,
}

/// <summary>
/// Callback with no arguments and no return value.
/// </summary>
public delegate void OnEndFade();

public enum eOBJ_STATE {
	NONE,
	INITIALIZE,
	READY,
	IDLE,
	FINALIZE,
	DIE
}

public struct eOBJ_ATTRIBUTE {
	public const int NONE = 0x0;
	public const int CLOUD = 0x1;
	public const int ANIMAL = 0x2;
	/// <summary>
	/// These are sequential numbers, not bits. CHANGEABLE is 3, which equals CLOUD | ANIMAL, so
	/// these values must be compared with == rather than tested with &amp;.
	/// </summary>
	public const int CHANGEABLE = 0x3;
	public const int TERRAIN_CLOSE = 0x4;
	public const int ON_MISSION_BUILD = 0x5;
}

public struct eOBJ_ATTRIBUTE_FLAG {
	/// <summary>
	/// Bit versions of the first four attribute names: each value is 1 shifted left by the matching
	/// eOBJ_ATTRIBUTE number, so ANIMAL (2) gives 1 &lt;&lt; 2 = 4 and NONE (0) gives 1.
	/// </summary>
	public const int NONE = 0x1;
	public const int CLOUD = 0x2;
	public const int ANIMAL = 0x4;
	public const int CHANGEABLE = 0x8;
}

public enum eNguiListAddPos {
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight
}

public enum eNguiListMovement {
	Horizontal,
	Vertical
}
