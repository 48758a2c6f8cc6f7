/// <summary>
/// Raw record layouts follow, each one row of a master table as read from the cache; field names
/// match the record keys and should not be renamed.
/// </summary>
public class achievement_mast_raw
{
	/// <summary>
	/// Records are looked up by this string. dbUtil.GetString turns a missing or empty value into
	/// its initial value, so a blank id column reads as null rather than as an empty string.
	/// </summary>
	public string id;
	/// <summary>
	/// Integer columns are long and decimal columns are float throughout these layouts; an entity
	/// narrows them when it copies them.
	/// </summary>
	public long valid;
	public long listPos;
	public string nameId;
	public string textId;
	public long clear;
	public long clearNum;
	public long rewardGem;
	/// <summary>
	/// The two achievement ids are separate string columns, one per platform. Either can arrive as
	/// null when an empty cell is read through GetString.
	/// </summary>
	public string achievementIdApple;
	public string achievementIdGoogle;
}
public class active_skill_mast_raw
{
	public string id;
	public long valid;
	public long skillOrb;
	public long skillCategory;
	public long addInfo;
	public long skillRank;
	public long equipmentCategory;
	public long count;
	public long maxLvCount;
	public string fireEffectId;
	public string fireSeId;
	public string effectId;
	/// <summary>
	/// The second effect id and the second sound id are optional columns. Read through GetString,
	/// an empty cell becomes null, so code using them has to allow for null.
	/// </summary>
	public string effectId2;
	public string seId;
	public string seId2;
	public string damageSeId;
	public long atkType;
	public string message;
	public string message2;
	public long actionGroup;
	public long normalAtk;
	public long motionKind;
	public string actionId1;
	public string actionId2;
	public long critical;
	/// <summary>
	/// These three times hold decimal values and need GetFloat. GetInt or GetLong on 0.5 fails to
	/// parse and gives the initial value, not 0.
	/// </summary>
	public float actionTime;
	public float recastTime;
	public float maxLvRecastTime;
	public string expType;
	public long maxLv;
	public long buildupExp;
}
public class active_skill_set_mast_raw
{
	public string id;
	public long valid;
	/// <summary>
	/// The four skill slots are separate numbered fields rather than an array, so a set holds at
	/// most four skills. A string slot that is never filled keeps the C# default of null.
	/// </summary>
	public string skillId1;
	public string skillId2;
	public string skillId3;
	public string skillId4;
}
public class area_mast_raw
{
	public string id;
	public long valid;
	public long initialDiscovery;
	public long order;
}
public class avatar_default_mast_raw
{
	public string id;
	public long job;
	public long level;
	public long valid;
	public long scene;
	public string name;
	public long sex;
	public long hair;
	public long hairColorType;
	public long face;
	public long skinColorType;
	public long decalColorType;
	public string weapon;
	public long weaponBuildup;
	/// <summary>
	/// Each weaponSkillIdN pairs with the weaponSkillLevelN of the same number, six pairs in all.
	/// The shield, armour and accessory slots each carry a buildup and a skill level but no skill
	/// id.
	/// </summary>
	public string weaponSkillId1;
	public long weaponSkillLevel1;
	public string weaponSkillId2;
	public long weaponSkillLevel2;
	public string weaponSkillId3;
	public long weaponSkillLevel3;
	public string weaponSkillId4;
	public long weaponSkillLevel4;
	public string weaponSkillId5;
	public long weaponSkillLevel5;
	public string weaponSkillId6;
	public long weaponSkillLevel6;
	public string shield;
	public long shieldBuildup;
	public long shieldSkillLevel;
	public string head;
	public long headBuildup;
	public long headSkillLevel;
	public string upper;
	public long upperBuildup;
	public long upperSkillLevel;
	public string lower;
	public long lowerBuildup;
	public long lowerSkillLevel;
	public string accessory1;
	public long accessory1Buildup;
	public long accessory1SkillLevel;
	public string accessory2;
	public long accessory2Buildup;
	public long accessory2SkillLevel;
}
public class battle_ai_mast_raw
{
	/// <summary>
	/// This table is keyed by aiid, not id.
	/// </summary>
	public string aiid;
	/// <summary>
	/// valid is a long here, as in most layouts. GetBool parses only true or false text, so a
	/// stored 1 has to be read with GetLong or GetInt to come out as set.
	/// </summary>
	public long valid;
	public long type;
	public long no;
	public long prob;
	public long who;
	public long plan;
	public long planX;
	public string planId;
	public long doAction;
	public long doNum;
	public string doSkill;
	public string doAI;
}
public class bg_mast_raw
{
	public string id;
	public long valid;
	public string nearFilename;
	public string midFilename;
	public float midSpeed;
	public string farFilename;
	public float farSpeed;
	public string uiBarFilename;
	public string battleGroundFilename;
	public string battleNearFilename;
	public string battleMidFilename;
	public string battleFarFilename;
	public string battleAnimTrigger;
	public string battleBossBgFilename;
	public float battlePosOffsetY;
	public float battlePosOffsetZ;
	public float battleTreasureY;
	public float battleTreasureZ;
	public long bossHideWalk;
}
public class buildup_mast_raw
{
	public string id;
	public long valid;
	public string version;
	public string memo;
	public string kind;
	public float dispRate;
	/// <summary>
	/// Both bounds are longs. Narrowing either one to int in an entity wraps any value above
	/// 2147483647; for example, 3000000000 becomes -1294967296.
	/// </summary>
	public long beginDt;
	public long endDt;
}
/// <summary>
/// Holds no fields, so a record reads as an empty object.
/// </summary>
public class buildup_success_mast_raw
{
}
public class cacheEncryptFileMap_raw
{
	/// <summary>
	/// Unlike most layouts here, this one has neither an id field nor a valid field.
	/// </summary>
	public string srcPath;
	public long obfuscate;
	public long encrypt;
	public long compress;
	public long priority;
	public string group;
	public string destName;
	public string destPath;
	/// <summary>
	/// size is a long, so sizes past the int range still fit. hash is kept as text.
	/// </summary>
	public long size;
	public string hash;
}
public class cacheMsgBG_raw
{
	public string id;
	public long valid;
	public string bgId;
	public string outsideFilename;
}
public class cacheObjDiscovery_raw
{
	public string id;
	public long valid;
    /// <summary>
    /// The eight relId fields are fixed slots. A record with fewer relations leaves the later ones
    /// unset, which for a string field means null.
    /// </summary>
    public string relId1;
    public string relId2;
    public string relId3;
    public string relId4;
    public string relId5;
    public string relId6;
    public string relId7;
    public string relId8;
}
public class cacheSoundId_raw
{
	/// <summary>
	/// This table is keyed by soundId, and cacheSound_raw below is keyed by filename, rather than
	/// by id.
	/// </summary>
	public string soundId;
	public long valid;
	public long play;
	public string filename;
}
public class cacheSoundRegist_raw
{
	public string id;
	public long valid;
	public string soundId;
}
public class cacheSound_raw
{
	public string filename;
	public long valid;
	public long kind;
	public long loadType;
	public float volume;
	public long includeApp;
}
public class cacheStatusChange_raw
{
	public string id;
	public long valid;
	public long param;
	public long param2;
	public string successUpMsg;
	public string successUpMsgOwn;
	public string successDownMsg;
	public string successDownMsgOwn;
	public string invokeMsg;
	public string expireMsg;
	public string addUpMsg;
	public string addDownMsg;
	public string limitAddUpMsg;
	public string limitAddDownMsg;
	/// <summary>
	/// Each of the ten message fields above has a twin with an E suffix, and the twins line up by
	/// name. Only the success messages have Own variants.
	/// </summary>
	public string successUpMsgE;
	public string successUpMsgEOwn;
	public string successDownMsgE;
	public string successDownMsgEOwn;
	public string invokeMsgE;
	public string expireMsgE;
	public string addUpMsgE;
	public string addDownMsgE;
	public string limitAddUpMsgE;
	public string limitAddDownMsgE;
	public long kindUp;
	public long kindDown;
	public string effectPosId;
	public string effectPosId2;
	public string effectNegId;
	public string effectNegId2;
	public string loopEftPosId;
	public string loopEftNegId;
	public string sePosId;
	public string sePosId2;
	public string seNegId;
	public string seNegId2;
	public long effectPriority;
	public string iconId;
	public long iconPattern;
	public long motionPattern;
	public long invokeTiming;
	public long countTiming;
	public long clearEndBattle;
	public long clearDead;
	public long clearStop;
	public long etcValue;
	public long pattern;
	/// <summary>
	/// Four numbered groups of rate, add, turn and probability follow, numbered 0, 1, 3 and 4. No
	/// fields carry the number 2.
	/// </summary>
	public float valueRate0;
	public float valueAdd0;
	public long turn0;
	public long probability0;
	public float valueRate1;
	public float valueAdd1;
	public long turn1;
	public long probability1;
	public float valueRate3;
	public float valueAdd3;
	public long turn3;
	public long probability3;
	public float valueRate4;
	public float valueAdd4;
	public long turn4;
	public long probability4;
	public float executeRate;
	/// <summary>
	/// message is a long here, unlike the string message fields earlier in this layout.
	/// </summary>
	public long message;
}
public class cacheTriggerSkillAction_raw
{
	public string id;
	public long valid;
	public long range;
	public long skillKind;
	/// <summary>
	/// hitRate and the value fields each have a maxLv counterpart, and the value fields also have a
	/// normal-prefixed set. All eight value fields are floats.
	/// </summary>
	public float hitRate;
	public float maxLvHitRate;
	public long target;
	public long content;
	public string statusId;
	public float valueRate;
	public float maxLvValueRate;
	public float valueAdd;
	public float maxLvValueAdd;
	public float normalValueRate;
	public float normalMaxLvValueRate;
	public float normalValueAdd;
	public float normalMaxLvValueAdd;
	public long element;
	/// <summary>
	/// The field Widt is spelled as the source key is, and renaming it would break reading.
	/// </summary>
	public float Widt;
	public long minValue;
	public long maxValue;
	public long drawMiss;
}
public class cacheVehicle_raw
{
	public string id;
	/// <summary>
	/// valid is read but entityVehicle never copies it over.
	/// </summary>
	public long valid;
	public long transport;
	public string labelMsgId;
	public string vehicleImage;
	public float speed;
	public float accelTime;
	public float rotDegPerSec;
	public float cameraOffsetX;
	public float cameraOffsetY;
	public float cameraOffsetZ;
	public float encountOffset;
	public string bg;
	public string bgmSoundId;
}
public class chapter_mast_raw
{
	/// <summary>
	/// Has no single id; category and chapterId together identify a record.
	/// </summary>
	public long category;
	public long chapterId;
	public long valid;
	public long subCategory;
	public long order;
	public string imageFilename;
	public string msgidInfo;
	public string msgidName;
	public string msgidText;
	/// <summary>
	/// Three item slots follow, each an item id with a count of the same number.
	/// </summary>
	public string itemId1;
	public long itemCnt1;
	public string itemId2;
	public long itemCnt2;
	public string itemId3;
	public long itemCnt3;
	public string lookObjectId;
}
public class class_mast_raw
{
	/// <summary>
	/// Unlike most tables, the id here is numeric.
	/// </summary>
	public long id;
	public long valid;
	public string requiredItemId;
	public long rebirthCap;
	public long levelCap;
	public long equipKind;
}
/// <summary>
/// Rows are keyed by class, rebirth and level together.
/// </summary>
public class class_skill_mast_raw
{
	public long classId;
	public long rebirth;
	public long level;
	public long valid;
	/// <summary>
	/// Each trigger skill and each passive skill comes as a long id plus a string, with tLevel1 and
	/// pLevel1 holding their levels.
	/// </summary>
	public long skillTrigger1Id;
	public string skillTrigger1;
	public long tLevel1;
	public long skillPassive1Id;
	public string skillPassive1;
	public long pLevel1;
	public string skillLabel;
}
/// <summary>
/// A single int placeholder field.
/// </summary>
public class dummy_mast_raw
{
	public int dummy;
}
public class dungeon_disp_mast_raw
{
	public string id;
	public long index;
	public string tag;
	public long valid;
	public long startDt;
	public long endDt;
	/// <summary>
	/// One long column per weekday follows, sun through sat in that order.
	/// </summary>
	public long sun;
	public long mon;
	public long tue;
	public long wed;
	public long thu;
	public long fri;
	public long sat;
	/// <summary>
	/// The start time is split into an hour and a minute, and termMinute is a separate count of
	/// minutes.
	/// </summary>
	public long startHour;
	public long startMinute;
	public long termMinute;
}
/// <summary>
/// Keyed by objectId; the ten numbered spawn groups share one layout, and interval11 has no
/// matching group fields.
/// </summary>
public class dungeon_mast_raw
{
	public string objectId;
	public long index;
	public long valid;
	public string caption;
	public string description;
	public long type;
	public string routeObjectIdS;
	public string routeObjectIdE;
	public string vehicleId;
	public long vehicleMaterial;
	public string vehicleDBId;
	public long difficulty;
	public long rank;
	public long stamina;
	public string itemId;
	public long itemCnt;
	public string bg;
	/// <summary>
	/// Two enemy slots each pair an enemy id with a count.
	/// </summary>
	public string enemyId1;
	public long enemyNum1;
	public string enemyId2;
	public long enemyNum2;
	public long interval1;
	public long appearType1;
	public long appearNodeId1;
	public string effectFilename1;
	public string encounter1;
	public long interval2;
	public long appearType2;
	public long appearNodeId2;
	public string effectFilename2;
	public string encounter2;
	public long interval3;
	public long appearType3;
	public long appearNodeId3;
	public string effectFilename3;
	public string encounter3;
	public long interval4;
	public long appearType4;
	public long appearNodeId4;
	public string effectFilename4;
	public string encounter4;
	public long interval5;
	public long appearType5;
	public long appearNodeId5;
	public string effectFilename5;
	public string encounter5;
	public long interval6;
	public long appearType6;
	public long appearNodeId6;
	public string effectFilename6;
	public string encounter6;
	public long interval7;
	public long appearType7;
	public long appearNodeId7;
	public string effectFilename7;
	public string encounter7;
	public long interval8;
	public long appearType8;
	public long appearNodeId8;
	public string effectFilename8;
	public string encounter8;
	public long interval9;
	public long appearType9;
	public long appearNodeId9;
	public string effectFilename9;
	public string encounter9;
	public long interval10;
	public long appearType10;
	public long appearNodeId10;
	public string effectFilename10;
	public string encounter10;
	public long interval11;
	/// <summary>
	/// Three boss slots follow, each an id with its own hp value.
	/// </summary>
	public string boss1;
	public long bossHp1;
	public string boss2;
	public long bossHp2;
	public string boss3;
	public long bossHp3;
	public long bossFinishKind;
	public long dropProb;
	public string dropGroupId;
	public long rewardExp;
	/// <summary>
	/// First-time rewards and replay rewards each have four slots of box, item id and count, laid
	/// out the same way.
	/// </summary>
	public long firstBox1;
	public string firstItemId1;
	public long firstItemNum1;
	public long firstBox2;
	public string firstItemId2;
	public long firstItemNum2;
	public long firstBox3;
	public string firstItemId3;
	public long firstItemNum3;
	public long firstBox4;
	public string firstItemId4;
	public long firstItemNum4;
	public long replayBox1;
	public string replayItemId1;
	public long replayItemNum1;
	public long replayBox2;
	public string replayItemId2;
	public long replayItemNum2;
	public long replayBox3;
	public string replayItemId3;
	public long replayItemNum3;
	public long replayBox4;
	public string replayItemId4;
	public long replayItemNum4;
	/// <summary>
	/// Three mission targets each carry a reward item and count. targetCompleteItemId and its count
	/// stand apart from them.
	/// </summary>
	public string missionTarget1;
	public string targetRewardItemId1;
	public long targetRewardItemCnt1;
	public string missionTarget2;
	public string targetRewardItemId2;
	public long targetRewardItemCnt2;
	public string missionTarget3;
	public string targetRewardItemId3;
	public long targetRewardItemCnt3;
	public string targetCompleteItemId;
	public long targetCompleteItemCnt;
	public string bgmMission;
	public string bgmBattleEnemy;
	public string bgmBattleBoss;
	public string bgmResult;
	public long dailyMission;
	public long multiPlay;
	public string multiBonusGroupId;
}
public class effect_mast_raw
{
	public string id;
	public long valid;
	public long basePos;
	public float offsetX;
	public float offsetY;
	public float offsetZ;
	public float delay;
	public float centerDelay;
	/// <summary>
	/// The only bool column in these layouts; every other flag is a long.
	/// </summary>
	public bool loop;
	public string nodeName;
}
public class emotional_stamp_mast_raw
{
	public string id;
	public long valid;
	public string fileName;
	public string anim;
	public long have;
	public string seId;
	public float delayTime;
}
public class encounter_enemy_mast_raw
{
	/// <summary>
	/// Both encounter tables are keyed by teamId, and groupId ties rows together for weighted
	/// picks.
	/// </summary>
	public string teamId;
	public long valid;
	public string groupId;
	public string area;
	public long rare;
	public long weight;
	public string enemy1;
	public string enemy2;
	public string enemy3;
	public long dropProb;
	public string dropGroupId;
}
public class encounter_treasure_mast_raw
{
	public string teamId;
	public long valid;
	public string groupId;
	public string area;
	public long rare;
	public long weight;
	public string treasureBox;
	public string itemType;
	public string itemId1;
	public long itemNum1;
}
public class equipment_mast_raw
{
	public string id;
	/// <summary>
	/// From here the integer columns are int, not long. GetInt on a cell holding 3000000000 fails
	/// to parse and gives the initial value instead of wrapping, whereas a cast from long wraps.
	/// </summary>
	public int valid;
	public int category;
	public int position;
	public int detailPosition;
	public string abId;
	public string setAbId;
	public int curse;
	public int hair;
	public int sex;
	public int str;
	public int agi;
	public int vit;
	public int dex;
	public int maxHp;
	public int maxMp;
	public int mAtk;
	public int mHeal;
	public int atk;
	public int def;
	public string expType;
	public int buildupExp;
	public int special;
	public string addSkill;
	/// <summary>
	/// The int columns in this block keep the source column names as they stand, one value each.
	/// </summary>
	public int mera;
	public int io;
	public int bagi;
	public int hyado;
	public int dein;
	public int doruma;
	public int gira;
	public int zibaria;
	public int honoo;
	public int hubuki;
	public int zaki;
	public int manusa;
	public int doku;
	public int mahotora;
	public int mahoton;
	public int ikihuu;
	public int odorihuu;
	public int konran;
	public int maindo;
	public int mahi;
	public int nemuri;
	public int down;
	public int rukani;
	public int bomie;
	public int fool;
	public int hack;
	public int taihuu;
	public int zanhuu;
}
public class equipment_protectors_mast_raw
{
	/// <summary>
	/// This table is keyed by equipmentId together with itemId.
	/// </summary>
	public string equipmentId;
	public string itemId;
	public int valid;
	public int initialBuildup;
	public string initialSkillId1;
	public int initialSkillLevel1;
	public string initialSkillId2;
	public int initialSkillLevel2;
	public int rare;
	public string buildupUnderId;
	public int buildupLimit;
	public int buildupKind;
	public int buildupValueMax;
	/// <summary>
	/// evolutionId comes with evolutionCnt, evolutionGold and evolutionExp. All three are int, so a
	/// value above 2147483647 in any of them cannot be read through GetInt.
	/// </summary>
	public string evolutionId;
	public int evolutionCnt;
	public int evolutionGold;
	public int evolutionExp;
	public int point;
}
