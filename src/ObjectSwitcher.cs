using UnityEngine;

/// <summary>
/// 対象OBJ入出力制御
/// </summary>
public class ObjectSwitcher : ExMonoBehaviour
{
	public ObjectSwitcher()
	{
	}
	
	/// <summary>
	/// 有効
	/// </summary>
	/// <param name='___enable'>
	/// オンオフ
	/// </param>
	public override void SWITCH_ENABLE(bool ___enable)
	{
		base.SWITCH_ENABLE(___enable);	// 基底処理

		// フィールド
		gameObject.SetActive(___enable);
	}
}
