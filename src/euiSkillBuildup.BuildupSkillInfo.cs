/*
 * Builds the before-and-after parameter labels for a skill orb and runs the result popup shown
 * after a skill buildup. The static helpers each register a message placeholder and then expand a
 * message key, and GetSkillParamLabelMsgTitle picks those keys from the skill's category and its
 * first action's content. The nested buildupSkillInfo holds the state of one result popup. Setup
 * stores references, SetupPopup caches transforms and lays out the panels and experience gauge,
 * and PopupUIOpen opens the scene and starts the gauge coroutine. From then on, gauge-end
 * callbacks, level-up effects and per-level gauge runs alternate until ResultDispEvent shows the
 * final buttons, while skip input short-cuts every wait.
 */
using Earth.BaseUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スキルビルドアップクラス
/// </summary>
public partial class euiSkillBuildup : euiBaseCommon
{

  /// <summary>
  /// スキル強化パラメータ
  /// </summary>
  /// <param name="title">ラベルタイトル</param>
  /// <param name="p1">パラメータ1</param>
  /// <param name="p2">パラメータ2</param>
  /// <param name="isPer">％判定</param>
  /// <param name="buf1">タイトルのラベル</param>
  /// <param name="buf2">強化前のラベル</param>
  /// <param name="buf3">強化後のラベル</param>
  private static void GetSkillParamLabelMsg(string title, int p1, int p2, bool isPer, out string buf1, out string buf2, out string buf3)
  {
    int addMode;
    // The title cell is expanded with no placeholder inserted first, so the title key is used as
    // plain text.
    uiUtil.GetLabelMsg(title, Color.white, false, out buf1, out addMode);
    addMode = 0;
    // The "num" placeholder must be registered right before each GetLabelMsg call, because the
    // expansion reads the value inserted last; swapping the order would show p2 in the before
    // cell.
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", p1);
    // isPer selects the percent key or the plain-number key; both read the same "num" value, so
    // only the suffix differs.
    uiUtil.GetLabelMsg(isPer ? "SYS_NUM_PER" : "SYS_NUM_3", Color.white, false, out buf2, out addMode);
    addMode = 0;
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", p2);
    uiUtil.GetLabelMsg(isPer ? "SYS_NUM_PER" : "SYS_NUM_3", Color.white, false, out buf3, out addMode);
  }

  /// <summary>
  /// スキル強化パラメータ（回数）
  /// </summary>
  /// <param name="title">ラベルタイトル</param>
  /// <param name="p1">パラメータ1</param>
  /// <param name="p2">パラメータ2</param>
  /// <param name="buf1">タイトルのラベル</param>
  /// <param name="buf2">強化前のラベル</param>
  /// <param name="buf3">強化後のラベル</param>
  private static void GetSkillParamLabelMsgAtkNum(string title, int p1, int p2, out string buf1, out string buf2, out string buf3)
  {
    int addMode;
    uiUtil.GetLabelMsg(title, Color.white, false, out buf1, out addMode);
    addMode = 0;
    // Unlike GetSkillParamLabelMsg, both the before and after cells here always use
    // SYS_BTL_SKILL_CT as the format key; the title passed in is the count label.
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", p1);
    uiUtil.GetLabelMsg("SYS_BTL_SKILL_CT", Color.white, false, out buf2, out addMode);
    addMode = 0;
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", p2);
    uiUtil.GetLabelMsg("SYS_BTL_SKILL_CT", Color.white, false, out buf3, out addMode);
  }

  /// <summary>
  /// スキル強化パラメータ（CT）
  /// </summary>
  /// <param name="title">ラベルタイトル</param>
  /// <param name="p1">パラメータ1</param>
  /// <param name="p2">パラメータ2</param>
  /// <param name="buf1">タイトルのラベル</param>
  /// <param name="buf2">強化前のラベル</param>
  /// <param name="buf3">強化後のラベル</param>
  private static void GetSkillParamLabelMsgCT(string title, int p1, int p2, out string buf1, out string buf2, out string buf3)
  {
    int addMode;
    uiUtil.GetLabelMsg(title, Color.white, false, out buf1, out addMode);
    addMode = 0;
    // The recast helper registers its value under "s" rather than "num", so SYS_RETIME_4 must
    // reference that placeholder name.
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", p1);
    uiUtil.GetLabelMsg("SYS_RETIME_4", Color.white, false, out buf2, out addMode);
    addMode = 0;
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", p2);
    uiUtil.GetLabelMsg("SYS_RETIME_4", Color.white, false, out buf3, out addMode);
  }

  /// <summary>
  /// スキル強化パラメータ表（行 A～C × タイトル・強化前・強化後）
  /// </summary>
  /// <param name="info">スキル</param>
  /// <param name="beforeLv">強化前のレベル</param>
  /// <param name="afterLv">強化後のレベル</param>
  /// <returns>行 A は効果値（レベルで回数が変わるスキルは回数）、B は命中率、C はリキャスト。
  /// タイトルが null の行は表示しない</returns>
  private static string[,] GetSkillParamLabel(infoSkillOrb info, int beforeLv, int afterLv)
  {
    // Three rows by three columns: [row,0] title, [row,1] before, [row,2] after. The early return
    // leaves every cell null.
    string[,] ret = new string[3, 3];
    entityTriggerSkill skill = info.GetTriggerSkill();
    if (skill == null || skill.GetSkillAction(0) == null)
    {
      return ret;
    }

    string label_atk_num, label_ct, label_hit_rate, label_v_rate, label_v_add;
    // Labels are always chosen from action 0, and the null check above guarantees that action
    // exists.
    GetSkillParamLabelMsgTitle(skill, 0, out label_atk_num, out label_ct, out label_hit_rate, out label_v_rate, out label_v_add);

    // A: 回数が上がるスキルは回数、それ以外は効果値（％）
    int count1 = skill.GetCountWithLevel(beforeLv);
    int count2 = skill.GetCountWithLevel(afterLv);
    // Row A shows the count only when the level change alters it, for example a count of 2 at the
    // before level and 3 at the after level; otherwise it falls back to the value rate.
    if (count1 != count2)
    {
      GetSkillParamLabelMsgAtkNum(label_atk_num, count1, count2, out ret[0, 0], out ret[0, 1], out ret[0, 2]);
    }
    else
    {
      // The rate is a fraction scaled to percent, so 1.5f becomes 150 and is formatted with the
      // percent key.
      int rate1 = Mathf.RoundToInt(skill.GetValueRateWithLevel(0, beforeLv) * 100f);
      int rate2 = Mathf.RoundToInt(skill.GetValueRateWithLevel(0, afterLv) * 100f);
      GetSkillParamLabelMsg(label_v_rate, rate1, rate2, true, out ret[0, 0], out ret[0, 1], out ret[0, 2]);
    }

    // B: 命中率
    int hit1 = Mathf.RoundToInt(skill.GetHitRateWithLevel(0, beforeLv));
    // Hit rate is rounded without the ×100 scaling used for the value rate, so GetHitRateWithLevel
    // is already read in percent units.
    int hit2 = Mathf.RoundToInt(skill.GetHitRateWithLevel(0, afterLv));
    GetSkillParamLabelMsg(label_hit_rate, hit1, hit2, true, out ret[1, 0], out ret[1, 1], out ret[1, 2]);

    // C: リキャスト（秒、切り捨て）
    int ct1 = (int)skill.GetRecastTimeWithLevel(beforeLv);
    int ct2 = (int)skill.GetRecastTimeWithLevel(afterLv);
    GetSkillParamLabelMsgCT(label_ct, ct1, ct2, out ret[2, 0], out ret[2, 1], out ret[2, 2]);

    return ret;
  }

  /// <summary>
  /// スキルパラメータ　参照テキストの取得
  /// </summary>
  /// <param name="skill">スキル</param>
  /// <param name="actNo">アクション番号</param>
  /// <param name="label_atk_num">ラベル文言</param>
  /// <param name="label_ct">ラベル文言</param>
  /// <param name="label_hit_rate">ラベル文言</param>
  /// <param name="label_v_rate">ラベル文言</param>
  /// <param name="label_v_add">ラベル文言</param>
  private static void GetSkillParamLabelMsgTitle(entityTriggerSkill skill, int actNo, out string label_atk_num, out string label_ct, out string label_hit_rate, out string label_v_rate, out string label_v_add)
  {
    //スキルの表記
    entityTriggerSkillAction action = skill.GetSkillAction(actNo);
    // is_heal decides whether the heal label set below replaces the category labels.
    bool is_heal = action.IsHeal();

    // Defaults used for any category or content not matched by the switches below; later blocks
    // only overwrite some of them.
    label_atk_num = "SYS_SKILL_PARAM_ATK_NUM";
    label_ct = "SYS_EQUIP_LABEL_CT";
    label_hit_rate = "SYS_SKILL_PARAM_HITRATE";
    label_v_rate = "SYS_SKILL_PARAM_V_RATE";
    label_v_add = "SYS_SKILL_PARAM_V_ADD";

    //カテゴリ別
    switch (skill.skillCategory)
    {
      case eSKILL_CATEGORY.TYPE_ATTACK:
        label_v_rate = "SYS_SKILL_PARAM_V_RATE";
        break;
      case eSKILL_CATEGORY.TYPE_DEFENSE:
        label_v_rate = "SYS_SKILL_PARAM_V_RATE";
        break;
      case eSKILL_CATEGORY.TYPE_SUPPORT:
        label_v_rate = "SYS_SKILL_PARAM_V_RATE2";
        label_v_add = "SYS_SKILL_PARAM_V_ADD";
        break;
      case eSKILL_CATEGORY.TYPE_HINDER:
        label_v_rate = "SYS_SKILL_PARAM_V_RATE3";
        label_v_add = "SYS_SKILL_PARAM_V_ADD2";
        break;
    }

    // A healing action overrides the category choice for every label except the recast label.
    if (is_heal)
    {
      label_atk_num = "SYS_SKILL_PARAM_ATK_NUM2";
      label_hit_rate = "SYS_SKILL_PARAM_HITRATE";
      label_v_rate = "SYS_SKILL_PARAM_V_RATE3";
      label_v_add = "SYS_SKILL_PARAM_V_ADD2";

      // Clearing is_heal for hp content lets the content switch below also run for hp heals, so
      // label_v_add ends up as SYS_SKILL_PARAM_V_ADD3 instead of the heal value.
      if (action.content == eSKILL_CONTENT.hp) is_heal = false;
    }

    // The content switch runs for non-heal actions and for hp heals, and it can override any label
    // chosen earlier.
    if (!is_heal)
    {
      switch (action.content)
      {
        case eSKILL_CONTENT.critical:
          label_v_add = "SYS_SKILL_PARAM_V_RATE4";
          break;
        case eSKILL_CONTENT.status:
          label_hit_rate = "SYS_SKILL_PARAM_V_RATE5";
          break;
        case eSKILL_CONTENT.Resurrect:
          label_hit_rate = "SYS_SKILL_PARAM_V_RATE6";
          break;
        case eSKILL_CONTENT.ChargedTime:
          label_v_rate = "SYS_SKILL_PARAM_V_RATE7";
          break;
        case eSKILL_CONTENT.hp:
          label_v_add = "SYS_SKILL_PARAM_V_ADD3";
          break;
        case eSKILL_CONTENT.actValue:
          label_v_rate = "SYS_SKILL_PARAM_V_RATE8";
          label_v_add = "SYS_SKILL_PARAM_V_ADD4";
          break;
        case eSKILL_CONTENT.tgStatusU:
          label_v_rate = "SYS_SKILL_PARAM_V_RATE9";
          label_v_add = "SYS_SKILL_PARAM_V_ADD5";
          break;
      }
    }
  }

  /// <summary>
  /// ビルドアップパラメータ
  /// </summary>
  public class buildupParam
  {
    /// <summary>
    /// In this file, index 0 of m_buildupParam holds the before state and index 1 the after state.
    /// Read from its uses, min_exp and max_exp bound the total experience of the level, and exp is
    /// progress counted from min_exp.
    /// </summary>
    public int min_exp;
    public int max_exp;
    public int exp;
    public int level;
    public int param;
    public bool maxlv;
    public int m_Param1;
    public int m_Param2;
    public int m_Param3;
    public int m_Param4;
    public int m_Param5;
    public int m_phase;
  }

  /// <summary>
  /// ビルドアップスキル情報
  /// </summary>
  public partial class buildupSkillInfo
  {
    /// <summary>
    /// m_mode is passed to SetupButtonLabel whenever button labels are refreshed.
    /// </summary>
    public BUILDUP_MODE m_mode;
    public euiBaseCommon common;
    public GameObject obj_comp;
    public GameObject obj_success;
    public euiBaseObject m_ui_Lvup;
    public infoSkillOrb beforeSkill;
    public infoEquipmentUnique baseEquip;
    public infoSkillOrb baseSkill;
    public eBUILD_RESULT buildupResult;
    public buildupParam[] m_buildupParam;
    public euiGaugeAnimator gaugeAnimPopup;
    public List<euiBaseCommon.cacheTransform> m_cacheTransformList;
    /// <summary>
    /// Defaults to true until Setup overwrites it; ResultDispEvent uses it to choose between
    /// waiting for a touch and going back to the top menu.
    /// </summary>
    private bool m_isEnd = true;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public buildupSkillInfo()
    {
      // Only the two slots are allocated here; CreateBuildupParam receives the array by ref and
      // fills it before anything reads the elements.
      m_buildupParam = new buildupParam[2];
    }

    // コルーチン
    IEnumerator coroutineResultGauge;
    /// <summary>
    /// Each coroutine handle is kept so Remove can stop it, and each coroutine sets its own handle
    /// back to null when it ends.
    /// </summary>
    IEnumerator coroutineLvupDisp;
    IEnumerator coroutineResultDisp;
    IEnumerator coroutineUpdateStartGauge;

    /// <summary>
    /// Set by LvupSkip. WaitTime, OnGaugeEndAnim, StartLvup and DispLevelUp all check it to shorten
    /// or skip their steps.
    /// </summary>
    bool m_isSkip;
    /// <summary>
    /// Level the gauge and panel currently display; it starts at the before level and moves toward
    /// m_buildupParam[1].level.
    /// </summary>
    public int m_gaugeAnimNowLevel;
    /// <summary>
    /// Ensures ResultGaugeEvent starts only once per InitBuildupExpGaugeAnim.
    /// </summary>
    public bool m_gaugeAnimFirst;
    /// <summary>
    /// Goes true only at the end of ResultDispEvent, and PopupUIOpen resets it.
    /// </summary>
    bool m_isFinished;

    public bool isFinished
    {
      get { return m_isFinished; }
    }

    /// <summary>
    /// 破棄
    /// </summary>
    public void Remove()
    {
      // m_buildupParam is cleared only inside this branch, so it stays set when no level-up effect
      // was ever created.
      if (m_ui_Lvup != null)
      {
        m_ui_Lvup.Unload();
        m_ui_Lvup = null;
        m_buildupParam = null;
      }
      // Stops every pending coroutine so no callback touches the popup after removal.
      if (coroutineResultGauge != null) CoroutineMng.Stop(coroutineResultGauge);
      if (coroutineLvupDisp != null) CoroutineMng.Stop(coroutineLvupDisp);
      if (coroutineResultDisp != null) CoroutineMng.Stop(coroutineResultDisp);
      if (coroutineUpdateStartGauge != null) CoroutineMng.Stop(coroutineUpdateStartGauge);
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    /// <param name="_common">寄り合い</param>
    /// <param name="_obj_comp">オブジェクト</param>
    /// <param name="_obj_success">オブジェクト</param>
    /// <param name="_beforeSkill">スキル</param>
    /// <param name="_baseEquip">装備</param>
    /// <param name="_baseSkill">スキル</param>
    /// <param name="_buildupResult">結果</param>
    /// <param name="_cacheTransformList">変形情報</param>
    /// <param name="isEnd">終了か</param>
    public void Setup(euiBaseCommon _common, GameObject _obj_comp, GameObject _obj_success, infoSkillOrb _beforeSkill, infoEquipmentUnique _baseEquip, infoSkillOrb _baseSkill, eBUILD_RESULT _buildupResult, List<euiBaseCommon.cacheTransform> _cacheTransformList, bool isEnd)
    {
      // Only stores references; SetupPopup must run afterwards to lay out the popup with them.
      common = _common;
      obj_comp = _obj_comp;
      obj_success = _obj_success;
      beforeSkill = _beforeSkill;
      baseEquip = _baseEquip;
      baseSkill = _baseSkill;
      buildupResult = _buildupResult;
      // ゲージアニメーションスクリプト
      gaugeAnimPopup = null;
      // Clearing the animator reference means SetupPopupBuildupSkill adds a new euiGaugeAnimator
      // rather than destroying the old one.
      m_gaugeAnimFirst = false;
      // 変形情報
      m_cacheTransformList = _cacheTransformList;
      m_isEnd = isEnd;
    }

    /// <summary>
    /// 経験値ポイントの更新
    /// </summary>
    /// <param name="now">経験値</param>
    /// <param name="max">ＭＡＸ</param>
    public void UpdateExpPointCB(int now, int max)
    {
      // Shows the experience still needed to reach the final state. For example, with a target of
      // 1000 + 250 = 1250, a gauge level starting at 900 and now = 200, the total is 1100 and the
      // label shows 150.
      int reqTotalExp = this.m_buildupParam[1].exp + this.m_buildupParam[1].min_exp;
      int minExp = this.baseSkill.mExp.GetExp(this.m_gaugeAnimNowLevel);
      now += minExp;
      int remainingExp = reqTotalExp - now;
      uiUtil.SetLabelNum(common.GetTransform("popupPointInfoLabel"), remainingExp);
    }

    /// <summary>
    /// UIパネルを更新
    /// </summary>
    /// <param name="setup">最初だけ処理</param>
    private void UpdatePanel(bool setup = false)
    {
      // The before skill is used as the icon's source, with its level overwritten by the gauge's
      // current level below.
      infoSkillOrb snapBefore = this.beforeSkill;

      // The popup scene may be missing, so every use of popupUI is guarded.
      euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();

      if (setup && popupUI != null)
      {
        if (popupUI.m_SkillPanelBuildup != null)
        {
          // The icon shows the level reached so far in the animation, not the final level.
          snapBefore.level = this.m_gaugeAnimNowLevel;
          popupUI.m_SkillPanelBuildup.UpdateIconPanel(snapBefore, true);
        }
      }

      //スキル強化用UIを書き換え
      euiSkillBuildup.UpdateParamLabel(this.common, this.baseSkill, true,
        "popup",
        this.m_buildupParam[0].level,
        this.m_gaugeAnimNowLevel);
    }

    /// <summary>
    /// 完了時ボタン表示切替
    /// </summary>
    /// <param name="visible">表示状態</param>
    private void SetButtonVisiblePopupResult(bool visible)
    {
      if (visible)
      {
        Transform trans_buildupcontinue_btn = this.common.GetTransform("popupBtnContinue");
        if (trans_buildupcontinue_btn != null)
        {
          // The continue button stays enabled only while the after state has not reached max
          // level.
          SetButtonValid(trans_buildupcontinue_btn, euiButton.eType.Yellow, !this.m_buildupParam[1].maxlv, true);
        }
      }
      // Continue, change and finish buttons are shown or hidden together.
      this.common.SetTransActive("popupBtnContinue", visible);
      this.common.SetTransActive("popupBtnContinueChange", visible);
      this.common.SetTransActive("popupBtnFinish", visible);
      //  フレーム兼ボタン

      Transform trans_buildup_frame = this.common.GetTransform("popupSkillBuildupOfs");
      if (trans_buildup_frame != null && trans_buildup_frame.parent != null)
      {
        // Button labels are refreshed on the parent of the buildup frame, using the current mode.
        SetupButtonLabel(m_mode, trans_buildup_frame.parent.gameObject);
      }
    }

    /// <summary>
    /// ビルドアップスキル ポップアップセットアップ
    /// </summary>
    public void SetupPopupBuildupSkill()
    {
      // A new popup always starts unskipped; LvupSkip sets the flag again.
      this.m_isSkip = false;

      infoSkillOrb snapBefore = this.beforeSkill;

      euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();

      Transform transOfs;

      if (popupUI != null)
      {
        transOfs = this.common.GetTransform("popupSkillBuildupOfs");
        if (transOfs != null)
        {
          // Fixed layout offset for the buildup frame inside the popup.
          uiUtil.SetLocalPositionY(transOfs, -24f);
        }

        transOfs = this.common.GetTransform("popupEquipPanelOfs");
        // パネル
        if (popupUI.m_SkillPanelBuildup != null)
        {
          if (transOfs != null)
          {
            // The skill icon panel is moved under the popup's offset node and made
            // non-interactive.
            uiUtil.SetParent(popupUI.m_SkillPanelBuildup.transform, transOfs);

            popupUI.m_SkillPanelBuildup.transform.localPosition = new Vector3(-75, -35);
            popupUI.m_SkillPanelBuildup.transform.localScale = new Vector3(0.9f, 0.9f);
            popupUI.m_SkillPanelBuildup.dispSetting.touchEnable = false;
            popupUI.m_SkillPanelBuildup.dispSetting.dispPanelBack = true;
            popupUI.m_SkillPanelBuildup.dispSetting.dispCount = true;
          }
          // The fade and icon refresh run even when the offset node is missing.
          popupUI.m_SkillPanelBuildup.dispSetting.fadeForced = false;
          popupUI.m_SkillPanelBuildup.UpdateIconPanel(this.baseSkill, false);
          popupUI.m_SkillPanelBuildup.Disp();
        }

        if (popupUI.m_SelectEquipPanel != null)
        {
          // Without base equipment the equipment panel is hidden and an empty frame is shown in
          // its place.
          if (this.baseEquip != null)
          {
            if (transOfs != null)
            {
              uiUtil.SetParent(popupUI.m_SelectEquipPanel.transform, transOfs);

              popupUI.m_SelectEquipPanel.transform.localPosition = new Vector3(-190, -35);
              popupUI.m_SelectEquipPanel.transform.localScale = new Vector3(1f, 1f);
              popupUI.m_SelectEquipPanel.dispSetting.touchEnable = false;
            }
            popupUI.m_SelectEquipPanel.UpdateIconPanel(this.baseEquip, false);
            popupUI.m_SelectEquipPanel.Disp();
          }
          else
          {
            popupUI.m_SelectEquipPanel.DispOff();
          }
        }

        // The empty frame is active exactly when there is no base equipment.
        uiUtil.SetActive(transOfs, "Empty_Flame01", this.baseEquip == null);

        // エンちゃんセットアップ
        euiBuildupUtil.SetBalloonSuccess(this.common.GetTransform("popupSuccess"),
          this.buildupResult,
          popupUI);

        euiBuildupUtil.SetUsagiSuccess(this.common.GetTransform("popupResChar"),
          this.buildupResult,
          popupUI);
      }

      // スキル
      // ゲージ
      Transform t_exp_bar = this.common.GetTransform("popupExpBar");
      // m_buildupParam must be filled before the gauge, the panel and the labels read it below.
      euiSkillBuildup.CreateBuildupParam(ref this.m_buildupParam,
        snapBefore,
        0,
        this.baseSkill);
      if (t_exp_bar != null)
      {
        Transform t_gauge = this.common.GetTransform("popupExpBarGauge1");
        Transform t_gauge_sub = this.common.GetTransform("popupExpBarGauge2");
        Transform t_frame = this.common.GetTransform("popupExpBarFrame");
        Transform t_bg = this.common.GetTransform("popupExpBarBg");
        Transform t_reqex = this.common.GetTransform("popupReqExp");

        if (t_gauge != null && t_gauge_sub != null && t_frame != null && t_bg != null && t_reqex != null)
        {
          // A leftover animator is destroyed so only one is attached to the exp bar.
          if (this.gaugeAnimPopup != null)
          {
            Destroy(this.gaugeAnimPopup);
            this.gaugeAnimPopup = null;
          }
          if (this.gaugeAnimPopup == null)
          {
            // The animator drives the main and sub gauges, and UpdateExpPointCB keeps the
            // remaining-experience label in step with the animation.
            this.gaugeAnimPopup = uiUtil.AddComponent<euiGaugeAnimator>(t_exp_bar, true);
            this.gaugeAnimPopup.Init(null,
              t_gauge.GetComponent<EarthUISprite>(),
              t_frame.GetComponent<EarthUISprite>(),
              t_bg.GetComponent<EarthUISprite>(),
              null);
            this.gaugeAnimPopup.InitSubGauge(t_gauge_sub.GetComponent<EarthUISprite>());
            this.gaugeAnimPopup.InitLabelLeft(t_reqex.GetComponent<EarthUILabel>(), UpdateExpPointCB);
            this.gaugeAnimPopup.InitSELabel("HOME_SKILL_EXP_BARUP", false);
          }
          // The gauge animation starts from the before level.
          this.m_gaugeAnimNowLevel = this.m_buildupParam[0].level;
          // ビルドアップゲージ情報を初期化
          InitBuildupExpGaugeAnim();
          // The gauge is set to its starting state without animating; the animated fill starts
          // later from UpdateBuildupExpGaugeAnim.
          euiSkillBuildup.UpdateExpGauge(this.m_buildupParam, this.gaugeAnimPopup, false);
        }

        // The icon panel is updated only when the exp bar transform exists.
        UpdatePanel(true);
      }

      // ラベル変更
      this.common.SetMsg("popupSkillBuildupTitle", "SYS_BLD_UP_POPUP_FIN_TITLE_S");

      // ボタン
      Transform trans_buildup_bt = this.common.GetTransform("popupBtnContinue");
      if (trans_buildup_bt != null)
        euiItemListFotter.SetBtnValid(trans_buildup_bt.gameObject, euiButton.eType.Yellow, this.baseSkill.GetLevelMax() > this.baseSkill.level);

      // ステータス
      euiSkillBuildup.UpdateParamLabel(this.common, this.baseSkill, true,
        "popup",
        this.m_buildupParam[0].level,
        this.m_buildupParam[1].level);

      // Arrows and after-values are hidden while the gauge animates.
      this.common.SetTransActive("popupBuildupLvArrow", false);
      this.common.SetTransActive("popupBuildupLv2", false);
      this.common.SetTransActive("popupBuildupParamAArrow", false);
      this.common.SetTransActive("popupBuildupParamA2", false);
      this.common.SetTransActive("popupBuildupParamBArrow", false);
      this.common.SetTransActive("popupBuildupParamB2", false);
      this.common.SetTransActive("popupBuildupParamCArrow", false);
      this.common.SetTransActive("popupBuildupParamC2", false);

      int beforeLv = this.m_buildupParam[0].level;
      int nowLv = this.baseSkill.level;

      string key = null;

      string skillId = this.baseSkill.skillId;
      // The skill id is inserted as a master message so the info text shows the skill's name.
      SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", skillId, eMsgKind.MASTER_MSG);

      // A level gain reports the new level; otherwise the text reports the unchanged before level.
      if (beforeLv < nowLv)
      {
        key = "SYS_SKILL_BLD_UP_POPUP_FIN_INFO1";
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("lv1", nowLv);
      }
      else
      {
        key = "SYS_SKILL_BLD_UP_POPUP_FIN_INFO2";
        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("lv1", beforeLv);
      }


      this.common.SetMsg("popupBuildupInfo", key);

      if (this.obj_success != null)
      {
        Vector3 pos;

        pos.x = 140;
        pos.y = 96;
        pos.z = 0f;

        // Fixed position for the success object in the popup.
        this.obj_success.transform.localPosition = pos;
      }

      Transform buildupInfoObj = this.common.GetTransform("popupBuildupInfoObj");

      if (buildupInfoObj != null)
      {
        // The info block stays hidden until ResultDispEvent shows it, and typing mode makes its
        // text appear gradually.
        uiUtil.SetActive(buildupInfoObj, false);
        uiUtil.SetLocalPositionY(buildupInfoObj, -24f);

        Transform info = this.common.GetTransform("popupBuildupInfo");
        EarthUILabel label = uiUtil.FindComponent<EarthUILabel>(info);
        if (label != null)
        {
          label.isTyping = true;
        }
      }

      // ボタンの切り替え
      this.SetButtonVisiblePopupResult(false);

      this.common.SetMsg("popupBtnContinueChangeLabel", "SYS_BLD_UP_POPUP_CONTINUE_BTN_S");

      this.common.SetTransActive("popupBtnNext", false);
      // Only the skip button and the point info are visible while the gauge runs.
      this.common.SetTransActive("popupBtnSkip", true);
      this.common.SetTransActive("popupPointInfo", true);
    }

    /// <summary>
    /// ビルドアップ経験値ゲージアニメーションを初期化
    /// </summary>
    private void InitBuildupExpGaugeAnim()
    {
      // Re-arms UpdateBuildupExpGaugeAnim so it can start the gauge again.
      this.m_gaugeAnimFirst = false;
    }

    /// <summary>
    /// ゲージコルーチン
    /// </summary>
    /// <returns></returns>
    public IEnumerator UpdateBuildupExpGaugeAnim()
    {
      // Waits while a gauge run is already marked as started, or while SetupPopupBuildupSkill has
      // not yet created the animator.
      while (this.m_gaugeAnimFirst || this.gaugeAnimPopup == null)
      {
        yield return new WaitForEndOfFrame();
      }

      if (this.m_gaugeAnimFirst == false && this.gaugeAnimPopup != null)
      {
        // Setting the flag first prevents a second start until InitBuildupExpGaugeAnim clears it.
        this.m_gaugeAnimFirst = true;

        coroutineResultGauge = ResultGaugeEvent();
        CoroutineMng.Start(coroutineResultGauge);
      }
      this.coroutineUpdateStartGauge = null;
    }

    IEnumerator ResultGaugeEvent()
    {
      // The half-second pause before filling is cut short if skip is pressed.
      yield return CoroutineMng.Start(WaitTime(0.5f));

      // OnGaugeEndAnim runs when this fill ends and decides whether another level follows.
      gaugeAnimPopup.StartAnimation(OnGaugeEndAnim);
      coroutineResultGauge = null;
      yield break;
    }

    /// <summary>
    /// ゲージ終了コールバック
    /// </summary>
    private void OnGaugeEndAnim()
    {
      if (gaugeAnimPopup == null) return;
      // With skip, levelUp covers the whole gap, for example old 3 and final 6 gives 3; otherwise
      // it is 1.
      int oldLv = m_gaugeAnimNowLevel;
      // スキップ時は最終レベルまでの差分を加算
      int levelUp = m_isSkip && (m_buildupParam[1].level != oldLv) ? (m_buildupParam[1].level - oldLv) : 1;
      bool isNext = (oldLv < (m_buildupParam[1].level));
      bool isLimit = false;

      // When the next step reaches a max-level final state, the step counts as the limit rather
      // than a further level. For example, old 5, final 6 and maxlv gives isLimit true and isNext
      // false.
      if (isNext && (oldLv + levelUp >= m_buildupParam[1].level) && m_buildupParam[1].maxlv)
      {
        // レベル上限の場合は表示する
        isLimit = true;
        isNext = false;
      }
      if (m_isSkip)
      {
        // ゲージ
        m_gaugeAnimNowLevel = (m_buildupParam[1].level);
        StartGaugeNextLevel(m_isSkip);

        UpdatePanel();

        // A level-up effect already running is stopped and hidden before the new one starts, so
        // only one runs at a time.
        if (coroutineLvupDisp != null)
        {
          CoroutineMng.Stop(coroutineLvupDisp);
          coroutineLvupDisp = null;
          DispOffLevelUp();
        }
        coroutineLvupDisp = StartLvup(isNext, isLimit);
        CoroutineMng.Start(coroutineLvupDisp);
      }
      else
      {
        // Without skip, a pending level or the limit leads to the level-up effect; otherwise the
        // result display starts at once.
        if (isNext || isLimit)
        {
          coroutineLvupDisp = StartLvup(isNext, isLimit);
          CoroutineMng.Start(coroutineLvupDisp);
        }
        else
        {
          coroutineResultDisp = ResultDispEvent(m_isSkip);
          CoroutineMng.Start(coroutineResultDisp);

          UpdatePanel();
        }
      } 
    }

    /// <summary>
    /// Part of the per-level loop: the gauge ends, then StartLvup, then StartGaugeNextLevel, which
    /// ends the gauge again, until the final level, where the result display takes over.
    /// </summary>
    private IEnumerator StartLvup(bool next, bool limit)
    {
      if (next || limit)
      {
        DispLevelUp();
        // The 1.5-second effect display ends early on skip.
        yield return CoroutineMng.Start(WaitTime(1.5f));
        if (m_ui_Lvup != null)
        {
          Earth.BaseUI.BaseObject.DispOff(m_ui_Lvup);
        }
      }

      // Another gauge run follows only without skip and while more levels remain; DispLevelUp has
      // already advanced m_gaugeAnimNowLevel.
      if (next && !m_isSkip)
      {
        //  ゲージ再生
        StartGaugeNextLevel();
      }
      else
      {
        coroutineResultDisp = ResultDispEvent(m_isSkip);
        CoroutineMng.Start(coroutineResultDisp);
        UpdatePanel();

        // The skip button is hidden once the result display starts.
        common.SetTransActive("popupBtnSkip", false);
      }
      DispOffLevelUp();
      coroutineLvupDisp = null;
      yield break;
    }

    /// <summary>
    /// レベル上昇
    /// </summary>
    private void DispLevelUp()
    {
      // The level-up jingle is played only when no jingle is playing already.
      if (SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true) == false)
      {
        SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleLEVELUP", false, false, null);
      }
      // スキップの場合はポップアップを更新しない
      if(!m_isSkip) SetGaugeNextLevel();

      // エフェクト表示
      euiSkillBuildupPopup popup = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();

      // エフェクト表示は暫定処置
      Transform transP = (popup != null) ? popup.GetOffsetTrans() : null;
      // Fallback position under the popup's offset node, used when the icon has no level label.
      Vector3 pos = new Vector3(25, 285, 0);

      if (popup != null && popup.m_SkillPanelBuildup != null)
      {
        euiIconItem ii_panel = popup.m_SkillPanelBuildup;

        Transform sub_p = null;
        if (ii_panel.m_panel != null)
        {
          sub_p = ii_panel.m_panel.labelLevel.transform;
        }

        // When the icon's level label exists, the effect is attached there at zero offset and the
        // label gets a Poyon bounce.
        if (sub_p != null)
        {
          transP = sub_p;
          pos = new Vector3(0, 0, 0);
          Poyon p = NGUITools.AddMissingComponent<Poyon>(transP.gameObject);
          p.poyonStart(30);
        }
      }

      string[] animNames = new[] { "open" };
      int depth = 250;
      float scale = 1.0f;
      Earth.BaseUI.BaseObject.Info info = new Earth.BaseUI.BaseObject.Info(popup,
           AB_LVUP_EFFECT,
           pos,
           scale,
           transP,
           animNames,
           depth,
           m_ui_Lvup);
      // The previous effect handle is passed in, and the returned handle replaces it for DispOff
      // and Remove.
      m_ui_Lvup = Earth.BaseUI.BaseObject.Disp(info);
    }

    private void DispOffLevelUp()
    {
      // Hides the effect only when it is currently displayed.
      if (m_ui_Lvup != null && m_ui_Lvup.IsDisp())
      {
        Earth.BaseUI.BaseObject.DispOff(m_ui_Lvup);
      }
    }

    /// <summary>
    /// レベルを次に進める
    /// </summary>
    private void SetGaugeNextLevel()
    {
      // Advances the shown level by one and redraws the panel and labels to match.
      m_gaugeAnimNowLevel++;
      UpdatePanel();
    }

    /// <summary>
    /// ゲージアニメーション開始
    /// </summary>
    private void StartGaugeNextLevel(bool skip = false)
    {
      // Builds the gauge range for the current level. For example, GetExp(4) = 1000 and GetExp(5)
      // = 1500 give a range of 500.
      int min_exp = baseSkill.mExp.GetExp(m_gaugeAnimNowLevel);
      int max_exp = baseSkill.mExp.GetExp(m_gaugeAnimNowLevel + 1);
      int nextLevelExp = max_exp - min_exp;

      // 次レベルの範囲をゲージの終点に指定
      // 現在経験値地からゲージを開始する

      int animStartPoint = 0;
      // Intermediate levels fill the whole range; at the final level the fill stops at the skill's
      // progress, so exp 1200 ends at 200 of 500.
      int animEndPoint = (m_gaugeAnimNowLevel < m_buildupParam[1].level) ?
        nextLevelExp :
        baseSkill.exp - min_exp;

      // スキップで最大レベルに達した場合は
      // 前レベルからの経験値をゲージの範囲にする

      if (skip && m_buildupParam[1].maxlv)
      {
        // When skip reaches max level, the range runs from the previous level's start to the final
        // min_exp, and the gauge is shown full.
        int exp = baseSkill.mExp.GetExp(m_gaugeAnimNowLevel - 1);
        animEndPoint = nextLevelExp = m_buildupParam[1].min_exp - exp;
      }
      // スキップの場合リミットまで一気に上げる処理
      if (skip && !m_buildupParam[1].maxlv)
      {
        // 最小合計経験値
        int min_exp_sub = m_buildupParam[1].min_exp;
        // 最大合計経験値との差を計算する
        nextLevelExp = (m_buildupParam[1].max_exp - min_exp_sub);
        // 最終経験値
        animEndPoint = m_buildupParam[1].exp;
      }

      // The gauge is reset to empty before each run, without animation.
      gaugeAnimPopup.SetValue(animStartPoint, false, nextLevelExp);

      // スキップ時はゲージアニメーションを処理しない
      if (!skip)
      {
        // The animated fill calls OnGaugeEndAnim again when it finishes, which keeps the per-level
        // loop going.
        gaugeAnimPopup.SetValue(animEndPoint, true, nextLevelExp);
        gaugeAnimPopup.StartAnimation(OnGaugeEndAnim);
      }
      else
      {
        gaugeAnimPopup.SetValue(animEndPoint, false, nextLevelExp);
        // With skip, the fill is set directly and the remaining-experience label is forced to 0.
        uiUtil.SetLabelNum(common.GetTransform("popupPointInfoLabel"), 0);
      }
    }

    private IEnumerator WaitTime(float time)
    {
      // Counts down by frame time, and returns at once when skip is set, so every wait that uses
      // it can be skipped.
      while (time > 0.0f && !this.m_isSkip)
      {
        time -= Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }
      yield break;
    }

    private IEnumerator ResultDispEvent(bool skip = false)
    {
      // A shorter wait is used after skip.
      float time = skip ? 0.1f : 0.7f;

      yield return CoroutineMng.Start(WaitTime(time));

      euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
      popupUI.ResetTouch();
      this.common.SetTransActive("popupBtnNext", true);
      this.common.SetTransActive("popupBtnSkip", false);

      // This line decides the final state of the next button: it stays visible only when this is
      // not the last result.
      this.common.SetTransActive("popupBtnNext", !m_isEnd);

      this.common.SetTransActive("popupPointInfo", false);
      this.common.SetTransActive("popupSuccess", false);

      this.common.SetTransActive("popupBuildupInfoObj", true);

      // スキップ時以外は待つ
      if (!skip) yield return new WaitForSeconds(1.1f);

      // ボタンの切り替え
      this.SetButtonVisiblePopupResult(m_isEnd);

      if (!m_isEnd)
      {
        // For a non-last result, the coroutine waits for a touch on the popup before finishing;
        // the last result moves to the top menu instead.
        while (!popupUI.IsTouch())
        {
          yield return new WaitForEndOfFrame();
        }
        popupUI.ResetTouch();
      }
      else
      {
        SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopMenu>();
      }

      coroutineResultDisp = null;

      // Callers can poll isFinished to know when the popup sequence is done.
      this.m_isFinished = true;
      yield break;
    }

    // ビルドアップのスキップ
    private void LvupSkip()
    {
      // The flag must be set before EndAnimation and OnGaugeEndAnim so that they, and any running
      // WaitTime, take the skip paths.
      this.m_isSkip = true;

      this.common.SetTransActive("popupBtnSkip", false);
      this.common.SetTransActive("popupBtnNext", false);

      if (this.gaugeAnimPopup != null)
      {
        this.gaugeAnimPopup.EndAnimation();
      }

      // The callback is called directly so the skip path runs at once, not after the next gauge
      // end.
      this.OnGaugeEndAnim();
    }

    /// <summary>
    /// スキップボタン
    /// </summary>
    /// <param name="obj"></param>
    public void OnTouchSkip(GameObject obj)
    {
      LvupSkip();
    }

    /// <summary>
    /// ポップアップ表示
    /// </summary>
    public void PopupUIOpen(
      bool isCompRes,
      euiSkillBuildupPopup.SetupPrefab cbSetup,
      EarthUIButton.TouchAction cbCompChangeBaseEquip,
      EarthUIButton.TouchAction cbCompSelectMat,
      EarthUIButton.TouchAction cbCompReturnBase,
      EarthUIButton.TouchAction cbBack,
      EarthUIButton.TouchAction cbWarningBuildup,
      EarthUIButton.TouchAction cbWarningBuildup2,
      EarthUIButton.TouchAction cbNext = null)
    {
      euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();

      // The call does nothing when the popup scene is missing or already playing.
      if (popupUI != null && !popupUI.IsPlay())
      {
        popupUI.m_Comp = isCompRes;
        popupUI.m_cbWarningBuildup = cbWarningBuildup;
        popupUI.m_cbWarningBuildup2 = cbWarningBuildup2;
        popupUI.m_cbCompChangeBaseEquip = cbCompChangeBaseEquip;
        popupUI.m_cbCompSelectMat = cbCompSelectMat;
        popupUI.m_cbCompReturnBase = cbCompReturnBase;
        popupUI.m_cbBack = cbBack;
        popupUI.m_cbNext = cbNext;
        popupUI.m_cbSetupPrefab = cbSetup;
        popupUI.FadeValue = 0.4f;
        // The skip button is routed to this instance.
        popupUI.m_cbSkip = this.OnTouchSkip;

        m_isFinished = false;

        popupUI.UIOpenStart(false);

        // ビルドアップ経験値ゲージアニメーションをセットアップ
        if (isCompRes)
        {
          this.coroutineUpdateStartGauge = this.UpdateBuildupExpGaugeAnim();
          CoroutineMng.Start(this.coroutineUpdateStartGauge);
        }
      }
    }

    public void PopupUIOpen(
      euiSkillBuildupPopup.SetupPrefab cbSetup,
      EarthUIButton.TouchAction cbCompChangeBaseEquip,
      EarthUIButton.TouchAction cbCompSelectMat,
      EarthUIButton.TouchAction cbCompReturnBase,
      EarthUIButton.TouchAction cbBack,
      EarthUIButton.TouchAction cbNext)
    {
      // Always opens as a completion result, with no warning callbacks.
      this.PopupUIOpen(true, cbSetup, cbCompChangeBaseEquip, cbCompSelectMat, cbCompReturnBase, cbBack, null, null, cbNext);
    }

    /// <summary>
    /// ポップアップセットアップ
    /// </summary>
    /// <param name="_obj"></param>
    /// <param name="_obj_comp"></param>
    /// <param name="_obj_success"></param>
    /// <param name="_obj2"></param>
    public void SetupPopup(GameObject _obj, GameObject _obj_comp, GameObject _obj_success, GameObject _obj2)
    {
      bool is_dispText = false;
      bool is_dispWarning = false;
      bool is_dispConfirmSkillSet = false;
      bool is_dispSkillBuildup = true;

      // Transforms under both objects are cached so the GetTransform lookups by name in
      // SetupPopupBuildupSkill can find them; this must come first.
      this.common.CacheTransform(_obj_comp, this.m_cacheTransformList);
      this.common.CacheTransform(_obj_success, this.m_cacheTransformList);

      this.SetupPopupBuildupSkill();

      // With these fixed flags only the skill buildup section is shown.
      this.common.SetTransActive("popupText", is_dispText);
      this.common.SetTransActive("popupWarning", is_dispWarning);
      this.common.SetTransActive("popupConfirmSkillSet", is_dispConfirmSkillSet);
      this.common.SetTransActive("popupSkillBuildup", is_dispSkillBuildup);

      this.common.SetTransActive("popupDispOffObject", false);

      SetupButtonLabel(m_mode, _obj_comp);

      // The extra object is always hidden here.
      uiUtil.SetActive(_obj2, false);
    }
  }
}
