/*
 * Runs a popup where the player picks how many times to exchange points for one trade entry
 * (m_data), confirms, sends the exchange request and sees the result. SceneMain loads the popup
 * and speech-bubble prefabs, an item-detail scene and an icon, waits until they are ready, and
 * then Init builds three panels from the one popup prefab: quantity, confirm and complete.
 * SetVisible starts WaitVisible, which waits for init, works out the quantity limits from the
 * player's free inventory space, and opens the quantity panel. Touch callbacks move between the
 * panels and share m_tradeNum, the two limits, the per-trade unit counts and m_nowPoint.
 * OnTouchConfirmOK sends TradeExchange, and OpenComplete applies the returned items locally and
 * subtracts the spent points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiTradePointPopup : euiBaseCommon {

    /// <summary>
    /// Holds the quantity panel's parts: the count display, the needed-points row, a second row
    /// built by copying that row for the points held, and the confirm, plus and minus buttons. The
    /// plus and minus colliders are kept so UpdateNum can turn presses off at the limits as well as
    /// graying the sprites.
    /// </summary>
    private class NUM
    {
        public GameObject       obj;
        public EarthUILabel     labelCount1;
        public EarthUILabel     labelCount2;
        public EarthUILabel     labelNeedItem;
        public EarthUILabel     labelNeedNum1;
        public EarthUILabel     labelNeedNum2;
        public EarthUILabel     labelNowItem;
        public EarthUILabel     labelNowNum1;
        public EarthUILabel     labelNowNum2;
        public EarthUISprite    sprBtn;
        public EarthUISprite    sprBtnP;
        public EarthUISprite    sprBtnM;
        public BoxCollider      boxBtnP;
        public BoxCollider      boxBtnM;
    };

    /// <summary>
    /// Holds the confirm panel's parts: the message line, the needed-points row and the held-points
    /// row, each filled by OpenConfirm.
    /// </summary>
    private class CONFIRM
    {
        public GameObject       obj;
        public EarthUILabel     labelMsg;
        public EarthUILabel     labelNeedItem;
        public EarthUILabel     labelNeedNum1;
        public EarthUILabel     labelNeedNum2;
        public EarthUILabel     labelNowItem;
        public EarthUILabel     labelNowNum1;
        public EarthUILabel     labelNowNum2;
    };

    /// <summary>
    /// Holds the complete panel's parts: the result message and the points held after the exchange,
    /// filled by OpenComplete.
    /// </summary>
    private class COMPLETE
    {
        public GameObject       obj;
        public EarthUILabel     labelMsg;
        public EarthUILabel     labelNowItem;
        public EarthUILabel     labelNowNum1;
        public EarthUILabel     labelNowNum2;
    };

    /// <summary>
    /// OpenComplete calls UpdateFotter on this after a successful exchange, so it has to be
    /// assigned before a trade can finish.
    /// </summary>
    public euiTradePoint    m_euiParent;

    /// <summary>
    /// Read for itemId, needItemNum and id by WaitVisible, UpdateNum, the OK handlers and
    /// OpenComplete, so it must be set before the popup is made visible. The back and complete
    /// handlers set it to null.
    /// </summary>
    public entityTradeMast      m_data;
    private int                 m_tradeNum      = 0;        // 交換数
    /// <summary>
    /// Compared against m_tradeNum times m_increaseNum1. It is capped at 999 and starts at 0, which
    /// leaves no trade possible until WaitVisible sets it.
    /// </summary>
    private int                 m_tradeNumMax1  = 0;        // 所持数上限
    /// <summary>
    /// Compared against m_tradeNum times m_increaseNum2. It is 999 when the item adds nothing that
    /// uses this kind of space.
    /// </summary>
    private int                 m_tradeNumMax2  = 0;        // カテゴリ上限
    /// <summary>
    /// Filled from the count of item ITMG0009, which is what each trade spends (needItemNum per
    /// trade).
    /// </summary>
    private int                 m_nowPoint      = 0;        // 所持ポイント
    /// <summary>
    /// WaitVisible resets this to 1, and nothing else in this class changes it, so m_tradeNumMax1
    /// is in effect compared to m_tradeNum itself.
    /// </summary>
    private int                 m_increaseNum1  = 1;        // 増加数
    /// <summary>
    /// WaitVisible counts this as the number of initial skills on the traded equipment, so it can
    /// be checked against the free skill space in m_tradeNumMax2. It stays 0 for anything else, and
    /// 0 makes that limit always pass.
    /// </summary>
    private int                 m_increaseNum2  = 1;        // 増加個数
    /// <summary>
    /// Stays null when dbItem has no entry for the item. In that case both limits stay 0 and the
    /// plus-button bubble keeps its previous text.
    /// </summary>
    private entityItem          m_entItem       = null;

    private NUM                     m_num       = new NUM();
    private CONFIRM                 m_confirm   = new CONFIRM();
    private COMPLETE                m_complete  = new COMPLETE();

    /// <summary>
    /// Popup prefab with the quantity, confirm and complete panels as children.
    /// </summary>
    private nguiObject              m_nguiPopup     = null;
    /// <summary>
    /// Bubble placed above the confirm button, shown when the exchange can't go ahead.
    /// </summary>
    private nguiObject              m_nguiHukidashi = null;
    /// <summary>
    /// Plain copy of the bubble above the plus button. It is created with Instantiate, so
    /// FinalizeScene destroys it directly instead of passing it to UnloadObject.
    /// </summary>
    private GameObject              m_nguiHukidashi2= null;

    /// <summary>
    /// Item-detail scene shown inside the quantity panel, positioned per item category by
    /// WaitVisible.
    /// </summary>
    private euiItemDetail           m_detail        = null;
    /// <summary>
    /// Item icon, reparented into the confirm panel so it only shows there.
    /// </summary>
    private euiIconItem             m_icon;

    //-----------------------------------------------------------------
    /**
    shutdown
    */
    protected override void FinalizeScene()
    {
        // Stops the visibility and long-press coroutines first, so neither runs on a later frame
        // against the objects unloaded below.
        FinalizeCoroutineAll();

        UnloadObject(ref m_nguiPopup);
        UnloadObject(ref m_nguiHukidashi);
        if (m_nguiHukidashi2 != null)
        {
            Destroy(m_nguiHukidashi2);
        }

        // The detail scene has its own lifetime, so it is ended through EndScene rather than
        // destroyed here.
        if (m_detail != null) { m_detail.EndScene(); m_detail = null; }
        if (m_icon != null)
        {
            m_icon.Unload();
            m_icon = null;
        }

        // Destroys this popup's own GameObject after its resources are released. m_isPlay is
        // cleared last.
        Destroy(gameObject);

        m_isPlay = false;
    }

    /**
    コルーチン停止
    */
    private void FinalizeCoroutineAll()
    {
        // Both coroutine handles are cleared here, so StartVisible and the long-press handlers can
        // start fresh ones if the scene is reused.
        StopVisible();
        if (m_LongPressPlusMinusCor != null)
        {
            CoroutineMng.Stop(m_LongPressPlusMinusCor);
            m_LongPressPlusMinusCor = null;
        }
    }

    /**
    コールバック：閉じる
    */
    private void OnTouchEnd(GameObject obj)
    {
        // Gets the euiBaseMenu scene from nguiMng, turns off its animation and opens its UI
        // without animation, then ends this popup.
        euiBaseMenu euiMenu = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseMenu>();
        if (euiMenu != null)
        {
            euiMenu.SetAnim(false);
            euiMenu.UIOpenStart(false);
        }

        EndScene();
    }

    //-----------------------------------------------------------------
    /**
    全体のリソース取得
    */
    private void LoadAll()
    {
        // Both prefabs are loaded here but only instantiated in Init, once SceneMain sees isLoaded
        // on both.
        m_nguiPopup = LoadObject("Alchemy_Sell_Popup");
        m_nguiHukidashi = LoadObject("Alchemy_Gold_Fail");

        #region アイテム詳細
        // The detail scene is added at this popup's render queue. Its flags are set before
        // StartScene so they apply from the start.
        m_detail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemDetail>(m_renderQueue);
        m_detail.m_isDispImplant    = true;
        m_detail.m_TradeMode        = true;
        m_detail.StartScene();
        #endregion

        #region アイコン：アイテム
        // The icon is laid out under this popup's transform for now. GetObjectPartsConfirm later
        // reparents it into the confirm panel.
        m_icon = AddLayout<euiIconItem>(m_transform);
        m_icon.useSkillPanel = true;
        m_icon.Load();
        #endregion
    }

    /**
    ロードプライオリティ移動
    */
    private void SetLoadPriority()
    {
        // Sets the load priority of both prefabs and the detail scene to 10. Each one is
        // null-checked, so this can be called before LoadAll.
        if (m_nguiPopup != null) m_nguiPopup.ChangeLoadPriority(10);
        if (m_nguiHukidashi != null) m_nguiHukidashi.ChangeLoadPriority(10);

        if (m_detail != null) m_detail.ChangeLoadPriority(10);
    }

    /**
    メインルーチン
    */
    protected override IEnumerator SceneMain()
    {
        // m_cbUICloseFinish is pointed at EndScene so that a finished UI close ends this scene.
        m_isPlay = true;
        m_cbUICloseFinish = new cbUICloseFinish(EndScene);

        // isInit stays false until Init has built the panels. WaitVisible polls it, so a
        // SetVisible call made during loading waits instead of touching unbuilt parts.
        isInit = false;
        m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

        LoadAll();

        // ローディング完了まち
        while (!m_nguiPopup.isLoaded || !m_nguiHukidashi.isLoaded || !m_detail.isInit)
        {
            yield return new WaitForEndOfFrame();
        }

        Init();

        isInit = true;

        yield break;
    }

    //-----------------------------------------------------------------

    /**
    全体のオブジェクト作成
    */
    private void Init()
    {
        // インスタンス化
        m_nguiPopup.Instantiate(transform);
        uiUtil.SetActive(m_nguiPopup, false);

        // インスタンス化
        m_nguiHukidashi.Instantiate(transform);
        uiUtil.SetActive(m_nguiHukidashi, false);

        // GetObjectPartsNum must run before GetObjectPartsConfirm. It reparents the detail scene
        // and both bubbles, and the confirm step reparents the icon, so all shared parts end up in
        // their panels.
        GetObjectPartsNum();
        GetObjectPartsConfirm();
        GetObjectPartsComplete();

        // The open and close animations are registered here. OnEndWinAnim hides the popup once
        // close finishes.
        uiUtil.InitAnim(m_nguiPopup.transform, new string[] { "open", "close" });
        uiUtil.RegisterAnimCallBack(m_nguiPopup.transform, new EarthUIAnimator.CallBackAnimEvent(OnEndWinAnim));

        // The prefab also contains panels 01 to 04, which this popup never uses. They are
        // destroyed so only panels 05, 06 and 07 stay.
        GameObject obj;
        obj = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_Popup01_Offset");
        if (obj != null) Destroy(obj);
        obj = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_PopUp02_Offset");
        if (obj != null) Destroy(obj);
        obj = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_PopUp03_Offset");
        if (obj != null) Destroy(obj);
        obj = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_PopUp04_Offset");
        if (obj != null) Destroy(obj);
    }

    /**
    オブジェクトの取得 数量調整
    */
    private void GetObjectPartsNum()
    {
        #region オブジェクト取得
        // The quantity panel is panel 05 of the prefab. Its first label set is the needed-points
        // row.
        m_num           = new NUM();
        m_num.obj       = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_PopUp05_Offset");
        m_num.labelCount1 = euiLayoutBase.FindComponent<EarthUILabel>(m_num.obj.transform, "Popup_SlotError/Num_Box/Have_Label");
        m_num.labelCount2 = euiLayoutBase.FindComponent<EarthUILabel>(m_num.obj.transform, "Popup_SlotError/Num_Box/Static_Label");
        m_num.labelNeedItem = euiLayoutBase.FindComponent<EarthUILabel>(m_num.obj.transform, "Popup_SlotError/Label_Set/label_Message2");
        m_num.labelNeedNum1 = euiLayoutBase.FindComponent<EarthUILabel>(m_num.obj.transform, "Popup_SlotError/Label_Set/label_Num2");
        m_num.labelNeedNum2 = euiLayoutBase.FindComponent<EarthUILabel>(m_num.obj.transform, "Popup_SlotError/Label_Set/Num_Label");

        // ラベルが足りないので複製して対応する
        GameObject objDupll = GameObject.Instantiate(euiLayoutBase.FindGameObject(m_num.obj.transform, "Popup_SlotError/Label_Set")) as GameObject;
        uiUtil.SetParent(objDupll.transform, m_num.obj.transform.Find("Popup_SlotError"));
        objDupll.transform.localPosition = new Vector3(0f, -50f);
        GameObject objDelete = euiLayoutBase.FindGameObject(objDupll.transform, "label_Message1");
        Destroy(objDelete);

        m_num.labelNowItem  = euiLayoutBase.FindComponent<EarthUILabel>(objDupll.transform, "label_Message2");
        m_num.labelNowNum1  = euiLayoutBase.FindComponent<EarthUILabel>(objDupll.transform, "label_Num2");
        m_num.labelNowNum2  = euiLayoutBase.FindComponent<EarthUILabel>(objDupll.transform, "Num_Label");


        // The panel is moved up 90 units, its buttons are placed at y -307 and both window sprites
        // are enlarged to make room for the second row and the detail view.
        m_num.obj.transform.localPosition = new Vector3(0f, 90f);

        m_num.obj.transform.Find("Button_Confirm").localPosition = new Vector3(0f, -307f);
        m_num.obj.transform.Find("Button_Back").localPosition = new Vector3(-191f, -307f);

        EarthUISprite box = euiLayoutBase.FindComponent<EarthUISprite>(m_num.obj.transform, "Popup_Window/Message_InsideWin"); 
        box.SetDimensions(1000, 515);
        box = euiLayoutBase.FindComponent<EarthUISprite>(m_num.obj.transform, "Popup_Window/Message_Win"); 
        box.SetDimensions(1040, 558);
        uiUtil.SetLabelMsg(m_num.obj.transform, "Button_Back/Back_Label", "SYS_BACK");
        // Back is also registered as the back button, so the platform back action runs
        // OnTouchNumBack.
        euiButton.AddTouchEvent(m_num.obj.transform, "Button_Back", EarthUIButton.Trigger.OnRelease, OnTouchNumBack);
        euiButton.SetBackButton(m_num.obj.transform, "Button_Back");
        uiUtil.SetLabelMsg(m_num.obj.transform, "Button_Confirm/Confirm_Label", "交換する");
        euiButton.AddTouchEvent(m_num.obj.transform, "Button_Confirm", EarthUIButton.Trigger.OnRelease, OnTouchNumOK);
        m_num.sprBtn    = euiLayoutBase.FindComponent<EarthUISprite>(m_num.obj.transform, "Button_Confirm");
        // Plus and minus each get three handlers. On release, one step plus a touchtime reset. On
        // long press, the repeat coroutine. The reset sets touchtime to 0, which is what ends the
        // repeat loops in LongPressPlusMinus.
        euiButton.AddTouchEvent(m_num.obj.transform, "Popup_SlotError/Btn_Plus", EarthUIButton.Trigger.OnRelease, OnTouchNumPlus);
        euiButton.AddTouchEvent(m_num.obj.transform, "Popup_SlotError/Btn_Minus", EarthUIButton.Trigger.OnRelease, OnTouchNumMinus);
        euiButton.AddTouchEvent(m_num.obj.transform, "Popup_SlotError/Btn_Plus", EarthUIButton.Trigger.OnLongPress, OnTouchNumPlusLong);
        euiButton.AddTouchEvent(m_num.obj.transform, "Popup_SlotError/Btn_Minus", EarthUIButton.Trigger.OnLongPress, OnTouchNumMinusLong);
        euiButton.AddTouchEvent(m_num.obj.transform, "Popup_SlotError/Btn_Plus", EarthUIButton.Trigger.OnRelease, OnTouchNumResetTime);
        euiButton.AddTouchEvent(m_num.obj.transform, "Popup_SlotError/Btn_Minus", EarthUIButton.Trigger.OnRelease, OnTouchNumResetTime);
        m_num.sprBtnP   = euiLayoutBase.FindComponent<EarthUISprite>(m_num.obj.transform, "Popup_SlotError/Btn_Plus");
        m_num.sprBtnM   = euiLayoutBase.FindComponent<EarthUISprite>(m_num.obj.transform, "Popup_SlotError/Btn_Minus");
        // UpdateNum turns these colliders off when a button is at its limit, so a grayed button
        // also takes no presses.
        m_num.boxBtnP   = m_num.sprBtnP.GetComponent<BoxCollider>();
        m_num.boxBtnM   = m_num.sprBtnM.GetComponent<BoxCollider>();

        // The detail scene is shown inside the quantity panel at unit scale. WaitVisible sets its
        // height per category.
        uiUtil.SetParent(m_detail.transform, m_num.obj.transform);
        m_detail.transform.localScale = Vector3.one;
        m_detail.Disp();
        #endregion

        #region 減らすと出るフキダシ
        // The bubble is made a child of the confirm button, so it moves with the button, and
        // placed 76 units above it at double scale.
        uiUtil.SetParent(m_nguiHukidashi.transform, m_num.sprBtn.transform);
        uiUtil.SetLabelMsg(m_nguiHukidashi.transform, "Img_comment/Label", ("SYS_TRADE_NG1"));
        m_nguiHukidashi.transform.localScale = Vector3.one * 2f;
        m_nguiHukidashi.transform.localPosition = new Vector3(0f, (71f + 5f));

        // フキダシを＋ボタンの上にもだす
        m_nguiHukidashi2 = GameObject.Instantiate(m_nguiHukidashi.gameObject) as GameObject;
        uiUtil.SetParent(m_nguiHukidashi2.transform, m_num.sprBtnP.transform);
        uiUtil.SetLabelMsg(m_nguiHukidashi2.transform, "Img_comment/Label", ("SYS_TRADE_NG1"));
        m_nguiHukidashi2.transform.localScale = Vector3.one;
        m_nguiHukidashi2.transform.localPosition = new Vector3(-15f, 40f);
        box = euiLayoutBase.FindComponent<EarthUISprite>(m_nguiHukidashi2.transform, "Img_comment");
        box.SetDimensions(206, 80);
        EarthUILabel wordBox = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiHukidashi2.transform, "Img_comment/Label");
        wordBox.SetDimensions(136, 32);
        uiUtil.SetDepthMin(m_nguiHukidashi2.transform, 210);

        #endregion

        #region 固定文言
        // Fixed text on the original row, the one that kept label_Message1 when the row was
        // copied.
        uiUtil.SetLabelMsg(m_num.obj.transform, "Popup_SlotError/Label_Set/label_Message1", ("SYS_TRADE_MSG2"));
        #endregion
        
    }

    /**
    オブジェクトの取得 確認
    */
    private void GetObjectPartsConfirm()
    {
        #region オブジェクト取得
        // The confirm panel is panel 06. Its needed-points row is moved and resized so the longer
        // point total fits.
        m_confirm           = new CONFIRM();
        m_confirm.obj       = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_Popup06_Offset");
        m_confirm.labelMsg      = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Popup_TrainFinish/label_Message");
        m_confirm.labelNeedItem = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Label_set/label_Message1");
        m_confirm.labelNeedNum1 = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Label_set/label_Num1");
        m_confirm.labelNeedNum2 = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Label_set/Static_Label");
        m_confirm.labelNowItem  = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Label_set/label_Message2");
        m_confirm.labelNowNum1  = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Label_set/label_Num2");
        m_confirm.labelNowNum2  = euiLayoutBase.FindComponent<EarthUILabel>(m_confirm.obj.transform, "Label_set/Num_Label");

        EarthUISprite spr;
        spr = euiLayoutBase.FindComponent<EarthUISprite>(m_confirm.obj.transform, "Label_set/label_Panel1");
        spr.SetDimensions(670, 100);
        spr.transform.localPosition = new Vector3(-104f, -86f);
        m_confirm.labelNeedItem.transform.localPosition = new Vector3(-94f, -80f);
        m_confirm.labelNeedNum1.transform.localPosition = new Vector3(202f, -76f);
        m_confirm.labelNeedNum1.SetDimensions(160, 24);
        m_confirm.labelNeedNum2.transform.localPosition = new Vector3(206f, -86f);

        // Back is also the back button and returns to the quantity panel. Break sends the
        // exchange.
        uiUtil.SetLabelMsg(m_confirm.obj.transform, "Button_Back/Back_Label", "SYS_TRADE_BACK");
        euiButton.AddTouchEvent(m_confirm.obj.transform, "Button_Back", EarthUIButton.Trigger.OnRelease, OnTouchConfirmBack);
        euiButton.SetBackButton(m_confirm.obj.transform, "Button_Back");
        uiUtil.SetLabelMsg(m_confirm.obj.transform, "Button_Break/Break_Label", "SYS_TRADE_OK");
        euiButton.AddTouchEvent(m_confirm.obj.transform, "Button_Break", EarthUIButton.Trigger.OnRelease, OnTouchConfirmOK);

        // アイコン
        uiUtil.SetParent(m_icon.transform, m_confirm.obj.transform);
        m_icon.transform.localPosition = new Vector3(0f, 50f);

        uiUtil.SetLabelMsg(m_confirm.obj.transform, "Popup_TrainFinish/label_Title", "SYS_TRADE_TITLE2");
        #endregion
    }

    /**
    オブジェクトの取得 完了
    */
    private void GetObjectPartsComplete()
    {
        #region オブジェクト取得
        // The complete panel is panel 07. Its only button also handles the back action, so both
        // paths run OnTouchCompleteOK.
        m_complete          = new COMPLETE();
        m_complete.obj      = euiLayoutBase.FindGameObject(m_nguiPopup.transform, "Offset/Sell_Popup07_Offset");
        m_complete.labelMsg     = euiLayoutBase.FindComponent<EarthUILabel>(m_complete.obj.transform, "Popup_TrainFinish/label_Message");
        m_complete.labelNowItem = euiLayoutBase.FindComponent<EarthUILabel>(m_complete.obj.transform, "Label_set/label_Message2");
        m_complete.labelNowNum1 = euiLayoutBase.FindComponent<EarthUILabel>(m_complete.obj.transform, "Label_set/label_Num2");
        m_complete.labelNowNum2 = euiLayoutBase.FindComponent<EarthUILabel>(m_complete.obj.transform, "Label_set/Num_Label");

        uiUtil.SetLabelMsg(m_complete.obj.transform, "Button_Break/Break_Label", ("SYS_OK"));
        euiButton.AddTouchEvent(m_complete.obj.transform, "Button_Break", EarthUIButton.Trigger.OnRelease, OnTouchCompleteOK);
        euiButton.SetBackButton(m_complete.obj.transform, "Button_Break");
        #endregion
    }

    //-----------------------------------------------------------------
    //-----------------------------------------------------------------
    /**
    表示状態のセット
    */
    protected override void SetVisible(bool visible)
    {
        // Works only on an actual change. StartVisible starts no second coroutine while one is
        // pending. The pending one reads m_visible when it resumes, so a fast show then hide acts
        // on the latest value.
        if (m_visible != visible)
        {
            m_visible = visible;
            StartVisible();

            if (m_visible)
            {
                // When showing, nguiMng FadeOut is called with this popup. When hiding, FadeIn is
                // called.
                SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
            }
            else
            {
                SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
            }
        }
    }

    /**
    表示状態取得
    */
    public override bool IsActive()
    {
        // Reports the GameObject's own active flag, not m_visible.
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Handle of the pending WaitVisible run. Non-null means a run is still waiting, which blocks
    /// StartVisible from starting another.
    /// </summary>
    private IEnumerator m_WaitVisibleCor    = null;

    /**
    Visible処理開始
    */
    private void StartVisible()
    {
        if (m_WaitVisibleCor == null)
        {
            // The handle is stored before starting, so a SetVisible call during the run sees it
            // and doesn't start a duplicate.
            m_WaitVisibleCor = WaitVisible();
            CoroutineMng.Start(m_WaitVisibleCor);
        }
    }

    /**
    Visible処理停止
    */
    private void StopVisible()
    {
        if (m_WaitVisibleCor != null)
        {
            CoroutineMng.Stop(m_WaitVisibleCor);
            m_WaitVisibleCor = null;
        }
    }

    /**
    Visible処理
    */
    private IEnumerator WaitVisible()
    {
        // Cleared at the start, so a hide run or a failed lookup leaves no item from an earlier
        // opening.
        m_entItem = null;
        while (!isInit)
        {
            yield return new WaitForEndOfFrame();
        }

        if (m_visible)
        {
            // Every limit starts at 0, so an item missing from dbItem allows no trade at all. The
            // m_tradeNum of 1 is then refused by the checks in OnTouchNumOK and UpdateNum.
            string itemid = (Earth.Item.GetItemId(m_data.itemId));
            m_detail.SetInfo(m_data.itemId);
            m_detail.StartVisible();

            m_entItem = SingletonMonoBehaviour<dbItem>.instance.Get(itemid);
            m_tradeNum = 1;
            m_increaseNum1 = 1;
            m_increaseNum2 = 0;
            m_tradeNumMax1 = 0;
            m_tradeNumMax2 = 0;
            if (m_entItem != null)
            {
                if (m_entItem.category == (int)eITEMCATEGORY.WEAPON)
                {
                    // For weapons, limit 1 is the free weapon space. For example, 97 held out of
                    // 100 gives 3, and a full inventory gives 0.
                    m_tradeNumMax1  = 999;
                    m_tradeNumMax2  = 999;
                    {
                        // 所持装備数
                        int cnt = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.WEAPON);
                        int max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.WEAPON);
                        if (cnt >= max)
                        {
                            m_tradeNumMax1  = 0;
                        }
                        else
                        {
                            m_tradeNumMax1 = (max - cnt);
                        }
                    }
                    // The item's initial skills are counted from the weapon table or, failing
                    // that, the protector table. Each non-null skill id adds one to
                    // m_increaseNum2.
                    if (SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Is(m_data.itemId))
                    {
                        entityEquipmentWeapon ent;
                        ent = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(m_data.itemId);
                        for (int i = 0; i < ent.initialSkillId.Length; i++)
                        {
                            if (ent.initialSkillId[i] != null)
                            {
                                m_increaseNum2++;
                            }
                        }
                    }
                    else if (SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Is(m_data.itemId))
                    {
                        entityEquipmentProtectors ent;
                        ent = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(m_data.itemId, SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart(m_data.itemId));
                        if (ent.initialSkillId != null)
                        {
                            m_increaseNum2++;
                        }
                        if (ent.initialSkillId2 != null)
                        {
                            m_increaseNum2++;
                        }
                    }
                    // Limit 2 is only narrowed when the equipment carries skills. For example, 2
                    // skills and 48 of 50 skill slots used give a limit of 2, so the plus button
                    // stops at one trade because 2 times 2 is more than 2.
                    if (m_increaseNum2 > 0)
                    {
                        // スキル所持数
                        int cnt = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.SKILL);
                        int max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.SKILL);
                        if (cnt >= max)
                        {
                            m_tradeNumMax2 = 0;
                        }
                        else
                        {
                            m_tradeNumMax2 = (max - cnt);
                        }
                    }
                }
                else if (m_entItem.category == (int)eITEMCATEGORY.SKILL)
                {
                    // A skill takes skill space itself, so its free skill space is limit 1 and
                    // limit 2 stays 999.
                    m_tradeNumMax1 = 999;
                    m_tradeNumMax2 = 999;
                    // スキル所持数
                    int cnt = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.SKILL);
                    int max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.SKILL);
                    if (cnt >= max)
                    {
                        m_tradeNumMax1 = 0;
                    }
                    else
                    {
                        m_tradeNumMax1 = (max - cnt);
                    }
                }
                else
                {
                    // Any other category uses how many more of the item the player can hold. The
                    // value is then cut to 999 below, as is every limit 1.
                    m_tradeNumMax1 = SingletonMonoBehaviour<dbUser>.instance.NumberThatCanHaveItem(itemid);
                    m_tradeNumMax2 = 999;   // カテゴリ上限を持たない
                }
                if (m_tradeNumMax1 > 999)
                {
                    m_tradeNumMax1 = 999;
                }
            }

            // アイテム詳細のローカル補正
            // カテゴリ分類
            if (m_entItem == null)
            {
                m_detail.transform.localPosition = new Vector3(0f, (71f));
            }
            else if (m_entItem.category == (int)eITEMCATEGORY.WEAPON)
            {
                m_detail.transform.localPosition = new Vector3(0f, (104f));
            }
            else if (m_entItem.category == (int)eITEMCATEGORY.SKILL)
            {
                m_detail.transform.localPosition = new Vector3(0f, (105f));
            }
            else if (m_entItem.category == (int)eITEMCATEGORY.MATERIAL)
            {
                m_detail.transform.localPosition = new Vector3(0f, (170f));
            }
            else
            {
                m_detail.transform.localPosition = new Vector3(0f, (105f));
            }

            m_icon.UpdateIconPanel( m_data.itemId, false );
            m_icon.Disp();

            // The point count is read fresh on every opening, so the panels show the current
            // holdings.
            m_nowPoint = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0009");

            // Plays the open animation and goes straight to the quantity panel. A hide instead
            // plays close, and OnEndWinAnim deactivates the popup when that ends.
            uiUtil.PlayAnim(m_nguiPopup.transform, "open");

            OpenNum();
        }
        else
        {
            Close();
        }
        // Cleared at the end, so the next change in visibility can start a new run.
        m_WaitVisibleCor = null;
        yield break;

    }
    /**
    閉じる：リクエストのみ
    */
    private void Close()
    {
        // Only plays the close animation. The popup is deactivated later in OnEndWinAnim, when the
        // close tag arrives.
        uiUtil.PlayAnim(m_nguiPopup.transform, "close");
    }

    /**
    開閉アニメ完了
    */
    private void OnEndWinAnim(GameObject obj, string tag)
    {
        // Nothing is done when the open animation ends. Only the end of close hides the popup.
        if (tag == "open")
        {
        }
        if (tag == "close")
        {
            uiUtil.SetActive(m_nguiPopup, false);
        }
    }

    //----
    /**
    数量調節パネルを開く
    */
    private void OpenNum()
    {
        // Shows only the quantity panel. m_tradeNum is not reset here, so coming back from the
        // confirm panel keeps the count that was chosen.
        uiUtil.SetActive(m_num.obj, true);
        uiUtil.SetActive(m_confirm.obj, false);
        uiUtil.SetActive(m_complete.obj, false);
        UpdateNum();
        uiUtil.SetLabelMsg(m_num.labelNowItem, "SYS_TRADE_MYPOINT");
        uiUtil.SetLabelNum(m_num.labelNowNum1, m_nowPoint);
        uiUtil.SetLabelMsg(m_num.labelNowNum2, Earth.Item.GetUnitMsgID("ITMG0009"));
        // Setting touchtime to 0 stops any long-press loop left running from before.
        touchtime = 0f;

        // Touches are turned back on here because the back and OK handlers turn them off.
        ChangeTouchNumWin(true);
    }

    /**
    数量調節パネルのタッチ反応
    */
    private void ChangeTouchNumWin(bool enable)
    {
        // Sets the enabled state of all four quantity-panel buttons at once.
        euiButton.SetTouchEventEnable(m_num.obj.transform, "Button_Back", enable, true);
        euiButton.SetTouchEventEnable(m_num.obj.transform, "Button_Confirm", enable, true);
        euiButton.SetTouchEventEnable(m_num.obj.transform, "Popup_SlotError/Btn_Plus", enable, true);
        euiButton.SetTouchEventEnable(m_num.obj.transform, "Popup_SlotError/Btn_Minus", enable, true);
    }

    /**
    コールバック：数量調節トレードキャンセル
    */
    void OnTouchNumBack(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Clears the trade entry and hides the popup. The buttons are turned off so nothing more
        // is pressed while it closes.
        m_data = null;
        DispOff();
        ChangeTouchNumWin(false);
    }

    /**
    コールバック：数量調節ＯＫ
    */
    void OnTouchNumOK(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Refuses when even one trade doesn't fit, meaning a limit is smaller than the units a
        // single trade needs. It shows SYS_TRADE_NG4 and stays on the panel.
        if (m_tradeNumMax1 < m_increaseNum1 || m_tradeNumMax2 < m_increaseNum2)
        {
            Earth.Dialog.Disp("SYS_TRADE_NG4");
            return;
        }
        // Points needed are needItemNum times the count. For example, 30 times 3 is 90, so 80
        // points held shows SYS_TRADE_NG2.
        if (m_nowPoint < m_data.needItemNum * m_tradeNum)
        {
            Earth.Dialog.Disp("SYS_TRADE_NG2");
            return;
        }
        OpenConfirm();
        ChangeTouchNumWin(false);
    }

    /**
    コールバック：数量調節プラス
    */
    void OnTouchNumPlus(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Both limits are checked against the count the next press would reach, so with a limit of
        // 3 and one unit per trade the count stops at 3. The per-trade units are added in before
        // the check, so one press never goes past the limit when a trade uses more than one unit.
        if ((m_tradeNum + 1) * m_increaseNum1 > m_tradeNumMax1 || (m_tradeNum + 1) * m_increaseNum2 > m_tradeNumMax2)
        {
            return;
        }
        // The limits were checked above, so the count only goes up when the next value fits.
        m_tradeNum++;
        UpdateNum();
    }

    /**
    コールバック：数量調節マイナス
    */
    void OnTouchNumMinus(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // The count never goes below 1.
        if (m_tradeNum <= 1)
        {
            return;
        }
        m_tradeNum--;
        UpdateNum();
    }

    /**
    数量調節パネルの数量更新
    */
    private void UpdateNum()
    {
        // Does nothing while hidden. This also covers steps that a long-press loop makes after the
        // popup starts to close.
        if (!m_visible)
        {
            return;
        }

        // Refreshes the count and the needed points, needItemNum times m_tradeNum, with the unit
        // names of the traded item and of the point item.
        uiUtil.SetLabelNum(m_num.labelCount1, m_tradeNum);
        uiUtil.SetLabelMsg(m_num.labelCount2, Earth.Item.GetUnitMsgID(Earth.Item.GetItemId(m_data.itemId)));
        uiUtil.SetLabelMsg(m_num.labelNeedItem, "SYS_TRADE_NEEDPOINT");
        uiUtil.SetLabelNum(m_num.labelNeedNum1, m_data.needItemNum * m_tradeNum);
        uiUtil.SetLabelMsg(m_num.labelNeedNum2, Earth.Item.GetUnitMsgID("ITMG0009"));

        #region ＋ボタン
        // Checks the current count, so with limit 1 at 3 and a count of 3 the plus button grays
        // out, matching the refusal in OnTouchNumPlus. With limit 0 it grays out at a count of 1.
        // The bubble text depends on the category, and an unknown item keeps its old text.
        if (m_tradeNum * m_increaseNum1 >= m_tradeNumMax1)
        {
            m_num.sprBtnP.color = Color.gray;
            m_num.boxBtnP.enabled = false;
            uiUtil.SetActive(m_nguiHukidashi2, true);
            if (m_entItem != null)
            {
                //今より多くは所持できない
                if (m_entItem.category == (int)eITEMCATEGORY.WEAPON)
                {
                    uiUtil.SetLabelMsg(m_nguiHukidashi2.transform, "Img_comment/Label", ("SYS_TRADE_NG_PLUS1"));
                }
                else if (m_entItem.category == (int)eITEMCATEGORY.SKILL)
                {
                    uiUtil.SetLabelMsg(m_nguiHukidashi2.transform, "Img_comment/Label", ("SYS_TRADE_NG_PLUS2"));
                }
                else
                {
                    uiUtil.SetLabelMsg(m_nguiHukidashi2.transform, "Img_comment/Label", ("SYS_TRADE_NG_PLUS3"));
                }
            }
        }
        else if ((m_tradeNum + 1) * m_increaseNum2 > m_tradeNumMax2)
        {
            m_num.sprBtnP.color = Color.gray;
            m_num.boxBtnP.enabled = false;
            uiUtil.SetActive(m_nguiHukidashi2, true);
            uiUtil.SetLabelMsg(m_nguiHukidashi2.transform, "Img_comment/Label", ("SYS_TRADE_NG_PLUS2"));
        }
        else
        {
            m_num.sprBtnP.color = Color.white;
            m_num.boxBtnP.enabled = true;
            uiUtil.SetActive(m_nguiHukidashi2, false);
        }
        #endregion

        #region ーボタン
        // The minus button is grayed and its collider turned off at a count of 1, the same floor
        // OnTouchNumMinus enforces.
        if (m_tradeNum <= 1)
        {
            m_num.sprBtnM.color = Color.gray;
            m_num.boxBtnM.enabled = false;
        }
        else
        {
            m_num.sprBtnM.color = Color.white;
            m_num.boxBtnM.enabled = true;
        }
        #endregion

        // The confirm button grays out with the bubble when points run short or not even one trade
        // fits. The limit case takes priority for the bubble text.
        if (m_data.needItemNum * m_tradeNum > m_nowPoint || m_tradeNumMax1 < m_increaseNum1 || m_tradeNumMax2 < m_increaseNum2)
        {
            euiButton.SetSprite(m_num.sprBtn, euiButton.eType.Gray);
            uiUtil.SetActive(m_nguiHukidashi, true);
            if (m_tradeNumMax1 < m_increaseNum1 || m_tradeNumMax2 < m_increaseNum2)
            {
                //今より多くは交換できない
                uiUtil.SetLabelMsg(m_nguiHukidashi.transform, "Img_comment/Label", ("SYS_TRADE_NG3"));
            }
            else
            {
                uiUtil.SetLabelMsg(m_nguiHukidashi.transform, "Img_comment/Label", ("SYS_TRADE_NG1"));
            }
            
            // The held-points row turns red only when points are short. If a limit is the only
            // problem, it stays yellow.
            if (m_data.needItemNum * m_tradeNum > m_nowPoint)
            {
                m_num.labelNowItem.color = Color.red;
                m_num.labelNowNum1.color = Color.red;
                m_num.labelNowNum2.color = Color.red;
            }
            else
            {
                m_num.labelNowItem.color = Color.yellow;
                m_num.labelNowNum1.color = Color.yellow;
                m_num.labelNowNum2.color = Color.yellow;
            }
        }
        else
        {
            euiButton.SetSprite(m_num.sprBtn, euiButton.eType.Yellow);
            uiUtil.SetActive(m_nguiHukidashi, false);
            m_num.labelNowItem.color = Color.yellow;
            m_num.labelNowNum1.color = Color.yellow;
            m_num.labelNowNum2.color = Color.yellow;
        }
    }

    //-----------------------
    /// <summary> 長押し時間計測 </summary>
    private float touchtime = 0f;
    /// <summary>
    /// Handle of the running repeat loop. There is at most one, because each long-press handler
    /// stops the old loop before storing a new one.
    /// </summary>
    private IEnumerator m_LongPressPlusMinusCor = null;

    /**
    連続増減
    */
    private float AddTouchTime(float plustime = 8)
    {
        // Adds frame time, and once more than plustime times 0.133 seconds have passed, lowers
        // plustime by one, but not below 2. For example, plustime 6 first waits about 0.8 s and
        // then 5 waits about 0.67 s, so steps speed up. touchtime restarts at 0.033 rather than 0,
        // so the loop's non-zero test still holds.
        touchtime += Time.deltaTime;

        if (touchtime > plustime * 0.133f)
        {
            if (plustime > 2) plustime--;

            touchtime = 0.033f;
        }
        return plustime;
    }

    /**
    長押し時間リセット
    */
    void OnTouchNumResetTime(GameObject obj)
    {
        // The repeat loops run only while touchtime is non-zero, so releasing the button ends
        // them.
        touchtime = 0f;
    }

    /**
    プラス長押し
    */
    void OnTouchNumPlusLong(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Any loop already running is stopped first, so plus and minus loops never both step the
        // count.
        if (m_LongPressPlusMinusCor != null)
        {
            CoroutineMng.Stop(m_LongPressPlusMinusCor);
        }
        m_LongPressPlusMinusCor = LongPressPlusMinus(true);
        CoroutineMng.Start(m_LongPressPlusMinusCor);
    }

    /**
    マイナス長押し
    */
    void OnTouchNumMinusLong(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        if (m_LongPressPlusMinusCor != null)
        {
            CoroutineMng.Stop(m_LongPressPlusMinusCor);
        }
        m_LongPressPlusMinusCor = LongPressPlusMinus(false);
        CoroutineMng.Start(m_LongPressPlusMinusCor);
    }

    /**
    プラス・マイナス連続化
    */
    private IEnumerator LongPressPlusMinus(bool plus)
    {
        // Frame time is added before the first test, so the first while condition sees a non-zero
        // value unless a release has already reset it.
        touchtime += Time.deltaTime;

        // First phase: a hold of up to 0.4 s makes no steps. A release in this phase sets
        // touchtime to 0, so neither loop continues. Passing 0.4 s sets touchtime to 0.033 and
        // moves on to repeating.
        while (touchtime != 0f)
        {
            touchtime += Time.deltaTime;
            yield return null;
            if (touchtime > 0.4f)//もっと長く押した場合
            {
                touchtime = 0.033f;
                break;
            }
        }

        float plustime = 6;
        // Second phase: a step is made when touchtime modulo plustime/30 is under 0.034. plustime
        // 6 gives a period of 0.2 s, and at the floor of 2 the period is about 0.067 s.
        // AddTouchTime shrinks plustime as the hold goes on.
        while (touchtime != 0f)
        {
            plustime = AddTouchTime(plustime);

            if (touchtime % (plustime / 30) < 0.034f)
            {
                if (plus)
                {
                    // The same limit test as OnTouchNumPlus, repeated here so the sound only plays
                    // when a step will really happen.
                    if ((m_tradeNum + 1) * m_increaseNum1 <= m_tradeNumMax1 && (m_tradeNum + 1) * m_increaseNum2 <= m_tradeNumMax2)
                    {
                        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
                        OnTouchNumPlus(null);
                    }
                }
                else if (m_tradeNum > 1)
                {
                        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
                        OnTouchNumMinus(null);
                }
            }
            yield return null;
        }
        // The handle is cleared when the loop ends by release, so the next long press starts
        // clean.
        m_LongPressPlusMinusCor = null;
        yield break;
    }

    //----
    /**
    実行確認パネルを開く
    */
    private void OpenConfirm()
    {
        // Shows only the confirm panel. The same count and points are used as on the quantity
        // panel.
        uiUtil.SetActive(m_num.obj, false);
        uiUtil.SetActive(m_confirm.obj, true);
        uiUtil.SetActive(m_complete.obj, false);

        // The item name and the count are given to msgMng just before SYS_TRADE_MSG3 is set on the
        // message label. OpenComplete sets the same pair before its own message.
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", (Earth.Item.GetItemId(m_data.itemId)), eMsgKind.ITEM);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", m_tradeNum);
        uiUtil.SetLabelMsg(m_confirm.labelMsg, ("SYS_TRADE_MSG3"));
        uiUtil.SetLabelMsg(m_confirm.labelNeedItem, "SYS_TRADE_NEEDPOINT");
        uiUtil.SetLabelNum(m_confirm.labelNeedNum1, m_data.needItemNum * m_tradeNum);
        uiUtil.SetLabelMsg(m_confirm.labelNeedNum2, Earth.Item.GetUnitMsgID("ITMG0009"));
        uiUtil.SetLabelMsg(m_confirm.labelNowItem, "SYS_TRADE_MYPOINT");
        uiUtil.SetLabelNum(m_confirm.labelNowNum1, m_nowPoint);
        uiUtil.SetLabelMsg(m_confirm.labelNowNum2, Earth.Item.GetUnitMsgID("ITMG0009"));

        // Both buttons are turned back on because OnTouchConfirmOK turns them off while a request
        // is pending.
        euiButton.SetTouchEventEnable(m_confirm.obj.transform, "Button_Back", true, true);
        euiButton.SetTouchEventEnable(m_confirm.obj.transform, "Button_Break", true, true);
    }

    /**
    コールバック：戻る
    */
    void OnTouchConfirmBack(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Goes back to the quantity panel with the chosen count kept.
        OpenNum();
    }

    /**
    コールバック：ＯＫ
    */
    void OnTouchConfirmOK(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Turning both buttons off before the request stops a second send while the first is
        // pending.
        euiButton.SetTouchEventEnable(m_confirm.obj.transform, "Button_Back", false, true);
        euiButton.SetTouchEventEnable(m_confirm.obj.transform, "Button_Break", false, true);

        // トレード交換リクエスト
        SingletonMonoBehaviour<SessionMng>.instance.TradeExchange(new CBCommData((CommData commData) => { OpenComplete(commData); }), m_data.id, m_tradeNum);
    }

    //----
    /**
    トレード完了
    */
    private void OpenComplete(CommData commData)
    {
        // A failed reply leaves the panels as they are and changes no local data.
        if (commData.IsSuccess() == false) return;

        List<commUniqueItem> itemList = SessionUtil.JsonToTradeExchange(commData);
        // Each returned item is added locally. Unique items go through the SessionAPI helper and
        // the rest are added by id and count.
        foreach (commUniqueItem commItem in itemList)
        {
            if (commItem.isUnique)
            {
                SessionAPI.Util.AddLocalItemFromCommUniqueItemAny(commItem);
            }
            else
            {
                Earth.Item.Add(commItem.itemId, commItem.cnt);
            }
        }
        // The spent points are removed locally as a negative amount. For example, 30 per trade
        // times 3 trades subtracts 90. The count is then read back for display.
        SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0009", m_data.needItemNum * m_tradeNum * -1);

        m_nowPoint = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0009");
        uiUtil.SetActive(m_num.obj, false);
        uiUtil.SetActive(m_confirm.obj, false);
        uiUtil.SetActive(m_complete.obj, true);

        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", (Earth.Item.GetItemId(m_data.itemId)), eMsgKind.ITEM);
        // For this message, num is the total of the traded item now held, not the number just
        // traded.
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", SingletonMonoBehaviour<dbUser>.instance.CountItem(m_data.itemId));
        uiUtil.SetLabelMsg(m_complete.labelMsg, ("SYS_TRADE_MSG4"));
        uiUtil.SetLabelMsg(m_complete.labelNowItem, "SYS_TRADE_MYPOINT");
        uiUtil.SetLabelNum(m_complete.labelNowNum1, m_nowPoint);
        uiUtil.SetLabelMsg(m_complete.labelNowNum2, Earth.Item.GetUnitMsgID("ITMG0009"));

        {
            m_euiParent.UpdateFotter();
        }
    }

    /**
    コールバック：完了
    */
    void OnTouchCompleteOK(GameObject obj)
    {
        if (!m_visible)
        {
            return;
        }
        // Clears the trade entry and hides the popup, the same ending as backing out of the
        // quantity panel.
        m_data = null;
        DispOff();
    }
}
