/*
 * Adds a SetColor extension that paints every widget in a list with one color and skips null
 * entries, so lists may contain nulls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Earth.BattleUI.WidgetListExtentions
{
  /// <summary>
  /// ウィジェットリストの色設定拡張
  /// </summary>
  public static class ColorExtentions
  {
    /// <summary>
    /// リスト内の全ウィジェットに色を設定する（nullは無視する）
    /// </summary>
    /// <param name="list">対象ウィジェットリスト</param>
    /// <param name="color">設定する色</param>
    public static void SetColor(this List<global::EarthUIWidget> list, Color color)
    {
      foreach (var widget in list)
      {
        // Skipping here keeps one missing widget from stopping the rest of the list being colored.
        if (widget == null)
          continue;

        ((global::UIWidget)widget).color = color;
      }
    }
  }
}
