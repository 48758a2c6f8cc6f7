/*
 * Tutorial scene that shows a two-line text panel from the "Finger_Text" prefab at a
 * screen-relative position, with open and close animations. SceneMain loads the prefab, polls
 * IsLoaded, ends the scene on a load error, and then Init instantiates the panel once, hides it,
 * sets isInit and applies the stored state. Disp stores the messages and position. UpdateVisible
 * pushes them into the labels and plays "open" or "close" according to m_visible, and the close
 * animation event hides the panel and ends the scene.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// チュートリアル：年代評価
/// </summary>
public class euiTutorialEarth : euiScene
{
    /// <summary>
    /// 年代詳細描画パス
    /// </summary>
    private const string PathLabel1 = "Offset/Head_Label";
    private const string PathLabel2 = "Offset/Label";

    /// <summary>
    /// 年代描画素材
    /// </summary>
    private nguiObject m_obj;

    /// <summary>
    /// 年代詳細メッセージ１
    /// </summary>
    private string m_msg1;

    /// <summary>
    /// 年代詳細メッセージ２
    /// </summary>
    private string m_msg2;

    /// <summary>
    /// 表示座標
    /// </summary>
    private Vector3 m_pos;

    /// <summary>
    /// シーンメイン
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        // ロード完了待ち
        isInit = false;
        Load();
        // IsLoaded also returns true when m_obj is null, so this loop ends even if Load produced
        // nothing.
        while (!IsLoaded())
        {
            yield return null;
        }

        // エラー確認
        if (IsError())
        {
            // On a load error the scene ends without running Init, so isInit stays false and
            // UpdateVisible does nothing.
            EndScene();
            yield break;
        }

        // 初期化
        Init();
    }

    /// <summary>
    /// シーン終了時の処理
    /// </summary>
    protected override void FinalizeScene()
    {
        Unload();
    }

    /// <summary>
    /// ロード
    /// </summary>
    public void Load()
    {
        if (m_obj == null) {m_obj = LoadObject("Finger_Text");}
    }

    /// <summary>
    /// 解放
    /// </summary>
    public void Unload()
    {
        if (m_obj != null)
        {
            // The object is unloaded and the field cleared, so a later Load creates a fresh
            // request.
            m_obj.Unload();
            m_obj = null;
        }
    }

    /// <summary>
    /// ロード完了チェック
    /// </summary>
    public bool IsLoaded()
    {
        if (m_obj != null && !m_obj.isLoaded) {return false;}
        return true;
    }

    /// <summary>
    /// エラーチェック
    /// </summary>
    public bool IsError()
    {
        if (m_obj != null && m_obj.isError) {return true;}
        return false;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init()
    {
        if (m_obj != null)
        {
            if (m_obj.gameObject == null)
            {
                // 生成
                m_obj.Instantiate(m_transform);

                // 調整
                Vector3 size = Vector3.one * uiUtil.screenScale;
                m_obj.transform.localScale = size;

                // アニメ設定
                uiUtil.InitAnim(m_obj.transform, new string[] { "open", "close", "idle", "idle_out" });

                // アニメイベント登録
                uiUtil.RegisterAnimCallBack(m_obj.transform, OnAnimEvent);
            }

            // 非表示
            uiUtil.SetActive(m_obj, false);

            // 初期化完了
            isInit = true;
        }

        // 表示更新
        UpdateVisible();
    }

    /// <summary>
    /// メッセージ表示
    /// </summary>
    public void Disp(string msg1, string msg2, float x, float y)
    {
        // メッセージ適用
        m_msg1 = msg1;
        m_msg2 = msg2;

        // 座標
        m_pos = new Vector3(uiUtil.screenRight * x, uiUtil.screenTop * y);

        // 表示中ならアニメ再生
        if (m_visible)
        {
            // When already visible, UpdateVisible reapplies the text and position, replaying
            // "open" only if it was not the last animation.
            UpdateVisible();
        }
        else
        {
            // When not visible, the base Disp is invoked instead.
            Disp();
        }
    }

    /// <summary>
    /// 表示切り替え
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible != visible)
        {
            m_visible = visible;
            UpdateVisible();
        }
    }

    /// <summary>
    /// 表示更新
    /// </summary>
    public void UpdateVisible()
    {
        // Before Init this does nothing. Init calls it at its end, so values stored by an early
        // Disp are applied then.
        if (isInit)
        {
            if (m_obj != null && m_obj.transform != null)
            {
                uiUtil.SetLabelMsg(m_obj.transform, PathLabel1, m_msg1);
                uiUtil.SetLabelMsg(m_obj.transform, PathLabel2, m_msg2);
                m_obj.transform.localPosition = m_pos;
                string key = m_visible ? "open" : "close";
                // Checking the last animation keeps repeated calls from restarting an open or
                // close that has already been played.
                if (uiUtil.GetLastAnim(m_obj.transform) != key)
                {
                    uiUtil.PlayAnim(m_obj.transform, key);
                }
            }
        }
    }

    /// <summary>
    /// 有効中
    /// </summary>
    public override bool IsActive()
    {
        return uiUtil.IsActive(m_obj);
    }

    /// <summary>
    /// アニメーションイベント
    /// </summary>
    private void OnAnimEvent(GameObject obj, string param)
    {
        // Only the close event hides the panel and ends the scene. Events with any other parameter
        // are ignored.
        if (param == "close")
        {
            uiUtil.SetActive(m_obj, false);
            EndScene();
        }
    }
}
