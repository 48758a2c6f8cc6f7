/*
 * Plays the login-bonus presentation. SceneMain picks today's LoginEvent from apiInfoList, loads
 * the UI parts and creates two euiLoginRewardSheet scenes: a base sheet and an overlay drawn 100
 * render-queue steps above it. It then steps through the event's cards. Each card runs as one
 * display coroutine at a time, tracked in dispActionEnumerator. The sheet and banner appear, a
 * stamp is added, today's reward shows on the overlay and optionally the next reward follows. Taps
 * drive the steps through onTouchFreeSpace, and closing counts close animations in closeUICount
 * before acting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.Login;

public class euiLoginBonus : euiScene
{
    private const float talkWindowDispY = -0.45f;
    public Action OnCloseLoginBonus;

    /// <summary>
    /// Asset names loaded in SceneMain, each matching an nguiObject field below.
    /// </summary>
    readonly string LoginBannerUI = "Login_Banner_UI";
    readonly string LoginBgUI = "Login_Bg_UI";
    readonly string LoginButtonUI = "Login_Button_UI";
    readonly string LoginGetRewardUI = "Login_Font001_UI";
    readonly string LoginGetGetRewardUI = "Login_Font003_UI";
    readonly string LoginNextRewardUI = "Login_Font002_UI";
    readonly string LoginInformationUI = "Login_Txt_UI";

    readonly string LoginSkipButtonUI = "Login_Skip_UI";
    readonly string ShineEffectUI = "ef_ItemShine";

    /// <summary>
    /// Set by LoginBonus.Open before StartScene; SceneMain reads it to find today's event.
    /// </summary>
    [NonSerialized]
    public List<Earth.Login.ApiInfo> apiInfoList;

    private nguiObject loginBannerUI;
    private nguiObject loginBgUI;
    private nguiObject loginButtonUI;
    private nguiObject loginSkipButtonUI;
    private nguiObject loginGetRewardUI;
    private nguiObject loginGetGetRewardUI;
    private nguiObject loginNextRewardUI;
	private nguiObject loginInformationUI;
    private nguiObject shineEffectUI;

    private euiLoginRewardSheet rewardSheetUI;
    private euiLoginRewardSheet rewardSheetOverrayUI;

    private LoginEvent loginEvent;
    private LoginCard currentLoginCard;
    private LoginRewardSet nextRewardSet;

    /// <summary>
    /// Handler for a tap on free space. It stays null while a step is still animating, so taps do
    /// nothing then.
    /// </summary>
    private Action onTouchFreeSpace;
    private LoginBonusSettings sceneSettings;

    public override int loadPriority { get { return 10; } }

    /// <summary>
    /// 0 means use euiLayoutBase.screenScale. Any other value replaces it for this scene and is
    /// passed to both sheets.
    /// </summary>
    [NonSerialized]
    public float overrideScreenScale = 0;

    /// <summary>
    /// Number of close animations still to report in SetupNextCard or SetupSceneClose.
    /// </summary>
    int closeUICount;

    /// <summary>
    /// The one display coroutine currently running, kept so it can be stopped before another
    /// starts.
    /// </summary>
    IEnumerator dispActionEnumerator;

    /// <summary>
    /// Sprite name currently loaded for the banner. It is used to skip reloading the same image and
    /// to unload it later.
    /// </summary>
    string currentBannerImage;

    /// <summary>
    /// Flips on every fall-through press; see OnFallThroughPress.
    /// </summary>
    bool isPressed;

    protected override IEnumerator SceneMain()
    {

        // No event, or an event with nothing in it, ends the scene before anything is loaded or
        // faded.
        SingletonMonoBehaviour<dbLoginRewardSet>.instance.TryGetTodayLoginEvent(apiInfoList, out loginEvent);

        if (loginEvent == null)
        {
            EndScene();
            yield break;
        }

        if (loginEvent.IsNothing())
        {
            EndScene();
            yield break;
        }

        sceneSettings = LoginBonusSettings.Load();


		float scale = euiLayoutBase.screenScale;
        if (overrideScreenScale != 0) scale = overrideScreenScale;
		m_transform.localScale = Vector3.one * scale;

        FadeOut();

        // The base sheet shares this scene's render queue, while the overlay sits 100 above so
        // today's reward draws over it. Both get the same clip and an offset of 45 times scale,
        // e.g. (0, 90, 0) at scale 2.
        rewardSheetUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiLoginRewardSheet>(renderQueue);
        rewardSheetUI.clipRange = new Vector4(0, 0, 420, 380);
        rewardSheetUI.positionOffset = new Vector3(0, 45, 0) * scale;
        rewardSheetUI.overrideScreenScale = overrideScreenScale;
        rewardSheetUI.StartScene();

        rewardSheetOverrayUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiLoginRewardSheet>(renderQueue + 100);
        rewardSheetOverrayUI.clipRange = new Vector4(0, 0, 420, 380);
        rewardSheetOverrayUI.positionOffset = new Vector3(0, 45, 0) * scale;
        rewardSheetOverrayUI.overrideScreenScale = overrideScreenScale;
        rewardSheetOverrayUI.StartScene();

        var overayUITrans = rewardSheetOverrayUI.transform;


        // Three parallel lists, where entry i of each gives one part, its local position and its
        // parent, consumed together by the instantiate loop. Banner and background hang off this
        // scene; the rest go under the overlay sheet.
        List<nguiObject> loadObjList = new List<nguiObject>();
        List<Vector3> objPosList = new List<Vector3>();
        List<Transform> rootTransList = new List<Transform>();

		loginBannerUI = LoadObject(LoginBannerUI);
		loadObjList.Add(loginBannerUI);
		objPosList.Add(new Vector3(0, 312));
		rootTransList.Add(m_transform);

        loginBgUI = LoadObject(LoginBgUI);
        loadObjList.Add(loginBgUI);
        objPosList.Add(new Vector3(0, 0));
        rootTransList.Add(m_transform);

        loginButtonUI = LoadObject(LoginButtonUI);
        loadObjList.Add(loginButtonUI);
        objPosList.Add(new Vector3(0, -172));
        rootTransList.Add(overayUITrans);

        loginGetGetRewardUI = LoadObject(LoginGetGetRewardUI);
        loadObjList.Add(loginGetGetRewardUI);
        objPosList.Add(new Vector3(-128, 156));
        rootTransList.Add(overayUITrans);    
        
        loginGetRewardUI = LoadObject(LoginGetRewardUI);
		loadObjList.Add(loginGetRewardUI);
		objPosList.Add(new Vector3(120, 156));
        rootTransList.Add(overayUITrans);		

        loginNextRewardUI = LoadObject(LoginNextRewardUI);
        loadObjList.Add(loginNextRewardUI);
        objPosList.Add(new Vector3(0, 156));
        rootTransList.Add(overayUITrans);

		loginInformationUI = LoadObject(LoginInformationUI);
        loadObjList.Add(loginInformationUI);
        objPosList.Add(new Vector3(0, -220));
        rootTransList.Add(overayUITrans);


		loginSkipButtonUI = LoadObject(LoginSkipButtonUI);
        loadObjList.Add(loginSkipButtonUI);
        objPosList.Add(new Vector3(252, -308));
        rootTransList.Add(overayUITrans);

        shineEffectUI = LoadObject(ShineEffectUI);
        loadObjList.Add(shineEffectUI);
        objPosList.Add(Vector3.zero);
        rootTransList.Add(overayUITrans);


        // Wait LoadData
        foreach (var loadObj in loadObjList)
        {
            // Only parts not yet loaded are waited on.
            if (!loadObj.isLoaded)
            {
                yield return WaitLoadObject(loadObj);
            }
        }

        while (!rewardSheetUI.isInit)
        {
            yield return 0;
        }
        while (!rewardSheetOverrayUI.isInit)
        {
            yield return 0;
        }

        // Load errors are checked only after every load and both sheets have finished; any failed
        // part ends the scene.
        foreach (var loadObj in loadObjList)
        {
            if (loadObj.isError)
            {
                EndScene();
                yield break;
            }
        }



        // Both sheets must still be registered with nguiMng; fewer than two ends the scene.
        if (SingletonMonoBehaviour<nguiMng>.instance.GetScenes<euiLoginRewardSheet>().Length < 2)
        {
            EndScene();
            yield break;
        }

        while (!rewardSheetUI.IsInitialized())
        {
            yield return 0;
        }
        while (!rewardSheetOverrayUI.IsInitialized())
        {
            yield return 0;
        }



        // Each part is instantiated hidden; the disp helpers reveal it later.
        for (int i = 0; i < loadObjList.Count; ++i)
        {
            var loadObj = loadObjList[i];
            var parent = rootTransList[i];
            var objPos = objPosList[i];
            var instance = loadObj.Instantiate(parent);
            instance.transform.transform.localPosition = objPos;
            uiUtil.SetActive(instance, false);
        }

        euiButton.AddTouchEvent(loginSkipButtonUI.transform, "Offset/Btn_Skip", OnTouchSkip);
        uiUtil.SetLabelMsg(loginButtonUI.transform, "Offset/Label", "SYS_LOGIN_TAP_NEXT");

		// The shine effect uses the overlay's render queue so it draws with today's reward.
		int effectRQ = rewardSheetOverrayUI.renderQueue;
		EffectUtil.SetRenderQueue(shineEffectUI.transform, effectRQ);

        m_visible = true;
        isInit = true;

        // The first card starts the display. If the event yields no card, the scene stays
        // initialized but shows nothing.
        if (loginEvent.GetNext(out currentLoginCard))
        {
            StartLoginBonusDisp();
        }
    }

    protected override void FinalizeScene()
    {
        // Stopped first so no display step runs against the parts released below.
        StopDispAction();

        // Fires once and is cleared; this is how LoginBonus learns the scene closed.
        if (OnCloseLoginBonus != null)
        {
            OnCloseLoginBonus();
            OnCloseLoginBonus = null;
        }

        FadeIn();

        // Also undoes the overlay fade in case a reward was showing.
        RewardShowFadeIn();

        UnloadBannerImage();

        sceneSettings = null;

        UnloadObject(ref loginBannerUI);
        UnloadObject(ref loginBgUI);
        UnloadObject(ref loginButtonUI);
        UnloadObject(ref loginGetRewardUI);
        UnloadObject(ref loginNextRewardUI);
        UnloadObject(ref loginGetGetRewardUI);
        UnloadObject(ref loginInformationUI);
        UnloadObject(ref loginSkipButtonUI);
        UnloadObject(ref shineEffectUI);


        if (rewardSheetUI != null)
        {
            rewardSheetUI.EndScene();
            rewardSheetUI = null;
        }

        if (rewardSheetOverrayUI != null)
        {
            rewardSheetOverrayUI.EndScene();
            rewardSheetOverrayUI = null;
        }
    }

    /// <summary>
    /// Repeated calls with the same value return early, so hiding starts the close sequence only
    /// once.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible) return;

        m_visible = visible;

        if (!visible) SetupSceneClose();
    }

    /// <summary>
    /// Closes the current card's parts, and OnCloseUIEndAnimSetupNextCardAction starts the next
    /// card once every counted animation reports. Registration comes before the plays because
    /// registerCloseAnimCallback skips parts whose last animation is already close. Its conditions
    /// match playCloseAnim's, so each counted part is one whose close animation is then played.
    /// </summary>
    private void SetupNextCard()
    {
        closeUICount = 0;

        if (registerCloseAnimCallback(loginBannerUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginBgUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginButtonUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginGetRewardUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginNextRewardUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginGetGetRewardUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginInformationUI, OnCloseUIEndAnimSetupNextCardAction))
        {
            closeUICount++;
        }

        playCloseAnim(loginBannerUI);
        playCloseAnim(loginBgUI);
        playCloseAnim(loginButtonUI);
        playCloseAnim(loginGetRewardUI);
        playCloseAnim(loginNextRewardUI);
        playCloseAnim(loginGetGetRewardUI);
        playCloseAnim(loginInformationUI);

        // The skip button and shine effect are hidden directly rather than through a close
        // animation.
        uiUtil.SetActive(loginSkipButtonUI, false);

        dispOffShineEffect();

        rewardSheetUI.dispExtention = euiLoginRewardSheet.DispExtention.None;
        rewardSheetUI.DispOff();

        rewardSheetOverrayUI.dispExtention = euiLoginRewardSheet.DispExtention.None;
        rewardSheetOverrayUI.DispOff();

        // Undoes the overlay fade started in DoDispGetReward.
        RewardShowFadeIn();

        CloseTalkWindow();
    }

    /// <summary>
    /// Each finished close lowers the count. At zero every callback is removed and the next card's
    /// display starts. Example: banner, background and button closing gives 3, and the third
    /// callback starts it.
    /// </summary>
    private void OnCloseUIEndAnimSetupNextCardAction()
    {
        --closeUICount;

        if (closeUICount <= 0)
        {
            // unregisterAll Callback
            unregisterAnimCallback(loginBannerUI);
            unregisterAnimCallback(loginBgUI);
            unregisterAnimCallback(loginButtonUI);
            unregisterAnimCallback(loginGetRewardUI);
            unregisterAnimCallback(loginNextRewardUI);
            unregisterAnimCallback(loginGetGetRewardUI);
            unregisterAnimCallback(loginInformationUI);
            onTouchFreeSpace = null;

            StartLoginBonusDisp();
        }
    }

    /// <summary>
    /// Same close pattern as SetupNextCard, but it ends the scene when done. Colliders go off first
    /// so no tap starts a step during the close.
    /// </summary>
    private void SetupSceneClose()
    {
        uiUtil.SetColliderEnabled(m_transform, false);

        closeUICount = 0;

        if (registerCloseAnimCallback(loginBannerUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginBgUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginButtonUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginGetRewardUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginNextRewardUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginGetGetRewardUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        if (registerCloseAnimCallback(loginInformationUI, OnCloseSceneUIAnimEndAction))
        {
            closeUICount++;
        }

        playCloseAnim(loginBannerUI);
        playCloseAnim(loginBgUI);
        playCloseAnim(loginButtonUI);
        playCloseAnim(loginGetRewardUI);
        playCloseAnim(loginNextRewardUI);
        playCloseAnim(loginGetGetRewardUI);
        playCloseAnim(loginInformationUI);

        uiUtil.SetActive(loginSkipButtonUI, false);

        rewardSheetUI.dispExtention = euiLoginRewardSheet.DispExtention.None;
        rewardSheetUI.DispOff();

        rewardSheetOverrayUI.dispExtention = euiLoginRewardSheet.DispExtention.None;
        rewardSheetOverrayUI.DispOff();

        dispOffShineEffect();

        CloseTalkWindow();
    }

    private void OnCloseSceneUIAnimEndAction()
    {
        --closeUICount;

        if (closeUICount <= 0)
        {
            EndScene();
        }
    }

    /// <summary>
    /// A null action is ignored. Otherwise the previous display coroutine is stopped so only one
    /// runs at a time.
    /// </summary>
    private void StartDispAction(IEnumerator action)
    {
        if (action == null) return;
        StopDispAction();

        dispActionEnumerator = action;
        StartCoroutine(dispActionEnumerator);
    }

    private void StopDispAction()
    {
        if (dispActionEnumerator != null)
        {
            StopCoroutine(dispActionEnumerator);
            dispActionEnumerator = null;
        }
    }

    private void StartLoginBonusDisp()
    {
        StartDispAction(DoDispLoginRewardSheet());
    }

    /// <summary>
    /// First step of a card: the base sheet gets the sheet's featured product, and the banner loads
    /// and opens. Then the background and skip button appear, the sheet is shown, and a stamp is
    /// added. Waits use LoginBonusSettings timings.
    /// </summary>
    IEnumerator DoDispLoginRewardSheet()
    {
        var sheet = currentLoginCard.sheet;

        rewardSheetUI.Setup(sheet.createFeaturedProduct());

        yield return dispBanner(sheet);

        dispBg();
        dispSkipButton();

        yield return new WaitForSeconds(sceneSettings.GeneralShortWaitSeconds);
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("LOGIN_BONUS_NARABI");

        rewardSheetUI.dispExtention = euiLoginRewardSheet.DispExtention.None;
        rewardSheetUI.Disp();
        while (rewardSheetUI.IsBusy())
        {
            yield return 0;
        }

        yield return new WaitForSeconds(sceneSettings.CardShowSeconds);
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("LOGIN_BONUS_STAMP");

        // AddStamp returns a day number; 0 or less ends the scene without showing a reward.
        int day = rewardSheetUI.AddStamp();

        yield return new WaitForSeconds(sceneSettings.StampShowSeconds);

        if (day > 0)
        {
            // This replaces the current coroutine as the tracked display action, so skip stops the
            // reward step instead.
            StartDispAction(DoDispGetReward());
        }
        else
        {
            EndScene();
        }
    }

    /// <summary>
    /// Shows today's reward on the overlay after fading it, then the labels, shine effect,
    /// information and tap hint. Taps stay blocked until TalkAfterWaitSeconds have passed. After
    /// that a tap shows the next reward if nextSet exists, otherwise it finishes the card.
    /// </summary>
    IEnumerator DoDispGetReward()
    {
        var todayReward = currentLoginCard.todayReward;

        onTouchFreeSpace = null;

        rewardSheetOverrayUI.Setup(todayReward, false, false, true);
        RewardShowFadeOut();

        // Waits for nguiMng to report no fade playing before the labels appear.
        yield return WaitRewardShowFade();
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("LOGIN_BONUS_EFFECT");

        dispGetGetReward();

        yield return new WaitForSeconds(sceneSettings.GeneralShortWaitSeconds);
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("LOGIN_BONUS_EFFECT");

        dispGetReward();

        yield return new WaitForSeconds(sceneSettings.GeneralShortWaitSeconds);
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("LOGIN_BONUS_GET");

        dispShineEffect();

        rewardSheetOverrayUI.dispExtention = euiLoginRewardSheet.DispExtention.DelayDisp;
        rewardSheetOverrayUI.Disp();
        while (rewardSheetOverrayUI.IsBusy())
        {
            yield return 0;
        }

        dispInformation();
        dispTouchInfoLabel();

        OpenGetRewardTalkWindow(todayReward);

        yield return new WaitForSeconds(sceneSettings.TalkAfterWaitSeconds);

        if (todayReward.nextSet != null)
        {
            nextRewardSet = todayReward.nextSet;
            onTouchFreeSpace = OnTouchFreeSpaceIsShowNextReward;
        }
        else
        {
            onTouchFreeSpace = OnTouchFreeSpaceIsEnd;
        }

    }

    /// <summary>
    /// Clears today's reward parts, waits for the overlay sheet to close, then shows nextRewardSet
    /// on it. After the talk wait, the next tap finishes the card.
    /// </summary>
    IEnumerator DoDispNextReward()
    {
        var todayReward = currentLoginCard.todayReward;

        onTouchFreeSpace = null;

        dispOffShineEffect();
        dispOffTouchInfoLabel();

        CloseTalkWindow();
        // Without a next set the scene ends here, after the effect, tap hint and talk window are
        // cleared.
        if (nextRewardSet == null)
        {
            EndScene();
            yield break;
        }

        dispOffGetGetReward();
        dispOffGetReward();

		dispOffInformation();
        rewardSheetOverrayUI.dispExtention = euiLoginRewardSheet.DispExtention.None;
        rewardSheetOverrayUI.DispOff();

        while (rewardSheetOverrayUI.IsBusy())
        {
            yield return 0;
        }

        // Fixed one-second pause between the two rewards.
        yield return new WaitForSeconds(1.0f);

        rewardSheetOverrayUI.Setup(nextRewardSet, false, false, true);
        dispNextReward();


        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("LOGIN_BONUS_NEXT");

        rewardSheetOverrayUI.dispExtention = euiLoginRewardSheet.DispExtention.DelayDisp;
        rewardSheetOverrayUI.Disp();

        while (rewardSheetOverrayUI.IsBusy())
        {
            yield return 0;
        }

        dispTouchInfoLabel();

        OpenNextRewardTalkWindow(todayReward);

        yield return new WaitForSeconds(sceneSettings.TalkAfterWaitSeconds);

        onTouchFreeSpace = OnTouchFreeSpaceIsEnd;
    }

    #region DispEvent
    YieldInstruction dispBanner(LoginRewardSheet sheet)
    {
        return StartCoroutine(DoDispBanner(sheet.bannerImg));
    }

    void dispOffBanner()
    {
        playCloseAnim(loginBannerUI);
    }

    /// <summary>
    /// Loads a new banner sprite only when the name changed and is non-empty, unloading the old one
    /// first. A load error returns without playing the open animation. The same name simply reuses
    /// the loaded sprite.
    /// </summary>
    IEnumerator DoDispBanner(string imageName)
    {
        var bannerUITrans = loginBannerUI.transform;
        if (currentBannerImage != imageName && !string.IsNullOrEmpty(imageName))
        {
            // 差し替え
            UnloadBannerImage();
            LoadSprite(imageName, loadPriority);
            if (!IsLoadedSprite(imageName))
            {
                yield return WaitLoadSprite(imageName);
            }

            if (IsErrorSprite(imageName))
            {
                yield break;
            }

            currentBannerImage = imageName;
            SetSprite(bannerUITrans, "Offset/Bannet_Img", imageName);
            // The banner is always sized 512 by 128, whatever the sprite's own size.
            uiUtil.SetSpriteSize(bannerUITrans, "Offset/Bannet_Img", 512, 128);
        }

        playOpenAnim(loginBannerUI);
    }

    void UnloadBannerImage()
    {
        if (!string.IsNullOrEmpty(currentBannerImage))
        {
            UnloadSprite(currentBannerImage);
            currentBannerImage = null;
        }
    }


    void dispBg()
    {
        playOpenAnim(loginBgUI);
    }

    void dispOffBg()
    {
        playCloseAnim(loginBgUI);
    }

    void dispSkipButton()
    {
        uiUtil.SetActive(loginSkipButtonUI, true);
    }

    void dispOffSkipButton()
    {
        uiUtil.SetActive(loginSkipButtonUI, false);
    }

    void dispTouchInfoLabel()
    {
        playOpenAnim(loginButtonUI);
    }

    void dispOffTouchInfoLabel()
    {
        playCloseAnim(loginButtonUI);
    }

    void dispInformation()
    {
        playOpenAnim(loginInformationUI);
    }

    void dispOffInformation()
    {
        playCloseAnim(loginInformationUI);
    }

    void dispGetGetReward()
    {
        playOpenAnim(loginGetGetRewardUI);
    }

    void dispOffGetGetReward()
    {
        playCloseAnim(loginGetGetRewardUI);
    }

    void dispGetReward()
    {
        playOpenAnim(loginGetRewardUI);
    }

    void dispOffGetReward()
    {
        playCloseAnim(loginGetRewardUI);
    }

    void dispNextReward()
    {
        playOpenAnim(loginNextRewardUI);
    }

    void dispOffNextReward()
    {
        playCloseAnim(loginNextRewardUI);
    }

    void dispShineEffect()
    {
        uiUtil.SetActive(shineEffectUI, true);
    }

    void dispOffShineEffect()
    {
        uiUtil.SetActive(shineEffectUI, false);
    }

    /// <summary>
    /// Null counts as open, so callers skip it. idle_out counts as both open and closed, so neither
    /// helper animates a part in that state.
    /// </summary>
    bool lastAnimIsOpen(nguiObject obj)
    {
        if (obj == null) return true;

        var lastAnim = uiUtil.GetLastAnim(obj.transform);
        if (lastAnim == "idle_out") return true;
        if (lastAnim == "open") return true;

        return false;
    }

    bool lastAnimIsClose(nguiObject obj)
    {
        if (obj == null) return true;

        var lastAnim = uiUtil.GetLastAnim(obj.transform);
        if (lastAnim == "idle_out") return true;
        if (lastAnim == "close") return true;

        return false;
    }

    /// <summary>
    /// Null counts as inactive.
    /// </summary>
    bool isInActiveObject(nguiObject obj)
    {
        if (obj == null) return true;
        return !obj.gameObject.activeSelf;
    }

    void playOpenAnim(nguiObject obj)
    {
        if (lastAnimIsOpen(obj)) return;

        uiUtil.PlayAnim(obj.transform, "open");
    }

    /// <summary>
    /// A close animation is played only for active parts not already closed.
    /// </summary>
    void playCloseAnim(nguiObject obj)
    {
        if (lastAnimIsClose(obj)) return;
        if (isInActiveObject(obj)) return;

        uiUtil.PlayAnim(obj.transform, "close");
    }

    /// <summary>
    /// At each animation event, the handler first returns if lastAnimIsOpen holds. Otherwise an
    /// open tag runs the action, and the sender's animation is stopped.
    /// </summary>
    void registerOpenAnimCallback(nguiObject obj, Action action)
    {
        if (obj == null) return;

        uiUtil.RegisterAnimCallBack(obj.transform, (sender, tag) =>
        {
            if (lastAnimIsOpen(obj)) return;

            if (tag == "open") action();
            uiUtil.StopAnim(sender);
        });
    }

    /// <summary>
    /// Registers nothing and returns false for null, inactive or already closed parts; callers
    /// count the true results. Any event stops the animation, but only a close tag runs the action.
    /// </summary>
    bool registerCloseAnimCallback(nguiObject obj, Action action)
    {
        if (isInActiveObject(obj)) return false;
        if (lastAnimIsClose(obj)) return false;

        uiUtil.RegisterAnimCallBack(obj.transform, (sender, tag) =>
        {
            if (tag == "close") action();
            uiUtil.StopAnim(sender);
        });
        return true;
    }

    /// <summary>
    /// Clears the callback by registering null.
    /// </summary>
    void unregisterAnimCallback(nguiObject obj)
    {
        if (obj == null) return;

        uiUtil.RegisterAnimCallBack(obj.transform, null);
    }
    #endregion
    #region event
    /// <summary>
    /// The isDown argument is ignored and isPressed alternates, so the handler runs on every second
    /// call. Example: the first call sets isPressed true, and the second runs onTouchFreeSpace and
    /// resets it.
    /// </summary>
    public override void OnFallThroughPress(bool isDown)
    {
        if (isPressed)
        {
            if (onTouchFreeSpace != null) onTouchFreeSpace();
        }
        isPressed = !isPressed;
    }

    /// <summary>
    /// Cleared before starting so a second tap cannot start the next-reward step again.
    /// </summary>
    private void OnTouchFreeSpaceIsShowNextReward()
    {
        onTouchFreeSpace = null;

        StartDispAction(DoDispNextReward());
    }

    /// <summary>
    /// Moves to the next card if GetNext yields one, else DispOff starts closing the scene.
    /// </summary>
    private void OnTouchFreeSpaceIsEnd()
    {
        onTouchFreeSpace = null;

        if (loginEvent.GetNext(out currentLoginCard))
        {
            SetupNextCard();
        }
        else
        {
            DispOff();
        }
    }

    /// <summary>
    /// Skip stops the display step at any point, then moves on like the end tap.
    /// </summary>
    void OnTouchSkip(GameObject sender)
    {
        onTouchFreeSpace = null;

        StopDispAction();

        if (loginEvent.GetNext(out currentLoginCard))
        {
            SetupNextCard();
        }
        else
        {
            DispOff();
        }
    }
    #endregion

    #region SceneFade
    void FadeOut()
    {
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
    }

    void FadeIn()
    {
        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
    }

    /// <summary>
    /// Skipped while the overlay is already fading, so repeated calls do not restart it.
    /// </summary>
    void RewardShowFadeOut()
    {
        if (rewardSheetOverrayUI != null && !SingletonMonoBehaviour<nguiMng>.instance.IsFade(rewardSheetOverrayUI))
        {
            SingletonMonoBehaviour<nguiMng>.instance.FadeOut(rewardSheetOverrayUI, 1f, 0.375f);
        }
    }

    void RewardShowFadeIn()
    {
        if (rewardSheetOverrayUI != null)
        {
            SingletonMonoBehaviour<nguiMng>.instance.FadeIn(rewardSheetOverrayUI, 0.375f);
        }
    }

    YieldInstruction WaitRewardShowFade()
    {
        return StartCoroutine(DoWaitRewardShowFade());
    }

    /// <summary>
    /// Waits on nguiMng's general fade state, not just the overlay's.
    /// </summary>
    IEnumerator DoWaitRewardShowFade()
    {
        while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
        {
            yield return 0;
        }
    }

    #endregion


    #region number talkingwindow
    void OpenGetRewardTalkWindow(Earth.Login.LoginRewardSet set)
    {
    }

    void OpenNextRewardTalkWindow(Earth.Login.LoginRewardSet set)
    {
    }

    void CloseTalkWindow()
    {
    }
    #endregion


    /// <summary>
    /// Marked obsolete as an error, so any reference fails to compile.
    /// </summary>
    [Obsolete("This function use debug only. must not use release build !!", true)]
    private Earth.Login.LoginRewardSheet createStubData
    {
        get
        {
            return null;
        }
    }
}
