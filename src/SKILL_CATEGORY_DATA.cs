/*
 * Plain value type that holds two effect names, one for the start and one for the end of a skill
 * category's wait.
 */
using UnityEngine;

/// <summary>
/// スキルカテゴリ定義データ.
/// </summary>
public struct SKILL_CATEGORY_DATA
{
    public string waitEffectName;     // 開始時待機エフェクト
    public string waitEndEffectName;  // 終了時待機エフェクト
	public SKILL_CATEGORY_DATA(string waitEffectName, string waitEndEffectName)
	{
        this.waitEffectName = waitEffectName;
        this.waitEndEffectName = waitEndEffectName;
	}
}
