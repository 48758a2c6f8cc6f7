/*
 * Battle-time clock: deltaTime is Unity's frame delta scaled by the battle speed.
 * WaitForBattleSecond starts a coroutine that ends once that scaled time exceeds the given
 * seconds.
 */
using System.Collections;
using UnityEngine;

namespace Earth.Battle
{
	public static class Time
	{
		public static float deltaTime
		{
			get
			{
				return UnityEngine.Time.deltaTime * SingletonMonoBehaviour<system>.instance.speedBattleTrue;
			}
		}

		/// <summary>
		/// 戦闘時間で指定した秒待つ
		/// </summary>
		/// <param name="sec">待つ秒数</param>
		/// <returns>コルーチン</returns>
		public static Coroutine WaitForBattleSecond(float sec)
		{
			return CoroutineMng.Start(iWaitForBattleSecond(sec));
		}

		private static IEnumerator iWaitForBattleSecond(float sec)
		{
			float elapsedTime = 0;
			while (elapsedTime <= sec)
			{
				elapsedTime += deltaTime;
				yield return 0;
			}
		}
	}
}
