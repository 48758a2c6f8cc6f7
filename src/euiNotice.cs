/*
 * Shows the notice window. SceneMain loads the UI object, waits for the first notice list request,
 * keeps the list and builds the UI, and only then sets isInit. Becoming visible starts DispWait,
 * which waits for isInit. In pickup mode it first shows each pickup notice in turn and may end the
 * scene if the window was dismissed today; after that it opens the window and the euiNoticeList
 * scene. Tab touches ask the list scene to change its list, and paging requests a new list and
 * rebuilds the list scene. Hiding stops the coroutines, ends the list scene and runs
 * OnNoticeEndAction. m_isConnect blocks input while a request is outstanding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.NoticeUI;

public class euiNotice : euiScene
{
	/// <summary>
	/// Values start at 1, so IMPORTANT is 1, OTHER is 10 and MAX is 11.
	/// </summary>
	public enum eNoticeCategory
	{
		IMPORTANT = 1,	// [重要なお知らせ]
		UPDATE,         // [アップデート情報]
		FINISH,			// [終了のお知らせ]
		MAINTE,			// [メンテナンス情報]
		RECOVERY,		// [復旧情報]
		CANPAIGN,		// [キャンペーン]
		FAILUER,		// [不具合情報]
		EVENT,          // [イベント情報]
		NOTICE,         // [お知らせ]
		OTHER,          // [その他]
        MAX,
	}

    /// <summary>
    /// LIST, EVENT and OTHER equal the type values 0, 1 and 2 given to TabInfo in Init and passed
    /// to ChangeList.
    /// </summary>
    public enum eNoticeTab
    {
        LIST,   // リスト
        EVENT,  // イベント情報
        OTHER,  // その他
        MAX
    }

	/// <summary>
	/// Pairs a tab button with the transform its animation plays on; type is passed to the list
	/// scene's ChangeList.
	/// </summary>
	private class TabInfo
	{
		public Transform    offset      = null;
		public Transform    tab         = null;
        public string       anim        = "";

        public int type = -1;

        public TabInfo(int _type, Transform _offset, Transform _tab, string _anim)
        {
            type = _type;
            offset = _offset;
            tab = _tab;
            anim = _anim;
        }
	}

	private                 nguiObject                                  m_NoticeUi      = null;
	private                 Transform                                   mTrans          = null;
	private                 List<TabInfo>                               m_TabList       = new List<TabInfo>();
	/// <summary>
	/// Lets OnTouchTab ignore a touch on the tab that is already selected.
	/// </summary>
	private                 GameObject                                  m_CurrentTab    = null;
	/// <summary>
	/// Replaced with the manager's NoticeList after the first request and after each successful
	/// page request.
	/// </summary>
	private                 commNoticeList                              m_NoticeList    = new commNoticeList();
    /// <summary>
    /// Ids waiting to be shown as pickup details; DispWait waits until the close callbacks have
    /// emptied it.
    /// </summary>
    private                 List<int>                                   m_PickupIdList  = new List<int>();

    public                  Transform                                   cachedTransform
    {
        get { return mTrans; }
    }
	public                  Action                                      OnNoticeEndAction   = null;
	/// <summary>
	/// Either 0 or the per-page limit; see OnTouchChangeNotice.
	/// </summary>
	public                  int                                         NoticeOffset        { get; set; }
	public                  bool                                        IsPickupCheck       { get; set; }

    /// <summary>
    /// True from a page request until its response; the touch handlers ignore input while it is
    /// set.
    /// </summary>
    private                 bool                                        m_isConnect         = false;
	/// <summary>
	/// Handles kept so SetVisible starts at most one DispWait and can stop both coroutines.
	/// </summary>
	private                 IEnumerator                                 m_DispWaitCor       = null;
	private                 IEnumerator                                 m_UpdateCor         = null;

	protected override void FinalizeScene()
	{
		// When the window is left on the second page, the first page is requested again, with no
		// callback.
		if (this.NoticeOffset != 0) {
			SingletonMonoBehaviour<euiSceneMng>.instance.RequestNoticeList(0, null, true);
		}
        
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();

		Unload();
		
		// Runs after Unload, once the UI object and lists have been released.
		SystemUtil.RunFullGC();
	}

	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
		this.isInit  = false;
		
		this.Load();

		// Waits only when the object is not yet loaded. On a load error the scene ends and isInit
		// stays false.
		if(m_NoticeUi.isLoaded == false) {
			yield return WaitLoadObject(m_NoticeUi);
		}
		
		if (m_NoticeUi.isError) {
			EndScene();
			yield break;
		}

		// The callback only clears the flag and isSuccess is ignored, so after a failed request
		// the scene goes on with whatever NoticeList the manager holds.
		bool waitFirstRequest = true;
		SingletonMonoBehaviour<euiSceneMng>.instance.RequestNoticeList(0, (isSuccess) => { waitFirstRequest = false; }, false);

		while (waitFirstRequest) {
			yield return null;
		}

		this.NoticeOffset	= 0;
		this.m_NoticeList	= SingletonMonoBehaviour<euiSceneMng>.instance.NoticeList;
		
		// Init runs before isInit is set, so DispWait never sees a half-built UI.
		this.Init();
		
		isInit = true;
	}

    protected override void SetVisible(bool visible)
    {
        // A repeated call with the same visibility does nothing.
        if (m_visible == visible) return;
        m_visible = visible;

        if (visible)
		{
            this.ChangeLoadPriority(m_NoticeUi);
			if (m_DispWaitCor == null) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
        }
        else
        {
			// Both coroutines are stopped before DispOffWait, so neither can reopen the list scene
			// after it is ended.
			if (m_UpdateCor != null) {
				CoroutineMng.Stop(m_UpdateCor);
				m_UpdateCor = null;
			}
			if (m_DispWaitCor != null) {
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
            DispOffWait();
        }
    }
    
    private IEnumerator DispWait()
    {
        // Outside pickup mode the fade starts at once. In pickup mode it waits until the window is
        // known to open, so ending early never fades.
        if (!IsPickupCheck) {
            SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
        }

        while (!this.isInit) {
            yield return null;
        }

        // A notice qualifies when it has both pickup dates, was not dismissed today according to
        // nondispAttention (keyed by id text), and now lies inside the inclusive range; with an
        // end time of 18:00, a now of exactly 18:00 still qualifies.
        if (IsPickupCheck && m_NoticeList.infoList != null && m_NoticeList.infoList.Count != 0) {
            DateTime nowDt = EarthUtil.NowDateTime();

            foreach (var info in m_NoticeList.infoList)
            {
                if (string.IsNullOrEmpty(info.pickupSdt) || string.IsNullOrEmpty(info.pickupEdt)) {
                    continue;
                }
                                
                long unixTime = 0;
                if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.nondispAttention.TryGetValue(info.infoId.ToString(), out unixTime)) {
                    DateTime saveTime = EarthUtil.FromUnixTime(unixTime);
                    // A notice dismissed earlier counts as dismissed today when the saved time has
                    // the same date as now.
                    if (nowDt.Day == saveTime.Day && nowDt.Month == saveTime.Month && nowDt.Year == saveTime.Year) {
                        continue;
                    }
                }

                DateTime sDt = DateTime.Parse(info.pickupSdt);
                DateTime eDt = DateTime.Parse(info.pickupEdt);
                if (nowDt >= sDt && nowDt <= eDt) {
                    m_PickupIdList.Add(info.infoId);
                }
            }
            
            // Only the first id is opened here; each close callback removes its id and opens the
            // next. For ids [5, 8], 5 opens, its close opens 8, and its close empties the list,
            // which ends the loop.
            if (m_PickupIdList.Count != 0) {
                PickupNoticeOpen(m_PickupIdList[0]);
                while (m_PickupIdList.Count > 0) {
                    yield return null;
                }
            }

            m_PickupIdList.Clear();
        }

        if (IsPickupCheck) {
            DateTime nowDt  = EarthUtil.NowDateTime();
            // nondispNoticeList holds the time saved when the window was closed with the box
            // checked. A matching day, month and year ends the scene without opening the window.
            long    unixTime= SingletonMonoBehaviour<SessionMng>.instance.persistentData.nondispNoticeList;
            DateTime saveTime = EarthUtil.FromUnixTime(unixTime);
            if (nowDt.Day == saveTime.Day && nowDt.Month == saveTime.Month && nowDt.Year == saveTime.Year) {
                EndScene();
                yield break;
            }
        }

        if (IsPickupCheck) {
            SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
        }
        
		uiUtil.PlayAnim(mTrans, "open");
		uiUtil.PlayAnim(m_TabList[0].offset, m_TabList[0].anim);

		// The list scene shares this list and calls OnPanelSelect when a panel is chosen.
		euiNoticeList scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiNoticeList>();
        if (scene != null) {
			scene.NoticeList	= this.m_NoticeList;
			scene.OnEndAction	= this.OnPanelSelect;
			scene.Disp();
		}
    }

    /// <summary>
    /// Opens one pickup detail; the chain of close callbacks walks the remaining ids.
    /// </summary>
    private void PickupNoticeOpen(int noticeId)
    {
        NoticeDetail.Disp(noticeId, euiNoticeDetail.eDispMode.PICKUP, () =>
        {
            m_PickupIdList.Remove(noticeId);
            if (m_PickupIdList.Count != 0) {
                PickupNoticeOpen(m_PickupIdList[0]);
            }
        });
    }

    /// <summary>
    /// Ends the list scene, closes and hides the window, fades back in, and runs the end callback
    /// last.
    /// </summary>
    private void DispOffWait()
	{
		euiNoticeList endUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeList>();
		if (endUi != null) {
			endUi.EndScene();
		}
		uiUtil.PlayAnim(mTrans, "close");
		uiUtil.SetActive(mTrans, false);
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
        if (OnNoticeEndAction != null) {
            OnNoticeEndAction();
        }
    }

    public override bool IsActive()
    {
        return uiUtil.IsActive(m_NoticeUi);
    }

    /// <summary>
    /// Loads only once; a second call keeps the existing object.
    /// </summary>
    private void Load()
	{
		if (this.m_NoticeUi == null) {
            this.m_NoticeUi = LoadObject("Notice_UI_2");
		}
	}
	private void Unload()
	{
        this.DestroyObject(ref this.m_NoticeUi);

		// Both lists are set to null after clearing.
		if (m_TabList != null) {
			m_TabList.Clear();
			m_TabList = null;
		}
        
        if (m_PickupIdList != null) {
            m_PickupIdList.Clear();
            m_PickupIdList = null;
        }
	}

	private void Init()
	{
		this.m_NoticeUi.Instantiate(base.gameObject);
		
		Transform trans = this.mTrans = this.m_NoticeUi.transform;

		uiUtil.SetActive(trans, false);

		FitWin(trans);
		
		// Both close buttons go through OnTouchClose, so the checkbox is saved either way.
		euiButton.AddTouchEvent(trans, "Offset/Button_Close", OnTouchClose);
		euiButton.AddTouchEvent(trans, "Offset/Close_Button", OnTouchClose);
		euiButton.SetBackButton(trans, "Offset/Close_Button");
		euiButton.AddTouchEvent(trans, "Offset/Check01/check_box", OnTouchCheckBox);

        // アニメ初期化
		uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close"});

		// All three tabs share Tab_Offset as the transform their animations play on; each has its
		// own animation name and type 0, 1 or 2.
		TabInfo tabList = new TabInfo(0, trans.FindChild("Offset/Tab_Offset"), trans.FindChild("Offset/Tab_Offset/Tab1"), "Tab1");
		m_TabList.Add(tabList);
		TabInfo tabEvent = new TabInfo(1, trans.FindChild("Offset/Tab_Offset"), trans.FindChild("Offset/Tab_Offset/Tab2"), "Tab2");
		m_TabList.Add(tabEvent);
        TabInfo tabOther = new TabInfo(2, trans.FindChild("Offset/Tab_Offset"), trans.FindChild("Offset/Tab_Offset/Tab3"), "Tab3");
		m_TabList.Add(tabOther);

		m_TabList.ForEach(item => {
			euiButton.AddTouchEvent(item.tab, OnTouchTab);
			uiUtil.InitAnim(item.offset, item.anim);
		});

		m_CurrentTab = m_TabList[0].tab.gameObject;

        uiUtil.SetLabelMsg(trans, "Offset/Tab_Offset/Tab1/Tab_Label", "SYS_NOTICE_TAB1");
        uiUtil.SetLabelMsg(trans, "Offset/Tab_Offset/Tab2/Tab_Label", "SYS_NOTICE_TAB2");
        uiUtil.SetLabelMsg(trans, "Offset/Tab_Offset/Tab3/Tab_Label", "SYS_NOTICE_TAB3");
	}

    private void FitWin(Transform trans)
	{
		trans.localPosition = new Vector3(0, 95);
        // The checkbox is shown only in pickup mode, and it always starts unchecked.
        if (IsPickupCheck) {
            uiUtil.SetActive(trans, "Offset/Check01", true);
            uiUtil.SetActive(trans, "Offset/Check01/check_box/Mshop_check", false);
            uiUtil.SetActive(trans, "Offset/Button_Close", true);
        }
        else {
            uiUtil.SetActive(trans, "Offset/Check01", false);
            uiUtil.SetActive(trans, "Offset/Check01/check_box/Mshop_check", false);
            uiUtil.SetActive(trans, "Offset/Button_Close", true);
        }

		EarthUISprite listBack = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/ListBack_set/Background_Main");
		if (listBack != null) {
			listBack.SetDimensions(listBack.width, 1480);
		}
		
		trans.FindChild("Offset/Footer_Set").localPosition 			= new Vector3(0, -860);
        trans.FindChild("Offset/Check01").localPosition             = new Vector3(295, -915);
		trans.FindChild("Offset/Close_Button").localPosition		= new Vector3(0, -900);
    }

	private void OnTouchClose(GameObject obj)
	{
		if (this.m_isConnect) {
            return;
        }

        if (this.mTrans != null) {
            // The checkbox value is the active state of the Mshop_check child. Saving the current
            // time makes a later pickup check on the same date end at once.
            bool isCheck = this.mTrans.FindChild("Offset/Check01/check_box/Mshop_check").gameObject.activeSelf;
            if (isCheck) {
                SingletonMonoBehaviour<SessionMng>.instance.persistentData.nondispNoticeList = EarthUtil.NowUnixTime();
                SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
            }
        }

		EndScene();
	}

    private void OnTouchCheckBox(GameObject obj)
	{
		if (this.m_isConnect) {
            return;
        }

		// Flips the child's active state, which is itself the checkbox value.
		bool isCheck = obj.transform.FindChild("Mshop_check").gameObject.activeSelf;
		uiUtil.SetActive(obj.transform, "Mshop_check", isCheck ? false : true);
	}
		

	private IEnumerator UpdateNoticeList()
	{
		// While connecting it waits a single frame and then goes on.
		if (this.m_isConnect) {
			yield return null;
		}

		euiNoticeList endUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeList>();
		if (endUi != null) {
			endUi.EndScene();
			// The old list scene is ended and a frame passes before the new one is added.
			yield return new WaitForEndOfFrame();
		}

		euiNoticeList addUi = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiNoticeList>();
		if (addUi != null) {
			addUi.NoticeList	= this.m_NoticeList;
			addUi.OnEndAction	= this.OnPanelSelect;
			addUi.StartScene();
			addUi.Disp();
		}

		// Cleared at the end so that ResponseNoticeList can start another rebuild.
		m_UpdateCor = null;
	}

    private void OnTouchTab(GameObject obj)
	{
		// Ignored for the selected tab or while a request is running. Otherwise the matching tab
		// becomes current, its animation plays and the list scene switches to its type.
		if (m_CurrentTab.gameObject == obj) {
			return;
		}
		if (this.m_isConnect) {
			return;
		}
        
		m_TabList.ForEach(item => {

		    if (item.tab.gameObject == obj) {

                m_CurrentTab = item.tab.gameObject;

			    uiUtil.PlayAnim(item.offset, item.anim);

		        euiNoticeList endUi = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeList>();
		        if (endUi != null) {
                    CoroutineMng.Start(endUi.ChangeList(item.type));
                }
            }
		});
	}

    public void OnTouchChangeNotice(GameObject obj)
	{
		if (this.m_isConnect) {
			return;
		}

		// Toggles pages. A nonzero offset goes back to 0; otherwise, with a limit of 10,
		// totalResults of 25 gives 10 and 7 stays at 0. The request is sent in both cases.
		if (this.NoticeOffset != 0) {
			this.NoticeOffset = 0;
		} else {
			int noticeLimit = SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("NOTICE_LIMIT_PER_PAGE", 10);
			this.NoticeOffset = this.m_NoticeList.totalResults >= noticeLimit ? noticeLimit : 0;
		}
		
		m_isConnect = true;
		SingletonMonoBehaviour<euiSceneMng>.instance.RequestNoticeList(this.NoticeOffset, ResponseNoticeList, true);
	}

	private void OnPanelSelect(commNoticeInfo comm)
	{
		euiNoticeDetail scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiNoticeDetail>();
        if (scene != null) {
			scene.NoticeID		= comm.infoId;
			// The detail scene receives the chosen info object as well as its id.
			scene.NoticeDetail  = comm;
			scene.StartScene();
			scene.Disp();
		}
	}

	private void ResponseNoticeList(bool isSuccess)
	{
		// On failure the current list stays. A rebuild is skipped while one is already running.
		// m_isConnect is cleared in both cases.
		if (isSuccess) {
			this.m_NoticeList = SingletonMonoBehaviour<euiSceneMng>.instance.NoticeList;
			if (this.m_UpdateCor == null) {
				this.m_UpdateCor = UpdateNoticeList();
				CoroutineMng.Start(this.m_UpdateCor);
			}
        }

		m_isConnect = false;
	}
}
