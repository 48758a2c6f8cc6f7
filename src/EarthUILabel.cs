using UnityEngine;

/// <summary>
/// EarthUI用ラベル
/// </summary>
/// <remarks>
/// An NGUI label with the game's text rules (EarthUIText): inline tags, ruby and the typewriter
/// effect. A label types when isTyping is set true; from then on every SetText starts typing the
/// new text again, and setting isTyping false shows the whole text at once. Typing advances in
/// LateUpdate at EarthUIText.typingPerSec characters per second. A text set with staying true
/// holds until EndStaying (used by the battle message feed).
/// </remarks>
[ExecuteInEditMode]
public class EarthUILabel : UILabel
{
	/// <summary>縁取りの太さの倍率（画面解像度に合わせる）</summary>
	public static float OutlineScale = 1f;

	/// <summary>
	/// 静的データのクリア
	/// </summary>
	public static void Clear()
	{
		OutlineScale = 1f;
	}

	// ルビを使用するか
	[SerializeField]
	protected bool m_useRuby = true;

	// タイプライター表示をするか
	[SerializeField]
	protected bool m_useTyping = false;

	// 表示済みの文字数（負の値はタイピングしていない）
	protected float m_typingView = -1f;

	// 最後にタイピング音を鳴らした文字の位置
	protected int m_typingIndex = -1;

	// タイピング一時停止中
	protected bool m_typingPause = false;

	// 表示を維持中
	protected bool m_staying = false;

	// 縁取りの太さ
	protected int m_effectSize = 1;

	#region プロパティ

	/// <summary>
	/// ルビを使用するか
	/// </summary>
	public bool useRuby
	{
		get { return m_useRuby; }
		set { m_useRuby = value; }
	}

	/// <summary>
	/// メッセージの改行（m23）を使用するか：1行だけのラベルでは使用しない
	/// </summary>
	public bool useLines
	{
		get { return maxLineCount != 1; }
	}

	/// <summary>
	/// タイピング中か。trueでタイピング開始、falseで全文表示
	/// </summary>
	public bool isTyping
	{
		get { return 0f <= m_typingView; }
		set
		{
			if (value)
			{
				m_useTyping = true;
				StartTyping(0f);
			}
			else
			{
				EndTyping();
			}
		}
	}

	/// <summary>
	/// 縁取りの太さ（OutlineScale倍して反映する）
	/// </summary>
	public int effectSize
	{
		get { return m_effectSize; }
		set
		{
			m_effectSize = value;
			float size = value * OutlineScale;
			effectDistance = new Vector2(size, size);
		}
	}

	#endregion プロパティ

	#region テキスト

	/// <summary>
	/// テキストの設定
	/// </summary>
	/// <param name="text">テキスト</param>
	/// <param name="staying">EndStayingまで表示を維持するか</param>
	public void SetText(string text, bool staying)
	{
		this.text = text;
		m_staying = staying;
		if (m_useTyping)
		{
			StartTyping(0f);
		}
	}

	/// <summary>
	/// テキストの追加：タイピング中なら続きから、そうでなければ追加した分をタイピングする
	/// </summary>
	public void AddText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		string now = this.text;
		float view = isTyping ? m_typingView : CountTyping(now);
		this.text = string.IsNullOrEmpty(now) ? text : now + text;
		if (m_useTyping)
		{
			StartTyping(view);
		}
	}

	/// <summary>
	/// 表示を維持しているか
	/// </summary>
	public bool IsStaying()
	{
		return m_staying;
	}

	/// <summary>
	/// 表示の維持を終了
	/// </summary>
	public void EndStaying()
	{
		m_staying = false;
	}

	/// <summary>
	/// 有効状態が変わる時だけ設定する
	/// </summary>
	public void SafeSetEnable(bool enable)
	{
		if (enabled != enable)
		{
			enabled = enable;
		}
	}

	/// <summary>
	/// EarthUITextの設定をこのラベルの内容に合わせる（サイズ計算前に呼ぶ）
	/// </summary>
	public void UpdateEarthUIText()
	{
		EarthUIText.useRuby = m_useRuby;
		UpdateNGUIText();
	}

	#endregion テキスト

	#region タイピング

	/// <summary>
	/// タイピングの一時停止
	/// </summary>
	public void PauseTyping()
	{
		m_typingPause = true;
	}

	/// <summary>
	/// タイピングの再開
	/// </summary>
	public void ResumeTyping()
	{
		m_typingPause = false;
	}

	/// <summary>
	/// view文字目からタイピングを始める
	/// </summary>
	protected void StartTyping(float view)
	{
		m_typingView = (0f < view) ? view : 0f;
		m_typingIndex = -1;
		EarthUIText.typingLabel = this;
	}

	/// <summary>
	/// タイピングを終了して全文表示
	/// </summary>
	protected void EndTyping()
	{
		m_typingView = -1f;
		m_typingPause = false;
		if (EarthUIText.typingLabel == this)
		{
			EarthUIText.typingLabel = null;
		}
	}

	/// <summary>
	/// タイピングの全体の長さ（文字数と[w=N]の待ち）
	/// </summary>
	protected float CountTyping(string text)
	{
		float view = EarthUIText.typingView;
		int index = EarthUIText.typingIndex;
		EarthUIText.typingView = -1f;
		float count = TypingPass(text);
		EarthUIText.typingView = view;
		EarthUIText.typingIndex = index;
		return count;
	}

	/// <summary>
	/// 表示する文字を順に EarthUIText.Typing に通し、タイピングの長さを返す。
	/// タグは EarthUIText.ParseSymbol で読み飛ばし、ルビの注釈は親文字と一緒に表示されるので数えない
	/// </summary>
	protected float TypingPass(string text)
	{
		EarthUIText.typingCount = 0f;
		if (string.IsNullOrEmpty(text))
		{
			return 0f;
		}

		Color32 uc = color;
		Color gb = gradientBottom;
		Color gt = gradientTop;
		Color invisible = new Color(0f, 0f, 0f, 0f);
		float alpha = 1f;
		float speed = 1f;
		int rubyMode = 0;
		int length = text.Length;
		int i = 0;
		while (i < length)
		{
			if (EarthUIText.ParseSymbol(text, ref i, ref alpha, ref invisible, null, false, ref rubyMode, ref speed))
			{
				if (rubyMode == 3)
				{
					rubyMode = 0;
				}
				continue;
			}
			char c = text[i];
			if (c != '\n' && rubyMode != 2)
			{
				EarthUIText.Typing(ref uc, ref gb, ref gt, text, i, speed);
			}
			i++;
		}
		return EarthUIText.typingCount;
	}

	/// <summary>
	/// タイピングの更新
	/// </summary>
	protected void UpdateTyping()
	{
		if (!isTyping || m_typingPause)
		{
			return;
		}

		m_typingView += Time.deltaTime * EarthUIText.typingPerSec;

		EarthUIText.typingLabel = this;
		EarthUIText.typingView = m_typingView;
		EarthUIText.typingIndex = m_typingIndex;
		float count = TypingPass(text);
		m_typingIndex = EarthUIText.typingIndex;
		EarthUIText.typingView = -1f;

		if (count <= m_typingView)
		{
			EndTyping();
		}
	}

	#endregion タイピング

	#region Monobehaviour functions

	public void LateUpdate()
	{
		UpdateTyping();
	}

	#endregion //functions
}
