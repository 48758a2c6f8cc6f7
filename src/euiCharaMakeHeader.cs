/*
 * Loads the "CharaMake_Info" layout under the character-make parent. It then finds the window's
 * two animators, the title label and three pairs of arrow labels, and leaves the window hidden.
 * SetVisible and StartChangeFlow each start a coroutine kept in a field. Both coroutines wait for
 * isInit, so calls made while the layout is still loading only take effect after Init has run. A
 * flow change plays the matching "flowN" animation, inserts a message, sets the title from the
 * parent's m_step and recolours the arrow labels. FinalizeScene unloads the window and stops both
 * coroutines before destroying the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiCharaMakeHeader : euiScene
{
	public euiCharaMake m_parent;

	/// <summary>
	/// SceneMain polls this while the layout loads and passes any change to the loader. WaitVisible
	/// sets it to 10 when a show or hide request arrives.
	/// </summary>
	public int m_pri = 60;
	private nguiObject m_win;
	private EarthUIAnimator m_anim1;
	private EarthUIAnimator m_anim2;

	private EarthUILabel m_labelTitle;
	/// <summary>
	/// In each pair, index 0 is the label under the Ac_ arrow and index 1 the one under the De_
	/// arrow. Both get the same text.
	/// </summary>
	private EarthUILabel[] m_label1 = new EarthUILabel[2];
	private EarthUILabel[] m_label2 = new EarthUILabel[2];
	private EarthUILabel[] m_label3 = new EarthUILabel[2];

	//	終了処理
	protected override void FinalizeScene()
	{
		base.UnloadObject(ref m_win);
		m_win = null;

		StopVisible();
		StopChangeFlow();
		GameObject.Destroy(base.gameObject);
	}

	//	初期化処理
	protected override IEnumerator SceneMain()
	{
		/* 初期化が終わるまで待つ */
		isInit = false;
		// The local copy lets the loop notice a changed m_pri and call ChangeLoadPriority once per
		// change, not every frame.
		int pri = m_pri;

		uiUtil.SetParent(base.gameObject, m_parent.gameObject);

		if (m_win == null) {
			m_win = base.LoadObject("CharaMake_Info");
		}

		while (!m_win.isLoaded) {
			if (pri != m_pri && m_win != null) {
				pri = m_pri;
				euiLayoutBase.ChangeLoadPriority(m_win, pri);
			}
			yield return null;
		}

		// isInit becomes true only after Init, so the waiting coroutines never reach null
		// animators or labels.
		Init();
		isInit = true;
		yield break;
	}

	void Init()
	{
		// 親にセット＆ 情報を初期化するだけ
		m_win.Instantiate(this.m_transform);
		m_anim1 = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, null);
		m_anim2 = euiLayoutBase.FindComponent<EarthUIAnimator>(m_win.transform, "Offset/ChrMake_WorkFlow");
		m_labelTitle = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform, "Offset/Create_Title/Head Label");

		uiUtil.InitAnim(m_anim1.transform, new string[] {"idle_out", "open", "close"});
		uiUtil.InitAnim(m_anim2.transform, new string[] {"flow1", "flow2", "flow3"});

		uiUtil.RegisterAnimCallBack(m_anim1.transform, OnEndWinAnim);

		Initlabel();

		if (!m_parent.saloonMode) {
			uiUtil.SetActive(m_win.transform, "Offset/Txt_Label", true);
			uiUtil.SetLabelMsg(m_win.transform, "Offset/Txt_Label", "SYS_CHARAMAKE_026");
		}

		SetFullScreenSize();

		uiUtil.SetActive(m_win.gameObject, false);
	}

	private void Initlabel()
	{
		// Each lookup is done only while its slot is empty. The message texts are reassigned on
		// every call.
		if (m_label1[0] == null) {
			m_label1[0] = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform,"Offset/ChrMake_WorkFlow/Ac_Arrow1/Arrow Label");
		}
		if (m_label1[1] == null) {
			m_label1[1] = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform,"Offset/ChrMake_WorkFlow/De_Arrow1/Arrow Label");
		}
		euiLayoutBase.SetLabelMsg(m_label1[0], "SYS_CHARAMAKE_001");
		euiLayoutBase.SetLabelMsg(m_label1[1], "SYS_CHARAMAKE_001");

		if (m_label2[0] == null) {
			m_label2[0] = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform,"Offset/ChrMake_WorkFlow/Ac_Arrow2/Arrow Label");
		}
		if (m_label2[1] == null) {
			m_label2[1] = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform,"Offset/ChrMake_WorkFlow/De_Arrow2/Arrow Label");
		}
		euiLayoutBase.SetLabelMsg(m_label2[0], "SYS_CHARAMAKE_002");
		euiLayoutBase.SetLabelMsg(m_label2[1], "SYS_CHARAMAKE_002");

		if (m_label3[0] == null) {
			m_label3[0] = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform,"Offset/ChrMake_WorkFlow/Ac_Arrow3/Arrow Label");
		}
		if (m_label3[1] == null) {
			m_label3[1] = euiLayoutBase.FindComponent<EarthUILabel>(m_win.transform,"Offset/ChrMake_WorkFlow/De_Arrow3/Arrow Label");
		}
		euiLayoutBase.SetLabelMsg(m_label3[0], "SYS_CHARAMAKE_003");
		euiLayoutBase.SetLabelMsg(m_label3[1], "SYS_CHARAMAKE_003");

		// This shows the parent object of every arrow label. WaitChangeFlow later hides the third
		// pair unless flow is 3.
		uiUtil.SetActive(m_label1[0].transform.parent.transform, true);
		uiUtil.SetActive(m_label1[1].transform.parent.transform, true);
		uiUtil.SetActive(m_label2[0].transform.parent.transform, true);
		uiUtil.SetActive(m_label2[1].transform.parent.transform, true);
		uiUtil.SetActive(m_label3[0].transform.parent.transform, true);
		uiUtil.SetActive(m_label3[1].transform.parent.transform, true);
	}

	/// <summary>
	/// Each pair's text is reset from its message key before a colour tag is prepended, so tags
	/// never pile up across calls. The pair matching flow gets [FFFF00] and the others get [-].
	/// Above 3, the third pair gets [696969]. Example, flow 2: pair 1 "[-]…", pair 2 "[FFFF00]…",
	/// pair 3 "[-]…".
	/// </summary>
	private void SetlabelColor(int flow)
	{
		euiLayoutBase.SetLabelMsg(m_label1[0], "SYS_CHARAMAKE_001");
		euiLayoutBase.SetLabelMsg(m_label1[1], "SYS_CHARAMAKE_001");

		if(flow == 1) {
			m_label1[0].text = "[FFFF00]"+ m_label1[0].text;
			m_label1[1].text = "[FFFF00]"+ m_label1[1].text;
		} else {
			m_label1[0].text = "[-]"+ m_label1[0].text;
			m_label1[1].text = "[-]"+ m_label1[1].text;
		}

		euiLayoutBase.SetLabelMsg(m_label2[0], "SYS_CHARAMAKE_002");
		euiLayoutBase.SetLabelMsg(m_label2[1], "SYS_CHARAMAKE_002");
		if(flow == 2) {
			m_label2[0].text = "[FFFF00]"+ m_label2[0].text;
			m_label2[1].text = "[FFFF00]"+ m_label2[1].text;
		} else {
			m_label2[0].text = "[-]"+ m_label2[0].text;
			m_label2[1].text = "[-]"+ m_label2[1].text;
		}
		euiLayoutBase.SetLabelMsg(m_label3[0], "SYS_CHARAMAKE_003");
		euiLayoutBase.SetLabelMsg(m_label3[1], "SYS_CHARAMAKE_003");
		if(flow == 3) {
			m_label3[0].text = "[FFFF00]"+ m_label3[0].text;
			m_label3[1].text = "[FFFF00]"+ m_label3[1].text;
		} else if(flow < 3) {
			m_label3[0].text = "[-]"+ m_label3[0].text;
			m_label3[1].text = "[-]"+ m_label3[1].text;
		} else {
			m_label3[0].text = "[696969]"+ m_label3[0].text;
			m_label3[1].text = "[696969]"+ m_label3[1].text;
		}
	}

	private void SetFullScreenSize()
	{
		Transform work = null;
		// This places the window at half the parent's current screen height divided by ScaleMin.
		// Example: ScreenNow.y 720 and ScaleMin 1.5 give y = 240.
		m_win.transform.localPosition = new Vector3( 0.0f, m_parent.ScreenNow.y / 2f / m_parent.ScaleMin );

		work = m_win.transform.Find("Offset/Create_Title");
		// The title bar is stretched in x by WinScale.x. The label's x scale then becomes new x /
		// (new x × WinScale.x), which is 1/WinScale.x. For example, WinScale.x 2 gives 0.5. The
		// label's y scale is copied from the bar.
		work.localScale = new Vector3( work.localScale.x * m_parent.WinScale.x, work.localScale.y );
		m_labelTitle.transform.localScale = new Vector3( work.localScale.x / (work.localScale.x * m_parent.WinScale.x), work.localScale.y);
	}

	//	表示状態を設定
	//	visible		false:非表示 true:表示
	protected override void SetVisible(bool visible)
	{
		// Repeating the current state is ignored, so no coroutine is started.
		if (visible == this.m_visible)
			return;

		m_visible = visible;
		StartVisible();
	}

	#region 表示・非表示

	private IEnumerator WaitVisibleCol;

	//	表示非表示開始
	void StartVisible()
	{
		// Only one WaitVisible runs at a time. It reads m_visible only after isInit is true, so a
		// change made before that point is honoured.
		if (WaitVisibleCol == null) {
			WaitVisibleCol = WaitVisible();
			CoroutineMng.Start(WaitVisibleCol);
		}
	}

	void StopVisible()
	{
		if (WaitVisibleCol != null) {
			CoroutineMng.Stop(WaitVisibleCol);
			WaitVisibleCol = null;
		}
	}

	//	表示・非表示 アニメ
	private IEnumerator WaitVisible()
	{
		m_pri = 10;

		while (!isInit) {
			yield return null;
		}

		if (m_visible) {
			Open();
		}
		else {
			Close();
		}
		// Clearing the field lets the next SetVisible start a fresh coroutine.
		WaitVisibleCol = null;
	}

	#endregion

	//	開く
	void Open()
	{
		if (m_anim1 != null) {
			uiUtil.PlayAnim(m_anim1.transform, "open");
		}
	}

	//	閉じる
	void Close()
	{
		// Close deactivates the animator's object directly; it does not play "close".
		if (m_anim1 != null) {
			uiUtil.SetActive(m_anim1.transform, false);
		}
	}

	void OnEndWinAnim(GameObject obj, string tag)
	{
		if (tag == "open") {
		}

		if (tag == "close") {
		}
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	#region フロー切り替え関連

	private IEnumerator WaitAnimCol;

	public void StartChangeFlow(int flow)
	{
		// Stopping first cancels a request still waiting for init, so the newest flow wins. After
		// that, the null check always passes.
		StopChangeFlow();
		if (WaitAnimCol == null) {
			WaitAnimCol = WaitChangeFlow(flow);
			CoroutineMng.Start(WaitAnimCol);
		}
	}

	void StopChangeFlow()
	{
		if (WaitAnimCol != null) {
			CoroutineMng.Stop(WaitAnimCol);
			WaitAnimCol = null;
		}
	}

	//	フロー切り替え
	private IEnumerator WaitChangeFlow(int flow)
	{
		while (!isInit) {
			yield return null;
		}

		if (m_anim2 != null) {
			// A flow outside 1..3 skips the animation but still updates the messages and labels.
			// Flow 4, for example, greys the third pair and then hides it.
			if (flow >= 1 && flow <= 3) {
				uiUtil.PlayAnim(m_anim2.transform, "flow"+flow);
			}
		}

		// The message key follows the parent's step, not the flow argument. CHECK and CHARA share
		// a key.
		switch (m_parent.m_step) {
		case euiCharaMake.STEP.SEX:
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_001");
			break;
		case euiCharaMake.STEP.NAME:
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_003");
			break;
		case euiCharaMake.STEP.CHECK:
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_023");
			break;
		case euiCharaMake.STEP.CHARA:
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_023");
			break;
		default:
			msgMng.instance.InsertMsg("msg", "SYS_CHARAMAKE_002");
			break;
		}
		if (m_parent.m_step == euiCharaMake.STEP.CHECK || m_parent.m_step == euiCharaMake.STEP.CHARA) {
			euiLayoutBase.SetLabelMsg(m_labelTitle, "SYS_CHARAMAKE_013");
		}
		else if (m_parent.m_step == euiCharaMake.STEP.NAME) {
			euiLayoutBase.SetLabelMsg(m_labelTitle, "SYS_CHARAMAKE_016");
		}
		else {
			euiLayoutBase.SetLabelMsg(m_labelTitle, "SYS_CHARAMAKE_012");
		}

		SetlabelColor(flow);
		// The third arrow pair is shown only at flow 3.
		uiUtil.SetActive(m_label3[0].transform.parent.transform, flow == 3);

		WaitAnimCol = null;
		yield break;
	}

	#endregion

}
