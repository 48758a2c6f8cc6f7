/*
 * Shows the recipe that produces the parent item: its crafting time and up to three materials,
 * each with an icon and a count. SceneMain loads the window layout and three icon layouts, waits
 * until the window is loaded, each icon is enabled and m_parent is set, then Init finds the window
 * parts and moves each icon under its material slot. SetVisible starts a single WaitVisible
 * coroutine that raises the load priority and opens or closes the window once isInit is true.
 * UpdateWindow looks the recipe up by product ids and the item id, keeps it only if the parent's
 * recipe list contains it, and fills or hides each slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiItemDetailMaterial : euiScene
{
	bool isLoadStart = false;

	public euiItemDetail m_parent = null;

	/// <summary>
	/// Recipe shown by the last UpdateWindow; null when none was found or the parent's list does
	/// not contain it.
	/// </summary>
	public entityRecipe m_entRecipe;

	nguiObject m_ngui = null;
	MAT m_win;

	/// <summary>
	/// Three icons; icon i belongs to slot i and to material mat(i + 1) of the recipe.
	/// </summary>
	public euiIconItem[] m_icon;

	class MAT
	{
		public GameObject obj;
		public EarthUISprite sprWin1;
		public EarthUISprite sprWin2;
		public EarthUILabel label;
		public EarthUILabel labelTime;
		public EarthUILabel labelTimeNum;
		public EarthUILabel labelCount;
		public EarthUILabel labelCountNum;
		/// <summary>
		/// One entry per material slot, found under Recipe01 to Recipe03.
		/// </summary>
		public MAT2[] mat = new MAT2[3];
	};
	class MAT2
	{
		public GameObject offset;
		public EarthUILabel label;
		public EarthUILabel num;
	};

	IEnumerator m_WaitVisibleCor = null;

	// 破棄
	protected override void FinalizeScene()
	{
		UnloadObject(ref m_ngui);
		if (m_icon != null)
		{
			for (int i = 0; i < m_icon.Length; i++)
			{
				m_icon[i].Unload();
			}
		}
		GameObject.Destroy(gameObject);
	}

	// 常駐プライオリティ変更
	public void ChangeLoadPriority(int pri)
	{
		if (m_ngui != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_ngui, pri);
		}
		if (m_icon != null)
		{
			for (int i = 0; i < m_icon.Length; i++)
			{
				m_icon[i].ChangeLoadPriority(pri);
			}
		}
	}

	// シーンメイン
	protected override IEnumerator SceneMain()
	{
		// ロード
		isInit = false;
		m_transform.localScale = Vector3.one;

		Load();

		while (m_ngui != null && m_ngui.isLoaded == false)
		{
			yield return new WaitForEndOfFrame();
		}

		if (m_icon != null)
		{
			for (int i = 0; i < m_icon.Length; i++)
			{
				// Icons are waited on one after another until each reports isEnable, not only
				// loaded.
				while (m_icon[i].isEnable == false)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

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
			m_ngui = LoadObject("Item_Dtl_Recipe");

		if(m_icon==null)
		{
			m_icon = new euiIconItem[3];
			for (int i = 0; i < m_icon.Length; i++)
			{
				m_icon[i] = AddLayout<euiIconItem>(m_transform);
				// Icons show their count and ignore touches.
				m_icon[i].dispSetting.dispCount = true;
				m_icon[i].dispSetting.touchEnable = false;
				m_icon[i].Load();
			}
		}
		isLoadStart = true;
	}
	void Init()
	{
		 m_ngui.Instantiate(m_transform); 
		uiUtil.SetActive(m_ngui.gameObject, false);
		m_ngui.gameObject.transform.localPosition = new Vector3(0.0f, 0.0f);
		GetObjectParts();


		// The fixed count 3 matches the three icons Load creates and the three slots in MAT.
		for (int i = 0; i < 3; i++)
		{
			uiUtil.SetParent(m_icon[i].gameObject, m_win.mat[i].offset);
			// Each icon sits at (61, -65) inside its slot after re-parenting.
			m_icon[i].transform.localPosition = new Vector3(61.0f, -65.0f);
		}

	}

	void GetObjectParts()
	{
		m_win = new MAT();
		m_win.obj = m_ngui.gameObject;

		Transform offset = m_win.obj.transform.Find("Offset");
		m_win.sprWin1 = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Window/Item_InsideWin");     
		m_win.sprWin2 = euiLayoutBase.FindComponent<EarthUISprite>(offset, "Window/Item_Win");
		uiUtil.SetDepthMin(m_win.sprWin2.gameObject, 0);
		m_win.label = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Item_Info/Title_Label");
		m_win.labelCount = euiLayoutBase.FindComponent<EarthUILabel>(offset, "Item_Info/Time_Info/Time1_Label");
		m_win.labelCountNum =euiLayoutBase.FindComponent<EarthUILabel>(offset, "Item_Info/Time_Info/Time2_Label");
		// The time value is right-aligned.
		m_win.labelCountNum.pivot = UIWidget.Pivot.Right;

		for (int i = 0; i < 3; i++)
		{
			m_win.mat[i] = new MAT2();
			// The path is built from the index, so i = 0 finds "Item_Info/Recipe01".
			m_win.mat[i].offset = euiLayoutBase.FindGameObject(offset, "Item_Info/Recipe0" + (i + 1));
			m_win.mat[i].label = euiLayoutBase.FindComponent<EarthUILabel>(m_win.mat[i].offset.transform, "Num01_Label");
			m_win.mat[i].num = euiLayoutBase.FindComponent<EarthUILabel>(m_win.mat[i].offset.transform, "Num02_Label");
		}
	}

	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
			StartVisible();
		}
	}
	public override bool IsActive()
	{
		if (m_ngui == null)
		{
			return false;
		}
		if (m_ngui.gameObject == null)
		{
			return false;
		}
		return m_ngui.gameObject.activeSelf;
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
	}

	public void Close()
	{
		if (isInit == false)
		{
			return;
		}
		uiUtil.SetActive(m_win.obj, false);
	}
	public void UpdateWindow()
	{
		if (isInit == false)
		{
			return;
		}

		m_entRecipe = null;

		// Without a recipe list the method returns with m_entRecipe null and the slots unchanged.
		if(m_parent.m_recipeList==null)
			return;
		// Product ids are tried in dbPlant's sorted display order and the first one that gives a
		// recipe for the item wins; on the last id only, a further lookup uses "PLT_ACCESSARY" and
		// the item id with "_01" appended, so item "A" is looked up as "A_01".
		string[] id = SingletonMonoBehaviour<dbPlant>.instance.GetSortDispIDList();
		for (int i = 0; i < id.Length; i++)
		{
			m_entRecipe= SingletonMonoBehaviour<dbRecipe>.instance.GetRecipeFromProductId(id[i], m_parent.m_itemId);
			if(m_entRecipe==null && i == id.Length - 1)
			{
				m_entRecipe = SingletonMonoBehaviour<dbRecipe>.instance.GetRecipeFromProductId("PLT_ACCESSARY", m_parent.m_itemId+"_01");
			}
			if (m_entRecipe != null)
				break;
		}

		if (m_entRecipe != null)
		{
			// A recipe missing from the parent's list is dropped and the slots keep whatever they
			// showed before.
			if (m_parent.m_recipeList.Contains(m_entRecipe) == false)
			{
				m_entRecipe = null;
				return;
			}

			uiUtil.SetLabelMsg(m_win.labelCount, "SYS_RECIPE_TIME");

			uiUtil.SetUILabelTimeSpan(m_win.labelCountNum, m_entRecipe.time, 0, false , false);
			// Each slot with a material id shows its icon and "x" plus the amount, e.g. 2 gives
			// "x2"; a null id hides both icon and slot.
			if (m_entRecipe.mat1_id != null)
			{
				m_icon[0].UpdateIconPanel(m_entRecipe.mat1_id, false);
				m_icon[0].Disp();
				uiUtil.SetActive(m_win.mat[0].offset, true);
				uiUtil.SetLabelMsg(m_win.mat[0].num, "x"+m_entRecipe.mat1_num);
			}
			else
			{
				m_icon[0].DispOff();
				uiUtil.SetActive(m_win.mat[0].offset, false);
			}

			if (m_entRecipe.mat2_id != null)
			{
				m_icon[1].UpdateIconPanel(m_entRecipe.mat2_id, false);
				m_icon[1].Disp();
				uiUtil.SetActive(m_win.mat[1].offset, true);
				uiUtil.SetLabelMsg(m_win.mat[1].num, "x" + m_entRecipe.mat2_num);
			}
			else
			{
				m_icon[1].DispOff();
				uiUtil.SetActive(m_win.mat[1].offset, false);
			}
			
			if (m_entRecipe.mat3_id != null)
			{
				m_icon[2].UpdateIconPanel(m_entRecipe.mat3_id, false);
				m_icon[2].Disp();
				uiUtil.SetActive(m_win.mat[2].offset, true);
				uiUtil.SetLabelMsg(m_win.mat[2].num, "x" + m_entRecipe.mat3_num);
			}
			else
			{
				m_icon[2].DispOff();
				uiUtil.SetActive(m_win.mat[2].offset, false);
			}
		}
	}
}
