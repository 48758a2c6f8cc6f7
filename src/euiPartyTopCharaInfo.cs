/*
 * Displays the selected party member's level, name, job and optional experience gauge in a panel
 * that can follow a 3D position on screen. The expected order is Load, then Init once the prefab
 * has loaded, which instantiates the panel and caches label transforms, then assigning member,
 * whose setter refreshes the labels and visibility. Showing and hiding use two coroutines:
 * DoSetVisible refreshes data and plays the open or close animation, and DoUpdateVisible switches
 * the panel and gauge on or off. The close animation's end callback runs the second, so the panel
 * disappears only after closing; nothing shows without a member.
 */
using UnityEngine;
using System;
using System.Collections;
using Earth;
using Earth.PartyUI;
using Earth.PartyUI.Extentions;

public class euiPartyTopCharaInfo : euiLayout
{
	/// 装備変更ボタンのPath
	private const string PATH_EquipButton   = "Offset/Chara";
	/// Lv
	private const string PATH_LvOffsetRoot  = PATH_EquipButton + "/Lv_Offset";
	private const string PATH_LvNumLabel    = PATH_LvOffsetRoot + "/Num_Label";
	/// 名前
	private const string PATH_NameLabel     = PATH_EquipButton + "/Name_Label";
	/// 職
	private const string PATH_JobLabel      = PATH_EquipButton + "/Job_Label";

	/// <summary>
	/// Unscaled units; with screenScale 2 the panel sits 60 units down.
	/// </summary>
	private const float UIOffsetY = -30;

	private const int TopCharaInfoDepthMin = -100;

	private nguiObject    infoUI        = null;
	private euiGauge      expGaugeUI    = null;
	private Transform     infoUIRootTrans;

	private Transform     lvNumLabelTrans;
	private Transform     nameLabelTrans;
	private Transform     jobLabelTrans;
	private GameObject    buttonEquip;

	private entityMember member_      = null;

	/// <summary>
	/// Set by Init and cleared by Unload; it gates UpdateMemberStatus through isEnable, and also
	/// Update.
	/// </summary>
	private bool isInit { get; set; }
	public entityMember member {
		set {
			// Reassigning the same member is ignored, but assigning null always reruns the
			// refresh.
			if (member_ != null && member_ == value) return;
			member_ = value;
			UpdateMemberStatus ();
			updateVisible (m_visible);
		}
	}
	
	private Action<int> onTapEquipAction = null;

	private IEnumerator doSetVisible_ = null;
	private IEnumerator doUpdateVisible_ = null;

	/// <summary>
	/// When set, Update overwrites any position given by the Vector3 overload on every frame.
	/// </summary>
	private Transform followTrans = null;
	private PartyTopModelController modelController;
	
	public void SetDispPosition ( Vector3 position ) {
		m_transform.localPosition = position;
	}	
	
	public void SetDispPosition ( Transform followTrans, PartyTopModelController controller ) {
		this.followTrans = followTrans;
		this.modelController = controller;
	}

	public void Load() {
		Load(true);
	}
	public void Load(bool useExpGauge) {
		if (infoUI == null) {
			infoUI = LoadObject("Home_Chara_Info");
		}

		// The gauge is created only once and only when requested.
		if (expGaugeUI == null && useExpGauge) {
			expGaugeUI = AddLayout<euiGauge> (m_transform);
			expGaugeUI.Load (euiGauge.GaugeType.EXP);
		}
	}
	
	public void Init ( Action<int> onTapEquipAction ) {
		this.onTapEquipAction = onTapEquipAction;

		// The panel is instantiated only on the first Init.
		if (infoUI != null && infoUI.gameObject == null) {
			Transform rootTrans = infoUI.Instantiate (m_transform).transform;
			infoUIRootTrans = rootTrans;
			rootTrans.localScale = Vector3.one * euiLayoutBase.screenScale;
			rootTrans.localPosition = new Vector3 (0, UIOffsetY, 0) * euiLayoutBase.screenScale;

			lvNumLabelTrans = rootTrans.FindChild(PATH_LvNumLabel);
			nameLabelTrans  = rootTrans.FindChild(PATH_NameLabel);
			jobLabelTrans =  rootTrans.FindChild(PATH_JobLabel);
			buttonEquip = uiUtil.FindGameObject (rootTrans, PATH_EquipButton);
			
			uiUtil.InitAnim (rootTrans, null, new[]{ "idle_out", "open", "close" });
			uiUtil.RegisterAnimCallBack (rootTrans, OnUIAnimationEndAction);

			euiButton.AddTouchEvent (buttonEquip, OnTouchEquip);
			euiButton.SetSE (buttonEquip, null);

			// Without jobs the name label moves to the parent's origin and the job label is
			// hidden.
			if (!Home.IsJobActivated)
			{
				var nameLabel = rootTrans.FindChild(PATH_NameLabel);
				nameLabel.localPosition = Vector3.zero;
			}
			// ジョブが解放されていれば表示.
			uiUtil.SetActive (jobLabelTrans, Home.IsJobActivated);
		}

		if (expGaugeUI != null) {
			expGaugeUI.Init (0, 1, 1, null);
			// Parented under Offset so the gauge moves and animates with the panel.
			uiUtil.SetParent (expGaugeUI.trans, infoUIRootTrans.FindChild("Offset"));
		}

		uiUtil.SetDepthMin (infoUIRootTrans, TopCharaInfoDepthMin);

		updateVisible (false);
		m_visible = false;

		isInit = true;
	}
	
	public void UpdateMemberStatus () {
		// Before Init the label transforms aren't cached, so this returns.
		if (!isEnable) return;	

		if (member_ != null) {
			uiUtil.SetLabelNum (lvNumLabelTrans, member_.GetLevel ());
			uiUtil.SetLabelText (nameLabelTrans, member_.name);

			if (expGaugeUI != null) {
				euiGaugeUtil.SetValueExp (expGaugeUI, member_, false);
			}

			member_.SetClassName(jobLabelTrans);
		}
	}

	public override void Unload ()
	{
		// Both coroutines are stopped before the objects they use are unloaded.
		StopUpdateVisible ();
		StopSetVisible ();

		if (infoUI != null) {
			UnloadObject (ref infoUI);
		}
		isInit = false;
		base.Unload ();
	}

	public override bool isEnable
	{
		get {
			return isInit && base.isEnable;
		}
	}

	public override bool isLoaded {
		get {
			if (infoUI != null && !infoUI.isLoaded) {
				return false;
			}

			if (expGaugeUI != null && !expGaugeUI.isLoaded) {
				return false;
			}

			return true;
		}
	}

	public override bool isError {
		get {
			if (infoUI != null && infoUI.isError) {
				return true;
			}
			
			if (expGaugeUI != null && expGaugeUI.isError) { 
				return true;
			}

			return false;
		}
	}

	public override void ChangeLoadPriority(int pri){
		if (infoUI != null) {
			infoUI.ChangeLoadPriority (pri);
		}
		if (expGaugeUI != null) { 
			expGaugeUI.ChangeLoadPriority (pri);
		}
	}

	protected override void SetVisible(bool visible)
	{
		StopSetVisible();
		StartSetVisible(visible);
	}

	#region setVisible Coroutine
	private void StartSetVisible(bool visible)
	{
		if (doSetVisible_ != null) return;
		
		doSetVisible_ = DoSetVisible(visible);
		CoroutineMng.Start(doSetVisible_);
	}
	
	private void StopSetVisible()
	{
		if (doSetVisible_ == null) return;

		CoroutineMng.Stop(doSetVisible_);
		doSetVisible_ = null;
	}
	
	private IEnumerator DoSetVisible(bool visible)
	{
		while (!isLoaded)
			yield return 0;

		// A repeated request for the current state does nothing.
		if (m_visible == visible) yield break;

		m_visible = visible;

		if (visible) {
			// Data is refreshed before opening so the animation shows the current member.
			UpdateMemberStatus();
			updateVisible(visible);
		}

		// アニメーションはmember_が非nullの時のみ
		if (member_ != null) {
			if (visible) {
				uiUtil.SetActive (infoUIRootTrans, true);
				uiUtil.PlayAnim (infoUIRootTrans, "open");
			} else {
				uiUtil.PlayAnim (infoUIRootTrans, "close");
			}
		}
		doSetVisible_ = null;
	}
	#endregion

	#region updateVisible Coroutine
	private void updateVisible(bool visible)
	{
		StopUpdateVisible();
		StartUpdateVisible(visible);
	}
	
	private void StartUpdateVisible(bool visible)
	{
		if (doUpdateVisible_ != null) return;
		
		doUpdateVisible_ = DoUpdateVisible(visible);
		CoroutineMng.Start(doUpdateVisible_);
	}
	
	private void StopUpdateVisible()
	{
		if (doUpdateVisible_ == null) return;

		CoroutineMng.Stop(doUpdateVisible_);
		doUpdateVisible_ = null;
	}
	
	private IEnumerator DoUpdateVisible(bool visible)
	{
		while (!isLoaded)
			yield return 0;
		
		// A panel without a member is always switched off.
		visible = visible && member_ != null;

		if (expGaugeUI != null) {
			if (visible) {
				expGaugeUI.Disp ();
			} else {
				expGaugeUI.DispOff ();
			}
		}

		uiUtil.SetActive (infoUIRootTrans, visible);

		doUpdateVisible_ = null;
	}
	#endregion

	/// 装備変更タップ
	private void OnTouchEquip( GameObject sender ) {
		// Taps with no member are ignored; otherwise the member's party order is passed on.
		if (member_ == null) return;

		if (onTapEquipAction != null)
			onTapEquipAction(member_.partyorder);
	}
	
	/// 非表示のアニメーション終了時に呼ばれる
	private void OnUIAnimationEndAction ( GameObject sender, string tag ) {
		if ( tag == "close" ) {
			updateVisible (false);
		}
	}

	private void Update()
	{
		if (!isInit) return;
		if (followTrans == null) return;
		if (modelController == null) return;

		Vector3 pos = followTrans.position;
		// Converts the followed world position to a screen-space position in place through ref.
		modelController.HomePosToScreenPos(ref pos);
		m_transform.localPosition = pos;
	}
}
