/*
 * Shows the received presents as a scrolling list. SceneMain loads four UI prefabs and an icon
 * layout, ends the scene if any of them fails, and builds the list and row templates. SetVisible
 * then starts DispWait, which waits for that setup, requests the present list from euiSceneMng and
 * fills the list on success. Rows are filled on demand by OnDispInPanel and OnDispOutPanel, one
 * per present plus a trailing warning-text row; m_inDispDic tracks the icons of shown rows so
 * their sprites can be released when rows scroll out.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Earth;

public class euiPresentList : euiScene
{
    //-----------------------------------------------
    // 変数.

    nguiObject m_PanelUi;
    nguiObject m_ItemUi;
    nguiObject m_SkillUi;

    nguiObject m_TextUi;

    euiListPanel m_listPanel;

    euiIconItem m_IconSys;

    public System.Action OnEndAction;
    IEnumerator m_DispWaitCor = null;
    /// <summary>
    /// Maps a row index to the icon found in that row while it is shown; OnDispOutPanel unloads
    /// that icon's sprites and drops the entry.
    /// </summary>
    Dictionary<int, euiIconItem> m_inDispDic = new Dictionary<int, euiIconItem>();

    //-----------------------------------------------
    // 関数.

    protected override void FinalizeScene()
    {
        Unload();
    }

    protected override IEnumerator SceneMain()
    {
        this.m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
        // isInit stays false until every prefab has loaded and Init and InitText have run;
        // DispWait polls it before touching the list.
        isInit = false;

        Load();

        if (!m_PanelUi.isLoaded) yield return WaitLoadObject(m_PanelUi);
        if (!m_ItemUi.isLoaded) yield return WaitLoadObject(m_ItemUi);
        if (!m_SkillUi.isLoaded) yield return WaitLoadObject(m_SkillUi);
        if (!m_TextUi.isLoaded) yield return WaitLoadObject(m_TextUi);
        // Any single failed load ends the scene before Init, so the list is never built and isInit
        // stays false.
        if (m_PanelUi.isError)
        {
            EndScene();
            yield break;
        }
        if (m_ItemUi.isError)
        {
            EndScene();
            yield break;
        }
        if (m_SkillUi.isError)
        {
            EndScene();
            yield break;
        }
        if (m_TextUi.isError)
        {
            EndScene();
            yield break;
        }
        Init();
        InitText();

        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        if (visible)
        {
            ChangeLoadPriority(m_PanelUi);
            ChangeLoadPriority(m_ItemUi);
            ChangeLoadPriority(m_SkillUi);
            m_IconSys.ChangeLoadPriority(10);

            // The null check keeps a second SetVisible(true) from starting another wait while one
            // is pending.
            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            // Hiding stops a wait that has not sent its request yet, and hides the list without
            // clearing its rows.
            if (m_DispWaitCor != null)
            {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }

            if (m_listPanel != null) m_listPanel.DispOff();
        }
    }

    IEnumerator DispWait()
    {
        while (!isInit) yield return null;

        // The list is rebuilt only when the request succeeds; on failure the existing rows stay
        // and OnEndAction is not called.
        SingletonMonoBehaviour<euiSceneMng>.instance.RequestPresentList((ret) =>
        {
            if (ret)
            {
                if (m_listPanel != null)
                {
                    m_listPanel.RemoveAll();
                    AddPresentPanel();
                    m_listPanel.Disp();
                    m_listPanel.Reposition(); // Listの再配置

                    if (OnEndAction != null) OnEndAction();
                }
            }
        });
        
        // The field is cleared once the request is sent, not when it is answered, so showing the
        // scene again sends a new request.
        m_DispWaitCor = null;
    }

    public override bool IsActive()
    {
        if (m_listPanel == null) return false;
        if (m_listPanel.gameObject == null) return false;
        return m_listPanel.gameObject.activeSelf;
    }

    void Load()
    {
        // Each asset is loaded only while its field is null, so calling Load again does not reload
        // what is already held.
        if (m_PanelUi == null) m_PanelUi = LoadObject("Mail_List_Ui");
        if (m_ItemUi == null) m_ItemUi = LoadObject("Item_Panel2");
        if (m_SkillUi == null) m_SkillUi = LoadObject("Alchemy_Skillup_Panel");

        if (m_IconSys == null) m_IconSys = AddLayout<euiIconItem>(null);

        if (m_TextUi == null) m_TextUi = LoadObject("Mail_Txt_Ui");
    }

    void Unload()
    {
        DestroyObject(ref m_PanelUi);
        DestroyObject(ref m_ItemUi);
        DestroyObject(ref m_SkillUi);
        DestroyObject(ref m_TextUi);

        if (m_IconSys != null)
        {
            m_IconSys.Unload();
            m_IconSys = null;
        }

        if (m_listPanel != null)
        {
            m_listPanel.Unload();
            m_listPanel = null;
        }
    }

    void Init()
    {
        // CreateList runs first so m_listPanel exists when the panel template's minimum depth is
        // set to the list's collider depth plus one, which is 1 because CreateList sets that depth
        // to 0.
        CreateList();
        m_PanelUi.Instantiate(this.gameObject);
        m_ItemUi.Instantiate(this.gameObject);
        m_SkillUi.Instantiate(this.gameObject);

        Transform trans = m_PanelUi.transform;
        // The panel template stays inactive; it is the object AddPresentPanel registers for
        // present rows.
        uiUtil.SetActive(trans, false);

        if (m_listPanel != null)
        {
            uiUtil.SetDepthMin(trans, m_listPanel.colliderDepth + 1);
        }

        // アイテム一覧画面(※OutListedでBoxColliderを切り替えて使用するので必ず用意).
        uiUtil.SetParent(m_IconSys.trans, trans);
        m_IconSys.DispOff();
        m_IconSys.useNewList = true;
        m_IconSys.useSkillPanel = true;
        m_IconSys.NewListSystemInit(m_ItemUi.gameObject, m_SkillUi.gameObject, null, null, null, null, null);
        m_IconSys.trans.localPosition = new Vector3(-180f, 0f);
    }

    void InitText()
    {
        m_TextUi.Instantiate(this.gameObject);

        Transform trans = m_TextUi.transform;
        // Like the panel template, the text template stays hidden and is registered by
        // AddPresentPanel as the list's last row.
        uiUtil.SetActive(trans, false);
        trans.localPosition = new Vector3(0f, 0f);
        uiUtil.SetLabelMsg(trans, "Offset/Txt_label", "SYS_PRESENT_WARNING");
    }

    void CreateList()
    {
        nguiListInfo info = new nguiListInfo();
        info.clipRange = new Vector4(0f, 45f, 510f, 650f);
        info.softness = new Vector2(0f, 20f);
        // One column, vertical scrolling with a scroll bar, with items kept in index order.
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.TopLeft;
        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;

        m_listPanel = Earth.ListUI.Create<euiListPanel>("PresentList", this.transform, info, renderQueue);
        m_listPanel.colliderDepth = 0;
    }
    
    void AddPresentPanel()
    {
        if (SingletonMonoBehaviour<euiSceneMng>.instance.PresentList != null &&
            SingletonMonoBehaviour<euiSceneMng>.instance.PresentList.Count != 0)
        {
            // Present rows are registered only when there is at least one present, and one row is
            // added per present.
            int no = m_listPanel.Register(m_PanelUi.gameObject, new Bounds(new Vector3(0f, 0f), new Vector3(530f, 160f)), OnDispInPanel, OnDispOutPanel);
            m_listPanel.Add(no, SingletonMonoBehaviour<euiSceneMng>.instance.PresentList.Count, 0);
        }

        // The warning-text row is always added after the present rows, so three presents give four
        // rows and an empty list gives only the text row; its callbacks just show or hide that
        // row.
        int no1 = m_listPanel.Register(m_TextUi.gameObject, new Bounds(new Vector3(0f, -50f), new Vector3(450f, 240f)),
            (trans, index) => 
            {
                if (trans != null)
                {
                    uiUtil.SetActive(trans, true);
                    return;
                }
            },
            (trans, index) =>
            {
                if (trans != null)
                {
                    uiUtil.SetActive(trans, false);
                    return;
                }
            });
        m_listPanel.Add(no1, 1, 0);
    }

    void OnDispInPanel(Transform trans, int index)
    {
        if (trans == null || SingletonMonoBehaviour<euiSceneMng>.instance.PresentList == null) return;

        // The dictionary values are copied into a new list on each call, and row index 1 reads the
        // first value, so indexes are expected to start at 1.
        List<commPresentInfo> list = new List<commPresentInfo>(SingletonMonoBehaviour<euiSceneMng>.instance.PresentList.Values);
        if (list.Count == 0) return;

        commPresentInfo info = list[index - 1];
        trans.gameObject.name = info.id.ToString();
        
        // NEW.
        uiUtil.SetActive(trans, "Offset/List_Set/Icon_New", true);

        // 期限値.
        System.DateTime dtLimit = EarthUtil.FromUnixTime(info.limitDt);
        // Each part of the limit time is zero-padded before insertion, e.g. month 3 becomes 03 and
        // minute 7 becomes 07; the year uses four digits.
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("y", dtLimit.Year.ToString("0000"), eMsgKind.NONE);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", dtLimit.Month.ToString("00"), eMsgKind.NONE);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("d", dtLimit.Day.ToString("00"), eMsgKind.NONE);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h", dtLimit.Hour.ToString("00"), eMsgKind.NONE);
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("i", dtLimit.Minute.ToString("00"), eMsgKind.NONE);
        uiUtil.SetLabelMsg(trans, "Offset/List_Set/Label03", "SYS_PRESENT_TIME_LIMIT");

        // 受け取りボタン.
        euiButton.Set(trans, "Offset/List_Button", euiButton.eType.Yellow, true);
        uiUtil.SetLabelMsg(trans, "Offset/List_Button/Btn Label", "SYS_PRESENT_RECEIVE");
        euiPresent eui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPresent>();
        if (eui != null)
        {
            // The receive button gets a touch handler only when an euiPresent scene exists;
            // otherwise it is styled and labelled but gets no handler here.
            euiButton.AddTouchEvent(trans, "Offset/List_Button", eui.OnTouchReceive);
        }

        //------------------------------------------------------------------
        euiIconItem icon = EarthUIUtil.FindComponent<euiIconItem>(trans, "euiIconItem");
        if (icon != null)
        {
            icon.useSkillPanel = true;
            icon.useNewList = true;
            icon.dispSetting.dispNew = false;
            icon.dispSetting.dispCount = false;
            icon.dispSetting.dispName = false;
            icon.dispSetting.dispRare = false;
            icon.dispSetting.touchEnable = false;

            // While an entry exists for this index, a newly found icon is not stored; the first
            // one stays until OnDispOutPanel removes it.
            if (!m_inDispDic.ContainsKey(index))
            {
                m_inDispDic.Add(index, icon);
            }
        }

        if (string.IsNullOrEmpty(info.itemId))
        {
            // ウサギ✕
            uiUtil.SetActive(trans, "Offset/List_Set/Rabbit_Img", true);

            // テキストメッセージ.
            uiUtil.SetLabelText(trans, "Offset/List_Set/Label01", info.title);

            // Presents without an item show the first line of the body, cut to 15 characters plus
            // an ellipsis; a 20-character first line shows its first 15 characters followed by ….
            string firstLine = info.body.Split("\n"[0])[0];
            if (firstLine.Length > 15) firstLine = firstLine.Substring(0, 15) + "…";
            uiUtil.SetLabelText(trans, "Offset/List_Set/Label02", firstLine);

            // 画像.
            if (icon != null)
            {
                icon.UpdateIconPanel(false);
                icon.DispOff();
            }
        }
        else
        {
            // ウサギ✕
            uiUtil.SetActive(trans, "Offset/List_Set/Rabbit_Img", false);

            // テキストメッセージ.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", Item.GetItemId(info.itemId), eMsgKind.NONE);
            // The item name and count are inserted as the item and num message values before the
            // SYS_GET_ITEM label is set.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", info.cnt.ToString(), eMsgKind.NONE);
            uiUtil.SetLabelMsg(trans, "Offset/List_Set/Label01", "SYS_GET_ITEM");   // (アイテム名：10個)

            // プレゼントタイトル.
            uiUtil.SetLabelText(trans, "Offset/List_Set/Label02", info.title);

            // 画像.
            if (icon != null)
            {
                icon.UpdateIconPanel(info.itemId, false);
                icon.Disp();
            }
        }

        uiUtil.SetActive(trans, true);
    }

    void OnDispOutPanel(Transform trans, int index)
    {
        if (trans != null)
        {
            // Only icons recorded by OnDispInPanel are unloaded; the row is deactivated whether or
            // not an icon was recorded.
            if (m_inDispDic.ContainsKey(index))
            {
                m_inDispDic[index].UnloadSpriteOnly();
                m_inDispDic.Remove(index);
            }
            uiUtil.SetActive(trans, false);
        }
    }

    public void RefreshPresentPanel()
    {
        if (m_listPanel != null)
        {
            CoroutineMng.Start(RefreshExec());
        }
    }

    IEnumerator RefreshExec()
    {
        // Rows are cleared first and re-added only after the end of the frame. The present list is
        // not requested again, and OnEndAction is not called.
        m_listPanel.DispOff();
        m_listPanel.RemoveAll();

        yield return new WaitForEndOfFrame();

        AddPresentPanel();
        m_listPanel.Disp();
        m_listPanel.Reposition(); // Listの再配置
    }
}
