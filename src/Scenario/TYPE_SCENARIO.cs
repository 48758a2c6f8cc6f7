/*
 * Declares scenario callback delegates, including a builder turning ScenarioArgs into a Cmd array,
 * and the trigger kinds.
 */
using UnityEngine;

namespace Scenario
{
    public delegate void TriggerCallback();
    public delegate Cmd[] DelegateBuildProcess(ScenarioArgs args);
    public delegate bool DelegateSpecialCondition();
    public enum TRIGGER_TYPE
    {
        /// <summary>
        /// NONE is zero, so an unset TRIGGER_TYPE field defaults to it.
        /// </summary>
        NONE = 0,
        UPDATE_SCENARIO,    // シナリオ情報更新
        UI_TAP,             // UIタップ
        OBJECT_TOUCH,       // オブジェクトタッチ
        OBJECT_ARRIVAL,     // オブジェクト到着
        QUEST_ACHIEVEMENT,  // クエスト達成
        OPEN_RANK_UP,
        OPEN_LEVEL_UP,
        BATTLE_CMD,         // バトルコマンド
        EXECONLY, // 起動時に1度のみ処理の実行判定
    };
}
