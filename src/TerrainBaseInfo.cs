/*
 * Holds one terrain's parsed parameters and the sizes derived from them. Load parses a single
 * param text into terrain, detail, heightmap and tree prototype parameters, copies the LOD range,
 * and builds the continent rotation from the bunch entry's Euler angles. SetRootNodeInfo then
 * stores the root of the node tree that TerrainSetup builds from this data. The size properties
 * and the displayed LOD depth read these parsed values, so Load must run before any of them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using NTerrain.Param;

[Serializable]
public class TerrainBaseInfo
{
    [SerializeField]
    public string paramFilepath;
    Quaternion _continentLocalQuat;
    public int maxLodLevel;
    public int minLodLevel;
	private bool ignoreIsDispLod = false;

    public TerrainParam terrainParam { get; private set; }
	public DetailParam detailParam { get; private set; }
    public HeightmapParam heightmapParam { get; private set; }
    public TreePrototypeParam treePrototypeParam { get; private set; }
    public NTerrain.Param.TerrainBunchParam.Param bunchInfo { get; private set; }

    /// <summary>
    /// Valid only after SetRootNodeInfo; before that the list is empty and indexing element 0
    /// throws.
    /// </summary>
    public TerrainSetup.TerrainSetupInfo rootSetupInfo
    {
        get { return terrainList[0]; }
    }

    /// <summary>
    /// LOD情報での真のスケールファクタを取得する
    /// </summary>
    public float trueSizeFactor { get { return 1.0f / Mathf.Pow(2, (float)this.minLodLevel); } }

    /// <summary>
    /// A true size multiplies the parsed size by the bunch scale and the param's sizeFactor; the
    /// mesh sizes below divide that same product by EARTH_RADIUS_SCALE_FACTOR.
    /// </summary>
    public float trueSizeX { get { return terrainParam.sizeX * this.bunchInfo.scale * terrainParam.sizeFactor; } }
    public float trueSizeY { get { return terrainParam.sizeY * this.bunchInfo.scale * terrainParam.sizeFactor; } }
    public float trueSizeZ { get { return terrainParam.sizeZ * this.bunchInfo.scale * terrainParam.sizeFactor; } }

    public float meshSizeX { get { return terrainParam.sizeX * this.bunchInfo.scale * terrainParam.sizeFactor / AppConstParam.EARTH_RADIUS_SCALE_FACTOR; } }
    public float meshSizeY { get { return terrainParam.sizeY * this.bunchInfo.scale * terrainParam.sizeFactor / AppConstParam.EARTH_RADIUS_SCALE_FACTOR; } }
    public float meshSizeZ { get { return terrainParam.sizeZ * this.bunchInfo.scale * terrainParam.sizeFactor / AppConstParam.EARTH_RADIUS_SCALE_FACTOR; } }
    public Quaternion continentLocalQuat
    {
        get { return _continentLocalQuat; }
        private set { _continentLocalQuat = value; }
    }

	/// <summary>
	/// While a LOD terrain's assets are still loading, display stops at minLodLevel; once they are
	/// loaded, or for a non-LOD terrain, it uses maxLodLevel.
	/// </summary>
	public int dispMaxLodLevel
	{
            get { return this.IsDispLod() ? this.minLodLevel : this.maxLodLevel; }
	}

    /// <summary>
    /// Once ignoreIsDispLod becomes true, this returns false without querying the terrain database
    /// again. For a LOD terrain the flag is set when the asset for the terrain's priority reports
    /// loaded; for a non-LOD terrain it is set on the first call.
    /// </summary>
    private bool IsDispLod()
	{
		if (this.ignoreIsDispLod)
		{
			return false;
		}

		var terrain = SingletonMonoBehaviour<dbTerrain>.instance.Get(this.terrainParam.terrainName);
		if (SingletonMonoBehaviour<dbTerrain>.instance.IsLod(terrain))
		{
			var result = this.ignoreIsDispLod = SingletonMonoBehaviour<AssetDownloader>.instance.IsAssetLoaded((eLOAD_FILEMAP)terrain.priority);
			return !result;
		}
		else
		{
			this.ignoreIsDispLod = true;
		}
		return false;
	}

    List<TerrainSetup.TerrainSetupInfo> terrainList = new List<TerrainSetup.TerrainSetupInfo>();
    public void Set(string filepath)
    {
        this.paramFilepath = filepath;
    }
    public void Load(string text, NTerrain.Param.TerrainBunchParam.Param bunchParam)
    {
		this.terrainParam = new TerrainParam(text);
		this.detailParam = new DetailParam(text);
        this.heightmapParam = new HeightmapParam(text);
        this.treePrototypeParam = new TreePrototypeParam(text);
        this.maxLodLevel = this.heightmapParam.maxLodLevel;
        this.minLodLevel = this.heightmapParam.minLodLevel;
        // A non-LOD terrain collapses the range to a single level, so the node tree built from it
        // holds only the root.
        if(!SingletonMonoBehaviour<dbTerrain>.instance.IsLod(terrainParam.terrainName))
        {
            this.maxLodLevel = this.minLodLevel;
        }
        this.bunchInfo = bunchParam;

        // In this quaternion product the X/Z tilt is applied first, then the Y rotation.
        this.continentLocalQuat = Quaternion.Euler(0, bunchInfo.euler.y, 0) * Quaternion.Euler(bunchInfo.euler.x, 0, bunchInfo.euler.z);
    }

    /// <summary>
    /// Replaces any earlier root, so rootSetupInfo returns the one passed most recently.
    /// </summary>
    public void SetRootNodeInfo(TerrainSetup.TerrainSetupInfo info)
    {
        this.terrainList.Clear();
        this.terrainList.Add(info);
    }
}
