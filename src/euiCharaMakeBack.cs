/// <summary>
/// euiCharaMakeBack
/// </summary>
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the full-screen background window for character creation: SceneMain loads "CharaBack",
/// Init instantiates it hidden, and visibility changes go through a coroutine that waits for init
/// before activating the window and starting the fade.
/// </summary>
public class euiCharaMakeBack : euiScene
{
	public euiCharaMake                        m_parent;                                // 親クラス取得用.
	public int                                 m_pri = 60;                              // 優先度.
	nguiObject                                 m_win;
	IEnumerator                                WaitVisibleCol;
	protected override void FinalizeScene()
	{
		UnloadObject(ref m_win);

		m_win = null;

		StopVisible();

		// Runs after the pending visibility coroutine is stopped, pairing with the FadeOut that
		// WaitVisible starts when the window is shown.
		nguiMng.instance.FadeIn(this, 0.375f);

		Destroy(gameObject);
	}

	protected override IEnumerator SceneMain()
	{
		isInit = false;

		// プライオリティを予約.
		int pri = m_pri;

		if (m_win == null)
		{
			m_win = LoadObject("CharaBack");
		}

		// 非同期ロード待ち.
		while (!m_win.isLoaded)
		{
			// プライオリティが更新されていれば再設定.
			if (pri != m_pri && m_win != null)
			{
				// WaitVisible sets m_pri to 10, and this hands the new value to the load that is
				// still pending.
				pri = m_pri;
				euiLayoutBase.ChangeLoadPriority(m_win, pri);
			}

			yield return null;
		}

		// 初期化.
		Init();

		isInit = true;
	}

	/// <summary>
	/// 全体初期化.
	/// </summary>
	private void Init()
	{
		// オブジェクト生成.
		m_win.Instantiate(m_transform);

		// Stays inactive until WaitVisible sets it from m_visible once isInit is true.
		uiUtil.SetActive(m_win.gameObject, false);

		// 画面全体調整用.
		SetFullScreenSize();
	}

	/// <summary>
	/// 画面全体に設定.
	/// </summary>
	private void SetFullScreenSize()
	{
		m_transform.localScale = new Vector3(1, 1, 1);

		// 解像度に合わせて.
		Transform wintrans = m_win.transform;
		wintrans.localPosition = new Vector3(0f, 0f);

		// Scales the window against a 512-unit base, so a ScreenNow of 1024x768 gives a scale of 2
		// by 1.5.
		float wid = m_parent.ScreenNow.x / 512.0f;
		float hei = m_parent.ScreenNow.y / 512.0f;

		wintrans.localScale = new Vector3(wid, hei);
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
		// Stopping first means each visibility change restarts the wait, and the new coroutine
		// reads the latest m_visible.
		StopVisible();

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
		if (m_win != null)
		{
			uiUtil.SetActive(m_win.transform, m_visible); // ダイアログの方には画面収まっているのではいっているものが存在しないっぽいので.
		}

		if (m_visible)
		{
			nguiMng.instance.FadeOut(this, 1.0f, 0.375f);
		}

		// カラになるのを回避 しないとstopできなくなる.
		WaitVisibleCol = null;
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}
}
