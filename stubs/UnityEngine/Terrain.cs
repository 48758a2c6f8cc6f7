// Stand-in for the Unity engine: terrain data (TerrainData, TreeInstance, TreePrototype, DetailPrototype).
// The data holds its heights and detail layers; nothing is drawn.
namespace UnityEngine
{
	/// <summary>
	/// TerrainData keeps its heights as a square float grid sized by heightmapResolution, and one
	/// int grid per detail prototype that is allocated on the first SetDetailLayer for that layer.
	/// Replacing the prototypes or the detail resolution discards every detail grid, and each block
	/// read or write skips cells outside its grid.
	/// </summary>
	public struct TreeInstance
	{
		public Vector3 position { get; set; }
		public float widthScale { get; set; }
		public float heightScale { get; set; }
		public float rotation { get; set; }
		public Color32 color { get; set; }
		public Color32 lightmapColor { get; set; }
		public int prototypeIndex { get; set; }
	}

	public sealed class TreePrototype
	{
		public GameObject prefab { get; set; }
		public float bendFactor { get; set; }
	}

	public enum DetailRenderMode
	{
		GrassBillboard = 0,
		VertexLit = 1,
		Grass = 2,
	}

	public sealed class DetailPrototype
	{
		public GameObject prototype { get; set; }
		public Texture2D prototypeTexture { get; set; }
		public float minWidth { get; set; } = 1f;
		public float maxWidth { get; set; } = 2f;
		public float minHeight { get; set; } = 1f;
		public float maxHeight { get; set; } = 2f;
		public Color healthyColor { get; set; } = Color.white;
		public Color dryColor { get; set; } = Color.white;
		public DetailRenderMode renderMode { get; set; } = DetailRenderMode.Grass;
		public bool usePrototypeMesh { get; set; }
	}

	public sealed class TerrainData : Object
	{
		private int m_heightmapResolution = 33;
		private float[,] m_heights = new float[33, 33];
		private int m_detailResolution = 1024;
		private int[][,] m_details = new int[0][,];
		private DetailPrototype[] m_detailPrototypes = new DetailPrototype[0];

		public Vector3 size { get; set; } = new Vector3( 2000f, 600f, 2000f );
		public TreeInstance[] treeInstances { get; set; } = new TreeInstance[0];
		public TreePrototype[] treePrototypes { get; set; } = new TreePrototype[0];

		public int heightmapResolution
		{
			get { return m_heightmapResolution; }
			set
			{
				// Any value of at least 1 is kept here, unlike Unity, which clamps the resolution
				// to one of 33, 65, 129, 257, 513, 1025, 2049 or 4097.
				m_heightmapResolution = Mathf.Max( 1, value );
				m_heights = new float[m_heightmapResolution, m_heightmapResolution];
			}
		}

		public int heightmapWidth { get { return m_heightmapResolution; } }
		public int heightmapHeight { get { return m_heightmapResolution; } }

		public int detailResolution { get { return m_detailResolution; } }
		public int detailWidth { get { return m_detailResolution; } }
		public int detailHeight { get { return m_detailResolution; } }

		public void SetDetailResolution( int detailResolution, int resolutionPerPatch )
		{
			m_detailResolution = Mathf.Max( 0, detailResolution );
			m_details = new int[m_detailPrototypes.Length][,];
		}

		public DetailPrototype[] detailPrototypes
		{
			get { return (DetailPrototype[])m_detailPrototypes.Clone(); }
			set
			{
				m_detailPrototypes = value != null ? (DetailPrototype[])value.Clone() : new DetailPrototype[0];
				m_details = new int[m_detailPrototypes.Length][,];
			}
		}

		// heights[y, x] of the block from (xBase, yBase), 0..1 of size.y.
		public float[,] GetHeights( int xBase, int yBase, int width, int height )
		{
			// Cells outside the heightmap stay 0 here, unlike Unity, which throws for a block that
			// reaches out of bounds.
			float[,] res = new float[height, width];
			for( int y = 0; y < height; y++ ) {
				for( int x = 0; x < width; x++ ) {
					int sx = xBase + x;
					int sy = yBase + y;
					if( sx >= 0 && sy >= 0 && sx < m_heightmapResolution && sy < m_heightmapResolution ) {
						res[y, x] = m_heights[sy, sx];
					}
				}
			}
			return res;
		}

		public void SetHeights( int xBase, int yBase, float[,] heights )
		{
			int height = heights.GetLength( 0 );
			int width = heights.GetLength( 1 );
			for( int y = 0; y < height; y++ ) {
				for( int x = 0; x < width; x++ ) {
					int sx = xBase + x;
					int sy = yBase + y;
					if( sx >= 0 && sy >= 0 && sx < m_heightmapResolution && sy < m_heightmapResolution ) {
						m_heights[sy, sx] = heights[y, x];
					}
				}
			}
		}

		public float GetHeight( int x, int y )
		{
			x = Mathf.Clamp( x, 0, m_heightmapResolution - 1 );
			y = Mathf.Clamp( y, 0, m_heightmapResolution - 1 );
			return m_heights[y, x] * size.y;
		}

		// The detail densities [y, x] of one layer in the block from (xBase, yBase).
		public int[,] GetDetailLayer( int xBase, int yBase, int width, int height, int layer )
		{
			int[,] res = new int[height, width];
			if( layer < 0 || layer >= m_details.Length || m_details[layer] == null ) {
				return res;
			}
			int[,] src = m_details[layer];
			for( int y = 0; y < height; y++ ) {
				for( int x = 0; x < width; x++ ) {
					int sx = xBase + x;
					int sy = yBase + y;
					if( sx >= 0 && sy >= 0 && sx < m_detailResolution && sy < m_detailResolution ) {
						res[y, x] = src[sy, sx];
					}
				}
			}
			return res;
		}

		public void SetDetailLayer( int xBase, int yBase, int layer, int[,] details )
		{
			if( layer < 0 || layer >= m_details.Length ) {
				return;
			}
			if( m_details[layer] == null ) {
				m_details[layer] = new int[m_detailResolution, m_detailResolution];
			}
			int[,] dst = m_details[layer];
			int height = details.GetLength( 0 );
			int width = details.GetLength( 1 );
			for( int y = 0; y < height; y++ ) {
				for( int x = 0; x < width; x++ ) {
					int sx = xBase + x;
					int sy = yBase + y;
					if( sx >= 0 && sy >= 0 && sx < m_detailResolution && sy < m_detailResolution ) {
						dst[sy, sx] = details[y, x];
					}
				}
			}
		}
	}
}
