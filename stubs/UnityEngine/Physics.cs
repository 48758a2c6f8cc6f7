// Stand-in for the Unity engine: colliders, RaycastHit and Physics. Colliders hold their shape;
// there is no physics world, so rays hit nothing.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		// The collider's box in its object's own space.
		internal virtual Bounds GetLocalBounds()
		{
			return new Bounds();
		}

		public Bounds bounds
		{
			get
			{
				// The enabled flag is not checked here, so a disabled collider still reports its
				// box; Unity gives an empty box for a disabled collider or an inactive object.
				Bounds local = GetLocalBounds();
				Transform t = transform;
				if( t == null ) {
					return local;
				}
				return Renderer.TransformBounds( t.localToWorldMatrix, local );
			}
		}

		public Vector3 ClosestPointOnBounds( Vector3 position )
		{
			return bounds.ClosestPoint( position );
		}

		public bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance )
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds GetLocalBounds()
		{
			return new Bounds( center, size );
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds GetLocalBounds()
		{
			return new Bounds( center, Vector3.one * radius * 2f );
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Bounds GetLocalBounds()
		{
			Vector3 size = Vector3.one * radius * 2f;
			size[direction] = Mathf.Max( height, radius * 2f );
			return new Bounds( center, size );
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
		public bool smoothSphereCollisions { get; set; }

		internal override Bounds GetLocalBounds()
		{
			return sharedMesh != null ? sharedMesh.bounds : new Bounds();
		}
	}

	public struct RaycastHit
	{
		private Vector3 m_Point;
		private Vector3 m_Normal;
		private float m_Distance;
		private Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector2 textureCoord { get { return Vector2.zero; } }
		public Vector2 textureCoord2 { get { return Vector2.zero; } }
		public Vector3 barycentricCoordinate { get { return Vector3.zero; } }
		public int triangleIndex { get { return -1; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static Vector3 gravity { get; set; } = new Vector3( 0f, -9.81f, 0f );

		public static bool Raycast( Vector3 origin, Vector3 direction )
		{
			return false;
		}

		public static bool Raycast( Vector3 origin, Vector3 direction, float maxDistance )
		{
			return false;
		}

		public static bool Raycast( Vector3 origin, Vector3 direction, float maxDistance, int layerMask )
		{
			return false;
		}

		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo )
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance )
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask )
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast( Ray ray )
		{
			return false;
		}

		public static bool Raycast( Ray ray, float maxDistance )
		{
			return false;
		}

		public static bool Raycast( Ray ray, float maxDistance, int layerMask )
		{
			return false;
		}

		public static bool Raycast( Ray ray, out RaycastHit hitInfo )
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance )
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask )
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll( Ray ray )
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll( Ray ray, float maxDistance )
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll( Ray ray, float maxDistance, int layerMask )
		{
			return new RaycastHit[0];
		}

		public static Collider[] OverlapSphere( Vector3 position, float radius )
		{
			return new Collider[0];
		}

		public static Collider[] OverlapSphere( Vector3 position, float radius, int layerMask )
		{
			return new Collider[0];
		}
	}
}
