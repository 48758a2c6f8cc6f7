/*
 * Sequences the mission UI coroutines from SubPartyUI through three flag sets: requested stages
 * (m_updateTrg), finished stages (m_updateEnd) and the running stage (m_updateNow). Each public
 * call adds a request and calls UpdateMission, which favours Close/End over Start/Open. Start runs
 * only when both Start and Open are requested. Open runs after Start has finished and only in
 * mission scene mode. End runs only after Close has finished. OnEndUpdate moves the running stage
 * from requested to finished but does not call UpdateMission, so the next stage waits for the next
 * public call.
 */
using System.Collections;
using System.Collections.Generic;

public class euiMissionMng
{
	[System.Flags]
	public enum eFlag
	{
		None	= 0,		// なし.
		Start	= 1 << 0,	// ミッション開始.
		Open	= 1 << 1,	// バトル画面開く.
		Close	= 1 << 2,	// バトル画面閉じる.
		End		= 1 << 3,	// ミッション終了.
	}

    private eFlag m_updateTrg;
	/// <summary>
	/// Finished stages stay set until StartUpdate runs that stage again.
	/// </summary>
	private eFlag m_updateEnd;
	private eFlag m_updateNow;
	private IEnumerator m_update;
	private int m_partyNum;

	// コンストラクタ.
	public euiMissionMng()
	{
		m_updateTrg = eFlag.None;
		m_updateEnd = eFlag.None;
		m_updateNow = eFlag.None;
		m_update = null;
		m_partyNum = 0;
	}

	// 破棄.
	public void Unload()
	{
		StopUpdate();
	}

	// ミッション中か.
	public bool IsWorking()
	{
		return (m_updateTrg != eFlag.None || m_update != null);
	}

	// ミッションは終了処理に入ったか.
	public bool IsEndWorking()
	{
		return IsFlag(m_updateEnd, eFlag.End);
	}

	// ミッション開始のトリガー.
	public void StartMission()
	{
		AddFlag(ref m_updateTrg, eFlag.Start);
		UpdateMission();
	}

	// ミッションにおけるバトル画面を開く.
	public void OpenBattleWindow( int partyNum )
	{
		m_partyNum = partyNum;
		AddFlag(ref m_updateTrg, eFlag.Open);
		UpdateMission();
	}

	// バトルの終了.
	public void CloseBattleWindow( int partyNum )
	{
		m_partyNum = partyNum;
		AddFlag(ref m_updateTrg, eFlag.Close);
		// A close request cancels pending or running start/open work before scheduling.
		StopStartOrOpen();
		UpdateMission();
	}

	// ミッションの終了.
	public void EndMission()
	{
		AddFlag(ref m_updateTrg, eFlag.End);
		StopStartOrOpen();
		UpdateMission();
	}

	// ミッションの更新.
	public void UpdateMission()
	{
		if( IsFlag(m_updateTrg, eFlag.Close) || IsFlag(m_updateTrg, eFlag.End) )
		{
			if( !IsFlag(m_updateEnd, eFlag.Close) )
			{
				if( IsFlag(m_updateTrg, eFlag.Close) )
				{
					StartUpdate( eFlag.Close, SubPartyUI.CloseBattleWindow( m_partyNum, OnEndUpdate ) );
				}
			}
			else if( IsFlag(m_updateTrg, eFlag.End) )
			{
				StartUpdate( eFlag.End, SubPartyUI.EndMission( OnEndUpdate ) );
			}
		}
		else if( IsFlag(m_updateTrg, eFlag.Open) || IsFlag(m_updateTrg, eFlag.Start) )
		{
			if( !IsFlag(m_updateEnd, eFlag.Start) )
			{
				// E.g. StartMission alone does nothing. A later OpenBattleWindow(2) runs
				// StartMission with party 2, leaving Open requested for the next call once Start
				// has finished.
				if( IsFlag(m_updateTrg, eFlag.Start) && IsFlag(m_updateTrg, eFlag.Open) )
				{
					StartUpdate( eFlag.Start, SubPartyUI.StartMission( m_partyNum, OnEndUpdate ) );
				}
			}
			else if( IsFlag(m_updateTrg, eFlag.Open) )
			{
				if( Earth.UI.SceneMode == eUISceneMode.Mission )
				{
					Earth.LoadingView.DispOff();
					// エフェクトで画面を白く.
					nguiMng.instance.FadeTo( false, 0, 0f, 0.375f );

					StartUpdate( eFlag.Open, SubPartyUI.OpenBattleWindow( m_partyNum, OnEndUpdate ) );
				}
			}
		}
	}

	// 更新の開始.
	private void StartUpdate( eFlag flag, IEnumerator update )
	{
		// Stopping marks the previously running stage finished; the new stage's flags are then
		// cleared from both sets.
		StopUpdate();
		RemoveFlag(ref m_updateTrg, flag);
		RemoveFlag(ref m_updateEnd, flag);
        m_updateNow = flag;
        m_update = update;
		CoroutineMng.Start( m_update );
    }
    
	// 更新の停止.
	private void StopUpdate()
	{
		// stopしても次のコルーチンが呼ばれないので、このfunc内で終了扱いの処理を行う
		if( m_update != null )
		{
			CoroutineMng.Stop( m_update );
			m_update = null;
		}
		// With nothing running m_updateNow is None, so this changes no flags.
		OnEndUpdate();
    }

    // 更新が終了したことを設定.
    private void OnEndUpdate()
    {
		m_update = null;
		RemoveFlag(ref m_updateTrg, m_updateNow);
		AddFlag(ref m_updateEnd, m_updateNow);
        m_updateNow = eFlag.None;
	}

	// フラグを持っているか.
	private bool IsFlag( eFlag flags, eFlag flag )
	{
		return ((flags & flag) == flag);
	}

	// フラグを削除.
	private void RemoveFlag( ref eFlag flag, eFlag remove )
	{
		// Subtracting the masked bits clears them. E.g. Start|Open (3) minus (3 & Start) = 2,
		// which is Open.
		flag -= (flag & remove);
	}

	// フラグを追加.
	private void AddFlag( ref eFlag flag, eFlag add )
	{
		flag |= add;
	}
	
	// 状態の打ち消し.
	private void StopStartOrOpen()
	{
		// 「はじめる」「たたかう」以外も持っていたら「終了」か「中断」を開始してるので、
		// それが始まっていたら「はじめる」「たたかう」の処理を消す.
		RemoveFlag( ref m_updateTrg, eFlag.Start );
		RemoveFlag( ref m_updateTrg, eFlag.Open );
		// A running Start or Open is stopped, which through OnEndUpdate also records it as
		// finished.
		if( IsFlag(m_updateNow, eFlag.Start) ||
			IsFlag(m_updateNow, eFlag.Open)
		)
		{
			StopUpdate();
		}
	}
}
