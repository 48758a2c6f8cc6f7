using UnityEngine;
/// <summary>
/// Main point of world of nova
/// 
/// 全天球描画用のメインのらいと
/// 天球上での3D座標を中央に持ってくるためのTransform
/// </summary>
public class NWithinTheBounds
{
    /// <summary>
    /// Holds the Transform that brings the sphere position to the centre.
    /// </summary>
    public Transform transform;
    public NWithinTheBounds()
    {
    }
}
