/*
 * Shows the confirmation screen before a dungeon starts, with party status, the items and food
 * packed in the bag, and a start button. SceneMain loads four UI objects and one HP and one EXP
 * gauge per party position. It ends the scene if any load fails, waits for the member database,
 * then builds each panel hidden. Showing the scene starts DispWait, which blacks out the screen,
 * waits for init, restores the slots from the user's saved bag capped at owned counts, fills the
 * panels and opens them one by one. Hiding stops that and closes the panels; IsPlayOpenAnim
 * reports whether opening is still in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.PartyUI.Extentions;

/// <summary>
/// ダンジョン出発確認
/// </summary>
public class euiDungeonStarting : euiScene
{
    // ◆UIリソース.
    private nguiObject m_MemberUi = null;
    /// <summary>
    /// Each trans field is the instantiated root of the matching UI object; the Init methods assign
    /// it, and the display and update methods expect it to be set.
    /// </summary>
    private Transform transMember = null;
    private nguiObject m_ItemUi = null;
    private Transform transItem = null;
    private nguiObject m_FoodUi = null;
    private Transform transFood = null;
    private nguiObject m_ButtonUi = null;
    private Transform transButton = null;

    /// <summary>
    /// Sprite names this scene has loaded: LoadSpriteAndAddList adds each name once, SetVisible
    /// raises their load priority, and Unload releases them.
    /// </summary>
    private List<string> m_nguiSpriteList = new List<string> ();
    /// <summary>
    /// Sprite names for the last party position's support mark: NpcMark for members whose userid
    /// starts with "SPT_", SupportMark for all others.
    /// </summary>
    private readonly string SupportMark = "bt_ope_icon06";
    private readonly string NpcMark = "bt_ope_icon05";

    /// <summary>
    /// One bag slot: no is the 1-based slot number, id and num are filled by DispWait, selected is
    /// the empty-slot visual, decision the filled-slot visual, and extension an optional object
    /// shown only while the slot is disabled.
    /// </summary>
    class ItemSlot
    {
        public int no;
        public bool enable;
        public string id;
        public int num;
        public Transform selected;
        public Transform decision;
        public Transform extension;

        public ItemSlot( int no, bool enable, Transform selected, Transform decision, Transform extension )
        {
            this.no = no;
            this.enable = enable;
            this.selected = selected;
            this.decision = decision;
            this.extension = extension;
        }
    }
    /// <summary>
    /// These lists are created empty and only get entries in InitItem and InitFood; the getters,
    /// DispWait and the update methods index them up to the GAMEDEFINE maximum, and Unload sets
    /// them to null.
    /// </summary>
    private List<ItemSlot> m_ItemSlotList = new List<ItemSlot>( GAMEDEFINE.BAGGAGE_ITEM_MAX );
    private List<ItemSlot> m_FoodSlotList = new List<ItemSlot>( GAMEDEFINE.BAGGAGE_FOOD_MAX );

    /// <summary>
    /// Each flag is set when DispWait starts that panel's open animation and cleared by the panel's
    /// callback when it receives the "open" tag, or by DispOffWait.
    /// </summary>
    private bool m_MemberAnime = false;
    private bool m_ItemAnime = false;
    private bool m_FoodAnime = false;

    /// <summary>
    /// One gauge per party position; index i belongs to the member that GetMember returns for
    /// position i + 1.
    /// </summary>
    private List<euiGauge> m_GaugeHpList = new List<euiGauge> ();
    private List<euiGauge> m_GaugeExpList = new List<euiGauge> ();

    /// <summary>
    /// バッグアイテム.
    /// </summary>
    public List<infoItem> ItemSlotList
    {
        get
        {
            // Builds a new list on each call, skipping disabled slots, empty ids and zero counts;
            // slots (A,2), (empty,0), (B,0), (C,1) give A×2 and C×1.
            List<infoItem> tmpList = new List<infoItem> ();
            for ( int i = 0; i < GAMEDEFINE.BAGGAGE_ITEM_MAX; ++i )
            {
                if ( !m_ItemSlotList [ i ].enable )  continue;
                if ( string.IsNullOrEmpty ( m_ItemSlotList [ i ].id ) )  continue;
                if ( m_ItemSlotList [ i ].num == 0 )  continue;
                tmpList.Add ( new infoItem ( m_ItemSlotList [ i ].id, m_ItemSlotList [ i ].num, null ) );
            }
            return tmpList;
        }
    }
    /// <summary>
    /// バッグ食材.
    /// </summary>
    public List<string> FoodSlotList
    {
        get
        {
            // Returns only the ids of the usable food slots; the counts are not kept.
            List<string> foodItemList = new List<string> ();
            for ( int i = 0; i < GAMEDEFINE.BAGGAGE_FOOD_MAX; ++i )
            {
                if ( !m_FoodSlotList [ i ].enable )  continue;
                if ( string.IsNullOrEmpty ( m_FoodSlotList [ i ].id ) )  continue;
                if ( m_FoodSlotList [ i ].num == 0 )  continue;
                foodItemList.Add ( m_FoodSlotList [ i ].id );
            }
            return foodItemList;
        }
    }

    /// <summary>
    /// 終了
    /// </summary>
    protected override void FinalizeScene ()
    {
        // Everything this scene loaded is released through Unload when it ends.
        Unload ();
    }

    /// <summary>
    /// メインループ
    /// </summary>
    protected override IEnumerator SceneMain ()
    {
        // Scales the root evenly on all three axes by the screen scale.
        m_transform.localScale = new Vector3 ( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );

        // DispWait loops until this flag becomes true at the end of this coroutine.
        isInit = false;

        // Load skips any UI object that preLoad has already started, so nothing is requested
        // twice.
        Load ();

        // Each wait yields only for an object still loading; objects that are already loaded go
        // straight through.
        if ( !m_MemberUi.isLoaded ) { yield return WaitLoadObject ( m_MemberUi ); }
        if ( !m_ItemUi.isLoaded ) { yield return WaitLoadObject ( m_ItemUi ); }
        if ( !m_FoodUi.isLoaded ) { yield return WaitLoadObject ( m_FoodUi ); }
        if ( !m_ButtonUi.isLoaded ) { yield return WaitLoadObject ( m_ButtonUi ); }

        foreach ( euiGauge gauge in m_GaugeHpList ) { if ( !gauge.isLoaded ) { yield return gauge.WaitLoad (); } }
        foreach ( euiGauge gauge in m_GaugeExpList ) { if ( !gauge.isLoaded ) { yield return gauge.WaitLoad (); } }

        // ロードエラー処理.
        if ( m_MemberUi.isError ) { EndScene (); yield break; }
        // Errors are checked only after every load above has finished. Ending here leaves isInit
        // false, so a DispWait that is already running keeps waiting.
        if ( m_ItemUi.isError ) { EndScene (); yield break; }
        if ( m_FoodUi.isError ) { EndScene (); yield break; }
        if ( m_ButtonUi.isError ) { EndScene (); yield break; }

        foreach ( euiGauge gauge in m_GaugeHpList ) { if ( gauge.isError ) { EndScene (); yield break; } }
        foreach ( euiGauge gauge in m_GaugeExpList ) { if ( gauge.isError ) { EndScene (); yield break; } }

        while ( !SingletonMonoBehaviour<dbMember>.instance.IsValid () ) yield return new WaitForEndOfFrame ();
        // The Init calls run only after the member database reports valid. InitItem and InitFood
        // must add their slots before isInit is set, because DispWait writes into those lists as
        // soon as it sees the flag.
        InitMember ();
        InitItem ();
        InitFood ();
        InitButton ();

        isInit = true;
    }

    /// <summary>
    /// 表示切り替え
    /// </summary>
    protected override void SetVisible ( bool visible )
    {
        // Setting the same visibility again does nothing, so DispWait cannot be started twice and
        // DispOffWait cannot run twice in a row.
        if ( m_visible == visible )  return;
        m_visible = visible;

        if ( visible == true )
        {
            // Raises the load priority of every UI object and sprite this scene uses, since it is
            // now on screen.
            ChangeLoadPriority ( m_MemberUi );
            ChangeLoadPriority ( m_ItemUi );
            ChangeLoadPriority ( m_FoodUi );
            ChangeLoadPriority ( m_ButtonUi );

            ChangeSpriteLoadPriority ( m_nguiSpriteList );

            // Only one DispWait runs at a time; it clears this field when it finishes, so a
            // non-null value means the opening sequence is still running.
            if ( m_DispWaitCor == null )
            {
                m_DispWaitCor = DispWait ();
                CoroutineMng.Start ( m_DispWaitCor );
            }
        }
        else
        {
            if ( m_DispWaitCor != null )
            {
                // Hiding in the middle of the opening stops it at once; DispOffWait then closes
                // every panel and lifts the blackout.
                CoroutineMng.Stop ( m_DispWaitCor );
                m_DispWaitCor = null;
            }

            // 表示削除.
            DispOffWait ();
        }
    }

    /// <summary>
    /// 表示開始
    /// </summary>
    private IEnumerator m_DispWaitCor = null;

    /// <summary>
    /// 表示開始
    /// </summary>
    private IEnumerator DispWait ()
    {
        // 画面表示を即座にブラックアウトする.
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut ( this, 1.0f, 0.375f );

        while ( !isInit )  yield return null;

        // バッグの設定からアイテムスロット状態を復元する.
        for ( int slot = 0; slot < GAMEDEFINE.BAGGAGE_ITEM_MAX; slot++ )
        {
            // For each item slot, the saved bag item is kept only if the user still owns it, and
            // its count is capped at the owned count. Saved 5 with 3 owned gives 3; an item the
            // user no longer has leaves the slot with a null id and 0.
            string itemId = null;
            int itemNum = 0;
            infoItem slotItem = SingletonMonoBehaviour<dbUser>.instance.GetBaggageItem ( slot );
            if ( slotItem != null )
            {
                infoItem userItem = SingletonMonoBehaviour<dbUser>.instance.GetItem ( slotItem.mItem.id );
                if ( userItem != null )
                {
                    itemId = slotItem.mItem.id;
                    if ( slotItem.num > userItem.num )
                    {
                        itemNum = userItem.num;
                    }
                    else
                    {
                        itemNum = slotItem.num;
                    }
                }
            }
            m_ItemSlotList [ slot ].id = itemId;
            m_ItemSlotList [ slot ].num = itemNum;
        }

        // バッグの設定から食材の状態を復元する.
        for ( int slot = 0; slot < GAMEDEFINE.BAGGAGE_FOOD_MAX; slot++ )
        {
            string itemId = null;
            int itemNum = 0;
            // GetBaggageFood takes no slot index, so every food slot reads the same saved food; as
            // with items, its count is capped at the owned count.
            infoItem slotFood = SingletonMonoBehaviour<dbUser>.instance.GetBaggageFood ();
            if ( slotFood != null )
            {
                infoItem userFood = SingletonMonoBehaviour<dbUser>.instance.GetItem ( slotFood.mItem.id );
                if ( userFood != null )
                {
                    if ( userFood.num > 0 )
                    {
                        itemId = slotFood.mItem.id;
                        if ( slotFood.num > userFood.num )
                        {
                            itemNum = userFood.num;
                        }
                        else
                        {
                            itemNum = slotFood.num;
                        }
                    }
                    else {
                        // When the user owns none of the saved food, it is removed from the saved
                        // bag, so the slot stays empty now and on later visits.
                        SingletonMonoBehaviour<dbUser>.instance.ClrBaggageFood ();
                    }
                }
            }

            m_FoodSlotList [ slot ].id = itemId;
            m_FoodSlotList [ slot ].num = itemNum;
        }

        // The UI is refreshed only after every id and count is set; UpdateItemSlot also loads each
        // item's icon sprite.
        UpdateItemSlot ( m_ItemSlotList, GAMEDEFINE.BAGGAGE_ITEM_MAX );
        UpdateItemSlot ( m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX );
        UpdateFoodInfo ( m_FoodSlotList, GAMEDEFINE.BAGGAGE_FOOD_MAX );
        UpdatePartyMember ();

        // The opening is staggered: the button and member panels open together, the item panel 0.2
        // s later and the food panel 0.2 s after that, each with its own sound; each flag is set
        // as its animation starts.
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_OPEN_FRIEND", -1.0f, -1.0f );
        uiUtil.PlayAnim ( transButton, "open" );

        uiUtil.PlayAnim ( transMember, "open" );
        m_MemberAnime = true;
        yield return new WaitForSeconds ( 0.2f );

        SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_OPEN_INVENTORY", -1.0f, -1.0f );
        uiUtil.PlayAnim ( transItem, "open" );
        m_ItemAnime = true;
        yield return new WaitForSeconds ( 0.2f );

        SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_OPEN_COOK", -1.0f, -1.0f );
        uiUtil.PlayAnim ( transFood, "open" );
        m_FoodAnime = true;

        // Clearing the field marks the sequence as done; IsPlayOpenAnim turns false once every
        // panel callback has also reported "open".
        m_DispWaitCor = null;
    }

    /// <summary>
    /// 表示終了
    /// </summary>
    private void DispOffWait ()
    {
        // Runs in a single step: each panel plays its close animation and is then deactivated
        // right away, and the fade-in follows.
        uiUtil.PlayAnim ( transMember, "close" );
        uiUtil.PlayAnim ( transItem, "close" );
        uiUtil.PlayAnim ( transFood, "close" );
        uiUtil.PlayAnim ( transButton, "close" );

        // The flags are cleared here directly because the animation callbacks only clear them on
        // the "open" tag.
        m_MemberAnime = false;
        m_ItemAnime = false;
        m_FoodAnime = false;

        uiUtil.SetActive ( transMember, false );
        uiUtil.SetActive ( transItem, false );
        uiUtil.SetActive ( transFood, false );
        uiUtil.SetActive ( transButton, false );

        // ブラックアウトを解除する.
        SingletonMonoBehaviour<nguiMng>.instance.FadeIn ( this, 0.375f );
    }

    /// <summary>
    /// 表示アクティブチェック
    /// </summary>
    public override bool IsActive ()
    {
        // Whether the scene is active is judged from the member panel alone.
        return uiUtil.IsActive ( m_MemberUi );
    }

    /// <summary>
    /// 準備ロード開始
    /// </summary>
    public void preLoad ()
    {
        // Starts the four UI loads ahead of SceneMain; it uses the same null guards as Load, so
        // each object is requested only once.
        if ( m_MemberUi == null ) m_MemberUi = LoadObject ( "Starting_Confirm01_UI" );
        if ( m_ItemUi == null ) m_ItemUi = LoadObject ( "Starting_Confirm02_UI" );
        if ( m_FoodUi == null ) m_FoodUi = LoadObject ( "Starting_Confirm03_UI" );
        if ( m_ButtonUi == null ) m_ButtonUi = LoadObject ( "Starting_Btn_UI" );
    }

    #region Load,Unload,Initialize

    /// <summary>
    /// ・ロード.
    /// </summary>
    private void Load ()
    {
        if ( m_MemberUi == null ) m_MemberUi = LoadObject ( "Starting_Confirm01_UI" );
        if ( m_ItemUi == null ) m_ItemUi = LoadObject ( "Starting_Confirm02_UI" );
        if ( m_FoodUi == null ) m_FoodUi = LoadObject ( "Starting_Confirm03_UI" );
        if ( m_ButtonUi == null ) m_ButtonUi = LoadObject ( "Starting_Btn_UI" );

        // Adds one HP and one EXP gauge per party position at index i; InitMember and
        // UpdatePartyMember depend on this order.
        for ( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i )
        {
            euiGauge gaugeHp = AddLayout<euiGauge> ( null );
            gaugeHp.Load ( euiGauge.GaugeType.HP );
            m_GaugeHpList.Add ( gaugeHp );

            euiGauge gaugeExp = AddLayout<euiGauge> ( null );
            gaugeExp.Load ( euiGauge.GaugeType.EXP );
            m_GaugeExpList.Add ( gaugeExp );
        }
        // The member at the last party position has its face image prepared here, and Unload
        // releases it with the same call.
        entityMember player = SingletonMonoBehaviour<dbMember>.instance.GetMember ( 1, GAMEDEFINE.PARTY_MEMBER_MAX );
        if ( player != null ) { player.UpdateFaceImage (); }

        // The two mark sprites load with priority 50; item icons load later with priority 10.
        LoadSpriteAndAddList ( SupportMark, 50 );
        LoadSpriteAndAddList ( NpcMark, 50 );
    }

    /// <summary>
    /// ・アンロード.
    /// </summary>
    private void Unload ()
    {
        DestroyObject ( ref m_MemberUi );
        DestroyObject ( ref m_ItemUi );
        DestroyObject ( ref m_FoodUi );
        DestroyObject ( ref m_ButtonUi );

        // Each gauge is unloaded before its list is dropped; setting the list to null makes a
        // second Unload skip it.
        if ( m_GaugeHpList != null ) { m_GaugeHpList.ForEach ( gauge => gauge.Unload () ); m_GaugeHpList.Clear (); m_GaugeHpList = null; }
        if ( m_GaugeExpList != null ) { m_GaugeExpList.ForEach ( gauge => gauge.Unload () ); m_GaugeExpList.Clear (); m_GaugeExpList = null; }

        UnloadSprites ( ref m_nguiSpriteList );

        entityMember player = SingletonMonoBehaviour<dbMember>.instance.GetMember ( 1, GAMEDEFINE.PARTY_MEMBER_MAX );
        if ( player != null ) { player.UnloadFaceImage (); }

        if ( m_ItemSlotList != null )
        {
            m_ItemSlotList.Clear (); m_ItemSlotList = null;
        }
        if ( m_FoodSlotList != null )
        {
            m_FoodSlotList.Clear (); m_FoodSlotList = null;
        }
    }

    private void LoadSpriteAndAddList ( string spritename, int priority )
    {
        // Empty names are ignored, and the Contains check means an icon used by several slots is
        // loaded and listed only once.
        if ( string.IsNullOrEmpty ( spritename ) )  return;

        if ( m_nguiSpriteList == null )
            m_nguiSpriteList = new List<string> ();

        if ( m_nguiSpriteList.Contains ( spritename ) == false )
        {
            LoadSprite ( spritename, priority );
            m_nguiSpriteList.Add ( spritename );
        }
    }

    /// <summary>
    /// ・初期化.
    /// </summary>
    private void InitMember ()
    {
        //-----------------------
        // パーティーメンバー.
        //-----------------------
        m_MemberUi.Instantiate ( gameObject );
        // The member, item and food panels all sit at the same offset of 40 on the y axis.
        Transform trans = transMember = m_MemberUi.transform;
        trans.localPosition = new Vector3 ( 0.0f, 40.0f );

        // Registers the three animation states; the callback receives the tag of each animation
        // that ends.
        uiUtil.InitAnim ( trans, new string [ 3 ] {
            "idle_out",
            "open",
            "close",
        } );
        uiUtil.RegisterAnimCallBack ( trans, OnEndMemberWindowAnim );


        // For position i the gauges start with placeholder values and go under Status_Offset{i+1},
        // so i = 0 uses Status_Offset1/HP_Set and EXP_Set. UpdatePartyMember sets the real values
        // later.
        for ( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i )
        {
            m_GaugeHpList [ i ].Init ( 0, 1, 1, null, -1.0f );
            m_GaugeExpList [ i ].Init ( 0, 1, 1, null, -1.0f );

            uiUtil.SetParent ( m_GaugeHpList [ i ].trans, trans.FindChild ( "Offset/Paper1/Status_Offset" + ( i + 1 ) + "/HP_Set" ) );
            uiUtil.SetParent ( m_GaugeExpList [ i ].trans, trans.FindChild ( "Offset/Paper1/Status_Offset" + ( i + 1 ) + "/EXP_Set" ) );

            m_GaugeHpList [ i ].trans.localPosition = new Vector3 ( 0.0f, -6.0f );
            m_GaugeExpList [ i ].trans.localPosition = new Vector3 ( 0.0f, -37.0f );

            m_GaugeHpList [ i ].width = 125;
            m_GaugeExpList [ i ].width = 125;

            // The gauges are placed one depth above that position's Back{i+1} background so they
            // draw over it.
            UIWidget uiBg = trans.FindChild ( "Offset/Paper1/Back_Offset/Back" + ( i + 1 ) ).GetComponent<UIWidget> ();
            uiUtil.SetDepth ( m_GaugeHpList [ i ].trans, uiBg.depth + 1 );
            uiUtil.SetDepth ( m_GaugeExpList [ i ].trans, uiBg.depth + 1 );

            m_GaugeHpList [ i ].Disp ();
            m_GaugeExpList [ i ].Disp ();
        }

        uiUtil.SetLabelMsg ( trans, "Offset/Paper1/Head Label", "SYS_DUNGEON_THIS_FRIEND" );
        uiUtil.SetLabelMsg ( trans, "Offset/Paper1/Pr_Chara4/Friend_Mark/Friend_Label", "SYS_FRIEND" );

        // Kept hidden until DispWait opens it.
        uiUtil.SetActive ( trans, false );
    }

    /// <summary>
    /// ・初期化.
    /// </summary>
    private void InitItem ()
    {
        //-------------------
        // アイテム所持数.
        //-------------------
        m_ItemUi.Instantiate ( gameObject );
        Transform trans = transItem = m_ItemUi.transform;
        trans.localPosition = new Vector3 ( 0.0f, 40.0f );

        ItemSlot slot;
        // Four item slots are created, all enabled; slots 3 and 4 carry the Slot_Ex1 and Slot_Ex2
        // extension objects, which UpdateItemSlot shows only for disabled slots.
        slot = new ItemSlot ( 1, true, trans.FindChild ( "Offset/Slot_Item/Slot1_Select" ), trans.FindChild ( "Offset/Slot_Item/Slot1" ), null );
        m_ItemSlotList.Add ( slot );
        slot = new ItemSlot ( 2, true, trans.FindChild ( "Offset/Slot_Item/Slot2_Select" ), trans.FindChild ( "Offset/Slot_Item/Slot2" ), null );
        m_ItemSlotList.Add ( slot );
        slot = new ItemSlot ( 3, true, trans.FindChild ( "Offset/Slot_Item/Slot3_Select" ), trans.FindChild ( "Offset/Slot_Item/Slot3" ), trans.FindChild ( "Offset/Slot_Item/Slot_Ex1" ) );
        m_ItemSlotList.Add ( slot );
        slot = new ItemSlot ( 4, true, trans.FindChild ( "Offset/Slot_Item/Slot4_Select" ), trans.FindChild ( "Offset/Slot_Item/Slot4" ), trans.FindChild ( "Offset/Slot_Item/Slot_Ex2" ) );
        m_ItemSlotList.Add ( slot );

        uiUtil.InitAnim ( trans, new string [ 3 ] {
            "idle_out",
            "open",
            "close",
        } );
        uiUtil.RegisterAnimCallBack ( trans, OnEndItemWindowAnim );

        uiUtil.SetLabelMsg ( trans, "Offset/Paper2/Head Label", "SYS_DUNGEON_ITEM_TAKE" );
        uiUtil.SetActive ( trans, false );
    }

    /// <summary>
    /// ・初期化.
    /// </summary>
    private void InitFood ()
    {
        //---------------------
        // 料理表示
        //---------------------
        m_FoodUi.Instantiate ( gameObject );
        Transform trans = transFood = m_FoodUi.transform;
        trans.localPosition = new Vector3 ( 0.0f, 40.0f );

        // The food panel has a single slot.
        ItemSlot slot = new ItemSlot ( 1, true, trans.FindChild ( "Offset/Slot_food/Slot1_Select" ), trans.FindChild ( "Offset/Slot_food/Slot1" ), null );
        m_FoodSlotList.Add ( slot );

        uiUtil.InitAnim ( trans, new string [ 3 ] {
            "idle_out",
            "open",
            "close",
        } );
        uiUtil.RegisterAnimCallBack ( trans, OnEndFoodWindowAnim );

        uiUtil.SetLabelMsg ( trans, "Offset/Paper3/Head Label", "SYS_DUNGEON_FOOD_TAKE" );

        // The food count label is fixed at "1" and is never updated from the slot's num.
        uiUtil.SetLabelMsg ( trans, "Offset/Slot_food/Slot1/Num_Label", "1" );
        uiUtil.SetActive ( trans, false );
    }


    /// <summary>
    /// ・初期化.
    /// </summary>
    private void InitButton ()
    {
        m_ButtonUi.Instantiate ( gameObject );
        Transform trans = transButton = m_ButtonUi.transform;
        uiUtil.SetActive ( trans, false );

        trans.localPosition = new Vector3 ( 0, 13.0f );
        // The start button gets a touch handler only when the dungeon scene is found, and that
        // scene's OnTouchStart handles it; the back button is always hidden here.
        euiDungeon sceneDungeon = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeon> ();
        if ( sceneDungeon != null )
        {
            euiButton.AddTouchEvent ( trans, "Offset/Btn_Set/Button_Start/Btn_Yellow", sceneDungeon.OnTouchStart );
        }
        uiUtil.SetActive ( trans, "Offset/Btn_Set/Button_Back", false );

        // The button panel has no idle_out state and no callback, so it never affects
        // IsPlayOpenAnim.
        uiUtil.InitAnim ( trans, new string [ 2 ] { "open", "close", } );

        uiUtil.SetLabelMsg ( trans, "Offset/Btn_Set/Button_Start/Btn_Yellow/Start_Label", "SYS_NAVI_OPE_TEXT_START" );
    }
    #endregion

    #region Update Status

    /// <summary>
    /// パーティー状況の更新.
    /// </summary>
    private void UpdatePartyMember ()
    {
        // 自分.
        Transform trans = transMember.FindChild ( "Offset/Paper1" );
        // Position no + 1 of the party; positions with no member have their portrait and status
        // hidden.
        for ( int no = 0; no < GAMEDEFINE.PARTY_MEMBER_MAX; ++no )
        {
            entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember ( 1, no + 1 );
            if ( member == null )
            {
                uiUtil.SetActive ( trans, "Pr_Chara" + ( no + 1 ), false );
                uiUtil.SetActive ( trans, "Status_Offset" + ( no + 1 ), false );
            }
            else
            {
                // The HP number shows maxhp and the level number shows the level, both taken from
                // this equipment-adjusted parameter object.
                workObject tmp_param = member.CreateWorkEquipParamData();

                uiUtil.SetActive ( trans, "Pr_Chara" + ( no + 1 ), true );
                uiUtil.SetActive ( trans, "Status_Offset" + ( no + 1 ), true );

                uiUtil.SetSprite ( trans, "Pr_Chara" + ( no + 1 ) + "/Face_Img", member.faceImage, true );
                uiUtil.SetLabelText ( trans, "Pr_Chara" + ( no + 1 ) + "/Name Label", member.name );

                //hp
                uiUtil.SetLabelMsg ( trans, "Status_Offset" + ( no + 1 ) + "/HP_Set/HP_St_Label", "SYS_LABEL_HP" );
                uiUtil.SetLabelText ( trans, "Status_Offset" + ( no + 1 ) + "/HP_Set/HP_Num_Label", tmp_param.maxhp.ToString () );
                euiGaugeUtil.SetValueHP ( m_GaugeHpList [ no ], member, false, 1 );

                //exp
                uiUtil.SetLabelMsg ( trans, "Status_Offset" + ( no + 1 ) + "/EXP_Set/EXP_St_Label", "SYS_LABEL_LV" );
                uiUtil.SetLabelText ( trans, "Status_Offset" + ( no + 1 ) + "/EXP_Set/EXP_Num_Label", tmp_param.mLevel.level.ToString () );
                euiGaugeUtil.SetValueExp ( m_GaugeExpList [ no ], member, false );

                // Only the last position shows marks: the friend mark appears when friendReq is
                // false and the userid lacks the "SPT_" prefix. An "SPT_" id hides the friend mark
                // and gets NpcMark; any other id gets SupportMark.
                if ( no == GAMEDEFINE.PARTY_MEMBER_MAX - 1 )
                {
                    uiUtil.SetActive ( trans, "Pr_Chara4/Friend_Mark", !member.friendReq && !member.userid.StartsWith ( "SPT_" ) );
                    if ( member.userid.StartsWith ( "SPT_" ) )
                    {
                        uiUtil.SetSprite ( trans, "Pr_Chara4/Support_Mark", NpcMark );
                    }
                    else 
                        uiUtil.SetSprite ( trans, "Pr_Chara4/Support_Mark", SupportMark );
                }
            }
        }
    }

    /// <summary>
    /// アイテムスロット更新.
    /// </summary>
    /// <param name="slot">スロット情報</param>
    private void UpdateItemSlot ( List<ItemSlot> slot, int max )
    {
        // Each slot ends in one of three states. Disabled shows the extension and hides both
        // visuals; enabled and empty shows the selected visual with the nothing message; filled
        // shows the decision visual with name, count and icon.
        for ( int index = 0; index < max; ++index )
        {
            if ( !slot [ index ].enable )
            {
                if ( slot [ index ].extension != null )
                {
                    uiUtil.SetActive ( slot [ index ].extension, true );
                }
                uiUtil.SetActive ( slot [ index ].selected, false );
                uiUtil.SetActive ( slot [ index ].decision, false );
            }
            else
            {
                if ( slot [ index ].extension != null )
                {
                    uiUtil.SetActive ( slot [ index ].extension, false );
                }

                if ( string.IsNullOrEmpty ( slot [ index ].id ) )
                {
                    uiUtil.SetActive ( slot [ index ].selected, true );
                    uiUtil.SetActive ( slot [ index ].decision, false );

                    Transform select_label_trans = slot [ index ].selected.FindChild ( "Select_Label" );
                    if ( select_label_trans != null ) { uiUtil.SetLabelMsg ( select_label_trans, "SYS_DUNGEON_ITEM_NOTHING" ); }
                }
                else
                {
                    uiUtil.SetActive ( slot [ index ].selected, false );
                    uiUtil.SetActive ( slot [ index ].decision, true );

                    // The name and count labels are written only when the Name_Label child exists;
                    // the icon is set either way.
                    Transform label_trans = slot [ index ].decision.FindChild ( "Name_Label" );
                    if ( label_trans != null )
                    {
                        uiUtil.SetLabelMsg ( slot [ index ].decision, "Name_Label", slot [ index ].id );
                        uiUtil.SetLabelText ( slot [ index ].decision, "Num_Label", slot [ index ].num.ToString () );
                    }

                    // The icon sprite is named by the item id and recorded in the sprite list, so
                    // Unload releases it.
                    LoadSpriteAndAddList ( slot [ index ].id, 10 );

                    uiUtil.SetSprite ( slot [ index ].decision, "Icon_Item", slot [ index ].id );
                }
            }
        }
    }

    /// <summary>
    /// 食材情報更新.
    /// </summary>
    /// <param name="slot">スロット情報</param>
    private void UpdateFoodInfo ( List<ItemSlot> slot, int max )
    {
        // Sets the food panel text: an empty slot shows the null messages, otherwise the title is
        // the food id and the body is the food master's message with both half-width and
        // full-width spaces turned into line breaks, so "A B" becomes "A\nB".
        for ( int index = 0; index < max; ++index )
        {
            // Disabled slots leave the text untouched; when several slots are enabled, the last
            // one written wins.
            if ( !slot [ index ].enable )  continue;

            if ( string.IsNullOrEmpty ( slot [ index ].id ) )
            {
                 uiUtil.SetLabelMsg ( slot [ index ].selected, "Select_Label", "SYS_DUNGEON_FOOD_NOTHING" );
                 uiUtil.SetLabelMsg ( transFood, "Offset/Paper3/Food_Txt/Txttitle Label", "SYS_NULL" );
                 uiUtil.SetLabelMsg ( transFood, "Offset/Paper3/Food_Txt/Txt Label", "SYS_NULL" );
                continue;
            }

            uiUtil.SetLabelMsg ( transFood, "Offset/Paper3/Food_Txt/Txttitle Label", slot [ index ].id );

            entityFoodMaster foodMaster = SingletonMonoBehaviour<dbFoodMaster>.instance.Get ( slot [ index ].id );
            string msg = SingletonMonoBehaviour<msgMng>.instance.GetMsg ( foodMaster.invokeMsgId );
            msg = msg.Replace ( " ", "\n" ).Replace ( "　", "\n" );
            uiUtil.SetLabelMsg ( transFood, "Offset/Paper3/Food_Txt/Txt Label", msg );
        }
    }
    #endregion

    #region アニメ終了
    /// <summary>
    /// メンバーウィンドウのアニメ終了
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="tag"></param>
    private void OnEndMemberWindowAnim ( GameObject obj, string tag )
    {
        // Only the end of "open" clears the flag; the end of "close" is ignored.
        if ( tag == "open" )
        {
            m_MemberAnime = false;
        }
    }

    /// <summary>
    /// アイテム扉のアニメ終了
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="tag"></param>
    private void OnEndItemWindowAnim ( GameObject obj, string tag )
    {
        if ( tag == "open" )
        {
            m_ItemAnime = false;
        }
    }

    /// <summary>
    /// 料理扉のアニメ終了
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="tag"></param>
    private void OnEndFoodWindowAnim ( GameObject obj, string tag )
    {
        if ( tag == "open" )
        {
            m_FoodAnime = false;
        }
    }
    #endregion

    /// <summary>
    /// アニメ中かどうか
    /// </summary>
    /// <returns></returns>
    public override bool IsPlayOpenAnim ()
    {
        // True while DispWait is still running or any panel's open animation has not yet reported
        // its end.
        return m_MemberAnime || m_ItemAnime || m_FoodAnime || m_DispWaitCor != null;
    }
}
