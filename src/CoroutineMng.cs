/*
 * Runs coroutines on the shared singleton instance, so code without its own MonoBehaviour can
 * start and stop them through static calls.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 共有コルーチン実行
/// 自身でコルーチンを回せないクラスのコルーチンを、常駐するこのシングルトン上で実行する.
/// </summary>
public class CoroutineMng : SingletonMonoBehaviour<CoroutineMng>
{
	/// <summary>開始</summary>
	public static Coroutine Start(IEnumerator routine)
	{
		return instance.StartCoroutine(routine);
	}

	/// <summary>停止</summary>
	public static void Stop(IEnumerator routine)
	{
		instance.StopCoroutine(routine);
	}
}
