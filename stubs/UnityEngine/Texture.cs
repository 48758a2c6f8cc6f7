// Stand-in for the Unity engine: textures (Texture, Texture2D, Cubemap, RenderTexture), render buffers and their enums.
// Textures hold their size, settings and pixels; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D keeps its pixels in a flat row-major Color array (index y*width+x), which the
	/// single-pixel, block and 32-bit accessors all read or write. LoadImage only records the
	/// encoded bytes and resizes from the header. GetTemporary and ReleaseTemporary share one
	/// static pool, so a released texture is handed back to the next request with the same size,
	/// depth, format and antiAliasing.
	/// </summary>
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34,
		ATC_RGB4 = 35,
		ATC_RGBA8 = 36,
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7,
		ARGB2101010 = 8,
		DefaultHDR = 9,
		ARGBFloat = 11,
		RGFloat = 12,
		RGHalf = 13,
		RFloat = 14,
		RHalf = 15,
		R8 = 16,
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2,
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public static int masterTextureLimit { get; set; }
		public static int anisotropicFiltering { get; set; }

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }

		public Vector2 texelSize
		{
			get { return new Vector2( m_width > 0 ? 1f / m_width : 0f, m_height > 0 ? 1f / m_height : 0f ); }
		}

		/// <summary>
		/// Always IntPtr.Zero in this stub, while Unity returns the graphics API's handle for the
		/// texture.
		/// </summary>
		public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
	}

	public sealed class Texture2D : Texture
	{
		private Color[] m_pixels;
		private byte[] m_imageBytes;
		private TextureFormat m_format;
		private bool m_mipmap;
		private bool m_readable = true;

		public Texture2D( int width, int height ) : this( width, height, TextureFormat.RGBA32, true )
		{
		}

		public Texture2D( int width, int height, TextureFormat format, bool mipmap ) : this( width, height, format, mipmap, false )
		{
		}

		public Texture2D( int width, int height, TextureFormat format, bool mipmap, bool linear )
		{
			m_width = width;
			m_height = height;
			m_format = format;
			m_mipmap = mipmap;
			m_pixels = NewPixels( width, height );
		}

		// A new texture is white-grey until set, as in Unity.
		private static Color[] NewPixels( int width, int height )
		{
			Color[] pixels = new Color[Math.Max( 0, width * height )];
			Color c = new Color( 0.804f, 0.804f, 0.804f, 0.804f );
			for( int i = 0; i < pixels.Length; i++ ) {
				pixels[i] = c;
			}
			return pixels;
		}

		private static Texture2D s_white;
		private static Texture2D s_black;

		public static Texture2D whiteTexture
		{
			get
			{
				if( s_white == null ) {
					s_white = Filled( "UnityWhite", Color.white );
				}
				return s_white;
			}
		}

		public static Texture2D blackTexture
		{
			get
			{
				if( s_black == null ) {
					s_black = Filled( "UnityBlack", new Color( 0f, 0f, 0f, 0f ) );
				}
				return s_black;
			}
		}

		private static Texture2D Filled( string name, Color c )
		{
			Texture2D tex = new Texture2D( 4, 4, TextureFormat.RGBA32, false );
			tex.name = name;
			for( int i = 0; i < tex.m_pixels.Length; i++ ) {
				tex.m_pixels[i] = c;
			}
			return tex;
		}

		public TextureFormat format { get { return m_format; } }
		public int mipmapCount { get { return m_mipmap ? 1 + (int)Math.Floor( Math.Log( Math.Max( 1, Math.Max( m_width, m_height ) ), 2 ) ) : 1; } }
		public bool isReadable { get { return m_readable; } }

		// The encoded image last given to LoadImage (not decoded).
		public byte[] imageBytes { get { return m_imageBytes; } }

		private int Index( int x, int y )
		{
			if( wrapMode == TextureWrapMode.Repeat ) {
				x = ( ( x % m_width ) + m_width ) % m_width;
				y = ( ( y % m_height ) + m_height ) % m_height;
			}
			else {
				x = Mathf.Clamp( x, 0, m_width - 1 );
				y = Mathf.Clamp( y, 0, m_height - 1 );
			}
			return y * m_width + x;
		}

		public Color GetPixel( int x, int y )
		{
			if( m_width <= 0 || m_height <= 0 ) {
				return Color.clear;
			}
			return m_pixels[Index( x, y )];
		}

		public Color GetPixelBilinear( float u, float v )
		{
			if( m_width <= 0 || m_height <= 0 ) {
				return Color.clear;
			}
			float fx = u * m_width - 0.5f;
			float fy = v * m_height - 0.5f;
			int x0 = Mathf.FloorToInt( fx );
			int y0 = Mathf.FloorToInt( fy );
			float tx = fx - x0;
			float ty = fy - y0;
			Color a = Color.LerpUnclamped( GetPixel( x0, y0 ), GetPixel( x0 + 1, y0 ), tx );
			Color b = Color.LerpUnclamped( GetPixel( x0, y0 + 1 ), GetPixel( x0 + 1, y0 + 1 ), tx );
			return Color.LerpUnclamped( a, b, ty );
		}

		public void SetPixel( int x, int y, Color color )
		{
			// Writes outside the texture are dropped here, whereas Unity clamps or repeats the
			// coordinates by wrapMode, as GetPixel does for reads.
			if( x < 0 || y < 0 || x >= m_width || y >= m_height ) {
				return;
			}
			m_pixels[y * m_width + x] = color;
		}

		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }

		/// <summary>
		/// The mip level is ignored and the full-size pixels come back, unlike Unity, which returns
		/// the pixels of the chosen mip level.
		/// </summary>
		public Color[] GetPixels( int miplevel ) { return GetPixels(); }

		public Color[] GetPixels( int x, int y, int blockWidth, int blockHeight )
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for( int j = 0; j < blockHeight; j++ ) {
				for( int i = 0; i < blockWidth; i++ ) {
					block[j * blockWidth + i] = GetPixel( x + i, y + j );
				}
			}
			return block;
		}

		public void SetPixels( Color[] colors )
		{
			if( colors == null || colors.Length != m_pixels.Length ) {
				throw new ArgumentException( "Array size must be at least width*height" );
			}
			Array.Copy( colors, m_pixels, colors.Length );
		}

		/// <summary>
		/// miplevel is ignored and the full-size level is written, unlike Unity.
		/// </summary>
		public void SetPixels( Color[] colors, int miplevel ) { SetPixels( colors ); }

		public void SetPixels( int x, int y, int blockWidth, int blockHeight, Color[] colors )
		{
			for( int j = 0; j < blockHeight; j++ ) {
				for( int i = 0; i < blockWidth; i++ ) {
					SetPixel( x + i, y + j, colors[j * blockWidth + i] );
				}
			}
		}

		public Color32[] GetPixels32()
		{
			Color32[] res = new Color32[m_pixels.Length];
			for( int i = 0; i < res.Length; i++ ) {
				res[i] = m_pixels[i];
			}
			return res;
		}

		public void SetPixels32( Color32[] colors )
		{
			Color[] c = new Color[colors.Length];
			for( int i = 0; i < c.Length; i++ ) {
				c[i] = colors[i];
			}
			SetPixels( c );
		}

		public void Apply() { Apply( true, false ); }

		public void Apply( bool updateMipmaps ) { Apply( updateMipmaps, false ); }

		/// <summary>
		/// Only the readable flag changes here; Unity uploads the pixels to the GPU and recomputes
		/// mipmaps when updateMipmaps is true.
		/// </summary>
		public void Apply( bool updateMipmaps, bool makeNoLongerReadable )
		{
			if( makeNoLongerReadable ) {
				m_readable = false;
			}
		}

		public bool Resize( int width, int height )
		{
			m_width = width;
			m_height = height;
			m_pixels = NewPixels( width, height );
			return true;
		}

		public bool Resize( int width, int height, TextureFormat format, bool hasMipMap )
		{
			m_format = format;
			m_mipmap = hasMipMap;
			return Resize( width, height );
		}

		// Nothing is rendered, so there is nothing to read back.
		public void ReadPixels( Rect source, int destX, int destY )
		{
		}

		public void ReadPixels( Rect source, int destX, int destY, bool recalculateMipMaps )
		{
		}

		// Keeps the bytes and takes the size from a PNG or JPEG header; the pixels are not decoded.
		public bool LoadImage( byte[] data )
		{
			int w;
			int h;
			if( data == null || !ImageHeader.TryGetSize( data, out w, out h ) ) {
				// Unity shows the "?" texture for data it can't read
				Resize( 8, 8 );
				return false;
			}
			m_imageBytes = data;
			Resize( w, h );
			return true;
		}

		/// <summary>
		/// Gives back the bytes last passed to LoadImage, or null if none, rather than encoding the
		/// current pixels as Unity does. Pixel edits never show up, and JPEG bytes come back
		/// unchanged.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			return m_imageBytes;
		}
	}

	internal static class ImageHeader
	{
		internal static bool TryGetSize( byte[] data, out int width, out int height )
		{
			width = 0;
			height = 0;
			// PNG: signature, then the IHDR chunk with big-endian width and height
			if( data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47 ) {
				width = ( data[16] << 24 ) | ( data[17] << 16 ) | ( data[18] << 8 ) | data[19];
				height = ( data[20] << 24 ) | ( data[21] << 16 ) | ( data[22] << 8 ) | data[23];
				return width > 0 && height > 0;
			}
			// JPEG: walk the segments to a start-of-frame marker
			if( data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8 ) {
				int i = 2;
				while( i + 9 < data.Length ) {
					if( data[i] != 0xFF ) {
						return false;
					}
					int marker = data[i + 1];
					int len = ( data[i + 2] << 8 ) | data[i + 3];
					if( marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC ) {
						height = ( data[i + 5] << 8 ) | data[i + 6];
						width = ( data[i + 7] << 8 ) | data[i + 8];
						return width > 0 && height > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public sealed class Cubemap : Texture
	{
		/// <summary>
		/// format and mipmap are ignored here, while Unity's Cubemap keeps them.
		/// </summary>
		public Cubemap( int size, TextureFormat format, bool mipmap )
		{
			m_width = size;
			m_height = size;
		}
	}

	public struct RenderBuffer
	{
		internal RenderTexture m_owner;
		internal bool m_depth;
	}

	public class Display
	{
		private static readonly Display s_main = new Display();

		public static Display main { get { return s_main; } }
		/// <summary>
		/// Only the main display is listed, while Unity lists every connected display.
		/// </summary>
		public static Display[] displays { get { return new Display[] { s_main }; } }

		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
		public RenderBuffer depthBuffer { get { RenderBuffer b = new RenderBuffer(); b.m_depth = true; return b; } }
		public int renderingWidth { get { return Screen.width; } }
		public int renderingHeight { get { return Screen.height; } }
		public int systemWidth { get { return Screen.width; } }
		public int systemHeight { get { return Screen.height; } }
	}

	public class RenderTexture : Texture
	{
		private static RenderTexture s_active;
		private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

		private int m_depth;
		private RenderTextureFormat m_format;
		private bool m_created;

		public RenderTexture( int width, int height, int depth ) : this( width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default )
		{
		}

		public RenderTexture( int width, int height, int depth, RenderTextureFormat format ) : this( width, height, depth, format, RenderTextureReadWrite.Default )
		{
		}

		public RenderTexture( int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite )
		{
			m_width = width;
			m_height = height;
			m_depth = depth;
			m_format = format;
			antiAliasing = 1;
		}

		public static RenderTexture active { get { return s_active; } set { s_active = value; } }

		public int depth { get { return m_depth; } set { m_depth = value; } }
		public RenderTextureFormat format { get { return m_format; } set { m_format = value; } }
		public int antiAliasing { get; set; }
		public bool useMipMap { get; set; }
		public bool generateMips { get; set; } = true;
		public bool isPowerOfTwo { get; set; }
		public bool isCubemap { get; set; }
		public bool isVolume { get; set; }
		public bool enableRandomWrite { get; set; }
		internal bool m_temporary;

		public RenderBuffer colorBuffer { get { RenderBuffer b = new RenderBuffer(); b.m_owner = this; return b; } }
		public RenderBuffer depthBuffer { get { RenderBuffer b = new RenderBuffer(); b.m_owner = this; b.m_depth = true; return b; } }

		/// <summary>
		/// Only sets a flag; Unity allocates the GPU resource here.
		/// </summary>
		public bool Create()
		{
			m_created = true;
			return true;
		}

		public void Release()
		{
			m_created = false;
		}

		public bool IsCreated() { return m_created; }

		public void DiscardContents()
		{
		}

		public void DiscardContents( bool discardColor, bool discardDepth )
		{
		}

		public void MarkRestoreExpected()
		{
		}

		public void SetGlobalShaderProperty( string propertyName )
		{
			Shader.SetGlobalTexture( propertyName, this );
		}

		public static RenderTexture GetTemporary( int width, int height )
		{
			return GetTemporary( width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1 );
		}

		public static RenderTexture GetTemporary( int width, int height, int depthBuffer )
		{
			return GetTemporary( width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1 );
		}

		public static RenderTexture GetTemporary( int width, int height, int depthBuffer, RenderTextureFormat format )
		{
			return GetTemporary( width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1 );
		}

		public static RenderTexture GetTemporary( int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite )
		{
			return GetTemporary( width, height, depthBuffer, format, readWrite, 1 );
		}

		// A released texture of the same description is handed out again, else a new one.
		public static RenderTexture GetTemporary( int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing )
		{
			for( int i = 0; i < s_pool.Count; i++ ) {
				RenderTexture rt = s_pool[i];
				// The match ignores readWrite, and a pooled texture stays until it is reused.
				// Unity matches the whole description and frees temporaries left unused for a few
				// frames.
				if( rt.m_width == width && rt.m_height == height && rt.m_depth == depthBuffer && rt.m_format == format && rt.antiAliasing == antiAliasing ) {
					s_pool.RemoveAt( i );
					return rt;
				}
			}
			RenderTexture tex = new RenderTexture( width, height, depthBuffer, format, readWrite );
			tex.antiAliasing = antiAliasing;
			tex.m_temporary = true;
			tex.name = "TempBuffer";
			tex.Create();
			return tex;
		}

		public static void ReleaseTemporary( RenderTexture temp )
		{
			if( temp == null || !temp.m_temporary || s_pool.Contains( temp ) ) {
				return;
			}
			s_pool.Add( temp );
		}
	}
}
