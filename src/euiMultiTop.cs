/*
 * Runs the multiplayer top menu scene. SceneMain loads "Multi_Top_UI" and waits for it. On a load
 * error it ends the scene; otherwise Init builds the UI, wires the create, search, stamp and
 * banner buttons, consumes owned stamp items, and then sets isInit. Showing the scene starts
 * DispWait, which fades and waits for isInit before playing "open"; hiding stops that coroutine
 * and plays "close". Create and search open euiMultiPlay in different modes, but only while
 * neither the artifact nor the option item category is full.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class euiMultiTop : euiScene
{
    #region member  
    /// <summary>
    /// Loaded UI resource; Load creates it only while null, and Unload destroys it.
    /// </summary>
    nguiObject m_TopUi;
    /// <summary>
    /// Root of the instantiated top UI, assigned in Init, so it stays null until loading has
    /// succeeded.
    /// </summary>
    Transform mTrans;
    /// <summary>
    /// Pending DispWait coroutine; non-null while waiting so SetVisible(true) never starts a second
    /// one, and cleared when it finishes or the scene is hidden.
    /// </summary>
    IEnumerator m_DispWaitCor = null;
    public Transform cachedTransform { get { return mTrans; } }
    #endregion
    #region menber function
    // 破棄処理  
    protected override void FinalizeScene()
    {
        Unload();
    }

    // 初期化処理　リソースロード    
    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
        // Cleared before loading so DispWait holds back the "open" animation until Init has run.
        isInit = false;
        Load();
        if (!m_TopUi.isLoaded)
        {
            yield return WaitLoadObject(m_TopUi);
        }
        // An error ends the scene before Init, so no buttons are wired and isInit is never set.
        if (m_TopUi.isError)
        {
            EndScene();
            yield break;
        }
        Init();
        isInit = true;
    }

    // 表示切り替え
    protected override void SetVisible(bool visible)
    {
        // Repeating the current value does nothing, so each fade and animation runs once per
        // actual change.
        if (m_visible == visible)
        {
            return;
        }
        m_visible = visible;
        if (visible)
        {
            ChangeLoadPriority(m_TopUi);
            if (m_DispWaitCor == null)
            {
                // Stored before starting so a hide arriving during the wait can stop it.
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            if (m_DispWaitCor != null)
            {
                // Stopping a pending DispWait keeps a late "open" from playing after the "close"
                // below.
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            DispOffWait();
        }
    }

    // 表示待ち
    IEnumerator DispWait()
    {
        // The fade starts at once; only the open animation waits for initialization.
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
        // 準備完了する
        while (!isInit)
        {
            yield return null;
        }

        uiUtil.PlayAnim(mTrans, "open");

        // Cleared so the next show can start a fresh coroutine.
        m_DispWaitCor = null;
    }

    // 表示OFF待ち
    void DispOffWait()
    {
        uiUtil.PlayAnim(mTrans, "close");
        // The root is deactivated in the same call that starts "close"; nothing here waits for the
        // animation.
        uiUtil.SetActive(mTrans, false);
        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
    }
    #endregion

    #region public function  
    public override bool IsActive()
    {
        // Reports the loaded UI object's state, not m_visible.
        return uiUtil.IsActive(m_TopUi);
    }
    public override void OnPressBackKey(bool isDown)
    {
        // Acts only on key release. Each early return leaves the key alone while a dialog cannot
        // be shown or one of the six listed scenes exists; only otherwise does the application
        // quit.
        if (isDown == false)
        {
            if (Earth.Dialog.CanDisp() == false)
            {
                return;
            }
            if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiPlay>() != null)
            {
                return;
            }
            if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiStampSetting>() != null)
            {
                return;
            }
            if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeDetail>() != null)
            {
                return;
            }
            if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUp>() != null)
            {
                return;
            }
            if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUpUnlock>() != null)
            {
                return;
            }
            if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShop>() != null)
            {
                return;
            }
            EarthUtil.QuitApplication();
        }
    }
    #endregion

    #region private function  
    // リソースロード  
    void Load()
    {
        // The null guard makes repeated Load calls reuse the existing object.
        if (m_TopUi == null)
        {
            m_TopUi = LoadObject("Multi_Top_UI");
        }
    }
    // リソース破棄  
    void Unload()
    {
        // Passed by ref so DestroyObject can clear the field.
        DestroyObject(ref m_TopUi);
    }
    // 初期化  
    void Init()
    {
        //本体オブジェクト
        m_TopUi.Instantiate(gameObject);
        // The local and mTrans share one transform, which cachedTransform exposes.
        Transform trans = mTrans = m_TopUi.transform;
        uiUtil.SetActive(trans, false);

        // A MULTI_TRIAL value of 1 (0 when missing) places the panel at y=24 and shows the banner;
        // any other value gives y=50 and hides it.
        if (SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("MULTI_TRIAL", 0) == 1)
        {
            trans.localPosition = new Vector3(0.0f, 24.0f);
        }
        else
        {
            trans.localPosition = new Vector3(0.0f, 50.0f);
        }

        // アニメーション登録  
        uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close", "idle" });
        
       // プレイを開始する
        euiButton.AddTouchEvent(trans, "Offset/Btn_Create", OnTouchCreate);
        // Create and search both open euiMultiPlay; they differ only in the DipsMode they set.
        euiButton.AddTouchEvent(trans, "Offset/Btn_Search", OnTouchSearch);
        // スタンプ
        euiButton.AddTouchEvent(trans, "Offset/Btn_Stamp", OnTouchStamp);

        //ばなー
        euiButton.AddTouchEvent(trans, "Offset/Banner", OnTouchBanner);

        // Removes the back button child from the instantiated UI.
        uiUtil.Destroy(trans.FindChild("Button_Back"));

        uiUtil.SetLabelMsg(trans, "Offset/Head_Offset/Head_Label", "SYS_MULTI_PLAY");
        uiUtil.SetLabelMsg(trans, "Button_Back/Back_Label", "SYS_BACK");

        uiUtil.SetActive(trans, "Offset/Banner", SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("MULTI_TRIAL", 0) == 1);

        //感情表現スタンプの登録
        RegisterStamp();
    }

    // プレイを開始するタッチイベント
    void OnTouchCreate(GameObject obj)
    {
        // If either category is full, a warning sound and the limit-over scene replace the play
        // screen.
        bool artifactFull = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.ARTIFACT);
        bool optionFull = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.OPTION);
        if (artifactFull || optionFull)
        {
            SingletonMonoBehaviour<SoundMng>.instance.PlaySE("OPEN_COMMON_WARNING", -1.0f, -1.0f);
            SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeonLimitOver>(-1);
        }
        else
        {
            // When AddMissingScene returns null, nothing opens.
            euiMultiPlay ins = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiPlay>(-1);
            if (ins != null)
            {
                // The mode is set before StartScene and Disp run.
                ins.DipsMode = euiMultiPlay.eDipsMode.Create;
                ins.StartScene();
                ins.Disp();
            }
        }
    }

    // プレイを検索するタッチイベント
    void OnTouchSearch(GameObject obj)
    {
        bool artifactFull = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.ARTIFACT);
        bool optionFull = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.OPTION);
        if (artifactFull || optionFull)
        {
            SingletonMonoBehaviour<SoundMng>.instance.PlaySE("OPEN_COMMON_WARNING", -1.0f, -1.0f);
            SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeonLimitOver>(-1);
        }
        else
        {
            euiMultiPlay ins = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiPlay>(-1);
            if (ins != null)
            {
                ins.DipsMode = euiMultiPlay.eDipsMode.Search;
                ins.StartScene();
                ins.Disp();
            }
        }
    }
    //スタンプのタッチイベント
    void OnTouchStamp(GameObject obj)
    {
        // Hides the home top UI before the stamp settings open; the callback passed to Open shows
        // it again.
        Earth.PartyUI.Home.DispOffTopUI(new Earth.PartyUI.Home.TopMenu[1]);
        euiMultiStampSetting ins = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiStampSetting>(-1);
        if (ins != null)
        {
            ins.m_parent = this;    //スタンプの上から起動するように親
            ins.StartScene();
            ins.Open(delegate()
            {
                Earth.PartyUI.Home.DispTopUI(new Earth.PartyUI.Home.TopMenu[1]);
            });
        }
    }

    // 戻るボタンをタッチイベント
    void OnTouchBack(GameObject obj)
    {
        EndScene();
        Earth.Multi.Scene.End();
        SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Party;
    }

    //スタンプを初回登録しておく
    void RegisterStamp()
    {
        // For every stamp in the master, each owned copy is registered with the session and the
        // master, and one item is removed. For example, a count of 3 gives three register calls
        // and three AddItem(-1) calls.
        Dictionary<string, entityEmotionalStampMast> map = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Get();
        var itr = map.Values.GetEnumerator();
        while (itr.MoveNext())
        {
            // Read once before the loop, so the removals inside do not change the loop count.
            int have = SingletonMonoBehaviour<dbUser>.instance.CountItem(itr.Current.id);
            for (int i = 0; i < have; ++i)
            {
                SingletonMonoBehaviour<SessionMng>.instance.EmotionalStampRegister(null, itr.Current.id);
                SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Register(itr.Current.id);
                SingletonMonoBehaviour<dbUser>.instance.AddItem(itr.Current.id, -1, 0);
            }
        }
    }

    //バナーのタッチイベント
    void OnTouchBanner(GameObject obj)
    {
        // The MULTI_TRIAL value, read as a string, is used as the notice ID; int.Parse throws if
        // it is not a whole number.
        int noticeID = int.Parse(SingletonMonoBehaviour<dbVariableMast>.instance.GetString("MULTI_TRIAL"));
        // The close callback is empty.
        Earth.NoticeUI.NoticeDetail.Disp(noticeID, euiNoticeDetail.eDispMode.GACYA, delegate ()
        {
        });
    }
    #endregion
}
