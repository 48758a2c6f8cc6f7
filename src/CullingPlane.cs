using UnityEngine;

/// <summary>
/// 地形の裏側カリング用の平面
/// The plane faces out from the planet centre through the target point and sits distance along
/// that direction from it (negative: toward the centre). Points on the outer side are kept.
/// Until the first UpdatePlane every point counts as kept.
/// </summary>
public class CullingPlane
{
	private Plane plane;
	private bool isValid = false;

	public void UpdatePlane(Vector3 targetPos, float distance)
	{
		if (targetPos == Vector3.zero)
		{
			isValid = false;
			return;
		}
		Vector3 normal = targetPos.normalized;
		plane = new Plane(normal, targetPos + normal * distance);
		isValid = true;
	}

	public bool SameSide(Vector3 globalPosition)
	{
		if (!isValid)
		{
			return true;
		}
		return plane.GetSide(globalPosition);
	}
}
