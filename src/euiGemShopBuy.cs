/*
 * Purchase confirmation window that runs as a child of euiGemShop. SceneMain waits until m_parent
 * is assigned and initialised. Init then borrows the parent's shared title and one of two buy
 * windows, chosen by player age, and fills them with balance, price and, under ADULT, monthly
 * spending and its limit. SetVisible starts at most one WaitVisible coroutine, which waits for the
 * parent's isLoadStart and this scene's isInit before calling Open or Close. Touches pass only
 * while dontTouch is false and the parent reports isPurchaseComp. OK calls the parent's
 * PurchaseReady and Back calls PurchaseBack.
 */
using UnityEngine;
using System.Collections;
using System;

public class euiGemShopBuy : euiScene
{
	//=========================================================================
	//
	//		定数
	//
	//=========================================================================
	#region 定数

	// ビューの座標
	private const float TITLE_Y = 178.0f;
	/// <summary>
	/// Equal to TITLE_Y, so the title sits at 178 in both age branches; only the window offset
	/// differs (10 versus 30).
	/// </summary>
	private const float TITLE_Y2 = 178.0f;

	#endregion

	//=========================================================================
	//
	//		メンバ変数
	//
	//=========================================================================
	#region メンバ変数

	public Action m_closeCB = null;
	/// <summary>
	/// Must be assigned by the creator of this scene; SceneMain and WaitVisible poll every frame
	/// until it is non-null.
	/// </summary>
	public euiGemShop m_parent = null;

	/// <summary>
	/// The parent's title object, which InitWin reparents under this scene's window.
	/// </summary>
	private euiGemShop.TITLE m_title;
	private euiGemShop.WIN m_win;

	/// <summary>
	/// Holds the running WaitVisible; while it is non-null StartVisible starts nothing new. It is
	/// cleared when the coroutine finishes or in StopVisible.
	/// </summary>
	private IEnumerator m_WaitVisibleCor = null;
	
	/// <summary>
	/// Set by the first accepted touch so further taps do nothing; only Open clears it.
	/// </summary>
	private bool dontTouch;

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
		// Stops a pending WaitVisible and hides the window before the GameObject is destroyed.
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

		// Init reads the parent's renderQueue, title and windows, so it runs only after the
		// parent's isInit; isInit then releases WaitVisible.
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

		// Must precede InitWin, which uses m_title and m_win.
		GetObjectParts();
		InitWin();
	}

	private void GetObjectParts()
	{
		m_title = m_parent.m_title;

		// Under ADULT uses m_winBuy1, otherwise m_winBuy2; InitWin repeats the same test, so both
		// must stay in step.
		if ( m_parent.GetPlayerAge() < m_parent.ADULT)
		{
			m_win = m_parent.m_winBuy1;
		}
		else
		{
			m_win = m_parent.m_winBuy2;
		}
	}

	private void InitWin()
	{
		// タイトル
		uiUtil.SetParent(m_title.obj, m_win.offset);
		// Parenting the title under the window offset makes it move with the window and hide with
		// it.
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0301");

		if (m_parent.GetPlayerAge() < m_parent.ADULT)
		{
			m_title.obj.transform.localPosition = new Vector3(0.0f, TITLE_Y);
			m_win.offset.transform.localPosition = new Vector3(0.0f, 10.0f);
		}
		else
		{
			m_title.obj.transform.localPosition = new Vector3(0.0f, TITLE_Y2);
			m_win.offset.transform.localPosition = new Vector3(0.0f, 30.0f);
		}


		// もどる
		uiUtil.SetActive(m_win.btn[0].offset, true);
		// The back button also gets the back-button role, so it shares OnTouchBack's guards.
		euiButton.AddTouchEventOnce( m_win.btn[0].btn, OnTouchBack);
		euiButton.SetBackButton( m_win.btn[0].btn );
		uiUtil.SetLabelMsg(m_win.btn[0].label, "SYS_BACK");

		// 購入する
		uiUtil.SetActive(m_win.btn[1].offset, true);
		euiButton.AddTouchEventOnce( m_win.btn[1].btn, OnTouchOk);
		uiUtil.SetLabelMsg(m_win.btn[1].label, "SYS_MENU_GSP_0201");
		// Yellow styling here is later replaced by Gray in OnTouchOk.
		euiButton.SetSprite(m_win.btn[1].spr, euiButton.eType.Yellow, true);
		euiButton.SetLabel(m_win.btn[1].label, euiButton.eType.Yellow, true);

		// 選択中のオブジェクトを取得
		var item = m_parent.GetBuyEntityPurchase();
		// Each early return leaves both buttons wired but the information labels unset.
		if (item == null) return;

		// 選択中の商品の内容を取得
		PurchaseMng.ProductInfoStruct p = new PurchaseMng.ProductInfoStruct();
		if (m_parent.GetProductInfoStruct(item.itemId, ref p) == false) return;

		// 値段を取得
		int itemPrice = -1;
		if (p.price != null)
		{
			// A price string that is not an integer ends setup without filling the labels.
			if (int.TryParse(p.price, out itemPrice) == false)
			{
				return;
			}
		}

		// 購入所持量＋無料所持量
		int nowItemVolume = item.coin + item.coinFree;

		// ジェムのアイテム数
		uiUtil.SetLabelMsg(m_win.icon.label, "" + nowItemVolume);
		// その他指示文
		uiUtil.SetLabelMsg(m_win.label[0], "SYS_MENU_GSP_0302");
		uiUtil.SetLabelText(m_win.label[1], msgMng.instance.GetMsg("ITMG0002") + ":");
		// Balance is paid plus free coins, e.g. coin 100 and coinFree 20 show 120 here and on the
		// icon label.
		uiUtil.SetLabelText(m_win.label[2], "" + nowItemVolume);
		uiUtil.SetLabelMsg(m_win.label[3], Earth.Item.GetUnitMsgID("ITMG0002"));
		uiUtil.SetLabelText(m_win.label[4], msgMng.instance.GetMsg("SYS_MENU_GSP_0202") + ":");
		// The "#,0" format adds group separators, so a price of 1200 shows as "1,200" followed by
		// the unit message.
		uiUtil.SetLabelText(m_win.label[5], itemPrice.ToString("#,0") + msgMng.instance.GetMsg("SYS_MENU_GSP_0203"));

		// 保護者が支持していた場合、表示する
		if (m_parent.GetPlayerAge() < m_parent.ADULT)
		{
			uiUtil.SetLabelMsg(m_win.label[6], "SYS_MENU_GSP_0306");
			// Monthly total, shown only for players under ADULT.
			uiUtil.SetLabelText(m_win.label[7], m_parent.GetMonthlySum().ToString("#,0") + msgMng.instance.GetMsg("SYS_MENU_GSP_0203"));

			// 各年齢による制限説明、debugも加味して文章を切り替える
			msgMng.instance.InsertMsg("num", m_parent.GetMonthlySumLimit());

			// The "num" value is inserted before this message is fetched, and the age values
			// before the surrounding message; keep that order when editing.
			var limitLabel = msgMng.instance.GetMsg("SYS_MENU_GSP_0110");
			// 子供
			if (m_parent.GetPlayerAge() <= m_parent.CHILD)
			{
				// Ages up to CHILD get message 0107 with age set to CHILD+1; older minors get 0109
				// with age and age2 set to ADULT.
				msgMng.instance.InsertMsg("age", m_parent.CHILD + 1);
				uiUtil.SetLabelText(m_win.label[8], "（" + msgMng.instance.GetMsg("SYS_MENU_GSP_0107") + "　　　　" + limitLabel + "）");
			}
			// 大人未満
			else
			{
				msgMng.instance.InsertMsg("age", m_parent.CHILD + 1);
				msgMng.instance.InsertMsg("age2", m_parent.ADULT);
				uiUtil.SetLabelText(m_win.label[8], "（" + msgMng.instance.GetMsg("SYS_MENU_GSP_0109") + "　　　　" + limitLabel + "）");
			}
		}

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
		// Repeating the current visibility is ignored; only a change starts the coroutine.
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
		// Returns false until GetObjectParts has assigned m_win.
		if (m_win == null) return false;
		if (m_win.offset == null) return false;
		return m_win.offset.activeSelf;
	}


	/*---------------------------------------------------------------------*/
	//	表示処理を開始する
	/*---------------------------------------------------------------------*/
	private void StartVisible()
	{
		// If visibility changes again while the coroutine waits, no second one starts; the running
		// one reads m_visible after its waits, so the latest value wins.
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
		// Hides the window even when no coroutine was pending.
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
		// Called once per visibility change, after the parent has started loading.
		m_parent.ChangeLoadPriority(10);

		// 自分の用意が終わるのを待つ
		while (!isInit) yield return new WaitForEndOfFrame();

		// --------------------------------------
		// 表示

		if (m_visible)
		{
			// Chosen from m_visible at the moment the waits end, not when SetVisible was called.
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
		// Reset so the buttons respond each time the window is shown again.
		dontTouch = false;

		// オブジェクトチェック
		m_parent.SetActiveAllObject(false, false);
		// The parent hides all its objects first; then only the shared title and this window are
		// shown.
		uiUtil.SetActive(m_title.obj, true);
		uiUtil.SetActive(m_win.offset, true);
	}

	/*---------------------------------------------------------------------*/
	//	終了処理
	/*---------------------------------------------------------------------*/
	private void Close()
	{
		// The callback runs at most once and is cleared before EndScene.
		if (m_closeCB != null)
		{
			m_closeCB();
			m_closeCB = null;
		}

		EndScene();
	}


	/*---------------------------------------------------------------------*/
	//	もどるタッチ
	/*---------------------------------------------------------------------*/
	private void OnTouchBack(GameObject obj)
	{
		if (dontTouch) return;
		// A tap is ignored while the parent is not in a completed purchase state; dontTouch stays
		// false so a later tap can still act.
		if (m_parent.isPurchaseComp == false) return;
		dontTouch = true;

		// オブジェクトのチェック
		uiUtil.SetActive(m_title.obj, false);
		uiUtil.SetActive(m_win.offset, false);
		// Title and window are hidden before the parent handles the return.
		m_parent.PurchaseBack();
	}

	/*---------------------------------------------------------------------*/
	//	OKタッチ
	/*---------------------------------------------------------------------*/
	private void OnTouchOk(GameObject obj)
	{
		if (dontTouch) return;
		if (m_parent.isPurchaseComp == false) return;
		dontTouch = true;


		// 課金直前
		m_parent.PurchaseReady();

		// ボタンも消しちゃう
		uiUtil.SetActive(m_win.btn[0].offset, false);
		// The back button is hidden and OK greyed; dontTouch stays true, so no further tap acts
		// until Open.
		euiButton.SetSprite(m_win.btn[1].spr, euiButton.eType.Gray, false);
		euiButton.SetLabel(m_win.btn[1].label, euiButton.eType.Gray, false);
	}
	#endregion

} // euiGemShopBuy
