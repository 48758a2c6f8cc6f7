/*
 * Scene that shows one party's pause, speed and AI buttons during battle. SceneMain loads the
 * button prefab and four sprites, plus the multiplayer switch layout when multiplayer is enabled.
 * It waits until all of them are loaded, then Init instantiates the buttons once, finds them and
 * hooks their touch events. Showing and hiding go through the open and close animations, and
 * OnAnimEvent turns on touch after open and deactivates the object after close. Pausing opens the
 * pause menu with ResumePauseMenuAction as its callback, which resumes the battle. In multiplayer,
 * only the host can toggle speed; the flag goes through the connection, and a received value is
 * applied by MultiReceiveSpeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiBattleSwitch : euiScene {
	private nguiObject m_objButtons;
	private bool m_loadSprites;
	private Transform m_offset;
	private Transform m_transAI;
	private Transform m_transPause;
	private Transform m_transSpeed;
	/// <summary>
	/// Compared by Switch.Open and Switch.Close, and used for every party lookup in this class.
	/// </summary>
	public int partyNum = 1;
	private bool m_pause;
	private bool m_canTouch;
	private bool m_ai;
	private bool m_speedButtonOn;
	private euiBattleMultiSwitch multiSwitchUI;
	[NonSerialized]
	public bool ignoreVisibleChangeMultiButtonUI;
	private bool m_isHostPlayer;
	/// <summary>
	/// Last speed-enable request after canTouch gating but before host gating, so SetHostPlayerFlag
	/// can reapply it when host status changes.
	/// </summary>
	private bool m_oldEnableFlag;

	/// <summary>
	/// Index 0 is the touchable sprite and index 1 the grayed-out one, for both buttons.
	/// </summary>
	private static readonly string[] PauseSprites = { "button_pause", "button_pause_gray" };
	private static readonly string[] SpeedSprites = { "button_fast", "button_fast_gray" };

	public override int loadPriority
	{
		get { return 10; }
	}

	protected override IEnumerator SceneMain ()
	{
		// isInit stays false until the assets are loaded and Init has run.
		isInit = false;

		Load();

		// Yields one frame per check until the prefab, the multiplayer layout and all four sprites
		// report loaded.
		while (!IsLoaded())
		{
			yield return null;
		}

		Init();

		isInit = true;
	}

	protected override void FinalizeScene ()
	{
		Unload();
	}

	protected override void SetVisible (bool visible) {
		m_visible = visible;
		if(m_objButtons != null && m_objButtons.gameObject != null){
			if(m_visible){
				// The open animation plays only when the buttons are inactive, so repeated show
				// calls do not restart it.
				if(!IsActive()){
					uiUtil.PlayAnim(m_objButtons.transform, "open");
					if(multiSwitchUI != null){
						multiSwitchUI.Disp();
					}
				}
			}
			else{
				if(IsActive()){
					// The close animation is not replayed if it is already the last one played.
					// Touch is disabled first so the buttons cannot be tapped while closing.
					if (uiUtil.GetLastAnim(m_objButtons.transform) != "close") {
						SetTouchEnabledAI(false);
						SetTouchEnabledPause(false);
						SetTouchEnabledSpeed(false);
						uiUtil.PlayAnim(m_objButtons.transform, "close");
						if (multiSwitchUI != null && !ignoreVisibleChangeMultiButtonUI) {
							multiSwitchUI.StampDispOffScene(false);
							multiSwitchUI.DispOff();
						}
					}
				}
			}
			// Runs for both show and hide so the speed highlight matches the new state.
			UpdateSpeedAnim();
		}
	}

	public override bool IsActive () {
		return uiUtil.IsActive(m_objButtons);
    }

	private void Load()
	{
		if (m_objButtons == null)
		{
			m_objButtons = LoadObject("Battle_Button_UI");
		}

		if (!m_loadSprites)
		{
			LoadSprite(PauseSprites[0]);
			LoadSprite(PauseSprites[1]);
			LoadSprite(SpeedSprites[0]);
			LoadSprite(SpeedSprites[1]);
			m_loadSprites = true;
		}

		// The multiplayer layout is created only when multiplayer is enabled; IsLoaded then also
		// waits for it.
		if (Earth.Battle.Multi.Enable && multiSwitchUI == null) {
			multiSwitchUI = AddLayout<euiBattleMultiSwitch>(m_transform);
			multiSwitchUI.Load();
        }
	}

	private void Unload()
	{
		if (m_objButtons != null)
		{
			m_objButtons.Unload();
			m_objButtons = null;
		}

		if (m_loadSprites)
		{
			UnloadSprite(PauseSprites[0]);
			UnloadSprite(PauseSprites[1]);
			UnloadSprite(SpeedSprites[0]);
			UnloadSprite(SpeedSprites[1]);
			m_loadSprites = false;
		}

		if (multiSwitchUI != null) {
			multiSwitchUI.Unload();
			multiSwitchUI = null;
		}
	}

	private bool IsLoaded()
	{
		// A null prefab counts as loaded here; only the sprite checks can still hold loading back.
		if (m_objButtons != null && !m_objButtons.isLoaded)
		{
			return false;
		}

		if (multiSwitchUI != null && !multiSwitchUI.isLoaded) {
			return false;
		}

		if (!IsLoadedSprite(PauseSprites[0]))
		{
			return false;
		}

		if (!IsLoadedSprite(PauseSprites[1]))
		{
			return false;
		}

		if (!IsLoadedSprite(SpeedSprites[0]))
		{
			return false;
		}

		if (!IsLoadedSprite(SpeedSprites[1]))
		{
			return false;
		}

		return true;
	}

	private void Init()
	{
		if (multiSwitchUI != null) {
			multiSwitchUI.Init();
		}

		if (m_objButtons != null)
		{
			// The prefab is instantiated only on the first Init; a later Init reuses the existing
			// buttons.
			if (m_objButtons.gameObject == null)
			{
				m_objButtons.Instantiate(m_transform);

				uiUtil.InitAnim(m_objButtons.transform, new[] {
					"open", "close", "ai_active"
				});
				uiUtil.StopAnim(m_objButtons.transform);
				uiUtil.RegisterAnimCallBack(m_objButtons.transform, OnAnimEvent);
				uiUtil.SetActive(m_objButtons, false);

				m_offset = m_objButtons.transform.FindChild("Offset");
				if(m_offset != null){
					uiUtil.InitAnim(m_offset, new[] {
						"idle", "active"
					});
					m_transAI = m_offset.FindChild("Btn_AI");
					m_transPause = m_offset.FindChild("Btn_Pause");
					m_transSpeed = m_offset.FindChild("Btn_Fast");
					uiUtil.SetActive(m_transAI,false);
					// Pause and speed buttons appear only when the MISSION_MENU flag is on, and
					// the AI button is always hidden.
					bool missionMenuOn = Earth.User.FlagIsOn(eFLAGID.MISSION_MENU);
					uiUtil.SetActive(m_transPause, missionMenuOn);
					uiUtil.SetActive(m_transSpeed, missionMenuOn);

					euiButton.AddTouchEvent(m_transPause, OnTouchPause);
					euiButton.SetBackButton(m_transPause);
					euiButton.AddTouchEvent(m_transSpeed, OnTouchSpeed);
				}
			}
			// The canTouch setter acts only on change, so the explicit disable calls below make
			// sure the sprites are grayed even if canTouch was already false.
			canTouch = false;
			SetTouchEnabledAI(false);
			SetTouchEnabledPause(false);
			SetTouchEnabledSpeed(false);
			// Reapplies the stored visibility now that the buttons exist.
			SetVisible(m_visible);
		}
	}

	private void OnAnimEvent(GameObject obj, string tag)
	{
		if(obj != null){
			if(tag == "open"){
				// Setting false first makes the next assignment a change whenever the flag is on.
				// For example, if canTouch was already true, the false and true steps both run the
				// setter and re-enable the buttons.
				canTouch = false;
				canTouch = Earth.User.FlagIsOn(eFLAGID.MISSION_MENU);
				UpdateAIAnim();
				UpdateSpeedAnim();
			}
			if(tag == "close"){
				if(!ignoreVisibleChangeMultiButtonUI){
					// After the close animation, the buttons are deactivated unless the
					// multiplayer button UI is meant to stay visible.
					uiUtil.SetActive(obj,false);
				}
			}
		}
	}


	public bool canTouch{
		get{
			return m_canTouch;
		}
		set{
			if(m_canTouch != value){
				m_canTouch = value;
				// Pause and speed also AND their flag with m_canTouch inside their own setters.
				bool touchEnabled = value && Earth.User.FlagIsOn(eFLAGID.MISSION_MENU);
				SetTouchEnabledAI(touchEnabled);
				SetTouchEnabledPause(touchEnabled);
				SetTouchEnabledSpeed(touchEnabled);
			}
		}
	}

	public void OnTouchAI(GameObject obj){
		ai = !ai;
	}

	public void SetTouchEnabledAI(bool flag){
		flag = false;
		if(m_transAI != null){
			euiButton.SetSprite(m_transAI,euiButton.eType.Yellow,flag);
			euiButton.SetLabel(m_transAI,euiButton.eType.Yellow,flag);
			uiUtil.SetColliderEnabled(m_transAI,flag);
		}
	}
	public void SetTouchAI( bool aEnabled ) {
		ai = aEnabled;
	}

	private bool ai{
		get{
			return m_ai;
		}
		set{
			if(m_ai != value){
				m_ai = value;

				// SubPartyMng is updated before UpdateAIAnim, which reads isBattleAI from it.
				SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleAIFlag(partyNum, m_ai);
				euiBattleWindow battleWindow;
				if (Earth.BattleUI.Window.Get(partyNum, out battleWindow, true)) {
					if (m_ai) {
						battleWindow.EnableAI();
					}
					else {
						battleWindow.DisableAI();
					}
				}

				UpdateAIAnim();
			}
		}
	}

	public void UpdateAIAnim(){
		if(IsActive()){
			if(SingletonMonoBehaviour<SubPartyMng>.instance.isBattleAI){
				uiUtil.PlayAnim(m_objButtons.transform,"ai_active");
			}
			else{
				// Leaves a running open animation alone instead of cutting it with idle.
				if(uiUtil.GetLastAnim(m_objButtons.transform) != "open"){
					uiUtil.PlayAnim(m_objButtons.transform,"idle");
				}
			}
		}
	}

	public void OnTouchPause(GameObject obj){
		pause = !pause;
	}

	public void SetTouchEnabledPause( bool flag ) {
		// A request to enable is ignored unless canTouch is set; the sprite and collider follow
		// the gated value.
		flag = flag && m_canTouch;
		if(m_transPause != null){
			uiUtil.SetSprite(m_transPause,(flag)? PauseSprites[0]:PauseSprites[1]);
			uiUtil.SetColliderEnabled(m_transPause,flag);
		}
	}

	public bool GetTouchEnabledPause() {
		if( m_canTouch && m_transPause != null ) {
			// Reads the collider, so the result reflects the last SetTouchEnabledPause rather than
			// the requested flag.
			return uiUtil.GetColliderEnabled(m_transPause);
		}
		return false;
	}

	public bool pause{
		get{
			return m_pause;
		}
		set
		{
			if (m_pause != value)
			{
				m_pause = value;

				// Only pausing acts here. Setting false just clears the flag; resuming is done by
				// ResumePauseMenuAction, which writes m_pause directly.
				if (m_pause)
				{
					DispOff();

					euiBattleWindow battleWindow;
					if (Earth.BattleUI.Window.Get(partyNum, out battleWindow, true))
					{
						// Multiplayer battles use PauseMulti instead of the single-player Pause.
						if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
						{
							battleWindow.PauseMulti(true);
						}
						else
						{
							battleWindow.Pause(true, true);
						}
					}

					// canTouch is set true while every button is grayed, so the buttons stay inert
					// under the menu but can be re-enabled on resume.
					canTouch = true;
					SetTouchEnabledAI(false);
					SetTouchEnabledPause(false);
					SetTouchEnabledSpeed(false);

					Earth.BattleUI.PauseMenu.Open(partyNum, ResumePauseMenuAction);

					if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
					{
						var navUser = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
						if (navUser != null) {
							navUser.PauseEnvironmentSound();
						}
					}
					UpdateSpeedAnim();
				}
			}
		}
	}

	private void ResumePauseMenuAction(bool isRetire)
	{
		// Writing the field bypasses the pause setter, which would otherwise act only on a change.
		m_pause = false;

		// フィールドバトルの場合はポーズしてから環境音が再開するまでにラグを入れる(商店街のBGが細かくループされて気持ち悪いので)
		if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField &&
			(SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus != eBattleStatus.Battle))
		{
			// The environment sound is resumed here only when the battle status is not Battle.
			var navUser = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
			if (navUser != null) {
				navUser.ResumeEnvironmentSound();
			}
		}

		// On retire, the buttons stay disabled and the battle is neither resumed nor shown again.
		if (isRetire)
		{
			SetTouchEnabledAI(false);
			SetTouchEnabledPause(false);
			SetTouchEnabledSpeed(false);
		}
		else
		{
			// Buttons come back only if touch was allowed and the mission menu flag is still on.
			if (canTouch && Earth.User.FlagIsOn(eFLAGID.MISSION_MENU))
			{
				SetTouchEnabledAI(true);
				SetTouchEnabledPause(true);
				SetTouchEnabledSpeed(true);
			}

			euiBattleWindow battleWindow;
			if (Earth.BattleUI.Window.Get(partyNum, out battleWindow, true))
			{
				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
				{
					battleWindow.ResumeMulti();
				}
				else
				{
					battleWindow.Resume(true);
				}
			}

			// Shows the switch again, since pausing hid it with DispOff.
			Disp();
		}
	}

	public void OnTouchSpeed(GameObject obj){
		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
			// In multiplayer, non-hosts' taps are ignored. The host keeps whatever
			// MultiSendSpeedFlag returns, and no speed is applied here.
			if( !m_isHostPlayer ) { return; }
			m_speedButtonOn = !m_speedButtonOn;
			m_speedButtonOn = SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendSpeedFlag(m_speedButtonOn);
		}else{
			m_speedButtonOn = !m_speedButtonOn;
			ChangeSpeed(m_speedButtonOn);
        }

	}

	public void MultiReceiveSpeed(bool flag) {
		m_speedButtonOn = flag;
		ChangeSpeed(flag);
	}

	public bool IsSpeedButtonOn() {
		return m_speedButtonOn;
	}


	/// <summary>
	/// Pushes one speed to SubPartyMng, the party effects, the character gauges and the enemy
	/// gauges, then updates the highlight.
	/// </summary>
	public void ChangeSpeed(float speed) {
        SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleSpeed(speed);
		SubPartyUI.SetEffectSpeed(partyNum, speed);
		Earth.BattleUI.Chara.SetGaugeAnimationSpeed(partyNum, speed);
		Earth.BattleUI.EnemyStatusUI.SetGaugeAnimationSpeed(partyNum, speed);
		UpdateSpeedAnim();
	}

	public void ChangeSpeed(bool flag) {
		// The speed value comes from the mission settings for this flag and the current battle
		// status.
		ChangeSpeed(Earth.Battle.CurrentMission.GetMissionSpeed(flag, SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus));
	}

	public void SetHostPlayerFlag(bool isHost) {
		if( m_isHostPlayer == isHost ) { return; }
		m_isHostPlayer = isHost;

		// Reapplies the stored request so the button follows the new host status.
		SetTouchEnabledSpeed(m_oldEnableFlag);
	}

	public void SetTouchEnabledSpeed(bool flag) {
		// Stored before host gating. For example, with canTouch true and a non-host player in
		// multiplayer, true is stored and the button is grayed; after SetHostPlayerFlag(true) it
		// becomes touchable.
		flag = flag && canTouch;
		m_oldEnableFlag = flag;
		// マルチ対応 ホストのみしか押せません
		if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
			flag = flag && m_isHostPlayer;
		}

		if(m_transSpeed != null){
			uiUtil.SetSprite(m_transSpeed,(flag)? SpeedSprites[0]:SpeedSprites[1]);
			uiUtil.SetColliderEnabled(m_transSpeed,flag);
		}
	}

	public void UpdateSpeedAnim(){
		if(IsActive()){
			// The highlight shows idle whenever speed is off or the battle is paused.
			if(!m_speedButtonOn || m_pause){
				uiUtil.PlayAnim(m_offset, "idle");
			}
			else{
				uiUtil.PlayAnim(m_offset, "active");
			}
		}
	}

	public override void OnFallThroughPress(bool isDown) {
		if(isDown){
			// Presses are ignored while a dialog is shown.
			if(Earth.Dialog.IsDisp() || Earth.DialogLabel.IsDisp()){
				// ダイアログを表示中は反応させない
				return;
			}
			// A press that falls through closes only the stamp window.
			DispOffStampWindow(true);
		}
	}
	public void DispOffStampWindow(bool windowOnly = false){
		if(multiSwitchUI != null){
			multiSwitchUI.StampDispOffScene(windowOnly);
		}
	}
}
