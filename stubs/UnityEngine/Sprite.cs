// Stand-in for the Unity engine: Sprite, a rectangle of a texture with a pivot.
namespace UnityEngine
{
	/// <summary>
	/// Every Create overload passes its defaults on to the seven-argument form. That form turns the
	/// fractional pivot into pixels and replaces a pixelsPerUnit of zero or less with 100. bounds
	/// is then derived from the stored values: a 200x100 rect with pivot (0.5, 0.5) at 100 pixels
	/// per unit gives size (2, 1) and center (0, 0).
	/// </summary>
	public enum SpritePackingMode
	{
		Tight = 0,
		Rectangle = 1,
	}

	public enum SpritePackingRotation
	{
		None = 0,
		Any = 15,
	}

	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1,
	}

	public sealed class Sprite : Object
	{
		private Texture2D m_texture;
		private Rect m_rect;
		private Vector2 m_pivot;
		private float m_pixelsPerUnit;
		private Vector4 m_border;

		internal Sprite()
		{
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot )
		{
			return Create( texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero );
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit )
		{
			return Create( texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero );
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude )
		{
			return Create( texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero );
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType )
		{
			return Create( texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero );
		}

		// pivot is given as a fraction of the rect, and answered in pixels.
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border )
		{
			if( texture == null ) {
				return null;
			}
			Sprite sprite = new Sprite();
			sprite.m_texture = texture;
			sprite.m_rect = rect;
			sprite.m_pivot = new Vector2( pivot.x * rect.width, pivot.y * rect.height );
			sprite.m_pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
			sprite.m_border = border;
			sprite.name = "";
			return sprite;
		}

		public Texture2D texture { get { return m_texture; } }
		public Rect rect { get { return m_rect; } }
		public Rect textureRect { get { return m_rect; } }
		public Vector2 textureRectOffset { get { return Vector2.zero; } }
		public Vector2 pivot { get { return m_pivot; } }
		public Vector4 border { get { return m_border; } }
		public float pixelsPerUnit { get { return m_pixelsPerUnit; } }
		public bool packed { get { return false; } }
		public SpritePackingMode packingMode { get { return SpritePackingMode.Rectangle; } }
		public SpritePackingRotation packingRotation { get { return SpritePackingRotation.None; } }

		public Bounds bounds
		{
			get
			{
				Vector2 size = new Vector2( m_rect.width, m_rect.height ) / m_pixelsPerUnit;
				Vector2 center = ( new Vector2( m_rect.width * 0.5f, m_rect.height * 0.5f ) - m_pivot ) / m_pixelsPerUnit;
				return new Bounds( new Vector3( center.x, center.y, 0f ), new Vector3( size.x, size.y, 0f ) );
			}
		}
	}
}
