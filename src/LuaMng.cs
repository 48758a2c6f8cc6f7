/*
 * Runs game event scripts written in Lua and lets C# code ask for reserved script functions. Boot
 * loads lua/scene.lua into a LuaInstance, queues its lua_update function, and puts the instance at
 * the front of listInstance, where GetSceneLuaInstance finds it as the scene instance. Each
 * Create* method first asks CanStack, which refuses a request while the scene script reports
 * IsRunning unless stackFunctionArr allows that function and module. It then passes a packed
 * argument array to a reserve_execute_* script function and tracks the outcome in a LuaInfo keyed
 * by the id the script returns. Update calls each instance's queued functions every frame and
 * disposes an instance once none remain, while ReturnFromLua later fills the matching LuaInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton component that owns the Lua states; listInstance index 0 is the scene instance that
/// every request, IsRunning query and read-only table lookup works against.
/// </summary>
public class LuaMng : SingletonMonoBehaviour<LuaMng>
{
	/// <summary>
	/// When true, CanStack refuses every request made while the scene script is running, even one
	/// that stackFunctionArr would allow; it has no effect while the script is idle.
	/// </summary>
	public bool forceNoStackLuaEvent = false;

	/// <summary>
	/// One entry of the allow-list that CheckStack walks: a reserved function type and the module
	/// name it applies to.
	/// </summary>
	public class StackInfo
	{
		public StackInfo(eReservedFunction type, string moduleName)
		{
			this.type = type;
			this.moduleName = moduleName;
		}

		/// <summary>
		/// Takes the module name from Type.ToString(), which is the namespace-qualified type name,
		/// so it only matches callers that pass that same string.
		/// </summary>
		public StackInfo(eReservedFunction type, Type moduleType)
		{
			this.type = type;
			this.moduleName = moduleType.ToString();
		}

		/// <summary>
		/// Matches when the types are equal and this entry's module name is null, empty or equal to
		/// the requested one, so an empty name acts as a wildcard for that type. E.g. (Mission_End,
		/// "") matches Mission_End from any scene, while an entry built from typeof(euiPartyTop)
		/// matches only that module string.
		/// </summary>
		public bool Check(eReservedFunction _type, string _moduleName)
		{
			if(this.type == _type)
			{
				if(string.IsNullOrEmpty(this.moduleName) || this.moduleName == _moduleName)
				{
					return true;
				}
			}

			return false;
		}

		public eReservedFunction	type;
		/// <summary>
		/// Null or empty means any module; Awake overwrites one entry's value at runtime.
		/// </summary>
		public string				moduleName;
	}

	// 呼び出して良い予約済み関数
	public enum eReservedFunction
	{
		/// <summary>
		/// CreateFromUI and CreateFromAnyFunction use this value; no allow-list entry has it, so
		/// those requests are refused whenever the scene script is running.
		/// </summary>
		DUMMY	= 0,

		Object_Touch				= 1,
		Object_Arrival				= 2,
		Object_DispMissionList		= 3,
		Object_Talk					= 4,
		Object_TouchPanel			= 5,

		/// <summary>
		/// Entries named with underscores only mark where a group of values starts. Values reach
		/// Lua cast to int, so renumbering an entry changes what scripts receive.
		/// </summary>
		___Scene___					= 99,
	
		Scene_AfterDisplay			= 100,

		___Scene_First__			= 149,

		Scene_FirstAfterDisplay		= 150,
		Scene_FirstBeforeDisplay	= 151,

		___Battle___				= 499,

		Mission_Start				= 500,
		Battle_Start				= 501,
		Battle_End					= 502,
		Battle_SkillCharged			= 503,
		Mission_End					= 504,

		Mission_TsuboTaru			= 505,
		Mission_OpeningMovie		= 506,
		Mission_PreStart			= 507,

		___Base___					= 999,

		Base_EquipmentRoom_Touch	= 1000,
		Base_SkillRoom_Touch		= 1001,
		Base_ToolRoom_Touch			= 1002,
		Base_KitchenRoom_Touch		= 1003,
		Base_AccessoryRoom_Touch	= 1004,
		Base_Sell_Touch				= 1005,

		___System___				= 8999,

		System_Initialize			= 9000,

		___Debug___					= 9999,

		Debug_Exec					= 10000,
	}

	// スタックさせて良い関数
	private StackInfo[]		stackFunctionArr =
	new StackInfo[]
	{
		new StackInfo(eReservedFunction.Object_Arrival, string.Empty),
		new StackInfo(eReservedFunction.Scene_AfterDisplay, string.Empty),
		new StackInfo(eReservedFunction.Scene_AfterDisplay, typeof(euiRankUp)),
		new StackInfo(eReservedFunction.Scene_AfterDisplay, typeof(euiPartyTop)),
		new StackInfo(eReservedFunction.Mission_End, string.Empty),
	};

	// スタック済みの関数
	private List<LuaInstance>	listInstance = new List<LuaInstance>();

	// 終了時、結果を返して良い関数
	private Dictionary<int, LuaInfo>	dictLuaInfo = new Dictionary<int, LuaInfo>();

	/// <summary>
	/// Editor context-menu entry that queues the script function get_jp_string on the scene
	/// instance through DEBUG_Create; nothing is queued when no scene instance exists, and the
	/// returned LuaInfo is not used further.
	/// </summary>
	[ContextMenu("DispLuaString")]
	public void DispLuaString()
	{
		var info = DEBUG_Create("get_jp_string");

		if(info == null)
		{
			return;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Index 1 is the (Scene_AfterDisplay, "") entry; setting its module name narrows it from
		// any module to the earth scene only. Reordering stackFunctionArr would make this line
		// change a different entry.
		this.stackFunctionArr[1].moduleName = GAMEDEFINE.SCENENAME_EARTH;
	}

	/// <summary>
	/// Returns the load coroutine so a caller can yield until the scene script has loaded and its
	/// instance is registered.
	/// </summary>
	public UnityEngine.Coroutine	Setup()
	{
		return Boot();
	}

	/// <summary>
	/// Editor context-menu entry that disposes every Lua instance and pending LuaInfo, then loads
	/// the scene script again.
	/// </summary>
	[ContextMenu("Reload")]
	public UnityEngine.Coroutine Reload()
	{
		// OnDestroy runs first so the old scene instance is disposed and removed; otherwise the
		// new instance would be inserted in front of it and both would keep being updated.
		OnDestroy();
		return Boot();
	}

	private UnityEngine.Coroutine Boot()
	{
		// lua_update is queued on the new instance, and the instance stays in listInstance only
		// while this function keeps returning true as its first value.
		return Create("lua/scene.lua", "lua_update");
	}

	/// <summary>
	/// Binds C# static methods to Lua globals; the target argument is null because each bound
	/// method is static. Type.GetMethod(name) throws AmbiguousMatchException if one of these Glue
	/// methods gains an overload, so each name used here must stay unique on its type.
	/// </summary>
	public static void RegistCommonFunctions(LuaInterface.Lua lua)
	{
			lua.RegisterFunction("GLB_ReturnFromLua",					null,	typeof(Glue).GetMethod("ReturnFromLua"));

			lua.RegisterFunction("GLB_RootPath",						null,	typeof(Glue).GetMethod("GetLuaRootPath"));
			lua.RegisterFunction("GLB_CheckTypeOfString",				null,	typeof(Glue).GetMethod("CheckTypeOfString"));
			lua.RegisterFunction("GLB_SetForceNoStackLuaEvent",			null,	typeof(Glue).GetMethod("SetForceNoStackLuaEvent"));
			lua.RegisterFunction("GLB_SendPartyTrack",					null,	typeof(Glue).GetMethod("SendPartyTrack"));
			lua.RegisterFunction("GLB_SetSortRule",						null,	typeof(Glue).GetMethod("SetSortRule"));
			lua.RegisterFunction("GLB_IsRankupReserved",				null,	typeof(Glue).GetMethod("IsRankupReserved"));

			// File
			lua.RegisterFunction("GLB_IsExist",							null,	typeof(Glue.File).GetMethod("IsExist"));
			lua.RegisterFunction("GLB_RequestDownload",					null,	typeof(Glue.File).GetMethod("RequestDownload"));
			lua.RegisterFunction("GLB_DownloadPriority",				null,	typeof(Glue.File).GetMethod("DownloadPriority"));
			lua.RegisterFunction("GLB_WaitDownloadPriority",			null,	typeof(Glue.File).GetMethod("WaitDownloadPriority"));
			lua.RegisterFunction("GLB_IsNeedDownload",					null,	typeof(Glue.File).GetMethod("IsNeedDownload"));
			lua.RegisterFunction("GLB_CancelDownload",					null,	typeof(Glue.File).GetMethod("CancelDownload"));
			lua.RegisterFunction("GLB_StartDownload",					null,	typeof(Glue.File).GetMethod("StartDownload"));

			// Input
			lua.RegisterFunction("GLB_Trigger",							null,	typeof(Glue.Input).GetMethod("Trigger"));

			lua.RegisterFunction("GLB_GetOpeningMovieFilepath",			null,	typeof(Glue.Define).GetMethod("GetOpeningMovieFilepath"));

			// The prefix overload binds every public static method of the type; LuaDebug's methods
			// get an empty prefix, so scripts call them by their own names.
			RegistCommonFunctions(lua, string.Empty,	typeof(Glue.LuaDebug));
			RegistCommonFunctions(lua, "UI_",			typeof(Glue.UI));
			RegistCommonFunctions(lua, "AVA_",			typeof(Glue.Avatar));
			RegistCommonFunctions(lua, "MB_",			typeof(Glue.Member));

			lua.RegisterFunction("FlagSet",							null,	typeof(Glue.Flag).GetMethod("Set"));
			lua.RegisterFunction("FlagGet",							null,	typeof(Glue.Flag).GetMethod("Get"));

			lua.RegisterFunction("GLB_SetIgnoreLua",				null,	typeof(Glue.Globe).GetMethod("SetIgnoreLua"));

			// Globe control
			lua.RegisterFunction("GLB_EarthCtrl",					null,	typeof(Glue.Globe).GetMethod("EarthCtrl"));
			lua.RegisterFunction("GLB_EarthCtrlObject",				null,	typeof(Glue.Globe).GetMethod("EarthCtrlObject"));
			lua.RegisterFunction("GLB_MultiCtrl",					null,	typeof(Glue.Globe).GetMethod("MultiCtrl"));
			lua.RegisterFunction("GLB_ResetMultiCtrl",				null,	typeof(Glue.Globe).GetMethod("ResetMultiCtrl"));
			lua.RegisterFunction("GLB_CameraMoveToObj",				null,	typeof(Glue.Globe).GetMethod("CameraMoveToObj"));
			lua.RegisterFunction("GLB_CameraMoveAndRotToObj",		null,	typeof(Glue.Globe).GetMethod("CameraMoveAndRotToObj"));
			lua.RegisterFunction("GLB_CameraMoveToObjGenzaichi",	null,	typeof(Glue.Globe).GetMethod("CameraMoveToObjGenzaichi"));
			lua.RegisterFunction("GLB_CameraDolly",					null,	typeof(Glue.Globe).GetMethod("CameraDolly"));
			lua.RegisterFunction("GLB_CameraDollyFromMapBarIdx",	null,	typeof(Glue.Globe).GetMethod("CameraDollyFromMapBarIdx"));
			lua.RegisterFunction("GLB_CameraTrackingToObj",			null,	typeof(Glue.Globe).GetMethod("CameraTrackingToObj"));
			lua.RegisterFunction("GLB_CameraTrackingToTutorial",	null,	typeof(Glue.Globe).GetMethod("CameraTrackingToTutorial"));
			lua.RegisterFunction("GLB_IsGoalObj",					null,	typeof(Glue.Globe).GetMethod("IsGoalObj"));
			lua.RegisterFunction("GLB_ResetSlideDistance",			null,	typeof(Glue.Globe).GetMethod("ResetSlideDistance"));

			lua.RegisterFunction("GLB_WaitForGenzaichi",			null,	typeof(Glue.Globe).GetMethod("WaitForGenzaichi"));
			lua.RegisterFunction("GLB_WaitForEarthSlideLeft",		null,	typeof(Glue.Globe).GetMethod("WaitForEarthSlideLeft"));
			lua.RegisterFunction("GLB_WaitForEarthSlideRight",		null,	typeof(Glue.Globe).GetMethod("WaitForEarthSlideRight"));
			lua.RegisterFunction("GLB_WaitForEarthSlideUp",			null,	typeof(Glue.Globe).GetMethod("WaitForEarthSlideUp"));
			lua.RegisterFunction("GLB_WaitForEarthSlideDown",		null,	typeof(Glue.Globe).GetMethod("WaitForEarthSlideDown"));
			lua.RegisterFunction("GLB_WaitForCamera",				null,	typeof(Glue.Globe).GetMethod("WaitForCamera"));

			// Camera Limiter
			lua.RegisterFunction("GLB_CameraLimiter",				null,	typeof(Glue.Globe).GetMethod("Limiter"));

			lua.RegisterFunction("GLB_RunTerrainObjMng",			null,	typeof(Glue.Globe).GetMethod("RunTerrainObjMng"));

			lua.RegisterFunction("GLB_EnablePlaySound",				null,	typeof(Glue.Globe).GetMethod("EnablePlaySound"));
			lua.RegisterFunction("GLB_GetLuaDeltaTimer",			null,	typeof(Glue.Globe).GetMethod("GetLuaDeltaTimer"));

			lua.RegisterFunction("GLB_UpdateTutorialPhase",			null,	typeof(Glue.Globe).GetMethod("UpdateTutorialPhase"));
			lua.RegisterFunction("GLB_GetScenarioReward",			null,	typeof(Glue.Globe).GetMethod("GetScenarioReward"));

			// Quest
			lua.RegisterFunction("QuestGetProgress",				null,	typeof(Glue.Quest).GetMethod("GetProgress"));
			lua.RegisterFunction("QuestComplete",					null,	typeof(Glue.Quest).GetMethod("Complete"));
			lua.RegisterFunction("QuestIsWorking",					null,	typeof(Glue.Quest).GetMethod("IsWorking"));
			lua.RegisterFunction("QuestProductionGet",				null,	typeof(Glue.Quest).GetMethod("ProductionGet"));
			lua.RegisterFunction("QuestProductionIs",				null,	typeof(Glue.Quest).GetMethod("ProductionIs"));
			lua.RegisterFunction("QuestProductionAdd",				null,	typeof(Glue.Quest).GetMethod("ProductionAdd"));
			lua.RegisterFunction("QuestProductionFocus",			null,	typeof(Glue.Quest).GetMethod("ProductionFocus"));
			lua.RegisterFunction("QuestProductionExecute",			null,	typeof(Glue.Quest).GetMethod("ProductionExecute"));
			lua.RegisterFunction("QuestIsScenario",					null,	typeof(Glue.Quest).GetMethod("IsScenario"));
			lua.RegisterFunction("QuestSaveGeneralText",			null,	typeof(Glue.Quest).GetMethod("SaveGeneralText"));
			lua.RegisterFunction("QuestRunRankPointInitialize",		null,	typeof(Glue.Quest).GetMethod("RunRankPointInitialize"));

			RegistCommonFunctions(lua, "Obj_",		typeof(Glue.Object));

			RegistCommonFunctions(lua, "Mission_",	typeof(Glue.Mission));

			// Movie
			lua.RegisterFunction("PlayMovie",						null,	typeof(Glue.Movie).GetMethod("PlayMovie"));
			lua.RegisterFunction("WaitForMovieEnd",					null,	typeof(Glue.Movie).GetMethod("WaitForMovieEnd"));
			lua.RegisterFunction("Mov_EnableOpeningMovie",			null,	typeof(Glue.Movie).GetMethod("EnableOpeningMovie"));

			lua.RegisterFunction("BTL_FlagSet",						null,	typeof(Glue.Battle).GetMethod("FlagSet"));
			lua.RegisterFunction("BTL_FlagGet",						null,	typeof(Glue.Battle).GetMethod("FlagGet"));
			lua.RegisterFunction("BTL_GetBattleCount",				null,	typeof(Glue.Battle).GetMethod("GetBattleCount"));
			lua.RegisterFunction("BTL_GetSceneCount",				null,	typeof(Glue.Battle).GetMethod("GetSceneCount"));

			RegistCommonFunctions(lua, "Usa_",	typeof(Glue.Usa));

			RegistCommonFunctions(lua, "BTL_",	typeof(Glue.BattleCtrl));

			Glue.Define.Register(lua.luaState);
			Glue.Msg.Register(lua.luaState);
				lua.RegisterFunction("Msg_GetMsgBGInfo",				null,	typeof(Glue.Msg).GetMethod("GetMsgBGInfo"));

			Glue.Object.Register(lua.luaState);

			{
				// サーバーに保存しないタグ
				lua.RegisterFunction("Data_Tutorial_GiveBuildupEquipment",	null,	typeof(Glue.Data).GetMethod("Tutorial_GiveBuildupEquipment"));
				lua.RegisterFunction("Data_Tutorial_GiveBuildupItem",		null,	typeof(Glue.Data).GetMethod("Tutorial_GiveBuildupItem"));
				lua.RegisterFunction("Data_Tutorial_Revert",				null,	typeof(Glue.Data).GetMethod("Tutorial_Revert"));
			}

			RegistCommonFunctions(lua, "Snd_",	typeof(Glue.Sound));
	}

	/// <summary>
	/// Publishes integer constants to Lua as named tables through Earth.Lua.RegisterROTable, so
	/// scripts read values such as GAMEDEFINE.FLAGS_MAX without calling into C#.
	/// </summary>
	public static void RegisterGlobalDefines(LuaInterface.Lua lua)
	{
		KopiLua.Lua.lua_State L = lua.luaState;

		Earth.Lua.RegisterROTable(L, "GAMEDEFINE",
			new Dictionary<string, int>() {
			{ "PARTY_MEMBER_MAX", GAMEDEFINE.PARTY_MEMBER_MAX },
			{ "PARTY_PLAYER_MEMBER_MAX", GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX },
			{ "FLAGS_MAX", GAMEDEFINE.FLAGS_MAX },
		});

		// Entries are key-value pairs in a Dictionary, so reordering these lines changes nothing,
		// but changing a number changes the value scripts read for that key.
		Earth.Lua.RegisterROTable(L, "EQUIPMENT_CATEGORY",
			new Dictionary<string, int>() {
			{ "INVALID", 0 },
			{ "SWORD", 1 },
			{ "AXE", 2 },
			{ "HAMMER", 3 },
			{ "SPEAR", 4 },
			{ "DAGGER", 5 },
			{ "ROD", 6 },
			{ "WHIP", 7 },
			{ "FAN", 8 },
			{ "STICK", 9 },
			{ "CLAW", 10 },
			{ "BOOMERANG", 11 },
			{ "BOW", 12 },
			{ "ACCESSORY", 20 },
			{ "HEAVY_HELMET", 16 },
			{ "HEAVY_LOW_ARMOR", 18 },
			{ "HEAVY_UP_ARMOR", 17 },
			{ "LIGHT_HELMET", 13 },
			{ "LIGHT_LOW_ARMOR", 15 },
			{ "SHIELD", 19 },
		});

		Earth.Lua.RegisterROTable(L, "OS_KIND",
			new Dictionary<string, int>() {
			{ "ANDROID", 1 },
			{ "IPHONE", 2 },
			{ "MAC", 3 },
			{ "WINDOWS", 4 },
			{ "UNKNOWN", 0 },
		});

		Earth.Lua.RegisterROTable(L, "SYSTEM",
			new Dictionary<string, int>() {
			{ "DEBUG", 0 },
		});
	}

	/// <summary>
	/// Reflects over glueType's public static methods and binds each to prefix plus method name,
	/// e.g. prefix "UI_" and a method Open become the Lua global UI_Open. Walking the array from
	/// the end does not change which methods are bound; two methods sharing a name, such as
	/// overloads, both map to the same global name.
	/// </summary>
	public static void RegistCommonFunctions(LuaInterface.Lua lua, string glueName, Type glueType)
	{
		System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static;
		System.Reflection.MethodInfo[] mehodInfoArr = glueType.GetMethods(bindingFlags);

		for(int i = mehodInfoArr.Length - 1; 0 <= i; --i)
		{
			System.Reflection.MethodInfo mehodInfo = mehodInfoArr[i];
			lua.RegisterFunction(glueName + mehodInfo.Name, null, mehodInfo);
		}
	}

	/// <summary>
	/// Wraps CreateLua in a coroutine run by CoroutineMng so loading can span frames.
	/// </summary>
	private UnityEngine.Coroutine	Create(string filepath, string execFunctionName = null)
	{
		return CoroutineMng.Start(CreateLua(filepath, execFunctionName));
	}

	/// <summary>
	/// args must not be null, since args.Length is read directly. Returns null when the request is
	/// refused or when no scene instance exists.
	/// </summary>
	public LuaInfo	CreateFromObjectId(string objectId, eReservedFunction functionType, params object[] args)
	{
		if(!this.CanStack(functionType, objectId))
		{
			// スタック管理により登録できませんでした
			return null;
		}

		objMap mapdata = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		if(mapdata != null)
		{
			// A known map object that has not reached the COMPLETED discovery state is ignored
			// entirely. Unknown ids (no map data) still go through.
			if(mapdata.discovery != (int)eDISCOVERY.COMPLETED)
			{
				// ゴールオブジェクト以外は反応すらさせない
				return null;
			}
		}

		// An empty params array is sent as nil with argNum 0, so the script receives { objectId,
		// type, 0, nil }; otherwise args travels as one nested array after its length.
		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_object", new object[]{ objectId, (int)functionType, argNum, args });
	}

	/// <summary>
	/// The scenario start file is checked before the stack check, so a scene without one is refused
	/// even while the scene script is idle.
	/// </summary>
	public LuaInfo	CreateFromUI(string sceneName, string uiPath, params object[] args)
	{
		eLOAD_PATH type = eLOAD_PATH.LUA;
		if(!ExternalUtil.IsExist(Earth.LuaPath.CreateLuaSceneScenarioFilePath(sceneName), type))
		{
			// スタートファイルさえ存在しなければ登録すらさせない
			return null;
		}

		// No allow-list entry has DUMMY, so a UI request is always refused while the scene script
		// is running and always passes this check while it is idle.
		if(!this.CanStack(eReservedFunction.DUMMY, sceneName))
		{
			// スタック管理により登録できませんでした
			return null;
		}

		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_ui", new object[]{ sceneName, uiPath, argNum, args });
	}

	/// <summary>
	/// Packs the same shape as the battle and base variants, all sent to reserve_execute_scene with
	/// the scene name first.
	/// </summary>
	public LuaInfo  CreateFromScene(string sceneName, eReservedFunction functionType, params object[] args)
	{
		if(!this.CanStack(functionType, sceneName))
		{
			// スタック管理により登録できませんでした
			return null;
		}
		
		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_scene", new object[]{ sceneName, (int)functionType, argNum, args });
	}

	/// <summary>
	/// Fixes the scene name to the battle scene, applies the stack check, then for Battle_Start,
	/// Battle_End and Mission_End applies an extra gate from Earth.Battle.LuaEvent.CallScript;
	/// other types skip those gates.
	/// </summary>
	public LuaInfo  CreateFromBattle(eReservedFunction functionType, params object[] args)
	{
		string sceneName = GAMEDEFINE.SCENENAME_BATTLE;

		if(!this.CanStack(functionType, sceneName))
		{
			// スタック管理により登録できませんでした
			return null;
		}

		if(functionType == eReservedFunction.Battle_Start)
		{
			if(!Earth.Battle.LuaEvent.CallScript.IsEnableBattleStart())
			{
				// バトル開始は登録できないようにする
				return null;
			}
		}

		if(functionType == eReservedFunction.Battle_End)
		{
			if(!Earth.Battle.LuaEvent.CallScript.IsEnableBattleEnd())
			{
				// バトル終了は登録できないようにする
				return null;
			}
		}

		if(functionType == eReservedFunction.Mission_End)
		{
			if(!Earth.Battle.LuaEvent.CallScript.IsEnableMissionEnd())
			{
				// ミッション終了は登録できないようにする
				return null;
			}
		}

		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_scene", new object[]{ sceneName, (int)functionType, argNum, args });
	}

	/// <summary>
	/// Same packing as CreateFromScene with the scene name fixed to the base scene.
	/// </summary>
	public LuaInfo	CreateFromBase(eReservedFunction functionType, params object[] args)
	{
		string sceneName = GAMEDEFINE.SCENENAME_BASE;

		if(!this.CanStack(functionType, sceneName))
		{
			// スタック管理により登録できませんでした
			return null;
		}
		
		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_scene", new object[]{ sceneName, (int)functionType, argNum, args });
	}

	/// <summary>
	/// The stack check is matched against fileName, not dirPath, so allow-list module names are
	/// compared with the bare file name.
	/// </summary>
	public LuaInfo	CreateFromAny(string dirPath, string fileName, eReservedFunction functionType, params object[] args)
	{
		if(!this.CanStack(functionType, fileName))
		{
			// スタック管理により登録できませんでした
			return null;
		}
		
		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_any", new object[]{ dirPath, fileName, (int)functionType, argNum, args });
	}

	/// <summary>
	/// Calls a named script function instead of a reserved type; because the check uses DUMMY, the
	/// request is refused whenever the scene script is running.
	/// </summary>
	public LuaInfo	CreateFromAnyFunction(string dirPath, string fileName, string functionName, params object[] args)
	{
		if(!this.CanStack(eReservedFunction.DUMMY, fileName))
		{
			// スタック管理により登録できませんでした
			return null;
		}
		
		int argNum = args.Length;
		if(argNum == 0)
		{
			args = null;
		}

		return this.internal_Create(0, "reserve_execute_any_function", new object[]{ dirPath, fileName, functionName, argNum, args });
	}

	/// <summary>
	/// Queues funcName directly on the scene instance, bypassing CanStack and the reserve_execute_*
	/// wrappers; the resulting LuaInfo is keyed by -1.
	/// </summary>
	public LuaInfo	DEBUG_Create(string funcName, params object[] args)
	{
		return this.internal_Create(1, funcName, args);
	}

	/// <summary>
	/// Mode 0 calls funcName at once and keys the LuaInfo by the id it returns; mode 1 queues
	/// funcName for Update and uses -1. Any other mode records -1 without calling anything.
	/// </summary>
	private LuaInfo internal_Create(int type, string funcName, object[] args)
	{
		var sceneInstance = this.GetSceneLuaInstance();
		if(sceneInstance == null)
		{
			return null;
		}

		// LuaのExec系関数を直接呼び出さずにMng経由で呼ぶのは、実行中でも返り値を取得できるようにするため
		int uniqueId = -1;
		if(type == 0)
		{
			// TestExecFunction returns -1 when the state, the function or its result is missing,
			// so a failed call still yields a LuaInfo, keyed by -1, rather than null.
			uniqueId = sceneInstance.TestExecFunction(funcName, args);
		}
		else if(type == 1)
		{
			sceneInstance.ExecFunction(funcName, args);
			uniqueId = -1;
		}

		var info = new LuaInfo(sceneInstance, uniqueId);
		// The entry stays until ReturnFromLua receives the same id or OnDestroy clears the
		// dictionary.
		this.dictLuaInfo.Add(uniqueId, info);

		// Runs an update pass right away, so a newly queued function is called in this frame in
		// addition to Unity's own Update call.
		this.Update();

		return info;
	}

	/// <summary>
	/// While the scene script is running, a request passes only if forceNoStackLuaEvent is false
	/// and an allow-list entry matches; while it is idle or absent, every request passes. E.g.
	/// Mission_End from the battle scene during a run matches (Mission_End, "") and passes.
	/// </summary>
	private bool	CanStack(eReservedFunction type, string moduleName)
	{
		if(this.IsRunning())
		{
			return !this.forceNoStackLuaEvent && this.CheckStack(type, moduleName);
		}

		return true;
	}

	private bool	CheckStack(eReservedFunction type, string moduleName)
	{
		int stackCount = stackFunctionArr.Length;
		for(int i = 0; i < stackCount; ++i)
		{
			if(stackFunctionArr[i].Check(type, moduleName))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Asks the scene script itself by calling its IsRunning function synchronously; gives false
	/// when there is no instance, its Lua state is gone, or nothing is returned.
	/// </summary>
	public bool		IsRunning()
	{
		var sceneInstance = this.GetSceneLuaInstance();
		if(sceneInstance == null)
		{
			return false;
		}

		// isEnable must be tested first, because ExecFunctionImmediate reads this.lua without a
		// null check.
		if(sceneInstance.isEnable)
		{
			object[] result = sceneInstance.ExecFunctionImmediate("IsRunning");
			if(result != null)
			{
				// The first return value must be a Lua boolean, otherwise the cast throws.
				return (bool)result[0];
			}
		}

		return false;
	}

	/// <summary>
	/// Matches the id that a script returned earlier through TestExecFunction; an unknown id, or
	/// one already answered, is ignored.
	/// </summary>
	public void ReturnFromLua(int uniqueId, bool completion, object returns)
	{
		if(this.dictLuaInfo.ContainsKey(uniqueId))
		{
			// オブジェクト以外の実行中に他のLuaイベントが完了した場合でも返り値を返せるように
			var info = this.dictLuaInfo[uniqueId];
			// The single returns value is wrapped, so LuaInfo.returns is a one-element array on
			// this path.
			info.SetReturn(completion, new object[]{ returns });

			// 返り値が設置されているため領域開放
			// ただし、VenusPからOPERATE_MENUを呼ぶような特殊なケースでのみ使われている
			this.dictLuaInfo.Remove(uniqueId);
		}
	}

	/// <summary>
	/// Unity calls this private method by name each frame, and internal_Create also calls it.
	/// Walking from the end lets RemoveAt run without skipping entries. An instance whose Update
	/// returns false, meaning no queued functions remain, is removed and its Lua state disposed, so
	/// the scene instance lives only while lua_update keeps returning true.
	/// </summary>
	private void	Update()
	{
		int count = this.listInstance.Count;
		for(int i = count - 1; 0 <= i; --i)
		{
			var luaInstance = this.listInstance[i];
			if(luaInstance == null)
			{
				this.listInstance.RemoveAt(i);
			}
			else if(!luaInstance.Update(UnityEngine.Time.deltaTime))
			{
				this.listInstance.RemoveAt(i);
				luaInstance.MyDestroy();
			}
			else
			{
			}
		}
	}

	/// <summary>
	/// The instance is added only after loading finishes, so during a load GetSceneLuaInstance
	/// still returns the previous front instance, or null. It is added even when loading failed:
	/// its lua is then null, ExecFunction queues nothing, and the next Update removes it.
	/// </summary>
	System.Collections.IEnumerator	CreateLua(string filepath, string execFunctionName = null, object[] args = null)
	{
		LuaInstance inst = new LuaInstance();

		UnityEngine.Coroutine cor = inst.CreateLua(filepath);
		if(cor != null)
		{
			yield return cor;
		}

		if(execFunctionName != null)
		{
			inst.ExecFunction(execFunctionName, args);
		}

		// Inserting at index 0 makes the newest instance the scene instance.
		this.listInstance.Insert(0, inst);
	}

	/// <summary>
	/// Clears the static onError handler, disposes each instance's Lua state and drops pending
	/// LuaInfo entries without setting their returns, so a holder of such a LuaInfo never sees
	/// isFinish become true.
	/// </summary>
	public override void	OnDestroy()
	{
		LuaInterface.Lua.onError = null;

		{
			int				max = this.listInstance.Count;
			for(int i = 0; i < max; ++i)
			{
				LuaInstance inst = this.listInstance[i];

				if(inst == null)
				{
					continue;
				}

				inst.MyDestroy();
			}
			this.listInstance.Clear();
		}

		this.dictLuaInfo.Clear();

		base.OnDestroy();
	}

	/// <summary>
	/// Null when nothing is loaded; otherwise the front entry, which is the instance CreateLua
	/// inserted last.
	/// </summary>
	private LuaInstance	GetSceneLuaInstance()
	{
		return (this.listInstance == null || this.listInstance.Count == 0) ? null : this.listInstance[0];
	}

	// 指定したテーブルを参照だけさせて書き換えを不可にする
	// ただし書き換えられても値をセットしなおさない限り影響は無し
	// 複雑な指定もできない
	public LuaInterface.LuaTable	GetReadonlyTable(string tableName)
	{
		// Null when no scene instance exists; the instance lookup itself needs a live Lua state.
		LuaInstance inst = this.GetSceneLuaInstance();
		return (inst == null) ? null : inst.GetReadonlyTable(tableName);
	}

	public object	GetReadonlyTableValue(string tableName, string key)
	{
		LuaInterface.LuaTable t = GetReadonlyTable(tableName);
		// Indexes the inner table by key, giving null when the table cannot be found.
		return (t == null) ? null : t[key];
	}

	#region		// 戻り値取得用クラス

	/// <summary>
	/// Result handle for one request; isFinish and returns keep their default values until
	/// ReturnFromLua calls SetReturn.
	/// </summary>
	public class LuaInfo
	{
		public LuaInfo(LuaInstance instance, int uniqueId)
		{
		}

		public bool isFinish{ get; private set; }
		public object[] returns{ get; private set; }

		private bool firstReturn{ get{ return (this.returns == null) ? false : (bool)this.returns[0]; } }

		/// <summary>
		/// isFinish and returns are stored before the completion save, so a caller polling isFinish
		/// sees the values even if that save throws.
		/// </summary>
		public void SetReturn(bool completion, object[] returns)
		{
			this.isFinish = true;
			this.returns = returns;

			if(completion)
			{
				// returnから戻ってきた時に必ず呼ばれるようにする
				// ツボ・タルを取るミッションで収集に成功失敗でも保存するために追加
				SingletonMonoBehaviour<dbUser>.instance.SaveGeneralText();
			}
		}
	}

	#endregion

	#region		// 内部インスタンスクラス

	/// <summary>
	/// Owns one Lua state plus a queue of script functions that Update calls each pass until each
	/// returns something other than true.
	/// </summary>
	public class LuaInstance
	{
		/// <summary>
		/// Number of failed downloads LoadLuaWWW accepts before giving up.
		/// </summary>
		private const int RETRY_COUNT = 5; 

		#region		// LuaFunctionインスタンスクラス

		class LuaFunctionInstance
		{
			public LuaInterface.LuaFunction function;
			public object[] args;

			public LuaFunctionInstance() {}

			/// <summary>
			/// A null function yields null, which Update treats as finished; null args calls the
			/// function with no arguments.
			/// </summary>
			public object[] Call()
			{
				if(this.function == null)
				{
					return null;
				}

				if(this.args == null)
				{
					return this.function.Call();
				}
			
				return this.function.Call(this.args);
			}
		}

		#endregion

		LuaInterface.Lua					lua;
		List<LuaFunctionInstance>			functions = new List<LuaFunctionInstance>();

		public LuaInstance() {}

		/// <summary>
		/// False before loading finishes, after a failed load, and after MyDestroy.
		/// </summary>
		public bool isEnable{ get{ return this.lua != null; }}

		public UnityEngine.Coroutine	CreateLua(string filepath)
		{
			return CoroutineMng.Start(this.LoadLuaWWW(filepath));
		}

		/// <summary>
		/// Synchronous variant that reads the script from Resources and leaves lua null when the
		/// asset is missing; bindings are registered before DoString so top-level script code can
		/// already call them.
		/// </summary>
		private void	LoadLua(string filepath)
		{
			UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(filepath);
			if(asset == null) return;

			LuaInterface.Lua newLua = new LuaInterface.Lua();
			LuaMng.RegisterGlobalDefines(newLua);
			LuaMng.RegistCommonFunctions(newLua);
			newLua.DoString(asset.text);
			UnityEngine.Resources.UnloadAsset(asset);

			this.lua = newLua;
		}

		/// <summary>
		/// Downloads the script through ExternalMng, retrying on error. E.g. errors on attempts 1
		/// to 5 raise retry to 5, the loop breaks with req null and lua stays null; an error
		/// followed by a success leaves retry at 1 and carries on. Constants and bindings are
		/// registered before DoFile so top-level script code can use them.
		/// </summary>
		private System.Collections.IEnumerator	LoadLuaWWW(string filepath)
		{
			LuaInterface.Lua newLua = new LuaInterface.Lua();

			ExternalRequest req = null;
			int retry = 0;
			do
			{
				req = SingletonMonoBehaviour<ExternalMng>.instance.LoadAssetWWW(filepath, 10);
				while(!req.IsLoaded())
				{
					yield return null;
				}

				if(req.IsError())
				{
					++retry;
					req = null;
				}


				if(retry >= RETRY_COUNT)
				{
					break;
				}
			}
			while(req == null);

			if(req == null) yield break;


			LuaMng.RegisterGlobalDefines(newLua);
			LuaMng.RegistCommonFunctions(newLua);
			// The script runs from the full local path, not from the request object, and the
			// request is released afterwards.
			newLua.DoFile(ExternalUtil.CreateFullpath(filepath));
			SingletonMonoBehaviour<ExternalMng>.instance.Unload(req);

			// lua is set last, so isEnable turns true only after the script has executed.
			this.lua = newLua;
		}

		/// <summary>
		/// Queues the function for Update rather than calling it; a missing state or function
		/// queues nothing. Inserting at index 0 while Update walks from the end means older queued
		/// functions run first in each pass.
		/// </summary>
		public void		ExecFunction(string functionName, object[] args = null)
		{
			if(this.lua == null)
			{
				return;
			}

			LuaInterface.LuaFunction func = this.lua.GetFunction(functionName);
			if(func == null)
			{
				return;
			}

			LuaFunctionInstance inst	= new LuaFunctionInstance();
			inst.function				= func;
			inst.args					= args;

			this.functions.Insert(0, inst);
		}

		// ここで返ったものをLuaMngのLuaInfo.returnsで返すことで
		public int			TestExecFunction(string functionName, object[] args = null)
		{
			if(this.lua == null)
			{
				return -1;
			}

			LuaInterface.LuaFunction func = this.lua.GetFunction(functionName);
			if(func == null)
			{
				return -1;
			}
			
			LuaFunctionInstance inst	= new LuaFunctionInstance();
			inst.function				= func;
			inst.args					= args;

			// Calls the function once, synchronously, without queuing it. The first return value
			// is parsed as the request id, e.g. a returned 12 gives 12; text that is not an
			// integer makes int.Parse throw.
			object[] result = inst.Call();
			if(result == null)
			{
				return -1;
			}

			return int.Parse(result[0].ToString());
		}

		// 関数実行の同期（ラッパー関数専用）
		public object[]		ExecFunctionImmediate(string functionName, object[] args = null)
		{
			// Needs a live Lua state: this.lua is used without a null check, which is why
			// IsRunning tests isEnable first.
			LuaInterface.LuaFunction func = this.lua.GetFunction(functionName);
			if(func == null)
			{
				return null;
			}
			
			LuaFunctionInstance inst	= new LuaFunctionInstance();
			inst.function				= func;
			inst.args					= args;
			return inst.Call();
		}

		// 指定したテーブルを参照だけさせて書き換えを不可にする
		// ただし書き換えられても値をセットしなおさない限り影響は無し
		// 複雑な指定もできない
		public LuaInterface.LuaTable	GetReadonlyTable(string tableName)
		{
			// Evaluates tableName as a Lua expression, e.g. "GAMEDEFINE" runs return GAMEDEFINE;
			// the value's __table field is returned, or null when the value or that field is not a
			// table.
			string script = "return " + tableName;
			object[] result = this.lua.DoString(script);
			{
				if(result != null)
				{
					var t0 = result[0] as LuaInterface.LuaTable;
					if(t0 != null)
					{
						return t0["__table"] as LuaInterface.LuaTable;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Runs one pass over the queue and reports whether anything remains. A function stays
		/// queued only while its first return value is true; a null result or false removes it, and
		/// a non-boolean first value makes the cast throw.
		/// </summary>
		public bool		Update(float deltaTime)
		{
			int length = this.functions.Count;
			for(int i = length-1; 0 <= i; --i)
			{
				LuaFunctionInstance inst = this.functions[i];
				if(inst == null)
				{
					this.functions.RemoveAt(i);
					--length;
					continue;
				}

				object[] result = inst.Call();
				if(result == null || !(bool)result[0])
				{
					this.functions.RemoveAt(i);
					--length;
				}
				else
				{
				}
			}

			// An empty queue, including one that never held a function, returns false, which makes
			// LuaMng remove and dispose this instance.
			if(length <= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// A second call does nothing, because lua is cleared after Dispose.
		/// </summary>
		public void		MyDestroy()
		{
			if(this.lua == null)
			{
				return;
			}

			this.lua.Dispose();
			this.lua = null;
		}
	}
	#endregion
}
