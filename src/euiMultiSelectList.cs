/*
 * Shows a scrolling list of choices opened from euiMultiSetting and records which choice the user
 * touched. SceneMain loads the window and cursor assets; once both have loaded, Init builds the
 * window, creates the scroll list and clones a template button for each choice, placing the cursor
 * under the row that matches m_ListIndex. Showing the scene starts DispWait, which waits for
 * isInit before playing "open", and the end of that animation lays out and shows the list.
 * Touching a row stores its text and index in public fields and ends the scene, and when the scene
 * is hidden DispOffWait calls OnEndAction so the opener can read those fields.
 */
using System.Collections;
using UnityEngine;

public class euiMultiSelectList : euiScene
{
    nguiObject m_SelectList = null;
    nguiObject m_cursorUi = null;
    Transform mTrans;
    public Transform cachedTransform
    {
        get { return mTrans; }
    }

    public euiMultiSetting m_parent = null;
    public System.Action OnEndAction;
    /// <summary>
    /// Display text of the chosen row. The opener seeds it, OnTouchPanel overwrites it, and the
    /// opener reads it back inside OnEndAction.
    /// </summary>
    public string m_buttanLabel = null;
    /// <summary>
    /// Index of the selected choice, where 0 is the "none" row. AddListBtn uses it to decide which
    /// row gets the cursor, and OnTouchPanel replaces it with the touched row's index.
    /// </summary>
    public int m_ListIndex = 0;
    public bool m_listFlag = true;//募集中？(true)協力依頼中(false)表示
    private nguiListPanel m_listPanel = null;

    /// <summary>
    /// シーンを終了
    /// </summary>
    protected override void FinalizeScene()
    {
        Unload();
    }

    /// <summary>
    /// 初期化待ち→初期化処理
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        // Cleared before loading so that DispWait keeps waiting if the scene is shown before Init
        // has run.
        isInit = false;
        this.Load();
        if (!m_SelectList.isLoaded) yield return WaitLoadObject(m_SelectList);
        if (!m_cursorUi.isLoaded) yield return WaitLoadObject(m_cursorUi);

        // If either asset fails, the scene ends without Init, so mTrans and m_listPanel stay null.
        if (m_SelectList.isError || m_cursorUi.isError)
        {
            EndScene();
            yield break;
        }

        this.Init();
        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        // Repeated calls with the same state return here, so the fade coroutine cannot start twice
        // and OnEndAction cannot fire twice in a row.
        if (m_visible == visible) return;
        m_visible = visible;

        if (visible)
        {
            ChangeLoadPriority(m_SelectList);
            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            if (m_DispWaitCor != null)
            {
                // Stopping a pending DispWait keeps "open" from playing after the scene has been
                // hidden.
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            if(m_listPanel != null) m_listPanel.DispOff();
            DispOffWait();
        }
    }

    System.Collections.IEnumerator m_DispWaitCor = null;
    /// <summary>
    /// ディスプレイ Wait
    /// </summary>
    private IEnumerator DispWait()
    {
        nguiMng mng = SingletonMonoBehaviour<nguiMng>.instance;
        mng.FadeOut(this, 1f, 0.375f);
        while (!isInit) yield return null;
        // Runs only after Init, so mTrans is set. When this animation ends, OnEndWinAnim
        // repositions and shows the list.
        uiUtil.PlayAnim(mTrans, "open");
        // Clearing the field lets the next SetVisible(true) start a fresh coroutine.
        m_DispWaitCor = null;
    }

    /// <summary>
    /// ディスプレイ OFF Wait
    /// </summary>
    void DispOffWait()
    {
        if (OnEndAction != null)
        {
            // Runs before the close animation, so the opener reads m_buttanLabel, m_ListIndex and
            // m_listFlag as they stand when the scene is hidden.
            OnEndAction();
        }

        uiUtil.PlayAnim(mTrans, "close");
        if (m_listPanel == null) return;
        m_listPanel.DispOff();
        uiUtil.SetActive(mTrans, false);
        nguiMng mng = SingletonMonoBehaviour<nguiMng>.instance;
        mng.FadeIn(this, 0.375f);
    }


    public override bool IsActive()
    {
        return uiUtil.IsActive(m_SelectList);
    }

    /// <summary>
    /// ロード
    /// </summary>
    private void Load()
    {
        // The null checks let Load run again without requesting the same assets twice.
        if (m_SelectList == null)
            m_SelectList = LoadObject("Multi_Select_UI");
        if (m_cursorUi == null)
            m_cursorUi = LoadObject("Weapon_Panel_Selected");
    }

    /// <summary>
    /// 開放
    /// </summary>
    private void Unload()
    {
        DestroyObject(ref m_SelectList);
        DestroyObject(ref m_cursorUi);
        // The list panel comes from CreateList rather than LoadObject, so it is released on its
        // own path.
        if (m_listPanel != null)
        {
            m_listPanel.Unload();
        }
        m_listPanel = null;

    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init()
    {
        m_SelectList.Instantiate(this.gameObject);
        // mTrans is cached here, and DispWait and DispOffWait animate it.
        Transform root = mTrans = m_SelectList.transform;
        uiUtil.SetActive(root, false);
        root.localPosition = new Vector3(0f, 350f);

        // アニメーションイベントを登録
        uiUtil.InitAnim(root, new string[] { "idle_out", "open", "close", "idle" });
        uiUtil.RegisterAnimCallBack(root, OnEndWinAnim);

        //戻るボタン
        euiButton.AddTouchEvent(root, "Offset/Button_Back", OnTouchBack);
        euiButton.SetBackButton(root, "Offset/Button_Back");

        // The list must exist before AddListBtn runs, because every clone is added to m_listPanel.
        CreateList();
        GameObject originalPanel = uiUtil.FindGameObject(root, "Offset/Btn");
        // Every clone copies this component from the template, which gives each row a place to
        // hold its index.
        if(originalPanel.GetComponent<multiSetting>() == null)
        {
            originalPanel.AddComponent<multiSetting>();
        }
        //選択ボタン生成
        //募集中状態指定       
        if (m_listFlag)
        {
            uiUtil.SetLabelMsg(root, "Offset/Head_Offset/Head_Label", "SYS_MULTI_RECRUITING");
            // Recruiting mode builds six rows: row 0 uses "SYS_MULTI_SETTING_NON" and rows 1–5 use
            // "SYS_MULTI_RECRUITING_1" to "_5". The last-row flag is true only when i is 5.
            for (int i = 0; i < 6; i++)
            {
                string msg = i == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_RECRUITING_" + i;
                AddListBtn(originalPanel, i, msg, i + 1 == 6);
            }
        }
        //協力依頼指定
        else if (!m_listFlag)
        {
            uiUtil.SetLabelMsg(root, "Offset/Head_Offset/Head_Label", "SYS_MULTI_TARGET");
            // Target mode builds eight rows the same way with "SYS_MULTI_TARGET_" keys, and only i
            // = 7 counts as the last row.
            for (int i = 0; i < 8; i++)
            {
                string msg = i == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_TARGET_" + i;
                AddListBtn(originalPanel, i, msg, i + 1 == 8);
            }
        }
        // The template is hidden after cloning, so only the clones appear in the list.
        uiUtil.SetActive(originalPanel.transform, false);
    }

    private void AddListBtn(GameObject originalPanel,int index,string msg,bool addLast)
    {
        //ボタンの複製
        GameObject OBJListBtn = GameObject.Instantiate(originalPanel) as GameObject;
        multiSetting settingData = OBJListBtn.GetComponent<multiSetting>();
        settingData.index = index;
        uiUtil.SetLabelMsg(OBJListBtn.transform, "Label", msg);
        euiButton.AddTouchEvent(OBJListBtn, OnTouchPanel);
        //ボタンのリストへの追加
        //一番上は大きめリンク
        if (index == 0)
        {
            Bounds boundsa = new Bounds(new Vector3(-5f, 25f), new Vector3(500f, 130f));
            // The third argument is index + 1, so rows are numbered from 1. Row 0 gets a 130-high
            // box shifted up, the last row a 190-high box shifted down, and the others a 110-high
            // box.
            m_listPanel.Add(OBJListBtn, boundsa, index + 1);
        }
        //一番下は大きめのリンク
        else if(addLast)
        {
            Bounds bounds = new Bounds(new Vector3(-5f, -25f), new Vector3(500f, 190f));
            m_listPanel.Add(OBJListBtn, bounds, index + 1);
        }
        else
        {
            Bounds bounds = new Bounds(new Vector3(-5f, 12f), new Vector3(500f, 110f));
            m_listPanel.Add(OBJListBtn, bounds, index + 1);
        }
        //選択済みの選択項目にだけカーソルを表示
        if (m_ListIndex == index)
        {
            // Only the row whose index equals m_ListIndex gets the cursor. Its frame is scaled to
            // 0.65 and resized, and its circle child is destroyed.
            m_cursorUi.Instantiate(OBJListBtn);
            m_cursorUi.transform.localPosition = new Vector3(3, 72);
            EarthUISprite frame = euiLayoutBase.FindComponent<EarthUISprite>(m_cursorUi.transform, "Weapon_Panel_Selected_Offset/Frame");  //リストボタン（通常装備設定用)
            if (frame != null)
            {
                frame.transform.localScale = Vector3.one * 0.65f;
                frame.SetDimensions(1113, 270);
            }
            GameObject BtnCircleL = euiLayoutBase.FindGameObject(m_cursorUi.transform, "Weapon_Panel_Selected_Offset/Circle");//リストボタン（通常装備設定用)
            if (BtnCircleL != null)
            {
                GameObject.Destroy(BtnCircleL);
            }

        }
    }

    private void CreateList()
    {
        //リストを生成
        nguiListInfo info = new nguiListInfo();
        // A single vertical column clipped to this rectangle, with a scroll bar.
        info.clipRange = new Vector4(-5f, 24f, 480f, 510f);
        info.softness = new Vector2(0, 5);
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.Top;
        info.addPos = eNguiListAddPos.BottomLeft;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;
        m_listPanel = Earth.ListUI.Create("MultiSelectList", this.transform, info);
        m_listPanel.colliderDepth = 0;
        // One above the scene's renderQueue, so the list draws above the window.
        m_listPanel.renderQueue = renderQueue + 1;
    }

    public void Open(System.Action onEndAction)
    {
        OnEndAction = onEndAction;
        this.Disp();
    }
    //ボタンが押されたときのイベント
    void OnTouchPanel(GameObject obj)
    {
        if (m_cursorUi.gameObject != null)
        {
            // The cursor moves under the touched button before the scene ends.
            uiUtil.SetParent(m_cursorUi.gameObject, obj); //カーソルのオブジェクトを、タッチされたボタンの子に設定
        }

        //ボタンの名前を取得
        var label = uiUtil.FindComponent<EarthUILabel>(obj.transform, "Label");
        // label.text is passed through msgMng.GetMsg to produce the text the opener will show.
        m_buttanLabel = SingletonMonoBehaviour<msgMng>.instance.GetMsg(label.text);
        //選択肢番号を取得
        m_ListIndex = obj.GetComponent<multiSetting>().index;

        this.EndScene();//親シーンに戻る
    }

    void OnTouchBack(GameObject obj)
    {
        this.EndScene();
    }

    void OnEndWinAnim(GameObject obj, string tag)
    {
        // Only the "open" tag is handled, so the list is laid out and shown once the opening
        // animation finishes.
        if (tag == "open" && m_listPanel != null)
        {
            m_listPanel.Reposition();
            m_listPanel.Disp(false);
        }
    }
}
