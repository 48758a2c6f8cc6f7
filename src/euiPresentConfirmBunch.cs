/*
 * Shows a confirmation popup that summarises presents just received in bulk, as one line per
 * reward kind with a total amount. Callers set SuccessList and PresentList before the scene shows.
 * SceneMain loads and builds the popup and a title bar, then sets isInit. SetVisible starts
 * DispWait, which waits for isInit, sums the received mails by kind into m_DispList and fills the
 * labels in that order. Hiding stops a pending DispWait and closes both parts, and the back button
 * ends the scene.
 */
using System.Collections.Generic;

/// <summary>
/// プレゼント受取確認一括版
/// </summary>
public class euiPresentConfirmBunch : euiScene
{
	//###################################################################################
	//	Private Variable.
	//###################################################################################
	
#region Variable
	// Confirm Ui.
	private nguiObject m_ConfirmUi;
	/// <summary>
	/// Cached transform of the instantiated popup, set in Init; DispWait, DispOffWait and
	/// UpdateGetPresentLabel all work through it.
	/// </summary>
	private UnityEngine.Transform transConfirm;
	// Title Ui.
	private nguiObject m_TitleUi;
	private UnityEngine.Transform transTitle;
	// 受取メール一覧
	private List<long> m_SuccessList;
	/// <summary>
	/// Mail info by mail id; PickupViewData reads amounts and item ids here for each id in
	/// m_SuccessList. Both property setters store a copy of the collection they are given.
	/// </summary>
	private Dictionary<long, commPresentInfo> m_PresentList;
	// 表示待ちコルーチン.
	private System.Collections.IEnumerator m_DispWaitCor;
	// 表示リスト
	private Dictionary<eType, int> m_DispList = new Dictionary<eType, int>();
#endregion


	//###################################################################################
	//	Public Property.
	//###################################################################################
	
#region Property
	/// <summary>成功リスト</summary>
	public List<long> SuccessList { private get { return m_SuccessList; } set { m_SuccessList = new List<long>(value); } }
	/// <summary>対象プレゼントメール</summary>
	public Dictionary<long, commPresentInfo> PresentList { private get { return m_PresentList; } set { m_PresentList = new Dictionary<long, commPresentInfo>(value); } }
#endregion

	//###################################################################################
	//	Private Functions.
	//###################################################################################

#region euiScene functions
	// 終了処理.
	protected override void FinalizeScene()
	{
		// 破棄.
		Unload();
	}

	// Main.
	protected override System.Collections.IEnumerator SceneMain()
	{
		// 画面サイズを調整.
		m_transform.localScale = new UnityEngine.Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		// イニシャライズ終了をリセット.
		isInit = false;

		// ロード処理.
		Load();
		
		// ロード待ち.
		if (m_ConfirmUi.isLoaded == false)
		{
			// Both loads are waited on before either error is checked, so a failure in one still
			// waits for the other.
			yield return WaitLoadObject(m_ConfirmUi);
		}
		if (m_TitleUi.isLoaded == false)
		{
			yield return WaitLoadObject(m_TitleUi);
		}
		// エラー確認.
		if (m_ConfirmUi.isError)
		{
			// Ending here skips Init, so isInit stays false and the transforms stay null.
			EndScene();
			yield break;
		}
		if (m_TitleUi.isError)
		{
			EndScene();
			yield break;
		}

		// 初回初期化.
		Init();
		// InitTitle places the title under the popup's "Offset" child, so Init must already have
		// instantiated m_ConfirmUi.
		InitTitle();

		// イニシャライズフラグ.
		isInit = true;
	}

	/// <summary>表示状況の反映</summary>
	protected override void SetVisible(bool visible)
	{
		// Repeated calls with the same state do nothing, so a second show cannot restart the fade
		// or the animations.
		if (m_visible == visible)
		{
			return;
		}
		// 表示状況変更.
		m_visible = visible;

		// Showing restores the load priority of both parts before the display coroutine runs.
		if (visible)
		{
			// 優先度を復帰.
			this.ChangeLoadPriority(m_ConfirmUi);
			this.ChangeLoadPriority(m_TitleUi);

			// The handle is kept so a show during a pending DispWait starts no second copy and a
			// hide can stop it.
			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// Hiding stops a DispWait that has not yet finished, so labels are not filled after
			// the popup has closed.
			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			// Closes and deactivates both parts and fades back in.
			DispOffWait();
		}
	}
	
	//---------------------------------------------------------------------------
	//! 表示待ち
	//---------------------------------------------------------------------------
	System.Collections.IEnumerator DispWait()
	{
		// フェードアウト.
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);

		// イニシャライズ完了待ち.
		while (isInit == false)
		{
			// Polls once a frame until SceneMain has finished building the popup and title.
			yield return null;
		}

		// Must run before the labels are filled; the labels are built only from m_DispList. The
		// list is emptied first so each showing starts from fresh totals.
		m_DispList.Clear();
		// PickupViewData reads SuccessList and PresentList, so both must be set before the scene
		// is shown.
		PickupViewData();

		// プレゼント受取メッセージ作成.
		UpdateGetPresentLabel();

		// 表示.
		uiUtil.SetActive(transConfirm, true);
		// Title and popup are activated and opened together so they appear as one window.
		uiUtil.SetActive(transTitle, true);
		uiUtil.PlayAnim(transConfirm, "open");
		uiUtil.PlayAnim(transTitle, "open");
		// 表示終了通知.
		m_DispWaitCor = null;
	}
	//---------------------------------------------------------------------------
	//! 非表示待ち
	//---------------------------------------------------------------------------
	void DispOffWait()
	{
		// 各アニメ再生.
		if (transConfirm != null)
		{
			// Each transform is checked because hiding can happen before Init and InitTitle have
			// set them.
			uiUtil.PlayAnim(transConfirm, "close");
		}
		if (transTitle != null)
		{
			uiUtil.PlayAnim(transTitle, "close");
		}

		// 非表示.
		if (transConfirm != null)
		{
			uiUtil.SetActive(transConfirm, false);
		}
		if (transTitle != null)
		{
			uiUtil.SetActive(transTitle, false);
		}

		// フェードイン.
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}
	
	//---------------------------------------------------------------------------
	//! 表示状態確認
	//! @retval	true	表示中
	//! @retval	false	非表示中
	//---------------------------------------------------------------------------
	public override bool IsActive()
	{
		// Visibility is judged by the popup object alone; the title is not checked.
		return uiUtil.IsActive(m_ConfirmUi);
	}
#endregion

	//---------------------------------------------------------------------------
	//! ロード
	//---------------------------------------------------------------------------
	private void Load()
	{
		if (m_ConfirmUi == null)
		{
			// Each part is requested only once; later calls reuse the existing object.
			m_ConfirmUi = LoadObject("Mail_Popup_UI2");
		}
		if (m_TitleUi == null)
		{
			m_TitleUi = LoadObject("Notice_Title_UI");
		}
	}
	//---------------------------------------------------------------------------
	//! 破棄
	//---------------------------------------------------------------------------
	private void Unload()
	{
		// Destroys both parts and drops all three collections; m_DispList becomes null here.
		DestroyObject(ref m_ConfirmUi);
		DestroyObject(ref m_TitleUi);
		if (m_SuccessList != null)
		{
			m_SuccessList.Clear();
			m_SuccessList = null;
		}
		if (m_PresentList != null)
		{
			m_PresentList.Clear();
			m_PresentList = null;
		}
		if (m_DispList != null)
		{
			m_DispList.Clear();
			m_DispList = null;
		}
	}

	//---------------------------------------------------------------------------
	//! 初回初期化
	//---------------------------------------------------------------------------
	private void Init()
	{
		// The popup becomes a child of this scene's object and starts hidden at the origin.
		m_ConfirmUi.Instantiate(gameObject);
		UnityEngine.Transform trans = transConfirm = m_ConfirmUi.transform;
		uiUtil.SetActive(trans, false);
		trans.localPosition = new UnityEngine.Vector3(0, 0);
		
		// [もどる]ボタン処理登録.
		euiButton.AddTouchEventOnce(trans, "Offset/Popup_002/Btn_Back", OnTouchBack);
		// Registers the same Btn_Back path as the back button, so it also ends the scene through
		// OnTouchBack.
		euiButton.SetBackButton(trans, "Offset/Popup_002/Btn_Back");
		
		// 選択肢と、プレゼント受け取りの切り替え
		uiUtil.SetActive(trans, "Offset/Popup_001", false);
		// Of the three popup variants only Popup_002, the present summary, is turned on.
		uiUtil.SetActive(trans, "Offset/Popup_002", true);
		uiUtil.SetActive(trans, "Offset/Popup_004", false);
		
		// アニメ初期化.
		uiUtil.InitAnim(trans, new string[]{ "idle_out", "open", "close" });

		// プレゼント受け取りラベル非表示
		for(int nIndex = 1; nIndex <= (int)eType.Max; ++nIndex)
		{
			// Hides Label01 up to Label12, as (int)eType.Max is 12; UpdateGetPresentLabel turns
			// back on only the ones it fills.
			uiUtil.SetActive(trans, "Offset/Popup_002/Item_Info/Label" + nIndex.ToString("00"), false);
		}

		// 共通文言表示
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", SuccessList.Count);	// プレゼントメール受領件数.
		
		// The "num" value inserted just above, the number of received mails, is substituted into
		// the label messages set here.
		uiUtil.SetLabelMsg(trans, "Offset/Popup_002/Item_Info/Txt01_Label", "SYS_PRESENT_BUNCH_LABEL_1");
		uiUtil.SetLabelMsg(trans, "Offset/Popup_002/Item_Info/Txt02_Label", "SYS_PRESENT_BUNCH_LABEL_2");	
		uiUtil.SetLabelMsg(trans, "Offset/Popup_002/Btn_Back/Label", "SYS_BACK");
	}

	private void InitTitle()
	{
		// Titleを追加.
		m_TitleUi.Instantiate(m_ConfirmUi.transform.FindChild("Offset").gameObject);
		// The title is parented under the popup's Offset, so it moves with the popup; it sits 310
		// units above that point.
		UnityEngine.Transform trans = transTitle = m_TitleUi.transform;
		uiUtil.SetActive(trans, false);
		trans.localPosition = new UnityEngine.Vector3(0, 310);
		// アニメ初期化.
		uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close" });

		// DepthをセットしたPopup_002より前面に来るように.
		UnityEngine.Transform trans_popup = m_ConfirmUi.transform.FindChild("Offset/Popup_002/Window_1");
		// The title image's depth is raised to one above Window_1's depth, so it draws in front of
		// the popup window.
		if (trans_popup != null)
		{
			UIWidget widget = trans_popup.GetComponent<UIWidget>();
			if (widget != null)
			{
				// タイトルのデプスをここでセットしなおす.
				uiUtil.SetDepthMin(trans, "Offset/Img_Title", widget.depth + 1);
			}
		}

		// 共通文言表示
		uiUtil.SetLabelMsg(trans, "Offset/Img_Title/Label", "SYS_CONFIRM");
	}

	//---------------------------------------------------------------------------
	//! プレゼント受け取り表記
	//---------------------------------------------------------------------------
	void UpdateGetPresentLabel()
	{
		// Count is raised before the lookup, so the first kind goes to Label01; a missing label is
		// skipped but its number is still used.
		int count = 0;
		// アイテム種別分ループ.
		foreach(KeyValuePair<eType, int> pair in m_DispList)
		{
			count++;
			// Example: m_DispList holding Gold 350 and Weapon 2 fills Label01 with the gold
			// message showing 350 and Label02 with the weapon message showing 2.
			EarthUILabel buf_label = uiUtil.FindComponent<EarthUILabel>(transConfirm, "Offset/Popup_002/Item_Info/Label" + count.ToString("00"));
			if (buf_label == null)
			{
				continue;
			}
			uiUtil.SetActive(buf_label.gameObject, true);
			
			// ラベル置き換えの変数
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", pair.Value);

			// どの文言を持ってくるか決める
			switch(pair.Key)
			{
			// Each kind has its own message key; "num" set just above supplies the amount shown in
			// it.
			case eType.Weapon:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_WEAPON");
				break;
			case eType.Protector:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_PROTECTOR");
				break;
			case eType.Skill:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_SKILL");
				break;
			case eType.Gold:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_GOLD");
				break;
			case eType.Gem:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_GEM");
				break;
			case eType.SmallMedal:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_MEDAL");
				break;
			case eType.FriendPoint:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_FRIEND_POINT");
				break;
			case eType.Material:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_MATERIAL");
				break;
			case eType.Tool:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_TOOL");
				break;
			case eType.Food:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_FOOD");
				break;
			case eType.Important:
				uiUtil.SetLabelMsg(buf_label, "SYS_PRESENT_GET_IMPORTANT");
				break;
			}
		}
	}

	//---------------------------------------------------------------------------
	//! [もどる]タッチ.
	//---------------------------------------------------------------------------
	void OnTouchBack(UnityEngine.GameObject obj)
	{
		// シーン終了.
		EndScene();
	}

	//---------------------------------------------------------------------------
	//! 表示用データの作成
	//---------------------------------------------------------------------------
	void PickupViewData()
	{
		// Every received id is visited, including repeats, so an id listed twice is counted twice.
		foreach(long id in SuccessList)
		{
			commPresentInfo data;
			// プレゼント受取メールが存在している.
			if (PresentList.TryGetValue(id, out data))
			{
				// アイテムがないなら対象外
				if (string.IsNullOrEmpty(data.itemId))
				{
					// Mails with no item are left out of the summary.
					continue;
				}

				// 表示する種別名
				eType eViewName = eType.Max;
				// The item id is taken from the mail's itemId string and looked up in the item
				// table.
				entityItem item = SingletonMonoBehaviour<dbItem>.instance.Get(Earth.Item.GetItemId(data.itemId));
				// eViewName starts as Max, and each case below sets the kind for one item
				// category.
				switch((eITEMCATEGORY)item.category)
				{
				case eITEMCATEGORY.Present:	// プレゼント
					// Inside the Present category, four particular item ids are sorted as Gold,
					// Gem, SmallMedal and FriendPoint.
					if (item.id == "ITMG0001")
					{
						eViewName = eType.Gold;
					}
					else if (item.id == "ITMG0002")
					{
						eViewName = eType.Gem;
					}
					else if (item.id == "ITMG0003")
					{
						eViewName = eType.SmallMedal;
					}
					else if (item.id == "ITMG0007")
					{
						eViewName = eType.FriendPoint;
					}
					break;
				case eITEMCATEGORY.Equipment:	// 装備
					// For equipment, the equipment table decides the kind: weapon-slot items count
					// as Weapon, all other parts as Protector.
					entityEquipment equipData = SingletonMonoBehaviour<dbEquipment>.instance.Get(Earth.Item.GetItemId(data.itemId));
					if (equipData.position == eEQUIPMENT_PART.Weapon)
					{
						eViewName = eType.Weapon;
					}
					else
					{
						eViewName = eType.Protector;
					}
					break;
				case eITEMCATEGORY.Skill:		// スキル経験値
					eViewName = eType.Skill;
					break;
				case eITEMCATEGORY.Material:	// 素材
					eViewName = eType.Material;
					break;
				case eITEMCATEGORY.Tool:		// 道具
					eViewName = eType.Tool;
					break;
				case eITEMCATEGORY.Food:		// 食材
					eViewName = eType.Food;
					break;
				case eITEMCATEGORY.Important:	// 大切な物
					eViewName = eType.Important;
					break;
				}

				// ここまできたらビューに入れる
				if (m_DispList.ContainsKey(eViewName))
				{
					// 足し算
					m_DispList[eViewName] += data.cnt;
				}
				else
				{
					// Amounts of the same kind are summed: two gold mails with cnt 100 and 250
					// give Gold 350.
					m_DispList.Add(eViewName, data.cnt);
				}
			}
		}
	}

	//###################################################################################
	//	Public Functions.
	//###################################################################################

	//###################################################################################
	//	Private Variable(Static).
	//###################################################################################

	//###################################################################################
	//	Private Functions(Static).
	//###################################################################################
	
	/// <summary>表記文言種別</summary>
	enum eType
	{
		/// <summary>
		/// The numeric order of these values also sets the label count in Init, because Max counts
		/// the kinds before it.
		/// </summary>
		Weapon,			// 武器
		Protector,		// 防具
		Skill,			// スキル経験値
		Gold,			// Gold
		Gem,			// Gem
		SmallMedal,		// 小さなメダル
		FriendPoint,	// 友情ポイント
		Material,		// 素材
		Tool,			// 道具
		Food,			// 食材
		Important,		// 大切な物
		Stamp,			// つなぎのスタンプ.
		Max
	}
}
