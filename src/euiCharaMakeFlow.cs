/// <summary>
/// euiCharaMakeFlow
/// </summary>
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the numbered list of creation steps beside the character: SceneMain parents itself under
/// m_parent, loads "ChrMake_LooksFlow", and Init finds the animator and label and places the
/// window; visibility then plays "open" or "close" once isInit is set, and opening rewrites the
/// list so the current step is highlighted.
/// </summary>
public class euiCharaMakeFlow : euiScene
{
	public euiCharaMake                        m_parent;                                // 親クラス取得用.
	public euiCharaMake.STEP                   m_step;                                  // 状態.
	public int                                 m_pri = 60;                              // 優先度.

	// コンポーネント辺り.
	private nguiObject                         m_win;
	private EarthUIAnimator                    m_anim;
	private EarthUILabel                       m_label;

	// コルーチン用.
	IEnumerator                                WaitVisibleCol;




	protected override void FinalizeScene()
	{
		UnloadObject(ref m_win);
		m_win = null;

		StopVisible();

		Destroy(gameObject);
	}

	protected override IEnumerator SceneMain()
	{
		isInit = false;

		// プライオリティを予約.
		int pri = m_pri;

		uiUtil.SetParent(gameObject, m_parent.gameObject);

		if (m_win == null)
		{
			m_win = LoadObject("ChrMake_LooksFlow");
		}

		// 非同期ロード待ち.
		while (!m_win.isLoaded)
		{
			// プライオリティが更新されていれば再設定.
			if (pri != m_pri && m_win != null)
			{
				// WaitVisible drops m_pri to 10 while the load is pending, and this hands the new
				// value to the loader.
				pri = m_pri;
				euiLayoutBase.ChangeLoadPriority(m_win, pri);
			}

			yield return null;
		}

		// 初期化.
		Init();

		isInit = true;
	}

	private void Init()
	{
		// オブジェクト生成.
		m_win.Instantiate(m_transform);

		uiUtil.SetActive(m_win.gameObject, false);

		// コンポーネント取得.
		m_anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform);
		// SetLabelFlow writes the step list into this label.
		m_label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/SetUp Label");

		// アニメーション初期化.
		uiUtil.InitAnim(m_anim.transform, "idle_out", "open", "close");

		// 左画面全体に設定.
		SetFullScreenSize();
	}

	/// <summary>
	/// 左画面全体に設定.
	/// </summary>
	private void SetFullScreenSize()
	{
		// With ScreenNow.x 1280, ScaleMin 1 and ScaleDiff.x 1, winPosX is 640 and the window sits
		// at x = -640 + 20 + 70 = -550.
		float winPosX = m_parent.ScreenNow.x / 2.0f / m_parent.ScaleMin;    // 拡大縮小補正.
		float space = 20.0f * m_parent.ScaleDiff.x;                              // 隙間の幅.
		float spaceSide = 70.0f;                                                 // 左端への隙間.

		// 画面の左上になるように調整.
		m_win.transform.localPosition = new Vector3(-winPosX + space + spaceSide, 200.0f); // 200 は謎の数値(謎原点 ダイアログの参考借用).
	}

	protected override void SetVisible(bool visible)
	{
		if (visible == m_visible)
		{
			return;
		}

		m_visible = visible;

		StartVisible();
	}

	private void StartVisible()
	{
		// If a coroutine is already pending it is left running; it reads m_visible only after
		// init, so it still applies the latest value.
		if (WaitVisibleCol == null)
		{
			WaitVisibleCol = WaitVisible();
			CoroutineMng.Start(WaitVisibleCol);
		}
	}

	private void StopVisible()
	{
		if (WaitVisibleCol != null)
		{
			CoroutineMng.Stop(WaitVisibleCol);
			WaitVisibleCol = null;
		}
	}

	private IEnumerator WaitVisible()
	{
		// 構築が終わるまで数値を保持.
		m_pri = 10;
		while (!isInit)
		{
			yield return null;
		}

		// アニメーションの更新.
		if (m_visible)
		{
			Open();
		}
		else
		{
			Close();
		}

		// カラになるのを回避 しないとstopできなくなる.
		WaitVisibleCol = null;
	}

	private void Open()
	{
		if (m_anim != null)
		{
			uiUtil.PlayAnim(m_anim.transform, "open");
		}

		// The list is rebuilt on each open so the highlight follows m_parent.m_step.
		SetLabelFlow();
	}

	private void Close()
	{
		if (m_anim != null)
		{
			uiUtil.PlayAnim(m_anim.transform, "close");
		}
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	#region Other



	/// <summary>
	/// 文言を書き換える.
	/// </summary>
	public void SetLabelFlow()
	{
		// Callers may reach this public method before Init has found m_label, so it does nothing
		// until then.
		if (!isInit)
		{
			return;
		}

		// 進んだ分を色で表現.
		string[] color = new string[6]; // 作成ステップ分確保.
		// Only the entry whose index matches the current step offset from PARTS_HAIR turns yellow;
		// "[-]" restores the previous colour for the rest.
		for (int i = 0; i < 6; ++i)
		{
            color[i] = "[-]";
			// With m_step equal to PARTS_HAIR + 2, only entry 2 turns yellow, so line "３．" is
			// highlighted; a step outside that range leaves every line in the restored colour.
			if ((int)m_parent.m_step == (int)euiCharaMake.STEP.PARTS_HAIR + i)
			{
                color[i] = "[FFFF00]";
			}
		}

		// 文字の背景は色がつかなかったので仕方なくこの文字列数で表現してある.
        string msg =
              color[0] + "１．" + msgMng.instance.GetMsg("SYS_CHARAMAKE_005") + "\n"
            + color[1] + "２．" + msgMng.instance.GetMsg("SYS_CHARAMAKE_006") + "\n"
            + color[2] + "３．" + msgMng.instance.GetMsg("SYS_CHARAMAKE_007") + "\n"
            + color[3] + "４．" + msgMng.instance.GetMsg("SYS_CHARAMAKE_008") + "\n"
            + color[4] + "５．" + msgMng.instance.GetMsg("SYS_CHARAMAKE_009") + "\n"
        ;

		euiLayoutBase.SetLabelText(m_label, msg);
	}
	#endregion // Other
}
