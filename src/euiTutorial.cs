/*
 * Tutorial speech-bubble scene with two prefabs: a normal window that has a name plate, an OK
 * button and an optional callback, and a mini window with no button. SceneMain loads both, waits
 * for them, instantiates them in Init and then sets isInit. DispWindow requests may arrive before
 * that, because the display coroutine waits for isInit. Only one display coroutine is kept in
 * m_windowCor, and each new request stops the previous one. m_animObj tracks the window whose open
 * or close animation is running until its animation event clears it, and IsDispWindow combines
 * both to report whether a window is still busy.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// チュートリアル：吹き出し
/// </summary>
public class euiTutorial : euiScene
{
    /// <summary>
    /// 吹き出しメッセージ種別
    /// </summary>
    public enum eWindowType { Normal, Mini, }

    /// <summary>
    /// 吹き出しコールバック
    /// </summary>
    public delegate void CallBackWindow();

    /// <summary>
    /// 描画パス
    /// </summary>
    private const string PathOK = "Offset/Message_Win/Btn_OK";
    /// <summary>
    /// These paths are relative to an instantiated window root, and PathChara and PathCharaName are
    /// only looked up under the normal window.
    /// </summary>
    private const string PathChara = "Offset/Chara_Img";
    private const string PathCharaName = "Offset/Message_Win/NamePlate/Name Label";

    /// <summary>
    /// 吹き出し：ノーマル
    /// </summary>
    private nguiObject m_normal;

    /// <summary>
    /// 吹き出し：ミニ
    /// </summary>
    private nguiObject m_mini;

    /// <summary>
    /// 吹き出し処理
    /// </summary>
    private IEnumerator m_windowCor;

    /// <summary>
    /// 吹き出しコールバック
    /// </summary>
    private CallBackWindow m_callback;

    /// <summary>
    /// 吹き出しアニメーター
    /// </summary>
    private GameObject m_animObj;

    /// <summary>
    /// キャラ名称
    /// </summary>
    private string m_charaName;

    /// <summary>
    /// ロード時の優先度
    /// </summary>
    public override int loadPriority { get { return 20; } }

    /// <summary>
    /// シーンメイン
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        // ロード完了待ち
        Load();
        // Load starts both loads first. The two waits then run one after the other, so Init runs
        // only after both objects report loaded.
        if (!m_normal.isLoaded) { yield return WaitLoadObject(m_normal); }
        if (!m_mini.isLoaded) { yield return WaitLoadObject(m_mini); }

        // 初期化
        Init();

        // 初期化完了
        isInit = true;
    }

    /// <summary>
    /// シーン終了時の処理
    /// </summary>
    protected override void FinalizeScene()
    {
        // The callback is cleared so that an OK press after finalization finds null in ExeCallBack
        // and does nothing.
        m_callback = null;
        StopWindowCoroutine();
        Unload();
    }

    /// <summary>
    /// 表示切り替え
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // This only records the flag. The windows are shown and hidden by DispWindow and
        // DispOffWindow, not by scene visibility.
        if (m_visible != visible)
        {
            m_visible = visible;
        }
    }

    /// <summary>
    /// 素材ロード
    /// </summary>
    public void Load()
    {
        // The null checks make Load repeatable: a second call does not start another load of an
        // object already requested.
        if (m_normal == null) { m_normal = LoadObject("Message_UI"); }
        if (m_mini == null) { m_mini = LoadObject("MessageMini_UI"); }
    }

    /// <summary>
    /// 破棄
    /// </summary>
    public void Unload()
    {
        UnloadObject(ref m_normal);
        UnloadObject(ref m_mini);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init()
    {
        // ノーマル
        if (m_normal != null && m_normal.gameObject == null)
        {
            // 位置調整
            m_normal.Instantiate(gameObject);
            // This start position is temporary, because DispWindowCoroutine overwrites
            // localPosition with a computed y every time the window is shown.
            m_normal.transform.localScale = Vector3.one * uiUtil.screenScale;
            m_normal.transform.localPosition = uiUtil.GetScreenPos(uiUtil.Point.TopLeft);

            // アニメ設定
            uiUtil.InitAnim(m_normal.transform, new string[] { "idle_out", "open", "close" });

            // ボタン設定
            euiButton.AddTouchEvent(m_normal.transform, PathOK, OnTouchOK);

            // 非表示
            uiUtil.SetActive(m_normal.gameObject, false);

            // アニメイベント登録
            uiUtil.RegisterAnimCallBack(m_normal.transform, OnWindowAnimEvent);

            // キャラ名称
            SetCharaName();
        }

        // ミニ
        if (m_mini != null && m_mini.gameObject == null)
        {
            // 位置調整
            m_mini.Instantiate(gameObject);
            m_mini.transform.localScale = Vector3.one * uiUtil.screenScale;
            // The mini window is placed 60 scaled units below the screen top. It too is
            // repositioned when displayed.
            m_mini.transform.localPosition = new Vector3(0f, uiUtil.screenTop - (60f * uiUtil.screenScale));

            // アニメ設定
            uiUtil.InitAnim(m_mini.transform, new string[] { "idle_out", "open", "close" });

            // ボタン設定
            uiUtil.SetActive(m_mini.transform, "Offset/Message_Win/Arrow", false);

            // 非表示
            uiUtil.SetActive(m_mini.gameObject, false);

            // アニメイベント登録
            uiUtil.RegisterAnimCallBack(m_mini.transform, OnWindowAnimEvent);
        }
    }

    /// <summary>
    /// ウインドウ表示
    /// </summary>
    public void DispWindow(string msg, float y = 1f)
    {
        // This overload always uses the mini window, and its default y is 1 rather than -1 as in
        // the other overloads.
        DispWindowMini(msg, y);
    }

    /// <summary>
    /// ウインドウ表示
    /// </summary>
    public void DispWindow(string msg, eWindowType type, CallBackWindow callback = null, float y = -1f)
    {
        // Any type other than Normal falls to the mini window, and the callback is then dropped.
        if (type == eWindowType.Normal)
        {
            DispWindowNormal(msg, y, callback);
        }
        else
        {
            DispWindowMini(msg, y);
        }
    }

    /// <summary>
    /// ウインドウ表示：ノーマル
    /// </summary>
    public void DispWindowNormal(string msg, float y = -1f, CallBackWindow callback = null)
    {
        // The previous coroutine is stopped first so two display coroutines never write the shared
        // fields at once. The callback must be stored before the coroutine starts, because the
        // coroutine reads m_callback to decide whether to show the OK button.
        StopWindowCoroutine();
        m_callback = callback;
        m_windowCor = DispWindowCoroutine(msg, eWindowType.Normal, y);
        CoroutineMng.Start(m_windowCor);
    }

    /// <summary>
    /// ウインドウ表示：ミニ
    /// </summary>
    public void DispWindowMini(string msg, float y = 1f)
    {
        StopWindowCoroutine();
        // The mini window has no button, so any callback left from an earlier normal window is
        // discarded here and can no longer be fired by OK.
        m_callback = null;
        m_windowCor = DispWindowCoroutine(msg, eWindowType.Mini, y);
        CoroutineMng.Start(m_windowCor);
    }

    /// <summary>
    /// ウインドウ表示コルーチン
    /// </summary>
    private IEnumerator DispWindowCoroutine(string msg, eWindowType type, float y)
    {
        // 初期化待ち
        while (!isInit)
        {
            // Requests made before SceneMain finishes Init wait here one frame at a time instead
            // of touching windows that are not yet instantiated.
            yield return null;
        }

        // 描画
        nguiObject window = type == eWindowType.Normal ? m_normal : m_mini;
        if (window != null && window.transform != null)
        {
            // 位置調整
            if (type == eWindowType.Mini)
            {
                // y runs from -1 to 1 and is mapped around the screen centre. For example, with
                // screenHeight 1136 and screenScale 1, y=1 gives (1136-120)/2 = 508, y=-1 gives
                // -508 and y=0 gives 0.
                y *= uiUtil.screenHeight - (120f * uiUtil.screenScale);
                y /= 2f;
                window.transform.localPosition = new Vector3(0f, y);
            }
            else
            {
                // y runs from -1 to 1, is remapped to 0..1, scaled by the height left after 415
                // scaled units and offset from screenBottom. With height 1136, scale 1 and bottom
                // -568: y=-1 gives -568 and y=1 gives 0.5*2*721-568 = 153.
                y = (y + 1f) / 2f;
                y *= uiUtil.screenHeight - (415f * uiUtil.screenScale);
                y += uiUtil.screenBottom;
                window.transform.localPosition = new Vector3(0f, y);
            }

            // メッセージ適用
            uiUtil.SetLabelMsg(window.transform, "Offset/Message_Win/Mes Label", msg);

            // ボタン有効化
            if (type == eWindowType.Normal)
            {
                Transform btnTrans = window.transform.FindChild(PathOK);
                if (btnTrans != null)
                {
                    // The OK button is shown and registered as valid only when a callback exists.
                    // Without one it is hidden, so the window cannot be answered by the button.
                    if (m_callback != null)
                    {
                        uiUtil.SetActive(btnTrans, true);
                        euiButtonMng.instance.AddValidButton(btnTrans.gameObject);
                    }
                    else
                    {
                        uiUtil.SetActive(btnTrans, false);
                    }
                }
            }

            // アニメ設定
            if (!window.gameObject.activeSelf)
            {
                // The open animation plays, and m_animObj is set, only when the window is
                // inactive. A window already on screen just receives the new text and position
                // without reopening.
                m_animObj = window.gameObject;
                uiUtil.PlayAnim(window.transform, "open");
            }
        }

        // アニメ設定
        window = type == eWindowType.Normal ? m_mini : m_normal;
        if (window != null &&
            window.transform != null &&
            window.gameObject.activeSelf)
        {
            uiUtil.PlayAnim(window.transform, "close");
        }

        // 終了
        m_windowCor = null;
    }

    /// <summary>
    /// ウインドウ表示コルーチン停止
    /// </summary>
    private void StopWindowCoroutine()
    {
        if (m_windowCor != null)
        {
            // m_windowCor is reset to null after stopping so IsDispWindow stops reporting a
            // pending display.
            CoroutineMng.Stop(m_windowCor);
            m_windowCor = null;
        }
    }

    /// <summary>
    /// ウインドウ表示終了
    /// </summary>
    public void DispOffWindow()
    {
        // Both windows are closed. If both are active, m_animObj ends up holding the mini window,
        // because the later assignment wins.
        m_callback = null;
        StopWindowCoroutine();
        if (m_normal != null && m_normal.transform != null &&
            m_normal.gameObject.activeSelf)
        {
            m_animObj = m_normal.gameObject;
            uiUtil.PlayAnim(m_normal.transform, "close");
        }
        if (m_mini != null && m_mini.transform != null &&
            m_mini.gameObject.activeSelf)
        {
            m_animObj = m_mini.gameObject;
            uiUtil.PlayAnim(m_mini.transform, "close");
        }
    }

    /// <summary>
    /// ＯＫボタン押下処理
    /// </summary>
    private void OnTouchOK(GameObject obj)
    {
        // OK only runs the stored callback; it does not close the window itself.
        ExeCallBack();
    }

    /// <summary>
    /// コールバック実行
    /// </summary>
    private void ExeCallBack()
    {
        if (m_callback != null)
        {
            m_callback();
        }
    }

    /// <summary>
    /// ウインドウアニメイベント
    /// </summary>
    private void OnWindowAnimEvent(GameObject obj, string tag)
    {
        if (obj != null)
        {
            // Tracking is cleared only when the event comes from the window being tracked, so an
            // event from the other window does not end a running animation early.
            if (m_animObj == obj)
            {
                m_animObj = null;
            }

            // Only the close tag deactivates the window. Any other tag just clears the tracking.
            if (tag == "close")
            {
                uiUtil.SetActive(obj, false);
            }
        }
    }

    /// <summary>
    /// ウインドウ表示中
    /// </summary>
    public bool IsDispWindow()
    {
        // True while a display coroutine is pending or an open or close animation is tracked.
        return m_windowCor != null || IsPlayAnim();
    }

    /// <summary>
    /// アニメ再生中
    /// </summary>
    public bool IsPlayAnim()
    {
        return m_animObj != null;
    }

    /// <summary>
    /// Transform変数チェック
    /// </summary>
    public bool CheckTrans(ref Transform trans)
    {
        // Only a null test; the ref argument is never changed.
        return trans != null;
    }

    /// <summary>
    /// キャラ名称
    /// </summary>
    public string charaName
    {
        get
        {
            return m_charaName;
        }

        set
        {
            // The label is updated only when the name changes. Because Init also calls
            // SetCharaName, a name set before loading is applied once the window exists.
            if (m_charaName != value)
            {
                m_charaName = value;
                SetCharaName();
            }
        }
    }

    /// <summary>
    /// キャラ名称設定
    /// </summary>
    private void SetCharaName()
    {
        if (m_normal != null && m_normal.transform != null)
        {
            Transform label = m_normal.transform.FindChild(PathCharaName);
            if (label != null)
            {
                // A null or empty name is replaced by the text "SYS_NULL" before it is sent to the
                // label.
                string msg = string.IsNullOrEmpty(m_charaName) ? "SYS_NULL" : m_charaName;
                uiUtil.SetLabelMsg(label, msg);
            }
        }
    }

    /// <summary>
    /// バストアップ座標取得
    /// </summary>
    public Vector3 GetBustupPos()
    {
        if (m_normal != null && m_normal.transform != null)
        {
            Transform chara = m_normal.transform.FindChild(PathChara);
            if (chara != null)
            {
                // This is the bottom point of the character image on the normal window. The method
                // returns Vector3.zero before that window exists.
                return uiUtil.GetPointPos(chara, uiUtil.Point.Bottom);
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// バストアップ座標取得
    /// </summary>
    public Vector3 GetBustupAdjustedPos()
    {
        if (m_normal != null && m_normal.transform != null)
        {
            Transform chara = m_normal.transform.FindChild(PathChara);
            if (chara != null)
            {
                Vector3 result = uiUtil.GetPointPos(chara, uiUtil.Point.Bottom);
                EarthUISprite widget = ((chara.GetComponent<EarthUISprite>()));
                if (widget != null)
                {
                    // The point is raised by 30% of the sprite height, scaled to the screen. For
                    // example, height 400 at scale 1 moves it up by 120. Without the sprite
                    // component the bottom point is returned unchanged.
                    result.y += (widget.height * 0.3f) * uiUtil.screenScale;
                }
                return result;
            }
        }
        return Vector3.zero;
    }
}
