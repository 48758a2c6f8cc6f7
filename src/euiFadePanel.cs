/*
 * Fades a full-screen overlay panel between alpha values with a coroutine run by CoroutineMng.
 * SetFadeObject wires up the overlay texture and panel, renderQueue moves the panel's draw order
 * and layer, and FadeTo restarts CoroutineFade, which steps m_alpha toward alphaNext each frame
 * and hides the object at alpha 0.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
public class euiFadePanel : MonoBehaviour
{
  //=========================================================================
  // プライベート
  //=========================================================================
  private float m_alpha;   // UIのα値
  private float m_time;    // 経過時間
  private float m_timeMax; // 終了時間
  private IEnumerator m_fadeCoroutine = null;

  private Transform m_trans = null;      // 自身のトランスフォーム
  private UIPanel m_panel = null;  // UIパネル
  private UITexture m_textureUI = null;    // UITexture

  public float alphaNext;
  public bool IsPlay()
  {
    // True until the coroutine reaches the target; before any FadeTo both are 0.
    return (this.m_alpha != this.alphaNext);
  }

  public bool IsActive()
  {
    return (0f < this.m_alpha);
  }
  public void SetFadeObject(GameObject obj, UIPanel panel)
  {
    if (obj != null && panel != null)
    {
      m_trans = this.transform;
      m_panel = panel;

      m_textureUI = obj.GetComponent<UITexture>();
      if (m_textureUI != null)
      {
        uiUtil.SetActive(m_textureUI.gameObject, false);
      }

      BoxCollider bc = obj.GetComponent<BoxCollider>();
      if (bc == null)
      {
        bc = obj.AddComponent<BoxCollider>();
      }

      UIWidget uiw = obj.GetComponent < UIWidget>();
      if (uiw)
      {
        // Two pixels over the rounded-up screen size, with the collider matched to the widget, so
        // the overlay covers every edge and takes touches across the screen.
        uiw.width = Mathf.CeilToInt(uiUtil.screenWidth) + 2;
        uiw.height = Mathf.CeilToInt(uiUtil.screenHeight) + 2;
        bc.size = new Vector3(uiw.width, uiw.height);
      }

      // 親子付けして管理
      uiUtil.SetParent(obj.transform, m_trans);
    }
  }

  /// ボタンオブジェクト
  public GameObject button
  {
    get
    {
      return m_textureUI == null ? null : m_textureUI.gameObject;
    }
  }

  public int renderQueue
  {
    set
    {
      // Only a changed value touches the panel; depth follows the queue, and the layer is derived
      // from it.
      if (m_panel != null && m_panel.startingRenderQueue != value)
      {
        m_panel.startingRenderQueue = value;
        m_panel.depth = value;
        if (m_trans != null)
        {
          uiUtil.SetLayer(m_trans, euiRenderQueue.ToLayer(value));
        }
        m_panel.Refresh();
      }
    }
    get
    {
      return m_panel != null ? m_panel.startingRenderQueue : 0;
    }
  }
  public int layer
  {
    get
    {
      return euiRenderQueue.ToLayer(renderQueue);
    }
  }

  /// フェードを行う
  public void FadeTo(float a, float time)
  {
    // Starting from the panel's shown alpha lets an interrupted fade continue from where it
    // stopped.
    this.m_alpha = this.m_panel.alpha;
    this.m_time = 0f;
    this.alphaNext = Mathf.Clamp01(a);
    this.m_timeMax = time;
    if (m_fadeCoroutine != null)
    {
      CoroutineMng.Stop(m_fadeCoroutine);
    }
    m_fadeCoroutine = CoroutineFade();
    CoroutineMng.Start(m_fadeCoroutine);
  }

  /// コルーチンフェード
  private IEnumerator CoroutineFade()
  {
    if (m_textureUI != null)
    {
      uiUtil.SetActive(m_textureUI.gameObject, true);
    }

    
    if (0f < this.m_timeMax)
    {
      while (this.m_alpha != this.alphaNext)
      {
        this.m_time += Time.deltaTime;
        // Lerps from the already moved alpha with t = elapsed/time, so motion eases out. Example:
        // time 0.5 and 0.1 s frames move 20%, then 40%, of the remaining gap; at t = 1 alpha
        // equals the target and the loop ends.
        this.m_alpha = Mathf.Lerp(this.m_alpha, this.alphaNext, Mathf.Clamp01(this.m_time / this.m_timeMax));
        if (this.m_panel != null)
        {
          this.m_panel.alpha = this.m_alpha;
        }

        uiUtil.SetActive(base.gameObject, (0f < this.m_alpha));
        yield return null;
      }
    }
    else
    {
      // A zero or negative time jumps straight to the target.
      this.m_alpha = this.alphaNext;
    }

    if (m_panel != null)
    {
      m_panel.alpha = m_alpha;
    }
    uiUtil.SetActive(base.gameObject, (0f < this.m_alpha));
    this.m_fadeCoroutine = null;
  }
}
