/*
 * Shows the emotional stamp grid scene. Callers fill m_stampList, m_setStampIdList,
 * m_openingWindow and the touch action before SceneMain runs, because Load and Init read them.
 * Load loads "Multi_Stamp_UI" plus one sprite per listed ID. Init instantiates the panel at 90%
 * scale, builds an euiListPanel in CreateList and registers the panel with one item per ID. The
 * list calls OnDispIn with a 1-based index; SetListItem then applies the sprite, animations and
 * touch action, and marks IDs found in m_setStampIdList. Showing waits for isInit before
 * displaying the list and refreshing labels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;       // List, Dictionary

/* シーン */
public class euiStampList : euiScene
{
    #region member
    /// <summary>
    /// Position i in this list corresponds to list item i + 1.
    /// </summary>
    public List<string> m_stampList;            // IDのみのリスト
    /// <summary>
    /// Per-item bounds passed to Register: centred at the origin, 120 by 120.
    /// </summary>
    Bounds StampBounds = new Bounds(new Vector3(0.0f, 0.0f), new Vector3(120.0f, 120.0f)); // スタンプサイズ120x120 

    /// <summary>
    /// Attached to items in SetListItem, so only items set up after SetTouchEvent receive it.
    /// </summary>
    EarthUIButton.TouchAction m_touchAction;    // タッチアクション

    euiListPanel m_listPanel;                   // リストパネル
    nguiObject m_originalPanel;                 // オリジナルオブジェクト

    /// <summary>
    /// Registered on the panel and on every item; this class itself plays only "idle_out", "open0"
    /// and "idle".
    /// </summary>
    string[] StampAnim = new string[]
    {
        "open", "close",
		"idle", "idle_out",
        "open0", "open2", "open3", "open4", "open5", "open6",
	};

    IEnumerator m_DispWaitCor = null;

    /// <summary>
    /// Copied into nguiListInfo by CreateList, so changes take effect only before Init.
    /// </summary>
    public Vector4 m_clipRange = new Vector4(0.0f, 0.0f, 500.0f, 280.0f);
    public Vector2 m_softness = new Vector2(0.0f, 10.0f);
    public eNguiListMovement m_movement = eNguiListMovement.Vertical;
    /// <summary>
    /// Number of columns when movement is vertical; horizontal lists use a single row instead.
    /// </summary>
    public int m_xNum = 4;
    public List<string> m_setStampIdList;       // セットしているスタンプ
    /// <summary>
    /// Selects "open0" instead of "idle" for items set up while this is true.
    /// </summary>
    public bool m_openingWindow;                // 開いた直後のウィンドウかどうか
    #endregion

    #region menber function

    // スタンプタッチ時通知用のイベント登録
    public void SetTouchEvent(EarthUIButton.TouchAction action)
    {
        m_touchAction = action;
    }

    // 破棄処理
    protected override void FinalizeScene()
    {
        Unload();
    }

    // 初期化処理　リソースロード 
    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
        isInit = false;

        Load();
       
        //オブジェクトとリソースがロードされるのを待つ
        if (m_originalPanel.isLoaded == false)
        {
            // Waits for the panel resource; the stamp sprites requested in Load are not awaited
            // here.
            yield return this.WaitLoadObject(m_originalPanel);
        }

        // On error the scene ends without Init, leaving m_listPanel null.
        if (m_originalPanel.isError)
        {
            this.EndScene();
            yield break;
        }

        Init();

        isInit = true;
    }

    // 表示切り替え
    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible)
        {
            return;
        }
        m_visible = visible;

        if (visible)
        {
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
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            // The list panel is null if the scene is hidden before Init.
            if (m_listPanel != null)
            {
                m_listPanel.DispOff();
            }
            DispOffWait();
        }
    }

    // 表示待ち
    IEnumerator DispWait()
    {
        // 準備完了する
        while (isInit == false)
        {
            yield return null;
        }

        if (m_listPanel != null)
        {
            // Repositions before displaying so the layout includes the registered items.
            m_listPanel.Reposition();
            m_listPanel.Disp(false);
        }

        // Labels are refreshed on every show, picking up changes to m_setStampIdList made while
        // hidden.
        SetSlotLabelAll();

        m_DispWaitCor = null;
    }

    // 表示OFF待ち
    void DispOffWait()
    {
        if (m_listPanel != null)
        {
            m_listPanel.DispOff();
        }
    }
    #endregion

    #region private function
    // リソースロード
    void Load()
    {
        if (m_originalPanel == null)
        {
            m_originalPanel = LoadObject("Multi_Stamp_UI");
        }

        // Unload releases sprites for whatever IDs the list holds at that time.
        if (m_stampList != null)
        {
            // ここでスタンプの画像ロードしたらプレハブにアタッチする。
            for (int i = 0; i < m_stampList.Count; ++i)
            {
                LoadSprite(m_stampList[i]);
            }
        }
    }

    // リソース破棄
    void Unload()
    {
        DestroyObject(ref m_originalPanel);

        if (m_stampList != null)
        {
            for (int i = 0; i < m_stampList.Count; i++)
            {
                UnloadSprite(m_stampList[i]);
            }
        }

        if (m_listPanel != null)
        {
            // Cleared after unloading so a second Unload skips it.
            m_listPanel.Unload();
            m_listPanel = null;
        }
    }

    // 初期化
    void Init()
    {
        //本体オブジェクト
        m_originalPanel.Instantiate(m_transform);
        Transform trans = m_originalPanel.transform;
        trans.localPosition = new Vector3(0.0f, 0.0f);
        Vector3 scale = trans.localScale;
        // Shrinks the instantiated panel to 90% of its prefab scale.
        trans.localScale = scale * 0.9f;

        uiUtil.SetActive(trans, false);

        //アニメーション登録
        uiUtil.InitAnim(trans, StampAnim);
        uiUtil.PlayAnim(trans, "idle_out");

        uiUtil.SetActive(trans, "Offset/Slot_Frame/Label_Page", false);
        uiUtil.SetActive(trans, "Offset/Slot_Select", false);

        //一覧の生成
        CreateList();

        // The panel stays active only while it is registered and its items are added, then it is
        // hidden again.
        GameObject targetPanel = m_originalPanel.gameObject;
        uiUtil.SetActive(targetPanel, true);

        if (m_stampList != null)
        {
            // 一覧表示エリア：ボトム
            if (0 < m_stampList.Count)
            {
                int goid = m_listPanel.Register(targetPanel, StampBounds, OnDispIn, null);
                // Adds m_stampList.Count entries of the type just registered; a null or empty list
                // registers nothing and leaves the list empty.
                m_listPanel.Add(goid, m_stampList.Count, 0);
            }
        }
        uiUtil.SetActive(targetPanel, false);
        m_listPanel.Disp(false);
    }

    // 一覧を生成する  
    void CreateList()
    {
        // 一覧表示エリア：上部
        nguiListInfo info = new nguiListInfo();
        info.clipRange = m_clipRange;
        info.softness = m_softness;
        info.movement = m_movement;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.Top;
        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        // Vertical lists use m_xNum columns; otherwise the layout is fixed at one row.
        if (m_movement == eNguiListMovement.Vertical)
        {
            info.xNum = m_xNum;
        }
        else
        {
            info.yNum = 1;
        }
        info.fitItem = false;
        info.scrollBar = true;

        m_listPanel = Earth.ListUI.Create<euiListPanel>("StampList", m_transform, info);
        m_listPanel.colliderDepth = 0;
        m_listPanel.SetTouchEnable(true);
        // The list follows the scene's render queue.
        m_listPanel.renderQueue = renderQueue;
    }

    void OnDispIn(Transform trans, int index)
    {
        // The panel supplies a 1-based index, so the first item arrives as 1 and reads
        // m_stampList[0]; GetItem(i + 1) elsewhere uses the same offset.
        index--;
        SetListItem(trans, index);
    }

    // リストアイテムをセットする
    void SetListItem(Transform trans, int index)
    {
        if (m_stampList != null)
        {
            entityEmotionalStampMast mast = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Get(m_stampList[index]);

            // データ登録
            euiStampListItem item = trans.gameObject.AddMissingComponent<euiStampListItem>();
            item.stampId = m_stampList[index];

            uiUtil.SetSprite(trans, "Offset/Slot_Frame", mast.fileName);

            // アニメ登録
            uiUtil.InitAnim(trans, StampAnim);
            // アニメ再生
            if (m_openingWindow)
            {
                uiUtil.PlayAnim(trans, "open0");
            }
            else
            {
                uiUtil.PlayAnim(trans, "idle");
            }

            // タッチイベント登録
            euiButton.AddTouchEvent(trans, "Offset/Slot_Frame", m_touchAction);

            // Without m_setStampIdList, no slot is marked.
            if (m_setStampIdList != null)
            {
                SetSlotLabel(trans, item.stampId, m_setStampIdList);
            }
        }
    }

    // スロットにラベルを付ける
    public void SetSlotLabel(Transform trans, string stampId, List<string> ids)
    {
        // GetItem may return no transform for an index, so null is ignored.
        if (trans == null)
        {
            return;
        }

        GameObject labelRoot = euiLayoutBase.FindGameObject(trans, "Offset/Slot_Frame/Label_Page");
        // Every call first resets the slot to unlabelled and white, so a stamp that is no longer
        // set loses its mark. Only the first matching ID then labels it and greys it to 128.
        uiUtil.SetActive(labelRoot, false);
        uiUtil.SetSpriteColor(trans, "Offset/Slot_Frame", new nguiColor(255, 255, 255));

        for (int i = 0; i < ids.Count; i++)
        {
            if (ids[i] == stampId)
            {
                uiUtil.SetActive(labelRoot, true);
                uiUtil.SetLabelText(labelRoot, "セット中");
                uiUtil.SetSpriteColor(trans, "Offset/Slot_Frame", new nguiColor(128, 128, 128));
                break;
            }
        }
    }

    // スロットにラベルを付ける（IDしか持ってない場合）
    public void SetSlotLabel(string stampId)
    {
        if (m_setStampIdList == null)
        {
            return;
        }

        Transform trans = null;
        // A linear search stops at the first matching ID; if no ID matches, nothing changes.
        for (int i = 0; i < m_stampList.Count; i++)
        {
            if (stampId == m_stampList[i])
            {
                trans = m_listPanel.GetItem(i + 1);
                break;
            }
        }

        if (trans == null)
        {
            return;
        }

        SetSlotLabel(trans, stampId, m_setStampIdList);
    }

    // スロットにラベルを付ける
    public void SetSlotLabelAll()
    {
        if (m_stampList == null)
        {
            return;
        }
        if (m_listPanel == null)
        {
            return;
        }
        if (m_setStampIdList == null)
        {
            return;
        }
        for (int i = 0; i < m_stampList.Count; i++)
        {
            // Items not yet created yield null and are skipped by SetSlotLabel.
            Transform trans = m_listPanel.GetItem(i + 1);
            SetSlotLabel(trans, m_stampList[i], m_setStampIdList);
        }
    }

    // STAMP 外す
    public void StampUnSelect(string stampId)
    {
        // Hides the selection marker and change label of the item holding this ID; an unknown ID
        // does nothing.
        Transform trans = null;
        for (int i = 0; i < m_stampList.Count; i++)
        {
            if (stampId == m_stampList[i])
            {
                trans = m_listPanel.GetItem(i + 1);
                break;
            }
        }
        if (trans == null)
        {
            return;
        }

        uiUtil.SetActive(trans, "Offset/Slot_Select", false);
        uiUtil.SetActive(trans, "Offset/Label_Change", false);
    }
    #endregion
}
