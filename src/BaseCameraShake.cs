/*
 * Each LateUpdate first removes last frame's offset, then consumes startBigShake to restart the
 * timer, and while time remains adds a new random x/y offset; OnDisable removes any offset still
 * applied.
 */
using UnityEngine;

/// <summary>
/// 拠点カメラのブレ
/// startBigShake を立てると、カメラを bigShakeTime 秒のあいだ揺らす(だんだん弱まる)。
/// 揺れはフレームごとに戻してから加えるので、カメラの位置はずれたまま残らない。
/// </summary>
public class BaseCameraShake : MonoBehaviour
{
	public bool		startBigShake	= false;
	public float	bigShakeTime	= 0.5f;		// 揺れる時間(秒)
	public float	bigShakePower	= 0.15f;	// 揺れ幅

	private float	m_timer			= 0.0f;
	private Vector3	m_offset		= Vector3.zero;

	void LateUpdate()
	{
		// 前のフレームの揺れを戻す
		transform.localPosition -= m_offset;
		m_offset = Vector3.zero;

		if (startBigShake)
		{
			startBigShake = false;
			m_timer = bigShakeTime;
		}

		if (m_timer > 0.0f)
		{
			m_timer -= Time.deltaTime;
			// Range shrinks with remaining time: 0.15 power, 0.5 s total, 0.25 s left gives
			// ±0.075.
			float power = bigShakePower * Mathf.Clamp01(m_timer / bigShakeTime);
			m_offset = new Vector3(Random.Range(-power, power), Random.Range(-power, power), 0.0f);
			transform.localPosition += m_offset;
		}
	}

	void OnDisable()
	{
		transform.localPosition -= m_offset;
		m_offset = Vector3.zero;
		m_timer = 0.0f;
	}
}
