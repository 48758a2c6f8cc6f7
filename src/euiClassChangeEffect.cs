/*
 * Plays the class-change effect as a scene. SceneMain fades the screen and loads the talk window
 * (Normal mode only) plus the text and sparkle prefabs. It then instantiates them, plays the
 * jingle, and waits for the text animation and the jingle to end. In Normal mode it then opens the
 * talk window and waits for a tap and the close animation. Progress between the coroutine and the
 * UI is carried by bool flags that animation and touch callbacks set. FinalizeScene fades back in,
 * calls the caller's callback and unloads the three objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;

public class euiClassChangeEffect : euiScene
{
    public enum Mode { Normal, Tutorial }

    /// <summary>
    /// ClassChangeEffect fills this before StartScene, and Init, InitTalkUI and InitJobChangeTextUI
    /// write the instantiated root transforms back into it.
    /// </summary>
    public Earth.PartyUI.ClassChangeEffect.Property property = new Earth.PartyUI.ClassChangeEffect.Property();

    const string PATH_TalkUIButton = "Offset/Button";
    const string PATH_TalkUIText = "Offset/Info_Set/label_Message";
    const string PATH_JobChangeTextLabel = "Offset/Label";

    nguiObject talkUI;
    nguiObject jobChangeTextUI;
    nguiObject kirakiraUI;

    //----------------------
    private bool hasError;

    /// <summary>
    /// These flags are the handshake between DoPlayEffect's wait loops and the callbacks; each is
    /// reset to false just before the animation or tap that will set it.
    /// </summary>
    private bool isTalkUITap;
    private bool isTalkUICloseEnd;
    private bool touchEnable;
    private bool isTextEffectAnimEnd;

    /// <summary>
    /// ロードの優先度
    /// </summary>
    public override int loadPriority { get { return 10; } }

    protected override IEnumerator SceneMain()
    {
        SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1, 0.375f);

        yield return StartCoroutine(Load());

        // On a load error the scene ends before Init, so none of the UI is instantiated.
        if (hasError)
        {
            EndScene();
            yield break;
        }

        Init();

        m_visible = true;

        isInit = true;

        yield return StartCoroutine(DoPlayEffect());

        EndScene();
    }

    private IEnumerator DoPlayEffect()
    {
        SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("CLASS_CHANGE", false, false);
        yield return new WaitForSeconds(0.2f);

        isTextEffectAnimEnd = false;
        uiUtil.SetActive(property.textUIRootTrans, true);
        uiUtil.SetActive(property.kirakiraUIRootTrans, true);
        // Any animation event from the text root sets the flag, whatever its tag, so the first
        // event ends this wait.
        while (!isTextEffectAnimEnd) { yield return 0; }

		// The effect also waits until the jingle has finished playing before going on.
		while (SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true))
		{
			yield return 0;
		}

        // In Tutorial mode talkUI was never loaded, so the effect stops here without a talk
        // window.
        if (property.mode == Mode.Tutorial) { yield break; }

        isTalkUITap = false;
        uiUtil.PlayAnim(property.talkUIRootTrans, "open");
        // The tap flag is set by the talk button or, once the "open" event has enabled touch, by a
        // press anywhere through OnFallThroughPress.
        while (!isTalkUITap) { yield return 0; }

        isTalkUICloseEnd = false;
        uiUtil.PlayAnim(property.talkUIRootTrans, "close");
        while (!isTalkUICloseEnd) { yield return 0; }
    }

    IEnumerator Load()
    {
        hasError = false;

        // talkUI is only requested in Normal mode and otherwise stays null, which is why the
        // checks below test it for null first.
        if (property.mode == Mode.Normal) { talkUI = LoadObject("JobChange_Comment_UI"); }
        jobChangeTextUI = LoadObject("Job_Change_Text");
        kirakiraUI = LoadObject("ef_Job_Change");

        // Each object is awaited in turn, and errors are checked only after all three have
        // finished.
        if (talkUI != null && !talkUI.isLoaded)
            yield return WaitLoadObject(talkUI);
        if (!jobChangeTextUI.isLoaded)
            yield return WaitLoadObject(jobChangeTextUI);
        if (!kirakiraUI.isLoaded)
            yield return WaitLoadObject(kirakiraUI);

        if (talkUI != null && talkUI.isError)
        {
            hasError = true;
            yield break;
        }
        if (jobChangeTextUI.isError)
        {
            hasError = true;
            yield break;
        }
        if (kirakiraUI.isError)
        {
            hasError = true;
            yield break;
        }
    }

    #region 共通

    void Init()
    {
        m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

        InitTalkUI();
        InitJobChangeTextUI();

        Transform t1 = kirakiraUI.Instantiate(m_transform).transform;
        property.kirakiraUIRootTrans = t1;
        uiUtil.SetActive(t1, false);
        // The sparkle effect's render queue is set 100 above the scene's own renderQueue.
        EffectUtil.SetRenderQueue(t1, renderQueue + 100);
    }

    protected override void FinalizeScene()
    {
        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

        // The caller's callback runs here, after the fade-in is started and before the objects are
        // unloaded.
        if (property.OnEffectEnd != null) property.OnEffectEnd();

        UnloadObject(ref talkUI);
        UnloadObject(ref jobChangeTextUI);
        UnloadObject(ref kirakiraUI);
    }

	#endregion


    #region 会話

    void InitTalkUI()
    {
        // No talk window exists in Tutorial mode.
        if (talkUI == null) { return; }

        Transform t = talkUI.Instantiate(m_transform).transform;
        property.talkUIRootTrans = t;
        uiUtil.InitAnim(t, null, "idle_out", "open", "close", "idle");
        uiUtil.RegisterAnimCallBack(t, OnTalkUIAnimEvent);
        euiButton.AddTouchEventOnce(t, PATH_TalkUIButton, OnTapTalkUIButton);

        t.localPosition = new Vector2(0, -228f);


        // The member is looked up in party 1 by partyOrder, and its name and class are inserted as
        // message parameters before the label text is set; if no member is found, the label is
        // left as is.
        var partymember = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, property.partyOrder);
        if (partymember != null)
        {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", partymember.name, eMsgKind.Text);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("class", Class.GetNameMsgId(partymember.classid));

            uiUtil.SetLabelMsg(t, PATH_TalkUIText, "SYS_CLASSCHANGE_TALK");
        }
        // The button and text stay hidden until the "open" animation event turns them on.
        uiUtil.SetActive(t, PATH_TalkUIButton, false);
        uiUtil.SetActive(t, PATH_TalkUIText, false);
        uiUtil.SetActive(t, false);
    }

    private void OnTalkUIAnimEvent(GameObject sender, string tag)
    {
        if (tag == "open")
        {
            uiUtil.SetActive(property.talkUIRootTrans, PATH_TalkUIButton, true);
            uiUtil.SetActive(property.talkUIRootTrans, PATH_TalkUIText, true);
            // touchEnable lets one press anywhere count as the tap; OnFallThroughPress clears it
            // after the first press.
            touchEnable = true;
        }
        if (tag == "close")
        {
            isTalkUICloseEnd = true;
        }
    }

    void OnTapTalkUIButton(GameObject sender)
    {
        isTalkUITap = true;
    }

    public override void OnFallThroughPress(bool isDown)
    {
        if (isDown && touchEnable)
        {
            SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
			OnTapTalkUIButton(null);
            touchEnable = false;
        }
    }

    #endregion

    #region Text演出

    void InitJobChangeTextUI()
    {
        Transform t1 = jobChangeTextUI.Instantiate(m_transform).transform;
        property.textUIRootTrans = t1;
        uiUtil.SetActive(t1, false);
        uiUtil.RegisterAnimCallBack(t1, OnTextEffectAnimEnd);

        // The name and class parameters are inserted again right before this label is set, since
        // the text message uses the same keys as the talk message.
        var memberData = dbMember.instance.GetMember(1, property.partyOrder);
        if (memberData != null)
        {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", memberData.name, eMsgKind.Text);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("class", Class.GetNameMsgId(memberData.classid));

            uiUtil.SetLabelMsg(t1, PATH_JobChangeTextLabel, "SYS_CLASSCHANGE_TEXT");
        }
    }

    void OnTextEffectAnimEnd(GameObject sender, string tag)
    {
        isTextEffectAnimEnd = true;
    }

    #endregion
}
