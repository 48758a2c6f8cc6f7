/*
 * Runs the job-change screen for one party member. SceneMain starts the job-list scene, loads and
 * attaches six UI prefabs, wires the buttons and sets isInit. Anything that runs earlier, such as
 * the member setter's refresh coroutine, waits for that flag. Tapping a job in the list calls
 * OnTapClassButton, which records the shown (informItem) and selected (selectedItem) jobs and
 * redraws the parameter, recommended-equipment and status views. Confirming runs DoClassChange on
 * the shared runner, which sends the request, refreshes every view and waits out the effect. The
 * "open" and "close" animation events show the sub-views and end the scene, and the static
 * ClassChange class is the outside entry point.
 */
using Earth.Util.Extentions;
using Earth.PartyUI.Extentions;

/// <summary>
/// ジョブチェンジシーン
/// </summary>
public class euiClassChange : euiScene
{
	#region Path定義



	// ジョブ確定確認ボタン.
	private const string PATH_ConfirmButton = "Offset/Button";

	// ジョブ確定確認ボタn配下のラベル.
	private const string PATH_ConfirmButtonLabel = "Offset/Button/Label";

	// EXIT（戻る）ボタン.
	private const string PATH_CloseButton = "Offset/Close_Button";

	// ジョブ名ラベル.
	private const string PATH_ClassNameLabel = "Offset/Job_Head_Info/Icon/Label";

	/// <summary>
	/// Icon node for the current job; its child Label is PATH_ClassNameLabel.
	/// </summary>
	private const string PATH_ClassIcon = "Offset/Job_Head_Info/Icon";

	// 推奨ステータス上昇装備スロット.
	private const string PATH_FavEquipRoot = "Offset/Favorite_Weapon";
	/// <summary>
	/// Relative to each WeaponN slot under PATH_FavEquipRoot, not to the main UI root.
	/// </summary>
	private const string PATH_FavEquipCategoryLabel = "Weapon_Label";

	// パラメータ情報.
	private const string PATH_ParamRoot = "Offset/Performance_Info";
	/// <summary>
	/// The four Head Label paths are relative to a HeadN node under PATH_ParamRoot; the two Offset
	/// paths are relative to the main UI root.
	/// </summary>
	private const string PATH_ParamArrow = "Head Label/Arrow1";
	private const string PATH_ParamBaseLabel = "Head Label/Num Label";
	private const string PATH_ParamDiffLabel = "Head Label/Num Label2";
	private const string PATH_ParamJobLabel = "Offset/Select_Job_Label";
	private const string PATH_ParamLevelLabel = "Offset/Lv_Label";
	private const string PATH_ParamAdditionalLevelLabel = "Offset/Lv_Label/Label";

	// 攻撃力のParamSlot.
	private const int ParamSlotAttack = 1;

	// 守備力のParmSlot.
	private const int ParamSlotDefence = 2;

	// 推奨装備のスロット最大個数.
	private const int FavEquipSlotMax = 3;
	#endregion



	#region Delegate定義

	/// <summary>
	/// ジョブ情報更新時に呼ばれるイベント.
	/// </summary>
	public System.Action<entityMember> OnUpdateClassInfo;

	/// <summary>
	/// シーン終了時に呼ばれるイベント.
	/// </summary>
	public System.Action OnCloseUIAction;
	#endregion



	#region プロパティ
	// 参照member.
	public entityMember member
	{
		// Returns null until a non-null member has been assigned.
		get { return this.member_; }
		set
		{
			// A null assignment is ignored and the previous member stays shown.
			if (value == null) { return; }

			this.member_ = value;


			// Any selection belongs to the previous member's job list, so it is dropped before the
			// views are redrawn for the new member.
			this.ClearSelectItem();

			// The order comes from the member itself, so the displayed order and member stay
			// consistent even when the setter is used directly.
			this.currentMemberOrder_ = value.partyorder;

			// Queued on the runner instead of called directly, because this setter can run before
			// SceneMain has built the views; the coroutine waits for isInit.
			this.runner.DoExec(this.DoUpdateViewStatus());
		}
	}

	/// <summary>
	/// 表示中メンバーのオーダー.
	/// </summary>
	public int currentMemberOrder
	{
		// Starts at 0 until a member is assigned.
		get { return this.currentMemberOrder_; }
		set
		{
			// Only a different order triggers a lookup. Because the backing field starts at 0,
			// assigning 0 before any member is set loads nothing.
			if (this.currentMemberOrder_ != value)
			{
				// Looked up by partyNum and order, then assigned through the member setter, which
				// clears the selection, copies partyorder back and schedules the view refresh.
				this.member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, value);
			}
		}
	}

	/// <summary>
	/// シーンのロード優先度を取得.
	/// </summary>
	public override int loadPriority { get { return 10; } }
	#endregion



	#region パブリック変数
	/// <summary>
	/// パーティ番号.
	/// </summary>
	public int partyNum = 1;
	#endregion



	/// <summary>
	/// Runs every coroutine of this scene; disposed and nulled in FinalizeScene, which stops
	/// anything still running.
	/// </summary>
	private Earth.Util.CoroutineRunner runner = new Earth.Util.CoroutineRunner();

	/// <summary>
	/// 進行中ジョブチェンジコルーチンのID
	/// </summary>
	private int classChangeCurrentId = -1;

	#region Private
	// シーンのメインとなるUI.
	private nguiObject classChangeMainUI;
	/// <summary>
	/// Root transform of the instantiated main UI, used for every PATH_ lookup that is not relative
	/// to a sub-node.
	/// </summary>
	private UnityEngine.Transform mainUIRootTrans;
	private nguiObject skillInfoUI;
	private nguiObject statusInfoUI;
	private nguiObject charaSwitchUI;
	private nguiObject tabButtonUI;
	private nguiObject skillDetailUI;

	// 今表示しているスキル情報View.
	private Earth.PartyUI.ClassChangeView.ClassSkillInfo skillInfoView;

	// ステータス情報View.
	private Earth.PartyUI.ClassChangeView.ClassStatusInfo statusInfoView;

	// キャラ選択ビュー.
	private Earth.PartyUI.EquipMainUIView.EquipChara charaSwitchView;

	// ジョブ一覧.
	private euiClassChangeList classChangeListUI;

	// 参照用パーティメンバー.
	private entityMember member_;

	// 表示中パーティメンバーのオーダー.
	private int currentMemberOrder_;

	// ParamInfoUI参照用.
	private UnityEngine.Transform paramOffsetRootTrans;

	// ジョブアイコン.
	private Earth.SpriteUtil.SpriteUseHelper iconSprite;

	// 推奨ステータス上昇装備Iコン参照用.
	private UnityEngine.Transform favEquipRootTrans;
	/// <summary>
	/// One sprite helper per recommended-equipment slot, indexed 0 to FavEquipSlotMax-1 while slots
	/// are named Weapon1 to Weapon3.
	/// </summary>
	private Earth.SpriteUtil.SpriteUseHelper[] favEquipIcons;

	// 選択中アイテム.
	private euiClassChangeItemPanel selectedItem;

	// 操作中アイテム.
	private euiClassChangeItemPanel informItem;

	// 現在のView.
	private CurrentView currentView;

	// 非表示中状態で切り替わったフラグ.
	private bool isVisibleChangeTiming;

	/// <summary>
	/// Root of the tab prefab, used for its open and close animations.
	/// </summary>
	private UnityEngine.Transform tabButtonUIRootTrans;
	/// <summary>
	/// Offset/Tab_Set under the tab root; holds the Btn_Job and Btn_Status buttons and the Tab01
	/// and Tab02 animations.
	/// </summary>
	private UnityEngine.Transform tabButtonUITabRootTrans;

	/// <summary>
	/// 今表示中の情報View.
	/// </summary>
	private enum CurrentView
	{
		/// <summary>
		/// Hide is also the field's default, so no view is shown until the "open" animation event
		/// selects SkillInfo.
		/// </summary>
		Hide = 0,  // 非表示中.
		SkillInfo, // スキル情報.
		StatusInfo, // ステータス情報.
	}
	#endregion



		#region euiScene継承
	/// <summary>
	/// シーン処理.
	/// </summary>
	protected override System.Collections.IEnumerator SceneMain()
	{
		// isInit is set only at the end of a successful run, so a later call does nothing.
		if (this.isInit) { yield break; }

		// The list scene is created and started first and gets a back reference to this scene.
		this.classChangeListUI = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiClassChangeList>(-1);
		this.classChangeListUI.mainScene = this;
		this.classChangeListUI.StartScene();

		// All six load requests are issued here; the waits below are skipped for any object
		// already loaded.
		this.classChangeMainUI = LoadObject("JobChange_UI");
		this.skillInfoUI = LoadObject("Job_Skill_Info");
		this.statusInfoUI = LoadObject("Job_Status_Info");
		this.charaSwitchUI = LoadObject("JobSelect_Chara_Sel");
		this.tabButtonUI = LoadObject("Job_Status_Tab_UI");
		this.skillDetailUI = LoadObject("Job_Skill_Detail_Btn");

		// A missing or failed object is still awaited here; errors are checked only after every
		// wait has finished.
		if (!this.classChangeMainUI.isLoaded)
		{
			yield return this.WaitLoadObject(this.classChangeMainUI);
		}

		if (!this.skillInfoUI.isLoaded)
		{
			yield return this.WaitLoadObject(this.skillInfoUI);
		}

		if (!this.statusInfoUI.isLoaded)
		{
			yield return this.WaitLoadObject(this.statusInfoUI);
		}

		if (!this.charaSwitchUI.isLoaded)
		{
			yield return this.WaitLoadObject(this.charaSwitchUI);
		}

		if (!this.tabButtonUI.isLoaded)
		{
			yield return this.WaitLoadObject(this.tabButtonUI);
		}

		if (!this.skillDetailUI.isLoaded)
		{
			yield return this.WaitLoadObject(this.skillDetailUI);
		}

		// Any failed prefab ends the scene with isInit still false, so waiting coroutines never
		// continue.
		if (this.classChangeMainUI.isError) { this.EndScene(); yield break; }
		if (this.skillInfoUI.isError) { this.EndScene(); yield break; }
		if (this.statusInfoUI.isError) { this.EndScene(); yield break; }
		if (this.charaSwitchUI.isError) { this.EndScene(); yield break; }
		if (this.tabButtonUI.isError) { this.EndScene(); yield break; }
		if (this.skillDetailUI.isError) { this.EndScene(); yield break; }


		// The same screen scale is applied to every instantiated root below.
		float uiScale = uiUtil.screenScale;

		// UIのアタッチ.
		this.mainUIRootTrans = this.classChangeMainUI.Instantiate(this.m_transform).transform;
		this.mainUIRootTrans.localScale = UnityEngine.Vector3.one * uiScale;

		// Registers the animation clips later played by DoDisp and DoDispOff.
		uiUtil.InitAnim(this.mainUIRootTrans, null, new string[]{"idle_out", "open", "close", "idle"});
		// OnAnimEvent receives the "open" and "close" tags raised by these animations.
		uiUtil.RegisterAnimCallBack(this.mainUIRootTrans, this.OnAnimEvent);

		euiButton.AddTouchEvent(this.mainUIRootTrans, PATH_ConfirmButton, this.OnTapConfirm);
		// Close uses the once variant, while confirm stays registered for repeated taps.
		euiButton.AddTouchEventOnce(this.mainUIRootTrans, PATH_CloseButton, this.OnTapClose);
		euiButton.SetBackButton(this.mainUIRootTrans, PATH_CloseButton);
		// Nothing is selected yet, so the confirm button starts in its disabled look.
		this.UpdateConfirmButtonState();


		// スキル情報UIのアタッチ.
		var skillInfo = this.skillInfoUI.Instantiate(this.m_transform).transform;
		skillInfo.localScale = UnityEngine.Vector3.one * uiScale;
		var skillDetail = this.skillDetailUI.Instantiate(this.m_transform);
		this.skillInfoView = new Earth.PartyUI.ClassChangeView.ClassSkillInfo(this, skillInfo, 5, skillDetail);
		uiUtil.SetActive(skillInfo, "Offset/Btn_Param_Change", false);


		// ステータス情報のアタッチ.
		var statusInfo = this.statusInfoUI.Instantiate(this.m_transform).transform;
		statusInfo.localScale = UnityEngine.Vector3.one * uiScale;
		this.statusInfoView = new Earth.PartyUI.ClassChangeView.ClassStatusInfo(this, statusInfo);
		uiUtil.SetActive(statusInfo, "Offset/Btn_Param_Change", false);


		// キャラ選択.
		var charaSwitch = this.charaSwitchUI.Instantiate(this.m_transform).transform;
		charaSwitch.localScale = UnityEngine.Vector3.one * uiScale;
		// The offset is in unscaled units; at a scale of 2 the view sits at (-52, 896).
		charaSwitch.localPosition = new UnityEngine.Vector2(-26, 448) * uiScale;
		this.charaSwitchView = new Earth.PartyUI.EquipMainUIView.EquipChara(this, charaSwitch, this.partyNum);
		// Character swipes come back through OnTapChangeCharaAction and reach the
		// currentMemberOrder setter.
		this.charaSwitchView.OnTapChangeCharaAction = this.OnTapChangeCharaAction;

		// Must run after mainUIRootTrans exists, because it looks up the Favorite_Weapon node
		// there.
		this.InitializeFavEquip();

		this.InitTabButton();

		// The loaded main UI object is deactivated after its instance has been created under
		// m_transform.
		uiUtil.SetActive(this.classChangeMainUI, false);

		this.isInit = true;
	}
	/// <summary>
	/// Pushes the current member into every view once initialisation is done; queued by the member
	/// setter.
	/// </summary>
	private System.Collections.IEnumerator DoUpdateViewStatus()
	{
		while (!this.isInit) { yield return 0; }


		if (this.charaSwitchView != null)
		{
			this.charaSwitchView.centerOrder = this.currentMemberOrder;
		}

		if (this.skillInfoView != null)
		{
			this.skillInfoView.SetupMemberInfo(this.member);
		}

		if (this.statusInfoView != null)
		{
			// -1 as the class means no comparison job, which matches the cleared selection.
			this.statusInfoView.DiffClassInfo(this.member, (eCLASS)(-1));
		}

		this.UpdateSelectedClassFavEquipInfo();
		this.UpdateBaseClassInfo();
		this.UpdateParamInfo();

		// The list scene is refreshed after the local views; this coroutine only continues after
		// isInit, and SceneMain has already assigned classChangeListUI by then.
		this.classChangeListUI.UpdateMemberInfo(this.member);

		this.UpdateConfirmButtonState();
	}

	/// <summary>
	/// シーン隠し処理.
	/// </summary>
	/// <param name="visible"></param>
	protected override void SetVisible(bool visible)
	{
		// Repeated requests for the same visibility are ignored, so animations and fades are not
		// restarted.
		if (this.m_visible == visible) { return; }
		this.m_visible = visible;

		if (visible)
		{
			// The open animation waits for initialisation in DoDisp, while the fade starts at
			// once.
			this.runner.DoExec(this.DoDisp());
			SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
		}
		else
		{
			// Hiding starts the close animation, whose "close" event later ends the scene.
			this.DoDispOff();
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
		}
	}
	/// <summary>
	/// Plays "open" once SceneMain has finished; the end of that animation calls OnAnimEvent with
	/// "open".
	/// </summary>
	private System.Collections.IEnumerator DoDisp()
	{
		while (!this.isInit) { yield return 0; }
		uiUtil.PlayAnim(this.mainUIRootTrans, "open");
	}
	private void DoDispOff()
	{
		// Before initialisation the animation does not exist, so no "close" event could ever end
		// the scene; it is ended directly instead.
		if (!this.isInit)
		{
			this.EndScene(); return;
		}

		this.TabButtonVisible(false);
		this.ChangeCurrentView(CurrentView.Hide);

		if (this.charaSwitchView != null)
		{
			this.charaSwitchView.active = false;
		}
		// Sub-views and the list are hidden before the main close animation starts.
		this.classChangeListUI.DispOff();

		uiUtil.PlayAnim(this.mainUIRootTrans, "close");
	}

	/// <summary>
	/// シーン終了時の処理.
	/// </summary>
	protected override void FinalizeScene()
	{
		// The close callback runs before anything is released, so it can still read this scene.
		if (this.OnCloseUIAction != null)
		{
			this.OnCloseUIAction();
		}

		// 推奨装備アイコンを開放.
		this.FinalizeFavEquip();

		// The runner is disposed before the views, which stops a running DoClassChange before the
		// objects it uses are released.
		if (this.runner != null)
		{
			// 進行中コルーチンの停止.
			this.runner.Dispose(); this.runner = null;
		}

		// アイコンを開放.
		if (this.iconSprite != null)
		{
			this.iconSprite.Dispose(); this.iconSprite = null;
		}

		if (this.skillInfoView != null)
		{
			this.skillInfoView.Dispose(); this.skillInfoView = null;
		}
		if (this.statusInfoView != null)
		{
			this.statusInfoView.Dispose(); this.statusInfoView = null;
		}

		if (this.charaSwitchView != null)
		{
			this.charaSwitchView.Dispose(); this.charaSwitchView = null;
		}

		// UnloadObject takes each field by ref.
		this.UnloadObject(ref this.classChangeMainUI);
		this.UnloadObject(ref this.skillInfoUI);
		this.UnloadObject(ref this.statusInfoUI);
		this.UnloadObject(ref this.charaSwitchUI);
		this.UnloadObject(ref this.tabButtonUI);
		this.UnloadObject(ref this.skillDetailUI);
		// The list scene was started by this scene, so it is ended here as well.
		if (this.classChangeListUI != null)
		{
			this.classChangeListUI.EndScene();
			this.classChangeListUI = null;
		}

		SystemUtil.RunFullGC();
	}
	#endregion


	#region CB
	/// <summary>
	/// 確認ボタンの状態反映.
	/// </summary>
	private void UpdateConfirmButtonState()
	{
		// The confirm button looks enabled exactly while selectedItem is set.
		var visible = this.IsSelected();
		euiButton.Set(this.mainUIRootTrans, PATH_ConfirmButton, euiButton.eType.Yellow, visible);
		euiButton.SetLabel(this.mainUIRootTrans, PATH_ConfirmButtonLabel, euiButton.eType.Yellow, visible);
	}
	private void OnTapConfirm(UnityEngine.GameObject sender)
	{
		// The button's collider stays off while the change runs and is turned back on by the
		// callback DoClassChange invokes after its effect ends.
		uiUtil.SetColliderEnabled(sender.transform, false);
		this.StartClassChange(() => { uiUtil.SetColliderEnabled(sender.transform, true); });
	}
	private void OnTapClose(UnityEngine.GameObject sender)
	{
		this.DispOff();
	}
	private void OnTapStatusInfo(UnityEngine.GameObject sender)
	{
	}
	private void OnTapSkillInfo(UnityEngine.GameObject sender)
	{
	}
	/// <summary>
	/// Triggers the currentMemberOrder setter, which loads the other member only if the order
	/// changed.
	/// </summary>
	private void OnTapChangeCharaAction(int newOrder)
	{
		// 他のキャラに変更.
		this.currentMemberOrder = newOrder;
	}

	/// <summary>
	/// アニメーションイベント受取り口.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="tag"></param>
	private void OnAnimEvent(UnityEngine.GameObject sender, string tag)
	{
		// Content appears only after the open animation ends: the job list, the tabs, the skill
		// view (the default tab) and the character switcher.
		if (tag == "open")
		{
			this.classChangeListUI.Disp();
			this.TabButtonVisible(true);
			this.ChangeCurrentView(CurrentView.SkillInfo);
			if (this.charaSwitchView != null)
			{
				this.charaSwitchView.active = true;
			}
		}
		else if (tag == "close")
		{
			// The close animation triggered by DoDispOff ends the scene here, which leads to
			// FinalizeScene.
			this.EndScene();
		}
	}
	#endregion



	#region ジョブチェンジ制御
	/// <summary>
	/// ジョブチェンジ開始処理.
	/// </summary>
	/// <param name="OnEndEffect">エフェクト部終了時</param>
	private void StartClassChange(System.Action OnEndEffect)
	{
		// Nothing is started without a selection.
		if (this.selectedItem == null) { return; }

		// The running coroutine's id is stored in classChangeCurrentId, which IsClassChanging
		// reads.
		this.runner.DoExec(this.DoClassChange(OnEndEffect), out this.classChangeCurrentId);
	}

	/// <summary>
	/// Runs one job change: waits for the tutorial flag, requests the change, clears the selection,
	/// refreshes every view from this.member, notifies OnUpdateClassInfo, plays the effect and
	/// waits for it, then calls OnEndEffect and clears the id.
	/// </summary>
	private System.Collections.IEnumerator DoClassChange(System.Action OnEndEffect)
	{
		// チュートリアル待ち.
		while (SingletonMonoBehaviour<euiSceneMng>.instance.HomeClassChangeTutorialWait)
		{
			yield return 0;
		}

		// サーバーにリクエスト.
		SessionAPI.Regular.ClassChange(this.member, this.selectedItem.classValue);

		// 情報のクリア.
		this.ClearSelectItem();

		// ジョブリストにパーティ情報を反映.
		this.classChangeListUI.UpdateMemberInfo(this.member);

		if (this.skillInfoView != null)
		{
			// スキル情報のセットアップ.
			this.skillInfoView.SetupMemberInfo(this.member);
		}
		if (this.statusInfoView != null)
		{
			this.statusInfoView.DiffClassInfo(this.member, (eCLASS)(-1));
		}

		// ジョブ表示の更新.
		this.UpdateBaseClassInfo();
		this.UpdateSelectedClassFavEquipInfo();
		this.UpdateParamInfo();

		if (this.OnUpdateClassInfo != null)
		{
			this.OnUpdateClassInfo(this.member);
		}

		// 決定ボタンの更新.
		this.UpdateConfirmButtonState();

		// キャラ情報などを最新にする.
		if (this.currentMemberOrder == 1)
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.PreRequestFriendList(false);
		}

		// ジョブ変更エフェクトの開始.
		if (SingletonMonoBehaviour<euiSceneMng>.instance.HomeClassChangeTutorialMode)
		{
			Earth.PartyUI.ClassChangeEffect.PlayForTutorial(this.currentMemberOrder, this.member.classid, null);
		}
		else
		{
			Earth.PartyUI.ClassChangeEffect.Play(currentMemberOrder, this.member.classid, null);
		}

		// エフェクト終了待ち.
		while (Earth.PartyUI.ClassChangeEffect.IsActive())
		{
			yield return 0;
		}

		// ジョブエフェクト終了を通知
		if (OnEndEffect != null)
		{
			OnEndEffect();
		}

		// Reset only after the effect and callback, so IsClassChanging stays true for the whole
		// effect.
		this.classChangeCurrentId = -1;

		yield break;
	}

	/// <summary>
	/// ジョブチェンジ中かどうか.
	/// </summary>
	/// <returns>true:ジョブチェンジ中</returns>
	public bool IsClassChanging()
	{
		// True from DoExec until the end of DoClassChange.
		return this.classChangeCurrentId >= 0;
	}
	#endregion



	/// <summary>
	/// ジョブ時の補正表示親Trans.
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	private UnityEngine.Transform GetParamOffsetTrans(int slot)
	{
		// Returns null before the main UI exists. The parameter root is looked up once and cached.
		if (this.mainUIRootTrans == null) { return null; }
		if (this.paramOffsetRootTrans == null)
		{
			this.paramOffsetRootTrans = this.mainUIRootTrans.FindChild(PATH_ParamRoot);
		}

		if (this.paramOffsetRootTrans == null) { return null; }

		// Slot 1 gives Head1 (attack) and slot 2 gives Head2 (defence), following ParamSlotAttack
		// and ParamSlotDefence.
		return this.paramOffsetRootTrans.FindChild(string.Format("Head{0}", slot));
	}


	/// <summary>
	/// ジョブ表示更新.
	/// </summary>
	private void UpdateBaseClassInfo()
	{
		// Always the member's current job; a selected job appears only in the parameter area.
		var classValue = this.member.classid;

		// 名前を更新.
		Earth.Class.SetName(this.mainUIRootTrans, PATH_ClassNameLabel, classValue);

		// アイコンを更新.
		if (this.iconSprite == null)
		{
			// Created lazily on first use and disposed in FinalizeScene.
			this.iconSprite = new Earth.SpriteUtil.SpriteUseHelper(true);
		}
		// The icon node is deactivated before SetIcon is called with the helper and loadPriority.
		uiUtil.SetActive(this.mainUIRootTrans, PATH_ClassIcon, false);
		Earth.Class.SetIcon(this.mainUIRootTrans, PATH_ClassIcon, this.loadPriority , this.iconSprite, classValue);
	}


	/// <summary>
	/// パラメータ情報更新.
	/// </summary>
	private void UpdateParamInfo()
	{
		// ジョブ情報が選択されているかどうか.
		var selectingClass = (eCLASS)(-1);
		if (this.selectedItem != null)
		{
			selectingClass = this.selectedItem.classValue;
		}
		// -1 is the no-selection value used throughout this class.
		bool isSelected = (int)selectingClass != -1;

		// base情報の取得.
		var baseWork = member.CreateWorkEquipParamData();

		var atkRoot = this.GetParamOffsetTrans(ParamSlotAttack);
		var defRoot = this.GetParamOffsetTrans(ParamSlotDefence);

		// base情報の設定.
		uiUtil.SetLabelNum(atkRoot, PATH_ParamBaseLabel, baseWork.atk);
		uiUtil.SetLabelNum(defRoot, PATH_ParamBaseLabel, baseWork.def);

		int dispLevel = baseWork.mLevel.level;
		eCLASS dispClass = (eCLASS)baseWork.classId;

		// ジョブ情報が選択されているかどうかで、差分情報を表示するかどうか.
		if (isSelected)
		{
			// 差分情報の取得.
			var diffWork = member.CreateWorkEquipParamData(selectingClass);

			// TIPS:ジョブによってレベルも変わるため、差分値で上書きする.
			dispLevel = diffWork.mLevel.level;
			dispClass = selectingClass;

			// 差分情報の設定.
			uiUtil.SetLabelNum(atkRoot, PATH_ParamDiffLabel, diffWork.atk);
			uiUtil.SetLabelNum(defRoot, PATH_ParamDiffLabel, diffWork.def);

			UnityEngine.Color c = UnityEngine.Color.white;
			// Red when the selected job lowers the value, green when it raises it, white when
			// equal; base atk 120 and diff 100 gives red.
			if (baseWork.atk > diffWork.atk) { c = UnityEngine.Color.red; }
			else if (baseWork.atk < diffWork.atk) { c = UnityEngine.Color.green; }
			uiUtil.SetLabelColor(atkRoot, PATH_ParamDiffLabel, c);

			UnityEngine.Color c1 = UnityEngine.Color.white;
			if (baseWork.def > diffWork.def) { c1 = UnityEngine.Color.red; }
			else if (baseWork.def < diffWork.def) { c1 = UnityEngine.Color.green; }
			uiUtil.SetLabelColor(defRoot, PATH_ParamDiffLabel, c1);
		}

		uiUtil.SetActive(this.mainUIRootTrans, PATH_ParamJobLabel, true);
		Earth.Class.SetName(this.mainUIRootTrans, PATH_ParamJobLabel, dispClass);

		uiUtil.SetActive(this.mainUIRootTrans, PATH_ParamLevelLabel, true);

		// The level value is inserted before the label message is set from SYS_MEMBER_LV.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("level", dispLevel);
		uiUtil.SetLabelMsg(this.mainUIRootTrans, PATH_ParamLevelLabel, "SYS_MEMBER_LV");

		// Without a selection the arrows and diff labels are hidden, so any stale diff numbers are
		// not visible.
		uiUtil.SetActive(atkRoot, PATH_ParamArrow, isSelected);
		uiUtil.SetActive(atkRoot, PATH_ParamDiffLabel, isSelected);
		uiUtil.SetActive(defRoot, PATH_ParamArrow, isSelected);
		uiUtil.SetActive(defRoot, PATH_ParamDiffLabel, isSelected);
	}


	/// <summary>
	/// 推奨装備スロット取得.
	/// </summary>
	/// <param name="slot"></param>
	/// <returns></returns>
	private UnityEngine.Transform GetFavEquipRootTransform(int slot)
	{
		// Returns null before InitializeFavEquip has found the Favorite_Weapon node.
		if (this.favEquipRootTrans == null)
		{
			return null;
		}
		return this.favEquipRootTrans.FindChild(string.Format("Weapon{0}", slot));
	}


	/// <summary>
	/// 推奨装備ユーザデータを初期化.
	/// </summary>
	private void InitializeFavEquip()
	{
		// Creates the sprite helpers that FinalizeFavEquip later disposes.
		this.favEquipRootTrans = this.mainUIRootTrans.FindChild(PATH_FavEquipRoot);
		this.favEquipIcons = new Earth.SpriteUtil.SpriteUseHelper[FavEquipSlotMax];
		for (int i = 0; i < FavEquipSlotMax; i++)
		{
			this.favEquipIcons[i] = new Earth.SpriteUtil.SpriteUseHelper(true);
		}
	}


	/// <summary>
	/// 推奨装備ユーザデータをクリア.
	/// </summary>
	private void FinalizeFavEquip()
	{
		// Safe to call when InitializeFavEquip never ran, because the array is then still null.
		if (this.favEquipIcons != null)
		{
			for (int i = 0; i < FavEquipSlotMax; i++)
			{
				this.favEquipIcons[i].Dispose(); this.favEquipIcons[i] = null;
			}
			this.favEquipIcons = null;
		}
	}


	/// <summary>
	/// パーティ情報などが更新された際の、推奨装備アイコンなどの表示更新.
	/// </summary>
	private void UpdateSelectedClassFavEquipInfo()
	{
		// The job last tapped in the list wins over the current job, so tapping the current job
		// also shows its recommended equipment.
		var classValue = this.member.classid;
		if (this.informItem != null)
		{
			classValue = this.informItem.classValue;
		}

		var rateUpCategory = new System.Collections.Generic.List<eEQUIPMENT_CATEGORY>();
		Earth.Class.GetRateUpEquipCategories(classValue, rateUpCategory);

		int enableCount = 0;
		// Slots run from 1 to 3 while enableCount runs from 0 to 2; with two rate-up categories,
		// slots 1 and 2 get icons and slot 3 is hidden.
		for (int i = 1; i <= FavEquipSlotMax; i++)
		{
			var slotTrans = this.GetFavEquipRootTransform(i);

			if (enableCount < rateUpCategory.Count)
			{
				uiUtil.SetActive(slotTrans, false);

				// The slot node is deactivated before its icon is loaded into it.
				var spriteName = SingletonMonoBehaviour<Scene>.instance.GetSpriteNameEquipCategory(rateUpCategory[enableCount]);
				this.favEquipIcons[enableCount].LoadAndSetup(slotTrans, spriteName, this.loadPriority);
				// The category number is padded to two digits, so category 3 becomes
				// SYS_EQUIPMENT_CATEGORY_03.
				uiUtil.SetLabelMsg(slotTrans, PATH_FavEquipCategoryLabel, string.Format("SYS_EQUIPMENT_CATEGORY_{0:00}", (int)rateUpCategory[enableCount]));
			}
			else
			{
				uiUtil.SetActive(slotTrans, false);
			}

			enableCount++;
		}
	}


	/// <summary>
	/// ジョブリストのジョブアイテムをタップした際のコールバック.
	/// </summary>
	/// <param name="item"></param>
	public void OnTapClassButton(euiClassChangeItemPanel item)
	{
		// 初回のタップ、または、別のジョブをタップした場合.
		if (this.informItem == null || (this.informItem != null && this.informItem.classValue != item.classValue))
		{
			// The skill view is reloaded only when the tapped job differs from the one already
			// shown.
			this.informItem = item;
			if (this.skillInfoView != null)
			{
				this.skillInfoView.SetupMemberInfo(this.member, item.classValue);
			}
		}

		// The previous selection is always cleared first, so at most one item is selected.
		if (this.selectedItem != null)
		{
			this.selectedItem.Select(false);
			this.selectedItem = null;
		}

		// NOTE:現在のジョブがタップされた場合は選択状態にしない.
		if (this.member.classid != item.classValue)
		{
			// 選択表示.
			item.Select(true);

			// データ保持.
			this.selectedItem = item;
		}

		// Recommended equipment follows informItem and the parameter area follows selectedItem, so
		// tapping the current job shows its equipment with no diff.
		this.UpdateSelectedClassFavEquipInfo();
		this.UpdateBaseClassInfo();
		this.UpdateParamInfo();
		if (this.statusInfoView != null)
		{
			// With no selection, -1 drops the comparison from the status view.
			this.statusInfoView.DiffClassInfo(this.member, (this.selectedItem != null) ? this.selectedItem.classValue : (eCLASS)(-1));
		}
		// 決定ボタンの更新.
		this.UpdateConfirmButtonState();
	}


	/// <summary>
	/// 選択中情報のクリア.
	/// </summary>
	private void ClearSelectItem()
	{
		// informItem is cleared along with the selection, so recommended equipment falls back to
		// the member's current job.
		this.informItem = null;
		if (this.selectedItem != null)
		{
			this.selectedItem.Select(false);
			this.selectedItem = null;
		}
	}


	/// <summary>
	/// アイテムが選択されているかどうか.
	/// </summary>
	/// <returns></returns>
	public bool IsSelected()
	{
		// Also drives the confirm button's look in UpdateConfirmButtonState.
		return this.selectedItem != null;
	}

	/// <summary>
	/// タブボタンアタッチ.
	/// </summary>
	private void InitTabButton()
	{
		if ((this.tabButtonUI != null) && this.tabButtonUI.gameObject == null)
		{
			// UIのアタッチ.
			this.tabButtonUIRootTrans = this.tabButtonUI.Instantiate(this.m_transform).transform;
			// The tab buttons and their Tab01/Tab02 animations sit under Offset/Tab_Set.
			this.tabButtonUITabRootTrans = uiUtil.FindTransform(this.tabButtonUIRootTrans, "Offset/Tab_Set");

			this.tabButtonUIRootTrans.localScale = UnityEngine.Vector3.one * euiLayoutBase.screenScale;

			uiUtil.InitAnim(this.tabButtonUIRootTrans, null, new string[]{"idle_out", "open", "close", "idle"});
			uiUtil.InitAnim(this.tabButtonUITabRootTrans, null, new string[]{"Tab01", "Tab02"});

			euiButton.AddTouchEvent(this.tabButtonUITabRootTrans, "Btn_Job", this.OnTapSkillInfoButton);
			euiButton.AddTouchEvent(this.tabButtonUITabRootTrans, "Btn_Status", this.OnTapStatusInfoButton);

			// Kept inactive until TabButtonVisible plays an animation on it.
			uiUtil.SetActive(this.tabButtonUIRootTrans, false);
		}
	}

	/// <summary>
	/// タブボタン描画切り替え.
	/// </summary>
	private void TabButtonVisible(bool visible)
	{
		// Showing plays "idle" and hiding plays "close".
		uiUtil.PlayAnim(this.tabButtonUIRootTrans, visible ? "idle" : "close");
	}


	/// <summary>
	/// 情報ビューの表示切り替え.
	/// </summary>
	/// <param name="overrideVisible"></param>
	private void UpdateViewVisible(bool? overrideVisible = null)
	{
		// Given an override, visibility comes from it instead of m_visible, and both views play
		// their opening animation.
		var isVisibleMenu = this.m_visible;
		var fromNotVisible = false;

		if (overrideVisible != null)
		{
			isVisibleMenu = (bool)overrideVisible;
			fromNotVisible = true;
		}

		// 表示指定の上書きがない場合はタブのアニメーションを行う
		if (overrideVisible == null)
		{
			string targetAnim = null;
			// The skill view plays Tab02 and the status view plays Tab01; Hide plays no tab
			// animation.
			if (this.currentView == CurrentView.SkillInfo) { targetAnim = "Tab02"; }
			else if (this.currentView == CurrentView.StatusInfo) { targetAnim = "Tab01"; }

			if (string.IsNullOrEmpty(targetAnim) == false)
			{
				uiUtil.PlayAnim(this.tabButtonUITabRootTrans, targetAnim);
			}
		}


		bool showSkillInfo = isVisibleMenu && (this.currentView == CurrentView.SkillInfo);
		// The skill view opens animated when the override is set or isVisibleChangeTiming is true;
		// the status view depends only on the override.
		this.skillInfoView.activePlayAnimIsOpen = (fromNotVisible) ? true : this.isVisibleChangeTiming;
		this.skillInfoView.active = showSkillInfo;

		bool showStatusInfo = (isVisibleMenu && (this.currentView == CurrentView.StatusInfo));
		this.statusInfoView.activePlayAnimIsOpen = fromNotVisible;
		this.statusInfoView.active = showStatusInfo;

		string[] tabButtonPath = { "Btn_Job", "Btn_Status" };
		// i=0 pairs SkillInfo with Btn_Job and i=1 pairs StatusInfo with Btn_Status; the button of
		// the view already shown stops taking touches.
		for (int i = 0, step = (int)CurrentView.SkillInfo; step <= (int)CurrentView.StatusInfo; ++step, ++i)
		{
			euiButton.SetTouchEventEnable(this.tabButtonUITabRootTrans, tabButtonPath[i], (this.currentView == (CurrentView)step) == false, true);
		}

		// The flag is cleared after each update, so it affects only the next one.
		this.isVisibleChangeTiming = false;
	}

	/// <summary>
	/// 今表示すべき情報の変更.
	/// </summary>
	/// <param name="next"></param>
	private void ChangeCurrentView(CurrentView next)
	{
		// Re-selecting the current view does nothing, so tab animations are not replayed.
		if (this.currentView == next) { return; }
		this.currentView = next;
		this.UpdateViewVisible();
	}

	private void OnTapStatusInfoButton(UnityEngine.GameObject sender)
	{
		this.ChangeCurrentView(CurrentView.StatusInfo);
	}

	private void OnTapSkillInfoButton(UnityEngine.GameObject sender)
	{
		this.ChangeCurrentView(CurrentView.SkillInfo);
	}
}

namespace Earth.PartyUI
{
/// <summary>
/// Static entry points that find or start the single euiClassChange scene through nguiMng.
/// </summary>
public static class ClassChange
{
	/// <summary>
	/// ジョブチェンジシーンの呼び出し.
	/// </summary>
	/// <param name="order"></param>
	public static void Disp(int order, System.Action onCloseUIAction, System.Action<entityMember> onUpdateClassInfo)
	{
		// Setting the order on the new scene goes through the member setter and queues the view
		// refresh before Disp is called.
		var euiClassChange = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiClassChange>(-1);
		euiClassChange.currentMemberOrder = order;
		euiClassChange.OnCloseUIAction = onCloseUIAction;
		// Both callbacks are assigned before Disp, so a close or job change after opening always
		// reaches them.
		euiClassChange.OnUpdateClassInfo = onUpdateClassInfo;
		euiClassChange.Disp();
	}

	/// <summary>
	/// ジョブチェンジシーンの終了呼び出し.
	/// </summary>
	public static void DispOff()
	{
		// Does nothing when the scene is not running.
		var euiClassChange = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiClassChange>();

		// 取得に失敗.
		if (euiClassChange == null) { return; }

		euiClassChange.DispOff();
	}

	/// <summary>
	/// ジョブチェンジ実行中かどうかの取得.
	/// </summary>
	/// <returns></returns>
	public static bool IsClassChanging()
	{
		// Returns false when the scene is not running.
		var euiClassChange = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiClassChange>();

		// 取得に失敗.
		if (euiClassChange == null) { return false; }

		return euiClassChange.IsClassChanging();
	}
}
}
