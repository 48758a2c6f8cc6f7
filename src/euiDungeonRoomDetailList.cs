/*
 * Shows the member, food and party-setting details of one room inside a scrolling list panel.
 * SceneMain loads "Multi_Dtl_Window" and, through Load, the face images of every member after the
 * first. CreateList then builds the panel, and Init instantiates the window and adds it to that
 * panel, so CreateList has to come first. SetVisible(true) starts DispWait, which waits for
 * isInit, fills the labels from RoomInfo and game tables in UpdateDetailInfo, and shows the panel.
 * SetVisible(false) stops a pending DispWait and hides the panel. Unload releases what Load and
 * UpdateDetailInfo loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダンジョン部屋詳細一覧
/// </summary>
public class euiDungeonRoomDetailList : euiScene
{
	private nguiObject m_DetailUi = null;
	private Transform mTrans = null;
	private nguiListPanel m_listPanel = null;

	IEnumerator m_DispWaitCor = null;

	public Transform cachedTransform
	{
		get { return mTrans; }
	}

	/// <summary>
	/// Must be set before the scene starts, because Load, Unload and UpdateDetailInfo read it
	/// without a null check.
	/// </summary>
	public commRoomInfo RoomInfo { get; set; }

	protected override void FinalizeScene()
	{
		Unload();
	}

	protected override IEnumerator SceneMain()
	{

        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		isInit = false;

		Load();

		if (!m_DetailUi.isLoaded) {
			yield return WaitLoadObject(m_DetailUi);
		}

		// On a load error the scene ends before CreateList, so m_listPanel stays null and IsActive
		// returns false.
		if (m_DetailUi.isError) {
			EndScene();
			yield break;
		}

		//リスト作成
		CreateList();
		Init();

		isInit = true;
	}

	protected override void SetVisible(bool visible)
	{

		if (m_visible == visible) {
			return;
		}

		m_visible = visible;

		if (visible) {

			ChangeLoadPriority(m_DetailUi);

			if (m_DispWaitCor == null) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}

		} else {

			if (m_DispWaitCor != null) {
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			// Hiding touches only the list panel; mTrans keeps the active state that DispWait gave
			// it.
			if (m_listPanel != null) {
				m_listPanel.DispOff();
			}
		}
	}

	IEnumerator DispWait()
	{

		while (!isInit) {
			yield return null;
		}

		// The labels are refilled on every show, so changes to RoomInfo between shows appear the
		// next time.
		UpdateDetailInfo();

		uiUtil.SetActive(mTrans, true);

		if (m_listPanel != null) {
			m_listPanel.Disp(false);
		}

		m_DispWaitCor = null;
	}

	public override bool IsActive()
	{
		// Activity follows the list panel's own object; before CreateList has run, or if that
		// object is gone, the scene counts as inactive.
		if (m_listPanel == null) {
			return false;
		}

		if (m_listPanel.gameObject == null) {
			return false;
		}

		return m_listPanel.gameObject.activeSelf;
	}

	#region privates

	/// <summary>
	/// 読み込み
	/// </summary>
	private void Load()
	{

		if (m_DetailUi == null) {
			m_DetailUi = LoadObject("Multi_Dtl_Window");
		}

		// Index 0 is skipped here, matching Unload, which also leaves that member's face image
		// loaded.
		int cnt = RoomInfo.character.Count;
		for (int i = 0; i < cnt; ++i) {
			if (i == 0) {
				// 自分は読むまでもない
				continue;
			}
			var data = RoomInfo.character[i];
			data.UpdateFaceImage();
		}
	}

	/// <summary>
	/// 解放
	/// </summary>
	private void Unload()
	{

		int cnt = RoomInfo.character.Count;
		for (int i = 0; i < cnt; ++i) {
			if (i == 0) {
				// 自分は落とさない
				continue;
			}
			var data = RoomInfo.character[i];
			data.UnloadFaceImage();
		}

		// Releases the item sprites that UpdateDetailInfo loaded for each non-empty food entry;
		// empty entries were never loaded.
		cnt = RoomInfo.foodID.Count;
		for (int i = 0; i < cnt; ++i) {
			if (string.IsNullOrEmpty(RoomInfo.foodID[i])) {
				continue;
			}
			var data = RoomInfo.foodID[i];
			UnloadSprite(Earth.Item.GetItemId(data));
		}

		DestroyObject(ref m_DetailUi);

		if (m_listPanel != null) {
			m_listPanel.Unload();
			m_listPanel = null;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		m_DetailUi.Instantiate(gameObject);

		Transform trans = mTrans = m_DetailUi.transform;

		uiUtil.SetActive(trans, false);

		uiUtil.SetActive(trans, "Offset/Add_set/Add_Info/Add_Label_Set", true);
		uiUtil.SetActive(trans, "Offset/Add_set/Add_Info/Back_Offset", true);
		uiUtil.SetActive(trans, "Offset/Food_Set/Food_Back_Offset", true);

		uiUtil.SetLabelMsg(trans, "Offset/Quest_Set/Head Label", "SYS_MULTI_PARTY_SETTING");
		uiUtil.SetLabelMsg(trans, "Offset/Add_set/Add_Info/Head Label", "SYS_MULTI_PARTY_SETTING");
		uiUtil.SetLabelMsg(trans, "Offset/Food_Set/Head Label", "SYS_DUNGEON_FOOD_TAKE");
		uiUtil.SetLabelMsg(trans, "Offset/Party_Set/Head_Label", "SYS_MULTI_PARTY_SETTING");

		uiUtil.SetLabelMsg(trans, "Offset/Party_Set/Setting/Head2_Label", SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MULTI_RECRUITING") + "：");
		uiUtil.SetLabelMsg(trans, "Offset/Party_Set/Setting/Head3_Label", SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MULTI_TARGET") + "：");

		// 表示枠設定
		if (m_listPanel != null) {
			// The window is registered with the panel as item 0, with bounds of 510 by 540.
			var bounds = new Bounds(new Vector3(0f, 0f), new Vector3(510f, 540f));
			m_listPanel.Add(trans.gameObject,bounds,0);
		}
	}

	/// <summary>
	/// 部屋詳細情報の更新
	/// </summary>
	private void UpdateDetailInfo()
	{

		// Does nothing before Init has assigned mTrans.
		if (mTrans != null) {

			// The quest and the object map are both looked up by the room's objectId. Either may
			// be null, and each block below checks its own.
			var questData = SingletonMonoBehaviour<dbQuest>.instance.GetFromObjectId(RoomInfo.objectId);

			var objMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(RoomInfo.objectId);

			if (questData != null)
			{
				uiUtil.SetActive(mTrans, "Offset/Quest_Set/Quest_Info/Quest01_Label/Quest02_Label", true);

				string key = null;

				// 合同ダンジョンまたはマルチイベント
				if (questData.category == 3) {

					if (objMap != null) {
						key = objMap.areaid;
					}

				} else if (questData.category == 4) {

					var eventIds = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispMultiEvent();
					if(eventIds.Contains(questData.chapter)){
						
						entityChapterMast data = SingletonMonoBehaviour<dbChapterMast>.instance.Get(2, questData.chapter);
						
						if (data != null) {
							key = data.msgidName;
						}
					}	
				}
				
				uiUtil.SetLabelMsg(mTrans, "Offset/Quest_Set/Quest_Info/Quest01_Label/Quest02_Label", key);
			}

			if (objMap != null) {
				uiUtil.SetLabelMsg(mTrans, "Offset/Quest_Set/Quest_Info/Floor_Label/Floor02_Label", objMap.labelid);
			}

			entityDungeon data2 = SingletonMonoBehaviour<dbDungeon>.instance.Get(RoomInfo.objectId, RoomInfo.index);
			if (data2 != null) {
				uiUtil.SetLabelMsg(mTrans, "Offset/Quest_Set/Quest_Info/Floor_Label/Floor03_Label", data2.caption);
			}

			int cnt = GAMEDEFINE.PARTY_MEMBER_MAX;
			// Slots are numbered from 1 in the object paths while members are indexed from 0. With
			// two members, slots 1 and 2 show characters 0 and 1, and every higher slot up to
			// PARTY_MEMBER_MAX takes the empty branch.
			for(int i = 1 ; i <= cnt ; i ++) {
				if (i <= RoomInfo.character.Count) {
					
					// 参加メンバー
					commMember member = RoomInfo.character[i - 1];
					
					// 顔画像
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Face_Img", true);
					uiUtil.SetSprite(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Face_Img", member.faceImage, true);
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Name Label", true);
					uiUtil.SetLabelText(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Name Label", member.name);		// 名前
					
					// 背景
					uiUtil.SetSpriteColor(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Face_Back", new nguiColor(255,255,255));
					
					// フレンドアイコン
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Support_Mark",true);
					
					// ステータスverはなくす
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Add_Label_Set/Add0" + i + "_Label",false);
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Status_Offset" + i, true);
					// The displayed level is derived from the member's class and experience
					// through dbLevel rather than stored directly.
					uiUtil.SetLabelMsg(mTrans, "Offset/Add_set/Add_Info/Status_Offset" + i + "/EXP_Set/EXP_Num_Label", SingletonMonoBehaviour<dbLevel>.instance.GetLevel((eCLASS)member.classId, member.exp).level.ToString());
					Earth.Class.SetName(mTrans, "Offset/Add_set/Add_Info/Status_Offset" + i + "/EXP_Set/Job_Label", (eCLASS)member.classId);
					
					// 食事情報
					if (!string.IsNullOrEmpty(RoomInfo.foodID[i-1])) {
						
						string itemId = Earth.Item.GetItemId( RoomInfo.foodID[i-1]);
						
						// アイテムのテクスチャをロード
						LoadSprite(itemId);
						
                        uiUtil.SetActive(mTrans, "Offset/Food_Set/Slot_food/Slot" + i, true);
                        uiUtil.SetActive(mTrans, "Offset/Food_Set/Slot_food/Slot" + i + "_Select", false);
                        uiUtil.SetLabelMsg(mTrans, "Offset/Food_Set/Slot_food/Slot"+i+"/Name Label", member.name);
						
						uiUtil.SetLabelMsg(mTrans, "Offset/Food_Set/Slot_food/Slot"+i+"/Food_Name_Label", itemId);
						uiUtil.SetSprite(mTrans, "Offset/Food_Set/Slot_food/Slot"+i+"/Icon_Item", itemId);
					} else {
                        uiUtil.SetActive(mTrans, "Offset/Food_Set/Slot_food/Slot" + i, false);
                        uiUtil.SetActive(mTrans, "Offset/Food_Set/Slot_food/Slot" + i + "_Select", true);
					}
					
				}
				else {
					// 空枠情報
					
					// 顔画像
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Face_Img",false);
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Name Label",false);
					
					// 背景
					uiUtil.SetSpriteColor(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Face_Back", new nguiColor(60,30,0));
					
					// フレンドアイコン
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Pr_Chara" + i + "/Support_Mark",false);
					
					// ステータスverをだす
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Add_Label_Set/Add0" + i + "_Label",true);
					uiUtil.SetActive(mTrans, "Offset/Add_set/Add_Info/Status_Offset" + i, false);
					
                    uiUtil.SetActive(mTrans, "Offset/Food_Set/Slot_food/Slot" + i, false);
                    uiUtil.SetActive(mTrans, "Offset/Food_Set/Slot_food/Slot" + i + "_Select", true);
				}
			}

			// 募集タイプの表示
			int recruiting = RoomInfo.recruiting;
			// A value of 0 shows the "none" message; any other value picks a numbered key, so 2
			// gives SYS_MULTI_RECRUITING_2. Label3 below follows the same rule for target.
			uiUtil.SetLabelMsg(mTrans, "Offset/Party_Set/Setting/Label2", recruiting == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_RECRUITING_" + recruiting);

			// 参加条件表示
			int target = RoomInfo.target;
			uiUtil.SetLabelMsg(mTrans, "Offset/Party_Set/Setting/Label3", target == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_TARGET_" + target);
	

		}
	}

	/// <summary>
	/// リスト作成
	/// </summary>
	public void CreateList()
	{
		//リスト設定
		var info = new nguiListInfo();
		// The clip area is 510 wide and 630 tall, centred at y -20, which makes it taller than the
		// 540 item bounds set in Init.
		info.clipRange = new Vector4(0f, -20f, 510f, 630f);
		info.softness = new Vector2(0f, 0f);
		info.movement = eNguiListMovement.Vertical;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.Top;
		info.addPos = eNguiListAddPos.BottomRight;
		info.sortByIndex = true;
		info.xNum = 1;
		info.fitItem = false;
		
		//スクロールバーを表示させる
		info.scrollBar = true;

		m_listPanel = Earth.ListUI.Create("RoomDetailList", transform, info);
		m_listPanel.colliderDepth = 0;
		m_listPanel.SetTouchEnable(false);
	}

	#endregion
	
	
}
