using System.Collections;

using UnityEngine;

/// <summary>
/// Orders work objects by descending order_point, then ascending battle_index; nulls sort first,
/// and equal indices never return 0.
/// </summary>
public class ComparerWorkObjectOrder : IComparer
{
	public int Compare(object x, object y)
	{
		if (x == null && y == null)
		{
			return 0;
		}
		if (x == null)
		{
			return -1;
		}
		if (y == null)
		{
			return 1;
		}
		workObject workObject = (workObject)x;
		workObject workObject2 = (workObject)y;
		// Subtraction puts higher order_point first; e.g. 5 vs 3 gives -2, so the 5 sorts ahead.
		int num = workObject2.order_point - workObject.order_point;
		if (num != 0)
		{
			return num;
		}
		if (workObject.battle_index < workObject2.battle_index)
		{
			return -1;
		}
		return 1;
	}
}
