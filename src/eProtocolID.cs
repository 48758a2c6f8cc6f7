/// <summary>
/// Holds message identifiers as string constants, each equal to its own name, so a received
/// identifier can be compared or switched on directly against these fields. The names carry the
/// prefixes HC, CH, CC, CS and SS, and test and debug entries sit apart. As C# const fields, the
/// values are copied into each assembly that uses them at compile time, so changing one means
/// rebuilding those users. The class has no instance members, only these constants.
/// </summary>
public class eProtocolID
{
	public const string HC_PLAYER_LIST_PUSH = "HC_PLAYER_LIST_PUSH";
	public const string HC_PLAYER_LOG_PUSH = "HC_PLAYER_LOG_PUSH";

	public const string HC_MULTI_START = "HC_MULTI_START";
	public const string HC_MULTI_START_OK = "HC_MULTI_START_OK";
	public const string HC_MULTI_START_OK_REQUEST = "HC_MULTI_START_OK_REQUEST";
	public const string HC_MULTI_BEGINENCOUNTER = "HC_MULTI_BEGINENCOUNTER";
	public const string HC_MULTI_ENDENCOUNTER = "HC_MULTI_ENDENCOUNTER";
	public const string HC_MULTI_GOAL = "HC_MULTI_GOAL";
	public const string HC_MULTI_GETINCENTIVE = "HC_MULTI_GETINCENTIVE";
	public const string HC_MULTI_HOST_DOWN_NEXT = "HC_MULTI_HOST_DOWN_NEXT";
	public const string HC_MULTI_TOKEN = "HC_MULTI_TOKEN";

	public const string HC_SYNC_RESPON_NONE_KICK = "HC_SYNC_RESPON_NONE_KICK";

	public const string HC_MULTI_KICK = "HC_MULTI_KICK";
	public const string HC_FORCE_END_MULTI = "HC_FORCE_END_MULTI";

	public const string CH_PLAYER_LOG_END = "CH_PLAYER_LOG_END";

	public const string CH_MULTI_BEGIN_REQUEST = "CH_MULTI_BEGIN_REQUEST";

	public const string CH_PLAYER_LIST_GET = "CH_PLAYER_LIST_GET";
	public const string CH_PLAYER_FOOD_GET = "CH_PLAYER_FOOD_GET";

	// reception
	public const string CC_PLAYER_ENTER_NPC = "CC_PLAYER_ENTER_NPC";
	public const string CC_PLAYER_RE_ENTER = "CC_PLAYER_RE_ENTER";
	public const string CC_PLAYER_STAMP = "CC_PLAYER_STAMP";
	public const string CC_PLAYER_TREASUREBOX = "CC_PLAYER_TREASUREBOX";
	public const string CC_PLAYER_TREASURE_OPENFLAG = "CC_PLAYER_TREASURE_OPENFLAG";
	public const string CC_PLAYER_STANDBY = "CC_PLAYER_STANDBY";

	public const string CC_PLAYER_SUSPEND_RESUME = "CC_PLAYER_SUSPEND_RESUME";

	public const string CC_PLAYER_CHANGE_OFF = "CC_PLAYER_CHANGE_OFF";

	public const string CS_PLAYER_LOG_REQ = "CS_PLAYER_LOG_REQ";

	public const string CS_PLAYER_WEPPON_UPDATE = "CS_PLAYER_WEPPON_UPDATE";
	public const string CS_PLAYER_WEPPON_LOADOK = "CS_PLAYER_WEPPON_LOADOK";

	// test messages
	public const string CC_TEST = "CC_TEST";

	// server to server
	public const string SS_PLAYER_ENTER = "SS_PLAYER_ENTER";
	public const string SS_PLAYER_LEAVE = "SS_PLAYER_LEAVE";
	public const string SS_PLAYER_STATUS = "SS_PLAYER_STATUS";
	public const string SS_PLAYER_KICK = "SS_PLAYER_KICK";
	public const string SS_PLAYER_LIVE = "SS_PLAYER_LIVE";
	public const string SS_PLAYER_CLOSE = "SS_PLAYER_CLOSE";
	public const string SS_PLAYER_CREATE = "SS_PLAYER_CREATE";

	public const string SS_PLAYER_SUSPEND = "SS_PLAYER_SUSPEND";

	public const string CS_PLAYER_LIST = "CS_PLAYER_LIST";
	public const string CS_PLAYER_JOIN = "CS_PLAYER_JOIN";
	public const string CS_USER_CODE = "CS_USER_CODE";

	public const string CS_MISSION_START = "CS_MISSION_START";

	public const string CS_BATTLE_DEFAULTACTSYNC = "CS_BATTLE_DEFAULTACTSYNC";
	public const string CS_BATTLE_DEFAULTACTSTART = "CS_BATTLE_DEFAULTACTSTART";

	// debug command

	public const string CS_DBG_ENEMY_ATK = "CS_DBG_ENEMY_ATK";
	public const string CS_DBG_ENEMY_ATK_END = "CS_DBG_ENEMY_ATK_END";
}
