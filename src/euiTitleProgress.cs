/*
 * Shows the title-screen progress panel: a download gauge, a title line for connecting,
 * downloading or file checking, and a tip line that changes on a timer. SceneMain loads both
 * assets, keeps only the Seq005 branch of the panel, sets up the gauge and tips, marks isInit, and
 * then shows the panel. SetVisible plays the "open" or "close" animation, and the end of "close"
 * ends the scene. Maximum values for the progress and file counts are stored so that later calls
 * can pass -1 instead of a maximum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Earth.DownloadUI;

//======================================================
// タイトルシーン共通UI：プログレス
//======================================================
public class euiTitleProgress : euiScene {
	// 抽選テロップ更新間隔
	private const float TipsUpdateWaitSec = 5f;

	/// <summary>
	/// 表示モード
	/// </summary>
	public enum ViewType {
		Connect,
		Download,
		FileCheck,
	}
	[System.NonSerialized]
	public ViewType viewType = ViewType.Connect;

	//======================================================
	// プロパティ
	//======================================================
	// プログレスUI
	private nguiObject progressUI = null;
	// ダウンロードゲージ
	private euiDownloadGauge gaugeUI = null;
	// プログレスUIのTrans
	private Transform progressUITrans = null;
	// プログレスタイトルテキスト
	private Transform progressTitleTrans = null;
	// プログレスパーセンテージテキスト
	private Transform progressPerTrans = null;

	// プログレスMax
	private long progressMax = 0;
	// ファイル数最大値
	private long fileCountMax = 0;

	// Tipsルート
	private Transform tipsLabelTrans = null;
	// Tipsメッセージ数
	private int tipsRecordNum = 0;
	// Tips表示秒数
	private float tipsShowSeconds = 0f;
	/// <summary>
	/// This is set by TipsInitialize and cleared by TipsFinalize, so tips only rotate between setup
	/// and scene end.
	/// </summary>
	private bool tipsUpdateEnable = false;

	// プログレスUIで使用するシーケンス名
	private readonly string ProgressSeqUIName = "Seq005";

	/// <summary>
	/// プログレス設定
	/// </summary>
	/// <param name="max">Max</param>
	/// <param name="now">Now</param>
	public void SetProgress(long now, long max = -1) {
		if(gaugeUI == null) {
			// 耐性：想定外
			return;
		}

		// 最大値が設定された場合、今後表示で使うように
		if(0 < max) {
			// For example, SetProgress(50, 200) stores 200. A later SetProgress(120) arrives with
			// max -1 and is drawn against 200. A max of 0 is neither stored nor replaced.
			progressMax = max;
		} else if(max == -1) {
			max = progressMax;
		}

		// ゲージ更新
		gaugeUI.UpdateProgress(now, max);
	}

	/// <summary>
	/// ファイル数セット
	/// <param name="max">最大値 ０なら無視</param>
	/// <param name="now">現在値</param>
	/// </summary>
	public void SetFileCount(long now, long max = -1) {
		if(gaugeUI == null) {
			// 耐性：想定外
			return;
		}

		// 最大値が設定された場合、今後表示で使うように
		if(0 < max) {
			fileCountMax = max;
		} else if(max == -1) {
			max = fileCountMax;
		}

		// ゲージ更新
		gaugeUI.UpdateFileCount(now, max);
	}

	/// <summary>
	/// 完了
	/// </summary>
	public void SetComplete() {
		if(gaugeUI != null) {
			gaugeUI.SetComplete();
		}
	}

	/// <summary>
	/// 開閉
	/// </summary>
	protected override void SetVisible(bool visible) {
		// The guard stops the animation and the gauge toggle from being replayed when the
		// visibility is set to the value it already has.
		if(m_visible == visible) {
			// 値が変わらないので処理なし
			return;
		}
		m_visible = visible;

		// UIのOn/Off
		uiUtil.PlayAnim(progressUITrans, visible ? "open" : "close");

		// ゲージの表示切り替え
		if(gaugeUI != null) {
			if(visible) {
				gaugeUI.Disp();
			} else {
				gaugeUI.DispOff();
			}
		}
	}

	/// <summary>
	/// プログレスの表示タイプ変更
	/// 「接続中」「ダウンロード」
	/// </summary>
	public void ResetProgressState(ViewType type) {
		viewType = type;

		// ゲージ初期化
		if(gaugeUI != null) {
			gaugeUI.Reset();
			// In Connect mode no sizes are known, so the progress label is hidden.
			gaugeUI.EnableProgressLabel(type != ViewType.Connect);
			gaugeUI.SetForceForwardProgress();
		}

		InitializeProgressTitle(type);
	}

	/// <summary>
	/// シーンメインループ
	/// </summary>
	protected override IEnumerator SceneMain() {
		// The guard makes a second run of the scene loop a no-op once setup is done.
		if(isInit) {
			yield break;
		}

		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		// プログレスUI
		progressUI = LoadObject("Title_UI_2");
		gaugeUI = AddLayout<euiDownloadGauge>();
		gaugeUI.Load(euiDownloadGauge.DispMode.Title);
		gaugeUI.trans.localPosition = new Vector3(0, 45);

		// 待機
		if(!progressUI.isLoaded) {
			yield return WaitLoadObject(progressUI);
		}
		while(!gaugeUI.isLoaded) {
			yield return 0;
		}

		// If either asset fails to load, the scene ends instead of showing a half-built panel.
		if(progressUI.isError
		|| gaugeUI.isError) {
			EndScene();
			yield break;
		}

		// UIセットアップ
		progressUITrans = progressUI.Instantiate(m_transform).transform;
		var offsetRoot = progressUITrans.FindChild("Offset");
		// Every child under Offset except the one named ProgressSeqUIName is destroyed, so the
		// later path lookups only ever resolve inside Seq005.
		foreach(var offsetObj in offsetRoot) {
			var offset = offsetObj as Transform;
			if(offset == null) {
				continue;
			}

			// Seq005以外削除
			if(offset.name == ProgressSeqUIName) {
				uiUtil.SetActive(offset, true);
				continue;
			}
			uiUtil.Destroy(offset);
		}

		// アニメ初期化
		uiUtil.InitAnim(progressUITrans, null, new[] { "idle_out", "open", "close" });
		uiUtil.RegisterAnimCallBack(progressUITrans, OnProgressUIAnimEndAction);

		// 会社ロゴを非表示
		uiUtil.SetActive(progressUITrans, "Offset/Seq005/Load_Anime_Ui/Anim_Img", false);

		// 「接続中…」
		uiUtil.SetLabelMsg(progressUITrans, "Offset/Seq005/Label_Txt01", "SYS_TITLE_PROGRESS_CONNECT_INFO");

		// TIPSダミーメッセージ設定
		uiUtil.SetLabelMsg(progressUITrans, "Offset/Seq005/Win_Attention/Label_Txt02", "SYS_TITLE_PROGRESS_TIPS_DUMMY");

		// UI配置を非アクティブに
		uiUtil.SetActive(progressUITrans, false);

		// ゲージの表示モード設定
		gaugeUI.Init(euiDownloadGauge.CompleteCheck.ByFileCount);

		// 「接続中表示」時は「プロセス」「DL容量」系を非表示
		if(viewType == ViewType.Connect) {
			gaugeUI.EnableProgressLabel(false);
		}

		gaugeUI.SetForceForwardProgress();

		// プログレスタイトル設定
		InitializeProgressTitle(viewType);

		// TIPS初期化
		TipsInitialize(progressUITrans);

		// 初期状態のまま表示に
		m_visible = false;

		// Just before this, m_visible is forced to false so that SetVisible's equality guard
		// treats the next request to show as a change and plays "open". isInit is set only after
		// all setup, so Progress.IsActive reports false while the panel is loading.
		isInit = true;

		// 開く
		Disp();
	}

	/// <summary>
	/// シーン終了
	/// </summary>
	protected override void FinalizeScene() {
		// TIPSを終了
		TipsFinalize();

		// プログレスUI
		UnloadObject(ref progressUI);
		if(gaugeUI != null) {
			gaugeUI.Unload();
			gaugeUI = null;
		}
	}

	private void Update() {
		// While the panel is hidden, the tip timer does not advance.
		if(m_visible == false) {
			// 非表示状態では動かさない
			return;
		}

		// TIPS更新
		TipsUpdate();
	}

	//======================================================
	// Private Methods
	//======================================================
	/// <summary>
	/// プログレスタイトルの初期化
	/// 「接続中…」「ダウンロード中…」「ファイルチェック中…」
	/// </summary>
	private void InitializeProgressTitle(ViewType type) {
		if(gaugeUI == null) {
			return;
		}

		// Connect is the default, so any type without its own case gets the connecting title.
		TitleMsg titleMsg = TitleMsg.Connect();
		switch(type) {
			case ViewType.Download: {
				titleMsg = TitleMsg.Download();
				break;
			}
			// ----------------------------------------------------- //
			case ViewType.FileCheck: {
				titleMsg = TitleMsg.FileCheck();
				break;
			}
		}

		gaugeUI.UpdateTitle(titleMsg);
	}

	//
	// Callback
	//
	/// <summary>
	/// Progress用アニメ再生コールバック
	/// </summary>
	private void OnProgressUIAnimEndAction(GameObject sender, string tag) {
		// Only the end of the "close" animation ends the scene. Other animation tags are ignored.
		if(tag == "close") {
			EndScene();
			return;
		}
	}

	//
	// TIPS
	//
	/// <summary>
	/// TIPS初期化
	/// </summary>
	private void TipsInitialize(Transform rootTrans) {
		if(rootTrans == null) {
			return;
		}

		// 取得できるTIPSメッセージ数
		// 0ベースなので、メッセージ番号は0スタートだが、GetRandomは上限含まず返すので実質これでOK
		var valueStr = SingletonMonoBehaviour<msgMng>.instance.GetMsg("TIPS_RECORD_NUM");
		// TryParse leaves 0 when the message is missing or not a number. For example, "12" becomes
		// 13, so Random.Range(0, 13) can pick TIPS_0000 through TIPS_0012. A failed parse becomes
		// 1, which allows only TIPS_0000.
		int.TryParse(valueStr, out tipsRecordNum);
		tipsRecordNum += 1;

		// ラベルルートTransform
		tipsLabelTrans = rootTrans.FindChild("Offset/Seq005/Win_Attention/Label_Txt02");
		TipsTextUpdate();

		tipsUpdateEnable = true;
	}

	/// <summary>
	/// TIPS終了処理
	/// </summary>
	private void TipsFinalize() {
		// TIPS状態更新を止める
		tipsUpdateEnable = false;

		// Label_Txt02は自動解放で破棄
	}

	/// <summary>
	/// TIPS更新
	/// </summary>
	private void TipsUpdate() {
		if(tipsUpdateEnable == false) {
			// TipsをUpdate見ない状態
			return;
		}

		// The check uses strictly greater than. The timer keeps running after a refresh, so tips
		// change roughly every five seconds of visible time. The first tip is set immediately by
		// TipsInitialize.
		if(TipsUpdateWaitSec < tipsShowSeconds) {
			// 前回から指定時間以上経過したのでTIPS更新
			tipsShowSeconds = 0f;
			TipsTextUpdate();
		}

		// 前回からの経過時間を記録
		tipsShowSeconds += UnityEngine.Time.deltaTime;
	}

	/// <summary>
	/// Tips一行テキストのみ更新
	/// </summary>
	private void TipsTextUpdate() {
		const int TryMax = 5;
		// Up to five random ids are drawn. The first one that msgMng knows is shown. If all five
		// miss, the dummy tip key is shown instead.
		for(int tryCnt = 0; tryCnt < TryMax; tryCnt++) {
			string result;
			if(TryGetRandomTipsMsg(out result)) {
				// 抽選成功
				uiUtil.SetLabelMsg(tipsLabelTrans, result);
				return;
			}
		}

		// 抽選失敗
		uiUtil.SetLabelMsg(tipsLabelTrans, "SYS_TITLE_PROGRESS_TIPS_DUMMY");
	}

	/// <summary>
	///  Tipsメッセージ抽選
	/// </summary>
	/// <returns>見つかったか</returns>
	private bool TryGetRandomTipsMsg(out string msgId) {
		// 0始まりだが元データは1始まり、
		// Randomが上限を含まないので調度いい
		msgId = string.Format(
			"TIPS_{0:0000}", UnityEngine.Random.Range(0, tipsRecordNum));

		// 抽選に成功した値を返す
		return SingletonMonoBehaviour<msgMng>.instance.ExistsId(msgId);
	}
}
