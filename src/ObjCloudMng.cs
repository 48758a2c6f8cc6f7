/*
 * Gathers cloud map objects while the terrain is active and builds them once in
 * `SetupTerrainCloseCloud`. Only kinds containing "TerrainClose" are kept. Each becomes a
 * `CloudData`, grouped by area id in `dict` and also listed in `dataList`, and each group gets its
 * own instantiated `ObjCloud` prefab. Every frame, `Update` passes a culling offset to every
 * cloud, and `SetActiveAreaID` toggles display for one area or for all areas.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// 雲のマネージャです.
/// </summary>
public class ObjCloudMng : SingletonMonoBehaviour<ObjCloudMng> {

  public bool RECREATE = false;
  private List<CloudData> dataList = new List<CloudData>();
  private List<ObjCloud> cloudList = new List<ObjCloud>();
  private List<objMap> cloudMap = new List<objMap>();
  private bool isInitialized;
  /// <summary>
  /// Maps an area id to its cloud entries; the keys also decide which groups skip culling.
  /// </summary>
  private Dictionary<string, List<CloudData>> dict;

  public void AddCloud(objMap map)
  {
    if (!AppTerrainUtil.IsTerrainActive()) return;
    cloudMap.Add(map);
  }

  void Update()
  {
    if (!isInitialized) return;
    // The offset defaults to -0.5. When the camera distance ratio drops below 0.25, it becomes
    // (0.25 - distRate) × 0.75; for example, 0.05 gives 0.15, so clouds need a dot product above
    // 0.15 to stay visible.
    float offset = -0.5f;
    float distRate = SingletonMonoBehaviour<Scene>.instance.GetCameraDistanceRatio();
    if (distRate < 0.25f)
    {
      offset = (0.25f - distRate) * 0.75f;
    }
    for (int i = 0, max = cloudList.Count; i < max; ++ i) { cloudList[i].CullCheck(offset); }
  }

  public void SetupTerrainCloseCloud()
  {
    if (!AppTerrainUtil.IsTerrainActive()) return;
    // Clouds are built only once; later calls do nothing.
    if (isInitialized) return;
    isInitialized = true;
    CreateClouds();
  }

  void CreateClouds()
  {
    // `DeleteClouds` returns early when no clouds exist, so on the first build it never reaches
    // `dict.Clear` while `dict` is still null.
    DeleteClouds();
    dict = new Dictionary<string, List<CloudData>>();
    if(cloudMap.Count > 0)
    {
      for (int i = cloudMap.Count, j = 0; j < i; ++j)
      {
        var map = cloudMap[j];
        if (map.kind.Contains("TerrainClose"))
        {
          AddCloudData(map);
        }
      }
    }

    GameObject prefab = (GameObject)Resources.Load("Terrain/ObjCloud", typeof(GameObject));
    foreach(var data in dict)
    {
      GameObject g = Instantiate(prefab) as GameObject;
      ObjCloud c = g.GetComponent<ObjCloud>();
      // Groups whose area id contains "global" are never culled.
      if (data.Key.Contains("global"))
      {
        c.CullOff();
      }
      c.Initialize(data.Value);
      cloudList.Add(c);
    }
  }

  void DeleteClouds()
  {
    if (cloudList.Count <= 0) return;
    for (int i = 0; i < cloudList.Count; i++)
    {
      cloudList[i].Delete();
      GameObject.Destroy(cloudList[i]);
      cloudList[i] = null;
    }
    cloudList.Clear();
    dataList.Clear();
    dict.Clear();
  }

  public void SetActiveAreaID(string area, bool active)
  {
    if (dict == null) return;
    if (!string.IsNullOrEmpty(area))
    {
      List<CloudData> data = null;
      // An unknown area changes nothing, and a null or empty area applies the setting to every
      // entry.
      if (dict.TryGetValue(area, out data))
      {
        for (int i = data.Count, j = 0; j < i; ++j)
        {
          data[j].isDisp = active;
        }
      }
    }
    else
    {
      for (int i = dataList.Count, j = 0; j < i; ++j)
      {
        dataList[j].isDisp = active;
      }
    }
  }

  public void ReCreateArea(string area)
  {
  }

  void AddCloudData(objMap map)
  {
    CloudData data = new CloudData();
    data.nwh = map.pos;
    data.rot = map.rot;
    data.isDisp = true;
    // The checks run in order, so a kind containing both "mat2" and "mat4" gets index 1; a kind
    // with none of them gets 0.
    if (map.kind.Contains("mat2"))
    {
      data.matIdx = 1;
    } else if(map.kind.Contains("mat3"))
    {
      data.matIdx = 2;
    } else if (map.kind.Contains("mat4"))
    {
      data.matIdx = 3;
    } else
    {
      data.matIdx = 0;
    }
    data.map = map;
    List<CloudData> clouds = null;
    // Entries with the same area id share one list, and therefore one mesh.
    if(dict.TryGetValue(map.areaid, out clouds))
    {
      clouds.Add(data);
    }
    else
    {
      clouds = new List<CloudData>();
      clouds.Add(data);
      dict.Add(map.areaid, clouds);
    }
    this.dataList.Add(data);
  }

  public class CloudData
  {
    public Vector3 nwh = Vector3.zero;
    public Vector3 rot = Vector3.zero;
    public int matIdx;
    public int areaIdx;
    public bool isDisp;
    public objMap map;
  }
}
