/*
 * Holds tuning data for a timed transition: four curves for slide, rotation, elevation and
 * distance over a required duration, and an ordered table of per-phase settings that GetCurveScale
 * looks up by normalized elapsed time.
 */
using UnityEngine;

public class earthUIParams : MonoBehaviour
{
	[System.Serializable]
	public class CurveScaleData
	{
		public string memo;
		public float finishTimePosition;			// 切り替え最終時間(0.0~1.0)

		//検索フレーム
		public float skipCheckOffsetTime;			//Skip判定の確認ポイント
		public bool skip_NoSlide=false;
		public bool skip_NoRot=false;
		public bool skip_NoElevation=false;
		public bool skip_NoDistance=false;

		public float timeScale = 1.0f;
	}
	public CurveScaleData[] curveScales;	//切り替わりで使用するデータ(切り出し元の地形に依存)

	public float timeUpdate_requiredTime = 5.0f;
	public AnimationCurve curveTimeUpdate_Slide		= new AnimationCurve();
	public AnimationCurve curveTimeUpdate_Rot		= new AnimationCurve();
	public AnimationCurve curveTimeUpdate_Elevation = new AnimationCurve();
	public AnimationCurve curveTimeUpdate_Distance	= new AnimationCurve();

	/// <summary>
	/// Walks curveScales in order, skipping null entries, and returns the first entry whose
	/// finishTimePosition is above elapsedTime01, or else the last non-null entry. With finish
	/// times 0.3 and 0.7, a time of 0.5 or 0.9 both give the second entry. A null, empty or
	/// all-null array gives null.
	/// </summary>
	public CurveScaleData GetCurveScale(float elapsedTime01)
	{
		if (curveScales == null)
		{
			return null;
		}
		CurveScaleData work_param = null;
		int curvedataTotal = curveScales.Length;
		for (int i = 0; i < curvedataTotal; ++i)
		{
			var param = curveScales[i];
			if (param == null)
			{
				continue;
			}
			work_param = param;
			if(elapsedTime01 < param.finishTimePosition)
			{
				break;
			}
		}
		return work_param;
	}
}
