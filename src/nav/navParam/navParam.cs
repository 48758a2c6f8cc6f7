/*
 * Declares enums for transport kinds and terrain kinds; members take implicit values from zero, so
 * Walk and Plain are 0.
 */
namespace nav.navParam
{
    /// <summary>
    /// 移動手段の種別定義
    /// </summary>
    public enum TransferType
    {
        Walk,
        Horse,
        Boat,
        Skyship,
    }
    /// <summary>
    /// 地形の種別定義
    /// </summary>
    public enum GroundType
    {
        Plain,
        Forest,
        Wilderness,
        Desert,
        Mountain,
        Snow,
        Marsh,
        Lava,
        Sea,
    }
}
