/*
 * Static helpers for the NGUI text printer. ParseSymbol consumes inline tags for colour, alpha,
 * typing speed, waits and ruby annotations. Fit squeezes or aligns a printed line, and Ruby scales
 * and lifts annotation glyph quads above their base text. Typing and TypingRuby make a typewriter
 * reveal by zeroing or fading vertex alpha. They share the static counters below, which
 * ParseSymbol also advances for wait tags, so these methods must run in text order during one
 * print.
 */
using System;
using UnityEngine;

public static class EarthUIText
{
	public delegate void OnTyping(char c);

	const float RubyScale = 0.5f;

	const float RubyScaleMin = 0.375f;

	const float RubySpacingY = 0f;

	public static bool useRuby = false;

	public static EarthUILabel typingLabel = null;

	/// <summary>
	/// Running position of the printed characters, advanced by Typing and pushed forward by wait
	/// tags.
	/// </summary>
	public static float typingCount = 0f;

	/// <summary>
	/// Reveal position. Characters whose count is at most this stay fully visible, and a negative
	/// value turns the effect off.
	/// </summary>
	public static float typingView = -1f;

	/// <summary>
	/// Highest character index already passed to onTyping, so each character is announced once.
	/// </summary>
	public static int typingIndex = -1;

	public static EarthUIText.OnTyping onTyping = null;

	/// <summary>
	/// Converts seconds in a [w=] tag into typing steps.
	/// </summary>
	public static float typingPerSec = 1f;

	public static readonly float TypingAlphaMin = 0.5f;

	/// <summary>
	/// Only the callback and the label are reset. The counters and typingView keep their values.
	/// </summary>
	public static void Clear()
	{
		EarthUIText.onTyping = null;
		EarthUIText.typingLabel = null;
	}

	public static void CallOnTyping(char c)
	{
		if (EarthUIText.onTyping != null)
		{
			EarthUIText.onTyping(c);
		}
	}

	public static bool ParseSymbol(string text, ref int index, ref float alpha, ref Color invisible)
	{
		int rubyMode = -1;
		float speed = 0f;
		// A ruby mode of -1 matches no ruby state, so ruby tags are consumed without effect.
		return EarthUIText.ParseSymbol(text, ref index, ref alpha, ref invisible, null, false, ref rubyMode, ref speed);
	}

	public static bool ParseSymbol(string text, ref int index, ref float alpha, ref Color invisible, BetterList<Color> colors, bool premultiply, ref int rubyMode, ref float speed)
	{
		int length = text.Length;
		// A true result means index moved past one recognised tag. Every false result leaves index
		// unchanged.
		if (length <= index)
		{
			return false;
		}
		// Ruby state goes from 0 to 1 on [r], from 1 to 2 on [/r=, and from 2 to 3 on the next
		// ']', which ends the annotation text.
		if (rubyMode == 2 && text[index] == ']')
		{
			rubyMode = 3;
			index++;
			return true;
		}
		if (length >= index + 3 && text[index] == '[')
		{
			if (text[index + 2] == ']')
			{
				if (text[index + 1] == '-')
				{
					// The first colour is never popped, so a stray [-] keeps the base colour.
					if (colors != null && 1 < colors.size)
					{
						colors.RemoveAt(colors.size - 1);
					}
					index += 3;
					return true;
				}
				if (text[index + 1] == 'r')
				{
					if (rubyMode == 0)
					{
						rubyMode = 1;
					}
					index += 3;
					return true;
				}
				if (text[index + 1] == 's')
				{
					// [s] resets the per-character speed to 1.
					speed = 1f;
					index += 3;
					return true;
				}
			}
			if (length < index + 4)
			{
				return false;
			}
			if (text[index + 1] == 'w' && text[index + 2] == '=')
			{
				// A [w=seconds] tag delays later characters. With typingPerSec 30, [w=0.5] adds
				// Ceil(15) = 15 to typingCount. An unterminated tag swallows the rest of the text.
				int closeIndex = text.IndexOf(']', index + 2);
				if (closeIndex != -1)
				{
					float seconds = 0f;
					index += 3;
					if (float.TryParse(text.Substring(index, closeIndex - index), out seconds))
					{
						EarthUIText.typingCount += Mathf.Ceil(EarthUIText.typingPerSec * seconds);
					}
					index = closeIndex + 1;
				}
				else
				{
					index = length;
				}
				return true;
			}
			if (text[index + 1] == 's' && text[index + 2] == '=')
			{
				int closeIndex = text.IndexOf(']', index + 2);
				if (closeIndex != -1)
				{
					index += 3;
					// A [s=value] tag sets the speed used by Typing, and an unparseable value
					// falls back to 1.
					if (!float.TryParse(text.Substring(index, closeIndex - index), out speed))
					{
						speed = 1f;
					}
					index = closeIndex + 1;
				}
				else
				{
					index = length;
				}
				return true;
			}
			// Four-character tags not starting with '/' hold alpha in hex. For example, [80] gives
			// 0x80 = 128, so alpha is 128/255 ≈ 0.502.
			if (text[index + 3] == ']' && !((text[index + 1] != '/') ? false : true))
			{
				int alphaValue = NGUIMath.HexToDecimal(text[index + 1]) << 4 | NGUIMath.HexToDecimal(text[index + 2]);
				alpha = (float)alphaValue / 255f;
				index += 4;
				return true;
			}
			if (length >= index + 5 && text[index + 1] == '/' && text[index + 2] == 'r' && text[index + 3] == '=')
			{
				// In state 1 only the four tag characters are consumed, so the annotation text
				// that follows is printed until ']'. In any other state the whole tag is skipped.
				if (rubyMode == 1)
				{
					rubyMode = 2;
					index += 4;
				}
				else
				{
					int closeIndex = text.IndexOf(']', index + 3);
					index = ((closeIndex == -1) ? length : (closeIndex + 1));
				}
				return true;
			}
			if (length < index + 6)
			{
				return false;
			}
			if (length < index + 8)
			{
				return false;
			}
			if (text[index + 7] == ']')
			{
				Color color = NGUIText.ParseColor24(text, index + 1);
				// The six digits must match NGUI's re-encoding, ignoring case, or the bracket is
				// not a colour tag.
				if (NGUIText.EncodeColor24(color) != text.Substring(index + 1, 6).ToUpper())
				{
					return false;
				}
				if (colors != null)
				{
					// A 24-bit colour takes the alpha of the colour currently on top of the stack.
					color.a = colors[colors.size - 1].a;
					if (premultiply && (double)color.a != 1.0)
					{
						// With premultiply, the colour is blended toward invisible by its own
						// alpha, so alpha 0.5 lands halfway.
						color = Color.Lerp(invisible, color, color.a);
					}
					colors.Add(color);
				}
				index += 8;
				return true;
			}
			if (length < index + 10)
			{
				return false;
			}
			if (text[index + 9] == ']')
			{
				Color color = NGUIText.ParseColor32(text, index + 1);
				if (NGUIText.EncodeColor32(color) != text.Substring(index + 1, 8).ToUpper())
				{
					return false;
				}
				if (colors != null)
				{
					if (premultiply && (double)color.a != 1.0)
					{
						color = Color.Lerp(invisible, color, color.a);
					}
					colors.Add(color);
				}
				index += 10;
				return true;
			}
		}
		return false;
	}

	public static void Fit(BetterList<Vector3> verts, int indexOffset, float printedWidth)
	{
		// Vertices from indexOffset to the end form one line, and the last vertex's x is taken as
		// its right edge.
		int lastIndex = verts.size - 1;
		if (indexOffset >= lastIndex)
		{
			return;
		}
		float lastX = verts.buffer[lastIndex].x;
		// A line wider than the rect is squeezed horizontally. For example, rectWidth 200 and a
		// right edge of 250 give a scale of 0.8.
		if (NGUIText.rectWidth < lastX && 0f < lastX)
		{
			float scale = NGUIText.rectWidth / lastX;
			for (int i = indexOffset; i <= lastIndex; i++)
			{
				verts.buffer[i].x *= scale;
			}
		}
		else if (NGUIText.alignment != NGUIText.Alignment.Left)
		{
			NGUIText.Align(verts, indexOffset, printedWidth);
		}
	}

	public static void Ruby(BetterList<Vector3> verts, int indexOffset1, int indexOffset2)
	{
		int lastIndex = verts.size - 1;
		// Vertices from indexOffset1 up to indexOffset2 are base text and the rest are the
		// annotation, four per glyph quad. The annotation must follow its base in the buffer.
		if (0 <= indexOffset1 && indexOffset1 < indexOffset2 && indexOffset2 < lastIndex)
		{
			int rubyCount = (lastIndex - indexOffset2 + 1) / 4;
			int baseCount = (indexOffset2 - indexOffset1) / 4;
			if (0 >= rubyCount || 0 >= baseCount)
			{
				return;
			}
			float baseMinX = verts.buffer[indexOffset1].x;
			float baseMaxX = baseMinX;
			float baseMinY = verts.buffer[indexOffset1].y;
			float baseMaxY = baseMinY;
			for (int i = indexOffset1 + 1; i < indexOffset2; i++)
			{
				float x = verts.buffer[i].x;
				if (x < baseMinX)
				{
					baseMinX = x;
				}
				if (baseMaxX < x)
				{
					baseMaxX = x;
				}
				float y = verts.buffer[i].y;
				if (y < baseMinY)
				{
					baseMinY = y;
				}
				if (baseMaxY < y)
				{
					baseMaxY = y;
				}
			}
			float rubyMinX = verts.buffer[indexOffset2].x;
			float rubyMaxX = rubyMinX;
			for (int j = indexOffset2 + 1; j <= lastIndex; j++)
			{
				float x = verts.buffer[j].x;
				if (x < rubyMinX)
				{
					rubyMinX = x;
				}
				if (rubyMaxX < x)
				{
					rubyMaxX = x;
				}
			}
			// The annotation is drawn at half size and shrunk further to fit the base, but not
			// below 0.375. A base 40 wide and an annotation 100 wide give 50 > 40, so the scale
			// becomes 0.5 × 40/50 = 0.4 and the width 40.
			float scale = EarthUIText.RubyScale;
			float baseWidth = baseMaxX - baseMinX;
			float rubyWidth = (rubyMaxX - rubyMinX) * scale;
			if (baseWidth < rubyWidth)
			{
				scale *= baseWidth / rubyWidth;
				if (scale < EarthUIText.RubyScaleMin)
				{
					scale = EarthUIText.RubyScaleMin;
				}
				rubyWidth = (rubyMaxX - rubyMinX) * scale;
			}
			// Centres the annotation over the base span.
			float rubyLeft = baseMinX + (baseWidth - rubyWidth) / 2f;
			for (int k = indexOffset2; k <= lastIndex; k++)
			{
				verts.buffer[k].x = (verts.buffer[k].x - rubyMinX) * scale + rubyLeft;
			}
			float baseHeight = baseMaxY - baseMinY;
			// Each annotation quad is lifted by the base text's height. Vertices 0 and 3 get the
			// new y, and vertices 1 and 2 get that y plus the quad's height scaled by RubyScale.
			for (int l = indexOffset2; l <= lastIndex - 3; l += 4)
			{
				float quadY = verts.buffer[l].y;
				float rubyHeight = (verts.buffer[l + 1].y - quadY) * EarthUIText.RubyScale - EarthUIText.RubySpacingY;
				quadY += baseHeight;
				verts.buffer[l].y = quadY;
				verts.buffer[l + 3].y = quadY;
				quadY += rubyHeight;
				verts.buffer[l + 1].y = quadY;
				verts.buffer[l + 2].y = quadY;
			}
		}
	}

	private static float GetTypingAlpha(float alpha)
	{
		alpha = Mathf.Clamp01(alpha);
		// Fade levels below TypingAlphaMin are hidden outright, so a character appears at half
		// opacity instead of fading in from zero.
		if (EarthUIText.TypingAlphaMin > alpha)
		{
			return 0f;
		}
		return alpha;
	}

	public static void Typing(ref Color32 uc, ref Color gb, ref Color gt, string text, int indexOffset, float speed)
	{
		// Each character advances the count by 1/speed. Speed 2 adds 0.5, showing two characters
		// per unit of typingView, and speed 0 adds nothing.
		EarthUIText.typingCount += ((0f < speed) ? (1f / speed) : 0f);
		if (0f <= EarthUIText.typingView && EarthUIText.typingView < EarthUIText.typingCount)
		{
			// Only a character counted between typingView and typingView+1 fades. With typingView
			// 10, a count of 10.3 gives alpha 0.7, while 10.6 gives 0.4, which is below the
			// minimum and hidden. Earlier characters are untouched and later ones are hidden.
			if (EarthUIText.typingCount < EarthUIText.typingView + 1f)
			{
				float typingAlpha = EarthUIText.GetTypingAlpha(EarthUIText.typingView + 1f - EarthUIText.typingCount);
				if (0f < typingAlpha)
				{
					uc.a = (byte)Mathf.FloorToInt((float)uc.a * typingAlpha);
					gb.a *= typingAlpha;
					gt.a *= typingAlpha;
					// onTyping fires the first time a character becomes partly visible, keyed by
					// its position in text.
					if (EarthUIText.typingIndex < indexOffset)
					{
						EarthUIText.typingIndex = indexOffset;
						EarthUIText.CallOnTyping(text[indexOffset]);
					}
				}
				else
				{
					uc.a = 0;
					gb.a = 0f;
					gt.a = 0f;
				}
			}
			else
			{
				uc.a = 0;
				gb.a = 0f;
				gt.a = 0f;
			}
		}
	}

	public static void TypingRuby(BetterList<Color32> cols, int typingRuby, float alpha, int indexOffset)
	{
		if (0f <= EarthUIText.typingView && EarthUIText.typingView < EarthUIText.typingCount && 0 < typingRuby)
		{
			// The annotation is revealed over typingRuby steps by showing leading quads. Example:
			// 8 quads at revealed 0.5 show the first 4.
			float revealed = Mathf.Clamp01((EarthUIText.typingView - EarthUIText.typingCount + (float)typingRuby) / (float)typingRuby);
			// Visible quads share one alpha, the given alpha times the reveal fraction. For
			// example, typingRuby 4, typingView 10 and typingCount 12 give (10 - 12 + 4)/4 = 0.5.
			byte alphaByte = (byte)Mathf.FloorToInt(255f * alpha * revealed);
			int visibleEnd = Mathf.CeilToInt((float)(cols.size - indexOffset) / 4f * revealed) * 4 + indexOffset;
			for (int i = cols.size - 1; indexOffset <= i; i--)
			{
				cols.buffer[i].a = ((i < visibleEnd) ? alphaByte : ((byte)0));
			}
		}
	}
}
