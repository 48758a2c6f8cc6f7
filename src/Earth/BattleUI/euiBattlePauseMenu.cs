/*
 * Loads and shows the battle pause window, with a resume button and a give-up button, for one
 * party number. The static PauseMenu class finds or adds the euiBattlePauseMenu scene through
 * nguiMng, and initialize instantiates the prefab hidden, wires its buttons and, when opening,
 * activates it and plays "open". The animation callback finishes each transition: "open" enables
 * the resume button and touches (or closes at once if DontOpen is set), and "close" deactivates
 * the UI and ends the scene. FinalizeScene then unloads assets and reports through
 * OnPauseUICloseAction whether the player retired.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;
using Earth.Battle;
using Earth.Battle.Extentions;
using Earth.BattleUI;

/// <summary>
/// バトル中の一時停止メニュー表示クラス
/// </summary>
public class euiBattlePauseMenu : euiScene
{
	#region 定数定義
	private readonly float UIOffsetY = 28;

	/// <summary>
	/// Asset name passed to LoadObject; the path constants are relative to the instantiated
	/// prefab's transform.
	/// </summary>
	private readonly string PauseUIName = "Stop_Window_UI";
	private readonly string PauseUIGiveupBtnPath = "Offset/Stop_Win/Giveup_set/Btn_GiveUp";
	private readonly string PauseUIPauseBtnPath = "Offset/Btn_Pause";
	private readonly string PauseUINoItemFoundLabelPath = "Offset/Stop_Win/Label_win_title/NoItem_Label";
	#endregion

	public int partyNum;
	public Action<bool> OnPauseUICloseAction;

	private nguiObject pauseUI;
	private Transform pauseUITrans;
	private nguiListPanel findTreasureListUI;
	private List<Earth.Battle.BattleTreasureListItem> itemIconList;

	/// <summary>
	/// False while the open or close animation runs; only the "open" animation callback sets it
	/// true, and PauseMenu.IsOpened reads it.
	/// </summary>
	public bool m_isOpened { get; private set; }
	public override int loadPriority { get { return 10; } }

	private bool isError;	// 読み込みエラーの可能性を示す

	/// <summary>
	/// Set only when the give-up dialog is confirmed; FinalizeScene passes it to
	/// OnPauseUICloseAction.
	/// </summary>
	private bool isRetire;

	#region スクリプトで直接描画したデコレーション文字列用表示パス定数 (11/20実装分)
	private readonly string PATH_PauseUIPauseDecoFont = "Offset/Stop_Win/Icon_Stop";
	private readonly string PATH_ResumeBtn = "Offset/Btn_Resume";
	private readonly string PATH_ResumeBtnLabel = "Offset/Btn_Resume/Label";
	#endregion
	#region 再開ボタンの更新用プロパティ
	/// <summary>
	/// Cached look of the resume button, so UpdateResumeButton restyles only on a change; starting
	/// true makes the first UpdateResumeButton(false) in InitializeResumeButton actually apply the
	/// disabled look.
	/// </summary>
	private bool validResumeButton = true;
	#endregion

	/// <summary>
	/// Builds the UI without opening it, and sets isInit only when no load error was flagged.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		isError = false;

		yield return StartCoroutine(this.initialize(false));

		if (isError) { yield break; }

		isInit = true;
	}

	/// <summary>
	/// Used by PauseMenu.Open: the UI is built and then shown at the end of the same coroutine.
	/// </summary>
	public void InitializeAndOpen()
	{
		StartCoroutine(this.initialize(true));
	}

	/// <summary>
	/// Closes this party's game-over display, then hides this scene; the scene itself ends in
	/// OnPauseUIAnimCallback when the "close" animation reports.
	/// </summary>
	public void Close()
	{
		Earth.BattleUI.GameOver.Close(partyNum);
		this.DispOff();
	}

	private IEnumerator initialize(bool withOpen)
	{
		#region UIパーツの読込
		var dict = new Dictionary<string, object>()
		{
			{ PauseUIName, LoadObject(PauseUIName) },
		};

		// Waits for every object loaded above.
		while (!IsLoadedObject(dict[PauseUIName] as nguiObject)) { yield return null; }

		// エラーがあった場合は外から StartCoroutine() するので、ここで stopCoroutine は実行しない
		if (isError)
		{
			yield break;
		}
		#endregion

		#region UIイメージの配置と初期化
		pauseUI = dict[PauseUIName] as nguiObject;
		GameObject pauseUIObj = pauseUI.Instantiate(m_transform);
		pauseUITrans = pauseUIObj.transform;
		// Animation events tagged "open" and "close" arrive in OnPauseUIAnimCallback, which
		// finishes each transition.
		uiUtil.RegisterAnimCallBack(pauseUITrans, OnPauseUIAnimCallback);
		// Kept inactive while buttons and textures are set up, then, when opening, activated and
		// animated in one step below.
		uiUtil.SetActive(pauseUI, false);
		#endregion

		#region UIパーツの個別初期化
		// During a battle the sub-party progress bar slides out while the window opens, and the
		// "open" animation callback slides it back in.
		if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattle)
		{
			SubPartyUI.SlideOutProgressBar(partyNum);
		}
		euiButton.SetSE(pauseUITrans, PauseUIPauseBtnPath, SE.tap_close);
		euiButton.SetSE(pauseUITrans, PauseUIGiveupBtnPath, SE.tap_open);
		// The Resume_set group inside the window is hidden; the resume button in use is the one at
		// PATH_ResumeBtn, set up by InitializeResumeButton.
		uiUtil.SetActive(pauseUITrans, "Offset/Stop_Win/Resume_set", false);
		euiButton.SetSE(pauseUITrans, "Offset/Stop_Win/Resume_set/Btn_Resume", SE.tap_close);

		euiButton.AddTouchEventOnce(pauseUITrans, PauseUIGiveupBtnPath, OnTouchGiveupButton);
		euiButton.SetTouchEventEnable(pauseUITrans, PauseUIGiveupBtnPath, true);
		this.InitializeResumeButton();

		//フォントを描画
		uiUtil.ChangeDecorationTextureName(pauseUITrans, PATH_PauseUIPauseDecoFont, FontDecoration.CategoryFileName.BattleMenuPage, "P00");
		uiUtil.ChangeDecorationTextureName(pauseUITrans, PATH_ResumeBtnLabel, FontDecoration.CategoryFileName.BattleMenuPage, "P01");
		#endregion
		#region 有効化して始動アニメーションを再生
		// When only preloading, the UI stays inactive until SetVisible(true). Setting m_visible
		// directly here stops a later SetVisible(true) from replaying the open animation.
		if (withOpen)
		{
			m_visible = true;
			uiUtil.SetActive(pauseUI, true);
			uiUtil.PlayAnim(pauseUITrans, "open");
			m_isOpened = false;
		}
		#endregion
	}

	/// <summary>
	/// Adds the entry's widget and bounds to the list panel and tracks the entry in itemIconList,
	/// so touch toggling and disposal reach it.
	/// </summary>
	private BattleTreasureListItem addItemToList2(nguiListPanel list, infoItem2 info)
	{
		var item = new BattleTreasureListItem(this, info);
		list.Add(item.treasureItem, item.bounds);
		itemIconList.Add(item);
		return item;
	}

	/// <summary>
	/// Battle.PauseMenuクラスから呼ばれる
	/// </summary>
	/// <returns>アクティブならtrue</returns>
	public override bool IsActive()
	{
		return uiUtil.IsActive(pauseUI);
	}

	#region 表示と閉じる
	/// <summary>
	/// A repeated call for the current state is ignored. Hiding greys out the resume button, turns
	/// off touch on the treasure list and icons, and plays "close"; deactivation and EndScene wait
	/// for that animation's callback.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (visible == m_visible) { return; }
		m_visible = visible;

		if (visible)
		{
			uiUtil.SetActive(pauseUI, true);
			uiUtil.PlayAnim(pauseUITrans, "open");
			m_isOpened = false;
		}
		else
		{
			// m_visible is already false here, so this resolves to the disabled look whatever the
			// argument is.
			this.UpdateResumeButton(false);

			if (findTreasureListUI != null)
			{
				findTreasureListUI.SetTouchEnable(false);
				findTreasureListUI.DispOff();
			}
			if (itemIconList != null)
			{
				itemIconList.TouchEnable(false);
			}

			if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattle)
			{
				SubPartyUI.SlideOutProgressBar(partyNum);
			}
			uiUtil.PlayAnim(pauseUITrans, "close");
			m_isOpened = false;
		}
	}
	#endregion

	/// <summary>
	/// Releases the list resources and the loaded prefab, then reports isRetire to the close
	/// callback; ForceClose clears that callback first, so no result is delivered.
	/// </summary>
	protected override void FinalizeScene()
	{
		if (itemIconList != null)
		{
			itemIconList.Dispose();
			itemIconList = null;
		}

		if (findTreasureListUI != null)
		{
			findTreasureListUI.Unload();
			findTreasureListUI = null;
		}

		UnloadObject(ref pauseUI);
		pauseUITrans = null;

		if (OnPauseUICloseAction != null)
		{
			OnPauseUICloseAction(isRetire);
		}
	}
	
	/// <summary>
	/// 「再開」ボタンを有効にした状態で初期化します。
	/// </summary>
	private void InitializeResumeButton()
	{
		uiUtil.SetActive(pauseUITrans, PATH_ResumeBtn, true);
		euiButton.AddTouchEventOnce(pauseUITrans, PATH_ResumeBtn, OnTapResumeButton);
		euiButton.SetBackButton(pauseUITrans, PATH_ResumeBtn);
		// Keeps the disabled look until the "open" animation callback calls
		// UpdateResumeButton(true).
		this.UpdateResumeButton(false);
	}

	/// <summary>
	/// 「再開」ボタンを閉じることができるかどうかを更新します。
	/// </summary>
	/// <param name="valid">この画面が開かれて操作できる状態で有ればtrue</param>
	private void UpdateResumeButton(bool valid)
	{
		// The button is enabled only when asked and the scene is visible; for example,
		// UpdateResumeButton(true) while m_visible is false still yields false.
		bool nextValidResumeButton = valid && this.m_visible;
		if(nextValidResumeButton == validResumeButton) { return; }

		validResumeButton = nextValidResumeButton;
		euiButton.SetSprite(
			pauseUITrans
			, PATH_ResumeBtn
			, euiButton.eType.LightGreen
			, nextValidResumeButton);
		euiButton.SetLabel(
			pauseUITrans
			, PATH_ResumeBtnLabel
			, euiButton.eType.LightGreen
			, nextValidResumeButton);
	}

	/// <summary>
	/// 「再開」ボタンが押された場合の処理を実行します。
	/// </summary>
	/// <param name="sender">送信オブジェクト。ここではUIのボタンObject</param>
	private void OnTapResumeButton(GameObject sender)
	{
		this.Close();
	}

	private void OnTouchGiveupButton(GameObject obj)
	{
		CookInfoWindow.DispOff();
        // While the give-up dialog is up, touch under the pause window, the item icons and the
        // treasure list is turned off; the callback turns it back on if the player cancels.
        euiButton.SetTouchEventEnable(pauseUITrans, false, true);

		if (itemIconList != null)
		{
			itemIconList.TouchEnable(false);
		}

		if (findTreasureListUI != null)
		{
			findTreasureListUI.SetTouchEnable(false);
		}

		// Confirming retires the party through Window.OnRetire and records isRetire before
		// closing, so FinalizeScene reports true.
		GiveupMenu.OpenGiveup(partyNum, (isCancel) =>
			{
				if (!isCancel)
				{
					Window.OnRetire(partyNum, true);
					isRetire = true;
					this.Close();
				}
				else
				{
                    euiButton.SetTouchEventEnable(pauseUITrans, true, true);

					if (itemIconList != null)
					{
						itemIconList.TouchEnable(true);
					}

					if (findTreasureListUI)
					{
						findTreasureListUI.SetTouchEnable(true);
					}
				}
			});
	}

	/// <summary>
	/// When "open" finishes and DontOpen was set during the animation, the menu closes at once;
	/// otherwise the progress bar slides back in and the resume button and touches are enabled.
	/// m_isOpened becomes true in both cases, followed by SystemUtil.RunFullGC. When "close"
	/// finishes, the UI is deactivated and the scene ends, which leads to FinalizeScene.
	/// </summary>
	private void OnPauseUIAnimCallback(GameObject sender, string tag)
	{
		if (tag == "open")
		{
			if (PauseMenu.DontOpen)
			{
				this.Close();
			}
			else
			{
				if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattle)
				{
					SubPartyUI.SlideInProgressBar(partyNum);
				}
				this.UpdateResumeButton(true);
	            euiButton.SetTouchEventEnable(pauseUITrans, true, true);
			}
			m_isOpened = true;
			SystemUtil.RunFullGC();
		}

		if (tag == "close")
		{
			uiUtil.SetActive(pauseUI, false);
			this.EndScene();
		}
	}

	/// <summary>
	/// Builds a four-column, vertically scrolling list panel with a scroll bar, drawn 50
	/// render-queue steps above this scene.
	/// </summary>
	private nguiListPanel createList()
	{
		var info = new nguiListInfo();
		info.clipRange = new Vector4(0, 290, 474, 358);
		info.xNum = 4;
		info.softness = new Vector2(0, 4);
		info.movement = eNguiListMovement.Vertical;
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.pivot = UIWidget.Pivot.TopLeft;
		info.sortByIndex = true;
		info.fitItem = false;
		info.scrollBar = true;
		info.scrollBarScale = 1;
		var ret = ListUI.Create("FindItemList", m_transform, info, renderQueue + 50);
		ret.colliderDepth = 0;

		return ret;
	}
}

#region Static Functions
namespace Earth.BattleUI
{
	/// <summary>
	/// Unload, Close and ForceClose ignore a scene that belongs to another party number; IsActive
	/// and IsOpened do not check partyNum.
	/// </summary>
	public static class PauseMenu
	{
		private static bool lock_ = false;

		/// <summary>
		/// Creates the scene if it is missing and starts it, which builds the UI without showing
		/// it.
		/// </summary>
		public static void Preload(int partyNum)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattlePauseMenu>();
			scene.partyNum = partyNum;
			scene.StartScene();
		}

		public static void Unload(int partyNum)
		{
			// UIがそもそも読み込まれてない場合はなにもしない
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
			if (scene == null) { return; }

			// 戦闘番号がちがう場合もなにもしない
			if (scene.partyNum != partyNum) { return; }

			scene.EndScene();
		}

		/// <summary>
		/// Reuses any existing scene, overwrites its party number and close callback, then builds
		/// and opens it.
		/// </summary>
		public static void Open(int partyNum, Action<bool> onPauseUICloseAction)
		{
			if (DontOpen) { return; }

			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattlePauseMenu>();
			scene.partyNum = partyNum;
			scene.OnPauseUICloseAction = onPauseUICloseAction;
			scene.InitializeAndOpen();
		}

		public static void Close(int partyNum)
		{
			// UIがそもそも読み込まれてない場合はなにもしない
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
			if (scene == null) { return; }

			// UIがすでに閉じてる場合もなにもしない
			if (!scene.IsDisp()) { return; }

			// 戦闘番号がちがう場合もなにもしない
			if (scene.partyNum != partyNum) { return; }

			scene.Close();
		}

		public static void ForceClose(int partyNum)
		{
			// UIがそもそも読み込まれてない場合はなにもしない
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
			if (scene == null) { return; }

			// UIがすでに閉じてる場合もなにもしない
			if (!scene.IsDisp()) { return; }

			// 戦闘番号がちがう場合もなにもしない
			if (scene.partyNum != partyNum) { return; }

			// With the callback cleared, FinalizeScene reports nothing, unlike Close.
			scene.OnPauseUICloseAction = null;
			scene.Close();
		}

		public static bool IsActive(int partyNum)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
			if (scene == null) { return false; }

			return scene.IsActive();
		}

		public static bool IsOpened(int partyNum)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
			if (scene == null) { return false; }

			return scene.m_isOpened;
		}

		/// <summary>
		/// Setting it true blocks later Open calls, unloads the give-up menu and ends any existing
		/// pause scene at once, without the close animation. Setting it false only clears the flag.
		/// </summary>
		public static bool DontOpen
		{
			get { return lock_; }
			set
			{
				lock_ = value;

				if (value == true)
				{
					GiveupMenu.Unload(1);

					var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattlePauseMenu>();
					if (scene != null)
					{
						scene.EndScene();
					}
				}
			}
		}

	}
}
#endregion
