/*
 * Builds and shows the dungeon-entry companion list as a scrolling NGUI panel with one row per
 * candidate. SceneMain loads two UI assets, Init creates the list panel and the NPC candidates,
 * and SetVisible(true) starts DispWait. DispWait waits for Init, then fills rows through
 * SelectMemberList. In single mode the rows mix friends, supporters and generated NPCs, up to six
 * in all; in multi mode they are party members. Rows and m_MemberList are appended together, so
 * list item i (1-based) always maps to m_MemberList[i - 1], which the display callbacks, cursor
 * and lookup methods all depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;

public class euiDungeonFriend : euiScene
{
	#region 定数
	/// <summary>
	/// Caps friend rows in SelectSingleMember; friends past the fourth after shuffling are not
	/// shown.
	/// </summary>
	private const int FRIEND_SELECT_MAX = 4;
	private const int SUPPORT_SELECT_MAX = 2;
	/// <summary>
	/// Total single-mode rows shared by friends, supporters and NPCs, and also the most NPCs
	/// CreateNpc builds; for example, four friend rows leave two slots for the rest.
	/// </summary>
	private const int MEMBER_VIEW_MAX = 6;
	#endregion

	#region 変数宣言
	/// <summary>
	/// Must be set before a single-mode display; SelectSingleMember filters and shuffles this list
	/// in place, so the caller's list is changed.
	/// </summary>
	public List<commMember> FriendList { get; set; }											// フレンド一覧
	/// <summary>
	/// Also edited in place: entries that are also friends or are in exploration history are
	/// removed before rows are picked.
	/// </summary>
	public List<commMember> SupportList { get; set; }											// 助っ人一覧

	/// <summary>
	/// Cor_VisibleAvatar keeps the support avatar hidden until this becomes true; SceneMain resets
	/// it to false on each run.
	/// </summary>
	public bool IsSupportInitializedLeastOnce { get; set; }
	/// <summary>
	/// Chooses which MemberInfo fields are valid: data in single mode, index and member in multi
	/// mode.
	/// </summary>
	public bool IsMultiMode { get; set; }                                                       // マルチモードかどうか
	#endregion

	#region 内部変数
	nguiObject							m_PanelUi;												// UIオブジェクト
	nguiObject							m_CursorlUi;											// カーソルオブジェクト

	/// <summary>
	/// Created by CreateList in Init and released in Unload; most methods null-check it because
	/// Unload may run first.
	/// </summary>
	euiListPanel						m_listPanel;											// リスト表示用クラス

	/// <summary>
	/// Taken from the last party slot, PARTY_MEMBER_MAX - 1, in DispWait.
	/// </summary>
	AvatarModel							m_SupportAvater;										// 助っ人表示用のアバター

	/// <summary>
	/// Non-null only while DispWait runs; SetVisible uses it to avoid a second start, and
	/// IsPlayOpenAnim reports it.
	/// </summary>
	IEnumerator							m_DispWaitCor;
	IEnumerator							m_UpdateCor;

	/// <summary>
	/// Filled once by CreateNpc with at most MEMBER_VIEW_MAX entries; Unload sets it to null.
	/// </summary>
	List<commMember>					m_NpcList = new List<commMember>();						// Npcの情報

	/// <summary>
	/// One entry per list row, in row order; cleared before each SelectMemberList because that
	/// method only appends.
	/// </summary>
	List<MemberInfo>					m_MemberList = new List<MemberInfo>();					// 合流メンバーデータ

	/// <summary>
	/// Row data whose valid fields depend on the constructor used: single-mode rows fill data and
	/// type, multi-mode rows fill index and member.
	/// </summary>
	class MemberInfo
	{
		public commMember data;																// 各メンバー共通のデータ構造体
		public eUserType type;																// ユーザータイプ
		public int index;																	// インデックス
		public entityMember member;															// マルチプレイ時のメンバーデータ

		/// <summary>
		/// Single-mode row; index and member keep their defaults.
		/// </summary>
		public MemberInfo(commMember _data, eUserType _type)
		{
			data = _data;
			type = _type;
		}

		/// <summary>
		/// Multi-mode row; type is always MySelf and data stays null, so the data-based lookups
		/// only work in single mode.
		/// </summary>
		public MemberInfo(int _index, entityMember _member)
		{
			index = _index;
			member = _member;
			type = eUserType.MySelf;
		}
	}
	#endregion

	#region 列挙型
	/// <summary>
	/// Supporters are stored as Other, so GetUserType returning Other cannot tell a supporter from
	/// a missing user.
	/// </summary>
	public enum eUserType
	{
		Other = 0,																			// その他
		Friend,																				// フレンド
		Npc,																				// Npc
		MySelf,                                                                             // マルチの時の自分用
	}
	#endregion

	#region シーン制御系メソッド
	/// <summary>
	/// 終了処理
	/// </summary>
	/// <returns></returns>
	protected override void FinalizeScene()
	{
		Unload();
	}

	/// <summary>
	/// メイン
	/// </summary>
	/// <returns></returns>
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);		// シーンの大きさをPortraitModeに修正

		// DispWait polls this flag and only fills the list after Init has finished.
		isInit = false;
		IsSupportInitializedLeastOnce = false;

		Load();

		// Load may reuse assets already requested by preLoad; the coroutine only waits for assets
		// still loading.
		if (!m_PanelUi.isLoaded) { yield return WaitLoadObject(m_PanelUi); }
		if (!m_CursorlUi.isLoaded) { yield return WaitLoadObject(m_CursorlUi); }

		// On a load error the scene ends before Init, so isInit stays false and DispWait keeps
		// waiting.
		if (m_PanelUi.isError) { EndScene(); yield break; }
		if (m_CursorlUi.isError) { EndScene(); yield break; }

		Init();

		isInit = true;

		yield break;
	}

	/// <summary>
	/// アバターの表示
	/// </summary>
	/// <param name="targetAvatar"></param>
	/// <returns></returns>
	IEnumerator Cor_VisibleAvatar(AvatarModel targetAvatar)
	{
		if (targetAvatar != null)
		{
			// Polls once per frame until the flag is set and the avatar reports ready; a null
			// avatar skips all of this.
			while (!IsSupportInitializedLeastOnce || !targetAvatar.IsReady())
			{
				yield return null;
			}

			if (!targetAvatar.IsWholeVisible())
			{
				targetAvatar.SetWholeVisible(true);
			}
		}
	}

	/// <summary>
	/// 表示状態の切替
	/// </summary>
	/// <param name="visible"></param>
	override protected void SetVisible(bool visible)
	{
		// Repeated calls with the same value do nothing, so coroutines are not restarted or
		// stopped twice.
		if (m_visible == visible) return;

		m_visible = visible;

		if (visible)
		{
			// Raises the load priority of both UI assets when the scene becomes visible.
			ChangeLoadPriority(m_PanelUi);
			ChangeLoadPriority(m_CursorlUi);

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// Both coroutines are stopped before DispOffWait empties the list, so DispWait cannot
			// add rows to a panel being torn down.
			if (m_UpdateCor != null)
			{
				CoroutineMng.Stop(m_UpdateCor);
				m_UpdateCor = null;
			}

			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			DispOffWait();
		}
	}

	/// <summary>
	/// 表示待機
	/// </summary>
	/// <returns></returns>
	IEnumerator DispWait()
	{
		// Paired with the FadeIn in DispOffWait; the fade starts before the wait for Init.
		nguiMng.instance.FadeOut(this, 1.0f, 0.375f);

		while (!isInit)
		{
			yield return null;
		}

		// The support avatar is hidden first and only loaded when dbMember returns a member for
		// that slot; priority 10 matches the list's loadPriority.
		m_SupportAvater = AvatarMng.instance.GetAvatar(GAMEDEFINE.PARTY_MEMBER_MAX - 1);
		if (m_SupportAvater != null)
		{
			m_SupportAvater.SetWholeVisible(false);
			var member = dbMember.instance.GetMember(1, GAMEDEFINE.PARTY_MEMBER_MAX);
			if (member != null)
			{
				m_SupportAvater.SetLoadPriority(10);
				AvatarMng.instance.LoadFriendAvatar(member);}
		}

		// Hidden again, then revealed by Cor_VisibleAvatar once the avatar is ready and
		// IsSupportInitializedLeastOnce is set.
		if (m_SupportAvater != null)
		{
			m_SupportAvater.SetWholeVisible(false);
			CoroutineMng.Start(Cor_VisibleAvatar(m_SupportAvater));
		}

		if (m_listPanel != null)
		{
			// In multi mode the list does not respond to touches; it is display only.
			if ( IsMultiMode ) {
				m_listPanel.SetTouchEnable(false);
			}
			// Clearing first keeps m_MemberList aligned with the freshly added rows.
			m_MemberList.Clear();
			SelectMemberList();

			m_listPanel.Disp(false);

			euiDungeon scene = nguiMng.instance.GetScene<euiDungeon>();
			if (scene != null)
			{
				// フレンドリストの先頭をタッチした時のエフェクトを再現する
				Transform trans = m_listPanel.GetItem(1);
				if (trans)
				{
					Transform transList = trans.FindChild("Offset/Friend_List");
					if (transList != null)
					{
						scene.OnTouchFriend(transList.gameObject);
					}
				}
			}
		}

		// Waits for the frame to finish before the full GC, then clears m_DispWaitCor so
		// IsPlayOpenAnim reports that loading is over.
		yield return new WaitForEndOfFrame();

		SystemUtil.RunFullGC();

		m_DispWaitCor = null;

		yield break;
	}

	/// <summary>
	/// 表示待機終了
	/// </summary>
	/// <returns></returns>
	void DispOffWait()
	{
		// Removes the rows but leaves m_MemberList, which the next DispWait or OnTouchUpdate
		// clears.
		if (m_listPanel != null)
		{
			m_listPanel.DispOff();

			m_listPanel.RemoveAll();
		}

		nguiMng.instance.FadeIn(this, 0.375f);
	}
	#endregion

	#region パブリックメソッド
	/// <summary>
	/// リストの表示状態を返す
	/// </summary>
	/// <returns>表示状態</returns>
	public override bool IsActive()
	{
		if (m_listPanel == null) return false;
		if (m_listPanel.gameObject == null) return false;

		// Reports active only when the panel and its GameObject exist and the object is active
		// itself.
		return m_listPanel.gameObject.activeSelf;
	}

	/// <summary>
	/// シーン呼び出し側で明示的なロードが必要なアセットを先読みする
	/// </summary>
	public void preLoad()
	{
		// Uses the same null checks as Load, so calling both requests each asset only once.
		if (m_PanelUi == null) { m_PanelUi = LoadObject("Starting_Friend_2"); }
		if (m_CursorlUi == null) { m_CursorlUi = LoadObject("Starting_Friend_Cursor_1"); }
	}
	#endregion

	#region 制御メソッド
	/// <summary>
	/// 読み込み
	/// </summary>
	void Load()
	{
		if (m_PanelUi == null) { m_PanelUi = LoadObject("Starting_Friend_2"); }
		if (m_CursorlUi == null) { m_CursorlUi = LoadObject("Starting_Friend_Cursor_1"); }
	}

	/// <summary>
	/// 解放
	/// </summary>
	void Unload()
	{
		// The list panel is released before the assets it shows are destroyed.
		if (m_listPanel != null)
		{
			m_listPanel.Unload();
			m_listPanel = null;
		}

		if (m_NpcList != null)
		{
			m_NpcList.Clear();
			m_NpcList = null;
		}

		DestroyObject(ref m_PanelUi);
		DestroyObject(ref m_CursorlUi);
	}
	#endregion

	#region 初期化メソッド
	/// <summary>
	/// 初期化
	/// </summary>
	void Init()
	{
		// CreateList must come first because SetDepthMin reads colliderDepth, set to 0 there, so
		// the panel's minimum depth becomes 1; CreateNpc runs here so NPCs exist before any
		// selection.
		CreateList();
		CreateNpc();

		// The instantiated panel serves as the row template registered in SelectMemberList; it
		// starts hidden and each row is activated in OnDispIn.
		m_PanelUi.Instantiate(gameObject);
		Transform panel = m_PanelUi.transform;
		uiUtil.SetActive(panel, false);

		uiUtil.SetActive(panel, "Offset/Friend_List/Zoom_Img", false);

		uiUtil.SetDepthMin(panel, m_listPanel.colliderDepth + 1);

		//直接切り替え
		uiUtil.SetLabelMsg(panel, "Offset/Friend_List/List/Friend_Mark/Friend Label", "SYS_FRIEND");

		uiUtil.SetLabelMsg(panel, "Offset/Friend_List/Zoom_Img/Zoom_Label", "SYS_EQUIP_SHOW_STATUS");

		m_CursorlUi.Instantiate(gameObject);
		Transform cursor = m_CursorlUi.transform;
		// The cursor is parented under the panel's Plate_Win at local (25, 16) and hidden until
		// SetActiveCursor shows it on a matching row.
		uiUtil.SetParent(cursor, m_PanelUi.transform.FindChild("Offset/Friend_List/Plate_Win"));
		cursor.localPosition = new Vector3(25.0f, 16.0f);
		uiUtil.SetActive(cursor, false);
	}
	#endregion

	#region リスト制御メソッド
	/// <summary>
	/// 候補の決定
	/// </summary>
	public void SelectMemberList()
	{
		// Register returns the template id; each later Add(goid, 1) adds one row built from the
		// panel, and rows are filled or released through OnDispIn and OnDispOut.
		int goid = m_listPanel.Register(m_PanelUi.gameObject, new Bounds(new Vector3(-15.0f, -10.0f), new Vector3(500.0f, 135.0f)), OnDispIn, OnDispOut);

		// シングルプレイ時かマルチプレイ時かでパーティの表示方法を変更
		if ( IsMultiMode )
		{
			SelectMultiMember(goid);
		}
		else
		{
			SelectSingleMember(goid);
		}

		// Reposition runs once after all rows are added.
		m_listPanel.Reposition();
	}

	/// <summary>
	/// シングルプレイ用の一覧を作成
	/// </summary>
	/// <param name="goid"></param>
	private void SelectSingleMember(int goid)
	{
		// フレンド/助っ人共通
		Dictionary<string, commMember> checkList = new Dictionary<string, commMember>();

		// Dictionary.Add throws on a repeated key, so FriendList must not contain the same
		// userCode twice.
		FriendList.ForEach((data) =>
		{
			checkList.Add(data.userCode, data);
		});

		List<commMember> matchList = new List<commMember>();

		// Supporters who are also friends are collected and removed after the loop, because
		// removing inside the foreach would invalidate the enumerator.
		foreach (var data in SupportList)
		{
			if (checkList.ContainsKey((data.userCode)))
			{
				matchList.Add(data);
			}
		}

		if (matchList.Count > 0)
		{
			matchList.ForEach((del) =>
			{
				SupportList.Remove(del);
			});
		}

		// フレンドリストから探検中の人を削除
		int limit = MEMBER_VIEW_MAX;

		List<commMember> deleteFriendList = new List<commMember>();

		foreach (var data in FriendList)
		{
			// A friend is dropped when status is nonzero or the user's exploration history already
			// contains that friend.
			if (data.status != 0)
			{
				deleteFriendList.Add(data);
			}
			else if (dbUser.instance.GetUser().IsExplorationHistory(data.userCode))
			{
				deleteFriendList.Add(data);
			}
		}

		if (deleteFriendList.Count > 0)
		{
			deleteFriendList.ForEach((del) =>
			{
				FriendList.Remove(del);
			});
		}

		uiUtil.Shuffle(FriendList);

		// Example: seven eligible friends give four rows and leave limit at 2.
		for (var i = 0; i < FriendList.Count; i++)
		{
			if (i >= FRIEND_SELECT_MAX) break;

			limit--;

			m_listPanel.Add(goid, 1);
			m_MemberList.Add(new MemberInfo(FriendList[i], eUserType.Friend));
		}

		deleteFriendList.Clear();

		// 助っ人リストから探検中の人を削除
		int supportLimit = limit;

		List<commMember> deleteSupportList = new List<commMember>();
		foreach (var data in SupportList)
		{
			if (dbUser.instance.GetUser().IsExplorationHistory(data.userCode))
			{
				deleteSupportList.Add(data);
			}
		}

		if (deleteSupportList.Count > 0)
		{
			deleteSupportList.ForEach((del) =>
			{
				SupportList.Remove(del);
			});
		}

		uiUtil.Shuffle(SupportList);

		for (var i = 0; i < SupportList.Count; i++)
		{
			if (i >= supportLimit) break;

			limit--;

			m_listPanel.Add(goid, 1);
			m_MemberList.Add(new MemberInfo(SupportList[i], eUserType.Other));
		}

		deleteSupportList.Clear();

		// Same user flag that CreateNpc checks; only with it set are the NPCs shuffled here.
		if (dbUser.instance.userFlags.Get(0))
		{
			uiUtil.Shuffle(m_NpcList);
		}

		// NPCs take the remaining slots; for example, four friends and one supporter leave one NPC
		// row, six rows in total.
		for (var i = 0; i < m_NpcList.Count; i++)
		{
			if (i >= limit) break;

			m_listPanel.Add(goid, 1);
			m_MemberList.Add(new MemberInfo(m_NpcList[i], eUserType.Npc));
		}
	}

	/// <summary>
	/// マルチプレイ用の一覧を作成
	/// </summary>
	/// <param name="goid"></param>
	private void SelectMultiMember(int goid)
	{
		// Adds PARTY_MEMBER_MAX - 1 rows for party indexes starting at 0, one per member returned
		// by dbMember.Get.
		for(int idx=0; idx<GAMEDEFINE.PARTY_MEMBER_MAX-1; idx++)
		{
			m_listPanel.Add( goid, 1 );
			m_MemberList.Add( new MemberInfo( idx, dbMember.instance.Get( idx ) ) );
			
		}
	}

	/// <summary>
	/// 一覧を更新する
	/// </summary>
	public void OnTouchUpdate()
	{
		// Both buttons are disabled during the rebuild; RefreshFriendPanel only turns the update
		// button back on.
		euiDungeon scene = nguiMng.instance.GetScene<euiDungeon>();
		if (scene != null)
		{
			scene.SetEnabledUpdateBtn(false);
			scene.SetEnabledEnterBtn(false);

			// Hides the avatar view and all row cursors before the rows they refer to are removed.
			ResetFocus();
			if ( m_listPanel != null ) {
				m_listPanel.DispOff();
				m_listPanel.RemoveAll();
				// FriendList and SupportList were already filtered and shuffled, so a refresh
				// reshuffles what remains and may show different people.
				m_MemberList.Clear();

				SelectMemberList();

				CoroutineMng.Start( RefreshFriendPanel() );

				SystemUtil.RunFullGC();
			}
		}
	}

	/// <summary>
	/// フレンドパネルを表示更新
	/// </summary>
	/// <returns></returns>
	IEnumerator RefreshFriendPanel()
	{
		//表示が崩れる事があったので気持ち待たせます
		yield return new WaitForSeconds(0.5f);

		// Re-checked after the half-second wait because the scene may have been unloaded in the
		// meantime.
		euiDungeon scene = nguiMng.instance.GetScene<euiDungeon>();
		if (scene != null && m_listPanel != null)
		{
			// フレンドリストの先頭をタッチした時のエフェクトを再現する
			Transform trans = m_listPanel.GetItem(1);
			if (trans)
			{
				Transform transList = trans.FindChild("Offset/Friend_List");
				if (transList != null)
				{
					scene.OnTouchFriend(transList.gameObject);
				}
			}

			scene.SetEnabledUpdateBtn(true);
			m_listPanel.Disp(false);
		}

		yield break;
	}

	/// <summary>
	/// 指定ユーザーのフォーカスを表示
	/// </summary>
	/// <param name="userCode"></param>
	public void SetActiveCursor(string userCode)
	{
		// Walks rows 1..Count against m_MemberList[i - 1], hides every cursor and shows it only on
		// the row whose key matches.
		if (m_listPanel != null && m_listPanel.Count != 0)
		{
			for (var i = 1; i <= m_listPanel.Count; i++)
			{
				var index = i - 1;
				var info = m_MemberList[index];
				Transform item = m_listPanel.GetItem(index + 1);
				if (item)
				{
					uiUtil.SetActive(item, "Offset/Friend_List/Plate_Win/Starting_Friend_Cursor_1", false);

					if ( IsMultiMode )
					{
						// Multi-mode key is userid + "_" + row index, the same string DispInMulti
						// uses to name the row; for example, userid 123 at index 2 gives "123_2".
						if ( userCode == info.member.userid + "_" + index )
						{
							uiUtil.SetActive(item, "Offset/Friend_List/Plate_Win/Starting_Friend_Cursor_1", true);
						}
					}
					else if (userCode == info.data.userCode)
					{
						uiUtil.SetActive(item, "Offset/Friend_List/Plate_Win/Starting_Friend_Cursor_1", true);
					}
				}
			}
		}
	}

	/// <summary>
	/// 指定のユーザーのパラメータを下シートへ送る
	/// </summary>
	/// <param name="userCode"></param>
	/// <returns></returns>
	public commMember GetUserInfo(string userCode)
	{
		// Never returns null: on no match, or in multi mode, it returns a new empty commMember.
		commMember res = new commMember();

		if (m_MemberList != null && m_MemberList.Count != 0)
		{
			foreach (var member in m_MemberList)
			{
				if ( IsMultiMode == false && userCode == member.data.userCode)
				{
					res = member.data;
					break;
				}
			}
		}

		return res;
	}

	/// <summary>
	/// タイプを取得
	/// </summary>
	/// <param name="userCode"></param>
	/// <returns></returns>
	public euiDungeonFriend.eUserType GetUserType(string userCode)
	{
		// In multi mode the loop never matches, so the result is always Other.
		euiDungeonFriend.eUserType res = eUserType.Other;

		if (m_MemberList != null && m_MemberList.Count != 0)
		{
			foreach (var member in m_MemberList)
			{
				if ( IsMultiMode == false && userCode == member.data.userCode)
				{
					res = member.type;
					break;
				}
			}
		}

		return res;
	}

	/// <summary>
	/// ロード待ち中かどうかの判定
	/// </summary>
	/// <returns>ロード待ち中はtrue</returns>
	public override bool IsPlayOpenAnim()
	{
		// True while DispWait is still preparing the list.
		if (m_DispWaitCor != null) return true;

		return false;
	}

	/// <summary>
	/// フォーカス解除
	/// </summary>
	public void ResetFocus()
	{
		// Also hides the avatar display of euiPartyEquipAvaterMode when that scene exists.
		euiPartyEquipAvaterMode scene = nguiMng.instance.GetScene<euiPartyEquipAvaterMode>();
		if (scene != null)
		{
			scene.SetAvaterDispModeHidden();
		}

		if (m_listPanel != null && m_listPanel.Count != 0)
		{
			for (var i = 1; i <= m_listPanel.Count; i++)
			{
				Transform item = m_listPanel.GetItem(i);
				if (item) uiUtil.SetActive(item, "Offset/Friend_List/Plate_Win/Starting_Friend_Cursor_1", false);
			}
		}
	}
	#endregion

	#region 候補一覧
	private void OnDispIn(Transform trans, int index)
	{
		if (trans != null)
		{
			// 配列数が足りなかったら何もしない
			if (m_MemberList.Count == 0) return;
			if (0 > index && m_MemberList.Count < index) return;

			// The panel passes a 1-based index, hence index - 1.
			var info = m_MemberList[index - 1];

			euiDungeon dungeon = nguiMng.instance.GetScene<euiDungeon>();

			if (dungeon != null)
			{
				// The touch target is the same Offset/Friend_List child that DispWait and
				// RefreshFriendPanel pass to OnTouchFriend.
				euiButton.AddTouchEvent(trans, "Offset/Friend_List", dungeon.OnTouchFriend);
			}

			Transform container = trans.FindChild("Offset/Friend_List/List");
			
			if (container != null)
			{
				if (IsMultiMode)
				{
					DispInMulti(container, info);
				}
				else
				{
					DispInSingle(container, info);
				}


				//直接切り替え
				uiUtil.SetLabelMsg(container, "Friend_Mark/Friend Label", "SYS_FRIEND");
			}

			uiUtil.SetActive(trans, true);
		}
	}

	/// <summary>
	/// Releases what OnDispIn loaded for the row: the face image and weapon sprite in single mode,
	/// the weapon sprite in multi mode.
	/// </summary>
	private void OnDispOut(Transform trans, int index)
	{
		if (trans != null)
		{
			// 配列数が足りなかったら何もしない
			if (m_MemberList.Count == 0) return;
			if (0 > index && m_MemberList.Count < index) return;

			var info = m_MemberList[index - 1];

			if (IsMultiMode)
			{
				// Looks up the weapon again through dbUser to get the same item id whose sprite
				// DispInMulti loaded.
				long equipmentId = info.member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);
				if (0 < equipmentId)
				{
					var equipment = dbUser.instance.GetEquipment(info.member.userid, eEQUIPMENT_PART.WEAPON, equipmentId);
					if (equipment != null)
					{
						UnloadSprite(Item.GetItemId(equipment.mCommon.equipmentId));
					}
				}
			}
			else
			{
				info.data.UnloadFaceImage();

				// Follows the same id > 0 check that DispInSingle uses before loading the weapon
				// sprite.
				if (0 < info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].id)
				{
					UnloadSprite(Item.GetItemId(info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].itemId));
				}
			}

			uiUtil.SetActive(trans, false);
		}
	}

	private void DispInSingle(Transform trans, euiDungeonFriend.MemberInfo info)
	{
		// Names the row root, three parents above List, with userCode, the key that
		// SetActiveCursor, GetUserInfo and GetUserType compare against.
		trans.parent.parent.parent.name = info.data.userCode;

		// アイコン
		info.data.UpdateFaceImage();
		// The face sprite is set only when UpdateFaceImage left an image; otherwise the row keeps
		// its previous sprite.
		if (info.data.faceImage != null)
		{
			uiUtil.SetSprite(trans, "Chara_Set/Chara_Img", info.data.faceImage, true);
		}

		// キャラ名
		uiUtil.SetLabelText(trans, "Name_Label", info.data.name);

		// Exactly one of the two marks shows for friends and NPCs; supporters (Other) show
		// neither.
		uiUtil.SetActive(trans, "Friend_Mark", info.type == eUserType.Friend ? true : false);
		uiUtil.SetActive(trans, "Npc_Mark", info.type == eUserType.Npc ? true : false);

		// マルチピックでXがないので表示を消す
		uiUtil.SetActive(trans, "Friend_point_Label", false);
		uiUtil.SetActive(trans, "Friend_point_Label2", false);		

		// LV
		uiUtil.SetLabelText(trans, "Level_Label", dbLevel.instance.GetLevel((eCLASS)info.data.classId, info.data.exp).level.ToString());

		// 職業
		Earth.Class.SetName(trans, "job_Label", (eCLASS)info.data.classId);

		// 武器
		string itemId = info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].itemId;
		// equipId, derived with Item.GetItemId, is the key for both dbEquipment and the weapon
		// sprite.
		string equipId = Item.GetItemId(itemId);

		// An unknown weapon shows the "no equipment" label with icon and skill hidden.
		if (dbEquipment.instance.Is(equipId))
		{
			string weaponName = msgMng.instance.GetMsg(Item.GetNameMsgId(itemId));

			var exp = info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].exp;
			var equipment = dbEquipment.instance.Get(equipId);
			var entityExp = dbExp.instance.Get(equipment.expType);
			// The weapon level comes from stored exp via the equipment's exp table; for example,
			// level 3 shows as "Name +3", while level 0 adds nothing.
			var level = entityExp.GetLevel(exp);
			if (level > 0)
			{
				var buildupCntTxt = " +" + level;
				weaponName += buildupCntTxt;
			}

			uiUtil.SetLabelMsg(trans, "Weapon_Set/Weapon_Label", weaponName);

			// 武器アイコン
			if (0 < info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].id)
			{
				// Loaded with priority 10 and released in OnDispOut.
				LoadSprite(equipId, 10);
				uiUtil.SetSprite(trans, "Weapon_Set/Weapon_IMG", equipId);
				uiUtil.SetActive(trans, "Weapon_Set/Weapon_IMG", true);
			}
			else
			{
				uiUtil.SetActive(trans, "Weapon_Set/Weapon_IMG", false);
			}

			// スキルオーブの名称
			string skillorbid = null;
			if (0 < info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].id)
			{
				// Only the first skill orb is shown; with no orbs, or no weapon id, skillorbid
				// stays null.
				skillorbid = info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].skillOrbItemId.Count == 0 ? null : info.data.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].skillOrbItemId[0];
			}
			
			entityTriggerSkill ets = dbTriggerSkill.instance.Get(skillorbid);
			
			if (ets != null)
			{
				uiUtil.SetLabelMsg(trans, "Skill_Set/Skill_Label", ets.id);
				uiUtil.SetSkillLabelColor(trans, "Skill_Set/Skill_Label", ets.skillCategory, false);
				uiUtil.SetSkillIconMini(trans, "Skill_Set/Skill_IMG", ets.skillCategory, false);
				uiUtil.SetSkillIconRank(trans, "Skill_Set/Skill_Rank_IMG", ets.skillRank, false);
			}
			else
			{
				// Without a matching trigger skill the whole skill block is hidden.
				uiUtil.SetActive(trans, "Skill_Set", false);
			}
		}
		else
		{
			uiUtil.SetLabelMsg(trans, "Weapon_Set/Weapon_Label", "SYS_EQUIP_NONEQUIP");
			uiUtil.SetActive(trans, "Weapon_Set/Weapon_IMG", false);
			uiUtil.SetActive(trans, "Skill_Set", false);
		}
	}

	private void DispInMulti(Transform trans, euiDungeonFriend.MemberInfo info)
	{
		// Multi-mode row name userid_index, matching the key SetActiveCursor builds.
		trans.parent.parent.parent.name = info.member.userid + "_" + info.index; 

		// アイコン
		if (info.member.faceImage != null)
		{
			uiUtil.SetSprite(trans, "Chara_Set/Chara_Img", info.member.faceImage, true);
		}

		// キャラ名
		uiUtil.SetLabelText(trans, "Name_Label", info.member.name);

		uiUtil.SetActive(trans, "Friend_Mark", info.type == eUserType.Friend ? true : false);

		// マルチピックでXがないので表示を消す
		uiUtil.SetActive(trans, "Friend_point_Label", false);
		uiUtil.SetActive(trans, "Friend_point_Label2", false);		

		// LV
		uiUtil.SetLabelText(trans, "Level_Label", info.member.mLevel.level.ToString());

		// 職業
		Earth.Class.SetName(trans, "job_Label", info.member.classid);

		// 武器
		long weapon = info.member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);

		// A unique id of 0 or less means no weapon is equipped.
		if(weapon > 0)
		{
			var equipment = dbUser.instance.GetEquipment(info.member.userid, eEQUIPMENT_PART.WEAPON, weapon);
			if (equipment == null)
			{
				uiUtil.SetActive(trans, "Weapon_Set/Weapon_IMG", false);
				uiUtil.SetActive(trans, "Skill_Set", false);
				uiUtil.SetLabelMsg(trans, "Weapon_Set/Weapon_Label", "SYS_EQUIP_NONEQUIP");
				// Returning early is fine because the weapon and skill parts are the last ones
				// filled.
				return;
			}

			string equipId = Item.GetItemId(equipment.mCommon.equipmentId);
			LoadSprite(equipId, 10);
			uiUtil.SetSprite(trans, "Weapon_Set/Weapon_IMG", equipId);

			string weaponName = msgMng.instance.GetMsg(Item.GetNameMsgId(equipment.mCommon.equipmentId));
			// Unlike single mode, the level suffix comes directly from buildup rather than from
			// exp.
			if (equipment.buildup > 0)
			{
				var buildupCntTxt = " +" + equipment.buildup;
				weaponName += buildupCntTxt;
			}
			uiUtil.SetLabelMsg(trans, "Weapon_Set/Weapon_Label", weaponName);

			infoSkillOrb skillOrb = null;
			// Only the first orb is used; its category and id sit at index 0 of the two parallel
			// arrays.
			if (equipment.skillOrbIds.Length > 0)
			{
				skillOrb = dbUser.instance.GetSkillOrb(null, equipment.skillOrbCategorys[0], equipment.skillOrbIds[0]);
			}

			if (skillOrb != null)
			{
				uiUtil.SetLabelMsg(trans, "Skill_Set/Skill_Label", skillOrb.skillId);
				uiUtil.SetSkillIconMini(trans, "Skill_Set/Skill_IMG", equipment.skillOrbCategorys[0], false);
				// Rank comes from the trigger skill if present, otherwise from the passive skill;
				// with neither, the rank icon is left as is.
				if (skillOrb.mTriggerSkill != null)
				{
					uiUtil.SetSkillIconRank(trans, "Skill_Set/Skill_Rank_IMG", skillOrb.mTriggerSkill.skillRank, false);
				}
				else if(skillOrb.mPassiveSkill != null)
				{
					uiUtil.SetSkillIconRank(trans, "Skill_Set/Skill_Rank_IMG", skillOrb.mPassiveSkill.skillRank, false);
				}

			}
			else
			{
				uiUtil.SetActive(trans, "Skill_Set", false);
			}
		}
		else
		{
			uiUtil.SetActive(trans, "Weapon_Set/Weapon_IMG", false);
			uiUtil.SetActive(trans, "Skill_Set", false);
			uiUtil.SetLabelMsg(trans, "Weapon_Set/Weapon_Label", "SYS_EQUIP_NONEQUIP");
		}
	}
	#endregion

	#region Npc生成メソッド
	/// <summary>
	/// Npc生成
	/// </summary>
	public void CreateNpc()
	{
		// Npc専用のデータベースから攻略中ベースと同じエネミー
		const int NPC_TYPE_ENEMY = 3;

		// With no ID list CreateNpc returns early and m_NpcList stays empty, so single mode shows
		// no NPC rows.
		var npcDatas = dbAvatarDefault.instance.GetIDList(NPC_TYPE_ENEMY.ToString());
		if (npcDatas == null) return;

		// レベル依存のboarder
		int supportBorder = dbVariableMast.instance.GetInt("SUPPORT_LEVEL_BORDER", 1);

		// 候補のnpcリストを奪い合い形式で作る
		// すべてのnpcリストのイテレート

		var npcDataList = new List<entityAvatarDefault>();
		// With the user flag set, candidates come from NpcFilter and are shuffled; otherwise
		// SPT_0012 plus job-0 NPCs near the player's level are used.
		if (dbUser.instance.userFlags.Get(0))
		{
			NpcFilter(supportBorder, npcDatas, ref npcDataList);
			uiUtil.Shuffle(npcDataList);
		}
		else
		{
			// 助っ人解禁前はヴィゴシェンのみ
			foreach (var npcData in npcDatas)
			{
				// SPT_0012 is added first and skipped in the level loop below; with no shuffle on
				// this branch it always stays among the six built.
				if (npcData.id == "SPT_0012")
				{
					npcDataList.Add(npcData);
				}
			}

			// Member 0 supplies the player level for the band.
			var player = dbMember.instance.Get(0);					// プレイヤーデータ

			// 助っ人解禁前は特殊Npcとステンジョブのレベル補正値以内のNpc
			foreach (var npcData in npcDatas)
			{
				// ヴィゴの場合
				if (npcData.id == "SPT_0012")
				{
					continue;
				}

				// ステン以外はスキップ
				if (npcData.job != 0)
				{
					continue;
				}

				int npcLevel = npcData.level;

				// 自分のレベルで足切り
				int Min = player.mLevel.level - supportBorder;
				int Max = player.mLevel.level + supportBorder;

				// Band is player level ± supportBorder (default 1 from GetInt); for example, level
				// 20 with border 1 accepts 19 to 21.
				if (Min <= npcLevel && npcLevel <= Max)
				{
					npcDataList.Add(npcData);
				}
			}
		}

		// NPCの絞込結果候補が無ければ全Npcからランダムに使用
		if (npcDataList.Count == 0)
		{
			// シャッフル
			uiUtil.Shuffle(npcDatas);

			// When nothing qualifies, npcDatas itself is shuffled in place and its first six
			// entries are used.
			for (var i = 0; i < MEMBER_VIEW_MAX; i++)
			{
				if (npcDatas.Count <= i)
				{
					break;
				}

				npcDataList.Add(npcDatas[i]);
			}

		}

		// 各Npcの一覧を生成
		for (var i = 0; i < MEMBER_VIEW_MAX; i++)
		{
			// Builds at most MEMBER_VIEW_MAX NPC members, fewer if the list is shorter.
			if (npcDataList.Count <= i)
			{
				break;
			}
			var npcDate = npcDataList[i];

			var userInfo = new commMember();

			// The NPC id doubles as userCode, so rows, cursors and lookups key NPCs by it.
			userInfo.userCode = npcDate.id;
			userInfo.name = npcDate.name;
			userInfo.classId = npcDate.job;
			// exp is set to the level entry's point so DispInSingle, which derives level from exp,
			// can show the NPC's level; if no entry is found exp keeps its default.
			var lvObj = dbLevel.instance.GetEntityFromLevel((eCLASS)npcDate.job, npcDate.level);
			if (lvObj != null)
			{
				userInfo.exp = lvObj.point;
			}

			// 装備作成
			userInfo.equipments = new commEquip[(uint)GAMEDEFINE.COMM_EQUIP_MAX];

			// 装備お成るやつ作る
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX], npcDate.weapon, Equip.SlotToPart(eEQUIPMENT_SLOT.WEAPON), npcDate.id);
			// Each slot's equipment is registered with dbUser under the NPC id; a slot whose
			// registration fails keeps default values.
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_SHIELD_IDX], npcDate.shield, Equip.SlotToPart(eEQUIPMENT_SLOT.SHIELD), npcDate.id);
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_HEAD_IDX], npcDate.head, Equip.SlotToPart(eEQUIPMENT_SLOT.HEAD), npcDate.id);
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_UPPER_IDX], npcDate.upper, Equip.SlotToPart(eEQUIPMENT_SLOT.UPPER), npcDate.id);
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_LOWER_IDX], npcDate.lower, Equip.SlotToPart(eEQUIPMENT_SLOT.LOWER), npcDate.id);
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_ACCESSORY1_IDX], npcDate.accessory1, Equip.SlotToPart(eEQUIPMENT_SLOT.ACCESSORY1), npcDate.id);
			CreateNpcEquip(ref userInfo.equipments[GAMEDEFINE.COMM_EQUIP_ACCESSORY2_IDX], npcDate.accessory2, Equip.SlotToPart(eEQUIPMENT_SLOT.ACCESSORY2), npcDate.id);

			// アバタ登録
			userInfo.dressup = new string[(uint)GAMEDEFINE.COMM_DRESSUP_MAX];
			// Dressup mirrors the raw item ids of the equipment slots, in the same order.
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_WEAPON_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].itemId;
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_SHIELD_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_SHIELD_IDX].itemId;
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_HEAD_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_HEAD_IDX].itemId;
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_UPPER_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_UPPER_IDX].itemId;
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_LOWER_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_LOWER_IDX].itemId;
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_ACCESSORY1_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_ACCESSORY1_IDX].itemId;
			userInfo.dressup[GAMEDEFINE.COMM_DRESSUP_ACCESSORY2_IDX] = userInfo.equipments[GAMEDEFINE.COMM_EQUIP_ACCESSORY2_IDX].itemId;

			// The base model is chosen by sex, 1 versus any other value; the part list uses the
			// GetItemId form of each slot's item.
			userInfo.avatarDesc = new AvatarBase.DESC(
					((npcDate.sex == 1) ? ("plb_0000") : ("plg_0000")),
					npcDate.sex,
					npcDate.skinColorType,
					npcDate.hairColorType,
					npcDate.decalColorType,
					npcDate.hair,
					npcDate.face,
					new string[] {
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_WEAPON_IDX].itemId),
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_SHIELD_IDX].itemId),
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_HEAD_IDX].itemId),
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_UPPER_IDX].itemId),
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_LOWER_IDX].itemId),
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_ACCESSORY1_IDX].itemId),
							Item.GetItemId(userInfo.equipments[GAMEDEFINE.COMM_EQUIP_ACCESSORY2_IDX].itemId)
			},
			false 
			);
			m_NpcList.Add(userInfo);
		}
	}

	/// <summary>
	/// 絞込み
	/// </summary>
	/// <param name="boader"></param>
	/// <param name="tmpNpc"></param>
	/// <param name="listNpc"></param>
	private void NpcFilter(int boader, List<entityAvatarDefault> tmpNpc, ref List<entityAvatarDefault> listNpc)
	{
		// Class change counts as unlocked when the user holds at least one of the item named by
		// CLASS_CHANGE_MENU.
		bool isOpenUnlock = dbUser.instance.CountItem(dbVariableMast.instance.GetString("CLASS_CHANGE_MENU")) > 0;
		// Class indexes 0 to 8 are scanned, with STN skipped.
		int countClass = 9;

		var user = dbMember.instance.Get(0);

		// Stays 0 if member 0 is missing, giving a band of -boader..boader.
		int maxLevel = 0;
		if (user != null)
		{
			if (isOpenUnlock)
			{
				// Takes the highest level among the non-STN classes; for example, class levels 5
				// and 12 give 12.
				for (var idx = 0; idx < countClass; idx++)
				{
					if (idx == (int)eCLASS.STN)
					{
						continue;
					}
					var classInfo = dbLevel.instance.GetLevel((eCLASS)idx, user.classpoint[idx]);
					if (classInfo != null && maxLevel < classInfo.level)
					{
						maxLevel = classInfo.level;
					}
				}
			}
			else
			{
				var classInfo = dbLevel.instance.GetLevel(eCLASS.STN, user.classpoint[(int)eCLASS.STN]);
				if (classInfo != null)
				{
					maxLevel = classInfo.level;
				}
			}
		}

		//使用するnpc選別
		foreach (var npcData in tmpNpc)
		{
			//転職解禁状態ではステン以外のnpcを助っ人表示する
			//ステン以外NPCはjob=0以外です
			if (isOpenUnlock)
			{
				// After unlock only non-STN NPCs (job != 0) qualify; before it only job-0 NPCs do.
				if (npcData.job == 0) continue;
			}
			else
			{
				if (npcData.job != 0) continue;
			}

			int npcLevel = npcData.level;

			//自分のレベルで足切り
			int Min = maxLevel - boader;
			int Max = maxLevel + boader;

			// Example: maxLevel 12 with boader 1 keeps NPCs of level 11 to 13.
			if (Min <= npcLevel && Max >= npcLevel)
			{
				listNpc.Add(npcData);

			}
		}
	}

	/// <summary>
	/// Npc装備作成
	/// </summary>
	/// <param name="comm"></param>
	/// <param name="ins"></param>
	/// <param name="part"></param>
	/// <param name="userCode"></param>
	private void CreateNpcEquip(ref commEquip comm, EquipmentInstance ins, eEQUIPMENT_PART part, string userCode)
	{
		bool isWeapon = (part == eEQUIPMENT_PART.WEAPON);

		// Weapons and protectors are added through different dbUser calls; the added entry's
		// uniqueId becomes the slot id.
		var eqp = (isWeapon ? dbUser.instance.AddEquipmentWeapon(userCode, ins.id) :
						 dbUser.instance.AddEquipmentProtector(userCode, ins.id, part));

		if (eqp == null)
		{
			// On failure comm keeps its defaults; an id of 0 makes DispInSingle hide the weapon
			// icon and skill.
			return;
		}

		// 装備情報登録
		comm.id = eqp.uniqueId;
		comm.itemId = ins.id;

		var equipment = dbEquipment.instance.Get(Item.GetItemId(ins.id));
		if (equipment != null)
		{
			var entityExp = dbExp.instance.Get(equipment.expType);
			if (entityExp != null)
			{
				// Equipment exp is computed back from the instance level through the equipment's
				// exp table.
				comm.exp = entityExp.GetExp(ins.level);
			}
		}

		// Fresh lists are created even when the instance has no skills.
		comm.skillOrbId = new List<long>();
		comm.skillOrbItemId = new List<string>();
		comm.skillOrbExp = new List<int>();

		// スキルオーブ情報登録
		if (ins.skills != null)
		{
			for (var idx = 0; idx < ins.skills.Length; idx++)
			{
				if (ins.skills[idx] == null)
				{
					continue;
				}
				// Each non-null orb gets a 0 placeholder id and its item id; exp is added only
				// when the skill and its exp table are both found.
				comm.skillOrbId.Add(0);
				comm.skillOrbItemId.Add(((BuildupItemInstance)ins.skills[idx]).id);

				// Weapon orbs are looked up as trigger skills and other parts as passive skills.
				if (isWeapon)
				{
					var skillOrb = dbTriggerSkill.instance.Get(((BuildupItemInstance)ins.skills[idx]).id);
					if (skillOrb != null)
					{
						var entityExp = dbExp.instance.Get(skillOrb.expType);
						if (entityExp != null)
						{
							comm.skillOrbExp.Add(entityExp.GetExp(((BuildupItemInstance)ins.skills[idx]).level));
						}
					}
				}
				else
				{
					var skillOrb = dbPassiveSkill.instance.Get(((BuildupItemInstance)ins.skills[idx]).id);
					if (skillOrb != null)
					{
						var entityExp = dbExp.instance.Get(skillOrb.expType);
						if (entityExp != null)
						{
							comm.skillOrbExp.Add(entityExp.GetExp(((BuildupItemInstance)ins.skills[idx]).level));
						}
					}
				}

			}
		}
	}
	#endregion

	#region 生成メソッド
	/// <summary>
	/// リスト生成
	/// </summary>
	public void CreateList()
	{
		nguiListInfo info = new nguiListInfo();
		// One vertical column, clipped and scrollable, added from the bottom right and sorted by
		// index; loadPriority 10 matches the avatar and sprite priorities used elsewhere.
		info.clipRange = new Vector4(0.0f, -75.0f, 540.0f, 430.0f);
		info.softness = new Vector2(0.0f, 16.0f);
		info.movement = eNguiListMovement.Vertical;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.addPos = eNguiListAddPos.BottomRight;
		info.sortByIndex = true;

		info.xNum = 1;
		info.fitItem = false;
		info.scrollBar = true;
		info.loadPriority = 10;

		m_listPanel = Earth.ListUI.Create<euiListPanel>("DungionFriendList", this.transform, info);
		// Init places the panel one depth above this value, so rows sit above the list collider.
		m_listPanel.colliderDepth = 0;
	}
	#endregion
}
