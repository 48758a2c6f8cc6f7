/*
 * Drives the present mailbox window, which has two tabs: receivable presents and receive history.
 * SceneMain loads "Mail_UI" and runs Init. SetVisible(true) then starts DispWait, which waits for
 * Init, opens the window and the child list scene for DispMode. Hiding closes that list and
 * invokes OnClosePresentUIAction. Single and batch receives both run the RequestGetPresent
 * coroutine held in m_GerWaitCor. While it runs, the close, tab and receive handlers return early.
 * A successful request grants items to dbUser, moves the received entries from euiSceneMng's
 * PresentList into its HistoryList, and refreshes the list and the batch button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class euiPresent : euiScene
{
	/// <summary>
	/// Chooses which tab and which child list scene (euiPresentList or euiPresentHistoryList)
	/// OpenList and CloseList act on.
	/// </summary>
	public enum eDispMode
	{
		List,
		History,
	}

	/// <summary>
	/// Links a mode to its tab button and to the animation clip that OpenList plays on the tab's
	/// parent container when that mode opens. OnTouchTab finds the touched tab by comparing
	/// tab.gameObject.
	/// </summary>
	class TabInfo
	{
		public eDispMode mode;
		public Transform tab;
		public string anim;

		public TabInfo( eDispMode mode, Transform tab, string anim )
		{
			this.mode = mode;
			this.tab = tab;
			this.anim = anim;
		}
	}

//	--Define Field.--
	public euiPresent.eDispMode DispMode{ get; set; }
	
	private nguiObject m_PresentUi;
	private Transform mTrans;
	private List<TabInfo> m_TabList = new List<TabInfo>();

	/// <summary>
	/// Zero-based page of the history list. CloseList resets it to 0 when the History tab is left.
	/// </summary>
	private int m_PageIdx = 0;
	/// <summary>
	/// Last valid page index, not a page count. With 100 total and 25 per page, Init sets it to 3,
	/// so pages run from 0 to 3.
	/// </summary>
	private int m_PageMax = 0;

	/// <summary>
	/// Cap on how many present ids a single batch request sends.
	/// </summary>
	private readonly int BatchReceiveMax = 20;

	public Transform cachedTransform{ get{ return mTrans; } }
	
//	--Define Method.--protected
	protected override void FinalizeScene()
	{
		Unload();
		// Runs a full garbage collection after the UI object is destroyed.
		SystemUtil.RunFullGC();
	}
	
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		
		// DispWait polls isInit, so the window is not shown until loading and Init have both
		// finished.
		isInit = false;
		
		Load();
		
		if ( !m_PresentUi.isLoaded ){ yield return WaitLoadObject( m_PresentUi ); }
		
		//	エラー処理.
		if ( m_PresentUi.isError ){ EndScene(); yield break; }
		
		Init();

		isInit = true;
	}
	
	protected override void SetVisible(bool visible)
	{
		// Guards against starting DispWait twice or running the close sequence twice for a
		// repeated call.
		if ( m_visible == visible ){ return; }
		
		m_visible = visible;
		
		if( visible )
		{
			ChangeLoadPriority( m_PresentUi );
			if ( m_DispWaitCor == null ){ m_DispWaitCor = DispWait(); CoroutineMng.Start( m_DispWaitCor ); }
		}
		else
		{
			// Stops a still-pending open sequence so it cannot show the window after it has been
			// closed.
			if ( m_DispWaitCor != null ){ CoroutineMng.Stop( m_DispWaitCor ); m_DispWaitCor = null; }
			DispOffWait();
		}
	}
	
	private IEnumerator m_DispWaitCor = null;
	
	private IEnumerator DispWait()
	{
		SingletonMonoBehaviour< nguiMng >.instance.FadeOut( this, 1f, 0.375f );
		
		while ( !isInit ){ yield return null; }

		uiUtil.SetActive( mTrans, true );
		uiUtil.PlayAnim( mTrans, "open" );

		OpenList( DispMode );

		// Clearing the handle lets the next SetVisible(true) start a fresh open sequence.
		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		// Ends the child list scene first, so it does not outlive the window.
		CloseList( DispMode );

		uiUtil.PlayAnim( mTrans, "close" );
		
		uiUtil.SetActive( mTrans, false );
		
		SingletonMonoBehaviour< nguiMng >.instance.FadeIn( this, 0.375f );

		// Lets whoever assigned the callback react once the window has faded back in.
		OnClosePresentUIAction();
	}
	
	public System.Action OnClosePresentUIAction;

	public override bool IsActive()
	{
		return uiUtil.IsActive( m_PresentUi );
	}
	
//	--Define Method.--private
	private void Load()
	{
		if ( m_PresentUi == null ){ m_PresentUi = LoadObject( "Mail_UI" ); }
	}
	
	private void Unload()
	{
		DestroyObject( ref m_PresentUi );
		
		if ( m_TabList != null )
		{
			m_TabList.Clear();
			// The tab list is dropped together with the UI object when the scene is finalized.
			m_TabList = null;
		}
	}
	
	private void Init()
	{
		m_PresentUi.Instantiate( gameObject );

		Transform trans = mTrans = m_PresentUi.transform;

		// The window stays hidden until DispWait activates it and plays "open".
		uiUtil.SetActive( trans, false );

		// The page buttons start hidden; SetActivePageBtn turns them on once a history page is
		// known.
		uiUtil.SetActive( trans, "Offset/Button_Page01", false );
		uiUtil.SetActive( trans, "Offset/Button_Page02", false );

		FitWin( trans );
		
		euiButton.AddTouchEvent ( trans, "Offset/Close_Button", OnTouchClose );
        euiButton.SetBackButton( trans, "Offset/Close_Button" );
        
		euiButton.AddTouchEvent ( trans, "Offset/Button_All", OnTouchBatchReceive );

		// Page01 is "next" and Page02 is "previous". FitWin places Page01 at x +154 and Page02 at
		// x -154.
		euiButton.AddTouchEvent ( trans, "Offset/Button_Page01", OnTouchNext );
		euiButton.AddTouchEvent ( trans, "Offset/Button_Page02", OnTouchForward );

		uiUtil.InitAnim( trans, new string[]{ "idle_out", "open", "close" } );

		TabInfo tab = new TabInfo( eDispMode.List, trans.FindChild( "Offset/Tab_Offset/Tab1" ), "Tab1" );
		m_TabList.Add( tab );
		
		tab = new TabInfo( eDispMode.History, trans.FindChild( "Offset/Tab_Offset/Tab2" ), "Tab2" );
		m_TabList.Add( tab );

		// Every tab shares one touch handler. Each tab's clip is registered on Tab_Offset, the
		// tab's parent, which is where OpenList plays it.
		m_TabList.ForEach(	(TabInfo item)=>
		{
			euiButton.AddTouchEvent( item.tab, OnTouchTab );
			uiUtil.InitAnim( trans, "Offset/Tab_Offset", item.anim );
		});

		// The batch button starts gray and untouchable; UpdasteBatchButtonEnable enables it once
		// the list finds a present with an item.
		euiButton.Set( trans, "Offset/Button_All", euiButton.eType.Gray, false );

		uiUtil.SetLabelColor( trans, "Offset/Button_All/Label", new nguiColor( 128, 128, 128 ) );
		uiUtil.SetLabelOutlineColor( trans, "Offset/Button_All/Label", new nguiColor( 64, 64, 64 ) );

		uiUtil.SetLabelMsg( trans, "Offset/Tab_Offset/Tab1/Tab_Label", "SYS_PRESENT" );
		uiUtil.SetLabelMsg( trans, "Offset/Tab_Offset/Tab2/Tab_Label", "SYS_PRESENT_HISTORY" );
		uiUtil.SetLabelMsg( trans, "Offset/Button_All/Label", "SYS_PRESENT_RECEIVE_BULK" );

		m_PageIdx = 0;

		int totalCount = SingletonMonoBehaviour< dbVariableMast >.instance.GetInt( "MB_AR_LIMIT_PER_TOTAL", 1 );
		int dispCount  = SingletonMonoBehaviour< dbVariableMast >.instance.GetInt( "MB_AR_LIMIT_PER_PAGE",  1 );

		// Integer division drops a partial last page. For example, 110 total with 20 per page
		// gives 110/20 - 1 = 4.
		m_PageMax = (totalCount / dispCount) - 1;
	}

	private void FitWin( Transform trans )
	{
		// Fixed layout offsets and sprite heights for the window, its buttons and its backgrounds.
		trans.localPosition = new Vector3(0f,90f);

		trans.FindChild ( "Offset/Button_All" ).localPosition       = new Vector3(0f,-805f);
		trans.FindChild ( "Offset/Button_Page01" ).localPosition    = new Vector3( 154f,-805f);
		trans.FindChild ( "Offset/Button_Page02" ).localPosition    = new Vector3(-154f,-805f);
		trans.FindChild ( "Offset/Close_Button" ).localPosition     = new Vector3(0f,-900f);
		trans.FindChild ( "Offset/Footer_Set" ).localPosition       = new Vector3(0f,-225f);
        
        trans.FindChild ( "Offset/ListBack_set/Border_Bottom" ).localPosition = new Vector3(0f,-685f);

        EarthUISprite comp;
        
        comp = euiLayoutBase.FindComponent< EarthUISprite > ( trans, "Offset/ListBack_set/Background_Main" );
        if ( comp != null ){ comp.SetDimensions( comp.width, 1360 ); }
        
        comp = euiLayoutBase.FindComponent< EarthUISprite > ( trans, "Offset/Window_Set/Friend_InsideWin" );
        if ( comp != null ){ comp.SetDimensions( comp.width, 1430 ); }
    }
	
	/// <summary>
	/// Enables the batch button (yellow, white label) when any present has a non-empty itemId, and
	/// otherwise grays it out. Nothing changes when the window or PresentList is missing. It runs
	/// as euiPresentList's OnEndAction and again at the end of each receive request.
	/// </summary>
	private void UpdasteBatchButtonEnable()
	{
		Transform btn = null;
		if ( mTrans != null ){ btn = mTrans.FindChild( "Offset/Button_All" ); }
		
		if ( btn != null && SingletonMonoBehaviour< euiSceneMng >.instance.PresentList != null )
		{
			bool isAttach = false;
			foreach ( long key in SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.Keys )
			{
				commPresentInfo info;
				if ( SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.TryGetValue( key, out info ) )
				{
					if ( string.IsNullOrEmpty( info.itemId ) ){ continue; }
					else{ isAttach = true; break; }
				}
			}
			
			if ( !isAttach )
			{
				euiButton.Set( btn, euiButton.eType.Gray, false );
				uiUtil.SetLabelColor( btn,   "Label", new nguiColor( 128, 128, 128 ) );
				uiUtil.SetLabelOutlineColor( btn, "Label", new nguiColor( 64, 64, 64 ) );
			}
			else{
				euiButton.Set( btn, euiButton.eType.Yellow, true );
				uiUtil.SetLabelColor( btn,   "Label", new nguiColor( 255, 255, 255 ) );
				uiUtil.SetLabelOutlineColor( btn, "Label", new nguiColor( 0, 0, 0 ) );
			}
		}
	}
	
	private void OnTouchClose( GameObject obj )
	{
		// No closing while a receive request is in flight, so the coroutine never finishes against
		// a closed scene.
		if ( m_GerWaitCor != null ){ return; }
		
		EndScene();
	}
	
	private void OnTouchTab( GameObject obj )
	{
		if ( m_GerWaitCor != null ){ return; }
		
		// The return inside the lambda only skips the rest of the current item. ForEach still
		// visits the remaining tabs, but none of them match.
		m_TabList.ForEach(	(TabInfo item)=>
		{
			if ( item.tab.gameObject == obj )
			{
				if ( DispMode == item.mode ){ return; }
				
				ChangeDispModeScene( item.mode );
				return;
			}
		});
	}
	
	/// <summary>
	/// Public touch handler for a single present row. The present id is parsed from the name of the
	/// touched object's grandparent, and long.Parse throws if that name is not numeric. The confirm
	/// dialog is created before the request so that RequestGetPresent can fill it in and start it.
	/// </summary>
	public void OnTouchReceive( GameObject obj )
	{
		if ( m_GerWaitCor != null ){ return; }
		
		euiPresentConfirm ui = SingletonMonoBehaviour< nguiMng >.instance.AddMissingScene< euiPresentConfirm >();
		if ( ui != null ){ ui.Disp(); }
		
		long presentId = long.Parse( obj.transform.parent.parent.name );
		List< long > presentIdList = new List< long >();
		presentIdList.Add( presentId );
		
		if ( m_GerWaitCor == null ){ m_GerWaitCor = RequestGetPresent( presentIdList ); CoroutineMng.Start( m_GerWaitCor ); }
	}
	
	/// <summary>
	/// Collects up to BatchReceiveMax ids, in PresentList enumeration order. Presents with an empty
	/// itemId are skipped, which is also the test UpdasteBatchButtonEnable uses to enable this
	/// button.
	/// </summary>
	private void OnTouchBatchReceive( GameObject obj )
	{
		if ( m_GerWaitCor != null ){ return; }
		if ( SingletonMonoBehaviour< euiSceneMng >.instance.PresentList == null ||
             SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.Count == 0 ){ return; }
		
		List< long > presentIdList = new List< long >();
		
		foreach ( commPresentInfo info in SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.Values )
		{
			if ( string.IsNullOrEmpty( info.itemId ) ){ continue; }
			
			presentIdList.Add( info.id );
			
			if ( BatchReceiveMax <= presentIdList.Count ){ break; }
		}
		
		if ( presentIdList.Count != 0 )
		{
			//	複数個の受け取りでは確認ダイアログを２種類入れ替える.
			if ( presentIdList.Count == 1 )
			{
				euiPresentConfirm ui = SingletonMonoBehaviour< nguiMng >.instance.AddMissingScene< euiPresentConfirm >();
				if ( ui != null ){ ui.Disp(); }
			}
			else{
				euiPresentConfirmBunch ui = SingletonMonoBehaviour< nguiMng >.instance.AddMissingScene< euiPresentConfirmBunch >();
				if ( ui != null ){ ui.Disp(); }
			}
			
			//	受け取りリクエスト.
			if ( m_GerWaitCor == null ){ m_GerWaitCor = RequestGetPresent( presentIdList ); CoroutineMng.Start( m_GerWaitCor ); }
		}
	}
	
	/// <summary>
	/// Advances the history page only while the history list scene exists and the page is not
	/// already at m_PageMax. The list offset is page × per-page count, so page 2 with 25 per page
	/// gives offset 50.
	/// </summary>
	private void OnTouchNext( GameObject obj )
	{
		euiPresentHistoryList ui = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentHistoryList >();
		if ( ui != null )
		{
			if ( m_PageIdx == m_PageMax ){ return; }
			
			++m_PageIdx;
			
			ui.Offset = m_PageIdx * SingletonMonoBehaviour< dbVariableMast >.instance.GetInt( "MB_AR_LIMIT_PER_PAGE", 0 );
			ui.RefreshList();
		}
	}
	
	/// <summary>
	/// Steps back one history page, stopping at page 0, and recomputes the offset the same way.
	/// </summary>
	private void OnTouchForward( GameObject obj )
	{
		euiPresentHistoryList ui = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentHistoryList >();
		if ( ui != null )
		{
			if ( m_PageIdx == 0 ){ return; }
			
			--m_PageIdx;
			
			ui.Offset = m_PageIdx * SingletonMonoBehaviour< dbVariableMast >.instance.GetInt( "MB_AR_LIMIT_PER_PAGE", 0 );
			ui.RefreshList();
		}
	}
	
	/// <summary>
	/// listCnt comes from the caller. "Next" appears when listCnt exceeds the per-page count, and
	/// the bound checks then override both buttons. With 25 per page, listCnt 26 and page 0, "next"
	/// shows and "previous" hides; on page m_PageMax "next" hides regardless.
	/// </summary>
	public void SetActivePageBtn( int listCnt )
	{
		int dispCount = SingletonMonoBehaviour< dbVariableMast >.instance.GetInt( "MB_AR_LIMIT_PER_PAGE", 0 );
		
		if ( mTrans != null )
		{
			if ( 0 < m_PageIdx ){ uiUtil.SetActive( mTrans, "Offset/Button_Page02", true ); }
			if ( dispCount < listCnt ){ uiUtil.SetActive( mTrans, "Offset/Button_Page01", true ); }
			else{ uiUtil.SetActive( mTrans, "Offset/Button_Page01", false ); }
			
			if ( m_PageIdx == 0 )     { uiUtil.SetActive( mTrans, "Offset/Button_Page02", false ); }
			if ( m_PageIdx == m_PageMax ){ uiUtil.SetActive( mTrans, "Offset/Button_Page01", false ); }
		}
	}
	
	/// <summary>
	/// The old mode must be closed before DispMode changes, because CloseList picks the scene to
	/// end from the mode it is given.
	/// </summary>
	private void ChangeDispModeScene( eDispMode mode )
	{
		CloseList( DispMode );
		
		DispMode = mode;

		OpenList( DispMode );
	}

	/// <summary>
	/// Plays the selected tab's clip, then starts that mode's list scene. The List mode shows the
	/// batch button and hides the page buttons. The History mode hides the batch button and leaves
	/// the page buttons to SetActivePageBtn.
	/// </summary>
	private void OpenList( eDispMode mode )
	{
		m_TabList.ForEach(	(TabInfo item)=>
		{
            if ( item.mode == mode ){ uiUtil.PlayAnim( item.tab.parent, item.anim ); }
		});

        switch ( mode )
		{
	    case eDispMode.List:
			euiPresentList listUi = SingletonMonoBehaviour< nguiMng >.instance.AddMissingScene< euiPresentList >();
			if ( listUi != null )
			{
				// Lets the list refresh the batch button's state when it finishes.
				listUi.OnEndAction = UpdasteBatchButtonEnable;
				
	            listUi.StartScene();
	            listUi.Disp();
			}
			
			uiUtil.SetActive( mTrans, "Offset/Button_All", true );
			uiUtil.SetActive( mTrans, "Offset/Button_Page01", false );
			uiUtil.SetActive( mTrans, "Offset/Button_Page02", false );
            break;
        case eDispMode.History:
			euiPresentHistoryList historyUi = SingletonMonoBehaviour< nguiMng >.instance.AddMissingScene< euiPresentHistoryList >();
			if ( historyUi != null )
			{
	            historyUi.StartScene();
	            historyUi.Disp();
			}
			
			uiUtil.SetActive( mTrans, "Offset/Button_All", false );
            break;
        }
    }

    private void CloseList( eDispMode mode )
	{
        euiScene ui = null;
        
        switch ( mode )
		{
	    case eDispMode.List:
            ui = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentList >();
	        break;
	    case eDispMode.History:
	        // Only after paging past the first page is the cached history cleared and the index
	        // reset, so the next visit starts from page 0.
	        if ( 0 < m_PageIdx )
	        {
		        m_PageIdx = 0;
	        	SingletonMonoBehaviour< euiSceneMng >.instance.ClearPresentHistoryList();
			}
			
            ui = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentHistoryList >();
	        break;
        }

		if ( ui != null )
		{
		    ui.EndScene();
		}
    }

	//	リクエスト系.
	private IEnumerator m_GerWaitCor = null;
	
	/// <summary>
	/// Sends the receive request and polls until it completes. A failed request just releases the
	/// guard. A handled response closes both confirm dialogs and shows the server response.
	/// Otherwise the result is split into fail and success lists, which drive the dialogs, item
	/// grants and list updates below.
	/// </summary>
	private IEnumerator RequestGetPresent( List< long > presentIdList )
	{
		CommData data = SingletonMonoBehaviour< SessionMng >.instance.PresentGetPresent( null, presentIdList );
		
		while ( data.IsConnecting() ){ yield return 0; }
		
		if ( !data.IsSuccess() ){ m_GerWaitCor = null; yield break; }
		
		if ( data.handling )
		{
			SingletonMonoBehaviour< nguiMng >.instance.EndScene< euiPresentConfirm >();
			SingletonMonoBehaviour< nguiMng >.instance.EndScene< euiPresentConfirmBunch >();
			
			Earth.Dialog.Disp( data.response );
			
			m_GerWaitCor = null;
			yield break;
		}
		
		commPresentGet comm = SessionUtil.JsonToPresentGet( data );
		
		int total = comm.failList.Count + comm.successList.Count;
		
		//	失敗分の表示.
		if ( 0 < comm.failList.Count )
		{
			// A lone failure, or all of several requests failing, shows only the first failure
			// message and stops. With mixed results the failures are not shown and processing
			// continues with the successes.
			if ( total == 1 || ( comm.successList.Count == 0 && 1 < comm.failList.Count ) )
			{
				SingletonMonoBehaviour< nguiMng >.instance.EndScene< euiPresentConfirm >();
				SingletonMonoBehaviour< nguiMng >.instance.EndScene< euiPresentConfirmBunch >();
				
				List< string > valsList = new List< string >( comm.failList.Values );
				Earth.Dialog.Disp( valsList[ 0 ] );
				
				m_GerWaitCor = null;
				yield break;
			}
		}
		
		//	成功分の処理.
		if ( 0 < comm.successList.Count )
		{
			//	確認ダイアログ.
			if ( total == 1 )
			{
				// A single success keeps the single dialog and fills it from PresentList. This
				// must happen before the received entries are removed from PresentList further
				// down.
				SingletonMonoBehaviour< nguiMng >.instance.EndScene< euiPresentConfirmBunch >();
				
				euiPresentConfirm confirmUi = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentConfirm >();
				if ( confirmUi != null )
				{
					long presentId = comm.successList[ 0 ];
					commPresentInfo info;
					if ( SingletonMonoBehaviour< euiSceneMng >.instance.PresentList != null &&
					     SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.TryGetValue( presentId, out info ) )
					{
						confirmUi.Title  = info.title;
						confirmUi.Body   = info.body;
						confirmUi.ItemId = info.itemId;
						confirmUi.StartScene();
					}
				}
			}
			else{
				SingletonMonoBehaviour< nguiMng >.instance.EndScene< euiPresentConfirm >();
				
				euiPresentConfirmBunch confirmUi = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentConfirmBunch >();
				if ( confirmUi != null )
				{
					confirmUi.SuccessList = comm.successList;
					confirmUi.PresentList = SingletonMonoBehaviour< euiSceneMng >.instance.PresentList;
					confirmUi.StartScene();
				}
			}
			
			List< long > delList = new List< long >();
			
			// Each success grants its unique items through AddIdList, or, when its id list is
			// empty, adds the present's itemId and cnt as a plain item. An id missing from
			// comm.idList grants nothing here but is still removed from the list.
			foreach ( long presentId in comm.successList )
			{
				List< commUniqueItem > idList = null;
				if ( comm.idList.TryGetValue( presentId, out idList ) )
				{
					if ( 0 < idList.Count )
					{
						foreach ( commUniqueItem uniqueItem in idList )
						{
							SingletonMonoBehaviour< dbUser >.instance.AddIdList( uniqueItem );
						}
					}
					else{ if ( SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.ContainsKey( presentId ) ){ SingletonMonoBehaviour< dbUser >.instance.AddItem( SingletonMonoBehaviour< euiSceneMng >.instance.PresentList[ presentId ].itemId, SingletonMonoBehaviour< euiSceneMng >.instance.PresentList[ presentId ].cnt ); } }
					
				}
				
				delList.Add( presentId );
			}
			
			if ( 0 < delList.Count )
			{
				int cnt = delList.Count;
				
				// Rebuilds the history so that the just-received presents come first, stamped with
				// the current time, and the previous entries fill up to the per-page limit. With a
				// limit of 25 and 3 received, up to 22 old entries remain; a negative remainder
				// adds none.
				if ( SingletonMonoBehaviour< euiSceneMng >.instance.HistoryList != null )
				{
					List< commPresentInfo > tmp = new List< commPresentInfo >( SingletonMonoBehaviour< euiSceneMng >.instance.HistoryList.Values );
					SingletonMonoBehaviour< euiSceneMng >.instance.HistoryList.Clear();
					
					for ( int i = 0; i < cnt; i++ )
					{
						commPresentInfo info;
						if ( SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.TryGetValue( delList[ i ], out info ) )
						{
							info.modDt = EarthUtil.NowUnixTime();;
							SingletonMonoBehaviour< euiSceneMng >.instance.HistoryList.Add( delList[ i ], info );
						}
					}
					
					int lest = SingletonMonoBehaviour< dbVariableMast >.instance.GetInt( "MB_AR_LIMIT_PER_PAGE", 25 ) - SingletonMonoBehaviour< euiSceneMng >.instance.HistoryList.Count;
					for ( int i = 0; i < lest; i++ )
					{
						if ( tmp.Count <= i ){ break; }
						SingletonMonoBehaviour< euiSceneMng >.instance.HistoryList.Add( tmp[ i ].id, tmp[ i ] );
					}
					
				}

				// Removal comes last because the history rebuild above reads these entries from
				// PresentList.
				for ( int i = 0; i < cnt; i++ )
				{
					SingletonMonoBehaviour< euiSceneMng >.instance.PresentList.Remove( delList[ i ] );
				}
			}
			
			euiPresentList listUi = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentList >();
			if ( listUi != null )
			{
				listUi.RefreshPresentPanel();
			}
		}
		
		// Re-evaluates the batch button, then clears the guard so new receive requests and close
		// are accepted again.
		UpdasteBatchButtonEnable();
		
		m_GerWaitCor = null;
	}
}
