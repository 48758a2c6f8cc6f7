/*
 * Builds one day cell of the login reward list from a LoginReward. The cell has a child
 * euiLoginIconItem for the reward icon, a day-number label, a stamp overlay and a shared frame
 * sprite. Load starts all the loads. Initialize stores the data, but sets up the icon and
 * instantiates the label and stamp only once isLoaded is true, so a call made too early must be
 * repeated after loading. SetVisible shows the parts that apply, and Stamp marks the reward as
 * stamped and plays the stamp's open animation.
 */
using UnityEngine;
using Earth;
using Earth.Primitive;
using Earth.Login;

public class euiLoginRewardItem : euiLayout
{
	private const string LoginDayUI = "Login_Day_Label";
	private const string LoginStampUI = "Login_Stamp_UI";

	private const string PATH_LoginDayUIDayLabel = "Offset/Day_Label";

	// 表示順の調整.
	private const int DepthDayUI = 100;
	/// <summary>
	/// The stamp at depth 1000 draws over the day label at 100.
	/// </summary>
	private const int DepthStampUI = 1000;

	private const float ItemIconHeightOffset = 119.0f;
	private const float StampUIOffsetY = 0.0f;

	private const string IconFrameName = "tt_login_itemframe_bg";

	#region uiLoad
	euiLoginIconItem iconUI;
	nguiObject dayUI;
	nguiObject stampUI;
	#endregion

	#region trans
	// "LoginUI/loginRoot/Offset/loginPanel/Dummy_Grid/baseItemCopy-0 [リスト名-0]" からの Found対象.
	Transform dayUIDayLabelTrans;
	#endregion

	#region data
	LoginReward rewardData;
	#endregion

	#region cache
	nguiListItem listItemCache;
	#endregion

	/**********************************************************************
	 * プロパティ.
	 **********************************************************************/
	public bool isStamp { get { return rewardData.bStamp; } }
	public int day { get { return rewardData.day; } }

	public UnityEngine.Bounds bounds {
		get {
			// A fixed 110 by 140 box centered at the origin, whatever content is loaded.
			return new UnityEngine.Bounds(UnityEngine.Vector3.zero, new UnityEngine.Vector3(110.0f, 140.0f));
		}
	}

	/**
	 * ListMenuItem対応
	 */
	public int listIndex {
		get {
			// The component lookup is cached. With no nguiListItem, the index reads as 0 and
			// writes are dropped.
			if (listItemCache == null)
			{
				listItemCache = GetComponent<nguiListItem>();
			}
			if (listItemCache != null)
			{
				return listItemCache.index;
			}
			return 0;
		}
		set {
			if (listItemCache == null)
			{
				listItemCache = GetComponent<nguiListItem>();
			}
			if (listItemCache != null)
			{
				listItemCache.index = value;
			}
		}
	}


	/// <summary>
	/// Like the other overload, this keeps the data when not loaded.
	/// </summary>
	public void Initialize( string itemId, int num, int day, bool bStamp, bool visibleCount, bool setLoginBG = false)
	{
		if (!isLoaded)
		{
			this.rewardData = new LoginReward(itemId, num, day, bStamp);
			return;
		}

		Initialize(new LoginReward(itemId, num, day, bStamp), visibleCount, setLoginBG);
	}

	public void Initialize(LoginReward rewardData, bool visibleCount, bool setLoginBG = false)
	{
		this.rewardData = rewardData;
		if (!isLoaded)
		{
			return;
		}

		if( iconUI != null )
		{
			euiLoginIconItem.DispMode dispMode;
			
			// setLoginBG selects the stamp layout of the icon; otherwise the normal item layout is
			// used.
			if( setLoginBG ) 
			{
				dispMode = euiLoginIconItem.DispMode.Stamp;
			}
			else
			{
				dispMode = euiLoginIconItem.DispMode.Item;
			}

			iconUI.Setup( rewardData.itemId, rewardData.num, dispMode );
		}

		Transform dayUIInst = null;
		// The label prefab is instantiated only once. On later calls dayUIInst stays null and the
		// label transform found the first time is reused.
		if (dayUI != null && dayUI.gameObject == null)
		{
			dayUIInst = dayUI.Instantiate(m_transform).transform;
			// Placed half the icon height below centre: -119 / 2 = -59.5.
			dayUIInst.localPosition = new UnityEngine.Vector3(0.0f, -ItemIconHeightOffset / 2, 0);
			dayUIDayLabelTrans = dayUIInst.FindChild(PATH_LoginDayUIDayLabel);
		}
		
		// 日数.
		msgMng.instance.InsertMsg( "num", rewardData.day );
		uiUtil.SetLabelMsg( dayUIDayLabelTrans, "SYS_LOGIN_DAYCOUNT" );

		// Both parts start hidden, and SetVisible decides whether they appear.
		uiUtil.SetActive(dayUI, false);
		uiUtil.SetDepth(dayUIInst, DepthDayUI);


		// スタンプ.
		Transform stampUIInst = null;
		if (stampUI != null)
		{
			if(stampUI.gameObject == null)
			{
				stampUIInst = stampUI.Instantiate(m_transform).transform;
				stampUIInst.localPosition = new UnityEngine.Vector3(0.0f, StampUIOffsetY, 0);
			}
			else
			{
				stampUIInst = stampUI.transform;
			}
			// Animations are registered on every call, whether the instance is new or reused.
			uiUtil.InitAnim(stampUIInst, null, new string[]{ "open", "close", "idle", "idle2", "idle_out"});		// [1406270323-12]
		}

		uiUtil.SetActive(stampUIInst, false);
		uiUtil.SetDepth(stampUIInst, DepthStampUI);
	}
	
	public void Stamp()
	{
		if (stampUI == null)
		{
			return;
		}

		// Recording the flag lets a later SetVisible(true) keep the stamp shown in its idle2 pose.
		rewardData.bStamp = true;
		uiUtil.PlayAnim(stampUI.transform, "open");		// [1406270323-12]
	}

	protected override void SetVisible(bool visible)
	{
        if (m_visible == visible) return;
        m_visible = visible;

		if (iconUI != null)
		{
			if (visible)
			{
				iconUI.Disp();
			}
			else
			{
				iconUI.DispOff();
			}
		}

		bool bActive = visible && rewardData.day > 0;		// 日数の上ない場合は表示しない.
		uiUtil.SetActive(dayUI, bActive);
		
		// Shown only for a stamped reward whose stamp prefab was loaded, resting on the idle2
		// animation.
		bActive = rewardData.bStamp && visible && stampUI != null;
		uiUtil.SetActive(stampUI, bActive);
		if (bActive)
		{
			uiUtil.PlayAnim(stampUI.transform, "idle2");		// [1406270323-12]
		}
	}

	public void Load()
	{
		if (iconUI == null)
		{
			iconUI = AddLayout<euiLoginIconItem>(m_transform);
			iconUI.Load();

			// The reward icon is drawn at 90% size inside this cell.
			iconUI.transform.localScale = Vector3.one * 0.9f;
		}

		if (dayUI == null)
		{
			dayUI = LoadObject(LoginDayUI);
		}

		if (stampUI == null)
		{
			stampUI = LoadObject(LoginStampUI);
		}

		LoadExtendSprites();
	}

	public override void Unload()
	{
		if (iconUI != null)
		{
			iconUI.Unload();
			iconUI = null;
		}

		if (dayUI != null)
		{
            UnloadObject( ref dayUI );
		}

		if (stampUI != null)
		{
            UnloadObject( ref stampUI );
		}

		UnloadExtendSprites();

		base.Unload();
	}

	/*===============================================
	 * 以下オーバーライド
	 ===============================================*/
    public override bool isLoaded
    {
        get
        {
            // Parts that were never created are skipped, but the frame sprite must always be
            // loaded.
            if (iconUI != null && !iconUI.isLoaded)
            {
				return false;
            }
			
			if (dayUI != null && !dayUI.isLoaded)
			{
				return false;
			}
			
			if (stampUI != null && !stampUI.isLoaded)
			{
				return false;
			}

			if (!IsLoadedExtendSprites())
			{
				return false;
			}

            return true;
        }
    }
    
    public override bool isError
    {
        get
        {
            // 1つでも失敗していたら失敗とする.
            if( iconUI != null && iconUI.isError ) return true;
            if( dayUI != null && dayUI.isError ) return true;
            if( stampUI != null && stampUI.isError ) return true;
            return false;
        }
    }

    public override void ChangeLoadPriority( int pri )
    {
		if (iconUI != null)
		{
			iconUI.ChangeLoadPriority(pri);
		}

		if (dayUI != null)
		{
            dayUI.ChangeLoadPriority( pri );
		}

		if (stampUI != null)
		{
            stampUI.ChangeLoadPriority( pri );
		}
	}

	private void LoadExtendSprites()
	{
		// The frame sprite is loaded together with the other parts and is counted in isLoaded.
		LoadSprite(IconFrameName);
	}

	private bool IsLoadedExtendSprites()
	{
		if (!IsLoadedSprite(IconFrameName))
		{
			return false;
		}
		return true;
	}

	private void UnloadExtendSprites()
	{
		UnloadSprite(IconFrameName);
	}
}
