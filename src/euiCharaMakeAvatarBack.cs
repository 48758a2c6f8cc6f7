/*
 * Scene attached to euiCharaMake that lays out three selectable panels, one per avatar slot. In
 * saloon mode it also shows a title layout and a message layout. SceneMain loads the layouts at
 * priority m_pri, builds the panels in Init and then sets isInit. Becoming visible starts
 * WaitVisible, which blocks touches, shows each panel's ready state and name from PanelSet,
 * positions the three equipment-window avatars and fades them in. On the first visible pass,
 * WaitAvatarLoad gives each avatar its description from the parent. Touching a panel stops this
 * work, hides the avatars and calls the parent's Restart with that slot index.
 */
using System.Collections;
using UnityEngine;

public class euiCharaMakeAvatarBack : euiScene
{
	/// <summary>
	/// Objects for one slot, found inside one cloned panel, plus the ready flag and name that
	/// DispPanel shows.
	/// </summary>
	private class Back
	{
		public GameObject panel;

		public EarthUILabel label;

		public EarthUILabel nameLabel;

		public Transform offset;

		public GameObject win;

		public GameObject btn;

		public EarthUILabel btnLabel;

		/// <summary>
		/// Decides whether the panel's Window1_Offset part is active.
		/// </summary>
		public bool ready;

		public string name = string.Empty;
	}

	public euiCharaMake m_parent;

	private nguiObject m_win;

	private nguiObject m_title;

	private nguiObject m_usagi;

	/// <summary>
	/// Three slots. Every loop and the range check in PanelSet assume this length.
	/// </summary>
	private Back[] m_back = new Back[3]
	{
		new Back(),
		new Back(),
		new Back()
	};

	private IEnumerator WaitVisibleCol;

	/// <summary>
	/// Load priority for the layouts. SceneMain checks it each frame while loading and passes any
	/// change on, and WaitVisible sets it to 10.
	/// </summary>
	public int m_pri = 60;

	/// <summary>
	/// The avatar descriptions are sent only on the first visible pass.
	/// </summary>
	private bool firstOpen = true;

	/// <summary>
	/// Stays true until the saloon message has been shown once with its delay; after that the
	/// message appears together with the title.
	/// </summary>
	private bool usagiChat = true;

	protected override void FinalizeScene()
	{
		StopVisible();
		UnloadObject(ref m_win);
		UnloadObject(ref m_title);
		UnloadObject(ref m_usagi);
		Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Only layouts that have been requested, and so are non-null, are changed.
	/// </summary>
	public void ChangeLoadPriority(int pri)
	{
		if (m_win != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_win, pri);
		}
		if (m_title != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_title, pri);
		}
		if (m_usagi != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_usagi, pri);
		}
	}

	protected override IEnumerator SceneMain()
	{
		isInit = false;
		int p_ = m_pri;
		Load();
		// Saloon mode waits for all three layouts and any other mode waits only for the panel
		// window, matching what Load requested.
		if (m_parent.saloonMode)
		{
			while (!m_win.isLoaded || !m_title.isLoaded || !m_usagi.isLoaded)
			{
				if (p_ != m_pri)
				{
					p_ = m_pri;
					ChangeLoadPriority(p_);
				}
				yield return null;
			}
		}
		else
		{
			while (!m_win.isLoaded)
			{
				if (p_ != m_pri)
				{
					p_ = m_pri;
					ChangeLoadPriority(p_);
				}
				yield return null;
			}
		}
		Init();
		isInit = true;
		// Applies any visibility set before init finished, because DispPanel does nothing until
		// isInit is true.
		DispPanel(m_visible);
	}

	private void Load()
	{
		if (m_win == null)
		{
			m_win = LoadObject("Chara_Sel_Info");
		}
		if (m_parent.saloonMode)
		{
			if (m_title == null)
			{
				m_title = LoadObject("Beauty_Salon_Title");
			}
			if (m_usagi == null)
			{
				m_usagi = LoadObject("Beauty_Salon_Message");
			}
		}
	}

	private void Init()
	{
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		for (int i = 0; i < 3; i++)
		{
			InitWin(i);
		}
		for (int j = 0; j < 3; j++)
		{
			// Each label is moved under the parent's transform but keeps its world position. For
			// this reason DispPanel and SetVisible switch the labels separately from the panels.
			Vector3 position = m_back[j].label.transform.position;
			uiUtil.SetParent(m_back[j].label.transform, m_parent.transform);
			m_back[j].label.transform.position = position;
		}
		if (m_parent.saloonMode)
		{
			InitTitle();
			InitUsagi();
		}
	}

	private void InitWin(int i)
	{
		// Slot 0 is instantiated from the layout and slots 1 and 2 are cloned from slot 0's panel,
		// so slot 0 must be built first. Every copy then loses its Window2_Offset part.
		if (i == 0)
		{
			m_back[i].panel = m_win.Instantiate(m_transform);
		}
		else
		{
			m_back[i].panel = Object.Instantiate(m_back[0].panel);
			uiUtil.SetParent(m_back[i].panel.transform, m_transform);
		}
		Object.Destroy(euiLayoutBase.FindGameObject(m_back[i].panel.transform, "Offset/Window2_Offset"));
		m_back[i].label = euiLayoutBase.FindComponent<EarthUILabel>(m_back[i].panel.transform, "Offset/Chara_Label");
		m_back[i].nameLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_back[i].panel.transform, "Offset/Name_Label");
		m_back[i].offset = m_back[i].panel.transform.Find("Offset/Window1_Offset");
		m_back[i].win = euiLayoutBase.FindGameObject(m_back[i].panel.transform, "Offset/Window1_Offset/Window");
		m_back[i].btn = euiLayoutBase.FindGameObject(m_back[i].panel.transform, "Offset/Next_Btn");
		m_back[i].btnLabel = euiLayoutBase.FindComponent<EarthUILabel>(m_back[i].panel.transform, "Offset/Next_Btn/Next Label");
		float y = 26f;
		if (!m_parent.saloonMode)
		{
			y = 86f;
		}
		if (i == 0)
		{
			m_back[i].panel.transform.localPosition = new Vector3(0f, y);
		}
		if (i == 1)
		{
			m_back[i].panel.transform.localPosition = new Vector3(-160f, y);
		}
		if (i == 2)
		{
			m_back[i].panel.transform.localPosition = new Vector3(160f, y);
		}
		m_back[i].offset.transform.localPosition = new Vector3(0f, -40f);
		m_back[i].win.transform.localScale = new Vector3(0.46f, 0.63f);
		m_back[i].win.transform.localPosition = new Vector3(0f, 12f);
		// Small screens enlarge the panels. For example, ScaleMin 0.6 gives 0.72 / 0.6 = 1.2, so
		// the panels are scaled by 1.2 and the side panels move to x = -192 and 192, keeping their
		// spacing in proportion.
		if (m_parent.ScaleMin < 0.72f)
		{
			float panelScale = 0.72f / m_parent.ScaleMin;
			m_back[i].panel.transform.localScale = Vector3.one * panelScale;
			if (i == 1)
			{
				m_back[i].panel.transform.localPosition = new Vector3(-160f * panelScale, y);
			}
			if (i == 2)
			{
				m_back[i].panel.transform.localPosition = new Vector3(160f * panelScale, y);
			}
		}
		m_back[i].nameLabel.transform.transform.localPosition = new Vector3(0f, -184f);
		m_back[i].nameLabel.transform.Find("Name_Back").localScale = new Vector3(0.85f, 1f);
		m_back[i].btn.transform.localPosition = new Vector3(0f, -250f);
		m_back[i].label.transform.localPosition = new Vector3(0f, 194f);
		if (i == 0)
		{
			euiLayoutBase.SetLabelMsg(m_back[i].label, "SYS_CHARAMAKE_024");
		}
		else
		{
			// The slot number is inserted as "num" before the message is set, so labels 1 and 2
			// show their own number.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", i);
			euiLayoutBase.SetLabelMsg(m_back[i].label, "SYS_CHARAMAKE_025");
		}
		// Each slot has its own handler on both the button and the window, so the touched index
		// reaches Restart.
		if (i == 0)
		{
			euiButton.AddTouchEvent(m_back[i].btn, EarthUIButton.Trigger.OnPress, TouchPanel0);
			euiButton.AddTouchEvent(m_back[i].win, EarthUIButton.Trigger.OnPress, TouchPanel0);
		}
		if (i == 1)
		{
			euiButton.AddTouchEvent(m_back[i].btn, EarthUIButton.Trigger.OnPress, TouchPanel1);
			euiButton.AddTouchEvent(m_back[i].win, EarthUIButton.Trigger.OnPress, TouchPanel1);
		}
		if (i == 2)
		{
			euiButton.AddTouchEvent(m_back[i].btn, EarthUIButton.Trigger.OnPress, TouchPanel2);
			euiButton.AddTouchEvent(m_back[i].win, EarthUIButton.Trigger.OnPress, TouchPanel2);
		}
		// Panels start hidden until DispPanel shows them.
		uiUtil.SetActive(m_back[i].panel, false);
	}

	private void InitTitle()
	{
		m_title.Instantiate(m_transform);
		Transform titleTransform = m_title.transform;
		// Places the title 40 units below the top edge in local units. For example, ScreenNow.y
		// 720 and ScaleMin 1 give 360 - 40 = 320.
		titleTransform.localPosition = new Vector3(0f, m_parent.ScreenNow.y / 2f / m_parent.ScaleMin - 40f);
		m_title.transform.Find("Offset/Title_Obj").localScale = new Vector3(0.5f * m_parent.WinScale.x, 0.5f);
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_title.transform, "Offset/Title_Label"), "SYS_SERV_HOUSE");
		uiUtil.SetActive(m_title, false);
	}

	private void InitUsagi()
	{
		m_usagi.Instantiate(m_transform);
		// Places the message 220 units above the bottom edge. For example, ScreenNow.y 720 and
		// ScaleMin 1 give -360 + 220 = -140.
		m_usagi.transform.localPosition = new Vector3(0f, 0f - (m_parent.ScreenNow.y / 2f / m_parent.ScaleMin) + 220f);
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_usagi.transform, "Offset/Chara_Img/Name_Label"), "CHA0012");
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_usagi.transform, "Offset/Message_Win/Mes Label"), "SYS_CHARAMAKE_019");
		uiUtil.SetActive(m_usagi, false);
	}

	/// <summary>
	/// Indices outside 0 to 2 are ignored. The stored values appear only at the next DispPanel
	/// call.
	/// </summary>
	public void PanelSet(int i, bool ready, string name = "")
	{
		if (i >= 0 && i < 3)
		{
			m_back[i].ready = ready;
			m_back[i].name = name;
		}
	}

	private void DispPanel(bool active)
	{
		if (!isInit)
		{
			return;
		}
		for (int i = 0; i < 3; i++)
		{
			uiUtil.SetActive(m_back[i].offset, m_back[i].ready);
			euiLayoutBase.SetLabelMsg(m_back[i].nameLabel, m_back[i].name);
			uiUtil.SetActive(m_back[i].panel, active);
			uiUtil.SetActive(m_back[i].label.transform, active);
		}
	}

	/// <summary>
	/// Hiding takes effect at once, while showing is deferred to the WaitVisible coroutine.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		m_visible = visible;
		if (visible)
		{
			StartVisible();
			return;
		}
		StopVisible();
		if (isInit)
		{
			DispPanel(m_visible);
			if (m_parent.saloonMode)
			{
				uiUtil.SetActive(m_title, m_visible);
				uiUtil.SetActive(m_usagi, m_visible);
			}
		}
	}

	private void StartVisible()
	{
		// Any running pass is stopped first, so the null check then always passes and a fresh pass
		// starts.
		StopVisible();
		if (WaitVisibleCol == null)
		{
			m_parent.CharaDispOff();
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
		m_pri = 10;
		while (!isInit)
		{
			yield return null;
		}
		// Touches stay disabled until the avatars are placed. They are enabled again one frame
		// later, or after the message delay on the first saloon opening.
		euiButton.SetTouchEventEnable(m_transform, false, true);
		if (firstOpen)
		{
			CoroutineMng.Start(WaitAvatarLoad());
			firstOpen = false;
		}
		DispPanel(m_visible);
		if (m_parent.saloonMode)
		{
			uiUtil.SetActive(m_title, m_visible);
			if (!usagiChat)
			{
				uiUtil.SetActive(m_usagi, m_visible);
			}
		}
		if (m_visible)
		{
			// Waits for the parent's avatar update coroutine to end, plus one extra frame.
			if (m_parent.m_AvatarUpdateCor != null)
			{
				while (m_parent.m_AvatarUpdateCor != null)
				{
					yield return null;
				}
				yield return null;
			}
			SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.CharaMake);
			SingletonMonoBehaviour<AvatarMng>.instance.SetupEquipmentWindowAvatar(true, 1f / 3f);
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(0f);
			SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarRotation(0f, false);
			if (m_parent.saloonMode)
			{
				SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarCenter(uiUtil.screenWidth / 2f, 455f * m_parent.Scale.y);
			}
			else
			{
				SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarCenter(uiUtil.screenWidth / 2f, 515f * m_parent.Scale.y);
			}
			if (!m_parent.saloonMode || !usagiChat)
			{
				yield return null;
				euiButton.SetTouchEventEnable(m_transform, true, true);
			}
			// Each of the three avatars must report IsReady before all of them fade in together
			// and the parent shows its character.
			for (int i = 0; i < 3; i++)
			{
				AvatarModel avatar = null;
				SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarIndex(i);
				while (avatar == null)
				{
					avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
				}
				while (!avatar.IsReady())
				{
					yield return null;
				}
			}
			SingletonMonoBehaviour<AvatarMng>.instance.StartFadeInEquipmentAvatarAll();
			m_parent.CharaDisp();
		}
		// On the first saloon opening, the message appears 0.55 seconds after the avatars and
		// touches come back 0.3 seconds after that.
		if (m_parent.saloonMode && usagiChat)
		{
			yield return new WaitForSeconds(0.55f);
			uiUtil.SetActive(m_usagi, m_visible);
			usagiChat = false;
			yield return new WaitForSeconds(0.3f);
			euiButton.SetTouchEventEnable(m_transform, true, true);
		}
		// Marks the pass finished, so a later StopVisible has nothing to stop.
		WaitVisibleCol = null;
	}

	/// <summary>
	/// Two passes over the three avatars. The first sets each avatar's priority to 10 and its
	/// description from m_parent.m_desc[i], so m_desc needs at least three entries. The second
	/// waits until each avatar is ready and then sets its priority to 40.
	/// </summary>
	private IEnumerator WaitAvatarLoad()
	{
		for (int i = 0; i < 3; i++)
		{
			AvatarModel avatar = null;
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarIndex(i);
			while (avatar == null)
			{
				avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
				if (avatar == null)
				{
					yield return null;
				}
			}
			avatar.SetLoadPriority(10);
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarDesc(m_parent.m_desc[i]);
		}
		for (int i = 0; i < 3; i++)
		{
			AvatarModel avatar = null;
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarIndex(i);
			while (avatar == null)
			{
				avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
				if (avatar == null)
				{
					yield return null;
				}
			}
			while (!avatar.IsReady())
			{
				yield return null;
			}
			avatar.SetLoadPriority(40);
		}
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_win);
	}

	/// <summary>
	/// The three touch handlers differ only in the slot index passed to Restart.
	/// </summary>
	public void TouchPanel0(GameObject obj)
	{
		StopVisible();
		m_parent.CharaDispOff();
		SingletonMonoBehaviour<AvatarMng>.instance.EndEquipmentWindowAvatar(false);
		m_parent.Restart(0);
	}

	public void TouchPanel1(GameObject obj)
	{
		StopVisible();
		m_parent.CharaDispOff();
		SingletonMonoBehaviour<AvatarMng>.instance.EndEquipmentWindowAvatar(false);
		m_parent.Restart(1);
	}

	public void TouchPanel2(GameObject obj)
	{
		StopVisible();
		m_parent.CharaDispOff();
		SingletonMonoBehaviour<AvatarMng>.instance.EndEquipmentWindowAvatar(false);
		m_parent.Restart(2);
	}
}
