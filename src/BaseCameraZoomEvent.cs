/*
 * Plays a there-and-back camera zoom: setting startZoom makes Update save the camera's base field
 * of view or orthographic size, then scale it each frame through Apply by a factor eased from 1 to
 * zoomRate and back, over twice zoomTime in all.
 */
using UnityEngine;

/// <summary>
/// 拠点カメラのズーム演出
/// startZoom を立てると、同じオブジェクトのカメラを zoomTime 秒かけて zoomRate までズームし、
/// 同じ時間をかけて元に戻す。透視投影は画角、平行投影はサイズを変える。
/// </summary>
public class BaseCameraZoomEvent : MonoBehaviour
{
	public bool		startZoom	= false;
	public float	zoomTime	= 0.3f;		// 寄る時間(戻りも同じ)
	public float	zoomRate	= 0.9f;		// 寄ったときの倍率

	private Camera	m_camera;
	private float	m_timer		= -1.0f;
	private float	m_baseValue;

	void Update()
	{
		if (startZoom)
		{
			startZoom = false;
			m_camera = GetComponent<Camera>();
			if (m_camera == null)
			{
				return;
			}
			// Only an idle component saves the base, so restarting mid-zoom keeps the first base
			// rather than saving a zoomed value.
			if (m_timer < 0.0f)
			{
				m_baseValue = m_camera.orthographic ? m_camera.orthographicSize : m_camera.fieldOfView;
			}
			m_timer = 0.0f;
		}

		if (m_timer < 0.0f || m_camera == null)
		{
			return;
		}

		m_timer += Time.deltaTime;
		// 0→1 で寄り、1→2 で戻る
		float t = m_timer / zoomTime;
		float rate;
		if (t >= 2.0f)
		{
			rate = 1.0f;
			m_timer = -1.0f;
		}
		else
		{
			float w = (t < 1.0f) ? t : (2.0f - t);
			// Sine easing: with zoomRate 0.9 at t 0.5, sin(π/4)≈0.707 gives rate≈0.929.
			rate = Mathf.Lerp(1.0f, zoomRate, Mathf.Sin(w * Mathf.PI * 0.5f));
		}
		Apply(m_baseValue * rate);
	}

	void Apply(float value)
	{
		if (m_camera.orthographic)
		{
			m_camera.orthographicSize = value;
		}
		else
		{
			m_camera.fieldOfView = value;
		}
	}
}
