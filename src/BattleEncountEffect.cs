/*
 * A camera screen effect driven by four states: an Encount swirl, FadeOut, a solid Fade hold and
 * FadeIn. Encount, FadeOut, FadeIn and SetAlpha each set the state, the countdown _elapsed and the
 * alpha endpoints, then enable the component. Update runs the countdown on battle delta time,
 * interpolates, and moves to the next state once _elapsed drops below zero. RenderImage draws the
 * current state with the shared material; it is public and not named OnRenderImage, so Unity does
 * not invoke it on its own. onFinished fires when FadeIn ends and the component disables itself.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BattleEncountEffect : MonoBehaviour {

	// Enum
	private enum FadeStep
	{
		Encount,	// 渦まきエンカウント
		FadeOut,	// 指定のカラーでフェードアウト
		Fade,		// 更にフェードアウトした単色
		FadeIn,		// 指定のカラーからフェードイン
	}

    public float blend = 0.1f;
    public float time = 2;
    public float rotation = 180f;
    public float fadeStart = 1f;
    public float scale = 16;
	public Material material;
    public Color fadeColor;
    public bool autoFadeIn = true;
    public Vector4 center = new Vector4(0.5f, 0.5f, 0, 0);
    private float _alpha;
    private float _rotation;
    private float _aspect = 1f;
    private float _scale = 1f;
    private float _startAlpha;
    private float _targetAlpha = 1f;
    private FadeStep _fadeStep = FadeStep.Encount;
    public delegate void OnFinished();
    public OnFinished onFinished;

    private RenderTexture accumTexture;

    public bool IsFade() {
        return _fadeStep == FadeStep.Fade;
    }

    public void Reset() {
        _alpha = 0;
        enabled = false;
        _aspect = 1;
    }

    /// <summary>
    /// 指定の値で透過率を変更
    /// </summary>
    /// <param name="a"></param>
    public void SetAlpha( float a) {
		enabled = true;
        _alpha = a;
        // A negative countdown skips interpolation; on the next Update the Fade branch runs, and
        // with autoFadeIn it immediately starts the 4-second FadeIn.
        _elapsed = -1;
        _fadeStep = FadeStep.Fade;
    }

    /// <summary>
    /// 開始色から元に戻すフェードイン
    /// </summary>
    /// <param name="t"></param>
    public void FadeIn( float t) {
        _fadeInTime = t;
        _elapsed = t;
        _fadeStep = FadeStep.FadeIn;
        // Because FadeIn draws 1 - _alpha, starting at 1 - _alpha continues from the current
        // opacity; from a hold at 0.8 the drawn value goes 0.8 → 0.
        _startAlpha = 1f - _alpha;
        _targetAlpha = 1f;
        _alpha = 0;
		enabled = true;
    }

    /// <summary>
    /// 指定の色でフェードアウトする
    /// </summary>
    /// <param name="t"></param>
    /// <param name="a"></param>
    public void FadeOut( float t, float a = 1f) {
        _fadeInTime = t;
        _elapsed = t;
        _fadeStep = FadeStep.FadeOut;
        _alpha = 0;
        // FadeOut draws _alpha directly, so the overlay rises from 0 to a over t seconds.
        _targetAlpha = a;
        _startAlpha = 0;
		enabled = true;
    }

    public void Encount() {
        _fadeStep = FadeStep.Encount;
        _elapsed = time;
        _alpha = 0;
        _targetAlpha = 0;
		enabled = true;
        // The aspect ratio is cached here and divides the swirl matrix terms in RenderImage.
        _aspect = GetComponent<Camera>().aspect;
    }

    private int _MainTexID;
    private int _AlphaID;
    private int _BlendID;	
    private int _RotateID;
	private int _FadeID;
	private int _CenterID;

    void Awake() {
		_MainTexID = Shader.PropertyToID("_MainTex");
		_AlphaID = Shader.PropertyToID("_Alpha");
		_BlendID = Shader.PropertyToID("_Blend");
		_RotateID = Shader.PropertyToID("_Rotate");
		_FadeID = Shader.PropertyToID("_Fade");
		_CenterID = Shader.PropertyToID("_Center");
    }


	// Update
	private float _elapsed = 0;
	private float _fadeInTime = 0;

    void Update() {
        if (_elapsed >= 0) {
            // 演出開始
            if (_fadeStep == FadeStep.Encount) {

                // フェードは演出の途中から
                if ((time - fadeStart - _elapsed) > 0) {
                    // With the defaults time 2 and fadeStart 1, this runs once _elapsed < 1 and
                    // gives alpha = 1 - _elapsed, rising 0 → 1 over the last second.
                    _alpha = (fadeStart - _elapsed) / (time - fadeStart);
                }
                // Progress goes from 0 to 1 as the countdown runs out; _elapsed ≥ 0 here keeps t
                // at or below 1.
                float t = (time - _elapsed) / time;
                // 回転
                _rotation = Mathf.Lerp(0, rotation, t) * Mathf.Deg2Rad;
                // 拡大率
                _scale = 1f / Mathf.Lerp(1, scale, t * t);
            }
            else
            {
                // フェード
                float t = (_fadeInTime - _elapsed) / _fadeInTime;
                _alpha = Mathf.Lerp(_startAlpha, _targetAlpha, t);
            }
            // Decremented after use, so the state switch below happens in the same frame the
            // countdown goes negative.
            _elapsed -= EarthUtil.GetBattleDeltaTime();
        }

        if (_elapsed < 0) {
            // エンカウント演出終了
            if (_fadeStep == FadeStep.Encount) {
                _fadeStep = FadeStep.Fade;

                // フェードアウトへ
            }
            else if (_fadeStep == FadeStep.FadeOut) {
                _fadeStep = FadeStep.Fade;

                // フェードしきったので
            }
            else if (_fadeStep == FadeStep.Fade) {

                // 自動フェードイン
                if (autoFadeIn) {
                    // This reuses whatever _startAlpha and _targetAlpha were set before.
                    _fadeInTime = 4;
                    _elapsed = 4;
                    _fadeStep = FadeStep.FadeIn;
                    _alpha = 0;
                }

                // 自力フェードインに戻す
            }
            else if (_fadeStep == FadeStep.FadeIn) {

                // 完全に元にもどったので終了
                enabled = false;

                if (onFinished != null) {
                    onFinished();
                }
            }
        }
    }

    void OnEnable() {
        _alpha = 0;
    }

    protected void OnDisable() {
        // Releasing the texture here forces a fresh texture the next time RenderImage draws an
        // Encount frame.
        Destroy(accumTexture);
        accumTexture = null;
    }

    public void RenderImage(RenderTexture source, RenderTexture destination)
    {
        if (_fadeStep == FadeStep.Encount) {

			// Recreated on first use or when the source size changes, and seeded with the current
			// frame.
			if( accumTexture==null || accumTexture.width!=source.width || accumTexture.height!=source.height ) {
				Destroy(accumTexture);
				accumTexture = null;
				
				// create the accumulation texture
				accumTexture = new RenderTexture(source.width, source.height, 0);
				accumTexture.hideFlags = HideFlags.HideAndDontSave;
				
				Graphics.Blit(source, accumTexture);			
			}

            material.SetTexture(_MainTexID, accumTexture);
            material.SetFloat(_AlphaID, _alpha);
            material.SetFloat(_BlendID, blend);
            float radian = Mathf.Cos(_rotation) * _scale;
            float radian2 = Mathf.Sin(_rotation) * _scale;
            // A 2×2 rotate-and-scale matrix whose second column is divided by the aspect ratio;
            // with zero rotation and scale 1 it is (1,0,0,1), the same as the plain fade.
            material.SetVector(_RotateID, new Vector4(radian, -radian2 / _aspect, radian2, radian / _aspect));
	        material.SetColor(_FadeID, fadeColor);
	        material.SetVector(_CenterID, center);
			// Declares that reading accumTexture's existing contents is intended before rendering
			// into it again.
			accumTexture.MarkRestoreExpected();
            Graphics.Blit(source, accumTexture, material);
        	Graphics.Blit(accumTexture, destination);			

        } else if (_fadeStep == FadeStep.Fade) {
            material.SetTexture(_MainTexID, null);
            material.SetFloat(_AlphaID, _alpha);
            material.SetFloat(_BlendID, 1f);
            // There is no source image, so only the material's fade output at the current _alpha
            // is drawn.
            Graphics.Blit(null, destination, material);
        } else if (_fadeStep == FadeStep.FadeIn || _fadeStep == FadeStep.FadeOut) {
            // FadeIn stores alpha rising toward 1, so it is inverted here to make the overlay fade
            // away.
            float a = _fadeStep == FadeStep.FadeIn ? 1f - _alpha : _alpha;
            material.SetFloat(_BlendID, 1f);
            material.SetVector(_RotateID, new Vector4(1, 0, 0, 1));
            material.SetFloat(_AlphaID, Mathf.Clamp01(a)); 
            material.SetColor(_FadeID, fadeColor);
            Graphics.Blit(source, destination, material);
        }
    }
}
