// Stand-in for the Unity engine: UnityEngine.Random, a System.Random that seed sets.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		private static int s_seed = Environment.TickCount;
		/// <summary>
		/// Numbers come from System.Random, so a given seed gives a different sequence here than in
		/// Unity, which uses its own generator.
		/// </summary>
		private static System.Random s_random = new System.Random( s_seed );

		public static int seed
		{
			get { return s_seed; }
			set
			{
				s_seed = value;
				s_random = new System.Random( value );
			}
		}

		public static void InitState( int seed ) { Random.seed = seed; }

		// 0..1, both ends included.
		public static float value
		{
			get { return (float)( s_random.Next( 0x1000000 + 1 ) / (double)0x1000000 ); }
		}

		// min..max, both ends included.
		public static float Range( float min, float max )
		{
			return min + ( max - min ) * value;
		}

		// min..max-1; min when max is not above min.
		public static int Range( int min, int max )
		{
			if( max <= min ) {
				return min;
			}
			return s_random.Next( min, max );
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 dir = onUnitSphere;
				return dir * (float)Math.Pow( value, 1.0 / 3.0 );
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range( 0f, Mathf.PI * 2f );
				float r = Mathf.Sqrt( value );
				return new Vector2( Mathf.Cos( angle ) * r, Mathf.Sin( angle ) * r );
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range( -1f, 1f );
				float angle = Range( 0f, Mathf.PI * 2f );
				float r = Mathf.Sqrt( 1f - z * z );
				return new Vector3( Mathf.Cos( angle ) * r, Mathf.Sin( angle ) * r, z );
			}
		}

		public static Quaternion rotation
		{
			get
			{
				// uniform over rotations (Shoemake)
				float u1 = value;
				float u2 = Range( 0f, Mathf.PI * 2f );
				float u3 = Range( 0f, Mathf.PI * 2f );
				float a = Mathf.Sqrt( 1f - u1 );
				float b = Mathf.Sqrt( u1 );
				return new Quaternion( a * Mathf.Sin( u2 ), a * Mathf.Cos( u2 ), b * Mathf.Sin( u3 ), b * Mathf.Cos( u3 ) );
			}
		}

		public static Color ColorHSV()
		{
			return Color.HSVToRGB( value, value, value );
		}
	}
}
