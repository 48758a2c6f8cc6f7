using System;

namespace NTerrain.Enum
{
    /// <summary>
    /// 方向指定定義
    /// </summary>
    public enum Direction
    {
        Top,    // 上
        Bottom, // 下
        Left,   // 左
        Right,  // 右

        /// <summary>
        /// Max counts the directions and can size per-direction arrays; keep it last.
        /// </summary>
        Max,    // 数
    }
}
