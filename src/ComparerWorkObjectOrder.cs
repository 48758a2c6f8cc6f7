/*
 * Orders workObject values for non-generic sorts: nulls first, then higher order_point, then lower
 * battle_index. Two non-null values never compare as 0.
 */
using System.Collections;

using UnityEngine;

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
		workObject workX = (workObject)x;
		workObject workY = (workObject)y;
		int orderDiff = workY.order_point - workX.order_point;
		if (orderDiff != 0)
		{
			return orderDiff;
		}
		if (workX.battle_index < workY.battle_index)
		{
			return -1;
		}
		return 1;
	}
}
