/*
 * Orders items for placement: nulls sort first, then items whose id is not among the four listed
 * ids come before those that are. Within each group, weapons come before non-weapons, and all
 * other pairs compare equal.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComparerPutItemsOrder : IComparer<infoItem>
{
	public int Compare(infoItem a, infoItem b)
	{
		if (a == null && b == null)
		{
			return 0;
		}
		if (a == null)
		{
			return -1;
		}
		if (b == null)
		{
			return 1;
		}
		string id;
		// When both ids are in the listed set, or neither is, control falls through to the
		// category check below.
		switch (id = a.mItem.id)
		{
		case "ITMG1500":
		case "ITMG1501":
		case "ITMG1502":
		case "ITMG1503":
			switch (b.mItem.id)
			{
			case "ITMG1500":
			case "ITMG1501":
			case "ITMG1502":
			case "ITMG1503":
				break;
			default:
				return 1;
			}
			break;
		default:
			switch (b.mItem.id)
			{
			case "ITMG1500":
			case "ITMG1501":
			case "ITMG1502":
			case "ITMG1503":
				return -1;
			}
			break;
		}
		eITEMCATEGORY h = (eITEMCATEGORY)a.mItem.category;
		eITEMCATEGORY i = (eITEMCATEGORY)b.mItem.category;
		if (h == eITEMCATEGORY.WEAPON && i != eITEMCATEGORY.WEAPON)
		{
			return -1;
		}
		if (h != eITEMCATEGORY.WEAPON && i == eITEMCATEGORY.WEAPON)
		{
			return 1;
		}
		return 0;
	}
}
