using UnityEngine;

namespace Earth.Battle
{
	public static class WindowRect
	{
		public static void CalcCropScreenPos(ref Vector3 position, Vector2 size)
		{
			CalcCropScreenPos(ref position, size, UIWidget.Pivot.Center);
		}

		/// <summary>
		/// Shifts position so that a box of the given size, placed with this pivot, stays inside
		/// the battle window. Example: centre x=10, width 40, left edge 0 gives a left side at -10,
		/// so x moves +10 to 20. If the box is wider than the window, the right-edge shift runs
		/// after the left one and wins.
		/// </summary>
		public static void CalcCropScreenPos(ref Vector3 position, Vector2 size, UIWidget.Pivot pivot)
		{
			float windowLeft = euiBattleWindow.WindowLeft;
			float windowRight = euiBattleWindow.WindowRight;
			float windowTop = euiBattleWindow.WindowTop;
			float windowBottom = euiBattleWindow.WindowBottom;
			Vector3 vector = position;
			Vector2 vector2 = new Vector2(size.x * 0.5f, size.y * 0.5f);
			Vector2 vector3 = CalcPivotOffset(vector2, pivot);
			float num = windowLeft - (vector.x + (0f - vector2.x) + vector3.x);
			float num2 = windowRight - (vector.x + vector2.x + vector3.x);
			float num3 = windowTop - (vector.y + vector2.y + vector3.y);
			float num4 = windowBottom - (vector.y + (0f - vector2.y) + vector3.y);
			if (num > 0f)
			{
				position.x += num;
			}
			if (num2 < 0f)
			{
				position.x += num2;
			}
			if (num3 < 0f)
			{
				position.y += num3;
			}
			if (num4 > 0f)
			{
				position.y += num4;
			}
		}

		/// <summary>
		/// Only the four edge pivots get an offset. Corner pivots are treated like Center.
		/// </summary>
		private static Vector2 CalcPivotOffset(Vector2 basePosition, UIWidget.Pivot pivot)
		{
			switch (pivot)
			{
			case UIWidget.Pivot.Left:
				return new Vector2(0f - basePosition.x, 0f);
			case UIWidget.Pivot.Right:
				return new Vector2(basePosition.x, 0f);
			case UIWidget.Pivot.Bottom:
				return new Vector2(0f, 0f - basePosition.y);
			case UIWidget.Pivot.Top:
				return new Vector2(0f, basePosition.y);
			default:
				return Vector2.zero;
			}
		}
	}
}
