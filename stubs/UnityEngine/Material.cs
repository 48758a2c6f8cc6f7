// Stand-in for the Unity engine: Material, Shader and MaterialPropertyBlock.
// Properties are kept in dictionaries by property id; there is no shader code, so nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		private static readonly List<string> s_idNames = new List<string>();
		private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();
		internal static readonly PropertyValues s_globals = new PropertyValues();

		private Shader( string name )
		{
			this.name = name;
			maximumLOD = -1;
		}

		// One shader object per name, so shaders compare by name as they do in Unity.
		public static Shader Find( string name )
		{
			// Any non-null name gives a shader, created on first request, so a misspelt name still
			// gives one here; Unity's Find returns null when no shader has that name.
			if( name == null ) {
				return null;
			}
			lock( s_shaders ) {
				Shader shader;
				if( !s_shaders.TryGetValue( name, out shader ) || shader == null ) {
					shader = new Shader( name );
					s_shaders[name] = shader;
				}
				return shader;
			}
		}

		public static int PropertyToID( string name )
		{
			lock( s_ids ) {
				int id;
				if( !s_ids.TryGetValue( name, out id ) ) {
					id = s_idNames.Count;
					s_idNames.Add( name );
					s_ids[name] = id;
				}
				return id;
			}
		}

		internal static string IDToName( int id )
		{
			lock( s_ids ) {
				return id >= 0 && id < s_idNames.Count ? s_idNames[id] : null;
			}
		}

		/// <summary>
		/// Every shader reports itself supported and in queue 2000 here; Unity checks the hardware
		/// and reads the queue from the shader itself.
		/// </summary>
		public bool isSupported { get { return true; } }
		public int maximumLOD { get; set; }
		public int renderQueue { get { return 2000; } }

		private static int s_globalMaximumLOD = -1;
		public static int globalMaximumLOD { get { return s_globalMaximumLOD; } set { s_globalMaximumLOD = value; } }

		public static void EnableKeyword( string keyword ) { lock( s_globalKeywords ) { s_globalKeywords.Add( keyword ); } }
		public static void DisableKeyword( string keyword ) { lock( s_globalKeywords ) { s_globalKeywords.Remove( keyword ); } }
		public static bool IsKeywordEnabled( string keyword ) { lock( s_globalKeywords ) { return s_globalKeywords.Contains( keyword ); } }

		public static void SetGlobalFloat( string propertyName, float value ) { s_globals.Set( PropertyToID( propertyName ), value ); }
		public static void SetGlobalFloat( int nameID, float value ) { s_globals.Set( nameID, value ); }
		public static void SetGlobalInt( string propertyName, int value ) { s_globals.Set( PropertyToID( propertyName ), (float)value ); }
		public static void SetGlobalColor( string propertyName, Color color ) { s_globals.Set( PropertyToID( propertyName ), color ); }
		public static void SetGlobalColor( int nameID, Color color ) { s_globals.Set( nameID, color ); }
		public static void SetGlobalVector( string propertyName, Vector4 vec ) { s_globals.Set( PropertyToID( propertyName ), vec ); }
		public static void SetGlobalVector( int nameID, Vector4 vec ) { s_globals.Set( nameID, vec ); }
		public static void SetGlobalTexture( string propertyName, Texture tex ) { s_globals.Set( PropertyToID( propertyName ), tex ); }
		public static void SetGlobalTexture( int nameID, Texture tex ) { s_globals.Set( nameID, tex ); }
		public static void SetGlobalMatrix( string propertyName, Matrix4x4 mat ) { s_globals.Set( PropertyToID( propertyName ), mat ); }
		public static void SetGlobalMatrix( int nameID, Matrix4x4 mat ) { s_globals.Set( nameID, mat ); }

		public static float GetGlobalFloat( string propertyName ) { return s_globals.Get<float>( PropertyToID( propertyName ) ); }
		public static Color GetGlobalColor( string propertyName ) { return s_globals.Get<Color>( PropertyToID( propertyName ) ); }
		public static Vector4 GetGlobalVector( string propertyName ) { return s_globals.Get<Vector4>( PropertyToID( propertyName ) ); }
		public static Texture GetGlobalTexture( string propertyName ) { return s_globals.Get<Texture>( PropertyToID( propertyName ) ); }
		public static Matrix4x4 GetGlobalMatrix( string propertyName ) { return s_globals.Get<Matrix4x4>( PropertyToID( propertyName ) ); }

		/// <summary>
		/// Does nothing here, since there are no shader programs to compile or load.
		/// </summary>
		public static void WarmupAllShaders()
		{
		}
	}

	// A bag of shader property values by id (floats, colours, vectors, matrices, textures).
	internal sealed class PropertyValues
	{
		private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		internal PropertyValues()
		{
		}

		internal PropertyValues( PropertyValues src )
		{
			lock( src.m_values ) {
				m_values = new Dictionary<int, object>( src.m_values );
			}
		}

		internal void Set( int id, object value )
		{
			lock( m_values ) {
				m_values[id] = value;
			}
		}

		internal bool Has( int id )
		{
			lock( m_values ) {
				return m_values.ContainsKey( id );
			}
		}

		internal void Clear()
		{
			lock( m_values ) {
				m_values.Clear();
			}
		}

		internal int Count
		{
			get
			{
				lock( m_values ) {
					return m_values.Count;
				}
			}
		}

		internal void CopyFrom( PropertyValues src )
		{
			lock( src.m_values ) {
				foreach( KeyValuePair<int, object> kv in src.m_values ) {
					Set( kv.Key, kv.Value );
				}
			}
		}

		// The value as T (colours and vectors convert into each other, ints into floats); default when unset.
		internal T Get<T>( int id )
		{
			object v;
			lock( m_values ) {
				if( !m_values.TryGetValue( id, out v ) ) {
					return default( T );
				}
			}
			if( v is T ) {
				return (T)v;
			}
			if( typeof( T ) == typeof( Color ) && v is Vector4 ) {
				return (T)(object)(Color)(Vector4)v;
			}
			if( typeof( T ) == typeof( Vector4 ) && v is Color ) {
				return (T)(object)(Vector4)(Color)v;
			}
			if( typeof( T ) == typeof( float ) && v is int ) {
				return (T)(object)(float)(int)v;
			}
			if( typeof( T ) == typeof( int ) && v is float ) {
				return (T)(object)(int)(float)v;
			}
			return default( T );
		}
	}

	public class Material : Object
	{
		private Shader m_shader;
		private PropertyValues m_values = new PropertyValues();
		private HashSet<string> m_keywords = new HashSet<string>();
		private int m_renderQueue = -1;

		public Material( Shader shader )
		{
			if( shader == null ) {
				throw new ArgumentNullException( "shader" );
			}
			m_shader = shader;
			name = "";
		}

		public Material( Material source )
		{
			if( source == null ) {
				throw new ArgumentNullException( "source" );
			}
			m_shader = source.m_shader;
			m_values = new PropertyValues( source.m_values );
			m_keywords = new HashSet<string>( source.m_keywords );
			m_renderQueue = source.m_renderQueue;
			name = source.name;
		}

		// Unity 4 built a material from shader source text: here the shader is named, not compiled.
		public Material( string contents )
		{
			m_shader = Shader.Find( ShaderNameOf( contents ) );
			name = "";
		}

		/// <summary>
		/// The name is the text between the first two double quotes, so contents such as Shader
		/// "A/B" { } give "A/B"; null contents, or text without a closing quote, fall back to
		/// "Hidden/Material". Nothing else in the text is read.
		/// </summary>
		private static string ShaderNameOf( string contents )
		{
			if( contents != null ) {
				int q0 = contents.IndexOf( '"' );
				int q1 = q0 >= 0 ? contents.IndexOf( '"', q0 + 1 ) : -1;
				if( q1 > q0 ) {
					return contents.Substring( q0 + 1, q1 - q0 - 1 );
				}
			}
			return "Hidden/Material";
		}

		internal override Object CloneAsset()
		{
			Material clone = (Material)base.CloneAsset();
			clone.m_values = new PropertyValues( m_values );
			clone.m_keywords = new HashSet<string>( m_keywords );
			return clone;
		}

		public Shader shader
		{
			get { return m_shader; }
			set { m_shader = value; }
		}

		public int renderQueue
		{
			get { return m_renderQueue >= 0 ? m_renderQueue : ( m_shader != null ? m_shader.renderQueue : 2000 ); }
			set { m_renderQueue = value; }
		}

		/// <summary>
		/// Always 1 here; Unity counts the passes of the material's shader.
		/// </summary>
		public int passCount { get { return 1; } }

		public string[] shaderKeywords
		{
			get
			{
				lock( m_keywords ) {
					string[] res = new string[m_keywords.Count];
					m_keywords.CopyTo( res );
					return res;
				}
			}
			set
			{
				lock( m_keywords ) {
					m_keywords.Clear();
					if( value != null ) {
						foreach( string k in value ) {
							m_keywords.Add( k );
						}
					}
				}
			}
		}

		public Color color { get { return GetColor( "_Color" ); } set { SetColor( "_Color", value ); } }
		public Texture mainTexture { get { return GetTexture( "_MainTex" ); } set { SetTexture( "_MainTex", value ); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset( "_MainTex" ); } set { SetTextureOffset( "_MainTex", value ); } }
		public Vector2 mainTextureScale { get { return GetTextureScale( "_MainTex" ); } set { SetTextureScale( "_MainTex", value ); } }

		public void EnableKeyword( string keyword ) { lock( m_keywords ) { m_keywords.Add( keyword ); } }
		public void DisableKeyword( string keyword ) { lock( m_keywords ) { m_keywords.Remove( keyword ); } }
		public bool IsKeywordEnabled( string keyword ) { lock( m_keywords ) { return m_keywords.Contains( keyword ); } }

		// Without shader source, a material has the properties that were given to it.
		public bool HasProperty( string propertyName ) { return HasProperty( Shader.PropertyToID( propertyName ) ); }
		public bool HasProperty( int nameID ) { return m_values.Has( nameID ); }

		public void SetFloat( string propertyName, float value ) { m_values.Set( Shader.PropertyToID( propertyName ), value ); }
		public void SetFloat( int nameID, float value ) { m_values.Set( nameID, value ); }
		public float GetFloat( string propertyName ) { return m_values.Get<float>( Shader.PropertyToID( propertyName ) ); }
		public float GetFloat( int nameID ) { return m_values.Get<float>( nameID ); }

		public void SetInt( string propertyName, int value ) { m_values.Set( Shader.PropertyToID( propertyName ), (float)value ); }
		public void SetInt( int nameID, int value ) { m_values.Set( nameID, (float)value ); }
		public int GetInt( string propertyName ) { return (int)GetFloat( propertyName ); }
		public int GetInt( int nameID ) { return (int)GetFloat( nameID ); }

		public void SetColor( string propertyName, Color color ) { m_values.Set( Shader.PropertyToID( propertyName ), color ); }
		public void SetColor( int nameID, Color color ) { m_values.Set( nameID, color ); }
		public Color GetColor( string propertyName ) { return GetColor( Shader.PropertyToID( propertyName ) ); }
		public Color GetColor( int nameID ) { return m_values.Get<Color>( nameID ); }

		public void SetVector( string propertyName, Vector4 vector ) { m_values.Set( Shader.PropertyToID( propertyName ), vector ); }
		public void SetVector( int nameID, Vector4 vector ) { m_values.Set( nameID, vector ); }
		public Vector4 GetVector( string propertyName ) { return m_values.Get<Vector4>( Shader.PropertyToID( propertyName ) ); }
		public Vector4 GetVector( int nameID ) { return m_values.Get<Vector4>( nameID ); }

		public void SetMatrix( string propertyName, Matrix4x4 matrix ) { m_values.Set( Shader.PropertyToID( propertyName ), matrix ); }
		public void SetMatrix( int nameID, Matrix4x4 matrix ) { m_values.Set( nameID, matrix ); }
		public Matrix4x4 GetMatrix( string propertyName ) { return m_values.Get<Matrix4x4>( Shader.PropertyToID( propertyName ) ); }
		public Matrix4x4 GetMatrix( int nameID ) { return m_values.Get<Matrix4x4>( nameID ); }

		public void SetTexture( string propertyName, Texture texture ) { m_values.Set( Shader.PropertyToID( propertyName ), texture ); }
		public void SetTexture( int nameID, Texture texture ) { m_values.Set( nameID, texture ); }
		public Texture GetTexture( string propertyName ) { return m_values.Get<Texture>( Shader.PropertyToID( propertyName ) ); }
		public Texture GetTexture( int nameID ) { return m_values.Get<Texture>( nameID ); }

		// Offset and scale of a texture are kept as the property "<name>_ST" (scale xy, offset zw), scale 1 by default.
		private Vector4 GetST( string propertyName )
		{
			int id = Shader.PropertyToID( propertyName + "_ST" );
			if( !m_values.Has( id ) ) {
				return new Vector4( 1f, 1f, 0f, 0f );
			}
			return m_values.Get<Vector4>( id );
		}

		public void SetTextureOffset( string propertyName, Vector2 offset )
		{
			Vector4 st = GetST( propertyName );
			m_values.Set( Shader.PropertyToID( propertyName + "_ST" ), new Vector4( st.x, st.y, offset.x, offset.y ) );
		}

		public Vector2 GetTextureOffset( string propertyName )
		{
			Vector4 st = GetST( propertyName );
			return new Vector2( st.z, st.w );
		}

		public void SetTextureScale( string propertyName, Vector2 scale )
		{
			Vector4 st = GetST( propertyName );
			m_values.Set( Shader.PropertyToID( propertyName + "_ST" ), new Vector4( scale.x, scale.y, st.z, st.w ) );
		}

		public Vector2 GetTextureScale( string propertyName )
		{
			Vector4 st = GetST( propertyName );
			return new Vector2( st.x, st.y );
		}

		public void CopyPropertiesFromMaterial( Material mat )
		{
			if( mat == null ) {
				throw new ArgumentNullException( "mat" );
			}
			m_values.CopyFrom( mat.m_values );
			lock( m_keywords ) {
				foreach( string k in mat.shaderKeywords ) {
					m_keywords.Add( k );
				}
			}
		}

		public void Lerp( Material start, Material end, float t )
		{
			// Copies every property of start when t is below 0.5 and every property of end
			// otherwise, then adds that material's keywords; values are not blended. With t = 0.3,
			// for example, this material takes start's colours and floats unchanged. Unity instead
			// interpolates the colours and floats between the two materials.
			CopyPropertiesFromMaterial( t < 0.5f ? start : end );
		}

		/// <summary>
		/// Sets nothing up for drawing and returns true for any pass number; in Unity the call
		/// activates that pass for rendering.
		/// </summary>
		public bool SetPass( int pass ) { return true; }

		/// <summary>
		/// No shader has tags here: the first overload gives "" and the second gives the passed
		/// default, for any tag; Unity reads the tag from the shader.
		/// </summary>
		public string GetTag( string tag, bool searchFallbacks ) { return ""; }
		public string GetTag( string tag, bool searchFallbacks, string defaultValue ) { return defaultValue; }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly PropertyValues m_values = new PropertyValues();

		public bool isEmpty { get { return m_values.Count == 0; } }

		public void Clear() { m_values.Clear(); }

		public void AddFloat( string name, float value ) { m_values.Set( Shader.PropertyToID( name ), value ); }
		public void AddFloat( int nameID, float value ) { m_values.Set( nameID, value ); }
		public void AddVector( string name, Vector4 value ) { m_values.Set( Shader.PropertyToID( name ), value ); }
		public void AddVector( int nameID, Vector4 value ) { m_values.Set( nameID, value ); }
		public void AddColor( string name, Color value ) { m_values.Set( Shader.PropertyToID( name ), value ); }
		public void AddColor( int nameID, Color value ) { m_values.Set( nameID, value ); }
		public void AddMatrix( string name, Matrix4x4 value ) { m_values.Set( Shader.PropertyToID( name ), value ); }
		public void AddMatrix( int nameID, Matrix4x4 value ) { m_values.Set( nameID, value ); }
		public void AddTexture( string name, Texture value ) { m_values.Set( Shader.PropertyToID( name ), value ); }
		public void AddTexture( int nameID, Texture value ) { m_values.Set( nameID, value ); }

		public void SetFloat( string name, float value ) { AddFloat( name, value ); }
		public void SetFloat( int nameID, float value ) { AddFloat( nameID, value ); }
		public void SetVector( string name, Vector4 value ) { AddVector( name, value ); }
		public void SetVector( int nameID, Vector4 value ) { AddVector( nameID, value ); }
		public void SetColor( string name, Color value ) { AddColor( name, value ); }
		public void SetColor( int nameID, Color value ) { AddColor( nameID, value ); }
		public void SetMatrix( string name, Matrix4x4 value ) { AddMatrix( name, value ); }
		public void SetMatrix( int nameID, Matrix4x4 value ) { AddMatrix( nameID, value ); }
		public void SetTexture( string name, Texture value ) { AddTexture( name, value ); }
		public void SetTexture( int nameID, Texture value ) { AddTexture( nameID, value ); }

		public float GetFloat( string name ) { return m_values.Get<float>( Shader.PropertyToID( name ) ); }
		public float GetFloat( int nameID ) { return m_values.Get<float>( nameID ); }
		public Vector4 GetVector( string name ) { return m_values.Get<Vector4>( Shader.PropertyToID( name ) ); }
		public Vector4 GetVector( int nameID ) { return m_values.Get<Vector4>( nameID ); }
		public Matrix4x4 GetMatrix( string name ) { return m_values.Get<Matrix4x4>( Shader.PropertyToID( name ) ); }
		public Matrix4x4 GetMatrix( int nameID ) { return m_values.Get<Matrix4x4>( nameID ); }
		public Texture GetTexture( string name ) { return m_values.Get<Texture>( Shader.PropertyToID( name ) ); }
		public Texture GetTexture( int nameID ) { return m_values.Get<Texture>( nameID ); }
	}
}
