/*
 * Tutorial arrow pointer built on euiTutorialPointBase from the "Cursor_Arrow" prefab. Init
 * instantiates it once, scales it, sets depth 10 and hides it through InitPoint. Each UpdatePoint
 * moves it to the requested position and calls UpdateVisible while it is inactive.
 */
using UnityEngine;

/// <summary>
/// チュートリアル：矢印
/// ※チュートリアルポインタ基底クラスから派生
/// </summary>
public class euiTutorialArrow : euiTutorialPointBase
{
    #region チュートリアルポインタ継承用メソッド

    /// <summary>プレハブ名</summary>
    protected override string PrefabName { get { return "Cursor_Arrow"; } }

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Init()
    {
        // オブジェクト生成
        if (m_obj != null && m_obj.gameObject == null)
        {
            m_obj.Instantiate(gameObject);
            m_obj.transform.localScale = Vector3.one * uiUtil.screenScale;
            // Depth 10 is applied once at creation. The arrow has no rotation or animation
            // handling, unlike the finger pointer.
            uiUtil.SetDepth(m_obj.transform, 10);

            InitPoint();
        }
    }

    /// <summary>
    /// ポインタ初期化
    /// </summary>
    protected override void InitPoint()
    {
        uiUtil.SetActive(m_obj, false);
    }

    /// <summary>
    /// ポインタ更新
    /// </summary>
    protected override void UpdatePoint(ref Vector3 pos)
    {
        Transform trans = (m_obj == null) ? null : m_obj.transform;
        if (trans != null)
        {
            // 矢印位置更新
            if (trans.localPosition != pos)
            {
                // The position is written only when it differs, which avoids needless transform
                // updates on every call.
                trans.localPosition = pos;
            }

            // 状態更新
            if (!uiUtil.IsActive(m_obj))
            {
                // Visibility is refreshed only while the object is inactive. An arrow that is
                // already shown is just moved.
                UpdateVisible();
            }
        }
    }

    #endregion
}
