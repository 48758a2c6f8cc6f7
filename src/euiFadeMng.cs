/*
 * Keeps one darkening fade panel and one blur panel behind the stack of open UI scenes and
 * dialogs. FadeOut and FadeIn push or pop scenes in m_fadeScenes, and UpdateRenderQueue recomputes
 * the lowest and highest scene render queue. SetFadePanels turns each request into a target render
 * queue, alpha and time for both panels, following title, blur and scene-mode rules.
 * UpdateFadePanels then applies those targets, letting any open dialog override the fade panel.
 * SetPanel must be called before fades can show, since every step skips a null panel.
 */
using UnityEngine;
/// <summary>
/// フェード管理
/// </summary>
public class euiFadeMng
{
  //=========================================================================
  // プライベート
  //=========================================================================
  private euiFadePanel m_fadePanel = null;
  private euiBlurPanel m_blurPanel = null;

  /// <summary>
  /// Alpha ceiling for the fade panel in Base scene mode, used by SetFadePanels and GetDialogAlpha;
  /// other non-title modes use a fixed 0.75.
  /// </summary>
  public float defaultFadeToBase = 0.75f;

  // 目標
  private struct FadeInfo
  {
    public int rq;
    public float alpha;
    public float time;
  }
  /// <summary>
  /// Target state per panel: rq is the render queue it moves to, alpha the target opacity, time the
  /// duration passed to the panel's FadeTo.
  /// </summary>
  private FadeInfo m_fadeInfo;
  private FadeInfo m_blurInfo;

  private System.Collections.Generic.List<euiScene> m_fadeScenes = null;  //!< フェード対象のシーン
  /// <summary>
  /// Both become -1 when no scene is left, so m_rqMax - 1 becomes -2, which UpdateFadePanels clamps
  /// to 0.
  /// </summary>
  private int m_rqMin = 0;  //!< レンダーキューの最小値
  private int m_rqMax = 0;  //!< レンダーキューの最大値

  /// <summary>
  /// Null rather than empty when no dialog is open, which is what UpdateFadePanels tests;
  /// duplicates are allowed.
  /// </summary>
  private System.Collections.Generic.List<euiScene> m_dialogScenes = null;
  /// <summary>
  /// One below the highest dialog render queue, so the fade panel draws just under the topmost
  /// dialog.
  /// </summary>
  private int m_dialogRQ = -1;


  //=========================================================================
  // パブリック
  //=========================================================================
  /// フェードパネル
  public euiFadePanel fadePanel
  {
    get
    {
      return m_fadePanel;
    }
  }
  /// ぼかしパネル
  public euiBlurPanel blurPanel
  {
    get
    {
      return m_blurPanel;
    }
  }

  /// パネルを設定する
  public void SetPanel(euiFadePanel fadePanel, euiBlurPanel blurPanel)
  {
    m_fadePanel = fadePanel;
    m_blurPanel = blurPanel;
  }

  /// オブジェクトセットアップ
  public void SetObject(GameObject fadeObj, GameObject blurObj)
  {
    if (fadeObj != null)
    {
      // Press and release on either overlay are reported to nguiMng through OnPressBlack and
      // OnReleaseBlack.
      euiButton.AddTouchEvent(fadeObj, EarthUIButton.Trigger.OnPress, OnPressBlack);
      euiButton.AddTouchEvent(fadeObj, EarthUIButton.Trigger.OnRelease, OnReleaseBlack);
    }

    if (blurObj != null)
    {
      euiButton.AddTouchEvent(blurObj, EarthUIButton.Trigger.OnPress, OnPressBlack);
      euiButton.AddTouchEvent(blurObj, EarthUIButton.Trigger.OnRelease, OnReleaseBlack);
    }
  }

  /// 終了
  public void Unload()
  {
    // フェードパネル解放
    if (m_fadePanel != null)
    {
      m_fadePanel = null;
    }
    // ぼかしパネル解放
    if (m_blurPanel != null)
    {
      m_blurPanel = null;
    }
  }

  /// フェード実行中か
  public bool IsPlay()
  {
    // フェード
    if (m_fadePanel != null && m_fadePanel.IsPlay())
    {
      return true;
    }

    // ぼかし
    if (m_blurPanel != null && m_blurPanel.IsPlay())
    {
      return true;
    }

    return false;
  }

  /// フェードが出ているか
  public bool IsActive()
  {
    // フェード
    if (m_fadePanel != null && m_fadePanel.IsActive())
    {
      return true;
    }

    // ぼかし
    if (m_blurPanel != null && m_blurPanel.IsActive())
    {
      return true;
    }

    return false;
  }
  /// フェードが出ているか
  public bool IsActive(bool blur)
  {
    // ぼかし
    if (blur)
    {
      return m_blurPanel != null ? m_blurPanel.IsActive() : false;
    }

    // フェード
    return m_fadePanel != null ? m_fadePanel.IsActive() : false;
  }

  /// ３Ｄ描画後のフェードがアクティブか
  public bool IsActiveAfter3D()
  {
    if (m_fadePanel != null)
    {
      // True when either panel is visible on the layer drawn after 3D, which each panel derives
      // from its render queue.
      if (m_fadePanel.IsActive() && m_fadePanel.layer == nguiMng.instance.layerUIAfter3D)
      {
        return true;
      }
    }

    if (m_blurPanel != null)
    {
      if (m_blurPanel.IsActive() && m_blurPanel.layer == nguiMng.instance.layerUIAfter3D)
      {
        return true;
      }
    }

    return false;
  }

  private bool IsDispFullUI()
  {
    return nguiMng.instance.IsDispScene<euiTitleBG>() || nguiMng.instance.IsDispScene<euiCharaMakeBack>();
  }

  private void SetFadePanels(int rq, float alpha, float time)
  {
    // On the title the blur is switched off; a requested alpha of 0 becomes an opaque fade at
    // queue 0, and any other alpha becomes 1, or 0.75 while IsDispFullUI holds.
    if (euiSceneMng.instance.isTitle)
    {
      m_blurInfo.rq = 0;
      m_blurInfo.alpha = 0.0f;
      m_blurInfo.time = 0.0f;
      if (alpha == 0f)
      {
        m_fadeInfo.rq = 0;
        m_fadeInfo.alpha = 1;
        m_fadeInfo.time = time;
      }
      else
      {
        m_fadeInfo.rq = rq;
        m_fadeInfo.alpha = IsDispFullUI() ? 0.75f : 1.0f;
        m_fadeInfo.time = time;
      }
    }
    else
    {
      int count = m_fadeScenes == null ? 0 : m_fadeScenes.Count;
      if (euiSceneMng.instance.IsNeedBlur())
      {
        // With at most one scene, the blur alone sits behind it and the fade clears; with more,
        // the blur keeps its earlier queue and a 0.75 fade at the new rq dims the lower scenes.
        if (count <= 1)
        {
          m_blurInfo.rq = rq;
          m_blurInfo.alpha = 1.0f;
          m_blurInfo.time = time;
          m_fadeInfo.alpha = 0.0f;
          m_fadeInfo.time = time;
        }
        else
        {
          m_blurInfo.alpha = 1.0f;
          m_blurInfo.time = time;
          m_fadeInfo.rq = rq;
          m_fadeInfo.alpha = 0.75f;
          m_fadeInfo.time = time;
        }
      }
      else
      {
        m_blurInfo.rq = 0;
        m_blurInfo.alpha = 0.0f;
        m_blurInfo.time = 0.0f;

        // Any scene still stacked forces full darkening before the cap. Example: outside Base
        // mode, FadeOut(scene, 0.3, t) with one scene gives alpha 1, then min(1, 0.75) = 0.75.
        if (0 < count)
        {
          alpha = 1.0f;
        }

        if (Earth.UI.SceneMode == eUISceneMode.Base)
        {
          alpha = Mathf.Min(alpha, defaultFadeToBase);
          // Reachable only when defaultFadeToBase is at least 1; the full cover is then applied
          // instantly.
          if (alpha == 1.0f)
          {
            time = 0.0f;
          }
        }
        else
        {
          alpha = Mathf.Min(alpha, 0.75f);
        }

        m_fadeInfo.rq = rq;
        m_fadeInfo.alpha = alpha;
        m_fadeInfo.time = time;
      }
    }

    UpdateFadePanels();
  }
  private float GetDialogAlpha()
  {
    if (euiSceneMng.instance.isTitle)
    {
      return IsDispFullUI() ? 0.75f : 1.0f;
    }

    // Mirrors the caps of SetFadePanels so a dialog dims the screen as a scene would in the same
    // mode.
    if (euiSceneMng.instance.IsNeedBlur())
    {
      return 0.75f;
    }

    if (Earth.UI.SceneMode == eUISceneMode.Base)
    {
      return defaultFadeToBase;
    }

    return 0.75f;
  }

  private void UpdateFadePanels()
  {
    // ぼかしパネル設定
    if (m_blurPanel != null)
    {
      // The queue moves only while the target is visible, so a panel fading to 0 stays in place
      // until it disappears.
      if (0.0f < m_blurInfo.alpha)
      {
        int rq = Mathf.Max(0, m_blurInfo.rq);
        if (m_blurPanel.IsCapture())
        {
          m_blurPanel.renderQueueNext = rq;
        }
        else
        {
          m_blurPanel.renderQueue = rq;
        }
      }
      // Skipped when the target is unchanged, so repeated calls don't restart a running fade.
      if (m_blurPanel.alphaNext != m_blurInfo.alpha)
      {
        m_blurPanel.FadeTo(m_blurInfo.alpha, m_blurInfo.time);
      }
    }

    // フェードパネル設定
    if (m_fadePanel != null)
    {
      float alpha = m_fadeInfo.alpha;
      float time = m_fadeInfo.time;

      // ダイアログがある場合
      if (m_dialogScenes != null)
      {
        // An open dialog overrides the scene-based target: the panel goes just under the topmost
        // dialog with the mode's dialog alpha and the default fade time.
        m_fadePanel.renderQueue = Mathf.Max(0, m_dialogRQ);
        alpha = GetDialogAlpha();
        time = nguiMng.GetDefaultFadeTime();
      }
      else if (0f < alpha)
      {
        m_fadePanel.renderQueue = Mathf.Max(0, m_fadeInfo.rq);
      }

      if (m_fadePanel.alphaNext != alpha)
      {
        m_fadePanel.FadeTo(alpha, time);
      }
    }
  }

  /// <summary>
  /// Sets one panel's target directly, bypassing the title, blur and scene-stack rules; open
  /// dialogs still override the fade panel.
  /// </summary>
  public void FadeTo(bool blur, float a, float time, int rq)
  {
    if (blur)
    {
      m_blurInfo.rq = rq;
      m_blurInfo.alpha = a;
      m_blurInfo.time = time;
    }
    else
    {
      m_fadeInfo.rq = rq;
      m_fadeInfo.alpha = a;
      m_fadeInfo.time = time;
    }

    UpdateFadePanels();
  }

  /// フェードアウトする
  public void FadeOut(euiScene scene, float a, float time)
  {
    if (scene != null)
    {
      int count = m_fadeScenes == null ? 0 : m_fadeScenes.Count;
      // Pushing the scene already on top is ignored, so repeated calls neither duplicate it nor
      // restart the fade.
      euiScene last = 0 < count ? m_fadeScenes[count - 1] : null;
      if (last != scene)
      {
        AddScene(scene);
        // The fade sits one queue below the highest scene. Example: scenes at 3000 and 3100 give
        // rq 3099.
        SetFadePanels(m_rqMax - 1, a, time);
      }
    }
  }
  /// フェードアウトする
  public void FadeOut(int rq, float a, float time)
  {
    ClearScenes();
    SetFadePanels(rq, a, time);
  }

  /// フェードインする
  public void FadeIn(euiScene scene, float time)
  {
    if (scene != null)
    {
      // If other scenes remain, SetFadePanels raises the alpha again and moves the panel under the
      // new highest one; otherwise the panel fades out.
      RemoveScene(scene);
      SetFadePanels(m_rqMax - 1, 0.0f, time);
    }
  }
  /// フェードインする
  public void FadeIn(float time)
  {
    ClearScenes();
    SetFadePanels(0, 0.0f, time);
  }

  /// ダイアログフェードを行う
  public void FadeDialog(euiScene dialog, bool flag)
  {
    if (dialog != null)
    {
      // Closing removes every copy of the dialog and any null entries.
      if (flag)
      {
        if (m_dialogScenes == null)
        {
          m_dialogScenes = new System.Collections.Generic.List<euiScene>();
        }
        m_dialogScenes.Add(dialog);
      }
      else if (m_dialogScenes != null)
      {
        for (int i = m_dialogScenes.Count - 1; 0 <= i; i--)
        {
          if (m_dialogScenes[i] == dialog || m_dialogScenes[i] == null)
          {
            m_dialogScenes.RemoveAt(i);
          }
        }
        if (m_dialogScenes.Count == 0)
        {
          m_dialogScenes = null;
        }
      }

      if (m_dialogScenes != null)
      {
        m_dialogRQ = -1;
        // Recomputed from scratch. Example: dialogs at 3200 and 3300 give 3299. When the list
        // becomes null the old value stays but is ignored.
        for (int i = m_dialogScenes.Count - 1; 0 <= i; i--)
        {
          dialog = m_dialogScenes[i];
          if (dialog != null)
          {
            m_dialogRQ = Mathf.Max(m_dialogRQ, dialog.renderQueue - 1);
          }
        }
      }

      UpdateFadePanels();
    }
  }

  /// シーンを追加する
  private void AddScene(euiScene scene)
  {
    if (scene != null)
    {
      if (m_fadeScenes == null)
      {
        m_fadeScenes = new System.Collections.Generic.List<euiScene>();
      }

      m_fadeScenes.Add(scene);
      UpdateRenderQueue(m_fadeScenes.Count);
    }
  }
  /// シーンを削除する
  private void RemoveScene(euiScene scene)
  {
    // count follows the removals, so UpdateRenderQueue receives the remaining length, or 0 when no
    // list exists.
    int count = m_fadeScenes == null ? 0 : m_fadeScenes.Count;
    if (m_fadeScenes != null)
    {
      count = m_fadeScenes.Count;
      for (int i = count - 1; 0 <= i; i--)
      {
        if (m_fadeScenes[i] == scene)
        {
          m_fadeScenes.RemoveAt(i);
          count--;
        }
      }
      if (count == 0)
      {
        m_fadeScenes = null;
      }
    }

    UpdateRenderQueue(count);
  }
  /// レンダーキューの再設定
  private void UpdateRenderQueue(int count)
  {
    m_rqMin = m_rqMax = -1;
    if (0 < count)
    {
      euiScene scene;
      int rq;
      // Walks backward so removing null scenes doesn't shift entries still to be visited; a list
      // left empty is set to null.
      for (int i = count - 1; 0 <= i; i--)
      {
        scene = m_fadeScenes[i];
        if (scene == null)
        {
          m_fadeScenes.RemoveAt(i);
          count--;
          continue;
        }

        rq = scene.renderQueue;
        if (m_rqMin == -1)
        {
          m_rqMin = m_rqMax = rq;
        }
        else
        {
          m_rqMin = Mathf.Min(m_rqMin, rq);
          m_rqMax = Mathf.Max(m_rqMax, rq);
        }
      }
      if (count == 0)
      {
        m_fadeScenes = null;
      }
    }
  }
  /// シーンをクリアする
  private void ClearScenes()
  {
    if (m_fadeScenes != null)
    {
      // rqMin and rqMax keep their old values until the next AddScene or RemoveScene recomputes
      // them.
      m_fadeScenes.Clear();
      m_fadeScenes = null;
    }
  }

  /// シーンが有効か
  public bool SceneExists(euiScene scene)
  {
    return m_fadeScenes != null && scene != null ? m_fadeScenes.Contains(scene) : false;
  }

  /// ボタンか
  public bool IsButton(GameObject btn)
  {
    if (btn != null)
    {
      if (m_fadePanel != null && m_fadePanel.button == btn)
      {
        return true;
      }
      if (m_blurPanel != null && m_blurPanel.button == btn)
      {
        return true;
      }
    }
    return false;
  }

  private void OnPressBlack(GameObject obj)
  {
    nguiMng.instance.OnPress(true);
  }

  private void OnReleaseBlack(GameObject obj)
  {
    nguiMng.instance.OnPress(false);
  }
}
