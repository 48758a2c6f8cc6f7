/*
 * Builds the row of main menu buttons along the bottom of the screen and runs it as a scene.
 * SceneMain loads the button prefabs and two sprites, then waits for them and for any camera
 * capture to finish, and Init lays the buttons out, wires their touch handlers and sets their lock
 * states. Which buttons exist, and in what order, depends on Earth.TopUI.Menu.ValidMulti, so
 * MenuNum, GetIndex and GetMenu must agree with arrays sized at load time. Showing or hiding
 * slides each button vertically with its own move coroutine, whose end callback refreshes
 * visibility and lock overlays. The static Menu class forwards calls to the live scene and
 * rebuilds it when ValidMulti changes.
 */
using UnityEngine;
using System.Collections;

public class euiTopMenu : euiScene
{
	#region Impl

	// メニュー
	public enum eMenu
	{
		None = 0,
		Party,
		Map,
		Quest,
		Multi,
		Gacya,
		Base,
	}

	// 定数
	private static readonly Color MojiColorActive = new Color32(255, 248, 0, 255);
	private static readonly Color MojiColorInactive = new Color32(255, 255, 255, 255);
	private const string ButtonSpriteNameActive = "button_main01";
	private const string ButtonSpriteNameInactive = "button_main01b";
	private const string PathButton = "Offset/button";
	private const string PathMoji = "Offset/button/Moji_Img";
	private const string PathLock = "Offset/button/Lock_Offset";
	private const string PathFaceImage = "Offset/button/Icon_Img";
	private const string PathProduct = "Offset/button/In_Product";
	private const string PathProductComp = "Offset/button/Comp";
	private const float ButtonSize = 87f;
	private const float ButtonMarginMax = 15f;
	private const float ButtonMarginSide = 0f;
	private const float ButtonY = 7.5f;
	/// <summary>
	/// Handed to every button's move param as timeMax in Init, so each show or hide slide uses this
	/// duration.
	/// </summary>
	public static readonly float MoveTimeMax = 0.5f;

	// ローカル変数
	private Transform m_buttonParent = null;
	/// <summary>
	/// Indexed in GetIndex order; the length is fixed at the MenuNum value current when Load ran.
	/// </summary>
	private nguiObject[] m_button = null;
	/// <summary>
	/// Slot 0 holds the handle returned for the active sprite and slot 1 the inactive one; Unload
	/// releases both.
	/// </summary>
	private string[] m_buttonSprite = null;
	private float m_scale = 1f;
	private eMenu m_activeMenu = eMenu.None;
	/// <summary>
	/// Per-button slide state: posNext.y is the target height and posNow the current position,
	/// which MoveButton copies to the transform.
	/// </summary>
	private eui.Move.Param[] m_moveParam = null;
	/// <summary>
	/// Running move coroutine per button, or null when idle; IsMoving, and through it IsPlayAnim
	/// and CanTouchButton, read this to block touches mid-slide.
	/// </summary>
	private System.Collections.IEnumerator[] m_moveUpdate = null;
	/// <summary>
	/// World position of each button at its shown height, computed once when the button is set up
	/// in Init; GetPos returns these.
	/// </summary>
	private Vector3[] m_effectPos = null;
	/// <summary>
	/// Created by the first Unlock call; until then IsUnlock reports every menu as locked.
	/// </summary>
	private bool[] m_buttonUnlock = null;
	private bool m_isMaintenanceMulti = false;

	// 表示優先
	override public int loadPriority
	{
		get { return 10; }
	}

	// シーン名
	public static string GetPrefabName(eMenu menu)
	{
		switch (menu)
		{
		case eMenu.Party: return "Main_button_home";
		case eMenu.Map: return "Main_button_map";
		case eMenu.Quest: return "Main_button_quest";
		case eMenu.Multi: return "Main_button_multi";
		case eMenu.Gacya: return "Main_button_raffle";
		case eMenu.Base: return "Main_Button_momonya";
		}
		return null;
	}

	// 番号
	public static int MenuNum
	{
		get
		{
			// The Multi slot exists only while ValidMulti is true, giving 6 buttons, otherwise 5.
			return (Earth.TopUI.Menu.ValidMulti) ? 6 : 5;
		}
	}

	// インデックス変換
	public static int GetIndex(eMenu menu)
	{
		// With Multi disabled, Gacya and Base move down one slot (Gacya 4 becomes 3) and Multi has
		// no index.
		if (Earth.TopUI.Menu.ValidMulti)
		{
			switch (menu)
			{
			case eMenu.Party: return 0;
			case eMenu.Map: return 1;
			case eMenu.Quest: return 2;
			case eMenu.Multi: return 3;
			case eMenu.Gacya: return 4;
			case eMenu.Base: return 5;
			}
		}
		else
		{
			switch (menu)
			{
			case eMenu.Party: return 0;
			case eMenu.Map: return 1;
			case eMenu.Quest: return 2;
			case eMenu.Gacya: return 3;
			case eMenu.Base: return 4;
			}
		}
		// Reached for None, or for Multi when it is disabled; callers range-check this -1.
		return -1;
	}

	// メニュー変換
	public static eMenu GetMenu(int index)
	{
		if (Earth.TopUI.Menu.ValidMulti)
		{
			switch (index)
			{
			case 0: return eMenu.Party;
			case 1: return eMenu.Map;
			case 2: return eMenu.Quest;
			case 3: return eMenu.Multi;
			case 4: return eMenu.Gacya;
			case 5: return eMenu.Base;
			}
		}
		else
		{
			switch (index)
			{
			case 0: return eMenu.Party;
			case 1: return eMenu.Map;
			case 2: return eMenu.Quest;
			case 3: return eMenu.Gacya;
			case 4: return eMenu.Base;
			}
		}
		// Inverse of GetIndex; an out-of-range index, including 5 when Multi is disabled, gives
		// None.
		return eMenu.None;
	}

	// 終了時
	protected override void FinalizeScene()
	{
		Unload();
	}

	// アップデート時
	override protected IEnumerator SceneMain()
	{
		// Stays false through loading so the scene reports itself as not initialised until Init
		// has run.
		isInit = false;
		Load();
		while (!IsLoaded())
		{
			yield return null;
		}

		// On any load error the scene ends without running Init, so no buttons are ever laid out.
		if (IsError())
		{
			EndScene();
			yield break;
		}
		while (SingletonMonoBehaviour<uiCameraMng>.instance.IsCapture())
		{
			yield return null;
		}
		Init();
		isInit = true;
	}

	// アンロード
	private void Unload()
	{
		// StopMove snaps a running slide to its target and calls EndMoveButton, which touches the
		// button, so it must run before the button is unloaded; the loop relies on MenuNum still
		// matching the array length.
		for (int i = MenuNum - 1; 0 <= i; --i)
		{
			StopMove(i);
			if (m_button != null && m_button[i] != null)
				m_button[i].Unload();
		}
		m_button = null;
		if (m_buttonSprite != null)
		{
			UnloadSprite(m_buttonSprite[0]);
			UnloadSprite(m_buttonSprite[1]);
			m_buttonSprite = null;
		}
		m_moveParam = null;
		m_moveUpdate = null;
		m_effectPos = null;
		m_buttonUnlock = null;
		if (m_buttonParent != null)
		{
			uiUtil.Destroy(m_buttonParent);
			m_buttonParent = null;
		}
	}

	// ロード
	private void Load()
	{
		// Only missing pieces are requested, so a repeated Load does not reload what already
		// exists.
		if (m_button == null)
		{
			int menuCount = MenuNum;
			m_button = new nguiObject[menuCount];
			for (int i = 0; i < menuCount; ++i)
			{
				// Prefabs are requested in GetMenu order, so m_button[i] lines up with GetIndex.
				m_button[i] = LoadObject(GetPrefabName(GetMenu(i)));
			}
		}
		if (m_buttonSprite == null)
		{
			m_buttonSprite = new string[2];
			m_buttonSprite[0] = LoadSprite(ButtonSpriteNameActive);
			m_buttonSprite[1] = LoadSprite(ButtonSpriteNameInactive);
		}
	}

	// ロード確認
	public bool IsLoaded()
	{
		// Returns true when nothing has been requested yet; otherwise every button and both
		// sprites must be loaded.
		if (m_button != null)
		{
			for (int i = MenuNum - 1; 0 <= i; --i)
			{
				if (!m_button[i].isLoaded)
				{
					return false;
				}
			}
		}
		if (m_buttonSprite != null)
		{
			if (!IsLoadedSprite(m_buttonSprite[0]))
			{
				return false;
			}
			if (!IsLoadedSprite(m_buttonSprite[1]))
			{
				return false;
			}
		}
		return true;
	}

	// 確認
	public bool IsError()
	{
		// A single failed button or sprite is enough to report an error.
		if (m_button != null)
		{
			for (int i = MenuNum - 1; 0 <= i; --i)
			{
				if (m_button[i].isError)
				{
					return true;
				}
			}
		}
		if (m_buttonSprite != null)
		{
			if (IsErrorSprite(m_buttonSprite[0]))
			{
				return true;
			}
			if (IsErrorSprite(m_buttonSprite[1]))
			{
				return true;
			}
		}
		return false;
	}

	// 初期化
	private void Init()
	{
		// Anchors the scene at the screen bottom; the parent created below is lifted by half a
		// scaled button so the row sits just above that edge.
		m_transform.localPosition = new Vector3(0f, uiUtil.screenBottom);
		m_scale = uiUtil.screenScale;

		if (m_buttonParent == null)
		{
			m_buttonParent = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("ButtonParent").transform;
			uiUtil.SetParent(m_buttonParent, transform);
			m_buttonParent.localScale = Vector3.one * m_scale;
			m_buttonParent.localPosition = new Vector3(0f, (ButtonSize * m_scale) / 2f);
		}

		if (m_button != null)
		{
			Vector3 pos = Vector3.zero;
			int i;
			eMenu menu;
			nguiObject button;
			eui.Move.Param param;

			// フレーム表示位置
			int menuCount = MenuNum;
			float max = menuCount;
			// Spare width is split into menuCount+1 gaps (both ends and between buttons), clamped to
			// 0..ButtonMarginMax, then ButtonSize is added so margin becomes the centre-to-centre
			// step. Example: width 640, scale 1, 6 buttons: 640-522=118, 118/7≈16.9, clamped to
			// 15, step 102.
			float margin = -ButtonSize * max + (uiUtil.screenWidth / m_scale);
			margin = Mathf.Clamp(margin / (max + 1), 0f, ButtonMarginMax) + ButtonSize;
			// max becomes the centre index, so x = step*(i-max): with 6 buttons and step 102, max
			// is 2.5, slot 0 lands at -255 and slot 5 at 255.
			max = (max - 1) / 2f;

			if (m_moveParam == null)
			{
				m_moveParam = new eui.Move.Param[menuCount];
			}
			if (m_moveUpdate == null)
			{
				m_moveUpdate = new System.Collections.IEnumerator[menuCount];
			}
			if (m_effectPos == null)
			{
				m_effectPos = new Vector3[menuCount];
			}
			// -130.5 is the hidden height below the screen edge; buttons start at whichever height
			// matches the current visibility.
			pos.y = (m_visible) ? ButtonY : -130.5f;
			for (i = 0; i < menuCount; ++i)
			{
				menu = GetMenu(i);
				button = m_button[i];
				// Only buttons not yet instantiated are set up, so running Init again leaves
				// existing buttons and their move state alone.
				if (button != null && button.gameObject == null)
				{
					button.Instantiate(m_buttonParent);
					pos.x = margin * (i - max);
					param = new eui.Move.Param();
					param.moveId = i;
					param.posNow = pos;
					param.posNext = pos;
					param.time = 0f;
					param.timeMax = MoveTimeMax;
					param.onUpdate = MoveButton;
					param.onEnd = EndMoveButton;
					m_moveParam[i] = param;
					m_moveUpdate[i] = null;
					button.transform.localPosition = pos;
					// Always uses the shown height ButtonY, scaled by the parent's world scale and
					// offset by its world position, whatever the current visibility.
					m_effectPos[i] = new Vector3(pos.x, ButtonY);
					m_effectPos[i].Scale(m_buttonParent.lossyScale);
					m_effectPos[i] += m_buttonParent.position;

					switch (menu)
					{
					case eMenu.Party:
						InitButton(button.transform, "Party", "SYS_SCENE_MODE_HOME", OnTouchParty);
						Unlock(menu, Earth.User.FlagIsOn(eFLAGID.TOP_HOME));
						break;
					case eMenu.Map:
						InitButton(button.transform, "Map", "SYS_SCENE_MODE_MAP", OnTouchMap);
						Unlock(menu, Earth.User.FlagIsOn(eFLAGID.TOP_EARTH));
						break;
					case eMenu.Quest:
						InitButton(button.transform, "Quest", "SYS_SCENE_MODE_QUEST", OnTouchQuest);
						Unlock(menu, Earth.User.FlagIsOn(eFLAGID.TOP_QUEST));
						break;
					case eMenu.Gacya:
						InitButton(button.transform, "Gacya", "SYS_SCENE_MODE_GACYA", OnTouchGacya);
						Unlock(menu, Earth.User.FlagIsOn(eFLAGID.TOP_GACYA));
						break;
					case eMenu.Base:
						InitButton(button.transform, "Base", "SYS_SCENE_MODE_BASE", OnTouchBase);
						Unlock(menu, Earth.User.FlagIsOn(eFLAGID.TOP_RABBIT));
						break;
					case eMenu.Multi:
						InitButton(button.transform, "Multi", "SYS_SCENE_MODE_MULTI", OnTouchMulti);
						// Assigning the property refreshes the Multi lock overlay at once; the
						// Unlock call below refreshes it again with the flag state.
						isMaintenanceMulti = SingletonMonoBehaviour<Scene>.instance.IsMaintenanceMultiBattle();
						Unlock(menu, Earth.User.FlagIsOn(eFLAGID.TOP_MULTI));
						break;
					}

					// Buttons start inactive; UpdateVisible at the end of Init activates them or
					// starts their slide.
					uiUtil.SetActive(button, false);
				}
			}

			// 自分のプレイヤーを取得
			entityMember player = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, 1);
			// The user lookup can return null, in which case the Party icon keeps its prefab
			// image.
			if (player != null)
			{
				SetPartyIconImage(player.faceImage);
			}
		}
		UpdateVisible();
	}

	// ボタン初期化
	private void InitButton(Transform btnTrans, string btnName, string btnMsgId, EarthUIButton.TouchAction action)
	{
		// Renames the button object, zeroes its Offset child's local position, and attaches the
		// click handler and a null sound to the inner button node.
		if (btnTrans != null)
		{
			btnTrans.gameObject.name = btnName;
			{
				Transform offsetTrans = btnTrans.FindChild("Offset");
				if (offsetTrans != null)
				{
					offsetTrans.localPosition = Vector3.zero;
				}
			}
			btnTrans = btnTrans.FindChild(PathButton);
			if (btnTrans != null)
			{
				euiButton.AddTouchEvent(btnTrans, EarthUIButton.Trigger.OnClick, action);
				euiButton.SetSE(btnTrans, null);
			}
		}
	}

	// ボタンの取得
	private nguiObject GetButton(eMenu menu)
	{
		return GetButton(GetIndex(menu));
	}

	// ボタンの取得
	private nguiObject GetButton(int i)
	{
		// Range-checked, so a -1 from GetIndex yields null instead of an out-of-range read.
		return (m_button == null || i < 0 || MenuNum <= i) ? null : m_button[i];
	}

	// 高さ取得
	public float GetHeight()
	{
		// Scaled by the screen scale captured in Init; m_scale is 1 before Init runs.
		return 94.5f*m_scale;
	}

	// 座標
	public Vector3 GetPos(eMenu menu)
	{
		// Returns zero before Init has filled m_effectPos, and for a menu with no slot.
		if (m_effectPos != null)
		{
			int i = GetIndex(menu);
			if (0 <= i && i < MenuNum)
			{
				return m_effectPos[i];
			}
		}
		return Vector3.zero;
	}

	// アクティブメニュー
	public eMenu activeMenu
	{
		get { return m_activeMenu; }
		set
		{
			// Only a real change plays sounds and refreshes: a close sound for the menu being left
			// and an open sound for the one entered, both skipped in Item scene mode; setting None
			// plays only the close sound.
			if (m_activeMenu != value)
			{
				if (m_activeMenu != eMenu.None && Earth.UI.SceneMode != eUISceneMode.Item)
				{
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seTOP_MENU_CLOSE");
				}
				m_activeMenu = value;
				if (m_activeMenu != eMenu.None && Earth.UI.SceneMode != eUISceneMode.Item)
				{
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seTOP_MENU_OPEN");
				}
				UpdateActiveMenu();
			}
		}
	}

	// アクティブ状態更新
	private void UpdateActiveMenu()
	{
		if (m_button != null && m_buttonSprite != null)
		{
			bool sw;
			for (int i = MenuNum - 1; 0 <= i; --i)
			{
				// GetIndex(None) is -1 and never matches, so with no active menu every button uses
				// the inactive sprite and colour.
				sw = (i == GetIndex(m_activeMenu));
				if (m_button[i] != null && m_button[i].transform != null)
				{
					uiUtil.SetSprite(m_button[i].transform, PathButton, (sw) ? ButtonSpriteNameActive : ButtonSpriteNameInactive);
					uiUtil.SetSpriteColor(m_button[i].transform, PathMoji, (sw) ? MojiColorActive : MojiColorInactive);
				}
			}
		}
	}

	// ボタンが押せるかどうか
	private bool CanTouchButton(eMenu menu)
	{
		// Checks run in order: hidden, sliding, party interrupt, then lock; only the lock case
		// shows a dialog, and all of them refuse the touch.
		if (!m_visible)
		{
			return false;
		}
		if (IsPlayAnim())
		{
			return false;
		}
		if (SingletonMonoBehaviour<euiSceneMng>.instance.IsPartyTopInterrupting())
		{
			return false;
		}

		if (!IsUnlock(menu))
		{
			// 開放演出と重複しダイアログが被るため、表示制御キューの状態を確認
			if (Earth.Dialog.CanDisp())
			{
				msgInfo info = new msgInfo("SYS_LOCK_MENU");
				switch (menu)
				{
				case eMenu.Party: info.InsertMsg("menu", "SYS_SCENE_MODE_HOME"); break;
				case eMenu.Map: info.InsertMsg("menu", "SYS_SCENE_MODE_MAP"); break;
				case eMenu.Quest: info.InsertMsg("menu", "SYS_SCENE_MODE_QUEST"); break;
				case eMenu.Gacya: info.InsertMsg("menu", "SYS_SCENE_MODE_GACYA"); break;
				case eMenu.Base: info.InsertMsg("menu", "SYS_SCENE_MODE_BASE"); break;
				case eMenu.Multi: info.InsertMsg("menu", "SYS_SCENE_MODE_MULTI"); break;
				}
				Earth.Dialog.Disp(info, new msgInfo("APP_OK"));
			}
			return false;
		}

		return true;
	}

	// 押されたとき
	private void OnTouchParty(GameObject obj)
	{
		if (CanTouchButton(eMenu.Party))
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OnTouchTopMenu(eUISceneMode.Party);
		}
	}

	// 押されたとき
	private void OnTouchMap(GameObject obj)
	{
		if (CanTouchButton(eMenu.Map))
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OnTouchTopMenu(eUISceneMode.Map);
		}
	}

	// 押されたとき
	private void OnTouchQuest(GameObject obj)
	{
		if (CanTouchButton(eMenu.Quest))
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OnTouchTopMenu(eUISceneMode.Quest);
		}
	}

	// 押されたとき
	private void OnTouchMulti(GameObject obj)
	{
		if (CanTouchButton(eMenu.Multi))
		{
			// During maintenance the Multi scene is never opened; a dialog appears only when the
			// maintenance info exists and carries a non-empty message.
			if (m_isMaintenanceMulti)
			{
				string message = null;
				{
					var info = SingletonMonoBehaviour<Scene>.instance.maintenanceMultiBattle;
					if (info == null)
					{
					}
					else
					{
						message = info.message;
					}
				}
				if (!string.IsNullOrEmpty(message))
				{
					Earth.MaintenanceDialog.Disp(message, "SYS_OK", delegate { });
				}
			}
			else
			{
				SingletonMonoBehaviour<euiSceneMng>.instance.OnTouchTopMenu(eUISceneMode.Multi);
			}
		}
	}

	// 押されたとき
	private void OnTouchGacya(GameObject obj)
	{
		if (CanTouchButton(eMenu.Gacya))
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OnTouchTopMenu(eUISceneMode.Gacya);
		}
	}

	// 押されたとき
	private void OnTouchBase(GameObject obj)
	{
		if (CanTouchButton(eMenu.Base))
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OnTouchTopMenu(eUISceneMode.Base);
		}
	}

	// 表示更新
	private void UpdateButtonVisible(eMenu menu)
	{
		UpdateButtonVisible(GetIndex(menu));
	}

	// 表示更新
	private void UpdateButtonVisible(int i)
	{
		nguiObject button = GetButton(i);
		// Target height follows m_visible: ButtonY when shown, -130.5 when hidden.
		float y = (m_visible) ? ButtonY : -130.5f;

		if (m_moveParam != null && m_moveParam[i] != null)
		{
			// A new target activates the button and restarts the slide from time 0; if a slide is
			// already running, StartMove leaves that coroutine in place, still working on this
			// same param object.
			if (m_moveParam[i].posNext.y != y)
			{
				uiUtil.SetActive(button, true);
				m_moveParam[i].posNext.y = y;
				m_moveParam[i].time = 0f;
				StartMove(i);
			}
			else if (m_moveParam[i].posNow.y == y)
			{
				uiUtil.SetActive(button, m_visible);
			}
		}
	}

	// アクティブ確認
	override public bool IsActive()
	{
		// True if the parent is active and at least one button is active.
		if (m_buttonParent != null && m_button != null && m_buttonParent.gameObject.activeSelf)
		{
			for (int i = MenuNum - 1; 0 <= i; --i)
			{
				if (uiUtil.IsActive(m_button[i]))
				{
					return true;
				}
			}
		}
		return false;
	}

	// 非表示
	protected override void SetVisible(bool visible)
	{
		// Only a change of visibility triggers the refresh and the slides.
		if (m_visible != visible)
		{
			m_visible = visible;
			UpdateVisible();
		}
	}

	// 表示更新
	private void UpdateVisible()
	{
		// Colliders follow visibility at once, while the buttons themselves slide; the parent is
		// kept active so hidden buttons can finish sliding out before each is deactivated.
		SetEnabledColliders(m_visible);
		if (m_visible)
		{
			UpdateActiveMenu();
			UpdateProduct();
		}
		else
		{
		}
		if (m_buttonParent != null)
		{
			uiUtil.SetActive(m_buttonParent.gameObject, true);
		}
		for (int i = MenuNum - 1; 0 <= i; --i)
		{
			UpdateButtonVisible(i);
		}
	}

	// ボタン移動
	private void MoveButton(int i)
	{
		// onUpdate callback for the move param; copies the current slide position to the button
		// transform.
		if (m_button != null && m_moveParam != null)
		{
			if (m_button[i] != null && m_moveParam[i] != null)
			{
				if (m_button[i].transform != null)
				{
					m_button[i].transform.localPosition = m_moveParam[i].posNow;
				}
			}
		}
	}

	// ボタン移動終了
	private void EndMoveButton(int i)
	{
		// The coroutine slot is cleared first so the UpdateButtonVisible call below can start a
		// fresh slide if the target changed during this one.
		if (m_moveUpdate != null)
		{
			m_moveUpdate[i] = null;
		}
		MoveButton(i);
		UpdateButtonVisible(i);
		UpdateUnlock(GetMenu(i));
	}

	// 移動の開始
	private void StartMove(eMenu menu)
	{
		StartMove(GetIndex(menu));
	}

	// 移動の開始
	private void StartMove(int i)
	{
		// Starts a slide only when none is running for that button, so there is at most one
		// coroutine per button.
		if (m_moveUpdate != null && m_moveParam != null)
		{
			if (m_moveUpdate[i] == null && m_moveParam[i] != null)
			{
				m_moveUpdate[i] = eui.Move.Update(m_moveParam[i]);
				CoroutineMng.Start(m_moveUpdate[i]);
			}
		}
	}

	// 移動の終了
	private void StopMove(eMenu menu)
	{
		StopMove(GetIndex(menu));
	}

	// 移動の終了
	private void StopMove(int i)
	{
		// Stops any running slide, then snaps posNow to the target and runs the normal end
		// handling as if the slide had finished.
		if (m_moveUpdate != null)
		{
			if (m_moveUpdate[i] != null)
			{
				CoroutineMng.Stop(m_moveUpdate[i]);
				m_moveUpdate[i] = null;
			}
		}
		if (m_moveParam != null)
		{
			if (m_moveParam[i] != null)
			{
				m_moveParam[i].posNow = m_moveParam[i].posNext;
				EndMoveButton(i);
			}
		}
	}

	// ロック状態更新
	public void Unlock(eMenu menu, bool unlock)
	{
		// On the first call the array is created with every other menu locked; for example,
		// unlocking Map first leaves Party, Quest and the rest false until their own calls.
		int i = GetIndex(menu);
		if (0 <= i && i < MenuNum)
		{
			if (m_buttonUnlock == null)
			{
				int menuCount = MenuNum;
				m_buttonUnlock = new bool[menuCount];
				for (int n = 0; n < menuCount; n++)
				{
					m_buttonUnlock[n] = (n == i) ? unlock : false;
				}
			}
			else
			{
				m_buttonUnlock[i] = unlock;
			}
			UpdateUnlock(menu);
		}
	}

	// ロック状態取得
	public bool IsUnlock(eMenu menu)
	{
		if (m_buttonUnlock != null)
		{
			int i = GetIndex(menu);
			if (0 <= i && i < MenuNum)
			{
				return m_buttonUnlock[i];
			}
		}
		return false;
	}

	// ロック表示更新
	private void UpdateUnlock()
	{
		for (int i = MenuNum - 1; 0 <= i; --i)
		{
			UpdateUnlock(GetMenu(i));
		}
	}

	// ロック表示更新
	private void UpdateUnlock(eMenu menu)
	{
		// Multi goes through UpdateMulti so that maintenance also shows its lock overlay.
		if (menu == eMenu.Multi)
		{
			UpdateMulti();
		}
		else
		{
			bool unlock = IsUnlock(menu);
			SetLock(menu, !unlock);
		}
	}

	// マルチロック表示更新
	public void UpdateMulti()
	{
		bool unlock = IsUnlock(eMenu.Multi);
		// The lock overlay shows when Multi is locked or under maintenance, even if it is
		// unlocked.
		SetLock(eMenu.Multi, (!unlock || m_isMaintenanceMulti));
	}

	// ロック表示更新
	private void SetLock(eMenu menu, bool isActive)
	{
		// isActive means the lock overlay is shown, so callers pass the negation of the unlocked
		// state.
		nguiObject button = GetButton(menu);
		if (button != null && button.transform != null)
		{
			uiUtil.SetActive(button.transform, PathLock, isActive);
		}
	}

	// このメニュー群が再生中かどうか
	public bool IsMoving()
	{
		if (m_moveUpdate != null)
		{
			for (int i = MenuNum - 1; 0 <= i; --i)
			{
				if (m_moveUpdate[i] != null)
				{
					return true;
				}
			}
		}
		return false;
	}

	// このメニューが再生中かどうか
	public bool IsMoving(eMenu menu)
	{
		return IsMoving(GetIndex(menu));
	}

	// このメニューが再生中かどうか
	private bool IsMoving(int i)
	{
		// Reports false before Init has created the array or for an index past its end.
		return (m_moveUpdate == null) ? false : (m_moveUpdate.Length <= i) ? false : (m_moveUpdate[i] != null);
	}

	// 演出再生
	public bool IsPlayAnim()
	{
		// Only button slides count as animation here.
		return IsMoving();
	}

	// 生産更新
	public void UpdateProduct()
	{
		nguiObject button = GetButton(eMenu.Base);
		if (button != null && button.transform != null)
		{
			{
				// The complete marker wins: the in-production marker shows only while producing
				// and not everything is complete.
				bool isActive = SingletonMonoBehaviour<dbPlantUser>.instance.IsCompletedAll();
				bool isInfo = SingletonMonoBehaviour<dbPlantUser>.instance.IsProduct();
				uiUtil.SetActive(button.transform, PathProduct, isInfo && !isActive);
				uiUtil.SetActive(button.transform, PathProductComp, isActive);
			}
		}
	}

	// パーティアイコン
	public void SetPartyIconImage(Sprite sprite)
	{
		nguiObject button = GetButton(eMenu.Party);
		if (button != null && button.transform != null)
		{
			// Sets the face sprite on the Party button, if that button exists.
			uiUtil.SetSprite(button.transform, PathFaceImage, sprite, true);
		}
	}

	// マルチメンテ状態
	public bool isMaintenanceMulti
	{
		get { return m_isMaintenanceMulti; }
		set
		{
			// Only a change refreshes the Multi lock overlay.
			if (m_isMaintenanceMulti != value)
			{
				m_isMaintenanceMulti = value;
				UpdateMulti();
			}
		}
	}

	#endregion // Impl
}

namespace Earth.TopUI
{
	/// <summary>
	/// Static entry points that find the live top menu scene through nguiMng; most calls do
	/// nothing, or return 0 or zero, when no scene exists.
	/// </summary>
	public static class Menu
	{
		// マルチメニューの有効無効
		private static bool m_validMulti = true;
		public static bool ValidMulti
		{
			get
			{
				return m_validMulti;
			}
			set
			{
				// Because the button count depends on this flag, the scene is rebuilt: the old one
				// ends while the flag still holds its old value, then the flag flips, a new scene
				// starts, and Disp is called if the old one was shown.
				if (m_validMulti != value)
				{
					bool isDisp = false;
					euiTopMenu menu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
					if (menu != null)
					{
						isDisp = menu.IsDisp();
						// シーンを破棄
						menu.EndScene();
						menu = null;
					}
					m_validMulti = value;
					// メニュー作って
					menu = SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiTopMenu>();
					if (isDisp)
					{
						// 表示中だったら表示状態を同期して終わり
						menu.Disp();
					}
				}
			}
		}

		// 表示データを作り直し中かどうか
		public static bool IsChanging()
		{
			// True while the current top menu scene has not finished initialising.
			return !SingletonMonoBehaviour<nguiMng>.instance.IsInitScene<euiTopMenu>();
		}

		// 表示
		public static void Disp()
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
		}

		// 非表示
		public static void DispOff()
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();
		}

		// 表示確認
		public static bool IsDisp()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.IsDispScene<euiTopMenu>();
		}

		// 高さ取得
		public static float GetHeight()
		{
			euiTopMenu topMenu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
			if (topMenu != null)
			{
				return topMenu.GetHeight();
			}
			return 0f;
		}

		// ボタンロック状態切替
		public static void Unlock(euiTopMenu.eMenu menu, bool unlock)
		{
			euiTopMenu topMenu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
			if (topMenu != null)
			{
				topMenu.Unlock(menu, unlock);
			}
		}

		// multiメンテ時のアイコン
		public static void MaintenanceMulti(bool isMaintenance)
		{
			euiTopMenu topMenu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
			if (topMenu != null)
			{
				topMenu.isMaintenanceMulti = isMaintenance;
			}
		}

		// 座標
		public static Vector3 GetPos(euiTopMenu.eMenu menu)
		{
			euiTopMenu topMenu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
			if (topMenu == null)
			{
				return Vector3.zero;
			}
			return topMenu.GetPos(menu);
		}
	}
}
