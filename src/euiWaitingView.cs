/*
 * Decides when to show the loading view while a session or WebSocket wait is pending; each wait is
 * a bit in m_flag. Each Update call adds real time. While any bit is set, the view appears once
 * m_timeStart reaches euiLoadingView.SessionViewStart. Once all bits clear, it waits
 * SessionViewEnd, then hides the view after it has shown for ViewTimeMin and resets the start
 * timer. An active Dialog error keeps the view shown.
 */
using UnityEngine;

/// <summary>
/// WaitingViewコントロール
/// </summary>
public class euiWaitingView
{
	// 内部定数
	private const byte WaitSession = 1<<0;
	private const byte WaitWebSocket = 1<<1;

	// メンバ変数
	// 内部状態管理
	private byte m_flag = 0;

	// 表示制御
	private bool m_visible = false;
	private float m_timeStart = 0;
	private float m_timeView = 0;
	private float m_timeEnd	 = 0;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public euiWaitingView()
	{
		Clear();
	}

	/// <summary>
	/// クリア
	/// </summary>
	public void Clear()
	{
		m_flag = 0;
		m_visible = false;
		m_timeStart = 0;
		m_timeView = 0;
		m_timeEnd = 0;
	}

	/// <summary>
	/// フラグ変更（少しタイムマージンを確保して誤爆方を軽減）
	/// </summary>
	private void SetFlag(byte next)
	{
		if (m_flag != next)
		{
			// フラグ変更
			m_flag = next;

			// 完了から表示分を計算しておく
			// * 完了からの余韻時間も開始時として減らす
			m_timeStart += m_timeEnd;
			m_timeEnd   = 0;
		}
	}
	private void SetFlag(byte flag, bool wait)
	{
		// Example: m_flag 01 plus WebSocket gives 11, and clearing Session then gives 10.
		SetFlag(wait ? (byte)(m_flag | flag) : (byte)(m_flag & ~flag));
	}

	/// <summary>
	/// セッションフラグ
	/// </summary>
	public void SetSessionFlag(bool wait)
	{
		SetFlag(WaitSession, wait);
	}

	/// <summary>
	/// WebSocketフラグ
	/// </summary>
	public void SetWebSocketFlag(bool wait)
	{
		SetFlag(WaitWebSocket, wait);
	}

	/// <summary>
	/// ビジュアル表示
	/// </summary>
	private void SetVisible(bool visible)
	{
		// 表示タイミングで既にLoading表示中の場合は出さない
		if (!m_visible && Earth.LoadingView.IsDisp())
		{
			return;
		}

		// Reached only when already visible or no LoadingView is on screen. Otherwise m_visible
		// stays false and that view is left alone.
		if (m_visible != visible)
		{
			m_visible = visible;
			
			// SE/Visual
			if (m_visible)
			{
				Earth.LoadingView.DispImpl(true);
			}
			else
			{
				Earth.LoadingView.DispOff(false);
			}

			// 時間クリア
			m_timeView = 0;
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		// View時間更新（管理時間値で停止中も計測）
		if (m_visible)
		{
			// The view timer is reset on each show or hide, so ViewTimeMin counts from the most
			// recent change.
			m_timeView += RealTime.deltaTime;
		}
		
		// エラー中は表示を出しておく
		if (Earth.Dialog.isError)
		{
			SetVisible(true);
		}

		// 状態に寄って表示開始タイミング
		if (m_flag != 0)
		{
			// 表示無しの場合は、指定時間を超えたら表示開始
			if (!m_visible)
			{
				m_timeStart += RealTime.deltaTime;
			
				if (euiLoadingView.SessionViewStart <= m_timeStart)
				{
					SetVisible(true);
				}
			}
		}
		else
		{
			// 完了直後は表示を出しておく

			// 完了時間を更新しておく
			// * 該当値を超えて表示を継続したままＦＡ表示後に消える
			if (m_timeEnd < euiLoadingView.SessionViewEnd)
			{
				m_timeEnd += RealTime.deltaTime;
			}
			else
			{
				// During a Dialog error the view is never hidden here, matching the forced show
				// earlier in Update.
				if (!Earth.Dialog.isError)
				{
					// 最小表示
					if (m_visible && euiLoadingView.ViewTimeMin <= m_timeView)
					{
						SetVisible(false);
					}

					// 開始時間のリセット
					// * 最低時間に行ってから残留しているパターン（例：遅れて処理要求）の対応
					if (m_timeStart != 0)
					{
						m_timeStart = 0;
					}
				}
			}
		}
	}
}
