/// <summary>
/// The numeric values may be stored or compared as integers; keep them when reordering members.
/// </summary>
public enum EnumTimeType {
    Seconds  =  0,
    Minutes  =  1,
    Hours  =  2,
    Days  =  3
}

public enum TreeBase_Kind {
    Tree  =  0,
    Grass  =  1,
    Rock  =  2,
    Flower  =  3,
    Light  =  4
}

public enum TreeBase_ShaderKind {
    Tree  =  0,
    Grass  =  1,
    Rock  =  2,
    Flower  =  3,
    AdjustGrass  =  4
}

/// <summary>
/// Download and load callbacks; the bool return types let the callee report a result back to the
/// caller.
/// </summary>
public delegate void callbackDownloadBegin(string filename);
public delegate bool callbackDownloadEnd(string filename);
public delegate void callbackLoaded(ExternalRequest er);
public delegate bool callbackVerifyFileHash(string fullpath, eLOAD_PATH pathType);

/// <summary>
/// NUM equals the count of real members and can size arrays indexed by this enum.
/// </summary>
public enum eACHIEVEMENT_TYPE {
    CLEAR_QUEST  =  0,
    BUILDUP_WEAPON  =  1,
    BUILDUP_PROTECTOR  =  2,
    BUILDUP_SKILLORB  =  3,
    GET_GOLD  =  4,
    GET_SILVER_TREASUREBOX  =  5,
    NUM  =  6,
}

public enum eBAI_ACTION {
    USE_ITEM  =  0,
    USE_SKILL  =  1,
}

/// <summary>
/// NUM is 32, one past the last action; add new actions before it and move NUM up.
/// </summary>
public enum eBAI_DOACTION {
    NONE  =  0,
    GOTO  =  1,
    ATK  =  2,
    SKILL  =  3,
    HP_RECOVER_SKILL_MAX  =  4,
    HP_RECOVER_SKILL_MIN  =  5,
    HP_RECOVER_ITEM_MAX  =  6,
    HP_RECOVER_ITEM_MIN  =  7,
    MP_RECOVER_ITEM_MAX  =  8,
    MP_RECOVER_ITEM_MIN  =  9,
    ATTACK_SKILL  =  10,
    HEAL_SKILL  =  11,
    RESURRECTION_SKILL  =  12,
    PARAM_FRIEND_SKILL  =  13,
    PARAM_ENEMY_SKILL  =  14,
    ACTION_FRIEND_SKILL  =  15,
    ACTION_ENEMY_SKILL  =  16,
    ACTION_GUARD_SKILL  =  17,
    ETC_FRIEND_SKILL  =  18,
    ETC_ENEMY_SKILL  =  19,
    SET_TARGET  =  20,
    FORCE_USE_SKILL  =  21,
    ATTACK_RANDOM  =  22,
    USE_SPECIALSKILL  =  23,
    GOTO_AI  =  24,
    WORK_ADD  =  25,
    WORK_SET  =  26,
    RECAST_SET  =  27,
    INTERVAL_SET  =  28,
    SPSKILL_USE  =  29,
    WAIT_OTHER_SPSKILL  =  30,
    SPSKILL_NON_ACTION  =  31,
    NUM  =  32,
}

/// <summary>
/// NUM is 37 and marks the end of the plan list, so new plans go before it.
/// </summary>
public enum eBAI_PLAN {
    NONE  =  0,
    HP_MAX  =  1,
    HP_MIN  =  2,
    HP_G_XP  =  3,
    HP_L_XP  =  4,
    HP_G_X  =  5,
    HP_L_X  =  6,
    MP_MAX  =  7,
    MP_MIN  =  8,
    MP_G_XP  =  9,
    MP_L_XP  =  10,
    MP_G_X  =  11,
    MP_L_X  =  12,
    UNIT_G_X  =  13,
    UNIT_L_X  =  14,
    DEF_MAX  =  15,
    DEF_MIN  =  16,
    DIE_L_XATK  =  17,
    RAND_F_E  =  18,
    DEAD  =  19,
    MUCH_SUPPORT  =  20,
    ATK_MAX  =  21,
    ATK_MIN  =  22,
    MUCH_SUPPORT_GROUP  =  23,
    USE_SPECIALSKILL  =  24,
    BEFORE_SKILL  =  25,
    RECEIVE_SKILL  =  26,
    NOT_MUCH_SUPPORT  =  27,
    MUCH_SUPPORT_PARAM  =  28,
    NOT_MUCH_SUPPORT_PARAM  =  29,
    BEFORE_SKILL_TARGET  =  30,
    WORK_G_X  =  31,
    WORK_L_X  =  32,
    WORK_EQ_X  =  33,
    WORK_NEQ_X  =  34,
    CHARGE_ALLRANGE_SKILL  =  35,
    NON_USE_SPSKILL  =  36,
    NUM  =  37,
}

public enum eBAI_TYPE {
    NORMAL  =  0,
    INTERRUPT  =  1,
    NUM  =  2,
}

public enum eBAI_WHO {
    OWN  =  0,
    FRIEND  =  1,
    ENEMY  =  2,
    ALL  =  3,
    BOSS  =  4,
    DEAD_FRIEND  =  5,
    DEAD_ENEMY  =  6,
}

/// <summary>
/// FRIEND_NUM and ENEMY_NUM are both 4 and share values with other members, so enemy slots start at
/// 4 and NUM is 8. NONE is -1 for no slot.
/// </summary>
public enum eBATTLE_INDEX {
    FRIEND1  =  0,
    FRIEND2  =  1,
    FRIEND3  =  2,
    FRIEND4  =  3,
    ENEMY1  =  4,
    ENEMY2  =  5,
    ENEMY3  =  6,
    ENEMY4  =  7,
    NUM  =  8,
    FRIEND_NUM  =  4,
    ENEMY_NUM  =  4,
    NONE  =  -1,
}

public enum eBATTLE_OPERATIONS {
    GANGAN  =  0,
    MINNA  =  1,
    INOTI  =  2,
    JUMON  =  3,
    KOROSI  =  4,
    NUM  =  5,
}

public enum eBATTLE_SIDE {
    FRIEND  =  0,
    ENEMY  =  1,
}

public enum eBATTLE_SKILL_CATEGORY {
    NONE  =  0,
    ATTACK  =  1,
    SUPPORT  =  2,
    MAGIC_ATTACK  =  3,
    MAGIC_SUPPORT  =  4,
    PASSIVE  =  5,
    GUARD  =  6,
    CLASS  =  7,
    NUM  =  8,
}

public enum eBATTLE_TARGET {
    ONE  =  0,
    TEAM  =  1,
    FIELD  =  2,
}

public enum eBUILDUP_KIND {
    WEAPON  =  0,
    PROTECTOR  =  1,
    SKILLORB  =  2,
    NUM  =  3,
}

public enum eBUILD_RESULT {
    SUCCESS1  =  0,
    SUCCESS2  =  1,
    SUCCESS3  =  2,
    NUM  =  3,
}

public enum eCLASS {
    BEGINNER  =  0,
    WARRIOR  =  1,
    MAGE  =  2,
    PRIEST  =  3,
    MONK  =  4,
    SAILORA  =  5,
    DANCER  =  6,
    RANGER  =  7,
    PLAYBOY  =  8,
    /// <summary>
    /// VALUE_MAX is 9, the count of classes; NONE is -1 so it can never be a valid index.
    /// </summary>
    VALUE_MAX  =  9,
    NONE  =  -1,
}

public enum eDISCOVERY {
    NONE_KIRA  =  0,
    NONE_ICON  =  1,
    NONE_OBJ  =  2,
    UNKNOWN_KIRA  =  3,
    UNKNOWN_ICON  =  4,
    UNKNOWN_OBJ  =  5,
    COMPLETED  =  6,
}

public enum eEQUIPMENT_BUILDUP_KIND {
    NONE  =  0,
    ATK  =  1,
    DEF  =  2,
}

/// <summary>
/// INVALID is 0 and NONE is 21, two distinct non-category values; Num is 22.
/// </summary>
public enum eEQUIPMENT_CATEGORY {
    INVALID  =  0,
    WP_SWORD  =  1,
    WP_AXE  =  2,
    WP_HAMMER  =  3,
    WP_SPEAR  =  4,
    WP_DAGGER  =  5,
    WP_ROD  =  6,
    WP_WHIP  =  7,
    WP_FAN  =  8,
    WP_STICK  =  9,
    WP_CLAW  =  10,
    WP_BOOMERANG  =  11,
    WP_BOW  =  12,
    EQ_LIGHT_HELMET  =  13,
    EQ_LIGHT_UP_ARMOR  =  14,
    EQ_LIGHT_LOW_ARMOR  =  15,
    EQ_HEAVY_HELMET  =  16,
    EQ_HEAVY_UP_ARMOR  =  17,
    EQ_HEAVY_LOW_ARMOR  =  18,
    EQ_SHIELD  =  19,
    EQ_ACCESSORY  =  20,
    NONE  =  21,
    Num  =  22,
}

public enum eEQUIPMENT_HAIR {
    NOEFFECT  =  0,
    NONE  =  1,
    VIEW  =  2,
}

public enum eEQUIPMENT_PART {
    WEAPON  =  0,
    SHIELD  =  1,
    HEAD  =  2,
    UPBODY  =  3,
    LOWBODY  =  4,
    ACCESSORY  =  5,
    VALUE_MAX  =  6,
}

/// <summary>
/// Two accessory slots against one accessory part, so the slot count 7 is one more than the part
/// count 6.
/// </summary>
public enum eEQUIPMENT_SLOT {
    WEAPON  =  0,
    SHIELD  =  1,
    HEAD  =  2,
    UPBODY  =  3,
    LOWBODY  =  4,
    ACCESSORY_01  =  5,
    ACCESSORY_02  =  6,
    VALUE_MAX  =  7,
}

public enum eEnable {
    FALSE  =  0,
    TRUE  =  1,
}

/// <summary>
/// Struct of int constants instead of an enum, so values compare with plain ints without casts.
/// </summary>
public struct eFLOOR {
    public const int B1  =  0;
    public const int F1  =  1;
}

public enum eFontBitmap {
    Dot  =  0,
    Number  =  1,
}

public enum eFontDynamic {
    DQ  =  0,
    Earth  =  1,
}

public enum eITEMCATEGORY {
    G  =  0,
    TOOL  =  1,
    MATERIAL  =  2,
    EQUIPMENT  =  3,
    IMPORTANT  =  4,
    FOOD  =  5,
    SKILL  =  6,
    NUM  =  7,
}

public enum eITEMCATEGORY_SUB {
    G  =  0,
    GEM  =  1,
    MEDAL  =  2,
    RANK  =  3,
    QUEST  =  4,
    TREASURE_BOX  =  5,
    OTHER  =  6,
}

public enum eITEMSORTFILTER {
    FILTER0  =  0,
    FILTER1  =  1,
    FILTER2  =  2,
    FILTER3  =  3,
    FILTER4  =  4,
    NUM  =  5,
}

public enum eITEMSORTGROUP {
    WEAPON  =  0,
    PROTECTOR  =  1,
    SKILLORB  =  2,
    TOOL  =  3,
    NUM  =  4,
}

public enum eITEMUNIT {
    NONE  =  0,
    G  =  1,
    KO  =  2,
    MAI  =  3,
    P  =  4,
}

public struct eLABELICON {
    public const int NONE  =  0;
    public const int NORMAL  =  1;
    public const int GIMMICK  =  2;
    public const int DUNGEON  =  3;
    public const int SHIP  =  4;
    public const int INFORMATION  =  5;
    public const int DUNGEONSUB  =  6;
    public const int TALK  =  7;
}

public enum eLABELKIND {
    NONE  =  0,
    CONTINENT  =  1,
    SEA  =  2,
    COUNTRY  =  3,
    CITY  =  4,
    PLACE  =  5,
    FRIEND  =  6,
    MONSTER  =  7,
    EVENT  =  8,
    NUM  =  9,
}

public enum eLISTSORT {
    ID_ASC  =  0,
    ID_DESC  =  1,
    OBTAINING_ASC  =  2,
    OBTAINING_DESC  =  3,
    HAVE_ASC  =  4,
    HAVE_DESC  =  5,
    RARE_DESC  =  6,
    RANK_DESC  =  7,
    ATK_DESC  =  8,
    DEF_DESC  =  9,
    RARE_ASC  =  10,
    RANK_ASC  =  11,
    SKILLLV_ASC  =  12,
    SKILLLV_DESC  =  13,
    BUILDUP_ASC  =  14,
    BUILDUP_DESC  =  15,
    BOOKNO_ASC  =  16,
    NUM  =  17,
}

public enum eLOAD_FILEMAP {
    NONE  =  0,
    FAST  =  1,
    TITLE  =  2,
    TITLE_AUTO  =  3,
    DOWNLOAD  =  4,
    CHARMAKE  =  5,
    CHARMAKE_AUTO  =  6,
    OBJECT  =  7,
    TERRAIN_MIN  =  8,
    TOPMENU  =  9,
    SOUND  =  10,
    TUTORIAL_AUTO  =  11,
    TERRAIN  =  12,
    MOVIE  =  13,
    LND_001  =  14,
    LND_002  =  15,
    LND_003  =  16,
    LND_004  =  17,
    LND_005  =  18,
    LND_006  =  19,
    LND_007  =  20,
    LND_008  =  21,
    LND_009  =  22,
    LND_010  =  23,
    LND_011  =  24,
    LND_012  =  25,
    NUM  =  26,
}

public enum eLOAD_MODE {
    ASSET  =  0,
    TEXT  =  1,
    ETC  =  2,
}

public enum eLOAD_PATH {
    AUTO  =  0,
    COMMON  =  1,
    TERRAIN  =  2,
    WIN  =  3,
    MAC  =  4,
    ANDROID  =  5,
    IPHONE  =  6,
}

/// <summary>
/// Priority steps are 10 apart, which leaves room for values in between.
/// </summary>
public struct eLOAD_PRIORITY {
    public const int TOP  =  0;
    public const int VHI  =  10;
    public const int HI  =  20;
    public const int DEFAULT  =  30;
    public const int LO  =  40;
    public const int VLO  =  50;
}

public enum eMAINTENANCE {
    AGO1  =  0,
    AGO5  =  1,
    AGO10  =  2,
    AGO30  =  3,
    AGO60  =  4,
    NUM  =  5,
}

public enum eMATERIAL {
    PLAIN  =  0,
    FOREST  =  1,
    WILDERNESS  =  2,
    DESERT  =  3,
    MOUNTAIN  =  4,
    SNOW  =  5,
    MARSH  =  6,
    LAVA  =  7,
    SEA  =  8,
    NUM  =  9,
}

public enum eMISSION_TYPE {
    FIELD  =  0,
    DUNGEON  =  1,
}

public enum eMIT_AttackKind {
    All  =  0,
    Attack  =  1,
    SpecialAttack  =  2,
    SpecialSupport  =  3,
    MagicAttack  =  4,
    MagicSupport  =  5,
    SkillID  =  6,
}

public enum eMIT_Category {
    None  =  0,
    Battle  =  1,
    Equip  =  2,
    Team  =  3,
    Reward  =  4,
    Clear  =  5,
}

public enum eMIT_ClearKind {
    None  =  0,
    UseItem  =  1,
    BossTurn  =  2,
    Turn  =  3,
    SkillFinishCount  =  4,
}

/// <summary>
/// The one member is 22, one past eEQUIPMENT_CATEGORY.Num - 1, so it cannot clash with a category
/// value.
/// </summary>
public enum eMIT_Equipment {
    EqupID  =  22,
}

public enum eMIT_Item {
    None  =  0,
    Normal  =  1,
    Rare  =  2,
    Nouse1  =  3,
    Nouse2  =  4,
    ItemID  =  5,
}

public enum eMIT_Scene {
    Use  =  0,
    Damage  =  1,
    LastAttack  =  2,
    LastBattleAttack  =  3,
}

public enum eMIT_Success {
    Fail  =  0,
    Success  =  1,
}

public enum eMIT_TargetKind {
    All  =  0,
    NotBoss  =  1,
    Boss  =  2,
    Friend  =  3,
    Enemy  =  4,
    EnemyID  =  5,
}

/// <summary>
/// Member values match the counts they name: One is 1, up to 4, and All is 5 while Anybody is 0.
/// </summary>
public enum eMIT_Team {
    Anybody  =  0,
    One  =  1,
    Two  =  2,
    Three  =  3,
    For  =  4,
    All  =  5,
}

public enum eMONSTER_SIZE {
    RS  =  0,
    RM  =  1,
    RL  =  2,
    LL  =  3,
}

public enum eMULTI_LEAVE_ERROR {
    NONE  =  0,
    KICK  =  1,
    BREAKUP  =  2,
    TIMEOUT  =  3,
    ROOM  =  4,
    ENTER  =  5,
    FULL  =  6,
    MAX  =  7,
}
