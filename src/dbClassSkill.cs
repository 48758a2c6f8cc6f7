/*
 * Keeps per-class skill unlock rows, grouped by eCLASS in the order they are loaded from JSON or
 * MessagePack. GetTSkills and GetPSkills turn an experience value into a level and rebirth count
 * through dbLevel. They then walk that class's rows to find which trigger or passive skills are
 * unlocked, one per skill index. Neither loader clears the cache, so loading twice appends every
 * row again.
 */
using System.Collections.Generic;					// List<>
using System.IO;

// ==============================
//! entity
// ==============================
public class entityClassSkillMast {
	public eCLASS classid;		//!< クラスID
	public byte rebirth;		//!< 転生数
	public byte level;			//!< 必要レベル
	public byte tSkillIndex;	//!< 他国から参照したい時、string型のリストだとどうしていいかわからないので。
	public string tSkill;		//!< トリガースキル （複合あり）
	public byte tLevel;			//!< 発動確率		（複合あり）
	public byte pSkillIndex;	//!< 他国から参照したい時、string型のリストだとどうしていいかわからないので。
	public string pSkill;		//!< パッシブスキル （複合あり）
	public byte pLevel;			//!< 強化効果率		（複合あり）
	public string skillLabel;	//!< スキルラベル
	
	public entityClassSkillMast() {}

	public void SetFromRaw(class_skill_mast_raw raw){
		// Narrows the raw values with byte casts, matching the JSON path's GetByte reads.
		this.classid	= (eCLASS)(int)raw.classId;
		this.rebirth	= (byte)raw.rebirth;
		this.level		= (byte)raw.level;
		this.tSkillIndex= (byte)raw.skillTrigger1Id;
		this.tSkill		= raw.skillTrigger1;
		this.tLevel		= (byte)raw.tLevel1;
		this.pSkillIndex= (byte)raw.skillPassive1Id;
		this.pSkill		= raw.skillPassive1;
		this.pLevel		= (byte)raw.pLevel1;
		this.skillLabel	= raw.skillLabel;
	}
}

// ==============================
//! dbManager
// ==============================
public class dbClassSkillMast : SingletonMonoBehaviour<dbClassSkillMast> {
	Dictionary<eCLASS, List<entityClassSkillMast>> m_cache;

	protected override void Awake(){
		base.Awake();
		m_cache = new Dictionary<eCLASS, List<entityClassSkillMast>>();
	}
	
	// ------------------------------------
	// Json読込
	public bool LoadCache(string filename){

		string path = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);
		TextReader reader = new TextReader(path, filename);
		if (reader.Exist()) {
			AddFromJson(reader.text);
			return true;
		}
		return false;
	}
	// ------------------------------------

	private void AddFromJson(string text){

		List<object> list = MiniJSON.Json.Deserialize(text) as List<object>;
		int cnt = list.Count;
		for(int i = 0; i < cnt; i++)
		{
			Dictionary<string, System.Object> dict = list[i] as Dictionary<string, System.Object>;
			entityClassSkillMast entity = new entityClassSkillMast();

			entity.classid		= (eCLASS)dbUtil.GetInt(dict, "classId");
			entity.rebirth		= dbUtil.GetByte(dict, "rebirth");
			// Passes 1 as the fallback for a missing level.
			entity.level		= dbUtil.GetByte(dict, "level", 1);

			// Only slot 1 is read: tNum and pNum stay 0, giving the keys skillTrigger1Id,
			// skillTrigger1 and tLevel1, plus the matching passive keys.
			int tNum	= 0;
			entity.tSkillIndex	= dbUtil.GetByte(dict, "skillTrigger" + (tNum + 1).ToString() +"Id");
			entity.tSkill		= dbUtil.GetString(dict, "skillTrigger" + (tNum + 1).ToString());
			entity.tLevel		= dbUtil.GetByte(dict, "tLevel" + (tNum + 1).ToString());

			int	pNum	= 0;
			entity.pSkillIndex	= dbUtil.GetByte(dict, "skillPassive" + (pNum + 1).ToString() +"Id");
			entity.pSkill		= dbUtil.GetString(dict, "skillPassive" + (pNum + 1).ToString());
			entity.pLevel		= dbUtil.GetByte(dict, "pLevel" + (pNum + 1).ToString());
			entity.skillLabel	= dbUtil.GetString(dict, "skillLabel");

			Add(entity );
		}
	}
	// ------------------------------------
	
	public bool LoadMessagePack(string filename){
		
		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);
		if(cacheReader.Exist()){
			AddFromMsgPack(cacheReader.GetAllBytes());
			cacheReader.Terminate();
			return true;
		}
		cacheReader.Terminate();
		return false;
	}
	
	private void AddFromMsgPack(byte[] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		class_skill_mast_raw[] rawArray = packer.Unpack<class_skill_mast_raw[]>(bytes);
		
		for(int i = 0, iMax = rawArray.Length; i < iMax; i++){
			entityClassSkillMast entity = new entityClassSkillMast();
			entity.SetFromRaw(rawArray[i]);
			Add(entity );
		}
	}
	// ------------------------------------
	public void Add(entityClassSkillMast entity)
	{
		// Creates the class list the first time a class appears, then appends; rows are never
		// deduplicated.
		if (m_cache.ContainsKey (entity.classid))
		{
			m_cache [entity.classid].Add (entity);
		}
		else
		{
			m_cache.Add (entity.classid, new List<entityClassSkillMast> ());
			m_cache [entity.classid].Add (entity);
		}
	}
	
	// ------------------------------------

	public Dictionary<int,entityClassSkillMast> GetTSkills(eCLASS classid, int exp){
		
		Dictionary<int,entityClassSkillMast> tDict = new Dictionary<int,entityClassSkillMast>();
		List<entityClassSkillMast> list;
		// Resolved before the class check, so dbLevel is queried even when the class has no rows.
		entityLevel entityLevel = dbLevel.instance.GetLevel(classid, exp);

		if (m_cache.ContainsKey (classid))
		{
			list = m_cache[classid];
		}
		else
		{
			return tDict;
		}
		
		// Later unlocked rows overwrite earlier ones with the same tSkillIndex. The loop stops at
		// the first row whose level or rebirth requirement is not met, so rows must be ordered by
		// rising requirement. Example: rows (rebirth 0, level 1, index 0), (0, 5, index 0) and (0,
		// 10, index 1) at level 7 and rebirth 0 give {0: second row}, and the third row ends the
		// scan.
		foreach (entityClassSkillMast entity in list)
		{
			if (entityLevel.level >= entity.level && entityLevel.rebirth >= entity.rebirth)
			{
				if (!string.IsNullOrEmpty(entity.tSkill))
				{
					if (tDict.ContainsKey(entity.tSkillIndex))
					{
						tDict[entity.tSkillIndex] = entity;
					}
					else
					{
						tDict.Add(entity.tSkillIndex, entity);
					}
				}
			}else {
				break;
			}
		}
		return tDict;
	}

	public Dictionary<int,entityClassSkillMast> GetPSkills(eCLASS classid, int exp){
		Dictionary<int,entityClassSkillMast> pDict = new Dictionary<int,entityClassSkillMast>();
		List<entityClassSkillMast> list;
		entityLevel entityLevel = dbLevel.instance.GetLevel(classid, exp);
		if (m_cache.ContainsKey (classid))
		{
			list = m_cache[classid];
		}
		else
		{
			return pDict;
		}
		// Same walk as GetTSkills, but keyed by pSkillIndex and limited to rows with a passive
		// skill; rows with an empty pSkill still count toward the early stop.
		foreach (entityClassSkillMast entity in list)
		{
			if (entityLevel.level >= entity.level && entityLevel.rebirth >= entity.rebirth)
			{
				if (!string.IsNullOrEmpty(entity.pSkill))
				{
					if (pDict.ContainsKey(entity.pSkillIndex))
					{
						pDict[entity.pSkillIndex] = entity;
					}
					else
					{
						pDict.Add(entity.pSkillIndex, entity);
					}
				}
			}else {
				break;
			}
		}
		return pDict;
	}
	
	public List<entityClassSkillMast> GetEntitiesFromClassId(eCLASS classId)
	{
		// Returns the cached list itself, so changes the caller makes alter the cache; returns
		// null for an unknown class.
		if (!m_cache.ContainsKey(classId)) return null;
		return m_cache[classId];
	}
	
	public entityClassSkillMast GetEntityFromClassLevel(eCLASS classId, int rebirth, int level)
	{
		if (!m_cache.ContainsKey(classId)) return null;
		int iMax = m_cache[classId].Count;
		// Linear scan that returns the first row with exactly this level and rebirth, or null when
		// no row matches.
		for (int i = 0; i < iMax; i++)
		{
			if (m_cache[classId][i].level == level && m_cache[classId][i].rebirth == rebirth)
			{
				return m_cache[classId][i];
			}
		}
		return null;
	}
}
