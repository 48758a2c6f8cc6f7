/*
 * Announces a party member's disconnection through the shared dialog, then ends after a short
 * timeout or a tap. The static Disconnect class opens the notice with one or two names and ends
 * every open notice. SceneMain waits until no other dialog is showing. It ends early if party 1 is
 * missing or its mission is already over. Otherwise it picks the member or leader message, shows
 * it and starts AutoClose. isInit is true while this scene's dialog is up. The dialog callback
 * clears it, and the same flag drives IsActive and the auto-close loop.
 */
using System.Collections;
using UnityEngine;

using Earth.BattleUI;

// ステートアクションエディタ：切断発生時ウインドウ

public class euiBattleDisconnect : euiScene
{
	public string disconnectName;
	public string newLeaderName;

	private IEnumerator m_AutoClose;
	private bool m_touchOK;

	protected override IEnumerator SceneMain()
	{
		m_visible = true;
		isInit = false;
		m_touchOK = false;

		// Waits frame by frame until no other dialog is showing; a dialog error ends the scene
		// instead of waiting forever.
		while (Earth.Dialog.IsDisp() || Earth.Dialog.isError)
		{
			if (Earth.Dialog.isError)
			{
				EndScene();
				yield break;
			}

			yield return null;
		}

		SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
		if (party == null)
		{
			EndScene();
			yield break;
		}

		// クリア後の場合、切断報告ウィンドウを表示しない。
		if (party.isAfterMission)
		{
			EndScene();
			yield break;
		}

		var msg = "SYS_MULTI_DISCONNECT_MEMBER";
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name", disconnectName);

		// A non-null newLeaderName switches to the leader variant, which also fills the name2
		// placeholder.
		if (newLeaderName != null)
		{
			msg = "SYS_MULTI_DISCONNECT_LEADER";
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("name2", newLeaderName);
		}

		isInit = true;

		Earth.Dialog.Disp(msg, delegate(bool yes)
		{
			// Clearing isInit stops the AutoClose loop on its next frame, which then ends the
			// scene.
			isInit = false;
		});

		StartAutoClose();
	}

	protected override void FinalizeScene()
	{
		m_touchOK = false;
		StopAutoClose();

		// isInit is still true only if this scene's dialog has not called back yet, so the dialog
		// is closed here and the flag cleared.
		if (isInit && Earth.Dialog.IsDisp())
		{
			Earth.Dialog.DispOff();
			isInit = false;
		}
	}

	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;

			// あまり良い実装ではない
			if (!visible) EndScene();
		}
	}

	public override bool IsActive()
	{
		return isInit;
	}

	private void StartAutoClose()
	{
		if (m_AutoClose != null)
		{
			StopAutoClose();
		}

		m_AutoClose = AutoClose();
		CoroutineMng.Start(m_AutoClose);
	}

	private void StopAutoClose()
	{
		if (m_AutoClose != null)
		{
			CoroutineMng.Stop(m_AutoClose);
		}

		m_AutoClose = null;
	}

	private IEnumerator AutoClose()
	{
		float time = 0f;
		// For example, a member-only notice closes after 1.5 seconds and a leader notice after 2.5
		// seconds.
		float limittime = 1.5f;
		if (newLeaderName != null) limittime += 1f;

		while (isInit && (time < limittime))
		{
			yield return null;

			time += Time.deltaTime;

			// Until 0.2 seconds have passed, OnFallThroughPress ignores presses.
			if (!m_touchOK && time > 0.2f)
			{
				m_touchOK = true;
			}
		}
		// Reached on timeout, or once isInit has been cleared by the dialog callback or by
		// FinalizeScene.
		EndScene();
	}

	public override void OnFallThroughPress(bool isDown)
	{
		if (isDown && m_touchOK)
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND");
			EndScene();
		}
	}
}

namespace Earth.BattleUI
{
	public static class Disconnect
	{
		public static void Open(string memberName)
		{
			euiBattleDisconnect disconnect = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleDisconnect>();
			disconnect.disconnectName = memberName;
			disconnect.newLeaderName = null;
			disconnect.StartScene();
		}

		public static void Open(string disconnectName, string newLeaderName)
		{
			euiBattleDisconnect disconnect = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleDisconnect>();
			disconnect.disconnectName = disconnectName;
			disconnect.newLeaderName = newLeaderName;
			disconnect.StartScene();
		}

		public static void Close()
		{
			euiBattleDisconnect disconnect;
			// Calls EndScene on whatever GetScene returns until it returns null, so several
			// stacked notices all end.
			while ((disconnect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleDisconnect>()) != null)
			{
				disconnect.EndScene();
			}
		}
	}
}
