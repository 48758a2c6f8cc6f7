/*
 * Gives subclasses scene-start and scene-end hooks, reached through static wrappers that skip a
 * null instance so callers need no check of their own.
 */
using UnityEngine;


/// <summary>
/// シーン間での解放処理を行うリセット処理を受け持つクラス
/// </summary>
public abstract class Resetable
{
	/// <summary>
	/// Protected, so only subclasses can create instances.
	/// </summary>
	protected Resetable(){}

	/// <summary>シーンが開始された時に呼び出されます</summary>
	///
	/// <param name="instance">Self</param>
	public static void OnStartScene(Resetable instance)
	{
		if(instance != null) instance.OnStartScene_Impl();
	}
	/// <summary>シーンが終了した時に呼び出されます</summary>
	///
	/// <param name="instance">Self</param>
	public static void OnEndScene(Resetable instance)
	{
		if(instance != null) instance.OnEndScene_Impl();
	}

	/// <summary>シーンが開始された時に呼び出されます</summary>
	public abstract void OnStartScene_Impl();
	/// <summary>シーンが終了した時に呼び出されます</summary>
	public abstract void OnEndScene_Impl();
}
