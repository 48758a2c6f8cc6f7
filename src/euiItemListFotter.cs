/*
 * Builds and drives the footer bar under an item, skill or equipment icon list. Load fetches the
 * prefab named by FooterPrefabName. A coroutine then waits for it, instantiates it under this
 * layout, and looks up labels and buttons by paths that depend on the prefab name. It wires their
 * touch handlers and starts a per-frame watcher. Callers register the lists it serves through
 * SetSelectList and AddSortList; only one kind of sort list is held at a time, and whichever list
 * is displayed supplies the infoSort shown on the sort labels. When the sort window closes, the
 * chosen infoSort is pushed back to every displayed list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class euiItemListFotter : euiLayout
{
    /// <summary>
    /// Relative path whose Static_Label and Have_Label children show the point title and count;
    /// FooterPrefabName overwrites it for several prefabs.
    /// </summary>
    private string m_footerLabelPointPath = "Point_Info";//!< フッター遷移枚数ラベルあり
    /// <summary>
    /// Prefix for the have-count labels and for the plus button, which is looked up as this path
    /// plus "/Btn_Plus".
    /// </summary>
    protected string m_footerLabelHavePath = "Have_Info";//!< フッター遷移枚数ラベルあり
    protected string m_footerPrefabName = "Item_Footer_UI";//!< フッターPrefab名

    /// <summary>
    /// Path from the prefab root to the object that every later lookup is relative to; an empty
    /// string means the prefab root itself.
    /// </summary>
    protected string m_footerObjectOfsPath = "Item_Footer_Offset";//!< フッターオフセットパス
    protected string m_footerDecisionBtn = "Button_Confirm";//!< 決定ボタン名

    /// <summary>
    /// False from the start of Load until InitPanelObject has bound the buttons; isEnable,
    /// DispSortWindow and CBItemSort all return early while it is false.
    /// </summary>
    protected bool isInit = false;//!< 初期化フラグ

    protected nguiObject m_fotter;//!< フッターオブジェクト
    protected GameObject m_fotterWin;//!< フッターウィンドウオブジェクト
    protected GameObject m_btnSort;//!< フッターソートボタン
    protected GameObject m_btnPlus;//!< フッタープラスボタン
    protected EarthUILabel m_footerLabelSwitch;//!< 表示ボタン
    protected EarthUILabel m_footerLabelHave;//!< 所持ラベル
    protected EarthUILabel m_footerLabelHaveCount;//!< 所持ラベル
    protected EarthUILabel m_footerLabelSort;//!< ソートラベル
    protected EarthUILabel m_footerLabelPlus;//!< プラスボタンラベル

    protected GameObject m_btnSelectClear;//!< 選択解除ボタン

    public GameObject m_btnDecision;
    public GameObject m_btnBack;//!< 戻るボタン

    protected EarthUILabel m_footerLabelPoint;//!< ポイントラベル
    protected EarthUILabel m_footerLabelPointCount;//!< ポイント所持ラベル
    protected EarthUILabel m_footerLabelSelect;//!< 選択ラベル
    protected EarthUILabel m_footerLabelSelectCount;//!< 選択ラベル
    protected EarthUILabel m_footerLabelGold;//!< ゴールドラベル
    protected EarthUILabel m_footerLabelGoldCount;//!< ゴールド所持ラベル
    protected EarthUILabel m_footerLabelSort1;//!< ソートラベル
    protected EarthUILabel m_footerLabelSort2;//!< ソートラベル

    /// <summary>
    /// m_cbSort, m_cbPlus and m_cbSelectClear are read once, when InitPanelObject binds the
    /// buttons, so they must be set before that runs. m_cbDecision and m_cbBack are read at touch
    /// time and can be changed at any point.
    /// </summary>
    public EarthUIButton.TouchAction m_cbSort;
    public EarthUIButton.TouchAction m_cbPlus;
    public EarthUIButton.TouchAction m_cbSelectClear;
    public EarthUIButton.TouchAction m_cbDecision;
    public EarthUIButton.TouchAction m_cbBack;

    /// <summary>
    /// Used as the max value by UpdateMsgNumSelect; it is set through SetSelectInfo.
    /// </summary>
    private int m_selectMax = 0;//!< 最大選択数

    private int m_haveGold = 0;//!< 所持ゴールドAfter( CostGold > HaveGoldで赤文字 ). 

    private int m_costGold = 0;//!< 対象物を使用するのに必要なゴールド.

    /// <summary>
    /// When both of these are set, SelectNum and OnTouchSelectClear use the equipment list and
    /// ignore the skill list.
    /// </summary>
    private euiEquipIconList m_equipIconList;//!< 装備アイコンリスト
    private euiSkillIconList m_skillIconList;//!< スキルアイコンリスト
    /// <summary>
    /// Must be set before Load, since Load and InitPanelObject read the prefab name and paths. Each
    /// case only overwrites the fields it names, and the rest keep what an earlier assignment left.
    /// For example, setting "Alchemy_Footer4_UI" and then "Item_Footer_UI" leaves the have path as
    /// "Have_Info2" and the decision button as "Button_Commit". Names not listed change only the
    /// prefab name.
    /// </summary>
    public string FooterPrefabName
    {
        get { return m_footerPrefabName; }
        set
        {
            m_footerPrefabName = value;
            switch (m_footerPrefabName)
            {
                case "Item_Footer_UI":
                    m_footerObjectOfsPath = "Item_Footer_Offset";
                    break;
                case "Alchemy_Footer_UI":
                    m_footerObjectOfsPath = "Alchemy_Footer_Offset/Window_Obj";
                    break;
                case "Alchemy_Footer2_UI":
                    m_footerObjectOfsPath = "Alchemy_Footer2_Offset/Window_Obj";
                    m_footerDecisionBtn = "Button_Commit";
                    m_footerLabelPointPath = "Point_Info";
                    break;
                case "Alchemy_Footer3_UI":
                    m_footerObjectOfsPath = "";
                    m_footerDecisionBtn = "Button_Confirm";
                    break;
                case "Alchemy_Footer4_UI":
                    m_footerObjectOfsPath = "Offset/Alchemy_Footer4_UI/Window_Obj";
                    m_footerDecisionBtn = "Button_Commit";
                    m_footerLabelPointPath = "Skill_Info";
                    m_footerLabelHavePath = "Have_Info2";
                    break;
                case "Alchemy_Footer5_UI":
                    m_footerObjectOfsPath = "Offset/Alchemy_Footer5";
                    m_footerDecisionBtn = "Button_Break";
                    m_footerLabelPointPath = "Window_Obj/Select_Info";
                    break;
                case "Alchemy_Footer6_UI":
                    m_footerObjectOfsPath = "Offset/Footer6";
                    m_footerDecisionBtn = "Button_Break";
                    m_footerLabelPointPath = "Skill_Info";
                    break;
                case "Alchemy_Sell_Footer_UI":
                    m_footerObjectOfsPath = "Window_Obj";
                    m_footerDecisionBtn = "Button_Commit";
                    m_footerLabelPointPath = "Skill_Info";
                    break;
                case "Alchemy_Footer8_UI":
                    m_footerObjectOfsPath = "Alchemy_Footer2_Offset/Window_Obj";
                    m_footerDecisionBtn = "Button_Commit";
                    break;
                case "Alchemy_Footer9_UI":
                    m_footerObjectOfsPath = "Alchemy_Footer_Offset";
                    m_footerDecisionBtn = "Button_strength";
                    break;
            }
        }
    }

    /// <summary>
    /// 選択中数
    /// </summary>
    public int SelectNum
    {
        // Returns 0 when neither list has been set.
        get { return m_equipIconList != null ? m_equipIconList.iconSelectCount : (m_skillIconList != null ? m_skillIconList.iconSelectCount : 0); }
    }

    /// <summary>
    /// プレイヤーのゴールド値
    /// </summary>
    public int HaveGold
    {
        get
        {
            // Reads the count from dbUser on every access, so gold displays and the red NG check
            // always use the current amount.
            m_haveGold = dbUser.instance.CountItem("ITMG0001");
            return m_haveGold;
        }
    }

    /// <summary>
    /// 対象物を使用するのに必要なゴールド.
    /// </summary>
    public int CostGold
    {
        get
        {
            return m_costGold;
        }
        set
        {
            m_costGold = value;
        }
    }

    /// <summary>
    /// Each overload sets only its own field and does not clear the other one.
    /// </summary>
    public void SetSelectList(euiEquipIconList list)
    {
        m_equipIconList = list;
    }

    public void SetSelectList(euiSkillIconList list)
    {
        m_skillIconList = list;
    }

    private int m_pointNum;//!< ポイント数
    public int PointNum
    {
        get { return m_pointNum; }
        set { m_pointNum = value; }
    }

    public bool AutoHaveMsg;

    private enum LIST_ITEM_TYPE
    {
        NONE,
        ITEM,
        EQUIP,
        SKILL
    }

    public Transform Trans
    {
        get
        {
            // Null before Load and again after Unload.
            return m_fotter != null ? m_fotter.transform : null;
        }
    }

    ///------------------------------------------------
    /// @brief    アンロード
    ///
    public override void Unload()
    {
        // Stops the per-frame watcher and any pending init coroutine before the footer is
        // released, so neither touches a destroyed panel.
        StopCorFotterUpd();

        StopWaitLoad();

        if (m_ColInitpanel != null)
        {
            CoroutineMng.Stop(m_ColInitpanel);
        }

        UnloadPanel();

        base.Unload();
    }

    ///------------------------------------------------
    /// @brief    パネル破棄
    ///
    private void UnloadPanel()
    {
        if (m_fotter != null)
        {
            m_fotter.Unload();
            // Clearing the reference makes the next Load fetch the prefab again.
            m_fotter = null;
        }
    }


    ///------------------------------------------------
    /// @brief    ロード開始
    ///
    public void Load()
    {
        // Resetting here keeps isEnable false until the panel is rewired.
        isInit = false;

        //プレハブロード
        if (m_fotter == null)
        {
            // The prefab is only requested when none is held, so repeated Load calls reuse the
            // loaded footer and only rerun the wiring.
            m_fotter = LoadObject(m_footerPrefabName, 50);
        }

        //全体ロード待ち
        if (m_ColInitpanel != null)
        {
            // Stopping the previous init coroutine prevents two coroutines from instantiating and
            // binding the same footer.
            CoroutineMng.Stop(m_ColInitpanel);
            m_ColInitpanel = null;
        }

        if (m_ColInitpanel == null)
        {
            m_ColInitpanel = InitPanelObject();
            CoroutineMng.Start(m_ColInitpanel);

        }
    }

    ///------------------------------------------------
    /// @brief    ロード完了時
    ///
    protected IEnumerator m_ColInitpanel = null;//!< 初期化まち
    private IEnumerator InitPanelObject()
    {
        // A null footer makes isLoaded report true, so the coroutine first waits for the reference
        // and then for the load itself.
        while (m_fotter == null)
        {
            yield return new WaitForEndOfFrame();
        }

        while (isLoaded == false)
        {
            yield return new WaitForEndOfFrame();
        }

        // The footer is instantiated under this layout's transform and kept hidden until
        // SetVisible turns it on.
        m_fotter.Instantiate(m_transform);
        uiUtil.SetActive(m_fotter, false);

        Transform trans;

        if (string.IsNullOrEmpty(m_footerObjectOfsPath))
        {
            trans = m_fotter.transform;
        }
        else
        {
            trans = m_fotter.transform.Find(m_footerObjectOfsPath);
        }

        // This object is always found at "Have_Info", whatever m_footerLabelHavePath holds, and
        // SetDispObject toggles it.
        m_fotterWin = FindGameObject(trans, "Have_Info");
        m_btnSort = FindGameObject(trans, "Btn_Sort");
        // Sort1/Switch and Sort/Sort2 are looked up from the same two paths. UpdateSortLabel
        // writes through the numbered fields, and SetMsgSort writes through m_footerLabelSort.
        m_footerLabelSort1 = FindComponent<EarthUILabel>(trans, "Btn_Sort/Disp_Label");
        m_footerLabelSort2 = FindComponent<EarthUILabel>(trans, "Btn_Sort/Sort_Label");
        m_btnPlus = FindGameObject(trans, m_footerLabelHavePath + "/Btn_Plus");
        m_footerLabelSwitch = FindComponent<EarthUILabel>(trans, "Btn_Sort/Disp_Label");
        m_footerLabelSort = FindComponent<EarthUILabel>(trans, "Btn_Sort/Sort_Label");
        m_footerLabelHave = FindComponent<EarthUILabel>(trans, m_footerLabelHavePath + "/Static_Label");
        m_footerLabelHaveCount = FindComponent<EarthUILabel>(trans, m_footerLabelHavePath + "/Have_Label");
        m_footerLabelPlus = FindComponent<EarthUILabel>(trans, m_footerLabelHavePath + "/Btn_Plus/Label");
        m_btnSelectClear = FindGameObject(trans, "Button_Clear");
        m_btnDecision = FindGameObject(trans, m_footerDecisionBtn);
        // The back button is searched for first beside the offset object, under its parent, and
        // only then inside it.
        m_btnBack = FindGameObject(trans.parent, "Button_Back");
        if (m_btnBack == null)
        {
            m_btnBack = FindGameObject(trans, "Button_Back");
        }
        m_footerLabelPoint = FindComponent<EarthUILabel>(trans, m_footerLabelPointPath + "/Static_Label");
        m_footerLabelPointCount = FindComponent<EarthUILabel>(trans, m_footerLabelPointPath + "/Have_Label");
        m_footerLabelSelect = FindComponent<EarthUILabel>(trans, "Select_Info/Static_Label");
        m_footerLabelSelectCount = FindComponent<EarthUILabel>(trans, "Select_Info/Have_Label");
        m_footerLabelGold = FindComponent<EarthUILabel>(trans, "Gold_Info/Static_Label");
        m_footerLabelGoldCount = FindComponent<EarthUILabel>(trans, "Gold_Info/Have_Label");

        // A caller-supplied callback replaces the default handler; without one, sort opens
        // DispSortWindow and plus opens the shop.
        if (m_btnSort != null && m_cbSort != null) { euiButton.AddTouchEvent(m_btnSort, EarthUIButton.Trigger.OnRelease, m_cbSort); }
        else if (m_btnSort != null) { euiButton.AddTouchEvent(m_btnSort, EarthUIButton.Trigger.OnRelease, DispSortWindow); }
        if (m_btnPlus != null && m_cbPlus != null) { euiButton.AddTouchEvent(m_btnPlus, EarthUIButton.Trigger.OnRelease, m_cbPlus); }
        else if (m_btnPlus != null) { euiButton.AddTouchEvent(m_btnPlus, EarthUIButton.Trigger.OnRelease, OnTouchPlus); }
        if (m_btnSelectClear != null && m_cbSelectClear != null) { euiButton.AddTouchEvent(m_btnSelectClear, EarthUIButton.Trigger.OnRelease, m_cbSelectClear); }

        // Decision and back go through small forwarders that read m_cbDecision and m_cbBack when
        // touched.
        if (m_btnDecision != null) { euiButton.AddTouchEvent(m_btnDecision, EarthUIButton.Trigger.OnRelease, OnTouchDecision); }
        if (m_btnBack != null)
        {
            euiButton.AddTouchEvent(m_btnBack, EarthUIButton.Trigger.OnRelease, OnTouchBack);
            euiButton.SetBackButton(m_btnBack.transform);
        }

        // Cleared here because the coroutine has finished, so a later Unload or Load has nothing
        // left to stop.
        m_ColInitpanel = null;

        isInit = true;

        // フッターの更新を開始する
        StartCorFotterUpd();

        yield break;
    }

    ///----------------------------------------
    /// @brief ロード判定
    /// @retval true  ロード完了
    /// @retval false ロード中 or エラー
    public override bool isLoaded
    {
        get
        {
            // Reports loaded when no footer has been requested yet.
            if (m_fotter != null)
            {
                if(m_fotter.isLoaded == false) return false;
            }

            return true;
        }
    }

    ///----------------------------------------
    /// @brief ビジー判定
    /// @retval true  ロード中 or オープン中 or エラー
    /// @retval false オープン完了
    public override bool isEnable
    {
        get
        {
            // Both the footer's own state and isInit must be ready before the layout counts as
            // enabled.
            if (m_fotter != null)
            {
                if (m_fotter.isEnable == false) return false;
            }

            if (isInit == false) return false;

            return true;
        }
    }

    ///----------------------------------------
    /// @brief エラー判定
    /// @retval true  エラー
    /// @retval false エラーなし
    public override bool isError
    {
        get
        {
            if (m_fotter != null)
            {
                if (m_fotter.isError == true) return true;
            }

            return false;
        }
    }

    ///----------------------------------------
    /// @brief ロード処理優先度変更
    /// @param pri 優先度
    public override void ChangeLoadPriority(int pri)
    {
        if (m_fotter != null) m_fotter.ChangeLoadPriority(pri);
    }

    ///------------------------------------------------
    /// @brief    表示設定
    /// @param visible 表示
    protected override void SetVisible(bool visible)
    {
        // Does nothing when the state is unchanged; otherwise it switches the layout root and the
        // footer together.
        if (m_visible != visible)
        {
            //表示状態設定
            m_visible = visible;
            uiUtil.SetActive(m_transform, m_visible);
            uiUtil.SetActive(m_fotter, m_visible);
        }
    }



    /// <summary>
    /// 表示オブジェクトの選択
    /// </summary>
    /// <param name="dispHave"></param>
    /// <param name="dispHaveNone"></param>
    /// <param name="dispPlus"></param>
    /// <param name="dispSort"></param>
    public void SetDispObject( bool dispHave, bool dispHaveNone, bool dispPlus, bool dispSort )
    {
        // Shows or hides the have window, the plus button and the sort button on their own.
        uiUtil.SetActive(m_fotterWin, dispHave);
       
        if (m_btnPlus != null)
        {
            uiUtil.SetActive(m_btnPlus, dispPlus);
        }

        // UpdatePlusBtn runs after the plus button is activated, so it can hide the button again
        // once the equipment limit is reached, even when dispPlus was true.
        if (dispHave || dispPlus)
        {
            UpdatePlusBtn();
        }

        if (m_btnSort != null)
        {
            uiUtil.SetActive(m_btnSort, dispSort);
        }
    }

    /// <summary>
    /// 所持数表示を設定
    /// </summary>
    /// <param name="haveMsg"></param>
    /// <param name="haveNow"></param>
    /// <param name="hameMax"></param>
    public void SetMsgNum(string haveMsg, int haveNow, int hameMax)
    {
        SetMsgNumCore(m_footerLabelHave, m_footerLabelHaveCount, haveMsg, haveNow, hameMax);
    }

    /// <summary>
    /// 選択数の表示を更新
    /// </summary>
    public void UpdateMsgNumSelect()
    {
        // A null title leaves the existing title text unchanged, because SetMsgNumCore only writes
        // a non-empty message.
        SetMsgNumSelect(null, SelectNum, m_selectMax);
    }

    /// <summary>
    /// 選択数の表示を設定
    /// </summary>
    /// <param name="haveMsg"></param>
    /// <param name="haveNow"></param>
    /// <param name="hameMax"></param>
    public void SetMsgNumSelect(string haveMsg, int haveNow, int hameMax)
    {
        SetMsgNumCore(m_footerLabelSelect, m_footerLabelSelectCount, haveMsg, haveNow, hameMax);
    }

    /// <summary>
    /// 所持ゴールド数・使用ゴールド数表示を更新
    /// </summary>
    public void UpdateMsgNumCost()
    {
        // Cost is passed as the num value and the player's gold as the max value.
        SetMsgNumGold(null, CostGold, HaveGold);
    }

    /// <summary>
    /// 所持ゴールド数・使用ゴールド数表示を設定
    /// </summary>
    /// <param name="haveMsg"></param>
    /// <param name="haveNow"></param>
    /// <param name="hameMax"></param>
    public void SetMsgNumGold(string haveMsg, int haveNow, int hameMax)
    {
        //必要な数が足りて無い場合は、色を赤にする
        SetMsgNumCore(m_footerLabelGold, m_footerLabelGoldCount, haveMsg, haveNow, hameMax, true);
    }


    /// <summary>
    /// ナンバー表示を設定
    /// </summary>
    /// <param name="labelTitle"></param>
    /// <param name="labelNum"></param>
    /// <param name="haveMsg"></param>
    /// <param name="haveNow"></param>
    /// <param name="hameMax"></param>
    private void SetMsgNumCore(EarthUILabel labelTitle, EarthUILabel labelNum, string haveMsg, int haveNow, int hameMax, bool useNG = false )
    {
        //タイトル書き換え
        if (labelTitle != null)
        {
            if (string.IsNullOrEmpty(haveMsg) == false)
            {
                SetLabelMsg(labelTitle, haveMsg);
            }
        }

        if (labelNum != null)
        {
            // The NG key applies only to gold calls (useNG true) where CostGold exceeds HaveGold.
            // For example, a cost of 500 with 300 gold gives "SYS_NUM_NG", and a cost of 300 with
            // 300 gold gives "SYS_NUM_2". The check reads the CostGold property, not haveNow, so
            // explicit numbers passed to SetMsgNumGold are coloured by CostGold.
            string msgKey = (useNG == false || CostGold <=  HaveGold) ? "SYS_NUM_2" : "SYS_NUM_NG";
            // The num and max values go to msgMng before SetLabelMsg resolves the key, so this
            // order must stay.
            msgMng.instance.InsertMsg("num", haveNow);
            msgMng.instance.InsertMsg("max", hameMax);
            SetLabelMsg(labelNum, msgKey);
        }
    }

    /// <summary>
    /// ポイント数の表示を更新
    /// </summary>
    public void UpdateMsgPoint()
    {
        SetMsgPoint(null, PointNum);
    }

    /// <summary>
    /// ポイント数の表示を設定
    /// </summary>
    /// <param name="titleMsg"></param>
    /// <param name="num"></param>
    public void SetMsgPoint(string titleMsg, int num)
    {
        SetMsgPointCore(m_footerLabelPoint, m_footerLabelPointCount, titleMsg, num);
    }

    /// <summary>
    /// ポイント数の表示を設定
    /// </summary>
    /// <param name="labelTitle"></param>
    /// <param name="labelNum"></param>
    /// <param name="titleMsg"></param>
    /// <param name="num"></param>
    private void SetMsgPointCore(EarthUILabel labelTitle, EarthUILabel labelNum, string titleMsg, int num)
    {
        //タイトル書き換え
        if (labelTitle != null)
        {
            if (string.IsNullOrEmpty(titleMsg) == false)
            {
                SetLabelMsg(labelTitle, titleMsg);
            }
        }

        //ナンバー書き換え
        if (labelNum != null)
        {
            // Point displays insert only a num value, with no max.
            string msgKey = "SYS_NUM_3";
            msgMng.instance.InsertMsg("num", num);

            SetLabelMsg(labelNum, msgKey);
        }
    }

    /// <summary>
    /// プラスボタン名称を変更
    /// </summary>
    /// <param name="plusMsg"></param>
    public void SetMsgPlusBtn(string plusMsg)
    {
        // Returns without change when the prefab has no plus label.
        if (m_footerLabelPlus == null) return;

        SetLabelMsg(m_footerLabelPlus, plusMsg);
    }



    /// <summary>
    /// ソートボタン名を変更
    /// </summary>
    /// <param name="msgSwitch"></param>
    /// <param name="msgSort"></param>
    public void SetMsgSort(string msgSwitch, string msgSort)
    {
        if (m_footerLabelSort == null) return;

        // Only the sort label is rewritten here.
        SetLabelMsg(m_footerLabelSort, msgSort);
    }

    /// <summary>
    /// 選択設定あり
    /// </summary>
    /// <param name="selectMax"></param>
    /// <param name="cbSelectClear"></param>
    public void SetSelectInfo(int selectMax, EarthUIButton.TouchAction cbSelectClear)
    {
        // The clear callback only reaches the button if this runs before InitPanelObject binds it.
        m_selectMax = selectMax;
        m_cbSelectClear = cbSelectClear;
    }

    public void InitSelectInfo(int selectMax, EarthUIButton.TouchAction cbSelectClear = null)
    {
        // With no callback, the built-in handler is used; it clears the registered list's
        // selection and refreshes the count.
        if (cbSelectClear == null) cbSelectClear = OnTouchSelectClear;
        SetSelectInfo(selectMax, cbSelectClear);
    }

    public void OnTouchSelectClear(GameObject obj)
    {
        // Only one list is cleared: the equipment list when set, otherwise the skill list.
        if (m_equipIconList != null) m_equipIconList.ResetCursorSelect();
        else if (m_skillIconList != null) m_skillIconList.ResetCursorSelect();

        UpdateMsgNumSelect();
    }

    /// <summary>
    /// Sets a button's sprite and, when a sprite exists, its label to the valid or invalid look.
    /// With more than one child, the label is searched for among the children. Otherwise it is
    /// taken from the first child, so obj needs at least one child. Without an EarthUISprite on
    /// obj, nothing changes.
    /// </summary>
    public static  void SetBtnValid(GameObject obj, euiButton.eType btnType, bool valid)
    {
        EarthUISprite  spr = null;
        EarthUILabel lbl = null;

        spr = obj.GetComponent<EarthUISprite>();

        if (obj.transform.childCount > 1)
        {
            lbl = obj.transform.GetComponentInChildren<EarthUILabel>();
        }
        else
        {
            lbl = obj.transform.GetChild(0).GetComponent<EarthUILabel>();
        }

        if (spr != null)
        {
            euiButton.SetSprite(spr, btnType, valid);

            if (lbl != null)
            {
                euiButton.SetLabel(lbl, btnType, valid);
            }
        }
    }

    /// <summary>
    /// Returns silently when the root is null, the path is empty or no child exists at that path.
    /// </summary>
    public static void SetBtnValid(Transform trans, string path, euiButton.eType btnType, bool valid)
    {
        if (trans == null || string.IsNullOrEmpty(path))
        {
            return;
        }

        Transform itemTrans = trans.FindChild(path);
        if (itemTrans == null)
        {
            return;
        }

        SetBtnValid(itemTrans.gameObject, btnType, valid); 
    }

    //ソート用
    private List<euiItemIconList> m_itemList = new List<euiItemIconList>();

    private List<euiSkillIconList> m_skillList = new List<euiSkillIconList>();

    private List<euiEquipIconList> m_equipList = new List<euiEquipIconList>();

    /// <summary>
    /// Clearing m_infoSort and isInitSort makes DispSortWindow do nothing until the next
    /// AddSortList.
    /// </summary>
    public void ResetSortList()
    {
        m_itemList.Clear();
        m_skillList.Clear();
        m_equipList.Clear();

        m_infoSort = null;
        isInitSort = false;
    }

    public void AddSortList(euiItemIconList list)
    {
        // Adding an item list drops any skill or equipment lists, so the footer serves one kind at
        // a time.
        if (m_skillList.Count > 0 || m_equipList.Count > 0) ResetSortList();

        // The first list of a kind supplies the starting infoSort and refreshes the sort and have
        // labels.
        if (m_itemList.Count <= 0)
        {
            m_infoSort = list.m_infoSort;

            UpdateSortLabel();
            UpdatePlusBtn();
        }

        // Adding the same list twice has no effect. SetNowTabInfo then replaces m_infoSort with
        // that of whichever list is displayed.
        if (! m_itemList.Contains(list)) m_itemList.Add(list);
        SetNowTabInfo();

        isInitSort = true;
    }

    public void AddSortList(euiSkillIconList list)
    {
        if (m_itemList.Count > 0 || m_equipList.Count > 0) ResetSortList();

        if (m_skillList.Count <= 0)
        {
            m_infoSort = list.m_infoSort;

            UpdateSortLabel();
            UpdatePlusBtn();
        }

        if (! m_skillList.Contains(list)) m_skillList.Add(list);
        SetNowTabInfo();

        isInitSort = true;
    }

    public void AddSortList(euiEquipIconList list)
    {
        if (m_skillList.Count > 0 || m_itemList.Count > 0) ResetSortList();

        if (m_equipList.Count > 0)
        {
            // Lists with category None and lists with any other category are not mixed. Holding a
            // None list and adding a non-None one (or the reverse) resets, so the new list becomes
            // the first and supplies infoSort.
            if (m_equipList[0].m_category == eEQUIPMENT_PART.None && list.m_category != eEQUIPMENT_PART.None) ResetSortList();
            if (m_equipList[0].m_category != eEQUIPMENT_PART.None && list.m_category == eEQUIPMENT_PART.None) ResetSortList();
        }

        if (m_equipList.Count <= 0)
        {
            m_infoSort = list.m_infoSort;

            UpdateSortLabel();
            UpdatePlusBtn();
        }

        if (!m_equipList.Contains(list)) m_equipList.Add(list);
        SetNowTabInfo();

        isInitSort = true;
    }



    //ソート用
    private infoSort m_infoSort;

    private bool isInitSort = false;

    /// <summary>
    /// Reuses an open euiItemSort scene or starts one. It passes the current infoSort and close
    /// callback, and sets the category and sort scene from the first list of the held kind.
    /// Equipment with category None maps to weapon, and any other equipment category maps to
    /// protector.
    /// </summary>
    public void DispSortWindow(GameObject obj)
    {
        if (!isInit) { return; }
        if (!isInitSort) { return; }


        euiItemSort sort = nguiMng.instance.GetScene<euiItemSort>();
        if (sort == null)
        {
            sort = nguiMng.instance.StartScene<euiItemSort>(-1);
        }

        if (sort != null)
        {
            // Defaults to CBItemSort unless SetSortCallBack supplied another handler.
            if (m_sortCBAction == null)
            {
                m_sortCBAction = CBItemSort;
            }
            sort.SetuUpDispBefore(m_infoSort, m_sortCBAction);

            if (m_equipList.Count > 0)
            {
                sort.SetuUpDispDetailBtn();

                if (m_equipList[0].m_category == eEQUIPMENT_PART.None)
                {
                    sort.category = euiItemSort.CATEGORY.weapon;
                }
                else
                {
                    sort.category = euiItemSort.CATEGORY.protector;
                }
                sort.m_sortScene = m_equipList[0].m_sortType;
            }
            if (m_skillList.Count > 0)
            {
                sort.SetuUpDispDetailBtn();

                sort.category = euiItemSort.CATEGORY.skill;
                sort.m_sortScene = m_skillList[0].m_sortType;
            }
            if (m_itemList.Count > 0)
            {
                sort.category = euiItemSort.CATEGORY.tool;
                sort.m_sortScene = m_itemList[0].m_sortType;
            }

            // Disp is called only when the window is not already showing, so a second press does
            // not reopen it.
            if (!sort.IsDisp())
            {
                sort.Disp();
            }
        }
    }

    private euiItemSort.cbClose m_sortCBAction;
    public void SetSortCallBack(euiItemSort.cbClose action)
    {
        m_sortCBAction = action;
    }

    /// <summary>
    /// Applies the chosen sort only to lists that are currently displayed; hidden lists keep their
    /// previous sort.
    /// </summary>
    public void CBItemSort(infoSort infoSort, bool isChange)
    {

        if (!isInit) { return; }

        m_infoSort = infoSort;

        if (m_itemList.Count > 0)
        {
            foreach (euiItemIconList data in m_itemList)
            {
                if (data.IsDisp())
                {
                    data.SetSort(m_infoSort, isChange);
                }
            }
        }

        if (m_skillList.Count > 0)
        {
            foreach (euiSkillIconList data in m_skillList)
            {
                if (data.IsDisp())
                {
                    data.SetSort(m_infoSort, isChange);
                }
            }
        }

        if (m_equipList.Count > 0)
        {
            foreach (euiEquipIconList data in m_equipList)
            {
                if (data.IsDisp())
                {
                    data.SetSort(m_infoSort, isChange);
                }
            }
        }

        // UpdateSortLabel calls SetNowTabInfo, which can replace the stored infoSort with the
        // displayed list's own object.
        UpdateSortLabel();
    }

    public void UpdateSortLabel()
    {
        // Nothing is written until AddSortList or the sort window has provided an infoSort.
        if (m_infoSort == null) { return; }
        SetNowTabInfo(); // ここで設定しとく

        if (m_footerLabelSort1 != null)
        {
            // The key starts as "SYS_ITEM_SORT_0103" in light grey. If any filter from NEW up to
            // NUM is off, it switches to "SYS_ITEM_SORT_0102" in yellow.
            string msgKey = "SYS_ITEM_SORT_0103";
            m_footerLabelSort1.color = new Color(0.88f, 0.88f, 0.88f);
            for (eITEMSORTFILTER i = eITEMSORTFILTER.NEW; i < eITEMSORTFILTER.NUM; i++)
            {
                if (m_infoSort.GetFilter(i) == false)
                {
                    msgKey = "SYS_ITEM_SORT_0102";
                    m_footerLabelSort1.color = new Color(1f, 1f, 0f);
                    break;
                }
            }
            SetLabelMsg(m_footerLabelSort1, msgKey);
        }
        if (m_footerLabelSort2 != null)
        {
            string msgKey = GetSortTypeName(m_infoSort.GetSortRule());
            SetLabelMsg(m_footerLabelSort2, msgKey);
        }
    }


    /// <summary>
    /// ソート名を求める
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private string GetSortTypeName(eLISTSORT type)
    {
        // The key is built from the enum's integer value; for example, a value of 3 gives
        // "SYS_ITEM_SORT_3".
        return "SYS_ITEM_SORT_" + ((int)type);
    }


    //フッター更新用
    private IEnumerator m_CorFotterUpd = null;
    private void StartCorFotterUpd()
    {
        // Stopping first ensures only one watcher runs.
        StopCorFotterUpd();
        if (m_CorFotterUpd == null)
        {
            m_CorFotterUpd = CorFotterUpd();
            CoroutineMng.Start(m_CorFotterUpd);
        }
    }

    private void StopCorFotterUpd()
    {
        if (m_CorFotterUpd != null)
        {
            CoroutineMng.Stop(m_CorFotterUpd);
            m_CorFotterUpd = null;
        }
    }

    //フッター内容を切り替えたときに、選択しているソートに応じたソート方法表示を切り替えるための監視
    private IEnumerator CorFotterUpd()
    {
        // Each frame compares the displayed-list code from SetNowTabInfo with the last one and
        // refreshes the sort labels only when it changes. The first frame with any displayed list
        // differs from 0, so the labels are set once at start.
        int nowDisp = 0;
        while (true)
        {
            if (nowDisp != SetNowTabInfo())
            {
                nowDisp = SetNowTabInfo();
                UpdateSortLabel();
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns a code for the displayed list. Item lists give 1000 plus the list's 1-based index,
    /// skill lists 2000 plus the index, and equipment lists 3000 plus the index. A displayed
    /// equipment list with category None gives 4000. As a side effect, m_infoSort is set to that
    /// list's infoSort. With no lists it returns 0. If lists exist but none is displayed, it
    /// returns the base plus the list count; for example, two hidden item lists give 1002.
    /// </summary>
    private int SetNowTabInfo()
    {
        int nowDisp = 0;
        if (m_itemList.Count > 0)
        {
            nowDisp = 1000;
            foreach (euiItemIconList data in m_itemList)
            {
                ++nowDisp;
                if (data.IsDisp())
                {
                    m_infoSort = data.m_infoSort;
                    return nowDisp;
                }
            }
        }


        if (m_skillList.Count > 0)
        {
            nowDisp = 2000;
            foreach (euiSkillIconList data in m_skillList)
            {
                ++nowDisp;
                if (data.IsDisp())
                {
                    m_infoSort = data.m_infoSort;
                    return nowDisp;
                }
            }
        }


        if (m_equipList.Count > 0)
        {
            nowDisp = 3000;
            foreach (euiEquipIconList data in m_equipList)
            {
                ++nowDisp;
                if (data.IsDisp())
                {
                    if (data.m_category == eEQUIPMENT_PART.None) nowDisp = 4000;
                    m_infoSort = data.m_infoSort;
                    return nowDisp;
                }
            }
        }

        return nowDisp;
    }

    /// <summary>
    /// ショップ開く
    /// </summary>
    /// <param name="obj"></param>
    private void OnTouchPlus(GameObject obj)
    {
        // Opens the gem shop expansion with UpdatePlusBtn as the callback.
        Earth.GemShop.OpenExpand(this.UpdatePlusBtn);
    }

    /// <summary>
    /// Refreshes the have count from the skill or equipment category limits. Item lists leave the
    /// counts at 0/0 with an empty title. The plus button is hidden once the equipment category
    /// maximum reaches GAMEDEFINE.ITEM_CATEGORY_EQUIP_MAX, whatever list kind is held. Otherwise
    /// only its label is set to "SYS_EXPAND", and its visibility is left as it was.
    /// </summary>
    public void UpdatePlusBtn()
    {
        int maxCategory = 0;
        int nowCategory = 0;
        string haveMsg = string.Empty;
        string plusMsg = "SYS_EXPAND";

        if (m_skillList.Count > 0)
        {
            maxCategory = dbUser.instance.GetItemCategoryMax(eITEMCATEGORY.SKILL_ID);
            nowCategory = dbUser.instance.GetItemCategoryCnt(eITEMCATEGORY.SKILL_ID);
            haveMsg = "SYS_PINFO_NOW_SKILL";
        }

        if (m_equipList.Count > 0)
        {
            maxCategory = dbUser.instance.GetItemCategoryMax(eITEMCATEGORY.PARTS_ID);
            nowCategory = dbUser.instance.GetItemCategoryCnt(eITEMCATEGORY.PARTS_ID);
            haveMsg = "SYS_PINFO_NOW_EQUIP";
        }

        // With AutoHaveMsg, the title label gets the category message; otherwise only the number
        // is written and the prefab's title stays.
        if (AutoHaveMsg)
        {
            SetMsgNum(haveMsg, nowCategory, maxCategory);
        }
        else
        {
            SetMsgNumCore(null, m_footerLabelHaveCount, null, nowCategory, maxCategory);
        }
        

        if (dbUser.instance.GetItemCategoryMax(eITEMCATEGORY.PARTS_ID) >= GAMEDEFINE.ITEM_CATEGORY_EQUIP_MAX)
        {
            if (m_btnPlus != null)
            {
                uiUtil.SetActive(m_btnPlus, false);
            }
        }
        else
        {
            SetMsgPlusBtn(plusMsg);
        }
    }

    /// <summary>
    /// Forwards the touch only when a decision callback is set; otherwise the press does nothing.
    /// </summary>
    private void OnTouchDecision(GameObject obj)
    {
        if (m_cbDecision != null)
        {
            m_cbDecision(obj);
        }
    }
    private void OnTouchBack(GameObject obj)
    {
        if (m_cbBack != null)
        {
            m_cbBack(obj);
        }
    }
}
