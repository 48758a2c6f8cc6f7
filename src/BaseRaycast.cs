/*
 * Turns a released, unmoved first finger from PointingMng into a raycast against this object's own
 * collider. A hit is reported either by sending Message to Target or by invoking m_cbTouch. Update
 * does nothing until Target and RefPointingData are set. A flag that records UI activity swallows
 * the first tap after the UI stops running.
 */
using UnityEngine;

//PointingMng対応のレイキャスト
//待たない、消費しない

public class BaseRaycast : MonoBehaviour
{
	//******************************************************************************
	//メンバ変数
	//******************************************************************************
	Ray									m_ray;
	RaycastHit							m_hit;
	Camera								m_myCamera;
	PointingMng.InputData				m_refPointingData;
	GameObject							m_target;
	string								m_message = string.Empty;
	// マウスｵｰﾊﾞｰオフ時のコールバック関数
	public delegate void OnTouchProc( GameObject obj );
	public 		OnTouchProc 			m_cbTouch;
	
	// 直前にユーザーインターフェースをタッチしているかどうか
	// これにより、ユーザーインターフェースのタッチが終わったあと、一度だけ強制的にリセットをかける
	private bool m_isLastUITouch = false;

	//******************************************************************************
	//プロパティ
	//******************************************************************************
	public PointingMng.InputData RefPointingData
	{ get { return m_refPointingData; } set { m_refPointingData = value; } }

	public GameObject Target
	{ get { return m_target; } set { m_target = value; } }

	public string Message
	{ get { return m_message; } set { m_message = value; } }

	//******************************************************************************
	//メッセージ
	//******************************************************************************
	void Start()
	{
		//ポインティング情報
		m_myCamera = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera;
	}

	void Update()
	{
		if( m_target == null )
			return;

		if( m_refPointingData == null )
			return;
		if( m_refPointingData.fingers.Length <= 0 )
			return;

		PointingMng.InputFinger finger = m_refPointingData.fingers[0];

		bool isFingerSelectAble = SingletonMonoBehaviour <nguiMng> .instance.IsRunning (true);

		//チェック
		bool tap = false;
		// A tap is a finger that was released without moving.
		if(finger.state == PointingMng.Status.Pull
		   && finger.moveState == PointingMng.MoveStatus.Stay)
		{
			tap = true;
		}

		// 指を選択できない場面ならスルー
		float btmHeight = 110f;
		float topHeight = 70f;
		if (tap) {
			
			// Example: screenScale 2 and screenHeight 1280 discard taps below y 220 or above y
			// 1140.
			if (uiUtil.screenScale * btmHeight > finger.pos.y || uiUtil.screenHeight - uiUtil.screenScale * topHeight < finger.pos.y) {
				tap = false;
			}
		}
		
		
		// The flag is set on any frame where the UI is running. The first tap after that is
		// dropped and the flag is cleared.
		if (tap && this.m_isLastUITouch && !isFingerSelectAble) {
			
			tap = false;
			this.m_isLastUITouch = false;
		}

		//内容
		m_ray = m_myCamera.ScreenPointToRay(new Vector3(finger.pos.x, finger.pos.y, 0.0f));
		
		if( tap && Physics.Raycast(m_ray.origin, m_ray.direction, out m_hit, Mathf.Infinity, -1073741823) )
		{
			// Only hits on this object's own collider count, and a non-empty Message takes
			// precedence over the callback.
			if( m_hit.collider == gameObject.collider )
			{
				if( string.IsNullOrEmpty(m_message) == false )
				{
					m_target.SendMessage(m_message);
				}
				else if( m_cbTouch != null )
				{
					m_cbTouch.Invoke(gameObject);
				}
			}
		}
		// ユーザーインターフェースをタッチしている場合はフラグON
		if( isFingerSelectAble )
		{
			this.m_isLastUITouch = true;
		}
	}

	// 一度だけ強制的にリセットをかける
	// ユーザーインターフェースのタッチが終わったあとに、クリックしても反応しない事象を修正する
	public void ResetUITouch()
	{
		// Clearing the flag lets the next tap through instead of swallowing it.
		this.m_isLastUITouch = false;
	}
}
