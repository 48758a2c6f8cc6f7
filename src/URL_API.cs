/*
 * Exposes named strings as static properties that each look themselves up through URL.Get on every
 * read. The key passed to URL.Get is the property's own name, so reading URL_API.USER_SYNC returns
 * URL.Get("USER_SYNC"). Nothing is cached or checked here: whatever URL.Get does with a key, an
 * unknown one included, happens at the moment a property is read. The type is a struct with no
 * fields, so its instances hold nothing and only the static properties matter.
 */
using Earth.Asm.Member;






public struct URL_API {
	/// <summary>
	/// Evaluated on every access; two reads call URL.Get twice, so code that reuses the value in a
	/// loop can keep it in a local.
	/// </summary>
	public static string COMMON_TIME 							{ get { return URL.Get("COMMON_TIME");							} }
	/// <summary>
	/// Key string and property name match exactly; renaming only the property keeps the old key,
	/// while editing only the string changes what is fetched.
	/// </summary>
	public static string ASSET_GETUPDATEFILELISTNOSESSION		{ get { return URL.Get("ASSET_GETUPDATEFILELISTNOSESSION");		} }
	/// <summary>
	/// Property order in this struct has no effect on when, or whether, any key is resolved.
	/// </summary>
	public static string SESSION_CREATE							{ get { return URL.Get("SESSION_CREATE");						} }
	/// <summary>
	/// The USER_ entries are grouped by prefix only; each is an independent lookup with no shared
	/// state between them.
	/// </summary>
	public static string USER_SYNC 								{ get { return URL.Get("USER_SYNC");							} }
	public static string USER_VCDETAIL							{ get { return URL.Get("USER_VCDETAIL");						} }
	public static string USER_CHARGEINFO 						{ get { return URL.Get("USER_CHARGEINFO");						} }
	public static string USER_SAVETUTORIAL						{ get { return URL.Get("USER_SAVETUTORIAL");					} }
	public static string USER_GETTUTORIALSTATUS					{ get { return URL.Get("USER_GETTUTORIALSTATUS");				} }
	public static string USER_GETTUTORIALREWARD					{ get { return URL.Get("USER_GETTUTORIALREWARD");				} }
	public static string USER_REFILLSTAMINA						{ get { return URL.Get("USER_REFILLSTAMINA");					} }
	public static string USER_PURCHASESTAMINA					{ get { return URL.Get("USER_PURCHASESTAMINA");					} }
	public static string USER_CHECKRANKUP						{ get { return URL.Get("USER_CHECKRANKUP");						} }
	public static string USER_REGISTERBIRTHYEARMONTH			{ get { return URL.Get("USER_REGISTERBIRTHYEARMONTH");			} }
	public static string USER_LOULA								{ get { return URL.Get("USER_LOULA");							} }
	public static string USER_SAVEGENERALTEXT					{ get { return URL.Get("USER_SAVEGENERALTEXT");					} }
	public static string USER_GETSQEXBRIDGEACCSTATUS			{ get { return URL.Get("USER_GETSQEXBRIDGEACCSTATUS");			} }
	public static string USER_GETSQEXBRIDGEACCREWARD			{ get { return URL.Get("USER_GETSQEXBRIDGEACCREWARD");			} }
	public static string USER_HOME								{ get { return URL.Get("USER_HOME");							} }
	public static string LOGIN_DOEXEC 							{ get { return URL.Get("LOGIN_DOEXEC");							} }
	public static string SETTING_UPDATEDEVICETOKEN 				{ get { return URL.Get("SETTING_UPDATEDEVICETOKEN");			} }
	/// <summary>
	/// The CHARACTER_ keys cover checking, creating, changing and equipping as separate strings;
	/// callers pick the key, nothing here chooses between them.
	/// </summary>
	public static string CHARACTER_CHECKNAME					{ get { return URL.Get("CHARACTER_CHECKNAME");					} }
	public static string CHARACTER_CREATECHARACTERS				{ get { return URL.Get("CHARACTER_CREATECHARACTERS");			} }
	public static string CHARACTER_CHANGECHARACTER				{ get { return URL.Get("CHARACTER_CHANGECHARACTER");			} }
	public static string CHARACTER_EQUIP 						{ get { return URL.Get("CHARACTER_EQUIP");						} }
	public static string CHARACTER_CHANGEEQUIP					{ get { return URL.Get("CHARACTER_CHANGEEQUIP");				} }
	public static string CHARACTER_CHECKCHARACTER				{ get { return URL.Get("CHARACTER_CHECKCHARACTER");				} }
	public static string CHARACTER_LEARNCLASS 					{ get { return URL.Get("CHARACTER_LEARNCLASS");					} }
	public static string CHARACTER_CHANGECLASS 					{ get { return URL.Get("CHARACTER_CHANGECLASS");				} }
	/// <summary>
	/// These getters take no parameters, so any ids a request needs must be supplied by the caller,
	/// not through the returned string.
	/// </summary>
	public static string FIELD_UPGRADEFACILITY 					{ get { return URL.Get("FIELD_UPGRADEFACILITY");				} }
	public static string FIELD_GETFACILITYITEM 					{ get { return URL.Get("FIELD_GETFACILITYITEM");				} }
	public static string FIELD_UPDATEGENERALDATA 				{ get { return URL.Get("FIELD_UPDATEGENERALDATA");				} }
	public static string FIELD_BEGINFACILITY 					{ get { return URL.Get("FIELD_BEGINFACILITY");					} }
	public static string ITEM_UPGRADE							{ get { return URL.Get("ITEM_UPGRADE");							} }
	public static string ITEM_SELLITEM							{ get { return URL.Get("ITEM_SELLITEM");						} }
	public static string QUEST_ACCEPT							{ get { return URL.Get("QUEST_ACCEPT");							} }
	public static string QUEST_ACHIEVE							{ get { return URL.Get("QUEST_ACHIEVE");						} }
	public static string QUEST_CLEAR							{ get { return URL.Get("QUEST_CLEAR");							} }
	public static string QUEST_UPDATEGENERIC					{ get { return URL.Get("QUEST_UPDATEGENERIC");					} }
	/// <summary>
	/// EXPLORATION_CHECKBOSSDROP has no FIELD_ segment, unlike the exploration keys after it, so
	/// its key string differs in shape from theirs.
	/// </summary>
	public static string EXPLORATION_CHECKBOSSDROP 				{ get { return URL.Get("EXPLORATION_CHECKBOSSDROP");			} }
	public static string EXPLORATION_FIELD_GETSUPPORTMEMBERLIST { get { return URL.Get("EXPLORATION_FIELD_GETSUPPORTMEMBERLIST");	} }
	/// <summary>
	/// The EXPLORATION_FIELD_ keys from START to GIVEUP use outcome names ENDENCOUNTER, GOAL,
	/// WIPEOUT, RETURNALIVE and GIVEUP that recur under MISSION_DUNGEON_ and
	/// EXPLORATION_MULTIBATTLE_; each prefix is still a separate key.
	/// </summary>
	public static string EXPLORATION_FIELD_START 				{ get { return URL.Get("EXPLORATION_FIELD_START");				} }
	public static string EXPLORATION_FIELD_ENDENCOUNTER			{ get { return URL.Get("EXPLORATION_FIELD_ENDENCOUNTER");		} }
	public static string EXPLORATION_FIELD_GOAL					{ get { return URL.Get("EXPLORATION_FIELD_GOAL");				} }
	public static string EXPLORATION_FIELD_WIPEOUT				{ get { return URL.Get("EXPLORATION_FIELD_WIPEOUT");				} }
	public static string EXPLORATION_FIELD_RETURNALIVE			{ get { return URL.Get("EXPLORATION_FIELD_RETURNALIVE");		} }
	public static string EXPLORATION_FIELD_GIVEUP				{ get { return URL.Get("EXPLORATION_FIELD_GIVEUP");				} }
	/// <summary>
	/// The six MISSION_DUNGEON_ keys match the EXPLORATION_FIELD_ set minus GETSUPPORTMEMBERLIST;
	/// code moving between the two must switch prefix, as no key is shared.
	/// </summary>
	public static string MISSION_DUNGEON_START 					{ get { return URL.Get("MISSION_DUNGEON_START");				} }
	public static string MISSION_DUNGEON_ENDENCOUNTER 			{ get { return URL.Get("MISSION_DUNGEON_ENDENCOUNTER");			} }
	public static string MISSION_DUNGEON_GOAL 					{ get { return URL.Get("MISSION_DUNGEON_GOAL");					} }
	public static string MISSION_DUNGEON_WIPEOUT 				{ get { return URL.Get("MISSION_DUNGEON_WIPEOUT");				} }
	public static string MISSION_DUNGEON_RETURNALIVE 			{ get { return URL.Get("MISSION_DUNGEON_RETURNALIVE");			} }
	public static string MISSION_DUNGEON_GIVEUP 				{ get { return URL.Get("MISSION_DUNGEON_GIVEUP");				} }
	public static string DUNGEON_ITEMRECOMDEED					{ get { return URL.Get("DUNGEON_ITEMRECOMDEED");				} }
	public static string ACHIEVEMENT_GETCLEARACHIEVEMENT		{ get { return URL.Get("ACHIEVEMENT_GETCLEARACHIEVEMENT");		} }
	/// <summary>
	/// The STUDIO_ keys sit together, yet nothing in this struct ties them to one another or orders
	/// their use.
	/// </summary>
	public static string STUDIO_GETSTUDIOINFO 					{ get { return URL.Get("STUDIO_GETSTUDIOINFO");					} }
	public static string STUDIO_PRODUCE							{ get { return URL.Get("STUDIO_PRODUCE");						} }
	public static string STUDIO_COMPLETEPRODUCT					{ get { return URL.Get("STUDIO_COMPLETEPRODUCT");				} }
	public static string STUDIO_TAKE							{ get { return URL.Get("STUDIO_TAKE");							} }
	public static string STUDIO_EXPANDSLOT						{ get { return URL.Get("STUDIO_EXPANDSLOT");					} }
	public static string STUDIO_LEARN							{ get { return URL.Get("STUDIO_LEARN");							} }
	/// <summary>
	/// Each FRIEND_ key is fetched alone; apply, accept, decline, cancel and byebye share no state
	/// here.
	/// </summary>
	public static string FRIEND_GETDETAIL						{ get { return URL.Get("FRIEND_GETDETAIL");						} }
	public static string FRIEND_GETFRIENDINFO 					{ get { return URL.Get("FRIEND_GETFRIENDINFO");					} }
	public static string FRIEND_APPLYLIST						{ get { return URL.Get("FRIEND_APPLYLIST");						} }
	public static string FRIEND_APPLIEDLIST						{ get { return URL.Get("FRIEND_APPLIEDLIST");					} }
	public static string FRIEND_APPLY							{ get { return URL.Get("FRIEND_APPLY");							} }
	public static string FRIEND_ACCEPT							{ get { return URL.Get("FRIEND_ACCEPT");						} }
	public static string FRIEND_DECLINE							{ get { return URL.Get("FRIEND_DECLINE");						} }
	public static string FRIEND_CANCEL							{ get { return URL.Get("FRIEND_CANCEL");						} }
	public static string FRIEND_BYEBYE							{ get { return URL.Get("FRIEND_BYEBYE");						} }
	/// <summary>
	/// The MAILBOX_ keys, like all others, return only the string URL.Get gives for their names.
	/// </summary>
	public static string MAILBOX_EXISTSNOTRECEIVED				{ get { return URL.Get("MAILBOX_EXISTSNOTRECEIVED");			} }
	public static string MAILBOX_INBOX							{ get { return URL.Get("MAILBOX_INBOX");						} }
	public static string MAILBOX_RECEIVE						{ get { return URL.Get("MAILBOX_RECEIVE");						} }
	public static string MAILBOX_ARCHIVES						{ get { return URL.Get("MAILBOX_ARCHIVES");						} }
	public static string COINBOX_MOVE							{ get { return URL.Get("COINBOX_MOVE");							} }
	public static string SERIALCODE_EXCHANGE					{ get { return URL.Get("SERIALCODE_EXCHANGE");					} }
	/// <summary>
	/// EQUIPMENT_ holds both equipment keys and SKILLORB keys; both kinds reach URL.Get with their
	/// full names, prefix included.
	/// </summary>
	public static string EQUIPMENT_BREAKUP 						{ get { return URL.Get("EQUIPMENT_BREAKUP");					} }
	public static string EQUIPMENT_BUILDUP 						{ get { return URL.Get("EQUIPMENT_BUILDUP");					} }
	public static string EQUIPMENT_CHANGEFAVORITE 				{ get { return URL.Get("EQUIPMENT_CHANGEFAVORITE");				} }
	public static string EQUIPMENT_SELLEQUIPMENT				{ get { return URL.Get("EQUIPMENT_SELLEQUIPMENT");				} }
	public static string EQUIPMENT_EVOLVE						{ get { return URL.Get("EQUIPMENT_EVOLVE");						} }
	public static string EQUIPMENT_SETSKILLORB					{ get { return URL.Get("EQUIPMENT_SETSKILLORB");				} }
	public static string EQUIPMENT_BUILDUPSKILLORB				{ get { return URL.Get("EQUIPMENT_BUILDUPSKILLORB");			} }
	public static string EQUIPMENT_CHANGESKILLFAVORITE			{ get { return URL.Get("EQUIPMENT_CHANGESKILLFAVORITE");		} }
	public static string EQUIPMENT_SELLSKILLORB					{ get { return URL.Get("EQUIPMENT_SELLSKILLORB");				} }
	public static string MYSTERY_GETMYSTERYINFO  				{ get { return URL.Get("MYSTERY_GETMYSTERYINFO");				} }
	public static string MYSTERY_OPEN							{ get { return URL.Get("MYSTERY_OPEN");							} }
	public static string MYSTERY_GETITEMLIST					{ get { return URL.Get("MYSTERY_GETITEMLIST");					} }
	public static string MYSTERY_OPEN_HISTORY 					{ get { return URL.Get("MYSTERY_OPEN_HISTORY");					} }
	/// <summary>
	/// The SHOP_ keys are plain lookups; any sequence among READYFORDEPOSIT, DEPOSIT and CANCEL is
	/// kept by callers, not by this struct.
	/// </summary>
	public static string SHOP_GETSTOREITEMLIST					{ get { return URL.Get("SHOP_GETSTOREITEMLIST");				} }
	public static string SHOP_GETACTIVETRANSIDLIST  			{ get { return URL.Get("SHOP_GETACTIVETRANSIDLIST");			} }
	public static string SHOP_READYFORDEPOSIT					{ get { return URL.Get("SHOP_READYFORDEPOSIT");					} }
	public static string SHOP_DEPOSIT							{ get { return URL.Get("SHOP_DEPOSIT");							} }
	public static string SHOP_CANCEL							{ get { return URL.Get("SHOP_CANCEL");							} }
	public static string TRADE_EXCHANGE 						{ get { return URL.Get("TRADE_EXCHANGE");						} }
	public static string INFO_LIST 								{ get { return URL.Get("INFO_LIST");							} }
	public static string INFO_DETAIL 							{ get { return URL.Get("INFO_DETAIL");							} }
	public static string INFO_GETMAINTENANCEINFO				{ get { return URL.Get("INFO_GETMAINTENANCEINFO");				} }
	public static string EMOTIONALSTAMP_REGISTER 				{ get { return URL.Get("EMOTIONALSTAMP_REGISTER");				} }
	public static string EMOTIONALSTAMP_UPDATEFAVORITE 			{ get { return URL.Get("EMOTIONALSTAMP_UPDATEFAVORITE");		} }
	public static string INQUIRY_GETINFO 						{ get { return URL.Get("INQUIRY_GETINFO");						} }
	/// <summary>
	/// KIRAKIRA_REFILL and KIRAKIRA_PICKUP resolve through the same lookup as every entry above.
	/// </summary>
	public static string KIRAKIRA_REFILL		 				{ get { return URL.Get("KIRAKIRA_REFILL");						} }
	public static string KIRAKIRA_PICKUP		 				{ get { return URL.Get("KIRAKIRA_PICKUP");						} }


	/// <summary>
	/// The following entries, separated only by blank lines, follow the same pattern of passing
	/// their own name to URL.Get.
	/// </summary>
	public static string MULTIBATTLE_CREATETOKEN				{ get { return URL.Get("MULTIBATTLE_CREATETOKEN");				} }
	public static string MULTIBATTLE_MISSION_START				{ get { return URL.Get("MULTIBATTLE_MISSION_START");			} }
	public static string MULTIBATTLE_MISSION_GOAL				{ get { return URL.Get("MULTIBATTLE_MISSION_GOAL");				} }	
	public static string MULTIBATTLE_MISSION_GIVEUP				{ get { return URL.Get("MULTIBATTLE_MISSION_GIVEUP");			} }
	public static string MULTIBATTLE_GETROOMKEY					{ get { return URL.Get("MULTIBATTLE_GETROOMKEY");				} }
	/// <summary>
	/// Returns whatever string URL.Get gives for this key name, the same as any other entry; the
	/// property holds no data of its own.
	/// </summary>
	public static string GET_PUBLIC_KEY							{ get { return URL.Get("GET_PUBLIC_KEY");						} }

	/// <summary>
	/// ROOM_CREATEROOM and ROOM_CREATEROOM_NEW are distinct keys; reading one never falls back to
	/// the other.
	/// </summary>
	public static string ROOM_CREATEROOM						{ get { return URL.Get("ROOM_CREATEROOM");						} }
	public static string ROOM_CREATEROOM_NEW					{ get { return URL.Get("ROOM_CREATEROOM_NEW");					} }
	public static string ROOM_MODIFYROOM						{ get { return URL.Get("ROOM_MODIFYROOM");						} }
	public static string ROOM_SEARCHROOM						{ get { return URL.Get("ROOM_SEARCHROOM");						} }
	/// <summary>
	/// Listed among the ROOM_ keys, but the string URL.Get receives keeps the MULTIBATTLE_ prefix.
	/// </summary>
	public static string MULTIBATTLE_CLOSEROOM					{ get { return URL.Get("MULTIBATTLE_CLOSEROOM");				} }
	public static string ROOM_SYNC_USER							{ get { return URL.Get("ROOM_SYNC_USER");						} }
	public static string ROOM_READYROOM							{ get { return URL.Get("ROOM_READYROOM");						} }
	public static string EXPLORATION_MULTIBATTLE_START			{ get { return URL.Get("EXPLORATION_MULTIBATTLE_START");		} }
	/// <summary>
	/// BEGINENCOUNTER exists only under EXPLORATION_MULTIBATTLE_; the field and dungeon sets have
	/// ENDENCOUNTER without a matching begin key.
	/// </summary>
	public static string EXPLORATION_MULTIBATTLE_BEGINENCOUNTER	{ get { return URL.Get("EXPLORATION_MULTIBATTLE_BEGINENCOUNTER");} }
	public static string EXPLORATION_MULTIBATTLE_ENDENCOUNTER	{ get { return URL.Get("EXPLORATION_MULTIBATTLE_ENDENCOUNTER");	} }
	public static string EXPLORATION_MULTIBATTLE_GOAL			{ get { return URL.Get("EXPLORATION_MULTIBATTLE_GOAL");			} }
	public static string EXPLORATION_MULTIBATTLE_WIPEOUT		{ get { return URL.Get("EXPLORATION_MULTIBATTLE_WIPEOUT");		} }
	public static string EXPLORATION_MULTIBATTLE_RETURNALIVE	{ get { return URL.Get("EXPLORATION_MULTIBATTLE_RETURNALIVE");	} }
	public static string EXPLORATION_MULTIBATTLE_GIVEUP			{ get { return URL.Get("EXPLORATION_MULTIBATTLE_GIVEUP");		} }
	/// <summary>
	/// EXPLORATION_UPDATE_USER has no MULTIBATTLE_ segment, though it is grouped with the keys that
	/// do.
	/// </summary>
	public static string EXPLORATION_UPDATE_USER				{ get { return URL.Get("EXPLORATION_UPDATE_USER");				} }

	/// <summary>
	/// The EFM_ keys are named for directories, files and a path, yet go through the same URL.Get
	/// lookup and come back as plain strings like every entry above.
	/// </summary>
	public static string EFM_OBF_DIR_NAME						{ get { return URL.Get("EFM_OBF_DIR_NAME");						} }
	public static string EFM_OBF_FILE_NAME						{ get { return URL.Get("EFM_OBF_FILE_NAME");					} }
	public static string EFM_PLAIN_DIR_NAME						{ get { return URL.Get("EFM_PLAIN_DIR_NAME");					} }
	public static string EFM_PLAIN_FILE_NAME					{ get { return URL.Get("EFM_PLAIN_FILE_NAME");					} }
	/// <summary>
	/// A key of its own; nothing here builds it from the EFM_PLAIN_ directory and file names.
	/// </summary>
	public static string EFM_PLAIN_PATH_NAME					{ get { return URL.Get("EFM_PLAIN_PATH_NAME");					} }
}
