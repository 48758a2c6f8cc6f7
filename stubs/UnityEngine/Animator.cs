// Stand-in for the Unity engine: Animator and the animation assets and records around it.
// An Animator keeps its parameters and the state last played on each layer, whose time runs with the clock;
// there is no state machine, so nothing blends or moves by itself.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Each layer keeps one current state. Play and CrossFade set it, look up a clip of that name
	/// in the controller and set its normalized time. Sample later moves that time on by elapsed
	/// clock time times speed, divided by the clip length (1 second when there is no clip).
	/// Parameters sit in a plain dictionary keyed by hash. A copied component shares both tables
	/// until its first read or write, which copies them.
	/// </summary>
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
		CullUpdateTransforms = 1,
		CullCompletely = 2,
	}

	public class AnimationClip : Object
	{
		public AnimationClip()
		{
			name = "";
			frameRate = 60f;
		}

		public float length { get; set; } = 1f;
		public float frameRate { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }
		public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
		public Bounds localBounds { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		internal AnimationClip[] m_clips = new AnimationClip[0];

		internal RuntimeAnimatorController()
		{
			name = "";
		}

		public virtual AnimationClip[] animationClips
		{
			get { return (AnimationClip[])m_clips.Clone(); }
		}

		internal override Object CloneAsset()
		{
			RuntimeAnimatorController clone = (RuntimeAnimatorController)base.CloneAsset();
			clone.m_clips = (AnimationClip[])m_clips.Clone();
			return clone;
		}
	}

	public sealed class AnimationClipPair
	{
		public AnimationClip originalClip;
		public AnimationClip overrideClip;
	}

	public sealed class AnimatorOverrideController : RuntimeAnimatorController
	{
		private RuntimeAnimatorController m_controller;
		private Dictionary<AnimationClip, AnimationClip> m_overrides = new Dictionary<AnimationClip, AnimationClip>();

		public AnimatorOverrideController()
		{
		}

		internal override Object CloneAsset()
		{
			AnimatorOverrideController clone = (AnimatorOverrideController)base.CloneAsset();
			clone.m_overrides = new Dictionary<AnimationClip, AnimationClip>( m_overrides );
			return clone;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_controller; }
			set
			{
				m_controller = value;
				m_overrides.Clear();
			}
		}

		private AnimationClip[] OriginalClips
		{
			get { return m_controller != null ? m_controller.animationClips : new AnimationClip[0]; }
		}

		private AnimationClip FindOriginal( string name )
		{
			foreach( AnimationClip clip in OriginalClips ) {
				if( clip != null && clip.name == name ) {
					return clip;
				}
			}
			return null;
		}

		public AnimationClip this[string name]
		{
			get { return this[FindOriginal( name )]; }
			set { this[FindOriginal( name )] = value; }
		}

		public AnimationClip this[AnimationClip clip]
		{
			get
			{
				if( clip == null ) {
					return null;
				}
				AnimationClip over;
				return m_overrides.TryGetValue( clip, out over ) && over != null ? over : clip;
			}
			set
			{
				if( clip == null ) {
					return;
				}
				m_overrides[clip] = value;
			}
		}

		public AnimationClipPair[] clips
		{
			get
			{
				AnimationClip[] originals = OriginalClips;
				AnimationClipPair[] pairs = new AnimationClipPair[originals.Length];
				for( int i = 0; i < originals.Length; i++ ) {
					AnimationClip over;
					pairs[i] = new AnimationClipPair();
					pairs[i].originalClip = originals[i];
					pairs[i].overrideClip = originals[i] != null && m_overrides.TryGetValue( originals[i], out over ) ? over : null;
				}
				return pairs;
			}
			set
			{
				if( value == null ) {
					return;
				}
				foreach( AnimationClipPair pair in value ) {
					if( pair != null && pair.originalClip != null ) {
						m_overrides[pair.originalClip] = pair.overrideClip;
					}
				}
			}
		}

		public override AnimationClip[] animationClips
		{
			get
			{
				AnimationClip[] originals = OriginalClips;
				for( int i = 0; i < originals.Length; i++ ) {
					originals[i] = this[originals[i]];
				}
				return originals;
			}
		}
	}

	public struct AnimationInfo
	{
		private AnimationClip m_Clip;
		private float m_Weight;

		internal AnimationInfo( AnimationClip clip, float weight )
		{
			m_Clip = clip;
			m_Weight = weight;
		}

		public AnimationClip clip { get { return m_Clip; } }
		public float weight { get { return m_Weight; } }
	}

	public struct AnimatorStateInfo
	{
		private int m_FullPath;
		private int m_Name;
		private int m_Tag;
		private float m_NormalizedTime;
		private float m_Length;
		private bool m_Loop;

		internal AnimatorStateInfo( int fullPath, int shortName, float normalizedTime, float length, bool loop )
		{
			m_FullPath = fullPath;
			m_Name = shortName;
			m_Tag = 0;
			m_NormalizedTime = normalizedTime;
			m_Length = length;
			m_Loop = loop;
		}

		// "Layer.State" or "State".
		public bool IsName( string name )
		{
			int hash = Animator.StringToHash( name );
			return ( hash == m_FullPath || hash == m_Name ) && ( m_FullPath != 0 || m_Name != 0 );
		}

		/// <summary>
		/// No constructor here sets a tag, so tagHash is 0 and IsTag is always false, whereas Unity
		/// matches the state's tag.
		/// </summary>
		public bool IsTag( string tag ) { return Animator.StringToHash( tag ) == m_Tag && m_Tag != 0; }

		public int nameHash { get { return m_FullPath; } }
		public int fullPathHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_Name; } }
		public int tagHash { get { return m_Tag; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public bool loop { get { return m_Loop; } }
	}

	public struct AnimatorTransitionInfo
	{
		private int m_Name;
		private int m_UserName;
		private float m_NormalizedTime;

		public bool IsName( string name ) { return Animator.StringToHash( name ) == m_Name && m_Name != 0; }
		public bool IsUserName( string name ) { return Animator.StringToHash( name ) == m_UserName && m_UserName != 0; }
		public int nameHash { get { return m_Name; } }
		public int userNameHash { get { return m_UserName; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	public class Animator : Behaviour
	{
		private const string kBaseLayer = "Base Layer";

		// What one layer plays: the state's hashes and names, and its time.
		private sealed class LayerState
		{
			internal string layerName;
			internal float weight;
			internal int fullPathHash;
			internal int shortNameHash;
			internal string stateName;
			internal AnimationClip clip;
			internal float normalizedTime;
			internal float sampledAt;

			internal LayerState Copy() { return (LayerState)MemberwiseClone(); }
		}

		private RuntimeAnimatorController m_controller;
		// The animator that owns m_params and m_layers (a copied component still shares the original's until it writes).
		private Animator m_stateOwner;
		private Dictionary<int, object> m_params = new Dictionary<int, object>();
		private List<LayerState> m_layers = new List<LayerState>();

		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
		public bool stabilizeFeet { get; set; }
		public bool logWarnings { get; set; } = true;
		public bool isInitialized { get { return m_controller != null; } }
		/// <summary>
		/// Both are fixed false here, while in Unity they depend on the avatar and the clips in
		/// use.
		/// </summary>
		public bool hasRootMotion { get { return false; } }
		public bool isHuman { get { return false; } }

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_controller; }
			set
			{
				m_controller = value;
				Rebind();
			}
		}

		private void OwnState()
		{
			if( ReferenceEquals( m_stateOwner, this ) ) {
				return;
			}
			m_params = new Dictionary<int, object>( m_params );
			List<LayerState> layers = new List<LayerState>();
			foreach( LayerState l in m_layers ) {
				layers.Add( l.Copy() );
			}
			m_layers = layers;
			m_stateOwner = this;
		}

		private LayerState Layer( int index )
		{
			OwnState();
			if( index < 0 ) {
				index = 0;
			}
			while( m_layers.Count <= index ) {
				LayerState l = new LayerState();
				l.layerName = m_layers.Count == 0 ? kBaseLayer : "Layer " + m_layers.Count;
				l.weight = m_layers.Count == 0 ? 1f : 0f;
				l.sampledAt = Time.time;
				m_layers.Add( l );
			}
			return m_layers[index];
		}

		// Brings the layer's time up to the clock.
		private void Sample( LayerState l )
		{
			float now = Time.time;
			float length = l.clip != null && l.clip.length > 0f ? l.clip.length : 1f;
			l.normalizedTime += ( now - l.sampledAt ) * speed / length;
			l.sampledAt = now;
		}

		public void Rebind()
		{
			OwnState();
			m_layers.Clear();
			m_params.Clear();
		}

		public void Update( float deltaTime )
		{
			OwnState();
			foreach( LayerState l in m_layers ) {
				Sample( l );
				float length = l.clip != null && l.clip.length > 0f ? l.clip.length : 1f;
				l.normalizedTime += deltaTime * speed / length;
			}
		}

		/// <summary>
		/// A layer exists here only once its index has been used, so this count is at least 1 and
		/// grows with use; Unity counts the controller's layers.
		/// </summary>
		public int layerCount { get { return Mathf.Max( 1, m_layers.Count ); } }

		public string GetLayerName( int layerIndex ) { return Layer( layerIndex ).layerName; }
		public float GetLayerWeight( int layerIndex ) { return Layer( layerIndex ).weight; }
		public void SetLayerWeight( int layerIndex, float weight ) { Layer( layerIndex ).weight = weight; }

		private AnimationClip FindClip( string stateName )
		{
			if( m_controller == null || stateName == null ) {
				return null;
			}
			foreach( AnimationClip clip in m_controller.animationClips ) {
				if( clip != null && clip.name == stateName ) {
					return clip;
				}
			}
			return null;
		}

		// "Layer.State" names the layer as well; a bare state name is in the given layer.
		public void Play( string stateName ) { Play( stateName, -1, float.NegativeInfinity ); }
		public void Play( string stateName, int layer ) { Play( stateName, layer, float.NegativeInfinity ); }

		/// <summary>
		/// Any name is accepted and becomes the current state, with a null clip when none matches;
		/// Unity instead warns that the state could not be found and keeps playing the old one.
		/// </summary>
		public void Play( string stateName, int layer, float normalizedTime )
		{
			LayerState l = Layer( layer );
			string shortName = stateName ?? "";
			int dot = shortName.LastIndexOf( '.' );
			if( dot >= 0 ) {
				string layerName = shortName.Substring( 0, dot );
				shortName = shortName.Substring( dot + 1 );
				if( layer > 0 ) {
					l.layerName = layerName;
				}
			}
			int fullPath = StringToHash( l.layerName + "." + shortName );
			Enter( l, fullPath, StringToHash( shortName ), shortName, normalizedTime );
		}

		public void Play( int stateNameHash ) { Play( stateNameHash, -1, float.NegativeInfinity ); }
		public void Play( int stateNameHash, int layer ) { Play( stateNameHash, layer, float.NegativeInfinity ); }

		public void Play( int stateNameHash, int layer, float normalizedTime )
		{
			LayerState l = Layer( layer );
			if( stateNameHash == l.fullPathHash || stateNameHash == l.shortNameHash ) {
				Enter( l, l.fullPathHash, l.shortNameHash, l.stateName, normalizedTime );
				return;
			}
			Enter( l, stateNameHash, stateNameHash, null, normalizedTime );
		}

		// Negative infinity: go on from the state's present time when it is the one playing, else from 0.
		private void Enter( LayerState l, int fullPath, int shortName, string stateName, float normalizedTime )
		{
			bool same = l.fullPathHash == fullPath && fullPath != 0;
			Sample( l );
			l.fullPathHash = fullPath;
			l.shortNameHash = shortName;
			l.stateName = stateName;
			l.clip = FindClip( stateName );
			if( !float.IsNegativeInfinity( normalizedTime ) ) {
				l.normalizedTime = normalizedTime;
			}
			else if( !same ) {
				l.normalizedTime = 0f;
			}
		}

		// No blending here: the cross-fade arrives at once.
		public void CrossFade( string stateName, float transitionDuration ) { Play( stateName, -1, float.NegativeInfinity ); }
		public void CrossFade( string stateName, float transitionDuration, int layer ) { Play( stateName, layer, float.NegativeInfinity ); }
		public void CrossFade( string stateName, float transitionDuration, int layer, float normalizedTime ) { Play( stateName, layer, normalizedTime ); }
		public void CrossFade( int stateNameHash, float transitionDuration ) { Play( stateNameHash, -1, float.NegativeInfinity ); }
		public void CrossFade( int stateNameHash, float transitionDuration, int layer ) { Play( stateNameHash, layer, float.NegativeInfinity ); }
		public void CrossFade( int stateNameHash, float transitionDuration, int layer, float normalizedTime ) { Play( stateNameHash, layer, normalizedTime ); }
		public void CrossFadeInFixedTime( string stateName, float transitionDuration ) { Play( stateName, -1, float.NegativeInfinity ); }
		public void CrossFadeInFixedTime( string stateName, float transitionDuration, int layer ) { Play( stateName, layer, float.NegativeInfinity ); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo( int layerIndex )
		{
			LayerState l = Layer( layerIndex );
			Sample( l );
			float length = l.clip != null && l.clip.length > 0f ? l.clip.length : 1f;
			bool loop = l.clip != null && l.clip.isLooping;
			return new AnimatorStateInfo( l.fullPathHash, l.shortNameHash, l.normalizedTime, length, loop );
		}

		/// <summary>
		/// Nothing is ever mid-transition here, so these always give empty values and false; Unity
		/// fills them in during a cross-fade.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo( int layerIndex ) { return new AnimatorStateInfo(); }
		public AnimatorTransitionInfo GetAnimatorTransitionInfo( int layerIndex ) { return new AnimatorTransitionInfo(); }
		public bool IsInTransition( int layerIndex ) { return false; }

		public AnimationInfo[] GetCurrentAnimationClipState( int layerIndex )
		{
			LayerState l = Layer( layerIndex );
			if( l.clip == null ) {
				return new AnimationInfo[0];
			}
			return new AnimationInfo[] { new AnimationInfo( l.clip, 1f ) };
		}

		public AnimationInfo[] GetNextAnimationClipState( int layerIndex ) { return new AnimationInfo[0]; }

		// ---- parameters ----

		private T GetParam<T>( int id )
		{
			// A parameter never set, or set with another type, reads as that type's default with
			// no warning; Unity logs a warning for a missing parameter when logWarnings is on.
			OwnState();
			object v;
			if( m_params.TryGetValue( id, out v ) && v is T ) {
				return (T)v;
			}
			return default( T );
		}

		private void SetParam( int id, object value )
		{
			OwnState();
			m_params[id] = value;
		}

		public void SetBool( string name, bool value ) { SetParam( StringToHash( name ), value ); }
		public void SetBool( int id, bool value ) { SetParam( id, value ); }
		public bool GetBool( string name ) { return GetParam<bool>( StringToHash( name ) ); }
		public bool GetBool( int id ) { return GetParam<bool>( id ); }
		public void SetFloat( string name, float value ) { SetParam( StringToHash( name ), value ); }
		public void SetFloat( int id, float value ) { SetParam( id, value ); }
		/// <summary>
		/// dampTime and deltaTime are ignored and the value is set at once, whereas Unity eases
		/// toward it over the damp time.
		/// </summary>
		public void SetFloat( string name, float value, float dampTime, float deltaTime ) { SetParam( StringToHash( name ), value ); }
		public float GetFloat( string name ) { return GetParam<float>( StringToHash( name ) ); }
		public float GetFloat( int id ) { return GetParam<float>( id ); }
		public void SetInteger( string name, int value ) { SetParam( StringToHash( name ), value ); }
		public void SetInteger( int id, int value ) { SetParam( id, value ); }
		public int GetInteger( string name ) { return GetParam<int>( StringToHash( name ) ); }
		public int GetInteger( int id ) { return GetParam<int>( id ); }
		/// <summary>
		/// A trigger stays true until ResetTrigger is called; in Unity, a transition that uses the
		/// trigger resets it.
		/// </summary>
		public void SetTrigger( string name ) { SetParam( StringToHash( name ), true ); }
		public void SetTrigger( int id ) { SetParam( id, true ); }
		public void ResetTrigger( string name ) { SetParam( StringToHash( name ), false ); }
		public void ResetTrigger( int id ) { SetParam( id, false ); }

		private static readonly uint[] s_crcTable = MakeCrcTable();

		private static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for( uint i = 0; i < 256; i++ ) {
				uint c = i;
				for( int k = 0; k < 8; k++ ) {
					c = ( c & 1 ) != 0 ? 0xEDB88320u ^ ( c >> 1 ) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}

		// The CRC-32 of the UTF-8 name, as Unity hashes names.
		public static int StringToHash( string name )
		{
			if( string.IsNullOrEmpty( name ) ) {
				return 0;
			}
			uint crc = 0xFFFFFFFFu;
			foreach( byte b in Encoding.UTF8.GetBytes( name ) ) {
				crc = s_crcTable[( crc ^ b ) & 0xFF] ^ ( crc >> 8 );
			}
			return (int)( crc ^ 0xFFFFFFFFu );
		}
	}
}
