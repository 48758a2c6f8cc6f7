// Stand-in for the NGUI widget kit: UILabel, a widget that shows text. There is no font renderer:
// the text is wrapped and measured with NGUIText's plain glyph sizes and filled as one quad per
// glyph.
using System;
using UnityEngine;

// In the game the kit's widgets stand on the game's EarthUIWidget (render types); built into the
// game's own assembly with NGUI_EARTH_WIDGET, they do so here too.
#if NGUI_EARTH_WIDGET
public class UILabel : EarthUIWidget
#else
public class UILabel : UIWidget
#endif
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public enum Crispness
	{
		Never,
		OnDesktop,
		Always,
	}

	public Crispness keepCrispWhenShrunk = Crispness.OnDesktop;

	[SerializeField]
	UIFont mFont;

	[SerializeField]
	Font mTrueTypeFont;

	[SerializeField]
	Material mMaterial;

	[SerializeField]
	string mText = "";

	[SerializeField]
	int mFontSize = 16;

	[SerializeField]
	NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;

	[SerializeField]
	bool mEncoding = true;

	[SerializeField]
	int mMaxLineCount = 0;

	[SerializeField]
	Effect mEffectStyle = Effect.None;

	[SerializeField]
	Color mEffectColor = Color.black;

	[SerializeField]
	NGUIText.SymbolStyle mSymbols = NGUIText.SymbolStyle.Normal;

	[SerializeField]
	Vector2 mEffectDistance = Vector2.one;

	[SerializeField]
	Overflow mOverflow = Overflow.ShrinkContent;

	[SerializeField]
	bool mApplyGradient = false;

	[SerializeField]
	Color mGradientTop = Color.white;

	[SerializeField]
	Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

	[SerializeField]
	int mSpacingX = 0;

	[SerializeField]
	int mSpacingY = 0;

	[SerializeField]
	bool mUseFloatSpacing = false;

	[SerializeField]
	float mFloatSpacingX = 0f;

	[SerializeField]
	float mFloatSpacingY = 0f;

	[NonSerialized]
	bool mShouldBeProcessed = true;

	[NonSerialized]
	string mProcessedText = null;

	[NonSerialized]
	int mPrintedFontSize = 16;

	[NonSerialized]
	Vector2 mCalculatedSize = Vector2.zero;

	[NonSerialized]
	bool mFits = true;

	protected bool shouldBeProcessed
	{
		get { return mShouldBeProcessed; }
		set
		{
			if (value)
			{
				mChanged = true;
				mShouldBeProcessed = true;
			}
			else
			{
				mShouldBeProcessed = false;
			}
		}
	}

	public virtual string text
	{
		get { return mText; }
		set
		{
			if (mText == value)
			{
				return;
			}
			mText = value ?? "";
			shouldBeProcessed = true;
			ProcessAndRequest();
			MarkAsChanged();
		}
	}

	public int defaultFontSize
	{
		get
		{
			if (mTrueTypeFont != null)
			{
				return mFontSize;
			}
			return (mFont != null) ? mFont.defaultSize : 16;
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize != value)
			{
				mFontSize = value;
				shouldBeProcessed = true;
				ProcessAndRequest();
			}
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set
		{
			if (mAlignment != value)
			{
				mAlignment = value;
				shouldBeProcessed = true;
				ProcessAndRequest();
			}
		}
	}

	/// <summary>The bitmap font (the label shows either this or a TrueType font).</summary>
	public UIFont bitmapFont
	{
		get { return mFont; }
		set
		{
			if (mFont != value)
			{
				mFont = value;
				if (value != null)
				{
					mTrueTypeFont = null;
				}
				shouldBeProcessed = true;
				ProcessAndRequest();
				MarkAsChanged();
			}
		}
	}

	public UIFont font
	{
		get { return bitmapFont; }
		set { bitmapFont = value; }
	}

	public Font trueTypeFont
	{
		get
		{
			if (mTrueTypeFont != null)
			{
				return mTrueTypeFont;
			}
			return (mFont != null) ? mFont.dynamicFont : null;
		}
		set
		{
			if (mTrueTypeFont != value)
			{
				mTrueTypeFont = value;
				if (value != null)
				{
					mFont = null;
				}
				shouldBeProcessed = true;
				ProcessAndRequest();
				MarkAsChanged();
			}
		}
	}

	/// <summary>Whichever font the label has: a UIFont or a Font.</summary>
	public UnityEngine.Object ambigiousFont
	{
		get { return (mFont != null) ? (UnityEngine.Object)mFont : (UnityEngine.Object)mTrueTypeFont; }
		set
		{
			UIFont bf = value as UIFont;
			if (bf != null)
			{
				bitmapFont = bf;
			}
			else
			{
				trueTypeFont = value as Font;
			}
		}
	}

	public override Material material
	{
		get
		{
			if (mMaterial != null)
			{
				return mMaterial;
			}
			if (mFont != null)
			{
				return mFont.material;
			}
			if (mTrueTypeFont != null)
			{
				return mTrueTypeFont.material;
			}
			return null;
		}
		set
		{
			if (mMaterial != value)
			{
				mMaterial = value;
				MarkAsChanged();
			}
		}
	}

	public override Texture mainTexture
	{
		get
		{
			Material mat = material;
			return (mat != null) ? mat.mainTexture : null;
		}
		set { }
	}

	public bool supportEncoding
	{
		get { return mEncoding; }
		set
		{
			if (mEncoding != value)
			{
				mEncoding = value;
				shouldBeProcessed = true;
			}
		}
	}

	public NGUIText.SymbolStyle symbolStyle
	{
		get { return mSymbols; }
		set
		{
			if (mSymbols != value)
			{
				mSymbols = value;
				shouldBeProcessed = true;
			}
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow != value)
			{
				mOverflow = value;
				shouldBeProcessed = true;
				ProcessAndRequest();
			}
		}
	}

	public bool multiLine
	{
		get { return mMaxLineCount != 1; }
		set
		{
			if ((mMaxLineCount != 1) != value)
			{
				mMaxLineCount = value ? 0 : 1;
				shouldBeProcessed = true;
			}
		}
	}

	/// <summary>The most lines shown; 0 is no limit.</summary>
	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set
		{
			if (mMaxLineCount != value)
			{
				mMaxLineCount = Mathf.Max(value, 0);
				shouldBeProcessed = true;
				if (overflowMethod == Overflow.ShrinkContent)
				{
					MakePixelPerfect();
				}
			}
		}
	}

	public bool applyGradient
	{
		get { return mApplyGradient; }
		set
		{
			if (mApplyGradient != value)
			{
				mApplyGradient = value;
				MarkAsChanged();
			}
		}
	}

	public Color gradientTop
	{
		get { return mGradientTop; }
		set
		{
			if (mGradientTop != value)
			{
				mGradientTop = value;
				if (mApplyGradient)
				{
					MarkAsChanged();
				}
			}
		}
	}

	public Color gradientBottom
	{
		get { return mGradientBottom; }
		set
		{
			if (mGradientBottom != value)
			{
				mGradientBottom = value;
				if (mApplyGradient)
				{
					MarkAsChanged();
				}
			}
		}
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set
		{
			if (mSpacingX != value)
			{
				mSpacingX = value;
				shouldBeProcessed = true;
				MarkAsChanged();
			}
		}
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set
		{
			if (mSpacingY != value)
			{
				mSpacingY = value;
				shouldBeProcessed = true;
				MarkAsChanged();
			}
		}
	}

	public bool useFloatSpacing
	{
		get { return mUseFloatSpacing; }
		set
		{
			if (mUseFloatSpacing != value)
			{
				mUseFloatSpacing = value;
				shouldBeProcessed = true;
			}
		}
	}

	public float floatSpacingX
	{
		get { return mFloatSpacingX; }
		set
		{
			if (mFloatSpacingX != value)
			{
				mFloatSpacingX = value;
				shouldBeProcessed = true;
			}
		}
	}

	public float floatSpacingY
	{
		get { return mFloatSpacingY; }
		set
		{
			if (mFloatSpacingY != value)
			{
				mFloatSpacingY = value;
				shouldBeProcessed = true;
			}
		}
	}

	public float effectiveSpacingX
	{
		get { return mUseFloatSpacing ? mFloatSpacingX : mSpacingX; }
	}

	public float effectiveSpacingY
	{
		get { return mUseFloatSpacing ? mFloatSpacingY : mSpacingY; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set
		{
			if (mEffectStyle != value)
			{
				mEffectStyle = value;
				shouldBeProcessed = true;
			}
		}
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set
		{
			if (mEffectColor != value)
			{
				mEffectColor = value;
				if (mEffectStyle != Effect.None)
				{
					shouldBeProcessed = true;
				}
			}
		}
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set
		{
			if (mEffectDistance != value)
			{
				mEffectDistance = value;
				shouldBeProcessed = true;
			}
		}
	}

	/// <summary>The text as it is shown: wrapped, and cut where it does not fit.</summary>
	public string processedText
	{
		get
		{
			if (mShouldBeProcessed)
			{
				ProcessText();
			}
			return mProcessedText;
		}
	}

	/// <summary>The size the shown text takes, in pixels.</summary>
	public Vector2 printedSize
	{
		get
		{
			if (mShouldBeProcessed)
			{
				ProcessText();
			}
			return mCalculatedSize;
		}
	}

	/// <summary>The font size the text was last fitted with (smaller when shrunk to fit).</summary>
	public int finalFontSize
	{
		get { return mPrintedFontSize; }
	}

	public override Vector4 drawingDimensions
	{
		get
		{
			if (mShouldBeProcessed)
			{
				ProcessText();
			}
			return base.drawingDimensions;
		}
	}

	public override int minWidth
	{
		get { return 2; }
	}

	public override int minHeight
	{
		get { return 2; }
	}

	public override void MarkAsChanged()
	{
		shouldBeProcessed = true;
		base.MarkAsChanged();
	}

	/// <summary>Works the text out again now if a resizing overflow needs the new size.</summary>
	void ProcessAndRequest()
	{
		if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight)
		{
			ProcessText();
		}
	}

	/// <summary>Copies this label's settings into NGUIText.</summary>
	public void UpdateNGUIText()
	{
		NGUIText.bitmapFont = mFont;
		NGUIText.dynamicFont = trueTypeFont;
		NGUIText.fontSize = mPrintedFontSize;
		NGUIText.fontScale = 1f;
		NGUIText.pixelDensity = 1f;
		NGUIText.rectWidth = mWidth;
		NGUIText.rectHeight = mHeight;
		NGUIText.regionWidth = Mathf.RoundToInt(mWidth);
		NGUIText.regionHeight = Mathf.RoundToInt(mHeight);
		NGUIText.gradient = mApplyGradient && (mFont == null || !mFont.packedFontShader);
		NGUIText.gradientTop = mGradientTop;
		NGUIText.gradientBottom = mGradientBottom;
		NGUIText.encoding = mEncoding;
		NGUIText.premultiply = false;
		NGUIText.symbolStyle = mSymbols;
		NGUIText.maxLines = mMaxLineCount;
		NGUIText.spacingX = effectiveSpacingX;
		NGUIText.spacingY = effectiveSpacingY;

		NGUIText.Alignment al = mAlignment;
		if (al == NGUIText.Alignment.Automatic)
		{
			Pivot p = pivot;
			if (p == Pivot.Left || p == Pivot.TopLeft || p == Pivot.BottomLeft)
			{
				al = NGUIText.Alignment.Left;
			}
			else if (p == Pivot.Right || p == Pivot.TopRight || p == Pivot.BottomRight)
			{
				al = NGUIText.Alignment.Right;
			}
			else
			{
				al = NGUIText.Alignment.Center;
			}
		}
		NGUIText.alignment = al;
		NGUIText.Update();
	}

	/// <summary>Wraps and measures the text, and sizes the label as its overflow says.</summary>
	public void ProcessText()
	{
		ProcessText(false, true);
	}

	void ProcessText(bool legacyMode, bool full)
	{
		mShouldBeProcessed = false;
		mChanged = true;

		int w = mWidth;
		int h = mHeight;
		bool resizeW = (mOverflow == Overflow.ResizeFreely);
		bool resizeH = (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight);

		mPrintedFontSize = Mathf.Abs(mFontSize);
		string source = mText ?? "";

		for (int size = mPrintedFontSize; size >= 1; --size)
		{
			mPrintedFontSize = size;
			UpdateNGUIText();
			if (resizeW)
			{
				NGUIText.rectWidth = 1000000;
				NGUIText.regionWidth = 1000000;
			}
			if (resizeH)
			{
				NGUIText.rectHeight = 1000000;
				NGUIText.regionHeight = 1000000;
			}
			mFits = NGUIText.WrapText(source, out mProcessedText, true);
			mCalculatedSize = NGUIText.CalculatePrintedSize(mProcessedText);
			if (mOverflow != Overflow.ShrinkContent || mFits)
			{
				break;
			}
		}

		if (resizeW || resizeH)
		{
			int newW = resizeW ? Mathf.Max(minWidth, Mathf.CeilToInt(mCalculatedSize.x)) : w;
			int newH = Mathf.Max(minHeight, Mathf.CeilToInt(mCalculatedSize.y));
			if (newW != mWidth || newH != mHeight)
			{
				SetDimensions(newW, newH);
				mShouldBeProcessed = false;
			}
		}
	}

	/// <summary>
	/// Sizes the label to its text: the text's printed size for labels that resize, the font
	/// size and width for the others.
	/// </summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		ProcessText();
		if (mOverflow == Overflow.ResizeFreely)
		{
			return;
		}
		int h = Mathf.Max(minHeight, Mathf.CeilToInt(mCalculatedSize.y));
		if (mOverflow == Overflow.ResizeHeight || mOverflow == Overflow.ShrinkContent)
		{
			if (h > mHeight)
			{
				SetDimensions(mWidth, h);
			}
		}
	}

	/// <summary>The label's size becomes its text's size.</summary>
	public void AssumeNaturalSize()
	{
		ProcessText();
		SetDimensions(Mathf.Max(minWidth, Mathf.CeilToInt(mCalculatedSize.x)), Mathf.Max(minHeight, Mathf.CeilToInt(mCalculatedSize.y)));
	}

	/// <summary>Wraps text as this label would; false when it does not all fit.</summary>
	public bool Wrap(string text, out string final)
	{
		return Wrap(text, out final, 1000000);
	}

	public bool Wrap(string text, out string final, int height)
	{
		UpdateNGUIText();
		NGUIText.rectHeight = height;
		NGUIText.regionHeight = height;
		return NGUIText.WrapText(text, out final);
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (mShouldBeProcessed)
		{
			ProcessText();
		}
		string s = mProcessedText;
		if (string.IsNullOrEmpty(s))
		{
			return;
		}
		int offset = verts.size;
		Color col = color;
		col.a = finalAlpha;

		UpdateNGUIText();
		NGUIText.tint = col;
		NGUIText.Print(s, verts, uvs, cols);

		// Printed from the top-left corner down: move it into the widget's rectangle.
		Vector2 po = pivotOffset;
		float x0 = -po.x * mWidth;
		float top = (1f - po.y) * mHeight;
		float spare = mHeight - mCalculatedSize.y;
		if (spare > 0f)
		{
			top -= spare * (1f - po.y);
		}
		for (int i = offset; i < verts.size; ++i)
		{
			verts.buffer[i].x += x0;
			verts.buffer[i].y += top;
		}

		if (mEffectStyle != Effect.None)
		{
			int end = verts.size;
			float px = mEffectDistance.x;
			float py = mEffectDistance.y;
			ApplyShadow(verts, uvs, cols, offset, end, px, -py);
			if (mEffectStyle == Effect.Outline || mEffectStyle == Effect.Outline8)
			{
				ApplyShadow(verts, uvs, cols, offset, end, -px, py);
				ApplyShadow(verts, uvs, cols, offset, end, px, py);
				ApplyShadow(verts, uvs, cols, offset, end, -px, -py);
				if (mEffectStyle == Effect.Outline8)
				{
					ApplyShadow(verts, uvs, cols, offset, end, -px, 0f);
					ApplyShadow(verts, uvs, cols, offset, end, px, 0f);
					ApplyShadow(verts, uvs, cols, offset, end, 0f, py);
					ApplyShadow(verts, uvs, cols, offset, end, 0f, -py);
				}
			}
		}
	}

	/// <summary>
	/// Adds a copy of the glyphs start..end moved by (x, y) in the effect colour, drawn under the
	/// text: the copy takes the glyphs' place in the buffers and the glyphs go to the end.
	/// </summary>
	void ApplyShadow(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, int start, int end, float x, float y)
	{
		Color c = mEffectColor;
		c.a *= finalAlpha;
		Color32 c32 = c;
		for (int i = start; i < end; ++i)
		{
			Vector3 v = verts.buffer[i];
			verts.Add(v);
			v.x += x;
			v.y += y;
			verts.buffer[i] = v;
			if (uvs != null && i < uvs.size)
			{
				uvs.Add(uvs.buffer[i]);
			}
			if (cols != null && i < cols.size)
			{
				Color32 uc = cols.buffer[i];
				cols.Add(uc);
				if (uc.a == 255)
				{
					cols.buffer[i] = c32;
				}
				else
				{
					Color fc = c;
					fc.a = (uc.a / 255f) * c.a;
					cols.buffer[i] = fc;
				}
			}
		}
	}

	/// <summary>Drops the fonts that NGUIText holds between labels.</summary>
	public static void ClearStaticReferences()
	{
		NGUIText.bitmapFont = null;
		NGUIText.dynamicFont = null;
	}

	protected override void OnInit()
	{
		base.OnInit();
		shouldBeProcessed = true;
	}

	protected override void OnStart()
	{
		base.OnStart();
		ProcessText();
	}
}
