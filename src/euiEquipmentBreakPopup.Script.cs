/*
 * Shows a break-confirmation popup through a staged UI lifecycle. PreLoad registers the popup
 * asset, and Load starts loading it and moves to SETUP. Setup returns early until the loaded
 * object has been set up and all instances have finished loading. SetupObjectProc handles each
 * loaded object once, storing the popup and playing its idle_out animation. Setup then wires the
 * buttons, hands the popup to an optional callback, plays the open animation and moves to UPDATE.
 */
using UnityEngine;

public class euiEquipmentBreakPopup : euiBaseCommon
{
    // アルケミー用のポップアップの表示
	private const string AB_ALCHEMY_POPUP = "Alchemy_Break_Popup_UI";					//!< ポップアップ

    /// <summary>
    /// Stays null until the popup object is set up, so UIDisp and UIDispOff do nothing before then.
    /// </summary>
    GameObject m_go_Popup = null;

    /// <summary>
    /// Must be assigned before Setup runs; if it is null then, the Break button gets no handler.
    /// </summary>
    public EarthUIButton.TouchAction m_cbExecBreak;
    /// <summary>
    /// If this is still null at Setup, OnTouchBack is used, which ends the scene.
    /// </summary>
    public EarthUIButton.TouchAction m_cbBack;
    public delegate void SetupPrefab(GameObject obj);
    /// <summary>
    /// Setup calls this once with the popup, after the buttons are wired and before the open
    /// animation plays.
    /// </summary>
    public SetupPrefab m_cbSetupPrefab;
    ///----------------------------------------------------------
    /** @brief      初期化
     *  @attention	呼び出し時に１度だけ呼び出される
     *  @param      none
     *  @return     none
     */
    protected override void PreLoad()
    {
        ChangePreloadPriority();

        // 読み込むファイル
        Resources.EntryLoadObject(AB_ALCHEMY_POPUP, 40);
    }

    ///----------------------------------------------------------
    /** @brief      ロード
     *  @attention  終了コード（BASE_UI_STATE.LOAD）を立てた場合に１度だけ呼び出される
     *  @param      none
     *  @return     none
     */
    protected override void Load()
    {
        ChangeLoadPriority();

        // The coroutine loads asynchronously while the state switches to SETUP at once, which is
        // why Setup must check for completion.
        StartCoroutine(EntryObject(new BaseObject(), AB_ALCHEMY_POPUP, false));

        State = BASE_UI_STATE.SETUP;
    }

    ///----------------------------------------------------------
    /** @brief      破棄
     *  @attention  終了コード（BASE_UI_STATE.REMOVE_PROC）を立てた場合に１度だけ呼び出される
     *  @param      none
     *  @return     none
     */
    protected override void RemoveProc()
    {

    }

    ///----------------------------------------------------------
    /** @brief      セットアップ
     *  @attention	終了コード（BASE_UI_STATE.SETUP）を立てた場合に呼び出される
     *  @note		ロードしたオブジェクトを配置する場合は、呼び出し側で配置場所を作成しておくこと
     *  @param      none
     *  @return     none
     */
    protected override void Setup()
    {
        // Returns without changing state, so Setup keeps running until both loading checks pass.
        if (!IsCompleteSetupObject()) return;
        if (!Instances.IsLoadCompleted()) return;

        m_offset.transform.localPosition = Vector3.zero;

        SetupButtonEvent();

        if (m_cbSetupPrefab != null)
        {
            m_cbSetupPrefab(m_go_Popup);
        }

        UIDisp();

        State = BASE_UI_STATE.UPDATE;
    }

    ///----------------------------------------------------------
    /** @brief      セットアップ後オブジェクトリストから１つ伝搬されるので、処理をする
     *  @param      none
     *  @return     none
     */
    public override void SetupObjectProc(BaseObject base_obj)
    {
        // The m_setup flag makes each object go through this processing only once, even if it is
        // passed in again.
        if (base_obj.m_setup) return;

        switch (base_obj.m_go.name)
        {
            case AB_ALCHEMY_POPUP:
                SetupObjectProc_PopupUI(base_obj);
                break;
        }

        // Set even when the name matches no case, so unknown objects are skipped from then on.
        base_obj.m_setup = true;
    }

    ///----------------------------------------------------------
    /** @brief      ポップアップＵＩ用オブジェクトセットアップ
     *  @param      base_obj    ベースオブジェクト管理クラス
     *  @return     none
     */
    private void SetupObjectProc_PopupUI(BaseObject base_obj)
    {
        m_go_Popup = base_obj.m_go;

        m_go_Popup.SetActive(true);
        // The popup stays in the idle_out state until Setup calls UIDisp to play open.
        uiUtil.PlayAnim(m_go_Popup, "idle_out");
    }

    ///----------------------------------------------------------
    /** @brief      各ボタンにイベントを登録する
     *  @param      none
     *  @return     none
     */
    private void SetupButtonEvent()
    {
        // 実行
        if (m_cbExecBreak != null)
        {
            euiButton.AddTouchEvent(m_go_Popup.transform, "Offset/Popup_SlotError/Button_Break", EarthUIButton.Trigger.OnClick, m_cbExecBreak);
        }

        // 戻る
        if (m_cbBack == null)
        {
            m_cbBack = new EarthUIButton.TouchAction(OnTouchBack);
        }
        // The Back button always gets a handler, either the caller's or the default.
        euiButton.AddTouchEvent(m_go_Popup.transform, "Offset/Popup_SlotError/Button_Back", EarthUIButton.Trigger.OnClick, m_cbBack);
        euiButton.SetBackButton(m_go_Popup.transform, "Offset/Popup_SlotError/Button_Back");
    }

    ///----------------------------------------------------------
    /** @brief      表示
     *  @note       表示しているもの全てを出す
     *  @param      none
     *  @return     none
     */
    public void UIDisp()
    {
        if (m_go_Popup == null) return;

        m_go_Popup.SetActive(true);
        uiUtil.PlayAnim(m_go_Popup, "open");
    }

    ///----------------------------------------------------------
    /** @brief      非表示
     *  @note       閉じるアニメーションを再生する
     *  @param      none
     *  @return     none
     */
    public override void UIDispOff()
    {
        if (m_go_Popup == null) return;

        // Activates the object so that the close animation can still play if the popup has been
        // deactivated.
        m_go_Popup.SetActive(true);
        uiUtil.PlayAnim(m_go_Popup, "close");
    }

    ///----------------------------------------------------------
    /** @brief      戻る処理
     *  @param      none
     *  @return     none
     */
    private void OnTouchBack(GameObject obj)
    {
        EndScene();
    }

    ///---------------------------------------------------------
    /** @brief		OS戻る
     *  @param	isDown 押したら:true 離したら:false 
     */
    public override void OnFallThroughPress(bool isDown)
    {
    }
}
