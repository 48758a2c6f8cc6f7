using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ハイトマップから地形メッシュを作る
/// Builds one tile's grid mesh from its raw height map: one vertex per height map pixel, laid
/// out row by row as the edge index lists of NodeIndices expect, and the triangles split into
/// the four quadrants (upper left, upper right, lower left, lower right) that TerrainNode hides
/// under shown children. Heights are 8 or 16 bit little-endian samples with the sea level at
/// TERRAIN_SEALEVEL_VALUE of the range; the vertex z holds minus the height, as BendVtxPos reads
/// it.
/// </summary>
public class GenerateTerrainMesh
{
	public enum State
	{
		NONE,
		GENERATING,
		FINISH,
	}

	/// <summary>
	/// 生成用の作業領域（複数ノードで使い回す）
	/// </summary>
	public class Work
	{
		public float[] heights;
		public Vector2[] uv;

		public void Prepare(int count)
		{
			if (heights == null || heights.Length < count) heights = new float[count];
			if (uv == null || uv.Length < count) uv = new Vector2[count];
		}
	}

	/// <summary>
	/// 生成結果
	/// </summary>
	public class MeshData
	{
		public Mesh mesh;
		/// <summary>生成時の頂点（継ぎ目の修正で書き換えない元データ）</summary>
		public Vector3[] vertices;
		/// <summary>四分割した三角形（0:左上 1:右上 2:左下 3:右下）</summary>
		public int[][] trianglesArr;
		/// <summary>使用メモリ（バイト）</summary>
		public int size;
	}

	/// <summary>
	/// 解像度毎の頂点変換表をシーン毎に作り直す
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			s_convertTables.Clear();
		}

		public override void OnEndScene_Impl()
		{
			s_convertTables.Clear();
		}
	}

	private static Dictionary<int, int[]> s_convertTables = new Dictionary<int, int[]>();

	private Work work;
	private Vector3[] workVertices;

	public State state { get; private set; }
	public MeshData meshData { get; private set; }
	/// <summary>グリッド番号→頂点番号（頂点の無いグリッドは-1）</summary>
	public int[] indexConvertTable { get; private set; }
	/// <summary>一番多い高さ（頂点のz、地上が負）</summary>
	public float mostOfHeight { get; private set; }

	public GenerateTerrainMesh()
	{
		this.state = State.NONE;
		this.meshData = new MeshData();
	}

	public void Initialize(Work work, Vector3[] workVertices)
	{
		this.work = work;
		this.workVertices = workVertices;
	}

	/// <summary>
	/// メッシュを作る。ownerがあればコルーチンで、無ければその場で作る。
	/// counterTrianglesは四角毎に対角線の向きを逆にするか（nullなら全部同じ向き）
	/// </summary>
	public void Generate(ApplyTerrainDesc desc, TerrainNode node, bool[] counterTriangles, MonoBehaviour owner)
	{
		this.state = State.GENERATING;
		if (owner != null && owner.gameObject.activeInHierarchy)
		{
			owner.StartCoroutine(CoGenerate(desc, node, counterTriangles));
		}
		else
		{
			IEnumerator e = CoGenerate(desc, node, counterTriangles);
			while (e.MoveNext()) { }
		}
	}

	private IEnumerator CoGenerate(ApplyTerrainDesc desc, TerrainNode node, bool[] counterTriangles)
	{
		RawData raw = desc.rawData;
		if (raw == null || raw.data == null || raw.textureWidth < 2 || raw.textureHeight < 2)
		{
			this.state = State.FINISH;
			yield break;
		}

		int vnum = raw.textureWidth;
		int hnum = raw.textureHeight;
		int count = vnum * hnum;

		if (this.work == null) this.work = new Work();
		this.work.Prepare(count);
		Vector3[] vertices = (this.workVertices != null && this.workVertices.Length >= count) ? this.workVertices : new Vector3[count];

		//	高さの取得
		ReadHeights(raw, desc.terrainMaxHeight, this.work.heights);
		yield return null;

		//	頂点の配置
		Vector2 start = Vector2.zero;
		float radius = 0.0f;
		if (node != null)
		{
			TerrainBaseInfo baseInfo = node.baseInfo;
			Rect area = node.info.GetOccupiesRootTrueRect(baseInfo.heightmapParam.offsetLodLevel);
			Vector3 vtxOffset = AppTerrainUtil.GetVtxBaseDegree(baseInfo.meshSizeX, baseInfo.meshSizeZ, baseInfo.heightmapParam.offsetLodLevel, AppTerrainUtil.MeshAnchor.CENTER_MIDDLE);
			start = new Vector2(vtxOffset.x + area.xMin * baseInfo.meshSizeX, vtxOffset.z + area.yMin * baseInfo.meshSizeZ);
			radius = node.rootNode.GetLayerParam().radius * 0.5f;
		}
		Vector2 step = new Vector2(desc.terrainWidth / (vnum - 1), desc.terrainDepth / (hnum - 1));
		float uDiff = 1.0f / (vnum - 1);
		float vDiff = 1.0f / (hnum - 1);

		for (int j = 0; j < hnum; j++)
		{
			for (int i = 0; i < vnum; i++)
			{
				int index = j * vnum + i;
				float x = start.x + step.x * i;
				float z = start.y + step.y * j;
				float vtxHeight = -this.work.heights[index];
				if (node != null)
				{
					vertices[index] = AppTerrainUtil.GetBendMollweideVtxPos(x, z, vtxHeight, radius);
				}
				else
				{
					vertices[index] = new Vector3(x, z, vtxHeight);
				}
				this.work.uv[index] = new Vector2(i * uDiff, j * vDiff);
			}
		}

		//	三角形（四分割）
		int[][] trianglesArr = BuildQuadrantTriangles(vnum, hnum, counterTriangles);
		int triangleCount = 0;
		for (int q = 0; q < 4; q++) triangleCount += trianglesArr[q].Length;
		int[] triangles = new int[triangleCount];
		int copyIndex = 0;
		for (int q = 0; q < 4; q++)
		{
			System.Array.Copy(trianglesArr[q], 0, triangles, copyIndex, trianglesArr[q].Length);
			copyIndex += trianglesArr[q].Length;
		}

		Vector3[] meshVertices = new Vector3[count];
		System.Array.Copy(vertices, meshVertices, count);
		Vector2[] uv = new Vector2[count];
		System.Array.Copy(this.work.uv, uv, count);

		DestroyMesh();
		Mesh mesh = new Mesh();
		mesh.name = "terrain";
		mesh.MarkDynamic();
		mesh.vertices = meshVertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();

		this.meshData.mesh = mesh;
		this.meshData.vertices = meshVertices;
		this.meshData.trianglesArr = trianglesArr;
		// 元頂点 + メッシュ（頂点・法線・UV・三角形）
		this.meshData.size = count * 12 + count * (12 + 12 + 8) + triangleCount * 4;
		this.indexConvertTable = GetConvertTable(count);
		this.mostOfHeight = -GetMostOfHeight(this.work.heights, count);

		this.state = State.FINISH;
	}

	/// <summary>
	/// Heights in mesh units: a 16 bit sample when the data holds two bytes a pixel, else 8 bit.
	/// </summary>
	private static void ReadHeights(RawData raw, float terrainMaxHeight, float[] heights)
	{
		int count = raw.textureWidth * raw.textureHeight;
		bool is16bit = raw.data.Length >= count * 2;
		int maxValue = AppTerrainUtil.GetBitMaxValue(is16bit ? ConstParam.TERRAIN_BIT_NUM : 8);
		float seaLevel = maxValue * ConstParam.TERRAIN_SEALEVEL_VALUE;
		for (int k = 0; k < count; k++)
		{
			int value = 0;
			if (is16bit)
			{
				value = raw.data[k * 2] | (raw.data[k * 2 + 1] << 8);
			}
			else if (k < raw.data.Length)
			{
				value = raw.data[k];
			}
			heights[k] = (value - seaLevel) / maxValue * terrainMaxHeight;
		}
	}

	/// <summary>
	/// The height most vertices share (the smallest of equally common ones).
	/// </summary>
	private static float GetMostOfHeight(float[] heights, int count)
	{
		Dictionary<float, int> histogram = new Dictionary<float, int>();
		float most = 0.0f;
		int mostCount = 0;
		for (int k = 0; k < count; k++)
		{
			int n;
			histogram.TryGetValue(heights[k], out n);
			n++;
			histogram[heights[k]] = n;
			if (n > mostCount || (n == mostCount && heights[k] < most))
			{
				most = heights[k];
				mostCount = n;
			}
		}
		return most;
	}

	/// <summary>
	/// Every grid point has its vertex, so the table is the identity; it is shared per size.
	/// </summary>
	private static int[] GetConvertTable(int count)
	{
		int[] table;
		if (!s_convertTables.TryGetValue(count, out table))
		{
			table = new int[count];
			for (int k = 0; k < count; k++) table[k] = k;
			s_convertTables.Add(count, table);
		}
		return table;
	}

	/// <summary>
	/// Same winding as AppTerrainUtil.GetIndices, each quad going to the quadrant its corner lies in.
	/// </summary>
	private static int[][] BuildQuadrantTriangles(int vnum, int hnum, bool[] counterTriangles)
	{
		int halfX = (vnum - 1) / 2;
		int halfY = (hnum - 1) / 2;
		List<int>[] lists = new List<int>[4];
		for (int q = 0; q < 4; q++) lists[q] = new List<int>();

		for (int j = 0; j < hnum - 1; j++)
		{
			for (int i = 0; i < vnum - 1; i++)
			{
				int idxBase = j * vnum + i;
				int quadrant = (j < halfY ? 0 : 2) + (i < halfX ? 0 : 1);
				List<int> list = lists[quadrant];
				bool counter = counterTriangles != null && (j * (vnum - 1) + i) < counterTriangles.Length && counterTriangles[j * (vnum - 1) + i];
				if (!counter)
				{
					list.Add(idxBase);
					list.Add(idxBase + vnum + 1);
					list.Add(idxBase + 1);

					list.Add(idxBase);
					list.Add(idxBase + vnum);
					list.Add(idxBase + vnum + 1);
				}
				else
				{
					list.Add(idxBase);
					list.Add(idxBase + vnum);
					list.Add(idxBase + 1);

					list.Add(idxBase + 1);
					list.Add(idxBase + vnum);
					list.Add(idxBase + vnum + 1);
				}
			}
		}

		int[][] ret = new int[4][];
		for (int q = 0; q < 4; q++) ret[q] = lists[q].ToArray();
		return ret;
	}

	private void DestroyMesh()
	{
		if (this.meshData.mesh != null)
		{
			Object.Destroy(this.meshData.mesh);
			this.meshData.mesh = null;
		}
	}

	public void Destroy()
	{
		DestroyMesh();
		this.meshData.vertices = null;
		this.meshData.trianglesArr = null;
		this.meshData.size = 0;
		this.indexConvertTable = null;
		this.state = State.NONE;
	}
}
