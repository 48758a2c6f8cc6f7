/*
 * Shows a selectable list of gacha entries as banner buttons, a paged view of each entry's
 * featured sets and items, and the buttons that open the purchase confirmation.
 * SetRequestGacyaInfo must fill m_InfoList before SceneMain runs. SceneMain loads the UI and
 * sprites, fetches open history for the entries that need it, and builds the layout in Init.
 * SetVisible then starts DispWait, which waits for both child panels before showing the first
 * page. Banner taps, arrows and flicks change the shared SelIdx and m_FeatureIdx, and every
 * refresh reads the page lists that ChangeFeatureList builds.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[RequireComponent( typeof( PointingFlick ) )]
public class euiGacyaTop : euiScene {
	/// <summary>
	/// Holds each sprite name this scene has loaded, with no duplicates, so that Unload can release
	/// all of them.
	/// </summary>
	private List<string> m_nguiSpriteList                 = new List<string>();
	private nguiObject   m_TopUi;
	private Transform    mTrans;
	private euiGacyaDetailInfo m_InfoUi;
	private euiGacyaFeature m_FeatureUi;

	private List<commMysteryInfo> m_InfoList;
	private List<string>          m_HistoryList;
	private List<string>		  m_FeatureList;
	/// <summary>
	/// m_FeatureCnt is the total page count, set pages plus single pages; m_FeatureIdx is the
	/// current page and runs from 0 to m_FeatureCnt - 1.
	/// </summary>
	private int                   m_FeatureCnt;
	private int   m_FeatureIdx;
	private bool  m_IsSetEquip;
	/// <summary>
	/// Index of the selected banner in m_InfoList. It is restored from and saved to
	/// euiSceneMng.currentBtn, so the selection survives reopening the scene.
	/// </summary>
	private int   SelIdx;

	/// <summary>
	/// Set ids in the key order of the selected entry's setList; index i here belongs to page i
	/// while set mode is on.
	/// </summary>
	private List<string>          m_SetList = new List<string>();

	private PointingFlick pointingFlick;

	/// <summary>
	/// A non-null handle means that coroutine is running. Each coroutine nulls its own field when
	/// it finishes, so these fields also act as guards against starting it twice.
	/// </summary>
	private IEnumerator m_DispWaitCor = null;
	private IEnumerator m_UpdateWaitCor = null;
	private IEnumerator m_RequestCor = null;

	/// <summary>
	/// There are exactly four banner button objects, Button1 to Button4, so at most four entries
	/// get a banner.
	/// </summary>
	private readonly int BannerViewMax = 4;

	/// <summary>
	/// Counts page changes for GCChecker. It is reset when it reaches Border, so the byte cannot
	/// overflow.
	/// </summary>
	private byte m_Cnt = 0;
	/// <summary>
	/// endDt values are seconds counted from this UTC epoch.
	/// </summary>
	private readonly DateTime UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
	private readonly byte Border = 10;

	public Transform cachedTransform { get { return mTrans; } }

	//========================================================================
	//
	//共通処理系
	//
	//========================================================================
	protected override void FinalizeScene() {
		// The child panels are ended together with this scene, and the selection is stored so Init
		// can restore it next time.
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaDetailInfo>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaFeature>();
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaRatioList>();

		SingletonMonoBehaviour<euiSceneMng>.instance.currentBtn = SelIdx;

		Unload();
	}

	/// <summary>
	/// Steps run in this order: load the UI object, start the history request, load the banner
	/// sprites, wait for the request, then Init. isInit stays false until the end, which holds
	/// DispWait back.
	/// </summary>
	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		isInit = false;

		Load();
		if( !m_TopUi.isLoaded ) { yield return WaitLoadObject( m_TopUi ); }
		// If the UI object fails to load, the scene closes itself instead of building anything.
		if( m_TopUi.isError ) {
			EndScene();
			yield break;
		}

		// Open history is requested only for entries with a nonzero firstTimeOnlyTypeB, because
		// the rare badge in ChangeFeatureList is checked only for those entries.
		List<string> mysteryIds = new List<string>();
		m_InfoList.ForEach(comm =>
		{
			if (comm.firstTimeOnlyTypeB != 0)
			{
				mysteryIds.Add(comm.id);
			}
		});
		if(mysteryIds.Count != 0 && m_RequestCor == null)
		{
			m_RequestCor = RequestOpenHistory(mysteryIds);
			CoroutineMng.Start(m_RequestCor);
		}

		int cnt = m_InfoList.Count;
		for ( int i = 0; i < cnt; ++i ) {
			// Each entry id is also a sprite name, and ChangeFeatureList later draws it as the
			// banner image.
			LoadSpriteAndAddList( m_InfoList[i].id );
		}
		// A snapshot is iterated because changing a List while a foreach walks it throws, and the
		// loop yields between sprites.
		List<string> tmp = new List<string>( m_nguiSpriteList );
		foreach ( var spr in tmp ) {
			if ( !IsLoadedSprite( spr ) ) {
				yield return WaitLoadSprite( spr );
			}
		}
		
		// ChangeFeatureList reads m_HistoryList, so Init and display wait until the request
		// coroutine clears its handle.
		while ( m_RequestCor != null ) { yield return null; }

		Init();

		isInit = true;
	}

	protected override void SetVisible( bool visible ) {
		// Repeated calls with the same value do nothing, so the display coroutine is never started
		// twice.
		if ( m_visible == visible ) { return; }
		m_visible = visible;

		if ( visible ) {
			this.ChangeLoadPriority( m_TopUi );
			foreach ( var spr in m_nguiSpriteList ) {
				ChangeSpriteLoadPriority( spr );
			}
			if ( m_DispWaitCor == null ) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if ( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			// Hiding first stops any display still pending, so it cannot show the panels after
			// they are turned off.
			DispOffWait();
		}
		// Flick input only works while the scene is visible.
		if ( pointingFlick != null ) { pointingFlick.enabled = visible; }
	}

	/// <summary>
	/// Waits for this scene and then for both child panels to finish init. It sizes the panels for
	/// the entry count, builds the pages for SelIdx and shows the current page. When there are no
	/// pages, the child panels stay hidden.
	/// </summary>
	private IEnumerator DispWait() {
		while ( !isInit ) { yield return null; }
		if( mTrans != null ) { uiUtil.PlayAnim( mTrans, "open" ); }

		while ( !m_InfoUi.isInit ) { yield return null; }
		while ( !m_FeatureUi.isInit ) { yield return null; }

		m_InfoUi.FitWin( m_InfoList.Count );
		m_FeatureUi.FitWin( m_InfoList.Count );

		ChangeFeatureList();
		if( m_FeatureCnt != 0 ) {
			m_InfoUi.UpdateFutureInfo( m_FeatureIdx, m_FeatureCnt );
			// Example: with 2 sets and 3 single features, m_FeatureCnt is 5; pages 0 and 1 are
			// sets, and page 3 maps to m_FeatureList[3 - 2] = m_FeatureList[1].
			if( m_IsSetEquip && m_FeatureIdx < m_InfoList[SelIdx].setList.Count ) {
				// In set mode the first pages are the sets, then the single features.
				var setId = m_SetList[m_FeatureIdx];
				m_InfoUi.UpdateSetFutureInfo( setId, m_InfoList[SelIdx].setList[setId] );
				m_FeatureUi.UpdateFutureInfo( m_InfoList[SelIdx].setList[setId] );
			}
			else if( m_IsSetEquip ) {
				int singleIdx = m_FeatureIdx - m_InfoList[SelIdx].setList.Count;
				m_InfoUi.UpdateSingleFutureInfo( m_FeatureList[singleIdx] );
				m_FeatureUi.UpdateFutureInfo( m_FeatureList[singleIdx] );
			}
			else {
				m_InfoUi.UpdateSingleFutureInfo( m_FeatureList[m_FeatureIdx] );
				m_FeatureUi.UpdateFutureInfo( m_FeatureList[m_FeatureIdx] );
			}
			m_InfoUi.Disp();
			m_FeatureUi.Disp();
		}
		m_DispWaitCor = null;
	}
	/// <summary>
	/// Hides both child panels, then closes and deactivates the top UI if it has been instantiated.
	/// </summary>
	private void DispOffWait() {
		m_InfoUi.DispOff();
		m_FeatureUi.DispOff();

		if( mTrans != null ) {
			uiUtil.PlayAnim( mTrans, "close" );
			uiUtil.SetActive( mTrans, false );
		}
	}

	public override bool IsActive() {
		return uiUtil.IsActive( m_TopUi );
	}

	/// <summary>
	/// Each part is created only if it is missing, so calling this again keeps the existing
	/// objects.
	/// </summary>
	private void Load() {
		if ( m_TopUi == null ) {
			m_TopUi = LoadObject( "Shop_Chest_Cabinet_UI" );
		}
		if ( m_InfoUi == null ) {
			m_InfoUi = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiGacyaDetailInfo>();
		}
		if ( m_FeatureUi == null ) {
			m_FeatureUi = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiGacyaFeature>();
		}

		// PointingFlick is guaranteed on this object by the RequireComponent attribute on the
		// class.
		pointingFlick = GetComponent<PointingFlick>();
	}
	/// <summary>
	/// m_InfoList is dropped here, so SetRequestGacyaInfo must run again before the next SceneMain.
	/// </summary>
	private void Unload() {
		DestroyObject( ref m_TopUi );
		UnloadSprites( ref m_nguiSpriteList );

		if( m_InfoList != null ) {
			m_InfoList.Clear();
			m_InfoList = null;
		}

		if( m_HistoryList != null )
		{
			m_HistoryList.Clear();
			m_HistoryList = null;
		}
	}

	/// <summary>
	/// Empty names are skipped, and a name already in the list is not loaded again.
	/// </summary>
	private void LoadSpriteAndAddList( string spritename ) {
		if ( !string.IsNullOrEmpty( spritename ) ) {
			if ( m_nguiSpriteList == null ) {
				m_nguiSpriteList = new List<string>();
			}
			if ( !m_nguiSpriteList.Contains( spritename ) ) {
				LoadSprite( spritename, 10 );
				m_nguiSpriteList.Add( spritename );
			}
		}
	}

	/// <summary>
	/// Builds the instantiated UI hidden, lays out the banners and wires every touch handler. After
	/// this, mTrans is set, which ChangeFeatureList and SetActiveCursor depend on.
	/// </summary>
	private void Init() {
		m_TopUi.Instantiate( gameObject );

		Transform tr = mTrans = m_TopUi.transform;

		uiUtil.SetActive( tr, false );

		uiUtil.InitAnim( tr, new string[] { "idle_out", "open", "close" } );

		int bannerCnt = m_InfoList.Count;

		SelIdx = SingletonMonoBehaviour<euiSceneMng>.instance.currentBtn;
		// A stored index past the end falls back to the first banner; for example, 2 entries and a
		// stored 3 give 2 < 4, so SelIdx becomes 0.
		if ( bannerCnt < SelIdx + 1 ) {
			SelIdx = 0;
		}

		// A single entry needs no selector, so all buttons are hidden and the panel is moved up.
		if ( bannerCnt == 1 ) {
			tr.localPosition = new Vector3( 0f, 40f );
			uiUtil.SetActive( tr, "Offset/Select_Banner/Button1", false );
			uiUtil.SetActive( tr, "Offset/Select_Banner/Button2", false );
			uiUtil.SetActive( tr, "Offset/Select_Banner/Button3", false );
			uiUtil.SetActive( tr, "Offset/Select_Banner/Button4", false );
		}
		else {
			tr.localPosition = new Vector3( 0f, -10f );
			for ( int idx = 0; idx < BannerViewMax; idx++ ) {
				Transform trans = tr.FindChild( "Offset/Select_Banner/Button" + ( idx + 1 ) );
				if ( trans != null ) {
					if ( idx == SelIdx ) {
						uiUtil.SetActive( trans, "Frame", true );
						uiUtil.SetActive( trans, "Dark", false );
					}
					else {
						uiUtil.SetActive( trans, "Frame", false );
						uiUtil.SetActive( trans, "Dark", true );
					}

					if ( bannerCnt <= idx ) {
						uiUtil.SetActive( trans, false );
					}
					else {
						uiUtil.SetActive( trans, true );

						// Centres the banners 128 units apart; with 3 entries, x is -128, 0 and
						// 128.
						float x = -64 * ( bannerCnt - 1 ) + 128 * idx;
						trans.localPosition = new Vector3( x, 0f );
						
						uiUtil.SetLabelMsg( trans, "Label", m_InfoList[idx].id + "_CATEGORY" );
					}
				}
			}
		}

		// The tutorial gacha gets no ratio info button.
		if(Earth.GacyaSession.TutorialGacyaID == m_InfoList[ SelIdx ].id) {
			uiUtil.SetActive( tr, "Offset/Button_Info", false );
		}

		euiButton.AddTouchEvent( tr, "Offset/Button_Info", OnTouchRatio );
		euiButton.AddTouchEvent( tr, "Offset/Button_Open1", OnTouchOpenOnce );
		euiButton.AddTouchEvent( tr, "Offset/Button_Open2", OnTouchOpenMultiple );
		euiButton.AddTouchEvent( tr, "Offset/Select_Banner/Button1", OnTouchBanner1 );
		euiButton.AddTouchEvent( tr, "Offset/Select_Banner/Button2", OnTouchBanner2 );
		euiButton.AddTouchEvent( tr, "Offset/Select_Banner/Button3", OnTouchBanner3 );
		euiButton.AddTouchEvent( tr, "Offset/Select_Banner/Button4", OnTouchBanner4 );

		// Press and release on the background are passed to PointingFlick, which reports swipes
		// through OnFlick.
		euiButton.AddTouchEvent( tr, "Offset/Bg", EarthUIButton.Trigger.OnPress, OnTouchBgPress );
		euiButton.AddTouchEvent( tr, "Offset/Bg", EarthUIButton.Trigger.OnRelease, OnTouchBgRelease );

		if ( pointingFlick != null ) { pointingFlick.OnFlickAction = OnFlick; }
	}

	//========================================================================
	//
	//操作系
	//
	//========================================================================
	public void OnTouchArrowL( GameObject obj ) {
		// The page index wraps around; with 5 pages, going left from 0 gives 4.
		m_FeatureIdx--;
		if ( m_FeatureIdx < 0 ) {
			m_FeatureIdx = m_FeatureCnt - 1;
		}
		ChangeFutureInfo();
	}
	public void OnTouchArrowR( GameObject obj ) {
		m_FeatureIdx++;
		if ( m_FeatureCnt <= m_FeatureIdx ) {
			m_FeatureIdx = 0;
		}
		ChangeFutureInfo();
	}

	/// <summary>
	/// Runs after the close animation. It counts toward a forced GC, waits until the feature panel
	/// has redrawn its render texture, and then fills and opens the info panel for the same page.
	/// Clearing the handle at the end lets flicks and banner taps through again.
	/// </summary>
	private IEnumerator UpdateWaitRenderTexture() {
		GCChecker( Border );

		while ( m_FeatureUi.IsUpdateRenderTexture() ) { yield return null; }

		m_InfoUi.UpdateFutureInfo( m_FeatureIdx, m_FeatureCnt );
		if( m_IsSetEquip ) {
			if( m_FeatureIdx < m_InfoList[ SelIdx ].setList.Count ) {
				string setId = m_SetList[ m_FeatureIdx ];
				m_InfoUi.UpdateSetFutureInfo( setId, m_InfoList[ SelIdx ].setList[ setId ] );
			}
			else {
				// Single pages come after the set pages, so the set count is subtracted to index
				// m_FeatureList.
				m_InfoUi.UpdateSingleFutureInfo( m_FeatureList[ m_FeatureIdx - m_InfoList[ SelIdx ].setList.Count ] );
 			}

		}
		else {
			m_InfoUi.UpdateSingleFutureInfo( m_FeatureList[ m_FeatureIdx ] );
		}
		m_InfoUi.OpenAnime();

		m_UpdateWaitCor = null;
	}

	public void OnTouchNotice( GameObject obj ) {
		if( m_InfoList != null && m_InfoList.Count != 0 ) {
			// An infoId of 0 means the entry has no notice, so nothing is shown.
			if( m_InfoList[ SelIdx ].infoId == 0 ) {
				return;
			}
			Earth.NoticeUI.NoticeDetail.Disp( m_InfoList[ SelIdx ].infoId, euiNoticeDetail.eDispMode.GACYA, () => {

			} );
		}
	}

	public void OnTouchRatio( GameObject obj ) {
		if( m_InfoList != null && m_InfoList.Count != 0 ) {
			// The ratio list gets the currently selected entry.
			euiGacyaRatioList ui = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaRatioList>();
			ui.GacyaInfo = m_InfoList[ SelIdx ];
			ui.StartScene();
			ui.Disp();
		}
	}
	private void CloseRatioList() {
		euiGacyaRatioList ui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaRatioList>();
		if( ui != null ) {
			ui.EndScene();
		}
	}

	private void OnTouchBgPress( GameObject obj ) {
		if ( pointingFlick != null ) { pointingFlick.OnPress(); }
	}
	private void OnTouchBgRelease( GameObject obj ) {
		if ( pointingFlick != null ) { pointingFlick.OnRelease(); }
	}
	/// <summary>
	/// Input is ignored while a page change is in progress. A left flick moves to the next page and
	/// any other direction to the previous one.
	/// </summary>
	private void OnFlick( int dir ) {
		if ( m_UpdateWaitCor != null ) { return; }

		bool isLeft = PointingFlick.IsLeftFlick( dir );
		if ( isLeft ) {
			OnTouchArrowR( null );
		}
		else {
			OnTouchArrowL( null );
		}
	}

	/// <summary>
	/// Sorts ascending by order. List.Sort is not stable, so entries with the same order may end up
	/// in any relative order.
	/// </summary>
	private static int CompareOrder(commMysteryInfo commX, commMysteryInfo commY) {
		if (commX.order > commY.order) {
			return 1;
		}
		if (commX.order < commY.order) {
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// The single and multiple buttons differ only in the GacyaType they pass to the confirm
	/// dialog, "A" or "B".
	/// </summary>
	private void OnTouchOpenOnce( GameObject obj ) {
		if ( CheckCategoryFull() ) { return; }

		if( m_InfoList != null && m_InfoList.Count != 0 ) {
			euiGacyaConfirm ui = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaConfirm>();
			if( ui != null ) {
				commMysteryInfo comm = new commMysteryInfo();
				comm = m_InfoList[ SelIdx ];
				ui.GacyaInfo = comm;
				ui.GacyaType = "A";
				ui.StartScene();
				ui.Disp();
			}
		}
	}
	private void OnTouchOpenMultiple( GameObject obj ) {
		if ( CheckCategoryFull() ) { return; }

		if ( m_InfoList != null && m_InfoList.Count != 0 ) {
			euiGacyaConfirm ui = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaConfirm>();
			if ( ui != null ) {
				commMysteryInfo comm = new commMysteryInfo();
				comm = m_InfoList[SelIdx];
				ui.GacyaInfo = comm;
				ui.GacyaType = "B";
				ui.StartScene();
				ui.Disp();
			}
		}
	}
	/// <summary>
	/// Blocks drawing when either the equipment or the skill category is full, plays a warning and
	/// shows the limit-over scene.
	/// </summary>
	private bool CheckCategoryFull() {
		//アイテム欄がいっぱいの場合はガチャを回せないようにする
		if ( SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull( eITEMCATEGORY.EQUIP ) ||
		     SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull( eITEMCATEGORY.SKILL ) ) {
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("OPEN_COMMON_WARNING");
			SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeonLimitOver>();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Tapping the banner that is already selected, or tapping during a page change, does nothing.
	/// Otherwise the selection moves, the page resets to 0, and the pages are rebuilt and redrawn.
	/// </summary>
	private void OnTouchBanner1( GameObject obj ) {
		if ( SelIdx == 0 ) { return; }
		if ( m_UpdateWaitCor != null ) { return; }

		SetActiveCursor( 0, obj );

		ChangeFeatureList();
		ChangeFutureInfo();
	}
	private void OnTouchBanner2( GameObject obj ) {
		if ( SelIdx == 1 ) { return; }
		if ( m_UpdateWaitCor != null ) { return; }

		SetActiveCursor( 1, obj );
		
		ChangeFeatureList();
		ChangeFutureInfo();
	}
	private void OnTouchBanner3( GameObject obj ) {
		if ( SelIdx == 2 ) { return; }
		if ( m_UpdateWaitCor != null ) { return; }

		SetActiveCursor( 2, obj );

		ChangeFeatureList();
		ChangeFutureInfo();
	}
	private void OnTouchBanner4( GameObject obj ) {
		if ( SelIdx == 3 ) { return; }
		if ( m_UpdateWaitCor != null ) { return; }

		SetActiveCursor( 3, obj );

		ChangeFeatureList();
		ChangeFutureInfo();
	}

	private void SetActiveCursor( int idx, GameObject obj ) {

		if( mTrans != null ) {
			// This must run before SelIdx is overwritten, because the old index locates the button
			// to unhighlight.
			Transform unselectTr = mTrans.FindChild( "Offset/Select_Banner/Button" + ( SelIdx + 1 ) );
			if( unselectTr != null ) {
				uiUtil.SetActive( unselectTr, "Frame", false );
				uiUtil.SetActive( unselectTr, "Dark", true );
			}
		}
		uiUtil.SetActive( obj.transform, "Frame", true );
		uiUtil.SetActive( obj.transform, "Dark", false );
		SelIdx = idx;
		m_FeatureIdx = 0;
	}

	/// <summary>
	/// Only the dictionary values are kept; they are sorted by order, and that order decides banner
	/// positions and indices.
	/// </summary>
	public void SetRequestGacyaInfo( Dictionary< string, commMysteryInfo > list ) {
		m_InfoList = new List<commMysteryInfo>( list.Values );
		m_InfoList.Sort( CompareOrder );
	}

	/// <summary>
	/// Does nothing until Init has set mTrans. Builds the page lists for SelIdx: items that belong
	/// to any set are removed from the single list. For example, featureList [a,b,c,d] with set S1
	/// [a,b] gives m_FeatureList [c,d], m_SetList [S1] and 3 pages. It also refreshes the banner
	/// image, period label, rare badge and buy buttons.
	/// </summary>
	private void ChangeFeatureList() {
		if( 0 < m_InfoList.Count ) {
			if( mTrans != null ) {
				uiUtil.SetSprite( mTrans, "Offset/Banner", m_InfoList[ SelIdx ].id );
				m_FeatureList = new List<string>( m_InfoList[ SelIdx ].featureList );
				if( 0 < m_InfoList[ SelIdx ].setList.Count ) {
					List<string> delList = new List<string>();
					foreach( var list in m_InfoList[ SelIdx ].setList.Values ) {
						list.ForEach(itemId => {
							if( m_FeatureList.Contains( itemId ) ) {
								delList.Add( itemId );
							}
						});
					}
					delList.ForEach(itemId => {
						m_FeatureList.Remove( itemId );
					});

					// m_SetList is rebuilt only in set mode; in other modes m_IsSetEquip is false,
					// so its contents are not read.
					m_SetList.Clear();
					foreach( var id in m_InfoList[ SelIdx ].setList.Keys ) {
						m_SetList.Add( id );
					}
					m_FeatureCnt = m_FeatureList.Count + m_InfoList[ SelIdx ].setList.Count;
					m_IsSetEquip = true;
				}
				else {
					m_FeatureCnt = m_FeatureList.Count;
					m_IsSetEquip = false;
				}

				// Flicking is enabled only when there is more than one page to move between.
				if( 1 < m_FeatureCnt ) { euiButton.SetTouchEventEnable( mTrans, "Offset/Bg", true, true ); }
				else { euiButton.SetTouchEventEnable( mTrans, "Offset/Bg", false, true ); }

				if( Earth.GacyaSession.TutorialGacyaID == m_InfoList[ SelIdx ].id ) {
					uiUtil.SetActive( mTrans, "Offset/Term_Info", false );
				} else {
					uiUtil.SetActive( mTrans, "Offset/Term_Info", true );
					// Converts endDt to local time and fills the m, d, h and i placeholders with
					// two-digit values before the label message is set.
					DateTime endTime = UnixEpoch.AddSeconds( m_InfoList[ SelIdx ].endDt ).ToLocalTime();
					
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "m", endTime.Month.ToString( "00" ) );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "d", endTime.Day.ToString( "00" ) );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "h", endTime.Hour.ToString( "00" ) );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "i", endTime.Minute.ToString( "00" ) );
					uiUtil.SetLabelMsg( mTrans, "Offset/Term_Info/Label", "SYS_QST_TIME_LIMIT" );
				}

				// The rare badge is shown only when the entry is first-time-only, has not been
				// opened yet according to the history, and has a rare message; the text of that
				// message is used as the star sprite name.
				if (m_InfoList[SelIdx].firstTimeOnlyTypeB != 0 && !m_HistoryList.Contains(m_InfoList[SelIdx].id) && SingletonMonoBehaviour<msgMng>.instance.ExistsId(m_InfoList[SelIdx].id + "_RARE"))
				{
					uiUtil.SetActive(mTrans, "Offset/Info_Offset", true);
					uiUtil.SetSprite(mTrans, "Offset/Info_Offset/Star", SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_InfoList[SelIdx].id + "_RARE"));
				}
				else
				{
					uiUtil.SetActive(mTrans, "Offset/Info_Offset", false);
				}

				Transform execBtn1 = mTrans.FindChild( "Offset/Button_Open1" );
				Transform execBtn2 = mTrans.FindChild( "Offset/Button_Open2" );
				Transform infoOffset = mTrans.FindChild( "Offset/Info_Offset" );
				if( execBtn1 != null && execBtn2 != null ) {
					ePLAY_TYPE playType = ePLAY_TYPE.NONE;
					uiUtil.SetActive( execBtn1, false );
					uiUtil.SetActive( execBtn2, false );
					// cntA enables the single button and cntB the multiple button. When both are
					// on, the buttons sit side by side at x = ±110; when only one is on, it is
					// centred.
					if( 0 < m_InfoList[ SelIdx ].cntA ) { playType |= ePLAY_TYPE.A; }
					if( 0 < m_InfoList[ SelIdx ].cntB ) { playType |= ePLAY_TYPE.B; }

					if( ( playType & ePLAY_TYPE.A ) != 0 ) {
						uiUtil.SetActive( execBtn1, true );
						uiUtil.SetLabelMsg( execBtn1, "Label", "SYS_GACYA" );
					}
					if( ( playType & ePLAY_TYPE.B ) != 0 ) {
						uiUtil.SetActive( execBtn2, true );
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", m_InfoList[ SelIdx ].cntB );
						uiUtil.SetLabelMsg( execBtn2, "Label", "SYS_GACYA_MULTIPLE" );
					}

					if( playType == ePLAY_TYPE.ALL ) {
						if( infoOffset != null ) {
							infoOffset.localPosition = new Vector3( 110f, -238f );
						}
						execBtn1.localPosition = new Vector3( -110f, -280f );
						execBtn2.localPosition = new Vector3( 110f, -280f );
					} else {
						if( infoOffset != null ) {
							infoOffset.localPosition = new Vector3( 0f, -238f );
						}
						if( ( playType & ePLAY_TYPE.A ) != 0 ) { execBtn1.localPosition = new Vector3( 0f, -280f ); }
						if( ( playType & ePLAY_TYPE.B ) != 0 ) { execBtn2.localPosition = new Vector3( 0f, -280f ); }
					}
					// Both buttons use the purchase item's icon. The placeholders are inserted
					// again right before each label, because both labels use the same message with
					// a different num value.
					LoadSpriteAndAddList( m_InfoList[ SelIdx ].purchaseId );
					uiUtil.SetSprite( execBtn1, "Icon", m_InfoList[SelIdx].purchaseId );
					uiUtil.SetSprite( execBtn2, "Icon", m_InfoList[SelIdx].purchaseId );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "item", m_InfoList[ SelIdx ].purchaseId );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", m_InfoList[ SelIdx ].priceA );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "unit", Earth.Item.GetUnitMsgID( m_InfoList[ SelIdx ].purchaseId ) );
					uiUtil.SetLabelMsg( execBtn1, "Icon/Label", "SYS_GACYA_EXEC_ITEM" );

					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "item", m_InfoList[ SelIdx ].purchaseId );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", m_InfoList[ SelIdx ].priceB );
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "unit", Earth.Item.GetUnitMsgID( m_InfoList[ SelIdx ].purchaseId ) );
					uiUtil.SetLabelMsg( execBtn2, "Icon/Label", "SYS_GACYA_EXEC_ITEM" );
				}
			}
		}
	}
	/// <summary>
	/// Plays the info panel's close animation, and in its callback points the feature panel at the
	/// current page. The render-texture wait is started only if it is not already running.
	/// </summary>
	private void ChangeFutureInfo() {
		if( m_InfoUi == null ) { return; }

		m_InfoUi.CloseAnime( () => {
			if( m_IsSetEquip ) {
				if( m_FeatureIdx < m_InfoList[ SelIdx ].setList.Count ) {
					string setId = m_SetList[ m_FeatureIdx ];
					m_FeatureUi.UpdateFutureInfo( m_InfoList[ SelIdx ].setList[ setId ] );
				}
				else {
					m_FeatureUi.UpdateFutureInfo( m_FeatureList[ m_FeatureIdx - m_InfoList[ SelIdx ].setList.Count ] );
 				}
			}
			else {
				 m_FeatureUi.UpdateFutureInfo( m_FeatureList[ m_FeatureIdx ] );
			}

			if( m_UpdateWaitCor == null ) {
				m_UpdateWaitCor = UpdateWaitRenderTexture();
				CoroutineMng.Start( m_UpdateWaitCor );
			}
		} );
	}

	/// <summary>
	/// With a border of 10, every tenth call runs a full garbage collection and resets the counter.
	/// </summary>
	private void GCChecker( byte _border ) {
		m_Cnt++;
		if ( m_Cnt >= _border ) {
			m_Cnt = 0;
			SystemUtil.RunFullGC();
		}
	}

	/// <summary>
	/// Polls the request once per frame. On success it fills m_HistoryList; on failure the list is
	/// left as it was. Clearing m_RequestCor releases the wait in SceneMain.
	/// </summary>
	private IEnumerator RequestOpenHistory(List<string> mysteryIds)
	{
		CommData comm = SingletonMonoBehaviour<SessionMng>.instance.MysteryOpenHistory(null, mysteryIds);
		while(comm.IsConnecting())
		{
			yield return null;
		}
		if(comm.IsSuccess())
		{
			SessionUtil.JsonToMysteryOpenHistory(comm, out m_HistoryList);
		}
		m_RequestCor = null;
	}

	/// <summary>
	/// A is 1 and B is 2, so ALL, which is 3, means both buttons are available.
	/// </summary>
	private enum ePLAY_TYPE {
		NONE = 0,
		A,
		B,
		ALL = A | B
	};
}
