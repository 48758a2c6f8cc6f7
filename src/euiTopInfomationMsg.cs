/*
 * Shows a maintenance notice as a banner over other UI screens, as either one horizontally
 * scrolling line or a sequence of fading lines. SceneMain loads the window prefab and runs Init,
 * which strips unneeded parts, clones a close button and puts the label under a clipping panel.
 * SetVisible starts WaitVisible, which waits for that load and then calls Open or Close. Open
 * positions the banner and starts MsgCor. MsgCor waits out screen fades, builds the text, plays
 * "open", then steps the animation each frame, hiding the window during fades. On finishing, or on
 * a tap of the close button, it clears the Scene singleton's dispMaintenance and firstMaintenance
 * and plays "close", whose end callback calls EndScene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Of these values only NONE is compared in this file; Max follows NONE and so equals 6.
/// </summary>
public enum eMAINTENANCE{
	INFORMATION = 0,
	BEFORE_MAINTENANCE = 1,
	MAINTENANCE = 2,
	END_MAINTENANCE = 3,
	END = 4 ,
	NONE = 5,
	Max
}

public class euiTopInfomationMsg : euiScene {

	/// <summary>
	/// Cached references into the instantiated window: its root, the message label, and the
	/// clipping panel that AddScrollView creates.
	/// </summary>
	private class WIN{
		public GameObject	offset;
		public EarthUILabel label;
		public UIPanel		scrollPanel;
	};
	
	public System.Action		m_closeCB;
	/// <summary>
	/// Set by SceneMain right after Load, so WaitVisible does not change the load priority before
	/// m_nguiWin exists.
	/// </summary>
	private bool				isLoadStart;
    /// <summary>
    /// Must be set to a value other than NONE before the scene becomes visible, otherwise Open ends
    /// the scene at once.
    /// </summary>
    public eMAINTENANCE         msgNum = eMAINTENANCE.NONE;
	
    public enum DispMode
    {
        scroll,
        fade
    }

    /// <summary>
    /// Selects SetScroll and UpdateScroll, or SetFade and UpdateFade, in MsgCor.
    /// </summary>
    public DispMode msgDispMode =  DispMode.scroll;

    private GameObject m_closeButton;

    /// <summary>
    /// Both fields have two meanings. In scroll mode they hold the label width in pixels and the
    /// panel view width. In fade mode they hold the index of the current line in m_msgList and the
    /// seconds that line has been fully shown.
    /// </summary>
    private int         textLength;
    private float       scrollSize;

    /// <summary>
    /// Records each sprite name loaded, so that LoadSpriteAddList loads a name only once and Unload
    /// can release them all together.
    /// </summary>
    List<string>      m_spriteList = new List<string>();
    public void LoadSpriteAddList( string sprite ){
        if( !m_spriteList.Contains( sprite ) )
        {
            LoadSprite(sprite);
            m_spriteList.Add(sprite);
        }
    }
    
    /// <summary>
    /// Both coroutines are stopped before Unload, so neither touches m_win after the window is
    /// released. The Scene flags are cleared here as well, as in TouchClose and MsgCor.
    /// </summary>
    protected override void FinalizeScene()
    {
        StopMsg();
        StopVisible();
        // 表示したお知らせ番号をぬるぬるに通知
        SingletonMonoBehaviour<Scene>.instance.dispMaintenance = eMAINTENANCE.NONE;
        SingletonMonoBehaviour<Scene>.instance.firstMaintenance = false;

		Unload();
		Destroy(gameObject);
	}

    nguiObject              m_nguiWin;
	public void Unload(){
		UnloadObject(ref m_nguiWin);
		UnloadIconSprites(ref m_spriteList);
	}
	
	/// <summary>
	/// Does nothing until Load has created m_nguiWin; WaitVisible calls it with 10 once loading has
	/// started.
	/// </summary>
	public void ChangeLoadPriority(int pri){
		if( m_nguiWin!=null ) euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
	}
	/// <summary>
	/// Loads the window only if it has not been loaded yet, so repeated calls share one object.
	/// </summary>
	private void Load(){
		if( m_nguiWin==null ) m_nguiWin = LoadObject("Dungeon_UI_2");
	}
	
	/// <summary>
	/// isInit stays false during the load; WaitVisible polls it and applies visibility only after
	/// Init has built m_win.
	/// </summary>
	protected override IEnumerator SceneMain(){
		isInit = false;
		Load();
		isLoadStart = true;
		while(!m_nguiWin.isLoaded) yield return new WaitForEndOfFrame();
		Init();
		isInit = true;
	}

	// ここまで共通-------------------------------------------------------------

    WIN                     m_win;
    /// <summary>
    /// GetObjectParts must run before AddScrollView, because AddScrollView reads m_win.offset and
    /// m_win.label.
    /// </summary>
    private void Init()
    {
        m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		GetObjectParts();
		AddScrollView();
    }
    
    /// <summary>
    /// Instantiates the prefab hidden under this transform, caches the label, clones the story icon
    /// button into a close button and destroys the children this banner does not use.
    /// </summary>
    private void GetObjectParts()
    {
		m_nguiWin.Instantiate(m_transform);
		uiUtil.SetActive(m_nguiWin, false);

        m_win = new WIN();

		m_win.offset = m_nguiWin.gameObject;
		m_win.label  = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Head_Paper/Dg_Label");

		// Set on the original button before it is cloned below; the clone's copy of Label_Story is
		// destroyed later, so only the original shows this title.
		uiUtil.SetLabelText(m_nguiWin.transform, "Offset/Head_Paper/Icon_Btn/Label_Story", "メンテナンスの\nお知らせ");
		uiUtil.InitAnim(m_win.offset.transform, new string[]{"idle_out","open","close"} );
        // OnEndWinAnim receives the "open" and "close" tags; only "close" leads on to Close.
        uiUtil.RegisterAnimCallBack( m_win.offset.transform, OnEndWinAnim);
        // =====================================================
        // 共通系
        //　背景を端までフィットさせる
        m_nguiWin.transform.Find("Offset").localPosition = new Vector3(0.0f , 0.0f);

        // _Story_Btnの複製
        GameObject _Story_Btn_Obj = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Head_Paper/Icon_Btn");
        // The clone becomes the close button: scaled to 0.4, placed at (-240, 26), given a 130 by
        // 150 collider and wired to TouchClose.
        GameObject _Story_Btn = UnityEngine.GameObject.Instantiate(_Story_Btn_Obj) as GameObject;
        _Story_Btn.name = "Close_Btn";
        uiUtil.SetParent(_Story_Btn.transform, _Story_Btn_Obj.transform.parent);
        _Story_Btn.transform.localScale = Vector3.one * 0.4f;
        _Story_Btn.transform.localPosition = new Vector3(-240.0f , 26.0f);
        uiUtil.SetDepthMin(_Story_Btn, 20);
        _Story_Btn.GetComponent<BoxCollider>().size = new Vector3(130.0f , 150.0f);

        //　閉じるアイコンに差し替える
        LoadSpriteAddList("System_close");
        uiUtil.SetSprite(_Story_Btn.transform, "System_close");
        euiButton.AddTouchEvent(_Story_Btn, EarthUIButton.Trigger.OnClick, TouchClose );
        euiButton.SetSE(_Story_Btn , "CLOSE_MENU");
        m_closeButton = _Story_Btn;
        // Starts hidden; during the message loop UpdateCloseButton shows it only while touches and
        // button callbacks are enabled.
        uiUtil.SetActive(m_closeButton, false);

        // オリジナルのストーリーを消す
        GameObject _Story_Label = euiLayoutBase.FindGameObject(_Story_Btn.transform, "Label_Story");
        if(_Story_Label != null)
            GameObject.Destroy(_Story_Label);

        // The original button keeps a widened 620 by 110 collider centred at x = -240, but its
        // button component is disabled, so it no longer raises touch events.
        BoxCollider _box = _Story_Btn_Obj.GetComponent<BoxCollider>();
        _box.center = new Vector3(-240.0f, 0.0f);
        _box.size = new Vector3(620.0f , 110.0f);
        _Story_Btn_Obj.GetComponent<EarthUIButton>().enabled = false;
        
        // =====================================================
        // 各シーン系
        // 戻るボタン削除
        GameObject _Back_Btn = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Button_Back");
        // Each lookup below is null-checked, so a child missing from the prefab is skipped rather
        // than destroyed.
        if(_Back_Btn != null)
            GameObject.Destroy( _Back_Btn);

        // 更新ボタン削除
        GameObject _Update_Btn = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Btn_Update");
        if(_Update_Btn != null)
            GameObject.Destroy( _Update_Btn);

        // メッセージ全体削除
        GameObject _Notice_Allbg = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Head_Paper/campaign");
        if(_Notice_Allbg != null)
            GameObject.Destroy(_Notice_Allbg);

        // メッセージ日付削除
        GameObject _Notice_Date = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Head_Paper/Challenge_Info");
        if(_Notice_Date != null)
            GameObject.Destroy(_Notice_Date);

        GameObject _Peng = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Head_Paper/Place_Img");
        if(_Peng != null)
            GameObject.Destroy(_Peng);

        GameObject _SBlog = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Head_Paper/Icon_Img");
        if(_SBlog != null)
            GameObject.Destroy(_SBlog);

        GameObject _Txt_Label = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Head_Paper/Txt_Label");
        if(_Txt_Label != null)
            GameObject.Destroy(_Txt_Label);

        // OKボタン削除
        GameObject _Ok_Btn = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Btn_OK");
        if(_Ok_Btn != null)
            GameObject.Destroy(_Ok_Btn);
    }
    
	// スクロール表示用のパネルを作成し、ラベルをその下に入れる------------------------
	private void AddScrollView(){
		// Returns early if the panel already exists, so a repeated call does not create a second
		// panel.
		if( m_win.scrollPanel!=null ) return;
		// Created with a render queue one above this scene's own, so that it draws over the
		// window's background.
		m_win.scrollPanel = SingletonMonoBehaviour<nguiMng>.instance.CreatePanelObject("ScrollMsg", renderQueue + 1);
		uiUtil.SetParent( m_win.scrollPanel.transform, m_win.offset.transform.Find("Offset/Head_Paper") );
		m_win.scrollPanel.SetRect(-20.0f, 0.0f, 396.0f, 60.0f);
		m_win.scrollPanel.clipping = UIDrawCall.Clipping.SoftClip;
		m_win.scrollPanel.clipSoftness = new Vector2(8.0f, 5.0f);
		// The label is moved under the soft-clipped panel, so the text fades out at the panel
		// edges as it scrolls past them.
		uiUtil.SetParent( m_win.label.transform, m_win.scrollPanel.transform );
	}
    
    
	// 表示状態反映(未ロード状態ならロード以降の処理を登録する)----------------------
	protected override void SetVisible(bool visible){
		// Acts only when the value changes, so repeated calls with the same value do not restart
		// WaitVisible.
		if( m_visible != visible ){
			m_visible = visible;
			StartVisible();
		}
	}
	public override bool IsActive(){
		return uiUtil.IsActive(m_nguiWin);
	}

	private void StartVisible(){
		// Any pending WaitVisible is stopped first, so only the latest visibility request is
		// applied.
		StopVisible();
		if(m_WaitVisibleCor==null){
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
    private void StopVisible(){
		if(m_WaitVisibleCor!=null) {
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor=null;
		}
	}

	private IEnumerator m_WaitVisibleCor;
	/// <summary>
	/// Clears its own reference when it finishes, so that a later StartVisible can start a fresh
	/// one.
	/// </summary>
	private IEnumerator WaitVisible(){
		while(!isLoadStart) yield return new WaitForEndOfFrame();
		ChangeLoadPriority(10);
		while(!isInit) yield return new WaitForEndOfFrame();
		if( m_visible )	Open();
		else			Close();

		m_WaitVisibleCor = null;
	}

	private void Open(){
        // A scene shown without a notice number closes itself instead of showing an empty banner.
        if (msgNum == eMAINTENANCE.NONE)
        {
            EndScene();
            return;
        }

        SetDispPosition();
        StartMsg();
	}

    /// <summary>
    /// Starts at half the screen height and lowers the banner by 110 or 210 units scaled by
    /// screenScale. 210 is used in Party or Item mode unless the party top scene shows its status
    /// UI. For example, with screenHeight 1136 and screenScale 1 the y is 458 or 358. MsgCor calls
    /// this every frame, so the banner follows the status UI being toggled.
    /// </summary>
    private void SetDispPosition()
    {
        float height = uiUtil.screenHeight / 2.0f;

        if (SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Party
                ||SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Item)
        {
            euiPartyTop partyScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();
            if (partyScene != null)
            {
                if (partyScene.IsDispStatusUI())
                {
                    height -= 110.0f * euiLayoutBase.screenScale;
                }
                else
                {
                    height -= 210.0f * euiLayoutBase.screenScale;
                }
            }
            else
            {
                height -= 210.0f * euiLayoutBase.screenScale;
            }
        }
        else
        {
            height -= 110.0f * euiLayoutBase.screenScale;
        }

        transform.localPosition = new Vector3(0.0f, height);
    }

    private void Close()
    {
        EndScene();
    }

    /// <summary>
    /// Close itself is not called here; it runs from OnEndWinAnim once the "close" animation ends.
    /// </summary>
    private void TouchClose(GameObject obj)
    {
        // 表示したお知らせ番号をぬるぬるに通知
        SingletonMonoBehaviour<Scene>.instance.dispMaintenance = eMAINTENANCE.NONE;
        SingletonMonoBehaviour<Scene>.instance.firstMaintenance = false;    // 一度でも表示したら、アプリ終了までは常に初回状態を終了しておく

        uiUtil.PlayAnim(m_win.offset.transform, "close");
    }
    private void OnEndWinAnim( GameObject obj , string tag )
    {
		// "open" needs no follow-up; the message timing is handled in MsgCor.
		if( tag == "open" )
		{
		}
		else if( tag == "close" ){
            Close();
		}
    }

    private IEnumerator m_msgCor;
    private string      m_msg;
    private string[]    m_msgList;

    private void StartMsg()
    {
        // Any running message coroutine is stopped first, so only one drives the label.
        StopMsg();
        if( m_msgCor==null )
        {
            m_msgCor = MsgCor();
            CoroutineMng.Start(m_msgCor);
		}
    }
    private void StopMsg()
    {
        if (m_msgCor != null)
        {
            CoroutineMng.Stop(m_msgCor);
            m_msgCor = null;
        }
    }
    private IEnumerator MsgCor()
    {
        // The notification sound plays before any wait for fades, so it can sound while the banner
        // is still hidden.
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("SYSTEM_NOTIFICATION", -1f, -1f);

        // In Party or Item mode the wait applies only during a black fade or before the party top
        // scene exists; in other modes any fade makes the coroutine wait.
        if (SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Party
                || SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Item)
        {
            if (SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack()
                || SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>() == null) // パーティー画面前の黒フェード中なら処理待ち
            {
                // フェード中なら処理待ち
                while (SingletonMonoBehaviour<nguiMng>.instance.IsFade())
                {
                    // フェード中なら処理中断
                    yield return null;
                }
            }

        }
        else
        {
            if (SingletonMonoBehaviour<nguiMng>.instance.IsFade())
            {
                // フェード中なら処理待ち

                while (SingletonMonoBehaviour<nguiMng>.instance.IsFade())
                {
                    // フェード中なら処理中断
                    yield return null;
                }
            }
        }

        GetMsg();
        if (msgDispMode == DispMode.fade)
            SetFade();
        else
            SetScroll();

        // After the open animation it pauses 1.4 s in fade mode or 1.8 s in scroll mode before the
        // text starts to move.
        uiUtil.PlayAnim(m_win.offset.transform, "open");

        if (msgDispMode == DispMode.fade)
            yield return new WaitForSeconds(1.4f);
        else
            yield return new WaitForSeconds(1.8f);


        // スクロール終わるまでと、タッチされるまで待つ
        while (true)
        {
            // 例外処理とか
            if (SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Party
                    || SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Item)
            {
                // While a black fade runs or the party top scene is absent, the window is hidden.
                // If dispMaintenance became NONE during the wait, the scene ends instead of
                // reappearing.
                if (SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack()
                    || SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>() == null) // パーティー画面前の黒フェード中なら処理待ち
                {
                    // 非表示する

                    uiUtil.SetActive(m_win.offset.transform, false);
                    UpdateCloseButton();


                    while (SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack()
                    || SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>() == null) // パーティー画面前の黒フェード中なら処理待ち
                    {
                        // フェード中なら処理中断
                        yield return null;

                    }
                    if (SingletonMonoBehaviour<Scene>.instance.dispMaintenance == eMAINTENANCE.NONE)
                    {
                        EndScene();
                        yield break;
                    }
                    uiUtil.SetActive(m_win.offset.transform, true);
                    UpdateCloseButton();
                }
            }
            else if (SingletonMonoBehaviour<euiSceneMng>.instance.mode == eUISceneMode.Base)
            {
                // In Base mode the banner also stays hidden while a gacha scene exists.
                if (SingletonMonoBehaviour<nguiMng>.instance.IsFade()
                    || SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacya>() != null) 
                {
                    // 非表示する
                    uiUtil.SetActive(m_win.offset.transform, false );
                    UpdateCloseButton();

                    while (SingletonMonoBehaviour<nguiMng>.instance.IsFade()
                    || SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacya>() != null)
                    {
                        // フェード中なら処理中断
                        yield return null;
                    }

                    if (SingletonMonoBehaviour<Scene>.instance.dispMaintenance == eMAINTENANCE.NONE)
                    {
                        EndScene();
                        yield break;
                    }
                    uiUtil.SetActive(m_win.offset.transform, true);
                    UpdateCloseButton();
                }
            }
            else
            {
                // In any other mode only an active fade hides the banner.
                if (SingletonMonoBehaviour<nguiMng>.instance.IsFade())
                {
                    // 非表示する
                    uiUtil.SetActive(m_win.offset.transform, false);
                    UpdateCloseButton();

                    while (SingletonMonoBehaviour<nguiMng>.instance.IsFade())
                    {
                        // フェード中なら処理中断
                        yield return null;
                    }

                    if (SingletonMonoBehaviour<Scene>.instance.dispMaintenance == eMAINTENANCE.NONE)
                    {
                        EndScene();
                        yield break;
                    }

                    uiUtil.SetActive(m_win.offset.transform, true);
                    UpdateCloseButton();
                }
            }

            // Each frame the close button state and the position are refreshed before the
            // animation advances by one step; the loop exits when the step reports completion.
            UpdateCloseButton();
            SetDispPosition();

            if (msgDispMode == DispMode.fade)
            {
                if (UpdateFade())
                    break;
            }
            else
            {
                if (UpdateScroll())
                    break;
            }
            yield return null;
        }

        // 表示したお知らせ番号をぬるぬるに通知
        SingletonMonoBehaviour<Scene>.instance.dispMaintenance = eMAINTENANCE.NONE;
        SingletonMonoBehaviour<Scene>.instance.firstMaintenance = false;    // 一度でも表示したら、アプリ終了までは常に初回状態を終了しておく

        // The close button is hidden before the 0.4 s pause, so it cannot be tapped while the
        // closing sound and animation play.
        DispOffCloseButton();
		yield return new WaitForSeconds(0.4f);

        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("CLOSE_MENU", -1f, -1f);
        uiUtil.PlayAnim(m_win.offset.transform, "close");
	}

    private void GetMsg()
    {
        m_msgList = null;
        m_msg = null;

        string _AllInfo = null;

        // TotalMinutes is negative once the end time has passed, so that case also picks the soon
        // message, unless this is the first display. Otherwise the begin and end times fill the
        // placeholders, with minutes padded so that 5 becomes "05".
        if ((SingletonMonoBehaviour<Scene>.instance.endMaintenance - EarthUtil.NowDateTime()).TotalMinutes < 2 // メンテ終了まで残り2分以内で
                && !SingletonMonoBehaviour<Scene>.instance.firstMaintenance)    // 初回表示でない場合
        {
            _AllInfo = SingletonMonoBehaviour<msgMng>.instance.GetMsg("APP_MAINTENANCE_INFO_SOON"); // メンテ開始に伴うエラーで終了する可能性を読者させる
        }
        else
        {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("hour1" , SingletonMonoBehaviour<Scene>.instance.beginMaintenance.Hour);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("minute1" , SingletonMonoBehaviour<Scene>.instance.beginMaintenance.Minute.ToString("00") , eMsgKind.NUMBER);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("hour2" , SingletonMonoBehaviour<Scene>.instance.endMaintenance.Hour);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("minute2" , SingletonMonoBehaviour<Scene>.instance.endMaintenance.Minute.ToString("00") , eMsgKind.NUMBER);
            _AllInfo = SingletonMonoBehaviour<msgMng>.instance.GetMsg("APP_INFO_MAINTENANCE");
        }

		// Fade mode reads one line at a time from m_msgList, while scroll mode uses m_msg as a
		// single joined line. For example, "A\r\nB" gives ["A", "B"] and "AB".
		m_msgList = _AllInfo.Replace("\r\n", "\n").Split('\n');
        m_msg = _AllInfo.Replace("\n",string.Empty).Replace("\r",string.Empty);
    }

    private void MoveMsg( float per )
    {
        // per 0 puts the label at x = 180 and per 1 at x = -220; y stays at 7.
        m_win.label.transform.localPosition = new Vector3(180.0f - ( 400.0f * per) , 7f);
    }

    private void SetScroll()
    {
        // The label is resized freely before the text is set, so its width afterwards is the width
        // of the whole sentence.
        m_win.label.overflowMethod = UILabel.Overflow.ResizeFreely;
        uiUtil.SetLabelText(m_win.label, m_msg);
        MoveMsg(0.0f);
        // 自由にリサイズさせて文章全体の幅を取得できるようにしている。
        scrollSize = m_win.scrollPanel.GetViewSize().x;
        textLength = (int)m_win.label.GetComponent<UIWidget>().width;
    }
    private bool UpdateScroll()
    {
        // Moves a fixed amount per frame, not per second, so the scroll speed depends on the frame
        // rate.
        m_win.label.transform.Translate(-0.2f / 30.0f, 0.0f, 0.0f);
        // The label is done once it has passed half a panel width beyond its own length. With a
        // width of 800 and a view of 396, that happens when x drops below -998.
        if (m_win.label.transform.localPosition.x < -( textLength + (scrollSize / 2.0f) ) )
        {
            MoveMsg(0.0f);
            return true;
        }
        // The notice counts as shown once the tail of the text comes into view, at x < -602 in the
        // same example; the flags are cleared only once.
        if (m_win.label.transform.localPosition.x < -( textLength - (scrollSize / 2.0f))  )
        {
            if( SingletonMonoBehaviour<Scene>.instance.dispMaintenance != eMAINTENANCE.NONE){
                SingletonMonoBehaviour<Scene>.instance.dispMaintenance = eMAINTENANCE.NONE;
                SingletonMonoBehaviour<Scene>.instance.firstMaintenance = false;
            }
        }
        return false;
    }

    private void SetFade()
    {
		// Shrinks each line to fit a fixed 372 by 32 area instead of scrolling it.
		m_win.label.overflowMethod =  UILabel.Overflow.ShrinkContent;
		m_win.label.SetDimensions(372 , 32);
		uiUtil.SetLabelText(m_win.label, m_msgList[0]);
        // x = 180 - 400 * 0.95 = -200. The counters are reset, so the first line starts at index
        // 0, invisible.
        MoveMsg(0.95f);
        textLength = 0;
        scrollSize = 0.0f;
        m_win.label.alpha = 0.0f;
    }
    /// <summary>
    /// Each line fades in at 5 alpha per second, about 0.2 s, is held for 2.7 s counted in
    /// scrollSize, then fades out before the next line is set. Returns true after the last line has
    /// faded out.
    /// </summary>
    private bool UpdateFade()
    {
        float sizeLimit = 2.7f;//2.7秒以上見せると、次の文章に行く
        float fadeSpeed = 5f;

        if (m_win.label.alpha < 1f && scrollSize == 0.0f) // フェードイン
        {
            m_win.label.alpha += fadeSpeed * Time.deltaTime;
        }

        if (m_win.label.alpha >= 1f && (scrollSize < sizeLimit)) // 表示してしばらく見せておく
        {
            scrollSize += Time.deltaTime;
            m_win.label.alpha = 1.0f;
            // The flags are cleared once the last line is being held; with three lines this
            // happens at index 2, since 3 - 1 <= 2.
            if(( m_msgList.Length-1 <= textLength )
                && SingletonMonoBehaviour<Scene>.instance.dispMaintenance != eMAINTENANCE.NONE){
                SingletonMonoBehaviour<Scene>.instance.dispMaintenance = eMAINTENANCE.NONE;
                SingletonMonoBehaviour<Scene>.instance.firstMaintenance = false;
            }
        }

        if (scrollSize >= sizeLimit )//次の文章に行く前にフェードアウトする
        {
            m_win.label.alpha -= fadeSpeed * Time.deltaTime;
        }

        if (scrollSize >= sizeLimit &&
            m_win.label.alpha <= 0f)
        {
            // After the increment, an index equal to the line count means every line has been
            // shown.
            textLength += 1;
            if (m_msgList.Length <= textLength)
            {
                return true;
            }
            uiUtil.SetLabelMsg(m_win.label, m_msgList[textLength]);
            scrollSize = 0.0f;
            m_win.label.alpha = 0.0f;
        }

        return false;
    }

    /// <summary>
    /// Called at least once every frame of the message loop, so the button follows changes in touch
    /// availability and in button callbacks.
    /// </summary>
    private void UpdateCloseButton()
    {
        uiUtil.SetActive(m_closeButton, 
            SingletonMonoBehaviour<nguiMng>.instance.canTouch && 
            euiButtonMng.instance.callbackEnabled);

    }

    private void DispOffCloseButton()
    {
        uiUtil.SetActive(m_closeButton, false);
    }

}
