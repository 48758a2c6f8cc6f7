/*
 * Collects a year and a month on two pages inside the euiGemShop parent: an input window with two
 * on-screen number keyboards, and a confirmation window showing the entered values. SceneMain
 * waits for the parent's init, then borrows its shared title and two windows and wires both pages
 * once. The keyboards' change callbacks keep inpY and inpM current and switch the OK button's
 * look. OnTouchOk validates the values through the parent's SetPlayerAge and moves to page 2.
 * There, OnTouchOk2 passes them to SetPlayerAgeServer, and the reply hands control back to the
 * parent's list window.
 */
using UnityEngine;
using System.Collections;

public class euiGemShopInputBirth : euiScene 
{
	private const float TITLE_Y = 333f;
	// Title
	private const float TITLE_Y2 = 228f;
	// Title

	/// <summary>
	/// 閉じ際のコールバック
	/// </summary>
	public System.Action m_closeCB = null;

	public euiGemShop m_parent = null;

	
	#region var
	private euiKeyboard m_keyboard1 = null;
	private euiKeyboard m_keyboard2 = null;
	private euiGemShop.TITLE m_title = null;
	private euiGemShop.WIN m_win = null;
	private euiGemShop.WIN m_win2 = null;

	private IEnumerator m_WaitVisibleCor = null;


	/// <summary>
	/// Parsed year and month. Each InputChange resets its own field to -1 before parsing.
	/// </summary>
	private int inpY = -1;
	private int inpM = -1;
	/// <summary>
	/// Set while the server request is pending. It blocks the page-2 confirm and back buttons until
	/// OnTouchOk2cb clears it.
	/// </summary>
	private bool waitFlag = false;

	#endregion

	#region Scene
	/// <summary>
	/// The keyboards are separate scenes added through nguiMng, so they are ended here along with
	/// this scene.
	/// </summary>
	protected override void FinalizeScene()
	{
		if(m_keyboard1 != null)
		{
			m_keyboard1.EndScene();
		}
		if(m_keyboard2 != null)
		{
			m_keyboard2.EndScene();
		}
		StopVisible();
		Object.Destroy(gameObject);
	}
	
	protected override IEnumerator SceneMain()
	{
		isInit	= false;
		while(m_parent==null)
		{
			yield return new WaitForEndOfFrame();
		}		
		while(m_parent.isInit==false)
		{
			yield return new WaitForEndOfFrame();
		}
		Init();
		isInit	= true;
		yield break;
	}
	
	/// <summary>
	/// Both windows are wired once here. Open only retitles them and toggles which one is active.
	/// </summary>
	private void Init() 
	{
		renderQueue		= m_parent.renderQueue;
		m_transform.localScale	= Vector3.one*euiLayoutBase.screenScale;
		GetObjectParts();
		InitWin();
		InitWin2();
	}

	private void GetObjectParts()
	{
		m_title		= m_parent.m_title;
		m_win		= m_parent.m_winBirthInput;
		m_win2		= m_parent.m_winBirthCheck;
	}

	//入力
	private void InitWin()
	{
		euiButton.AddTouchEvent(m_win.btn[0].btn, OnTouchBack);
		euiButton.SetBackButton(m_win.btn[0].btn);
		uiUtil.SetLabelMsg(m_win.btn[0].label, "SYS_BACK");
		euiButton.AddTouchEvent(m_win.btn[1].btn, OnTouchOk);
		uiUtil.SetLabelMsg(m_win.btn[1].label, "SYS_MENU_GSP_0114");
		m_keyboard1 = AddInput(true);
		m_keyboard2 = AddInput(false);
		// Besides its tap handler, each button hides both keyboards on press and shows them again
		// on release.
		euiButton.AddTouchEvent(m_win.btn[0].btn, EarthUIButton.Trigger.OnPress, OnClickStopKeyboardOff);
		euiButton.AddTouchEvent(m_win.btn[0].btn, EarthUIButton.Trigger.OnRelease, OnClickStopKeyboardOn);
		euiButton.AddTouchEvent(m_win.btn[1].btn, EarthUIButton.Trigger.OnPress, OnClickStopKeyboardOff);
		euiButton.AddTouchEvent(m_win.btn[1].btn, EarthUIButton.Trigger.OnRelease, OnClickStopKeyboardOn);
	}

	/// <summary>
	/// Creates a hidden, empty number-pad keyboard scene bound to the year or month collider and
	/// label under Info_Set02. It limits input to 4 digits for the year and 2 for the month, and
	/// routes input and change events to the matching callbacks.
	/// </summary>
	private euiKeyboard AddInput(bool year)
	{
		euiKeyboard scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiKeyboard>(-1);
		scene.StartScene();
		Transform parent = m_win.offset.transform;
		if(year)
		{
			scene.Init(euiLayoutBase.FindComponent<BoxCollider>(parent, "Info_Set02/Num_Back01"), euiLayoutBase.FindComponent<EarthUILabel>(parent, "Info_Set02/label_ID01"));
		}
		else
		{
			scene.Init(euiLayoutBase.FindComponent<BoxCollider>(parent, "Info_Set02/Num_Back02"), euiLayoutBase.FindComponent<EarthUILabel>(parent, "Info_Set02/label_ID02"));
		}
		scene.DispOff();
		scene.SetKeyboardType(UIInput.KeyboardType.NumberPad);
		scene.SetDefaultMsg(string.Empty);
		scene.SetValue(string.Empty);
		scene.SetHankakuZenkakuOnly(1);
		scene.useAlphabet = false;
		scene.useNumber = true;
		scene.useKana = false;
		if(year)
		{
			scene.SetLimit(4);
			scene.SetInputCB(InputOnOff1);
			scene.SetChangeCB(InputChange1);
		}
		else
		{
			scene.SetLimit(2);
			scene.SetInputCB(InputOnOff2);
			scene.SetChangeCB(InputChange2);
		}
		return scene;
	}

	private void UpdateWin()
	{
		uiUtil.SetParent(m_title.obj, m_win.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0101");
		m_title.obj.transform.localPosition = new Vector3(0f, TITLE_Y);
	}

	//確認
	private void InitWin2()
	{
		euiButton.AddTouchEvent(m_win2.btn[0].btn, OnTouchBack2);
		euiButton.SetBackButton(m_win2.btn[0].btn);
		uiUtil.SetLabelMsg(m_win2.btn[0].label, "SYS_MENU_GSP_0113");
		euiButton.AddTouchEvent(m_win2.btn[1].btn, OnTouchOk2);
		uiUtil.SetLabelMsg(m_win2.btn[1].label, "SYS_MENU_GSP_0114");
		ChangeBtnColor(false);
	}

	private void UpdateWin2()
	{
		uiUtil.SetParent(m_title.obj, m_win2.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0101");
		m_title.obj.transform.localPosition = new Vector3(0f, TITLE_Y2);
		// Worked example: inputs 1990 and 5 produce 1990, then the SYS_MENU_GSP_0104 text, then 5,
		// then the SYS_MENU_GSP_0105 text.
		uiUtil.SetLabelText(m_win2.label[2], inpY+SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MENU_GSP_0104")+inpM+SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_MENU_GSP_0105"));
	}

	protected override void SetVisible(bool visible)
	{
		if(m_visible != visible)
		{
			m_visible = visible;
			// Always page 1; the confirmation page is reached only from OnTouchOk.
			StartVisible(1);
		}
	}
	public override bool IsActive()
	{
		if(m_win == null)
		{
			return false;
		}
		if(m_win.offset == null)
		{
			return false;
		}
		return m_win.offset.activeSelf;
	}
	#endregion
	
	//! StartVisible:Close:Open分割
	#region SplitVisible
	private void StartVisible(int page)
	{
		if(m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible(page);
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
	
	private void StopVisible()
	{
		if(m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;			
		}
		m_visible   = false;
		//オブジェクト無効化
		if(m_win != null && m_win.offset != null)
		{
			uiUtil.SetActive(m_win.offset, false);
		}
	}
	
	private IEnumerator WaitVisible(int page)
	{
		while(m_parent == null)
		{
			yield return new WaitForEndOfFrame();
		}
		while(m_parent.isLoadStart == false)
		{
			yield return new WaitForEndOfFrame();
		}
		m_parent.ChangeLoadPriority(10);

		while(isInit == false)
		{
			yield return new WaitForEndOfFrame();
		}
		if(m_visible == true)
		{
			Open(page);
		}
		else
		{
			Close();
		}

		m_WaitVisibleCor = null;
		yield break;
	}
	
	private void Open(int page)
	{
		m_parent.SetActiveAllObject(false,false);
		uiUtil.SetActive(m_title.obj,true);
		if(page==1)
		{
			// Only page 1 starts a fade, and Close reverses it with FadeIn.
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);

			UpdateWin();
			uiUtil.SetActive(m_win.offset, true);
			uiUtil.SetActive(m_win2.offset, false);
			// The keyboards are created hidden in AddInput, so opening page 1 shows them.
			OnClickStopKeyboardOn();
		}
		if(page==2)
		{
			UpdateWin2();
			uiUtil.SetActive(m_win.offset, false);
			uiUtil.SetActive(m_win2.offset, true);
		}
	}
	
	private void Close()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

		if(m_closeCB != null)
		{
			m_closeCB();        
			m_closeCB = null;
		}
		EndScene();
	}
	#endregion

	//! コールバック
	#region CB
	/// <summary>
	/// もどるボタンが押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchBack(GameObject obj)
	{
		// Back returns to the parent's view when its gem-use window check passes; otherwise it
		// ends the whole shop.
		if(m_parent.ActiveCheckGemUseWindow())
		{
			m_parent.StartVisible();
		}
		else
		{
			m_parent.EndScene();
		}

	}
	private void OnTouchBack2(GameObject obj)
	{
		if(waitFlag){return;}
		StartVisible(1);
	}
	/// <summary>
	/// OKボタンが押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchOk(GameObject obj)
	{
		inpY = -1;
		inpM = -1;
		// The keyboard values are read again here. Empty input, non-numeric input and values that
		// SetPlayerAge rejects each show their own error and stay on page 1.
		if(m_keyboard1.GetValue().Length<=0 || m_keyboard2.GetValue().Length<=0)
		{
			Earth.Dialog.Disp("ERROR_MENU_GSP_0015", null);
			return;
		}
		if(int.TryParse(m_keyboard1.GetValue(), out inpY)==false || int.TryParse(m_keyboard2.GetValue(), out inpM)==false)
		{
			Earth.Dialog.Disp("ERROR_MENU_GSP_0016", null);
			return;
		}
		if(!m_parent.SetPlayerAge(inpY, inpM, true))
		{
			// The current year and the current month minus one are inserted for the rejection
			// message.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("year",EarthUtil.NowDateTime().Year);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("month",EarthUtil.NowDateTime().Month-1);
			Earth.Dialog.Disp("ERROR_MENU_GSP_0017", null);
			return;
		}
		StartVisible(2);
	}

	/// <summary>
	/// OKボタン②が押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchOk2(GameObject obj)
	{
		if(!isInit){return;}
		if(waitFlag){return;}
		// A false return leaves waitFlag clear, so the button stays usable.
		if(!m_parent.SetPlayerAgeServer(OnTouchOk2cb, inpY, inpM))
		{
			return;
		}
		waitFlag = true;
	}

	/// <summary>
	/// Clears the wait and hands control to the parent's LIST window.
	/// </summary>
	private void OnTouchOk2cb(CommData data=null)
	{
		waitFlag = false;
		m_parent.nowWindow = euiGemShop.eWIN.LIST;
		m_parent.StartVisible();
	}

	private void OnClickStopKeyboardOff(GameObject obj=null)
	{
		m_keyboard1.DispOff();
		m_keyboard2.DispOff();
	}

	private void OnClickStopKeyboardOn(GameObject obj=null)
	{
		m_keyboard1.Disp();
		m_keyboard2.Disp();
	}

	private void InputOnOff1(bool inputNow, string msg=null, bool check=true)
	{
		InputChange1(inputNow, msg, check);
		KeyboardPosition(inputNow);
	}

	private void InputOnOff2(bool inputNow, string msg=null, bool check=true)
	{
		InputChange2(inputNow, msg, check);
		KeyboardPosition(inputNow);
	}

	private void InputChange1(bool inputNow, string msg=null, bool check=true)
	{
		// Worked example: typing 1990 while inpM holds 5 enables the OK look. Clearing the month
		// then sets inpM to -1 and grays the button again.
		inpY = -1;
		if(msg.Length<=0)
		{
			ChangeBtnColor(false);
		}
		else if(int.TryParse(msg, out inpY)==false)
		{
			ChangeBtnColor(false);
		}
		else
		{
			ChangeBtnColor((inpY>-1&&inpM>-1));
		}
	}

	private void InputChange2(bool inputNow, string msg=null, bool check=true)
	{
		inpM = -1;
		if(msg.Length<=0)
		{
			ChangeBtnColor(false);
		}
		else if(int.TryParse(msg, out inpM)==false)
		{
			ChangeBtnColor(false);
		}
		else
		{
			ChangeBtnColor((inpY>-1&&inpM>-1));
		}
	}

	/// <summary>
	/// Yellow marks the page-1 OK button as usable and gray as not. The button keeps its handler,
	/// so OnTouchOk still validates on every tap.
	/// </summary>
	private void ChangeBtnColor(bool enable)
	{
		if(enable==true)
		{
			euiButton.SetSprite(m_win.btn[1].spr, euiButton.eType.Yellow, true);
			euiButton.SetLabel(m_win.btn[1].label, euiButton.eType.Yellow, true);
		}
		else
		{
			euiButton.SetSprite(m_win.btn[1].spr, euiButton.eType.Gray, false);
			euiButton.SetLabel(m_win.btn[1].label, euiButton.eType.Gray, false);
		}
	}

	private void KeyboardPosition(bool inputNow)
	{
		// While either field is being edited or the system touch keyboard is up, the input window
		// moves up 180 units and the top status bar is hidden. Otherwise, both are restored.
		if(inputNow == true || TouchScreenKeyboard.visible == true)
		{
			m_win.offset.transform.localPosition = new Vector3(0f, 180f);
			Earth.TopUI.Status.DispOff();
		}
		else
		{
			m_win.offset.transform.localPosition = new Vector3(0f, 0f);
			Earth.TopUI.Status.Disp();
		}

	}

	#endregion
}
