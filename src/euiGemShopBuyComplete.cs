/*
 * Purchase result window run as a child of euiGemShop, with the same wait-for-parent,
 * single-coroutine visibility handling as the buy window. Init picks m_winUtil1 or m_winUtil2
 * according to GetFamiliyShare and fills it with text and an OK handler. The first shows the new
 * balance and the second its own messages. Both OK handlers skip taps around a displayed dialog.
 * They then end the parent or restart it on another window.
 */
using UnityEngine;
using System.Collections;
using System;

public class euiGemShopBuyComplete : euiScene
{
	//=========================================================================
	//
	//		定数
	//
	//=========================================================================
	#region 定数

	// ビューの座標
	private const float TITLE_Y = 112.0f;
	private const float TITLE_Y2 = 112.0f;

	#endregion

	//=========================================================================
	//
	//		メンバ変数
	//
	//=========================================================================
	#region メンバ変数

	public Action m_closeCB = null;
	/// <summary>
	/// Must be assigned by the creator; SceneMain and WaitVisible wait for it.
	/// </summary>
	public euiGemShop m_parent = null;

	private euiGemShop.TITLE m_title;
	private euiGemShop.WIN m_win;

	private IEnumerator m_WaitVisibleCor = null;

	/// <summary>
	/// Used to swallow the tap that follows a dialog, not to block repeats as in the buy window.
	/// </summary>
	private bool donttouch;

	#endregion

	//=========================================================================
	//
	//		シーン処理
	//
	//=========================================================================
	#region シーン処理

	/*---------------------------------------------------------------------*/
	//	終了処理
	/*---------------------------------------------------------------------*/
	protected override void FinalizeScene()
	{
		StopVisible();
		Destroy(gameObject);
	}

	/*---------------------------------------------------------------------*/
	//	シーン処置
	/*---------------------------------------------------------------------*/
	protected override IEnumerator SceneMain()
	{
		// --------------------------------------
		// 初期化

		isInit = false;

		// 親が立ち上がるのを待つ
		while (m_parent == null) yield return new WaitForEndOfFrame();
		while (!m_parent.isInit) yield return new WaitForEndOfFrame();
		
		Init();
		isInit = true;

		yield break;
	}

	private void Init()
	{
		// 描画設定
		renderQueue = m_parent.renderQueue;

		// スケール
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		GetObjectParts();

		// Chooses the same branch as GetObjectParts, so the window and its setup always match.
		if( m_parent.GetFamiliyShare() == false)
		{
			InitWin1();
		}
		else
		{
			InitWin2();
		}

	}

	private void GetObjectParts()
	{
		m_title = m_parent.m_title;

		if( m_parent.GetFamiliyShare() == false)
		{
			m_win = m_parent.m_winUtil1;
		}
		else
		{
			m_win = m_parent.m_winUtil2;
		}
	}

	private void InitWin1()
	{
		// タイトル
		uiUtil.SetParent(m_title.obj, m_win.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0401");
		m_title.obj.transform.localPosition = new Vector3(0.0f, TITLE_Y);

		uiUtil.SetActive(m_win.btn[0].offset, true);
		// Registered with AddTouchEvent, so OK can fire repeatedly; the handler's own checks
		// decide whether a tap acts.
		euiButton.AddTouchEvent(m_win.btn[0].btn, OnTouchOk);
		uiUtil.SetLabelMsg(m_win.btn[0].label, "SYS_OK");

		// 選択中のオブジェクトを取得
		var item = m_parent.GetBuyEntityPurchase();
		// With no selected item only the fallback message 0402 is shown.
		if (item == null)
		{
			uiUtil.SetLabelText(m_win.label[0], "\n" + msgMng.instance.GetMsg("SYS_MENU_GSP_0402"));
			return;
		}
		
		// 購入所持量＋無料所持量
		int nowItemVolume = item.coin + item.coinFree;

		// Inserts the balance, e.g. 100 paid plus 20 free gives 120, before message 0403 is
		// fetched.
		msgMng.instance.InsertMsg("num", nowItemVolume);
		uiUtil.SetLabelText(m_win.label[0], "\n" + msgMng.instance.GetMsg("SYS_MENU_GSP_0403"));
	}

	private void InitWin2()
	{
		// タイトル
		uiUtil.SetParent(m_title.obj, m_win.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0411");
		m_title.obj.transform.localPosition = new Vector3(0.0f, TITLE_Y);

		// OKボタンのイベントを登録
		euiButton.AddTouchEvent(m_win.btn[0].btn, OnTouchOk2);				

		// 選択中のオブジェクトを取得
		var item = m_parent.GetBuyEntityPurchase();
		if (item == null)
		{
			// Fallback message 0412 replaces the balance text; the OK handler is already
			// registered.
			uiUtil.SetLabelText(m_win.label[0], "\n" + msgMng.instance.GetMsg("SYS_MENU_GSP_0412"));
			return;
		}
		
		// 購入所持量＋無料所持量
		int nowItemVolume = item.coin + item.coinFree;

		msgMng.instance.InsertMsg("num", nowItemVolume);
		// Both labels are set from message IDs after "num" is inserted.
		uiUtil.SetLabelMsg(m_win.label[0], "SYS_MENU_GSP_0413");
		uiUtil.SetLabelMsg(m_win.label[1], "SYS_MENU_GSP_0414");
	}
	#endregion

	//=========================================================================
	//
	//		処理
	//
	//=========================================================================
	#region 処理

	/*---------------------------------------------------------------------*/
	//	表示を設定する
	/*---------------------------------------------------------------------*/
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
			StartVisible();
		}
	}

	/*---------------------------------------------------------------------*/
	//	シーンが有効かどうか取得する
	/*---------------------------------------------------------------------*/
	public override bool IsActive()
	{
		if (m_win == null) return false;
		if (m_win.offset == null) return false;
		return m_win.offset.activeSelf;
	}


	/*---------------------------------------------------------------------*/
	//	表示処理を開始する
	/*---------------------------------------------------------------------*/
	private void StartVisible()
	{
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	/*---------------------------------------------------------------------*/
	//	表示処理を終了する
	/*---------------------------------------------------------------------*/
	private void StopVisible()
	{
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
		m_visible = false;

		if (m_win != null && m_win.offset != null) {
			uiUtil.SetActive(m_win.offset, false);
		}
		nguiMng.instance.FadeIn(this, 0.375f);
	}

	/*---------------------------------------------------------------------*/
	//	表示を待機する
	/*---------------------------------------------------------------------*/
	private IEnumerator WaitVisible()
	{
		// 親の用意が出来るまで待つ
		while (m_parent == null) yield return new WaitForEndOfFrame();
		while (!m_parent.isLoadStart) yield return new WaitForEndOfFrame();
		m_parent.ChangeLoadPriority(10);

		// 自分の用意が終わるのを待つ
		while (!isInit) yield return new WaitForEndOfFrame();

		// --------------------------------------
		// 表示

		if (m_visible)
		{
			Open();
		}
		else
		{
			Close();
		}

		// --------------------------------------

		m_WaitVisibleCor = null;
		yield break;
	}

	/*---------------------------------------------------------------------*/
	//	初期化処理
	/*---------------------------------------------------------------------*/
	private void Open()
	{
		// オブジェクトチェック
		m_parent.SetActiveAllObject(false, false);
		// The parent hides everything first; then only the title and this window are shown.
		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetActive(m_win.offset, true);
	}

	/*---------------------------------------------------------------------*/
	//	終了処理
	/*---------------------------------------------------------------------*/
	private void Close()
	{
		// The callback runs at most once, before EndScene.
		if (m_closeCB != null)
		{
			m_closeCB();
			m_closeCB = null;
		}


		EndScene();
	}


	/*---------------------------------------------------------------------*/
	//	OKタッチ
	/*---------------------------------------------------------------------*/
	private void OnTouchOk(GameObject obj)
	{
		// A tap while a dialog shows is ignored and arms donttouch, so the next tap is also
		// ignored and disarms it; the third tap acts.
		if (Earth.Dialog.IsDisp())
		{
			donttouch = true;
			return;
		}
		if (donttouch)
		{
			donttouch = false;
			return;
		}

		// Compares enum values, so the result depends on the declared order of eWIN; at or after
		// STAMINA the whole parent ends.
		if ( m_parent.nowWindow >= euiGemShop.eWIN.STAMINA)
		{
			m_parent.EndScene();
		}
		else
		{
			// nowWindow is changed before the stop-and-start so the parent reopens on LIST.
			m_parent.nowWindow = euiGemShop.eWIN.LIST;
			m_parent.StopVisible();
			m_parent.StartVisible();
		}
		
	}

	private void OnTouchOk2(GameObject obj)
	{
		if (Earth.Dialog.IsDisp())
		{
			donttouch = true;
			return;
		}
		if (donttouch)
		{
			donttouch = false;
			return;
		}

		// エキスパンドから飛んで来ていた場合はエキスパンドへ
		if ( m_parent.nowWindow >= euiGemShop.eWIN.STAMINA)
		{
			// Unlike OnTouchOk, the parent's visibility is stopped before it ends.
			m_parent.StopVisible();
			m_parent.EndScene();
		}
		else if (m_parent.ActiveCheckGemUseWindow() )
		{
			// nowWindow is left unchanged here, so the parent restarts on its current window.
			m_parent.StopVisible();
			m_parent.StartVisible();

		}
		// クリスタル使用を開かない場合はそのまま落とす
		else
		{
			// When ActiveCheckGemUseWindow returns false, the parent ends without reopening.
			m_parent.EndScene();
		}
	}
	#endregion

} // euiGemShopBuyComplete
