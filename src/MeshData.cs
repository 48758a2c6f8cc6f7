using UnityEngine;

public class MeshData
{
	public Vector3[] vertices = null;
	public int[] triangles = null;
	public Vector2[] uvs = null;

	public MeshData(){}

	/// <summary>
	/// Sizes uvs by vertex count and triangles by (n-2)*3, e.g. 6 vertices give 6 uvs
	/// and 12 triangle indices.
	/// </summary>
	public MeshData(int vtxNum)
	{
		this.vertices = new Vector3[vtxNum];
		this.triangles = new int[(vtxNum-2) * 3];
		this.uvs = new Vector2[vtxNum];
	}

	/// <summary>
	/// 各座標値の加算
	/// </summary>
	/// <param name="v"></param>
	public void AddPosition(Vector3 v)
	{
		Vector3[] vertices = this.vertices;
		int vertCount = vertices.Length;
		for( int i = 0 ; i < vertCount ; ++i )
		{
			vertices[i] = vertices[i] + v;
		}
	}

	public void ApplyToMesh(ref Mesh m)
	{
		if (m != null) {
			m.vertices = this.vertices;
			m.triangles= this.triangles;
			m.uv = this.uvs;
			// Bounds and normals are recomputed after every replacement so culling and lighting
			// follow the new vertices.
			m.RecalculateBounds();
			m.RecalculateNormals();
		}
	}
}
