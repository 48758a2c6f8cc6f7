/*
 * Shows a scrollable list of event quests for one chapter, in single or multi mode, and opens the
 * matching dungeon when a dungeon-boss quest is touched. SceneMain loads two panel prefabs, builds
 * the list and fills it with quests that are still within their period. It waits for every sprite,
 * looks up the chapter master, then sets isInit. DispWait waits for isInit, fills in the panel
 * contents and reveals the panels with animation and sound. Hiding the scene clears the quests'
 * RECEIVE and ACHIEVE notices and hides the list. When no quest qualifies, a time-over dialog is
 * shown, and closing it sends the euiQuest scene back.
 */
using UnityEngine;
using System.Collections.Generic;

public class euiQuestEventList : euiScene
{
    /// <summary>
    /// Chapter whose events are listed. It is read both when fetching quests and when looking up
    /// the chapter master.
    /// </summary>
    public int ChapterID { get; set; }
    /// <summary>
    /// Selects the multi-event quest source, the chapter-master lookup, and room creation instead
    /// of a direct dungeon entry on touch.
    /// </summary>
    public bool IsMultiMode { get; set; }

	nguiObject m_preLoadField	= null;
    /// <summary>
    /// Prefab used for dungeon-boss quests. m_preLoadField is used for every other kind.
    /// </summary>
    nguiObject m_preLoadDungeon = null;
    nguiListPanel m_listPanel	= null;
    /// <summary>
    /// Set at the end of SceneMain. UpdateDungeonPanel reads its subCategory to decide whether to
    /// show the item count.
    /// </summary>
    entityChapterMast m_ChapterMst = null;
	System.Collections.IEnumerator m_DispWaitCor = null;
	List<string> m_nguiSpriteList = new List<string>();
	Dictionary<string, QuestPanel> m_QuestList = new Dictionary<string, QuestPanel>();
	/// <summary>
	/// A stack, so DispWait reveals the last-added panel first.
	/// </summary>
	Stack<QuestPanel> m_ViewList = new Stack<QuestPanel>();
    readonly string PanelBonus = "quest_btn_red";

	public int GetListPanelCount()
	{
		if( m_listPanel != null )
		{
			return m_listPanel.Count;
		}
		return 0;
	}

    protected override void FinalizeScene()
	{
		Unload();
	}

	protected override System.Collections.IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
        isInit = false;
		Load();

		// Both prefabs must be loaded before the list is built. Failure of either ends the scene.
		if( !m_preLoadField.isLoaded )
		{
			yield return WaitLoadObject( m_preLoadField );
		}
        if (!m_preLoadDungeon.isLoaded)
        {
            yield return WaitLoadObject(m_preLoadDungeon);
        }
        if ( m_preLoadField.isError )
        {
			EndScene();
			yield break;
        }
        if (m_preLoadDungeon.isError)
        {
            EndScene();
            yield break;
        }
		CreateList();
		if( m_listPanel != null )
		{
            LoadSpriteAndAddList(PanelBonus);
			LoadPanelAndAddList();
			// Iterates over a copy because the loop yields while sprites load, and changing the
			// list during a foreach would throw.
			List<string> tmp = new List<string>( m_nguiSpriteList );
			foreach( string spr in tmp )
			{
				if( !IsLoadedSprite( spr ) )
				{
					yield return WaitLoadSprite( spr );
				}
			}
		}
        // The chapter master's first argument differs by mode. It is looked up before isInit is
        // set, so DispWait's panel update already sees it.
        if (IsMultiMode)
        {
            m_ChapterMst = SingletonMonoBehaviour<dbChapterMast>.instance.Get(4, ChapterID);
        }
        else
        {
            m_ChapterMst = SingletonMonoBehaviour<dbChapterMast>.instance.Get(2, ChapterID);
        }
        isInit = true;
	}

    protected override void SetVisible( bool visible )
    {
        // On hide, any running reveal is stopped and its handle cleared so the next show restarts
        // it.
        if ( m_visible == visible ) return;
        m_visible = visible;

        if ( visible )
        {
            this.ChangeLoadPriority( m_preLoadField );
            this.ChangeLoadPriority(m_preLoadDungeon);

			if( m_DispWaitCor == null )
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
        }
        else
        {
            if ( m_DispWaitCor != null )
            {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }

            foreach ( QuestPanel panel in m_QuestList.Values )
            {
                // Clearing RECEIVE here means the New badge and the add sound are not repeated the
                // next time this list is shown.
                SingletonMonoBehaviour<dbQuestUser>.instance.DelNotice(panel.entity, eQUEST_NOTICE.RECEIVE | eQUEST_NOTICE.ACHIEVE);
            }

            if (m_listPanel != null)
            {
                m_listPanel.DispOff();
            }
        }
    }

	/// <summary>
	/// Waits for SceneMain to finish, fills in every panel and shows the list. It then pops panels
	/// in reverse order of addition. Each one plays its open animation, a sound chosen by whether
	/// its quest has a RECEIVE notice, and its tween, with a 0.1 s gap between panels. The handle
	/// is cleared at the end so the next showing can run a new reveal.
	/// </summary>
	System.Collections.IEnumerator DispWait()
	{
		while( !isInit )
		{
			yield return null;
		}

		if( m_listPanel != null )
		{
			UpdateQuestPanel();
			m_listPanel.Disp( false );
		}

		while( 0 < m_ViewList.Count )
		{
			QuestPanel panel = m_ViewList.Pop();
			uiUtil.PlayAnim( panel.nguiobj.transform, "open" );
            if ( panel.entity.IsNotice( eQUEST_NOTICE.RECEIVE ) )
            {
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "QUEATLIST_ADD" );
            }
            else
            {
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "QUEATLIST_IN" );
            }
			panel.tp.Play( true );
			yield return new WaitForSeconds( 0.1f );
		}
		m_DispWaitCor = null;
	}

    //========================================================================
	// IsActive
	//========================================================================
	public override bool IsActive()
	{
        // The scene counts as active only while its list exists and its GameObject is active.
        if ( m_listPanel == null ) return false;
        if ( m_listPanel.gameObject == null ) return false;
        return m_listPanel.gameObject.activeSelf;
	}

	void Load()
	{
		if( m_preLoadField == null )		m_preLoadField		= LoadObject( "Quest_Progress1" );
        if (m_preLoadDungeon == null)       m_preLoadDungeon    = LoadObject("Quest_Progress2");
	}

	void Unload()
	{
        UnloadSprites( ref m_nguiSpriteList );
        UnloadObject( ref m_preLoadField );
        UnloadObject(ref m_preLoadDungeon);
		if( m_QuestList != null )
		{
			foreach( QuestPanel p in m_QuestList.Values )
			{
				DestroyObject( ref p.nguiobj );
			}
            m_QuestList.Clear();
            m_QuestList = null;
		}

		if( m_listPanel != null )
		{
			m_listPanel.Unload();
		}
		m_listPanel = null;
	}

    /// <summary>
    /// Loads each sprite name at most once, at load priority 10, and records it for Unload and for
    /// the wait in SceneMain. Null or empty names are ignored.
    /// </summary>
    void LoadSpriteAndAddList(string spritename)
    {
        if (!string.IsNullOrEmpty(spritename))
        {
            if (m_nguiSpriteList == null)
            {
                m_nguiSpriteList = new List<string>();
            }
            if (!m_nguiSpriteList.Contains(spritename))
            {
                LoadSprite(spritename, 10);
                m_nguiSpriteList.Add(spritename);
            }
        }
    }

	/// <summary>
	/// Fetches the chapter's event quests for the current mode and makes a hidden panel for each
	/// quest within its period. Each panel is added with a 500 by 100 bound and registered by quest
	/// id. A null result, or no panel surviving the filters, shows the time-over dialog and returns
	/// before Reposition.
	/// </summary>
	void LoadPanelAndAddList()
	{
        List<entityQuestUser> dispEvent = null;
        if (!IsMultiMode)
        {
            dispEvent = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispEvent(ChapterID);
        }
        else
        {
            dispEvent = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent(ChapterID);
        }
		if( dispEvent == null )
		{
			Earth.Dialog.Disp( "SYS_QST_EVENT_TIME_OVER", delegate ( bool ok )
            {
                euiQuest scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuest>();
                if (scene != null)
                {
                    scene.OnTouchBack(null);
                }
                return;
            } );
			return;
		}
		foreach( entityQuestUser entity in dispEvent )
		{
            if (!entity.mQuest.isWithinThePeriod)
            {
                // Inside the switch, continue skips to the next quest, so filtered quests get no
                // panel.
                continue;
            }
            nguiObject obj = null;
            string objImg = null;
			eQUEST_KIND kind = (eQUEST_KIND)entity.mQuest.kind;
			switch( kind )
			{
            case eQUEST_KIND.DEFEAT_DUNGEONBOSS:
                {
                    // The first clear_id and clear_num entries identify the dungeon. A
                    // daily-mission dungeon that fails IsChallenge is left out of the list.
                    entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(entity.mQuest.clear_id[0], entity.mQuest.clear_num[0]);
                    if (dungeon != null)
                    {
                        if (dungeon.dailyMission > 0)
                        {
                            if (!dungeon.IsChallenge())
                            {
                                continue;
                            }
                        }
                        LoadSpriteAndAddList(dungeon.itemId);
                        objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(entity.mQuest.clear_id[0]);
                        if (map != null)
                        {
                            string image = null;
                            // With the CHANGE flag set, the kind comes from dbObjChange. The image
                            // name is then built with a prefix, so image "abc" becomes sprite
                            // "quest_abc".
                            if (map.GetFlag(eOBJ_FLAG.CHANGE))
                            {
                                image = SingletonMonoBehaviour<dbObjChange>.instance.GetObjKind(entity.mQuest.clear_id[0], map.kind);
                            }
                            else
                            {
                                image = map.kind;
                            }

                            objKind obk = SingletonMonoBehaviour<dbObjKind>.instance.Get(image);
                            if (obk != null)
                            {
                                objImg = "quest_" + obk.image;
                                LoadSpriteAndAddList(objImg);
                            }
                        }
                    }
                    // Dungeon-boss quests use the dungeon prefab even when the dungeon or map
                    // lookup fails, and then have no objImg.
                    obj = LoadObject("Quest_Progress2");
                    break;
                }
			default:
                {
                    obj = LoadObject("Quest_Progress1");
                    break;
                }
			}
            QuestPanel panel = new QuestPanel(obj, this.gameObject, entity, objImg);
            uiUtil.SetActive(panel.nguiobj, false);
            // Puts the button at least one depth above the list's collider depth, which CreateList
            // sets to 0.
            uiUtil.SetDepthMin(panel.trans, "Offset/Btn_Offset", m_listPanel.colliderDepth + 1);
            euiButton.AddTouchEvent(panel.trans, "Offset/Btn_Offset", OnTouchPanel);
            uiUtil.InitAnim(panel.trans, new string[] { "open", "close", "idle_out" });
            uiUtil.InitAnim(panel.trans, "Offset/Btn_Offset/New", new string[] { "open", "idle_out" });
            Bounds bounds = new Bounds(new Vector3(-3, 0), new Vector3(500, 100));
            m_listPanel.Add(panel.nguiobj.gameObject, bounds, 0);
            
            // Keyed by quest id, so Add throws if two listed quests share an id.
            m_QuestList.Add(entity.mQuest.id, panel);
            m_ViewList.Push(panel);			
		}

        if (m_listPanel.Count == 0) 
        {
            Earth.Dialog.Disp( "SYS_QST_EVENT_TIME_OVER", delegate( bool ok ) 
            {
                euiQuest scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiQuest>();
                if (scene != null)
                {
                    scene.OnTouchBack(null);
                }
                return;
            } );
            return;
        }
		// Slide tweens are created only after Reposition, once every panel has its list position.
		m_listPanel.Reposition();
		foreach( QuestPanel panel in m_QuestList.Values )
		{
			panel.CreateSlideTween();
		}
	}

	/// <summary>
	/// Builds a single-column, vertically scrolling list with a scroll bar. Items are added from
	/// the top left and ordered by index.
	/// </summary>
	void CreateList()
	{
		nguiListInfo ListInfo	= new nguiListInfo();
        ListInfo.clipRange      = new Vector4(-5f, 5f, 510f, 540f);
		ListInfo.softness 		= new Vector2( 0, 20);
		ListInfo.movement		= eNguiListMovement.Vertical;
		ListInfo.padding		= Vector2.zero;
		ListInfo.pivot			= UIWidget.Pivot.Top;
		ListInfo.addPos			= eNguiListAddPos.TopLeft;
		ListInfo.sortByIndex	= true;
		ListInfo.xNum			= 1;
        ListInfo.fitItem        = false;
        ListInfo.scrollBar      = true;

		m_listPanel		= Earth.ListUI.Create( "QuestStoryList", transform, ListInfo );
		m_listPanel.colliderDepth = 0;
	}

    /// <summary>
    /// Sets each panel's name from its quest id and its New badge from the RECEIVE notice. It adds
    /// period info for limited quests and dungeon details for dungeon-boss quests.
    /// </summary>
    void UpdateQuestPanel()
    {
        foreach (QuestPanel panel in m_QuestList.Values)
        {
            uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Quest_Name", panel.entity.mQuest.id);
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/New", panel.entity.IsNotice(eQUEST_NOTICE.RECEIVE));
            if (panel.entity.mQuest.isLimited)
            {
                UpdateEventTime(panel);
            }
            eQUEST_KIND kind = (eQUEST_KIND)panel.entity.mQuest.kind;
            switch (kind)
            {
            case eQUEST_KIND.DEFEAT_DUNGEONBOSS:
                {
                    UpdateDungeonPanel(panel);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sets the map image when one was found, and the red bonus sprite for daily-mission dungeons.
    /// When the chapter's subCategory is 3, it shows the dungeon item's icon and the owned count. A
    /// missing item shows "0" in red. The description key is the quest id plus "_TEXT", so id "Q1"
    /// reads "Q1_TEXT". Clear is only ever switched on here.
    /// </summary>
    void UpdateDungeonPanel(QuestPanel panel)
    {
        if (!string.IsNullOrEmpty(panel.objImg))
        {
            uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Quest_Img", panel.objImg);
        }
        entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(panel.entity.mQuest.clear_id[0], panel.entity.mQuest.clear_num[0]);
        if (dungeon != null)
        {
			if (dungeon.dailyMission > 0) 
			{
                uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Btn_Win", PanelBonus);
			}
			if (m_ChapterMst != null && m_ChapterMst.subCategory == 3 )
			{
				uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Have_Info", true);
				uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Have_Info/Icon", dungeon.itemId);
                infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem(dungeon.itemId);
				if( item != null )
				{
					uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Have_Info/Batu/Num_Label", item.num.ToString());
				}
				else
				{
					uiUtil.SetLabelColor(panel.trans, "Offset/Btn_Offset/Have_Info/Batu/Num_Label", new nguiColor((byte)255, (byte)0, (byte)0));
					uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Have_Info/Batu/Num_Label", "0");
				}
			}
			else
			{
				uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Have_Info", false);
			}
        }
        uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/ExLabel", panel.entity.mQuest.id + "_TEXT");
        if (panel.entity.progress == eQUEST_PROGRESS.COMPLETE)
        {
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", true);
        }
    }

    /// <summary>
    /// Returns early at each missing piece: the dungeon, its display-master list, a subCategory of
    /// at least 1, or the period label. A non-zero state from UpdateEventTimeLabel reveals the
    /// period info. A dungeon outside its period gets the dark overlay.
    /// </summary>
    void UpdateEventTime(QuestPanel panel)
    {
        entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(panel.entity.mQuest.clear_id[0], panel.entity.mQuest.clear_num[0]);
        if (dungeon == null)
        {
            return;
        }
        List<entityObjDispMast> objDispMastList = SingletonMonoBehaviour<dbObjDispMast>.instance.Get(dungeon.objectId);
        if (objDispMastList == null)
        {
            return;
        }
        int subCategory = SingletonMonoBehaviour<dbObjDispMast>.instance.GetEventSubCategory(dungeon.objectId);
        if (subCategory < 1)
        {
            return;
        }
        EarthUILabel label = euiLayoutBase.FindComponent<EarthUILabel>(panel.trans, "Offset/Btn_Offset/Term_Info/Label");
        if (label == null)
        {
            return;
        }
        int state = SingletonMonoBehaviour<dbObjDispMast>.instance.UpdateEventTimeLabel(label, objDispMastList, subCategory);
        if (state != 0)
        {
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Term_Info", true);
        }
        if (!SingletonMonoBehaviour<dbObjDispMast>.instance.IsWithinThePeriod(dungeon.objectId, true))
        {
            uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Btn_dark", true);
        }
        label = null;
    }

    #region TouchEvent
	/// <summary>
	/// The touched button's grandparent name is matched against the quest-id keys. An out-of-period
	/// quest shows the time-over dialog instead. Only dungeon-boss quests respond beyond that.
	/// </summary>
	void OnTouchPanel( GameObject obj )
	{
        QuestPanel panel = null;
        if (m_QuestList.TryGetValue(obj.transform.parent.parent.name, out panel))
        {
            if (!panel.entity.mQuest.isWithinThePeriod)
            {
                Earth.Dialog.Disp( "SYS_QST_EVENT_TIME_OVER", null );
                return;
            }
            eQUEST_KIND kind = (eQUEST_KIND)panel.entity.mQuest.kind;
            switch (kind)
            {
            case eQUEST_KIND.DEFEAT_DUNGEONBOSS:
                {
                    TouchDungeonPanel(panel);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Marks the quest list for reopening and switches the view away from field mission mode before
    /// leaving. In multi mode it opens room creation, otherwise it enters the dungeon directly.
    /// Nothing happens if the dungeon or its map cannot be found.
    /// </summary>
    void TouchDungeonPanel(QuestPanel panel)
    {
        entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(panel.entity.mQuest.clear_id[0], panel.entity.mQuest.clear_num[0]);
        if (dungeon != null)
        {
            objMap  map     = SingletonMonoBehaviour<dbObjMap>.instance.Get(dungeon.objectId);
			if( map != null )
			{
			    SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen = true;
			    SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = false;
				if( IsMultiMode )
				{
					Earth.DungeonUI.Disp.RoomCreate( map.id, map.labelid );
				}
				else
				{
					Earth.DungeonUI.Disp.Dungeon( map.id, map.labelid, true );
				}
			}
        }
    }
    #endregion
}
