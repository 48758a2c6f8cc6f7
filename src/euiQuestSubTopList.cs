/*
 * Builds a vertical scrolling list with one panel per area id, taken from dbQuestUser's sub-quest
 * ids or, when IsMultiMode is set, its multi basic ids. SceneMain loads two layouts, creates the
 * list, adds the panels and waits for their sprites, then Init sets up the empty-list label and
 * sets isInit, which DispWait waits for before it refreshes panel contents and reveals them.
 * Touching a panel records its id in m_AreaId and starts MoveWait, which lifts the panel out of
 * the list and slides it up; when that tween ends, OnEndAction receives the id. Once m_AreaId is
 * set, further panel touches become a back action on euiQuest.
 */
using System.Collections.Generic;
using System.Collections;

public class euiQuestSubTopList : euiScene
{
	//=======================================================================
	// メンバ変数
	//=======================================================================
	//ui
	private nguiObject		m_preLoadUi;
	private nguiObject		m_TextUi;
	private nguiListPanel	m_listPanel = null;

	//テクスチャ
	private List<string>	m_nguiSpriteList = new List<string>();
	/// <summary>
	/// Sprite loaded once in LoadPanelAndAddList and drawn on both the Paper and Paper_Dark sprites
	/// of every panel.
	/// </summary>
	private readonly string	SubPanel = "quest_paper_top3";

	//データ
	private string	m_AreaId;
	/// <summary>
	/// Keyed by area id, which is also each panel root's name; OnTouchPanel and SetPanelActive look
	/// panels up by that name, and a repeated id from dbQuestUser makes Dictionary.Add throw.
	/// </summary>
	private Dictionary<string, AreaPanel> m_AreaList = new Dictionary<string, AreaPanel>();
	/// <summary>
	/// Panels are pushed in list order, so DispWait pops and reveals them last-first; the stack is
	/// filled only while panels are loaded.
	/// </summary>
	private Stack<AreaPanel> m_ViewList = new Stack<AreaPanel>();

	/// <summary>
	/// Receives m_AreaId after the selected panel's upward tween finishes.
	/// </summary>
	public System.Action<string> OnEndAction;
	/// <summary>
	/// Non-null while MoveWait is pending; OnTouchPanel will not start a second one, and hiding the
	/// scene stops it.
	/// </summary>
	private IEnumerator m_MoveWaitCor = null;

	/// <summary>
	/// When true, panels appear at once: no slide-in tweens are created in LoadPanelAndAddList and
	/// DispWait skips the staggered playback.
	/// </summary>
	public bool	IsBack { get; set; }
	/// <summary>
	/// Chooses the dbQuestUser data source, the list clip region and whether the completion-rate
	/// label is shown.
	/// </summary>
	public bool IsMultiMode { get; set; }

	//=======================================================================
	// ユーザコード
	//=======================================================================
	//------------------------------------------------------------
	/*! このシーンが持つ内部データをすべて解放する
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	protected override void FinalizeScene()
	{
		Unload();
	}

	//------------------------------------------------------------
	/*! シーンのメイン部分
	 * @param	void
	 * @return	IEnumerator 次フレームに持ち越す際に使用する */
	//------------------------------------------------------------
	protected override IEnumerator SceneMain()
	{
		// Scales the scene uniformly on all three axes by the screen scale.
		m_transform.localScale = new UnityEngine.Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		// Keeps DispWait spinning until loading and Init have both completed.
		isInit = false;

		Load();
		if ( !m_preLoadUi.isLoaded )
		{
			yield return WaitLoadObject( m_preLoadUi );
		}
		if ( !m_TextUi.isLoaded )
		{
			yield return WaitLoadObject( m_TextUi );
		}

		// If either layout failed to load, the scene ends before any list or panel is created.
		if ( m_preLoadUi.isError )
		{
			EndScene();
			yield break;
		}
		if ( m_TextUi.isError )
		{
			EndScene();
			yield break;
		}

		CreateList();
		if ( m_listPanel != null )
		{
			LoadPanelAndAddList();
			// Iterates over a copy, so the loop is not affected if m_nguiSpriteList changes or is
			// replaced while it yields.
			List<string> tmp = new List<string>( m_nguiSpriteList );
			foreach ( string spr in tmp ) {
				if ( !IsLoadedSprite( spr ) ) {
					yield return WaitLoadSprite( spr );
				}
			}
		}

		// Runs only after every listed sprite is ready; setting isInit afterwards releases a
		// DispWait that may already be waiting.
		Init();
		isInit = true;
	}
	//------------------------------------------------------------
	/*! 現在このシーンは表示されているかを設定する
	 * @param	visible	表示するか否か */
	//------------------------------------------------------------
	protected override void SetVisible( bool visible )
	{
		//全てを非表示にする
		if ( !visible )
		{
			// Every hide call deactivates all panels, even when the scene is already hidden,
			// because this runs before the early return.
			foreach ( AreaPanel areaPanel in m_AreaList.Values )
			{
				uiUtil.SetActive( areaPanel.nguiobj, false );
			}
		}
		if ( m_visible == visible ) {
			return;
		}

		m_visible = visible;
		if ( visible )
		{
			//ロードの優先度を上げる
			ChangeLoadPriority( m_preLoadUi );
			// Only one DispWait runs at a time; repeated show calls while it is pending start
			// nothing new.
			if ( m_DispWaitCor == null ) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		}
		else
		{
			//移動待機コールチンがあれば終了させる
			if ( m_MoveWaitCor != null ) {
				CoroutineMng.Stop( m_MoveWaitCor );
				m_MoveWaitCor = null;
			}
			if ( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			// Hiding turns the list off only after both coroutines are stopped, so neither can
			// reactivate panels afterwards.
			DispOffWait();
		}
	}
	//------------------------------------------------------------
	/*! 表示時の待機処理
	 * @param	void
	 * @return	IEnumerator コルーチン */
	//------------------------------------------------------------
	private IEnumerator m_DispWaitCor = null;
	private IEnumerator DispWait()
	{ 
		while ( !isInit )
		{
			yield return null;
		}

		//クエスト情報を更新
		if ( m_listPanel != null )
		{
			// With at least one panel the contents are refreshed and the list shown with the
			// "nothing" label hidden; an empty list shows only that label.
			if ( m_listPanel.lists.Count != 0 )
			{
				UpdateAreaPanel();
				m_listPanel.Disp( false );
				uiUtil.SetActive( m_TextUi.transform, false );
			}
			else
			{
				uiUtil.SetActive( m_TextUi.transform, true );
			}
		}
		// Once the stack has been emptied, later displays skip this loop.
		while ( m_ViewList.Count > 0 )
		{
			AreaPanel panel = m_ViewList.Pop();

			if ( !IsBack )
			{
				uiUtil.SetActive( panel.nguiobj.transform, true );
				panel.tp.Play( true );
				// Staggers the slide-ins by 0.1 s; with five panels the first-listed one starts
				// about 0.4 s after the last-listed.
				yield return new UnityEngine.WaitForSeconds(0.1f);
			}
			else
			{
				uiUtil.SetActive( panel.nguiobj.transform, true );
			}
		}
		m_DispWaitCor = null;
	}

	//------------------------------------------------------------
	/*! 非表示時の待機処理
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void DispOffWait()
	{
		if ( m_listPanel != null ) {
			m_listPanel.DispOff();
		}
	}

	//------------------------------------------------------------
	/*! シーンが現在アクティブな状態になっているか否かを取得する
	 * @param	void
	 * @return	bool true:アクティブ false:非アクティブ */
	//------------------------------------------------------------
	public override bool IsActive()
	{
		// Always reports active, whatever the visibility.
		return true;
	}

	//------------------------------------------------------------
	/*! このシーンが必要とするリソースのロードを行うと共に
	 *	関係するデータのセットアップを行う
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void Load()
	{
		// Loads only when the field is still null, so repeated calls reuse objects already
		// requested.
		if ( m_preLoadUi == null ) {
			m_preLoadUi = LoadObject( "Quest_Top_Select" );
		}

		if ( m_TextUi == null ) {
			m_TextUi = LoadObject( "Quest_Info_Label" );
		}
	}

	//------------------------------------------------------------
	/*! このシーンが必要とするリソースを解放すると共に
	 *	関係するデータのセットアップを解放する
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void Unload()
	{
		UnloadSprites( ref m_nguiSpriteList );

		DestroyObject( ref m_preLoadUi );
		DestroyObject( ref m_TextUi );
		if ( m_AreaList != null )
		{
			foreach ( AreaPanel areaPanel in m_AreaList.Values )
			{
				DestroyObject( ref areaPanel.nguiobj );
			}
			m_AreaList.Clear();
			// After this the dictionary is gone, so methods that read m_AreaList must not run
			// after Unload.
			m_AreaList = null;
		}
		if ( m_listPanel != null )
		{
			m_listPanel.Unload();
		}
		m_listPanel = null;
	}

	//------------------------------------------------------------
	/*! スプライトの読み込みをテクスチャのリストに追加する
	 * @param	spritename	スプライト名
	 * @return	void */
	//------------------------------------------------------------
	private void LoadSpriteAndAddList( string spritename )
	{
		// Null or empty names are ignored.
		if ( spritename != null && spritename != "" )
		{
			if ( m_nguiSpriteList == null ) {
				m_nguiSpriteList = new List<string>();
			}

			// Each name is loaded and recorded once, at priority 10, so an area id that matches
			// SubPanel or another id is not loaded twice.
			if ( !m_nguiSpriteList.Contains( spritename ) ) {
				LoadSprite( spritename, 10 );
				m_nguiSpriteList.Add( spritename );
			}
		}
	}

	//------------------------------------------------------------
	private void LoadPanelAndAddList()
	{
		LoadSpriteAndAddList( SubPanel );

		// The ids from this call decide both which panels exist and, through their names, which
		// sprites are loaded.
		List<string> lists = (!IsMultiMode )?
						SingletonMonoBehaviour<dbQuestUser>.instance.GetDispSub() :
						SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiBasic();
		foreach ( string areaId in lists )
		{
			// Each panel gets its own instance of the same "Quest_Top_Select" resource that
			// m_preLoadUi loads and waits for in SceneMain.
			AreaPanel panel = new AreaPanel( LoadObject( "Quest_Top_Select" ), this.gameObject, areaId );
			uiUtil.SetActive( panel.nguiobj, false );
			LoadSpriteAndAddList( areaId );

			UIWidget widget = panel.trans.FindChild("Offset/Btn_Offset").GetComponent<UIWidget>();
			// Takes the button widget's depth plus one and passes it to uiUtil.SetDepth for the
			// whole panel.
			uiUtil.SetDepth( panel.trans, widget.depth + 1 );
			// The handler receives the button object; its grandparent is the panel root, whose
			// name is the area id.
			euiButton.AddTouchEvent( panel.trans, "Offset/Btn_Offset", OnTouchPanel );
			// Each list item is given bounds 500 wide and 140 high, centred at x -5.
			UnityEngine.Bounds bounds = new UnityEngine.Bounds( new UnityEngine.Vector3( -5, 0 ), new UnityEngine.Vector3( 500, 140 ) );
			m_listPanel.Add( panel.nguiobj.gameObject, bounds, 0 );
			m_AreaList.Add( areaId, panel );

			//表示の順番を逆にする
			m_ViewList.Push( panel );
		}

		// Layout has to run first, because the tweens below read each panel's laid-out
		// localPosition as their end point.
		m_listPanel.Reposition();

		//位置のリセット
		if ( !IsBack )
		{
			foreach ( AreaPanel areaPanel in m_AreaList.Values )
			{
				// Each panel slides in over 0.5 s from x 100 to its laid-out spot; a panel laid
				// out at (0, -140) starts at (100, -140).
				areaPanel.tp = TweenPosition.Begin( areaPanel.nguiobj.gameObject, 0.5f, areaPanel.trans.localPosition );
				areaPanel.tp.tweenGroup = 0;
				areaPanel.tp.from = new UnityEngine.Vector3( 100, areaPanel.trans.localPosition.y, 0f );
				areaPanel.tp.method	= UITweener.Method.EaseInOut;
				areaPanel.tp.style 	= UITweener.Style.Once;
			}
		}

	}

	//------------------------------------------------------------
	private void Init()
	{
		// The "nothing" label is instantiated under the scene, hidden, and shown later by DispWait
		// only when the list is empty.
		m_TextUi.Instantiate( this.gameObject );
		UnityEngine.Transform trans = m_TextUi.transform;

		uiUtil.SetActive( trans, false );
		uiUtil.InitAnim( trans, new string[] { "open", "close", "idle_out" } );
		uiUtil.SetLabelMsg( trans, "Offset/Label", "SYS_QST_NOTHING" );
	}

	//------------------------------------------------------------
	/*! リストの作成を行う
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void CreateList()
	{
		//リストを生成する
		nguiListInfo info = new nguiListInfo();
		// Multi mode uses a clip region 25 units higher in y and 50 units shorter (570 instead of
		// 620); both are 510 wide.
		if ( !IsMultiMode )
		{
			info.clipRange		= new UnityEngine.Vector4( -5f, -5f, 510f, 620f );
		}
		else
		{
			info.clipRange		= new UnityEngine.Vector4( -5f, 20f, 510f, 570f );
		}
		info.softness		= new UnityEngine.Vector2( 0f, 20f );
		info.movement		= eNguiListMovement.Vertical;
		info.padding		= UnityEngine.Vector2.zero;
		info.pivot			= UIWidget.Pivot.Top;
		info.addPos			= eNguiListAddPos.TopLeft;
		info.sortByIndex	= true;
		info.xNum			= 1;
		info.fitItem		= false;
		info.scrollBar		= true;
		m_listPanel = Earth.ListUI.Create( "SubQuestTopList", transform, info );
		m_listPanel.colliderDepth = 0;
	}

	//------------------------------------------------------------
	/*! クエスト情報の更新
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void UpdateAreaPanel()
	{
		// Text colour with RGB 156, 62, 0, applied to the name and completion labels of every
		// panel.
		nguiColor color 			= new nguiColor( (byte)156,(byte)62,(byte)0 );
		foreach ( AreaPanel panel in m_AreaList.Values )
		{
			// Resets which children are visible so that only the first name label and the second
			// extra label stay on.
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Quest_Name1", true );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Quest_Name2", false );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Quest_Name2S", false );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Quest_Name3", false );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Quest_Name3S", false );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/ExLabel1", false );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/ExLabel2", true );
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Term_Info", false );
			uiUtil.SetSprite( panel.trans, "Offset/Btn_Offset/Paper", SubPanel  );
			uiUtil.SetSprite( panel.trans, "Offset/Btn_Offset/Paper_Dark", SubPanel  );
			// The area id serves both as the icon sprite name and as the message key for the name
			// label.
			uiUtil.SetSprite( panel.trans, "Offset/Btn_Offset/Icon", panel.areaId );
			uiUtil.SetLabelMsg( panel.trans, "Offset/Btn_Offset/Quest_Name1", panel.areaId );

			// Stays 0 in multi mode, so the Clear mark is never shown there.
			int completePercent = 0;
			if ( !IsMultiMode )
			{
				completePercent = SingletonMonoBehaviour<dbQuestUser>.instance.GetPercentCompleteSub( panel.areaId );
				// The "num" parameter has to be inserted before the label is set with
				// SYS_QST_COMP_RATE, so that the percentage is filled in.
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", completePercent.ToString(), eMsgKind.NONE );
				uiUtil.SetLabelMsg( panel.trans, "Offset/Btn_Offset/ExLabel2", "SYS_QST_COMP_RATE" );
			}
			else
			{
				uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Ex_Label_Win", false );
				uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/ExLabel2", false );
			}
			uiUtil.SetLabelColor( panel.trans, "Offset/Btn_Offset/Quest_Name1", color );
			uiUtil.SetLabelColor( panel.trans, "Offset/Btn_Offset/ExLabel2", color );

			List<entityQuestUser> lists = (!IsMultiMode)?
							SingletonMonoBehaviour<dbQuestUser>.instance.GetDispSub( panel.areaId ) :
							SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiBasic( panel.areaId );
			bool notice = false;
			// Shows the New mark if any quest in the area has a RECEIVE notice; the search stops
			// at the first hit.
			foreach ( entityQuestUser questUser in lists )
			{
				if ( questUser.IsNotice( eQUEST_NOTICE.RECEIVE ) )
				{
					notice = true;
					break;
				}
			}
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/New", notice );
			// The Clear mark appears at 100 percent or more.
			uiUtil.SetActive( panel.trans, "Offset/Btn_Offset/Clear", (100<=completePercent) );
		}
	}

	//------------------------------------------------------------
	/*! パネルのタッチ
	 * @param	obj	タッチされたオブジェット
	 * @return	void */
	//------------------------------------------------------------
	private void OnTouchPanel( UnityEngine.GameObject obj )
	{
		// Only the first touch selects an area; m_AreaId is not cleared anywhere in this class.
		if ( m_AreaId == null || m_AreaId  == "")
		{
			// Button, then Offset, then the panel root, whose name was set to the area id.
			m_AreaId = obj.transform.parent.parent.name;

			AreaPanel areaPanel = null;
			if ( m_AreaList.TryGetValue( m_AreaId, out areaPanel ) )
			{
				if ( m_MoveWaitCor == null )
				{
					m_MoveWaitCor = MoveWait( areaPanel );
					CoroutineMng.Start( m_MoveWaitCor );
				}
			}
		}
		else
		{
			euiQuest euiObj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuest>();
			if ( euiObj != null )
			{
				//マルチ選択時はOffさせない
				if ( euiObj.DispMode == euiQuest.eDispMode.MultiTop || euiObj.DispMode == euiQuest.eDispMode.MultiEventTop  )
				{
					// In the multi top modes, touches after a selection are ignored instead of
					// going back.
					return;
				}
				//戻る操作になる
				euiObj.OnTouchBack( obj );
			}
		}
	}

	//------------------------------------------------------------
	/*! 移動時の待機処理
	 * @param	panel	移動対象のパネル
	 * @return	IEnumerator コルーチン */
	//------------------------------------------------------------
	private System.Collections.IEnumerator MoveWait( AreaPanel panel )
	{
		// Keeps the panel's world position while reparenting it to trans, taking it out of the
		// list before the list is turned off.
		UnityEngine.Vector3 tmp = panel.trans.position;
		uiUtil.SetParent( panel.trans, trans );
		panel.trans.position = tmp;
		m_listPanel.DispOff();

		//ボタンの再有効化
		uiUtil.SetActive( panel.trans, false );
		uiUtil.SetActive( panel.trans, true );
		// Waits until the end of the frame before hiding the marks and starting the tween.
		yield return new UnityEngine.WaitForEndOfFrame();

		uiUtil.SetActive( panel.trans,	"Offset/Btn_Offset/New", false );
		uiUtil.SetActive( panel.trans,	"Offset/Btn_Offset/Clear", false );

		// Moves the panel to local y 330 over 0.3 s, keeping its x; when the tween finishes,
		// OnMoveFinishedPanel passes the id on.
		panel.tp = TweenPosition.Begin( panel.nguiobj.gameObject, 0.3f,
										new UnityEngine.Vector3(
											panel.trans.localPosition.x, 330, 0f ) );
		panel.tp.tweenGroup = 0;
		panel.tp.from = panel.trans.localPosition;
		panel.tp.method	= UITweener.Method.EaseInOut;
		panel.tp.style 	= UITweener.Style.Once;
		panel.tp.AddOnFinished( OnMoveFinishedPanel );
		panel.tp.Play( true );

		// The field is cleared as soon as the tween starts, not when it ends.
		m_MoveWaitCor = null;
	}

	//------------------------------------------------------------
	/*! パネル移動完了時
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void OnMoveFinishedPanel()
	{
		// Passes the area recorded by the first touch.
		if ( OnEndAction != null )
		{
			OnEndAction( m_AreaId );
		}
	}


	//------------------------------------------------------------
	/*! パネルを表示するかを強制的に設定する
	 * @param	areaId	表示するパネル
	 * @return	void */
	//------------------------------------------------------------
	public void SetPanelActive( string areaId )
	{
		AreaPanel areaPanel = null;
		// Unknown ids are ignored.
		if ( m_AreaList.TryGetValue( areaId, out areaPanel ) )
		{
			uiUtil.SetActive( areaPanel.nguiobj, true );
		}
	}


	/// <summary>
	/// Ties together one area's loaded object, its transform, its slide tween (null when IsBack
	/// held during loading) and its id.
	/// </summary>
	private class AreaPanel
	{
		public nguiObject nguiobj;
		public UnityEngine.Transform trans;
		public TweenPosition tp;
		public string areaId;

		/// <summary>
		/// Instantiates the loaded object under obj and renames its root to the area id, which
		/// OnTouchPanel later reads back.
		/// </summary>
		public AreaPanel( nguiObject nguiobj, UnityEngine.GameObject obj, string areaId )
		{
			this.nguiobj = nguiobj;
			this.nguiobj.Instantiate( obj );
			trans = this.nguiobj.transform;
			trans.gameObject.name = areaId;
			this.areaId = areaId;
		}
	}
}
