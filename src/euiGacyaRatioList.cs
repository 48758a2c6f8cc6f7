using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiGacyaRatioList : euiScene
{
	
	public commMysteryInfo GacyaInfo;
	bool isLoadStart;
	commMysteryItemList m_mysteryList;
	nguiObject m_nguiWin;
	IEnumerator m_WaitVisibleCor;
	Dictionary<int, List<string>> m_itemList = new Dictionary<int, List<string>>();
	Dictionary<int, List<string>> m_medamaList = new Dictionary<int, List<string>>();
	euiItemListPanel m_list;
	SUBTITLE m_subTitle = new SUBTITLE ();
	List<PERCENT> m_percent = new List<PERCENT> ();
	List<STAR> m_star = new List<STAR> ();
	List<ITEM> m_item = new List<ITEM> ();
	class SUBTITLE
	{
		public GameObject offset;
		public EarthUILabel label;
	}
	class PERCENT
	{
		public GameObject offset;
		public EarthUILabel label;
		public List<GameObject> star = new List<GameObject> ();
	}
	class STAR
	{
		public GameObject offset;
		public GameObject icon;
	}
	class ITEM
	{
		public GameObject offset;
		public EarthUILabel label;
	}
	protected override void FinalizeScene ()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
		Unload ();
		Destroy (gameObject);
		SystemUtil.RunFullGC ();
	}

	void Unload ()
	{
		if (m_list != null) {
			m_list.Unload ();
			m_list = null;
		}
		// Unload runs from FinalizeScene, so each field is checked for null and then cleared,
		// which keeps a second call harmless.
		if (m_itemList != null) {
			foreach (KeyValuePair<int,List<string>> Item in m_itemList) {
				Item.Value.Clear ();
			}
			m_itemList.Clear ();
			m_itemList = null;
		}
		if (m_medamaList != null) {
			foreach (KeyValuePair<int,List<string>> Item in m_medamaList) {
				Item.Value.Clear ();
			}
			m_medamaList.Clear ();
			m_medamaList = null;
		}
		if (m_percent != null) {
			m_percent.ForEach ((PERCENT item) => {
				item.star.Clear ();
				item.star = null;
			});
			m_percent.Clear ();
			m_percent = null;
		}
		if (m_star != null) {
			m_star.Clear ();
			m_star = null;
		}
		if (m_item != null) {
			m_item.Clear ();
			m_item = null;
		}
		UnloadObject (ref m_nguiWin);
	}
	
	void ChangeLoadPriority (int pri)
	{
		if (m_nguiWin != null) {
			euiLayoutBase.ChangeLoadPriority (m_nguiWin, pri);
		}
	}
	
	
	protected override IEnumerator SceneMain ()
	{
		isInit = false;
		Load ();
		isLoadStart = true;
		// The request waits for both the window asset and the draw id, since GacyaInfo may be set
		// after the scene starts.
		while (!m_nguiWin.isLoaded || GacyaInfo.id == null) {
			yield return new WaitForEndOfFrame ();
		}
		SingletonMonoBehaviour<SessionMng>.instance.MysteryGetItemList (new CBCommData (MysteryGetItemListCB), GacyaInfo.id);
	}
	
	private void MysteryGetItemListCB (CommData data)
	{
		// When the server call fails, the scene closes instead of showing an empty screen.
		if (data == null) {
			EndScene ();
			return;
		}
		m_mysteryList = SessionUtil.JsonToMysteryGetItemList (data);
		// The tier lists are filled here and never cleared, so this callback must run only once
		// per scene.
		for (int num = 1; num <= 5; num ++) {
			m_itemList.Add (num, new List<string> ());
			m_medamaList.Add (num, new List<string> ());
		}
		foreach (string item in m_mysteryList.itemList) {
			string itemID = Earth.Item.GetItemId (item);
			if (SingletonMonoBehaviour<dbItem>.instance.Is (itemID)) {
				int index = SingletonMonoBehaviour<dbItem>.instance.Get (itemID).rare;
				// Rarity is clamped to 1 to 5 so every prize falls into one of the five tier
				// lists. Item IDs unknown to dbItem are left out.
				if (index < 1) {
					index = 1;
				}
				if (index > 5) {
					index = 5;
				}
				// The feature check uses the full entry string, while lists store the parsed
				// itemID. Duplicate IDs are kept only once in each list.
				if (GacyaInfo.featureList.Contains (item)) {
					if (!m_medamaList [index].Contains (itemID)) {
						m_medamaList [index].Add (itemID);
					}
				} else {
					if (!m_itemList [index].Contains (itemID)) {
						m_itemList [index].Add (itemID);
					}
				}
			}
		}
		Init ();
		// isInit is set only after the list is built. WaitVisible waits on it before it opens or
		// closes the window.
		isInit = true;
	}

	void Load ()
	{
		if (m_nguiWin == null) {
			m_nguiWin = LoadObject ("Shop_Chest_Provide");
		}
	}

	void Init ()
	{
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		m_transform.localPosition = Vector3.zero;
		GetObjectParts ();
		EarthUILabel earthUILabel = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Title1/Label");
		uiUtil.SetLabelMsg (earthUILabel, "SYS_GACHA_RATIO_01");
		GameObject gameObject = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Button_Back");
		euiButton.AddTouchEventOnce (gameObject, new EarthUIButton.TouchAction (OnTouchBack));
		euiButton.SetBackButton (gameObject);
		// The collider covers the window area so touches there are caught by the window.
		BoxCollider boxCollider = m_nguiWin.gameObject.AddComponent<BoxCollider> ();
		boxCollider.size = new Vector3 (490f, 610f);
		boxCollider.center = new Vector3 (0f, -310f);
		m_nguiWin.transform.localPosition = new Vector3 (0f, 350f);
		gameObject.transform.localPosition = new Vector3 (-160f, -475f);
		EarthUISprite earthUISprite = euiLayoutBase.FindComponent<EarthUISprite> (m_nguiWin.transform, "Offset/Window_Offset/Inside_Win");
		((UIWidget)earthUISprite).SetDimensions (852, 1040);
		EarthUISprite earthUISprite2 = euiLayoutBase.FindComponent<EarthUISprite> (m_nguiWin.transform, "Offset/Window_Offset/Window");
		((UIWidget)earthUISprite2).SetDimensions (880, 1180);
		CreatList ();
		InitPercent ();
		InitItemList ();
	}

	void GetObjectParts ()
	{
		// The window is instantiated before any lookup, because every Find below searches its
		// hierarchy.
		m_nguiWin.Instantiate (m_transform);
		m_subTitle.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Title2");
		m_subTitle.label = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Title2/Label");
		m_subTitle.label.transform.localPosition = new Vector3 (5f, 7f);
		PERCENT pERCENT = new PERCENT ();
		pERCENT.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line1");
		pERCENT.star.Add (euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line1/Icon"));
		pERCENT.label = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Line1/Label");
		m_percent.Add (pERCENT);
		STAR sTAR = new STAR ();
		sTAR.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line2");
		sTAR.icon = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line2/Icon");
		m_star.Add (sTAR);
		ITEM iTEM = new ITEM ();
		iTEM.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line3");
		iTEM.label = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Line3/Label");
		m_item.Add (iTEM);
	}

	void CreatList ()
	{
		nguiListInfo nguiListInfo = new nguiListInfo ();
		nguiListInfo.clipRange = new Vector4 (0f, -170f, 420f, 510f);
		nguiListInfo.xNum = 1;
		nguiListInfo.softness = new Vector2 (0f, 8f);
		nguiListInfo.movement = eNguiListMovement.Vertical;
		nguiListInfo.addPos = eNguiListAddPos.BottomRight;
		nguiListInfo.padding = Vector2.zero;
		nguiListInfo.pivot = UIWidget.Pivot.Top;
		nguiListInfo.sortByIndex = true;
		nguiListInfo.fitItem = false;
		nguiListInfo.scrollBar = true;
		nguiListInfo.scrollBarScale = 1f;
		m_list = Earth.ListUI.Create<euiItemListPanel> ("GatyaList", m_nguiWin.transform.Find ("Offset"), nguiListInfo);
		m_list.colliderDepth = 1;
		// The list renders above the scene's own queue so its rows draw over the window art.
		m_list.renderQueue = renderQueue + 50;
		uiUtil.SetDepthMin (m_list.transform.Find ("ScrollBar"), 10);
	}

	void InitPercent ()
	{
		float num = 0f;
		foreach (commMysteryRareList rare in m_mysteryList.rareList) {
			num += rare.point;
		}
		uiUtil.SetLabelMsg (m_subTitle.label, "SYS_GACHA_RATIO_02");
		m_list.Add (m_subTitle.offset, new Bounds (new Vector3 (10f, 20f), new Vector3 (400f, 100f)), 0);
		Bounds bounds = new Bounds (new Vector3 (0f, 0f), new Vector3 (400f, 30f));
		for (int num2 = 1; num2 <= 5; num2 ++) {
			PERCENT pERCENT = null;
			if (num2 == 1) {
				pERCENT = m_percent [0];
			} else {
				pERCENT = new PERCENT ();
				pERCENT.offset = (UnityEngine.Object.Instantiate (m_percent [0].offset) as GameObject);
				pERCENT.label = euiLayoutBase.FindComponent<EarthUILabel> (pERCENT.offset.transform, "Label");
				pERCENT.star.Add (euiLayoutBase.FindGameObject (pERCENT.offset.transform, "Icon"));
				m_percent.Add (pERCENT);
			}
			// Row n shows n stars. Missing icons are cloned from the first one, and each star sits
			// 30 units further left, so three stars land at -30, -60 and -90.
			for (int num3 = 0; num3 < num2; num3 ++) {
				GameObject gameObject = null;
				if (num3 < pERCENT.star.Count) {
					gameObject = pERCENT.star [num3];
				} else {
					gameObject = (UnityEngine.Object.Instantiate (pERCENT.star [0]) as GameObject);
					gameObject.name = "Icon" + num3 + 1;
					uiUtil.SetParent (gameObject.transform, pERCENT.offset.transform);
					pERCENT.star.Add (gameObject);
				}
				gameObject.transform.localPosition = new Vector3 (-30f - 30f * (float)num3, -10f);
			}
			// Each tier's share is its point over the sum of all tier points; rare points of 5, 15
			// and 80 give 5.0%, 15.0% and 80.0% with "P1". If every point is zero the division
			// yields NaN rather than throwing, and the label is white because NaN <= 0 is false.
			float num4 = m_mysteryList.rareList [num2 - 1].point / num;
			if (num4 <= 0f) {
				pERCENT.label.color = new Color (0.3137255f, 0.3137255f, 0.3137255f);
			} else {
				pERCENT.label.color = Color.white;
			}
			euiLayoutBase.SetLabelMsg (pERCENT.label, num4.ToString ("P1"));
		}
		// Rows are built from one star up to five stars but added in reverse, so the five-star
		// tier comes first in the list.
		for (int num5 = m_percent.Count - 1; num5 >= 0; num5 --) {
			m_list.Add (m_percent [num5].offset, bounds, 0);
		}
	}

	void InitItemList ()
	{
		SUBTITLE sUBTITLE = new SUBTITLE ();
		sUBTITLE.offset = (UnityEngine.Object.Instantiate (m_subTitle.offset) as GameObject);
		sUBTITLE.label = euiLayoutBase.FindComponent<EarthUILabel> (sUBTITLE.offset.transform, "Label");
		uiUtil.SetLabelMsg (sUBTITLE.label, "SYS_GACHA_RATIO_03");
		m_list.Add (sUBTITLE.offset, new Bounds (new Vector3 (10f, 20f), new Vector3 (400f, 100f)), 0);
		bool flag = false;
		for (int num = 0; num < 5; num ++) {
			Bounds bounds = new Bounds (new Vector3 (0f, 10f), new Vector3 (400f, 40f));
			if (num == 0) {
				m_list.Add (m_star [0].offset, bounds, 0);
			} else {
				STAR sTAR = new STAR ();
				sTAR.offset = (UnityEngine.Object.Instantiate (m_star [0].offset) as GameObject);
				sTAR.icon = euiLayoutBase.FindGameObject (sTAR.offset.transform, "Icon");
				m_star.Add (sTAR);
				m_list.Add (sTAR.offset, bounds, 0);
			}
			Bounds bounds2 = new Bounds (new Vector3 (0f, -5f), new Vector3 (400f, 50f));
			// The list runs from the top tier down, so loop step 0 is tier 5 in the dictionaries
			// and rareList[4]. rareList must hold at least five entries, in tier order from 1 to
			// 5.
			if (m_mysteryList.rareList [4 - num].point != 0) {
				for (int num2 = 0; num2 < m_medamaList [5 - num].Count; num2 ++) {
					ITEM iTEM = null;
					// The row from the prefab is used once, by whichever row comes first in the
					// whole list. Every later row is a clone of it, so this flag is shared by all
					// three row kinds.
					if (!flag) {
						iTEM = m_item [0];
						flag = true;
					} else {
						iTEM = new ITEM ();
						iTEM.offset = (UnityEngine.Object.Instantiate (m_item [0].offset) as GameObject);
						iTEM.label = euiLayoutBase.FindComponent<EarthUILabel> (iTEM.offset.transform, "Label");
						m_item.Add (iTEM);
					}
					uiUtil.SetLabelMsg (iTEM.label, m_medamaList [5 - num] [num2]);
					m_list.Add (iTEM.offset, bounds2, 0);
					iTEM.label.color = Color.yellow;
					iTEM.label.pivot = UIWidget.Pivot.Center;
				}
				for (int num3 = 0; num3 < m_itemList [5 - num].Count; num3 ++) {
					ITEM iTEM2 = null;
					if (!flag) {
						iTEM2 = m_item [0];
						flag = true;
					} else {
						iTEM2 = new ITEM ();
						iTEM2.offset = (UnityEngine.Object.Instantiate (m_item [0].offset) as GameObject);
						iTEM2.label = euiLayoutBase.FindComponent<EarthUILabel> (iTEM2.offset.transform, "Label");
						m_item.Add (iTEM2);
					}
					uiUtil.SetLabelMsg (iTEM2.label, m_itemList [5 - num] [num3]);
					m_list.Add (iTEM2.offset, bounds2, 0);
					iTEM2.label.color = Color.white;
					iTEM2.label.pivot = UIWidget.Pivot.Center;
				}
			}
			// A placeholder row is shown when the tier has no prizes or its point is zero or
			// below. With a zero point the prize rows above are skipped, so only this row appears.
			if ((m_medamaList [5 - num].Count == 0 && m_itemList [5 - num].Count == 0) || m_mysteryList.rareList [4 - num].point <= 0) {
				ITEM iTEM3 = null;
				if (!flag) {
					iTEM3 = m_item [0];
					flag = true;
				} else {
					iTEM3 = new ITEM ();
					iTEM3.offset = (UnityEngine.Object.Instantiate (m_item [0].offset) as GameObject);
					iTEM3.label = euiLayoutBase.FindComponent<EarthUILabel> (iTEM3.offset.transform, "Label");
					m_item.Add (iTEM3);
				}
				uiUtil.SetLabelMsg (iTEM3.label, "SYS_GACHA_RATIO_04");
				iTEM3.label.pivot = UIWidget.Pivot.Center;
				iTEM3.label.color = new Color (0.43137255f, 0.43137255f, 0.43137255f);
				m_list.Add (iTEM3.offset, bounds2, 0);
			}
		}
		for (int num4 = 0; num4 < 5; num4 ++) {
			for (int num5 = 5; num5 > num4; num5 --) {
				GameObject gameObject = null;
				if (num5 == 5) {
					gameObject = m_star [num4].icon;
				} else {
					gameObject = (UnityEngine.Object.Instantiate (m_star [num4].icon) as GameObject);
					uiUtil.SetParent (gameObject.transform, m_star [num4].offset.transform);
				}
				// Row num4 shows 5 - num4 stars. The 15 * (4 - num4) term moves shorter rows right
				// so the stars stay centred; row 0 spans from 60 to -60.
				gameObject.transform.localPosition = new Vector3 ((float)(-30 * (5 - num5)) + (float)(15 * (4 - num4)), 0f);
				EarthUISprite component = euiLayoutBase.FindComponent<EarthUISprite> (gameObject.transform, null);
				// This rule must match the placeholder rule in the first loop, so a tier that
				// shows "no prizes" also gets grey stars in both the item list and the odds list.
				if ((m_medamaList [5 - num4].Count == 0 && m_itemList [5 - num4].Count == 0) || m_mysteryList.rareList [4 - num4].point <= 0) {
					component.color = new Color (0.47058824f, 0.47058824f, 0.47058824f);
				} else {
					component.color = Color.white;
				}
			}
			// m_percent was filled from one star to five, so entry 4 - num4 holds the same tier as
			// m_star[num4].
			foreach (GameObject current in m_percent[4 - num4].star) {
				EarthUISprite component2 = euiLayoutBase.FindComponent<EarthUISprite> (current.transform, null);
				if ((m_medamaList [5 - num4].Count == 0 && m_itemList [5 - num4].Count == 0) || m_mysteryList.rareList [4 - num4].point <= 0) {
					component2.color = new Color (0.47058824f, 0.47058824f, 0.47058824f);
				} else {
					component2.color = Color.white;
				}
			}
		}
	}
	
	protected override void SetVisible (bool visible)
	{
		if (m_visible != visible) {
			m_visible = visible;
			StartVisible ();
		}
	}
	
	public override bool IsActive ()
	{
		return m_visible;
	}
	
	void StartVisible ()
	{
		if (m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible ();
			CoroutineMng.Start (m_WaitVisibleCor);
		}
	}
	
	void StopVisible ()
	{
		if (m_WaitVisibleCor != null) {
			CoroutineMng.Stop (m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
		m_visible = false;
		if (m_nguiWin != null && m_nguiWin.gameObject != null) {
			uiUtil.SetActive (m_nguiWin.gameObject, false);
		}
	}
	
	IEnumerator WaitVisible ()
	{
		if (m_visible) {
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
		}
		while (!isLoadStart) {
			yield return new WaitForEndOfFrame ();
		}
		ChangeLoadPriority (10);
		while (!isInit) {
			yield return new WaitForEndOfFrame ();
		}
		// m_visible is read again after the waits, because it may change while loading; the last
		// value wins.
		if (m_visible) {
			Open ();
		} else {
			Close ();
		}
		// The handle is cleared so a later visibility change can start a new wait.
		m_WaitVisibleCor = null;
	}
	
	
	void Open ()
	{
		uiUtil.SetActive (m_nguiWin, true);
		m_list.Disp (false);
	}
	
	void Close ()
	{
		m_list.DispOff ();
		uiUtil.SetActive (m_nguiWin, false);
		EndScene ();
	}
	
	private void OnTouchBack (GameObject obj)
	{
		EndScene ();
	}
	
	public override void OnFallThroughPress (bool isDown)
	{
	}

}
