/*
 * Shows the player info screen with a gem-count panel. SceneMain fetches coin details from the
 * session, loads three prefabs and ends the scene if any failed. It then builds the window with a
 * back button, places a gem button inside it and builds a gem panel that starts hidden. Finally it
 * starts the euiPlayerInfoList child scene, waits for it and shows it. The gem button switches
 * from the list to the gem panel. Back switches from the gem panel to the list, or ends the scene
 * while the list is shown.
 */
using UnityEngine;
using System.Collections;

public class euiPlayerInfo : euiScene {

    public commGemInfo gemInfo { get; private set; }

	nguiObject playerInfoWindowUI;
	nguiObject playerJemButtonUI;
	nguiObject playerJemInfoUI;
	euiPlayerInfoList playerInfoListUI;

	public override int loadPriority
	{
		get
		{
			return 10;
		}
	}

	// Use this for initialization
	protected override System.Collections.IEnumerator SceneMain()
	{
		// フェード
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

		// サイズ設定
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

        // コイン情報を取得
        gemInfo = new commGemInfo();
        // Polls the request every frame. If it fails, gemInfo stays the default commGemInfo
        // created above.
        CommData connect = SingletonMonoBehaviour<SessionMng>.instance.UserVcDetail(null);
        while (connect.IsConnecting())
            yield return null;
        if (connect.IsSuccess())
            gemInfo = SessionUtil.JsonToUserVcDetail(connect);

        // ローディング開始
        playerInfoWindowUI = LoadObject("Player_Info_Window_UI");
		// All three loads start before any wait, so they overlap.
		playerJemButtonUI = LoadObject("Player_Info_JemBtn");
		playerJemInfoUI = LoadObject("Player_Info_JemNum");

		// ロード待機
		if (!playerInfoWindowUI.isLoaded)
			yield return WaitLoadObject(playerInfoWindowUI);
		if (!playerJemButtonUI.isLoaded)
			yield return WaitLoadObject(playerJemButtonUI);
		if (!playerJemInfoUI.isLoaded)
			yield return WaitLoadObject(playerJemInfoUI);

		// エラー
		if (playerInfoWindowUI.isError)
		{
			EndScene();
			yield break;
		}
		if (playerJemButtonUI.isError)
		{
			EndScene();
			yield break;
		}
		if (playerJemInfoUI.isError)
		{
			EndScene();
			yield break;
		}

        // プレイヤーステータスウィンドウ生成
        Transform trans = playerInfoWindowUI.Instantiate(m_transform).transform;
        Transform windowUITrans = trans;

		euiButton.AddTouchEvent(trans, "Offset/Btn_Back", OnTouchBack);
		SingletonMonoBehaviour<nguiMng>.instance.AddBackButton(uiUtil.FindGameObject(trans, "Offset/Btn_Back"));

		// ジェム表示ボタン
		trans = playerJemButtonUI.Instantiate(windowUITrans.FindChild("Offset")).transform;
		// The gem button sits at (138, -254) inside the window's Offset child, so it moves with
		// the window.
		trans.localPosition = new Vector3(138f, -254f);
		euiButton.AddTouchEvent(trans, "Offset/Button_Break", OnTouchJemButton);
		uiUtil.SetLabelMsg(trans, "Offset/Button_Break/Break_Label", "SYS_PINFO_JEMBUTTON_TITLE");

		// ジェム表示
		trans = playerJemInfoUI.Instantiate(m_transform).transform;
		// The three coin counts come from gemInfo and are written only when a user record exists.
		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		if (user != null) {
			uiUtil.SetLabelNum(trans, "Offset/Seq_Jem/Win_ID/Label1/Label_num1", gemInfo.hasPaidCoins);
			uiUtil.SetLabelNum(trans, "Offset/Seq_Jem/Win_ID/Label2/Label_num2", gemInfo.hasFreeCoins);
			uiUtil.SetLabelNum(trans, "Offset/Seq_Jem/Win_ID/Label3/Label_num3", gemInfo.hasCoins);
		}
		uiUtil.SetLabelMsg(trans, "Offset/Seq_Jem/Info_Title/Head Label", "SYS_PINFO_JEMINFO_TITLE");

		// The "num" substitution must be inserted before the notice message that uses it is set.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", Earth.Variable.Int("ITEM_GEM_MAX"));
		uiUtil.SetLabelMsg(trans, "Offset/Seq_Jem/Label_txt", "SYS_PINFO_JEMINFO_NOTICE");
		uiUtil.SetLabelMsg(trans, "Offset/Seq_Jem/Win_ID/Label1", "SYS_PINFO_JEMINFO_PAID");
		uiUtil.SetLabelMsg(trans, "Offset/Seq_Jem/Win_ID/Label2", "SYS_PINFO_JEMINFO_FREE");
		uiUtil.SetLabelMsg(trans, "Offset/Seq_Jem/Win_ID/Label3", "SYS_PINFO_JEMINFO_TOTAL");

		// The gem panel starts hidden; OnTouchJemButton shows it.
		uiUtil.SetActive(trans, false);

		// プレイヤー情報表示
		playerInfoListUI = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiPlayerInfoList>(renderQueue + 100);
		if (playerInfoListUI != null)
		{
			playerInfoListUI.mainUI = this;
			playerInfoListUI.StartScene();
		}
		// The cast to object skips any overloaded == operator. The loop therefore keeps running
		// for a list scene that was destroyed but is still referenced, so the inner check can
		// catch it.
		while ((object)playerInfoListUI != null && !playerInfoListUI.isInit)
		{
			// True when the list scene was destroyed after it was added.
			if (playerInfoListUI == null)
			{
				// プレイヤー情報表示の読み込みが中断されていたら、
				// 親のシーンを終了する。
				EndScene();
				yield break;
			}
			
			yield return null;
		}

		// プレイヤー情報表示
		if (playerInfoListUI != null)
		{
			playerInfoListUI.Disp();
		}

		isInit = true;
    }

    /// <summary>
    /// Ends the list child scene along with the prefabs, so it does not outlive this screen.
    /// </summary>
    protected override void FinalizeScene()
	{
        // フェード
        SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

		// リソース破棄
		UnloadObject(ref playerInfoWindowUI);
		UnloadObject(ref playerJemButtonUI);
		UnloadObject(ref playerJemInfoUI);

		// プレイヤー情報表示
		if (playerInfoListUI != null)
		{
			playerInfoListUI.EndScene();
		}

		// メモリー最適化実行
		SystemUtil.RunFullGC();
    }

    /// <summary>
    /// Acts only while the list is shown: it hides the list, shows the gem panel and hides the gem
    /// button.
    /// </summary>
    void OnTouchJemButton(GameObject sender) {
		if (playerInfoListUI == null)
			return;
		if (!playerInfoListUI.IsDisp())
			return;
		
		// プレイヤー情報非表示
		playerInfoListUI.DispOff();

		// ジェム表示
		uiUtil.SetActive(playerJemInfoUI, true);

		// ジェムボタン非表示
		uiUtil.SetActive(playerJemButtonUI, false);
	}

    /// <summary>
    /// Back has two states. While the list is shown it closes the list and ends the scene;
    /// otherwise it leaves the gem panel and restores the list and the gem button.
    /// </summary>
    void OnTouchBack(GameObject sender) {
		if (playerInfoListUI == null)
			return;
		
		// プレイヤー情報表示/非表示
		if (playerInfoListUI.IsDisp())
		{
			// プレイヤー情報非表示
			playerInfoListUI.DispOff();
			
			// 終了
			EndScene();
		}
		else
		{
			// プレイヤー情報表示
			playerInfoListUI.Disp();
			
			// ジェム非表示
			uiUtil.SetActive(playerJemInfoUI, false);
			
			// ジェムボタン表示
			uiUtil.SetActive(playerJemButtonUI, true);
		}
	}
}
