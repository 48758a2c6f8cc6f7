using UnityEngine;

/// <summary> バトルフェードUIクラス /// </summary>
public class euiBattleFade : euiLayout
{
	/// <summary>
	/// 目標アルファ値に到達するまでの時間(ラベルカウントアップの時間にあわせる)
	/// </summary>
	private const float FadeTimeMax = 0.5f;

	private string m_spriteName;
	private EarthUISprite m_spriteUI;

	private Texture2D m_WhiteTex;
	private UITexture m_texUI;

	// 現在のアルファ値
	private float m_alphaNow;
	// 目標アルファ値
	private float m_alphaNext;
	// 目標アルファ値に到達するまでの経過時間
	private float m_fadeTime;

	/// <summary> コンストラクタ /// </summary>
	public euiBattleFade() { }

	/// <summary> ロード /// </summary>
	public void Load()
	{
		// The white texture must be loaded before Init, because Init copies it into the new
		// texture.
		if (m_WhiteTex == null)
		{
			m_WhiteTex = Texture2D.whiteTexture;
		}
	}

	/// <summary> アンロード /// </summary>
	public override void Unload()
	{
		// UIを画面から除く
		if (m_spriteUI != null)
		{
			m_spriteUI.RemoveFromPanel();
			Object.Destroy(m_spriteUI.gameObject);
		}

		// スプライト解放
		if (m_spriteName != null)
		{
			UnloadSprite(m_spriteName);
			m_spriteName = null;
		}

		if (m_texUI != null)
		{
			m_texUI.RemoveFromPanel();
			m_texUI.mainTexture = null;
			Object.Destroy(m_texUI.gameObject);
			m_texUI = null;
		}
		if (m_WhiteTex != null)
		{
			m_WhiteTex = null;
		}

		base.Unload();
	}

	/// <summary> 読み込み完了通知 /// </summary>
	public override bool isLoaded
	{
		get
		{
			// スプライト読込中
			if (!string.IsNullOrEmpty(m_spriteName) && !IsLoadedSprite(m_spriteName)) return false;

			return true;
		}
	}

	/// <summary> エラー通知 /// </summary>
	public override bool isError
	{
		get
		{
			// スプライトのエラー判定
			if (!string.IsNullOrEmpty(m_spriteName) && IsErrorSprite(m_spriteName)) return true;

			return false;
		}
	}

	/// <summary> ロードの優先度変更 /// </summary>
	/// <param name="pri"> 優先度 </param>
	public override void ChangeLoadPriority(int pri)
	{
		if (!string.IsNullOrEmpty(m_spriteName))
		{
			uiUtil.ChangeSpriteLoadPriority(m_spriteName, pri);
		}
	}

	/// <summary> 初期化 </summary>
	/// <param name="pos"> 相対座標 </param>
	/// <param name="size"> </param>
	/// <param name="parent"> 親トランスフォーム </param>
	public void Init(Vector3 pos, Vector2 size, Transform parent)
	{
		if (parent != null)
		{
			// 親子付け
			uiUtil.SetParent(m_transform, parent);
			// 相対位置指定
			m_transform.localPosition = pos;

			// UI生成
			if (m_texUI == null)
			{
				GameObject go = new GameObject("FadeTexture");
				m_texUI = go.AddComponent<UITexture>();
				uiUtil.SetParent(go, gameObject);
				m_texUI.mainTexture = m_WhiteTex;
				// Starts black at alpha 0 and hidden until a fade raises the alpha.
				m_texUI.color = Color.black;
				m_texUI.width = Mathf.RoundToInt(size.x);
				m_texUI.height = Mathf.RoundToInt(size.y);
			}

			m_alphaNow  = 0.0f;
			m_alphaNext = 0.0f;
			UpdateVisible();
		}
	}
	
	/// <summary> 表示状態を設定 </summary>
	/// <param name="visible"> 表示状態 </param>
	protected override void SetVisible(bool visible)
	{
		m_visible = visible;
		UpdateVisible();
	}

	/// <summary> 表示状態 更新 </summary>
	private void UpdateVisible()
	{
		if (m_spriteUI != null)
		{
			// Hidden while alpha is 0 or the layout is invisible, so a faded-in screen takes no
			// draw.
			if (0.0f < m_alphaNow && m_visible)
			{
				m_spriteUI.alpha = m_alphaNow;
				uiUtil.SetActive(m_spriteUI.gameObject, true);
			}
			else
			{
				uiUtil.SetActive(m_spriteUI.gameObject, false);
			}
		}
		if (m_texUI != null)
		{
			if (0.0f < m_alphaNow && m_visible)
			{
				m_texUI.alpha = m_alphaNow;
				uiUtil.SetActive(m_texUI.gameObject, true);
			}
			else
			{
				uiUtil.SetActive(m_texUI.gameObject, false);
			}
		}
	}

	/// <summary> 深度値 </summary>
	public int depth
	{
		get
		{
			if (m_spriteUI != null) { return m_spriteUI.depth; }
			if (m_texUI != null) { return m_texUI.depth; }
			return 0;
		}
		set
		{
			if (m_spriteUI != null) { m_spriteUI.depth = value; }
			if (m_texUI != null) { m_texUI.depth = value; }
		}
	}

	/// <summary> フェードアウト させます </summary>
	public void FadeOut()
	{
		// Fade out darkens the screen to 0.75 alpha, not fully opaque.
		FadeTo(0.75f);
	}
	/// <summary> フェードイン させます </summary>
	public void FadeIn()
	{
		FadeTo(0.0f);
	}
	/// <summary> フェードさせる
	/// 指定したアルファ値までフェードさせます
	/// </summary>
	public void FadeTo(float a)
	{
		m_alphaNext = a;
		m_fadeTime = 0.0f;
	}
	/// <summary> フェード更新 </summary>
	public void UpdateFade()
	{
		if(m_alphaNow != m_alphaNext)
		{
			m_fadeTime += Time.deltaTime;
			// Each frame lerps from the current alpha with a growing factor, so the target is
			// reached by FadeTimeMax (0.5 s) at the latest.
			m_alphaNow = Mathf.Lerp(m_alphaNow, m_alphaNext, Mathf.Clamp01(m_fadeTime / FadeTimeMax));
			// Snap to the target once close, so the inequality check above stops.
			if (MathUtil.IsApproximatelyEqual0(m_alphaNow - m_alphaNext))
			{
				m_alphaNow = m_alphaNext;
			}
			UpdateVisible();
		}
	}
	/// <summary> 色の設定 </summary>
	public void SetFadeColor(Color color)
	{
		Color c = color;
		// The alpha is kept at the current fade level, so changing the color does not change the
		// fade.
		c.a = m_alphaNow;
		if (m_texUI != null) { m_texUI.color = c; }
	}
}
