/*
 * Describes one terrain chunk: its LOD level, grid position, asset-bundle and heightmap paths, and
 * the part of the root area it covers. Each struct stores that area only as a short index into a
 * static list of rectangles shared by every TerrainInfo. ResetOccupiesRootRectList must fill that
 * list before occupiesRootRect is read or set. The list is a quadtree in unit space, built
 * depth-first down to LOD 4.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//--------
// TerrainInfo
//--------
[Serializable]
public struct TerrainInfo
{
	private string			_directoryPath;
	private string			_countryName;

	/// <summary>
	/// 自身がルートかどうか。abファイルを記録する時に利用する
	/// </summary>
	public bool				isRoot;
	
	//直接取得していいもの
	public short			_lodLevel;
	private short			_posX;
	private short			_posY;

	//詳細を取得する時は「occupiesRootRect」プロパティを使用して。
	private short			_occupiesRootRectIndex;
	/// <summary>
	/// The list is in pre-order: index 0 is the root (0,0,1,1), index 1 its first child quadrant,
	/// index 2 that child's first child, and so on.
	/// </summary>
	private static List< Rect >	s_occupiesRootRectList = new List< Rect >();


	/// <summary>
	/// Uses root.unity3d for a root chunk and bunch.unity3d otherwise, both under the directory
	/// given to setPath.
	/// </summary>
	public string			abFilepath					{ get{ return this.isRoot ? this._directoryPath + "/" + "root.unity3d" : this._directoryPath + "/" + "bunch.unity3d"; } }
	/// <summary>
	/// Null until setPath supplies a directory. The format receives directory, country, LOD level,
	/// posX, posY and the .bytes extension, in that order.
	/// </summary>
	public string			filename					{ get{ return this._directoryPath == null ? null : string.Format(ConstParam.TERRAIN_HEIGHTMAP_FILENAME_FORMAT, this._directoryPath, this._countryName, this.lodLevel, this._posX, this._posY, ".bytes"); } }			// lod0専用
	/// <summary>
	/// The setters cast to short, so values beyond 32767 wrap around.
	/// </summary>
	public int				lodLevel					{ get { return this._lodLevel; } set { this._lodLevel = (short)value; } }
	public int				posX						{ get { return this._posX; } set { this._posX = (short)value; } }
	public int				posY						{ get { return this._posY; } set { this._posY = (short)value; } }
	/// <summary>
	/// The setter stores the index of the first equal rectangle; a rectangle not in the list leaves
	/// the index unchanged. The default index 0 maps to the root rectangle, and the getter throws
	/// while the list is empty.
	/// </summary>
	public Rect				occupiesRootRect			{ get { return TerrainInfo.s_occupiesRootRectList[this._occupiesRootRectIndex]; } set { short	i = 0; for (short count = (short)TerrainInfo.s_occupiesRootRectList.Count; i < count; i++ ) { if (TerrainInfo.s_occupiesRootRectList[i] == value) { this._occupiesRootRectIndex = i; break; } } } }


	//- occupiesRootRect真の値を取得
	public Rect	GetOccupiesRootTrueRect( int offsetLodLevel )
	{
		// Divides every edge by 2^offsetLodLevel. For a covered rect (0.5,0,0.5,0.5) and offset 1,
		// the result is xMin 0.25, xMax 0.5, yMin 0, yMax 0.25. Edges are read from
		// occupiesRootRect, not from the copy being edited, so setting xMin before xMax does not
		// skew the result.
		int	chunkNum		= (int)Mathf.Pow(2, offsetLodLevel);
		Rect	occupiesTrueRootRect	= this.occupiesRootRect;
		occupiesTrueRootRect.xMin	= this.occupiesRootRect.xMin / chunkNum;
		occupiesTrueRootRect.xMax	= this.occupiesRootRect.xMax / chunkNum;
		occupiesTrueRootRect.yMin	= this.occupiesRootRect.yMin / chunkNum;
		occupiesTrueRootRect.yMax	= this.occupiesRootRect.yMax / chunkNum;
		return occupiesTrueRootRect;
	}

	public void setPath(string directoryPath, string countryName)
	{
		this._countryName = countryName;
		this._directoryPath = directoryPath;
	}
	
	//- occupiesRootRectListを作り直す
	public static void	ResetOccupiesRootRectList()
	{
		s_occupiesRootRectList.Clear();

		int	maxLodLevel	= 4;
		SetUpOccupiesRootRectList( new Rect(0, 0, 1, 1), 0, maxLodLevel, TerrainSetup.PlacePosType.ROOT );

		// With maxLodLevel 4 the tree holds 1+4+16+64+256 = 341 rectangles, which equals (4^5 -
		// 1)/3, so the capacity set after filling matches the count.
		int	size	= (int)(((Math.Pow(4, maxLodLevel + 1) - 1) / 3));
		s_occupiesRootRectList.Capacity = size;
	}
	private static void		SetUpOccupiesRootRectList( Rect parentOccRootRect, int nowLod, int lodMax, TerrainSetup.PlacePosType posType )
	{
		Rect	occRootRect		= parentOccRootRect;
		float	widthHalf		= occRootRect.width * 0.5f;
		float	heightHalf		= occRootRect.height * 0.5f;
		Rect	thisOccRootRect		= new Rect();
		switch ( posType )
		{
		case	TerrainSetup.PlacePosType.LEFT_FRONT:	thisOccRootRect	= new Rect(occRootRect.x,             occRootRect.y,              widthHalf,  heightHalf );	break;
		case	TerrainSetup.PlacePosType.LEFT_BACK:	thisOccRootRect	= new Rect(occRootRect.x,             occRootRect.y + heightHalf, widthHalf,  heightHalf );	break;
		case	TerrainSetup.PlacePosType.RIGHT_FRONT:	thisOccRootRect	= new Rect(occRootRect.x + widthHalf, occRootRect.y,              widthHalf,  heightHalf );	break;
		case	TerrainSetup.PlacePosType.RIGHT_BACK:	thisOccRootRect	= new Rect(occRootRect.x + widthHalf, occRootRect.y + heightHalf, widthHalf,  heightHalf );	break;
		case	TerrainSetup.PlacePosType.MAX:
		case	TerrainSetup.PlacePosType.ROOT:
		// ROOT, MAX and any other value ignore the parent and give the whole unit square.
		default:										thisOccRootRect	= new Rect(             0,                           0,                   1,           1 );	break;
		}
		TerrainInfo.s_occupiesRootRectList.Add( thisOccRootRect );

		// Children are added right after their parent, one for each PlacePosType from LEFT_FRONT
		// up to but not including MAX. Each child halves the parent's width and height.
		if ( nowLod < lodMax )
		{
			for ( TerrainSetup.PlacePosType curPosType = TerrainSetup.PlacePosType.LEFT_FRONT; curPosType < TerrainSetup.PlacePosType.MAX; curPosType++ )
			{
				TerrainInfo.SetUpOccupiesRootRectList( thisOccRootRect, nowLod + 1, lodMax, curPosType );
			}
		}
	}
}//public struct TerrainInfo
