// Stand-in for the Unity engine: Font and the engine's own text components (TextMesh, GUIText).
// They hold their text and settings; nothing is drawn.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public sealed class Font : Object
	{
		public Font()
		{
			name = "";
		}

		public Font( string name )
		{
			this.name = name;
		}

		public Material material { get; set; }
		public bool dynamic { get { return true; } }
		public int fontSize { get; set; } = 16;
		public int lineHeight { get; set; } = 16;

		/// <summary>
		/// Does nothing in this stub; Unity renders the requested glyphs into the font texture.
		/// </summary>
		public void RequestCharactersInTexture( string characters )
		{
		}

		public void RequestCharactersInTexture( string characters, int size )
		{
		}

		public void RequestCharactersInTexture( string characters, int size, FontStyle style )
		{
		}

		/// <summary>
		/// Every character answers true in this stub; Unity reports whether the font holds that
		/// glyph.
		/// </summary>
		public bool HasCharacter( char c ) { return true; }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float offsetZ { get; set; }
		public TextAlignment alignment { get; set; }
		public TextAnchor anchor { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public float tabSize { get; set; } = 4f;
		public bool richText { get; set; } = true;
		public Color color { get; set; } = Color.white;
	}

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; } = "";
		public Material material { get; set; }
		public Vector2 pixelOffset { get; set; }
		public Font font { get; set; }
		public TextAlignment alignment { get; set; }
		public TextAnchor anchor { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public float tabSize { get; set; } = 4f;
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public bool richText { get; set; } = true;
		public Color color { get; set; } = Color.white;
	}
}
