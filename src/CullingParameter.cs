/*
 * Passes a 0–1 value through distanceCurve and blends between forwardDistance and backDistance;
 * with the defaults, a curve output of 0.5 gives -75.
 */
using UnityEngine;

[System.Serializable]
public class CullingParameter
{
	public float				forwardDistance		= -1000f;	/// カメラ前方方向の距離
	public float				backDistance		= 850f;		/// カメラ反転方向の距離
	public AnimationCurve		distanceCurve		= new AnimationCurve( );

	/// <summary>
	/// X軸のカメラ角度からyを算出。
	/// </summary>
	public float GetDistance( float value01 )
	{
		return Mathf.Lerp( forwardDistance, backDistance, distanceCurve.Evaluate( value01 ) );
	}
}
