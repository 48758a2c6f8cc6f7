/*
 * Runs a queued conversation window. Callers add command and parameter pairs through Request, and
 * one coroutine, UpdateWindow, takes them off the queue one at a time. For each it walks a
 * numbered state machine: load sprites, close the outgoing pieces, apply text, portraits, icon and
 * background, play the open animations, then wait for typing or a button. The window, two portrait
 * panels, icon panel, yes/no choice, book and book character are separate prefabs placed under one
 * scaled offset transform, so MoveTo and StartMove move them together, while the close button sits
 * on the layout's own transform at the screen's top-right. Each object's animation is tracked by a
 * flag that its callback clears, and IsPlayingAnim gates most steps on all of them. Init builds
 * only the objects whose handles exist, so Load comes first; Unload stops both coroutines, clears
 * the queue and releases every prefab and sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loading, visibility, sprite loading, m_visible, m_scene, m_transform, Disp, DispOff and IsDisp
/// come from the euiLayout base and are used here without being declared.
/// </summary>
public class euiMsgWindow : euiLayout
{
    /// <summary>
    /// Kind of image shown in the icon panel. It selects the icon size, the glow and the open clip,
    /// and Null means no icon or an ambiguous parameter (see GetIconType).
    /// </summary>
    private enum eIconType
    {
        Null,
        Item,
        Monster,
        Other,
    }

    private const string AnonymousNameID = "CHA0000";

    /// <summary>
    /// Unscaled distances from the screen edges that MoveTo uses for edge-anchored positions; each
    /// is added to the caller's margin and multiplied by uiUtil.screenScale.
    /// </summary>
    private const float WinOffsetLeft = 263f;
    private const float WinOffsetRight = 263f;
    private const float WinOffsetTop = 293f;
    private const float WinOffsetBottom = 108f;
    /// <summary>
    /// Duration of every window move, handed to eui.Move.Param.timeMax in Init.
    /// </summary>
    private const float MoveTimeMax = 0.5f;
    private const int ShadowWinSize = 48;

    /// <summary>
    /// Icon panel x positions chosen in ApplyParam: centred when portraits occupy both sides or
    /// neither, otherwise shifted toward the free side.
    /// </summary>
    private const float IconX_Center = 0f;
    private const float IconX_R = 50f;
    private const float IconX_L = -50f;
    /// <summary>
    /// Icon and glow sizes per icon type, applied by SetIconSize; icons of type Other keep the
    /// sprite's original size and hide the glow.
    /// </summary>
    private const int IconSizeItem = 96;
    private const int IconSizeMonster = 192;
    private const int IconSizeItemGlow = 64;
    private const int IconSizeMonsterGlow = 96;

    /// <summary>
    /// Added to the background size, in frame-local units, when sizing the frame sprite; for a
    /// 400-wide background at scale 1 the frame becomes round(433.44) = 433 wide.
    /// </summary>
    private const float FramePadding = 33.44f;

    /// <summary>
    /// OK button y position: Y1 when the message text is shown, Y2 when the message is hidden.
    /// </summary>
    private const float BtnOK_Y1 = -102f;
    private const float BtnOK_Y2 = 0f;

    /// <summary>
    /// Prefab of the book character, and the name ID that CheckBookCharaNext moves off the side
    /// portraits onto the book; BookCharaBupImage is that ID followed by "_book" and is tried as a
    /// replacement inside the bust name.
    /// </summary>
    private const string PrefabBookChara = "Chara_UI_Center";
    private const string BookCharaNameID = "CHA0029";
    private const string BookCharaBupImage = BookCharaNameID + "_book";

    /// <summary>
    /// Portrait tints: full white for a speaking character, 0x60 grey for the others and for a
    /// silent book.
    /// </summary>
    private static readonly Color ColorWhite = (Color32)new Color32(0xFF, 0xFF, 0xFF, 0xFF);
    private static readonly Color ColorDark = (Color32)new Color32(0x60, 0x60, 0x60, 0xFF);

    /// <summary>
    /// Offsets added to m_depthFrame by SetDepth, where higher draws above lower. A speaking
    /// portrait (40) sits above every dark layer (10–30) but below the book (50), the speaking book
    /// character (60), the window (80), nameplates (90), the close button (100) and the choice
    /// panel (110).
    /// </summary>
    private const int DepthChoice = 110;
    private const int DepthBtnClose = 100;
    private const int DepthNamePlate = 90;
    private const int DepthWindow = 80;
    private const int DepthBookChara = 60;
    private const int DepthBook = 50;
    private const int DepthChara = 40;
    private const int DepthBookCharaDark = 30;
    private const int DepthBookDark = 20;
    private const int DepthCharaDark = 10;
    private const int DepthIcon = 1;

    /// <summary>
    /// Child paths looked up under each prefab's "Offset" child; several book paths have the same
    /// text as the icon and portrait paths, so the book prefabs are searched with the same layout.
    /// </summary>
    private const string PathWindow = "Message_Win";
    private const string PathMsgLabel = "Message_Win/Mes Label";
    private const string PathMsgWin = "Message_Win/Window";
    private const string PathPageArrow = "Message_Win/Page_Arrow";
    private const string PathChara = "Offset_Alpha";
    private const string PathCharaImage = "Offset_Alpha/Chara_Img";
    private const string PathCharaName = "NamePlate/Name Label";
    private const string PathCharaPlate = "NamePlate";
    private const string PathBGOffset = "Bg_Info_Offset";
    private const string NameBG = "Bg_Img";
    private const string NameBG2 = "Bg_Img2";
    private const string NameBG3 = "Bg_Img3";
    private const string NameBGFrame = "Frame";
    private const string PathShadow = "Bg_Info_Offset/Back";
    private const string PathShadowU = "Under_Back";
    private const string PathIconImage = "Item_Icon";
    private const string PathIconGlow = "Item_Icon/Glow_Add";
    private const string PathBook = "Item_Icon";
    private const string PathBookGlow1 = "Item_Icon/Glow_Add";
    private const string PathBookGlow2 = "Item_Icon/Glow_Add2";
    private const string PathBookCharaImage = "Offset_Alpha/Chara_Img";
    private const string PathBookCharaName = "NamePlate/Name Label";
    private const string PathBookCharaPlate = "NamePlate";
    private const string PathBookCharaGlow = "Offset_Alpha/Glow_Add";
    private const string PathBookCharaGlow2 = "Offset_Alpha/Glow_Add2";
    private const string PathBookCharaGlow3 = "Offset_Alpha/Hikari";

    /// <summary>
    /// Prefab handles created by Load and LoadBook and instantiated lazily in Init and InitBook;
    /// each loaded, error and priority check skips a null handle.
    /// </summary>
    private nguiObject		m_objWindow;
    private nguiObject		m_objCharaL;
    private nguiObject		m_objCharaR;
    private nguiObject		m_objBtnClose;
    private nguiObject		m_objIcon;
    private nguiObject		m_objChoice;
    private nguiObject		m_objBook;
    private nguiObject		m_objBookChara;

    /// <summary>
    /// Scaled parent created in Init for the window, portraits, icon, choice and book; OnMoveUpdate
    /// writes the move position into it, so all of them travel together.
    /// </summary>
    private Transform		m_offset;
    private EarthUILabel	m_labelMsg;
    private Transform		m_transBG;
    private EarthUISprite	m_sprBG;
    private EarthUISprite	m_sprBG2;
    private EarthUISprite	m_sprBG3;
    private EarthUISprite	m_sprBGFrame;
    /// <summary>
    /// Background height and local position captured once in Init, before any resize; SetBG
    /// measures every resize against them so the background's lower edge stays in place.
    /// </summary>
    private float			m_bgHeightDefault;
    private Vector3			m_bgPosDefault;

    private EarthUISprite	m_sprIcon;
    private EarthUISprite	m_sprIconGlow;

    private euiButton		m_btnOK;
    private euiButton		m_btnClose;
    private euiButton		m_btnYes;
    private euiButton		m_btnNo;

    /// <summary>
    /// Parallel queues in which entry i of m_commands pairs with entry i of m_params;
    /// RemoveRequestAt takes an entry only while both lists have the same count.
    /// </summary>
    private List<euiMsgCommand> m_commands;
    private List<euiMsgParam> m_params;
    /// <summary>
    /// m_paramNow describes what is on screen, and m_paramNext is the dequeued request being
    /// prepared; UpdateWindow swaps it into m_paramNow right after ApplyParam.
    /// </summary>
    private euiMsgParam 	m_paramNow;
    private euiMsgParam 	m_paramNext;
    /// <summary>
    /// Handle of the running UpdateWindow coroutine; it is non-null exactly while requests are
    /// being processed (IsPlayWindow).
    /// </summary>
    private IEnumerator		m_update;

    /// <summary>
    /// Each flag is true while a callback-tracked clip plays on its object and is cleared by that
    /// object's OnAnimEvent handler; IsPlayingAnim ORs all of them.
    /// </summary>
    private bool			m_playAnim;
    private bool			m_playAnimCharaL;
    private bool			m_playAnimCharaR;
    private bool			m_playAnimBtnClose;
    private bool			m_playAnimIcon;
    private bool			m_playAnimChoice;
    private bool			m_playAnimBook;
    private bool			m_playAnimBookChara;
    /// <summary>
    /// True while UpdateWindow waits for the OK or yes/no button; the touch handlers and
    /// SetBtnVisibleOK(false) clear it.
    /// </summary>
    private bool			m_waitBtn;

    /// <summary>
    /// Move state shared with eui.Move.Update: posNext is the target set by MoveTo, and posNow is
    /// the current value that OnMoveUpdate copies into m_offset.
    /// </summary>
    private eui.Move.Param	m_moveParam;
    private IEnumerator		m_moveUpdate;

    /// <summary>
    /// Book state uses the euiMsgParam constants DispOff, Close, Open and Shake. m_bookGlow keeps
    /// the book on screen through DispOffBook, m_bookHide blocks book animations, and
    /// m_bookCharaHide records that HideBookChara did the hiding.
    /// </summary>
    private bool			m_bookGlow;
    private bool			m_bookHide;
    private byte			m_bookState = euiMsgParam.BookDispOff;
    /// <summary>
    /// Book character label and bust sprites for the shown and the pending parameter; they follow
    /// m_paramNow and m_paramNext and are loaded and unloaded with them.
    /// </summary>
    private string			m_bookNameId;
    private string			m_bookBupNow;
    private string			m_bookBupNext;
    private bool			m_bookTalk;
    private bool			m_bookCharaHide;

    /// <summary>
    /// m_fadeRQ holds the render queue taken from a black fade that was already up when FadeOut
    /// ran, or -1 when there was none.
    /// </summary>
    private bool			m_fadeOut;
    private int				m_fadeRQ = -1;

    /// <summary>
    /// Set by OnTouchClose when the close button ends the conversation; no code in this class
    /// clears it.
    /// </summary>
    public bool				isSkip;

    /// <summary>
    /// Depth of the background frame, the base that SetDepth adds every depth constant to.
    /// </summary>
    private int				m_depthFrame;

    public override int loadPriority
    {
        // Returns DepthCharaDark, which is 10.
        get { return euiMsgWindow.DepthCharaDark; }
    }

    /// <summary>
    /// Set once Init has run; CanUpdateWindow and IsValidObj refuse to go on before that.
    /// </summary>
    public bool isInit
    {
        get;
        private set;
    }

    /// <summary>
    /// Answer of the last yes/no choice: true after OnTouchYes, false after OnTouchNo.
    /// </summary>
    public bool resultYesNo
    {
        get;
        private set;
    }

    //==================================================================
    //
    //	Load
    //
    //==================================================================
    public static string[] GetLoadList()
    {
        // Prefab names loaded by Load and LoadBook. "Chara_UI_R" is listed once, but Load
        // instantiates it twice, once for each side.
        return
        new string[]
        {
            "Message_UI2",
            "Skip_Button",
            "Chara_UI_R",
            "Message_Icon_Info",
            "Choice_UI",
            "Message_Book_Info",
            PrefabBookChara,
        };
    }

    /// <summary>
    /// Starts loading each prefab not yet requested; repeated calls keep the existing handles. Both
    /// portrait handles load the same right-side prefab, which Init mirrors for the left. Poll
    /// isLoaded for completion.
    /// </summary>
    public void Load()
    {
        if (m_objWindow == null)
        {
            m_objWindow = base.LoadObject("Message_UI2");
        }

        if (m_objBtnClose == null)
        {
            m_objBtnClose = base.LoadObject("Skip_Button");
        }

        if (m_objCharaL == null)
        {
            m_objCharaL = base.LoadObject("Chara_UI_R");
        }

        if (m_objCharaR == null)
        {
            m_objCharaR = base.LoadObject("Chara_UI_R");
        }

        if (m_objIcon == null)
        {
            m_objIcon = base.LoadObject("Message_Icon_Info");
        }

        if (m_objChoice == null)
        {
            m_objChoice = base.LoadObject("Choice_UI");
        }

        LoadBook();
    }

    /// <summary>
    /// Stops movement and the command coroutine before their objects go away, then unloads the
    /// prefabs, the book and the sprites of the shown and pending params. StopMove also snaps the
    /// offset to its target and runs UpdateVisible on the way out.
    /// </summary>
    public override void Unload()
    {
        StopMove();
        StopUpdateWindow();
        ClearRequest();

        if (m_objWindow != null)
        {
            m_objWindow.Unload();
            m_objWindow = null;
        }

        if (m_objBtnClose != null)
        {
            m_objBtnClose.Unload();
            m_objBtnClose = null;
        }

        if (m_objCharaL != null)
        {
            m_objCharaL.Unload();
            m_objCharaL = null;
        }

        if (m_objCharaR != null)
        {
            m_objCharaR.Unload();
            m_objCharaR = null;
        }

        if (m_objIcon != null)
        {
            m_objIcon.Unload();
            m_objIcon = null;
        }

        if (m_objChoice != null)
        {
            m_objChoice.Unload();
            m_objChoice = null;
        }

        UnloadBook();
        UnloadParam();

        base.Unload();
    }

    public override bool isLoaded
    {
        // True only when every non-null handle has finished loading; a handle that was never
        // created counts as loaded, so Load must be called before this is meaningful.
        get
        {
            if (m_objWindow != null && m_objWindow.isLoaded == false)
            {
                return false;
            }

            if (m_objBtnClose != null && m_objBtnClose.isLoaded == false)
            {
                return false;
            }

            if (m_objCharaL != null && m_objCharaL.isLoaded == false)
            {
                return false;
            }

            if (m_objCharaR != null && m_objCharaR.isLoaded == false)
            {
                return false;
            }

            if (m_objIcon != null && m_objIcon.isLoaded == false)
            {
                return false;
            }

            if (m_objChoice != null && m_objChoice.isLoaded == false)
            {
                return false;
            }

            if (m_objBook != null && m_objBook.isLoaded == false)
            {
                return false;
            }

            if (m_objBookChara != null && m_objBookChara.isLoaded == false)
            {
                return false;
            }

            return true;
        }
    }

    public override bool isError
    {
        // True if any non-null handle reports a load error.
        get
        {
            if (m_objWindow != null && m_objWindow.isError)
            {
                return true;
            }

            if (m_objBtnClose != null && m_objBtnClose.isError)
            {
                return true;
            }

            if (m_objCharaL != null && m_objCharaL.isError)
            {
                return true;
            }

            if (m_objCharaR != null && m_objCharaR.isError)
            {
                return true;
            }

            if (m_objIcon != null && m_objIcon.isError)
            {
                return true;
            }

            if (m_objChoice != null && m_objChoice.isError)
            {
                return true;
            }

            if (m_objBook != null && m_objBook.isError)
            {
                return true;
            }

            if (m_objBookChara != null && m_objBookChara.isError)
            {
                return true;
            }

            return false;
        }
    }

    public override void ChangeLoadPriority(int pri)
    {
        // Passes the priority to every handle, including the book ones; uiUtil.ChangeLoadPriority
        // is handed null for handles that were not created.
        uiUtil.ChangeLoadPriority(m_objWindow, pri);
        uiUtil.ChangeLoadPriority(m_objBtnClose, pri);
        uiUtil.ChangeLoadPriority(m_objCharaL, pri);
        uiUtil.ChangeLoadPriority(m_objCharaR, pri);
        uiUtil.ChangeLoadPriority(m_objIcon, pri);
        uiUtil.ChangeLoadPriority(m_objChoice, pri);
        uiUtil.ChangeLoadPriority(m_objBook, pri);
        uiUtil.ChangeLoadPriority(m_objBookChara, pri);
    }

    private void OnStartWindow()
    {
        // Runs when the coroutine starts and sets the button manager's callbackEnabled to false.
        euiButtonMng.instance.callbackEnabled = false;
    }

    /// <summary>
    /// Called after the window's close or idle_out clip finishes; it has no body.
    /// </summary>
    private void OnEndWindow()
    {
    }

    //==================================================================
    //
    //	Init
    //
    //==================================================================
    public void Init()
    {
        // Builds everything once: the scaled offset, then each prefab instance with its buttons,
        // clips and callbacks, each left inactive. Every block also checks gameObject == null so
        // an existing instance is not created twice. isInit becomes true even when the window
        // handle is null, so Load must come first.
        if (isInit == false)
        {
            if (m_objWindow != null)
            {
                // Every instance shares this scale; screen-space values are multiplied by it in
                // MoveTo and divided by it in FitShadow.
                Vector3 vScale = Vector3.one * uiUtil.screenScale;

                if (m_offset == null)
                {
                    // The offset is the one transform that MoveTo and OnMoveUpdate move, so
                    // anything placed under it follows the window.
                    m_offset = nguiMng.instance.CreateGameObject("OffsetByScript", -1).transform;
                    uiUtil.SetParent(m_offset, transform);
                    m_offset.localScale = vScale;
                }

                if (m_objWindow.gameObject == null)
                {
                    m_objWindow.Instantiate(m_offset);

                    Transform trans = m_objWindow.transform.FindChild("Offset");

                    if (trans != null)
                    {
                        // The message label sits under Offset/Message_Win; it is set to the
                        // SYS_NULL text and, further down, typing is switched off, so nothing
                        // types before the first request.
                        m_labelMsg = uiUtil.FindComponent<EarthUILabel>(trans, PathMsgLabel);

                        if (m_labelMsg != null)
                        {
                            uiUtil.SetLabelMsg(m_labelMsg, "SYS_NULL");
                        }

						Transform btn;
						Transform img;
						Transform archway;

						btn = trans.FindChild("Message_Win/Btn");

						if (btn != null)
						{
							// Releases on the OK button go to OnTouchOK, which ends typing and
							// releases m_waitBtn.
							euiButton.AddTouchEvent(btn, EarthUIButton.Trigger.OnRelease, OnTouchOK);
							m_btnOK = euiButton.Set(btn, euiButton.eType.Yellow, true);

							//子の判定も作る
							img = btn.FindChild("Btn_EternalOk");
							Transform pos = trans.FindChild("Message_Win/Btn");
							// When the button has a Btn_EternalOk image with an NGUI_Arch hit
							// area, that hit area gets the same handler, becomes m_btnOK, and is
							// moved to the button's world position.
							if( img != null ){										//画像チェック

								archway = img.FindChild("NGUI_Arch");

								if( archway != null ){									//当たり判定チェック
									//当たり判定クリックイベント追加
									euiButton.AddTouchEvent(archway, EarthUIButton.Trigger.OnRelease, OnTouchOK);
									m_btnOK = euiButton.Set(archway, euiButton.eType.Blue, true);
									//座標情報をコピー
									archway.position = pos.transform.position;
								}
							}

							// Hidden until a param with btnMsgId asks for it; this call also sets
							// m_waitBtn false.
							SetBtnVisibleOK(false);

							// The OK collider is set to twice the screen in each direction,
							// converted into the button's parent scale, so a touch anywhere on
							// screen counts as OK; FitBtnCollider later moves its centre.
							BoxCollider boxCollider = m_btnOK.boxCollider;

							if (boxCollider != null)
							{
								Vector3 vSize = new Vector3(uiUtil.screenWidth * 2f, uiUtil.screenHeight * 2f);
								uiUtil.DivisionByParentScale(ref vSize, btn);
								boxCollider.size = vSize;
							}
						}

                        m_transBG = trans.FindChild(PathBGOffset);

                        if (m_transBG != null)
                        {
                            m_sprBG = uiUtil.FindComponent<EarthUISprite>(m_transBG, NameBG);
                            m_sprBGFrame = uiUtil.FindComponent<EarthUISprite>(m_transBG, NameBGFrame);
                        }

                        // Depth setup and the extra background layers need the base background
                        // sprite, and its default height and position are stored only after
                        // CreateBG has run.
                        if (m_sprBG != null)
                        {
                            // Runs before CreateBG but reads only m_sprBG's depth, so the frame
                            // lands at BG + 3, above the BG2 (+1) and BG3 (+2) layers that
                            // CreateBG adds.
                            InitWindowDepth(trans);

                            CreateBG();

                            m_bgHeightDefault = m_sprBG.height;
                            m_bgPosDefault = m_sprBG.transform.localPosition;
                        }

                        InitShadow(trans);

                        // The page arrow is switched off, and no code in this class switches it
                        // on.
                        uiUtil.SetActive(trans, PathPageArrow, false);

                        // Registers the four window clips and OnAnimEvent, which clears m_playAnim
                        // and deactivates the window after close or idle_out.
                        uiUtil.InitAnim(m_objWindow.transform, new string[] { "idle_out", "open", "close", "idle" });
                        uiUtil.RegisterAnimCallBack(m_objWindow.transform, OnAnimEvent);

                        if (m_labelMsg != null)
                        {
                            m_labelMsg.isTyping = false;
                        }
                    }

                    uiUtil.SetActive(m_objWindow, false);
                }

                // Both sides come from the same prefab. The left one is turned 180° about Y to
                // mirror it, and its name label is turned another 180° so the two rotations cancel
                // and the text reads normally.
                InitChara(m_objCharaR, vScale, OnAnimEventCharaR);
                InitChara(m_objCharaL, vScale, OnAnimEventCharaL);

                if (m_objCharaL != null && m_objCharaL.transform != null)
                {
                    m_objCharaL.gameObject.name = "Chara_UI_L";

                    Vector3 vEuler = new Vector3(0f, 180f, 0f);
                    m_objCharaL.transform.localEulerAngles = vEuler;

                    Transform trans = m_objCharaL.transform.FindChild("Offset");

                    if (trans != null)
                    {
                        Transform transName = trans.FindChild(euiMsgWindow.PathCharaName);

                        if (transName != null)
                        {
                            transName.localEulerAngles = vEuler;
                        }
                    }
                }

                // The close button is parented to m_transform, not the moving offset, and placed
                // at the screen's top-right point, so window moves do not carry it.
                if (m_objBtnClose != null && m_objBtnClose.gameObject == null)
                {
                    m_objBtnClose.Instantiate(m_transform);
                    m_objBtnClose.transform.localScale = vScale;
                    m_objBtnClose.transform.localPosition = uiUtil.GetScreenPos(uiUtil.Point.TopRight);

                    Transform trans = m_objBtnClose.transform.FindChild("Offset/Btn");

                    if (trans != null)
                    {
						euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnRelease, OnTouchClose);
						m_btnClose = euiButton.Set(trans, euiButton.eType.Green, true);
                        SetBtnVisibleClose(false);
                    }

                    // Same depth, clip and callback setup as the window; OnAnimEventBtnClose
                    // clears m_playAnimBtnClose.
                    SetDepth(m_objBtnClose, euiMsgWindow.DepthBtnClose);

                    uiUtil.InitAnim(m_objBtnClose.transform, new string[] { "idle_out", "open", "close", "idle" });
                    uiUtil.RegisterAnimCallBack(m_objBtnClose.transform, OnAnimEventBtnClose);

                    uiUtil.SetActive(m_objBtnClose, false);
                }

                // Icon panel: the sprite and glow are cached for ApplyParam and SetIconSize, and
                // items and monsters have separate open clips.
                if (m_objIcon != null && m_objIcon.gameObject == null)
                {
                    m_objIcon.Instantiate(m_offset);

                    Transform trans = m_objIcon.transform.FindChild("Offset");

                    if (trans != null)
                    {
                        m_sprIcon = uiUtil.FindComponent<EarthUISprite>(trans, euiMsgWindow.PathIconImage);
                        m_sprIconGlow = uiUtil.FindComponent<EarthUISprite>(trans, euiMsgWindow.PathIconGlow);
                    }

                    // DepthIcon is 1, so the icon draws just above the frame base and under the
                    // portraits and window.
                    SetDepth(m_objIcon, euiMsgWindow.DepthIcon);

                    uiUtil.InitAnim(m_objIcon.transform, new string[] { "idle_out", "open_item", "open_monster", "close" });
                    uiUtil.RegisterAnimCallBack(m_objIcon.transform, OnAnimEventIcon);

                    uiUtil.SetActive(m_objIcon, false);
                }

                // Btn1 answers yes and Btn2 answers no; each handler stores resultYesNo and then
                // clears m_waitBtn.
                if (m_objChoice != null && m_objChoice.gameObject == null)
                {
                    m_objChoice.Instantiate(m_offset);

                    Transform trans = m_objChoice.transform.FindChild("Offset/Btn1");

                    if (trans != null)
                    {
                        euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnRelease, OnTouchYes);
                        m_btnYes = euiButton.Set(trans, euiButton.eType.Yellow, true);
					}

                    trans = m_objChoice.transform.FindChild("Offset/Btn2");

                    if (trans != null)
                    {
                        euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnRelease, OnTouchNo);
                        m_btnNo = euiButton.Set(trans, euiButton.eType.Blue, true);
                    }

                    SetDepth(m_objChoice, euiMsgWindow.DepthChoice);

                    uiUtil.InitAnim(m_objChoice.transform, new string[] { "idle_out", "open", "close", "idle" });
                    uiUtil.RegisterAnimCallBack(m_objChoice.transform, OnAnimEventChoice);

                    uiUtil.SetActive(m_objChoice, false);
                }

                // Builds the book objects now if they are loaded; InitParam and the BookDisp
                // command call this again later.
                InitBook();
            }

            // Move parameters start at the origin with no distance to cover; onUpdate and onEnd
            // write the position into m_offset.
            if (m_moveParam == null)
            {
                m_moveParam = new eui.Move.Param();

                m_moveParam.posNow = new Vector3(0f, 0f);
                m_moveParam.posNext = m_moveParam.posNow;
                m_moveParam.time = 0f;
                m_moveParam.timeMax = MoveTimeMax;
                m_moveParam.onUpdate = OnMoveUpdate;
                m_moveParam.onEnd = OnMoveEnd;
            }

            // Applies the current m_visible before initialisation is marked done.
            UpdateVisible();

            isInit = true;
        }
    }

    /// <summary>
    /// Sets the base depth: the frame goes three above the background sprite, and the message
    /// window container is raised to at least frame + 80. Example: a background at depth 5 gives a
    /// frame at 8 and a window at least 88.
    /// </summary>
    private void InitWindowDepth(Transform offset)
    {
        m_depthFrame = (m_sprBG != null) ? m_sprBG.depth + 3 : euiMsgWindow.DepthCharaDark;

        if (m_sprBGFrame != null)
        {
            m_sprBGFrame.depth = m_depthFrame;
        }

        if (offset != null)
        {
            SetDepth(offset.FindChild(euiMsgWindow.PathWindow), euiMsgWindow.DepthWindow);
        }
    }

    /// <summary>
    /// Raises every depth under trans to at least m_depthFrame + depth through uiUtil.SetDepthMin;
    /// a null transform is ignored, so a missing child does not throw.
    /// </summary>
    private void SetDepth(Transform trans, int depth)
    {
        if (trans != null)
        {
            uiUtil.SetDepthMin(trans, m_depthFrame + depth);
        }
    }

    private void SetDepth(nguiObject obj, int depth)
    {
        if (obj != null && obj.transform != null)
        {
            SetDepth(obj.transform, depth);
        }
    }

    /// <summary>
    /// Puts a portrait's image container at the given depth and its nameplate at DepthNamePlate, so
    /// the nameplate stays above the window whichever portrait is speaking.
    /// </summary>
    private void SetDepthChara(nguiObject obj, int depth)
    {
        if (obj != null && obj.transform != null)
        {
            Transform offset = obj.transform.FindChild("Offset");

            if (offset != null)
            {
                SetDepth(offset.FindChild(euiMsgWindow.PathChara), depth);
                SetDepth(offset.FindChild(euiMsgWindow.PathCharaPlate), euiMsgWindow.DepthNamePlate);
            }
        }
    }

    private void CreateBG()
    {
        // Adds the two extra background layers once: BG2 as a child of BG and BG3 as a child of
        // BG2. If BG2 cannot be created, BG3 is not attempted, and SetBG then skips all background
        // work because it needs all three.
        if (m_sprBG != null && m_sprBG2 == null && m_sprBG3 == null)
        {
			m_sprBG2 = CreateBG(euiMsgWindow.NameBG2, m_sprBG);

			if ( m_sprBG2 != null)
			{
				m_sprBG3 = CreateBG(euiMsgWindow.NameBG3, m_sprBG2);
			}
        }
    }

    /// <summary>
    /// Creates a sprite child named objName under parentUI, one depth above it and the same size;
    /// returns null when there is no parent or creation fails.
    /// </summary>
    private static EarthUISprite CreateBG(string objName, EarthUISprite parentUI)
    {
        EarthUISprite ret = null;

        if (parentUI != null)
        {
			ret = uiUtil.CreateSpriteObject(objName, parentUI.gameObject, null);

            if (ret != null)
            {
                ret.depth = parentUI.depth + 1;
                ret.width = parentUI.width;
                ret.height = parentUI.height;
            }
        }

        return ret;
    }

    /// <summary>
    /// Gives the no-background shadow (Under_Back) the same depth as the background shadow (Back),
    /// so both sort the same way whichever one ApplyParam shows.
    /// </summary>
    private void InitShadow(Transform offset)
    {
        if (offset != null)
        {
            EarthUISprite sprShadow = uiUtil.FindComponent<EarthUISprite>(offset, euiMsgWindow.PathShadow);
            EarthUISprite sprShadowU = uiUtil.FindComponent<EarthUISprite>(offset, euiMsgWindow.PathShadowU);

            if (sprShadow != null && sprShadowU != null)
            {
                sprShadowU.depth = sprShadow.depth;
            }
        }
    }

    /// <summary>
    /// Dims the screen behind the window, once until FadeIn runs. If a black fade is already up,
    /// its render queue is saved in m_fadeRQ. The new fade uses the scene's render queue minus one,
    /// which sorts it just under this scene.
    /// </summary>
    public void FadeOut()
    {
        if (m_fadeOut == false)
        {
            m_fadeRQ = -1;

            if (nguiMng.instance.IsFadeBlack() == true)
            {
                nguiMng.instance.GetFadeRenderQueue(false, out m_fadeRQ);
            }

            nguiMng.instance.FadeTo(false, m_scene.renderQueue - 1, 0.75f, 0.375f);
            m_fadeOut = true;
        }
    }

    /// <summary>
    /// Undoes FadeOut. With a saved queue, it returns the fade to that queue at the same 0.75 level
    /// instead of removing it; otherwise it fades to 0 at the scene queue. Either way the saved
    /// queue resets to -1.
    /// </summary>
    public void FadeIn()
    {
        if (m_fadeOut == true)
        {
            if (0 <= m_fadeRQ)
            {
                nguiMng.instance.FadeTo(false, m_fadeRQ, 0.75f, 0.375f);
            }
            else
            {
                nguiMng.instance.FadeTo(false, m_scene.renderQueue - 1, 0f, 0.375f);
            }

            m_fadeRQ = -1;
            m_fadeOut = false;
        }
    }

    protected override void SetVisible(bool visible)
    {
        // Only a real change of m_visible runs UpdateVisible, so repeated calls replay no sounds
        // or close clips.
        if (m_visible != visible)
        {
            m_visible = visible;
            UpdateVisible();
        }
    }

    public void UpdateVisible()
    {
        // Showing: if the window instance is inactive, plays the open sound and the 'idle' clip
        // without a callback wait, whitelists the close button and lets the book character
        // reappear. Hiding: CloseAll. OnMoveEnd also calls this after every move.
        if (m_visible == true)
        {
            if (m_objWindow != null && m_objWindow.transform != null && m_objWindow.gameObject.activeSelf == false)
            {
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("KAIWA_OPEN");
                PlayWindowAnim("idle", false);
            }

            if (m_btnClose != null)
            {
                euiButtonMng.instance.AddValidButton(m_btnClose.gameObject);
            }

            HideBookChara(false);
        }
        else
        {
            CloseAll();
        }
    }

    /// <summary>
    /// Plays 'close' with callback waits on each active piece whose last clip is not already
    /// 'close', so IsPlayingAnim stays true until their callbacks deactivate them; the book and its
    /// character are hidden through HideBookChara.
    /// </summary>
    private void CloseAll()
    {
        string t = "close";
        bool isCB = true;

        CloseIfNeed(m_objWindow, ref m_playAnim, t, isCB);

        CloseIfNeed(m_objCharaR, ref m_playAnimCharaR, t, isCB);
        CloseIfNeed(m_objCharaL, ref m_playAnimCharaL, t, isCB);

        CloseIfNeed(m_objIcon, ref m_playAnimIcon, t, isCB);

        CloseIfNeed(m_objChoice, ref m_playAnimChoice, t, isCB);

        HideBookChara(true);
    }

    /// <summary>
    /// Same walk as CloseAll but with 'idle_out' and no callback wait, so PlayAnim fires each
    /// callback at once and every piece is deactivated immediately, leaving no flag set.
    /// </summary>
    private void IdleOutAll()
    {
        string t = "idle_out";
        bool isCB = false;

        CloseIfNeed(m_objWindow, ref m_playAnim, t, isCB);

        CloseIfNeed(m_objCharaR, ref m_playAnimCharaR, t, isCB);
        CloseIfNeed(m_objCharaL, ref m_playAnimCharaL, t, isCB);

        CloseIfNeed(m_objIcon, ref m_playAnimIcon, t, isCB);

        CloseIfNeed(m_objChoice, ref m_playAnimChoice, t, isCB);

        HideBookChara(true);
    }

    public override bool IsActive()
    {
        // Active exactly when the window instance is active.
        return uiUtil.IsActive(m_objWindow);
    }

    public bool IsActiveBook()
    {
        return uiUtil.IsActive(m_objBook);
    }

    private void PlayWindowAnim(string t, bool isCB)
    {
        // The window and the close button always get the same clip.
        PlayAnim(m_objWindow, ref m_playAnim, t, isCB);
        PlayAnim(m_objBtnClose, ref m_playAnimBtnClose, t, isCB);
    }

    private void PlayCharaAnimR(string t, bool isCB)
    {
        PlayAnim(m_objCharaR, ref m_playAnimCharaR, t, isCB);
    }

    private void PlayCharaAnimL(string t, bool isCB)
    {
        PlayAnim(m_objCharaL, ref m_playAnimCharaL, t, isCB);
    }

    private void PlayIconAnim(string t, bool isCB)
    {
        PlayAnim(m_objIcon, ref m_playAnimIcon, t, isCB);
    }

    private void PlayChoiceAnim(string t, bool isCB)
    {
        PlayAnim(m_objChoice, ref m_playAnimChoice, t, isCB);
    }

    /// <summary>
    /// Returns false and plays nothing while the book is hidden; callers use the result to decide
    /// whether to play the book sound.
    /// </summary>
    private bool PlayBookAnim(string t, bool isCB)
    {
        if (m_bookHide == false)
        {
            PlayAnim(m_objBook, ref m_playAnimBook, t, isCB);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Also refuses 'close' on an inactive book character, which lets CloseBook go on to close the
    /// book itself.
    /// </summary>
    private bool PlayBookCharaAnim(string t, bool isCB)
    {
        if (m_bookHide == false)
        {
            if (uiUtil.IsActive(m_objBookChara) || t != "close")
            {
                PlayAnim(m_objBookChara, ref m_playAnimBookChara, t, isCB);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Central clip call. animFlag is set to isCB: with true, the flag stays set until the object's
    /// animation callback clears it; with false, the callback is invoked at once, so the flag
    /// clears and any close or idle_out deactivation happens immediately. An empty clip name or a
    /// missing instance does nothing.
    /// </summary>
    private void PlayAnim(nguiObject obj, ref bool animFlag, string t, bool isCB)
    {
        if (string.IsNullOrEmpty(t) == false && obj != null && obj.transform != null)
        {
            animFlag = isCB;
            uiUtil.PlayAnim(obj.transform, t);

            if (isCB == false)
            {
                uiUtil.AnimCallBack(obj.transform, t);
            }
        }
    }

    /// <summary>
    /// Plays t only on an active instance, and only if it is not already that instance's last clip,
    /// so repeated close requests do not restart the clip.
    /// </summary>
    private void CloseIfNeed(nguiObject obj, ref bool animFlag, string t, bool isCB)
    {
        if (obj != null && obj.gameObject != null && obj.gameObject.activeSelf == true)
        {
            if (uiUtil.GetLastAnim(obj.transform) != t)
            {
                PlayAnim(obj, ref animFlag, t, isCB);
            }
        }
    }

    /// <summary>
    /// Counterpart for inactive instances; the book and book character are left alone while the
    /// book is hidden.
    /// </summary>
    private void OpenIfNeed(nguiObject obj, ref bool animFlag, string t, bool isCB)
    {
        if (obj != null && obj.gameObject != null && obj.gameObject.activeSelf == false)
        {
            if (obj == m_objBook && m_bookHide == true)
            {
                // なにもしない
            }
            else if (obj == m_objBookChara && m_bookHide == true)
            {
                // なにもしない
            }
            else
            {
                PlayAnim(obj, ref animFlag, t, isCB);
            }
        }
    }

    //==================================================================
    //
    //	アニメコールバック
    //
    //==================================================================
    private void OnAnimEvent(GameObject obj, string t)
    {
        // Any finished window clip clears m_playAnim. After close or idle_out the window is
        // deactivated, the button whitelist and valid scenes are cleared, and any fade from
        // FadeOut is undone.
        m_playAnim = false;

        if (t == "close" || t == "idle_out")
        {
            uiUtil.SetActive(m_objWindow, false);

            SetTouchEnabled(false);
            FadeIn();
            OnEndWindow();
        }
    }

    private void OnAnimEventCharaR(GameObject obj, string t)
    {
        m_playAnimCharaR = false;

        // StartsWith lets both 'close' and 'close2' deactivate the portrait.
        if (t.StartsWith("close") || t == "idle_out")
        {
            uiUtil.SetActive(m_objCharaR, false);
        }
    }

    private void OnAnimEventCharaL(GameObject obj, string t)
    {
        m_playAnimCharaL = false;

        // Same rule as the right portrait.
        if (t.StartsWith("close") || t == "idle_out")
        {
            uiUtil.SetActive(m_objCharaL, false);
        }
    }

    private void OnAnimEventBtnClose(GameObject obj, string t)
    {
        m_playAnimBtnClose = false;

        if (t == "close" || t == "idle_out")
        {
            uiUtil.SetActive(m_objBtnClose, false);
        }
    }

    private void OnAnimEventIcon(GameObject obj, string t)
    {
        m_playAnimIcon = false;

        if (t == "close" || t == "idle_out")
        {
            uiUtil.SetActive(m_objIcon, false);
        }
    }

    private void OnAnimEventChoice(GameObject obj, string t)
    {
        m_playAnimChoice = false;

        if (t == "close" || t == "idle_out")
        {
            uiUtil.SetActive(m_objChoice, false);
        }
    }

    private void OnAnimEventBook(GameObject obj, string t)
    {
        // After the book closes or idles out, its sprite is disabled and the instance deactivated.
        // When OpenBook's 'open2' finishes and a book character bust is set, the character's
        // 'open' clip starts, so the character follows the opened book.
        m_playAnimBook = false;

        if (t == "close" || t == "idle_out")
        {
            SetActiveBook(false);

            uiUtil.SetActive(m_objBook, false);
        }
        else if (t == "open2" && string.IsNullOrEmpty(m_bookBupNow) == false)
        {
            PlayBookCharaAnim("open", true);
        }
    }

    private void OnAnimEventBookChara(GameObject obj, string t)
    {
        // Once the book character has closed, CloseBook runs again; the character is now inactive,
        // so that second call closes the book with 'close2'. This is how CloseBook chains the
        // character and then the book.
        m_playAnimBookChara = false;

        if (t == "close" || t == "idle_out")
        {
            uiUtil.SetActive(m_objBookChara, false);
            CloseBook();
        }
    }

    public bool IsPlayingAnim()
    {
        // True while any callback-tracked clip is still running; UpdateWindow waits on this
        // between its phases.
        return (m_playAnim ||
                m_playAnimBtnClose ||
                m_playAnimCharaR ||
                m_playAnimCharaL ||
                m_playAnimIcon ||
                m_playAnimChoice ||
                m_playAnimBook ||
                m_playAnimBookChara);
    }

    //==================================================================
    //
    //	移動
    //
    //==================================================================
    private void OnMoveUpdate(int i)
    {
        // Copies the interpolated position into the offset; the index argument is not used.
        if (m_moveParam != null && m_offset != null)
        {
            m_offset.localPosition = m_moveParam.posNow;
        }
    }

    private void OnMoveEnd(int i)
    {
        // Applies the final position, clears the handle so IsMoving turns false and StartMove can
        // run again, then refreshes visibility.
        OnMoveUpdate(i);
        m_moveUpdate = null;
        UpdateVisible();
    }

    public void StartMove()
    {
        // Starts interpolating from posNow to posNext unless a move is already running; MoveTo
        // only sets the target, so this call is what actually moves the window.
        if (m_moveUpdate == null && m_moveParam != null)
        {
            m_moveUpdate = eui.Move.Update(m_moveParam);
            CoroutineMng.Start(m_moveUpdate);
        }
    }

    public void MoveNow()
    {
        // Makes posNow equal posNext before starting, so the move covers no distance and the
        // window jumps.
        if (m_moveParam != null)
        {
            m_moveParam.posNow = m_moveParam.posNext;
            StartMove();
        }
    }

    public void StopMove()
    {
        // Cancels a running move and snaps to the target; OnMoveEnd, and through it UpdateVisible,
        // runs even when nothing was moving.
        if (m_moveUpdate != null)
        {
            CoroutineMng.Stop(m_moveUpdate);
            m_moveUpdate = null;
        }

        if (m_moveParam != null)
        {
            m_moveParam.posNow = m_moveParam.posNext;
            OnMoveEnd(0);
        }
    }

    public bool IsMoving()
    {
        return (m_moveUpdate != null);
    }

    public void MoveTo(uiUtil.Point point, float marginX, float marginY)
    {
        // Sets the window target from a screen anchor: x from the left, centre or right column, y
        // from the top, middle or bottom row. Edge anchors add the fixed window offset and margin,
        // scaled by screenScale; centre anchors use the scaled margin alone. Init runs first so
        // m_moveParam exists.
        Init();

        if (m_moveParam != null)
        {
            switch (point)
            {
                case uiUtil.Point.TopLeft:
                case uiUtil.Point.Left:
                case uiUtil.Point.BottomLeft:
                    // Example: BottomLeft with zero margins, scale 1, screenLeft -640 and
                    // screenBottom -360 gives x = -640 + 263 = -377 and, below, y = -360 + 108 =
                    // -252.
                    m_moveParam.posNext.x = uiUtil.screenLeft + (euiMsgWindow.WinOffsetLeft + marginX) * uiUtil.screenScale;
                    break;

                case uiUtil.Point.Top:
                case uiUtil.Point.Center:
                case uiUtil.Point.Bottom:
                    m_moveParam.posNext.x = marginX * uiUtil.screenScale;
                    break;

                case uiUtil.Point.TopRight:
                case uiUtil.Point.Right:
                case uiUtil.Point.BottomRight:
                    m_moveParam.posNext.x = uiUtil.screenRight - (euiMsgWindow.WinOffsetRight + marginX) * uiUtil.screenScale;
                    break;

                default:
                    m_moveParam.posNext.x = 0f;
                    break;
            }

            switch (point)
            {
                case uiUtil.Point.TopLeft:
                case uiUtil.Point.Top:
                case uiUtil.Point.TopRight:
                    m_moveParam.posNext.y = uiUtil.screenTop - (euiMsgWindow.WinOffsetTop + marginY) * uiUtil.screenScale;
                    break;

                case uiUtil.Point.Left:
                case uiUtil.Point.Center:
                case uiUtil.Point.Right:
                    m_moveParam.posNext.y = marginY * uiUtil.screenScale;
                    break;

                case uiUtil.Point.BottomLeft:
                case uiUtil.Point.Bottom:
                case uiUtil.Point.BottomRight:
                    m_moveParam.posNext.y = uiUtil.screenBottom + (euiMsgWindow.WinOffsetBottom + marginY) * uiUtil.screenScale;
                    break;

                default:
                    m_moveParam.posNext.y = 0f;
                    break;
            }

            // Resets the interpolation clock so the next StartMove runs the full MoveTimeMax.
            m_moveParam.time = 0f;
        }
    }

    //==================================================================
    //
    //	コマンド
    //
    //==================================================================
    public void Request(euiMsgCommand command, euiMsgParam param)
    {
        // Close and IdleOut are dropped when nothing is queued and the window is not displayed,
        // since there is nothing to close. Every other request is appended with its parameter,
        // Init runs if needed, and the coroutine starts if it is not running; a running coroutine
        // picks the new entry up after its current one.
        if (IsRequest() == false && IsDisp() == false)
        {
            if (command == euiMsgCommand.Close ||
                command == euiMsgCommand.IdleOut)
            {
                return;
            }
        }

        if (m_commands == null)
        {
            m_commands = new List<euiMsgCommand>();
        }

        if (m_params == null)
        {
            m_params = new List<euiMsgParam>();
        }

        m_commands.Add(command);
        m_params.Add(param);

        Init();
        StartUpdateWindow();
    }

    public void ClearRequest()
    {
        // Empties both queues, calling Clear on every queued param, and drops the lists; Request
        // creates them again. The shown and pending params are left alone.
        if (m_commands != null)
        {
            m_commands.Clear();
            m_commands = null;
        }

        if (m_params != null)
        {
            for (int i = m_params.Count - 1; 0 <= i; --i)
            {
                if (m_params[i] != null)
                {
                    m_params[i].Clear();
                }
            }

            m_params.Clear();
            m_params = null;
        }
    }

    public bool IsRequest()
    {
        // True while either queue holds entries.
        if (m_commands != null && 0 < m_commands.Count)
        {
            return true;
        }

        if (m_params != null && 0 < m_params.Count)
        {
            return true;
        }

        return false;
    }

    private bool RemoveRequestAt(int i, out euiMsgCommand command, out euiMsgParam param)
    {
        // Removes the pair at index i only when both queues are non-empty, equal in length and i
        // is in range. Otherwise it outputs Idle and null and returns false, which UpdateWindow
        // treats as the end of the queue.
        if (m_commands != null && m_params != null)
        {
            int commandCount = m_commands.Count;

            if (commandCount != 0 && m_params.Count == commandCount && 0 <= i && i < commandCount)
            {
                command = m_commands[i];
                m_commands.RemoveAt(i);

                param = m_params[i];
                m_params.RemoveAt(i);

                return true;
            }
        }

        command = euiMsgCommand.Idle;
        param = null;
        return false;
    }

    //==================================================================
    //
    //	ボタンコールバック
    //
    //==================================================================
    public void OnTouchClose(GameObject obj)
    {
        // Close button: ends the conversation at once. It stops the coroutine (which also resumes
        // any paused typing), discards every queued request, turns off the book glow so
        // DispOffBook can remove the book, hides the book and the window, and sets isSkip.
        SetBtnVisibleOK(false);
        StopUpdateWindow();
        ClearRequest();
        GlowBook(false);
        DispOffBook();
        DispOff();

        isSkip = true;
    }

    public void OnTouchOK(GameObject obj)
    {
        // Setting isTyping false lets the wait-for-typing step pass, and clearing m_waitBtn
        // releases a waiting OK step.
        if (m_labelMsg != null)
        {
            m_labelMsg.isTyping = false;
        }

        m_waitBtn = false;
    }

    /// <summary>
    /// Both choice handlers store the answer before releasing the wait, so resultYesNo is set by
    /// the time UpdateWindow closes the choice panel.
    /// </summary>
    private void OnTouchYes(GameObject obj)
    {
        resultYesNo = true;
        m_waitBtn = false;
    }

    private void OnTouchNo(GameObject obj)
    {
        resultYesNo = false;
        m_waitBtn = false;
    }

    //==================================================================
    //
    //	ボタン
    //
    //==================================================================
    private void SetBtnVisibleClose(bool visible)
    {
        if (m_btnClose != null)
        {
            uiUtil.SetActive(m_btnClose.gameObject, visible);
        }
    }

    private void SetBtnVisibleOK(bool visible)
    {
        // Showing the OK button sets m_waitBtn, so UpdateWindow blocks until a touch, and moves
        // its collider's centre; hiding it clears the wait.
        if (m_btnOK != null)
        {
            m_waitBtn = visible;
            uiUtil.SetActive(m_btnOK.gameObject, visible);

            if (visible == true)
            {
                FitBtnCollider();
            }
        }
    }

    private void SetTouchEnabled(bool flag)
    {
        // On: whitelists the OK, close, yes and no buttons with the button manager and resets its
        // touch state. Off: clears the whitelist and the valid scenes.
        if (flag == true)
        {
            if (m_btnOK != null)
            {
                euiButtonMng.instance.AddValidButton(m_btnOK.gameObject);
            }

            if (m_btnClose != null)
            {
                euiButtonMng.instance.AddValidButton(m_btnClose.gameObject);
            }

            if (m_btnYes != null)
            {
                euiButtonMng.instance.AddValidButton(m_btnYes.gameObject);
            }

            if (m_btnNo != null)
            {
                euiButtonMng.instance.AddValidButton(m_btnNo.gameObject);
            }

            euiButtonMng.instance.ResetTouchValidButton();
        }
        else
        {
            euiButtonMng.instance.ClearValidButton();
            nguiMng.instance.ClearValidScene();
        }
    }

    //==================================================================
    //
    //	表示
    //
    //==================================================================
    public void LoadParam(euiMsgParam param)
    {
        // Requests every sprite the param names: up to three backgrounds, the icon (only when
        // exactly one icon field is set), both busts, and the book bust belonging to the slot the
        // param sits in. param.load prevents loading twice, and a param in neither slot loads no
        // book bust.
        if (param != null &&
            param.load == false)
        {
            if (string.IsNullOrEmpty(param.bgImage) == false)
            {
                LoadSprite(param.bgImage);
            }

            if (string.IsNullOrEmpty(param.bgImage2) == false)
            {
                LoadSprite(param.bgImage2);
            }

            if (string.IsNullOrEmpty(param.bgImage3) == false)
            {
                LoadSprite(param.bgImage3);
            }

            string imageName;

            if (GetIconImage(param, out imageName) != eIconType.Null)
            {
                LoadSprite(imageName);
            }

            if (string.IsNullOrEmpty(param.bupImageR) == false)
            {
                LoadSprite(param.bupImageR);
            }

            if (string.IsNullOrEmpty(param.bupImageL) == false)
            {
                LoadSprite(param.bupImageL);
            }

            if (param == m_paramNext)
            {
                if (string.IsNullOrEmpty(m_bookBupNext) == false)
                {
                    LoadSprite(m_bookBupNext);
                }
            }
            else if (param == m_paramNow)
            {
                if (string.IsNullOrEmpty(m_bookBupNow) == false)
                {
                    LoadSprite(m_bookBupNow);
                }
            }

            param.load = true;
        }
    }

    public void UnloadParam(euiMsgParam param)
    {
        // Mirror of LoadParam: releases the same sprites and clears the matching book bust field;
        // params not marked loaded are skipped.
        if (param != null &&
            param.load == true)
        {
            if (string.IsNullOrEmpty(param.bgImage) == false)
            {
                UnloadSprite(param.bgImage);
            }

            if (string.IsNullOrEmpty(param.bgImage2) == false)
            {
                UnloadSprite(param.bgImage2);
            }

            if (string.IsNullOrEmpty(param.bgImage3) == false)
            {
                UnloadSprite(param.bgImage3);
            }

            string imageName;

            if (GetIconImage(param, out imageName) != eIconType.Null)
            {
                UnloadSprite(imageName);
            }

            if (string.IsNullOrEmpty(param.bupImageR) == false)
            {
                UnloadSprite(param.bupImageR);
            }

            if (string.IsNullOrEmpty(param.bupImageL) == false)
            {
                UnloadSprite(param.bupImageL);
            }

            if (param == m_paramNext)
            {
                if (string.IsNullOrEmpty(m_bookBupNext) == false)
                {
                    UnloadSprite(m_bookBupNext);
                    m_bookBupNext = null;
                }
            }
            else if (param == m_paramNow)
            {
                if (string.IsNullOrEmpty(m_bookBupNow) == false)
                {
                    UnloadSprite(m_bookBupNow);
                    m_bookBupNow = null;
                }
            }

            param.load = false;
        }
    }

    public void UnloadParam()
    {
        // Releases both the shown and the pending param, then forgets them and both book busts.
        UnloadParam(m_paramNow);
        UnloadParam(m_paramNext);

        m_paramNow = null;
        m_paramNext = null;

        m_bookBupNow = null;
        m_bookBupNext = null;
    }

    public bool IsLoadedParam(euiMsgParam param)
    {
        // Checks each sprite that LoadParam requested; a null param or one never loaded reports
        // true, so it cannot hold up the wait step.
        if (param != null &&
            param.load == true)
        {
            if (string.IsNullOrEmpty(param.bgImage) == false && IsLoadedSprite(param.bgImage) == false)
            {
                return false;
            }

            if (string.IsNullOrEmpty(param.bgImage2) == false && IsLoadedSprite(param.bgImage2) == false)
            {
                return false;
            }

            if (string.IsNullOrEmpty(param.bgImage3) == false && IsLoadedSprite(param.bgImage3) == false)
            {
                return false;
            }

            string imageName;

            if (GetIconImage(param, out imageName) != eIconType.Null && IsLoadedSprite(imageName) == false)
            {
                return false;
            }

            if (string.IsNullOrEmpty(param.bupImageR) == false && IsLoadedSprite(param.bupImageR) == false)
            {
                return false;
            }

            if (string.IsNullOrEmpty(param.bupImageL) == false && IsLoadedSprite(param.bupImageL) == false)
            {
                return false;
            }

            if (param == m_paramNext)
            {
                if (string.IsNullOrEmpty(m_bookBupNext) == false && IsLoadedSprite(m_bookBupNext) == false)
                {
                    return false;
                }
            }
            else if (param == m_paramNow)
            {
                if (string.IsNullOrEmpty(m_bookBupNow) == false && IsLoadedSprite(m_bookBupNow) == false)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private void InitParam(euiMsgParam param)
    {
        // Builds the book objects whenever the param uses the book in any state; InitBook returns
        // early if the book prefab was never loaded.
        if (param != null && param.bookState != euiMsgParam.BookDispOff)
        {
            InitBook();
        }
    }

    private eIconType GetIconType(euiMsgParam param)
    {
        // Picks an icon only when exactly one of itemId, monsterId and imageName is set; none, or
        // two or more, give Null. Example: itemId and imageName both set make setCount 2, so no
        // icon is shown.
        bool noItem = (param == null) ? true : string.IsNullOrEmpty(param.itemId);
        bool noMonster = (param == null) ? true : string.IsNullOrEmpty(param.monsterId);
        bool noOther = (param == null) ? true : string.IsNullOrEmpty(param.imageName);
        int setCount = 0;

        if (noItem == false)
        {
            setCount++;
        }

        if (noMonster == false)
        {
            setCount++;
        }

        if (noOther == false)
        {
            setCount++;
        }

        if (setCount != 1)
        {
            return eIconType.Null;
        }

        if (noItem == false)
        {
            return eIconType.Item;
        }

        if (noMonster == false)
        {
            return eIconType.Monster;
        }

        return eIconType.Other;
    }

    private eIconType GetIconImage(euiMsgParam param, out string image)
    {
        // Returns the type together with the field whose value is the sprite name; image is null
        // for Null.
        eIconType iconType = GetIconType(param);

        switch (iconType)
        {
            case euiMsgWindow.eIconType.Item:
                image = param.itemId;
                break;

            case euiMsgWindow.eIconType.Monster:
                image = param.monsterId;
                break;

            case euiMsgWindow.eIconType.Other:
                image = param.imageName;
                break;

            default:
                image = null;
                break;
        }

        return iconType;
    }

    private bool IsChangeIcon(euiMsgParam p1, euiMsgParam p2)
    {
        string image1;
        string image2;

        eIconType iconType1 = GetIconImage(p1, out image1);
        eIconType iconType2 = GetIconImage(p2, out image2);

        // While the icon panel is inactive, any icon in p2 counts as a change. Otherwise only a
        // different type or sprite name does, so the same image under the same type keeps the
        // panel up without replaying its clip.
        if (uiUtil.IsActive(m_objIcon) == false)
        {
            return (iconType2 != eIconType.Null);
        }

        if (iconType1 != iconType2)
        {
            return true;
        }

        if (image1 != image2)
        {
            return true;
        }

        return false;
    }

    private void OpenIcon(euiMsgParam param)
    {
        if (m_objIcon != null && m_objIcon.transform != null)
        {
            // Plays the open clip for the type; Other uses the same 'open_monster' clip as
            // Monster, and Null plays nothing.
            switch (GetIconType(param))
            {
                case eIconType.Item:
                    PlayIconAnim("open_item", true);
                    break;

                case eIconType.Monster:
                    PlayIconAnim("open_monster", true);
                    break;

                case eIconType.Other:
					PlayIconAnim ("open_monster", true);
                    break;
            }
        }
    }

    public void CloseIcon()
    {
        // Closes the icon only if it is showing; its callback then deactivates it.
        if (m_objIcon != null && m_objIcon.transform != null && uiUtil.IsActive(m_objIcon) == true)
        {
            PlayIconAnim("close", true);
        }
    }

    private void CloseIcon(euiMsgParam param)
    {
        // Closes the icon when the given, outgoing param had one.
        switch (GetIconType(param))
        {
            case eIconType.Item:
            case eIconType.Monster:
            case eIconType.Other:
                CloseIcon();
                break;
        }
    }

    private void SetIconSize(eIconType iconType)
    {
        // Item: 96 px icon with a 64 px glow at full alpha. Monster: 192 px icon with a 96 px glow
        // at half alpha. Anything else: the sprite's original size and no glow.
        switch (iconType)
        {
            case euiMsgWindow.eIconType.Item:

                if (m_sprIcon != null)
                {
                    uiUtil.SetSpriteSize(m_sprIcon, euiMsgWindow.IconSizeItem, euiMsgWindow.IconSizeItem);
                }

                if (m_sprIconGlow != null)
                {
                    uiUtil.SetSpriteSize(m_sprIconGlow, euiMsgWindow.IconSizeItemGlow, euiMsgWindow.IconSizeItemGlow);
                    m_sprIconGlow.alpha = 1f;
                    uiUtil.SetActive(m_sprIconGlow.gameObject, true);
                }

                break;

            case euiMsgWindow.eIconType.Monster:

                if (m_sprIcon != null)
                {
                    uiUtil.SetSpriteSize(m_sprIcon, euiMsgWindow.IconSizeMonster, euiMsgWindow.IconSizeMonster);
                }

                if (m_sprIconGlow != null)
                {
                    uiUtil.SetSpriteSize(m_sprIconGlow, euiMsgWindow.IconSizeMonsterGlow, euiMsgWindow.IconSizeMonsterGlow);
                    m_sprIconGlow.alpha = 0.5f;
                    uiUtil.SetActive(m_sprIconGlow.gameObject, true);
                }

                break;

            default:

                if (m_sprIcon != null)
                {
                    uiUtil.SetSpriteSizeOriginal(m_sprIcon);
                }

                if (m_sprIconGlow != null)
                {
                    uiUtil.SetActive(m_sprIconGlow.gameObject, false);
                }

                break;
        }
    }

    private void InitChara(nguiObject obj, Vector3 vScale, EarthUIAnimator.CallBackAnimEvent cb)
    {
        // Places a portrait under the moving offset with five clips; 'close2' is the clip
        // CloseChara plays when another character takes over the side.
        if (obj != null && obj.gameObject == null)
        {
            obj.Instantiate(m_offset);

            uiUtil.InitAnim(obj.transform, new string[] { "idle_out", "open", "close", "idle", "close2" });
            uiUtil.RegisterAnimCallBack(obj.transform, cb);

            uiUtil.SetActive(obj, false);
        }
    }

    private void CloseChara(euiMsgParam p1, euiMsgParam p2, out bool openR, out bool openL)
    {
        // Compares each side of the outgoing p1 with the incoming p2; a null param counts as sides
        // with no name or bust. openR and openL report whether p2 has a portrait on that side, for
        // OpenChara later.
        if (p1 == null && p2 == null)
        {
            openR = false;
            openL = false;
        }
        else if (p1 == null)
        {
            CloseChara(null, p2.nameIdR, null, p2.bupImageR, m_objCharaR, ref m_playAnimCharaR, out openR);
            CloseChara(null, p2.nameIdL, null, p2.bupImageL, m_objCharaL, ref m_playAnimCharaL, out openL);
        }
        else if (p2 == null)
        {
            CloseChara(p1.nameIdR, null, p1.bupImageR, null, m_objCharaR, ref m_playAnimCharaR, out openR);
            CloseChara(p1.nameIdL, null, p1.bupImageL, null, m_objCharaL, ref m_playAnimCharaL, out openL);
        }
        else
        {
            CloseChara(p1.nameIdR, p2.nameIdR, p1.bupImageR, p2.bupImageR, m_objCharaR, ref m_playAnimCharaR, out openR);
            CloseChara(p1.nameIdL, p2.nameIdL, p1.bupImageL, p2.bupImageL, m_objCharaL, ref m_playAnimCharaL, out openL);
        }
    }

    private void CloseChara(string name1, string name2, string bup1, string bup2, nguiObject obj, ref bool flag, out bool open)
    {
        // Plays 'close2' only when the name ID changes and the outgoing side had both name and
        // bust and is showing, so a new bust under the same name does not close the side. Example:
        // A to B closes and reopens; A to A stays open and is redrawn by ApplyParamChara.
        if (name1 != name2 && string.IsNullOrEmpty(name1) == false && string.IsNullOrEmpty(bup1) == false && uiUtil.IsActive(obj) == true)
        {
            PlayAnim(obj, ref flag, "close2", true);
        }

        open = (string.IsNullOrEmpty(name2) == false && string.IsNullOrEmpty(bup2) == false);
    }

    public void CloseChara(string nameId)
    {
        // Closes by character: an empty ID closes both sides, otherwise the shown param's side
        // whose name matches, with the left side checked first.
        if (string.IsNullOrEmpty(nameId) == true)
        {
            CloseCharaL();
            CloseCharaR();
        }
        else if (m_paramNow != null)
        {
            if (m_paramNow.nameIdL == nameId)
            {
                CloseCharaL();
            }
            else if (m_paramNow.nameIdR == nameId)
            {
                CloseCharaR();
            }
        }
    }

    private void CloseCharaL()
    {
        // Clears the shown param's left name, so later comparisons see the side as empty, then
        // plays 'close2' if it is showing.
        if (m_paramNow != null)
        {
            m_paramNow.nameIdL = null;
        }

        if (uiUtil.IsActive(m_objCharaL) == true)
        {
            PlayCharaAnimL("close2", true);
        }
    }

    private void CloseCharaR()
    {
        if (m_paramNow != null)
        {
            m_paramNow.nameIdR = null;
        }

        if (uiUtil.IsActive(m_objCharaR) == true)
        {
            PlayCharaAnimR("close2", true);
        }
    }

    private void OpenChara(euiMsgParam param, bool openR, bool openL)
    {
        // Opens sides that are newly occupied and not already showing, tints each portrait by its
        // talk flag, then brings the book character in or out: it opens when the book is open with
        // a bust and closes otherwise, and is tinted by m_bookTalk.
        if (openR == true && uiUtil.IsActive(m_objCharaR) == false)
        {
            PlayCharaAnimR("open", true);
        }
        if (openL == true && uiUtil.IsActive(m_objCharaL) == false)
        {
            PlayCharaAnimL("open", true);
        }

        if (param != null)
        {
            SetCharaColor(m_objCharaR, param.talkR);
            SetCharaColor(m_objCharaL, param.talkL);
        }

        HideBookChara(false);

        if (m_bookState == euiMsgParam.BookOpen && string.IsNullOrEmpty(m_bookBupNow) == false)
        {
            if (uiUtil.IsActive(m_objBookChara) == false)
            {
                PlayBookCharaAnim("open", true);
            }
        }
        else
        {
            if (uiUtil.IsActive(m_objBookChara) == true)
            {
                PlayBookCharaAnim("close", true);
            }
        }

        SetBookCharaColor(m_bookTalk);
    }

    private void SetCharaColor(nguiObject obj, bool talk)
    {
        // A speaking portrait is white, shows its nameplate and sits at DepthChara; a silent one
        // is grey, hides the nameplate and drops to DepthCharaDark.
        if (obj != null && obj.transform != null)
        {
            Transform trans = obj.transform.FindChild("Offset");

            uiUtil.SetSpriteColor(trans, euiMsgWindow.PathCharaImage, (talk == true) ? euiMsgWindow.ColorWhite : euiMsgWindow.ColorDark);
            uiUtil.SetActive(trans, euiMsgWindow.PathCharaPlate, talk);
            SetDepthChara(obj, (talk == true) ? euiMsgWindow.DepthChara : euiMsgWindow.DepthCharaDark);
        }
    }

    private void ApplyParamChara(euiMsgParam param)
    {
        // Sets the name and bust on each side, mirrors the left image when needed, and applies the
        // book character bust that belongs to this param's slot.
        if (param != null)
        {
            ApplyChara(m_objCharaR, param.bupImageR, param.nameIdR, param.nameIdR2);
            ApplyChara(m_objCharaL, param.bupImageL, param.nameIdL, param.nameIdL2);

            MirrorCharaImage(m_objCharaL, param.bupImageL);

            if (param == m_paramNext)
            {
                ApplyBookChara(m_bookBupNext);
            }
            else if (param == m_paramNow)
            {
                ApplyBookChara(m_bookBupNow);
            }
        }
    }

    private void ApplyChara(nguiObject obj, string bupImage, string nameId, string nameId2)
    {
        // Prefers nameId2 over nameId for the label; nothing changes unless both a name and a bust
        // are present, so an empty side keeps its previous contents.
        if (obj != null && obj.transform != null)
        {
            Transform trans = obj.transform.FindChild("Offset");

            if (trans != null)
            {
                if (string.IsNullOrEmpty(nameId2) == false)
                {
                    nameId = nameId2;
                }

                if (string.IsNullOrEmpty(nameId) == false && string.IsNullOrEmpty(bupImage) == false)
                {
                    uiUtil.SetLabelMsg(trans, euiMsgWindow.PathCharaName, nameId);
                    uiUtil.SetSprite(trans, euiMsgWindow.PathCharaImage, bupImage);
                }
            }
        }
    }

    private void MirrorCharaImage(nguiObject obj, string bupImage)
    {
        // The left portrait is already turned 180°. A bust name ending in "_l" turns the image
        // another 180°, cancelling the flip, while any other name resets the image rotation to
        // zero.
        if (obj != null && obj.transform != null)
        {
            Transform trans = obj.transform.FindChild("Offset");

            if (trans != null)
            {
                Transform transImg = trans.FindChild(euiMsgWindow.PathCharaImage);

                if (transImg != null)
                {
                    Vector3 vRot = Vector3.zero;

                    if (string.IsNullOrEmpty(bupImage) == false && bupImage.EndsWith("_l") == true)
                    {
                        vRot.y = 180f;
                    }

                    transImg.localEulerAngles = vRot;
                }
            }
        }
    }

    private void CheckBookCharaNext()
    {
        // Runs for each dequeued request. When the next param opens the book, the side whose name
        // ID equals BookCharaNameID moves onto the book character: its second name, bust and talk
        // flag go to the book fields, and the side is emptied and made silent. When the next param
        // does not open the book, the book name and pending bust are cleared.
        m_bookTalk = false;

        if (m_paramNext != null)
        {
            byte bookState = GetBookState(m_paramNext);

            if (bookState != euiMsgParam.BookOpen)
            {
                m_bookNameId = null;
                m_bookBupNext = null;
            }
            else
            {
                if (m_paramNext.nameIdL == euiMsgWindow.BookCharaNameID)
                {
                    m_bookNameId = m_paramNext.nameIdL2;
                    m_bookBupNext = m_paramNext.bupImageL;
                    m_bookTalk = m_paramNext.talkL;

                    m_paramNext.nameIdL = null;
                    m_paramNext.nameIdL2 = null;
                    m_paramNext.bupImageL = null;

                    // The emptied side is refilled from the shown param's same side when that side
                    // has a name and differs from the next param's opposite side, so a portrait
                    // already on screen stays without the same character appearing on both sides.
                    if (m_paramNow != null && m_paramNow.nameIdL != m_paramNext.nameIdR)
                    {
                        if (string.IsNullOrEmpty(m_paramNow.nameIdL) == false)
                        {
                            m_paramNext.nameIdL = m_paramNow.nameIdL;
                            m_paramNext.nameIdL2 = m_paramNow.nameIdL2;
                            m_paramNext.bupImageL = m_paramNow.bupImageL;
                        }
                    }

                    m_paramNext.talkL = false;
                }
                else if (m_paramNext.nameIdR == euiMsgWindow.BookCharaNameID)
                {
                    m_bookNameId = m_paramNext.nameIdR2;
                    m_bookBupNext = m_paramNext.bupImageR;
                    m_bookTalk = m_paramNext.talkR;

                    m_paramNext.nameIdR = null;
                    m_paramNext.nameIdR2 = null;
                    m_paramNext.bupImageR = null;

                    if (m_paramNow != null && m_paramNow.nameIdR != m_paramNext.nameIdL)
                    {
                        if (string.IsNullOrEmpty(m_paramNow.nameIdR) == false)
                        {
                            m_paramNext.nameIdR = m_paramNow.nameIdR;
                            m_paramNext.nameIdR2 = m_paramNow.nameIdR2;
                            m_paramNext.bupImageR = m_paramNow.bupImageR;
                        }
                    }

                    m_paramNext.talkR = false;
                }

                // Fallbacks: the label uses BookCharaNameID and the bust keeps the one already
                // showing.
                if (string.IsNullOrEmpty(m_bookNameId) == true)
                {
                    m_bookNameId = euiMsgWindow.BookCharaNameID;
                }

                if (string.IsNullOrEmpty(m_bookBupNext) == true)
                {
                    m_bookBupNext = m_bookBupNow;
                }
                else
                {
                    // Tries a book-specific bust by replacing the name ID with BookCharaBupImage
                    // inside the bust name. For a bust "ID_01", where ID is the name ID, the
                    // candidate is "ID_book_01", and it is used only if that sprite exists.
                    string p = m_bookBupNext.Replace(euiMsgWindow.BookCharaNameID, euiMsgWindow.BookCharaBupImage);

                    if (uiUtil.ExistsSprite(p) == true)
                    {
                        m_bookBupNext = p;
                    }
                }
            }
        }
    }

    private void ApplyBookChara(string bupImage)
    {
        // Same as ApplyChara for the book character, labelled with m_bookNameId; it needs both a
        // label and a bust.
        if (m_objBookChara != null && m_objBookChara.transform != null)
        {
            Transform trans = m_objBookChara.transform.FindChild("Offset");

            if (trans != null)
            {
                if (string.IsNullOrEmpty(m_bookNameId) == false && string.IsNullOrEmpty(bupImage) == false)
                {
                    uiUtil.SetLabelMsg(trans, euiMsgWindow.PathCharaName, m_bookNameId);
                    uiUtil.SetSprite(trans, euiMsgWindow.PathCharaImage, bupImage);
                }
            }
        }
    }

    private void SetBookCharaColor(bool talk)
    {
        // Tints and layers the book character by talk, switching its nameplate and three glow
        // children. The book stays white at DepthBook whenever its state is not BookOpen; while
        // open it follows the character and drops to grey at DepthBookDark when the character is
        // silent.
        if (m_objBookChara != null && m_objBookChara.transform != null)
        {
            Transform trans = m_objBookChara.transform.FindChild("Offset");

            if (trans != null)
            {
                uiUtil.SetSpriteColor(trans, euiMsgWindow.PathCharaImage, (talk == true) ? euiMsgWindow.ColorWhite : euiMsgWindow.ColorDark);
                uiUtil.SetActive(trans, euiMsgWindow.PathCharaPlate, talk);
                uiUtil.SetActive(trans, euiMsgWindow.PathBookCharaGlow, talk);
                uiUtil.SetActive(trans, euiMsgWindow.PathBookCharaGlow2, talk);
                uiUtil.SetActive(trans, euiMsgWindow.PathBookCharaGlow3, talk);
            }

            SetDepthChara(m_objBookChara, (talk == true) ? euiMsgWindow.DepthBookChara : euiMsgWindow.DepthBookCharaDark);
        }

        if (m_objBook != null && m_objBook.transform != null)
        {
            bool shake = (m_bookState != euiMsgParam.BookOpen);

            Transform trans = m_objBook.transform.FindChild("Offset");

            if (trans != null)
            {
                uiUtil.SetSpriteColor(trans, euiMsgWindow.PathBook, (shake == true) ? euiMsgWindow.ColorWhite : ((talk == true) ? euiMsgWindow.ColorWhite : euiMsgWindow.ColorDark));
            }

            SetDepth(m_objBook, (shake == true) ? euiMsgWindow.DepthBook : ((talk == true) ? euiMsgWindow.DepthBook : euiMsgWindow.DepthBookDark));
        }
    }

    private void HideBookChara(bool hide)
    {
        // Acts only while the book is open with a bust and the request differs from
        // m_bookCharaHide. Hiding hides the whole book, if it is not already hidden, and records
        // that; unhiding happens only while the book character is talking.
        if (m_bookState == euiMsgParam.BookOpen && string.IsNullOrEmpty(m_bookBupNow) == false && m_bookCharaHide != hide)
        {
            if (hide == true && m_bookHide == false)
            {
                m_bookCharaHide = true;
                HideBook(true);
            }
            else if (m_bookTalk == true)
            {
                m_bookCharaHide = false;
                HideBook(false);
            }
        }
    }

    public void LoadBook()
    {
        // Requests the book and book character prefabs if not already held; the BookDisp command
        // calls this and then waits on isLoaded.
        if (m_objBook == null)
        {
            m_objBook = LoadObject("Message_Book_Info");
        }

        if (m_objBookChara == null)
        {
            m_objBookChara = LoadObject(PrefabBookChara);
        }
    }

    public void UnloadBook()
    {
        // Unloads both book prefabs and drops their handles; a later LoadBook and InitBook create
        // them again.
        if (m_objBook != null)
        {
            m_objBook.Unload();
            m_objBook = null;
        }

        if (m_objBookChara != null)
        {
            m_objBookChara.Unload();
            m_objBookChara = null;
        }
    }

    private void InitBook()
    {
        // Places the book and its character under the offset once the prefab is loaded and the
        // offset exists. The book sprite starts disabled with both glows off, and the character's
        // nameplate is hidden. Calling it again does nothing because each instance is checked
        // first.
        if (m_objBook == null)
        {
            return;
        }

        // 遅延初期化

        if (m_offset != null)
        {
            if (m_objBook.gameObject == null)
            {
                m_objBook.Instantiate(m_offset);
                SetDepth(m_objBook, DepthBook);

                uiUtil.InitAnim(m_objBook.transform, new string[] { "idle_out", "open", "close", "open2", "close2", "idle", "idle2", "idle_shake" });
                uiUtil.RegisterAnimCallBack(m_objBook.transform, OnAnimEventBook);

                Transform trans = m_objBook.transform.FindChild("Offset");

                if (trans != null)
                {
                    uiUtil.SetEnabled<EarthUISprite>(trans, euiMsgWindow.PathBook, false);
                    uiUtil.SetActive(trans, euiMsgWindow.PathBookGlow1, false);
                    uiUtil.SetActive(trans, euiMsgWindow.PathBookGlow2, false);
                }

                uiUtil.SetActive(m_objBook, false);
            }

            if (m_objBookChara != null)
            {
                if (m_objBookChara.gameObject == null)
                {
                    m_objBookChara.Instantiate(m_offset);

                    Transform trans = m_objBookChara.transform.FindChild("Offset");

                    if (trans != null)
                    {
                        uiUtil.SetActive(trans, euiMsgWindow.PathCharaPlate, false);
                    }

                    uiUtil.InitAnim(m_objBookChara.transform, new string[] { "idle_out", "open", "close", "idle" });
                    uiUtil.RegisterAnimCallBack(m_objBookChara.transform, OnAnimEventBookChara);

                    uiUtil.SetActive(m_objBookChara, false);
                }
            }
        }
    }

    public void CloseBook()
    {
        // With the book open, closing starts with the book character. Only if that cannot play
        // (character inactive or book hidden) does the book play 'close2' with its sound and
        // become BookClose; the character's callback calls this again to finish. In other states
        // it only stops shaking.
        if (m_bookState == euiMsgParam.BookOpen)
        {
            if (PlayBookCharaAnim("close", true) == false)
            {
                if (PlayBookAnim("close2", true) == true)
                {
                    SingletonMonoBehaviour<SoundMng>.instance.PlaySE("BOUKEN_BOOK_CLOSE");
                }

                m_bookState = euiMsgParam.BookClose;
            }
        }
        else
        {
            StopShakeBook();
        }
    }

    public void DispOffBook()
    {
        // Open book: removed at once through IdleOutBook. Closed or shaking book: closed with a
        // clip unless it is glowing, in which case it stays on screen; either way the state
        // becomes BookDispOff. Nothing happens when the state already is BookDispOff.
        if (m_bookState == euiMsgParam.BookOpen)
        {
            IdleOutBook();
        }
        else if (m_bookState != euiMsgParam.BookDispOff)
        {
            if (m_bookGlow == false)
            {
                CloseIfNeed(m_objBook, ref m_playAnimBook, "close", true);
                CloseIfNeed(m_objBookChara, ref m_playAnimBookChara, "idle_out", false);
            }

            m_bookState = euiMsgParam.BookDispOff;
        }
    }

    public void IdleOutBook()
    {
        // Deactivates the book and its character at once unless the book is glowing; the state
        // becomes BookDispOff either way.
        if (m_bookGlow == false)
        {
            CloseIfNeed(m_objBook, ref m_playAnimBook, "idle_out", false);
            CloseIfNeed(m_objBookChara, ref m_playAnimBookChara, "idle_out", false);
        }

        m_bookState = euiMsgParam.BookDispOff;
    }

    public void DispBook()
    {
        // Enables the book sprite; an inactive book plays 'open' and becomes BookClose, while an
        // active one only stops shaking.
        SetActiveBook(true);

        if (uiUtil.IsActive(m_objBook) == false)
        {
            PlayBookAnim("open", true);
            m_bookState = euiMsgParam.BookClose;
        }
        else
        {
            StopShakeBook();
        }
    }

    public void OpenBook()
    {
        // Plays 'open2' and its sound only when the book is not hidden, but the state becomes
        // BookOpen even while hidden, so a later HideBook(false) shows it open.
        SetActiveBook(true);

        if (m_bookState != euiMsgParam.BookOpen)
        {
            if (PlayBookAnim("open2", true))
            {
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("BOUKEN_BOOK_OPEN");
            }

            m_bookState = euiMsgParam.BookOpen;
        }
    }

    public void ShakeBook()
    {
        // Loops 'idle_shake' without a callback wait, so UpdateWindow does not block on it.
        SetActiveBook(true);

        if (m_bookState != euiMsgParam.BookShake)
        {
            PlayBookAnim("idle_shake", false);
            m_bookState = euiMsgParam.BookShake;
        }
    }

    public void StopShakeBook()
    {
        // Returns a shaking book to 'idle' and BookClose; other states are left alone.
        if (m_bookState == euiMsgParam.BookShake)
        {
            PlayBookAnim("idle", false);
            m_bookState = euiMsgParam.BookClose;
        }
    }

    private void SetActiveBook(bool active)
    {
        // Enables or disables only the book's sprite component, not its GameObject.
        if (m_objBook != null && m_objBook.transform != null)
        {
            Transform trans = m_objBook.transform.FindChild("Offset");

            if (trans != null)
            {
                uiUtil.SetEnabled<EarthUISprite>(trans, euiMsgWindow.PathBook, active);
            }
        }
    }

    public void GlowBook(bool glow)
    {
        // Stores the request; UpdateGlowBook may still force it off.
        m_bookGlow = glow;
        UpdateGlowBook();
    }

    private void UpdateGlowBook()
    {
        // Glow is forced off while the book is open with a character bust. Both glow children
        // follow m_bookGlow, and when the book state is DispOff, glowing keeps the book on screen
        // with 'idle2' while not glowing removes it with 'idle_out'.
        if (m_bookState == euiMsgParam.BookOpen && string.IsNullOrEmpty(m_bookBupNow) == false)
        {
            m_bookGlow = false;
        }

        if (m_objBook != null && m_objBook.transform != null)
        {
            Transform trans = m_objBook.transform.FindChild("Offset");

            if (trans != null)
            {
                uiUtil.SetActive(trans, euiMsgWindow.PathBookGlow1, m_bookGlow);
                uiUtil.SetActive(trans, euiMsgWindow.PathBookGlow2, m_bookGlow);
            }
        }

        if (m_bookState == euiMsgParam.BookDispOff)
        {
            if (m_bookGlow)
            {
                PlayBookAnim("idle2", false);
            }
            else
            {
                PlayBookAnim("idle_out", false);
            }
        }
    }

    private byte GetBookState(euiMsgParam param)
    {
        // A null param is treated as wanting no book.
        return (param != null) ? param.bookState : euiMsgParam.BookDispOff;
    }

    private void CloseBook(euiMsgParam param)
    {
        // Closes unless the incoming param wants the book open, so a book that stays open is not
        // closed and reopened.
        byte bookState = GetBookState(param);

        if (bookState != euiMsgParam.BookOpen)
        {
            CloseBook();
        }
    }

    private void DispOffBook(euiMsgParam param)
    {
        // Removes the book only when the incoming param does not use it at all.
        byte bookState = GetBookState(param);

        if (bookState == euiMsgParam.BookDispOff)
        {
            DispOffBook();
        }
    }

    private void DispBook(euiMsgParam param)
    {
        // Shows the book for any state except DispOff.
        byte bookState = GetBookState(param);

        if (bookState != euiMsgParam.BookDispOff)
        {
            DispBook();
        }
    }

    private void OpenBook(euiMsgParam param)
    {
        // Open and shake are the states that need a second step after DispBook's 'open'; a closed
        // book needs none.
        byte bookState = GetBookState(param);

        if (bookState == euiMsgParam.BookOpen)
        {
            OpenBook();
        }
        else if (bookState == euiMsgParam.BookShake)
        {
            ShakeBook();
        }
    }

    public void HideBook(bool hide)
    {
        // Hiding deactivates both book objects without a clip. Unhiding restores the resting pose
        // for the state without waiting: 'idle2' plus the character's 'idle' when open, 'idle'
        // when closed; other states stay inactive.
        if (m_bookHide != hide)
        {
            m_bookHide = hide;

            if (m_bookHide == true)
            {
                uiUtil.SetActive(m_objBook, false);
                uiUtil.SetActive(m_objBookChara, false);
            }
            else if (m_bookState == euiMsgParam.BookOpen)
            {
                PlayBookAnim("idle2", false);

                if (string.IsNullOrEmpty(m_bookBupNow) == false)
                {
                    PlayBookCharaAnim("idle", false);
                }
            }
            else if (m_bookState == euiMsgParam.BookClose)
            {
                PlayBookAnim("idle", false);
            }
        }
    }

    private void SetBG(euiMsgParam param)
    {
        // Needs a bgImage and all three background sprites. BG2 and BG3 are enabled only when
        // their images are set, and the layout depends on whether either is.
        if (param != null && string.IsNullOrEmpty(param.bgImage) == false)
        {
            float sizeX = param.bgSizeX;
            float sizeY = param.bgSizeY;

            if (m_sprBG != null && m_sprBG2 != null && m_sprBG3 != null)
            {
                m_sprBG.enabled = true;
                m_sprBG2.enabled = string.IsNullOrEmpty(param.bgImage2) == false;
                m_sprBG3.enabled = string.IsNullOrEmpty(param.bgImage3) == false;

                uiUtil.SetSprite(m_sprBG, param.bgImage);

                float underHeight;
                Transform trans;
                Vector3 vPos;
                Vector3 vScale;

                if (string.IsNullOrEmpty(param.bgImage2) == true && string.IsNullOrEmpty(param.bgImage3) == true)
                {
                    trans = m_sprBG.transform;
                    vScale = trans.localScale;

                    underHeight = m_bgHeightDefault * vScale.y;

                    m_sprBG.SetDimensions(Mathf.RoundToInt(sizeX), Mathf.RoundToInt(sizeY));

                    sizeX *= vScale.x;
                    sizeY *= vScale.y;

                    vPos = m_bgPosDefault;
                    // With a single image, BG takes the full size and is raised by half the growth
                    // over its default height, keeping its lower edge fixed. Example: default
                    // height 200, scale 1 and size Y 300 move it up (300 − 200) / 2 = 50.
                    vPos.y += (sizeY - underHeight) / 2f;
                    trans.localPosition = vPos;
                }
                else
                {
                    if (m_sprBG2.enabled == true)
                    {
                        uiUtil.SetSprite(m_sprBG2, param.bgImage2);
                        m_sprBG2.SetDimensions(Mathf.RoundToInt(sizeX), Mathf.RoundToInt(sizeY / 2f));
                    }

                    if (m_sprBG3.enabled == true)
                    {
                        uiUtil.SetSprite(m_sprBG3, param.bgImage3);

                        // BG3 takes the full height and sits a quarter of the height down inside
                        // BG2, while BG and BG2 each take half the height.
                        m_sprBG3.SetDimensions(Mathf.RoundToInt(sizeX), Mathf.RoundToInt(sizeY));

                        trans = m_sprBG3.transform;
                        vPos = trans.localPosition;
                        vPos.y = -sizeY / 4f;
                        trans.localPosition = vPos;
                    }

                    trans = m_sprBG.transform;
                    vScale = trans.localScale;

                    underHeight = m_bgHeightDefault * vScale.y;

                    m_sprBG.SetDimensions(Mathf.RoundToInt(sizeX), Mathf.RoundToInt(sizeY / 2f));

                    sizeX *= vScale.x;
                    sizeY *= vScale.y;

                    vPos = m_bgPosDefault;
                    // BG is shifted by half of (default height − half the size); for size Y 300
                    // and default height 200 that is (−150 + 200) / 2 = +25.
                    vPos.y += (-sizeY / 2f + underHeight) / 2f;
                    trans.localPosition = vPos;

                    // vPos now holds the frame position: a quarter of the scaled size below BG's
                    // new centre.
                    vPos.y -= sizeY / 4f;
                }

                if (m_sprBGFrame != null)
                {
                    trans = m_sprBGFrame.transform;
                    vScale = trans.localScale;
                    // The frame size is the scaled background size divided by the frame's own
                    // scale, plus FramePadding; a zero scale keeps the scaled size without
                    // padding.
                    sizeX = (vScale.x == 0f) ? sizeX : (sizeX / vScale.x) + euiMsgWindow.FramePadding;
                    sizeY = (vScale.y == 0f) ? sizeY : (sizeY / vScale.y) + euiMsgWindow.FramePadding;

                    m_sprBGFrame.SetDimensions(Mathf.RoundToInt(sizeX), Mathf.RoundToInt(sizeY));
                    trans.localPosition = vPos;
                }
            }
        }
    }

    private void FitShadow(Transform offset, string path)
    {
        // Stretches the chosen shadow to the screen width plus 96 across, and from its top edge,
        // shifted by the distance still to move, down to the screen bottom plus 48, both in local
        // units. Example: scale 1 and screenWidth 1280 give a width of 1376.
        EarthUISprite shadow = uiUtil.FindComponent<EarthUISprite>(offset, path);

        if (shadow != null && m_moveParam != null)
        {
            Transform trans = shadow.transform;

            float scale = uiUtil.screenScale * trans.localScale.x;
            float posY1 = uiUtil.GetPointPos(shadow, uiUtil.Point.Top).y;
            float posY2 = m_moveParam.posNext.y - m_moveParam.posNow.y;

            if (scale != 0f)
            {
                shadow.SetDimensions(Mathf.RoundToInt((uiUtil.screenWidth / scale) + 96f), Mathf.RoundToInt(((posY1 + posY2 - uiUtil.screenBottom) / scale) + 48f));
            }

            posY1 = trans.localPosition.y;
            // x is set to the negative target x divided by screenScale, offsetting the shadow
            // against the window's horizontal move while its y is kept.
            trans.localPosition = new Vector3(-m_moveParam.posNext.x / uiUtil.screenScale, posY1);
        }
    }

    private void FitBtnCollider()
    {
        // Converts the zero screen position into the OK button's local space and centres the
        // oversized collider there, so the full-screen hit area stays aligned after the window
        // moves.
        if (m_btnOK != null && m_btnOK.boxCollider != null)
        {
            Vector3 vPos = Vector3.zero;
            uiUtil.ScreenPosToLocalPos(ref vPos, m_btnOK.trans);
            m_btnOK.boxCollider.center = vPos;
        }
    }

    private bool IsValidObj()
    {
        // True once Init has run and the window instance exists; the Apply methods do nothing
        // otherwise.
        return (isInit == true && m_objWindow != null && m_objWindow.transform != null);
    }

    //==================================================================
    //
    //	Apply
    //
    //==================================================================
    public void ApplyMove(euiMsgParam param)
    {
        if (param == null)
        {
            // Sets the param's anchor and margins as the target; the move itself starts in
            // UpdateWindow through StartMove or MoveNow.
            return;
        }

        if (IsValidObj())
        {
            MoveTo(param.point, param.marginX, param.marginY);
        }
    }

    /// <summary>
    /// Writes a param into the instances without opening anything: target, fade, message text,
    /// portraits, OK label and position, icon, background, shadows and close button. UpdateWindow
    /// calls it after the outgoing pieces have closed and before the incoming ones open.
    /// </summary>
    public void ApplyParam(euiMsgParam param)
    {
        if (param == null)
        {
            return;
        }

        if (IsValidObj())
        {
            Transform offset = m_objWindow.transform.FindChild("Offset");

            ApplyMove(param);

            if (param.fadeOut)
            {
                FadeOut();
            }
            else
            {
                FadeIn();
            }

            bool hideMsg = string.IsNullOrEmpty(param.msgId);

            if (m_labelMsg != null)
            {
                if (hideMsg == false)
                {
                    if (param.insert != null)
                    {
                        param.insert.Insert();
                    }

                    uiUtil.SetLabelMsg(m_labelMsg, param.msgId);
                }

                uiUtil.SetActive(m_labelMsg.gameObject, (hideMsg == false));
            }

            // An empty msgId hides both the label and the message window sprite, and moves the OK
            // button to BtnOK_Y2.
            uiUtil.SetActive(offset, euiMsgWindow.PathMsgWin, (hideMsg == false));

            ApplyParamChara(param);

            if (m_btnOK != null)
            {
                if (m_btnOK.labelUI != null)
                {
                    uiUtil.SetLabelMsg(m_btnOK.labelUI, param.btnMsgId);
                }

                if (m_btnOK.trans != null)
                {
                    m_btnOK.trans.localPosition = new Vector3(0f, (hideMsg == true) ? euiMsgWindow.BtnOK_Y2 : euiMsgWindow.BtnOK_Y1);
                }
            }

            bool iconChange;

            if (m_sprIcon != null)
            {
                string iconImage;
                eIconType iconType = GetIconImage(param, out iconImage);

                iconChange = (iconType != eIconType.Null);

                if (iconChange)
                {
                    uiUtil.SetSprite(m_sprIcon, iconImage);
                    SetIconSize(iconType);
					
                    uiUtil.SetSpriteColor(m_sprIcon, (param.imageBlack == true) ? Color.black : Color.white);

                    if (m_objIcon != null && m_objIcon.transform != null)
                    {
                        Vector3 vPos = m_objIcon.transform.localPosition;

                        bool sideR = (string.IsNullOrEmpty(param.nameIdR) == false && string.IsNullOrEmpty(param.bupImageR) == false);
                        bool sideL = (string.IsNullOrEmpty(param.nameIdL) == false && string.IsNullOrEmpty(param.bupImageL) == false);

                        // Icon x is centred when both sides or neither side has a portrait,
                        // otherwise it moves to the free side; only a right portrait gives -50.
                        vPos.x = (sideR == sideL) ? euiMsgWindow.IconX_Center : (sideR ? euiMsgWindow.IconX_L : euiMsgWindow.IconX_R);
                        m_objIcon.transform.localPosition = vPos;

                        byte bookState = GetBookState(param);

                        // The book takes the icon's x only while it glows and the param asks for
                        // no book; in every other case it is centred.
                        if (m_bookGlow == false || bookState != euiMsgParam.BookDispOff)
                        {
                            vPos.x = euiMsgWindow.IconX_Center;
                        }

                        if (m_objBook != null && m_objBook.transform != null)
                        {
                            m_objBook.transform.localPosition = vPos;
                        }
                    }
                }
                else if (m_objBook != null && m_objBook.transform != null)
                {
                    // Without an icon, the book goes back to the origin.
                    m_objBook.transform.localPosition = Vector3.zero;
                }

                uiUtil.SetActive(m_sprIcon.gameObject, iconChange);
            }

            // With a background the Back shadow is fitted, otherwise Under_Back. underBack decides
            // whether the matching shadow shows, and fadeOut hides both.
            bool withBG = string.IsNullOrEmpty(param.bgImage) == false;

            if (withBG == true)
            {
                SetBG(param);

                if (m_sprBGFrame != null)
                {
                    uiUtil.SetActive(m_sprBGFrame.gameObject, param.bgFrame);
                }

                FitShadow(offset, euiMsgWindow.PathShadow);
            }
            else
            {
                FitShadow(offset, euiMsgWindow.PathShadowU);
            }

            uiUtil.SetActive(m_transBG, withBG);

            if (param.underBack)
            {
                uiUtil.SetActive(offset, euiMsgWindow.PathShadow, (withBG == true && param.fadeOut == false));
                uiUtil.SetActive(offset, euiMsgWindow.PathShadowU, (withBG == false && param.fadeOut == false));
            }
            else
            {
                uiUtil.SetActive(offset, euiMsgWindow.PathShadow, false);
                uiUtil.SetActive(offset, euiMsgWindow.PathShadowU, false);
            }

            // hideClose hides the close button for this param.
            SetBtnVisibleClose(!param.hideClose);
        }
    }

    public bool CanUpdateWindow()
    {
        // The coroutine keeps its state while this is false: before Init, while a dialog is shown
        // or in error, and during a scene change.
        if (isInit == false)
        {
            return false;
        }

        if (Earth.Dialog.IsDisp())
        {
            return false;
        }

        if (Earth.Dialog.isError)
        {
            return false;
        }

        if (Earth.UI.IsSceneChanging())
        {
            return false;
        }

        return true;
    }

    //==================================================================
    //
    //	コマンド処理
    //
    //==================================================================
    private IEnumerator UpdateWindow()
    {
        // Handles one request per pass. Each frame stateNext restarts at 0 and counts through the
        // steps; a step runs only when state equals its index, and advancing state lets the next
        // step run in the same frame, while a wait leaves state unchanged. The branch conditions
        // (command, and m_paramNow's choiceYesNo and btnMsgId) must stay the same across frames
        // for one request, or later indexes shift.
        OnStartWindow();

        int state = 0;
        int stateNext = 0;
        euiMsgCommand command = euiMsgCommand.Idle;
        bool changeIcon = false;
        bool openCharaR = false;
        bool openCharaL = false;

        while (true)
        {
            if (CanUpdateWindow() == true)
            {
                // Steps 0 to 2: close any rank-up unlock, wait until none is left, then wait until
                // all prefabs are loaded.
                stateNext = 0;

                if (state == stateNext)
                {
                    Earth.RankUp.CloseUnlock();
                    ++state;
                }

                ++stateNext;

                if (state == stateNext && Earth.RankUp.ExistsUnlock() == false)
                {
                    ++state;
                }

                ++stateNext;

                if (state == stateNext && isLoaded == true)
                {
                    ++state;
                }

                ++stateNext;

                // Step 3 takes the head of the queue into command and m_paramNext and prepares the
                // book character; an empty queue ends the coroutine.
                if (state == stateNext)
                {
                    if (RemoveRequestAt(0, out command, out m_paramNext) == true)
                    {
                        CheckBookCharaNext();
                    }
                    else
                    {
                        break;
                    }

                    ++state;
                }

                // Until the dequeue step has run, the command-specific steps are skipped.
                if (state <= stateNext)
                {
                    // なにもしない
                }
                else
                {
                    // Open and Idle share the preparation steps. For these the indexes run: 4 load
                    // sprites, 5 wait for them, 6 close outgoing pieces, 7 wait, 8 remove the book
                    // if unused, 9 wait, 10 wait for other typing, 11 apply. Open then shows the
                    // window at once, while Idle moves it first.
                    if (command == euiMsgCommand.Open || command == euiMsgCommand.Idle)
                    {
                        #region 開く
                        ++stateNext;

                        if (state == stateNext)
                        {
                            LoadParam(m_paramNext);
                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext && IsLoadedParam(m_paramNext) == true)
                        {
                            ++state;
                        }

                        ++stateNext;

                        // The outgoing icon, portraits and book close while m_paramNow still
                        // describes the screen; changeIcon and openCharaR/L are kept for the
                        // opening step.
                        if (state == stateNext)
                        {
                            InitParam(m_paramNext);

                            changeIcon = IsChangeIcon(m_paramNow, m_paramNext);

                            if (changeIcon)
                            {
                                CloseIcon(m_paramNow);
                            }

                            CloseChara(m_paramNow, m_paramNext, out openCharaR, out openCharaL);

                            CloseBook(m_paramNext);

                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext && IsPlayingAnim() == false)
                        {
                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext)
                        {
                            DispOffBook(m_paramNext);

                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext && IsPlayingAnim() == false)
                        {
                            ++state;
                        }

                        ++stateNext;

                        // EarthUIText.typingLabel being null means no label is registered as
                        // typing, so new text is not written while text is still running.
                        if (state == stateNext && EarthUIText.typingLabel == null)
                        {
                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext)
                        {
                            // Applies the param, then makes the pending param the shown one,
                            // releasing the old one's sprites after the new ones are set. Typing
                            // pauses right after the text is set, so it starts only once the open
                            // clips have finished.
                            ApplyParam(m_paramNext);

                            if (m_paramNow != m_paramNext)
                            {
                                UnloadParam(m_paramNow);
                                m_paramNow = m_paramNext;
                                m_bookBupNow = m_bookBupNext;
                                UpdateGlowBook();
                            }

                            m_paramNext = null;
                            m_bookBupNext = null;

                            if (m_labelMsg != null)
                            {
                                m_labelMsg.PauseTyping();
                            }

                            ++state;
                        }

                        // Open: the window jumps to its target, is shown through Disp, and only
                        // m_playAnim is waited on.
                        if (command == euiMsgCommand.Open)
                        {
                            ++stateNext;

                            if (state == stateNext)
                            {
                                MoveNow();
                                Disp();
                                ++state;
                            }

                            ++stateNext;

                            if (state == stateNext && m_playAnim == false)
                            {
                                ++state;
                            }
                        }
                        else
                        {
                            // Idle: the window glides to its target, the move is waited for, and
                            // the window is then shown with 'idle' if it is still inactive.
                            ++stateNext;

                            if (state == stateNext)
                            {
                                StartMove();
                                ++state;
                            }

                            ++stateNext;

                            if (state == stateNext && IsMoving() == false)
                            {
                                ++state;
                            }

                            ++stateNext;

                            if (state == stateNext)
                            {
                                if (m_objWindow.gameObject.activeSelf == false)
                                {
                                    SingletonMonoBehaviour<SoundMng>.instance.PlaySE("KAIWA_OPEN");
                                    PlayWindowAnim("idle", false);
                                }

                                // m_visible is set directly, bypassing SetVisible, so
                                // UpdateVisible does not run again.
                                m_visible = true;
                                ++state;
                            }
                        }

                        ++stateNext;

                        if (state == stateNext)
                        {
                            // The incoming icon, portraits and book appear together; opening or
                            // shaking the book comes only after all of them have finished, so
                            // 'open2' plays on a book that is already shown.
                            if (changeIcon)
                            {
                                OpenIcon(m_paramNow);
                            }

                            OpenChara(m_paramNow, openCharaR, openCharaL);

                            DispBook(m_paramNow);

                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext && IsPlayingAnim() == false)
                        {
                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext)
                        {
                            OpenBook(m_paramNow);

                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext && IsPlayingAnim() == false)
                        {
                            ++state;
                        }

                        ++stateNext;

                        // Typing resumes, the next step waits until it finishes or OK ends it, and
                        // only then are the buttons whitelisted.
                        if (state == stateNext)
                        {
                            if (m_labelMsg != null)
                            {
                                m_labelMsg.ResumeTyping();
                            }

                            ++state;
                        }

                        ++stateNext;

                        if (state == stateNext)
                        {
                            if (m_labelMsg == null)
                            {
                                ++state;
                            }
                            else if (m_labelMsg.isTyping == false)
                            {
                                ++state;
                            }
                        }

                        ++stateNext;

                        if (state == stateNext)
                        {
                            SetTouchEnabled(true);
                            ++state;
                        }

                        #region ボタン操作
                        // Button phase, chosen by the shown param: a yes/no choice takes
                        // precedence over an OK label, and with neither the request ends once
                        // touch is enabled.
                        if (m_paramNow != null)
                        {
                            if (m_paramNow.choiceYesNo == true)
                            {
                                ++stateNext;

                                if (state == stateNext)
                                {
                                    // The choice panel waits on the same m_waitBtn flag that
                                    // OnTouchYes and OnTouchNo clear.
                                    m_waitBtn = true;
                                    SingletonMonoBehaviour<SoundMng>.instance.PlaySE("SYSTEM_YN_WINDOW");
                                    PlayChoiceAnim("open", true);
                                    ++state;
                                }

                                ++stateNext;

                                if (state == stateNext && m_waitBtn == false)
                                {
                                    ++state;
                                }

                                ++stateNext;

                                if (state == stateNext)
                                {
                                    PlayChoiceAnim("close", true);
                                    ++state;
                                }
                            }
                            else if (string.IsNullOrEmpty(m_paramNow.btnMsgId) == false)
                            {
                                ++stateNext;

                                if (state == stateNext)
                                {
                                    SetBtnVisibleOK(true);
                                    ++state;
                                }

                                ++stateNext;

                                if (state == stateNext && m_waitBtn == false)
                                {
                                    ++state;
                                }

                                ++stateNext;

                                if (state == stateNext)
                                {
                                    SetBtnVisibleOK(false);
                                    ++state;
                                }
                            }
                        }
                        #endregion
                        #endregion
                    }
                    else
                    {
                        #region 閉じる
                        ++stateNext;

                        // Other commands first wait until the message has finished typing.
                        if (state == stateNext)
                        {
                            if (m_labelMsg == null)
                            {
                                ++state;
                            }
                            else if (m_labelMsg.isTyping == false)
                            {
                                ++state;
                            }
                        }

                        switch (command)
                        {
                            case euiMsgCommand.Close:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    DispOff();
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.IdleOut:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    // m_visible is set directly, and every piece is removed at
                                    // once without a callback wait.
                                    m_visible = false;
                                    IdleOutAll();
                                    ++state;
                                }
                                break;

                            #region 本の表示、操作
                            // BookDisp loads and builds the book if needed, then snaps the window
                            // to its target before showing the book.
                            case euiMsgCommand.BookDisp:
                                ++stateNext;

                                if (state == stateNext)
                                {
                                    LoadBook();
                                    ++state;
                                }

                                ++stateNext;

                                if (state == stateNext && isLoaded == true)
                                {
                                    ++state;
                                }

                                ++stateNext;

                                if (state == stateNext)
                                {
                                    InitBook();
                                    MoveNow();
                                    DispBook();
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.BookOpen:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    OpenBook();
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.BookClose:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    CloseBook();
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.BookShake:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    ShakeBook();
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.BookDispOff:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    DispOffBook();
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.BookGlowOn:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    GlowBook(true);
                                    ++state;
                                }
                                break;

                            case euiMsgCommand.BookGlowOff:
                                ++stateNext;
                                if (state == stateNext)
                                {
                                    GlowBook(false);
                                    ++state;
                                }
                                break;
                            #endregion

                            // An unhandled command takes one empty step, so the following indexes
                            // still line up.
                            default:
                                ++stateNext;

                                if (state == stateNext)
                                {
                                    ++state;
                                }
                                break;
                        }

                        ++stateNext;

                        // Every command on this path ends by waiting for its clips to finish.
                        if (state == stateNext && IsPlayingAnim() == false)
                        {
                            ++state;
                        }
                        #endregion
                    }

                    #region 次のコマンドへ
                    ++stateNext;

                    // Back to step 0, so the next frame checks unlocks and loading again before
                    // the next dequeue.
                    if (state == stateNext)
                    {
                        state = 0;
                    }
                    #endregion
                }
            }

            yield return null;
        }

        // Reached only through the empty-queue break; it clears leftovers and the handle so the
        // next Request starts a new coroutine.
        ClearRequest();
        m_update = null;
    }

    private void StartUpdateWindow()
    {
        // Only one coroutine runs at a time; Request calls this for every request.
        if (m_update == null)
        {
            m_update = UpdateWindow();
            CoroutineMng.Start(m_update);
        }
    }

    private void StopUpdateWindow()
    {
        // Stops the coroutine wherever it is, without its exit code running, and resumes typing so
        // a label paused at the apply step is not left frozen.
        if (m_update != null)
        {
            CoroutineMng.Stop(m_update);
            m_update = null;
        }

        if (m_labelMsg != null)
        {
            m_labelMsg.ResumeTyping();
        }
    }

    public bool IsPlayWindow()
    {
        return (m_update != null);
    }

    public Vector3 GetWindowBgCenter()
    {
        // Centre of the background sprite as given by uiUtil.GetPointPos, or zero when there is no
        // background sprite.
        if (m_sprBG != null)
        {
            return uiUtil.GetPointPos(m_sprBG, uiUtil.Point.Center);
        }

        return Vector3.zero;
    }

    public void GetIconItem(int num)
    {
        // Collects the item shown in the icon, only when nothing is queued and the shown icon is
        // an Item. One particular item ID also adds num to the gem box; a scatter effect starts at
        // the icon, the icon is hidden at once, and itemId is cleared so the param no longer
        // reports an icon.
        if (IsRequest() == true)
        {
            return;
        }

        if (m_sprIcon != null && m_paramNow != null)
        {
            string imageName;
            eIconType iconType = GetIconImage(m_paramNow, out imageName);

            if (iconType == eIconType.Item && string.IsNullOrEmpty(imageName) == false)
            {
                if (imageName == "ITMG0002")
                {
                    SingletonMonoBehaviour<SessionMng>.instance.AddGemBox(num);
                }

                Earth.ScatterEffect.CreateFromUI(imageName, num, m_sprIcon.transform.position);

                uiUtil.SetActive(m_objIcon, false);

                m_paramNow.itemId = null;
            }
        }
    }
}
