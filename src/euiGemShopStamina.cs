/*
 * Runs the stamina purchase flow of the gem shop, paying with the item "ITMG0002". It borrows its
 * title and two windows from the parent shop scene. SceneMain waits for the parent to be set and
 * initialized before taking those parts. Each visibility change runs one WaitVisible coroutine
 * through CoroutineMng: page 1 shows the confirmation window, and page 2 sends the purchase
 * request, charges COST_STAMINA locally and then shows the completion window. m_WaitVisibleCor is
 * the shared state that allows only one such coroutine at a time.
 */
using System;
using UnityEngine;

public class euiGemShopStamina : euiScene
{
	//
	// const
	//
	private const float TITLE_Y = 112.0f;

	private const float TITLE_Y2 = 112.0f;		// タイトルのY位置

	//
	// public
	//
	public System.Action	m_closeCB;

	public euiGemShop		m_parent;

	//
	// private
	//
	private euiGemShop.TITLE			m_title;		// タイトル
	private euiGemShop.WIN				m_win;			// 確認ウィンドウ
	private euiGemShop.WIN				m_win2;			// 完了ウィンドウ

	private System.Collections.IEnumerator m_WaitVisibleCor = null;

	// 終了処理
	protected override void FinalizeScene()
	{
		// Stops the coroutine before the object is destroyed, so it does not go on running against
		// a destroyed scene.
		StopVisible();

		Destroy( this.gameObject );
	}

	// メイン
	protected override System.Collections.IEnumerator SceneMain()
	{
		isInit = false;

		// Init reads the parent's render queue and windows, so it must wait until the parent is
		// assigned and has finished its own initialization.
		while( m_parent == null )
		{
			yield return new WaitForEndOfFrame();
		}

		while( !m_parent.isInit )
		{
			yield return new WaitForEndOfFrame();
		}

		Init();
		isInit = true;
	}

	// 初期化
	private void Init()
	{
		// Uses the parent's render queue so this scene draws in the same layer as the shop it sits
		// on.
		renderQueue = m_parent.renderQueue;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		GetObjectParts();
	}

	// パーツの取得
	private void GetObjectParts()
	{
		m_title = m_parent.m_title;
		m_win = m_parent.m_winStamina;
		m_win2 = m_parent.m_winStamina2;
	}
	
	// ウィンドウの初期化
	private void InitWin()
	{
		// Moves the shared title under this window's offset, so it shows, hides and moves with the
		// window.
		uiUtil.SetParent( m_title.obj, m_win.offset);	// 親パネルを変更する
		uiUtil.SetLabelMsg( m_title.label, "SYS_MENU_GSP_0003" );			// スタミナの購入
		m_title.obj.transform.localPosition = new Vector3( 0.0f, TITLE_Y );	// ポジション調整

		euiButton.AddTouchEvent( m_win.btn[0].btn, OnTouchBack );		// 戻る
		euiButton.SetBackButton( m_win.btn[0].btn );
		euiButton.AddTouchEvent( m_win.btn[1].btn, OnTouchOk );			// 確認画面へ

		// 所持数を確認
		int haveGems = 0;
		infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem( "ITMG0002" ); // RAINBOW_GEM	
		// With no item record, the count stays 0 and the label shows "0".
		if( item != null ) haveGems = item.num;

      uiUtil.SetActive(m_win.label[0].gameObject, true);
      uiUtil.SetLabelMsg( m_win.label[0], "SYS_MENU_GSP_0601" );	// スタミナと引き替えに
      uiUtil.SetLabelMsg( m_win.label[1], "SYS_MENU_GSP_0602" );	// 消費して購入しますか？
      uiUtil.SetLabelMsg( m_win.label[2], "SYS_MENU_GSP_0502" );	// 持っている虹の宝石
      // The colon is appended after SetLabelMsg has set the localized text, so it ends up after
      // the message.
      m_win.label[2].text += ":";
      uiUtil.SetLabelText( m_win.label[3], "" + haveGems );
      uiUtil.SetLabelMsg( m_win.label[4], Earth.Item.GetUnitMsgID( "ITMG0002" ) );
      uiUtil.SetLabelMsg( m_win.label[5], "SYS_MENU_GSP_0503" );	// スタミナ
      m_win.label[5].text += ":";
      uiUtil.SetLabelText( m_win.label[6], "" + m_parent.COST_STAMINA );
      uiUtil.SetLabelMsg( m_win.label[7], Earth.Item.GetUnitMsgID( "ITMG0002" ) );
	}

	// ウィンドウの初期化2
	private void InitWin2()
	{
		uiUtil.SetParent( m_title.obj, m_win2.offset);	// 親パネルを変更する
		uiUtil.SetLabelMsg( m_title.label, "SYS_MENU_GSP_0003" );	// スタミナの購入
		m_title.obj.transform.localPosition = new Vector3( 0.0f, TITLE_Y );	// ポジション調整

		uiUtil.SetActive( m_win2.btn[0].offset, true );
		euiButton.AddTouchEvent(m_win2.btn[0].btn, OnTouchOk2);
		euiButton.SetBackButton(m_win2.btn[0].btn);
		uiUtil.SetLabelMsg( m_win2.btn[0].label, "SYS_OK" );
		uiUtil.SetLabelMsg(m_win2.label[0], "SYS_MENU_GSP_0603"); // スタミナが回復しました。
	}

	// 表示設定
	protected override void SetVisible( bool visible )
	{
		// Only a real change starts the coroutine. The coroutine reads m_visible after its waits,
		// so the latest value set is the one applied.
		if( m_visible != visible )
		{
			m_visible = visible;
			StartVisible();
		}
	}

	public override bool IsActive()
	{
		// Reports inactive until GetObjectParts has run and the confirmation window exists; after
		// that it follows the window's own active flag.
		if ( m_win == null )
		{
			return false;
		}

		if (m_win.offset == null)
		{
			return false;
		}

		return m_win.offset.activeSelf;
	}
	private void StartVisible( int page = 1 )
	{
		// If a coroutine is already running, the call is ignored, including its page argument.
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible(page);
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	/// <summary>
	/// 表示コルーチンを停止する.
	/// </summary>
	private void StopVisible()
	{
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	private System.Collections.IEnumerator WaitVisible(int page)
	{
		while( m_parent == null )
		{
			yield return new WaitForEndOfFrame();
		}

		while( !m_parent.isLoadStart )
		{
			yield return new WaitForEndOfFrame();
		}

		// Runs once the parent's loading has started and before this scene's init is awaited.
		m_parent.ChangeLoadPriority( 10 );

		while( !isInit )
		{
			yield return new WaitForEndOfFrame();
		}

		if( m_visible )
		{
		  if(page == 2){
            CommData request = SingletonMonoBehaviour<SessionMng>.instance.UserPurchaseStamina();
            while( request.IsConnecting() ){
              yield return null;
            }
            // A true handling flag is treated as a server error: the response text is shown in a
            // dialog, and the window does not open.
            if( request.handling ){
              msgInfo msg = new msgInfo( request.response, eMsgKind.NoUseMsgID );
              //エラー
              msgInfo btn = new msgInfo( "SYS_OK", eMsgKind.NoUseMsgID );

              m_parent.FadeSetting( false );
              Earth.Dialog.Disp( msg, btn, CBStaminaMax());
              yield break;

            } else {
              // After the server succeeds, the local gem count is lowered by the cost. For
              // example, 15 gems with a cost of 5 leaves 10.
              SingletonMonoBehaviour<dbUser>.instance.AddItem( "ITMG0002", -m_parent.COST_STAMINA, 0L);
            }
		  }

		  // 開く
		  Open(page);
		}
		else
		{
			Close();
		}

		m_WaitVisibleCor = null;
	}

	// 開く
	private void Open( int page )
	{
		m_parent.SetActiveAllObject( false, false );	// ショップ画面のパーツアクティブをオフ
		m_parent.FadeSetting( true );

		uiUtil.SetActive( m_title.obj, true );

		if( page == 1 )
		{
			InitWin();
			uiUtil.SetActive( m_win.offset, true );
		}
		else
		{
			InitWin2();
			uiUtil.SetActive( m_win2.offset, true );
		}

	}

	// フェードイン、戻る時のコールバック
	private void Close()
	{
		if( m_closeCB != null )
		{
			// The callback is cleared after use, so a second Close does not call it again.
			m_closeCB();
			m_closeCB = null;
		}
		EndScene();
	}

  /// <summary>
  /// ボタンタッチ(戻る)
  /// </summary>
  private void OnTouchBack( GameObject obj )
  {
    m_parent.EndScene();
  }

  /// <summary>
  /// ボタンタッチ(確定)
  /// </summary>
  private void OnTouchOk( GameObject obj )
  {
    //スタミナ最大かどうか
    infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem( "ITMG0006" );	// スタミナ
    // If the stamina item is missing, this check is skipped and the gem check runs.
    if(item != null && item.num >= SingletonMonoBehaviour<dbUser>.instance.GetStaminaMax()){
      // スタミナはいっぱいです。
      msgInfo msg = new msgInfo( "HDQ-100-049", eMsgKind.NoUseMsgID );
      msgInfo btn = new msgInfo( "SYS_OK", eMsgKind.NoUseMsgID );

      m_parent.FadeSetting( false );
      Earth.Dialog.Disp( msg, btn, CBStaminaMax());
      return;
    }
    //所持数確認
    bool isDiamond = false;
    infoItem diamond = SingletonMonoBehaviour<dbUser>.instance.GetItem( "ITMG0002" );	// RAINBOW_GEM
    if(diamond == null){
      isDiamond = true;
    }
    // Not enough gems means either no record or fewer than the cost. For example, 7 gems against a
    // cost of 10 opens the shortage dialog.
    if( diamond != null && 
         SingletonMonoBehaviour<dbUser>.instance.GetItem( "ITMG0002" ).num < m_parent.COST_STAMINA){
      isDiamond = true;
    }

    if(isDiamond){
      msgInfo msg = new msgInfo( "SYS_MENU_GSP_0701", eMsgKind.NoUseMsgID );
      msgInfo btn = new msgInfo( "SYS_YES", eMsgKind.NoUseMsgID );
      msgInfo btn2 = new msgInfo( "SYS_NO", eMsgKind.NoUseMsgID );

      m_parent.FadeSetting( false );
		Earth.Dialog.Disp( msg, btn, btn2,
      delegate(bool yes)
      {
        if( yes ){
          // Yes hands control back to the parent's list window. m_visible is cleared without
          // starting this scene's coroutine.
          m_parent.nowWindow = euiGemShop.eWIN.LIST;
          m_parent.StartVisible();
          m_visible = false;
        } else {
          m_parent.FadeSetting( true );
        }
      } );
    } else {
      // m_visible is still true, so the coroutine takes the page-2 purchase branch.
      StartVisible( 2 );
    }
  }

	/// <summary>
	/// ボタンタッチ(クローズ)
	/// </summary>
	private void OnTouchOk2( GameObject obj )
	{
        m_parent.EndScene();
	}

  /// スタミナ最大メッセージのCBのハンドラ
  public euiDialog.CallBack CBStaminaMax()
  {
    // Ends the parent scene when it is called, which is while the caller is still building the
    // dialog's arguments, and gives the dialog a null callback.
    m_parent.EndScene();
    return null;
  }
}
