// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent) and Gizmos.
// Nothing is drawn and no input reaches them: buttons answer not pressed, selections stay as given.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }
		public string tooltip { get; set; } = "";

		public static GUIContent none { get { return new GUIContent( "" ); } }

		public GUIContent()
		{
		}

		public GUIContent( string text )
		{
			this.text = text;
		}

		public GUIContent( Texture image )
		{
			this.image = image;
		}

		public GUIContent( string text, Texture image )
		{
			this.text = text;
			this.image = image;
		}

		public GUIContent( GUIContent src )
		{
			text = src.text;
			image = src.image;
			tooltip = src.tooltip;
		}
	}

	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public sealed class GUIStyle
	{
		public GUIStyle()
		{
			name = "";
		}

		/// <summary>
		/// Copies only these settings and the normal state; Unity's copy constructor copies every
		/// setting, the hover and active states included.
		/// </summary>
		public GUIStyle( GUIStyle other )
		{
			if( other == null ) {
				name = "";
				return;
			}
			name = other.name;
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			normal.textColor = other.normal.textColor;
			normal.background = other.normal.background;
		}

		public static GUIStyle none { get { return new GUIStyle(); } }

		public string name { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public GUIStyleState normal { get; } = new GUIStyleState();
		public GUIStyleState hover { get; } = new GUIStyleState();
		public GUIStyleState active { get; } = new GUIStyleState();

		/// <summary>
		/// Makes a blank style that carries only the name; Unity looks the name up in the current
		/// skin and returns that style.
		/// </summary>
		public static implicit operator GUIStyle( string str ) { GUIStyle s = new GUIStyle(); s.name = str; return s; }
	}

	public sealed class GUISkin : Object
	{
		public Font font { get; set; }
		public GUIStyle box { get; set; } = Named( "box" );
		public GUIStyle label { get; set; } = Named( "label" );
		public GUIStyle textField { get; set; } = Named( "textfield" );
		public GUIStyle textArea { get; set; } = Named( "textarea" );
		public GUIStyle button { get; set; } = Named( "button" );
		public GUIStyle toggle { get; set; } = Named( "toggle" );
		public GUIStyle window { get; set; } = Named( "window" );

		private static GUIStyle Named( string name )
		{
			GUIStyle s = new GUIStyle();
			s.name = name;
			return s;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string m_kind;
		internal readonly float m_value;

		internal GUILayoutOption( string kind, float value )
		{
			m_kind = kind;
			m_value = value;
		}
	}

	public class GUI
	{
		private static GUISkin s_skin;

		public static GUISkin skin
		{
			get
			{
				if( s_skin == null ) {
					s_skin = new GUISkin();
				}
				return s_skin;
			}
			set { s_skin = value; }
		}

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label( Rect position, string text ) { }
		public static void Label( Rect position, string text, GUIStyle style ) { }
		public static void Label( Rect position, GUIContent content ) { }
		public static void Box( Rect position, string text ) { }
		public static void DrawTexture( Rect position, Texture image ) { }
		/// <summary>
		/// Always false in this stub; Unity returns true when the user clicks the button.
		/// </summary>
		public static bool Button( Rect position, string text ) { return false; }
		public static bool Button( Rect position, string text, GUIStyle style ) { return false; }
		public static bool Button( Rect position, Texture image ) { return false; }
		/// <summary>
		/// Returns the value as given; Unity flips it when the toggle is clicked.
		/// </summary>
		public static bool Toggle( Rect position, bool value, string text ) { return value; }
		public static int Toolbar( Rect position, int selected, string[] texts ) { return selected; }
		public static int Toolbar( Rect position, int selected, string[] texts, GUIStyle style ) { return selected; }
		public static string TextField( Rect position, string text ) { return text; }
		public static float HorizontalSlider( Rect position, float value, float leftValue, float rightValue ) { return value; }
		public static void DragWindow( Rect position ) { }
		public static void DragWindow() { }
		/// <summary>
		/// The window function is never called here, so no code inside the window runs, and the
		/// rectangle comes back unchanged; Unity calls the function to draw the contents and
		/// returns the rectangle as moved by dragging.
		/// </summary>
		public static Rect Window( int id, Rect clientRect, WindowFunction func, string text ) { return clientRect; }
		public static void FocusControl( string name ) { }

		public delegate void WindowFunction( int id );
	}

	public class GUILayout
	{
		public static GUILayoutOption Width( float width ) { return new GUILayoutOption( "Width", width ); }
		public static GUILayoutOption Height( float height ) { return new GUILayoutOption( "Height", height ); }
		public static GUILayoutOption MinWidth( float minWidth ) { return new GUILayoutOption( "MinWidth", minWidth ); }
		public static GUILayoutOption MinHeight( float minHeight ) { return new GUILayoutOption( "MinHeight", minHeight ); }
		public static GUILayoutOption ExpandWidth( bool expand ) { return new GUILayoutOption( "ExpandWidth", expand ? 1f : 0f ); }
		public static GUILayoutOption ExpandHeight( bool expand ) { return new GUILayoutOption( "ExpandHeight", expand ? 1f : 0f ); }

		public static void Label( string text, params GUILayoutOption[] options ) { }
		/// <summary>
		/// Always false, as with GUI.Button; Unity returns true on a click.
		/// </summary>
		public static bool Button( string text, params GUILayoutOption[] options ) { return false; }
		public static bool Toggle( bool value, string text, params GUILayoutOption[] options ) { return value; }
		public static string TextField( string text, params GUILayoutOption[] options ) { return text; }
		public static float HorizontalSlider( float value, float leftValue, float rightValue, params GUILayoutOption[] options ) { return value; }
		public static void BeginHorizontal( params GUILayoutOption[] options ) { }
		public static void EndHorizontal() { }
		public static void BeginVertical( params GUILayoutOption[] options ) { }
		public static void EndVertical() { }
		public static void BeginArea( Rect screenRect ) { }
		public static void EndArea() { }
		public static void Space( float pixels ) { }
		public static void FlexibleSpace() { }
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawWireSphere( Vector3 center, float radius ) { }
		public static void DrawSphere( Vector3 center, float radius ) { }
		public static void DrawWireCube( Vector3 center, Vector3 size ) { }
		public static void DrawCube( Vector3 center, Vector3 size ) { }
		public static void DrawLine( Vector3 from, Vector3 to ) { }
		public static void DrawRay( Vector3 from, Vector3 direction ) { }
	}
}
