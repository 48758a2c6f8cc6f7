/*
 * Drives the party equipment and dress-up screen for one party. SceneMain snapshots every member's
 * equipment and dress-up slots, loads the main UI and then wires buttons, tabs and views in
 * Initialize. Item lists are built lazily, one per category, and a list touch stores the chosen id
 * in selectEquipUniqueId. The Equip, EquipOut, Dressup and DressupOut handlers then rewrite member
 * slots through EquipUtil, restart the avatar fade coroutine and mark the visible list for
 * refresh. On close, DoDispOff compares the current slots with the snapshot and sends them to
 * SessionMng when anything differs. The define above keeps the Conditional list-building methods
 * compiled for call sites in this file.
 */
#define USE_CONSTRACT_ITEM_LIST_IF_NEED

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Earth;
using Earth.Util;
using Earth.Util.Extentions;
using Earth.UIUtil;
using Earth.PartyUI;
using Earth.PartyUI.EquipMainUIView;
using Earth.PartyUI.Extentions;

/// <summary>装備変更表示シーン</summary>
public class euiPartyEquipAvaterMode : euiScene
{
	/// <summary>アイコンリスト種別</summary>
	public enum EquipIconListType
	{
		/// <summary>
		/// HEAD through ACCESSORY_2 (0 to 5) double as array indexes in SetupFooterToProtectorList,
		/// which loops from HEAD up to PROTECTOR_ALL_NUM, so these values must stay contiguous from
		/// 0 and below PROTECTOR_ALL_NUM.
		/// </summary>
		HEAD = 0, // 頭
		UPBODY = 1, // 上半身
		LOWBODY = 2, // 下半身
		SHIELD = 3, // 盾
		ACCESSORY = 4, // アクセサリー
		ACCESSORY_2 = 5, // アクセサリー２

		/// <summary>
		/// This is a count rather than a list type: it sizes the protector footer array at 6
		/// entries. WEAPON and NONE sit above it, so the protector loop never includes them.
		/// </summary>
		PROTECTOR_ALL_NUM = 6, // プロテクター全部
		WEAPON = 7, // 武器
		NONE = 8, // なし
	}

	/// <summary>表示モード</summary>
	public enum EquipViewMode
	{
		/// <summary>
		/// Equip edits real equipment slots and DressUp edits appearance slots; SwitchDispViewMode
		/// toggles between just these two. Support hides the lists, the tabs and most buttons.
		/// </summary>
		Equip, // 装備
		DressUp, // 着せ替え
		Support, // サポート
	}

	/// <summary>アバター視点</summary>
	private enum AvatarViewMode
	{
		/// <summary>
		/// The current value follows equipMode: Equipment in Equip mode and Default otherwise. The
		/// value applied for each party order is recorded so FinalizeScene can request the default
		/// view again.
		/// </summary>
		Default, // 標準
		Equipment, // 装備
	}

	/// <summary>装備情報</summary>
	private struct CharacterEquipInfo
	{
		/// <summary>
		/// The characterId is the key of characterEquipInfoTable, and Compare checks it before any
		/// slot id.
		/// </summary>
		public long characterId;
		public EquipSlotInfo equipSlotInfo;
		public EquipSlotInfo dressupSlotInfo;

		/// <summary>
		/// Only the id is set here; both slot structs keep their default all-zero ids.
		/// </summary>
		public CharacterEquipInfo(long characterId)
		{
			this.characterId = characterId;
		}

		/// <summary>
		/// Reads all seven equipment ids and all seven dress-up ids from the member at construction
		/// time, so the struct is a snapshot that later slot changes on the member do not alter.
		/// </summary>
		public CharacterEquipInfo(entityMember member)
		{
			this.characterId = member.characterId;

			this.equipSlotInfo = new EquipSlotInfo(member, (slot) =>
			{
				return member.GetEquipmentUniqueId(slot);
			});

			this.dressupSlotInfo = new EquipSlotInfo(member, (slot) =>
			{
				return member.GetDressupUniqueId(slot);
			});
		}

		/// <summary>
		/// Returns true only when the character id and all fourteen slot ids match.
		/// SendCharacterEquipChanges uses it to detect any change since the scene started.
		/// </summary>
		public bool Compare(CharacterEquipInfo cmp)
		{
			if (this.characterId != cmp.characterId)
			{
				return false;
			}

			if (!this.equipSlotInfo.Compare(cmp.equipSlotInfo))
			{
				return false;
			}

			if (!this.dressupSlotInfo.Compare(cmp.dressupSlotInfo))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// With Conditional, calls to Send compile only where __OBSOLATE_OLD_API__ is defined; this
		/// file does not define it. The call carries the equipment ids only, without the dress-up
		/// ids.
		/// </summary>
		[System.Diagnostics.Conditional("__OBSOLATE_OLD_API__")]
		public void Send()
		{
			SingletonMonoBehaviour<SessionMng>.instance.CharacterEquip(null, this.characterId, 
				this.equipSlotInfo.weaponId, this.equipSlotInfo.shieldId, 
				this.equipSlotInfo.headId, this.equipSlotInfo.upbodyId, this.equipSlotInfo.lowbodyId,
				this.equipSlotInfo.accesory1Id, this.equipSlotInfo.accesory2Id);
		}

		/// <summary>
		/// Re-fetches the member by character id, so the hp, atk and def sent come from the
		/// member's current work data, while the slot ids come from this snapshot. An unknown id
		/// yields a default-constructed parameter.
		/// </summary>
		public SessionMng.CharacterChangeEquipParameter CreateSendData()
		{
			var member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.characterId);
			if (member != null)
			{
				var workData = member.CreateWorkEquipParamData();
				
				return SingletonMonoBehaviour<SessionMng>.instance.CreateEquip(
					this.characterId, 
					this.equipSlotInfo.weaponId, this.equipSlotInfo.shieldId,
					this.equipSlotInfo.headId, this.equipSlotInfo.upbodyId, this.equipSlotInfo.lowbodyId,
					this.equipSlotInfo.accesory1Id, this.equipSlotInfo.accesory2Id,
					this.dressupSlotInfo.weaponId, this.dressupSlotInfo.shieldId,
					this.dressupSlotInfo.headId, this.dressupSlotInfo.upbodyId, this.dressupSlotInfo.lowbodyId,
					this.dressupSlotInfo.accesory1Id, this.dressupSlotInfo.accesory2Id,
					workData.hp, workData.atk, workData.def);
			}

			return new SessionMng.CharacterChangeEquipParameter();
		}
	}

	/// <summary>装備スロット情報</summary>
	private struct EquipSlotInfo
	{
		public long weaponId;
		public long shieldId;
		public long headId;
		public long upbodyId;
		public long lowbodyId;
		public long accesory1Id;
		public long accesory2Id;

		/// <summary>
		/// The delegate decides which id set is read, so the same constructor fills either the
		/// equipment snapshot or the dress-up snapshot. It is called once per slot in a fixed
		/// order: weapon, shield, head, upbody, lowbody, accessory1, accessory2.
		/// </summary>
		public EquipSlotInfo(entityMember member, System.Func<eEQUIPMENT_SLOT, long> getUniqueIdFunc)
		{
			this.weaponId = getUniqueIdFunc(eEQUIPMENT_SLOT.weapon);
			this.shieldId = getUniqueIdFunc(eEQUIPMENT_SLOT.shield);
			this.headId = getUniqueIdFunc(eEQUIPMENT_SLOT.head);
			this.upbodyId = getUniqueIdFunc(eEQUIPMENT_SLOT.upbody);
			this.lowbodyId = getUniqueIdFunc(eEQUIPMENT_SLOT.lowbody);
			this.accesory1Id = getUniqueIdFunc(eEQUIPMENT_SLOT.accessory1);
			this.accesory2Id = getUniqueIdFunc(eEQUIPMENT_SLOT.accessory2);
		}

		/// <summary>
		/// Compares the seven ids field by field and returns false at the first mismatch.
		/// </summary>
		public bool Compare(EquipSlotInfo cmp)
		{
			if (this.weaponId != cmp.weaponId)
			{
				return false;
			}

			if (this.shieldId != cmp.shieldId)
			{
				return false;
			}

			if (this.headId != cmp.headId)
			{
				return false;
			}

			if (this.upbodyId != cmp.upbodyId)
			{
				return false;
			}

			if (this.lowbodyId != cmp.lowbodyId)
			{
				return false;
			}

			if (this.accesory1Id != cmp.accesory1Id)
			{
				return false;
			}

			if (this.accesory2Id != cmp.accesory2Id)
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>装備一覧ロード時の再生成</summary>
	public const byte EquipUIExecGCRequestCount = 100;

	/// <summary>
	/// Selects the party that dbMember reads from; members are then addressed by party order 1 to
	/// PARTY_PLAYER_MEMBER_MAX inside that party.
	/// </summary>
	public int partyNum = 1;
	/// <summary>
	/// Invoked by DoDispOff only when the close was started by the back button.
	/// </summary>
	public System.Action OnCloseAction = null;

	/// <summary>装備している表示タイプ</summary>
	[System.NonSerialized]
	public euiPartyEquipAvaterMode.EquipViewMode equipMode = euiPartyEquipAvaterMode.EquipViewMode.Equip;

	/// <summary>装備一覧情報</summary>
	private Dictionary<euiPartyEquipAvaterMode.EquipIconListType, euiEquipIconList> equipIconListTable = null;

	/// <summary>フルスクリーン救済</summary>
	private FullScreenHelper fullScreenHelper = null;

	/// <summary>メインUI</summary>
	private euiPartyEquipMainUI equipMainUI = null;

	/// <summary>一覧のスペース</summary>
	private readonly float AVATER_VIEW_SPACE = 150f;
	/// <summary>
	/// This margin is added in both the extendY and the listY calculations, so changing it moves
	/// the full-screen extension and the list position together.
	/// </summary>
	private readonly float AVATER_VIEW_SPACE_MARGIN = 0f;

	/// <summary>対象メンバー</summary>
	private entityMember targetMember = null;

	/// <summary>キャラクター画面</summary>
	private EquipChara charaView = null;

	/// <summary>装備情報差分</summary>
	private EquipDiffInfo diffView = null;

	/// <summary>武器詳細情報</summary>
	private EquipWeaponDiffSkillInfo weaponSkillInfoView = null;


	/// <summary>装備タブ</summary>
	private EquipTabView tabView = null;
	/// <summary>
	/// Tab last chosen through OnChangeTabAction. UpdateDispViewMode discards every list and
	/// rebuilds the one for this tab, so the tab survives a mode switch.
	/// </summary>
	private EquipTabView.TabType m_oldTab = EquipTabView.TabType.WEAPON;

	/// <summary>対象のユニークID</summary>
	private long equipUniqueId = 0L;

	/// <summary>リスト上で選択するユニークID</summary>
	private long selectEquipUniqueId = 0L;

	/// <summary>アバターモデル情報</summary>
	private EquipmentAvaterUtil equipmentAvaterUtil = null;

	/// <summary>フェードバック画面</summary>
	private euiPartyTopBack3D fadeBackUI = null;


	/// <summary>
	/// Set only by OnTouchBack, before DispOff, so that DoDispOff knows to call OnCloseAction;
	/// closes from other paths skip the callback.
	/// </summary>
	private bool isDispOffTriggerIsBackButton = false;
	/// <summary>
	/// Party order for which the avatar view was last requested. Setting it to -1 forces the next
	/// UpdateAvatarViewMode call for the target to request the view again even when the order is
	/// unchanged.
	/// </summary>
	private int avatarViewLastSetMemberOrder = -1;
	/// <summary>
	/// Handle of the list-building coroutine run through CoroutineMng. At most one is tracked:
	/// starting a new build stops the previous one, and the coroutine clears the handle when it
	/// finishes.
	/// </summary>
	private System.Collections.IEnumerator doConstractItemListAndInitialize_;
	/// <summary>
	/// The list currently shown. Cursor, selection, footer and refresh operations act on this list
	/// only, and it is nulled whenever the list table is discarded.
	/// </summary>
	private euiEquipIconList visibleIconList;
	/// <summary>
	/// Dirty flag consumed by UpdateCurrentIconList: icons are redrawn only when it is set, and the
	/// flag is cleared as soon as the redraw starts.
	/// </summary>
	private bool currentIconListNeedUpdate = false;

	private delegate void OnLoadedItemListAction(euiPartyEquipAvaterMode.EquipIconListType type, euiEquipIconList list);

	/// <summary>装備キャラスロット情報</summary>
	private Dictionary<long, CharacterEquipInfo> characterEquipInfoTable = null;

	/// <summary>
	/// Keyed by party order; records the avatar view mode last applied to the target so
	/// RevertAvatarViewMode can undo Equipment views.
	/// </summary>
	private Dictionary<int, AvatarViewMode> lastSetAvatarViewModeTable = null;
	private AvatarViewMode avatarViewCurrentMode = AvatarViewMode.Default;

	/// <summary>
	/// Runs DoAvatarChangeEquip. FinalizeScene finalizes it and sets it to null, which is why
	/// EquipmentAvaterIsReady checks it for null.
	/// </summary>
	private CoroutineRunner runner = new CoroutineRunner();
	/// <summary>
	/// Runner index of the pending avatar fade coroutine, or -1 when none is pending. While it is 0
	/// or more, EquipmentAvaterIsReady returns false and the back and info touches are ignored.
	/// </summary>
	private int doAvatarEquipChangeIndex = -1;
	/// <summary>
	/// Counts GCRequest calls since the last full GC. It is reset to 0 on reaching the threshold,
	/// so it never passes the threshold it is compared with.
	/// </summary>
	private byte gcRequestCount = 0;

	private float HomeEquipUI_Y
	{
		get
		{
			// Places the main UI AVATER_VIEW_SPACE (150) units below HOME_EQUIP_UI_Y, which leaves
			// room for the avatar view; Initialize passes this value to equipMainUI.
			return euiPartyEquipMainUI.HOME_EQUIP_UI_Y - this.AVATER_VIEW_SPACE;
		}
	}

	#region 公開メソッド

	/// <summary>対象を再指定する</summary>
	/// <param name="partyOrder">選択キャラのパーティ順</param>
	public void UpdateEquipTargetInfo(int partyOrder)
	{
		// The member may be null for an empty party position. The avatar util is set first, then
		// the list is flagged dirty before UpdateEquipInfoView, so the refresh redraws the icons'
		// equip markers for the new party order; the avatar view and fade follow.
		this.targetMember = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, partyOrder);

		if (this.charaView != null)
		{
			this.charaView.centerOrder = partyOrder;
		}

		this.equipmentAvaterUtil.Set(this.targetMember);
		this.CurrentIconListNeedUpdate();
		this.UpdateEquipInfoView();
		this.UpdateAvatarViewMode(this.targetMember);
		this.AvatarChangeEquipProc();
	}

	/// <summary>キャラ情報参照を更新する</summary>
	private void UpdateEquipInfoView()
	{
		// Returns early until SceneMain finishes, because tabView is assigned only in Initialize.
		if (this.targetMember == null)
		{
			return;
		}

		if (!this.isInit)
		{
			return;
		}

		// equipUniqueId becomes the id in the current tab's slot: from equipment in Equip mode,
		// and from dress-up in both DressUp and Support. The accessory tab reads accessory1 here.
		if (this.equipMode == EquipViewMode.Equip)
		{
			this.equipUniqueId = this.targetMember.GetEquipmentUniqueId(this.GetEquipmentSlot(this.tabView.currentTab));
			this.UpdateProtectorView();
		}
		else
		{
			this.equipUniqueId = this.targetMember.GetDressupUniqueId(this.GetEquipmentSlot(this.tabView.currentTab));
		}

		if (this.equipMainUI != null)
		{
			this.equipMainUI.UpdateMemberEquipInfo(this.targetMember);
		}

		// Support mode has no item list or equip buttons, so the button and list refresh are
		// skipped there.
		if (this.equipMode != EquipViewMode.Support)
		{
			this.UpdateMainUIButtonVisible(this.m_visible);
			this.UpdateCurrentIconList();
		}
	}

	/// <summary>武器一覧 情報の更新</summary>
	private void UpdateWeaponView()
	{
		// The diff view gets null info while nothing is selected, so it shows the member's weapon
		// with no candidate to compare against.
		this.equipUniqueId = this.targetMember.GetEquipmentUniqueId(eEQUIPMENT_SLOT.weapon);

		if (this.diffView != null)
		{
			infoEquipmentUnique info = null;
			if (!Equip.IsNone(eEQUIPMENT_PART.weapon, this.selectEquipUniqueId))
			{
				info = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(this.targetMember.userid, eEQUIPMENT_PART.weapon, this.selectEquipUniqueId);
			}
			this.diffView.Set(eEQUIPMENT_SLOT.weapon, this.targetMember, info);
		}
	}

	/// <summary>防具一覧 情報の更新</summary>
	private void UpdateProtectorView()
	{
		// Part and slot both come from the current tab; for the accessory tab this starts as
		// accessory1.
		eEQUIPMENT_PART part = this.GetEquipmentPart(this.tabView.currentTab);

		if (this.diffView != null)
		{
			eEQUIPMENT_SLOT slot = this.GetEquipmentSlot(this.tabView.currentTab);
			bool isAccessory = (this.tabView.currentTab == EquipTabView.TabType.ACCESSORY);

			infoEquipmentUnique info = null;
			if (!Equip.IsNone(part, this.selectEquipUniqueId))
			{
				info = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(this.targetMember.userid, part, this.selectEquipUniqueId);
				if (isAccessory)
				{
					// For accessories the out argument replaces slot with the slot where the
					// selected item is worn. When the wearer is not the target, the target's own
					// free accessory slot is looked up instead, so the diff compares against the
					// slot the item would actually go to.
					var equipMember = EquipUtil.FindEquipMember(info, out slot);
					if (equipMember != this.targetMember)
					{
						this.targetMember.FindAccessoryEquipSlot(info, out slot);
					}
				}
			}
			
			// The diff view is updated only in Equip mode; in other modes it keeps its last
			// content.
			if (this.equipMode == EquipViewMode.Equip)
			{
				this.diffView.Set(slot, this.targetMember, info);
			}
		}
	}

	/// <summary>キャラ絵を更新する</summary>
	/// <param name="member">[in] 対象メンバー</param>
	public void UpdatefaceImage(entityMember member)
	{
		if (this.charaView != null)
		{
			this.charaView.UpdateFaceIcon(member);
		}
	}

	/// <summary>アバターを非表示にする</summary>
	public void SetAvaterDispModeHidden()
	{
		// Passing null clears the member info panel after the avatar is hidden and the focused
		// slot is reset.
		this.equipmentAvaterUtil.SetDispMpde(AvatarModel.DispMode.Hidden);
		this.equipMainUI.ResetFocusSlot();
		this.equipMainUI.UpdateMemberEquipInfo(null);
	}

	/// <summary>シーン処理</summary>
	protected override IEnumerator SceneMain()
	{
		// The snapshot must be taken before any touch can change slots, because
		// SendCharacterEquipChanges compares against it on close; the faded back scene is started
		// early so it can serve as a background during loading.
		this.isInit = false;
		this.m_visible = false;

		this.StoreCharacterEquipInfos();

		// 背景用に先行して出しておく
		this.fadeBackUI = SingletonMonoBehaviour<nguiMng>.instance.StartScene<euiPartyTopBack3D>(-1);

		if (this.equipmentAvaterUtil == null)
		{
			this.equipmentAvaterUtil = NGUITools.AddMissingComponent<EquipmentAvaterUtil>(this.gameObject);
		}

		if (this.fullScreenHelper == null)
		{
			// The list area extension is the sum of the header, the tab bar, one button row, the
			// footer and the avatar space (150 plus 0), minus 10. It is passed to FullScreenHelper
			// as a downward offset.
			var extendY =
				euiPartyEquipMainUI.HOME_EQUIP_UI_HEADER_HEIGHT +
				euiPartyEquipMainUI.HOME_EQUIP_UI_HEADER_TAB_HEIGHT +
				euiPartyEquipMainUI.HOME_EQUIP_UI_BUTTON_HEIGHT * 1f + // HOME_EQUIP_UI_BUTTON_HEIGHTはボタン2つ分の高さ、ここはボタン1つ分の高さで取っている
				euiPartyEquipMainUI.EQUIP_FOOTER_UI_HEIGHT +
				this.AVATER_VIEW_SPACE +
				this.AVATER_VIEW_SPACE_MARGIN - 10f;

			this.fullScreenHelper = new FullScreenHelper(new Vector3(540f, 500f), new Vector2(0f, -extendY));
		}

		// ウィンドウロード
		yield return this.StartCoroutine(this.Load());

		// パーツ一覧の作成が完了するまで待つ
		yield return this.WaitEquipIconListLoad();

		// ウィンドウの挙動設定初期化
		this.Initialize();

		// Set last: DoDisp and DoDispOff spin on this flag, so neither runs its body before Load
		// and Initialize have finished.
		this.isInit = true;
	}

	/// <summary>初回ロード</summary>
	private IEnumerator Load()
	{
		// The layout is added only once and then reused; Load is started and then polled every
		// frame until the UI reports isLoaded.
		if (this.equipMainUI == null)
		{
			this.equipMainUI = this.AddLayout<euiPartyEquipMainUI>(this.m_transform);
		}

		this.equipMainUI.Load(1);

		while (!this.equipMainUI.isLoaded)
		{
			yield return 0;
		}
	}

	/// <summary>ウィンドウの挙動設定初期化</summary>
	private void Initialize()
	{
		// Event registration and view references happen only while the main UI is not yet
		// initialized, so handlers are not added twice. The icon-list switch and avatar-mode
		// change below run on every call.
		if ((this.equipMainUI != null) && !this.equipMainUI.isInit)
		{
			this.equipMainUI.Initialize(this.HomeEquipUI_Y, 1, this.OnMainUIInitializeExtend);

			if (this.equipMainUI.equipDiffView != null)
			{
				if (this.equipMode != EquipViewMode.Support)
				{
					this.equipMainUI.equipDiffView.active = true;
				}
			}

			// プロテクター用のタブ
			if (this.equipMainUI.protectorTabView != null)
			{
				if (this.equipMode != EquipViewMode.Support)
				{
					this.equipMainUI.protectorTabView.active = true;
					this.equipMainUI.protectorTabView.SwitchTab(EquipTabView.TabType.WEAPON, false);
					this.equipMainUI.protectorTabView.OnChangeTabAction = this.OnChangeTabAction;
				}
				else
				{
					this.equipMainUI.protectorTabView.active = false;
				}
			}
			// 職業名
			if (this.equipMainUI.classNameView != null)
			{
				// Support mode moves the class name to another position and always shows it; the
				// other modes show it only when jobs are activated.
				this.equipMainUI.classNameView.dispPosition = this.equipMode == EquipViewMode.Support ? new Vector3(-144f, 146f, 0f) : new Vector3(72f, -62f, 0f);
				this.equipMainUI.classNameView.active = Home.IsJobActivated || this.equipMode == EquipViewMode.Support;
			}

			// メインUIのボタン、View の初期化
			this.charaView = this.equipMainUI.equipCharaView;
			this.diffView = this.equipMainUI.equipDiffView;
			this.weaponSkillInfoView = this.equipMainUI.weaponSkillDiffInfoView;
			this.tabView = this.equipMainUI.protectorTabView;

			this.equipMainUI.RegisterBackButtonTouchEvent(this.OnTouchBack);
			this.equipMainUI.RegisterInfoButtonTouchEvent(this.OnTouchInfo);

			if (this.equipMode == EquipViewMode.Equip)
			{
				this.equipMainUI.RegisterEquipButtonTouchEvent(this.OnTouchEquip);
				this.equipMainUI.RegisterEquipOutButtonTouchEvent(this.OnTouchEquipOut);
				this.equipMainUI.SetupEquipButton(euiPartyEquipMainUI.Button.Equip, false);
				this.equipMainUI.SetupInfoButtonView(euiPartyEquipMainUI.InfoButtonViewType.CHANGE_DRESSUP);
			}
			else if (this.equipMode == EquipViewMode.DressUp)
			{
				this.equipMainUI.SetupDressupMode();
				this.equipMainUI.RegisterEquipButtonTouchEvent(this.OnTouchDressup);
				this.equipMainUI.RegisterEquipOutButtonTouchEvent(this.OnTouchDressupOut);
				this.equipMainUI.SetupDressUpButton(euiPartyEquipMainUI.Button.DressUp, false);
				this.equipMainUI.SetupInfoButtonView(euiPartyEquipMainUI.InfoButtonViewType.CHANGE_EQUIP);
			}

			this.equipMainUI.SetChangeEquipSlot(eEQUIPMENT_SLOT.weapon);

			// Avatar touch input is turned off while the status view is open and on again when it
			// closes, so drags meant for the status view do not rotate or zoom the avatar.
			this.equipMainUI.onOpenStatusView += () => { this.equipmentAvaterUtil.TouchEnable(false); };
			this.equipMainUI.onCloseStatusView += () => { this.equipmentAvaterUtil.TouchEnable(true); };

			this.charaView.OnTapChangeCharaAction = this.OnTapInfoChange;
		}

		// Starts building the weapon list if it is missing; SwitchIconListAction makes it current
		// once it has loaded.
		this.SwitchCurrentIconList(euiPartyEquipAvaterMode.EquipIconListType.WEAPON);

		this.ChangeAvatarViewMode(this.equipMode == euiPartyEquipAvaterMode.EquipViewMode.Equip ? AvatarViewMode.Equipment : AvatarViewMode.Default);
	}

	void OnMainUIInitializeExtend(Transform mainUIRoot, Dictionary<string, object> extend)
	{
		// Requires the extend dictionary to hold a euiPartyEquipZoomBar under the key zoomBarUI; a
		// missing key throws KeyNotFoundException. When that zoom bar has not loaded, setup is
		// skipped and it stays hidden.
		var zoomBarUI = extend["zoomBarUI"] as euiPartyEquipZoomBar;
		if (!zoomBarUI.isLoaded)
		{
			return;
		}
		var scale = uiUtil.screenScale;
		// The zoom bar position is multiplied by uiUtil.screenScale, so it follows the UI scaling.
		zoomBarUI.Init(this.equipmentAvaterUtil, new Vector3(225.4f * scale, 241.6f * scale));
		zoomBarUI.Disp();
	}

	/// <summary>表示状態を制御する</summary>
	/// <param name="visible">表示状態</param>
	protected override void SetVisible(bool visible)
	{
		// Repeated calls with the same value are ignored, so DoDisp or DoDispOff starts only once
		// per change of visibility.
		if (this.m_visible == visible)
		{
			return;
		}

		this.m_visible = visible;

		if (visible)
		{
			if (this.equipMode != EquipViewMode.Support)
			{
				// The top menu is hidden only outside Support mode, while the top status is hidden
				// in every mode.
				SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();
			}

			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStatus>();

			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this.fadeBackUI, 1f, 0.375f);

			if (this.equipMainUI != null)
			{
				this.equipMainUI.ChangeLoadPriority(this.loadPriority);
			}

			this.StartCoroutine(this.DoDisp());
		}
		else
		{
			this.StartCoroutine(this.DoDispOff());
		}
	}
	
	/// <summary>表示する処理</summary>
	private IEnumerator DoDisp()
	{
		// Touch input stays blocked from here until the end of this coroutine, so the user cannot
		// touch during setup. The loop handles SetVisible(true) arriving before SceneMain has
		// finished.
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

		while (!this.isInit)
		{
			yield return 0;
		}

		if (this.equipMainUI != null)
		{
			this.equipMainUI.Disp();
			// The avatar util is initialized only after the main UI is shown, because it takes the
			// avatar rectangle from that UI.
			this.equipmentAvaterUtil.Initialize(this.equipMainUI.avaterViewRect, this.targetMember);
		}

		if (this.charaView != null && this.targetMember != null)
		{
			this.charaView.centerOrder = this.targetMember.partyorder;
			this.charaView.active = true;
		}

		if (this.equipMode != EquipViewMode.Support)
		{
			// Each display reopens the weapon tab, shows the current list and forces one icon
			// refresh for the target.
			this.tabView.SwitchTab(EquipTabView.TabType.WEAPON, false);
			this.DispCurrentIconList(true);
			this.CurrentIconListNeedUpdate();
			this.UpdateEquipInfoView();
			this.UpdateMainUIButtonVisible(true);
		}
		else
		{
			if (this.equipMainUI != null)
			{
				// In Support mode only the Status button stays active, the list footer and views
				// switch to their support layouts, and the avatar is hidden.
				this.equipMainUI.SetButtonActive(euiPartyEquipMainUI.Button.Back, false);
				this.equipMainUI.SetButtonActive(euiPartyEquipMainUI.Button.Equip, false);
				this.equipMainUI.SetButtonActive(euiPartyEquipMainUI.Button.EquipOut, false);
				this.equipMainUI.SetButtonActive(euiPartyEquipMainUI.Button.Info, false);
				this.equipMainUI.SetButtonActive(euiPartyEquipMainUI.Button.Status, true);

				this.equipMainUI.SetSupportModeListFooter();

				this.equipMainUI.SetSupportModeHomeEquip();
				this.equipMainUI.SetSupportModeHomeCharaEquip();
				this.equipMainUI.SetSupportModeViewExtention();

				this.equipMainUI.SetSupportModeParameterView();
				this.equipMainUI.ResetFocusSlot();
				this.equipmentAvaterUtil.SetDispMpde(AvatarModel.DispMode.Hidden);
			}
		}

		SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
	}

	/// <summary>表示を閉じる処理</summary>
	private IEnumerator DoDispOff()
	{
		while (!this.isInit)
		{
			yield return 0;
		}

		// Changes are sent before the UI and avatar are torn down, while the member data still
		// holds the final slots.
		this.SendCharacterEquipChanges();

		if (this.equipMainUI != null)
		{
			this.equipMainUI.DispOff();
			this.equipmentAvaterUtil.Dispose();
		}

		this.DispCurrentIconList(false);
		this.UnSelectItem();

		this.UpdateMainUIButtonVisible(false);

		// Fades the background scene back in with the same 0.375 duration as the fade-out in
		// SetVisible.
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this.fadeBackUI, 0.375f);

		if (this.isDispOffTriggerIsBackButton)
		{
			if (this.OnCloseAction != null)
			{
				this.OnCloseAction();
			}
		}

		this.EndScene();
	}

	/// <summary>メインUIボタンの表示状態を更新する</summary>
	/// <param name="visible">全体の状態が表示中か</param>
	private void UpdateMainUIButtonVisible(bool visible)
	{
		if (this.equipMainUI == null)
		{
			return;
		}

		// 戻るは直接反映
		this.equipMainUI.UpdateButtonVisible(euiPartyEquipMainUI.Button.Back, visible); 

		// By default the Equip button needs a selection that is not the part's none id; for
		// example, a selected helmet enables it, and the head none id disables it.
		bool equipActive = visible && !this.IsNoneEquip(this.selectEquipUniqueId);

		if (this.equipMode == EquipViewMode.DressUp)
		{
			// In DressUp with the remove cursor shown, the button starts enabled whenever the
			// screen is visible.
			if (this.IsVisibleCurrentListNoneCursor())
			{
				equipActive = visible;
			}

			var slot = GetEquipmentSlot(tabView.currentTab);
			var hasCursor = this.IsVisibleCurrentListNoneCursor();

			// パーティメンバー分、常に候補が1つしかない状態
			// なので、それ以外を選択した際は着せ替えない状態にする
			for (int i = 1; i <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; ++i)
			{
				// The loop visits every party position 1 to PARTY_PLAYER_MEMBER_MAX and reads each
				// member's equipment in the tab's slot.
				var member = SingletonMonoBehaviour<dbMember>.instance.GetUser(this.partyNum, i);

				var uniqueId = member.GetEquipmentUniqueId(slot);

				var isTarget = (member == this.targetMember);
				if (hasCursor)
				{
					// With the remove cursor shown, the target's empty equipment slot settles the
					// result: the button is enabled only if that slot is a dress-up slot, and the
					// loop stops.
					if (isTarget && this.IsNoneEquip(uniqueId))
					{
						equipActive = member.IsDressupSlot(slot);
						break;
					}
				}
				else
				{
					// Without the remove cursor, the button is disabled when any party member has
					// the selected item equipped in this slot; for example, picking the helmet
					// member 2 wears turns it off.
					equipActive &= uniqueId != this.selectEquipUniqueId;
				}

				if (slot == eEQUIPMENT_SLOT.accessory1)
				{
					// アクセサリ1専用制御
					// アクセサリ2を確認して、同じ場合は装備不可
					uniqueId = member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.accessory2);
					// On the accessory tab the check also covers every member's accessory2, so an
					// accessory equipped in either slot blocks dressing with it.
					equipActive &= uniqueId != this.selectEquipUniqueId;
				}
			}
		}

		this.equipMainUI.UpdateEquipButtonVisible(equipActive);
	}

	protected override void FinalizeScene()
	{
		// Teardown order: stop avatar coroutines, unload the main UI, end the background scene,
		// end every list scene, restore avatar views, then run a full GC. The runner is nulled,
		// and EquipmentAvaterIsReady handles that case.
		this.runner.DoFinalize();
		this.runner = null;

		if (this.equipMainUI != null)
		{
			this.equipMainUI.Unload();
			this.equipMainUI = null;
		}

		if (this.fadeBackUI != null)
		{
			this.fadeBackUI.EndScene();
			this.fadeBackUI = null;
		}

		this.UnloadAllIconList();

		this.RevertAvatarViewMode();

		SystemUtil.RunFullGC();
	}

	/// <summary>シーンが有効な状態か返す</summary>
	/// <returns>有効の場合、true を返す</returns>
	public override bool IsActive()
	{
		// UnityEngine.Object overloads ==, so a destroyed scene compares equal to null here and
		// IsActive returns false instead of throwing.
		if (this == null || this.gameObject == null)
		{
			return false;
		}

		return base.gameObject.activeSelf;
	}

	/// <summary>一覧と装備中の切り替え</summary>
	private void SwitchDispViewMode()
	{
		// Toggles between Equip and DressUp; from Support the result is Equip, because any mode
		// other than Equip maps to Equip.
		this.equipMode = (this.equipMode == EquipViewMode.Equip) ? EquipViewMode.DressUp : EquipViewMode.Equip;
		this.UpdateDispViewMode();
	}

	/// <summary>一覧と装備中の切り替え時の表示更新</summary>
	private void UpdateDispViewMode()
	{	
		// Every list is discarded because the dress-up filters and the head list's remove button
		// are fixed when a list is built; only the list for m_oldTab is rebuilt right away.
		this.UnloadAllIconList();
		this.SwitchCurrentIconList(this.GetCategory(this.m_oldTab));

		this.tabView.SwitchTab(this.m_oldTab, true);

		if (this.equipMainUI != null)
		{
			// Each mode registers its own Equip and EquipOut handlers, replacing those of the
			// other mode. Support has no case, so no handlers are registered for it.
			switch (this.equipMode)
			{
				case EquipViewMode.Equip:
					this.equipMainUI.SetupEquipMode();
					this.equipMainUI.RegisterEquipButtonTouchEvent(this.OnTouchEquip);
					this.equipMainUI.RegisterEquipOutButtonTouchEvent(this.OnTouchEquipOut);
					this.equipMainUI.SetupEquipButton(euiPartyEquipMainUI.Button.Equip, false);
					break;

				case EquipViewMode.DressUp:
					this.equipMainUI.SetupDressupMode();
					this.equipMainUI.RegisterEquipButtonTouchEvent(this.OnTouchDressup);
					this.equipMainUI.RegisterEquipOutButtonTouchEvent(this.OnTouchDressupOut);
					this.equipMainUI.SetupDressUpButton(euiPartyEquipMainUI.Button.DressUp, false);
					break;
			}

			this.equipMainUI.SetupInfoButtonView((this.equipMode == EquipViewMode.Equip)
				? euiPartyEquipMainUI.InfoButtonViewType.CHANGE_DRESSUP
				: euiPartyEquipMainUI.InfoButtonViewType.CHANGE_EQUIP
			);
		}

		// After the avatar view matches the new mode, the selection is cleared and equipUniqueId
		// is re-read from the set of slots that now applies.
		this.ChangeAvatarViewMode((this.equipMode == euiPartyEquipAvaterMode.EquipViewMode.Equip) ? AvatarViewMode.Equipment : AvatarViewMode.Default);
		this.UnSelectItem();
		this.UpdateEquipInfoView();
	}

	/// <summary>タブ切り替え時の処理</summary>
	private void OnChangeTabAction(EquipTabView.TabType type)
	{
		if (this.equipMainUI != null)
		{
			// The focused slot is updated and the action button is reset to its default, disabled
			// state before the list switches.
			this.equipMainUI.SetChangeEquipSlot(this.GetEquipmentSlot(type));

			if (this.equipMainUI != null)
			{
				if (this.equipMode == EquipViewMode.Equip)
				{
					this.equipMainUI.SetupEquipButton(euiPartyEquipMainUI.Button.Equip, false);
				}
				else if (this.equipMode == EquipViewMode.DressUp)
				{
					this.equipMainUI.SetupDressUpButton(euiPartyEquipMainUI.Button.DressUp, false);
				}
			}
		}

		// The selection is cleared after the list switch, so the cursor reset acts on the newly
		// visible list.
		this.SwitchCurrentIconList(this.GetCategory(type));

		this.m_oldTab = type;

		this.UnSelectItem();
		this.UpdateEquipInfoView();
	}

	/// <summary>戻る選択</summary>
	public void OnTouchBack(GameObject sender)
	{
		// Ignored while the avatar fade coroutine runs or the avatar is still loading, so the
		// scene cannot close in the middle of an avatar change.
		if ( ! this.EquipmentAvaterIsReady())
		{
			return;
		}

		this.isDispOffTriggerIsBackButton = true;
		this.DispOff();
	}

	/// <summary>情報変更</summary>
	private void OnTouchInfo(GameObject sender)
	{
		if (!this.EquipmentAvaterIsReady())
		{
			return;
		}

		if (this.targetMember == null)
		{
			return;
		}

		// Requires a target member; otherwise the mode toggle is skipped.
		this.SwitchDispViewMode();
	}

	/// <summary>情報変更（立ち絵）</summary>
	/// <param name="newOrder">[in] 新しいパーティ順</param>
	private void OnTapInfoChange(int newOrder)
	{
		// The mode is captured before the target changes and decides below whether the Equip or
		// the DressUp button is configured.
		var hasSelectItem = this.equipMode == euiPartyEquipAvaterMode.EquipViewMode.Equip;

		this.UpdateEquipTargetInfo(newOrder);

		if (this.equipMode == euiPartyEquipAvaterMode.EquipViewMode.DressUp)
		{
			// The weapon filter captures the member's weapon when it is installed, so it is
			// rebuilt for the new target; the lists are re-run only while the weapon tab is shown.
			this.AddWeaponFilter();
			if (this.tabView.currentTab == EquipTabView.TabType.WEAPON)
			{
				this.UpdateAllIconList();
			}
		}

		if (this.equipMainUI != null)
		{
			// The button is reconfigured only when a real item or the remove cursor is selected;
			// otherwise it keeps its reset state.
			if (!this.IsNoneEquip(this.selectEquipUniqueId) || this.IsVisibleCurrentListNoneCursor())
			{
				if (hasSelectItem) // 装備変更
				{
					euiPartyEquipMainUI.Button btn = euiPartyEquipMainUI.Button.Equip;
					// In Equip mode, a selection that equals the new target's equipped id turns
					// the button into EquipOut.
					if (this.equipUniqueId == this.selectEquipUniqueId)
					{
						btn = euiPartyEquipMainUI.Button.EquipOut;
					}

					this.equipMainUI.SetupEquipButton(btn, true);
				}
				else // 装備変更じゃないから着せ替え
				{
					var slot = this.GetEquipmentSlot(this.tabView.currentTab);
					var btn = euiPartyEquipMainUI.Button.DressUp;

					// In dress-up, DressDown is offered only for dress-up slots: with no item
					// selected it appears when the slot's equipment is empty or counted as naked,
					// and with an item selected it appears when that item is already the dress-up
					// id.
					if (this.targetMember.IsDressupSlot(slot))
					{
						if (this.IsNoneEquip(this.selectEquipUniqueId))
						{
							if (IsNoneEquip(this.targetMember.GetEquipmentUniqueId(slot)) || this.targetMember.IsNakedDressupSlot(slot))
							{
								// 着ているのが見習い装備の場合も非装備状態と判断する
								btn = euiPartyEquipMainUI.Button.DressDown;
							}
						}
						else if (this.equipUniqueId == this.selectEquipUniqueId)
						{
							btn = euiPartyEquipMainUI.Button.DressDown;
						}
					}

					this.equipMainUI.SetupDressUpButton(btn, true);
					this.UpdateMainUIButtonVisible(true);
				}
			}
		}
	}

	/// <summary>選択OnTap情報 UniqueIDの取得</summary>
	/// <param name="icon">[in] 選択OnTap情報</param>
	private long getTouchItemUniqueId(euiIconItem icon)
	{
		// Returns 0 when no list is visible or the icon has no equipment info; callers pass that
		// value through CheckCanEquip and IsNoneEquip as is.
		if (this.visibleIconList == null)
		{
			return 0L;
		}

		var info = icon.GetInfoEquip;
		if (info == null)
		{
			return 0L;
		}

		return info.uniqueId;
	}

	/// <summary>装備スロットの空きを詰める</summary>
	private void TrimAccessorySlot(entityMember member)
	{
		if (member == null)
		{
			return;
		}

		// 1つでも装備解除された場合に、空いているスロットを埋める挙動
		if (this.equipMode == EquipViewMode.Equip)
		{
			// アクセサリ1が外れているときは、
			if (this.IsNoneEquip(member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.accessory1)))
			{
				long uniqueId = member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.accessory2);
				if ( ! this.IsNoneEquip(uniqueId))
				{
					// アクセサリ1にアクセサリ2を付ける。アクセサリ2は空き状態
					EquipUtil.CharacterEquip(member, eEQUIPMENT_SLOT.accessory1, uniqueId);
					EquipUtil.CharacterEquip(member, eEQUIPMENT_SLOT.accessory2, Equip.GetNoneUniqueId(eEQUIPMENT_SLOT.accessory2));
				}
			}
		}
		
		this.CorrectDressUpAccessorySlot(member);
	}

	/// <summary>着せ替えアクセサリのスロットを補正する</summary>
	/// <param name="member">対象メンバー</param>
	private void CorrectDressUpAccessorySlot(entityMember member)
	{
		
		if (member == null)
		{
			return;
		}

		// Each id starts as its slot's none id and is replaced only when the slot is a dress-up
		// slot, so plain equipment there is not re-dressed.
		long uniqueId1 = Equip.GetNoneUniqueId(eEQUIPMENT_SLOT.accessory1);
		if (member.IsDressupSlot(eEQUIPMENT_SLOT.accessory1))
		{
			uniqueId1 = member.GetDressupUniqueId(eEQUIPMENT_SLOT.accessory1);
		}

		long uniqueId2 = Equip.GetNoneUniqueId(eEQUIPMENT_SLOT.accessory2);
		if (member.IsDressupSlot(eEQUIPMENT_SLOT.accessory2))
		{
			uniqueId2 = member.GetDressupUniqueId(eEQUIPMENT_SLOT.accessory2);
		}

		// 一旦外す
		EquipUtil.CharacterDressupRemove(member, eEQUIPMENT_SLOT.accessory1);
		EquipUtil.CharacterDressupRemove(member, eEQUIPMENT_SLOT.accessory2);

		if ( ! this.IsNoneEquip(uniqueId1))
		{
			eEQUIPMENT_SLOT slot;
			var info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(member.userid, eEQUIPMENT_PART.accessory, uniqueId1);
			if (member.FindAccessoryDressupSlot(info, out slot))
			{
				EquipUtil.CharacterDressup(member, slot, uniqueId1);
			}
		}

		if ( ! this.IsNoneEquip(uniqueId2))
		{
			eEQUIPMENT_SLOT slot;
			var info = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(member.userid, eEQUIPMENT_PART.accessory, uniqueId2);
			if (member.FindAccessoryDressupSlot(info, out slot))
			{
				EquipUtil.CharacterDressup(member, slot, uniqueId2);
			}
		}
	}

	/// <summary>装備変更 ボタン選択</summary>
	/// <param name="sender">[in] 選択情報</param>
	private void OnTouchEquip(GameObject sender)
	{
		// There are three cases: the item is worn by a member (dialog and swap), it is someone's
		// dress-up (taken from them without a dialog), or it is unused (equipped directly). Each
		// case returns on its own.
		if (this.targetMember == null)
		{
			return;
		}

		// A none id is never equipped here; OnTouchEquipOut handles removal.
		if (this.IsNoneEquip(this.selectEquipUniqueId))
		{
			// 非装備に変更しようとした
			return;
		}

		if ( ! this.CheckCanEquip(this.selectEquipUniqueId))
		{
			this.UnSelectItem();
			this.UpdateEquipInfoView();
			return;
		}
		
		var isAccessory = (this.tabView.currentTab == EquipTabView.TabType.ACCESSORY);
		var part = this.GetEquipmentPart(this.tabView.currentTab);
		var currentSlot = this.GetEquipmentSlot(this.tabView.currentTab);
		// For accessories the target slot comes from FindAccessoryEquipSlot instead of the tab's
		// fixed accessory1.
		if (isAccessory)
		{
			var protector = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(this.targetMember.userid, part, this.selectEquipUniqueId);
			targetMember.FindAccessoryEquipSlot(protector, out currentSlot);
		}

		var equipInfo = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, this.selectEquipUniqueId);
		eEQUIPMENT_SLOT equipSlot;
		var equipedMember = EquipUtil.FindEquipMember(equipInfo, out equipSlot);
		if (equipedMember != null)
		{
			// The current wearer will receive the target's current item in the swap, so that item
			// must also suit the wearer; a failed check has already shown the cannot-equip dialog.
			if (!this.CheckCanEquip(equipedMember, this.targetMember.GetEquipmentUniqueId(equipSlot)))
			{
				this.UnSelectItem();
				this.UpdateEquipInfoView();
				return;
			}

			// ダイアログに対する選択を受ける前にItemのTap処理を抑止する
			this.UnsetEnabledColliders();

			var msgData = euiPartyEquipUtil.EquipMsgData.CreateChangeMsg(equipedMember, equipMode == euiPartyEquipAvaterMode.EquipViewMode.Equip);
			euiPartyEquipUtil.DialogChangeEquip(msgData, (isYes) =>
			{
				if (isYes)
				{
					if (isAccessory)
					{
						// For accessories, equipUniqueId is re-read from the resolved slot, so the
						// wearer receives exactly the item the target gives up.
						this.equipUniqueId = this.targetMember.GetEquipmentUniqueId(currentSlot);
					}

					// The wearer's slot is overwritten with the target's previous item first, then
					// the target receives the selection; each side is trimmed and its avatar and
					// face icon refreshed separately.
					EquipUtil.CharacterEquip(equipedMember, equipSlot, this.equipUniqueId);
					this.TrimAccessorySlot(equipedMember);
					this.ChangeAvatarViewEquipment(equipedMember);
					this.UpdateFaceImage(equipSlot, equipedMember);

					EquipUtil.CharacterEquip(targetMember, currentSlot, this.selectEquipUniqueId);
					this.TrimAccessorySlot(targetMember);
					this.ChangeAvatarViewEquipment(this.targetMember);
					this.UpdateFaceImage(currentSlot, this.targetMember);

					dispAvatar.SetDirty();

					// SE 装備
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seEQUIP_SET");

					this.CurrentIconListNeedUpdate();
					this.GCRequest();
				}
				else
				{
					// Declining restores taps and leaves every slot and the selection unchanged.
					this.ResetEnabledColliders();
					return;
				}

				this.UnSelectItem();
				this.UpdateEquipInfoView();

				// Tap Eventの抑止を解除。次のリストを可視化したら処理しても問題ないので、UpdateEquipInfoView()の後に実行する
				this.ResetEnabledColliders();

				this.CurrentIconListNeedUpdate();
				this.UpdateEquipInfoView();
			});

			return;
		}

		var dressupInfo = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, this.selectEquipUniqueId);
		eEQUIPMENT_SLOT dressupSlot;
		var dressupMember = EquipUtil.FindDressupMember(dressupInfo, out dressupSlot);
		// A dress-up user simply loses the item (no swap), and the target then equips it; no
		// confirmation dialog is shown in this branch.
		if (dressupMember != null)
		{
			if (isAccessory)
			{
				this.equipUniqueId = this.targetMember.GetDressupUniqueId(currentSlot);
			}

			EquipUtil.CharacterDressupRemove(dressupMember, dressupSlot);
			this.TrimAccessorySlot(dressupMember);
			this.ChangeAvatarViewEquipment(dressupMember);
			this.UpdateFaceImage(dressupSlot, dressupMember);

			EquipUtil.CharacterEquip(this.targetMember, currentSlot, this.selectEquipUniqueId);
			this.TrimAccessorySlot(this.targetMember);
			this.ChangeAvatarViewEquipment(this.targetMember);
			this.UpdateFaceImage(currentSlot, this.targetMember);

			dispAvatar.SetDirty();

			// SE 装備
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seEQUIP_SET");

			this.CurrentIconListNeedUpdate();
			this.GCRequest();

			this.UnSelectItem();
			this.UpdateEquipInfoView();

			this.ResetEnabledColliders();

			this.CurrentIconListNeedUpdate();
			this.UpdateEquipInfoView();

			return;
		}

		// 装備を付けていない状態
		EquipUtil.CharacterEquip(this.targetMember, currentSlot, this.selectEquipUniqueId);
		this.TrimAccessorySlot(this.targetMember);
		this.ChangeAvatarViewEquipment(this.targetMember);
		this.UpdateFaceImage(currentSlot, this.targetMember);

		this.UnSelectItem();

		// SE 装備
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seEQUIP_SET");

		this.CurrentIconListNeedUpdate();
		this.UpdateEquipInfoView();
		this.GCRequest();
	}

	/// <summary>装備外し ボタン選択</summary>
	/// <param name="sender">[in] 選択情報</param>
	private void OnTouchEquipOut(GameObject sender)
	{
		if (this.targetMember == null)
		{
			return;
		}

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("EQUIP_UNEQUIP");
		
		eEQUIPMENT_SLOT slot = this.GetEquipmentSlot(this.tabView.currentTab);
		// Example for the accessory tab: with accessory1 A and accessory2 B, removing A copies B
		// into accessory1 and then clears accessory2, leaving A gone and B in the first slot.
		// Removing B clears accessory2 directly.
		if (slot == eEQUIPMENT_SLOT.accessory1)
		{
			// アクセサリ１をアクセサリ２を解除する場合は特別処理
			// アクセサリー１のスロットにアクセサリー２を格納して、１を解除する
			infoEquipmentUnique protector = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null, eEQUIPMENT_PART.accessory, this.selectEquipUniqueId);
			EquipUtil.FindEquipMember(protector, out slot);

			if (slot == eEQUIPMENT_SLOT.accessory1)
			{
				long accessory2Uid = this.targetMember.GetEquipmentUniqueId(eEQUIPMENT_SLOT.accessory2);
				EquipUtil.CharacterEquip(this.targetMember, eEQUIPMENT_SLOT.accessory1, accessory2Uid);

				// 後の処理共通化のため
				slot = eEQUIPMENT_SLOT.accessory2;
			}
		}

		// Clears the slot with the none id of the current tab's part, then rearranges the dress-up
		// accessories, because a dress-up may rely on the slot just changed.
		EquipUtil.CharacterEquip(this.targetMember, slot, this.GetNoneUniqueId());
		this.CorrectDressUpAccessorySlot(this.targetMember);
		this.ChangeAvatarViewEquipment(this.targetMember);
		// The face image is refreshed directly here, without the slot filter that UpdateFaceImage
		// applies.
		this.targetMember.UpdateFaceImage();

		this.UnSelectItem();

		this.CurrentIconListNeedUpdate();
		this.UpdateEquipInfoView();
	}

	/// <summary>リスト項目選択</summary>
	/// <param name="sender">[in] 選択情報</param>
	private void OnTouchListItem(euiIconItem sender)
	{
		// A repeated tap on the selected item clears the selection; otherwise the button is set
		// for the tapped item and it becomes the selection.
		long uniqueId = this.getTouchItemUniqueId(sender);

		if ( ! this.CheckCanEquip(uniqueId))
		{
			return;
		}

		var hasEquipItem = (this.equipMode == EquipViewMode.Equip);
		var isWeapon = (this.tabView.currentTab == EquipTabView.TabType.WEAPON);

		if (this.selectEquipUniqueId == uniqueId)
		{
			this.UnSelectItem();
		}
		else
		{
			// Reads whether the slot holds an item before equipUniqueId may be replaced below; the
			// result is passed as the enabled flag for EquipOut and DressDown.
			var hasSelectNow = !this.IsNoneEquip(this.equipUniqueId); // 以前から選択しているか

			if (this.equipMainUI != null)
			{
				if (hasEquipItem) // 装備変更
				{
					// On the accessory tab, a tapped item that is not in accessory1 is compared
					// with accessory2 instead, so tapping either worn accessory shows EquipOut.
					if (this.tabView.currentTab == EquipTabView.TabType.ACCESSORY && this.equipUniqueId != uniqueId)
					{
						this.equipUniqueId = this.targetMember.GetEquipmentUniqueId(eEQUIPMENT_SLOT.accessory2);
					}

					if (this.equipUniqueId == uniqueId) // 装備状態
					{
						this.equipMainUI.SetupEquipButton(euiPartyEquipMainUI.Button.EquipOut, hasSelectNow);

						if (this.weaponSkillInfoView != null && isWeapon)
						{
							this.weaponSkillInfoView.selectInfo = null;
						}
					}
					else
					{
						this.equipMainUI.SetupEquipButton(euiPartyEquipMainUI.Button.Equip, true);

						if (this.weaponSkillInfoView != null && isWeapon)
						{
							this.weaponSkillInfoView.selectUniqueId = uniqueId;
						}
					}
				}
				else // 装備変更じゃないから着せ替え
				{
					var slot = this.GetEquipmentSlot(this.tabView.currentTab);

					if (this.tabView.currentTab == EquipTabView.TabType.ACCESSORY && this.equipUniqueId != uniqueId)
					{
						this.equipUniqueId = this.targetMember.GetDressupUniqueId(eEQUIPMENT_SLOT.accessory2);
					}

					// DressDown appears only when the tapped item is the dress-up item and differs
					// from the equipment in that slot, meaning the look is actually overridden.
					if (this.equipUniqueId == uniqueId && this.equipUniqueId != this.targetMember.GetEquipmentUniqueId(slot)) // 着せ替え状態
					{
						this.equipMainUI.SetupDressUpButton(euiPartyEquipMainUI.Button.DressDown, hasSelectNow);
					}
					else
					{
						this.equipMainUI.SetupDressUpButton(euiPartyEquipMainUI.Button.DressUp, true);
					}
				}
			}

			// The selection is stored before the cursor moves, so UpdateEquipInfoView and the
			// button visibility read the new id.
			this.selectEquipUniqueId = uniqueId;
			this.ItemSelect(sender, false);
		}

		this.UpdateEquipInfoView();
	}

	/// <summary>装備変更（着せ替え見習い用）ボタン選択</summary>
	/// <param name="sender">[in] 選択情報</param>
	private void OnTouchDressup(GameObject sender)
	{
		if (this.targetMember == null)
		{
			return;
		}

		// With the remove cursor shown, the slot's dress-up is set to none for the target, and
		// nothing further is checked.
		if (this.IsVisibleCurrentListNoneCursor())
		{
			// Noneを選んでるから脱ぐ。
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("EQUIP_UNEQUIP");
			var slot = this.GetEquipmentSlot(this.tabView.currentTab);
			EquipUtil.CharacterNoneDressup(this.targetMember, slot);
			this.targetMember.UpdateFaceImage();
			dispAvatar.SetDirty();

			this.UnSelectItem();	
			this.CurrentIconListNeedUpdate();
			this.UpdateEquipInfoView();

			return;
		}

		if (this.IsNoneEquip(this.selectEquipUniqueId))
		{
			// 非装備に変更しようとした
			return;
		}

		if (!this.CheckCanEquip(this.selectEquipUniqueId))
		{
			this.UnSelectItem();
			this.UpdateEquipInfoView();
			return;
		}

		var isAccessory = (this.tabView.currentTab == EquipTabView.TabType.ACCESSORY);
		var part = this.GetEquipmentPart(this.tabView.currentTab);
		var currentSlot = this.GetEquipmentSlot(this.tabView.currentTab);

		// For accessories the target slot comes from FindAccessoryDressupSlot instead of the tab's
		// fixed accessory1.
		if (isAccessory)
		{
			var protector = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(this.targetMember.userid, part, this.selectEquipUniqueId);
			targetMember.FindAccessoryDressupSlot(protector, out currentSlot);
		}

		var dressupInfo = SingletonMonoBehaviour<dbUser>.instance.GetEquipment(null, part, this.selectEquipUniqueId);
		eEQUIPMENT_SLOT dressupSlot;
		var dressupMember = EquipUtil.FindDressupMember(dressupInfo, out dressupSlot);
		if (dressupMember != null)
		{
			// The other user may receive the target's dress item from dressupSlot, so that item is
			// checked against the other user first.
			if ( ! this.CheckCanEquip(dressupMember, this.targetMember.GetDressupUniqueId(dressupSlot)) )
			{
				this.UnSelectItem();
				this.UpdateEquipInfoView();
				return;
			}

			// ダイアログに対する選択を受ける前にItemのTap処理を抑止する
			this.UnsetEnabledColliders();

			var msgData = euiPartyEquipUtil.EquipMsgData.CreateChangeMsg(dressupMember, equipMode == euiPartyEquipAvaterMode.EquipViewMode.Equip);

			euiPartyEquipUtil.DialogChangeEquip(msgData, (isYes) =>
			{
				if (isYes)
				{
					if (isAccessory)
					{
						this.equipUniqueId = this.targetMember.GetDressupUniqueId(currentSlot);
					}

					// If dressupSlot is a dress-up slot of the target, the other user receives the
					// target's previous dress item; otherwise the item is just removed from them.
					if (this.targetMember.IsDressupSlot(dressupSlot))
					{
						EquipUtil.CharacterDressup(dressupMember, dressupSlot, this.equipUniqueId);
					}
					else
					{
						EquipUtil.CharacterDressupRemove(dressupMember, dressupSlot);
					}

					this.TrimAccessorySlot(dressupMember);
					// TrimAccessorySlot already ends by calling CorrectDressUpAccessorySlot, so
					// the other user's accessories are corrected twice in a row.
					this.CorrectDressUpAccessorySlot(dressupMember);
					this.UpdateFaceImage(dressupSlot, dressupMember);

					EquipUtil.CharacterDressup(targetMember, currentSlot, this.selectEquipUniqueId);
					// The avatar fade restarts right after the target's dress-up changes.
					this.AvatarChangeEquipProc();

					this.TrimAccessorySlot(targetMember);
					this.UpdateFaceImage(currentSlot, this.targetMember);
					
					dispAvatar.SetDirty();
					
					// SE 装備
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seEQUIP_SET");

					this.CurrentIconListNeedUpdate();
					this.GCRequest();
				}
				else
				{
					this.ResetEnabledColliders();
					return;
				}

				this.UnSelectItem();

				// Tap Eventの抑止を解除
				this.ResetEnabledColliders();

				this.CurrentIconListNeedUpdate();
				this.UpdateEquipInfoView();
			});

			return;
		}

		// 装備を付けていない状態
		EquipUtil.CharacterDressup(this.targetMember, currentSlot, this.selectEquipUniqueId);
		this.AvatarChangeEquipProc();
		this.TrimAccessorySlot(this.targetMember);
		this.UpdateFaceImage(currentSlot, this.targetMember);
		this.UnSelectItem();
		dispAvatar.SetDirty();

		// SE 装備
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seEQUIP_SET");

		this.CurrentIconListNeedUpdate();
		this.UpdateEquipInfoView();
		this.GCRequest();
	}

	/// <summary>装備変更（着せ替え見習い用）外しボタン選択</summary>
	/// <param name="sender">[in] 選択情報</param>
	private void OnTouchDressupOut(GameObject sender)
	{
		if ( this.targetMember == null)
		{
			return;
		}

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("EQUIP_UNEQUIP");

		eEQUIPMENT_SLOT slot = this.GetEquipmentSlot(this.tabView.currentTab);
		// For the accessory tab: if the selected item is dressed in accessory1 and accessory2
		// holds a real dress override (its id differs from the equipment there), that override
		// moves into accessory1 and accessory2 is removed instead. Otherwise the found slot itself
		// is removed.
		if (slot == eEQUIPMENT_SLOT.accessory1)
		{
			// アクセサリ１をアクセサリ２を解除する場合は特別処理
			// アクセサリー１のスロットにアクセサリー２を格納して、１を解除する
			var protecotr = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null, eEQUIPMENT_PART.accessory, this.selectEquipUniqueId);
			EquipUtil.FindDressupMember(protecotr, out slot);
			if (slot == eEQUIPMENT_SLOT.accessory1)
			{
				long accssory2Uid = this.targetMember.GetDressupUniqueId(eEQUIPMENT_SLOT.accessory2);
				if (accssory2Uid != this.targetMember.GetEquipmentUniqueId(eEQUIPMENT_SLOT.accessory2))
				{
					EquipUtil.CharacterDressup(this.targetMember, eEQUIPMENT_SLOT.accessory1, accssory2Uid);

					// 後の処理共通化のため
					slot = eEQUIPMENT_SLOT.accessory2;
				}
			}
		}

		EquipUtil.CharacterDressupRemove(this.targetMember, slot);
		this.CorrectDressUpAccessorySlot(this.targetMember);
		// As in OnTouchEquipOut, the dress-up accessories are rearranged after the removal and the
		// face image is refreshed without a slot filter.
		this.targetMember.UpdateFaceImage();
		dispAvatar.SetDirty();

		this.UnSelectItem();

		this.CurrentIconListNeedUpdate();
		this.UpdateEquipInfoView();
	}

	/// <summary>リスト項目選択（方側限定）</summary>
	/// <param name="sender">[in] 選択情報</param>
	private void OnTouchDressupListNone(GameObject sender)
	{
		// Handles the list's remove button, which is wired only on the dress-up head list. A
		// second tap while the remove cursor is shown clears the selection.
		eEQUIPMENT_SLOT slot = this.GetEquipmentSlot(this.tabView.currentTab);
		long uniqueId = Equip.GetNoneUniqueId(slot);

		var btn = euiPartyEquipMainUI.Button.DressUp;
		if (this.IsVisibleCurrentListNoneCursor())
		{
			// はずしたら選択解除
			this.UnSelectItem();
		}
		else
		{
			// DressDown is offered when the slot is a dress-up slot and it is currently empty or
			// counted as naked; otherwise the button stays DressUp.
			if (this.targetMember.IsDressupSlot(slot))
			{
				if (this.IsNoneEquip(this.equipUniqueId) || this.targetMember.IsNakedDressupSlot(slot))
				{
					btn = euiPartyEquipMainUI.Button.DressDown;
				}
			}

			if (this.equipMainUI != null)
			{
				this.equipMainUI.SetupDressUpButton(btn, true);
			}
			
			// The slot's none id becomes the selection, and the remove cursor is shown instead of
			// an icon cursor.
			this.selectEquipUniqueId = uniqueId;
			this.ItemSelect(null, true);
		}

		this.UpdateEquipInfoView();
	}

	/// <summary>リストアイテムの選択</summary>
	/// <param name="selector">[in] 選択アイテム情報</param>
	/// <param name="removeCursor"># 装備外し用の選択状態にする</param>
	private void ItemSelect(euiIconItem selector, bool removeCursor)
	{
		// A null selector resets the icon cursor, and removeCursor shows or hides the remove
		// button cursor.
		this.SetCursorSelectCurrentList(selector, removeCursor);
	}

	/// <summary>その他アイテム選択用選択状態（装備，武器説明用）解除する</summary>
	private void ItemSelectNone()
	{
		// Clears both the list cursor and the weapon skill comparison in one call.
		this.ItemSelect(null, false);
		if (this.weaponSkillInfoView != null)
		{
			this.weaponSkillInfoView.selectInfo = null;
		}
	}

	/// <summary>リスト項目選択を解除する</summary>
	private void UnSelectItem()
	{
		// The none id depends on the current tab's part, so clearing the selection uses that
		// part's value rather than 0.
		this.selectEquipUniqueId = this.GetNoneUniqueId();
		this.ItemSelectNone();
	}

	/// <summary>指定タブの装備なしUniqueIDを返す</summary>
	/// <returns>なし状態のユニークID</returns>
	private long GetNoneUniqueId()
	{
		// Both helpers read tabView.currentTab, so they need Initialize to have assigned tabView.
		return Equip.GetNoneUniqueId(this.GetEquipmentPart(this.tabView.currentTab));
	}

	/// <summary>なし状態のユニークIDか返す</summary>
	/// <param name="uniqueId">[in] 削除状態を判定するユニークID</param>
	/// <returns>削除状態のユニークIDかを返す（true:削除状態）</returns>
	private bool IsNoneEquip(long uniqueId)
	{
		return Equip.IsNone(this.GetEquipmentPart(this.tabView.currentTab), uniqueId);
	}

	/// <summary>キャラアイコン更新</summary>
	private void UpdateFaceImage(eEQUIPMENT_SLOT slot, entityMember member)
	{
		if (member == null)
		{
			return;
		}

		// 見た目と等しいスロットが普通装備の時だけ見た目が変わる
		if ((this.equipMode == EquipViewMode.Equip) && member.IsDressupSlot(slot))
		{
			return;
		}

		// 取得可能なスロットじゃない場合は相手にしない（アイコンでは装飾品が見えないため）
		if ( ! entityMember.IsCaptureEquipment(slot))
		{
			return;
		}

		member.UpdateFaceImage();
	}

	/// <summary>装備可能かをゲームユーザ以外もOKで判定する</summary>
	/// <param name="uniqueId">[in] 判定するユニークID</param>
	/// <returns>判定結果</returns>
	private bool CheckCanEquip(long uniqueId)
	{
		// Checks the selection against the current target member.
		return CheckCanEquip(targetMember, uniqueId);
	}

	/// <summary>装備可能かをゲームユーザ以外もOKで判定する</summary>
	/// <param name="uniqueId">[in] 判定するユニークID</param>
	/// <returns>判定結果</returns>
	private bool CheckCanEquip(entityMember target, long uniqueId)
	{
		// A none id always passes. Otherwise the item is looked up in the weapon table on the
		// weapon tab and in the protector table for the tab's part; on failure the cannot-equip
		// dialog for target is shown before returning false.
		if (target == null)
		{
			return false;
		}

		bool canCharacterEquip = true;
		bool isWeapon = this.tabView.currentTab == EquipTabView.TabType.WEAPON;
		if ( ! this.IsNoneEquip(uniqueId))
		{
			var targetInfo = isWeapon ? SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(null, uniqueId) : SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null, this.GetEquipmentPart(this.tabView.currentTab), uniqueId);
			var character = target;

			if ( ! character.CanEquipment(targetInfo))
			{
				canCharacterEquip = false;
			}
		}

		if ( ! canCharacterEquip)
		{
			euiPartyEquipUtil.DialogCantEquip(target);
			return false;
		}

		return true;
	}

	#region リストの可視化処理

	/// <summary>現状のアイコンリストを画面更新を許可する</summary>
	private void CurrentIconListNeedUpdate()
	{
		this.currentIconListNeedUpdate = true;
	}

	/// <summary>アイテムリスト生成</summary>
	/// <param name="type">[in] アイコンリストタイプ</param>
	[System.Diagnostics.Conditional("USE_CONSTRACT_ITEM_LIST_IF_NEED")]
	private void ConstractItemList(EquipIconListType type, OnLoadedItemListAction action)
	{
		// The define at the top of this file keeps calls to this method compiled. Support mode
		// builds no lists. An existing list returns without calling action, so
		// SwitchCurrentIconList handles that case itself.
		if (this.equipMode == EquipViewMode.Support)
		{
			return;
		}

		if (this.equipIconListTable == null)
		{
			// Creating a fresh table also drops the reference to the visible list, which belonged
			// to the discarded table.
			this.equipIconListTable = new Dictionary<EquipIconListType, euiEquipIconList>();
			this.visibleIconList = null;
		}

		if (this.HasListItemistInstance(type))
		{
			return;
		}

		this.StartConstractItemListAndInitialize(type, action);
	}

	[System.Diagnostics.Conditional("USE_CONSTRACT_ITEM_LIST_IF_NEED")]
	private void StartConstractItemListAndInitialize(euiPartyEquipAvaterMode.EquipIconListType type, OnLoadedItemListAction action)
	{
		// Stops a build that is still waiting, so only the latest request's callback runs.
		this.StopConstractItemListAndInitialize();

		this.doConstractItemListAndInitialize_ 
			= this.DoConstractItemListAndInitialize(type, action);
		CoroutineMng.Start(this.doConstractItemListAndInitialize_);
	}

	[System.Diagnostics.Conditional("USE_CONSTRACT_ITEM_LIST_IF_NEED")]
	private void StopConstractItemListAndInitialize()
	{
		// Nothing to stop when no build is pending.
		if (this.doConstractItemListAndInitialize_ == null)
		{
			return;
		}

		CoroutineMng.Stop(this.doConstractItemListAndInitialize_);
		this.doConstractItemListAndInitialize_ = null;
	}

	private IEnumerator DoConstractItemListAndInitialize(euiPartyEquipAvaterMode.EquipIconListType type, OnLoadedItemListAction action)
	{
		float listWidth = 530f;
		float listHeight = 0f;
		float listY = 0f;
		eSORTSCENE sortScene = eSORTSCENE.PLAYER_WEPON_SORT;
		bool isWeapon = this.IconListTypeIsWeapon(type);
		bool isDressupView = this.equipMode == EquipViewMode.DressUp;
		
		if (isWeapon)
		{
			sortScene = eSORTSCENE.PLAYER_WEPON_SORT;
		}
		else
		{
			sortScene = eSORTSCENE.PLAYER_EQUIP_SORT;
		}

		// The list takes the helper's window height minus 10 and a fixed width of 530.
		listHeight = this.fullScreenHelper.WindowSize.y - 10f;

		// Half the screen height in UI units minus half the list height aligns the list's top with
		// the screen top; the header, the tab bar and the avatar space (150 plus 0) then push it
		// down, and a small term scaled by the screen raises it again.
		listY = this.fullScreenHelper.ScreenNow.y / this.fullScreenHelper.ScaleMin / 2f - listHeight / 2f
			- euiPartyEquipMainUI.HOME_EQUIP_UI_HEADER_HEIGHT
			- euiPartyEquipMainUI.HOME_EQUIP_UI_HEADER_TAB_HEIGHT
			- this.AVATER_VIEW_SPACE
			- this.AVATER_VIEW_SPACE_MARGIN
			+ 3f / this.fullScreenHelper.ScreenScale.y; // リストの下部分が隠れちゃうので ※原因不明だが丁度良いところなので、調整値入れてる

		// Each list is its own scene, 100 render-queue steps above this scene's queue, and is
		// named after its type.
		var listScene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiEquipIconList>(this.m_renderQueue + 100);
		listScene.name = string.Format("euiPartyEquip{0}ItemList", type.ToString());
		if (isWeapon)
		{
			listScene.SetWeaponListRectInfo(listWidth, listHeight, listY);
		}
		else
		{
			listScene.SetProtectorListRectInfo(listWidth, listHeight, listY);
		}
		listScene.m_category = this.GetEquipmentPart(type);
		listScene.SetSortScene(sortScene);
		listScene.m_isChara = true;
		listScene.m_isDark = true;
		listScene.dispSelectCount = -1;
		listScene.m_useSort = true;
		listScene.m_dispSexOnlyEquip = true;
		listScene.ChangeLoadPriority(20);
		listScene.EquipMemberNumber = this.targetMember.partyorder;
		listScene.SetTouchEventInfo(this.OnTouchListItem);
		// Only the head list in DressUp gets the remove button, wired to OnTouchDressupListNone.
		if (isDressupView && type == euiPartyEquipAvaterMode.EquipIconListType.HEAD)
		{
			listScene.dispRemoveBtn = true;
			listScene.msgRemoveBtn = "SYS_DRESSUP_NAKED";
			listScene.cbTouchRemove = this.OnTouchDressupListNone;
		}
		// The list is started hidden; SwitchIconListAction shows it when it becomes the current
		// list.
		listScene.StartScene();

		listScene.DispOff();

		// The list is registered before the wait, so a second request for the same type finds it
		// and does not build another.
		this.equipIconListTable.Add(type, listScene);

		#region 装備一覧画面にのみ現れる専用のフィルター
		// The filters act on whichever of the weapon and accessory lists exist at this point, so
		// each dress-up build installs them on those lists again.
		if (isDressupView) 
		{
			AddWeaponFilter();
			AddViewableAccessoryFilter();
		}
		#endregion

		yield return this.WaitEquipIconListLoad();

		// The callback runs only after the wait, so SwitchIconListAction receives a started list.
		action(type, listScene);

		doConstractItemListAndInitialize_ = null;
	}

	private void AddViewableAccessoryFilter() 
	{
		euiEquipIconList list;
		if (this.equipIconListTable.TryGetValue(euiPartyEquipAvaterMode.EquipIconListType.ACCESSORY, out list))
		{
			// Accessories without a model are left out of the dress-up list, so only items that
			// show up on the avatar are offered.
			list.m_cbAddCheck = (listItemInfo) =>
			{
				var isModelEquip = listItemInfo.HasModel();
				return isModelEquip == true; // モデルがあるもののみ表示する
			};

			// The empty-list message is chosen from the count at the time the filter is installed.
			if (list.GetHaveCount() == 0)
			{
				list.m_msgNothing = "SYS_DRESSUP_NOTHING_ACCESSORY";
			}
		}
	}

	private void AddWeaponFilter()
	{
		// The weapon is read when the filter is installed, so only weapons of the target's current
		// weapon category pass. With no weapon, every item is rejected and the no-weapon message
		// is shown.
		var Weapon = this.targetMember.GetWeapon();
		euiEquipIconList list;
		if (this.equipIconListTable.TryGetValue(euiPartyEquipAvaterMode.EquipIconListType.WEAPON, out list))
		{
			list.m_cbAddCheck = (listItemInfo) =>
			{
				if (Weapon != null)
					return listItemInfo.mEquipment.category == Weapon.category;
				else
					return false;
			};

			if (Weapon == null)
			{
				list.m_msgNothing = "SYS_DRESSUP_NONEQUIP_WEAPON";
			}
		}
	}
	
	private bool IconListTypeIsWeapon(euiPartyEquipAvaterMode.EquipIconListType type)
	{
		return type == euiPartyEquipAvaterMode.EquipIconListType.WEAPON;
	}

	private bool HasListItemistInstance(euiPartyEquipAvaterMode.EquipIconListType type)
	{
		if (this.equipIconListTable == null)
		{
			return false;
		}

		return this.equipIconListTable.ContainsKey(type);
	}

	private void DispCurrentIconList(bool visible)
	{
		// Shows or hides the current list; nothing happens when no list is visible.
		if (this.visibleIconList != null)
		{
			if (visible)
			{
				this.visibleIconList.Disp();
			}
			else
			{
				this.visibleIconList.DispOff();
			}
		}
	}

	private void UpdateCurrentIconList()
	{
		// Runs only after CurrentIconListNeedUpdate, then clears the flag, so repeated
		// UpdateEquipInfoView calls redraw the icons only once per change.
		if (!this.currentIconListNeedUpdate)
		{
			return;
		}

		this.currentIconListNeedUpdate = false;
		this.UpdateListIconStatus(this.visibleIconList);
	}

	private void UpdateListIconStatus(euiEquipIconList list)
	{
		if (list == null)
		{
			return;
		}

		// Pushes the target's party order into the list and into every displayed icon, then
		// redraws each icon panel, so the markers follow the current member.
		list.EquipMemberNumber = this.targetMember.partyorder;
		list.ActionToAllDispIcon(
			(info, flag) =>
			{
				info.dispSetting.EquipMemberNumber = this.targetMember.partyorder;
				info.UpdateIconPanel(true);
			});
	}

	/// <summary>現リスト画面の選択解除する</summary>
	private void ResetCursorSelectCurrentList()
	{
		// Clears the cursor on the visible list, if there is one.
		if (this.visibleIconList != null)
		{
			this.visibleIconList.ResetCursorSelect();
		}
	}

	/// <summary>現リスト画面から指定に選択する</summary>
	/// <param name="selector">[in] 選択アイテム</param>
	private void SetCursorSelectCurrentList(euiIconItem selector, bool removeCursor)
	{
		if (this.visibleIconList == null)
		{
			return;
		}

		if (selector == null)
		{
			// A null selector clears the icon cursor; otherwise the cursor moves to the icon's
			// equipment. In both cases the remove cursor is set from removeCursor.
			this.visibleIconList.ResetCursorSelect();
		}
		else
		{
			this.visibleIconList.OnTouchIconCursorSelect(selector.GetInfoEquip);
		}

		this.visibleIconList.SetCursorRemoveBtn(removeCursor);
	}

	/// <summary>カーソルが表示中かを返す</summary>
	/// <returns>true:表示中</returns>
	private bool IsVisibleCurrentListCursor()
	{
		// Returns true when a visible list has at least one selected icon.
		if (this.visibleIconList == null)
		{
			return false;
		}

		if (this.visibleIconList.iconSelectCount == 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>「なし」カーソルが表示中かを返す</summary>
	/// <returns>true:表示中</returns>
	private bool IsVisibleCurrentListNoneCursor()
	{
		// Reports whether the remove cursor is shown on the visible list; with no visible list it
		// returns false.
		if (this.visibleIconList == null)
		{
			return false;
		}

		return this.visibleIconList.IsDispCursorRemoveBtn();
	}

	/// <summary>アイコンリストの切り替え</summary>
	/// <param name="type">[in] 切り替えたいアイコンが所属しているリストタイプ</param>
	private void SwitchCurrentIconList(EquipIconListType type)
	{
		// A missing list is built asynchronously and becomes current once it has loaded; an
		// existing list becomes current immediately.
		if (!this.HasListItemistInstance(type))
		{
			this.ConstractItemList(type, this.SwitchIconListAction);
		}
		else
		{
			euiEquipIconList list;
			if (this.equipIconListTable.TryGetValue(type, out list))
			{
				this.SwitchIconListAction(type, list);
			}
		}
	}

	/// <summary>アイコンリストでの切り替え処理</summary>
	/// <param name="type">[in] 切り替え先のアイコンリストタイプ</param>
	/// <param name="list">[in] 切り替え先のアイコンリストのインスタンス</param>
	private void SwitchIconListAction(euiPartyEquipAvaterMode.EquipIconListType type , euiEquipIconList list)
	{
		// Switching to the list already shown does nothing, so the footer is not rebuilt without
		// need.
		if (this.visibleIconList == list)
		{
			return;
		}

		if (this.visibleIconList != null)
		{
			// The outgoing list drops to load priority 40 and is hidden, and the incoming list
			// gets 20. The incoming list is refreshed and shown only while the scene is visible;
			// otherwise DoDisp shows it later.
			this.visibleIconList.ChangeLoadPriority(40);
			this.visibleIconList.DispOff();
		}

		if (m_visible)
		{
			list.ChangeLoadPriority(20);
			list.EquipMemberNumber = this.targetMember.partyorder;
			list.StartUpdateItemList();
			list.Disp();
		}

		this.visibleIconList = list;

		// The footer is rebuilt for the new list: the weapon list alone, or every built protector
		// list.
		if (this.IconListTypeIsWeapon(type))
		{
			this.SetupFooterToWeaponList();
		}
		else
		{
			this.SetupFooterToProtectorList();
		}
	}

	private euiEquipIconList[] GetAllIconListArray()
	{
		// Returns an empty array when no table exists; otherwise a new array holding the lists,
		// independent of later changes to the table.
		if (this.equipIconListTable == null)
		{
			return new euiEquipIconList[] { };
		}

		var list = new List<euiEquipIconList>(this.equipIconListTable.Values);
		return list.ToArray();
	}

	/// <summary>アイテム可視リストを取得する</summary>
	/// <param name="type">[in] アイコンリストタイプ</param>
	/// <returns>存在する場合は、アイテム可視リストのインスタンスを返す。</returns>
	public euiEquipIconList GetEquipIconList(EquipIconListType type)
	{
		// Returns null when the table does not exist or the type has not been built yet.
		if (this.equipIconListTable == null)
		{
			return null;
		}

		if (!this.HasListItemistInstance(type))
		{
			return null;
		}

		return this.equipIconListTable[type];
	}
	
	private UnityEngine.YieldInstruction WaitEquipIconListLoad()
	{
		// With no table this returns null, which a yield treats as a one-frame wait.
		if (this.equipIconListTable == null)
		{
			return null;
		}

		return this.StartCoroutine(this.DoWaitEquipIconListLoad());
	}

	private IEnumerator DoWaitEquipIconListLoad()
	{
		// For each list found not yet initialized when reached, this yields one frame and moves on
		// without checking that list again.
		foreach (var pair in this.equipIconListTable)
		{
			if(!pair.Value.isInit)
			{
				yield return 0;
			}
		}
	}

	private void UpdateAllIconList()
	{
		if (this.equipIconListTable == null)
		{
			return;
		}

		// Re-runs the item update on every built list, visible or not, so filters installed since
		// the last update take effect.
		foreach (var pair in this.equipIconListTable)
		{
			pair.Value.StartUpdateItemList();
		}
	}

	private void UnloadAllIconList()
	{
		if (this.equipIconListTable == null)
		{
			return;
		}

		// Ends every list scene and discards the table and the visible list; the next
		// ConstractItemList call creates a new table.
		foreach (var pair in this.equipIconListTable)
		{
			pair.Value.EndScene();
		}

		this.equipIconListTable.Clear();
		this.equipIconListTable = null;
		this.visibleIconList = null;
	}
	#endregion

	#region 種類変換共通処理


	/// <summary>Tab種別 ⇔ 装備アイテム種類の変換</summary>
	/// <param name="type">[in] 判定するタブ種類</param>
	/// <returns>アイテムの種類</returns>
	private eEQUIPMENT_SLOT GetEquipmentSlot(EquipTabView.TabType type)
	{
		// The accessory tab maps to accessory1; any tab type not listed falls back to head, which
		// the three mappings below also do.
		switch (type)
		{
			case EquipTabView.TabType.WEAPON:
				return eEQUIPMENT_SLOT.weapon;

			case EquipTabView.TabType.HEAD:
				return eEQUIPMENT_SLOT.head;

			case EquipTabView.TabType.UPBODY:
				return eEQUIPMENT_SLOT.upbody;

			case EquipTabView.TabType.LOWBODY:
				return eEQUIPMENT_SLOT.lowbody;

			case EquipTabView.TabType.SHIELD:
				return eEQUIPMENT_SLOT.shield;

			case EquipTabView.TabType.ACCESSORY:
				return eEQUIPMENT_SLOT.accessory1;

			default:
				break;
		}

		return eEQUIPMENT_SLOT.head;
	}

	/// <summary>装備種別変更（Tab種別から固有装備タイプへの変換）</summary>
	/// <param name="type">[in] 装備種別情報</param>
	/// <returns>固有装備タイプ</returns>
	private eEQUIPMENT_PART GetEquipmentPart(EquipTabView.TabType type)
	{
		switch (type)
		{
			case EquipTabView.TabType.WEAPON:
				return eEQUIPMENT_PART.weapon;

			case EquipTabView.TabType.HEAD:
				return eEQUIPMENT_PART.head;

			case EquipTabView.TabType.UPBODY:
				return eEQUIPMENT_PART.upbody;

			case EquipTabView.TabType.LOWBODY:
				return eEQUIPMENT_PART.lowbody;

			case EquipTabView.TabType.SHIELD:
				return eEQUIPMENT_PART.shield;

			case EquipTabView.TabType.ACCESSORY:
				return eEQUIPMENT_PART.accessory;

			default:
				break;
		}

		return eEQUIPMENT_PART.head;
	}

	/// <summary>装備種別変更（EquipIconListType種別から装備パーツへの変換）</summary>
	/// <param name="type">[in] 装備種別情報</param>
	/// <returns>変換した後の種別情報</returns>
	private eEQUIPMENT_PART GetEquipmentPart(euiPartyEquipAvaterMode.EquipIconListType type)
	{
		switch (type)
		{
			case euiPartyEquipAvaterMode.EquipIconListType.WEAPON:
				return eEQUIPMENT_PART.weapon;

			case euiPartyEquipAvaterMode.EquipIconListType.HEAD:
				return eEQUIPMENT_PART.head;

			case euiPartyEquipAvaterMode.EquipIconListType.UPBODY:
				return eEQUIPMENT_PART.upbody;

			case euiPartyEquipAvaterMode.EquipIconListType.LOWBODY:
				return eEQUIPMENT_PART.lowbody;

			case euiPartyEquipAvaterMode.EquipIconListType.SHIELD:
				return eEQUIPMENT_PART.shield;

			case euiPartyEquipAvaterMode.EquipIconListType.ACCESSORY:
				// Both accessory list types map to the single accessory part, so both look items
				// up in the same pool.
				return eEQUIPMENT_PART.accessory;
			case euiPartyEquipAvaterMode.EquipIconListType.ACCESSORY_2:
				return eEQUIPMENT_PART.accessory;

			default:
				break;
		}

		return eEQUIPMENT_PART.head;
	}

	/// <summary>装備種別変更（装備スロットから装備パーツへの変換）</summary>
	/// <param name="slot">[in] 装備スロット</param>
	/// <returns>変換した後の種別情報</returns>
	private eEQUIPMENT_PART GetEquipmentPart(eEQUIPMENT_SLOT slot)
	{
		// The second accessory part is folded into accessory, matching the list mapping above.
		eEQUIPMENT_PART part = Equip.SlotToPart(slot);
		return (part == eEQUIPMENT_PART.accessory_2 ? eEQUIPMENT_PART.accessory : part);
	}

	/// <summary>装備アイテム種類変更（Tab種別 ⇔ 機能Category変換）</summary>
	/// <param name="type">[in] 装備種別情報</param>
	/// <returns>装備アイテムの種類</returns>
	private euiPartyEquipAvaterMode.EquipIconListType GetCategory(EquipTabView.TabType type)
	{
		switch (type)
		{
			case EquipTabView.TabType.WEAPON:
				return euiPartyEquipAvaterMode.EquipIconListType.WEAPON;

			case EquipTabView.TabType.HEAD:
				return euiPartyEquipAvaterMode.EquipIconListType.HEAD;

			case EquipTabView.TabType.UPBODY:
				return euiPartyEquipAvaterMode.EquipIconListType.UPBODY;

			case EquipTabView.TabType.LOWBODY:
				return euiPartyEquipAvaterMode.EquipIconListType.LOWBODY;

			case EquipTabView.TabType.SHIELD:
				return euiPartyEquipAvaterMode.EquipIconListType.SHIELD;

			case EquipTabView.TabType.ACCESSORY:
				return euiPartyEquipAvaterMode.EquipIconListType.ACCESSORY;

			default:
				break;
		}

		return euiPartyEquipAvaterMode.EquipIconListType.HEAD;
	}

	private void SetupFooterToWeaponList()
	{
		if (this.equipMainUI == null)
		{
			return;
		}

		if (this.equipIconListTable == null)
		{
			return;
		}

		// The weapon footer targets only the weapon list, which may be null if it has not been
		// built.
		this.equipMainUI.InitializeListFooterTargets(
			new euiEquipIconList[] 
			{
				this.GetEquipIconList(euiPartyEquipAvaterMode.EquipIconListType.WEAPON),
			});
	}

	private void SetupFooterToProtectorList()
	{
		if (this.equipMainUI == null)
		{
			return;
		}

		if (this.equipIconListTable == null)
		{
			return;
		}

		// The array has 6 entries indexed by list type, and types not yet built stay null.
		// Example: with only HEAD built, index 0 holds the head list and indexes 1 to 5 are null.
		var protectors = new euiEquipIconList[(int)euiPartyEquipAvaterMode.EquipIconListType.PROTECTOR_ALL_NUM];
		euiEquipIconList getList = null;
		for
		(
			var type = euiPartyEquipAvaterMode.EquipIconListType.HEAD;
			type < euiPartyEquipAvaterMode.EquipIconListType.PROTECTOR_ALL_NUM;
			++type
		)
		{
			if (this.equipIconListTable.TryGetValue(type, out getList))
			{
				protectors[(int)type] = getList;
			}
			else
			{
				protectors[(int)type] = null;
			}
		}
		getList = null;

		this.equipMainUI.InitializeListFooterTargets(protectors);
	}

	#endregion

	#endregion

	#region 使用者情報管理
	/// <summary>初回の情報を格納しておく</summary>
	private void StoreCharacterEquipInfos() 
	{
		// The table is created once. Members already stored keep their first snapshot, so a later
		// call cannot hide changes made earlier in the scene.
		if (this.characterEquipInfoTable == null)
		{
			this.characterEquipInfoTable = new Dictionary<long, CharacterEquipInfo>();
		}

		// 初回の情報を保管しておく
		for (int ii = 1; ii <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; ++ii)
		{
			// Empty party positions are skipped, so the table holds only members present when the
			// scene starts.
			var member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, ii);
			if (member == null)
			{
				continue;
			}

			if (!this.characterEquipInfoTable.ContainsKey(member.characterId))
			{
				this.characterEquipInfoTable.Add(member.characterId, new CharacterEquipInfo(member));
			}
		}
	}

	/// <summary>キャラクターの装備変更情報をサーバに送る</summary>
	private void SendCharacterEquipChanges()
	{
		// Takes a fresh snapshot of every present member and compares it with the stored one;
		// comparing stops after the first difference, and members missing from the table are not
		// compared.
		var list = new List<CharacterEquipInfo>();
		var memberEquipInfo = new CharacterEquipInfo();
		var isDiffData = false;

		for (int ii = 1; ii <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; ++ii)
		{
			var member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, ii);
			if (member == null)
			{
				continue;
			}

			var info = new CharacterEquipInfo(member);
			if (this.characterEquipInfoTable != null && !isDiffData)
			{
				if (this.characterEquipInfoTable.TryGetValue(member.characterId, out memberEquipInfo))
				{
					if (!memberEquipInfo.Compare(info))
					{
						isDiffData = true;
					}
				}
			}

			// Every present member is added whether or not it changed, so the server receives the
			// whole party.
			list.Add(new CharacterEquipInfo(member));
		}

		if (!isDiffData)
		{
			return;
		}

		// The request needs at least three members and sends only the first three. Example: with
		// three members and only the second one changed, isDiffData is true and all three are
		// sent.
		if (list.Count < 3)
		{
			return;
		}

		SingletonMonoBehaviour<SessionMng>.instance.CharacterChangeEquip(
			null,
			list[0].CreateSendData(),
			list[1].CreateSendData(),
			list[2].CreateSendData());
	}

	#endregion

	#region アバター更新関連

	/// <summary>アバター視点の設定を変更する</summary>
	/// <param name="mode">[in] アバター視点</param>
	private void ChangeAvatarViewMode(AvatarViewMode mode)
	{
		// A request for the current mode does nothing; otherwise the last order is reset so the
		// view is requested again even for the same member.
		if (this.avatarViewCurrentMode == mode)
		{
			return;
		}

		this.avatarViewCurrentMode = mode;
		this.avatarViewLastSetMemberOrder = -1;
		this.UpdateAvatarViewMode(this.targetMember);
	}

	/// <summary>アバターの装備を変更する</summary>
	/// <param name="member">[in] 変更対象のメンバー</param>
	private void ChangeAvatarViewEquipment(entityMember member)
	{
		// Resetting the last order makes the following call request the avatar view again for the
		// same target.
		this.avatarViewLastSetMemberOrder = -1;
		this.UpdateAvatarViewMode(member);
	}

	/// <summary>アバター視点の設定を変更する</summary>
	/// <param name="member">[in] 変更対象のメンバー</param>
	private void UpdateAvatarViewMode(entityMember member)
	{
		if (member == null)
		{
			return;
		}

		// Only the target member is deduplicated by party order; any other member always passes.
		if (member == this.targetMember)
		{
			if (this.avatarViewLastSetMemberOrder == member.partyorder)
			{
				return;
			}

			this.avatarViewLastSetMemberOrder = member.partyorder;
		}

		if (this.lastSetAvatarViewModeTable == null)
		{
			this.lastSetAvatarViewModeTable = new Dictionary<int, AvatarViewMode>();
		}

		// 常に更新する(Forceみたいな引数を要求する関数作りたくない)
		this.lastSetAvatarViewModeTable[this.targetMember.partyorder] = this.avatarViewCurrentMode;

		if (this.avatarViewCurrentMode == AvatarViewMode.Default)
		{
			this.targetMember.RequestDefaultAvatarView();
		}
		else if (this.avatarViewCurrentMode == AvatarViewMode.Equipment)
		{
			this.targetMember.RequestEquipmentAvatarView();
		}

		this.AvatarChangeEquipProc();
	}

	/// <summary>アバター視点の設定を戻す</summary>
	private void RevertAvatarViewMode()
	{
		if (this.lastSetAvatarViewModeTable == null)
		{
			return;
		}

		// Only orders recorded as Equipment get the default view back; Default entries are already
		// in that state.
		foreach (var pair in this.lastSetAvatarViewModeTable)
		{
			if (pair.Value == AvatarViewMode.Equipment)
			{
				var member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, pair.Key);
				member.RequestDefaultAvatarView();
			}
		}

		this.lastSetAvatarViewModeTable.Clear();
		this.lastSetAvatarViewModeTable = null;
	}

	/// <summary>アバターの装備を変更する</summary>
	private void AvatarChangeEquipProc()
	{
		// Stops the previous fade coroutine before starting a new one, so rapid changes leave one
		// fade running, and the new index marks it as pending.
		runner.DoRequestStop(this.doAvatarEquipChangeIndex);
		this.runner.DoExec(DoAvatarChangeEquip(), out this.doAvatarEquipChangeIndex);
	}

	/// <summary>アバター装備変更時の表示切り替え</summary>
	private IEnumerator DoAvatarChangeEquip()
	{
		// 閉じようとしている時のＧＣを避ける
		yield return null;

		// The avatar is hidden at alpha 0 while it may still be rebuilding, then fetched again
		// after the first wait in case the manager replaced it.
		var avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
		if (avatar == null)
		{
			yield break;
		}

		avatar.SetFixedAlpha(0f);

		// まだ準備できてなくかつ処理も動いてない場合のみ先読みの完了を待つ
		while (!avatar.IsReady() && avatar.IsProcessing())
		{
			yield return null;
		}

		avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
		if (avatar == null)
		{
			yield break;
		}

		avatar.SetFixedAlpha(0f);
		yield return null;

		while (!avatar.IsReady() && avatar.IsProcessing())
		{
			yield return null;
		}

		// A weapon motion gets a further 0.2 seconds before the fade-in starts.
		if (avatar.HasWeaponMotion())
		{
			yield return new WaitForSeconds(0.2f);
		}

		avatar.StartFadeIn();

		// Clearing the index marks the change as finished for EquipmentAvaterIsReady.
		doAvatarEquipChangeIndex = -1;
	}

	public bool EquipmentAvaterIsReady()
	{
		// 処理中なら常にNG
		if (this.runner != null && doAvatarEquipChangeIndex >= 0)
		{
			return false;
		}

		// アバターがあって準備ができていればOK
		AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
		return avatar == null || (!avatar.IsProcessing() && avatar.IsReady());
	}

	/// <summary>
	/// ゴミ掃除街宣車
	/// 装備変更が一定回数行われたタイミングでメモリを掃除するためのGCが呼ばれる
	/// </summary>
	public void GCRequest()
	{
		// Uses EquipUIExecGCRequestCount (100) as the threshold, so every hundredth successful
		// equip or dress change triggers a full GC.
		GCRequest(EquipUIExecGCRequestCount);
	}

	/// <summary>
	/// ゴミ掃除街宣車
	/// オーバーロード: 掃除頻度
	/// </summary>
	/// <param name="execRequestCount">実行要求回数</param>
	public void GCRequest(byte execRequestCount)
	{
		// The count rises on every call and is compared with the given threshold. Example: with
		// threshold 3, the third call resets the count to 0 and runs the GC; thresholds of 0 or 1
		// run it on every call.
		this.gcRequestCount++;
		if (this.gcRequestCount < execRequestCount)
		{
			return;
		}
		else
		{
			gcRequestCount = 0;
			SystemUtil.RunFullGC();
		}
	}

	#endregion
}
