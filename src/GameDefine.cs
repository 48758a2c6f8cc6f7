/// <summary>
/// Exposes game tuning values such as counts, limits, timings, rates, ids, file and scene names as
/// static get-only properties. Each property fetches its value by string key from
/// Earth.Asm.Member.GameDefine, using the typed getter that matches its type: GetInt, GetFloat,
/// GetLong, GetStr, GetStrArry or GetFloatArry. Every such key is the property's own name, spelled
/// exactly. Nothing here keeps a fetched value, so each read repeats the lookup and reflects the
/// table at that moment. GAMEDEFINE_EXT follows the same pattern and adds a rarity enum. Besides
/// that enum, only the nested Debug constant and the NoneTreasurObj field bypass the table.
/// </summary>
public struct GAMEDEFINE
{
	public struct Debug
	{
		/// <summary>
		/// Unlike the table-backed properties, this is a compile-time constant, so it can size
		/// arrays or serve as a switch case label. Other assemblies bake the value 4 in at build
		/// time and keep it until they are rebuilt.
		/// </summary>
		public const int ACCOUNT_COUNT_MAX = 4;
	}

	/// MOVIEファイル名(openning)
	public static string MOVIE_OPENING_FILENAME { get { return Earth.Asm.Member.GameDefine.GetStr("MOVIE_OPENING_FILENAME"); } }
	/// <summary>
	/// This is a separate key from the plain opening-movie name above. Both strings are returned
	/// exactly as stored, with no folder, path or extension added by this code.
	/// </summary>
	public static string MOVIE_OPENING_FILENAME_ENC { get { return Earth.Asm.Member.GameDefine.GetStr("MOVIE_OPENING_FILENAME_ENC"); } }
	/// サウンドファイルのキャッシュを行うパスのリスト
	public static string[] SOUND_CACHE_FILEPATH_LIST { get { return Earth.Asm.Member.GameDefine.GetStrArry("SOUND_CACHE_FILEPATH_LIST"); } }

	public static float EARTH_DEFAULT_ELEVATION { get { return Earth.Asm.Member.GameDefine.GetFloat("EARTH_DEFAULT_ELEVATION"); } }
	// 登録可能食材数

	public static int FOODSET_FOOD_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("FOODSET_FOOD_MAX"); } }

	/// <summary>
	/// Like every property here, this runs the lookup on each access, so a loop such as for (int i
	/// = 0; i &lt; FLAGS_MAX; i++) repeats it every iteration; reading it once into a local avoids
	/// that.
	/// </summary>
	public static int FLAGS_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("FLAGS_MAX"); } }

	public static int WORKS_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("WORKS_MAX"); } }

	public static int BRIDGE_GAME_ID { get { return Earth.Asm.Member.GameDefine.GetInt("BRIDGE_GAME_ID"); } }

	public static int FRIEND_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("FRIEND_MAX"); } }

	/// <summary>
	/// PARTYMAX, PARTY_MEMBER_MAX and PARTY_PLAYER_MEMBER_MAX come from three independent keys.
	/// Nothing here ties one to another, so any ordering callers expect between them holds only if
	/// the table's values keep it.
	/// </summary>
	public static int PARTYMAX { get { return Earth.Asm.Member.GameDefine.GetInt("PARTYMAX"); } }

	public static int PARTY_MEMBER_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_MEMBER_MAX"); } }

	public static int PARTY_PLAYER_MEMBER_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_PLAYER_MEMBER_MAX"); } }

	/// <summary>
	/// Enemy places in a battle formation: CENTER is the base the blank positions are added to.
	/// </summary>
	public static int PARTY_EN_POS_CENTER { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_EN_POS_CENTER"); } }
	/// <summary>
	/// Each of POS_1 to POS_4 is its own key, read like CENTER rather than computed from it in this
	/// code, so changing CENTER alone leaves these four numbers as they were.
	/// </summary>
	public static int PARTY_EN_POS_1 { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_EN_POS_1"); } }
	public static int PARTY_EN_POS_2 { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_EN_POS_2"); } }
	public static int PARTY_EN_POS_3 { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_EN_POS_3"); } }
	public static int PARTY_EN_POS_4 { get { return Earth.Asm.Member.GameDefine.GetInt("PARTY_EN_POS_4"); } }

	/// <summary>
	/// Indexes of a member's equipment and dress-up lists in the server's data, and their lengths.
	/// </summary>
	public static int COMM_EQUIP_WEAPON_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_WEAPON_IDX"); } }
	/// <summary>
	/// The seven equip slot indexes and COMM_EQUIP_MAX are looked up independently. Nothing here
	/// checks that each index is below the max, or that two slots do not share an index.
	/// </summary>
	public static int COMM_EQUIP_SHIELD_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_SHIELD_IDX"); } }
	public static int COMM_EQUIP_HEAD_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_HEAD_IDX"); } }
	public static int COMM_EQUIP_UPPER_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_UPPER_IDX"); } }
	public static int COMM_EQUIP_LOWER_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_LOWER_IDX"); } }
	public static int COMM_EQUIP_ACCESSORY1_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_ACCESSORY1_IDX"); } }
	public static int COMM_EQUIP_ACCESSORY2_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_ACCESSORY2_IDX"); } }
	public static int COMM_EQUIP_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_EQUIP_MAX"); } }
	/// <summary>
	/// The dress-up keys mirror the equip keys slot for slot but are read separately, so the two
	/// lists may differ in any index or length the table gives them.
	/// </summary>
	public static int COMM_DRESSUP_WEAPON_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_WEAPON_IDX"); } }
	public static int COMM_DRESSUP_SHIELD_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_SHIELD_IDX"); } }
	public static int COMM_DRESSUP_HEAD_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_HEAD_IDX"); } }
	public static int COMM_DRESSUP_UPPER_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_UPPER_IDX"); } }
	public static int COMM_DRESSUP_LOWER_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_LOWER_IDX"); } }
	public static int COMM_DRESSUP_ACCESSORY1_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_ACCESSORY1_IDX"); } }
	public static int COMM_DRESSUP_ACCESSORY2_IDX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_ACCESSORY2_IDX"); } }
	public static int COMM_DRESSUP_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("COMM_DRESSUP_MAX"); } }

	public static int CLASS_LEVEL_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("CLASS_LEVEL_MAX"); } }
	public static int ITEM_CATEGORY_EQUIP_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("ITEM_CATEGORY_EQUIP_MAX"); } }
	public static int ITEM_CATEGORY_SKILLORB_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("ITEM_CATEGORY_SKILLORB_MAX"); } }
	// アイテムカテゴリ(未装備・装備)最大数

	public static int SKILL_NUM_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("SKILL_NUM_MAX"); } }

	public static int CLASS_TSKILL_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("CLASS_TSKILL_NUM"); } }

	public static int CLASS_PSKILL_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("CLASS_PSKILL_NUM"); } }

	/// <summary>
	/// The key keeps the spelling FAVARITE, so a table entry spelled otherwise would not be found
	/// through this property.
	/// </summary>
	public static int CLASS_FAVARITE_EQUIP_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("CLASS_FAVARITE_EQUIP_NUM"); } }

	public static int ITEM_CATEGORY_EXPAND_EQUIP_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("ITEM_CATEGORY_EXPAND_EQUIP_NUM"); } }

	public static int ITEM_CATEGORY_EXPAND_SKILLORB_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("ITEM_CATEGORY_EXPAND_SKILLORB_NUM"); } }

	public static int ITEM_CATEGORY_EXPAND_GEM_COST { get { return Earth.Asm.Member.GameDefine.GetInt("ITEM_CATEGORY_EXPAND_GEM_COST"); } }

	/// <summary>
	/// The key string is written separately from the member name. Renaming the member alone still
	/// reads PLNAT_EXPAND_MAX, while changing the string alone looks up a different entry.
	/// </summary>
	public static int PLNAT_EXPAND_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("PLNAT_EXPAND_MAX"); } }

	public static int STAMINA_GEM_COST { get { return Earth.Asm.Member.GameDefine.GetInt("STAMINA_GEM_COST"); } }
	// アイテムカテゴリ拡張用工程数
	// 保管庫拡張用工程数
	// スタミナ一括回復用コスト

	/// アイテム入手時の空き容量チェック時の容量マージン
	public static long STOREGE_REMAIN_MARGIN { get { return Earth.Asm.Member.GameDefine.GetLong("STOREGE_REMAIN_MARGIN"); } }

	/// 作業の下限
	public static int FLOOR_MARGIN { get { return Earth.Asm.Member.GameDefine.GetInt("FLOOR_MARGIN"); } }

	/// <summary>
	/// The TIME_ values from here on are floats returned as stored. This code fixes no unit for
	/// them, and none of them is scaled by the speed values in GAMEDEFINE_EXT.
	/// </summary>
	public static float TIME_BEFOREWAITCOOK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_BEFOREWAITCOOK"); } }

	public static float TIME_WAITCOOK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_WAITCOOK"); } }

	public static float TIME_DUNGEON_END { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_DUNGEON_END"); } }

	/// <summary>
	/// The boss variant below is read from its own key, not derived as a multiple of this value, so
	/// tuning one leaves the other unchanged.
	/// </summary>
	public static float TIME_ENEMY_APPEAR { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ENEMY_APPEAR"); } }
	// 敵出現演出の表示時間
	public static float TIME_ENEMY_APPEAR_BOSS { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ENEMY_APPEAR_BOSS"); } }

	/// <summary>
	/// Player and enemy fast-attack timings are separate keys, so the two sides can be tuned to
	/// different values.
	/// </summary>
	public static float TIME_PLAYER_FASTATTACK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_PLAYER_FASTATTACK"); } }

	public static float TIME_ENEMY_FASTATTACK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ENEMY_FASTATTACK"); } }

	public static float TIME_RESUME_WAIT { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_RESUME_WAIT"); } }

	public static float TIME_ACTION_START { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ACTION_START"); } }

	public static float TIME_ACTION { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ACTION"); } }

	public static float TIME_ACTION_ENDWAIT { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ACTION_ENDWAIT"); } }

	/// <summary>
	/// TIME_WAIT_MIN and the 25, 50, 75 and 100 entries below are five independent keys. Nothing is
	/// interpolated between them here, so an in-between step would need its own key.
	/// </summary>
	public static float TIME_WAIT_MIN { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_WAIT_MIN"); } }

	public static float TIME_WAIT_25 { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_WAIT_25"); } }

	public static float TIME_WAIT_50 { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_WAIT_50"); } }

	public static float TIME_WAIT_75 { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_WAIT_75"); } }

	public static float TIME_WAIT_100 { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_WAIT_100"); } }

	public static float TIME_USEITEM { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_USEITEM"); } }

	public static float TIME_CRITICALATTACK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_CRITICALATTACK"); } }

	public static float TIME_ENEMY_DEAD { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ENEMY_DEAD"); } }

	public static float TIME_DAMAGE { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_DAMAGE"); } }

	/// <summary>
	/// This is a second damage timing under its own key. This code does not choose between it and
	/// TIME_DAMAGE, so which one applies is decided by the caller.
	/// </summary>
	public static float TIME_DAMAGE_QUICK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_DAMAGE_QUICK"); } }
	// ダメージ表示時間。(値が小さくなると、次の行動が速くなる。)
	public static float TIME_DAMAGE_MSG { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_DAMAGE_MSG"); } }
	// ダメージ周辺の表示時間

	public static float TIME_ADDSTATUS { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ADDSTATUS"); } }
	// ステータス変化表示時間。(値が小さくなると、次の行動が速くなる。)

	public static float TIME_MISSATTACK { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_MISSATTACK"); } }

	public static float TIME_PLAYER_ALLDEAD { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_PLAYER_ALLDEAD"); } }

	public static float TIME_PLAYER_RESURRECTION { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_PLAYER_RESURRECTION"); } }

	public static float TIME_ITEM_DROP { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ITEM_DROP"); } }

	public static float TIME_ENEMY_ALLDEAD { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_ENEMY_ALLDEAD"); } }

	public static float TIME_REWARD { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_REWARD"); } }

	public static float TIME_LEVELUP { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_LEVELUP"); } }

	public static float TIME_GET_TREASURE { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_GET_TREASURE"); } }
	// FieldのBattle関連の遷移演出用

	public static float TIME_MESSAGE { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_MESSAGE"); } }

	public static float TIME_TURN_CHANGE { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_TURN_CHANGE"); } }

	/// <summary>
	/// This is a distance rather than a duration, though it sits among the timings; like them, it
	/// is a float passed through without conversion.
	/// </summary>
	public static float APPERMESSAGE_DISTANCE { get { return Earth.Asm.Member.GameDefine.GetFloat("APPERMESSAGE_DISTANCE"); } }

	/// <summary>
	/// Unlike the properties, this is a plain writable static field set to null at type
	/// initialization. It holds null until some code assigns it, and it never reads from the table.
	/// </summary>
	public static string NoneTreasurObj = null;
	// 何もなかった時のアイテム名

	public static float TIME_FIELD_BATTLE { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_FIELD_BATTLE"); } }

	public static float TIME_CUTTING { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_CUTTING"); } }
	// コマ送り 全体の時間

	public static float TIME_FOCUS_CAMERA { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_FOCUS_CAMERA"); } }
	// コマ送りのカメラ演出

	public static float TIME_BEFORE_CUTTING_P { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_BEFORE_CUTTING_P"); } }
	// コマ送り開始前の時間

	public static float TIME_BEFORE_CUTTING_E { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_BEFORE_CUTTING_E"); } }
	// コマ送り開始前の時間（敵バージョン）

	public static float TIME_SPSKILL_FIRST_INTERVAL { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_SPSKILL_FIRST_INTERVAL"); } }
	//ストーリースキルの初回発動時、演出が終了して、戦闘開始までの時間
	public static float BLANKMOTION_TIME { get { return Earth.Asm.Member.GameDefine.GetFloat("BLANKMOTION_TIME"); } }
	//演出開始時に、同じモーションからモーションが始まるまでの時間
	public static float TIME_MIN_EXP_SE_PLAYTIME { get { return Earth.Asm.Member.GameDefine.GetFloat("TIME_MIN_EXP_SE_PLAYTIME"); } }
	/// <summary>
	/// This is an int key placed among the float rate and timing keys; it is read with GetInt, not
	/// GetFloat.
	/// </summary>
	public static int PASSIVE_SERVER_CONTENT { get { return Earth.Asm.Member.GameDefine.GetInt("PASSIVE_SERVER_CONTENT"); } }
	/// <summary>
	/// No range is enforced here; the scale of this rate and the other BASE_ rates is whatever the
	/// table stores.
	/// </summary>
	public static float BASE_HIT_RATE { get { return Earth.Asm.Member.GameDefine.GetFloat("BASE_HIT_RATE"); } }
	// 必中率初期値。method.Formula.HitRateの値
	public static float BASE_ESCAPE_RATE { get { return Earth.Asm.Member.GameDefine.GetFloat("BASE_ESCAPE_RATE"); } }
	// 逃走確率
	public static float BASE_MCRI_MIN { get { return Earth.Asm.Member.GameDefine.GetFloat("BASE_MCRI_MIN"); } }
	// 機力差影響率初期最小値。method.Formula.McriRateMinの値
	public static float BASE_MCRI_MAX { get { return Earth.Asm.Member.GameDefine.GetFloat("BASE_MCRI_MAX"); } }
	// 機力差影響率初期最大値。method.Formula.McriRateMaxの値

	public static int QUEST_CLEAR_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("QUEST_CLEAR_NUM"); } }

	public static int QUEST_REWARD_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("QUEST_REWARD_NUM"); } }

	/// <summary>
	/// MONSTER_DROP_NUM and MONSTER_TEAM_DROP_NUM are separate counts from separate keys; neither
	/// is computed from the other.
	/// </summary>
	public static int MONSTER_DROP_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("MONSTER_DROP_NUM"); } }

	public static int MONSTER_TEAM_DROP_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("MONSTER_TEAM_DROP_NUM"); } }

	public static int MISSION_MONSTER_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("MISSION_MONSTER_NUM"); } }

	public static int MISSION_TARGET_NUM { get { return Earth.Asm.Member.GameDefine.GetInt("MISSION_TARGET_NUM"); } }
	/// <summary>
	/// The three MAP_TOUCH floats are independent keys, so any ordering among IN, AUTO and OUT
	/// holds only if the table keeps it.
	/// </summary>
	public static float MAP_TOUCH_IN { get { return Earth.Asm.Member.GameDefine.GetFloat("MAP_TOUCH_IN"); } }

	public static float MAP_TOUCH_AUTO { get { return Earth.Asm.Member.GameDefine.GetFloat("MAP_TOUCH_AUTO"); } }

	public static float MAP_TOUCH_OUT { get { return Earth.Asm.Member.GameDefine.GetFloat("MAP_TOUCH_OUT"); } }

	public static int BAGGAGE_ITEM_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("BAGGAGE_ITEM_MAX"); } }

	public static int BAGGAGE_FOOD_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("BAGGAGE_FOOD_MAX"); } }

	public static int TAKE_ITEM_NUM_MIN { get { return Earth.Asm.Member.GameDefine.GetInt("TAKE_ITEM_NUM_MIN"); } }

	public static int EXP_NUM_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("EXP_NUM_MAX"); } }

	/// <summary>
	/// MIN and MAX here are independent keys; nothing in this code checks that MIN does not exceed
	/// MAX.
	/// </summary>
	public static int BUILDUP_NUM_MIN { get { return Earth.Asm.Member.GameDefine.GetInt("BUILDUP_NUM_MIN"); } }
	//　注目記録最小
	public static int BUILDUP_NUM_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("BUILDUP_NUM_MAX"); } }
	//　注目記録最大
	public static int EQUIPMENT_SKILL_NUM_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("EQUIPMENT_SKILL_NUM_MAX"); } }
	//　武器と鎧に乗せることができるスキル回数最大

	public static int EQUIPMENT_PROTECTOR_SKILL_NUM_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("EQUIPMENT_PROTECTOR_SKILL_NUM_MAX"); } }
	//　防具に乗せることができるスキル回数最大

	public static float HPCONDITION_THRESHOLD_MAX { get { return Earth.Asm.Member.GameDefine.GetFloat("HPCONDITION_THRESHOLD_MAX"); } }
	/// <summary>
	/// MAX, FINE, WARNING and DEAD are four independent floats. This code does not check any order
	/// among them that callers rely on when comparing a value against them.
	/// </summary>
	public static float HPCONDITION_THRESHOLD_FINE { get { return Earth.Asm.Member.GameDefine.GetFloat("HPCONDITION_THRESHOLD_FINE"); } }
	public static float HPCONDITION_THRESHOLD_WARNING { get { return Earth.Asm.Member.GameDefine.GetFloat("HPCONDITION_THRESHOLD_WARNING"); } }
	public static float HPCONDITION_THRESHOLD_DEAD { get { return Earth.Asm.Member.GameDefine.GetFloat("HPCONDITION_THRESHOLD_DEAD"); } }
	/// <summary>
	/// This returns the array from GetFloatArry as it comes, with no length check, so each caller
	/// that indexes it depends on the table holding enough entries.
	/// </summary>
	public static float[] STAMP_BATTLE_X
	{
		get
		{
			return Earth.Asm.Member.GameDefine.GetFloatArry("STAMP_BATTLE_X");
		}
	}

	/// <summary>
	/// Only one Y value exists against the several X entries above, and it is read as a single
	/// float rather than an array.
	/// </summary>
	public static float STAMP_BATTLE_Y { get { return Earth.Asm.Member.GameDefine.GetFloat("STAMP_BATTLE_Y"); } }

	/// <summary>
	/// This follows the same array pattern as the battle stamps, under the lobby keys; its length
	/// is likewise set only by the table.
	/// </summary>
	public static float[] STAMP_LOBBY_X
	{
		get
		{
			return Earth.Asm.Member.GameDefine.GetFloatArry("STAMP_LOBBY_X");
		}
	}

	public static float STAMP_LOBBY_Y { get { return Earth.Asm.Member.GameDefine.GetFloat("STAMP_LOBBY_Y"); } }
	public static float[] DEFAULT_ATK_DEC
	{
		get
		{
			return Earth.Asm.Member.GameDefine.GetFloatArry("DEFAULT_ATK_DEC");
		}
	}
	public static string[] NAME_KIND_MARK { get { return Earth.Asm.Member.GameDefine.GetStrArry("NAME_KIND_MARK"); } }
	public static float BATTLE_COOK_EFFECT_DISP_SECONDS { get { return Earth.Asm.Member.GameDefine.GetFloat("BATTLE_COOK_EFFECT_DISP_SECONDS"); } }
	public static int SKILL_LEVEL_MIN { get { return Earth.Asm.Member.GameDefine.GetInt("SKILL_LEVEL_MIN"); } }

	public static int SKILL_LEVEL_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("SKILL_LEVEL_MAX"); } }

	/// <summary>
	/// This is a separate maximum key alongside SKILL_LEVEL_MAX. This code neither picks between
	/// the two nor limits this one to debug builds.
	/// </summary>
	public static int DBG_SKILL_LEVEL_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("DBG_SKILL_LEVEL_MAX"); } }
	public static int CALL_ENEMY_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("CALL_ENEMY_MAX"); } }
	public static int LUCKBONUS_TREASURE_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("LUCKBONUS_TREASURE_MAX"); } }
	public static int DRESSUP_ACTIVATE_RANK { get { return Earth.Asm.Member.GameDefine.GetInt("DRESSUP_ACTIVATE_RANK"); } }
	/// <summary>
	/// TOLERANCE_MSG_ID and PHENOTYPE_MSG_ID are arrays of message ids returned as stored. Nothing
	/// here pairs their entries or checks that the two arrays have equal length.
	/// </summary>
	public static string[] TOLERANCE_MSG_ID { get { return Earth.Asm.Member.GameDefine.GetStrArry("TOLERANCE_MSG_ID"); } }
	public static string[] PHENOTYPE_MSG_ID { get { return Earth.Asm.Member.GameDefine.GetStrArry("PHENOTYPE_MSG_ID"); } }
	// 表現型用

	public static string NoneItemID { get { return Earth.Asm.Member.GameDefine.GetStr("NoneItemID"); } }

	public static string TuboId { get { return Earth.Asm.Member.GameDefine.GetStr("TuboId"); } }

	public static string TaruId { get { return Earth.Asm.Member.GameDefine.GetStr("TaruId"); } }

	/// <summary>
	/// The camel-case members follow the same rule: the key passed is the member name exactly as
	/// written, including its lower-case first letter.
	/// </summary>
	public static string dungeonMissionBossTeamId { get { return Earth.Asm.Member.GameDefine.GetStr("dungeonMissionBossTeamId"); } }

	public static string dungeonMissionBossEventId { get { return Earth.Asm.Member.GameDefine.GetStr("dungeonMissionBossEventId"); } }

	public static string AVATAR_OBJECT_ID { get { return Earth.Asm.Member.GameDefine.GetStr("AVATAR_OBJECT_ID"); } }

	public static string FIELDMISSION_OBJECT_ID { get { return Earth.Asm.Member.GameDefine.GetStr("FIELDMISSION_OBJECT_ID"); } }

	/// <summary>
	/// This is returned as a prefix string only; no concatenation or matching against object ids
	/// happens in this code.
	/// </summary>
	public static string TERRAIN_CLOSE_OBJECT_ID_PREFIX { get { return Earth.Asm.Member.GameDefine.GetStr("TERRAIN_CLOSE_OBJECT_ID_PREFIX"); } }

	/// <summary>
	/// Scene names come from the table rather than from string literals, so renaming a scene means
	/// changing its table entry, not this code.
	/// </summary>
	public static string SCENENAME_SYSTEM { get { return Earth.Asm.Member.GameDefine.GetStr("SCENENAME_SYSTEM"); } }

	public static string SCENENAME_EARTH { get { return Earth.Asm.Member.GameDefine.GetStr("SCENENAME_EARTH"); } }

	public static string SCENENAME_BATTLE { get { return Earth.Asm.Member.GameDefine.GetStr("SCENENAME_BATTLE"); } }

	public static string SCENENAME_BASE { get { return Earth.Asm.Member.GameDefine.GetStr("SCENENAME_BASE"); } }

	public static string NormalAI { get { return Earth.Asm.Member.GameDefine.GetStr("NormalAI"); } }

	public static string REF_SKILL_ID { get { return Earth.Asm.Member.GameDefine.GetStr("REF_SKILL_ID"); } }
	/// <summary>
	/// The M and F defaults are separate keys; choosing between them is left to the caller.
	/// </summary>
	public static string INITIAL_AVATAR_DEFAULT_ID_M { get { return Earth.Asm.Member.GameDefine.GetStr("INITIAL_AVATAR_DEFAULT_ID_M"); } }

	public static string INITIAL_AVATAR_DEFAULT_ID_F { get { return Earth.Asm.Member.GameDefine.GetStr("INITIAL_AVATAR_DEFAULT_ID_F"); } }
	/// <summary>
	/// The address is fetched from the table like any other string; this code neither builds nor
	/// validates it.
	/// </summary>
	public static string SQUARE_ZENVIVEL_BRIDGE_URL { get { return Earth.Asm.Member.GameDefine.GetStr("SQUARE_ZENVIVEL_BRIDGE_URL"); } }
	public static string[] BUILDUP_KIND { get { return Earth.Asm.Member.GameDefine.GetStrArry("BUILDUP_KIND"); } }

	public static string[] TRANSPORT_ENVIRONMENT_SOUND_ARR { get { return Earth.Asm.Member.GameDefine.GetStrArry("TRANSPORT_ENVIRONMENT_SOUND_ARR"); } }
	public static string ENCRIPT_FILE_MAP { get { return Earth.Asm.Member.GameDefine.GetStr("ENCRIPT_FILE_MAP"); } }
}

/// <summary>
/// Further game constants, read by key like GAMEDEFINE.
/// </summary>
public struct GAMEDEFINE_EXT
{
	/// <summary>
	/// Rarity of a product's result (BasePlant); the value stands in the product's rare.
	/// </summary>
	public enum eEncounterTreasureRare
	{
		/// <summary>
		/// The explicit numbers fix the mapping, so an int of 0, 1 or 2 cast to this enum gives
		/// NORMAL, RARE or SUPPER_RARE. Any other int also casts without error but matches no named
		/// member.
		/// </summary>
		NORMAL = 0,
		RARE = 1,
		SUPPER_RARE = 2,
	}

	/// 演出速度(バトル/移動、通常/高速)
	public static float BATTLE_SPEED_NORMAL { get { return Earth.Asm.Member.GameDefine.GetFloat("BATTLE_SPEED_NORMAL"); } }
	/// <summary>
	/// Normal and high speeds for battle and movement are four independent keys; nothing here
	/// derives a HIGH value from its NORMAL one.
	/// </summary>
	public static float BATTLE_SPEED_HIGH { get { return Earth.Asm.Member.GameDefine.GetFloat("BATTLE_SPEED_HIGH"); } }
	public static float MOVE_SPEED_NORMAL { get { return Earth.Asm.Member.GameDefine.GetFloat("MOVE_SPEED_NORMAL"); } }
	public static float MOVE_SPEED_HIGH { get { return Earth.Asm.Member.GameDefine.GetFloat("MOVE_SPEED_HIGH"); } }

	/// <summary>
	/// Hours after which a pending gem shop transaction is cancelled, and how many may stand.
	/// </summary>
	public static int GEMSHOP_TRANSID_DELETE_TIME { get { return Earth.Asm.Member.GameDefine.GetInt("GEMSHOP_TRANSID_DELETE_TIME"); } }
	public static int GEMSHOP_TRANSID_MAX { get { return Earth.Asm.Member.GameDefine.GetInt("GEMSHOP_TRANSID_MAX"); } }

	/// 陸に戻った時の環境音の移動手段
	public static eTRANSPORT DefaultEnvironmentTransport { get { return (eTRANSPORT)Earth.Asm.Member.GameDefine.GetInt("DefaultEnvironmentTransport"); } }
}
