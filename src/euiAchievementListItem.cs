/*
 * Drives one row of the achievement list for the user achievement in `entity`. `Setup` looks up
 * and caches the row's child transforms by path, adds a gauge animator once and wires the reward
 * button. It must run before `Refresh`, which reads those cached fields. `Refresh` fills the
 * reward, title, condition and progress labels, then sets the gauge, medal state and sprites.
 * Tapping the reward button marks the achievement completed and plays a gem effect when gems were
 * granted. One second later it reloads the display list and refreshes the row.
 */
using System.Collections;
using UnityEngine;

public class euiAchievementListItem : nguiListItem {
  /// <summary>
  /// Must be assigned before `Refresh`. Only `Refresh` checks it for null; `UpdateGauge` and
  /// `RefreshMedal` use it directly.
  /// </summary>
  public entityAchievementUser   entity;

  /// <summary>
  /// Stays null unless all three gauge sprites are found in `Setup`, and `UpdateGauge` calls it
  /// without a check.
  /// </summary>
  private euiGaugeAnimator       gaugeAnim;
  private Transform              medal_disable;
  private Transform              medal_enable;
  private Transform              reward_btn;
  private Transform              complete_info;
  private Transform              trans_gem;
  private Transform              trans_gem_label;
  private Transform              trans_title;
  private Transform              trans_info;
  private Transform              trans_progress_point;
  private Transform              trans_titleBg;
  private Transform              trans_medalIcon;

  public void Setup() {
    trans_gem             = transform.FindChild("Achievement_List_Offset/RewardObj/Reward_Gem");
    // The gem count label is taken as the first child of the gem reward object.
    trans_gem_label       = trans_gem.GetChild(0);
    trans_title           = transform.FindChild("Achievement_List_Offset/label_Title");
    trans_info            = transform.FindChild("Achievement_List_Offset/label_Info");
    trans_progress_point  = transform.FindChild("Achievement_List_Offset/GaugeObj/label_Point");
    medal_disable         = transform.FindChild("Achievement_List_Offset/Nomedal");
    medal_enable          = transform.FindChild("Achievement_List_Offset/Achievement_Medal");
    reward_btn            = transform.FindChild("Achievement_List_Offset/Btn_Ok");
    complete_info         = transform.FindChild("Achievement_List_Offset/Achievement_Icon2");
    trans_titleBg         = transform.FindChild("Achievement_List_Offset/Title_Bg");
    trans_medalIcon       = transform.FindChild("Achievement_List_Offset/Achievement_Medal/Medal_Offset/MedalObj/Medal");

    var objGauge  = transform.FindChild("Achievement_List_Offset/GaugeObj");
    var bar       = objGauge.FindChild("Gauge_Bar");
    var frame     = objGauge.FindChild("Gauge_Frame");
    var back      = objGauge.FindChild("Gauge_Back");

    // Registers the "open" and "idle_out" clips on the enabled medal so `RefreshMedal` can play
    // animations on it.
    uiUtil.InitAnim(medal_enable.transform, new string[] { "open", "idle_out" });

    // The `gaugeAnim` null test keeps a repeated `Setup` call from adding a second animator.
    if (   bar   != null 
        && frame != null 
        && back  != null
        && gaugeAnim == null) {
      gaugeAnim = uiUtil.AddComponent<euiGaugeAnimator>(objGauge, true);
      gaugeAnim.Init(null, bar.GetComponent<EarthUISprite>(), frame.GetComponent<EarthUISprite>(), back.GetComponent<EarthUISprite>(), null);
    }

    euiButton.AddTouchEvent(reward_btn.gameObject, EarthUIButton.Trigger.OnClick, OnTouchBtn_Reward);
  }

  private void OnTouchBtn_Reward(GameObject obj) {
    // Taps are ignored while any scatter effect is playing.
    if (Earth.ScatterEffect.IsPlaying()) {
      return;
    }

    int get_gem = 0;
    // `SetCompleted` reports the gems granted through `get_gem`. The effect below only plays when
    // that value is above zero.
    SingletonMonoBehaviour<dbAchievementUser>.instance.SetCompleted(entity, out get_gem);


    // Gem受取りエフェクト
    if (0 < get_gem) {
      GetItemEffect(euiScatterEffect.eTYPE.GEM, "ITMG0002", get_gem, trans_gem.position);
    }

    StartCoroutine(CoroutineItemRefresh());
  }

  private IEnumerator CoroutineItemRefresh() {
    // Passing true makes a non-progressing medal play "open" instead of "idle".
    RefreshMedal(true);
    RefreshSprite();
    // The row is only reloaded after the one-second wait, so the medal and sprite changes show
    // first.
    yield return new WaitForSeconds(1.0f);

    // 再更新
    SingletonMonoBehaviour<dbAchievementUser>.instance.GetDispListUpdate();
    Refresh();
  }
  private void GetItemEffect(euiScatterEffect.eTYPE type, string item_id, int num, Vector3 pos) {
    euiScatterEffect scatter = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
    // With no scatter scene, no effect plays, but the gems were already granted by `SetCompleted`.
    if (scatter != null) {
      euiScatterEffect.Desc scatter_desc = euiScatterEffect.GenerateDesc.Item.Generate(type, pos, null, item_id, num, null, null, null, null, null);
      scatter_desc.offsetRenderQueue = 500;
      scatter.CreateFromUI(scatter_desc);
    }
  }

  /// <summary>
  /// nguiListItemとnguiListBaseから来ているので
  /// 更新は基本使われないが念の為
  /// </summary>
  public void Refresh() {
    if (entity == null) {
      return;
    }
    // The "num" value inserted here is the one the `SYS_NUM_3` message formats, so the insert must
    // come right before that label is set.
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", entity.mAchievement.rewardGem);
    uiUtil.SetLabelMsg(trans_gem_label, "SYS_NUM_3");

    uiUtil.SetLabelMsg(trans_title, entity.mAchievement.NameId);
    RefreshInfo(trans_info);
    if (trans_info != null) { 
      var label = trans_info.GetComponent<EarthUILabel>();
      if (label != null) {
        // Forces the condition label to draw at depth 120.
        label.depth = 120;
      }
    }

    // `SYS_NUM_2` formats both values, for example num 3 and max 10 for 3 of 10 progress.
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", entity.num);
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", entity.mAchievement.clearNum);
    uiUtil.SetLabelMsg(trans_progress_point, "SYS_NUM_2");

    UpdateGauge();

    RefreshMedal(false);
    RefreshSprite();
  }

  public void UpdateGauge() {
    // Feeds the current count and the clear target `clearNum` to the gauge.
    gaugeAnim.SetValue(entity.num, false, entity.mAchievement.clearNum, -1);
  }

  /// <summary>
  /// Covers three states. A receivable reward shows the button and the completion icon. A
  /// progressing entry shows only the disabled medal. Any other entry shows the enabled medal with
  /// an animation.
  /// </summary>
  private void RefreshMedal(bool open = false) {
    if (entity.IsReceive()) {
      reward_btn.gameObject.SetActive(true);
      medal_enable.gameObject.SetActive(false);
      medal_disable.gameObject.SetActive(false);
      complete_info.gameObject.SetActive(true);
    } else {
      reward_btn.gameObject.SetActive(false);
      complete_info.gameObject.SetActive(false);
      bool isProgress = entity.IsProgressing();    // 進行中(通常)
      medal_enable.gameObject.SetActive(!isProgress);
      if (!isProgress) {
        uiUtil.PlayAnim(medal_enable.gameObject, open ? "open" : "idle");
      }
      medal_disable.gameObject.SetActive( isProgress);
    }
  }

  // 達成条件更新
  private void RefreshInfo(Transform trans_info) {
    SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", entity.mAchievement.clearNum);
    uiUtil.SetLabelMsg(trans_info, entity.mAchievement.TextId);
  }

  /// <summary>
  /// The title background depends on whether the disabled medal is active, so this must run after
  /// `RefreshMedal`.
  /// </summary>
  private void RefreshSprite() {
    string[] achievementSprite = new string[]{ "yk_avhievement_medal_bronze"
                                             , "yk_avhievement_medal_silver"
                                             , "yk_avhievement_medal_gold"};
    // With the index fixed at 2, the gold medal sprite is always used.
    int medalIndex = 2;
    uiUtil.SetSprite(trans_titleBg, medal_disable.gameObject.activeSelf ? "yk_achievement_list_title_bg_2"
                                                                        : "yk_achievement_list_title_bg_1");
    uiUtil.SetSprite(trans_medalIcon, achievementSprite[medalIndex]);
  }
}
