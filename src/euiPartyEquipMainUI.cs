/*
 * A screen layout that loads the party equipment UI prefabs, builds them on screen sized to the
 * device, and coordinates the sub-views and buttons. Callers are expected to call Load, wait until
 * isLoaded is true, then call Initialize. Initialize creates each prefab instance under the
 * "Offset" node of the main equip UI and wraps the instances in BaseUIView objects. It then starts
 * a coroutine that positions the item-list footer. Later calls push a member into the views,
 * switch between equip and dress-up modes, and drive one shared equip button through four Button
 * values. The status button cycles a state field that chooses which detail panel is active, and
 * Unload releases the views, prefabs and sprites.
 */
using System.Collections;
using System.Collections.Generic;

using Earth.PartyUI.EquipMainUIView;
using Earth.PartyUI.Extentions;
using System.Diagnostics;
using System;
using Earth.PartyUI;
using Earth.PartyUI.View;
using UnityEngine;

public sealed class euiPartyEquipMainUI : euiLayout, ICheckViewType
{
	/// <summary>
	/// Values stored in uiViewType. Avatar mode adds the zoom bar in Load and the
	/// ViewExtentionObject in Initialize; panel mode creates neither.
	/// </summary>
	public const int UIViewTypePanel = 0;
	public const int UIViewTypeAvatar = 1;

	[Conditional("_UNUSED_FUNCTION_euiPartyEquipMainUI__")]
	public void SendUserActed()
	{
	}

	/// <summary>
	/// Layout metrics in unscaled UI units. Wherever this class uses them, they are multiplied by
	/// uiUtil.screenScale. For example, at scale 1.5 the footer band (76) plus the button band (68)
	/// reserve 216 screen units above the bottom edge.
	/// </summary>
	public static readonly float HOME_EQUIP_UI_Y = 417f;
	public static readonly float HOME_EQUIP_UI_HEADER_HEIGHT = 210f;
	public static readonly float HOME_EQUIP_UI_HEADER_TAB_HEIGHT = 92f;
	public static readonly float HOME_EQUIP_UI_BUTTON_HEIGHT = 68f;
	public static readonly float EQUIP_CHARA_X_OFFSET = 8f;
	public static readonly float EQUIP_CHARA_UI_HEIGHT = 64f;
	public static readonly float EQUIP_CHARA_UI_Y = -312f;
	public static readonly float EQUIP_FOOTER_UI_Y = 120f;
	public static readonly float EQUIP_FOOTER_UI_HEIGHT = 76f;

	/// <summary>
	/// The view properties stay null until an Initialize call in which all eight instance
	/// transforms resolve, so every member that touches them checks for null first.
	/// </summary>
	public EquipChara equipCharaView { get; private set; }
	public EquipDiffInfo equipDiffView { get; private set; }
	public EquipTabView protectorTabView { get; private set; }
	private EquipListInfo equipListInfoView { get; set; }
	private EquipListDetailInfo equipListDetailInfoView { get; set; }
	private ParameterInfo memberStatusInfoView { get; set; }
	public EquipWeaponDiffSkillInfo weaponSkillDiffInfoView { get; set; }
	private EquipWeaponSkillInfo weaponEquipSkillInfoView { get; set; }
	private EquipWeaponSkillInfo weaponSelectSkillInfoView { get; set; }
	public ClassNameInfo classNameView { get; private set; }

	/// <summary>
	/// Set true as the last step of Initialize and set false at the end of Unload.
	/// </summary>
	public bool isInit { get; private set; }

	/// <summary>
	/// Read only when EquipChara is constructed in Initialize, so a change takes effect on the next
	/// Initialize.
	/// </summary>
	public int partyNum = 1;
	public Action<int> OnArrrowTap { get; set; }

	/// <summary>
	/// Child paths relative to the instantiated main equip UI root; they must match the prefab
	/// hierarchy for the FindChild and FindComponent lookups in Initialize to resolve.
	/// </summary>
	private readonly string PathHomeEquipCommonObj = "Offset/Common_Obj";
	private readonly string PathHomeEquipPerformanceInfo = "Offset/Performance_Info";
	private readonly string PathHomeEquipBackgroundMain = "Offset/Common_Obj/Background_Obj/Background_Main";
	private readonly string PathHomeEquipBackgroundTop = "Offset/Common_Obj/Background_Obj/Background_Top";
	private readonly string PathHomeEquipBorderTop = "Offset/Common_Obj/Border_Top";
	private readonly string PathHomeEquipArmorTabBackground = "Offset/Home_Tab2_Obj/Background_Header";
	private readonly string PathHomeEquipArmorTabBorder = "Offset/Home_Tab2_Obj/Border_Header";
	private readonly string PathHomeEquipBackgroundWallPaper = "Offset/Common_Obj/Wall_Paper";
	private readonly string PathHomeEquipBackButton = "Offset/Button_Back";
	private readonly string PathHomeEquipEquipButton = "Offset/Button_Equip";
	private readonly string PathHomeEquipEquipOutButton = "Offset/Button_Equip_Out";
	private readonly string PathHomeEquipInfoButton = "Offset/Button_Info";
	private readonly string PathHomeEquipStatusButton = "Offset/Button_Status";

	/// <summary>
	/// Prefab handles requested by Load. A handle's gameObject stays null until Instantiate is
	/// called, which Initialize uses to tell first-time construction from reuse of an existing
	/// instance.
	/// </summary>
	private nguiObject homeEquipUI;
	private nguiObject homeCharaEquipUI;
	private euiItemListFotter listFooterUI;
	private euiPartyEquipZoomBar zoomBarUI;
	private nguiObject homeEquipStatusInfoUI;
	private nguiObject homeEquipStatusInfoDetailUI;
	private nguiObject homeStatusInfoUI;
	private nguiObject homeEquipWeaponSkillInfoUI;
	private nguiObject homeSelectWeaponSkillInfoUI;
	private nguiObject startingFrinedNameUI;

	/// <summary>
	/// Order matters: index 0 is used by SetWeaponIconSprite and index 1 by SetProtectorIconSprite.
	/// </summary>
	private string[] MainUISpriteNames = new string[]
	{
		"look_icon",
		"icon_equip",
	};

	/// <summary>
	/// Equipment lists registered by InitializeListFooterTargets, with nulls removed, and fed into
	/// the footer's sort list on each refresh.
	/// </summary>
	private List<euiEquipIconList> footerManageEquipList = new List<euiEquipIconList>();
	/// <summary>
	/// Every view built by Initialize, in construction order; used for bulk unload, the isLoaded
	/// check and the isError check.
	/// </summary>
	private List<BaseUIView> equipViewList = null;
	private Transform backButtonTrans;
	private Transform equipButtonTrans;
	private Transform infoButtonTrans;
	private Transform statusButtonTrans;
	/// <summary>
	/// Set by Load and overwritten by Initialize's parameter; compared against UIViewTypePanel and
	/// UIViewTypeAvatar.
	/// </summary>
	private int uiViewType;

	/// <summary>
	/// Exists only after Initialize in avatar mode and is disposed by Unload.
	/// </summary>
	private ViewExtentionObject viewExtention;

	public Action onOpenStatusView;
	public Action onCloseStatusView;

	public bool ViewTypeIsPanel()
	{
		return uiViewType == UIViewTypePanel;
	}

	public bool ViewTypeIsAvatar()
	{
		return uiViewType == UIViewTypeAvatar;
	}

	/// <summary>
	/// Returns null in panel mode, before Initialize, and after Unload.
	/// </summary>
	public EarthUIWidget avaterViewRect
	{
		get
		{
			if (viewExtention != null)
			{
				return viewExtention.avaterViewRect;
			}
			return null;
		}
	}

	/// <summary>
	/// Pushes the same member into the list, class-name, detail, parameter and weapon-skill diff
	/// views. Views not yet built are skipped, so a call before Initialize has no effect.
	/// </summary>
	public void UpdateMemberEquipInfo(entityMember member)
	{
		if (equipListInfoView != null)
		{
			equipListInfoView.member = member;
		}

		if (classNameView != null)
		{
			classNameView.member = member;
		}

		if (equipListDetailInfoView != null)
		{
			equipListDetailInfoView.member = member;
		}

		if (memberStatusInfoView != null)
		{
			memberStatusInfoView.member = member;
		}

		if (weaponSkillDiffInfoView != null)
		{
			weaponSkillDiffInfoView.member = member;
		}
	}

	/// <summary>
	/// Forwarded to the list view only; a no-op before Initialize.
	/// </summary>
	public void SetChangeEquipSlot(eEQUIPMENT_SLOT slot)
	{
		if (equipListInfoView != null)
		{
			equipListInfoView.SetFocusSlot(slot);
		}
	}

	public void ResetFocusSlot()
	{
		if (equipListInfoView != null)
		{
			equipListInfoView.ResetFocusSlot();
		}
	}

	private EarthUIWidget wallPaper;

	/// <summary>
	/// Dress-up mode: tints the wallpaper to RGB (255, 152, 234) and flips the list and diff views
	/// into their dress-up setup. SetupEquipMode below undoes each step, so any new mode-dependent
	/// view needs handling in both methods.
	/// </summary>
	public void SetupDressupMode()
	{
		if (wallPaper != null)
		{
			wallPaper.color = new UnityEngine.Color32((byte)255, (byte)152, (byte)234, (byte)255);
		}

		if (equipListInfoView != null)
		{
			equipListInfoView.dressUp = true;
		}

		if (equipDiffView != null)
		{
			equipDiffView.SetupDressupView();
		}
	}

	/// <summary>
	/// Restores the white wallpaper and the equip setup of the list and diff views.
	/// </summary>
	public void SetupEquipMode()
	{
		if (wallPaper != null)
		{
			wallPaper.color = UnityEngine.Color.white;
		}

		if (equipListInfoView != null)
		{
			equipListInfoView.dressUp = false;
		}

		if (equipDiffView != null)
		{
			equipDiffView.SetupEquipView();
		}
	}

	/// <summary>
	/// Called at the end of Initialize with the main equip UI root, which is null if that prefab
	/// was never loaded. The dictionary carries extra objects under string keys.
	/// </summary>
	public delegate void InitializeExtendProcess(Transform mainUIRoot, Dictionary<string, object> extend);

	/// <summary>
	/// Builds the screen from the loaded prefabs. dispPositionY is the vertical offset of the root
	/// in unscaled units. Each prefab is instantiated only if it has no instance yet, so a second
	/// call reuses the instances and only rebuilds the view objects.
	/// </summary>
	public void Initialize
	(
		float dispPositionY,
		int uiViewType,
		InitializeExtendProcess OnInitializeExtendProcess = null
	)
	{
		this.uiViewType = uiViewType;

		// Screen metrics in scaled screen units. yRate is half the screen height.
		float scale = uiUtil.screenScale;
		float topY = uiUtil.screenTop;
		float bottomY = uiUtil.screenBottom;
		float yRate = uiUtil.screenHeight / 2f;

		Transform equip_ui_transform = null;

		if (homeEquipUI != null)
		{
			if (homeEquipUI.gameObject == null)
			{
				// First-time setup: instantiate under this layout, scale the whole tree uniformly,
				// and find and show the buttons.
				GameObject go = homeEquipUI.Instantiate(m_transform);
				equip_ui_transform = go.transform;
				equip_ui_transform.localScale = UnityEngine.Vector3.one * scale;
				equip_ui_transform.localPosition = new UnityEngine.Vector3(0f, dispPositionY * scale, 0f);
				backButtonTrans = equip_ui_transform.FindChild(PathHomeEquipBackButton);
				uiUtil.SetActive(backButtonTrans, true);
				equipButtonTrans = equip_ui_transform.FindChild(PathHomeEquipEquipButton);
				uiUtil.SetActive(equipButtonTrans, true);
				uiUtil.SetActive(equip_ui_transform, PathHomeEquipEquipOutButton, false);
				infoButtonTrans = equip_ui_transform.FindChild(PathHomeEquipInfoButton);
				// The info button starts visible only when dress-up is activated in Home.
				uiUtil.SetActive(infoButtonTrans, Home.IsDressupActivated);
				statusButtonTrans = equip_ui_transform.FindChild(PathHomeEquipStatusButton);
				uiUtil.SetActive(statusButtonTrans, true);
				// SetButtonMsg resolves the label through statusButtonTrans, so it must run after
				// statusButtonTrans is assigned above.
				SetButtonMsg(Button.Status, "SYS_EQUIP_DETAIL_STATUS");

				EarthUIWidget widget = null;
				float posy;
				Vector3 localWidgetPos;
				Vector3 localButtomPos;
				// Stretches the top background from its own position up to the screen top,
				// dividing out the widget's own y-scale and the global scale. Example: topY 640,
				// widget at screen y 400, localScale.y 1, scale 1 gives a height of 240.
				widget = uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipBackgroundTop);
				posy = widget.transform.localScale.y;
				localWidgetPos = widget.transform.localPosition;
				uiUtil.LocalPosToScreenPos(ref localWidgetPos, equip_ui_transform);
				widget.height = (int)((Mathf.Abs(topY - localWidgetPos.y) / posy) / scale);
				// The backgrounds and borders use a fixed width of 1152 in widget units.
				widget.width = 1152;

				widget = uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipBackgroundMain);
				posy = widget.transform.localScale.y;
				localWidgetPos = widget.transform.localPosition;
				uiUtil.LocalPosToScreenPos(ref localWidgetPos, equip_ui_transform);
				// Main background height: the distance from the widget's position down to the
				// bottom, minus the footer and button bands. Example: yRate 640, widget y 100,
				// scale 1 gives 640 + 100 - 76 - 68 = 596, which is then divided by posy and
				// scale.
				float height = yRate + localWidgetPos.y - EQUIP_FOOTER_UI_HEIGHT * scale - HOME_EQUIP_UI_BUTTON_HEIGHT * scale;
				height = height / posy / scale;
				widget.height = (int)height;
				widget.width = 1152;

				// Kept in wallPaper so that the dress-up and equip modes can recolour it later.
				wallPaper = widget = uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipBackgroundWallPaper);
				posy = widget.transform.localScale.y;
				localWidgetPos = widget.transform.localPosition;
				uiUtil.LocalPosToScreenPos(ref localWidgetPos, equip_ui_transform);
				widget.height = (int)((Mathf.Abs(topY - localWidgetPos.y) / posy) / scale);

				widget = uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipBorderTop);
				widget.width = 1152;

				widget = uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipArmorTabBackground);
				widget.width = 1152;

				widget = uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipArmorTabBorder);
				widget.width = 1152;

				Transform trans;
				// The equip button is centred half a button height above the footer band that sits
				// on the bottom edge. Example: bottomY -640, scale 1 gives y = -640 + 34 + 76 =
				// -530. Each button keeps its prefab x and only its y is replaced.
				localButtomPos = new Vector3(0f, bottomY + HOME_EQUIP_UI_BUTTON_HEIGHT * 0.5f * scale + EQUIP_FOOTER_UI_HEIGHT * scale, 0f);
				uiUtil.ScreenPosToLocalPos(ref localButtomPos, equip_ui_transform);
				trans = equipButtonTrans;
				localButtomPos.x = trans.localPosition.x;
				trans.localPosition = localButtomPos;

				// The status button is centred half a button height below the screen top.
				localButtomPos = new Vector3(0f, topY - HOME_EQUIP_UI_BUTTON_HEIGHT * 0.5f * scale, 0f);
				uiUtil.ScreenPosToLocalPos(ref localButtomPos, equip_ui_transform);
				trans = statusButtonTrans;
				localButtomPos.x = trans.localPosition.x;
				trans.localPosition = localButtomPos;

				// The back button sits in the bottom band under the footer: with bottomY -640 and
				// scale 1, y = -606.
				localButtomPos = new Vector3(0f, bottomY + HOME_EQUIP_UI_BUTTON_HEIGHT * 0.5f * scale, 0f);
				uiUtil.ScreenPosToLocalPos(ref localButtomPos, equip_ui_transform);
				trans = backButtonTrans;
				localButtomPos.x = trans.localPosition.x;
				trans.localPosition = localButtomPos;

				// Registered with nguiMng only on first instantiation, since the else branch skips
				// it.
				SingletonMonoBehaviour<nguiMng>.instance.AddBackButton(backButtonTrans.gameObject);
			}
			else
			{
				equip_ui_transform = homeEquipUI.transform;
			}

			// Built at most once, only in avatar mode, and only when the main root exists.
			if (viewExtention == null && equip_ui_transform != null && ViewTypeIsAvatar())
			{
				viewExtention = new ViewExtentionObject
				(
					equip_ui_transform,
					uiUtil.FindComponent<EarthUIWidget>(equip_ui_transform, PathHomeEquipBackgroundWallPaper),
					null
				);

				// 1タブと2タブを切り替える時にNGUIを3D政府より前に表示させるための枠組み。
				viewExtention.SetupBefore3DObjects(equip_ui_transform.FindChild(PathHomeEquipBackgroundTop), equip_ui_transform.FindChild(PathHomeEquipBackgroundWallPaper));
			}
		}

		// The character selector is placed with its y at the screen top, converted into the equip
		// UI's local space, keeping its prefab x.
		Transform equip_chara_ui_transform = null;

		if (homeCharaEquipUI != null)
		{
			if (homeCharaEquipUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					// The sub-UIs are parented under the main UI's "Offset" node with unit local
					// scale, so they inherit the global scale applied at the root.
					GameObject go = homeCharaEquipUI.Instantiate(equip_ui_transform.FindChild("Offset"));
					equip_chara_ui_transform = go.transform;
					equip_chara_ui_transform.localScale = UnityEngine.Vector3.one;
					Vector3 localPos;
					localPos = new Vector3(0f, topY);
					uiUtil.ScreenPosToLocalPos(ref localPos, equip_ui_transform);
					Vector3 charaPos = equip_chara_ui_transform.localPosition;
					localPos.x = charaPos.x;
					equip_chara_ui_transform.localPosition = localPos;
				}
			}
			else
			{
				equip_chara_ui_transform = homeCharaEquipUI.transform;
			}
		}

		Transform equip_star_status_info_ui_transform = null;

		if (homeEquipStatusInfoUI != null)
		{
			if (homeEquipStatusInfoUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					GameObject go = homeEquipStatusInfoUI.Instantiate(equip_ui_transform.FindChild("Offset"));
					equip_star_status_info_ui_transform = go.transform;
					equip_star_status_info_ui_transform.localScale = UnityEngine.Vector3.one;
					// Fixed offset of the inner content relative to its instance root.
					Transform statusInfoOffsetTrans = equip_star_status_info_ui_transform.FindChild("Offset");
					statusInfoOffsetTrans.localPosition = new Vector3(12f, 20f);
				}
			}
			else
			{
				equip_star_status_info_ui_transform = homeEquipStatusInfoUI.transform;
			}
		}

		Transform equip_star_status_info_detail_ui_transform = null;

		if (homeEquipStatusInfoDetailUI != null)
		{
			if (homeEquipStatusInfoDetailUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					GameObject go = homeEquipStatusInfoDetailUI.Instantiate(equip_ui_transform.FindChild("Offset"));
					equip_star_status_info_detail_ui_transform = go.transform;
					equip_star_status_info_detail_ui_transform.localScale = UnityEngine.Vector3.one;
					// Depth 1000 is applied to the detail, parameter and weapon-skill panels
					// before their inner offsets are set.
					uiUtil.SetDepth(equip_star_status_info_detail_ui_transform, 1000);
					Transform statusInfoDatilOffsetTrans = equip_star_status_info_detail_ui_transform.FindChild("Offset");
					statusInfoDatilOffsetTrans.localPosition = new Vector3(0f, 30f, 0f);
				}
			}
			else
			{
				equip_star_status_info_detail_ui_transform = homeEquipStatusInfoDetailUI.transform;
			}
		}

		Transform equip_status_info_ui_transform = null;

		if (homeStatusInfoUI != null)
		{
			if (homeStatusInfoUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					GameObject go = homeStatusInfoUI.Instantiate(equip_ui_transform.FindChild("Offset"));
					equip_status_info_ui_transform = go.transform;
					equip_status_info_ui_transform.localScale = UnityEngine.Vector3.one;
					uiUtil.SetDepth(equip_status_info_ui_transform, 1000);
					Transform statusInfoOffsetTrans = equip_status_info_ui_transform.FindChild("Offset");
					statusInfoOffsetTrans.localPosition = new Vector3(0f, 30f, 0f);
				}
			}
			else
			{
				equip_status_info_ui_transform = homeStatusInfoUI.transform;
			}
		}

		Transform equip_weapon_skill_info_ui_transform = null;

		if (homeEquipWeaponSkillInfoUI != null)
		{
			if (homeEquipWeaponSkillInfoUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					GameObject go = homeEquipWeaponSkillInfoUI.Instantiate(equip_ui_transform.FindChild("Offset"));
					equip_weapon_skill_info_ui_transform = go.transform;
					equip_weapon_skill_info_ui_transform.localScale = UnityEngine.Vector3.one;
					uiUtil.SetDepth(equip_weapon_skill_info_ui_transform, 1000);
					Transform skilllInfoOffsetTrans = equip_weapon_skill_info_ui_transform.FindChild("Offset");
					// Two instances of the same prefab sit side by side: this one at x -132 and
					// the select instance below at x +132.
					skilllInfoOffsetTrans.localPosition = new Vector3(-132f, 30f);
				}
			}
			else
			{
				equip_weapon_skill_info_ui_transform = homeEquipWeaponSkillInfoUI.transform;
			}
		}

		Transform select_weapon_skill_info_ui_transform = null;

		if (homeSelectWeaponSkillInfoUI != null)
		{
			if (homeSelectWeaponSkillInfoUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					GameObject go = homeSelectWeaponSkillInfoUI.Instantiate(equip_ui_transform.FindChild("Offset"));
					select_weapon_skill_info_ui_transform = go.transform;
					select_weapon_skill_info_ui_transform.localScale = UnityEngine.Vector3.one;
					Transform skilllInfoOffsetTrans = select_weapon_skill_info_ui_transform.FindChild("Offset");
					skilllInfoOffsetTrans.localPosition = new Vector3(132f, 30f, 0f);
				}
			}
			else
			{
				select_weapon_skill_info_ui_transform = homeSelectWeaponSkillInfoUI.transform;
			}
		}

		Transform starting_frined_name_ui_transform = null;

		if (startingFrinedNameUI != null)
		{
			if (startingFrinedNameUI.gameObject == null)
			{
				if (equip_ui_transform != null)
				{
					// Placed at a fixed local position rather than derived from the screen edges.
					starting_frined_name_ui_transform = startingFrinedNameUI.Instantiate(equip_ui_transform.FindChild("Offset")).transform;
					starting_frined_name_ui_transform.localScale = UnityEngine.Vector3.one;
					uiUtil.SetDepth(select_weapon_skill_info_ui_transform, 1000);
					starting_frined_name_ui_transform.localPosition = new Vector3(72f, -62f);
				}
			}
			else
			{
				starting_frined_name_ui_transform = startingFrinedNameUI.transform;
			}
		}

		// The views are rebuilt only when all eight transforms exist. Otherwise any views from an
		// earlier Initialize are left as they are.
		bool success =
			(equip_ui_transform != null)
			&& (equip_chara_ui_transform != null)
			&& (equip_star_status_info_ui_transform != null)
			&& (equip_star_status_info_detail_ui_transform != null)
			&& (equip_status_info_ui_transform != null)
			&& (equip_weapon_skill_info_ui_transform != null)
			&& (select_weapon_skill_info_ui_transform != null)
			&& (starting_frined_name_ui_transform != null)
			;

		if (success)
		{
			// On re-initialization the previous views are unloaded before the new ones replace
			// them.
			if (equipViewList != null)
			{
				equipViewList.UnloadAllView();
				equipViewList.Clear();
				equipViewList = null;
			}

			equipCharaView = new EquipChara(this, equip_chara_ui_transform, partyNum);
			equipDiffView = new EquipDiffInfo(this, equip_ui_transform);
			protectorTabView = new EquipTabView(this, equip_ui_transform);
			equipListInfoView = new EquipListInfo(this, equip_star_status_info_ui_transform);
			equipListDetailInfoView = new EquipListDetailInfo(this, equip_star_status_info_detail_ui_transform);
			memberStatusInfoView = new ParameterInfo(this, equip_status_info_ui_transform);
			weaponEquipSkillInfoView = new EquipWeaponSkillInfo(this, equip_weapon_skill_info_ui_transform);
			weaponSelectSkillInfoView = new EquipWeaponSkillInfo(this, select_weapon_skill_info_ui_transform);
			// The diff view is built from the two skill views, so it has to come after both of
			// them.
			weaponSkillDiffInfoView = new EquipWeaponDiffSkillInfo(this, weaponEquipSkillInfoView, weaponSelectSkillInfoView);
			classNameView = new ClassNameInfo(this, starting_frined_name_ui_transform);

			equipViewList = new List<BaseUIView>();
			equipViewList.Add(equipCharaView);
			equipViewList.Add(equipDiffView);
			equipViewList.Add(protectorTabView);
			equipViewList.Add(equipListInfoView);
			equipViewList.Add(equipListDetailInfoView);
			equipViewList.Add(memberStatusInfoView);
			equipViewList.Add(weaponEquipSkillInfoView);
			equipViewList.Add(weaponSelectSkillInfoView);
			equipViewList.Add(weaponSkillDiffInfoView);
			equipViewList.Add(classNameView);
		}

		// The footer is positioned asynchronously because it may not be enabled yet.
		if (listFooterUI != null)
		{
			StartInitializeFooterLayout();
		}

		if (OnInitializeExtendProcess != null)
		{
			// zoomBarUI is null in panel mode, so receivers must accept a null value under this
			// key.
			Dictionary<string, object> extend = new Dictionary<string, object>()
			{
				{ "zoomBarUI", zoomBarUI },
			};
			OnInitializeExtendProcess(equip_ui_transform, extend);
		}

		// Resets the status cycle to Hide and applies it to the panels.
		HideStatusInfoView();
		RegisterStatusButtonTouchEvent(OnTouchStatusButton);

		// Forcing m_visible true makes the change guard in SetVisible pass, so the base hide and
		// the footer cancellation always run and the screen starts hidden.
		m_visible = true;
		SetVisible(false);
		isInit = true;
	}

	public void Load()
	{
		// Defaults to panel mode.
		Load(UIViewTypePanel);
	}

	/// <summary>
	/// Requests every prefab that is not already held, so repeated calls do not reload anything.
	/// The sprites are requested each time.
	/// </summary>
	public void Load(int uiViewType)
	{
		this.uiViewType = uiViewType;

		if (homeEquipUI == null)
		{
			homeEquipUI = LoadObject("Home_Equip_UI");
		}

		if (homeCharaEquipUI == null)
		{
			homeCharaEquipUI = LoadObject("Home_Equip_Chara_Sel");
		}

		if (listFooterUI == null)
		{
			// The footer is a child layout that loads itself and starts hidden; AutoHaveMsg is set
			// before Load.
			listFooterUI = AddLayout<euiItemListFotter>(m_transform);
			listFooterUI.AutoHaveMsg = true;
			listFooterUI.Load();
			listFooterUI.DispOff();
		}

		// The zoom bar is created only in avatar mode.
		if (zoomBarUI == null && ViewTypeIsAvatar())
		{
			zoomBarUI = AddLayout<euiPartyEquipZoomBar>(m_transform);
			zoomBarUI.Load();
		}

		if (homeEquipStatusInfoUI == null)
		{
			homeEquipStatusInfoUI = LoadObject("Home_Status_Info_a");
		}

		if (homeEquipStatusInfoDetailUI == null)
		{
			homeEquipStatusInfoDetailUI = LoadObject("Home_Status_Info_b");
		}

		if (homeStatusInfoUI == null)
		{
			homeStatusInfoUI = LoadObject("Home_Status_Info_c");
		}

		if (homeEquipWeaponSkillInfoUI == null)
		{
			homeEquipWeaponSkillInfoUI = LoadObject("Home_Status_Info_d");
		}

		if (homeSelectWeaponSkillInfoUI == null)
		{
			// Same prefab as the field above but a separate handle, giving the two weapon-skill
			// panels independent instances.
			homeSelectWeaponSkillInfoUI = LoadObject("Home_Status_Info_d");
		}

		if (startingFrinedNameUI == null)
		{
			startingFrinedNameUI = LoadObject("Starting_Friend_Name");
		}

		LoadMainUISprites();
	}

	/// <summary>
	/// The view extension is disposed first, so that objects it moved under its panel go back to
	/// the UI root before the prefabs are released. Each field is nulled so that a later Load
	/// requests it again.
	/// </summary>
	public override void Unload()
	{
		if (viewExtention != null)
		{
			viewExtention.Dispose();
			viewExtention = null;
		}

		if (equipViewList != null)
		{
			equipViewList.UnloadAllView();
			equipViewList = null;
		}

		if (homeEquipUI != null)
		{
			UnloadObject(ref homeEquipUI);
		}

		if (listFooterUI != null)
		{
			listFooterUI.Unload();
			listFooterUI = null;
		}

		if (zoomBarUI != null)
		{
			zoomBarUI.Unload();
			zoomBarUI = null;
		}

		if (homeEquipStatusInfoUI != null)
		{
			UnloadObject(ref homeEquipStatusInfoUI);
		}

		if (homeEquipStatusInfoDetailUI != null)
		{
			UnloadObject(ref homeEquipStatusInfoDetailUI);
		}

		if (homeStatusInfoUI != null)
		{
			UnloadObject(ref homeStatusInfoUI);
		}

		if (homeEquipWeaponSkillInfoUI != null)
		{
			UnloadObject(ref homeEquipWeaponSkillInfoUI);
		}

		if (homeSelectWeaponSkillInfoUI != null)
		{
			UnloadObject(ref homeSelectWeaponSkillInfoUI);
		}

		if (startingFrinedNameUI != null)
		{
			UnloadObject(ref startingFrinedNameUI);
		}

		if (homeCharaEquipUI != null)
		{
			// This handle is released through its own Unload rather than UnloadObject.
			homeCharaEquipUI.Unload();
			homeCharaEquipUI = null;
		}

		UnloadMainUISprites();
		base.Unload();
		isInit = false;
	}

	/// <summary>
	/// Acts only on an actual change. Hiding also cancels a pending footer refresh so that it
	/// cannot call Disp on a hidden screen.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			if (!visible)
			{
				CancelUpdateListFooter();
			}

			base.SetVisible(visible);
		}
	}

	/// <summary>
	/// Forwards the priority to every prefab handle and child layout that exists.
	/// </summary>
	public override void ChangeLoadPriority(int pri)
	{
		if (homeEquipUI != null)
		{
			homeEquipUI.ChangeLoadPriority(pri);
		}

		if (listFooterUI != null)
		{
			listFooterUI.ChangeLoadPriority(pri);
		}

		if (zoomBarUI != null)
		{
			zoomBarUI.ChangeLoadPriority(pri);
		}

		if (homeCharaEquipUI != null)
		{
			homeCharaEquipUI.ChangeLoadPriority(pri);
		}

		if (homeEquipStatusInfoUI != null)
		{
			homeEquipStatusInfoUI.ChangeLoadPriority(pri);
		}

		if (homeEquipStatusInfoDetailUI != null)
		{
			homeEquipStatusInfoDetailUI.ChangeLoadPriority(pri);
		}

		if (homeStatusInfoUI != null)
		{
			homeStatusInfoUI.ChangeLoadPriority(pri);
		}

		if (homeEquipWeaponSkillInfoUI != null)
		{
			homeEquipWeaponSkillInfoUI.ChangeLoadPriority(pri);
		}

		if (homeSelectWeaponSkillInfoUI != null)
		{
			homeSelectWeaponSkillInfoUI.ChangeLoadPriority(pri);
		}

		if (startingFrinedNameUI != null)
		{
			startingFrinedNameUI.ChangeLoadPriority(pri);
		}
	}

	/// <summary>
	/// Null members count as loaded. The footer counts once isEnable is true, and the built views
	/// and main sprites must also be ready.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			if (homeEquipUI != null && !homeEquipUI.isLoaded)
			{
				return false;
			}

			if (listFooterUI != null && !listFooterUI.isEnable)
			{
				return false;
			}

			if (zoomBarUI != null && !zoomBarUI.isLoaded)
			{
				return false;
			}

			if (homeCharaEquipUI != null && !homeCharaEquipUI.isLoaded)
			{
				return false;
			}

			if (homeEquipStatusInfoUI != null && !homeEquipStatusInfoUI.isLoaded)
			{
				return false;
			}

			if (homeEquipStatusInfoDetailUI != null && !homeEquipStatusInfoDetailUI.isLoaded)
			{
				return false;
			}

			if (homeEquipWeaponSkillInfoUI != null && !homeEquipWeaponSkillInfoUI.isLoaded)
			{
				return false;
			}

			if (homeStatusInfoUI != null && !homeStatusInfoUI.isLoaded)
			{
				return false;
			}

			if (homeSelectWeaponSkillInfoUI != null && !homeSelectWeaponSkillInfoUI.isLoaded)
			{
				return false;
			}

			if (startingFrinedNameUI != null && !startingFrinedNameUI.isLoaded)
			{
				return false;
			}

			if (equipViewList != null && !equipViewList.isViewLoaded())
			{
				return false;
			}

			if (!IsLoadedMainUISprites())
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// True if any existing prefab, child layout or view reports an error. The sprites are not
	/// checked here.
	/// </summary>
	public override bool isError
	{
		get
		{
			if (homeEquipUI != null && homeEquipUI.isError)
			{
				return true;
			}

			if (listFooterUI != null && listFooterUI.isError)
			{
				return true;
			}

			if (zoomBarUI != null && zoomBarUI.isError)
			{
				return true;
			}

			if (homeCharaEquipUI != null && homeCharaEquipUI.isError)
			{
				return true;
			}

			if (homeEquipStatusInfoUI != null && homeEquipStatusInfoUI.isError)
			{
				return true;
			}

			if (homeEquipStatusInfoDetailUI != null && homeEquipStatusInfoDetailUI.isError)
			{
				return true;
			}

			if (homeEquipWeaponSkillInfoUI != null && homeEquipWeaponSkillInfoUI.isError)
			{
				return true;
			}

			if (homeSelectWeaponSkillInfoUI != null && homeSelectWeaponSkillInfoUI.isError)
			{
				return true;
			}

			if (startingFrinedNameUI != null && startingFrinedNameUI.isError)
			{
				return true;
			}

			if (equipViewList != null && equipViewList.isViewError())
			{
				return true;
			}

			return false;
		}
	}

	public override bool IsActive()
	{
		return m_visible;
	}

	private void LoadMainUISprites()
	{
		foreach (string name in MainUISpriteNames)
		{
			LoadSprite(name);
		}
	}

	private bool IsLoadedMainUISprites()
	{
		foreach (string name in MainUISpriteNames)
		{
			if (!IsLoadedSprite(name))
			{
				return false;
			}
		}

		return true;
	}

	private void UnloadMainUISprites()
	{
		UnloadSprites(ref MainUISpriteNames);
	}

	/// <summary>
	/// The sprite is chosen by index into MainUISpriteNames.
	/// </summary>
	private void SetWeaponIconSprite(Transform uiTrans)
	{
		SetSprite(uiTrans, MainUISpriteNames[0]);
	}

	private void SetProtectorIconSprite(Transform uiTrans)
	{
		SetSprite(uiTrans, MainUISpriteNames[1]);
	}

	public enum InfoButtonViewType
	{
		CHANGE_EQUIP,
		CHANGE_DRESSUP,
	}

	/// <summary>
	/// Restyles the info button: the equip variant is yellow with the index-1 icon, and the
	/// dress-up variant is red with the index-0 icon.
	/// </summary>
	public void SetupInfoButtonView(InfoButtonViewType viewType)
	{
		Transform buttonTrans = getButtonTrans(Button.Info);
		Transform labelTrans = getButtonLabelTrans(Button.Info);

		switch (viewType)
		{
		case InfoButtonViewType.CHANGE_EQUIP:
			uiUtil.SetLabelMsg(labelTrans, "SYS_EQUIP_CHANGE_EQUIP");
			euiButton.SetSprite(buttonTrans, euiButton.eType.Yellow, true);
			SetProtectorIconSprite(buttonTrans.FindChild("Icon"));
			break;
		case InfoButtonViewType.CHANGE_DRESSUP:
			uiUtil.SetLabelMsg(labelTrans, "SYS_EQUIP_CHANGE_DRESSUP");
			euiButton.SetSprite(buttonTrans, euiButton.eType.Red, true);
			SetWeaponIconSprite(buttonTrans.FindChild("Icon"));
			break;
		}
	}

	/// <summary>
	/// Cycle order for the status button, Hide, ViewStatus, ViewEquip, ViewWeaponSkill, then back
	/// to Hide. Max is only the wrap bound.
	/// </summary>
	public enum StatusButtonState
	{
		Hide,
		ViewStatus,
		ViewEquip,
		ViewWeaponSkill,
		Max,
	}

	private StatusButtonState statusButtonState;

	/// <summary>
	/// Advances the cycle by one. Example: ViewWeaponSkill (3) + 1 = 4 reaches Max (4) and wraps to
	/// Hide (0). The label and panels update before the callbacks fire.
	/// </summary>
	private void OnTouchStatusButton(GameObject sender)
	{
		int state = (int)statusButtonState;
		state++;
		if (state >= (int)StatusButtonState.Max)
		{
			state = (int)StatusButtonState.Hide;
		}

		statusButtonState = (StatusButtonState)state;
		UpdateStatusButtonState();
		UpdateVisibleStatusInfoView();
		
		// The callbacks fire only when entering ViewStatus or returning to Hide. The zoom bar
		// ignores touches from the first panel until the cycle closes.
		if ( statusButtonState == StatusButtonState.ViewStatus )
		{
			if ( onOpenStatusView != null )
			{
				onOpenStatusView();
			}
			
			if ( zoomBarUI != null ) zoomBarUI.TouchEnable(false);
		}
		else if ( statusButtonState == StatusButtonState.Hide )
		{
			if ( onCloseStatusView != null )
			{
				onCloseStatusView();
			}
			
			if ( zoomBarUI != null ) zoomBarUI.TouchEnable(true);
		}
	}

	private void HideStatusInfoView()
	{
		statusButtonState = StatusButtonState.Hide;
		UpdateVisibleStatusInfoView();
	}

	/// <summary>
	/// Sets the label and colour for the current state. The message id for each state matches the
	/// state that follows it in the cycle.
	/// </summary>
	private void UpdateStatusButtonState()
	{
		Transform buttonTrans = getButtonTrans(Button.Status);
		Transform labelTrans = getButtonLabelTrans(Button.Status);

		switch (statusButtonState)
		{
		case StatusButtonState.Hide:
			uiUtil.SetLabelMsg(labelTrans, "SYS_EQUIP_DETAIL_STATUS");
			euiButton.SetSprite(buttonTrans, euiButton.eType.Yellow, true);
			break;
		case StatusButtonState.ViewStatus:
			uiUtil.SetLabelMsg(labelTrans, "SYS_EQUIP_DETAIL_EQUIP");
			euiButton.SetSprite(buttonTrans, euiButton.eType.Blue, true);
			break;
		case StatusButtonState.ViewEquip:
			uiUtil.SetLabelMsg(labelTrans, "SYS_EQUIP_DETAIL_WEAPON_SKILL");
			euiButton.SetSprite(buttonTrans, euiButton.eType.Red, true);
			break;
		case StatusButtonState.ViewWeaponSkill:
			uiUtil.SetLabelMsg(labelTrans, "SYS_EQUIP_DETAIL_CLOSE");
			euiButton.SetSprite(buttonTrans, euiButton.eType.Cream, true);
			break;
		}
	}

	/// <summary>
	/// At most one of the three panels is active, and none while the layout is hidden, because each
	/// flag also requires m_visible.
	/// </summary>
	private void UpdateVisibleStatusInfoView()
	{
		bool viewMemberStatus = m_visible && statusButtonState == StatusButtonState.ViewStatus;

		if (memberStatusInfoView != null)
		{
			memberStatusInfoView.active = viewMemberStatus;
		}

		bool viewEquip = m_visible && statusButtonState == StatusButtonState.ViewEquip;

		if (equipListDetailInfoView != null)
		{
			equipListDetailInfoView.active = viewEquip;
		}

		bool viewWeaponSkill = m_visible && statusButtonState == StatusButtonState.ViewWeaponSkill;

		if (weaponSkillDiffInfoView != null)
		{
			weaponSkillDiffInfoView.active = viewWeaponSkill;
		}
	}

	public enum ListFotterType
	{
		Weapon,
		Protector,
	}

	/// <summary>
	/// The type argument is ignored.
	/// </summary>
	[Obsolete("use InitializeListFooterTargets (params euiEquipIconList[] lists)")]
	public void InitializeListFooterTargets(ListFotterType type, params euiEquipIconList[] lists)
	{
		InitializeListFooterTargets(lists);
	}

	/// <summary>
	/// Replaces the registered lists and drops null entries. If none remain, no refresh starts and
	/// the footer keeps its current contents.
	/// </summary>
	public void InitializeListFooterTargets(params euiEquipIconList[] lists)
	{
		footerManageEquipList.Clear();
		footerManageEquipList.AddRange(lists);
		footerManageEquipList.RemoveAll(list => list == null);

		if (footerManageEquipList.Count > 0)
		{
			StartUpdateListFooter();
		}
	}

	/// <summary>
	/// Refreshes only when lists were registered.
	/// </summary>
	public void UpdateListFooter()
	{
		if (footerManageEquipList.Count > 0)
		{
			StartUpdateListFooter();
		}
	}

	public bool SortModeIsDispSkill()
	{
		return sortModeIsDispSkill;
	}

	private bool sortModeIsDispSkill = false;
	private IEnumerator doUpdateListFooterEnumerator_ = null;

	/// <summary>
	/// Only one refresh runs at a time. The field is cleared when the coroutine finishes or is
	/// cancelled, and further requests while it runs are dropped.
	/// </summary>
	private void StartUpdateListFooter()
	{
		if (doUpdateListFooterEnumerator_ == null)
		{
			doUpdateListFooterEnumerator_ = DoUpdateListFooter();
			CoroutineMng.Start(doUpdateListFooterEnumerator_);
		}

	}

	private void CancelUpdateListFooter()
	{
		if (doUpdateListFooterEnumerator_ != null)
		{
			CoroutineMng.Stop(doUpdateListFooterEnumerator_);
			doUpdateListFooterEnumerator_ = null;
		}
	}

	/// <summary>
	/// Waits a frame at a time until the footer exists, is enabled, and user data is valid, then
	/// rebuilds the footer and shows it.
	/// </summary>
	private IEnumerator DoUpdateListFooter()
	{
		while (listFooterUI == null)
		{
			yield return 0;
		}

		while (!listFooterUI.isEnable)
		{
			yield return 0;
		}

		while (!SingletonMonoBehaviour<dbUser>.instance.IsValid())
		{
			yield return 0;
		}

		UpdateListFooterImpl(true);
		listFooterUI.Disp();
		doUpdateListFooterEnumerator_ = null;
	}

	private void StartInitializeFooterLayout()
	{
		CoroutineMng.Start(DoInitializeFooterLayout());
	}

	/// <summary>
	/// Places the footer one full button height plus the footer height above the bottom edge.
	/// Example: bottom -640, scale 1 gives -640 + 68 + 76 = -496. It stays hidden until a refresh
	/// calls Disp.
	/// </summary>
	private IEnumerator DoInitializeFooterLayout()
	{
		while (listFooterUI == null)
		{
			yield return 0;
		}

		while (!listFooterUI.isEnable)
		{
			yield return 0;
		}

		float pos = uiUtil.screenBottom;
		Transform trans;
		trans = listFooterUI.trans;
		trans.localScale = Vector3.one * euiLayoutBase.screenScale;
		Vector3 localButtomPos;
		localButtomPos = new Vector3(0f, pos + HOME_EQUIP_UI_BUTTON_HEIGHT * euiLayoutBase.screenScale + EQUIP_FOOTER_UI_HEIGHT * euiLayoutBase.screenScale, 0f);
		uiUtil.ScreenPosToLocalPos(ref localButtomPos, m_transform);
		trans.localPosition = localButtomPos;
		listFooterUI.DispOff();
	}

	/// <summary>
	/// renew rebuilds the sort list from the registered lists. The footer then shows equipment held
	/// against the equipment capacity.
	/// </summary>
	private void UpdateListFooterImpl(bool renew)
	{
		if (renew)
		{
			listFooterUI.ResetSortList();
			foreach (var list in footerManageEquipList)
			{
				listFooterUI.AddSortList(list);
			}
		}

		int N = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.EQUIPMENT);
		int M = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.EQUIPMENT);
		const string format = "SYS_SORT_HAVE_DESC";
		listFooterUI.SetDispObject(false, false, false, true);
		listFooterUI.SetMsgNum(format, N, M);
	}

	/// <summary>
	/// Hides the footer for support mode, but only once it is enabled.
	/// </summary>
	public void SetSupportModeListFooter()
	{
		if (listFooterUI == null)
		{
			return;
		}

		if (!listFooterUI.isEnable)
		{
			return;//無効な場合は無効処理がすぐ呼ばれて怒られるのでここでチェック。うまい感じに処理できればいいのだが。
		}

		listFooterUI.DispOff();
	}

	#region Button
	/// <summary>
	/// Equip, EquipOut, DressUp and DressDown all resolve to the same physical button; the value
	/// only chooses label, colour and touch action.
	/// </summary>
	public enum Button
	{
		Equip,
		EquipOut,
		DressUp,
		DressDown,
		Back,
		Info,
		Status,
	}

	/// <summary>
	/// Buttons listed here stay hidden or disabled whatever visibility callers request.
	/// </summary>
	private List<Button> ignoreButtonList = new List<Button>();

	/// <summary>
	/// Replaces the ignore list and reapplies it using the current visibility.
	/// </summary>
	public void SetupIgnoreButtons(params Button[] ignores)
	{
		ignoreButtonList.Clear();
		ignoreButtonList.AddRange(ignores);

		UpdateAllButtonVisible(m_visible);
	}

	/// <summary>
	/// Applies visibility to every physical button through the ignore list. The shared equip button
	/// goes through updateButtonState for the current mode, which changes its sprite, label and
	/// collider but not its active state.
	/// </summary>
	public void UpdateAllButtonVisible(bool visible)
	{
		bool valid;
		valid = visible && !ignoreButtonList.Contains(Button.Equip);
		updateButtonState(currentEquipButtonMode, valid);
		valid = visible && !ignoreButtonList.Contains(currentEquipButtonMode);
		updateButtonState(currentEquipButtonMode, valid);
		valid = visible && !ignoreButtonList.Contains(Button.Back);
		uiUtil.SetActive(backButtonTrans, valid);
		valid = visible && !ignoreButtonList.Contains(Button.Info);
		uiUtil.SetActive(infoButtonTrans, valid);
		valid = visible && !ignoreButtonList.Contains(Button.Status);
		uiUtil.SetActive(statusButtonTrans, valid);
	}

	public void SetButtonMsg(Button button, string msgId)
	{
		Transform labelTrans = getButtonLabelTrans(button);
		uiUtil.SetLabelMsg(labelTrans, msgId);
	}

	/// <summary>
	/// Returns early before Initialize, because the transform is not found yet. The equip family is
	/// enabled or disabled, while the other buttons are shown or hidden.
	/// </summary>
	public void UpdateButtonVisible(Button button, bool visible)
	{
		Transform trans = getButtonTrans(button);

		if (trans == null)
		{
			return;
		}

		bool valid = visible && !ignoreButtonList.Contains(button);

		if (button == euiPartyEquipMainUI.Button.Equip
			|| button == euiPartyEquipMainUI.Button.EquipOut
			|| button == euiPartyEquipMainUI.Button.DressUp
			|| button == euiPartyEquipMainUI.Button.DressDown)
		{
			updateButtonState(button, valid);
		}
		else
		{
			uiUtil.SetActive(trans, valid);
		}
	}

	public void UpdateEquipButtonVisible(bool visible)
	{
		UpdateButtonVisible(currentEquipButtonMode, visible);
	}

	#endregion

	#region ButtonTouchEvent

	/// <summary>
	/// No-op before Initialize, because backButtonTrans is still null.
	/// </summary>
	public void RegisterBackButtonTouchEvent(EarthUIButton.TouchAction action)
	{
		if (backButtonTrans != null)
		{
			euiButton.AddTouchEvent(backButtonTrans, action);
		}
	}

	/// <summary>
	/// Stores the action under both Equip and DressUp. It reaches the button only when
	/// SetupEquipButton or SetupDressUpButton runs for that mode, so registering afterwards needs
	/// another setup call.
	/// </summary>
	public void RegisterEquipButtonTouchEvent(EarthUIButton.TouchAction action)
	{
		if (buttonActionTable == null)
		{
			buttonActionTable = new Dictionary<Button, EarthUIButton.TouchAction>();
		}

		buttonActionTable[Button.Equip] = action;
		buttonActionTable[Button.DressUp] = action;
	}

	/// <summary>
	/// Same pattern for the removal modes, EquipOut and DressDown.
	/// </summary>
	public void RegisterEquipOutButtonTouchEvent(EarthUIButton.TouchAction action)
	{
		if (buttonActionTable == null)
		{
			buttonActionTable = new Dictionary<Button, EarthUIButton.TouchAction>();
		}

		buttonActionTable[Button.EquipOut] = action;
		buttonActionTable[Button.DressDown] = action;
	}

	public void RegisterInfoButtonTouchEvent(EarthUIButton.TouchAction action)
	{
		if (infoButtonTrans != null)
		{
			euiButton.AddTouchEvent(infoButtonTrans, action);
		}
	}

	private void RegisterStatusButtonTouchEvent(EarthUIButton.TouchAction action)
	{
		if (statusButtonTrans != null)
		{
			euiButton.AddTouchEvent(statusButtonTrans, action);
		}
	}

	#endregion

	#region EquipButton

	private Button currentEquipButtonMode = Button.Equip;
	private Dictionary<Button, EarthUIButton.TouchAction> buttonActionTable = null;

	/// <summary>
	/// Switches the shared button's mode. Example: SetupEquipButton(Button.EquipOut, true) sets the
	/// label to SYS_EQUIP_REMOVE, applies the Cream style, and attaches the action registered
	/// through RegisterEquipOutButtonTouchEvent.
	/// </summary>
	public void SetupEquipButton(Button button, bool isValid)
	{
		currentEquipButtonMode = button;
		SetButtonMsg(button, button == Button.Equip ? "SYS_EQUIP_EQUIP" : "SYS_EQUIP_REMOVE");
		updateButtonState(button, isValid);
		if (buttonActionTable == null)
		{
			return;
		}

		EarthUIButton.TouchAction action;

		if (buttonActionTable.TryGetValue(button, out action))
		{
			Transform trans = getButtonTrans(button);

			if (trans == null)
			{
				return;
			}

			euiButton.AddTouchEvent(trans, action);
		}
	}

	/// <summary>
	/// Dress-up counterpart: DressUp gets SYS_DRESSUP_EQUIP and any other value gets
	/// SYS_DRESSUP_REMOVE.
	/// </summary>
	public void SetupDressUpButton(Button button, bool isValid)
	{
		currentEquipButtonMode = button;
		SetButtonMsg(button, button == Button.DressUp ? "SYS_DRESSUP_EQUIP" : "SYS_DRESSUP_REMOVE");
		updateButtonState(button, isValid);
		if (buttonActionTable == null)
		{
			return;
		}

		EarthUIButton.TouchAction action;

		if (buttonActionTable.TryGetValue(button, out action))
		{
			Transform trans = getButtonTrans(button);

			if (trans == null)
			{
				return;
			}

			euiButton.AddTouchEvent(trans, action);
		}
	}

	#endregion

	#region UtilityFunc

	/// <summary>
	/// All four equip modes map to equipButtonTrans. The result is null before Initialize or for
	/// values outside the enum.
	/// </summary>
	private Transform getButtonTrans(Button button)
	{
		switch (button)
		{
		case Button.Equip:
			return equipButtonTrans;
		case Button.EquipOut:
			return equipButtonTrans;
		case Button.DressUp:
			return equipButtonTrans;
		case Button.DressDown:
			return equipButtonTrans;
		case Button.Back:
			return backButtonTrans;
		case Button.Info:
			return infoButtonTrans;
		case Button.Status:
			return statusButtonTrans;
		default:
			return null;
		}
	}

	/// <summary>
	/// The label child name depends on the button: Equip_Label, Back_Label or Label.
	/// </summary>
	private Transform getButtonLabelTrans(Button button)
	{
		Transform trans = getButtonTrans(button);

		if (trans == null)
		{
			return null;
		}

		string labelPath = "Label";

		switch (button)
		{
		case Button.Equip:
			labelPath = "Equip_Label";
			break;
		case Button.EquipOut:
			labelPath = "Equip_Label";
			break;
		case Button.DressUp:
			labelPath = "Equip_Label";
			break;
		case Button.DressDown:
			labelPath = "Equip_Label";
			break;
		case Button.Back:
			labelPath = "Back_Label";
			break;
		case Button.Info:
			labelPath = "Label";
			break;
		case Button.Status:
			labelPath = "Label";
			break;
		}

		return trans.FindChild(labelPath);
	}

	/// <summary>
	/// Styles the sprite and label for the button's type and toggles its collider, so a disabled
	/// button stays visible but ignores touches.
	/// </summary>
	private void updateButtonState(Button button, bool isValid)
	{
		Transform buttonTrans = getButtonTrans(button);

		if (buttonTrans == null)
		{
			return;
		}

		euiButton.SetSprite(buttonTrans, buttonToUtilButtonType(button), isValid);
		euiButton.SetLabel(getButtonLabelTrans(button), buttonToUtilButtonType(button), isValid);
		uiUtil.SetColliderEnabled(buttonTrans, isValid);
	}

	/// <summary>
	/// Equip and DressUp use LightGreen, EquipOut and DressDown use Cream, and any other value
	/// falls back to LightGreen.
	/// </summary>
	private euiButton.eType buttonToUtilButtonType(Button button)
	{
		switch (button)
		{
		case Button.Equip:
			return euiButton.eType.LightGreen;
		case Button.EquipOut:
			return euiButton.eType.Cream;
		case Button.DressUp:
			return euiButton.eType.LightGreen;
		case Button.DressDown:
			return euiButton.eType.Cream;
		default:
			return euiButton.eType.LightGreen;
		}
	}

	/// <summary>
	/// Unlike UpdateButtonVisible, this ignores the ignore list.
	/// </summary>
	public void SetButtonActive(Button button, bool visible)
	{
		Transform trans = getButtonTrans(button);

		if (trans == null)
		{
			return;
		}

		uiUtil.SetActive(trans, visible);
	}

	/// <summary>
	/// Does nothing before Initialize builds the tab view.
	/// </summary>
	public void OnTouchTabButton(GameObject sender)
	{
		if (protectorTabView == null)
		{
			return;
		}

		protectorTabView.RequestSwitchOnTouchTab(sender);
	}

	#endregion

	#region SupportMode

	/// <summary>
	/// Support mode hides the common background group and moves the performance info block to y
	/// -105.
	/// </summary>
	public void SetSupportModeHomeEquip()
	{
		if (homeEquipUI == null)
		{
			return;
		}

		uiUtil.SetActive(homeEquipUI.transform, PathHomeEquipCommonObj, false);
		homeEquipUI.transform.FindChild(PathHomeEquipPerformanceInfo).localPosition = new Vector3(0f, -105f, 0f);
	}

	public void SetSupportModeHomeCharaEquip()
	{
		if (homeCharaEquipUI == null)
		{
			return;
		}

		uiUtil.SetActive(homeCharaEquipUI, false);
	}

	public void SetSupportModeViewExtention()
	{
		if (viewExtention == null)
		{
			return;
		}

		viewExtention.DispOffBackgroundTop();
	}

	/// <summary>
	/// Support mode hides the experience display in the parameter view.
	/// </summary>
	public void SetSupportModeParameterView()
	{
		if (memberStatusInfoView != null)
		{
			memberStatusInfoView.ShowExp = false;
		}
	}

	#endregion

	/// <summary>
	/// Avatar-mode helper. It creates a root for info shown beside the 3D model, a widget-sized
	/// touch area for the model, and a high-depth panel that holds NGUI objects which must draw in
	/// front of the 3D content.
	/// </summary>
	private sealed class ViewExtentionObject : IDisposable
	{

		public Transform equipInfoRootTrans;
		public EarthUIWidget avaterViewRect;
		public UIPanel before3DPanel;

		private Transform uiRoot;

		public ViewExtentionObject(
			Transform uiRoot,
			EarthUIWidget avaterViewBaseWidget,
			nguiObject equipNowUI)
		{
			this.uiRoot = uiRoot;

			// 3Dモデル右上に表示する情報のためのルート位置
			GameObject equipInfoGo = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("OffsetEquipInfoUI", -1);
			// The info root sits at a fixed offset (-208, -80) under uiRoot.
			equipInfoRootTrans = equipInfoGo.transform;
			uiUtil.SetParent(equipInfoRootTrans, uiRoot);
			equipInfoRootTrans.localPosition = new UnityEngine.Vector3(-208f, -80f);

			// Initialize passes null for equipNowUI, so this branch does not run from that call.
			if (equipNowUI != null && equipNowUI.gameObject == null)
			{
				Transform now = equipNowUI.Instantiate(equipInfoRootTrans).transform;
				now.localPosition = new Vector3(0f, 134f, 0f);
				uiUtil.SetActive(equipNowUI, true);
			}

			// 3Dキャラクターを表示するために背景Wigetより大きさを決める表示領域を作成。
			GameObject avaterViewGo = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("AvaterViewRect", -1);
			Transform avaterViewTrans = avaterViewGo.transform;
			uiUtil.SetParent(avaterViewTrans, uiRoot);
			// とりあえずWidget1つの表示エリアを生成。
			avaterViewRect = uiUtil.AddComponent<EarthUIWidget>(avaterViewTrans, true);
			avaterViewRect.pivot = UIWidget.Pivot.Bottom;
			// The touch area copies the world position, scale and size of the base widget.
			avaterViewTrans.position = avaterViewBaseWidget.transform.position;
			avaterViewTrans.localScale = avaterViewBaseWidget.transform.localScale;
			avaterViewRect.SetDimensions(avaterViewBaseWidget.width, avaterViewBaseWidget.height);
			BoxCollider avaterBc = uiUtil.AddComponent<BoxCollider>(avaterViewTrans, true);
			avaterViewRect.ResizeCollider();
			UnityEngine.Vector3 size = avaterBc.size;
			Vector3 center = avaterBc.center;
			// The collider is narrowed to half width and shifted right so that it covers the right
			// half. Example: width 1000, centre 0 becomes size 500, centre 250, spanning 0 to 500.
			size.Scale(new Vector3(0.5f, 1f));
			center.x += size.x * 0.5f;
			avaterBc.size = size;
			avaterBc.center = center;

			// 3Dキャラクターを表示する際に渡すUIViewPanel
			before3DPanel = SingletonMonoBehaviour<nguiMng>.instance.CreatePanelObject("Before3DPanel", 5000);
			GameObject before3DPanelObj = before3DPanel.gameObject;
			int currentLayer = before3DPanelObj.layer;
			uiUtil.SetParent(before3DPanelObj, uiRoot.gameObject);
			uiUtil.SetLayer(before3DPanelObj, currentLayer);
		}

		/// <summary>
		/// Moves each given transform under the panel and gives it the panel's layer. Nothing is
		/// done if the panel is gone.
		/// </summary>
		public void SetupBefore3DObjects(params Transform[] objs)
		{
			if (before3DPanel == null)
			{
				return;
			}

			Transform profile3DPanelTrans = before3DPanel.transform;
			int profile3DPanelLayer = profile3DPanelTrans.gameObject.layer;

			foreach (Transform t in objs)
			{
				t.parent = profile3DPanelTrans;
				uiUtil.SetLayer(t, profile3DPanelLayer);
			}
		}

		/// <summary>
		/// Children are moved back to uiRoot from the last index down, since each move shrinks
		/// childCount. The panel is then destroyed and the references are cleared.
		/// </summary>
		public void Dispose()
		{
			Transform profile3DPanelTrans = before3DPanel.transform;

			for (int i = profile3DPanelTrans.childCount - 1; i >= 0; i--)
			{
				uiUtil.SetParent(profile3DPanelTrans.GetChild(i), uiRoot);
			}

			SystemUtil.Destroy(before3DPanel.gameObject, false);
			before3DPanel = null;
			equipInfoRootTrans = null;
			avaterViewRect = null;
			uiRoot = null;
		}

		/// <summary>
		/// Background_Top is looked up under the panel, because Initialize moved it there through
		/// SetupBefore3DObjects.
		/// </summary>
		public void DispOffBackgroundTop()
		{
			Transform profile3DPanelTrans = before3DPanel.transform;
			uiUtil.SetActive(profile3DPanelTrans, "Background_Top", false);
		}
	}
}
