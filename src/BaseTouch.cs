/*
 * Turns PointingMng input into vertical scrolling and pinch zoom for the base camera. Each frame
 * the owner calls Update with the scale values and camera distance; Update reads input, computes
 * NextTouchMode, then on a transition frame only sets up the new mode, otherwise applies the
 * current mode's effect. TouchMode changes only through UpdateTouchMode, the auto-release, a fade
 * or FinalizeMember, so without a call to UpdateTouchMode after Update every frame stays a
 * transition. A drag fills MoveVec, a pinch edits scale and scale_target in place, and
 * UpdateCamPos stays raised until ResetUpdateCamPos.
 */
using UnityEngine;

public class BaseTouch
{
	PointingMng m_pm = null;
	PointingMng.InputData pointingData;

	TOUCH_MODE m_TouchMode = TOUCH_MODE.NONE;
	TOUCH_MODE m_NextTouchMode = TOUCH_MODE.NONE;
	bool m_UpdateCamPos = false;
	private Vector2 m_lastPos = new Vector2 ();
	/// <summary>
	/// Finger distance at the previous pinch frame, taken from downDistance when a pinch starts.
	/// </summary>
	private float m_lastPinchDis = 1.0f;

	private Vector3 m_MoveVec = new Vector3 ();

	/// <summary>
	/// 指2本(ピンチイン/ピンチアウト)で拡大縮小する時のスケール切り替え基準値。
	/// この値
	/// ・大きくするとピンチイン/ピンチアウト操作に対して、拡大縮小の感度が鈍くなる。
	/// ・小さくするとピンチイン/ピンチアウト操作に対して、拡大縮小の感度が敏感になる。
	/// </summary>
	public float m_PinchScale = 102.4f;											// ピンチによるカメラ拡大縮小のスケール係数

	public BaseTouch(GameObject root){
		Init (root);
	}

	//プロパティ
	public PointingMng.InputData PointingData {
		get {
			return pointingData;
		}
	}
	TOUCH_MODE TouchMode {
		get {
			return m_TouchMode;
		}
		set {
			m_TouchMode = value;
		}
	}
	TOUCH_MODE NextTouchMode {
		get {
			return m_NextTouchMode;
		}
		set {
			m_NextTouchMode = value;
		}
	}
	public bool ChangeTouchMode(){
		// True from Update computing a different NextTouchMode until UpdateTouchMode commits it.
		return( m_NextTouchMode != m_TouchMode);
	}
	public bool UpdateCamPos{
		get{
			return m_UpdateCamPos;
		}
		set{
			m_UpdateCamPos = value;
		}
	}
	public bool IsUpdateCamPos(){
		return UpdateCamPos;
	}
	public void ResetUpdateCamPos(){
		UpdateCamPos = false;
	}
	public Vector3 MoveVec{
		get{
			return m_MoveVec;
		}
		set{
		}
	}

	//パブリック関数
	void Init(GameObject root){
		// PointingMng is added to root as a component; 0.03f goes to its Initialize unchanged.
		m_pm = root.AddComponent<PointingMng>();
		m_pm.Initialize(0.03f);
		m_MoveVec = Vector3.zero;
	}
	public void FinalizeMember(){
		TouchMode = TOUCH_MODE.NONE;
	}	
	public bool IsTouch(){
		return( pointingData.fingers.Length > 0);
	}
	public void Update(ref float scale, ref float scale_target, float base_scale, float distance){
		pointingData = m_pm.Get();
		bool is_touch = IsTouch();

		m_MoveVec = Vector3.zero;

		// 自動解除
		if(!is_touch && TouchMode != TOUCH_MODE.NONE && !BaseMng.IsBasePlay(false, false, true)){
			if(TouchMode == TOUCH_MODE.PINTCH) UpdateCamPos = true;
			TouchMode = TOUCH_MODE.NONE;
			NextTouchMode = TOUCH_MODE.NONE;
		}
		
		// ステータスを更新
		UpdateTouchState( pointingData );
		// タッチ処理更新
		UpdateTouch(pointingData, ref scale, ref scale_target, base_scale, distance);
	}
	public void UpdateTouchMode(){
		// ステータスを更新
		TouchMode = NextTouchMode;
	}
	//プライベート関数
	// ステートの更新
	void UpdateTouchState( PointingMng.InputData input )
	{
		// During a fade both modes are forced to NONE every frame, so a gesture held across a fade
		// starts over afterwards.
		if(SingletonMonoBehaviour<nguiMng>.instance.IsFade()){
			TouchMode = TOUCH_MODE.NONE;
			NextTouchMode = TOUCH_MODE.NONE;
			return;
		}

		switch(TouchMode)
		{
		//--------------
		case TOUCH_MODE.NONE:
			if(BaseMng.IsBasePlay()){
				// Only from NONE and only while IsBasePlay holds: exactly one finger starts a
				// drag, otherwise an enabled pinch starts a pinch.
				if(input.fingers.Length == 1) NextTouchMode = TOUCH_MODE.DRAG;	 // ドラッグ中
				else if(input.pinch.isEnable) NextTouchMode = TOUCH_MODE.PINTCH; // ピンチ中
			}
			break;
		//--------------
		case TOUCH_MODE.DRAG:
			// A drag lasts only while one finger stays pressed; a second finger moves straight to
			// PINTCH when the pinch is enabled.
			if (input.fingers.Length == 1 && input.fingers[0].state == PointingMng.Status.Press) {
				// D&Dの継続
				NextTouchMode = TOUCH_MODE.DRAG;
			} else {
				// D&Dの終了
				if(input.pinch.isEnable) NextTouchMode = TOUCH_MODE.PINTCH;	// ピンチ開始
				else NextTouchMode = TOUCH_MODE.NONE;
			}
			break;
		//--------------
		case TOUCH_MODE.SLIDE:
			//スライド中の入力向け欠片もないので一旦破棄
			//スライド中に触ったのならドラッグとかそういう処理にすればまぁまぁ対応になるんじゃないの？
			NextTouchMode = TOUCH_MODE.NONE;
			break;
		//--------------
		case TOUCH_MODE.PINTCH:
			if(input.pinch.isEnable) NextTouchMode = TOUCH_MODE.PINTCH; // ピンチ中
			else NextTouchMode = TOUCH_MODE.NONE;
			break;
		}
	}
	// タッチ情報の更新
	void UpdateTouch( PointingMng.InputData input, ref float scale, ref float scale_target, float base_scale, float distance )
	{
		// On a transition frame only setup runs, so the first frame of a drag or pinch moves
		// nothing.
		bool is_transition = (TouchMode != NextTouchMode); // 遷移フラグ

		if(is_transition)
		{
			// 遷移初期化処理
			switch(NextTouchMode)
			{
			case TOUCH_MODE.NONE:
				// カメラピンチだったら
				if(TouchMode == TOUCH_MODE.PINTCH){
					// カメラターゲットの位置を現在のカメラ位置から割り出す
					UpdateCamPos = true;
				}
				break;
				//--------------
			case TOUCH_MODE.DRAG:
				if(input.fingers.Length == 1){
					// The baseline is the finger's down position, so the first applied delta
					// covers all movement since touch down.
					m_lastPos = input.fingers[0].downPos;
				}
				break;
				//--------------
			case TOUCH_MODE.PINTCH:
				m_lastPinchDis = input.pinch.downDistance;
				break;
				//--------------
			case TOUCH_MODE.SLIDE:
				break;
			}
		}
		else {
			// 遷移後の更新処理
			switch(TouchMode)
			{
			case TOUCH_MODE.NONE:
				break;
				//--------------
			case TOUCH_MODE.DRAG:
				// Reached only when NextTouchMode is also DRAG, which UpdateTouchState sets only
				// with exactly one pressed finger, so fingers[0] exists.
				Vector2 move = input.fingers[0].pos - m_lastPos;

				// Horizontal movement is discarded; only vertical drag scrolls.
				move.x = 0;

				if(move.y != 0){
					move.y = CalcScrollY(move.y, distance);
					m_MoveVec = new Vector3(move.x, move.y, 0);
				}
				m_lastPos = input.fingers[0].pos;
				break;
				//--------------
			case TOUCH_MODE.PINTCH:
				// ピンチイン ピンチアウトでカメラ引きと寄り移動を増減させます
				scale += (m_lastPinchDis - input.pinch.nowDistance)/m_PinchScale;
				//目標に対しても同じ値で行けばいい
				scale_target = scale;

				m_lastPinchDis = input.pinch.nowDistance;
				UpdateCamPos = true;
				break;
				//--------------
			case TOUCH_MODE.SLIDE:
				break;
			}
		}
	}
	/// <summary>
	/// カメラの距離情報から、カメラの見ている範囲の画面高さを計算する
	/// いわゆる２等辺三角形の高さを求めて、*2するとそれが求まる
	/// </summary>
	/// <returns>画面上に見えているワールド空間での高さ</returns>
	float CalcCamScreenHeight(float distance){
		// カメラの位置情報
		float hypotenuse = distance;										// 地面とカメラまでの距離
		// Works out to 2 × distance × tan(2.5°): for distance 1000, c ≈ 1000.95, height ≈ 43.7 and
		// the result ≈ 87.3 world units.
		float c = hypotenuse / Mathf.Cos(2.5f * Mathf.Deg2Rad);			// 底辺から対辺の高さを求めて
		float height = Mathf.Sqrt((c * c) - (hypotenuse * hypotenuse));		// ２等辺三角形の片側の長さがわかるので、数値を２倍にすると、半分の数値が出る
		return height*2;
	}

	/// <summary>
	/// カメラが見る定数の距離の時の、スクロールの距離割合を取得する
	/// </summary>
	/// <returns>The scroll Y.</returns>
	float CalcScrollY( float scr_drag_y, float distance ){
		// カメラが画面で見えている画面の高さを基準とする
		float camHeight = 0;
		camHeight = CalcCamScreenHeight(distance);
		
		//画面の解像度は、端末によって違うので、画面短辺を基準とする
		float scr_height = uiUtil.screenHeight;
		// The dragged fraction of screen height scaled to world height: 100 px on a 1000 px screen
		// at distance 1000 gives 0.1 × 87.3 ≈ 8.7.
		float rh = scr_drag_y / scr_height;
		float drag_y = camHeight * rh;
		return drag_y;
	}

	enum TOUCH_MODE
	{
		NONE,
		DRAG,
		SLIDE,
		PINTCH,
		MAX,
	}
}
