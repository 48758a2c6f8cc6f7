/*
 * Runs a menu screen that loads three UI assets, waits for them and for an account-status request,
 * then finds its window and button parts and hides them until needed. Open reads nowWindow, closes
 * the other sub-screens and shows the chosen one, each reached through nguiMng by type. Most
 * sub-screens get SetModeTop as their close callback, so closing one brings back the top menu
 * unless m_onlyOneMenu is set. Opening the book runs through static callbacks, which hide this
 * menu and lower the party screen's render queue, then undo both on close. FinalizeScene closes
 * every sub-screen, releases the assets and destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Menu画面.
/// </summary>
public class euiMenu : euiScene
{
	/// <summary>
	/// Selects the sub-screen Open shows; TITLE, ALL and ALL2 have no case there and fall to the
	/// default branch, which ends this scene.
	/// </summary>
	public enum eMENU
	{
		NONE,
		PLAY,
		BOOK,
		GEMSHOP,
		ACCOUNT,
		DATA,
		INFOMATION,
		HELP,
		SETTING,
		TITLE,
		ALL,
		FRIEND,
		ALL2,
	}
	/// <summary>
	/// Read by Open and Close; the account, friend and book openers reset it to NONE, so the next
	/// Open shows the top menu.
	/// </summary>
	public eMENU nowWindow = eMENU.NONE;
	/// <summary>
	/// Run once from FinalizeScene and then cleared, but skipped while the UI scene mode is Book.
	/// </summary>
	public System.Action m_closeCB = null;
	//!< 閉じたときのshopの挙動
	public bool m_onlyOneMenu = false;
	//!< MenuTopのみみせるかどうか
	public bool isLoadStart = false;

	/// <summary>
	/// Stays null unless the status request in SceneMain succeeded.
	/// </summary>
	public commDALTALORBridgeRegist recivedDALTALORBridge = null;

    #region ONE
    public class BTNBADGE
    {
        public GameObject      offset = null;
        public EarthUILabel    label = null;
        public int             num = 0;
    }

    /// <summary>
    /// In GetObjectParts, offset and btn often refer to the same object, and icon is found only for
    /// m_btn2.
    /// </summary>
    public class BTN
    {
        public GameObject   offset = null;
        public GameObject   btn = null;
        public EarthUILabel label = null;
        public EarthUISprite spr = null;
        public EarthUISprite    icon = null;
        public BTNBADGE         badge = null;
        public int              num = 0;
    }

    public class TITLE
    {
        public GameObject obj = null;
        public EarthUILabel label = null;
    }

    /// <summary>
    /// Groups the parts of one popup found under a child of the Option_UI_2 instance; label2 is
    /// filled only for m_winInp2.
    /// </summary>
    public class WIN
    {
        public GameObject offset = null;
        public EarthUISprite sprWin1 = null;
        public EarthUISprite sprWin2 = null;
        public EarthUILabel label1 = null;
        public EarthUILabel label2 = null;
        public BTN btnBack = null;
        public BTN btnOk = null;
    }

    /// <summary>
    /// Asset handles: Load creates them, Init instantiates them, Unload releases them.
    /// </summary>
    private nguiObject          m_nguiWin = null;
    private nguiObject          m_nguiBtn1 = null;
    private nguiObject          m_nguiBtn2 = null;

    public BTN          m_btn1 = new BTN();
    public BTN          m_btn2 = new BTN();
    public BTN m_btnClose = new BTN();
    public TITLE        m_title = new TITLE();

    /// <summary>
    /// Filled from the Seq005_Take_Over group of the window instance.
    /// </summary>
    public WIN m_winUtil = new WIN();
    // 閲覧権限付与ウィンドウ
    public WIN m_winInp1 = new WIN();
    public WIN m_winInp2 = new WIN();
    #endregion
    /// <summary>
    /// Holds the party screen's render queue while the book is open; cbBookOpen stores it and
    /// cbBookClose writes it back, so this starting value applies only if close runs before open.
    /// </summary>
    public static int partyRQ = 152000;
	
	/// <summary>
	/// Order matters: sub-screens are closed and assets released before the callback runs and the
	/// object is destroyed.
	/// </summary>
	protected override void FinalizeScene ()
	{
		// True closes every sub-screen whatever nowWindow says.
		Close (true);
		Unload ();
		nguiMng.instance.FadeIn (this);
		if(m_closeCB != null && Earth.UI.SceneMode != eUISceneMode.Book)
		{
			m_closeCB();
			m_closeCB = null;
		}

		Destroy (gameObject);
		SystemUtil.RunFullGC();
	}

	public void Unload()
	{
		UnloadObject(ref m_nguiWin);
		UnloadObject(ref m_nguiBtn1);
		UnloadObject(ref m_nguiBtn2);
	}
    /// <summary>
    /// Handles still null are skipped, so this can be called before Load without failing.
    /// </summary>
    public void ChangeLoadPriority(int pri)
    {
        if(m_nguiWin != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
        }
        if(m_nguiBtn1 != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nguiBtn1, pri);
        }
        if(m_nguiBtn2 != null)
        {
            euiLayoutBase.ChangeLoadPriority(m_nguiBtn2, pri);
        }
    }
	
	/// <summary>
	/// Coroutine: isInit stays false while loading, so IsActive returns false and
	/// SetActiveAllObject does nothing until Init finishes.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
	
		Load();
		isLoadStart = true;
		ChangeLoadPriority(10);

        // The request starts before the wait below, so it runs while the assets load.
        CommData commSession = SessionMng.instance.UserGetDALTALORBridgeAccStatus();

		// Polls once per frame until all three assets report loaded.
		while(!m_nguiWin.isLoaded || !m_nguiBtn1.isLoaded || !m_nguiBtn2.isLoaded)
		{
			yield return new WaitForEndOfFrame();
		}

        while(commSession.IsConnecting()){
            yield return 0;
        }

        //成功したならば、データを取得する。
        if(commSession.IsSuccess())
        {
            recivedDALTALORBridge = SessionUtil.JsonToUserGetDALTALORBridgeAccStatus(commSession);
        }


		// isInit must be set before SetActiveAllObject, which returns early otherwise; the call
		// then hides every part until something shows it.
		Init();
		isInit = true;
		
		SetActiveAllObject(false);
	}
	
	/// <summary>
	/// Only null handles are loaded, so calling this again does not load an asset twice.
	/// </summary>
	private void Load()
	{
		if (m_nguiWin == null) m_nguiWin = LoadObject( "Option_UI_2" );
		if (m_nguiBtn1 == null) m_nguiBtn1 = LoadObject( "Option_Btn_UI" );
		if (m_nguiBtn2 == null) m_nguiBtn2 = LoadObject( "Option_Menu_Btn_UI" );
	}
	
	/// <summary>
	/// Instantiates the assets under this transform, then removes the Seq001_list and
	/// Seq002_Setting groups from the window instance before parts are looked up.
	/// </summary>
	private void Init()
	{
		m_nguiWin.Instantiate( m_transform );
		m_nguiBtn1.Instantiate( m_transform );		
		m_nguiBtn2.Instantiate( m_transform );

		uiUtil.SetActive(m_nguiWin, true);
		uiUtil.SetActive(m_nguiBtn1, true);
		uiUtil.SetActive(m_nguiBtn2, true);

        // Each group is looked up once to test and again to destroy; if it is missing, nothing
        // happens.
        if (euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq001_list") != null)
        {
            GameObject.Destroy(euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq001_list"));
        }
        if (euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq002_Setting") != null)
        {
            GameObject.Destroy(euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq002_Setting"));
        }

		GetObjectParts();
	}
	
	/// <summary>
	/// Resolves the parts by path under each instance's transform; tf is reused as the base for
	/// each window group, so each group's paths are relative to its own offset.
	/// </summary>
	private void GetObjectParts()
	{
		Transform tf = m_nguiWin.transform;
		m_btnClose.offset = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Close_Button");
        // The close button has no separate wrapper, so the same object serves as offset and
        // button.
        m_btnClose.btn    = m_btnClose.offset;

		m_title.obj     = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Img_Title");
		m_title.label   = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Option_Offset/Img_Title/Label");
        
        {
			m_winUtil.offset = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq005_Take_Over");
			tf = m_winUtil.offset.transform;
			m_winUtil.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Window_1");
			m_winUtil.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Window_2");
			m_winUtil.label1   = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Label_text1");

			m_winUtil.btnOk = new BTN();
			m_winUtil.btnOk.offset = euiLayoutBase.FindGameObject(tf, "Btn_Off");
			m_winUtil.btnOk.btn = m_winUtil.btnOk.offset;
			m_winUtil.btnOk.spr = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Btn_Off");
			m_winUtil.btnOk.label = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Btn_Off/Label");

			m_winUtil.btnBack = new BTN();
			m_winUtil.btnBack.offset = euiLayoutBase.FindGameObject(tf, "Btn_Back");
			m_winUtil.btnBack.btn = m_winUtil.btnBack.offset;
			m_winUtil.btnBack.spr = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Btn_Back");
			m_winUtil.btnBack.label = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Btn_Back/Label");
            // Only the back buttons get a label here, set from the SYS_BACK message key; OK labels
            // are left as they are.
            uiUtil.SetLabelMsg(m_winUtil.btnBack.label, "SYS_BACK");
        }
        {
			m_winInp1.offset = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq007_Present01");
			tf = m_winInp1.offset.transform;
			m_winInp1.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Window_1");
			m_winInp1.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Window_2");
			m_winInp1.label1   = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Win_ID/Label2");

			m_winInp1.btnOk = new BTN();
			m_winInp1.btnOk.offset = euiLayoutBase.FindGameObject(tf, "Btn_Decide");
			m_winInp1.btnOk.btn = m_winInp1.btnOk.offset;
			m_winInp1.btnOk.spr = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Btn_Decide");
			m_winInp1.btnOk.label = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Btn_Decide/Label");

			m_winInp1.btnBack = new BTN();
			m_winInp1.btnBack.offset = euiLayoutBase.FindGameObject(tf, "Btn_Back");
			m_winInp1.btnBack.btn = m_winInp1.btnBack.offset;
			m_winInp1.btnBack.spr = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Btn_Back");
			m_winInp1.btnBack.label = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Btn_Back/Label");
            uiUtil.SetLabelMsg(m_winInp1.btnBack.label, "SYS_BACK");
        }

        {
			m_winInp2.offset = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Option_Offset/Seq008_Present02");
			tf = m_winInp2.offset.transform;
			m_winInp2.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Window_1");
			m_winInp2.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Window_2");
			m_winInp2.label1   = euiLayoutBase.FindComponent<EarthUILabel>(tf, "txt01_Label");
            // This window has two text labels and only an OK button, so its btnBack stays null.
            m_winInp2.label2   = euiLayoutBase.FindComponent<EarthUILabel>(tf, "txt02_Label");

			m_winInp2.btnOk = new BTN();
			m_winInp2.btnOk.offset = euiLayoutBase.FindGameObject(tf, "Btn_Off");
			m_winInp2.btnOk.btn = m_winInp2.btnOk.offset;
			m_winInp2.btnOk.spr = euiLayoutBase.FindComponent<EarthUISprite>(tf, "Btn_Off");
			m_winInp2.btnOk.label = euiLayoutBase.FindComponent<EarthUILabel>(tf, "Btn_Off/Label");
        }
		
		// Both buttons come from separate assets that each use an Option_Btn_Offset root; only the
		// child names differ.
		tf = m_nguiBtn1.transform;
		m_btn1.offset	= euiLayoutBase.FindGameObject(tf, "Option_Btn_Offset");
		m_btn1.btn	= euiLayoutBase.FindGameObject(tf, "Option_Btn_Offset/Option_Btn");
		m_btn1.spr		= euiLayoutBase.FindComponent<EarthUISprite>(tf, "Option_Btn_Offset/Option_Btn");
		m_btn1.label	= euiLayoutBase.FindComponent<EarthUILabel>(tf, "Option_Btn_Offset/Option_Btn/Label");
		
		tf = m_nguiBtn2.transform;
		m_btn2.offset	= euiLayoutBase.FindGameObject(tf, "Option_Btn_Offset");
		m_btn2.btn	= euiLayoutBase.FindGameObject(tf, "Option_Btn_Offset/Option_Btn01");
		m_btn2.spr		= euiLayoutBase.FindComponent<EarthUISprite>(tf, "Option_Btn_Offset/Option_Btn01");
		m_btn2.icon		= euiLayoutBase.FindComponent<EarthUISprite>(tf, "Option_Btn_Offset/Option_Btn01/Icon_Img");
		m_btn2.label	= euiLayoutBase.FindComponent<EarthUILabel>(tf, "Option_Btn_Offset/Option_Btn01/Label");
	}

	#region ON/OFF

	/// <summary>
	/// Acts only when the value changes: becoming visible fades out and then opens the window from
	/// nowWindow, becoming hidden ends the scene.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if(m_visible != visible)
		{
			m_visible = visible;

			if(m_visible)
				nguiMng.instance.FadeOut(this);

			if(m_visible)
            {
				Open();
			}
			else
            {
                EndScene();
			}
		}
	}

	/// <summary>
	/// Active only once loading and Init are done and the scene is visible.
	/// </summary>
	public override bool IsActive()
	{
		return m_visible && isInit; 
	}
	
	/// <summary>
	/// Toggles the three popups, title, close button and both menu buttons together; before Init
	/// the fields are unset, so it returns.
	/// </summary>
	public void SetActiveAllObject( bool active )
	{
		if( !isInit )
		{
			return;
		}

		uiUtil.SetActive(m_winUtil.offset, active);
		uiUtil.SetActive(m_winInp1.offset, active);
		uiUtil.SetActive(m_winInp2.offset, active);
        
		uiUtil.SetActive(m_title.obj, active);

		uiUtil.SetActive(m_btnClose.offset, active);

		uiUtil.SetActive(m_btn1.offset, active);
		uiUtil.SetActive(m_btn2.offset, active);
	}
	#endregion
	
	#region WINDOW
	
	/// <summary>
	/// Example: with nowWindow GEMSHOP, Close(false) ends every listed sub-screen except the shop,
	/// then OpenShop shows it. PLAY and HELP both open euiMenuHelp. ACCOUNT, FRIEND and BOOK skip
	/// Close(false); Close(false) would still have ended the account and friend screens.
	/// </summary>
	public void Open()
	{
		switch( nowWindow )
		{
		case eMENU.NONE:
			Close( false );
			OpenMain();
			break;
		case eMENU.PLAY:
			Close( false );
			OpenHelp();
			break;
		case eMENU.GEMSHOP:
			Close( false );
			OpenShop();
			break;
		case eMENU.SETTING:
			Close( false );
			OpenSetting();
			break;
		case eMENU.DATA:
			Close( false );
			OpenData();
			break;
		case eMENU.HELP:
			Close( false );
			OpenHelp();
			break;
		case eMENU.INFOMATION:
			Close( false );
			OpenInfomation();
			break;
		case eMENU.ACCOUNT:
            OpenAccount();
			break;
		case eMENU.FRIEND:
            OpenFriend();
			break;
        case eMENU.BOOK:
            OpenBook();
            break;
		default:
			EndScene();
			break;
		}
	}
	
	/// <summary>
	/// With closeNowWin false, the sub-screen matching nowWindow is kept and the rest end; with
	/// true, all end. CloseHelp is absent from the second branch, but ClosePlay ends the same
	/// euiMenuHelp scene.
	/// </summary>
	public void Close( bool closeNowWin = true )
	{
		if( !closeNowWin )
		{
			if( nowWindow != eMENU.NONE )  CloseMain();
			if( nowWindow != eMENU.GEMSHOP ) CloseShop();
			if( nowWindow != eMENU.SETTING )  CloseSetting();
			if( nowWindow != eMENU.DATA )  CloseData();
			if( nowWindow != eMENU.HELP )  CloseHelp();
			if( nowWindow != eMENU.PLAY )  ClosePlay();
			if( nowWindow != eMENU.INFOMATION )  CloseInfomation();
		}
		else
		{
			CloseMain();
			CloseShop();
			CloseSetting();
			CloseData();
			ClosePlay();
			CloseInfomation();
		}
        // Account, friend and achievement screens end whatever the flag, since nowWindow is never
        // left at their values.
        CloseAccount();
        CloseFriend();
        CloseAchivement();
	}

    /// <summary>
    /// Passed as the close callback to most sub-screens; setting NONE and calling Open closes them
    /// all and shows the top menu.
    /// </summary>
    private void SetModeTop()
    {
		if( m_onlyOneMenu )
		{
			return;
		}

		nowWindow = eMENU.NONE;
        Open();
    }

	/// <summary>
	/// Reuses an existing euiMenuMain or adds one; unlike the other sub-screens it gets no close
	/// callback.
	/// </summary>
	private void OpenMain()
	{
		euiMenuMain scene = nguiMng.instance.GetScene< euiMenuMain >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuMain >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	private void CloseMain()
	{
		euiMenuMain scene = nguiMng.instance.GetScene< euiMenuMain >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}
	
	/// <summary>
	/// Follows the pattern of most openers: reuse or add the scene, link it back to this menu,
	/// start it and display it.
	/// </summary>
	private void OpenShop()
	{
		euiMenuShop scene = nguiMng.instance.GetScene< euiMenuShop >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuShop >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
            scene.m_closeCB = SetModeTop;
			scene.StartScene();
            scene.Disp();
		}
	}
	
	private void CloseShop()
	{
		euiMenuShop scene = nguiMng.instance.GetScene< euiMenuShop >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}
	
	private void OpenSetting()
	{
		euiMenuSetting scene = nguiMng.instance.GetScene< euiMenuSetting >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuSetting >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
            scene.m_closeCB = SetModeTop;
			scene.StartScene();
            scene.Disp();
		}
	}
	
	private void CloseSetting()
	{
		euiMenuSetting scene = nguiMng.instance.GetScene< euiMenuSetting >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}


	/// <summary>
	/// Opens the same euiMenuHelp scene as OpenHelp, with the same parent and callback.
	/// </summary>
	private void OpenPlay()
	{
		euiMenuHelp scene = nguiMng.instance.GetScene< euiMenuHelp >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuHelp >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
            scene.m_closeCB = SetModeTop;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	private void ClosePlay()
	{
		euiMenuHelp scene = nguiMng.instance.GetScene< euiMenuHelp >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}
	
	private void OpenHelp()
	{
		euiMenuHelp scene = nguiMng.instance.GetScene< euiMenuHelp >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuHelp >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
            scene.m_closeCB = SetModeTop;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	private void CloseHelp()
	{
		euiMenuHelp scene = nguiMng.instance.GetScene< euiMenuHelp >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}

	private void OpenInfomation()
	{
		euiMenuInfomation scene = nguiMng.instance.GetScene< euiMenuInfomation >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuInfomation >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
            scene.m_closeCB = SetModeTop;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	private void CloseInfomation()
	{
		euiMenuInfomation scene = nguiMng.instance.GetScene< euiMenuInfomation >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}

	private void OpenData()
	{
		euiMenuData scene = nguiMng.instance.GetScene< euiMenuData >();
		if( scene == null )
		{
			scene = nguiMng.instance.AddScene< euiMenuData >();
		}

		if( scene != null )
		{
			scene.m_parent  = this;
            scene.m_closeCB = SetModeTop;
			scene.StartScene();
			scene.Disp();
		}
	}
	
	private void CloseData()
	{
		euiMenuData scene = nguiMng.instance.GetScene< euiMenuData >();
		if( scene != null )
		{
			scene.EndScene();
		}
	}
    /// <summary>
    /// Uses StartMissingScene instead of AddScene and sets no parent or callback on the scene.
    /// </summary>
    private void OpenAccount()
    {
  		euiPlayerInfo scene = nguiMng.instance.GetScene<euiPlayerInfo>();
        if(scene == null)
        {
            scene = nguiMng.instance.StartMissingScene<euiPlayerInfo>();
        }

        nowWindow = eMENU.NONE;
    }
	private void CloseAccount()
	{
	    euiPlayerInfo scene = nguiMng.instance.GetScene<euiPlayerInfo>();
		if( scene != null )
		{
			scene.EndScene();
		}
	}
    /// <summary>
    /// Shows the friend screen, then resets nowWindow so the menu returns to its top state on the
    /// next Open.
    /// </summary>
    private void OpenFriend()
    {
        euiFriend scene = nguiMng.instance.GetScene<euiFriend>();
        if(scene == null)
        {
            scene = nguiMng.instance.StartMissingScene<euiFriend>();
        }
        if(scene != null)
        {
            scene.Disp();
        }
        nowWindow = eMENU.NONE;
    }
    private void CloseFriend()
    {
  		euiFriend scene = nguiMng.instance.GetScene<euiFriend>();
		if( scene != null )
		{
			scene.EndScene();
		}
    }

    /// <summary>
    /// Shows the achievement screen at 0.9 fade and moved 100 units down before starting its open
    /// sequence.
    /// </summary>
    private void OpenAchivement()
    {
        euiAchievement scene = nguiMng.instance.GetScene<euiAchievement>();
        if(scene == null)
        {
            scene = nguiMng.instance.StartMissingScene<euiAchievement>();
        }
        if(scene != null)
        {
            scene.FadeValue = 0.9f;
            scene.RefreshPostion(new Vector3(0, -100, 0));
            scene.UIOpenStart();
        }

        nowWindow = eMENU.NONE;
    }
    private void CloseAchivement()
    {
  		euiAchievement scene = nguiMng.instance.GetScene<euiAchievement>();
		if( scene != null )
		{
			scene.EndScene();
		}
    }

    #endregion
    /// <summary>
    /// Static entry that installs the book callbacks, shows the book and ends any current menu
    /// scene.
    /// </summary>
    public static void OpenBookScene()
    {
        euiBook scene = nguiMng.instance.GetScene<euiBook>();
        if (scene == null)
        {
            scene = nguiMng.instance.StartMissingScene<euiBook>();
        }
        if (scene != null)
        {
            scene.m_OpenCallBack = cbBookOpen;
            scene.m_CloseCallBack = cbBookClose;
            scene.Disp();
        }
        euiMenu menuScene = nguiMng.instance.GetScene<euiMenu>();
        if (menuScene != null)
        {
            menuScene.EndScene();
        }
    }

    /// <summary>
    /// Only switches the scene manager to Book mode; the book scene itself is not opened here.
    /// </summary>
    private void OpenBook()
    {
        SingletonMonoBehaviour<euiSceneMng>.instance.mode = eUISceneMode.Book;
        nowWindow = eMENU.NONE;
    }
    private void CloseBook()
    {
        euiBook scene = nguiMng.instance.GetScene<euiBook>();
        if (scene != null)
        {
            scene.EndScene();
        }
    }

    /// <summary>
    /// Example: a party render queue of 3000 is stored in partyRQ and replaced by 1100; cbBookClose
    /// later writes 3000 back. The model camera is turned off and this menu's parts are hidden and
    /// faded.
    /// </summary>
    public static void cbBookOpen()
    {
        if(nguiMng.instance.modelController != null)
        {
            nguiMng.instance.modelController.CameraDeactivate();
        }

        euiPartyTop pScene = nguiMng.instance.GetScene<euiPartyTop>();
        if(pScene != null)
        {
            partyRQ = pScene.renderQueue;
            pScene.renderQueue = 1100;
        }

        euiMenu scene = nguiMng.instance.GetScene<euiMenu>();
        if(scene != null)
        {
            scene.SetActiveAllObject(false);
            nguiMng.instance.FadeIn(scene);
        }
    }
    /// <summary>
    /// Undoes cbBookOpen: the camera comes back, the stored render queue is restored, the top menu
    /// reopens and this menu fades back.
    /// </summary>
    public static void cbBookClose()
    {
        if(nguiMng.instance.modelController != null)
        {
            nguiMng.instance.modelController.CameraActivate();
        }

        euiPartyTop pScene = nguiMng.instance.GetScene<euiPartyTop>();
        if(pScene != null)
        {
            pScene.renderQueue = partyRQ;
        }

        euiMenuMain menuMain = nguiMng.instance.GetScene< euiMenuMain >();
        if(menuMain != null)
        {
            menuMain.Open();
        }

        euiMenu scene = nguiMng.instance.GetScene<euiMenu>();
        if(scene != null)
        {
            nguiMng.instance.FadeOut(scene);
        }
    }
}
