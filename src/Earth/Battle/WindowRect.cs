/*
 * Moves a screen position so that a rectangle of a given size, placed around it according to a
 * pivot, stays inside the battle window's edges. Each of the four shifts is worked out from the
 * original position and applied only on the side that overflows.
 */
using UnityEngine;

namespace Earth.Battle
{
	public static class WindowRect
	{
		public static void CalcCropScreenPos(ref Vector3 position, Vector2 size)
		{
			CalcCropScreenPos(ref position, size, UIWidget.Pivot.Center);
		}

		public static void CalcCropScreenPos(ref Vector3 position, Vector2 size, UIWidget.Pivot pivot)
		{
			float windowLeft = euiBattleWindow.WindowLeft;
			float windowRight = euiBattleWindow.WindowRight;
			float windowTop = euiBattleWindow.WindowTop;
			float windowBottom = euiBattleWindow.WindowBottom;
			// Example, centre pivot: size 100 gives halfSize.x 50; with WindowLeft -300 and x -280
			// the left edge is -330, leftShift is 30, and x moves to -250.
			Vector2 halfSize = new Vector2(size.x * 0.5f, size.y * 0.5f);
			Vector2 pivotOffset = CalcPivotOffset(halfSize, pivot);
			float leftShift = windowLeft - (position.x + (0f - halfSize.x) + pivotOffset.x);
			float rightShift = windowRight - (position.x + halfSize.x + pivotOffset.x);
			// Y grows upward here, so a top edge above WindowTop gives a negative shift that moves
			// the rect down.
			float topShift = windowTop - (position.y + halfSize.y + pivotOffset.y);
			float bottomShift = windowBottom - (position.y + (0f - halfSize.y) + pivotOffset.y);
			// All four shifts come from the unmoved position, so a rect wider than the window gets
			// both the left and right shifts added.
			if (leftShift > 0f)
			{
				position.x += leftShift;
			}
			if (rightShift < 0f)
			{
				position.x += rightShift;
			}
			if (topShift < 0f)
			{
				position.y += topShift;
			}
			if (bottomShift > 0f)
			{
				position.y += bottomShift;
			}
		}

		/// <summary>
		/// The offset moves the rect's centre away from position: with a Left pivot it moves left
		/// by half the width, so the rect's left edge is a full width to the left of position;
		/// Center and any corner pivot give no offset.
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
