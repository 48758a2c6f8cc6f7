/*
 * Runs one battle skill button. It loads a button prefab and a cut-off texture that acts as the
 * charge gauge, fills a charge timer each frame, and reports state changes to a battle window
 * through the onSkillButton delegate. Callers are expected to call Load, wait for isLoaded, then
 * call Init, which binds touch events and the delegate, and then SetSkillOrb or SetSkillOrbInfo,
 * which pick the skill, its category texture and its recast time. The per-frame Update moves
 * realTime toward recastTime, and reaching it sets charged, which enables the collider and raises
 * OnChargedSkill. The flags canTouch, pause, pauseMulti and autoPlay also change the collider, and
 * a quick-charge coroutine can shift the timer over a fixed 1.5 seconds instead of the normal
 * fill.
 */
using UnityEngine;
using System;
using System.Collections;




public class euiBattleSkillButton : euiLayout
{
	/// <summary>
	/// Multiplies only the normal per-frame fill in Update; cool time and quick charge ignore it.
	/// </summary>
	[NonSerialized]
	public float						recastSpeedRate	= 1.0f;
	[NonSerialized]
	public bool							isInit;
	[NonSerialized]
	public int							partyOrder;
	[NonSerialized]
	public Transform					animTrans;
	/// <summary>
	/// Seconds of charge needed, set in SetSkillOrbInfo; realTime is clamped to 0..recastTime, so a
	/// value of 0 makes Update flip the button to charged on the next frame.
	/// </summary>
	[NonSerialized]
	public float						recastTime;
	[NonSerialized]
	public bool							playingCharged;
	[NonSerialized]
	public Transform					offsetTrans;
	[NonSerialized]
	public CallBackOnSKillButton		onSkillButton;

	/// <summary>
	/// A value of Class makes SetSkillOrbInfo choose the CLASS category unless the skill is a guard
	/// skill.
	/// </summary>
	public eSkillKind					skillKind;

	public static readonly int			ArrowDepth		= 25;
	public static readonly int			FadeDepth		= 50;
	/// <summary>
	/// Applied to the gauge overlay texture in Init.
	/// </summary>
	public static readonly int			CutOffDepth		= 20;
	public static readonly int			ItemIconDepth   = 19;

	nguiObject							m_objButton;
	euiCutOffTexture					m_cutoffUI;
	infoSkillOrb						m_Orb;
	/// <summary>
	/// Empty after an orb change, null when the trigger-skill lookup fails, otherwise the skill's
	/// id.
	/// </summary>
	string								m_skillId;
	eBATTLE_SKILL_CATEGORY				m_skillCategory;
	Transform							m_buttonTrans;
	BoxCollider							m_buttonCol;
	/// <summary>
	/// Written through the charged setter everywhere except UpdateChargeState, which clears it
	/// directly and raises no callback.
	/// </summary>
	bool								m_charged;
 
	/// <summary>
	/// Follows realTime only when it is set through the realTime property; SetRealTimeDirect alone
	/// leaves it unchanged, and UpdateGauge reads this value.
	/// </summary>
	float								m_time;
	float								m_realTime;
	/// <summary>
	/// Delay that Update counts down before realTime starts to grow; while it is above zero the
	/// gauge does not move.
	/// </summary>
	float								m_coolTime;
	bool								m_canCharge;
	bool								m_canTouch;
	bool								m_dark;
	bool								m_pause;
	bool								m_pauseMulti;
	bool								m_autoPlay;
	/// <summary>
	/// Set once SetSkillOrb has run; from then on SetVisible keeps a button with no orb hidden.
	/// </summary>
	bool								m_orbSetupEnd;

	public float						realTime {
											get { return m_realTime; }
											// Clamps through SetRealTimeDirect, then copies the
											// clamped value into m_time for the gauge; with
											// recastTime 10, assigning 12 stores 10 in both.
											private set {
												SetRealTimeDirect( value );
												m_time = realTime;
											}
										}
	public float						coolTime {
											// Negative values are stored as 0, so Update resumes
											// filling on the next frame.
											set { m_coolTime = Mathf.Max( value, 0f ); }
										}

	/// <summary>
	/// The category converted straight from the skill data, kept even when skillCategory is
	/// overridden to GUARD or CLASS.
	/// </summary>
	public eBATTLE_SKILL_CATEGORY		rawSkillCategory { get; private set; }


	
	
	#region シーン読み込み
	/// <summary>
	/// Each part is created only if it is missing, so repeated calls do not reload; loading
	/// finishes asynchronously and isLoaded reports when both parts are ready.
	/// </summary>
	public void Load()
	{
		if( ( m_objButton == null ) ) {
			m_objButton       = LoadObject( "Battle_SkillButton" );
		}

		if( ( m_cutoffUI == null ) ) {
			m_cutoffUI = AddLayout<euiCutOffTexture>( null );
			m_cutoffUI.Load();
		}
	}

	public override void Unload()
	{
		// Stops the load wait and any quick-charge coroutine before the objects are released.
		StopWaitLoad();
		StopQuickCharge();

		if( ( m_cutoffUI != null ) ) {
			m_cutoffUI.Unload();
			m_cutoffUI = null;
		}

		UnloadObject( ref m_objButton );

		// Dropping the delegate means no events fire after unload; Init binds it again.
		onSkillButton = null;

		base.Unload();
		// Clearing these flags lets a later Load and Init start over, and lets an orb-less button
		// become visible again.
		m_orbSetupEnd	= false;
		isInit			= false;
	}

	public override bool isLoaded	{
										get {
											// A part that was never created counts as loaded; only
											// a part that exists and is still loading blocks.
											if( ( ( m_objButton != null ) && ( !m_objButton.isLoaded ) ) ) { return false; }
											if( ( m_cutoffUI != null )    && ( !m_cutoffUI.isLoaded ) )    { return false; }

											return true;
										}
									}
	// ロードエラー状態のチェック
	public override bool isError	{
										get {
											if( ( m_objButton != null ) && ( m_objButton.isError ) ) { return true; }
											if( ( m_cutoffUI != null )    && ( m_cutoffUI.isError ) )    { return true; }

											return false;
										}
									}

	// ロード優先度を設定する
	public override void ChangeLoadPriority( int pri )
	{
		if( ( m_objButton != null ) ) {
			ChangeLoadPriority( m_objButton, pri );
		}

		if( ( m_cutoffUI != null ) ) {
			m_cutoffUI.ChangeLoadPriority( pri );
		}
	}

	protected override void SetVisible(bool visible)
	{
		if( ( m_visible != visible ) ) {
			// After SetSkillOrb has run without producing an orb, the button is forced hidden
			// whatever the caller asked for.
			if( ( m_orbSetupEnd == true ) && ( m_Orb == null ) ) {
				m_visible	= false;
			}
			else {
				m_visible	= visible;
			}
			// Replays idle or charged idle to match the current state each time the visibility
			// flips.
			PlayIdleAnim();
			uiUtil.SetActive(gameObject, m_visible);
		}
	}
	#endregion


	// チャージ画像
	public eBATTLE_SKILL_CATEGORY	skillCategory   {
										get {
											return m_skillCategory;
										}
										set {
											// Only a real change swaps the gauge texture; the old
											// texture is unloaded first, and a category outside
											// the switch leaves no texture loaded.
											if( ( m_skillCategory != value ) ) {
												m_skillCategory = value;
												if( ( m_cutoffUI != null ) ) {
													m_cutoffUI.UnloadTex();
													switch( m_skillCategory ) {
														case eBATTLE_SKILL_CATEGORY.WEAPON :
															m_cutoffUI.LoadTex("button_charge" , eUIResType.Texture);
															break;
														case eBATTLE_SKILL_CATEGORY.PROTECTOR :
															m_cutoffUI.LoadTex("button_charge2", eUIResType.Texture);
															break;
														case eBATTLE_SKILL_CATEGORY.MAGIC :
															m_cutoffUI.LoadTex("button_charge3", eUIResType.Texture);
															break;
														case eBATTLE_SKILL_CATEGORY.MAGIC_ETE :
															m_cutoffUI.LoadTex("button_charge4", eUIResType.Texture);
															break;
														case eBATTLE_SKILL_CATEGORY.GUARD :
															m_cutoffUI.LoadTex("button_charge6", eUIResType.Texture);
															break;
														case eBATTLE_SKILL_CATEGORY.CLASS :
															m_cutoffUI.LoadTex("button_charge7", eUIResType.Texture);
															break;
													}
												}
											}
										}
									}

	// 初期化
	public void Init(euiBattleWindow windowUI)
	{
		// Instantiation and event hookup happen only the first time; later calls repeat only the
		// reset steps below.
		if( ( m_objButton != null ) ) {
			if( ( m_objButton.gameObject == null ) ) {
				m_objButton.Instantiate( trans );
				// Expects Offset and Offset/SkillButton children; if they are missing, the button
				// fields stay null and later methods skip their work.
				offsetTrans = m_objButton.transform.FindChild("Offset");
				if( ( offsetTrans != null ) ) {
					m_buttonTrans = offsetTrans.FindChild("SkillButton");
					if( ( m_buttonTrans != null ) ) {
						euiButton.AddTouchEvent( m_buttonTrans, EarthUIButton.Trigger.OnClick    , OnTouchButton );
						// A long press opens the detail popup and the release closes it, both
						// handled below.
						euiButton.AddTouchEvent( m_buttonTrans, EarthUIButton.Trigger.OnLongPress, OnLongPress  );
						euiButton.AddTouchEvent( m_buttonTrans, EarthUIButton.Trigger.OnRelease  , OnRelease    );
						uiUtil.SetLongPressCheck( m_buttonTrans, true );

						euiButton.SetSE( m_buttonTrans, "MISSION_SKILL_BUTTON" );
					}

					uiUtil.SetActive( offsetTrans, "Hole", false );
				}

				animTrans = m_objButton.transform;
				if( ( animTrans != null ) ) {
					// Registers the five clip names that the other methods play.
					uiUtil.InitAnim(animTrans, new string[] {
						"chargemax" , "chargeidle" , "idle" , "open" , "close" ,
					} );
					uiUtil.PlayAnim(animTrans, "idle");
				}
			}
			
			if( ( m_buttonTrans != null ) ) {
				// The button stays hidden until SetSkillOrbInfo finds a valid skill and shows it.
				uiUtil.SetActive(m_buttonTrans, false);
			}

			if( ( m_cutoffUI != null ) ) {
				if( ( offsetTrans != null ) ) {
					// Parenting under Offset keeps the gauge on the button; the 128x128 black
					// texture at alpha 0.5 darkens the button while it is uncharged.
					uiUtil.SetParent(m_cutoffUI.trans, offsetTrans);
				}

				if( ( m_cutoffUI.texUI != null ) ) {
					m_cutoffUI.texUI.width			= 128;
					m_cutoffUI.texUI.height			= 128;
					m_cutoffUI.texUI.color			= Color.black;
					m_cutoffUI.texUI.alpha			= 0.5f;
					m_cutoffUI.texUI.depth			= CutOffDepth;
				}

				// Stays hidden until UpdateGauge shows it for an uncharged button.
				m_cutoffUI.DispOff();
			}
			if( ( windowUI != null ) ) {
				// Every event goes to the window's OnSkillButton; without a window, no callbacks
				// are raised.
				onSkillButton = new CallBackOnSKillButton(windowUI.OnSkillButton);
			}
		}
		// Set even when no button object was loaded.
		isInit = true;
	}

	// 外部からチャージ状態に設定
	public void ResetCharge()
	{
		// Empties the timer and cool time and refreshes the gauge, but does not change the charged
		// flag.
		realTime = 0f;
		m_coolTime = 0f;

		UpdateButton();
	}

	// 外部から溜め開始
	public void ForceCharge()
	{
		// Fills the timer and flips to charged, which raises OnChargedSkill; has no effect when
		// the button is already charged.
		if( ( charged == false ) ) {
			realTime = recastTime;
			// チャージへ遷移
			charged = true;
		}
	}

	public delegate void CallBackOnSKillButton( euiBattleSkillButton button, eEventType eventType );

	public enum eEventType {
		OnTouchButton,
		OnChargedSkill,
		OnTouchNG,
		OnChargeNG,
		OnMoveCenter,
	}

	#region スキルカテゴリー
	public enum eSkillKind {
		Unknown = 0,	//!< idler。
		Weapon,			//!< 武器。
		Protector,		//!< 防具。
		Class,			//!< ジョブ。
	};
	#endregion

	#region ボタンの状態管理
	private void SetButtonSprite( bool dark )
	{
		if( ( m_buttonTrans != null ) ) {
			// Sets the category icon and colours both labels, with dark selecting the dimmed
			// colours.
			uiUtil.SetSkillIcon( m_buttonTrans, skillCategory, false );
			uiUtil.SetSkillLabelColor(m_buttonTrans, "Label"   , skillCategory, dark);
			uiUtil.SetSkillLabelColor(m_buttonTrans, "Lv_Label", skillCategory, dark);
		}
	}

	private void UpdateButtonSprite()
	{
		SetButtonSprite(m_dark);
	}

	private void UpdateButton()
	{
		if( ( m_buttonCol != null ) ) {
			// The collider is on only when the button is touchable, charged, not in auto or multi
			// pause, and the Lua event control allows touch for this party slot; the field is
			// written only when the result differs.
			if( ( m_buttonCol.enabled != ( m_canTouch && m_charged && !m_autoPlay && !m_pauseMulti && Earth.Battle.LuaEvent.SkillButtonControl.IsTouchEnable(Earth.Battle.Index.GetIndex(partyOrder, false)) ) ) ) {
				m_buttonCol.enabled = m_canTouch && m_charged && !m_autoPlay && !m_pauseMulti && Earth.Battle.LuaEvent.SkillButtonControl.IsTouchEnable(Earth.Battle.Index.GetIndex(partyOrder, false));
			}
		}

		UpdateGauge();
	}

	// ゲージ計算
	private void UpdateGauge()
	{
		if( ( m_cutoffUI != null ) ) {
			if( ( m_charged == false ) ) {
				// Fill is the uncharged fraction: recastTime 10 and m_time 4 give 1 - 0.4 = 0.6,
				// and recastTime 0 gives 0; once charged, the overlay is hidden.
				m_cutoffUI.value = ( 0 < recastTime ) ? (Mathf.Clamp01( 1f - (m_time / recastTime) )) : ( 0f );
				m_cutoffUI.Disp();
			}
			else {
				m_cutoffUI.DispOff();
			}
		}
	}

	// 待機アニメ再生
	public void PlayIdleAnim( bool force = false )
	{
		if( ( m_visible == true ) ) {
			if( ( animTrans != null ) ) {
				// Passing force plays plain idle even when the button is charged.
				playingCharged = m_charged && !force ;
				uiUtil.PlayAnim(animTrans, playingCharged ? "chargeidle" : "idle");
			}
		}
	}

	// チャージアニメ再生
	public void PlayChargeAnim()
	{
		if( ( m_visible == true ) ) {
			// Without canTouch the full-charge animation is not played, and the idle variant is
			// used instead.
			if( ( m_canTouch == true ) ) {
				playingCharged = m_charged;
				uiUtil.PlayAnim(animTrans, playingCharged ? "chargemax" : "idle");
			}
			else {
				PlayIdleAnim();
			}
		}
	}

	// ボタンの状態はチャージ中か
	public bool  charged   {
								get {
									return m_charged;
								}
								set {
									// UpdateButton runs before the branches so the collider
									// already matches the new state when listeners are told.
									if( ( m_charged != value ) ) {
										m_charged = value;

										// ボタン状態更新
										UpdateButton();

										// 非チャージ状態へ
										if( ( m_charged != true ) ) {
											// Leaving the charged state restarts the timer from
											// zero.
											realTime = 0f;

											PlayIdleAnim();
										}
										// チャージ状態へ
										else {
											if( ( onSkillButton != null ) ) {
												onSkillButton( this, eEventType.OnChargedSkill );
											}
										}
									}
								}
							}

	// ボタンはチャージ可能か
	public bool  canCharge {
								get {
									return m_canCharge;
								}
								set {
									if( ( m_canCharge != value ) ) {
										m_canCharge = value;

										// Losing chargeability forces plain idle and sends
										// OnChargeNG; regaining it while already touchable and
										// charged sends OnChargedSkill again.
										if( ( m_canCharge != true ) ) {
											PlayIdleAnim( true );

											if( ( onSkillButton != null ) ) {
												onSkillButton( this, eEventType.OnChargeNG );
											}
										}
										else {
											if( ( ( canTouch == true ) && ( charged == true ) ) ) {
												if( ( onSkillButton != null ) ) {
													onSkillButton( this, eEventType.OnChargedSkill );
												}
											}
										}
									}
								}
							}

	// ボタンはタッチ可能か
	public bool  canTouch   {
								get {
									return m_canTouch;
								}
								set {
									if( ( m_canTouch != value ) ) {
										m_canTouch = value;

										// ボタン状態更新
										UpdateButton();

										// Losing touch sends OnTouchNG; regaining it while
										// chargeable and charged undarkens the button and sends
										// OnChargedSkill again.
										if( ( m_canTouch != true ) ) {
											if( ( onSkillButton != null ) ) {
												onSkillButton( this, eEventType.OnTouchNG );
											}
										}
										else {
											if( ( ( canCharge == true ) && ( charged == true ) ) ) {
												dark = false;
												if( ( onSkillButton != null ) ) {
													onSkillButton( this, eEventType.OnChargedSkill );
												}
											}
										}
									}
								}
							}

	// ボタンは暗いか
	public bool  dark   {
								get {
									return m_dark;
								}
								set {
									if( ( m_dark != value ) ) {
										m_dark = value;

										// 暗いフラグ反映
										UpdateButtonSprite();
									}
								}
							}
	#endregion

	#region スキルオーブ設定関連
	public long	skillOrbId { get {
		// Returns 0 when no orb is set.
		if( ( m_Orb == null ) ) { return 0; }
		return m_Orb.uniqueId;
	} }

	public infoSkillOrb skillOrb {
		get { return m_Orb; }
	}

	
	public void SetSkillOrbInfo(infoSkillOrb reqOrb)
	{
		// Compared by reference, so setting the same orb again does nothing.
		if (m_Orb != reqOrb)
		{
			m_Orb = reqOrb;
			// Clearing charged next restarts the timer at 0 if the button was charged, so a new
			// orb always starts uncharged.
			m_skillId = string.Empty;

			// ボタンはチャージ中にセットしない
			charged = false;

			// スキル情報取得
			if( ( m_buttonTrans != null ) ) {
				if( ( m_Orb == null ) ) {
					uiUtil.SetActive(m_buttonTrans, false);
				}
				else {
					// スキルオーブ設定
					entityTriggerSkill triggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get( m_Orb.skillId );
					
					// A skill id that has no trigger-skill entry hides the button and leaves
					// m_skillId null.
					if( ( triggerSkill == null ) ) {
						uiUtil.SetActive(m_buttonTrans, false);
						m_skillId = null;
					}
					else {
						m_skillId	= triggerSkill.id;

						uiUtil.SetLabelMsg(m_buttonTrans, "Label"   , triggerSkill.id);
						UpdateSkillLevelLabel();

						// Priority order: a guard skill, then a Class skillKind, then the skill's
						// own category.
						if (triggerSkill.IsGuardSkill())
						{
							skillCategory = eBATTLE_SKILL_CATEGORY.GUARD;
						}
						else if (skillKind == eSkillKind.Class)
						{
							skillCategory = eBATTLE_SKILL_CATEGORY.CLASS;
						}
						else
						{
							skillCategory = Earth.Battle.SkillCategory.Convert(triggerSkill.skillCategory);
						}
						rawSkillCategory = Earth.Battle.SkillCategory.Convert(triggerSkill.skillCategory);

						// スキルスプライト設定
						UpdateButtonSprite();

						// チャージ時間
						recastTime = triggerSkill.GetRecastTimeWithLevel(m_Orb.level);


						// フレンド適用
						SubParty							subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get( 1 );
						// partyOrder is used 1-based here, so partyOrder 1 reads the first friend
						// work.
						workObject			work     = subParty.GetFriendworks()[ partyOrder - 1 ];

						// When a friend work exists, its gauge parameter scales the base recast as
						// a percent: 20 s with 150 gives 30 s, and 0 or less gives 0, which
						// charges at once. Magic categories use MAGIGAUSE and all others use
						// PHYSGAUSE.
						if			( work != null ) {
							if		( ( ( skillCategory ==  eBATTLE_SKILL_CATEGORY.MAGIC     ) ) ||
									  ( ( skillCategory ==  eBATTLE_SKILL_CATEGORY.MAGIC_ETE ) ) ) {
								if	( work.GetParam(eWORK_PARAM.MAGIGAUSE) <= 0 ) {
									recastTime = 0;
								}
								else {
									recastTime = reqOrb.mTriggerSkill.GetRecastTimeWithLevel( reqOrb.level ) * work.GetParam(eWORK_PARAM.MAGIGAUSE) / 100f;
								}
							}
							else {
								if	( work.GetParam(eWORK_PARAM.PHYSGAUSE) <= 0 ) {
									recastTime = 0;
								}
								else {
									recastTime = reqOrb.mTriggerSkill.GetRecastTimeWithLevel( reqOrb.level ) * work.GetParam(eWORK_PARAM.PHYSGAUSE) / 100f;
								}
							}
						}

						m_coolTime = 0f;
						// The collider is first fetched here, so collider updates made before the
						// first orb is set have no effect.
						m_buttonCol = m_buttonTrans.GetComponent<BoxCollider>();
						UpdateButton();

						uiUtil.SetActive(m_buttonTrans, true);
					}
				}
			}
		}
	}

	private void UpdateSkillLevelLabel() {
		if( ( m_Orb == null ) ) {}
		else {
			// スキルレベル設定
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", m_Orb.level );
			uiUtil.SetLabelMsg(m_buttonTrans, "Lv_Label", "SYS_BTL_SKILL_LV");
		}
	}

	// スキルオーブ設定
	public void SetSkillOrb(eSKILL_CATEGORY orbCategory, long orbId)
	{
		// Set before the member lookup, so even a failed lookup keeps an orb-less button hidden
		// afterward.
		m_orbSetupEnd		= true;

		// Reads the member at partyOrder in party 1, then that member's orb; the orb can be null,
		// which clears the button.
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1,	partyOrder);		// ボタンはpartyOrderで更新されているため、表示中があれば必ず取得できる
		if (member == null){ return; }

		infoSkillOrb info = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(member.userid, orbCategory, orbId);

		SetSkillOrbInfo(info);
	}


	// スキルオーブid
	public string		skillId   {
										get {
											return m_skillId;
										}
										// Assignments are ignored; the id is always derived from
										// the orb.
										set {
											// 事前に設定できない なぜなら、オーブ情報で算出
										}
									}
	#endregion

	#region ボタン押下イベント
	public void OnTouchButton(GameObject obj)
	{
		// Taps reach the window only when the button is both charged and touchable.
		if( ( ( charged == true ) && ( canTouch == true ) ) ) {
			if( ( onSkillButton != null ) ) {
				onSkillButton( this, eEventType.OnTouchButton );
			}
		}
	}

	private void OnLongPress(GameObject sender)
	{
		if( ( ( canTouch == true ) && ( m_Orb != null ) ) ) {
			// Opens the detail popup for this orb; nothing happens when the button is untouchable
			// or has no orb.
			Earth.BattleUI.Window.OpenDetailPopup( 1, m_Orb, this, null );
		}
	}
	
	private void OnRelease(GameObject sender)
	{
		// The popup is closed on every release, and then the party character is asked to move its
		// skill button for this orb id.
		Earth.BattleUI.Window.CloseSkillDetailPopup();

		euiBattleWindow battleUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleWindow>();
		if( ( battleUI != null ) ) {
			euiBattleChara chara = battleUI.GetChara( partyOrder );
			chara.RequestMoveSkillButton( skillOrbId );
		}
	}
	#endregion

	#region 休止中
	public bool  pause   {
								get {
									return m_pause;
								}
								set {
									if( ( m_pause != value ) ) {
										m_pause = value;

										// Pausing dims the sprite, turns the collider off and
										// plays plain idle; unpausing restores the sprite and
										// collider, then forces plain idle if the friend work is
										// dead or cannot charge.
										if( ( m_pause != false ) ) {
											SetButtonSprite(true);
											// ボタン状態更新
											if( ( m_buttonCol != null ) ) {
												m_buttonCol.enabled = false;
											}
											PlayIdleAnim( true );
										}
										else {
											UpdateButtonSprite();
											// ボタン状態更新
											UpdateButton();
											
											SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
											workObject	work = subParty.GetFriendworks()[partyOrder - 1];
											
											bool bDeadOrNoMagi = work.IsDead() || !work.CanChargeSkill();
											PlayIdleAnim( bDeadOrNoMagi );
										}
									}
								}
							}

	public bool  pauseMulti   {
								get {
									return m_pauseMulti;
								}
								set {
									if( ( m_pauseMulti != value ) ) {
										m_pauseMulti = value;

										// Works like pause, but on resume only a dead friend work
										// forces plain idle.
										if( ( m_pauseMulti != false ) ) {
											SetButtonSprite(true);
											// ボタン状態更新
											if( ( m_buttonCol != null ) ) {
												m_buttonCol.enabled = false;
											}
											PlayIdleAnim( true );
										}
										else {
											SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
											workObject	work = subParty.GetFriendworks()[partyOrder - 1];
											
											UpdateButtonSprite();
											// ボタン状態更新
											UpdateButton();
											
											PlayIdleAnim( work.IsDead() );
										}
									}
								}
							}
	#endregion

	#region  オート
	public bool  autoPlay   {
								get {
									return m_autoPlay;
								}
								set {
									if( ( m_autoPlay != value ) ) {
										m_autoPlay = value;

										// Auto play turns the collider off; turning it off again
										// lets UpdateButton recompute the collider.
										if( ( m_autoPlay != false ) ) {
											// ボタン状態更新
											if( ( m_buttonCol != null ) ) {
												m_buttonCol.enabled = false;
											}
										}
										else {
											UpdateButton();
										}
									}
								}
							}
	#endregion

	#region レストア時
	public void SetRealTimeDirect(float time)
	{
		// Clamped to the current recastTime: with recastTime 10, 12 becomes 10 and -1 becomes 0.
		m_realTime = Mathf.Clamp( time, 0.0f, recastTime );
	}

	/// <summary>
	/// リストア時に溜め時間を指定する。
	/// </summary>
	public float		 chargedTime	{
											get { return realTime; }
											set {
												// Sets the timer for a restore and then clears
												// charged silently if it is below recast; no event
												// is raised.
												realTime = value;
												UpdateChargeState();
											}
										}
	#endregion

	public void QuickCharge( float chargeTime )
	{
		StartQuickCharge( chargeTime );
	}

	public bool IsQuickCharge()
	{
		return ( doQuickCharge != null );
	}

	#region クイックチャージ
	private void StartQuickCharge( float chargeTime )
	{
		// Does nothing once charged. A running coroutine is stopped, but its remaining total
		// carries into the new one, because quickChargeTotalTime is cleared only when a run ends.
		if( ( charged == true ) ) { return; }

		if( ( doQuickCharge != null ) ) {
			StopQuickCharge();
		}

		// The total is clamped to ±recastTime and spread over 1.5 s: recastTime 10 and chargeTime
		// 3 give a total of 3 and a rate of 2 per second; a negative chargeTime drains the timer.
		quickChargeTotalTime = Mathf.Clamp( quickChargeTotalTime + chargeTime, -recastTime, recastTime );
		quickChargeDelta     = quickChargeTotalTime / QuickChargeFixedSeconds;
		doQuickCharge        = DoQuickCharge( chargeTime );

		CoroutineMng.Start( doQuickCharge );
	}

	private void StopQuickCharge()
	{
		if( ( doQuickCharge == null ) ) { return; }

		CoroutineMng.Stop( doQuickCharge );
		doQuickCharge = null;
	}

	private void ResetQuickCharge()
	{
		StopQuickCharge();

		quickChargeTotalTime   = 0f;
		quickChargeDelta       = 0f;
	}

	private IEnumerator DoQuickCharge( float chargeTime )
	{
		float   charge = 0f;
		float   delta  = 0f;

		SetButtonSprite( false );

		uiUtil.PlayAnim( animTrans, "chargeidle" );


		while( true ) {
			// Each frame adds rate × battle deltaTime to both the timer, clamped by its setter,
			// and the running sum; the loop ends once the sum passes the requested total.
			delta   = quickChargeDelta * Earth.Battle.Time.deltaTime;
			realTime   += delta;
			charge += delta;

			// ゲージ更新
			UpdateGauge();

			if( ( recastTime < realTime      ) ) { break; }
			if( ( Mathf.Abs( quickChargeTotalTime ) < Mathf.Abs( charge ) ) ) { break; }
			yield return 0;			// 1フレ待機
		}

		quickChargeTotalTime = 0f;

		if( ( recastTime <= realTime ) ) {
			realTime = recastTime;

			UpdateGauge();
		}

		// Holds for half a second before restoring idle and the sprite; ResetQuickCharge then
		// clears doQuickCharge so IsQuickCharge turns false and Update resumes the normal fill.
		yield return new WaitForSeconds( 0.5f );	// リロードまで0.5秒待機

		uiUtil.PlayAnim( animTrans, "idle" );
		SetButtonSprite( m_dark );

		ResetQuickCharge();
	}

	public const float QuickChargeFixedSeconds = 1.5f;
	private float quickChargeDelta            = 0f;
	private float quickChargeTotalTime        = 0f;
	private IEnumerator doQuickCharge         = null;
	#endregion
    
	#region 更新
	private void Update()
	{
		// The normal fill runs only when the button is chargeable, unpaused, has an orb and no
		// quick charge is active.
		if( ( ( m_canCharge == true       )	&&
			  ( m_pause     != true       )	&&
			  ( m_Orb       != null		)	&&
			  ( IsQuickCharge() == false  )	) ) {
			// チャージ中
			if	( realTime < recastTime )	{
				float rate = Earth.BattleUI.Window.MasterSkillCastSpeedRate.GetParty( 1 );	// とりあえずプレイヤーのパーティのみ反映

				// Cool time consumes deltaTime × rate first; realTime grows only after that. With
				// deltaTime 0.02, recastSpeedRate 1 and rate 1.5, the timer gains 0.03 per frame.
				if ( m_coolTime > 0 ) {
					m_coolTime -= Earth.Battle.Time.deltaTime * rate;
				}
				else {
					realTime	+= Earth.Battle.Time.deltaTime * recastSpeedRate * rate;
				}

				// Reaching recast clamps the timer and flips to charged; otherwise UpdateButton
				// refreshes the gauge and the collider.
				if ( recastTime <= realTime ) {
					realTime = recastTime;

					charged = true;
				}
				else {
					UpdateButton();
				}
			}
			// 非チャージ状態から
			else if( ( m_charged != true ) ) {
				// A timer that is already full, such as after a restore or with recastTime 0,
				// flips to charged here.
				charged = true;
			}
		}
	}
    #endregion


    #region 外部アップデート
    /// <summary>
    /// Driven by an outside time value that ignores canCharge, pause and cool time: it refreshes
    /// the gauge while below recast and flips to charged once full.
    /// </summary>
    public void Update(float time)
	{
			realTime = time;

			if	( realTime < recastTime )	{
				if ( recastTime <= realTime ) {
					realTime = recastTime;

					charged = true;
				}
				else {

					UpdateButton();
				}
			}
			// 非チャージ状態から
			else if( ( m_charged != true ) ) {
				charged = true;
			}
	}

	public void UpdateChargeState()
	{
		// Only ever clears the flag; a full timer is turned into charged by the next Update.
		if (realTime < recastTime)
		{
			m_charged = false;
			UpdateGauge();
		}
	}

	#region デバック用
	/// <summary>
	/// Calls to this method are compiled away unless EARTH_DEBUG_MENU is defined.
	/// </summary>
	[System.Diagnostics.Conditional("EARTH_DEBUG_MENU")]
	void InitDebugSkillChargeView()
	{
		debugSkillChargeViewLabel = uiUtil.FindComponent<EarthUILabel>( m_buttonTrans, "Lv_Label" );
	}

	[System.Diagnostics.Conditional("EARTH_DEBUG_MENU")]
	void UpdateDebugSkillChargeView()
	{
		if( ( debugSkillChargeViewLabel == null ) ) {
			return;
		}

		if( ( isEnableDebugSkillChargeViewLabel == true ) ) {
			// One-shot flag: the label is refreshed once, and then the flag is cleared.
			isEnableDebugSkillChargeViewLabel = false;
			UpdateSkillLevelLabel();
		}
	}

	bool isEnableDebugSkillChargeViewLabel;
	EarthUILabel debugSkillChargeViewLabel;
	#endregion
    #endregion
}
