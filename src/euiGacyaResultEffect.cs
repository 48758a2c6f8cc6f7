/*
 * Shows the result of a single draw for the item in Item: a result panel whose variant follows the
 * rarity, one star per rarity point, a "new" badge and the item name. SceneMain loads the four
 * prefabs and ends the scene if any of them fails. It then builds every part hidden and sets
 * isInit. SetVisible(true) starts DispWait, which waits for isInit and opens the parts in
 * sequence. The result panel's "open" animation event invokes OnGacyaEndAction. SetVisible(false)
 * stops any running sequence and closes and hides every part.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiGacyaResultEffect : euiScene {
	#region important objects
	nguiObject		m_ResFont;

	Transform		transResult;

	/// <summary>
	/// Loaded and waited on in SceneMain, but the stars that are shown come from separate
	/// LoadObject calls in InitStar and are kept in m_StarUi.
	/// </summary>
	nguiObject		m_preLoadStarUi;
	List<nguiObject>m_StarUi = new List<nguiObject>();

	nguiObject		m_NewUi;
	Transform		transNew;

	nguiObject		m_NameUi;
	Transform		transName;
	#endregion
	
	#region override scene methods
	protected override void FinalizeScene() {
		Unload();
	}

	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		isInit = false;
		Load();
		// All four loads are awaited before any error is checked, so a failure ends the scene only
		// after every load has finished.
		if (!m_ResFont.isLoaded) {
			yield return WaitLoadObject( m_ResFont );
		}
		if (!m_preLoadStarUi.isLoaded) {
			yield return WaitLoadObject( m_preLoadStarUi );
		}
		if (!m_NewUi.isLoaded) {
			yield return WaitLoadObject( m_NewUi );
		}
		if (!m_NameUi.isLoaded) {
			yield return WaitLoadObject( m_NameUi );
		}
		if (m_ResFont.isError) {
			EndScene();
			yield break;
		}
		if (m_preLoadStarUi.isError) {
			EndScene();
			yield break;
		}
		if (m_NewUi.isError) {
			EndScene();
			yield break;
		}
		if (m_NameUi.isError) {
			EndScene();
			yield break;
		}

		InitResFont();
		InitStar();
		InitNew();
		InitName();

		isInit = true;
	}

	protected override void SetVisible(bool visible ) {
		// Repeated calls with the same state return here, so DispWait cannot be started twice.
		if( m_visible == visible )
		{
			return;
		}
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority(m_ResFont);
			ChangeLoadPriority(m_preLoadStarUi);
			ChangeLoadPriority(m_NewUi);
			ChangeLoadPriority(m_NameUi);
			// A non-null m_DispWaitCor means a sequence is running; DispWait clears it when it
			// finishes.
			if (m_DispWaitCor == null) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		} else {
			if (m_DispWaitCor != null) {
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			DispOffWait();
		}
	}

	IEnumerator DispWait() {
		while( !isInit ){
			yield return null;
		}

		// Stars open 0.2 s apart, and the panel opens 0.5 s after the last star's wait. With rare
		// 3, stars open at 0, 0.2 and 0.4 s and the result panel at 1.1 s.
		foreach( nguiObject nguiObj in m_StarUi ) {
			uiUtil.PlayAnim(nguiObj.transform, "open");
			yield return new WaitForSeconds(0.2f);
		}
		yield return new WaitForSeconds(0.5f);
		uiUtil.PlayAnim(transResult, "open");

		// The badge shows only when an equipment record exists and the user's reference book for
		// that slot lacks the item's referenceBookNo.
		entityEquipment equip = SingletonMonoBehaviour<dbEquipment>.instance.Get(Item.id);
		if (equip != null)
		{
			entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
			if (user != null && !user.referenceBookEquipment[(int)equip.position].Is(Item.referenceBookNo))
			{
				uiUtil.PlayAnim(transNew, "open");
			}
		}

		uiUtil.PlayAnim(transName, "open");
		m_DispWaitCor = null;
	}

	void DispOffWait() {
		uiUtil.PlayAnim(transResult, "close");
		uiUtil.SetActive(transResult, false);
		foreach( nguiObject nguiObj in m_StarUi ) {
			uiUtil.PlayAnim(nguiObj.transform, "close");
			uiUtil.SetActive(nguiObj.transform, false);
		}
		uiUtil.PlayAnim(transNew, "close");
		uiUtil.SetActive(transNew, false);
		uiUtil.PlayAnim(transName, "close");
		uiUtil.SetActive(transName, false);
	}
	#endregion override scene methods

	#region Load
	void Load() {
		if (m_ResFont == null) {
			m_ResFont = LoadObject( "Shop_Chest_Result" );
		}
		if (m_preLoadStarUi == null) {
			m_preLoadStarUi = LoadObject( "Shop_Chest_RankStar" );
		}
		if (m_NewUi == null) {
			m_NewUi = LoadObject( "Shop_Chest_Info_New" );
		}
		if (m_NameUi == null) {
			m_NameUi = LoadObject( "Shop_Chest_ItemName" );
		}
	}

	void Unload() {
		DestroyObject(ref m_ResFont);
		DestroyObject(ref m_preLoadStarUi);
		DestroyObject(ref m_NewUi);
		DestroyObject(ref m_NameUi);
		DestroyObjects(ref m_StarUi);
	}
	#endregion


	#region Res Font
	void InitResFont() {
		m_ResFont.Instantiate(gameObject);

		// transResult is shared with DispWait, DispOffWait and OnAnimEvent.
		Transform	trans = transResult = m_ResFont.transform;

		uiUtil.SetActive(trans, false);

		uiUtil.InitAnim(trans, new string[]{
			"idle", "idle_out", "open", "close",
		});
		// Only the result panel gets the animation callback, so only its events reach OnAnimEvent.
		uiUtil.RegisterAnimCallBack(trans, OnAnimEvent);

		if (Item != null) {
			uiUtil.SetActive(trans, "Offset/Result1_Offset", false);
			uiUtil.SetActive(trans, "Offset/Result2_Offset", false);
			uiUtil.SetActive(trans, "Offset/Result3_Offset", false);

			// Rarities 3, 4 and 5 each enable one offset; any other value leaves all three hidden.
			switch( Item.rare ) {
			case 3:
				uiUtil.SetActive(trans, "Offset/Result1_Offset", true);
				break;
			case 4:
				uiUtil.SetActive(trans, "Offset/Result2_Offset", true);
				break;
			case 5:
				uiUtil.SetActive(trans, "Offset/Result3_Offset", true);
				break;
			}
		}
	}
	#endregion

	#region Star
	void InitStar() {
		if (Item != null) {
			// Centers the row on x = 0 with a 60-unit step: rare 3 gives offset -60 and stars at
			// -60, 0 and 60; rare 1 gives a single star at 0.
			float offset = -30*(Item.rare-1);
			// A rare of 0 or less creates no stars, and DispWait then goes straight to the result
			// panel.
			for (int i = 0; i < Item.rare; i++) {
				nguiObject uiObj = LoadObject("Shop_Chest_RankStar");
				uiObj.Instantiate(gameObject);
				uiUtil.SetActive(uiObj.transform, false);
				uiObj.transform.localPosition = new Vector3(offset + 60*i, 350);

				uiUtil.InitAnim(uiObj.transform, new string[]{
					"idle", "idle_out", "open", "close",
				});
				m_StarUi.Add(uiObj);
			}
		}
	}
	#endregion


	#region New
	void InitNew() {
		m_NewUi.Instantiate(gameObject);
		Transform	trans = transNew = m_NewUi.transform;
		uiUtil.SetActive(trans, false);
		trans.localPosition = new Vector3(-150, 220);

		uiUtil.InitAnim(trans, new string[]{
			"idle_out", "open", "close",
		});
	}
	#endregion


	#region Item Name
	void InitName() {
		m_NameUi.Instantiate(gameObject);
		Transform	trans = transName = m_NameUi.transform;
		uiUtil.SetActive(trans, false);
		trans.localPosition = new Vector3(0, 280);

		uiUtil.InitAnim(trans, new string[]{
			"idle_out", "open", "close",
		});

		// Item.id is read here without a check, so Item must be set before SceneMain runs.
		uiUtil.SetLabelMsg(trans, "Offset/Scale_Offset/Label", Item.id);
	}
	#endregion


	#region Callback Method
	/// <summary>
	/// The "open" event from the result panel ends the effect through OnGacyaEndAction; any other
	/// tag is ignored.
	/// </summary>
	private void OnAnimEvent( GameObject obj, string tag ){
		switch(tag){
		case "open":
			if( transResult == null ){
				return;
			}
			if( OnGacyaEndAction != null ) {
				OnGacyaEndAction();
			}
			break;
		default:
			break;
		}
	}
	#endregion
	

	public entityItem		Item {get; set;}
	public System.Action	OnGacyaEndAction;

	IEnumerator		m_DispWaitCor = null;
}
