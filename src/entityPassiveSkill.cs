/*
 * Holds one passive skill's master values and turns them into level-scaled numbers, message tags
 * and equip checks for a given equipment category or class.
 */
using UnityEngine;

public class entityPassiveSkill {

	public string id;
	public int	skillOrb;
	public int	skillRank;
	public int content;
	public string effectCategory;
	public float valueRate;
	public float maxLvValueRate;
	public float valueAdd;
	public float maxLvValueAdd;
	/// <summary>
	/// Level used by the parameterless value getters until SetTargetLevel changes it.
	/// </summary>
	public int	targetLevel = 1;
	public eTOLERANCE element;	
	public string skillAction;
	public string expType;
	public int maxLv;
	public int buildupExp;
	public int equipKind;
	public int jobKind;

	public void SetFromRaw (passive_skill_mast_raw raw)
	{
		id = raw.id;
		skillOrb = (int)raw.skillOrb;
		skillRank = (int)raw.skillRank;
		content = (int)raw.content;
		effectCategory = raw.effectCategory;
		// Percentages become fractions here, matching the JSON path, so 80 becomes 0.8.
		valueRate = raw.valueRate / 100f;
		maxLvValueRate = raw.maxLvValueRate / 100f;
		valueAdd = (int)raw.valueAdd;
		maxLvValueAdd = (int)raw.maxLvValueAdd;
		element = (eTOLERANCE)(int)raw.element;
		skillAction = raw.skillAction;
		expType = raw.expType;
		maxLv = (int)raw.maxLv;
		buildupExp = (int)raw.buildupExp;
		equipKind = (int)raw.equipKind;
		jobKind = (int)raw.jobKind;

	}
	public float GetValueAddWithLevel (int lv)
	{		
		return EarthUtil.CalcSkillLevelVal(lv,valueAdd,maxLvValueAdd,maxLv);
	}
	public float GetValueRateWithLevel (int lv)
	{
		return EarthUtil.CalcSkillLevelVal(lv,valueRate,maxLvValueRate,maxLv);
	}
	public bool IsValueAdd ()
	{
		// True only when both the base and the max-level add values are non-zero.
		return ( valueAdd != 0 && maxLvValueAdd !=0);
	}
	public void SetTargetLevel(int lv){
		targetLevel = lv;
	}

	public float GetValueAddWithLevel ()
	{		
		return EarthUtil.CalcSkillLevelVal(targetLevel,valueAdd,maxLvValueAdd,maxLv);
	}
	public float GetValueRateWithLevel ()
	{
		return EarthUtil.CalcSkillLevelVal(targetLevel,valueRate,maxLvValueRate,maxLv);
	}

	public void SetMessageTag (int level)
	{
		//rate値としては 100 とか　80　で dbに登録したので、　/100 して返す時に 100 とか 80　になっている。
		msgMng.instance.InsertMsg("rate",EarthUtil.RoundToInt(GetValueRateWithLevel(level)*100).ToString("F0"));
		// Distance from 100 percent: a rate of 0.8 gives "80" for rate and "20" for rateZero, and
		// a rate of 1.2 also gives "20".
		msgMng.instance.InsertMsg("rateZero",EarthUtil.RoundToInt(Mathf.Abs(GetValueRateWithLevel(level)*100 - 100)).ToString("F0"));
		msgMng.instance.InsertMsg("add",EarthUtil.RoundToInt(GetValueAddWithLevel(level)).ToString("F0"));
		// The element's enum value indexes the message id table directly.
		msgMng.instance.InsertMsg("element",GAMEDEFINE.TOLERANCE_MSG_ID[(int)element]);				

	}
	
	public bool IsAddTrigger(){
		return (content == 103);	// アクティブスキルの追加
	}
	
	public entityTriggerSkill GetAddTriggerSkill(){
		if( IsAddTrigger() == false )							return null;
		if( string.IsNullOrEmpty( skillAction ) == true )	return null;
		
		return dbTriggerSkill.instance.Get( skillAction );
	}
	public bool IsSkillEquip (eEQUIPMENT_CATEGORY cate)
	{
		// Category values start at 1 and map to bit value-1, so category 3 tests mask 4. An
		// equipKind of 0 allows every category, and an equipKind of 5 allows categories 1 and 3.
		int bit = (int)cate - 1;
		if (equipKind == 0) {
			return true;
		}
		
		if ((equipKind & (1 << bit)) != 0) {
			return true;
		}
		return false;
	}

	public bool IsSkillEquip (eCLASS classId)
	{
		
		// Converting to eCLASS and back yields jobKind unchanged, so -1 allows every class and any
		// other value must equal the class exactly.
		if ((int)System.Enum.ToObject (typeof(eCLASS), jobKind) == -1) {
			return true;
		}
		
		return ((int)System.Enum.ToObject (typeof(eCLASS), jobKind) == (int)classId);
	}
}
