/*
 * Lists already received presents, one row per history entry followed by a warning text, in a
 * scrolling list. SceneMain loads the row, item, skill and text templates, builds the list and an
 * icon helper, then sets isInit. On show, DispWait requests the history from the scene manager
 * starting at Offset; when that succeeds, the list is rebuilt by AddPresentPanel. Rows are filled
 * as they scroll into view by OnDispInPanel and cleared by OnDispOutPanel, with m_inDispDic
 * tracking the icon of each visible row. A row's button opens euiPresentConfirm for that mail, and
 * RefreshList clears the cached history and rebuilds the same way.
 */
using System.Collections.Generic;

/// <summary>
/// 受取済みプレゼント一覧.
/// </summary>
public class euiPresentHistoryList : euiScene
{
	//###################################################################################
	//	Private Variable.
	//###################################################################################
	
#region Variable
	// Panel Ui.
	private nguiObject m_PanelUi;
	// Item Ui.
	private nguiObject m_ItemUi;
	// Skill Ui.
	private nguiObject m_SkillUi;
	// Text Ui.
	private nguiObject m_TextUi;
	// リストパネル.
	private euiListPanel m_listPanel;
	// システムアイコン.
	private euiIconItem m_IconSys;
	// 表示待ちコルーチン.
	private System.Collections.IEnumerator m_DispWaitCor;
	// 表示中Dic.
	private Dictionary<int, euiIconItem> m_inDispDic = new Dictionary<int, euiIconItem>();
#endregion


	//###################################################################################
	//	Public Property.
	//###################################################################################
	
#region Property
	/// <summary>開始位置</summary>
	public int Offset { get; set; }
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
		if (m_PanelUi.isLoaded == false)
		{
			// All four loads finish before any error flag is checked.
			yield return WaitLoadObject(m_PanelUi);
		}
		if (m_ItemUi.isLoaded == false)
		{
			yield return WaitLoadObject(m_ItemUi);
		}
		if (m_SkillUi.isLoaded == false)
		{
			yield return WaitLoadObject(m_SkillUi);
		}
		if (m_TextUi.isLoaded == false)
		{
			yield return WaitLoadObject(m_TextUi);
		}
		// エラー確認.
		if (m_PanelUi.isError)
		{
			// Any load error ends the scene before Init, leaving no list for the request callback
			// to fill.
			EndScene();
			yield break;
		}
		if (m_ItemUi.isError)
		{
			EndScene();
			yield break;
		}
		if (m_SkillUi.isError)
		{
			EndScene();
			yield break;
		}
		if (m_TextUi.isError)
		{
			EndScene();
			yield break;
		}

		// 初回初期化.
		Init();
		// Init must come first: it creates the list whose collider depth the row template's depth
		// is based on.
		InitText();

		// イニシャライズフラグ.
		isInit = true;
	}

	/// <summary>表示状況の反映</summary>
	protected override void SetVisible(bool visible)
	{
		if (visible)
		{
			// 優先度を復帰.
			this.ChangeLoadPriority(m_PanelUi);
			this.ChangeLoadPriority(m_ItemUi);
			this.ChangeLoadPriority(m_SkillUi);
			// The icon helper gets its own load priority, 10, since it is not loaded through
			// LoadObject.
			m_IconSys.ChangeLoadPriority(10);

			// The stored handle keeps repeated shows from issuing a second history request before
			// the first DispWait finishes.
			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			if (m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			if(m_listPanel != null)
			{
				// Hiding only turns the list off; its rows remain until the next rebuild.
				m_listPanel.DispOff();
			}
		}
	}
	
	//---------------------------------------------------------------------------
	//! 表示待ち
	//---------------------------------------------------------------------------
	System.Collections.IEnumerator DispWait()
	{
		// イニシャライズ完了待ち.
		while (isInit == false)
		{
			// Polls once a frame until SceneMain finishes.
			yield return null;
		}

		// 受取済みプレゼント一覧情報取得
		SingletonMonoBehaviour<euiSceneMng>.instance.RequestPresentHistoryList((bool ret) =>
		{
			// リストパネル 成功
			if (ret == true && m_listPanel != null)
			{
				// Entries are removed before AddPresentPanel so showing again does not duplicate
				// rows; the null check covers a list that Unload has already cleared.
				m_listPanel.RemoveAll();
				// リスト上でループする中身
				AddPresentPanel();
				// ボタンアニメ
				euiPresent present = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPresent>();
				if (present)
				{
					// The parent present scene, if open, gets the new entry count for its page
					// buttons.
					present.SetActivePageBtn(m_listPanel.Count);
				}
				m_listPanel.Disp(false);
				m_listPanel.Reposition();
			}
		}, Offset);

		// 表示終了通知.
		m_DispWaitCor = null;
	}
	
	//---------------------------------------------------------------------------
	//! 表示状態確認
	//! @retval	true	表示中
	//! @retval	false	非表示中
	//---------------------------------------------------------------------------
	public override bool IsActive()
	{
		if (m_listPanel == null)
		{
			return false;
		}
		if (m_listPanel.gameObject == null)
		{
			return false;
		}
		// Reports the list's own active flag, and false when no list exists.
		return m_listPanel.gameObject.activeSelf;
	}
#endregion

	//---------------------------------------------------------------------------
	//! ロード
	//---------------------------------------------------------------------------
	private void Load()
	{
		if(m_PanelUi == null)
		{
			m_PanelUi = LoadObject("Mail_Item_List_Ui");
		}
		if(m_ItemUi == null)
		{
			m_ItemUi = LoadObject("Item_Panel2");
		}
		if( m_SkillUi == null)
		{
			m_SkillUi = LoadObject("Alchemy_Skillup_Panel");
		}
		if(m_IconSys == null)
		{
			// The icon helper is added as a layout and kept so SetVisible and Init can use it.
			m_IconSys = AddLayout<euiIconItem>(null);
		}
		if(m_TextUi == null)
		{
			m_TextUi = LoadObject("Mail_Txt_Ui");
		}
	}
	//---------------------------------------------------------------------------
	//! 破棄
	//---------------------------------------------------------------------------
	private void Unload()
	{
		DestroyObject(ref m_PanelUi);
		DestroyObject(ref m_ItemUi);
		DestroyObject(ref m_SkillUi);
		DestroyObject(ref m_TextUi);
		if(m_IconSys != null)
		{
			m_IconSys.Unload();
			m_IconSys = null;
		}
		if(m_listPanel != null)
		{
			// Icon helper and list are unloaded and cleared so a later Unload call does nothing
			// more.
			m_listPanel.Unload();
			m_listPanel = null;
		}
	}

	//---------------------------------------------------------------------------
	//! 初回初期化
	//---------------------------------------------------------------------------
	private void Init()
	{
		// リストを作成.
		CreateList();

		// The three templates are instantiated under this scene; the row template is then hidden
		// and used as the list's row source.
		m_PanelUi.Instantiate(gameObject);
		m_ItemUi.Instantiate(gameObject);
		m_SkillUi.Instantiate(gameObject);
		UnityEngine.Transform trans = m_PanelUi.transform;
		uiUtil.SetActive(trans, false);
		if(m_listPanel != null)
		{
			// The row template's minimum depth becomes colliderDepth + 1, which is 1 since
			// CreateList sets the depth to 0.
			uiUtil.SetDepthMin(trans, m_listPanel.colliderDepth + 1);
		}

		// system初期化.
		uiUtil.SetParent(m_IconSys.trans, trans);
		m_IconSys.DispOff();
		m_IconSys.useNewList = true;
		m_IconSys.useSkillPanel = true;
		// The item and skill panel templates are passed to the icon helper for drawing item and
		// skill icons.
		m_IconSys.NewListSystemInit(m_ItemUi.gameObject, m_SkillUi.gameObject, null, null, null, null, null);
		m_IconSys.trans.localPosition = new UnityEngine.Vector3(-180, 0);
	}
	
	//---------------------------------------------------------------------------
	//! テキスト初回初期化
	//---------------------------------------------------------------------------
	private void InitText()
	{
		m_TextUi.Instantiate(gameObject);
		UnityEngine.Transform trans = m_TextUi.transform;
		uiUtil.SetActive(trans, false);
		trans.localPosition = new UnityEngine.Vector3(0, 0);
		// The text entry always shows the same history warning message.
		uiUtil.SetLabelMsg(trans, "Offset/Txt_label", "SYS_PRESENT_HISTORY_WARNING");
	}
	//---------------------------------------------------------------------------
	//! リスト作成.
	//---------------------------------------------------------------------------
	private void CreateList()
	{
		nguiListInfo info = new nguiListInfo();
		// The clip window is 510 by 650 centred 45 units up, with 20 units of vertical edge
		// softness.
		info.clipRange = new UnityEngine.Vector4(0, 45, 510, 650);
		info.softness = new UnityEngine.Vector2(0, 20);
		info.movement = eNguiListMovement.Vertical;
		info.padding = UnityEngine.Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.addPos = eNguiListAddPos.BottomRight;
		info.sortByIndex = true;
		info.xNum = 1;
		info.fitItem = false;
		info.scrollBar = true;

		// 初期リストを作成.
		m_listPanel = Earth.ListUI.Create<euiListPanel>("PresentHistoryList", transform, info, renderQueue);

		// 当たり判定無しにしておく.
		m_listPanel.colliderDepth = 0;
	}
	
	//---------------------------------------------------------------------------
	//! プレゼント一覧追加.
	//---------------------------------------------------------------------------
	private void AddPresentPanel()
	{
		// The row type is registered only when history has entries; with none, the list holds just
		// the warning text.
		if(SingletonMonoBehaviour<euiSceneMng>.instance.HistoryList != null && SingletonMonoBehaviour<euiSceneMng>.instance.HistoryList.Count > 0 )
		{
			int key_panel = m_listPanel.Register(m_PanelUi.gameObject,
									new UnityEngine.Bounds(new UnityEngine.Vector3(0, 0), new UnityEngine.Vector3(530, 160)),
									OnDispInPanel,
									OnDispOutPanel);
			// One entry per history mail, so three mails add three rows filled by OnDispInPanel.
			m_listPanel.Add(key_panel, SingletonMonoBehaviour<euiSceneMng>.instance.HistoryList.Count, 0);
		}

		{
			int key_text = m_listPanel.Register(m_TextUi.gameObject,
									new UnityEngine.Bounds(new UnityEngine.Vector3(0, -50), new UnityEngine.Vector3(450, 240)),
									OnDispInText,
									OnDispOutText);
			// The warning text is always added once, after the rows.
			m_listPanel.Add(key_text, 1, 0);
		}
	}
	//---------------------------------------------------------------------------
	//! リストイン（プレゼントPanel）
	//---------------------------------------------------------------------------
	private void OnDispInPanel(UnityEngine.Transform trans, int index)
	{
		if (trans == null)
		{
			// A null row is ignored.
			return;
		}
		if (SingletonMonoBehaviour<euiSceneMng>.instance.HistoryList != null)
		{
			// 添え字がIDになってるので、INDEXに変換
			List<commPresentInfo> list = new List<commPresentInfo>(SingletonMonoBehaviour<euiSceneMng>.instance.HistoryList.Values);
			if (list.Count == 0)
			{
				// An empty history leaves the row unchanged and hidden.
				return;
			}

			// 取得中のプレゼントメール情報.
			commPresentInfo data = list[index - 1];

			// panel名(IDを格納しておく)
			trans.gameObject.name = data.id.ToString();

			// 受け取り日時メッセージ.
			System.DateTime unixtime = EarthUtil.FromUnixTime(data.modDt);
			// The date is split into y, m, d, h and i substitutions, zero-padded, so month 3
			// becomes "03", for the receipt time message.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("y", unixtime.Year.ToString("0000"), eMsgKind.UI);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", unixtime.Month.ToString("00"), eMsgKind.UI);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("d", unixtime.Day.ToString("00"), eMsgKind.UI);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h", unixtime.Hour.ToString("00"), eMsgKind.UI);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("i", unixtime.Minute.ToString("00"), eMsgKind.UI);

			uiUtil.SetLabelMsg(trans, "Offset/List_Set/Label03", "SYS_PRESENT_GET_TIME");

			// The row's Transform is reused; adding the touch handler again replaces the earlier
			// one, so a tap still calls OnTouchHistory once.
			euiButton.AddTouchEvent(trans, "Offset/List_Button", OnTouchHistory);
			uiUtil.SetLabelMsg(trans, "Offset/List_Button/Btn Label", "SYS_CONFIRM");
			// システム表示初期化
			euiIconItem isys = EarthUIUtil.FindComponent<euiIconItem>(trans, "euiIconItem");
			if (isys != null)
			{
				// アイコン
				isys.useSkillPanel = true;
				isys.useNewList = true;
				isys.dispSetting.dispNew = false;
				isys.dispSetting.dispCount = false;
				isys.dispSetting.dispName = false;
				isys.dispSetting.dispRare = false;
				isys.dispSetting.touchEnable = false;

				// The row's icon is recorded by index so OnDispOutPanel can release its sprites
				// later.
				if (!m_inDispDic.ContainsKey(index))
				{
					m_inDispDic.Add(index, isys);
				}
			}

			// アイテム情報があるかどうか.
			if (string.IsNullOrEmpty(data.itemId))
			{
				// (アイテム情報なし)
				uiUtil.SetActive(trans, "Offset/List_Set/Rabbit_Img", true);
				// タイトル = プレゼントメールのタイトル
				uiUtil.SetLabelText(trans, "Offset/List_Set/Label01", data.title);
				// 現在の状態
				string buf_text = data.body.Split(new string[] { "\n" }, System.StringSplitOptions.None)[0];
				if (buf_text.Length > 15)	// 全角15文字以上の場合丸める
				{
					// A first line longer than 15 characters is cut to 15 plus an ellipsis: 20
					// characters become the first 15 and "…".
					buf_text = buf_text.Substring(0, 15) + "…";
				}
				uiUtil.SetLabelText(trans, "Offset/List_Set/Label02", buf_text);

				// システム表示初期化
				if (isys != null)
				{
					// Rows without an item hide the icon, since a reused row may still show an
					// earlier item.
					isys.UpdateIconPanel(false);
					isys.DispOff();
				}
			}
			else
			{
				// (アイテム情報有り)
				uiUtil.SetActive(trans, "Offset/List_Set/Rabbit_Img", false);

				// 名前【アイテム名】×個数
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", Earth.Item.GetItemId(data.itemId), eMsgKind.UI);
				// The item name and count go into the SYS_GET_ITEM message, and the mail title
				// moves to the second label.
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", data.cnt.ToString(), eMsgKind.UI);
				uiUtil.SetLabelMsg(trans, "Offset/List_Set/Label01", "SYS_GET_ITEM");

				// タイトルには元のメール
				uiUtil.SetLabelText(trans, "Offset/List_Set/Label02", data.title);

				// システム表示更新
				if (isys != null)
				{
					isys.UpdateIconPanel(data.itemId, false);
					isys.Disp();
				}
			}
			// The row is activated only after all its parts are filled.
			uiUtil.SetActive(trans, true);
		}
	}
	//---------------------------------------------------------------------------
	//! リストアウト（プレゼントPanel）
	//---------------------------------------------------------------------------
	private void OnDispOutPanel(UnityEngine.Transform trans, int index)
	{
		if (trans != null)
		{
			// リソースの破棄.
			if (m_inDispDic.ContainsKey(index))
			{
				// Only sprites are released; the icon component stays on the row for reuse.
				m_inDispDic[index].UnloadSpriteOnly();
				m_inDispDic.Remove(index);
			}
			uiUtil.SetActive(trans, false);
		}
	}
	//---------------------------------------------------------------------------
	//! リストイン（Text）
	//---------------------------------------------------------------------------
	private void OnDispInText(UnityEngine.Transform trans, int index)
	{
		if (trans != null)
		{
			uiUtil.SetActive(trans, true);
		}
	}
	//---------------------------------------------------------------------------
	//! リストアウト（Text）
	//---------------------------------------------------------------------------
	private void OnDispOutText(UnityEngine.Transform trans, int index)
	{
		if (trans != null)
		{
			uiUtil.SetActive(trans, false);
		}
	}
	//---------------------------------------------------------------------------
	//! プレゼントを受け取る
	//---------------------------------------------------------------------------
	void OnTouchHistory(UnityEngine.GameObject trans)
	{
		// The button's parent's parent is the row, whose name OnDispInPanel set to the mail id.
		long id = long.Parse(trans.transform.parent.parent.name);	// nameでIDが入ってる
		euiPresentConfirm scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiPresentConfirm>(-1);
		commPresentInfo info;
		// The confirm scene opens only if the id is still in the cached history; otherwise the tap
		// does nothing.
		if (scene != null && SingletonMonoBehaviour<euiSceneMng>.instance.HistoryList.TryGetValue(id, out info) == true)
		{
			// 初回だけの作り.
			scene.Title = info.title;
			scene.Body = info.body;
			scene.ItemId = info.itemId;
			// Title, Body and ItemId are set before StartScene so the confirm scene has them when
			// it builds its view.
			scene.StartScene();

			// 表示する.
			scene.Disp();
		}
	}

	//###################################################################################
	//	Public Functions.
	//###################################################################################

	//---------------------------------------------------------------------------
	//! リストの情報を更新する
	//---------------------------------------------------------------------------
	public void RefreshList()
	{
		// API叩き直し前に履歴クリア
		SingletonMonoBehaviour<euiSceneMng>.instance.ClearPresentHistoryList();

		// 受取済み履歴取る → 成功したら下の処理
		SingletonMonoBehaviour<euiSceneMng>.instance.RequestPresentHistoryList((bool ret) =>
		{
			// The history is requested again with the same Offset; a failed request leaves the
			// current rows as they are.
			if (ret == true && m_listPanel != null)
			{
				// リストパネルの削除
				m_listPanel.DispOff();
				// The list is turned off before its rows are removed, then rebuilt and shown as in
				// DispWait.
				m_listPanel.RemoveAll();
				AddPresentPanel();
				// ボタンアニメ
				euiPresent present = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPresent>();
				if (present)
				{
					present.SetActivePageBtn(m_listPanel.Count);
				}
				m_listPanel.Disp(false);
				m_listPanel.Reposition();
			}
		}, Offset);
	}

	//###################################################################################
	//	Private Variable(Static).
	//###################################################################################

	//###################################################################################
	//	Private Functions(Static).
	//###################################################################################
}
