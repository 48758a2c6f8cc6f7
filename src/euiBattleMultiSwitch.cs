/*
 * Loads the Stamp_UI prefab holding the speak and stamp buttons, and manages the two
 * euiMultiStampWindow scenes they open. Load starts the asset load; Init instantiates the prefab
 * once and hides it with colliders off; SetVisible plays "open" or "close", and colliders return
 * only on the "open" animation event. Each button hides the other window and toggles its own,
 * creating it on first tap and reopening it on the page it was closed on. StampEndScene ends both
 * windows and forgets them, and Unload calls it.
 */
using System;
using UnityEngine;
using Earth.BattleUI;
using Earth.Multi;
#region CommandMenuBarTmp
/// <summary>
/// スタンプ・会話のスイッチ部分。
/// </summary>
#endregion
public class euiBattleMultiSwitch : euiLayout
{
	private nguiObject stampUI;
	private Transform rootTrans;
	public Action OnOpenMultiSwitchUI;
	public Action OnCloseMultiSwitchUI;

	private euiMultiStampWindow m_speakWindow;
	private euiMultiStampWindow m_stampWindow;
	/// <summary>
	/// Page each window showed when it last closed, starting at 0, saved by CloseSpeak and
	/// CloseStamp.
	/// </summary>
	private int m_speakPage;
	private int m_stampPage;


	#region Load/Init/Unload
	public void Load()
	{
		if (stampUI == null) { stampUI = LoadObject("Stamp_UI"); }
	}
	public void Init()
	{
		// Instantiates only once, since afterwards stampUI.gameObject is set; Load must have run
		// first.
		if (stampUI != null && stampUI.gameObject == null)
		{
			rootTrans = stampUI.Instantiate(m_transform).transform;
			uiUtil.InitAnim(rootTrans, null, new string [] { "idle_out", "idle", "open", "close" });
			uiUtil.RegisterAnimCallBack(rootTrans, OnAnimEvent);
			uiUtil.SetActive(rootTrans, false);

			SetEnabledColliders(false);

			euiButton.AddTouchEvent(rootTrans, "Offset/Btn_Speak", OnTapSpeak);
			euiButton.AddTouchEvent(rootTrans, "Offset/Btn_Stamp", OnTapStamp);
			
			euiButton.SetSE(rootTrans, "Offset/Btn_Speak", null);
			euiButton.SetSE(rootTrans, "Offset/Btn_Stamp", null);
		}
	}
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible) { return; }
		m_visible = visible;

		// Colliders go off as closing starts, but on opening they wait for the "open" animation
		// event, so the buttons cannot be tapped mid-animation.
		if (!visible)
		{
			SetEnabledColliders(false);
		}

		uiUtil.PlayAnim(rootTrans, visible ? "open" : "close");
	}
	public override void Unload()
	{
		UnloadObject(ref stampUI);
		StampEndScene();
		base.Unload();
	}

	public override bool isLoaded
	{
		get
		{
			// With nothing loading (stampUI null) the layout counts as loaded and error-free.
			if ((stampUI != null) && (!stampUI.isLoaded)) { return false; }
			return true;
		}
	}
	public override bool isError
	{
		get
		{
			if ((stampUI != null) && (stampUI.isError)) { return true; }
			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		if (stampUI != null) { stampUI.ChangeLoadPriority(pri); }
	}
	#endregion

	private void OnAnimEvent(GameObject sender, string tag)
	{
		if (tag == "open")
		{
			SetEnabledColliders(true);
		}
	}

	private void OnTapSpeak(GameObject sender)
	{
		CookInfoWindow.DispOff();

		if (m_stampWindow != null)
		{
			m_stampWindow.DispOff();
		}
		// A second tap on Speak while its window shows just hides it, so the button toggles.
		if (m_speakWindow != null && m_speakWindow.IsDisp())
		{
			m_speakWindow.DispOff();
			return;
		}

		if (m_speakWindow == null)
		{
			// Created on first use with four pages and euiMultiStampSetting's render queue;
			// CloseSpeak saves its page when it closes.
			m_speakWindow = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiMultiStampWindow>();
			m_speakWindow.m_mode = euiMultiStampWindow.eMode.Speak;
			m_speakWindow.m_pageMax = 4;
			m_speakWindow.m_windowY = -225;
			m_speakWindow.renderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiMultiStampSetting>();
			m_speakWindow.m_closeCB = CloseSpeak;
			m_speakWindow.StartScene();
		}

		// Restores the saved page, so speak left on page 2 reopens on page 2.
		m_speakWindow.m_page = m_speakPage;
		m_speakWindow.Disp();

        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
	}
	void CloseSpeak()
    {
		if (m_speakWindow != null) { m_speakPage = m_speakWindow.m_page; }
	}

	private void OnTapStamp(GameObject sender)
	{
		CookInfoWindow.DispOff();

		if (m_speakWindow != null)
		{
			m_speakWindow.DispOff();
		}
		if (m_stampWindow != null && m_stampWindow.IsDisp())
		{
			m_stampWindow.DispOff();
			return;
		}
		

		if (m_stampWindow == null)
		{
			m_stampWindow = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiMultiStampWindow>();
			m_stampWindow.m_mode = euiMultiStampWindow.eMode.Stamp;
			// The stamp window gets three pages; otherwise it is set up like the speak window.
			m_stampWindow.m_pageMax = 3;
			m_stampWindow.m_windowY = -225;
			m_stampWindow.renderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiMultiStampSetting>();
			m_stampWindow.m_closeCB = CloseStamp;
			m_stampWindow.StartScene();
		}

		m_stampWindow.m_page = m_stampPage;
		m_stampWindow.Disp();

        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seCOMMAND", -1f, -1f);
    }
	void CloseStamp()
	{
		if (m_stampWindow != null) { m_stampPage = m_stampWindow.m_page; }
	}


    public void StampEndScene()
    {
        Stamp.StampDispOff();

        if (m_speakWindow != null)
        {
            m_speakWindow.EndScene();
        }
        if (m_stampWindow != null)
        {
            m_stampWindow.EndScene();
        }
        m_speakWindow = null;
        m_stampWindow = null;
    }

    /// <summary>
    /// With windowOnly true the Stamp display stays up. Unlike StampEndScene, the windows are
    /// hidden but kept for reuse.
    /// </summary>
    public void StampDispOffScene(bool windowOnly = false)
    {
        if( ! windowOnly ) Stamp.StampDispOff();

        if (m_speakWindow != null)
        {
            m_speakWindow.DispOff();
        }
        if (m_stampWindow != null)
        {
            m_stampWindow.DispOff();
        }
    }
}
