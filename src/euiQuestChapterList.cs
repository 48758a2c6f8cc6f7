/*
 * Builds and runs a scrollable list of story chapters, one panel per chapter returned by
 * dbQuestUser.GetDispChapter. SceneMain loads the panel prefab, creates the list and fills it,
 * then sets isInit; the DispWait coroutine waits for isInit before filling in the panel contents
 * and revealing them in list order. The chapter id is stored as each panel's GameObject name, and
 * the touch handler reads it back from that name. A first touch flies the chosen panel upward and
 * then reports its id through OnEndAction. A later touch is passed to the euiQuest scene's back
 * handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class euiQuestChapterList : euiScene
{
	/// <summary>
	/// Prefab loaded once in Load. SceneMain waits on it, and ends the scene if it fails to load,
	/// before any list is built.
	/// </summary>
	nguiObject m_preLoadUi		= null;
    nguiListPanel m_listPanel	= null;
    /// <summary>
    /// Zero means no chapter has been picked yet. OnTouchPanel sets it on the first touch, and that
    /// switches later touches to back handling.
    /// </summary>
    int m_ChapterId             = 0;
	/// <summary>
	/// Coroutine handles, kept so SetVisible can stop a running reveal or fly-out and so neither is
	/// started twice.
	/// </summary>
	System.Collections.IEnumerator m_DispWaitCor = null;
	System.Collections.IEnumerator m_MoveWaitCor = null;
    public System.Action<int> OnEndAction = null;
	List<string> m_nguiSpriteList = new List<string>();
	readonly string StoryPanel = "quest_paper_top2";
	/// <summary>
	/// Keyed by chapterId, which also names each panel's GameObject so a touch can be mapped back
	/// to its panel.
	/// </summary>
	Dictionary<int, ChapterPanel> m_ChapterList = new Dictionary<int, ChapterPanel>();
	/// <summary>
	/// Panels in the order they were added; DispWait drains it to reveal them one by one.
	/// </summary>
	Queue<ChapterPanel> m_ViewList = new Queue<ChapterPanel>();
    /// <summary>
    /// When true, panels are revealed at once with no slide-in tween, and LoadPanelAndAddList
    /// creates no tweens for them.
    /// </summary>
    public bool IsBack { get; set; }

    protected override void FinalizeScene()
	{
		Unload();
	}

    protected override System.Collections.IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
        isInit = false;
        Load();
		if( !m_preLoadUi.isLoaded )
		{
			yield return WaitLoadObject( m_preLoadUi );
		}
        if ( m_preLoadUi.isError)
        {
			EndScene();
			yield break;
        }
		CreateList();
		if( m_listPanel != null )
		{
			LoadPanelAndAddList();
		}
        isInit = true;
	}

    protected override void SetVisible(bool visible)
    {
		// This runs before the unchanged-state check below, so every panel is deactivated on each
		// hide request, even if the scene was already hidden.
		if( visible == false )
		{
			foreach( ChapterPanel obj in m_ChapterList.Values )
			{
                uiUtil.SetActive( obj.nguiobj, false );
			}
		}

        if ( m_visible == visible ) return;
        m_visible = visible;

        if ( visible )
        {
            this.ChangeLoadPriority( m_preLoadUi );
            foreach ( string name in m_nguiSpriteList )
            {
                this.ChangeSpriteLoadPriority( name );
            }

			// Skipped while a reveal is already running, so a repeated show does not start a
			// second reveal.
			if( m_DispWaitCor == null )
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
        }
        else
        {
			// Stopping the fly-out here leaves m_MoveWaitCor null, so a later touch can start a
			// new one.
			if( m_MoveWaitCor != null )
			{
				CoroutineMng.Stop( m_MoveWaitCor );
				m_MoveWaitCor = null;
			}

			if( m_DispWaitCor != null )
			{
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			DispOffWait();
        }
    }

	/// <summary>
	/// Waits for SceneMain to finish, then refreshes all panel contents and shows the list. After
	/// that it dequeues panels in insertion order and activates each one. When IsBack is false it
	/// also plays the panel's slide-in tween and pauses 0.1 s between panels, so with 5 chapters
	/// the last one starts about 0.4 s after the first. Dequeuing empties m_ViewList, so a later
	/// showing reveals nothing through this loop.
	/// </summary>
	System.Collections.IEnumerator DispWait()
	{
		while( !isInit )
		{
			yield return null;
		}

		if( m_listPanel != null )
		{
			UpdateChapterPanel();
			m_listPanel.Disp( false );
		}

		while( 0 < m_ViewList.Count )
		{
			ChapterPanel panel = m_ViewList.Dequeue();
            if (!IsBack)
            {
                uiUtil.SetActive(panel.nguiobj.transform, true);
                panel.tp.Play(true);
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                uiUtil.SetActive(panel.nguiobj.transform, true);
            }
		}
		// Cleared on normal completion so the next showing can start a new reveal.
		m_DispWaitCor = null;
	}

	void DispOffWait()
	{
		if( m_listPanel != null )
		{
			m_listPanel.DispOff();
		}
	}

	//========================================================================
	// IsActive
	//========================================================================
	public override bool IsActive()
	{
		return true;
	}

	void Load()
	{
		// Loads only when the field is empty, so a second call does not start another load.
		if( m_preLoadUi == null )		m_preLoadUi		= LoadObject( "Quest_Top_Select" );
	}

	/// <summary>
	/// Releases the sprites, the prefab, each panel's object and the list panel. The dictionary is
	/// cleared and then set to null.
	/// </summary>
	void Unload()
	{
        UnloadSprites( ref m_nguiSpriteList );
	    DestroyObject( ref m_preLoadUi );
        if ( m_ChapterList != null )
        {
            foreach ( ChapterPanel p in m_ChapterList.Values )
            {
                DestroyObject( ref p.nguiobj );
            }
            m_ChapterList.Clear();
            m_ChapterList = null;
        }

		if( m_listPanel != null )
		{
			m_listPanel.Unload();
		}
		m_listPanel = null;
	}

    /// <summary>
    /// Loads each sprite name at most once, at load priority 50, and records it so Unload can
    /// release it. Null or empty names are ignored. The list is recreated here if it has been set
    /// to null.
    /// </summary>
    void LoadSpriteAndAddList( string spritename )
    {
        if ( !string.IsNullOrEmpty( spritename ) )
        {
            if ( m_nguiSpriteList == null )
            {
                m_nguiSpriteList = new List<string>();
            }
            if ( !m_nguiSpriteList.Contains( spritename ) )
            {
                LoadSprite( spritename, 50 );
                m_nguiSpriteList.Add( spritename );
            }
        }
    }

	/// <summary>
	/// Creates one panel per displayable chapter, all hidden, and adds each to the list with a 500
	/// by 140 bound. Each panel is registered by chapter id and queued for the reveal. Tweens are
	/// built only after Reposition, because each tween's target is the panel's final local
	/// position. Each tween slides in from x = 600 over 0.5 s.
	/// </summary>
	void LoadPanelAndAddList()
	{
        LoadSpriteAndAddList( StoryPanel );
        List<entityChapterMast> dispChapter = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispChapter();
        foreach ( entityChapterMast entity in dispChapter )
        {
            ChapterPanel panel = new ChapterPanel( LoadObject( "Quest_Top_Select" ), this.gameObject, entity );
            uiUtil.SetActive( panel.nguiobj, false );
            LoadSpriteAndAddList( entity.imageFilename );
            UIWidget wt = panel.trans.FindChild( "Offset/Btn_Offset" ).GetComponent<UIWidget>();
            // Raises the panel's depth to one above the button widget's current depth.
            uiUtil.SetDepth( panel.trans, wt.depth + 1 );
			euiButton.AddTouchEvent( panel.trans, "Offset/Btn_Offset", OnTouchPanel );
            Bounds bounds = new Bounds( new Vector3( -5, 0 ), new Vector3( 500, 140 ) );
            m_listPanel.Add( panel.nguiobj.gameObject, bounds, 0 );

            // Dictionary.Add throws if GetDispChapter returns the same chapterId twice.
            m_ChapterList.Add( entity.chapterId, panel );
            m_ViewList.Enqueue( panel );
        }
        m_listPanel.Reposition();

        if ( !IsBack )
        {
            foreach ( ChapterPanel p in m_ChapterList.Values )
            {
                // Only created when IsBack is false, which matches DispWait, since it plays tp
                // only in that case.
                p.tp = TweenPosition.Begin( p.nguiobj.gameObject, 0.5f, p.trans.localPosition );
                p.tp.tweenGroup = 0;
                p.tp.from = new Vector3( 600, p.trans.localPosition.y, 0 );
                p.tp.method = UITweener.Method.EaseInOut;
                p.tp.style = UITweener.Style.Once;
            }
        }
	}

	/// <summary>
	/// Builds a single-column, vertically scrolling list with a scroll bar. Items are added toward
	/// the bottom right and ordered by index.
	/// </summary>
	void CreateList()
	{
		nguiListInfo ListInfo	= new nguiListInfo();
		ListInfo.clipRange		= new Vector4( -5f, -5f, 510f, 620f );
		ListInfo.softness 		= new Vector2( 0, 20);
		ListInfo.movement		= eNguiListMovement.Vertical;
		ListInfo.padding		= Vector2.zero;
		ListInfo.pivot			= UIWidget.Pivot.Top;
		ListInfo.addPos			= eNguiListAddPos.BottomRight;
		ListInfo.sortByIndex	= true;
		ListInfo.xNum			= 1;
        ListInfo.fitItem        = false;
        ListInfo.scrollBar      = true;

		m_listPanel		= Earth.ListUI.Create( "QuestChapterList", transform, ListInfo );
		m_listPanel.colliderDepth = 0;
	}

    /// <summary>
    /// Fills every panel with its chapter title, icon and description, and sets the New and Clear
    /// badges from that chapter's story quests. Some name labels are hidden and others shown.
    /// </summary>
    void UpdateChapterPanel()
    {
        nguiColor blackColor = new nguiColor((byte)8, (byte)96, (byte)70);
        foreach (ChapterPanel panel in m_ChapterList.Values)
        {
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name1", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name2", true);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name2S", true);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name3", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Quest_Name3S", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/ExLabel1", true);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/ExLabel2", false);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Term_Info", false);
            uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Paper", StoryPanel);
            uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Paper_Dark", StoryPanel);
            uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Icon", panel.entity.imageFilename);
            // The num parameter is inserted just before the QUEST_CHAPTER label is set, so that
            // label is built with this chapter's id.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", panel.entity.chapterId);
            uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Quest_Name2S", "QUEST_CHAPTER");
            uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Quest_Name2", panel.entity.msgidName);
            uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/ExLabel1", panel.entity.msgidText);
            uiUtil.SetLabelColor(panel.trans, "Offset/Btn_Offset/Quest_Name2S", blackColor);
            uiUtil.SetLabelColor(panel.trans, "Offset/Btn_Offset/Quest_Name2", blackColor);
            uiUtil.SetLabelColor(panel.trans, "Offset/Btn_Offset/ExLabel1", blackColor);

            List<entityQuestUser> destList = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispStory(panel.entity.chapterId);
            bool isNew = false;
            bool isAllClear = false;
            int clearQuestNum = 0;
            int destListCount = destList.Count;
            // Stops at the first quest with a RECEIVE notice. Clear quests counted up to that
            // point then fall short of the total, so New and Clear are never both shown.
            foreach (entityQuestUser q in destList)
            {
                if (q.IsNotice(eQUEST_NOTICE.RECEIVE))
                {
                    isNew = true;
                    break;
                }
                else
                {
                    if (q.progress == eQUEST_PROGRESS.COMPLETE)
                    {
                        clearQuestNum++;
                    }
                }
            }
            // Clear needs a non-empty list with every quest COMPLETE. For example, 3 quests with
            // all 3 complete shows Clear, 2 of 3 does not, and 0 quests never does.
            if ((destList.Count != 0) && (clearQuestNum == destListCount))
            {
                isAllClear = true;
            }
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/New", isNew);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", isAllClear);
        }
    }

    /// <summary>
    /// The touched object is the Btn_Offset button, so its grandparent is the panel root named by
    /// chapterId. A root named "3" parses to chapter 3. The id is stored even when no panel matches
    /// it, and any touch after that is sent to euiQuest.OnTouchBack.
    /// </summary>
    void OnTouchPanel( GameObject obj )
    {
        if ( m_ChapterId == 0 )
        {
            m_ChapterId = int.Parse( obj.transform.parent.parent.name );
            ChapterPanel panel = null;
            if ( m_ChapterList.TryGetValue( m_ChapterId, out panel ) )
            {
                if ( m_MoveWaitCor == null )
                {
                    m_MoveWaitCor = MoveWait( panel );
                    CoroutineMng.Start( m_MoveWaitCor );
                }
            }
        }
        else
        {
            euiQuest scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuest>();
            if ( scene != null )
            {
                scene.OnTouchBack( obj );
            }
        }
    }

    /// <summary>
    /// Reparents the panel to this scene while keeping its world position, so it stays where it was
    /// after the list is hidden. The panel is then toggled off and on. After one frame its badges
    /// are hidden and it tweens to local y = 330 over 0.3 s. The end of the tween triggers
    /// OnMoveFinishedPanel.
    /// </summary>
    System.Collections.IEnumerator MoveWait( ChapterPanel panel )
    {
        Vector3 tmp = panel.trans.position;
        uiUtil.SetParent(panel.trans, this.trans);
        panel.trans.position = tmp;
        m_listPanel.DispOff();
        uiUtil.SetActive(panel.trans, false);
        uiUtil.SetActive(panel.trans, true);
        yield return new WaitForEndOfFrame();
        uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/New", false);
        uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", false);
        panel.tp = TweenPosition.Begin(panel.nguiobj.gameObject, 0.3f, new Vector3(panel.trans.localPosition.x, 330, 0));
        panel.tp.tweenGroup = 0;
        panel.tp.from = panel.trans.localPosition;
        panel.tp.method = UITweener.Method.EaseInOut;
        panel.tp.style = UITweener.Style.Once;
        panel.tp.AddOnFinished(new EventDelegate(OnMoveFinishedPanel));
        panel.tp.Play(true);
        // Cleared only after the tween has been started, so OnTouchPanel cannot start a second
        // fly-out before this point.
        m_MoveWaitCor = null;
    }

    void OnMoveFinishedPanel()
    {
        if (OnEndAction != null)
        {
            OnEndAction(m_ChapterId);
        }
    }

    /// <summary>
    /// Reactivates one panel by chapter id. Unknown ids are ignored.
    /// </summary>
    public void SetPanelActive(int chapterId)
    {
        ChapterPanel panel = null;
        if (m_ChapterList.TryGetValue(chapterId, out panel))
        {
            uiUtil.SetActive(panel.nguiobj, true);
        }
    }

    /// <summary>
    /// Holds one chapter's instantiated prefab, its transform, its optional slide tween and the
    /// chapter record it shows.
    /// </summary>
    private class ChapterPanel
    {
        public nguiObject nguiobj;
        public Transform trans;
        public TweenPosition tp;
        public entityChapterMast entity;

        public ChapterPanel(nguiObject nguiobj, GameObject obj, entityChapterMast entity)
        {
            this.nguiobj = nguiobj;
            this.nguiobj.Instantiate(obj);
            this.trans = this.nguiobj.transform;
            // This name is what OnTouchPanel parses back into the chapter id.
            this.trans.gameObject.name = entity.chapterId.ToString();
            this.entity = entity;
        }
    }
}
