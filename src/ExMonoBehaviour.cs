using UnityEngine;

/// <summary>
/// ゲーム共通の MonoBehaviour 基底
/// Switcher が SWITCH_ENABLE で更新の有効無効を切り替え、派生クラスは COMMON_UPDATE_FLAG を見て処理を止める.
/// </summary>
public class ExMonoBehaviour : MonoBehaviour
{
	/// <summary>共通更新フラグ（SWITCH_ENABLE で切り替え）</summary>
	protected bool COMMON_UPDATE_FLAG = true;

	/// <summary>
	/// 有効無効
	/// </summary>
	/// <param name='___enable'>オンオフ</param>
	public virtual void SWITCH_ENABLE(bool ___enable)
	{
		COMMON_UPDATE_FLAG = ___enable;
	}
}
