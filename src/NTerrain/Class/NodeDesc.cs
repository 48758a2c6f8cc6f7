/*
 * Builds and caches arrays of vertex indices along one edge, or one stretch of an edge, of a
 * square heightmap grid stored row by row, so that neighbouring nodes of different levels can be
 * matched along their shared border. A caller describes two nodes with NodeDesc and calls
 * GetIndices. That call fills a static dictionary and returns only an integer key, and the array
 * is fetched later through GetIndicesFromKeyHash. The dictionary is shared by every caller and is
 * recreated when ResetableUtil's scene-start hook runs, so an earlier key finds nothing until the
 * same edge is computed again.
 */
using UnityEngine;
using System.Collections.Generic;
using NTerrain.Enum;

namespace NTerrain.Class
{
	/// <summary>
	/// Holds a node's level, its grid coordinates at that level and its heightmap side length in
	/// vertices; elsewhere a level difference k means one coarse cell spans 2^k by 2^k finer cells.
	/// </summary>
	public class NodeDesc
	{
		public int level;
		public int gridX;
		public int gridY;
		public int heightmapResolution;

		public NodeDesc(int level, int gridX, int gridY, int heightmapResolution)
		{
			this.level = level;
			this.gridX = gridX;
			this.gridY = gridY;
			this.heightmapResolution = heightmapResolution;
		}
	}

	public class NodeIndices
	{
		//===========================================
		//	変数定義
		//===========================================
		private static Dictionary<int, short[]> dict;

		/// <summary>
		/// The cache dictionary exists only after OnStartScene_Impl has run; until then dict is
		/// null and every NodeIndices lookup throws.
		/// </summary>
		public class ResetableUtil : Resetable
		{
			public override void OnStartScene_Impl()
			{
				dict = null;
				dict = new Dictionary<int, short[]>();
			}

			/// <summary>
			/// Nothing is released at scene end; cached arrays stay reachable until the next scene
			/// start replaces the dictionary.
			/// </summary>
			public override void OnEndScene_Impl()
			{
			}
		}

		/// <summary>
		/// keyHash is the cache key that callers later pass to GetIndicesFromKeyHash.
		/// </summary>
		public class ReturnInfo
		{
			public int keyHash;
			public TerrainNode changeNode;
		}




		/// <summary>
		/// Indexed by the integer value of Direction, so the enum values used must fall within 0 to
		/// 3.
		/// </summary>
		private static readonly string[] DirectionChar = new string[]{"T", "B", "L", "R"};

		//===========================================
		//	プロパティ
		//===========================================
		public static int dictCount { get { return dict.Count; } }

		//===========================================
		//	初期化
		//===========================================
		public NodeIndices()
		{
		}

		//===========================================
		//	メソッド
		//===========================================
		public static short[] GetIndicesFromKeyHash(int keyHash)
		{
			// Returns null instead of throwing when the key is absent, for example after a scene
			// reset has emptied the cache.
			if (dict.ContainsKey(keyHash)) {
				return dict[keyHash];
			}
			return null;
		}

		/// <summary>
		/// Puts the finer node (higher level) in hNode, finds where it sits inside the block
		/// covered by one coarse cell, and caches the matching edge indices for hNode's heightmap.
		/// Equal levels return null and cache nothing. The computed array is discarded here; only
		/// the key is returned.
		/// </summary>
		public static ReturnInfo GetIndices(Direction dir, NodeDesc highNode, NodeDesc lowNode)
		{
			int levelOffset = highNode.level - lowNode.level;
			if (levelOffset == 0) {return null;}

			ReturnInfo retInfo = new ReturnInfo();

			//	レベルは大きい方と小さい方の２つがあるので、それぞれを管理する
			bool isReverse = false;
			NodeDesc hNode = null;
			NodeDesc lNode = null;
			// Example: with levels 1 and 3 passed in that order, levelOffset is -2, so the nodes
			// swap, the offset becomes 2, and isReverse records the swap.
			if (0 <= levelOffset) {
				hNode = highNode;
				lNode = lowNode;
			}
			else {
				hNode = lowNode;
				lNode = highNode;
				isReverse = true;
			}
			levelOffset = hNode.level - lNode.level;
			// With offset 2, offsetGrid is 4, so one coarse cell spans 4 by 4 fine cells; a fine
			// gridX of 6 gives a column of 6 % 4 = 2 inside that span.
			int offsetGrid = (int)Mathf.Pow(2f, (float)levelOffset);
			Vector2 gridPos = GetGridPos(hNode, offsetGrid);

			//	大きいレベルと小さいレベルが隣接しているかどうか
			bool isNearest = false;
			// isNearest is true when the fine node lies inside the coarse node's cell; for Left
			// and Right only the column is compared.
			switch (dir)
			{
			case Direction.Top:
			case Direction.Bottom:
				isNearest =  hNode.gridX / offsetGrid == lNode.gridX &&
					hNode.gridY / offsetGrid == lNode.gridY;
				break;
			case Direction.Left:
			case Direction.Right:
				isNearest = hNode.gridX / offsetGrid == lNode.gridX;
				break;
			}

			if (isNearest) {
				// Inside the coarse cell: the stretch is found with the full two-axis position,
				// and the direction is used as given.
				GetIndices(dir, levelOffset, gridPos, hNode.heightmapResolution);
				retInfo.keyHash = GetKeyHash(dir, levelOffset, gridPos);
			}
			else {
				// For a neighbouring coarse cell, the direction goes through Reverse when the
				// nodes were swapped, and only the coordinate along the shared edge is kept: x for
				// Top and Bottom, y for Left and Right.
				Direction tmpDir = dir;
				if (isReverse) {
					tmpDir = dir.Reverse();
				}

				switch (dir)
				{
				case Direction.Top:
				case Direction.Bottom:
					GetIndices(tmpDir, levelOffset, (int)gridPos.x, hNode.heightmapResolution);
					retInfo.keyHash = GetKeyHash(tmpDir, levelOffset, (int)gridPos.x);
					break;
				case Direction.Left:
				case Direction.Right:
					GetIndices(tmpDir, levelOffset, (int)gridPos.y, hNode.heightmapResolution);
					retInfo.keyHash = GetKeyHash(tmpDir, levelOffset, (int)gridPos.y);
					break;
				}
			}


			return retInfo;
		}

		private static Vector2 GetGridPos(Direction dir, NodeDesc highNode, NodeDesc lowNode)
		{
			int offsetGrid = (int)Mathf.Pow(2f, (float)(highNode.level-lowNode.level));
			return new Vector2(highNode.gridX % offsetGrid,highNode.gridY % offsetGrid);
		}
		/// <summary>
		/// Gives each axis in the range 0 to offsetGrid-1 for non-negative grid coordinates.
		/// </summary>
		private static Vector2 GetGridPos(NodeDesc highNode, int offsetGrid)
		{
			return new Vector2(highNode.gridX % offsetGrid, highNode.gridY % offsetGrid);
		}


		/// <summary>
		/// Uses the row-major layout index = x + y * heightmapResolution. Each sub-block edge spans
		/// sumSize steps, plus one entry so that both corner vertices are included.
		/// </summary>
		private static short[] GetIndices(Direction dir, int levelOffset, Vector2 gridPos, int heightmapResolution)
		{
			//	キャッシュをチェック
			int keyHash = GetKeyHash(dir, levelOffset, gridPos);
			// The cached array itself is returned, so changing it changes it for every user of
			// that key.
			if (dict.ContainsKey(keyHash))
			{return dict[keyHash];}

			//	計算
			int edgeOffs = 1;
			int divGrid = (int)Mathf.Pow(2f, (float)levelOffset);
			int sumSize = (heightmapResolution-edgeOffs)/divGrid;
			// The integer division drops any remainder, so the stretches meet exactly only when
			// resolution-1 divides evenly by divGrid, for example 17 with offsets up to 4.
			short[] ret = new short[sumSize+edgeOffs];
			short startPos = 0;
			short offsPos = 0;
			switch (dir)
			{
			case Direction.Bottom:
				// Example with resolution 17 and levelOffset 1 (sumSize 8, 9 entries): Bottom at
				// (1,0) gives 8 to 16, Right at (1,0) starts at 16 and steps 17 up to 152, and Top
				// at (1,1) starts at 8 + 2*8*17 = 280 and ends at 288.
				startPos = (short)(gridPos.x*sumSize+gridPos.y*sumSize*heightmapResolution);
				offsPos = 1;
				break;
			case Direction.Top:
				startPos = (short)(gridPos.x*sumSize+(gridPos.y+1)*sumSize*heightmapResolution);
				offsPos = 1;
				break;
			case Direction.Left:
				startPos = (short)(gridPos.x*sumSize+(gridPos.y)*sumSize*heightmapResolution);
				offsPos = (short)heightmapResolution;
				break;
			case Direction.Right:
				startPos = (short)((gridPos.x+1)*sumSize+(gridPos.y)*sumSize*heightmapResolution);
				offsPos = (short)heightmapResolution;
				break;
			}
			// Values are cast to short, so they are exact only while the heightmap has no more
			// than 32768 vertices.
			for (int loop = ret.Length, i = 0; i < loop; i++)
			{
				ret[i] = (short)(startPos+offsPos*i);
			}
			// Add cannot meet a duplicate here, because the key was found absent above.
			dict.Add(keyHash, ret);
			return ret;
		}
		/// <summary>
		/// Builds the same kind of array from a single-axis position, but the stretch lies on the
		/// opposite border from dir: Bottom reads the last row, Top the first row, Left the last
		/// column and Right the first column. Example with resolution 17, levelOffset 1 and gridPos
		/// 1: Bottom runs from 8 + 16*17 = 280 to 288, and Right runs from 136 to 272 in steps of
		/// 17.
		/// </summary>
		private static short[] GetIndices(Direction dir, int levelOffset, int gridPos, int heightmapResolution)
		{
			//	キャッシュをチェック
			int keyHash = GetKeyHash(dir, levelOffset, gridPos);

			// For an int, GetHashCode returns the value itself, so this checks the same key that
			// is added below.
			if (dict.ContainsKey(keyHash.GetHashCode()))
			{return dict[keyHash];}

			//	計算
			int edgeOffs = 1;
			int divGrid = (int)Mathf.Pow(2f, (float)levelOffset);
			int sumSize = (heightmapResolution-edgeOffs)/divGrid;
			short[] ret = new short[sumSize+edgeOffs];
			short startPos = 0;
			short offsPos = 0;
			switch (dir)
			{
			case Direction.Bottom:
				startPos = (short)(gridPos*sumSize+(heightmapResolution-edgeOffs)*heightmapResolution);
				offsPos = 1;
				break;
			case Direction.Top:
				startPos = (short)(gridPos*sumSize);
				offsPos = 1;
				break;
			case Direction.Left:
				startPos = (short)(gridPos*sumSize*heightmapResolution + (heightmapResolution-edgeOffs));
				offsPos = (short)heightmapResolution;
				break;
			case Direction.Right:
				startPos = (short)(gridPos*sumSize*heightmapResolution);
				offsPos = (short)heightmapResolution;
				break;
			}
			for (int loop = ret.Length, i = 0; i < loop; i++)
			{
				ret[i] = (short)(startPos+offsPos*i);
			}
			dict.Add(keyHash, ret);
			return ret;
		}

		/// <summary>
		/// Returns full edges (levelOffset 0, so all resolution vertices) through the single-axis
		/// overload. Example with resolution 17: Top without reverse gives the last row, 272 to
		/// 288, and with reverse gives the first row, 0 to 16.
		/// </summary>
		public static short[] GetEdgeIndices(Direction dir, int heightmapResolution, bool reverse)
		{
			if (!reverse) {
				switch (dir) {
				case Direction.Top:
					return GetIndices(Direction.Bottom, 0, 0, heightmapResolution);
				case Direction.Bottom:
					return GetIndices(Direction.Top, 0, 0, heightmapResolution);
				case Direction.Left:
					return GetIndices(Direction.Right, 0, 0, heightmapResolution);
				case Direction.Right:
					return GetIndices(Direction.Left, 0, 0, heightmapResolution);
				}
			}
			else {
				switch (dir)
				{
				case Direction.Top:
					return GetIndices(Direction.Top, 0, 0, heightmapResolution);
				case Direction.Bottom:
					return GetIndices(Direction.Bottom, 0, 0, heightmapResolution);
				case Direction.Left:
					return GetIndices(Direction.Left, 0, 0, heightmapResolution);
				case Direction.Right:
					return GetIndices(Direction.Right, 0, 0, heightmapResolution);
				}
			}
			// Reached only for a Direction value outside the four that are handled.
			return null;
		}


		//===========================================
		//	キャッシュキー
		//===========================================
		private static int GetKeyHash(Direction dir, int levelOffset, Vector2 gridPos)
		{
			return GetKeyString(dir, levelOffset, gridPos).GetHashCode();
		}
		private static int GetKeyHash(Direction dir, int levelOffset, int gridPos)
		{
			return GetKeyString(dir, levelOffset, gridPos).GetHashCode();
		}

		private static string GetKeyString(Direction dir, int levelOffset, Vector2 gridPos)
		{
			// The key is the direction letter, the level offset, a dash and the position. A
			// Vector2 prints inside parentheses, so two-axis keys never equal single-axis keys
			// such as B1-1.
			return DirectionChar[(int)dir] + levelOffset + "-" + gridPos.ToString();
		}
		private static string GetKeyString(Direction dir, int levelOffset, int gridPos)
		{
			return DirectionChar[(int)dir] + levelOffset + "-" + gridPos.ToString();
		}
	}
}
