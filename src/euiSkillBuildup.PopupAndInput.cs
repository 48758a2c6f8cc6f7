/*
 * Builds the popups, the skill action bubble and the touch handlers of the skill buildup screen,
 * all driven by the shared m_state field. SetupPopupUI reads m_state to pick one popup body, fills
 * its text through msgMng placeholder inserts, attaches OK and back handlers, then shows the
 * matching popup root and resizes the text window. OnTouchEquip and OnTouchSkill move the screen
 * forward through ChangeState, or open the per-icon button bubble built by SetupPopupBtn.
 * OnTouchBack maps each state to the one it returns to, closing the euiSkillBuildupPopup scene
 * first when it leaves a popup. All input handlers except the tab handlers return early while
 * IsPlayCoroutine() is true.
 */
using UnityEngine;

#region EUI
//  スキル強化 [public]
public partial class euiSkillBuildup : euiBaseCommon {

  //----------------------------------------------------------------
  //  ポップアップ
  //----------------------------------------------------------------
  private void SetupPopupUI (GameObject obj, GameObject obj_comp, GameObject obj_success, GameObject obj2) {
    // The three popup roots are cached into m_cacheTransformList, the same list later handed to
    // m_buildupSkillInfo.Setup for the completion popup. obj2 is not cached, so its children are
    // reached by path.
    CacheTransform(obj, m_cacheTransformList);
    CacheTransform(obj_comp, m_cacheTransformList);
    CacheTransform(obj_success, m_cacheTransformList);
    // The completion state shows obj_comp and hides obj; every other state does the reverse.
    uiUtil.SetActive(obj, !(m_state == STATE.SKILL_BUILDUP_POPUP_COMP));
    uiUtil.SetActive(obj_comp, (m_state == STATE.SKILL_BUILDUP_POPUP_COMP));

    // ポップアップ以外は非表示にする
    SetTransActive("popupDispOffObject", false);

    // ----------------------------
    // ポップアップ表示非表示
    // ----------------------------
    bool isTextPopupDisp = false;
    // Each case of the switch sets exactly one of these flags, and the flags then switch the popup
    // roots on. A state with no case leaves them all false, which hides every popup root.
    bool isWarningPopup = false;
    bool isConfirmPopup = false;
    bool isSkillBuildup = false;  // スキル強化ポップアップ
    bool isLimitWarningPopup = false;  // LimitExp上限警告

    // The back button starts hidden; only the ERROR7/ERROR10 and ERROR9 cases turn it back on.
    uiUtil.SetActive(obj.transform, "Alchemy_Popup_Offset/Button_Back", false);

    switch (m_state) {
      // ERROR1 to ERROR5 only set a fixed message, and no OK handler is attached here.
      case STATE.SKILL_BUILDUP_POPUP_ERROR1:
        isTextPopupDisp = true;
        SetMsg("popupTextMessage", "SYS_SKILL_BLD_UP_ERROR1");
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR2:
        isTextPopupDisp = true;
        SetMsg("popupTextMessage", "SYS_SKILL_BLD_UP_ERROR2");
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR3:
        isTextPopupDisp = true;
        SetMsg("popupTextMessage", "SYS_SKL_SET_ERROR1");
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR4:
        isTextPopupDisp = true;
        SetMsg("popupTextMessage", "SYS_SKL_SET_ERROR4");
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR5:
        isTextPopupDisp = true;
        SetMsg("popupTextMessage", "SYS_SKL_SET_ERROR5");
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR6:
      case STATE.SKILL_BUILDUP_POPUP_ERROR8:
        {
          isTextPopupDisp = true;
          // Looks up the display text for the selected skill's skillId, plus its level as a
          // string.
          string skill_name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_SelectSkillUnique.skillId);
          string level = m_SelectSkillUnique.level.ToString();

          // ERROR6 uses MSG1 with no placeholders. ERROR8 uses MSG2, and its skill1/num1
          // placeholders are filled with the selected skill before SetMsg resolves the message.
          string msg_name = (m_state == STATE.SKILL_BUILDUP_POPUP_ERROR6) ? "SYS_SKILL_BUILDUP_POPUP_ERROR6_MSG1" : "SYS_SKILL_BUILDUP_POPUP_ERROR6_MSG2";
          if (m_state != STATE.SKILL_BUILDUP_POPUP_ERROR6) {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("skill1", skill_name);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num1", level);
          }
          SetMsg("popupTextMessage", msg_name);
          SetMsg("popupTextOKBtnLabel", "SYS_OK");
          euiButton.AddTouchEvent(GetTransform("popupTextOKBtn"), OnTouchPopupWarning6);
        }
        break;

      case STATE.SKILL_BUILDUP_POPUP_ERROR7:
      case STATE.SKILL_BUILDUP_POPUP_ERROR10:
        {
          isTextPopupDisp = true;
          string skill_name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(m_SelectSkillUnique.skillId);
          string level = m_SelectSkillUnique.level.ToString();

          // For ERROR7, skill1 is the skill already in slot m_selectSkillSlotNo of the selected
          // equipment, and skill2 is the one being set. If that slot returns no skill, skill1 and
          // num1 stay null. For ERROR10, skill1 and num1 are the selected skill itself and no
          // skill2 is inserted.
          string skill1_name = null;
          string skill1_level = null;
          if ( m_state == STATE.SKILL_BUILDUP_POPUP_ERROR7 ) {
            infoSkillOrb skill = m_SelectEquipmentUnique.GetSkill(null, m_selectSkillSlotNo );
            if (skill != null) {
              skill1_name = SingletonMonoBehaviour<msgMng>.instance.GetMsg(skill.skillId);
              skill1_level = "" + skill.level;
            }
          } else {
            skill1_name = skill_name;
            skill1_level = level;
          }
          SingletonMonoBehaviour<msgMng>.instance.InsertMsg("skill1", skill1_name);
          SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num1", skill1_level);

          if (m_state == STATE.SKILL_BUILDUP_POPUP_ERROR7) {
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("skill2", skill_name);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", level);
            SetMsg("popupTextMessage", "SYS_SKILL_BUILDUP_POPUP_ERROR7_MSG");
          }
          else {
            SetMsg("popupTextMessage", "SYS_SKILL_BUILDUP_POPUP_ERROR10_MSG");
          }
          SetMsg("popupTextOKBtnLabel", "SYS_SKILL_BUILDUP_POPUP_ERROR7_BTN");

          // Resizes the text popup for these two states: the message goes to y 48, the confirm
          // button to y -34, and the windows to 952x368 and 980x522. The layout pass at the end of
          // this method re-applies the Y positions and heights, and gives ERROR10 larger values.
          EarthUILabel msgLabel = euiLayoutBase.FindComponent<EarthUILabel>(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/label_Message");
          msgLabel.color = Color.white;
          msgLabel.transform.localPosition = new Vector3(0f, 48f);

          EarthUILabel btnLabel = euiLayoutBase.FindComponent<EarthUILabel>(obj.transform, "Alchemy_Popup_Offset/Button_Confirm/Confirm_Label");
          btnLabel.fontSize = 24;
          btnLabel.transform.localPosition = new Vector3(0f, 18f);
          btnLabel.transform.parent.localPosition = new Vector3(0f, -34f);

          EarthUISprite insideWin = euiLayoutBase.FindComponent<EarthUISprite>(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Message_InsideWin");
          insideWin.SetDimensions(952, 368);

          EarthUISprite msgWin = euiLayoutBase.FindComponent<EarthUISprite>(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Message_Win");
          msgWin.SetDimensions(980, 522);

          euiButton.AddTouchEvent(GetTransform("popupTextOKBtn"), OnTouchPopupWarning7);
          euiButton.AddTouchEvent(obj.transform, "Alchemy_Popup_Offset/Button_Back", OnTouchBack);
          uiUtil.SetActive(obj.transform, "Alchemy_Popup_Offset/Button_Back", true);

          // A new icon panel is created for both states. Only ERROR10 parents it into the text
          // popup, at y -43 and scale 0.9, and fills it with the equipment of the selected skill.
          // For ERROR7 the layout pass below unloads it and clears the field.
          m_SelectEquipmentPanel = AddLayout<euiIconItem>(null);
          m_SelectEquipmentPanel.ChangeLoadPriority(10);
          m_SelectEquipmentPanel.Load();

          if (m_SelectEquipmentPanel != null && m_state == STATE.SKILL_BUILDUP_POPUP_ERROR10) {
            uiUtil.SetParent(m_SelectEquipmentPanel.transform, obj.transform.FindChild("Alchemy_Popup_Offset/Popup_TextOnly"));
            m_SelectEquipmentPanel.transform.localPosition = new Vector3(0f, -43f);
            m_SelectEquipmentPanel.transform.localScale = new Vector3(0.9f, 0.9f);

            m_SelectEquipmentPanel.UpdateIconPanel(m_SelectSkillUnique.GetEquip());
          }
          m_SelectEquipmentPanel.Disp();

        }
        break;

      // The skill set confirm popup has three buttons: Back returns to base, Keep behaves like the
      // back key, and Select changes the skill.
      case STATE.SKILL_BUILDUP_POPUP_COMP_SET:
        isConfirmPopup = true;
        euiButton.AddTouchEvent(obj.transform, "Popup_Select/Button_Back", EarthUIButton.Trigger.OnClick, OnTouchPopupReturnBase);
        euiButton.AddTouchEvent(obj.transform, "Popup_Select/Button_Keep", EarthUIButton.Trigger.OnClick, OnTouchBack);
        euiButton.AddTouchEvent(obj.transform, "Popup_Select/Button_Select", EarthUIButton.Trigger.OnClick, OnTouchPopupChangeSkil);
        break;
      case STATE.SKILL_BUILDUP_POPUP_WARNING:
        isWarningPopup = true;
        SetMsg("popupConfirmText1", "SYS_SKILL_BLD_UP_WARNING1");
        SetMsg("popupConfirmText2", "SYS_SKILL_BLD_UP_WARNING2");
        SetMsg("popupConfirmText3", "SYS_SKILL_BLD_UP_WARNING3");
        break;
      // OK runs the skill take-off path, while Back goes through OnTouchBack, which returns to
      // SELECT_SKILL.
      case STATE.SKILL_BUILDUP_POPUP_ERROR9:
        isTextPopupDisp = true;
        SetMsg("popupTextMessage", "SYS_SKL_SET_ERROR9_MSG");
        euiButton.AddTouchEvent(obj.transform, "Alchemy_Popup_Offset/Button_Back", OnTouchBack);
        uiUtil.SetActive(obj.transform, "Alchemy_Popup_Offset/Button_Back", true);
        euiButton.AddTouchEvent(GetTransform("popupTextOKBtn"), OnTOuchMoveSceneSkillTakeOffExec);
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR11:
        isLimitWarningPopup = true;
        {
          // expNext is the exp still missing to reach m_buildupParam[1].min_exp, and expGet is the
          // total exp the chosen materials would give. For example, min_exp 1000 and exp 850 show
          // 150 as the next point. The shared "num" placeholder is overwritten between the two
          // labels, so each insert has to come directly before its SetLabelMsg.
          int expNext = (this.m_buildupParam[1].min_exp - m_SelectSkillUnique.exp);
          int expGet = CalcBuildupExpAll(m_SelectSkillUnique, this.FixSelectMaterials);

          SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", expNext);
          uiUtil.SetLabelMsg(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning/Info_Set01/Num_Obj/NextPoint_Label", "SYS_NUM_3");
          SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", expGet);
          uiUtil.SetLabelColor(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning/Info_Set02/Num_Obj/Point_Label", Color.red);
          uiUtil.SetLabelMsg(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning/Info_Set02/Num_Obj/Point_Label", "SYS_NUM_3");

          uiUtil.SetLabelMsg(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning/Info_Set01/Txt01_Label", "SYS_SKILL_BUILDUP_WARNING_LIMIT_INFO1");
          uiUtil.SetLabelMsg(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning/Info_Set02/Txt02_Label", "SYS_SKILL_BUILDUP_WARNING_LIMIT_INFO2");
          uiUtil.SetLabelMsg(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning/Img_Caution/Txt03_Label", "SYS_SKILL_BUILDUP_WARNING_LIMIT_INFO3");
        }
        break;

      // The completion display is handed to m_buildupSkillInfo with the before-buildup skill
      // m_BufBuildupBeforeSkill, the current skill and buildResult.
      case STATE.SKILL_BUILDUP_POPUP_COMP:
        isSkillBuildup = true;
        m_buildupSkillInfo.Setup(this, obj_comp ,obj_success, m_BufBuildupBeforeSkill, m_SelectEquipmentUnique ,m_SelectSkillUnique, buildResult, m_cacheTransformList, true);
        m_buildupSkillInfo.SetupPopupBuildupSkill();
        break;

    }

    // ポップアップセット
    SetTransActive("popupText", isTextPopupDisp);
    SetTransActive("popupWarning", isWarningPopup);
    SetTransActive("popupConfirmSkillSet", isConfirmPopup);
    SetTransActive("popupSkillBuildup", isSkillBuildup);

    // Every call removes these three children from obj2. That leaves Popup_Warning as obj2's
    // popup, and it and obj2 itself are shown only for ERROR11.
    uiUtil.Destroy(obj2.transform.FindChild("Alchemy_Popup_Offset/Popup_TextOnly"));
    uiUtil.Destroy(obj2.transform.FindChild("Alchemy_Popup_Offset/Popup_TrainFinish"));
    uiUtil.Destroy(obj2.transform.FindChild("Alchemy_Popup_Offset/Popup_TrainConfirm"));

    uiUtil.SetActive(obj2.transform, "Alchemy_Popup_Offset/Popup_Warning", isLimitWarningPopup);
    uiUtil.SetActive(obj2, isLimitWarningPopup);

    // This layout pass runs for every text-only state after its case has filled the message.
    if (isTextPopupDisp) {

      if (this.m_SelectEquipmentPanel != null) {
        // The equipment icon stays visible only for ERROR10.
        uiUtil.SetActive(this.m_SelectEquipmentPanel.gameObject, m_state == STATE.SKILL_BUILDUP_POPUP_ERROR10);
      }

      float buttonBackPosY;
      float buttonConfirmPosY;
      float msgPosY;
      float titlePosY;
      float imgTitlePosY;
      int insideHeight;
      int winHeight;

      // Compared with the other text states, ERROR10 moves the message and title up by 50 and the
      // title image by 54. It moves both buttons down by 50 and makes both windows 200 taller
      // (368→568, 522→722), leaving room for the equipment icon.
      if (m_state == STATE.SKILL_BUILDUP_POPUP_ERROR10) {
        buttonBackPosY = -168f;
        buttonConfirmPosY = -84f;
        msgPosY = 98f;
        titlePosY = 152f;
        imgTitlePosY = 190f;
        insideHeight = 568;
        winHeight = 722;
      }
      else {
        if (this.m_SelectEquipmentPanel != null) {
          // In every other text state an existing panel is unloaded and the field nulled, so only
          // ERROR10 keeps one.
          this.m_SelectEquipmentPanel.Unload();
          this.m_SelectEquipmentPanel = null;
        }

        buttonBackPosY = -118f;
        buttonConfirmPosY = -34f;
        msgPosY = 48f;
        titlePosY = 102f;
        imgTitlePosY = 136f;
        insideHeight = 368;
        winHeight = 522;
      }

      uiUtil.SetLocalPositionY(obj.transform, "Alchemy_Popup_Offset/Button_Back", buttonBackPosY);
      uiUtil.SetLocalPositionY(obj.transform, "Alchemy_Popup_Offset/Button_Confirm", buttonConfirmPosY);
      uiUtil.SetLocalPositionY(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/label_Message", msgPosY);
      uiUtil.SetLocalPositionY(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/label_Title", titlePosY);
      uiUtil.SetLocalPositionY(obj.transform, "Alchemy_Popup_Offset/Img_Title", imgTitlePosY);
      uiUtil.SetSpriteHeight(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Message_InsideWin", insideHeight);
      uiUtil.SetSpriteHeight(obj.transform, "Alchemy_Popup_Offset/Popup_TextOnly/Message_Win", winHeight);
    }
  }
  
     /// <summary>
     /// Shows a two-button bubble anchored to a tapped skill icon. Button1 is skill buildup, drawn
     /// invalid when the skill is at max level. Button2 opens the equip confirmation when the skill
     /// is equipped, or skill set otherwise. It returns without change if the icon, the popup, its
     /// skill or an initialised base object is missing, and it hides the popup before rebuilding
     /// it.
     /// </summary>
     private void SetupPopupBtn(euiIconItem icon) {
    if (icon == null || m_eui_popup_skill_btn == null) {
      return;
    }
    var infoSkill = icon.GetInfoSkill;
    if (infoSkill == null) return;
    euiBaseObject eui = m_eui_popup_skill_btn.GetBaseObject();
    if (eui == null || eui.IsInit() == false) return;
    m_eui_popup_skill_btn.DispOff();
    string btn1Title = "スキルの強化";
    string btn2Title = null;
    bool isEnable = true;
    UnityEngine.Transform btn1 = eui.cTransform.FindChild("Offset/Button1");
    UnityEngine.Transform btn2 = eui.cTransform.FindChild("Offset/Button2");
    UnityEngine.Transform window = eui.cTransform.FindChild("Offset/Window");
    UnityEngine.Transform close = eui.cTransform.FindChild("Offset/Close_Button");
    btn1.localPosition = new Vector3(104f, 0f);
    btn2.localPosition = new Vector3(-104f, 0f);

    // isEnable only feeds SetButtonValid below, which draws button1 in its invalid Yellow style at
    // max level.
    if (infoSkill.IsLevelMax()) {
      isEnable = false;
    }

    euiButton.AddTouchEvent(btn1, EarthUIButton.Trigger.OnClick, this.OnTouchPopupBtnBuildup);
    // 装備済みかどうかで
    if (infoSkill.IsEqup()) {
      btn2Title = "SYS_SKILL_CONF_EQUIP";      
      euiButton.AddTouchEvent(btn2, EarthUIButton.Trigger.OnClick, this.OnTouchPopupBtnEqupConf);
    }
    else {
      btn2Title = "SYS_SKILL_SET_TITLE";
      euiButton.AddTouchEvent(btn2, EarthUIButton.Trigger.OnClick, this.OnTouchPopupBtnSet);
    }

    euiBaseCommon.SetButtonValid(btn1, euiButton.eType.Yellow, (isEnable), true);
    uiUtil.SetLabelMsg(eui.cTransform, "Offset/Button1/Label", btn1Title);
    uiUtil.SetLabelMsg(eui.cTransform, "Offset/Button2/Label", btn2Title);

    // The popup is attached to the icon and its parent position is recorded before Disp. The
    // placement block below then reads that parent's localPosition.
    m_eui_popup_skill_btn.SetupInfoParent(m_eui_popup_skill_btn.transform, icon.transform);
    m_eui_popup_skill_btn.SetParentPosKeepInfo();
    m_eui_popup_skill_btn.Disp();

    var popupBase = m_eui_popup_skill_btn.GetBaseObject();
    if (popupBase != null && popupBase.transform.parent != null) {
      UnityEngine.Transform parent = popupBase.transform.parent;
      float wy = -100f;
      float px=0f;
      float ptx = 0f;
      // wsy ends up as the x position of the close button, and ptx as the x position of the
      // visible arrow.
      float wsy = 234f;

      ptx = parent.localPosition.x;

      // An unequipped non-weapon skill gets a single centred button, a 530-wide window, the close
      // button at LIST_END_OFS_Y3 and no button2. Otherwise both buttons sit at ±104 in a 920-wide
      // window with the close button at x 234.
      if (!infoSkill.IsEqup () && !infoSkill.isWeapon) {
        btn1.localPosition= Vector3.zero;
        uiUtil.SetSpriteWidth (window, 530);
        wsy = LIST_END_OFS_Y3;
        uiUtil.SetActive (btn2, false);
      } else {
        btn1.localPosition= new Vector3(104f, 0f, 0f);
        btn2.localPosition= new Vector3(-104f, 0f, 0f);
        uiUtil.SetSpriteWidth (window, 920);
        uiUtil.SetActive (btn2, true);
      }

      // In detail mode the bubble goes under the icon (wy -100) when the parent's y is above -100,
      // and over it at 98 otherwise. The parent is moved to x -27 and the arrow to x -182.
      if (icon.dispSetting.detailMode) {
        if (parent.localPosition.y > -100f) {
          wy = -100f;
        } else {
          wy = 98f;
        }
        px = -27f;
        ptx = -182f;
      } else {
        // スキル装備一覧
        if (parent.localPosition.y > 0f) {
          wy = -130f;
        }
        else {
          wy = 95f;
        }
      }
      // A negative wy means the bubble sits below the icon. That shows Arrow1 and hides Arrow2,
      // otherwise the reverse, and only the shown arrow gets ptx. Example: list mode with a parent
      // y of 20 gives wy -130 and Arrow1.
      bool isYUe = wy < 0f;
      uiUtil.SetLocalPositionX(parent, px);
      uiUtil.SetLocalPositionY(popupBase.transform, wy);
      UnityEngine.Transform arrow1 = eui.cTransform.FindChild("Offset/Arrow1");
      UnityEngine.Transform arrow2 = eui.cTransform.FindChild("Offset/Arrow2");
      uiUtil.SetActive (arrow1, isYUe);
      uiUtil.SetActive (arrow2, !isYUe);
      uiUtil.SetLocalPositionX((isYUe)?arrow1:arrow2, ptx);

      Vector3 p = close.localPosition;
      p.x = wsy;
      close.localPosition = p;

    }
  }

  //----------------------------------------------------------------
  //  スキルセットページの装備選択
  //----------------------------------------------------------------
  private void SetupSelectSetEquip() {
    // Prepares the equipment list used to pick where a chosen skill is set. It sets the title and
    // list size for SKILL_SELECT_EQUIP and builds the list at renderQueue+100 with touch,
    // long-press and dark-update callbacks. The footer shows only its fourth element. The list
    // opens on the weapon page with its header hidden. If m_SelectSetSkillPanel exists, the chosen
    // skill is shown as a non-touchable detail icon at y -125.
    euiBuildupUtil.SetTitleInfoSkill(m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP);
    euiBuildupUtil.SetupWinListSize(euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP, m_go_List.transform);
    m_setEquipTabList.SetupList(euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP, m_go_List, m_listFooter5UI, this.renderQueue + 100, this.OnTouchSetEquip, this.OnLongPressSetEquip, this.UpdateSetEquipListDark);
    uiUtil.SetParent(m_listFooter5UI.gameObject, m_offset);
    m_listFooter5UI.SetDispObject(false, false, false, true);

    euiBuildupUtil.SetupObjDisp(m_listFooter5UI.Trans, m_go_ButtonClear.transform, m_go_UI.transform, euiBuildupUtil.eSCENE_MODE.SKILL_SELECT_EQUIP);

    m_listFooter5UI.UpdateSortLabel();

    // Dark state is computed once here; the same method is also given to SetupList for later
    // refreshes.
    UpdateSetEquipListDark();
    m_setEquipTabList.SetupInitialPageEquip (eEQUIPMENT_PART.WEAPON);
    uiUtil.SetActive (m_go_List.transform, "Offset/Common_Obj/Header_Obj", false);
    if (this.m_SelectSetSkillPanel != null) {
      uiUtil.SetParent(m_SelectSetSkillPanel.transform, m_offset.transform);
      m_SelectSetSkillPanel.transform.localPosition = new Vector3(0f, -125f);
      m_SelectSetSkillPanel.transform.localScale = new Vector3(1f, 1f, 1f);
      m_SelectSetSkillPanel.dispSetting.touchEnable = false;
      m_SelectSetSkillPanel.dispSetting.dispFace = false;
      m_SelectSetSkillPanel.dispSetting.dispLevel = true;
      m_SelectSetSkillPanel.dispSetting.detailMode = true;
      m_SelectSetSkillPanel.UpdateIconPanel(m_SelectSkillUnique, false);
      m_SelectSetSkillPanel.Disp();
    }
  }

  private void SetupButtonEvent() {
    // 素材決定ボタン
    SetupButtonEvent("confirmMatMultiSelectBtn", OnTouchMoveSceneSelectMat);

    int i;
    // Slot button names are a prefix plus an index from 1 up to and including SelectMaxSkill. For
    // example, 3 gives confirmMat1..confirmMat3 and takeOffMat1..takeOffMat3.
    int loop_count_max = SelectMaxSkill;
    for (i=1;i<=loop_count_max;i++) {
      SetupButtonEvent("confirmMat" + (i), OnTouchMoveSceneSelectMat);
    }

    // 素材外す
    for (i=1;i<=loop_count_max;i++) {
      SetupButtonEvent("takeOffMat" + (i), OnTouchTakeOffMaterial);
    }

    // タブの押下イベント
    SetupButtonEvent("listBgSkillTabBtn1", OnTouchTab_SkillTab1);
    SetupButtonEvent("listBgSkillTabBtn2", OnTouchTab_SkillTab2);
    SetupButtonEvent("listBgSkillTabBtn3", OnTouchTab_SkillTab3);
    SetupButtonEvent("listBgSkillTabBtn4", OnTouchTab_SkillTab4);
    SetupButtonEvent("listBgSkillTabBtn5", OnTouchTab_SkillTab5);

    // The tab count is fixed at 5, and tab i gets the label key SYS_SKILL_CATE_i.
    for (i=1;i<=5;i++) {
      UnityEngine.Transform transSelectButtonTab = GetTransform("listBgSkillTabBtn" + i);
      if (transSelectButtonTab != null) {
        uiUtil.SetLabelMsg(transSelectButtonTab, "SubTab_Label", "SYS_SKILL_CATE_" + i);
      }
    }

    euiButton.AddTouchEvent(m_go_ButtonClear.transform, "Offset/Btn_Sort", EarthUIButton.Trigger.OnClick, OnTouchSelectClear);

    // スキル装備ボタン
    euiButton.AddTouchEvent(m_listFooter4UI.Trans, "Alchemy_Footer_Offset/Button_Set", EarthUIButton.Trigger.OnClick, OnTouchMoveSceneSkillTakeOff);
  }

  /// <summary>
  /// Toggles only the material confirm and take-off buttons. The tabs, clear button and footer
  /// buttons are left as they are.
  /// </summary>
  private void SetButtonEventEnableAll(bool enable) {
    // 素材決定ボタン
    SetButtonEventEnable("confirmMatMultiSelectBtn", enable);

    int i;
    int loop_count_max = SelectMaxSkill;
    for (i=1;i<=loop_count_max;i++) {
      SetButtonEventEnable("confirmMat" + (i), enable);
    }

    // 素材外す
    for (i=1;i<=loop_count_max;i++) {
      SetButtonEventEnable("takeOffMat" + (i), enable);
    }
  }


  /// <summary>
  /// Names that GetTransform cannot resolve are skipped without error, so a smaller layout needs no
  /// special case.
  /// </summary>
  private void SetupButtonEvent(string name, EarthUIButton.TouchAction action) {
    UnityEngine.Transform trans = GetTransform(name);
    if (trans != null) {
      euiButton.AddTouchEvent(trans, EarthUIButton.Trigger.OnClick, action);
    }
  }
  private void SetButtonEventEnable(string name, bool enable) {
    UnityEngine.Transform trans = GetTransform(name);
    if (trans != null) {
      euiButton.SetTouchEventEnable(trans, enable);
    }
  }


  // --------------------------------------
  // 入力関連
  // --------------------------------------
  public override void OnFallThroughPress(bool isDown) {
    // A touch that reaches no element records m_isTouch on press only. The setup popup is closed
    // on both press and release.
    if (IsPlayCoroutine()) { return; }

    if (isDown) {
      m_isTouch = true;
    }
    DispOffSetupPopup();
  }

  private void OnTouchBack(GameObject obj) {
    if (IsPlayCoroutine()) { return; }

    // nextState MAX means no state change. chStateIf false writes m_state directly instead of
    // calling ChangeState; ERROR2, ERROR4 and ERROR5 take that path.
    STATE nextState = STATE.MAX;
    bool chStateIf = true;
    bool _isPopup = false;

    if (!IsPlay ()) {
      return;
    }

    switch (m_state) {
      case STATE.SKILL_BUILDUP_SELECT_EQUIP:
        // From the equipment list, back ends the scene. A true isEndScene also blocks the state
        // change at the bottom.
        isEndScene = true;
        break;
      case STATE.SKILL_BUILDUP_SELECT_SKILL:
        // In skill mode, back returns to the set-equipment list. Otherwise the chosen equipment is
        // being changed, so the slot selection is reset first.
        if (m_isSkillMode) {
          nextState = STATE.SKILL_BUILDUP_SELECT_SET_EQUIP;
        } else {
          // 装備自体を変える場合はスロット情報リセット
          ResetSelectSlot();
          nextState = STATE.SKILL_BUILDUP_SELECT_EQUIP;
        }
        break;
      case STATE.SKILL_BUILDUP_SELECT_SET_EQUIP:
        nextState = STATE.SKILL_BUILDUP_SELECT_EQUIP;
        break;
      case STATE.SKILL_BUILDUP_CONFIRM:
        if (m_isSkillMode) {
          nextState = STATE.SKILL_BUILDUP_SELECT_EQUIP;
        } else {
          nextState = STATE.SKILL_BUILDUP_SELECT_SKILL;
        }
        break;
      case STATE.SKILL_BUILDUP_SELECT_MAT_SKILL:
        // 前回選択素材情報は破棄
        m_multiSelectInfo.AddResetCancel();
        // The material selection is discarded, then the screen returns to the set-equipment list
        // when m_isSkillSet is true, or to skill select otherwise.
        nextState = (m_isSkillSet) ? STATE.SKILL_BUILDUP_SELECT_SET_EQUIP : STATE.SKILL_BUILDUP_SELECT_SKILL;
        break;

      // ポップアップ系
      case STATE.SKILL_BUILDUP_POPUP_ERROR1:
        nextState = STATE.SKILL_BUILDUP_SELECT_SKILL;
        _isPopup= true;
        chStateIf = true;
        // ERROR1 hides the setup popup here and again in the _isPopup block below.
        DispOffSetupPopup();
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR2:
        nextState = STATE.SKILL_BUILDUP_SELECT_SKILL;
        _isPopup= true;
        chStateIf = false;
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR4:
      case STATE.SKILL_BUILDUP_POPUP_ERROR5:
        nextState = STATE.SKILL_BUILDUP_CONFIRM;
        _isPopup= true;
        chStateIf = false;
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR7:
      case STATE.SKILL_BUILDUP_POPUP_ERROR9:
        nextState = STATE.SKILL_BUILDUP_SELECT_SKILL;
        _isPopup= true;
        break;
      case STATE.SKILL_BUILDUP_POPUP_ERROR10:
        // The chosen skill is dropped before returning to material selection, so the next pick
        // starts empty.
        this.m_SelectSkillUnique = null;
        nextState = STATE.SKILL_BUILDUP_SELECT_MAT_SKILL;
        _isPopup= true;
        break;

      case STATE.SKILL_BUILDUP_POPUP_WARNING:
      case STATE.SKILL_BUILDUP_POPUP_ERROR3:
      case STATE.SKILL_BUILDUP_POPUP_ERROR11:
      case STATE.SKILL_BUILDUP_POPUP_COMP:
        nextState = STATE.SKILL_BUILDUP_CONFIRM;
        _isPopup= true;
        break;
      case STATE.SKILL_BUILDUP_POPUP_COMP_SET:
        nextState = STATE.SKILL_BUILDUP_SELECT_SKILL;
        _isPopup= true;
        // Leaving the skill set confirmation also leaves skill mode.
        this.m_isSkillMode = false;
        break;

      default:
        break;
    }

    // Any popup state first closes the euiSkillBuildupPopup scene, if it exists, and hides the
    // setup popup before the state changes.
    if (_isPopup) {
      euiSkillBuildupPopup scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
      if (scene != null) {
        scene.UICloseStart();
      }
      DispOffSetupPopup();
    }

    if (!isEndScene && nextState != STATE.MAX) {
      if(chStateIf){
      ChangeState(nextState);
      }else{
        this.m_state = nextState;
      }

    }
  }

  // 装備を選択
  private void OnTouchEquip(euiIconItem eui) {
    // Acts only on the equipment list. An equipment icon switches to equipment mode, stores the
    // equipment, resets the slots and moves to SELECT_SKILL. A faded (fadeForced) icon still
    // clears skill mode but goes no further. A skill icon switches to skill mode, stores the skill
    // and opens the button bubble.
    if (IsPlayCoroutine()) { return; }
    if (this.m_state != STATE.SKILL_BUILDUP_SELECT_EQUIP) return;
    if (eui == null) {
      return;
    }

    var info = eui.GetInfoEquip;

    if (info != null) {
      m_isSkillMode = false;
      if (eui.dispSetting.fadeForced) return;
      m_SelectEquipmentUnique = info;

      // スロット情報リセット
      ResetSelectSlot();

      ChangeState(STATE.SKILL_BUILDUP_SELECT_SKILL);
    }
    else {
      if (eui.GetInfoSkill != null) {
        m_isSkillMode = true;
        m_SelectSkillUnique = eui.GetInfoSkill;
        SetupPopupBtn(eui);
      }
    }
  }

  private void OnLongPressEquip(euiIconItem eui) {
    // A long press only checks the coroutine and does nothing more.
    if (IsPlayCoroutine()) { return; }
  }

  // スキルを選択
  public void OnTouchSkill(int slotNum, eSKILL_CATEGORY slotCategory, int slotRank, infoSkillOrb infoSkill) {
    // Taps count only in SELECT_SKILL and while no skill set is running in m_equipDetail.
    if (m_state != STATE.SKILL_BUILDUP_SELECT_SKILL) return;
    if (IsPlayCoroutine()) { return; }
    if (m_equipDetail.IsExecSetSkill()) {
      return;
    }

    if (m_isSkillMode) {

      // 前回選択スロット番号
      m_selectSkillSlotNo = slotNum;
      // Skill mode checks the slot in this order. Slot 0 gives ERROR6, and a slot that CanSkillSet
      // rejects gives ERROR8. An occupied slot gives ERROR7, the overwrite confirmation. Only an
      // empty, allowed slot starts StartSkillSet2.
      if (m_selectSkillSlotNo == 0) {
        ChangeState(STATE.SKILL_BUILDUP_POPUP_ERROR6);
      }
      else if (!euiBuildupUtil.CanSkillSet(this.m_SelectSkillUnique,this.m_SelectEquipmentUnique,m_selectSkillSlotNo)) {
        ChangeState(STATE.SKILL_BUILDUP_POPUP_ERROR8);
      }
      else if (infoSkill != null) {
        ChangeState(STATE.SKILL_BUILDUP_POPUP_ERROR7);
      }
      else {
          StartSkillSet2();
      }
    }
    else {
      // Outside skill mode the tapped slot and its skill, which may be null, are remembered, and
      // the setup popup opens for them.
      m_SelectSkillUnique = infoSkill;
      m_selectSkillSlotNo = slotNum;
      DispSetupPopup(slotNum, m_SelectSkillUnique);
    }
  }


  // 対象タブ
  private void OnTouchTab_SkillTab1(GameObject obj) {
    // Both tab handlers clear the list cursor, rebuild the material selection when
    // isSetupPageSkill is set, and play the tab animation. They switch the skill list only during
    // material selection and then refresh the selection label.
    if (m_iconListSkillNow != null) {
      m_iconListSkillNow.ResetCursorSelect();
    }

    if( this.isSetupPageSkill ){
      this.ResetupSelectMaterial();
    }

    SetTransPlayAnim("listBgSkillAnimator", "subtab1");

    // スキル切り替え
    if (m_state == STATE.SKILL_BUILDUP_SELECT_MAT_SKILL) {
      // Tab 1 lists ACTIVE skills.
      DispSkillList(eSKILL_CATEGORY.ACTIVE);
    }

    UpateSelectInfoLabel(m_iconListSkillNow);
  }

  private void OnTouchTab_SkillTab2(GameObject obj) {
    if (m_iconListSkillNow != null) {
      m_iconListSkillNow.ResetCursorSelect();
    }


    if( this.isSetupPageSkill ){
      this.ResetupSelectMaterial();
    }

    SetTransPlayAnim("listBgSkillAnimator", "subtab2");

    // スキル切り替え
    if (m_state == STATE.SKILL_BUILDUP_SELECT_MAT_SKILL) {
      // Tab 2 lists SUPPORT skills.
      DispSkillList(eSKILL_CATEGORY.SUPPORT);
    }

    UpateSelectInfoLabel(m_iconListSkillNow);
  }
}
#endregion
