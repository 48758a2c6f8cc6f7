/*
 * Holds three classes of string constants naming background music, jingles and sound effects. Each
 * value repeats its identifier exactly, so callers refer to a sound through eBGM, eJINGLE or eSE
 * instead of typing the literal. Const fields are implicitly static, so callers read them as
 * eSE.seCOMMAND without an instance, and they can serve as switch case labels. The classes share
 * no state and have no methods, and their grouping comments only order the declarations. Nothing
 * here checks that a value is unique across the classes or that anything by that name exists.
 */
using UnityEngine;

// Bgm

public class eBGM {
	/// <summary>
	/// Background music keys. Each value is the identifier spelled out, prefix and case included,
	/// so eBGM.bgmTITLE and the literal "bgmTITLE" are interchangeable wherever a string is
	/// expected.
	/// </summary>
	public const	string bgmTITLE				= "bgmTITLE";
	public const	string bgmEARTH				= "bgmEARTH";
	public const	string bgmHORSE				= "bgmHORSE";
	public const	string bgmSHIP				= "bgmSHIP";
	/// <summary>
	/// bgmBATTLE and bgmBOSSBATTLE are two unrelated strings; nothing here derives one from the
	/// other, so choosing between them is left to the caller.
	/// </summary>
	public const	string bgmBATTLE			= "bgmBATTLE";
	public const	string bgmBOSSBATTLE		= "bgmBOSSBATTLE";
	public const	string bgmFIELD				= "bgmFIELD";
	public const	string bgmBALLOON			= "bgmBALLOON";
	/// <summary>
	/// The three dungeon keys differ only by a two-digit suffix. A key built as "bgmDUNGEON_" plus
	/// a number must be zero-padded, because "bgmDUNGEON_1" matches none of them.
	/// </summary>
	public const	string bgmDUNGEON_01		= "bgmDUNGEON_01";
	public const	string bgmDUNGEON_02		= "bgmDUNGEON_02";
	public const	string bgmDUNGEON_03		= "bgmDUNGEON_03";
	public const	string bgmGHOSTSHIP			= "bgmGHOSTSHIP";
	public const	string bgmRYUUOH			= "bgmRYUUOH";
	public const	string bgmSHIDO				= "bgmSHIDO";
	public const	string bgmGYPSYDANCE		= "bgmGYPSYDANCE";
	public const	string bgmCHARACTER_MAKE	= "bgmCHARACTER_MAKE";
	
	/// <summary>
	/// These two keys lack the bgm prefix the others carry, though each value still equals its
	/// identifier. Code that selects music keys by the "bgm" prefix would not pick them up.
	/// </summary>
	public const    string GACYA                = "GACYA";
	public const    string DATA_DOWNLOAD        = "DATA_DOWNLOAD";
}

// Jingle
public class eJINGLE {
	/// <summary>
	/// Jingle keys follow the same rule as eBGM: each string value equals its identifier.
	/// </summary>
	public const	string jingleDISCOVERY			= "jingleDISCOVERY";
	public const	string jingleDISCOVERY_LAND		= "jingleDISCOVERY_LAND";
	public const	string jingleRANKUP				= "jingleRANKUP";
	public const	string jingleLEVELUP			= "jingleLEVELUP";
	public const	string jingleKEYITEM_1			= "jingleKEYITEM_1";
	public const	string jingleQUEST_COMPLETE		= "jingleQUEST_COMPLETE";
	public const	string jingleBOSS_APPEAR		= "jingleBOSS_APPEAR";
	public const	string jingleBATTLEWIN			= "jingleBATTLEWIN";
	public const	string jingleBATTLELOSE			= "jingleBATTLELOSE";
	public const	string jingleGOAL				= "jingleGOAL";
	public const	string jingleDUNGEON_CLEAR		= "jingleDUNGEON_CLEAR";
	/// <summary>
	/// Unlike its neighbours, FIELD_CLEAR has no jingle prefix in either its identifier or its
	/// value.
	/// </summary>
	public const	string FIELD_CLEAR 				= "FIELD_CLEAR";
	public const	string jingleTOUCH_KIRAKIRA		= "jingleTOUCH_KIRAKIRA";
	/// <summary>
	/// Three keys numbered 01 to 03 with two-digit padding; a key built from an integer must be
	/// formatted the same way, e.g. 2 becomes "GACYA_GET_02".
	/// </summary>
	public const	string GACYA_GET_01				= "GACYA_GET_01";
	public const	string GACYA_GET_02				= "GACYA_GET_02";
	public const	string GACYA_GET_03				= "GACYA_GET_03";
	/// <summary>
	/// HOME_SKILL_LVUP and HOME_EQUIP_LVUP belong to eJINGLE even though their names look like the
	/// HOME_ keys in eSE, and eSE declares no constants by these names.
	/// </summary>
	public const	string HOME_SKILL_LVUP			= "HOME_SKILL_LVUP";
	public const	string HOME_EQUIP_LVUP			= "HOME_EQUIP_LVUP";
	
	public const	string CLASS_CHANGE				= "CLASS_CHANGE";
	
}
//SE
public class eSE {
	
	
	// システム
	public const    string SYSTEM_NOTIFICATION              = "SYSTEM_NOTIFICATION";
	/// <summary>
	/// eSE mixes se-prefixed names such as seMAPCHANGE with bare ones such as SYSTEM_YN_WINDOW.
	/// Either way the value equals the identifier, so the prefix is part of the key itself.
	/// </summary>
	public const    string SYSTEM_YN_WINDOW                 = "SYSTEM_YN_WINDOW";
	public const	string seMAPCHANGE						= "seMAPCHANGE";
	public const	string seCOMMAND						= "seCOMMAND";
	public const	string seSENTAKU						= "seSENTAKU";
	public const	string HOLD_COMMAND						= "HOLD_COMMAND";
	public const	string seBACK_MENU						= "seBACK_MENU";
	public const	string CLOSE_MENU						= "CLOSE_MENU";
	public const	string seGETITEM						= "seGETITEM";
    public const    string GETMEDAL                         = "GETMEDAL";
	/// <summary>
	/// Three variants of one effect distinguished only by the suffixes HIGH, MIDDLE and LOW; each
	/// is a separate key, not a parameter.
	/// </summary>
	public const	string seKAIWA_HIGH						= "seKAIWA_HIGH";
	public const	string seKAIWA_MIDDLE					= "seKAIWA_MIDDLE";
	public const	string seKAIWA_LOW						= "seKAIWA_LOW";
    public const    string seMENU_NO    				    = "seMENU_NO";
    
    // システム2
    public const    string seTOP_MENU_OPEN        			= "seTOP_MENU_OPEN";
    /// <summary>
    /// Open and close effects come as separate paired keys, so code that plays the OPEN key must
    /// name the matching CLOSE key itself.
    /// </summary>
    public const    string seTOP_MENU_CLOSE                 = "seTOP_MENU_CLOSE";
    public const    string seSWITCH_EARTH_HOME              = "seSWITCH_EARTH_HOME";
    public const    string seGET_ITEM_OPEN                  = "seGET_ITEM_OPEN"; 
    public const    string seGET_ITEM_CLOSE                 = "seGET_ITEM_CLOSE";
    public const    string seGET_QUEST_OPEN                 = "seGET_QUEST_OPEN";
    public const    string seGET_QUEST_CLOSE                = "seGET_QUEST_CLOSE";
    public const    string seQUEST_COMPLETE                 = "seQUEST_COMPLETE";
    public const    string seQUEST_DETAIL                   = "seQUEST_DETAIL";
    /// <summary>
    /// BOUKEN_BOOK_OPEN and BOUKEN_BOOK_CLOSE drop the se prefix that the surrounding entries of
    /// this group use.
    /// </summary>
    public const    string BOUKEN_BOOK_OPEN                 = "BOUKEN_BOOK_OPEN";
    public const    string BOUKEN_BOOK_CLOSE                = "BOUKEN_BOOK_CLOSE";
    public const    string seEQUIP_SET                      = "seEQUIP_SET";
    
	// world
	public const	string seSPAWN_ITEM						= "seSPAWN_ITEM";
	public const	string seGETGOLD						= "seGETGOLD";
	public const	string seCOUNTUPGOLD					= "seCOUNTUPGOLD";
	public const	string seCOUNTUPGEM						= "seCOUNTUPGEM";
	public const	string seGETRANKPOINT					= "seGETRANKPOINT";
	public const	string seDROPPIN						= "seDROPPIN";
    public const    string seHOME_TOUCH				        = "seHOME_TOUCH";
    public const    string seHOME_ITEM_PRODUCE              = "seHOME_ITEM_PRODUCE";
	public const	string seTOUCH_KIRA_BUILD				= "seTOUCH_KIRA_BUILD";
	public const	string seFOUND							= "seFOUND";
	public const	string seSYOUMETU						= "seSYOUMETU";
	public const	string seESCAPE							= "seESCAPE";
	/// <summary>
	/// The OPENBOX and LANDBOX pairs each have a _CLOTH variant with its own key; only the OPENBOX
	/// pair carries the se prefix.
	/// </summary>
	public const	string seOPENBOX						= "seOPENBOX";
	public const	string seOPENBOX_CLOTH					= "seOPENBOX_CLOTH";
	public const	string LANDBOX						    = "LANDBOX";
	public const	string LANDBOX_CLOTH					= "LANDBOX_CLOTH";
	/// <summary>
	/// MISSION_BOX_RARE_1 is the only MISSION_BOX_RARE key declared in this class.
	/// </summary>
	public const	string MISSION_BOX_RARE_1				= "MISSION_BOX_RARE_1";
	public const	string EARTH_ROTATION					= "EARTH_ROTATION";
    
	// menu
	public const	string CHARACTER_EXP_BARUP				= "CHARACTER_EXP_BARUP";
	/// <summary>
	/// The value repeats the QUEATLIST spelling exactly. Renaming the identifier leaves the string
	/// unchanged, while editing the string changes the key that every caller passes.
	/// </summary>
	public const	string RANK_BARUP						= "RANK_BARUP";
	public const	string QUEATLIST_ADD					= "QUEATLIST_ADD";
	public const	string QUEATLIST_IN						= "QUEATLIST_IN";
	public const	string MISSIONLIST_ADD					= "MISSIONLIST_ADD";
	public const	string MISSION_OPEN_INVENTORY			= "MISSION_OPEN_INVENTORY";
	public const	string MISSION_OPEN_COOK				= "MISSION_OPEN_COOK";
	public const	string MISSION_OPEN_FRIEND				= "MISSION_OPEN_FRIEND";
	public const	string MISSION_DETAIL_TAP				= "MISSION_DETAIL_TAP";
	public const	string MISSION_BOX_STOCK				= "MISSION_BOX_STOCK";
	public const	string MISSION_START					= "MISSION_START";
	public const	string MISSION_START_EFFECT				= "MISSION_START_EFFECT";
	public const	string MISSION_FIELD_START_EFFECT		= "MISSION_FIELD_START_EFFECT";
	public const	string MISSION_EAT						= "MISSION_EAT";
	public const	string MISSION_EAT_EFFECT				= "MISSION_EAT_EFFECT";
	public const	string MISSION_STEP_WALK				= "MISSION_STEP_WALK";
	public const	string MISSION_STEP_HORSE				= "MISSION_STEP_HORSE";
	public const	string MISSION_STEP_SHIP				= "MISSION_STEP_SHIP";
	public const	string MISSION_BOSS_APPEAR				= "MISSION_BOSS_APPEAR";
	public const	string MISSION_BOSS_HENSHIN				= "MISSION_BOSS_HENSHIN";
	public const	string MISSION_BOSS_BREATH				= "MISSION_BOSS_BREATH";
	/// <summary>
	/// Four size variants, S, M, L and LL, of one effect, each its own key; choosing among them is
	/// left to the caller.
	/// </summary>
	public const	string MISSION_BOSS_DEFEAT_S			= "MISSION_BOSS_DEFEAT_S";
	public const	string MISSION_BOSS_DEFEAT_M			= "MISSION_BOSS_DEFEAT_M";
	public const	string MISSION_BOSS_DEFEAT_L			= "MISSION_BOSS_DEFEAT_L";
	public const	string MISSION_BOSS_DEFEAT_LL			= "MISSION_BOSS_DEFEAT_LL";
	public const	string MISSION_SKILL_FINISH				= "MISSION_SKILL_FINISH";
	public const	string MISSION_SKILL_BUTTON				= "MISSION_SKILL_BUTTON";
	public const	string MISSION_SKILL_BUTTON_EFFECT		= "MISSION_SKILL_BUTTON_EFFECT";
	public const	string MISSION_SKILL_CLOSE_WINDOW		= "MISSION_SKILL_CLOSE_WINDOW";
	public const	string RESULT_EXP_COUNTUP				= "RESULT_EXP_COUNTUP";
	public const	string RESULT_ITEM_NARABI				= "RESULT_ITEM_NARABI";
	public const	string RESULT_BOX_NARABI				= "RESULT_BOX_NARABI";
	public const	string MISSION_TARGET_SUCCESS			= "MISSION_TARGET_SUCCESS";
	public const	string MISSION_TARGET_COMPLETE			= "MISSION_TARGET_COMPLETE";
    
    // シーン表示
    public const    string NEXT_OBJECT                      = "NEXT_OBJECT";                         // 次面表示
    public const    string DUNGEON_OPEN                     = "DUNGEON_OPEN";                        // 開く扉
    public const    string APPEAR_BUILD                     = "APPEAR_BUILD";                        // 現れる建物
    public const    string KAIWA_OPEN                       = "KAIWA_OPEN";                          // 会話表示
    public const    string RIDE_VEHICLE                     = "RIDE_VEHICLE";                        // 乗り物に乗る
    public const    string LV_FUKIDASHI                     = "LV_FUKIDASHI";                        // レベルアップふきだし
    public const    string TARU_BREAK                       = "TARU_BREAK";                          // 樽を壊す
    public const    string TSUBO_BREAK                      = "TSUBO_BREAK";                         // 壺を壊す
    
    
    
    // マイルーム
    /* アイテム管理 */
    public const    string EXTEND_INVENTORY_EQUIP       = "EXTEND_INVENTORY_EQUIP";     // アイテム拡張
    /// <summary>
    /// Entries under the block comments for item management, touch events, production and build-up
    /// are still direct members of eSE, not nested classes.
    /// </summary>
    public const    string EQUIP_UNEQUIP                = "EQUIP_UNEQUIP";              // 装備・はずす
    public const    string ITEM_DETAIL_SWITCH           = "ITEM_DETAIL_SWITCH";         // アイテム詳細画面切り替え
    public const    string OPEN_COMMON_WARNING          = "OPEN_COMMON_WARNING";        // 汎用ウィンドウ
    /* タッチイベント */
    public const    string HOME_TAP_BOX                 = "HOME_TAP_BOX";               // タッチ交換箱
    public const    string HOME_TAP_SHOP                = "HOME_TAP_SHOP";              // ショップタッチ
    public const    string HOME_TAP_CHARACTERMAKE       = "HOME_TAP_CHARACTERMAKE";     // 床屋タッチ
    public const    string HOME_GLOW                    = "HOME_GLOW";                  // タッチ工房ビカビカ
    public const    string HOME_NEW_BUILDING            = "HOME_NEW_BUILDING";          // 新しく作った建物
    public const    string HOME_EXTEND_WORKSHOP         = "HOME_EXTEND_WORKSHOP";       // 工房拡張
    /* 生産 */
    public const    string HOME_MAKING_ITEM             = "HOME_MAKING_ITEM";           // 生産
    public const    string HOME_MAKING_ACCESSORY        = "HOME_MAKING_ACCESSORY";      // アクセ生産
    public const    string HOME_MAKING_ACCESSORY_POT    = "HOME_MAKING_ACCESSORY_POT";  // 生産ビンの中
    public const    string HOME_COOKING                 = "HOME_COOKING";               // 料理
    public const    string HOME_COOKING_KNIFE           = "HOME_COOKING_KNIFE";         // 包丁
    /* 強化 */
    public const    string HOME_BUILDUP_EQUIP           = "HOME_BUILDUP_EQUIP";             // 装備強化
    /// <summary>
    /// Skill orb keys are an A and B pair plus EFFECT_01, each a separate string.
    /// </summary>
    public const    string HOME_BUILDUP_SKILLORB_A      = "HOME_BUILDUP_SKILLORB_A";        // スキル玉強化中
    public const    string HOME_BUILDUP_SKILLORB_B      = "HOME_BUILDUP_SKILLORB_B";        // スキル玉元に戻す
    public const    string HOME_BUILDUP_SKILLORB_EFFECT_01   = "HOME_BUILDUP_SKILLORB_EFFECT_01";   // スキル玉エフェクト
    
    public const    string HOME_BUILDUP_RESULT_A        = "HOME_BUILDUP_RESULT_A";          // リザルト・ふりふり
    public const    string HOME_BUILDUP_RESULT_B        = "HOME_BUILDUP_RESULT_B";          // リザルト・すーっ
    
    /// <summary>
    /// Five keys that differ only in the suffix 01 to 05. A key formed from a loop index needs
    /// two-digit padding, e.g. index 3 must become "HOME_BUILDUP_EFFECT_03".
    /// </summary>
    public const    string HOME_BUILDUP_EFFECT_01       = "HOME_BUILDUP_EFFECT_01";         // エフェクト1
    public const    string HOME_BUILDUP_EFFECT_02       = "HOME_BUILDUP_EFFECT_02";         // エフェクト2
    public const    string HOME_BUILDUP_EFFECT_03       = "HOME_BUILDUP_EFFECT_03";         // エフェクト3
    public const    string HOME_BUILDUP_EFFECT_04       = "HOME_BUILDUP_EFFECT_04";         // エフェクト4
    public const    string HOME_BUILDUP_EFFECT_05       = "HOME_BUILDUP_EFFECT_05";         // エフェクト5
    
    public const    string HOME_SKILL_EQUIP             = "HOME_SKILL_EQUIP";               // スキル装備
    public const    string HOME_BUNKAI_EQUIP            = "HOME_BUNKAI_EQUIP";              // 分解装置
    public const    string HOME_BUILDUP_EXP_BARUP       = "HOME_BUILDUP_EXP_BARUP";         // 強化経験値バー
    public const    string HOME_SKILL_EXP_BARUP         = "HOME_SKILL_EXP_BARUP";         // スキル経験値バー
    
    /* シーン切り替え */
    public const    string HOME_CHARA_STEP              = "HOME_CHARA_STEP";                // 足音
    public const    string HOME_CHARA_JUMP              = "HOME_CHARA_JUMP";                // ジャンプ
    
    
    
    public const    string HOME_GACYA_START             = "HOME_GACYA_START";           // レシピガチャスタート
    public const    string HOME_GET_NEW_RECIPE          = "HOME_GET_NEW_RECIPE";        // NEW
    
    public const    string HOME_BOX_SHAKE               = "HOME_BOX_SHAKE";             // 箱がぶるぶる
    public const    string HOME_WINDMILL                = "HOME_WINDMILL";              // 風車
    
    
    
    
    /// <summary>
    /// GACYA_LAND_BOX and GACYA_OPEN_BOX_01 and _02 are distinct from LANDBOX and from the eJINGLE
    /// GACYA_GET_01 to _03 keys. GACYA_GET here has no suffix at all.
    /// </summary>
    public const    string GACYA_LAND_BOX               = "GACYA_LAND_BOX";
    public const    string GACYA_OPEN                   = "GACYA_OPEN";                 // ガチャ開く
    public const    string GACYA_GET                    = "GACYA_GET";                  // レア度別ゲット
    public const    string GACYA_FLY_BOX                = "GACYA_FLY_BOX";              // 願いを込めてさぁ回せ
    public const    string GACYA_EFFECT                 = "GACYA_EFFECT";               // ガチャでズドン飛んで発射
    public const    string GACYA_SHAKE_BOX              = "GACYA_SHAKE_BOX";            // 箱がブルブルする
    public const    string GACYA_OPEN_BOX_01            = "GACYA_OPEN_BOX_01";          // 箱をミシミシ開ける
    public const    string GACYA_OPEN_BOX_02            = "GACYA_OPEN_BOX_02";          // 箱をあける
    public const    string GACYA_OPEN_WINDOW            = "GACYA_OPEN_WINDOW";          // 、次排出
    
    
    /// <summary>
    /// The login bonus keys share the LOGIN_BONUS_ prefix but are independent strings; none is
    /// built from another.
    /// </summary>
    public const    string LOGIN_BONUS_NARABI           = "LOGIN_BONUS_NARABI";         // ログインスタンプ
    public const    string LOGIN_BONUS_STAMP            = "LOGIN_BONUS_STAMP";          // スタンプを押す
    public const    string LOGIN_BONUS_GET              = "LOGIN_BONUS_GET";            // アイテム受け取り
    public const    string LOGIN_BONUS_NEXT             = "LOGIN_BONUS_NEXT";           // 次へボタン
    public const    string LOGIN_BONUS_EFFECT           = "LOGIN_BONUS_EFFECT";         // ログインエフェクト
    
    public const    string MAP_BAR_SLIDER_TAP           = "MAP_BAR_SLIDER_TAP";         // マップバースライダータップ
    
    public const    string BUILD_ITEM_SPAWN             = "BUILD_ITEM_SPAWN";           // 建て替え時のパーティクル
    public const    string BUILD_UPGRADE                = "BUILD_UPGRADE";              // グレードアップ時のパーティクル
    
    public const    string EVENT_LAND                   = "EVENT_LAND";                 // イベント着地
    /// <summary>
    /// EVENT_ENV_KAIWA01 and EVENT_ENV_KAIWA02 put two digits straight after the name with no
    /// underscore, unlike the _01 style elsewhere, so code that builds keys must follow each
    /// group's own pattern.
    /// </summary>
    public const    string EVENT_ENV_KAIWA01            = "EVENT_ENV_KAIWA01";          // 環境会話①
    public const    string EVENT_ENV_KAIWA02            = "EVENT_ENV_KAIWA02";          // 環境会話②
    public const    string EVENT_ENV_FLY                = "EVENT_ENV_FLY";              // 妖精
    
    public const    string seRURA                       = "seRURA";                     // ルラフェン魔法陣<TimeLine>
    
    
    
    //stamp
    public const    string STAMP_TAP                   = "STAMP_TAP";
    /// <summary>
    /// Stamp keys are STAMP_TAP first, then STAMP_002 through STAMP_038 with three-digit padding,
    /// 37 numbered keys in all. There is no STAMP_001, so a number n maps to "STAMP_" plus n padded
    /// to three digits only for n from 2 to 38.
    /// </summary>
    public const    string STAMP_002                   = "STAMP_002";
    public const    string STAMP_003                   = "STAMP_003";
    public const    string STAMP_004                   = "STAMP_004";
    public const    string STAMP_005                   = "STAMP_005";
    public const    string STAMP_006                   = "STAMP_006";
    public const    string STAMP_007                   = "STAMP_007";
    public const    string STAMP_008                   = "STAMP_008";
    public const    string STAMP_009                   = "STAMP_009";
    public const    string STAMP_010                   = "STAMP_010";
    public const    string STAMP_011                   = "STAMP_011";
    public const    string STAMP_012                   = "STAMP_012";
    public const    string STAMP_013                   = "STAMP_013";
    public const    string STAMP_014                   = "STAMP_014";
    public const    string STAMP_015                   = "STAMP_015";
    public const    string STAMP_016                   = "STAMP_016";
    public const    string STAMP_017                   = "STAMP_017";
    public const    string STAMP_018                   = "STAMP_018";
    public const    string STAMP_019                   = "STAMP_019";
    public const    string STAMP_020                   = "STAMP_020";
    public const    string STAMP_021                   = "STAMP_021";
    public const    string STAMP_022                   = "STAMP_022";
    public const    string STAMP_023                   = "STAMP_023";
    public const    string STAMP_024                   = "STAMP_024";
    public const    string STAMP_025                   = "STAMP_025";
    public const    string STAMP_026                   = "STAMP_026";
    public const    string STAMP_027                   = "STAMP_027";
    public const    string STAMP_028                   = "STAMP_028";
    public const    string STAMP_029                   = "STAMP_029";
    public const    string STAMP_030                   = "STAMP_030";
    public const    string STAMP_031                   = "STAMP_031";
    public const    string STAMP_032                   = "STAMP_032";
    public const    string STAMP_033                   = "STAMP_033";
    public const    string STAMP_034                   = "STAMP_034";
    public const    string STAMP_035                   = "STAMP_035";
    public const    string STAMP_036                   = "STAMP_036";
    public const    string STAMP_037                   = "STAMP_037";
    public const    string STAMP_038                   = "STAMP_038";
    
    //battle
    public const    string sePLAYER_ATTACK                  = "sePLAYER_ATTACK";                         //プレイヤー物理攻撃
    public const    string seENEMY_ATTACK                   = "seENEMY_ATTACK";                          //敵物理攻撃
    public const    string seMAGIC                          = "seMAGIC";                                 //魔法攻撃
    /// <summary>
    /// MAGIC_KAISHIN and seKAISHIN are two separate keys even though their trailing comments are
    /// identical.
    /// </summary>
    public const    string MAGIC_KAISHIN                    = "MAGIC_KAISHIN";                           //詠唱開始
    public const    string seKAISHIN                        = "seKAISHIN";                               //詠唱開始
    public const    string sePLAYER_USE_SKILL               = "sePLAYER_USE_SKILL";                      //プレイヤースキル使用
    public const    string seENEMY_USE_SKILL                = "seENEMY_USE_SKILL";                       //敵スキル使用
    public const    string seP_GUARD                        = "seP_GUARD";                               //プレイヤー防御
    public const    string seFIRE_BREATH                    = "seFIRE_BREATH";                           //火炎吐く
    public const    string seICEBREATH                      = "seICEBREATH";                             //氷吹き
    public const    string seODORI                          = "seODORI";                                 //バトルダンス
    public const    string seTENSION_UP                     = "seTENSION_UP";                            //テンションアップ
    public const    string seOTAKEBI                        = "seOTAKEBI";                               //大叫び
    public const    string seMONCHARGE                      = "seMONCHARGE";                             //モンスターチャージ
    public const    string seSKILL_CHARGE                   = "seSKILL_CHARGE";                          //チャージ
    public const    string SKILL_LIST_STOP                  = "SKILL_LIST_STOP";                         //スキルリストストップ
    public const    string seST_UP                          = "seST_UP";                                 //バィキしトアップ
    public const    string seST_DOWN                        = "seST_DOWN";                               //バィキしトダウン
    public const    string seATTACKSUCCESS                  = "seATTACKSUCCESS";                         //クリティカル
    public const    string seATTACKMISS                     = "seATTACKMISS";                            //プレイヤー外れ
    public const    string seMONMISS                        = "seMONMISS";                               //モンスター外れ
    public const    string seHEAL                           = "seHEAL";                                  //バイキしト回復
    public const    string seITETUKUHADO                    = "seITETUKUHADO";                           //いてつくい波動サウンド
    /// <summary>
    /// Each spell-sound key is its own string and none is derived from another, so adding a variant
    /// means adding a constant here.
    /// </summary>
    public const    string seMERA                           = "seMERA";                                  //メラサウンド
    public const    string seHYADO                          = "seHYADO";                                 //ヒアドサウンド
    public const    string seBAGI                           = "seBAGI";                                  //バギサウンド
    public const    string seIO                             = "seIO";                                    //イオサウンド
    public const    string seDEIN                           = "seDEIN";                                  //他サウンド
    public const    string seDORUMA                         = "seDORUMA";                                //土砕魔サウンド
    public const    string seJIBARIA                        = "seJIBARIA";                               //寒魔パリアサウンド
    public const    string seMERAZOMA                       = "seMERAZOMA";                              //熱魔サウンド
    public const    string seMAHYADO                        = "seMAHYADO";                               //寒魔ヒアドサウンド
    public const    string seBAGICRROS                      = "seBAGICRROS";                             //暴魔バギクロスサウンド
    public const    string seIONAZUN                        = "seIONAZUN";                               //爆魔イオナズンサウンド
    public const    string seGIGADEIN                       = "seGIGADEIN";                              //他サウンド(複雑化してる)
    public const    string seDORUMOA                        = "seDORUMOA";                               //土魔神サウンド
    public const    string seJIBARINA                       = "seJIBARINA";                              //寒魔神サウンド
    public const    string seZAKI                           = "seZAKI";                                  //フォス斬りてスキル
    public const    string seSLASH                          = "seSLASH";                                 //フォス斬る攻撃
    public const    string seBLOW                           = "seBLOW";                                  //フォス突き攻撃
    public const    string seTHUNDERSLASH                   = "seTHUNDERSLASH";                          //サンダースラッシュ
    public const    string seFIRESLASH                      = "seFIRESLASH";                             //ファイアスラッシュ
    public const    string seICESLASH                       = "seICESLASH";                              //アイスクラッシュ
    public const    string seAEROSLASH                      = "seAEROSLASH";                             //エアロスラッシュ
    public const    string seRARIHO                         = "seRARIHO";                                //ラリホーサウンド
    public const    string seMANUSA                         = "seMANUSA";                                //マヌーササウンド
    public const    string seMAHOTOHN                       = "seMAHOTOHN";                              //眠魔サウンド
    public const    string seNOROI                          = "seNOROI";                                 //呪い攻撃サウンド
    public const    string seYASUMI                         = "seYASUMI";                                //休憩サウンド
    public const    string seMAHOKANTA                      = "seMAHOKANTA";                             //カンタマイラサウンド
    public const    string seDOKUBARI                       = "seDOKUBARI";                              //ドクバリサウンド
    public const    string seSPEAR                          = "seSPEAR";                                 //やり
    public const    string seNORMALSLASH                    = "seNORMALSLASH";                           //通常の斬る攻撃
    public const    string seNORMALIMPACT                   = "seNORMALIMPACT";                          //通常の衝撃攻撃
    /// <summary>
    /// seKUSA and seKUSA2 share a trailing comment but are distinct keys; the 2 has no padding or
    /// underscore.
    /// </summary>
    public const    string seKUSA                           = "seKUSA";                                  //草攻撃
    public const    string seKUSA2                          = "seKUSA2";                                 //草攻撃
    public const    string seBAKURETU                       = "seBAKURETU";                              //爆裂魔法
    public const    string seAYASII                         = "seAYASII";                                //あやしい光
    public const    string seRENZOKU                        = "seRENZOKU";                               //一匹ではない
    public const    string seHEART                          = "seHEART";                                 //メロメロ
    public const    string seOUEN                           = "seOUEN";                                  //声援
    public const    string seHANABIRA                       = "seHANABIRA";                              //花びら
    public const    string seAWA                            = "seAWA";                                   //泡サウンド
    public const    string seTATARI                         = "seTATARI";                                //たたりサウンド
    public const    string seNAMERU                         = "seNAMERU";                                   //しめり気
    public const    string seBOW                            = "seBOW";                                         //弓
    public const    string seBOOMERANG                      = "seBOOMERANG";                             //ブーメラン
    public const    string seMEDOROA                        = "seMEDOROA";                              //目

    /// <summary>
    /// New keys can be appended anywhere in a class, since declaration order has no effect on the
    /// values or on how callers reach them.
    /// </summary>
    public const    string seMEHYADO                        = "seMEHYADO";                              //メ・ヒアド
    public const    string seKIWAMIDRGIRI                   = "seKIWAMIDRGIRI";                         //究極ドラゴン斬り
    public const    string seDOG                            = "seDOG";                                  // 犬
}
