/*
 * Shows a party member's status screen with tabbed views for status, equipment, weapon skill and,
 * when enabled, job skill. Load requests the prefabs, Init instantiates them once isLoaded is
 * true, and SetVisible runs DoDisp or DoDispOff on a coroutine runner that waits for Init to have
 * created statusInfoView. The tap handlers record which screen to go to next in closeActionInt,
 * then close. DoDispOff passes that value to OnCloseUI. Show and Hide temporarily hide the panel
 * while it stays logically visible.
 */
using UnityEngine;
using System.Collections;

using Earth;
using Earth.Util.Extentions;
using Earth.PartyUI;
using Earth.PartyUI.Extentions;
using Earth.BattleUI;
using EquipMainUIView = Earth.PartyUI.EquipMainUIView;
using ClassChangeView = Earth.PartyUI.ClassChangeView;

public class euiPartyTopStatus : euiLayout
{
    /// <summary>
    /// Receives one of the CloseAction constants telling the listener which screen was requested.
    /// </summary>
    public delegate void OnCloseUIAction(int goEquipChange);

	/// <summary>
	/// The declaration order matters because UpdateViewVisible loops from StatusInfo to ClassInfo
	/// against a button-name array in the same order. Hide is 0, so it is the default for
	/// currentView.
	/// </summary>
	private enum CurrentView
	{
		Hide,
		StatusInfo,
		EquipInfo,
		SkillInfo,
		ClassInfo
	}

	/// <summary>
	/// Init hides the button mapped to each listed value, letting callers remove buttons from the
	/// panel.
	/// </summary>
	public enum HideButton
	{
		Close,
		EquipWeapon,
		EquipProtector,
		ChangeClass
	}

    /// <summary>
    /// Values stored in closeActionInt and passed to OnCloseUI. The static CloseActionIs helpers
    /// compare against them.
    /// </summary>
    public const int CloseActionNone = 0;
    public const int CloseActionGoChangeEquip = 1;
    public const int CloseActionGoChangeDressUp = 2;
    public const int CloseActionGoChangeClassChange = 3;

    public OnCloseUIAction OnCloseUI;

    private nguiObject statusInfoUI;
    private nguiObject equipInfoUI;
    private nguiObject skillInfoUI;
    private nguiObject classInfoUI;
    private nguiObject buttonUI;
    private nguiObject skillDetailUI;

	/// <summary>
	/// Passed as the first argument to dbMember.GetMember when the view info is updated.
	/// </summary>
	public int partyNum = 1;

	/// <summary>
	/// Built with no executer, so its coroutines run on the CoroutineMng singleton. Unload sets
	/// this field to null, and the extension methods tolerate that.
	/// </summary>
	private Earth.Util.CoroutineRunner coroutineRunner = new Earth.Util.CoroutineRunner();

	// Status
	private EquipMainUIView.ParameterInfo statusInfoView;
	// Equip
	private EquipMainUIView.EquipListDetailInfo equipInfoView;
	// Skill
	private EquipMainUIView.EquipWeaponSkillInfo skillInfoView;
    //ジョブスキルのを取れるようにしとく
	private ClassChangeView.ClassSkillInfo classInfoView;

    private Transform tabUIRootTrans;

    private CurrentView currentView;
    /// <summary>
    /// Defaults to 0 (CloseActionNone) and is set by a tap handler just before DispOff.
    /// </summary>
    int closeActionInt;

    /// <summary>
    /// True only from DoDisp until the next UpdateViewVisible finishes. It makes the status view
    /// play its open animation on the first refresh after opening.
    /// </summary>
    bool isVisibleChangeTiming = false;

    /// <summary>
    /// Tracks Show and Hide separately from m_visible, so a hidden panel can be restored without
    /// reopening.
    /// </summary>
    bool isShow = false;

    public HideButton[] hideButtons = new HideButton[0];

    /// <summary>
    /// Runner id of a DoUpdateViewInfo that has not finished yet, or -1 when none is pending.
    /// </summary>
    private int updateViewInfoIndex = -1;

    public void UpdateViewInfo(int order)
    {
        // Stops a still-waiting earlier update first, so only the latest order is applied. For
        // example, two quick calls for orders 2 then 3 leave only order 3.
        coroutineRunner.DoRequestStop(updateViewInfoIndex);
        coroutineRunner.DoExec(this.DoUpdateViewInfo(order), out updateViewInfoIndex);
    }

    IEnumerator DoUpdateViewInfo(int order)
    {
        // statusInfoView is created in Init, so this waits for Init before touching any view.
        while (statusInfoView == null)
        {
            yield return null;
        }

        entityMember member = dbMember.instance.GetMember(this.partyNum, order);
        statusInfoView.member = member;
        equipInfoView.member = member;

        if (classInfoView != null)
        {
            classInfoView.SetupMemberInfo(member);
        }

        infoEquipmentUnique info = null;
        string userId = null;
        if (member != null)
        {
            userId = member.userid;
            // Experience is shown only when the member belongs to the current user.
            statusInfoView.ShowExp = (userId == dbUser.instance.GetUserCode());

            var uniqueId = member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.EQUIP_WEAPON);
            // Weapon info is looked up only for a real weapon. Otherwise the skill view receives
            // null info.
            if (!Equip.IsNone(eEQUIPMENT_PART.WEAPON, uniqueId))
            {
                info = dbUser.instance.GetEquipmentWeapon(member.userid, uniqueId);
            }
        }
        skillInfoView.SetInfo(info, userId);

        // Cleared so a later UpdateViewInfo does not stop a runner entry that has already
        // finished.
        this.updateViewInfoIndex = -1;
        yield break;
    }

    // 読み込み
    public void Load()
	{
        if (statusInfoUI == null)
        {
            // Each of these three is requested only once, guarded by its null check.
            statusInfoUI = this.LoadObject("Home_Status_Info_c");
        }

        if (equipInfoUI == null)
        {
            equipInfoUI = this.LoadObject("Home_Status_Info_b");
        }
        if (skillInfoUI == null)
        {
            skillInfoUI = this.LoadObject("Home_Status_Info_d2");
        }

        // With the append system active, the four-tab button UI and the job skill prefabs are
        // used. Otherwise the three-tab UI is loaded and the class views stay null.
        bool isAppendActive = Home.IsAppendSystemActivated;

        if (buttonUI == null)
        {
            buttonUI = this.LoadObject(isAppendActive ? "Home_Status_Tab_UI4" : "Home_Status_Tab_UI3");
        }

        if (isAppendActive)
        {
            classInfoUI = this.LoadObject("Home_Status_Info_e");
            skillDetailUI = this.LoadObject("Job_Skill_Detail_Btn");
        }
    }

    // 初期化
    public void Init()
    {
		// ステータス
		if ((statusInfoUI != null) && (statusInfoUI.gameObject == null))
		{
			// A view is built only when its prefab was loaded and not yet instantiated. Each
			// starts inactive until UpdateViewVisible activates it.
			Transform trans = statusInfoUI.Instantiate(this.m_transform).transform;
			this.statusInfoView = new EquipMainUIView.ParameterInfo(this, trans);
			this.statusInfoView.active = false;
		}

		// 装備
		if ((equipInfoUI != null) && (equipInfoUI.gameObject == null))
		{
			Transform trans = equipInfoUI.Instantiate(this.m_transform).transform;
			this.equipInfoView = new EquipMainUIView.EquipListDetailInfo(this, trans);
			this.equipInfoView.active = false;
		}

		// スキル
		if ((skillInfoUI != null) && (skillInfoUI.gameObject == null))
		{
            Transform trans = skillInfoUI.Instantiate(this.m_transform).transform;
			this.skillInfoView = new EquipMainUIView.EquipWeaponSkillInfo(this, trans, true);
			this.skillInfoView.active = false;
		}
        // ジョブスキル
		if ((classInfoUI != null) && (classInfoUI.gameObject == null))
		{
            Transform trans = classInfoUI.Instantiate(this.m_transform).transform;
			// The job skill view also needs the skill detail button, which Load requests together
			// with classInfoUI.
			GameObject skillDetail = this.skillDetailUI.Instantiate(this.m_transform);
			this.classInfoView = new ClassChangeView.ClassSkillInfo(this, trans, 7, skillDetail);
		}

		// タブボタン
		{
			// ボタン
			Transform trans = buttonUI.Instantiate(this.m_transform).transform;

            // Tab buttons live under Offset/Tab_Set. UpdateViewVisible later plays animations and
            // toggles touch on this transform.
            tabUIRootTrans = trans.FindChild("Offset/Tab_Set");
            euiButton.AddTouchEvent(tabUIRootTrans, "Btn_Status", OnTapStatusInfoButton);
            euiButton.AddTouchEvent(tabUIRootTrans, "Btn_Equip", OnTapEquipInfoButton);
            euiButton.AddTouchEvent(tabUIRootTrans, "Btn_Skill", OnTapSkillInfoButton);
            euiButton.AddTouchEvent(tabUIRootTrans, "Btn_Job", OnTapClassInfoButton);

			// アイテムを変える(Top画面)
            euiButton.AddTouchEvent(trans, "Offset/Button_Info1", this.OnTapDressUpChangeButton);

			// 装備を変える(Top画面)
            euiButton.AddTouchEvent(trans, "Offset/Button_Info2", this.OnTapEquipChangeButton);

			// ジョブを変える(Top画面)
            euiButton.AddTouchEvent(trans, "Offset/Button_Info3", this.OnTapClassChangeButton);

			// 閉じる
            euiButton.AddTouchEvent(trans, "Offset/Close_Button", OnTapClose);

            // The dressup and job change buttons are hidden when their features are not activated.
            if (!Home.IsDressupActivated)
            {
                uiUtil.SetActive(trans, "Offset/Button_Info1", false);
            }

            if (!Home.IsJobActivated)
            {
                uiUtil.SetActive(trans, "Offset/Button_Info3", false);
            }

        // Every HideButton value sets path, so each listed entry hides one button. EquipWeapon
        // maps to Button_Info1 and EquipProtector to Button_Info2.
        if (hideButtons != null)
        {
            string path = null;
            foreach (var button in hideButtons)
            {
                switch (button)
                {
                case HideButton.Close: path = "Offset/Close_Button"; break;
                case HideButton.ChangeClass: path = "Offset/Button_Info3"; break;
                case HideButton.EquipWeapon: path = "Offset/Button_Info1"; break;
                case HideButton.EquipProtector: path = "Offset/Button_Info2"; break;
                }
                uiUtil.SetActive(trans, path, false);
            }
        }

        // Registers the close button as the back button for this panel.
        euiButton.SetBackButton(trans, "Offset/Close_Button");
		}

        // The tab UI stays hidden until DoDisp. With currentView still Hide, this call deactivates
        // every view.
        uiUtil.SetActive(buttonUI, false);
		UpdateViewVisible();
    }

    // ロード済みか調べる
    public override bool isLoaded
    {
        get
        {
            // Objects left null, such as the class UI when the append system is off, are treated
            // as loaded.
            if ((statusInfoUI != null) && (!statusInfoUI.isLoaded)) { return ( false ); }
            if ((equipInfoUI != null) && (!equipInfoUI.isLoaded)) { return (false); }
            if ((skillInfoUI != null) && (!skillInfoUI.isLoaded)) { return (false); }
            if ((classInfoUI != null) && (!classInfoUI.isLoaded)) { return (false); }
            if ((buttonUI != null) && (!buttonUI.isLoaded)) { return (false); }
            if ((skillDetailUI != null) && (!skillDetailUI.isLoaded)) { return (false); }
            return (true);
        }
    }

    // エラーが発生したかを調べる
    public override bool isError
    {
        get
        {
            // Reports an error if any requested object failed.
            if ((statusInfoUI != null) && (statusInfoUI.isError)) { return ( true ); }
            if ((equipInfoUI != null) && (equipInfoUI.isError)) { return (true); }
            if ((skillInfoUI != null) && (skillInfoUI.isError)) { return (true); }
            if ((classInfoUI != null) && (classInfoUI.isError)) { return (true); }
            if ((buttonUI != null) && (buttonUI.isError)) { return (true); }
            if ((skillDetailUI != null) && (skillDetailUI.isError)) { return (true); }
            return (false);
        }
    }

    /// <summary>
    /// Forwards the priority to every object that was requested.
    /// </summary>
    public override void ChangeLoadPriority(int pri)
    {
        if (statusInfoUI != null)
        {
            statusInfoUI.ChangeLoadPriority(pri);
        }
        if (equipInfoUI != null)
        {
            equipInfoUI.ChangeLoadPriority(pri);
        }
        if (skillInfoUI != null)
        {
            skillInfoUI.ChangeLoadPriority(pri);
        }
        if (classInfoUI != null)
        {
            classInfoUI.ChangeLoadPriority(pri);
        }
        if (buttonUI != null)
        {
            buttonUI.ChangeLoadPriority(pri);
        }
        if (skillDetailUI != null)
        {
            skillDetailUI.ChangeLoadPriority(pri);
        }
    }

    // 解放
    public override void Unload()
    {
		// Coroutines are stopped first, so a pending DoDisp or DoUpdateViewInfo cannot run against
		// views disposed below.
		coroutineRunner.DoFinalize();
		coroutineRunner = null;

		if (statusInfoView != null)
		{
			statusInfoView.Dispose();
			statusInfoView = null;
		}
		if (equipInfoView != null)
		{
			equipInfoView.Dispose();
			equipInfoView = null;
		}
		if (skillInfoView != null)
		{
			skillInfoView.Dispose();
			skillInfoView = null;
		}
		if (classInfoView != null)
		{
			// Closes the skill detail popup before the job skill view that opens it is disposed.
			SkillDetailPopup.Close();

			classInfoView.Dispose();
			classInfoView = null;
		}

        if (statusInfoUI != null)
        {
            this.UnloadObject(ref statusInfoUI);
        }

        if (equipInfoUI != null)
        {
            this.UnloadObject(ref equipInfoUI);
        }

        if (skillInfoUI != null)
        {
            this.UnloadObject(ref skillInfoUI);
        }

        if (classInfoUI != null)
        {
            this.UnloadObject(ref classInfoUI);
        }

        if (buttonUI != null)
        {
            this.UnloadObject(ref buttonUI);
        }

        if (skillDetailUI != null)
        {
            UnloadObject(ref skillDetailUI);
        }


        base.Unload();
    }

    // 表示メソッド
    protected override void SetVisible(bool visible)
    {
		// Repeated requests for the current state do nothing. m_visible itself is changed later,
		// inside the coroutine.
		if (m_visible == visible) 
		{
			return;
		}

		this.coroutineRunner.DoExec(visible ? this.DoDisp() : this.DoDispOff());
	}

	private IEnumerator DoDisp()
	{
		while (statusInfoView == null)
		{
			yield return null;
		}

        isShow = true;

		// 状態を切り替え
		this.m_visible = true;

        isVisibleChangeTiming = true;

        // 開いた時の表示を切り替える

		ChangeCurrentView(SingletonMonoBehaviour<euiSceneMng>.instance.HomeClassChangeTutorialMode ? CurrentView.ClassInfo : CurrentView.StatusInfo);

        uiUtil.SetActive(this.buttonUI, true);
	}
	private IEnumerator DoDispOff()
	{
		while (statusInfoView == null)
		{
			yield return null;
		}

        isShow = false;

		// Switching to Hide deactivates every view and re-enables all tab buttons before m_visible
		// turns false.
		ChangeCurrentView(CurrentView.Hide);
					
		// 状態を切り替え
		m_visible = false;

        uiUtil.SetActive(this.buttonUI, false);

        if (OnCloseUI != null)
        {
            // Reports which button closed the panel, using the value the tap handler stored.
            OnCloseUI(closeActionInt);
        }
	}

	/// <summary>
	/// With no override, the visibility follows m_visible and the current tab's animation is
	/// played. Show and Hide pass true or false to force the views on or off without the tab
	/// animation.
	/// </summary>
	void UpdateViewVisible(bool? overrideVisible = null)
	{
		bool targetVisible = m_visible;
		bool isOverride = false;
		if (overrideVisible != null)
		{
            targetVisible = overrideVisible.GetValueOrDefault();
			isOverride = true;
		}


        if (overrideVisible == null)
        {
            string[] animNames;
            // ジョブ
            if (Home.IsJobActivated)
            {
                // With jobs active, the animation names are indexed by view: StatusInfo→Tab01,
                // EquipInfo→Tab03, SkillInfo→Tab04, ClassInfo→Tab02. When currentView is Hide, no
                // animation is chosen.
                animNames = new string[]{ "Tab01", "Tab03", "Tab04", "Tab02" };
            }
            else
            {
                animNames = new string[]{ "Tab01", "Tab02", "Tab03" };
            }

            string playAnimName = null;
            if (currentView == CurrentView.StatusInfo)
            {
                playAnimName = animNames[0];
            }
            else if (currentView == CurrentView.EquipInfo)
            {
                playAnimName = animNames[1];
            }
            else if (currentView == CurrentView.SkillInfo)
            {
                playAnimName = animNames[2];
            }
            else if (currentView == CurrentView.ClassInfo)
            {
                playAnimName = animNames[3];
            }

            if (!string.IsNullOrEmpty(playAnimName))
            {
                uiUtil.PlayAnim(this.tabUIRootTrans, playAnimName);
            }
        }

        bool isActive = targetVisible && (currentView == CurrentView.StatusInfo);
		// The status view plays its open animation on forced visibility or on the first refresh
		// after DoDisp. The other views play it only on forced visibility.
		statusInfoView.activePlayAnimIsOpen = isOverride ? true : this.isVisibleChangeTiming;
		statusInfoView.active = isActive;

        isActive = targetVisible && (currentView == CurrentView.EquipInfo);
        equipInfoView.activePlayAnimIsOpen = isOverride;
		equipInfoView.active = isActive;

        isActive = targetVisible && (currentView == CurrentView.SkillInfo);
        skillInfoView.activePlayAnimIsOpen = isOverride;
		skillInfoView.active = isActive;
        // classInfoView is null when the append system is off.
        if (classInfoView != null)
        {
            isActive = targetVisible && (currentView == CurrentView.ClassInfo);
            classInfoView.activePlayAnimIsOpen = isOverride;
			classInfoView.active = isActive;
        }

        string[] btnGoNames = new string[] { "Btn_Status", "Btn_Equip", "Btn_Skill", "Btn_Job" };
        int index = 0;
        for (var view = CurrentView.StatusInfo; view <= CurrentView.ClassInfo; view++, index++)
        {
            // Only the current tab's button ignores touches. With Hide, all four stay enabled.
            euiButton.SetTouchEventEnable(this.tabUIRootTrans, btnGoNames[index], currentView != view);
        }

        this.isVisibleChangeTiming = false;
    }

    void ChangeCurrentView(CurrentView next)
    {
        // Selecting the tab already shown does nothing, which also avoids replaying its animation.
        if (currentView == next)
        {
            return;
        }

        currentView = next;
        UpdateViewVisible();
    }

    #region UI Callback

    void OnTapStatusInfoButton(GameObject sender)
    {
        ChangeCurrentView(CurrentView.StatusInfo);
    }

    void OnTapEquipInfoButton(GameObject sender)
    {
        ChangeCurrentView(CurrentView.EquipInfo);
    }

    void OnTapSkillInfoButton(GameObject sender)
    {
        ChangeCurrentView(CurrentView.SkillInfo);
    }

    void OnTapClassInfoButton(GameObject sender)
    {
        ChangeCurrentView(CurrentView.ClassInfo);
    }

    void OnTapEquipChangeButton(GameObject sender)
    {
        // The stored code reaches OnCloseUI when DoDispOff runs.
        closeActionInt = CloseActionGoChangeEquip;
        DispOff();
    }

    void OnTapDressUpChangeButton(GameObject sender)
    {
        closeActionInt = CloseActionGoChangeDressUp;
        DispOff();
    }

    void OnTapClassChangeButton(GameObject sender)
    {
        closeActionInt = CloseActionGoChangeClassChange;
        DispOff();
    }

    void OnTapClose(GameObject sender)
    {
        closeActionInt = CloseActionNone;
        // Closing without a follow-up action also closes any open skill detail popup.
        Window.CloseSkillDetailPopup();
        DispOff();
    }

	#endregion

    public void Show()
    {
        // Only meaningful while the panel is open and currently hidden by Hide.
        if (!m_visible)
        {
            return;
        }
        if (isShow)
        {
            return;
        }

        isShow = true;

        uiUtil.SetActive(this.buttonUI, true);

        // Passing true forces the current tab's view active with its open animation and skips the
        // tab animation.
        UpdateViewVisible(true);
    }

    public void Hide()
    {
        if (!m_visible)
        {
            return;
        }
        // m_visible stays true, so Show can bring the same tab back.
        if (!isShow)
        {
            return;
        }

        isShow = false;
        
        uiUtil.SetActive(this.buttonUI, false);

        UpdateViewVisible(false);
    }


    public static bool CloseActionIsGoChangeEquip(int actionInt)
    {
        return actionInt == CloseActionGoChangeEquip;
    }

    public static bool CloseActionIsGoChangeDressUp(int actionInt)
    {
        return actionInt == CloseActionGoChangeDressUp;
    }

    public static bool CloseActionIsClassChange(int actionInt)
    {
        return actionInt == CloseActionGoChangeClassChange;
    }

    public static bool CloseActionIsNone(int actionInt)
    {
        return actionInt == CloseActionNone;
    }
}
