/// <summary>
/// Names spelt several ways for one meaning stand as aliases of the first spelling; NUM/MAX stay
/// one past the last real member.
/// </summary>

/// <summary>
/// Skill categories. The blocks follow the callers' ranges: TRIGGER_HEAD..PASSIVE are the orb
/// categories a user holds, SKILL1..ILLUSION run up to NUM, WEAPON..EPITHET and MAIN..WEAPON are
/// loop ranges. Master data stores these values as ints.
/// </summary>
public enum eSKILL_CATEGORY {
    NONE  =  0,
    TRIGGER_HEAD  =  1,
    TRIGGER_UPPER  =  2,
    TRIGGER_LOWER  =  3,
    TRIGGER_ARM  =  4,
    PASSIVE  =  5,
    ACTIVE  =  6,
    LINK  =  7,
    CONTINUE  =  8,
    LEADER  =  9,
    UNKNOWN  =  10,
    ATTACK  =  11,
    SUPPORT  =  12,
    MAGIC_ATTACK  =  13,
    MAGIC_SUPPORT  =  14,
    DEFENCE  =  15,
    ATTACK1  =  16,
    SUPPORT1  =  17,
    ATTACK2  =  18,
    SUPPORT2  =  19,
    SHOT  =  20,
    ATK  =  21,
    BUILD  =  22,
    SPECIAL  =  23,
    SKILL_CATEGORY_ATTACK  =  24,
    SKILL_CATEGORY_RECOVER  =  25,
    SKILL_CATEGORY_MAGIC  =  26,
    SKILL_CATEGORY_MAGIC_RECOVER  =  27,
    SKILL_CATEGORY_PROTECTOR  =  28,
    TYPE_ATTACK  =  29,
    TYPE_DEFENSE  =  30,
    TYPE_SUPPORT  =  31,
    TYPE_HINDER  =  32,
    VIT  =  33,
    STR  =  34,
    INT  =  35,
    AGI  =  36,
    PARTNER  =  37,
    COOPERATE  =  38,
    ACTIVE_FREQ  =  39,
    ACTIVE_ONES  =  40,
    COMMON  =  41,
    COMMON_SPEC  =  42,
    GENERAL  =  43,
    PASSIVE_SIDE  =  44,
    TRIGGER  =  45,
    SKILL_ACT_B  =  46,
    TRAINER_ALL  =  47,
    CHARGE  =  48,
    CAST  =  49,
    CATALYST  =  50,
    EFFECT  =  51,
    STOCK_SKILL3  =  52,
    STOCK_SKILL4  =  53,
    STOCK_SKILL5  =  54,
    ATLAS  =  55,
    MAIN  =  56,
    WEAPON  =  57,
    PROTECTORS  =  58,
    MATERIAL  =  59,
    ACCESSORY  =  60,
    YOUKAI  =  61,
    ETC  =  62,
    SHIELD  =  63,
    SENYOU  =  64,
    EPITHET  =  65,
    SKILL1  =  66,
    SKILL2  =  67,
    SKILL3  =  68,
    SKILL4  =  69,
    SKILL5  =  70,
    NORMAL  =  71,
    EXCITE  =  72,
    SECRET  =  73,
    SEAL  =  74,
    ILLUSION  =  75,
    NUM  =  76,
    MAX  =  77,

    NON  =  NONE,
    EMPTY  =  NONE,
    END  =  NONE,
    eSKILL_CATEGORY_NONE  =  NONE,
    ATK1  =  ATTACK1,
    SUP1  =  SUPPORT1,
    ATK2  =  ATTACK2,
    SUP2  =  SUPPORT2,
    DEF  =  DEFENCE,
    OVER  =  MAX,
    CATEGORYMAX  =  MAX,
}

/// <summary>
/// How a message string is taken: MsgID looks it up in the message files, Text is shown as it is.
/// </summary>
public enum eMsgKind {
    MsgID  =  0,
    Text  =  1,

    NORMAL  =  MsgID,
    SYSTEM  =  MsgID,
    APP  =  MsgID,
    MSG  =  MsgID,
    MASTER_MSG  =  MsgID,
    LABEL_ID  =  MsgID,
    BARE_MSG  =  MsgID,
    NULL  =  MsgID,
    Item  =  MsgID,
    ITEM  =  MsgID,
    SKILL  =  MsgID,
    MSG_KIND_0_DECIDE  =  MsgID,
    SYSTEM_ERROR_CONTINUE  =  MsgID,
    ONE_BUTTON_POPUP_NS  =  MsgID,
    TEXT  =  Text,
    NONE  =  Text,
    UI  =  MsgID,
    NoUseMsgID  =  Text,
    SYS  =  Text,
    COMMON  =  Text,
    DEFAULT  =  Text,
    NAME  =  Text,
    STR_DATA  =  Text,
    SCRIPT  =  Text,
    METHOD  =  Text,
    NUMBER  =  Text,
    eMsgKind_none  =  Text,
    DIRECT  =  Text,
    Low  =  Text,
    NEW_LINE  =  Text,
    Null  =  Text,
    str  =  Text,
}

/// <summary>
/// Sort scenes; the sort settings are kept per scene, indexed by value.
/// </summary>
public enum eSORTSCENE {
    NONE  =  0,
    SORT_WEAPON  =  1,
    SORT_SHIELD  =  2,
    SORT_SKILL  =  3,
    SORT_ITEM  =  4,
    WEAPON_LIST  =  5,
    PROTECTOR_LIST  =  6,
    WEAPON_SELECT_SELL  =  7,
    PROTECTOR_SELECT_SELL  =  8,
    SKILL_SELECT_SELL  =  9,
    ITEM_SELECT_SELL  =  10,
    BUILDUP_WEAPON_BASE  =  11,
    BUILDUP_PROTECTOR_BASE  =  12,
    BREAKUP_WEAPON  =  13,
    BREAKUP_PROTECTOR  =  14,
    EVOLVE_BASE_WEAPON  =  15,
    EVOLVE_BASE_PROTECTOR  =  16,
    SKILL_BASE_WEAPON  =  17,
    SKILL_BASE_PROTECTOR  =  18,
    SKILL_BASE_SKILL  =  19,
    SKILL_SET_WEAPON  =  20,
    SKILL_SET  =  21,
    SKILL_BUILDUP_MAT  =  22,
    EQUIP_WEAPON_ALL  =  23,
    EQUIP_PROTECTOR_ALL  =  24,
    EQUIP_EVOLUTION_META_WEAPON  =  25,
    EQUIP_EVOLUTION_META_PROTECTOR  =  26,
    ALCHEMY_EQUIP  =  27,
    ALCHEMY_SKILL  =  28,
    PLAYER_WEPON_SORT  =  29,
    PLAYER_EQUIP_SORT  =  30,
    FOOD_DUNGEON  =  31,
    TOOL_DUNGEON  =  32,
    TOOL_SHOP  =  33,
    WAREHOUSE  =  34,
    ITEM_BEAST  =  35,
    equip  =  36,
    knight  =  37,
    gallery  =  38,
    status  =  39,
    alchemyBase  =  40,
    alchemyMaterial  =  41,
    alchemyDust  =  42,
    alchemyAmulet  =  43,
    alchemySlot  =  44,
    equipSkill  =  45,
    MAX  =  46,

    number  =  MAX,
}

/// <summary>
/// Map target icons.
/// </summary>
public enum eTARGETICON {
    NONE  =  0,
    MISSION_N  =  1,
    MISSION_SUB  =  2,
    MISSION_EVENT  =  3,
    MISSION_M  =  4,
    MISSION_S  =  5,
    MISSION_E  =  6,
    GET_ITEM  =  7,
    BLUEGATE  =  8,
    NIKUMORI  =  9,
    NIKUOJI  =  10,
    BOSS  =  11,
    DUNGEON  =  12,
    COLLECTION  =  13,
    DESTROY  =  14,
    SEARCH  =  15,
    GOAL  =  16,
    ENEMY  =  17,
    EVENT  =  18,
    FACILITY  =  19,
    NPC  =  20,
    RAID  =  21,
    TREASURE  =  22,
    TATSUJIN  =  23,
    NOUE  =  24,
    ENKI  =  25,
    KYUSHUPANDA  =  26,
    MAKURATSU  =  27,
    must  =  28,
}

/// <summary>
/// Ways of moving along a route; master data and the route graph store these as ints.
/// </summary>
public enum eTRANSPORT {
    NONE  =  0,
    WALK  =  1,
    HORSE  =  2,
    SHIP  =  3,
    DONKEY  =  4,
    CAMEL  =  5,
    REINDEER  =  6,
    PANTHER  =  7,
    CARPET  =  8,
    COFFIN  =  9,
    OUTSIDE_SHIP_MOVE  =  10,
    AIR  =  11,

    FOOT  =  WALK,
    HUMAN  =  WALK,
    BOAT  =  SHIP,
}

public enum eSOUNDKIND {
    BGM  =  0,
    SE  =  1,
    JINGLE  =  2,
}

public enum eSOUNDSCENE {
    JINGLE  =  0,
    SE  =  1,
    BATTLE  =  2,
    TOWN  =  3,
    QUEST  =  4,
    MAP  =  5,
}

public enum eSOUNDLOADTYPE {
    MEMORY  =  0,
    STREAM  =  1,
    TOTAL  =  2,
}

public enum eSOUND_PRELOAD_KIND {
    Common  =  0,
    OPENING  =  1,
    BATTLE  =  2,
    BTL_SKILL  =  3,
}

/// <summary>
/// Skill attack types.
/// </summary>
public enum eSKILL_ATK_TYPE {
    NORMAL  =  0,
    SKILL  =  1,
    MAGIC  =  2,
    BREATH  =  3,
    DANCE  =  4,
    ITEM  =  5,
    COVER  =  6,
    AFFECT  =  7,
    ESCAPE  =  8,
    TIMING  =  9,
    ACT  =  10,
    AFTER_DEAD  =  11,
    CALL  =  12,
    CCL_PACK  =  13,
    EVENT  =  14,
    PHYSICS  =  15,
    PHYSICS_USKILL  =  16,
    STONE  =  17,
    STRING_MSG  =  18,
    END  =  19,

    ATTACK  =  NORMAL,
    MGC  =  MAGIC,
}

public enum eUNKNOWNICON {
    NONE  =  0,
    normal  =  1,
    daily  =  2,
    elite  =  3,
    special  =  4,
    ship  =  5,
    @event  =  6,
    DUNGEON  =  7,
    TARGET  =  8,
    TREASURE  =  9,

    None  =  NONE,
}

public enum ePARTY_EVENT {
    NONE  =  0,
    START_BATTLE  =  1,
    JUMPING  =  2,
    PINCH  =  3,
}

public enum ePARTY_STRATEGY {
    DEFENSE  =  0,
    OPEN  =  1,
    HUNT  =  2,
}

public enum ENCOUNTER_STATUS {
    Win  =  0,
}

public enum eLOG_TYPE {
    EVENT  =  0,
    BATTLE  =  1,
    TREASURE  =  2,
}

/// <summary>
/// Indexes of a skill's message array.
/// </summary>
public enum eSKILL_MESSAGE {
    START  =  0,
    MSG_1  =  1,
    MSG_2  =  2,

    invokeMsg  =  START,
    increment  =  MSG_1,
}

/// <summary>
/// Message file sets (msgFile.GetList).
/// </summary>
public enum eMsgFile {
    InApp  =  0,
    BeforeTitle  =  1,
    AfterTitle  =  2,

    Title  =  BeforeTitle,
    Main  =  AfterTitle,
}

public enum eUG_FLOOR {
    FLOOR1F  =  0,
    BASEMENT1F  =  1,
}

public enum ePHENOTYPE {
    PC  =  0,
}

public enum eDispDetailsType {
    NORMAL  =  0,
    REGULAR  =  1,
    REGULAR_NON  =  2,
}

public enum eSCALETYPE {
    MIN_MAX_INS  =  0,
    BILLBOARD  =  1,
    BILLBOARDY  =  2,
    ONESCALE  =  3,
}

/// <summary>
/// Elements a skill or a passive holds; master data stores them as ints.
/// </summary>
public enum eTOLERANCE {
    NONE  =  0,
}

public enum eCHAPTER {
    STORY  =  0,
    EVENT  =  1,
}

public enum eEQUIPMENT_DETAIL_POSITION {
    NONE  =  0,
    MOUTH  =  1,
}

public enum eSKILL_ACT_TYPE {
    none  =  0,
}

/// <summary>
/// Avatar sex as AvatarDesc.sex holds it: 1 is male, 2 female.
/// </summary>
public enum eSEX {
    NONE  =  0,
    MALE  =  1,
    FEMALE  =  2,
}

/// <summary>
/// A weapon's skill slot group (entityEquipmentWeapon.skillCategory): 0 is no slot, 6 the growth
/// slot; euiSkillBuildup and euiEquipmentEvolution skip the same two values as bare numbers.
/// </summary>
public enum eSKILL_GROUP {
    none  =  0,
    growth  =  6,
}

public enum eTransIndex {
    Head  =  0,
}

public enum TIMESPAN {
    BATTLE  =  0,
    CHEST  =  1,
    FRENDBATTLE  =  2,
}

public enum eMapLVType {
    Level1  =  1,
    Level2  =  2,
}

public enum eAvatarParty {
    MAX_MEMBER  =  4,
}

public enum eENCOUNT_TYPE {
    NORMAL  =  0,
    TREAABLE  =  1,
}

public enum eFriendProgressType {
    None  =  0,
}

/// <summary>
/// Sort settings slots, one per sort scene of eWORKID (SORTSCENE_HOME_EQUIP_WEAPON ..
/// SORTSCENE_MISSION_FOOD).
/// </summary>
public enum eINFOSORTID {
    Max  =  eWORKID.SORTSCENE_MISSION_FOOD - eWORKID.SORTSCENE_HOME_EQUIP_WEAPON + 1,
}

/// <summary>
/// The flags of one sort settings slot, in the order infoSort.Setup reads them.
/// </summary>
public enum eINFOPOINT {
    DISP_SKILL  =  0,
    FILTER0  =  1,
    FILTER1  =  2,
    FILTER2  =  3,
    FILTER3  =  4,
    FILTER4  =  5,
    SORT_PRIORITY  =  6,
    Max  =  7,
}

public enum eOBJECT_ACCESS_METHOD {
    Move  =  0,
}

public enum eOBJECT_TYPE {
    Monster  =  0,
}

/// <summary>
/// A monster's two draw sizes: walking on the map and in battle.
/// </summary>
public static class Monster {
    public enum eDrawType {
        Walk  =  0,
        Battle  =  1,
        Num  =  2,
    }
}
