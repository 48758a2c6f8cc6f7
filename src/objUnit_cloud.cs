/*
 * Holds serializable cloud layout presets, each with a name and an array of per-cloud offset, size
 * and alpha values.
 */
using UnityEngine;

public class objUnit_cloud : objUnitExtension
{
	[System.Serializable]
	public class CloudPreset
	{
		public string presetName = "default";

		public int count;

		public objUnit_cloud.CloudParam[] param;

		public CloudPreset(string in_name, int cnt, objUnit_cloud.CloudParam[] p)
		{
			this.presetName = in_name;
			// SetCount allocates the array with defaults of 14 by 10 at full alpha. SetParams then
			// overwrites the first count entries from p, so p needs at least count elements.
			this.SetCount(cnt);
			this.SetParams(p);
		}

		private void SetCount(int cnt)
		{
			this.count = cnt;
			this.param = new objUnit_cloud.CloudParam[this.count];
			for (int i = 0; i < this.count; i++)
			{
				this.param[i].offsetNWH = Vector3.zero;
				this.param[i].width = 14f;
				this.param[i].height = 10f;
				this.param[i].alpha = 1f;
			}
		}

		private void SetParams(objUnit_cloud.CloudParam[] p)
		{
			for (int i = 0; i < this.count; i++)
			{
				this.param[i] = p[i];
			}
		}
	}

	[System.Serializable]
	public struct CloudParam
	{
		public Vector3 offsetNWH;

		public float width;

		public float height;

		public float alpha;
	}
}
