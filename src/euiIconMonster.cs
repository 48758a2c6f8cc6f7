///============================================================================
///
///@file	euiIconMonster.cs
///@brief	ui アイコン(モンスター)
///
///============================================================================


public class euiIconMonster : euiLayout
{
	/// ----- データメンバ -----

	/// <summary>
	/// モンスター情報パネル.
	/// </summary>
	protected nguiObject m_iconPanel = null;

	/// <summary>
	/// カーソル / チェックマーク パネル.
	/// </summary>
	protected nguiObject m_iconPanelEx1 = null;

	/// <summary>
	/// ターゲットアイコン パネル.
	/// </summary>
	protected nguiObject m_iconPanelEx2 = null;

	/// <summary>
	/// モンスター名ID.
	/// </summary>
	protected string m_MonsterNameId = null;

	/// <summary>
	/// モンスター種名ID.
	/// </summary>
	protected string m_MonsterKindId = null;

	/// <summary>
	/// ベースアイコン.
	/// </summary>
	protected string m_backSprite = null;

	/// <summary>
	/// 表示フラグ.
	/// </summary>
	protected eDispFlag m_dispFlag = eDispFlag.None;
	///-----------------------------------------------------
	/// <summary>
	/// カーソル / チェックマーク 表示状態.
	/// </summary>
	protected eCursor m_cursor = eCursor.None;
	///-----------------------------------------------------
	/// <summary>
	/// ターゲットアイコン 表示状態.
	/// </summary>
	protected eTARGETICON m_targetIcon = eTARGETICON.NONE;
	///-----------------------------------------------------
	/// <summary>
	/// モンスター残数.
	/// </summary>
	protected int m_monsterCount = 0;

	//============================================================================
	/// <summary>
	/// カーソル / チェックマーク 表示状態 ビットフラグ.
	/// </summary>
	[System.FlagsAttribute]
	public enum eCursor
	{
		None = 0,

		Cursor = 1<<0x00,
		Check = 1<<0x01,

		/// <summary>
		/// (1&lt;&lt;2)-1 = 3, which is Cursor | Check.
		/// </summary>
		All = (1<<0x02)-1
	}

	/// <summary>
	/// モンスター情報 表示情報ビットフラグ.
	/// </summary>
	[System.FlagsAttribute]
	public enum eDispFlag
	{
		None = 0,

		Name		= 1<<0x00,
		Count		= 1<<0x01,
		Boss		= 1<<0x02,
		Dungeon		= 1<<0x03,
		Shadow		= 1<<0x04,
		ColliderOff	= 1<<0x05,
		NonBack		= 1<<0x06,

		/// <summary>
		/// (1&lt;&lt;7)-1 = 127, and clearing ColliderOff (32) and NonBack (64) leaves 31. That is
		/// Name, Count, Boss, Dungeon and Shadow.
		/// </summary>
		All = (1<<7)-1 & ~ColliderOff & ~NonBack
	}

	//============================================================================
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター情報パネルを取得する.
	@par	
	 						
	@param	
	@retval
	*//*-------------------------------------------------------------------------*/
	public UnityEngine.Transform panelTrans
	{
		// This is null while no panel is held. SetVisible also checks the returned transform for
		// null before the prefab has been instantiated.
		get{ return (m_iconPanel != null) ? m_iconPanel.transform : null; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	カーソル / チェックマークを取得する.
	@par	
	 						
	@param	
	@retval
	*//*-------------------------------------------------------------------------*/
	public UnityEngine.Transform cursorTrans
	{
		get{ return (m_iconPanelEx1 != null) ? m_iconPanelEx1.transform : null; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	ターゲットアイコンを取得する.
	@par	
	 						
	@param	
	@retval
	*//*-------------------------------------------------------------------------*/
	public UnityEngine.Transform targetIconTrans
	{
		get{ return (m_iconPanelEx2 != null) ? m_iconPanelEx2.transform : null; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	非同期データをアンロードする.
	@par
	 						
	@param	
	@retval
	*//*-------------------------------------------------------------------------*/
	public override void Unload()
	{
		// The three panels and both sprites are released before the base class unloads.
		// UnloadIconSprite also clears the sprite ids, so isLoaded, isError and ChangeLoadPriority
		// stop tracking them afterwards.
		UnloadPanel();
		UnloadIconSprite();
		UnloadCursor();
		UnloadTargetIcon();

		base.Unload();
	}

	/*-------------------------------------------------------------------------*//**
	@brief	非同期データがロード済みか取得する.
	@par	非同期ロードが全て終っているか確認する
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public override bool isLoaded{ get
	{
		// A part that was never requested counts as loaded: a null panel or an empty sprite id is
		// skipped. With nothing requested at all, the result is true. Each requested panel must
		// report loaded, and the sprite manager must hold both the kind sprite and the back
		// sprite.
		if(m_iconPanel != null && !m_iconPanel.isLoaded)
			return false;

		if(m_iconPanelEx1 != null && !m_iconPanelEx1.isLoaded)
			return false;

		if(m_iconPanelEx2 != null && !m_iconPanelEx2.isLoaded)
			return false;

		if(!string.IsNullOrEmpty(m_MonsterKindId) && !nguiSpriteMng.instance.IsLoaded(m_MonsterKindId))
			return false;

		if(!string.IsNullOrEmpty(m_backSprite) && !nguiSpriteMng.instance.IsLoaded(m_backSprite))
			return false;

		return true;
	}}

	/*-------------------------------------------------------------------------*//**
	@brief	アイコン情報取扱 可否.
	@par	
	@param	
	@retval
	*//*-------------------------------------------------------------------------*/
	public override bool isEnable{ get
	{
		// Panels are checked with their own isEnable, but the two sprites are still checked only
		// with IsLoaded. The update methods test a panel's isEnable before instantiating or
		// touching it.
		if(m_iconPanel != null && !m_iconPanel.isEnable)
			return false;

		if(m_iconPanelEx1 != null && !m_iconPanelEx1.isEnable)
			return false;

		if(m_iconPanelEx2 != null && !m_iconPanelEx2.isEnable)
			return false;

		if(!string.IsNullOrEmpty(m_MonsterKindId) && !nguiSpriteMng.instance.IsLoaded(m_MonsterKindId))
			return false;

		if(!string.IsNullOrEmpty(m_backSprite) && !nguiSpriteMng.instance.IsLoaded(m_backSprite))
			return false;
		return true;
	}}

	/*-------------------------------------------------------------------------*//**
	@brief	非同期データがエラー状態か取得する.
	@par	非同期ロードでエラーが発生したか否かを確認する
	@retval	
	*//*-------------------------------------------------------------------------*/
	public override bool isError{ get
	{
		// Any single failing part makes the whole icon report an error. Parts that were never
		// requested, such as a null panel or an empty sprite id, are ignored.
		if(m_iconPanel != null && m_iconPanel.isError)
			return true;

		if(m_iconPanelEx1 != null && m_iconPanelEx1.isError)
			return true;

		if(m_iconPanelEx2 != null && m_iconPanelEx2.isError)
			return true;

		if(!string.IsNullOrEmpty(m_MonsterKindId) && nguiSpriteMng.instance.IsError(m_MonsterKindId))
			return true;

		if(!string.IsNullOrEmpty(m_backSprite) && nguiSpriteMng.instance.IsError(m_backSprite))
			return true;

		return false;
	}}

	/*-------------------------------------------------------------------------*//**
	@brief	非同期データのロード優先度を変更する
	@par	
	@param	[in] pri 優先度(値が高いほど優先度が高い)
	@retval	
	*//*-------------------------------------------------------------------------*/
	public override void ChangeLoadPriority(int pri)
	{
		// The same priority goes to every requested part, so the panels and the sprites compete as
		// one unit. Per the header, a higher value means the load is more urgent.
		if(m_iconPanel != null)
		{
			m_iconPanel.ChangeLoadPriority(pri);
		}
		
		if(m_iconPanelEx1 != null)
		{
			m_iconPanelEx1.ChangeLoadPriority(pri);
		}
		
		if(m_iconPanelEx2 != null)
		{
			m_iconPanelEx2.ChangeLoadPriority(pri);
		}

		if(!string.IsNullOrEmpty(m_MonsterKindId))
		{
			nguiSpriteMng.instance.ChangePriority(m_MonsterKindId, pri);
		}
		
		if(!string.IsNullOrEmpty(m_backSprite))
		{
			nguiSpriteMng.instance.ChangePriority(m_backSprite, pri);
		}
	}

	//============================================================================
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター情報の画像をロード
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void LoadIconSprite(string monsterId)
	{
		// The sprite is keyed by the monster's kind, not by its id. When a new id maps to the kind
		// already held, nothing changes, including m_MonsterNameId.
		string kindId = dbMonster.instance.GetKindIdFromMonsterId(monsterId);
		if(m_MonsterKindId != kindId)
		{
			// ティアボス組は背景が違うので事前に判断しておく
			bool dispBoss = ((m_dispFlag & eDispFlag.Boss) == eDispFlag.Boss);

			m_MonsterKindId = kindId;
			m_MonsterNameId = monsterId;
			LoadSprite(m_MonsterKindId);

			// ベースアイコン等を生成する.
			if((m_dispFlag & eDispFlag.NonBack) != eDispFlag.NonBack)
			{
				 m_backSprite = GetBackSpriteName(dispBoss);
				LoadSprite(m_backSprite);
			}
		}
	}
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター情報の画像をアンロード
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void UnloadIconSprite()
	{
		// Clearing both ids afterwards means a later LoadIconSprite with the same monster kind
		// loads again, because the kind comparison no longer matches. m_MonsterNameId is not
		// cleared.
		UnloadSprite(m_MonsterKindId);
		UnloadSprite(m_backSprite);

		m_MonsterKindId = null;
		m_backSprite = null;
	}

	//============================================================================
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター予約状態 カーソル / チェックマーク 表示を読み込み.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void LoadCursor()
	{
		// The cursor panel is requested only once. Repeated calls do nothing until UnloadCursor
		// has run.
		if( m_iconPanelEx1 == null )
			m_iconPanelEx1 = LoadObject("Panel_EX1");
	}
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター予約状態 カーソル / チェックマーク 表示をアンロード.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void UnloadCursor()
	{
		// The field is passed by ref, so UnloadObject can reset it. LoadCursor tests that field
		// for null.
		UnloadObject( ref m_iconPanelEx1 );
	}

	/*-------------------------------------------------------------------------*//**
	@brief	モンスター予約状態 カーソル / チェックマーク 表示を設定する.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public eCursor cursor
	{
		set
		{
			// Assigning the current value again does not refresh the display. A stored value also
			// waits when the panel is not yet enabled; SetVisible(true) calls UpdateCursor again
			// later.
			if( m_cursor != value )
			{
				m_cursor = value;
				UpdateCursor();
			}
		}

		get{ return m_cursor; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	カーソル / チェックマーク 表示の更新.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	void UpdateCursor()
	{
		// Nothing is shown until the cursor panel is loaded and enabled. On first use, the prefab
		// is instantiated under this icon's transform and its active state is set to match
		// m_visible.
		if( m_iconPanelEx1 != null && m_iconPanelEx1.isEnable )
		{
			// プレハブのインスタンス化
			if( m_iconPanelEx1.gameObject == null )
			{
				m_iconPanelEx1.Instantiate( transform );
				uiUtil.SetActive( m_iconPanelEx1.transform, m_visible );
			}

			bool disp = false;
			// Each bit drives its own child independently. All (3) shows both the selection cursor
			// and the check mark, and None hides both.
			disp = ((m_cursor & eCursor.Cursor) == eCursor.Cursor);
			uiUtil.SetActive( m_iconPanelEx1.transform, "Offset/Select_Cursor", disp );

			disp = ((m_cursor & eCursor.Check) == eCursor.Check);
			uiUtil.SetActive( m_iconPanelEx1.transform, "Offset/Check", disp );
		}
	}

	//============================================================================
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター ターゲットアイコン 表示を読み込み.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void LoadTargetIcon()
	{
		// The target-icon panel is requested only once, in the same way as LoadCursor.
		if( m_iconPanelEx2 == null )
			m_iconPanelEx2 = LoadObject("Panel_EX2");
	}
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター ターゲットアイコン 表示をアンロード.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void UnloadTargetIcon()
	{
		UnloadObject( ref m_iconPanelEx2 );
	}

	/*-------------------------------------------------------------------------*//**
	@brief	モンスター ターゲットアイコン 表示を設定する.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public eTARGETICON targetIcon
	{
		set
		{
			// As with cursor, only a changed value triggers an update. The update itself is
			// skipped until the panel is enabled.
			if( m_targetIcon != value )
			{
				m_targetIcon = value;
				UpdateTargetIcon();
			}
		}

		get{ return m_targetIcon; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	モンスター ターゲットアイコン 表示状態の更新.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	void UpdateTargetIcon()
	{
		// At most one of the five Quest children is active, chosen by exact match on m_targetIcon.
		// Any other value, such as NONE, hides all five.
		if( m_iconPanelEx2 != null && m_iconPanelEx2.isEnable )
		{
			// プレハブのインスタンス化
			if( m_iconPanelEx2.gameObject == null )
			{
				m_iconPanelEx2.Instantiate( transform );
				uiUtil.SetActive( m_iconPanelEx2.transform, m_visible );
			}

			uiUtil.SetActive( m_iconPanelEx2.transform, "Offset/Quest1", (m_targetIcon == eTARGETICON.GOAL) );
			uiUtil.SetActive( m_iconPanelEx2.transform, "Offset/Quest2", (m_targetIcon == eTARGETICON.COLLECTION) );
			uiUtil.SetActive( m_iconPanelEx2.transform, "Offset/Quest3", (m_targetIcon == eTARGETICON.SEARCH) );
			uiUtil.SetActive( m_iconPanelEx2.transform, "Offset/Quest4", (m_targetIcon == eTARGETICON.DESTROY) );
			uiUtil.SetActive( m_iconPanelEx2.transform, "Offset/Quest5", (m_targetIcon == eTARGETICON.BOSS) );
		}
	}

	//============================================================================
	/*-------------------------------------------------------------------------*//**
	@brief	モンスター残数を設定する.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public int monsterCount
	{
		set
		{
			// Only this setter rewrites the count label's text. Changing dispFlag later toggles
			// the label's visibility but does not rewrite its message.
			if( m_monsterCount != value )
			{
				m_monsterCount = value;
				UpdateMonsterCount();
			}
		}

		get{ return m_monsterCount; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	モンスター残数の更新.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	void UpdateMonsterCount()
	{
		// The count is registered under "num" before SetLabelMsg, which fills the label from a
		// message key.
		if( m_iconPanel != null && m_iconPanel.isEnable )
		{
			// プレハブのインスタンス化
			if( m_iconPanel.gameObject == null )
			{
				m_iconPanel.Instantiate( transform );
				uiUtil.SetActive( m_iconPanel.transform, m_visible );
			}

			msgMng.instance.InsertMsg("num", m_monsterCount);

			// The message key is chosen from two flags. Dungeon with Boss gives
			// SYS_DUNGEON_MONSTER_COUNT, Dungeon alone gives SYS_DUNGEON_MONSTER_COUNT_MORE, and
			// no Dungeon bit gives SYS_NUM_3.
			bool dispDungeon = ((m_dispFlag & eDispFlag.Dungeon) == eDispFlag.Dungeon);
			if(dispDungeon)
			{
				bool dispBoss = ((m_dispFlag & eDispFlag.Boss) == eDispFlag.Boss);
				if(dispBoss)
				{
					uiUtil.SetLabelMsg( m_iconPanel.transform.FindChild("Offset/Btn_Item/Num_Label"), "SYS_DUNGEON_MONSTER_COUNT" );
				}
				else
				{
					uiUtil.SetLabelMsg( m_iconPanel.transform.FindChild("Offset/Btn_Item/Num_Label"), "SYS_DUNGEON_MONSTER_COUNT_MORE" );
				}
			}
			else
			{
				uiUtil.SetLabelMsg( m_iconPanel.transform.FindChild("Offset/Btn_Item/Num_Label"), "SYS_NUM_3" );
			}

		}
	}

	//============================================================================
	/*-------------------------------------------------------------------------*//**
	@brief	静的データ(DB系)が初期化可能か確認する
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public static bool isInitDB{ get
	{
		// This is static and needs no instance. It is true only when both the UI manager is
		// initialised and the message manager is enabled.
		if(!nguiMng.instance.isInit)
			return false;

		if(!msgMng.instance.isEnable)
			return false;

		return true;
	}}

	/*-------------------------------------------------------------------------*//**
	@brief	プレハブの読み込み.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void LoadPanel()
	{
		// The main panel prefab is requested only when none is held, so calling this twice loads
		// it once.
		if( m_iconPanel == null )
			m_iconPanel = LoadObject("Monster_Panel");
	}
	/*-------------------------------------------------------------------------*//**
	@brief	プレハブのアンロード.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public void UnloadPanel()
	{
		if( m_iconPanel != null )
		{
			UnloadObject( ref m_iconPanel );
		}
	}

	/*-------------------------------------------------------------------------*//**
	@brief	表示フラグを設定する.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public eDispFlag dispFlag
	{
		set
		{
			// A changed value refreshes the panel's visible parts but does not reload the back
			// sprite. The back sprite's name is fixed when LoadIconSprite runs.
			if( m_dispFlag != value )
			{
				m_dispFlag = value;
				UpdateIconPanel();
			}
		}

		get{ return m_dispFlag; }
	}

	/*-------------------------------------------------------------------------*//**
	@brief	表示状態更新.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	void UpdateIconPanel()
	{
		// This method is skipped until the main panel is enabled. At first instantiation the new
		// GameObject is named after m_MonsterNameId and matched to m_visible.
		if( m_iconPanel != null && m_iconPanel.isEnable )
		{
			// プレハブのインスタンス化
			if( m_iconPanel.gameObject == null )
			{
				m_iconPanel.Instantiate( transform );
				m_iconPanel.transform.gameObject.name = m_MonsterNameId;
				uiUtil.SetActive( m_iconPanel.transform, m_visible );
			}

			// Without a monster id there is nothing to show, so the base DispOff is called and no
			// child is updated.
			if( string.IsNullOrEmpty( m_MonsterNameId ) )
			{
				DispOff();
				return;
			}

			UnityEngine.Transform name = null;
			bool disp;

			// モンスター名
			name = m_iconPanel.transform.FindChild("Offset/Btn_Item/Name_Label");
			if( name != null )
			{
				// The Name bit shows the label. Shadow replaces the monster id, which is used as
				// the message key, with SYS_UNKNOWN.
				disp = ((m_dispFlag & eDispFlag.Name) == eDispFlag.Name);
				if(disp)
				{
					bool bShadow = ((m_dispFlag & eDispFlag.Shadow) == eDispFlag.Shadow);
					if(bShadow)
					{
						uiUtil.SetLabelMsg( name, "SYS_UNKNOWN" );
					}
					else
					{
						uiUtil.SetLabelMsg( name, m_MonsterNameId );
					}
				}

				uiUtil.SetActive( name, disp );
			}

			// モンスター残数
			name = m_iconPanel.transform.FindChild("Offset/Btn_Item/Num_Label");
			if( name != null )
			{
				disp = ((m_dispFlag & eDispFlag.Count) == eDispFlag.Count);
				uiUtil.SetActive( name, disp );
			}

			// ボスマーク
			name = m_iconPanel.transform.FindChild("Offset/Btn_Item/Boss");
			// The Boss mark is always hidden here. The Boss flag instead affects the back sprite
			// name and the dungeon count message.
			uiUtil.SetActive( name, false );

			bool nonBack = ((m_dispFlag & eDispFlag.NonBack) == eDispFlag.NonBack);

			// アイコン
			name = m_iconPanel.transform.FindChild("Offset/Btn_Item/Icon_Item");
			if( name != null )
			{
				disp = false;
				// The icon is shown only after the kind sprite has loaded without error. Until
				// then it stays hidden, and a later refresh, for example SetVisible(true) while
				// already visible, shows it.
				if( nguiSpriteMng.instance.IsLoaded(m_MonsterKindId) && !nguiSpriteMng.instance.IsError(m_MonsterKindId) )
				{
					disp = true;
					EarthUISprite spr = name.GetComponent<EarthUISprite>();
					uiUtil.SetSprite( spr, m_MonsterKindId );

					// 影付きか?
					bool bShadow = ((m_dispFlag & eDispFlag.Shadow) == eDispFlag.Shadow);
					if(bShadow)
					{
						// All three channels are set to 40, giving a dark silhouette for Shadow.
						uiUtil.SetSpriteColor(spr, new nguiColor(40,40,40));	// とても暗くする
					}

					// Without a background the icon fills a larger area: 120×120 with NonBack,
					// 98×98 otherwise.
					if(nonBack)
					{
						spr.SetDimensions(120, 120);
					}
					else
					{
						spr.SetDimensions(98, 98);
					}
				}
				uiUtil.SetActive( name, disp );
			}

			// 背景スプライト
			name = m_iconPanel.transform.FindChild("Offset/Btn_Item");
			if( name != null )
			{
				EarthUISprite spr = name.GetComponent<EarthUISprite>();

				// 自クラスでロードした場合はチェックを入れる
				if(!string.IsNullOrEmpty(m_backSprite) && nguiSpriteMng.instance.IsLoaded(m_backSprite) && !nguiSpriteMng.instance.IsError(m_backSprite))
				{
					disp = true;
					uiUtil.SetSprite(spr, m_backSprite);
				}

				// ColliderOff disables the collider, which turns off hit detection on the button.
				// Clearing the flag enables it again on the next update.
				if((m_dispFlag & eDispFlag.ColliderOff) == eDispFlag.ColliderOff)
				{
					name.collider.enabled = false;
				}
				else
				{
					name.collider.enabled = true;
				}

				// NonBack hides the background sprite component even when a back sprite was
				// applied above.
				spr.enabled = !nonBack;
			}
		}
	}

	/*-------------------------------------------------------------------------*//**
	@brief	表示フラグ指定.
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	protected override void SetVisible(bool visible)
	{
		// When the state changes to visible, all three parts are refreshed, which may instantiate
		// them, before their active state is set. Parts without a transform yet are skipped.
		if( m_visible != visible )
		{
			m_visible = visible;
			if( m_visible )
			{
				UpdateIconPanel();
				UpdateCursor();
				UpdateTargetIcon();
			}

			if( m_iconPanel != null && m_iconPanel.transform != null )
			{
				uiUtil.SetActive( m_iconPanel.transform, m_visible );
			}

			if( m_iconPanelEx1 != null && m_iconPanelEx1.transform != null )
			{
				uiUtil.SetActive( m_iconPanelEx1.transform, m_visible );
			}

			if( m_iconPanelEx2 != null && m_iconPanelEx2.transform != null )
			{
				uiUtil.SetActive( m_iconPanelEx2.transform, m_visible );
			}
		}
		else if( m_visible )
		{
			// When the icon is already visible, a repeat call still refreshes the main panel. This
			// picks up sprites that finished loading after the last update.
			UpdateIconPanel();
		}
	}

	/*-------------------------------------------------------------------------*//**
	@brief	表示背景名取得
	@par	
	@param	
	@retval	
	*//*-------------------------------------------------------------------------*/
	public string GetBackSpriteName(bool dispBoss)
	{
		// The name depends on ColliderOff and the boss flag passed in. For example, Boss with
		// ColliderOff gives "itemframe_bg_weapon_none", Boss alone gives "itemframe_bg_weapon_",
		// and neither flag gives "itemframe_bg_armor".
		string sprName = "itemframe_bg_armor";

		// 全背景非表示の場合使用するキー(背景のアトラスに固定してしまっています)
		if((m_dispFlag & eDispFlag.ColliderOff) == eDispFlag.ColliderOff)
		{
			if(dispBoss)
			{
				sprName = "itemframe_bg_weapon_none";
			}
			else
			{
				sprName = "itemframe_bg_armor_none";
			}
		}
		else
		{
			if(dispBoss)
			{
				sprName = "itemframe_bg_weapon_";
			}
		}

		return sprName;
	}
};
