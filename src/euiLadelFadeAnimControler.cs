/*
 * Drives the shared fade value: after a hold of m_setWaitTime seconds the alpha moves linearly to
 * the opposite end over m_duration seconds, clamps there, reverses and holds again.
 * euiLabelFadeAnim reads it through the callbacks handed over by SetupAlphaCB.
 */
using UnityEngine;

/// アニメーション管理コントローラ
public class euiLadelFadeAnimControler : MonoBehaviour {
	private bool	m_isAdd;
	private float	m_waitTime;
	
	[RangeAttribute(0.0f, 1.0f)]
	private float	m_alpha = 1.0f;
	private float	m_duration = 0.25f;
	private float	m_setWaitTime = 1.0f;

	public delegate float cbAlpha();
	public delegate void cbAlphaReset();
	public delegate bool cbIsAdd();

	// Use this for initialization
	void Start () {
		ResetAlpha();
	}
	
	// Update is called once per frame
	void Update () {
		// まずはウェイト
		if( m_waitTime > 0.0f ){
			m_waitTime -= Time.deltaTime;
		}else{
			float	dt = Time.deltaTime;
			if( !m_isAdd ){
				dt *= -1.0f;
			}
			// With a 0.25 s duration and a 0.05 s frame the step is 0.2, so a full fade takes five
			// such frames.
			float	alpha = dt / m_duration;
			
			m_alpha += alpha;

			// 上限、下限を超えていたら加減算方向を反転
			if( !m_isAdd && m_alpha <= 0.0f ){
				// Clamping to exactly 0 or 1 is what lets listeners detect the turn with an
				// equality test.
				m_alpha = 0.0f;
				m_isAdd = true;
				m_waitTime = m_setWaitTime;
			}else if( m_isAdd && m_alpha >= 1.0f ){
				m_alpha = 1.0f;
				m_isAdd = false;
				m_waitTime = m_setWaitTime;
			}
		}
	}

	// 透明度の初期化
	public void ResetAlpha(){
		// Only alpha and wait are reset; the direction is kept. At start m_isAdd is false, so the
		// first fade goes down to 0.
		m_alpha = 1.0f;
		m_waitTime = m_setWaitTime;
	}

	// euiLabelFadeAnimにコールバック設定
	public void SetupAlphaCB( euiLabelFadeAnim fadeAnim ){
		fadeAnim.SetupAlphaCB(
			new euiLadelFadeAnimControler.cbAlpha( GetAlpha ),
			new euiLadelFadeAnimControler.cbAlphaReset( ResetAlpha ),
			new euiLadelFadeAnimControler.cbIsAdd( IsAdd )
		);
	}

	// 透明度を返す
	public float GetAlpha(){
		return m_alpha;
	}
	public static float GetAlphaOne(){
		return 1.0f;
	}
	public static float GetAlphaZero(){
		return 0.0f;
	}

	// 加算中かどうか
	public bool IsAdd(){
		return m_isAdd;
	}
}
