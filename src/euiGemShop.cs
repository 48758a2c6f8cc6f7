/*
 * Runs the gem shop screen: it loads the title, popup, list-panel and window prefabs, wires
 * references to their widgets, and opens one child scene (list, buy, birth input, parent check,
 * legal, stamina, expand or completion) chosen by nowWindow. WaitVisible is the main driver: it
 * refreshes the product database from the server, asks PurchaseMng for store prices and unfinished
 * transactions, settles or cancels server transaction IDs, waits for the player's age, and then
 * calls Open. A purchase runs PurchaseReady → PurchaseAction → PurchaseActionCB →
 * SendServerDeposit → SendServerDepositCB → PurchaseFinalize → PurchaseComplete, each step started
 * from the previous step's callback. Every failure goes through PurchaseChancelError, which shows
 * one dialog and then either reopens a stamina/expand window or ends the scene. transID uses
 * -99999 to mean "no transaction", and chancelCb is true while a cancel or error dialog is up,
 * which pauses timeouts and suppresses other dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Child scenes opened from here get a back-reference through m_parent and drive the purchase by
/// calling this scene's public methods.
/// </summary>
public class euiGemShop : euiScene
{
	public new class TITLE{

		public GameObject parent;
		public GameObject obj;
		public Transform anim;
		public EarthUILabel label;
	}

	/// <summary>
	/// In most Init methods offset and btn point to the same GameObject.
	/// </summary>
	public new class BTN{

		public GameObject offset;
		public GameObject btn;
		public EarthUILabel label;
		public EarthUISprite spr;
	}

	/// <summary>
	/// The label and btn lists are filled by Add in a fixed order in each InitWin method, so an
	/// index always means the same widget for a given window.
	/// </summary>
	public new class WIN{

		public Transform trans;
		public GameObject offset;
		public Transform anim;
		public EarthUISprite sprWin1;
		public EarthUISprite sprWin2;
		public ICON icon;
		public List<EarthUILabel> label;
		public List<BTN> btn;
	}

	/// <summary>
	/// The declaration order is part of the logic: WaitVisible, SetActiveAllObject, Open2 and
	/// GetProductListCB compare values with &lt;, &lt;=, &gt; and &gt;=. For example, "nowWindow
	/// &gt;= LIST" covers BUY, COMPLITE and all later values, and "&gt;= FINALIZE_ONLY" also covers
	/// FINALIZE_ONLY_OPEN and LIST_NORESET. Inserting or reordering members changes those ranges.
	/// </summary>
	public enum eWIN{
		NONE,
		STAMINA,
		EXPAND,
		INPUTBIRTH,
		LIST,
		BUY,
		COMPLITE,
		PARENTCHECK,
		LEGAL1,
		LEGAL2,
		ALL,
		FINALIZE_ONLY,           // Purchase状態をIdolにして戻ってくるためのモード。購入後予期せぬ遷移の場合、これを呼ぶ。
		FINALIZE_ONLY_OPEN,      // 上記のためのモードでFinalizePurchaseを呼んだ後Viewを開く。
		LIST_NORESET,
	}

	public new class PANEL{

		public GameObject offset;
		public BTN btn;
		public ICON icon;
		public EarthUILabel jemNum;
		public EarthUILabel jemMsg;
		public EarthUILabel jemPrice;
	}

	public new class ICON{

		public EarthUISprite spr;
		public EarthUISprite sprBack;
		public EarthUILabel label;
	}

    /// <summary>
    /// Invoked once in FinalizeScene and then cleared, so it cannot fire twice for one close.
    /// </summary>
    public Action m_closeCB;
	/// <summary>
	/// Decides which child scene Open2 shows and which loading steps WaitVisible runs. The open
	/// methods rewrite it to redirect, for example LIST to INPUTBIRTH when the age is unknown.
	/// </summary>
	public eWIN nowWindow = eWIN.NONE;
	/// <summary>
	/// Set in SceneMain right after Load; WaitVisible does not go past its first wait until this is
	/// true.
	/// </summary>
	public bool isLoadStart = false;
	/// <summary>
	/// True once Init has built all widget references. SetActiveAllObject does nothing before that.
	/// </summary>
	public bool isLoadComp = false;
	/// <summary>
	/// Gate flag: WaitVisible waits for it in the LIST path. Every exit of the purchase or cancel
	/// flow sets it back to true.
	/// </summary>
	public bool isPurchaseComp = false;

	/// <summary>
	/// Each of these properties reads dbVariableMast on every access and returns 0 when the key is
	/// absent, so a missing ADULT value makes every known age count as adult.
	/// </summary>
	public int ADULT{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("PLAYER_AGE_ADULT",0);}}
	public int CHILD{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("PLAYER_AGE_CHILD",0);}}
	public int COST_STAMINA{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("STAMINA_GEM_COST",0);}}
	public int COST_EXPAND{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EXPAND_GEM_COST",0);}}
	public int MAX_GEM{get{return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_GEM_MAX",0);}}
	public int MAX_EQUIP{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EQUIP_MAX",0);}}
	public int MAX_SKILL{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_SKILLORB_MAX",0);}}
	public int MAX_UP_EQUIP{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EXPAND_EQUIP_NUM",0);}}
	public int MAX_UP_SKILL{get{ return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EXPAND_SKILLORB_NUM",0);}}


    /// <summary>
    /// Render queue captured in SceneMain. WaitVisible and PurchaseComplete set renderQueue to this
    /// value or to this value + 100.
    /// </summary>
    int oldRender = 0;
	euiScene m_fadeScene = null;
	/// <summary>
	/// Count of FadeOut calls on this scene not yet undone by FadeIn. FadeSetting keeps it at 0 or
	/// 1.
	/// </summary>
	int fadeCount = 0;
	/// <summary>
	/// Same count for the separate overlay scene held in m_fadeScene.
	/// </summary>
	int fadeCountAddScene = 0;
	/// <summary>
	/// Top-status render queue saved when the shop becomes visible and restored when it hides. 0
	/// makes SetVisible restore the defaults instead.
	/// </summary>
	int m_renderQueueTopStatus = 0;


	/// <summary>
	/// Store-side product info keyed by productId. Null means not fetched yet; WaitVisible polls
	/// for it to become non-null.
	/// </summary>
	Dictionary<string, PurchaseMng.ProductInfoStruct> m_productInfoList;

	entityProduct entityPurchase;
	bool m_touchUI = true;
	PurchaseMng.PurchaseInfoStruct ReceiptInfo;
	/// <summary>
	/// -99999 means no server transaction is held. Positive values come from ShopReadyForDeposit or
	/// from an unfinished store purchase. SendServerDeposit clears it right after sending.
	/// </summary>
	long transID = -99999;
	/// <summary>
	/// -1 means unknown. WaitVisible may set 0 for a registered user so that its waits on
	/// "playerAge &lt; 0" do not block. UserChargeInfoCB and SetPlayerAge write the real value.
	/// </summary>
	int playerAge = -1;
	int monthlySum = 0;
	/// <summary>
	/// Default monthly limit until UserChargeInfoCB writes the server value. It is compared with
	/// monthlySum only for players under ADULT.
	/// </summary>
	int monthlySumLimit = 5000;
	bool parentCheck = false;
	bool familiyShare = false;

	public TITLE m_title = new TITLE();
	public WIN m_winList = new WIN();
	public WIN m_winUtil1 = new WIN();
	public WIN m_winUtil2 = new WIN();
	public WIN m_winBuy1 = new WIN();
	public WIN m_winBuy2 = new WIN();
	public WIN m_winBirthInput = new WIN();
	public WIN m_winBirthCheck = new WIN();
	public WIN m_winParent = new WIN();
	public WIN m_winSelect = new WIN();
	public WIN m_winExpand = new WIN();
	public WIN m_winExpand2 = new WIN();
	public WIN m_winStamina = new WIN();
	public WIN m_winStamina2 = new WIN();
	public PANEL m_product = new PANEL();

	bool m_dontChaneclTransId = true;				// AndroidにてActiveな取引IDを情報よりキャンセルしないようにするためのフラグ

	nguiObject m_nguiTitle = null;
	nguiObject m_nguiPanel = null;
	nguiObject m_nguiWin = null;
	nguiObject m_nguiPopup = null;

	/// <summary>
	/// Each IEnumerator handle is non-null only while its coroutine is registered with
	/// CoroutineMng. The Start methods use it to avoid running two copies.
	/// </summary>
	IEnumerator m_SceneMain2Cor = null;
	IEnumerator m_WaitVisibleCor = null;

	/// <summary>
	/// Seconds accumulated by TimeOut while waiting on PurchaseMng.
	/// </summary>
	float m_timeOut;
	/// <summary>
	/// Set when WaitVisible has just fetched the store item list, so the next Open skips a second
	/// maintenance request. Open clears it again.
	/// </summary>
	bool mainteCheck = false;

	euiGemShopLegal m_legalWin = null;

	public PurchaseMng.PurchaseInfoStruct[] m_unfinishedList;				// 購入途中のリスト
	/// <summary>
	/// True when this session found unfinished store transactions. PurchaseComplete then shows an
	/// extra notice after the completion screen.
	/// </summary>
	bool m_unfinishflag;

	IEnumerator m_ChancelTransIdListCor = null;
	/// <summary>
	/// Polled by WaitVisible while a single ShopCancel is in flight; ChancelTransIdSingleCb clears
	/// it.
	/// </summary>
	bool m_waitChancelTID = false;

	/// <summary>
	/// Set by PurchaseFinalize. PurchaseActionCB uses it to choose between the retry message and
	/// the purchase-failed message.
	/// </summary>
	bool nowFinalize = false;
	/// <summary>
	/// True while a cancel or error dialog is waiting for OK. While it is true TimeOut does not
	/// count, the error coroutine waits, and the check methods do not open their own dialogs.
	/// </summary>
	bool chancelCb = false;

	IEnumerator m_PCEor = null;
	IEnumerator m_CheckMaintenaceCor = null;
	/// <summary>
	/// Continuation that CheckMaintenaceCB runs only after a successful store item list request.
	/// </summary>
	Action m_mainteCB = null;

	public Dictionary<string, PurchaseMng.ProductInfoStruct> GetProductInfoDictionary()
	{
		return m_productInfoList;
	}

	// 購入する商品をセット
	public void SetBuyEntityPurchase(string dbId)
	{
		// If dbId is not found, entityPurchase becomes null. PurchaseReady2, GetSereverTransaction
		// and the deposit steps all treat null as an error.
		entityPurchase = SingletonMonoBehaviour<dbProduct>.instance.Get(dbId);
		if(entityPurchase == null)
		{
			return;						// 商品dbが無いなら購入できず
		}
	}

	public entityProduct GetBuyEntityPurchase()
	{
		return entityPurchase;
	}
	
	// 購入情報をセット
	public bool SetRecipetInfo(PurchaseMng.PurchaseInfoStruct info)
	{
		// ReceiptInfo is stored even when no product matches, so SendServerDeposit can still read
		// its receipt fields.
		ReceiptInfo = info;
		
		Dictionary<string, entityProduct> dic = SingletonMonoBehaviour<dbProduct>.instance.GetDictionary();
		if(dic == null)
		{
			return false;
		}
		if(dic.Count < 1)
		{
			return false;
		}
		foreach(entityProduct ep in dic.Values)
		{
			// Products are matched by comparing the hash codes of the productId strings. The first
			// match in dictionary order becomes entityPurchase.
			if(ep.productId.GetHashCode() == ReceiptInfo.productId.GetHashCode())
			{
				entityPurchase = ep;
				return true;
			}
		}
		return false;
	}

	public PurchaseMng.PurchaseInfoStruct GetRecipetInfo()
	{
		return ReceiptInfo;
	}

	// サーバー側に、生年月日を送る(年月mm）
	public bool SetPlayerAgeServer(CBCommData cb, int year, int month)
	{
		// SetPlayerAge writes playerAge before checking the input, so a rejected date still
		// overwrites the stored age.
		if(SetPlayerAge(year, month) == false)
		{
			return false;
		}

		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		if(user == null)
		{
			return false;
		}
		// Only an unregistered user's birth date is sent to the server. Otherwise cb runs at once
		// with an empty CommData, so the caller continues along the same path either way.
		if(user.isBirthYearMonthRegistered == 0)
		{	// Session先がReigsterBirthなら呼ぶ
			SingletonMonoBehaviour<SessionMng>.instance.UserRegisterBirthYearMonth(cb, year, month);
		}else{
			CommData comm = new CommData();
			cb(comm);
		}
		return true;
	}

	public bool SetPlayerAge(int year, int month, bool checkOnly = false)
	{
		// The birthday counts as passed only when the current month is strictly later than the
		// birth month. With current month 6: birth month 5 gives currentYear - year, and birth
		// month 6 or 7 gives currentYear - year - 1. The range checks run after the assignment, so
		// month 13 still sets playerAge before returning false.
		DateTime dateTime = EarthUtil.NowDateTime();
		if(dateTime.Month > month)
		{
			playerAge = dateTime.Year - year;
		}else{
			playerAge = dateTime.Year - year - 1;
		}

		if( month < 1 || month > 12 ){ return false; }
		if( year < 1900 || playerAge < 0 ){ return false; }
		return true;
	}

	public int GetPlayerAge()
	{
		return playerAge;
	}

	public void SetMonthlySum(int sum)
	{
		monthlySum = sum;
	}

	public int GetMonthlySum()
	{
		return monthlySum;
	}

	public void SetMonthlySumLimit(int sum)
	{
		monthlySumLimit = sum;
	}

	public int GetMonthlySumLimit()
	{
		return monthlySumLimit;
	}

	public void SetParentCheck(bool check)
	{
		parentCheck = check;
	}

	public void SetFamiliyShare(bool flag)
	{
		familiyShare = flag;
	}
	
	public bool GetFamiliyShare()
	{
		return familiyShare;
	}

	protected override void FinalizeScene()
	{
		// All coroutines are stopped before Close and Unload, so none of them runs against windows
		// or prefabs that are being released.
		StopVisible();
		StopMain();
		StopCheckMaintenace();
		StopPurchaseChancelErrorCor();

		Close();
		Unload();

		// A purchase step may have left sessionWaiting set, so it is cleared here whatever state
		// the flow ended in.
		SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = false;

        if (m_closeCB != null)
        {
            m_closeCB();
            m_closeCB = null;
        }

		// Both fade counters are run back to zero so no FadeOut on this scene or its overlay stays
		// unbalanced after the scene ends.
		FadeOnlySceneDisp(false);
		FadeSetting(false);
		m_isPlay = false;
		SystemUtil.RunFullGC();
	}

	public void FadeSetting(bool valid)
	{
		// First undoes every outstanding FadeOut, then applies at most one new one. Calling
		// FadeSetting(true) twice leaves fadeCount at 1, not 2.
		FadeOnlySceneDisp(false);
		while(fadeCount > 0)
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
			fadeCount--;
		}
		if(valid)
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
			fadeCount++;
		}
	}

	public void Unload()
	{
		// The panel and window prefabs are never loaded in FINALIZE_ONLY mode. UnloadObject takes
		// ref, so each field can be cleared by it.
		UnloadObject(ref m_nguiWin);
		UnloadObject(ref m_nguiPanel);
		UnloadObject(ref m_nguiTitle);
		UnloadObject(ref m_nguiPopup);
	}

	public void ChangeLoadPriority(int pri)
	{
		// Null checks are needed because FINALIZE_ONLY mode loads only the title and popup
		// prefabs.
		if( m_nguiWin != null){ euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);}
		if( m_nguiPanel != null){ euiLayoutBase.ChangeLoadPriority(m_nguiPanel, pri);}
		if( m_nguiTitle != null){ euiLayoutBase.ChangeLoadPriority(m_nguiTitle, pri);}
		if( m_nguiPopup != null){ euiLayoutBase.ChangeLoadPriority(m_nguiPopup, pri);}
	}

	protected override IEnumerator SceneMain()
	{
		m_isPlay = true;

		// isInit stays false until SceneMain2 finishes Init, and WaitVisible waits on it before
		// opening any window.
		isInit = false;

        oldRender = renderQueue;

		m_touchUI = true;

		Load();
		isLoadStart = true;
		StartMain();

		yield break;
	}

	public void StartMain()
	{
		if(m_SceneMain2Cor == null)
		{
			// Loading finishes asynchronously, so SceneMain returns at once and this coroutine
			// polls the prefabs.
			m_SceneMain2Cor = SceneMain2();
			CoroutineMng.Start(m_SceneMain2Cor);
		}
	}
	
	public void StopMain()
	{
		if(m_SceneMain2Cor != null)
		{
			CoroutineMng.Stop(m_SceneMain2Cor);
			m_SceneMain2Cor = null;
		}
	}

	IEnumerator SceneMain2()
	{
		// Waits for the same prefab set that Load requested, which relies on nowWindow still
		// having the value it had when Load ran.
		while(!m_nguiTitle.isLoaded || !m_nguiPopup.isLoaded)
		{
			yield return null;
		}
		if(nowWindow != eWIN.FINALIZE_ONLY)
		{
			while(!m_nguiWin.isLoaded || !m_nguiPanel.isLoaded)
			{
				yield return null;
			}
		}

		Init();
		isInit = true;
		yield break;
	}
	
	void Load()
	{
		// The null checks let Load be called again without loading a prefab twice. FINALIZE_ONLY
		// stops after the two prefabs its completion popup needs.
		if(m_nguiTitle == null)
		{ m_nguiTitle = LoadObject("Jem_Shop_Title_UI");}
		if(m_nguiPopup == null)
		{ m_nguiPopup = LoadObject("Jem_Popup_UI2");}

		if(nowWindow == eWIN.FINALIZE_ONLY)
		{
			return;
		}

		if(m_nguiPanel == null)
		{ m_nguiPanel = LoadObject("Jem_Shop_List");}
		if(m_nguiWin == null)
		{ m_nguiWin = LoadObject("Jem_Shop_UI");}
	}
	
	void Init()
	{
		m_dontChaneclTransId = true;
		// Instantiate must run before the InitWin methods, because those methods look up child
		// paths under the instantiated transforms.
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		m_nguiTitle.Instantiate(m_transform);
		m_nguiPopup.Instantiate(m_transform);
		uiUtil.SetActive(m_nguiTitle, true);
		uiUtil.SetActive(m_nguiPopup, true);

		InitTitle( );
		InitWinUtil1();
		InitWinUtil2();
		InitWinBuy1();
		InitWinBuy2();
		InitWinBirthInput();
		InitWinBirthCheck();
		InitWinParent();
		InitWinSelect();
		InitWinExpand();
		InitWinExpand2();
		InitWinStamina();
		InitWinStamina2();

		if(nowWindow != eWIN.FINALIZE_ONLY)
		{
			m_nguiPanel.Instantiate(m_transform);
			m_nguiWin.Instantiate(m_transform);
			uiUtil.SetActive(m_nguiPanel, true);
			uiUtil.SetActive(m_nguiWin, true);

			InitPanel();
			InitWinList( );
		}

		isLoadComp = true;

		// Every popup starts hidden and every child scene except the list and the stamina/expand
		// windows is closed. Open2 later shows only the one selected.
		SetActiveAllObject(false, true);
		Close(false, false);
	}

	void InitTitle( )
	{
		Transform trans = m_nguiTitle.transform;
		m_title.parent = m_nguiTitle.gameObject;
		m_title.obj = euiLayoutBase.FindGameObject(trans, "Offset");
		m_title.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Offset/Label");
		// FindComponent is given a null path, so it searches from the title root itself; that
		// root's Animator is switched off.
		euiLayoutBase.FindComponent<Animator>(trans, null).enabled = false;
	}

	void InitPanel( )
	{
		Transform trans = m_nguiPanel.transform;
		m_product.offset = trans.gameObject;

		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Btn_Buy");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "label_Buy");
		m_product.btn = btn;

		m_product.icon = new ICON();
		m_product.icon.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Jem_List/Jem_Set/Chara_Img");
		m_product.icon.sprBack = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Jem_List/Jem_Set/Chara_Img_Back");
		m_product.icon.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Jem_List/Jem_Set/Num_Label");

		m_product.jemNum = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Jem_List/List/Name01_Label");
		m_product.jemMsg = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Jem_List/List/Name02_Label");
		m_product.jemPrice = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Jem_List/List/Name03_Label");

		// Switches off the collider on the product row container inside the panel.
		euiLayoutBase.FindComponent<BoxCollider>(trans, "Jem_List").enabled = false;
	}

	void InitWinList( )
	{
		Transform trans = m_nguiWin.transform;
		m_winList.trans = trans;
		m_winList.offset = euiLayoutBase.FindGameObject(trans, "Offset");
		m_winList.anim = trans;
		m_winList.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Jem_Shop_list/Window_1");
		m_winList.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Jem_Shop_list/Window_2");
		m_winList.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Back");
		// The back button is moved in code, so its prefab position is overridden.
		btn.offset.transform.localPosition = new Vector3(-192, -268);
		btn.btn = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Back");
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Btn_Back");
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Offset/Btn_Back/Label");
		m_winList.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Obj/Btn_AllLeave");
		btn.btn = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Obj/Btn_AllLeave");
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Btn_Obj/Btn_AllLeave");
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Offset/Btn_Obj/Btn_AllLeave/label_Leave");
		m_winList.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Obj/Btn_AllOk");
		btn.btn = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Obj/Btn_AllOk");
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Btn_Obj/Btn_AllOk");
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Offset/Btn_Obj/Btn_AllOk/label_Ok");
		m_winList.btn.Add(btn);

		// A copy of the title's Offset object becomes the list window's heading. It is parented to
		// Window_1, moved down 66 units and drawn at double scale.
		TITLE titleLabel = new TITLE();
		titleLabel.obj = Instantiate(m_title.obj) as GameObject;
		titleLabel.label = euiLayoutBase.FindComponent<EarthUILabel>(titleLabel.obj.transform, "Label");
		uiUtil.SetParent(titleLabel.obj, m_winList.sprWin1.gameObject);
		uiUtil.SetActive(titleLabel.obj, true);
		uiUtil.SetLabelMsg(titleLabel.label, "SYS_MENU_GSP_0001");
		titleLabel.obj.transform.localPosition = new Vector3(0, -66);
		titleLabel.obj.transform.localScale = new Vector3(2, 2);
	}

	void InitWinUtil1( )
	{
		Transform trans = m_nguiPopup.transform;
		// anim points at the shared popup root, while offset is this window's own popup node.
		// trans is then reassigned so the paths below are relative to that node.
		m_winUtil1.anim = trans;
		m_winUtil1.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_004");
		trans = m_winUtil1.offset.transform;
		m_winUtil1.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_Win");
		m_winUtil1.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_InsideWin");
		m_winUtil1.label = new List<EarthUILabel>();
		m_winUtil1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "label_Txt"));
		m_winUtil1.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Btn_Ok");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "label_Ok");
		m_winUtil1.btn.Add(btn);
	}

	void InitWinUtil2( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winUtil2.anim = trans;
		m_winUtil2.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_003");
		trans = m_winUtil2.offset.transform;
		m_winUtil2.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_Win");
		m_winUtil2.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_InsideWin");
		m_winUtil2.label = new List<EarthUILabel>();
		m_winUtil2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "label_Txt2"));
		m_winUtil2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "label_Txt"));
		m_winUtil2.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Btn_Ok");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "label_Ok");
		m_winUtil2.btn.Add(btn);
	}

	void InitWinBuy1( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winBuy1.anim = trans;
		m_winBuy1.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_001");
		trans = m_winBuy1.offset.transform;
		m_winBuy1.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_Win");
		m_winBuy1.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_InsideWin");
		m_winBuy1.icon = new ICON();
		m_winBuy1.icon.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Jem_Set/Chara_Img");
		m_winBuy1.icon.sprBack = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Jem_Set/Chara_Img_Back");
		m_winBuy1.icon.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Jem_Set/Num_Label");
		m_winBuy1.label = new List<EarthUILabel>();
		// Label indices 0–8 follow this Add order. Code that fills these labels depends on it.
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Break_Label"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem01_Label"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem01_Label/Num_Label"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem01_Label/Static_Label"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem02_Label"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem02_Label/Num_Label"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set/label_Txt01"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set/label_Txt02"));
		m_winBuy1.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set/label_Txt03"));
		m_winBuy1.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		// Repositioned here the same way as the other back buttons.
		btn.offset.transform.localPosition = new Vector3(-194, -251);
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winBuy1.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winBuy1.btn.Add(btn);
	}

	void InitWinBuy2( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winBuy2.anim = trans;
		m_winBuy2.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_007");
		trans = m_winBuy2.offset.transform;
		m_winBuy2.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_Win");
		m_winBuy2.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_InsideWin");
		m_winBuy2.icon = new ICON();
		m_winBuy2.icon.spr = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Gem_Set/Chara_Img");
		m_winBuy2.icon.sprBack = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Gem_Set/Chara_Img_Back");
		m_winBuy2.icon.label = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Gem_Set/Num_Label");
		m_winBuy2.label = new List<EarthUILabel>();
		m_winBuy2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Break_Label"));
		m_winBuy2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem01_Label"));
		m_winBuy2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem01_Label/Num_Label"));
		m_winBuy2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem01_Label/Static_Label"));
		m_winBuy2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem02_Label"));
		m_winBuy2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem02_Label/Num_Label"));
		m_winBuy2.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		// Same back-button override, with a different y offset for this popup.
		btn.offset.transform.localPosition = new Vector3(-194, -132);
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winBuy2.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Buy");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Buy_Label");
		m_winBuy2.btn.Add(btn);
	}

	void InitWinBirthInput( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winBirthInput.anim = trans;
		m_winBirthInput.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_002");
		trans = m_winBirthInput.offset.transform;
		m_winBirthInput.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_1");
		m_winBirthInput.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_2");
		m_winBirthInput.label = new List<EarthUILabel>();
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Txt01_Label"));
		// This window's texts are set once at Init, so values read here, such as CHILD and ADULT,
		// are not refreshed while the scene stays loaded.
		uiUtil.SetLabelMsg(m_winBirthInput.label[0], "SYS_MENU_GSP_0102");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Txt02_Label"));
		uiUtil.SetLabelMsg(m_winBirthInput.label[1], "SYS_MENU_GSP_0103B");
		m_winBirthInput.label[1].pivot = UIWidget.Pivot.Left;
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Label01"));
		uiUtil.SetLabelMsg(m_winBirthInput.label[2], "SYS_MENU_GSP_0104");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Label02"));
		uiUtil.SetLabelText(m_winBirthInput.label[3], SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MENU_GSP_0105")+SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MENU_GSP_0106"));
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set03/Txt03A_Label"));
		// InsertMsg must come right before the SetLabelMsg it feeds, because the same keys ("age",
		// "num") are reused for later labels. If CHILD were 15, this line would show 16.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("age", CHILD+1);
		uiUtil.SetLabelMsg(m_winBirthInput.label[4], "SYS_MENU_GSP_0107");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set03/Txt03B_Label"));
		// The amounts are fixed strings inserted as text; they are not read from monthlySumLimit.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", "5,000");
		uiUtil.SetLabelMsg(m_winBirthInput.label[5], "SYS_MENU_GSP_0110");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set03/Txt04A_Label"));
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("age", CHILD+1);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("age2", ADULT);
		uiUtil.SetLabelMsg(m_winBirthInput.label[6], "SYS_MENU_GSP_0109");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set03/Txt04B_Label"));
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", "30,000");
		uiUtil.SetLabelMsg(m_winBirthInput.label[7], "SYS_MENU_GSP_0110");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set03/Txt05A_Label"));
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("age", ADULT);
		uiUtil.SetLabelMsg(m_winBirthInput.label[8], "SYS_MENU_GSP_0108");
		m_winBirthInput.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set03/Txt05B_Label"));
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("age", CHILD);
		uiUtil.SetLabelMsg(m_winBirthInput.label[9], "SYS_MENU_GSP_0111");
		m_winBirthInput.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Btn_Back");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Label");
		m_winBirthInput.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winBirthInput.btn.Add(btn);
	}

	void InitWinBirthCheck( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winBirthCheck.anim = trans;
		m_winBirthCheck.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_005");
		trans = m_winBirthCheck.offset.transform;
		m_winBirthCheck.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_1");
		m_winBirthCheck.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_2");
		m_winBirthCheck.label = new List<EarthUILabel>();
		m_winBirthCheck.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Txt01_Label"));
		uiUtil.SetLabelMsg(m_winBirthCheck.label[0], "SYS_MENU_GSP_0112");
		m_winBirthCheck.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Txt02_Label"));
		uiUtil.SetLabelMsg(m_winBirthCheck.label[1], "SYS_MENU_GSP_0103");
		m_winBirthCheck.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/ID_Win/label_ID"));
		uiUtil.SetLabelMsg(m_winBirthCheck.label[2], "SYS_MENU_GSP_0111");
		m_winBirthCheck.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winBirthCheck.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winBirthCheck.btn.Add(btn);
	}

	void InitWinParent( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winParent.anim = trans;
		m_winParent.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_006");
		trans = m_winParent.offset.transform;
		m_winParent.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_1");
		m_winParent.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_2");
		m_winParent.label = new List<EarthUILabel>();
		m_winParent.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Txt01_Label"));
		m_winParent.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		btn.offset.transform.localPosition = new Vector3(-194, -128);
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winParent.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winParent.btn.Add(btn);
	}

	void InitWinSelect( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winSelect.anim = trans;
		m_winSelect.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_008");
		trans = m_winSelect.offset.transform;
		m_winSelect.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_1");
		m_winSelect.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_2");
		m_winSelect.label = new List<EarthUILabel>();
		m_winSelect.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Txt02_Label"));
		m_winSelect.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Txt01_Label"));
		m_winSelect.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winSelect.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winSelect.btn.Add(btn);
	}

	void InitWinExpand( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winExpand.anim = trans;
		m_winExpand.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_009");
		trans = m_winExpand.offset.transform;
		m_winExpand.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_1");
		m_winExpand.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_2");
		m_winExpand.label = new List<EarthUILabel>();
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "head_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem_Label/Num_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem_Label/Static_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Use_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Use_Label/Num_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Use_Label/Static_Label"));
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Txt01_Label"));
		// Both number backgrounds are resized to 760×80. The labels at indices 8, 9, 11 and 12 are
		// styled the same way, so their positions in the list must stay as added.
		euiLayoutBase.FindComponent<EarthUISprite>(trans, "Info_Set01/Num_Obj/Background").SetDimensions(760, 80);
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Num_Obj/Base_Label"));
		m_winExpand.label[8].color = Color.white;
		m_winExpand.label[8].SetDimensions(150, 24);
		m_winExpand.label[8].pivot = UIWidget.Pivot.Top;
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Num_Obj/Plus_Label"));
		m_winExpand.label[9].color = Color.white;
		m_winExpand.label[9].SetDimensions(150, 24);
		m_winExpand.label[9].pivot = UIWidget.Pivot.Top;
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Txt03_Label"));
		euiLayoutBase.FindComponent<EarthUISprite>(trans, "Info_Set02/Num_Obj/Background").SetDimensions(760, 80);
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Num_Obj/Base_Label"));
		m_winExpand.label[11].color = Color.white;
		m_winExpand.label[11].SetDimensions(150, 24);
		m_winExpand.label[11].pivot = UIWidget.Pivot.Top;
		m_winExpand.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Num_Obj/Plus_Label"));
		m_winExpand.label[12].color = Color.white;
		m_winExpand.label[12].SetDimensions(150, 24);
		m_winExpand.label[12].pivot = UIWidget.Pivot.Top;
		m_winExpand.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winExpand.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winExpand.btn.Add(btn);
	}

	void InitWinExpand2( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winExpand2.anim = trans;
		m_winExpand2.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_010");
		trans = m_winExpand2.offset.transform;
		m_winExpand2.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_1");
		m_winExpand2.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Window_2");
		m_winExpand2.label = new List<EarthUILabel>();
		m_winExpand2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "head_Label"));
		m_winExpand2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Txt01_Label"));
		m_winExpand2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set01/Num_Obj/Plus_Label"));
		m_winExpand2.label[2].color = Color.white;
		m_winExpand2.label[2].SetDimensions(200, 24);
		m_winExpand2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Txt03_Label"));
		m_winExpand2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Info_Set02/Num_Obj/Plus_Label"));
		m_winExpand2.label[4].color = Color.white;
		m_winExpand2.label[4].SetDimensions(200, 24);
		m_winExpand2.btn = new List<BTN>();
		BTN btn = new BTN();
		// Unlike the other two-button popups, index 0 here is Break and index 1 is Next.
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winExpand2.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Next");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Next_Label");
		m_winExpand2.btn.Add(btn);
	}

	void InitWinStamina( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winStamina.anim = trans;
		m_winStamina.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_011");
		trans = m_winStamina.offset.transform;
		m_winStamina.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_Win");
		m_winStamina.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_InsideWin");
		m_winStamina.label = new List<EarthUILabel>();
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/label_Txt2"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/label_Txt1"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem_Label"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem_Label/Num_Label"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Gem_Label/Static_Label"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Use_Label"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Use_Label/Num_Label"));
		m_winStamina.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "Buy_info/Use_Label/Static_Label"));
		m_winStamina.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Back");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Back_Label");
		m_winStamina.btn.Add(btn);
		btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Button_Break");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "Break_Label");
		m_winStamina.btn.Add(btn);
	}

	void InitWinStamina2( )
	{
		Transform trans = m_nguiPopup.transform;
		m_winStamina2.anim = trans;
		m_winStamina2.offset = euiLayoutBase.FindGameObject(trans, "Offset/Popup_012");
		trans = m_winStamina2.offset.transform;
		m_winStamina2.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_Win");
		m_winStamina2.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Message_InsideWin");
		m_winStamina2.label = new List<EarthUILabel>();
		m_winStamina2.label.Add(euiLayoutBase.FindComponent<EarthUILabel>(trans, "label_Txt"));
		m_winStamina2.btn = new List<BTN>();
		BTN btn = new BTN();
		btn.offset = euiLayoutBase.FindGameObject(trans, "Btn_Ok");
		btn.btn = btn.offset;
		btn.spr = euiLayoutBase.FindComponent<EarthUISprite>(btn.offset.transform, null);
		btn.label = euiLayoutBase.FindComponent<EarthUILabel>(btn.offset.transform, "label_Ok");
		m_winStamina2.btn.Add(btn);
	}

	protected override void SetVisible(bool visible)
	{
		// Acts only on a change of visibility, so repeated calls with the same value do nothing.
		if( m_visible != visible )
		{
			m_visible = visible;
			if( m_visible )
			{
				// The top status and stamina bars are lifted to this scene's default queue + 100
				// so they draw with the shop. Their previous queue is saved for later restore.
				int renderQueue = euiSceneRenderQueue.GetDefault<euiGemShop>() + 100;
				m_renderQueueTopStatus = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiTopStatus>();
				SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStatus>(renderQueue);
				SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStamina>(renderQueue);

				FadeSetting(true);
				
				StartVisible();
			}else{
				// A saved value of 0 means nothing was recorded, so the defaults are restored
				// instead.
				if( m_renderQueueTopStatus == 0)
				{
					SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiTopStatus>();
					SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiTopStamina>();
				}else{
					SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStatus>(m_renderQueueTopStatus);
					SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueue<euiTopStamina>(m_renderQueueTopStatus);
				}
				// Hiding the shop ends the whole scene.
				EndScene();
			}
		}
	}

	public void StartVisible()
	{
		// Any running WaitVisible is stopped first, so only one copy drives the screen at a time.
		StopVisible();
		if(m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
            if (m_WaitVisibleCor != null)
            {
                // ChangeColEnable only acts on a change of state, so calling true then false makes
                // the disable step run even when touch was already off. The list's colliders are
                // switched off too, until WaitVisible finishes.
                ChangeColEnableList(false);
                ChangeColEnable(true);
                ChangeColEnable(false);
            }
		}
	}

	public void StopVisible()
	{
		if(m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}


	// ここは列挙型の変数に入ってきた情報を処理し、次の制御に移す場所
	IEnumerator WaitVisible()
	{
		if(nowWindow != eWIN.FINALIZE_ONLY)
		{
			FadeSetting(true);
		}
		while(!isLoadStart)
		{
			yield return null;
		}
		ChangeLoadPriority(10);

		// Completion and gem-use windows skip the product refresh. Otherwise, if an error dialog
		// is already up, the flow only waits for it to close; if not, the store item list is
		// fetched and loaded into dbProduct.
		if(nowWindow != eWIN.COMPLITE && nowWindow != eWIN.EXPAND && nowWindow != eWIN.STAMINA)
		{
			if(Earth.Dialog.isError)
			{
				while(Earth.Dialog.isError)
				{
					yield return null;
				}
			}else{
				CommData data = SingletonMonoBehaviour<SessionMng>.instance.ShopGetStoreItemList(null);
				while(data.IsConnecting())
				{
					yield return null;
				}
				// handling true marks a failed request, which aborts with the store-list error
				// message.
				if(data.handling)
				{
					PurchaseChancelError(false, "ERROR_MENU_GSP_0011");
					yield break;
				}
				SingletonMonoBehaviour<dbProduct>.instance.UpdateFromJson(data.response);
				// Lets the Open below skip a second store item list request.
				mainteCheck = true;
			}
		}
		while(!isInit)
		{
			yield return null;
		}

		// NONE through LIST discard cached store info so it is fetched again. LIST_NORESET keeps
		// the cache and continues as plain LIST.
		if(nowWindow <= eWIN.LIST)
		{
			m_productInfoList = null;
		}else if(nowWindow == eWIN.LIST_NORESET)
		{
			nowWindow = eWIN.LIST;
		}

		if(nowWindow == eWIN.FINALIZE_ONLY)
		{	// 購入途中ロジック扱いと強制グレーアウト
			// Recovery-only path. It waits up to 60 s for store info, then waits until
			// ChancelTransIdList clears m_unfinishedList, which happens after each unfinished
			// purchase has been deposited or finalized.
			SetPurchaseInfoList();
			
			TimeOut(true);
			SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = true;
			while(m_productInfoList == null)
			{
				yield return null;
				if(TimeOut())
				{
					yield break;
				}
			}
			while(m_unfinishedList != null)
			{
				yield return null;
			}
			SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = false;
		}else{
			if(nowWindow == eWIN.NONE)
			{
				nowWindow = eWIN.LIST;
			}

			if(m_visible && chancelCb == false)
			{
				FadeOnlySceneDisp(true);
			}

			// For INPUTBIRTH and later windows with an unknown age: an unregistered user is sent
			// to birth input. A registered user gets playerAge 0, so the later waits on a negative
			// age do not block.
			if(nowWindow >= eWIN.INPUTBIRTH && playerAge < 0)
			{
				if(SingletonMonoBehaviour<dbUser>.instance.GetUser().isBirthYearMonthRegistered == 0)
				{// 生年月日が未登録
					nowWindow = eWIN.INPUTBIRTH;
				}else{
					playerAge = 0;			// UserChargeInfo送信中
				}
			}

			m_waitChancelTID = false;
			// When an earlier visit left an active transaction that may be cancelled, it is
			// cancelled on the server and the flow waits for the reply. transID is reset right
			// away so the ID is not reused.
			if(!m_dontChaneclTransId && transID > 0)
			{	// Androidならアクティブな取引IDが存在するなら、それをキャンセル取引する
				m_waitChancelTID = true;
				SingletonMonoBehaviour<SessionMng>.instance.ShopCancel(ChancelTransIdSingleCb, transID);
				transID = -99999;
				while(m_waitChancelTID)
				{
					yield return null;
				}
			}

			if(nowWindow >= eWIN.LIST)
			{																// 未完了の購入情報をSDKから取得(iOSの場合、トランザクション終了もやんないと次Purchaseできない)
				// Store info is fetched only when missing. The three waits cover the store reply
				// (with timeout), the handling of unfinished purchases, and the end of the
				// stale-ID cancel pass that sets isPurchaseComp.
				if(m_productInfoList == null)
				{
					isPurchaseComp = false;
					SetPurchaseInfoList();
					TimeOut(true);
					SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = true;
					while(m_productInfoList == null)
					{
						yield return null;
						if(TimeOut())
						{
							yield break;
						}
					}
					while(m_unfinishedList != null)
					{
						yield return null;
					}
					while(!isPurchaseComp)
					{
						yield return null;
					}
					SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = false;
				}
				// Arriving here without store info or a product database means the flow cannot
				// continue, so it ends with the retry message.
				if(m_productInfoList == null || SingletonMonoBehaviour<dbProduct>.instance.GetDictionary() == null)
				{
					PurchaseChancelError(true);
					yield break;
				}
			}

			if(nowWindow == eWIN.BUY && transID == -99999)
			{					// バックボタンでリストから購入画面に戻ってきた場合。サーバーから取引IDを再取得する必要がある
				// A buy screen reached again without a transaction needs a new server ID. The flow
				// stays here until GetSereverTransactionCB writes one.
				GetSereverTransaction();
				while(transID == -99999)
				{
					yield return null;
				}
			}
			
			if(nowWindow > eWIN.INPUTBIRTH)
			{
				// Windows after INPUTBIRTH need a known age (0 or more) before the buy limits can
				// be checked.
				while(playerAge < 0)
				{
					yield return null;
				}
			}

			// Opening waits until any cancel or error dialog has been dismissed.
			while(chancelCb)
			{
				yield return null;
			}

			if(m_visible)
			{
				// Windows after LIST draw 100 above the captured base queue so they sit over the
				// list scene.
				if(nowWindow > eWIN.LIST)
				{
					renderQueue = oldRender + 100;
				}
				else
				{
					renderQueue = oldRender;
				}
				FadeSetting(true);
			}
			Open();
		}

		// Touch is re-enabled and the handle is cleared here, which lets StartVisible start a
		// fresh run later.
		ChangeColEnable(true);
		m_WaitVisibleCor = null;
		yield break;
	}

    private void FadeOnlySceneDisp(bool disp)
    {
		if(disp)
		{
			if(m_fadeScene == null)
			{
				// The overlay is an extra euiGemShopLegal scene, renamed and drawn 100 above this
				// scene, and used only to carry a fade.
				m_fadeScene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopLegal>(-1);
				m_fadeScene.name = "euiGemShopFade";
			}
			m_fadeScene.renderQueue = renderQueue + 100;
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(m_fadeScene, 1.0f, 0.375f);
			fadeCountAddScene++;
		}else{
			if(m_fadeScene != null)
			{
				// Every FadeOut applied to the overlay is undone before the overlay scene is
				// ended.
				while(fadeCountAddScene > 0)
				{
					SingletonMonoBehaviour<nguiMng>.instance.FadeIn(m_fadeScene, 0.375f);
					fadeCountAddScene--;
				}
				m_fadeScene.EndScene();
			}
			m_fadeScene = null;
		}
    }

	public override bool IsActive()
	{
		return (m_visible && isInit);
	}

	public void SetActiveAllObject(bool active, bool listClose = false)
	{
		// Widget references exist only after Init, so an earlier call would dereference unset
		// fields.
		if(!isLoadComp)
		{
			return;
		}
		uiUtil.SetActive(m_title.obj, active);
		uiUtil.SetActive(m_winUtil1.offset, active);
		uiUtil.SetActive(m_winUtil2.offset, active);
		uiUtil.SetActive(m_winBuy1.offset, active);
		uiUtil.SetActive(m_winBuy2.offset, active);
		uiUtil.SetActive(m_winBirthInput.offset, active);
		uiUtil.SetActive(m_winBirthCheck.offset, active);
		uiUtil.SetActive(m_winParent.offset, active);
		uiUtil.SetActive(m_winSelect.offset, active);
		uiUtil.SetActive(m_winExpand.offset, active);
		uiUtil.SetActive(m_winExpand2.offset, active);
		uiUtil.SetActive(m_winStamina.offset, active);
		uiUtil.SetActive(m_winStamina2.offset, active);
		// For FINALIZE_ONLY and every later value, only the popups are toggled, because the list
		// window and panel may not be loaded.
		if(nowWindow >= eWIN.FINALIZE_ONLY)
		{
			return;
		}

		// Before LIST the list window follows active. From LIST on it stays shown while an
		// euiGemShopList scene exists, unless listClose is set. That scene is moved 100 below this
		// one when another window is on top.
		if(nowWindow < eWIN.LIST)
		{
			uiUtil.SetActive(m_winList.offset, active);
		}else{
			if(!listClose)
			{
				euiGemShopList list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopList>();
				if(list != null)
				{
					if(nowWindow != eWIN.LIST)
					{
						list.renderQueue = renderQueue - 100;
					}
					uiUtil.SetActive(m_winList.offset, true);
				}
			}else{
				uiUtil.SetActive(m_winList.offset, false);
			}
		}
		uiUtil.SetActive(m_product.offset, active);
	}

	// 60秒
	bool TimeOut(bool reset = false)
	{
		// reset starts a new 60 s window. Each call adds one frame's deltaTime, so callers must
		// call it once per frame from a wait loop. At 60 fps the limit is reached after about 3600
		// frames.
		if(reset)
		{
			m_timeOut = Time.deltaTime;
			m_timeOut = 0;
		}
		float justBeforeTime = m_timeOut;
		m_timeOut += Time.deltaTime;
		// Time spent while a cancel dialog is up is not counted: the counter is rolled back to its
		// previous value.
		if(chancelCb)
		{
			m_timeOut = justBeforeTime;
			return false;
		}
		if(m_timeOut > 60)
		{												// あんまりPurchaseに時間が掛かる場合はエラー扱い。
			// Reports the retry error once and returns true, so the caller leaves its coroutine.
			PurchaseChancelError(true);
			return true;
		}
		return false;
	}

	public void Open()
	{
		// Closes every child scene except the list and the stamina/expand windows, and hides all
		// popups before showing the chosen one.
		Close(false, false);
		SetActiveAllObject(false);
		// The maintenance check is skipped when WaitVisible has just fetched the store list, and
		// for the completion and gem-use windows. In every other case Open2 runs only after the
		// check succeeds.
		if(!mainteCheck && (nowWindow != eWIN.COMPLITE && nowWindow != eWIN.EXPAND && nowWindow != eWIN.STAMINA))
		{
			StartCheckMaintenace(Open2);
		}else{
			Open2();
		}
		mainteCheck = false;
	}

	void Open2()
	{
		// FINALIZE_ONLY and every later value open the completion scene.
		if(nowWindow >= eWIN.FINALIZE_ONLY)
		{
			OpenBuyComplete( );
			return;
		}
		switch(nowWindow)
		{
			case eWIN.STAMINA:
			{
				OpenStamina( );
			}
			break;
			case eWIN.EXPAND:
			{
				OpenExpand( );
			}
			break;
			case eWIN.INPUTBIRTH:
			{
				OpenInputBirth( );
			}
			break;
			case eWIN.LIST:
			{
				OpenList( );
			}
			break;
			case eWIN.BUY:
			{
				OpenBuy( );
			}
			break;
			case eWIN.COMPLITE:
			{
				OpenBuyComplete( );
			}
			break;
			case eWIN.PARENTCHECK:
			{
				OpenParentCheck( );
			}
			break;
			case eWIN.LEGAL1:
			{
				OpenLegal( );
			}
			break;
			case eWIN.LEGAL2:
			{
				OpenLegal( );
			}
			break;
			// NONE, ALL and any other unhandled value end the scene.
			default:
			{
				EndScene();
			}
			break;
		}
		// Clears the WaitVisible handle once a window has been opened.
		StopVisible();
	}

	public void Close(bool listClose = true, bool topClose = true)
	{
		// Stamina and expand windows are closed only when topClose is set, so Open leaves them
		// open.
		if(topClose)
		{
			CloseStamina( );
			CloseExpand( );
		}
		if(listClose)
		{
			CloseList( );
		}
		CloseBuy( );
		CloseBuyComplete( );
		CloseInputBirth( );
		CloseParentCheck( );
		CloseLegal( );

		// Closing child scenes re-enables the list scene's colliders.
		ChangeColEnableList(true);
	}

	public void ChangeColEnableList(bool enable)
	{
		euiGemShopList list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopList>();
		if(list != null)
		{
			list.ChangeColEnable(enable);
		}
	}

	public void ChangeColEnable(bool enable)
	{
		// m_touchUI tracks the current state, so the collider helpers run only on an actual
		// switch.
		if(m_touchUI && !enable)
		{
			UnsetEnabledColliders();
			m_touchUI = false;
		}else if (!m_touchUI && enable)
		{
			ResetEnabledColliders();
			m_touchUI = true;
		}
	}

	public bool ActiveCheckGemUseWindow()
	{
		// If a stamina or expand scene exists and is not the current window, nowWindow is switched
		// to it and true is returned. PurchaseChancelErrorCb uses this to return there instead of
		// ending the scene.
		euiGemShopStamina stm = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopStamina>();
		if(stm != null && nowWindow != eWIN.STAMINA)
		{
			nowWindow = eWIN.STAMINA;
			return true;
		}

		euiGemShopExpand exp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopExpand>();
		if(exp != null && nowWindow != eWIN.EXPAND)
		{
			nowWindow = eWIN.EXPAND;
			return true;
		}
		return false;
	}

	// 表示できるかどうかのチェックがある場合生年月日入力ウィンドウへ
	void OpenList()
	{
		// Returning to the list withdraws any earlier parental consent.
		parentCheck = false;
		// With an unknown age the request is redirected. Open2 runs again with INPUTBIRTH and
		// opens birth input instead.
		if(playerAge < 0)
		{
			nowWindow = eWIN.INPUTBIRTH;
		}

		if(nowWindow != eWIN.LIST)
		{
			Open2();
			return;
		}
		euiGemShopList list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopList>();
		if(list == null)
		{
			// The list scene is reused if it exists, and added otherwise.
			list = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopList>(-1);
		}

		if(list != null)
		{
			list.m_parent = this;
			list.renderQueue = renderQueue;
			list.StartScene();
			list.Disp();
		}
	}

	void CloseList()
	{
		euiGemShopList list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopList>();
		if(list != null)
		{
			list.EndScene();
		}
	}
	
	void OpenBuy()
	{
		// An under-age player, or one whose age is still -1, without consent is sent to the parent
		// check first. If ADULT were 20, age 17 without consent opens PARENTCHECK.
		if(playerAge < ADULT && parentCheck == false)
		{
			nowWindow = eWIN.PARENTCHECK;
		}

		if(nowWindow != eWIN.BUY)
		{
			Open2();
			return;
		}
		euiGemShopBuy buy = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopBuy>();
		if(buy == null)
		{
			buy = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopBuy>(-1);
		}

		if(buy != null)
		{
			buy.m_parent = this;
			buy.StartScene();
			buy.Disp();
		}
	}

	void CloseBuy()
	{
		euiGemShopBuy buy = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopBuy>();
		if(buy != null)
		{
			buy.EndScene();
		}
	}

	void OpenInputBirth()
	{
		euiGemShopInputBirth inputBirth = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopInputBirth>();
		if(inputBirth == null)
		{
			inputBirth = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopInputBirth>(-1);
		}

		if(inputBirth != null)
		{
			inputBirth.m_parent = this;
			inputBirth.StartScene();
			inputBirth.Disp();
		}
	}

	void CloseInputBirth()
	{
		euiGemShopInputBirth inputBirth = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopInputBirth>();
		if(inputBirth != null)
		{
			inputBirth.EndScene();
		}
	}

	void OpenParentCheck()
	{
		// Consent is cleared on each display, so it has to be given again before every purchase.
		parentCheck = false;
		euiGemShopParentCheck parentWin = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopParentCheck>();
		if(parentWin == null)
		{
			parentWin = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopParentCheck>(-1);
		}

		if(parentWin != null)
		{
			parentWin.m_parent = this;
			parentWin.StartScene();
			parentWin.Disp();
		}
	}

	void CloseParentCheck()
	{
		euiGemShopParentCheck parentCheck = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopParentCheck>();
		if(parentCheck != null)
		{
			parentCheck.EndScene();
		}
	}

	void OpenBuyComplete()
	{
		euiGemShopBuyComplete bComp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopBuyComplete>();
		if(bComp == null)
		{
			bComp = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopBuyComplete>(-1);
		}

		if(bComp != null)
		{
			bComp.m_parent = this;
			bComp.StartScene();
			bComp.Disp();
		}
	}

	void CloseBuyComplete()
	{
		euiGemShopBuyComplete bComp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopBuyComplete>();
		if(bComp != null)
		{
			bComp.EndScene();
		}
	}
	
	void OpenStamina()
	{
		euiGemShopStamina stm = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopStamina>();
		if(stm == null)
		{
			stm = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopStamina>(-1);
		}

		if(stm != null)
		{
			stm.m_parent = this;
			stm.StartScene();
			stm.Disp();
		}
	}

	void CloseStamina()
	{
		euiGemShopStamina stm = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopStamina>();
		if(stm != null)
		{
			stm.EndScene();
		}
	}

	void OpenExpand()
	{
		euiGemShopExpand exp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopExpand>();
		if(exp == null)
		{
			exp = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopExpand>(-1);
		}

		if(exp != null)
		{
			exp.m_parent = this;
			exp.StartScene();
			exp.Disp();
		}
	}

	void CloseExpand()
	{
		euiGemShopExpand exp = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopExpand>();
		if(exp != null)
		{
			exp.EndScene();
		}
	}

	void OpenLegal()
	{
		// The legal scene is kept in a field and reused for both LEGAL1 and LEGAL2.
		parentCheck = false;
		if(m_legalWin == null)
		{
			m_legalWin = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopLegal>(-1);
		}

		if(m_legalWin != null)
		{
			m_legalWin.m_parent = this;
			m_legalWin.StartScene();
			m_legalWin.Disp();
		}
	}

	void CloseLegal()
	{
		if(m_legalWin != null)
		{
			m_legalWin.EndScene();
		}
	}

	bool InitPlayerAge()
	{	
		bool result = false;
		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		// The charge-info request is sent only when a birth month is registered. The return value
		// tells whether the request went out.
		if(user.isBirthYearMonthRegistered != 0)
		{		// 登録が無いと情報要求できない
			SingletonMonoBehaviour<SessionMng>.instance.UserChargeInfo(UserChargeInfoCB);
			result = true;
		}
		return result;
	}

	public void UserChargeInfoCB(CommData data)
	{
		commChargeInfo charge = SessionUtil.JsonToUserChargeInfo(data);
		// The server birth date is validated the same way as local input. A rejected date aborts
		// with the generic error.
		if(SetPlayerAge(charge.birthYear, charge.birthMonth) == false)
		{
			PurchaseChancelError();
			return ;											// 年月日にエラーがあってはならない
		}
		monthlySumLimit = charge.chargeLimit;
		monthlySum = charge.chargeMoneyThisMonth;
	}

	public void SetPurchaseInfoList()
	{
		// With no product database there is nothing to query, so the flow ends with the
		// no-products message.
		Dictionary<string, entityProduct> dic = SingletonMonoBehaviour<dbProduct>.instance.GetDictionary();
		if(dic == null)
		{
			PurchaseChancelError(false, "ERROR_MENU_GSP_0008");						// 現在、購入可能な商品がありません・・・再購入
			return;			// 商品DBが無ければどの道進まない
		}
		if(dic.Count < 1)
		{
			PurchaseChancelError(false, "ERROR_MENU_GSP_0008");						// 現在、購入可能な商品がありません・・・再購入
			return;
		}
		// The store is queried by each product's productId, not by the database keys.
		string[] strList = new string[dic.Count];
		int index = 0;
		foreach(string str in dic.Keys)
		{
			strList[index] = dic[str].productId;
			index++;
		}
		SingletonMonoBehaviour<PurchaseMng>.instance.GetProductList(strList, GetProductListCB);
	}
	
	private void GetProductListCB(PurchaseMng.ProductInfoStruct[] productInfoList, PurchaseMng.PurchaseInfoStruct[] unfinished, string errorMsg)
	{
		// A deferred (awaiting approval) purchase blocks the shop: a notice is shown unless a
		// cancel dialog is up, and the scene ends.
		if(SingletonMonoBehaviour<PurchaseMng>.instance.isExistDeferred)
		{
            msgInfo msg0 = new msgInfo("ERROR_MENU_GSP_0003", eMsgKind.SYSTEM);            // 現在、承認待ちの処理が存在するため、購入できません。
            msgInfo msg1 = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
			if(chancelCb == false)
			{
				Earth.Dialog.Disp(msg0, msg1, null);
			}
			EndScene();
			return ;
		}
		// Entries with a null productId are skipped. A repeated productId would make
		// Dictionary.Add throw.
		m_productInfoList = null;
		if(productInfoList.Length > 0)
		{
			m_productInfoList = new Dictionary<string, PurchaseMng.ProductInfoStruct>();
			for(int i = 0; i < productInfoList.Length; i++)
			{
				if(productInfoList[i].productId == null)
				{
					continue;
				}
				m_productInfoList.Add(productInfoList[i].productId, productInfoList[i]);
			}
		}else{
			// When the store returns no products, recovery modes end quietly and normal modes show
			// the no-products message.
			if(nowWindow >= eWIN.FINALIZE_ONLY)
			{
				EndScene();
			}else{
				PurchaseChancelError(false, "ERROR_MENU_GSP_0008");
			}
			return ;
		}

		m_unfinishedList = null;
		// Only the first unfinished purchase is handled per pass. Its product must exist locally,
		// then the server list decides whether its reserve ID may still be deposited.
		// PurchaseComplete queries again if more remain.
		if(unfinished.Length >= 1)		// 未完了トランザクション有り
		{
			m_unfinishedList = unfinished;
			m_unfinishflag = true;
			if(SetRecipetInfo(m_unfinishedList[0]) == false)
			{	// 未完了の購入情報が現在の商品データベース内に無い
				PurchaseChancelError(false, "ERROR_MENU_GSP_0008");
				return;
			}
			SingletonMonoBehaviour<SessionMng>.instance.ShopGetActiveTransIdList(ShopGetLastActiveTransIdCB_Android);
			return;
		}else{
			m_unfinishflag = false;
			// With nothing unfinished, stale server IDs may be cancelled, so the cancel pass runs
			// on the active-ID list.
			m_dontChaneclTransId = false;			// 取引TIDはキャンセルしなくてよい
			SingletonMonoBehaviour<SessionMng>.instance.ShopGetActiveTransIdList(StartChancelTransIdList);
		}
	}

	void ShopGetLastActiveTransIdCB_iOS(CommData data)
	{
		long id = 0;
		List<SessionUtil.commActiveTransId> actives = SessionUtil.JsonToShopGetActiveTransIdList(data);
		long regDT = 0;
		// Picks the active ID with the newest regDt. It returns 0 when the list is empty or no
		// regDt is above 0.
		foreach(SessionUtil.commActiveTransId active in actives)
		{
			if(regDT < active.regDt)
			{
				id = active.transId;
				regDT = active.regDt;
			}
		}
		ShopGetLastActiveTransIdCB(id);
	}

	void ShopGetLastActiveTransIdCB_Android(CommData data)
	{
		// The unfinished purchase's reserveId is used only if the server still lists it as active.
		// Otherwise 0 makes the purchase be finalized without a deposit.
		long id = m_unfinishedList[0].reserveId;
		List<SessionUtil.commActiveTransId> actives = SessionUtil.JsonToShopGetActiveTransIdList(data);
		bool flag = false;
		foreach(SessionUtil.commActiveTransId active in actives)
		{
			if(active.transId == id)
			{	// 未完了のトランザクションIDは取っていい
				flag = true;
				break;
			}
		}
		if(flag == false)
		{
			id = 0;
		}
		ShopGetLastActiveTransIdCB(id);
	}

	void ShopGetLastActiveTransIdCB(long id)
	{
		// A non-zero ID deposits the receipt stored by SetRecipetInfo under that ID. 0 finalizes
		// the store transaction directly.
		if(id != 0)
		{
			transID = id;
			SendServerDeposit();
		}else{
			transID = -99999;
			PurchaseFinalize();
		}
	}

	public void StartChancelTransIdList(CommData data)
	{
		StopChancelTransIdList();
		if(m_ChancelTransIdListCor == null)
		{
			m_ChancelTransIdListCor = ChancelTransIdList(data);
			CoroutineMng.Start(m_ChancelTransIdListCor);
		}
	}

	public void StopChancelTransIdList()
	{
		if(m_ChancelTransIdListCor != null)
		{
			CoroutineMng.Stop(m_ChancelTransIdListCor);
			m_ChancelTransIdListCor = null;
		}
	}
	
	IEnumerator ChancelTransIdList(CommData data)
	{
		transID = -99999;
		if(m_dontChaneclTransId == false)
		{
			List<SessionUtil.commActiveTransId> list = SessionUtil.JsonToShopGetActiveTransIdList(data);
			int listNum = 0;
			DateTime nowTime = DateTime.Now;
			System.DateTime UnixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc); 
			List<CommData> WaitData = new List<CommData>();
			foreach(SessionUtil.commActiveTransId trans in list)
			{
				// regDt is read as Unix seconds (UTC) and converted to local time to match
				// DateTime.Now.
				DateTime transTime = UnixEpoch.AddSeconds (trans.regDt).ToLocalTime ();
				TimeSpan span = nowTime - transTime;
				// span.Hours is only the hours part of the span, 0 to 23. A span of 1 day and 2
				// hours gives 2.
				if(span.Hours >= GAMEDEFINE_EXT.GEMSHOP_TRANSID_DELETE_TIME)
				{
					WaitData.Add( SingletonMonoBehaviour<SessionMng>.instance.ShopCancel(null, trans.transId) );
				}else{
					listNum++;
				}
			}
			// Every cancel request is sent first and then awaited, so they run in parallel.
			foreach(CommData wait in WaitData)
			{
				while(wait.IsConnecting())
				{
					yield return null;
				}
			}
			if(listNum >= GAMEDEFINE_EXT.GEMSHOP_TRANSID_MAX)
			{
			}
		}
		// Clearing these two fields releases the waits in WaitVisible. Recovery modes end the
		// scene here.
		m_unfinishedList = null;
		isPurchaseComp = true;
		if(nowWindow >= eWIN.FINALIZE_ONLY)
		{
			EndScene();
		}
	}

	void ChancelTransIdSingleCb(CommData data)
	{
		m_waitChancelTID = false;
	}

	public bool CheckPurchaseEnable()
	{
		// Checks run in this order and stop at the first failure. With these defaults only the
		// gem-count check shows a dialog.
		if(!CheckGemNumOver())
		{	// ジェムの最大保有数を超えているか
			return false;
		}
		if(!CheckLimitPurchase())
		{	// 購入制限（不正チェック等）が無いか
			return false;
		}
		if(!CheckMonthlySumLimit())
		{	// 子供の購入制限金額をオーバーしているか
			return false;
		}
		return true;
	}

	public bool CheckGemNumOver(int plusNum = 0)
	{
		int gemNum = 0;
		// The gem count is the held count of that item ID, and 0 if the user has none.
		infoItem itm = SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0002");
		if(itm != null)
		{
			gemNum = itm.num;
		}
		// The check applies to the total after the purchase. With 900 held, plusNum 100 and
		// MAX_GEM 999, 1000 > 999 rejects.
		if(gemNum + plusNum > MAX_GEM)
		{	// ジェムの最大保有数を超える場合は購入できない。
            msgInfo msg0 = new msgInfo("ERROR_MENU_GSP_0004", eMsgKind.SYSTEM);
            msgInfo msg1 = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
			if(chancelCb == false)
			{
				Earth.Dialog.Disp(msg0, msg1, null);
			}
			return false;
		}
		return true;
	}
	
	public bool CheckLimitPurchase(bool dispDialog = false)
	{
		if(SingletonMonoBehaviour<PurchaseMng>.instance.IsEnablePurchase() == false)
		{	// 購入が出来ない
			if(dispDialog)
			{
				msgInfo msg0 = new msgInfo("ERROR_MENU_GSP_0005", eMsgKind.SYSTEM);
				msgInfo msg1 = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
				if(chancelCb == false)
				{
					Earth.Dialog.Disp(msg0, msg1, null);
				}
			}
			return false;
		}
		return true;
	}

	public bool CheckMonthlySumLimit(int productPrice = 0, bool dispDialog = false)
	{
		// Adults and players whose age is still -1 are not limited.
		if(playerAge >= ADULT || playerAge < 0)
		{	// 大人か情報要求中はそもそもチェック不要
			return true;
		}
		int leftSum = 0;
		// Example: limit 5000 and 4500 spent leave 500, so a price of 600 is rejected and a price
		// of 500 passes.
		leftSum = monthlySumLimit - monthlySum;
		if(productPrice > leftSum)
		{	// 子供が購入する金額の限度を超えているかどうか。
			if(dispDialog)
			{
				msgInfo msg0 = new msgInfo("ERROR_MENU_GSP_0006", eMsgKind.SYSTEM);
				msgInfo msg1 = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
				if(chancelCb == false)
				{
					Earth.Dialog.Disp(msg0, msg1, null);
				}
			}
			return false;
		}
		return true;
	}

	// Buy後のファイナライズでの戻り値確認はPurchaseFinalizeCB( )を見よ
	public void PurchaseReady()
	{
		if(nowWindow != eWIN.COMPLITE
			&& nowWindow != eWIN.EXPAND
			&& nowWindow != eWIN.STAMINA)
		{
			// Purchases from the list or buy screens start only after a successful maintenance
			// request. The completion and gem-use windows go straight on.
			StartCheckMaintenace(PurchaseReady2);
		}else{
			PurchaseReady2();
		}
	}

	public void PurchaseReady2()
	{
		isPurchaseComp = false;
		if(entityPurchase == null)
		{
			isPurchaseComp = true;
			PurchaseChancelError(true);
			return;
		}

		PurchaseMng.ProductInfoStruct info;
		info = new PurchaseMng.ProductInfoStruct();
		// Both the local product row and the store info for its productId must exist.
		if(GetProductInfoStruct(entityPurchase.itemId, ref info) == false)
		{
			PurchaseChancelError(true);
			return;									// 情報が無いと購入できない
		}
		int price = -1;
		if(info.price != null)
		{
			if(!int.TryParse(info.price, out price))
			{
			}
		}
		// The checks use coin + coinFree for the gem cap, but only coin as the monthly amount.
		// Each failure marks the flow done and queues the generic error after the check's own
		// dialog.
		if(!CheckGemNumOver(entityPurchase.coin + entityPurchase.coinFree))
		{	// ジェムの最大保有数を超えているか
			isPurchaseComp = true;
			PurchaseChancelError(false, null);
			return;
		}
		if(!CheckLimitPurchase(true))
		{	// 購入制限（不正チェック等）が無いか
			isPurchaseComp = true;
			PurchaseChancelError(false, null);
			return;
		}
		if(!CheckMonthlySumLimit(entityPurchase.coin, true))
		{	// 子供の購入制限金額をオーバーしているか
			isPurchaseComp = true;
			PurchaseChancelError(false, null);
			return;
		}
		PurchaseAction();
	}

	void GetSereverTransaction()
	{
		// The old ID is cleared first, so WaitVisible's loop on -99999 waits for this request's
		// result.
		transID = -99999;
		if(entityPurchase == null)
		{
			PurchaseChancelError(true);
			return;
		}
		SingletonMonoBehaviour<SessionMng>.instance.ShopReadyForDeposit(GetSereverTransactionCB, entityPurchase.itemId);
	}

	void GetSereverTransactionCB(CommData data)
	{
		// Once a server ID is issued it may be cancelled later, unless PurchaseAction locks it.
		m_dontChaneclTransId = false;
		if(data.handling)
		{
            // The timeout message reads the delete-time value through the "num" key, so the insert
            // must come before the error call.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", GAMEDEFINE_EXT.GEMSHOP_TRANSID_DELETE_TIME);
			PurchaseChancelError(false, "ERROR_MENU_GSP_0012");
			return;	// 購入失敗（タイムアウト）
		}
		transID = SessionUtil.JsonToShopReadyForDeposit(data);
		if(transID <= 0)
		{	// 取引IDが無い
			PurchaseChancelError(true);
			return;
		}
	}

	void PurchaseAction()
	{
		if(entityPurchase == null)
		{
			isPurchaseComp = true;
			PurchaseChancelError(true);
			return;
		}
		nowFinalize = false;
		string TID = string.Empty;
		TID = transID.ToString();
		// The active ID is locked against cancellation while the store purchase is pending. The ID
		// travels to the store request as a string.
		m_dontChaneclTransId = true;				// 取引TIDをキャンセルしない
		SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = true;				// DeferedMode
		SingletonMonoBehaviour<PurchaseMng>.instance.RequestPurchase(entityPurchase.productId, PurchaseActionCB, TID);
	}

	//Buy後のファイナライズでの戻り値確認はPurchaseFinalizeCB( )を見よ
	void PurchaseActionCB(PurchaseMng.PurchaseInfoStruct purchaseInfo, string errorMsg)
	{
		SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = false;
		// A deferred result skips the deposit: the completion screen opens in family-share mode
		// with consent marked given.
		if( errorMsg == SingletonMonoBehaviour<PurchaseMng>.instance.STATE_STRING_DEFFERED)
		{
			transID = -99999;
			SetFamiliyShare(true);
			SetParentCheck(true);
			nowWindow = eWIN.COMPLITE;
			isPurchaseComp = true;
			Open();
			return;
		}
		SetFamiliyShare(false);		// ファミリ共有購入ではない
		if( string.IsNullOrEmpty( errorMsg ) )
		{
			// A successful result stores the receipt and maps it to a product before the deposit
			// is sent.
			SetRecipetInfo(purchaseInfo);
			SendServerDeposit();
		}else{
			// nowFinalize is set only after a finalize call in this session, and it picks the
			// retry message. Otherwise the purchase-failed message is shown.
			if(nowFinalize)
			{
				PurchaseChancelError(true);
			}else{
				PurchaseChancelError(false, "ERROR_MENU_GSP_0014");
			}
		}
	}
	
	void SendServerDeposit()
	{
		// A deposit needs a server ID, a product and a receipt. Any one missing aborts with the
		// retry message.
		if(transID <= 0)
		{
			PurchaseChancelError(true);
			return;
		}

		if(entityPurchase == null)
		{
			PurchaseChancelError(true);
			return;
		}
		if(ReceiptInfo.productId == null)
		{
			PurchaseChancelError(true);
			return;
		}
		SingletonMonoBehaviour<SessionMng>.instance.ShopDeposit(SendServerDepositCB, transID, null, ReceiptInfo.reciept, ReceiptInfo.dataSignature);
		
		// The ID is cleared as soon as the request is sent, so neither a later cancel pass nor a
		// back navigation can reuse it.
		transID = -99999;
	}

	void SendServerDepositCB(CommData data)
	{
		if(entityPurchase == null)
		{
			PurchaseChancelError(true);
			return;
		}
		// A rejected deposit still finalizes the store transaction, and the error callback then
		// picks the message from the finalize result.
		if(data != null && data.handling == true)
		{
			SingletonMonoBehaviour<PurchaseMng>.instance.FinalizePurchase(ReceiptInfo, PurchaseFinalizeCBError);	// Depositの時点で（未クリアになっている可能性があるので）自発的完了を呼ぶ。
			return;
		}
		EarthUtil.partyTrackSendPayment(entityPurchase.productId, entityPurchase.coin);
		// The local gem count grows by paid plus free gems before the store transaction is
		// finalized.
		SingletonMonoBehaviour<dbUser>.instance.AddItem( "ITMG0002", entityPurchase.coin + entityPurchase.coinFree, 0);
		PurchaseFinalize();
	}

	void PurchaseFinalizeCBError(bool stat, string errorMsg)
	{
		if(stat)
		{
			PurchaseChancelError(false, "ERROR_MENU_GSP_0018");				// Deposit不正,Stat1
		}else{
			PurchaseChancelError(true);										// Deposit不正,Stat0
		}
	}

	void PurchaseFinalize()
	{
		nowFinalize = true;
		SingletonMonoBehaviour<PurchaseMng>.instance.FinalizePurchase(ReceiptInfo, PurchaseFinalizeCB);
	}

	void PurchaseFinalizeCB(bool stat, string errorMsg)
	{
		if(stat)
		{
			PurchaseComplete();
		}else{
			PurchaseChancelError(true);
		}
	}

	void PurchaseComplete()
	{
		// With more than one unfinished purchase, the SDK is queried again so the next one is
		// handled before anything opens.
		if(m_unfinishedList != null)
		{	// 未完了処理を複数保有している場合。その後ファイナライズに移る
			if(m_unfinishedList.Length > 1)
			{
				SetPurchaseInfoList();
				return;
			}
		}
		transID = -99999;
		SetParentCheck(true);
		if(nowWindow == eWIN.FINALIZE_ONLY)
		{
			nowWindow = eWIN.FINALIZE_ONLY;
		}
		else
		{
			// Finishing from the list restarts the list scene behind the completion window and
			// raises this scene 100 over the base queue.
			if(nowWindow == eWIN.LIST)
			{
				if(m_visible)
				{
					euiGemShopList list = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShopList>();
					if(list == null)
					{
						list = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiGemShopList>(-1);
					}

					if(list != null)
					{
						list.m_parent = this;
						list.renderQueue = renderQueue;
						list.StartScene();
					}
					renderQueue = oldRender + 100;
					FadeSetting(true);
				}
			}
			nowWindow = eWIN.COMPLITE;
		}
		isPurchaseComp = true;
		// isInit is forced true because this can run from a recovery flow. Open then shows the
		// completion scene.
		isInit = true;
		Open();
		// A purchase recovered from an unfinished transaction gets an extra notice, unless another
		// dialog or a cancel is already showing.
		if(m_unfinishflag && Earth.Dialog.IsDisp() == false && chancelCb == false)
		{
            msgInfo msg = new msgInfo("ERROR_MENU_GSP_0013", eMsgKind.SYSTEM);
			msgInfo ok = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
			Earth.Dialog.Disp(msg, ok, null);
		}
	}

	public void PurchaseBack()
	{
		// When an error dialog is already up, backing out ends the scene instead of returning to
		// the list.
		if(Earth.Dialog.isError)
		{
			EndScene();
			return ;
		}
		// chancelCb blocks a second back press while the cancel dialog is showing.
		if(chancelCb)
		{
			return ;
		}
		isPurchaseComp = true;
		chancelCb = true;
        msgInfo msg = new msgInfo("ERROR_MENU_GSP_0007", eMsgKind.SYSTEM);            // 購入がキャンセルされました・・・のメッセージとか
        msgInfo ok = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
		Earth.Dialog.Disp(msg, ok, PurchaseBackCb);
		// WaitVisible is restarted on the list. Its wait on chancelCb holds the reopen until the
		// dialog is dismissed.
		nowWindow = eWIN.LIST;
		StartVisible();
	}
	void PurchaseBackCb(bool ok)
	{
		chancelCb = false;
	}

	public void PurchaseChancelError(bool retryText = false, string originalMsg = null)
	{
		// Restarting the coroutine means only the latest error request is shown.
		StopPurchaseChancelErrorCor();
		if(m_PCEor == null)
		{
			m_PCEor = PurchaseChancelErrorCor(retryText, originalMsg);
			CoroutineMng.Start(m_PCEor);
		}
	}
	public void StopPurchaseChancelErrorCor()
	{
		if(m_PCEor != null)
		{
			CoroutineMng.Stop(m_PCEor);
			m_PCEor = null;
		}
	}

	IEnumerator PurchaseChancelErrorCor(bool retryText = false, string originalMsg = null)
	{
		// Waits for any error dialog and any cancel dialog to close first, so two dialogs never
		// stack.
		while(Earth.Dialog.isError)
		{
			yield return null;
		}
		while(chancelCb)
		{
			yield return null;
		}
		PurchaseChancelErrorCor2(retryText, originalMsg);
		yield break;
	}

	void PurchaseChancelErrorCor2(bool retryText = false, string originalMsg = null)
	{
		// Every error resets the transaction, consent and completion gate before the dialog is
		// shown.
		transID = -99999;
		SetParentCheck(false);
		isPurchaseComp = true;
		chancelCb = true;							// ここに入ったならキャンセル引数と同じ扱い（UIの操作を受け付けなくする）
		string msgFileKey = "APP_ERR_CONNECT_1";
		// originalMsg wins over retryText, and retryText wins over the default connection message.
		if(originalMsg != null)
		{
			msgFileKey = originalMsg;
		}else if(retryText)							// 再起動をお願いしてねメッセージを出すフラグがある
		{
			msgFileKey = "APP_ERR_CONNECT_2";
		}
        msgInfo msg = new msgInfo(msgFileKey, eMsgKind.SYSTEM);            // 通信エラーの場合はAPP_ERR_CONNECT_1
        msgInfo ok = new msgInfo("SYS_OK", eMsgKind.SYSTEM);
		Earth.Dialog.Disp(msg, ok, PurchaseChancelErrorCb);
		SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = false;
	}

	void PurchaseChancelErrorCb(bool ok)
	{
		// Returns to an open stamina or expand window when there is one; otherwise the shop ends.
		// chancelCb is cleared only afterwards.
		if(ActiveCheckGemUseWindow())
		{
			StartVisible();
		}else{
			EndScene();
		}
		chancelCb = false;
	}

	void PurchaseMngCB(PurchaseMng.PurchaseInfoStruct purchaseInfo)
	{
		// Reports the purchase as successful and then reports a successful finalize right away.
		PurchaseActionCB(purchaseInfo, null);
		PurchaseFinalizeCB(true, null);
	}

	// フロント価格DBから商品名、販売者、価格、概要他を取り出す
	public bool GetProductInfoStruct(string dbID, ref PurchaseMng.ProductInfoStruct info)
	{
		// The local product is found by database ID, then the store info by its productId. info is
		// left unchanged when false is returned.
		entityProduct prod = SingletonMonoBehaviour<dbProduct>.instance.Get(dbID);
		if(prod == null)				// 商品IDチェック
		{
			return false;	// フロント側に商品情報が無ければ購入できない
		}
		if(m_productInfoList == null)	// ストア側の商品情報が無ければ購入できない
		{
			return false;
		}
		if(m_productInfoList.ContainsKey(prod.productId))
		{
			info = m_productInfoList[prod.productId];
		}else{
			return false;
		}
		return true;
	}


	/***********************************メンテ中かどうか？*************************************/
	void StartCheckMaintenace(System.Action CB)
	{
		// Restarts the check, so only the latest continuation is kept.
		StopCheckMaintenace();
		if(m_CheckMaintenaceCor == null)
		{
			m_CheckMaintenaceCor = CheckMaintenace(CB);
			CoroutineMng.Start(m_CheckMaintenaceCor);
		}
	}

	public void StopCheckMaintenace()
	{
		if(m_CheckMaintenaceCor != null)
		{
			CoroutineMng.Stop(m_CheckMaintenaceCor);
			m_CheckMaintenaceCor = null;
		}
	}

	IEnumerator CheckMaintenace(System.Action CB)
	{
		m_mainteCB = CB;
		// If an error dialog is up during a cancel, the check is dropped and the continuation
		// never runs. Without a cancel it waits for the dialog to close.
		if(Earth.Dialog.isError)
		{
			if(chancelCb)
			{
				m_CheckMaintenaceCor = null;
				yield break;
			}else{
				while(Earth.Dialog.isError)
				{
					yield return null;
				}
			}
		}
		SingletonMonoBehaviour<SessionMng>.instance.ShopGetStoreItemList(CheckMaintenaceCB);
		// The handle is cleared right after the request is sent; the result arrives in
		// CheckMaintenaceCB.
		m_CheckMaintenaceCor = null;
	}

	void CheckMaintenaceCB(CommData data)
	{
		// A failed request shows the store-list error and does not run the continuation. Unlike
		// WaitVisible, dbProduct is not updated from this response.
		if(data.handling)
		{
			PurchaseChancelError(false, "ERROR_MENU_GSP_0011");
			return;
		}
		if(m_mainteCB != null)
		{
			m_mainteCB();
		}
	}

}
