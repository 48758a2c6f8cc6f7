/*
 * Game-over scene for one party, run in two stages. In the preload stage, SceneMain calls
 * initialize(false), which loads the Destruct_UI prefab hidden and wires the give-up and revive
 * buttons. In the open stage, InitializeAndOpen requests a recommended item list from the server,
 * fills a four-column scrolling grid once and shows the window. Each button opens a GiveupMenu
 * confirmation. A confirmed choice records its type and closes the window, and when the close
 * animation ends, OnGameOverUICloseAction receives that type before the scene ends. The static
 * GameOver class reuses the scene and checks partyNum before it closes or unloads anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.Battle;
using Earth.Battle.Extentions;


using Earth.Battle.LuaEvent;
using Earth.BattleUI;
public class euiBattleGameOver : euiScene
{
	public int partyNum;
	public Action<int> OnGameOverUICloseAction;

	// ゲームオーバーUI
	private readonly float GameOverUIWindowHeightOffset = -197f;
	private readonly string GameOverUIName = "Destruct_UI";
	private readonly string GiveupBtnPath = "Revive_Offset/Btn_GiveUp";
	private readonly string UseGemReviveBtnPath = "Revive_Offset/Btn_Revive";
	private readonly string GameOverUINoItemFoundLabelPath = "Destruct_Item_Offset/NoItem_Label";
	private readonly string GameOverUIMessagePath = "Revive_Offset/Mes Label01";

	private nguiObject gameOverUI;
	private Transform gameOverUITrans;

	// 入手したアイテムのリスト
	private nguiListPanel findTreasureListUI;

	// アイテムのアイコン
	private List<BattleTreasureListItem> itemIconList;
	// このUIがエラーを返したか
	private bool isError;
	/// <summary>
	/// Holds GameOver.TypeGiveup or TypeRevive once a choice is confirmed. It stays 0 if the window
	/// closes another way, such as through GameOver.Close, and neither CheckRevive nor CheckGiveup
	/// matches 0.
	/// </summary>
	private int closeUICallbackType
	{
		get ;
		set ;
	}

	public override int loadPriority { get { return 10; } }

	protected override IEnumerator SceneMain()
	{
		isInit = false;
		isError = false;

		yield return StartCoroutine(initialize(false));
		// A failed load has already ended the scene, so isInit stays false.
		if (isError) yield break;

		isInit = true;
	}

	public void InitializeAndOpen()
	{
		StartCoroutine(initialize(true));
	}

	public void Close()
	{
		DispOff();
	}

	private IEnumerator initialize(bool withOpen)
	{
		// ゲームオーバーUI設定
		if (gameOverUI == null)
		{
			gameOverUI = LoadObject(GameOverUIName);
			if (!gameOverUI.isLoaded)
				yield return WaitLoadObject(gameOverUI);


			if (gameOverUI.isError)
			{
				isError = true;
				EndScene();
				yield break;
			}

			gameOverUITrans = gameOverUI.Instantiate(m_transform).transform;

			uiUtil.InitAnim(gameOverUITrans, null, new string[] { "idle_out", "open", "close" });
			uiUtil.RegisterAnimCallBack(gameOverUITrans, OnPauseUIAnimCallback);

			euiButton.AddTouchEvent(gameOverUITrans, GiveupBtnPath, OnTouchGiveupButton);

			euiButton.AddTouchEvent(gameOverUITrans, UseGemReviveBtnPath, OnTouchUseGemReviveButton);
			euiButton.SetBackButton(gameOverUITrans, GiveupBtnPath);
			uiUtil.SetActive(gameOverUI, false);
		}

		// Resetting m_visible lets the next SetVisible(true) pass its equality check and play the
		// open animation.
		m_visible = false;

		if (withOpen == false)
		{
			yield break;
		}

		// ゲームオーバー推奨アイテムリスト取得
		CommData conndef = SingletonMonoBehaviour<SessionMng>.instance.API_DungeonItemRecomDeed(SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum).info.config);

		// Polls once per frame until the request finishes, whether or not it succeeded.
		while (true)
		{
			if (!conndef.IsConnecting())
			{
				break;
			}

			yield return 0;
		}

		// A failed request ends the scene without showing it, so OnGameOverUICloseAction is not
		// called on this path.
		if(!conndef.IsSuccess())
		{
			isError = true;
			EndScene();
			yield break;
		}

		// The grid is built only on the first open; a later open keeps the existing items and
		// ignores the new response.
		if ((findTreasureListUI == null) && (itemIconList == null))
		{
			findTreasureListUI = createList();
			itemIconList = new List<BattleTreasureListItem>();

			foreach (infoItem2 item in SessionUtil.JsonToInfoItem2List(conndef))
			{
				addItemToList2(findTreasureListUI, item);
			}
		}

		// アイテムなし表示
		if ((findTreasureListUI != null) && (findTreasureListUI.Count == 0))
		{
			uiUtil.SetActive(gameOverUITrans, GameOverUINoItemFoundLabelPath, true);
		}
		else
		{
			uiUtil.SetActive(gameOverUITrans, GameOverUINoItemFoundLabelPath, false);
		}

		Disp();

		yield break;
	}

	private BattleTreasureListItem addItemToList2(nguiListPanel list, infoItem2 info)
	{
		BattleTreasureListItem itemIcon = new BattleTreasureListItem(this, info);

		// The list panel takes the icon's object and bounds, and itemIconList keeps the wrapper so
		// FinalizeScene can dispose of it.
		list.Add(itemIcon.treasureItem, itemIcon.bounds);
		itemIconList.Add(itemIcon);

		return itemIcon;
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(gameOverUI);
	}

	protected override void SetVisible(bool visible)
	{
		if (visible == m_visible) return;

		m_visible = visible;

		if (visible)
		{
			uiUtil.SetActive(gameOverUI, true);
			uiUtil.PlayAnim(gameOverUITrans, "open");
		}
		else
		{
			if (findTreasureListUI != null) findTreasureListUI.DispOff();
			// The progress bar slides out on close and back in on "open" (see
			// OnPauseUIAnimCallback), but only while a battle is running.
			if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattle) SubPartyUI.SlideOutProgressBar(partyNum);
			uiUtil.PlayAnim(gameOverUITrans, "close");
		}
	}

	protected override void FinalizeScene()
	{
		if (itemIconList != null)
		{
			itemIconList.Dispose();
			itemIconList = null;
		}

		// リストをアンロード
		if(findTreasureListUI != null)
		{
			findTreasureListUI.Unload();
			findTreasureListUI = null;
		}

		// オブジェクトをアンロード
		UnloadObject(ref gameOverUI);
		gameOverUITrans = null;
	}

	private void OnTouchGiveupButton(GameObject obj)
	{
		uiUtil.SetColliderEnabled(m_transform, false);
		// Colliders stay off while the confirmation is up. Cancelling turns them back on;
		// confirming leaves them off through the close.
		GiveupMenu.OpenGiveup(partyNum, (bool isCancel) =>
		{
			if (isCancel == false)
			{
				closeUICallbackType = GameOver.TypeGiveup;
				Close();
			}
			else
			{
				uiUtil.SetColliderEnabled(m_transform, true);
			}
		});
	}

	private void OnTouchUseGemReviveButton(GameObject obj)
	{
		uiUtil.SetColliderEnabled(m_transform, false);
		GiveupMenu.OpenRevive(partyNum, (bool isCancel) =>
		{
			if (isCancel == false)
			{
				closeUICallbackType = GameOver.TypeRevive;
				Close();
			}
			else
			{
				uiUtil.SetColliderEnabled(m_transform, true);
			}
		});
	}

	// ゲームオーバーUI: アニメーションコールバック
	private void OnPauseUIAnimCallback(GameObject sender, string tag)
	{
		if (tag == "close")
		{
			uiUtil.SetActive(gameOverUI, false);

			// UIが持っている独自のシーケンスをコールバック
			if (OnGameOverUICloseAction != null)
			{
				// The callback runs before EndScene, so it still receives the recorded choice
				// type.
				OnGameOverUICloseAction(closeUICallbackType);
			}

			EndScene();
		}
		else if (tag == "open")
		{
			// ゲームオーバーUIはなんか専用のサウンドをつけよう
			SingletonMonoBehaviour<SoundMng>.instance.playTypingSE = true;
			SingletonMonoBehaviour<SoundMng>.instance.playTypingSEId = "seKAIWA_HIGH";

			// システム差し替えメッセージ
			uiUtil.SetLabelMsg(gameOverUITrans, GameOverUIMessagePath, "SYS_GAMEOVER_MESSAGE");

			if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattle) SubPartyUI.SlideInProgressBar(partyNum);
		}
	}

	// ゲームオーバーUI グリッド生成
	private nguiListPanel createList()
	{
		nguiListInfo info = new nguiListInfo();

		info.clipRange = new Vector4(0f, -92f, 474f, 136f);
		info.xNum = 4;
		info.softness = Vector2.zero;
		info.movement = eNguiListMovement.Vertical;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.sortByIndex = true;
		info.fitItem = false;
		info.scrollBar = true;
		info.scrollBarScale = 1f;

		nguiListPanel list = ListUI.Create("FindItemList", m_transform, info, renderQueue + 50);

		// The list is built with renderQueue + 50 and has its colliderDepth set to 0.
		list.colliderDepth = 0;

		return list;
	}
}

namespace Earth.BattleUI
{
	public static class GameOver
	{
		public static readonly int TypeRevive = 1;
		public static readonly int TypeGiveup = 2;
		public static void Preload(int partyNum)
		{
			euiBattleGameOver scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleGameOver>();
			scene.partyNum = partyNum;
			scene.StartScene();
		}

		public static void Unload(int partyNum)
		{
			euiBattleGameOver gameOverScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleGameOver>();
			if (gameOverScene == null) return;
			// Requests for a different party are ignored, so one party cannot unload another
			// party's window.
			if (gameOverScene.partyNum != partyNum) return;
			gameOverScene.EndScene();
		}

		// ゲームオーバーUIを開く（先行ロードがあれば、そちらを使う）
		public static void Open(int partyNum, Action<int> onGameOverUICloseAction)
		{
			euiBattleGameOver gameOverScene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleGameOver>();
			gameOverScene.partyNum = partyNum;
			gameOverScene.OnGameOverUICloseAction = onGameOverUICloseAction;
			gameOverScene.InitializeAndOpen();
			return;
		}

		public static void Close(int partyNum)
		{
			euiBattleGameOver gameOverScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleGameOver>();
			if (gameOverScene == null) return;
			// Closing only acts when the window is active and belongs to the requested party.
			if (gameOverScene.IsActive() == false) return;
			if (gameOverScene.partyNum != partyNum) return;

			gameOverScene.Close();
		}

		public static void ForceClose(int partyNum)
		{
			euiBattleGameOver gameOverScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleGameOver>();
			if (gameOverScene == null) return;
			if (gameOverScene.IsActive() == false) return;
			if (gameOverScene.partyNum != partyNum) return;

			// With the callback cleared, the close animation ends the scene without reporting any
			// choice.
			gameOverScene.OnGameOverUICloseAction = null;
			gameOverScene.Close();
		}

		public static bool CheckRevive(int callbackType)
		{
			return (callbackType == TypeRevive);
		}

		public static bool CheckGiveup(int callbackType)
		{
			return (callbackType == TypeGiveup);
		}
	}
}
