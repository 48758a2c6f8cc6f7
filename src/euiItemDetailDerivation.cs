/*
 * Shows a scrollable four-column grid of the products made by every recipe in the parent's recipe
 * list that uses the parent item as one of its three materials. SceneMain loads the window layout
 * and a template icon panel, waits for both and for m_parent to be set, then builds the window
 * parts and registers the template with a new list panel. SetVisible starts a single WaitVisible
 * coroutine that raises the load priority and, once isInit is true, opens or closes the window.
 * UpdateWindow rebuilds m_dispIdList and adds one list entry per id, and OnDispIn and OnDispOut
 * fill and release each icon as its entry enters or leaves the clip range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiItemDetailDerivation : euiScene
{
	/// <summary>
	/// Set at the end of Load; WaitVisible waits for it before changing the load priority.
	/// </summary>
	bool isLoadStart = false;

	public euiItemDetail m_parent = null;
	/// <summary>
	/// Product ids in the order GetDerivationList found them; OnDispIn shows m_dispIdList[index -
	/// 1] for list entry index.
	/// </summary>
	public List<string> m_dispIdList = new List<string>();

	nguiObject m_ngui;
	DER m_win;
	euiListPanel m_listPanel;
	nguiObject m_originalPanel;
	euiIconItem m_originalPanelEui;

	/// <summary>
	/// Bounds given to Register for every entry made from the template: centred at (-10, 0), 113
	/// wide and 120 high.
	/// </summary>
	Bounds ItemBound = new Bounds(new Vector3(-10.0f, 0.0f), new Vector3(113.0f, 120.0f));
	/// <summary>
	/// Template id from Register that UpdateWindow passes to Add; stays -1 until CreateList has
	/// run.
	/// </summary>
	int m_goId = -1;

	class DER
	{
		public GameObject obj;
		public Transform anim;
		public EarthUISprite sprWin1;
		public EarthUISprite sprWin2;
		public EarthUILabel label;
	};

	/// <summary>
	/// Handle of the running WaitVisible coroutine, null when none runs, so StartVisible never
	/// starts a second one.
	/// </summary>
	IEnumerator m_WaitVisibleCor = null;

	// 破棄
	protected override void FinalizeScene()
	{
		m_dispIdList.Clear();
		if (m_originalPanelEui != null)
		{
			m_originalPanelEui.Unload();
		}
		if (m_listPanel != null)
		{
			m_listPanel.RemoveAll();
			m_listPanel.Unload();
			m_listPanel = null;
		}
		UnloadObject(ref m_originalPanel);
		UnloadObject(ref m_ngui);
		GameObject.Destroy(gameObject);
	}

	// 常駐プライオリティ変更
	public void ChangeLoadPriority(int pri)
	{
		// Each resource is checked for null, so this can run before Load has created any of them.
		if (m_ngui != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_ngui, pri);
		}
		if (m_originalPanel != null)
		{
			m_originalPanel.ChangeLoadPriority(pri);
		}
		if (m_originalPanelEui != null)
		{
			m_originalPanelEui.ChangeLoadPriority(pri);
		}
	}

	// シーンメイン
	protected override IEnumerator SceneMain()
	{
		// ロード
		isInit = false;
		m_transform.localScale = Vector3.one;

		Load();

		// A null field ends its wait loop at once; only objects that were requested are waited
		// for.
		while (m_ngui != null && m_ngui.isLoaded == false)
		{
			yield return new WaitForEndOfFrame();
		}
		while (m_originalPanel != null && m_originalPanel.isLoaded == false)
		{
			yield return new WaitForEndOfFrame();
		}
		// CreateList reads m_parent.renderQueue, so Init has to wait until the parent is assigned.
		while (m_parent == null)
		{
			yield return new WaitForEndOfFrame();
		}

		// 初期化
		Init();

		isInit = true;
	}

	void Load()
	{
		if(m_ngui==null)
			m_ngui = LoadObject("Item_Dtl_ProList");

		if (m_originalPanelEui == null)
		{
			m_originalPanelEui = AddLayout<euiIconItem>(m_transform);
		}
		if (m_originalPanel==null)
			m_originalPanel = LoadObject("Item_Panel2");

		isLoadStart = true;
	}
	void Init()
	{
		 // The window is built under this transform but kept inactive until Open.
		 m_ngui.Instantiate(m_transform); 
		uiUtil.SetActive(m_ngui.gameObject, false);
		m_ngui.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f);
		GetObjectParts();
		CreateList();

	}

	void GetObjectParts()
	{
		m_win = new DER();
		m_win.obj = m_ngui.gameObject;

		Transform offset = m_win.obj.transform.Find("Offset");
		m_win.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Window/Item_InsideWin");     
		m_win.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Window/Item_Win");
		uiUtil.SetDepthMin(m_win.sprWin1.gameObject,3);
		uiUtil.SetDepthMin(m_win.sprWin2.gameObject, 2);
		m_win.label = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Item_Info/Title_Label");
	}
	void CreateList()
	{
		nguiListInfo li = CreateLisiInfo();
		
		// The list draws 100 above the parent's render queue, e.g. parent 3000 gives 3100.
		m_listPanel = Earth.ListUI.Create<euiListPanel>("ItemList", transform, li, m_parent.renderQueue + 100);
		m_listPanel.colliderDepth = 5;
		m_listPanel.transform.localPosition = new Vector3(-11.0f, -164.0f);

		m_originalPanelEui.DispOff();
		m_originalPanelEui.useNewList = true;
		m_originalPanelEui.dispSetting.panelBackPaper = true;

		// The template is instantiated, handed to NewListSystemInit and then hidden; list entries
		// are made from it through m_goId.
		m_originalPanel.Instantiate(transform);
		m_originalPanelEui.NewListSystemInit(m_originalPanel.gameObject);

		uiUtil.SetActive(m_originalPanelEui.gameObject, false);
		uiUtil.SetDepthMin(m_originalPanelEui.gameObject, 6);

		m_goId = m_listPanel.Register(m_originalPanelEui.gameObject, ItemBound, OnDispIn, OnDispOut);
	}
	nguiListInfo CreateLisiInfo()
	{
		nguiListInfo i = new nguiListInfo();
		// Visible area is 480 by 250 offset 10 on x, filled four items per row and scrolled
		// vertically.
		i.clipRange = new Vector4(10.0f, 0.0f, 480.0f, 250.0f);
		i.xNum = 4;
		i.softness = new Vector2(0.0f, 10.0f);
		i.movement = eNguiListMovement.Vertical;
		i.addPos = eNguiListAddPos.BottomRight;
		i.padding = Vector2.zero;
		i.pivot = UIWidget.Pivot.TopLeft;
		i.sortByIndex = true;
		i.fitItem = false;
		i.scrollBar = true;
		i.scrollBarScale = 1.0f;
		return i;
	}

	protected override void SetVisible(bool visible)
	{
		// Only a real change starts WaitVisible, and because that coroutine reads m_visible at its
		// end, the last value set while loading is the one applied.
		if (m_visible != visible)
		{
			m_visible = visible;
			StartVisible();
		}
	}
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_ngui);
	}

	void StartVisible()
	{
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
	void StopVisible()
	{
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}
	IEnumerator WaitVisible()
	{
		while (isLoadStart == false)
		{
			yield return new WaitForEndOfFrame();
		}
		// 常駐プライオリティ変更
		ChangeLoadPriority(10);

		while (isInit == false)
		{
			yield return new WaitForEndOfFrame();
		}

		if (m_visible == true)
		{
			Open();
		}
		else
		{
			Close();
		}

		m_WaitVisibleCor = null;
	}

	public void Open()
	{
		if (isInit == false)
		{
			return;
		}
		uiUtil.SetActive(m_win.obj, true);
		if (m_listPanel != null)
		{
			// Open only activates the window and shows the list; entries come from UpdateWindow.
			m_listPanel.Disp(false);
		}
	}

	public void Close()
	{
		if (isInit == false)
		{
			return;
		}
		if (m_listPanel != null)
		{
			// Emptying the list and ids here means the next UpdateWindow starts from nothing.
			m_listPanel.RemoveAll();
			m_listPanel.DispOff();
		}
		m_dispIdList.Clear();
		uiUtil.SetActive(m_win.obj, false);
	}

	public void UpdateWindow()
	{
		// Clearing runs before the isInit check, so a call made before initialisation still
		// empties the ids.
		m_dispIdList.Clear();
		if (m_listPanel != null)
		{
			m_listPanel.RemoveAll();
		}

		if (isInit == false)
		{
			return;
		}

		GetDerivationList();
		if (m_listPanel != null)
		{
			for (int i = 0; i < m_dispIdList.Count; i++)
			{
				// Each Add makes one entry from the template; its content is assigned later in
				// OnDispIn by index.
				m_listPanel.Add(m_goId, 1, 0);
			}
			m_listPanel.Reposition();
		}
	}
	void GetDerivationList()
	{
		// Because of the else-if chain a recipe adds its product once even if the item fills
		// several material slots, but a product made by two matching recipes is added twice.
		foreach (entityRecipe e in m_parent.m_recipeList)
		{
			if (e.mat1_id == m_parent.m_itemId)
			{
				m_dispIdList.Add(e.ProductId);
			}
			else if(e.mat2_id == m_parent.m_itemId)
			{
				m_dispIdList.Add(e.ProductId);
				
			}
			else if (e.mat3_id == m_parent.m_itemId)
			{
				m_dispIdList.Add(e.ProductId);

			}
		}
	
	}
	// コンテンツが表示範囲になった時の処理
	void OnDispIn(Transform trans, int index)
	{
		if(trans == null)
		{
			return;
		}
		euiIconItem ei = trans.GetComponent<euiIconItem>();
		if(ei == null)
		{
			return;
		}
		// Indices past the end are ignored; with three ids, index 4 returns here.
		if (index > m_dispIdList.Count)
		{
			return;
		}
		if (m_dispIdList.Count <= (index -1))
		{
			return;
		}
		// The icon object is reused between entries, so its running coroutine is stopped before
		// new content is set.
		ei.StopCoroutine();
		trans.gameObject.name = m_dispIdList[index-1];
		ei.useNewList = true;
		ei.dispSetting.depth = 10;
		ei.dispSetting.dispCount = false;
		ei.dispSetting.dispName = true;
		ei.dispSetting.panelBackPaper = true;
		ei.dispSetting.touchEnable = false;
		ei.UpdateIconPanel(m_dispIdList[index-1],false);
		ei.Disp();
	}
	// コンテンツが表示範囲から外れた時の処理
	void OnDispOut(Transform trans, int index)
	{
		if(trans == null)
		{
			return;
		}
		euiIconItem ei = trans.GetComponent<euiIconItem>();
		// Only the sprites are released; OnDispIn refills the same icon when the entry comes back
		// into view.
		if(ei != null ) ei.UnloadSpriteOnly();
	}

}
