/*
 * Builds the scrolling grid of one reference-book tab (materials, equipment, skill orbs or
 * monsters) on top of the inherited icon list. SceneMain asks for the template panels and waits
 * until they and the user database are ready. CreateList then instantiates the templates and
 * registers them with a list panel, and UpdateItemList adds one entry per book record, using the
 * empty template for UNKNOWN records. As entries scroll in and out, the list panel calls the
 * OnDispIn/OnDispOut handlers. These fill the panels, track visible icons in m_inDispDic and load
 * or release monster sprites. GetNextId walks the cached records cyclically to find neighbouring
 * discovered entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アイテム図鑑のページングリスト.
/// </summary>
public class euiBookListItem : euiItemIconList
{
	/// <summary>
	/// 装備カテゴリ.
	/// </summary>
	public eEQUIPMENT_PART categoryEquip = eEQUIPMENT_PART.MAX;
	/// <summary>
	/// アイテムカテゴリ.
	/// </summary>
	public eITEMCATEGORY categoryItem = eITEMCATEGORY.MAX;
	/// <summary>
	/// スキルカテゴリ.
	/// </summary>
	public eSKILL_CATEGORY categorySkill;

	/// <summary>
	/// メインタブ.
	/// </summary>
	public euiBook.eTabMain tabMain = euiBook.eTabMain.ITEM;

	/// <summary>
	/// 親の図鑑.
	/// </summary>
	public euiBook m_euiBook;

	/// <summary>
	/// 図鑑のナンバーパネル.
	/// </summary>
	nguiObject m_nguiNo;
	/// <summary>
	/// 図鑑の空パネルオブジェ.
	/// </summary>
	nguiObject m_originalPanel0;
	/// <summary>
	/// 図鑑の装備品用パネル.
	/// </summary>
	nguiObject m_originalPanel1;
	/// <summary>
	/// Used for every tab other than SKILL and MONSTER. CreateList wraps an item panel copy and a
	/// number panel copy in it, and registers its gameObject as the filled-entry template.
	/// </summary>
	euiIconItem m_originalPanel1eui;

	/// <summary>
	/// 図鑑のスキル用パネル.
	/// </summary>
	nguiObject m_originalPanel2;
	/// <summary>
	/// Used only in the SKILL tab. CreateList wraps both an item panel copy and a skill panel copy
	/// in it.
	/// </summary>
	euiIconItem m_originalPanel2eui;

	/// <summary>
	/// 図鑑の対戦相手パネル.
	/// </summary>
	nguiObject m_originalPanel3;

	// list の管理.
	int m_goId0 = -1;
	/// <summary>
	/// Template ids returned by m_listPanel.Register: 0 empty, 1 item/equipment, 2 skill, 3
	/// monster. Each stays -1 until CreateList registers that template, and only the templates for
	/// the current tab are ever registered.
	/// </summary>
	int m_goId1 = -1;
	int m_goId2 = -1;
	int m_goId3 = -1;

	/// <summary>
	/// 全データ.
	/// </summary>
	List<ReferenceBook.Item> m_allItemList = null;

	/// <summary>
	/// Created in CreateList and released and nulled in FinalizeScene.
	/// </summary>
	euiListPanel m_listPanel;
	/// <summary>
	/// Default cell size 122x120. CreateLisiInfo replaces it with a centre shifted by the side
	/// margin before any template is registered.
	/// </summary>
	Bounds ItemBound = new Bounds(new Vector3(0f, 0f), new Vector3(122, 120));

	/// <summary>
	/// Number of records and number of non-UNKNOWN records from the last rebuild, both sent to the
	/// parent's footer.
	/// </summary>
	public int countAll;
	public int countNow;

	/// <summary>
	/// Handle of the running BlinkMng coroutine, null when none runs. The counter below it counts
	/// frames, and StartBlinkMng resets it to restart the wait.
	/// </summary>
	IEnumerator m_BlinkMng;
	int m_BlicnkMngCount;

	/// <summary>
	/// 今出てるやつら.
	/// </summary>
	Dictionary<string, euiIconItem> m_inDispDic = new Dictionary<string, euiIconItem>();

	/// <summary>
	/// 親によってここで個別に読み込むイメージデータリスト.
	/// </summary>
	List<string> m_spriteList = new List<string>();

	/// <summary>
	/// 表示中のモンスターパネルが使っているイメージデータ.
	/// </summary>
	Dictionary<int, string> m_dispMonsterSprite = new Dictionary<int, string>();

	/// <summary>
	/// CreateLisiInfo reads these once, so SetListRectInfoBook only changes the layout if it runs
	/// before SceneMain reaches CreateList.
	/// </summary>
	float m_listWidth = 530f;
	float m_listHeight = 490f;
	float m_listY = -25f;
	/// <summary>
	/// list情報の設定.
	/// </summary>
	/// <param name="_listWidth">List width.</param>
	/// <param name="_listHeight">List height.</param>
	/// <param name="_listY">List y.</param>
	public void SetListRectInfoBook(float _listWidth, float _listHeight, float _listY)
	{
		m_listWidth = _listWidth;
		m_listHeight = _listHeight;
		m_listY = _listY;
	}
	/// <summary>
	/// 描画スレッドとリストのイメージデータがかぶった場合,リストを優先.
	/// </summary>
	void LoadSpriteAddList(string sprite)
	{
		// Each sprite is loaded once. A name already in m_spriteList is skipped, and new loads get
		// priority 10, the same value SetVisible uses while shown.
		if (sprite == null) {
			return;
		}
		if (!m_spriteList.Contains(sprite)) {
			LoadSprite(sprite);
			m_spriteList.Add(sprite);

			ChangeIconSpriteLoadPriority(sprite,10);
		}
	}
	/// <summary>
	/// 描画スレッドとリストのイメージデータがかぶった場合,リストを優先.
	/// </summary>
	void UnloadSpriteRemoveList(string sprite)
	{
		// Only sprites this list loaded itself, as recorded in m_spriteList, are unloaded.
		if (sprite == null) {
			return;
		}
		if (m_spriteList.Contains(sprite)) {
			UnloadSprite(sprite);
			m_spriteList.Remove(sprite);
		}
	}

#region memory
	/// <summary>
	/// Stops the blink coroutine before the panels it reads are released, then unloads the list
	/// panel, every template and layout that exists, and the sprites in m_spriteList.
	/// </summary>
	protected override void FinalizeScene()
	{
		StopBlinkMng();

		if (m_listPanel != null) {
			m_listPanel.Unload();
			m_listPanel = null;
		}

		// パネル類の Unload.
		if (m_originalPanel0 != null) {
			m_originalPanel0.Unload();
		}
		if (m_originalPanel1 != null) {
			m_originalPanel1.Unload();
		}
		if (m_originalPanel1eui != null) {
			m_originalPanel1eui.Unload();
		}
		if (m_originalPanel2 != null) {
			m_originalPanel2.Unload();
		}
		if (m_originalPanel2eui != null) {
			m_originalPanel2eui.Unload();
		}
		if (m_originalPanel3 != null) {
			m_originalPanel3.Unload();
		}
		if (m_nguiNo != null) {
			m_nguiNo.Unload();
		}

		//装備でなくリストから読み込んだイメージデータをアンロードする
		UnloadSprites(ref m_spriteList);
	}

	/// <summary>
	/// リストのありなしでロードするイメージデータのプライオリティが変わるので値を変更する.
	/// </summary>
	public void ChangeLoadPriorityBook(int pri)
	{
		// Each template is checked separately because which ones were loaded depends on the tab.
		// SetVisible passes 10 when shown and 50 when hidden.
		if (m_nguiNo != null)
		{
			m_nguiNo.ChangeLoadPriority(pri);
		}
		if (m_originalPanel0 != null)
		{
			m_originalPanel0.ChangeLoadPriority(pri);
		}
		if (m_originalPanel1 != null)
		{
			m_originalPanel1.ChangeLoadPriority(pri);
		}
		if (m_originalPanel2 != null)
		{
			m_originalPanel2.ChangeLoadPriority(pri);
		}
		if (m_originalPanel3 != null)
		{
			m_originalPanel3.ChangeLoadPriority(pri);
		}
	}
#endregion

	protected override IEnumerator SceneMain()
	{
		// isInit stays false until the list has been built and filled below.
		isInit = false;

		if (m_euiBook != null)
		{
			// 親からどれだけ離してあるかのインデックス.
			renderQueue = m_euiBook.renderQueue + 100;
		}

		// 位置情報の設定.
		m_transform.localPosition = new Vector3(0f, 0f);
		// Cells are laid out in unscaled units, and the whole list is scaled to the screen here.
		m_transform.localScale = Vector3.one * uiUtil.screenScale;

		// 空のやつをロードしてコピー.
		m_nguiNo = LoadObject("Panel_Number");//ロードの事前登録を行うここに書いても他でニルチェックしてるので実質事前登録となり。オブジェクトのインスタンス化はCreateListで行う

		// パネル類の読み込み開始.
		m_originalPanel0 = LoadObject("Book_Empty_Panel");
		// SKILL needs the item panel and the skill panel, MONSTER only the monster panel, and
		// ITEM/EQUIP (any other tab) only the item panel. The layouts are created now but receive
		// their templates in CreateList.
		if (tabMain == euiBook.eTabMain.SKILL) {
			// スキル.
			Loadpanel2();
			m_originalPanel2eui = this.AddLayout<euiIconItem>(m_transform);
			m_originalPanel2eui.useSkillPanel = true;
			m_originalPanel2eui.useNewList = true;
		} else if (tabMain == euiBook.eTabMain.MONSTER) {
			// モンスター.
			m_originalPanel3 = LoadObject("Monster_Panel");
		} else {
			Loadpanel1();
			m_originalPanel1eui = this.AddLayout<euiIconItem>(m_transform);
			m_originalPanel1eui.useNewList = true;
		}

		// 読み込むまでスタンバイ.
		while (!SingletonMonoBehaviour<dbUser>.instance.IsValid()
			|| !m_originalPanel0.isLoaded
			|| !m_nguiNo.isLoaded
		) {
			// Polls once per frame until the user database is valid and the empty and number
			// templates are loaded.
			yield return new WaitForEndOfFrame();
		}

		// Only templates requested for this tab are non-null, so only those are waited on.
		if (m_originalPanel1 != null) {
			while (!m_originalPanel1.isLoaded) {
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_originalPanel2 != null) {
			while (!m_originalPanel2.isLoaded) {
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_originalPanel3 != null) {
			while (!m_originalPanel3.isLoaded) {
				yield return new WaitForEndOfFrame();
			}
		}

		// UpdateItemList returns at once while m_visible is false. In that case the grid is filled
		// later by SetVisible(true).
		CreateList();

		UpdateItemList();

		isInit = true;
		yield break;
	}
	private void Loadpanel1()
	{
		if (m_originalPanel1 == null)
		{//ロードの事前登録を行うここに書いても他でニルチェックしてるので実質事前登録となり。オブジェクトのインスタンス化はCreateListで行う
			m_originalPanel1 = LoadObject("Item_Panel2");
		}
	}
	private void Loadpanel2()
	{
		// The skill layout wraps an item panel as well as a skill panel, so both are requested.
		if (m_originalPanel1 == null)
		{//ロードの事前登録を行うここに書いても他でニルチェックしてるので実質事前登録となり。オブジェクトのインスタンス化はCreateListで行う
			m_originalPanel1 = LoadObject("Item_Panel2");
		}
		if (m_originalPanel2 == null)
		{//ロードの事前登録を行うここに書いても他でニルチェックしてるので実質事前登録となり。オブジェクトのインスタンス化はCreateListで行う
			m_originalPanel2 = LoadObject("Alchemy_Skillup_Panel");
		}
	}
	
	void CreateList()
	{
		// Must run before Register, because it also recomputes ItemBound.
		nguiListInfo listInfo = CreateLisiInfo();

		// 描画用objの作成と設定.
		m_listPanel = Earth.ListUI.Create<euiListPanel>("BookIconList" + tabMain, transform, listInfo, renderQueue);
		m_listPanel.colliderDepth = 0;

		// 空のオリジナルのロード.
		m_originalPanel0.Instantiate(transform);
		uiUtil.SetActive(m_originalPanel0, false);
		// Number panel copy placed under the empty template so unknown entries still show their
		// No.
		m_nguiNo.Instantiate(m_originalPanel0.transform);

		// 空リストid登録.
		GameObject label = euiLayoutBase.FindGameObject(m_originalPanel0.transform, "Offset/Name_Label");
		// Empty entries lose their name label, recentre the question image and get a zero-size
		// collider. No touch handler is registered for them.
		Destroy(label);
		m_originalPanel0.transform.Find("Offset/Ques_Img").localPosition = new Vector3(0f, -2f);
		euiLayoutBase.FindComponent<BoxCollider>(m_originalPanel0.transform, "Offset/Empty_Item").size = Vector3.zero;
		uiUtil.SetDepthMin(m_originalPanel0.gameObject, 2);
		// The returned id is what UpdateItemList passes to Add for unknown records.
		m_goId0 = m_listPanel.Register(m_originalPanel0.gameObject, ItemBound, OnDispIn0, OnDispOut0);

		// 装備品類の設定.
		if (m_originalPanel1eui != null) {
			m_originalPanel1eui.DispOff();
			m_originalPanel1eui.useNewList = true;
			m_originalPanel1.Instantiate(transform);

			// Each filled template gets its own copy of the number panel. m_nguiNo itself stays
			// only as the source.
			GameObject gbjNum = Instantiate(m_nguiNo.gameObject) as GameObject;
			uiUtil.SetParent(gbjNum.transform, transform);
			m_originalPanel1eui.NewListSystemInit(m_originalPanel1.gameObject,null,null,null,null,null,gbjNum);

			uiUtil.SetActive(m_originalPanel1eui.gameObject, false);
			uiUtil.SetDepthMin(m_originalPanel1.gameObject, 2);
			// The layout's gameObject, not the raw panel, is registered, so OnDispIn1 finds
			// euiIconItem on each copy.
			m_goId1 = m_listPanel.Register(m_originalPanel1eui.gameObject, ItemBound, OnDispIn1, OnDispOut1);
		}

		// スキル類の設定.
		if (m_originalPanel2eui != null) {
			m_originalPanel2eui.DispOff();
			m_originalPanel2eui.useNewList = true;
			m_originalPanel2eui.useSkillPanel = true;
			// The skill template needs its own item panel instance next to the skill panel.
			m_originalPanel1.Instantiate(transform);
			m_originalPanel2.Instantiate(transform);

			GameObject gbjNum = Instantiate(m_nguiNo.gameObject) as GameObject;
			uiUtil.SetParent(gbjNum.transform, transform);
			m_originalPanel2eui.NewListSystemInit(
				m_originalPanel1.gameObject,m_originalPanel2.gameObject,
				null,null,null,null,gbjNum);

			uiUtil.SetActive(m_originalPanel2eui.gameObject, false);
			uiUtil.SetDepthMin(m_originalPanel2eui.gameObject, 2);
			m_goId2 = m_listPanel.Register(m_originalPanel2eui.gameObject, ItemBound, OnDispIn2, OnDispOut2);
		}

		// モンスター類の設定.
		if (m_originalPanel3 != null) {
			m_originalPanel3.Instantiate(transform);
			uiUtil.SetActive(m_originalPanel3, false);

			// The boss icon is removed, the collider grows to 170x170 and a number panel is nested
			// under Btn_Item at double scale. OnDispIn3 finds that number label through
			// "Panel_Number(Clone)", the suffix Unity's Instantiate gives the copy.
			GameObject monsterBossRankIcon = euiLayoutBase.FindGameObject(m_originalPanel3.transform, "Offset/Btn_Item/Boss");
			if(monsterBossRankIcon != null) {
				Destroy(monsterBossRankIcon);
			}

			BoxCollider col = euiLayoutBase.FindComponent<BoxCollider>(m_originalPanel3.transform, "Offset/Btn_Item");
			col.size = new Vector3(170, 170);
			GameObject numberPanel = Instantiate(m_nguiNo.gameObject) as GameObject;
			uiUtil.SetParent(numberPanel, col.gameObject);
			numberPanel.transform.localScale = Vector3.one * 2f;

			EarthUILabel nameLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_originalPanel3.transform, "Offset/Btn_Item/Name_Label");
			if(nameLabel != null) {
				nameLabel.fontSize = 16;
				nameLabel.transform.localPosition = new Vector3(0f, -68f);
			}
			
			uiUtil.SetDepthMin(m_originalPanel3.gameObject, 2);
			m_goId3 = m_listPanel.Register(m_originalPanel3.gameObject, ItemBound, OnDispIn3, OnDispOut3);
		}
	}

	/// <summary>
	/// 図鑑用リストの情報を生成する.
	/// </summary>
	/// <returns>The lisi info.</returns>
	nguiListInfo CreateLisiInfo()
	{
		nguiListInfo listInfo = new nguiListInfo();

		// Example: width 530 gives 530/125 = 4.24, so 4 columns, and margin (530 - 127.5*4)/2 =
		// 10, so the cell centre sits at x = -10. Widths under 125 give 0 columns, clamped to 1.
		int columnCount = (int)(m_listWidth / (122 + 3));
		if (columnCount < 1) {	columnCount = 1;	}

		float marginWidth = (m_listWidth - 127.5f * columnCount)/2.0f;

		ItemBound = new Bounds(new Vector3(-marginWidth, 0f), new Vector3(122, 120));

		// Vertical scrolling with a scroll bar inside the clip rectangle, with entries kept in the
		// order they were added.
		listInfo.clipRange = new Vector4(0f, m_listY, m_listWidth, m_listHeight);
		listInfo.xNum = columnCount;
		listInfo.softness = new Vector2(0f, 10f);
		listInfo.movement = eNguiListMovement.Vertical;
		listInfo.addPos = eNguiListAddPos.BottomRight;
		listInfo.padding = Vector2.zero;
		listInfo.pivot = UIWidget.Pivot.TopLeft;
		listInfo.sortByIndex = true;
		listInfo.fitItem = false;
		listInfo.scrollBar = true;
		listInfo.scrollBarScale = 1f;

		return listInfo;
	}

#region visible
	protected override void SetVisible(bool visible)
	{
		// Acts only on a change. m_visible is set first because UpdateItemList does nothing while
		// it is false.
		if (m_visible != visible)
		{
			m_visible = visible;
			if (m_listPanel != null)
			{
				if (visible)
				{// アイドル => 再描画 => 出力開始.
					// リストの情報を更新し.
					UpdateItemList();
					// 実際にパネルに情報を流し込んで.
					m_listPanel.Disp(false);
				}
				else
				{// 出力オフ => アイドル.
					// Hidden lists show no icons, so the visible-icon map is emptied along with
					// the display.
					m_inDispDic.Clear();
					m_listPanel.DispOff();
				}
			}

			//リストの描画状態に合わせてイメージデータのプライオリティを変更
			if (visible)
			{
				// 10 while shown, 50 while hidden.
				ChangeLoadPriorityBook(10);
			}else{
				ChangeLoadPriorityBook(50);
			}
		}
	}

	public override bool IsActive()
	{
		return m_visible;
	}
#endregion

	/// <summary>
	/// リストの再構築.
	/// </summary>
	public void UpdateItemList()
	{
		// Hidden lists skip the rebuild, and SetVisible(true) repeats it later.
		if (!m_visible) {
			return;
		}

		m_inDispDic.Clear();

		countAll = 0;
		countNow = 0;

		// The records are fetched once and cached. The tab and category fields must be set before
		// the first successful fill, because later calls reuse the cached list.
		if (m_allItemList == null) {
			entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
			if (tabMain == euiBook.eTabMain.MONSTER) {
				// モンスター.
				m_allItemList = user.referenceBookMonster.Get();
			} else if (tabMain == euiBook.eTabMain.EQUIP) {
				// 装備品.
				m_allItemList = user.referenceBookEquipment[(int)categoryEquip].Get();
			} else if (tabMain == euiBook.eTabMain.SKILL) {
				// スキル.
				m_allItemList = user.referenceBookSkillOrb[(int)categorySkill].Get();
			} else if (tabMain == euiBook.eTabMain.ITEM) {
				// 素材.
				m_allItemList = user.referenceBookItem[(int)categoryItem].Get();
			}
		}
		// No store matched or it gave null. The counts stay 0 and the footer is not updated.
		if (m_allItemList == null) {
			return;
		}

		// 呼び出したときは閉じる.
		m_listPanel.DispOff();
		// Every previous entry is removed so the rebuild starts empty.
		m_listPanel.RemoveAll();


		countAll = 0;
		// One entry per record, in record order. The handlers treat the index they receive as
		// 1-based and read m_allItemList[index - 1].
		for (int i = 0; i < m_allItemList.Count; ++i) {
			// 未入手中身あり.
			bool hasContent = true;
			// Only UNKNOWN counts as not yet found; every other state uses the filled panel and
			// counts toward countNow.
			if (m_allItemList[i].state == ReferenceBook.eSTATE.UNKNOWN) {
				hasContent = false;
			}

			// 入手済み.
			if (hasContent) {
				// MONSTER uses template 3, ITEM/EQUIP use template 1, and any other tab (SKILL)
				// uses template 2.
				if (tabMain == euiBook.eTabMain.MONSTER) {
					// モンスター.
					m_listPanel.Add(m_goId3, 1, 0);
				} else if (tabMain == euiBook.eTabMain.ITEM || tabMain == euiBook.eTabMain.EQUIP ) {
					// 装備品.
					m_listPanel.Add(m_goId1, 1, 0);
				} else {
					// スキル.
					m_listPanel.Add(m_goId2, 1, 0);
				}
				countNow++;
			} else {
				// UNKNOWN records get the empty template and are not counted in countNow.
				m_listPanel.Add(m_goId0, 1, 0);
			}

			countAll++;
		}

		// もろもろの設定が終わったので最終設定.

		// 位置に合わせて並び替え.
		m_listPanel.Reposition();

		// Example: 10 records with 7 non-UNKNOWN send 7 and 10 to the footer.
		m_listPanel.Disp(false);

		if (m_euiBook != null) {
			m_euiBook.UpdateFotter(countNow, countAll);
		}
	}
	/// <summary>
	/// 登録済みのidチェックを走らせる.
	/// </summary>
	/// <returns>The next identifier.</returns>
	/// <param name="Id">Identifier.</param>
	/// <param name="plusIndex">If set to <c>true</c> plus index.</param>
	public string GetNextId(string Id, bool plusIndex = true)
	{
		// Finds the record with Id, then steps one entry at a time, wrapping around, until back at
		// the start. It returns the first DISCOVERY record, not any non-UNKNOWN one. Example: 5
		// records, Id at 4, forward: checks 0, 1, 2, 3. Returns null if Id is absent or no other
		// record is discovered.
		if (m_allItemList != null) {
			int maxCount = m_allItemList.Count;
			for (int i = 0; i < maxCount; ++i) {
				if (m_allItemList[i].id == Id) {
					int idx = i;
					if (plusIndex) {
						++idx;
					} else {
						--idx;
					}
					// Wraps one step past either end: -1 becomes count-1 and count becomes 0.
					if (idx < 0) {
						idx = maxCount + idx;
					} else if (maxCount <= idx) {
						idx -= maxCount;
					}

					while (i != idx) {
						if (idx != i && 0 <= idx && idx < maxCount && m_allItemList[idx].state == ReferenceBook.eSTATE.DISCOVERY) {
							return m_allItemList[idx].id;
						}

						// 次へ.
						if (plusIndex) {
							++idx;
						} else {
							--idx;
						}
						if (idx < 0) {
							idx = maxCount + idx;
						} else if (maxCount <= idx) {
							idx -= maxCount;
						}
					}
				}
			}
		}
		return null;
	}
	/// <summary>
	/// 登録済みのidチェックを走らせる.
	/// </summary>
	/// <returns>The next identifier.</returns>
	/// <param name="index">Index.</param>
	/// <param name="plusIndex">If set to <c>true</c> plus index.</param>
	public string GetNextId(ref int index, bool plusIndex)
	{
		// Same cyclic search from a 0-based position. On success index is moved to the record
		// found. With a single record the first step wraps back to index, so it returns null.
		if (m_allItemList != null) {
			int maxCount = m_allItemList.Count;
			if (index >= maxCount) {
				return null;
			}
			// 次へ.
			int idx = index;
			if (plusIndex) {
				++idx;
			} else {
				--idx;
			}
			if (idx < 0) {
				idx = maxCount + idx;
			} else if (maxCount <= idx) {
				idx -= maxCount;
			}

			while (index != idx) {
				if (idx != index && 0 <= idx && idx < maxCount && m_allItemList[idx].state == ReferenceBook.eSTATE.DISCOVERY) {
					index = idx;
					return m_allItemList[idx].id;
				}

				// 次へ.
				if (plusIndex) {
					++idx;
				} else {
					--idx;
				}
				if (idx < 0) {
					idx = maxCount + idx;
				} else if (maxCount <= idx) {
					idx -= maxCount;
				}
			}
		}

		return null;
	}

#region put parts
	/// <summary>
	/// Empty entry: names the object "index:record" and shows "No.index" using the 1-based index.
	/// </summary>
	void OnDispIn0(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		// Indexes past the end of the cached records are ignored.
		if (index > m_allItemList.Count) {
			return;
		}

		// list id.
		trans.gameObject.name = "" + index + ":" + m_allItemList[index - 1];

		// No. display.
		EarthUILabel numLabel = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Panel_Number/Offset/Num_Label");
		if (numLabel != null) {
			euiLayoutBase.SetLabelMsg(numLabel, "No." + index);
		}

		if (!trans.gameObject.activeSelf) {
			uiUtil.SetActive(trans, true);
		}
	}
	
	/// <summary>
	/// Empty entries hold nothing to release.
	/// </summary>
	void OnDispOut0(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
	}

	/// <summary>
	/// Stores the icon under its record id (a later panel for the same id replaces it) and names
	/// the object with the 0-based position that OnTouch1 parses back. It then fills the icon from
	/// the record id and restarts the blink countdown.
	/// </summary>
	void OnDispIn1(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		euiIconItem icon = trans.GetComponent<euiIconItem>();
		if (icon == null) {
			return;
		}

		if (index > m_allItemList.Count) {
			return;
		}

		// 入ったのを覚えておく(すでに入っているなら上書きが最新になる)
		m_inDispDic[m_allItemList[index - 1].id] = icon;
		
		trans.gameObject.name = "" + (index - 1);
		icon.useNewList = true;
		icon.SetTouchEvent(OnTouch1, true);
		icon.SetTouchEventLong(OnTouch1, true);
		icon.detailParentList = this;
		icon.dispSetting.indexNum = index;
		icon.UpdateIconPanel(m_allItemList[index - 1].id, false);

		icon.Disp();
		// 光るやつだけ管理.
		StartBlinkMng();
	}

	/// <summary>
	/// Drops the icon from the visible map so BlinkMng no longer touches it.
	/// </summary>
	void OnDispOut1(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		if (index > m_allItemList.Count) {
			return;
		}
		if (m_inDispDic.ContainsKey(m_allItemList[index - 1].id)) {
			m_inDispDic.Remove(m_allItemList[index - 1].id);
		}
	}

	/// <summary>
	/// The position comes from the object name set in OnDispIn1. int.TryParse yields 0 when the
	/// name is not a number.
	/// </summary>
	void OnTouch1(euiIconItem icon)
	{
		if (icon == null) {
			return;
		}

		int pressedId = -1;
		int.TryParse(icon.name, out pressedId);
		if (pressedId >= m_allItemList.Count) {
			return;
		}

		OpenDetailItem(icon, pressedId);
	}

	void OpenDetailItem(euiIconItem icon, int index)
	{
		// Reuses an open item-detail scene or adds and starts one. The info is filled and shown
		// only while the scene is not displayed.
		euiItemDetail detail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemDetail>();
		if (detail == null) {
			detail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemDetail>(-1);
			detail.m_euiListBook = this;
			detail.StartScene();
		}
		if (detail != null && !detail.IsDisp()) {
			detail.m_euiListBook = this;
			detail.m_isDispCount = false;
			detail.m_index = index;
			detail.SetInfo(icon.GetItemId);
			detail.Disp();
		}
	}

	/// <summary>
	/// Same flow as OnDispIn1, with the skill panel flag set and OnTouch2 as the handler.
	/// </summary>
	void OnDispIn2(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		euiIconItem icon = trans.GetComponent<euiIconItem>();
		if (icon == null) {
			return;
		}

		if (index > m_allItemList.Count) {
			return;
		}

		// 入ったのを覚えておく(すでに入っているなら上書きが最新になる)
		m_inDispDic[m_allItemList[index - 1].id] = icon;
		
		trans.gameObject.name = "" + (index - 1);
		icon.useNewList = true;
		icon.useSkillPanel = true;
		icon.SetTouchEvent(OnTouch2, true);
		icon.SetTouchEventLong(OnTouch2, true);
		icon.detailParentList = this;
		icon.dispSetting.indexNum = index;
		icon.UpdateIconPanel(m_allItemList[index - 1].id, false);

		icon.Disp();
		// 光るやつだけ管理.
		StartBlinkMng();
	}

	void OnDispOut2(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		if (m_inDispDic.ContainsKey(m_allItemList[index - 1].id)) {
			m_inDispDic.Remove(m_allItemList[index - 1].id);
		}
	}

	/// <summary>
	/// Mirrors OpenDetailItem for the skill-detail scene, passing the 0-based position parsed from
	/// the name.
	/// </summary>
	void OnTouch2(euiIconItem icon)
	{
		if (icon == null) {
			return;
		}

		int pressedId = -1;
		int.TryParse(icon.name, out pressedId);
		if (pressedId >= m_allItemList.Count) {
			return;
		}

		euiSkillDetail detail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillDetail>();
		if (detail == null) {
			detail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiSkillDetail>(-1);
			detail.m_euiListBook = this;
			detail.StartScene();
		}
		if (detail != null && !detail.IsDisp()) {
			detail.m_euiListBook = this;
			detail.m_index = pressedId;
			detail.SetInfo(icon.GetItemId);
			detail.Disp();
		}
	}

	/// <summary>
	/// Activates the panel and names it with the 0-based position. It then loads the monster's kind
	/// sprite once, shows name and number, and wires press and release to OnTouch3.
	/// </summary>
	void OnDispIn3(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		uiUtil.SetActive(trans, true);
		if (index > m_allItemList.Count) {
			return;
		}
		trans.gameObject.name = "" + (index - 1);
		
		string spriteName = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(m_allItemList[index - 1].id);
		LoadSpriteAddList(spriteName);
		// Keyed by the 1-based index, so OnDispOut3 can tell whether another visible panel still
		// uses the same sprite.
		m_dispMonsterSprite[index] = spriteName;
		EarthUISprite monsterSprite = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Btn_Item/Icon_Item");
		if (monsterSprite != null) {
			uiUtil.SetSprite(monsterSprite, spriteName);
		}

		EarthUILabel monsterName = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Offset/Btn_Item/Name_Label");
		if (monsterName != null) {
			string name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_allItemList[index - 1].id);
			uiUtil.SetLabelMsg(monsterName, name);
		}
		// This path exists only because CreateList nests the number panel copy under Btn_Item.
		EarthUILabel numLabel = euiLayoutBase.FindComponent<EarthUILabel>(trans, "Offset/Btn_Item/Panel_Number(Clone)/Offset/Num_Label");
		if (numLabel != null) {
			uiUtil.SetLabelMsg(numLabel, "No." + index);
		}
		GameObject touchObj = euiLayoutBase.FindGameObject(trans, "Offset/Btn_Item");
		if (touchObj != null) {
			// 長押し.
			euiButton.AddTouchEvent(touchObj, EarthUIButton.Trigger.OnRelease, OnTouch3);
			euiButton.AddTouchEvent(touchObj, EarthUIButton.Trigger.OnPress, OnTouch3);
		}
	}
	
	void OnDispOut3(Transform trans, int index)
	{
		if (trans == null) {
			return;
		}
		uiUtil.SetActive(trans, false);

		if (m_allItemList == null) {
			return;
		}

		if (index > m_allItemList.Count) {
			return;
		}

		// Example: panels 3 and 5 share kind K. When 3 leaves, 5 still maps to K, so K stays
		// loaded until 5 leaves too.
		string spriteName = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(m_allItemList[index - 1].id);
		// Releases the sprite only when no other visible panel shows the same monster kind.
		m_dispMonsterSprite.Remove(index);
		if (m_spriteList.Contains(spriteName) && !m_dispMonsterSprite.ContainsValue(spriteName)) {
			UnloadSprite(spriteName);
			m_spriteList.Remove(spriteName);
		}
	}
	
	/// <summary>
	/// The position is read from Btn_Item's grandparent, the panel root that OnDispIn3 named
	/// (Btn_Item, then Offset, then root).
	/// </summary>
	void OnTouch3(GameObject touchObj)
	{
		int pressedId = -1;
		int.TryParse(touchObj.transform.parent.parent.name, out pressedId);
		if (pressedId >= m_allItemList.Count) {
			return;
		}

		euiBookDetailMonster detail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBookDetailMonster>();
		if (detail == null) {
			detail = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBookDetailMonster>(-1);
			detail.m_euiList = this;
			detail.StartScene();
		}
		if (detail != null && !detail.IsDisp()) {
			detail.m_euiList = this;
			detail.m_index = pressedId;
			detail.SetInfo(m_allItemList[pressedId].id);
			detail.Disp();
		}
	}
#endregion

#region blink
	/// <summary>
	/// Each call resets the frame counter, so repeated calls while scrolling postpone the run. Only
	/// one coroutine runs at a time.
	/// </summary>
	void StartBlinkMng()
	{
		m_BlicnkMngCount = 0;
		if( m_BlinkMng == null )
		{
			m_BlinkMng = BlinkMng();
			CoroutineMng.Start(m_BlinkMng);
		}
	}
	void StopBlinkMng()
	{
		if( m_BlinkMng != null )
		{
			CoroutineMng.Stop(m_BlinkMng);
		}
		m_BlinkMng = null;
	}
	/// <summary>
	/// Waits until 6 frames pass without another StartBlinkMng. It then turns blinkAnim off on
	/// every visible icon, and a frame later turns it back on only for those whose panel reported
	/// nowblink.
	/// </summary>
	IEnumerator BlinkMng()
	{
		while(m_BlicnkMngCount < 6)
		{
			++m_BlicnkMngCount;
			yield return null;
		}

		List<string> rareList = new List<string>();
		foreach (string key in m_inDispDic.Keys)
		{
			if ((m_inDispDic[key].m_panel) == null)continue;

			if ((m_inDispDic[key].m_panel).nowblink)
			{
				rareList.Add(key);
			}

			if ((m_inDispDic[key].m_panel).sprPanel == null)continue;
			
			if ((m_inDispDic[key].m_panel).sprPanel.blinkAnim)
			{
				(m_inDispDic[key].m_panel).sprPanel.blinkAnim = false;
			}
		}

		yield return null;

		foreach (string key in rareList)
		{
			// The icon may have left the view during the skipped frame.
			if (!m_inDispDic.ContainsKey(key))continue;
			
			if ((m_inDispDic[key].m_panel).sprPanel == null)continue;
			
			(m_inDispDic[key].m_panel).sprPanel.blinkAnim = true;
		}
		rareList.Clear();
		rareList = null;

		// Clears the handle so the next StartBlinkMng starts a fresh run.
		m_BlinkMng = null;
	}
#endregion

}
