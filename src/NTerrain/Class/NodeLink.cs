/*
 * Finds, for one terrain node, each existing node at every displayed level that borders or
 * contains it, and records each pairing by direction. Each pairing also carries a key into the
 * NodeIndices cache for the vertex indices along the shared border. NodeLink.Create walks from the
 * finest displayed level down to the coarsest. At the node's own level or finer it scans the cells
 * along each side, and at coarser levels it picks the containing cell or the coarse neighbour
 * whose border the node touches. Each pair becomes an OnceNodeLink, whose constructor fills the
 * cache, and the links are then grouped into one DirNodeLink per direction.
 */
using UnityEngine;
using System.Collections.Generic;
using NTerrain.Enum;

namespace NTerrain.Class
{
	/// <summary>
	/// Stores only the cache key, so edgeIndices is fetched again on every access and returns null
	/// once the cache has been reset.
	/// </summary>
	public class OnceNodeLink
	{
		public TerrainNode fromNode;
		public TerrainNode toNode;
		private int indicesKeyHash;
		public Direction dir;


		public OnceNodeLink(Direction dir, TerrainNode fromNode, TerrainNode toNode)
		{
			this.fromNode = fromNode;
			this.toNode = toNode;
			this.dir = dir;

			// Each node supplies its own resolution, but NodeIndices builds the edge from the
			// finer node's value only.
			NodeDesc descA = new NodeDesc(fromNode.info.lodLevel, fromNode.info.posX, fromNode.info.posY, fromNode.baseInfo.terrainParam.heightmapChipResolution);
			NodeDesc descB = new NodeDesc(toNode.info.lodLevel, toNode.info.posX, toNode.info.posY, toNode.baseInfo.terrainParam.heightmapChipResolution);
			NodeIndices.ReturnInfo retInfo = NodeIndices.GetIndices(dir, descA, descB);
			// For nodes on the same level no key is returned, so indicesKeyHash keeps its default
			// value and no array was cached for this pair.
			if (retInfo != null) {
				indicesKeyHash = retInfo.keyHash;
			}
		}

		//===========================================
		//	プロパティ
		//===========================================
		public short[] edgeIndices 		{ get { return NodeIndices.GetIndicesFromKeyHash(indicesKeyHash); } }
		/// <summary>
		/// Gives the first and last vertex of the stretch; both properties throw if edgeIndices
		/// returns null.
		/// </summary>
		public int cornerIndexL			{ get { return edgeIndices[0]; } }
		public int cornerIndexR			{ get { return edgeIndices[edgeIndices.Length - 1]; } }
	}

	public class DirNodeLink
	{
		public OnceNodeLink[] nodeLinks;
		public OnceNodeLink[] cornerLinks;

		public DirNodeLink()
		{}

		/// <summary>
		/// Wraps the given array without copying it.
		/// </summary>
		public static DirNodeLink Create(OnceNodeLink[] nodes)
		{
			return new DirNodeLink(){
				nodeLinks = nodes,
			};
		}
	}

	public class NodeLink
	{
		//===========================================
		//	変数定義
		//===========================================
		public Dictionary<Direction, DirNodeLink> dictNodeLinks = new Dictionary<Direction, DirNodeLink>();

		/// <summary>
		/// The three tables are read with the same index i and must stay in the same order:
		/// TABLE_dirs[i] is the side, TABLE_offsetPos[i] the step to the cell on that side, and
		/// TABLE_addOffsetPos[i] the direction of the walk along the shared edge.
		/// </summary>
		static private readonly Vector2[] TABLE_offsetPos = new Vector2[]{
			new Vector2(-1, 0), new Vector2(0, -1), new Vector2(0, 1), new Vector2(1, 0),
		};
		static private readonly Vector2[] TABLE_addOffsetPos = new Vector2[]{
			new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 0), new Vector2(0, 1),
		};
		static private readonly Direction[] TABLE_dirs = new Direction[]{Direction.Left, Direction.Bottom, Direction.Top, Direction.Right};



		//===========================================
		//	メソッド
		//===========================================
		public static NodeLink Create(TerrainRootNode rootNode, NodeDesc desc)
		{
			// Returns null when no node exists at the described position.
			TerrainNode fromNode = rootNode.levelInfo[desc.level].GetNode(desc.gridX, desc.gridY);
			if (fromNode == null) {return null;}

			NodeLink retNodeLink = new NodeLink();

			List<OnceNodeLink> listNodeLink = new List<OnceNodeLink>();
			int linkDirLength = TABLE_dirs.Length;
			int maxLevel = rootNode.baseInfo.dispMaxLodLevel;
			int minLevel = rootNode.baseInfo.minLodLevel;
			int curLevel = 0;
			// Within each direction, links come out ordered from finer levels to coarser ones.
			for (curLevel = maxLevel; curLevel >= minLevel; curLevel--)
			{
				int levelOffset = curLevel - desc.level;
				// At the node's level or finer, each side faces offsetGrid cells of curLevel.
				if (0 <= levelOffset)
				{
					int offsetGrid = (int)Mathf.Pow(2f, (float)levelOffset);
					// Gives the start cell inside the neighbouring block: Left needs that block's
					// last column and Bottom its last row, because those touch the node, while the
					// Top and Right blocks touch it with their first row or column.
					Vector2[] cornerLinkOffsetPoses = new Vector2[]{
						new Vector2(offsetGrid-1, 0), new Vector2(0f, offsetGrid-1), new Vector2(0f, 0), new Vector2(0f, 0),
					};
					for (int i = 0; i < linkDirLength; i++)
					{
						// Example: a level-1 node at (1,1) with curLevel 2 gives offsetGrid 2; for
						// Left, gridPos = (0,1)*2 = (0,2), and the walk visits (1,2) then (1,3),
						// the cells just left of the node's span of x 2 to 3.
						Vector2 gridPos = (new Vector2(desc.gridX, desc.gridY) + TABLE_offsetPos[i]) * offsetGrid;
						// The block origin must lie inside the 2^curLevel-wide grid, so for Top of
						// the same node, gridPos (2,4) is skipped. At the node's own level
						// offsetGrid is 1, and one neighbour per side is tried.
						if (0 <= gridPos.x && gridPos.x < Mathf.Pow(2f, (float)curLevel) &&
							0 <= gridPos.y && gridPos.y < Mathf.Pow(2f, (float)curLevel))
						{
							for (int loop = offsetGrid, j = 0; j < loop; j++)
							{
								Vector2 c = gridPos + cornerLinkOffsetPoses[i] + TABLE_addOffsetPos[i] * j;
								TerrainNode toNode = rootNode.levelInfo[curLevel].GetNode((int)c.x, (int)c.y);
								if (toNode != null) {
									listNodeLink.Add(new OnceNodeLink(TABLE_dirs[i], fromNode, toNode));
								}
							}
						}
					}
				}
				else
				{
					// At a coarser level, integer division gives the coarse cell that contains the
					// node.
					int offsetGrid = (int)Mathf.Pow(2f, (float)Mathf.Abs(levelOffset));
					Vector2 gridPos = new Vector2(fromNode.info.posX / offsetGrid, fromNode.info.posY / offsetGrid);
					// toNode can be null; CreateLink then drops each link that targets it, while
					// links to existing neighbour cells are still made.
					TerrainNode toNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y);

					int isGridLeft = 0;
					int isGridDown = 0;
					// isGridLeft is 1 in the cell's first column, 2 in its last and 0 in between,
					// and isGridDown does the same for rows. With offsetGrid 2 both flags are
					// always non-zero.
					int t = fromNode.info.posX % offsetGrid;
					if (t == 0 || t == offsetGrid-1) {
						isGridLeft = t == 0 ? 1 : 2;
					}
					t = fromNode.info.posY % offsetGrid;
					if (t == 0 || t == offsetGrid-1) {
						isGridDown = t == 0 ? 1 : 2;
					}
					// On a side where the node touches the cell border, the link goes to the
					// neighbouring coarse cell; on the other sides it goes to toNode. Example: a
					// level-2 node at (4,3) with curLevel 1 gives gridPos (2,1), isGridLeft 1 and
					// isGridDown 2, so Left goes to (1,1), Top to (2,2), and Bottom and Right to
					// (2,1).
					if (isGridLeft != 0 && isGridDown != 0) {
						if (isGridLeft == 1 && isGridDown == 1) {
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, toNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							TerrainNode tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y-1);
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x-1, (int)gridPos.y);
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = toNode;
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
						else if (isGridLeft == 1 && isGridDown == 2) {
							TerrainNode tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y+1);
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = toNode;
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x-1, (int)gridPos.y);
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = toNode;
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
						else if (isGridLeft == 2 && isGridDown == 1) {
							TerrainNode tmpNode = toNode;
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y-1);
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = toNode;
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x+1, (int)gridPos.y);
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
						else if (isGridLeft == 2 && isGridDown == 2) {
							TerrainNode tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y+1);
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = toNode;
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = toNode;
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x+1, (int)gridPos.y);
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
					}
					else if (isGridLeft != 0 || isGridDown != 0) {
						if (isGridLeft == 1) {
							TerrainNode tmpNode = toNode;
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = toNode;
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x-1, (int)gridPos.y);
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = toNode;
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
						else if (isGridLeft == 2) {
							TerrainNode tmpNode = toNode;
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = toNode;
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = toNode;
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x+1, (int)gridPos.y);
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
						else if (isGridDown == 1) {
							TerrainNode tmpNode = toNode;
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y-1);
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = toNode;
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = toNode;
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
						else if (isGridDown == 2) {
							TerrainNode tmpNode = rootNode.levelInfo[curLevel].GetNode((int)gridPos.x, (int)gridPos.y+1);
							OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
							if (linkA != null){listNodeLink.Add(linkA);}
							tmpNode = toNode;
							OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
							if (linkB != null){listNodeLink.Add(linkB);}
							tmpNode = toNode;
							OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
							if (linkC != null){listNodeLink.Add(linkC);}
							tmpNode = toNode;
							OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
							if (linkD != null){listNodeLink.Add(linkD);}
						}
					}
					else {
						TerrainNode tmpNode = toNode;
						OnceNodeLink linkA = CreateLink(Direction.Top, fromNode, tmpNode);
						if (linkA != null){listNodeLink.Add(linkA);}
						tmpNode = toNode;
						OnceNodeLink linkB = CreateLink(Direction.Bottom, fromNode, tmpNode);
						if (linkB != null){listNodeLink.Add(linkB);}
						tmpNode = toNode;
						OnceNodeLink linkC = CreateLink(Direction.Left, fromNode, tmpNode);
						if (linkC != null){listNodeLink.Add(linkC);}
						tmpNode = toNode;
						OnceNodeLink linkD = CreateLink(Direction.Right, fromNode, tmpNode);
						if (linkD != null){listNodeLink.Add(linkD);}
					}
				}
			}
			// Every direction gets an entry, holding an empty array when no link was found.
			// FindAll runs at once, so the lambda reads the current i.
			for (int i = 0; i < linkDirLength; i++)
			{
				retNodeLink.dictNodeLinks.Add(TABLE_dirs[i], DirNodeLink.Create(
					listNodeLink.FindAll(x => {return x.dir == TABLE_dirs[i];}).ToArray()));
			}

			return retNodeLink;
		}

		/// <summary>
		/// Returns null when either node is missing, which lets callers skip absent cells;
		/// otherwise the new link computes and caches its edge indices.
		/// </summary>
		private static OnceNodeLink CreateLink(Direction dir, TerrainNode nodeA, TerrainNode nodeB)
		{
			if (nodeA == null || nodeB == null) {return null;}

			TerrainNode fromNode = null;
			TerrainNode toNode = null;
			fromNode = nodeA;
			toNode = nodeB;
			return new OnceNodeLink(dir, fromNode, toNode);
		}
	}
}
