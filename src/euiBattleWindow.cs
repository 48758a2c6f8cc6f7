/*
 * Builds, lays out and drives the battle screen UI for one party: the framed 3D battle view, the
 * party character panels, the skill frames, and the item, switch, fade, message, enemy-status,
 * drop, cook-info and turn-info parts. Load creates the parts and starts their asset loads, and
 * IsLoaded polls them. SceneMain, or PreloadAndSetup through DoPreSetup, then runs DoPreInit to
 * place the panels and characters and DoInit to build the window and the battle viewport. A skill
 * or item touch fills m_requestSkill and goes through requestSkillOrderImpl. There it is either
 * sent at once by AddSkillOrder, or the battle pauses until OnTouchCharaInfo or
 * OnCancelSelectChara ends target selection. The shared flags m_pause, m_ai and m_result decide
 * touchability, the skill-frame sprites and the item UI's state, and Unload or UnloadForResult
 * release what Load acquired.
 */
using Earth.Util.Extentions;
using System.Collections;
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The window root itself is placed at the top of the screen and scaled by WindowScale. The back,
/// clip, chara and front panels are separate scenes that copy its position and scale in DoPreInit.
/// </summary>
public class euiBattleWindow : euiScene
{
    /// <summary>
    /// Unscaled size of the battle window. WindowBottom, WindowLeft, WindowRight and the DoPreInit
    /// layout all multiply these values by a scale factor.
    /// </summary>
    public const float WindowWidth = 500;
    public const float WindowHeight = 415;
    
    /// <summary>
    /// Both heights are passed unchanged to every euiBattleChara.Init call in DoPreInit.
    /// </summary>
    private const float CharaInfoHeight = 130;
    private const float SkillListHeight = 300;

    /// <summary>
    /// Character slot i is placed at x = CharaMarginX * i + CharaLeftX inside the chara panel.
    /// Slots 0 to 3 land at -192, -64, 64 and 192.
    /// </summary>
    private const float CharaLeftX = -192;
    private const float CharaMarginX = 128;
    private const float CharaOffsetY = 0;

    private const float SelectMessageY = -25;
    /// <summary>
    /// Local y of the fade overlay under m_transform. DoInit also assigns FadeDepth as its depth,
    /// so its place in the draw order is fixed here.
    /// </summary>
    private const float FadeY = -210;
    private const int FadeDepth = 50;

    /// <summary>
    /// Path of the UITexture inside the Battle_UI prefab that shows the battle camera's image.
    /// DoInit derives the mission camera rect and the effect and tap-target areas from its corners.
    /// </summary>
    private const string PathRenderTex = "Offset/Pro_Display/Pro_Texture";

    /// <summary>
    /// Priority given to nguiMng.AddScene for the item and switch scenes. The other sub-scenes are
    /// added with -1.
    /// </summary>
    private const int InitializeStartUIPriority = 0;
    /// <summary>
    /// Party shown by this window. Load and Unload look up a member with it, and DoPreInit and
    /// DoInit pass it on to the sub-UIs, so it has to be set before Load runs.
    /// </summary>
    public int partyNum = 0;

    /// <summary>
    /// Length of m_charas and the bound of every character loop. Slot index i holds party order i +
    /// 1.
    /// </summary>
    private static int CharaMax = GAMEDEFINE.PARTY_MEMBER_MAX;

    public static float WindowScale
    {
        // Scale factor from uiUtil for the current screen. It is applied to the window root, the
        // item UI and the switch UI.
        get { return uiUtil.GetScreenScaleFactor(0, 0); }
    }

    public static float WindowBottom
    {
        // Screen y of the window's lower edge, found by going down the scaled height from the
        // screen top. For example, with a scale of 1 and a top of 640 this gives 640 - 415 = 225.
        get { return -WindowHeight * WindowScale + uiUtil.screenTop; }
    }

    public static float WindowTop
    {
        get { return uiUtil.screenTop; }
    }

    public static float WindowLeft
    {
        // Uses euiLayoutBase.screenScale, not WindowScale. With a screen scale of 1 the edges are
        // -250 and 250.
        get { return -WindowWidth / 2 * euiLayoutBase.screenScale; }
    }

    public static float WindowRight
    {
        get { return WindowWidth / 2 * euiLayoutBase.screenScale; }
    }

    /// <summary>
    /// Callback that receives a string-id skill order (id, level, user, target) from AddSkillOrder.
    /// </summary>
    public SubPartyUI.CallBackOnTouchSkillButton onTouchSkillButton = null;
    /// <summary>
    /// Callback that receives an orb skill order from AddSkillOrder. If a request has both a
    /// non-empty id and an orb, both callbacks fire.
    /// </summary>
    public SubPartyUI.CallBackOnTouchSkillOrbButton onTouchSkillOrbButton = null;
    /// <summary>
    /// Called with the battle index of the user each time one of its skill buttons reports
    /// OnChargedSkill.
    /// </summary>
    public SubPartyUI.CallBackOnSkillChargeUser onSkillChargeUser = null;
    /// <summary>
    /// Called with the orb and user index when a skill button reports OnMoveCenter.
    /// </summary>
    public SubPartyUI.CallBackOnMoveCenterSkillOrbButton onMoveCenterSkillOrbButton = null;
    public SubPartyUI.CallBackOnRetire onRetireCallback = null;

    // パネル
    private euiBattleWindowBack m_backPanel = null;
    /// <summary>
    /// Each panel is created by Load through nguiMng.AddScene and linked back through windowUI.
    /// Unload ends these panels last, after the parts placed under them.
    /// </summary>
    private euiBattleWindowClip m_clipPanel = null;
    private euiBattleWindowChara m_charaPanel = null;
    private euiBattleWindowFront m_frontPanel = null;

    //各パーツ
    private euiProgressBar m_progressBar = null;
    /// <summary>
    /// Effect layer for the battle view. DoInit initialises it with the render texture's centre and
    /// size, and the target cursor calls go to it.
    /// </summary>
    private euiBattleEffect m_effectUI = null;

    private euiBattleEnemyStatus m_enemyStatusUI = null;
    private euiBattleMessage m_messageUI = null;
    private euiBattleFade m_fadeUI = null;
    private euiBattleSwitch m_switchUI = null;
    private euiBattleItem m_itemUI = null;
    /// <summary>
    /// One entry per party slot, indexed by party order minus one. Load creates the entries, and
    /// Unload nulls them and then the array.
    /// </summary>
    private euiBattleChara[] m_charas = null;
    private euiBattleDrop m_dropUI = null;
    private euiBattleCookInfo m_cookInfoUI = null;
    private euiBattleTurnInfo m_turnInfoUI = null;
    private euiBattleTurnLargeInfo m_turnLargeInfoUI = null;

    /// <summary>
    /// Handle to the Battle_UI prefab. Its gameObject stays null until DoInit instantiates it under
    /// the back panel, and several checks below use that null to mean "not yet built".
    /// </summary>
    private nguiObject m_objWindow = null;
    /// <summary>
    /// Handle to the "select a target" banner, instantiated once in DoPreInit under the front
    /// panel.
    /// </summary>
    private nguiObject m_objSelectMessage = null;

    /// <summary>
    /// Found in DoInit. BattlePosToScreenPos needs it, and returns its input unchanged while it is
    /// null.
    /// </summary>
    private UITexture m_texUI = null;

    /// <summary>
    /// Skill or item order that is being assembled between a touch and AddSkillOrder. Every entry
    /// point starts with SetIdentity, and AddSkillOrder and OnCancelSelectChara reset it
    /// afterwards.
    /// </summary>
    private RequestSkill m_requestSkill;

    /// <summary>
    /// A request names its skill either by id (items, string-id skills) or by orb. When an orb is
    /// set, RequestSkillOrder uses the orb's skillId.
    /// </summary>
    public struct RequestSkill
    {
        public string id;
        public bool isItem;
        public eBATTLE_INDEX userIndex;
        public eBATTLE_INDEX targetIndex;
        public infoSkillOrb orb;
        public int level;

        public void SetIdentity()
        {
            // Resets to "no request": empty id, no orb, both indices NONE.
            id = string.Empty;
            isItem = false;
            userIndex = eBATTLE_INDEX.NONE;
            targetIndex = eBATTLE_INDEX.NONE;
            orb = null;
            // The default level is 1. Only DBG_OnTouchSkillButton sets another level.
            level = 1;
        }

        public bool IsValid()
        {
            // A request counts as present when either way of naming a skill is filled. Pause
            // relies on this to keep the item bar visible while a request is waiting for a target.
            return (!string.IsNullOrEmpty(id) || orb != null);
        }
    }

    /// <summary>
    /// Per-side cast speed factors exposed through the *SkillCastSpeedRate properties. DoPreInit
    /// resets them to Identity.
    /// </summary>
    private SkillCastSpeedRate skillCastSpeedRate;

    public struct SkillCastSpeedRate
    {
        public float party;
        public float enemy;

        public bool valid;

        public SkillCastSpeedRate(float party, float enemy)
        {
            this.party = party;
            this.enemy = enemy;
            // The constructor always leaves valid false, including for Identity.
            this.valid = false;
        }

        public float master
        {
            // Write-only shortcut that sets the party and enemy rates to the same value.
            // masterSkillCastSpeedRate forwards to it.
            set
            {
                party = value;
                enemy = value;
            }
        }

        /// <summary>
        /// Returns a fresh struct with both rates at 1.0 each time it is read.
        /// </summary>
        static public SkillCastSpeedRate Identity { get { return new SkillCastSpeedRate(1.0f, 1.0f); } }
    }

    /// <summary>
    /// Skill buttons tracked as charged. Touching a character's skill removes all of that
    /// character's buttons, and the list is skipped while it is null.
    /// </summary>
    private List<euiBattleSkillButton> m_chargedSkillButtons;

    /// <summary>
    /// True between Pause/PauseMulti and Resume/ResumeMulti. Each of these four acts only on a real
    /// transition, so repeated calls do nothing.
    /// </summary>
    private bool m_pause = false;
    /// <summary>
    /// Set by SetResultMode and cleared in DoPreInit. While it is set, skill touch and charge are
    /// forced off and SlideInProgressBar does nothing.
    /// </summary>
    private bool m_result = false;

    // 読み込んだスキルアイコンの破棄用
    private bool m_loadSkillIcons = false;
    /// <summary>
    /// Each icon flag records that Load asked for that icon set. This way Load never requests a set
    /// twice and the unload paths release only what was requested.
    /// </summary>
    private bool m_loadEnemySkillIcons = false;
    private bool m_loadStatusIcons = false;

    /// <summary>
    /// Auto-battle flag. It turns the skill frames grey, makes target-needing skills order at once,
    /// and switches the selection banner to its AI message.
    /// </summary>
    private bool m_ai = false;

    /// <summary>
    /// Stored value behind lightningCount.
    /// </summary>
    private int m_lightningCount = 0;

    /// <summary>
    /// Saved UI state that is applied during setup. DoPreInit passes character entries, DoInit
    /// passes the enemy status and item data, and DoInit then clears it so a later setup does not
    /// apply it again.
    /// </summary>
    public Earth.Battle.WindowUIContinueData continueData;

    /// <summary>
    /// Runs the setup coroutines and the charge check. Unload and the hide branch of UpdateVisible
    /// finalize it and set it to null.
    /// </summary>
    private Earth.Util.CoroutineRunner coroutineRunner = new Earth.Util.CoroutineRunner();

    public override int loadPriority
    {
        // Load passes this value as the priority of the skill, enemy-skill and status icon loads.
        get { return 10; }
    }

    /// <summary>
    /// Scene entry point: enable the Lua event module, Load, wait for the parts, wait for any
    /// camera capture, then DoPreInit and DoInit, and switch characters to multi mode when
    /// connected. isInit is set only at the end, so a second run after a successful one returns at
    /// once.
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        if (isInit)
        {
            yield break;
        }

        Earth.Battle.LuaEvent.Module.Enable();

        Load();

        // Load does not create the progress bar, so outside field missions this waits until
        // CreateProgressBar has been called. Field missions skip the wait.
        while (!SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField && m_progressBar == null)
        {
            yield return null;
        }

        while (m_itemUI == null)
        {
            yield return null;
        }

        // Continues only after every created part and icon set has finished loading (see
        // IsLoaded).
        while (!IsLoaded())
        {
            yield return null;
        }


        // DoInit changes the mission camera's rect, so setup waits until the camera manager is not
        // capturing.
        while (SingletonMonoBehaviour<uiCameraMng>.instance.IsCapture())
        {
            yield return null;
        }

        // DoPreInit returns at once if DoPreSetup already ran or started it. The following loop
        // then waits until DoPreSetup clears preInitializing.
        yield return this.coroutineRunner.DoExec(DoPreInit());
        while (this.preInitializing) yield return null;

        yield return this.coroutineRunner.DoExec(DoInit());

        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            // Passed the party number so the character UI can enter multiplayer layout.
            Earth.BattleUI.Chara.SetMultiMode(this.partyNum);
        }

        isInit = true;
    }

    /// <summary>
    /// True while DoPreSetup is loading or pre-initialising. SceneMain polls it before DoInit.
    /// </summary>
    private bool preInitializing = false;
    /// <summary>
    /// Makes DoPreInit run only once, whichever path reaches it first.
    /// </summary>
    private bool isPreInit = false;

    /// <summary>
    /// Lets a caller start loading and pre-initialising before the scene's own SceneMain runs. The
    /// coroutine is started and not awaited, so callers see the progress through preInitializing.
    /// </summary>
    public void PreloadAndSetup() {
        if (isInit)
        {
            return;
        }

        Earth.Battle.LuaEvent.Module.Enable();

        this.coroutineRunner.DoExec(DoPreSetup());
    }


    private System.Collections.IEnumerator DoPreSetup()
    {
        if (isInit)
        {
            yield break;
        }

        // Raised first so that a SceneMain starting meanwhile waits for this pre-setup to finish
        // and does not run DoInit early.
        this.preInitializing = true;

        // 他クラスのInitializeが終わるために
        yield return null;
        yield return null;

        // Load reuses every part that already exists, so SceneMain calling it again does not
        // duplicate scenes. Each character's Load, the resource pre-unload and the face-image
        // update still run again.
        Load();

        while (!IsLoaded())
        {
            yield return null;
        }

        yield return this.coroutineRunner.DoExec(DoPreInit());
        // Cleared only after DoPreInit has fully finished, which releases SceneMain's wait.
        this.preInitializing = false;
    }

    /// <summary>
    /// Places the panels, initialises the cook, turn and message UIs, positions and initialises
    /// each character, and builds the skill frame and selection banner. If any of the window object
    /// or the back, chara or front panel is missing, layout is skipped but isPreInit stays true.
    /// </summary>
    private System.Collections.IEnumerator DoPreInit()
    {
        if (isInit)
        {
            yield break;
        }
        if (isPreInit)
        {
            yield break;
        }
        isPreInit = true;

        float scale = WindowScale;
        float y = uiUtil.screenTop;

        m_result = false;
        // Cast speed is reset here, so values set before pre-init are lost.
        this.skillCastSpeedRate = SkillCastSpeedRate.Identity;

        // The root sits at the screen top with its origin at the window's top edge, and is scaled
        // uniformly.
        m_transform.localPosition = new Vector3(0, y);
        m_transform.localScale = Vector3.one * scale;

        if (m_objWindow != null && m_backPanel != null && m_charaPanel != null && m_frontPanel != null)
        {
            m_backPanel.trans.localPosition = m_transform.localPosition;
            m_backPanel.trans.localScale = m_transform.localScale;
            m_charaPanel.trans.localPosition = m_transform.localPosition;
            m_charaPanel.trans.localScale = m_transform.localScale;
            m_frontPanel.trans.localPosition = m_transform.localPosition;
            m_frontPanel.trans.localScale = m_transform.localScale;

            if (m_cookInfoUI != null)
            {
                // The tap-target component passed here was attached in Load, so Load must have run
                // first.
                m_cookInfoUI.Init(SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField, this.m_TapTargetLogic);
                m_cookInfoUI.Disp();
            }

            if (m_turnInfoUI != null)
            {
                m_turnInfoUI.Init();
            }

            if (m_turnLargeInfoUI != null)
            {
                m_turnLargeInfoUI.Init();
            }

            if (m_messageUI != null)
            {
                m_messageUI.scene = this;
                m_messageUI.Init();
                m_messageUI.DispOff();
            }

            // Yields one frame between initialising the smaller UIs and the character layout.
            yield return null;

            // y moves from the screen top to the window bottom. With a top of 640 and a scale of 1
            // it becomes 225, and the chara panel is placed there.
            y -= WindowHeight * scale;

            
            //背面パネルにキャラパネルを張り付け
            m_charaPanel.trans.localPosition = new Vector3(0, y);

            if (m_charas != null)
            {
                // Characters are set up one slot at a time, with two frames yielded after each
                // one, so the work is spread over several frames.
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].scene = m_charaPanel;
                        m_charas[i].trans.localPosition = new Vector3(CharaMarginX * i + CharaLeftX, 0);
                        m_charas[i].trans.localScale = Vector3.one;
                        // The continue data is indexed by slot and passed by ref, so the character
                        // works on the array element itself.
                        if (continueData != null) m_charas[i].SetContinueData(ref continueData.charaDatas[i]);
                        m_charas[i].Init(this, CharaInfoHeight, SkillListHeight);
                        m_charas[i].DispOff();

                        yield return null;
                        yield return null;
                    }
                }

                // Builds the skill frame under the front panel. The returned y is its local
                // offset.
                y = InitSkillFrame();

                if (m_objSelectMessage != null)
                {
                    // A null gameObject means the banner has not been instantiated yet, so the
                    // instantiation and button wiring happen once.
                    if (m_objSelectMessage.gameObject == null)
                    {
                        m_objSelectMessage.Instantiate(m_frontPanel.trans);
                        m_objSelectMessage.transform.localPosition = new Vector3(0, -570);

                        // The cancel button calls the GameObject overload of OnCancelSelectChara
                        // and is also registered through euiButton.SetBackButton.
                        Transform cancelBtn = m_objSelectMessage.transform.FindChild("Btn_Cancel");
                        euiButton.AddTouchEvent(cancelBtn, OnCancelSelectChara);
                        euiButton.SetBackButton(cancelBtn);
                    }

                    if (m_objSelectMessage.gameObject != null)
                    {
                        // The banner stays hidden until requestSkillOrderImpl or EnableAI shows
                        // it.
                        setActiveSelectMessage(false);
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Instantiates the window once, turns the render texture's on-screen corners into the camera
    /// viewport, initialises the fade, effect, enemy status and tap-target parts against that area,
    /// then sets up the progress bar, members, item bar and switch.
    /// </summary>
    private System.Collections.IEnumerator DoInit()
    {
        float scale = WindowScale;
        float y = uiUtil.screenTop;

        if (m_objWindow != null && m_backPanel != null && m_charaPanel != null && m_frontPanel != null)
        {
            if (m_objWindow.gameObject == null)
            {
                // Creating the window under the back panel puts it behind the character and front
                // layers.
                m_objWindow.Instantiate(m_backPanel.trans);

                // アニメーション初期化
                uiUtil.InitAnim(m_objWindow.transform
                                , "idle_out"
                                , "open"
                                , "close");
                // OnAnimEvent deactivates the object when "close" ends, and for this window it
                // also ends the scene.
                uiUtil.RegisterAnimCallBack(m_objWindow.transform, OnAnimEvent);

                m_texUI = uiUtil.FindComponent<UITexture>(m_objWindow.transform, PathRenderTex);
                if (m_texUI != null)
                {
                    // Both corners are in screen-local units with the origin at the screen centre,
                    // which the rect maths below relies on.
                    Vector3 texBL = uiUtil.GetPointPos(m_texUI, uiUtil.Point.BottomLeft);
                    Vector3 texTR = uiUtil.GetPointPos(m_texUI, uiUtil.Point.TopRight);
                    // The main camera offset is the vertical centre of the texture. For example,
                    // with a bottom of -100 and a top of 300 it is 400 / 2 - 100 = 100.
                    SingletonMonoBehaviour<nguiMng>.instance.offsetMainCam = new Vector3(0, (texTR.y - texBL.y) / 2 + texBL.y, 0);

                    Rect texRect = new Rect();
                    // Turns centre-origin coordinates into a 0..1 viewport rect. On a 720x1280
                    // screen with corners (-360,-100) and (360,300) this gives x 0, y 540/1280 =
                    // 0.421875, width 1 and height 400/1280 = 0.3125.
                    texRect.x = (uiUtil.screenWidth / 2 + texBL.x) / uiUtil.screenWidth;
                    texRect.y = (uiUtil.screenHeight / 2 + texBL.y) / uiUtil.screenHeight;
                    texRect.width = (texTR.x - texBL.x) / uiUtil.screenWidth;
                    texRect.height = (texTR.y - texBL.y) / uiUtil.screenHeight;
                    SingletonMonoBehaviour<uiCameraMng>.instance.SetMissionCameraRect(texRect);

                    if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
                    {
                        SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Field);
                    }
                    // The same normalised rect is stored on EarthViewSwitch as the battle
                    // viewport.
                    SingletonMonoBehaviour<EarthViewSwitch>.instance.rectBattleViewport = texRect;

                    // The size is in screen-local units. The fade below is parented under the
                    // scaled root, so its size is divided by the scale.
                    Vector2 panelSize = new Vector2(texTR.x - texBL.x, texTR.y - texBL.y);
                    Vector3 panelCenter = uiUtil.GetPointPos(m_texUI, uiUtil.Point.Center);

                    if (m_fadeUI != null)
                    {
                        m_fadeUI.Init(new Vector3(0, FadeY), panelSize / scale, m_transform);
                        m_fadeUI.depth = FadeDepth;
                        m_fadeUI.Disp();
                    }

                    if (m_effectUI != null)
                    {
                        m_effectUI.partyNum = this.partyNum;
                        // The effect UI gets the party number before InitializeScene.
                        m_effectUI.InitializeScene(panelCenter, panelSize, m_transform, m_texUI);
                    }

                    if (m_enemyStatusUI != null)
                    {
                        m_enemyStatusUI.partyNum = this.partyNum;
                        // The enemy status UI also receives the tap-target logic, and its continue
                        // data is applied after InitializeScene.
                        m_enemyStatusUI.InitializeScene(panelCenter, panelSize, m_transform, m_texUI, this.m_TapTargetLogic);

                        if (continueData != null) m_enemyStatusUI.SetContinueData(ref continueData.enemyUIData);
                    }

                    if (m_TapTargetLogic != null)
                    {
                        // The tap-target logic is limited to the texture's corner area.
                        m_TapTargetLogic.Initialize(texBL, texTR);
                    }
                }
            }
            // Runs whether or not the window was just instantiated. The window stays inactive
            // until UpdateVisible plays "open".
            uiUtil.SetActive(m_objWindow.gameObject, false);

            if (m_progressBar != null)
            {
                m_progressBar.scene = this;
                m_progressBar.partyNum = this.partyNum;
                m_progressBar.Init();
                m_progressBar.DispOff();
            }

            if (m_charas != null)
            {
                // Fills every character slot from dbMember, one slot per frame.
                yield return this.coroutineRunner.DoExec(UpdateMembers());
            }

            // 所持アイテム
            y = uiUtil.screenBottom;
            // The item bar and switch both sit at the screen bottom with the window's scale.
            if (m_itemUI != null)
            {
                m_itemUI.trans.localPosition = new Vector3(0, y);
                m_itemUI.trans.localScale = Vector3.one * scale;
                // Must run before continueData is cleared at the end of this method.
                m_itemUI.Init(continueData);
                // Item taps go into the same request flow as skills (see OnTouchItem).
                m_itemUI.onTouchItem = OnTouchItem;
                m_itemUI.DispOff();
            }

            // チェンジ
            if (m_switchUI != null)
            {
                m_switchUI.trans.localPosition = new Vector3(0, y);
                m_switchUI.trans.localScale = Vector3.one * scale;
                m_switchUI.DispOff();
            }

            // If the scene was made visible before setup finished, the visible state is applied
            // now.
            if( m_visible )
            {
                UpdateVisible();
            }
        }
        continueData = null;
        yield break;
    }

    protected override void SetVisible(bool visible)
    {
        // Only a real change updates the stored flag and the display.
        if (m_visible != visible)
        {
            m_visible = visible;

            UpdateVisible();
        }
    }
	
	public override bool IsActive()
    {
        // Reports whether the Battle_UI window object is active, not the state of the scene
        // itself.
        return uiUtil.IsActive(m_objWindow);
    }

    protected override void SetActive(bool active)
    {
        // Only deactivation has an effect: it ends the scene. OnAnimEvent calls this after the
        // window's close animation.
        if (!active)
        {
            EndScene();
        }
    }

    protected override void FinalizeScene()
    {
        // Called when the scene ends, and releases everything through Unload.
        Unload();
    }

    public void UnloadForResult()
    {
        // Releases the battle-only parts for the result screen: cook and turn info, effects, enemy
        // status, fade, selection banner, item bar, progress bar, skill frame and icons. The
        // panels, characters, message, drop, switch and window object stay for Unload.
        if (m_cookInfoUI != null)
        {
            m_cookInfoUI.Unload();
            m_cookInfoUI = null;
        }

        if (m_turnInfoUI != null)
        {
            m_turnInfoUI.Unload();
            m_turnInfoUI = null;
        }

        if (m_turnLargeInfoUI != null)
        {
            m_turnLargeInfoUI.Unload();
            m_turnLargeInfoUI = null;
        }

        if (m_effectUI != null)
        {
            m_effectUI.EndScene();
            m_effectUI = null;
        }

        if (m_enemyStatusUI != null)
        {
            m_enemyStatusUI.EndScene();
            m_enemyStatusUI = null;
        }

        if (m_fadeUI != null)
        {
            m_fadeUI.Unload();
            m_fadeUI = null;
        }

        if (m_objSelectMessage != null)
        {
            UnloadObject(ref m_objSelectMessage);
        }

        if (m_itemUI != null)
        {
            m_itemUI.EndScene();
            m_itemUI = null;
        }

        if (m_progressBar != null)
        {
            m_progressBar.Unload();
            m_progressBar = null;
        }

        UnloadSkillFrame();

        if (m_loadSkillIcons)
        {
            uiUtil.UnloadSkillIcons();

            m_loadSkillIcons = false;
        }

        if (m_loadEnemySkillIcons)
        {
            uiUtil.UnloadEnemySkillIcons();

            m_loadEnemySkillIcons = false;
        }

        if (m_loadStatusIcons)
        {
            euiIconStatus.UnloadIcons();

            m_loadStatusIcons = false;
        }

        if (m_chargedSkillButtons != null)
        {
            m_chargedSkillButtons.Clear();
            m_chargedSkillButtons = null;
        }
    }

    /// <summary>
    /// Read-only access to the sub-UIs. These return null before Load and after the parts are
    /// released.
    /// </summary>
    public euiProgressBar    progressBar    { get { return m_progressBar; } }
    public euiBattleEffect   effectUI       { get { return m_effectUI; } }
    public euiBattleItem     itemUI         { get { return m_itemUI; } }
    public euiBattleSwitch   switchUI       { get { return m_switchUI; } }

    public BattleWindowTapTarget tapTargetLogic { get { return this.m_TapTargetLogic; } }

    public euiBattleEnemyStatus enemyStatusUI   { get { return m_enemyStatusUI; } }
    public euiBattleMessage     messageUI       { get { return m_messageUI; } }
    public euiBattleDrop        dropUI          { get { return m_dropUI; } }
    public euiBattleCookInfo    cookInfoUI      { get { return m_cookInfoUI; } }
    public euiBattleTurnInfo    turnInfoUI      { get { return m_turnInfoUI; } }
    public euiBattleTurnLargeInfo    turnLargeInfoUI { get { return m_turnLargeInfoUI; } }

    public euiBattleWindowBack  backWindow      { get { return m_backPanel; } }
    public euiBattleWindowClip  clipWindow      { get { return m_clipPanel; } }
    public euiBattleWindowChara charaWindow     { get { return m_charaPanel; } }
    public euiBattleWindowFront frontWindow     { get { return m_frontPanel; } }

    /// <summary>
    /// The party and enemy rates are read and written separately. masterSkillCastSpeedRate writes
    /// both.
    /// </summary>
    public float partySkillCastMasterSpeedRate { get { return this.skillCastSpeedRate.party; } set { this.skillCastSpeedRate.party = value; } }
    public float enemySkillCastMasterSpeedRate { get { return this.skillCastSpeedRate.enemy; } set { this.skillCastSpeedRate.enemy = value; } }
    public float masterSkillCastSpeedRate { set { this.skillCastSpeedRate.master = value; } }

    public void Load()
    {
        // Paired with Earth.BaseUI.Resource.PreLoad at the end of Unload.
        Earth.BaseUI.Resource.PreUnload();

        // Each part below is created only while its field is null, which makes repeated Load calls
        // reuse the existing parts.
        if (m_backPanel == null)
        {
            m_backPanel = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleWindowBack>(-1);
            m_backPanel.windowUI = this;
        }

        if (m_clipPanel == null)
        {
            m_clipPanel = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleWindowClip>(-1);
            m_clipPanel.windowUI = this;
        }

        if (m_charaPanel == null)
        {
            m_charaPanel = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleWindowChara>(-1);
            m_charaPanel.windowUI = this;
            // Of the four panels, only the chara panel is started here.
            m_charaPanel.StartScene();
        }

        if (m_frontPanel == null)
        {
            m_frontPanel = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleWindowFront>(-1);
            m_frontPanel.windowUI = this;
        }

        if (!m_loadSkillIcons)
        {
            // Each icon set is requested once and tracked by its flag so that unloading matches.
            uiUtil.LoadSkillIcons(loadPriority);

            m_loadSkillIcons = true;
        }

        if (!m_loadEnemySkillIcons)
        {
            uiUtil.LoadEnemySkillIcons(loadPriority);

            m_loadEnemySkillIcons = true;
        }

        if (!m_loadStatusIcons)
        {
            euiIconStatus.LoadIcons(loadPriority);

            m_loadStatusIcons = true;
        }

        if (m_objWindow == null)
        {
            // Starts an asynchronous load. IsLoaded checks isLoaded on the handle, and DoInit
            // instantiates it.
            m_objWindow = LoadObject("Battle_UI");
        }

        if (m_charas == null)
        {
            // The slots are allocated once and filled below.
            m_charas = new euiBattleChara[CharaMax];
        }

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] == null)
                {
                    m_charas[i] = AddLayout<euiBattleChara>();
                    // The name uses the 1-based slot number with two digits, so slot 0 becomes
                    // "euiBattleChara01".
                    m_charas[i].name = string.Format("euiBattleChara{0:00}", i + 1);
                }

                // Called for every slot on every Load, with the 1-based party order.
                m_charas[i].Load(i + 1);
            }
        }

        if (m_effectUI == null)
        {
            m_effectUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleEffect>(-1);
            m_effectUI.StartScene();
        }

        if (m_enemyStatusUI == null)
        {
            m_enemyStatusUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleEnemyStatus>(-1);
            m_enemyStatusUI.StartScene();
        }

        if (m_messageUI == null)
        {
            m_messageUI = AddLayout<euiBattleMessage>();
            m_messageUI.Load();
        }
        
        if (m_itemUI == null)
        {
            // The item and switch scenes use InitializeStartUIPriority rather than -1.
            m_itemUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleItem>(InitializeStartUIPriority);
            m_itemUI.StartScene();
        }

        if (m_objSelectMessage == null)
        {
            m_objSelectMessage = LoadObject("Use_Label_UI");
        }

        if (m_fadeUI == null)
        {
            m_fadeUI = AddLayout<euiBattleFade>();
            m_fadeUI.Load();
        }

        if (m_switchUI == null)
        {
            m_switchUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleSwitch>(InitializeStartUIPriority);
            m_switchUI.StartScene();
        }

        if (m_dropUI == null)
        {
            m_dropUI = AddLayout<euiBattleDrop>();
            // The drop UI is initialised here directly. IsLoaded does not wait for it.
            m_dropUI.Init();
        }

        if (m_cookInfoUI == null)
        {
            m_cookInfoUI = AddLayout<euiBattleCookInfo>();
            m_cookInfoUI.Load();
        }

        if (m_turnInfoUI == null)
        {
            m_turnInfoUI = AddLayout<euiBattleTurnInfo>();
            m_turnInfoUI.Load();
        }

        if (m_turnLargeInfoUI == null)
        {
            m_turnLargeInfoUI = AddLayout<euiBattleTurnLargeInfo>();
            m_turnLargeInfoUI.Load();
        }

        // Reuses an existing component if there is one. It stays disabled until
        // SetEnableTapTarget(true).
        m_TapTargetLogic = this.gameObject.AddMissingComponent<BattleWindowTapTarget>();
        m_TapTargetLogic.enabled = false;

        // Starts the frame prefab and both frame sprite loads, which IsLoaded also waits for.
        LoadSkillFrame();

        //追加:コア表示に必要な顔画像を読み込む
        entityMember ent = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, GAMEDEFINE.PARTY_MEMBER_MAX);
        // Unload releases the face image of the member found by this same lookup.
        if (ent != null) ent.UpdateFaceImage();
    }

    private void Unload()
    {
        // The runner is finalized first so that no setup coroutine keeps working on parts released
        // below.
        this.coroutineRunner.DoFinalize();
        this.coroutineRunner = null;

        if (m_dropUI != null)
        {
            m_dropUI.Unload();
            m_dropUI = null;
        }

        if (m_cookInfoUI != null)
        {
            m_cookInfoUI.Unload();
            m_cookInfoUI = null;
        }

        if (m_turnInfoUI != null)
        {
            m_turnInfoUI.Unload();
            m_turnInfoUI = null;
        }

        if (m_turnLargeInfoUI != null)
        {
            m_turnLargeInfoUI.Unload();
            m_turnLargeInfoUI = null;
        }

        if (m_messageUI != null)
        {
            m_messageUI.Unload();
            m_messageUI = null;
        }

        if (m_effectUI != null)
        {
            m_effectUI.EndScene();
            m_effectUI = null;
        }

        if (m_enemyStatusUI != null)
        {
            m_enemyStatusUI.EndScene();
            m_enemyStatusUI = null;
        }

        if (m_switchUI != null)
        {
            m_switchUI.EndScene();
            m_switchUI = null;
        }

        if (m_fadeUI != null)
        {
            m_fadeUI.Unload();
            m_fadeUI = null;
        }

        if (m_objSelectMessage != null)
        {
            UnloadObject(ref m_objSelectMessage);
        }

        if (m_itemUI != null)
        {
            m_itemUI.EndScene();
            m_itemUI = null;
        }

        if (m_progressBar != null)
        {
            m_progressBar.Unload();
            m_progressBar = null;
        }

        if (m_objWindow != null)
        {
            // The window object is released before the panels it was placed under.
            m_objWindow.Unload();
            m_objWindow = null;
        }

        if (m_charas != null)
        {
            // Each slot is unloaded and cleared before the array itself is dropped.
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    m_charas[i].Unload();
                    m_charas[i] = null;
                }
            }
            m_charas = null;
        }

        // Releases the frame prefab and both frame sprites.
        UnloadSkillFrame();

        if (m_loadSkillIcons)
        {
            uiUtil.UnloadSkillIcons();

            m_loadSkillIcons = false;
        }

        if (m_loadEnemySkillIcons)
        {
            uiUtil.UnloadEnemySkillIcons();

            m_loadEnemySkillIcons = false;
        }

        if (m_loadStatusIcons)
        {
            euiIconStatus.UnloadIcons();

            m_loadStatusIcons = false;
        }

        m_texUI = null;

        if (m_chargedSkillButtons != null)
        {
            m_chargedSkillButtons.Clear();
            m_chargedSkillButtons = null;
        }

        if (m_backPanel != null)
        {
            // The panels end last, after everything that was placed under them has been released.
            m_backPanel.EndScene();
            m_backPanel = null;
        }

        if (m_clipPanel != null)
        {
            m_clipPanel.EndScene();
            m_clipPanel = null;
        }

        if (m_charaPanel != null)
        {
            m_charaPanel.EndScene();
            m_charaPanel = null;
        }

        if (m_frontPanel != null)
        {
            m_frontPanel.EndScene();
            m_frontPanel = null;
        }

        //追加:コア用に読み込んだ顔画像を破棄
        entityMember ent = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, GAMEDEFINE.PARTY_MEMBER_MAX);
        if (ent != null) ent.UnloadFaceImage();

        // Undoes the resource PreUnload done at the start of Load.
        Earth.BaseUI.Resource.PreLoad();
    }

    private bool IsLoaded()
    {
        // Every check lets a part through if it is null or has finished. So a part that was never
        // created, such as the progress bar before CreateProgressBar, does not block loading.
        if (m_objWindow != null
            && !m_objWindow.isLoaded)
        {
            return false;
        }

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null
                    && !m_charas[i].isLoaded)
                {
                    return false;
                }
            }
        }

        if (m_objSkillFrame != null
            && !m_objSkillFrame.isLoaded)
        {
            return false;
        }

        // Checks the frame sprite names returned by LoadSprite.
        if (!IsLoadedSprite(m_skillFrameSpr1))
        {
            return false;
        }

        if (!IsLoadedSprite(m_skillFrameSpr2))
        {
            return false;
        }

        if (m_progressBar != null && !m_progressBar.isLoaded)
        {
            return false;
        }

        if (m_itemUI != null && !m_itemUI.isLoaded)
        {
            return false;
        }

        if (m_objSelectMessage != null && !m_objSelectMessage.isLoaded)
        {
            return false;
        }

        if (m_fadeUI != null && !m_fadeUI.isLoaded)
        {
            return false;
        }

        // The switch, effect and enemy-status parts are scenes, so for them the check is isInit
        // rather than isLoaded.
        if (m_switchUI != null && !m_switchUI.isInit)
        {
            return false;
        }

        if (m_effectUI != null && !m_effectUI.isInit)
        {
            return false;
        }

        if (m_enemyStatusUI != null && !m_enemyStatusUI.isInit)
        {
            return false;
        }

        if (m_messageUI != null && !m_messageUI.isLoaded)
        {
            return false;
        }

        if (m_cookInfoUI != null && !m_cookInfoUI.isLoaded)
        {
            return false;
        }

        if (m_turnInfoUI != null && !m_turnInfoUI.isLoaded)
        {
            return false;
        }

        if (m_turnLargeInfoUI != null && !m_turnLargeInfoUI.isLoaded)
        {
            return false;
        }

        // 味方スキルアイコン
        if (!uiUtil.IsLoadedSkillIcons())
        {
            return false;
        }

        // 敵スキルアイコン
        if (!uiUtil.IsLoadedEnemySkillIcons())
        {
            return false;
        }

        // ステータスアイコン
        if (!euiIconStatus.IsLoadedIcons())
        {
            return false;
        }

        return true;
    }

    public void CreateProgressBar(string bg)
    {
        // Only the first call creates the bar, so the background passed to later calls is ignored.
        if (m_progressBar == null)
        {
            // プログレスバーの初期化
            m_progressBar = AddLayout<euiProgressBar>();
            m_progressBar.SetBG(bg);
            m_progressBar.Load();
        }
    }

    public void SlideInProgressBar()
    {
        // Has no effect in result mode, so the bar, drop and cook info stay hidden once
        // SetResultMode has slid them out.
        if (!m_result)
        {
            if (m_progressBar != null)
            {
                m_progressBar.SlideIn();
            }
            if (m_dropUI != null)
            {
                m_dropUI.Disp();
            }
            if (m_cookInfoUI != null)
            {
                m_cookInfoUI.Disp();
            }
        }
    }

    public void SlideOutProgressBar()
    {
        // Unlike slide-in, this runs regardless of result mode. SetResultMode calls it.
        if (m_progressBar != null)
        {
           m_progressBar.SlideOut();
        }
        if (m_dropUI != null)
        {
           m_dropUI.DispOff();
        }
        if (m_cookInfoUI != null)
        {
           m_cookInfoUI.DispOff();
        }
    }

    public void CreateItemUI(entityProgress progress)
    {
        if (m_itemUI != null)
        {
            // The party number is set even when there is no baggage to show.
            m_itemUI.partyNum = partyNum;

            if (progress != null && progress.baggageItems != null)
            {
                // Item slots are numbered from 1 in the dictionary's enumeration order. Three
                // baggage entries fill slots 1, 2 and 3.
                int i = 1;
                foreach (var item in progress.baggageItems)
                {
                    m_itemUI.SetItemInfo(i, item.Value);
                    ++i;
                }
            }
        }
    }

    private bool IsAlive()
    {
        // Returns true as soon as any slot's character is alive, and false for an empty or missing
        // array.
        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i].isAlive)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private IEnumerator UpdateMembers()
    {
        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                // The member is fetched by 1-based order, so slot i shows member i + 1 of this
                // party.
                entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, i + 1);
                if (m_charas[i] != null)
                {
                    m_charas[i].UpdateMember(member);
                    // Yields only after a slot that exists, one character per frame.
                    yield return null;
                }
            }
        }
    }

    public void UpdateMember(entityMember member)
    {
        // Updates from other parties are ignored.
        if (member != null && m_charas != null && member.partynum == partyNum)
        {
            // partyorder is 1-based. Order 1 maps to slot 0, and an order of 0 or above CharaMax
            // falls outside the range check and is ignored.
            int index = member.partyorder - 1;
            if (0 <= index && index < CharaMax && m_charas[index] != null)
            {
                m_charas[index].UpdateMember(member);
            }
        }
    }

    public Vector3 GetMemberPos(int partyOrder)
    {
        var chara = GetChara(partyOrder);
        if(chara != null)
        {
            // Gives Vector3.zero when the order has no character.
            return chara.GetMemberPos();
        }

        return Vector3.zero;
    }

    public euiBattleChara GetChara(int partyOrder)
    {
        // Takes a 1-based party order. Orders outside 1..CharaMax, or a missing array, give null.
        if (m_charas != null && 1 <= partyOrder && partyOrder <= CharaMax)
        {
            return m_charas[partyOrder - 1];
        }
        return null;
    }
    public euiBattleChara GetChara(eBATTLE_INDEX index)
    {
        // Converts a battle index to its party order and uses the order-based lookup.
        return GetChara(Earth.Battle.Index.GetPartyOrder(index));
    }

    public void GetChara(string userCode, List<euiBattleChara> list)
    {
        // Adds every slot whose character matches userCode to the caller's list without clearing
        // it first. A null array or list adds nothing.
        if (m_charas == null)
        {
            return;
        }
        if (list == null)
        {
            return;
        }

        for (int i = 0; i < CharaMax; ++i)
        {
            if (m_charas[i].IsUser(userCode))
            {
                list.Add(m_charas[i]);
            }
        }
    }

    /// <summary>
    /// Runner index of the running charge check, or -1 when none is running. DoExec writes it
    /// through its out parameter.
    /// </summary>
    private int doCheckChargedAllCharaIndex = -1;

    public void StartCheckChargedAllChara(int index)
    {
        // Only one check runs at a time. A call made while one is running is ignored, even if it
        // asks about a different button slot.
        if (this.doCheckChargedAllCharaIndex < 0)
        {
            this.coroutineRunner.DoExec(DoCheckChargedAllChara(index), out this.doCheckChargedAllCharaIndex);
        }
    }

    public bool CheckChargedAllChara()
    {
        // Result of the last check that finished. It reads false from the start of a check until
        // every collected button has charged.
        return this.isChargedAllChara;
    }

    private bool isChargedAllChara = false;

    /// <summary>
    /// Collects the button at slot index from every character whose button holds an orb, then waits
    /// until all of them report charged. Each frame removes at most one charged button, so three
    /// buttons that charge together take three frames to clear.
    /// </summary>
    private IEnumerator DoCheckChargedAllChara(int index)
    {
        this.isChargedAllChara = false;

        if (m_charas != null) {
            var checkBtnList = new List<euiBattleSkillButton>();

            for (int i = 0; i < m_charas.Length; ++i) {
                euiBattleSkillButton[] buttons = m_charas[i].GetSkillButtons();
                if (buttons[index].skillOrb != null) {
                    checkBtnList.Add(buttons[index]);
                }
            }

            while (checkBtnList.Count > 0) {
                foreach (var btn in checkBtnList) {
                    if (btn.charged) {
                        // The break is needed because removing from a list during foreach would
                        // invalidate the enumerator.
                        checkBtnList.Remove(btn);
                        break;
                    }
                }
                yield return null;
            }

            // Reached only with a non-null character array. Otherwise the flag stays false and
            // only the running index is cleared.
            this.isChargedAllChara = true;
        }

        this.doCheckChargedAllCharaIndex = -1;
    }

    #region スキルボタン押下処理

    public void OnSkillButton(euiBattleSkillButton button, euiBattleSkillButton.eEventType eventType)
    {
        if (button != null)
        {
            // Routes a skill button event by type. The NG events are accepted and ignored.
            switch (eventType)
            {
                case euiBattleSkillButton.eEventType.OnTouchButton:
                    // The button's party order selects the owning character, and the touch then
                    // starts a skill request.
                    skillButtonTouchEventImpl(GetChara(button.partyOrder), button);
                    break;
                case euiBattleSkillButton.eEventType.OnChargedSkill:
                    // The charge animation is updated before the user's battle index is reported.
                    UpdateChargedSkillButtonAnim(button);
                    if (this.onSkillChargeUser != null) {
                        this.onSkillChargeUser(Earth.Battle.Index.GetIndex(button.partyOrder));
                    }
                    break;
                case euiBattleSkillButton.eEventType.OnMoveCenter:
                    if (this.onMoveCenterSkillOrbButton != null) {
                        this.onMoveCenterSkillOrbButton(button.skillOrb, Earth.Battle.Index.GetIndex(button.partyOrder));
                    }
                    break;
                case euiBattleSkillButton.eEventType.OnTouchNG:
                case euiBattleSkillButton.eEventType.OnChargeNG:
                    break;
            }
        }
    }

    private void skillButtonTouchEventImpl(euiBattleChara chara, euiBattleSkillButton button, bool orderSkill = true)
    {
        // A touch on a missing character is dropped.
        if (chara == null)
        {
            return;
        }

        // Nothing happens while the character blocks skill touches (see CanTouchSkillButton).
        if (chara.canTouchSkillButton)
        {
            chara.OnTouchSkill(button);

            // Touching a skill can change the character's state, so the frame arrows are checked
            // again.
            UpdateActiveSkillFrameArrow();

            euiBattleSkillButton[] skillButtons = chara.GetSkillButtons();

            if (m_chargedSkillButtons != null)
            {
                // All of this character's buttons leave the charged list, not only the one that
                // was touched.
                foreach (euiBattleSkillButton btn in skillButtons)
                {
                    if (m_chargedSkillButtons.Contains(btn))
                    {
                        m_chargedSkillButtons.Remove(btn);
                    }
                }
            }

            // orderSkill is false when the caller has already filled m_requestSkill. Starting a
            // new request would call SetIdentity and lose its preset target.
            if (orderSkill)
            {
                OnTouchSkillButton(button.skillOrb, button.partyOrder);
            }
        }
    }

    public void CanTouchSkillButton(bool canTouch)
    {
        // In result mode touch is always off, and the forced value is what gets stored in
        // m_globalCanTouchState.
        if (m_result)
        {
            canTouch = false;
        }

        // DisableAI uses this stored value to restore the frames.
        m_globalCanTouchState = canTouch;

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    m_charas[i].canTouchSkillButton = canTouch;
                    // The skill list stays touchable for every character, and only the skill
                    // buttons follow canTouch.
                    m_charas[i].canTouchSkillList = true;
                    m_charas[i].SetSkillButtonDark();
                }
            }
        }

        // With AI on, the frames stay grey whatever canTouch is.
        UpdateSkillFrameSprite(canTouch);
    }

    public void CanChargeSkillButton(bool canCharge)
    {
        // Charging is always off in result mode. The enemy status UI receives the same flag.
        if (m_result)
        {
            canCharge = false;
        }

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    m_charas[i].CanChargeSkillButton(canCharge);
                }
            }
        }

        if (enemyStatusUI != null)
        {
            enemyStatusUI.CanUseSkill(canCharge);
        }
    }

    public void ForceChargeSkill(eBATTLE_INDEX index = eBATTLE_INDEX.NONE, string id = null)
    {
        if (m_charas != null)
        {
            // A party order of 0 applies the forced charge to every slot. Any other order applies
            // it only to slot order - 1.
            int partyOrder = Earth.Battle.Index.GetPartyOrder(index);
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    if (partyOrder == 0 || partyOrder == (i + 1))
                    {
                        m_charas[i].ForceChargeSkill(id);
                    }
                }
            }
        }
    }

    public void ForceChargeSkill(eBATTLE_INDEX index = eBATTLE_INDEX.NONE, long id = 0)
    {
        if (m_charas != null)
        {
            // Same slot selection as the string overload, but for a numeric skill id.
            int partyOrder = Earth.Battle.Index.GetPartyOrder(index);
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    if (partyOrder == 0 || partyOrder == (i + 1))
                    {
                        m_charas[i].ForceChargeSkill(id);
                    }
                }
            }
        }
    }

    public void OnCancelSkill()
    {
        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                // Forwards the cancel to every character that exists.
                if (m_charas[i] != null)
                {
                    m_charas[i].OnCancelSkill();
                }
            }
        }
    }

    public void OnUseSkill(eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex, infoSkillOrb orbId)
    {
        // Plays the use effect on the user's character panel.
        euiBattleChara chara = GetChara(userIndex);
        if (chara != null)
        {
            chara.OnUseSkill(orbId);
        }
    }

    public void OnUseSkill(eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex, string skillId)
    {
        euiBattleChara target = null;
        // For an item skill that targets a member, the chosen party member shows the heal effect.
        // Other skills go to the enemy status UI with the user's index.
        if (dbTriggerSkill.isItemSkill(skillId))
        {
            entityTriggerSkill skillEnt = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
            target = GetChara(targetIndex);
            if (target != null && skillEnt.IsSelectMember())
            {
                target.EffectHeal();
            }
        }
        else 
        {
            if (enemyStatusUI != null)
            {
                enemyStatusUI.OnUseSkill(userIndex);
            }
        }
    }

    private void OnTouchItem(string id)
    {
        // Items go into the same request as skills, marked isItem. The user comes from SubPartyMng
        // for this party and item id.
        m_requestSkill.SetIdentity();
        m_requestSkill.id = id;
        m_requestSkill.isItem = true;
        m_requestSkill.userIndex = SingletonMonoBehaviour<SubPartyMng>.instance.GetSkillUser(partyNum, id, 0);

        RequestSkillOrder();
    }

    private void OnTouchSkillButton(string id, int order)
    {
        // String-id skill request from party order `order`, converted to a battle index.
        m_requestSkill.SetIdentity();
        m_requestSkill.id = id;
        m_requestSkill.isItem = false;
        m_requestSkill.userIndex = Earth.Battle.Index.GetIndex(order);

        RequestSkillOrder();
    }

    private void OnTouchSkillButton(infoSkillOrb orb, int order)
    {
        // Orb-based request. RequestSkillOrder takes the skill id from the orb.
        m_requestSkill.SetIdentity();
        m_requestSkill.orb = orb;
        m_requestSkill.isItem = false;
        m_requestSkill.userIndex = Earth.Battle.Index.GetIndex(order);

        RequestSkillOrder();
    }

    public void DBG_OnTouchSkillButton(string id, int order, int level)
    {
        // Debug entry that behaves like a string-id touch but also sets the level passed to
        // onTouchSkillButton.
        m_requestSkill.SetIdentity();
        m_requestSkill.id = id;
        m_requestSkill.isItem = false;
        m_requestSkill.userIndex = Earth.Battle.Index.GetIndex(order);
        m_requestSkill.level = level;

        RequestSkillOrder();
    }

    // スキルの発動順を変更する
    public void RequestSkillOrder(infoSkillOrb orb, eBATTLE_INDEX user, eBATTLE_INDEX target)
    {
        // Orders a given orb for a given user with a preset target. The touch is replayed with
        // orderSkill false so the request filled here is not reset. Nothing happens if the user or
        // its button for that orb is missing.
        euiBattleChara chara = GetChara(user);
        if (chara != null)
        {
            euiBattleSkillButton button = chara.GetSkillButton(orb);
            if (button != null)
            {
                m_requestSkill.SetIdentity();
                m_requestSkill.orb = orb;
                m_requestSkill.isItem = false;
                m_requestSkill.userIndex = user;
                m_requestSkill.targetIndex = target;

                skillButtonTouchEventImpl(chara, button, false);

                RequestSkillOrder();
            }
        }
    }

    private void RequestSkillOrder()
    {
        // An orb takes priority. Otherwise the string id is used.
        if (m_requestSkill.orb != null)
        {
            requestSkillOrderImpl(m_requestSkill.orb.skillId);
        } else
        {
            requestSkillOrderImpl(m_requestSkill.id);
        }
    }

    private void requestSkillOrderImpl(string skillId)
    {
        // An id that dbTriggerSkill cannot find produces no order and leaves the request as it is.
        entityTriggerSkill skillEnt = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
        if (skillEnt != null)
        {
            // スキルの対象を選ぶ
            if (skillEnt.IsSelectMember())
            {
                // Skills that need a chosen member either order at once under AI or pause the
                // battle for manual selection. Items always go to selection, even under AI.
                bool isItem = m_requestSkill.isItem;

                // アイテムでない
                if (!isItem)
                {
                    // Under AI the order is sent with whatever target is already in the request,
                    // which is NONE unless the public RequestSkillOrder preset one.
                    if (m_ai)
                    {
                        AddSkillOrder();
                    }
                    else
                    {
                        // ポーズ状態
                        if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                        {
                            // A single-player battle pauses its animations and 3D battle as well.
                            // In multiplayer only the UI side pauses, together with the item bar.
                            Pause(true, true);
                        }
                        else
                        {
                            PauseMulti(true);
                        }

                        // アイテム,戦闘きりかえ禁止
                        if (m_itemUI != null)
                        {
                            // The item bar and switch are locked until AddSkillOrder or
                            // OnCancelSelectChara unlocks them.
                            m_itemUI.canTouch = false;
                        }
                        if (m_switchUI != null)
                        {
                            m_switchUI.canTouch = false;
                        }

                        // 選んだスキルの暗転・ポーズを解除
                        euiBattleChara user = GetChara(m_requestSkill.userIndex);
                        // Only the chosen skill's button is lightened and unpaused so it stands
                        // out during selection. A string-id request has no orb, so its button
                        // lookup uses null.
                        if (user != null)
                        {
                            euiBattleSkillButton button = user.GetSkillButton(m_requestSkill.orb);
                            if (button != null)
                            {

                                button.dark = false;
                                button.pause = false;
                            }

                            user.ResumeOnSelectChara();
                        }
                    }
                }

                // AIでないまたはアイテムの場合
                if (isItem || !m_ai)
                {
                    // 敵をタップできるようにする
                    if (m_charas != null)
                    {
                        // Each character enters selection mode for this skill and becomes a target
                        // candidate.
                        for (int i = 0; i < CharaMax; ++i)
                        {
                            if (m_charas[i] != null)
                            {
                                m_charas[i].StartSelectChara(skillId);
                            }
                        }
                    }

                    // 「対象を選んで下さい」
                    if (m_objSelectMessage != null && m_objSelectMessage.gameObject != null)
                    {
                        // The banner is shown only while the scene is visible. The mode is set to
                        // 0 after setActiveSelectMessage because that call picks a mode from the
                        // item bar's state.
                        setActiveSelectMessage(m_visible);
                        this.setupSelectMessageDispMode(/* normal */0);
                    }
                }
            } else
            {
                // Skills without member selection let the item bar finish with no target.
                if (m_requestSkill.isItem && m_itemUI != null)
                {
                    m_itemUI.OnSelectTarget(null);
                }

                // The target comes from SubPartyMng using the skill's default AI, and it replaces
                // any preset target.
                m_requestSkill.targetIndex = SingletonMonoBehaviour<SubPartyMng>.instance.GetSkillTarget(partyNum, skillId, m_requestSkill.userIndex, skillEnt.GetDefaultSkillAI());

                AddSkillOrder();
            }
        }
    }

    #endregion

    #region スキルフレーム設定

    /// <summary>
    /// Number of skill frame slots, one per party order. Both path helpers clamp to this range.
    /// </summary>
    private const int SkillFrameCount = 4;

    private const string PathSkillFrameFormat = "Offset/Frame{0}";
    private const string PathSkillFrameOffsetArrowFormat = "Offset/Arrow{0}";

    private nguiObject m_objSkillFrame = null;
    private Transform skillFrameRootTrans = null;
    private string m_skillFrameSpr1 = null;
    private string m_skillFrameSpr2 = null;
    private string m_skillFrameSprNow = null;
    private BattleWindowTapTarget m_TapTargetLogic = null;

    private string PathSkillFrame(int slot)
    {
        // Out-of-range slots are clamped, so slot 0 gives "Offset/Frame1" and slot 7 gives
        // "Offset/Frame4".
        slot = Mathf.Clamp(slot, 1, SkillFrameCount);
        return string.Format(PathSkillFrameFormat, slot);
    }

    private string PathSkillFrameArrow(int slot)
    {
        // Clamped the same way as PathSkillFrame.
        slot = Mathf.Clamp(slot, 1, SkillFrameCount);
        return string.Format(PathSkillFrameOffsetArrowFormat, slot);
    }

    private void LoadSkillFrame()
    {
        // Each asset is requested once. The sprite fields keep the names that LoadSprite returns.
        if (m_objSkillFrame == null)
        {
            m_objSkillFrame = LoadObject("Battle_Frame_UI2");
        }

        if (m_skillFrameSpr1 == null)
        {
            m_skillFrameSpr1 = LoadSprite("skill_window");
        }

        if (m_skillFrameSpr2 == null)
        {
            m_skillFrameSpr2 = LoadSprite("skill_window_gray");
        }
    }

    private float InitSkillFrame()
    {
        // Local y of the frame under the front panel: the character reel centre minus the unscaled
        // window height. A reelCenterY of 100 would give -315.
        float y = 0;

        y += euiBattleChara.reelCenterY;
        y -= WindowHeight;

        if (m_objSkillFrame != null)
        {
            // Built only once, and the frame root transform is kept for every later sprite or
            // arrow change.
            if (m_objSkillFrame.gameObject == null)
            {
                // スキルフレーム
                skillFrameRootTrans = m_objSkillFrame.Instantiate(m_frontPanel.trans).transform;
                skillFrameRootTrans.localPosition = new Vector3(0, y);

                // Starts active, but each slot is still checked against its character's state, and
                // the arrows start hidden.
                SetSpriteSkillFrame(true);
                SetActiveSkillFrameArrow(false);

                // アニメーション初期化
                uiUtil.InitAnim(skillFrameRootTrans
                                , "idle_out"
                                , "open"
                                , "close");
                // OnSkillFrameAnimEnd hides the frame when "close" ends.
                uiUtil.RegisterAnimCallBack(skillFrameRootTrans, OnSkillFrameAnimEnd);
            }

            // Runs every time, so the frame stays hidden until UpdateVisible plays "open".
            uiUtil.SetActive(skillFrameRootTrans, false);
        }

        return y;
    }

    private void UnloadSkillFrame()
    {
        // Releases the prefab and both sprites. Used by both unload paths.
        UnloadObject(ref m_objSkillFrame);
        UnloadSprite(ref m_skillFrameSpr1);
        UnloadSprite(ref m_skillFrameSpr2);
    }

    /// <summary>
    /// Last touch state from CanTouchSkillButton, already forced false in result mode.
    /// </summary>
    private bool m_globalCanTouchState = false;

    // スキル発動状態変化時に更新
    private void UpdateSkillFrameSprite(bool bActive)
    {
        // 手動AIは必ずグレー
        bActive = bActive && !m_ai;

        // Records the chosen sprite. IsActiveSkillFrame compares against it when resuming.
        m_skillFrameSprNow = bActive ? m_skillFrameSpr1 : m_skillFrameSpr2;

        SetSpriteSkillFrame(bActive);
        SetActiveSkillFrameArrow(bActive);
    }

    // フレーム矢印状態
    public void UpdateActiveSkillFrameArrow()
    {
        // Shows the arrows only if the frames are currently in their active sprite.
        SetActiveSkillFrameArrow(IsActiveSkillFrame());
    }

    // フレームのスロット別状態
    public void UpdateActiveSkillFrame(int slot, bool active)
    {
        // A slot is active only if asked to be and, when a character is in that slot, that
        // character is alive, its skill list is touchable, the window is not paused and it can
        // act.
        bool sprActive = active;

        // 生存確認
        euiBattleChara chara = GetChara(slot);
        if (chara != null)
        {
            sprActive = sprActive && chara.isAlive && chara.canTouchSkillList && !IsPause() && chara.canAction;
        }

        // Picks the normal or grey sprite for this slot and sets its arrow to match.
        SetSpriteSkillFrame(slot, sprActive ? m_skillFrameSpr1 : m_skillFrameSpr2);
        SetActiveSkillFrameArrow(slot, sprActive);
    }

    private void SetSpriteSkillFrame(bool active)
    {
        // Applies the same request to slots 1..4. Each slot is still filtered by its own
        // character.
        for (int i = 1; i <= SkillFrameCount; ++i)
        {
            UpdateActiveSkillFrame(i, active);
        }
    }

    private void SetSpriteSkillFrame(int slot, string sprite)
    {
        // Skips the change while no sprite name is available.
        if (string.IsNullOrEmpty(sprite))
        {
            return;
        }

        uiUtil.SetSprite(skillFrameRootTrans, PathSkillFrame(slot), sprite);
    }

    private void SetActiveSkillFrameArrow(bool active)
    {
        for (int i = 1; i <= SkillFrameCount; ++i)
        {
            // Uses the same per-character filter as UpdateActiveSkillFrame, so an arrow never
            // shows for a character that cannot act.
            bool arrowActive = active;

            // 生存確認
            euiBattleChara chara = GetChara(i);
            if (chara != null)
            {
                arrowActive = arrowActive && chara.isAlive && chara.canTouchSkillList && !IsPause() && chara.canAction;
            }

            uiUtil.SetActive(skillFrameRootTrans, PathSkillFrameArrow(i), arrowActive);
        }
    }

    private void SetActiveSkillFrameArrow(int slot, bool active)
    {
        // Sets the arrow directly, without the per-character filter.
        uiUtil.SetActive(skillFrameRootTrans, PathSkillFrameArrow(slot), active);
    }

    private void PauseStateSkillFrame()
    {
        // ポーズ
        SetSpriteSkillFrame(false);
        // Runs after m_pause is set, so IsPause also makes every slot grey.
        SetActiveSkillFrameArrow(false);
    }

    private void ResumeStateSkillFrame()
    {
        // 再開
        SetSpriteSkillFrame(IsActiveSkillFrame());
        // Runs after m_pause is cleared and restores the slots from the last recorded sprite
        // choice.
        SetActiveSkillFrameArrow(IsActiveSkillFrame());
    }

    // 現在のスキルフレームはアクティブか
    private bool IsActiveSkillFrame()
    {
        // Compares the recorded sprite with the normal sprite's name.
        return m_skillFrameSprNow == m_skillFrameSpr1;
    }

    // タッチ可能状態の設定値に反映
    private void UpdateSkillFrameSpriteToGlobalTouchState()
    {
        // Restores the frames from the last touch state, for example after AI is turned off.
        UpdateSkillFrameSprite(m_globalCanTouchState);
    }

    // スキルフレーム用アニメーション終了時のコールバック関数
    private void OnSkillFrameAnimEnd(GameObject sender, string tag)
    {
        // Only the frame's close animation hides it.
        if (tag == "close")
        {
            uiUtil.SetActive(skillFrameRootTrans, false);
        }
    }

    #endregion

    public void OnTouchCharaInfo(GameObject obj)
    {
        // Any tap on a character info ends selection for all characters. The last character whose
        // info matches the object becomes the target.
        setActiveSelectMessage(false);

        euiBattleChara target = null;
        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    if (m_charas[i].IsCharaInfo(obj))
                    {
                        target = m_charas[i];
                    }
                    m_charas[i].EndSelectChara();
                }
            }
        }

        if (target != null)
        {
            // The target's party order is converted to a battle index.
            m_requestSkill.targetIndex = Earth.Battle.Index.GetIndex(target.partyOrder);

            if (m_requestSkill.isItem && m_itemUI != null)
            {
                m_itemUI.OnSelectTarget(target);
            }

            // If no character matched, selection still ends but nothing is ordered, and the
            // request keeps its contents.
            AddSkillOrder();
        }
    }

    public void OnCancelSelectChara(eBATTLE_INDEX index)
    {
        // Cancels only when the given index is the pending request's user.
        if (m_requestSkill.userIndex == index)
        {
            OnCancelSelectChara(null);
        }
    }

    public void OnCancelSelectChara(GameObject obj)
    {
        // Ends selection everywhere. An item is cancelled through the item bar, while a skill
        // resumes the battle and unlocks the item bar and switch. The request is always cleared.
        setActiveSelectMessage(false);

        // 全員の登録を解除
        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    m_charas[i].EndSelectChara();

                    // キャンセルした人の発動スキルを無効化
                    if (!m_requestSkill.isItem && m_charas[i].Equals(m_requestSkill.userIndex))
                    {
                        // Clears the skill the cancelling user had set to fire.
                        m_charas[i].OnCancelTargetSkill();
                    }
                }
            }
        }

        if (m_requestSkill.isItem)
        {
            // アイテム(武器の発動)
            if (m_itemUI != null)
            {
                m_itemUI.OnCancelItem();
            }
        } else 
        {
            // スキル

            // ポーズ解除
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
            {
                // Resume and ResumeMulti match the Pause and PauseMulti done in
                // requestSkillOrderImpl.
                Resume();
            }
            else
            {
                ResumeMulti();
            }

            // アイテム激・切り替え使用可能
            if (m_itemUI != null)
            {
                m_itemUI.canTouch = true;
            }
            if (m_switchUI != null)
            {
                m_switchUI.canTouch = true;
            }
        }

        // Cleared last, so the checks above still see the request being cancelled.
        m_requestSkill.SetIdentity();
    }

    private void setActiveSelectMessage(bool disp)
    {
        // When the item bar is open the banner uses mode 0 (target prompt with cancel). Otherwise
        // it uses mode 1 (AI message, no cancel).
        bool selectMessageMode = true;

        if (m_itemUI != null && m_itemUI.isOpen)
        {
            // アイテムウィンドウの状態
            selectMessageMode = true; // 表示
        }
        else 
        {
            // それ以外の状態
            selectMessageMode = false; // 非表示
        }
        
        setupSelectMessageDispMode(selectMessageMode ? 0 : 1);

        // The visibility is set after the mode, from disp.
        uiUtil.SetActive(m_objSelectMessage, disp);
    }

    private void setupSelectMessageDispMode(int mode)
    {
        if (m_objSelectMessage == null)
        {
            return;
        }

        // Any mode other than 1 shows the target prompt and the cancel button.
        bool cancelBtn = true;
        string messageKey = "SYS_BTL_SELECT_TARGET";
        switch (mode)
        {
            case /* ai */ 1:
                cancelBtn = false;
                messageKey = "SYS_BTL_PLAYER_AI_MODE";
                break;

            default:
                break;
        }

        Transform transMsg = m_objSelectMessage.transform;
        uiUtil.SetActive(transMsg, "Btn_Cancel", cancelBtn);
        // messageKey is a message key, which SetLabelMsg resolves into label text.
        uiUtil.SetLabelMsg(transMsg, "Use Label", messageKey);
    }

    public void AddSkillOrder()
    {
        // Each callback fires when its field is filled, so a request holding both an id and an orb
        // reports twice.
        if (onTouchSkillButton != null && !string.IsNullOrEmpty(m_requestSkill.id))
        {
            onTouchSkillButton(m_requestSkill.id, m_requestSkill.level, m_requestSkill.userIndex, m_requestSkill.targetIndex);
        }

        if (onTouchSkillOrbButton != null && m_requestSkill.orb != null)
        {
            onTouchSkillOrbButton(m_requestSkill.orb, m_requestSkill.userIndex, m_requestSkill.targetIndex);
        }

        // Only skill orders whose target is a player, as Index.IsPlayer decides, resume the battle
        // and unlock the item bar and switch. Other targets leave the pause as it is.
        if (!m_requestSkill.isItem)
        {
            // スロープロセスを終了させる
            if (Earth.Battle.Index.IsPlayer(m_requestSkill.targetIndex))
            {
                if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                {
                    Resume();
                }
                else
                {
                    ResumeMulti();
                }

                // アイテム激・切り替え使用可能
                if (m_itemUI != null)
                {
                    m_itemUI.canTouch = true;
                }
                if (m_switchUI != null)
                {
                    m_switchUI.canTouch = true;
                }
            }
        }

        // The request is always cleared after it is sent.
        m_requestSkill.SetIdentity();
    }

    public void ShakeCharaInfo(eBATTLE_INDEX index)
    {
        euiBattleChara chara = GetChara(index);
        if (chara != null)
        {
            chara.ShakeCharaInfo();
        }
    }

    public Vector3 BattlePosToScreenPos(Vector3 pos)
    {
        // Converts a world position into the render texture's on-screen space. Without a party
        // camera or a texture the input is returned unchanged.
        SubParty sub = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
        if (sub != null)
        {
            Camera battleCam = sub.GetCamera();
            if (battleCam != null && m_texUI != null)
            {
                float texWidth = m_texUI.width;
                float texHeight = m_texUI.height;

                // The viewport point is 0..1 across the battle camera's view.
                pos = battleCam.WorldToViewportPoint(pos);

                // x is centred on the texture and y runs from -height to 0. On a 720x400 texture
                // the viewport point (0.5, 0.5) becomes (0, -200).
                pos.x = pos.x * texWidth - texWidth / 2;
                pos.y = pos.y * texHeight - texHeight;

                // Then converted from texture-local to screen coordinates.
                uiUtil.LocalPosToScreenPos(ref pos, m_texUI.transform);
            }
        }
        return pos;
    }

    public SubPartyUI.CallBackOnTouchTarget onTouchTarget
    {
        set
        {
            // Calls made before Load has attached the tap-target component are dropped.
            if (this.m_TapTargetLogic == null)
            {
                return;
            }

            this.m_TapTargetLogic.onTouchTarget = value;
        }
    }

    public void InitializeTargetCursor(Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos)
    {
        if (this.m_TapTargetLogic != null)
        {
            // New target info replaces the old, and any visible cursors are hidden.
            this.m_TapTargetLogic.SetupTargetInfo(infos);
        }
        if (this.m_effectUI != null)
        {
            this.m_effectUI.HideTargetCursor();
        }
    }

    public void SetupTargetCursorRect()
    {
        if (this.m_TapTargetLogic != null)
        {
            this.m_TapTargetLogic.SetupTarget();
        }

        return;
    }

    public void SetEnableTapTarget(bool enable)
    {
        if (this.m_TapTargetLogic != null)
        {
            // The tap-target component is turned on or off here. It is disabled when Load attaches
            // it.
            this.m_TapTargetLogic.enabled = enable;
        }
    }

    public void ShowTargetCursor(BattleWindowTapTarget.Target target)
    {
        if (this.m_effectUI != null)
        {
            // Shown for the local player's battle index (Multi.MyIndex), with the target's size
            // and name.
            this.m_effectUI.ShowTargetCursor(target.subChara, Earth.Battle.Multi.MyIndex, target.size, target.monsterName);
        }
    }

    public void IgnoreTargetCursor(int order)
    {
        // Forwarded to the tap-target logic by order. Nothing happens before Load.
        if (this.m_TapTargetLogic == null)
        {
            return;
        }

        this.m_TapTargetLogic.IgnoreTargetCursor(order);
    }

    public void ActiveTargetCursor(int index)
    {
        // Forwarded to the tap-target logic by index. Nothing happens before Load.
        if (this.m_TapTargetLogic == null)
        {
            return;
        }

        this.m_TapTargetLogic.ActiveTargetCursor(index);
    }

    public void HideTargetCursor()
    {
        if (this.m_effectUI != null)
        {
            this.m_effectUI.HideTargetCursor();
        }
    }

    public void HideTargetCursor(SubChara target, eBATTLE_INDEX index)
    {
        if (this.m_TapTargetLogic == null)
        {
            return;
        }

        // The cursor is hidden only for a target the tap logic reports as shown.
        if (!this.m_TapTargetLogic.CheckShowCursor(target))
        {
            return;
        }

        if (this.m_effectUI != null)
        {
            this.m_effectUI.HideTargetCursor(index);
        }
    }

    public void ClearTargetList()
    {
        if (this.m_TapTargetLogic != null)
        {
            this.m_TapTargetLogic.ClearTargetList();
        }
    }

    public void AddReport(entityReport report)
    {
        // Forwarded to the message UI.
        if (m_messageUI != null)
        {
            m_messageUI.AddReport(report);
        }
    }

    public void OnChangeStatus(workObject work, StatusAddition status)
    {
        if (work != null)
        {
            // Enemy changes go to the enemy status UI and party changes go to the character at
            // that battle index.
            if (work.isEnemy)
            {
                if (m_enemyStatusUI != null)
                {
                    m_enemyStatusUI.OnChangeStatus(work, status);
                }
            }
            else
            {
                euiBattleChara chara = GetChara(work.battle_index);
                if (chara != null)
                {
                    chara.OnChangeStatus(work, status);
                }
            }
        }

        // Item usability is checked again after every status change, even when work is null.
        UpdateCanUseItem();
    }

    public void UpdateCanUseItem()
    {
        if (m_itemUI != null)
        {
            // Solo play allows items if any living character can use them. Multiplayer checks only
            // characters that are this player's.
            bool checkStatus = false;
            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; i++)
                {
                    if (m_charas[i] != null)
                    {
                        //通信を利用ではない？
                        if ( !Earth.Battle.Multi.Enable)
                        {
                            if (m_charas[i].canUseItem && m_charas[i].isAlive)
                            {
                                checkStatus = true;
                                break;
                            }
                        }
                        //通信を利用であれば自分のキャラクター情報のみチェックする
                        else if (Earth.Battle.Multi.IsMyChara((eBATTLE_INDEX)i) && m_charas[i].canUseItem && m_charas[i].isAlive)
                        {
                            checkStatus = true;
                            break;
                        }
                    }
                }
            }
            m_itemUI.canUse = checkStatus;
            if (!checkStatus)
            {
                // When nobody can use items, the item window is closed by force.
                Earth.BattleUI.Item.Close(this.partyNum, /* forceClose */ true);
            }
        }
    }

    public void Pause(bool pauseAnim, bool pause3D)
    {
        // The first call pauses: frames grey, characters paused (animations keep running unless
        // pauseAnim), enemy UI paused, fade to half, item bar locked, AI banner hidden, and the 3D
        // battle paused when pause3D is set.
        if (!m_pause)
        {
            m_pause = true;

            //スキルフレーム
            PauseStateSkillFrame();

            UpdateLightning();

            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].Pause(!pauseAnim);
                    }
                }
            }

            if (m_enemyStatusUI != null)
            {
                m_enemyStatusUI.Pause();    
            }

            if (m_fadeUI != null)
            {
                // Dims the battle view to 0.5 during the pause.
                m_fadeUI.FadeTo(0.5f);
            }

            if (m_itemUI != null)
            {
                //ポーズ中は開けない
                m_itemUI.pause = true;
                // The item bar stays visible if it is open or a request is waiting for its target.
                if (!m_itemUI.isOpen && !m_requestSkill.IsValid())
                {
                    m_itemUI.DispOff();
                }
            }

            // AI時の「対象選択」表示
            if (m_ai)
            {
                setActiveSelectMessage(false);
            }

            if (pause3D)
            {
                if (pauseAnim)
                {
                    // Effects pause only when animations pause too.
                    SubPartyUI.PauseEffect(this.partyNum);
                }

                SingletonMonoBehaviour<SubPartyMng>.instance.PauseBattle(this.partyNum, pauseAnim);
            }
        }
    }

    public void Resume()
    {
        // Resumes with battle animations resumed.
        Resume(true);
    }

    public void Resume(bool resumeBattleAnim)
    {
        if (m_pause)
        {
            // Reverses Pause. Effects and the 3D battle are resumed here even if Pause was called
            // without pause3D.
            m_pause = false;

            // スキルフレーム
            ResumeStateSkillFrame();

            UpdateLightning();

            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].Resume();
                    }
                }
            }

            if (m_enemyStatusUI != null)
            {
                m_enemyStatusUI.Resume();
            }

            if (m_fadeUI != null)
            {
                // Removes the half fade that Pause added.
                m_fadeUI.FadeIn();
            }

            if (m_itemUI != null)
            {
                m_itemUI.pause = false;
                if (!m_itemUI.isOpen)
                {
                    // An open item window is left as it is. Otherwise the bar is shown again.
                    m_itemUI.Disp();
                }
            }

            // AI時の「対象選択」表示
            if (m_ai)
            {
                // Under AI the banner returns after a resume.
                setActiveSelectMessage(true);
            }

            SubPartyUI.ResumeEffect(this.partyNum);

            SingletonMonoBehaviour<SubPartyMng>.instance.ResumeBattle(this.partyNum, resumeBattleAnim);
        }
    }

    public bool IsPause()
    {
        // True between a pause call and the matching resume.
        return m_pause;
    }

    public void PauseMulti(bool itemUIpause)
    {
        if (!m_pause)
        {
            // Multiplayer pause is UI-only. The characters keep animating and the enemy UI, fade,
            // effects and 3D battle are left alone.
            m_pause = true;

            // スキルフレーム
            PauseStateSkillFrame();

            UpdateLightning();

            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].Pause(false);
                    }
                }
            }

            // The item bar is locked only when asked.
            if (itemUIpause)
            {
                if (m_itemUI != null)
                {
                    //ポーズ中は開けない
                    m_itemUI.pause = true;
                    if (!m_itemUI.isOpen && !m_requestSkill.IsValid())
                    {
                        m_itemUI.DispOff();
                    }
                }
            }

            // AI時の「対象選択」表示
            if (m_ai)
            {
                setActiveSelectMessage(false);
            }
        }
    }

    public void ResumeMulti()
    {
        if (m_pause)
        {
            // Reverses PauseMulti on the UI only, and shows the item bar again.
            m_pause = false;

            // スキルフレーム
            ResumeStateSkillFrame();

            UpdateLightning();

            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].Resume();
                    }
                }
            }

            if (m_itemUI != null)
            {
                m_itemUI.pause = false;
                if (!m_itemUI.isOpen)
                {
                    m_itemUI.Disp();
                }
            }

            // AI時の「対象選択」表示
            if (m_ai)
            {
                setActiveSelectMessage(true);
            }
        }
    }

    public void EnableAI()
    {
        // Turns every character's AI mode on, greys the frames and shows the banner.
        m_ai = true;

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                m_charas[i].SetAIMode(true);
            }
        }

        // スキルフレームをグレーに変更
        UpdateSkillFrameSprite(false);

        // 「対象選択」表示
        setActiveSelectMessage(true);
    }

    public void DisableAI()
    {
        // Clears AI mode on every character and restores the frames from the last touch state.
        m_ai = false;

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                m_charas[i].SetAIMode(false);
            }
        }

        // 元の状態に戻す
        UpdateSkillFrameSpriteToGlobalTouchState();

        // 非表示に変更
        setActiveSelectMessage(false);
    }

    public bool IsAI()
    {
        // Current AI flag.
        return m_ai;
    }

    public void SetResultMode()
    {
        // Set first so that later touch and charge requests are forced off and SlideInProgressBar
        // is blocked.
        m_result = true;

        // Ends any pending target selection. A paused skill selection resumes here.
        OnCancelSelectChara(null);

        if (m_itemUI != null)
        {
            m_itemUI.DispOff();
        }

        if (m_switchUI != null)
        {
            if (Earth.Battle.Multi.Enable)
            {
                // In multiplayer the switch is told to ignore multiplayer button visibility
                // changes before it is hidden.
                m_switchUI.ignoreVisibleChangeMultiButtonUI = true;
            }
            m_switchUI.DispOff();
        }

        // スキルフレーム
        if (m_objSkillFrame != null
            && m_objSkillFrame.transform != null
            && m_objSkillFrame.gameObject.activeSelf)
        {
            // The frame closes only if it is active, and OnSkillFrameAnimEnd then hides it.
            uiUtil.PlayAnim(m_objSkillFrame.transform, "close");
        }

        UpdateLightning();

        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    m_charas[i].SetResultMode();
                }
            }
        }

        Earth.BattleUI.Chara.DispOff(partyNum);
        Earth.BattleUI.Chara.ClearChangeStatusAll(partyNum);
        // Locks the cook info window and slides out the progress bar, drop and cook info.
        Earth.BattleUI.CookInfoWindow.Lock = true;

        SlideOutProgressBar();
    }

    public void LateUpdate()
    {
        // Advances the character fades and the window fade every frame.
        if (m_charas != null)
        {
            for (int i = 0; i < CharaMax; ++i)
            {
                if (m_charas[i] != null)
                {
                    m_charas[i].UpdateFade();
                }
            }
        }
        if (m_fadeUI != null)
        {
            m_fadeUI.UpdateFade();
        }
    }

    private void UpdateChargedSkillButtonAnim(euiBattleSkillButton skillButton)
    {
        // A button that is not playing its charged animation starts it. One already playing
        // returns to idle.
        if (!skillButton.playingCharged)
        {
            skillButton.PlayChargeAnim();

            // When the charge animation did not start, the character is not notified.
            if (!skillButton.playingCharged) return;

            var selfSubChara = this.GetChara(skillButton.partyOrder);
            if (null == selfSubChara) return;

            var centerSkillButton = selfSubChara.GetCenterSkillButton();

            // Only the button at the character's centre tells the character that a skill has
            // charged.
            if (centerSkillButton != skillButton) return;

            selfSubChara.OnChargeSkill(skillButton);
        } else
        {
            skillButton.PlayIdleAnim(false);
        }
    }

    public void UpdateVisible()
    {
        // Shows the window with its open animation, then the drop, message, characters, fade,
        // switch, item bar, effects and skill frame.
        if (m_visible)
        {
            SetActive(true);

            if (m_objWindow != null && m_objWindow.transform != null)
            {
                uiUtil.PlayAnim(m_objWindow.transform, "open");
            }

            if (m_progressBar != null)
            {
                // The progress bar is shown only in CUSTOM_BATTLE missions.
                if (SingletonMonoBehaviour<nguiMng>.instance.missionEntity != null && SingletonMonoBehaviour<nguiMng>.instance.missionEntity.type == eMISSION_TYPE.CUSTOM_BATTLE)
                {
                    m_progressBar.Disp();
                }
            }

            // UI
            if (m_dropUI != null)
            {
                m_dropUI.Disp();
            }

            if (m_messageUI != null)
            {
                m_messageUI.Disp();
            }

            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].Disp();
                    }
                }
            }

            if (m_fadeUI != null)
            {
                m_fadeUI.Disp();
            }

            if (m_switchUI != null)
            {
                // The switch and item scenes get the default render queue before they are shown.
                SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault(m_switchUI);
                m_switchUI.Disp();
            }

            if (m_itemUI != null)
            {
                SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault(m_itemUI);
                m_itemUI.Disp();
            }

            if (m_effectUI != null)
            {
                m_effectUI.Disp();
            }

            // スキルフレーム
            if (m_objSkillFrame != null
                && m_objSkillFrame.transform != null)
            {
                uiUtil.PlayAnim(m_objSkillFrame.transform, "open");
            }

            UpdateLightning();
        }
        else
        {
            if (m_objWindow != null
                && m_objWindow.transform != null
                && uiUtil.IsActive(m_objWindow))
            {
                // Only when the window is actually active: the runner is stopped and the close
                // animation started. The end of that animation ends the scene through OnAnimEvent.
                this.coroutineRunner.DoFinalize();
                this.coroutineRunner = null;

                uiUtil.PlayAnim(m_objWindow.transform, "close");
            }

            if (m_progressBar != null)
            {
                m_progressBar.DispOff();
            }

            // UI
            if (m_dropUI != null)
            {
                m_dropUI.DispOff();
            }

            if (m_messageUI != null)
            {
                m_messageUI.DispOff();
            }

            if (m_charas != null)
            {
                for (int i = 0; i < CharaMax; ++i)
                {
                    if (m_charas[i] != null)
                    {
                        m_charas[i].DispOff();
                    }
                }
            }

            if (m_fadeUI != null)
            {
                m_fadeUI.DispOff();
            }

            if (m_switchUI != null)
            {
                m_switchUI.DispOff();
            }

            if (m_itemUI != null)
            {
                m_itemUI.DispOff();
            }

            if (m_effectUI != null)
            {
                m_effectUI.DispOff();
            }

            // スキルフレーム
            if (m_objSkillFrame != null 
             && m_objSkillFrame.transform != null 
             && m_objSkillFrame.gameObject.activeSelf)
            {
                // The skill frame closes only when it is active, as in result mode.
                uiUtil.PlayAnim(m_objSkillFrame.transform, "close");
            }

            UpdateLightning();
        }
    }
	
	public void UpdateLightning()
    {
    }

    public int lightningCount
    {
        get { return m_lightningCount; }
        set 
        {
            // Refreshes only when the count actually changes.
            if (m_lightningCount != value)
            {
                m_lightningCount = value;

                UpdateLightning();
            }
        }
    }

    // アニメーションが終了したタイミングに呼び出されるコールバック関数
    private void OnAnimEvent(GameObject obj, string param)
    {
        // Any object whose close animation ends is deactivated. The main window's close also ends
        // the scene.
        if (param == "close")
        {
            uiUtil.SetActive(obj, false);

            // 終了時に非表示にする
            if (m_objWindow != null && obj == m_objWindow.gameObject)
            {
                SetActive(false);
            }
        }
    }

    public Transform[] DebugCreateTargets(int count)
    {
        return new Transform[] { };
    }
}
