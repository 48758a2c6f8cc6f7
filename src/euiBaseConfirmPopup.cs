/*
 * Shows a production popup, chosen by m_type: a confirm dialog for shortening production time or
 * adding a slot, a limit warning, or a completion popup that opens an item detail view. PreLoad
 * registers the two assets, and Load creates them once resources finish loading. Setup waits until
 * both objects and the icon panel are ready, then wires buttons, fills the chosen panel and plays
 * "open". The confirm buttons call EuiBase.SpeedUpExec or ExSlotExec. Each close path ends in
 * UICloseStart. UIDispOff resets m_type to NONE.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class euiBaseConfirmPopup : euiBaseCommon
{
	/// <summary>
	/// SetupPopupUI maps each value to one of three child panels. NONE is set on close, so
	/// IsPlayConfirmCompletionProduction then reports false.
	/// </summary>
	public enum TYPE
	{
		COMF_SHORT,		//短縮確認
		COMF_SLOT,		//スロット拡張確認
		WAR_HAVE_BEFOR,	//制限警告（残り枠表示）獲得前のアイテム警告
		WAR_HAVE_AFTER,	//制限警告（残り枠表示）獲得後のアイテム警告
		WAR_SLOT,		//制限警告（スロット不足）→拡張済みの付箋の警告
		COMPLETE,		//完成ポップアップ
		NONE
	}

	private const string AB_PRODUCE_POPUP = "Pro_Popup_UI";
	private const string AB_WARNING_BALOON = "Alchemy_Gold_Fail";

	/// <summary>
	/// Read by Setup to pick the panel. Set it before Setup runs, because SetupButtonEvent and
	/// SetupConfirm read it.
	/// </summary>
	public TYPE m_type = TYPE.COMPLETE;
	private GameObject		m_go_PopupUI;
	private GameObject		m_go_WarningBalloon;
	private euiBaseIconItem	m_itemPanel;
	/// <summary>
	/// Called by OnFallThroughPress, only on the press-down half of a fall-through touch.
	/// </summary>
	public System.Action	m_onFallThroughPress;

	// リザーブからのイベントを使用
	private euiBase m_euiBase;
	/// <summary>
	/// Used only by the COMPLETE popup. m_cnt is added to the held count of m_itemId for display.
	/// </summary>
	public string m_itemId = null;
	public int m_cnt = 0;
	private static Dictionary<string, int> m_addProductDic;

	private static Action m_lastCloseComplation;

	/// <summary>
	/// Looks up the scene on first use and caches it for later calls.
	/// </summary>
	private euiBase EuiBase
	{
		get
		{
			if (m_euiBase == null)
			{
				m_euiBase = nguiMng.instance.GetScene<euiBase>();
			}

			return m_euiBase;
		}
	}

	protected override void PreLoad()
	{
		Resources.EntryLoadObject(AB_PRODUCE_POPUP);
		Resources.EntryLoadObject(AB_WARNING_BALOON);
	}

	protected override void Load()
	{
		//リソースが全て読込んでいない場合は
		if (Resources.IsLoadCompleted() == false)
			return;

		// Each asset gets its own BaseObject. SetupObjectProc later tells them apart by GameObject
		// name, which must equal these constants.
		StartCoroutine(EntryObject(new BaseObject(), AB_PRODUCE_POPUP));
		StartCoroutine(EntryObject(new BaseObject(), AB_WARNING_BALOON));
		m_itemPanel = Instances.EntryLoadIcon();

		// Sets the icon panel's load priority to 10 so it loads ahead of other icons.
		m_itemPanel.ChangeLoadPriority(10);

		// UI構築
		State = BASE_UI_STATE.SETUP;
	}

	protected override void RemoveProc()
	{
		Instances.Unload();

		Play = false;
	}

	/// <summary>
	/// Each gate returns without changing State, so setup waits until the popup objects, the loaded
	/// instances and the enabled icon panel are all present.
	/// </summary>
	protected override void Setup()
	{
		//オブジェクトの生成
		if (IsCompleteSetupObject() == false)
			return;

		//リソースが全て読込んでいない場合は
		if (Instances.IsLoadCompleted() == false)
			return;

		if (m_itemPanel.isEnable == false)
			return;

		// The icon panel stays hidden unless a popup type later places and shows it.
		m_itemPanel.gameObject.SetActive(false);

		// Buttons are wired before SetupPopupUI, because both branch on the same m_type.
		SetupButtonEvent();
		SetupPopupUI(m_type);

		//表示
		Refresh();

		// 初期化
		m_offset.transform.localPosition = Vector3.zero;
		PlayAnimAll("open");
		State = BASE_UI_STATE.UPDATE;
	}

	//表示
	public override void Refresh()
	{
	}

	public override void UIDispOff()
	{
		PlayAnimAll("close");
		m_type = TYPE.NONE;
	}

	public override void SetupObjectProc(BaseObject base_obj)
	{
		// The m_setup flag makes repeated calls for the same object do nothing.
		if (base_obj.m_setup == true)
			return;

		switch (base_obj.m_go.name)
		{
			case AB_PRODUCE_POPUP:
				SetupObjectProc_Popup(base_obj);

				// Resets the popup's alpha to its "idle_out" frame so it stays invisible until
				// "open" plays.
				uiUtil.ResetfAlpha(base_obj.m_anim.transform, "idle_out");
				break;
			case AB_WARNING_BALOON:
				SetupObjectProc_WarningBalloon(base_obj);
				break;
		}

		base_obj.m_setup = true;
	}

	private void SetupObjectProc_Popup(BaseObject base_obj)
	{
		if (base_obj == null)
			return;

		m_go_PopupUI = base_obj.m_go;
	}

	private void SetupObjectProc_WarningBalloon(BaseObject base_obj)
	{
		if (base_obj == null)
			return;

		m_go_WarningBalloon = base_obj.m_go;

		// The balloon stays hidden until SetupConfirm finds the required count exceeds the held
		// one. It is then moved under the Yes button, where this offset and 2x scale apply.
		m_go_WarningBalloon.SetActive(false);

		m_go_WarningBalloon.transform.localPosition = new Vector3(0f, 100f);
		m_go_WarningBalloon.transform.localScale = new Vector3(2f, 2f);

	}

//--

	public void SetupPopupUI(TYPE type)
	{
		// COMPLETE, WAR_HAVE_BEFOR and NONE leave this at 0, which turns all three child panels
		// off.
		int show_idx = 0;
		switch (type)
		{
			case TYPE.COMF_SHORT:
				show_idx = 1;
				SetupConfirmCompletionProduction();
				break;
			case TYPE.COMF_SLOT:
				show_idx = 1;
				SetupConfirmExpantionSlot();
				break;
			case TYPE.WAR_HAVE_AFTER:
				show_idx = 3;
				SetupWarningLimitHaveAfter();
				break;
			
			case TYPE.WAR_SLOT:
				show_idx = 2;
				SetupWarningLimitSlot();
				break;
			
			case TYPE.COMPLETE:
				show_idx = 0;
				SetupCompletePopup();
				break;
		}

	
		uiUtil.SetActive(m_go_PopupUI.transform, "Offset/Pro_popup_001", (show_idx == 1));
		uiUtil.SetActive(m_go_PopupUI.transform, "Offset/Pro_Popup_002", (show_idx == 2));
		uiUtil.SetActive(m_go_PopupUI.transform, "Offset/Pro_popup_003", (show_idx == 3));
		m_type = type;
	}

	private void SetupConfirm(TYPE type ,int req_g, int have_g)
	{
		// Panel 001 serves both confirm types, so only the matching info block is shown.
		uiUtil.SetActive(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Time_Offset"	, (type == TYPE.COMF_SHORT));
		uiUtil.SetActive(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Reserve_Offset", (type == TYPE.COMF_SLOT));

		//消費数の色
		Color gemnum_color = (req_g > have_g) ? Color.red : Color.white;

		//タイトル
		string head_key = (type == TYPE.COMF_SHORT) ? "SYS_PRODUCT_WARNING_LABEL_05" : "SYS_PRODUCT_WARNING_LABEL_06";
		uiUtil.SetLabelMsg(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Gem_Use_info/head_Label", head_key);

		//所持数
		uiUtil.SetLabelColor(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Gem_Use_info/Gem_Label/Num_Label", gemnum_color);
		uiUtil.SetLabelNum(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Gem_Use_info/Gem_Label/Num_Label", have_g);

		//使用数
		uiUtil.SetLabelNum(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Gem_Use_info/Use_Label/Num_Label", req_g);

		//所持数が足りない場合は、警告を出しておく
		if (req_g > have_g)
		{
			Transform btn_yes = m_go_PopupUI.transform.FindChild("Offset/Pro_popup_001/Btn_Yes");
			euiBaseCommon.SetButtonValid(btn_yes, euiButton.eType.Yellow, false);

			uiUtil.SetParent(m_go_WarningBalloon.transform, btn_yes);
			uiUtil.SetActive(m_go_WarningBalloon, true);

			euiButton.AddTouchEvent(m_go_PopupUI.transform, "Offset/Pro_popup_001/Btn_Yes", OnTouchCompletionProduction);
		}
	}

	/// <summary>
	/// With the default -1 for _countNum, no explicit count is passed. The panel is moved under the
	/// child at parent_path and then positioned locally at (x, y).
	/// </summary>
	private void SetupItemPanel(string id, float x, float y, string parent_path, int _countNum=-1)
	{
		m_itemPanel.dispSetting.touchEnable = false;
		m_itemPanel.dispSetting.dispCount = false;
		m_itemPanel.dispSetting.dispRare = true;
		m_itemPanel.dispSetting.dispName = true;
		m_itemPanel.dispSetting.dispFace = false;
		m_itemPanel.dispSetting.dispSet = false;
		m_itemPanel.dispSetting.dispSenyou = false;
		m_itemPanel.dispSetting.dispDetailBack = false;
		m_itemPanel.dispSetting.dispFavorite = false;
		m_itemPanel.dispSetting.dispNew = false;
		m_itemPanel.dispSetting.countNum = _countNum;

		m_itemPanel.UpdateIconPanel(id);
		m_itemPanel.Disp();

		m_itemPanel.transform.parent = m_go_PopupUI.transform.FindChild(parent_path);
		m_itemPanel.transform.localPosition = new Vector3(x, y);
		m_itemPanel.transform.localScale = Vector3.one;
	}

	private void SetupConfirmCompletionProduction()
	{
		euiBaseProduct eui_product = EuiBase.GetEuiProduct();

		euiBase eui = nguiMng.instance.GetScene<euiBase>();
		// Uses only the first slot, so an empty or missing slot list leaves the panel unfilled.
		if (eui == null || eui_product == null || eui_product.SlotList == null || eui_product.SlotList.Count <= 0)
			return;

		TimeSpan prod_time = eui_product.SlotList[0].ProductTime;

		// 生産チュートリアル中は制作時間から短縮費用を算出
		DateTime estimatedTime = eui_product.SlotList[0].EstinatedTime;
		// While the tutorial flag is unset on plant "PLT_ITEM", the finish time becomes now plus
		// the full production time. The cost then covers the whole duration rather than the time
		// left.
		if( !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get( eFLAGID.TUT_ItemBuild_001 ) &&
			eui.PlantID.CompareTo( "PLT_ITEM" ) == 0 )
		{
			estimatedTime = EarthUtil.NowDateTime() + eui_product.SlotList[0].ProductTime;
		}

		// 短縮費用
		int req_g = euiBaseProduct.GetGoldNumTimeCrunchCurrentSlot( estimatedTime );
		int have_g = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001");

		//説明
		SetupConfirm(m_type, req_g, have_g);
		// Shows the time left before shortening. Time02 shows the fixed after-value "0分" in green.
		uiUtil.SetUILabelTimeSpan(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Time_Offset/Time01_Label", estimatedTime - EarthUtil.NowDateTime(), 0, false);
		uiUtil.SetLabelColor(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Time_Offset/Time02_Label", Color.green);
		uiUtil.SetLabelMsg(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Time_Offset/Time02_Label", "0分");

		//下フレーム（アイテムパネル）
		SetupItemPanel(eui_product.SlotList[0].Recipe.ProductId, -148f,8f, "Offset/Pro_popup_001/Info_Set/Time_Offset");
	}

	private void SetupConfirmExpantionSlot()							//スロット拡張した場合
	{
		euiBaseProduct eui_product = EuiBase.GetEuiProduct();
		if (eui_product == null || eui_product.SlotList == null || eui_product.SlotList.Count <= 0)
			return;

		//ジェム確認

		int have_g = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001");

		// With ex_num 2 and base_num 3, the labels show 5 then 6. The cost is GetExSlotUseNum(5,
		// 3, slot).
		int ex_num = SingletonMonoBehaviour<dbPlantUser>.instance.GetExpandSlotNum(EuiBase.SlotNo);
		int base_num = SingletonMonoBehaviour<dbPlantUser>.instance.GetNumSlotBase(EuiBase.SlotNo);

		int req_g = euiBaseProduct.productSlot.GetExSlotUseNum(ex_num + base_num, base_num, EuiBase.SlotNo);

		SetupConfirm(m_type, req_g, have_g);

		//付箋
		uiUtil.SetLabelNum(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Reserve_Offset/Time01_Label", ex_num + base_num);
		uiUtil.SetLabelColor(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Reserve_Offset/Time02_Label", Color.green);
		uiUtil.SetLabelNum(m_go_PopupUI.transform, "Offset/Pro_popup_001/Info_Set/Reserve_Offset/Time02_Label", ex_num + base_num + 1);
	}

	private void SetupWarningLimitHaveAfter()						//作った後、制限に達した場合
	{
		euiBase eui = nguiMng.instance.GetScene<euiBase>();
		if (eui == null)
			return;

		//作った後のアイテム
		entityPlantUser plant_user = SingletonMonoBehaviour<dbPlantUser>.instance.Get(eui.SlotNo);
		// Takes the first completed product of the current slot. The item panel is placed only
		// when that product has an id.
		entityPlantUser.productData prod = plant_user.GetComplete(0);
		if (prod != null && string.IsNullOrEmpty(prod.product_id) == false)
		{
			SetupItemPanel(prod.product_id, 0f, 80f, "Offset/Pro_popup_003");
		}

		//説明
		uiUtil.SetLabelMsg(m_go_PopupUI.transform, "Offset/Pro_popup_003/Info_Set/head_Label", "SYS_PRODUCT_WARNING_LABEL_07");
		uiUtil.SetLabelMsg(m_go_PopupUI.transform, "Offset/Pro_popup_003/Info_Set/Txt_Label", "SYS_PRODUCT_WARNING_LABEL_08");
	}

	private void SetupWarningLimitSlot()							//予約枠が上限に達した場合
	{
		//説明
		uiUtil.SetLabelMsg(m_go_PopupUI.transform, "Offset/Pro_Popup_002/label_Txt", "予約枠がいっぱいで\nこれ以上予約できません");
	}

	private void SetupCompletePopup()								//完成ポップアップ
	{
		//所持数に獲得数を加えて表示
		int have_num = SingletonMonoBehaviour<dbUser>.instance.CountItem( m_itemId ) + m_cnt;

		//アイテムパネル
		SetupItemPanel(m_itemId, 0, 0, "Offset", have_num);
		// The panel itself is hidden. Only the detail view it opens is shown, and its callback
		// turns off the equip detail's background collider.
		m_itemPanel.DispOff();
		m_itemPanel.detailDispCount = true;
		m_itemPanel.OpenDetail( null, true, null, ()=>
		{
			// 装備詳細の背景コライダーを無効化
			euiEquipDetail detail_equ = nguiMng.instance.GetScene<euiEquipDetail>();
			if( detail_equ != null )
			{
				uiUtil.SetColliderEnabled( detail_equ.trans, false );
			}
		} );

		//コンポーネント
		euiScene scene = null;
		euiSkillDetail scene_skill = null;
		// An equip detail takes precedence, with a skill detail as fallback. The found window is
		// moved down by 120 units times screenScale.
		euiEquipDetail scene_equip = nguiMng.instance.GetScene<euiEquipDetail>();

		if( scene_equip != null )
		{
			scene = scene_equip;
		}
		else
		{
			scene_skill = nguiMng.instance.GetScene<euiSkillDetail>();

			if( scene_skill != null )
			{
				scene = scene_skill;
			}
		}

		//詳細窓の位置を調整
		if( scene != null )
		{
			float y = -120;
			scene.transform.localPosition = new Vector3( 0, y*uiUtil.screenScale, 0 );
		}
	}

//--
	private void SetupButtonEvent()
	{
		// The Yes action depends on the confirm type. The three dismiss buttons all close through
		// OnTouchBack and are also registered as back buttons.
		if (m_type == TYPE.COMF_SHORT)
		{
			euiButton.AddTouchEvent(m_go_PopupUI.transform, "Offset/Pro_popup_001/Btn_Yes", OnTouchCompletionProduction);
		}
		else if(m_type==TYPE.COMF_SLOT)
		{
			euiButton.AddTouchEvent(m_go_PopupUI.transform, "Offset/Pro_popup_001/Btn_Yes", OnTouchExpantionSlot);
		}


		euiButton.AddTouchEvent(m_go_PopupUI.transform, "Offset/Pro_popup_001/Btn_No"	, OnTouchBack);
		euiButton.AddTouchEvent(m_go_PopupUI.transform, "Offset/Pro_Popup_002/Btn_Ok"	, OnTouchBack);
		euiButton.AddTouchEvent(m_go_PopupUI.transform, "Offset/Pro_popup_003/Btn_Yes"	, OnTouchBack);

		euiButton.SetBackButton(m_go_PopupUI.transform, "Offset/Pro_popup_001/Btn_No");
		euiButton.SetBackButton(m_go_PopupUI.transform, "Offset/Pro_Popup_002/Btn_Ok");
		euiButton.SetBackButton(m_go_PopupUI.transform, "Offset/Pro_popup_003/Btn_Yes");
	}

	public override void OnFallThroughPress(bool isDown)
	{
		if(isDown && m_onFallThroughPress!=null)
		{
			m_onFallThroughPress();
		}
	}

	private void OnTouchBack(GameObject obj)
	{
		//フェードアウト中の場合は処理を実行しない
		if (IsPlay() == false)
		{
			return;
		}


		UICloseStart(false);
	}

	private void OnTouchCompletionProduction(GameObject obj)		//短縮実行
	{
		// Closes only when SpeedUpExec reports success. Otherwise the popup stays open.
		if (EuiBase.SpeedUpExec())
		{
			UICloseStart(false);
		}
	}

	private void OnTouchExpantionSlot(GameObject obj)				//スロット拡張実行
	{
		// Closes whatever ExSlotExec does, since its result is not checked.
		EuiBase.ExSlotExec();

		UICloseStart(false);
	}

	public void OnTouchTakeProduct()
	{
		// Ends the first detail scene found, checking equip, then skill, then item, before closing
		// the popup.
		euiEquipDetail equipDetail = nguiMng.instance.GetScene<euiEquipDetail>();
		if( equipDetail != null )
		{
			equipDetail.EndScene();
		}
		else
		{
			euiSkillDetail skillDetail = nguiMng.instance.GetScene<euiSkillDetail>();
			if( skillDetail != null )
			{
				skillDetail.EndScene();
			}
			else
			{
				euiItemDetail itemDetail = nguiMng.instance.GetScene<euiItemDetail>();
				if( itemDetail != null )
				{
					itemDetail.EndScene();
				}
			}
		}

		UICloseStart( false );
	}

	public bool IsPlayConfirmCompletionProduction()
	{
		if (m_type == TYPE.COMF_SHORT)
			return true;

		return false;
	}
}
