/*
 * Colors a character's battle status widgets by HP ratio. InitializeUpdater collects two widget
 * lists under the given roots. UpdateColorFromHp picks a color for each list from its own
 * threshold table and applies it through the SetColor list extension, while UpdateColorDefault
 * paints both lists white. InitializeUpdater must run first; before it the lists are empty and
 * color updates change nothing.
 */
using Earth.BattleUI.WidgetListExtentions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戦闘中キャラステータスの色更新クラス
/// </summary>
public class BattleCharaColorUpdater : MonoBehaviour
{
  /// <summary>
  /// 色が変化するHP割合の設定
  /// </summary>
  /// 値が1 => 100% 0 => 0%
  [System.Serializable]
  class ColorWithThreshold
  {
    /// <summary>
    /// Upper bound of the HP ratio for this color; an entry matches any ratio at or below it.
    /// </summary>
    [Range(0, 1)]
    public float threshold;
    public Color color = Color.white;
    public ColorWithThreshold(Color color, float threshold)
    {
      this.color = color;
      // Clamped so entries built in code stay within 0..1 like the inspector Range, which also
      // means a ratio of 0 always matches the first entry of a table.
      this.threshold = Mathf.Clamp01(threshold);
    }
  }

  /// <summary>
  /// 背景（名前・Lv・アイコン枠・待機状態・グレーアウトの色がHPごとによって変化するキャラステータスの部分の色）の色設定
  /// </summary>
  /// 設定項目の配列を作る場合の書き方相当のためnewを付ける
  private readonly ColorWithThreshold[] BaseColorThresholds = new ColorWithThreshold[]
{
	new ColorWithThreshold(Color.red, GAMEDEFINE.HPCONDITION_THRESHOLD_DEAD),
	new ColorWithThreshold(new Color32(255, 112, 0, 255), GAMEDEFINE.HPCONDITION_THRESHOLD_WARNING),
	new ColorWithThreshold(new Color32(255, 196, 66, 255), GAMEDEFINE.HPCONDITION_THRESHOLD_FINE),
	new ColorWithThreshold(Color.white, GAMEDEFINE.HPCONDITION_THRESHOLD_MAX)
};

  /// <summary>
  /// キャラアイコンの色設定
  /// </summary>
  /// 設定項目の配列を作る場合の書き方相当のためnewを付ける
  private readonly ColorWithThreshold[] FaceColorThresholds = new ColorWithThreshold[]
{
	new ColorWithThreshold(new Color32(112, 64, 64, 255), GAMEDEFINE.HPCONDITION_THRESHOLD_DEAD),
	new ColorWithThreshold(Color.white, GAMEDEFINE.HPCONDITION_THRESHOLD_MAX)
};

  /// <summary>
  /// 色を元に戻すときに設定する色
  /// </summary>
  private readonly Color DefaultColor = Color.white;

  /// <summary>
  /// 名前・Lv・アイコン枠・待機状態・グレーアウトの色が更新される対象リスト
  /// </summary>
  List<EarthUIWidget> baseColorChangeWidgetList = new List<EarthUIWidget>();

  /// <summary>
  /// キャラアイコンの色が更新される対象リスト
  /// </summary>
  List<EarthUIWidget> faceColorChangeWidgetList = new List<EarthUIWidget>();

  /// <summary>
  /// 指定パラメータで初期化する
  /// </summary>
  /// <param name="root">キャラステータスのルート</param>
  /// <param name="gaugeRoot">HPゲージのルート</param>
  public void InitializeUpdater(Transform root, Transform gaugeRoot)
  {

    // Cleared first so calling this again for another root replaces the targets instead of
    // appending duplicates.
    baseColorChangeWidgetList.Clear();
    faceColorChangeWidgetList.Clear();

    //FaceColorThresholdsの色変更対象
    faceColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/Pr_Chara/Face_Back"));
    faceColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/Pr_Chara/Face_Img"));

    //BaseColorThresholdsの色変更対象
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/Pr_Chara/Name Label"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/St_LV_Offset/Info_Lv"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/St_LV_Offset/Num_Label"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/St_LV_Offset/Job_Label"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/St_HP_Offset/St_Label"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/St_HP_Offset/Num_Label"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/Window"));
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(root, "Offset/Chara_Info/Pr_Chara"));
    // The HP gauge frame is found under gaugeRoot rather than root, but it is tinted with the base
    // colors like the labels.
    baseColorChangeWidgetList.Add(uiUtil.FindComponent<EarthUIWidget>(gaugeRoot, "Offset/Frame"));
  }

  /// <summary>
  /// 対象メンバーのHPを元に色を更新する
  /// </summary>
  /// <param name="targetMember">対象メンバー</param>
  public void UpdateColorFromHp(entityMember targetMember)
  {

    // With no member the widgets keep whatever color they already had.
    if (targetMember == null)
      return;

    // One ratio drives both tables, so for example a ratio of 0 turns the labels red and the face
    // the dark tint (112, 64, 64) in the same call.
    float per = targetMember.GetHpRatio();
    Color toColor = getBaseColorFromPercentage(per);
    baseColorChangeWidgetList.SetColor(toColor);

    toColor = getFaceColorFromPercentage(per);
    faceColorChangeWidgetList.SetColor(toColor);
  }

  /// <summary>
  /// 指定された割合（％）以上で、もっとも近い閾値に属する色を返す。
  /// </summary>
  /// <param name="per">パーセンテージ（1 => 100％、0 => 0%）</param>
  Color getBaseColorFromPercentage(float per)
  {

    // Returns the first entry in array order whose threshold is at or above per, so the table must
    // list thresholds from lowest to highest to get the nearest threshold above; a ratio above
    // every threshold falls through to DefaultColor.
    foreach (var ctp in BaseColorThresholds)
      if (ctp.threshold >= per)
        return ctp.color;

    return DefaultColor;
  }

  /// <summary>
  /// Same first-match search over the two-entry face table: ratios at or below the dead threshold
  /// get the dark tint, and every other ratio ends up white.
  /// </summary>
  Color getFaceColorFromPercentage(float per)
  {

    foreach (var ctp in FaceColorThresholds)
      if (ctp.threshold >= per)
        return ctp.color;

    return DefaultColor;
  }

  /// <summary>
  /// 色をデフォルトの色に戻す
  /// </summary>
  public void UpdateColorDefault()
  {

    // Ignores HP and the tables entirely; the next UpdateColorFromHp call reapplies HP-based
    // colors.
    baseColorChangeWidgetList.SetColor(DefaultColor);
    faceColorChangeWidgetList.SetColor(DefaultColor);
  }

}
