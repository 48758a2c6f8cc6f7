/*
 * Runs the 3D home base scene. SceneMain waits for plant data, builds a root_base hierarchy and
 * one BaseObject component per model, slot and plant, then Init starts the StartUpdate coroutine.
 * That coroutine calls Setup every frame until all monitored objects are set up and no fade is
 * playing, then calls UpdateScene every frame for touch, camera dolly, scale bar and growth or
 * recipe events. Camera state is shared through m_Scale, the CamJoint transforms and the limit
 * rects, which SetCameraPosZ, CamPosToScale and RefreshScaleBarPos keep in step with the scale bar
 * slider. Slot growth and new-recipe presentations run as coroutines whose non-null handles make
 * IsBasePlay false, so base input pauses while they play. Shutdown goes through EndBase, which
 * closes each UI scene in turn, then FinalizeScene and UnLoadBase, which release objects and null
 * the shared collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The static helpers below find the live instance through nguiMng.GetScene&lt;BaseMng&gt;() and do
/// nothing when none is registered, so they are safe to call outside the base scene.
/// </summary>
public class BaseMng : euiScene
{
	//!< 基地状態
	private enum BASE_STATE {
		/// <summary>
		/// StartUpdate dispatches only SETUP and UPDATE; FINALIZE is set by StartEndBase and makes
		/// the Play getter return false from then on.
		/// </summary>
		INIT,
		PRELOAD,
		SETUP,
		UPDATE,
		FINALIZE,
	}

	//!< タッチモード
	private enum TOUCH_MODE {
		/// <summary>
		/// m_TouchMode and m_NextTouchMode hold these values; ChangeTouchMode below reports true
		/// while the two differ.
		/// </summary>
		NONE,	//!< なし
		DRAG,	//!< ドラッグ
		SLIDE,	//!< スライド
		PINTCH,	//!< ピンチ
		MAX		//!< 最大
	}

	/// <summary>
	/// m_uiSceneState holds one of these, and _ChangeUISceneState compares the old and new value to
	/// decide which UI scenes to end or start. The entries after ACHIEVEMENT are base-menu
	/// sub-screens, as their trailing notes say.
	/// </summary>
	public enum UI_SCENE_STATE {
		TOP,
		PLANT,
		EQUIP_MENU,
		SKILL_MENU,
		SELL_MENU,
		ACHIEVEMENT,

		EQUIP_MENU_BUILDUP,		// BaseMenu + EquipmentBuildup
		EQUIP_MENU_BREAK,		// BaseMenu + Break
		SKILL_MENU_SET,			// BaseMenu + SkillSet
		SKILL_MENU_BUILDUP,		// BaseMenu + SkillBuildup
		SELL_MENU_SELL,			// BaseMenu + Sell
		EQUIP_MENU_EVO,			// BaseMenu + EquipEvo
		SELL_MENU_TRADE,		// BaseMenu + Trade

		MAX
	}

	//!< ガチャリスト
	enum eRequest
	{
		/// <summary>
		/// Key type of m_eStateList; RequestGacyaInfo is the only writer and uses INFO.
		/// </summary>
		INFO,
		MAX
	}
	enum eState
	{
		/// <summary>
		/// NONE after a successful reply, CONNECT while the request is pending, FAILED after a
		/// failed reply; isConnect and isSuccess scan these values.
		/// </summary>
		NONE,
		CONNECT,
		FAILED
	}

	/// <summary>
	/// Listener signature for cbBldEveChangeStateList; UpdateBuildupSccessEventState passes true
	/// whenever any kind's event flag flips.
	/// </summary>
	public delegate void cbBuildupEventChangeState(bool state);
	/// <summary>
	/// Stored by StartMagicEffect and invoked once by coroutineMagicSquareEffect, either 1.65
	/// seconds into the effect or at once when the asset fails to load, is missing or fails to
	/// instantiate.
	/// </summary>
	public delegate void cbMagicEffect();

	//!< 変数定義
	private BaseTouch m_Touch = null;
	/// <summary>
	/// Filled in Start from the base UI resource preloader and exposed read-only through
	/// _BasePreLoad.
	/// </summary>
	private BasePreLoad m_basePreLoad = null;

	/// <summary>
	/// Drives StartUpdate; Init moves it to SETUP, Setup moves it to UPDATE once everything is
	/// ready, and StartEndBase moves it to FINALIZE.
	/// </summary>
	private BASE_STATE m_State = BASE_STATE.INIT;
	/// <summary>
	/// The root_base object made by CreateRootBase under RootObj; every base model is built under
	/// it, and UnLoadBase destroys it.
	/// </summary>
	private GameObject m_BaseRoot = null;
	/// <summary>
	/// Found as the "offset" child of m_BaseRoot in SetRootBasePosition, so it stays null until
	/// InitCamera runs; SetBaseScale positions and scales it.
	/// </summary>
	private Transform m_BaseRootOfs = null;	//根本のオフセットオブジェクト
	public GameObject m_BaseCamera = null;	// カメラ

	/// <summary>
	/// The inner CamJoint transform; touch input moves it in x and z, and ClampCameraPosition keeps
	/// its z inside the current limit rect.
	/// </summary>
	private Transform m_JointCamera = null;
	/// <summary>
	/// The object tagged MainCamera; its local z is treated as the dolly distance by SetCameraPosZ,
	/// CamPosToScale and RefreshScaleBarPos.
	/// </summary>
	private GameObject m_MapCamera = null;
	/// <summary>
	/// SetVisible(true) removes this light's flare and keeps it in m_SunFlareBackup;
	/// SetVisible(false) puts it back when both are non-null.
	/// </summary>
	private GameObject m_SunFlare = null;
	private Flare m_SunFlareBackup = null;

	private GameObject m_ScaleBarDirect = null;
	private GameObject m_ScaleBarPitch = null;

	/// <summary>
	/// Added in Start; SetupDollyCamera wires it to the CamJoint cameras, and StartDollyCamera and
	/// StartupDollyCamera set its target, zoom and screen position.
	/// </summary>
	public BaseCameraSmoothMove m_cam_dolly = null;

	/// <summary>
	/// UpdateCamLimitRect blends far and near into current by the scale bar position; only
	/// current.yMin and current.yMax are used, as the z clamp range.
	/// </summary>
	public Rect camera_limit_rect_far;
	public Rect camera_limit_rect_near;
	public Rect camera_limit_rect_current;
	/// <summary>
	/// Both start at NONE; FinalizeMember resets TouchMode to NONE.
	/// </summary>
	private TOUCH_MODE m_TouchMode = TOUCH_MODE.NONE;
	private TOUCH_MODE m_NextTouchMode = TOUCH_MODE.NONE;

	/// <summary>
	/// Set in InitCamera to screenBaseHeight * 11.2 (0.0875 * 128); multiplied by BaseScale it
	/// gives the camera distance that m_Scale is measured against.
	/// </summary>
	public float base_cam_dis_basing_point = 0;

	/// <summary>
	/// Maps object names to their BaseObject components: the fixed models, "base_ALL_middle[NN]"
	/// slots, plant resources and "base_koubou[NN]" plants. UnLoadBase nulls it.
	/// </summary>
	private Dictionary<string, BaseObject> m_BaseObjects = new Dictionary<string, BaseObject>();

	/// <summary>
	/// Setup waits until every object in this list reports set up before showing the scene;
	/// UnLoadBase nulls it.
	/// </summary>
	private List<BaseObject> root_base_monitor_obj = new List<BaseObject>();

	private GameObject[] m_Koubou = new GameObject[20];

	/// <summary>
	/// Number of slots, from the rank for the item count, or the debug maximum when dbPlantUser
	/// enables it; it is never below 0.
	/// </summary>
	int m_base_size = 0;

	/// <summary>
	/// Read by ClampCameraPosition; turned off while the add-slot animation runs and back on in
	/// GrowthFinished.
	/// </summary>
	private bool camera_clamp_mode = true;

	/// <summary>
	/// Handle of the StartUpdate coroutine, kept so CallStartUpdate and CallEndUpdate can stop it.
	/// </summary>
	IEnumerator m_startCor = null;

	/// <summary>
	/// When false, SetVisible skips all environment, flare, camera and scale-bar changes; BaseStop
	/// clears it and BasePlay sets it again.
	/// </summary>
	private bool m_ChangeCameraMode = true;

	private BaseAddSlot baseAddSlot = null;
	/// <summary>
	/// Non-null while the add-slot animation runs; IsPlayAddSlot reads it, and GrowthFinished or
	/// FinalizeScene ends it.
	/// </summary>
	private IEnumerator baseAddSlotCoroutine = null;

	/// <summary>
	/// Handle of coroutineMagicSquareEffect; non-null means the effect is running, as
	/// IsPlayMagicEffect reports.
	/// </summary>
	private IEnumerator m_magicSquareEffectCoroutine = null;
	/// <summary>
	/// Asset request for the magic square effect; reused while it is still loading and released by
	/// the coroutine or by UnLoadBase.
	/// </summary>
	private ExternalRequest m_abMagicEffect = null;
	private cbMagicEffect m_cbEndMagicEffect = null;

	/// <summary>
	/// Non-null while the new-recipe presentation runs, which makes IsBasePlay false.
	/// </summary>
	private IEnumerator m_newRecipeEffectCoroutine = null;
	/// <summary>
	/// The heading scene and its effect scene shown by coroutineNewRecipeEffect, ended there or in
	/// UnLoadBase.
	/// </summary>
	private euiBaseSimpleObject m_NewRecipe = null;
	private euiBaseSimpleObject m_NewRecipeEffect = null;
	/// <summary>
	/// Set by OnTouchNewRecipeTap; the recipe coroutine waits for it before closing the heading.
	/// </summary>
	private bool m_isNewRecipeTouch = false;

	/// <summary>
	/// When true at FinalizeScene, persistent data is saved; SceneMain clears it on entry.
	/// </summary>
	private bool m_isNewRecipeSave = false;

	//!< SPモード用
	private bool m_isGetItem = false;

	/// <summary>
	/// Created at the end of Init and nulled in UnLoadBase, so Add/Remove of listeners only works
	/// in between.
	/// </summary>
	private List<cbBuildupEventChangeState> cbBldEveChangeStateList;
	/// <summary>
	/// One flag per eBUILDUP_KIND, recomputed each frame by UpdateBuildupSccessEventState.
	/// </summary>
	private bool[] m_isBuildupEvent = new bool[(int)eBUILDUP_KIND.eBUILDUP_KIND_MAX];

	/// <summary>
	/// The item box button scene added in SceneMain; while it reports IsPlay, IsBasePlay returns
	/// false.
	/// </summary>
	private euiBaseSimpleObject m_ItemBoxButton = null;

	//システム用SE保持
	private Dictionary<string, int> m_playEnvSeIdList;
	/// <summary>
	/// CamJoint's local rotation saved in SetRootBasePosition before it is turned to look down, and
	/// restored in SetVisible(false).
	/// </summary>
	public Quaternion m_BackupCamRotation;

	public bool m_TutorialCommWaitFlag = false;
	private BaseTutorial m_tutorial = new BaseTutorial();

	public float m_Scale = 1f;		// (m_BaseCamera.transform.position.z ÷ 基準距離)
	/// <summary>
	/// Passed by ref to BaseTouch.Update together with m_Scale; InitCamera sets both to the same
	/// start value.
	/// </summary>
	private float m_ScaleTarget = 1f;

	/// <summary>
	/// Exposed through BaseScale, whose setter also raises m_baseScaleUpdate so UpdateScene
	/// re-applies the scale.
	/// </summary>
	[SerializeField]
	private float m_baseScale = 0.003f;
	/// <summary>
	/// Added to m_baseElevation for the offset height; with the defaults the offset sits at y =
	/// 2000 + 250 = 2250.
	/// </summary>
	[SerializeField]
	private float m_baseHeight = 250f;
	public bool m_baseScaleUpdate = false;
	private float m_baseElevation = 2000f;

	/// <summary>
	/// Applied to the map camera's field of view in SetupCameraPosition.
	/// </summary>
	public float m_baseFOV = 5f;

	public float CAM_DOLLY_MAX = 11.6875f;
	/// <summary>
	/// Used as the zoom base: StartDollyCamera sets zoom to CAM_DOLLY_MIN * zoom, so the default
	/// zoom of 20 gives 5.5625 * 20 = 111.25.
	/// </summary>
	public float CAM_DOLLY_MIN = 5.5625f;
	/// <summary>
	/// StartupDollyCamera uses CAM_DOLLY_START * 20 = 172.5 as the opening zoom.
	/// </summary>
	public float CAM_DOLLY_START = 8.625f;

	public float CAM_DOLLY_RATE = 0.1f;

	public float CAM_FARCLIP_MAX = 1500f;
	public float CAM_FARCLIP_MIN = 300f;

	public float CAM_NEARCLIP_MAX = 0.03f;
	public float CAM_NEARCLIP_MIN = 0.01f;

	public float CAM_TOUCH_DIS = 600f;

	public float camDollyMin = 0f;
	public float camDollyMax = 1f;

	public float[] sliderAnimFrame = new float[] {
		0f,
		0.25f,
		0.5f,
		0.75f,
		1f,
	};

	/// <summary>
	/// Request state per eRequest; UnLoadBase nulls it, after which isConnect and isSuccess cannot
	/// be read.
	/// </summary>
	Dictionary<eRequest, eState> m_eStateList = new Dictionary<eRequest, eState>();
	/// <summary>
	/// Filled by Earth.GacyaSession.GetList in RequestGacyaInfo and scanned by
	/// TryGetLoadGacyaBalloonSpriteName.
	/// </summary>
	Dictionary<string, commMysteryInfo> m_GacyaList = new Dictionary<string, commMysteryInfo>();

	string m_plant_id;
	int m_slot_no;

	/// <summary>
	/// Remembers the id found by TryGetLoadGacyaBalloonSpriteName for GetGacyaBaloonSpriteName.
	/// </summary>
	private string m_GacyaBalloonSpriteName = null;

	/// <summary>
	/// Handle of StartEndBase; non-null while shutdown runs. EndBase starts it only once, and
	/// SceneMain waits for it to clear.
	/// </summary>
	IEnumerator m_ieEndBase = null;

	/// <summary>
	/// Starts at MAX so the first change to TOP (from Start) differs and runs the switch that
	/// starts the menu scenes.
	/// </summary>
	private UI_SCENE_STATE m_uiSceneState = UI_SCENE_STATE.MAX;

	//============================================================================
	//  Public member.
	//============================================================================
	public BaseTouch Touch { get { return (m_Touch); } }
	public BasePreLoad _BasePreLoad { get { return m_basePreLoad; } }

	public bool CameraClampMode
	{
		get{ return camera_clamp_mode; }
		set{ camera_clamp_mode = value; }
	}

	/// <summary>
	/// The getter is false once m_State is FINALIZE even if m_isPlay is true; the setter writes
	/// only m_isPlay, so UpdateScene setting it true each frame cannot undo FINALIZE.
	/// </summary>
	protected bool Play
	{
		get { return (IsPlay() && m_State != BASE_STATE.FINALIZE); }
		set { m_isPlay = value; }
	}

	private TOUCH_MODE TouchMode { get { return m_TouchMode; } set {m_TouchMode = value;} }
	private TOUCH_MODE NextTouchMode { get { return m_NextTouchMode; } set{m_NextTouchMode = value;} }

	/// <summary>
	/// Compares this class's own touch-mode fields; UpdateScene uses BaseTouch.ChangeTouchMode
	/// instead when choosing the snap mode.
	/// </summary>
	public bool ChangeTouchMode()
	{
		if(m_NextTouchMode != m_TouchMode){
			return true;
		}
		return false;
	}


	/// <summary>
	/// Set by other screens; FinalizeScene saves persistent data when it is still set.
	/// </summary>
	public void SetNewRecipeSave() { m_isNewRecipeSave = true; }
	public void ResetNewRecipeSave() { m_isNewRecipeSave = false; }
	public bool IsNewRecipeSave() { return m_isNewRecipeSave; }

	//!< SPモード用
	public bool IsGetItem() { return m_isGetItem; }
	/// <summary>
	/// While the flag is set, IsBasePlay returns false for every caller.
	/// </summary>
	public void StartGetItemFlag() { m_isGetItem = true; }
	public void EndGetItemFlag() { m_isGetItem = false; }

	public BaseTutorial Tutorial { get { return m_tutorial; } }

	public float BaseScale 
	{
		get { return m_baseScale; } 
		// The setter raises m_baseScaleUpdate even if the value is unchanged, so the next
		// UpdateScene re-applies scale and camera position.
		set { m_baseScaleUpdate = true; m_baseScale = value; } 
	}
	public float BaseHeight 
	{
		get { return m_baseHeight; }
		set { m_baseHeight = value; }
	}

	public string PlantID
	{
		get { return m_plant_id; }
		set { m_plant_id = value; }
	}

	public int SlotNo
	{
		get { return m_slot_no; }
		set { m_slot_no = value; }
	}

	/// <summary>
	/// True when any request is CONNECT; an empty m_eStateList gives false.
	/// </summary>
	public bool isConnect
	{
		get
		{
			foreach (eState state in m_eStateList.Values)
			{
				if (state == eState.CONNECT) return true;
			}
			return false;
		}
	}
	/// <summary>
	/// False when any request FAILED; an empty m_eStateList gives true, so it is only meaningful
	/// together with isConnect.
	/// </summary>
	public bool isSuccess
	{
		get
		{
			foreach (eState state in m_eStateList.Values)
			{
				if (state == eState.FAILED) return false;
			}
			return true;
		}
	}

	//============================================================================
	//  Unity Event Function.
	//============================================================================
	private void Start()
	{
		// Start preloads base UI resources, adds the dolly and add-slot components to this object,
		// and then requests the TOP UI state.
		m_basePreLoad = Earth.BaseUI.Resource.PreLoad();
		m_cam_dolly	= gameObject.AddComponent<BaseCameraSmoothMove>();

		baseAddSlot = uiUtil.AddComponent<BaseAddSlot>( transform, true );
		ChangeUISceneState(UI_SCENE_STATE.TOP);
	}

	/// <summary>
	/// Routes through the registered BaseMng so other screens can change the base UI state without
	/// holding a reference; with no scene registered, nothing happens.
	/// </summary>
	public static void ChangeUISceneState(UI_SCENE_STATE nextState) {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if(base_mng != null) { base_mng._ChangeUISceneState(nextState); }
	}

	public void ChangeUISceneStateTop() {
		ChangeUISceneState(UI_SCENE_STATE.TOP);
	}

	/// <summary>
	/// Only acts when the state changes. It first ends the scenes that belong to the state being
	/// left, then starts scenes for the new one, then records it.
	/// </summary>
	public void _ChangeUISceneState(UI_SCENE_STATE nextState) {
		if(nextState != m_uiSceneState) {
			//! BaseMenuを閉じる
			if(m_uiSceneState == UI_SCENE_STATE.TOP) {
				// Leaving TOP for a plain equip, skill or sell menu keeps euiBaseMenu open,
				// because those states sit on top of it; any other target closes it.
				if( nextState != UI_SCENE_STATE.EQUIP_MENU
					&& nextState != UI_SCENE_STATE.SKILL_MENU
					&& nextState != UI_SCENE_STATE.SELL_MENU
				  ) {
					SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBaseMenu>();
				}

				//! TOP 画面の切り替えは、栽培所情報を消す
				if(nextState != UI_SCENE_STATE.PLANT) {
					SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBase>();
				}
			}

			// SKILL_MENU_BUILDUP is in this group too, so leaving any equip screen or skill
			// buildup ends both buildup scenes, except the one the new state uses.
			if( m_uiSceneState == UI_SCENE_STATE.EQUIP_MENU
				|| m_uiSceneState == UI_SCENE_STATE.EQUIP_MENU_BUILDUP
				|| m_uiSceneState == UI_SCENE_STATE.SKILL_MENU_BUILDUP
				|| m_uiSceneState == UI_SCENE_STATE.EQUIP_MENU_BREAK
				|| m_uiSceneState == UI_SCENE_STATE.EQUIP_MENU_EVO
			  ) {
				// Moving back to EQUIP_MENU keeps both buildup scenes alive.
				if( nextState != UI_SCENE_STATE.EQUIP_MENU ) {
					if( nextState != UI_SCENE_STATE.EQUIP_MENU_BUILDUP ) {
						//! CursorMode.Plantの状態で遷移するとstateがActiveで残ってしまい、3Dのとき押せなくなる
						SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBuildup>();
					}
					if( nextState != UI_SCENE_STATE.SKILL_MENU_BUILDUP ) {
						//! CursorMode.Plantの状態で遷移するとstateがActiveで残ってしまい、3Dのとき押せなくなる
						SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiSkillBuildup>();
					}
				}
			}

			if( m_uiSceneState == UI_SCENE_STATE.PLANT ) {
				//! Plant閉じたら、ListItemShortとbaseConfirmPopupも閉じる
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBaseListItemShort>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBaseConfirmPopup>();
			}

			// Only TOP starts anything; StartMissingScene is called with -1 for both menus, and
			// the other states rely on their own screens.
			switch(nextState) {
				case UI_SCENE_STATE.TOP:
					SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>(-1);
					SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBase>(-1);
					break;
				case UI_SCENE_STATE.EQUIP_MENU:
					break;
				case UI_SCENE_STATE.SKILL_MENU:
					break;
				case UI_SCENE_STATE.SELL_MENU:
					break;
				case UI_SCENE_STATE.PLANT:
					break;
				case UI_SCENE_STATE.ACHIEVEMENT:
					break;
			}
			m_uiSceneState = nextState;
		}
	}

	//============================================================================
	//  Scene Proc.
	//============================================================================
	protected override IEnumerator SceneMain()
	{
		while (!SingletonMonoBehaviour<dbPlantUser>.instance.IsValid()) yield return null;

		// Created here and nulled in UnLoadBase; PlayEnvSound returns early while it is null.
		m_playEnvSeIdList = new Dictionary<string, int>();

		ResetNewRecipeSave();

		// Copies the dont-touch flag from nguiMng so touch and some IsBasePlay checks stay blocked
		// while it is set.
		Tutorial_DontTouch( SingletonMonoBehaviour<nguiMng>.instance.BaseDontTouch );

		// A shutdown from a previous visit may still be running; building again before it clears
		// m_ieEndBase would mix old and new objects.
		while( m_ieEndBase != null ) {
			yield return new WaitForEndOfFrame();
		}

		// 暗転中に3D位置を合わせ込む
		SingletonMonoBehaviour<nguiMng>.instance.fadeMng.defaultFadeToBase = 1f;
		// renderQueue + 100 puts the fade above this scene; the same offset is used in
		// StartEndBase and BaseFadeOut.
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut( renderQueue + 100, 1f, 0.375f );

		{
			// Resets the top menu's colliders when that menu exists.
			euiTopMenu menuUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
			if( menuUI != null ) { menuUI.ResetEnabledColliders(); }
		}

		// The lower tree entry below is given this object as root, but the build loop replaces
		// every entry's root with m_BaseRoot.
		GameObject root_obj = GameObject.Find( "RootObj" );

		root_base_monitor_obj.Clear();

		// 栽培所を何個確保済みかのデータ。
		int confirmed_count = 0;

		// These four sprites are unloaded by name in UnLoadBase; the two lists must stay paired.
		LoadSprite("pro_signboard06", 10);
		LoadSprite("pro_signboard07", 10);
		LoadSprite("pro_signboard08", 10);
		LoadSprite("REC_0012", 10);

		// MYADR所持数によって栽培所数を確定させる
		int point = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0004");
		entityRank rank = SingletonMonoBehaviour<dbRank>.instance.GetRank( point );
		int base_size = rank.basesize;
		if( base_size < 0 ) { base_size = 0; }
		m_base_size = base_size;

		// Slot states are set up before counting confirmed slots, so confirmed_count reflects the
		// current data.
		SingletonMonoBehaviour<dbPlantUser>.instance.SetupSlotState();
		confirmed_count = SingletonMonoBehaviour<dbPlantUser>.instance.GetConfirmedCount();

		// A debug override replaces the slot count but not confirmed_count.
		if( SingletonMonoBehaviour<dbPlantUser>.instance.UseDbgBaseSize() ) {
			m_base_size = SingletonMonoBehaviour<dbPlantUser>.instance.DbgBaseSizeMax;
		}

		// どのデータを読み込んで生成するかの対応表
		List<BaseObject.BaseObjInfo> objBaseInfoList = new List<BaseObject.BaseObjInfo>() {
			new BaseObject.BaseObjInfo(
				"mon0000_usagi"
				, 10
				, null
				, string.Empty
				, null
				, false
				, "mon0000a"
			),
			new BaseObject.BaseObjInfo(
				"base_ALL"
				, 10
				, root_obj
				, "offset/bg/offset"
				, null
				, true
				, "base_ALL_lower"
			),
			new BaseObject.BaseObjInfo(
				"base_ALL"
				, 10
				, null
				, "offset/bg/offset"
				, null
				, true
				, "base_ALL_upper"
			),
			new BaseObject.BaseObjInfo(
				"base_ALL"
				, 10
				, null
				, string.Empty
				, null
				, false
				, "base_ALL_middle"
			),

			new BaseObject.BaseObjInfo(
				"base_koubou_slot"
				, 10
				, null
				, string.Empty
				, null
				, false
				, null
			),
		};

		// One more info entry is added for each plant resource in "sortDisp" order; the later
		// lookup m_BaseObjects[entity.GetResName()] expects each entry's Name to equal that
		// resource name.
		foreach (entityPlant entity in SingletonMonoBehaviour<dbPlant>.instance.GetIDList("sortDisp"))
		{
			string res_name = entity.GetResName();

			objBaseInfoList.Add(new BaseObject.BaseObjInfo(
				res_name			// 各ノードオブジェクト
				, 10
				, null
				, string.Empty
				, null
				, false
				, null
			));
		}

		// Runs a regular GC pass before the many model components are created.
		SystemUtil.RunRegularlyGC();

		// root_baseオブジェクトを作って、その子にoffsetオブジェクトを、その子にbgオブジェクトとkoubouオブジェクトを作る。
		m_BaseRoot = CreateRootBase( GameObject.Find( "RootObj" ) );

		// Order matters: "mon0000a" is the first entry, and the lower tree looks it up in
		// m_BaseObjects, which would throw KeyNotFoundException if it came later.
		foreach( BaseObject.BaseObjInfo info in objBaseInfoList ) {
			if (info.Name == "base_ALL_upper") {
				BaseObjectTreeUpper base_object_upper = gameObject.AddComponent<BaseObjectTreeUpper>();
				m_BaseObjects[info.Name] = base_object_upper;
				// Upper tree size is the smaller of slot count and confirmed count; for 5 slots
				// and 3 confirmed it is 3.
				if (m_base_size <= confirmed_count) {
					base_object_upper.BaseSize = m_base_size;
				} else {
					base_object_upper.BaseSize = confirmed_count;
				}
			}
			else if (info.Name == "base_ALL_lower") {
				// The lower tree is given the mon0000a object as its wait list, so it sets up only
				// after that object.
				m_BaseObjects[info.Name] = gameObject.AddComponent<BaseObjectTreeLower>(); 
				// use monitor
				List<BaseObject> monitor_obj_lower = new List<BaseObject>() {
					m_BaseObjects["mon0000a"]
				};
				info.wait_list = monitor_obj_lower;
			}
			else {
				m_BaseObjects[info.Name] = gameObject.AddComponent<BaseObject>();
			}

			// Every entry is rooted at m_BaseRoot, overriding whatever root the table gave it.
			info.root = m_BaseRoot;
			m_BaseObjects[info.Name].SetBaseObject(info);
		}

		// Setup waits on these three and on every slot and plant added below.
		root_base_monitor_obj.Add(m_BaseObjects["mon0000a"]);
		root_base_monitor_obj.Add(m_BaseObjects["base_ALL_lower"]);
		root_base_monitor_obj.Add(m_BaseObjects["base_ALL_upper"]);

		{
			// Each slot waits on the "base_ALL_middle" template object built in the loop above.
			List<BaseObject> monitor_obj = new List<BaseObject>() {
				m_BaseObjects["base_ALL_middle"]
			};

			// 植えられるようになったワークスペース（栽培所）の分だけ植える場所を用意する
			for (int slot_num = 0; slot_num < m_base_size; ++slot_num) {
				string prefab_name = "base_ALL_middle";
				// Slot names use two-digit numbers, so slot 3 becomes "base_ALL_middle[03]"; the
				// second block looks slots up by the same format.
				string name = "base_ALL_middle[" + slot_num.ToString("00") + "]";

				BaseObjectMiddle middle = gameObject.AddComponent<BaseObjectMiddle>();
				m_BaseObjects[name] = middle;

				middle.SetBaseObject(
						new BaseObject.BaseObjInfo(
							"base_ALL"
							, 10
							, m_BaseRoot
							, "offset/koubou"
							, monitor_obj
							, true
							, prefab_name
						)
				);
				middle.SlotNo = slot_num;
				// A slot is confirmed when its index is below confirmed_count; with 3 confirmed,
				// slots 0 to 2 are confirmed.
				middle.Confirmed = (slot_num < confirmed_count);

				if( slot_num == 0 && confirmed_count == 0 ) { // 最初の栽培所がまだ建っていない場合、ノボリを隠す
					if(SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(30) == true) {
						middle.Confirmed = false;
					}
				}

				root_base_monitor_obj.Add( middle );
			}
		}

		{
			// Plants wait on mon0000a, the slot template, every plant resource and every middle
			// slot, so they set up after all of these.
			List<BaseObject> monitor_obj = new List<BaseObject>() {
				m_BaseObjects["mon0000a"]
				, m_BaseObjects["base_koubou_slot"]
			};

			foreach (entityPlant entity in SingletonMonoBehaviour<dbPlant>.instance.GetIDList("sortDisp")) {
				monitor_obj.Add(m_BaseObjects[entity.GetResName()]);
			}

			for (int slot_num = 0; slot_num < m_base_size; ++slot_num) {
				string name = "base_ALL_middle[" + slot_num.ToString("00") + "]";
				monitor_obj.Add(m_BaseObjects[name]);
				root_base_monitor_obj.Add(m_BaseObjects[name]);
			}

			//! 栽培所を何個確保済みかのデータを用意しておく
			for( int slot_num = 0; slot_num < m_base_size; ++slot_num) {
				// A record is added for each slot before AddPlant reads it through
				// dbPlantUser.Get(slot_num).
				SingletonMonoBehaviour<dbPlantUser>.instance.Add( slot_num, string.Empty );
				// AddPlant returns null for empty slots or unknown plant ids; only real plants are
				// added to the monitor list.
				BaseObjectPlant plant = AddPlant( slot_num, monitor_obj, false );
				if( plant != null ) {
					root_base_monitor_obj.Add( plant );
				}
			}
		}

		// ItemBoxボタン
		m_ItemBoxButton = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBaseSimpleObject>(renderQueue);
		m_ItemBoxButton.m_prefabName = "Button_Item";
		// No fall-through press handler; only the touch event added in SetupButtonItem reacts.
		m_ItemBoxButton.m_onFallThroughPress = null;
		// SetupButtonItem runs once the button prefab is set up, which is when its touch area
		// exists.
		m_ItemBoxButton.SetSetupedCB( SetupButtonItem );
		m_ItemBoxButton.StartScene();
		m_ItemBoxButton.transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		m_ItemBoxButton.transform.localPosition = new Vector3( 0f, 10f );	// 下げる

		// Init moves the state to SETUP and starts the update loop; isInit is raised only after
		// that.
		InitializeScene();

		isInit = true;
	}

	/// <summary>
	/// Pressing Offset/Btn_Img marks the button as playing, which blocks IsBasePlay, and switches
	/// the UI scene mode to Item.
	/// </summary>
	private void SetupButtonItem( euiBaseObject base_obj ) {
		euiButton.AddTouchEvent( base_obj.cTransform
				, "Offset/Btn_Img"
				, delegate( GameObject obj ) {
					m_ItemBoxButton.SetIsPlay( true );
					SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Item;
				}
		);
	}

	/// <summary>
	/// Returns false when the button was never created or has been cleared.
	/// </summary>
	public bool IsPlayItemBoxButton() {
		if( m_ItemBoxButton != null ) {
			return ( m_ItemBoxButton.IsPlay() );
		}
		return ( false );
	}

	/// <summary>
	/// Acts only when the display state actually changes; on showing, it places the button at (180,
	/// -350) and resets raycast touch state under the base root.
	/// </summary>
	public void DispItemBoxButton(bool disp) {
		if( ( m_ItemBoxButton != null ) && ( m_ItemBoxButton.IsDisp() != disp ) ) {
			if( disp ) {
				m_ItemBoxButton.DispObject();
				m_ItemBoxButton.SetupTrans( new Vector3( 180f, -350f, 0f ), 1f );
				ResetUITouch();
			}else{
				m_ItemBoxButton.DispOffObject( false );
			}
		}
	}

	/// <summary>
	/// Builds a plant component for one slot. With add_slot false it needs a record with a plant id
	/// known to dbPlant; with add_slot true it builds a "Slot" placeholder using the
	/// base_koubou_slot prefab for a record not yet built and confirmed.
	/// </summary>
	public BaseObjectPlant AddPlant( int slot_num, List<BaseObject> monitor_obj, bool add_slot ) {
		string plant_id = string.Empty;
		string prefab_id = "base_koubou_slot";
		bool _add_slot = false;

		//! 栽培所データの確認
		entityPlantUser plant_user_entity = SingletonMonoBehaviour<dbPlantUser>.instance.Get(slot_num);
		// dbPlantUser.Get(slot_num) returning null always yields null.
		if(plant_user_entity != null) {	//! 栽培所データがある
			if(add_slot == true) {
				// For an added slot, an already built and confirmed record needs no placeholder.
				if(plant_user_entity.IsBuild() == true && plant_user_entity.ConfirmedGrowth == true ) {
					//! 栽培所を増やす場合の確認
					return null;
				}
			}else{
				//! 通常の場合の確認
				if(plant_user_entity.IsEmpty() == true) {
					// In the normal case an empty slot has nothing to show.
					return null;
				}
			}

			// A plant id takes this branch only in the normal case; its prefab is the plant's
			// resource name instead of the slot prefab.
			if( string.IsNullOrEmpty( plant_user_entity.PlantID ) == false && add_slot == false ) {	//! 栽培id指定あり
				entityPlant plant_entity = SingletonMonoBehaviour<dbPlant>.instance.Get( plant_user_entity.PlantID );
				if(plant_entity == null) {
					return null;
				}

				plant_id = plant_entity.id;
				prefab_id = plant_entity.GetResName();
			}else{
				// Normal case with no plant id gives no plant; the add-slot case continues and
				// marks _add_slot.
				if(add_slot == false) {
					return null;
				}
				_add_slot = true;
			}
		}else {	//! 栽培所データがない
			// Reached only when no record exists, so this returns null.
			if(plant_user_entity == null) {
				return null;
			}
		}

		// Slot 4 gives "base_koubou[04]", or "base_koubou[04]Slot" when add_slot is true, so a
		// placeholder and a real plant can coexist in m_BaseObjects.
		string base_name = "base_koubou[" + slot_num.ToString("00") + "]" + ((add_slot == true) ? ("Slot") : (string.Empty));
		BaseObjectPlant plant = gameObject.AddComponent<BaseObjectPlant>();
		// An existing entry with the same name is overwritten.
		m_BaseObjects[base_name] = plant;
		plant.SetBaseObject(
				new BaseObject.BaseObjInfo(
					prefab_id
					, 10
					, m_BaseRoot
					, "offset_koubou"
					, monitor_obj
					, true
					, null
				)
		);

		// plant_id stays empty for placeholders.
		plant.SlotNo = slot_num;
		plant.PlantID = plant_id;

		// For a placeholder under construction, the plant registers for the build-complete
		// callback and the status monitor is started.
		if(_add_slot == true && plant_user_entity.InStateConstruction() == true) {	//! 栽培所建設中の場合
			SingletonMonoBehaviour<dbPlantUser>.instance.CBBuildCompleteBase( plant.OnBuilcComplete, plant.SlotNo );
			SingletonMonoBehaviour<dbPlantUser>.instance.StartMonitorBuildPlantStatus();
		}

		return plant;
	}

	/// <summary>
	/// Builds root_base/offset/{bg/offset, koubou} and attaches it to parent; the "offset" and
	/// "offset/bg/offset" and "offset/koubou" paths used elsewhere rely on this shape.
	/// </summary>
	private GameObject CreateRootBase( GameObject parent )
	{
		GameObject ret    = new GameObject( "root_base" );
		GameObject ofs    = new GameObject( "offset" );
		GameObject bg     = new GameObject( "bg" );
		GameObject bg_ofs = new GameObject( "offset" );
		GameObject koubou = new GameObject( "koubou" );

		uiUtil.SetParent( bg_ofs, bg );
		uiUtil.SetParent( bg, ofs );
		uiUtil.SetParent( koubou, ofs );
		uiUtil.SetParent( ofs, ret );

		// All five objects are new, so the tree is created fresh each time SceneMain runs.
		uiUtil.SetParent( ret, parent );

		return ret;
	}

	protected void InitializeScene()
	{
		Init();
	}

	/// <summary>
	/// Runs once per frame while the scene is displayed; it ends by itself when IsDisp turns false,
	/// and CallEndUpdate can stop it sooner.
	/// </summary>
	public IEnumerator StartUpdate()
	{
		while( IsDisp() == true ) {
			switch (m_State) {
			case BASE_STATE.SETUP:
				Setup();
				break;
			case BASE_STATE.UPDATE:
				UpdateScene();
				break;
			}
			yield return 0;
		}
	}

	/// <summary>
	/// Ends every base-related UI scene, the item box button and the add-slot coroutine before
	/// UnLoadBase releases the 3D objects.
	/// </summary>
	protected override void FinalizeScene()
	{
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBase>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBaseListItemShort>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBaseConfirmPopup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiBaseMenu>();

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiSkillBuildup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBuildup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBuildupPopup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBreak>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBreakPopup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentBuildupPopup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentEvolution>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiEquipmentEvolutionPopup>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiItemSell>();

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiTradePoint>();

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacya>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaTop>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaConfirm>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaFeature>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaDetailInfo>();

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiCharaMake>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGemShop>();

		// The item box button is ended directly because it was added as a standalone scene, not
		// looked up by type.
		if( m_ItemBoxButton != null ) {
			m_ItemBoxButton.EndScene();
		}

		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMenu>();

		if(baseAddSlotCoroutine != null) {
			StopCoroutine(baseAddSlotCoroutine);
		}

		// UnLoadBase nulls the shared collections and destroys this component, so nothing after it
		// may use them.
		UnLoadBase();

		// The save flag is not cleared by UnLoadBase, so it can still be read here.
		if(IsNewRecipeSave() == true) {
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
		}

		// A full GC follows the release of all base assets.
		SystemUtil.RunFullGC();
	}

	// 終了
	public void EndBase() {
		// A second call while shutdown runs is ignored, since m_ieEndBase is already set.
		if( m_ieEndBase == null ) {
			m_ieEndBase = StartEndBase();
			CoroutineMng.Start( m_ieEndBase );
		}
	}

	/// <summary>
	/// ReturnBaseTop returns early and SceneMain waits while this is true.
	/// </summary>
	public bool IsPlayEndBase() {
		return ( !( m_ieEndBase == null ) );
	}

	/// <summary>
	/// Closes the base in order: stop sound, fade out, hide plant item sprites, wait for the fade,
	/// close each UI scene in turn, then end the scene and clear m_ieEndBase last.
	/// </summary>
	public IEnumerator StartEndBase() {
		// Setting FINALIZE first makes Play false right away, before anything is closed.
		m_State = BASE_STATE.FINALIZE;

		// With active false, only sounds already playing with a stored id are stopped.
		PlayEnvSound(false);

		// ここでFadeOutを実行
		if( SingletonMonoBehaviour<nguiMng>.instance.IsFade() == false ) {
			// A fade already running is kept rather than restarted.
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut( renderQueue + 100, 1f, 0.375f );
		}

		// Item sprites are hidden before the fade completes.
		BaseObjectPlant[] base_object_list_p = GetComponents<BaseObjectPlant>();
		foreach(BaseObjectPlant base_object in base_object_list_p) {
			base_object.DispOffItemSprite();
		}

		// One frame passes before the fade setting changes and the wait starts.
		yield return 0;

		// defaultFadeToBase goes back to 1 here; Setup set it to 0.75 on entry.
		SingletonMonoBehaviour<nguiMng>.instance.fadeMng.defaultFadeToBase = 1.0f;

		// フェード待ち
		while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay() == true) {
			// Polls each frame until the fade stops.
			yield return 0;
		}

		// ここでBASE画面を仕舞います。
		{
			// Each scene that exists is closed by yielding its UICloseStart, one after another,
			// unlike ReturnBaseTop, which only starts the closes.
			euiBase scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>().UICloseStart( false );
			}
		}

		{
			euiBaseListItemShort scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseListItemShort>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseListItemShort>().UICloseStart( false );
			}
		}

		{
			euiBaseConfirmPopup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseConfirmPopup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseConfirmPopup>().UICloseStart( false );
			}
		}

		{
			euiSkillBuildup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildup>().UICloseStart( false );
			}
		}
		{
			euiSkillBuildupPopup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>().UICloseStart( false );
			}
		}
		{
			euiEquipmentBuildup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildup>().UICloseStart( false );
			}
		}
		{
			euiEquipmentBuildupPopup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>().UICloseStart( false );
			}
		}
		{
			euiEquipmentEvolution scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentEvolution>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentEvolution>().UICloseStart( false );
			}
		}
		{
			euiEquipmentEvolutionPopup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentEvolutionPopup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentEvolutionPopup>().UICloseStart( false );
			}
		}
		{
			euiEquipmentBreak scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreak>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreak>().UICloseStart( false );
			}
		}
		{
			euiEquipmentBreakPopup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreakPopup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreakPopup>().UICloseStart( false );
			}
		}
		{
			euiItemSell scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSell>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSell>().UICloseStart( false );
			}
		}
		{
			euiItemSellPopup scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSellPopup>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSellPopup>().UICloseStart( false );
			}
		}
		{
			euiTradePoint scene_obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTradePoint>();
			if( scene_obj != null ) {
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTradePoint>().UICloseStart( false );
			}
		}

		// ガチャ関連に関しては終了処理は別途行う
		Earth.GacyaUI.GacyaTouchNext.End();

		//基礎UI
		{
			// The close-finish callback is cleared before closing so the menu's usual close
			// handler does not run during shutdown.
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseMenu>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseMenu>().m_cbUICloseFinish = null;
				yield return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseMenu>().UICloseStart( false );
			}
		}

		// BaseMngを終了し、オブジェクトをアンロード
		EndScene();

		// Runs after EndScene so the earth UI stops targeting the base only once the scene is
		// ended.
		SingletonMonoBehaviour<earthUI>.instance.UnsetTarget();

		// Cleared last, so SceneMain of the next visit starts only after the whole shutdown
		// finishes.
		m_ieEndBase = null;

		yield break;
	}

	/// <summary>
	/// Returns every base sub-screen to the top view without waiting for the closes; does nothing
	/// while a shutdown runs.
	/// </summary>
	public static void ReturnBaseTop()
	{
		// BaseMngの終了待ち
		BaseMng basemng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( basemng != null ) {
			if( basemng.IsPlayEndBase() == true ) {
				return;
			}
		}

		// Becomes true only when the item sell screen was open; it picks the camera screen offset
		// below.
		bool shop = false;

		//! 下段
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>().UICloseStart( false );
			}
		}
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseListItemShort>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseListItemShort>().UICloseStart( false );
			}
		}
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseConfirmPopup>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseConfirmPopup>().UICloseStart( false );
			}
		}

		//基礎UI
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseMenu>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseMenu>().m_cbUICloseFinish = null;
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseMenu>().UICloseStart( false );
			}
		}

		//! 基地メニュー(装置強化など)
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildup>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildup>().UICloseStart( false );
			}

			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>().UICloseStart( false );
			}
		}
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildup>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildup>().UICloseStart( false );
			}

			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildupPopup>().UICloseStart( false );
			}
		}

		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentEvolution>() != null ) {
				// The evolution screen is ended outright rather than closed with its animation.
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentEvolution>().EndScene();
			}
		}
		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreak>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreak>().UICloseStart( false );
			}

			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreakPopup>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBreakPopup>().UICloseStart( false );
			}
		}

		if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSellPopup>() != null ) {
			SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSellPopup>().UICloseStart( false );
		}

		{
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTradePoint>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTradePoint>().EndScene();
			}

			// The trade and sell screens are also ended outright; sell marks the shop flag.
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSell>() != null ) {
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemSell>().EndScene();
				shop = true;
			}
		}

		// Clears stale touch state on every raycast target under the base root.
		ResetUITouch();

		// Dollies the camera with the previous target kept: screen offset -250 after the shop,
		// else 100, zoom 30, no duration.
		ResetCameraDolly( shop );

		// 所持数情報
		Earth.TopUI.Status.DispLeft();

		// Switching to TOP restarts euiBaseMenu and euiBase if the closes above removed them.
		ChangeUISceneState(UI_SCENE_STATE.TOP);
	}

	/// <summary>
	/// Does nothing when no BaseMng is registered or its root is gone.
	/// </summary>
	public static void ResetUITouch() {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if(base_mng != null) {
			GameObject base_root_obj = base_mng.m_BaseRoot;
			if( base_root_obj != null ) {
				// GetComponentsInChildren without an argument skips inactive objects, so hidden
				// raycast targets keep their touch state.
				BaseRaycast[] raycast_array = base_root_obj.transform.GetComponentsInChildren<BaseRaycast>();
				if( raycast_array != null ) {
					for( int i = 0, max = raycast_array.Length; i < max; i++ ) {
						var inst = raycast_array[i];
						if( inst != null ) {
							inst.ResetUITouch();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Passes a null target, so StartDollyCamera keeps the previous target and only changes zoom
	/// and screen position.
	/// </summary>
	public static void ResetCameraDolly(bool shop) {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if(base_mng != null) {
			// For example the shop case gives zoom CAM_DOLLY_MIN * 30 = 166.875 and screen
			// position (0, -250).
			if( shop ) {
				base_mng.StartDollyCamera( null, -250f, 30f, 0f, 0f );
			}else{
				base_mng.StartDollyCamera( null, 100f, 30f, 0f, 0f );
			}
		}
	}

	/// <summary>
	/// Releases everything SceneMain and the effects created: base object components, the magic
	/// effect asset, recipe scenes and sprites, then nulls the collections and destroys the root
	/// and this component.
	/// </summary>
	public void UnLoadBase() {

		// GetComponents returns components of the given type and its subclasses, so the first
		// array also holds the tree, middle and plant components.
		BaseObject[] baseObjects = GetComponents<BaseObject>();
		BaseObjectTreeLower[] baseObjectsTreeLower = GetComponents<BaseObjectTreeLower>();
		BaseObjectTreeUpper[] baseObjectsTreeUpper = GetComponents<BaseObjectTreeUpper>();
		BaseObjectMiddle[] baseObjectsMiddle = GetComponents<BaseObjectMiddle>();
		BaseObjectPlant[] baseObjectsPlant = GetComponents<BaseObjectPlant>();

		foreach(BaseObject baseObj in baseObjects)
		{
			baseObj.ObjUnload();
		}

		// Lower tree objects also unload their UI.
		foreach(BaseObjectTreeLower baseTreeLowerObj in baseObjectsTreeLower)
		{
			baseTreeLowerObj.UIUnload();
			baseTreeLowerObj.ObjUnload();
		}

		foreach(BaseObjectTreeUpper baseTreeUpperObj in baseObjectsTreeUpper)
		{
			baseTreeUpperObj.ObjUnload();
		}

		foreach(BaseObjectMiddle baseMiddleObj in baseObjectsMiddle)
		{
			baseMiddleObj.ObjUnload();
		}

		foreach(BaseObjectPlant basePlantObj in baseObjectsPlant) {
			basePlantObj.ObjUnload();
		}

		// A running magic effect is stopped before its asset is released.
		if(m_magicSquareEffectCoroutine != null) {
			StopCoroutine( m_magicSquareEffectCoroutine );
			m_magicSquareEffectCoroutine = null;
		}

		if( m_abMagicEffect != null ) {
			// The bundle is released first only if it is still held, then the request itself is
			// unloaded.
			if( m_abMagicEffect.unit.ab != null ) {
				SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle( m_abMagicEffect );
			}
			SingletonMonoBehaviour<ExternalMng>.instance.Unload( m_abMagicEffect );
			m_abMagicEffect = null;
		}

		m_cbEndMagicEffect = null;

		if(m_newRecipeEffectCoroutine != null) {
			StopCoroutine( m_newRecipeEffectCoroutine );
			m_newRecipeEffectCoroutine = null;
		}

		if(m_NewRecipe != null) {
			m_NewRecipe.EndScene();
			m_NewRecipe = null;
		}

		if(m_NewRecipeEffect != null) {
			m_NewRecipeEffect.EndScene();
			m_NewRecipeEffect = null;
		}

		// These names match the sprites SceneMain loads.
		UnloadSprite("pro_signboard06");
		UnloadSprite("pro_signboard07");
		UnloadSprite("pro_signboard08");
		UnloadSprite("REC_0012");

		// After these are nulled, calls that read them (isConnect, listener add or remove,
		// UpdatePlantNewRecipeAll) cannot run until SceneMain builds them again.
		if(m_BaseObjects != null) {
			m_BaseObjects.Clear();
			m_BaseObjects = null;
		}
		if(root_base_monitor_obj != null) {
			root_base_monitor_obj.Clear();
			root_base_monitor_obj = null;
		}
		if(cbBldEveChangeStateList != null) {
			cbBldEveChangeStateList.Clear();
			cbBldEveChangeStateList = null;
		}

		if(m_playEnvSeIdList != null) {
			m_playEnvSeIdList.Clear();
			m_playEnvSeIdList = null;
		}

		if(m_eStateList != null)
		{
			m_eStateList.Clear();
			m_eStateList = null;
		}

		if(m_GacyaList != null)
		{
			m_GacyaList.Clear();
			m_GacyaList = null;
		}

		// Unity destroys objects at the end of the frame, so the lines below still run on this
		// component.
		Destroy(m_BaseRoot);
		Destroy(this);
		// FinalizeMember clears the remaining object references and sets Play false.
		FinalizeMember();
	}

	private void DestroyComponentsChildren<T>(Transform trans, bool flag) where T : Component
	{
		// Searches under m_BaseRoot including inactive children and destroys every component of
		// type T.
		T[] comps = m_BaseRoot.GetComponentsInChildren<T>(true);
		foreach(T comp in comps){
			SystemUtil.Destroy(comp);
		}
	}

	/// <summary>
	/// Maps a shader name to the property of its second texture: "_DecrTex" for the TransMultiply
	/// shader, "_NightTex" for the five listed Punch, Basic and Trans shaders; any other shader
	/// returns false.
	/// </summary>
	private bool TryGetShaderSubTextureName(Material mat, out string tex_name)
	{
		tex_name = null;
		if(mat == null || mat.shader == null) {
			return false;
		}

		string shader_name = mat.shader.name;
		switch(shader_name) {
		case "Custom/Toon/BgObj/TransMultiply":
			tex_name = "_DecrTex";
			break;

		case "Custom/Toon/BgObj/Punch VC":
		case "Custom/Toon/BgObj/Punch":
		case "Custom/Toon/BgObj/Basic VC First":
		case "Custom/Toon/BgObj/Basic":
		case "Custom/Toon/BgObj/Trans":
			tex_name = "_NightTex";
			break;
		default:
			break;
		}
		// tex_name stays null for unknown shaders, so the result is false.
		return ( !string.IsNullOrEmpty(tex_name) );
	}

	/// <summary>
	/// Detaches and destroys the main texture, then any second texture the shader uses, then the
	/// material itself.
	/// </summary>
	private void DestroyMaterial(Material mat)
	{
		if(mat == null) {return;}

		Texture tex_1;
		string tex_name = null;

		tex_1 = mat.mainTexture;
		// The texture is detached from the material before it is destroyed.
		mat.mainTexture = null;
		SystemUtil.Destroy(tex_1,true);

		// The second texture is handled only when the shader maps to a known property and that
		// slot holds a texture.
		if(TryGetShaderSubTextureName(mat, out tex_name)) {
			Texture tex_2 = mat.GetTexture(tex_name);
			if(tex_2 != null) {
				tex_1 = tex_2;
				mat.SetTexture(tex_name,null);
				SystemUtil.Destroy(tex_1, true);
			}
		}

		SystemUtil.Destroy(mat, false);
	}

	private void DestroyMaterial(Material[] matList)
	{
		for(int i = 0; i < matList.Length; ++i) {
			Material mat = matList[i];
			// Each array entry is nulled before its material is destroyed, so the array holds no
			// references afterwards.
			matList[i] = null;
			DestroyMaterial(mat);
		}
	}

	/// <summary>
	/// Clears object references after unload and sets Play and the touch mode back to their idle
	/// values.
	/// </summary>
	public void FinalizeMember()
	{
		Play = false;

		TouchMode = TOUCH_MODE.NONE;

		m_BaseRoot = null;
		m_BaseCamera = null;
		for(int nCnt = 0;nCnt < m_Koubou.Length;++nCnt)
		{
			m_Koubou[nCnt] = null;
		}
		m_SunFlare = null;
		m_SunFlareBackup = null;
	}

	/// <summary>
	/// The scene counts as active exactly while it is displayed.
	/// </summary>
	public override bool IsActive()
	{
		return IsDisp();
	}

	//============================================================================
	//  Private member.
	//============================================================================
	private void Init()
	{
		// アドイン状態初期化
		ResetBuildupEventFlag();

		// A new BaseTouch is made for each scene start, attached to this object.
		m_Touch = new BaseTouch(gameObject);
		// From the next StartUpdate tick on, Setup runs every frame until the scene is ready.
		m_State = BASE_STATE.SETUP;

		// Calls the base class version, not this class's override, so no camera or environment
		// changes happen here.
		base.SetVisible(true);

		// Any previous update coroutine is stopped first, so only one loop runs.
		CallStartUpdate();

		cbBldEveChangeStateList = new List<cbBuildupEventChangeState>();
	}

	/// <summary>
	/// Positions the base root under the camera, sets the z limit rect from the slot count and
	/// picks the start scale.
	/// </summary>
	private void InitCamera()
	{
		// This must run before anything uses m_MapCamera, m_JointCamera or m_BaseRootOfs, since it
		// is where they are found.
		SetRootBasePosition();

		// The rect spans z from 2255 to 2255 + 1 + 3 per slot; 4 slots give 2255 to 2268. Near is
		// copied from far, so with these values the blend in UpdateCamLimitRect returns the same
		// rect.
		camera_limit_rect_far = new Rect(0f, 2255f, 0, 1f + m_base_size * (3));
		camera_limit_rect_near = camera_limit_rect_far;

		base_cam_dis_basing_point = uiUtil.screenBaseHeight * 0.0875f * 128f;
		float cam_dis = base_cam_dis_basing_point * BaseScale;
		// m_Scale is chosen so m_Scale * cam_dis is 12.5; for a screenBaseHeight of 1136 and scale
		// 0.003, cam_dis = 1136 * 11.2 * 0.003 ≈ 38.17 and m_Scale ≈ 0.3275.
		m_ScaleTarget = m_Scale = 12.5f / cam_dis;
	}

	/// <summary>
	/// Called each frame in SETUP; it does the one-time camera setup and moves to UPDATE only when
	/// every monitored object is set up, no fade plays and the earth UI has finished its camera
	/// mode change.
	/// </summary>
	private void Setup()
	{
		bool setupped = true;
		// IsWaitListSetuped covers root_base_monitor_obj, which holds the fixed models, all slots
		// and all non-null plants from SceneMain.
		if( ( BaseObject.IsWaitListSetuped( root_base_monitor_obj ) ) && ( !nguiMng.instance.IsFadePlay() ) ) {
			if( SingletonMonoBehaviour<earthUI>.instance.IsFinishChangeCameraMode() ) {
				Disp();
				// InitCamera has to come first, since the layer and position calls below use
				// m_MapCamera found there.
				InitCamera();
				SetupCameraLayerBase(m_MapCamera.GetComponent<Camera>(), true);
				SetupCameraPosition();
				// With the start scale from InitCamera, this places the camera at z 12.5, clamped
				// to the earth UI dolly range.
				SetCameraPosZ(false);
				
				SingletonMonoBehaviour<earthUI>.instance.ForceUpdateAngleElevation();
				SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Base);
			}
			else {
				setupped = false;
			}
		}
		else {
			setupped = false;
		}

		// The fade-in, startup dolly and sound start happen once, on the frame setup succeeds.
		if ( setupped ) {
			nguiMng.instance.FadeIn( this, 0.375f );
			SingletonMonoBehaviour<nguiMng>.instance.fadeMng.defaultFadeToBase = 0.75f;

			Transform target0 = null;
			// The "koubou" container under the offset is the first dolly target;
			// StartupDollyCamera dereferences it, so it must exist.
			target0 = m_BaseRootOfs.FindChild("koubou");

			StartupDollyCamera(target0);

			PlayEnvSound(true);

			// From the next tick StartUpdate calls UpdateScene instead of Setup.
			m_State = BASE_STATE.UPDATE;
		}
	}

	/// <summary>
	/// Keeps ambient sounds in step with active: starts each listed sound that is not playing and
	/// stores its id, or stops one that is playing and has a stored id of 0 or more, then stores
	/// -1. Other combinations do nothing.
	/// </summary>
	private void PlayEnvSound(bool active)
	{
		string[] sndFlg = {
				"HOME_WINDMILL",
		};

		int nCnt;
		// Listがnullならreturn
		if(m_playEnvSeIdList == null) {return;}

		// Only the windmill sound is listed, so the loop runs once.
		for(nCnt = 0;nCnt < sndFlg.Length;++nCnt)
		{
			int seId = -1;
			// A sound started by other code and playing is left alone when active is true, and
			// also when no id was stored for it here.
			if(SingletonMonoBehaviour<SoundMng>.instance.IsPlaying(sndFlg[nCnt]))
			{
				if(active == false &&
				   m_playEnvSeIdList.TryGetValue(sndFlg[nCnt], out seId) &&
				   seId >= 0)
				{
					SingletonMonoBehaviour<SoundMng>.instance.Stop(m_playEnvSeIdList[sndFlg[nCnt]], -1, false);
					m_playEnvSeIdList[sndFlg[nCnt]] = -1;
				}
			}else{
				// A sound that is not playing is started again each call while active is true, so
				// a finished one restarts on the next frame.
				if(active == true)
				{
					m_playEnvSeIdList[sndFlg[nCnt]] = SingletonMonoBehaviour<SoundMng>.instance.PlaySE(sndFlg[nCnt]);
				}
			}
		}
	}

	/// <summary>
	/// Adds (visible true) or removes (visible false) the base_bldg and base_model layers from the
	/// culling mask of m_MapCamera's Camera component, which both callers pass in.
	/// </summary>
	protected void SetupCameraLayerBase(Camera cam, bool visible)
	{
		string[] base_layer_name = {
			"base_bldg",
			"base_model",
		};

		if(visible) {
			foreach(string name in base_layer_name) {
				// 1 << layer gives the mask bit; for a layer index of 9 this ORs in 512.
				// NameToLayer returns -1 for an undefined name, and 1 << -1 is 1 << 31 in C#.
				m_MapCamera.GetComponent<Camera>().cullingMask = m_MapCamera.GetComponent<Camera>().cullingMask | 1 << LayerMask.NameToLayer(name);
			}
		}else if(!visible) {
			foreach(string name in base_layer_name) {
				m_MapCamera.GetComponent<Camera>().cullingMask = m_MapCamera.GetComponent<Camera>().cullingMask & ~(1 << LayerMask.NameToLayer(name));
			}
		}
	}

	// 移動方式設定クラスの初期化
	private void SetupDollyCamera() {
		// Wires the dolly component to /CamJoint/CamJoint/Camera; if any level of that path is
		// missing it returns and leaves the dolly as it was.
		GameObject cam_joint_1 = null;
		Transform cam_joint_2 = null;
		Transform cam_joint_3 = null;

		cam_joint_1 = GameObject.Find("/CamJoint");
		if(cam_joint_1 != null)
		{
			cam_joint_2 = cam_joint_1.transform.FindChild("CamJoint");
			if(cam_joint_2 != null)
			{
				cam_joint_3 = cam_joint_2.FindChild("Camera");
			}
		}
		if(	(cam_joint_1 == null) ||
			(cam_joint_2 == null) ||
			(cam_joint_3 == null)){
			return;
		}

		// The dolly stays idle until StartDollyCamera or StartupDollyCamera turns isUpdate on.
		m_cam_dolly.isUpdate = false;
		m_cam_dolly.public_camera = cam_joint_3.GetComponent<Camera>();
		// The inner joint is moved and the camera zoomed, matching the split used by UpdateScene,
		// which pans the same inner joint.
		m_cam_dolly.public_move_trans = cam_joint_2;
		m_cam_dolly.public_target = null;
		m_cam_dolly.public_zoom_trans = cam_joint_3;
		m_cam_dolly.public_zoom_value = 5f;
		m_cam_dolly.public_screen_pos = new Vector2( 0f, 155f );
		m_cam_dolly.public_start_wait = 0f;
	}

	/// <summary>
	/// Starts a tween; the zoom argument is a multiplier of CAM_DOLLY_MIN, and the screen position
	/// is measured with TOP alignment.
	/// </summary>
	public void StartDollyCamera(Transform _target, float screen_pos = 190f, float zoom = 20f, float duration = 0.5f, float wait = 0f){

		// A null target keeps the previous target and root collider, so callers can change only
		// zoom and offset.
		if( _target != null ) {
			m_cam_dolly.public_target = _target;
			m_cam_dolly.public_root_col = _target.gameObject;
		}

		m_cam_dolly.isUpdate = true;
		// For example zoom 30 gives 5.5625 * 30 = 166.875.
		m_cam_dolly.public_zoom_value = CAM_DOLLY_MIN * zoom;
		m_cam_dolly.public_tween_duration = duration;
		m_cam_dolly.public_align = BaseCameraSmoothMove.RESOLUTION_ALIGN.TOP;
		m_cam_dolly.public_screen_pos = new Vector2( 0f, screen_pos );
		m_cam_dolly.public_start_wait = wait;
	}

	/// <summary>
	/// Snaps the camera at once: zero duration, centered alignment, and UpdateProc called here so
	/// the first displayed frame already shows the target.
	/// </summary>
	public void StartupDollyCamera(Transform _target) {
		m_cam_dolly.public_target = _target;
		m_cam_dolly.public_root_col = _target.gameObject;
		m_cam_dolly.isUpdate = true;
		// 8.625 * 20 = 172.5.
		m_cam_dolly.public_zoom_value = CAM_DOLLY_START * 20;
		m_cam_dolly.public_tween_duration = 0;
		m_cam_dolly.public_align = BaseCameraSmoothMove.RESOLUTION_ALIGN.CENTER;
		m_cam_dolly.public_screen_pos = new Vector2( 0f, 100f );
		m_cam_dolly.public_start_wait = 0f;
		m_cam_dolly.UpdateProc();
	}

	//============================================================================
	//  SetVisible.
	//============================================================================
	protected override void SetVisible(bool visible)
	{
		// Showing hides the top UI, flare, sky and environment, sets up the dolly and switches the
		// scale bar to HOME; hiding reverses those, clears the base layers and restores the camera
		// joint rotation.
		if(visible) {
			// All camera and environment changes are skipped while m_ChangeCameraMode is false, so
			// BaseStop and BasePlay only toggle the root and update loop.
			if( m_ChangeCameraMode ) {
				//topUIも消す
				SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI( this );

				//Sunflare削除
				m_SunFlare = GameObject.Find("Planet/gotanda/Outer/sunFlare");
				// The backup is reset first, so hiding later only restores a flare taken on this
				// show.
				m_SunFlareBackup = null;
				if(m_SunFlare != null) {
					if(m_SunFlare.GetComponent<Light>() != null) {
						m_SunFlareBackup = m_SunFlare.GetComponent<Light>().flare;
						m_SunFlare.GetComponent<Light>().flare = null;
					}
				}
				// The sky renderer and Environment component are disabled while the base is shown
				// and re-enabled on hide.
				SingletonMonoBehaviour<Environment>.instance.sky.renderer.enabled = false;
				SingletonMonoBehaviour<Environment>.instance.enabled = false;

				// The dolly is wired here before SceneMain's Setup uses it.
				SetupDollyCamera();
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().SetMode(earthUI.CameraMode.HOME);
			}

			// m_BaseRoot must already exist here, so showing is only valid after SceneMain built
			// it.
			m_BaseRoot.SetActive(true);
			Play = true;
		} else {
			//Sunflare復活
			if(m_ChangeCameraMode) {
				// The flare is restored only when both the light and its saved flare are known.
				if(m_SunFlare != null && m_SunFlareBackup != null) {
					if(m_SunFlare.GetComponent<Light>() != null) {
						m_SunFlare.GetComponent<Light>().flare = m_SunFlareBackup;
					}
				}
				SingletonMonoBehaviour<Environment>.instance.sky.renderer.enabled = true;
				SingletonMonoBehaviour<Environment>.instance.enabled = true;

				// m_MapCamera is null until InitCamera runs, so hiding before setup skips the
				// layer and rotation restore.
				if(m_MapCamera != null) {
					SetupCameraLayerBase(m_MapCamera.GetComponent<Camera>(), false);

					// Restores the rotation saved by SetRootBasePosition before it turned the
					// joint to look down.
					Transform tr = GameObject.Find("/CamJoint").transform;
					tr.transform.localRotation = new Quaternion(m_BackupCamRotation.x, m_BackupCamRotation.y, m_BackupCamRotation.z, m_BackupCamRotation.w);
				}
				SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().SetMode(earthUI.CameraMode.EARTH);
			}
			if(m_BaseRoot != null) {m_BaseRoot.SetActive(false);}
			// Hiding also stops the update coroutine, so neither Setup nor UpdateScene runs while
			// hidden.
			base.SetVisible(false);
			Play = false;
			// The handle is cleared, so the next Init starts a new loop.
			CallEndUpdate();
		}

		m_visible = visible;
	}

	//************************************************************

	private void CallStartUpdate()
	{
		// Any running loop is stopped before a new one starts, so there is never more than one.
		if(m_startCor != null) {CoroutineMng.Stop(m_startCor);}
		m_startCor = StartUpdate();
		CoroutineMng.Start(m_startCor);
	}

	private void CallEndUpdate()
	{
		if(m_startCor != null) {CoroutineMng.Stop(m_startCor);}
		m_startCor = null;
	}

	//基地ルートをカメラと合わせる。
	protected void SetRootBasePosition()
	{
		// Resets the base root transform, saves the outer CamJoint rotation into
		// m_BackupCamRotation, turns the joint to Euler(270, 0, 0), then applies scale.
		Transform camJoint = GameObject.Find("/CamJoint").transform;
		Transform camJoint2 = camJoint.FindChild("CamJoint");
		// m_BaseRootOfs is the "offset" child that CreateRootBase made.
		m_BaseRootOfs = m_BaseRoot.transform.FindChild("offset");

		m_JointCamera = camJoint2;
		// The map camera is found by the MainCamera tag.
		m_MapCamera = GameObject.FindWithTag("MainCamera");
		
		m_BaseRoot.transform.localPosition = Vector3.zero;
		m_BaseRoot.transform.localRotation = Quaternion.identity;
		m_BaseRoot.transform.localScale    = Vector3.one;

		// The rotation is copied component by component before it is overwritten.
		Quaternion prev = camJoint.transform.localRotation;
		m_BackupCamRotation = new Quaternion(prev.x, prev.y, prev.z, prev.w);
		camJoint.transform.localRotation = Quaternion.Euler(new Vector3(270, 0, 0));
		SetBaseScale();
	}

	private void SetBaseScale()
	{
		// The offset is lifted to m_baseElevation + BaseHeight, 2250 with the defaults, and scaled
		// uniformly; 0.003 makes each unit of the model 0.003 world units under the root.
		m_BaseRootOfs.localPosition = new Vector3(0f,m_baseElevation + BaseHeight, 0f);
		m_BaseRootOfs.localRotation = Quaternion.Euler(0,0,0);

		m_BaseRootOfs.localScale = new Vector3(BaseScale,BaseScale,BaseScale);
	}

	/// <summary>
	/// Turns m_Scale into a camera z, moves the scale bar to match, writes the z clamped to the
	/// earth UI dolly range, and updates the limit rect.
	/// </summary>
	protected void SetCameraPosZ( bool isSnap ) {
		Vector3 camera_log_pos = new Vector3();
		float cam_dis = base_cam_dis_basing_point * BaseScale;
		// For m_Scale 0.3275 and cam_dis 38.17 this gives about 12.5.
		float cam_raw_z = m_Scale * cam_dis;
		float cam_assumed_raw_z = m_MapCamera.transform.localPosition.z;

		// Earth UI dolly values 0 and 1 give the lowest and highest allowed camera z.
		float raw_dolly_min = SingletonMonoBehaviour<earthUI>.instance.CameraDollyToDistance(0f);
		float raw_dolly_max = SingletonMonoBehaviour<earthUI>.instance.CameraDollyToDistance(1f);

		float slider01;

		// In snap mode the slider value comes from both the current and the wanted z, and the
		// earth UI stops updating elevation.
		if( isSnap ) {
			slider01 = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().CamRawDollyToSliderValueDirectionSnap( cam_assumed_raw_z, cam_raw_z );
			SingletonMonoBehaviour<earthUI>.instance.trackingState.isUpdateElevation = false;
		}else{
			slider01 = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().CamRawDollyToSliderValue( cam_raw_z );
		}

		SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().UpdatePos( slider01 );
		camera_log_pos = m_MapCamera.transform.localPosition;
		// The slider is computed from the unclamped z, but only the clamped z is written to the
		// camera.
		cam_raw_z = Mathf.Clamp( cam_raw_z, raw_dolly_min, raw_dolly_max );
		camera_log_pos.z = cam_raw_z;
		m_MapCamera.transform.localPosition = camera_log_pos;

		// The limit rect follows the slider value, not the clamped z.
		UpdateCamLimitRect( slider01 );
	}
	
	/// <summary>
	/// Pulls m_Scale back from the camera z when they disagree by more than 0.01, then moves the
	/// scale bar and limit rect to match.
	/// </summary>
	protected void RefreshScaleBarPos() {
		float cam_dis = base_cam_dis_basing_point * BaseScale;
		float cam_raw_z = m_Scale * cam_dis;
		
		// In UpdateScene, CamPosToScale runs just before this, so m_Scale * cam_dis reproduces the
		// camera z up to float rounding.
		if( Mathf.Abs( m_MapCamera.transform.localPosition.z - cam_raw_z ) <= 0.01f  ) {
			return;
		}
		
		// For z 13 and cam_dis 38.17 the new m_Scale is about 0.3406.
		m_Scale = m_MapCamera.transform.localPosition.z / cam_dis;
		cam_raw_z = m_Scale * cam_dis;
		
		float slider01 = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().CamRawDollyToSliderValue( cam_raw_z );
		SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().UpdatePos( slider01 );
		UpdateCamLimitRect( slider01 );
	}

	/// <summary>
	/// Sets m_Scale to camera z divided by BaseScale times the base distance, so it follows
	/// wherever touch or the dolly moved the camera.
	/// </summary>
	protected void CamPosToScale() {
		float camBasis = base_cam_dis_basing_point * BaseScale;
		float m_cam_log_z = m_MapCamera.transform.localPosition.z;
		float camera = m_cam_log_z;

		m_Scale = camera / camBasis;
	}

	//カメラ制限の数値を修正する。
	private void UpdateCamLimitRect( float dolly01 ) {
		// The slider value is inverted so 1 selects the far rect and 0 the near rect; slider 0.25
		// becomes 0.75, giving far + (near - far) * 0.75 for each field.
		dolly01 = 1f - dolly01;
		Rect tmp = new Rect(
			camera_limit_rect_far.xMin + ( ( camera_limit_rect_near.xMin) - (camera_limit_rect_far.xMin) ) * dolly01, 
			camera_limit_rect_far.yMin + ( ( camera_limit_rect_near.yMin) - (camera_limit_rect_far.yMin) ) * dolly01, 
			camera_limit_rect_far.width + ( ( camera_limit_rect_near.width) - (camera_limit_rect_far.width) ) * dolly01, 
			camera_limit_rect_far.height + ( ( camera_limit_rect_near.height) - (camera_limit_rect_far.height) ) * dolly01
		);
		// Set is used so the public field is changed in place.
		camera_limit_rect_current.Set( tmp.xMin, tmp.yMin, tmp.width, tmp.height );
	}

	/// <summary>
	/// Only z is clamped, into [yMin, yMax] of the current rect; x and y pass through unchanged.
	/// </summary>
	private Vector3 GetCamLimitClampVec(Vector3 local_pos) {
		Vector3 ret = local_pos;
		ret.z = Mathf.Clamp( ret.z, camera_limit_rect_current.yMin, camera_limit_rect_current.yMax );
		return ret;
	}

	//============================================================================
	//  Update.
	//============================================================================
	private void UpdateScene()
	{

		// The three play flags are read once at the start of the frame; the first also checks the
		// tutorial dont-touch flag.
		bool is_play_except_sheetmenu = IsBasePlay(false, false, true);
		bool is_play = IsBasePlay();
		// This variant also counts euiBase or euiBaseMenu being open as playing, so ambient sound
		// keeps running under those menus.
		bool is_play_base_se = IsBasePlay(false, true, true);

		// A scale change from the BaseScale setter is applied once: the scale bar mode is toggled
		// EARTH then HOME, the offset and camera are reset, and BaseTouch is asked to update the
		// camera z.
		if( m_baseScaleUpdate ) {
			m_baseScaleUpdate = false;
			SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().SetMode(earthUI.CameraMode.EARTH);
			SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>().SetMode(earthUI.CameraMode.HOME);
			SetBaseScale();
			SetupCameraPosition();
			m_Touch.UpdateCamPos = true;
		}

		// Reset each frame; the Play getter still returns false once m_State is FINALIZE.
		Play = true;

		// While the tutorial blocks touch, BaseTouch is not updated, but its last MoveVec is still
		// applied below.
		if(! Tutorial.DontTouch) {
			m_Touch.Update( ref m_Scale, ref m_ScaleTarget, BaseScale, m_MapCamera.transform.localPosition.z );
		}

		// Touch movement maps screen x to world x and screen y to world z, and is subtracted so a
		// drag moves the view the opposite way.
		Vector3 vec = new Vector3( m_Touch.MoveVec.x, 0f, m_Touch.MoveVec.y );
		m_JointCamera.localPosition -= vec;

		// With clamping on, the joint ends at (x, 0, clamped z).
		ClampCameraPosition();

		// カメラ位置更新
		if(is_play_except_sheetmenu) {
			if( m_Touch.IsUpdateCamPos() ) {
				// Snap mode is used on frames where BaseTouch reports a touch-mode change.
				SetCameraPosZ( m_Touch.ChangeTouchMode() );
			}
		}

		// 有効時
		if( is_play && nguiMng.instance.IsFadePlay() == false ) {
			// Fewer confirmed slots than slot count means new slots must grow; otherwise new
			// recipes are checked. IsPlayAddSlot and IsNewRecipeEffect make is_play false while
			// either runs, so this block waits for them.
			if(SingletonMonoBehaviour<dbPlantUser>.instance.GetConfirmedCount() < m_base_size) {
				int confirmed = SingletonMonoBehaviour<dbPlantUser>.instance.GetConfirmedCount();
				int n = m_base_size - confirmed;
				GameObject go = m_BaseObjects["base_ALL_upper"].Instance;
				if(go != null) {
					// A 100 screen offset is used only when the first slot appears alone (0
					// confirmed, 1 new); all other cases use 0.
					float xBias = (confirmed == 0 && n == 1) ? 100f : 0f;
					StartDollyCamera(go.transform, xBias, 30f, 2f, 1f);
				}

				// The add-slot coroutine starts at most once; GrowthFinished clears the handle
				// when it ends.
				if( baseAddSlotCoroutine == null ) {
					baseAddSlotCoroutine = baseAddSlot.StartAddMiddle(m_BaseRoot.transform, m_MapCamera.GetComponent<Camera>()
							, confirmed, n, null, GrowthFinished );
					StartCoroutine( baseAddSlotCoroutine );
					// Clamping is off so the growth animation can move the camera outside the
					// limit rect.
					CameraClampMode = false;
				}

				// All growth is marked confirmed right away, while the animation plays on.
				SingletonMonoBehaviour<dbPlantUser>.instance.AllGrowthConfirmed();

			}else{
				// When recipes are learned this starts the recipe coroutine, which blocks this
				// block on later frames.
				LearnRecipe();
			}
		}


		PlayEnvSound(is_play_base_se);

		// m_Scale is refreshed from the camera z after any dolly or touch movement this frame.
		CamPosToScale();
		// The camera-update request is cleared after it has been used this frame.
		m_Touch.ResetUpdateCamPos();

		m_Touch.UpdateTouchMode();

		// アドイン状態更新
		UpdateBuildupSccessEventState();

		// Runs last so the scale bar shows the final camera position.
		RefreshScaleBarPos();
	}
	//-------------------------------------------------------------------
	//!< @brief	バックキー押下時の動作
	//-------------------------------------------------------------------
	public override void OnPressBackKey(bool isDown){
		// Acts on key release only, and only when no base sub-screen, fade or effect is playing;
		// the tutorial flag is not checked here.
		if( !isDown ){
			if( IsBasePlay( false, false, false ) ){
				EarthUtil.QuitApplication();
			}
		}
	}

	/// <summary>
	/// Puts the inner joint at z = 2000 + BaseHeight + screenBaseHeight * BaseScale + 11 and the
	/// camera at local z 15; with 250, 1136 and 0.003 that is about 2264.4.
	/// </summary>
	protected void SetupCameraPosition() {
		float y = 2000;
		float camOffset = 11f;
		y += BaseHeight + uiUtil.screenBaseHeight * BaseScale + camOffset;

		m_JointCamera.localPosition = new Vector3(0,0,y);
		// z 15 is a start value; Setup calls SetCameraPosZ right after, which rewrites it from
		// m_Scale.
		m_MapCamera.transform.localPosition = new Vector3(0,0,15);

		Camera cam = m_MapCamera.GetComponent<Camera>();

		// A fixed near clip of 0.3 and the base FOV are applied on every call.
		cam.nearClipPlane = 0.3f;
		cam.fieldOfView = m_baseFOV;

	}

	private void ClampCameraPosition()
	{
		// The correction is applied only when the clamped position differs from the current one.
		if( camera_clamp_mode ) {
			float gad = 1.0f;
			Vector3 cam_pos = new Vector3( m_JointCamera.localPosition.x, 0, m_JointCamera.localPosition.z );
			// The clamp target keeps x, forces y to 0 and clamps z, so the correction also removes
			// any y offset.
			Vector3 vec = GetCamLimitClampVec( cam_pos ) - m_JointCamera.transform.localPosition;
			if(vec != Vector3.zero) {
				// gad of 1 applies the whole correction in one frame; for z 2300 and a rect of
				// 2255 to 2268 the joint jumps to 2268.
				m_JointCamera.transform.localPosition += vec / gad;
			}
		}
	}

	/// <summary>
	/// Makes a transform touchable: adds BaseRaycast, Poyon and BaseSetupRefPointData only when
	/// missing, so repeated calls add nothing.
	/// </summary>
	public static void AddComponentPoyon(Transform trans)
	{
		BaseRaycast col = trans.GetComponent<BaseRaycast>();
		if( col == null ) {
			col = trans.gameObject.AddComponent<BaseRaycast>();
		}
		Poyon poyon = trans.gameObject.GetComponent<Poyon>();
		if( poyon == null ) {
			poyon = trans.gameObject.AddComponent<Poyon>();
			// The 0.2 scale factor is set only on a newly added Poyon; an existing one keeps its
			// value.
			poyon.ScaleFactor = 0.2f;
		}
		BaseSetupRefPointData setup = trans.GetComponent<BaseSetupRefPointData>();
		if( setup == null ) {
			trans.gameObject.AddComponent<BaseSetupRefPointData>();
		}
	}
	
	/// <summary>
	/// True only in base scene mode with no fade and none of the listed UI scenes playing, and no
	/// add-slot, new-recipe, get-item or item-box activity; eui_base_se then lets euiBase or
	/// euiBaseMenu count as playing.
	/// </summary>
	public static bool IsBasePlay(bool eui_base = false, bool eui_base_se = false, bool check_tutorial_donttouch = false) {
		// Each line below ANDs in one more condition, so any single blocker makes the result
		// false.
		bool is_play = ( Earth.UI.SceneMode == eUISceneMode.Base );
		is_play = is_play && !nguiMng.instance.IsFade();
		is_play = is_play && !nguiMng.instance.IsFadePlay();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiItem>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiMapScaleBar>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiBase>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiAchievement>();

		is_play = is_play && !nguiMng.instance.IsPlayScene<euiBaseMenu>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiSkillBuildup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiSkillBuildupPopup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiEquipmentBuildup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiEquipmentBuildupPopup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiEquipmentEvolution>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiEquipmentEvolutionPopup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiEquipmentBreak>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiEquipmentBreakPopup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiItemSell>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiItemSellPopup>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiTradePoint>();

		is_play = is_play && !nguiMng.instance.IsPlayScene<euiGacya>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiGacyaTop>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiGacyaConfirm>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiGacyaFeature>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiGacyaDetailInfo>();

		is_play = is_play && !nguiMng.instance.IsPlayScene<euiCharaMake>();
		is_play = is_play && !nguiMng.instance.IsPlayScene<euiGemShop>();

		// The checks that need the live instance are skipped when no BaseMng is registered.
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng != null ) {
			// Add-slot growth and the new-recipe presentation each block base input while they
			// run.
			if( base_mng.IsPlayAddSlot() ) {
				is_play = false;
			}

			if( base_mng.IsNewRecipeEffect() ) {
				is_play = false;
			}

			// SPモード
			if( base_mng.IsGetItem() ) {
				is_play = false;
			}

			// The tutorial dont-touch flag blocks only when the caller asks for it.
			if( check_tutorial_donttouch ) {
				if( base_mng.Tutorial.DontTouch ) {
					is_play = false;
				}
			}

			// The item box button blocks input while it is playing.
			if( ( base_mng.m_ItemBoxButton != null ) && ( base_mng.m_ItemBoxButton.IsPlay() ) ) {
				is_play = false;
			}
		}
		
		// Applied after all blockers, so with eui_base_se an open euiBase or euiBaseMenu returns
		// true even if an effect is running.
		if(eui_base_se) {
			if( nguiMng.instance.IsPlayScene<euiBase>() ) {
				is_play = true;
			}
			if( nguiMng.instance.IsPlayScene<euiBaseMenu>() ) {
				is_play = true;
			}
		}

		return is_play;
	}

	/// <summary>
	/// Replaces any stored callback and starts the effect coroutine; IsPlayMagicEffect reports true
	/// until it ends.
	/// </summary>
	public void StartMagicEffect(cbMagicEffect cb = null) {
		m_cbEndMagicEffect = cb;
		m_magicSquareEffectCoroutine = coroutineMagicSquareEffect();
		StartCoroutine( m_magicSquareEffectCoroutine );
	}

	private IEnumerator coroutineMagicSquareEffect() {
		// The active children of this object are hidden for the effect and only those are shown
		// again at the end.
		List<GameObject> active_list = ActiveFalseChild();

		string prefabName = "effect";
		string assetName = "ef_mahoujin01_p";
		// A request still loading is reused with its priority raised to 10; otherwise a new load
		// is started.
		if( m_abMagicEffect != null ) {
			if( m_abMagicEffect.IsLoading() ) {
				SingletonMonoBehaviour<ExternalMng>.instance.ChangePriority( m_abMagicEffect, 10 );
			}
		}else{
			m_abMagicEffect = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset( "object_base/" + prefabName + "/" + prefabName + ".unity3d", assetName, typeof( GameObject ), 10, eLOAD_PATH.eLOAD_PATH_ExternalTmp );
		}

		// Waits a frame at a time until the request finishes.
		while( m_abMagicEffect.IsLoading() ) {
			yield return new WaitForEndOfFrame();
		}

		// On a load error, a missing asset or a failed instantiate, the callback runs at once, the
		// handle is cleared and the hidden children come back.
		if( m_abMagicEffect.IsError() ) {
			SingletonMonoBehaviour<ExternalMng>.instance.Unload( m_abMagicEffect );
			if(m_cbEndMagicEffect != null) {
				m_cbEndMagicEffect();
			}
			m_magicSquareEffectCoroutine = null;
			ActiveTrueChild(active_list);
			yield break;
		}

		Object prefab = m_abMagicEffect.asset;
		if( prefab == null ) {
			if(m_cbEndMagicEffect != null) {
				m_cbEndMagicEffect();
			}
			m_magicSquareEffectCoroutine = null;
			ActiveTrueChild(active_list);
			yield break;
		}

		// The instance is created from the loaded asset; after this the bundle is released but the
		// request is kept until the end.
		GameObject clone = Instantiate( prefab ) as GameObject;
		if (clone == null) {
			if(m_cbEndMagicEffect != null) {
				m_cbEndMagicEffect();
			}
			m_magicSquareEffectCoroutine = null;
			ActiveTrueChild(active_list);
			yield break;
		}
		// Only the bundle is released here; the request itself is unloaded after the effect ends.
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle( m_abMagicEffect );

		// シェーダー差し替え
		GraphicsUtil.ReplaceShaders( clone, false );

		// Placed under the base offset, so it follows the base scale and position.
		uiUtil.SetParent( clone, m_BaseRootOfs.gameObject );
		uiUtil.SetActive( clone, true );
		clone.transform.localPosition = new Vector3( -566.1f, 849.15f, 0f );

		//! ここでエフェクトの再生開始
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "HOME_GACYA_START" );

		// The callback runs 1.65 seconds in, and the effect stays another 0.5 seconds, 2.15
		// seconds in total.
		yield return new WaitForSeconds( 1.65f );

		if(m_cbEndMagicEffect != null) {
			m_cbEndMagicEffect();
		}

		// 消えるまでの時間
		yield return new WaitForSeconds( 0.5f );

		// The clone is hidden before its asset is unloaded and the clone destroyed.
		uiUtil.SetActive( clone, false );

		SingletonMonoBehaviour<ExternalMng>.instance.Unload( m_abMagicEffect );
		m_abMagicEffect = null;

		Object.Destroy( clone );

		m_magicSquareEffectCoroutine = null;
		// The children hidden at the start are reactivated last.
		ActiveTrueChild(active_list);
	}

	/// <summary>
	/// The handle is cleared by every exit path of the coroutine.
	/// </summary>
	public bool IsPlayMagicEffect() {
		return( m_magicSquareEffectCoroutine != null );
	}

	/// <summary>
	/// Takes ownership of the list: the coroutine clears it at the end, so callers must not reuse
	/// it.
	/// </summary>
	public void StartNewRecipeEffect( List<string> leanPlantIDList ) {
		m_newRecipeEffectCoroutine = coroutineNewRecipeEffect( leanPlantIDList );
		StartCoroutine( m_newRecipeEffectCoroutine );
	}

	private IEnumerator coroutineNewRecipeEffect( List<string> leanPlantIDList ) {
		// An empty or null list ends at once.
		if( ( leanPlantIDList == null ) || ( leanPlantIDList.Count <= 0 ) ) {
			yield break;
		}

		Transform min_slot_t = null;
		Transform max_slot_t = null;
		// The first and last ids set the span the camera centers on; LearnRecipe passes them in
		// "sortDisp" order.
		Tutorial_GetTrans(leanPlantIDList[0], ref min_slot_t);
		Tutorial_GetTrans(leanPlantIDList[leanPlantIDList.Count-1], ref max_slot_t);
		// Without both transforms the presentation ends and clears its handle.
		if ((min_slot_t == null) || (max_slot_t == null)) {
			m_newRecipeEffectCoroutine = null;
			yield break;
		}

		// Menu OFF
		Earth.TopUI.Menu.DispOff();
		Earth.TopUI.Status.DispOff();

		//「レシピを覚えました。」見出し
		{
			// The heading is added at render queue 5000 and its effect at 2000, so the heading
			// draws above the effect.
			m_NewRecipe = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBaseSimpleObject>( 5000 );	
			m_NewRecipe.m_prefabName = "Pro_Recipe_Success";
			// A tap on the heading sets m_isNewRecipeTouch, which ends the wait further down.
			m_NewRecipe.m_onFallThroughPress = OnTouchNewRecipeTap;
			m_NewRecipe.SetSetupedCB( SetupedCBNewRecipe );
			m_NewRecipe.StartScene();

			m_NewRecipeEffect = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBaseSimpleObject>( 2000 );	
			m_NewRecipeEffect.m_prefabName = "ef_Alchemy_Success_G";
			m_NewRecipeEffect.StartScene();
		}
		
		// 真ん中の取得できるレシピへ視点移動
		GameObject cam_target = new GameObject();
		// The grandparents of the first and last slot transforms are the positions averaged below.
		Vector3 max = max_slot_t.parent.parent.localPosition;
		Vector3 min = min_slot_t.parent.parent.localPosition;
		
		// The target is parented to their common parent, so the local positions share one space.
		uiUtil.SetParent( cam_target, min_slot_t.parent.parent.parent.gameObject );

		// The midpoint: for min (0, 0, 0) and max (10, 0, 4) the target is (5, 0, 2).
		cam_target.transform.localPosition = ( max - min ) / 2 + min;

		// A 0.5 second wait, then a 2 second tween at zoom 30; the following 2 second wait covers
		// the tween.
		StartDollyCamera( cam_target.transform, 0f, 30f, 2f, 0.5f );

		yield return new WaitForSeconds( 2f );

		List<EarthUISprite> recipeList = new List<EarthUISprite>();
		{
			// One recipe sprite is created above each plant that has a plant object; plants
			// without one are skipped, so recipeList can be shorter than the id list.
			for( int i = 0; i < leanPlantIDList.Count; i++ ) {
				BasePlant base_plant = null;
				Tutorial_GetBasePlant( leanPlantIDList[i], ref base_plant );
				BaseObjectPlant plant_obj = base_plant.BaseObjPlant;
				if( plant_obj != null ) {
					EarthUISprite sprite = plant_obj.CreateItemSprite( plant_obj.transform, "REC_0012", 1 );
					recipeList.Add( sprite );
				}
			}
		}

		// Steps then run at fixed delays: sprites, 1 s later the recipe motion, 1 s later the
		// heading, then 2 s on screen, 6 seconds before the tap wait.
		yield return new WaitForSeconds( 1f );

		{
			for( int i = 0; i < leanPlantIDList.Count; i++ ) {
				BasePlant base_plant = null;
				Tutorial_GetBasePlant( leanPlantIDList[i], ref base_plant );
				// Switches each plant's animator to the recipe-got motion; plants without an
				// animator are skipped.
				BaseAnimatorController anim_ctrl = ( uiUtil.FindComponent<BaseAnimatorController>( base_plant.transform, null ) );
				if( anim_ctrl != null ) {
					anim_ctrl.ChangeNewRecipeMotion();	// レシピ取ったモーションへ変更
				}
			}
		}

		yield return new WaitForSeconds( 1f );

		//「レシピを覚えました。」表示
		{
			// The heading and effect scenes were created hidden and are only displayed here,
			// offset 60 below and 32 above center.
			m_NewRecipeEffect.DispObject();
			m_NewRecipe.DispObject();
			m_NewRecipe.SetLocalPosition( new Vector3( 0f, -60f ), uiUtil.screenScale );
			m_NewRecipeEffect.SetLocalPosition( new Vector3( 0f, 32f ), uiUtil.screenScale );
			yield return new WaitForSeconds( 2f );

		}

		{
			for( int i = 0; i < recipeList.Count; i++ ) {
				// This walks recipeList, which holds one sprite for each id that produced one
				// above.
				uiUtil.SetActive( recipeList[i].gameObject, false );
			}
		}

		// The flag is reset right before waiting, so a tap before this point does not count.
		m_isNewRecipeTouch = false;

		//タッチ待ち
		Earth.GacyaUI.GacyaTouchNext.Disp( -400f, false );
		// No timeout; the presentation waits for a tap indefinitely.
		while( !m_isNewRecipeTouch ) {
			yield return new WaitForEndOfFrame();
		}

		//タッチ反応
		{
			// The heading plays its close animation while the effect hides at once; the heading
			// object is hidden 0.5 seconds later.
			m_NewRecipe.PlayAnim( "close" );
			m_NewRecipeEffect.DispOff();
			yield return new WaitForSeconds( 0.5f );

			m_NewRecipe.DispOffObject( false );
		}

		Earth.GacyaUI.GacyaTouchNext.DispOff();

		// Plants leave their new-recipe state before the motion call below.
		UpdatePlantNewRecipeAll();

		{
			// The recipe motion is set a second time after the plants are updated.
			for( int i = 0; i < leanPlantIDList.Count; i++ ) {
				BasePlant base_plant = null;
				Tutorial_GetBasePlant( leanPlantIDList[i], ref base_plant );
				BaseAnimatorController anim_ctrl = ( uiUtil.FindComponent<BaseAnimatorController>( base_plant.transform, null ) );
				if( anim_ctrl != null ) {
					anim_ctrl.ChangeNewRecipeMotion();	// レシピ取ったモーションへ変更
				}
			}
		}

		// Sprites are destroyed from last to first.
		if( leanPlantIDList.Count > 0 ) {
			for( int i = recipeList.Count-1; 0 <= i; i-- ) {
				Object.Destroy( recipeList[i] );
			}
		}

		// The temporary camera target is destroyed; the dolly still refers to it until its next
		// target change.
		Object.Destroy( cam_target );

		{
			// Both recipe scenes are ended and cleared here, so UnLoadBase finds nothing left to
			// end.
			m_NewRecipe.EndScene();
			m_NewRecipeEffect.EndScene();
			m_NewRecipe = null;
			m_NewRecipeEffect = null;
		}

		// Cleared before the menu comes back, so IsBasePlay stops blocking from here on.
		m_newRecipeEffectCoroutine = null;

		// The caller's list is emptied; LearnRecipe creates a new one each time.
		leanPlantIDList.Clear();
		leanPlantIDList = null;

		// Menu ON
		Earth.TopUI.Menu.Disp();
		Earth.TopUI.Status.Disp();

		FinishedGrowthNewRecipeCB();

		yield return null;
	}

	/// <summary>
	/// Runs when the heading prefab is set up, keeping its parent position info and playing the
	/// new-recipe sound; does nothing once the heading is cleared.
	/// </summary>
	private void SetupedCBNewRecipe( euiBaseObject base_obj ) {
		if( m_NewRecipe == null ) { return; }
		m_NewRecipe.SetParentPosKeepInfo();
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "HOME_GET_NEW_RECIPE" );
	}

	/// <summary>
	/// True from StartNewRecipeEffect until the coroutine clears the handle; the early exit for an
	/// empty list does not clear it.
	/// </summary>
	public bool IsNewRecipeEffect() {
		return ( m_newRecipeEffectCoroutine != null );
	}

	/// <summary>
	/// Set as the heading's fall-through press handler in coroutineNewRecipeEffect.
	/// </summary>
	void OnTouchNewRecipeTap() {
		m_isNewRecipeTouch = true;
	}

	//新レシピを通常の状態へ。
	public void UpdatePlantNewRecipeAll() {
		// Walks every base object and updates only the plant ones; m_BaseObjects is null after
		// UnLoadBase.
		foreach( KeyValuePair<string, BaseObject> dict in m_BaseObjects ) {
			//! 栽培所
			{
				BaseObjectPlant base_plant_obj = ( dict.Value as BaseObjectPlant );
				if( base_plant_obj != null ) {
					base_plant_obj.UpdateRecipeNew();
				}
			}
		}
	}

	/// <summary>
	/// Records and deactivates only the children that were active, so already-inactive children
	/// stay inactive when the list is reactivated.
	/// </summary>
	public List<GameObject> ActiveFalseChild() {
		List<GameObject> back_up = new List<GameObject>();
		foreach(Transform child in transform) {
			// activeSelf is the child's own flag, so children hidden only through a parent are
			// left alone.
			if(child.gameObject.activeSelf == true) {
				back_up.Add(child.gameObject);
				child.gameObject.SetActive(false);
			}
		}
		return back_up;
	}

	/// <summary>
	/// Reactivates exactly the objects ActiveFalseChild returned.
	/// </summary>
	public void ActiveTrueChild(List<GameObject> list) {
		foreach(GameObject child in list) {
			child.SetActive(true);
		}
	}

	/// <summary>
	/// Callback from the add-slot animation: snaps the camera to m_Scale, turns clamping back on,
	/// clears the coroutine handle and starts the recipe presentation if any recipe is learned.
	/// </summary>
	public void GrowthFinished() {
		// Clamping resumes only after this, so the camera is first put back inside the dolly
		// range.
		SetCameraPosZ(false);
		CameraClampMode = true;
		
		// Clearing the handle lets IsBasePlay return true again.
		baseAddSlotCoroutine = null;
		if (!LearnRecipe()) {
			FinishedGrowthNewRecipeCB();
		}
	}

	/// <summary>
	/// True while the add-slot animation runs; IsBasePlay returns false then.
	/// </summary>
	public bool IsPlayAddSlot() {
		return( !( baseAddSlotCoroutine == null ) );
	}

	/// <summary>
	/// For each middle slot whose "offset_koubou" holds exactly one child, sets that child's
	/// animator to the growth motion, with true passed only for the first component found, or to
	/// the recipe motion when isGrowth is false.
	/// </summary>
	public void ChangeUsagiMotion( bool isGrowth = true ) {
		BaseObjectMiddle[] middleObj = GetComponents<BaseObjectMiddle>();
		for( int i = 0; i < middleObj.Length; ++i ) {
			// Slots without an instance, without offset_koubou, or with zero or several children
			// are skipped.
			if( middleObj[i].Instance == null ) { continue; }
			Transform koubou_t = middleObj[i].Instance.transform.FindChild("offset_koubou");
			if( koubou_t == null ) { continue; }
			if( koubou_t.childCount != 1 ) { continue; }
			Transform usagi_t = koubou_t.GetChild( 0 );
			if( usagi_t == null ) { continue; }

			BaseAnimatorController anim = uiUtil.FindComponent<BaseAnimatorController>( usagi_t, null );
			if( anim == null ) { continue; }

			if( isGrowth ) {
				// i == 0 follows the order GetComponents returns, which here is the order the
				// slots were added.
				anim.ChangeGrowthMotion( ( i == 0 ) );
			}else{
				anim.ChangeNewRecipeMotion();
			}
		}
	}

	//開放
	public bool LearnRecipe() {
		// Collects, in "sortDisp" order, each plant whose recipe can be learned and whose user
		// record is running, and returns whether any was found.
		bool learn = false;
		List<string> startRecipeList = null;

		{
			// The same list as in SceneMain, so the order matches the slots built there.
			List<entityPlant> entityList = SingletonMonoBehaviour<dbPlant>.instance.GetIDList("sortDisp");
			int plantMaxClient = entityList.Count;
			for(int i = 0; i < plantMaxClient; ++i) {
				entityPlant plantDBEntity = entityList[i];
				if(plantDBEntity == null) {
					continue;
				}

				// Plants whose recipe cannot be learned now are skipped before the user record is
				// read.
				if( SingletonMonoBehaviour<dbRecipe>.instance.ToLearn( plantDBEntity.id ) == false ) continue;

				//! 栽培状態確認
				entityPlantUser plantUserEntity = SingletonMonoBehaviour<dbPlantUser>.instance.Get( plantDBEntity.id );

				// Only a plant with a user record that is running counts; no record or not running
				// is skipped.
				if((plantUserEntity != null) && ( plantUserEntity.IsRun == true )) {

					//! リストを作成し、レシピを一括でだせるようにする。
					if( startRecipeList == null ) {
						startRecipeList = new List<string>();
					}

					learn = true;

					startRecipeList.Add( plantDBEntity.id );
				}
			}
		}

		// On a find the presentation starts; otherwise plants are simply moved out of their
		// new-recipe state.
		if( learn ) {
			StartNewRecipeEffect( startRecipeList );
		}else{
			UpdatePlantNewRecipeAll();
		}

		return ( learn );
	}

	private void ResetBuildupEventFlag() {
		// Clears each flag from eBUILDUP_KIND_EQUI up to, not including, eBUILDUP_KIND_MAX.
		for( eBUILDUP_KIND i = eBUILDUP_KIND.eBUILDUP_KIND_EQUI; i < eBUILDUP_KIND.eBUILDUP_KIND_MAX; i++ ) {
			m_isBuildupEvent[(int)i] = false;
		}
	}

	/// <summary>
	/// Listeners read the current per-kind state here, since the change callback carries no kind.
	/// </summary>
	public bool IsBuildupSccessEvent( eBUILDUP_KIND kind ) {
		return ( m_isBuildupEvent[(int)kind] );
	}

	/// <summary>
	/// Recomputes each kind's flag from whether a buildup master entry is within its period, and
	/// notifies every listener once if any flag changed.
	/// </summary>
	private void UpdateBuildupSccessEventState() {
		bool check_change = false;
		for( eBUILDUP_KIND kind = eBUILDUP_KIND.eBUILDUP_KIND_EQUI; kind < eBUILDUP_KIND.eBUILDUP_KIND_MAX; kind++ ) {
			bool tmp = m_isBuildupEvent[(int)kind];
			// After Init all flags are false, so the first frame with an active event always
			// notifies.
			m_isBuildupEvent[(int)kind] = ( SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId( null, kind ) != null );
			if(tmp != m_isBuildupEvent[(int)kind]) {
				check_change = true;
			}
		}
		if( check_change ) {
			for( int i = 0; i < cbBldEveChangeStateList.Count; i++ ) {
				// check_change is always true when this line runs, so each listener receives true.
				cbBldEveChangeStateList[i]( check_change );
			}
		}
	}

	/// <summary>
	/// Adding the same delegate twice keeps one copy, so each listener is called once per change.
	/// </summary>
	public void AddCBBuildupSccessChangeEvent( cbBuildupEventChangeState changeState ) {
		if( !cbBldEveChangeStateList.Contains( changeState ) ) {
			cbBldEveChangeStateList.Add( changeState );
		}
	}

	/// <summary>
	/// Removing a delegate that is not registered does nothing.
	/// </summary>
	public void RemoveCBBuildupSccessChangeEvent( cbBuildupEventChangeState changeState ) {
		if( cbBldEveChangeStateList.Contains( changeState ) ) {
			cbBldEveChangeStateList.Remove( changeState );
		}
	}

	/// <summary>
	/// Writes the first in-period entry's rate for this kind into the detail label; a null object,
	/// null list or null first entry leaves the label unchanged.
	/// </summary>
	public static void SetupInfoProbability( GameObject info_obj, eBUILDUP_KIND kind ) {
		if( info_obj == null ) { return; }
		List<entityBuildupMast> entity = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId( null, kind );
		if (entity == null) { return; }
		if (entity[0] == null) { return; }
		// The (int) cast drops any fractional part of dispRate.
		int prob = (int)entity[0].dispRate;
		// The rate is given to the message system as "num" before the label reads the
		// "SYS_NUM_BLD_EVENT" message.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", prob );
		uiUtil.SetLabelMsg( info_obj.transform, "Offset/Detail Label", "SYS_NUM_BLD_EVENT" );
	}

	// 施設画面が一つも開いていない時true
	public static bool CheckSelectPlant() {
		// False when any of the ten listed screens is playing; each check can only clear the flag.
		bool slot_active = true;

		if( nguiMng.instance.IsPlayScene<euiBase>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiEquipmentBuildup>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiEquipmentEvolution>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiSkillBuildup>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiEquipmentBreak>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiItemSell>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiTradePoint>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiGacya>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiCharaMake>() ) { slot_active = false; }
		if( nguiMng.instance.IsPlayScene<euiGemShop>() ) { slot_active = false; }

		return( slot_active );
	}

	/// <summary>
	/// Returns false before the root exists or after UnLoadBase; the tutorial checks the given
	/// plant under the root.
	/// </summary>
	public bool Tutorial_IsReadyCursor( string plant_id ) {
		if( m_BaseRoot == null ) { return ( false ); }
		return ( Tutorial.IsReadyCursor( m_BaseRoot.transform, plant_id ) );
	}

	public bool Tutorial_IsReadyTouch( string plant_id ) {
		if( m_BaseRoot == null ) { return ( false ); }
		return ( Tutorial.IsReadyTouch( m_BaseRoot.transform, plant_id ) );
	}

	/// <summary>
	/// These setup calls, unlike the checks above, use m_BaseRoot without a null guard, so they
	/// need the base built.
	/// </summary>
	public GameObject Tutorial_SetupCursor( string plant_id ) {
		return ( Tutorial.SetupCursor( m_BaseRoot.transform, plant_id ) );
	}

	public GameObject Tutorial_SetupCursorProduce( string plant_id ) {
		return ( Tutorial.SetupCursorProduce( m_BaseRoot.transform, plant_id ) );
	}

	public void Tutorial_SetupTouch( string plant_id ) {
		Tutorial.SetupTouch( m_BaseRoot.transform, plant_id );
	}

	public bool Tutorial_Touched() {
		return ( Tutorial.Selected );
	}

	public void Tutorial_Reset() {
		Tutorial.Reset();
	}

	public void Tutorial_DontTouch( bool flag ) {
		Tutorial.DontTouch = flag;
	}

	/// <summary>
	/// The plant id is always "PLT_ITEM" here.
	/// </summary>
	public bool Tutorial_EndGetItem() {
		//遷移先で固定
		return ( Tutorial.EndGetItem( m_BaseRoot.transform, "PLT_ITEM" ) );
	}

	/// <summary>
	/// Leaves trans unchanged when the root is missing; service ids use the service cache, all
	/// others the normal one.
	/// </summary>
	public void Tutorial_GetTrans( string plant_id, ref Transform trans ) {
		if( m_BaseRoot == null ) { return; }

		if( Tutorial.IsServiceId( plant_id ) ) {
			Tutorial.cacheTransService( m_BaseRoot.transform, plant_id, ref trans );
		}else{
			Tutorial.cacheTrans( m_BaseRoot.transform, plant_id, ref trans );
		}
	}

	/// <summary>
	/// Needs m_BaseRoot; coroutineNewRecipeEffect reads base_plant right after this call.
	/// </summary>
	public void Tutorial_GetBasePlant( string plant_id, ref BasePlant base_plant ) {
		Tutorial.cacheBasePlant( m_BaseRoot.transform, plant_id, ref base_plant );
	}

	private void FinishedGrowthNewRecipeCB() {
	}

	/// <summary>
	/// Fades above this scene using the same renderQueue + 100 layer as SceneMain; does nothing
	/// without a BaseMng.
	/// </summary>
	public static void BaseFadeOut( float fadeTo = 1f, float fadeTime = 0.375f ) {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng == null ) { return; }
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut( base_mng.renderQueue + 100, fadeTo, fadeTime );
	}

	/// <summary>
	/// Does nothing without a BaseMng.
	/// </summary>
	public static void BaseFadeIn( float fadeTime = 0.375f ) {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng == null ) { return; }
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( base_mng, fadeTime );
	}

	/// <summary>
	/// Shows or hides the base scene and all its UI scenes together, so they never get out of step.
	/// </summary>
	private static void BaseUpdateMode( bool enable ) {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng == null ) { return; }

		if( enable ) {
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<BaseMng>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiBase>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiBaseMenu>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiSkillBuildup>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiEquipmentBuildup>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiEquipmentBreak>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiEquipmentEvolution>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiItemSell>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTradePoint>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGacya>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGacyaTop>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGacyaConfirm>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGacyaFeature>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGacyaDetailInfo>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiCharaMake>();
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiGemShop>();
		}else{
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<BaseMng>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiBase>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiBaseMenu>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiSkillBuildup>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiEquipmentBuildup>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiEquipmentBreak>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiEquipmentEvolution>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiItemSell>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTradePoint>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacya>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaTop>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaConfirm>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaFeature>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaDetailInfo>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiCharaMake>();
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGemShop>();
		}
	}

	/// <summary>
	/// Clears m_ChangeCameraMode before hiding, so SetVisible leaves the environment and camera as
	/// they are.
	/// </summary>
	public static void BaseStop() {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng == null ) { return; }
		// The flag must change before BaseUpdateMode(false) for the hide to skip the camera work.
		base_mng.m_ChangeCameraMode = false;
		BaseUpdateMode( false );
	}

	/// <summary>
	/// Shows the scenes first and sets the camera flag after; the top status and menu are shown
	/// even without a BaseMng.
	/// </summary>
	public static void BasePlay() {
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng != null ) {
			BaseUpdateMode( true );
			base_mng.m_ChangeCameraMode = true;
		}
		Earth.TopUI.Status.Disp();
		SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
	}

	/// <summary>
	/// Hides the top UI and gacha-related scenes before the effect starts; the hiding happens even
	/// if no BaseMng is registered.
	/// </summary>
	public static void BaseStartMagicEffect( cbMagicEffect cb ) {
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStatus>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacya>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaTop>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaConfirm>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaFeature>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaDetailInfo>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiCharaMake>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGemShop>();

		// The effect only starts when a BaseMng exists; otherwise cb is never called.
		BaseMng base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		if( base_mng == null ) { return; }
		base_mng.StartMagicEffect( cb );
	}

	/// <summary>
	/// Marks INFO as CONNECT until the reply arrives, then NONE on success or FAILED on failure,
	/// which isConnect and isSuccess read.
	/// </summary>
	private void RequestGacyaInfo() {
		m_eStateList[eRequest.INFO] = eState.CONNECT;
		// The session fills m_GacyaList in place, so the dictionary must still exist when the
		// reply arrives.
		Earth.GacyaSession.GetList( m_GacyaList, ( bool success ) => {
			if( success ) {
				m_eStateList[eRequest.INFO] = eState.NONE;
			}else{
				m_eStateList[eRequest.INFO] = eState.FAILED;
			}
		} );
	}

	/// <summary>
	/// Returns the id of the first entry whose balloonFlag is set, in the dictionary's enumeration
	/// order, and remembers it; spriteName is null when none is set.
	/// </summary>
	public bool TryGetLoadGacyaBalloonSpriteName( out string spriteName ) {
		spriteName = null;
		foreach( commMysteryInfo info in m_GacyaList.Values ) {
			if( info.balloonFlag ) {
				spriteName = info.id;
				m_GacyaBalloonSpriteName = spriteName;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the name from the last successful TryGetLoadGacyaBalloonSpriteName call, or null
	/// before one.
	/// </summary>
	public string GetGacyaBaloonSpriteName() {
		return m_GacyaBalloonSpriteName;
	}

	/// <summary>
	/// Returns the live dictionary, not a copy; it is null after UnLoadBase.
	/// </summary>
	public Dictionary<string, commMysteryInfo> GetGacyaList() {
		return m_GacyaList;
	}
}
