/*
 * Extends a buildup item with a custom flag and a unique ID, and can copy itself into a separate
 * instance.
 */
using UnityEngine;

public class SkillInstance : BuildupItemInstance
{
	public bool isCustom;
	public long uniqueId;	//ユニークデータスキルカスタムの場合に生成したインスタンスにつけるID

	public SkillInstance(string id, int level, bool isCustom, long uniqueId = 0) : base(id, level)
	{
		this.isCustom = isCustom;
		this.uniqueId = uniqueId;
	}

	public SkillInstance Duplicate()
	{
		return new SkillInstance(id,level, isCustom, uniqueId);
	}
}
