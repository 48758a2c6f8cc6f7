using UnityEngine;

/// <summary>
/// ぽよんぽよん演出クラス.
/// </summary>
public class Poyon : MonoBehaviour
{
	/// <summary>
	/// 演出を再生するかどうか.
	/// </summary>
	public bool isPlay;

	/// <summary>
	/// ぽよんスケールの強さを見る
	/// </summary>
	public float ScaleFactor
	{
		get
		{
			return scale_factor;
		}

		set
		{
			scale_factor = value;
		}
	}

	// 実効フラグ
	private bool poyonFunc = false;

	// 時間計測
	private float poyonTime = 0.0f;

	// ぽよん大きさ制御
	public float scale_factor = 1.0f;

	// 初期スケール
	private float defScale;

	// シンク用のTransformデータ
	private Transform syncTrans;

	/// <summary>
	/// 初期設定.
	/// </summary>
	void Awake()
	{
		// Only the x value is kept; the effect ends by restoring a uniform scale.
		defScale = transform.localScale.x;
	}

	/// <summary>
	/// ぽよんぽよん演出を再生.
	/// </summary>
	public void poyonStart()
	{
		poyonFunc = true;
		// The phase is in degrees. Starting at 90 means sin=1, so the first frame is the largest
		// swell.
		poyonTime = 90;
	}

	/// <summary>
	/// ぽよんぽよん演出を再生.
	/// </summary>
	public void poyonStart(float time)
	{
		poyonFunc = true;
		poyonTime = time;
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	private void poyonUpdate(float t)
	{
		if (poyonFunc)
		{
			// Adds 24 degrees per frame at 60 fps, whatever the frame rate. From 90 to 720 takes
			// about 26 frames.
			poyonTime += 24 * t /0.016667f;

			if (poyonTime >= 720)
			{
				poyonFunc = false;
				transform.localScale = new Vector3(defScale, defScale, defScale);
			}
			else
			{
				// A sine wave that fades out as time nears 720. It multiplies the initial scale,
				// so frames do not build on one another.
				float sc = 1.0f + 0.3f * ScaleFactor * ((720 - poyonTime) / 720) * Mathf.Sin(poyonTime * Mathf.Deg2Rad);

				transform.localScale = new Vector3(defScale, defScale, defScale) * sc;
			}

			if (syncTrans != null)
			{
				syncTrans.localScale = transform.localScale;
			}
		}
	}

	void Update()
	{
		if (isPlay)
		{
			isPlay = false;
			poyonStart();
		}

		poyonUpdate(Time.deltaTime);
	}

	public void SetSyncTrans(Transform target)
	{
		// A null target leaves any earlier sync target in place.
		if (target == null)
		{
			return;
		}

		syncTrans = target;
	}
}
