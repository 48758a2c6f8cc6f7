/*
 * Lists gem products in a scrolling panel list inside the parent shop's list window and hands
 * purchases and screen changes to the parent. SceneMain waits for the parent's init, then Init
 * builds the window and an empty, hidden list. Showing runs WaitVisible, which waits for the
 * parent's load, this scene's init, the parent's product info and its unfinished purchases before
 * Open. Open requests charge info, and that callback rebuilds the panels from the product
 * database. Touch handlers set the parent's nowWindow and call its StartVisible, while
 * touchKeyName locks touches during a buy check.
 */
using System.Collections.Generic;
using UnityEngine;

public class euiGemShopList : euiScene {
	#region VARIABLES
	private const float TITLE_Y = -66.0f;

	public System.Action	m_closeCB;

	public euiGemShop		m_parent;

	euiGemShop.WIN			m_win;
	euiGemShop.PANEL		m_product;

	private euiItemListPanel	m_euiList;

	private float listWidth				= 490.0f;
	private float listHeight			= 450.0f;
	private float listY					= 68.0f;
	/// <summary>
	/// Item bounds passed with every panel to m_euiList.Add: 450 by 120 around the origin.
	/// </summary>
	private Bounds bound				= new Bounds(new Vector3( 0f , 0f ), new Vector3( 450.0f , 120.0f ));

	/// <summary>
	/// Pool of clones of the parent's m_product template, sized to the product count by
	/// UpdateProductList and reused between rebuilds.
	/// </summary>
	private List<euiGemShop.PANEL>	m_panelList		= new List<euiGemShop.PANEL>();

	private System.Collections.IEnumerator	m_WaitVisibleCor;
	
	/// <summary>
	/// Set while OnTouchBuy runs its checks; every touch handler ignores input while it is
	/// non-null.
	/// </summary>
	private string	touchKeyName;		// タッチ中の商品のKeyName
	bool			m_touchUI		= true;
	#endregion // VARIABLES

	#region FUNCTION
	/// <summary>
	/// The pooled panels are clones owned by this scene, so they are destroyed here; the template
	/// stays with the parent.
	/// </summary>
	protected override void FinalizeScene() {
		StopVisible();

		m_euiList.Unload();
		for( int i=0 ; i<m_panelList.Count ; i++ ) {
			Destroy( m_panelList[i].offset );
		}
	}

	protected override System.Collections.IEnumerator SceneMain() {
		isInit = false;

		// 親が指定されるのを待つ
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		
		// 親の初期化を待つ
		while( !m_parent.isInit ) {
			yield return new WaitForEndOfFrame();
		}
		
		m_parent.SetActiveAllObject( false , true );

		// 初期化
		Init();
		
		isInit = true;
		yield break;
	}

	private void Init() {
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		
		GetObjectParts();
		InitWin();
	}
	
	private void GetObjectParts() {
		m_win		= m_parent.m_winList;
		m_product	= m_parent.m_product;
	}
	
	private void InitWin() {
		// 親を設定
		uiUtil.SetParent( m_win.trans , m_transform );
		
		// 戻る
		euiButton.AddTouchEvent( m_win.btn[0].btn , OnTouchBack );
		euiButton.SetBackButton( m_win.btn[0].btn );
		uiUtil.SetLabelMsg( m_win.btn[0].label , "SYS_BACK");

		// 特定商取引法に基づく表記
		euiButton.AddTouchEvent( m_win.btn[1].btn , OnTouchLegal1 );
		uiUtil.SetLabelMsg( m_win.btn[1].label , "SYS_MENU_GSP_0205");

		// 決済に関する表記
		euiButton.AddTouchEvent( m_win.btn[2].btn , OnTouchLegal2 );
		uiUtil.SetLabelMsg( m_win.btn[2].label , "SYS_MENU_GSP_0206");

		// The window is active while the list is created under it, then the list and window are
		// hidden again until Open.
		uiUtil.SetActive( m_win.offset , true );

		CreateList();

		m_euiList.DispOff();
		
		uiUtil.SetActive( m_win.offset , false );
	}

	/// <summary>
	/// Rebuilds the list from dbProduct's dictionary, reusing pooled panels: surplus panels are
	/// destroyed, missing ones are cloned, and each is filled by UpdateProduct. Panels that fail
	/// stay pooled but hidden and are not added to the list. Example: 5 pooled panels and 3
	/// products leave 3 panels; 2 panels and 4 products clone 2 more.
	/// </summary>
	private void UpdateProductList()
	{
		m_euiList.DispOff();
		m_euiList.RemoveAll();

		Dictionary<string,entityProduct> dic = SingletonMonoBehaviour<dbProduct>.instance.GetDictionary();
		if( dic == null ) {
			return;
		}

		// パネルを減らす
		for( int i=m_panelList.Count - 1 ; i>= dic.Count ; i-- ) {
			Destroy(m_panelList[i].offset);
			m_panelList.Remove( m_panelList[i] );
		}

		// 情報を更新
		int index = 0;
		foreach( string item in dic.Keys ) {
			if( index >= m_panelList.Count ) {
				AddProduct();
			}
			if( UpdateProduct( m_panelList[index] , item) ) {
				m_euiList.Add( m_panelList[index].offset , bound , 0 );
				uiUtil.SetActive( m_panelList[index].offset , true );
			}else{
				uiUtil.SetActive( m_panelList[index].offset , false );
			}
			
			index++;
		}
		
		m_euiList.Reposition();
		m_euiList.Disp(false);

		// This is also reached with an empty dictionary; if no panel was accepted, the parent
		// shows an error.
		if( 1 > m_euiList.Count )
		{
			m_parent.PurchaseChancelError(false, "ERROR_MENU_GSP_0008");
		}
	}

	/// <summary>
	/// Clones the template as its sibling, finds the button, icon and labels by fixed child paths,
	/// and appends the hidden clone to the pool.
	/// </summary>
	private void AddProduct() {
		euiGemShop.PANEL p = new euiGemShop.PANEL();
		p.offset = Instantiate( m_product.offset );
		uiUtil.SetParent(p.offset.transform, m_product.offset.transform.parent );

		Transform parent = p.offset.transform;

		euiGemShop.BTN	btn		= new euiGemShop.BTN();
		btn.offset	= euiLayoutBase.FindGameObject( parent , m_product.btn.btn.name );
		btn.btn		= btn.offset;
		btn.spr		= euiLayoutBase.FindComponent<EarthUISprite>( btn.offset.transform , null );
		btn.label	= euiLayoutBase.FindComponent<EarthUILabel>( btn.offset.transform , "label_Buy" );

		// OnTouchBuy identifies the product by this button's name, which UpdateProduct sets to the
		// product key.
		euiButton.AddTouchEvent(btn.btn , OnTouchBuy );

		p.btn	= btn;

		// アイコン
		euiGemShop.ICON icon	= new euiGemShop.ICON();

		icon.spr		= euiLayoutBase.FindComponent<EarthUISprite>( parent , "Jem_List/Jem_Set/Chara_Img" );
		icon.sprBack	= euiLayoutBase.FindComponent<EarthUISprite>( parent , "Jem_List/Jem_Set/Chara_Img_Back" );
		icon.label		= euiLayoutBase.FindComponent<EarthUILabel>( parent , "Jem_List/Jem_Set/Num_Label" );
		p.jemNum		= euiLayoutBase.FindComponent<EarthUILabel>( parent , "Jem_List/List/Name01_Label" );
		p.jemMsg		= euiLayoutBase.FindComponent<EarthUILabel>( parent , "Jem_List/List/Name02_Label" );
		p.jemPrice		= euiLayoutBase.FindComponent<EarthUILabel>( parent , "Jem_List/List/Name03_Label" );
		p.icon			= icon;

		uiUtil.SetActive( p.offset , false );

		m_panelList.Add( p );
	}

	/// <summary>
	/// Fills one panel for a product key and returns false, so the caller hides it, in three cases:
	/// the product is unknown, the parent has no store info for it, or a non-null store price is
	/// not an integer. The button name is set first, even on failure.
	/// </summary>
	private bool UpdateProduct( euiGemShop.PANEL product , string keyName){
		product.btn.btn.name = keyName;

		Dictionary<string,entityProduct> dic = SingletonMonoBehaviour<dbProduct>.instance.GetDictionary();
		if( dic == null ) {
			return false;
		}
		if( !dic.ContainsKey( keyName ) ) {
			return false;
		}
		entityProduct	p	= SingletonMonoBehaviour<dbProduct>.instance.Get(keyName);
		string	str	= keyName;
		if( p == null ) {
			return false;
		}

		PurchaseMng.ProductInfoStruct	info	= new PurchaseMng.ProductInfoStruct();
		if( !m_parent.GetProductInfoStruct( str , ref info ) ) {
			return false;
		}
		int	i	= -1;
		if( info.price != null && !int.TryParse( info.price, out i)) {
			return false;
		}

		// 購入制限チェック
		bool	check	= m_parent.CheckLimitPurchase( false );
		if( check ) {
			check	= m_parent.CheckMonthlySumLimit( p.coin , false );
		}
		if( check ) {
			// 購入ボタン
			euiButton.SetSprite( product.btn.spr , euiButton.eType.Green , true );
			euiButton.SetLabel( product.btn.label , euiButton.eType.Green , true );
		}else{
			euiButton.SetSprite( product.btn.spr , euiButton.eType.Gray , false );
			euiButton.SetLabel( product.btn.label , euiButton.eType.Gray , false );
		}

		// 価格
		uiUtil.SetLabelText( product.jemPrice , SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MENU_GSP_0202") + "  　" + SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MENU_GSP_0200") + i.ToString("#,0"));

		// 番号
		int		num	= p.coin + p.coinFree;
		uiUtil.SetLabelText( product.icon.label , string.Empty + num );

		// ジェム数
		uiUtil.SetLabelText( product.jemNum , SingletonMonoBehaviour<msgMng>.instance.GetMsg("ITMG0002") + "　" + num + SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetUnitMsgID("ITMG0002")));

		// With free coin, the message template gets both counts through the num and num2 inserts;
		// otherwise the line shows the paid count alone.
		if( p.coinFree > 0 ) {
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num" , p.coin );
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2" , p.coinFree );
			uiUtil.SetLabelMsg( product.jemMsg , "SYS_MENU_GSP_0204" );
		}else{
			uiUtil.SetLabelText( product.jemMsg , SingletonMonoBehaviour<msgMng>.instance.GetMsg("ITMG0002") + "　" + p.coin + SingletonMonoBehaviour<msgMng>.instance.GetMsg(Earth.Item.GetUnitMsgID("ITMG0002")));
		}

		return true;
	}

	private void CreateList() {
		nguiListInfo info	= CreateLisiInfo();
		m_euiList = Earth.ListUI.Create<euiItemListPanel>( "GemShopList" , m_win.offset.transform , info );
		m_euiList.colliderDepth			= 1;
		m_euiList.renderQueue			= renderQueue + 50;
	}
	
	private nguiListInfo CreateLisiInfo() {
		nguiListInfo info					= new nguiListInfo();
		info.clipRange						= new Vector4( 0f, listY , listWidth , listHeight );
		info.xNum							= 1;
		info.softness						= new Vector2( 0, 8f );
		info.movement						= eNguiListMovement.Vertical;
		info.addPos							= eNguiListAddPos.BottomRight;
		info.padding						= Vector2.zero;
		info.pivot							= UIWidget.Pivot.Top;
		info.sortByIndex					= true;
		info.fitItem						= false;
		info.scrollBar						= true;
		info.scrollBarScale					= 1.0f;
		return info;
	}

	// 表示/非表示を設定
	protected override void SetVisible( bool visible ) {
		// Showing restarts WaitVisible on every call, even if already visible. Hiding takes effect
		// at once, without Close, the close callback or EndScene.
		if( m_visible != visible ) {
			m_visible = visible;
		}
		
		if( visible ) {
			StartVisible();
		}else{
			if( m_win != null && m_win.offset != null ) {
				uiUtil.SetActive( m_win.offset , false );
			}
			if( m_euiList != null ) {
				m_euiList.DispOff();
			}
		}
	}

	// 表示つかどうか
	public override bool IsActive() {
		if( m_win == null ) {
			return false;
		}
		
		if( m_win.offset == null ) {
			return false;
		}
		
		return m_win.offset.activeSelf;
	}

	// 表示/非表示を設定
	private void StartVisible() {
		StopVisible();
		
		if( m_WaitVisibleCor == null ) {
			m_WaitVisibleCor = WaitVisible();
			
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	
	// 表示/非表示を設定
	private void StopVisible() {
		if( m_WaitVisibleCor != null ) {
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}
	}
	
	// 表示/非表示を設定
	private System.Collections.IEnumerator WaitVisible() {
		// 親が読み込まれるまで待つ
		while( m_parent == null ) {
			yield return new WaitForEndOfFrame();
		}
		while( !m_parent.isLoadStart ) {
			yield return new WaitForEndOfFrame();
		}		
		m_parent.ChangeLoadPriority(10);

		// 初期化待ち
		while( !isInit ) {
			yield return new WaitForEndOfFrame();
		}

		// 商品情報待ち
		while( m_parent.GetProductInfoDictionary() == null ) {
			yield return new WaitForEndOfFrame();
		}

		// 未完了の購入処理の終了を待つ
		while( m_parent.m_unfinishedList != null ) {
			yield return new WaitForEndOfFrame();
		}

		if( m_visible ) {
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			Open();
		}else{
			Close();
		}
		
		m_WaitVisibleCor = null;
		yield break;
	}
	
	public override void OnFallThroughPress( bool isDown ) {
		if( isDown ) {

		}
	}

	private void Open() {
		if( m_parent == null ) {
			return;
		}

		m_parent.SetActiveAllObject( false , false );

		renderQueue					= m_parent.renderQueue;

		// Deactivating first makes the window go through a full disable and enable on every Open.
		uiUtil.SetActive( m_win.offset , false );
		uiUtil.SetActive( m_win.offset , true );

		// 誕生年月が登録済みなら課金情報を取得
		entityUser user	= SingletonMonoBehaviour<dbUser>.instance.GetUser();
		// Without a registered birth year and month, no charge info is requested, OpenCB never
		// runs, and the list is neither rebuilt nor shown.
		if( user.isBirthYearMonthRegistered != 0 ) {
			// 月制限
			SingletonMonoBehaviour<SessionMng>.instance.UserChargeInfo( new CBCommData(OpenCB) );
		}
	}
	
	private void OpenCB( CommData data ) {
		if( m_parent == null ) {
			return;
		}

		// The parent handles the charge info before the rebuild, so its limit checks in
		// UpdateProduct run afterwards.
		m_parent.UserChargeInfoCB( data );
		
		UpdateProductList();
	}

	private void Close() {
		m_visible					= false;
		if( m_win != null && m_win.offset != null ) {
			uiUtil.SetActive( m_win.offset , false );
		}
		if( m_euiList != null ) {
			m_euiList.DispOff();
		}

		if( m_closeCB != null ) {
			m_closeCB();
			m_closeCB = null;
		}

		EndScene();
	}

	// 戻る
	private void OnTouchBack( GameObject obj ) {
		// Shared guard of all four touch handlers: ignore touches before init, during a buy check,
		// or while a dialog is shown.
		if( !isInit ) {
			return;
		}
		if( touchKeyName != null || Earth.Dialog.IsDisp() ) {
			return;
		}

		// When ActiveCheckGemUseWindow returns true, the parent switches screens through
		// StartVisible; otherwise the parent scene ends.
		if( m_parent.ActiveCheckGemUseWindow() ) {
			m_parent.StartVisible();
		}else{
			m_parent.EndScene();
		}
	}

	// 開く
	private void OnTouchLegal1( GameObject obj ) {
		if( !isInit ) {
			return;
		}
		if( touchKeyName != null || Earth.Dialog.IsDisp() ) {
			return;
		}
		m_parent.nowWindow = euiGemShop.eWIN.LEGAL1;
		m_parent.StartVisible();
	}

	// 開く
	private void OnTouchLegal2( GameObject obj ) {
		if( !isInit ) {
			return;
		}
		if( touchKeyName != null || Earth.Dialog.IsDisp() ) {
			return;
		}
		m_parent.nowWindow = euiGemShop.eWIN.LEGAL2;
		m_parent.StartVisible();
	}

	// 購入
	private void OnTouchBuy( GameObject obj ) {
		if( !isInit ) {
			return;
		}
		if( touchKeyName != null || Earth.Dialog.IsDisp() ) {
			return;
		}

		touchKeyName = obj.name;
		if( m_parent == null ) {
			touchKeyName = null;
			return;
		}

		// 購入数チェック
		if( !m_parent.CheckLimitPurchase(true) )
		{
			// 月の購入限界
			touchKeyName = null;
			return;
		}
		
		entityProduct	prod	= SingletonMonoBehaviour<dbProduct>.instance.Get(touchKeyName);
		if( prod == null ) {
			touchKeyName = null;
			return;
		}
		
		// ジェム所持限界
		if( !m_parent.CheckGemNumOver( prod.coin + prod.coinFree ) ) {
			touchKeyName = null;
			return;
		}

		// ジェムアイテム情報
		entityProduct	info	= SingletonMonoBehaviour<dbProduct>.instance.Get(touchKeyName);
		if( info == null ) {
			// 課金せず購入

			// 情報を更新しておく
			m_parent.SetBuyEntityPurchase( touchKeyName );

			touchKeyName = null;
			// 確認
			m_parent.SetParentCheck(false);
			m_parent.nowWindow = euiGemShop.eWIN.BUY;
			m_parent.StartVisible();
		}else{
			// 課金して購入
			PurchaseMng.ProductInfoStruct	 purchase = new PurchaseMng.ProductInfoStruct();
			// Store info is looked up by itemId here, whereas UpdateProduct used the dictionary
			// key.
			if( !m_parent.GetProductInfoStruct( info.itemId , ref purchase ) ) {
				touchKeyName = null;
				return;
			}
			int	 purchasePriceJPY = -1;
			if( purchase.price != null && !int.TryParse( purchase.price , out purchasePriceJPY ) ) {
				touchKeyName = null;
				return;
			}

			// 月の課金上限チェック
			if( m_parent.CheckMonthlySumLimit( prod.coin , true ) ) {
				// 情報を更新しておく
				m_parent.SetBuyEntityPurchase( info.itemId );

				touchKeyName = null;
				// 確認
				m_parent.SetParentCheck(false);
				m_parent.nowWindow = euiGemShop.eWIN.BUY;
				m_parent.StartVisible();
			}
			touchKeyName = null;
		}
	}

	/// <summary>
	/// Repeated calls with the same value do nothing, because m_touchUI records the last state.
	/// </summary>
	public void ChangeColEnable(bool enable)
	{
		if(m_touchUI && !enable){
			UnsetEnabledColliders();
			m_touchUI = false;
		}else if(!m_touchUI && enable){
			ResetEnabledColliders();
			m_touchUI = true;
		}
	}
	#endregion // FUNCTION
}
