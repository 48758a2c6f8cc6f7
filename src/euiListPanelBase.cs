/*
 * Specialises the list panel with euiListTable as its item store: templates are registered, items
 * are added in groups, removed and looked up through the table. Table bound updates are forwarded
 * to the scroll view, and view drags make the table refresh which items are shown.
 */
using UnityEngine;

/// <summary>
/// リストパネル（ビュー・ドラッグを指定できるクラス）
/// </summary>
public class euiListPanelBase<View, Drag> : euiListPanelImpl<View, Drag, euiListTable>
  where View : euiScrollView
  where Drag : euiScrollDrag
{
  public euiListPanelBase()
    : base()
  {
  }

  public override int Count
  {
    get
    {
      return m_table != null ? m_table.Count : 0;
    }
  }

  /// アンロード
  public override void Unload()
  {
    // Items are removed before their table and objects are destroyed; the panel's own game object
    // is destroyed last.
    RemoveAll();

    UnloadScrollBar();

    if (m_colObj != null)
    {
      Object.Destroy(m_colObj);
      m_colObj = null;
      m_collider = null;
    }
    if (m_table != null)
    {
      m_table.Clear();
      m_table = null;
    }
    if (m_tableObj != null)
    {
      Object.Destroy(m_tableObj);
      m_tableObj = null;
    }
    if (m_view != null)
    {
      m_view.StopMove();
      m_view = null;
    }
    if (m_panelObj != null)
    {
      Object.Destroy(m_panelObj);
      m_panelObj = null;
      m_panel = null;
    }

    Object.Destroy( gameObject );
  }

  /// テーブルセットアップ
  protected override void SetupListTable()
  {
    base.SetupListTable();

    if (m_table != null)
    {
      m_table.listPanel = this;
    }
  }

  /// セットアップ
  protected override void Settings()
  {
    // Hooks table bound changes to the view's OnUpdateBounds and the view's drag events to
    // UpdateDispItems.
    base.Settings();

    // テーブルデリゲートセットアップ
    if (m_info != null && m_table != null)
    {
      m_table.onUpdateBounds = this.OnUpdateBounds;
    }
    // ビューのデリゲートセットアップ
    if (m_view != null)
    {
      ((euiScrollViewInterface)m_view).onDrag = this.OnDragView;
    }
  }

  protected bool IsValid()
  {
    if (m_info == null)
    {
      return false;
    }

    // Settings runs lazily on first use; without info this returns false, so Register returns 0
    // and Add does nothing.
    if (!m_isInit)
    {
      Settings();
    }
    return m_table != null;
  }

  #region リストパネルアイテム登録
  public int Register(GameObject obj, Bounds b, Earth.ListUI.OnDispIn onDispIn, Earth.ListUI.OnDispOut onDispOut)
  {
    return IsValid() ? m_table.Register(obj, b, onDispIn, onDispOut) : 0;
  }
  #endregion

  #region リストパネルアイテム追加・削除
  public void Add(int goid, int num, int index = 0)
  {
    if (IsValid())
    {
      m_table.AddItemGroup(goid, num, index);
    }
  }

  public void Remove(int index)
  {
    if (m_table != null)
    {
      m_table.RemoveItem(index);
      // The item and the group at the same index are both removed.
      m_table.RemoveItemGroup(index);
    }
  }
  public void RemoveAll()
  {
    if (m_table != null)
    {
      m_table.RemoveAll();
    }
  }
  #endregion


  #region リストパネルアイテム
  public override Transform GetItem(int index)
  {
    return m_table == null ? null : m_table.GetItem(index);
  }

  public override int GetItemIndex(Transform trans)
  {
    return m_table == null ? 0 : m_table.GetItemIndex(trans);
  }
  #endregion


  #region 指定アイテムへスクロール
  public void ScrollItemTo(int index, UIWidget.Pivot pos, bool updateScrollbars = true)
  {
    if (m_table != null)
    {
      float amount;
      // Scrolls only when the table can compute an amount for that index and pivot.
      if (m_table.GetScrollAmount(index, pos, out amount))
      {
        Scroll(amount, true);
      }
    }
  }
  #endregion

  /// テーブル更新時のデリゲート
  private void OnUpdateBounds()
  {
    if (m_view != null)
    {
      m_view.OnUpdateBounds();
    }
  }

  /// ビューデリゲート
  private void OnDragView(eUIDragState state)
  {
    if (m_table != null)
    {
      m_table.UpdateDispItems();
    }
  }
}
