/*
 * Shows a mail body as scrollable text inside a clipped vertical list. SceneMain loads the text
 * template, creates the list panel and instantiates the text, then sets isInit. When shown,
 * DispWait waits for isInit, writes Body into the text and adds it to the list, then displays and
 * repositions the list. Hiding stops a pending DispWait and turns the list off.
 */
using System.Collections.Generic;

/// <summary>
/// プレゼント受取確認リスト.
/// </summary>
public class euiPresentConfirmList : euiScene
{
	//###################################################################################
	//	Private Variable.
	//###################################################################################
	
#region Variable
	// Text Ui.
	private nguiObject m_TextUi;
	// リストパネル.
	private nguiListPanel m_listPanel;
	// 表示待ちコルーチン.
	private System.Collections.IEnumerator m_DispWaitCor;
#endregion


	//###################################################################################
	//	Public Property.
	//###################################################################################
	
#region Property
	/// <summary>本文</summary>
	public string Body { get; set; }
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
		if (m_TextUi.isLoaded == false)
		{
			// The load is awaited before its error flag is checked.
			yield return WaitLoadObject(m_TextUi);
		}
		// エラー確認.
		if (m_TextUi.isError)
		{
			// On a load error the scene ends without creating the list, so DispWait later finds
			// m_listPanel null and fills nothing.
			EndScene();
			yield break;
		}

		// 初回初期化.
		Init();
		// Init creates the list first; InitText then instantiates the hidden text object that
		// DispWait adds to that list.
		InitText();

		// イニシャライズフラグ.
		isInit = true;
	}

	/// <summary>表示状況の反映</summary>
	protected override void SetVisible(bool visible)
	{
		// No same-state check here, so each show restores the load priority again.
		if (visible)
		{
			// 優先度を復帰.
			this.ChangeLoadPriority(m_TextUi);

			// The stored handle keeps repeated shows from starting a second DispWait.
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
				// Hiding turns the list off; the text object stays in the list for the next show.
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
			yield return null;
		}

		// リスト上でループする中身
		if (m_listPanel != null)
		{
			// 本文.
			uiUtil.SetLabelText(m_TextUi.transform, "Offset/Txt_label", Body);
			// Body is written on every show, so a changed Body appears the next time the scene is
			// shown.
			uiUtil.SetActive(m_TextUi.transform, true);
			// The text item occupies a 470 by 200 area centred 80 units down, inside the list's
			// 470 by 210 clip range.
			UnityEngine.Bounds area = new UnityEngine.Bounds(new UnityEngine.Vector3(0, -80), new UnityEngine.Vector3(470, 200));
			// The text object is added to the list only on the first show.
			if (m_listPanel.Count == 0)
			{
				m_listPanel.Add(m_TextUi.gameObject, area, 0);
			}

			// Reposition runs after Disp so the list lays out the item it just added.
			m_listPanel.Disp(false);
			m_listPanel.Reposition();
		}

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
			// With no list (before Init or after Unload) the scene reports itself hidden.
			return false;
		}
		if (m_listPanel.gameObject == null)
		{
			return false;
		}
		return m_listPanel.gameObject.activeSelf;
	}
#endregion

	//---------------------------------------------------------------------------
	//! ロード
	//---------------------------------------------------------------------------
	private void Load()
	{
		if(m_TextUi == null)
		{
			// The text template is requested only once.
			m_TextUi = LoadObject("Mail_Txt_Ui");
		}
	}
	//---------------------------------------------------------------------------
	//! 破棄
	//---------------------------------------------------------------------------
	private void Unload()
	{
		DestroyObject(ref m_TextUi);

		if(m_listPanel != null)
		{
			// The list is unloaded first, and the field is cleared whether or not a list existed.
			m_listPanel.Unload();
		}
		m_listPanel = null;
	}

	//---------------------------------------------------------------------------
	//! 初回初期化
	//---------------------------------------------------------------------------
	private void Init()
	{
		// リストを作成.
		CreateList();
	}
	
	//---------------------------------------------------------------------------
	//! テキスト初回初期化
	//---------------------------------------------------------------------------
	private void InitText()
	{
		m_TextUi.Instantiate(gameObject);
		UnityEngine.Transform trans = m_TextUi.transform;
		uiUtil.SetActive(trans, false);
		// The text starts hidden at the origin; DispWait activates it when it fills it.
		trans.localPosition = new UnityEngine.Vector3(0, 0);
	}
	//---------------------------------------------------------------------------
	//! リスト作成.
	//---------------------------------------------------------------------------
	private void CreateList()
	{
		nguiListInfo info = new nguiListInfo();
		// The clip window is 470 wide and 210 tall, centred 83 units below the scene's origin.
		info.clipRange = new UnityEngine.Vector4(0, -83, 470, 210);
		info.softness = UnityEngine.Vector2.zero;
		info.movement = eNguiListMovement.Vertical;
		info.padding = UnityEngine.Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.addPos = eNguiListAddPos.BottomRight;
		// The list is a single scrolling vertical column with a scroll bar.
		info.sortByIndex = true;
		info.xNum = 1;
		info.fitItem = false;
		info.scrollBar = true;

		// 初期リストを作成.
		m_listPanel = Earth.ListUI.Create("PresentConfirmList", transform, info);

		// 当たり判定無しにしておく.
		m_listPanel.colliderDepth = 0;
	}
	
}
