/*
 * Confirmation scene whose prefab holds two panels, give-up and revive, and opens with only the
 * panel matching openUIType. Each initialize pass fetches the user's gem balance and positions the
 * window. The first pass also loads and wires the prefab. When opening, a pass shows the balance
 * and the chosen panel. The cancel and give-up buttons close the window with a cancel flag. The
 * revive button runs a coroutine: if gems are short it offers the gem shop and refreshes the
 * balance; otherwise it restores saved HP and skill gauges, sends a revive request for the current
 * mode and applies the cost. When the close animation ends, OnGiveupUICloseAction receives the
 * cancel flag and the scene ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Earth.BattleUI;
public class euiBattleGiveup : euiScene
{
	public int partyNum;
	public Action<bool> OnGiveupUICloseAction;

	private readonly float GiveupUIWindowHeightOffset = 228f;
	private readonly string GiveupUIName = "GiveUp_UI";

	// どちらのウィンドウを開いていて
	private int openUIType;

	/// <summary>
	/// Set by Close: true for either cancel button, false for give-up or a completed revive. It is
	/// reported to OnGiveupUICloseAction.
	/// </summary>
	private bool cancelClose;

	// どちらのUIも
	private nguiObject giveupUI;
	private Transform giveupUITrans;

	// リバイブ用UI
	private readonly string ReviveWindowRoot = "GiveUp_Offset1";
	private readonly string PATH_ReviveBtn = "Btn_Plus";
	private readonly string PATH_ReviveCancelBtn = "Btn_GiveUp01";
	private readonly string PATH_ReviveTextLabel = "Giveup_Label02";
	private readonly string PATH_ReviveUserJemCountLabel = "Icon_Item/Jem_Label01";
	private Transform reviveWindowTrans;

	// ギブアップ用UI
	private readonly string PATH_GiveupWindowRoot = "GiveUp_Offset2";
	private readonly string PATH_GiveupBtn = "Btn_GiveUp02";
	private readonly string PATH_GiveupCancelBtn = "Btn_GiveUp01";
	private readonly string PATH_GiveupTitleText = "Giveup_Label03";
	private readonly string PATH_GiveupText = "Giveup_Label02";
	private readonly string PATH_GiveupCharengeText = "Giveup_Label01";
	private Transform giveupWindowTrans;

	// このUIがエラーを返したか
	private bool isError;

	// ジェム情報
	private commGemInfo gemInfo;

	public override int loadPriority { get { return 10; } }

	protected override IEnumerator SceneMain()
	{
		isInit = false;
		isError = false;

		yield return StartCoroutine(initialize(false));
		if (isError) yield break;

		isInit = true;
	}

	public void InitializeAndOpenGiveup()
	{
		openUIType = GiveupMenu.TypeGiveup;
		StartCoroutine(initialize(true));
	}

	public void InitializeAndOpenRevive()
	{
		openUIType = GiveupMenu.TypeRevive;
		StartCoroutine(initialize(true));
	}

	public void Close(bool isCancel)
	{
		cancelClose = isCancel;
		DispOff();
	}

	private IEnumerator initialize(bool withOpen)
	{
		isError = false;

		// Starts from a fresh record so gemInfo is never null, even if the balance request below
		// fails.
		gemInfo = new commGemInfo();
		CommData conn = SingletonMonoBehaviour<SessionMng>.instance.UserVcDetail(null);
		while (conn.IsConnecting())
		{
			yield return 0;
		}

		if (conn.IsSuccess())
		{
			gemInfo = SessionUtil.JsonToUserVcDetail(conn);
		}

		// リバイブUIの画面調整
		float screenScale = euiBattleWindow.WindowScale;
		m_transform.localScale = Vector3.one * screenScale;
		// The offset scales with the window. For example, WindowScale 0.5 places the window 114
		// units up (228 × 0.5).
		m_transform.localPosition = new Vector3(0f, GiveupUIWindowHeightOffset * screenScale, 0f);

		// リバイブUI設定
		if (giveupUI == null)
		{
			giveupUI = LoadObject(GiveupUIName);
			if (!giveupUI.isLoaded)
				yield return WaitLoadObject(giveupUI);
			
			if (giveupUI.isError)
			{
				isError = true;
				EndScene();
				yield break;
			}

			giveupUITrans = giveupUI.Instantiate(m_transform).transform;

			giveupWindowTrans = giveupUITrans.FindChild(PATH_GiveupWindowRoot);
			reviveWindowTrans = giveupUITrans.FindChild(ReviveWindowRoot);
			uiUtil.InitAnim(giveupUITrans, null, new string[] { "idle_out", "open", "close" });
			uiUtil.RegisterAnimCallBack(giveupUITrans, OnGiveupUIAnimCallback);

			euiButton.AddTouchEvent(giveupWindowTrans, PATH_GiveupBtn, OnTouchGiveupButton);
			euiButton.AddTouchEvent(giveupWindowTrans, PATH_GiveupCancelBtn, OnTouchGiveupCancelButton);
			euiButton.SetBackButton(giveupWindowTrans, PATH_GiveupCancelBtn);
			uiUtil.SetLabelMsg(giveupWindowTrans, PATH_GiveupTitleText, "SYS_BTL_GIVEUP_TITLE_TEXT");
			uiUtil.SetLabelMsg(giveupWindowTrans, PATH_GiveupText, "SYS_BTL_GIVEUP_TEXT");
			uiUtil.SetLabelMsg(giveupWindowTrans, PATH_GiveupCharengeText, "SYS_BTL_GIVEUP_CHALENGE_TEXT");

			euiButton.AddTouchEvent(reviveWindowTrans, PATH_ReviveBtn, OnTouchReviveButton);
			euiButton.AddTouchEvent(reviveWindowTrans, PATH_ReviveCancelBtn, OnTouchReviveCancelButton);
			euiButton.SetBackButton(reviveWindowTrans, PATH_ReviveCancelBtn);

			// The revive cost is inserted and its text set only when the prefab is first loaded,
			// so later opens reuse that text.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("BATTLE_REVIVE_JEM_CNT", 0));
			uiUtil.SetLabelMsg(reviveWindowTrans, PATH_ReviveTextLabel, "SYS_GAMEOVER_REVIVE_TEXT");

			uiUtil.SetActive(giveupUI, false);
		}

		// Resetting m_visible lets the next SetVisible(true) pass its equality check and play the
		// open animation.
		m_visible = false;

		if (withOpen == false)
		{
			yield break;
		}

		// The gem label is refreshed on every open from the balance fetched above.
		uiUtil.SetLabelNum(reviveWindowTrans, PATH_ReviveUserJemCountLabel, gemInfo.hasCoins);

		activeWindow(true);
		Disp();
	}

	private void activeWindow(bool isActive)
	{
		// Only the panel matching openUIType is activated, and activeWindow(false) would hide both
		// panels.
		bool isActiveGiveup = (GiveupMenu.CheckGiveup(openUIType) && isActive);
		bool isActiveRevive = (GiveupMenu.CheckRevive(openUIType) && isActive);

		uiUtil.SetActive(reviveWindowTrans, isActiveRevive);
		uiUtil.SetActive(giveupWindowTrans, isActiveGiveup);
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(giveupUI);
	}

	protected override void SetVisible(bool visible)
	{
		if (visible == m_visible) return;

		m_visible = visible;

		if (visible)
		{
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
			uiUtil.SetActive(giveupUI, true);
			uiUtil.PlayAnim(giveupUITrans, "open");
		}
		else
		{
			// Colliders go off first, so no button fires during the close animation.
			uiUtil.SetColliderEnabled(m_transform, false);
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
			uiUtil.PlayAnim(giveupUITrans, "close");
		}
	}

	protected override void FinalizeScene()
	{
		// オブジェクトをアンロード
		UnloadObject(ref giveupUI);
		giveupUITrans = null;
		giveupWindowTrans = null;
		reviveWindowTrans = null;
	}

	private void OnTouchGiveupButton(GameObject obj)
	{
		Close(false);
	}

	private void OnTouchGiveupCancelButton(GameObject obj)
	{
		Close(true);
	}

	private void OnTouchReviveButton(GameObject obj)
	{
		CoroutineMng.Start(cor_AddGemAndTouchReviveButton());
	}

	private void OnTouchReviveCancelButton(GameObject obj)
	{
		Close(true);
	}

	private IEnumerator cor_AddGemAndTouchReviveButton()
	{
		uiUtil.SetColliderEnabled(m_transform, false);

		// ジェム補充
		if (SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("BATTLE_REVIVE_JEM_CNT", 0) > gemInfo.hasCoins)
		{
			bool isOpenDialog = true;
			bool isBuy = false;
			Earth.Dialog.Disp("SYS_BTL_REVIVE_JEM_IS_LOW", "SYS_YES", "SYS_NO", (ok) =>
			{
				isOpenDialog = false;
				isBuy = ok;
			});
			while (isOpenDialog) yield return 0;

			if (isBuy)
			{
				isOpenDialog = true;

				Earth.GemShop.Open(() =>
				{
					isOpenDialog = false;
					SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStatus>();
					SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStamina>();
				});

				while (isOpenDialog) yield return null;

				// 复活界面
				if (openUIType == GiveupMenu.TypeRevive)
				{
					// Only the revive panel shows a balance, so the refresh is limited to it.
					CommData conn = SingletonMonoBehaviour<SessionMng>.instance.UserVcDetail(null);
					while (conn.IsConnecting())
					{
						yield return 0;
					}

					if (conn.IsSuccess())
					{
						gemInfo = SessionUtil.JsonToUserVcDetail(conn);
						uiUtil.SetLabelNum(reviveWindowTrans, PATH_ReviveUserJemCountLabel, gemInfo.hasCoins);
					}
				}
			}

			// No revive happens in this pass; the player must tap revive again with the new
			// balance.
			uiUtil.SetColliderEnabled(m_transform, true);
			yield break;
		}

		SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
		workObject[] friends = party.GetFriendworks();

		// HPを最大化
		for (int i = 0; i < SubResumeParty.instance.hp.Length; i++)
		{
			// friends shares positions with the saved hp array, and empty slots keep their saved
			// HP.
			if (friends[i] != null)
				SubResumeParty.instance.hp[i] = friends[i].maxhp;
		}

		// スキルをリチャージ
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < euiBattleChara.SkillNumMax; j++)
			{
				// Player gauges for the first four slots are set to int.MaxValue, while the enemy
				// gauges below are reset to 0.
				SubResumeParty.instance.skillGauge[i].skillGaugeChargedTime[j] = int.MaxValue;
			}
		}

		for (var i = 0; i < SubResumeParty.instance.enemySkillGauge.Length; i++)
		{
			SubResumeParty.instance.enemySkillGauge[i].skillGaugeChargedTime = 0f;
		}

		// 全滅フラグを折る
		SubResumeParty.instance.isAllDead = false;

		// Serialised after the edits above, so the request carries the restored HP, gauges and
		// cleared wipe flag.
		string resumeData = SubResumeParty.instance.ToBase64();

		SessionData_Mission sessionData = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;

		// セッション処理を行う
		CommData comm = null;
		// In a multiplayer dungeon, only the host sends a request, and that request carries no
		// resume data. A solo dungeon and the field both send resumeData.
		if (sessionData.isDungeon)
		{
			if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == true)
			{
				PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
				if (host != null && host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode())
				{
					comm = sessionData.API_ExplorationMultiReturnalive();
				}
			}
			else
			{
				comm = sessionData.API_ExplorationDungeonReturnalive(resumeData);
			}
		}
		else
		{
			comm = sessionData.API_ExplorationFieldReturnalive(resumeData);
		}

		// comm is null for a non-host multiplayer player, so there is nothing to wait for.
		if (comm != null)
		{
			while (comm.IsConnecting())
			{
				yield return 0;
			}
		}

		// The revive cost is applied locally as a negative count after the request has finished.
		SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0002", -(SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("BATTLE_REVIVE_JEM_CNT", 0)), 0);

		uiUtil.SetColliderEnabled(m_transform, true);

		// Closing with false reports the revive as a choice rather than a cancel.
		Close(false);
	}

	private void OnGiveupUIAnimCallback(GameObject sender, string tag)
	{
		if (tag == "close")
		{
			uiUtil.SetActive(giveupUI, false);

			// UIが持っている独自のシーケンスをコールバック
			if (OnGiveupUICloseAction != null)
			{
				// The callback runs before EndScene and receives the flag that Close stored.
				OnGiveupUICloseAction(cancelClose);
			}

			EndScene();
		}
	}
}
