/*
 * Each frame, takes a point along the flare's forward direction and projects it to the screen.
 * While that point is on screen and the scene's time settings match a default TimeValue, the
 * material gets three things: a direction from the earth's screen position to the point, a clamped
 * strength in z, and an alpha. The glow shows only while the radius derived from this object's
 * scale stays under 0.8.
 */
using UnityEngine;

// 地球ビューで地球が小さくなった時に表示する疑似太陽用スクリプト
// このスクリプトが設定されているgameobjectに付いているmaterialを操作する

public class PseudoSunBloom : MonoBehaviour {
	public Transform flare;
	public Transform earth;
	
	private Vector4 _sunDir;
	private Ray _ray;
	
	private Material _material;
	private Camera _flareCamera;
	private Renderer _renderer;
	private Transform _transform;
	
	public float factor = 6.0f;  
	private Vector3 flarePos;
	
	private float earthRadius;
	private float alpha;

  TimeValue _time = new TimeValue();

  // シーンの時間帯設定を使っているかどうか
  bool IsRealTime() {
    var s = SingletonMonoBehaviour<Scene>.instance;

    // True only when all eight start and end values equal those of a freshly made TimeValue.
    return (((s.ST_night2morning   == _time.ST_night2morning)  &&
             (s.END_night2morning  == _time.END_night2morning)) &&
            ((s.ST_morning2noon    == _time.ST_morning2noon)  &&
             (s.END_morning2noon   == _time.END_morning2noon)) &&
            ((s.ST_noon2evening    == _time.ST_noon2evening)  &&
             (s.END_noon2evening   == _time.END_noon2evening)) &&
            ((s.ST_evening2night   == _time.ST_evening2night)  &&
             (s.END_evening2night  == _time.END_evening2night)));
  }
		
	// Use this for initialization
	void Awake () {
		_flareCamera = Camera.main;
		
		_sunDir = Vector4.zero;
		_ray = new Ray(_flareCamera.transform.position, flare.forward);
		
		_renderer = renderer;
		_material = _renderer.material;
		
		Color color = Color.white;
		color.a = 0;
		_material.SetColor("_Color", color);
		
		_transform = transform;
	}
	
	/// <summary>
	/// Shifts the center by r along camera-space x, projects it, and returns half of clip x over w.
	/// For a center on the view axis, this is the projected radius as a fraction of screen width.
	/// </summary>
	float GetRadius (Vector3 center, float r) {
		Vector4 pos = new Vector4(center.x, center.y, center.z, 1);
		Vector4 cameraPos = _flareCamera.worldToCameraMatrix * pos;
		cameraPos.x += r;
		Vector4 clipPos = _flareCamera.projectionMatrix * cameraPos;
		
		return clipPos.x / clipPos.w * 0.5f;
	}
	
	// Update is called once per frame
	void Update () {
    // 見えないとき
    if(!_flareCamera.enabled || IsRealTime() == false)
      { _renderer.enabled = false; return; }

    // 太陽が画面外
    _ray.origin = _flareCamera.transform.position;
    _ray.direction = flare.forward;
    Vector3 p = _ray.GetPoint(_flareCamera.nearClipPlane);

    flarePos = _flareCamera.WorldToScreenPoint(p);
    // The point must fall inside the screen rectangle with z at most 0. Otherwise the glow is
    // hidden.
    if( !(flarePos.x >= 0 && flarePos.y >= 0 && flarePos.x < Screen.width && flarePos.y < Screen.height && flarePos.z <= 0) )
      { _renderer.enabled = false; return; }

    var screenPos = _flareCamera.WorldToScreenPoint(earth.position);
    _sunDir.x = flarePos.x - screenPos.x;
    _sunDir.y = flarePos.y - screenPos.y;
    _sunDir.Normalize();

    earthRadius = GetRadius(earth.position, _transform.lossyScale.x * 0.5f);

    float d = Vector2.Distance(flarePos, screenPos) / Screen.width;
    // The distance d is measured in screen widths. With factor 6 and d equal to earthRadius, 2 - 6
    // clamps to 0.6, giving z = -0.6. At d = 0, z is -2.
    _sunDir.z = -Mathf.Clamp(2f - d / earthRadius * factor, 0.6f, 2f);

    _material.SetVector("_SunDir", _sunDir);
		
    Color col = Color.white;
    col.a = 1;
		
		if (d > earthRadius)
			col.a = Mathf.Clamp01(1f - (d - earthRadius) / earthRadius);
		
		// With earthRadius at 0.4 or below, alpha is 1. At 0.6 it is 0.5, and from 0.8 up it is 0.
		alpha = Mathf.Clamp01(1f - (earthRadius - 0.4f) / 0.4f);
		col.a *= alpha;
		
		_material.SetColor("_Color", col);
		
		_renderer.enabled = (earthRadius < 0.8f);
	}
}
