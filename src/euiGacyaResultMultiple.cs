/*
 * Shows the results of a multi-item draw: one equipment icon per entry in GetInfo, laid out in a
 * grid, and a panel with a one-more button and a return button. SceneMain loads the panel and the
 * icons. On any load error it reports (false, 0) through OnGacyaEndAction and ends the scene. Each
 * button path ends in GetItemEffectStart, which launches a scatter effect from each icon. Once
 * enough effects have reported back, GetItemEffectEnd waits a second, reports the one-more choice
 * and the limit-over button value, and ends the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiGacyaResultMultiple : euiScene {
	#region important objects
	nguiObject		m_ResultUi;

	Transform		mTrans;

	List<euiIconItem>	m_IconList = new List<euiIconItem>();

	euiDungeonLimitOver	euiLimitOver;

	/// <summary>
	/// Counts finished scatter effects and is compared against the icon count.
	/// </summary>
	int m_GetCnt = 0;
	bool m_isOneMore = false;
	public System.Action<bool, int> OnGacyaEndAction;

	/// <summary>
	/// Holds the button value from the limit-over dialog; it stays 0 on the other paths.
	/// </summary>
	int	m_PushBtn = 0;

	IEnumerator		m_DispWaitCor = null;
	#endregion

	// 使用 public プロパティ
	public Transform cachedTransform { get { return mTrans; } }
	/// <summary>
	/// Must be set before the scene starts, because Load iterates it.
	/// </summary>
	public List<commUniqueItem> GetInfo {get; set;}
	// 使用 public プロパティ

	#region override scene methods
	protected override void FinalizeScene() {
		Unload();
	}

	protected override IEnumerator SceneMain() {
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		isInit = false;
		Load();
		if (!m_ResultUi.isLoaded) {
			yield return WaitLoadObject( m_ResultUi );
		}
		// Polls every frame until each icon reports isEnable; an empty list passes at once.
		while( !isIconItemLoaded ) {
			yield return new WaitForEndOfFrame();
		}

		if (m_ResultUi.isError) {
			// 戻る時
			if( OnGacyaEndAction != null ) {
				OnGacyaEndAction(false, 0);
			}
			EndScene();
			yield break;
		}
		if( isIconItemError ) {
			// 戻る時
			if( OnGacyaEndAction != null ) {
				OnGacyaEndAction(false, 0);
			}
			EndScene();
			yield break;
		}
		Init();

		isInit = true;
	}

	protected override void SetVisible(bool visible ) {
		if( m_visible == visible )
		{
			return;
		}
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority(m_ResultUi);
			foreach( euiIconItem icon in m_IconList ) {
				icon.ChangeLoadPriority(10);
			}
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
		
		int x = 0;
		int y = 0;
		foreach( euiIconItem icon in m_IconList ) {
			// Five icons per row with a 100-unit step, starting at (-200, 50). The seventh icon
			// (x=1, y=1) lands at (-100, -50).
			icon.transform.localPosition = new Vector3(-200 +  x*100, 50 - y*100);
			icon.transform.localScale = new Vector3(0.9f,0.9f);
			icon.transform.name = icon.GetItemId;
			icon.dispSetting.dispName = false;
			icon.Disp();
			icon.SetTouchEvent(null, true);
			icon.SetTouchEventLong(null, true);
			x++;
			if( x == 5 ) {
				y++;
				x = 0;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if( mTrans != null ) {
			uiUtil.SetActive(mTrans, true);
		} else {	// 排出数を落とした場合、mTransがnullになるので、その対策
			OnTouchBack(null);
		}
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_OPEN_WINDOW");

		m_DispWaitCor = null;
	}

	void DispOffWait() {
		uiUtil.SetActive(mTrans, false);
	}
	#endregion override scene methods

	#region Load
	void Load() {
		if (m_ResultUi == null) {
			m_ResultUi = LoadObject( "Shop_Chest_Open_UI" );
		}


		string code = SingletonMonoBehaviour<dbUser>.instance.GetUserCode(null);
		GetInfo.ForEach(comm => {
			// The item's equipment slot selects the lookup: weapons use GetEquipmentWeapon, and
			// every other slot uses GetEquipmentProtector with that slot.
			entityEquipment equip = SingletonMonoBehaviour<dbEquipment>.instance.Get(Earth.Item.GetItemId(comm.itemId));
			infoEquipmentUnique unique = null;
			if (equip.position == eEQUIPMENT_PART.WEAPON) {
				unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(code, comm.id);
			}
			else {
				unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(code, equip.position, comm.id);
			}
			// Icons are created and start loading here, before the panel is built; SceneMain waits
			// on them through isIconItemLoaded.
			euiIconItem icon = AddLayout<euiIconItem>(null);
			icon.Load();
			icon.UpdateIconPanel(unique,false);
			m_IconList.Add(icon);
		});
	}

	void Unload() {
		DestroyObject(ref m_ResultUi);
		// After this the list is null, so the icon loops and properties must not run once the
		// scene is unloaded.
		if( m_IconList != null ) {
			foreach( euiIconItem icon in m_IconList ) {
				icon.Unload();
			}
			m_IconList.Clear();
			m_IconList = null;
		}
	}

	bool isIconItemLoaded{
		get{
			foreach( euiIconItem icon in m_IconList ) {
				if (!icon.isEnable) {
					return false;
				}
			}
			return true;
		}
	}

	bool isIconItemError {
		get{
			foreach( euiIconItem icon in m_IconList ) {
				if (icon.isError) {
					return true;
				}
			}
			return false;
		}
	}
	#endregion


	#region Result Multiple
	void Init() {
		m_ResultUi.Instantiate(gameObject);
		Transform trans = mTrans = m_ResultUi.transform;

		uiUtil.SetActive(trans, false);
		// The one-more button starts hidden and the return button is moved to Y 0 within
		// Open_Info.
		uiUtil.SetActive(trans, "Offset/Open_Info/Button_Open1", false);
		uiUtil.SetActive(trans, "Offset/Dtl_Obj", false);
		trans.localPosition = new Vector3(0, -220);
		uiUtil.SetLocalPositionY(trans, "Offset/Open_Info/Button_Open2", 0);

		euiButton.AddTouchEvent(trans, "Offset/Open_Info/Button_Open1", new EarthUIButton.TouchAction(OnTouchOneMore));
		// The return button is also registered as the back button, so both inputs lead to
		// OnTouchBack.
		euiButton.AddTouchEventOnce(trans, "Offset/Open_Info/Button_Open2", new EarthUIButton.TouchAction(OnTouchBack));
		euiButton.SetBackButton(trans, "Offset/Open_Info/Button_Open2");

		uiUtil.InitAnim(trans, new string[]{
			"idle_out", "open", "close",
		});

		uiUtil.SetLabelMsg(trans, "Offset/Open_Info/Button_Open1/Label", "SYS_GACYA_ONE_MORE");
		uiUtil.SetLabelMsg(trans, "Offset/Open_Info/Button_Open2/Label", "SYS_BTN_RETURN_BASE");
	}
	#endregion

	#region Delegate
	void OnTouchOneMore(GameObject obj) {

		dbUser userdb = SingletonMonoBehaviour<dbUser>.instance;

		// If either the weapon or protector category is full, the limit-over dialog opens instead.
		// Its result reaches OnCbAction, which records the button and takes the return path.
		bool isFull = userdb.IsItemCategoryFull(eITEMCATEGORY.WEAPON);
		bool isFullProtector = userdb.IsItemCategoryFull(eITEMCATEGORY.PROTECTOR);
		if (isFull || isFullProtector) {
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("OPEN_COMMON_WARNING");
			euiLimitOver = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeonLimitOver>();
			euiLimitOver.OnEndAction = OnCbAction;
			return;
		}

		// Otherwise the confirmation dialog decides, and its one-more action calls OnOneMore.
		euiGacyaConfirm	confirm = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaConfirm>();
		if( confirm != null ) {
			confirm.OnOneMoreAction = OnOneMore;
			confirm.Disp();
		}
	}

	void OnOneMore() {
		euiGacyaConfirm	confirm = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaConfirm>();
		if( confirm != null ) {
			// Clears the callback so a later use of the shared confirm scene does not call back
			// into this one.
			confirm.OnOneMoreAction = null;
			confirm.DispOff();
		}

		m_isOneMore = true;
		DispOff();
		
		// Icons are made untouchable before their scatter effects start.
		foreach( euiIconItem icon in m_IconList ) {
			icon.dispSetting.touchEnable = false;
			icon.UpdatePanelColider();
		}

		CoroutineMng.Start(GetItemEffectStart());
	}

	void OnCbAction(int btn) {
		m_PushBtn = btn;
		OnTouchBack(null);
	}

	void OnTouchBack(GameObject obj) {
		m_isOneMore = false;
		DispOff();
		foreach( euiIconItem icon in m_IconList ) {
			icon.dispSetting.touchEnable = false;
			icon.UpdatePanelColider();
		}

		CoroutineMng.Start(GetItemEffectStart());
	}

	// 排出演出
	IEnumerator GetItemEffectStart() {
		// Effects start 0.2 s apart. If no scatter-effect scene is found, that icon starts no
		// effect, stays displayed, and sends no finish callback.
		foreach( euiIconItem icon in m_IconList ) {
			euiScatterEffect	scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
			if (scatterEffect != null) {
				string	itemId = icon.GetItemId;
				int		itemNum = 1;
				Vector3	pos	= icon.transform.position;
				euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.Generate(
					euiScatterEffect.GetItemType(itemId), pos,
					null,
					itemId, itemNum,
					null, null, null, CallbackScatterEffectFinish
				);
				scatterEffect.CreateFromUI(desc);

				icon.DispOff();

				yield return new WaitForSeconds(0.2f);
			}
		}
	}

	void CallbackScatterEffectFinish( euiScatterEffect.Desc desc ){
		++m_GetCnt;
		// Each icon's effect calls back once, so with 10 icons the tenth callback starts
		// GetItemEffectEnd.
		if( m_GetCnt == m_IconList.Count ) {
			CoroutineMng.Start(GetItemEffectEnd());
		}
	}

	IEnumerator GetItemEffectEnd() {
		yield return new WaitForSeconds(1.0f);

		if( OnGacyaEndAction != null ) {
			// m_isOneMore is true only on the OnOneMore path; m_PushBtn is non-zero only after the
			// limit-over dialog.
			OnGacyaEndAction(m_isOneMore, m_PushBtn);
		}
		EndScene();
	}
	#endregion
}
