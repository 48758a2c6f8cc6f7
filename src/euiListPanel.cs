/*
 * Holds the per-item data for scrolling lists. euiListObject is a registered template with scaled
 * bounds and display callbacks, and euiListItem is a placed instance that fires those callbacks
 * only when its visibility changes. euiListPanel binds the generic list panel to the default
 * scroll view and drag types.
 */
using UnityEngine;


/// <summary>
/// 表示用データ
/// </summary>
public class euiListItemTemp
{
  public int index;
  public euiListObject obj;
  public Vector3 pos;
}

/// <summary>
/// アイテム情報
/// </summary>
public class euiListItem
{
  public int index = 0;         //!< インデックス
  public euiListObject obj;     //!< オブジェクト情報
  public Transform trans;       //!< トランスフォーム

  private bool m_disp = false;    //!< 表示中か

  /// クリア
  public void Clear()
  {
    index = 0;
    obj = null;
    trans = null;
    m_disp = false;
  }

  /// 表示する
  public void DispIn()
  {
    // onDispIn fires only on the change to visible, so repeated calls while shown do nothing;
    // DispOut mirrors this.
    if (!m_disp)
    {
      m_disp = true;
      if (obj != null && obj.onDispIn != null)
      {
        obj.onDispIn(trans, index);
      }
    }
  }
  /// 非表示にする
  public void DispOut()
  {
    if (m_disp)
    {
      m_disp = false;
      if (obj != null && obj.onDispOut != null)
      {
        obj.onDispOut(trans, index);
      }
    }
  }

  /// 表示中か
  public bool IsDisp()
  {
    return m_disp;
  }
}

/// <summary>
/// アイテムグループ情報
/// </summary>
public class euiListItemGroup
{
  public int goid;    //!< オブジェクトID
  public int count;   //!< 数
}


/// <summary>
/// リストの各アイテム情報
/// </summary>
public class euiListObject
{
  private GameObject m_obj;
  private Bounds m_bounds;
  [HideInInspector] public Earth.ListUI.OnDispIn onDispIn;
  [HideInInspector] public Earth.ListUI.OnDispOut onDispOut;

  public euiListObject(GameObject obj, Bounds b)
  {
    m_obj = obj;
    m_bounds = b;

    // Bounds are scaled by the template's local scale so they match its clones; with no object,
    // scale 1 is used.
    Vector3 scale = m_obj != null ? m_obj.transform.localScale : Vector3.one;
    m_bounds.min = Vector3.Scale(m_bounds.min, scale);
    m_bounds.max = Vector3.Scale(m_bounds.max, scale);
  }

  /// 元オブジェクト
  public GameObject baseObj
  {
    get
    {
      return m_obj;
    }
  }
  public Bounds bounds
  {
    get
    {
      return m_bounds;
    }
  }

  public void Clear()
  {
    m_obj = null;
    onDispIn = null;
    onDispOut = null;
  }

  /// インスタンシエート
  public Transform Instantiate()
  {
    if (m_obj != null)
    {
      // Each call returns a new clone, or null when no template object is held.
      GameObject clone = Object.Instantiate(m_obj);
      if (clone != null)
      {
        return clone.transform;
      }
    }
    return null;
  }
}

/// <summary>
/// リストパネル
/// </summary>
public class euiListPanel : euiListPanelBase<euiScrollView, euiScrollDrag>
{
}
