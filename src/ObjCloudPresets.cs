/*
 * Holds the cloud colors, named presets and area-to-index table that the cloud objects read.
 * `GetPreset` looks a preset up by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjCloudPresets : SingletonMonoBehaviour<ObjCloudPresets>
{
  public Color[]    cloudColor0 = new Color[] { new Color(1f, 1f, 1f), new Color(0.5f, 0.5f, 0.5f)};
	public Color[]    cloudColor1 = new Color[] { new Color(0.7294118f, 0.9098039f, 1f), new Color(0f, 0f, 0f)};
  
  public List<objUnit_cloud.CloudPreset> presets;

  public List<AreaColor> areaColors;

  [System.Serializable]
  public class AreaColor
  {
    public string   areaId;
    public int      index;
  }

  /// <summary>
  /// A matching name returns a new preset built from that entry's name, count and param. No match
  /// returns the first preset itself, and an empty list throws.
  /// </summary>
  public objUnit_cloud.CloudPreset GetPreset(string prName)
  {
    for (int i = 0; i < presets.Count; ++i ) {
      
      if (presets[i].presetName == prName) {

        return new objUnit_cloud.CloudPreset(prName, presets[i].count, presets[i].param);
      }
    }
    
    //見つからなかったら最初の設定を返す.
    return presets[0];
  }

}
