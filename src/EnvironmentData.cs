/*
 * Holds fog settings as public inspector fields: colour, exponential density, linear start and end
 * distances, height and near range. Nothing in this code reads them.
 */
using UnityEngine;

public class EnvironmentData : MonoBehaviour
{
    /// <summary>
    /// 遠方の色.
    /// </summary>
    public Color32 FogColor = new Color32(94, 155, 255, 255);
    public float FogDensity = 0.01f;
    public float LinearFogStart = 15.0f;
    public float LinearFogEnd = 55.0f;
    public float FogHeight = 10.0f;

    /// <summary>
    /// この距離から近景の空気霧
    /// </summary>
    public float FogInRange = 10;
}
