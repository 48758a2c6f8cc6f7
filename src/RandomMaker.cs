using UnityEngine;

/// <summary>
/// 演出用の乱数を作る
/// 戦闘計算の乱数(svBattleMng.Rand)とは別系統で、画面の揺れなど見た目だけに使う
/// </summary>
public class RandomMaker : SingletonMonoBehaviour<RandomMaker>
{
	/// <summary>
	/// min以上max以下の乱数を作る
	/// </summary>
	public float MakeRandom(int min, int max)
	{
		return Random.Range((float)min, (float)max);
	}
}
