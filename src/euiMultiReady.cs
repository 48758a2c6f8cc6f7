/*
 * Shows the screen shown before a multiplayer mission starts. It has a party panel, a message
 * label, start and back buttons, a countdown and a food panel copied from the party panel.
 * SceneMain loads the four UI assets, builds each part and then sets isInit. SetVisible starts
 * DispWait, which waits for isInit, plays the open animations and counts m_TimeOut down once per
 * second. A tap on start or the countdown reaching zero both go through OnTouchReady, which sends
 * one enter message per NPC in m_memberList and starts the mission. The back button sends a
 * standby-off message and ends the scene, and FinalizeScene releases everything that was loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiMultiReady : euiScene {
  public Action m_BackBtnCB;

  /// <summary>
  /// Number of human players, overwritten in SceneMain with the player list count; slots 1 up to
  /// this value show party members, and the slots after it show NPCs.
  /// </summary>
  public int m_currentPlauer = 1;
  /// <summary>
  /// Current NPC index; after Init it points at the last NPC placed, which OnTouchChangeMember
  /// removes and replaces.
  /// </summary>
  int m_npc = 1;
  /// <summary>
  /// Countdown in seconds; it is not reset on hide, so showing the screen again resumes from the
  /// remaining value.
  /// </summary>
  int m_TimeOut = 15;

  nguiObject m_MultiReadyUi;
  Transform mTrans;

  nguiObject m_MultiLabelUi;
  Transform mTransLabel;

  nguiObject m_ButtonUi;
  Transform mTransButton;

  nguiObject m_CounterUi;
  Transform mTransCounter;

  GameObject m_food;

  /// <summary>
  /// Running countdown coroutine or null, kept so SetVisible starts at most one and can stop it on
  /// hide.
  /// </summary>
  IEnumerator m_DispWaitCor;


  /// <summary>
  /// Members in the order their slots were filled, players first and then NPCs; OnTouchReady treats
  /// the positions after m_currentPlauer as the NPCs to enter.
  /// </summary>
  List<entityMember> m_memberList;
  /// <summary>
  /// Names of food sprites loaded in InitFood, released again in Unload.
  /// </summary>
  List<string> m_loadSpriteList;

  #region プロパティ
  public Transform cachedTransform {
    get { return mTrans; }
  }
  #endregion

  /// <summary>
  /// Fades the screen back in and releases the sprites, the food clone and the four UI objects.
  /// </summary>
  protected override void FinalizeScene() {
    nguiMng.instance.FadeIn(this, 0.375f);
    Unload();
  }

  protected override IEnumerator SceneMain()
  {
    nguiMng.instance.FadeOut(this, 1.0f, 0.375f);

    m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

    // Cleared before loading, so a DispWait already started by SetVisible waits until every part
    // is built.
    isInit = false;
    Load();
    // Each asset is awaited in turn; all four must finish before the error checks, and any failure
    // ends the scene without building anything.
    if ( false == m_MultiReadyUi.isLoaded ) yield return WaitLoadObject(m_MultiReadyUi);
    if ( false == m_MultiLabelUi.isLoaded ) yield return WaitLoadObject(m_MultiLabelUi);
    if ( false == m_ButtonUi.isLoaded ) yield return WaitLoadObject(m_ButtonUi);
    if ( false == m_CounterUi.isLoaded ) yield return WaitLoadObject(m_CounterUi);

    if ( m_MultiReadyUi.isError )
    {
      EndScene();
      yield break;
    }
    if ( m_MultiLabelUi.isError )
    {
      EndScene();
      yield break;
    }
    if ( m_ButtonUi.isError )
    {
      EndScene();
      yield break;
    }

    if ( m_CounterUi.isError )
    {
      EndScene();
      yield break;
    }

    Dictionary<PlayListKey, PlayerInfo> infoList = MultiPlayMng.instance.GetPlayerList();
    // For example, two entries in the player list give two player slots, and Init fills the
    // remaining slots with NPCs.
    m_currentPlauer = infoList.Count;

    Init();
    InitLabel();
    InitFood();
    InitBtn();
    InitCounter();

    isInit = true;
  }

  protected override void SetVisible(bool visible) {
    // Repeated calls with the same value do nothing, so the countdown is neither started twice nor
    // stopped twice.
    if ( m_visible == visible ) return;
    m_visible = visible;

    if ( visible == true ) {
      ChangeLoadPriority(m_MultiReadyUi);
      ChangeLoadPriority(m_MultiLabelUi);
      ChangeLoadPriority(m_ButtonUi);

      if ( null == m_DispWaitCor ) {
        m_DispWaitCor = DispWait();
        CoroutineMng.Start(m_DispWaitCor);
      }
    }
    else {
      // Hiding stops the countdown so it cannot start the mission while hidden; m_TimeOut keeps
      // its value.
      if ( null != m_DispWaitCor ) {
        CoroutineMng.Stop(m_DispWaitCor);
        m_DispWaitCor = null;
      }
      DispOffWait();
    }
  }

  IEnumerator DispWait()
  {
    while ( isInit == false ) yield return null;
    uiUtil.PlayAnim(mTrans, "open");
    uiUtil.PlayAnim(mTransLabel, "open");
    uiUtil.PlayAnim(mTransButton, "open");
    uiUtil.PlayAnim(mTransCounter, "open");
    uiUtil.PlayAnim(m_food, "open");

    // Ticks once per second: starting from 15, the label shows 14, 13 and so on down to 0, about
    // fifteen seconds after opening.
    while ( m_TimeOut > 0 )
    {
      yield return new WaitForSeconds(1.0f);
      m_TimeOut--;
      uiUtil.SetLabelText(mTransCounter, "Offset/Num_Label", m_TimeOut.ToString());
    }
    // With m_TimeOut at zero, OnTouchReady skips its confirmation dialog and starts the mission
    // whether or not every player is on standby.
    OnTouchReady(null);
    m_DispWaitCor = null;
  }

  void DispOffWait()
  {
    uiUtil.PlayAnim(mTrans, "close");
    uiUtil.PlayAnim(mTransLabel, "close");
    uiUtil.PlayAnim(mTransButton, "close");
    uiUtil.PlayAnim(mTransCounter, "close");
    uiUtil.PlayAnim(m_food, "close");
    // Each part is deactivated right after its close animation is started.
    uiUtil.SetActive(mTrans, false);
    uiUtil.SetActive(mTransLabel, false);
    uiUtil.SetActive(mTransButton, false);
    uiUtil.SetActive(mTransCounter, false);
    uiUtil.SetActive(m_food, false);
  }

  public override bool IsActive() {
    return uiUtil.IsActive(m_MultiReadyUi);
  }

  void Load() {
    if ( null == m_MultiReadyUi ) m_MultiReadyUi = LoadObject("Starting_Confirm05_UI");
    if ( null == m_MultiLabelUi ) m_MultiLabelUi = LoadObject("Multi_Label_UI");
    if ( null == m_ButtonUi ) m_ButtonUi = LoadObject("Starting_Btn_UI");
    if ( null == m_CounterUi ) m_CounterUi = LoadObject("Count_Down_UI");
  }

  void Unload() {
    UnloadSprites(ref m_loadSpriteList);
    GameObject.Destroy(m_food);
    DestroyObject(ref m_MultiReadyUi);
    DestroyObject(ref m_MultiLabelUi);
    DestroyObject(ref m_ButtonUi);
    DestroyObject(ref m_CounterUi);
  }

  /// <summary>
  /// Builds the party panel: hides each Add label, fills slots up to m_currentPlauer with party
  /// members and the remaining slots with NPCs not yet shown, and records each placed member in
  /// m_memberList.
  /// </summary>
  void Init() {
    m_MultiReadyUi.Instantiate(gameObject);
    Transform trans = mTrans = m_MultiReadyUi.transform;
    uiUtil.SetActive(trans, false);

    trans.localPosition = new Vector3(0, 250.0f);
    uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close" });

    for ( int i = 1 ; i <= GAMEDEFINE.PARTY_MEMBER_MAX ; i++ ) {
      GameObject go = uiUtil.FindGameObject(trans, "Offset/Add_Info/Add_Label_Set/Add0"+i+"_Label");
      go.SetActive(false);

      GameObject prChara = uiUtil.FindGameObject(trans, "Offset/Add_Info/Pr_Chara"+i);
      entityMember member = null;
      // A player slot takes the party member with the same index and disables the slot's sprite.
      if(i <= m_currentPlauer) {
        member = dbMember.instance.GetMember(eMemberLoc.PARTY, i);

        EarthUISprite sp = uiUtil.FindComponent<EarthUISprite>(prChara.transform, null);
        sp.enabled = false;
      }
      else {
        // Tries up to PARTY_MEMBER_MAX NPC indexes starting at m_npc, and advances m_npc past an
        // index with no member or one whose characterId matches a listed member. For example, if
        // NPC 1 shares a character with player 2, NPC 2 is tried next.
        for ( int j = 1; j <= GAMEDEFINE.PARTY_MEMBER_MAX; j++ ) {
          bool isSame = true;
          member = dbMember.instance.GetMember(eMemberLoc.NPC, m_npc);
          if ( null != member ) {
            // When no earlier slot yielded a member, the list is still null and the candidate is
            // accepted without a duplicate check.
            if ( null != m_memberList )
            foreach ( entityMember m in m_memberList ) {
              if ( member.characterId == m.characterId ) {
                m_npc++;
                isSame = false;
                break;
              }
            }
            // A non-duplicate NPC is kept, and its slot sprite is enabled to show the support
            // icon.
            if ( true == isSame ) {
              EarthUISprite sp = uiUtil.FindComponent<EarthUISprite>(prChara.transform, null);
              sp.enabled = true;
              uiUtil.SetSprite(prChara.transform, "Support_Mark", "bt_ope_icon01");
              break;
            }
          }
          else {
            m_npc++;
          }
        }
      }

      if(null != member) {
        if(null == m_memberList)
          m_memberList = new List<entityMember>();
        m_memberList.Add(member);

        // Unloading and then updating the face image reloads it before it is assigned to the slot
        // sprite.
        member.UnloadFaceImage();
        member.UpdateFaceImage();

        uiUtil.SetSprite(prChara.transform, "Face_Img", member.faceImage, true);
        uiUtil.SetLabelText(prChara.transform, "Name Label", member.name);
        uiUtil.SetLabelText(prChara.transform, "Status_Offset"+i+"/EXP_Set/EXP_Num_Label", member.GetLevel().ToString());
        Earth.Class.SetName(prChara.transform, ("Status_Offset"+i+"/EXP_Set/Job_Label"), member.classid);
      }
    }

    // With exactly three players, the fourth slot becomes tappable so its NPC can be swapped
    // through OnTouchChangeMember.
    if ( m_currentPlauer == 3 ) {
      euiButton.AddTouchEvent(trans, "Offset/Add_Info/Pr_Chara4", OnTouchChangeMember);
    }
  }

  void InitLabel() {
    m_MultiLabelUi.Instantiate(gameObject);
    Transform trans = mTransLabel = m_MultiLabelUi.transform;
    uiUtil.SetActive(trans, false);

    trans.localPosition = new Vector3(0, -140.0f);
    uiUtil.InitAnim(trans, new string[] { "idle_out", "open", "close" });
    // The message key carries the player count; for example, two players give SYS_MULTI_READY_2.
    uiUtil.SetLabelMsg(trans, "Offset/Multi_Label", ("SYS_MULTI_READY_"+m_currentPlauer));
  }

  void InitFood() {
    // Must run after Init, because it copies the instantiated party panel and reads mTrans; the
    // copy sits 170 units lower (250 - 170 = 80) with the same parent and scale.
    m_food = Instantiate(m_MultiReadyUi.gameObject) as GameObject;
    m_food.transform.parent = m_MultiReadyUi.gameObject.transform.parent;
    m_food.transform.localPosition = new Vector3(0, mTrans.localPosition.y-170.0f);
    m_food.transform.localScale = m_MultiReadyUi.gameObject.transform.localScale;
    GameObject info = uiUtil.FindGameObject(m_food.transform, "Offset/Add_Info");
    info.SetActive(false);
    GameObject slot = uiUtil.FindGameObject(m_food.transform, "Offset/Slot_food");
    slot.SetActive(true);

    uiUtil.InitAnim(m_food.transform, new string[] { "idle_out", "open", "close" });
    uiUtil.SetLabelMsg(m_food.transform, "Offset/Paper/Head Label", "SYS_DUNGEON_FOOD_TAKE");

    List<string> foodList = Earth.Multi.Scene.GetBaggageFood();
    // Without a food list, every slot is left as it was cloned.
    if ( null != foodList ) {
      for(int i = 1 ; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++ ) {
        bool isNotFood = true;
        string sltpath = "Offset/Slot_food/Slot" + i;
        // foodList[i-1] is read only for player slots, so the list needs at least m_currentPlauer
        // entries; a null or empty name falls through to the empty-slot branch.
        if(i <= m_currentPlauer && !string.IsNullOrEmpty(foodList[i-1])) {
          if ( IsLoadedSprite(foodList[i-1]) )
          {
            if ( m_loadSpriteList == null ) m_loadSpriteList = new List<string>();
            m_loadSpriteList.Add(LoadSprite(foodList[i-1]));
          }

          entityMember member = dbMember.instance.GetMember(eMemberLoc.PARTY, i);
          // A missing party member stops the loop, which leaves this slot and all later slots
          // unfilled.
          if ( null == member ) break;

          uiUtil.SetLabelText(m_food.transform, sltpath+"/Chara_Label", member.name);
          uiUtil.SetSprite(m_food.transform, sltpath+"/Icon_Item", foodList[i-1]);
          uiUtil.SetLabelMsg(m_food.transform, sltpath+"/Name_Label", foodList[i-1]);
          BoxCollider box = euiLayoutBase.FindComponent<BoxCollider>(m_food.transform, sltpath);
          // Colliders are disabled so the slots only display.
          if ( null != box ) box.enabled = false;

          isNotFood = false;
        }

        // Non-player slots, and players without food, show the Select variant with the empty frame
        // and a nothing message.
        if(true == isNotFood) {
          uiUtil.SetActive(m_food.transform, sltpath, false);
          uiUtil.SetActive(m_food.transform, sltpath+"_Select", true);
          uiUtil.SetSprite(m_food.transform, sltpath+"_Select/Slot_Frame", "itemframe_bg_Starting_none");
          BoxCollider box = euiLayoutBase.FindComponent<BoxCollider>(m_food.transform, sltpath+"_Select");
          if ( null != box ) box.enabled = false;
          uiUtil.SetLabelMsg(m_food.transform, sltpath+"_Select/Select_Label", "SYS_DUNGEON_FOOD_NOTHING");
        }
      }
    }
  }

  void InitBtn() {
    m_ButtonUi.Instantiate(gameObject);
    Transform trans = mTransButton = m_ButtonUi.transform;
    uiUtil.SetActive(trans, false);

    trans.localPosition = new Vector3(0, 4.0f);

    // Start is registered with AddTouchEvent and back with AddTouchEventOnce; EnableTouchButton
    // disables both once the mission starts.
    euiButton.AddTouchEvent(trans, "Offset/Btn_Set/Button_Start/Btn_Yellow", OnTouchReady);
    euiButton.AddTouchEventOnce(trans, "Offset/Btn_Set/Button_Back", OnTouchBack);
    euiButton.SetBackButton(trans, "Offset/Btn_Set/Button_Back");

    uiUtil.InitAnim(trans, new string[] {"open", "close"});
    uiUtil.SetLabelMsg(trans, "Offset/Btn_Set/Button_Start/Btn_Yellow/Start_Label", "SYS_MULTI_LOBBY_START");
  }

  void InitCounter() {
    m_CounterUi.Instantiate(gameObject);
    Transform trans = mTransCounter = m_CounterUi.transform;
    uiUtil.SetActive(trans, false);

    trans.localPosition = new Vector3(170.0f, -350.0f);
    uiUtil.InitAnim(trans, new string[] {"open", "close", "idle", "idle_out"});
    uiUtil.SetLabelMsg(trans, "Offset/Head_Label", "SYS_MULTI_UNTIL_START");
    uiUtil.SetLabelText(trans, "Offset/Num_Label", m_TimeOut.ToString());
  }

  /// <summary>
  /// Swaps the NPC in slot 4. It removes the member at the current NPC index from m_memberList,
  /// then searches forward for an NPC whose characterId is not already listed, and redraws the
  /// tapped slot.
  /// </summary>
  void OnTouchChangeMember(GameObject obj) {
    if(null == m_memberList) return;

    entityMember member = null;

    m_memberList.Remove(dbMember.instance.GetMember(eMemberLoc.NPC, m_npc));
    m_npc++;
    // NPC indexes cycle through 1, 2 and 3; for example, from 3 the next candidate is 1.
    if(m_npc > 3)
      m_npc = 1;

    // At most PARTY_MEMBER_MAX candidates are tried; a duplicate or a missing member advances the
    // index with the same wrap.
    for ( int j = 1; j <= GAMEDEFINE.PARTY_MEMBER_MAX; j++ ) {
      bool isSame = true;
      member = dbMember.instance.GetMember(eMemberLoc.NPC, m_npc);
      if ( null != member ) {
        foreach ( entityMember m in m_memberList ) {
          if ( member.characterId == m.characterId ) {
            m_npc++;
            if(m_npc > 3)
              m_npc = 1;
            isSame = false;
            break;
          }
        }

        if ( true == isSame ) {
          break;
        }
      }
      else {
        m_npc++;
        if(m_npc > 3)
          m_npc = 1;
      }
    }

    if(null != member) {
      if(null == m_memberList)
        m_memberList = new List<entityMember>();
      m_memberList.Add(member);
      // The face image is loaded only when missing, unlike Init, which always reloads it.
      if ( null == member.faceImage ) member.UpdateFaceImage();
      uiUtil.SetSprite(obj.transform, "Face_Img", member.faceImage, true);
      uiUtil.SetLabelText(obj.transform, "Name Label", member.name);
      uiUtil.SetLabelText(obj.transform, "Status_Offset4/EXP_Set/EXP_Num_Label", member.GetLevel().ToString());
      Earth.Class.SetName(obj.transform, "Status_Offset4/EXP_Set/Job_Label", member.classid);
    }
  }

  /// <summary>
  /// Starts the mission when every listed player is on standby (an empty list counts as ready) or
  /// when the countdown has reached zero. Otherwise it asks for confirmation and starts
  /// short-handed only on yes.
  /// </summary>
  void OnTouchReady(GameObject obj) {
    bool isReady = true;
    Dictionary<PlayListKey, PlayerInfo> infoList = MultiPlayMng.instance.GetPlayerList();
    foreach ( KeyValuePair<PlayListKey, PlayerInfo> info in infoList ) {
      if(false == info.Value.standby) {
        isReady = false;
        break;
      }
    }

    // The dialog is offered only while time remains; once the countdown reaches zero, the branch
    // below runs instead.
    if(false == isReady && m_TimeOut != 0) {
      msgInfo content = new msgInfo("SYS_MULTI_NOT_READY", eMsgKind.NORMAL);
      msgInfo yesmsg = new msgInfo("SYS_YES", eMsgKind.NORMAL);
      msgInfo nomsg = new msgInfo("SYS_NO", eMsgKind.NORMAL);
      Earth.Dialog.Disp(content, yesmsg, nomsg, (bool yes) => {
        if(yes) {
          #region 足りない人数で入る
          // Entries after the first m_currentPlauer are the NPCs, and each gets its own enter
          // message with its characterId and the npc flag. With three players and four listed
          // members, only entry 4 is sent.
          for(int cnt = 1; cnt <= m_memberList.Count; ++cnt) {
            if(cnt > m_currentPlauer)
              MultiPlayMng.instance.CreateProtocol("CC_PLAYER_ENTER_NPC", (string ParentKey) => {
                MultiPlayMng.instance.AddParam(ParentKey, "userCode", dbUser.instance.GetUserCode());
                MultiPlayMng.instance.AddParam(ParentKey, "CharacterNo", m_memberList[cnt-1].characterId);
                MultiPlayMng.instance.AddParam(ParentKey, "npc", true);
                MultiPlayMng.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
                MultiPlayMng.instance.SendMsg();
                MultiPlayMng.instance.CompleteMsg(ParentKey);
              });
          }
          #endregion

          EnableTouchButton(false);
          Earth.Multi.Scene.MissionStart();
        }
      });
    }

    if(isReady || m_TimeOut <= 0) {
      // A confirmation dialog left open from an earlier tap is closed before the mission starts.
      if(Earth.Dialog.IsDisp()) {
        Earth.Dialog.DispOff();
      }

      #region 足りない人数で入る
      for(int cnt = 1; cnt <= m_memberList.Count; ++cnt) {
        if(cnt > m_currentPlauer)
          MultiPlayMng.instance.CreateProtocol("CC_PLAYER_ENTER_NPC", (string ParentKey) => {
            MultiPlayMng.instance.AddParam(ParentKey, "userCode", dbUser.instance.GetUserCode());
            MultiPlayMng.instance.AddParam(ParentKey, "CharacterNo", m_memberList[cnt-1].characterId);
            MultiPlayMng.instance.AddParam(ParentKey, "npc", true);
            MultiPlayMng.instance.AddParam(ParentKey, "sendDt", EarthUtil.NowUnixTime());
            MultiPlayMng.instance.SendMsg();
            MultiPlayMng.instance.CompleteMsg(ParentKey);
          });
      }
      #endregion

      // Slot 4 and both buttons are disabled before MissionStart.
      EnableTouchButton(false);
      Earth.Multi.Scene.MissionStart();
    }
  }

  /// <summary>
  /// Leaves the room: sends a standby-off message with the log-off flag, reopens the room status in
  /// the multiplayer scene if one exists, runs m_BackBtnCB and ends this scene.
  /// </summary>
  void OnTouchBack(GameObject obj) {
    MultiPlayMng.instance.CreateProtocol("CC_PLAYER_STANDBY", (string ParentKey) => {
      MultiPlayMng.instance.AddParam(ParentKey, "userCode", dbUser.instance.GetUserCode());
      MultiPlayMng.instance.AddParam(ParentKey, "standby", false);
      MultiPlayMng.instance.AddParam(ParentKey, "LogOff", true);
      MultiPlayMng.instance.SendMsg();
      MultiPlayMng.instance.CompleteMsg(ParentKey);
    });

    euiMulti multiScene = nguiMng.instance.GetScene<euiMulti>();
    if ( null != multiScene ) multiScene.SetRoomStatus(true);

    if ( null != m_BackBtnCB ) m_BackBtnCB();

    EndScene();
  }

  /// <summary>
  /// The null checks allow this to be called before Init or InitBtn has set the transforms.
  /// </summary>
  void EnableTouchButton(bool enable) {
    if ( null != mTrans ) {
      euiButton.SetTouchEventEnable(mTrans, "Offset/Add_Info/Pr_Chara4", enable);
    }
    if ( null != mTransButton ) {
      euiButton.SetTouchEventEnable(mTransButton, "Offset/Btn_Set/Button_Start/Btn_Yellow", enable);
      euiButton.SetTouchEventEnable(mTransButton, "Offset/Btn_Set/Button_Back", enable);
    }
  }
}
