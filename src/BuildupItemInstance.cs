/*
 * Holds an item's ID and level, set at construction or afterwards.
 */
using UnityEngine;

public class BuildupItemInstance
{
	public string id;
	public int level;

	public BuildupItemInstance()
	{ }
	public BuildupItemInstance(string id, int level)
	{
		this.id = id;
		this.level = level;
	}
}
