// Stand-in for the NGUI widget kit: NGUIText, the text settings shared by the labels and the
// colour/style tags that labels read inside their text.
using System.Text;
using UnityEngine;

/// <summary>
/// Text layout state and helpers. A label copies its settings here (<see cref="Prepare"/> /
/// <see cref="Update"/>) and then measures or prints. There is no font renderer in this stand-in:
/// a glyph is half the font size wide (a full size for wide characters such as kana and kanji)
/// and a line is the font size high, which gives plain but steady sizes.
///
/// Tags inside text ("encoding"): [RRGGBB] and [RRGGBBAA] push a colour, [-] pops it, [AA] sets
/// the alpha, [b] [i] [u] [s] [sub] [sup] [c] and their closing [/b]... switch styles, and
/// [url=...] [/url] mark links.
/// </summary>
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	public enum SymbolStyle
	{
		None,
		Normal,
		Colored,
	}

	public static UIFont bitmapFont;
	public static Font dynamicFont;

	public static int fontSize = 16;
	public static float fontScale = 1f;
	public static float pixelDensity = 1f;
	public static Alignment alignment = Alignment.Left;
	public static Color tint = Color.white;

	public static int rectWidth = 1000000;
	public static int rectHeight = 1000000;
	public static int regionWidth = 1000000;
	public static int regionHeight = 1000000;
	public static int maxLines = 0;

	public static bool gradient = false;
	public static Color gradientBottom = Color.white;
	public static Color gradientTop = Color.white;

	public static bool encoding = false;
	public static float spacingX = 0f;
	public static float spacingY = 0f;
	public static bool premultiply = false;
	public static SymbolStyle symbolStyle;

	public static int finalSize = 0;
	public static float finalSpacingX = 0f;
	public static float finalLineHeight = 0f;
	public static float baseline = 0f;
	public static bool useSymbols = false;

	/// <summary>Works out the final sizes from the settings.</summary>
	public static void Update()
	{
		Update(true);
	}

	public static void Update(bool request)
	{
		finalSize = Mathf.RoundToInt(fontSize / pixelDensity);
		finalSpacingX = spacingX * fontScale;
		finalLineHeight = (fontSize + spacingY) * fontScale;
		useSymbols = encoding && symbolStyle != SymbolStyle.None;
		baseline = 0f;
	}

	/// <summary>Makes ready to measure or print the text (no glyphs need loading here).</summary>
	public static void Prepare(string text)
	{
		Update(false);
	}

	// ---- colours ----

	public static bool IsHex(char ch)
	{
		return (ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f') || (ch >= 'A' && ch <= 'F');
	}

	static bool AllHex(string text, int offset, int count)
	{
		if (text == null || offset < 0 || offset + count > text.Length)
		{
			return false;
		}
		for (int i = 0; i < count; ++i)
		{
			if (!IsHex(text[offset + i]))
			{
				return false;
			}
		}
		return true;
	}

	static int HexByte(string text, int offset)
	{
		return (NGUIMath.HexToDecimal(text[offset]) << 4) | NGUIMath.HexToDecimal(text[offset + 1]);
	}

	/// <summary>Reads RRGGBB or RRGGBBAA at offset, by which of the two fits.</summary>
	public static Color ParseColor(string text, int offset)
	{
		if (AllHex(text, offset, 8))
		{
			return ParseColor32(text, offset);
		}
		return ParseColor24(text, offset);
	}

	/// <summary>Reads six hex digits RRGGBB at offset; alpha is 1.</summary>
	public static Color ParseColor24(string text, int offset)
	{
		float inv = 1f / 255f;
		int r = HexByte(text, offset);
		int g = HexByte(text, offset + 2);
		int b = HexByte(text, offset + 4);
		return new Color(inv * r, inv * g, inv * b);
	}

	/// <summary>Reads eight hex digits RRGGBBAA at offset.</summary>
	public static Color ParseColor32(string text, int offset)
	{
		float inv = 1f / 255f;
		int r = HexByte(text, offset);
		int g = HexByte(text, offset + 2);
		int b = HexByte(text, offset + 4);
		int a = HexByte(text, offset + 6);
		return new Color(inv * r, inv * g, inv * b, inv * a);
	}

	/// <summary>The colour tag for c: "[RRGGBB]" when opaque, "[RRGGBBAA]" otherwise.</summary>
	public static string EncodeColor(Color c)
	{
		return "[" + (c.a < 1f ? EncodeColor32(c) : EncodeColor24(c)) + "]";
	}

	public static string EncodeColor(string text, Color c)
	{
		return EncodeColor(c) + text + "[-]";
	}

	/// <summary>"RRGGBB" in upper case.</summary>
	public static string EncodeColor24(Color c)
	{
		int i = 0xFFFFFF & (NGUIMath.ColorToInt(c) >> 8);
		return NGUIMath.DecimalToHex24(i);
	}

	/// <summary>"RRGGBBAA" in upper case.</summary>
	public static string EncodeColor32(Color c)
	{
		int i = NGUIMath.ColorToInt(c);
		return NGUIMath.DecimalToHex32(i);
	}

	public static string EncodeAlpha(float a)
	{
		int i = Mathf.Clamp(Mathf.RoundToInt(a * 255f), 0, 255);
		return NGUIMath.DecimalToHex8(i);
	}

	// ---- tags ----

	public static bool ParseSymbol(string text, ref int index)
	{
		int sub = 0;
		bool bold = false;
		bool italic = false;
		bool underline = false;
		bool strike = false;
		bool ignoreColor = false;
		return ParseSymbol(text, ref index, null, false, ref sub, ref bold, ref italic, ref underline, ref strike, ref ignoreColor);
	}

	/// <summary>
	/// Reads the tag that starts at index, applies it and moves index past it. Returns false, index
	/// unchanged, when no tag starts there. sub is 0 (normal), 1 (subscript) or 2 (superscript).
	/// Colours are pushed on and popped off the colours list; the first colour is never popped.
	/// </summary>
	public static bool ParseSymbol(string text, ref int index, BetterList<Color> colors, bool premultiply,
		ref int sub, ref bool bold, ref bool italic, ref bool underline, ref bool strike, ref bool ignoreColor)
	{
		int length = text.Length;
		if (index + 3 > length || text[index] != '[')
		{
			return false;
		}

		if (text[index + 2] == ']')
		{
			switch (text[index + 1])
			{
			case '-':
				if (colors != null && colors.size > 1)
				{
					colors.RemoveAt(colors.size - 1);
				}
				index += 3;
				return true;
			case 'b':
				bold = true;
				index += 3;
				return true;
			case 'i':
				italic = true;
				index += 3;
				return true;
			case 'u':
				underline = true;
				index += 3;
				return true;
			case 's':
				strike = true;
				index += 3;
				return true;
			case 'c':
				ignoreColor = true;
				index += 3;
				return true;
			}
		}

		if (index + 4 <= length && text[index + 3] == ']')
		{
			if (text[index + 1] == '/')
			{
				switch (text[index + 2])
				{
				case 'b':
					bold = false;
					index += 4;
					return true;
				case 'i':
					italic = false;
					index += 4;
					return true;
				case 'u':
					underline = false;
					index += 4;
					return true;
				case 's':
					strike = false;
					index += 4;
					return true;
				case 'c':
					ignoreColor = false;
					index += 4;
					return true;
				}
			}
			else if (IsHex(text[index + 1]) && IsHex(text[index + 2]))
			{
				// [AA]: the alpha of the current colour.
				if (colors != null && colors.size > 0)
				{
					Color c = colors[colors.size - 1];
					c.a = HexByte(text, index + 1) / 255f;
					colors.Add(c);
				}
				index += 4;
				return true;
			}
		}

		if (index + 5 <= length && text[index + 4] == ']')
		{
			string tag = text.Substring(index, 5);
			if (tag == "[sub]")
			{
				sub = 1;
				index += 5;
				return true;
			}
			if (tag == "[sup]")
			{
				sub = 2;
				index += 5;
				return true;
			}
		}

		if (index + 6 <= length && text[index + 5] == ']')
		{
			string tag = text.Substring(index, 6);
			if (tag == "[/sub]" || tag == "[/sup]")
			{
				sub = 0;
				index += 6;
				return true;
			}
			if (tag == "[/url]")
			{
				index += 6;
				return true;
			}
		}

		if (index + 5 <= length && text[index + 1] == 'u' && text[index + 2] == 'r' && text[index + 3] == 'l' && text[index + 4] == '=')
		{
			int closing = text.IndexOf(']', index + 4);
			if (closing != -1)
			{
				index = closing + 1;
				return true;
			}
			index = length;
			return true;
		}

		if (index + 8 <= length && text[index + 7] == ']' && AllHex(text, index + 1, 6))
		{
			if (colors != null)
			{
				Color c = ParseColor24(text, index + 1);
				if (colors.size > 0)
				{
					c.a = colors[colors.size - 1].a;
				}
				if (premultiply && c.a != 1f)
				{
					c = Color.Lerp(new Color(0f, 0f, 0f, 0f), c, c.a);
				}
				colors.Add(c);
			}
			index += 8;
			return true;
		}

		if (index + 10 <= length && text[index + 9] == ']' && AllHex(text, index + 1, 8))
		{
			if (colors != null)
			{
				Color c = ParseColor32(text, index + 1);
				if (premultiply && c.a != 1f)
				{
					c = Color.Lerp(new Color(0f, 0f, 0f, 0f), c, c.a);
				}
				colors.Add(c);
			}
			index += 10;
			return true;
		}

		return false;
	}

	/// <summary>The text with every tag taken out.</summary>
	public static string StripSymbols(string text)
	{
		if (text == null)
		{
			return null;
		}
		StringBuilder sb = null;
		for (int i = 0; i < text.Length; )
		{
			char c = text[i];
			if (c == '[')
			{
				int start = i;
				if (ParseSymbol(text, ref i))
				{
					if (sb == null)
					{
						sb = new StringBuilder(text.Length);
						sb.Append(text, 0, start);
					}
					continue;
				}
			}
			if (sb != null)
			{
				sb.Append(c);
			}
			++i;
		}
		return sb != null ? sb.ToString() : text;
	}

	// ---- measuring and printing ----

	/// <summary>Wide characters (kana, kanji, full-width forms) take a full em.</summary>
	static bool IsWide(int ch)
	{
		return (ch >= 0x1100 && ch <= 0x115F) || (ch >= 0x2E80 && ch <= 0xA4CF) || (ch >= 0xAC00 && ch <= 0xD7A3)
			|| (ch >= 0xF900 && ch <= 0xFAFF) || (ch >= 0xFE30 && ch <= 0xFE4F) || (ch >= 0xFF00 && ch <= 0xFF60)
			|| (ch >= 0xFFE0 && ch <= 0xFFE6);
	}

	/// <summary>The advance of one character, without spacing.</summary>
	public static float GetGlyphWidth(int ch, int prev)
	{
		float size = fontSize * fontScale;
		if (ch == ' ')
		{
			return size * 0.25f;
		}
		if (ch == '\t')
		{
			return size;
		}
		return IsWide(ch) ? size : size * 0.5f;
	}

	static bool IsSpace(char ch)
	{
		return ch == ' ' || ch == '\u3000';
	}

	/// <summary>
	/// Breaks the text into lines no wider than regionWidth and keeps at most maxLines lines (and
	/// as many as fit regionHeight). Returns false when some of the text did not fit; finalText is
	/// what fits.
	/// </summary>
	public static bool WrapText(string text, out string finalText)
	{
		return WrapText(text, out finalText, false);
	}

	public static bool WrapText(string text, out string finalText, bool keepCharCount)
	{
		if (regionWidth < 1 || regionHeight < 1 || finalLineHeight < 1f)
		{
			finalText = "";
			return false;
		}
		if (string.IsNullOrEmpty(text))
		{
			finalText = text ?? "";
			return true;
		}

		float height = (maxLines > 0) ? Mathf.Min(regionHeight, finalLineHeight * maxLines) : regionHeight;
		int lineLimit = (maxLines > 0) ? maxLines : 1000000;
		lineLimit = Mathf.Min(lineLimit, Mathf.Max(1, Mathf.FloorToInt((height + spacingY * fontScale) / finalLineHeight)));

		StringBuilder sb = new StringBuilder(text.Length + 8);
		int lines = 1;
		float x = 0f;
		int lastSpaceOut = -1;
		float widthAtSpace = 0f;
		bool fits = true;

		for (int i = 0; i < text.Length; )
		{
			char ch = text[i];
			if (ch == '\n')
			{
				if (lines >= lineLimit)
				{
					fits = false;
					break;
				}
				sb.Append('\n');
				++lines;
				x = 0f;
				lastSpaceOut = -1;
				++i;
				continue;
			}
			if (encoding && ch == '[')
			{
				int start = i;
				if (ParseSymbol(text, ref i))
				{
					sb.Append(text, start, i - start);
					continue;
				}
			}

			float w = GetGlyphWidth(ch, 0) + finalSpacingX;
			if (x > 0f && x + w - finalSpacingX > regionWidth)
			{
				if (lines >= lineLimit)
				{
					fits = false;
					break;
				}
				if (lastSpaceOut >= 0)
				{
					// Break at the last space of the line: the space becomes the line break.
					sb[lastSpaceOut] = '\n';
					x -= widthAtSpace;
				}
				else
				{
					sb.Append('\n');
					x = 0f;
				}
				++lines;
				lastSpaceOut = -1;
				if (IsSpace(ch) && x == 0f)
				{
					++i;
					continue;
				}
			}
			if (IsSpace(ch))
			{
				lastSpaceOut = sb.Length;
				widthAtSpace = x + w;
			}
			sb.Append(ch);
			x += w;
			++i;
		}
		finalText = sb.ToString();
		return fits;
	}

	/// <summary>The width and height the text takes when printed, in unscaled pixels.</summary>
	public static Vector2 CalculatePrintedSize(string text)
	{
		Vector2 v = Vector2.zero;
		if (string.IsNullOrEmpty(text))
		{
			return v;
		}
		if (encoding)
		{
			text = StripSymbols(text);
		}
		float x = 0f;
		float maxX = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; ++i)
		{
			char ch = text[i];
			if (ch == '\n')
			{
				maxX = Mathf.Max(maxX, x - finalSpacingX);
				x = 0f;
				++lines;
				continue;
			}
			if (ch < ' ')
			{
				continue;
			}
			x += GetGlyphWidth(ch, 0) + finalSpacingX;
		}
		maxX = Mathf.Max(maxX, x - finalSpacingX);
		v.x = Mathf.Max(0f, maxX);
		v.y = lines * finalLineHeight - spacingY * fontScale;
		return v;
	}

	/// <summary>
	/// Lays the text out, four vertices per visible glyph: bottom-left, top-left, top-right,
	/// bottom-right. Lines start at y 0 and go down. uvs and cols may be null; cols gets the colour
	/// of the tags in force.
	/// </summary>
	public static void Print(string text, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (string.IsNullOrEmpty(text) || verts == null)
		{
			return;
		}
		Prepare(text);

		BetterList<Color> colors = new BetterList<Color>();
		colors.Add(Color.white);
		int sub = 0;
		bool bold = false;
		bool italic = false;
		bool underline = false;
		bool strike = false;
		bool ignoreColor = false;

		float size = fontSize * fontScale;
		float x = 0f;
		float y = 0f;
		int lineStart = verts.size;
		float printedWidth = 0f;

		for (int i = 0; i < text.Length; )
		{
			char ch = text[i];
			if (ch == '\n')
			{
				printedWidth = Mathf.Max(printedWidth, x - finalSpacingX);
				if (alignment != Alignment.Left)
				{
					Align(verts, lineStart, x - finalSpacingX);
				}
				lineStart = verts.size;
				x = 0f;
				y -= finalLineHeight;
				++i;
				continue;
			}
			if (ch < ' ')
			{
				++i;
				continue;
			}
			if (encoding && ch == '[')
			{
				if (ParseSymbol(text, ref i, colors, premultiply, ref sub, ref bold, ref italic, ref underline, ref strike, ref ignoreColor))
				{
					continue;
				}
			}

			float w = GetGlyphWidth(ch, 0);
			if (!IsSpace(ch))
			{
				float top = y;
				float bottom = y - size;
				if (sub != 0)
				{
					// Sub- and superscript glyphs are three quarters high, moved down or up.
					float h = size * 0.75f;
					top = (sub == 1) ? y - size * 0.5f : y;
					bottom = top - h;
				}
				verts.Add(new Vector3(x, bottom));
				verts.Add(new Vector3(x, top));
				verts.Add(new Vector3(x + w, top));
				verts.Add(new Vector3(x + w, bottom));
				if (uvs != null)
				{
					uvs.Add(new Vector2(0f, 0f));
					uvs.Add(new Vector2(0f, 1f));
					uvs.Add(new Vector2(1f, 1f));
					uvs.Add(new Vector2(1f, 0f));
				}
				if (cols != null)
				{
					Color c = ignoreColor ? tint : colors[colors.size - 1] * tint;
					Color32 c32 = c;
					if (gradient)
					{
						Color32 cTop = c * gradientTop;
						Color32 cBottom = c * gradientBottom;
						cols.Add(cBottom);
						cols.Add(cTop);
						cols.Add(cTop);
						cols.Add(cBottom);
					}
					else
					{
						cols.Add(c32);
						cols.Add(c32);
						cols.Add(c32);
						cols.Add(c32);
					}
				}
			}
			x += w + finalSpacingX;
			++i;
		}
		if (alignment != Alignment.Left && lineStart < verts.size)
		{
			Align(verts, lineStart, x - finalSpacingX);
		}
	}

	/// <summary>
	/// Moves the vertices from indexOffset on (one line of printedWidth) to the alignment within
	/// rectWidth. Justified spreads the glyphs over the whole width.
	/// </summary>
	public static void Align(BetterList<Vector3> verts, int indexOffset, float printedWidth)
	{
		if (verts == null || indexOffset >= verts.size)
		{
			return;
		}
		float padding = 0f;
		switch (alignment)
		{
		case Alignment.Right:
			padding = rectWidth - printedWidth;
			break;
		case Alignment.Center:
			padding = (rectWidth - printedWidth) * 0.5f;
			break;
		case Alignment.Justified:
			{
				int glyphs = (verts.size - indexOffset) / 4;
				if (glyphs > 1 && printedWidth < rectWidth)
				{
					float extra = (rectWidth - printedWidth) / (glyphs - 1);
					for (int i = indexOffset; i < verts.size; ++i)
					{
						int glyph = (i - indexOffset) / 4;
						verts.buffer[i].x += extra * glyph;
					}
				}
				return;
			}
		default:
			return;
		}
		if (padding == 0f)
		{
			return;
		}
		for (int i = indexOffset; i < verts.size; ++i)
		{
			verts.buffer[i].x += padding;
		}
	}
}
