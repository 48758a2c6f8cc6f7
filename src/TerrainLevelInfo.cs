/*
 * Holds one LOD level's terrain nodes in a square grid with 2^level cells per side, so level 3
 * gives 8x8. Add stores each node at its own posX/posY cell. GetInfo and GetNode return null for
 * coordinates outside the grid or for empty cells.
 */
using UnityEngine;

/// <summary>
/// TERRAIN情報を保持するクラス
/// </summary>

[System.Serializable]
public class TerrainLevelInfo
{
    public class NodeInfo
    {
        public TerrainNode node;
        public NodeInfo( TerrainNode node ){
            this.node = node;
        }
    }

    public int level;

    public float terrainWidth;          // 内部で入力として使っている、最大地形幅
    public float terrainLength;         // 内部で入力として使っている、最大地形奥行き
    public float terrainTrueWidth;      // 実際のテレイン地形幅
    public float terrainTrueLength;     // 実際のテレイン地形奥行

    public NodeInfo[,] nodeArr;

    public TerrainLevelInfo( int lodLevel ){
        level = lodLevel;
        // Mathf.Pow returns a float that is cast to int; level 0 gives a 1x1 grid.
        nodeArr = new NodeInfo[(int)Mathf.Pow(2,level),(int)Mathf.Pow(2,level)];
    }

    public void Add( TerrainNode node ){
        if( node != null ){
            // There is no range check here, unlike GetInfo, so posX and posY must already lie
            // inside the grid. A second node with the same coordinates replaces the first.
            nodeArr[node.info.posX, node.info.posY] = new NodeInfo( node );
        }
    }

    /// <summary>
    /// Does the same bounds check as GetInfo, then unwraps the NodeInfo, so an empty cell and an
    /// outside coordinate both give null.
    /// </summary>
    public TerrainNode GetNode( int x, int y ){
        if( x<0 || NodeArrayXMax<=x || y<0 || NodeArrayYMax<=y )
        {
            return null;
        }
        var info = GetInfo( x, y );
        if( info==null ){
            return null;
        }
        return info.node;
    }

    public NodeInfo GetInfo( int x, int y ){
        if( x<0 || NodeArrayXMax<=x || y<0 || NodeArrayYMax<=y )
        {
            return null;
        }
        return nodeArr[x,y];
    }

    public int NodeArrayXMax{ get{ return nodeArr.GetLength(0); } }

    public int NodeArrayYMax{ get{ return nodeArr.GetLength(1); } }

    public int gridNumOfRendering;
}
