/*
 * Scene that shows a single text label with no buttons, the label-only counterpart of euiDialog.
 * Disp stores the message, starts UpdateDialog and registers with the scene system. The coroutine
 * loads the Dialog_Label prefab, waits for it, builds it in Init, sets the text and calls
 * UpdateVisible, which plays the open or close animation. The close animation event unloads the
 * scene. Load and Unload call Earth.DialogLabel.OnStart and OnEnd, so this dialog shares the plain
 * dialog's open count and input lock.
 */
using UnityEngine; //Vector3
using System.Collections;

/// <summary>
/// ダイアログ（ラベルのみ。初期化済みとか考えず、常に表示する汎用処理）
/// </summary>
public class euiDialogLabel : euiScene
{
    // members ----------------------------------------

    nguiObject    m_objDialog = null; //< Dialog
    Transform     m_transAnim = null; //< Dialogのanimation
    EarthUILabel  m_label     = null;

    /// <summary>
    /// Set by StartUpdateDialog and cleared only by StopUpdateDialog, which Unload calls; while it
    /// is set, a further Disp only replaces m_msgMain.
    /// </summary>
    IEnumerator   m_update    = null;
    msgInfo       m_msgMain   = null;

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
        // Every close path ends in Unload.
        Unload();
    }

    protected override IEnumerator SceneMain()
    {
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
            // Unlike euiDialog, hiding also requests the fade-in here, not in Unload.
            m_visible  = visible;

            if(m_visible == true)
            {
                //< ダイアログがフェードアウトを始める
                SingletonMonoBehaviour< nguiMng >.instance.FadeOutDialog( this );
            }
            else
            {
                //< ダイアログがフェードインを始める
                SingletonMonoBehaviour< nguiMng >.instance.FadeInDialog( this );
            }

            UpdateVisible();
        }
    }
    void UpdateVisible()
    {
        // An empty message keeps the label hidden.
        bool      visible = m_visible && !msgInfo.IsNullOrEmpty( m_msgMain );
        if(m_objDialog != null && m_objDialog.gameObject != null)
        {
            if(m_objDialog.gameObject.activeSelf == visible)
            {
                return;
            }

            if(m_transAnim != null)
            {
                // No touch handling is needed, because the label has no buttons.
                uiUtil.PlayAnim( m_transAnim, (visible == true) ? "open" : "close" );

                return;
            }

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
        // True from Load until Unload; Earth.DialogLabel.IsDisp checks this.
        return (m_objDialog != null);
    }

    /// <summary>
    /// ダイアログ表示
    /// </summary>
    public void Disp( msgInfo    main
                    )
    {
        m_msgMain   = main;

        StartUpdateDialog();
        Disp();
    }

    /// <summary>
    /// ロード
    /// </summary>
    public  void    Load()
    {
        if(m_objDialog == null)
        {
            // Loaded once; the OnStart here is matched by the OnEnd in Unload.
            m_objDialog = LoadObject( "Dialog_Label" );

            //< 表示ダイアログ数を増やす
            Earth.DialogLabel.OnStart();
        }
    }

    // リソースの開放
    public void     Unload()
    {
        StopUpdateDialog();

        if(m_objDialog != null)
        {
            // OnEnd runs only when an object was actually released, which keeps it paired with the
            // OnStart in Load.
            m_objDialog.Unload();
            m_objDialog = null;

            //< 表示ダイアログ数を減らす
            Earth.DialogLabel.OnEnd();
        }

        if(m_msgMain != null)
        {
            m_msgMain.Clear();
            m_msgMain = null;
        }

        m_transAnim = null;
        m_label     = null;
    }

    /// <summary>
    /// ロード済みか
    /// </summary>
    public  bool    IsLoaded()
    {
        // A label with no object counts as loaded, so the wait in UpdateDialog ends if Unload runs
        // meanwhile.
        if(m_objDialog != null && !m_objDialog.isLoaded)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// エラーか
    /// </summary>
    public  bool    IsError()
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
                m_objDialog.transform.localScale = Vector3.one * uiUtil.screenScale;

                // Without Offset_Anim no label is found, and UpdateVisible then shows the dialog
                // or unloads it directly instead of animating.
                m_transAnim = m_objDialog.transform.FindChild( "Offset_Anim" );

                if(m_transAnim != null)
                {
                    m_label     = EarthUIUtil.FindComponent< EarthUILabel >( m_transAnim, "topLabel"  );
                }

                uiUtil.InitAnim( m_transAnim, new string[]{ "idle_out", "open", "close" } );
                uiUtil.RegisterAnimCallBack( m_transAnim, OnAnimEvent );
            }

            //< 一瞬表示してしまうかもしれないので無効にしておく
            uiUtil.SetActive( m_objDialog, false );
        }
    }

    /// <summary>
    /// ダイアログ生成処理
    /// </summary>
    IEnumerator UpdateDialog()
    {
        // An empty message does nothing: no load and no count change.
        if(msgInfo.IsNullOrEmpty( m_msgMain ) == false)
        {
            //< ロードする
            Load();

            //< ロードが終わるまで待つ
            while(IsLoaded() == false)
            {
                yield return null;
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

                //< ラベルの表示を設定
                if(m_label != null)
                {
                    if(font != null)
                    {
                        uiUtil.SetLabelFont( m_label, font );
                    }

                    uiUtil.SetLabel( m_label, m_msgMain );
                }

                //< 初期化済みなので設定しなおす。
                UpdateVisible();
            }
        }
    }

    void StartUpdateDialog()
    {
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

    void OnAnimEvent( GameObject   obj, string   tag )
    {
        if(tag == "close")
        {
            // Only the close event matters; open has no buttons to enable.
            Unload();
        }
    }
}
