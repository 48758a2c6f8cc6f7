/*
 * Hosts a single conversation window as a scene and forwards control requests to it. SceneMain
 * creates and loads the window, waits until it has loaded, then either ends the scene on error or
 * sets isInit. End starts a coroutine that hides the window and waits until neither the window nor
 * its book is active before ending the scene. While that runs, IsEnd is true and RequestWindow
 * drops requests. Unload stops that coroutine before releasing the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 会話UI
/// </summary>
public class euiMsg : euiScene
{
    // 会話ウインドウ
    euiMsgWindow m_windowUI;

    // 終了コルーチン
    IEnumerator m_end;

	public override int loadPriority { get { return 20; } }
	
	/// <summary>
	/// 会話ウインドウのプロパティ
	/// </summary>
	public euiMsgWindow windowUI { get { return m_windowUI; } }


    /// <summary>
    /// シーンのMain
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        isInit = false;

        Load();


        // IsLoaded is also true when no window exists, so the wait only lasts while a created
        // window is still loading.
        while (!IsLoaded())
        {
            yield return null;
        }
        if (IsError())
        {
            EndScene();
        }
        else
        {
            isInit = true;
        }
    }

    /// <summary>
    /// 解放
    /// </summary>
    protected override void FinalizeScene()
    {
        Unload();
    }

    /// <summary>
    /// 会話ウインドウの読み込み
    /// </summary>
    public void Load()
    {
        // The guard keeps a second call from creating another window.
        if (m_windowUI == null)
        {
            m_windowUI = AddLayout<euiMsgWindow>();
            m_windowUI.Load();
        }
    }

    /// <summary>
    /// 会話ウインドウの解放
    /// </summary>
    public void Unload()
    {
        // Stops the ending coroutine first. Otherwise, once the window is released, IsActive would
        // turn false and that coroutine would call EndScene.
        StopEnd();

        if (m_windowUI != null)
        {
            m_windowUI.Unload();
            m_windowUI = null;
        }
    }

    /// <summary>
    /// 読み込み完了しているかどうか
    /// </summary>
    public bool IsLoaded()
    {
        if (m_windowUI != null && !m_windowUI.isLoaded)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 読み込みエラーかどうか
    /// </summary>
    public bool IsError()
    {
        if (m_windowUI != null && m_windowUI.isError)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    public void End()
    {
        // Calls made while ending is already under way are ignored.
        if (m_end == null)
        {
            m_end = UpdateEnd();
            CoroutineMng.Start(m_end);
        }
    }

    /// <summary>
    /// 終了処理の中止
    /// </summary>
    void StopEnd()
    {
        if (m_end != null)
        {
            CoroutineMng.Stop(m_end);
            m_end = null;
        }
    }

    /// <summary>
    /// 終了処理のコルーチン
    /// </summary>
    IEnumerator UpdateEnd()
    {
        // 終了演出
        if (m_windowUI != null)
        {
            m_windowUI.DispOff();
        }
        // Polls one frame at a time until both the window and its book stop reporting active.
        while (this.IsActive())
        {
            yield return null;
        }

        // m_end is cleared before EndScene, so IsEnd reads false from then on.
        m_end = null;
        EndScene();
    }

    /// <summary>
    /// 終了処理の中かどうか
    /// </summary>
    public bool IsEnd()
    {
        return this.m_end != null;
    }

    /// <summary>
    /// スキップ状態かどうか
    /// </summary>
    public bool IsSkip()
    {
        return m_windowUI != null ? m_windowUI.isSkip : false;
    }

    /// <summary>
    /// スキップ状態を取り消す
    /// </summary>
    public void CancelSkip()
    {
        if (m_windowUI != null)
        {
            m_windowUI.isSkip = false;
        }
    }

    /// <summary>
    /// 表示状態の設定
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // Acts only on a change. Hiding closes the window, while showing again does nothing here.
        if (m_visible != visible)
        {
            m_visible = visible;
            UpdateVisible();
        }
    }

    /// <summary>
    /// 無効状態にする
    /// </summary>
    public void UpdateVisible()
    {
        // Called with visibility false, this closes the window and leaves m_end untouched.
        if (m_windowUI != null && !m_visible)
        {
            m_windowUI.DispOff();
        }
    }

    /// <summary>
    /// 有効状態かどうか
    /// </summary>
    public override bool IsActive()
    {
        if (m_windowUI != null)
        {
            if (m_windowUI.IsActive())
            {
                return true;
            }
            if (m_windowUI.IsActiveBook())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// UI制御
    /// </summary>
    public void RequestWindow(euiMsgCommand command, euiMsgParam param)
    {
        // Requests are dropped while ending is under way or when no window exists.
        if (!IsEnd() && m_windowUI != null)
        {
            m_windowUI.Request(command, param);
        }
    }

    /// <summary>
    /// UI制御中
    /// </summary>
    public bool IsRequestWindow()
    {
        // Reports busy while a request is pending or while the window is still playing.
        if (m_windowUI != null)
        {
            if (m_windowUI.IsRequest())
            {
                return true;
            }
            if (m_windowUI.IsPlayWindow())
            {
                return true;
            }
        }
        return false;
    }
}
