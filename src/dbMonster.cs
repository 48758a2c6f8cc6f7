/*
 * Holds the monster master table in memory, keyed by monster ID, and fills it from either a JSON
 * cache file or a MessagePack cache file. LoadCache parses JSON rows into entityMonster objects
 * field by field. LoadMessagePack instead clears the table and lets entityMonster.SetFromRaw copy
 * each unpacked row. Both paths end in Add, which overwrites any entry with the same ID. Awake
 * empties the table, and lookups by monster ID or kind ID read the same dictionary that dict and
 * the parameterless Get hand out directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class dbMonster : SingletonMonoBehaviour<dbMonster>
{
	/// <summary>
	/// This is the single store behind every lookup; dict and the parameterless Get return this
	/// same object, so changes made through them change the table itself.
	/// </summary>
	private Dictionary<string, entityMonster> m_cache = new Dictionary<string, entityMonster>();

	public Dictionary<string, entityMonster> dict { get { return m_cache; } }

	/**
	 * クリア.
	 */
	public void Clear()
	{
		m_cache.Clear();
	}

	/** 初期化 */
	protected override void Awake()
	{
		base.Awake();
		this.Clear();
	}

	public bool Is(string id)
	{
		return m_cache.ContainsKey(id);
	}

	public entityMonster Get(string id)
	{
		// Null or empty IDs return null before the dictionary is touched, since ContainsKey throws
		// on a null key.
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		if (m_cache.ContainsKey(id))
		{
			return m_cache[id];
		}
		return null;
	}

	public Dictionary<string, entityMonster> Get()
	{
		return m_cache;
	}

	public void Add(entityMonster entity)
	{
		// Writes through the indexer rather than Dictionary.Add, so a duplicate ID replaces the
		// stored entity instead of throwing; the JSON path relies on this because it does not
		// clear first.
		m_cache[entity.id] = entity;
	}

	/** 
	 * JSONファイルから登録処理.
	 */
	private void AddFromJson(string text)
	{
		// One SharedString instance serves the whole load, and every string field read below
		// passes through its Get.
		SharedString shared_str = new SharedString();

		int TOLERANCE_NUM = 40;
		int BATTLE_AI_NUM = 5;

		IList jsonData = MiniJSON.Json.Deserialize(text) as IList;
		int count = jsonData.Count;
		for (int i = 0; i < count; ++i)
		{
			var table = jsonData[i] as Dictionary<string, object>;
			var entity = new entityMonster();
			entity.id = shared_str.Get(dbUtil.GetString(table, "id"));
			entity.kindId = shared_str.Get(dbUtil.GetString(table, "kindId"));
			entity.referenceBookNo = dbUtil.GetInt(table, "referenceBookNo");
			entity.size = (sbyte)dbUtil.GetInt(table, "size");
			entity.phenotype = (sbyte)dbUtil.GetInt(table, "phenoType");
			entity.maxhp = dbUtil.GetInt(table, "maxHp", 1);
			entity.str = dbUtil.GetInt(table, "atk", 1);
			// atk and def are zeroed here, while the row's atk and def columns go into str and vit
			// instead.
			entity.atk = 0;
			entity.vit = dbUtil.GetInt(table, "def", 1);
			entity.def = 0;
			entity.agi = dbUtil.GetInt(table, "agi", 1);
			entity.dex = dbUtil.GetInt(table, "dex", 1);
			entity.matk = dbUtil.GetInt(table, "mAtk", 1);
			entity.mheal = dbUtil.GetInt(table, "mHeal", 1);
			entity.avoid = dbUtil.GetInt(table, "avoid");
			entity.exp = dbUtil.GetInt(table, "exp");
			entity.gold = dbUtil.GetInt(table, "gold");

			// 状態異常耐性関連
			entity.tolerance = new int[TOLERANCE_NUM];
			// Every slot starts at 100, so slots with no column of their own (index 0 and 31 to
			// 39) stay at 100.
			for (int j = 0; j < TOLERANCE_NUM; ++j)
			{
				entity.tolerance[j] = 100;
			}
			entity.tolerance[1]		= dbUtil.GetInt(table, "mera", 100);
			entity.tolerance[2]		= dbUtil.GetInt(table, "io", 100);
			entity.tolerance[3]		= dbUtil.GetInt(table, "bagi", 100);
			entity.tolerance[4]		= dbUtil.GetInt(table, "hyado", 100);
			entity.tolerance[5]		= dbUtil.GetInt(table, "dein", 100);
			entity.tolerance[6]		= dbUtil.GetInt(table, "doruma", 100);
			entity.tolerance[7]		= dbUtil.GetInt(table, "gira", 100);
			entity.tolerance[8]		= dbUtil.GetInt(table, "zibaria", 100);
			entity.tolerance[9]		= dbUtil.GetInt(table, "honoo", 100);
			entity.tolerance[10]	= dbUtil.GetInt(table, "hubuki", 100);
			entity.tolerance[11]	= dbUtil.GetInt(table, "zaki", 100);
			entity.tolerance[12]	= dbUtil.GetInt(table, "manusa", 100);
			entity.tolerance[13]	= dbUtil.GetInt(table, "doku", 100);
			entity.tolerance[14]	= dbUtil.GetInt(table, "mahotora", 100);
			entity.tolerance[15]	= dbUtil.GetInt(table, "mahoton", 100);
			entity.tolerance[16]	= dbUtil.GetInt(table, "ikihuu", 100);
			entity.tolerance[17]	= dbUtil.GetInt(table, "odorihuu", 100);
			entity.tolerance[18]	= dbUtil.GetInt(table, "konran", 100);
			entity.tolerance[19]	= dbUtil.GetInt(table, "maindo", 100);
			entity.tolerance[20]	= dbUtil.GetInt(table, "mahi", 100);
			entity.tolerance[21]	= dbUtil.GetInt(table, "nemuri", 100);
			entity.tolerance[22]	= dbUtil.GetInt(table, "down", 100);
			entity.tolerance[23]	= dbUtil.GetInt(table, "rukani", 100);
			entity.tolerance[24]	= dbUtil.GetInt(table, "bomie", 100);
			entity.tolerance[25]	= dbUtil.GetInt(table, "fool", 100);
			entity.tolerance[26]	= dbUtil.GetInt(table, "hack", 100);
			entity.tolerance[27]	= dbUtil.GetInt(table, "taihuu", 100);
			entity.tolerance[28]	= dbUtil.GetInt(table, "zanhuu", 100);
			entity.tolerance[29]	= dbUtil.GetInt(table, "curse", 100);
			entity.tolerance[30]	= dbUtil.GetInt(table, "recast", 100);

			entity.offset = dbUtil.GetFloat(table, "offset");
			// Motion columns are stored one lower than in the row, so a column value of 1 becomes
			// 0 and 0 becomes -1.
			for (int j = 0; j < 5; j++)
			{
				entity.skills[j] = shared_str.Get(dbUtil.GetString(table, "skill" + j.ToString(), String.Empty));
				entity.skillsMotionName[j] = (sbyte)(dbUtil.GetInt(table, "skillMotion" + j.ToString()) - 1);
			}
			for (int j = 0; j < 3; j++)
			{
				string spSkill = shared_str.Get(dbUtil.GetString(table, "spSkill" + j.ToString(), String.Empty));
				// The motion for each of the three slots is recorded before the empty-ID check, so
				// it is kept even when that slot has no special skill.
				entity.spSkillsMotionName[j] = (sbyte)(dbUtil.GetInt(table, "spSkillMotion" + j.ToString()) - 1);
				if (String.IsNullOrEmpty(spSkill))
					continue;

				var sp_skill = new SpecialSkill();
				sp_skill.skillId = spSkill;
				sp_skill.spSkillAi = shared_str.Get(dbUtil.GetString(table, "spSkillAi" + j.ToString(), String.Empty));
				// With no AI column, the AI comes from the trigger skill master's default;
				// BAI_SKILL_ATTACK is swapped for BAI_SKILL_ATTACK_ENE, while any other default is
				// kept as returned.
				if (String.IsNullOrEmpty(sp_skill.spSkillAi))
				{
					var mstSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(sp_skill.skillId);
					sp_skill.spSkillAi = mstSkill.GetDefaultSkillAI();
					if (sp_skill.spSkillAi == "BAI_SKILL_ATTACK")
					{
						sp_skill.spSkillAi = "BAI_SKILL_ATTACK_ENE";
					}
				}
				sp_skill.intervalTime = dbUtil.GetFloat(table, "spSkillInterval" + j.ToString());
				sp_skill.recastTime = dbUtil.GetFloat(table, "spSkillRecastTime" + j.ToString());
				// A recast time of zero or below drops the skill, leaving spSkills[j] as it was on
				// the new entity.
				if(sp_skill.recastTime <= 0f)
					continue;

				entity.spSkills[j] = sp_skill;
			}
			for(int j=0; j<BATTLE_AI_NUM; ++j)
			{
				entity.battleAi[j] = shared_str.Get(dbUtil.GetString(table, "battleAi0", String.Empty));
			}
			entity.selectSpSkillAi = shared_str.Get(dbUtil.GetString(table, "selectSpSkillAi", "BAI_def_spskill_select"));
			entity.callId = shared_str.Get(dbUtil.GetString(table, "callMonsterId", String.Empty));
			entity.metamoMonsterId = shared_str.Get(dbUtil.GetString(table, "metamoMonsterId", String.Empty));
			entity.bossCameraId = shared_str.Get(dbUtil.GetString(table, "bossCameraId", "BossCamera_m"));
			entity.drawSize[(int)Monster.eDrawType.Walk] = dbUtil.GetFloat(table, "walkDrawSize", 1.0f);
			entity.drawSize[(int)Monster.eDrawType.Battle] = dbUtil.GetFloat(table, "battleDrawSize", 1.0f);
			entity.cameraSize[(int)Monster.eDrawType.Walk] = (sbyte)dbUtil.GetInt(table, "walkCameraSize");
			entity.cameraSize[(int)Monster.eDrawType.Battle] = (sbyte)dbUtil.GetInt(table, "battleCameraSize");
			// Both flags are true only for a column value of exactly 1; 0, 2 or any other number
			// gives false.
			entity.noKnockback = dbUtil.GetInt(table, "knockback") == 1;
			entity.isSpecial = dbUtil.GetInt(table, "isSpecial") == 1;

			this.Add(entity);
		}
	}

	/** JSONファイルの読み込み */
	public bool LoadCache(string filename)
	{
		var fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.CACHE);
		var reader = new TextReader(fullpath, filename);
		// Without the file nothing is parsed and the table is left unchanged; with it, rows are
		// merged into the existing entries rather than replacing the whole table.
		if (reader.Exist())
		{
			this.AddFromJson(reader.text);
			return true;
		}
		return false;
	}

	/** MessagePackから登録処理 #guest */
	private void AddFromMsgPack(byte[] bytes)
	{
		var m_packer = new MsgPack.ObjectPacker();
		var list = m_packer.Unpack<monster_mast_raw[]>(bytes);
		foreach (var raw in list)
		{
			var entity = new entityMonster();
			entity.SetFromRaw(raw);
			this.Add(entity);
		}
	}

	/** MessagePackの読み込み #guest */
	public bool LoadMessagePack(string filename)
	{
		var reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.CACHE, true);
		// Clear runs only once the file exists, so a missing file keeps the old table; the reader
		// is terminated on both paths.
		if (reader.Exist())
		{
			this.Clear();
			this.AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();
			return true;
		}
		reader.Terminate();
		return false;
	}

	/// <summary>
	/// モンスターIDからKindIDを取得します。
	/// </summary>
	/// <returns>KindID</returns>
	/// <param name="monsterId">モンスターID</param>
	public string GetKindIdFromMonsterId(string monsterId)
	{
		var mastMonster = SingletonMonoBehaviour<dbMonster>.instance.Get(monsterId);
		if (mastMonster!=null) {
			return mastMonster.kindId;
		}
		return null;
	}

	/// <summary>
	/// KindIDからモンスターIDを取得します。
	/// </summary>
	/// <returns>モンスターID</returns>
	/// <param name="kindId">KindID</param>
	public string GetMonsterIdFromKindId(string kindId)
	{
		// A key match returns that entry's own id. Otherwise the scan returns the first monster,
		// in dictionary enumeration order, whose kindId equals the argument, or null if none does.
		if (m_cache.ContainsKey(kindId)) {
			return m_cache[kindId].id;
		}

		foreach (entityMonster v in m_cache.Values) {
			if (v.kindId == kindId) {
				return v.id;
			}
		}

		return null;
	}
}
