/*
 * Builds the scrollable list of classes a member can switch to. On first run SceneMain reads the
 * class master and keeps classes the member database reports through IsClass, plus classes whose
 * required item the user holds. Those newer classes are sent to the server through LearnClass
 * before any panel is made. It then creates one item panel per class, waits for all of them to
 * load, ends the scene on error, sets each panel up and adds it to the list panel; only then is
 * isInit set. Display and member-info updates go through a runner and wait for isInit.
 */
using Earth;
using Earth.PartyUI.Extentions;
using Earth.PartyUI.ClassChangeExtentions;
using Earth.Util;
using Earth.Util.Extentions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiClassChangeList : euiScene
{
    public euiClassChange mainScene;
    nguiListPanel itemListUI;
    List<euiClassChangeItemPanel> itemPanelList = new List<euiClassChangeItemPanel>();
    CoroutineRunner runner = new CoroutineRunner();

    public euiClassChangeList()
    {
    }

    public void UpdateMemberInfo(entityMember member)
    {
        runner.DoExec(DoUpdateMemberInfo(member));
    }

    private IEnumerator DoUpdateMemberInfo(entityMember member)
    {
        // Updates issued before the list is built wait here, so panels always exist when the
        // member is applied.
        while (!isInit)
        {
            yield return 0;
        }
        itemPanelList.UpdateMemberInfo(member);
    }

    protected override IEnumerator SceneMain()
    {
        if (!isInit)
        {
            m_transform.localScale = Vector3.one * uiUtil.screenScale;
            CreateList();

            var ids = new List<eCLASS>();
            var newIds = new List<eCLASS>();
            foreach (var pair in dbClassMast.instance.dict)
            {
                var value = (eCLASS)pair.Key;
                if (dbMember.instance.IsClass(value))
                {
                    ids.Add(value);
                    continue;
                }

                // A class is skipped when it has no required item or the user holds none of it.
                if (string.IsNullOrEmpty(pair.Value.requiredItemId)) { continue; }
                if (dbUser.instance.CountItem(pair.Value.requiredItemId) == 0) { continue; }

                ids.Add(value);
                newIds.Add(value);
            }

            if (newIds.Count > 0)
            {
                // The server call is awaited before any panel is created.
                yield return SessionAPI.Regular.LearnClass(newIds);
            }

            for (int i = 0; i < ids.Count; ++i)
            {
                var item = AddLayout<euiClassChangeItemPanel>();
                item.Load();
                item.mainScene = mainScene;

                itemPanelList.Add(item);
            }

            // Waits until every panel reports loaded; the error check follows so a failed load
            // ends the scene.
            while (!itemPanelList.IsLoaded())
            {
                yield return 0;
            }
            if (itemPanelList.IsError())
            {
                EndScene();
                yield break;
            }

            // Panel i matches ids[i] because panels were added in ids order.
            for (int i = 0; i < ids.Count; ++i)
            {
                itemPanelList[i].Setup(ids[i]);
            }

            yield return 0;

            for (int i = 0; i < itemPanelList.Count; i++)
            {
                // Every row is added with the same fixed 400 by 100 bounds, centred on zero.
                itemListUI.Add(itemPanelList[i].gameObject, new Bounds(Vector3.zero, new Vector2(400, 100)));
            }
            itemListUI.Reposition();

            yield return 0; // InitがTrue の 一つ前までは必ず来ないと、付け足したアイテムが消えてしまう。

            isInit = true;
        }
    }

    protected override void SetVisible(bool visible)
    {
        // Returning on an unchanged value keeps repeated calls from queueing extra display
        // coroutines.
        if (m_visible == visible)
        {
            return;
        }
        m_visible = visible;

        if (visible)
        {
            runner.DoExec(DoDisp());
        }
        else
        {
            DoDispOff();
        }
    }

    private IEnumerator DoDisp()
    {
        while (!isInit)
        {
            yield return 0;
        }
        itemListUI.Disp(false);
        itemPanelList.Disp();
    }

    void DoDispOff()
    {
        itemListUI.DispOff();
    }

    protected override void FinalizeScene()
    {
        // Panels are unloaded and the list cleared, then the field is dropped.
        itemPanelList.Unload();
        itemPanelList = null;
        if (itemListUI != null)
        {
            itemListUI.Unload();
        }
    }

    private void CreateList()
    {
        nguiListInfo info = new nguiListInfo();
        // A single-column vertical list with a scroll bar, clipped to this range and ordered by
        // index.
        info.clipRange = new Vector4(0f, -130f, 490f, 320f);
        info.softness = Vector2.zero;
        info.movement = eNguiListMovement.Vertical;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.Top;
        info.addPos = eNguiListAddPos.BottomRight;
        info.sortByIndex = true;
        info.xNum = 1;
        info.fitItem = false;
        info.scrollBar = true;

        itemListUI = ListUI.Create("ClassList", m_transform, info);
        itemListUI.colliderDepth = 0;
    }
}
