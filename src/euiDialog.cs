/*
 * Scene that shows a message window with an OK button and an optional Cancel button, sizing the
 * window to the text. Disp stores the messages and callback, starts the UpdateDialog coroutine and
 * registers with the scene system. The coroutine loads the prefab, waits for it, builds it once in
 * Init, fills the labels and lays out the window, and then UpdateVisible plays the open animation.
 * A press stores the result in euiSceneMng and either closes the dialog or only runs the callback.
 * Unload releases everything, runs the callbacks and calls Earth.Dialog.OnEnd.
 */
using UnityEngine; //Vector3

using System; //Action
using System.Collections;

/// <summary>
/// ダイアログ
/// </summary>
public class euiDialog : euiScene
{
    // members ----------------------------------------

    const  float  WinPaddingX   = 40.0f;
    /// <summary>
    /// Layout in window units: 40 each side of the label, 50 above it, 30 below the button, and 20
    /// between label and button. BtnRightX is the OK button's x when Cancel is shown.
    /// </summary>
    const  float  WinPaddingTop = 50.0f;
    const  float  WinPaddingBottom = 30.0f;
    const  float  BtnMarginY    = 20.0f;
    const  float  BtnRightX     = 88.0f;
    /// <summary>
    /// The inner window is kept 35 narrower and 60 shorter than the resized outer window.
    /// </summary>
    const  int    InsideWinMarginX = 35;	//< inside加える値
    const  int    InsideWinMarginY = 60;	//< inside加える値

    nguiObject    m_objDialog = null; //< Dialog
    Transform     m_transAnim = null; //< Dialogのanimation
    EarthUILabel  m_label     = null;
    Transform     m_btnOK     = null;
    Transform     m_btnCancel = null;
    EarthUISprite m_winUI     = null;
    EarthUISprite m_insideWinUI = null;

    /// <summary>
    /// Prefab window size read in Init; the resize in UpdateDialog never goes below it.
    /// </summary>
    int            m_winWidth   = 0;
    int            m_winHeight  = 0;

    /// <summary>
    /// Holds the running UpdateDialog coroutine, or null; it stops a second Disp from starting
    /// another run.
    /// </summary>
    IEnumerator    m_update     = null;
    msgInfo        m_msgMain    = null;
    msgInfo        m_msgOK      = null;
    msgInfo        m_msgCancel  = null; //< 空だとCancelボタン非表示

    CallBack       m_callback   = null; //< ボタン押下時のコールバック
    Action         m_cbDispOff  = null; //< ダイアログが消えた時のコールバック

    // properties -------------------------------------

    // methods ----------------------------------------

    /// <summary>
    /// 読み込みの優先度を返す
    /// </summary>
    public override int      loadPriority
    {
        get
        {
            return 10;
        }
    }

    protected override void FinalizeScene()
    {
        // Scene teardown and SetActive(false) both end in Unload, so every close path runs the
        // callbacks.
        Unload();
    }

    protected override IEnumerator SceneMain()
    {
        // Load is also called from UpdateDialog. It does nothing once the object exists, so the
        // two calls can't load twice or count twice.
        Load();
        yield break;
    }

    /// <summary>
    /// Set Visible
    /// </summary>
    protected override void SetVisible( bool   visible )
    {
        if(m_visible != visible)
        {
            m_visible  = visible;

            if(m_visible == true)
            {
                //< ダイアログがフェードアウトを始める
                SingletonMonoBehaviour< nguiMng >.instance.FadeOutDialog( this );
            }

            UpdateVisible();
        }
    }
    void UpdateVisible()
    {
        // A dialog with no main message is never shown, even when the scene wants it visible.
        bool      visible = m_visible && !msgInfo.IsNullOrEmpty( m_msgMain );
        if(m_objDialog != null && m_objDialog.gameObject != null)
        {
            // Does nothing when the object is already in the wanted state, so repeated calls don't
            // replay the animation.
            if(m_objDialog.gameObject.activeSelf == visible)
            {
                return;
            }

            if(m_transAnim != null)
            {
                // Buttons stay disabled while the animation plays. OnAnimEvent enables them after
                // open and unloads after close.
                TouchEnable( false );
                uiUtil.PlayAnim( m_transAnim, (visible == true) ? "open" : "close" );

                return;
            }

            // Without an animation root the change is immediate, and hiding unloads the dialog.
            SetActive( visible );
        }
    }

    /// <summary>
    /// Set Active
    /// </summary>
    protected override void SetActive( bool   active )
    {
        if(active == true)
        {
            uiUtil.SetActive( m_objDialog, true );
        }
        else
        {
            Unload();
        }
    }

    /// <summary>
    /// Is Active
    /// </summary>
    public override bool     IsActive()
    {
        // True from Load until Unload, whether or not the window is on screen yet;
        // Earth.Dialog.IsDisp relies on this.
        return (m_objDialog != null);
    }

    /// <summary>
    /// ダイアログ表示
    /// </summary>
    public void Disp( msgInfo    main
                    , msgInfo    ok
                    , msgInfo    cancel
                    , CallBack   callback = null )
    {
        // A running UpdateDialog is not restarted; whatever it reads from these fields from now on
        // is the new content.
        m_msgMain   = main;
        m_msgOK     = ok;
        m_msgCancel = cancel;
        m_callback  = callback;

        StartUpdateDialog();

        //< シーンシステムに反映
        Disp();
    }

    /// <summary>
    /// ダイアログ表示
    /// </summary>
    public void Disp( string    msg      //< 表示するメッセージ
                    , eMsgKind  msgKind  //< 表示するメッセージのメッセージ種別
                    , string    ok       //< OKボタンのメッセージ
                    , eMsgKind  okKind   //< OKボタンのメッセージのメッセージ種別
                    , string    cancel   //< CancelボタンのメッセージCancelは使わないならnullを入れる
                    , eMsgKind  cancelKind //< Cancelボタンのメッセージ種別
                    , CallBack  callback = null )
    {
        // Each text is wrapped in a msgInfo even when it is null. msgInfo.IsNullOrEmpty in
        // UpdateDialog later decides whether Cancel is shown.
        Disp
        ( new msgInfo( msg, msgKind )
        , new msgInfo( ok, okKind )
        , new msgInfo(cancel, cancelKind)
        , callback
        );
    }
    public void Disp( string    msg      //< 表示するメッセージ
                    , eMsgKind  msgKind  //< 表示するメッセージ種別
                    , string    ok       //< OKボタンのメッセージ
                    , eMsgKind  okKind   //< OKボタンのメッセージ種別
                    , CallBack  callback = null )
    {
        // No Cancel: the cancel text is null, with kind str.
        Disp( msg, msgKind, ok, okKind, null, eMsgKind.str, callback );
    }
    public void Disp( string    msg      //< 表示するメッセージ
                    , eMsgKind  msgKind  //< 表示するメッセージ種別
                    , CallBack  callback = null )
    {
        // Default OK text key APP_OK, of APP kind.
        Disp( msg, msgKind, "APP_OK", eMsgKind.APP, callback );
    }
    public void Disp( string    msg         //< 表示するメッセージ
                    , string    ok          //< OKボタンのメッセージ
                    , string    cancel      //< Cancelボタンのメッセージ
                    , CallBack  callback = null )
    {
        // All three texts are taken with APP kind.
        Disp( msg, eMsgKind.APP, ok, eMsgKind.APP, cancel, eMsgKind.APP, callback );
    }
    public void Disp( string    msg         //< 表示するメッセージ
                    , string    ok          //< OKボタンのメッセージ
                    , CallBack  callback = null )
    {
        Disp( msg, ok, null, callback );
    }
    public void Disp( string    msg         //< 表示するメッセージ
                    , CallBack  callback = null )
    {
        Disp( msg, "APP_OK", null, callback );
    }

    /// <summary>
    /// ロード
    /// </summary>
    public void     Load()
    {
        if(m_objDialog == null)
        {
            // Loaded once per dialog. The OnStart here is matched by the OnEnd in Unload, which
            // runs only when isError is clear.
            m_objDialog = LoadObjectInApp( "Dialog" );

            //< 表示ダイアログ数を増やす
            Earth.Dialog.OnStart();
        }
    }

    // リソースの開放
    public void     Unload()
    {
        // Stops the coroutine before its object and messages are released.
        StopUpdateDialog();

        if(m_objDialog != null)
        {
            m_objDialog.Unload();
            m_objDialog = null;
        }

        if(m_msgMain != null)
        {
            m_msgMain.Clear();
            m_msgMain = null;
        }

        if(m_msgOK != null)
        {
            m_msgOK.Clear();
            m_msgOK   = null;
        }

        if(m_msgCancel != null)
        {
            m_msgCancel.Clear();
            m_msgCancel = null;
        }

        m_transAnim = null;
        m_label     = null;
        m_btnOK     = null;
        m_btnCancel = null;

        // Runs after everything is released, so a callback that opens a new dialog already sees
        // IsActive as false.
        ExeCallBack( true );

        // While an error is flagged, the fade-in and count decrement are skipped;
        // Earth.Dialog.DispOff clears the flag before closing, so they do run on that path.
        if(Earth.Dialog.isError == false)
        {
            // m_msgMain was nulled above, so this test fails only when a callback run by
            // ExeCallBack gave this instance a new message. The count is then kept for the dialog
            // that follows.
            if(m_msgMain == null)
            {
                //< ダイアログがフェードインを始める
                SingletonMonoBehaviour< nguiMng >.instance.FadeInDialog( this );

                //< 表示ダイアログ数を減らす
                Earth.Dialog.OnEnd();
            }
        }
    }

    /// <summary>
    /// ロード済みか
    /// </summary>
    public bool     IsLoaded()
    {
        // A dialog with no object counts as loaded, so the wait loop in UpdateDialog ends if the
        // object is released meanwhile.
        if(m_objDialog != null && !m_objDialog.isLoaded)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// エラーか
    /// </summary>
    public bool     IsError()
    {
        if(m_objDialog != null && m_objDialog.isError)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public  void     Init()
    {
        if(m_objDialog != null && m_objDialog.isEnable)
        {
            if(m_objDialog.gameObject == null)
            {
                //< インスタンスを生成して、親の子供にセット
                m_objDialog.Instantiate( m_transform );
                // Scaled by uiUtil.screenScale so the dialog matches the screen size.
                m_objDialog.transform.localScale = Vector3.one * uiUtil.screenScale;

                m_transAnim = m_objDialog.transform.FindChild( "Offset_Anim" );

                if(m_transAnim != null)
                {
                    // Parts are found by child name. A missing part stays null, and the steps that
                    // need it are skipped.
                    m_label     = EarthUIUtil.FindComponent< EarthUILabel >( m_transAnim, "topLabel"  );
                    m_btnOK     = m_transAnim.FindChild( "nextButton" );
                    m_btnCancel = m_transAnim.FindChild( "backButton" );
                    m_winUI     = EarthUIUtil.FindComponent< EarthUISprite >( m_transAnim, "Dialog_Win" );
                    m_insideWinUI= EarthUIUtil.FindComponent< EarthUISprite >( m_transAnim, "InsideWin" );
                }

                if(m_btnOK != null)
                {
                    AddTouchEventDialog( m_btnOK, OnTouchOK );
                }

                if(m_btnCancel != null)
                {
                    AddTouchEventDialog( m_btnCancel, OnTouchCancel );
                }

                if(m_winUI != null)
                {
                    // Kept as the minimum for the size computed in UpdateDialog.
                    m_winWidth  = m_winUI.width;
                    m_winHeight = m_winUI.height;
                }

                uiUtil.InitAnim( m_transAnim, new string[]{ "idle_out", "open", "close" } );
                uiUtil.RegisterAnimCallBack( m_transAnim, OnAnimEvent );
            }

            //< 一瞬表示してしまうかもしれないので無効にしておく
            TouchEnable( false );
            uiUtil.SetActive( m_objDialog, false );
        }
    }

    static void AddTouchEventDialog( Transform trans, EarthUIButton.TouchAction action )
    {
        // Decided when the buttons are wired, so isCloseAuto at instantiation fixes whether a
        // press can fire again.
        if(Earth.Dialog.isCloseAuto == true)
        {
            euiButton.AddTouchEventOnce( trans, action );   //< 一度きりのタッチ
        }
        else
        {
            euiButton.AddTouchEvent( trans, action );
        }
    }

    /// <summary>
    /// ダイアログ生成処理
    /// </summary>
    IEnumerator UpdateDialog()
    {
        //< ロードする
        if(msgInfo.IsNullOrEmpty( m_msgMain ) == false)
        {
            Load();

            //< ロードが終わるまで待つ
            while(IsLoaded() == false)
            {
                yield return null;
            }
        }
        else
        {
            // Empty main message: nothing is loaded and the coroutine ends, so IsActive stays
            // false.
            m_update = null;
            yield break;
        }

        if(IsError() == true)
        {
            Unload();       //< エラー。リソースを削除
        }
        else
        if(m_objDialog != null)
        {
            Init();

            //< フォント
            Font font = SingletonMonoBehaviour< nguiMng >.instance.isInit ? uiUtil.GetFont( eFontDynamic.standard ) : null;

            //< Cancelボタンを使わないか
            bool noCancel = msgInfo.IsNullOrEmpty( m_msgCancel );

            //< ラベルの表示を設定
            if(m_label != null)
            {
                if(font != null)
                {
                    uiUtil.SetLabelFont( m_label, font );
                }

                uiUtil.SetLabel( m_label, m_msgMain );
            }

            if (m_btnOK != null)
            { 
                
                //< ボタンのラベルの表示を設定
                EarthUILabel  nextLabel = EarthUIUtil.FindComponent< EarthUILabel >( m_btnOK, "nextLabel" );
                if(nextLabel != null)
                {
                    if(font != null)
                    {
                        uiUtil.SetLabelFont( nextLabel, font );
                    }

                    uiUtil.SetLabel( nextLabel, m_msgOK );
                }

                //< 仮 位置変更
                float x = noCancel ? 0.0f : BtnRightX;

                // OK is centred at x 0 when alone and sits at x 88 when Cancel is shown; y is kept
                // and z becomes 0.
                m_btnOK.localPosition = new Vector3( x, m_btnOK.localPosition.y );
            }

            if(m_btnCancel != null)
            {
                if(noCancel == false)
                {
                    //< ボタンのラベルの表示を設定
                    EarthUILabel  backLabel = EarthUIUtil.FindComponent< EarthUILabel >( m_btnCancel, "backLabel" );
                    if(backLabel != null)
                    {
                        if(font != null)
                        {
                            uiUtil.SetLabelFont( backLabel, font );
                        }

                        uiUtil.SetLabel( backLabel, m_msgCancel );
                    }

                    uiUtil.SetActive( m_btnCancel, true );
                }
                else
                {
                    uiUtil.SetActive( m_btnCancel, false );
                }
            }

            // Resizing needs all four parts; otherwise the prefab layout is kept.
            if(m_winUI != null && m_label != null && m_btnOK != null && m_btnCancel != null)
            {
                //< 必要なサイズが決まるので、ウィンドウサイズを変える
                EarthUISprite spBtnOK = m_btnOK.GetComponent< EarthUISprite >();
                // Button height in window units, 0 when the button has no sprite.
                float btnHeight       = (spBtnOK != null) ? spBtnOK.height * m_btnOK.localScale.y : 0.0f;

                //< 横
                float labelWidth;
                float labelHeight;
                uiUtil.GetLabelSize( m_label, out labelWidth, out labelHeight );

                // Example: a label of 300x60 and a button height of 40 give width 300 + 80 = 380
                // and height 60 + 50 + 20 + 40 + 30 = 200.
                float width  = labelWidth  + WinPaddingX*2;
                float height = labelHeight + (WinPaddingTop + BtnMarginY + btnHeight + Mathf.Max( WinPaddingBottom, BtnMarginY ));

                //< 親のスケールを考慮
                Vector3 scale   = m_winUI.transform.localScale;

                // Converted to the window sprite's own scale. A zero scale gives 0, so the prefab
                // size below wins.
                width = (scale.x == 0.0f) ? 0.0f : width / scale.x;
                height = (scale.y == 0.0f) ? 0.0f : height / scale.y;

                // Never smaller than the prefab size: with a 400x180 prefab, the example above
                // ends at 400x200.
                m_winUI.width  = Mathf.Max( m_winWidth,  Mathf.RoundToInt( width ) );
                m_winUI.height = Mathf.Max( m_winHeight, Mathf.RoundToInt( height ) );

				//< ウィンドウに合わせてインサイドウィンドウの大きさも制限する
				if(m_insideWinUI != null)
				{
					// The inner window follows the outer one: 400x200 gives 365x140.
					m_insideWinUI.width  = m_winUI.width - InsideWinMarginX;
					m_insideWinUI.height = m_winUI.height - InsideWinMarginY;
				}

                //< 位置調整
                Transform trans = m_label.transform;
                Vector3   pos   = trans.localPosition;

                // The label sits 50 below the window top: for height 200 at scale 1, y = 100 - 50
                // = 50.
                pos.y = m_winUI.height * scale.y/2.0f - WinPaddingTop;
                trans.localPosition = pos;

                pos = m_btnOK.localPosition;
                // The button centre sits 30 plus half its height above the bottom: -100 + 30 + 20
                // = -30 in the example.
                pos.y = -m_winUI.height * scale.y/2.0f + Mathf.Max( WinPaddingBottom, BtnMarginY ) + btnHeight/2.0f;
                m_btnOK.localPosition = pos;

                // Cancel takes OK's row but keeps its own x.
                pos.x = m_btnCancel.localPosition.x;
                m_btnCancel.localPosition = pos;

                //< App終了が入っている時はフリック押下対象にする
                if (noCancel || Earth.Dialog.isError == true)
                {
                    // The back action goes to OK when there is no Cancel or an error is flagged,
                    // and to Cancel otherwise; for ErrorRetry that makes back mean retry.
                    euiButton.UnsetBackButton( m_btnCancel );
                    euiButton.SetBackButton( m_btnOK );
                }
                else
                {
                    euiButton.UnsetBackButton( m_btnOK );
                    euiButton.SetBackButton( m_btnCancel );
                }
            }

            //< 初期化済みなので設定しなおす。
            UpdateVisible();
        }

        // Cleared at the end of every run so a later Disp can start a new one.
        m_update = null;
    }

    void StartUpdateDialog()
    {
        // A run already in progress is reused, not started twice.
        if(m_update == null)
        {
            m_update = UpdateDialog();
            CoroutineMng.Start( m_update );
        }
    }

    void StopUpdateDialog()
    {
        if(m_update != null)
        {
            CoroutineMng.Stop( m_update );
            m_update  = null;
        }
    }

    public void ClearCallBack()
    {
        m_callback = null;
    }

    void ExeCallBack( bool unload )
    {
        if(unload == true)
        {
            //< 非表示終了する時はコールバックと復帰コールバックを実行して、コールバックはクリアする
            var      callback     = m_callback;
            var      callbackReal = m_cbDispOff;
            // Both callbacks are copied and cleared before being invoked, so a callback that
            // closes or reopens a dialog can't make them run a second time.
            m_callback = null;
            m_cbDispOff = null;

            if(callback != null)
            {
                // Passes the last result stored by OnTouchButton; if the dialog closes without a
                // press, that is whatever was stored before.
                callback( SingletonMonoBehaviour< euiSceneMng >.instance.dialogResult );    //< コールバック
            }

            if(callbackReal != null)
            {
                callbackReal();    //< Callback。ダイアログが消えた
            }
        }
        else if(m_callback != null)
        {
            //< 非表示終了しない時はコールバックを呼ぶだけ
            m_callback( SingletonMonoBehaviour< euiSceneMng >.instance.dialogResult );    //< コールバック
        }
    }

    public void SetCallBackDispOff( Action callback )
    {
        m_cbDispOff = callback;
    }

    void OnAnimEvent( GameObject   obj, string   tag )
    {
        // close ends in Unload; any other tag, such as the end of open, re-enables the buttons.
        if(tag == "close")
        {
            Unload();
        }
        else
        {
            TouchEnable( true );
        }
    }

    void OnTouchOK( GameObject   obj )
    {
        // OK reports true to the callback and Cancel reports false.
        OnTouchButton( true );
    }

    void OnTouchCancel( GameObject   obj )
    {
        OnTouchButton( false );
    }

    public override void OnFallThroughPress(bool isDown)
    {
    }

    //-----------------------------------------

    void OnTouchButton( bool   yes )
    {
        //< ダイアログの結果を格納しておく
        SingletonMonoBehaviour< euiSceneMng >.instance.dialogResult = yes;

        // With auto-close, the buttons are disabled against double presses and the scene closes.
        // Otherwise the dialog stays open and the callback runs on every press.
        if(Earth.Dialog.isCloseAuto == true)
        {
            TouchEnable( false );
            DispOff();
        }
        else
        {
            ExeCallBack( false );
        }
    }

    void TouchEnable( bool   flag )
    {
        SetColliderEnabled( m_btnOK, flag );
        SetColliderEnabled( m_btnCancel, flag );
    }

    void SetColliderEnabled( Transform  trans, bool  flag )
    {
        // Works with either button missing; a null transform or a button without a BoxCollider is
        // ignored.
        BoxCollider  boxCol = (trans != null) ? trans.GetComponent<BoxCollider>() : null;
        if(boxCol != null)
        {
            boxCol.enabled = flag;
        }
    }

    //-----------------------------------------

    public delegate void CallBack( bool ok );
}
