// Stand-in for the Unity engine: Mesh, MeshFilter, CombineInstance and BoneWeight.
// A mesh holds its vertex data; bounds, normals and combining are computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each submesh is an index array in m_subMeshes with its topology at the same position in
	/// m_topologies. subMeshCount, SetIndices, the triangles setter, Clear and CombineMeshes keep
	/// both lists the same length. Array properties copy data in and out, and setting indices
	/// recomputes bounds.
	/// </summary>
	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5,
	}

	public struct BoneWeight
	{
		public float weight0;
		public float weight1;
		public float weight2;
		public float weight3;
		public int boneIndex0;
		public int boneIndex1;
		public int boneIndex2;
		public int boneIndex3;
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_vertices = new Vector3[0];
		private Vector3[] m_normals = new Vector3[0];
		private Vector4[] m_tangents = new Vector4[0];
		private Vector2[] m_uv = new Vector2[0];
		private Vector2[] m_uv2 = new Vector2[0];
		private Color[] m_colors = new Color[0];
		private BoneWeight[] m_boneWeights = new BoneWeight[0];
		private Matrix4x4[] m_bindposes = new Matrix4x4[0];
		private List<int[]> m_subMeshes = new List<int[]> { new int[0] };
		private List<MeshTopology> m_topologies = new List<MeshTopology> { MeshTopology.Triangles };
		private Bounds m_bounds;
		private bool m_readable = true;

		public Mesh()
		{
			name = "";
		}

		internal override Object CloneAsset()
		{
			Mesh clone = (Mesh)base.CloneAsset();
			clone.m_subMeshes = new List<int[]>();
			foreach( int[] s in m_subMeshes ) {
				clone.m_subMeshes.Add( (int[])s.Clone() );
			}
			clone.m_topologies = new List<MeshTopology>( m_topologies );
			return clone;
		}

		private static T[] Copy<T>( T[] src )
		{
			return src == null ? new T[0] : (T[])src.Clone();
		}

		public bool isReadable { get { return m_readable; } }
		public int vertexCount { get { return m_vertices.Length; } }

		/// <summary>
		/// These setters take an array of any length. Unity's attribute setters other than vertices
		/// log an error and keep the old data when the length differs from vertexCount.
		/// </summary>
		public Vector3[] vertices { get { return Copy( m_vertices ); } set { m_vertices = Copy( value ); } }
		public Vector3[] normals { get { return Copy( m_normals ); } set { m_normals = Copy( value ); } }
		public Vector4[] tangents { get { return Copy( m_tangents ); } set { m_tangents = Copy( value ); } }
		public Vector2[] uv { get { return Copy( m_uv ); } set { m_uv = Copy( value ); } }
		public Vector2[] uv2 { get { return Copy( m_uv2 ); } set { m_uv2 = Copy( value ); } }
		// Unity 4 named the second channel uv1 as well.
		public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
		public Color[] colors { get { return Copy( m_colors ); } set { m_colors = Copy( value ); } }
		public BoneWeight[] boneWeights { get { return Copy( m_boneWeights ); } set { m_boneWeights = Copy( value ); } }
		public Matrix4x4[] bindposes { get { return Copy( m_bindposes ); } set { m_bindposes = Copy( value ); } }

		public Color32[] colors32
		{
			get
			{
				Color32[] res = new Color32[m_colors.Length];
				for( int i = 0; i < res.Length; i++ ) {
					res[i] = m_colors[i];
				}
				return res;
			}
			set
			{
				if( value == null ) {
					m_colors = new Color[0];
					return;
				}
				m_colors = new Color[value.Length];
				for( int i = 0; i < value.Length; i++ ) {
					m_colors[i] = value[i];
				}
			}
		}

		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public int subMeshCount
		{
			get { return m_subMeshes.Count; }
			set
			{
				while( m_subMeshes.Count < value ) {
					m_subMeshes.Add( new int[0] );
					m_topologies.Add( MeshTopology.Triangles );
				}
				if( value >= 1 && m_subMeshes.Count > value ) {
					m_subMeshes.RemoveRange( value, m_subMeshes.Count - value );
					m_topologies.RemoveRange( value, m_topologies.Count - value );
				}
			}
		}

		// All submeshes' triangles in one list.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				for( int i = 0; i < m_subMeshes.Count; i++ ) {
					if( m_topologies[i] == MeshTopology.Triangles ) {
						all.AddRange( m_subMeshes[i] );
					}
				}
				return all.ToArray();
			}
			set
			{
				m_subMeshes = new List<int[]> { Copy( value ) };
				m_topologies = new List<MeshTopology> { MeshTopology.Triangles };
				RecalculateBounds();
			}
		}

		public int[] GetTriangles( int submesh )
		{
			if( submesh < 0 || submesh >= m_subMeshes.Count ) {
				throw new IndexOutOfRangeException( "Failed getting triangles. Submesh index is out of bounds." );
			}
			return Copy( m_subMeshes[submesh] );
		}

		public void SetTriangles( int[] triangles, int submesh )
		{
			SetIndices( triangles, MeshTopology.Triangles, submesh );
		}

		public int[] GetIndices( int submesh ) { return GetTriangles( submesh ); }

		public MeshTopology GetTopology( int submesh ) { return m_topologies[submesh]; }

		/// <summary>
		/// A submesh at or past subMeshCount grows the list here. Unity logs an error unless
		/// subMeshCount was raised first, and it also rejects indices beyond the vertex count,
		/// which this stub stores unchecked.
		/// </summary>
		public void SetIndices( int[] indices, MeshTopology topology, int submesh )
		{
			if( submesh < 0 ) {
				throw new IndexOutOfRangeException( "Failed setting triangles. Submesh index is out of bounds." );
			}
			if( submesh >= m_subMeshes.Count ) {
				subMeshCount = submesh + 1;
			}
			m_subMeshes[submesh] = Copy( indices );
			m_topologies[submesh] = topology;
			RecalculateBounds();
		}

		public void Clear() { Clear( true ); }

		/// <summary>
		/// keepVertexLayout is ignored here.
		/// </summary>
		public void Clear( bool keepVertexLayout )
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_tangents = new Vector4[0];
			m_uv = new Vector2[0];
			m_uv2 = new Vector2[0];
			m_colors = new Color[0];
			m_boneWeights = new BoneWeight[0];
			m_subMeshes = new List<int[]> { new int[0] };
			m_topologies = new List<MeshTopology> { MeshTopology.Triangles };
			m_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if( m_vertices.Length == 0 ) {
				m_bounds = new Bounds();
				return;
			}
			Vector3 min = m_vertices[0];
			Vector3 max = m_vertices[0];
			for( int i = 1; i < m_vertices.Length; i++ ) {
				min = Vector3.Min( min, m_vertices[i] );
				max = Vector3.Max( max, m_vertices[i] );
			}
			Bounds b = new Bounds();
			b.SetMinMax( min, max );
			m_bounds = b;
		}

		// Each vertex gets the area-weighted sum of the normals of the triangles it is in.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			for( int s = 0; s < m_subMeshes.Count; s++ ) {
				if( m_topologies[s] != MeshTopology.Triangles ) {
					continue;
				}
				int[] tris = m_subMeshes[s];
				for( int i = 0; i + 2 < tris.Length; i += 3 ) {
					int a = tris[i];
					int b = tris[i + 1];
					int c = tris[i + 2];
					if( a >= n.Length || b >= n.Length || c >= n.Length ) {
						continue;
					}
					Vector3 face = Vector3.Cross( m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a] );
					n[a] += face;
					n[b] += face;
					n[c] += face;
				}
			}
			for( int i = 0; i < n.Length; i++ ) {
				n[i] = n[i].normalized;
			}
			m_normals = n;
		}

		/// <summary>
		/// Does nothing here. Unity reorders the mesh's index and vertex data for rendering.
		/// </summary>
		public void Optimize()
		{
		}

		/// <summary>
		/// Does nothing here, unlike Unity, which marks the mesh for frequent updates.
		/// </summary>
		public void MarkDynamic()
		{
		}

		/// <summary>
		/// Only clears isReadable here. Unity also frees its CPU-side copy, after which its data
		/// can no longer be read, while here every array stays readable.
		/// </summary>
		public void UploadMeshData( bool markNoLongerReadable )
		{
			if( markNoLongerReadable ) {
				m_readable = false;
			}
		}

		public void CombineMeshes( CombineInstance[] combine ) { CombineMeshes( combine, true, true ); }

		public void CombineMeshes( CombineInstance[] combine, bool mergeSubMeshes ) { CombineMeshes( combine, mergeSubMeshes, true ); }

		// Every instance brings all the vertices of its mesh (moved by its matrix when useMatrices)
		// and the indices of its submesh, into one submesh or one submesh each.
		public void CombineMeshes( CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices )
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<Vector4> tans = new List<Vector4>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector2> uvs2 = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<BoneWeight> weights = new List<BoneWeight>();
			List<Matrix4x4> poses = new List<Matrix4x4>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			bool anyNormals = false, anyTangents = false, anyUv = false, anyUv2 = false, anyColors = false, anyWeights = false;
			foreach( CombineInstance ci in combine ) {
				if( ci.mesh == null ) {
					continue;
				}
				anyNormals |= ci.mesh.m_normals.Length > 0;
				anyTangents |= ci.mesh.m_tangents.Length > 0;
				anyUv |= ci.mesh.m_uv.Length > 0;
				anyUv2 |= ci.mesh.m_uv2.Length > 0;
				anyColors |= ci.mesh.m_colors.Length > 0;
				anyWeights |= ci.mesh.m_boneWeights.Length > 0;
			}
			foreach( CombineInstance ci in combine ) {
				Mesh m = ci.mesh;
				if( m == null ) {
					continue;
				}
				int baseVertex = verts.Count;
				int baseBone = poses.Count;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				Matrix4x4 normalMat = useMatrices ? ci.transform.inverse.transpose : Matrix4x4.identity;
				int count = m.m_vertices.Length;
				for( int i = 0; i < count; i++ ) {
					verts.Add( mat.MultiplyPoint3x4( m.m_vertices[i] ) );
					if( anyNormals ) {
						norms.Add( i < m.m_normals.Length ? normalMat.MultiplyVector( m.m_normals[i] ).normalized : Vector3.zero );
					}
					if( anyTangents ) {
						Vector4 t = i < m.m_tangents.Length ? m.m_tangents[i] : Vector4.zero;
						Vector3 td = mat.MultiplyVector( t ).normalized;
						tans.Add( new Vector4( td.x, td.y, td.z, t.w ) );
					}
					if( anyUv ) {
						uvs.Add( i < m.m_uv.Length ? m.m_uv[i] : Vector2.zero );
					}
					if( anyUv2 ) {
						uvs2.Add( i < m.m_uv2.Length ? m.m_uv2[i] : Vector2.zero );
					}
					if( anyColors ) {
						cols.Add( i < m.m_colors.Length ? m.m_colors[i] : Color.white );
					}
					if( anyWeights ) {
						BoneWeight w = i < m.m_boneWeights.Length ? m.m_boneWeights[i] : new BoneWeight();
						w.boneIndex0 += baseBone;
						w.boneIndex1 += baseBone;
						w.boneIndex2 += baseBone;
						w.boneIndex3 += baseBone;
						weights.Add( w );
					}
				}
				poses.AddRange( m.m_bindposes );
				int sub = ci.subMeshIndex;
				int[] src = sub >= 0 && sub < m.m_subMeshes.Count ? m.m_subMeshes[sub] : new int[0];
				int[] moved = new int[src.Length];
				for( int i = 0; i < src.Length; i++ ) {
					moved[i] = src[i] + baseVertex;
				}
				if( mergeSubMeshes ) {
					merged.AddRange( moved );
				}
				else {
					subs.Add( moved );
				}
			}
			if( mergeSubMeshes || subs.Count == 0 ) {
				subs.Clear();
				subs.Add( merged.ToArray() );
			}
			m_vertices = verts.ToArray();
			m_normals = norms.ToArray();
			m_tangents = tans.ToArray();
			m_uv = uvs.ToArray();
			m_uv2 = uvs2.ToArray();
			m_colors = cols.ToArray();
			m_boneWeights = weights.ToArray();
			m_bindposes = poses.ToArray();
			m_subMeshes = subs;
			m_topologies = new List<MeshTopology>();
			for( int i = 0; i < subs.Count; i++ ) {
				m_topologies.Add( MeshTopology.Triangles );
			}
			RecalculateBounds();
		}
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_sharedMesh;
		// The filter that made m_sharedMesh its own copy (a copied component still names the original).
		private MeshFilter m_meshOwner;

		public Mesh sharedMesh
		{
			get { return m_sharedMesh; }
			set
			{
				m_sharedMesh = value;
				m_meshOwner = null;
			}
		}

		// The first read of mesh makes the filter's own copy of the shared mesh, as Unity does.
		public Mesh mesh
		{
			get
			{
				if( !ReferenceEquals( m_meshOwner, this ) ) {
					Mesh copy;
					if( m_sharedMesh != null ) {
						copy = Object.Instantiate( m_sharedMesh );
						copy.name = m_sharedMesh.name + " Instance";
					}
					else {
						copy = new Mesh();
					}
					m_sharedMesh = copy;
					m_meshOwner = this;
				}
				return m_sharedMesh;
			}
			set
			{
				m_sharedMesh = value;
				m_meshOwner = this;
			}
		}
	}
}
