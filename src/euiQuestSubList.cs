/*
 * Lists the sub quests of the area in AreaID as a vertical list of tappable panels, or that area's
 * multiplayer quests when IsMultiMode is set. SceneMain loads two panel prefabs and ends the scene
 * if either fails. Otherwise it builds the list and one panel per quest, and sets isInit only
 * after every sprite has loaded. Each show starts DispWait, which waits for isInit, fills in the
 * panels and opens them in turn, while each hide stops it and deletes the quests' notices. Taps
 * are routed by quest kind to a field mission scene, to dungeon preparation, or to multiplayer
 * room creation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// サブ一覧リスト
/// </summary>
public class euiQuestSubList : euiScene
{
	//! フィールドクエストPrefab
	private nguiObject m_preLoadField;
	//! ダンジョンクエストPrefab
	private nguiObject m_preLoadDungeon;
	//! サブクエスト一覧リスト
	private nguiListPanel m_listPanel = null;
	//! タブ表示するまでのウェイト
	private IEnumerator m_DispWaitCor = null;
	//! 使用デカールのリスト
	private List<string> m_nguiSpriteList = new List<string>();
	//! 陸テクスチャ
	private readonly string PanelLand = "quest_btn_story";
	//! 海テクスチャ
	private readonly string PanelSea = "quest_btn_event";
	//! ダンジョンクエストテクスチャ
	private readonly string PanelDungeon = "quest_btn_orange";
	//! サブクエストリスト
	private Dictionary<string, QuestPanel> m_QuestList = new Dictionary<string, QuestPanel>();
	//! 表示制御スタック
	private Stack<QuestPanel> m_ViewList = new Stack<QuestPanel>();

	//! クエストAreaID
	public string AreaID { get; set;}
	//! マルチかどうか
	public bool IsMultiMode { get; set;}
	/// <summary>
	/// シーン終了
	/// </summary>
	protected override void FinalizeScene()
	{
		Unload();
	}

	/// <summary>
	/// クエスト一覧制御
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		// isInit is reset here and set only at the end, and DispWait fills in nothing until then.
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
		isInit = false;
		
		Load();

		// Error flags are checked only after both loads have settled, and either error ends the
		// scene before any list exists.
		if (!m_preLoadField.isLoaded)
		{
			yield return WaitLoadObject(m_preLoadField);
		}

		if (!m_preLoadDungeon.isLoaded)
		{
			yield return WaitLoadObject(m_preLoadDungeon);
		}

		if (m_preLoadField.isError)
		{
			EndScene();
			yield break;
		}
		
		if (m_preLoadDungeon.isError)
		{
			EndScene();
			yield break;
		}

		// CreateList must come first, since panels are added to m_listPanel and placed above its
		// colliderDepth.
		CreateList();

		if (m_listPanel != null)
		{
			// フィールド用デカール
			LoadSpriteAndAddList(PanelLand);
			// 海用デカール
			LoadSpriteAndAddList(PanelSea);
			// ダンジョン用デカール
			LoadSpriteAndAddList(PanelDungeon);

			// チェック
			LoadPanelAndAddList();

			// A copy is enumerated so that additions to m_nguiSpriteList during the waits cannot
			// break the loop.
			List<string> tmp = new List<string>(m_nguiSpriteList);
			foreach (string spr in tmp)
			{
				if (!IsLoadedSprite(spr))
				{
					yield return WaitLoadSprite(spr);
				}
			}
		}

		isInit = true;
	}
	
	/// <summary>
	/// 可視状態をセット
	/// </summary>
	/// <param name="visible">表示状態</param>
	protected override void SetVisible(bool visible)
	{
		// Same-state calls return at once, which keeps the notice clearing to one pass per hide.
		if (m_visible == visible)
		{
			return;
		}
		
		m_visible = visible;

		if (visible)
		{
			// ローディング優先設定切り替え
			this.ChangeLoadPriority(m_preLoadField);
			this.ChangeLoadPriority(m_preLoadDungeon);

			// 表示ウェイト処理開始
			if (m_DispWaitCor == null)
			{
				// m_DispWaitCor is set only while a DispWait is running, so a show does not start
				// a second one.
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// コルーチンを停止
			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			// Every listed quest loses its RECEIVE and ACHIEVE notices when the scene is hidden.
			foreach (QuestPanel panel in m_QuestList.Values)
			{
				// 着信通知削除
				SingletonMonoBehaviour<dbQuestUser>.instance.DelNotice(panel.entity, eQUEST_NOTICE.RECEIVE|eQUEST_NOTICE.ACHIEVE);
			}

			if (m_listPanel != null)
			{
				m_listPanel.DispOff();
			}
		}
	}

	/// <summary>
	/// 表示待機
	/// </summary>
	private IEnumerator DispWait()
	{
		// Waits one frame at a time for SceneMain to finish loading.
		while (!isInit)
		{
			yield return null;
		}

		if (m_listPanel != null)
		{
			UpdateQuestPanel();

			m_listPanel.Disp(false);
		}

		// Panels pop in reverse list order. Each gets its open animation, an add or enter sound
		// depending on its RECEIVE notice, and its slide tween, 0.1 s apart. The stack is refilled
		// only by loading, so panels already opened are not opened again on a later show.
		while (m_ViewList.Count > 0)
		{
			QuestPanel panel = m_ViewList.Pop();

			uiUtil.PlayAnim(panel.nguiobj.transform, "open");

			if(panel.entity.IsNotice(eQUEST_NOTICE.RECEIVE))
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("QUEATLIST_ADD");
			else
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("QUEATLIST_IN");
			
			panel.tp.Play (true);

			// 0.1秒待機
			yield return new WaitForSeconds(0.1f);
		}

		m_DispWaitCor = null;
	}

	/// <summary>
	/// アクティブか
	/// </summary>
	public override bool IsActive()
	{
		// Returns false when there is no list, after Unload, or when the list object is disabled.
		if (m_listPanel == null)
		{
			return false;
		}

		if(m_listPanel.gameObject == null)
			return false;
		
		return m_listPanel.gameObject.activeSelf;
	}
	
	/// <summary>
	/// 読み込み
	/// </summary>
	private void Load()
	{
		// Each prefab handle is requested once and kept until Unload.
		if (m_preLoadField == null)
		{
			m_preLoadField = LoadObject("Quest_Progress1");
		}
		
		if (m_preLoadDungeon ==  null)
		{
			m_preLoadDungeon = LoadObject("Quest_Progress2");
		}
	}
	
	/// <summary>
	/// 解除
	/// </summary>
	private void Unload()
	{
		// スプライト解除
		UnloadSprites(ref m_nguiSpriteList);
		
		UnloadObject(ref m_preLoadField);
		UnloadObject(ref m_preLoadDungeon);

		// クエストパネル破棄
		if (m_QuestList != null)
		{
			// Once the panel objects are destroyed, m_QuestList is set to null, so nothing may
			// walk it afterwards.
			foreach (QuestPanel panel in m_QuestList.Values)
			{
				DestroyObject(ref panel.nguiobj);
			}

			m_QuestList.Clear();
			m_QuestList = null;
		}
				
		if (m_listPanel != null)
		{
			m_listPanel.Unload();
		}
		
		m_listPanel = null;
	}

	/// <summary>
	/// デカール読み込みし、リストへ保持
	/// </summary>
	/// <param name="spritename">デカール名</param>
	private void LoadSpriteAndAddList(string spritename)
	{
		// Ignores null or empty names and loads each name once, so Unload can release every entry
		// of m_nguiSpriteList exactly once.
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
	/// コンテンツ読み込み
	/// </summary>
	private void LoadPanelAndAddList()
	{
		// IsMultiMode selects the multiplayer basic quests for AreaID, otherwise the sub quests;
		// both lists then go through the same panel building.
		List<entityQuestUser> userlist = IsMultiMode ? SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiBasic(AreaID) : SingletonMonoBehaviour<dbQuestUser>.instance.GetDispSub(AreaID);

		foreach (entityQuestUser user in userlist)
		{
			nguiObject prefab = null;
			string sprite = null;
			switch((eQUEST_KIND)user.mQuest.kind)
			{
			case eQUEST_KIND.DESTINATION:
				prefab = LoadObject("Quest_Progress1");
				// ダンジョン情報取得
				entityDungeon info = SingletonMonoBehaviour<dbDungeon>.instance.Get(user.mQuest.clear_id[0], user.mQuest.clear_num[0]);
				// The first clear_id and clear_num name the dungeon, so both arrays need an entry;
				// the vehicle image is preloaded for the Circle_Info icon.
				if(info != null)
				{
					LoadSpriteAndAddList(info.GetVehicleImage());
				}
				break;
			case eQUEST_KIND.DEFEAT_DUNGEONBOSS:
				prefab = LoadObject("Quest_Progress2");
				// マップオブジェ情報から種別名、イベント拠点画像取得する
				objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(user.mQuest.clear_id[0]);
				if(map != null)
				{
					string objkind = null;
					// With the CHANGE flag the object kind comes from dbObjChange for this
					// clear_id, otherwise from the map; an image named rock would become the
					// sprite quest_rock.
					if (map.GetFlag(eOBJ_FLAG.CHANGE))
					{
						objkind = SingletonMonoBehaviour<dbObjChange>.instance.GetObjKind(user.mQuest.clear_id[0], map.kind);
					}
					else
					{
						objkind = map.kind;
					}
					
					// オブジェ種別取得
					objKind objk = SingletonMonoBehaviour<dbObjKind>.instance.Get(objkind);
					if(objk != null)
					{
						sprite = "quest_" + objk.image;
						LoadSpriteAndAddList(sprite);
					}
				}
				break;
			default:
				prefab = LoadObject("Quest_Progress1");
				break;
			}
			
			// The panel stays hidden until DispWait opens it; its button depth is raised to at
			// least colliderDepth + 1 (1 here), and taps on it go to OnTouchPanel.
			QuestPanel panel = new QuestPanel(prefab, gameObject, user, sprite);
			uiUtil.SetActive(panel.nguiobj, false);
			uiUtil.SetDepthMin(panel.trans, "Offset/Btn_Offset", m_listPanel.colliderDepth+1);
			euiButton.AddTouchEvent(panel.trans, "Offset/Btn_Offset", OnTouchPanel);
			uiUtil.InitAnim (panel.trans, new string[]{"open", "close", "idle_out"});
			uiUtil.InitAnim (panel.trans, "Offset/Btn_Offset/New", new string[]{"open", "idle_out"});
			
			Bounds bounds = new Bounds (new Vector3 (-3, 0), new Vector3 (500, 100));
			m_listPanel.Add(panel.nguiobj.gameObject, bounds);			
			
			// リスト追加
			m_QuestList.Add(user.mQuest.id, panel);
			// Quest ids are the dictionary keys, and a duplicate id throws from Dictionary.Add and
			// ends the loop.
			m_ViewList.Push(panel);
		}

		// Layout is fixed by Reposition before any slide tween is created.
		m_listPanel.Reposition();

		// 動的生成
		foreach(var panel in m_QuestList.Values)
		{
			panel.CreateSlideTween();
		}
	}

	/// <summary>
	/// リスト作成
	/// </summary>
	private void CreateList()
	{
		// Builds one column with vertical scrolling, a scroll bar and index order, filled from the
		// top left.
		nguiListInfo info = new nguiListInfo();
		info.clipRange = new Vector4(-5, 5, 510, 540);
		info.softness = new Vector2(0, 20);
		info.movement = eNguiListMovement.Vertical;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.Top;
		info.addPos = eNguiListAddPos.TopLeft;
		info.sortByIndex = true;
		info.xNum = 1;
		info.fitItem = false;
		info.scrollBar = true;
		
		m_listPanel = Earth.ListUI.Create("QuestSubList", transform, info);

		m_listPanel.colliderDepth = 0;
	}

	/// <summary>
	/// クエストパネル更新
	/// </summary>
	void UpdateQuestPanel()
	{
		foreach(var panel in m_QuestList.Values)
		{
			uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/Quest_Name", panel.entity.mQuest.id);
			uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/New", panel.entity.IsNotice(eQUEST_NOTICE.RECEIVE));
			switch((eQUEST_KIND)panel.entity.mQuest.kind)
			{
			case eQUEST_KIND.DESTINATION:
				UpdateFieldPanel(panel);
				break;
			case eQUEST_KIND.DEFEAT_DUNGEONBOSS:
				UpdateDungeonPanel(panel);
				break;
			default:
				break;
			};
		}
	}

	/// <summary>
	/// クエストフィールドパネル更新
	/// </summary>
	void UpdateFieldPanel(QuestPanel panel)
	{
		// ダンジョン情報取得
		entityDungeon info = SingletonMonoBehaviour<dbDungeon>.instance.Get(panel.entity.mQuest.clear_id[0], panel.entity.mQuest.clear_num[0]);
		// A WATER vehicle material selects the sea background, and other materials select the land
		// one.
		if(info != null)
		{
			// 海対応
			if(info.vehicleMaterial == (int)eMATERIAL.WATER)
				uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Btn_Win", PanelSea);
			else
				uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Btn_Win", PanelLand);


			uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Circle_Info", info.GetVehicleImage());
		}
		
		// 状態別の各種表示
		if (panel.entity.progress == eQUEST_PROGRESS.COMPLETE)
		{	// 目的地クリア
			// ダンジョン情報取得
			if(info != null)
			{
				// A completed quest always shows the Clear mark, while the 128,128,128 tint needs
				// the dungeon to have been found.
				uiUtil.SetSpriteColor(panel.trans, "Offset/Btn_Offset/Btn_Win", new nguiColor(128, 128, 128));
				uiUtil.SetSpriteColor(panel.trans, "Offset/Btn_Offset/Circle_Info", new nguiColor(128, 128, 128));
			}

			uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", true);
		}
	}

	/// <summary>
	/// クエストダンジョンパネル更新
	/// </summary>
	void UpdateDungeonPanel(QuestPanel panel)
	{
		if(!string.IsNullOrEmpty(panel.objImg))
		{
			uiUtil.SetSprite(panel.trans, "Offset/Btn_Offset/Quest_Img", panel.objImg);
		}
		
		// The description uses the quest id plus _TEXT, so quest S05 gets S05_TEXT.
		uiUtil.SetLabelMsg(panel.trans, "Offset/Btn_Offset/ExLabel", panel.entity.mQuest.id + "_TEXT");
		
		// 状態別の各種表示
		if (panel.entity.progress == eQUEST_PROGRESS.COMPLETE)
		{	// クリア状態
			uiUtil.SetSpriteColor(panel.trans, "Offset/Btn_Offset/Btn_Win", new nguiColor(128, 128, 128));
			uiUtil.SetSpriteColor(panel.trans, "Offset/Btn_Offset/Quest_Img", new nguiColor(128, 128, 128));
			uiUtil.SetSpriteColor(panel.trans, "Offset/Btn_Offset/ExLabel", new nguiColor(128, 128, 128));

			uiUtil.SetActive(panel.trans, "Offset/Btn_Offset/Clear", true);
		}
	}

	/// <summary>
	/// クエストパネルタッチ
	/// </summary>
	private void OnTouchPanel(GameObject obj)
	{
		QuestPanel panel = null;
		// The button's grandparent name is the lookup key and must match a quest id; misses and
		// unhandled kinds are ignored.
		if (m_QuestList.TryGetValue(obj.transform.parent.parent.name, out panel))
		{
			switch((eQUEST_KIND)panel.entity.mQuest.kind)
			{
			case eQUEST_KIND.DESTINATION:
				TouchFieldPanel(panel);
				break;
			case eQUEST_KIND.DEFEAT_DUNGEONBOSS:
				TouchDungeonPanel(panel);
				break;
			default:
				break;
			};
		}
	}
	
	/// <summary>
	/// クエストフィールドパネルタッチ
	/// </summary>
	void TouchFieldPanel(QuestPanel panel)
	{
		// ダンジョン情報取得
		entityDungeon info = SingletonMonoBehaviour<dbDungeon>.instance.Get(panel.entity.mQuest.clear_id[0], panel.entity.mQuest.clear_num[0]);
		// Only a found dungeon that reports itself as a field mission opens the field mission
		// scene; QuestReOpen, the map scene mode and the mission data are set only if
		// StartMissingScene returns a scene.
		if(info != null && info.IsFieldMission())
		{
			// フィールドミッションへ
			SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = true;
			euiNavFieldMission scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiNavFieldMission>( -1 );
			if( null != scene ){
				// クエストから来たことを記録
				SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen = true;

				// 表示モードをマップにする
				Earth.UI.SceneMode = eUISceneMode.Map;
				// ミッション情報設定
				scene.Disp(info);
			}
		}
	}

	/// <summary>
	/// クエストダンジョンパネルタッチ
	/// </summary>
	void TouchDungeonPanel(QuestPanel panel)
	{
		// ダンジョン情報取得
		entityDungeon info = SingletonMonoBehaviour<dbDungeon>.instance.Get(panel.entity.mQuest.clear_id[0], panel.entity.mQuest.clear_num[0]);
		if(info != null)
		{
			// マップオブジェ情報から種別名、イベント拠点画像取得する
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(info.objectId);
			// The map object comes from the dungeon's objectId rather than from the clear_id[0]
			// used when loading, and nothing happens unless both lookups succeed.
			if(map != null)
			{
				// クエストから来たことを記録
				SingletonMonoBehaviour<euiSceneMng>.instance.QuestReOpen = true;

				SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = false;

				// ダンジョン準備へ
				if(IsMultiMode)
				{
					// In multiplayer mode the map opens room creation instead of Dungeon
					// preparation; QuestReOpen and the field-mission flag are already set for
					// either path.
					Earth.DungeonUI.Disp.RoomCreate(map.id, map.labelid);
				}
				else
				{
					Earth.DungeonUI.Disp.Dungeon(map.id, map.labelid, true);
				}
			}
		}
	}
}
