// Stand-in for the NGUI widget kit: UIInput, a text field. It keeps its value, shows it on its
// label and runs onChange and onSubmit; there is no on-screen keyboard.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		AutoCorrect,
		Password,
	}

	public enum Validation
	{
		None,
		Integer,
		Float,
		Alphanumeric,
		Username,
		Name,
		Filename,
	}

	/// <summary>In the order of the platform's on-screen keyboard types.</summary>
	public enum KeyboardType
	{
		Default,
		ASCIICapable,
		NumbersAndPunctuation,
		URL,
		NumberPad,
		PhonePad,
		NamePhonePad,
		EmailAddress,
	}

	public enum OnReturnKey
	{
		Default,
		Submit,
		NewLine,
	}

	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The field whose onChange or onSubmit is running.</summary>
	public static UIInput current;

	/// <summary>The field being typed into.</summary>
	public static UIInput selection;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public OnReturnKey onReturnKey = OnReturnKey.Default;
	public KeyboardType keyboardType = KeyboardType.Default;
	public bool hideInput = false;
	public bool selectAllTextOnFocus = true;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	/// <summary>
	/// savedAs is never read in this stub, unlike NGUI, which saves the value to PlayerPrefs under
	/// this key and reads it back when the field starts.
	/// </summary>
	public string savedAs;
	public Color activeTextColor = Color.white;
	public Color caretColor = new Color(1f, 1f, 1f, 0.8f);
	public Color selectionColor = new Color(1f, 223f / 255f, 141f / 255f, 0.5f);

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnValidate onValidate;

	[SerializeField]
	protected string mValue;

	protected string mDefaultText = "";

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value)
			{
				if (isSelected)
				{
					UICamera.selectedObject = null;
					selection = null;
				}
			}
			else
			{
				UICamera.selectedObject = gameObject;
				selection = this;
			}
		}
	}

	public string value
	{
		get { return mValue ?? ""; }
		set { Set(value, true); }
	}

	public void Set(string value, bool notify)
	{
		if (value == null)
		{
			value = "";
		}
		value = Validate(value);
		if (mValue == value)
		{
			return;
		}
		mValue = value;
		UpdateLabel();
		if (notify)
		{
			ExecuteOnChange();
		}
	}

	/// <summary>The text cut to the character limit and, with a validation, stripped of what it refuses.</summary>
	public string Validate(string val)
	{
		if (string.IsNullOrEmpty(val))
		{
			return "";
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder(val.Length);
		for (int i = 0; i < val.Length; ++i)
		{
			char c = val[i];
			if (onValidate != null)
			{
				c = onValidate(sb.ToString(), sb.Length, c);
			}
			else if (validation != Validation.None)
			{
				c = Validate(sb.ToString(), sb.Length, c);
			}
			if (c != 0)
			{
				sb.Append(c);
			}
		}
		string result = sb.ToString();
		if (characterLimit > 0 && result.Length > characterLimit)
		{
			result = result.Substring(0, characterLimit);
		}
		return result;
	}

	protected char Validate(string text, int pos, char ch)
	{
		switch (validation)
		{
		case Validation.Integer:
			if (ch >= '0' && ch <= '9')
			{
				return ch;
			}
			if (ch == '-' && pos == 0 && !text.Contains("-"))
			{
				return ch;
			}
			return (char)0;
		case Validation.Float:
			if (ch >= '0' && ch <= '9')
			{
				return ch;
			}
			if (ch == '-' && pos == 0 && !text.Contains("-"))
			{
				return ch;
			}
			if (ch == '.' && !text.Contains("."))
			{
				return ch;
			}
			return (char)0;
		case Validation.Alphanumeric:
			if (char.IsLetterOrDigit(ch) && ch < 128)
			{
				return ch;
			}
			return (char)0;
		case Validation.Username:
			if (char.IsLetterOrDigit(ch) && ch < 128)
			{
				return char.ToLowerInvariant(ch);
			}
			return (char)0;
		case Validation.Filename:
			if ("/\\:*?\"<>|".IndexOf(ch) >= 0)
			{
				return (char)0;
			}
			return ch;
		// Name only filters characters here, unlike NGUI, whose Name validation also turns the
		// first letter of each word into a capital.
		case Validation.Name:
			if (char.IsLetter(ch) || ch == ' ' || ch == '\'')
			{
				return ch;
			}
			return (char)0;
		}
		return ch;
	}

	public void Submit()
	{
		if (NGUITools.GetActive(this))
		{
			UIInput prev = current;
			current = this;
			try
			{
				EventDelegate.Execute(onSubmit);
			}
			finally
			{
				current = prev;
			}
		}
	}

	protected void ExecuteOnChange()
	{
		if (EventDelegate.IsValid(onChange))
		{
			UIInput prev = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = prev;
			}
		}
	}

	public void RemoveFocus()
	{
		isSelected = false;
	}

	/// <summary>Shows the value (or the default text when empty; dots for a password) on the label.</summary>
	public void UpdateLabel()
	{
		if (label == null)
		{
			return;
		}
		string v = value;
		if (string.IsNullOrEmpty(v))
		{
			label.text = mDefaultText;
			return;
		}
		if (inputType == InputType.Password)
		{
			label.text = new string('*', v.Length);
		}
		else
		{
			label.text = v;
		}
	}

	protected virtual void Start()
	{
		if (label != null && string.IsNullOrEmpty(mDefaultText))
		{
			mDefaultText = label.text;
		}
		UpdateLabel();
	}

	protected void OnSelect(bool isSelected)
	{
		if (isSelected)
		{
			selection = this;
		}
		else if (selection == this)
		{
			selection = null;
		}
	}
}
