// Stand-in for the Unity engine: UnityEngine.Vector3, a 3D vector doing real math (left-handed, y up, z forward).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector3 : IEquatable<Vector3>
	{
		public const float kEpsilon = 1E-05f;

		public float x;
		public float y;
		public float z;

		public Vector3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3( float x, float y )
		{
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public float this[int index]
		{
			get
			{
				switch( index ) {
				case 0: return x;
				case 1: return y;
				case 2: return z;
				default: throw new IndexOutOfRangeException( "Invalid Vector3 index!" );
				}
			}
			set
			{
				switch( index ) {
				case 0: x = value; break;
				case 1: y = value; break;
				case 2: z = value; break;
				default: throw new IndexOutOfRangeException( "Invalid Vector3 index!" );
				}
			}
		}

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }
		public static Vector3 forward { get { return new Vector3( 0f, 0f, 1f ); } }
		public static Vector3 back { get { return new Vector3( 0f, 0f, -1f ); } }
		public static Vector3 up { get { return new Vector3( 0f, 1f, 0f ); } }
		public static Vector3 down { get { return new Vector3( 0f, -1f, 0f ); } }
		public static Vector3 left { get { return new Vector3( -1f, 0f, 0f ); } }
		public static Vector3 right { get { return new Vector3( 1f, 0f, 0f ); } }
		public static Vector3 positiveInfinity { get { return new Vector3( float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity ); } }
		public static Vector3 negativeInfinity { get { return new Vector3( float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity ); } }

		public float magnitude { get { return (float)Math.Sqrt( x * x + y * y + z * z ); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public Vector3 normalized { get { return Normalize( this ); } }

		public void Set( float newX, float newY, float newZ )
		{
			x = newX;
			y = newY;
			z = newZ;
		}

		public void Scale( Vector3 scale )
		{
			x *= scale.x;
			y *= scale.y;
			z *= scale.z;
		}

		public void Normalize()
		{
			float mag = magnitude;
			if( mag > kEpsilon ) {
				this = this / mag;
			}
			else {
				this = zero;
			}
		}

		public static Vector3 Normalize( Vector3 value )
		{
			float mag = value.magnitude;
			if( mag > kEpsilon ) {
				return value / mag;
			}
			return zero;
		}

		public static float Dot( Vector3 lhs, Vector3 rhs ) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }

		public static Vector3 Cross( Vector3 lhs, Vector3 rhs )
		{
			return new Vector3( lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x );
		}

		public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }
		public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		public static float Magnitude( Vector3 vector ) { return vector.magnitude; }
		public static float SqrMagnitude( Vector3 vector ) { return vector.sqrMagnitude; }
		public static Vector3 Min( Vector3 lhs, Vector3 rhs ) { return new Vector3( Mathf.Min( lhs.x, rhs.x ), Mathf.Min( lhs.y, rhs.y ), Mathf.Min( lhs.z, rhs.z ) ); }
		public static Vector3 Max( Vector3 lhs, Vector3 rhs ) { return new Vector3( Mathf.Max( lhs.x, rhs.x ), Mathf.Max( lhs.y, rhs.y ), Mathf.Max( lhs.z, rhs.z ) ); }

		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) { return LerpUnclamped( a, b, Mathf.Clamp01( t ) ); }
		public static Vector3 LerpUnclamped( Vector3 a, Vector3 b, float t )
		{
			return new Vector3( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t, a.z + ( b.z - a.z ) * t );
		}

		public static Vector3 Slerp( Vector3 a, Vector3 b, float t ) { return SlerpUnclamped( a, b, Mathf.Clamp01( t ) ); }

		// Directions turn along the great arc, lengths go linearly.
		public static Vector3 SlerpUnclamped( Vector3 a, Vector3 b, float t )
		{
			float magA = a.magnitude;
			float magB = b.magnitude;
			if( magA < kEpsilon || magB < kEpsilon ) {
				return LerpUnclamped( a, b, t );
			}
			Vector3 dirA = a / magA;
			Vector3 dirB = b / magB;
			float dot = Mathf.Clamp( Dot( dirA, dirB ), -1f, 1f );
			float mag = magA + ( magB - magA ) * t;
			if( dot > 0.9999f ) {
				return Normalize( LerpUnclamped( dirA, dirB, t ) ) * mag;
			}
			float angle = Mathf.Acos( dot );
			Vector3 axis;
			if( dot < -0.9999f ) {
				// opposite: turn round any axis at right angles to a
				axis = Cross( dirA, Mathf.Abs( dirA.x ) < 0.9f ? right : up ).normalized;
			}
			else {
				axis = Cross( dirA, dirB ).normalized;
			}
			Quaternion rot = Quaternion.AngleAxis( angle * t * Mathf.Rad2Deg, axis );
			return rot * dirA * mag;
		}

		public static Vector3 MoveTowards( Vector3 current, Vector3 target, float maxDistanceDelta )
		{
			Vector3 delta = target - current;
			float dist = delta.magnitude;
			if( dist <= maxDistanceDelta || dist == 0f ) {
				return target;
			}
			return current + delta / dist * maxDistanceDelta;
		}

		public static Vector3 RotateTowards( Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta )
		{
			float magCur = current.magnitude;
			float magTarget = target.magnitude;
			if( magCur < kEpsilon || magTarget < kEpsilon ) {
				return MoveTowards( current, target, maxMagnitudeDelta );
			}
			float angle = Angle( current, target ) * Mathf.Deg2Rad;
			float mag = Mathf.MoveTowards( magCur, magTarget, maxMagnitudeDelta );
			if( angle < kEpsilon ) {
				return target.normalized * mag;
			}
			float t = Mathf.Min( 1f, maxRadiansDelta / angle );
			return SlerpUnclamped( current.normalized, target.normalized, t ).normalized * mag;
		}

		public static Vector3 ClampMagnitude( Vector3 vector, float maxLength )
		{
			if( vector.sqrMagnitude > maxLength * maxLength ) {
				return vector.normalized * maxLength;
			}
			return vector;
		}

		public static float Angle( Vector3 from, Vector3 to )
		{
			float denominator = (float)Math.Sqrt( from.sqrMagnitude * to.sqrMagnitude );
			if( denominator < 1E-15f ) {
				return 0f;
			}
			float dot = Mathf.Clamp( Dot( from, to ) / denominator, -1f, 1f );
			return (float)Math.Acos( dot ) * Mathf.Rad2Deg;
		}

		public static float SignedAngle( Vector3 from, Vector3 to, Vector3 axis )
		{
			float angle = Angle( from, to );
			float sign = Mathf.Sign( Dot( axis, Cross( from, to ) ) );
			return angle * sign;
		}

		public static Vector3 Project( Vector3 vector, Vector3 onNormal )
		{
			float sqr = Dot( onNormal, onNormal );
			if( sqr < Mathf.Epsilon ) {
				return zero;
			}
			return onNormal * Dot( vector, onNormal ) / sqr;
		}

		public static Vector3 ProjectOnPlane( Vector3 vector, Vector3 planeNormal )
		{
			return vector - Project( vector, planeNormal );
		}

		public static Vector3 Reflect( Vector3 inDirection, Vector3 inNormal )
		{
			return -2f * Dot( inNormal, inDirection ) * inNormal + inDirection;
		}

		public static void OrthoNormalize( ref Vector3 normal, ref Vector3 tangent )
		{
			normal = Normalize( normal );
			tangent = Normalize( tangent - Project( tangent, normal ) );
			if( tangent == zero ) {
				tangent = AnyPerpendicular( normal );
			}
		}

		public static void OrthoNormalize( ref Vector3 normal, ref Vector3 tangent, ref Vector3 binormal )
		{
			OrthoNormalize( ref normal, ref tangent );
			binormal = binormal - Project( binormal, normal ) - Project( binormal, tangent );
			binormal = Normalize( binormal );
			if( binormal == zero ) {
				binormal = Cross( normal, tangent ).normalized;
			}
		}

		private static Vector3 AnyPerpendicular( Vector3 n )
		{
			Vector3 other = Mathf.Abs( n.x ) < 0.9f ? right : up;
			return Cross( n, other ).normalized;
		}

		public static Vector3 SmoothDamp( Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime )
		{
			return SmoothDamp( current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime );
		}

		public static Vector3 SmoothDamp( Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed )
		{
			return SmoothDamp( current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime );
		}

		// The spring of Mathf.SmoothDamp on the vector, its speed limit on the length of the change.
		public static Vector3 SmoothDamp( Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime )
		{
			smoothTime = Mathf.Max( 0.0001f, smoothTime );
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float decay = 1f / ( 1f + x + 0.48f * x * x + 0.235f * x * x * x );
			Vector3 goal = target;
			Vector3 change = ClampMagnitude( current - target, maxSpeed * smoothTime );
			target = current - change;
			Vector3 temp = ( currentVelocity + omega * change ) * deltaTime;
			currentVelocity = ( currentVelocity - omega * temp ) * decay;
			Vector3 result = target + ( change + temp ) * decay;
			// never overshoot the goal
			if( Dot( goal - current, result - goal ) > 0f ) {
				result = goal;
				currentVelocity = deltaTime > 0f ? ( result - goal ) / deltaTime : zero;
			}
			return result;
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator *( float d, Vector3 a ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }
		public static bool operator ==( Vector3 lhs, Vector3 rhs ) { return ( lhs - rhs ).sqrMagnitude < kEpsilon * kEpsilon; }
		public static bool operator !=( Vector3 lhs, Vector3 rhs ) { return !( lhs == rhs ); }

		public override bool Equals( object other )
		{
			if( !( other is Vector3 ) ) {
				return false;
			}
			return Equals( (Vector3)other );
		}

		public bool Equals( Vector3 other ) { return x.Equals( other.x ) && y.Equals( other.y ) && z.Equals( other.z ); }

		public override int GetHashCode() { return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 ); }

		public override string ToString() { return ToString( "F1" ); }

		public string ToString( string format )
		{
			return "(" + x.ToString( format, CultureInfo.InvariantCulture ) + ", " + y.ToString( format, CultureInfo.InvariantCulture ) + ", " + z.ToString( format, CultureInfo.InvariantCulture ) + ")";
		}
	}
}
