// Stand-in for the Unity engine: UnityEngine.AnimationCurve and Keyframe, curves evaluated by Hermite interpolation between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keyframes and a curve that keeps its keys sorted by time, clamps or wraps a time outside
	/// them, then blends the two keys around it by cubic Hermite interpolation.
	/// </summary>
	public struct Keyframe
	{
		private float m_Time;
		private float m_Value;
		private float m_InTangent;
		private float m_OutTangent;
		private int m_TangentMode;

		public Keyframe( float time, float value )
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = 0f;
			m_OutTangent = 0f;
			m_TangentMode = 0;
		}

		public Keyframe( float time, float value, float inTangent, float outTangent )
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
			m_TangentMode = 0;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
		public int tangentMode { get { return m_TangentMode; } set { m_TangentMode = value; } }
	}

	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1,
	}

	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> m_Keys = new List<Keyframe>();
		private WrapMode m_PreWrapMode = WrapMode.ClampForever;
		private WrapMode m_PostWrapMode = WrapMode.ClampForever;

		public AnimationCurve()
		{
		}

		public AnimationCurve( params Keyframe[] keys )
		{
			if( keys != null ) {
				this.keys = keys;
			}
		}

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>( value );
				m_Keys.Sort( ( a, b ) => a.time.CompareTo( b.time ) );
			}
		}

		public int length { get { return m_Keys.Count; } }

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		public WrapMode preWrapMode { get { return m_PreWrapMode; } set { m_PreWrapMode = value; } }
		public WrapMode postWrapMode { get { return m_PostWrapMode; } set { m_PostWrapMode = value; } }

		public int AddKey( float time, float value )
		{
			return AddKey( new Keyframe( time, value ) );
		}

		// Answers the new key's index, or -1 when a key stands at that time already.
		public int AddKey( Keyframe key )
		{
			int i = 0;
			while( i < m_Keys.Count && m_Keys[i].time < key.time ) {
				i++;
			}
			if( i < m_Keys.Count && m_Keys[i].time == key.time ) {
				return -1;
			}
			m_Keys.Insert( i, key );
			return i;
		}

		/// <summary>
		/// Unity keeps the old time when another key already stands at the new one; this stub
		/// inserts the key anyway, so two keys can share a time.
		/// </summary>
		public int MoveKey( int index, Keyframe key )
		{
			m_Keys.RemoveAt( index );
			int i = 0;
			while( i < m_Keys.Count && m_Keys[i].time < key.time ) {
				i++;
			}
			m_Keys.Insert( i, key );
			return i;
		}

		public void RemoveKey( int index )
		{
			m_Keys.RemoveAt( index );
		}

		// Tangents set to the average of the neighbouring slopes, turned towards flat by weight.
		public void SmoothTangents( int index, float weight )
		{
			if( index < 0 || index >= m_Keys.Count ) {
				return;
			}
			Keyframe k = m_Keys[index];
			float slopeIn = 0f;
			float slopeOut = 0f;
			if( index > 0 ) {
				Keyframe p = m_Keys[index - 1];
				slopeIn = ( k.value - p.value ) / ( k.time - p.time );
			}
			if( index < m_Keys.Count - 1 ) {
				Keyframe n = m_Keys[index + 1];
				slopeOut = ( n.value - k.value ) / ( n.time - k.time );
			}
			float slope;
			if( index == 0 ) {
				slope = slopeOut;
			}
			else if( index == m_Keys.Count - 1 ) {
				slope = slopeIn;
			}
			else {
				slope = ( slopeIn + slopeOut ) * 0.5f;
			}
			slope *= ( 1f - weight );
			k.inTangent = slope;
			k.outTangent = slope;
			m_Keys[index] = k;
		}

		public float Evaluate( float time )
		{
			int count = m_Keys.Count;
			if( count == 0 ) {
				return 0f;
			}
			if( count == 1 ) {
				return m_Keys[0].value;
			}
			float start = m_Keys[0].time;
			float end = m_Keys[count - 1].time;
			if( time < start ) {
				time = WrapTime( time, start, end, m_PreWrapMode );
			}
			else if( time > end ) {
				time = WrapTime( time, start, end, m_PostWrapMode );
			}
			if( time <= start ) {
				return m_Keys[0].value;
			}
			if( time >= end ) {
				return m_Keys[count - 1].value;
			}
			int i = 0;
			while( i < count - 2 && m_Keys[i + 1].time <= time ) {
				i++;
			}
			Keyframe k0 = m_Keys[i];
			Keyframe k1 = m_Keys[i + 1];
			float dt = k1.time - k0.time;
			if( dt <= 0f ) {
				return k1.value;
			}
			// an infinite tangent holds the value (a stepped key)
			if( float.IsInfinity( k0.outTangent ) || float.IsInfinity( k1.inTangent ) ) {
				return k0.value;
			}
			float t = ( time - k0.time ) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		private static float WrapTime( float time, float start, float end, WrapMode mode )
		{
			float len = end - start;
			if( len <= 0f ) {
				return start;
			}
			switch( mode ) {
			case WrapMode.Loop:
				return start + Mathf.Repeat( time - start, len );
			case WrapMode.PingPong:
				return start + Mathf.PingPong( time - start, len );
			default:
				return Mathf.Clamp( time, start, end );
			}
		}

		public static AnimationCurve Linear( float timeStart, float valueStart, float timeEnd, float valueEnd )
		{
			float slope = ( timeEnd != timeStart ) ? ( valueEnd - valueStart ) / ( timeEnd - timeStart ) : 0f;
			return new AnimationCurve( new Keyframe( timeStart, valueStart, 0f, slope ), new Keyframe( timeEnd, valueEnd, slope, 0f ) );
		}

		public static AnimationCurve EaseInOut( float timeStart, float valueStart, float timeEnd, float valueEnd )
		{
			return new AnimationCurve( new Keyframe( timeStart, valueStart, 0f, 0f ), new Keyframe( timeEnd, valueEnd, 0f, 0f ) );
		}
	}
}
