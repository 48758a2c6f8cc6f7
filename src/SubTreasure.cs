/*
 * Runs the treasure encounter of a mission scene: a box, pot or barrel model that scrolls past the
 * party and opens when tapped within reach. Init picks the model and the reward item from the
 * progress entry and its dungeon data, Load and IsLoaded chain the base scene with the box model,
 * and CoroutineUpdate drives the encounter. That coroutine waits for the model, spawns it with a
 * shadow, scrolls it each frame, handles an optional Lua scripted stop, opens it on tap, reports
 * and drops the item and fades the box out. It then syncs the result and waits for the session
 * reply before calling Clear.
 */
using UnityEngine;
using System.Collections;

public class SubTreasure : SubScene
{
	//--------------------------------------------------------------
	// メンバ変数
	//--------------------------------------------------------------
	protected SubModel		m_box;
	private GameObject		m_shadow;
	private Vector3 		vDPos;
	protected bool			m_playEvent;
	/// <summary>
	/// Set once the shadow is attached; opening waits for it.
	/// </summary>
	private bool 			isEndSetupShadow;
    public string           enemyId;
    private Camera battleCamera;
	/// <summary>
	/// Reach for opening: a tap counts only while vDPos.x is below this value.
	/// </summary>
	private float			TouchStart = 15f;
	/// <summary>
	/// Added to TouchStart for the scripted stop, so the script triggers at vDPos.x under 14.
	/// </summary>
	private float			StartScriptDist = -1f;
	/// <summary>
	/// False when there is no real box; the model is then hidden and taps are ignored.
	/// </summary>
	private bool			isEnable = true;
	public Vector3			tmpPos = default(Vector3);
	//--------------------------------------------------------------
	// 関数
	//--------------------------------------------------------------
	public SubTreasure( System.TimeSpan _time, System.TimeSpan _logspan, string _logid ) : base( SubScene.eKind.Treasure, _time, _logspan, _logid )
	{
	}
	public override void Init(entityProgressDetails entity)
	{
		SessionUtil.commTreasure obj = null;
		if(entity.commDungeonData != null && entity.commDungeonData.treasure != null)
		{
			obj = entity.commDungeonData.treasure;
		}
        enemyId = entity.enemyid1; 

		// Without treasure data, or with the NoneTreasurObj marker, the encounter is disabled:
		// enemyId is cleared and the placeholder model is hidden later.
		if(obj != null)
		{
			if(obj.treasureBox == GAMEDEFINE.NoneTreasurObj)
			{
                enemyId = null;
				SetBox( GAMEDEFINE.NoneTreasurObj );
                isEnable = false;
			}
			else
			{
                enemyId = obj.treasureBox;
				SetBox( obj.treasureBox );
                isEnable = true;
            }
		}
		else {
            enemyId = null;
            SetBox( GAMEDEFINE.NoneTreasurObj );
            isEnable = false;
        }

        // Relies on SetBox above having set m_playEvent: event pots take itemid1, otherwise
        // enemyid1 is used, and a real box then overrides both from its treasure data.
        m_itemId = (m_playEvent ? entity.itemid1 : entity.enemyid1);
		m_itemNum = entity.itemnum1;

		if(obj != null && obj.treasureBox != GAMEDEFINE.NoneTreasurObj)
		{
			m_itemId = obj.itemId1;
			m_itemNum = obj.itemNum1;
			// The entity is rewritten so that a box reward goes to treasureBoxId with itemid1
			// null, and any other reward goes to itemid1.
			if(Earth.Item.IsBox( m_itemId ))
			{
				//ドロップアイテムが箱だったときの対応
				entity.treasureBoxId = m_itemId;
				entity.itemid1 = null;
				entity.itemnum1 = m_itemNum;
			}
			else
			{
				//ドロップアイテムが箱じゃなかったときの対応
				entity.treasureBoxId = null;
				entity.itemid1 = m_itemId;
				entity.itemnum1 = m_itemNum;
			}
			if( entity.itemid1 != GAMEDEFINE.NoneItemID ) {
				UpdateItem( entity );
			}
		}
	}
	public override void Clear()
	{
		StopShadowCoroutine();

		if( m_box!=null ) {
			m_box.Clear();
			m_box = null;
		}
		base.Clear();
	}

	// 箱セット処理
	public void SetBox( string id )
	{
		// If GetFileInfo fails, no model is made and m_box keeps its earlier value; m_playEvent is
		// still updated from the id.
		string info1, info2;
		if( GetFileInfo( id, out info1, out info2 ) ) {
			m_box = new SubModel( SubModel.eType.TreasureBox, info1, info2 );
			// Boxの Transform の最終設定
			Vector3 pos;
			Vector3 rate;
			Vector3 scale;
			SubPartyData.GetParam( SubModel.eType.TreasureBox, 1, out pos, out rate, out scale, null, 1, -1, null );

			m_box.defaultPos = pos;
			m_box.defaultRot = rate;
			m_box.defaultScale = scale;
		}

		m_playEvent = EarthUtil.IsBattleTreasurEvent(id);
    }
	// 影表示・非表示
	public void SetShadowVisible( bool flag )
	{
		// Needs SetShadow to have run, since it reads the SubShadow component of m_shadow.
		m_shadow.gameObject.GetComponent<SubShadow>().SetVisible(flag);
	}

	public void SetShadow()
	{
		// Instantiates the shared shadow prefab and attaches it at once, so m_box must already
		// exist with its gameObject created.
		var Original = Resources.Load<GameObject>("Shadow/shadow_00");
		m_shadow = UnityEngine.Object.Instantiate(Original) as GameObject;
		ShadowLoadWait();
	}

	public void StopShadowCoroutine()
	{
	}

	public void ShadowLoadWait()
	{
		// The shadow follows the box by being its child on the same layer. Its size comes from a
		// BoxCollider's size, else from a SphereCollider's radius on every axis; with neither
		// collider, Setup is not called, but the shadow still counts as set up.
		m_shadow.layer = m_box.gameObject.layer;
		m_shadow.transform.parent = m_box.transform;
		SubShadow subShadow = m_shadow.gameObject.AddComponent<SubShadow>();
		BoxCollider boxC = m_box.gameObject.GetComponent<BoxCollider>();
		SphereCollider sphereC = m_box.gameObject.GetComponent<SphereCollider>();
		// "Shadow" という子がある場合はそちらを影の配置先に使用する
		Transform shadowTransform = m_box.transform.FindChild("Shadow");
		if (shadowTransform == null) {
			shadowTransform = m_box.transform;
		}
		if(boxC != null)
		{
			subShadow.Setup(shadowTransform, boxC.size);
		} 
		else if(sphereC != null)
		{
			Vector3 tmpSize = new Vector3(sphereC.radius, sphereC.radius, sphereC.radius);
			subShadow.Setup(shadowTransform, tmpSize);
		}
		isEndSetupShadow = true;
	}

	//--------------------------------------------------------------
	// 読込・開放
	//--------------------------------------------------------------
	public override void Load()
	{
		base.Load();

		if( m_box != null ) {
			m_box.Load();
		}
	}

	public override bool IsLoaded()
	{
		if( !base.IsLoaded() ) {
			return false;
		}
		if( m_box != null ) {
			if( !m_box.IsLoaded() ) {
				return false;
			}
		}
		return true;
	}
	//--------------------------------------------------------------
	// コルーチン
	//--------------------------------------------------------------
	public override IEnumerator CoroutineUpdate( SubParty party )
	{
        // Fetched first because CheckHitObjOnTap casts its tap ray through this camera.
        battleCamera = SingletonMonoBehaviour<uiCameraMng>.instance.GetMissionCamera();
		bool openFlag = false;
		float boxBrakeTime = 0f;
	if( party!=null ) {
		// The base scene coroutine finishes before the box appears, and the break effects are
		// loaded ahead of time so they can play on opening.
		yield return party.StartCoroutine( base.CoroutineUpdate( party ) );
		party.effectManager.Load("ef_break_tubo", 20);
		party.effectManager.Load("ef_break_taru", 20);

			// モデルロード待ち
			while(true)
			{
				if( m_box == null )
				{
					break;
				}
				// The party stands still while the model loads and walks again once it is ready.
				if( !m_box.IsLoaded() )
				{
					party.StopWalk();
					yield return new WaitForEndOfFrame();
				}
				else
				{
					party.PlayWalk();
					break;
				}
			}

			if( m_box!=null ) {
				// モデル生成
				party.CreateModel( m_box );
				// 影
				SetShadow();

				if(!isEnable && m_box.gameObject != null) {
					m_box.gameObject.SetActive(false);
				}

				vDPos = Vector3.zero;
				// 開けるまで待機
				while(true)
				{
					// vDPos.x is the negated GetNowDX distance. The box is drawn at defaultPos
					// shifted by it; values below TouchStart are within reach, and at 0 or below
					// the box counts as passed.
					vDPos.x = -GetNowDX( party );
					m_box.localPosition = m_box.defaultPos + vDPos;
					if(svBattleMng.instance.GetScriptFlag(svBattleMng.eBattleScriptFlag.StopTreasur))
					{
						// The script runs once: the party halts, the Mission_TsuboTaru Lua
						// function runs until finished, and the flag is cleared. If the battle UI
						// pause switch is on, the speed resets to 1 and the battle pauses. Frames
						// on this branch never check for taps.
						if(vDPos.x < TouchStart+StartScriptDist)
						{
							party.StopWalk();
							LuaMng.LuaInfo info = LuaMng.instance.CreateFromBattle( LuaMng.eReservedFunction.Mission_TsuboTaru );
							while(info != null)
							{
								if(info.isFinish)
								{
									break;
								}
								yield return null;
							}
							svBattleMng.instance.SetScriptFlag(svBattleMng.eBattleScriptFlag.StopTreasur, false);
							if(party != null)
							{
								party.PlayWalk();
								if(Earth.BattleUI.Switch.IsPause(party.partyNum))
								{
									system.instance.speedBattle = 1f;
									SubPartyMng.instance.PauseBattle(party.partyNum, true);
								}
							}
						}
					}
					else
					{

					// Opening needs a tap ray hit, a finished shadow, the box within reach, an
					// enabled box and no pause.
					if(CheckHitObjOnTap()  && isEndSetupShadow && vDPos.x < TouchStart && isEnable&&!SubPartyMng.instance.IsPause()) // タッチで開ける
					{
						if(m_playEvent){
						party.StopWalk();
						m_box.anim.PlayAnim (SubModelAnimator.eTag.Dead);
						// Used after opening to let the break play for 2 seconds. Boxes that are
						// not events leave it at 0, so that wait is skipped once the app has run
						// for over 2 seconds.
						boxBrakeTime = Time.realtimeSinceStartup;
						tmpPos = m_box.transform.position;
						if(enemyId == GAMEDEFINE.TuboId)
						{
							SoundMng.instance.PlaySE ("TSUBO_BREAK");
							party.effectManager.PlayEffect ("ef_break_tubo",tmpPos,1f);
						}else if(enemyId == GAMEDEFINE.TaruId)
						{
							SoundMng.instance.PlaySE ("TARU_BREAK");
							party.effectManager.PlayEffect ("ef_break_taru",tmpPos,1f);
						}
						SetShadowVisible(false);
						yield return 0;
						// Animators of party slots 1 to PARTY_MEMBER_MAX are cleared after the
						// one-frame yield.
						for( int pos = 1; pos <= GAMEDEFINE.PARTY_MEMBER_MAX; pos++)
						{
							SubChara chara = party.GetMember(pos);
							if(chara != null && chara.anim != null)
							{
								chara.anim.Clear();
							}
						}
						}

						
						// アイテム入手を伝える
						if( itemId != GAMEDEFINE.NoneItemID )
						{
							// Reports the item with its id inserted as the object, or the empty
							// pot message when there is no item.
							entityReport entity = new entityReport();
							entity.partynum = partyNum;
							entity.msgid = "ITEM_GET";
							entity.SetInsertMsg( 1, "object", Earth.Item.GetItemId( m_itemId ), eMsgKind.Item );
							Earth.UI.AddReport( entity );

						}
						else{
							Earth.UI.AddReport(new entityReport{
								partynum = partyNum,
								msgid	= "RPT_BATTLE_EMPTY_POT"}
								);
						}
						
						if( itemId != GAMEDEFINE.NoneItemID ) {
							
						// The drop waits for the party's drop UI, then TIME_WAIT_50 battle seconds
						// while the box keeps scrolling, and spawns one unit above where the box
						// broke.
						while(	!Earth.BattleUI.DropItem.IsLoaded(partyNum) )
						{
							yield return null;
						}
						if( itemId != null ) {
						
								yield return CoroutineMng.Start(WaitForBattleSeconds(party, GAMEDEFINE.TIME_WAIT_50));
								tmpPos.y += 1;
								SetDropPos(tmpPos);
								SoundMng.instance.PlayItemGetSound(Earth.Item.GetItemId( m_itemId ));
								PlayDropItem(false);
							}
						}
						else
						{
							
							// With no item, this only waits TIME_GET_TREASURE battle seconds.
							yield return CoroutineMng.Start(WaitForBattleSeconds(party, GAMEDEFINE.TIME_GET_TREASURE));
						}
						openFlag = true;
						break;
					}
					else{
					
						// The box passed without a tap: leave with openFlag false.
						if(vDPos.x <= 0f) // 完全に遠ざかったら終了
						{
							openFlag = false;
							break;
						}
					}

					}
					yield return new WaitForEndOfFrame();
				}
			}
		else
		{
				// With no model at all, this just waits until the spot has scrolled past.
				openFlag = false;
			while(true)
			{
				vDPos.x = -GetNowDX( party );
				if(vDPos.x <= 0f)
				{
					break;
				}
				yield return new WaitForEndOfFrame();
			}
		}

			//プレイヤーと箱が離れるの巻
		party.PlayWalk();
		// The box keeps scrolling for the rest of the 2 seconds since the break, then starts a 2
		// second alpha fade and scrolls for another 0.5 seconds; once it has passed, party updates
		// are held. Time is measured in battle delta time.
		if (openFlag)
		{
			var remainTime = 2f - (Time.realtimeSinceStartup - boxBrakeTime);
			if (remainTime > 0f) {
				while(remainTime > 0f)
				{
					vDPos.x = -GetNowDX( party );
					m_box.localPosition = m_box.defaultPos + vDPos;
					remainTime -= EarthUtil.GetBattleDeltaTime();
					if (vDPos.x <= 0f)
					{
						party.SetUpdateFlag(false);
					}
					yield return new WaitForEndOfFrame();
				}
			}

			m_box.anim.PlayAlphaAnim(0, 2f);
			remainTime = 0.5f;
			while(remainTime > 0f)
			{
				vDPos.x = -GetNowDX( party );
				m_box.localPosition = m_box.defaultPos + vDPos;
				remainTime -= EarthUtil.GetBattleDeltaTime();
				if (vDPos.x <= 0f)
				{
					party.SetUpdateFlag(false);
				}
				yield return new WaitForEndOfFrame();
			}
			
		}

		// 終パーティ動作再開
		if( SubPartyMng.instance.connect.IsMulti() ) {
			// In multiplayer, with the party held, the open flag is sent and peers are synced,
			// then the scene-end request is sent and synced again, with the box sliding left by
			// SpeedXPS per second during each wait. The flag is then sent as false and the party
			// resumes.
			party.SetUpdateFlag( false );

			//宝箱を空けたことを送受信する。(openFlag送受信)
			SendProtocolOpenFlag( openFlag );
			var iter = SubPartyMng.instance.connect.SyncWait();
			while( iter.MoveNext() ) {
				if( m_box != null ) {
					m_box.localPosition = m_box.localPosition + new Vector3( -SubPartyMng.instance.SpeedXPS * Time.deltaTime, 0f, 0f );
				}
				yield return iter.Current;
			}

			// 開放 or 空け失敗の情報送信(InvadeParam)
			party.RequestSessionOnEndScene( this, openFlag );
			iter = SubPartyMng.instance.connect.SyncWait();
			while( iter.MoveNext() ) {
				if( m_box != null ) {
					m_box.localPosition = m_box.localPosition + new Vector3( -SubPartyMng.instance.SpeedXPS * Time.deltaTime, 0f, 0f );
				}
				yield return iter.Current;
			}

			SendProtocolOpenFlag( false );
			party.SetUpdateFlag( true );
		} else {
			// プレイヤーの時
			entityProgressDetails entity = dbProgressDetails.instance.Get( 1, time );
			// In solo play, progress entry 1 at this scene's time is marked openTreasure whether
			// or not the box was opened.
			entity.openTreasure = true;

			// 開放 or 空け失敗の情報送信(InvadeParam)
			party.RequestSessionOnEndScene( this, openFlag );
		}

		// (様子見)応答待ち。ダンジョンの場合は到着、戦利品判定の結果を送信するまで待つ
		SessionData_Mission sessionData = svProgressMng.instance.sessionData;
		// The party stays held until its request ends and the session reports the encounter
		// finished, using the dungeon or the field flag according to the mission type.
		if( sessionData.isDungeon ) {
			while( party.isRequest || !svProgressMng.instance.sessionData.isFinishExplorationDungeonEndencounter ) {
				if( m_box != null ) {
					m_box.localPosition = m_box.localPosition + new Vector3( -SubPartyMng.instance.SpeedXPS * Time.deltaTime, 0f, 0f );
				}
				party.SetUpdateFlag( false );
				yield return null;
			}
		} else {
			while( party.isRequest || !svProgressMng.instance.sessionData.isFinishExplorationFieldEndencounter ) {
				if( m_box != null ) {
					m_box.localPosition = m_box.localPosition + new Vector3( -SubPartyMng.instance.SpeedXPS * Time.deltaTime, 0f, 0f );
				}
				party.SetUpdateFlag( false );
				yield return null;
			}
		}

		party.SetUpdateFlag( true );
	}
		// Releases the box model and base resources once the encounter ends, including when party
		// is null.
		Clear();

	}
     
    //宝箱アニメーションと効果音再生のためのプロトコル送受信
    private void SendProtocolOpenFlag( bool openFlag ) {
		// The message carries the user code, the flag and the current Unix time, and it is sent
		// and completed inside the builder callback.
		SingletonMonoBehaviour<MultiPlayMng>.instance.CreateProtocol( "CC_PLAYER_TREASURE_OPENFLAG", ( string pid ) => {
			SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( pid, "userCode", dbUser.instance.GetUserCode() );
			SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( pid, "openFlag", openFlag );
			SingletonMonoBehaviour<MultiPlayMng>.instance.AddParam( pid, "sendDt", EarthUtil.NowUnixTime() );
			SingletonMonoBehaviour<MultiPlayMng>.instance.SendMsg(false);
			SingletonMonoBehaviour<MultiPlayMng>.instance.CompleteMsg( pid );
		} );
	}
    /// <summary>
    /// Only the first touch is read, so mouse clicks never count. The ray reaches 1000 units and
    /// tests only the sub1_scene layer, so any collider on that layer counts as a hit.
    /// </summary>
    public bool CheckHitObjOnTap() {
        int touchCount = Input.touchCount;
        bool isClickable = false;
        Vector2 tapPos = Vector2.zero;

        if (touchCount > 0)
        {
            Touch tch = Input.touches[0];
            tapPos = tch.position;
            isClickable = true;
        }

        if (!isClickable)
        {
            return false;
        }

        Vector3 tmpTapPos = new Vector3(tapPos.x, tapPos.y, 0);
        Ray ray = battleCamera.ScreenPointToRay(tmpTapPos);
        RaycastHit hit;
        int maskVal = 1 << LayerMask.NameToLayer("sub1_scene");

        if (Physics.Raycast(ray, out hit, 1000f, maskVal)) {
            return true;
        }

        return false;
    }
		//何秒動いた判定なのか
    IEnumerator WaitForBattleSeconds( SubParty party, float sec ) {
		// Counts battle delta time rather than real time, and keeps the box scrolling each frame.
		float elapsedTime = 0f;
		while( elapsedTime < sec ) {
			elapsedTime += EarthUtil.GetBattleDeltaTime();
			vDPos.x = -GetNowDX( party );
			m_box.localPosition = m_box.defaultPos + vDPos;
			yield return null;
		}
	}

}
