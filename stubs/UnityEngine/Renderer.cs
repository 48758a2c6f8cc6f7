// Stand-in for the Unity engine: Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, TrailRenderer,
// ParticleSystemRenderer).
// Renderers hold their materials and settings; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4,
	}

	public class Renderer : Component
	{
		private Material[] m_materials = new Material[0];
		// The renderer that made the instances in m_instances (a copied component still names the original).
		private Renderer m_instanceOwner;
		private HashSet<Material> m_instances;
		private MaterialPropertyBlock m_block;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public int lightmapIndex { get; set; } = -1;
		public bool useLightProbes { get; set; }

		public bool isVisible
		{
			// In Unity this is true only while some camera sees the renderer. Nothing is drawn in
			// this stub, so it reports whether the renderer is enabled and its object is active in
			// the hierarchy.
			get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if( m_materials.Length == 0 ) {
					m_materials = new Material[1];
				}
				else {
					m_materials = (Material[])m_materials.Clone();
				}
				m_materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		private bool IsOwnInstance( Material mat )
		{
			return ReferenceEquals( m_instanceOwner, this ) && m_instances != null && mat != null && m_instances.Contains( mat );
		}

		// The renderer's own copy of a shared material, made the first time it is asked for.
		private Material Instance( int index )
		{
			Material mat = m_materials[index];
			if( mat == null || IsOwnInstance( mat ) ) {
				return mat;
			}
			if( !ReferenceEquals( m_instanceOwner, this ) ) {
				m_instanceOwner = this;
				m_instances = new HashSet<Material>();
			}
			Material copy = new Material( mat );
			copy.name = mat.name + " (Instance)";
			m_instances.Add( copy );
			m_materials = (Material[])m_materials.Clone();
			m_materials[index] = copy;
			return copy;
		}

		public Material material
		{
			get { return m_materials.Length > 0 ? Instance( 0 ) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for( int i = 0; i < m_materials.Length; i++ ) {
					Instance( i );
				}
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		public void SetPropertyBlock( MaterialPropertyBlock properties )
		{
			if( properties == null ) {
				m_block = null;
				return;
			}
			m_block = new MaterialPropertyBlock();
			m_block.m_values.CopyFrom( properties.m_values );
		}

		public void GetPropertyBlock( MaterialPropertyBlock dest )
		{
			dest.Clear();
			if( m_block != null ) {
				dest.m_values.CopyFrom( m_block.m_values );
			}
		}

		// The box in the object's own space; the world bounds are made from it.
		internal virtual Bounds GetLocalBounds()
		{
			MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
			if( filter != null && filter.sharedMesh != null ) {
				return filter.sharedMesh.bounds;
			}
			return new Bounds();
		}

		public Bounds bounds
		{
			get
			{
				Bounds local = GetLocalBounds();
				Transform t = transform;
				if( t == null ) {
					return local;
				}
				return TransformBounds( t.localToWorldMatrix, local );
			}
		}

		internal static Bounds TransformBounds( Matrix4x4 m, Bounds local )
		{
			Vector3 center = m.MultiplyPoint3x4( local.center );
			Vector3 e = local.extents;
			Vector3 ext = new Vector3(
				Mathf.Abs( m.m00 ) * e.x + Mathf.Abs( m.m01 ) * e.y + Mathf.Abs( m.m02 ) * e.z,
				Mathf.Abs( m.m10 ) * e.x + Mathf.Abs( m.m11 ) * e.y + Mathf.Abs( m.m12 ) * e.z,
				Mathf.Abs( m.m20 ) * e.x + Mathf.Abs( m.m21 ) * e.y + Mathf.Abs( m.m22 ) * e.z );
			return new Bounds( center, ext * 2f );
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private Bounds m_localBounds;
		private bool m_localBoundsSet;

		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public SkinQuality quality { get; set; } = SkinQuality.Auto;
		public bool updateWhenOffscreen { get; set; }

		public Bounds localBounds
		{
			get
			{
				if( !m_localBoundsSet && sharedMesh != null ) {
					return sharedMesh.bounds;
				}
				return m_localBounds;
			}
			set
			{
				m_localBounds = value;
				m_localBoundsSet = true;
			}
		}

		internal override Bounds GetLocalBounds()
		{
			return localBounds;
		}

		// The posed mesh is the bind pose here: nothing is skinned.
		public void BakeMesh( Mesh mesh )
		{
			mesh.Clear();
			if( sharedMesh == null ) {
				return;
			}
			mesh.vertices = sharedMesh.vertices;
			mesh.normals = sharedMesh.normals;
			mesh.tangents = sharedMesh.tangents;
			mesh.uv = sharedMesh.uv;
			mesh.uv2 = sharedMesh.uv2;
			mesh.colors = sharedMesh.colors;
			mesh.subMeshCount = sharedMesh.subMeshCount;
			for( int i = 0; i < sharedMesh.subMeshCount; i++ ) {
				mesh.SetTriangles( sharedMesh.GetTriangles( i ), i );
			}
			mesh.RecalculateBounds();
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }

		internal override Bounds GetLocalBounds()
		{
			return sprite != null ? sprite.bounds : new Bounds();
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public bool autodestruct { get; set; }
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		public Mesh mesh { get; set; }
		public float lengthScale { get; set; } = 2f;
		public float velocityScale { get; set; }
		public float cameraVelocityScale { get; set; }
		public float maxParticleSize { get; set; } = 0.5f;
	}
}
