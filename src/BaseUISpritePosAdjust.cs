/*
 * Keeps a UI sprite or label pinned to a 3D target. Each LateUpdate converts the target's world
 * position into UI coordinates through nguiMng.PositionW2U and adds offset_pos. When updateScale
 * is set, it also scales the object by the target's distance from the camera transform.
 */
using UnityEngine;


// 普通のスプライトはStart()時点でポジション更新しちゃうので、
// BaseUisprite表示周の処理はLateUpdate()時点で大丈夫なるようにする。
public class BaseUISpritePosAdjust : MonoBehaviour
{
	/// <summary>
	/// Acts on the EarthUISprite if Awake found one, otherwise on the UILabel; with neither,
	/// setting does nothing and reading returns true.
	/// </summary>
	bool Draw
	{
		set
		{
			if( m_renderComponent != null ) m_renderComponent.enabled = value;
			else if( m_renderComponent_Label != null ) m_renderComponent_Label.enabled = value;
		}
		get
		{
			if( m_renderComponent != null ) return m_renderComponent.enabled;
			else if( m_renderComponent_Label != null ) return m_renderComponent_Label.enabled;
			return true;
		}
	}
	
	// ターゲット設定
	public Transform m_target;
	public Transform m_target_camera;
	
	EarthUISprite	m_renderComponent;
	UILabel m_renderComponent_Label;
	
	public Vector3 world_pos = Vector3.zero;
	public Vector3 offset_pos = Vector3.zero;

	// スケール更新フラグ
	public bool updateScale;
	public float baseLen = 193.0f; // この距離の時にスケールを1.0にしてしまおう

	void Awake()
	{
		if( m_renderComponent == null ){
			// アタッチされているコンポーネントを取得
			m_renderComponent = this.GetComponent<EarthUISprite>();
			if( m_renderComponent == null )
			{
				m_renderComponent_Label = this.GetComponent<UILabel>();
			}
		}	
	}
	
	public void SetTargetTransform( Transform target )
	{
		if( target != null )
		{
			m_target = target;
		}
	}

	public void SetTargetCameraTransform( Transform targetCamera )
	{
		if( targetCamera != null )
		{
			m_target_camera = targetCamera;
		}
	}
	
	void LateUpdate () {
		if( m_target == null ){
			return;
		}
		
		// グローバル座標を確定
		world_pos = m_target.transform.position;
		
		// Drawing is switched on every frame that has a target; without a target LateUpdate
		// returns before this line.
		Draw = true;

		// ワールド座標系をローカル座標系に変換
		// グローバル座標をUright座標系に変換
		Vector3 pos = SingletonMonoBehaviour<nguiMng>.instance.PositionW2U(world_pos);
		// ローカル座標を適用
		pos += offset_pos;
		transform.localPosition = pos;		

		// スケール
		if (updateScale)
		{
			float scale = CalcScale();
			transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	// スケール取得
	public float CalcScale()
	{
		// Falls back to 1 unless both transforms are set. The distance uses localPosition, so each
		// position is measured in its own parent's space.
		if (m_target == null || m_target_camera == null)
		{
			return 1.0f;
		}
		float scale = 1.0f;
		float dist = 1.0f;
		
		dist = Vector3.Distance(m_target.localPosition, m_target_camera.localPosition);

		// Example: at distance 386 with baseLen 193 the scale is 0.5, and uiUtil.screenScale then
		// multiplies it.
		scale = baseLen / dist;

		scale *= uiUtil.screenScale; 
		
		return scale;
	}
}
