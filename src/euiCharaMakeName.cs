/// <summary>
/// euiCharaMakeName
/// </summary>
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles name entry: SceneMain loads "CharaMake_Name", Init finds its parts, AddInput creates one
/// euiKeyboard bound to the name label, and InitInput loads the stored name for the current avatar.
/// Open and Close play numbered animations chosen by WaitChangeFlow, InputChange recolours the
/// decide button from the keyboard's value and check result, and TouchDecide sends the name to the
/// server, whose callback either advances the parent or restores input.
/// </summary>
public class euiCharaMakeName : euiScene
{
	public euiCharaMake                        m_parent;                                // 親クラス取得用.
	public int                                 m_pri = 70;                             // 優先度.

	// コンポーネント辺り.
	private nguiObject                         m_win;
	private EarthUIAnimator                    m_anim;
	private EarthUILabel                       m_label1;
	/// <summary>
	/// Each BUTTON groups the object, sprite and label that Init finds for one button.
	/// </summary>
	private BUTTON                             m_btnDec = new BUTTON();                // 決定ボタン用構造体.
	private BUTTON                             m_btnRand = new BUTTON();               // ランダムボタン用構造体.

	// コンポーネント辺り.
	private euiKeyboard                        m_keyboard;

	// コルーチン用.
	IEnumerator                                WaitVisibleCol;
	IEnumerator                                WaitAnimCol;

	/// <summary>
	/// ボタン専用の構造体.
	/// </summary>
	private class BUTTON
	{
		public GameObject obj;
		public EarthUISprite spr;
		public EarthUILabel label;
		public string pic;
		public string msg;
	}




	protected override void FinalizeScene()
	{
		// The keyboard runs as its own scene, so it is ended here before the window holding its
		// collider and label is unloaded.
		if (m_keyboard != null)
		{
			m_keyboard.EndScene();
		}

		UnloadObject(ref m_win);
		m_win = null;

		StopVisible();
		StopChangeFlow();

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
			m_win = LoadObject("CharaMake_Name");
		}

		// 非同期ロード待ち.
		while (!m_win.isLoaded)
		{
			// While the parent is already on the NAME step, the load priority is forced to 10 on
			// each frame.
			if (m_parent.m_step == euiCharaMake.STEP.NAME)
			{
				m_pri = 10;
			}

			// プライオリティが更新されていれば再設定.
			if (pri != m_pri && m_win != null)
			{
				pri = m_pri;
				euiLayoutBase.ChangeLoadPriority(m_win, pri);
			}

			yield return null;
		}

		// 初期化.
		Init();

		// キーボードの準備.
		AddInput();

		// 状態に合わせて更新.
		InitInput(m_parent.m_avaNum);

		// 初回更新用.
		var check = m_keyboard.MsgCheck();
		// Runs the keyboard callbacks once by hand with input off, so the button state and window
		// position match the loaded name before the user types.
		InputOnOff(false, m_keyboard.GetValue(), check);
		InputChange(false, m_keyboard.GetValue(), check);

		SetEnabledColliders(false);

		isInit = true;
	}

	private void Init()
	{
		// オブジェクト生成.
		m_win.Instantiate(m_transform);

		uiUtil.SetActive(m_win.gameObject, false);

		// コンポーネント取得.
		m_anim = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/NameEntry");
		m_label1 = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/NameEntry/Name_Win/Name Label");
		m_btnDec.obj = euiLayoutBase.FindGameObject(m_win.transform, "Offset/NameEntry/Decide_Btn");
		m_btnDec.spr = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/NameEntry/Decide_Btn");
		m_btnDec.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/NameEntry/Decide_Btn/Decide Label");
		m_btnRand.obj = euiLayoutBase.FindGameObject(m_win.transform, "Offset/NameEntry/Random_Btn");
		m_btnRand.spr = euiLayoutBase.FindComponent<EarthUISprite>(m_win.transform, "Offset/NameEntry/Random_Btn");
		m_btnRand.label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/NameEntry/Random_Btn/Random Label");

		// アニメーション初期化.
		uiUtil.InitAnim(m_anim.transform, "idle_out", "open1", "open2", "open3", "close1", "close2", "close3");
		// The parent is told when each window animation ends.
		uiUtil.RegisterAnimCallBack(m_anim.transform, m_parent.OnEndWindowAnim);

		// ボタン初期化.
		euiButton.AddTouchEvent(m_btnDec.obj, EarthUIButton.Trigger.OnClick, TouchDecide);

		// 深度調整.
		uiUtil.SetDepth(m_win.gameObject, 1000);

		// TipsLabel.
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/NameEntry/Line/Tips_Label")
			, "SYS_CHARAMAKE_014");
	}

	/// <summary>
	/// キーボード入力の準備.
	/// </summary>
	private void AddInput()
	{
		if ((m_keyboard != null))
		{
			return;
		}

		// Created only once; later calls return at the guard above.
		m_keyboard = nguiMng.instance.StartMissingScene<euiKeyboard>(-1);
		m_keyboard.Init(
			euiLayoutBase.FindComponent<BoxCollider>(m_win.transform, "Offset/NameEntry/Name_Win"),
			m_label1);
		m_keyboard.DispOff();
		m_keyboard.SetKeyboardType(UIInput.KeyboardType.Default);
		m_keyboard.SetDefaultMsg(string.Empty);
		// Limits input to 6 characters of full-width text, with no spaces.
		m_keyboard.SetLimit(6);
		m_keyboard.SetValue(string.Empty);
		m_keyboard.SetHankakuZenkakuOnly(2); // 全角(2)のみ許可.
		m_keyboard.useAlphabet = true;
		m_keyboard.useNumber = true;
		m_keyboard.useKana = true;
		m_keyboard.useSpace = false;
		// All three callbacks share the (inputNow, msg, check) signature, so the same handlers
		// serve both the keyboard and the manual calls in SceneMain and Open.
		m_keyboard.SetInputCB(InputOnOff);
		m_keyboard.SetVisibleCB(KeyboardPosition);
		m_keyboard.SetChangeCB(InputChange);
		m_keyboard.SetBtnKeyboardScene(m_btnDec.obj);
	}

	/// <summary>
	/// ボタンを押したらキーボードを閉じる.
	/// </summary>
	public IEnumerator OnClickStopKeyboardOff(GameObject obj)
	{
		// A null obj does nothing; otherwise the coroutine waits for AddInput to create the
		// keyboard before handing it the button.
		if ((obj != null))
		{
			// キーボード初期化待ち.
			while ((m_keyboard == null))
			{
				yield return null;
			}

			m_keyboard.SetBtnKeyboardScene(obj);
		}
	}

	/// <summary>
	/// 初期化基準の値を設定する.
	/// </summary>
	public void InitInput(int num)
	{
		if ((m_keyboard == null))
		{
			return;
		}

		// num indexes m_parent.m_name, so it must be a valid avatar slot; nothing happens before
		// the keyboard exists.
		m_keyboard.SetValue(m_parent.m_name[num]);
		m_keyboard.MsgCheck();
	}

	/// <summary>
	/// キーボード起動.
	/// </summary>
	private void InputOnOff(bool inputNow, string msg = null, bool check = true)
	{
		// テキスト状態を変更.
		InputChange(inputNow, msg, check);

		// キーボードの位置変更.
		KeyboardPosition(inputNow, null, true);
	}

	/// <summary>
	/// キーボードの位置変更.
	/// </summary>
	private void KeyboardPosition(bool inputNow, string msg = null, bool check = true)
	{
		// Moves the window to the top while typing or while the OS touch keyboard is shown; with
		// ScreenNow.y 720 and ScaleMin 1 that is y = 360 - 530 = -170, and the resting position is
		// y = -360 + 3 = -357; msg and check are not read.
		if (inputNow || TouchScreenKeyboard.visible)
		{
			// トップ.
			m_win.transform.localPosition = new Vector3(0, m_parent.ScreenNow.y / 2.0f / m_parent.ScaleMin - 530.0f);
		}
		else
		{
			// ボトム.
			m_win.transform.localPosition = new Vector3(0, -(m_parent.ScreenNow.y / 2.0f / m_parent.ScaleMin) + 3f);
		}
	}

	/// <summary>
	/// ボタン制御.
	/// </summary>
	private void InputChange(bool inputNow, string msg = null, bool check = true)
	{
		// Picks one of three button states: an empty value gives gray with SYS_CHARAMAKE_016, a
		// value that passes check gives yellow with SYS_CHARAMAKE_010, and a failing value gives
		// gray with red SYS_CHARAMAKE_015.
		if (string.IsNullOrEmpty(msg))
		{
			euiButton.SetSprite(m_btnDec.spr, euiButton.eType.Gray, true);
			euiLayoutBase.SetLabelMsg(m_btnDec.label, "SYS_CHARAMAKE_016");
			// The colour code is prepended after SetLabelMsg so that it applies to the localized
			// text.
			m_btnDec.label.text = "[696969]" + m_btnDec.label.text;
		}
		else if (check)
		{
			euiButton.SetSprite(m_btnDec.spr, euiButton.eType.Yellow, true);
			// SYS_CHARAMAKE_003 is registered under "msg" before the label text is set.
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_003");

			euiLayoutBase.SetLabelMsg(m_btnDec.label, "SYS_CHARAMAKE_010");
			m_btnDec.label.text = "[-]" + m_btnDec.label.text;
		}
		else
		{
			euiButton.SetSprite(m_btnDec.spr, euiButton.eType.Gray, true);
			euiLayoutBase.SetLabelMsg(m_btnDec.label, "SYS_CHARAMAKE_015");
			m_btnDec.label.text = "[FF0000]" + m_btnDec.label.text;
		}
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
		// A pending coroutine is left running and applies the latest m_visible once init ends.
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

	private void Open(int move = 1)
	{
		if (m_anim != null)
		{
			// move picks the clip, so move 2 plays "open2", one of the names registered in Init.
			uiUtil.PlayAnim(m_anim.transform, "open" + move);
		}

		// For the first avatar outside saloon mode, a name that is empty or still equal to either
		// default is replaced by the default for the chosen sex (1 picks m_dbMan), so changing sex
		// swaps the default without overwriting a typed name.
		if (
			m_parent.saloonMode == false
			&&
			m_parent.m_avaNum == 0
			&&
			m_parent.m_dbMan[0].name != null
			&&
			m_parent.m_dbWoman[0].name != null
			)
		{
			// 入力制御.
			if (
				string.IsNullOrEmpty(m_keyboard.GetValue())
				||
				m_keyboard.GetValue() == m_parent.m_dbMan[0].name
				||
				m_keyboard.GetValue() == m_parent.m_dbWoman[0].name
				)
			{
				if (m_parent.m_desc[0].sex == 1) // Man.
				{
					m_keyboard.SetValue(m_parent.m_dbMan[0].name);
				}
				else // Woman.
				{
					m_keyboard.SetValue(m_parent.m_dbWoman[0].name);
				}
			}
		}

		// 更新用.
		InputChange(m_keyboard.IsBusy(), m_keyboard.GetValue(), m_keyboard.MsgCheck());

		// 非同期処理をさせないようにここで設置.
		m_keyboard.Disp();
	}

	private void Close(int move = 1)
	{
		if (m_anim != null)
		{
			uiUtil.PlayAnim(m_anim.transform, "close" + move);
		}

		m_keyboard.DispOff();
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	public void StartChangeFlow(bool open = false)
	{
		// Stopping first means the latest call wins when transitions come in quick succession.
		StopChangeFlow();

		// コルーチンスタートの時間差を考慮して開始位置を整える.
		if (WaitAnimCol == null)
		{
			WaitAnimCol = WaitChangeFlow(open);
			CoroutineMng.Start(WaitAnimCol);
		}
	}

	private void StopChangeFlow()
	{
		if (WaitAnimCol != null)
		{
			CoroutineMng.Stop(WaitAnimCol);
			WaitAnimCol = null;
		}
	}

	/// <summary>
	/// それぞれ閉じたり開いたりの挙動を行う.
	/// </summary>
	private IEnumerator WaitChangeFlow(bool open = false)
	{
		// 構築が終わるまで数値を保持.
		m_pri = 10;
		while (!isInit)
		{
			yield return null;
		}

		// アニメーション移動先の指定.
		int move = 1;
		// The direction of the step change picks the clip: an unchanged step gives 1, a forward
		// move (stepOld 3, step 4) gives 2, and a backward move gives 3.
		if ((int)m_parent.m_stepOld < (int)m_parent.m_step)
		{
			move = 2;
		}

		if ((int)m_parent.m_stepOld > (int)m_parent.m_step)
		{
			move = 3;
		}

		// アニメーションの更新.
		if (open)
		{
			Open(move);
		}
		else
		{
			Close(move);
		}

		// カラになるのを回避 しないとstopできなくなる.
		WaitAnimCol = null;
	}

	public void TouchDecide(GameObject obj)
	{
		if (m_keyboard == null)
		{
			return;
		}
		// The name is stored below whether or not the check passes, and before the server answers.
		if (m_keyboard.MsgCheck())
		{
			ServerNameCheck();
		}

		// 値を保持.
		m_parent.m_name[m_parent.m_avaNum] = m_keyboard.GetValue();
	}

	/// <summary>
	/// サーバーに名前のチェックをしてもらう.
	/// </summary>
	private void ServerNameCheck()
	{
		// 他のタッチ当たり判定を落とす.
		m_parent.MainWinTouchActive(false);

		// キーボード落とす.
		m_keyboard.DispOff();

		// Touch on the main window and the keyboard stay off until ServerNameCheckCB answers; on
		// NG it turns them back on, and on OK the parent moves to the next step.
		SingletonMonoBehaviour<SessionMng>.instance.CharacterCheckName(
			new CBCommData(ServerNameCheckCB),
			m_keyboard.GetValue());
	}

	/// <summary>
	/// ServerNameCheckのコールバック.
	/// </summary>
	private void ServerNameCheckCB(CommData data)
	{
		bool ret = SessionUtil.JsonToCharacterCheckName(data);

		// OK.
		if (ret)
		{
			// This is the same button state that InputChange gives for a value that passes the
			// check.
			euiButton.SetSprite(m_btnDec.spr, euiButton.eType.Yellow, true);
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_003");

			euiLayoutBase.SetLabelMsg(m_btnDec.label, "SYS_CHARAMAKE_010");
			m_btnDec.label.text = "[-]" + m_btnDec.label.text;

			// 次の項目へ.
			m_parent.TouchNext(null);
		}
		// NG.
		else
		{
			euiButton.SetSprite(m_btnDec.spr, euiButton.eType.Gray, true);
			euiLayoutBase.SetLabelMsg(m_btnDec.label, "SYS_CHARAMAKE_015");
			m_btnDec.label.text = "[FF0000]" + m_btnDec.label.text;

			// 他のタッチ当たり判定を起こす.
			m_parent.MainWinTouchActive(true);

			// 重複のキーボード落とさない方式.
			m_keyboard.Disp();
		}
	}
}
