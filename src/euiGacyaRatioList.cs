/*
 * Shows a chance table for each rarity tier and the item pool, in one scrolling list. SceneMain
 * loads the window prefab and waits until it has loaded and GacyaInfo.id is set, then asks the
 * server for the item list. The callback sorts item ids into per-tier lists and calls Init, which
 * builds the list rows by cloning template rows taken from the prefab. Visibility changes run
 * through the WaitVisible coroutine, which waits on isLoadStart and then isInit before it opens or
 * closes the window. FinalizeScene releases everything through Unload.
 */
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
	/// <summary>
	/// Teardown fades back in, unloads the list and bookkeeping collections, destroys this object
	/// and then forces a full collection so the released clones are reclaimed.
	/// </summary>
	protected override void FinalizeScene ()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
		Unload ();
		Destroy (gameObject);
		SystemUtil.RunFullGC ();
	}

	/// <summary>
	/// Each collection is cleared and set to null behind a null check, so a second call skips
	/// anything already released; the inner lists are emptied before their dictionaries.
	/// </summary>
	void Unload ()
	{
		if (m_list != null) {
			m_list.Unload ();
			m_list = null;
		}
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
	
	
	/// <summary>
	/// isInit is cleared before loading so WaitVisible cannot open the window until
	/// MysteryGetItemListCB has built the list.
	/// </summary>
	protected override IEnumerator SceneMain ()
	{
		isInit = false;
		Load ();
		isLoadStart = true;
		// Both conditions must hold: the prefab must be loaded before Init can search it, and the
		// request needs the id.
		while (!m_nguiWin.isLoaded || GacyaInfo.id == null) {
			yield return new WaitForEndOfFrame ();
		}
		SingletonMonoBehaviour<SessionMng>.instance.MysteryGetItemList (new CBCommData (MysteryGetItemListCB), GacyaInfo.id);
	}
	
	/// <summary>
	/// A null response ends the scene at once, so no list is built and isInit stays false.
	/// </summary>
	private void MysteryGetItemListCB (CommData data)
	{
		if (data == null) {
			EndScene ();
			return;
		}
		m_mysteryList = SessionUtil.JsonToMysteryGetItemList (data);
		// Keys 1 to 5 are created up front so later indexing by tier never misses; Dictionary.Add
		// throws on an existing key, so this runs only once per scene.
		for (int tier = 1; tier <= 5; tier ++) {
			m_itemList.Add (tier, new List<string> ());
			m_medamaList.Add (tier, new List<string> ());
		}
		foreach (string item in m_mysteryList.itemList) {
			string itemID = Earth.Item.GetItemId (item);
			// Items not known to dbItem are dropped without any message.
			if (SingletonMonoBehaviour<dbItem>.instance.Is (itemID)) {
				int index = SingletonMonoBehaviour<dbItem>.instance.Get (itemID).rare;
				// Rarity is clamped into 1..5, so a rare of 0 falls into tier 1 and a rare of 7
				// into tier 5.
				if (index < 1) {
					index = 1;
				}
				if (index > 5) {
					index = 5;
				}
				// Membership is tested on the raw item string, but the lists store the id returned
				// by GetItemId; an id already in a tier's list is not added twice.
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
		isInit = true;
	}

	void Load ()
	{
		if (m_nguiWin == null) {
			m_nguiWin = LoadObject ("Shop_Chest_Provide");
		}
	}

	/// <summary>
	/// GetObjectParts must run first, since the row-building methods clone the template rows it
	/// collects.
	/// </summary>
	void Init ()
	{
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		m_transform.localPosition = Vector3.zero;
		GetObjectParts ();
		EarthUILabel titleLabel = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Title1/Label");
		uiUtil.SetLabelMsg (titleLabel, "SYS_GACHA_RATIO_01");
		GameObject backButton = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Button_Back");
		euiButton.AddTouchEventOnce (backButton, new EarthUIButton.TouchAction (OnTouchBack));
		euiButton.SetBackButton (backButton);
		BoxCollider boxCollider = m_nguiWin.gameObject.AddComponent<BoxCollider> ();
		boxCollider.size = new Vector3 (490f, 610f);
		boxCollider.center = new Vector3 (0f, -310f);
		m_nguiWin.transform.localPosition = new Vector3 (0f, 350f);
		backButton.transform.localPosition = new Vector3 (-160f, -475f);
		EarthUISprite insideWin = euiLayoutBase.FindComponent<EarthUISprite> (m_nguiWin.transform, "Offset/Window_Offset/Inside_Win");
		insideWin.SetDimensions (852, 1040);
		EarthUISprite window = euiLayoutBase.FindComponent<EarthUISprite> (m_nguiWin.transform, "Offset/Window_Offset/Window");
		window.SetDimensions (880, 1180);
		CreatList ();
		InitPercent ();
		InitItemList ();
	}

	/// <summary>
	/// The prefab is instantiated under this transform here, before the child paths below are
	/// looked up. Each template row is stored as entry 0 of its list, and later rows are copies of
	/// that entry.
	/// </summary>
	void GetObjectParts ()
	{
		m_nguiWin.Instantiate (m_transform);
		m_subTitle.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Title2");
		m_subTitle.label = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Title2/Label");
		m_subTitle.label.transform.localPosition = new Vector3 (5f, 7f);
		PERCENT percentRow = new PERCENT ();
		percentRow.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line1");
		percentRow.star.Add (euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line1/Icon"));
		percentRow.label = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Line1/Label");
		m_percent.Add (percentRow);
		STAR starRow = new STAR ();
		starRow.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line2");
		starRow.icon = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line2/Icon");
		m_star.Add (starRow);
		ITEM itemRow = new ITEM ();
		itemRow.offset = euiLayoutBase.FindGameObject (m_nguiWin.transform, "Offset/Line3");
		itemRow.label = euiLayoutBase.FindComponent<EarthUILabel> (m_nguiWin.transform, "Offset/Line3/Label");
		m_item.Add (itemRow);
	}

	/// <summary>
	/// The list has one column, scrolls vertically and keeps rows in insertion order, so the order
	/// of m_list.Add calls decides what is shown.
	/// </summary>
	void CreatList ()
	{
		nguiListInfo listInfo = new nguiListInfo ();
		listInfo.clipRange = new Vector4 (0f, -170f, 420f, 510f);
		listInfo.xNum = 1;
		listInfo.softness = new Vector2 (0f, 8f);
		listInfo.movement = eNguiListMovement.Vertical;
		listInfo.addPos = eNguiListAddPos.BottomRight;
		listInfo.padding = Vector2.zero;
		listInfo.pivot = UIWidget.Pivot.Top;
		listInfo.sortByIndex = true;
		listInfo.fitItem = false;
		listInfo.scrollBar = true;
		listInfo.scrollBarScale = 1f;
		m_list = Earth.ListUI.Create<euiItemListPanel> ("GatyaList", m_nguiWin.transform.Find ("Offset"), listInfo);
		m_list.colliderDepth = 1;
		m_list.renderQueue = renderQueue + 50;
		uiUtil.SetDepthMin (m_list.transform.Find ("ScrollBar"), 10);
	}

	/// <summary>
	/// Each tier's chance is its point value divided by the sum over rareList, where rareList[tier
	/// - 1] holds that tier.
	/// </summary>
	void InitPercent ()
	{
		float totalPoint = 0f;
		foreach (commMysteryRareList rare in m_mysteryList.rareList) {
			totalPoint += rare.point;
		}
		uiUtil.SetLabelMsg (m_subTitle.label, "SYS_GACHA_RATIO_02");
		m_list.Add (m_subTitle.offset, new Bounds (new Vector3 (10f, 20f), new Vector3 (400f, 100f)), 0);
		Bounds bounds = new Bounds (new Vector3 (0f, 0f), new Vector3 (400f, 30f));
		// Tier 1 reuses the prefab row; each higher tier clones it, so m_percent ends in order
		// from one star to five.
		for (int tier = 1; tier <= 5; tier ++) {
			PERCENT percentRow = null;
			if (tier == 1) {
				percentRow = m_percent [0];
			} else {
				percentRow = new PERCENT ();
				percentRow.offset = UnityEngine.Object.Instantiate (m_percent [0].offset);
				percentRow.label = euiLayoutBase.FindComponent<EarthUILabel> (percentRow.offset.transform, "Label");
				percentRow.star.Add (euiLayoutBase.FindGameObject (percentRow.offset.transform, "Icon"));
				m_percent.Add (percentRow);
			}
			// A tier-n row shows n star icons. Extra icons are cloned from the first one and
			// spaced 30 units leftward: tier 3 gets x = -30, -60 and -90.
			for (int starIndex = 0; starIndex < tier; starIndex ++) {
				GameObject starIcon = null;
				if (starIndex < percentRow.star.Count) {
					starIcon = percentRow.star [starIndex];
				} else {
					starIcon = UnityEngine.Object.Instantiate (percentRow.star [0]);
					starIcon.name = "Icon" + starIndex + 1;
					uiUtil.SetParent (starIcon.transform, percentRow.offset.transform);
					percentRow.star.Add (starIcon);
				}
				starIcon.transform.localPosition = new Vector3 (-30f - 30f * (float)starIndex, -10f);
			}
			// For example, with points 50, 30, 15, 4 and 1, tier 2 gets 30 / 100 = 0.3, and format
			// P1 shows it as a percent with one decimal. A zero share greys the label.
			float ratio = m_mysteryList.rareList [tier - 1].point / totalPoint;
			if (ratio <= 0f) {
				percentRow.label.color = new Color (0.3137255f, 0.3137255f, 0.3137255f);
			} else {
				percentRow.label.color = Color.white;
			}
			euiLayoutBase.SetLabelMsg (percentRow.label, ratio.ToString ("P1"));
		}
		// The rows are added in reverse, so the five-star row appears first under the subtitle.
		for (int row = m_percent.Count - 1; row >= 0; row --) {
			m_list.Add (m_percent [row].offset, bounds, 0);
		}
	}

	/// <summary>
	/// Builds a second subtitle cloned from the first, then, for each tier from five stars down, a
	/// star header row followed by its item rows. step 0 is tier 5, so m_star[step] holds tier 5 -
	/// step and rareList[4 - step] holds its points.
	/// </summary>
	void InitItemList ()
	{
		SUBTITLE itemSubTitle = new SUBTITLE ();
		itemSubTitle.offset = UnityEngine.Object.Instantiate (m_subTitle.offset);
		itemSubTitle.label = euiLayoutBase.FindComponent<EarthUILabel> (itemSubTitle.offset.transform, "Label");
		uiUtil.SetLabelMsg (itemSubTitle.label, "SYS_GACHA_RATIO_03");
		m_list.Add (itemSubTitle.offset, new Bounds (new Vector3 (10f, 20f), new Vector3 (400f, 100f)), 0);
		// The prefab item row is used only for the first item row placed, wherever it falls; every
		// later row is a clone of it.
		bool prefabRowUsed = false;
		for (int step = 0; step < 5; step ++) {
			Bounds bounds = new Bounds (new Vector3 (0f, 10f), new Vector3 (400f, 40f));
			if (step == 0) {
				m_list.Add (m_star [0].offset, bounds, 0);
			} else {
				STAR starRow = new STAR ();
				starRow.offset = UnityEngine.Object.Instantiate (m_star [0].offset);
				starRow.icon = euiLayoutBase.FindGameObject (starRow.offset.transform, "Icon");
				m_star.Add (starRow);
				m_list.Add (starRow.offset, bounds, 0);
			}
			Bounds itemBounds = new Bounds (new Vector3 (0f, -5f), new Vector3 (400f, 50f));
			// A tier with zero points lists none of its items, and it falls through to the
			// placeholder row below.
			if (m_mysteryList.rareList [4 - step].point != 0) {
				// Items from featureList come first in each tier and are coloured yellow; the
				// others follow in white.
				for (int medamaIndex = 0; medamaIndex < m_medamaList [5 - step].Count; medamaIndex ++) {
					ITEM itemRow = null;
					if (!prefabRowUsed) {
						itemRow = m_item [0];
						prefabRowUsed = true;
					} else {
						itemRow = new ITEM ();
						itemRow.offset = UnityEngine.Object.Instantiate (m_item [0].offset);
						itemRow.label = euiLayoutBase.FindComponent<EarthUILabel> (itemRow.offset.transform, "Label");
						m_item.Add (itemRow);
					}
					uiUtil.SetLabelMsg (itemRow.label, m_medamaList [5 - step] [medamaIndex]);
					m_list.Add (itemRow.offset, itemBounds, 0);
					itemRow.label.color = Color.yellow;
					itemRow.label.pivot = UIWidget.Pivot.Center;
				}
				for (int itemIndex = 0; itemIndex < m_itemList [5 - step].Count; itemIndex ++) {
					ITEM itemRow = null;
					if (!prefabRowUsed) {
						itemRow = m_item [0];
						prefabRowUsed = true;
					} else {
						itemRow = new ITEM ();
						itemRow.offset = UnityEngine.Object.Instantiate (m_item [0].offset);
						itemRow.label = euiLayoutBase.FindComponent<EarthUILabel> (itemRow.offset.transform, "Label");
						m_item.Add (itemRow);
					}
					uiUtil.SetLabelMsg (itemRow.label, m_itemList [5 - step] [itemIndex]);
					m_list.Add (itemRow.offset, itemBounds, 0);
					itemRow.label.color = Color.white;
					itemRow.label.pivot = UIWidget.Pivot.Center;
				}
			}
			// A tier with no items or with non-positive points gets one grey placeholder row with
			// message SYS_GACHA_RATIO_04.
			if ((m_medamaList [5 - step].Count == 0 && m_itemList [5 - step].Count == 0) || m_mysteryList.rareList [4 - step].point <= 0) {
				ITEM itemRow = null;
				if (!prefabRowUsed) {
					itemRow = m_item [0];
					prefabRowUsed = true;
				} else {
					itemRow = new ITEM ();
					itemRow.offset = UnityEngine.Object.Instantiate (m_item [0].offset);
					itemRow.label = euiLayoutBase.FindComponent<EarthUILabel> (itemRow.offset.transform, "Label");
					m_item.Add (itemRow);
				}
				uiUtil.SetLabelMsg (itemRow.label, "SYS_GACHA_RATIO_04");
				itemRow.label.pivot = UIWidget.Pivot.Center;
				itemRow.label.color = new Color (0.43137255f, 0.43137255f, 0.43137255f);
				m_list.Add (itemRow.offset, itemBounds, 0);
			}
		}
		// m_star[row] holds tier 5 - row, so row 0 gets five icons. The first icon is the
		// template's own, and the rest are clones parented to the same row.
		for (int row = 0; row < 5; row ++) {
			for (int starSlot = 5; starSlot > row; starSlot --) {
				GameObject starIcon = null;
				if (starSlot == 5) {
					starIcon = m_star [row].icon;
				} else {
					starIcon = UnityEngine.Object.Instantiate (m_star [row].icon);
					uiUtil.SetParent (starIcon.transform, m_star [row].offset.transform);
				}
				// Each row shows 5 - row stars. The 15 * (4 - row) term moves shorter rows right
				// so the stars stay centred; row 0 spans from 60 to -60.
				starIcon.transform.localPosition = new Vector3 ((float)(-30 * (5 - starSlot)) + (float)(15 * (4 - row)), 0f);
				EarthUISprite starSprite = euiLayoutBase.FindComponent<EarthUISprite> (starIcon.transform, null);
				// Stars of an empty or zero-point tier are greyed, matching the placeholder rule
				// above.
				if ((m_medamaList [5 - row].Count == 0 && m_itemList [5 - row].Count == 0) || m_mysteryList.rareList [4 - row].point <= 0) {
					starSprite.color = new Color (0.47058824f, 0.47058824f, 0.47058824f);
				} else {
					starSprite.color = Color.white;
				}
			}
			// m_percent was filled from one star to five, so entry 4 - row holds the same tier as
			// m_star[row].
			foreach (GameObject starIcon in m_percent[4 - row].star) {
				EarthUISprite starSprite = euiLayoutBase.FindComponent<EarthUISprite> (starIcon.transform, null);
				if ((m_medamaList [5 - row].Count == 0 && m_itemList [5 - row].Count == 0) || m_mysteryList.rareList [4 - row].point <= 0) {
					starSprite.color = new Color (0.47058824f, 0.47058824f, 0.47058824f);
				} else {
					starSprite.color = Color.white;
				}
			}
		}
	}
	
	/// <summary>
	/// The coroutine starts only when the flag actually changes. If one is already running,
	/// StartVisible does nothing, and the running coroutine reads the new m_visible when it
	/// finishes waiting.
	/// </summary>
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
		// Only one WaitVisible runs at a time; it clears this field when done so the next change
		// can start a new one.
		if (m_WaitVisibleCor == null) {
			m_WaitVisibleCor = WaitVisible ();
			CoroutineMng.Start (m_WaitVisibleCor);
		}
	}
	
	/// <summary>
	/// Cancels any pending visibility coroutine, marks the scene hidden and deactivates the window
	/// if it still exists.
	/// </summary>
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
	
	/// <summary>
	/// The fade-out is started at once when showing, but Open waits until the data is built.
	/// </summary>
	IEnumerator WaitVisible ()
	{
		if (m_visible) {
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
		}
		while (!isLoadStart) {
			yield return new WaitForEndOfFrame ();
		}
		// The load priority is raised only after Load has created m_nguiWin, because
		// ChangeLoadPriority does nothing while it is null.
		ChangeLoadPriority (10);
		while (!isInit) {
			yield return new WaitForEndOfFrame ();
		}
		if (m_visible) {
			Open ();
		} else {
			Close ();
		}
		m_WaitVisibleCor = null;
	}
	
	
	void Open ()
	{
		uiUtil.SetActive (m_nguiWin, true);
		m_list.Disp (false);
	}
	
	/// <summary>
	/// Closing hides the list and the window and then ends the scene, so hiding the scene shuts it
	/// down.
	/// </summary>
	void Close ()
	{
		m_list.DispOff ();
		uiUtil.SetActive (m_nguiWin, false);
		EndScene ();
	}
	
	/// <summary>
	/// The back button was given a one-time touch event in Init, so this runs at most once.
	/// </summary>
	private void OnTouchBack (GameObject obj)
	{
		EndScene ();
	}
	
	public override void OnFallThroughPress (bool isDown)
	{
	}

}
