using UnityEngine;

public class euiBaseIconItem : euiIconItem
{
	//優先度を一時的に変更したい時に使用
	//利用する際は、利用 → 元に戻す　と対にしてリークを防いでください
	private int PriorityRule = -1;				//-1なら通常の規則に従う

	/// <summary>
	/// A value set through ChangePriorityRule overrides the default rule. Otherwise the priority is
	/// 10 when visible and 50 when hidden.
	/// </summary>
	public override int loadPriority
	{
		get
		{
			//規則を変更している場合、その値を返す
			if(PriorityRule != -1)
				return PriorityRule;

			//初期生成時は、その瞬間に表示されないページは描画されていないんだから
			//どうせそのページ開いた時には取得しないから、優先度高く取ってOK
			return (m_visible == true)?10:50;
		}
	}

	/// <summary>
	/// ロード優先度を一時的に変更する際に使用
	/// 初期状態は -1
	/// 初期化か利用しない場合は取得できないので、-1のままで良い
	/// </summary>
	/// <param name="pri"></param>
	public void ChangePriorityRule(int pri)
	{
		PriorityRule = pri;
	}

	//優先度を利用しない状態に戻す
	public void ResetPriorityRule()
	{
		PriorityRule = -1;
	}
}
