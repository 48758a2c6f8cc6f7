/// <summary>
/// Plain data holders: every class here has only public fields, with no methods, constructors or
/// initializers, so a new instance starts with null strings and zero numbers until something
/// assigns them. Repeated data is laid out as numbered fields rather than arrays, for example exp1
/// to exp99, or itemId1 with itemCnt1 up to itemId5 with itemCnt5, so code that walks slot n must
/// name each field in turn. Similar names do not always share a type: valid is int in two classes
/// and long in every other class that has it, so values moved between classes may need explicit
/// casts.
/// </summary>
public class equipment_weapon_mast_raw {
    public string equipmentId;
    public string itemId;
    /// <summary>
    /// Declared int here, unlike the long valid used by most other classes, so assigning one of
    /// those values to this field needs a cast.
    /// </summary>
    public int valid;
    /// <summary>
    /// Fourteen separate slots, pheno1 to pheno14, rather than an array; there is no pheno0, so a
    /// loop index i from 1 to 14 maps to the field pheno{i}.
    /// </summary>
    public int pheno1;
    public int pheno2;
    public int pheno3;
    public int pheno4;
    public int pheno5;
    public int pheno6;
    public int pheno7;
    public int pheno8;
    public int pheno9;
    public int pheno10;
    public int pheno11;
    public int pheno12;
    public int pheno13;
    public int pheno14;
    public int initialBuildup;
    /// <summary>
    /// Six initialSkillId and initialSkillLevel pairs matched by suffix: initialSkillLevel1 belongs
    /// to initialSkillId1, and so on through slot 6.
    /// </summary>
    public string initialSkillId1;
    public int initialSkillLevel1;
    public string initialSkillId2;
    public int initialSkillLevel2;
    public string initialSkillId3;
    public int initialSkillLevel3;
    public string initialSkillId4;
    public int initialSkillLevel4;
    public string initialSkillId5;
    public int initialSkillLevel5;
    public string initialSkillId6;
    public int initialSkillLevel6;
    /// <summary>
    /// These category and rank pairs start at 2 and run to 6, so, unlike the initialSkill slots,
    /// there is no skillCategory1 or skillRank1.
    /// </summary>
    public int skillCategory2;
    public int skillRank2;
    public int skillCategory3;
    public int skillRank3;
    public int skillCategory4;
    public int skillRank4;
    public int skillCategory5;
    public int skillRank5;
    public int skillCategory6;
    public int skillRank6;
    /// <summary>
    /// A byte holds only 0 to 255, and a wider value cast in unchecked code wraps, so (byte)300
    /// stores 44. item_mast_raw keeps rare as an int and the treasure box classes keep it as a
    /// long.
    /// </summary>
    public byte rare;
    public string buildupUnderId;
    public byte buildupLimit;
    public byte buildupKind;
    public int buildupValueMax;
    public string evolutionId;
    /// <summary>
    /// Also a byte, like buildupLimit and buildupKind, so these three share the 0 to 255 range
    /// while evolutionGold and evolutionExp beside them are ints.
    /// </summary>
    public byte evolutionCnt;
    public int evolutionGold;
    public int evolutionExp;
    public int point;
}

/// <summary>
/// Ninety-nine long slots, exp1 to exp99, with no exp0. A long holds values past int.MaxValue,
/// 2,147,483,647, which an int field could not take without a narrowing cast.
/// </summary>
public class exp_mast_raw {
    public string expId;
    public long valid;
    public long exp1;
    public long exp2;
    public long exp3;
    public long exp4;
    public long exp5;
    public long exp6;
    public long exp7;
    public long exp8;
    public long exp9;
    public long exp10;
    public long exp11;
    public long exp12;
    public long exp13;
    public long exp14;
    public long exp15;
    public long exp16;
    public long exp17;
    public long exp18;
    public long exp19;
    public long exp20;
    public long exp21;
    public long exp22;
    public long exp23;
    public long exp24;
    public long exp25;
    public long exp26;
    public long exp27;
    public long exp28;
    public long exp29;
    public long exp30;
    public long exp31;
    public long exp32;
    public long exp33;
    public long exp34;
    public long exp35;
    public long exp36;
    public long exp37;
    public long exp38;
    public long exp39;
    public long exp40;
    public long exp41;
    public long exp42;
    public long exp43;
    public long exp44;
    public long exp45;
    public long exp46;
    public long exp47;
    public long exp48;
    public long exp49;
    public long exp50;
    public long exp51;
    public long exp52;
    public long exp53;
    public long exp54;
    public long exp55;
    public long exp56;
    public long exp57;
    public long exp58;
    public long exp59;
    public long exp60;
    public long exp61;
    public long exp62;
    public long exp63;
    public long exp64;
    public long exp65;
    public long exp66;
    public long exp67;
    public long exp68;
    public long exp69;
    public long exp70;
    public long exp71;
    public long exp72;
    public long exp73;
    public long exp74;
    public long exp75;
    public long exp76;
    public long exp77;
    public long exp78;
    public long exp79;
    public long exp80;
    public long exp81;
    public long exp82;
    public long exp83;
    public long exp84;
    public long exp85;
    public long exp86;
    public long exp87;
    public long exp88;
    public long exp89;
    public long exp90;
    public long exp91;
    public long exp92;
    public long exp93;
    public long exp94;
    public long exp95;
    public long exp96;
    public long exp97;
    public long exp98;
    public long exp99;
}

public class food_mast_raw {
    public string id;
    public long valid;
    /// <summary>
    /// Two string slots, effective1 and effective2, with no count fields paired with them.
    /// </summary>
    public string effective1;
    public string effective2;
    public string triggerMsgId;
    public string invokeMsgId;
}

public class food_set_mast_raw {
    public string id;
    public string memo;
    /// <summary>
    /// Both are plain longs; this class fixes neither their unit nor their order.
    /// </summary>
    public long startDt;
    public long endDt;
    public long valid;
    public string version;
    /// <summary>
    /// Four food id slots; a slot that is never assigned stays null rather than holding an empty
    /// string.
    /// </summary>
    public string foodId1;
    public string foodId2;
    public string foodId3;
    public string foodId4;
}

public class hardware_mast_raw {
    public string deviceName;
    public long valid;
    public long SSAO;
    public long shadow;
    public long objShadow;
    public long charaShadow;
    public long seaBump;
    public long seaShoal;
    public long seaRim;
    public long cloudCount;
    public long terrainObjDensity;
    /// <summary>
    /// The only float in the class; every other setting besides deviceName is declared as a long.
    /// </summary>
    public float shadowBias;
    public long graphicsLevel;
    public long hangupTime;
}

public class invite_mast_raw {
    public string id;
    public long valid;
    public string imagePath;
    public string imagePath2;
    public string messageTemplateId;
    public string itemId;
    public long itemCnt;
    /// <summary>
    /// Named beginDt here rather than startDt, as in the food and mystery classes, although both
    /// are longs.
    /// </summary>
    public long beginDt;
    public long endDt;
}

public class invite_reward_mast_raw {
    public string inviteId;
    public long inviteCnt;
    public long valid;
    public string messageTemplateId;
    /// <summary>
    /// Five itemId and itemCnt pairs matched by suffix, so itemCnt3 is the count for itemId3;
    /// login_bonus_stamp_mast_raw uses the same five-pair layout.
    /// </summary>
    public string itemId1;
    public long itemCnt1;
    public string itemId2;
    public long itemCnt2;
    public string itemId3;
    public long itemCnt3;
    public string itemId4;
    public long itemCnt4;
    public string itemId5;
    public long itemCnt5;
    public long display;
}

/// <summary>
/// Every numeric field here is an int rather than a long, so valid, rare and both gold prices share
/// the int range.
/// </summary>
public class item_mast_raw {
    public string id;
    public int valid;
    public int category;
    public string iconFilename;
    public int referenceBookNo;
    public int max;
    public int unit;
    public int rare;
    public int sell;
    public int useBattle;
    public int baggageMax;
    public int buyingGoldPrice;
    public int sellingGoldPrice;
}

public class kirakira_mast_raw {
    public string objectId;
    public long valid;
    public string kirakiraGroupId;
}

public class level_mast_raw {
    /// <summary>
    /// The class has no string field; the only values that can tell its rows apart are longs such
    /// as classId, rebirth and level.
    /// </summary>
    public long classId;
    public long valid;
    public long rebirth;
    public long level;
    public long point;
    public long str;
    public long agi;
    public long vit;
    public long dex;
    public long maxHp;
    public long mAtk;
    public long mHeal;
    public long luck;
}

public class login_bonus_card_mast_raw {
    public string id;
    public long valid;
    public long totalCnt;
    public long initial;
    public string imagePath;
    public string nextCardId;
    public string messageTemplateId;
    public long sortOrder;
    public long beginDt;
    public long endDt;
}

public class login_bonus_stamp_mast_raw {
    public string cardId;
    /// <summary>
    /// day is a long kept beside cardId, and the five itemIdN and itemCntN pairs that follow use
    /// the same suffix matching as invite_reward_mast_raw.
    /// </summary>
    public long day;
    public long valid;
    public string getMsgId;
    public string nextMsgId;
    public string itemId1;
    public long itemCnt1;
    public string itemId2;
    public long itemCnt2;
    public string itemId3;
    public long itemCnt3;
    public string itemId4;
    public long itemCnt4;
    public string itemId5;
    public long itemCnt5;
}

public class mission_mast_raw {
    public string id;
    public long valid;
    public long category;
    /// <summary>
    /// Fields are grouped by prefix, btl, equ, tem, itm and clr, and each group keeps its own kind,
    /// id, number or success fields next to one another.
    /// </summary>
    public long btlTargetKind;
    public string btlEnemyId;
    public long btlActionKind;
    public string btlSkillId;
    public long btlScene;
    public long btlSuccess;
    public long equItemKind;
    public string equItemId;
    public long equNum;
    public long equSuccess;
    public long temNum;
    public long temSuccess;
    public long itmKind;
    public string itmItemId;
    public long clrKind;
    public long clrNum;
    public long clrSuccess;
}

public class monster_mast_raw {
    public string id;
    public string kindId;
    public long referenceBookNo;
    public long valid;
    public long size;
    public long walkCameraSize;
    public long battleCameraSize;
    public string bossCameraId;
    public float walkDrawSize;
    public float battleDrawSize;
    /// <summary>
    /// Size and camera size values are longs, while walkDrawSize and battleDrawSize are floats, so
    /// fractional sizes fit only in the two draw fields.
    /// </summary>
    public long phenoType;
    public long maxHp;
    public long maxMp;
    public long atk;
    public long def;
    public long agi;
    public long dex;
    public long mAtk;
    public long mHeal;
    public long avoid;
    public long exp;
    public long gold;
    /// <summary>
    /// From mera down to recast the class holds thirty long fields in a row, one per name, with no
    /// array to index them by.
    /// </summary>
    public long mera;
    public long io;
    public long bagi;
    public long hyado;
    public long dein;
    public long doruma;
    public long gira;
    public long zibaria;
    public long honoo;
    public long hubuki;
    public long zaki;
    public long manusa;
    public long doku;
    public long mahotora;
    public long mahoton;
    public long ikihuu;
    public long odorihuu;
    public long konran;
    public long maindo;
    public long mahi;
    public long nemuri;
    public long down;
    public long rukani;
    public long bomie;
    public long fool;
    public long hack;
    public long taihuu;
    public long zanhuu;
    public long curse;
    public long recast;
    public float offset;
    /// <summary>
    /// Skill slots are numbered from 0 here, skill0 to skill4 with skillMotion0 to skillMotion4,
    /// unlike the 1-based slots in most other classes.
    /// </summary>
    public string skill0;
    public long skillMotion0;
    public string skill1;
    public long skillMotion1;
    public string skill2;
    public long skillMotion2;
    public string skill3;
    public long skillMotion3;
    public string skill4;
    public long skillMotion4;
    /// <summary>
    /// Three special skill slots, 0 to 2, each spread over five fields: a skill string, an Ai
    /// string, a long motion and two floats for interval and recast time.
    /// </summary>
    public string spSkill0;
    public string spSkillAi0;
    public long spSkillMotion0;
    public float spSkillInterval0;
    public float spSkillRecastTime0;
    public string spSkill1;
    public string spSkillAi1;
    public long spSkillMotion1;
    public float spSkillInterval1;
    public float spSkillRecastTime1;
    public string spSkill2;
    public string spSkillAi2;
    public long spSkillMotion2;
    public float spSkillInterval2;
    public float spSkillRecastTime2;
    public string battleAi0;
    public string selectSpSkillAi;
    public string callMonsterId;
    public string metamoMonsterId;
    public long knockback;
    public long isSpecial;
}

public class mystery_treasurebox_bonus_mast_raw {
    public string mysteryId;
    public long valid;
    public string itemId;
    public long cnt;
}

public class mystery_treasurebox_fix_mast_raw {
    public string mysteryId;
    public string fixType;
    public long order;
    public string fixValue;
    public long valid;
}

public class mystery_treasurebox_item_mast_raw {
    /// <summary>
    /// id is a long in this class, whereas most classes declare id as a string; mysteryId stays a
    /// string, as in the other mystery_treasurebox classes.
    /// </summary>
    public long id;
    public string itemId;
    public string mysteryId;
    public long category;
    public long rare;
    public long weight;
    public long keepWeight;
    public long valid;
    public long featureFlag;
    public string setId;
    public long startDt;
    public long endDt;
}

public class mystery_treasurebox_mast_raw {
    public string id;
    public long valid;
    public long order;
    public long startDt;
    public long endDt;
    /// <summary>
    /// Three count and price pairs: cnt with price, cntA with priceA, and cntB with priceB, all
    /// longs.
    /// </summary>
    public long cnt;
    public string purchaseId;
    public long price;
    public long cntA;
    public long priceA;
    public long cntB;
    public long priceB;
    public string infoId;
    public long balloonFlag;
}

public class mystery_treasurebox_weight_mast_raw {
    public string mysteryId;
    public long rare;
    public long valid;
    public long point;
    /// <summary>
    /// Five long weights, one per field name, kept alongside mysteryId and rare, so a reader must
    /// choose the field for a given slot by name.
    /// </summary>
    public long weightWeapon;
    public long weightShield;
    public long weightHead;
    public long weightUpbody;
    public long weightLowbody;
}

public class notice_banner_mast_raw {
    /// <summary>
    /// id is a long here rather than a string.
    /// </summary>
    public long id;
    public long valid;
    public string imagePath;
    public long beginDt;
    public long endDt;
}

public class obj_change_mast_raw {
    public string id;
    public long valid;
    public string objKind;
}

public class obj_disp_mast_raw {
    public string id;
    public string tag;
    public long valid;
    public long startDt;
    public long endDt;
    /// <summary>
    /// Seven long fields, sun through sat, one per weekday name, followed by startHour, startMinute
    /// and termMinute. quest_disp_mast_raw repeats this layout field for field but has no beBack or
    /// random.
    /// </summary>
    public long sun;
    public long mon;
    public long tue;
    public long wed;
    public long thu;
    public long fri;
    public long sat;
    public long startHour;
    public long startMinute;
    public long termMinute;
    public long beBack;
    public long random;
}

public class obj_grade_mast_raw {
    public string id;
    public long valid;
    /// <summary>
    /// grade, gold, time and rareProb are all longs, so rareProb holds whole numbers only.
    /// </summary>
    public long grade;
    public string nowInfo;
    public string gradeupInfo;
    public long rareAppeal;
    public long gold;
    public long time;
    public long rareProb;
    public string itemId;
    public long itemCnt;
    public string rareItemId;
    public long rareItemCnt;
}

public class obj_kind_mast_raw {
    public string id;
    public long valid;
    public string path;
    public string actionId;
    public float shadowSize;
    public float dropRadius;
    public float bookScale;
    public float bookOffsetY;
    public float labelOffset;
    public float hitOffsetX;
    public float hitOffsetY;
    public float damageLabelOffsetX;
    public float damageLabelOffsetY;
    public float hpBarOffsetX;
    public float hpBarOffsetY;
    public long unknownIcon;
    public string image;
    public string hiFile;
    public string hiPrefab;
    /// <summary>
    /// hiScale, loScale and baseScale are strings, not floats like the offsets above, so they must
    /// be parsed before they can be used as numbers.
    /// </summary>
    public string hiScale;
    public string loFile;
    public string loPrefab;
    public string loScale;
    public string baseFile;
    public string basePrefab;
    public string baseScale;
}

/// <summary>
/// Declares no fields, so an instance carries no data of its own.
/// </summary>
public class obj_rate_mast_raw {
}

public class obj_scale_mast_raw {
    public string id;
    public long valid;
    public long type;
    /// <summary>
    /// Every distance and angle value is a float, and each of disCutin, disCutoff, disMin and
    /// disMax has an H-suffixed twin.
    /// </summary>
    public float disCutin;
    public float disCutoff;
    public float disCutinH;
    public float disCutoffH;
    public float disMin;
    public float disMax;
    public float disMinH;
    public float disMaxH;
    public float anglePitch;
    public float angleDisMin;
    public float angleDisMax;
    public float zoffsetMin;
    public float zoffsetMax;
}

public class passive_skill_mast_raw {
    public string id;
    public long valid;
    public long skillOrb;
    public long skillRank;
    public long content;
    public string effectCategory;
    /// <summary>
    /// Values come in pairs with maxLv counterparts, valueRate with maxLvValueRate and valueAdd
    /// with maxLvValueAdd, all floats, while maxLv itself is a long.
    /// </summary>
    public float valueRate;
    public float maxLvValueRate;
    public float valueAdd;
    public float maxLvValueAdd;
    public long element;
    public string skillAction;
    public string expType;
    public long maxLv;
    public long buildupExp;
    public long equipKind;
    public long jobKind;
}

public class plant_mast_raw {
    public string id;
    public long valid;
    /// <summary>
    /// plantName is a long, not a string.
    /// </summary>
    public long plantName;
    public long dispRank;
    public string resFile;
    /// <summary>
    /// Three numbered gold slots, expandGold1 to expandGold3, with no slot 0.
    /// </summary>
    public long expandGold1;
    public long expandGold2;
    public long expandGold3;
}

public class product_mast_raw {
    public string itemId;
    public long valid;
    public long deviceType;
    public string productId;
    /// <summary>
    /// yen, coin and coinFree are separate longs kept side by side on the same row.
    /// </summary>
    public long yen;
    public long coin;
    public long coinFree;
}

public class quest_disp_mast_raw {
    public string id;
    public string tag;
    public long valid;
    public long startDt;
    public long endDt;
    public long sun;
    public long mon;
    public long tue;
    public long wed;
    public long thu;
    public long fri;
    public long sat;
    public long startHour;
    public long startMinute;
    public long termMinute;
}

public class quest_mast_raw {
    public string id;
    public long valid;
    public long category;
    public long chapter;
    public long kind;
    public string image;
    public string client;
    public long disp;
    /// <summary>
    /// Three groups of three pairs, dispIdN with dispNumN, clearIdN with clearNumN and rewardIdN
    /// with rewardNumN, with N from 1 to 3; disp and clear are single longs kept beside their
    /// groups.
    /// </summary>
    public string dispId1;
    public long dispNum1;
    public string dispId2;
    public long dispNum2;
    public string dispId3;
    public long dispNum3;
    public string objectId;
    public long clear;
    public string clearId1;
    public long clearNum1;
    public string clearId2;
    public long clearNum2;
    public string clearId3;
    public long clearNum3;
    public string rewardId1;
    public long rewardNum1;
    public string rewardId2;
    public long rewardNum2;
    public string rewardId3;
    public long rewardNum3;
}

public class rank_mast_raw {
    /// <summary>
    /// rank is a long and the class has no string id; its three rewardIdN and rewardNumN pairs use
    /// the same layout as quest_mast_raw.
    /// </summary>
    public long rank;
    public long valid;
    public long point;
    public long staminaMax;
    public long transport;
    public long useHorse;
    public long useShip;
    public long useAirship;
    public long baseSize;
    public string rewardId1;
    public long rewardNum1;
    public string rewardId2;
    public long rewardNum2;
    public string rewardId3;
    public long rewardNum3;
}

public class recipe_mast_raw {
    public string id;
    public long valid;
    public string plantId;
    public string tabId;
    public long listPos;
    public string productGroupId;
    public string productId;
    public long productNum;
    /// <summary>
    /// Four material pairs matched by suffix, mat1Id with mat1Num through mat4Id with mat4Num.
    /// </summary>
    public string mat1Id;
    public long mat1Num;
    public string mat2Id;
    public long mat2Num;
    public string mat3Id;
    public long mat3Num;
    public string mat4Id;
    public long mat4Num;
    public long time;
}

/// <summary>
/// scenario_bg_mast_raw and scenario_chara_mast_raw declare the same three fields with the same
/// types, so a row of one can be copied into the other field by field.
/// </summary>
public class scenario_bg_mast_raw {
    public string id;
    public long valid;
    public string area;
}

public class scenario_chara_mast_raw {
    public string id;
    public long valid;
    public string area;
}

public class terrain_mast_raw {
    public string id;
    public long valid;
    public long priority;
}

/// <summary>
/// A single required item pair, needItemId with needItemNum, unlike the numbered slots in other
/// classes.
/// </summary>
public class trade_mast_raw {
    public string id;
    public long valid;
    public long sort;
    public string itemId;
    public string needItemId;
    public long needItemNum;
}

public class variable_mast_raw {
    public string id;
    public long valid;
    /// <summary>
    /// One field of each type, i as a long, f as a float and s as a string, so a reader picks
    /// whichever field matches the kind of value it expects for this id.
    /// </summary>
    public long i;
    public float f;
    public string s;
}
