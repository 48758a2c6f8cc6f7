/*
 * Tweens a position value held in a Param without moving any object, so callers read posNow from
 * onUpdate themselves. Each frame Update advances time and lerps posNow from its current value
 * toward posNext by time/timeMax. Because the start point moves every frame, the motion eases out.
 * When the target is reached, posNow snaps to posNext and onEnd fires.
 */
using System.Collections;
using UnityEngine;

/*
	座標を移動させるクラス.
	オブジェクトに対してではなく座標だけで移動を行うため、
	中間座標と現在座標が必ずしも一致してるわけでは無いので注意すること。
*/
namespace eui
{
	public static class Move
	{
		public delegate void CB( int moveId );

		public class Param
		{
			public int moveId;
			public Vector3 posNow;		// 現在座標.
			public Vector3 posNext;		// 目標座標.
			public float time;			// 移動にかかった時間.
			public float timeMax;		// 移動に必要な時間.
			public CB onUpdate;			// 中間処理中に呼ばれる.
			public CB onEnd;			// 終了時に呼ばれる.
			public Param( int _moveId, Vector3 _posNow, Vector3 _posNext, float _time, float _timeMax, CB _onUpdate, CB _onEnd )
			{
				moveId = _moveId;
				posNow = _posNow;
				posNext = _posNext;
				time = _time;
				timeMax = _timeMax;
				onUpdate = _onUpdate;
				onEnd = _onEnd;
			}
			/// <summary>
			/// moveId stays 0 with this overload.
			/// </summary>
			public Param( Vector3 _posNow, Vector3 _posNext, float _time, float _timeMax, CB _onUpdate, CB _onEnd )
			{
				posNow = _posNow;
				posNext = _posNext;
				time = _time;
				timeMax = _timeMax;
				onUpdate = _onUpdate;
				onEnd = _onEnd;
			}
			public Param()
			{
			}
		}

		public static IEnumerator Update( Param param )
		{
			while( true )
			{
				// A null param ends without callbacks. A zero or negative timeMax skips movement,
				// but posNow still snaps and onEnd fires.
				if( param == null ) break;	// このまま中止.
				if( param.posNow == param.posNext ) break;	// もう到達した.
				if( param.timeMax <= 0f ) break;	// 移動時間が無効.

				param.time = Mathf.Min( param.timeMax, param.time + Time.deltaTime );
				// E.g. 0 to 100 with timeMax 1 and deltaTime 0.25 gives 25, 62.5, 90.625 and then
				// 100, where the ratio reaches 1.
				param.posNow = Vector3.Lerp( param.posNow, param.posNext, param.time / param.timeMax );
				if( MathUtil.IsApproximatelyEqual0(param.posNext - param.posNow) )
				{
					// もう誤差なので座標を補間.
					param.posNow = param.posNext;
				}
				if( param.onUpdate != null )
				{
					param.onUpdate( param.moveId );
				}

				// フレームを過ぎるまで待つ.
				yield return null;
			}

			// 終了.
			if( param != null )
			{
				param.posNow = param.posNext;
				if( param.onEnd != null )
				{
					param.onEnd( param.moveId );
				}
			}

			yield break;
		}
	}
}
