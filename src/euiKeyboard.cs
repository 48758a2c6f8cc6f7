/*
 * Runs a text input session on the OS touch keyboard for a scene and keeps one filtered value for
 * it. Init hooks the collider's click to OpenKeyboard, and SceneMain then calls UpdateKeyboard
 * once per frame for the scene's lifetime. Filter is the single normaliser: SetValue,
 * UpdateKeyboard and MsgCheck all pass text through it, so the current option fields decide what
 * counts as valid. A non-null m_keyboard marks an open session; CloseKeyboard is the only place
 * that clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// 文字入力シーン（OSのキーボードで入力してラベルに表示する）
/// </summary>
/// <remarks>
/// Touching the input collider opens the OS keyboard (TouchScreenKeyboard) with the current value;
/// while it is open the typed text is filtered (character kinds, half/full width, letter case,
/// limit), kept as the value and shown on the label, and the change callback gets it. Opening and
/// closing call the input callback, a change of the keyboard's visibility the visible callback.
/// The buttons given to SetBtnKeyboardScene close the keyboard when pressed, so their action sees
/// the finished value. An empty value shows the default message on the label.
/// </remarks>
public class euiKeyboard : euiScene
{
	/// <summary>入力状態の通知（inputNow:入力中か msg:入力値 check:入力値が正しいか）</summary>
	public delegate void InputCallBack(bool inputNow, string msg = null, bool check = true);

	/// <summary>半角・全角：半角のみ</summary>
	public const int HankakuOnly = 1;
	/// <summary>半角・全角：全角のみ</summary>
	public const int ZenkakuOnly = 2;

	/// <summary>大文字・小文字：大文字のみ</summary>
	public const int UpperOnly = 0;
	/// <summary>大文字・小文字：小文字のみ</summary>
	public const int LowerOnly = 1;

	/// <summary>アルファベット使用</summary>
	public bool useAlphabet = true;
	/// <summary>数字使用</summary>
	public bool useNumber = true;
	/// <summary>ひらがな、かたかな使用</summary>
	public bool useKana = true;
	/// <summary>空白使用</summary>
	public bool useSpace = true;
	/// <summary>それ以外（漢字、記号）の使用</summary>
	public bool useAnything = true;

	BoxCollider m_collider = null;
	EarthUILabel m_label = null;

	/// <summary>
	/// Holds filtered text, but changing the limit or width/case options later does not re-filter
	/// it, which is why MsgCheck filters again.
	/// </summary>
	string m_value = string.Empty;
	string m_defaultMsg = string.Empty;
	int m_limit = 0;
	int m_hankakuZenkaku = 0;
	/// <summary>
	/// The default 2 matches neither UpperOnly nor LowerOnly, so both cases are kept.
	/// </summary>
	int m_alphabetSize = 2;
	UIInput.KeyboardType m_keyboardType = UIInput.KeyboardType.Default;

	TouchScreenKeyboard m_keyboard = null;
	/// <summary>
	/// Last seen TouchScreenKeyboard.visible, so the visible callback fires only on a change.
	/// </summary>
	bool m_keyboardVisible = false;

	InputCallBack m_inputCB = null;
	InputCallBack m_changeCB = null;
	InputCallBack m_visibleCB = null;

	List<GameObject> m_btnKeyboardScene = new List<GameObject>();

	#region 設定

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="col">タッチで入力を始めるコライダー</param>
	/// <param name="label">入力値を表示するラベル</param>
	public void Init(BoxCollider col, EarthUILabel label)
	{
		m_collider = col;
		m_label = label;

		if (m_collider != null)
		{
			euiButton.AddTouchEvent(m_collider.gameObject, EarthUIButton.Trigger.OnClick, OnTouchInput);
		}
		UpdateLabel();
	}

	/// <summary>キーボードの表示タイプ</summary>
	public void SetKeyboardType(UIInput.KeyboardType type)
	{
		m_keyboardType = type;
	}

	/// <summary>未入力時に表示するメッセージ</summary>
	public void SetDefaultMsg(string msg)
	{
		m_defaultMsg = (msg != null) ? msg : string.Empty;
		UpdateLabel();
	}

	/// <summary>入力文字最大数（0以下は無制限）</summary>
	public void SetLimit(int limit)
	{
		m_limit = limit;
	}

	/// <summary>半角、全角 1:半角のみ 2:全角のみ それ以外:両方OK</summary>
	public void SetHankakuZenkakuOnly(int type)
	{
		m_hankakuZenkaku = type;
	}

	/// <summary>アルファベット大文字、小文字 0:大文字のみ 1:小文字のみ 2:両方OK</summary>
	public void SetAlphabetSizeOnly(int type)
	{
		m_alphabetSize = type;
	}

	/// <summary>キーボードの開閉時に呼ぶ</summary>
	public void SetInputCB(InputCallBack cb)
	{
		m_inputCB = cb;
	}

	/// <summary>入力値が変わった時に呼ぶ</summary>
	public void SetChangeCB(InputCallBack cb)
	{
		m_changeCB = cb;
	}

	/// <summary>キーボードの表示状態が変わった時に呼ぶ</summary>
	public void SetVisibleCB(InputCallBack cb)
	{
		m_visibleCB = cb;
	}

	/// <summary>
	/// キーボードが表示されていても操作できるボタン（押すと入力を確定する）
	/// </summary>
	public void SetBtnKeyboardScene(GameObject obj)
	{
		// Duplicates are skipped so each button gets the press handler once.
		if (obj != null && !m_btnKeyboardScene.Contains(obj))
		{
			m_btnKeyboardScene.Add(obj);
			euiButton.AddTouchEvent(obj, EarthUIButton.Trigger.OnPress, OnPressKeyboardScene);
		}
	}
	public void SetBtnKeyboardScene(Transform trans, string path)
	{
		SetBtnKeyboardScene(euiLayoutBase.FindGameObject(trans, path));
	}

	#endregion 設定

	#region 値

	/// <summary>入力値の取得</summary>
	public string GetValue()
	{
		return m_value;
	}

	/// <summary>入力値の設定（制限に合わせて直す）</summary>
	public void SetValue(string value)
	{
		// Writing the filtered value back to an open keyboard keeps UpdateKeyboard from reading
		// the old text and overwriting it; no change callback fires here.
		m_value = Filter(value);
		if (m_keyboard != null)
		{
			m_keyboard.text = m_value;
		}
		UpdateLabel();
	}

	/// <summary>
	/// 入力値が正しいか（空でなく、制限内で、使えない文字を含まない）
	/// </summary>
	public bool MsgCheck()
	{
		if (string.IsNullOrEmpty(m_value))
		{
			return false;
		}
		// Example: with limit 5, "abcdef" fails here. Otherwise the value must survive Filter
		// unchanged under the current options.
		if (0 < m_limit && m_limit < m_value.Length)
		{
			return false;
		}
		return Filter(m_value) == m_value;
	}

	/// <summary>キーボードで入力中か</summary>
	public bool IsBusy()
	{
		return m_keyboard != null;
	}

	#endregion 値

	#region 入力

	void OnTouchInput(GameObject obj)
	{
		// A second touch while a keyboard is open is ignored.
		if (m_visible && m_keyboard == null)
		{
			OpenKeyboard();
		}
	}

	void OnPressKeyboardScene(GameObject obj)
	{
		CloseKeyboard();
	}

	void OpenKeyboard()
	{
		// The enum is cast through int, so it relies on the two keyboard-type enums sharing
		// numeric values. Autocorrection, multiline, secure and alert are off, and the default
		// message is the placeholder.
		m_keyboard = TouchScreenKeyboard.Open(m_value, (TouchScreenKeyboardType)(int)m_keyboardType, false, false, false, false, m_defaultMsg);
		if (m_inputCB != null)
		{
			m_inputCB(true, m_value, MsgCheck());
		}
	}

	void CloseKeyboard()
	{
		if (m_keyboard == null)
		{
			return;
		}
		// m_keyboard is cleared before deactivating and calling back, so IsBusy is already false
		// inside the callback and a nested close returns early.
		TouchScreenKeyboard keyboard = m_keyboard;
		m_keyboard = null;
		if (keyboard.active)
		{
			keyboard.active = false;
		}
		if (m_inputCB != null)
		{
			m_inputCB(false, m_value, MsgCheck());
		}
	}

	/// <summary>
	/// キーボードの入力を反映
	/// </summary>
	void UpdateKeyboard()
	{
		if (m_keyboard != null)
		{
			// Text from a cancelled keyboard is not taken, so the value before cancelling stays.
			if (!m_keyboard.wasCanceled)
			{
				string filtered = Filter(m_keyboard.text);
				if (filtered != m_keyboard.text)
				{
					m_keyboard.text = filtered;
				}
				if (filtered != m_value)
				{
					m_value = filtered;
					UpdateLabel();
					if (m_changeCB != null)
					{
						m_changeCB(true, m_value, MsgCheck());
					}
				}
			}
			// Done, cancel or the OS hiding the keyboard all end the session in the same frame.
			if (m_keyboard.done || m_keyboard.wasCanceled || !m_keyboard.active)
			{
				CloseKeyboard();
			}
		}

		// This is checked every frame, even with no keyboard open.
		bool visible = TouchScreenKeyboard.visible;
		if (m_keyboardVisible != visible)
		{
			m_keyboardVisible = visible;
			if (m_visibleCB != null)
			{
				// The first argument is whether a session is still open, not the new visibility.
				m_visibleCB(IsBusy(), m_value, MsgCheck());
			}
		}
	}

	/// <summary>
	/// 使えない文字を除き、半角・全角と大文字・小文字を揃え、最大数で切る
	/// </summary>
	string Filter(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return string.Empty;
		}
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			// Width is converted before the case and usability checks. With HankakuOnly and
			// LowerOnly, full-width 'Ａ' (U+FF21) becomes 'A' and then 'a' and is kept.
			char c = ToWidth(text[i]);
			if (m_alphabetSize == UpperOnly)
			{
				c = char.ToUpperInvariant(c);
			}
			else if (m_alphabetSize == LowerOnly)
			{
				c = char.ToLowerInvariant(c);
			}
			if (!IsUsable(c))
			{
				continue;
			}
			// Only kept characters count toward the limit. With limit 3 and spaces disallowed, "a
			// b c d" gives "abc".
			if (0 < m_limit && m_limit <= sb.Length)
			{
				break;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	/// <summary>
	/// 英数字・記号と空白を指定の幅に直す（全角英数字は U+FF01～U+FF5E、全角空白は U+3000）
	/// </summary>
	char ToWidth(char c)
	{
		if (m_hankakuZenkaku == ZenkakuOnly)
		{
			// Shifts the ASCII printable range by a fixed offset: 'A' (0x41) gives 0x41 - 0x21 +
			// 0xFF01 = 0xFF21.
			if ('!' <= c && c <= '~')
			{
				return (char)(c - '!' + '\uFF01');
			}
			if (c == ' ')
			{
				return '\u3000';
			}
		}
		else if (m_hankakuZenkaku == HankakuOnly)
		{
			// Half-width katakana (U+FF61–U+FF9F) is not converted in either direction.
			if ('\uFF01' <= c && c <= '\uFF5E')
			{
				return (char)(c - '\uFF01' + '!');
			}
			if (c == '\u3000')
			{
				return ' ';
			}
		}
		return c;
	}

	/// <summary>
	/// 使える文字か
	/// </summary>
	bool IsUsable(char c)
	{
		if (char.IsControl(c))
		{
			return false;
		}

		// 半角・全角
		bool hankaku = (c <= '\u007E') || ('\uFF61' <= c && c <= '\uFF9F');
		// Half-width katakana counts as half-width, so ZenkakuOnly drops it instead of widening
		// it.
		if (m_hankakuZenkaku == HankakuOnly && !hankaku)
		{
			return false;
		}
		if (m_hankakuZenkaku == ZenkakuOnly && hankaku)
		{
			return false;
		}

		// 文字の種類
		if (c == ' ' || c == '\u3000')
		{
			return useSpace;
		}
		if (('A' <= c && c <= 'Z') || ('a' <= c && c <= 'z') || ('\uFF21' <= c && c <= '\uFF3A') || ('\uFF41' <= c && c <= '\uFF5A'))
		{
			return useAlphabet;
		}
		if (('0' <= c && c <= '9') || ('\uFF10' <= c && c <= '\uFF19'))
		{
			return useNumber;
		}
		// Covers the hiragana and katakana blocks plus half-width katakana; anything unmatched,
		// such as kanji or non-ASCII symbols, falls to useAnything.
		if (('\u3041' <= c && c <= '\u30FF') || ('\uFF66' <= c && c <= '\uFF9F'))
		{
			return useKana;
		}
		return useAnything;
	}

	/// <summary>
	/// ラベルに入力値（空なら未入力時のメッセージ）を表示
	/// </summary>
	void UpdateLabel()
	{
		if (m_label != null)
		{
			m_label.text = string.IsNullOrEmpty(m_value) ? m_defaultMsg : m_value;
		}
	}

	#endregion 入力

	#region シーン

	protected override void SetVisible(bool visible)
	{
		// m_visible is the inherited flag that OnTouchInput checks.
		m_visible = visible;
		if (!visible)
		{
			CloseKeyboard();
		}
		if (m_collider != null)
		{
			// The collider is disabled while hidden, so touches cannot reopen the keyboard.
			m_collider.enabled = visible;
		}
	}

	protected override IEnumerator SceneMain()
	{
		while (true)
		{
			// Polling once per frame is how typed text, closing and visibility changes are seen.
			UpdateKeyboard();
			yield return null;
		}
	}

	protected override void FinalizeScene()
	{
		// The keyboard is closed before the callbacks are cleared, so the input callback still
		// gets the final close.
		CloseKeyboard();
		m_inputCB = null;
		m_changeCB = null;
		m_visibleCB = null;
		m_btnKeyboardScene.Clear();
	}

	#endregion シーン
}
