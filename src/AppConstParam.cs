/*
 * Gives the Earth radius of the terrain layer now in use, falling back to ConstParam.EARTH_RADIUS
 * (100) while no layer exists. EARTH_LATEST_RADIUS_CACHE holds a snapshot that
 * AppTerrainUtil.CacheLatestRadius refreshes and ResetableUtil restores at scene start.
 */
using UnityEngine;

public static class AppConstParam
{
	/// <summary>
	/// Mesh bending, raycasts and draw distances read this snapshot rather than the live value, so
	/// they stay consistent until the next CacheLatestRadius call.
	/// </summary>
	public static float EARTH_LATEST_RADIUS_CACHE = ConstParam.EARTH_RADIUS;

    public static float EARTH_LATEST_RADIUS
    {
        get
        { 
            return latestTerrainLayer != null ? latestTerrainLayer.radius : ConstParam.EARTH_RADIUS; 
        }
    }

    public static float EARTH_RADIUS_SCALE_FACTOR
	{
		get
		{
            // A cached radius of 150 gives 150 / 100 = 1.5.
            return EARTH_LATEST_RADIUS_CACHE / ConstParam.EARTH_RADIUS;
		}
	}

    private static NTerrain.Param.TerrainLayerParam.Param latestTerrainLayer
    {
        get
        {
            // テライヤーの状態によっては未生成も起こりえる(とくに初期化直後)
            return SingletonMonoBehaviour<TerrainUpdater>.instance.layer != null ? SingletonMonoBehaviour<TerrainUpdater>.instance.layer.nowLayerParam : null; 
        }
    }

    public class ResetableUtil : Resetable
    {
        public override void OnStartScene_Impl()
        {
            AppConstParam.EARTH_LATEST_RADIUS_CACHE = ConstParam.EARTH_RADIUS;
        }

        public override void OnEndScene_Impl()
        {
        }
    }
}
