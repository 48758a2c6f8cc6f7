/*
 * Maps each of the four directions to its opposite, so edge code can address the matching side of
 * the neighbouring node.
 */
using NTerrain.Enum;
using NTerrain.Class;

namespace NTerrain.Enum
{
	public static class DirectionUtil
	{
		public static Direction Reverse(this Direction dir)
		{
			switch (dir)
			{
				case Direction.Top:
					return Direction.Bottom;
				case Direction.Bottom:
					return Direction.Top;
				case Direction.Left:
					return Direction.Right;
				case Direction.Right:
					return Direction.Left;
				// Any value outside the four named directions falls back to Top.
				default:
					return Direction.Top;
			}
		}
	}
}
